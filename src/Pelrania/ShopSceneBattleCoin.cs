/*
 * Fetches a list of coin-exchange items from the server and lets the player pick one, checks
 * inventory space, confirms with a dialog, sends the purchase, then refreshes inventory and
 * messages. A log effect plays under a fade before the list returns. ProcMain runs each frame and
 * branches on step_ and subStep_. SetupStep prepares the banner, stock list and dialog for a step
 * before ChangeStep switches to it. Network callbacks advance the sub-steps. The parsed items sit
 * in the static ItemList, which every instance shares and ProcUnload discards, so
 * GetCategorizedData works only while a fetched list is loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;


namespace Pelrania {

	public class ShopSceneBattleCoin : ShopSceneBase {

		/// <summary>
		/// One parsed exchange entry keyed in ItemList by the server's key;
		/// ParseBattleCoinExchangeItem fills it field by field rather than through the constructor.
		/// </summary>
		public struct BattleCoinExchangeItem {
			public string itemID;
			public int quantity;
			public int price;
			public int stock;
			public DateTime startDate;
			/// <summary>
			/// Nullable so an entry whose response has no endDate keeps null; the constructor below
			/// always sets a value because its parameter is not nullable.
			/// </summary>
			public DateTime? endDate;
			public float coefficientA;
			public float coefficientB;

			public BattleCoinExchangeItem(string _itemID, int _quantity, int _price, int _stock, DateTime _startDate, DateTime _endDate, float _coefficientA, float _coefficientB){
				itemID = _itemID;
				quantity = _quantity;
				price = _price;
				stock = _stock;
				startDate = _startDate;
				endDate = _endDate;
				coefficientA = _coefficientA;
				coefficientB = _coefficientB;
			}
		};

		// 交換アイテムリスト
		public static Dictionary<string, BattleCoinExchangeItem> ItemList{ get; private set;}			// アイテムリスト

		//==================================================================================
		//	メンバ変数
		//==================================================================================
		private int		selectPossessNum_;							// 購入を選択した、購入前の所有数

		//==================================================================================
		// メソッド
		//==================================================================================
		/**
         * @brief 初期化処理
         */
		public override void Init(){
			base.Init();

			selectPossessNum_	= 0;
		}
		
		/**
         * @brief 終了処理
         */
		public override void Term(){
			base.Term();
		}

		/**
         * @brief シーン開始
         */
		protected override void ProcStart(){
			// Resolves the shop from the current town and spot before loading starts.
			shopID_ = ShopDataHelper.GetShopID( townType_, spotType_);

			// ステップ別
			ChangeStep(Step.BattleCoin_Prepare);

			FadeMng.GetInstance().SetFadeRatio(-1.0f);

			// The scene waits in WaitLoad until the shared asset bundle is in memory; only the
			// load callback moves it on to Load.
			ChangeState(State.WaitLoad);
			
			DataLoader.LoadAssetBundleIntoMemory("town_Common", delegate()
			{
				ChangeState(State.Load);
			});
		}

		/**
         * @brief メイン
         */
		protected override void ProcMain(){
			switch(step_){
			// 準備
			case Step.BattleCoin_Prepare:
				switch(subStep_){
				// The net dialog opened here is closed in the response callback of sub-step 1, so
				// it stays up for the whole round trip.
				case 0:		// 交換アイテム取得(通信開始)
					NetServiceLocator.GetService().StartNetDialog();
					ChangeSubStep(1);
					break;
				case 1:		// 交換アイテム取得(API送信)
					{
						// The request is built and sent only once, because the step moves to
						// sub-step 2 straight away and stays idle there until the callback calls
						// SetupStep.
						NetRequest request = NetRequestFactory.BuildGetBattleCoinExchangeItemsRequest();
						request.Callback += delegate(IDictionary<string, object> response){
							NetServiceLocator.GetService().EndNetDialog();

							// 交換アイテムリストを取得
							ItemList = new Dictionary<string, BattleCoinExchangeItem>();
							if(response.ContainsKey("exchangeItems") && response["exchangeItems"] != null){
								IDictionary itemList = response["exchangeItems"] as IDictionary;
								foreach(var key in itemList.Keys){
									BattleCoinExchangeItem item = ParseBattleCoinExchangeItem(key.ToString(), itemList[key] as IDictionary);
									ItemList.Add(key.ToString(), item);
								}
							}

							// 商品選択ステップへ移行
							SetupStep(Step.BattleCoin_ItemSelect);
						};
						NetServiceLocator.GetService().SendRequest(request);

						ChangeSubStep(2);
						break;
					}
				case 2:		// 応答待ち
					break;
				}
				break;
				
			// 商品選択
			case Step.BattleCoin_ItemSelect:
				if(stockList_.IsDecide()){
					stockList_.ResetDecide();
					
					SoundManager.Play("KET01");

					// An equipment item needs a free slot, so a full inventory blocks it. Other
					// items are checked with their quantity, except the key item and wallpaper
					// ingredients, which are never checked here.
					bool addSlotShortage = false;
					{
						string itemID = stockList_.GetResultItemID();
						if(EquipmentData.IsValidID(itemID)){
							if(InventoryData.Inventory.IsUsedSlotFull()){
								addSlotShortage = true;
							}
						}
						else {
							if(!itemID.Equals(GameConst.KEY_ITEM_ID) && !itemID.Contains("ingredient_Wallpaper")){
								if(InventoryData.Inventory.IsUsedSlotOverWithItems(itemID, stockList_.GetResultItemQuantity())){
									addSlotShortage = true;
								}
							}
						}
					}
					if(addSlotShortage){
						// prevStep_ records where to come back to after the slot-expansion step.
						prevStep_ = step_;
						SetupStep(Step.Common_AddInventorySlot);
					}
					else {
						// Captures everything about the chosen row, plus the scroll position,
						// before the stock list is switched to confirm mode.
						selectItemID_		= stockList_.GetResultItemID();
						selectItemKey_		= stockList_.GetResultItemKey();
						selectItemEquip_	= stockList_.GetResultItemEquipmentData();
						selectItemPrice_	= stockList_.GetResultItemPrice();
						selectItemQuantity_	= stockList_.GetResultItemQuantity();
						selectPossessNum_	= stockList_.GetResultItemPossessNum();
						selectScrollPos_	= scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();	// スクロール情報はクリアしておいて、離脱イベントに委ねる

						// 確認へ
						SetupStep(Step.BattleCoin_ItemBuyConfirm);
					}
				}
				else if(stockList_.IsIconButtonDecide()){
					stockList_.ResetIconButtonDecide();

					SetupAndChangeStepToItemDetail();
				}
				break;

			// 購入確認
			case Step.BattleCoin_ItemBuyConfirm:
				// Only a Yes/No dialog answered with Decide proceeds. OK-type dialogs, used for
				// coin or stock shortage, always fall back to the list.
				if(dlgWin_.IsDialogEnd()){
					if(dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide){
						// [はい]・・・商品購入へ
						SetupStep(Step.BattleCoin_ItemBuyExecute);
					}
					else {
						// [いいえ]・・・一覧に戻る
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);

						SetupStep(Step.BattleCoin_ItemSelect);
					}
				}
				// 詳細画面に遷移
				else if(stockList_.IsIconButtonDecide()){
					stockList_.ResetIconButtonDecide();

					// Opens item detail from the confirm screen with an empty string and false,
					// unlike the no-argument call used from the list.
					SetupAndChangeStepToItemDetail(string.Empty, false);
				}
				break;

			// 商品購入実行
			case Step.BattleCoin_ItemBuyExecute:
				switch(subStep_){
				// Sub-steps: 0 sends the purchase, 1 waits for its reply, 2 waits for the
				// inventory reply, and 10 to 13 run the log effect.
				case 0:		// 商品購入(プレイヤー保存できているなら実行する)
					if(GameSave.IsPlayerIDValid()){
						NetRequest request = NetRequestFactory.BuildBuyBattleCoinExchangeItemsRequest(selectItemKey_);
						request.Block = true;
						// Runs on a successful purchase. It queues any timeline event, applies
						// completed quests, starts an inventory refresh, stores the new exchange
						// count and replaces the mailbox contents.
						request.Callback += delegate(IDictionary<string,object> response) {
							// 購入できた
							if(response.ContainsKey("event") && response["event"] != null){
								TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as IDictionary);
							}
							if(response.ContainsKey("completedQuests") && response["completedQuests"] != null){
								PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as IList);
							}

							// インベントリを取得する
							{
								// The inventory is fetched only after the purchase succeeds, so
								// the refreshed list includes the bought item. Its callback is
								// what moves the sequence on to the log effect at sub-step 10.
								NetRequest invRequest = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
								invRequest.Block = true;
								invRequest.Callback += delegate(IDictionary<string,object> response2){
									// インベントリをセットアップし直す
									TownSeqObj townSeqObj = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
									townSeqObj.SetupInventoryList();

									ChangeSubStep(10);
								};
								NetServiceLocator.GetService().SendRequest(invRequest);
							}

							// 交換回数の更新
							if(response.ContainsKey("battleCoinExchangeCount") && response["battleCoinExchangeCount"] != null){
								// Stores the server's exchange count against the purchased entry's
								// key; int.Parse throws if the value is not an integer string.
								InventoryData.Inventory.SetBattleCoinExchangeCount(selectItemKey_, int.Parse(response["battleCoinExchangeCount"].ToString()));
							}

							// メールボックスデータに反映
							if(response.ContainsKey("messages") && response["messages"] != null){
								// プレイヤーデータが読み込まれていない状態もありえるので、テンポラリの生成や保存に注意すること

								// いまのプレイヤーが保持しているメッセージはいったんクリア
								PlayerMng.GetInstance().MyPlayer.Messages.Clear();

								// 取得したメッセージを登録
								var messages = response["messages"] as IDictionary<string, object>;
								foreach(KeyValuePair<string, object> message in messages){
									// Each message status is parsed from its enum name; a name not
									// in MessageStatus makes Enum.Parse throw.
									PlayerMng.GetInstance().MyPlayer.Messages.Add(message.Key, (MessageStatus)System.Enum.Parse(typeof(MessageStatus), message.Value.ToString()));
								}

								// 未読メッセージを見直し
								PlayerMng.GetInstance().MyPlayer.SetupNewArrivalMessages();

								// メールボックスを再生成
								TownSeqObj townSeqObj = SequenceMng.GetTownSeqObj();
								// The mailbox list is rebuilt only when a town sequence is
								// current.
								if(townSeqObj != null){
									townSeqObj.GetMailboxScene().ReCreateMailList();
								}
							}

							ChangeSubStep(2);	// はい
						};
						// Acts only when the error carries a body and the player pressed Decide.
						// An expired-exchange error leaves the shop and any other error returns to
						// the list. In every other case the sub-step stays at 1.
						request.ErrorResultCallback += delegate(IDictionary<string, object> response, DialogWindow.DlgResult result) {
							if(response.ContainsKey("error") && response["error"] != null && result == DialogWindow.DlgResult.Decide){
								var error = (IDictionary)response["error"];
								var msgID = error["msgID"].ToString();

								// 交換期限切れの場合はショップから離脱する
								if(msgID.Equals(NetErrorMessage.ExpirationBattleCoinExchangeItem)){
									// コインショップから離脱する
									ChangeState(State.Leave);
								}
								else {
									SetupStep(Step.BattleCoin_ItemSelect);
								}
							}
						};
						NetServiceLocator.GetService().SendRequest(request);
						ChangeSubStep(1);	// API応答待ち
					}
					else {
						ChangeSubStep(10);	// ★プレイヤー保存未了の場合はここからはじめる
					}
					break;
				case 1:		// 商品購入API応答待ち
				case 2:		// ウェイト状態
					break;
					
				case 10:	// 購入LOG演出へ
					FadeMng.GetInstance().StartFade(-0.5f, 16);	// 黒オーバーレイ
					ChangeSubStep(11);
					break;
				case 11:
					// The purchase log is created only once the darkening fade has finished, so it
					// appears over a settled overlay.
					if(!FadeMng.GetInstance().IsFading()){
						// 購入演出LOG生成
						SetupBuyItemLog();
						SetLogFront(true);
						
						ChangeSubStep(12);
					}
					break;
				case 12:
					// Waits until the player has dismissed every log before sending it back behind
					// and fading the overlay out.
					if(!IsLogExist()){
						SetLogFront(false);
						
						FadeMng.GetInstance().StartFade(0.0f, 16);
						ChangeSubStep(13);
					}
					break;
				case 13:
					if(!FadeMng.GetInstance().IsFading()){
						// Restores the list scroll position captured when the item was selected,
						// since it was cleared on entering confirmation.
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);
						
						// 商品一覧に戻る
						SetupStep(Step.BattleCoin_ItemSelect);
					}				
					break;
				}
				break;
			}

			// The base update runs after this scene's step handling in every frame.
			base.ProcMain();
		}

		/**
         * @brief アンロード
         */
		protected override void ProcUnload(){
			base.ProcUnload();

			// アイテムリストを破棄
			if(ItemList != null){
				ItemList.Clear();
				ItemList = null;
			}
		}

		/**
         * @brief ナビゲーションボタンからコマンドを受信する
         * @param[in] id 押されたボタンID
         */
		public override void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id){
			// Buttons other than RETURN return early, so the base handler never sees them.
			if(id != HomeNaviBar.BTN_ID.RETURN){
				return;
			}

			switch(step_){
			// RETURN leaves the shop from the list. From confirmation it cancels the dialog and
			// goes back to the list at the saved scroll position; other steps pass it to the base
			// handler only.
			case Step.BattleCoin_ItemSelect:
				ChangeState(ShopSceneBase.State.Leave);
				break;
			case Step.BattleCoin_ItemBuyConfirm:
				dlgWin_.CancelDialog();
				
				scrollInfo_.Clear();
				scrollInfo_.SetScrollPos(selectScrollPos_);
				
				SetupStep(Step.BattleCoin_ItemSelect);
				break;
			}

			base.DoHomeNaviBarButtonCommand(id);
		}

		/**
         * @brief ステップセットアップ
         * @param[in] step 次のステップ
         * */
		protected override void SetupStep(Step step){
			// Scene-specific setup runs first, then the base setup, and the step switch comes
			// last.
			switch(step){
			// 商品選択へ
			case Step.BattleCoin_ItemSelect:
				{
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.BattleCoin_ItemList);
					
					stockList_.SetupMode(ShopStockList.Mode.BattleCoin_ItemList,
					                     townType_,
					                     spotType_);
					break;
				}
			// 購入確認へ
			case Step.BattleCoin_ItemBuyConfirm:
				{	
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					
					stockList_.SetupMode(ShopStockList.Mode.BattleCoin_ItemConfirm,
					                     townType_, 
					                     spotType_,
					                     selectItemID_,		// decide key.
					                     selectItemKey_,
					                     null,
					                     null,
					                     null,
					                     null,
					                     selectItemQuantity_,
					                     selectItemPrice_,	
					                     selectPossessNum_	
					                     );
					
					// The result of the confirm-mode setup decides which dialog opens, so
					// SetupMode must run before it.
					StartItemBuyConfirmDialog(stockList_.GetModeSetupResult());			// 購入確認ダイアログを開始
					break;
				}
			// 商品購入実行
			case Step.BattleCoin_ItemBuyExecute:
				// Nothing to prepare here, because sub-step 0 of ProcMain sends the purchase.
				break;
			}

			base.SetupStep(step);
			ChangeStep(step);
		}

		/**
         * @brief 交換アイテム情報をパース
         */
		private BattleCoinExchangeItem ParseBattleCoinExchangeItem(string id, IDictionary item){
			// Starts from the default value, so endDate stays null unless present. Missing or
			// unparsable required keys throw, and the dictionary key passed as id is not stored.
			BattleCoinExchangeItem battleCoinExchangeItem = new BattleCoinExchangeItem();

			battleCoinExchangeItem.itemID = item["itemId"].ToString();
			battleCoinExchangeItem.quantity = int.Parse(item["quantity"].ToString());
			battleCoinExchangeItem.price = int.Parse(item["price"].ToString());
			battleCoinExchangeItem.stock = int.Parse(item["stock"].ToString());
			battleCoinExchangeItem.startDate = DateTime.Parse(item["startDate"].ToString());
			if(item.Contains("endDate") && item["endDate"] != null){
				battleCoinExchangeItem.endDate = DateTime.Parse(item["endDate"].ToString());
			}
			battleCoinExchangeItem.coefficientA = float.Parse(item["coefficientA"].ToString());
			battleCoinExchangeItem.coefficientB = float.Parse(item["coefficientB"].ToString());

			return battleCoinExchangeItem;
		}
		
		/**
         * @brief アイテム購入LOG設定
         */
		private void SetupBuyItemLog()
		{
			if (log_ == null) 
			{
				return;
			}
			
			TimelineData timelineData = log_.GetLogTimelineData();
			timelineData.PlayerID = GameSave.PlayerID;
			timelineData.EventType = TimelineEventType.GetItem;
			timelineData.Date = DateTime.UtcNow;
			// Three parameters, matching the three slots filled below: item ID, resource name and
			// quantity.
			timelineData.ParamNum = 3;
			timelineData.Params[0].ParamType = TimelineParamType.ItemName;
			timelineData.Params[0].Value = selectItemID_;
			timelineData.Params[1].ParamType = TimelineParamType.ResourceName;
			// Uses the selected equipment's resource name when one was captured and otherwise
			// derives a standard name from the item ID.
			timelineData.Params[1].Value = selectItemEquip_ != null ? selectItemEquip_.ResourceName : EquipmentData.GetStandardResourceName(selectItemID_);
			timelineData.Params[2].ParamType = TimelineParamType.Num;
			timelineData.Params[2].Value = selectItemQuantity_.ToString();
			
			log_.RegisterLogTimeline();
		}
		
		/**
		 * @brief アイテム購入確認ダイアログ
		 * */
		private void StartItemBuyConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult){
			SetupConfirmDialogPresetText();

			// Preset slot 4 carries the price into the dialog text.
			dlgWin_.SetPresetText(4, selectItemPrice_.ToString());
			
			DialogWindow.DlgType dlgType;
			string message = string.Empty;

			// A coin or stock shortage opens an OK dialog that cannot proceed to purchase. A level
			// or job mismatch still allows Yes/No, with a warning message. A normal purchase of
			// more than one unit, such as quantity 5, uses the quantity message.
			switch(modeSetupResult){
			// 金額が足りない場合
			case ShopStockList.ModeSetupResult.GoldShortage:
				// OK
				dlgType = DialogWindow.DlgType.OK;
				message = "MES_BattleCoinShop_Confirm_Buy_PriceShortage";
				break;
				// 在庫が足りない場合
			case ShopStockList.ModeSetupResult.StockShortage:
				dlgType = DialogWindow.DlgType.OK;
				message = "MES_BattleCoinShop_Confirm_Buy_StockShortage";
				break;
				// 全体レベル不足の場合
			case ShopStockList.ModeSetupResult.AllLevelShortage:
			case ShopStockList.ModeSetupResult.AllJobExcluded:
				dlgType = DialogWindow.DlgType.YesNo;
				if(modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded){
					message = "MES_BattleCoinShop_Confirm_Buy_AllJobExcluded";
				}
				else {
					message = "MES_BattleCoinShop_Confirm_Buy_AllLevelShortage";
				}
				break;
				// 通常時
			case ShopStockList.ModeSetupResult.None:
			default:
				dlgType = DialogWindow.DlgType.YesNo;
				if(selectItemQuantity_ > 1){
					message = "MES_BattleCoinShop_Confirm_Buy_Quantity";
				}
				else {
					message = "MES_BattleCoinShop_Confirm_Buy";
				}
				break;
			}	

			dlgWin_.SetFullWidth(true);
			
			dlgWin_.StartDialog(dlgType, 
			                    message,
			                    null, null, null, 
			                    string.Empty, string.Empty,
			                    0, 0,
			                    true, true);
			
			dlgWin_.SetPos(new Vector3(0f, -400f, 0f));		// 画面下からの出現にあわせて、Yだけ変更
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		/**
         * @brief カテゴリ分類結果を取得する
         * @param[in] useEquipment		装備品を分類するかどうか
         * @param[in] useConsumable		消費アイテムを分類するかどうか
         * @param[in] useIngredient		素材アイテムを分類するかどうか
         * @param[in] useAccessory		装飾品を分類するかどうか
         * @return カテゴリ名ごとのアイテムIDリスト
         */
		public static Dictionary<string, List<string>> GetCategorizedData(bool useEquipment = true, 
		                                                                  bool useConsumable = true,
		                                                                  bool useIngredient = true,
		                                                                  bool useAccessory = true)
		{
			// Every enabled category gets a key even when its list is empty; Weapon and Protector
			// both depend on useEquipment.
			var results = new Dictionary<string, List<string>>();
			
			// すべてのアイテムIDのリストに変換
			var source = new List<string>();
			// Reads the shared static list, so it needs a completed fetch. An item ID used by two
			// entries appears twice in the output.
			foreach(var item in ItemList.Values)
			{
				source.Add (item.itemID);
			}
			
			// カテゴリ別に分類
			if(useEquipment)
			{
				// 武器
				results.Add("Weapon", source.Where(x => x.StartsWith("weapon_", StringComparison.OrdinalIgnoreCase)).ToList());
				// 防具
				results.Add("Protector", source.Where(x => x.StartsWith("armor_", StringComparison.OrdinalIgnoreCase) || x.StartsWith("shield_", StringComparison.OrdinalIgnoreCase)).ToList());
			}
			
			// 消費
			if(useConsumable)
			{
				results.Add("Consumable", source.Where(x => x.StartsWith("consumable_", StringComparison.OrdinalIgnoreCase)).ToList());
			}
			
			// 素材
			if(useIngredient)
			{
				results.Add("Ingredient", source.Where(x => x.StartsWith("ingredient_", StringComparison.OrdinalIgnoreCase)).ToList());
			}
			
			// 装飾品
			if(useAccessory)
			{
				results.Add("Accessory", source.Where(x => x.StartsWith("accessory_", StringComparison.OrdinalIgnoreCase)).ToList());
			}
			
			return results;
		}
	}
}
