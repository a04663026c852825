/*
 * Runs the alchemist and blacksmith shop screen as a step machine. ProcMain polls the widgets for
 * the current step_ and subStep_, and SetupStep prepares the banner, stock list, sub menu and
 * dialog for a step before ChangeStep is called. A top-menu button selects a synthesis type and
 * slot. An empty slot leads through selection, quantity, recipe or confirmation to execution,
 * which sends a synthesize request and deducts inventory locally in its callback. An occupied slot
 * shows processing or processed; claiming it fetches the result and then the inventory. Fusion
 * picks two items and fetches a server preview first. All steps share the select* fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania {
/// <summary>
/// Extends ShopSceneBase. ProcMain, SetupStep and DoHomeNaviBarButtonCommand each run their own
/// switch first and then forward to the base implementation.
/// </summary>
public class ShopSceneMake : ShopSceneBase {

  // サブステップ (case ラベルの値)
  enum SubStep {
    /// <summary>
    /// Values are the literal case labels used in ProcMain, so a value here and its case label must
    /// change together. Several names share a number (Prepare_Fetch and Execute_Fetch are both 1,
    /// Prepare_Done and ClaimExecute_Fetch are both 2). Each step's switch reads subStep_ on its
    /// own, so the overlap does not collide.
    /// </summary>
    Prepare_Fetch = 1, Prepare_Done = 2,
    Execute_Fetch = 1, ClaimExecute_Fetch = 2,
    /// <summary>
    /// Sub-steps 10 to 13 are the result-log sequence shared by execute and claim: start fade-out,
    /// wait for fade-out and show the log, wait for the log to close and start fade-in, wait for
    /// fade-in.
    /// </summary>
    Execute_Done = 10, Execute_FadeOut = 11, Execute_LogWait = 12, Execute_FadeIn = 13,
  }

  //----------------------------------------------------------------------------
  //  関数
  //----------------------------------------------------------------------------
  public ShopSceneMake() {
  }

  /// <summary>
  /// Clears the cached fusion preview result before the base initialisation. Synthesis_ItemRecipe
  /// reuses any non-null cached preview instead of requesting a new one, so a preview from an
  /// earlier visit could otherwise be shown.
  /// </summary>
  public override void Init() {
    selectItemEquipForSynthResult_ = null;

    base.Init();
  }

  /// <summary>
  /// True only when step_ is one of the six Make_ steps from item select to processed and the
  /// selected type is Strengthen. The Decline, Synthesize and Polish predicates below use the same
  /// pattern with different step sets and types.
  /// </summary>
  public override bool IsBlacksmithEnhanceViewing() {
    switch (step_) {
      case Step.Make_ItemSelect:
      case Step.Make_ItemQuantity:
      case Step.Make_ItemRecipe:
      case Step.Make_ItemConfirm:
      case Step.Make_Processing:
      case Step.Make_Processed:
        if (selectSynthType_ == SynthesisType.Strengthen) {
          return true;
        }
        break;
    }

    return false;
  }

  public override bool IsBlacksmithDeclineViewing() {
    switch (step_) {
      case Step.Make_ItemSelect:
      case Step.Make_ItemQuantity:
      case Step.Make_ItemRecipe:
      case Step.Make_ItemConfirm:
      case Step.Make_Processing:
      case Step.Make_Processed:
        if (selectSynthType_ == SynthesisType.Downgrade) {
          return true;
        }
        break;
    }

    return false;
  }

  /// <summary>
  /// The Fusion step set leaves out Make_ItemSelect and the Make_ confirm steps. It adds every
  /// Synthesis_ step, because Fusion selects its materials through that separate flow.
  /// </summary>
  public override bool IsBlacksmithSynthesizeViewing() {
    switch (step_) {
      case Step.Make_Processing:
      case Step.Make_Processed:
      case Step.Synthesis_ItemRecipe:
      case Step.Synthesis_ItemSelect:
      case Step.Synthesis_ItemPreviewPrepare:
      case Step.Synthesis_ItemPreview:
      case Step.Synthesis_ItemConfirm:
        if (selectSynthType_ == SynthesisType.Fusion) {
          return true;
        }
        break;
    }

    return false;
  }

  /// <summary>
  /// The Polish step set covers item select, Polish_ItemConfirm and the two processing steps. It
  /// has no recipe or quantity step, because Polish goes straight from selection to confirmation.
  /// </summary>
  public override bool IsBlacksmithPolishViewing() {
    switch (step_) {
      case Step.Make_Processing:
      case Step.Make_Processed:
      case Step.Make_ItemSelect:
      case Step.Polish_ItemConfirm:
        if (selectSynthType_ == SynthesisType.Polish) {
          return true;
        }
        break;
    }

    return false;
  }

  /// <summary>
  /// Each case either waits by breaking without change, or advances by calling SetupStep or
  /// ChangeSubStep. Asynchronous steps move forward only through network callbacks that call
  /// ChangeSubStep or SetupStep. base.ProcMain runs after every case.
  /// </summary>
  protected override void ProcMain() {
    switch (step_) {
      case Step.TopMenu: {
        // Refreshes shop info on every pass while the top menu is shown, for Alchemist and
        // Blacksmith spots only. Slot button states then follow current slot data.
        switch (spotType_) {
          case SpotType.Alchemist:
          case SpotType.Blacksmith:
            menu_.SetupShopInfo(townType_, spotType_);
            break;
        }

        // Polls the five menu buttons 0 to 4. The index is passed on to SetSelectItemOnTopMenu,
        // which maps it to a synthesis type, a slot index and a next step.
        for (int i = 0; i < 5; ++i) {
          if (menu_.IsButtonDecide((ShopMenu.BTN_ID)i) == true) {
            menu_.ResetAllButton();

            SoundManager.Play("KET02", null, 0.0f);
            SetSelectItemOnTopMenu(i);
          }
        }
        break;
      }

      // メイク前準備
      case Step.Make_Prepare: {
        // Make_Prepare makes sure shop data exists before the item list is built. Sub-step 0 skips
        // straight to 2 when the data is already cached. Otherwise it sends a GetShop request and
        // waits in sub-step 1.
        switch (subStep_) {
          case 0: {
            // 店舗データのサーバーからのフェッチチェック
            if (ShopData.ValidDataExists(shopID_) == true) {
              // 店舗データのフェッチ済みなので準備完了
              ChangeSubStep((int)SubStep.Prepare_Done);
            } else {
              NetRequest request = NetRequestFactory.BuildGetShopRequest(shopID_);
              request.Block = true;
              NetServiceLocator.GetService().SendRequest(request);

              ChangeSubStep((int)SubStep.Prepare_Fetch);
            }
            break;
          }

          // No callback is attached to the GetShop request. Sub-step 1 detects arrival by polling
          // ValidDataExists on each pass.
          case 1: {
            // 店舗データが取れたかチェック

            if (ShopData.ValidDataExists(shopID_) == true) {
              // 店舗データのフェッチ済みなので準備完了
              ChangeSubStep((int)SubStep.Prepare_Done);
            }
            break;
          }

          case 2: {
            // Builds the item list in Make_ItemSelect mode with no preselected items and quantity
            // 1. For Alchemy and Synthesis, SetupStep(Make_ItemSelect) calls the same mode again
            // and also sets the banner.
            stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
            // Drops any stored scroll state so the fresh list does not reuse a position from
            // another list.
            scrollInfo_.Clear();

            SetupStep(Step.Make_ItemSelect);
            break;
          }
        }
        break;
      }

      // メイク対象選択
      case Step.Make_ItemSelect: {
        // On a decision the chosen item's ID, key, equipment data and list scroll position are
        // stored for later steps. The synthesis type then picks the next step: Alchemy and
        // Strengthen ask for a quantity, Downgrade confirms directly, Fusion and Synthesis show a
        // recipe, and any other type goes to Polish_ItemConfirm.
        if (stockList_.IsDecide() == true) {
          SoundManager.Play("KET01", null, 0.0f);

          selectItemID_ = stockList_.GetResultItemID();
          selectItemKey_ = stockList_.GetResultItemKey();
          selectItemEquip_ = stockList_.GetResultItemEquipmentData();
          // Saved so that backing out of quantity, recipe or confirm steps can restore this list's
          // position (see the restores below and in DoHomeNaviBarButtonCommand).
          selectScrollPos_ = scrollInfo_.GetScrollPos();

          scrollInfo_.Clear();

          if (selectSynthType_ == SynthesisType.Alchemy) {
            SetupStep(Step.Make_ItemQuantity);
          } else if (selectSynthType_ == SynthesisType.Strengthen) {
            SetupStep(Step.Make_ItemQuantity);
          } else if (selectSynthType_ == SynthesisType.Downgrade) {
            // Downgrade, Fusion, Synthesis and Polish skip the quantity step, so the quantity is
            // fixed at 1 here. The execute request and the result log read it later.
            selectItemQuantity_ = 1;  // 商品数（装備品なので1）
            SetupStep(Step.Make_ItemConfirm);
          } else if (selectSynthType_ == SynthesisType.Fusion) {
            selectItemQuantity_ = 1;  // 商品数（装備品なので1）
            SetupStep(Step.Make_ItemRecipe);
          } else if (selectSynthType_ == SynthesisType.Synthesis) {
            selectItemQuantity_ = 1;  // 商品数（特殊アイテムなので1）
            SetupStep(Step.Make_ItemRecipe);
          } else {
            selectItemQuantity_ = 1;  // 商品数（装備品なので1）
            SetupStep(Step.Polish_ItemConfirm);
          }
        } else if (stockList_.IsIconButtonDecide() == true) {
          // The icon-button flag is reset before the detail view opens, so the same press is not
          // handled again on the next pass. Every step below that opens the detail view does the
          // same.
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        }
        break;
      }

      // オートメイク対象数選択
      case Step.Make_ItemQuantity: {
        if (stockList_.IsDecide() == true) {
          SoundManager.Play("KET01", null, 0.0f);

          // The quantity chosen here feeds the recipe list, the confirm message choice (Alchemy:
          // above 1 picks the _Quantity message) and the execute request.
          selectItemQuantity_ = stockList_.GetResultItemQuantity();

          // Kept apart from selectScrollPos_, so backing out of the recipe returns to the quantity
          // list at its own position.
          quantityScrollPos_ = scrollInfo_.GetScrollPos();

          scrollInfo_.Clear();

          SetupStep(Step.Make_ItemRecipe);
        } else if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        }
        break;
      }

      // メイクレシピ確認
      case Step.Make_ItemRecipe: {
        // The dialog polled here is started by SetupStep through StartConfirmDialog. Only a YesNo
        // dialog answered with Decide goes on to execution. An OK dialog, used for shortage or
        // unable results, and any other answer both lead back.
        if (dlgWin_.IsDialogEnd() == true) {
          DialogWindow.DlgType dlgType = dlgWin_.GetDialogType();
          DialogWindow.DlgResult dlgResult = dlgWin_.GetDialogResult();

          if ((dlgType == DialogWindow.DlgType.YesNo) && (dlgResult == DialogWindow.DlgResult.Decide)) {
            SetupStep(Step.Make_ItemMakeExecute);
          } else {
            // 前の画面に戻らせる

            if (selectSynthType_ == SynthesisType.Alchemy) {
              scrollInfo_.Clear();
              scrollInfo_.SetScrollPos(quantityScrollPos_);

              SetupStep(Step.Make_ItemQuantity);
            } else if (selectSynthType_ == SynthesisType.Strengthen) {
              scrollInfo_.Clear();
              scrollInfo_.SetScrollPos(quantityScrollPos_);

              SetupStep(Step.Make_ItemQuantity);
            } else {
              scrollInfo_.Clear();
              scrollInfo_.SetScrollPos(selectScrollPos_);

              SetupStep(Step.Make_ItemSelect);
            }
          }
        } else if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        }
        break;
      }

      // メイク前情報確認
      case Step.Make_ItemConfirm: {
        // Reached only by Downgrade. Same rule as the recipe step: only YesNo plus Decide
        // executes; anything else returns to item select at the saved position.
        if (dlgWin_.IsDialogEnd() == true) {
          DialogWindow.DlgType dlgType = dlgWin_.GetDialogType();
          DialogWindow.DlgResult dlgResult = dlgWin_.GetDialogResult();

          if ((dlgType == DialogWindow.DlgType.YesNo) && (dlgResult == DialogWindow.DlgResult.Decide)) {
            SetupStep(Step.Make_ItemMakeExecute);
          } else {
            // メイク対象選択に戻させる
            scrollInfo_.Clear();
            scrollInfo_.SetScrollPos(selectScrollPos_);

            SetupStep(Step.Make_ItemSelect);
          }
        } else if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        }
        break;
      }

      // 磨き前情報確認
      case Step.Polish_ItemConfirm: {
        // Reached only by Polish. Its dialog comes from the Polish_ItemConfirm setup, and the same
        // YesNo plus Decide rule applies.
        if (dlgWin_.IsDialogEnd() == true) {
          DialogWindow.DlgType dlgType = dlgWin_.GetDialogType();
          DialogWindow.DlgResult dlgResult = dlgWin_.GetDialogResult();

          if ((dlgType == DialogWindow.DlgType.YesNo) && (dlgResult == DialogWindow.DlgResult.Decide)) {
            SetupStep(Step.Make_ItemMakeExecute);
          } else {
            // メイク対象選択に戻させる
            scrollInfo_.Clear();
            scrollInfo_.SetScrollPos(selectScrollPos_);

            SetupStep(Step.Make_ItemSelect);
          }
        } else if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        }

        break;
      }

      // メイク実行
      case Step.Make_ItemMakeExecute: {
        // Sub-step 0 sends the synthesize request and moves to 1. Sub-step 1 waits for the
        // callback, which jumps to 10. Sub-steps 10 to 13 play the start-of-work log and return to
        // the top menu.
        switch (subStep_) {
          case 0: {
            // 自身のプレイヤーIDが有効か
            if (GameSave.IsPlayerIDValid() == true) {
              NetRequest request = null;
              // Fusion sends empty strings in the single-item ID and key fields and puts both
              // material IDs and keys in the second group. The other types fill only the
              // single-item fields. Null keys are sent as empty strings in both cases.
              if (selectSynthType_ == SynthesisType.Fusion) {
                string tmpItemId1 = selectItemID_;
                string tmpItemId2 = selectItemID2_;
                request = NetRequestFactory.BuildSynthesizeItemsRequest(
                  GameSave.PlayerID,
                  shopID_,
                  ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_),
                  selectSynthType_,
                  string.Empty,
                  string.Empty,
                  tmpItemId1,
                  tmpItemId2,
                  selectItemKey_ != null ? selectItemKey_ : string.Empty,
                  selectItemKey2_ != null ? selectItemKey2_ : string.Empty,
                  selectItemQuantity_);
              } else {
                int tmpItemQuantity = selectItemQuantity_;
                request = NetRequestFactory.BuildSynthesizeItemsRequest(
                 GameSave.PlayerID,
                 shopID_,
                 ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_),
                 selectSynthType_,
                 selectItemID_,
                 selectItemKey_ != null ? selectItemKey_ : string.Empty,
                 string.Empty,
                 string.Empty,
                 string.Empty,
                 string.Empty,
                 tmpItemQuantity);
              }

              request.Block = true;
              // On success the callback syncs local state with the server result. It updates gold,
              // records the slot's synthesis result, schedules a completion notification, removes
              // consumed inventory locally by type, rebuilds the town inventory list and starts
              // the log sequence.
              request.Callback += delegate (IDictionary<string, object> response) {
                // 所持金
                if (response.ContainsKey("gold") && (response["gold"] != null)) {
                  // The value goes through ToString and then Convert.ToInt32, so a boxed number or
                  // a numeric string both parse. A non-numeric string throws FormatException, and
                  // a value outside the int range throws OverflowException.
                  InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
                }

                // 合成結果
                if (response.ContainsKey("result") && (response["result"] != null)) {
                  // Stored under the same slot ID that was sent in the request, built from shop
                  // ID, synthesis type and slot index.
                  InventoryData.Inventory.SynthesisResults.Add(ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_), response["result"] as Dictionary<string, object>);

                  // ローカル通知をオンにして時間経過時に通知されるようにする
                  string townID = TownData.Town.CurrentLocation;
                  // The result's endTime string is converted through the timeline helper. The
                  // notification is then scheduled for the current town with the result ID at that
                  // time.
                  System.DateTime endTime = TimelineDataHelper.GetDateTimeByNetString((response["result"] as Dictionary<string, object>)["endTime"].ToString());
                  NotificationServiceLocator.GetService().SynthesisComplete(townID, selectSynthType_, (response["result"] as Dictionary<string, object>)["resultID"].ToString(), endTime);
                }

                // Mirrors the server's consumption locally instead of reloading the inventory.
                // Alchemy passes the chosen quantity to the recipe lookup; Synthesis passes 1.
                // Strengthen removes the recipe items and then the base equipment. Downgrade
                // removes only the equipment. Fusion removes recipe items and both materials.
                // Polish removes the equipment and then the polishing recipe items.
                switch (selectSynthType_) {
                  case (SynthesisType.Alchemy): {
                    // 錬金した材料とゴールドを消費したので、再セット
                    Dictionary<string, int> ingredientItems = stockList_.GetItemRecipeItems(selectItemID_, null, null, selectItemQuantity_, selectSynthType_);
                    InventoryData.Inventory.RemoveItems(ingredientItems);
                    break;
                  }

                  case (SynthesisType.Synthesis): {
                    // 合成した材料を消費したので、再セット
                    Dictionary<string, int> ingredientItems = stockList_.GetItemRecipeItems(selectItemID_, null, null, 1, selectSynthType_);
                    InventoryData.Inventory.RemoveItems(ingredientItems);
                    break;
                  }

                  case (SynthesisType.Strengthen): {
                    // 強化には装備品を素材（ベース）としてしか材料にしないので素材を消した分だけで良い
                    Dictionary<string, int> ingredientItems = stockList_.GetItemRecipeItems(selectItemID_, selectItemKey_, selectItemEquip_, selectItemQuantity_, selectSynthType_);
                    InventoryData.Inventory.RemoveItems(ingredientItems);

                    // 指定した装備を消す
                    InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
                    break;
                  }

                  case (SynthesisType.Downgrade): {
                    // 指定した装備を消す
                    InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
                    break;
                  }

                  case (SynthesisType.Fusion): {
                    // Fusion and Polish take their recipes from subMenu_, not stockList_, and pass
                    // both item pairs.
                    Dictionary<string, int> ingredientItems = subMenu_.GetSynthesizeFusionRecipeItems(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_);
                    InventoryData.Inventory.RemoveItems(ingredientItems);
                    InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
                    InventoryData.Inventory.RemoveEquipmentData(selectItemID2_, selectItemKey2_);
                    break;
                  }

                  case (SynthesisType.Polish): {
                    // 磨く
                    InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
                    // 材料はポリッシング石
                    Dictionary<string, int> ingredientItems = subMenu_.GetSynthesizePolishRecipeItems(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_);
                    //装備を削除し、特殊アイテムを削除する。
                    InventoryData.Inventory.RemoveItems(ingredientItems);
                    break;
                  }
                }

                // セットアップ（タウン画面のライブなのでタウンのみの処理）
                TownSeqObj town = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                town.SetupInventoryList();

                // Moves from the idle sub-step 1 to the log sequence.
                ChangeSubStep((int)SubStep.Execute_Done);

                return;
              };
              // Returns to the top menu only when the response carries an error and the error
              // dialog was closed with Decide. Other results leave the step as it is.
              request.ErrorResultCallback += delegate (IDictionary<string, object> response, DialogWindow.DlgResult result) {
                if (response.ContainsKey("error") && (response["error"] != null) && (result == DialogWindow.DlgResult.Decide)) {
                  SetupStep(Step.TopMenu);
                }
              };
              NetServiceLocator.GetService().SendRequest(request);

              //アイテム作成
              if (!EventFlag.Get("TutoWorkShopMaking")) {
                eeafPlugin.CPA(GameConst.EEAFId, "2", GameSave.PlayerID ?? string.Empty, string.Empty);
              }

              // Waits in sub-step 1 until the callback runs.
              ChangeSubStep((int)SubStep.Execute_Fetch);
              break;
            } else {
              // ゲームの設定やログイン処理が内部エラーを起こしている可能性あり。
              ChangeSubStep((int)SubStep.Execute_Done);
            }
            break;
          }

          // フェッチ中
          case 1: {
            break;
          }

          // ログ演出のフェードアウト開始
          case 10: {
            // Begins the fade-out; sub-step 11 polls IsFading until it ends.
            FadeMng.GetInstance().StartFade(-0.5f, 32);
            ChangeSubStep((int)SubStep.Execute_FadeOut);
            break;
          }

          // ログ演出のフェードアウト待ち
          case 11: {
            if (FadeMng.GetInstance().IsFading() == false) {
              // Passing false selects the Start… timeline event types, which mark that work has
              // begun; the claim flow passes true.
              SetupMakeItemLog(selectSynthType_, false);
              SetLogFront(true);

              ChangeSubStep((int)SubStep.Execute_LogWait);
            }
            break;
          }

          // ログ演出の終了待ち
          case 12: {
            // Waits until the log display is gone, clears the front flag set at sub-step 11, then
            // starts the fade-in.
            if (IsLogExist() == false) {
              SetLogFront(false);
              FadeMng.GetInstance().StartFade(0.0f, 16);

              ChangeSubStep((int)SubStep.Execute_FadeIn);
            }
            break;
          }

          // ログ演出のフェードイン待ち
          case 13: {
            if (FadeMng.GetInstance().IsFading() == false) {
              // Returns to the top menu only once the fade-in has finished.
              SetupStep(Step.TopMenu);
            }
            break;
          }
        }
        break;
      }

      // メイク中断（素材を返すのではなくお金を払って即時中断終了するので、返却担当ステップを兼用する）
      case Step.Make_ItemClaimExecute: {
        // Claim flow. Sub-step 0 requests the slot's synthesis result. That callback applies
        // events, completed quests and synthesis counts, then sends an inventory request and sets
        // sub-step 2. The inventory callback sets sub-step 10. Either error callback returns to
        // the top menu. With an invalid player ID nothing is sent, and the check repeats on the
        // next pass.
        switch (subStep_) {
          case 0: {
            // 自身のプレイヤーIDが有効か
            if (GameSave.IsPlayerIDValid() == true) {
              string slotID = ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_);

              NetRequest requestResult = NetRequestFactory.BuildGetSynthesisResultRequest(GameSave.PlayerID, shopID_, slotID);
              requestResult.Block = true;
              requestResult.Callback += delegate (IDictionary<string, object> response) {
                // イベント
                if (response.ContainsKey("event") && (response["event"] != null)) {
                  // Events are passed as a non-generic IDictionary; the `as` cast gives null for
                  // any other type.
                  TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as IDictionary, true);
                }
                // クエスト
                if (response.ContainsKey("completedQuests") && (response["completedQuests"] != null)) {
                  PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as IList);
                }
                // プレイヤー固有回数
                {
                  // Counts are replaced as a whole: cleared, then refilled from the response. Keys
                  // must match SynthesisType names exactly, because Enum.Parse is case-sensitive
                  // here, and values must parse as ints. For example, the pair "Alchemy" → "3"
                  // adds SynthesisType.Alchemy with 3.
                  PlayerData tmpPlayerData = PlayerMng.GetInstance().MyPlayer;
                  if (tmpPlayerData != null) {
                    if (response.ContainsKey("synthesisCount") && (response["synthesisCount"] != null)) {
                      tmpPlayerData.SynthesisCount.Clear();
                      IDictionary<string, object> tmpSynthesisCount = response["synthesisCount"] as IDictionary<string, object>;
                      foreach (KeyValuePair<string, object> keyValue in tmpSynthesisCount) {
                        tmpPlayerData.SynthesisCount.Add((SynthesisType)System.Enum.Parse(typeof(SynthesisType), keyValue.Key), int.Parse(keyValue.Value.ToString()));
                      }
                    }
                  }
                }

                // Unlike the execute flow, the claim reloads the inventory from the server rather
                // than editing it locally. The request is chained inside the result callback, so
                // the inventory is fetched only after the claim succeeds.
                NetRequest requestInventory = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
                requestInventory.Block = true;
                // invResponse is not read here; the callback only rebuilds the town inventory list
                // and starts the log sequence.
                requestInventory.Callback += delegate (IDictionary<string, object> invResponse) {
                  // セットアップ（タウン画面のライブなのでタウンのみの処理）
                  TownSeqObj town = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                  town.SetupInventoryList();

                  ChangeSubStep((int)SubStep.Execute_Done);

                  return;
                };
                requestInventory.ErrorCallback += delegate (IDictionary<string, object> invResponse) {
                  SetupStep(Step.TopMenu);

                  return;
                };
                NetServiceLocator.GetService().SendRequest(requestInventory);

                // Marks that the result arrived and the inventory fetch is in flight. The sub-step
                // goes from 1 to 2 to 10.
                ChangeSubStep((int)SubStep.ClaimExecute_Fetch);
              };
              requestResult.ErrorCallback += delegate (IDictionary<string, object> response) {
                SetupStep(Step.TopMenu);

                return;
              };
              NetServiceLocator.GetService().SendRequest(requestResult);

              // Sub-step 1 covers the time until the result callback runs.
              ChangeSubStep((int)SubStep.Execute_Fetch);
              break;
            }
            break;
          }

          // フェッチ処理中
          case 1:
          // Both waiting sub-steps are idle; only the callbacks move the flow on.
          case 2: {
            break;
          }

          // ログ演出のフェードアウト開始
          case 10: {
            FadeMng.GetInstance().StartFade(-0.5f, 32);
            ChangeSubStep((int)SubStep.Execute_FadeOut);
            break;
          }

          // ログ演出のフェードアウト待ち
          case 11: {
            if (FadeMng.GetInstance().IsFading() == false) {
              // Unlike the execute flow, a collect sound plays, and the log uses the completion
              // event types (isForClaim true).
              SoundManager.Play("SD_COLLECT01", null, 0.0f);

              SetupMakeItemLog(selectSynthType_, true);
              SetLogFront(true);

              ChangeSubStep((int)SubStep.Execute_LogWait);
            }
            break;
          }

          // ログ演出の終了待ち
          case 12: {
            if (IsLogExist() == false) {
              SetLogFront(false);
              FadeMng.GetInstance().StartFade(0.0f, 16);

              ChangeSubStep((int)SubStep.Execute_FadeIn);
            }
            break;
          }

          // ログ演出のフェードイン待ち
          case 13: {
            if (FadeMng.GetInstance().IsFading() == false) {
              SetupStep(Step.TopMenu);
            }
            break;
          }
        }
        break;
      }

      // メイク・オート生成・チャージ処理中
      case Step.Make_Processing: {
        // The checks run in a fixed order. The icon button comes first. Then completion is checked
        // from the shop slot state. Only while still processing are the sub-menu buttons polled.
        if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        } else if (ShopDataHelper.GetShopSlotSynthesisState(townType_, spotType_, selectSynthType_, selectSlotIndex_) == SynthesisState.Processed) {
          // 制作終了
          Dictionary<string, object> synthProcessData = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);
          if (synthProcessData != null) {
            if (synthProcessData.ContainsKey("equipment") && (synthProcessData["equipment"] != null)) {
              List<object> resultList = (List<object>)synthProcessData["equipment"];
              if ((selectSynthType_ == SynthesisType.Fusion) && (resultList.Count >= 3)) {
                Dictionary<string, object> resultData = (Dictionary<string, object>)resultList[2];
                selectItemEquip_ = EquipmentData.ParseEquipment(resultData, false);
                selectItemID_ = selectItemEquip_.EquipmentID;
                selectItemKey_ = selectItemEquip_.EquipmentKey;
                selectItemID2_ = null;
                selectItemKey2_ = null;
                selectItemEquip2_ = null;
              }
            }
            // Defaults to 1 when the process data has no quantity. Convert.ToInt32 also accepts
            // boxed long or double values from parsed data.
            int newQuantity = 1;
            if (synthProcessData.ContainsKey("quantity") && (synthProcessData["quantity"] != null)) {
              newQuantity = System.Convert.ToInt32(synthProcessData["quantity"]);
            }
            selectItemQuantity_ = newQuantity;
          }

          SetupStep(Step.Make_Processed);
        } else {
          // Two sub-menu buttons are checked. Only button 0 acts here: it opens the time-reduction
          // step. A press of button 1 just resets the buttons. The loop stops at the first pressed
          // button.
          for (int i = 0; i < 2; ++i) {
            if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i) == true) {
              subMenu_.ResetAllButton();

              if (i == 0) {
                SoundManager.Play("KET02", null, 0.0f);

                // Records the step to return to after Common_ReduceTimeByButton.
                prevStep_ = step_;
                SetupStep(Step.Common_ReduceTimeByButton);
              }

              break;
            }
          }
        }
        break;
      }

      // メイク・オート生成・チャージ完了後の回収状態
      case Step.Make_Processed: {
        if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        } else {
          // Button 0 claims the finished work, but first checks inventory room for what will be
          // received. A press of button 1 only resets the buttons.
          for (int i = 0; i < 2; ++i) {
            if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i) == true) {
              subMenu_.ResetAllButton();

              if (i == 0) {
                SoundManager.Play("KET02", null, 0.0f);

                // インベントリースロット確認
                bool result = false;
                // The item ID and quantity come from the process data. They stay null and 1 when
                // the data or the keys are missing.
                string itemId = null;
                int itemQuantity = 1;
                Dictionary<string, object> synthProcessData = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);
                if (synthProcessData != null) {
                  if (synthProcessData.ContainsKey("resultID") && (synthProcessData["resultID"] != null)) {
                    itemId = synthProcessData["resultID"].ToString();
                  }
                  if (synthProcessData.ContainsKey("quantity") && (synthProcessData["quantity"] != null)) {
                    itemQuantity = System.Convert.ToInt32(synthProcessData["quantity"]);
                  }
                }
                // Equipment needs only a free slot. Other items are checked with their ID and
                // quantity, because they may stack into existing slots. For example, receiving 5
                // of a non-equipment item calls IsUsedSlotOverWithItems(id, 5).
                if (EquipmentData.IsValidID(itemId) == true) {
                  // 装備品が入る場合はスロット数だけ見ます
                  if (InventoryData.Inventory.IsUsedSlotFull() == true) {
                    result = true;
                  }
                } else {
                  // 無装備品が入る場合はスロット数＋アイテムの種類×数をもとに見ます
                  if (InventoryData.Inventory.IsUsedSlotOverWithItems(itemId, itemQuantity) == true) {
                    result = true;
                  }
                }

                // When there is no room, the slot-expansion step is opened with prevStep_ set so
                // it can come back here. Otherwise the claim runs.
                if (result == true) {
                  prevStep_ = step_;
                  SetupStep(Step.Common_AddInventorySlot);
                } else {
                  SetupStep(Step.Make_ItemClaimExecute);
                }
              }

              break;
            }
          }
        }
        break;
      }

      // 合成素材選択
      case Step.Synthesis_ItemRecipe: {
        if (stockList_.IsDecide() == true) {
          SoundManager.Play("KET01", null, 0.0f);

          // Maps the chosen row to which fusion material is being replaced: index 0 gives 0, any
          // other index gives 1.
          selectItemIndex_ = (stockList_.GetResultItemIndex() == 0) ? 0 : 1;

          scrollInfo_.Clear();

          SetupStep(Step.Synthesis_ItemSelect);
        } else if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          // The detail view opens only when the row has equipment data; empty material rows do
          // nothing.
          if (stockList_.GetResultItemEquipmentData() != null) {
            SetupAndChangeStepToItemDetail(string.Empty, false, false);
          }
        }

        // The sub-menu buttons are polled on every pass, even on a pass where the list was
        // decided. Button 0 moves on to the preview. It reuses a cached preview result without a
        // server call, or fetches one through Synthesis_ItemPreviewPrepare.
        for (int i = 0; i < 2; ++i) {
          if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i) == true) {
            subMenu_.ResetAllButton();

            if (i == 0) {
              SoundManager.Play("KET02", null, 0.0f);

              // 合成して良いかの確認を表示する
              if (selectItemEquipForSynthResult_ != null) {
                stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemPreview, townType_, spotType_, selectItemEquipForSynthResult_.EquipmentID, null, selectItemEquipForSynthResult_, null, null, null, 1, 0, 0);
                SetupStep(Step.Synthesis_ItemPreview);
              } else {
                SetupStep(Step.Synthesis_ItemPreviewPrepare);
              }
            }
            break;
          }
        }
        break;
      }

      // 合成素材・対象設置
      case Step.Synthesis_ItemSelect: {
        if (stockList_.IsDecide() == true) {
          // The decision is reset right away, so a grayed-out row is consumed silently, with no
          // sound and no change.
          stockList_.ResetDecide();

          if (stockList_.IsResultItemGrayOut() == false) {
            SoundManager.Play("KET01", null, 0.0f);

            if (selectItemIndex_ == 0) {
              selectItemID_ = stockList_.GetResultItemID();
              selectItemKey_ = stockList_.GetResultItemKey();
              selectItemEquip_ = stockList_.GetResultItemEquipmentData();
            } else {
              selectItemID2_ = stockList_.GetResultItemID();
              selectItemKey2_ = stockList_.GetResultItemKey();
              selectItemEquip2_ = stockList_.GetResultItemEquipmentData();
            }
            // Changing either material invalidates the cached preview, which forces a new server
            // preview.
            selectItemEquipForSynthResult_ = null;

            scrollInfo_.Clear();

            SetupStep(Step.Synthesis_ItemRecipe);
          }
        } else if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        }

        break;
      }

      // 合成対象確認（準備）
      case Step.Synthesis_ItemPreviewPrepare: {
        switch (subStep_) {
          case 0: {
            // Sub-step 0 requests the fusion preview for both materials and waits in sub-step 1
            // (Prepare_Fetch). The callback caches the parsed result and switches the list to
            // preview mode. It enters Synthesis_ItemPreview even when no result came back.
            NetRequest request = NetRequestFactory.BuildGetFusionPreviewRequest(GameSave.PlayerID, selectItemID_, selectItemID2_, selectItemKey_, selectItemKey2_);

            request.Block = true;
            request.Callback += delegate (IDictionary<string, object> response) {
              if (response.ContainsKey("result") && (response["result"] != null)) {
                EquipmentData data = EquipmentData.ParseEquipment(response["result"] as IDictionary<string, object>, false);
                selectItemEquipForSynthResult_ = data;
                stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemPreview, townType_, spotType_, data.EquipmentID, null, data, null, null, null, 1, 0, 0);
              }

              SetupStep(Step.Synthesis_ItemPreview);
            };
            NetServiceLocator.GetService().SendRequest(request);

            ChangeSubStep((int)SubStep.Prepare_Fetch);
            break;
          }

          // 通信処理中
          case 1: {
            break;
          }
        }

        break;
      }

      // 合成対象確認
      case Step.Synthesis_ItemPreview: {
        // Row decisions are reset and have no other effect in the preview; only the icon button
        // and the sub-menu act.
        if (stockList_.IsDecide() == true) {
          stockList_.ResetDecide();
        } else if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        }

        // Button 0 moves to the confirm dialog; button 1 only resets the buttons.
        for (int i = 0; i < 2; ++i) {
          if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i) == true) {
            subMenu_.ResetAllButton();

            if (i == 0) {
              SoundManager.Play("KET02", null, 0.0f);

              SetupStep(Step.Synthesis_ItemConfirm);
            }

            break;
          }
        }

        break;
      }

      // 合成前情報確認
      case Step.Synthesis_ItemConfirm: {
        if (dlgWin_.IsDialogEnd() == true) {
          DialogWindow.DlgType dlgType = dlgWin_.GetDialogType();
          DialogWindow.DlgResult dlgResult = dlgWin_.GetDialogResult();

          // A confirmed fusion runs through the Fusion branch of Make_ItemMakeExecute; anything
          // else goes back to the preview.
          if ((dlgType == DialogWindow.DlgType.YesNo) && (dlgResult == DialogWindow.DlgResult.Decide)) {
            SetupStep(Step.Make_ItemMakeExecute);
          } else {
            SetupStep(Step.Synthesis_ItemPreview);
          }
        } else if (stockList_.IsIconButtonDecide() == true) {
          stockList_.ResetIconButtonDecide();
          SetupAndChangeStepToItemDetail(string.Empty, false, false);
        }

        break;
      }
    }

    base.ProcMain();
  }

  // ホームナビゲーションバーのボタンが押された際のコールバック
  public override void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
    // RETURN works as a back button chosen by the current step. On the top menu it leaves the
    // shop. The guide buttons open their configured URLs. The base handler runs afterwards for
    // every ID.
    if (id == HomeNaviBar.BTN_ID.RETURN) {
      switch (step_) {
        case Step.TopMenu: {
          ChangeState(State.Leave);
          break;
        }
        // アイテム選択
        case Step.Make_ItemSelect: {
          SetupStep(Step.TopMenu);
          break;
        }
        // オートメイクアイテム数選択
        case Step.Make_ItemQuantity: {
          // Back from quantity to item select, with the item list's saved scroll position.
          scrollInfo_.Clear();
          scrollInfo_.SetScrollPos(selectScrollPos_);

          SetupStep(Step.Make_ItemSelect);
          break;
        }
        // メイクレシピ確認
        case Step.Make_ItemRecipe: {
          // Back from the recipe mirrors the No answer in ProcMain, and also cancels the open
          // confirm dialog before the step changes.
          if (selectSynthType_ == SynthesisType.Alchemy) {
            scrollInfo_.Clear();
            scrollInfo_.SetScrollPos(quantityScrollPos_);

            dlgWin_.CancelDialog();

            SetupStep(Step.Make_ItemQuantity);
          } else if (selectSynthType_ == SynthesisType.Strengthen) {
            scrollInfo_.Clear();
            scrollInfo_.SetScrollPos(quantityScrollPos_);

            dlgWin_.CancelDialog();

            SetupStep(Step.Make_ItemQuantity);
          } else {
            scrollInfo_.Clear();
            scrollInfo_.SetScrollPos(selectScrollPos_);

            dlgWin_.CancelDialog();

            SetupStep(Step.Make_ItemSelect);
          }
          break;
        }
        // 退化前確認
        case Step.Make_ItemConfirm:
        // Downgrade and Polish confirm both cancel their dialog and go back to item select at the
        // saved position.
        case Step.Polish_ItemConfirm: {
          scrollInfo_.Clear();
          scrollInfo_.SetScrollPos(selectScrollPos_);

          dlgWin_.CancelDialog();

          SetupStep(Step.Make_ItemSelect);
          break;
        }
        // 制作処理中
        // 合成処理中
        case Step.Make_Processing:
        // From processing or processed, back goes straight to the top menu; no selection state is
        // restored.
        case Step.Make_Processed: {
          SetupStep(Step.TopMenu);
          break;
        }
        // 合成素材・対象選択
        case Step.Synthesis_ItemRecipe: {
          SetupStep(Step.TopMenu);
          break;
        }
        // 合成素材対象個別選択
        case Step.Synthesis_ItemSelect: {
          // Back from choosing one material keeps the current selection and returns to the
          // material overview.
          scrollInfo_.Clear();
          SetupStep(Step.Synthesis_ItemRecipe);
          break;
        }

        // 合成対象確認（合成可能性がない場合がある）
        case Step.Synthesis_ItemPreview: {
          scrollInfo_.Clear();
          SetupStep(Step.Synthesis_ItemRecipe);
          break;
        }

        // 融合前確認
        case Step.Synthesis_ItemConfirm: {
          // The confirm dialog is cancelled and the preview shown again; the cached preview result
          // is kept.
          dlgWin_.CancelDialog();
          SetupStep(Step.Synthesis_ItemPreview);
          break;
        }
      }
    } else if (id == HomeNaviBar.BTN_ID.ENHANCE_GUIDE) {
      Application.OpenURL(GameConst.ENHANCE_GUIDE_URL);

    } else if (id == HomeNaviBar.BTN_ID.DECLINE_GUIDE) {
      Application.OpenURL(GameConst.DECLINE_GUIDE_URL);

    } else if (id == HomeNaviBar.BTN_ID.SYNTHESIZE_GUIDE) {
      Application.OpenURL(GameConst.SYNTHESIZE_GUIDE_URL);

    } else if (id == HomeNaviBar.BTN_ID.POLISH_GUIDE) {
      Application.OpenURL(GameConst.POLISH_GUIDE_URL);
    }

    base.DoHomeNaviBarButtonCommand(id);
  }


  //----------------------------------------------------------------------------
  //  非公開関数
  //----------------------------------------------------------------------------
  protected override void SetupStep(Step step) {
    // Prepares the widgets for the target step from the current select* fields, so callers must
    // set those fields before calling. base.SetupStep follows, and ChangeStep is called last with
    // the new step.
    switch (step) {
      case Step.TopMenu: {
        banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);

        menu_.SetupShopInfo(townType_, spotType_);
        break;
      }

      // メイク準備
      case Step.Make_Prepare: {
        break;
      }

      // メイク対象選択
      case Step.Make_ItemSelect: {
        // Banner and list mode are chosen per synthesis type; Alchemy and Synthesis share the list
        // mode but use different banners.
        switch (selectSynthType_) {
          case SynthesisType.Alchemy: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Alchemy_ItemSelect);
            stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
            break;
          }

          case SynthesisType.Synthesis: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Make_ItemSelect);
            stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
            break;
          }

          case SynthesisType.Strengthen: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemSelect);
            stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemSelect, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
            break;
          }

          case SynthesisType.Downgrade: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Decline_ItemSelect);
            stockList_.SetupMode(ShopStockList.Mode.Decline_ItemSelect, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
            break;
          }

          case SynthesisType.Polish: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Polish_ItemSelect);
            stockList_.SetupMode(ShopStockList.Mode.Polish_ItemSelect, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
            break;
          }
        }

        break;
      }

      // オート生成アイテム数選択
      case Step.Make_ItemQuantity: {
        // Only Alchemy and Strengthen are handled, matching the only two types ProcMain sends to
        // the quantity step. Strengthen also passes the key and equipment, so the list concerns
        // that exact piece.
        switch (selectSynthType_) {
          case SynthesisType.Alchemy: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Alchemy_ItemQuantity);
            stockList_.SetupMode(ShopStockList.Mode.Make_ItemQuantity, townType_, spotType_, selectItemID_, null, null, null, null, null, 1, 0, 0);
            break;
          }

          case SynthesisType.Strengthen: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemQuantity);
            stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemQuantity, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, 1, 0, 0);
            break;
          }
        }

        break;
      }

      // メイク破棄前確認（メイクレシピ）
      case Step.Make_ItemRecipe: {
        // Alchemy and Synthesis share the recipe mode and banner, with the chosen quantity.
        // StartConfirmDialog reads GetModeSetupResult from the SetupMode call just before it, so
        // that call must come first.
        switch (selectSynthType_) {
          case SynthesisType.Alchemy:
          case SynthesisType.Synthesis: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Make_ItemRecipe);
            stockList_.SetupMode(ShopStockList.Mode.Make_ItemRecipe, townType_, spotType_, selectItemID_, null, null, null, null, null, selectItemQuantity_, 0, 0);
            this.StartConfirmDialog(stockList_.GetModeSetupResult());
            break;
          }

          case SynthesisType.Strengthen: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemRecipe);
            stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemRecipe, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_, 0, 0);
            this.StartConfirmDialog(stockList_.GetModeSetupResult());
            break;
          }
        }
        break;
      }

      // 破棄前確認
      case Step.Make_ItemConfirm:
      // Downgrade shows its confirm list and dialog. Polish first opens the item detail in Polish
      // display mode, then sets up its confirm list and dialog.
      case Step.Polish_ItemConfirm: {
        switch (selectSynthType_) {
          case SynthesisType.Downgrade: {
            banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
            stockList_.SetupMode(ShopStockList.Mode.Decline_ItemConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, 1, 0, 0);
            this.StartConfirmDialog(stockList_.GetModeSetupResult());

            break;
          }

          case SynthesisType.Polish: {
            {
              SetupAndChangeStepToItemDetail(string.Empty, false, false);
              this.itemDisp_.SetMode(TimelineItemDisplay.Mode.Polish);
              banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
              stockList_.SetupMode(ShopStockList.Mode.Polish_ItemConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, 1, 0, 0);
              this.StartConfirmDialog(stockList_.GetModeSetupResult());
              break;
            }
          }
        }
        break;
      }

      // メイク実行中
      case Step.Make_ItemMakeExecute: {
        // Only clears the banner; execution itself is driven by sub-steps in ProcMain.
        banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
        break;
      }

      // メイク中断（素材を返すのではなくお金を払って即時中断終了するので、返却担当ステップを兼用する）
      case Step.Make_ItemClaimExecute: {
        break;
      }

      // メイク（オート生成）処理中
      case Step.Make_Processing: {
        // Alchemy uses a progress mode of its own; every other type uses Make_Progress. Both item
        // pairs and the quantity are passed, so a fusion in progress can show both materials.
        stockList_.SetupMode((selectSynthType_ == SynthesisType.Alchemy) ? ShopStockList.Mode.Make_ProgressAlchemy : ShopStockList.Mode.Make_Progress, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, selectItemID2_, selectItemKey2_, selectItemEquip2_, selectItemQuantity_, 0, 0);
        // The sub menu gets the Processing state; the processed step below passes Processed
        // instead.
        subMenu_.SetupShopInfo(townType_, spotType_, selectSynthType_, selectSlotIndex_, SynthesisState.Processing);
        break;
      }

      // メイク（オート生成）処理後
      case Step.Make_Processed: {
        stockList_.SetupMode((selectSynthType_ == SynthesisType.Alchemy) ? ShopStockList.Mode.Make_ProgressAlchemy : ShopStockList.Mode.Make_Progress, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, selectItemID2_, selectItemKey2_, selectItemEquip2_, selectItemQuantity_, 0, 0);
        subMenu_.SetupShopInfo(townType_, spotType_, selectSynthType_, selectSlotIndex_, SynthesisState.Processed);
        break;
      }

      // 合成素材・対象選択
      case Step.Synthesis_ItemRecipe: {
        banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemSelect);

        // Either material may still be null here. Requirement info is set only once both IDs are
        // non-empty, which matches IsSubMenuUse.
        stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemRecipe, townType_, spotType_, selectItemID_, selectItemKey_, null, selectItemID2_, selectItemKey2_, null, 1, 0, 0);
        if (string.IsNullOrEmpty(selectItemID_) == false && string.IsNullOrEmpty(selectItemID2_) == false) {
          subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_, false, false);
        }
        break;
      }

      // 合成素材同士の個別選択
      case Step.Synthesis_ItemSelect: {
        banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemSelect);

        // The material being replaced is passed first and the other second; index 1 swaps the
        // pairs.
        if (selectItemIndex_ == 0) {
          stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemSelect, townType_, spotType_, selectItemID_, selectItemKey_, null, selectItemID2_, selectItemKey2_, null, 1, 0, 0);
        } else {
          stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemSelect, townType_, spotType_, selectItemID2_, selectItemKey2_, null, selectItemID_, selectItemKey_, null, 1, 0, 0);
        }
        break;
      }

      // 合成対象確認（準備）
      case Step.Synthesis_ItemPreviewPrepare: {
        banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
        break;
      }

      // 合成対象確認
      case Step.Synthesis_ItemPreview: {
        banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemPreview);

        // Preview and confirm give the same materials and differ only in the last flag.
        subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_, true, false);
        break;
      }

      // 合成前情報確認
      case Step.Synthesis_ItemConfirm: {
        banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemPreview);

        subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_, true, true);
        // No SetupMode call happens here, so the dialog uses the list's last setup result. The
        // only entry is from the preview step, whose list was set to Synthesis_ItemPreview mode
        // whenever a preview result existed.
        this.StartConfirmDialog(stockList_.GetModeSetupResult());
        break;
      }
    }

    base.SetupStep(step);

    // ステップ変更
    ChangeStep(step);
  }

  /// <summary>
  /// The processing steps always use the sub menu. The fusion selection, preview and confirm steps
  /// use it only once both materials are chosen.
  /// </summary>
  protected override bool IsSubMenuUse() {
    switch (step_) {
      // メイク（オート生成）処理中
      case Step.Make_Processing:
      case Step.Make_Processed: {
        return true;
      }

      // 合成素材・対象選択
      case Step.Synthesis_ItemRecipe:
      // 合成対象確認
      case Step.Synthesis_ItemPreview:
      // 合成前情報確認
      case Step.Synthesis_ItemConfirm: {
        if (string.IsNullOrEmpty(selectItemID_) == false && string.IsNullOrEmpty(selectItemID2_) == false) {
          return true;
        }
        break;
      }
    }

    return false;
  }

  /// <summary>
  /// Only Alchemist and Blacksmith spots react. When process data exists for the slot, the
  /// selection is rebuilt from it and the step follows the button's state; any other state leaves
  /// the step unchanged. Without process data a new flow starts per type. Alchemy and Synthesis go
  /// through Make_Prepare to fetch shop data; the other types open their selection directly.
  /// </summary>
  private void SetSelectItemOnTopMenu(int btnID) {
    switch (spotType_) {
      case SpotType.Alchemist:
      case SpotType.Blacksmith: {
        selectSynthType_ = menu_.GetButtonSynthesisType((ShopMenu.BTN_ID)btnID);
        selectSlotIndex_ = menu_.GetButtonSynthesisSlotIndex((ShopMenu.BTN_ID)btnID);

        SynthesisState state = menu_.GetButtonSynthesisState((ShopMenu.BTN_ID)btnID);
        Dictionary<string, object> synthProcessData = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);

        if (synthProcessData != null) {
          // All selection fields are cleared first, so values from a different slot cannot remain
          // when keys are missing.
          selectItemID_ = null;
          selectItemID2_ = null;
          selectItemKey_ = null;
          selectItemKey2_ = null;
          selectItemEquip_ = null;
          selectItemEquip2_ = null;

          if (synthProcessData.ContainsKey("resultID") && (synthProcessData["resultID"] != null)) {
            // Direct cast: a non-string resultID throws InvalidCastException.
            selectItemID_ = (string)synthProcessData["resultID"];
          }
          if (synthProcessData.ContainsKey("equipment") && (synthProcessData["equipment"] != null)) {
            List<object> resultList = (List<object>)synthProcessData["equipment"];
            // Fusion equipment lists are read by position. While processing, entries 0 and 1 are
            // the two materials. Once processed, entry 2 is the result. Lists with fewer than
            // three entries leave the selection cleared. Other types read entry 0.
            if (selectSynthType_ == SynthesisType.Fusion) {
              if (resultList.Count >= 3) {
                if (state == SynthesisState.Processed) {
                  Dictionary<string, object> data = (Dictionary<string, object>)resultList[2];
                  selectItemEquip_ = EquipmentData.ParseEquipment(data, false);
                  selectItemID_ = selectItemEquip_.EquipmentID;
                  selectItemKey_ = selectItemEquip_.EquipmentKey;
                } else {
                  Dictionary<string, object> data1 = (Dictionary<string, object>)resultList[0];
                  selectItemEquip_ = EquipmentData.ParseEquipment(data1, false);
                  selectItemID_ = selectItemEquip_.EquipmentID;
                  selectItemKey_ = selectItemEquip_.EquipmentKey;
                  Dictionary<string, object> data2 = (Dictionary<string, object>)resultList[1];
                  selectItemEquip2_ = EquipmentData.ParseEquipment(data2, false);
                  selectItemID2_ = selectItemEquip2_.EquipmentID;
                  selectItemKey2_ = selectItemEquip2_.EquipmentKey;
                }
              }
            } else {
              if (resultList.Count >= 1) {
                Dictionary<string, object> data = (Dictionary<string, object>)resultList[0];
                selectItemEquip_ = EquipmentData.ParseEquipment(data, false);
                selectItemID_ = selectItemEquip_.EquipmentID;
                selectItemKey_ = selectItemEquip_.EquipmentKey;
              }
            }
          }

          // Defaults to 1 when the quantity is absent.
          int tmpQuantity = 1;
          if (synthProcessData.ContainsKey("quantity") && (synthProcessData["quantity"] != null)) {
            tmpQuantity = System.Convert.ToInt32(synthProcessData["quantity"]);
          }
          selectItemQuantity_ = tmpQuantity;

          if (state == SynthesisState.Processing) {
            SetupStep(Step.Make_Processing);
          } else if (state == SynthesisState.Processed) {
            SetupStep(Step.Make_Processed);
          }
        } else {
          if ((selectSynthType_ == SynthesisType.Alchemy) || (selectSynthType_ == SynthesisType.Synthesis)) {
            SetupStep(Step.Make_Prepare);
          } else if (selectSynthType_ == SynthesisType.Strengthen) {
            scrollInfo_.Clear();
            SetupStep(Step.Make_ItemSelect);
          } else if (selectSynthType_ == SynthesisType.Downgrade) {
            scrollInfo_.Clear();
            SetupStep(Step.Make_ItemSelect);
          } else if (selectSynthType_ == SynthesisType.Fusion) {
            // A new fusion starts with every selection and the cached preview cleared, so the
            // material overview opens empty.
            selectItemID_ = null;
            selectItemID2_ = null;
            selectItemKey_ = null;
            selectItemKey2_ = null;
            selectItemEquip_ = null;
            selectItemEquip2_ = null;
            selectItemEquipForSynthResult_ = null;

            selectItemQuantity_ = 1;  // 商品数（特殊アイテムなので1）

            scrollInfo_.Clear();
            SetupStep(Step.Synthesis_ItemRecipe);
          } else if (selectSynthType_ == SynthesisType.Polish) {
            scrollInfo_.Clear();
            SetupStep(Step.Make_ItemSelect);
          }
        }
        break;
      }
    }
  }

  /// <summary>
  /// Fills the log's timeline record and registers it, or does nothing when log_ is null. The event
  /// type comes from the synthesis type and isForClaim; unknown types fall through to the Alchemy
  /// pair. The three parameters are item ID, resource name and quantity.
  /// </summary>
  private void SetupMakeItemLog(SynthesisType synthType, bool isForClaim) {

    if (log_ == null) {
      return;
    }

    TimelineData data = log_.GetLogTimelineData();
    data.PlayerID = GameSave.PlayerID;

    switch (synthType) {
      default:
      case SynthesisType.Alchemy: {
        data.EventType = (isForClaim == true) ? TimelineEventType.AlchemyItem : TimelineEventType.StartAlchemyItem;
        break;
      }
      case SynthesisType.Synthesis: {
        data.EventType = (isForClaim == true) ? TimelineEventType.SynthesizeItem : TimelineEventType.StartSynthesizeItem;
        break;
      }
      case SynthesisType.Strengthen: {
        data.EventType = (isForClaim == true) ? TimelineEventType.StrengthenItem : TimelineEventType.StartStrengthenItem;
        break;
      }
      case SynthesisType.Downgrade: {
        data.EventType = (isForClaim == true) ? TimelineEventType.DowngradeItem : TimelineEventType.StartDowngradeItem;
        break;
      }
      case SynthesisType.Fusion: {
        data.EventType = (isForClaim == true) ? TimelineEventType.FuseItem : TimelineEventType.StartFuseItem;
        break;
      }
      case SynthesisType.Polish: {
        data.EventType = (isForClaim == true) ? TimelineEventType.PolishItem : TimelineEventType.StartPolishItem;
        break;
      }
    }

    // The timestamp is UTC.
    data.Date = System.DateTime.UtcNow;
    data.ParamNum = 3;

    data.Params[0].ParamType = TimelineParamType.ItemName;
    data.Params[0].Value = selectItemID_;
    data.Params[1].ParamType = TimelineParamType.ResourceName;
    // The resource name comes from the equipment data when known. Otherwise it is looked up from
    // the item ID, which covers non-equipment items such as alchemy products.
    data.Params[1].Value = (selectItemEquip_ != null) ? selectItemEquip_.ResourceName : EquipmentData.GetStandardResourceName(selectItemID_);
    data.Params[2].ParamType = TimelineParamType.Num;
    // Stored as text; for example, quantity 3 becomes "3".
    data.Params[2].Value = selectItemQuantity_.ToString();

    log_.RegisterLogTimeline();
  }

  /// <summary>
  /// Maps the list's setup result to a dialog type and message ID. Blocking results (unable,
  /// equipped, shortages) use an OK dialog, which ProcMain treats as cancel. Level or job
  /// mismatches and the normal case use YesNo, so the player can still go ahead. Afterwards the
  /// dialog is positioned and styled.
  /// </summary>
  private void StartConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult) {
    // プリセットテキスト
    this.SetupConfirmDialogPresetText();

    // ダイアログタイプ・MES_ID の決定
    DialogWindow.DlgType dlgType;
    // Every branch below assigns messageId and dlgType, so the empty default is never shown.
    string messageId = string.Empty;

    switch (modeSetupResult) {
      // 製造不可
      case ShopStockList.ModeSetupResult.Unable: {
        dlgType = DialogWindow.DlgType.OK;

        switch (selectSynthType_) {
          default: {
            messageId = "MES_Blacksmith_Confirm_Make_Unable";
            break;
          }

          case SynthesisType.Strengthen: {
            messageId = "MES_Blacksmith_Confirm_Enhance_Unable";
            break;
          }

          case SynthesisType.Downgrade: {
            messageId = "MES_Blacksmith_Confirm_Decline_Unable";
            break;
          }

          case SynthesisType.Polish: {
            messageId = "MES_Blacksmith_Confirm_SkillShortage";
            break;
          }
        }

        break;
      }

      // 装備中
      case ShopStockList.ModeSetupResult.Equipped: {
        dlgType = DialogWindow.DlgType.OK;

        switch (selectSynthType_) {
          default: {
            messageId = "MES_Blacksmith_Confirm_Enhance_Equipped";
            break;
          }

          case SynthesisType.Downgrade: {
            messageId = "MES_Blacksmith_Confirm_Decline_Equipped";
            break;
          }

          case SynthesisType.Polish: {
            messageId = "MES_Blacksmith_Confirm_Polish_Equipped";
            break;
          }
        }

        break;
      }

      // 既存アイテム不足
      case ShopStockList.ModeSetupResult.IngShortage: {
        dlgType = DialogWindow.DlgType.OK;
        messageId = "MES_Blacksmith_Confirm_IngShortage";
        break;
      }

      // ゴールド不足
      case ShopStockList.ModeSetupResult.GoldShortage: {
        dlgType = DialogWindow.DlgType.OK;
        messageId = "MES_Blacksmith_Confirm_GoldShortage";
        break;
      }

      case ShopStockList.ModeSetupResult.PolishingStoneShortage: {
        dlgType = DialogWindow.DlgType.OK;
        messageId = "MES_Blacksmith_Confirm_PolishingStoneShortage";
        break;
      }

      // 製造レベル不足
      case ShopStockList.ModeSetupResult.CurLevelShortage:
      // 製造職業不適合
      case ShopStockList.ModeSetupResult.CurJobExcluded: {
        // For current level or job mismatches, the right preset text shows the player's job
        // through the "MES_Job_" + Job message. It is skipped when there is no player data.
        PlayerData tmpPlayerData = PlayerMng.GetInstance().MyPlayer;
        if(tmpPlayerData != null){
          dlgWin_.SetPresetText((int)DialogWindow.TextObj.Right, TextMng.GetTextObj("MES_Job_"+tmpPlayerData.Job).GetDispText(0));
        }

        dlgType = DialogWindow.DlgType.YesNo;

        // Fusion has its own message for job and level mismatches; every other type falls to the
        // Make message through the default label.
        if (modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
          switch (selectSynthType_) {
            case SynthesisType.Strengthen:
            case SynthesisType.Alchemy:
            case SynthesisType.Synthesis:
            default: {
              messageId = "MES_Blacksmith_Confirm_Make_CurJobExcluded";
              break;
            }
            case SynthesisType.Fusion: {
              messageId = "MES_Blacksmith_Confirm_Synthesize_CurJobExcluded";
              break;
            }
          }
        } else {
          switch (selectSynthType_) {
            case SynthesisType.Strengthen:
            case SynthesisType.Alchemy:
            case SynthesisType.Synthesis:
            default: {
              messageId = "MES_Blacksmith_Confirm_Make_CurLevelShortage";
              break;
            }
            case SynthesisType.Fusion: {
              messageId = "MES_Blacksmith_Confirm_Synthesize_CurLevelShortage";
              break;
            }
          }
        }

        break;
      }

      // 製造アンロックレベル不足
      case ShopStockList.ModeSetupResult.AllLevelShortage:
      // 製造アンロック職業不適合
      case ShopStockList.ModeSetupResult.AllJobExcluded: {
        dlgType = DialogWindow.DlgType.YesNo;

        if (modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
          switch (selectSynthType_) {
            case SynthesisType.Strengthen:
            case SynthesisType.Alchemy:
            case SynthesisType.Synthesis:
            default: {
              messageId = "MES_Blacksmith_Confirm_Make_AllJobExcluded";
              break;
            }

            case SynthesisType.Fusion: {
              messageId = "MES_Blacksmith_Confirm_Synthesize_AllJobExcluded";
              break;
            }
          }
        } else {
          switch (selectSynthType_) {
            case SynthesisType.Strengthen:
            case SynthesisType.Alchemy:
            case SynthesisType.Synthesis:
            default: {
              messageId = "MES_Blacksmith_Confirm_Make_AllLevelShortage";
              break;
            }

            case SynthesisType.Fusion: {
              messageId = "MES_Blacksmith_Confirm_Synthesize_AllLevelShortage";
              break;
            }
          }
        }

        break;
      }

      // なし
      case ShopStockList.ModeSetupResult.None:
      default: {
        dlgType = DialogWindow.DlgType.YesNo;

        switch (selectSynthType_) {
          default:
          case SynthesisType.Alchemy: {
            // Quantity decides singular or plural wording: 3 selects Alchemy_Quantity, while 1
            // selects the plain Alchemy message.
            if (selectItemQuantity_ > 1) {
              messageId = "MES_Blacksmith_Confirm_Alchemy_Quantity";
            } else {
              messageId = "MES_Blacksmith_Confirm_Alchemy";
            }
            break;
          }

          case SynthesisType.Synthesis: {
            if (selectItemQuantity_ > 1) {
              messageId = "MES_Blacksmith_Confirm_Make_Quantity";
            } else {
              messageId = "MES_Blacksmith_Confirm_Make";
            }
            break;
          }

          // Strengthen always uses the quantity wording, whatever the amount.
          case SynthesisType.Strengthen: {
            messageId = "MES_Blacksmith_Confirm_Enhance_Quantity";
            break;
          }

          case SynthesisType.Downgrade: {
            messageId = "MES_Blacksmith_Confirm_Decline";
            break;
          }

          case SynthesisType.Fusion: {
            messageId = "MES_Blacksmith_Confirm_Synthesize";
            break;
          }

          case SynthesisType.Polish: {
            messageId = "MES_Blacksmith_Confirm_Polish";
            break;
          }
        }
        break;
      }
    }

    //フルワイド
    dlgWin_.SetFullWidth(true);

    // The dialog is started before the position, tail, layering, transparency and entry direction
    // are set.
    dlgWin_.StartDialog(dlgType, messageId, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
    dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
    dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
    dlgWin_.SetTailDisp(false);
    dlgWin_.SetForefront(true);
    dlgWin_.SetTransparent(false);
    dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
  }

  /// <summary>
  /// Types other than Polish use the base preset text. For Polish, the left preset text is set only
  /// when the equipment has exactly four skills. It shows the display text for the fourth skill
  /// through "MES_" plus the skill.
  /// </summary>
  protected override void SetupConfirmDialogPresetText() {
    if (selectSynthType_ != SynthesisType.Polish) {
      base.SetupConfirmDialogPresetText();
      return;
    }

    if (selectItemEquip_.Skills.Count == 4) {
      string tmpString = string.Empty;
      tmpString = TextMng.GetTextObj("MES_"+selectItemEquip_.Skills[3]).GetDispText(0);

      dlgWin_.SetPresetText((int)DialogWindow.TextObj.Left, tmpString);
    }
  }


  //----------------------------------------------------------------------------
  //  メンバ変数
  //----------------------------------------------------------------------------
  EquipmentData selectItemEquipForSynthResult_;

  /// <summary>
  /// Which fusion material is being chosen: 0 for the first pair, 1 for the second. Set in
  /// Synthesis_ItemRecipe and read by the Synthesis_ItemSelect handling and setup.
  /// </summary>
  int selectItemIndex_;
}
}
