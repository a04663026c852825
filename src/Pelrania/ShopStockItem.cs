/*
 * Draws and manages one row of a list used by many shop and menu screens: a background window
 * button, a block of tagged text, an item or player icon, and optional sub icon, add button, radio
 * button, ranking badge and coin icon. Callers set the row's data and Mode through the setters and
 * layout through SetDispPos, SetDispSize and SetDispRangeZ, then call Update every frame, which
 * places each part relative to that layout. SetupMessageDisp rebuilds the text only when the
 * inputs differ from the msg-prefixed snapshot of the last draw, or after SetRefresh(true). The
 * constructor registers two UI controls with UIMng under unique names, and PreDestroy must be
 * called to release them and the child parts.
 */
using System;
using System.Text;

namespace Pelrania {
	/// <summary>
	/// One list row whose text layout and extra parts are picked by mode_; the visibility, operate,
	/// gray-out and highlight flags (isDisp_, isOperate_, isGrayOut_, isHighlight_, highlightType_)
	/// come from ShopPartsBase.
	/// </summary>
	public class ShopStockItem : ShopPartsBase {
		/// <summary>
		/// Picks which branch of SetupMessageDisp lays out the text, and whether the icon shows an
		/// item or a player, whether the ranking badge may show and whether the coin icon may show.
		/// </summary>
		public enum Mode {
			Normal,
			Make_ItemSelect,
			Make_ItemQuantity,
			Make_ItemRecipe,
			Make_Progress,
			Enhance_ItemSelect,
			Enhance_ItemQuantity,
			Decline_ItemSelect,
			Decline_ItemConfirm,
			Synthesis_ItemRecipe,
			Synthesis_ItemSelect,
			Polish_ItemSelect,
			Polish_ItemConfirm,
			GoodsShop_ItemBuy,
			GoodsShop_ItemSell,
			GoodsShop_ItemQuantity,
			GoodsShop_ItemConfirm,
			Bazaar_ItemOffer,
			Bazaar_ItemSortOrder,
			Bazaar_ItemSortOrder_EquipLevel,
			Bazaar_ItemFilter,
			Bazaar_ItemFilter_EquipItemType,
			Bazaar_ItemFilter_Essence,
			Bazaar_ItemFilter_Skill,
			Bazaar_ItemFilter_EquipLevel,
			Bazaar_ItemFilter_Resist,
			Bazaar_ItemFilter_SkillElement,
			Bank_GoldQuantity,
			Guild_QuestSelect,
			Church_JobSelect,
			Board_WeeklyRanking,
			Board_LastWeeklyRanking,
			Board_ThisWeekRewards,
			Board_BattleLeagueItemList,
			Board_BattleLeagueItemSelect,
			HidingShop_PrizeList,
			BattleCoin_ItemList,
			BattleCoin_ItemConfirm,
			Dungeon_FloorSelect,
			Party_Player,
			Party_Consumable,
			Party_ConsumableSelect,
			Player_EquipChange,
			Enemy_Encyclopedia,
			Skill_Encyclopedia,
			Asset,
			Inventory,
			Timeline,
			Mail,
			Note,
			Locked,
			MakableEquip,
			Num
		}

	#region Base Disp Paramater
		/// <summary>
		/// Template size of the background button; the real size is pushed every frame from
		/// baseDispSize_, and the height also feeds GetSuitableDispSize.
		/// </summary>
		private const float		BASE_DISP_SIZE_X				= 256.0f;
		private const float		BASE_DISP_SIZE_Y				= 96.0f;
	#endregion

	#region Item Icon Disp Paramater
		/// <summary>
		/// Used twice: GetSuitableDispSize caps the row height at 20% of its width, and
		/// SetupIconDisp uses it as the fraction of dispRangeZ_ that sets the icon's depth.
		/// </summary>
		private const float		ITEM_ICON_DISP_RATIO_MAX_X		= 0.2f;
		/// <summary>
		/// The icon's centre sits this many row heights to the right of the row's left edge; with a
		/// 96-high row that is 52.8 units in.
		/// </summary>
		private const float		ITEM_ICON_DISP_OFS_RATIO_X		= 0.55f;
		private const float		ITEM_ICON_DISP_OFS_RATIO_Y		= 0.0f;
		/// <summary>
		/// The icon is a square three quarters of the row height on each side, so a 96-high row
		/// gets a 72 by 72 icon.
		/// </summary>
		private const float		ITEM_ICON_DISP_SIZE_RATIO_X		= 0.75f;
		private const float		ITEM_ICON_DISP_SIZE_RATIO_Y		= 0.75f;
	#endregion

		/// <summary>
		/// Used as a 70% width limit when shortening names, reward text and skill type text to fit
		/// the message canvas.
		/// </summary>
		private const float		TOP3_ICON_DISP_SIZE_RATIO		= 0.7f;

	#region Message Disp Paramater
		/// <summary>
		/// The message scale is row height divided by this value, so a 96-high row scales text by
		/// 96 / 144 = 0.667; the four-line variant below gives 96 / 160 = 0.6.
		/// </summary>
		private const float		MSG_RES_SIZE_Y					= 144.0f;
		private const float		MSG_RES_SIZE_Y_FOUR				= 160.0f;

		private const float		MSG_DISP_SIZE_X					= 512.0f;
		/// <summary>
		/// Canvas heights in message units: 112 for the normal three-line layout and 140 for the
		/// long layout used by bazaar offers and battle coin rows.
		/// </summary>
		private const float		MSG_DISP_SIZE_Y					= 112.0f;
		private const float		MSG_DISP_SIZE_Y_FOUR			= 140.0f;
		/// <summary>
		/// Canvas width removes 1.7 row heights of space for the icon; the ranking badge is also
		/// placed at this offset from the left edge.
		/// </summary>
		private const float		MSG_DISP_MARGIN_RATIO_X			= 1.7f;
		/// <summary>
		/// Shifts the text block right by 0.45 row heights to clear the icon; SetupMoneyIconDisp
		/// also uses this value as the depth fraction of dispRangeZ_.
		/// </summary>
		private const float		MSG_DISP_OFS_RATIO_X			= 0.45f;
		/// <summary>
		/// Gap kept between a right-aligned item (rarity marks, essence tags, time left) and the
		/// left text that is shortened to avoid it.
		/// </summary>
		private const float		MSG_DISP_PADD					= 16.0f;

		/// <summary>
		/// Values written into size tags of the markup; each line's text size is set by wrapping it
		/// in these.
		/// </summary>
		private const float		MSG_SIZE_L						= 100.0f;
		private const float		MSG_SIZE_2L						= 112.5f;
		private const float		MSG_SIZE_M						= 93.75f;
		private const float		MSG_SIZE_S						= 87.5f;
	#endregion

		/// <summary>
		/// Shared template for the background button; Init clones it and renames the clone so each
		/// row registers a control with its own name.
		/// </summary>
		private static UIWindowButtonBuildInfo[]	g_winInfoList	= new UIWindowButtonBuildInfo[1]
		{
			new UIWindowButtonBuildInfo(
				"WinSSIB",
				UnityEngine.Vector3.zero,
				new UnityEngine.Vector2(BASE_DISP_SIZE_X, BASE_DISP_SIZE_Y),
				GameConst.CommonListUvs,
				false,
				0,
				0,
				0,
				"common/button_01",
				string.Empty
			)
		};

		/// <summary>
		/// Line spacing in message units: each further text row adds msgPitch.y to the first row's
		/// y, 40 normally and 36 in the long four-line layout.
		/// </summary>
		private static UnityEngine.Vector2			g_msgPitch = new UnityEngine.Vector2(0.0f, 40.0f);

		private static UnityEngine.Vector2			g_msgPitch_Four = new UnityEngine.Vector2(0.0f, 36.0f);

		private static UnityEngine.Color			g_msgColor = UnityEngine.Color.black;

		/// <summary>
		/// Shared template for the message control, cloned and renamed per instance in Init.
		/// </summary>
		private static UIMessageBuildInfo[]			g_msgInfoList = new UIMessageBuildInfo[1]
		{
			new UIMessageBuildInfo("MsgSSIB",
				UnityEngine.Vector3.zero,
				UnityEngine.Vector2.one,
				null
			)
		};

		/// <summary>
		/// Counts every instance ever built; Init only increments it, so the suffix used in control
		/// names is not handed out twice while the process runs.
		/// </summary>
		private static int							totalIndex_		= 0;

		/// <summary>
		/// Text tag parser shared by all text building in this row; preset slots are set just
		/// before each ParseText call, so the order of SetPresetText and ParseText matters.
		/// </summary>
		private TextTagParser			parser_;
		/// <summary>
		/// When true, the next SetupMessageDisp redraws even if no input changed; it is cleared at
		/// the end of that call whatever the mode.
		/// </summary>
		private bool					isRefresh_;

		/// <summary>
		/// Row position in its list; ranking modes derive the rank from it (index_ + 1), the badge
		/// shows only for 0 to 2, and bundle-sell treats row 0 with no item as the do-not-sell
		/// entry.
		/// </summary>
		private int						index_;
		private Mode					mode_;
		private string					itemID_;
		private string					itemKey_;
		private int						itemNecessaryNum_;
		private int						itemPossessNum_;
		/// <summary>
		/// Meaning depends on mode: item count to make or sell, levels to add when enhancing, job
		/// level in job select, floor number in floor select, reward count in reward lists.
		/// </summary>
		private int						itemQuantity_;
		/// <summary>
		/// Also mode-dependent: the listed price for bazaar offers, the BP figure on ranking rows,
		/// the coin cost on battle coin rows and the rank threshold on this-week reward rows.
		/// </summary>
		private int						itemPrice_;
		/// <summary>
		/// Multiplier applied to the base price only in GoodsShop_ItemBuy; Init sets it to 1.0 so
		/// an unset markup leaves the price as is.
		/// </summary>
		private float					itemMarkup_;
		private string					iconItemID_;
		private bool					isIconButtonUse_;
		private EquipmentData			equip_;
		private bool					isEquipped_;
		private PlayerEquipSlot			equipSlot_;
		private PlayerJob				job_;
		private PlayerData				player_;
		private TimelineData			timeline_;
		/// <summary>
		/// The msg-prefixed fields hold the inputs used for the last text draw; each mode compares
		/// its own subset with the current values to decide whether to rebuild the text.
		/// </summary>
		private Mode					msgMode_;
		private string					msgItemID_;
		private string					msgItemKey_;
		private int						msgItemNecessaryNum_;
		private int						msgItemPossessNum_;
		private int						msgItemQuantity_;
		private int						msgItemPrice_;
		private float					msgItemMarkup_;
		private EquipmentData			msgEquip_;
		private bool					msgIsEquipped_;
		private PlayerEquipSlot			msgEquipSlot_;
		private PlayerJob				msgJob_;
		private PlayerData				msgPlayer_;
		/// <summary>
		/// Result of the seller lookup at the last draw, so a bazaar row redraws when that lookup
		/// starts or stops finding a player.
		/// </summary>
		private PlayerData				msgConcernedPlayer_;
		private TimelineData			msgTimeline_;
		/// <summary>
		/// Time span shown at the last draw, so countdowns and elapsed times redraw whenever the
		/// computed span changes.
		/// </summary>
		private TimeSpan				msgTimeSpan_;
		/// <summary>
		/// Copy of the player's total battle power at the last Party_Player draw; compared with
		/// IsEqual each frame to catch stat changes.
		/// </summary>
		private BattlePower				msgPower_;
		private bool					msgIsButtonUse_;
		/// <summary>
		/// Canvas size used at the last draw; a change in row size or in the icon-free test redraws
		/// the text at the new width.
		/// </summary>
		private UnityEngine.Vector2		msgCanvasSize_;
		private bool					isSubIconUse_;
		private string					subIconItemID_;
		private bool					isButtonUse_;
		private bool					isButtonOperate_;
		private UnityEngine.Vector2		buttonPosRatio_;
		private UnityEngine.Vector2		buttonSizeRatio_;
		private GameConst.CommonButtonType	buttonType_;
		private string					buttonText_;
		private bool					isRadioButtonUse_;
		private bool					isRadioButtonChecked_;
		private UnityEngine.Vector2		radioButtonPosRatio_;
		private UnityEngine.Vector2		radioButtonSizeRatio_;
		private bool					isCheckBoxUse_;
		private bool					isCheckBoxChecked_;
		private bool					isAvailableCheck_;
		private string					winModifiedName_;
		private string					msgModifiedName_;
		private UnityEngine.GameObject	parentObj_;
		private UIWindowButtonCtrl		winCtrl_;
		private UIMessageCtrl			msgCtrl_;
		private ShopStockItemIcon		icon_;
		private ShopStockItemIcon		subIcon_;
		private ShopStockItemButton		button_;
		private ShopStockItemRadioButton	radioButton_;
		/// <summary>
		/// Ranking badge sprite, created on the first ranking draw of a row whose index_ is below
		/// 3.
		/// </summary>
		private solritor.Sprite				top3Icon_;
		/// <summary>
		/// Coin sprite, created on the first battle coin draw whose stock is not zero.
		/// </summary>
		private solritor.Sprite				moneyIcon_;
		/// <summary>
		/// Width in message units of the last drawn coin price text; SetupMoneyIconDisp converts it
		/// back to world units to put the coin just left of the text.
		/// </summary>
		private float					battleCoinTextSize_;
		/// <summary>
		/// Layout inputs: row centre, row size and a depth range whose fractions put the text,
		/// icons and badges at different depths in front of the background.
		/// </summary>
		private UnityEngine.Vector3		baseDispPos_;
		private UnityEngine.Vector2		baseDispSize_;
		private float					dispRangeZ_;

		/// <summary>
		/// Builds the row under parentObj; when shareItem is given, its window name is passed to
		/// UIMng as shareName_ of the new window button.
		/// </summary>
		public ShopStockItem(int index, UnityEngine.GameObject parentObj, ShopStockItem shareItem) {
			Init(index, parentObj, shareItem);
		}

		/// <summary>
		/// Must be called before dropping the row, since the UI controls registered in Init are
		/// only removed from UIMng by Term.
		/// </summary>
		public void PreDestroy() {
			Term();
		}

		/// <summary>
		/// SetupMessageDisp runs before the icon setups because it may create subIcon_, top3Icon_
		/// or moneyIcon_, which are then positioned in the same frame.
		/// </summary>
		public void Update() {
			SetupBaseDisp();
			SetupMessageDisp();
			SetupIconDisp();
			SetupSubIconDisp();
			SetupButtonDisp();
			SetupRadioButtonDisp();
			SetupTop3IconDisp();
			SetupMoneyIconDisp();
		}

		/// <summary>
		/// Only the window, message, add button and radio button are toggled here; the icons are
		/// not touched.
		/// </summary>
		public void SetUIEnable(bool isUIEnable) {
			if (winCtrl_ != null) {
				winCtrl_.SetEnable(isUIEnable);
			}
			if (msgCtrl_ != null) {
				msgCtrl_.SetEnable(isUIEnable);
			}
			if (button_ != null) {
				button_.SetUIEnable(isUIEnable);
			}
			if (radioButton_ != null) {
				radioButton_.SetUIEnable(isUIEnable);
			}
		}

		public override void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Each child is shown only when the row is visible and its own use flag or mode allows it:
		/// the badge only in ranking modes, and the coin icon only in battle coin modes with a
		/// non-zero stock.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_	= isDisp;
			if (winCtrl_ != null) {
				winCtrl_.SetDisp(isDisp_, isImmediately);
			}
			if (msgCtrl_ != null) {
				msgCtrl_.SetDisp(isDisp_, isImmediately);
			}
			if (icon_ != null) {
				icon_.SetDisp(isDisp_, isImmediately);
			}
			if (subIcon_ != null) {
				subIcon_.SetDisp(isDisp_ && isSubIconUse_, isImmediately);
			}
			if (button_ != null) {
				button_.SetDisp(isDisp_ && isButtonUse_, isImmediately);
			}
			if (radioButton_ != null) {
				radioButton_.SetDisp(isDisp_ && isRadioButtonUse_, isImmediately);
			}
			if (top3Icon_ != null) {
				// The index_ check is not applied here; SetupTop3IconDisp adds it on the next
				// Update, so rows 3 and up hide their badge then.
				top3Icon_.SetDisp(isDisp_ && (mode_ == Mode.Board_WeeklyRanking || mode_ == Mode.Board_LastWeeklyRanking), isImmediately);
			}
			if (moneyIcon_ != null) {
				moneyIcon_.SetDisp(isDisp_ && 0 != itemPossessNum_ && (mode_ == Mode.BattleCoin_ItemList || mode_ == Mode.BattleCoin_ItemConfirm), isImmediately);
			}
		}

		/// <summary>
		/// Call with true to force the next Update to rebuild the text, for data that the change
		/// checks do not compare.
		/// </summary>
		public void SetRefresh(bool isRefresh) {
			isRefresh_ = isRefresh;
		}

		public void SetMode(Mode mode) {
			mode_	= mode;
		}

		public Mode GetMode() {
			return mode_;
		}

		public void SetItemIndex(int _index) {
			index_ = _index;
		}

		public void SetItemID(string itemID) {
				// Most modes key their text on this id; an empty id selects the placeholder texts
				// such as deselect, add or disarm.
				itemID_	= itemID;
		}

		public string GetItemID() {
			return itemID_;
		}
		/// <summary>
		/// True for the two fixed placeholder ids used by synthesis, which draw a centred message
		/// instead of item data.
		/// </summary>
		private bool IsItemIDSpecial() {
			return (itemID_		== "item_Unspecified_1" || itemID_ == "item_Unspecified_2");
		}

		/// <summary>
		/// Free-form string whose meaning depends on mode: filter value shown on the right, auto
		/// battle minutes, note text, or the key into the battle coin item list.
		/// </summary>
		public void SetItemKey(string itemKey) {
			itemKey_	= itemKey;
		}

		public string GetItemKey() {
			return itemKey_;
		}

		public void SetItemNecessaryNum(int itemNecessaryNum) {
				itemNecessaryNum_	= itemNecessaryNum;
		}

		public int GetItemNecessaryNum() {
			return itemNecessaryNum_;
		}

		/// <summary>
		/// In battle coin modes this holds the stock: -1 hides the stock line, and 0 hides the coin
		/// icon and price.
		/// </summary>
		public void SetItemPossessNum(int itemPossessNum) {
			itemPossessNum_	= itemPossessNum;
		}

		public int GetItemPossessNum() {
			return itemPossessNum_;
		}

		public void SetItemQuantity(int itemQuantity) {
			itemQuantity_	= itemQuantity;
		}

		public int GetItemQuantity() {
			return itemQuantity_;
		}

		public void SetItemPrice(int itemPrice) {
			itemPrice_	= itemPrice;
		}

		public int GetItemPrice() {
			return itemPrice_;
		}

		public void SetItemMarkup(float itemMarkup) {
			itemMarkup_	= itemMarkup;
		}

		public float GetItemMarkup() {
			return itemMarkup_;
		}

		/// <summary>
		/// When non-empty, SetupIconDisp shows this id instead of itemID_.
		/// </summary>
		public void SetIconItemID(string iconItemID) {
			iconItemID_ = iconItemID;
		}

		public string GetIconItemID() {
			return iconItemID_;
		}

		public void SetIconButtonUse(bool isIconButtonUse) {
			isIconButtonUse_ = isIconButtonUse;
		}

		public bool IsIconButtonUse() {
			return isIconButtonUse_;
		}

		public void SetEquipmentData(EquipmentData equip) {
			equip_ = equip;
		}

		public EquipmentData GetEquipmentData() {
			return equip_;
		}

		public void SetEquipped(bool isEquipped) {
			isEquipped_ = isEquipped;
		}

		public bool IsEquipped() {
			return isEquipped_;
		}

		public void SetEquipSlot(PlayerEquipSlot equipSlot) {
			equipSlot_ = equipSlot;
		}

		public PlayerEquipSlot GetEquipSlot() {
			return equipSlot_;
		}

		public void SetJob(PlayerJob job) {
			job_ = job;
		}

		public PlayerJob GetJob() {
			return job_;
		}

		public void SetPlayerData(PlayerData player) {
			player_ = player;
		}
		public PlayerData GetPlayerData() {
			return player_;
		}

		public void SetTimelineData(TimelineData timeline) {
			timeline_ = timeline;
		}
		public TimelineData GetTimelineData() {
			return timeline_;
		}
 
		/// <summary>
		/// Only affects visibility; the sub icon object itself exists only after a Mail mode redraw
		/// has created it.
		/// </summary>
		public void SetSubIconUse(bool isUse) {
			isSubIconUse_ = isUse;
		}

		public bool IsSubIconUse() {
			return isSubIconUse_;
		}

		public void SetSubIconItemID(string iconItemID) {
			subIconItemID_ = iconItemID;
		}

		public string GetSubIconItemID() {
			return subIconItemID_;
		}


		public void SetButtonUse(bool isUse) {
			isButtonUse_ = isUse;
		}

		public bool IsButtonUse() {
			return isButtonUse_;
		}

		public void SetButtonOperate(bool isOperate) {
			isButtonOperate_ = isOperate;
		}

		public bool IsButtonOperate() {
			return isButtonOperate_;
		}

		public void SetButtonPosRatio(UnityEngine.Vector2 posRatio) {
			buttonPosRatio_ = posRatio;
		}

		public UnityEngine.Vector2 GetButtonPosRatio() {
			return buttonPosRatio_;
		}

		public void SetButtonSizeRatio(UnityEngine.Vector2 sizeRatio) {
			buttonSizeRatio_ = sizeRatio;
		}

		public UnityEngine.Vector2 GetButtonSizeRatio() {
			return buttonSizeRatio_;
		}

		public void SetButtonType(GameConst.CommonButtonType btnType) {
			buttonType_ = btnType;
		}

		public GameConst.CommonButtonType GetButtonType() {
			return buttonType_;
		}

		public void SetButtonText(string text) {
			buttonText_	= text;
		}

		public string GetButtonText() {
			return buttonText_;
		}

		public void SetRadioButtonUse(bool isUse) {
			isRadioButtonUse_ = isUse;
		}

		public bool IsRadioButtonUse() {
			return isRadioButtonUse_;
		}

		public void SetRadioButtonChecked(bool isChecked) {
			isRadioButtonChecked_ = isChecked;
		}

		public bool IsRadioButtonChecked() {
			return isRadioButtonChecked_;
		}

		public void SetRadioButtonPosRatio(UnityEngine.Vector2 posRatio) {
			radioButtonPosRatio_ = posRatio;
		}

		public UnityEngine.Vector2 GetRadioButtonPosRatio() {
			return radioButtonPosRatio_;
		}

		public void SetRadioButtonSizeRatio(UnityEngine.Vector2 sizeRatio) {
			radioButtonSizeRatio_ = sizeRatio;
		}

		public UnityEngine.Vector2 GetRadioButtonSizeRatio() {
			return radioButtonSizeRatio_;
		}

		public void SetCheckBoxUse(bool isUse) {
			isCheckBoxUse_ = isUse;
		}

		public bool IsCheckBoxUse() {
			return isCheckBoxUse_;
		}

		public void SetCheckBoxChecked(bool isChecked) {
			isCheckBoxChecked_ = isChecked;
		}

		public bool IsCheckBoxChecked() {
			return isCheckBoxChecked_;
		}

		public void SetAvailableCheck(bool isAvailableCheck) {
			isAvailableCheck_ = isAvailableCheck;
		}

		public bool IsAvailableCheck() {
			return isAvailableCheck_;
		}

		/// <summary>
		/// True while any of the four clickable parts reports it is being operated.
		/// </summary>
		public bool IsOperating() {
			return (IsButtonOperating() || IsIconButtonOperating() || IsAddButtonOperating() || IsRadioButtonOperating());
		}

		/// <summary>
		/// Clears the pressed and decided state of the window, icon, add button and radio button.
		/// </summary>
		public void ResetAllButton() {
			ResetButton();
			ResetIconButton();
			ResetAddButton();
			ResetRadioButton();
		}

		public void ResetButton() {
			if (winCtrl_ != null) {
				winCtrl_.Reset();
			}
		}

		public bool IsButtonOperating() {
			if (winCtrl_ != null) {
				return winCtrl_.IsOperating();
			}
			return false;
		}

		public bool IsButtonDecide() {
			if (winCtrl_ != null) {
				return winCtrl_.IsDecide();
			}
			return false;
		}

		public void ResetIconButton() {
			if (icon_ != null) {
				icon_.ResetButton();
			}
		}

		public bool IsIconButtonOperating() {
			if (icon_ != null) {
				return icon_.IsButtonOperating();
			}
			return false;
		}

		public bool IsIconButtonDecide() {
			if (icon_ != null) {
				return icon_.IsButtonDecide();
			}
			return false;
		}

		public void ResetAddButton() {
			if (button_ != null) {
				button_.ResetAllButton();
			}
		}

		public bool IsAddButtonOperating() {
			if (button_ != null) {
				return button_.IsOperating();
			}
			return false;
		}

		/// <summary>
		/// Only the DECIDE button of the add button part is checked.
		/// </summary>
		public bool IsAddButtonDecide() {
			if (button_ != null) {
				return button_.IsButtonDecide(ShopStockItemButton.BTN_ID.DECIDE);
			}
			return false;
		}

		public void ResetRadioButton() {
			if (radioButton_ != null) {
				radioButton_.ResetAllButton();
			}
		}

		public bool IsRadioButtonOperating() {
			if (radioButton_ != null) {
				return radioButton_.IsOperating();
			}
			return false;
		}

		public bool IsRadioButtonDecide() {
			if (radioButton_ != null) {
				return radioButton_.IsButtonDecide(ShopStockItemRadioButton.BTN_ID.DECIDE);
			}
			return false;
		}

		/// <summary>
		/// Order matters here: fields get defaults, child parts are built, then the window and
		/// message controls are registered and found again by name, and the parser comes last.
		/// </summary>
		private void Init(int index, UnityEngine.GameObject parentObj, ShopStockItem shareItem) {
			// Post-increment, so the first instance gets 0 and the next one 1.
			int totalIndex	= totalIndex_++;
			isDisp_			= false;
			isRefresh_		= false;
			mode_			= Mode.Normal;
			itemID_			= string.Empty;
			itemKey_		= string.Empty;
			itemNecessaryNum_ = 0;
			itemPossessNum_	= 0;
			itemQuantity_	= 0;
			itemPrice_		= 0;
			itemMarkup_		= 1.0f;
			iconItemID_		= string.Empty;
			// The icon starts clickable and the extra add button starts hidden.
			isIconButtonUse_= true;
			equip_			= null;
			isEquipped_		= false;
			equipSlot_		= PlayerEquipSlot.Body;
			job_			= PlayerJob.Warrior;
			player_			= null;
			timeline_		= null;
			msgMode_		= Mode.Normal;
			msgItemID_		= string.Empty;
			msgItemKey_		= string.Empty;
			msgItemNecessaryNum_ = 0;
			msgItemPossessNum_ = 0;
			msgItemQuantity_ = 0;
			msgItemPrice_	= 0;
			msgItemMarkup_	= 1.0f;
			msgEquip_		= null;
			msgIsEquipped_	= false;
			msgEquipSlot_	= PlayerEquipSlot.Body;
			msgJob_			= PlayerJob.Warrior;
			msgPlayer_		= null;
			msgConcernedPlayer_ = null;
			msgTimeline_	= null;
			msgTimeSpan_	= TimeSpan.Zero;
			msgPower_		= new BattlePower();
			msgIsButtonUse_ = false;
			msgCanvasSize_	= UnityEngine.Vector2.zero;
			isSubIconUse_	= false;
			subIconItemID_	= string.Empty;
			isButtonUse_	= false;
			isButtonOperate_ = true;
			buttonPosRatio_ = UnityEngine.Vector2.zero;
			buttonSizeRatio_ = UnityEngine.Vector2.zero;
			buttonType_		= GameConst.CommonButtonType.Affirmative;
			buttonText_		= string.Empty;
			isRadioButtonUse_ = false;
			isRadioButtonChecked_ = false;
			radioButtonPosRatio_ = UnityEngine.Vector2.zero;
			radioButtonSizeRatio_ = UnityEngine.Vector2.zero;
			isCheckBoxUse_ = false;
			isCheckBoxChecked_ = false;
			isAvailableCheck_ = false;
			// Suffixes the template name with the counter, giving names such as WinSSIB_0 and
			// WinSSIB_1, so SearchControlByName finds this row's own control.
			winModifiedName_ = g_winInfoList[0].name_ + "_" + totalIndex.ToString();
			msgModifiedName_ = g_msgInfoList[0].name_ + "_" + totalIndex.ToString();
			baseDispPos_	= UnityEngine.Vector3.zero;
			baseDispSize_	= UnityEngine.Vector2.zero;
			dispRangeZ_		= 0.0f;

			icon_ = new ShopStockItemIcon(parentObj);
			solritor.Debug.Assert(icon_ != null);
			button_ = new ShopStockItemButton(parentObj);
			solritor.Debug.Assert(button_ != null);
			radioButton_ = new ShopStockItemRadioButton(parentObj);
			solritor.Debug.Assert(radioButton_ != null);

			// Cloning leaves the shared static template untouched for later instances.
			UIWindowButtonBuildInfo winInfo	= g_winInfoList[0].Clone();
			winInfo.name_					= winModifiedName_;
			if (shareItem != null) {
				winInfo.shareName_			= shareItem.winModifiedName_;
			}
			UIMng.GetInstance().AddWindowButton(winInfo);
			// The lookup may return null; every later use of winCtrl_ and msgCtrl_ checks for null
			// first.
			winCtrl_ = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
			UIMessageBuildInfo msgInfo	= g_msgInfoList[0].Clone();
			msgInfo.name_					= msgModifiedName_;
			UIMng.GetInstance().AddMessage(msgInfo);
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgModifiedName_);
			if (msgCtrl_ != null) {
				// Pitch and colour are set once here; SetupMessageDisp still passes its own pitch
				// values to the layout maths.
				msgCtrl_.SetPitch(g_msgPitch);
				msgCtrl_.SetColor(g_msgColor);
			}

			// parentObj_ stays null when no parent is given, so sprites made later are left
			// without a parent.
			if (parentObj != null) {
				if (winCtrl_ != null) {
					winCtrl_.SetParentGameObject(parentObj);
				}
				if (msgCtrl_ != null) {
					msgCtrl_.SetParentGameObject(parentObj);
				}
				parentObj_ = parentObj;
			}
			CreateTagParser();
		}

		/// <summary>
		/// Tears down in roughly reverse order: parser, control parents, child parts, sprites, then
		/// the UIMng controls; with every field nulled, a later Update finds each part null and
		/// draws nothing.
		/// </summary>
		private void Term() {
			DestroyTagParser();
			if (winCtrl_ != null) {
				winCtrl_.SetParentGameObject(null);
			}
			if (msgCtrl_ != null) {
				msgCtrl_.SetParentGameObject(null);
			}
			if (radioButton_ != null) {
				radioButton_.PreDestroy();
				radioButton_ = null;
			}
			if (button_ != null) {
				button_.PreDestroy();
				button_ = null;
			}
			if (subIcon_ != null) {
				subIcon_.PreDestroy();
				subIcon_ = null;
			}
			if (icon_ != null) {
				icon_.PreDestroy();
				icon_ = null;
			}
			if (top3Icon_ != null) {
				// The sprites are released with PreDestroy(false), while the child parts use their
				// own parameterless PreDestroy.
				top3Icon_.PreDestroy(false);
				top3Icon_ = null;
			}
			if (moneyIcon_ != null) {
				moneyIcon_.PreDestroy(false);
				moneyIcon_ = null;
			}
			if (msgCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(msgCtrl_);
				msgCtrl_ = null;
			}
			if (winCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
			msgPower_ = null;
		}

		/// <summary>
		/// Suggested row size for callers: width is the screen width over the resolution ratio, and
		/// height is the base 96 scaled by DPI, 1.1 and the screen-inch factor, capped at 20% of
		/// the width.
		/// </summary>
		public static UnityEngine.Vector2 GetSuitableDispSize() {
			UnityEngine.Vector2	dispSize;
			float           resRatio    = GameConst.GetResolutionRatio();
			float           dpiRatio    = GameConst.GetDpiRatio();
			dispSize.x  = GameConst.GetResolution().x / resRatio;
			dispSize.y  = BASE_DISP_SIZE_Y / resRatio * dpiRatio;
			// Example: resolution width 1080 with all ratios 1 gives width 1080 and height 96 *
			// 1.1 = 105.6, under the 216 cap, so 105.6 is kept.
			dispSize.y *= 1.1f * GameConst.scaleByScreenInch;

			float 	iconMaxSizeX	= dispSize.x * ITEM_ICON_DISP_RATIO_MAX_X;
			if (dispSize.y > iconMaxSizeX) {
				dispSize.y = iconMaxSizeX;
			}

			return dispSize;
		}

		public void SetDispPos(UnityEngine.Vector3 dispPos) {
			baseDispPos_ = dispPos;
		}

		public void SetDispSize(UnityEngine.Vector2 dispSize) {
			baseDispSize_ = dispSize;
		}

		public void SetDispRangeZ(float dispRangeZ) {
			dispRangeZ_		= dispRangeZ;
		}

		/// <summary>
		/// Pushed every frame, so any change to layout, input or colour shows on the next Update.
		/// </summary>
		private void SetupBaseDisp() {
			UIWindowButtonCtrl	ctrl	= winCtrl_;
			if (ctrl == null) {
				return ;
			}

			// Enabling here each frame means a SetUIEnable(false) on the window lasts only until
			// the next Update.
			ctrl.SetEnable(true);
			ctrl.SetDisp(isDisp_);
			ctrl.SetInput(isOperate_);
			ctrl.SetPos(baseDispPos_);
			ctrl.SetSize(baseDispSize_);
			ctrl.SetColor(GetBaseColor());
		}

		/// <summary>
		/// Rebuilds the row's text when needed and places the message control; the text is drawn on
		/// a canvas centred at (0, 0) and scaled down by msgScratio into the row.
		/// </summary>
		private void SetupMessageDisp() {
			UIMessageCtrl	ctrl	= msgCtrl_;
			if (ctrl == null) {
				return ;
			}

			// These three modes use the four-line layout: larger reference height, taller canvas,
			// tighter pitch, and the price moved down one row.
			bool				isLongMessage	= (mode_ == Mode.Bazaar_ItemOffer || mode_ == Mode.BattleCoin_ItemList || mode_ == Mode.BattleCoin_ItemConfirm);
			// Example: a 96-high row gives 96 / 144 = 0.667, or 96 / 160 = 0.6 in the long layout.
			float				msgScratio		= baseDispSize_.y / (isLongMessage ? MSG_RES_SIZE_Y_FOUR : MSG_RES_SIZE_Y);
			// The text block is pushed right of the icon and placed at 60% of the depth range.
			UnityEngine.Vector3	msgPos			= new UnityEngine.Vector3(baseDispPos_.x + baseDispSize_.y * MSG_DISP_OFS_RATIO_X, baseDispPos_.y, baseDispPos_.z + dispRangeZ_ * 0.6f);
			UnityEngine.Vector3	msgScale		= new UnityEngine.Vector3(msgScratio, msgScratio, 1.0f);
			UnityEngine.Vector2	msgCanvasSize;
			// Example: a 600 by 96 row gives (600 - 163.2) / 0.667 = 655.2 message units of width.
			msgCanvasSize.x	= (baseDispSize_.x - baseDispSize_.y * MSG_DISP_MARGIN_RATIO_X) / msgScratio;
			UnityEngine.Vector2	msgPitch;
			if (isLongMessage) {
				msgCanvasSize.y = MSG_DISP_SIZE_Y_FOUR;
				msgPitch		= g_msgPitch_Four;
			} else {
				msgCanvasSize.y	= MSG_DISP_SIZE_Y;
				msgPitch		= g_msgPitch;
			}
			// Rows with no icon to avoid, such as filters, job select, floors, notes and the empty
			// placeholder rows, centre the text over the full row width instead.
			if ((mode_ == Mode.Synthesis_ItemRecipe && IsItemIDSpecial())
				||
				(mode_ == Mode.Synthesis_ItemSelect && string.IsNullOrEmpty(itemID_))
				||
				(	mode_ == Mode.Bazaar_ItemSortOrder ||
					mode_ == Mode.Bazaar_ItemSortOrder_EquipLevel ||
					mode_ == Mode.Bazaar_ItemFilter ||
					mode_ == Mode.Bazaar_ItemFilter_EquipItemType ||
					mode_ == Mode.Bazaar_ItemFilter_Essence ||
					mode_ == Mode.Bazaar_ItemFilter_Skill ||
					mode_ == Mode.Bazaar_ItemFilter_EquipLevel ||
					mode_ == Mode.Bazaar_ItemFilter_Resist ||
					mode_ == Mode.Bazaar_ItemFilter_SkillElement
				)
				||
				(mode_ == Mode.Bazaar_ItemOffer && string.IsNullOrEmpty(itemID_))
				||
				(mode_ == Mode.Church_JobSelect)
				||
				(mode_ == Mode.Party_Consumable && string.IsNullOrEmpty(itemID_))
				||
				(mode_ == Mode.Party_ConsumableSelect && string.IsNullOrEmpty(itemID_))
				||
				(mode_ == Mode.Player_EquipChange && string.IsNullOrEmpty(itemID_))
				||
				(mode_ == Mode.Timeline && player_ == null)
				||
				(mode_ == Mode.Dungeon_FloorSelect)
				||
				(mode_ == Mode.Note)
				||
				(mode_ == Mode.GoodsShop_ItemQuantity && ShopSceneGoodsShop.GetGoodsShopActionType() == ShopSceneGoodsShop.GoodsShopActionType.BundleSell && index_ == 0 && string.IsNullOrEmpty(itemID_))
			) {
				msgPos			= new UnityEngine.Vector3(baseDispPos_.x, baseDispPos_.y, baseDispPos_.z + dispRangeZ_ * 0.6f);
				// With the example 600-wide row this gives 600 / 0.667 = 900 units of width.
				msgCanvasSize.x	= baseDispSize_.x / msgScratio;
			}
			// The seller is looked up every frame for bazaar offers; the result takes part in the
			// change check below.
			PlayerData concernedPlayer = null;
			if (mode_ == Mode.Bazaar_ItemOffer && equip_ != null && string.IsNullOrEmpty(equip_.SellerID) == false) {
				concernedPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(equip_.SellerID, string.Empty, true, false);
			}

			// Minus one second means no time to show; only Guild, Timeline and Mail replace it,
			// and Guild draws the time only when it is zero or more.
			TimeSpan subInfoTimeSpan = new TimeSpan(0, 0, -1);
			if (mode_ == Mode.Guild_QuestSelect) {
				if (!string.IsNullOrEmpty(itemID_) && QuestDataHelper.IsQuestExpirationDateExist(itemID_)) {
					subInfoTimeSpan = TimelineDataHelper.GetTimeLeft(QuestDataHelper.GetQuestExpirationDate(itemID_));
				}
			} else if (mode_ == Mode.Timeline) {
				if (timeline_ != null) {
					subInfoTimeSpan = TimelineDataHelper.GetElapsedTime(timeline_.Date);
				}
			} else if (mode_ == Mode.Mail) {
				if (!string.IsNullOrEmpty(itemID_)) {
					MailMessage mail = MailData.Mail.GetMailMessage(itemID_);
					if (mail != null) {
						subInfoTimeSpan = TimelineDataHelper.GetElapsedTime(mail.SendDate);
					}
				}
			}

			// Each case redraws only when one of its own inputs changed; cases not listed here
			// leave the text as last drawn.
			switch (mode_) {
			case Mode.Normal:
			case Mode.Make_ItemSelect:
			case Mode.Make_ItemQuantity:
			case Mode.Make_ItemRecipe:
			case Mode.Make_Progress:
			case Mode.Enhance_ItemSelect:
			case Mode.Enhance_ItemQuantity:
			case Mode.Decline_ItemSelect:
			case Mode.Decline_ItemConfirm:
			case Mode.Synthesis_ItemRecipe:
			case Mode.Synthesis_ItemSelect:
			case Mode.Polish_ItemSelect:
			case Mode.Polish_ItemConfirm:
			case Mode.GoodsShop_ItemBuy:
			case Mode.GoodsShop_ItemSell:
			case Mode.GoodsShop_ItemQuantity:
			case Mode.GoodsShop_ItemConfirm:
			case Mode.Bazaar_ItemOffer:
			case Mode.BattleCoin_ItemList:
			case Mode.BattleCoin_ItemConfirm:
			case Mode.Party_Consumable:
			case Mode.Party_ConsumableSelect:
			case Mode.Player_EquipChange:
			case Mode.Inventory:
				// Any difference from the snapshot triggers a full redraw; itemKey_ is not part of
				// this comparison.
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || itemNecessaryNum_ != msgItemNecessaryNum_ || itemPossessNum_ != msgItemPossessNum_ || itemQuantity_ != msgItemQuantity_ || itemPrice_ != msgItemPrice_ || itemMarkup_ != msgItemMarkup_ || equip_ != msgEquip_ || isEquipped_ != msgIsEquipped_ || equipSlot_ != msgEquipSlot_ || concernedPlayer != msgConcernedPlayer_ || isButtonUse_ != msgIsButtonUse_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb			= new StringBuilder();
					TextObj			text;
					solritor.Font		msgFont		= ctrl.GetMessage().GetFont();
					// The font is wiped first because every branch draws the whole message again
					// rather than patching one line.
					msgFont.ClearDraw();
					if (string.IsNullOrEmpty(itemID_) == false) {
						// Equipment uses the live equip_ when present; the static item data is
						// loaded only when there is no equip_, and each derived value falls back
						// to 0 or false when neither exists.
						if (EquipmentData.IsValidID(itemID_)) {
							EquipmentItemData	itemData		= null;
							if (equip_ == null) {
								itemData = DataLoader.GetData<EquipmentItemData>(itemID_);
							}
							int				 maxLevel		= (equip_ != null) ? equip_.MaxLevel : ((itemData != null) ? itemData.MaxLevel : 0);
							// Derived flags: enhanceable when the max level is above 0, declinable
							// when rarity is above 1, polishable only with exactly 4 skills.
							bool			 isEnhancable	= (maxLevel > 0);
							int				 rarity 		= (equip_ != null) ? equip_.Rarity : ((itemData != null) ? itemData.Rarity : 0);
							bool			 isDeclinable	= (rarity > 1);
							int				 skillNum		= (equip_ != null) ? equip_.Skills.Count : ((itemData != null) ? itemData.Skills.Count : 0);
							bool			 isPolishable	= (skillNum == 4);
							float			 rareEssencePosX= 0.0f;

							csb.Length	= 0;
							text		= TextMng.GetTextObj("MES_Shop_Item_Rarity");
							csb.Append("<size=");
							csb.Append(MSG_SIZE_M);
							csb.Append(">");
							// One rarity mark is repeated per rarity point, so rarity 3 gives
							// three marks; rarity 0 leaves only the size tags.
							for (int idx = 0 ; idx < rarity ; ++idx) {
								csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							}
							csb.Append("</size>");
							if (csb.Length > 0) {
								string			workMsg		= csb.ToString();
								UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
								// Right-aligns on the first row: x is half the canvas width minus
								// the text width, and y is the top edge at minus half the height.
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f), true);
								// The mark width is kept so the name on the same row is shortened
								// to end before it.
								rareEssencePosX				= msgSize.x;
							}

							csb.Length	= 0;
							// Enhance quantity shows the level change and the name as it would be
							// after enhancing, built from a clone so equip_ itself is not changed.
							if (mode_ == Mode.Enhance_ItemQuantity) {
								text	= TextMng.GetTextObj("MES_Shop_Item_EnhanceLevel");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, itemQuantity_.ToString());
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								text	= TextMng.GetTextObj("MES_Shop_Item_Arrow");
								csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
								if (equip_ != null) {
									EquipmentData	enhancedEquip	= equip_.Clone();
									enhancedEquip.Level				+= itemQuantity_;
									csb.Append(enhancedEquip.GetDispName());
								} else {
									// Without an equip_, a new item at exactly itemQuantity_
									// levels stands in for the enhanced result.
									EquipmentData	enhancedEquip	= new EquipmentData(itemID_);
									enhancedEquip.Level				= itemQuantity_;
									csb.Append(enhancedEquip.GetDispName());
								}
							} else {
								if (isEquipped_ == true) {
									// When equipped, a prefix naming the slot comes before the
									// item name.
									PlayerDataHelper.EquipSlotInfo	equipSlotInfo	= PlayerDataHelper.SearchEquipSlotInfoByEquipSlot(equipSlot_);
									text	= TextMng.GetTextObj("MES_Shop_Item_Equipped");
									TextObj	subText	= TextMng.GetTextObj("MES_EquipSlot_" + equipSlotInfo.msgName);
									parser_.SetPresetText(GameConst.TEXT_PRESET_0, subText.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
									csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								}
								if (equip_ != null) {
									csb.Append(equip_.GetDispName());
								} else {
									EquipmentData	work	= new EquipmentData(itemID_);
									csb.Append(work.GetDispName());
								}
							}
							if (csb.Length > 0) {
								string			workMsg1	= csb.ToString();
								csb.Length	= 0;
								csb.Append("<size=");
								csb.Append(MSG_SIZE_L);
								csb.Append(">");
								csb.Append(workMsg1);
								csb.Append("</size>");
								string			workMsg2	= csb.ToString();
								UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg2);
								float			workSizeX	= msgSize.x;
								// Example: a 655.2 canvas with marks 80 units wide leaves 655.2 -
								// (16 + 80) = 559.2 units for the name.
								float			sizeMaxX	= msgCanvasSize.x - ((rareEssencePosX > 0.0f) ? (MSG_DISP_PADD + rareEssencePosX) : 0.0f);
								// The measured width and the limit go to GetSizeReducedString so
								// the drawn name fits the space left of the rarity marks.
								workMsg2					= TimelineDataHelper.GetSizeReducedString(workMsg2, workSizeX, sizeMaxX);
								msgFont.DrawString(workMsg2, msgCanvasSize * -0.5f, true);
							}

							float			essenceSkillPosX= 0.0f;
							csb.Length	= 0;
							// Essence and two-handed tags are skipped while enhancing, where the
							// second row lists the new stats.
							if (mode_ != Mode.Enhance_ItemQuantity) {
								Essence	essence		= (equip_ != null) ? equip_.Essence : ((itemData != null) ? itemData.Essence : Essence.None);
								bool	twoHanded	= (equip_ != null) ? equip_.TwoHanded : ((itemData != null) ? itemData.TwoHanded : false);
								if (essence != Essence.None) {
									text	= TextMng.GetTextObj("MES_Essence_" + essence.ToString() + "_S");
									csb.Append("<size=");
									csb.Append(MSG_SIZE_S);
									csb.Append(">");
									csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
									csb.Append("</size>");
								}
								if (twoHanded) {
									if (csb.Length > 0) {
										csb.Append(" ");
									}
									text	= TextMng.GetTextObj("MES_Shop_Item_TwoHanded");
									csb.Append("<size=");
									csb.Append(MSG_SIZE_S);
									csb.Append(">");
									csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
									csb.Append("</size>");
								}
							}
							if (csb.Length > 0) {
								string			workMsg		= csb.ToString();
								UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
								// Right-aligned on the second row; its width is kept so the job
								// requirement list on that row stops short of it.
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y), true);
								essenceSkillPosX			= msgSize.x;
							}

							csb.Length	= 0;
							csb.Append("<size=");
							csb.Append(MSG_SIZE_S);
							csb.Append(">");
							// Enhance quantity lists stats after the added levels: base plus
							// increment times levels, so HP 100 with increment 5 and 3 levels
							// shows 115.
							if (mode_ == Mode.Enhance_ItemQuantity) {
								if (equip_ != null) {
									text	= TextMng.GetTextObj("MES_Prop_HP");
									csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
									csb.Append(":");
									csb.Append(equip_.HP + equip_.HPIncrement * itemQuantity_);
									csb.Append(" ");
									text	= TextMng.GetTextObj("MES_Prop_Attack_S");
									csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
									csb.Append(":");
									csb.Append(equip_.Attack + equip_.AttackIncrement * itemQuantity_);
									csb.Append(" ");
									text	= TextMng.GetTextObj("MES_Prop_Defense_S");
									csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
									csb.Append(":");
									csb.Append(equip_.Defense + equip_.DefenseIncrement * itemQuantity_);
									csb.Append(" ");
									text	= TextMng.GetTextObj("MES_Prop_Magic_S");
									csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
									csb.Append(":");
									csb.Append(equip_.Magic + equip_.MagicIncrement * itemQuantity_);
									csb.Append(" ");
									text	= TextMng.GetTextObj("MES_Prop_Agility_S");
									csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
									csb.Append(":");
									csb.Append(equip_.Speed + equip_.SpeedIncrement * itemQuantity_);
								}
							} else {
								// Lists every job with its level requirement; only the player's
								// current job is coloured, red when below the requirement or when
								// the item has none for it, green when met.
								PlayerData	player	= PlayerMng.GetInstance().MyPlayer;
								foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob))) {
									bool	isPlayerJob	= ((player != null) ? (job == player.Job) : false);
									int		levelReq	= (equip_ != null) ? equip_.GetLevelReq(job) : ((itemData != null) ? itemData.GetLevelReq(job) : 0);
									if (levelReq > 0) {
										int	jobLevel	= ((player != null) ? player.GetLevel(job) : 0);
										if (isPlayerJob == true) {
											if (jobLevel < levelReq) {
												csb.Append("<color=red>");
											} else {
												csb.Append("<color=green>");
											}
										}
										text	= TextMng.GetTextObj("MES_Job_" + job + "_S");
										csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
										csb.Append(levelReq);
										if (isPlayerJob == true) {
											csb.Append("</color>");
										}
									} else {
										if (isPlayerJob == true) {
											csb.Append("<color=red>");
										}
										text	= TextMng.GetTextObj("MES_Job_" + job + "_S");
										csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
										text	= TextMng.GetTextObj("MES_Shop_Item_EquipLevel_None");
										csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
										if (isPlayerJob == true) {
											csb.Append("</color>");
										}
									}
									// A small spacer separates consecutive job entries.
									csb.Append("<size=75> </size>");
								}
							}
							csb.Append("</size>");
							if (csb.Length > 0) {
								string			workMsg1	= csb.ToString();
								UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg1);
								float			workSizeX	= msgSize.x;
								float			sizeMaxX	= msgCanvasSize.x - ((essenceSkillPosX > 0.0f) ? (MSG_DISP_PADD + essenceSkillPosX) : 0.0f);
								string			workMsg2	= TimelineDataHelper.GetSizeReducedString(workMsg1, workSizeX, sizeMaxX);
								msgFont.DrawString(workMsg2, msgCanvasSize * -0.5f + new UnityEngine.Vector2(0.0f, msgPitch.y), true);
							}

							// The default time is rarity times quantity; enhance uses the quantity
							// alone, and decline and polish split a shop value into hours and the
							// remainder in minutes.
							int				inputNum	= itemQuantity_;
							int				necessaryTime	= rarity * inputNum;
							int				necessaryTimeSpare	= 0;
							csb.Length		= 0;
							if (mode_ == Mode.Make_ItemSelect || mode_ == Mode.Enhance_ItemQuantity || (mode_ == Mode.Decline_ItemSelect && true == isDeclinable) || (mode_ == Mode.Decline_ItemConfirm && true == isDeclinable) || (mode_ == Mode.Polish_ItemSelect && true == isPolishable) || (mode_ == Mode.Polish_ItemConfirm && true == isPolishable)) {
								if (mode_ == Mode.Enhance_ItemQuantity) {
									necessaryTime	= inputNum;
								} else if (mode_ == Mode.Decline_ItemSelect || mode_ == Mode.Decline_ItemConfirm) {
									// A zero shop value is treated as 60, giving 1 hour and 0
									// minutes; a value of 90 gives 1 hour and 30 minutes.
									necessaryTime		= (ShopData.DowngradeTime != 0 ? ShopData.DowngradeTime : 60) / 60;
									necessaryTimeSpare	= (ShopData.DowngradeTime != 0 ? ShopData.DowngradeTime : 60) % 60;
								} else if (mode_ == Mode.Polish_ItemSelect || mode_ == Mode.Polish_ItemConfirm) {
									necessaryTime		= (ShopData.PolishTime != 0 ? ShopData.PolishTime : 60) / 60;
									necessaryTimeSpare	= (ShopData.PolishTime != 0 ? ShopData.PolishTime : 60) % 60;
								}
								// Each part is drawn only when above zero, so a zero hour count
								// prints just the minutes.
								if (necessaryTime > 0) {
									text	= TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Hours");
									parser_.SetPresetText(GameConst.TEXT_PRESET_0, necessaryTime.ToString());
									csb.Append("<size=");
									csb.Append(MSG_SIZE_M);
									csb.Append(">");
									csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
									csb.Append("</size>");
								}
								if (necessaryTimeSpare > 0) {
									text	= TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Minutes");
									parser_.SetPresetText(GameConst.TEXT_PRESET_0, necessaryTimeSpare.ToString());
									csb.Append("<size=");
									csb.Append(MSG_SIZE_M);
									csb.Append(">");
									csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
									csb.Append("</size>");
								}
							}
							if (csb.Length > 0) {
								string			workMsg		= csb.ToString();
								UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
								// Right-aligned at a quarter of the canvas width on the third row,
								// leaving the right end of that row for the price.
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.25f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
							}

							csb.Length	= 0;
							// The price is the base price times the quantity, then adjusted per
							// mode; every computed case is raised to at least 1, while the bazaar
							// shows itemPrice_ as given.
							if (mode_ == Mode.Make_ItemSelect || mode_ == Mode.Enhance_ItemQuantity || (mode_ == Mode.Decline_ItemSelect && true == isDeclinable) || (mode_ == Mode.Decline_ItemConfirm && true == isDeclinable) || (mode_ == Mode.Polish_ItemSelect && true == isPolishable) || (mode_ == Mode.Polish_ItemConfirm && true == isPolishable) || (mode_ == Mode.GoodsShop_ItemBuy || mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm || mode_ == Mode.Bazaar_ItemOffer)) {
								int				price	= (equip_ != null) ? equip_.Price * inputNum : ((itemData != null) ? itemData.Price * inputNum : 0);
								if (mode_ == Mode.Enhance_ItemQuantity) {
									// Example: base price 250 and quantity 3 give 750; enhancing
									// charges ceil(75.0) = 75, declining or selling 375, and
									// buying with markup 1.2 gives 900.
									price	= UnityEngine.Mathf.CeilToInt(price * 0.1f);
									if (price < 1) {
										price	= 1;
									}
								} else if (mode_ == Mode.Decline_ItemSelect || mode_ == Mode.Decline_ItemConfirm) {
									price	= UnityEngine.Mathf.CeilToInt(price * 0.5f);
									if (price < 1) {
										price	= 1;
									}
								} else if (mode_ == Mode.GoodsShop_ItemBuy) {
									price	= UnityEngine.Mathf.CeilToInt(price * itemMarkup_);
									if (price < 1) {
										price	= 1;
									}
								} else if (mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm) {
									price	= UnityEngine.Mathf.CeilToInt(price * 0.5f);
									if (price < 1) {
										price	= 1;
									}
								} else if (mode_ == Mode.Bazaar_ItemOffer) {
									price	= itemPrice_;
								}
								text	= TextMng.GetTextObj("MES_Shop_Item_Price");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, price.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								// Price sits on the third row, or the fourth in the long layout
								// where extra offer or coin lines take the rows above.
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * ((isLongMessage == false) ? 2.0f : 3.0f)), true);
							}

							csb.Length	= 0;
							// Enhance select shows the maximum level only for items that can be
							// enhanced.
							if (mode_ == Mode.Enhance_ItemSelect && true == isEnhancable) {
								text	= TextMng.GetTextObj("MES_Shop_Item_Enhancable");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, maxLevel.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
							}

							csb.Length	= 0;
							if (mode_ == Mode.Decline_ItemSelect || mode_ == Mode.Decline_ItemConfirm) {
								// Decline and polish screens show a cannot-do line instead of time
								// and price when the item fails the rarity or skill count test.
								if (false == isDeclinable) {
									text	= TextMng.GetTextObj("MES_Shop_Item_Undeclineable");
									csb.Append("<size=");
									csb.Append(MSG_SIZE_M);
									csb.Append(">");
									csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
									csb.Append("</size>");
								}
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
							}

							csb.Length	= 0;
							if (mode_ == Mode.Polish_ItemSelect || mode_ == Mode.Polish_ItemConfirm) {
								if (false == isPolishable) {
									text	= TextMng.GetTextObj("MES_Shop_Item_Unpolishable");
									csb.Append("<size=");
									csb.Append(MSG_SIZE_M);
									csb.Append(">");
									csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
									csb.Append("</size>");
								}
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
							}

							// Each item branch ends with the same hand-off to the bazaar or battle
							// coin extra lines.
							if (mode_ == Mode.Bazaar_ItemOffer) {
								SetupMessageDisp_OfferProperty(msgFont, msgCanvasSize, msgPitch, concernedPlayer);
							} else if (mode_ == Mode.BattleCoin_ItemList || mode_ == Mode.BattleCoin_ItemConfirm) {
								SetupMessageDisp_BattleCoinExchange(msgFont, msgCanvasSize, msgPitch, concernedPlayer);
							}
						} else if (ConsumableItemData.IsValidID(itemID_)) {
							ConsumableItemData	itemData	= DataLoader.GetData<ConsumableItemData>(itemID_);

							csb.Length	= 0;
							csb.Append("<size=");
							csb.Append(MSG_SIZE_L);
							csb.Append(">");
							// The display name is looked up through EquipmentData.GetDispName with
							// the item id, as in the ingredient and accessory branches.
							csb.Append(EquipmentData.GetDispName(itemID_));
							csb.Append("</size>");
							if (csb.Length > 0) {
								msgFont.DrawString(csb.ToString(), msgCanvasSize * -0.5f, true);
							}

							int	rarity	= (itemData != null) ? itemData.Rarity : 0;
							csb.Length	= 0;
							text		= TextMng.GetTextObj("MES_Shop_Item_Rarity");
							csb.Append("<size=");
							csb.Append(MSG_SIZE_M);
							csb.Append(">");
							for (int idx = 0 ; idx < rarity ; ++idx) {
								csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							}
							csb.Append("</size>");
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f), true);
							}

							int	inputNum = itemQuantity_;

							#region for GoodsShop
							// A confirm row in bundle-sell mode shows the quantity line only when
							// more than one is owned.
							bool isBundleSell = (mode_ == Mode.GoodsShop_ItemConfirm && 
								ShopSceneGoodsShop.GetGoodsShopActionType() == 
								ShopSceneGoodsShop.GoodsShopActionType.BundleSell && 
								itemPossessNum_ > 1);
							#endregion

							csb.Length	= 0;
							if (mode_ == Mode.Make_ItemQuantity || mode_ == Mode.Make_Progress || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.Bazaar_ItemOffer || mode_ == Mode.BattleCoin_ItemList || mode_ == Mode.BattleCoin_ItemConfirm || isBundleSell) {
								text	= TextMng.GetTextObj("MES_Shop_Item_Quantity");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, inputNum.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_S);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y), true);
							}

							// Crafting time is the shop's per-item time times the quantity, shown
							// as minutes; 5 per item and 4 items gives 20.
							int	necessaryTime	= ShopData.AlchemyTime * itemQuantity_;
							csb.Length	= 0;
							if (mode_ == Mode.Make_ItemSelect || mode_ == Mode.Make_ItemQuantity || mode_ == Mode.Enhance_ItemQuantity) {
								text	= TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Minutes");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, necessaryTime.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.25f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
							}

							csb.Length	= 0;
							if (mode_ == Mode.Make_ItemSelect || mode_ == Mode.Make_ItemQuantity || mode_ == Mode.GoodsShop_ItemBuy || mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm || mode_ == Mode.Bazaar_ItemOffer) {
								int				price	= (itemData != null) ? itemData.Price * inputNum : 0;
								if (mode_ == Mode.GoodsShop_ItemBuy) {
									price	= UnityEngine.Mathf.CeilToInt(price * itemMarkup_);
									if (price < 1) {
										price	= 1;
									}
								} else if (mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm) {
									price	= UnityEngine.Mathf.CeilToInt(price * 0.5f);
									if (price < 1) {
										price	= 1;
									}
								} else if (mode_ == Mode.Bazaar_ItemOffer) {
									price	= itemPrice_;
								}
								text	= TextMng.GetTextObj("MES_Shop_Item_Price");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, price.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * ((isLongMessage == false) ? 2.0f : 3.0f)), true);
							}

							csb.Length	= 0;
							// Owned count; on sell screens it moves to a quarter of the width so
							// the price keeps the right end of the same row.
							if (mode_ == Mode.Make_ItemRecipe || mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm || mode_ == Mode.Party_ConsumableSelect || mode_ == Mode.Inventory) {
								int	itemNum	= itemPossessNum_;
								text		= TextMng.GetTextObj("MES_Shop_Item_PossessNum");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, itemNum.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								if (mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm) {
									msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.25f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
								} else {
									msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
								}
							}

							if (mode_ == Mode.Bazaar_ItemOffer) {
								SetupMessageDisp_OfferProperty(msgFont, msgCanvasSize, msgPitch, concernedPlayer);
							} else if (mode_ == Mode.BattleCoin_ItemList || mode_ == Mode.BattleCoin_ItemConfirm) {
								SetupMessageDisp_BattleCoinExchange(msgFont, msgCanvasSize, msgPitch, concernedPlayer);
							}
						} else if (IngredientItemData.IsValidID(itemID_)) {
							IngredientItemData	itemData	= DataLoader.GetData<IngredientItemData>(itemID_);

							csb.Length	= 0;
							csb.Append("<size=");
							csb.Append(MSG_SIZE_L);
							csb.Append(">");
							csb.Append(EquipmentData.GetDispName(itemID_));
							csb.Append("</size>");
							if (csb.Length > 0) {
								msgFont.DrawString(csb.ToString(), msgCanvasSize * -0.5f, true);
							}

							if (!itemID_.Contains("ingredient_Wallpaper")) {
								int	rarity	= (itemData != null) ? itemData.Rarity : 0;
								csb.Length	= 0;
								text		= TextMng.GetTextObj("MES_Shop_Item_Rarity");
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								for (int idx = 0 ; idx < rarity ; ++idx) {
									csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
								}
								csb.Append("</size>");
								if (csb.Length > 0) {
									string			workMsg	= csb.ToString();
									UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
									msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f), true);
								}
							}

							int	inputNum = itemQuantity_;
							#region for GoodsShop
							bool isBundleSell = (mode_ == Mode.GoodsShop_ItemConfirm && 
								ShopSceneGoodsShop.GetGoodsShopActionType() == 
								ShopSceneGoodsShop.GoodsShopActionType.BundleSell && 
								itemPossessNum_ > 1);
							#endregion

							csb.Length	= 0;
							if (mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.Bazaar_ItemOffer || mode_ == Mode.BattleCoin_ItemList || mode_ == Mode.BattleCoin_ItemConfirm || isBundleSell) {
								text	= TextMng.GetTextObj("MES_Shop_Item_Quantity");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, inputNum.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_S);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y), true);
							}

							csb.Length	= 0;
							if (mode_ == Mode.Make_ItemRecipe) {
								// Needed amount is the per-craft amount times the quantity, so 3
								// per craft and 2 crafts shows 6.
								int	necessaryNum	= itemNecessaryNum_ * inputNum;
								text	= TextMng.GetTextObj("MES_Shop_Item_NecessaryNum");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, necessaryNum.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_S);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y), true);
							}

							csb.Length	= 0;
							if (mode_ == Mode.Make_ItemSelect || mode_ == Mode.Make_ItemQuantity || mode_ == Mode.GoodsShop_ItemBuy || mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm || mode_ == Mode.Bazaar_ItemOffer) {
								int				price	= (itemData != null) ? itemData.Price * inputNum : 0;
								if (mode_ == Mode.GoodsShop_ItemBuy) {
									price	= UnityEngine.Mathf.CeilToInt(price * itemMarkup_);
									if (price < 1) {
										price	= 1;
									}
								} else if (mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm) {
									price	= UnityEngine.Mathf.CeilToInt(price * 0.5f);
									if (price < 1) {
										price	= 1;
									}
								} else if (mode_ == Mode.Bazaar_ItemOffer) {
									price	= itemPrice_;
								}
								text		= TextMng.GetTextObj("MES_Shop_Item_Price");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, price.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * ((isLongMessage == false) ? 2.0f : 3.0f)), true);
							}

							csb.Length	= 0;
							if (mode_ == Mode.Make_ItemRecipe || mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm || mode_ == Mode.Inventory) {
								int	itemNum	= itemPossessNum_;
								text		= TextMng.GetTextObj("MES_Shop_Item_PossessNum");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, itemNum.ToString());
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								if (mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm) {
									msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.25f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
								} else {
									msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
								}
							}

							if (mode_ == Mode.Bazaar_ItemOffer) {
								SetupMessageDisp_OfferProperty(msgFont, msgCanvasSize, msgPitch, concernedPlayer);
							} else if (mode_ == Mode.BattleCoin_ItemList || mode_ == Mode.BattleCoin_ItemConfirm) {
								SetupMessageDisp_BattleCoinExchange(msgFont, msgCanvasSize, msgPitch, concernedPlayer);
							}
						} else if (AccessoryItemData.IsValidID(itemID_)) {
							AccessoryItemData	itemData	= DataLoader.GetData<AccessoryItemData>(itemID_);

							csb.Length	= 0;
							csb.Append("<size=");
							csb.Append(MSG_SIZE_L);
							csb.Append(">");
							csb.Append(EquipmentData.GetDispName(itemID_));
							csb.Append("</size>");
							if (csb.Length > 0) {
								msgFont.DrawString(csb.ToString(), msgCanvasSize * -0.5f, true);
							}

							csb.Length	= 0;
							csb.Append("<size=" + MSG_SIZE_S+ ">");
							csb.Append(TextMng.GetTextObj("MES_ItemSubCategory_" + itemData.Type).GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							csb.Append("</size>");
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y), true);
							}

							if (mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemConfirm || mode_ == Mode.Bazaar_ItemOffer) 
							{
								int price = (itemData != null) ? itemData.Price : 0;
								if (mode_ == Mode.GoodsShop_ItemSell || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.GoodsShop_ItemConfirm) {
									// The sell price here is halved by an int cast, which drops
									// the fraction: 7 becomes 3, and anything below 1 becomes 1.
									price = (int)(price * 0.5f);
									if (price < 1) {
										price = 1;
									}
								} else if (mode_ == Mode.Bazaar_ItemOffer) {
									price = itemPrice_;
								}

								text	= TextMng.GetTextObj("MES_Shop_Item_Price");
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, price.ToString());
								csb.Length	= 0;
								csb.Append("<size=");
								csb.Append(MSG_SIZE_M);
								csb.Append(">");
								csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								csb.Append("</size>");
								if (csb.Length > 0) {
									string workMsg = csb.ToString();
									UnityEngine.Vector2 msgSize = msgFont.GetStringDrawSize(workMsg);
									msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * ((isLongMessage == false) ? 2.0f : 3.0f)), true);
								}
							}

							if (mode_ == Mode.Bazaar_ItemOffer) {
								SetupMessageDisp_OfferProperty(msgFont, msgCanvasSize, msgPitch, concernedPlayer);
							} else if (mode_ == Mode.BattleCoin_ItemList || mode_ == Mode.BattleCoin_ItemConfirm) {
								SetupMessageDisp_BattleCoinExchange(msgFont, msgCanvasSize, msgPitch, concernedPlayer);
							}
						} else if (IsItemIDSpecial()) {
							if (itemID_ == "item_Unspecified_1") {
								text	= TextMng.GetTextObj("MES_Shop_Item_Synthesis_Unspecified_1");
								csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							} else if (itemID_ == "item_Unspecified_2") {
								text	= TextMng.GetTextObj("MES_Shop_Item_Synthesis_Unspecified_2");
								csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							}
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, msgSize * -0.5f, true);
							}
						}
					} else {
						csb.Length	= 0;
						if (ShopSceneGoodsShop.GetGoodsShopActionType() == ShopSceneGoodsShop.GoodsShopActionType.BundleSell && index_ == 0 && string.IsNullOrEmpty(itemID_)) {
							text	= TextMng.GetTextObj("MES_Shop_Item_DoNotSell");
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						} else if (mode_ == Mode.Synthesis_ItemSelect || mode_ == Mode.Party_ConsumableSelect) {
							text	= TextMng.GetTextObj("MES_Shop_Item_Deselect");
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						} else if (mode_ == Mode.Bazaar_ItemOffer) {
							// The add-offer text is left out when the extra button is shown, so
							// the two do not overlap.
							if (isButtonUse_ == false) {
								text	= TextMng.GetTextObj("MES_Shop_Item_AddOffer");
								csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							}
						} else if (mode_ == Mode.Party_Consumable) {
							text	= TextMng.GetTextObj("MES_Shop_Item_AddConsumable");
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						} else if (mode_ == Mode.Player_EquipChange) {
							text	= TextMng.GetTextObj("MES_Shop_Item_Disarm");
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						}
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, msgSize * -0.5f, true);
						}
					}

					// The snapshot is taken after drawing, so the next frame skips the rebuild
					// unless something changed.
					msgMode_			= mode_;
					msgItemID_			= itemID_;
					msgItemNecessaryNum_ = itemNecessaryNum_;
					msgItemPossessNum_	= itemPossessNum_;
					msgItemQuantity_	= itemQuantity_;
					msgItemPrice_		= itemPrice_;
					msgItemMarkup_		= itemMarkup_;
					msgEquip_			= equip_;
					msgIsEquipped_		= isEquipped_;
					msgEquipSlot_		= equipSlot_;
					msgConcernedPlayer_ = concernedPlayer;
					msgIsButtonUse_		= isButtonUse_;
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			// Sort and filter rows draw a centred label whose text key is built from a per-mode
			// prefix and itemID_; modes not listed in the inner switch use the sort key prefix.
			case Mode.Bazaar_ItemSortOrder:
			case Mode.Bazaar_ItemSortOrder_EquipLevel:
			case Mode.Bazaar_ItemFilter:
			case Mode.Bazaar_ItemFilter_EquipItemType:
			case Mode.Bazaar_ItemFilter_Essence:
			case Mode.Bazaar_ItemFilter_Skill:
			case Mode.Bazaar_ItemFilter_EquipLevel:
			case Mode.Bazaar_ItemFilter_Resist:
			case Mode.Bazaar_ItemFilter_SkillElement:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || itemKey_ != msgItemKey_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					TextObj			text;
					solritor.Font		msgFont	= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					if (string.IsNullOrEmpty(itemID_) == false) {
						csb.Length	= 0;
						switch (mode_) {
						case Mode.Bazaar_ItemSortOrder:
						default:
							text	= TextMng.GetTextObj("MES_Bazaar_SortKey_" + itemID_);
							break;

						case Mode.Bazaar_ItemSortOrder_EquipLevel:
						case Mode.Bazaar_ItemFilter_EquipLevel:
							text	= TextMng.GetTextObj("MES_Job_" + itemID_);
							break;

						case Mode.Bazaar_ItemFilter_EquipItemType:
							text	= TextMng.GetTextObj("MES_EquipItemType_" + itemID_);
							break;

						case Mode.Bazaar_ItemFilter_Essence:
							text	= TextMng.GetTextObj("MES_Essence_" + itemID_);
							break;

						case Mode.Bazaar_ItemFilter_Skill:
							text	= TextMng.GetTextObj("MES_" + itemID_);
							break;

						case Mode.Bazaar_ItemFilter_Resist:
							text	= TextMng.GetTextObj("MES_Shop_Item_Filter_" + itemID_);
							break;

						case Mode.Bazaar_ItemFilter_SkillElement:
							text	= TextMng.GetTextObj("MES_Resist_" + itemID_);
							break;
						}
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, msgSize * -0.5f, true);
						}

						csb.Length	= 0;
						// Three filter modes also show the current value from itemKey_ ending at
						// 40% of the canvas width.
						if (mode_ == Mode.Bazaar_ItemFilter || mode_ == Mode.Bazaar_ItemFilter_EquipLevel || mode_ == Mode.Bazaar_ItemFilter_Resist) {
							if (string.IsNullOrEmpty(itemKey_) == false) {
								csb.Append(itemKey_);
							}
						}
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.4f - msgSize.x, msgSize.y * -0.5f), true);
						}
					} else {
						csb.Length	= 0;
						// With no id, only the skill element filter shows a deselect label.
						if (mode_ == Mode.Bazaar_ItemFilter_SkillElement) {
							text	= TextMng.GetTextObj("MES_Shop_Item_Filter_Deselect");
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						}
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, msgSize * -0.5f, true);
						}
					}
					msgMode_		= mode_;
					msgItemID_		= itemID_;
					msgItemKey_		= itemKey_;
					msgCanvasSize_	= msgCanvasSize;
				}
				break;
			// Product name and price come from the billing service, each shortened to the canvas
			// width; the price is measured again after shortening so it right-aligns on the third
			// row.
			case Mode.Bank_GoldQuantity:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb					= new StringBuilder();
					solritor.Font		msgFont				= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					if (string.IsNullOrEmpty(itemID_) == false) {
						csb.Length	= 0;
						csb.Append(BillingServiceLocator.GetService().GetProductName(itemID_));
						if (csb.Length > 0) {
							string				workMsg	= csb.ToString();
							UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
							workMsg	= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x);
							msgFont.DrawString(workMsg, msgCanvasSize * -0.5f, true);
						}
						csb.Length	= 0;
						csb.Append(BillingServiceLocator.GetService().GetProductPrice(itemID_));
						if (csb.Length > 0) {
							string				workMsg	= csb.ToString();
							UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
							workMsg	= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x);
							msgSize	= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
						}
					}
					msgMode_			= mode_;
					msgItemID_			= itemID_;
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			// Quest rows show time left at the top right, the title on the left shortened to avoid
			// it, and the reward line right-aligned below.
			case Mode.Guild_QuestSelect:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || subInfoTimeSpan != msgTimeSpan_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					solritor.Font		msgFont	= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					if (string.IsNullOrEmpty(itemID_) == false) {
						UnityEngine.Vector2		msgSize;
						QuestData questData = BattleUty.GetQuestData(itemID_);
						if (questData != null) {
							string		workMsg		= string.Empty;
							float		workMsgSize	= 0.0f;
							// A negative span, the default included, leaves the time text empty,
							// and the title may then use the full width.
							if (subInfoTimeSpan >= TimeSpan.Zero) {
								workMsg	= TimelineDataHelper.GetTimeSpanTimeLeftString(subInfoTimeSpan);
							}
							if (string.IsNullOrEmpty(workMsg) == false) {
								csb.Length	= 0;
								csb.Append("<size=");
								csb.Append(MSG_SIZE_S);
								csb.Append(">");
								csb.Append(workMsg);
								csb.Append("</size>");
								if (csb.Length > 0) {
									string		workMsg1	= csb.ToString();
									msgSize					= msgFont.GetStringDrawSize(workMsg1);
									workMsg1				= TimelineDataHelper.GetSizeReducedString(workMsg1, msgSize.x, msgCanvasSize.x * 0.28f);
									msgSize					= msgFont.GetStringDrawSize(workMsg1);
									// The time is limited to 28% of the width and lifted by a
									// fifth of its own height to sit above the title baseline.
									msgFont.DrawString(workMsg1, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgSize.y * -0.2f), true);
									workMsgSize			= msgSize.x;
								}
							}
							csb.Length	= 0;
							csb.Append("<size=");
							csb.Append(MSG_SIZE_2L);
							csb.Append(">");
							csb.Append(questData.GetTitleDispString());
							csb.Append("</size>");
							if (csb.Length > 0) {
								string		workMsg1	= csb.ToString();
								msgSize					= msgFont.GetStringDrawSize(workMsg1);
								float		workSizeX	= msgSize.x;
								float		sizeMaxX	= msgCanvasSize.x - ((workMsgSize > 0.0f) ? (MSG_DISP_PADD + workMsgSize) : 0.0f);
								workMsg1				= TimelineDataHelper.GetSizeReducedString(workMsg1, workSizeX, sizeMaxX);
								msgFont.DrawString(workMsg1, new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y * 0.1875f), true);
							}

							csb.Length	= 0;
							csb.Append("<size=");
							csb.Append(MSG_SIZE_M);
							csb.Append(">");
							csb.Append(TextMng.GetTextObj("MES_Shop_Item_Quest_Reward").GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							csb.Append(" ");
							// Item rewards show the item name, adding the count only above 1;
							// without a reward item the quantity is formatted with the price text.
							if (string.IsNullOrEmpty(questData.RewardItem) == false) {
								csb.Append(EquipmentData.GetDispName(questData.RewardItem));
								if (questData.RewardQuantity > 1) {
									csb.Append(" ");
									parser_.SetPresetText(GameConst.TEXT_PRESET_0, questData.RewardQuantity.ToString());
									csb.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_RewardNum").GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
								}
							} else {
								parser_.SetPresetText(GameConst.TEXT_PRESET_0, questData.RewardQuantity.ToString());
								csb.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Price").GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
							}
							csb.Append("</size>");
							if (csb.Length > 0) {
								workMsg			= csb.ToString();
								msgSize						= msgFont.GetStringDrawSize(workMsg);
								workMsg						= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * TOP3_ICON_DISP_SIZE_RATIO);
								msgSize						= msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f + msgSize.x * -1.0f, msgCanvasSize.y * -0.5f + msgPitch.y * 1.8125f), true);
							}
						}
					}
					msgMode_		= mode_;
					msgItemID_		= itemID_;
					msgTimeSpan_	= subInfoTimeSpan;
					msgCanvasSize_	= msgCanvasSize;
				}
				break;
			case Mode.Church_JobSelect:
				// Job select redraws on job or level change and shows one centred line of job name
				// and the level held in itemQuantity_.
				if (isRefresh_ == true || mode_ != msgMode_ || job_ != msgJob_ || itemQuantity_ != msgItemQuantity_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					TextObj			text;
					solritor.Font		msgFont	= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					text	= TextMng.GetTextObj("MES_Prop_JobAndLevel");
					parser_.SetPresetText(GameConst.TEXT_PRESET_0, TextMng.GetTextObj("MES_Job_" + job_).GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
					parser_.SetPresetText(GameConst.TEXT_PRESET_1, itemQuantity_.ToString());
					csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
					if (csb.Length > 0) {
						string			workMsg	= csb.ToString();
						UnityEngine.Vector2	msgSize	= msgFont.GetStringDrawSize(workMsg);
						msgFont.DrawString(workMsg, msgSize * -0.5f, true);
					}
					msgMode_			= mode_;
					msgJob_				= job_;
					msgItemQuantity_	= itemQuantity_;
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			case Mode.Board_WeeklyRanking:
			case Mode.Board_LastWeeklyRanking:
				// Ranking rows with an empty id never update the snapshot, so they keep
				// re-checking each frame and draw nothing.
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || msgCanvasSize != msgCanvasSize_ ) {
					if (!string.IsNullOrEmpty(itemID_)) {
						StringBuilder	csb	= new StringBuilder();
						TextObj			text;
						solritor.Font		msgFont	= ctrl.GetMessage().GetFont();
						UnityEngine.Vector2		playerNamePos = UnityEngine.Vector2.zero;
						UnityEngine.Vector2		lvPos = UnityEngine.Vector2.zero;
						msgFont.ClearDraw();
						if (player_ != null) {
							string msg = "";
	
							// Rows from 3 on draw the rank number; the top three get the badge
							// sprite instead, created on first need.
							if (index_ >= 3) {
	
								csb.Append("<size=" + 170f + ">");
								int rank = index_ + 1;
								csb.Append(rank + "位" + "</size>");
								
								if (csb.Length > 0) {
									msg = csb.ToString();
									playerNamePos = msgFont.GetStringDrawSize(msg);
									float posX = msgCanvasSize.x * -0.5f;
									// The rank moves left as it gains digits; rank 5 in a 600 by
									// 96 row at x 0 gives (-300 + 91.2) / 0.667 = -313.2, and
									// ranks of 1000 or more stay at the canvas left edge.
									if (rank < 10) {
										posX = (baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * 0.95f ) / msgScratio;
									} else if (rank < 100) {
										posX = (baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * 0.85f ) / msgScratio;
									} else if (rank < 1000) {
										posX = (baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * 0.75f ) / msgScratio;
									}
									msgFont.DrawString(msg, new UnityEngine.Vector2(posX, msgCanvasSize.y * -0.5f + msgPitch.y), true);
								}
								
							} else {
							
								if (top3Icon_ == null) {
									top3Icon_ = new solritor.Sprite(0);
									solritor.Debug.Assert(top3Icon_ != null);
									top3Icon_.Load("battleleague_icon/battleleague_ranking_icon.uss", string.Empty);
									if (parentObj_ != null) {
										top3Icon_.SetParentGameObject(parentObj_);
									}
								}
							}
	
							csb.Length	= 0;
							csb.Append("<size=" + MSG_SIZE_L + ">");
							csb.Append(player_.Name + "</size>");
							msg = csb.ToString();
							// Name and job line start 180 message units right of the canvas left
							// edge, clearing the rank or badge.
							msgFont.DrawString(msg, new UnityEngine.Vector2(msgCanvasSize.x * -0.5f + 180, msgCanvasSize.y * -0.5f ), true);
	
							csb.Length	= 0;
							csb.Append("<size=" + MSG_SIZE_L + ">");
							text	= TextMng.GetTextObj("MES_Prop_JobAndLevel");
							parser_.SetPresetText(GameConst.TEXT_PRESET_0, TextMng.GetTextObj("MES_Job_" + player_.Job).GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							parser_.SetPresetText(GameConst.TEXT_PRESET_1, player_.GetCurrentJobLevel().ToString());
							csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
							csb.Append("</size>");
							if (csb.Length > 0) {
								msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f + 180, msgCanvasSize.y * -0.5f + msgPitch.y), true);
							}

							csb.Length	= 0;
							csb.Append("<size=" + MSG_SIZE_2L + ">");
							// itemPrice_ holds the BP value, right-aligned on the third row, with
							// a smaller BP label drawn from its right end.
							csb.Append(itemPrice_);
							csb.Append("</size>");
							if (csb.Length > 0) {
								msg = csb.ToString();
								playerNamePos = msgFont.GetStringDrawSize(msg);
								lvPos = new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - playerNamePos.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f);
								msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - playerNamePos.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
							}
	
							// posEnd works out to the canvas right edge, since lvPos.x plus the
							// value's width is half the canvas width.
							UnityEngine.Vector2 posEnd = new UnityEngine.Vector2(lvPos.x + playerNamePos.x, lvPos.y);
	
							csb.Length	= 0;
							csb.Append("<size=" + 67.5f + ">");
							csb.Append("BP");
							csb.Append("</size>");
							if (csb.Length > 0) {
								msg = csb.ToString();
								playerNamePos = msgFont.GetStringDrawSize(msg);
								msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(posEnd.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.2f), true);
							}
						}
						msgMode_		= mode_;
						msgItemID_		= itemID_;
						msgCanvasSize_	= msgCanvasSize;
					}
				}
				break;
			case Mode.Board_ThisWeekRewards:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					TextObj			text;
					solritor.Font		msgFont	= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					if (string.IsNullOrEmpty(itemID_) == false) {
						csb.Length	= 0;
						text	= TextMng.GetTextObj("MES_" + itemID_ );
						csb.Append("<size=" + MSG_SIZE_2L + ">");

						// A value above 1000 shows the participation award label; otherwise the
						// label is followed by the value.
						if (itemPrice_ > 1000) {
							text = TextMng.GetTextObj("MES_Board_ParticipationAward");
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						} else {
							text = TextMng.GetTextObj("MES_Board_ThisWeekRewards");
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE) + itemPrice_);
						}

						csb.Append("</size>");
						if (csb.Length > 0) {
							msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y * 0.2f), true);
						}

						csb.Length	= 0;
						csb.Append("<size=" + MSG_SIZE_2L + ">");

						// Gold, key and battle coin rewards use a fixed literal prefix; other
						// items show their name.
						if (itemID_ != GameConst.GOLD_ITEM_ID && itemID_ != GameConst.KEY_ITEM_ID && itemID_ != GameConst.BATTLE_COIN_ITEM_ID) {
							if (EquipmentData.IsValidID(itemID_)) {
								text	= TextMng.GetTextObj("MES_Equip_" + itemID_);
							} else {
								text	= TextMng.GetTextObj("MES_" + itemID_);
							}
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						} else {
							csb.Append("報酬： ");
						}
												
						// Gold adds the amount with a G suffix, key and coin add their name and
						// count, and equipment, consumables and ingredients add only the count.
						if (itemID_ == GameConst.GOLD_ITEM_ID) {
							csb.Append(itemQuantity_ + "G");
						} else if (itemID_ == GameConst.KEY_ITEM_ID || itemID_ == GameConst.BATTLE_COIN_ITEM_ID) {
							csb.Append(TextMng.GetTextObj("MES_" + itemID_).GetDispText(GameConst.LANGUAGE_ID.JAPANESE) + "×" + itemQuantity_);
						} else if (EquipmentData.IsValidID(itemID_) || ConsumableItemData.IsValidID(itemID_) || IngredientItemData.IsValidID(itemID_)) {
							csb.Append("×" + itemQuantity_);
						}

						csb.Append("</size>");
						if (csb.Length > 0) {
							msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y * 1.8f), true);
						}
					}
					msgMode_		= mode_;
					msgItemID_		= itemID_;
					msgCanvasSize_	= msgCanvasSize;
				}
				break;
			// Battle league item rows show consumable name and rarity; with no id, the
			// add-consumable text is placed at -1.25 of its own width.
			case Mode.Board_BattleLeagueItemList:
				if (isRefresh_ || mode_ != msgMode_ || itemID_ != msgItemID_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder csb = new StringBuilder();
					TextObj text;
					solritor.Font msgFont = ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					if (string.IsNullOrEmpty(itemID_) == false) {
						ConsumableItemData itemData	= DataLoader.GetData<ConsumableItemData>(itemID_);
						
						csb.Length	= 0;
						
						text		= TextMng.GetTextObj("MES_" + itemID_);
												
						csb.Append("<size=");
						csb.Append(MSG_SIZE_L);
						csb.Append(">");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append("</size>");
						
						if (csb.Length > 0) {
							msgFont.DrawString(csb.ToString(), msgCanvasSize * -0.5f, true);
						}
						
						int	rarity	= (itemData != null) ? itemData.Rarity : 0;
						csb.Length	= 0;
						text		= TextMng.GetTextObj("MES_Shop_Item_Rarity");
						csb.Append("<size=");
						csb.Append(MSG_SIZE_M);
						csb.Append(">");
						for (int idx = 0 ; idx < rarity ; ++idx) {
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						}
						csb.Append("</size>");
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f), true);
						}
						
						int inputNum = itemQuantity_;
						
						csb.Length	= 0;
						if (mode_ == Mode.Make_ItemQuantity || mode_ == Mode.Make_Progress || mode_ == Mode.GoodsShop_ItemQuantity || mode_ == Mode.Bazaar_ItemOffer ) {
							text	= TextMng.GetTextObj("MES_Shop_Item_Quantity");
							parser_.SetPresetText(GameConst.TEXT_PRESET_0, inputNum.ToString());
							csb.Append("<size=");
							csb.Append(MSG_SIZE_S);
							csb.Append(">");
							csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
							csb.Append("</size>");
						}
						if (csb.Length > 0) {
							msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y), true);
						}
					} else {
						csb.Length	= 0;
						text		= TextMng.GetTextObj("MES_Shop_Item_AddConsumable");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgSize.x * -1.25f, msgSize.y * -0.5f), true);
						}
					}
					msgMode_		= mode_;
					msgItemID_		= itemID_;
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			// Prize rows show the prize name, or a fixed literal and gold amount, then the
			// accessory sub category and an acquired label when the inventory holds it.
			case Mode.HidingShop_PrizeList:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					TextObj			text;
					solritor.Font		msgFont	= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					if (string.IsNullOrEmpty(itemID_) == false) {
						csb.Length	= 0;
						csb.Append("<size=" + MSG_SIZE_2L + ">");
						if (itemID_ != GameConst.GOLD_ITEM_ID) {
							if (EquipmentData.IsValidID(itemID_)) {
								text	= TextMng.GetTextObj("MES_Equip_" + itemID_);
							} else {
								text	= TextMng.GetTextObj("MES_" + itemID_);
							}
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						} else {
							csb.Append("報酬： ");
						}
						
						if (itemID_ == GameConst.GOLD_ITEM_ID) {
							csb.Append(itemQuantity_ + "G");
						}

						csb.Append("</size>");
						if (csb.Length > 0) {
							msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y * 0.2f), true);
						}


						AccessoryItemData	itemData		= DataLoader.GetData<AccessoryItemData>(itemID_);
						
						if (itemData != null) {
							csb.Length	= 0;
							csb.Append("<size=" + MSG_SIZE_S+ ">");
							csb.Append(TextMng.GetTextObj("MES_ItemSubCategory_" + itemData.Type).GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
							csb.Append("</size>");
							if (csb.Length > 0) {
								string			workMsg	= csb.ToString();
								UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgSize.y * -0.5f), true);
							}
						}

						if (InventoryData.Inventory.AccessoryItems.ContainsKey(itemID_)) {
						text = TextMng.GetTextObj("MES_Shop_Item_Acquired");
						csb.Length	= 0;
						csb.Append("<size=" + MSG_SIZE_2L+ ">");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append("</size>");
						if (csb.Length > 0) {
							msgFont.DrawString(csb.ToString(), new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y * 1.8f), true);
						}
					}
					}
					msgMode_		= mode_;
					msgItemID_		= itemID_;
					msgCanvasSize_	= msgCanvasSize;
				}
				break;
			// Floor rows show the floor number, or a no-auto-pilot text when itemQuantity_ is 0 or
			// less.
			case Mode.Dungeon_FloorSelect:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || itemKey_ != msgItemKey_ || itemQuantity_ != msgItemQuantity_  || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					solritor.Font		msgFont = ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					csb.Length	= 0;
					if (itemQuantity_ <= 0) {
						csb.Append(TextMng.GetTextObj("MES_Shop_Item_Floor_NoAutoPilot").GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
					} else {
						parser_.SetPresetText(GameConst.TEXT_PRESET_0, itemQuantity_.ToString());
						csb.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Floor").GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
					}

					if (csb.Length > 0) {
						string				workMsg = csb.ToString();
						UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
						// With an id the floor text is limited to a quarter of the width and
						// placed left of centre; without one it is centred and may use half.
						if (string.IsNullOrEmpty(itemID_) == false) {
							workMsg	= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * 0.25f);
							msgSize = msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * -0.25f, msgSize.y * -0.5f), true);
						} else {
							workMsg	= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * 0.5f);
							msgSize = msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgSize.x * -0.5f, msgSize.y * -0.5f), true);
						}
					}
				
				
					// When both id and key are set, the auto battle minutes from itemKey_ are
					// drawn ending at 27.5% of the width.
					if (string.IsNullOrEmpty(itemID_) == false && string.IsNullOrEmpty(itemKey_) == false) {
						csb.Length	= 0;

						parser_.SetPresetText(GameConst.TEXT_PRESET_0, itemKey_);
						csb.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_AutoBattle_Minutes").GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
	
						if (csb.Length > 0) {
							string				workMsg = csb.ToString();
							UnityEngine.Vector2	msgSize = msgFont.GetStringDrawSize(workMsg);
	
							workMsg	= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * 0.275f);
							msgSize = msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.275f + msgSize.x * -1.0f, msgSize.y * -0.5f), true);
						}
					}
					msgMode_                = mode_;
					msgItemID_              = itemID_;
					msgItemKey_             = itemKey_;
					msgItemQuantity_        = itemQuantity_;
					msgCanvasSize_          = msgCanvasSize;
				}
				break;
			// Total battle power is recomputed every frame before the comparison, so stat changes
			// trigger a redraw without SetRefresh.
			case Mode.Party_Player:
				if (player_ != null) {
					player_.SetupTotalBattlePower();
				}
				if (isRefresh_ == true || mode_ != msgMode_ || player_ != msgPlayer_ || (player_ != null && !player_.GetTotalBattlePower().IsEqual(msgPower_)) || msgCanvasSize != msgCanvasSize_ ) {
					StringBuilder	csb	= new StringBuilder();
					TextObj			text;
					solritor.Font		msgFont	= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					UnityEngine.Vector2		msgSize;
					// orgPower is the total power shown; nowPower is base plus friendship plus
					// equipment, used as the reference for the up and down marks.
					BattlePower		orgPower	= new BattlePower();
					if (player_ != null) {
						BattlePower		nowPower	= new BattlePower();
						nowPower.CopyFrom(player_.GetBaseBattlePower());
						nowPower.Add(player_.GetFriendshipBattlePower());
						nowPower.Add(player_.GetEquipBattlePower());

						orgPower.CopyFrom(player_.GetTotalBattlePower());

						msgFont.DrawString(player_.Name, msgCanvasSize * -0.5f, true);

						csb.Length	= 0;
						// Current HP is clamped at 0 and shown over max HP, which carries an up or
						// down mark when the total differs from the summed parts.
						csb.Append(UnityEngine.Mathf.Max(player_.GetTotalBattlePower().Hp, 0));
						csb.Append("/");
						csb.Append(GetParamWithUpDownString(orgPower.MaxHp, nowPower.MaxHp));
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							msgSize					= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f), true);
						}

						csb.Length	= 0;
						text		= TextMng.GetTextObj("MES_Prop_JobAndLevel");
						parser_.SetPresetText(GameConst.TEXT_PRESET_0, TextMng.GetTextObj("MES_Job_" + player_.Job).GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						parser_.SetPresetText(GameConst.TEXT_PRESET_1, player_.GetCurrentJobLevel().ToString());
						csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
						if(csb.Length > 0) {
							string			workMsg	= csb.ToString();
							msgSize					= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y), true);
						}

						csb.Length	= 0;
						text		= TextMng.GetTextObj("MES_Prop_Attack_S");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(":");
						csb.Append(GetParamWithUpDownString(orgPower.Attack, nowPower.Attack));
						csb.Append(" ");
						text		= TextMng.GetTextObj("MES_Prop_Defense_S");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(":");
						csb.Append(GetParamWithUpDownString(orgPower.Defense, nowPower.Defense));
						csb.Append(" ");
						text		= TextMng.GetTextObj("MES_Prop_Magic_S");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(":");
						csb.Append(GetParamWithUpDownString(orgPower.Magic, nowPower.Magic));
						csb.Append(" ");
						text		= TextMng.GetTextObj("MES_Prop_Agility_S");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(":");
						csb.Append(GetParamWithUpDownString(orgPower.Agility, nowPower.Agility));
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
						}
					}
					msgMode_			= mode_;
					msgPlayer_			= player_;
					if (player_ != null) {
						// Stored by copy so later changes to the player's power object differ from
						// the snapshot.
						msgPower_.CopyFrom(orgPower);
					}
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			// Enemy rows show name, HP over max HP at the right, and four stats on the second row;
			// stats are skipped when the monster data is not found.
			case Mode.Enemy_Encyclopedia:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					TextObj			text;
					solritor.Font		msgFont		= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					UnityEngine.Vector2		msgSize;
					MonsterData		monster 	= DataLoader.GetData<MonsterData>(itemID_);
					if (string.IsNullOrEmpty(itemID_) == false) {
						csb.Length	= 0;
						csb.Append(EnemyData.GetDispName(itemID_));
						if (csb.Length > 0) {
							string		workMsg	= csb.ToString();
							msgSize				= msgFont.GetStringDrawSize(workMsg);
							workMsg				= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * TOP3_ICON_DISP_SIZE_RATIO);
							msgFont.DrawString(workMsg, msgCanvasSize * -0.5f, true);
						}
					}
					if (monster != null) {
						csb.Length	= 0;
						csb.Append(monster.HP);
						csb.Append("/");
						csb.Append(monster.MaxHP);
						if (csb.Length > 0) {
							string		workMsg	= csb.ToString();
							msgSize				= msgFont.GetStringDrawSize(workMsg);
							workMsg				= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * 0.28f);
							msgSize				= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f), true);
						}

						csb.Length	= 0;
						text		= TextMng.GetTextObj("MES_Prop_Attack_S");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(":");
						csb.Append(monster.Attack);
						csb.Append(" ");
						text		= TextMng.GetTextObj("MES_Prop_Defense_S");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(":");
						csb.Append(monster.Defense);
						csb.Append(" ");
						text		= TextMng.GetTextObj("MES_Prop_Magic_S");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(":");
						csb.Append(monster.Magic);
						csb.Append(" ");
						text		= TextMng.GetTextObj("MES_Prop_Agility_S");
						csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(":");
						csb.Append(monster.Speed);
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y * 1.0f), true);
						}
					}
					msgMode_			= mode_;
					msgItemID_			= itemID_;
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			// Skill rows show name, charge turns and element at the right, and type and target on
			// the second row.
			case Mode.Skill_Encyclopedia:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					solritor.Font		msgFont		= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					UnityEngine.Vector2		msgSize;
					SkillData		skill 		= DataLoader.GetData<SkillData>(itemID_);
					if (string.IsNullOrEmpty(itemID_) == false) {
						csb.Length	= 0;
						csb.Append(SkillData.GetDispName(itemID_));
						if (csb.Length > 0) {
							string		workMsg	= csb.ToString();
							msgSize				= msgFont.GetStringDrawSize(workMsg);
							workMsg				= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * TOP3_ICON_DISP_SIZE_RATIO);
							msgFont.DrawString(workMsg, msgCanvasSize * -0.5f, true);
						}
					}
					if (skill != null) {
						csb.Length	= 0;
						csb.Append("<size=");
						csb.Append(MSG_SIZE_S);
						csb.Append(">");
						parser_.SetPresetText(GameConst.TEXT_PRESET_0, skill.ChargeTurns.ToString());
						csb.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Skill_ChargeTurn").GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
						csb.Append("</size>");
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							msgSize					= msgFont.GetStringDrawSize(workMsg);
							workMsg					= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * 0.28f);
							msgSize					= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f), true);
						}

						csb.Length	= 0;
						csb.Append("<size=");
						csb.Append(MSG_SIZE_S);
						csb.Append(">");
						csb.Append(TextMng.GetTextObj("MES_SkillElement_" + skill.Element + "_S").GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append("</size>");
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							msgSize					= msgFont.GetStringDrawSize(workMsg);
							workMsg					= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * 0.28f);
							msgSize					= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y), true);
						}

						csb.Length	= 0;
						parser_.SetPresetText(GameConst.TEXT_PRESET_0, TextMng.GetTextObj("MES_SkillType_" + skill.Type).GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Skill_Type").GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
						csb.Append(" / ");
						parser_.SetPresetText(GameConst.TEXT_PRESET_0, TextMng.GetTextObj("MES_SkillTarget_" + skill.Target).GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						csb.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Skill_Target").GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							msgSize					= msgFont.GetStringDrawSize(workMsg);
							workMsg					= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * TOP3_ICON_DISP_SIZE_RATIO);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y), true);
						}
					}
					msgMode_			= mode_;
					msgItemID_			= itemID_;
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			// itemID_ is a file path here; only existing files draw their name, last write time
			// and size in bytes, with a zero size in red.
			case Mode.Asset:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					solritor.Font		msgFont = ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					if (string.IsNullOrEmpty(itemID_) == false) {
						if (System.IO.File.Exists(itemID_) == true) {
							UnityEngine.Vector2				msgSize;
							System.IO.FileInfo	fileInfo	= new System.IO.FileInfo(itemID_);
							csb.Length	= 0;
							csb.Append(fileInfo.Name);
							if (csb.Length > 0) {
								string				workMsg	= csb.ToString();
								msgSize						= msgFont.GetStringDrawSize(workMsg);
								workMsg						= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x);
								msgFont.DrawString(workMsg, msgCanvasSize * -0.5f, true);
							}
							csb.Length	= 0;
							csb.Append("<size=");
							csb.Append(MSG_SIZE_S);
							csb.Append(">");
							csb.Append(fileInfo.LastWriteTime.ToString());
							csb.Append("</size>");
							if (csb.Length > 0) {
								string				workMsg	= csb.ToString();
								msgSize						= msgFont.GetStringDrawSize(workMsg);
								workMsg						= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x);
								msgSize						= msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y), true);
							}
							csb.Length	= 0;
							csb.Append("<size=");
							csb.Append(MSG_SIZE_S);
							csb.Append(">");
							csb.Append((fileInfo.Length <= 0L) ? "<color=red>" : "<color=green>");
							csb.Append(fileInfo.Length.ToString());
							csb.Append("</color> bytes");
							csb.Append("</size>");
							if (csb.Length > 0) {
								string				workMsg	= csb.ToString();
								msgSize						= msgFont.GetStringDrawSize(workMsg);
								workMsg						= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x);
								msgSize						= msgFont.GetStringDrawSize(workMsg);
								msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
							}
						}
					}
					msgMode_			= mode_;
					msgItemID_			= itemID_;
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			// Timeline rows with player and event show name, elapsed time and the event text;
			// otherwise an add-follow text shows when the extra button is hidden.
			case Mode.Timeline:
				if (isRefresh_ == true || mode_ != msgMode_ || player_ != msgPlayer_ || timeline_ != msgTimeline_ || subInfoTimeSpan != msgTimeSpan_ || isButtonUse_ != msgIsButtonUse_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					TextObj			text;
					solritor.Font		msgFont		= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					UnityEngine.Vector2		msgSize;
					if (player_ != null  && timeline_ != null) {
						if (string.IsNullOrEmpty(player_.Name) == false) {
							msgSize				= msgFont.GetStringDrawSize(player_.Name);
							string			workMsg	= TimelineDataHelper.GetSizeReducedString(player_.Name, msgSize.x, msgCanvasSize.x * TOP3_ICON_DISP_SIZE_RATIO);
							msgSize				= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, msgCanvasSize * -0.5f, true);
						}

						string	elapsedString			= TimelineDataHelper.GetTimeSpanElapsedTimeString(subInfoTimeSpan);
						csb.Length	= 0;
						csb.Append("<size=");
						csb.Append(MSG_SIZE_S);
						csb.Append(">");
						csb.Append(elapsedString);
						csb.Append("</size>");
						if (csb.Length > 0) {
							string				workMsg	= csb.ToString();
							msgSize						= msgFont.GetStringDrawSize(workMsg);
							workMsg						= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x * 0.28f);
							msgSize						= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgSize.y * -0.2f), true);
						}

						csb.Length	= 0;
						csb.Append(TimelineDataHelper.GetEventDispString(timeline_));
						if (csb.Length > 0) {
							string				workMsg	= csb.ToString();
							msgSize						= msgFont.GetStringDrawSize(workMsg);
							workMsg						= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x);
							msgSize						= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, msgCanvasSize * -0.5f + new UnityEngine.Vector2(0.0f, msgPitch.y), true);
						}
					} else {
						csb.Length	= 0;
						if (isButtonUse_ == false) {
							text	= TextMng.GetTextObj("MES_Shop_Item_AddFollow");
							csb.Append(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
						}
						if (csb.Length > 0) {
							string			workMsg	= csb.ToString();
							msgSize	= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, msgSize * -0.5f, true);
						}
					}

					msgMode_			= mode_;
					msgPlayer_			= player_;
					msgTimeline_		= timeline_;
					msgTimeSpan_		= subInfoTimeSpan;
					msgIsButtonUse_		= isButtonUse_;
					msgCanvasSize_		= msgCanvasSize;
				}
				break;
			// Mail rows show elapsed time since sending at the top right and the title below; the
			// sub icon is created on the first redraw in this mode.
			case Mode.Mail:
				if (isRefresh_ == true || mode_ != msgMode_ || itemID_ != msgItemID_ || subInfoTimeSpan != msgTimeSpan_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder	csb	= new StringBuilder();
					solritor.Font		msgFont	= ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					UnityEngine.Vector2		msgSize;
					MailMessage		mail	= null;
					if (string.IsNullOrEmpty(itemID_) == false) {
						mail	= MailData.Mail.GetMailMessage(itemID_);
					}
					if (mail != null) {
						string			workMsg	= TimelineDataHelper.GetTimeSpanElapsedTimeString(subInfoTimeSpan);
						csb.Length	= 0;
						csb.Append("<size=");
						csb.Append(MSG_SIZE_S);
						csb.Append(">");
						csb.Append(workMsg);
						csb.Append("</size>");

						if (csb.Length > 0) {
							workMsg						= csb.ToString();
							msgSize						= msgFont.GetStringDrawSize(workMsg);
							workMsg						= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x);
							msgSize						= msgFont.GetStringDrawSize(workMsg);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * 0.5f - msgSize.x, msgCanvasSize.y * -0.5f + msgSize.y * -0.2f), true);
						}
						
						csb.Length	= 0;
						csb.Append(mail.GetTitle());
						if (csb.Length > 0) {
							workMsg						= csb.ToString();
							msgSize						= msgFont.GetStringDrawSize(workMsg);
							workMsg						= TimelineDataHelper.GetSizeReducedString(workMsg, msgSize.x, msgCanvasSize.x);
							msgFont.DrawString(workMsg, new UnityEngine.Vector2(msgCanvasSize.x * -0.5f, msgCanvasSize.y * -0.5f + msgPitch.y * 1.0f), true);
						}
					}

					if (subIcon_ == null) {
						subIcon_ = new ShopStockItemIcon(parentObj_);
						solritor.Debug.Assert(subIcon_ != null);
					}
					msgMode_          = mode_;
					msgItemID_        = itemID_;
					msgTimeSpan_      = subInfoTimeSpan;
					msgCanvasSize_    = msgCanvasSize;
				}
				break;
			// Note rows show itemKey_ centred, shortened to the canvas width.
			case Mode.Note:
				if (isRefresh_ == true || mode_ != msgMode_ || itemKey_ != msgItemKey_ || msgCanvasSize != msgCanvasSize_) {
					StringBuilder   csb         = new StringBuilder();
					solritor.Font       msgFont     = ctrl.GetMessage().GetFont();
					msgFont.ClearDraw();
					
					csb.Length = 0;
					if (string.IsNullOrEmpty(itemKey_) == false) {
						csb.Append(itemKey_);
					}
					if (csb.Length > 0) {
						UnityEngine.Vector2  workSize;
						string  workStr  = csb.ToString();
						workSize = msgFont.GetStringDrawSize(workStr);
						workStr  = TimelineDataHelper.GetSizeReducedString(workStr, workSize.x, msgCanvasSize.x);
						workSize = msgFont.GetStringDrawSize(workStr);
						msgFont.DrawString(workStr, workSize * -0.5f, true);
					}
					
					msgMode_          = mode_;
					msgItemKey_       = itemKey_;
					msgCanvasSize_    = msgCanvasSize;
				}
				break;
			}
			// Cleared whatever the mode, so one SetRefresh call covers one redraw.
			isRefresh_ = false;

			// Placement is pushed every frame, redrawn or not, because position and scale follow
			// the current layout.
			ctrl.SetEnable(true);
			ctrl.SetDisp(isDisp_);
			ctrl.SetPos(msgPos);
			ctrl.SetScale(msgScale);
			ctrl.SetVertexColor(GetBaseColor());

		}

		/// <summary>
		/// Adds bazaar offer lines when no extra button is shown: the seller comment right-aligned
		/// on the third row and the offer duration on the fourth.
		/// </summary>
		private void SetupMessageDisp_OfferProperty(solritor.Font font, UnityEngine.Vector2 canvasSize, UnityEngine.Vector2 msgPitch, PlayerData concernedPlayer) {
			StringBuilder csb = new StringBuilder();

			if (equip_ != null && string.IsNullOrEmpty(equip_.Comment) == false && !isButtonUse_) {
				csb.Length = 0;
				csb.Append("<size=");
				csb.Append(MSG_SIZE_S);
				csb.Append(">");
				csb.Append(equip_.Comment);
				csb.Append("</size>");
				string workMsg = csb.ToString();
				UnityEngine.Vector2 msgSize = font.GetStringDrawSize(workMsg);
				float workSizeX = msgSize.x;
				float sizeMaxX = canvasSize.x;
				// The comment is shortened only when it is wider than the canvas, then measured
				// again so it right-aligns.
				if (workSizeX > sizeMaxX) {
					workMsg = TimelineDataHelper.GetSizeReducedString(workMsg, workSizeX, sizeMaxX);
				}
				msgSize = font.GetStringDrawSize(workMsg);
				font.DrawString(workMsg, new UnityEngine.Vector2(canvasSize.x * 0.5f - msgSize.x, canvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
			}

			csb.Length	= 0;
			if (equip_ != null && !isButtonUse_) { 
				csb.Append("<size=");
				csb.Append(MSG_SIZE_M);
				csb.Append(">");
				csb.Append(TimelineDataHelper.GetOfferDurationString(equip_.OfferedDate));
				csb.Append("</size>");
			}
			if (csb.Length > 0) {
				string workMsg = csb.ToString();
				font.DrawString(workMsg, new UnityEngine.Vector2(canvasSize.x * -0.5f, canvasSize.y * -0.5f + msgPitch.y * 3.0f), true);
			}

		}

		/// <summary>
		/// Adds battle coin lines: stock on the third row, the time left on the fourth, and the
		/// coin price at the right of the fourth row.
		/// </summary>
		private void SetupMessageDisp_BattleCoinExchange(solritor.Font font, UnityEngine.Vector2 canvasSize, UnityEngine.Vector2 msgPitch, PlayerData concernedPlayer) {
			StringBuilder   csb   = new StringBuilder();
			UnityEngine.Vector2  msgSize;

			int stock = itemPossessNum_;
			// A stock of -1 hides the stock line.
			if (stock != -1) {
				csb.Length = 0;
				TextObj text = TextMng.GetTextObj("MES_Shop_Item_Stock");
				parser_.SetPresetText(GameConst.TEXT_PRESET_0, stock.ToString());
				csb.Append("<size=");
				csb.Append(MSG_SIZE_M);
				csb.Append(">");
				csb.Append(parser_.ParseText(text.GetDispText(GameConst.LANGUAGE_ID.JAPANESE)));
				csb.Append("</size>");
				if (csb.Length > 0) {
					string workMsg	= csb.ToString();
					msgSize = font.GetStringDrawSize(workMsg);
					font.DrawString(workMsg, new UnityEngine.Vector2(canvasSize.x * 0.5f - msgSize.x, canvasSize.y * -0.5f + msgPitch.y * 2.0f), true);
				}
			}

			ShopSceneBattleCoin.BattleCoinExchangeItem item  = ShopSceneBattleCoin.ItemList[itemKey_];

			if (item.endDate.HasValue) {
				csb.Length = 0;
				if (isButtonUse_ == false) {
					csb.Append("<size=");
					csb.Append(MSG_SIZE_M);
					csb.Append(">");
					// The time left is measured to one day after the end date.
					csb.Append(TimelineDataHelper.GetBattleCoinExchgDurationString((ShopSceneBattleCoin.ItemList[itemKey_].endDate.Value.AddDays(1))));
					csb.Append("</size>");
				}
				if (csb.Length > 0) {
					string workMsg = csb.ToString();
					font.DrawString(workMsg, new UnityEngine.Vector2(canvasSize.x * -0.5f, canvasSize.y * -0.5f + msgPitch.y * 3.0f), true);
				}
			}

			// A stock of 0 skips the coin icon and price; SetDisp also hides an existing coin icon
			// then.
			if(stock != 0){
			if (moneyIcon_ == null) {
				moneyIcon_ = new solritor.Sprite(0);
				solritor.Debug.Assert(moneyIcon_ != null);
				moneyIcon_.Load("ing_icon/ing_icon.uss", string.Empty);
				moneyIcon_.SetAnimNo(GameConst.BATTLE_COIN_ITEM_ID);
				if (parentObj_ != null) {
					moneyIcon_.SetParentGameObject(parentObj_);
				}
			}


			csb.Length	= 0;
			csb.Append("<size=");
			csb.Append(MSG_SIZE_2L);
			csb.Append(">");
			csb.Append("×" + itemPrice_);
			csb.Append("</size>");
			if(csb.Length > 0){
				string workMsg	= csb.ToString();
				msgSize			= font.GetStringDrawSize(workMsg);
				// Saved so SetupMoneyIconDisp can put the coin icon just left of this text.
				battleCoinTextSize_ = msgSize.x;
				font.DrawString(workMsg, new UnityEngine.Vector2(canvasSize.x * 0.5f - msgSize.x, canvasSize.y * -0.5f + msgPitch.y * 3.0f), true);
			}
			}

		}

		/// <summary>
		/// Shows paramValue, green with a small top-aligned up mark when above orgValue, red with a
		/// bottom-aligned down mark when below, plain when equal; (120, 100) gives green 120 with
		/// the up mark.
		/// </summary>
		private string GetParamWithUpDownString(int paramValue, int orgValue) {
			StringBuilder	csb	= new StringBuilder();
			if (paramValue > orgValue) {
				csb.Append("<color=green>");
				csb.Append(paramValue);
				csb.Append("<size=80><alignv=top>");
				csb.Append(TextMng.GetTextObj("MES_Prop_ParamUp").GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
				csb.Append("</alignv></size></color>");
			} else if (paramValue < orgValue) {
				csb.Append("<color=red>");
				csb.Append(paramValue);
				csb.Append("<size=80><alignv=bottom>");
				csb.Append(TextMng.GetTextObj("MES_Prop_ParamDown").GetDispText(GameConst.LANGUAGE_ID.JAPANESE));
				csb.Append("</alignv></size></color>");
			} else {
				csb.Append(paramValue);
			}
			return csb.ToString();
		}

		/// <summary>
		/// Places the main icon and picks its content: a player portrait in player modes, otherwise
		/// the item with its check box state.
		/// </summary>
		private void SetupIconDisp() {
			if (icon_ != null) {
				// Example: a 600 by 96 row at the origin puts the icon centre at -300 + 52.8 =
				// -247.2 with a 72 by 72 size.
				UnityEngine.Vector3	iconPos		= new UnityEngine.Vector3(baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_X, baseDispPos_.y + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * ITEM_ICON_DISP_RATIO_MAX_X);
				UnityEngine.Vector2	iconSize	= new UnityEngine.Vector2(baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_X, baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_Y);
				UnityEngine.Vector3	substIconPos	= iconPos;
				UnityEngine.Vector3	subIconPos		= new UnityEngine.Vector3(baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_X, baseDispPos_.y + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * 0.4f);
				UnityEngine.Vector3	iconButtonPos	= iconPos;
				UnityEngine.Vector2	iconButtonSize	= iconSize;
				string				workIconItemID	= (string.IsNullOrEmpty(iconItemID_) == false) ? iconItemID_ : itemID_;
			// Weapon icons are moved by minus half their width and minus 0.3 of their height, so
			// the example moves to x -283.2 and y -21.6.
			if (EquipmentData.IsWeapon(workIconItemID)) {
					iconPos.x						+= iconSize.x * -0.5f;
					iconPos.y						+= iconSize.y * -0.3f;
				}
				icon_.SetDisp(isDisp_);
				icon_.SetOperate(isOperate_);
				icon_.SetGrayOut(isGrayOut_);
				icon_.SetHighlight(isHighlight_);
				icon_.SetHighlightType(highlightType_);
				// Player modes use the friendship level from the local player's map for other
				// players, and None for the local player or unknown ones.
				if (mode_ == Mode.Party_Player || mode_ == Mode.Timeline || mode_ == Mode.Board_WeeklyRanking || mode_ == Mode.Board_LastWeeklyRanking) {
					FriendshipLevel		friendshipLevel				= FriendshipLevel.None;
					PlayerData			myPlayer					= PlayerMng.GetInstance().MyPlayer;
					if (player_ != null
						 && myPlayer != null
						 && player_.PlayerID != myPlayer.PlayerID
						 && myPlayer.FriendshipLevels.ContainsKey(player_.PlayerID)
					) {
						friendshipLevel							= myPlayer.FriendshipLevels[player_.PlayerID];
					}
					string				iconId					= null;
					// Without face data a question icon is used; in Timeline mode only when there
					// is an event.
					if (player_ != null && player_.FaceDataReceived == false) {
						if (mode_ == Mode.Timeline) {
							if (timeline_ != null && timeline_.EventType != TimelineEventType.None) {
								iconId								= "question";
							}
						} else {
							iconId									= "question";
						}
					}
					icon_.SetItemID(iconId);
					icon_.SetEquipmentData(null);
					// The player portrait and medal are set only when no icon id was chosen.
					if (string.IsNullOrEmpty(iconId) == true) {
						icon_.SetPlayerData(player_);
						icon_.SetPlayerMedalUse(friendshipLevel != FriendshipLevel.None);
						icon_.SetPlayerFriendshipLevel(friendshipLevel);
					} else {
						icon_.SetPlayerData(null);
						icon_.SetPlayerMedalUse(false);
						icon_.SetPlayerFriendshipLevel(FriendshipLevel.None);
					}
					icon_.SetCheckBoxUse(false);
					icon_.SetCheckBoxChecked(false);
					icon_.SetAvailableCheck(false);
				} else {
					icon_.SetItemID(workIconItemID);
					icon_.SetEquipmentData(equip_);
					icon_.SetPlayerData(null);
					icon_.SetPlayerMedalUse(false);
					icon_.SetPlayerFriendshipLevel(FriendshipLevel.None);
					icon_.SetCheckBoxUse(isCheckBoxUse_);
					icon_.SetCheckBoxChecked(isCheckBoxChecked_);
					icon_.SetAvailableCheck(isAvailableCheck_);
				}
				icon_.SetPos(iconPos);
				icon_.SetSize(iconSize);
				// The substitute position keeps the unshifted place, and the sub position sits
				// deeper at 40% of the depth range.
				icon_.SetSubstPos(substIconPos);
				icon_.SetSubstSize(iconSize);
				icon_.SetSubPos(subIconPos);
				icon_.SetSubSize(iconSize);
				icon_.SetButtonUse(isIconButtonUse_);
				icon_.SetButtonPos(iconButtonPos);
				icon_.SetButtonSize(iconButtonSize);
				icon_.Update();
			}
		}

		/// <summary>
		/// The sub icon sits over the main icon's spot at 40% depth and shows only when sub icon
		/// use is set.
		/// </summary>
		private void SetupSubIconDisp() {
			if (subIcon_ != null) {
				UnityEngine.Vector3	iconPos		= new UnityEngine.Vector3(baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_X, baseDispPos_.y + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * 0.4f);
				UnityEngine.Vector2	iconSize	= new UnityEngine.Vector2(baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_X, baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_Y);
				subIcon_.SetDisp(isDisp_ && isSubIconUse_);
				subIcon_.SetOperate(isOperate_);
				subIcon_.SetGrayOut(isGrayOut_);
				subIcon_.SetHighlight(isHighlight_);
				subIcon_.SetHighlightType(highlightType_);
				subIcon_.SetItemID(subIconItemID_);
				subIcon_.SetPos(iconPos);
				subIcon_.SetSize(iconSize);
				subIcon_.Update();
			}
		}

		/// <summary>
		/// The add button shows and takes input only when its use flag is set, and gets the row
		/// layout to place itself.
		/// </summary>
		private void SetupButtonDisp() {
			if (button_ != null) {
				button_.SetDisp(isDisp_ && isButtonUse_);
				button_.SetOperate(isOperate_ && isButtonUse_);
				button_.SetButtonOperate(ShopStockItemButton.BTN_ID.DECIDE, isButtonOperate_);
				button_.SetButtonPosRatio(ShopStockItemButton.BTN_ID.DECIDE, buttonPosRatio_);
				button_.SetButtonSizeRatio(ShopStockItemButton.BTN_ID.DECIDE, buttonSizeRatio_);
				button_.SetButtonType(ShopStockItemButton.BTN_ID.DECIDE, buttonType_);
				button_.SetButtonText(ShopStockItemButton.BTN_ID.DECIDE, buttonText_);
				button_.SetDispPos(baseDispPos_);
				button_.SetDispSize(baseDispSize_);
				button_.SetDispRangeZ(dispRangeZ_);
				button_.Update();
			}
		}

		private void SetupRadioButtonDisp() {
			if (radioButton_ != null) {
				radioButton_.SetDisp(isDisp_ && isRadioButtonUse_);
				radioButton_.SetOperate(isOperate_ && isRadioButtonUse_);
				radioButton_.SetButtonChecked(ShopStockItemRadioButton.BTN_ID.DECIDE, isRadioButtonChecked_);
				radioButton_.SetButtonPosRatio(ShopStockItemRadioButton.BTN_ID.DECIDE, radioButtonPosRatio_);
				radioButton_.SetButtonSizeRatio(ShopStockItemRadioButton.BTN_ID.DECIDE, radioButtonSizeRatio_);
				radioButton_.SetDispPos(baseDispPos_);
				radioButton_.SetDispSize(baseDispSize_);
				radioButton_.SetDispRangeZ(dispRangeZ_);
				radioButton_.Update();
			}
		}

		/// <summary>
		/// The badge shows only for rows 0 to 2 in ranking modes; its animation name ends in index_
		/// + 1 after a zero.
		/// </summary>
		private void SetupTop3IconDisp() {
			if (top3Icon_ != null) {
				top3Icon_.SetDisp(index_ < 3 && isDisp_ && (mode_ == Mode.Board_WeeklyRanking || mode_ == Mode.Board_LastWeeklyRanking));
				top3Icon_.SetPos(new UnityEngine.Vector3(baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * MSG_DISP_MARGIN_RATIO_X,  baseDispPos_.y + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * 0.4f));
				// Scaled to 1% of the row height, so a 96-high row gives 0.96.
				top3Icon_.SetScale(new UnityEngine.Vector3(baseDispSize_.y * 0.01f, baseDispSize_.y * 0.01f, 1.0f));
				top3Icon_.SetAnimNo("battle_ranking_0" + (index_ + 1));
				top3Icon_.Update();
			}
		}

		/// <summary>
		/// The coin icon's scale ratio always uses the long-layout reference height, matching the
		/// battle coin text scale.
		/// </summary>
		private void SetupMoneyIconDisp() {
			if (moneyIcon_ != null) {
				float	msgScratio	= baseDispSize_.y / MSG_RES_SIZE_Y_FOUR;
				moneyIcon_.SetScale(new UnityEngine.Vector3(baseDispSize_.y * 0.002f, baseDispSize_.y * 0.002f, 1.0f));
				// Example: height 96 gives ratio 0.6; with text 100 units wide the icon sits 60 +
				// 54 units left of the row's right edge and a third of the height down.
				moneyIcon_.SetPos(new UnityEngine.Vector3(baseDispPos_.x + baseDispSize_.x * 0.5f - battleCoinTextSize_ * msgScratio - 90 * msgScratio, baseDispPos_.y - baseDispSize_.y * 0.33f, baseDispPos_.z + dispRangeZ_ * MSG_DISP_OFS_RATIO_X));
				// Half alpha when grayed out.
				moneyIcon_.SetVertexAlpha(isGrayOut_ ? 0.5f : 1.0f);
				moneyIcon_.Update();
			}
		}

	#region Tag Parser
		/// <summary>
		/// Created last in Init and used by every text build that fills preset slots.
		/// </summary>
		private void CreateTagParser() {
			parser_					= new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		private void DestroyTagParser() {
			if (parser_ != null) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	#endregion
	}
}
