/*
 * Runs the guild screen of a town shop: after the shared town asset bundle loads, it shows a quest
 * list that switches between current and cleared quests, opens a quest's detail on selection, and
 * claims a finished quest's reward from the server. Loading moves through the WaitLoad, Load and
 * Enter states, while step_ picks which screen ProcMain and SetupStep handle. Quest detail relies
 * on two stacks pushed together, selectItemQuestsForDetail_ and prevStepsForQuestDetail_, and both
 * the quest display and the reward claim read the top quest. A claim checks inventory space, then
 * sends a blocking request whose callback updates gold, equipment, items and the player's quest
 * lists before sub-steps play the clear effect.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using solritor;


/// <summary>
/// ギルドシーン
/// </summary>
namespace Pelrania
{
    public partial class ShopSceneGuild : ShopSceneBase
    {
        /// <summary>
        /// Selects which list the quest-select step shows: false for current quests, true for
        /// cleared ones. It is reset to false in Init and again in ProcLoad, so each visit starts
        /// on current quests, and only the current/cleared navigation buttons set it.
        /// </summary>
        private bool isGuildCleared_;

        //-------- method.

        public ShopSceneGuild()
        {
        }

        /// <summary>
        /// The flag is cleared before the base Init runs, so the cleared view from an earlier visit
        /// does not carry over.
        /// </summary>
        public override void Init()
        {
            isGuildCleared_ = false;
            base.Init();
        }

        /// <summary>
        /// True only while the quest list is on screen in its current-quests mode; its counterpart
        /// below covers the cleared mode, and at most one of the two is true at a time.
        /// </summary>
        public override bool IsGuildQuestSelectCurrentViewing()
        {
            return (step_ == ShopSceneBase.Step.Guild_QuestSelect)
                && (isGuildCleared_ == false);
        }

        public override bool IsGuildQuestSelectClearedViewing()
        {
            return (step_ == ShopSceneBase.Step.Guild_QuestSelect)
                && (isGuildCleared_ == true);
        }

        /// <summary>
        /// Only records the quest-select step here; the full SetupStep for it waits for ProcLoad,
        /// after ProcLoadCreate has run.
        /// </summary>
        protected override void ProcStart()
        {
            // 概念上はここでは無くてOnEnableかな.
            shopID_ = ShopDataHelper.GetShopID(townType_, spotType_);
            this.ChangeStep(Step.Guild_QuestSelect);
            // The fade ratio is set before loading starts, while the state is still on its way to
            // WaitLoad.
            FadeMng.GetInstance().SetFadeRatio(-1.0f);
            // WaitLoad holds the scene until the bundle callback below switches the state to Load.
            ChangeState(State.WaitLoad);

            // データのロード
            DataLoader.LoadAssetBundleIntoMemory(
                "town_Common",
                () =>
                {
                    // Runs when the bundle has finished loading, which hands control to ProcLoad
                    // on a later frame.
                    ChangeState(State.Load);
                });

        }

        /// <summary>
        /// Builds the scene objects, sets up the current-quests list, starts the town sequence's
        /// BGM and enters the scene, in that order.
        /// </summary>
        protected override void ProcLoad()
        {
            ProcLoadCreate();

            isGuildCleared_ = false;
            SetupStep(Step.Guild_QuestSelect);

            // The cast assumes the active sequence is the town sequence; ProcMain's claim callback
            // makes the same assumption.
            TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
            seq.PlayBGM(true);

            this.ChangeState(State.Enter);
        }

        /// <summary>
        /// Handles the guild-specific steps first, then always falls through to base.ProcMain for
        /// the shared steps.
        /// </summary>
        protected override void ProcMain()
        {
            switch (step_)
            {
                case Step.Guild_QuestSelect:
                    {
                        // A decided list entry opens quest detail only when its result id resolves
                        // to quest data; otherwise the decide flag is still reset and the step
                        // stays on the list.
                        if (stockList_.IsDecide())
                        {
                            stockList_.ResetDecide();
                            SoundManager.Play("KET01", null, 0f);

                            QuestData data = BattleUty.GetQuestData(stockList_.GetResultItemID());
                            if (data != null)
                            {
                                this.SetupAndChangeStepToQuestDetail();
                            }
                        }
                        else if (stockList_.IsIconButtonDecide())
                        {
                            stockList_.ResetIconButtonDecide();

                            // An icon button on a list entry goes straight to item detail with an
                            // empty id string.
                            this.SetupAndChangeStepToItemDetail(string.Empty, true, false);
                        }
                        break;
                    }
                // Sub-steps of the claim: 0 sends the request, 1 waits for it, the response
                // callback jumps to 10, 10 starts the quest-clear effect, 11 waits for the effect
                // to end and returns to quest detail.
                case Step.Guild_RewardClaimExecute:
                    {
                        switch (this.subStep_)
                        {
                            case 0:
                                {
                                    PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
                                    string chainID = null;
                                    string questID = null;

                                    // The quest being claimed is the one on top of the detail
                                    // stack, the same quest the display is showing.
                                    if (this.selectItemQuestsForDetail_.Count > 0)
                                    {
                                        QuestData data = this.selectItemQuestsForDetail_.Peek();
                                        if (data != null)
                                        {
                                            chainID = BattleUty.GetQuestChainIDByQuestID(data.ID);
                                            questID = data.ID;
                                        }
                                    }

                                    // Without both ids no request is sent; the scene returns to
                                    // quest detail and the sub-step stays at 0.
                                    if (string.IsNullOrEmpty(chainID) || string.IsNullOrEmpty(questID))
                                    {
                                        solritor.Debug.Warning("ShopScene: invalid chain id \"" + chainID + "\" quest id \"" + questID + "\"");
                                        this.SetupStep(Step.Common_QuestDetail);
                                    }
                                    else
                                    {
                                        NetRequest request =
                                            NetRequestFactory.BuildClaimQuestRewardRequest(GameSave.PlayerID, chainID, questID);
                                        // Blocking is set before sending so the request runs as a
                                        // blocking request.
                                        request.Block = true;
                                        // Each response field is applied only when present and not
                                        // null, so a response that lacks a key leaves that part of
                                        // the inventory or player data as it was.
                                        request.Callback += (IDictionary<string, object> response) =>
                                        {
                                            if (response.ContainsKey("gold") && response["gold"] != null)
                                            {
                                                // The value is parsed through its string form, so
                                                // any boxed number type is accepted; for example a
                                                // response gold of 1500 sets Gold to 1500, replacing
                                                // rather than adding to it.
                                                InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
                                            }
                                            if (response.ContainsKey("newEquipment") && response["newEquipment"] != null)
                                            {
                                                // newEquipment is read as a map whose values are
                                                // lists of equipment dictionaries, and every
                                                // dictionary in every list is added to the
                                                // inventory.
                                                IDictionary<string, object> newEquipmentIDs = response["newEquipment"] as IDictionary<string, object>;
                                                if (newEquipmentIDs != null)
                                                {
                                                    foreach (KeyValuePair<string, object> pair in newEquipmentIDs)
                                                    {
                                                        IList<object> equipmentIDs = pair.Value as IList<object>;
                                                        foreach (object o in equipmentIDs)
                                                        {
                                                            InventoryData.Inventory.AddEquipment(o as IDictionary<string, object>);
                                                        }
                                                    }
                                                }
                                            }
                                            if (response.ContainsKey("item") && response["item"] != null &&
                                                response.ContainsKey("quantity") && response["quantity"] != null)
                                            {
                                                // The reward item count is added to the owned count
                                                // of that item id, for example quantity 3 raises it
                                                // by 3.
                                                InventoryData.Inventory.IncPossessNum(response["item"].ToString(),
                                                    Convert.ToInt32(response["quantity"].ToString()));
                                            }

                                            TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                                            // The town's inventory list is rebuilt after gold,
                                            // equipment and items have been applied, so it
                                            // reflects the reward.
                                            seq.SetupInventoryList();

                                            if (playerData != null)
                                            {
                                                //clear current
                                                string currentKey = null;
                                                // CurrentQuests is searched by value to find the key
                                                // holding the claimed quest, and that key (not
                                                // chainID) is used below.
                                                foreach (KeyValuePair<string, string> pair in playerData.CurrentQuests)
                                                {
                                                    if (questID == pair.Value)
                                                    {
                                                        currentKey = pair.Key;
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrEmpty(currentKey) == false)
                                                {
                                                    // Example: CurrentQuests {"c1": "q1"} with questID
                                                    // "q1" and nextQuest "q2" becomes {"c1": "q2"}; with
                                                    // no nextQuest the key is removed outright.
                                                    playerData.CurrentQuests.Remove(currentKey);

                                                    if (response.ContainsKey("nextQuest") && response["nextQuest"] != null)
                                                    {
                                                        playerData.CurrentQuests.Add(currentKey, response["nextQuest"].ToString());
                                                    }
                                                }

                                                //add to cleared
                                                if (string.IsNullOrEmpty(currentKey) == false)
                                                {
                                                    // Cleared quests are grouped in lists under the same
                                                    // key, and the list is created the first time that
                                                    // key is seen.
                                                    if (playerData.ClearedQuests.ContainsKey(currentKey) == false)
                                                    {
                                                        playerData.ClearedQuests.Add(currentKey, new List<string>());
                                                    }
                                                    playerData.ClearedQuests[currentKey].Add(questID);
                                                }

                                                //clear completed
                                                if (playerData.CompletedQuests.Contains(questID))
                                                {
                                                    // The claimed quest leaves the completed set locally
                                                    // before the server's completed list, if sent, is
                                                    // parsed back into the player.
                                                    playerData.CompletedQuests.Remove(questID);
                                                }
                                                if (response.ContainsKey("completedQuests") && response["completedQuests"] != null)
                                                {
                                                    PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as IList);
                                                }
                                            }

                                            if (this.questDisp_ != null)
                                            {
                                                // The display is switched to cleared and no longer
                                                // claimable, so the same reward is not offered
                                                // again.
                                                this.questDisp_.SetCleared(true);
                                                this.questDisp_.SetRewardClaimable(false);
                                            }

                                            // Setting sub-step 10 from the callback is what
                                            // releases the wait in sub-step 1.
                                            this.ChangeSubStep(10);
                                        };
                                        NetServiceLocator.GetService().SendRequest(request);

                                        // Sub-step 1 is set right after sending, so the next
                                        // frames wait here.
                                        this.ChangeSubStep(1);
                                    }

                                    break;
                                }
                            case 1:
                                {
                                    // 通信がサクセスまたはエラーになるまで待つ
                                    break;
                                }
                            case 10:
                                {
                                    // Starts the quest-clear effect once; sub-step 11 then polls
                                    // EffectTelop.IsEnd each frame.
                                    EffectTelop.QuestClear();
                                    this.ChangeSubStep(11);
                                    break;
                                }
                            case 11:
                                {
                                    if (EffectTelop.IsEnd())
                                    {
                                        // Leaving for quest detail also leaves this step, which
                                        // ends the claim sequence.
                                        this.SetupStep(Step.Common_QuestDetail);
                                    }
                                    break;
                                }
                        }

                        break;
                    }
            }

            // 基底処理.
            base.ProcMain();
        }

        /// <summary>
        /// Guild handling runs first, and base.DoHomeNaviBarButtonCommand is called for every
        /// button afterwards.
        /// </summary>
        public override void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
        {
            switch (id)
            {
                // Return leaves the scene only from the quest list; other steps rely on the base
                // handling for return.
                case HomeNaviBar.BTN_ID.RETURN:
                    {
                        switch (step_)
                        {
                            case Step.Guild_QuestSelect:
                                {
                                    this.ChangeState(State.Leave);
                                    break;
                                }
                        }
                        break;
                    }
                case HomeNaviBar.BTN_ID.CURRENT_QUEST:
                case HomeNaviBar.BTN_ID.CLEARED_QUEST:
                    {
                        switch (step_)
                        {
                            case Step.Guild_QuestSelect:
                                {
                                    // Both the current and cleared buttons set the flag from which
                                    // button was pressed, so pressing the already active one just
                                    // rebuilds the same list.
                                    this.isGuildCleared_ = (id == HomeNaviBar.BTN_ID.CLEARED_QUEST);

                                    if(this.isGuildCleared_ == true)
                                    {
                                        // Same list configuration as SetupStep's quest-select
                                        // case, applied at once without changing the banner or the
                                        // step.
                                        this.stockList_.SetupMode(
                                            ShopStockList.Mode.Guild_QuestSelect_Cleared,
                                            townType_, spotType_,
                                            null, null, null, null, null, null,
                                            1, 0, 0
                                        );
                                    }
                                    else
                                    {
                                        this.stockList_.SetupMode(
                                            ShopStockList.Mode.Guild_QuestSelect_Current,
                                            townType_, spotType_,
                                            null, null, null, null, null, null,
                                            1, 0, 0
                                        );
                                    }
                                    break;
                                }
                        }
                    break;
                    }
            }

            base.DoHomeNaviBarButtonCommand(id);
        }

        /// <summary>
        /// The guild-specific setup runs first, then base.SetupStep, and ChangeStep comes last, so
        /// the step value changes only after all setup for the new step is done.
        /// </summary>
        protected override void SetupStep(ShopSceneBase.Step step)
        {
            switch (step)
            {
                case Step.TopMenu:
                    {
                        this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
                        this.menu_.SetupShopInfo(townType_, spotType_);
                        break;
                    }
                case Step.Guild_QuestSelect:
                    {
                        // The banner is switched to the quest-select message each time this step
                        // is set up, including on return from other steps.
                        this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Guild_QuestSelect);

                        // Chooses the list mode from isGuildCleared_, so coming back to the list
                        // keeps whichever of current or cleared was last chosen.
                        if(this.isGuildCleared_ == true)
                        {
                            this.stockList_.SetupMode(
                                ShopStockList.Mode.Guild_QuestSelect_Cleared,
                                townType_, spotType_,
                                null, null, null, null, null, null,
                                1, 0, 0
                            );
                        }
                        else
                        {
                            this.stockList_.SetupMode(
                                ShopStockList.Mode.Guild_QuestSelect_Current,
                                townType_, spotType_,
                                null, null, null, null, null, null,
                                1, 0, 0
                            );
                        }
                        break;
                    }
                case Step.Guild_RewardClaimExecute:
                    {
                        // No extra setup here; the claim itself starts from sub-step 0 in
                        // ProcMain.
                        break;
                    }
            }

            base.SetupStep(step);
            this.ChangeStep(step);
        }

        protected override void SetupDisp()
        {
            // クエスト表示関連
            // シーン固有の処理は上書き.
            // ShopSceneBaseから呼ばれるSetupDisp()でこの処理を行う.
            SetupQuestDisplayDisp();

            // 基底処理.
            base.SetupDisp();
        }

        /// <summary>
        /// Keeps the display in use wherever the base says so and adds the reward-claim step, so
        /// the quest stays visible while the claim and its effect run.
        /// </summary>
        protected override bool IsQuestDisplayUse()
        {
            bool isUse = base.IsQuestDisplayUse();
            if (isUse)
            {
                return isUse;
            }

            switch (step_)
            {
                case Step.Guild_RewardClaimExecute:
                    {
                        return true;
                    }
            }

            return false;
        }
    }

    // private methods.
    public partial class ShopSceneGuild
    {
        /// <summary>
        /// Shares the stock list's current result with ProcMain's decide check, reading the id
        /// again rather than taking the data as an argument.
        /// </summary>
        private void SetupAndChangeStepToQuestDetail()
        {
            SoundManager.Play("KET01", null, 0f);

            QuestData data = BattleUty.GetQuestData(stockList_.GetResultItemID());
            if (data == null)
            {
                // A missing quest is replaced by an empty QuestData, so the detail stack always
                // gets an entry; its empty ID then skips the player lookups below.
                data = new QuestData();
            }
            selectItemQuestsForDetail_.Push(data);

            if (this.questDisp_ != null)
            {
                bool isCleared = false;
                bool isRewardClaimable = false;
                if ((data != null) && string.IsNullOrEmpty(data.ID) == false)
                {
                    // Cleared and claimable come from the player's cleared and completed lists; a
                    // quest that is completed but not yet claimed shows the claim option.
                    isCleared = PlayerDataHelper.IsContainedInMyClearedQuests(data.ID);
                    isRewardClaimable = PlayerDataHelper.IsContainedInMyCompletedQuests(data.ID);
                }

                this.questDisp_.SetCleared(isCleared);
                this.questDisp_.SetRewardClaimable(isRewardClaimable);
            }

            // The previous step is pushed alongside the quest data, so the two detail stacks grow
            // together.
            prevStepsForQuestDetail_.Push(step_);
            SetupStep(Step.Common_QuestDetail);
        }

        /// <summary>
        /// Runs each time the display is refreshed: it syncs visibility and operation, shows the
        /// claim button only on quest detail, feeds in the top quest and its progress, then handles
        /// any button pressed.
        /// </summary>
        private void SetupQuestDisplayDisp()
        {
            if (questDisp_ != null)
            {
                // ディスプレイとオペレート設定.
                questDisp_.SetDisp(this.isDisp_ && this.IsQuestDisplayUse());
                // Visibility and operation both need the scene flag and IsQuestDisplayUse, so the
                // display hides on steps that do not use it.
                questDisp_.SetOperate(this.isOperate_ && this.IsQuestDisplayUse());

                // ボタン表示設定.
                questDisp_.SetButtonDisp(TimelineQuestDisplay.BTN_ID.CLAIM_REWARD, (step_ == Step.Common_QuestDetail));

                // クエストデータ、データにもとづく進捗値.
                QuestData data = null;
                if (this.selectItemQuestsForDetail_.Count > 0)
                {
                    // With an empty stack data stays null, and null is passed on to the display
                    // and to the progress lookup.
                    data = this.selectItemQuestsForDetail_.Peek();
                }
                questDisp_.SetQuestData(data);
                questDisp_.SetProgressValue(QuestDataHelper.GetQuestProgressValue(PlayerMng.GetInstance().MyPlayer, data));

                // 表示更新.
                questDisp_.Update();

                // ボタン押下チェック.
                for (int i = 0; i < (int)TimelineQuestDisplay.BTN_ID.NUM; i++)
                {
                    // Any decided button resets every display button and plays the sound; only the
                    // claim button leads to further action.
                    if (questDisp_.IsButtonDecide((TimelineQuestDisplay.BTN_ID)i))
                    {
                        questDisp_.ResetAllButton();
                        SoundManager.Play("KET02", null, 0f);

                        // クエストディスプレイボタンごとの処理.
                        switch ((TimelineQuestDisplay.BTN_ID)i)
                        {
                            case TimelineQuestDisplay.BTN_ID.CLAIM_REWARD:
                                {
                                    bool isSlotOver = false;
                                    // The reward id and quantity come from the top quest, the same
                                    // one the claim later sends.
                                    string id = data.RewardItem;
                                    int num = data.RewardQuantity;

                                    // An empty reward id needs no space check, so isSlotOver stays
                                    // false and the claim goes ahead.
                                    if (string.IsNullOrEmpty(id))
                                    {
                                    }
                                    else if (EquipmentData.IsValidID(id) == true)
                                    {
                                        // Equipment takes one slot per piece, for example 28 slots
                                        // used plus 3 pieces is 31, which is over a SlotNum of 30
                                        // and diverts to the slot step.
                                        if (((InventoryData.Inventory.GetUsedSlotNum() + num) > InventoryData.Inventory.SlotNum))
                                        {
                                            isSlotOver = true;
                                        }
                                    }
                                    else
                                    {
                                        // For ordinary items the inventory decides whether adding
                                        // the quantity would overflow the slots.
                                        if (InventoryData.Inventory.IsUsedSlotOverWithItems(id, num) == true)
                                        {
                                            isSlotOver = true;
                                        }
                                    }

                                    if (isSlotOver)
                                    {
                                        // Before the slot step is entered, the current step is
                                        // stored in prevStep_.
                                        this.prevStep_ = this.step_;
                                        SetupStep(Step.Common_AddInventorySlot);
                                    }
                                    else
                                    {
                                        // Enough room, so the claim step begins; its sub-step work
                                        // happens in ProcMain.
                                        SetupStep(Step.Guild_RewardClaimExecute);
                                    }
                                    break;
                                }
                        }
                    }
                }

                // クエストディスプレイ報酬アイコンボタン押下チェック.
                if (questDisp_.IsRewardIconButtonDecide())
                {
                    questDisp_.ResetRewardIconButton();
                    // The reward icon opens item detail for the reward of the quest now on the
                    // display.
                    this.SetupAndChangeStepFromQuestDetailToItemDetail();
                }
            }
        }
        /// <summary>
        /// Builds item detail data from the shown quest's reward id and opens the item detail step;
        /// nothing happens when no display or quest data is set.
        /// </summary>
        private void SetupAndChangeStepFromQuestDetailToItemDetail()
        {
            SoundManager.Play("KET01", null, 0f);

            if ((this.questDisp_ != null) && (this.questDisp_.GetQuestData() != null))
            {
                string str = this.questDisp_.GetQuestData().RewardItem;
                EquipmentData data = new EquipmentData(str, string.Empty);

                // A valid equipment id gets its item data loaded by that id; any other id fills
                // its properties through CompleteProperty instead.
                if (EquipmentData.IsValidID(str))
                {
                    EquipmentItemData itemData = DataLoader.GetData<EquipmentItemData>(str);
                    data.EquipmentItemData = itemData;
                }
                else
                {
                    data.CompleteProperty();
                }
                this.selectItemEquipsForDetail_.Push(data);
                // The item and the step to return to are pushed together before the step changes,
                // matching how quest detail uses its own pair of stacks.
                this.prevStepsForItemDetail_.Push(this.step_);
                this.SetupStep(Step.Common_ItemDetail);
            }
        }
    }
}
