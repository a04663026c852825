/*
 * Drives the bazaar (player exchange) screen of a shop as a step machine. Buyers browse listings,
 * sort and filter them, search again, and buy. Sellers manage their own listings: offer an item
 * with a quantity, price and comment, withdraw it, claim it back, or buy extra offer slots.
 * ProcMain runs once per update and branches on step_ and subStep_. SetupStep prepares the widgets
 * for a step and then switches to it. DoHomeNaviBarButtonCommand handles the back, sort, filter
 * and search buttons and writes the chosen settings into BazaarData's global sort and filter
 * settings. Network callbacks move subStep_ forward while "waiting" sub-steps do nothing. The
 * selectItem* fields hold the row picked from stockList_ until the confirm and execute steps read
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pelrania {
/// <summary>
/// Extends ShopSceneBase with the bazaar steps. It relies on the base class for step_, subStep_,
/// the shared widgets (stockList_, menu_, dlgWin_, offerProp_, bidRange_, subMenu_, keyboard_) and
/// the selected-item fields.
/// </summary>
public class ShopSceneBazaar : ShopSceneBase {
	/// <summary>
	/// Records which exchange flow the scene is in. The execute step uses it to pick the network
	/// request, StartItemBidOfferConfirmDialog uses it to pick the dialog text, and
	/// SetupBidOfferItemLog uses it to pick the timeline event type.
	/// </summary>
	private enum BazaarActionType {
		Bid,
		Offer,
		Repurchase,
		Num,
	};

	private BazaarActionType		selectBazaarActionType_;
	/// <summary>
	/// Scene-local copy of the global sort key. It is read from BazaarData at the end of the bid
	/// preparation and written back only when the player leaves the sort screen with the return
	/// button.
	/// </summary>
	private BazaarSortKeyType		selectBazaarSortKeyType_;
	/// <summary>
	/// Filter key picked on the filter list. It shares the sort-key enum and decides which range is
	/// loaded in SetupStep and saved by the return button.
	/// </summary>
	private BazaarSortKeyType		selectBazaarFilterKeyType_;
	private BazaarSortOrderType		selectBazaarSortOrderType_;
	/// <summary>
	/// Job chosen in the second-level equipment-level sort or filter. It is passed to the stock
	/// list as a string and used as the key for the equip-level filter range.
	/// </summary>
	private PlayerJob               selectBazaarSortJob_;
	/// <summary>
	/// Set by the FILTER button and cleared when returning from the filter top menu or after a
	/// purchase. It decides which IsBazaarBidSelect* query is true and whether the return button on
	/// the bid list goes to the top menu or back to the filter.
	/// </summary>
	private bool					isBazaarFiltered_;
	/// <summary>
	/// Resistance slot (0 to 3) chosen on the resistance filter list. The skill-element screen
	/// reads it to show and replace that slot.
	/// </summary>
	private int						selectItemIndex_;
	/// <summary>
	/// Scroll position of the first-level list (sort or filter keys), restored when returning from
	/// the screen one level deeper.
	/// </summary>
	private Vector2					listScrollPos_;
	/// <summary>
	/// Scroll position of the second-level list (job for equip level, resistance slot), restored
	/// when returning from the range or element screen.
	/// </summary>
	private Vector2					listScrollPos2_;

	public	ShopSceneBazaar()
	{

	}

	/// <summary>
	/// Clears the filter flag and both stored scroll positions before the base initialisation, so
	/// that each visit starts unfiltered at the top of the lists.
	/// </summary>
	public override void Init()
	{
		isBazaarFiltered_ = false;
		listScrollPos_ = Vector2.zero;
		listScrollPos2_ = Vector2.zero;
		
		base.Init();
	}

	/// <summary>
	/// The bid list counts as unfiltered or filtered viewing depending only on isBazaarFiltered_.
	/// Exactly one of these two queries is true while the step is Bazaar_ItemBidSelect.
	/// </summary>
	public	override bool	IsBazaarBidSelectViewing()
	{
		return (step_ == Step.Bazaar_ItemBidSelect) && (!isBazaarFiltered_);
	}

	public	override bool	IsBazaarBidSelectFilteredViewing()
	{
		return (step_ == Step.Bazaar_ItemBidSelect) && (isBazaarFiltered_);
	}

	public	override bool	IsBazaarBidSortOrderViewing()
	{
		return (step_ == Step.Bazaar_ItemBidSortOrder);
	}

	public	override bool	IsBazaarBidFilterViewing()
	{
		return (step_ == Step.Bazaar_ItemBidFilter);
	}

	/// <summary>
	/// Runs once per update. It handles the current step's input or network progress and then
	/// always calls base.ProcMain. Sub-steps 1, 2 or 41 marked as waiting do nothing until a
	/// request callback changes the sub-step.
	/// </summary>
	protected override void ProcMain()
	{
		switch (step_) {
		case Step.TopMenu:		// 最初のメニュー表示
			{
				// Checks the first five menu buttons. At a Bazaar spot only button 0 (auction) and
				// button 1 (offer) start a flow; the others reset the buttons and play the sound
				// but do nothing else.
				for (int i = 0; i < 5; ++i) {
					if (menu_.IsButtonDecide((ShopMenu.BTN_ID)i)) {
						// SE
						menu_.ResetAllButton();
						SoundManager.Play("KET02");

						switch (spotType_) {
						case SpotType.Bazaar:
							{
								if (i == 0) {
									// オークション
									selectBazaarActionType_ = BazaarActionType.Bid;

									// Bazaarのグローバルのソート設定をリセットしておく（リセットしないと日時ソートModeにしなかったときにリセットされない）
									BazaarData.Bazaar.SortSetting.ResetAll();

									// Bidding starts by downloading the listings, so the list is
									// never shown before BidPrepare has run.
									SetupStep(Step.Bazaar_ItemBidPrepare);
								} else if (i == 1) {
									// 出品
									selectBazaarActionType_ = BazaarActionType.Offer;
									SetupStep(Step.Bazaar_ItemOfferPrepare);
								}
							}
							break;
						}
					}
				}
			}
			break;
		// Fetches the town's listings as four requests in a row, one per category. After that, or
		// at once when there is no valid player ID, it copies the global sort settings into the
		// scene and opens the list.
		case Step.Bazaar_ItemBidPrepare:
			{
				switch (subStep_) {
				case 0:
					{
						// procCount_ counts the finished category requests and starts at zero. The
						// net dialog stays open across all four requests and is closed in sub-step
						// 1 once the count reaches four.
						if (GameSave.IsPlayerIDValid()) {
							procCount_ = 0;
							NetServiceLocator.GetService().StartNetDialog();

							ChangeSubStep(1);
						} else {
							ChangeSubStep(10);
						}
					}
					break;
				case 1:
					{
						// procCount_ runs from 0 to 3 for the four categories. The fifth pass,
						// when it reaches 4, ends the loop.
						if (procCount_ >= 4) {
							NetServiceLocator.GetService().EndNetDialog();

							ChangeSubStep(10);
						} else {
							TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
							// The category string follows procCount_. For example, procCount_ 2
							// sends "Ingredient", and 3 or higher sends "accessory". The other
							// filter arguments are null, so the whole category is fetched.
							NetRequest request = NetRequestFactory.BuildSearchExchangeRequest(GameSave.PlayerID,
																							procCount_ == 0 ? "Equipment" : procCount_ == 1 ? "Consumable" : procCount_ == 2 ? "Ingredient" : "accessory", 
																							townInfo.townID, null, null, null, null, null, null);

							request.Callback += delegate(IDictionary<string, object> response) {
								if (response.ContainsKey("results") && response["results"] != null) {
									IDictionary<string, object>	results = response["results"] as IDictionary<string, object>;
									// The second argument is false only for the first category and
									// true for the three later ones. So the first result set is
									// stored differently from the ones that follow it.
									BazaarData.SetupOfferingItems(results, procCount_ > 0);
								}
								// Whether or not results arrived, the callback moves to sub-step
								// 3, which counts the category and sends the next request. An
								// empty reply does not stop the loop.
								ChangeSubStep(3);
							};
							NetServiceLocator.GetService().SendRequest(request);

							// Sub-step 2 waits. Only the callback moves on, to sub-step 3.
							ChangeSubStep(2);
						}
					}
					break;
				case 2:
					{
						// 待機中
					}
					break;
				case 3:
					{
						++procCount_;

						ChangeSubStep(1);
					}
					break;
				case 10:
					{
						// Bazaar側の現在グローバルのソート設定をSceneのローカル変数に取る
						selectBazaarSortKeyType_ = BazaarData.Bazaar.SortSetting.SortKeyType;
						selectBazaarSortJob_ = BazaarData.Bazaar.SortSetting.SortJob;
						selectBazaarSortOrderType_ = BazaarData.Bazaar.SortSetting.SortOrderType;

						scrollInfo_.Clear();

						// A Repurchase action is sent to the offer list and turned into Offer.
						// Every other action opens the bid list.
						if (selectBazaarActionType_ != BazaarActionType.Repurchase) {
							SetupStep(Step.Bazaar_ItemBidSelect);
						} else {
							SetupStep(Step.Bazaar_ItemOfferList);
							selectBazaarActionType_ = BazaarActionType.Offer;
						}
					}
					break;
				}
			}
			break;
		case Step.Bazaar_ItemBidSelect:		// 商品一覧＆詳細表示
			{
				// Picking a listing first checks inventory space, then gold, and only then opens
				// the buy confirmation.
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();

					// SE
					SoundManager.Play("KET01");

					// オーバーアイテムチェック
					bool	over = IsOverInventoryItem();

					// When the inventory is full or the gold is short, the side step is opened
					// with prevStep_ set, so that it can return to this list.
					if (over) {		// アイテム装備欄溢れ
						prevStep_ = step_;
						SetupStep(Step.Common_AddInventorySlot);
					} else if (InventoryData.Inventory.Gold < stockList_.GetResultItemPrice()) {	// G不足
						prevStep_ = step_;
						SetupStep(Step.Common_GoldBuy);
					} else {			// 詳細表示
						selectItemID_ = stockList_.GetResultItemID();
						selectItemKey_ = stockList_.GetResultItemKey();
						selectItemEquip_ = stockList_.GetResultItemEquipmentData();
						selectItemQuantity_ = stockList_.GetResultItemQuantity();
						// The scroll position is saved so that cancelling the confirmation (or
						// pressing return) restores the list where it was.
						selectScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();

						SetupStep(Step.Bazaar_ItemBidConfirm);
					}
				} else if (stockList_.IsIconButtonDecide()) {
					stockList_.ResetIconButtonDecide();

					// The icon button opens the item detail view without going through the
					// purchase checks.
					SetupAndChangeStepToItemDetail(string.Empty, false, true);
				}
			}
			break;
		case Step.Bazaar_ItemBidSortOrder:	// ソート
			{
				if (stockList_.IsDecide()) {
					// SE
					SoundManager.Play("KET01");

					string	itemID = stockList_.GetResultItemID();

					// The row's item ID is the name of a BazaarSortKeyType member. Enum.Parse
					// throws an ArgumentException if the string does not match a member.
					selectBazaarSortKeyType_ = (BazaarSortKeyType)(System.Enum.Parse(typeof(BazaarSortKeyType), itemID));
					
					// Sorting by equipment level needs a second choice (the job), so it opens a
					// sub-list. Any other key just rebuilds this list so that the new key is shown
					// as selected.
					if (selectBazaarSortKeyType_ == BazaarSortKeyType.EquipLevel) {
						listScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();

						SetupStep(Step.Bazaar_ItemBidSortOrder_EquipLevel);
					} else {
						stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder, townType_, spotType_, selectBazaarSortKeyType_.ToString(), null, null, null, null, null, 1, 0, 0);
					}
				}
			}
			break;
		case Step.Bazaar_ItemBidSortOrder_EquipLevel:	// 二段階目ソート
			{
				if (stockList_.IsDecide()) {
					// SE
					SoundManager.Play("KET01");

					string itemID = stockList_.GetResultItemID();
          
          		    // The row ID here is a PlayerJob member name. The list is rebuilt to mark the
          		    // chosen job. The job reaches the global sort setting only when the player
          		    // returns from this screen.
          		    selectBazaarSortJob_ = (PlayerJob)(System.Enum.Parse(typeof(PlayerJob), itemID));

           		    stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder_EquipLevel, townType_, spotType_, selectBazaarSortJob_.ToString(), null, null, null, null, null, 1, 0, 0);
				}
			}
			break;
		case Step.Bazaar_ItemBidFilter_TopMenu:	// フィルター
			{
				// Each of the five filter category buttons stores its item ID in selectItemID_.
				// That ID chooses the filter list contents and later the search category.
				for (int i = 0; i < 5; ++i) {
					if (menu_.IsButtonDecide((ShopMenu.BTN_ID)i)) {
						// SE
						menu_.ResetAllButton();
						SoundManager.Play("KET02");

						selectItemID_ = menu_.GetButtonItemID((ShopMenu.BTN_ID)i);

						// Choosing a category clears every stored filter, so filters from another
						// category are never sent with the new search.
						BazaarData.Bazaar.FilterSetting.ResetAll();

						scrollInfo_.Clear();

						SetupStep(Step.Bazaar_ItemBidFilter);
					}
				}
			}
			break;
		case Step.Bazaar_ItemBidFilter:
			{
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();

					// SE
					SoundManager.Play("KET01");

					string	itemID = stockList_.GetResultItemID();

					// The filter rows reuse the sort-key enum, and the chosen key decides which
					// detail screen opens next.
					selectBazaarFilterKeyType_ = (BazaarSortKeyType)(System.Enum.Parse(typeof(BazaarSortKeyType), itemID));

					// Numeric keys share one min/max range screen. The other keys each have their
					// own picker. Every branch saves the scroll position into listScrollPos_ so
					// that the return button can restore it.
					switch (selectBazaarFilterKeyType_) {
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
						listScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidFilter_Range);
						break;
					case BazaarSortKeyType.EquipItemType:
						listScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();

						SetupStep(Step.Bazaar_ItemBidFilter_EquipItemType);
						break;
					case BazaarSortKeyType.Essence:
						listScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();

						SetupStep(Step.Bazaar_ItemBidFilter_Essence);
						break;
					case BazaarSortKeyType.Skill:
						listScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidFilter_Skill);
						break;
					case BazaarSortKeyType.EquipLevel:
						listScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();

						SetupStep(Step.Bazaar_ItemBidFilter_EquipLevel);
						break;
					case BazaarSortKeyType.Resist:
						listScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidFilter_Resist);
						break;
					}
				}
			}
			break;
		// The range editor is shared by the numeric filters and by the per-job equipment-level
		// range. Only the return button saves the values, through a different setter for each
		// step.
		case Step.Bazaar_ItemBidFilter_Range:
		case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
			{
				// キーボード更新
				if (keyboard_ != null) {
					// Shows the typed text followed by the IME composition text, greyed out with a
					// rich-text colour tag.
					bidRange_.inputtingText = keyboard_.text + "<color=DimGray>" + keyboard_.ime + "</color>";

					// A touch anywhere also closes the keyboard. Unless the input was cancelled,
					// it is treated the same as pressing done.
					if (keyboard_.done || solritor.Pad.IsTouchOn()) {
						if (!keyboard_.wasCanceled) {
							// SE
							SoundManager.Play("KET02");

							switch ((ShopBidRange.BTN_ID)selectPropertyIndex_) {
							case ShopBidRange.BTN_ID.FORM_MAXIMUM:
								{
									// Empty or unparsable input leaves the maximum at
									// int.MaxValue, which stands for no upper bound. For example,
									// clearing the field removes the limit.
									int		newRange = int.MaxValue;

									if (!string.IsNullOrEmpty(keyboard_.text)) {
										int		parseInt;

										if (int.TryParse(solritor.Util.StrConvNarrowNum(keyboard_.text), out parseInt)) {
											newRange = parseInt;
										}
									}
									
									bidRange_.SetMaximum(newRange);
								}
								break;
							case ShopBidRange.BTN_ID.FORM_MINIMUM:
								{
									// Empty or unparsable input leaves the minimum at
									// int.MinValue, which stands for no lower bound.
									int		newRange = int.MinValue;

									if (!string.IsNullOrEmpty(keyboard_.text)) {
										int		parseInt;

										if (int.TryParse(solritor.Util.StrConvNarrowNum(keyboard_.text), out parseInt)) {
											newRange = parseInt;
										}
									}
									
									bidRange_.SetMinimum(newRange);
								}
								break;
							}
						} else {
							// SE
							SoundManager.Play("CANCEL01");
						}

						// Input state is cleared on both accept and cancel, and the keyboard is
						// disposed so that a new field can open one.
						bidRange_.inputtingIndex = -1;
						bidRange_.inputtingText = string.Empty;

						keyboard_.Terminate();
						keyboard_ = null;
					}
				}

				// Buttons 0 and 1 are the two range fields. The loop stops at the first pressed
				// button.
				for (int i = 0; i < 2; ++i) {
					if (bidRange_.IsButtonDecide((ShopBidRange.BTN_ID)i)) {
						// ボタンリセット
						bidRange_.ResetAllButton();

						// SE
						SoundManager.Play("KET02");

						// キーボード開始
						if (keyboard_ == null) {
							string				text = null;
							TouchScreenKeyboardType inputType = TouchScreenKeyboardType.Default;

							switch ((ShopBidRange.BTN_ID)i) {
							case ShopBidRange.BTN_ID.FORM_MAXIMUM:
								// The no-limit value int.MaxValue opens the keyboard with an empty
								// field instead of the raw number. The same applies to
								// int.MinValue for the minimum.
								text = bidRange_.GetMaximum() >= int.MaxValue ? string.Empty : bidRange_.GetMaximum().ToString();
								inputType = TouchScreenKeyboardType.NumberPad;
								break;
							case ShopBidRange.BTN_ID.FORM_MINIMUM:
								text = bidRange_.GetMinimum() <= int.MinValue ? string.Empty : bidRange_.GetMinimum().ToString();
								inputType = TouchScreenKeyboardType.NumberPad;
								break;
							}

							if (text == null) {
								text = string.Empty;
							}

							keyboard_ = new UIKeyboard(text, inputType, true);

							bidRange_.inputtingIndex = i;
							bidRange_.inputtingText = text;
						}

						// Remembers which field the open keyboard belongs to. The done handler
						// above uses it to choose SetMaximum or SetMinimum.
						selectPropertyIndex_ = i;

						break;
					}
				}
			}
			break;
		case Step.Bazaar_ItemBidFilter_EquipItemType:	// 装備品選択
		case Step.Bazaar_ItemBidFilter_Essence:	    // うらないぼう選択
		case Step.Bazaar_ItemBidFilter_Skill:	    // スキル選択
			{
				// On these multi-select screens, tapping a row only toggles its checkbox. The
				// checked IDs are read and stored when the return button is pressed.
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();

					// SE
					SoundManager.Play("KET01");
					
					stockList_.SetResultItemCheckBoxChecked(!stockList_.IsResultItemCheckBoxChecked());
				}
			}
			break;
		case Step.Bazaar_ItemBidFilter_EquipLevel:	// 二段階目フィルター
			{
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();

					// SE
					SoundManager.Play("KET01");

					string itemID = stockList_.GetResultItemID();
          		    // Parses the chosen row ID as a PlayerJob, then opens the range editor for
          		    // that job's equipment levels.
          		    selectBazaarSortJob_ = (PlayerJob)(System.Enum.Parse(typeof(PlayerJob), itemID));

					listScrollPos2_ = scrollInfo_.GetScrollPos();

					scrollInfo_.Clear();
						
					SetupStep(Step.Bazaar_ItemBidFilter_EquipLevel_Range);
				}
			}
			break;
		case Step.Bazaar_ItemBidFilter_Resist:	// レジスタンス強化属性リセット＆追加選択
			{
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();

					// SE
					SoundManager.Play("KET01");

					// Stores the resistance slot that was tapped. The element screen reads it to
					// show and replace that slot's value.
					selectItemIndex_ = stockList_.GetResultItemIndex();

					listScrollPos2_ = scrollInfo_.GetScrollPos();

					scrollInfo_.Clear();

					SetupStep(Step.Bazaar_ItemBidFilter_Resist_SkillElement);
				}
			}
			break;
		case Step.Bazaar_ItemBidFilter_Resist_SkillElement:	// スキル属性
			{
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();

					// SE
					SoundManager.Play("KET01");

					// A null or empty row ID clears the slot, because the slot is then set to an
					// empty string.
					string		itemID = stockList_.GetResultItemID();
					string		itemIDT = string.Empty;

					if (!string.IsNullOrEmpty(itemID)) {
						itemIDT = itemID;
					}

					// リストに反映し直し
					int			maxNum = 4;
					List<string> skillElementStrs = new List<string>();

					skillElementStrs.AddRange(BazaarData.Bazaar.FilterSetting.ResistanceStrings);

					for (int i = skillElementStrs.Count; i < maxNum; ++i) {
						skillElementStrs.Add(string.Empty);
					}
				
					if ((selectItemIndex_ >= 0) && (selectItemIndex_ < maxNum)) {
						skillElementStrs[selectItemIndex_] = itemIDT;
					}

					BazaarData.Bazaar.FilterSetting.SetResistanceStrings(skillElementStrs);

					// Only non-empty slots are parsed into SkillElement values, so the resistance
					// list sent to the server has no gaps. Each string must name a SkillElement
					// member.
					List<SkillElement>	skillElements = new List<SkillElement>();

					foreach (string str in skillElementStrs) {
						if (!string.IsNullOrEmpty(str)) {
							skillElements.Add((SkillElement)(System.Enum.Parse(typeof(SkillElement), str)));
						}
					}

					BazaarData.Bazaar.FilterSetting.SetResistances(skillElements);

					// 表示はフィルタした値をそのままセットする
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist_SkillElement, townType_, spotType_, itemIDT, null, null, null, null, null, 1, 0, 0);
				}
			}
			break;
		case Step.Bazaar_ItemBidSearch:	// オークション再検索
			{
				switch (subStep_) {
				case 0:
					{
						if (GameSave.IsPlayerIDValid()) {
							BazaarFilterSetting		filter = BazaarData.Bazaar.FilterSetting;

							List<EquipmentItemType>	itemTypeArray = null;
							string itemTypeStr;

							// Any category other than Consumable or Ingredient is searched as
							// Equipment, including the default case. Weapon, Shield and Armor
							// first select their own equipment-type list, and that list is
							// replaced by the filter's equipment types when any are set.
							switch (selectItemID_) {
							case "Weapon":
							case "Shield":
							case "Armor":
							default:
								itemTypeStr = "Equipment";
								if (selectItemID_ == "Weapon") {
									itemTypeArray = EquipmentItemData.GetWeaponTypeList();
								} else if (selectItemID_ == "Shield") {
									itemTypeArray = EquipmentItemData.GetShieldTypeList();
								} else if (selectItemID_ == "Armor") {
									itemTypeArray = EquipmentItemData.GetArmorTypeList();
								}
								if (filter.IsEquipItemTypesExist()) {
									itemTypeArray = filter.EquipItemTypes;
								}
								break;
							case "Consumable":
								itemTypeStr = "Consumable";
								break;
							case "Ingredient":
								itemTypeStr = "Ingredient";
								break;
							}

							TownDataHelper.TownInfo	townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
							List<string>			skillArray = filter.IsSkillsExist() ? filter.Skills : null;

							// Each filter part is sent only when it has entries; otherwise null is
							// sent for it. With no filters set, this asks for the whole category
							// in the town.
							NetRequest request = NetRequestFactory.BuildSearchExchangeRequest(GameSave.PlayerID, itemTypeStr, townInfo.townID, itemTypeArray,
								filter.IsEssencesExist() ? filter.Essences : null,
								filter.IsParametersExist() ? filter.Parameters : null,
								skillArray,
								filter.IsResistancesExist() ? filter.Resistances : null,
								filter.IsEquipLevelsExist() ? filter.EquipLevels : null);

							request.Block = true;
							request.Callback += delegate(IDictionary<string, object> response) {
								if (response.ContainsKey("results") && response["results"] != null) {
									IDictionary<string, object>	results = response["results"] as IDictionary<string, object>;
									// The search result is stored with the flag false, like the
									// first category of the initial download.
									BazaarData.SetupOfferingItems(results, false);
								}
								ChangeSubStep(10);
							};
							NetServiceLocator.GetService().SendRequest(request);

							ChangeSubStep(1);
						} else {
							// Without a valid player ID no search is sent, and the list opens with
							// the data it already has.
							ChangeSubStep(10);
						}
					}
					break;
				case 1:
					{
						// 待機中
					}
					break;
				case 10:
					{
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidSelect);
					}
					break;
				}
			}
			break;
		case Step.Bazaar_ItemBidConfirm: // 購入する／しないダイアログ
		{
			// Only a Yes/No dialog answered with Decide buys the item. An OK-type notice, such as
			// gold shortage, or a No answer returns to the list at the saved scroll position.
			if (dlgWin_.IsDialogEnd()) {
				if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo &&
					dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
					// 使用する
					SetupStep(Step.Bazaar_ItemBidExecute);
				} else {
					scrollInfo_.Clear();
					scrollInfo_.SetScrollPos(selectScrollPos_);

					SetupStep(Step.Bazaar_ItemBidSelect);
				}
			} else if (stockList_.IsIconButtonDecide()) {
				stockList_.ResetIconButtonDecide();

				dlgWin_.CancelDialog();

				SetupAndChangeStepToItemDetail(string.Empty, false, true);
			}
		}
			break;
		case Step.Bazaar_ItemRepurchaseConfirm: // 取り下げる／しないダイアログ
		{
			if (dlgWin_.IsDialogEnd()) {
				if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo &&
					dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
					// 使用する
					SetupStep(Step.Bazaar_ItemRepurchaseExecute);
				} else {
					scrollInfo_.Clear();
					scrollInfo_.SetScrollPos(selectScrollPos_);

					SetupStep(Step.Bazaar_ItemOfferList);
				}
			} else if (stockList_.IsIconButtonDecide()) {
				stockList_.ResetIconButtonDecide();

				dlgWin_.CancelDialog();

				SetupAndChangeStepToItemDetail(string.Empty, false, true);
			}
		}
			break;
		// Loads the player's own listings for this town and the current fee rate, then opens the
		// offer list. This also runs when there is no valid player ID.
		case Step.Bazaar_ItemOfferPrepare:
			{
				switch (subStep_) {
				case 0:
					{
						if (GameSave.IsPlayerIDValid()) {
							TownDataHelper.TownInfo	townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
							NetRequest				request = NetRequestFactory.BuildGetExchangeItemsRequest(GameSave.PlayerID, townInfo.townID);

							request.Block = true;
							request.Callback += delegate(IDictionary<string, object> response) {
								if (response.ContainsKey("results") && response["results"] != null) {
									IDictionary<string, object>	results = response["results"] as IDictionary<string, object>;
									// The flag false is passed, as with the first category in the
									// bid download.
									BazaarData.SetupMyOfferingItems(results, false);
								}
								if (response.ContainsKey("fee") && response["fee"] != null) {
									object	fee;
									if (response.TryGetValue("fee", out fee)) {
										// The fee must arrive boxed as a double. Unboxing with
										// (double) throws InvalidCastException for any other boxed
										// type, and the value is then narrowed to float.
										BazaarData.Bazaar.Fee = (float)((double)fee);
									}
								}
								ChangeSubStep(2);
							};
							NetServiceLocator.GetService().SendRequest(request);
							
							ChangeSubStep(1);
						} else {
							ChangeSubStep(2);
						}
					}
					break;
				case 1:
					{
						// 待機中
					}
					break;
				case 2:
					{
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemOfferList);
					}
					break;
				}
			}
			break;
		case Step.Bazaar_ItemOfferList:		// 商品一覧＆詳細表示
			{
				// A row with an empty item ID and no add button is an empty offer slot, so
				// choosing it opens the item-to-offer list.
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();

					// SE
					SoundManager.Play("KET01");

					string	itemID = stockList_.GetResultItemID();
					if (string.IsNullOrEmpty(itemID) && !(stockList_.IsResultItemAddButtonUse())) {	// 出品欄が選ばれたので出品物選択
						selectScrollPos_ = scrollInfo_.GetScrollPos();
						
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemOfferSelect);
					} else if (stockList_.GetResultItemEquipmentData() != null && stockList_.GetResultItemEquipmentData().ForSale && !stockList_.GetResultItemEquipmentData().Expired) { // 出品中の商品の詳細表示
						// オーバーアイテムチェック
						bool	over = IsOverInventoryItem();

						if (over) {		// 所持storeシート欄溢れ
							prevStep_ = step_;
							SetupStep(Step.Common_AddInventorySlot);
						} else {
							selectScrollPos_ = scrollInfo_.GetScrollPos();

							scrollInfo_.Clear();

							selectItemID_ = stockList_.GetResultItemID();
							selectItemKey_ = stockList_.GetResultItemKey();
							selectItemEquip_ = stockList_.GetResultItemEquipmentData();
							selectItemQuantity_ = stockList_.GetResultItemQuantity();

							// The price shown in the withdrawal dialog is the listing's current
							// price, as computed by the stock list.
							selectItemPrice_ = stockList_.GetItemBuyPrice(selectItemID_, selectItemKey_, selectItemEquip_, selectItemQuantity_); // 現行価格算出
							if (selectItemComment_ == null) {
								selectItemComment_ = string.Empty;
							}
							
							SetupStep(Step.Bazaar_ItemRepurchaseConfirm);
						}
					}
				} else if (stockList_.IsAddButtonDecide()) {			// 追加購入ボタン
					stockList_.ResetAddButtonDecide();

					// SE
					SoundManager.Play("KET02");

					// When the add button belongs to a row without equipment data, there is no
					// free slot, so the add-slot purchase flow starts with prevStep_ as the return
					// step.
					if (stockList_.GetResultItemEquipmentData() == null) {	// 出品物の空きがないので出品枠追加
						prevStep_ = step_;
						SetupStep(Step.Bazaar_AddOfferSlotByButton);
					} else {
						// 期限切れ商品の受け取り時は所持枠をチェック
						EquipmentData resultItemEquip = stockList_.GetResultItemEquipmentData();
						// Only expired listings get the space check here. Its logic matches
						// IsOverInventoryItem: full slots for equipment IDs, otherwise an overflow
						// check with the listing's quantity.
						if (resultItemEquip != null && resultItemEquip.ForSale && resultItemEquip.Expired) {
							bool		over = false;
							string		resultItemID = stockList_.GetResultItemID();

							if (EquipmentData.IsValidID(resultItemID)) {
								if (InventoryData.Inventory.IsUsedSlotFull()) {
									over = true;
								}
							} else {
								int	resultItemNum = resultItemEquip != null ? resultItemEquip.Quantity : 1;
								if (InventoryData.Inventory.IsUsedSlotOverWithItems(resultItemID, resultItemNum)) {
									over = true;
								}
							}

							if (over) {
								prevStep_ = step_;
								SetupStep(Step.Common_AddInventorySlot);
								// Leaves the step without claiming. The add-slot step returns to
								// this list through prevStep_.
								break;
							}
						}

						selectItemID_ = stockList_.GetResultItemID();
						selectItemKey_ = stockList_.GetResultItemKey();
						selectItemEquip_ = stockList_.GetResultItemEquipmentData();
						selectItemQuantity_ = stockList_.GetResultItemQuantity();

						// Claims go straight to execution without a confirmation dialog.
						SetupStep(Step.Bazaar_ItemClaimExecute);
					}
				} else if (stockList_.IsIconButtonDecide()) {
					stockList_.ResetIconButtonDecide();

					string				resultItemID = stockList_.GetResultItemID();

					// Empty slot rows have no item, so the icon button does nothing on them.
					if (!string.IsNullOrEmpty(resultItemID)) {
						SetupAndChangeStepToItemDetail(string.Empty, false, false);
					}
				}
			}
			break;
		case Step.Bazaar_ItemOfferSelect:	// 出品する商品選択
			{
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();

					// Greyed-out items cannot be offered, and tapping them gives no sound or
					// feedback.
					if (!stockList_.IsResultItemGrayOut()) {
						// SE
						SoundManager.Play("KET01");

						selectItemID_ = stockList_.GetResultItemID();
						selectItemKey_ = stockList_.GetResultItemKey();
						selectItemEquip_ = stockList_.GetResultItemEquipmentData();
						selectScrollPos_ = scrollInfo_.GetScrollPos();
				    	
						scrollInfo_.Clear();
					    
						// 商品の性質により設定を変える
						float	markup = BazaarData.Bazaar.OfferingPriceMaxMarkup;
						bool	confirm = false;
						int		quantityMin = 1;
						int		quantityMax = 100;
						int		quantity = quantityMin;
					    
						if (EquipmentData.IsValidID(selectItemID_) || AccessoryItemData.IsValidID(selectItemID_)) {
							quantityMin = 1;
							quantityMax = 1;
							quantity = 1;
							if (selectItemEquip_ != null) {
								markup *= 1.0f + BazaarData.Bazaar.OfferingPriceMaxEquipmentAddMarkup * (float)selectItemEquip_.Level;
							}
							confirm = true;
						} else if (ConsumableItemData.IsValidID(selectItemID_) || IngredientItemData.IsValidID(selectItemID_)) {
							int	possessNum = InventoryData.Inventory.GetPossessNum(selectItemID_);
							quantityMin = 1;
							quantityMax = Mathf.Min(possessNum, 100);
							quantity = Mathf.Min(possessNum, 10);
							confirm = (possessNum <= 1);
						}

					    // 商品の基本価格で価格の最小値と最大値、初期値を算出
						int	offerPrice = 0;
						if (selectItemEquip_ != null) {
							offerPrice = selectItemEquip_.Price;
						} else {
							offerPrice = EquipmentData.GetStandardPrice(selectItemID_);
						}

					    // 商品性質や数により最小、最大、初期値を出す
					    int	priceMin = 10;
					    int	priceMax = Mathf.CeilToInt((float)offerPrice * (float)quantity * markup);	// 単価を下げると、定数倍も相まって最高価格のバランスが大きく崩れるため切り上げ
						if (priceMax < priceMin) {	// 値段は高い時は高くするのだが、最低価格よりは安くならないように
				    		priceMax = priceMin;
					    }
					    int	price = Mathf.CeilToInt((float)offerPrice * (float)quantity * BazaarData.Bazaar.OfferingPriceInitialMarkup);	// 単価を下げると、定数倍も相まって最高価格のバランスが大きく崩れるため切り上げ
						if (price < priceMin) {		// 基準価格（最低値と離れるほど高い）は最低値
							price = priceMin;
						} else if (price > priceMax) {	// 基準価格は最高値
							price = priceMax;
						}

						// The new offer starts unconfirmed with an empty comment. The fields are
						// filled before SetupStep so the property step shows them.
						offerProp_.SetConfirm(false);
						offerProp_.SetConfirmQuantity(confirm);
						offerProp_.SetQuantity(quantity);
						offerProp_.SetQuantityMin(quantityMin);
						offerProp_.SetQuantityMax(quantityMax);
						offerProp_.SetPrice(price);
						offerProp_.SetPriceMin(priceMin);
						offerProp_.SetPriceMax(priceMax);
						offerProp_.SetComment(string.Empty);

						SetupStep(Step.Bazaar_ItemOfferProperty);
					}
				} else if (stockList_.IsIconButtonDecide()) {
					stockList_.ResetIconButtonDecide();

					SetupAndChangeStepToItemDetail(string.Empty, false, false);
				}
			}
			break;
		case Step.Bazaar_ItemOfferProperty:	// 出品数量と値段選択
			{
				// A decide on the item row is reset and ignored here. The icon button opens the
				// detail view and skips the keyboard and button handling for this update.
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();
				} else if (stockList_.IsIconButtonDecide()) {
					stockList_.ResetIconButtonDecide();

					SetupAndChangeStepToItemDetail(string.Empty, false, false);
					
					break;
				}

				// キーボード更新
				if (keyboard_ != null) {
					offerProp_.inputtingText = keyboard_.text + "<color=DimGray>" + keyboard_.ime + "</color>";

					if (keyboard_.done || solritor.Pad.IsTouchOn()) {
						if (!keyboard_.wasCanceled) {
							// SE
							SoundManager.Play("KET02");

							float			extraMarkup = BazaarData.Bazaar.OfferingPriceMaxMarkup;
					    
							// On a keyboard edit, the equipment-level bonus to the maximum markup
							// is added only for equipment IDs that have data, not for accessories.
							if (EquipmentData.IsValidID(selectItemID_) && selectItemEquip_ != null) {
								extraMarkup *= 1.0f + BazaarData.Bazaar.OfferingPriceMaxEquipmentAddMarkup * (float)selectItemEquip_.Level;
							}

							// バランス変更した場合は数と値段アイテムの最大最小も見る必要がある
							int				quantity = offerProp_.GetQuantity();
							int             quantityMin = offerProp_.GetQuantityMin();
							int             quantityMax = offerProp_.GetQuantityMax();
							int             price = offerProp_.GetPrice();
							int             priceMin = offerProp_.GetPriceMin();
							int             priceMax = offerProp_.GetPriceMax();

							switch ((ShopOfferProperty.BTN_ID)selectPropertyIndex_) {
							case ShopOfferProperty.BTN_ID.FORM_QUANTITY:
								{
									// The typed quantity defaults to 0 and is then clamped into
									// [quantityMin, quantityMax]. So empty input becomes the
									// minimum. For example, typing 250 when owning 37 gives 37.
									quantity = 0;

									if (!string.IsNullOrEmpty(keyboard_.text)) {
										int		parseInt;

										if (int.TryParse(solritor.Util.StrConvNarrowNum(keyboard_.text), out parseInt)) {
											quantity = parseInt;
										}
									}

									if (quantity < quantityMin) {
										quantity = quantityMin;
									} else if (quantity > quantityMax) {
										quantity = quantityMax;
									}
									
									offerProp_.SetQuantity(quantity);
									
									// 商品の基本価格で価格の最小値と最大値、初期値を算出
									int	offerPrice = 0;
									if (selectItemEquip_ != null) {
										offerPrice = selectItemEquip_.Price;
									} else {
										offerPrice = EquipmentData.GetStandardPrice(selectItemID_);
									}
									
									// 商品性質や数により最小、最大、初期値を出す
									priceMin = 10;
									priceMax = Mathf.CeilToInt((float)offerPrice * (float)quantity * extraMarkup);	// 単価を下げると、定数倍も相まって最高価格のバランスが大きく崩れるため切り上げ
									if (priceMax < priceMin) {	// 最高価格は最低価格より安くならないように
										priceMax = priceMin;
									}
									if (price < priceMin) {		// 最低価格よりは安くならないように
										price = priceMin;
									} else if (price > priceMax) {		// 値段は高い時は高くする
										price = priceMax;
									}
									
									offerProp_.SetPrice(price);
									offerProp_.SetPriceMin(priceMin);
									offerProp_.SetPriceMax(priceMax);
								}
								break;
							case ShopOfferProperty.BTN_ID.FORM_PRICE:

								// Empty or unparsable price input becomes 0 and is then clamped up
								// to priceMin, which is 10 in every path above.
								price = 0;

								if (!string.IsNullOrEmpty(keyboard_.text)) {
									int		parseInt;

									if (int.TryParse(solritor.Util.StrConvNarrowNum(keyboard_.text), out parseInt)) {
										price = parseInt;
									}
								}

								if (price < priceMin) {
									price = priceMin;
								} else if (price > priceMax) {
									price = priceMax;
								}
								
								offerProp_.SetPrice(price);
								break;
							case ShopOfferProperty.BTN_ID.FORM_COMMENT:
								// The comment is stored exactly as typed, with no length or
								// content check here.
								offerProp_.SetComment(keyboard_.text);
								break;
							}
						} else {
							// SE
							SoundManager.Play("CANCEL01");
						}

						keyboard_.Terminate();
						keyboard_ = null;

						offerProp_.inputtingIndex = -1;
						offerProp_.inputtingText = string.Empty;
					}
				}

				// Buttons 0 to 2 are quantity, price and comment. Numeric fields open a number
				// pad, and the comment field opens the default keyboard.
				for (int i = 0; i < 3; ++i) {
					if (offerProp_.IsButtonDecide((ShopOfferProperty.BTN_ID)i)) {
						// ボタンリセット
						offerProp_.ResetAllButton();

						// SE
						SoundManager.Play("KET02");

						// キーボード開始
						if (keyboard_ == null) {
							string				text = null;
							TouchScreenKeyboardType inputType = TouchScreenKeyboardType.Default;

							switch ((ShopOfferProperty.BTN_ID)i) {
							case ShopOfferProperty.BTN_ID.FORM_QUANTITY:
								text = offerProp_.GetQuantity().ToString();
								inputType = TouchScreenKeyboardType.NumberPad;
								break;
							case ShopOfferProperty.BTN_ID.FORM_PRICE:
								text = offerProp_.GetPrice().ToString();
								inputType = TouchScreenKeyboardType.NumberPad;
								break;
							case ShopOfferProperty.BTN_ID.FORM_COMMENT:
								text = offerProp_.GetComment();
								inputType = TouchScreenKeyboardType.Default;
								break;
							}

							if (text == null) {
								text = string.Empty;
							}
							
							keyboard_ = new UIKeyboard(text, inputType, true);

							offerProp_.inputtingIndex = i;
							offerProp_.inputtingText = text;
						}

						selectPropertyIndex_ = i;

						break;
					}
				}

				// The DECIDE button copies the final quantity, price and comment into the
				// selectItem* fields. The confirm dialog and the offer request read these fields.
				// The comment is never passed as null.
				if (subMenu_.IsButtonDecide(ShopSubMenu.BTN_ID.DECIDE)) {
					subMenu_.ResetAllButton();

					// SE
					SoundManager.Play("KET02");
					
					selectItemQuantity_ = offerProp_.GetQuantity();
					selectItemPrice_ = offerProp_.GetPrice();
					selectItemComment_ = offerProp_.GetComment();
					if (selectItemComment_ == null) {
						selectItemComment_ = string.Empty;
					}
					// The property view is set to confirmed while the Yes/No dialog is shown.
					// Answering No or pressing return sets it back to false.
					offerProp_.SetConfirm(true);

					SetupStep(Step.Bazaar_ItemOfferConfirm);
				}
			}
			break;
		case Step.Bazaar_ItemOfferConfirm: // 出品する／しないダイアログ
			{
				// Only Yes on a Yes/No dialog sends the offer. An OK notice about an invalid
				// quantity or price, or a No answer, returns to editing.
				if (dlgWin_.IsDialogEnd()) {
					if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo &&
						dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
						// 使用する
						SetupStep(Step.Bazaar_ItemOfferExecute);
					} else {
						offerProp_.SetConfirm(false);

						SetupStep(Step.Bazaar_ItemOfferProperty);
					}
				} else if (stockList_.IsIconButtonDecide()) {
					stockList_.ResetIconButtonDecide();

					SetupAndChangeStepToItemDetail(string.Empty, false, false);
				}
			}
			break;
		// The four executions share one flow: send the request, fade, show the log, fade back,
		// then reload the listings. An error skips the fade and log and goes straight to the
		// reload in sub-step 20.
		case Step.Bazaar_ItemBidExecute:		// 購入実行
		case Step.Bazaar_ItemOfferExecute:		// 出品実行
		case Step.Bazaar_ItemClaimExecute:		// 商品受取り実行
		case Step.Bazaar_ItemRepurchaseExecute:	// 取り下げ実行
			{
				switch (subStep_) {
				case 0:
					{
						if (GameSave.IsPlayerIDValid()) {
							NetRequest		request;

							// Bid buys by article key and Repurchase cancels by article key. Under
							// Offer, the claim step claims by article key and the offer step sends
							// the town, item, quantity, price, comment and key.
							if (selectBazaarActionType_ == BazaarActionType.Bid) {
								request = NetRequestFactory.BuildBuyExchangeItemRequest(GameSave.PlayerID, selectItemEquip_ != null ? selectItemEquip_.ArticleKey : null);
							} else if (selectBazaarActionType_ == BazaarActionType.Repurchase) {
								request = NetRequestFactory.BuildCancelExchangeItemRequest(selectItemEquip_ != null ? selectItemEquip_.ArticleKey : null);
							} else {
								if (step_ == Step.Bazaar_ItemClaimExecute) {
									request = NetRequestFactory.BuildClaimExchangeItemRequest(GameSave.PlayerID, selectItemEquip_ != null ? selectItemEquip_.ArticleKey : null);
								} else {
									TownDataHelper.TownInfo	townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
									request = NetRequestFactory.BuildOfferExchangeItemRequest(GameSave.PlayerID, townInfo.townID, selectItemID_, selectItemQuantity_, selectItemPrice_, selectItemComment_, selectItemKey_);
								}
							}

							request.Block = true;
							request.Callback += delegate(IDictionary<string, object> response) {
								// On success the reply may carry a timeline event, completed
								// quests and the player's exchange counters. Each is applied only
								// when present and non-null. The counters are parsed from their
								// string form with int.Parse.
								if (response.ContainsKey("event") && response["event"] != null) {
									TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as IDictionary, true);
								}
								PlayerData	myPlayer = PlayerMng.GetInstance().MyPlayer;
								if (myPlayer != null) {
									if (response.ContainsKey("completedQuests") && response["completedQuests"] != null) {
										PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as IList);
									}
									
									if (response.ContainsKey("exchangeOffers") && response["exchangeOffers"] != null) {
										myPlayer.ExchangeOffers = int.Parse(response["exchangeOffers"].ToString());
									}
									if (response.ContainsKey("exchangePurchases") && response["exchangePurchases"] != null) {
										myPlayer.ExchangePurchases = int.Parse(response["exchangePurchases"].ToString());
									}
									if (response.ContainsKey("goldEarnedAtExchange") && response["goldEarnedAtExchange"] != null) {
										myPlayer.GoldEarnedAtExchange = int.Parse(response["goldEarnedAtExchange"].ToString());
									}
									if (response.ContainsKey("goldSpentAtExchange") && response["goldSpentAtExchange"] != null) {
										myPlayer.GoldSpentAtExchange = int.Parse(response["goldSpentAtExchange"].ToString());
									}
								}
								// The current sequence is cast to TownSeqObj, and the cast throws
								// if it is any other type. This refreshes the inventory list,
								// because the item or gold has changed.
								TownSeqObj	townseqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
								townseqObj.SetupInventoryList();
								ChangeSubStep(10);
							};
							request.ErrorCallback += delegate(IDictionary<string, object> response) {
								ChangeSubStep(20);
							};
							NetServiceLocator.GetService().SendRequest(request);

							ChangeSubStep(1);
						} else {
							// Without a valid player ID nothing is sent, but the fade and log
							// still run.
							ChangeSubStep(10);
						}
					}
					break;
				case 1:
					{
						// 待機中
					}
					break;
				case 10:
					{
						// Dims the screen with a fade and waits for it to finish before the log is
						// shown in sub-step 11.
						FadeMng.GetInstance().StartFade(-0.5f, 16);

						ChangeSubStep(11);
					}
					break;
				case 11:
					{
						if (!FadeMng.GetInstance().IsFading()) {
							// The expired flag only matters for claims. A claimed expired listing
							// logs ClaimItem, and any other claim logs SellItem.
							bool	isForClaim = (step_ == Step.Bazaar_ItemClaimExecute);
							bool	isForExpired = isForClaim ? selectItemEquip_ != null ? selectItemEquip_.Expired : false : false;
							SetupBidOfferItemLog(selectBazaarActionType_, isForClaim, isForExpired);
							// The log is drawn in front until it has gone. Then the fade is
							// started back and, once it ends, the listings are reloaded.
							SetLogFront(true);

							ChangeSubStep(12);
						}
					}
					break;
				case 12: // ログ表示待ち
					{
						if (!IsLogExist()) {
							SetLogFront(false);
							FadeMng.GetInstance().StartFade(0, 16);
							
							ChangeSubStep(13);
						}
					}
					break;
				case 13:
					{
						if (!FadeMng.GetInstance().IsFading()) {
							ChangeSubStep(20);
						}
					}
					break;
				case 20:
					{
						// After a purchase the filter flag is cleared and the listings are
						// downloaded again with BidPrepare. Offers, claims and withdrawals reload
						// the player's own listings.
						if (selectBazaarActionType_ == BazaarActionType.Bid) {
							isBazaarFiltered_ = false;
							SetupStep(Step.Bazaar_ItemBidPrepare);
						} else {
							SetupStep(Step.Bazaar_ItemOfferPrepare);
						}
					}
					break;
				}
			}
			break;
		case Step.Bazaar_AddOfferSlotByButton:				// ボタンから出品スロット追加処理
			{
				switch (subStep_) {
				case 0:
					{
						// 購入金額が所持金より多いため課金ダイアログに飛ばす
						int		currentSlots = PlayerDataHelper.GetCurrentTownMyOfferingSlots();
						int		increment = 1;

						if (InventoryData.Inventory.Gold >= BazaarData.GetOfferingSlotTotalPrice(currentSlots, currentSlots + increment)) {	// ダイヤで枠追加
							ChangeSubStep(30);
						} else {
							ChangeSubStep(10);
						}
					}
					break;
				case 10:
					{
						List<string>	productList = BillingServiceLocator.GetService().GetProductList();

						// With no billing products available, a warning is logged and the scene
						// returns to prevStep_ without any dialog.
						if ((productList != null) && (productList.Count > 0)) {
							FollowUty.StartBuyGoldConfirmDialog(dlgWin_);

							ChangeSubStep(11);
						} else {
							solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");

							stockList_.ResetAllDecide();

							SetupStep(prevStep_);
						}
					}
					break;
				case 11:
					{
						if (dlgWin_.IsDialogEnd()) {
							productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);

							// An empty product ID means the purchase dialog was closed without a
							// choice, so the scene returns without buying.
							if (!string.IsNullOrEmpty(productID_)) {
								ChangeSubStep(20);
							} else {
								stockList_.ResetAllDecide();

								SetupStep(prevStep_);
							}
						}
					}
					break;
				case 20:
					{
						// The purchase is started and the scene returns at once. This step does
						// not wait for the purchase to finish.
						BillingServiceLocator.GetService().Purchase(productID_);

						stockList_.ResetAllDecide();

						SetupStep(prevStep_);
					}
					break;
				case 30:
					{
						StartAddOfferSlotConfirmDialog();

						ChangeSubStep(31);
					}
					break;
				case 31:
					{
						if (dlgWin_.IsDialogEnd()) {
							if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
								ChangeSubStep(40);
							} else {
								stockList_.ResetAllDecide();

								SetupStep(prevStep_);
							}
						}
					}
					break;
				case 40:
					{
						// The slot request uses the town's CurrentLocation, not the townInfo
						// lookup the other requests use.
						string		townID = TownData.Town.CurrentLocation;
						NetRequest	request = NetRequestFactory.BuildAddExchangeSlotsRequest(GameSave.PlayerID, 1, townID);

						request.Block = true;
						request.Callback += delegate(IDictionary<string, object> response) {
							PlayerData	myPlayer = PlayerMng.GetInstance().MyPlayer;
							
							// The new slot count and gold are taken from the reply when present.
							// The offer list is rebuilt so that the added slot appears before the
							// notify dialog.
							if (response.ContainsKey("slots") && response["slots"] != null && myPlayer != null) {
								myPlayer.SetOfferSlots(townID, System.Convert.ToInt32(response["slots"].ToString()));
							}
							
							if (response.ContainsKey("gold") && response["gold"] != null) {
								InventoryData.Inventory.Gold= System.Convert.ToInt32(response["gold"].ToString());
							}
							
							stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferList, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
							
							ChangeSubStep(50);
						};
						// A failed slot request returns to prevStep_ without the notify dialog.
						request.ErrorCallback += delegate(IDictionary<string, object> response) {
							stockList_.ResetAllDecide();
							
							SetupStep(prevStep_);
						};
						NetServiceLocator.GetService().SendRequest(request);
						
						ChangeSubStep(41);
					}
					break;
				case 41:
					{
						// 待機中
					}
					break;
				case 50:
					{
						// The notify dialog reads the slot count again, so it shows the count
						// after the update.
						StartAddOfferSlotNotifyDialog();
					
						ChangeSubStep(51);
					}
					break;
				case 51:
					{
						if (dlgWin_.IsDialogEnd()) {
							stockList_.ResetAllDecide();

							SetupStep(prevStep_);
						}
					}
					break;
				}
			}
			break;
		}

		base.ProcMain();
	}

	/// <summary>
	/// Handles the navigation bar buttons. The return button steps back one level and, on some
	/// steps, first stores the scene-local sort or filter choice into BazaarData.
	/// base.DoHomeNaviBarButtonCommand is called at the end for every button, except when the
	/// return button only cancels a follow process.
	/// </summary>
	public override void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
	{
		if (id == HomeNaviBar.BTN_ID.RETURN) {
			// An active follow process takes the return button first. The method returns before
			// the step logic and before the base call.
			if (followProc_.IsFollowProcess()) {
				followProc_.CancelFollowProcess();

				return;
			}
			
			switch (step_) {
			case Step.TopMenu:
				{
					ChangeState(State.Leave);
				}
				break;
			case Step.Bazaar_ItemOfferList:
				{
					SetupStep(Step.TopMenu);
				}
				break;
			case Step.Bazaar_ItemOfferSelect:		// 出品物選択→出品一覧
				{
					scrollInfo_.Clear();
					scrollInfo_.SetScrollPos(selectScrollPos_);

					SetupStep(Step.Bazaar_ItemOfferList);
				}
				break;
			case Step.Bazaar_ItemBidSelect:			// 購入商品選択→トップメニュー、フィルターの結果表示→フィルター
				{
					// The unfiltered bid list goes back to the top menu. The filtered list goes
					// back to the filter screen at its saved scroll position.
					if (!isBazaarFiltered_) {
						SetupStep(Step.TopMenu);
					} else {
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(listScrollPos_);

						SetupStep(Step.Bazaar_ItemBidFilter);
					}
				}
				break;
			case Step.Bazaar_ItemBidSortOrder:	// ソートの設定→一覧
			case Step.Bazaar_ItemBidFilter_TopMenu:// フィルター一覧→一覧
			case Step.Bazaar_ItemBidConfirm:
                // Leaving the sort screen commits the chosen key to the global sort setting.
                // Leaving the filter top menu turns filtering off. All three steps restore
                // selectScrollPos_ on the bid list and cancel any open dialog.
                if (step_ == Step.Bazaar_ItemBidSortOrder) {
                	BazaarData.Bazaar.SortSetting.SortKeyType = selectBazaarSortKeyType_;
				} else if (step_ == Step.Bazaar_ItemBidFilter_TopMenu) {
					isBazaarFiltered_ = false;
				}
				
				scrollInfo_.Clear();
				scrollInfo_.SetScrollPos(selectScrollPos_);

				dlgWin_.CancelDialog();

				SetupStep(Step.Bazaar_ItemBidSelect);
				break;
			case Step.Bazaar_ItemBidSortOrder_EquipLevel:	// 二段階目ソートの設定→ソートの設定
				{
					// Leaving the job list commits the sort job to the global setting and restores
					// the sort key list's scroll position.
					BazaarData.Bazaar.SortSetting.SortJob = selectBazaarSortJob_;
					
					scrollInfo_.Clear();
					scrollInfo_.SetScrollPos(listScrollPos_);

					SetupStep(Step.Bazaar_ItemBidSortOrder);
				}
				break;
			case Step.Bazaar_ItemBidFilter:		// フィルターの設定→フィルター一覧
				{
					SetupStep(Step.Bazaar_ItemBidFilter_TopMenu);
				}
				break;
			case Step.Bazaar_ItemBidFilter_Range:			// レンジ設定→フィルターの設定(設定されて戻る)
			case Step.Bazaar_ItemBidFilter_EquipItemType:	// 装備品選択→フィルターの設定(設定されて戻る)
			case Step.Bazaar_ItemBidFilter_Essence:			// うらないぼう選択→フィルターの設定(設定されて戻る)
			case Step.Bazaar_ItemBidFilter_Skill:			// スキル選択→フィルターの設定(設定されて戻る)
			case Step.Bazaar_ItemBidFilter_EquipLevel:		// 二段階目フィルター→フィルターの設定
			case Step.Bazaar_ItemBidFilter_Resist:			// レジスタンス追加→フィルターの設定
				{
					// Leaving a detail filter screen stores what it edited: the min/max range, the
					// checked equipment types parsed as enums, the checked essences parsed as
					// enums, or the checked skill IDs. The equip-level and resistance lists store
					// nothing here, because their own sub-screens save those.
					if (step_ == Step.Bazaar_ItemBidFilter_Range) {
						BazaarData.Bazaar.FilterSetting.SetRange(selectBazaarFilterKeyType_, bidRange_.GetMinimum(), bidRange_.GetMaximum());
					} else if (step_ == Step.Bazaar_ItemBidFilter_EquipItemType) {
						List<string>	itemArray = stockList_.GetCheckedItemIDList();

						BazaarData.Bazaar.FilterSetting.SetEquipItemTypes(itemArray.Select(x => (EquipmentItemType)(System.Enum.Parse(typeof(EquipmentItemType), x))).ToList());
					} else if (step_ == Step.Bazaar_ItemBidFilter_Essence) {
						List<string>	itemArray = stockList_.GetCheckedItemIDList();

						BazaarData.Bazaar.FilterSetting.SetEssences(itemArray.Select(x => (Essence)(System.Enum.Parse(typeof(Essence), x))).ToList());
					} else if (step_ == Step.Bazaar_ItemBidFilter_Skill) {
                        List<string> skillArray = stockList_.GetCheckedItemIDList();

						BazaarData.Bazaar.FilterSetting.SetSkills(skillArray);
					}
					
					scrollInfo_.Clear();
					scrollInfo_.SetScrollPos(listScrollPos_);
						
					SetupStep(Step.Bazaar_ItemBidFilter);
				}
				break;
			case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
				// Saves the edited level range under the chosen job, then goes back to the job
				// list.
				BazaarData.Bazaar.FilterSetting.SetEquipLevels(selectBazaarSortJob_, bidRange_.GetMinimum(), bidRange_.GetMaximum());

				scrollInfo_.Clear();
				scrollInfo_.SetScrollPos(listScrollPos2_);

				SetupStep(Step.Bazaar_ItemBidFilter_EquipLevel);
				break;
			case Step.Bazaar_ItemBidFilter_Resist_SkillElement:
				// The element was already saved when it was tapped, so returning only restores the
				// slot list.
				scrollInfo_.Clear();
				scrollInfo_.SetScrollPos(listScrollPos2_);

				SetupStep(Step.Bazaar_ItemBidFilter_Resist);
				break;
			case Step.Bazaar_ItemOfferProperty:		// 出品商品の最終確認(キャンセル)
				{
					scrollInfo_.Clear();
					scrollInfo_.SetScrollPos(selectScrollPos_);

					SetupStep(Step.Bazaar_ItemOfferSelect);
				}
				break;
			case Step.Bazaar_ItemOfferConfirm:		// 出品する、しないの最終確認->出品商品の最終確認
				{
					// Sets the confirmed state back to false and cancels the dialog, so that the
					// property editor is usable again.
					offerProp_.SetConfirm(false);

					dlgWin_.CancelDialog();

					SetupStep(Step.Bazaar_ItemOfferProperty);
				}
				break;
			case Step.Bazaar_ItemRepurchaseConfirm:	// 取り下げる、しないの最終確認->出品一覧
				{
					scrollInfo_.Clear();
					scrollInfo_.SetScrollPos(selectScrollPos_);
					
					dlgWin_.CancelDialog();
					
					SetupStep(Step.Bazaar_ItemOfferList);
				}
				break;
			}
		} else if (id == HomeNaviBar.BTN_ID.SELLER) {
			// The seller button works only from item detail, and it opens the seller's snapshot
			// when that data is ready.
			if (step_ == Step.Common_ItemDetail) {
				SetupAndChangeStepToSnapshot();
			}
		} else if (id == HomeNaviBar.BTN_ID.SORT) {
			// Sort and filter open only from the bid list, and both save the list's scroll
			// position for the way back. Filter also turns filtering on, so that the list's return
			// button leads back to the filter screen.
			if (step_ == Step.Bazaar_ItemBidSelect) {
				selectScrollPos_ = scrollInfo_.GetScrollPos();
				scrollInfo_.Clear();

				SetupStep(Step.Bazaar_ItemBidSortOrder);
			}
		} else if (id == HomeNaviBar.BTN_ID.FILTER) {
			if (step_ == Step.Bazaar_ItemBidSelect) {
				isBazaarFiltered_ = true;
				selectScrollPos_ = scrollInfo_.GetScrollPos();
				
				SetupStep(Step.Bazaar_ItemBidFilter_TopMenu);
			}
		} else if (id == HomeNaviBar.BTN_ID.SEARCH) {
			if (step_ == Step.Bazaar_ItemBidFilter) {
				SetupStep(Step.Bazaar_ItemBidSearch);
			}
		} else if (id == HomeNaviBar.BTN_ID.ASCENDING ||
				   id == HomeNaviBar.BTN_ID.DESCENDING) {
			// Unlike the sort key, the order applies to the global sort setting at once, while
			// still on the sort screen.
			if (step_ == Step.Bazaar_ItemBidSortOrder) {
				if (id == HomeNaviBar.BTN_ID.ASCENDING) {
					selectBazaarSortOrderType_ = BazaarSortOrderType.Ascending;
				} else if (id == HomeNaviBar.BTN_ID.DESCENDING){
					selectBazaarSortOrderType_ = BazaarSortOrderType.Descending;
				}
				
				BazaarData.Bazaar.SortSetting.SortOrderType = selectBazaarSortOrderType_;
			}
		} else if (id == HomeNaviBar.BTN_ID.FOLLOW) {
			if (!followProc_.IsFollowProcess()) {
				followProc_.SetDialogWindow(dlgWin_);
				followProc_.SetPlayer(selectPlayerForDetail_);
				followProc_.StartFollowProcess();
			}
		}

		base.DoHomeNaviBarButtonCommand(id);
	}

	/// <summary>
	/// Prepares the banner, menu or list for the step being entered and then calls base.SetupStep
	/// and ChangeStep in that order. The step-specific setup above must run first because the
	/// confirm steps open their dialogs from stockList_'s setup result.
	/// </summary>
	protected override void SetupStep(Step step)
	{
		switch (step) {
		case Step.TopMenu:		// 最初のメニュー表示
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
			menu_.SetupShopInfo(townType_, spotType_);
			break;
		case Step.Bazaar_ItemBidPrepare:
			break;
		case Step.Bazaar_ItemBidSelect:		// 商品一覧＆詳細表示
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidSelect);
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSelect, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemBidSortOrder:	// ソート
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidSortOrder);
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder, townType_, spotType_, selectBazaarSortKeyType_.ToString(), null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemBidSortOrder_EquipLevel:	// 二段階目ソート選択
            stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder_EquipLevel, townType_, spotType_, selectBazaarSortJob_.ToString(), null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemBidFilter_TopMenu:	// フィルター
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidFilter_TopMenu);
			menu_.SetupBazaarFilterInfo(townType_, spotType_);
			break;
		case Step.Bazaar_ItemBidFilter:
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidFilter);
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter, townType_, spotType_, selectItemID_, null, null, null, null, null, 1, 0, 0);
			break;
		// The range editor is loaded from the stored filter range for the chosen key. The maximum
		// is set before the minimum.
		case Step.Bazaar_ItemBidFilter_Range:
			{
				int		min;
				int     max;
				
				BazaarData.Bazaar.FilterSetting.GetRange(selectBazaarFilterKeyType_, out min, out max);
				
				bidRange_.SetMaximum(max);
				bidRange_.SetMinimum(min);
			}
			break;
		case Step.Bazaar_ItemBidFilter_EquipItemType:
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_EquipItemType, townType_, spotType_, selectItemID_, null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemBidFilter_Essence:
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Essence, townType_, spotType_, selectItemID_, null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemBidFilter_Skill:
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Skill, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemBidFilter_EquipLevel:
            stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_EquipLevel, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
			{
				int		min;
				int     max;
				
			  	// Loads the stored level range for the selected job into the range editor.
			  	BazaarData.Bazaar.FilterSetting.GetEquipLevels(selectBazaarSortJob_, out min, out max);
				
				bidRange_.SetMaximum(max);
				bidRange_.SetMinimum(min);
			}
			break;
		case Step.Bazaar_ItemBidFilter_Resist:
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemBidFilter_Resist_SkillElement:
			{
				string		skillElementStr = string.Empty;

				// A slot index past the stored strings shows no element selected.
				if (selectItemIndex_ < BazaarData.Bazaar.FilterSetting.ResistanceStrings.Count) {
					skillElementStr = BazaarData.Bazaar.FilterSetting.ResistanceStrings[selectItemIndex_];
				}

				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist_SkillElement, townType_, spotType_, skillElementStr, null, null, null, null, null, 1, 0, 0);
			}
			break;
		case Step.Bazaar_ItemBidSearch:
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
			break;
		case Step.Bazaar_ItemBidConfirm:		// 商品の最終確認
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
			
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, 1, 0, 0);

			// The setup result, such as a gold shortage or a job or level mismatch, chooses the
			// dialog type and message.
			StartItemBidOfferConfirmDialog(stockList_.GetModeSetupResult());
			break;
		case Step.Bazaar_ItemBidExecute:
			break;
		case Step.Bazaar_ItemOfferPrepare:
			break;
		case Step.Bazaar_ItemOfferList:		// 商品一覧＆詳細表示
			// Entering any offer step sets the action to Offer. So cancelling a withdrawal back to
			// the list turns Repurchase back into Offer.
			selectBazaarActionType_ = BazaarActionType.Offer;

			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferList);
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferList, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemOfferSelect:	// 出品する商品選択
			selectBazaarActionType_ = BazaarActionType.Offer;
			
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferSelect);
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferSelect, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
			break;
		case Step.Bazaar_ItemOfferProperty:	// 出品数量と値段選択
			selectBazaarActionType_ = BazaarActionType.Offer;
			
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferProperty);
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferProperty, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, 1, 0, 0);

			subMenu_.SetupBazaarOfferInfo();
			break;
		case Step.Bazaar_ItemOfferConfirm: // 出品する／しないダイアログ
			selectBazaarActionType_ = BazaarActionType.Offer;

			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);

			// The confirm view is given the chosen quantity and price, and its setup result can
			// report them as too few or too many.
			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_, selectItemPrice_, 0);

			StartItemBidOfferConfirmDialog(stockList_.GetModeSetupResult());
			break;
		case Step.Bazaar_ItemRepurchaseConfirm: // 取り下げる／しないダイアログ
			// Withdrawal is the only place Repurchase is set. The execute step then sends a cancel
			// request.
			selectBazaarActionType_ = BazaarActionType.Repurchase;

			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);

			stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferRepurchase, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, 1, 0, 0);

			StartItemBidOfferConfirmDialog(stockList_.GetModeSetupResult());
			break;
		case Step.Bazaar_ItemOfferExecute:
			break;
		case Step.Bazaar_ItemClaimExecute:
			banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
			break;
		case Step.Bazaar_AddOfferSlotByButton:				// ボタンから出品スロット追加処理
			break;
		}

		base.SetupStep(step);

		ChangeStep(step);
	}

	protected override void SetupConfirmDialogPresetText()
	{
		// Fills the dialog's preset texts. The item name comes from the equipment's display name
		// or, without equipment data, from the text entry for the ID's type.
		string			itemName = string.Empty;
		
		if (selectItemEquip_ != null) {
			itemName = selectItemEquip_.GetDispName();
		} else {
			TextObj	textObj = null;
			
			if (EquipmentItemData.IsValidID(selectItemID_)) {
				textObj = TextMng.GetTextObj("MES_Equip_" + selectItemID_);
			} else if (ConsumableItemData.IsValidID(selectItemID_)) {
				textObj = TextMng.GetTextObj("MES_" + selectItemID_);
			} else if (IngredientItemData.IsValidID(selectItemID_)) {
				textObj = TextMng.GetTextObj("MES_" + selectItemID_);
			} else if (AccessoryItemData.IsValidID(selectItemID_)) {
				textObj = TextMng.GetTextObj("MES_" + selectItemID_);
			}
			
			if (textObj != null) {
				itemName = textObj.GetDispText(0);
			}
		}

		step_ = Step.Bazaar_ItemBidConfirm;

		// Buy and offer dialogs get the name and quantity. A withdrawal instead shows the fee
		// price for that listing's stored price as preset 0, taken from the player's own listings
		// by article key. If the key is not found, the presets are left unchanged.
		if (selectBazaarActionType_ != BazaarActionType.Repurchase) {
			dlgWin_.SetPresetText(0, itemName);
			dlgWin_.SetPresetText(1, selectItemQuantity_.ToString());
		} else {
			EquipmentData	equip = null;
			Dictionary<string, EquipmentData>		bazaarMyOfferingEquipmentItems = BazaarData.Bazaar.MyOfferingEquipmentItems;
		
			bazaarMyOfferingEquipmentItems.TryGetValue(selectItemEquip_.ArticleKey, out equip);

			if (equip != null) {
				dlgWin_.SetPresetText(0, BazaarData.Bazaar.GetFeePrice(equip.Price, BazaarData.Bazaar.Fee).ToString());
				dlgWin_.SetPresetText(1, selectItemQuantity_.ToString());
			}
		}
	}

	/// <summary>
	/// The inventory banner is shown when the base class wants it, and also while choosing an item
	/// to offer.
	/// </summary>
	protected override bool IsInventoryBannerUse()
	{
		bool isUsed = base.IsInventoryBannerUse();

		if (isUsed) {
			return isUsed;
		}

		switch (step_) {
		case Step.Bazaar_ItemOfferSelect:	// 出品する商品選択
			return true;
		}

		return false;
	}

	/// <summary>
	/// The sub menu with the DECIDE button is needed only while editing an offer, unless the base
	/// class already uses it.
	/// </summary>
	protected override bool IsSubMenuUse()
	{
		bool isUsed = base.IsSubMenuUse();

		if (isUsed) {
			return isUsed;
		}

		switch (step_) {
		case Step.Bazaar_ItemOfferProperty:	// 出品数量と値段選択
			return true;
		}

		return false;
	}

	/// <summary>
	/// The range editor is shown on both range steps. The base class is not consulted here.
	/// </summary>
	protected override bool IsBidRangeUse()
	{
		switch (step_) {
		case Step.Bazaar_ItemBidFilter_Range:
		case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
			return true;
		}

		return false;
	}

	/// <summary>
	/// The offer property view stays visible during the offer confirmation so that the chosen
	/// values remain on screen.
	/// </summary>
	protected override bool IsOfferPropertyUse()
	{
		switch (step_) {
		case Step.Bazaar_ItemOfferProperty:	// 出品数量と値段選択
		case Step.Bazaar_ItemOfferConfirm:	// 出品する／しないダイアログ
			return true;
		}

		return false;
	}

	/// <summary>
	/// Equipment IDs need one free slot, so only a full inventory counts as over. Other items are
	/// checked with the listing's quantity, or 1 when there is no equipment data, against the
	/// remaining space.
	/// </summary>
	private	bool	IsOverInventoryItem()
	{
		bool over = false;

		string	resultItemID = stockList_.GetResultItemID();

		if (EquipmentData.IsValidID(resultItemID)) {
			if (InventoryData.Inventory.IsUsedSlotFull()) {
				over = true;
			}
		} else {
			EquipmentData resultItemEquip = stockList_.GetResultItemEquipmentData();
			
			int	resultItemNum = resultItemEquip != null ? resultItemEquip.Quantity : 1;
			if (InventoryData.Inventory.IsUsedSlotOverWithItems(resultItemID, resultItemNum)) {
				over = true;
			}
		}

		return over;
	}

	/// <summary>
	/// Fills the log's timeline entry for the finished action and registers it. There is no log
	/// without log_. Params hold the item ID, the resource name (falling back to the standard one
	/// for the ID) and the quantity as text.
	/// </summary>
	private	void	SetupBidOfferItemLog(BazaarActionType actionType, bool isForClaim, bool isForExpired)
	{
		if (log_ == null) {
			return;
		}
	    
		TimelineData	t = log_.GetLogTimelineData();
		t.PlayerID = GameSave.PlayerID;
		switch (actionType) {
		case BazaarActionType.Bid:
			t.EventType = TimelineEventType.BuyItem;
			break;
		case BazaarActionType.Repurchase:
			t.EventType = TimelineEventType.RepurchaseItem;
			break;
		default:
			if (isForClaim) {	// 商品受取り
				if (isForExpired) {
					t.EventType = TimelineEventType.ClaimItem;
				} else {
					t.EventType = TimelineEventType.SellItem;
				}
			} else {
				t.EventType = TimelineEventType.OfferItem;
			}
			break;
		}
		t.Date = System.DateTime.UtcNow;
		t.ParamNum = 3;
		t.Params[0].ParamType = TimelineParamType.ItemName;
		t.Params[0].Value = selectItemID_;
		t.Params[1].ParamType = TimelineParamType.ResourceName;
		t.Params[1].Value = selectItemEquip_ != null ? selectItemEquip_.ResourceName : EquipmentData.GetStandardResourceName(selectItemID_);
		t.Params[2].ParamType = TimelineParamType.Num;
		t.Params[2].Value = selectItemQuantity_.ToString();
		
		log_.RegisterLogTimeline();
	}

	private	void	StartItemBidOfferConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult)
	{
		// The preset texts are filled first. Some cases below then overwrite preset 0 or set
		// preset 2.
		SetupConfirmDialogPresetText();
		
		DialogWindow.DlgType dlgType;
		string dlgMes = string.Empty;
		if (selectBazaarActionType_ == BazaarActionType.Repurchase) {
			switch (modeSetupResult) {
			case ShopStockList.ModeSetupResult.GoldShortage:
				dlgType = DialogWindow.DlgType.OK;
				dlgMes = "MES_GoodsShop_Confirm_Buy_GoldShortage";
				break;
			case ShopStockList.ModeSetupResult.None:
			default:
				dlgType = DialogWindow.DlgType.YesNo;
				dlgMes = "MES_GoodsShop_Confirm_Repurchase";
				break;
			}
		} else if (selectBazaarActionType_ == BazaarActionType.Bid) {
			switch (modeSetupResult) {
			case ShopStockList.ModeSetupResult.GoldShortage:
				dlgType = DialogWindow.DlgType.OK;
				dlgMes = "MES_GoodsShop_Confirm_Buy_GoldShortage";
				break;
			case ShopStockList.ModeSetupResult.CurLevelShortage:
			case ShopStockList.ModeSetupResult.CurJobExcluded:
				// For a job or level mismatch on the current job, preset 2 is the player's job
				// name. The dialog stays Yes/No, so the player may still buy.
				PlayerData	myPlayer = PlayerMng.GetInstance().MyPlayer;
				if (myPlayer != null) {
					dlgWin_.SetPresetText(2, TextMng.GetTextObj("MES_Job_" + myPlayer.Job.ToString()).GetDispText(0));
				}
				
				dlgType = DialogWindow.DlgType.YesNo;
				if (modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
					dlgMes = "MES_GoodsShop_Confirm_Buy_CurJobExcluded";
				} else {
					dlgMes = "MES_GoodsShop_Confirm_Buy_CurLevelShortage";
				}
				break;
			case ShopStockList.ModeSetupResult.AllLevelShortage:
			case ShopStockList.ModeSetupResult.AllJobExcluded:
				dlgType = DialogWindow.DlgType.YesNo;
				if (modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
					dlgMes = "MES_GoodsShop_Confirm_Buy_AllJobExcluded";
				} else {
					dlgMes = "MES_GoodsShop_Confirm_Buy_AllLevelShortage";
				}
				break;
			case ShopStockList.ModeSetupResult.None:
			case ShopStockList.ModeSetupResult.Unable:
			case ShopStockList.ModeSetupResult.Equipped:
			case ShopStockList.ModeSetupResult.IngShortage:
			default:
				dlgType = DialogWindow.DlgType.YesNo;
				// Normal purchases choose the quantity message when more than one unit is bought.
				if (selectItemQuantity_ > 1) {
					dlgMes = "MES_GoodsShop_Confirm_Buy_Quantity";
				} else {
					dlgMes = "MES_GoodsShop_Confirm_Buy";
				}
				break;
			}
		} else {	// 出品する
			switch (modeSetupResult) {
			// Invalid offers get an OK-only dialog, so the confirm step returns to the property
			// editor.
			case ShopStockList.ModeSetupResult.Equipped:
				dlgType = DialogWindow.DlgType.OK;
				dlgMes = "MES_Bazaar_Confirm_Equipped";
				break;
			case ShopStockList.ModeSetupResult.Offer_QuantityTooFew:
				dlgType = DialogWindow.DlgType.OK;
				dlgMes = "MES_Bazaar_Confirm_QuantityTooFew";
				break;
			case ShopStockList.ModeSetupResult.Offer_QuantityTooMuch:
				dlgType = DialogWindow.DlgType.OK;
				dlgMes = "MES_Bazaar_Confirm_QuantityTooMuch";
				break;
			case ShopStockList.ModeSetupResult.Offer_PriceTooFew:
				// The price-too-low notice shows 10, the same floor the offer steps clamp to. The
				// too-high notice shows a fixed 10000 instead of the computed maximum.
				dlgWin_.SetPresetText(0, 10.ToString());
				dlgType = DialogWindow.DlgType.OK;
				dlgMes = "MES_Bazaar_Confirm_PriceTooFew";
				break;
			case ShopStockList.ModeSetupResult.Offer_PriceTooMuch:
				dlgWin_.SetPresetText(0, 10000.ToString());
				dlgType = DialogWindow.DlgType.OK;
				dlgMes = "MES_Bazaar_Confirm_PriceTooMuch";
				break;
			case ShopStockList.ModeSetupResult.None:
			case ShopStockList.ModeSetupResult.Unable:
			default:
				dlgType = DialogWindow.DlgType.YesNo;
				dlgMes = "MES_Bazaar_Confirm";
				break;
			}
		}

		// All three dialogs in this class share the same full-width, bottom-tail, forefront,
		// upward-entering layout.
		dlgWin_.SetFullWidth(true);

		dlgWin_.StartDialog(dlgType, dlgMes, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
			
		dlgWin_.SetPos(new Vector3(0, -400.0f, 0));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(false);
		dlgWin_.SetForefront(true);
		dlgWin_.SetTransparent(false);
		dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
	}

	private	void	StartAddOfferSlotConfirmDialog()
	{
		// Builds the slot purchase text from the count added (1) and its total price through
		// parser_. It shows this text with a Yes/No dialog whose Yes button uses the Important
		// style.
		int		currentSlots = PlayerDataHelper.GetCurrentTownMyOfferingSlots();
		int		increment = 1;
		int		totalPrice = BazaarData.GetOfferingSlotTotalPrice(currentSlots, currentSlots + increment);

	    parser_.SetPresetText(0, increment.ToString());
	    parser_.SetPresetText(1, totalPrice.ToString());

	    string dlgMessage = parser_.ParseText(TextMng.GetTextObj("MES_Bazaar_Item_AddSlot").GetDispText(0));
	    
		DialogYesNoParam diagParam = new DialogYesNoParam(dlgMessage, (string)null);

	    diagParam.yesButtonType = GameConst.CommonButtonType.Important;

		dlgWin_.SetFullWidth(true);
	    
		DialogWindow.DlgType	dlgType = DialogWindow.DlgType.YesNo;
		string					dlgMes = "MES_Bazaar_Confirm_AddSlot";
	    
		dlgWin_.StartDialog(dlgType, dlgMes, diagParam, null, null, string.Empty,string.Empty,0,0,true,true);
	    dlgWin_.SetPos(new Vector3(0,-400.0f, 0));
	    dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
	    dlgWin_.SetTailDisp(false);
	    dlgWin_.SetForefront(true);
	    dlgWin_.SetTransparent(false);
	    dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
	}
	
	private	void	StartAddOfferSlotNotifyDialog()
	{
		// Tells the player the slot count after the purchase, using an OK dialog.
		int		currentSlots = PlayerDataHelper.GetCurrentTownMyOfferingSlots();
	    dlgWin_.SetPresetText(0, currentSlots.ToString());

		dlgWin_.SetFullWidth(true);

		DialogWindow.DlgType	dlgType = DialogWindow.DlgType.OK;
		string					dlgMes = "MES_Bazaar_Notify_AddSlot";
	    
		dlgWin_.StartDialog(dlgType, dlgMes, null, null, null, string.Empty, string.Empty, 0, 0, true, true);

	    dlgWin_.SetPos(new Vector3(0, -400.0f, 0));
	    dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
	    dlgWin_.SetTailDisp(false);
	    dlgWin_.SetForefront(true);
	    dlgWin_.SetTransparent(false);
	    dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
	}

	/// <summary>
	/// スナップショット設定
	/// </summary>
	private void	SetupAndChangeStepToSnapshot()
	{
		// SE
		SoundManager.Play("KET01");

		// Uses the item on top of the detail stack. Nothing happens, apart from the sound, unless
		// its seller is found with both snapshot and face data received.
		EquipmentData	bazaarItem = null;
		
		if (selectItemEquipsForDetail_.Count > 0) {
			bazaarItem = selectItemEquipsForDetail_.Peek();
		}
		
		if (bazaarItem != null) {
			PlayerData			glomarsPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(bazaarItem.SellerID, string.Empty, true, false); // フルデータ
			// When the full player record lacks face data, it is copied from the rough record if
			// that one has it. This lets the snapshot open without another request.
			if (glomarsPlayer != null && !glomarsPlayer.FaceDataReceived) {
				PlayerData		roughDataPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(bazaarItem.SellerID, string.Empty, false, true);	// ラフデータ
				if (roughDataPlayer != null && roughDataPlayer.FaceDataReceived) {
					glomarsPlayer.FaceData = roughDataPlayer.FaceData;
					glomarsPlayer.FaceDataReceived = true;
				}
			}

			if (glomarsPlayer != null && glomarsPlayer.SnapshotReceived && glomarsPlayer.FaceDataReceived) {
				selectPlayerForDetail_ = glomarsPlayer;

				// The current step is pushed so that leaving the snapshot can return here.
				prevStepsForSnapshot_.Push(step_);
				SetupStep(Step.Common_Snapshot);
				return;
			}
		}
	}
}
}
