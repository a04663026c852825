/*
 * Drives the shop scene's on-screen parts, each kept in one field that is null when absent. For
 * each part a Create method first destroys any earlier instance, a Destroy method releases it and
 * nulls the field, and a per-frame Setup…Disp method pushes display and operate flags before
 * updating it. Those flags combine the scene-wide isDisp_ and isOperate_ with an Is…Use check on
 * the current step_. Detail screens are reached by pushing the shown data and the current step
 * onto paired stacks and then calling SetupStep, and the log helpers fill one timeline record and
 * register it. The public members start and end the scene through state_.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
    public partial class ShopScene
    {
        #region フィールド

        /// <summary>
        /// Because the field is nulled after PreDestroy, a second call does nothing, and the later
        /// Setup call skips the list.
        /// </summary>
        private void DestroyStockList()
        {
            if (stockList_ != null) {
                stockList_.PreDestroy();
                stockList_ = null;
            }
        }

        /// <summary>
        /// Runs once per frame. Touch input is read into scrollInfo_ first, then a scroll-bar drag
        /// can override the position. The position is pushed to the list before its Update, and the
        /// list's new scroll limit is fed back to scrollInfo_ last, so the next frame is bounded by
        /// this frame's content.
        /// </summary>
        private void SetupStockListDisp()
        {
            // 入力操作先読み
            if (isOperate_ && !IsStockListCovererOperating()) {
                // Touches go to scrollInfo_ only while the scene is operable and no overlapping
                // banner, dialog or scroll bar is using input.
                scrollInfo_.Update();
            } else {
                // In every other case the touch state is cleared, so a drag that began on another
                // part is never read as a list scroll.
                scrollInfo_.ResetTouchState();
            }

            if (stockList_ != null) {

                // スクロールバーを直接操作された場合に、スクロールリストに反映する
                if (stockList_.IsScrollBarDragging()) {
                    // Maps the bar's drag ratio onto the scroll limit. A y of -1 gives limit.yMin
                    // and 0 gives limit.yMax. For example, with yMin 0, yMax 400 and a ratio of
                    // -0.25, the position is 0 + 400 * 0.75 = 300.
                    Rect limit = scrollInfo_.GetScrollLimit();
                    Vector2 ratio = stockList_.GetScrollBarDraggingPosRatio();
                    // The clamp keeps a drag past either end of the bar inside the limit.
                    float y = Mathf.Clamp(ratio.y, -1.0f, 0.0f);
                    scrollInfo_.SetScrollPos(
                            new Vector2(0.0f, limit.yMin + (limit.yMax - limit.yMin) * (y + 1.0f)));
                }

                // スクロール停止したらリストのボタンを有効化する
                if (scrollInfo_.IsScrollDone()) {
                    // Buttons are reset only once scrolling has stopped, so a press made during a
                    // scroll does not stay registered.
                    stockList_.ResetAllButton();
                }

                // スクロール中はダイアログウィンドウを隠す
                if (scrollInfo_.IsScrolling()) {
                    // This is the only place in this code that sets the flag true.
                    // SetupDialogWindowDisp passes it on to the dialog as its conceal state.
                    isDlgWinConceal_ = true;
                }

                // 各種状態を設定する
                stockList_.SetDisp(isDisp_ && IsStockListUse());
                // The list also stops taking input while a modal dialog has not yet ended, even in
                // steps that use the list.
                stockList_.SetOperate(isOperate_ && IsStockListUse() &&
                        !(IsDialogWindowBusy() && IsDialogWindowUseModal()));
                // By this point the position may already have been replaced by the scroll-bar drag
                // handled above.
                stockList_.SetScrollPos(scrollInfo_.GetScrollPos());
                stockList_.SetInventory(IsInventoryBannerUse());
                stockList_.SetEquippableOnly(EventFlag.Get("CannotBuyUpperEquip"));

                // 更新処理
                stockList_.Update();

                // スクロール制限を設定する
                scrollInfo_.SetScrollLimit(stockList_.GetScrollLimitRect());
                scrollInfo_.ApplyScrollLimit();
            }
        }

        /// <summary>
        /// Lists every step that shows the stock list, covering the make, synthesis, goods shop,
        /// bazaar, bank, guild and church flows and the purchase dialogs opened by buttons. Any
        /// other step hides it.
        /// </summary>
        private bool IsStockListUse()
        {
            switch (step_) {
            case Step.Make_ItemSelect:
            case Step.Make_ItemQuantity:
            case Step.Make_ItemRecipe:
            case Step.Make_ItemConfirm:
            case Step.Make_ItemMakeExecute:
            case Step.Make_ItemClaimExecute:
            case Step.Make_Processing:
            case Step.Make_Processed:
            case Step.Synthesis_ItemRecipe:
            case Step.Synthesis_ItemSelect:
            case Step.Synthesis_ItemPreview:
            case Step.Synthesis_ItemConfirm:
            case Step.GoodsShop_ItemBuySelect:
            case Step.GoodsShop_ItemBuyConfirm:
            case Step.GoodsShop_ItemBuyExecute:
            case Step.GoodsShop_ItemSellSelect:
            case Step.GoodsShop_ItemSellQuantity:
            case Step.GoodsShop_ItemSellConfirm:
            case Step.GoodsShop_ItemSellExecute:
            case Step.Bazaar_ItemBidSelect:
            case Step.Bazaar_ItemBidSortOrder:
            case Step.Bazaar_ItemBidSortOrder_EquipLevel:
            case Step.Bazaar_ItemBidFilter:
            case Step.Bazaar_ItemBidFilter_EquipItemType:
            case Step.Bazaar_ItemBidFilter_Essence:
            case Step.Bazaar_ItemBidFilter_Skill:
            case Step.Bazaar_ItemBidFilter_EquipLevel:
            case Step.Bazaar_ItemBidFilter_Resist:
            case Step.Bazaar_ItemBidFilter_Resist_SkillElement:
            case Step.Bazaar_ItemBidConfirm:
            case Step.Bazaar_ItemBidExecute:
            case Step.Bazaar_ItemOfferList:
            case Step.Bazaar_ItemOfferSelect:
            case Step.Bazaar_ItemOfferProperty:
            case Step.Bazaar_ItemOfferConfirm:
            case Step.Bazaar_ItemOfferExecute:
            case Step.Bazaar_ItemClaimExecute:
            case Step.Bazaar_ItemRepurchaseConfirm:
            case Step.Bazaar_ItemRepurchaseExecute:
            case Step.Bank_GoldQuantity:
            case Step.Bank_GoldBuyConfirm:
            case Step.Bank_GoldBuyExecute:
            case Step.Guild_QuestSelect:
            case Step.Church_JobSelect:
            case Step.Church_JobChangeConfirm:
            case Step.Church_JobChangeExecute:
            case Step.Common_AddInventorySlotByButton:
            case Step.Common_AddOfferSlotByButton:
            case Step.Common_ReduceTimeByButton:
                return true;
            case Step.Common_AddInventorySlot:
                // prevStep_ is set to Common_QuestDetail when a reward claim overflows the
                // inventory. In that case the quest panel stays shown (see IsQuestDisplayUse) and
                // the list stays hidden.
                return prevStep_ != Step.Common_QuestDetail;
            default:
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as any covering part reports that it is operating. The checks run
        /// in the order banner, inventory banner, dialog, then scroll bar, and a null part counts
        /// as not operating.
        /// </summary>
        private bool IsStockListCovererOperating()
        {
            // バナー
            if (banner_ != null && banner_.IsOperating()) {
                return true;
            }

            // インベントリバナー
            if (invBanner_ != null && invBanner_.IsOperating()) {
                return true;
            }

            // ダイアログウィンドウ
            if (dlgWin_ != null && dlgWin_.IsOperating()) {
                return true;
            }

            // スクロールバー
            if (stockList_ != null && stockList_.IsScrollBarOperating()) {
                // The list's own scroll bar counts as well, so a bar drag is applied only through
                // the ratio mapping and not also as a touch scroll.
                return true;
            }

            return false;
        }

        private void CreateSubMenu()
        {
            // The old instance gets its PreDestroy before the field is overwritten, so calling
            // Create twice does not leave a live instance without a reference.
            DestroySubMenu();

            subMenu_ = new ShopSubMenu();
            solritor.Debug.Assert(subMenu_ != null);
        }

        private void DestroySubMenu()
        {
            if (subMenu_ != null) {
                subMenu_.PreDestroy();
                subMenu_ = null;
            }
        }

        /// <summary>
        /// Follows the same per-frame pattern as the other parts: display and operate are set
        /// together from the step check, then Update runs.
        /// </summary>
        private void SetupSubMenuDisp()
        {
            if (subMenu_ != null) {
                subMenu_.SetDisp(isDisp_ && IsSubMenuUse());
                subMenu_.SetOperate(isOperate_ && IsSubMenuUse());
                subMenu_.Update();
            }
        }

        /// <summary>
        /// The sub menu is always shown during make processing and offer property. In the three
        /// synthesis steps it needs both selected item IDs, and a null or empty ID in either one
        /// hides it.
        /// </summary>
        private bool IsSubMenuUse()
        {
            switch (step_) {
            case Step.Make_Processing:
            case Step.Make_Processed:
            case Step.Bazaar_ItemOfferProperty:
                return true;
            case Step.Synthesis_ItemRecipe:
            case Step.Synthesis_ItemPreview:
            case Step.Synthesis_ItemConfirm:
                return !string.IsNullOrEmpty(selectItemID_) && !string.IsNullOrEmpty(selectItemID2_);
            default:
                return false;
            }
        }
        
        private void CreateBidRange()
        {
            DestroyBidRange();

            // This part is made and released through ShopBidRange's static Create and Destroy
            // instead of new and PreDestroy.
            bidRange_ = ShopBidRange.Create();
            solritor.Debug.Assert(bidRange_ != null);
        }
        
        private void DestroyBidRange()
        {
            if (bidRange_ != null) {
                ShopBidRange.Destroy(bidRange_);
                bidRange_ = null;
            }
        }

        private void SetupBidRangeDisp()
        {
            if (bidRange_ != null) {
                bidRange_.SetDisp(isDisp_ && IsBidRangeUse());
                bidRange_.SetOperate(isOperate_ && IsBidRangeUse());
                // It is advanced through ManualUpdate, after both flags are set.
                bidRange_.ManualUpdate();
            }
        }

        /// <summary>
        /// Used only in the two range-filter steps of the bazaar bid flow.
        /// </summary>
        private bool IsBidRangeUse()
        {
            switch (step_) {
            case Step.Bazaar_ItemBidFilter_Range:
            case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
                return true;
            default:
                return false;
            }
        }

        private void CreateOfferProperty()
        {
            DestroyOfferProperty();

            // Built and released through ShopOfferProperty's static pair, like the bid range.
            offerProp_ = ShopOfferProperty.Create();
            solritor.Debug.Assert(offerProp_ != null);
        }

        private void DestroyOfferProperty()
        {
            if (offerProp_ != null) {
                ShopOfferProperty.Destroy(offerProp_);
                offerProp_ = null;
            }
        }

        private void SetupOfferPropertyDisp()
        {
            if (offerProp_ != null) {
                offerProp_.SetDisp(isDisp_ && IsOfferPropertyUse());
                offerProp_.SetOperate(isOperate_ && IsOfferPropertyUse());
                offerProp_.ManualUpdate();
            }
        }

        /// <summary>
        /// Shown while the offer's properties are edited and kept on screen through the offer
        /// confirmation.
        /// </summary>
        private bool IsOfferPropertyUse()
        {
            switch (step_) {
            case Step.Bazaar_ItemOfferProperty:
            case Step.Bazaar_ItemOfferConfirm:
                return true;
            default:
                return false;
            }
        }

        private void CreateSnapshotDisplay()
        {
            DestroySnapshotDisplay();

            snapshot_ = new TimelineSnapshotDisplay();
            solritor.Debug.Assert(snapshot_ != null);
        }

        private void DestroySnapshotDisplay()
        {
            if (snapshot_ != null) {
                snapshot_.PreDestroy();
                snapshot_ = null;
            }
        }

        /// <summary>
        /// Besides the usual flags, this handles the snapshot's equipment buttons. Decided buttons
        /// can open an item detail for the equipment of the player being shown.
        /// </summary>
        private void SetupSnapshotDisplayDisp()
        {
            if (snapshot_ != null) {
                snapshot_.SetDisp(isDisp_ && IsSnapshotDisplayUse());

                // スナップショット取得中は操作禁止
                snapshot_.SetOperate(isOperate_ && IsSnapshotDisplayUse() &&
                        !followProc_.IsFollowProcess());
                
                // The player is pushed every frame, so a change made by
                // SetupAndChangeStepToSnapshot takes effect on the next update.
                snapshot_.SetPlayerData(selectPlayerForDetail_);

                snapshot_.Update();

                // Tests button IDs 0 to 2 and handles only the first one found decided; the break
                // skips the rest. Buttons are reset before they are acted on.
                for (int i = 0; i < 3; i++) {
                    if (snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i)) {
                        snapshot_.ResetAllButton();

                        PlayerEquipSlot slot = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);

                        // 詳細を見る場合
                        if (!snapshot_.IsEquipChangable()) {
                            SoundManager.Play("KET01", null, 0f);

                            if (selectPlayerForDetail_ != null) {
                                var itemEquip = selectPlayerForDetail_.GetEquip(slot);
                                if (itemEquip != null) {
                                    // The equipment and the current step are pushed as a pair, so
                                    // the item detail can go back to the snapshot.
                                    selectItemEquipsForDetail_.Push(itemEquip);
                                    prevStepsForItemDetail_.Push(step_);
                                    SetupStep(Step.Common_ItemDetail);
                                }
                            }
                        }

                        break;
                    }
                }
            }
        }

        private bool IsSnapshotDisplayUse()
        {
            switch (step_) {
            case Step.Common_Snapshot:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Sets up the snapshot screen for the seller of the equipment at the top of the item
        /// detail stack. With an empty stack or a null top, only the sound plays and the step does
        /// not change.
        /// </summary>
        private void SetupAndChangeStepToSnapshot()
        {
            // 都度、仕様が異なると思われるので、各遷移点に実装する
            // ここは共通処理を用意しておく

            SoundManager.Play("KET01", null, 0f);

            // スナップショットを参照するはずの装備
            EquipmentData equip = null;
            if (selectItemEquipsForDetail_.Count > 0) {
                equip = selectItemEquipsForDetail_.Peek();
            }
            
            if (equip != null) {

                // 出品者のスナップショット取得を行う

                PlayerData player = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                                        equip.SellerID, string.Empty, true, false);

                // スナップショット受信済みでも顔データ不受信の場合は、顔データの有無を確認する
                if (player != null && !player.FaceDataReceived) {
                    // A second lookup with different flags is used only to borrow face data that
                    // the first result lacks. The first result stays the player that is shown.
                    PlayerData player2 = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                                            equip.SellerID, string.Empty, false, true);
                    if (player2 != null && player2.FaceDataReceived) {
                        player.FaceData = player2.FaceData;
                        player.FaceDataReceived = true;
                    }
                }
                
                // The step changes only when the snapshot and face data have both been received.
                // If either is missing, the current step stays.
                if (player != null && player.SnapshotReceived && player.FaceDataReceived) {
                    selectPlayerForDetail_ = player;
                    prevStepsForSnapshot_.Push(step_);
                    SetupStep(Step.Common_Snapshot);
                }
            }
        }

        private void CreateItemDisplay()
        {
            DestroyItemDisplay();

            itemDisp_ = new TimelineItemDisplay();
            solritor.Debug.Assert(itemDisp_ != null);
        }

        private void DestroyItemDisplay()
        {
            if (itemDisp_ != null) {
                itemDisp_.PreDestroy();
                itemDisp_ = null;
            }
        }

        /// <summary>
        /// Pushes flags, mode and equipment, updates, and then lets QuestDataHelper fill in
        /// completed quest data for the display.
        /// </summary>
        private void SetupItemDisplayDisp()
        {
            if (itemDisp_ != null) {
                itemDisp_.SetDisp(isDisp_ && IsItemDisplayUse());
                itemDisp_.SetOperate(isOperate_ && IsItemDisplayUse());

                // The mode is chosen only while in the item detail step. It is based on the step
                // that opened the detail: Bazaar for the bid select, bid confirm and offer list
                // steps, and Normal for any other step or an empty stack.
                if (step_ == Step.Common_ItemDetail) {
                    // モード
                    TimelineItemDisplay.Mode mode = TimelineItemDisplay.Mode.Normal;
                    if (prevStepsForItemDetail_.Count > 0) {
                        switch (prevStepsForItemDetail_.Peek()) {
                        case Step.Bazaar_ItemBidConfirm:
                        case Step.Bazaar_ItemOfferList:
                        case Step.Bazaar_ItemBidSelect:
                            mode = TimelineItemDisplay.Mode.Bazaar;
                            break;
                        }
                    }
                    itemDisp_.SetMode(mode);
                }

                // 詳細表示スタックに装備信報がある場合はそれを参照する
                EquipmentData item = null;
                // With an empty detail stack the display gets null.
                if (selectItemEquipsForDetail_.Count > 0) {
                    item = selectItemEquipsForDetail_.Peek();
                }
                
                itemDisp_.SetEquipmentData(item);
                
                itemDisp_.Update();

                // 取得したクエスト情報をセットアップ
                QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
            }
        }

        private bool IsItemDisplayUse()
        {
            switch (step_) {
            case Step.Common_ItemDetail:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Builds the equipment to show and moves to Common_ItemDetail. stockList_ is used without
        /// a null check, so the list must exist. If no equipment results, nothing is pushed and the
        /// step does not change.
        /// </summary>
        private void SetupAndChangeStepToItemDetail(
                bool isApplyIconItem = false, bool isRequestConcernedSnapshot = false)
        {
            // 都度、仕様が異なると思われるので、各遷移点に実装する
            // ここは共通処理を用意しておく

            SoundManager.Play("KET01", null, 0f);

            EquipmentData equip = null;

            if (isApplyIconItem) { // アイコンから表示する装備の場合
                
                // 選択中アイテム
                var itemID = stockList_.GetResultIconItemID();

                // アイテムIDがある場合は装備データを作成
                if (EquipmentData.IsValidIDAsItem(itemID)) {
                    // The key is empty because an item identified only by an icon has no
                    // individual instance.
                    equip = new EquipmentData(itemID, string.Empty);
                    
                    // 判定は装備の方がテーブルが引きやすいので先に行う
                    if (EquipmentData.IsValidID(itemID)) {
                        // 装備アイテム
                        var equipData = DataLoader.GetData<EquipmentItemData>(itemID);
                        // For equipment IDs the item table entry is attached directly. Other items
                        // go through CompleteProperty instead, so that the name is filled in.
                        equip.EquipmentItemData = equipData;
                    } else {
                        // その他アイテム
                        // 装備以外の場合はアイテム名付与のために、プロパティを検索
                        equip.CompleteProperty();
                    }
                }
            } else { // 通常どおり装備を表示する場合

                // 装備情報
                equip = stockList_.GetResultItemEquipmentData();

                // 調査済み装備情報が存在する場合は出品者のスナップショットをリクエスト
                if (equip != null) {
                    // The request is made only when asked for and only when the result carries a
                    // non-empty seller ID.
                    if (isRequestConcernedSnapshot) {
                        var sellerPlayerID = equip.SellerID;
                        if (!string.IsNullOrEmpty(sellerPlayerID)) {
                            TimelineDataHelper.RegisterAndRequestPlayersForSeller(
                                                        new List<string>{ sellerPlayerID});
                        }
                    }
                } else {
                    // 装備無しと判断して以前のデータ参照する処理に移行
                    var itemID = stockList_.GetResultItemID();
                    var itemKey = stockList_.GetResultItemKey();
                    // When the list has no equipment data, a record is rebuilt from the result's
                    // item ID and key, and CompleteProperty fills in the rest.
                    equip = new EquipmentData(itemID, itemKey);
                    equip.CompleteProperty();
                }
            }
            
            // 詳細表示スタックに結果装備をセット
            if (equip != null) {
                // The equipment and the step are pushed together, so each detail opened this way
                // has a matching return step.
                selectItemEquipsForDetail_.Push(equip);
                prevStepsForItemDetail_.Push(step_);
                SetupStep(Step.Common_ItemDetail);
            }
        }

        private void CreateQuestDisplay()
        {
            DestroyQuestDisplay();

            questDisp_ = new TimelineQuestDisplay();
            solritor.Debug.Assert(questDisp_ != null);
            // The Guild mode is set once here and is not changed again in this code.
            questDisp_.SetMode(TimelineQuestDisplay.Mode.Guild);
        }

        private void DestroyQuestDisplay()
        {
            if (questDisp_ != null) {
                questDisp_.PreDestroy();
                questDisp_ = null;
            }
        }

        /// <summary>
        /// Also handles the claim-reward button and the reward icon. The claim can move the step to
        /// a slot-expansion dialog or to the claim execution.
        /// </summary>
        private void SetupQuestDisplayDisp()
        {
            if (questDisp_ != null) {
                questDisp_.SetDisp(isDisp_ && IsQuestDisplayUse());
                questDisp_.SetOperate(isOperate_ && IsQuestDisplayUse());
                // The claim button is shown only in the quest detail step itself. It is hidden
                // during claim execution and during the slot dialog, even though the panel stays
                // visible.
                questDisp_.SetButtonDisp(TimelineQuestDisplay.BTN_ID.CLAIM_REWARD,
                                                        step_ == Step.Common_QuestDetail);

                // クエストページのクエスト情報表示スタックにクエスト情報がある場合はそれを参照する
                QuestData quest = null;
                if (selectItemQuestsForDetail_.Count > 0) {
                    quest = selectItemQuestsForDetail_.Peek();
                }
                
                questDisp_.SetQuestData(quest);
                questDisp_.SetProgressValue(QuestDataHelper.GetQuestProgressValue(
                                            PlayerMng.GetInstance().MyPlayer, quest));
                
                questDisp_.Update();

                // Only button index 0 is tested, and the switch acts only on CLAIM_REWARD.
                for (int i = 0; i < 1; i++) {

                    if (questDisp_.IsButtonDecide((TimelineQuestDisplay.BTN_ID)i)) {
                        questDisp_.ResetAllButton();
                        SoundManager.Play("KET02", null, 0f);
                        
                        switch((TimelineQuestDisplay.BTN_ID)i) {
                        // 報酬を受け取る
                        case TimelineQuestDisplay.BTN_ID.CLAIM_REWARD:

                            // 達成報酬をアクティブな所持品に入れようとしてオーバーチェックに引っかかる場合
                            bool over = false;
                            // The quest read here is the one at the top of the quest detail stack.
                            var item = quest.RewardItem;
                            var num = quest.RewardQuantity;

                            // With no reward item, over stays false and the claim goes ahead
                            // directly.
                            if (!string.IsNullOrEmpty(item)) {

                                // 先にアイテムか装備かを判定する
                                if (EquipmentData.IsValidID(item)) {
                                    // 所持品数を圧迫する場合はスロット不足
                                    if (InventoryData.Inventory.GetUsedSlotNum() + num >
                                            InventoryData.Inventory.SlotNum) {
                                        over = true;
                                    }
                                }
                                // アイテムの場合
                                else {
                                    if (InventoryData.Inventory.IsUsedSlotOverWithItems(item, num)) {
                                        over = true;
                                    }
                                }
                            }
                            
                            // スロット不足が発生しているならスロット拡張ダイアログを表示
                            if (over) {
                                // クエストの詳細画面から飛ばれた場合はそこへ戻す
                                prevStep_ = step_;
                                SetupStep(Step.Common_AddInventorySlot);
                            }
                            // 受け取り
                            else {
                                SetupStep(Step.Guild_RewardClaimExecute);
                            }
                            break;
                        }
                    }
                }

                // Pressing the reward icon opens an item detail for the reward, pushed on top of
                // the quest detail.
                if (questDisp_.IsRewardIconButtonDecide()) {
                    questDisp_.ResetRewardIconButton();
                    SetupAndChangeStepFromQuestDetailToItemDetail();
                }
            }
        }

        /// <summary>
        /// Besides the two quest steps, the slot dialog keeps the panel only when it was entered
        /// from quest detail.
        /// </summary>
        private bool IsQuestDisplayUse()
        {
            switch (step_) {
            case Step.Guild_RewardClaimExecute:
            case Step.Common_QuestDetail:
                return true;
            case Step.Common_AddInventorySlot:
                return prevStep_ == Step.Common_QuestDetail;
            default:
                return false;
            }
        }

        /// <summary>
        /// Reads the quest for the stock list's result ID and pushes it, and then moves to
        /// Common_QuestDetail.
        /// </summary>
        private void SetupAndChangeStepToQuestDetail()
        {
            SoundManager.Play("KET01", null, 0f);

            QuestData quest = BattleUty.GetQuestData(stockList_.GetResultItemID());
            // When the lookup fails, an empty QuestData is pushed, so the top of the stack is
            // never null.
            if (quest == null) {
                quest = new QuestData();
            }
            selectItemQuestsForDetail_.Push(quest);
            
            // クエスト詳細表示にクリアや達成の情報をセットする
            if (questDisp_ != null) {
                bool isCleared = false;
                bool isRewardClaimable = false;
                // The cleared and reward-claimable flags stay false for a quest with no ID, such
                // as the empty placeholder.
                if (quest != null && !string.IsNullOrEmpty(quest.ID)) {
                    isCleared =
                            PlayerDataHelper.IsContainedInMyClearedQuests(quest.ID);
                    isRewardClaimable =
                            PlayerDataHelper.IsContainedInMyCompletedQuests(quest.ID);
                }
                    
                questDisp_.SetCleared(isCleared);
                questDisp_.SetRewardClaimable(isRewardClaimable);
            }

            // The step is pushed after the quest, pairing the quest stack with its return step.
            prevStepsForQuestDetail_.Push(step_);
            SetupStep(Step.Common_QuestDetail);
        }
        
        /// <summary>
        /// Turns the reward item ID of the quest being shown into equipment data, the same way as
        /// the icon path, and opens the item detail above the quest detail. Without a quest display
        /// or quest data it only plays the sound.
        /// </summary>
        private void SetupAndChangeStepFromQuestDetailToItemDetail()
        {
            SoundManager.Play("KET01", null, 0f);

            if (questDisp_ != null && questDisp_.GetQuestData() != null) {
                
                // 報酬アイテムIDから装備情報を作成し、
                // 装備情報を含めてアイテム詳細表示のスタックに突っ込む
                var rewd = questDisp_.GetQuestData().RewardItem;
                EquipmentData equip = new EquipmentData(rewd, string.Empty);
                
                // 判定は装備の方がテーブルが引きやすいので先に行う
                if (EquipmentData.IsValidID(rewd)) {
                    // 装備アイテム
                    var equipData = DataLoader.GetData<EquipmentItemData>(rewd);
                    equip.EquipmentItemData = equipData;
                } else {
                    // その他アイテム
                    // 装備以外の場合はアイテム名付与のために、プロパティを検索
                    equip.CompleteProperty();
                }

                selectItemEquipsForDetail_.Push(equip);
                prevStepsForItemDetail_.Push(step_);
                SetupStep(Step.Common_ItemDetail);
            }
        }

        private void CreateBg()
        {
            DestroyBg();

            bg_ = new CommonBg();
            solritor.Debug.Assert(bg_ != null);
        }

        private void DestroyBg()
        {
            if (bg_ != null) {
                bg_.PreDestroy();
                bg_ = null;
            }
        }
        
        private void SetupBgDisp()
        {
            if (bg_ != null) {
                bg_.SetDisp(isDisp_ && IsBgUse());
                bg_.SetOperate(isOperate_ && IsBgUse());
                bg_.Update();
            }
        }
        
        /// <summary>
        /// The background depends only on isDisp_ and isOperate_, because every step uses it.
        /// </summary>
        private bool IsBgUse()
        {
            return true;
        }

        private void CreateLog()
        {
            DestroyLog();

            log_ = new ActionLog();
            solritor.Debug.Assert(log_ != null);
        }

        private void DestroyLog()
        {
            if (log_ != null) {
                log_.PreDestroy();
                log_ = null;
            }
        }

        /// <summary>
        /// The log has no step check and follows the scene-wide flags directly.
        /// </summary>
        private void SetupLogDisp()
        {
            if (log_ != null) {
                log_.SetDisp(isDisp_);
                log_.SetOperate(isOperate_);
                log_.Update();
            }
        }

        private void SetLogFront(bool isFront)
        {
            if (log_ != null) {
                log_.SetFront(isFront);
            }
        }

        private void SetLogForefront(bool isForefront)
        {
            if (log_ != null) { 
                log_.SetForefront(isForefront); 
            }
        }

        /// <summary>
        /// Returns false when there is no log.
        /// </summary>
        private bool IsLogExist()
        {
            if (log_ != null) { 
                return log_.IsLogTimelineExist(); 
            }

            return false;
        }

        /// <summary>
        /// Fills the record from GetLogTimelineData with the selected item and quantity, and
        /// registers it. isForClaim picks the finished event over the started one. Alchemy and any
        /// unlisted synthesis type both log MakeItem or MadeItem.
        /// </summary>
        private void SetupMakeItemLog(SynthesisType synthType, bool isForClaim)
        {
            if (log_ == null) {
                return;
            }

            TimelineData tl = log_.GetLogTimelineData();
            tl.PlayerID = GameSave.PlayerID;
            switch (synthType) {
            case SynthesisType.Alchemy:
            default:
                tl.EventType = isForClaim ?
                        TimelineEventType.MadeItem : TimelineEventType.MakeItem;
                break;
            case SynthesisType.Synthesis:
                tl.EventType = isForClaim ?
                        TimelineEventType.SynthesizedItem : TimelineEventType.StartSynthItem;
                break;
            case SynthesisType.Strengthen:
                tl.EventType = isForClaim ?
                        TimelineEventType.StrengthenedItem : TimelineEventType.StartStrengthenItem;
                break;
            case SynthesisType.Downgrade:
                tl.EventType = isForClaim ?
                        TimelineEventType.DowngradedItem : TimelineEventType.StartDowngradeItem;
                break;
            case SynthesisType.Fusion:
                tl.EventType = isForClaim ?
                        TimelineEventType.FusedItem : TimelineEventType.StartFusionItem;
                break;
            }
            tl.Date = System.DateTime.UtcNow;
            // Three parameters are filled: item ID, resource name and quantity as text. ParamNum
            // matches that count.
            tl.ParamNum = 3;
            tl.Params[0].ParamType = TimelineParamType.ItemName;
            tl.Params[0].Value = selectItemID_;
            tl.Params[1].ParamType = TimelineParamType.ResourceName;
            // The selected equipment's resource name is used when one exists. Otherwise the
            // standard name for the item ID is used.
            tl.Params[1].Value = selectItemEquip_ != null ? selectItemEquip_.ResourceName :
                    EquipmentData.GetStandardResourceName(selectItemID_);
            tl.Params[2].ParamType = TimelineParamType.Num;
            tl.Params[2].Value = selectItemQuantity_.ToString();
            log_.RegisterLogTimeline();
        }

        private void SetupBuySellItemLog(GoodsShopActionType actionType)
        {
            if (log_ == null) {
                return;
            }

            TimelineData tl = log_.GetLogTimelineData();
            tl.PlayerID = GameSave.PlayerID;
            // Only Buy logs BuyItem. Every other action type logs SellItem.
            tl.EventType = actionType == GoodsShopActionType.Buy ?
                    TimelineEventType.BuyItem : TimelineEventType.SellItem;
            tl.Date = System.DateTime.UtcNow;
            tl.ParamNum = 3;
            tl.Params[0].ParamType = TimelineParamType.ItemName;
            tl.Params[0].Value = selectItemID_;
            tl.Params[1].ParamType = TimelineParamType.ResourceName;
            tl.Params[1].Value = selectItemEquip_ != null ? selectItemEquip_.ResourceName :
                    EquipmentData.GetStandardResourceName(selectItemID_);
            tl.Params[2].ParamType = TimelineParamType.Num;
            tl.Params[2].Value = selectItemQuantity_.ToString();
            log_.RegisterLogTimeline();
        }
        
        /// <summary>
        /// Bid logs BuyItem and Repurchase logs RepurchaseItem. Any other action is treated as an
        /// offer: without a claim it logs OfferItem, and with a claim it logs ClaimItem if expired
        /// or SellItem if not.
        /// </summary>
        private void SetupBidOfferItemLog(BazaarActionType actionType, bool isForClaim, bool isForExpired)
        {
            if (log_ == null) {
                return;
            }

            TimelineData tl = log_.GetLogTimelineData();
            tl.PlayerID = GameSave.PlayerID;
            switch (actionType) {
            case BazaarActionType.Bid:
                tl.EventType = TimelineEventType.BuyItem;
                break;
            case BazaarActionType.Repurchase:
                tl.EventType = TimelineEventType.RepurchaseItem;
                break;
            default:
                if (isForClaim) {
                    tl.EventType = isForExpired ?
                            TimelineEventType.ClaimItem : TimelineEventType.SellItem;
                } else { // for on sale
                    tl.EventType = TimelineEventType.OfferItem;
                }
                break;
            }
            tl.Date = System.DateTime.UtcNow;
            tl.ParamNum = 3;
            tl.Params[0].ParamType = TimelineParamType.ItemName;
            tl.Params[0].Value = selectItemID_;
            tl.Params[1].ParamType = TimelineParamType.ResourceName;
            tl.Params[1].Value = selectItemEquip_ != null ? selectItemEquip_.ResourceName :
                    EquipmentData.GetStandardResourceName(selectItemID_);
            tl.Params[2].ParamType = TimelineParamType.Num;
            tl.Params[2].Value = selectItemQuantity_.ToString();
            log_.RegisterLogTimeline();
        }

        /// <summary>
        /// Logs GetItem with the same three parameters as the other item logs.
        /// </summary>
        private void SetupGetItemLog()
        {
            if (log_ == null) {
                return;
            }

            TimelineData tl = log_.GetLogTimelineData();
            tl.PlayerID = GameSave.PlayerID;
            tl.EventType = TimelineEventType.GetItem;
            tl.Date = System.DateTime.UtcNow;
            tl.ParamNum = 3;
            tl.Params[0].ParamType = TimelineParamType.ItemName;
            tl.Params[0].Value = selectItemID_;
            tl.Params[1].ParamType = TimelineParamType.ResourceName;
            tl.Params[1].Value = selectItemEquip_ != null ? selectItemEquip_.ResourceName :
                    EquipmentData.GetStandardResourceName(selectItemID_);
            tl.Params[2].ParamType = TimelineParamType.Num;
            tl.Params[2].Value = selectItemQuantity_.ToString();
            log_.RegisterLogTimeline();
        }

        /// <summary>
        /// Only the job is recorded, so ParamNum is 1, holding the text form of selectJob_.
        /// </summary>
        private void SetupChangeJobLog()
        {
            if (log_ == null) {
                return;
            }

            TimelineData tl = log_.GetLogTimelineData();
            tl.PlayerID = GameSave.PlayerID;
            tl.EventType = TimelineEventType.ChangeJob;
            tl.Date = System.DateTime.UtcNow;
            tl.ParamNum = 1;
            tl.Params[0].ParamType = TimelineParamType.JobName;
            tl.Params[0].Value = selectJob_.ToString();
            log_.RegisterLogTimeline();
        }

        private void CreateDialogWindow()
        {
            DestroyDialogWindow();

            // The dialog is owned by DialogWindowMng. It is created and destroyed through the
            // manager, not directly.
            dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
            solritor.Debug.Assert(dlgWin_ != null);
        }

        private void DestroyDialogWindow()
        {
            if (dlgWin_ != null) {
                DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
                dlgWin_ = null;
            }
        }
        
        /// <summary>
        /// Unlike the other parts, the dialog gets no Update call from here.
        /// </summary>
        private void SetupDialogWindowDisp()
        {
            if (dlgWin_ != null) {
                dlgWin_.SetDisp(isDisp_ && IsDialogWindowUse());
                dlgWin_.SetOperate(isOperate_ && IsDialogWindowUse());
                dlgWin_.SetConceal(isDlgWinConceal_);
            }
        }

        /// <summary>
        /// The dialog is used in every step except the item detail.
        /// </summary>
        private bool IsDialogWindowUse()
        {
            switch (step_) {
            case Step.Common_ItemDetail:
                return false;
            }

            return true;
        }

        /// <summary>
        /// A modal dialog is possible only when the dialog is in use. The listed gold-buy, slot and
        /// time purchase steps count as modal, and SetupStockListDisp then stops list input while
        /// the dialog is busy.
        /// </summary>
        private bool IsDialogWindowUseModal()
        {
            if (!IsDialogWindowUse()) {
                return false;
            }

            switch (step_) {
            case Step.Common_GoldBuy:
            case Step.Common_AddInventorySlot:
            case Step.Common_AddInventorySlotByButton:
            case Step.Common_AddOfferSlotByButton:
            case Step.Common_ReduceTimeByButton:
                return true;
            default:
                return false;
            }
        }

        private bool IsDialogWindowOperating()
        {
            return dlgWin_ != null ? dlgWin_.IsOperating() : false;
        }

        /// <summary>
        /// The dialog counts as busy from creation until IsDialogEnd reports true. With no dialog
        /// it returns false.
        /// </summary>
        private bool IsDialogWindowBusy()
        {
            return dlgWin_ != null ? !dlgWin_.IsDialogEnd() : false;
        }
        
        /// <summary>
        /// SetupSnapshotDisplayDisp needs this instance while the snapshot display exists.
        /// </summary>
        private void CreateFollowProcess()
        {
            DestroyFollowProcess();
            
            followProc_ = new FollowProcess();
            solritor.Debug.Assert(followProc_ != null);
        }
        
        private void DestroyFollowProcess()
        {
            if (followProc_ != null) {
                followProc_.PreDestroy();
                followProc_ = null;
            }
        }
        
        #endregion
        

        #region パブリックインターフェース
        
        /// <summary>
        /// The scene counts as busy from Start until End returns it to State.None.
        /// </summary>
        public bool IsBusy()
        {
            return state_ != State.None;
        }
        
        public void Start()
        {
            ChangeState(State.Start);
        }
        
        /// <summary>
        /// ProcUnload runs before ProcEnd, and only after both does the state return to None.
        /// IsBusy therefore stays true until the teardown has finished.
        /// </summary>
        public void End()
        {
            ProcUnload();
            ProcEnd();
            ChangeState(State.None);
        }

        public void SetTownType(TownType townType)
        {
            this.townType_ = townType;
        }

        public void SetSpotType(SpotType spotType)
        {
            this.spotType_ = spotType;
        }

        #endregion


        #region プライベートな実装
        
        /// <summary>
        /// Each change resets subStep_ and subStepCount_, so the new state's sequence starts from
        /// zero.
        /// </summary>
        private void ChangeState(State state)
        {
            state_ = state;
            subStep_ = 0;
            subStepCount_ = 0;
        }

        /// <summary>
        /// Sets step_ directly and resets the same sub-step counters that ChangeState resets.
        /// </summary>
        private void ChangeStep(Step step)
        {
            step_ = step;
            subStep_ = 0;
            subStepCount_ = 0;
        }

        #endregion
    }
}
