/*
 * Builds and drives one scrolling list of headers and item rows shared by many town screens, such
 * as shops, crafting, the bazaar and the mailbox. SetupMode stores the screen mode, sets widget
 * modes and calls SetupItemInfo, which rebuilds the row and header data, grays out unusable rows,
 * may leave a ModeSetupResult verdict, sorts, and requests a refresh. Update then runs each frame:
 * it computes layout and scroll limits, maps a pool of 5 header and 20 recycled row widgets onto
 * visible rows, and records presses. Callers read presses through IsDecide and the GetResult
 * accessors, then reset them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using solritor;
using Debug = solritor.Debug;
using Font = solritor.Font;

namespace Pelrania {
/// <summary>
/// The fields isDisp_ and isOperate_ come from ShopPartsBase. isDisp_ is written here by SetDisp
/// and Init, and both are read every frame to decide what the child widgets show and accept.
/// </summary>
public class ShopStockList : ShopPartsBase
{
	// (スクロールバーの処理は共有するように)
	public ShopStockList(ShopStockList shareList)
	{
		// All construction happens in Init. Init also takes this instance's id from the static
		// counter, so its message control gets a name that no other list shares.
		Init(shareList);
	}

	/// <summary>
	/// Every screen state the list can present. SetupMode maps each value to a ShopStockItem row
	/// mode, and SetupItemInfo maps each to a row source. Several values share one row mode; for
	/// example, the bazaar bid and offer-list screens both use Bazaar_ItemOffer. Num is not a
	/// screen: Init puts it in msgMode_ so that the first empty-mailbox message is always drawn.
	/// </summary>
	public enum Mode
	{
		Make_ItemSelect = 0,
		Make_ItemQuantity,
		Make_ItemRecipe,
		Make_Progress,
		Make_ProgressAlchemy,
		Enhance_ItemSelect,
		Enhance_ItemQuantity,
		Enhance_ItemRecipe,
		Decline_ItemSelect,
		Decline_ItemConfirm,
		Synthesis_ItemRecipe,
		Synthesis_ItemSelect,
		Synthesis_ItemPreview,
		Polish_ItemSelect,
		Polish_ItemConfirm,
		GoodsShop_ItemBuySelect,
		GoodsShop_ItemBuyConfirm,
		GoodsShop_ItemSellSelect,
		GoodsShop_ItemSellSelect_OnlyForSell,
		GoodsShop_ItemSellQuantity,
		GoodsShop_ItemSellConfirm,
		GoodsShop_ItemBundleSellConfirm,
		Bazaar_ItemBidSelect,
		Bazaar_ItemBidSortOrder,
		Bazaar_ItemBidSortOrder_EquipLevel,
		Bazaar_ItemBidFilter,
		Bazaar_ItemBidFilter_EquipItemType,
		Bazaar_ItemBidFilter_Essence,
		Bazaar_ItemBidFilter_Skill,
		Bazaar_ItemBidFilter_EquipLevel,
		Bazaar_ItemBidFilter_Resist,
		Bazaar_ItemBidFilter_Resist_SkillElement,
		Bazaar_ItemBidConfirm,
		Bazaar_ItemOfferList,
		Bazaar_ItemOfferSelect,
		Bazaar_ItemOfferProperty,
		Bazaar_ItemOfferConfirm,
		Bazaar_ItemOfferRepurchase,
		Bank_GoldQuantity,
		Guild_QuestSelect_Current,
		Guild_QuestSelect_Cleared,
		Church_JobSelect,
		Board_WeeklyWorldRanking,
		Board_WeeklyFollowRanking,
		Board_LastWeeklyWorldRanking,
		Board_LastWeeklyFollowRanking,
		Board_ThisWeekRewards,
		Board_BattleLeagueGuide,
		Board_BattleLeagueStatus,
		Board_BattleLeagueItemList,
		Board_BattleLeagueItemSelect,
		HidingShop_ChestSelect,
		HidingShop_PrizeList,
		BattleCoin_ItemList,
		BattleCoin_ItemConfirm,
		Mailbox_MailSelect,
		Num
	};

	/// <summary>
	/// The verdict SetupItemInfo leaves in modeSetupResult_, read by callers through
	/// GetModeSetupResult. None means no blocking condition was found. Where several checks apply,
	/// each mode ranks them; Polish_ItemConfirm, for example, reports Unable before Equipped,
	/// Equipped before PolishingStoneShortage, and that before GoldShortage. GoldShortage is also
	/// used when the player lacks battle coins.
	/// </summary>
	public enum ModeSetupResult
	{
		None = 0,
		Unable,
		Equipped,
		IngShortage,
		GoldShortage,
		IngGoldShortage,
		CurLevelShortage,
		AllLevelShortage,
		CurJobExcluded,
		AllJobExcluded,
		Offer_QuantityTooFew,
		Offer_QuantityTooMuch,
		Offer_PriceTooFew,
		Offer_PriceTooMuch,
		Offer_Repurchase,
		StockShortage,
		PolishingStoneShortage,
		Num
	};

	/// <summary>
	/// Header widgets are created once, and header index j is always drawn by titles_[j]. The
	/// layout therefore handles at most five headers at a time.
	/// </summary>
	const int TITLE_NUM = 5;
	/// <summary>
	/// Row widgets are recycled. SetupItemDisp maps these 20 widgets onto the visible rows near the
	/// viewport, so a list longer than 20 rows reuses widgets as it scrolls.
	/// </summary>
	const int ITEM_NUM = 20;
	/// <summary>
	/// Number of rows that may scroll past the top before widgets start being reassigned to rows
	/// further down. See the rotation step in SetupItemDisp.
	/// </summary>
	const int ITEM_ROTATE_WITHHOLD_NUM = 4;
	/// <summary>
	/// Reference height for the placeholder message. SetupMessageDisp scales the message by the
	/// display height divided by this value; a 588-unit display, for example, gives a scale of
	/// about 0.766.
	/// </summary>
	const float MSG_RES_SIZE_Y = 768f;
	/// <summary>
	/// Share of the display width kept clear on the left. With the right margin also at 0.15, the
	/// message text is shortened to fit the middle 70 percent.
	/// </summary>
	const float MSG_DISP_MARGIN_RATIO_LX = 0.15f;
	const float MSG_DISP_MARGIN_RATIO_RX = 0.15f;

	/* 各メッセージ：パラメータ */
	static Color g_msgColor = Color.black;

	/* 画面構成情報テーブル */
	static UIMessageBuildInfo[] g_msgInfoList = {
		new UIMessageBuildInfo("MsgSSL", Vector3.zero, Vector2.one),
	};

	// クラス作成の重複回避用カウンタ
	static int totalIndex_ = 0;

	// プライベート変数

	DispObject dispObj_;

	/// <summary>
	/// Widget pools built in Init. Header widget j always shows titleInfoes_[j], while row widgets
	/// are remapped to rows every frame.
	/// </summary>
	ShopStockTitle[] titles_;
	ShopStockItem[] items_;

	/// <summary>
	/// Shared text parser. Preset slots 0 and 1 are filled just before each ParseText call, so the
	/// numbers land in the button or filter text being built.
	/// </summary>
	TextTagParser parser_;

	// パラメータ
	List<TitleInfo> titleInfoes_;
	/// <summary>
	/// Row data for the current mode, rebuilt by every SetupItemInfo and null after
	/// ReleaseItemInfo. ItemInfo is a struct, so every change here copies an entry, edits the copy
	/// and stores it back at the same index; editing the copy alone would leave the list unchanged.
	/// </summary>
	List<ItemInfo> itemInfoes_;

	/// <summary>
	/// Position given to the root object in SetupDisp while the list is shown.
	/// </summary>
	Vector3 pos_;
	/// <summary>
	/// Scroll offset, clamped into scrollLimitRect_ on every Update. The y value runs from
	/// scrollLimitRect_.yMin, which is zero or negative, up to 0; a more negative y moves the
	/// content up.
	/// </summary>
	Vector2 scrollPos_;
	/// <summary>
	/// The x range is always 0 to 0, so horizontal scrolling is pinned. yMin is the visible height
	/// minus the content height, capped at 0.
	/// </summary>
	Rect scrollLimitRect_;
	/// <summary>
	/// Count of valid headers. Loops are bounded by this count and by itemElemNum_ rather than by
	/// the lists' Count, and both counts drop to 0 whenever the lists are released.
	/// </summary>
	int titleElemNum_;
	int itemElemNum_;
	/// <summary>
	/// Widget sizes, read every frame in SetupDispInfo from the title and item classes.
	/// </summary>
	Vector2 titleDispSize_;
	/// <summary>
	/// Scrolled origin of the first header or row, recomputed in SetupDispInfo. Titles and rows are
	/// placed as offsets below it.
	/// </summary>
	Vector3 itemDispBasePos_;
	Vector2 itemDispSize_;

	string winModifiedName_;

	/// <summary>
	/// Scroll bar created in Init. SetupScrollBarDisp passes it scrollPos_.y and
	/// scrollLimitRect_.yMin every frame.
	/// </summary>
	ScrollBar scrlBar_;
	/// <summary>
	/// Count of rows scrolled wholly past the top. SetupItemDisp computes it and uses it to choose
	/// which rows the widget pool covers.
	/// </summary>
	int scrollNum_;

	/// <summary>
	/// Message control registered with UIMng under a per-instance name. It is used only for the
	/// empty-mailbox placeholder.
	/// </summary>
	UIMessageCtrl msgCtrl_;
	/// <summary>
	/// Set anew in every SetupMessageDisp. SetDisp shows the message only when both the list and
	/// this flag are on.
	/// </summary>
	bool isMsgDisp_;
	/// <summary>
	/// Mode and canvas size for which the message text was last drawn. The text is redrawn only
	/// when one of them changes.
	/// </summary>
	Mode msgMode_;
	Vector2 msgCanvasSize_;

	Mode mode_;
	TownType townType_;
	SpotType spotType_;
	/// <summary>
	/// Verdict from the latest SetupItemInfo. SetupMode clears it to None first, so modes that
	/// never set it report None.
	/// </summary>
	ModeSetupResult modeSetupResult_;

	/// <summary>
	/// Layout flags. When isShop_ is set, the shop banner height is taken out of the list area; the
	/// inventory banner height is taken out too, but only when isInventory_ is also set.
	/// </summary>
	bool isShop_;
	bool isInventory_;
	/// <summary>
	/// When set, Make_ItemSelect and GoodsShop_ItemBuySelect gray out equipment the current job
	/// cannot equip, and Make_ItemRecipe turns any job or level verdict into Unable.
	/// </summary>
	bool isEquippableOnly_;
	/// <summary>
	/// Buy-price multiplier from the current shop's data. It is reset to 1 at the start of every
	/// SetupItemInfo, so an unknown shop leaves prices unchanged.
	/// </summary>
	float markup_;

	/// <summary>
	/// Set in SetupItemDisp when a widget reports a press, and left set until the caller resets it.
	/// SetupMode also clears all three flags.
	/// </summary>
	bool isDecide_;
	bool isIconButtonDecide_;
	bool isAddButtonDecide_;
	/// <summary>
	/// Index into itemInfoes_ of the last pressed row; resultItemLineIndex_ is the index in items_
	/// of the widget that showed it. SetupMode resets the row index to 0.
	/// </summary>
	int resultItemIndex_;
	int resultItemLineIndex_;

	/// <summary>
	/// Row index in itemInfoes_ to highlight, or -1 for none. SetupItemDisp compares it with each
	/// widget's row.
	/// </summary>
	int highlightItemIndex_;

	// メンバ関数定義


	public void PreDestroy()
	{
		// Calls Term. Afterwards the widget arrays, scroll bar and message control are null, so
		// the Update steps that check them do nothing for those parts.
		Term();
	}


	/// <summary>
	/// Must run every frame in this order, because SetupDispInfo computes the sizes, scroll limit
	/// and scrolled base position that the scroll bar, title and item steps read. A header folded
	/// inside SetupTitleDisp already hides its rows in SetupItemDisp in the same frame, while the
	/// scroll limit catches up on the next Update.
	/// </summary>
	public void Update()
	{
		SetupDispInfo();
		SetupDisp();
		SetupScrollBarDisp();
		SetupTitleDisp();
		SetupItemDisp();
		SetupMessageDisp();
	}


	/// <summary>
	/// Passes the enable flag to every part that exists. The null checks let this run before Init
	/// has built the parts and after Term has released them.
	/// </summary>
	public void SetUIEnable(bool isUIEnable)
	{
		// ※ isEnable状態での表示設定は変えず、表示をOFF/ONで切り替える
		if (scrlBar_ != null) {
			scrlBar_.SetUIEnable(isUIEnable);
		}
		if (titles_ != null) {
			for (int j = 0; j < TITLE_NUM; ++j) {
				if (titles_[j] != null) {
					titles_[j].SetUIEnable(isUIEnable);
				}
			}
		}
		if (items_ != null) {
			for (int j = 0; j < ITEM_NUM; ++j) {
				if (items_[j] != null) {
					items_[j].SetUIEnable(isUIEnable);
				}
			}
		}
		if (msgCtrl_ != null) {
			msgCtrl_.SetEnable(isUIEnable);
		}
	}


	public override void SetDisp(bool isDisp)
	{
		// Shorthand for the form that does not apply the change immediately.
		SetDisp(isDisp, false);
	}


	/// <summary>
	/// Stores the flag, then pushes it to every part; the message follows it only while isMsgDisp_
	/// is set. isImmediately is passed through unchanged to each child.
	/// </summary>
	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if (scrlBar_ != null) {
			scrlBar_.SetDisp(isDisp_, isImmediately);
		}
		if (titles_ != null) {
			for (int j = 0; j < TITLE_NUM; ++j) {
				if (titles_[j] != null) {
					titles_[j].SetDisp(isDisp_, isImmediately);
				}
			}
		}
		if (items_ != null) {
			for (int j = 0; j < ITEM_NUM; ++j) {
				if (items_[j] != null) {
					items_[j].SetDisp(isDisp_, isImmediately);
				}
			}
		}
		if (msgCtrl_ != null) {
			msgCtrl_.SetDisp(isDisp_ && isMsgDisp_, isImmediately);
		}
	}


	/// <summary>
	/// Asks every widget to redraw its contents. SetupItemInfo calls this with true after
	/// rebuilding the rows.
	/// </summary>
	public void SetRefresh(bool isRefresh)
	{
		if (titles_ != null) {
			for (int j = 0; j < TITLE_NUM; ++j) {
				if (titles_[j] != null) {
					titles_[j].SetRefresh(isRefresh);
				}
			}
		}
		if (items_ != null) {
			for (int k = 0; k < ITEM_NUM; ++k) {
				if (items_[k] != null) {
					items_[k].SetRefresh(isRefresh);
				}
			}
		}
	}


	public void SetPos(Vector3 pos)
	{
		pos_ = pos;
	}


	public void SetScrollPos(Vector2 scrollPos)
	{
		scrollPos_ = scrollPos;
	}


	public Vector2 GetScrollPos()
	{
		return scrollPos_;
	}


	public Rect GetScrollLimitRect()
	{
		return scrollLimitRect_;
	}


	/// <summary>
	/// Both scroll bar queries return false when no scroll bar exists, so callers need no null
	/// check. The dragging ratio likewise falls back to zero.
	/// </summary>
	public bool IsScrollBarOperating()
	{
		if (scrlBar_ != null) {
			return scrlBar_.IsButtonOperating();
		}
		return false;
	}


	public bool IsScrollBarDragging()
	{
		if (scrlBar_ != null) {
			return scrlBar_.IsButtonDragging();
		}
		return false;
	}


	public Vector2 GetScrollBarDraggingPosRatio()
	{
		if (scrlBar_ != null) {
			return scrlBar_.GetButtonDraggingPosRatio();
		}
		return Vector2.zero;
	}


	/// <summary>
	/// Centre of the area left for the list once the bars are removed. Each bar moves the centre by
	/// half its height: the navigation, shop and inventory heights move it down, and the tab height
	/// moves it up. Example: navigation 100 and tab 80 give y = -10; with isShop and a 60-unit shop
	/// banner, y = -40; adding a 40-unit inventory banner gives -60. The inventory banner counts
	/// only together with isShop.
	/// </summary>
	public static Vector3 GetSuitableDispPos(bool isShop = false, bool isInventory = false)
	{
		Vector2 tNaviSize, tTabSize, tShopSize, tInventorySize;
		tNaviSize = HomeNaviBar.GetSuitableDispSize();
		tTabSize = HomeTab.GetSuitableDispSize();
		tShopSize = ShopBanner.GetSuitableDispSize();
		tInventorySize = InventoryBanner.GetSuitableDispSize();
		Vector3 tPos = new Vector3();
		tPos.x = 0;
		tPos.y = (tNaviSize.y - tTabSize.y) * -0.5f;
		if (isShop) {
			tPos.y += tShopSize.y * -0.5f;
			if (isInventory) {
				tPos.y += tInventorySize.y * -0.5f;
			}
		}
		tPos.z = -10.25f;
		return tPos;
	}


	/// <summary>
	/// Screen size in layout units (resolution divided by the resolution ratio) minus the bar
	/// heights. Example: a 1536-pixel-high screen at ratio 2 is 768 units; minus navigation 100 and
	/// tab 80, that leaves 588, or 528 with a 60-unit shop banner.
	/// </summary>
	public static Vector2 GetSuitableDispSize(bool isShop = false, bool isInventory = false)
	{
		Vector2 tNaviSize, tTabSize, tShopSize, tInventorySize;
		tNaviSize = HomeNaviBar.GetSuitableDispSize();
		tTabSize = HomeTab.GetSuitableDispSize();
		tShopSize = ShopBanner.GetSuitableDispSize();
		tInventorySize = InventoryBanner.GetSuitableDispSize();
		Vector2 tSize;
		Vector2 tResolution;
		float tResolutionRatio;
		tResolution = GameConst.GetResolution();
		tResolutionRatio = GameConst.GetResolutionRatio();
		tSize.x = tResolution.x / tResolutionRatio;
		tSize.y = tResolution.y / tResolutionRatio - (tNaviSize.y + tTabSize.y);
		if (isShop) {
			tSize.y -= tShopSize.y;
			if (isInventory) {
				tSize.y -= tInventorySize.y;
			}
		}
		return tSize;
	}


	/// <summary>
	/// Clears pending button presses in every header and row widget. The list's own decide flags
	/// are cleared separately by ResetAllDecide.
	/// </summary>
	public void ResetAllButton()
	{
		if (titles_ != null) {
			for (int j = 0; j < TITLE_NUM; ++j) {
				if (titles_[j] != null) {
					titles_[j].ResetButton();
				}
			}
		}
		if (items_ != null) {
			for (int k = 0; k < ITEM_NUM; ++k) {
				if (items_[k] != null) {
					items_[k].ResetAllButton();
				}
			}
		}
	}


	public void ResetAllDecide()
	{
		ResetDecide();
		ResetIconButtonDecide();
		ResetAddButtonDecide();
	}


	public bool IsDecide()
	{
		return isDecide_;
	}


	public void ResetDecide()
	{
		isDecide_ = false;
	}


	public bool IsIconButtonDecide()
	{
		return isIconButtonDecide_;
	}


	public void ResetIconButtonDecide()
	{
		isIconButtonDecide_ = false;
	}


	public bool IsAddButtonDecide()
	{
		return isAddButtonDecide_;
	}


	public void ResetAddButtonDecide()
	{
		isAddButtonDecide_ = false;
	}


	public int GetResultItemIndex()
	{
		return resultItemIndex_;
	}


	public int GetResultItemLineIndex()
	{
		return resultItemLineIndex_;
	}


	/// <summary>
	/// Every GetResult accessor shares this guard. It reads itemInfoes_[resultItemIndex_] only when
	/// the list exists and the index lies in 0..itemElemNum_-1. Otherwise it returns a neutral
	/// value: null for strings and equipment, 0 for numbers, false for flags and Warrior for the
	/// job.
	/// </summary>
	public string GetResultItemID()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].itemID;
		}
		return null;
	}


	public string GetResultItemKey()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].itemKey;
		}
		return null;
	}


	public int GetResultItemQuantity()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].itemQuantity;
		}
		return 0;
	}


	public int GetResultItemPrice()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].itemPrice;
		}
		return 0;
	}


	public string GetResultIconItemID()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].iconItemID;
		}
		return null;
	}


	public EquipmentData GetResultItemEquipmentData()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].equip;
		}
		return null;
	}


	public PlayerJob GetResultItemJob()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].job;
		}
		return PlayerJob.Warrior;
	}


	public int GetResultItemPossessNum()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].itemPossessNum;
		}
		return 0;
	}


	public bool IsResultItemAddButtonUse()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].isButtonUse;
		}
		return false;
	}


	/// <summary>
	/// Writes the new state into the stored row through a copy, since ItemInfo is a struct. The
	/// widget shows it on the next Update, when SetupItemDisp copies the row again, and the state
	/// lasts until the next SetupItemInfo rebuilds the rows.
	/// </summary>
	public void SetResultItemCheckBoxChecked(bool isChecked)
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			ItemInfo tItemInfo = itemInfoes_[resultItemIndex_];
			tItemInfo.isCheckBoxChecked = isChecked;
			itemInfoes_[resultItemIndex_] = tItemInfo;
		}
	}


	public bool IsResultItemCheckBoxChecked()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].isCheckBoxChecked;
		}
		return false;
	}


	public bool IsResultItemGrayOut()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
			return itemInfoes_[resultItemIndex_].isGrayOut;
		}
		return false;
	}


	/// <summary>
	/// Collects, in row order, the IDs of rows that have a checkbox and are checked. Rows without a
	/// checkbox are ignored even if their checked field is set. An empty list comes back when
	/// nothing qualifies or no rows exist.
	/// </summary>
	public List<string> GetCheckedItemIDList()
	{
		List<string> tCheckedItemIDList = new List<string>();
		if (itemInfoes_ != null) {
			for (int i = 0; i < itemElemNum_; ++i) {
				if (itemInfoes_[i].isCheckBoxUse) {
					if (itemInfoes_[i].isCheckBoxChecked) {
						tCheckedItemIDList.Add(itemInfoes_[i].itemID);
					}
				}
			}
		}
		return tCheckedItemIDList;
	}


	/// <summary>
	/// Takes a row index in itemInfoes_, not a widget index. Passing -1 highlights nothing: a
	/// widget with no row also yields -1, but it is never highlighted.
	/// </summary>
	public void SetHighlightItemIndex(int itemIndex)
	{
		highlightItemIndex_ = itemIndex;
	}


	public void ResetHighlightItemIndex()
	{
		highlightItemIndex_ = -1;
	}


	/// <summary>
	/// Switches the list to a new screen. The decision flags, verdict and highlight are reset
	/// before the rows are rebuilt, so a selection from the previous screen can never be read back.
	/// resultItemIndex_ becomes 0, so the GetResult accessors return the first row until something
	/// is pressed.
	/// </summary>
	public void SetupMode(
		Mode mode,
		TownType townType = TownType.None,
		SpotType spotType = SpotType.None,
		string itemID = null,
		string itemKey = null,
		EquipmentData itemEquip = null,
		string itemID2 = null,
		string itemKey2 = null,
		EquipmentData itemEquip2 = null,
		int itemQuantity = 1,
		int itemPrice = 0,
		int itemStock = 0)
	{
		mode_ = mode;
		townType_ = townType;
		spotType_ = spotType;
		modeSetupResult_ = ModeSetupResult.None;
		isDecide_ = false;
		isIconButtonDecide_ = false;
		isAddButtonDecide_ = false;
		resultItemIndex_ = 0;
		highlightItemIndex_ = -1;

		// Rows are built before the widget modes are set. SetupItemInfo may itself set
		// highlightItemIndex_ on the sort and filter screens, which is why the reset to -1 above
		// must come first.
		SetupItemInfo(itemID, itemKey, itemEquip, itemID2, itemKey2, itemEquip2, itemQuantity, itemPrice, itemStock);

		if (titles_ != null) {
			// Only the battle league item list uses Limited headers that cannot fold. Every other
			// mode gets foldable Item headers.
			ShopStockTitle.Mode titleMode = ShopStockTitle.Mode.Item;
			switch (mode) {
			case Mode.Board_BattleLeagueItemList:
				titleMode = ShopStockTitle.Mode.Limited;
				break;
			default:
				titleMode = ShopStockTitle.Mode.Item;
				break;
			}

			for (int k = 0; k < TITLE_NUM; ++k) {
				if (titles_[k] != null) {
					titles_[k].SetMode(titleMode);
					switch (mode) {
					case Mode.Board_BattleLeagueItemList:
						titles_[k].SetFoldable(false);
						break;
					default:
						titles_[k].SetFoldable(true);
						break;
					}
				}
			}
		}

		if (items_ != null) {
			// Modes not named in the switch keep Normal, for example HidingShop_ChestSelect and
			// the battle league guide, status and item-select screens.
			ShopStockItem.Mode itemMode = ShopStockItem.Mode.Normal;
			switch (mode) {
			case Mode.Make_ItemSelect:
				itemMode = ShopStockItem.Mode.Make_ItemSelect;
				break;
			case Mode.Make_ItemQuantity:
				itemMode = ShopStockItem.Mode.Make_ItemQuantity;
				break;
			case Mode.Make_ItemRecipe:
			case Mode.Enhance_ItemRecipe:
				itemMode = ShopStockItem.Mode.Make_ItemRecipe;
				break;
			case Mode.Make_Progress:
			case Mode.Make_ProgressAlchemy:
			case Mode.Synthesis_ItemPreview:
				itemMode = ShopStockItem.Mode.Make_Progress;
				break;
			case Mode.Enhance_ItemSelect:
				itemMode = ShopStockItem.Mode.Enhance_ItemSelect;
				break;
			case Mode.Enhance_ItemQuantity:
				itemMode = ShopStockItem.Mode.Enhance_ItemQuantity;
				break;
			case Mode.Decline_ItemSelect:
				itemMode = ShopStockItem.Mode.Decline_ItemSelect;
				break;
			case Mode.Decline_ItemConfirm:
				itemMode = ShopStockItem.Mode.Decline_ItemConfirm;
				break;
			case Mode.Synthesis_ItemRecipe:
				itemMode = ShopStockItem.Mode.Synthesis_ItemRecipe;
				break;
			case Mode.Synthesis_ItemSelect:
				itemMode = ShopStockItem.Mode.Synthesis_ItemSelect;
				break;
			case Mode.Polish_ItemSelect:
				itemMode = ShopStockItem.Mode.Polish_ItemSelect;
				break;
			case Mode.Polish_ItemConfirm:
				itemMode = ShopStockItem.Mode.Polish_ItemConfirm;
				break;
			case Mode.GoodsShop_ItemBuySelect:
			case Mode.GoodsShop_ItemBuyConfirm:
				itemMode = ShopStockItem.Mode.GoodsShop_ItemBuy;
				break;
			case Mode.GoodsShop_ItemSellSelect:
			case Mode.GoodsShop_ItemSellSelect_OnlyForSell:
				itemMode = ShopStockItem.Mode.GoodsShop_ItemSell;
				break;
			case Mode.GoodsShop_ItemSellQuantity:
				itemMode = ShopStockItem.Mode.GoodsShop_ItemQuantity;
				break;
			case Mode.GoodsShop_ItemSellConfirm:
				// Sell confirm picks its row layout from the item. Equipment, a stackable owned
				// once or not at all, and an empty ID use the plain confirm row; a stack of two or
				// more uses the quantity row. For example, with 5 potions owned the quantity
				// layout is used.
				if (!string.IsNullOrEmpty(itemID)) {
					if (EquipmentData.IsValidID(itemID) || InventoryData.Inventory.GetPossessNum(itemID) <= 1) {
						itemMode = ShopStockItem.Mode.GoodsShop_ItemConfirm;
					} else {
						itemMode = ShopStockItem.Mode.GoodsShop_ItemQuantity;
					}
				} else {
					itemMode = ShopStockItem.Mode.GoodsShop_ItemConfirm;
				}
				break;
			case Mode.GoodsShop_ItemBundleSellConfirm:
				itemMode = ShopStockItem.Mode.GoodsShop_ItemConfirm;
				break;
			case Mode.Bazaar_ItemBidSelect:
			case Mode.Bazaar_ItemBidConfirm:
			case Mode.Bazaar_ItemOfferList:
			case Mode.Bazaar_ItemOfferRepurchase:
				itemMode = ShopStockItem.Mode.Bazaar_ItemOffer;
				break;
			case Mode.Bazaar_ItemBidSortOrder:
				itemMode = ShopStockItem.Mode.Bazaar_ItemSortOrder;
				break;
			case Mode.Bazaar_ItemBidSortOrder_EquipLevel:
				itemMode = ShopStockItem.Mode.Bazaar_ItemSortOrder_EquipLevel;
				break;
			case Mode.Bazaar_ItemBidFilter:
				itemMode = ShopStockItem.Mode.Bazaar_ItemFilter;
				break;
			case Mode.Bazaar_ItemBidFilter_EquipItemType:
				itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_EquipItemType;
				break;
			case Mode.Bazaar_ItemBidFilter_Essence:
				itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_Essence;
				break;
			case Mode.Bazaar_ItemBidFilter_Skill:
				itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_Skill;
				break;
			case Mode.Bazaar_ItemBidFilter_EquipLevel:
				itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_EquipLevel;
				break;
			case Mode.Bazaar_ItemBidFilter_Resist:
				itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_Resist;
				break;
			case Mode.Bazaar_ItemBidFilter_Resist_SkillElement:
				itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_SkillElement;
				break;
			case Mode.Bazaar_ItemOfferSelect:
			case Mode.Bazaar_ItemOfferProperty:
			case Mode.Bazaar_ItemOfferConfirm:
				itemMode = ShopStockItem.Mode.Inventory;
				break;
			case Mode.Bank_GoldQuantity:
				itemMode = ShopStockItem.Mode.Bank_GoldQuantity;
				break;
			case Mode.Guild_QuestSelect_Current:
			case Mode.Guild_QuestSelect_Cleared:
				itemMode = ShopStockItem.Mode.Guild_QuestSelect;
				break;
			case Mode.Church_JobSelect:
				itemMode = ShopStockItem.Mode.Church_JobSelect;
				break;
			case Mode.Board_WeeklyWorldRanking:
			case Mode.Board_WeeklyFollowRanking:
				itemMode = ShopStockItem.Mode.Board_WeeklyRanking;
				break;
			case Mode.Board_LastWeeklyWorldRanking:
			case Mode.Board_LastWeeklyFollowRanking:
				itemMode = ShopStockItem.Mode.Board_LastWeeklyRanking;
				break;
			case Mode.Board_ThisWeekRewards:
				itemMode = ShopStockItem.Mode.Board_ThisWeekRewards;
				break;
			case Mode.Board_BattleLeagueItemList:
				itemMode = ShopStockItem.Mode.Board_BattleLeagueItemList;
				break;
			case Mode.HidingShop_PrizeList:
				itemMode = ShopStockItem.Mode.HidingShop_PrizeList;
				break;
			case Mode.BattleCoin_ItemList:
				itemMode = ShopStockItem.Mode.BattleCoin_ItemList;
				break;
			case Mode.BattleCoin_ItemConfirm:
				itemMode = ShopStockItem.Mode.BattleCoin_ItemConfirm;
				break;
			case Mode.Mailbox_MailSelect:
				itemMode = ShopStockItem.Mode.Mail;
				break;
			}

			// Every row widget gets the same mode, whether or not it currently shows a row.
			for (int k = 0; k < ITEM_NUM; ++k) {
				if (items_[k] != null) {
					items_[k].SetMode(itemMode);
				}
			}
		}
	}


	public Mode GetMode()
	{
		return mode_;
	}


	public ModeSetupResult GetModeSetupResult()
	{
		return modeSetupResult_;
	}


	public void SetShop(bool isShop)
	{
		isShop_ = isShop;
	}


	public bool IsShop()
	{
		return isShop_;
	}


	public void SetInventory(bool isInventory)
	{
		isInventory_ = isInventory;
	}


	public bool IsInventory()
	{
		return isInventory_;
	}


	public void SetEquippableOnly(bool isEquippableOnly)
	{
		isEquippableOnly_ = isEquippableOnly;
	}


	public bool IsEquippableOnly()
	{
		return isEquippableOnly_;
	}
	// プライベート関数定義

	void Init(ShopStockList shareList)
	{
		// The post-increment gives each instance a distinct id for the lifetime of the process.
		// The id is used below to make the message control's name unique.
		int tID = totalIndex_++;
		// ゲームオブジェクト生成
		dispObj_ = new DispObject();
		Debug.Assert(dispObj_ != null);
		// Root object for the list. It is handed to each header and row widget and destroyed last
		// in Term.
		GameObject tObj = new GameObject("ShopStockList_");
		Debug.Assert(tObj != null);
		dispObj_.SetGameObject(tObj);
		dispObj_.SetTransform(tObj.transform);

		// スクロールバー作成
		scrlBar_ = new ScrollBar(null);
		// The scroll bar is built before the widgets, and SetupScrollBarDisp drives it every
		// frame.
		Debug.Assert(scrlBar_ != null);

		// 見出し作成
		titles_ = new ShopStockTitle[TITLE_NUM];
		Debug.Assert(titles_ != null);
		for (int j = 0; j < TITLE_NUM; ++j) {
			// titles_[0] must exist before the later headers, since each of them is given
			// titles_[0]; the first header is given null. Rows follow the same rule with
			// items_[0].
			titles_[j] = new ShopStockTitle(j, tObj, j == 0 ? null : titles_[0]);
			Debug.Assert(titles_[j] != null);
		}

		// 品目作成
		items_ = new ShopStockItem[ITEM_NUM];
		Debug.Assert(items_ != null);
		for (int j = 0; j < ITEM_NUM; ++j) {
			items_[j] = new ShopStockItem(j, tObj, j == 0 ? null : items_[0]);
			Debug.Assert(items_[j] != null);
		}

		// 各メッセージ作成
		UIMessageBuildInfo tMsgInfo = g_msgInfoList[0].Clone();
		tMsgInfo.name_ += "_" + tID;
		UIMng.GetInstance().AddMessage(tMsgInfo);

		// If no control of that name is found, msgCtrl_ stays null and every message step is
		// skipped.
		msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(tMsgInfo.name_);
		if (msgCtrl_ != null) {
			msgCtrl_.SetColor(g_msgColor);
		}

		// The parser must exist before any SetupItemInfo call, since several modes build button
		// and filter texts with it.
		CreateTagParser();

		SetInventory(false);

		isDisp_ = true;
		pos_ = Vector3.zero;
		scrollPos_ = Vector2.zero;
		// Zero-size limits stay in place until the first SetupDispInfo computes real ones.
		scrollLimitRect_ = Rect.MinMaxRect(0f, 0f, 0f, 0f);
		titleDispSize_ = Vector2.zero;
		itemDispBasePos_ = Vector3.zero;
		itemDispSize_ = Vector2.zero;

		isMsgDisp_ = false;
		// Num never equals a real mode, so the text is always drawn the first time a placeholder
		// is needed.
		msgMode_ = Mode.Num;
		msgCanvasSize_ = Vector2.zero;
	}


	/// <summary>
	/// Releases parts in a fixed order: row data, parser and message first; then row widgets,
	/// headers and scroll bar through their PreDestroy; only then the root object they were given
	/// at creation. Each reference is set to null, so a second call does nothing.
	/// </summary>
	void Term()
	{
		ReleaseItemInfo();

		DestroyTagParser();

		// メッセージ削除
		if (msgCtrl_ != null) {
			UIMng.GetInstance().DeleteControl(msgCtrl_);
			msgCtrl_ = null;
		}

		if (items_ != null) {
			for (int j = 0; j < ITEM_NUM; ++j) {
				if (items_[j] != null) {
					items_[j].PreDestroy();
					items_[j] = null;
				}
			}
			items_ = null;
		}

		if (titles_ != null) {
			for (int j = 0; j < TITLE_NUM; ++j) {
				if (titles_[j] != null) {
					titles_[j].PreDestroy();
					titles_[j] = null;
				}
			}
			titles_ = null;
		}

		if (scrlBar_ != null) {
			scrlBar_.PreDestroy();
			scrlBar_ = null;
		}

		// パーツ削除＋クラス削除
		if (dispObj_ != null) {
			GameObject tObj = dispObj_.GetGameObject();
			if (tObj != null) {
				UnityEngine.Object.Destroy(tObj);
				dispObj_.SetGameObject(null);
			}
			dispObj_ = null;
		}
	}


	/// <summary>
	/// Rebuilds itemInfoes_ and titleInfoes_ for mode_ from scratch, sets itemElemNum_ and
	/// titleElemNum_, grays out unusable rows and may set modeSetupResult_. Three steps follow the
	/// mode switch: sorting for the listed modes, equipped flags with gray-out for inventory-style
	/// modes, and SetRefresh(true). The world ranking modes return early when no league data
	/// exists, which skips those steps and leaves the lists released with counts of 0.
	/// </summary>
	void SetupItemInfo(
		string itemID, string itemKey, EquipmentData itemEquip,
		string itemID2, string itemKey2, EquipmentData itemEquip2,
		int itemQuantity, int itemPrice, int itemStock)
	{
		// Starts from released lists with counts of 0, so any case that builds nothing leaves an
		// empty list rather than the previous screen's rows.
		ReleaseItemInfo();

		// Shop data is looked up from the town and spot. markup_ is taken from it only when the ID
		// is non-empty, listed and mapped to a non-null entry.
		string tShopID = ShopDataHelper.GetShopID(townType_, spotType_);
		ShopData tShopData = null;
		markup_ = 1f;
		if (!string.IsNullOrEmpty(tShopID) &&
			ShopData.ShopList.ContainsKey(tShopID) && ShopData.ShopList[tShopID] != null)
		{
			tShopData = ShopData.ShopList[tShopID];
			markup_ = tShopData.Markup;
		}

		switch (mode_) {
		case Mode.Make_ItemSelect:		// 錬金：道具選択画面
		case Mode.GoodsShop_ItemBuySelect:		// ショップ：道具購入：道具選択画面
		{
			// With no shop data the list stays empty and both counts stay 0, so nothing is shown.
			itemInfoes_ = new List<ItemInfo>();
			if (tShopData != null) {
				// The row count comes from the shop's three item lists, while the rows themselves
				// come from GetCategorizedData below. The gray-out loop indexes itemInfoes_ up to
				// this count, so both must describe the same items.
				itemElemNum_ =
					tShopData.EquipmentItems.Count
					+ tShopData.ConsumableItems.Count
					+ tShopData.IngredientItems.Count;
				itemInfoes_ = new List<ItemInfo>(itemElemNum_);

				titleInfoes_ = new List<TitleInfo>();
				// Headers are added in a fixed order: equipment, consumable, ingredient. Each
				// subcategory adds one header, and its rows carry that header's index, so sorting
				// by titleIndex later keeps rows under their header.
				AddItemAndTitleInfo(
					EquipmentItemData.GetCategoryName(),
					ShopData.GetCategorizedData(tShopID, false, true, false, false));
				AddItemAndTitleInfo(
					ConsumableItemData.GetCategoryName(),
					ShopData.GetCategorizedData(tShopID, false, false, true, false));
				AddItemAndTitleInfo(
					IngredientItemData.GetCategoryName(),
					ShopData.GetCategorizedData(tShopID, false, false, false, true));
				titleElemNum_ = titleInfoes_.Count;
			}

			// Crafting checks ingredients and gold for one unit with the Synthesis type. Buying
			// checks gold only, with the Alchemy type; at a goods shop that gold is the marked-up
			// buy price.
			for (int j = 0; j < itemElemNum_; ++j) {
				bool tIsPossess;
				if (mode_ == Mode.Make_ItemSelect) {
					tIsPossess = IsPossessItemRecipeItemsAndGold(
						itemInfoes_[j].itemID, itemInfoes_[j].itemKey, itemInfoes_[j].equip,
						1, SynthesisType.Synthesis);
				} else {
					tIsPossess = IsPossessItemGold(
						itemInfoes_[j].itemID, itemInfoes_[j].itemKey, itemInfoes_[j].equip,
						1, SynthesisType.Alchemy);
				}

				bool tIsEquipLevelShortage = false;
				// Each equipment row gets a fresh EquipmentData with an empty key, built from the
				// catalogue entry only to query level requirements. In effect, a row is grayed out
				// when the player's current job cannot equip the item.
				if (isEquippableOnly_) {
					if (EquipmentData.IsValidID(itemInfoes_[j].itemID)) {
						PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
						EquipmentItemData tEquipItemData = DataLoader.GetData<EquipmentItemData>(itemInfoes_[j].itemID);
						EquipmentData tEquipData = new EquipmentData(itemInfoes_[j].itemID, string.Empty);
						tEquipData.EquipmentItemData = tEquipItemData;
						List<PlayerJob> tEquippableJobs = GetItemEquippableJobs(tEquipData, tPlayer);
						if (tEquippableJobs.Count <= 0) {
							tIsEquipLevelShortage = true;
						} else if (!tEquippableJobs.Contains(tPlayer.Job)) {
							tIsEquipLevelShortage = true;
						}
					}
				}

				// Rows start ungrayed from AddItemAndTitleInfo, and only this check grays them.
				if (!tIsPossess || tIsEquipLevelShortage) {
					ItemInfo tItemInfo = itemInfoes_[j];
					tItemInfo.isGrayOut = true;
					itemInfoes_[j] = tItemInfo;
				}
			}

			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Make_ItemQuantity:		// 錬金：個数選択画面
		{
			itemInfoes_ = new List<ItemInfo>();

			if (itemID != null) {
				// Always ten choices, quantities 1 to 10, each grayed out when the player lacks
				// the ingredients or gold for that many. With ingredients for exactly 3, for
				// example, rows 4 to 10 are grayed. No rows are built when itemID is null.
				for (int j = 0; j < 10; ++j) {
					int tQuantity = 1 + j;
					bool tIsPossess = IsPossessItemRecipeItemsAndGold(
						itemID, itemKey, itemEquip, tQuantity, SynthesisType.Synthesis);
					ItemInfo tItemInfo = new ItemInfo(itemID);
					tItemInfo.itemQuantity = tQuantity;
					tItemInfo.isGrayOut = !tIsPossess;
					tItemInfo.titleIndex = -1;
					itemInfoes_.Add(tItemInfo);
				}
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Make_ItemRecipe:		// 錬金：作成詳細画面
		{
			bool tIsPossessIngShortage = false;
			// Gold is compared against base price times quantity, with no markup or fee. Price 50
			// at quantity 3, for example, needs 150 gold.
			bool tIsPossessGoldShortage
				= InventoryData.Inventory.Gold < GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;

			// The recipe is counted for one unit from catalogue data only (key and equipment are
			// passed as null). Each need is multiplied by itemQuantity below.
			Dictionary<string, int> tRecipeMap = GetItemRecipeItems(
				itemID, null, null, 1, SynthesisType.Synthesis);

			itemInfoes_ = new List<ItemInfo>();
			foreach (KeyValuePair<string, int> pair in tRecipeMap) {
				ItemInfo tItemInfo = new ItemInfo(pair.Key);
				tItemInfo.itemNecessaryNum = pair.Value;
				tItemInfo.itemPossessNum = InventoryData.Inventory.GetPossessNum(pair.Key);
				tItemInfo.itemQuantity = itemQuantity;
				// A row is grayed out when the owned count is below need times quantity. Example:
				// need 2, quantity 3, owned 5; 5 is below 6, so the row is grayed and the
				// ingredient shortage flag is raised.
				tItemInfo.isGrayOut = (tItemInfo.itemPossessNum < tItemInfo.itemNecessaryNum * itemQuantity);
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);

				if (tItemInfo.itemPossessNum < tItemInfo.itemNecessaryNum * itemQuantity) {
					tIsPossessIngShortage = true;
				}
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;

			// Shortage verdicts take priority. The job and level checks run only when both
			// materials and gold suffice.
			if (tIsPossessGoldShortage) {
				if (tIsPossessIngShortage) {
					modeSetupResult_ = ModeSetupResult.IngGoldShortage;
				} else {
					modeSetupResult_ = ModeSetupResult.GoldShortage;
				}
			} else if (tIsPossessIngShortage) {
				modeSetupResult_ = ModeSetupResult.IngShortage;
			} else {
				modeSetupResult_ = ModeSetupResult.None;

				if (EquipmentData.IsValidID(itemID)) {
					PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
					EquipmentItemData tEquipItemData = DataLoader.GetData<EquipmentItemData>(itemID);
					EquipmentData tEquipData = new EquipmentData(itemID, string.Empty);
					tEquipData.EquipmentItemData = tEquipItemData;
					List<PlayerJob> tRequiredJobs = GetItemRequiredJobs(tEquipData);
					List<PlayerJob> tEquippableJobs = GetItemEquippableJobs(tEquipData, tPlayer);
					// A job counts as required when its level requirement is above 0. If the
					// current job has no requirement, the verdict is AllJobExcluded when no job
					// has one and CurJobExcluded otherwise. If it has one, the verdict is
					// AllLevelShortage when no job's level meets its requirement and
					// CurLevelShortage when only the current job's level falls short.
					if (!tRequiredJobs.Contains(tPlayer.Job)) {
						if (tRequiredJobs.Count <= 0) {
							modeSetupResult_ = ModeSetupResult.AllJobExcluded;
						} else {
							modeSetupResult_ = ModeSetupResult.CurJobExcluded;
						}
					} else if (tEquippableJobs.Count <= 0) {
						modeSetupResult_ = ModeSetupResult.AllLevelShortage;
					} else if (!tEquippableJobs.Contains(tPlayer.Job)) {
						modeSetupResult_ = ModeSetupResult.CurLevelShortage;
					}
					// With equippable-only on, any job or level verdict collapses into Unable.
					if (isEquippableOnly_) {
						if (modeSetupResult_ != ModeSetupResult.None) {
							modeSetupResult_ = ModeSetupResult.Unable;
						}
					}
				}
			}
		} break;
		case Mode.Make_Progress:		// 錬金：合成演出画面
		case Mode.Make_ProgressAlchemy:
		{
			itemInfoes_ = new List<ItemInfo>();

			// A second row is added only when itemEquip2 is given, and itemID2 and itemKey2 are
			// used only then. Both rows share itemQuantity.
			if (itemID != null) {
				ItemInfo tItemInfo = new ItemInfo(itemID);
				tItemInfo.itemKey = itemKey;
				tItemInfo.itemQuantity = itemQuantity;
				tItemInfo.equip = itemEquip;
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);

				if (itemEquip2 != null) {
					ItemInfo tItemInfo2 = new ItemInfo(itemID2);
					tItemInfo2.itemKey = itemKey2;
					tItemInfo2.itemQuantity = itemQuantity;
					tItemInfo2.equip = itemEquip2;
					tItemInfo2.titleIndex = -1;
					itemInfoes_.Add(tItemInfo2);
				}
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Enhance_ItemSelect:		// 強化／分解／精錬／売却：道具選択画面
		case Mode.Decline_ItemSelect:
		case Mode.Polish_ItemSelect:
		case Mode.GoodsShop_ItemSellSelect:
		case Mode.GoodsShop_ItemSellSelect_OnlyForSell:
		case Mode.Bazaar_ItemOfferSelect:
		{
			// Equipment is listed for every mode here, without a leading empty row. Consumables,
			// ingredients and accessories are added only for the sell screens and the bazaar offer
			// screen.
			itemInfoes_ = new List<ItemInfo>();
			titleInfoes_ = new List<TitleInfo>();
			AddItemAndTitleInfoForEquipments(
				EquipmentItemData.GetCategoryName(),
				InventoryData.Inventory.GetEquipmentCategorizedData(),
				false);
			if (mode_ == Mode.GoodsShop_ItemSellSelect ||
				mode_ == Mode.GoodsShop_ItemSellSelect_OnlyForSell ||
				mode_ == Mode.Bazaar_ItemOfferSelect)
			{
				AddItemAndTitleInfoForStackables(
					ConsumableItemData.GetCategoryName(),
					InventoryData.Inventory.GetConsumableCategorizedData());
				AddItemAndTitleInfoForStackables(
					IngredientItemData.GetCategoryName(),
					InventoryData.Inventory.GetIngredientCategorizedData());
				AddItemAndTitleInfoForStackables(
					AccessoryItemData.GetCategoryName(),
					InventoryData.Inventory.GetAccessoryCategorizedData());
			}

			// The sell-only screen ends with an add-slot button row whose text takes two preset
			// values. Its titleIndex is one past the last header, so sorting places it after every
			// categorized row, and SetupItemDisp puts it below all headers where folding never
			// hides it.
			if (mode_ == Mode.GoodsShop_ItemSellSelect_OnlyForSell) {
				ItemInfo tItemInfo = new ItemInfo(string.Empty);
				tItemInfo.isButtonUse = true;
				tItemInfo.buttonPosRatio = Vector2.zero;
				tItemInfo.buttonSizeRatio = new Vector2(0.5f, 0.46f);
				tItemInfo.buttonType = GameConst.CommonButtonType.Important;
				parser_.SetPresetText(0, 5.ToString());
				parser_.SetPresetText(1, 100.ToString());
				tItemInfo.buttonText = parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText());
				tItemInfo.titleIndex = titleInfoes_.Count;
				itemInfoes_.Add(tItemInfo);
			}

			// Sorting happens before the counts are set and before the gray-out loops below, which
			// index the sorted list.
			SetupItemOrder();

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = titleInfoes_.Count;

			// Each gray-out loop below ORs into isGrayOut, so a row already grayed for owning none
			// stays grayed.
			if (mode_ == Mode.Enhance_ItemSelect) {
				for (int j = 0; j < itemElemNum_; ++j) {
					bool tIsStrengthenable = (itemInfoes_[j].equip != null ? itemInfoes_[j].equip.IsStrengthenable() : false);
					bool tIsPossessCondition = IsPossessItemRecipeItemsAndGold(
						itemInfoes_[j].itemID, itemInfoes_[j].itemKey, itemInfoes_[j].equip,
						1, SynthesisType.Strengthen);

					ItemInfo tItemInfo = itemInfoes_[j];
					// A row is grayed when the equipment cannot be strengthened or the player
					// lacks the materials or fee for one level. Rows without equipment data count
					// as not strengthenable.
					tItemInfo.isGrayOut |= !tIsStrengthenable || !tIsPossessCondition;
					itemInfoes_[j] = tItemInfo;
				}
			} else if (mode_ == Mode.Decline_ItemSelect) {
				for (int j = 0; j < itemElemNum_; ++j) {
					bool tIsDowngradable = (itemInfoes_[j].equip != null ? itemInfoes_[j].equip.IsDowngradable() : false);
					bool tIsPossessCondition = IsPossessItemRecipeItemsAndGold(
						itemInfoes_[j].itemID, itemInfoes_[j].itemKey, itemInfoes_[j].equip,
						1, SynthesisType.Downgrade);

					ItemInfo tItemInfo = itemInfoes_[j];
					// Downgrade has no recipe branch in GetItemRecipeItems, so this condition
					// comes down to the gold check.
					tItemInfo.isGrayOut |= !tIsDowngradable || !tIsPossessCondition;
					itemInfoes_[j] = tItemInfo;
				}
			} else if (mode_ == Mode.Polish_ItemSelect) {
				for (int j = 0; j < itemElemNum_; ++j) {
					bool tIsPolishable = (itemInfoes_[j].equip != null ? itemInfoes_[j].equip.IsPolishable() : false);
					// Checks whether the polishing stone key is among the owned ingredients; the
					// result is the same for every row. Polish also has no recipe branch, so its
					// condition is a gold check at full price, since GetItemFee applies no
					// discount for polishing.
					bool tIsPossessIngredient
						= InventoryData.Inventory.GetIngredientItems().ContainsKey("ingredient_PolishingStone");
					bool tIsPossessCondition = IsPossessItemRecipeItemsAndGold(
						itemInfoes_[j].itemID, itemInfoes_[j].itemKey, itemInfoes_[j].equip,
						1, SynthesisType.Polish);

					ItemInfo tItemInfo = itemInfoes_[j];
					tItemInfo.isGrayOut |= !tIsPolishable || !tIsPossessCondition || !tIsPossessIngredient;
					itemInfoes_[j] = tItemInfo;
				}
			} else if (mode_ == Mode.GoodsShop_ItemSellSelect ||
				mode_ == Mode.GoodsShop_ItemSellSelect_OnlyForSell)
			{
				for (int j = 0; j < itemElemNum_; ++j) {
					ItemInfo tItemInfo = itemInfoes_[j];
					bool tIsEquipment = EquipmentData.IsValidID(tItemInfo.itemID);
					// Rows already chosen for bundle selling are highlighted. The candidate
					// carries quantity 1 for equipment and the whole owned count otherwise, along
					// with the row's position after sorting and its key.
					ShopSceneGoodsShop.BundleSellItemInfo tBundleSellItem =
						new ShopSceneGoodsShop.BundleSellItemInfo(
							tIsEquipment ? 1 : tItemInfo.itemPossessNum, j, tItemInfo.itemKey);
					tItemInfo.isHighlight =
						ShopSceneGoodsShop.IsContainsBundleSellItem(tItemInfo.itemID, tBundleSellItem);
					itemInfoes_[j] = tItemInfo;
				}
			}

			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Enhance_ItemQuantity:		// 強化：共通：個数選択
		{
			// An equipped item grays out every quantity row below.
			bool tIsEquippedItem
				= (InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null);

			itemInfoes_ = new List<ItemInfo>();

			if (itemID != null) {
				// The row count is the number of levels left: maximum minus current. Maximum 10
				// with current level 7, for example, gives rows +1, +2 and +3. With no equipment
				// data the current level counts as 0; with neither equipment data nor a valid
				// catalogue ID, no rows are built.
				int tMaxLevel = 0;
				if (itemEquip != null) {
					tMaxLevel = itemEquip.MaxLevel;
				} else if (EquipmentItemData.IsValidID(itemID)) {
					EquipmentItemData tEquipItemData = DataLoader.GetData<EquipmentItemData>(itemID);
					tMaxLevel = tEquipItemData.MaxLevel;
				}
				int tLevel = 0;
				if (itemEquip != null) {
					tLevel = itemEquip.Level;
				}
				for (int j = 0; j < tMaxLevel - tLevel; ++j) {
					int tQuantity = 1 + j;
					bool tIsStrengthenable = (itemEquip != null ? itemEquip.IsStrengthenable() : false);
					bool tIsPossessCondition = IsPossessItemRecipeItemsAndGold(
						itemID, itemKey, itemEquip, tQuantity, SynthesisType.Strengthen);
					ItemInfo tItemInfo = new ItemInfo(itemID);
					tItemInfo.itemKey = itemKey;
					tItemInfo.itemQuantity = tQuantity;
					tItemInfo.isGrayOut = tIsEquippedItem || !tIsStrengthenable || !tIsPossessCondition;
					tItemInfo.equip = itemEquip;
					tItemInfo.titleIndex = -1;
					itemInfoes_.Add(tItemInfo);
				}
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Enhance_ItemRecipe:		// 強化：共通：作成詳細画面
		{
			bool tIsEquippedItem
				= (InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null);

			bool tIsPossessIngShortage = false;
			// With the Strengthen type at an alchemist or blacksmith spot, this gold check uses
			// the fee from GetItemFee: 10 percent of price times quantity, rounded up, and at
			// least 1.
			bool tIsPossessGoldShortage
				= !IsPossessItemGold(itemID, itemKey, itemEquip, itemQuantity, SynthesisType.Strengthen);

			// Uses the LevelUpRecipe of the equipment instance when one is given, otherwise that
			// of the catalogue entry, counted for one unit.
			Dictionary<string, int> tRecipeMap = GetItemRecipeItems(
				itemID, itemKey, itemEquip, 1, SynthesisType.Strengthen);

			itemInfoes_ = new List<ItemInfo>();
			foreach (KeyValuePair<string, int> pair in tRecipeMap) {
				ItemInfo tItemInfo = new ItemInfo(pair.Key);
				tItemInfo.itemNecessaryNum = pair.Value;
				tItemInfo.itemPossessNum = InventoryData.Inventory.GetPossessNum(pair.Key);
				tItemInfo.itemQuantity = itemQuantity;
				// Every ingredient row is grayed out when the item is equipped, in addition to its
				// own shortage.
				tItemInfo.isGrayOut = tIsEquippedItem || (tItemInfo.itemPossessNum < tItemInfo.itemNecessaryNum * itemQuantity);
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);

				if (tItemInfo.itemPossessNum < tItemInfo.itemNecessaryNum * itemQuantity) {
					tIsPossessIngShortage = true;
				}
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;

			// Equipped outranks every shortage. The gold and ingredient flags then combine as in
			// Make_ItemRecipe.
			if (tIsEquippedItem) {
				modeSetupResult_ = ModeSetupResult.Equipped;
			} else if (tIsPossessGoldShortage) {
				if (tIsPossessIngShortage) {
					modeSetupResult_ = ModeSetupResult.IngGoldShortage;
				} else {
					modeSetupResult_ = ModeSetupResult.GoldShortage;
				}
			} else if (tIsPossessIngShortage) {
				modeSetupResult_ = ModeSetupResult.IngShortage;
			} else {
				modeSetupResult_ = ModeSetupResult.None;
			}
		} break;
		case Mode.Decline_ItemConfirm:		// 分解
		{
			bool tIsEquippedItem
				= (InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null);
			bool tIsDowngradable = (itemEquip != null ? itemEquip.IsDowngradable() : false);
			// Downgrading needs no materials, so this condition is a gold check against the fee.
			// At an alchemist or blacksmith spot the fee is half of price times quantity, rounded
			// up.
			bool tIsPossessCondition = IsPossessItemRecipeItemsAndGold(
				itemID, itemKey, itemEquip, 1, SynthesisType.Downgrade);

			itemInfoes_ = new List<ItemInfo>();
			if (itemID != null) {
				ItemInfo tItemInfo = new ItemInfo(itemID);
				tItemInfo.itemKey = itemKey;
				tItemInfo.itemQuantity = itemQuantity;
				tItemInfo.isGrayOut = tIsEquippedItem || !tIsDowngradable || !tIsPossessCondition;
				tItemInfo.equip = itemEquip;
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;

			// Verdict order: not downgradable, then equipped, then lack of gold.
			if (!tIsDowngradable) {
				modeSetupResult_ = ModeSetupResult.Unable;
			} else if (tIsEquippedItem) {
				modeSetupResult_ = ModeSetupResult.Equipped;
			} else if (!tIsPossessCondition) {
				modeSetupResult_ = ModeSetupResult.GoldShortage;
			} else {
				modeSetupResult_ = ModeSetupResult.None;
			}
		} break;
		case Mode.Synthesis_ItemRecipe:		// 合成／着せ替え：共通：アイテム情報／合成対象アイテム情報
		{
			itemInfoes_ = new List<ItemInfo>();
			// Always two rows: the target, then the material. A slot falls back to a fixed
			// placeholder ID with an empty key when either its ID or its key is empty.
			for (int j = 0; j < 2; ++j) {
				string tItemID; string tItemKey;
				if (j == 0) {
					// 上段の装備品の情報は「合成対象アイテム」から取得（結果プレビューと同じ）
					if (!string.IsNullOrEmpty(itemID) && !string.IsNullOrEmpty(itemKey)) {
						tItemID = itemID; tItemKey = itemKey;
					} else {
						tItemID = "item_Unspecified_1"; tItemKey = string.Empty;
					}
				} else {
					if (!string.IsNullOrEmpty(itemID2) && !string.IsNullOrEmpty(itemKey2)) {
						tItemID = itemID2; tItemKey = itemKey2;
					} else {
						tItemID = "item_Unspecified_2"; tItemKey = string.Empty;
					}
				}
				ItemInfo tItemInfo = new ItemInfo(tItemID);
				tItemInfo.itemKey = tItemKey;
				tItemInfo.equip = InventoryData.Inventory.SearchEquipmentData(tItemID, tItemKey);
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Synthesis_ItemSelect:		// 合成／着せ替え：共通：道具選択画面
		{
			// When a first item is already chosen, AddItemAndTitleInfoForEquipments puts an empty
			// row at the top of the first header.
			bool tIfAddFirstEmptyItem = false;
			if (!string.IsNullOrEmpty(itemID) && !string.IsNullOrEmpty(itemKey)) {
				tIfAddFirstEmptyItem = true;
			}

			itemInfoes_ = new List<ItemInfo>();
			titleInfoes_ = new List<TitleInfo>();
			// When a second item is given, only equipment of its kind (weapon, shield or armor) is
			// listed. An ID of none of those kinds adds no rows or headers.
			if (!string.IsNullOrEmpty(itemID2) && !string.IsNullOrEmpty(itemKey2)) {
				if (EquipmentData.IsWeapon(itemID2)) {
					AddItemAndTitleInfoForEquipments(
						EquipmentItemData.GetCategoryName(),
						InventoryData.Inventory.GetWeaponCategorizedData(),
						tIfAddFirstEmptyItem);
				} else if (EquipmentData.IsShield(itemID2)) {
					AddItemAndTitleInfoForEquipments(
						EquipmentItemData.GetCategoryName(),
						InventoryData.Inventory.GetShieldCategorizedData(),
						tIfAddFirstEmptyItem);
				} else if (EquipmentData.IsArmor(itemID2)) {
					AddItemAndTitleInfoForEquipments(
						EquipmentItemData.GetCategoryName(),
						InventoryData.Inventory.GetArmorCategorizedData(),
						tIfAddFirstEmptyItem);
				}
			} else {
				AddItemAndTitleInfoForEquipments(
					EquipmentItemData.GetCategoryName(),
					InventoryData.Inventory.GetEquipmentCategorizedData(),
					tIfAddFirstEmptyItem);
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = titleInfoes_.Count;

			// The row matching the second item by both ID and key is grayed out.
			for (int j = 0; j < itemElemNum_; ++j) {
				bool tIsEquippedItem = false;
				if (!string.IsNullOrEmpty(itemID2) && !string.IsNullOrEmpty(itemKey2)) {
					if (itemInfoes_[j].itemID == itemID2 && itemInfoes_[j].itemKey == itemKey2) {
						tIsEquippedItem = true;
					}
				}

				ItemInfo tItemInfo = itemInfoes_[j];
				tItemInfo.isGrayOut |= tIsEquippedItem;
				itemInfoes_[j] = tItemInfo;
			}
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Synthesis_ItemPreview:		// 合成結果プレビュー：共通：合成品画面
		{
			itemInfoes_ = new List<ItemInfo>();
			if (itemID != null) {
				ItemInfo tItemInfo = new ItemInfo(itemID);
				tItemInfo.itemKey = itemKey;
				tItemInfo.equip = itemEquip;
				// This is the only mode that turns on the widget's availability check.
				tItemInfo.isAvailableCheck = true;
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			// Job and level verdicts come from the passed equipment, in the same order as in
			// Make_ItemRecipe.
			modeSetupResult_ = ModeSetupResult.None;if (EquipmentData.IsValidID(itemID)) {
				PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
				List<PlayerJob> tRequiredJobs = GetItemRequiredJobs(itemEquip);
				List<PlayerJob> tEquippableJobs = GetItemEquippableJobs(itemEquip, tPlayer);
				if (!tRequiredJobs.Contains(tPlayer.Job)) {
					if (tRequiredJobs.Count <= 0) {
						modeSetupResult_ = ModeSetupResult.AllJobExcluded;
					} else {
						modeSetupResult_ = ModeSetupResult.CurJobExcluded;
					}
				} else if (tEquippableJobs.Count <= 0) {
					modeSetupResult_ = ModeSetupResult.AllLevelShortage;
				} else if (!tEquippableJobs.Contains(tPlayer.Job)) {
					modeSetupResult_ = ModeSetupResult.CurLevelShortage;
				}
			}
		} break;
		case Mode.Polish_ItemConfirm:		// 精錬
		{
			bool tIsEquippedItem
				= (InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null);
			bool tIsPolishable = (itemEquip != null ? itemEquip.IsPolishable() : false);
			bool tIsPossessIngredient
				= InventoryData.Inventory.GetIngredientItems().ContainsKey("ingredient_PolishingStone");
			bool tIsPossessCondition = IsPossessItemRecipeItemsAndGold(
				itemID, itemKey, itemEquip, 1, SynthesisType.Polish);

			itemInfoes_ = new List<ItemInfo>();
			if (itemID != null) {
				ItemInfo tItemInfo = new ItemInfo(itemID);
				tItemInfo.itemKey = itemKey;
				tItemInfo.itemQuantity = itemQuantity;
				tItemInfo.isGrayOut = tIsEquippedItem || !tIsPolishable || !tIsPossessCondition;
				tItemInfo.equip = itemEquip;
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;

			// Verdict order: not polishable, then equipped, then no polishing stone, then lack of
			// gold.
			if (!tIsPolishable) {
				modeSetupResult_ = ModeSetupResult.Unable;
			} else if (tIsEquippedItem) {
				modeSetupResult_ = ModeSetupResult.Equipped;
			} else if (!tIsPossessIngredient) {
				modeSetupResult_ = ModeSetupResult.PolishingStoneShortage;
			} else if (!tIsPossessCondition) {
				modeSetupResult_ = ModeSetupResult.GoldShortage;
			} else {
				modeSetupResult_ = ModeSetupResult.None;
			}
		} break;
		case Mode.GoodsShop_ItemSellQuantity:		// ショップ：道具売却：個数選択画面
		{
			itemInfoes_ = new List<ItemInfo>();
			if (itemID != null) {
				// One row per quantity from 1 to the owned count, each carrying the owned count.
				// With 4 owned, for example, the rows are 1, 2, 3 and 4; with none owned the list
				// is empty.
				int tMaxNum = InventoryData.Inventory.GetPossessNum(itemID);
				for (int j = 1; j <= tMaxNum; ++j) {
					ItemInfo tItemInfo = new ItemInfo(itemID);
					tItemInfo.itemPossessNum = tMaxNum;
					tItemInfo.itemQuantity = j;
					tItemInfo.titleIndex = -1;
					itemInfoes_.Add(tItemInfo);
				}
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.GoodsShop_ItemBuyConfirm:		// ショップ：道具購入：購入確認画面
		case Mode.GoodsShop_ItemSellConfirm:		// ショップ：道具売却：売却確認画面
		{
			itemInfoes_ = new List<ItemInfo>();
			if (itemID != null) {
				ItemInfo tItemInfo = new ItemInfo(itemID);
				tItemInfo.itemKey = itemKey;
				tItemInfo.itemQuantity = itemQuantity;
				// Buying builds a catalogue-based EquipmentData for equipment, so the row can show
				// its stats. Selling shows the passed equipment and the owned count.
				if (mode_ == Mode.GoodsShop_ItemBuyConfirm) {
					if (EquipmentData.IsValidID(itemID)) {
						EquipmentItemData tEquipItemData = DataLoader.GetData<EquipmentItemData>(itemID);
						tItemInfo.equip = new EquipmentData(itemID, string.Empty);
						tItemInfo.equip.EquipmentItemData = tEquipItemData;
					}
				} else if (mode_ == Mode.GoodsShop_ItemSellConfirm) {
					tItemInfo.itemPossessNum = InventoryData.Inventory.GetPossessNum(itemID);
					tItemInfo.equip = itemEquip;
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;

			// 追加情報がある場合は判定
			if (mode_ == Mode.GoodsShop_ItemBuyConfirm) {
				// Buy check: with the Alchemy type at a goods shop, this is the marked-up buy
				// price times quantity. A gold shortage outranks the job and level checks, which
				// use the equipment built for the row.
				bool tIsPossessGoldShortage
					= !IsPossessItemGold(itemID, itemKey, itemEquip, itemQuantity, SynthesisType.Alchemy);
				if (tIsPossessGoldShortage) {
					modeSetupResult_ = ModeSetupResult.GoldShortage;
				} else if (EquipmentData.IsValidID(itemID)) {
					PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
					EquipmentData tEquip = itemInfoes_.Count > 0 ? itemInfoes_[0].equip : null;
					List<PlayerJob> tRequiredJobs = GetItemRequiredJobs(tEquip);
					List<PlayerJob> tEquippableJobs = GetItemEquippableJobs(tEquip, tPlayer);
					if (!tRequiredJobs.Contains(tPlayer.Job)) {
						if (tRequiredJobs.Count <= 0) {
							modeSetupResult_ = ModeSetupResult.AllJobExcluded;
						} else {
							modeSetupResult_ = ModeSetupResult.CurJobExcluded;
						}
					} else if (tEquippableJobs.Count <= 0) {
						modeSetupResult_ = ModeSetupResult.AllLevelShortage;
					} else if (!tEquippableJobs.Contains(tPlayer.Job)) {
						modeSetupResult_ = ModeSetupResult.CurLevelShortage;
					}
				}
			} else if (mode_ == Mode.GoodsShop_ItemSellConfirm) {
				// Selling reports only Equipped; no gold check applies.
				bool tIsEquippedItem
					= (InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null);
				if (tIsEquippedItem) {
					modeSetupResult_ = ModeSetupResult.Equipped;
				}
			}
		} break;
		case Mode.GoodsShop_ItemBundleSellConfirm:		// ショップ：道具売却：一括売却確認画面
		{
			itemInfoes_ = new List<ItemInfo>();
			// Two passes: equipment entries first, one row each with quantity 1, then everything
			// else. SetupItemOrder decides the final order afterwards, so pass order matters only
			// for full ties.
			for (int j = 0; j < ShopSceneGoodsShop.BundleSellItems.Count; ++j) {
				if (!EquipmentData.IsValidID(ShopSceneGoodsShop.BundleSellItems[j].Key)) {
					continue;
				}
				ItemInfo tItemInfo = new ItemInfo(ShopSceneGoodsShop.BundleSellItems[j].Key);
				tItemInfo.itemKey = ShopSceneGoodsShop.BundleSellItems[j].Value.itemKey;
				tItemInfo.itemQuantity = 1;
				tItemInfo.itemPossessNum = 1;
				tItemInfo.equip = ShopSceneGoodsShop.BundleSellItems[j].Value.itemEquip;
				// カテゴリ：剣／盾／鎧
				if (EquipmentData.IsWeapon(tItemInfo.itemID)) {
					tItemInfo.category = 1;
				} else if (EquipmentData.IsShield(tItemInfo.itemID)) {
					tItemInfo.category = 2;
				} else if (EquipmentData.IsArmor(tItemInfo.itemID)) {
					tItemInfo.category = 3;
				}
				// 装備レベル
				if (PlayerMng.GetInstance().MyPlayer != null) {
					// The level requirement for the current job, when a player exists. Otherwise
					// it stays 0, which sorts the row among rows without a requirement.
					tItemInfo.equipLevel = tItemInfo.equip.EquipmentItemData.GetLevelReq(PlayerMng.GetInstance().MyPlayer.Job);
				}
				// Packs each job's level requirement into 8 bits, shifting left once per job in
				// enum order, so earlier jobs end up in higher bytes. Example with three jobs
				// requiring 5, 0 and 12: ((5 << 8 | 0) << 8) | 12 = 0x05000C = 327692.
				// SetupItemOrder compares this value after equipLevel.
				tItemInfo.equipLevelHash = 0;
				foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
					tItemInfo.equipLevelHash <<= 8;
					tItemInfo.equipLevelHash |= tItemInfo.equip.EquipmentItemData.GetLevelReq(tEnumJob) & 0xff;
				}
				// レア度
				tItemInfo.rarity = tItemInfo.equip.EquipmentItemData.Rarity;
				// 価値
				tItemInfo.price = tItemInfo.equip.EquipmentItemData.Price;
				// 攻撃種別
				tItemInfo.isTwoHanded = tItemInfo.equip.EquipmentItemData.TwoHanded;
				// 属性
				tItemInfo.essence = tItemInfo.equip.EquipmentItemData.Essence;

				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			for (int j = 0; j < ShopSceneGoodsShop.BundleSellItems.Count; ++j) {
				if (EquipmentData.IsValidID(ShopSceneGoodsShop.BundleSellItems[j].Key)) {
					continue;
				}
				ItemInfo tItemInfo = new ItemInfo(ShopSceneGoodsShop.BundleSellItems[j].Key);
				tItemInfo.itemQuantity =
					AccessoryItemData.IsValidID(ShopSceneGoodsShop.BundleSellItems[j].Key) ?
						1 : ShopSceneGoodsShop.BundleSellItems[j].Value.quantity;
				// Accessories count as 1 per entry; other items take the entry's quantity. The row
				// keeps the owned count and the entry's index, and SetupItemDisp hands that index
				// to the widget in place of the row position.
				tItemInfo.itemPossessNum = InventoryData.Inventory.GetPossessNum(ShopSceneGoodsShop.BundleSellItems[j].Key);
				// 並べ替え情報は渡されたインデックスを使用
				tItemInfo.itemIndex = ShopSceneGoodsShop.BundleSellItems[j].Value.index;
				// カテゴリ：消費品／材料／装飾品
				if (ConsumableItemData.IsValidID(tItemInfo.itemID)) {
					tItemInfo.category = 4;
				} else if (IngredientItemData.IsValidID(tItemInfo.itemID)) {
					tItemInfo.category = 5;
				} else if (AccessoryItemData.IsValidID(tItemInfo.itemID)) {
					tItemInfo.category = 6;
				}
				tItemInfo.titleIndex = -1;

				// 装飾は桁数の関係で横並びが崩れるため一覧に合算表示しない
				bool tIsSameExist = false;
				// Non-accessory entries with the same ID merge into one row. The later entry
				// replaces the stored row, carrying the summed quantity and its own index; potion
				// entries of 3 and 2, for example, become one row of 5. This mode leaves
				// modeSetupResult_ at the None that SetupMode set.
				if (tItemInfo.category != 6) {
					for (int tOtherIndex = 0; tOtherIndex < itemInfoes_.Count; ++tOtherIndex) {
						if (itemInfoes_[tOtherIndex].itemID.Equals(ShopSceneGoodsShop.BundleSellItems[j].Key)) {
							int tQuantity = tItemInfo.itemQuantity;
							ItemInfo tOtherItemInfo = itemInfoes_[tOtherIndex];
							tItemInfo.itemQuantity = tQuantity + tOtherItemInfo.itemQuantity;
							itemInfoes_[tOtherIndex] = tItemInfo;
							tIsSameExist = true;
						}
					}
				}

				if (!tIsSameExist) {
					itemInfoes_.Add(tItemInfo);
				}
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
		} break;
		case Mode.Bazaar_ItemBidSelect:		// オークション：入札
		case Mode.Bazaar_ItemOfferList:		// バザー：出品リスト
		{
			itemInfoes_ = new List<ItemInfo>();
			PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
			Dictionary<string, EquipmentData> tOfferingEquipMap;
			// The offer list shows the player's own offers. Bid select shows the market's sorted
			// offers and, since it is not among the modes sorted after the switch, keeps that
			// order.
			if (mode_ == Mode.Bazaar_ItemOfferList) {
				tOfferingEquipMap = BazaarData.Bazaar.MyOfferingEquipmentItems;
			} else {
				tOfferingEquipMap = BazaarData.Bazaar.GetSortedOfferingEquipmentItems();
			}
			foreach (KeyValuePair<string, EquipmentData> pair in tOfferingEquipMap) {
				var pairKey = pair.Key;
				EquipmentData tEquipData = pair.Value;
				// Entries with an empty key, no data or an empty equipment ID are skipped.
				if (string.IsNullOrEmpty(pairKey)) {
					continue;
				}
				if (tEquipData == null) {
					continue;
				}
				string tOfferedItemID = tEquipData.EquipmentID;
				if (string.IsNullOrEmpty(tOfferedItemID)) {
					continue;
				}

				var tItemInfo = new ItemInfo(tOfferedItemID);
				tItemInfo.equip = tEquipData;
				tItemInfo.itemQuantity = tEquipData.Quantity;
				if (mode_ == Mode.Bazaar_ItemBidSelect) {
					// Bidders see the price with the fee added; the own-offer list shows the price
					// as set.
					tItemInfo.itemPrice = BazaarData.Bazaar.GetFeeAddedPrice(tEquipData.Price, tEquipData.Fee);
				} else if (mode_ == Mode.Bazaar_ItemOfferList) {
					tItemInfo.itemPrice = tEquipData.Price;
					// A claim button appears on finished offers. When ForSale is false it shows
					// the sold-out claim; otherwise, an expired offer shows the expired claim.
					// ForSale false takes precedence.
					if (!tEquipData.ForSale) {
						tItemInfo.isButtonUse = true;
						tItemInfo.buttonPosRatio = new Vector2(0f, -0.23f);
						tItemInfo.buttonSizeRatio = new Vector2(0.5f, 0.46f);
						tItemInfo.buttonType = GameConst.CommonButtonType.Affirmative;
						tItemInfo.buttonText = TextMng.GetTextObj("MES_Bazaar_Claim_SoldOut").GetDispText();
					} else if (tEquipData.Expired) {
						tItemInfo.isButtonUse = true;
						tItemInfo.buttonPosRatio = new Vector2(0f, -0.23f);
						tItemInfo.buttonSizeRatio = new Vector2(0.5f, 0.46f);
						tItemInfo.buttonType = GameConst.CommonButtonType.Negative;
						tItemInfo.buttonText = TextMng.GetTextObj("MES_Bazaar_Claim_Expired").GetDispText();
					}
					// Sort fields are filled only for the offer list, since only that list is
					// sorted after the switch. Categories use the same numbering as elsewhere: 1
					// to 3 for equipment kinds, 4 consumable, 5 ingredient, 6 accessory.
					if (EquipmentData.IsValidID(tItemInfo.itemID)) {
						// カテゴリ：剣／盾／鎧
						if (EquipmentData.IsWeapon(tItemInfo.itemID)) {
							tItemInfo.category = 1;
						} else if (EquipmentData.IsShield(tItemInfo.itemID)) {
							tItemInfo.category = 2;
						} else if (EquipmentData.IsArmor(tItemInfo.itemID)) {
							tItemInfo.category = 3;
						}
						// 装備レベル
						if (tPlayer != null) {
							tItemInfo.equipLevel = tEquipData.GetLevelReq(tPlayer.Job);
						}
						tItemInfo.equipLevelHash = 0;
						foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
							tItemInfo.equipLevelHash <<= 8;
							tItemInfo.equipLevelHash |= tEquipData.GetLevelReq(tEnumJob) & 0xff;
						}
						// レア度
						tItemInfo.rarity = tEquipData.Rarity;
						// 価値
						tItemInfo.price = tEquipData.Price;
						// 攻撃種別
						tItemInfo.isTwoHanded = tEquipData.TwoHanded;
						// 属性
						tItemInfo.essence = tEquipData.Essence;
					} else if (ConsumableItemData.IsValidID(tItemInfo.itemID)) {
						var tConsumableItemData = DataLoader.GetData<ConsumableItemData>(tItemInfo.itemID);
						// カテゴリ：消費品
						tItemInfo.category = 4;
						// レア度
						tItemInfo.rarity = tConsumableItemData.Rarity;
						// 価値
						tItemInfo.price = tEquipData.Price;
					} else if (IngredientItemData.IsValidID(tItemInfo.itemID)) {
						var tIngredientItemData = DataLoader.GetData<IngredientItemData>(tItemInfo.itemID);
						// カテゴリ：材料
						tItemInfo.category = 5;
						// レア度
						tItemInfo.rarity = tIngredientItemData.Rarity;
						// 価値
						tItemInfo.price = tEquipData.Price;
					} else if (AccessoryItemData.IsValidID(tItemInfo.itemID)) {
						var tAccessoryItemData = DataLoader.GetData<AccessoryItemData>(tItemInfo.itemID);
						// カテゴリ：装飾品
						tItemInfo.category = 6;
						// レア度
						tItemInfo.rarity = tAccessoryItemData.Rarity;
						// 価値
						tItemInfo.price = tEquipData.Price;
					}
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			if (mode_ == Mode.Bazaar_ItemOfferList) {
				// 空き枠を追加する
				int tEmptyCount = PlayerDataHelper.GetCurrentTownMyOfferingSlots() - itemInfoes_.Count;
				// Empty slot rows fill up to the town's slot count; with more offers than slots
				// the count is negative and none are added. Category 98 sorts the empty slots
				// after real items, and the add-slot button's 99 sorts it after them. Example: 5
				// slots and 3 offers give 2 empty rows plus the button.
				for (int j = 0; j < tEmptyCount; ++j) {
					ItemInfo tItemInfo = new ItemInfo(string.Empty);
					tItemInfo.titleIndex = -1;
					tItemInfo.category = 98;
					itemInfoes_.Add(tItemInfo);
				}
				// 枠追加ボタンを追加する
				int tCurrentMax = PlayerDataHelper.GetCurrentTownMyOfferingSlots();
				int tAddition = 1;
				// Total price of going from the current slot count to one more slot.
				int tTotalCost = BazaarData.GetOfferingSlotTotalPrice(tCurrentMax, tCurrentMax + tAddition);
				{
					ItemInfo tItemInfo = new ItemInfo(string.Empty);
					tItemInfo.isButtonUse = true;
					// Compared with the row count so far, which is offers plus empty slots. At the
					// maximum, the button is shown wider, cannot be pressed, and carries the
					// cannot-add text.
					if (itemInfoes_.Count >= BazaarData.Bazaar.MaxOfferingSlots) {
						tItemInfo.isButtonOperate = false;
						tItemInfo.buttonPosRatio = Vector2.zero;
						tItemInfo.buttonSizeRatio = new Vector2(0.7f, 0.46f);
						tItemInfo.buttonType = GameConst.CommonButtonType.Important;
						tItemInfo.buttonText = TextMng.GetTextObj("MES_Bazaar_Item_CannotAddSlot").GetDispText();
					} else {
						tItemInfo.buttonPosRatio = Vector2.zero;
						tItemInfo.buttonSizeRatio = new Vector2(0.5f, 0.46f);
						tItemInfo.buttonType = GameConst.CommonButtonType.Important;
						parser_.SetPresetText(0, tAddition.ToString());
						parser_.SetPresetText(1, tTotalCost.ToString());
						tItemInfo.buttonText = parser_.ParseText(TextMng.GetTextObj("MES_Bazaar_Item_AddSlot").GetDispText());
					}
					tItemInfo.titleIndex = -1;
					tItemInfo.category = 99;
					itemInfoes_.Add(tItemInfo);
				}
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidSortOrder:		// オークション：並び替え
		{
			itemInfoes_ = new List<ItemInfo>();
			// itemID carries the current sort key's name, and Enum.Parse throws when it is null or
			// not a BazaarSortKeyType name. The matching row's position becomes the highlight.
			var tSortType = (BazaarSortKeyType)Enum.Parse(typeof(BazaarSortKeyType), itemID);
			foreach (var tSortKeyType in ShopDataHelper.GetBazaarSortKeyList()) {
				var tItemInfo = new ItemInfo(tSortKeyType.ToString());
				tItemInfo.titleIndex = -1;
				if (tSortKeyType == tSortType) {
					highlightItemIndex_ = itemInfoes_.Count;
				}
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidSortOrder_EquipLevel:		// オークション：並び替え
		{
			itemInfoes_ = new List<ItemInfo>();
			// Same scheme with a job name in itemID: one row per job, in enum order.
			var tSortType = (PlayerJob)Enum.Parse(typeof(PlayerJob), itemID);
			foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
				var tItemInfo = new ItemInfo(tEnumJob.ToString());
				tItemInfo.titleIndex = -1;
				if (tEnumJob == tSortType) {
					highlightItemIndex_ = itemInfoes_.Count;
				}
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidFilter:		// オークション：絞り込み
		{
			itemInfoes_ = new List<ItemInfo>();
			// Each filter row's itemKey holds its condition text when a filter of that kind is
			// set, and stays empty otherwise. Kinds not listed in the switch never show a
			// condition.
			foreach (var tSortKeyType in ShopDataHelper.GetBazaarFilterKeyList(itemID)) {
				var tItemInfo = new ItemInfo(tSortKeyType.ToString());
				bool tIsValid = false;
				string tConditionString = null;
				switch (tSortKeyType) {
				case BazaarSortKeyType.EquipItemType:
					tIsValid = BazaarData.Bazaar.FilterSetting.IsEquipItemTypesExist();
					break;
				case BazaarSortKeyType.Essence:
					tIsValid = BazaarData.Bazaar.FilterSetting.IsEssencesExist();
					break;
				case BazaarSortKeyType.Skill:
					tIsValid = BazaarData.Bazaar.FilterSetting.IsSkillsExist();
					break;
				case BazaarSortKeyType.Resist:
					tIsValid = BazaarData.Bazaar.FilterSetting.IsResistancesExist();
					break;
				case BazaarSortKeyType.EquipLevel:
					tIsValid = BazaarData.Bazaar.FilterSetting.IsEquipLevelsExist();
					break;
				case BazaarSortKeyType.Rarity:
				case BazaarSortKeyType.HP:
				case BazaarSortKeyType.Attack:
				case BazaarSortKeyType.Defense:
				case BazaarSortKeyType.Magic:
				case BazaarSortKeyType.Agility:
				case BazaarSortKeyType.EnhanceLevel:
				case BazaarSortKeyType.Quantity:
				case BazaarSortKeyType.Price:
				case BazaarSortKeyType.DaysLeft:
					tIsValid = BazaarData.Bazaar.FilterSetting.IsRangeExist(tSortKeyType);
					if (tIsValid) {
						int tMin, tMax;
						BazaarData.Bazaar.FilterSetting.GetRange(tSortKeyType, out tMin, out tMax);
						// Unbounded ends show as empty text: int.MinValue as the lower bound, or
						// int.MaxValue as the upper. A range of 10 to int.MaxValue, for example,
						// fills the presets with "10" and an empty string.
						parser_.SetPresetText(0, tMin > int.MinValue ? tMin.ToString() : string.Empty);
						parser_.SetPresetText(1, tMax < int.MaxValue ? tMax.ToString() : string.Empty);
						tConditionString = parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Range").GetDispText());
					}
					break;
				}
				// When the condition text comes out empty, the Misc text is used instead.
				if (tIsValid) {
					if (!string.IsNullOrEmpty(tConditionString)) {
						tItemInfo.itemKey = tConditionString;
					} else {
						tItemInfo.itemKey = TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Misc").GetDispText();
					}
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidFilter_EquipItemType:		// オークション：絞り込み：装備種別選択
		{
			itemInfoes_ = new List<ItemInfo>();
			// itemID names the equipment group. Anything other than Weapon, Shield or Armor falls
			// back to the weapon type list.
			string tCategoryString = itemID;
			IList<EquipmentItemType> tItemTypeList;
			switch (tCategoryString) {
			case "Weapon":
				tItemTypeList = EquipmentItemData.GetWeaponTypeList();
				break;
			case "Shield":
				tItemTypeList = EquipmentItemData.GetShieldTypeList();
				break;
			case "Armor":
				tItemTypeList = EquipmentItemData.GetArmorTypeList();
				break;
			default:
				tItemTypeList = EquipmentItemData.GetWeaponTypeList();
				break;
			}
			// Rows become checkboxes, pre-checked for types already in the filter; a null filter
			// list leaves them all unchecked. The essence and skill screens below follow the same
			// pattern.
			var tCheckedFilterList = BazaarData.Bazaar.FilterSetting.EquipItemTypes;
			foreach (EquipmentItemType tType in tItemTypeList) {
				if (string.IsNullOrEmpty(tType.ToString())) {
					continue;
				}
				var tItemInfo = new ItemInfo(tType.ToString());
				tItemInfo.isCheckBoxUse = true;
				tItemInfo.isCheckBoxChecked = false;
				if (tCheckedFilterList != null && tCheckedFilterList.Contains(tType)) {
					tItemInfo.isCheckBoxChecked = true;
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidFilter_Essence:		// オークション：絞り込み：属性選択
		{
			itemInfoes_ = new List<ItemInfo>();
			var tAll = PlayerDataHelper.GetEssenceList();
			var tCheckedFilterList = BazaarData.Bazaar.FilterSetting.Essences;
			foreach (Essence tEssence in tAll) {
				if (string.IsNullOrEmpty(tEssence.ToString())) {
					continue;
				}
				var tItemInfo = new ItemInfo(tEssence.ToString());
				tItemInfo.isCheckBoxUse = true;
				tItemInfo.isCheckBoxChecked = false;
				if (tCheckedFilterList != null && tCheckedFilterList.Contains(tEssence)) {
					tItemInfo.isCheckBoxChecked = true;
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidFilter_Skill:		// オークション：絞り込み：習得スキル選択
		{
			itemInfoes_ = new List<ItemInfo>();
			IList<SkillData> tAll = DataLoader.GetDataAll<SkillData>();
			var tCheckedFilterList = BazaarData.Bazaar.FilterSetting.Skills;
			foreach (SkillData tSkillData in tAll) {
				if (string.IsNullOrEmpty(tSkillData.ID)) {
					continue;
				}
				var tItemInfo = new ItemInfo(tSkillData.ID);
				tItemInfo.isCheckBoxUse = true;
				tItemInfo.isCheckBoxChecked = false;
				if (tCheckedFilterList != null && tCheckedFilterList.Contains(tSkillData.ID)) {
					tItemInfo.isCheckBoxChecked = true;
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidFilter_EquipLevel:		// オークション：絞り込み：必要レベルの職種選択
		{
			itemInfoes_ = new List<ItemInfo>();
			foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
				var tItemInfo = new ItemInfo(tEnumJob.ToString());
				// A job has a condition when the filter's EquipLevels map has it as a key. Its
				// range text is built as for the other range filters.
				bool tIsValid = BazaarData.Bazaar.FilterSetting.EquipLevels.ContainsKey(tEnumJob);
				string tConditionString = null;
				if (tIsValid) {
					int tMin, tMax;
					BazaarData.Bazaar.FilterSetting.GetEquipLevels(tEnumJob, out tMin, out tMax);
					parser_.SetPresetText(0, tMin > int.MinValue ? tMin.ToString() : string.Empty);
					parser_.SetPresetText(1, tMax < int.MaxValue ? tMax.ToString() : string.Empty);
					tConditionString = parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Range").GetDispText());
					if (!string.IsNullOrEmpty(tConditionString)) {
						tItemInfo.itemKey = tConditionString;
					} else {
						tItemInfo.itemKey = TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Misc").GetDispText();
					}
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidFilter_Resist:		// オークション：絞り込み：耐性スロット種別選択
		{
			itemInfoes_ = new List<ItemInfo>();
			// Always four slot rows, named Resist_Slot_1 to Resist_Slot_4. Slot j shows a
			// condition only when the filter has a non-empty string at position j; its text is
			// looked up by prefixing that string with the resist text key.
			const int slotCount = 4;
			for (int j = 0; j < slotCount; ++j) {
				var tItemInfo = new ItemInfo("Resist_Slot_" + (1 + j).ToString());
				bool tIsValid = false;
				string tConditionString = null;
				if (j < BazaarData.Bazaar.FilterSetting.ResistanceStrings.Count) {
					string tEssence = BazaarData.Bazaar.FilterSetting.ResistanceStrings[j];
					if (!string.IsNullOrEmpty(tEssence)) {
						tIsValid = true;
						tConditionString = TextMng.GetTextObj("MES_Resist_" + tEssence).GetDispText();
					}
				}
				if (tIsValid) {
					if (!string.IsNullOrEmpty(tConditionString)) {
						tItemInfo.itemKey = tConditionString;
					} else {
						tItemInfo.itemKey = TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Misc").GetDispText();
					}
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidFilter_Resist_SkillElement:		// オークション：絞り込み：耐性スロット種別選択
		{
			itemInfoes_ = new List<ItemInfo>();
			string tType = itemID;
			{
				// The first row has an empty ID and is highlighted when itemID is empty; otherwise
				// the row whose element name equals itemID is highlighted. SkillElement.None is
				// skipped.
				var tItemInfo = new ItemInfo(string.Empty);
				if (string.IsNullOrEmpty(tType)) {
					highlightItemIndex_ = itemInfoes_.Count;
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			var tAll = SkillData.GetSkillElementList();
			foreach (SkillElement tElement in tAll) {
				if (tElement == SkillElement.None) {
					continue;
				}
				string tString = tElement.ToString();
				if (string.IsNullOrEmpty(tString)) {
					continue;
				}
				var tItemInfo = new ItemInfo(tString);
				if (tType == tString) {
					highlightItemIndex_ = itemInfoes_.Count;
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Bazaar_ItemBidConfirm:
		case Mode.Bazaar_ItemOfferRepurchase:
		{
			bool tIsPossessGoldShortage = false;
			itemInfoes_ = new List<ItemInfo>();
			// Needs both an ID and equipment data; otherwise the list is empty. Bidding shows
			// price plus fee, while repurchase uses GetFeePrice on the price with the bazaar's
			// current fee. A price above the player's gold grays the row and yields GoldShortage.
			if (itemID != null && itemEquip != null) {
				ItemInfo tItemInfo = new ItemInfo(itemID);
				tItemInfo.itemKey = itemKey;
				tItemInfo.itemQuantity = itemEquip.Quantity;
				if (mode_ != Mode.Bazaar_ItemOfferRepurchase) {
					tItemInfo.itemPrice = BazaarData.Bazaar.GetFeeAddedPrice(itemEquip.Price, itemEquip.Fee);
				} else {
					tItemInfo.itemPrice = BazaarData.Bazaar.GetFeePrice(itemEquip.Price, BazaarData.Bazaar.Fee);
				}
				tItemInfo.equip = itemEquip;
				tItemInfo.titleIndex = -1;
				if (InventoryData.Inventory.Gold < tItemInfo.itemPrice) {
					tItemInfo.isGrayOut = true;
					tIsPossessGoldShortage = true;
				}
				itemInfoes_.Add(tItemInfo);
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;

			// Without a gold shortage, equipment gets the same job and level verdicts as
			// elsewhere.
			if (tIsPossessGoldShortage) {
				modeSetupResult_ = ModeSetupResult.GoldShortage;
			} else {
				modeSetupResult_ = ModeSetupResult.None;
				if (EquipmentData.IsValidID(itemID)) {
					PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
					List<PlayerJob> tRequiredJobs = GetItemRequiredJobs(itemEquip);
					List<PlayerJob> tEquippableJobs = GetItemEquippableJobs(itemEquip, tPlayer);
					if (!tRequiredJobs.Contains(tPlayer.Job)) {
						if (tRequiredJobs.Count <= 0) {
							modeSetupResult_ = ModeSetupResult.AllJobExcluded;
						} else {
							modeSetupResult_ = ModeSetupResult.CurJobExcluded;
						}
					} else if (tEquippableJobs.Count <= 0) {
						modeSetupResult_ = ModeSetupResult.AllLevelShortage;
					} else if (!tEquippableJobs.Contains(tPlayer.Job)) {
						modeSetupResult_ = ModeSetupResult.CurLevelShortage;
					}
				}
			}
		} break;
		case Mode.Bazaar_ItemOfferProperty:		// バザー：出品設定
		case Mode.Bazaar_ItemOfferConfirm:		// バザー：出品設定：出品確認画面
		{
			modeSetupResult_ = ModeSetupResult.None;
			var tInventory = InventoryData.Inventory;
			itemInfoes_ = new List<ItemInfo>();
			if (itemID != null) {
				ItemInfo tItemInfo = new ItemInfo(itemID);
				tItemInfo.itemKey = itemKey;
				// The owned count is 1 for equipment and accessories, the stack size for
				// consumables and ingredients, and 0 for anything else.
				if (EquipmentData.IsValidID(itemID) || AccessoryItemData.IsValidID(itemID)) {
					tItemInfo.itemPossessNum = 1;
				} else if (ConsumableItemData.IsValidID(itemID) || IngredientItemData.IsValidID(itemID)) {
					tItemInfo.itemPossessNum = tInventory.GetPossessNum(itemID);
				}
				tItemInfo.equip = itemEquip;
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
				// Confirm checks, in order: quantity below 1; quantity above the owned count or
				// 100, whichever is less; price below 10. With 250 potions owned, for example,
				// offering 120 exceeds the cap of 100 and yields Offer_QuantityTooMuch. The
				// property screen reports None.
				if (mode_ == Mode.Bazaar_ItemOfferConfirm) {
					if (itemQuantity < 1) {
						modeSetupResult_ = ModeSetupResult.Offer_QuantityTooFew;
					} else if (itemQuantity > Mathf.Min(tItemInfo.itemPossessNum, 100)) {
						modeSetupResult_ = ModeSetupResult.Offer_QuantityTooMuch;
					} else if (itemPrice < 10) {
						modeSetupResult_ = ModeSetupResult.Offer_PriceTooFew;
					}
				}
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
		} break;
		case Mode.Bank_GoldQuantity:		// バンク：金額選択画面
		{
			itemInfoes_ = new List<ItemInfo>();
			// One row per billing product, with a gold or key icon when the product is of that
			// kind.
			foreach (var tProduct in BillingServiceLocator.GetService().GetProductList()) {
				ItemInfo tItemInfo = new ItemInfo(tProduct);
				if (BillingService.IsGold(tProduct)) {
					tItemInfo.iconItemID = GameConst.GOLD_ITEM_ID;
				} else if (BillingService.IsKey(tProduct)) {
					tItemInfo.iconItemID = GameConst.KEY_ITEM_ID;
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			// An empty product list is still accepted; it only logs a warning naming the platform.
			if (itemElemNum_ <= 0) {
				Debug.Warning("ShopStockList: no billing product data for platform \"" +
							  BillingServiceLocator.GetService().Platform + "\"");
			}
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Guild_QuestSelect_Current:		// ギルド：クエスト選択：進行中
		case Mode.Guild_QuestSelect_Cleared:		// ギルド：クエスト選択：攻略済み
		{
			PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;

			// パラメータ作成
			itemInfoes_ = new List<ItemInfo>();
			if (tPlayer != null) {
				if (mode_ == Mode.Guild_QuestSelect_Current) {
					// CurrentQuests maps quest type to quest ID, and the type is kept in itemKey
					// for sorting. The icon is "clear" for a completed quest, otherwise the reward
					// item, otherwise gold. Quests with no data are logged and skipped.
					foreach (KeyValuePair<string, string> pair in tPlayer.CurrentQuests) {
						var tQuestType = pair.Key;
						var tQuestID = pair.Value;
						QuestData tQuestData = BattleUty.GetQuestData(tQuestID);
						if (tQuestData == null) {
							Debug.Warning("ShopStockList: no data for quest \"" + tQuestID + "\"");
							continue;
						}
						ItemInfo tItemInfo = new ItemInfo(tQuestID);
						tItemInfo.itemKey = tQuestType;
						if (tPlayer.CompletedQuests.Contains(tQuestID)) {
							tItemInfo.iconItemID = "clear";
						} else if (!string.IsNullOrEmpty(tQuestData.RewardItem)) {
							tItemInfo.iconItemID = tQuestData.RewardItem;
						} else {
							tItemInfo.iconItemID = GameConst.GOLD_ITEM_ID;
						}
						tItemInfo.isIconButtonUse = true;
						tItemInfo.titleIndex = -1;
						itemInfoes_.Add(tItemInfo);
					}
				} else if (mode_ == Mode.Guild_QuestSelect_Cleared) {
					// Cleared quests are grouped by type, each type holding a list of IDs, and all
					// get the star icon.
					foreach (KeyValuePair<string, List<string>> pair in tPlayer.ClearedQuests) {
						var tQuestType = pair.Key;
						// 攻略済みのクエストはゴールドクエストあり／なしの区別をしないのでキー名はクエストごとのものを表示
						foreach (string tQuestID in pair.Value) {
							QuestData tQuestData = BattleUty.GetQuestData(tQuestID);
							if (tQuestData == null) {
								Debug.Warning("ShopStockList: no data for quest \"" + tQuestID + "\"");
								continue;
							}
							ItemInfo tItemInfo = new ItemInfo(tQuestID);
							tItemInfo.itemKey = tQuestType;
							tItemInfo.iconItemID = "star";
							tItemInfo.isIconButtonUse = true;
							tItemInfo.titleIndex = -1;
							itemInfoes_.Add(tItemInfo);
						}
					}
				}
			}
			// Sorts by quest type, then by ID, both compared ordinally without regard to case, so
			// rows of one type stay together.
			itemInfoes_.Sort(delegate(ItemInfo info1, ItemInfo info2) {
				if (info1.itemKey != info2.itemKey) {
					return string.Compare(info1.itemKey, info2.itemKey, StringComparison.OrdinalIgnoreCase);
				} else if (info1.itemID != info2.itemID) {
					return string.Compare(info1.itemID, info2.itemID, StringComparison.OrdinalIgnoreCase);
				} else {
					return 0;
				}
			});

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Church_JobSelect:		// 教会：職業選択／クラスチェンジ
		{
			PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
			itemInfoes_ = new List<ItemInfo>();
			// One row per job, in enum order. itemQuantity holds that job's level, and the current
			// job's row is grayed out.
			foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
				var tItemInfo = new ItemInfo(string.Empty);
				tItemInfo.job = tEnumJob;
				tItemInfo.itemQuantity = tPlayer.GetLevel(tEnumJob);
				tItemInfo.titleIndex = -1;
				if (tPlayer != null && tPlayer.Job == tEnumJob) {
					tItemInfo.isGrayOut = true;
				}
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Board_WeeklyWorldRanking:		// 伝言板：今週のバトル戦績ランキング
		case Mode.Board_LastWeeklyWorldRanking:
		{
			// Without league data the method returns here, leaving the rows released and skipping
			// the sorting, flag and refresh steps.
			var tBattleLeague = BattleLeagueData.BattleLeague;
			if (tBattleLeague == null) {
				return;
			}
			int addedPlayerCount = 0;
			itemInfoes_ = new List<ItemInfo>();
			Dictionary<string, BattleLeagueData.RankingData> rankingDataDic;
			if (mode_ == Mode.Board_WeeklyWorldRanking) {
				rankingDataDic = tBattleLeague.RankingDataDic_ThisWeek;
			} else {
				rankingDataDic = tBattleLeague.RankingDataDic_LastWeek;
			}
			// Players without an entry in PlayerDataDic are skipped and not counted. The loop
			// stops once the count of added rows passes 100.
			foreach (KeyValuePair<string, BattleLeagueData.RankingData> pair in rankingDataDic) {
				if (addedPlayerCount > 100) {
					break;
				}
				var tItemInfo = new ItemInfo(string.Empty);
				var tRankingData = pair.Value;
				if (!tBattleLeague.PlayerDataDic.ContainsKey(pair.Key)) {
					continue;
				}
				var tPlayerData = tBattleLeague.PlayerDataDic[pair.Key];
				// The PlayerData in PlayerDataDic is a reference, so the ranking's ID, name, job
				// and that job's level are written into the league's own object, not a local copy.
				tPlayerData.PlayerID = pair.Key;
				tPlayerData.Name = tRankingData.name;
				tPlayerData.Job = tRankingData.job;
				tPlayerData.Levels[tRankingData.job] = tRankingData.level;
				tItemInfo.itemID = pair.Key;
				tItemInfo.playerData = tPlayerData;
				// On the ranking screens, itemPrice carries battle points.
				if (mode_ == Mode.Board_WeeklyWorldRanking) {
					tItemInfo.itemPrice = tRankingData.thisWeekBP;
				} else {
					tItemInfo.itemPrice = tRankingData.lastWeekBP;
				}
				itemInfoes_.Add(tItemInfo);
				addedPlayerCount++;
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Board_WeeklyFollowRanking:		// 伝言板：今週のフォローしたプレイヤーのバトル戦績ランキング
		case Mode.Board_LastWeeklyFollowRanking:
		{
			var tBattleLeague = BattleLeagueData.BattleLeague;
			if (tBattleLeague == null) {
				return;
			}
			itemInfoes_ = new List<ItemInfo>();
			Dictionary<string, BattleLeagueData.RankingData> rankingDataDic;
			if (mode_ == Mode.Board_WeeklyFollowRanking) {
				rankingDataDic = tBattleLeague.RankingDataDic_ThisWeek;
			} else {
				rankingDataDic = tBattleLeague.RankingDataDic_LastWeek;
			}

			{	// 自分自身の情報
				// The player's own row comes first. Its points come from the ranking data when
				// that lists the player, otherwise from the player's own record, and the sort
				// below moves the row to its rank.
				var tItemInfo = new ItemInfo(string.Empty);
				var tPlayerData = PlayerMng.GetInstance().MyPlayer;
				if (rankingDataDic.ContainsKey(tPlayerData.GetActorID())) {
					if (mode_ == Mode.Board_WeeklyFollowRanking) {
						tItemInfo.itemPrice = rankingDataDic[tPlayerData.GetActorID()].thisWeekBP;
					} else {
						tItemInfo.itemPrice = rankingDataDic[tPlayerData.GetActorID()].lastWeekBP;
					}
				} else {
					if (mode_ == Mode.Board_WeeklyFollowRanking) {
						tItemInfo.itemPrice = tPlayerData.GetBattlePoint(BattleLeagueData.BPKind.ThisWeek);
					} else {
						tItemInfo.itemPrice = tPlayerData.GetBattlePoint(BattleLeagueData.BPKind.LastWeek);
					}
				}
				tItemInfo.itemID = tPlayerData.PlayerID;
				tItemInfo.playerData = tPlayerData;
				itemInfoes_.Add(tItemInfo);
			}
			// Each followed player's server response is read leniently: entries lacking the fields
			// checked below are skipped rather than failing the whole list.
			foreach(KeyValuePair<string, object> pair in FollowData.Follow.MyFollowingData){
				var tItemInfo = new ItemInfo(string.Empty);
				// サーバーからのレスポンス：snapshot
				Dictionary<string, object> tResponse = pair.Value as Dictionary<string, object>;
				if (!tResponse.ContainsKey("snapshot") || tResponse["snapshot"] == null) { continue; }
				// 記載が無い場合、そのフォローデータは達成済みのため無視
				if (!tResponse.ContainsKey("totalExperience") || tResponse["totalExperience"] == null) { continue; }
				
				// 最終プレイ情報
				IDictionary tData = tResponse["snapshot"] as IDictionary;
				// The snapshot must have name, job, levels and battle points; if any is missing,
				// the player is skipped.
				if (!tData.Contains("name") || tData["name"] == null
					|| !tData.Contains("job") || tData["job"] == null
					|| !tData.Contains("levels") || tData["levels"] == null
					|| !tData.Contains("battlePoints") || tData["battlePoints"] == null
				) {
					continue;
				}

				var tPlayerData = new PlayerData();
				tPlayerData.PlayerID = pair.Key;
				tPlayerData.Name = (string)tData["name"];
				tPlayerData.Job =  (PlayerJob)Enum.Parse(typeof(PlayerJob), tData["job"].ToString());
				IDictionary tLevels = tData["levels"] as IDictionary;
				// The level is looked up in the levels map by the raw job value from the snapshot,
				// and only that job's level is set.
				tPlayerData.Levels[tPlayerData.Job] = int.Parse(tLevels[tData["job"]].ToString());
				tPlayerData.SetTotalExp(tPlayerData.Job, Int64.Parse(tResponse["totalExperience"].ToString()));

				// The avatar entry is passed as-is to ParseFace, then the snapshot is parsed into
				// the player data and both received flags are set.
				PlayerDataHelper.ParseFace(tPlayerData.FaceData, tResponse["avatar"] as IDictionary);
				tPlayerData.FaceDataReceived = true;

				PlayerDataHelper.ParseToPlayer(tResponse["snapshot"] as Dictionary<string, object>, tPlayerData);
				tPlayerData.SnapshotReceived = true;

				// Points come from the ranking data when it lists the player, otherwise from the
				// snapshot's ThisWeek or LastWeek entry, and are 0 when that map is empty.
				if (rankingDataDic.ContainsKey(pair.Key)) {
					if (mode_ == Mode.Board_WeeklyFollowRanking) {
						tItemInfo.itemPrice = rankingDataDic[pair.Key].thisWeekBP;
					} else {
						tItemInfo.itemPrice = rankingDataDic[pair.Key].lastWeekBP;
					}
				} else {
					// ランキングデータ無し：今週のバトル戦績
					if (tData.Contains("battlePoints") && tData["battlePoints"] != null) {
						IDictionary tBattlePoint = tData["battlePoints"] as IDictionary;
						if (tBattlePoint.Count != 0) {
							if (mode_ == Mode.Board_WeeklyFollowRanking) {
								tItemInfo.itemPrice = int.Parse(tBattlePoint["ThisWeek"].ToString());
							} else {
								tItemInfo.itemPrice = int.Parse(tBattlePoint["LastWeek"].ToString());
							}
						} else {
							tItemInfo.itemPrice = 0;
						}
					} else {
						tItemInfo.itemPrice = 0;
					}
				}
				tItemInfo.itemID = pair.Key;
				tItemInfo.playerData = tPlayerData;
				itemInfoes_.Add(tItemInfo);
			}
			// Sorts by battle points, highest first, then by total experience of each player's own
			// job, highest first. Ties on both keys compare as equal.
			itemInfoes_.Sort(delegate(ItemInfo a, ItemInfo b) {
				if (a.itemPrice > b.itemPrice) {
					return -1;
				} else if (a.itemPrice == b.itemPrice) {
					if (a.playerData.GetTotalExp(a.playerData.Job) > b.playerData.GetTotalExp(b.playerData.Job)) {
						return -1;
					} else if (a.playerData.GetTotalExp(a.playerData.Job) == b.playerData.GetTotalExp(b.playerData.Job)) {
						return UnityEngine.Random.Range(0, 1);
					}
						return 1;
				} else {
					return 1;
				}
			});
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Board_ThisWeekRewards: {	// 伝言板：今週の戦績報酬
			itemInfoes_ = new List<ItemInfo>();

			foreach (BattleLeagueData.RewardData data in BattleLeagueData.BattleLeague.RewardDataList) {
				// The parameterless struct constructor leaves every field zeroed, so titleIndex
				// here is 0. With no headers, that still places the row as headerless. itemPrice
				// carries the rank.
				var tItemInfo = new ItemInfo();
				tItemInfo.itemID = data.itemID;
				tItemInfo.iconItemID = data.itemID;
				tItemInfo.itemQuantity = data.quantity;
				tItemInfo.itemPrice = data.rank;
				tItemInfo.isIconButtonUse = true;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.Board_BattleLeagueItemList:		// 伝言板：バトルリーグ推奨アイテム（読み取り専用）
		{
			itemInfoes_ = new List<ItemInfo>();

			var tStackableIDList = InventoryData.Inventory.SelectedConsumableItemList;
			// Always two slots, filled from the selected consumables; a missing slot gets an empty
			// ID. The header counts only valid consumable IDs, so one selected consumable, for
			// example, shows a count of 1 out of a maximum of 2.
			int tIDCount = 2;
			int tValidCount = 0;
			for (int j = 0; j < tIDCount; ++j) {
				var tItemInfo = new ItemInfo();

				tItemInfo.itemID = j < tStackableIDList.Count ? tStackableIDList[j] : string.Empty;
				tItemInfo.isIconButtonUse = true;
				// titleIndex 1 equals the header count, so these rows lie below the single header
				// and are never hidden by folding; the header cannot fold in this mode anyway.
				tItemInfo.titleIndex = 1;
				itemInfoes_.Add(tItemInfo);

				if (ConsumableItemData.IsValidID(tItemInfo.itemID)) {
					tValidCount++;
				}
			}
			titleElemNum_ = 1;
			titleInfoes_ = new List<TitleInfo>(titleElemNum_);
			for (int j = 0; j < titleElemNum_; ++j) {
				var tTitleInfo = new TitleInfo();
				tTitleInfo.itemName = TextMng.GetTextObj("MES_ItemCategory_Consumable").GetDispText();
				tTitleInfo.itemNum = tIDCount;
				tTitleInfo.itemDispNum = tValidCount;
				tTitleInfo.itemMax = tIDCount;
				titleInfoes_.Add(tTitleInfo);
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = titleInfoes_.Count;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.HidingShop_PrizeList:	// かくれＳＨＯＰ：賞品一覧
		{
			itemInfoes_ = new List<ItemInfo>();
			foreach (var tStr in ShopSceneHidingShop.GetPrizeList()) {
				var tItemInfo = new ItemInfo();
				tItemInfo.itemID = tStr;
				tItemInfo.iconItemID = tStr;
				tItemInfo.isIconButtonUse = true;
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.BattleCoin_ItemList: {	// 街中施設共通：バトルコイン交換所（アイテムリスト）
			itemInfoes_ = new List<ItemInfo>();
			// The price comes from GetPossessItemBattleCoin and depends on past exchanges. A
			// positive stock becomes the stock left, which is stock minus exchanges, floored at 0;
			// a stock of zero or less means unlimited and is stored as -1. For example, stock 3
			// with 1 exchange leaves 2.
			foreach (var kv in ShopSceneBattleCoin.ItemList) {
				var tItemInfo = new ItemInfo();
				tItemInfo.itemKey = kv.Key;
				var tBCItem = kv.Value;
				tItemInfo.itemID = tBCItem.itemID;
				tItemInfo.iconItemID = tBCItem.itemID;
				tItemInfo.itemQuantity = tBCItem.quantity;
				tItemInfo.itemPrice = GetPossessItemBattleCoin(tItemInfo.itemKey);
				if (tBCItem.stock > 0) {
					tItemInfo.itemPossessNum = tBCItem.stock - InventoryData.Inventory.GetBattleCoinExchangeCount(tItemInfo.itemKey);
					if (tItemInfo.itemPossessNum < 0) {
						tItemInfo.itemPossessNum = 0;
					}
				} else {
					// 無限
					tItemInfo.itemPossessNum = -1;
				}
				tItemInfo.isIconButtonUse = true;
				bool tIsPossessBattleCoinShortage = false;
				bool tIsStockShortage = false;
				// Sold-out rows are grayed out first; otherwise, rows the player cannot afford in
				// battle coins are grayed out.
				if (tItemInfo.itemPossessNum == 0) {
					tItemInfo.isGrayOut = true;
					tIsStockShortage = true;
				} else if (InventoryData.Inventory.BattleCoin < tItemInfo.itemPrice) {
					tItemInfo.isGrayOut = true;
					tIsPossessBattleCoinShortage = true;
				}
				// 在庫不足を優先表示
				if (tIsStockShortage) {
					modeSetupResult_ = ModeSetupResult.StockShortage;
				} else if (tIsPossessBattleCoinShortage) {
					modeSetupResult_ = ModeSetupResult.GoldShortage;
				} else {
					modeSetupResult_ = ModeSetupResult.None;
					if (EquipmentData.IsValidID(itemID)) {
						PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
						List<PlayerJob> tRequiredJobs = GetItemRequiredJobs(itemEquip);
						List<PlayerJob> tEquippableJobs = GetItemEquippableJobs(itemEquip, tPlayer);
						if (!tRequiredJobs.Contains(tPlayer.Job)) {
							if (tRequiredJobs.Count <= 0) {
								modeSetupResult_ = ModeSetupResult.AllJobExcluded;
							} else {
								modeSetupResult_ = ModeSetupResult.CurJobExcluded;
							}
						} else if (tEquippableJobs.Count <= 0) {
							modeSetupResult_ = ModeSetupResult.AllLevelShortage;
						} else if (!tEquippableJobs.Contains(tPlayer.Job)) {
							modeSetupResult_ = ModeSetupResult.CurLevelShortage;
						}
					}
				}
				itemInfoes_.Add(tItemInfo);
			}
			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		case Mode.BattleCoin_ItemConfirm: {	// 街中施設共通：バトルコイン交換所（アイテム交換確認画面）
			itemInfoes_ = new List<ItemInfo>();
			// Stock arrives through itemStock, so the list's -1 (unlimited) passes the stock
			// check; only 0 counts as sold out.
			if (itemID != null) {
				var tItemInfo = new ItemInfo(itemID);
				tItemInfo.itemKey = itemKey;
				tItemInfo.itemQuantity = itemQuantity;
				tItemInfo.itemPrice = itemPrice;
				tItemInfo.itemPossessNum = itemStock;
				if (EquipmentData.IsValidID(itemID)) {
					var tEquipItemData = DataLoader.GetData<EquipmentItemData>(itemID);
					tItemInfo.equip = new EquipmentData(itemID, string.Empty);
					tItemInfo.equip.EquipmentItemData = tEquipItemData;
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;

			// Verdict order: out of stock, then not enough battle coins, then job and level checks
			// for equipment, which use the row's catalogue-based equipment.
			bool tIsPossessStockShortage = (itemStock == 0);
			bool tIsPossessBattleCoinShortage = !IsPossessItemBattleCoin(itemKey);
			if (tIsPossessStockShortage) {
				modeSetupResult_ = ModeSetupResult.StockShortage;
			} else if (tIsPossessBattleCoinShortage) {
				modeSetupResult_ = ModeSetupResult.GoldShortage;
			} else if (EquipmentData.IsValidID(itemID)) {
				PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;
				EquipmentData tEquip = itemInfoes_.Count > 0 ? itemInfoes_[0].equip : null;
				List<PlayerJob> tRequiredJobs = GetItemRequiredJobs(tEquip);
				List<PlayerJob> tEquippableJobs = GetItemEquippableJobs(tEquip, tPlayer);
				if (!tRequiredJobs.Contains(tPlayer.Job)) {
					if (tRequiredJobs.Count <= 0) {
						modeSetupResult_ = ModeSetupResult.AllJobExcluded;
					} else {
						modeSetupResult_ = ModeSetupResult.CurJobExcluded;
					}
				} else if (tEquippableJobs.Count <= 0) {
					modeSetupResult_ = ModeSetupResult.AllLevelShortage;
				} else if (!tEquippableJobs.Contains(tPlayer.Job)) {
					modeSetupResult_ = ModeSetupResult.CurLevelShortage;
				}
			}
		} break;
		case Mode.Mailbox_MailSelect:		// どうぐ屋：プレゼント箱
		{
			PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;

			// パラメータ作成
			itemInfoes_ = new List<ItemInfo>();
			// Mails the player has deleted are skipped. The icon follows the first reward kind
			// found: item, gold, key, battle coin, otherwise an info icon.
			foreach (KeyValuePair<string, MailMessage> pair in MailData.Mail.MailMessages) {
				var tMailID = pair.Key;
				var tMessage = pair.Value;
				if (tPlayer != null && tPlayer.Messages.ContainsKey(tMailID) &&
					tPlayer.Messages[tMailID] == MessageStatus.Deleted)
				{
					continue;
				}
				ItemInfo tItemInfo = new ItemInfo(tMailID);
				if (tMessage.IsRewardItemExist()) {
					tItemInfo.iconItemID = tMessage.ItemId;
				} else if (tMessage.IsRewardGoldExist()) {
					tItemInfo.iconItemID = GameConst.GOLD_ITEM_ID;
				} else if (tMessage.IsRewardKeyExist()) {
					tItemInfo.iconItemID = GameConst.KEY_ITEM_ID;
				} else if (tMessage.IsRewardBattleCoinExist()) {
					tItemInfo.iconItemID = GameConst.BATTLE_COIN_ITEM_ID;
				} else {
					tItemInfo.iconItemID = "info";
				}
				tItemInfo.isIconButtonUse = true;
				if (tPlayer != null && tPlayer.Messages.ContainsKey(tMailID)) {
					var tStatus = tPlayer.Messages[tMailID];
					bool tIsClaimed = false;
					// For a mail with a reward, the check mark shows only once it is claimed; for
					// a mail without one, either the unclaimed or the claimed status is enough.
					// Mails with no recorded status never get a mark.
					if (tMessage.IsRewardExist()) {
						tIsClaimed = (tStatus == MessageStatus.Claimed);
					} else {
						tIsClaimed = (tStatus == MessageStatus.Unclaimed || tStatus == MessageStatus.Claimed);
					}
					if (tIsClaimed) {
						tItemInfo.isSubIconUse = true;
						tItemInfo.subIconItemID = "check";
					}
				}
				tItemInfo.titleIndex = -1;
				itemInfoes_.Add(tItemInfo);
			}
			// Newest send date first. Rows whose mail cannot be found compare as equal.
			itemInfoes_.Sort(delegate(ItemInfo info1, ItemInfo info2) {
				MailMessage tMailMessage1 = MailData.Mail.GetMailMessage(info1.itemID);
				MailMessage tMailMessage2 = MailData.Mail.GetMailMessage(info2.itemID);
				if (tMailMessage1 != null && tMailMessage2 != null) {
					return tMailMessage2.SendDate.CompareTo(tMailMessage1.SendDate);
				} else {
					return 0;
				}
			});

			itemElemNum_ = itemInfoes_.Count;
			titleElemNum_ = 0;
			modeSetupResult_ = ModeSetupResult.None;
		} break;
		}
		// Rows in these modes carry the sort fields, so SetupItemOrder orders them here, after the
		// switch.
		switch (mode_) {
		case Mode.Make_ItemSelect:		// 錬金：道具選択画面
		case Mode.Synthesis_ItemSelect:		// 合成／着せ替え：共通：道具選択画面
		case Mode.GoodsShop_ItemBuySelect:		// ショップ：道具購入：道具選択画面
		case Mode.GoodsShop_ItemBundleSellConfirm:		// ショップ：道具売却：一括売却確認画面
		case Mode.Bazaar_ItemOfferList:		// バザー：出品リスト
		{
			SetupItemOrder();
		} break;
		}
		// Inventory-style screens mark equipped items and gray them out.
		switch (mode_) {
		case Mode.Enhance_ItemSelect:		// 強化／分解／精錬／売却：道具選択画面
		case Mode.Decline_ItemSelect:
		case Mode.Decline_ItemConfirm:
		case Mode.Synthesis_ItemSelect:
		case Mode.Polish_ItemSelect:
		case Mode.GoodsShop_ItemSellSelect:
		case Mode.GoodsShop_ItemSellSelect_OnlyForSell:
		case Mode.Bazaar_ItemOfferSelect:
		{
			SetupItemEquippedFlags(true);
		} break;
		}
		// Widgets redraw their contents on their next update.
		SetRefresh(true);
	}


	/// <summary>
	/// Lists become null and counts become 0. Every reader either checks for null or is bounded by
	/// these counts.
	/// </summary>
	void ReleaseItemInfo()
	{
		titleInfoes_ = null;
		titleElemNum_ = 0;
		itemInfoes_ = null;
		itemElemNum_ = 0;
	}


	/// <summary>
	/// For each subcategory, adds one header with its item count, then one row per ID beneath it;
	/// each row's titleIndex is the header just added. Equipment rows get a catalogue-based
	/// EquipmentData and the sort fields, while consumables and ingredients get rarity and price
	/// only. Both lists must already exist.
	/// </summary>
	void AddItemAndTitleInfo(
		string categoryName,
		Dictionary<string, List<string>> categorizedData)
	{
		PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;

		foreach (KeyValuePair<string, List<string>> pair in categorizedData) {
			TitleInfo tTitleInfo;
			tTitleInfo = new TitleInfo();
			tTitleInfo.itemCateg = categoryName;
			tTitleInfo.itemSubCateg = pair.Key;
			tTitleInfo.itemNum = pair.Value.Count;
			tTitleInfo.itemDispNum = pair.Value.Count;
			titleInfoes_.Add(tTitleInfo);

			foreach (string value in pair.Value) {
				ItemInfo tItemInfo = new ItemInfo(value);
				tItemInfo.itemQuantity = 1;
				tItemInfo.titleIndex = titleInfoes_.Count - 1;

				if (EquipmentData.IsValidID(tItemInfo.itemID)) {
					EquipmentItemData tEquipItemData = DataLoader.GetData<EquipmentItemData>(tItemInfo.itemID);
					tItemInfo.equip = new EquipmentData(tItemInfo.itemID, string.Empty);
					tItemInfo.equip.EquipmentItemData = tEquipItemData;
					// カテゴリ：剣／盾／鎧
					if (EquipmentData.IsWeapon(tItemInfo.itemID)) {
						tItemInfo.category = 1;
					} else if (EquipmentData.IsShield(tItemInfo.itemID)) {
						tItemInfo.category = 2;
					} else if (EquipmentData.IsArmor(tItemInfo.itemID)) {
						tItemInfo.category = 3;
					}
					// 装備レベル
					if (tPlayer != null) {
						tItemInfo.equipLevel = tEquipItemData.GetLevelReq(tPlayer.Job);
					}
					tItemInfo.equipLevelHash = 0;
					foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
						tItemInfo.equipLevelHash <<= 8;
						tItemInfo.equipLevelHash |= tEquipItemData.GetLevelReq(tEnumJob) & 0xff;
					}
					// レア度
					tItemInfo.rarity = tEquipItemData.Rarity;
					// 価値
					tItemInfo.price = tEquipItemData.Price;
					// 攻撃種別
					tItemInfo.isTwoHanded = tEquipItemData.TwoHanded;
					// 属性
					tItemInfo.essence = tEquipItemData.Essence;
				} else if (ConsumableItemData.IsValidID(tItemInfo.itemID)) {
					ConsumableItemData tConsumableItemData = DataLoader.GetData<ConsumableItemData>(tItemInfo.itemID);
					// レア度
					tItemInfo.rarity = tConsumableItemData.Rarity;
					// 価値
					tItemInfo.price = tConsumableItemData.Price;
				} else if (IngredientItemData.IsValidID(tItemInfo.itemID)) {
					IngredientItemData tIngredientItemData = DataLoader.GetData<IngredientItemData>(tItemInfo.itemID);
					// レア度
					tItemInfo.rarity = tIngredientItemData.Rarity;
					// 価値
					tItemInfo.price = tIngredientItemData.Price;
				}
				itemInfoes_.Add(tItemInfo);
			}
		}
	}


	void AddItemAndTitleInfoForStackables(
		string categoryName,
		Dictionary<string, List<KeyValuePair<string, int>>> categorizedData)
	{
		foreach (KeyValuePair<string, List<KeyValuePair<string, int>>> pair in categorizedData) {
			TitleInfo tTitleInfo;
			tTitleInfo = new TitleInfo();
			tTitleInfo.itemCateg = categoryName;
			tTitleInfo.itemSubCateg = pair.Key;
			tTitleInfo.itemNum = pair.Value.Count;
			tTitleInfo.itemDispNum = pair.Value.Count;
			titleInfoes_.Add(tTitleInfo);

			foreach (KeyValuePair<string, int> value in pair.Value) {
				ItemInfo tItemInfo = new ItemInfo(value.Key);
				tItemInfo.itemPossessNum = value.Value;
				// Stacks with a count of 0 or less are grayed out.
				if (tItemInfo.itemPossessNum <= 0) {
					tItemInfo.isGrayOut = true;
				}
				tItemInfo.itemQuantity = 1;
				tItemInfo.titleIndex = titleInfoes_.Count - 1;

				if (ConsumableItemData.IsValidID(tItemInfo.itemID)) {
					ConsumableItemData tConsumableItemData = DataLoader.GetData<ConsumableItemData>(tItemInfo.itemID);
					// レア度
					tItemInfo.rarity = tConsumableItemData.Rarity;
					// 価値
					tItemInfo.price = tConsumableItemData.Price;
				} else if (IngredientItemData.IsValidID(tItemInfo.itemID)) {
					IngredientItemData tIngredientItemData = DataLoader.GetData<IngredientItemData>(tItemInfo.itemID);
					// レア度
					tItemInfo.rarity = tIngredientItemData.Rarity;
					// 価値
					tItemInfo.price = tIngredientItemData.Price;
				} else if (AccessoryItemData.IsValidID(tItemInfo.itemID)) {
					AccessoryItemData tIngredientItemData = DataLoader.GetData<AccessoryItemData>(tItemInfo.itemID);
					// レア度
					tItemInfo.rarity = tIngredientItemData.Rarity;
					// 価値
					tItemInfo.price = tIngredientItemData.Price;
				}
				itemInfoes_.Add(tItemInfo);
			}
		}
	}


	/// <summary>
	/// Like AddItemAndTitleInfo, but built from owned equipment instances, keeping each instance's
	/// key. The optional empty row goes only under the first header, since titleInfoes_ has exactly
	/// one entry right after that header is added.
	/// </summary>
	void AddItemAndTitleInfoForEquipments(
		string categoryName,
		Dictionary<string, List<EquipmentData>> categorizedData,
		bool isAddEmptyItem)
	{
		PlayerData tPlayer = PlayerMng.GetInstance().MyPlayer;

	    foreach (KeyValuePair<string, List<EquipmentData>> pair in categorizedData) {
			TitleInfo tTitleInfo;
			tTitleInfo = new TitleInfo();
			tTitleInfo.itemCateg = categoryName;
			tTitleInfo.itemSubCateg = pair.Key;
			tTitleInfo.itemNum = pair.Value.Count;
			tTitleInfo.itemDispNum = pair.Value.Count;
	        titleInfoes_.Add(tTitleInfo);

			if (isAddEmptyItem && titleInfoes_.Count <= 1) {
				ItemInfo tItemInfo;
				tItemInfo = new ItemInfo(string.Empty);
				tItemInfo.itemKey = string.Empty;
				tItemInfo.itemQuantity = 1;
				tItemInfo.equip = null;
				tItemInfo.isEquipped = false;
				tItemInfo.equipSlot = PlayerEquipSlot.Body;
				tItemInfo.titleIndex = titleInfoes_.Count - 1;
				itemInfoes_.Add(tItemInfo);

				// The empty row raises the header's itemNum, which sizes the layout, but not
				// itemDispNum, the count shown on the header.
				tTitleInfo = titleInfoes_[titleInfoes_.Count - 1];
				tTitleInfo.itemNum++;
				titleInfoes_[titleInfoes_.Count - 1] = tTitleInfo;
			}

	        foreach (EquipmentData value in pair.Value) {
				ItemInfo tItemInfo;
    	        tItemInfo = new ItemInfo(value.EquipmentID);
	            tItemInfo.itemKey = value.EquipmentKey;
				tItemInfo.itemQuantity = 1;
				tItemInfo.equip = value;
				tItemInfo.isEquipped = false;
				tItemInfo.equipSlot = PlayerEquipSlot.Body;
				tItemInfo.titleIndex = titleInfoes_.Count - 1;

				if (EquipmentData.IsWeapon(tItemInfo.itemID)) {
					tItemInfo.category = 1;
				} else if (EquipmentData.IsShield(tItemInfo.itemID)) {
					tItemInfo.category = 2;
				} else if (EquipmentData.IsArmor(tItemInfo.itemID)) {
					tItemInfo.category = 3;
				}
				// 装備レベル
				if (tPlayer != null) {
					tItemInfo.equipLevel = value.GetLevelReq(tPlayer.Job);
				}
				tItemInfo.equipLevelHash = 0;
				foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
					tItemInfo.equipLevelHash <<= 8;
					tItemInfo.equipLevelHash |= value.GetLevelReq(tEnumJob) & 0xff;
				}
				// レア度
				tItemInfo.rarity = value.Rarity;
				// 価値
				tItemInfo.price = value.Price;
				// 攻撃種別
				tItemInfo.isTwoHanded = value.TwoHanded;
				// 属性
				tItemInfo.essence = value.Essence;

				itemInfoes_.Add(tItemInfo);
	        }
	    }
	}


	/// <summary>
	/// Marks rows whose item is worn and, when asked, grays them out. Equipment is matched by ID
	/// and key among the equipped items; accessories are matched by ID in the accessory slots.
	/// </summary>
	void SetupItemEquippedFlags(bool isSetupGrayOut)
	{
		InventoryData tInventory = InventoryData.Inventory;
		for (int j = 0; j < itemElemNum_; ++j) {
			ItemInfo tItemInfo = itemInfoes_[j];
			EquipmentData tEquipData = tInventory.SearchEquippedEquipmentData(tItemInfo.itemID, tItemInfo.itemKey);
			if (tEquipData != null) {
				tItemInfo.isEquipped = true;
				// The slot is read from EquippedEquipmentSlots by key when present; otherwise the
				// row keeps the Body slot it was built with.
				if (tInventory.EquippedEquipmentSlots.ContainsKey(tItemInfo.itemKey)) {
					tItemInfo.equipSlot = tInventory.EquippedEquipmentSlots[tItemInfo.itemKey];
				}
			} else if (AccessoryItemData.IsValidID(tItemInfo.itemID)) {
				tItemInfo.isEquipped = false;
				// Accessories are found by ID. The scan stops at the first row with this ID, and
				// only that row is marked, because later rows find it already marked. For example,
				// two rows of one ring with the ring worn mark only the first row.
				for (int i = 0; i <= j; ++i) {
					if (itemInfoes_[i].itemID == tItemInfo.itemID) {
						if (!itemInfoes_[i].isEquipped &&
							tInventory.EquippedAccessorySlots.ContainsValue(tItemInfo.itemID)) {
							tItemInfo.isEquipped = true;
						}
						break;
					}
				}
			}
			if (isSetupGrayOut && tItemInfo.isEquipped) {
				tItemInfo.isGrayOut = true;
			}
			itemInfoes_[j] = tItemInfo;
		}
	}


	void SetupItemOrder()
	{
		// Sorts in ascending order by header, then category, then rows with a level requirement
		// before rows without, required level, packed level hash, rarity, price, one-handed before
		// two-handed, essence and case-insensitive ID; the final key puts the larger owned count
		// first. For example, two otherwise equal potion stacks of 3 and 8 put the 8 first.
		itemInfoes_.Sort(delegate(ItemInfo info1, ItemInfo info2) {
			int tCmp;
			tCmp = info1.titleIndex - info2.titleIndex;
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = info1.category - info2.category;
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = (info1.equipLevel > 0 ? 0 : 1) - (info2.equipLevel > 0 ? 0 : 1);
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = info1.equipLevel - info2.equipLevel;
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = info1.equipLevelHash - info2.equipLevelHash;
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = info1.rarity - info2.rarity;
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = info1.price - info2.price;
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = (info1.isTwoHanded ? 1 : 0) - (info2.isTwoHanded ? 1 : 0);
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = (int)info1.essence - (int)info2.essence;
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = string.Compare(info1.itemID, info2.itemID, StringComparison.OrdinalIgnoreCase);
			if (tCmp != 0) {
				return tCmp;
			}
			tCmp = info2.itemPossessNum - info1.itemPossessNum;
			if (tCmp != 0) {
				return tCmp;
			}
			return 0;
		});
	}


	/// <summary>
	/// True only when both the recipe items and the gold for itemQuantity units are owned. The
	/// recipe check runs first.
	/// </summary>
	bool IsPossessItemRecipeItemsAndGold(
		string itemID, string itemKey, EquipmentData itemEquip,
		int itemQuantity,
		SynthesisType type)
	{
		if (!IsPossessItemRecipeItems(itemID, itemKey, itemEquip, itemQuantity, type)) {
			return false;
		}
		if (!IsPossessItemGold(itemID, itemKey, itemEquip, itemQuantity, type)) {
			return false;
		}
		return true;
	}


	bool IsPossessItemRecipeItems(
		string itemID, string itemKey, EquipmentData itemEquip,
		int itemQuantity,
		SynthesisType type)
	{
		InventoryData tInventory = InventoryData.Inventory;
		// The recipe is counted for one unit, and each need is multiplied by itemQuantity. A type
		// with no recipe gives an empty map, which passes.
		Dictionary<string, int> tRecipeMap = GetItemRecipeItems(
			itemID, itemKey, itemEquip, 1, type);
		foreach (var pair in tRecipeMap) {
			if (tInventory.GetPossessNum(pair.Key) < pair.Value * itemQuantity) {
				return false;
			}
		}
		return true;
	}


	/// <summary>
	/// The gold needed depends on the spot: the marked-up buy price at a goods shop, the fee from
	/// GetItemFee at an alchemist or blacksmith, and base price times quantity elsewhere. Example:
	/// price 200 at quantity 2 needs 480 at a shop with markup 1.2, 40 as a Strengthen fee at a
	/// blacksmith, and 400 elsewhere.
	/// </summary>
	bool IsPossessItemGold(
		string itemID, string itemKey, EquipmentData itemEquip,
		int itemQuantity,
		SynthesisType type = SynthesisType.Alchemy)
	{
		InventoryData tInventory = InventoryData.Inventory;
		int tGoldRequired;
		if (spotType_ == SpotType.GoodsShop) {
			tGoldRequired
				= GetItemBuyPrice(itemID, itemKey, itemEquip, itemQuantity);
		} else if (spotType_ == SpotType.Alchemist || spotType_ == SpotType.Blacksmith) {
			tGoldRequired
				= GetItemFee(itemID, itemKey, itemEquip, itemQuantity, type);
		} else {
			tGoldRequired
				= GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;
		}
		if (tInventory.Gold < tGoldRequired) {
			return false;
		}
		return true;
	}


	bool IsPossessItemBattleCoin(string itemKey)
	{
		var tGoldRequired = GetPossessItemBattleCoin(itemKey);
		if (InventoryData.Inventory.BattleCoin < tGoldRequired) {
			return false;
		}
		return true;
	}


	/// <summary>
	/// Price of the next exchange: the base price when no exchanges have been made, otherwise
	/// (price + coefficientA) times exchange count times coefficientB, rounded up. A result of 0
	/// falls back to the base price. Example: price 100, coefficientA 20, coefficientB 0.5 and two
	/// exchanges give ceil(120 × 2 × 0.5) = 120.
	/// </summary>
	int GetPossessItemBattleCoin(string itemKey)
	{
		var tItem = ShopSceneBattleCoin.ItemList[itemKey];
		var tExchangeCount = InventoryData.Inventory.GetBattleCoinExchangeCount(itemKey);
		var tPrice = tExchangeCount == 0 ? tItem.price :
			Mathf.CeilToInt((tItem.price + tItem.coefficientA) * InventoryData.Inventory.GetBattleCoinExchangeCount(itemKey) * tItem.coefficientB);
		if (tPrice == 0) {
			tPrice = tItem.price;
		}
		return tPrice;
	}


	/// <summary>
	/// Counts each ingredient ID in the recipe list, adding itemQuantity per occurrence, so
	/// repeated entries add up; a recipe of ore, ore, herb at quantity 1, for example, gives ore 2
	/// and herb 1. An equipment instance's recipe takes precedence over the catalogue's.
	/// Consumables have recipes only for Alchemy and Synthesis. Downgrade, Polish and other item
	/// types give an empty map.
	/// </summary>
	public Dictionary<string, int> GetItemRecipeItems(
		string itemID, string itemKey, EquipmentData itemEquip, int itemQuantity,
		SynthesisType type)
	{
		Dictionary<string, int> tRecipeMap = new Dictionary<string, int>();
		List<string> tRecipeList = null;
		if (itemEquip != null) {
			switch (type) {
			case SynthesisType.Alchemy:
			case SynthesisType.Synthesis:
				tRecipeList = itemEquip.Recipe;
				break;
			case SynthesisType.Strengthen:
				tRecipeList = itemEquip.LevelUpRecipe;
				break;
			}
		} else if (EquipmentItemData.IsValidID(itemID)) {
			EquipmentItemData tEquipItemData = DataLoader.GetData<EquipmentItemData>(itemID);
			if (tEquipItemData != null) {
				switch (type) {
				case SynthesisType.Alchemy:
				case SynthesisType.Synthesis:
					tRecipeList = tEquipItemData.Recipe;
					break;
				case SynthesisType.Strengthen:
					tRecipeList = tEquipItemData.LevelUpRecipe;
					break;
				}
			}
		} else if (ConsumableItemData.IsValidID(itemID)) {
			ConsumableItemData tConsumableItemData = DataLoader.GetData<ConsumableItemData>(itemID);
			if (tConsumableItemData != null) {
				switch (type) {
				case SynthesisType.Alchemy:
				case SynthesisType.Synthesis:
					tRecipeList = tConsumableItemData.Recipe;
					break;
				}
			}
		}
		if (tRecipeList != null) {
			int count = tRecipeList.Count;
			for (int i = 0; i < count; ++i) {
				string tKey = tRecipeList[i];
				if (tRecipeMap.ContainsKey(tKey)) {
					tRecipeMap[tKey] += itemQuantity;
				} else {
					tRecipeMap.Add(tKey, itemQuantity);
				}
			}
		}
		return tRecipeMap;
	}


	/// <summary>
	/// Base price times quantity, reduced to 10 percent for Strengthen or 50 percent for Downgrade,
	/// rounded up and never below 1. Example: price 35 gives a Strengthen fee of ceil(3.5) = 4, a
	/// Downgrade fee of ceil(17.5) = 18, and 35 for other types.
	/// </summary>
	public int GetItemFee(string itemID, string itemKey, EquipmentData itemEquip, int itemQuantity, SynthesisType type)
	{
		int tFee = GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;
		if (type == SynthesisType.Strengthen) {
			tFee = Mathf.CeilToInt(tFee * 0.1f);
		} else if (type == SynthesisType.Downgrade) {
			tFee = Mathf.CeilToInt(tFee * 0.5f);
		}
		if (tFee < 1) {
			tFee = 1;
		}
		return tFee;
	}


	/// <summary>
	/// Base price times quantity, scaled by markup_, rounded up and at least 1. For example, 3
	/// items at 40 with markup 1.25 cost 150.
	/// </summary>
	public int GetItemBuyPrice(string itemID, string itemKey, EquipmentData itemEquip, int itemQuantity)
	{
		int tPrice = GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;
		tPrice = Mathf.CeilToInt(tPrice * markup_);
		if (tPrice < 1) {
			tPrice = 1;
		}
		return tPrice;
	}


	/// <summary>
	/// Half of base price times quantity, rounded up and at least 1. An item priced 35 sells for
	/// 18, and an item priced 0 still sells for 1.
	/// </summary>
	public int GetItemSellPrice(string itemID, string itemKey, EquipmentData itemEquip, int itemQuantity)
	{
		int tPrice = GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;
		tPrice = Mathf.CeilToInt(tPrice * 0.5f);
		if (tPrice < 1) {
			tPrice = 1;
		}
		return tPrice;
	}


	/// <summary>
	/// Uses the equipment instance's price first, then the catalogue price for equipment,
	/// consumable or ingredient IDs. Anything else, accessories included, is 0.
	/// </summary>
	int GetItemPrice(string itemID, string itemKey, EquipmentData itemEquip)
	{
		int tGold = 0;
		if (itemEquip != null) {
			tGold = itemEquip.Price;
		} else if (EquipmentItemData.IsValidID(itemID)) {
			EquipmentItemData tEquipItemData = DataLoader.GetData<EquipmentItemData>(itemID);
			if (tEquipItemData != null) {
				tGold = tEquipItemData.Price;
			}
		} else if (ConsumableItemData.IsValidID(itemID)) {
			ConsumableItemData tConsumableItemData = DataLoader.GetData<ConsumableItemData>(itemID);
			if (tConsumableItemData != null) {
				tGold = tConsumableItemData.Price;
			}
		} else if (IngredientItemData.IsValidID(itemID)) {
			IngredientItemData tIngredientItemData = DataLoader.GetData<IngredientItemData>(itemID);
			if (tIngredientItemData != null) {
				tGold = tIngredientItemData.Price;
			}
		}
		return tGold;
	}


	/// <summary>
	/// Jobs whose level requirement is above 0. Null equipment gives an empty list, which callers
	/// read as no job being allowed.
	/// </summary>
	List<PlayerJob> GetItemRequiredJobs(EquipmentData itemEquip)
	{
		List<PlayerJob> tRequiredJobs = new List<PlayerJob>();
		if (itemEquip != null) {
			foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
				int tLevelReq = itemEquip.GetLevelReq(tEnumJob);
				if (tLevelReq > 0) {
					tRequiredJobs.Add(tEnumJob);
				}
			}
		}
		return tRequiredJobs;
	}


	/// <summary>
	/// Jobs with a requirement above 0 that the player's level in that job meets. With a
	/// requirement of 12, for example, level 12 qualifies and level 11 does not. Null equipment or
	/// a null player gives an empty list.
	/// </summary>
	List<PlayerJob> GetItemEquippableJobs(EquipmentData itemEquip, PlayerData player)
	{
		List<PlayerJob> tEquippableJobs = new List<PlayerJob>();
		if (itemEquip != null && player != null) {
			foreach (PlayerJob tEnumJob in Enum.GetValues(typeof(PlayerJob))) {
				int tLevelReq = itemEquip.GetLevelReq(tEnumJob);
				int tLevel = player.GetLevel(tEnumJob);
				if (tLevelReq > 0 && tLevel >= tLevelReq) {
					tEquippableJobs.Add(tEnumJob);
				}
			}
		}
		return tEquippableJobs;
	}


	/// <summary>
	/// Computes the per-frame layout. The lower end of the scroll range is the visible height minus
	/// the content height, where content is every header plus every row not hidden by a folded
	/// header. Example: with 588 units visible, 2 headers of 40 and 10 visible rows of 60 make 680,
	/// so y may go down to -92. When content is shorter, the limit is capped at 0 and the list
	/// cannot scroll.
	/// </summary>
	void SetupDispInfo()
	{
		Vector2 tNaviSize, tTabSize, tShopSize, tInventorySize;
		tNaviSize = HomeNaviBar.GetSuitableDispSize();
		tTabSize = HomeTab.GetSuitableDispSize();
		tShopSize = ShopBanner.GetSuitableDispSize();
		tInventorySize = InventoryBanner.GetSuitableDispSize();
		titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
		itemDispSize_ = ShopStockItem.GetSuitableDispSize();
		// The base y is 400 minus the navigation height, lowered further by each banner the flags
		// include. The scroll offset is applied at the end.
		itemDispBasePos_ = new Vector3(
			0,
			400f + -tNaviSize.y,
			-10.25f);
		if (isShop_) {
			itemDispBasePos_.y += -tShopSize.y;
			if (isInventory_) {
				itemDispBasePos_.y += -tInventorySize.y;
			}
		}
		Vector2 tResolution;
		float tResolutionRatio;
		tResolution = GameConst.GetResolution();
		tResolutionRatio = GameConst.GetResolutionRatio();
		float titleY = tResolution.y / tResolutionRatio - (tNaviSize.y + tTabSize.y);
		if (isShop_) {
			titleY -= tShopSize.y;
			if (isInventory_) {
				titleY -= tInventorySize.y;
			}
		}
		float tMaxDispRangeSizeY = 0f;
		tMaxDispRangeSizeY += titleDispSize_.y * titleElemNum_;
		if (titles_ != null && titleInfoes_ != null && itemInfoes_ != null) {
			int tVisibleItemCount = 0;
			for (int j = 0; j < itemElemNum_; ++j) {
				// Rows with no header index in range count as always visible.
				if (itemInfoes_[j].titleIndex >= 0 && itemInfoes_[j].titleIndex < titleElemNum_) {
					if (titles_[itemInfoes_[j].titleIndex] != null) {
						if (!titles_[itemInfoes_[j].titleIndex].IsFold()) {
							++tVisibleItemCount;
						}
					}
				} else {
					++tVisibleItemCount;
				}
			}
			tMaxDispRangeSizeY += itemDispSize_.y * tVisibleItemCount;
		} else {
			// Without the header widgets or lists, every row is counted as visible.
			tMaxDispRangeSizeY += itemDispSize_.y * itemElemNum_;
		}
		scrollLimitRect_ = Rect.MinMaxRect(0f, titleY - tMaxDispRangeSizeY, 0f, 0f);
		if (scrollLimitRect_.yMin > 0f) {
			scrollLimitRect_.yMin = 0f;
		}
		// The clamp also brings scrollPos_ back inside the new range when rows are removed or a
		// header folds.
		scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
		scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);
		itemDispBasePos_.x += -scrollPos_.x;
		itemDispBasePos_.y += -scrollPos_.y;
	}


	void SetupDisp()
	{
		if (dispObj_ == null) {
			return;
		}

		// The position is applied only while the list is shown.
		if (isDisp_) {
			dispObj_.SetupTransformPos(pos_, false);
		}
	}


	void SetupScrollBarDisp()
	{
		if (scrlBar_ == null) {
			return;
		}

		// Display and operate state are pushed to the bar every frame, before its layout, so a
		// hidden list also hides the bar.
		scrlBar_.SetDisp(isDisp_);
		scrlBar_.SetOperate(isOperate_);

		if (isDisp_) {
			Vector2 tResolution;
			Vector2 tNaviSize, tTabSize, tShopSize, tInventorySize;
			float tResolutionRatio, tScrlBarDispPosY1, tScrlBarDispPosY2;
			tNaviSize = HomeNaviBar.GetSuitableDispSize();
			tTabSize = HomeTab.GetSuitableDispSize();
			tShopSize = ShopBanner.GetSuitableDispSize();
			tInventorySize = InventoryBanner.GetSuitableDispSize();
			float tOffsetY = 0f;
			if (isShop_) {
				tOffsetY += tShopSize.y;
				if (isInventory_) {
					tOffsetY += tInventorySize.y;
				}
			}
			tResolution = GameConst.GetResolution();
			tResolutionRatio = GameConst.GetResolutionRatio();
			// The bar spans from the bottom edge, raised by the tab height, to the top edge,
			// lowered by the navigation and included banner heights. It also receives the scroll y
			// and yMin.
			tScrlBarDispPosY1 = tResolution.y * -0.5f / tResolutionRatio + tTabSize.y;
			tScrlBarDispPosY2 = tResolution.y * 0.5f / tResolutionRatio - (tNaviSize.y + tOffsetY);

			scrlBar_.SetDispParam(
				0f, tScrlBarDispPosY1, tScrlBarDispPosY2,
				-10.75f, scrollPos_.y, scrollLimitRect_.yMin);
		}
		scrlBar_.Update();
	}


	/// <summary>
	/// Positions the headers. Header j sits half a header height below the base, plus, for each
	/// earlier header, one header height and, unless that header is folded, itemNum row heights.
	/// Example: with header height 40, row height 60 and header 0 unfolded with 3 rows, header 1
	/// sits at -(20 + 40 + 180) = -240 from the base.
	/// </summary>
	void SetupTitleDisp()
	{
		if (titles_ == null) {
			return;
		}

		for (int j = 0; j < TITLE_NUM; ++j) {
			if (titles_[j] != null) {
				int tTitleIndex = j;
				bool tIsTitleDisp = tTitleIndex >= 0 && tTitleIndex < titleElemNum_;
				float tElemDispOffsetY = 0f;
				if (tIsTitleDisp) {
					tElemDispOffsetY = -(titleDispSize_.y * 0.5f);
					for (int i = 0; i < tTitleIndex && i < titleElemNum_; ++i) {
						tElemDispOffsetY += -titleDispSize_.y;
						if (!titles_[i].IsFold()) {
							tElemDispOffsetY += -(itemDispSize_.y * titleInfoes_[i].itemNum);
						}
					}
					// Headers whose extent lies wholly below -400 or wholly above 400 in y are
					// neither shown nor operable.
					if (itemDispBasePos_.y + tElemDispOffsetY + titleDispSize_.y * 0.5f < -400f ||
						itemDispBasePos_.y + tElemDispOffsetY + titleDispSize_.y * -0.5f > 400f)
					{
						tIsTitleDisp = false;
					}
				}

				// Headers beyond titleElemNum_ are hidden and cleared, but still positioned and
				// updated.
				titles_[j].SetDisp(isDisp_ && tIsTitleDisp);
				titles_[j].SetOperate(isOperate_ && tIsTitleDisp);
				if (tIsTitleDisp) {
					titles_[j].SetItemName(titleInfoes_[tTitleIndex].itemName);
					titles_[j].SetItemCategory(titleInfoes_[tTitleIndex].itemCateg);
					titles_[j].SetItemSubCategory(titleInfoes_[tTitleIndex].itemSubCateg);
					titles_[j].SetItemNum(titleInfoes_[tTitleIndex].itemDispNum);
					titles_[j].SetItemMax(titleInfoes_[tTitleIndex].itemMax);
				} else {
					titles_[j].SetItemName(string.Empty);
					titles_[j].SetItemCategory(string.Empty);
					titles_[j].SetItemSubCategory(string.Empty);
					titles_[j].SetItemNum(0);
					titles_[j].SetItemMax(0);
				}

				titles_[j].SetDispPos(itemDispBasePos_ + new Vector3(0f, tElemDispOffsetY, 0f));
				titles_[j].SetDispSize(titleDispSize_);
				titles_[j].SetDispRangeZ(-0.2f);

				titles_[j].Update();

				// A press toggles folding only on foldable headers, and plays a sound when it
				// does. The press is reset either way, so it does not repeat.
				if (titles_[j].IsButtonDecide()) {
					titles_[j].ResetButton();
					if (titles_[j].IsFoldable()) {
						titles_[j].SetFold(!titles_[j].IsFold());
						SoundManager.Play("KET01");
					}
				}
			}
		}
	}


	/// <summary>
	/// Places the rows. Widgets are mapped to visible rows, skipping rows under folded headers, so
	/// the pool only ever covers rows that take up space on screen.
	/// </summary>
	void SetupItemDisp()
	{
		if (items_ == null) {
			return;
		}

		// スクロール制御
		scrollNum_ = 0;
		{
			// 余白計算
			int tLastTitleIndex = -1;
			// Finds scrollNum_, the count of rows scrolled wholly past the top. Starting from the
			// scroll depth, each new header subtracts a header height and each row a row height,
			// while a whole row still fits. Example: depth 250, header 40, rows 60 go 250 → 210 →
			// 150 → 90 → 30, so scrollNum_ is 3.
			float tBaseOffsetY = -scrollPos_.y;

			// View Tableの範囲を求める
			while (scrollNum_ < itemElemNum_) {
				if (itemInfoes_[scrollNum_].titleIndex != tLastTitleIndex) {
					tBaseOffsetY += -titleDispSize_.y;
					tLastTitleIndex = itemInfoes_[scrollNum_].titleIndex;
				}
				if (tBaseOffsetY <= 0) {
					break;
				}

				if (tBaseOffsetY >= itemDispSize_.y) {
					// 今見ている部分がまだ上の方なので、次のチェックへ進む
					tBaseOffsetY += -itemDispSize_.y;
					scrollNum_++;
				} else {
					break;
				}
			}
		}

		// 現在位置、回転開始位置計算
		int tScrollCycle = 0;
		int tShiftElemIndex = 0;
		bool tIsUseShift = false;
		// Rotation: once 4 rows have scrolled past, widget j shows visible row j plus 20 per
		// completed cycle, plus 20 more for widgets up to the shift index; a result past the end
		// steps back by 20. Example: scrollNum_ 10 gives cycle 0 and shift 6, so widgets 0 to 6
		// show rows 20 to 26 and widgets 7 to 19 show rows 7 to 19, covering rows 7 to 26.
		if (scrollNum_ >= ITEM_ROTATE_WITHHOLD_NUM) {
			tScrollCycle = (scrollNum_ - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
			tShiftElemIndex = scrollNum_ - ITEM_ROTATE_WITHHOLD_NUM - ITEM_NUM * tScrollCycle;
			tIsUseShift = true;
		}

		for (int j = 0; j < ITEM_NUM; ++j) {
			if (items_[j] != null) {
				int tElemIndex = j;
				if (tIsUseShift) {
					tElemIndex =
						tElemIndex + ITEM_NUM * (tScrollCycle + (j <= tShiftElemIndex ? 1 : 0));
					if (tElemIndex >= itemElemNum_) {
						tElemIndex -= ITEM_NUM;
					}
				}
				int tItemInfoIndex = -1;
				if (tElemIndex >= 0 && tElemIndex < itemElemNum_) {
					// Converts the visible-row index into an itemInfoes_ index by counting only
					// rows whose header is not folded. When nothing matches, the widget shows
					// nothing.
					int tVisibleIndex = 0;
					for (int i = 0; i < itemElemNum_; ++i) {
						bool tIsVisible;
						if (itemInfoes_[i].titleIndex >= 0 && itemInfoes_[i].titleIndex < titleElemNum_) {
							tIsVisible = !titles_[itemInfoes_[i].titleIndex].IsFold();
						} else {
							tIsVisible = true;
						}
						if (tIsVisible) {
							if (tVisibleIndex == tElemIndex) {
								tItemInfoIndex = i;
								break;
							}
							++tVisibleIndex;
						}
					}
				}
				bool tIsItemDisp = (tItemInfoIndex >= 0 && tItemInfoIndex < itemElemNum_);
				bool tIsItemHidden = false;
				if (tIsItemDisp) {
					if (itemInfoes_[tItemInfoIndex].titleIndex >= 0 && itemInfoes_[tItemInfoIndex].titleIndex < titleElemNum_) {
						tIsItemHidden = titles_[itemInfoes_[tItemInfoIndex].titleIndex].IsFold();
					}
				}
				float tElemDispOffsetY = 0f;
				if (tIsItemDisp) {
					int tTitleNum;
					// Number of header heights above the row: 0 with no header, k+1 under header
					// k, and all headers when the index is past the last header.
					if (itemInfoes_[tItemInfoIndex].titleIndex < 0) {
						tTitleNum = 0;
					} else if (itemInfoes_[tItemInfoIndex].titleIndex >= 0 && itemInfoes_[tItemInfoIndex].titleIndex < titleElemNum_) {
						tTitleNum = 1 + itemInfoes_[tItemInfoIndex].titleIndex;
					} else {
						tTitleNum = titleElemNum_;
					}
					tElemDispOffsetY = -(itemDispSize_.y * 0.5f);
					// Example: with header 40 and row 60, a row under header 0 at visible index 2
					// sits at -(30 + 40 + 120) = -190 from the base.
					tElemDispOffsetY += -(titleDispSize_.y * tTitleNum + itemDispSize_.y * tElemIndex);
					// Rows lying wholly beyond -400 or 400 in y are hidden and disabled, using the
					// same test as for headers.
					if (itemDispBasePos_.y + tElemDispOffsetY + itemDispSize_.y * 0.5f < -400f ||
						itemDispBasePos_.y + tElemDispOffsetY + itemDispSize_.y * -0.5f > 400f)
					{
						tIsItemDisp = false;
					}
				}

				items_[j].SetDisp(isDisp_ && tIsItemDisp && !tIsItemHidden);
				items_[j].SetOperate(isOperate_ && tIsItemDisp && !tIsItemHidden);
				// The highlight comes from highlightItemIndex_. A row's own isHighlight can only
				// add a highlight, never clear one.
				items_[j].SetHighlight(tIsItemDisp && tItemInfoIndex == highlightItemIndex_);
				if (tIsItemDisp) {
					items_[j].SetGrayOut(itemInfoes_[tItemInfoIndex].isGrayOut);
					if (itemInfoes_[tItemInfoIndex].isHighlight) {
						items_[j].SetHighlight(itemInfoes_[tItemInfoIndex].isHighlight);
					}
					items_[j].SetItemID(itemInfoes_[tItemInfoIndex].itemID);
					items_[j].SetItemKey(itemInfoes_[tItemInfoIndex].itemKey);
					items_[j].SetItemNecessaryNum(itemInfoes_[tItemInfoIndex].itemNecessaryNum);
					items_[j].SetItemPossessNum(itemInfoes_[tItemInfoIndex].itemPossessNum);
					items_[j].SetItemQuantity(itemInfoes_[tItemInfoIndex].itemQuantity);
					items_[j].SetItemPrice(itemInfoes_[tItemInfoIndex].itemPrice);
					items_[j].SetItemMarkup(markup_);
					items_[j].SetIconItemID(itemInfoes_[tItemInfoIndex].iconItemID);
					items_[j].SetIconButtonUse(itemInfoes_[tItemInfoIndex].isIconButtonUse);
					items_[j].SetEquipmentData(itemInfoes_[tItemInfoIndex].equip);
					items_[j].SetEquipped(itemInfoes_[tItemInfoIndex].isEquipped);
					items_[j].SetEquipSlot(itemInfoes_[tItemInfoIndex].equipSlot);
					items_[j].SetJob(itemInfoes_[tItemInfoIndex].job);
					items_[j].SetSubIconUse(itemInfoes_[tItemInfoIndex].isSubIconUse);
					items_[j].SetSubIconItemID(itemInfoes_[tItemInfoIndex].subIconItemID);
					items_[j].SetButtonUse(itemInfoes_[tItemInfoIndex].isButtonUse);
					items_[j].SetButtonOperate(itemInfoes_[tItemInfoIndex].isButtonOperate);
					items_[j].SetButtonPosRatio(itemInfoes_[tItemInfoIndex].buttonPosRatio);
					items_[j].SetButtonSizeRatio(itemInfoes_[tItemInfoIndex].buttonSizeRatio);
					items_[j].SetButtonType(itemInfoes_[tItemInfoIndex].buttonType);
					items_[j].SetButtonText(itemInfoes_[tItemInfoIndex].buttonText);
					items_[j].SetCheckBoxUse(itemInfoes_[tItemInfoIndex].isCheckBoxUse);
					items_[j].SetCheckBoxChecked(itemInfoes_[tItemInfoIndex].isCheckBoxChecked);
					items_[j].SetAvailableCheck(itemInfoes_[tItemInfoIndex].isAvailableCheck);
					items_[j].SetPlayerData(itemInfoes_[tItemInfoIndex].playerData);
					// An itemIndex of -1 means the widget gets the row's position in itemInfoes_;
					// bundle-sell rows pass their entry index instead.
					items_[j].SetItemIndex(itemInfoes_[tItemInfoIndex].itemIndex == -1 ? tItemInfoIndex : itemInfoes_[tItemInfoIndex].itemIndex);
				} else {
					// An unused widget is cleared to neutral values, so nothing from its previous
					// row lingers.
					items_[j].SetGrayOut(false);
					items_[j].SetItemID(string.Empty);
					items_[j].SetItemKey(string.Empty);
					items_[j].SetItemNecessaryNum(0);
					items_[j].SetItemPossessNum(0);
					items_[j].SetItemQuantity(0);
					items_[j].SetItemPrice(0);
					items_[j].SetItemMarkup(1);
					items_[j].SetIconItemID(string.Empty);
					items_[j].SetIconButtonUse(false);
					items_[j].SetEquipmentData(null);
					items_[j].SetEquipped(false);
					items_[j].SetEquipSlot(PlayerEquipSlot.Body);
					items_[j].SetJob(PlayerJob.Warrior);
					items_[j].SetSubIconUse(false);
					items_[j].SetSubIconItemID(string.Empty);
					items_[j].SetButtonUse(false);
					items_[j].SetButtonOperate(false);
					items_[j].SetButtonPosRatio(Vector2.zero);
					items_[j].SetButtonSizeRatio(Vector2.zero);
					items_[j].SetButtonType(GameConst.CommonButtonType.Affirmative);
					items_[j].SetButtonText(string.Empty);
					items_[j].SetCheckBoxUse(false);
					items_[j].SetCheckBoxChecked(false);
					items_[j].SetAvailableCheck(false);
				}
				items_[j].SetDispPos(itemDispBasePos_ + new Vector3(0, tElemDispOffsetY, 0f));
				items_[j].SetDispSize(itemDispSize_);
				items_[j].SetDispRangeZ(-0.2f);

				items_[j].Update();

				// Presses are reset on the widget and recorded. If several widgets report presses
				// in one frame, the later widget's row index is the one kept. The three press
				// kinds are separate flags that share resultItemIndex_.
				if (items_[j].IsButtonDecide()) {
					items_[j].ResetButton();
					isDecide_ = true;
					resultItemIndex_ = tItemInfoIndex;
					resultItemLineIndex_ = j;
				}
				if (items_[j].IsIconButtonDecide()) {
					items_[j].ResetIconButton();
					// 決定とは別伝令
					isIconButtonDecide_ = true;
					resultItemIndex_ = tItemInfoIndex;
					resultItemLineIndex_ = j;
				}
				if (items_[j].IsAddButtonDecide()) {
					items_[j].ResetAddButton();
					// 決定とは別伝令
					isAddButtonDecide_ = true;
					resultItemIndex_ = tItemInfoIndex;
					resultItemLineIndex_ = j;
				}
			}
		}
	}


	/// <summary>
	/// Shows text only for an empty mailbox. The canvas is sized from the default display size with
	/// the side margins removed, in message units, and placed at the default display position
	/// regardless of isShop_ and isInventory_.
	/// </summary>
	void SetupMessageDisp()
	{
		UIMessageCtrl tMsgCtrl = msgCtrl_;
		if (tMsgCtrl == null) {
			return;
		}
		Vector2 tDispSize;
		tDispSize = GetSuitableDispSize();
		float scale;
		scale = tDispSize.y / MSG_RES_SIZE_Y;
		Vector3 tMsgDispPos, tMsgDispScale;
		tMsgDispPos = GetSuitableDispPos(false, false);
		tMsgDispScale = new Vector3(scale, scale, 1f);
		Vector2 tMsgResSize;
		// Example: a 640 by 588 display gives a scale of 0.766, a canvas width of 640 × 0.7 /
		// 0.766 ≈ 585, and a height of 768.
		tMsgResSize.x = tDispSize.x * (1f - MSG_DISP_MARGIN_RATIO_LX - MSG_DISP_MARGIN_RATIO_RX) / scale;
		tMsgResSize.y = tDispSize.y / scale;

		isMsgDisp_ = false;

		switch (mode_) {
		case Mode.Mailbox_MailSelect: {
			// 所持アイテムなし
			if (titleElemNum_ <= 0 && itemElemNum_ <= 0) {
				// The text is redrawn only when the mode or canvas size differs from the last
				// draw. The font is cleared first, so old text does not remain.
				if (mode_ != msgMode_ || tMsgResSize != msgCanvasSize_) {
					System.Text.StringBuilder tStrBldr = new System.Text.StringBuilder();
					Font tTextDrawer = tMsgCtrl.GetMessage().GetFont();
					tTextDrawer.ClearDraw();
					tStrBldr.Length = 0;
					tStrBldr.Append(TextMng.GetTextObj("MES_Mailbox_List_NoMail").GetDispText());
					if (tStrBldr.Length > 0) {
						string tStr = tStrBldr.ToString();
						Vector2 tSize = tTextDrawer.GetStringDrawSize(tStr);
						// The text is shortened to the canvas width, measured again, and drawn
						// centred by offsetting it by half its size.
						tStr = TimelineDataHelper.GetSizeReducedString(tStr, tSize.x, tMsgResSize.x);
						tSize = tTextDrawer.GetStringDrawSize(tStr);
						tTextDrawer.DrawString(tStr, tSize * -0.5f);
					}
					msgMode_ = mode_;
					msgCanvasSize_ = tMsgResSize;
				}
				isMsgDisp_ = true;
			}
		} break;
		}

		// Enabled and repositioned every frame, and shown only while both the list and the message
		// are visible.
		tMsgCtrl.SetEnable(true);
		tMsgCtrl.SetDisp(isDisp_ && isMsgDisp_);
		tMsgCtrl.SetPos(tMsgDispPos);
		tMsgCtrl.SetScale(tMsgDispScale);
	}


	void CreateTagParser()
	{
		parser_ = new TextTagParser();
		Debug.Assert(parser_ != null);
	}


	void DestroyTagParser()
	{
		if (parser_ != null) {
			parser_.PreDestroy();
			parser_ = null;
		}
	}


	/// <summary>
	/// Exposes the widget pool; resultItemLineIndex_ indexes into it.
	/// </summary>
	public ShopStockItem[] GetItems()
	{
		return items_;
	}


	public ShopStockItem GetItems(int index)
	{
		return items_[index];
	}


	public Vector2 GetItemDispSize()
	{
		return itemDispSize_;
	}


	public int GetBattlePoint(int index, BattleLeagueData.BPKind kind)
	{
		return itemInfoes_[index].battlePoint[(int)kind];
	}


	/// 一覧情報
	struct ItemInfo {
		/// <summary>
		/// Once set for a row, it is never cleared by SetupItemInfo. Widgets receive it through
		/// SetGrayOut.
		/// </summary>
		public bool isGrayOut;
		public bool isHighlight;
		public string itemID;	/// < 外部参照・書込可
		public string itemKey;	/// < 外部参照・書込可
		public int itemNecessaryNum;
		public int itemPossessNum;
		public int itemQuantity;	/// < 外部参照・書込可
		public int itemPrice;	/// < 外部参照・書込可
		public string iconItemID;	/// < 外部参照・書込可
		public bool isIconButtonUse;	/// < 外部参照・書込可
		public EquipmentData equip;		/// < 外部参照・書込可
		public bool isEquipped;
		public PlayerEquipSlot equipSlot;	/// < 外部参照・書込可
		public PlayerJob job;	/// < 外部参照・書込可
		public bool isSubIconUse;	/// < 外部参照・書込可
		public string subIconItemID;	/// < 外部参照・書込可
		public bool isButtonUse;	/// < 外部参照・書込可
		public bool isButtonOperate;	/// < 外部参照・書込可
		public Vector2 buttonPosRatio;	/// < 外部参照・書込可
		public Vector2 buttonSizeRatio;	/// < 外部参照・書込可
		public GameConst.CommonButtonType buttonType;	/// < 外部参照・書込可
		public string buttonText;	/// < 外部参照・書込可
		public bool isCheckBoxUse;
		public bool isCheckBoxChecked;
		public bool isAvailableCheck;
		/// <summary>
		/// -1 means no header, and the row is always visible. A value from 0 to titleElemNum_-1
		/// ties the row to that header and hides it when the header folds. A larger value sorts
		/// after every header's rows and places the row below all headers.
		/// </summary>
		public int titleIndex;
		/// <summary>
		/// -1 makes SetupItemDisp pass the row's position to the widget; any other value is passed
		/// as it is.
		/// </summary>
		public int itemIndex;
		public PlayerData playerData;
		public int[] battlePoint;
		/// <summary>
		/// Sort category, compared before everything except titleIndex: 1 to 3 for equipment kinds,
		/// 4 consumable, 5 ingredient, 6 accessory, 98 empty bazaar slot, 99 add-slot button, and 0
		/// when unset.
		/// </summary>
		public int category;
		public int equipLevel;
		/// <summary>
		/// Packed per-job requirement bytes, built as in the bundle-sell case and compared by
		/// subtraction in SetupItemOrder.
		/// </summary>
		public int equipLevelHash;
		public int rarity;
		public int price;
		public bool isTwoHanded;
		public Essence essence;

		/// <summary>
		/// Sets the defaults that rows rely on: titleIndex and itemIndex at -1, the icon button on,
		/// the main button operable, and a three-element battlePoint array. Calling new ItemInfo()
		/// with no argument bypasses this constructor and leaves every field zero, null or false.
		/// </summary>
		public ItemInfo(string _itemID)
		{
			isGrayOut = false;
			isHighlight = false;
			itemID = _itemID;
			itemKey = string.Empty;
			itemNecessaryNum = 0;
			itemPossessNum = 0;
			itemQuantity = 0;
			itemPrice = 0;
			iconItemID = string.Empty;
			isIconButtonUse = true;		// デフォルトでアイコンボタン使用
			equip = null;
			isEquipped = false;
			equipSlot = PlayerEquipSlot.Body;
			job = PlayerJob.Warrior;
			isSubIconUse = false;
			subIconItemID = string.Empty;
			isButtonUse = false;
			isButtonOperate = true;
			buttonPosRatio = Vector2.zero;
			buttonSizeRatio = Vector2.zero;
			buttonType = GameConst.CommonButtonType.Affirmative;
			buttonText = string.Empty;
			isCheckBoxUse = false;
			isCheckBoxChecked = false;
			isAvailableCheck = false;
			titleIndex = -1;
			itemIndex = -1;
			playerData = null;
			battlePoint = new int[3];
			category = 0;
			equipLevel = 0;
			equipLevelHash = 0;
			rarity = 0;
			price = 0;
			isTwoHanded = false;
			essence = Essence.None;
		}
	}
	/// 見出し情報
	struct TitleInfo {
		/// <summary>
		/// Category and subcategory texts shown on the header, filled by the AddItemAndTitleInfo
		/// variants. itemName is set only for the battle league list.
		/// </summary>
		public string itemCateg;
		public string itemSubCateg;
		public string itemName;
		/// <summary>
		/// itemNum sizes the header's block in the layout, and itemDispNum is the count shown on
		/// the header. itemMax, set only for the battle league list, is passed to the widget as its
		/// maximum.
		/// </summary>
		public int itemNum;
		public int itemDispNum;
		public int itemMax;
	}
}
}
