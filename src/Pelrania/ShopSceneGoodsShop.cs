/*
 * Runs the goods shop scene as a step state machine with three flows: buying, selling one item,
 * and bundle selling several items at once. ProcMain runs every frame and polls the current step.
 * SetupStep runs once when a step is entered and prepares the banner, the stock list and any
 * confirm dialog. DoHomeNaviBarButtonCommand handles the back button and switches between single
 * and bundle sell. The action type and the bundle selection list are static, so the static helpers
 * can expose them to other code; Init creates the list, and ProcUnload nulls it and resets the
 * action to Buy. If used inventory slots are over capacity when the scene starts, the shop opens
 * straight into a sell-only mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Shop scene whose execute steps send add-items or remove-items requests and then reload the
	/// inventory before logging the result and returning to the selection list.
	/// </summary>
	public class ShopSceneGoodsShop : ShopSceneBase
	{
		/// <summary>
		/// アイテムの売却・一括売却赤字選択最大数.
		/// </summary>
		private const int BUNDLE_SELL_MAX = 100;

		// // // // // // // // // // // // // // // // // // // // // // // // //

		public enum GoodsShopActionType
		{
			/// <summary>
			/// Buy is the starting value of the static action field and the value ProcUnload
			/// restores.
			/// </summary>
			Buy = 0,
			Sell,
			BundleSell,
			Num
		}


		/// <summary>
		/// One bundle-sell selection; index is the stock list row, so two rows with the same item
		/// ID stay separate entries, and itemKey identifies a single piece of equipment.
		/// </summary>
		public struct BundleSellItemInfo
		{
			public string itemKey;
			public int quantity;
			public int index;
			public EquipmentData itemEquip;

			public BundleSellItemInfo(int _quantity, int _index, string _key = null, EquipmentData _itemEquip = null)
			{
				itemKey = _key;
				quantity = _quantity;
				index = _index;
				itemEquip = _itemEquip;
			}

			/// <summary>
			/// Two entries match only if itemKey, quantity and index all match; itemEquip is
			/// ignored. An entry stored with quantity 7 therefore does not match a lookup made with
			/// quantity 3. obj must be a BundleSellItemInfo.
			/// </summary>
			public override bool Equals(object obj)
			{
				BundleSellItemInfo that = (BundleSellItemInfo)obj;
				return itemKey.Equals(that.itemKey) && quantity == that.quantity && index == that.index;
			}

			/// <summary>
			/// Uses only index, which agrees with Equals because equal values always share an
			/// index.
			/// </summary>
			public override int GetHashCode()
			{
				return index;
			}
		}

		// // // // // // // // // // // // // // // // // // // // // // // // //

		public static List<KeyValuePair<string, BundleSellItemInfo>> BundleSellItems { get; private set; }

		/// <summary>
		/// Static so GetGoodsShopActionType can report the mode without an instance; the value
		/// stays set until ProcUnload.
		/// </summary>
		private static GoodsShopActionType selectGoodsShopActionType_ = GoodsShopActionType.Buy;
		/// <summary>
		/// Row index of the last chosen stock item; it becomes BundleSellItemInfo.index when bundle
		/// selections are toggled.
		/// </summary>
		private int selectItemIndex_ = 0;
		/// <summary>
		/// Set in ProcStart when used slots exceed capacity; while true, the user can only sell and
		/// can leave only once the inventory is back within limits.
		/// </summary>
		private bool isGoodsShopOnlyForSell_ = false;

		// // // // // // // // // // // // // // // // // // // // // //


		public ShopSceneGoodsShop()
		{
		}


		// 初期化.
		public override void Init()
		{
			// The flag is reset and a fresh empty list is created before the base init runs.
			isGoodsShopOnlyForSell_ = false;
			BundleSellItems = new List<KeyValuePair<string, BundleSellItemInfo>>();
			base.Init();
		}

		// 後始末.
		public override void Term()
		{
			// ProcUnload runs after the base cleanup and clears the static list and action type.
			base.Term();
			ProcUnload();
		}


		/// <summary>
		/// アイテム売却モードか.
		/// </summary>
		public override bool IsGoodsShopSell()
		{
			// True only on the sell selection step; the quantity and confirm steps return false
			// even in Sell mode.
			if(step_ == Step.GoodsShop_ItemSellSelect)
			{
				return selectGoodsShopActionType_ == GoodsShopActionType.Sell;
			}
			return false;
		}

		/// <summary>
		/// アイテム一括売却モードか.
		/// </summary>
		public override bool IsGoodsShopBundleSell()
		{
			if(step_ == Step.GoodsShop_ItemSellSelect)
			{
				return selectGoodsShopActionType_ == GoodsShopActionType.BundleSell;
			}
			return false;
		}


		/// <summary>
		/// コマンドが見れる状態か.
		/// </summary>
		public override bool IsCommandViewing()
		{
			// In sell-only mode on the sell list, commands stay hidden while slots are still over
			// capacity, so the user must sell until IsUsedSlotOver turns false. The back button
			// checks this same method.
			if(state_ == State.Main)
			{
				if(isGoodsShopOnlyForSell_ && step_ == Step.GoodsShop_ItemSellSelect)
				{
					bool isEnableBack = !InventoryData.Inventory.IsUsedSlotOver();
					if(!isEnableBack)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}


		// 開始.
		protected override void ProcStart()
		{
			shopID_ = ShopDataHelper.GetShopID(townType_, spotType_);

			// Only ChangeStep is used here because the UI is not created yet; ProcLoad repeats the
			// sell-only setup with SetupStep after ProcLoadCreate.
			isGoodsShopOnlyForSell_ = InventoryData.Inventory.IsUsedSlotOver();
			if(isGoodsShopOnlyForSell_)
			{
				// 所持スロットが満杯の場合は、売却のみの動作
				selectGoodsShopActionType_ = GoodsShopActionType.Sell;
				scrollInfo_.Clear();
				ChangeStep(Step.GoodsShop_ItemSellSelect);
			}

			// The scene stays in WaitLoad until the asset bundle callback moves it to Load.
			FadeMng.GetInstance().SetFadeRatio(-1.0f);
			ChangeState(State.WaitLoad);

			// 読み込み.
			DataLoader.LoadAssetBundleIntoMemory(
				"town_Common",
				delegate {
					ChangeState(State.Load);
				}
			);
		}

		// 読み込み.
		protected override void ProcLoad()
		{
			// UI objects must exist before SetupStep configures the stock list below.
			ProcLoadCreate();

			if(isGoodsShopOnlyForSell_)
			{
				// 所持スロットが満杯の場合は、売却のみの動作
				selectGoodsShopActionType_ = GoodsShopActionType.Sell;
				scrollInfo_.Clear();
				SetupStep(Step.GoodsShop_ItemSellSelect);
			}

			// Assumes the current sequence is the town sequence.
			TownSeqObj town = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			town.PlayBGM(true);
			ChangeState(State.Enter);
		}

		// 開放.
		protected override void ProcUnload()
		{
			base.ProcUnload();

			// The static action type and list outlive the instance, so they are reset here to keep
			// a later shop visit from inheriting them.
			selectGoodsShopActionType_ = GoodsShopActionType.Buy;
			if(BundleSellItems != null)
			{
				BundleSellItems.Clear();
				BundleSellItems = null;
			}
		}


		// メイン.
		protected override void ProcMain()
		{
			// Each case handles input for one step; base.ProcMain runs after the switch on every
			// frame.
			switch(step_) {
				case Step.TopMenu:
					// SELECT_00 starts the buy flow through shop data preparation; SELECT_01 goes
					// straight to the sell list.
					for(int i = 0; i < (int)ShopMenu.BTN_ID.NUM; i++) {
						if(menu_.IsButtonDecide((ShopMenu.BTN_ID)i)) {
							menu_.ResetAllButton();
							SoundManager.Play("KET02");
							if (i == (int)ShopMenu.BTN_ID.SELECT_00) {
								selectGoodsShopActionType_ = GoodsShopActionType.Buy;
								SetupStep( Step.GoodsShop_Prepare );
							} else if (i == (int)ShopMenu.BTN_ID.SELECT_01) {
								scrollInfo_.Clear();
								selectGoodsShopActionType_ = GoodsShopActionType.Sell;
								SetupStep(Step.GoodsShop_ItemSellSelect);
							}
						}
					}
					break;

				case Step.GoodsShop_Prepare:
					// Substep 0 uses cached shop data if it exists, otherwise sends a blocking
					// request; substep 1 polls until the data arrives; substep 2 opens the buy
					// list. With cached data the flow is 0 then 2.
					switch(subStep_) {
						case 0:
							if(ShopData.ValidDataExists(shopID_)) {
								ChangeSubStep(2);
							} else {
								NetRequest request = NetRequestFactory.BuildGetShopRequest(shopID_);
								request.Block = true;
								NetServiceLocator.GetService().SendRequest(request);
								ChangeSubStep(1);
							}
							break;
						case 1:
							if(ShopData.ValidDataExists(shopID_)) {
								ChangeSubStep(2);
							}
							break;

						case 2:
							scrollInfo_.Clear();
							SetupStep(Step.GoodsShop_ItemBuySelect);
							break;
					}
					break;

				case Step.GoodsShop_ItemBuySelect:
				case Step.GoodsShop_ItemSellSelect:
					if(stockList_.IsDecide()) {
						stockList_.ResetDecide();

						if(selectGoodsShopActionType_ == GoodsShopActionType.Buy)
						{
							SoundManager.Play("KET01");
							// Equipment is checked with IsUsedSlotFull and other items with
							// IsUsedSlotOverWithItems for one unit; either failure saves prevStep_
							// and sends the user to the add-slot step instead of confirming.
							bool addSlotFlag = false;
							string resultItemID = stockList_.GetResultItemID();
							if(EquipmentData.IsValidID(resultItemID))
							{
								if(InventoryData.Inventory.IsUsedSlotFull()) {
									// 装備申請バック満杯.
									addSlotFlag = true;
								}
							}
							else
							{
								if(InventoryData.Inventory.IsUsedSlotOverWithItems(resultItemID, 1))
								{
									// アイテム申請バック満杯.
									addSlotFlag = true;
								}
							}
							if(addSlotFlag)
							{
								prevStep_ = step_;
								SetupStep(Step.Common_AddInventorySlot);
								// This break leaves the whole step switch, skipping the sell-only
								// add-button check below, but base.ProcMain still runs.
								break;
							}
							selectItemID_ = stockList_.GetResultItemID();
							selectItemKey_ = stockList_.GetResultItemKey();
							selectItemIndex_ = stockList_.GetResultItemIndex();
							selectItemEquip_ = stockList_.GetResultItemEquipmentData();
							selectItemQuantity_ = 1;
							selectScrollPos_ = scrollInfo_.GetScrollPos();
							scrollInfo_.Clear();
							SetupStep(Step.GoodsShop_ItemBuyConfirm);
						}
						else if (!string.IsNullOrEmpty(stockList_.GetResultItemID()) && !stockList_.IsResultItemGrayOut())
						{
							SoundManager.Play("KET01");
							selectScrollPos_ = scrollInfo_.GetScrollPos();
							selectItemID_ = stockList_.GetResultItemID();
							selectItemKey_ = stockList_.GetResultItemKey();
							selectItemIndex_ = stockList_.GetResultItemIndex();
							selectItemEquip_ = stockList_.GetResultItemEquipmentData();
							selectItemQuantity_ = 1;
							// Equipment, accessories and items held once need no quantity step. In
							// Sell mode they go straight to confirm; in bundle mode they are
							// toggled with quantity 1.
							if(EquipmentData.IsValidID(selectItemID_) || AccessoryItemData.IsValidID(selectItemID_) || InventoryData.Inventory.GetPossessNum(selectItemID_) <= 1)
							{
								if(selectGoodsShopActionType_ == GoodsShopActionType.Sell) {
									scrollInfo_.Clear();
									SetupStep(Step.GoodsShop_ItemSellConfirm);
								} else {
									BundleSellItemInfo info = new BundleSellItemInfo(selectItemQuantity_, selectItemIndex_, selectItemKey_, selectItemEquip_);
									BundleSellItemTouchProc(info);
									// Re-running SetupMode redraws the list so it reflects the
									// changed bundle selection.
									stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellSelect, townType_, spotType_, null, null, null, null, null, null);
								}
							}
							else
							{
								if(selectGoodsShopActionType_ == GoodsShopActionType.Sell) {
									scrollInfo_.Clear();
									SetupStep(Step.GoodsShop_ItemSellQuantity);
								} else {
									// A stack in bundle mode is toggled with its full possessed
									// count; for example, holding 7 herbs adds one entry with
									// quantity 7.
									BundleSellItemInfo info = new BundleSellItemInfo(stockList_.GetResultItemPossessNum(), selectItemIndex_, selectItemKey_, selectItemEquip_);
									BundleSellItemTouchProc(info);
									stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellSelect, townType_, spotType_, null, null, null, null, null, null);
								}
							}
						}
					} else if(stockList_.IsIconButtonDecide()) {
						stockList_.ResetIconButtonDecide();
						SetupAndChangeStepToItemDetail(string.Empty, false, false);
					}

					if(selectGoodsShopActionType_ == GoodsShopActionType.Sell)
					{
						if(isGoodsShopOnlyForSell_)
						{
							// Only sell-only mode offers the add-slot button on this screen;
							// prevStep_ lets that step return here.
							if(stockList_.IsAddButtonDecide())
							{
								stockList_.ResetAddButtonDecide();
								SoundManager.Play("KET02");
								prevStep_ = step_;
								SetupStep(Step.Common_AddInventorySlotByButton);
								break;
							}
						}
					}
					break;

				case Step.GoodsShop_ItemSellQuantity:
					if(stockList_.IsDecide()) {
						stockList_.ResetDecide();
						SoundManager.Play("KET01");
						// The chosen quantity feeds the confirm dialog text and the remove
						// request.
						selectItemQuantity_ = stockList_.GetResultItemQuantity();
						quantityScrollPos_ = scrollInfo_.GetScrollPos();
						scrollInfo_.Clear();
						SetupStep(Step.GoodsShop_ItemSellConfirm);
					} else if(stockList_.IsIconButtonDecide()) {
						stockList_.ResetIconButtonDecide();
						SetupAndChangeStepToItemDetail(string.Empty, false, false);
					}
					break;

				case Step.GoodsShop_ItemBuyConfirm:
				case Step.GoodsShop_ItemSellConfirm:
					if(dlgWin_.IsDialogEnd()) {
						// Proceeds only on Decide in a YesNo dialog; OK-type dialogs such as gold
						// shortage or equipped always fall into the cancel branch.
						if(dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
							if(selectGoodsShopActionType_ == GoodsShopActionType.Buy)
							{
								SetupStep(Step.GoodsShop_ItemBuyExecute);
							} else {
								SetupStep(Step.GoodsShop_ItemSellExecute);
							}
						} else {
							if(selectGoodsShopActionType_ == GoodsShopActionType.Buy)
							{
								scrollInfo_.Clear();
								scrollInfo_.SetScrollPos(selectScrollPos_);
								SetupStep(Step.GoodsShop_ItemBuySelect);
							} else
							{
								// Repeats the single-unit test from selection so that cancel
								// returns to the screen the user came from, with its own saved
								// scroll position.
								if(EquipmentData.IsValidID(selectItemID_) || AccessoryItemData.IsValidID(selectItemID_) || InventoryData.Inventory.GetPossessNum(selectItemID_) <= 1)
								{
									scrollInfo_.Clear();
									scrollInfo_.SetScrollPos(selectScrollPos_);
									SetupStep(Step.GoodsShop_ItemSellSelect);
								}
								else
								{
									scrollInfo_.Clear();
									scrollInfo_.SetScrollPos(quantityScrollPos_);
									SetupStep(Step.GoodsShop_ItemSellQuantity);
								}
							}
						}
					} else if(stockList_.IsIconButtonDecide()) {
						stockList_.ResetIconButtonDecide();
						SetupAndChangeStepToItemDetail(string.Empty, false, false);
					}
					break;

				case Step.GoodsShop_ItemBundleSellConfirm:
					// Yes goes to the shared sell execute step, which reads the bundle list
					// because the action type is BundleSell.
					if(dlgWin_.IsDialogEnd()) {
						if(dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
							SetupStep(Step.GoodsShop_ItemSellExecute);
						} else {
							scrollInfo_.Clear();
							scrollInfo_.SetScrollPos(selectScrollPos_);
							SetupStep(Step.GoodsShop_ItemSellSelect);
						}
					} else if(stockList_.IsIconButtonDecide()) {
						stockList_.ResetIconButtonDecide();
						SetupAndChangeStepToItemDetail(string.Empty, false, false);
					}
					break;

				case Step.GoodsShop_ItemBuyExecute:
				case Step.GoodsShop_ItemSellExecute:
					// Substep 0 sends the request, 1 waits for its response, 2 waits for the
					// inventory reload, and 10 to 13 fade out, show the log, fade back and return
					// to the list.
					switch(subStep_) {
						case 0:
							// Without a valid player ID the network step is skipped and only the
							// fade and log sequence runs.
							if(GameSave.IsPlayerIDValid()) {

								Dictionary<string, int> addItems = null;
								Dictionary<string, string> addKeyItems = null;
								// Items with a key are sent by key to ID; other items are sent by
								// ID to quantity, so only one of the two dictionaries is created.
								if(selectGoodsShopActionType_ != GoodsShopActionType.BundleSell) {
									if(!string.IsNullOrEmpty(selectItemKey_)) {
										addKeyItems = new Dictionary<string, string>();
										addKeyItems.Add(selectItemKey_, selectItemID_);
									} else {
										addItems = new Dictionary<string, int>();
										addItems.Add(selectItemID_, selectItemQuantity_);
									}
								} else {
									// Bundle equipment goes in by itemKey; other items are summed
									// per ID, so two entries of the same ID with 3 and 4 send 7.
									addKeyItems = new Dictionary<string, string>();
									addItems = new Dictionary<string, int>();
									foreach(KeyValuePair<string, BundleSellItemInfo> item in BundleSellItems) {
										if(EquipmentData.IsValidID(item.Key)) {
											addKeyItems.Add(item.Value.itemKey, item.Key);
										} else {
											if(!addItems.ContainsKey(item.Key)) {
												addItems.Add(item.Key, item.Value.quantity);
											} else {
												addItems[item.Key] = addItems[item.Key] + item.Value.quantity;
											}
										}
									}
								}

								NetRequest request;
								// Buy adds items; both Sell and BundleSell remove them.
								if(selectGoodsShopActionType_ == GoodsShopActionType.Buy)
								{
									request = NetRequestFactory.BuildAddItemsRequest(GameSave.PlayerID, addItems, addKeyItems, 
										shopID_);
								}
								else
								{
									request = NetRequestFactory.BuildRemoveItemsRequest(GameSave.PlayerID, addItems, addKeyItems,
										shopID_);
								}
								request.Block = true;

								// After the response, events and completed quests are applied,
								// then the inventory is fetched again; that second callback
								// rebuilds the town inventory list and moves to substep 10.
								request.Callback += (IDictionary<string, object> response) => {
									if(response.ContainsKey("event") && response["event"] != null) {
										TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as IDictionary, true);
									}
									if(response.ContainsKey("completedQuests") && response["completedQuests"] != null) {
										PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as IList);
									}

									NetRequest getInventoryRequest = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
									getInventoryRequest.Block = true;

									getInventoryRequest.Callback += (IDictionary<string, object> invResponse) => {
										TownSeqObj town = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
										town.SetupInventoryList();
										ChangeSubStep(10);
									};

									NetServiceLocator.GetService().SendRequest(getInventoryRequest);
									ChangeSubStep(2);
								};
								NetServiceLocator.GetService().SendRequest(request);
								// Substep 1 only waits; the response callback advances it to 2.
								ChangeSubStep(1);
							} else {
								ChangeSubStep(10);
							}
							break;
						case 1:
						case 2:
							break;
						
						case 10:
							// Dims the screen before the log appears.
							FadeMng.GetInstance().StartFade(-0.5f, 16);
							ChangeSubStep(11);
							break;
						case 11:
							if(!FadeMng.GetInstance().IsFading()) {
								// The log reads the current selection or bundle count, so the
								// bundle list is cleared only after the log is built.
								SetupBuySellItemLog(selectGoodsShopActionType_);
								SetLogFront(true);

								if(selectGoodsShopActionType_ == GoodsShopActionType.BundleSell) {
									BundleSellItems.Clear();
								}

								ChangeSubStep(12);
							}
							break;
						case 12:
							// Waits until the log is dismissed before fading back in.
							if(!IsLogExist()) {
								SetLogFront(false);
								FadeMng.GetInstance().StartFade(0f, 16);
								ChangeSubStep(13);
							}
							break;
						case 13:
							if(!FadeMng.GetInstance().IsFading()) {
								scrollInfo_.Clear();
								scrollInfo_.SetScrollPos(selectScrollPos_);
								// Returns to the list the action started from and restores the
								// scroll position saved at selection.
								if(selectGoodsShopActionType_ == GoodsShopActionType.Buy) {
									SetupStep(Step.GoodsShop_ItemBuySelect);
								} else {
									SetupStep(Step.GoodsShop_ItemSellSelect);
								}
							}
							break;
					}
					break;
			}

			base.ProcMain();
		}


		// ホームナビボタン選択時の処理.
		public override void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			// Back moves one screen up from the current step, or leaves the scene from the top
			// menu.
			if(id == HomeNaviBar.BTN_ID.BACK)
			{
				switch(step_)
				{
					case Step.TopMenu:
						ChangeState(State.Leave);
						break;
					case Step.GoodsShop_ItemBuySelect:
					case Step.GoodsShop_ItemSellSelect:
						// In sell-only mode the shop can only be left, and only once
						// IsCommandViewing reports the slots are back within limits.
						if(step_ == Step.GoodsShop_ItemSellSelect && isGoodsShopOnlyForSell_)
						{
							// 所持スロットが満杯の場合は、売却のみの動作.
							if(IsCommandViewing()) {
								ChangeState(State.Leave);
							}
						}
						else
						{
							// Leaving the sell list drops any bundle selections and returns the
							// mode to single sell.
							if(step_ == Step.GoodsShop_ItemSellSelect)
							{
								// 一括売却モードの選択アイテム保持リストのクリア.
								BundleSellItems.Clear();
								// 売却モードを直接修正.
								selectGoodsShopActionType_ = GoodsShopActionType.Sell;
							}
							SetupStep(Step.TopMenu);
						}
						break;
					case Step.GoodsShop_ItemBuyConfirm:
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);
						dlgWin_.CancelDialog();
						SetupStep(Step.GoodsShop_ItemBuySelect);
						break;
					case Step.GoodsShop_ItemSellQuantity:
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);
						SetupStep(Step.GoodsShop_ItemSellSelect);
						break;
					case Step.GoodsShop_ItemSellConfirm:
						// The same single-unit test as selection picks between the sell list and
						// the quantity step.
						if(EquipmentData.IsValidID(selectItemID_) || AccessoryItemData.IsValidID(selectItemID_) || InventoryData.Inventory.GetPossessNum(selectItemID_) <= 1)
						{
							scrollInfo_.Clear();
							scrollInfo_.SetScrollPos(selectScrollPos_);
							dlgWin_.CancelDialog();
							SetupStep(Step.GoodsShop_ItemSellSelect);
						}
						else
						{
							scrollInfo_.Clear();
							scrollInfo_.SetScrollPos(quantityScrollPos_);
							dlgWin_.CancelDialog();
							SetupStep(Step.GoodsShop_ItemSellQuantity);
						}
						break;
					case Step.GoodsShop_ItemBundleSellConfirm:
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);
						dlgWin_.CancelDialog();
						SetupStep(Step.GoodsShop_ItemSellSelect);
						break;
				}
			}
			// 一括売却モードへ切り替え.
			else if(id == HomeNaviBar.BTN_ID.BUNDLE_SELL)
			{
				// Only the mode changes; the step stays on the sell list, so the next row touch
				// toggles a bundle entry.
				selectGoodsShopActionType_ = GoodsShopActionType.BundleSell;
			}
			// 一括売却モードを解除.
			else if(id == HomeNaviBar.BTN_ID.ONE_SELL)
			{
				// Re-entering the sell step redraws the list without bundle marks.
				BundleSellItems.Clear();
				selectGoodsShopActionType_ = GoodsShopActionType.Sell;
				SetupStep(Step.GoodsShop_ItemSellSelect);
			}
			// 一括売却の確認画面へ遷移.
			else if(id == HomeNaviBar.BTN_ID.BUNDLE_SELL_EXE)
			{
				// Saves the scroll position so that canceling the bundle confirm restores it.
				selectScrollPos_ = scrollInfo_.GetScrollPos();
				scrollInfo_.Clear();
				SetupStep(Step.GoodsShop_ItemBundleSellConfirm);
			}
			// The base handler runs for every button id after the shop-specific handling.
			base.DoHomeNaviBarButtonCommand(id);
		}


		/// <summary>
		/// ステップが変更されたとき1度のみ実行する処理.
		/// </summary>
		protected override void SetupStep(Step step)
		{
			// Prepares the UI for the new step; base.SetupStep and ChangeStep run afterwards, so
			// step_ still holds the previous step during this switch.
			switch(step) {
				case Step.TopMenu:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					menu_.SetupShopInfo(townType_, spotType_);
					break;
				case Step.GoodsShop_Prepare:
					break;
				case Step.GoodsShop_ItemBuySelect:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemBuySelect);
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemBuySelect, townType_, spotType_, null, null, null, null, null, null);
					break;
				case Step.GoodsShop_ItemBuyConfirm:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemBuyConfirm, townType_, spotType_, selectItemID_, selectItemKey_, null, null, null, null);
					// The dialog text depends on the result computed by the SetupMode call just
					// before it, so the order matters.
					StartItemBuySellConfirmDialog(stockList_.GetModeSetupResult());
					break;
				case Step.GoodsShop_ItemBuyExecute:
					break;
				case Step.GoodsShop_ItemSellSelect:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemSellSelect);
					// The only-for-sell list mode shows the add-slot button.
					if(isGoodsShopOnlyForSell_)
					{
						// 所持スロットが満杯の場合は、売却追加ボタンの表示あり.
						stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellSelect_OnlyForSell, townType_, spotType_, null, null, null, null, null, null);
					}
					else
					{
						stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellSelect, townType_, spotType_, null, null, null, null, null, null);
					}
					break;
				case Step.GoodsShop_ItemSellQuantity:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemSellQuantity);
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellQuantity, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null);
					break;
				case Step.GoodsShop_ItemSellConfirm:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_);
					StartItemBuySellConfirmDialog(stockList_.GetModeSetupResult());
					break;
				case Step.GoodsShop_ItemBundleSellConfirm:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					// The selected-item fields come from the last row touched; the dialog's total
					// comes from the bundle list.
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemBundleSellConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_);
					StartItemBuySellConfirmDialog(stockList_.GetModeSetupResult());
					break;
				case Step.GoodsShop_ItemSellExecute:
					break;
			}

			base.SetupStep(step);

			ChangeStep(step);
		}

		// 所持アイテム情報を常時表示するかどうか.
		protected override bool IsInventoryBannerUse()
		{
			bool ret;
			// The base decision takes priority; this shop additionally shows the inventory banner
			// on the sell list.
			ret = base.IsInventoryBannerUse();
			if(ret)
			{
				return ret;
			}
			switch(step_)
			{
				case Step.GoodsShop_ItemSellSelect:
					return true;
			}
			return false;
		}


		// 購入・売却ログ情報設定処理.
		private void SetupBuySellItemLog(GoodsShopActionType actionType)
		{
			// Does nothing without a log object. Single buy or sell logs item name, resource name
			// and quantity; bundle sell logs only the total unit count.
			if(log_ == null) {
				return;
			}
			TimelineData timelineData = log_.GetLogTimelineData();
			timelineData.PlayerID = GameSave.PlayerID;
			if(actionType == GoodsShopActionType.Buy) {
				timelineData.EventType = TimelineEventType.BuyItem;
			} else {
				timelineData.EventType = (actionType == GoodsShopActionType.Sell) ? TimelineEventType.SellItem : TimelineEventType.BundleSellItem;
			}
			timelineData.Date = DateTime.UtcNow;
			if(timelineData.EventType != TimelineEventType.BundleSellItem) {
				timelineData.ParamNum = 3;
				timelineData.Params[0].ParamType = TimelineParamType.ItemName;
				timelineData.Params[0].Value = selectItemID_;
				timelineData.Params[1].ParamType = TimelineParamType.ResourceName;
				// Prefers the resource name of the selected equipment instance and otherwise falls
				// back to the standard one for the ID.
				timelineData.Params[1].Value = (selectItemEquip_ != null) ? selectItemEquip_.ResourceName : EquipmentData.GetStandardResourceName(selectItemID_);
				timelineData.Params[2].ParamType = TimelineParamType.Num;
				timelineData.Params[2].Value = selectItemQuantity_.ToString();
			} else {
				timelineData.ParamNum = 1;
				timelineData.Params[0].ParamType = TimelineParamType.Num;
				timelineData.Params[0].Value = GetBundleSellItemNum().ToString();
			}

			log_.RegisterLogTimeline();
		}


		// アイテムの購入・売却確認ダイアログスタート.
		private void StartItemBuySellConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult)
		{
			// 定型文設定.
			SetupConfirmDialogPresetText();

			// The preset text is set first; the job-name branch then overrides preset 2 and the
			// bundle branch overrides preset 0.
			DialogWindow.DlgType type;
			string mes = string.Empty;
			switch(modeSetupResult) {
				// Equipped and GoldShortage use OK dialogs, which ProcMain treats as a cancel.
				case ShopStockList.ModeSetupResult.Equipped:
					type = DialogWindow.DlgType.OK;
					mes = "MES_GoodsShop_Confirm_Sell_Equipped";
					break;
				case ShopStockList.ModeSetupResult.GoldShortage:
					type = DialogWindow.DlgType.OK;
					mes = "MES_GoodsShop_Confirm_Buy_GoldShortage";
					break;
				case ShopStockList.ModeSetupResult.CurLevelShortage:
				case ShopStockList.ModeSetupResult.CurJobExcluded:
				{
					// The job name comes from the text key "MES_Job_" plus the player's job, and
					// is only set when a player exists.
					PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
					if(myPlayer != null) {
						// 装備条件職業名を定型文テキストパラメータに利用.
						dlgWin_.SetPresetText(2, TextMng.GetTextObj("MES_Job_" + myPlayer.Job).GetDispText());
					}
					type = DialogWindow.DlgType.YesNo;
					if(modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
						mes = "MES_GoodsShop_Confirm_Buy_CurJobExcluded";
					} else {
						mes = "MES_GoodsShop_Confirm_Buy_CurLevelShortage";
					}
					break;
				}
				case ShopStockList.ModeSetupResult.AllLevelShortage:
				case ShopStockList.ModeSetupResult.AllJobExcluded: {
					type = DialogWindow.DlgType.YesNo;
					if(modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
						mes = "MES_GoodsShop_Confirm_Buy_AllJobExcluded";
					} else {
						mes = "MES_GoodsShop_Confirm_Buy_AllLevelShortage";
					}
					break;
				}
				// Covers None, Unable and any other result with the normal buy or sell message.
				case ShopStockList.ModeSetupResult.None:
				case ShopStockList.ModeSetupResult.Unable:
				default: {
					type = DialogWindow.DlgType.YesNo;
					if(selectGoodsShopActionType_ == GoodsShopActionType.Buy)
					{
						if(selectItemQuantity_ > 1)
						{
							mes = "MES_GoodsShop_Confirm_Buy_Quantity";
						} else
						{
							mes = "MES_GoodsShop_Confirm_Buy";
						}
					}
					else if(selectGoodsShopActionType_ == GoodsShopActionType.BundleSell) {
						// Each entry's price is half the unit price rounded up, multiplied by
						// quantity for consumables and ingredients but counted once for equipment
						// and accessories. For example, price 15 with quantity 4 gives ceil(7.5) =
						// 8, times 4 = 32.
						int itemSellPriceHalv = 0;
						for(int i = 0; i < BundleSellItems.Count; i++) {
							int _halfPrice = 0;
							int _num = 1;
							if(EquipmentData.IsValidID(BundleSellItems[i].Key)) {
								EquipmentData equipment = BundleSellItems[i].Value.itemEquip;
								_halfPrice = Mathf.CeilToInt((float)equipment.Price * 0.5f);
							} else if(ConsumableItemData.IsValidID(BundleSellItems[i].Key)) {
								ConsumableItemData data = DataLoader.GetData<ConsumableItemData>(BundleSellItems[i].Key);
								_halfPrice = Mathf.CeilToInt((float)data.Price * 0.5f) * BundleSellItems[i].Value.quantity;
							} else if(IngredientItemData.IsValidID(BundleSellItems[i].Key)) {
								IngredientItemData data = DataLoader.GetData<IngredientItemData>(BundleSellItems[i].Key);
								_halfPrice = Mathf.CeilToInt((float)data.Price * 0.5f) * BundleSellItems[i].Value.quantity;
							} else if(AccessoryItemData.IsValidID(BundleSellItems[i].Key)) {
								AccessoryItemData data = DataLoader.GetData<AccessoryItemData>(BundleSellItems[i].Key);
								_halfPrice = Mathf.CeilToInt((float)data.Price * 0.5f);
							}
							// The minimum of 1 applies to the entry total, so a price of 0, or an
							// ID matching none of the types, still adds 1.
							if (_halfPrice < 1)
							{
								_halfPrice = 1;
							}
							itemSellPriceHalv += _halfPrice * _num;
						}
						dlgWin_.SetPresetText(0, itemSellPriceHalv.ToString());
						mes = "MES_GoodsShop_Confirm_BundleSell";
					}
					else
					{
						if(selectItemQuantity_ > 1)
						{
							mes = "MES_GoodsShop_Confirm_Sell_Quantity";
						} else
						{
							mes = "MES_GoodsShop_Confirm_Sell";
						}
					}
					break;
				}
			}

			// Layout is applied after StartDialog; the bundle max dialog uses the same settings.
			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(type, mes);
			dlgWin_.SetPos(new Vector3(0f, -400f, 0f));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		/// <summary>
		/// アイテム購入・売却行動に関する情報.
		/// </summary>
		public static GoodsShopActionType GetGoodsShopActionType()
		{
			return selectGoodsShopActionType_;
		}


		/// <summary>
		/// 一括売却で選択したアイテム数量取得.
		/// </summary>
		public static int GetBundleSellItemQuantity(string id, BundleSellItemInfo info)
		{
			// A match requires full info equality, after which the quantity of the first entry
			// with the same ID is returned.
			if(BundleSellItems == null || string.IsNullOrEmpty(id) || !IsContainsBundleSellItem(id, info)) {
				return 0;
			}
			
			for(int i = 0; i < BundleSellItems.Count; i++) {
				if(BundleSellItems[i].Key.Equals(id)) {
					return BundleSellItems[i].Value.quantity;
				}
			}
			return 0;
		}

		/// <summary>
		/// 一括売却アイテムが存在するか.
		/// </summary>
		public static bool IsContainsBundleSellItem(string id, BundleSellItemInfo info)
		{
			// Entries match on ID plus the info Equals, so key, quantity and index must all agree.
			if(BundleSellItems == null || string.IsNullOrEmpty(id)) {
				return false;
			}
			for(int i = 0; i < BundleSellItems.Count; i++) {
				if(BundleSellItems[i].Key.Equals(id)) {
					if(BundleSellItems[i].Value.Equals(info)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 一括売却アイテムの登録.
		/// </summary>
		public static void SetBundleSellItem(string id, BundleSellItemInfo value)
		{
			if(BundleSellItems == null || string.IsNullOrEmpty(id)) {
				return;
			}

			// 存在確認.
			RemoveBundleSellItem(id, value);
			BundleSellItems.Add(new KeyValuePair<string, BundleSellItemInfo>(id, value));
		}

		/// <summary>
		/// 一括売却アイテムの削除.
		/// </summary>
		public static void RemoveBundleSellItem(string id, BundleSellItemInfo info)
		{
			if(BundleSellItems == null || string.IsNullOrEmpty(id)) {
				return;
			}
			for(int i = 0; i < BundleSellItems.Count; i++) {
				if(BundleSellItems[i].Key.Equals(id)) {
					if(BundleSellItems[i].Value.Equals(info)) {
						// Removes the first equal entry and stops, so at most one entry goes per
						// call.
						BundleSellItems.Remove(BundleSellItems[i]);
						break;
					}
				}
			}
		}

		/// <summary>
		/// 一括売却アイテムの合計数を返す.
		/// </summary>
		private int GetBundleSellItemNum()
		{
			// Equipment and accessories count 1 per entry, and other items add their quantity; a
			// sword plus 7 herbs gives 8.
			if(BundleSellItems == null) {
				return 0;
			}

			int num = 0;
			for(int i = 0; i < BundleSellItems.Count; i++) {
				string itemID = BundleSellItems[i].Key;
				if(EquipmentData.IsValidID(itemID) || AccessoryItemData.IsValidID(itemID)) {
					num += 1;
				} else {
					num += BundleSellItems[i].Value.quantity;
				}
			}
			return num;
		}

		/// <summary>
		/// 一括アイテム売却で選択対象のアイテム.
		/// </summary>
		private void BundleSellItemTouchProc(BundleSellItemInfo info)
		{
			// Toggles the touched row: a new entry is added while under the entry cap, otherwise a
			// warning dialog appears; an entry already present is removed.
			if(!IsContainsBundleSellItem(selectItemID_, info)) {
				if(BundleSellItems.Count < BUNDLE_SELL_MAX) {
					BundleSellItems.Add(new KeyValuePair<string, BundleSellItemInfo>(selectItemID_, info));
				} else {
					StartBundleSellItemsMaxDialog();
				}
			} else {
				RemoveBundleSellItem(selectItemID_, info);
			}
		}

		/// <summary>
		/// 一括アイテム売却ができる赤字商品最大数を超えた警告ダイアログを表示.
		/// </summary>
		private void StartBundleSellItemsMaxDialog()
		{
			// An OK-only warning, shown with the same layout as the confirm dialog.
			DialogWindow.DlgType type = DialogWindow.DlgType.OK;
			string mes = "MES_GoodsShop_Dialog_BundleSellMax";

			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(type, mes);
			dlgWin_.SetPos(new Vector3(0f, -400f, 0f));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

	}
}
