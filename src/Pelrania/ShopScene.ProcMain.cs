/*
 * Drives the shop scene through one pass of a two-level state machine. Each call switches on
 * step_, and on subStep_ inside multi-phase steps, then polls the scene's widgets (menu_,
 * subMenu_, stockList_, dlgWin_, bidRange_, offerProp_, keyboard_) for a finished choice. Choices
 * are stored in select* fields that later steps read, and the flow moves on through SetupStep or
 * ChangeSubStep. Steps that talk to the server send a request, park in an idle sub-step, and let
 * the response callback move the sub-step forward; most then fade out, show a log, fade back in
 * and return to a list. The Common_* steps are detours that go back to prevStep_, so a caller must
 * set prevStep_ before entering one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using solritor;

namespace Pelrania
{
	public partial class ShopScene
	{
		/// <summary>
		/// Nothing in here blocks. A step that waits for a dialog, a fade, a log or a response
		/// leaves the switch unchanged, so progress depends on ProcMain being called again; the
		/// idle sub-steps such as an empty case 1 exist only to wait for a callback.
		/// </summary>
		private void ProcMain()
		{
			switch (step_)
			{
			// The starting menu. Every pass here also checks each menu button, so a press made in
			// any earlier pass is acted on now.
			case Step.TopMenu:
				// 施設と店舗の設定.
				switch (spotType_)
				{
				// For these two spot types the shop info is set up again on each pass through
				// TopMenu, not only when the step is entered; other spot types skip this call.
				case SpotType.Alchemist:
				case SpotType.Blacksmith:
					menu_.SetupShopInfo(townType_, spotType_);
					break;
				}

				// Walks every button index from 0 up to NUM and casts it to BTN_ID, both to query
				// the menu and to compare against FORM_1 and FORM_2 below.
				for (int i = 0; i < (int)ShopMenu.BTN_ID.NUM; ++i)
				{
					if (menu_.IsButtonDecide((ShopMenu.BTN_ID)i))
					{
						// The menu's button states are reset before the press is acted on.
						menu_.ResetAllButton();
						SoundManager.Play("KET02");

						switch (spotType_)
						{
						// For the goods shop, FORM_1 buys and FORM_2 sells. Buying goes through
						// GoodsShop_Prepare, which may first fetch shop data; selling goes
						// straight to the sell list with a fresh scroll position.
						case SpotType.GoodsShop:
							if (i == (int)ShopMenu.BTN_ID.FORM_1)
							{
								selectGoodsShopActionType_ = GoodsShopActionType.Buy;
								SetupStep(Step.GoodsShop_Prepare);
							}
							else if (i == (int)ShopMenu.BTN_ID.FORM_2)
							{
								selectGoodsShopActionType_ = GoodsShopActionType.Sell;
								scrollInfo_.Clear();
								SetupStep(Step.GoodsShop_ItemSellSelect);
							}
							break;

						case SpotType.Alchemist:
						case SpotType.Blacksmith:
							// 範囲外チェック済み.
							selectSynthType_ = menu_.GetButtonSynthesisType((ShopMenu.BTN_ID)i);
							// The synthesis type and slot index read from the pressed button
							// together pick one crafting slot; later steps pass them to
							// ShopDataHelper.GetSlotID to address that slot on the server.
							selectSlotIndex_ = menu_.GetButtonSynthesisSlotIndex((ShopMenu.BTN_ID)i);

							SynthesisState currentState = menu_.GetButtonSynthesisState((ShopMenu.BTN_ID)i);

							// A non-null process means this slot already holds a job, either
							// running or finished, so the flow shows that job and does not start a
							// new one.
							Dictionary<string, object> process = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);

							// 合成製作中データあり.
							if (process != null)
							{
								// All six selection fields are cleared first, so values left by an
								// earlier flow cannot reach the Processing or Processed screens
								// when the process data lacks an entry.
								selectItemID_ = null;
								selectItemID2_ = null;
								selectItemKey_ = null;
								selectItemKey2_ = null;
								selectItemEquip_ = null;
								selectItemEquip2_ = null;

								// resultIDは武具合成以外でもメニュー表示に用いる.
								if (process.ContainsKey("resultID") && process["resultID"] != null)
								{
									// Any non-null resultID becomes the displayed item first; the
									// equipment parsing below may replace it with a more specific
									// equipment ID and key.
									selectItemID_ = (string)process["resultID"];
								}

								if (process.ContainsKey("equipment") && process["equipment"] != null)
								{
									// The process's equipment entry must be a List<object> whose
									// elements are Dictionary<string, object>, because the casts
									// below assume that shape.
									List<object> equipmentList = (List<object>)process["equipment"];

									// Fusion jobs read this list by position: entries 0 and 1 are
									// the two inputs and entry 2 is the fused result. Nothing is
									// read unless at least three entries exist, even when only the
									// first two are needed.
									if (selectSynthType_ == SynthesisType.Fusion)
									{
										if (equipmentList.Count >= 3)
										{
											// A finished fusion shows only the result in entry 2;
											// a running one shows both inputs, filling the first
											// and second selection fields from entries 0 and 1.
											if (currentState == SynthesisState.Processed)
											{
												Dictionary<string, object> eqDic = (Dictionary<string, object>)equipmentList[2];
												selectItemEquip_ = EquipmentData.ParseEquipment(eqDic, false);
												selectItemID_ = selectItemEquip_.EquipmentID;
												selectItemKey_ = selectItemEquip_.EquipmentKey;
											}
											else
											{
												Dictionary<string, object> eqDic = (Dictionary<string, object>)equipmentList[0];
												selectItemEquip_ = EquipmentData.ParseEquipment(eqDic, false);
												selectItemID_ = selectItemEquip_.EquipmentID;
												selectItemKey_ = selectItemEquip_.EquipmentKey;
												eqDic = (Dictionary<string, object>)equipmentList[1];
												selectItemEquip2_ = EquipmentData.ParseEquipment(eqDic, false);
												selectItemID2_ = selectItemEquip2_.EquipmentID;
												selectItemKey2_ = selectItemEquip2_.EquipmentKey;
											}
										}
									}
									else
									{
										// Every other synthesis type shows only the first
										// equipment entry, and only when the list is not empty.
										if (equipmentList.Count >= 1)
										{
											Dictionary<string, object> eqDic = (Dictionary<string, object>)equipmentList[0];
											selectItemEquip_ = EquipmentData.ParseEquipment(eqDic, false);
											selectItemID_ = selectItemEquip_.EquipmentID;
											selectItemKey_ = selectItemEquip_.EquipmentKey;
										}
									}
								}

								// Quantity falls back to 1 when the process has no quantity.
								// Convert.ToInt32 accepts any convertible boxed value, so a parsed
								// long 3 or a string "3" both give 3.
								int quantity = 1;
								if (process.ContainsKey("quantity") && process["quantity"] != null)
								{
									quantity = Convert.ToInt32(process["quantity"]);
								}
								selectItemQuantity_ = quantity;
								
								// A process in any state other than Processing or Processed
								// changes no step, so the scene stays on TopMenu with the
								// selection fields cleared.
								if (currentState == SynthesisState.Processing)
								{
									SetupStep(Step.Make_Processing);
								}
								else if (currentState == SynthesisState.Processed)
								{
									SetupStep(Step.Make_Processed);
								}
							}
							else
							{
								// With no job in the slot, the route depends on the type. Alchemy
								// and Synthesis go through Make_Prepare to load the shop's data;
								// Strengthen and Downgrade go straight to item selection with a
								// fresh scroll position; Fusion resets its two input slots.
								if ((selectSynthType_ == SynthesisType.Alchemy) ||
									(selectSynthType_ == SynthesisType.Synthesis))
								{
									SetupStep(Step.Make_Prepare);
								}
								else if (selectSynthType_ == SynthesisType.Strengthen)
								{
									scrollInfo_.Clear();
									SetupStep(Step.Make_ItemSelect);
								}
								else if (selectSynthType_ == SynthesisType.Downgrade)
								{
									scrollInfo_.Clear();
									SetupStep(Step.Make_ItemSelect);

								}
								else if (selectSynthType_ == SynthesisType.Fusion)
								{
									// Fusion clears both inputs, the cached preview result and the
									// quantity, so the recipe screen starts with empty slots and
									// no stale preview.
									selectItemID_ = null;
									selectItemID2_ = null;
									selectItemKey_ = null;
									selectItemKey2_ = null;
									selectItemEquip_ = null;
									selectItemEquip2_ = null;
									selectItemEquipForSynthResult_ = null;
									selectItemQuantity_ = 1;
									scrollInfo_.Clear();
									SetupStep(Step.Synthesis_ItemRecipe);
								}
							}
							break;
							
						// For the bazaar, FORM_1 starts bidding and FORM_2 starts offering. Only
						// the bid path resets the sort settings before the listings are fetched.
						case SpotType.Bazaar:
							if (i == (int)ShopMenu.BTN_ID.FORM_1)
							{
								selectBazaarActionType_ = BazaarActionType.Bid;
								BazaarData.Bazaar.SortSetting.ResetAll();
								SetupStep(Step.Bazaar_ItemBidPrepare);
							}
							else if (i == (int)ShopMenu.BTN_ID.FORM_2)
							{
								selectBazaarActionType_ = BazaarActionType.Offer;
								SetupStep(Step.Bazaar_ItemOfferPrepare);
							}
							break;
						}
					}
				}
				break;


			// Loads the shop's recipe data if needed. Sub-step 0 uses cached data when it is
			// valid; otherwise it sends a request with no callback and moves to 1. Sub-step 1
			// keeps polling ValidDataExists until the data is there, then sub-step 2 configures
			// the list.
			case Step.Make_Prepare:
				switch (subStep_)
				{
				case 0:
					// 商品データがなければ取得する必要あり.
					if (ShopData.ValidDataExists(shopID_))
					{
						ChangeSubStep(2);
					}
					else
					{
						// No callback is attached. Sub-step 1 finds out the request is done only
						// by seeing valid shop data for shopID_.
						NetRequest netRequest = NetRequestFactory.BuildGetShopRequest(shopID_);
						netRequest.Block = true;
						NetServiceLocator.GetService().SendRequest(netRequest);
						ChangeSubStep(1);
					}
					break;
				
				case 1:
					if (ShopData.ValidDataExists(shopID_))
					{
						ChangeSubStep(2);
					}
					break;
				
				case 2:
					{
						// The stock list switches to item selection for this town and spot, with
						// no item preselected and a quantity of 1.
						stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_, null, null, null, null, null, null, 1);
						scrollInfo_.Clear();

						SetupStep(Step.Make_ItemSelect);
					}
					break;
				}
				break;
			
			// When an item is chosen, its ID, key, equipment data and the list's scroll position
			// are kept. The scroll position is restored if the user backs out of the recipe or
			// confirm screens.
			case Step.Make_ItemSelect:
				if (stockList_.IsDecide())
				{
					SoundManager.Play("KET01");
					selectItemID_	 = stockList_.GetResultItemID();
					selectItemKey_	 = stockList_.GetResultItemKey();
					selectItemEquip_ = stockList_.GetResultItemEquipmentData();
					selectScrollPos_ = scrollInfo_.GetScrollPos();

					scrollInfo_.Clear();

					// The next screen depends on the synthesis type: Alchemy and Strengthen ask
					// for a quantity, Downgrade jumps to a confirm dialog with quantity 1, and any
					// other type (such as Synthesis) shows the recipe with quantity 1.
					if (selectSynthType_ == SynthesisType.Alchemy)
					{
						SetupStep(Step.Make_ItemQuantity);
					}
					else if (selectSynthType_ == SynthesisType.Strengthen)
					{
						SetupStep(Step.Make_ItemQuantity);
					}
					else if (selectSynthType_ == SynthesisType.Downgrade)
					{
						selectItemQuantity_ = 1;
						SetupStep(Step.Make_ItemConfirm);
					}
					else
					{
						selectItemQuantity_ = 1;
						SetupStep(Step.Make_ItemRecipe);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					// An icon press opens the detail view instead of choosing the row. The flag is
					// reset first so the press is handled only once.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
			
			// The chosen quantity goes into selectItemQuantity_. quantityScrollPos_ remembers
			// where the list was, so the quantity screen can be restored when the recipe dialog is
			// cancelled.
			case Step.Make_ItemQuantity:
				if (stockList_.IsDecide())
				{
					SoundManager.Play("KET01");
					selectItemQuantity_	 = stockList_.GetResultItemQuantity();
					quantityScrollPos_		 = scrollInfo_.GetScrollPos();
					scrollInfo_.Clear();
				
					SetupStep(Step.Make_ItemRecipe);
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
			
			// The recipe is shown as a dialog. Only a YesNo dialog that ended with Decide goes on
			// to execution; any other ending counts as going back.
			case Step.Make_ItemRecipe:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
						(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						SetupStep(Step.Make_ItemMakeExecute);
					}
					else
					{
						// Going back returns Alchemy and Strengthen to the quantity screen at its
						// saved scroll position, and every other type to item selection at its
						// saved position. Clear runs before SetScrollPos, so the restored position
						// is what remains afterwards.
						if (selectSynthType_ == SynthesisType.Alchemy)
						{
							scrollInfo_.Clear();
							scrollInfo_.SetScrollPos(quantityScrollPos_);
							SetupStep(Step.Make_ItemQuantity);
						}
						else if (selectSynthType_ == SynthesisType.Strengthen)
						{
							scrollInfo_.Clear();
							scrollInfo_.SetScrollPos(quantityScrollPos_);
							SetupStep(Step.Make_ItemQuantity);
						}
						else
						{
							scrollInfo_.Clear();
							scrollInfo_.SetScrollPos(selectScrollPos_);
							SetupStep(Step.Make_ItemSelect);
						}
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
			
			// The confirm dialog is used by Downgrade, which has no recipe screen; cancelling
			// returns straight to item selection.
			case Step.Make_ItemConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
						(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						SetupStep(Step.Make_ItemMakeExecute);
					}
					else
					{
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);
						SetupStep(Step.Make_ItemSelect);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
			
			// Shared by every synthesis type, including Fusion, which reaches it from
			// Synthesis_ItemConfirm. Sub-step 0 sends the request, 1 waits for the callback, and
			// 10 to 13 fade out, show the log, fade in and return to TopMenu.
			case Step.Make_ItemMakeExecute:
				switch (subStep_)
				{
				case 0:
					// With no valid player ID no request is sent, but the flow still jumps to the
					// fade and log sequence.
					if (GameSave.IsPlayerIDValid())
					{
						NetRequest netRequest;

						// Fusion sends both equipment IDs and keys in the equipment fields and
						// leaves the item ID and key empty; every other type sends one item ID and
						// key and leaves the equipment fields empty. Null keys always go out as
						// empty strings.
						if (selectSynthType_ == SynthesisType.Fusion)
						{
							string id1 = selectItemID_;
							string id2 = selectItemID2_;
							netRequest = NetRequestFactory.BuildSynthesizeItemsRequest(GameSave.PlayerID, shopID_,
								ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_), selectSynthType_, 
								string.Empty, string.Empty,
								id1, id2, (selectItemKey_ != null) ? selectItemKey_ : string.Empty, (selectItemKey2_ != null) ? selectItemKey2_ : string.Empty,
								selectItemQuantity_);
						}
						else
						{
							// For non-Fusion types the quantity is passed as the final argument;
							// Fusion passes selectItemQuantity_ in the same position.
							int id1 = selectItemQuantity_;

							netRequest = NetRequestFactory.BuildSynthesizeItemsRequest(GameSave.PlayerID, shopID_,
								ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_), selectSynthType_, 
								selectItemID_, (selectItemKey_ != null) ? selectItemKey_ : string.Empty, 
								string.Empty, string.Empty,
								string.Empty, string.Empty,
								id1);
						}

						// The request blocks. Its callback updates gold, stores the new job under
						// the slot ID, schedules a notification, removes the spent materials
						// locally, rebuilds the inventory list and finally moves to sub-step 10.
						netRequest.Block = true;
						netRequest.Callback += (response) =>
						{
							if (response.ContainsKey("gold") &&
								(response["gold"] != null))
							{
								InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
							}

							if (response.ContainsKey("result") &&
								(response["result"] != null))
							{
								// The job returned by the server is stored under the same slot ID
								// that TopMenu and Make_Processing later use to find it.
								InventoryData.Inventory.SynthesisResults.Add(ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_), response["result"] as Dictionary<string, object>);

								// 通知を登録.
								var townId = TownData.Town.CurrentLocation;
								// The end time is parsed from the result's endTime string and
								// passed with the resultID and the current town, so the
								// notification matches the job just started.
								var dt = TimelineDataHelper.GetDateTimeByNetString((response["result"] as Dictionary<string, object>)["endTime"].ToString());
								NotificationServiceLocator.GetService().SynthesisComplete(townId, selectSynthType_, (response["result"] as Dictionary<string, object>)["resultID"].ToString(), dt);
							}

							// Local inventory is updated to match what the server took, without
							// fetching it again. Alchemy removes recipe items times the quantity,
							// Synthesis removes one batch whatever the quantity, Strengthen
							// removes its materials and the equipment itself, Downgrade removes
							// only the equipment, and Fusion removes its recipe items and both
							// input pieces.
							switch (selectSynthType_)
							{
							case SynthesisType.Alchemy:
								{
									// Example: an Alchemy recipe needing 2 of one material, run
									// with quantity 3, gives a removal map asking for 6 of that
									// material.
									Dictionary<string, int> removeItems = stockList_.GetItemRecipeItems(selectItemID_, null, null,selectItemQuantity_, selectSynthType_);
									InventoryData.Inventory.RemoveItems(removeItems);
								}
								break;
								
							case SynthesisType.Synthesis:
								{
									Dictionary<string, int> removeItems = stockList_.GetItemRecipeItems(selectItemID_, null, null, 1, selectSynthType_);
									InventoryData.Inventory.RemoveItems(removeItems);
								}
								break;
								
							case SynthesisType.Strengthen:
								{
									Dictionary<string, int> removeItems = stockList_.GetItemRecipeItems(selectItemID_, selectItemKey_, selectItemEquip_, selectItemQuantity_, selectSynthType_);
									InventoryData.Inventory.RemoveItems(removeItems);
									InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
								}
								break;
								
							case SynthesisType.Downgrade:
								{
									InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
								}
								break;
								
							case SynthesisType.Fusion:
								{
									// Fusion's materials come from subMenu_, computed from both
									// input IDs and keys, not from the stock list's recipe lookup.
									Dictionary<string, int> removeItems = subMenu_.GetSynthesizeFusionRecipeItems(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_);
									InventoryData.Inventory.RemoveItems(removeItems);
									InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
									InventoryData.Inventory.RemoveEquipmentData(selectItemID2_, selectItemKey2_);
								}
								break;
							}

							// 所持品リストを作成し直す.その方が代償選択の色表示ミスが減りそう.
							TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
							// The inventory list is rebuilt after the local changes so the
							// displayed inventory matches the trimmed data.
							townSeqObj.SetupInventoryList();

							ChangeSubStep(10);
						};
						NetServiceLocator.GetService().SendRequest(netRequest);

						// Sub-step 1 does nothing; only the callback moves the flow on to 10.
						ChangeSubStep(1);
					}
					else
					{
						ChangeSubStep(10);
					}
					break;

				case 1:
					break;

				// Start of the result presentation shared by several execute steps: begin a fade,
				// wait until it stops, show a log, wait until the log is gone, fade back, wait
				// again, then leave the step. The fade arguments differ between steps.
				case 10:// ちょっと待つ.
					FadeMng.GetInstance().StartFade(-0.5f, 32);
					ChangeSubStep(11);
					break;

				case 11:// 完全に見えなくなるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						// The false flag is passed when the job is being started; the claim step
						// passes true for the same log builder.
						SetupMakeItemLog(selectSynthType_, false);
						SetLogFront(true);
						ChangeSubStep(12);
					}
					break;

				case 12:// ログ表示中.
					if (IsLogExist() == false)
					{
						SetLogFront(false);
						FadeMng.GetInstance().StartFade(0.0f, 16);
						ChangeSubStep(13);
					}
					break;

				case 13:// 完全に見えるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						SetupStep(Step.TopMenu);
					}
					break;
				}
				break;
			
			// Collects a finished job. Sub-step 0 requests the result for the slot; its callback
			// applies events, quests and synthesis counts, then chains an inventory request whose
			// callback moves to 10. Sub-steps 1 and 2 wait on those two callbacks.
			case Step.Make_ItemClaimExecute:
				switch (subStep_)
				{
				case 0:
					// With no valid player ID this sub-step does nothing and stays at 0, so the
					// check runs again on the next pass.
					if (GameSave.IsPlayerIDValid())
					{
						string slotID = ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_);

						var req = NetRequestFactory.BuildGetSynthesisResultRequest(GameSave.PlayerID, shopID_, slotID);
						req.Block = true;
						req.Callback += (response) =>
						{
							if (response.ContainsKey("event") && (response["event"] != null))
							{
								TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as System.Collections.IDictionary, true);
							}

							if (response.ContainsKey("completedQuests") && (response["completedQuests"] != null))
							{
								PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
							}

							// 生産回数を更新.
							var myPlayer = PlayerMng.GetInstance().MyPlayer;
							if ((myPlayer != null) && (response.ContainsKey("synthesisCount")) && (response["synthesisCount"] != null))
							{
								// The player's synthesis counts are replaced wholesale by the
								// server's map, not merged. Enum.Parse is case-sensitive and
								// throws for a key that is not a SynthesisType name, and int.Parse
								// throws for a value that is not an integer.
								myPlayer.SynthesisCount.Clear();
								var sc = response["synthesisCount"] as IDictionary<string, object>;
								foreach (var item in sc)
								{
									myPlayer.SynthesisCount.Add((SynthesisType)Enum.Parse(typeof(SynthesisType), item.Key), int.Parse(item.Value.ToString()));
								}
							}

							// 取得後にインベントリを再取得.
							var inventoryReq = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
							inventoryReq.Block = true;
							// The inventory is fetched again after claiming rather than patched
							// locally. Only this nested callback rebuilds the list and moves the
							// flow to sub-step 10.
							inventoryReq.Callback += (invResponse) =>
							{
								// 所持品リストを作成し直す.その方が代償選択の色表示ミスが減りそう.
								TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
								townSeqObj.SetupInventoryList();
								
								ChangeSubStep(10);
							};
							// If either the claim or the inventory refresh fails, the flow returns
							// to TopMenu and skips the fade and log.
							inventoryReq.ErrorCallback += (invResponse) =>
							{
								// error. back to last step.
								SetupStep(Step.TopMenu);
							};
							NetServiceLocator.GetService().SendRequest(inventoryReq);


							// Set after the inventory request is sent, so the flow waits in
							// sub-step 2 for that request's callback.
							ChangeSubStep(2);
						};
						req.ErrorCallback += (response) =>
						{
							// error: back to last step.
							SetupStep(Step.TopMenu);
						};
						NetServiceLocator.GetService().SendRequest(req);
						ChangeSubStep(1);
					}
					break;
				case 1:
				case 2:
					break;
				case 10:// ちょっと待つ.
					FadeMng.GetInstance().StartFade(-0.5f, 32);
					ChangeSubStep(11);
					break;
				
				case 11:// 完全に見えなくなるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						// Only the claim flow plays a sound when the screen finishes fading out;
						// the log builder gets true for a claim.
						SoundManager.Play("SD_COLLECT01");
						SetupMakeItemLog(selectSynthType_, true);
						SetLogFront(true);
						ChangeSubStep(12);
					}
					break;
				
				case 12:// ログ表示中.
					if (IsLogExist() == false)
					{
						SetLogFront(false);
						FadeMng.GetInstance().StartFade(0.0f, 16);
						ChangeSubStep(13);
					}
					break;
				
				case 13:// 完全に見えるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						SetupStep(Step.TopMenu);
					}
					break;
				}
				break;
			
			// Shows a running job. On each pass it handles an icon press first; otherwise it polls
			// the slot state and moves to Make_Processed as soon as the job reports Processed;
			// otherwise it checks for a speed-up press.
			case Step.Make_Processing:
				if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				else if (ShopDataHelper.GetShopSlotSynthesisState(townType_, spotType_, selectSynthType_, selectSlotIndex_) == SynthesisState.Processed)
				{
					// 代表アイテム情報再取得.
					Dictionary<string, object> process = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);
					// When the job finishes while this screen is open, the process data is read
					// again, because a finished fusion shows its result instead of its inputs.
					if (process != null)
					{
						// 合成完了後はここで、合成したアイテムは装備アイテムに格納されている.
						if (process.ContainsKey("equipment") && process["equipment"] != null)
						{
							List<object> equipmentList = (List<object>)process["equipment"];
							
							// Only Fusion with at least three entries switches to the result in
							// entry 2 and clears the second slot. Other types keep what TopMenu
							// stored.
							if (selectSynthType_ == SynthesisType.Fusion &&
								equipmentList.Count >= 3)
							{
								Dictionary<string, object> eqDic = (Dictionary<string, object>)equipmentList[2];
								selectItemEquip_ = EquipmentData.ParseEquipment(eqDic, false);
								selectItemID_ = selectItemEquip_.EquipmentID;
								selectItemKey_ = selectItemEquip_.EquipmentKey;
								selectItemID2_ = null;
								selectItemKey2_ = null;
								selectItemEquip2_ = null;
							}
						}

						// Quantity is read again as well, with the same default of 1.
						int quantity = 1;
						if (process.ContainsKey("quantity") && process["quantity"] != null)
						{
							quantity = Convert.ToInt32(process["quantity"]);
						}
						selectItemQuantity_ = quantity;
					}
					
					SetupStep(Step.Make_Processed);
				}
				else
				{
					// 加速チェック.
					for (int i = 0; i < (int)ShopSubMenu.BTN_ID.NUM; ++i)
					{
						// Only FORM_1 does anything here. Any decided button resets the sub-menu,
						// and the loop stops at the first decided button it finds.
						if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i))
						{
							subMenu_.ResetAllButton();
							
							if (i == (int)ShopSubMenu.BTN_ID.FORM_1)
							{
								SoundManager.Play("KET02");
								// prevStep_ is set so the time-reduction detour comes back to this
								// screen, which then sees the new state through the polling above.
								prevStep_ = step_;
								SetupStep(Step.Common_ReduceTimeByButton);
							}
							break;
						}
					}
				}
				break;
			
			// A finished job waits here until FORM_1 is pressed to claim it. Before claiming, the
			// code checks that the inventory can hold the result.
			case Step.Make_Processed:
				if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				else
				{
					// 完了後の動作.
					for (int i = 0; i < (int)ShopSubMenu.BTN_ID.NUM; ++i)
					{
						if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i))
						{
							subMenu_.ResetAllButton();

							if (i == (int)ShopSubMenu.BTN_ID.FORM_1)
							{
								SoundManager.Play("KET02");

								// 装備アイテムのチェック.
								bool isOverInventory = false;
								
								// The result ID and quantity come from the stored process,
								// defaulting to null and 1 when the process or its entries are
								// missing.
								string resultItemID = null;
								int resultItemQuantity = 1;
								
								Dictionary<string, object> process = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);
								if (process != null)
								{
									if (process.ContainsKey("resultID") && process["resultID"] != null)
									{
										resultItemID = process["resultID"].ToString();
									}

									if (process.ContainsKey("quantity") && process["quantity"] != null)
									{
										resultItemQuantity = Convert.ToInt32(process["quantity"]);
									}
								}

								// Equipment needs one free slot, so only a full inventory blocks
								// it. Other items are checked against the amount to be added,
								// since they may fit on an existing stack.
								if (EquipmentData.IsValidID(resultItemID))
								{// 武具.
									if (InventoryData.Inventory.IsUsedSlotFull())
									{
										isOverInventory = true;
									}
								}
								else
								{// 道具.
									if (InventoryData.Inventory.IsUsedSlotOverWithItems(resultItemID, resultItemQuantity))
									{
										isOverInventory = true;
									}
								}

								if (isOverInventory)
								{
									// When the result would not fit, the slot-expansion detour
									// runs and then returns here, so the player has to press claim
									// again.
									prevStep_ = step_;
									SetupStep(Step.Common_AddInventorySlot);
								}
								else
								{
									SetupStep(Step.Make_ItemClaimExecute);
								}

							}
							break;
						}
					}
				}
				break;
			
			// The fusion setup screen. Choosing a row picks which input slot to fill; FORM_1 on
			// the sub-menu moves on to the preview. Both checks run on the same pass.
			case Step.Synthesis_ItemRecipe:
				if (stockList_.IsDecide())
				{
					SoundManager.Play("KET01");
					// Any row index other than 0 maps to the second slot. For example, index 0
					// gives 0, and index 1 or 2 gives 1.
					selectItemIndex_ = (stockList_.GetResultItemIndex() == 0) ? 0 : 1;
					scrollInfo_.Clear();

					SetupStep(Step.Synthesis_ItemSelect);
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					// The detail view opens only for a row that holds equipment data, so pressing
					// the icon of an empty input slot does nothing.
					if (stockList_.GetResultItemEquipmentData() != null)
					{
						SetupAndChangeStepToItemDetail();
					}
				}

				for (int i = 0; i < (int)ShopSubMenu.BTN_ID.NUM; ++i)
				{
					if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i))
					{
						subMenu_.ResetAllButton();
						
						if (i == (int)ShopSubMenu.BTN_ID.FORM_1)
						{
							SoundManager.Play("KET02");

							// A preview fetched earlier is reused while both inputs are unchanged;
							// Synthesis_ItemSelect sets it back to null whenever an input changes,
							// which forces a new request.
							if (selectItemEquipForSynthResult_ != null)
							{// 合成プレビューへ行く.
								stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemPreview, townType_, spotType_, selectItemEquipForSynthResult_.EquipmentID, null, selectItemEquipForSynthResult_, null, null, null, 1);
								SetupStep(Step.Synthesis_ItemPreview);
							}
							else
							{// 合成プレビューを作るためにリクエスト.
								SetupStep(Step.Synthesis_ItemPreviewPrepare);
							}

						}

						break;
					}
				}
				break;
			
			// Grayed-out rows still consume the decision but change nothing. A valid choice fills
			// the slot picked in Synthesis_ItemRecipe and returns to that screen.
			case Step.Synthesis_ItemSelect:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					
					if (!stockList_.IsResultItemGrayOut())
					{
						SoundManager.Play("KET01");

						if (selectItemIndex_ == 0)
						{
							selectItemID_	 = stockList_.GetResultItemID();
							selectItemKey_	 = stockList_.GetResultItemKey();
							selectItemEquip_ = stockList_.GetResultItemEquipmentData();
						}
						else
						{
							selectItemID2_	 = stockList_.GetResultItemID();
							selectItemKey2_	 = stockList_.GetResultItemKey();
							selectItemEquip2_ = stockList_.GetResultItemEquipmentData();
						}

						// Any change of input makes the cached preview stale, so it is dropped
						// here.
						selectItemEquipForSynthResult_ = null;
						scrollInfo_.Clear();

						SetupStep(Step.Synthesis_ItemRecipe);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;

			// Fetches the fused result for the current inputs. The factory takes both IDs first
			// and then both keys. The callback caches the parsed result and shows it in the list,
			// then moves to the preview even when the response carries no result.
			case Step.Synthesis_ItemPreviewPrepare:
				switch (subStep_)
				{
				case 0:
					{
						NetRequest netRequest = NetRequestFactory.BuildGetFusionPreviewRequest(GameSave.PlayerID, 
							selectItemID_, selectItemID2_, selectItemKey_, selectItemKey2_);
						netRequest.Block = true;
						netRequest.Callback += (response) =>
						{
							if (response.ContainsKey("result") && (response["result"] != null))
							{
								IDictionary<string, object> result = response["result"] as IDictionary<string, object>;
								EquipmentData resultEq = EquipmentData.ParseEquipment(result, false);
								selectItemEquipForSynthResult_ = resultEq;
								stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemPreview, townType_, spotType_, resultEq.EquipmentID, null, resultEq, null, null, null, 1);
							}

							SetupStep(Step.Synthesis_ItemPreview);
						};
						NetServiceLocator.GetService().SendRequest(netRequest);
						
						ChangeSubStep(1);
					}
					break;
					
				case 1:
					// まて.
					break;
				}
				break;
			
			// List decisions on the preview are consumed and ignored; only FORM_1 on the sub-menu
			// moves on to confirmation.
			case Step.Synthesis_ItemPreview:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}

				for (int i = 0; i < (int)ShopSubMenu.BTN_ID.NUM; ++i)
				{
					if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i))
					{
						subMenu_.ResetAllButton();
						
						if (i == (int)ShopSubMenu.BTN_ID.FORM_1)
						{
							SoundManager.Play("KET02");
							SetupStep(Step.Synthesis_ItemConfirm);
						}

						break;
					}
				}
				break;
			
			// Confirming hands off to Make_ItemMakeExecute, whose Fusion branch sends both inputs.
			// Cancelling returns to the preview, which still uses the cached result.
			case Step.Synthesis_ItemConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
						(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						SetupStep(Step.Make_ItemMakeExecute);
					}
					else
					{
						SetupStep(Step.Synthesis_ItemPreview);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
			
			// Same fetch-or-wait pattern as Make_Prepare, but ends at the buy list without
			// configuring the stock list here.
			case Step.GoodsShop_Prepare:
				switch (subStep_)
				{
				case 0:
					// 商品データがなければ取得する必要あり.
					if (ShopData.ValidDataExists(shopID_))
					{
						ChangeSubStep(2);
					}
					else
					{
						NetRequest netRequest = NetRequestFactory.BuildGetShopRequest(shopID_);
						netRequest.Block = true;
						NetServiceLocator.GetService().SendRequest(netRequest);
						ChangeSubStep(1);
					}
					break;

				case 1:
					if (ShopData.ValidDataExists(shopID_))
					{
						ChangeSubStep(2);
					}
					break;
				
				case 2:
					scrollInfo_.Clear();
					SetupStep(Step.GoodsShop_ItemBuySelect);
					break;
				}
				break;

			// Buying and selling share one list handler. The branch follows
			// selectGoodsShopActionType_, not which of the two steps is active.
			case Step.GoodsShop_ItemBuySelect:
			case Step.GoodsShop_ItemSellSelect:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					if (selectGoodsShopActionType_ == GoodsShopActionType.Buy)
					{
						SoundManager.Play("KET01");

						// Before buying, the code checks that one unit fits. Equipment needs a
						// free slot; other items are checked for an overflow when one is added.
						bool isOverInventory = false;

						string itemID = stockList_.GetResultItemID();

						if (EquipmentData.IsValidID(itemID))
						{// 武具.
							if (InventoryData.Inventory.IsUsedSlotFull())
							{
								isOverInventory = true;
							}
						}
						else
						{// 道具.
							if (InventoryData.Inventory.IsUsedSlotOverWithItems(itemID, 1))
							{
								isOverInventory = true;
							}
						}

						// A full inventory starts the slot-expansion detour; on return the player
						// picks the item again, because nothing was stored.
						if (isOverInventory)
						{
							prevStep_ = step_;
							SetupStep(Step.Common_AddInventorySlot);
						}
						else
						{
							selectItemID_	 = stockList_.GetResultItemID();
							selectItemKey_	 = stockList_.GetResultItemKey();
							selectItemEquip_ = stockList_.GetResultItemEquipmentData();
							selectItemQuantity_ = 1;
							selectScrollPos_ = scrollInfo_.GetScrollPos();
							
							scrollInfo_.Clear();
							
							SetupStep(Step.GoodsShop_ItemBuyConfirm);
						}
					}
					else
					{
						// Selling ignores rows with an empty ID and grayed-out rows.
						if (!string.IsNullOrEmpty(stockList_.GetResultItemID()) && !stockList_.IsResultItemGrayOut())
						{
							SoundManager.Play("KET01");

							selectItemID_	 = stockList_.GetResultItemID();
							selectItemKey_	 = stockList_.GetResultItemKey();
							selectItemEquip_ = stockList_.GetResultItemEquipmentData();
							selectItemQuantity_	 = 1;
							selectScrollPos_ = scrollInfo_.GetScrollPos();

							scrollInfo_.Clear();

							// Equipment, or an item held at most once, goes straight to
							// confirmation. Example: holding 5 of a consumable opens the quantity
							// screen, and holding 1 skips it.
							if (EquipmentData.IsValidID(selectItemID_) || (InventoryData.Inventory.GetPossessNum(selectItemID_) <= 1))
							{
								SetupStep(Step.GoodsShop_ItemSellConfirm);
							}
							else
							{
								SetupStep(Step.GoodsShop_ItemSellQuantity);
							}
						}						
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}

				// The add-slot button is offered only while selling in a shop marked
				// isGoodsShopOnlyForSell_. It is checked on every such pass, apart from any list
				// decision.
				if (selectGoodsShopActionType_ == GoodsShopActionType.Sell && isGoodsShopOnlyForSell_)
				{
					if (stockList_.IsAddButtonDecide())
					{
						stockList_.ResetAddButtonDecide();
						SoundManager.Play("KET02");
						prevStep_ = step_;
						SetupStep(Step.Common_AddInventorySlotByButton);
					}
				}
				break;

			case Step.GoodsShop_ItemSellQuantity:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					SoundManager.Play("KET01");
					// The sold quantity comes from the list. Its scroll position is kept so a
					// cancelled confirm can return here.
					selectItemQuantity_ = stockList_.GetResultItemQuantity();
					quantityScrollPos_ = scrollInfo_.GetScrollPos();
					scrollInfo_.Clear();

					SetupStep(Step.GoodsShop_ItemSellConfirm);
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
			
			// Buy and sell confirmations share this dialog handler, which routes by action type.
			case Step.GoodsShop_ItemBuyConfirm:
			case Step.GoodsShop_ItemSellConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
						(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						if (selectGoodsShopActionType_ == GoodsShopActionType.Buy)
						{
							SetupStep(Step.GoodsShop_ItemBuyExecute);
						}
						else
						{
							SetupStep(Step.GoodsShop_ItemSellExecute);
						}
					}
					else
					{
						if (selectGoodsShopActionType_ == GoodsShopActionType.Buy)
						{
							scrollInfo_.Clear();
							scrollInfo_.SetScrollPos(selectScrollPos_);
							SetupStep(Step.GoodsShop_ItemBuySelect);
						}
						else
						{
							// Cancelling a sale repeats the same equipment and count test used
							// when the item was chosen, so it returns to the list or to the
							// quantity screen, matching how the user got here.
							if (EquipmentData.IsValidID(selectItemID_) || (InventoryData.Inventory.GetPossessNum(selectItemID_) <= 1))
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
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
			
			// Buy and sell share one execute flow: 0 sends the add or remove request, 1 waits for
			// it, 2 waits for the inventory refresh it chains, and 10 to 13 fade, show the log and
			// return to the matching list.
			case Step.GoodsShop_ItemBuyExecute:
			case Step.GoodsShop_ItemSellExecute:
				switch (subStep_)
				{
				case 0:
					if (GameSave.IsPlayerIDValid())
					{
						// Exactly one of the two maps is sent. Keyed items go in instanceList as
						// key to ID; otherwise resourceList maps the ID to the quantity. Example:
						// selling 3 of an unkeyed item sends resourceList with that ID mapped to 3
						// and instanceList null.
						Dictionary<string, int> resourceList = null;
						Dictionary<string, string> instanceList = null;
					
						if (!string.IsNullOrEmpty(selectItemKey_))
						{
							instanceList = new Dictionary<string, string>();
							instanceList.Add(selectItemKey_, selectItemID_);							
						}
					
						if (instanceList == null)
						{
							resourceList = new Dictionary<string, int>();
							resourceList.Add(selectItemID_, selectItemQuantity_);
						}
					
						NetRequest netRequest;
						if (selectGoodsShopActionType_ == GoodsShopActionType.Buy)
						{
							netRequest = NetRequestFactory.BuildAddItemsRequest(GameSave.PlayerID, resourceList, instanceList, shopID_);
						}
						else
						{
							netRequest = NetRequestFactory.BuildRemoveItemsRequest(GameSave.PlayerID, resourceList, instanceList, shopID_);
						}

						netRequest.Block = true;
						// The response's event and completed quests are applied first; the
						// inventory is then fetched again instead of patched locally.
						netRequest.Callback += (response) =>
						{
							if (response.ContainsKey("event") && (response["event"] != null))
							{
								TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as System.Collections.IDictionary, true);
							}
							
							if (response.ContainsKey("completedQuests") && (response["completedQuests"] != null))
							{
								PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
							}

							// インベントリを再取得.
							var inventoryReq = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
							inventoryReq.Block = true;
							// Only this nested callback moves the flow to 10, so the log is shown
							// only after the refreshed inventory has been turned into a list.
							inventoryReq.Callback += (invResponse) =>
							{
								// 所持品リストを作成し直す.その方が代償選択の色表示ミスが減りそう.
								TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
								townSeqObj.SetupInventoryList();

								ChangeSubStep(10);
							};
							NetServiceLocator.GetService().SendRequest(inventoryReq);

							ChangeSubStep(2);
						};
						NetServiceLocator.GetService().SendRequest(netRequest);

						ChangeSubStep(1);
					}
					else
					{
						// Without a valid player ID nothing is sent, but the fade and log sequence
						// still runs.
						ChangeSubStep(10);
					}
					break;
				case 1:
				case 2:
					break;

				case 10:// ちょっと待つ.
					// The fade parameters here differ from the synthesis flow's first fade.
					FadeMng.GetInstance().StartFade(-0.5f, 16);
					ChangeSubStep(11);
					break;

				case 11:// 完全に見えなくなるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						SetupBuySellItemLog(selectGoodsShopActionType_);
						SetLogFront(true);
						ChangeSubStep(12);
					}
					break;

				case 12:// ログ表示中.
					if (IsLogExist() == false)
					{
						SetLogFront(false);
						FadeMng.GetInstance().StartFade(0.0f, 16);
						ChangeSubStep(13);
					}
					break;
					
				case 13:// 完全に見えるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						// The list reopens at the scroll position saved when the item was chosen,
						// so the user can keep buying or selling from the same place.
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);

						if (selectGoodsShopActionType_ == GoodsShopActionType.Buy)
						{
							SetupStep(Step.GoodsShop_ItemBuySelect);
						}
						else
						{
							SetupStep(Step.GoodsShop_ItemSellSelect);
						}
					}
					break;
				}
				break;

			// Fetches bazaar listings in three passes: procCount_ 0, 1 and 2 request the
			// Equipment, Consumable and Ingredient categories. Each pass runs 1 (send), 2 (wait),
			// 3 (count up), then back to 1 until the count reaches 3.
			case Step.Bazaar_ItemBidPrepare:// リストアップリクエストの送信.
				switch (subStep_)
				{
				case 0:
					if (GameSave.IsPlayerIDValid())
					{
						// These requests are not marked Block; the net dialog started here covers
						// all three and is ended once the last category has come back.
						procCount_ = 0;
						NetServiceLocator.GetService().StartNetDialog();
						
						ChangeSubStep(1);
					}
					else
					{
						ChangeSubStep(10);
					}
					break;

				case 1:
					if (procCount_ >= 3)
					{// 成功最大まで流しきった.
						NetServiceLocator.GetService().EndNetDialog();
						ChangeSubStep(10);
					}
					else
					{
						TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
						// The category is chosen by the current procCount_: 0 gives Equipment, 1
						// gives Consumable, and any other value gives Ingredient.
						var req = NetRequestFactory.BuildSearchExchangeRequest(GameSave.PlayerID, procCount_ == 0 ? "Equipment" : procCount_ == 1 ? "Consumable" : "Ingredient", townInfo.townID);
						req.Callback += (response) =>
						{
							if (response.ContainsKey("results") && (response["results"] != null))
							{
								var bidPrices = response["results"] as IDictionary<string, object>;
								// procCount_ cannot change while the flow waits in sub-step 2, so
								// the callback sees the same value used to build the request. The
								// flag is false for the first category and true for the later
								// ones.
								BazaarData.SetupOfferingItems(bidPrices, procCount_ > 0);
							}

							ChangeSubStep(3);
						};
						NetServiceLocator.GetService().SendRequest(req);
						ChangeSubStep(2);
					}
					break;

				case 2:
					break;

				case 3:
					++procCount_;

					ChangeSubStep(1);
					break;
				
				// The bazaar's current sort settings are copied into the select fields before the
				// list opens.
				case 10:
					selectBazaarSortKeyType_ = BazaarData.Bazaar.SortSetting.SortKeyType;
					selectBazaarSortJob_ = BazaarData.Bazaar.SortSetting.SortJob;
					selectBazaarSortOrderType_ = BazaarData.Bazaar.SortSetting.SortOrderType;
					scrollInfo_.Clear();
					// A Repurchase action goes to the offer list instead of the bid list and is
					// turned back into Offer after the step is set.
					if (selectBazaarActionType_ != BazaarActionType.Repurchase)
					{
						SetupStep(Step.Bazaar_ItemBidSelect);
					}
					else
					{// 出品一覧リストへ.
						SetupStep(Step.Bazaar_ItemOfferList);
						selectBazaarActionType_ = BazaarActionType.Offer;
					}
					break;
				}
				break;
			
			// Before a bid is confirmed, the code checks inventory space and then gold. Either
			// shortfall starts a detour that returns here, with nothing stored.
			case Step.Bazaar_ItemBidSelect:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					
					SoundManager.Play("KET01");
					
					bool isOverInventory = IsOverInventoryItem();
					if (isOverInventory)
					{
						prevStep_ = step_;
						SetupStep(Step.Common_AddInventorySlot);
					}
					else if (InventoryData.Inventory.Gold < stockList_.GetResultItemPrice())
					{
						prevStep_ = step_;
						SetupStep(Step.Common_GoldBuy);
					}
					else
					{
						selectItemID_	 = stockList_.GetResultItemID();
						selectItemKey_	 = stockList_.GetResultItemKey();
						selectItemEquip_ = stockList_.GetResultItemEquipmentData();
						// Unlike the goods shop, a bid takes its quantity from the listing row,
						// because a listing may hold a stack.
						selectItemQuantity_	 = stockList_.GetResultItemQuantity();
						selectScrollPos_ = scrollInfo_.GetScrollPos();
						
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidConfirm);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail(false, true);
				}
				break;
			
			// Each row's ID is the name of a BazaarSortKeyType value, which Enum.Parse turns back
			// into the enum.
			case Step.Bazaar_ItemBidSortOrder:
				if (stockList_.IsDecide())
				{
					SoundManager.Play("KET01");
					
					string itemID = stockList_.GetResultItemID();
					selectBazaarSortKeyType_ = (BazaarSortKeyType)Enum.Parse(typeof(BazaarSortKeyType), itemID);

					// Sorting by equipment level needs a job as well, so it moves to a second list
					// and saves the current scroll position. Any other key stays on this screen
					// and sets the list up again with the chosen key's name.
					if (selectBazaarSortKeyType_ == BazaarSortKeyType.EquipLevel)
					{
						listScrollPos_ = scrollInfo_.GetScrollPos();
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidSortOrder_EquipLevel);
					}
					else
					{
						// 文字列を代入.
						stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder, townType_, spotType_, selectBazaarSortKeyType_.ToString(), null, null, null, null, null, 1);
					}
				}
				break;
			
			case Step.Bazaar_ItemBidSortOrder_EquipLevel:
				if (stockList_.IsDecide())
				{
					SoundManager.Play("KET01");
					
					string job = stockList_.GetResultItemID();
					// The row ID must be a PlayerJob name. The list is rebuilt with that job's
					// name in the same mode.
					selectBazaarSortJob_ = (PlayerJob)Enum.Parse(typeof(PlayerJob), job);

					// 文字列を代入.
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder_EquipLevel, townType_, spotType_, selectBazaarSortJob_.ToString(), null, null, null, null, null, 1);
				}
				break;
			
			// Each top button gives a category ID that Bazaar_ItemBidSearch later maps to a search
			// type. Choosing one resets every filter setting.
			case Step.Bazaar_ItemBidFilter_TopMenu:
				for (int i = 0; i < (int)ShopMenu.BTN_ID.NUM; ++i)
				{
					if (menu_.IsButtonDecide((ShopMenu.BTN_ID)i))
					{
						menu_.ResetAllButton();
						SoundManager.Play("KET02");

						selectItemID_ = menu_.GetButtonItemID((ShopMenu.BTN_ID)i);
						BazaarData.Bazaar.FilterSetting.ResetAll();
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidFilter);
					}
				}
				break;
			
			case Step.Bazaar_ItemBidFilter:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					SoundManager.Play("KET01");
					
					string itemID = stockList_.GetResultItemID();
					// The filter row's ID is parsed as a BazaarSortKeyType, and the key's kind
					// picks the editor. A key not listed below does nothing. Every editor saves
					// listScrollPos_ first so the filter list can be restored.
					selectBazaarFilterKeyType_ = (BazaarSortKeyType)Enum.Parse(typeof(BazaarSortKeyType), itemID);
					switch (selectBazaarFilterKeyType_)
					{
					// 数値.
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
						// All numeric keys share one editor for a minimum and a maximum.
						listScrollPos_ = scrollInfo_.GetScrollPos();
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidFilter_Range);
						break;

					// 複数リスト.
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

					// 特殊.
					case BazaarSortKeyType.EquipLevel:
						listScrollPos_ = scrollInfo_.GetScrollPos();
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidFilter_EquipLevel);
						break;

					// 特殊.
					case BazaarSortKeyType.Resist:
						listScrollPos_ = scrollInfo_.GetScrollPos();
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidFilter_Resist);
						break;
					}
				}
				break;
			
			// Range editing for numeric filters and equipment level. While the keyboard is open,
			// the field shows the typed text with any IME composition appended in dim gray. The
			// keyboard closes when it reports done or on any touch.
			case Step.Bazaar_ItemBidFilter_Range:
			case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
				if (keyboard_ != null)
				{					
					bidRange_.inputtingText = keyboard_.text + "<color=DimGray>" + keyboard_.ime + "</color>";
					if (keyboard_.done || Pad.IsTouchOn())
					{
						if (!keyboard_.wasCanceled)
						{
							SoundManager.Play("KET02");

							// selectPropertyIndex_ names the field that was being edited. An empty
							// or unparseable entry stores int.MaxValue for a maximum and
							// int.MinValue for a minimum, which the button handler below shows as
							// an empty field. Example: typing 250 into the maximum stores 250.
							switch ((ShopBidRange.BTN_ID)selectPropertyIndex_)
							{
							case ShopBidRange.BTN_ID.FORM_MAXIMUM:
								int maximum = int.MaxValue;
								if (!string.IsNullOrEmpty(keyboard_.text))
								{
									int num;
									if (int.TryParse(Util.StrConvNarrowNum(keyboard_.text), out num))
									{
										maximum = num;
									}
								}
								bidRange_.SetMaximum(maximum);
								break;
							
							case ShopBidRange.BTN_ID.FORM_MINIMUM:
								int minimum = int.MinValue;
								if (!string.IsNullOrEmpty(keyboard_.text))
								{
									int num;
									if (int.TryParse(Util.StrConvNarrowNum(keyboard_.text), out num))
									{
										minimum = num;
									}
								}
								bidRange_.SetMinimum(minimum);
								break;
							}
						}
						else
						{
							SoundManager.Play("CANCEL01");
						}

						// Whether the edit was committed or cancelled, the input display is
						// cleared and the keyboard is terminated and dropped, so a later button
						// press can open a new one.
						bidRange_.inputtingIndex = -1;
						bidRange_.inputtingText = string.Empty;
						
						keyboard_.Terminate();
						keyboard_ = null;
					}
				}

				// A press opens a number pad only when no keyboard is open. The initial text is
				// the current bound, or empty while the bound still holds its int.MaxValue or
				// int.MinValue value.
				for (int i = 0; i < (int)ShopBidRange.BTN_ID.NUM; ++i)
				{
					if (bidRange_.IsButtonDecide((ShopBidRange.BTN_ID)i))
					{
						bidRange_.ResetAllButton();
						SoundManager.Play("KET02");
						
						if (keyboard_ == null)
						{
							string defaultStr = null;
							TouchScreenKeyboardType keyType = TouchScreenKeyboardType.Default;
							
							switch ((ShopBidRange.BTN_ID)i)
							{
							case ShopBidRange.BTN_ID.FORM_MAXIMUM:
								defaultStr = (bidRange_.GetMaximum() >= int.MaxValue) ? string.Empty : bidRange_.GetMaximum().ToString();
								keyType = TouchScreenKeyboardType.NumberPad;
								break;
							
							case ShopBidRange.BTN_ID.FORM_MINIMUM:
								defaultStr = (bidRange_.GetMinimum() <= int.MinValue) ? string.Empty : bidRange_.GetMinimum().ToString();
								keyType = TouchScreenKeyboardType.NumberPad;
								break;
							}
							
							if (defaultStr == null)
							{
								defaultStr = string.Empty;
							}
							
							keyboard_ = new UIKeyboard(defaultStr, keyType);
							bidRange_.inputtingIndex = i;
							bidRange_.inputtingText = defaultStr;
						}							
						
						// selectPropertyIndex_ is set on every press and is what the commit code
						// above switches on.
						selectPropertyIndex_ = i;
						
						break;
					}
				}
				break;
			
			// These multi-choice filters toggle the chosen row's checkbox and stay on the same
			// list.
			case Step.Bazaar_ItemBidFilter_EquipItemType:
			case Step.Bazaar_ItemBidFilter_Essence:
			case Step.Bazaar_ItemBidFilter_Skill:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					SoundManager.Play("KET01");
					
					stockList_.SetResultItemCheckBoxChecked(!stockList_.IsResultItemCheckBoxChecked());
				}
				break;
				
			case Step.Bazaar_ItemBidFilter_EquipLevel:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					SoundManager.Play("KET01");
					
					// The chosen job is parsed and kept, then the range editor opens, with the job
					// list's position saved in listScrollPos2_.
					string job = stockList_.GetResultItemID();
					selectBazaarSortJob_ = (PlayerJob)Enum.Parse(typeof(PlayerJob), job);

					listScrollPos2_ = scrollInfo_.GetScrollPos();
					scrollInfo_.Clear();
					
					SetupStep(Step.Bazaar_ItemBidFilter_EquipLevel_Range);
				}
				break;
				
			case Step.Bazaar_ItemBidFilter_Resist:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					SoundManager.Play("KET01");
					
					// selectItemIndex_ is reused here to hold which resistance row is being
					// edited.
					selectItemIndex_ = stockList_.GetResultItemIndex();
					
					listScrollPos2_ = scrollInfo_.GetScrollPos();
					scrollInfo_.Clear();
					
					SetupStep(Step.Bazaar_ItemBidFilter_Resist_SkillElement);
				}
				break;
			
			// Edits one of up to four resistance filters. The stored strings are padded to four
			// entries, the chosen element is written at selectItemIndex_, and both the strings and
			// the parsed SkillElement list are stored back.
			case Step.Bazaar_ItemBidFilter_Resist_SkillElement:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					SoundManager.Play("KET01");
					
					string skillElementStr = stockList_.GetResultItemID();
					string selectedSkillElementStr = string.Empty;
					if (!string.IsNullOrEmpty(skillElementStr))
					{// 指定なしなら無視.
						selectedSkillElementStr = skillElementStr;
					}
					
					// Example: stored strings [X], row 2 and element Y become [X, "", Y, ""], and
					// the enum list becomes [X, Y]. Choosing an empty ID clears that row, and a
					// row index outside 0 to 3 changes nothing.
					int resistMax = 4;
					List<string> resistanceStrings = new List<string>();
					resistanceStrings.AddRange(BazaarData.Bazaar.FilterSetting.ResistanceStrings);
					for (int i = resistanceStrings.Count; i < resistMax; ++i)
					{
						resistanceStrings.Add(string.Empty);
					}
					if ((selectItemIndex_ >= 0) && (selectItemIndex_ < resistMax))
					{
						resistanceStrings[selectItemIndex_] = selectedSkillElementStr;
					}
					BazaarData.Bazaar.FilterSetting.SetResistanceStrings(resistanceStrings);
					
					List<SkillElement> resistances = new List<SkillElement>();
					foreach (var resistanceString in resistanceStrings)
					{
						if (!string.IsNullOrEmpty(resistanceString))
						{
							// Empty entries are skipped so they do not reach Enum.Parse, which
							// rejects an empty string.
							resistances.Add((SkillElement)Enum.Parse(typeof(SkillElement), resistanceString));
						}
					}
					BazaarData.Bazaar.FilterSetting.SetResistances(resistances);
					
					// 文字列を代入.
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist_SkillElement, townType_, spotType_, selectedSkillElementStr, null, null, null, null, null, 1);
				}
				break;
			
			// Runs a single filtered search and replaces the listing with its results.
			case Step.Bazaar_ItemBidSearch:
				switch (subStep_)
				{
				case 0:
					if (GameSave.IsPlayerIDValid())
					{
						BazaarFilterSetting filter = BazaarData.Bazaar.FilterSetting;

						// 選択フィルタ設定から文字列値を取り出して入れる.
						List<EquipmentItemType> equipItemTypes = null;

						// 代入先(メニュー項目)が違うと紐づけがうまくいかないので、ID文字列をそのまま渡す(クエリ文字列を引っ張るのは末端でやるべき)事にする.
						string searchTypeID;
						// The category ID from the filter menu picks the search type: Consumable
						// and Ingredient pass through, and every other ID searches Equipment.
						switch (selectItemID_)
						{
						case "Consumable":
							searchTypeID = "Consumable";
							break;

						case "Ingredient":
							searchTypeID = "Ingredient";
							break;

						default:
							searchTypeID = "Equipment";
							// Weapon, Shield and Armor start from their full type lists, but any
							// equipment types chosen in the filter replace them. Any other
							// equipment ID sends no type list unless the filter has one.
							switch (selectItemID_)
							{
							case "Weapon":
								equipItemTypes = EquipmentItemData.GetWeaponTypeList();
								break;
							
							case "Shield":
								equipItemTypes = EquipmentItemData.GetShieldTypeList();
								break;
							
							case "Armor":
								equipItemTypes = EquipmentItemData.GetArmorTypeList();
								break;
							}
							if (filter.IsEquipItemTypesExist())
							{
								equipItemTypes = filter.EquipItemTypes;
							}
							break;
						}

						var townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
						// Each optional filter is sent only when it has entries and is null
						// otherwise.
						var skills = filter.IsSkillsExist() ? filter.Skills : null;
						var req = NetRequestFactory.BuildSearchExchangeRequest(GameSave.PlayerID, searchTypeID, townInfo.townID, equipItemTypes, 
						                                                       filter.IsEssencesExist() ? filter.Essences : null, 
						                                                       filter.IsParametersExist() ? filter.Parameters : null,
						                                                       skills, 
						                                                       filter.IsResistancesExist() ? filter.Resistances : null, 
						                                                       filter.IsEquipLevelsExist() ? filter.EquipLevels : null);
						req.Block = true;
						req.Callback += (response) =>
						{
							if (response.ContainsKey("results") && (response["results"] != null))
							{
								var bidPrices = response["results"] as IDictionary<string, object>;
								// Unlike the three-pass fetch, the single search result is passed
								// with false.
								BazaarData.SetupOfferingItems(bidPrices, false);
							}
							
							ChangeSubStep(10);
						};
						NetServiceLocator.GetService().SendRequest(req);
						
						ChangeSubStep(1);
					}
					else
					{
						ChangeSubStep(10);
					}
					break;
				
				case 1:
					break;
				
				case 10:
					{
						scrollInfo_.Clear();
						
						SetupStep(Step.Bazaar_ItemBidSelect);
					}
					break;
				}
				break;
				
			// Confirming moves to execution; cancelling reopens the bid list at its saved
			// position.
			case Step.Bazaar_ItemBidConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
					(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						SetupStep(Step.Bazaar_ItemBidExecute);
					}
					else
					{
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);
						SetupStep(Step.Bazaar_ItemBidSelect);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					// The open dialog is cancelled before the detail view opens.
					dlgWin_.CancelDialog();
					SetupAndChangeStepToItemDetail(false, true);
				}
				break;
				
			// Same pattern as the bid confirmation, but cancelling returns to the offer list.
			case Step.Bazaar_ItemRepurchaseConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
					(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						SetupStep(Step.Bazaar_ItemRepurchaseExecute);
					}
					else
					{
						scrollInfo_.Clear();
						scrollInfo_.SetScrollPos(selectScrollPos_);
						SetupStep(Step.Bazaar_ItemOfferList);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					dlgWin_.CancelDialog();
					SetupAndChangeStepToItemDetail(false, true);
				}
				break;

			// Fetches the player's own listings in this town and the bazaar fee, then opens the
			// offer list. Without a valid player ID it opens the list straight away.
			case Step.Bazaar_ItemOfferPrepare:// 出品アイテム生成・送信.
				switch (subStep_)
				{
				case 0:
					if (GameSave.IsPlayerIDValid())
					{
						TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
						var req = NetRequestFactory.BuildGetExchangeItemsRequest(GameSave.PlayerID, townInfo.townID);
						req.Block = true;
						req.Callback += (response) =>
						{
							if (response.ContainsKey("results") && (response["results"] != null))
							{
								var offerings = response["results"] as IDictionary<string, object>;
								BazaarData.SetupMyOfferingItems(offerings, false);
							}
							// 手数料.
							object feeObj;
							// TryGetValue reads the fee after the key and null checks.
							if (response.ContainsKey("fee") && (response["fee"] != null) && response.TryGetValue("fee", out feeObj))
							{
								// The fee must be a boxed double. Unboxing needs the exact type,
								// so it is first unboxed as double and then narrowed to float.
								BazaarData.Bazaar.Fee = (float)(double)feeObj;
							}
							
							ChangeSubStep(2);
						};
						NetServiceLocator.GetService().SendRequest(req);
						
						ChangeSubStep(1);
					}
					else
					{
						ChangeSubStep(2);
					}
					break;

				case 1:
					break;
				
				case 2:
					{
						scrollInfo_.Clear();
						SetupStep(Step.Bazaar_ItemOfferList);
					}
					break;
				}
				break;
				
			case Step.Bazaar_ItemOfferList:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					
					SoundManager.Play("KET01");
					selectScrollPos_ = scrollInfo_.GetScrollPos();
					scrollInfo_.Clear();
					
					string itemID = stockList_.GetResultItemID();
					// An empty row without an add button is a free offer slot, so choosing it
					// starts a new listing.
					if (string.IsNullOrEmpty(itemID) && !stockList_.IsResultItemAddButtonUse())
					{
						// 新規出品をしに行く.
						SetupStep(Step.Bazaar_ItemOfferSelect);
					}
					else
					{
						// 予め余っている成約アイテムの情報を入れておく必要がある.
						var item = stockList_.GetResultItemEquipmentData();
						// On an occupied row only items marked ForSale lead anywhere: after a
						// space check, the item is selected for repurchase confirmation. Any other
						// row does nothing.
						if (item.ForSale)
						{
							bool isOverInventory = IsOverInventoryItem();
							if (isOverInventory)
							{
								prevStep_ = step_;
								SetupStep(Step.Common_AddInventorySlot);
							}
							else
							{
								selectItemID_	 = stockList_.GetResultItemID();
								selectItemKey_	 = stockList_.GetResultItemKey();
								selectItemEquip_ = stockList_.GetResultItemEquipmentData();
								selectItemQuantity_	 = stockList_.GetResultItemQuantity();
								// The price for the confirmation comes from the list's buy-price
								// lookup for this item, key, equipment data and quantity.
								selectItemPrice_ = stockList_.GetItemBuyPrice(selectItemID_, selectItemKey_, selectItemEquip_, selectItemQuantity_);
								if (selectItemComment_ == null)
								{
									selectItemComment_ = string.Empty;
								}
								
								SetupStep(Step.Bazaar_ItemRepurchaseConfirm);
							}
						}
					}
				}
				else if (stockList_.IsAddButtonDecide())
				{// 出品枠追加ボタン.
					stockList_.ResetAddButtonDecide();
					SoundManager.Play("KET02");
					
					// 予め余っている成約アイテムの情報を入れておく必要がある.
					var item = stockList_.GetResultItemEquipmentData();
					// The add button on a row without equipment data buys another offer slot. On
					// an occupied row it claims that row's item.
					if (item == null)
					{
						prevStep_ = step_;
						SetupStep(Step.Common_AddOfferSlotByButton);
					}
					else
					{
						bool isOverInventory = false;
						// Space is checked only for items that are both ForSale and Expired.
						// Equipment needs a free slot; stackable items are checked with the row's
						// quantity.
						if ((item != null) && item.ForSale && item.Expired)
						{
							string itemID = stockList_.GetResultItemID();
							if (EquipmentData.IsValidID(itemID))
							{
								if (InventoryData.Inventory.IsUsedSlotFull())
								{
									isOverInventory = true;
								}
							}
							else
							{
								int quantity = (item != null) ? item.Quantity : 1;
								if (InventoryData.Inventory.IsUsedSlotOverWithItems(itemID, quantity))
								{
									isOverInventory = true;
								}
							}
						}

						if (isOverInventory)
						{
							prevStep_ = step_;
							SetupStep(Step.Common_AddInventorySlot);
						}
						else
						{
							selectItemID_ = stockList_.GetResultItemID();
							selectItemKey_ = stockList_.GetResultItemKey();
							selectItemEquip_ = stockList_.GetResultItemEquipmentData();
							selectItemQuantity_ = stockList_.GetResultItemQuantity();
							SetupStep(Step.Bazaar_ItemClaimExecute);
						}
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();

					string itemID = stockList_.GetResultItemID();
					if (!string.IsNullOrEmpty(itemID))
					{
						SetupAndChangeStepToItemDetail();
					}
				}
				break;
				
			// Choosing an item to list prepares the property editor: quantity limits, an initial
			// quantity, and a price range with a starting price.
			case Step.Bazaar_ItemOfferSelect:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					
					if (!stockList_.IsResultItemGrayOut())
					{
						SoundManager.Play("KET01");
						
						selectItemID_	 = stockList_.GetResultItemID();
						selectItemKey_	 = stockList_.GetResultItemKey();
						selectItemEquip_ = stockList_.GetResultItemEquipmentData();
						selectScrollPos_ = scrollInfo_.GetScrollPos();

						scrollInfo_.Clear();

						// 出品プロパティを設定.
						float priceMaxMarkup = BazaarData.Bazaar.OfferingPriceMaxMarkup;
						// Defaults for an item that is neither equipment, consumable nor
						// ingredient: quantity 1 to 100, starting at 1, with the quantity
						// editable.
						bool isConfirmQuantity = false;
						int quantityMinimum = 1;
						int quantityMaximum = 100;
						int quantityInitial = quantityMinimum;
						// Equipment is fixed at quantity 1, and its markup rises with level.
						// Example: a markup of 2.0, an added markup of 0.1 and level 5 give 2.0 ×
						// 1.5 = 3.0.
						if (EquipmentData.IsValidID(selectItemID_))
						{
							quantityMinimum = 1;
							quantityMaximum = 1;
							quantityInitial = 1;
							if (selectItemEquip_ != null)
							{
								priceMaxMarkup *= (1 + (BazaarData.Bazaar.OfferingPriceMaxEquipmentAddMarkup * selectItemEquip_.Level));
							}
							isConfirmQuantity = true;
						}
						else if (ConsumableItemData.IsValidID(selectItemID_) || IngredientItemData.IsValidID(selectItemID_))
						{
							// Stackable items can list at most 100 and at most what is held, and
							// start at the smaller of 10 and the amount held. Example: holding 35
							// gives limits 1 to 35 and a start of 10.
							int quantityPossess = InventoryData.Inventory.GetPossessNum(selectItemID_);
							
							quantityMinimum = 1;
							quantityMaximum = Mathf.Min(quantityPossess, 100);
							quantityInitial = Mathf.Min(quantityPossess, 10);
							isConfirmQuantity = (quantityPossess <= 1);
						}

						// The base price is the equipment's own price when there is equipment
						// data, and the standard price for the ID otherwise.
						int price = 0;
						if (selectItemEquip_ != null)
						{
							price = selectItemEquip_.Price;
						}
						else
						{
							price = EquipmentData.GetStandardPrice(selectItemID_);
						}
						// Example: base 40, starting quantity 10 and markup 2.0 give a maximum of
						// ceil(800) = 800. Any result under 10 is raised to the minimum of 10.
						int priceMin = 10;
						int priceMax = Mathf.CeilToInt(price * quantityInitial * priceMaxMarkup);
						if (priceMax < priceMin)
						{
							priceMax = priceMin;
						}
						// The starting price uses the initial markup and is clamped into the range
						// from the minimum to the maximum. Example: base 40, quantity 10 and
						// initial markup 1.2 give 480.
						int priceInit = Mathf.CeilToInt(price * quantityInitial * BazaarData.Bazaar.OfferingPriceInitialMarkup);
						if (priceInit < priceMin)
						{
							priceInit = priceMin;
						}
						else if (priceInit > priceMax)
						{
							priceInit = priceMax;
						}
						
						// The editor leaves confirm mode, and the comment starts empty.
						offerProp_.SetConfirm(false);
						offerProp_.SetConfirmQuantity(isConfirmQuantity);
						offerProp_.SetQuantity(quantityInitial);
						offerProp_.SetQuantityMin(quantityMinimum);
						offerProp_.SetQuantityMax(quantityMaximum);
						offerProp_.SetPrice(priceInit);
						offerProp_.SetPriceMin(priceMin);
						offerProp_.SetPriceMax(priceMax);
						offerProp_.SetComment(string.Empty);
						
						SetupStep(Step.Bazaar_ItemOfferProperty);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
				
			case Step.Bazaar_ItemOfferProperty:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
				}
				else if (stockList_.IsIconButtonDecide())
				{
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
					// After opening the detail view the switch is left at once, so keyboard and
					// button input are not handled on this pass.
					break;
				}

				if (keyboard_ != null)
				{
					// Same live display as the range editor: typed text with any IME composition
					// shown in dim gray.
					offerProp_.inputtingText = keyboard_.text + "<color=DimGray>" + keyboard_.ime + "</color>";

					if (keyboard_.done || Pad.IsTouchOn())
					{
						if (!keyboard_.wasCanceled)
						{
							SoundManager.Play("KET02");

							// The price markup is recomputed on commit in the same way as in
							// Bazaar_ItemOfferSelect, so a quantity change can reset the price
							// range.
							float priceMaxMarkup = BazaarData.Bazaar.OfferingPriceMaxMarkup;
							int quantity = offerProp_.GetQuantity();
							int quantityMin = offerProp_.GetQuantityMin();
							int quantityMax = offerProp_.GetQuantityMax();
							int price = offerProp_.GetPrice();
							int priceMin = offerProp_.GetPriceMin();
							int priceMax = offerProp_.GetPriceMax();
							
							if (EquipmentData.IsValidID(selectItemID_) && (selectItemEquip_ != null))
							{
								priceMaxMarkup *= 1 + (BazaarData.Bazaar.OfferingPriceMaxEquipmentAddMarkup * selectItemEquip_.Level);
							}
							
							switch ((ShopOfferProperty.BTN_ID)selectPropertyIndex_)
							{
							case ShopOfferProperty.BTN_ID.FORM_QUANTITY:
								// An empty or unparseable quantity becomes 0 and is then raised to
								// the minimum. Example: with limits 1 to 35, typing 250 stores 35.
								quantity = 0;
								{
									int num;
									if (!string.IsNullOrEmpty(keyboard_.text) && int.TryParse(Util.StrConvNarrowNum(keyboard_.text), out num))
									{
										quantity = num;
									}
								}
								if (quantity < quantityMin)
								{
									quantity = quantityMin;
								}
								else if (quantity > quantityMax)
								{
									quantity = quantityMax;
								}
								
								offerProp_.SetQuantity(quantity);
								
								// After a quantity change the maximum price is recomputed from the
								// base price times the new quantity, and the current price is
								// clamped into the new range.
								int price2 = 0;
								if (selectItemEquip_ != null)
								{
									price2 = selectItemEquip_.Price;
								}
								else
								{
									price2 = EquipmentData.GetStandardPrice(selectItemID_);
								}
								priceMin = 10;
								priceMax = Mathf.CeilToInt(price2 * quantity * priceMaxMarkup);
								if (price < priceMin)
								{
									price = priceMin;
								}
								else if (price > priceMax)
								{
									price = priceMax;
								}
								
								offerProp_.SetPrice(price);
								offerProp_.SetPriceMin(priceMin);
								offerProp_.SetPriceMax(priceMax);
								
								break;
								
							case ShopOfferProperty.BTN_ID.FORM_PRICE:
								// An empty or unparseable price becomes 0 and is raised to the
								// price minimum; too high a price is lowered to the stored
								// maximum.
								price = 0;
								{
									int num;
									if (!string.IsNullOrEmpty(keyboard_.text) && int.TryParse(Util.StrConvNarrowNum(keyboard_.text), out num))
									{
										price = num;
									}
								}
								if (price < priceMin)
								{
									price = priceMin;
								}
								else if (price > priceMax)
								{
									price = priceMax;
								}
								
								offerProp_.SetPrice(price);
								
								break;
							case ShopOfferProperty.BTN_ID.FORM_COMMENT:
								// The comment text is stored exactly as typed.
								offerProp_.SetComment(keyboard_.text);
								
								break;
							}
						}
						else
						{
							SoundManager.Play("CANCEL01");
						}
						
						keyboard_.Terminate();
						keyboard_ = null;
						
						offerProp_.inputtingIndex = -1;
						offerProp_.inputtingText = string.Empty;
					}
				}
				
				for (int i = 0; i < (int)ShopOfferProperty.BTN_ID.NUM; ++i)
				{
					if (offerProp_.IsButtonDecide((ShopOfferProperty.BTN_ID)i))
					{
						offerProp_.ResetAllButton();
						SoundManager.Play("KET02");
						
						// A press opens a keyboard only when none is open. Quantity and price
						// start from their current values on a number pad; the comment uses the
						// default keyboard.
						if (keyboard_ == null)
						{
							string defaultStr = null;
							TouchScreenKeyboardType keyType = TouchScreenKeyboardType.Default;
							
							switch ((ShopOfferProperty.BTN_ID)i)
							{
							case ShopOfferProperty.BTN_ID.FORM_QUANTITY:
								defaultStr = offerProp_.GetQuantity().ToString();
								keyType = TouchScreenKeyboardType.NumberPad;
								break;
								
							case ShopOfferProperty.BTN_ID.FORM_PRICE:
								defaultStr = offerProp_.GetPrice().ToString();
								keyType = TouchScreenKeyboardType.NumberPad;
								break;
								
							case ShopOfferProperty.BTN_ID.FORM_COMMENT:
								defaultStr = offerProp_.GetComment();
								keyType = TouchScreenKeyboardType.Default;
								break;
							}
							
							if (defaultStr == null)
							{
								defaultStr = string.Empty;
							}
							
							keyboard_ = new UIKeyboard(defaultStr, keyType);
							offerProp_.inputtingIndex = i;
							offerProp_.inputtingText = defaultStr;
						}

						selectPropertyIndex_ = i;
						
						break;
					}
				}
				// The sub-menu's DECIDE copies quantity, price and comment into the select fields
				// used by the offer request, with a null comment stored as empty.
				if (subMenu_.IsButtonDecide(ShopSubMenu.BTN_ID.DECIDE))
				{
					subMenu_.ResetAllButton();
					SoundManager.Play("KET02");
					
					selectItemQuantity_ = offerProp_.GetQuantity();
					selectItemPrice_ = offerProp_.GetPrice();
					selectItemComment_ = offerProp_.GetComment();
					if (selectItemComment_ == null)
					{
						selectItemComment_ = string.Empty;
					}

					offerProp_.SetConfirm(true);
					
					SetupStep(Step.Bazaar_ItemOfferConfirm);
				}
				break;
				
			// Cancelling leaves confirm mode and returns to the property editor, with the edited
			// values kept.
			case Step.Bazaar_ItemOfferConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
					(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						SetupStep(Step.Bazaar_ItemOfferExecute);
					}
					else
					{
						offerProp_.SetConfirm(false);
						SetupStep(Step.Bazaar_ItemOfferProperty);
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail();
				}
				break;
				
			// Four bazaar actions share one execute flow. The request depends on
			// selectBazaarActionType_, and for Offer also on whether the claim step is active.
			case Step.Bazaar_ItemBidExecute:
			case Step.Bazaar_ItemOfferExecute:
			case Step.Bazaar_ItemClaimExecute:
			case Step.Bazaar_ItemRepurchaseExecute:
				switch (subStep_)
				{
				case 0:
					if (GameSave.IsPlayerIDValid())
					{
						NetRequest netRequest;
						if (selectBazaarActionType_ == BazaarActionType.Bid)
						{
							// 取引アイテム識別子は前方導出.
							netRequest = NetRequestFactory.BuildBuyExchangeItemRequest(GameSave.PlayerID, selectItemEquip_ != null ? selectItemEquip_.ArticleKey : null);
						}
						else if (selectBazaarActionType_ == BazaarActionType.Repurchase)
						{
							// Repurchase cancels the listing by its ArticleKey, as do bid and
							// claim, sending null when there is no equipment data.
							netRequest = NetRequestFactory.BuildCancelExchangeItemRequest(selectItemEquip_ != null ? selectItemEquip_.ArticleKey : null);
						}
						else
						{
							if (step_ == Step.Bazaar_ItemClaimExecute)
							{
								netRequest = NetRequestFactory.BuildClaimExchangeItemRequest(GameSave.PlayerID, selectItemEquip_ != null ? selectItemEquip_.ArticleKey : null);
							}
							else
							{
								TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
								// A new listing sends the town, item, quantity, price, comment and
								// key chosen in the property editor.
								netRequest = NetRequestFactory.BuildOfferExchangeItemRequest(GameSave.PlayerID, townInfo.townID, selectItemID_, selectItemQuantity_, selectItemPrice_, selectItemComment_, selectItemKey_);
							}
						}
						netRequest.Block = true;
						// The callback applies events, quests and the player's exchange totals,
						// each parsed with int.Parse from its string form, then rebuilds the
						// inventory list and moves to 10.
						netRequest.Callback += (response) =>
						{
							if (response.ContainsKey("event") && (response["event"] != null))
							{
								TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as System.Collections.IDictionary, true);
							}

							PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
							if (myPlayer != null)
							{
								if (response.ContainsKey("completedQuests") && (response["completedQuests"] != null))
								{
									PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
								}
								if (response.ContainsKey("exchangeOffers") && (response["exchangeOffers"] != null))
								{
									myPlayer.ExchangeOffers = int.Parse(response["exchangeOffers"].ToString());
								}
								if (response.ContainsKey("exchangePurchases") && (response["exchangePurchases"] != null))
								{
									myPlayer.ExchangePurchases = int.Parse(response["exchangePurchases"].ToString());
								}
								if (response.ContainsKey("goldEarnedAtExchange") && (response["goldEarnedAtExchange"] != null))
								{
									myPlayer.GoldEarnedAtExchange = int.Parse(response["goldEarnedAtExchange"].ToString());
								}
								if (response.ContainsKey("goldSpentAtExchange") && (response["goldSpentAtExchange"] != null))
								{
									myPlayer.GoldSpentAtExchange = int.Parse(response["goldSpentAtExchange"].ToString());
								}
							}

							// 所持品リストを作成し直す.その方が代償選択の色表示ミスが減りそう.
							TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
							townSeqObj.SetupInventoryList();

							ChangeSubStep(10);
						};
						// On failure the flow skips the fade and log and goes to 20, which fetches
						// the listings again.
						netRequest.ErrorCallback += (response) =>
						{// error. back to last step.
							ChangeSubStep(20);
						};
						NetServiceLocator.GetService().SendRequest(netRequest);

						ChangeSubStep(1);
					}
					else
					{
						ChangeSubStep(10);
					}
					break;
				case 1:
					break;

				case 10:// ちょっと待つ.
					FadeMng.GetInstance().StartFade(-0.5f, 16);
					ChangeSubStep(11);
					break;

				case 11:// 完全に見えなくなるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						// Only a claim passes an expired flag, taken from the claimed item, so the
						// log can tell an expired listing apart; any other action passes false.
						bool isClaim = (step_ == Step.Bazaar_ItemClaimExecute);
						bool isExpired = isClaim ? (selectItemEquip_ != null ? selectItemEquip_.Expired : false) : false;
						SetupBidOfferItemLog(selectBazaarActionType_, isClaim, isExpired);
						SetLogFront(true);
						ChangeSubStep(12);
					}
					break;

				case 12:// ログ表示中.
					if (IsLogExist() == false)
					{
						SetLogFront(false);
						FadeMng.GetInstance().StartFade(0.0f, 16);
						ChangeSubStep(13);
					}
					break;

				case 13:// 完全に見えるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						ChangeSubStep(20);
					}
					break;

				// After a bid the filtered flag is cleared and all three categories are fetched
				// again; every other action fetches the player's own listings again.
				case 20:
					if (selectBazaarActionType_ == BazaarActionType.Bid)
					{
						isBazaarFiltered_ = false;
						SetupStep(Step.Bazaar_ItemBidPrepare);
					}
					else
					{
						SetupStep(Step.Bazaar_ItemOfferPrepare);
					}
					break;
				}
				break;
				
			// No preparation is needed beyond resetting the scroll position before showing the
			// gold packages.
			case Step.Bank_Prepare:
				// ゴールド購入に対する特段の前処理はない.
				scrollInfo_.Clear();
				SetupStep(Step.Bank_GoldQuantity);
				break;
				
			// The chosen row's ID is kept in selectItemID_ as the product to buy.
			case Step.Bank_GoldQuantity:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					SoundManager.Play("KET01");
					
					selectItemID_ = stockList_.GetResultItemID();
					
					SetupStep(Step.Bank_GoldBuyConfirm);
				}
				break;
				
			case Step.Bank_GoldBuyConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
						(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						SetupStep(Step.Bank_GoldBuyExecute);
					}
					else
					{
						SetupStep(Step.Bank_GoldQuantity);
					}
				}
				break;
				
			// Purchase is started and not waited on here: sub-step 1 goes to 10 on the next pass
			// and 10 reopens the package list.
			case Step.Bank_GoldBuyExecute:
				switch (subStep_)
				{
				case 0:
					if (GameSave.IsPlayerIDValid())
					{
						BillingServiceLocator.GetService().Purchase(selectItemID_);

						ChangeSubStep(1);
					}
					else
					{
						ChangeSubStep(10);
					}
					break;
				case 1:
					ChangeSubStep(10);
					break;
				case 10:
					SetupStep(Step.Bank_GoldQuantity);
					break;
				}
				break;
				
			// A chosen quest is pushed onto selectItemQuestsForDetail_ before the quest detail
			// opens; the reward claim later reads the top of that stack with Peek.
			case Step.Guild_QuestSelect:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();
					SoundManager.Play("KET01");
					
					QuestData questData = BattleUty.GetQuestData(stockList_.GetResultItemID());
					
					if (questData != null)
					{
						selectItemQuestsForDetail_.Push(questData);
						
						SetupAndChangeStepToQuestDetail();
					}
				}
				else if (stockList_.IsIconButtonDecide())
				{// アイコン押下.
					stockList_.ResetIconButtonDecide();
					SetupAndChangeStepToItemDetail(true);
				}
				break;
				
			// Claims a quest reward. Sub-step 0 finds the quest and its chain and sends the
			// request; 1 waits; 10 starts the quest-clear telop; 11 waits for it and returns to
			// the quest detail.
			case Step.Guild_RewardClaimExecute:
				switch (subStep_)
				{
				case 0:
					// The player is read once here and used inside the callback.
					PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
					string questChainID = null;
					string questID = null;
					if (selectItemQuestsForDetail_.Count > 0)
					{
						QuestData questData = selectItemQuestsForDetail_.Peek();
						if (questData != null)
						{
							questChainID = BattleUty.GetQuestChainIDByQuestID(questData.ID);
							questID = questData.ID;
						}
					}

					// Without both IDs nothing is sent; a warning is logged and the quest detail
					// reopens.
					if (string.IsNullOrEmpty(questChainID) || string.IsNullOrEmpty(questID))
					{
						solritor.Debug.Warning("ShopScene: invalid chain id \"" + questChainID + "\" quest id \"" + questID + "\"");
						SetupStep(Step.Common_QuestDetail);
					}
					else
					{
						var req = NetRequestFactory.BuildClaimQuestRewardRequest(GameSave.PlayerID, questChainID, questID);
						req.Block = true;
						req.Callback += (response) =>
						{
							// レスポンスからインベントリの内容を操作.
							if (response.ContainsKey("gold") && (response["gold"] != null))
							{
								InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
							}
							// newEquipment maps keys to lists of equipment dictionaries, and each
							// entry is added to the inventory.
							if (response.ContainsKey("newEquipment") && (response["newEquipment"] != null))
							{
								IDictionary<string, object> newEq = response["newEquipment"] as IDictionary<string, object>;
								if (newEq != null)
								{
									foreach (KeyValuePair<string, object> kvp in newEq)
									{
										foreach (object equipment in (kvp.Value as IList<object>))
										{
											InventoryData.Inventory.AddEquipment(equipment as IDictionary<string, object>);
										}
									}
								}
							}
							if (response.ContainsKey("item") && (response["item"] != null) &&
								response.ContainsKey("quantity") && (response["quantity"] != null))
							{
								InventoryData.Inventory.IncPossessNum(response["item"].ToString(), Convert.ToInt32(response["quantity"].ToString()));
							}
							
							// 所持品リストを再作成.
							TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
							townSeqObj.SetupInventoryList();
							
							// The player's quest state is updated locally: the chain whose current
							// quest is this one is found and removed, re-added with nextQuest when
							// the server sends one, and the quest is recorded as cleared under
							// that chain.
							if (myPlayer != null)
							{
								// 現在のクエストチェインとクエストID、クリア済みクエスト情報クリア.
								string progressingChainID = null;
								foreach (var quest in myPlayer.CurrentQuests)
								{
									if (quest.Value == questID)
									{
										progressingChainID = quest.Key;
										break;
									}
								}
								if (!string.IsNullOrEmpty(progressingChainID))
								{
									myPlayer.CurrentQuests.Remove(progressingChainID);
									if (response.ContainsKey("nextQuest") && response["nextQuest"] != null)
									{
										// 次のクエストがあるなら現在クエストを登録.
										myPlayer.CurrentQuests.Add(progressingChainID, response["nextQuest"].ToString());
									}
								}
								// A chain with no cleared list yet gets a new empty list before
								// the quest ID is added.
								if (!string.IsNullOrEmpty(progressingChainID))
								{
									if (!myPlayer.ClearedQuests.ContainsKey(progressingChainID))
									{
										myPlayer.ClearedQuests.Add(progressingChainID, new List<string>());
									}
									myPlayer.ClearedQuests[progressingChainID].Add(questID);
								}
								// 最近クリアしたクエスト情報クリア.
								if (myPlayer.CompletedQuests.Contains(questID))
								{
									myPlayer.CompletedQuests.Remove(questID);
								}

								if (response.ContainsKey("completedQuests") && (response["completedQuests"] != null))
								{
									PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
								}
							}

							// クエスト詳細表示がまだ「未クリア」状態にあるので、見た目の上ではそのままで「クリア」「報酬受け取り済み」に置き換える.
							if (questDisp_ != null)
							{
								// The open quest display is switched to cleared with no claimable
								// reward, so it is correct without rebuilding it.
								questDisp_.SetCleared(true);
								questDisp_.SetRewardClaimable(false);
							}
							
							ChangeSubStep(10);
						};
						NetServiceLocator.GetService().SendRequest(req);
						
						ChangeSubStep(1);
					}
					break;

				case 1:
					break;

				case 10:
					EffectTelop.QuestClear();
					ChangeSubStep(11);
					break;

				case 11:
					if (EffectTelop.IsEnd())
					{
						SetupStep(Step.Common_QuestDetail);
					}
					break;
				}
				break;
				
			case Step.Church_Prepare:
				// 職業変更に対する特段の前処理はない.
				
				// 存在する分だけ作らないように気をつけて、パーティーメンバーを記憶しておく.
				churchPartyPlayers_ = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();
				
				// The party list is captured into churchPartyPlayers_ before the job change,
				// because the change rebuilds the party and this copy is used to restore it.
				scrollInfo_.Clear();
				SetupStep(Step.Church_JobSelect);
				break;
				
			// The chosen row is highlighted and its job is kept for the confirmation and the
			// request.
			case Step.Church_JobSelect:
				if (stockList_.IsDecide())
				{
					stockList_.ResetDecide();

					if (!stockList_.IsResultItemGrayOut())
					{
						SoundManager.Play("KET01");
						
						stockList_.SetHighlightItemIndex(stockList_.GetResultItemIndex());
						
						selectJob_ = stockList_.GetResultItemJob();
						
						SetupStep(Step.Church_JobChangeConfirm);
					}
				}
				break;
				
			case Step.Church_JobChangeConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					if ((dlgWin_.GetDialogType()   == DialogWindow.DlgType.YesNo) &&
						(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
					{
						SetupStep(Step.Church_JobChangeExecute);
					}
					else
					{
						SetupStep(Step.Church_JobSelect);
					}
				}
				break;
				
			// Changes job. Sub-step 0 saves the current equipment under the old job, restores the
			// new job's saved equipment where still allowed, and sends the change; the callbacks
			// chain a party save (2) and a town player fetch (3) before the fade and log at 10.
			case Step.Church_JobChangeExecute:
				switch (subStep_)
				{
				case 0:
					if (GameSave.IsPlayerIDValid())
					{
						PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;

						// The current equipment is saved under the old job before myPlayer.Job
						// changes, so switching back can restore it.
						if (myPlayer != null)
						{
							// 現在の装備状況を保存しておく.
							GameSave.SetEquippedEquipments(myPlayer.Job, InventoryData.Inventory.GetEquippedEquipmentsForSave());
						}

						// Each slot is restored only when the saved ID and key are both present,
						// the piece is still in the inventory, and its level requirement for the
						// new job is no higher than the player's level in that job. Otherwise the
						// slot stays empty. Example: a body needing level 20 with the player at 12
						// is left off.
						Dictionary<string, object> eqsForJob = GameSave.GetEquippedEquipments(selectJob_) as Dictionary<string, object>;

						string curBodyID = string.Empty;
						string curBodyKey = string.Empty;
						string curShieldID = string.Empty;
						string curShieldKey = string.Empty;
						string curWeaponID = string.Empty;
						string curWeaponKey = string.Empty;

						if (eqsForJob != null)
						{
							if (eqsForJob.ContainsKey("bodyID") && (eqsForJob["bodyID"] != null) &&
								eqsForJob.ContainsKey("bodyKey") && (eqsForJob["bodyKey"] != null))
							{
								string id = eqsForJob["bodyID"].ToString();
								string key = eqsForJob["bodyKey"].ToString();
								EquipmentData eq = InventoryData.Inventory.SearchEquipmentData(id, key);
								if ((eq != null) && (myPlayer != null) && (eq.GetLevelReq(selectJob_) <= myPlayer.GetLevel(selectJob_)))
								{
									curBodyID = id;
									curBodyKey = key;
								}
							}
							if (eqsForJob.ContainsKey("leftHandID") && (eqsForJob["leftHandID"] != null) &&
								eqsForJob.ContainsKey("leftHandKey") && (eqsForJob["leftHandKey"] != null))
							{
								string id = eqsForJob["leftHandID"].ToString();
								string key = eqsForJob["leftHandKey"].ToString();
								EquipmentData eq = InventoryData.Inventory.SearchEquipmentData(id, key);
								if ((eq != null) && (myPlayer != null) && (eq.GetLevelReq(selectJob_) <= myPlayer.GetLevel(selectJob_)))
								{
									curShieldID = id;
									curShieldKey = key;
								}
							}
							if (eqsForJob.ContainsKey("rightHandID") && (eqsForJob["rightHandID"] != null) &&
								eqsForJob.ContainsKey("rightHandKey") && (eqsForJob["rightHandKey"] != null))
							{
								string id = eqsForJob["rightHandID"].ToString();
								string key = eqsForJob["rightHandKey"].ToString();
								EquipmentData eq = InventoryData.Inventory.SearchEquipmentData(id, key);
								if ((eq != null) && (myPlayer != null) && (eq.GetLevelReq(selectJob_) <= myPlayer.GetLevel(selectJob_)))
								{
									curWeaponID = id;
									curWeaponKey = key;
								}
							}
						}

						// 装備状態を、新しい職業の装備状態に置き換える.
						var equippedEquipments = InventoryData.Inventory.MakeEquippedEquipmentsForSave(curBodyID, curBodyKey, curShieldID, curShieldKey, curWeaponID, curWeaponKey) as Dictionary<string, object>;
						// The new equipment is applied locally before the request is sent.
						InventoryData.Inventory.ApplyEquippedEquipmentsForSave(equippedEquipments);

						// The request carries the same weapon, shield and body IDs and keys that
						// were applied locally, with empty strings for unequipped slots.
						var req = NetRequestFactory.BuildChangeJobRequest(GameSave.PlayerID, selectJob_, curWeaponID, curWeaponKey, curShieldID, curShieldKey, curBodyID, curBodyKey);
						req.Block = true;
						req.Callback += (response) =>
						{
							if (response.ContainsKey("event") && (response["event"] != null))
							{
								TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as System.Collections.IDictionary, false);
							}

							// インベントリの結果を反映.
							if (myPlayer != null)
							{
								// The job and equipment are set on the player, and the other party
								// members' equip status is refreshed.
								myPlayer.Job = selectJob_;

								InventoryData.Inventory.ApplyEquipmentsToPlayer(myPlayer);
								myPlayer.SetupEquipAndConsumableStatus(true);
							}

							// パーティーメンバー(別オブジェクトとして存在しているガワ)の装備も結果を反映.
							for (int num = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum(), i = 0; i < num; ++i)
							{
								PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
								if (player == null)
								{
									continue;
								}
								if ((myPlayer != null) && (player.PlayerID == myPlayer.PlayerID))
								{
									continue;
								}
								player.SetupEquipStatus(true);
							}
							
							// 新しくパーティー一覧データを作り直す. 自分と同様にパーティーを更新する.
							// DeleteCacheはパーティー再設定後に行う.
							PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
							// The party is cut down to just the player and saved, then the avatar
							// and inventory list are refreshed before the party is sent to the
							// server.
							if (myPlayer != null)
							{
								PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer, false);
							}
							PlayerDataHelper.SaveAndSetupReplicaParty();
							
							TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
							townSeqObj.NotifyRefreshAvatarModel();
							
							stockList_.SetupMode(ShopStockList.Mode.Church_JobSelect, townType_, spotType_, null, null, null, null, null, null, 1);
							townSeqObj.SetupInventoryList();// 装備変更の結果を反映.

							var req2 = NetRequestFactory.BuildSetPartyRequest(PlayerDataHelper.MakePartySnapshots());
							req2.Block = true;
							req2.Callback += (response2) =>
							{
								// get fresh game data for prev party members of this town
								var townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
								// Players in this town are fetched again so former party members
								// come back with current data.
								var req3 = NetRequestFactory.BuildGetPlayersInLocationRequest(GameSave.PlayerID, townInfo.townID);
								req3.Block = true;
								req3.Callback += (response3) =>
								{
									PlayerDataHelper.ParseGetPlayersInLocation(response3);

									bool partyChanged = false;

									// Recover as much of the old party as we can without taking the party over the limit
									foreach (PlayerData player in churchPartyPlayers_)
									{
										// Former members are added back in their old order until
										// the party reaches 4, counting the player. Each uses the
										// freshly fetched town copy, and anyone no longer in town
										// is left out.
										if (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() >= 4)
										{
											break;		// Party is full already
										}
										
										if ((myPlayer != null) && (player.PlayerID == myPlayer.PlayerID))
										{
											continue;	// No sense in adding myself to the party twice
										}
										
										// Don't just do this blindly, reacquire the player data we get back from the "cache" 
										// which was just refreshed with a recent SetTownPlayer()
										PlayerData currentPlayerData = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(player.PlayerID);
										if (currentPlayerData != null)
										{
											PlayerMng.GetInstance().PartyPlayers.AddPlayer(currentPlayerData, false);
											partyChanged = true;

											// Ensure new party number is also reflected in the fresh data
											currentPlayerData.SetupEquipAndConsumableStatus(true);										
										}
									}

									// Recover players dropped from the leave list who are back in the party
									foreach (PlayerData player in churchPartyPlayers_)
									{
										// The leave list is brought in line with the party:
										// members who returned are removed from it, and former
										// members who did not return are added to it.
										if (PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(player.PlayerID))
										{
											if (PlayerMng.GetInstance().LeavePlayers.ContainsPlayer(player.PlayerID))
											{
												PlayerMng.GetInstance().LeavePlayers.DeletePlayer(player, true);
											}
										}
										else
										{
											if (!PlayerMng.GetInstance().LeavePlayers.ContainsPlayer(player.PlayerID))
											{
												PlayerMng.GetInstance().LeavePlayers.AddPlayer(player);
											}
										}
									}
									
									// When anyone came back, the party is rebuilt with the player
									// first and the others in their current order, using the
									// snapshot copy from before the change when one exists. It is
									// saved in that order, then refilled with the current objects.
									if (partyChanged)
									{
										// Get the recovered players into the party in the same order they started in,
										// player always goes first
										List<PlayerData> partyList = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();
										PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
										
										// reacquire player in case it got updated from server
										if (myPlayer != null)
										{
											PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer, false);
										}

										// reacquire party members in case they got updated from server, but maintain current order
										foreach (PlayerData player in partyList)
										{
											if (player == null)
											{
												continue;
											}
											
											if ((myPlayer != null) && (player.PlayerID == myPlayer.PlayerID))
											{
												continue;	// No sense in adding myself to the party twice
											}
											// The snapshot from Church_Prepare is preferred for
											// the save, and the current entry is used only when
											// the snapshot lacks that player.
											PlayerData currentPlayerData = churchPartyPlayers_.FirstOrDefault(x => x.PlayerID == player.PlayerID);
											if (currentPlayerData != null)
											{
												PlayerMng.GetInstance().PartyPlayers.AddPlayer(currentPlayerData, false);
											}
											else
											{     // Fall back to existing data if missing
												PlayerMng.GetInstance().PartyPlayers.AddPlayer(player, false);
											}
										}
										
										// Save and set up again, in the changed order									
										PlayerDataHelper.SaveAndSetupReplicaParty();

										// After the save, the party is restored to the same order
										// with the objects from partyList.
										PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
										
										foreach (PlayerData player in partyList)
										{
											PlayerMng.GetInstance().PartyPlayers.AddPlayer(player, false);
										}
									}
									
									ChangeSubStep(10);
								};
								NetServiceLocator.GetService().SendRequest(req3);
								
								ChangeSubStep(3);
							};
							NetServiceLocator.GetService().SendRequest(req2);
							
							ChangeSubStep(2);
						};
						NetServiceLocator.GetService().SendRequest(req);

						ChangeSubStep(1);
					}
					else
					{
						ChangeSubStep(10);
					}
					break;
				case 1:
				case 2:
				case 3:
					break;
				
				case 10:// ちょっと待つ.
					FadeMng.GetInstance().StartFade(-0.5f, 16);
					ChangeSubStep(11);
					break;
				
				case 11:// 完全に見えなくなるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						SetupChangeJobLog();
						SetLogFront(true);
						ChangeSubStep(12);
					}
					break;
				
				case 12:// ログ表示中.
					if (IsLogExist() == false)
					{
						SetLogFront(false);
						FadeMng.GetInstance().StartFade(0.0f, 16);
						ChangeSubStep(13);
					}
					break;
				
				case 13:// 完全に見えるまで待つ.
					if (!FadeMng.GetInstance().IsFading())
					{
						SetupStep(Step.Church_JobSelect);
					}
					break;
				}
				break;
				
			// Gold purchase detour used when a bid costs more than the player has. Sub-step 0
			// moves straight to 10, which offers gold packages when the billing service has
			// products.
			case Step.Common_GoldBuy:
				switch (subStep_)
				{
				case 0:
					ChangeSubStep(10);
					break;

					// 試験的にゴールド使用量不足に対応した.
				case 10:
					{
						// With no products the detour logs a warning and returns to prevStep_
						// without a dialog. Every exit clears the list's pending decisions before
						// returning.
						var productList = BillingServiceLocator.GetService().GetProductList();
						if ((productList != null) && (productList.Count > 0))
						{
							FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
							ChangeSubStep(11);
						}
						else
						{
							solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
							
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;

				case 11:
					if (dlgWin_.IsDialogEnd())
					{
						// An empty product ID from the dialog means nothing was chosen, and the
						// detour returns.
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						if (!string.IsNullOrEmpty(productID_))
						{
							ChangeSubStep(20);
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;

				// Purchase is started and the detour returns at once without waiting for it to
				// finish.
				case 20:
					BillingServiceLocator.GetService().Purchase(productID_);
					
					stockList_.ResetAllDecide();
					SetupStep(prevStep_);
					break;
				}
				break;
				
			// Inventory expansion detour. Sub-step 0 shows a prompt to expand; after Decide, the
			// gold check picks either the slot purchase at 30 or the gold purchase flow at 10.
			case Step.Common_AddInventorySlot:
				switch (subStep_)
				{
				case 0:
					// Yes/Noではなく拡張の呼びかけ.
					StartAddSlotConfirmDialog();
					ChangeSubStep(1);
					break;
				
				case 1:
					if (dlgWin_.IsDialogEnd())
					{
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							// At least 100 gold is needed to go on to the slot request; with less,
							// gold packages are offered instead.
							if (InventoryData.Inventory.Gold >= 100)
							{
								ChangeSubStep(30);
							}
							else
							{
								ChangeSubStep(10);
							}
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;

					// 試験的にゴールド使用量不足に対応した.
				case 10:
					{
						var productList = BillingServiceLocator.GetService().GetProductList();
						if ((productList != null) && (productList.Count > 0))
						{
							FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
							ChangeSubStep(11);
						}
						else
						{
							solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
							
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
					
				case 11:
					if (dlgWin_.IsDialogEnd())
					{
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						if (!string.IsNullOrEmpty(productID_))
						{
							ChangeSubStep(20);
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
					
				case 20:
					BillingServiceLocator.GetService().Purchase(productID_);
					
					stockList_.ResetAllDecide();
					SetupStep(prevStep_);
					break;

				case 30:
					{
						// Five slots are requested. The response sets the new slot count and gold,
						// the list is rebuilt, and a notice is shown at 40 before returning to
						// prevStep_.
						var req = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, 5);
						req.Block = true;
						req.Callback += (response) =>
						{
							if (response.ContainsKey("size") && (response["size"] != null))
							{
								InventoryData.Inventory.SlotNum = Convert.ToInt32(response["size"].ToString());
							}
							if (response.ContainsKey("gold") && (response["gold"] != null))
							{
								InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
							}

							TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
							townSeqObj.SetupInventoryList();

							ChangeSubStep(40);
						};
						req.ErrorCallback += (response) =>
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						};
						NetServiceLocator.GetService().SendRequest(req);

						ChangeSubStep(31);
					}
					break;

				case 31:
					// まて.
					break;

				case 40:
					StartAddSlotNotifyDialog();
					ChangeSubStep(41);
					break;
				
				case 41:
					if (dlgWin_.IsDialogEnd())
					{
						stockList_.ResetAllDecide();
						SetupStep(prevStep_);
					}
					break;
				}
				break;
				
			// Button-driven variant of the same expansion. Gold is checked before any dialog, the
			// confirm dialog is opened with true, and the request and notice follow at 40 and 50.
			case Step.Common_AddInventorySlotByButton:
				switch (subStep_)
				{
				case 0:
					if (InventoryData.Inventory.Gold >= 100)
					{
						ChangeSubStep(30);
					}
					else
					{
						ChangeSubStep(10);
					}
					break;
				
					// 試験的にゴールド使用量不足に対応した.
				case 10:
					{
						var productList = BillingServiceLocator.GetService().GetProductList();
						if ((productList != null) && (productList.Count > 0))
						{
							FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
							ChangeSubStep(11);
						}
						else
						{
							solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
							
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 11:
					if (dlgWin_.IsDialogEnd())
					{
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						if (!string.IsNullOrEmpty(productID_))
						{
							ChangeSubStep(20);
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 20:
					BillingServiceLocator.GetService().Purchase(productID_);

					stockList_.ResetAllDecide();
					SetupStep(prevStep_);
					break;

				case 30:
					StartAddSlotConfirmDialog(true);
					ChangeSubStep(31);
					break;
				
				case 31:
					if (dlgWin_.IsDialogEnd())
					{
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							ChangeSubStep(40);
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 40:
					{
						var req = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, 5);
						req.Block = true;
						req.Callback += (response) =>
						{
							if (response.ContainsKey("size") && (response["size"] != null))
							{
								InventoryData.Inventory.SlotNum = Convert.ToInt32(response["size"].ToString());
							}
							if (response.ContainsKey("gold") && (response["gold"] != null))
							{
								InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
							}

							TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
							townSeqObj.SetupInventoryList();

							ChangeSubStep(50);
						};
						req.ErrorCallback += (response) =>
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						};
						NetServiceLocator.GetService().SendRequest(req);

						ChangeSubStep(41);
					}
					break;

				case 41:
					// まて.
					break;

				case 50:
					StartAddSlotNotifyDialog();
					ChangeSubStep(51);
					break;
				
				case 51:
					if (dlgWin_.IsDialogEnd())
					{
						stockList_.ResetAllDecide();
						SetupStep(prevStep_);
					}
					break;
				}
				break;
				
			// Buys one more bazaar offer slot in the current town. Its cost is the total price
			// from the current slot count to one more, checked before the confirmation.
			case Step.Common_AddOfferSlotByButton:
				switch (subStep_)
				{
				case 0:
					{
						int currentOfferSlotNum = PlayerDataHelper.GetCurrentTownMyOfferingSlots();
						int offerSlotNumDelta = 1;
						// Example: with 3 slots the check uses the price from 3 to 4 slots; less
						// gold than that goes to the gold purchase flow.
						if (InventoryData.Inventory.Gold >= BazaarData.GetOfferingSlotTotalPrice(currentOfferSlotNum, currentOfferSlotNum + offerSlotNumDelta))
						{
							ChangeSubStep(30);
						}
						else
						{
							ChangeSubStep(10);
						}
					}
					break;
					
					// 試験的にゴールド使用量不足に対応した.
				case 10:
					{
						var productList = BillingServiceLocator.GetService().GetProductList();
						if ((productList != null) && (productList.Count > 0))
						{
							FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
							ChangeSubStep(11);
						}
						else
						{
							solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
							
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 11:
					if (dlgWin_.IsDialogEnd())
					{
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						if (!string.IsNullOrEmpty(productID_))
						{
							ChangeSubStep(20);
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 20:
					BillingServiceLocator.GetService().Purchase(productID_);
					
					stockList_.ResetAllDecide();
					SetupStep(prevStep_);
					break;

				case 30:
					StartAddOfferSlotConfirmDialog();
					ChangeSubStep(31);
					break;
				
				case 31:
					if (dlgWin_.IsDialogEnd())
					{
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							ChangeSubStep(40);
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 40:
					{
						string townID = TownData.Town.CurrentLocation;
						// One slot is requested for the current town. The response sets the
						// player's offer slots for that town and the gold.
						var req = NetRequestFactory.BuildAddExchangeSlotsRequest(GameSave.PlayerID, 1, townID);
						req.Block = true;
						req.Callback += (response) =>
						{
							PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
							if (response.ContainsKey("slots") && (response["slots"] != null) && myPlayer != null)
							{
								myPlayer.SetOfferSlots(townID, Convert.ToInt32(response["slots"].ToString()));
							}
							if (response.ContainsKey("gold") && (response["gold"] != null))
							{
								InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
							}
							// アイコンリスト空表示をずっとしないように.
							stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferList, townType_, spotType_, null, null, null, null, null, null, 1);

							// Before the flow moves to 50, the offer list is set up again so the
							// new slot appears.
							ChangeSubStep(50);
						};
						req.ErrorCallback += (response) =>
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						};
						NetServiceLocator.GetService().SendRequest(req);

						ChangeSubStep(41);
					}
					break;

				case 41:
					// まて.
					break;
				
				case 50:
					StartAddOfferSlotNotifyDialog();
					ChangeSubStep(51);
					break;
				
				case 51:
					if (dlgWin_.IsDialogEnd())
					{
						stockList_.ResetAllDecide();
						SetupStep(prevStep_);
					}
					break;
				}
				break;
				
			// Shortens a running job. At least 50 gold is needed before the confirmation; with
			// less, gold packages are offered instead.
			case Step.Common_ReduceTimeByButton:
				switch (subStep_)
				{
				case 0:
					if (InventoryData.Inventory.Gold >= 50)
					{
						ChangeSubStep(30);
					}
					else
					{
						ChangeSubStep(10);
					}
					break;
				
					// 試験的にゴールド使用量不足に対応した.
				case 10:
					{
						var productList = BillingServiceLocator.GetService().GetProductList();
						if ((productList != null) && (productList.Count > 0))
						{
							FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
							ChangeSubStep(11);
						}
						else
						{
							solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
							
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 11:
					if (dlgWin_.IsDialogEnd())
					{
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						if (!string.IsNullOrEmpty(productID_))
						{
							ChangeSubStep(20);
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 20:
					BillingServiceLocator.GetService().Purchase(productID_);
					
					stockList_.ResetAllDecide();
					SetupStep(prevStep_);
					break;

				case 30:
					StartReduceTimeConfirmDialog();
					ChangeSubStep(31);
					break;
				
				case 31:
					if (dlgWin_.IsDialogEnd())
					{
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							ChangeSubStep(40);
						}
						else
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						}
					}
					break;
				
				case 40:
					{
						// Asks for one reduction on the current slot, addressed the same way as in
						// Make_ItemMakeExecute.
						var req = NetRequestFactory.BuildReduceSynthesisTimeRequest(GameSave.PlayerID, ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_), 1);
						req.Block = true;
						req.Callback += (response) =>
						{
							if (response.ContainsKey("gold") && (response["gold"] != null))
							{
								InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
							}

							if (response.ContainsKey("result") && (response["result"] != null))
							{
								string slotId = ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_);
								// The updated job replaces any stored job for the slot.
								// Dictionary.Add throws for an existing key, so the indexer is
								// used when the slot is already present.
								if (InventoryData.Inventory.SynthesisResults.ContainsKey(slotId))
								{
									InventoryData.Inventory.SynthesisResults[slotId] = response["result"] as Dictionary<string, object>;
								}
								else
								{
									InventoryData.Inventory.SynthesisResults.Add(slotId, response["result"] as Dictionary<string, object>);
								}
								
								// 通知を登録.
								var townId = TownData.Town.CurrentLocation;
								// A new notification is scheduled with the shortened end time from
								// the response.
								var dt = TimelineDataHelper.GetDateTimeByNetString((response["result"] as Dictionary<string, object>)["endTime"].ToString());
								NotificationServiceLocator.GetService().SynthesisComplete(townId, selectSynthType_, (response["result"] as Dictionary<string, object>)["resultID"].ToString(), dt);
							}

							ChangeSubStep(50);
						};
						req.ErrorCallback += (response) =>
						{
							stockList_.ResetAllDecide();
							SetupStep(prevStep_);
						};
						NetServiceLocator.GetService().SendRequest(req);

						ChangeSubStep(41);
					}
					break;

				case 41:
					// まて.
					break;

				// After the notice is closed the flow returns to prevStep_, normally
				// Make_Processing, which then polls the slot's state again.
				case 50:
					StartReduceTimeNotifyDialog();
					ChangeSubStep(51);
					break;
				
				case 51:
					if (dlgWin_.IsDialogEnd())
					{
						stockList_.ResetAllDecide();
						SetupStep(prevStep_);
					}
					break;
				}
				break;
			}

			// subStepCount_ goes up once on every call, whichever step ran and even when the step
			// changed during the call.
			++subStepCount_;
		}
	}
}
