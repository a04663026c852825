/*
 * Runs the church scene, where the player picks a new job, confirms it and has the change carried
 * out through the server. ProcStart waits for the common town bundle to load, and ProcMain then
 * moves through Prepare, JobSelect, JobChangeConfirm and JobChangeExecute, with SetupStep
 * configuring the UI for each step before recording it. The execute step chains three blocking
 * network requests, each started from the previous one's callback, and uses subStep_ to wait for
 * them before fading, showing a log entry and returning to job selection. Two fields carry state
 * across steps: the party snapshot taken at Prepare and the job chosen at JobSelect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
	/// <summary>
	/// 教会
	/// </summary>
	public class ShopSceneChurch : ShopSceneBase
	{
		/// <summary>
		/// Party members as they were when the scene reached Church_Prepare. After the job change
		/// it decides who is re-added from the town and who is moved to the leave list. It is null
		/// until Prepare runs, and Init and Term both clear it.
		/// </summary>
		private List<PlayerData> churchPartyPlayers_ = null;
        /// <summary>
        /// Job picked in the stock list. The confirm dialog text, the equipment level checks, the
        /// change-job request and the log entry all read it.
        /// </summary>
        private PlayerJob selectJob_ = PlayerJob.Warrior;

		public override void Init()
		{
            // Reset before base.Init so a reused scene starts from Warrior with no party snapshot.
            selectJob_ = PlayerJob.Warrior;
            this.churchPartyPlayers_ = null;

            base.Init();
		}

		public override void Term()
		{
            this.churchPartyPlayers_ = null;

            base.Term();
		}

		protected override void ProcStart()
		{
			// Step is set with ChangeStep rather than SetupStep, so Prepare runs no UI setup of
			// its own.
			shopID_ = ShopDataHelper.GetShopID(townType_, spotType_);

			ChangeStep(Step.Church_Prepare);

			FadeMng.GetInstance().SetFadeRatio(-1.0f);
			ChangeState(State.WaitLoad);
			// State stays WaitLoad until the bundle finishes loading and the callback switches it
			// to Load.
			DataLoader.LoadAssetBundleIntoMemory("town_Common", () => {
				ChangeState(State.Load);
			});
		}

		protected override void ProcMain()
		{
			switch (step_) {
			case Step.Church_Prepare:
				// Snapshot is taken here, before any job change can clear the party.
				this.churchPartyPlayers_ = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();

				this.scrollInfo_.Clear();

				SetupStep(Step.Church_JobSelect);
				break;
			case Step.Church_JobSelect:
				if (stockList_.IsDecide()) {
					// Each decision is consumed once. A grayed-out item is ignored, so the player
					// stays on job selection.
					stockList_.ResetDecide();

					if (!stockList_.IsResultItemGrayOut()) {
						SoundManager.Play("KET01", null, 0f);
						stockList_.SetHighlightItemIndex(stockList_.GetResultItemIndex());

                        // Stored before SetupStep because the confirm dialog built there shows
                        // this job's name.
                        this.selectJob_ = this.stockList_.GetResultItemJob();

						SetupStep(Step.Church_JobChangeConfirm);
					}
				}
				break;
			case Step.Church_JobChangeConfirm:
				if (dlgWin_.IsDialogEnd())
				{
					// Only a YesNo dialog ending in Decide goes on to execute. Every other ending,
					// including No, returns to job selection.
					if ((dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo)
						&& (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
                    {
                        SetupStep(Step.Church_JobChangeExecute);
                    }
                    else
                    {
						SetupStep(Step.Church_JobSelect);
                    }
				}
                break;
            case Step.Church_JobChangeExecute:
                // 職転の実行

                switch(subStep_) {
                // Sub step 0 does all the request setup once. Without a valid player ID it skips
                // the server work and goes straight to the fade and log at 10.
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        var myPlayer = PlayerMng.GetInstance().MyPlayer;
                        // 現在の職業のデータを保存
                        if (myPlayer != null) {
                            // Saves the current equipment under the job being left, before the job
                            // field changes.
                            GameSave.SetEquippedEquipments(
                                myPlayer.Job,
                                InventoryData.Inventory.GetEquippedEquipmentsForSave() );
                        }

                        // 読み込んだ装備情報を取得してチェックをする
                        // 無い装備と条件を達成していない装備を取得不可として空のデータを登録する
                        var dataCache = GameSave.GetEquippedEquipments(this.selectJob_) as Dictionary<string, object>;
                        var nextBodyID = string.Empty;
                        var nextBodyKey = string.Empty;
                        var nextLeftID = string.Empty;
                        var nextLeftKey = string.Empty;
                        var nextRightID = string.Empty;
                        var nextRightKey = string.Empty;
                        if (dataCache != null) {
                            if (dataCache.ContainsKey("bodyID")
                                && dataCache["bodyID"] != null
                                && dataCache.ContainsKey("bodyKey")
                                && dataCache["bodyKey"] != null) {
                                var checkBodyID = dataCache["bodyID"].ToString();
                                var checkBodyKey = dataCache["bodyKey"].ToString();
                                var bodyCheck = InventoryData.Inventory.SearchEquipmentData(checkBodyID, checkBodyKey);
                                if (bodyCheck != null
                                    && myPlayer != null
                                    && bodyCheck.GetLevelReq(this.selectJob_) <= myPlayer.GetLevel(this.selectJob_)) {
                                    nextBodyID = checkBodyID;
                                    nextBodyKey = checkBodyKey;
                                }
                            }
                            if (dataCache.ContainsKey("leftHandID")
                                && dataCache["leftHandID"] != null
                                && dataCache.ContainsKey("leftHandKey")
                                && dataCache["leftHandKey"] != null) {
                                var checkLeftID = dataCache["leftHandID"].ToString();
                                var checkLeftKey = dataCache["leftHandKey"].ToString();
                                var leftCheck = InventoryData.Inventory.SearchEquipmentData(checkLeftID, checkLeftKey);
                                if (leftCheck != null
                                    && myPlayer != null
                                    && leftCheck.GetLevelReq(this.selectJob_) <= myPlayer.GetLevel(this.selectJob_)) {
                                    nextLeftID = checkLeftID;
                                    nextLeftKey = checkLeftKey;
                                }
                            }
                            if (dataCache.ContainsKey("rightHandID")
                                && dataCache["rightHandID"] != null
                                && dataCache.ContainsKey("rightHandKey")
                                && dataCache["rightHandKey"] != null) {
                                var checkRightID = dataCache["rightHandID"].ToString();
                                var checkRightKey = dataCache["rightHandKey"].ToString();
                                var rightCheck = InventoryData.Inventory.SearchEquipmentData(checkRightID, checkRightKey);
                                if (rightCheck != null
                                    && myPlayer != null
                                    && rightCheck.GetLevelReq(this.selectJob_) <= myPlayer.GetLevel(this.selectJob_)) {
                                    nextRightID = checkRightID;
                                    nextRightKey = checkRightKey;
                                }
                            }
                        }

                        // The filtered slots are applied to the inventory locally before the
                        // request is sent, and the same IDs and keys go into the request.
                        var nextEquipments = InventoryData.Inventory.MakeEquippedEquipmentsForSave(
                            nextBodyID,
                            nextBodyKey,
                            nextLeftID,
                            nextLeftKey,
                            nextRightID,
                            nextRightKey) as Dictionary<string, object>;
                        InventoryData.Inventory.ApplyEquippedEquipmentsForSave(nextEquipments);

                        // 職転リクエスト
                        var request = NetRequestFactory.BuildChangeJobRequest(
                            GameSave.PlayerID,
                            this.selectJob_,
                            nextRightID,
                            nextRightKey,
                            nextLeftID,
                            nextLeftKey,
                            nextBodyID,
                            nextBodyKey);
                        request.Block = true;
                        // Runs on the change-job response. It adds any returned timeline event,
                        // switches the player's job, applies equipment and recalculates stats,
                        // then refreshes the other members' equipment status before rebuilding the
                        // party.
                        request.Callback += (response) =>
                        {
                            if(response.ContainsKey("event") && response["event"] != null){
                                TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as IDictionary);
                            }

                            if (myPlayer != null) {
                                myPlayer.Job = this.selectJob_;
                                InventoryData.Inventory.ApplyEquipmentsToPlayer(myPlayer);
                                myPlayer.SetupEquipAndConsumableStatus(true);
                            }

                            var partyCount = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
                            // Null entries and the player are skipped; the player's status was
                            // already set up just above.
                            for(int i = 0; i < partyCount; ++i){
                                var player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
                                if(player == null){
                                    continue;
                                }
                                if(myPlayer != null && player.PlayerID == myPlayer.PlayerID){
                                    continue;
                                }
                                player.SetupEquipStatus(true);
                            }

                            // パーティ登録物を含めパーティを一括削除する
                            PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
                            // プレイヤーだけを登録する
                            if(myPlayer != null){
                                PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer, false);
                            }
                            PlayerDataHelper.SaveAndSetupReplicaParty();

                            var seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                            seq.NotifyRefreshAvatarModel();
                            // Stock list is set up again so it reflects the player's new job.
                            stockList_.SetupMode(
                                ShopStockList.Mode.Church_JobSelect,
                                townType_,
                                spotType_);
                            seq.SetupInventoryList();

                            // 職転後のパーティ情報を送る
                            var party = PlayerDataHelper.MakePartySnapshots();
                            var request2 = NetRequestFactory.BuildSetPartyRequest(party);
                            request2.Block = true;
                            request2.Callback += (response2) => {
                                // 町に存在するパーティ編成可能なキャラクターを見てパーティ情報を再構築する
                                var townData = TownDataHelper.SearchTownInfoByTownType(townType_);
                                NetRequest request3 = NetRequestFactory.BuildGetPlayersInLocationRequest(
                                    GameSave.PlayerID,
                                    townData.townID);
                                request3.Block = true;
                                request3.Callback += (response3) => {
                                    // Fills TownPlayers from the response. The snapshot members
                                    // found there are then re-added, skipping the player.
                                    PlayerDataHelper.ParseGetPlayersInLocation(response3);

                                    var isChangeParty = false;
                                    foreach(var player in this.churchPartyPlayers_){
                                        // Party is capped at four. With the player and three
                                        // re-added members, the loop stops.
                                        if(PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() >= 4){
                                            break;
                                        }

                                        if(myPlayer != null && player.PlayerID == myPlayer.PlayerID){
                                            // プレイヤーは無視する
                                            continue;
                                        }

                                        var townPlayer = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(player.PlayerID);
                                        if(townPlayer != null){
                                            // The town copy of the member is added, not the
                                            // snapshot entry, and its status is set up fresh.
                                            PlayerMng.GetInstance().PartyPlayers.AddPlayer(townPlayer, false);
                                            isChangeParty = true;
                                            townPlayer.SetupEquipAndConsumableStatus(true);
                                        }
                                    }

                                    // Reconciles the leave list against the snapshot. Members back
                                    // in the party are removed from it, and those left out are
                                    // added unless already there, so nobody appears twice.
                                    foreach(var player in this.churchPartyPlayers_){
                                        // パーティに登録したら離脱から削除 パーティに登録できなかったら離脱に登録
                                        if(PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(player.PlayerID)){
                                            if(PlayerMng.GetInstance().LeavePlayers.ContainsPlayer(player.PlayerID)){
                                                PlayerMng.GetInstance().LeavePlayers.DeletePlayer(player, true);
                                            }
                                        }else{
                                            if(!PlayerMng.GetInstance().LeavePlayers.ContainsPlayer(player.PlayerID)){
                                                PlayerMng.GetInstance().LeavePlayers.AddPlayer(player, false);
                                            }
                                        }
                                    }

                                    // When someone rejoined, the party is rebuilt as the player
                                    // followed by each other member, using the snapshot entry
                                    // where the ID matches and the town entry otherwise. The
                                    // replica is saved from that order, and then the party is
                                    // refilled from combinedPlayers.
                                    if(isChangeParty){
                                        var combinedPlayers = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();
                                        PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
                                        if(myPlayer != null){
                                            PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer, false);
                                        }
                                        foreach(var player in combinedPlayers){
                                            if(player == null){
                                                continue;
                                            }
                                            if(myPlayer != null && player.PlayerID == myPlayer.PlayerID){
                                                continue;
                                            }

                                            var churchPlayer = this.churchPartyPlayers_.FirstOrDefault(x => x.PlayerID == player.PlayerID);
                                            if(churchPlayer != null){
                                                PlayerMng.GetInstance().PartyPlayers.AddPlayer(churchPlayer, false);
                                            }else{
                                                PlayerMng.GetInstance().PartyPlayers.AddPlayer(player, false);
                                            }
                                        }
                                        PlayerDataHelper.SaveAndSetupReplicaParty();

                                        PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
                                        foreach(var player in combinedPlayers){
                                            PlayerMng.GetInstance().PartyPlayers.AddPlayer(player, false);
                                        }
                                    }

                                    // Sub step 10 is reached only after all three responses have
                                    // arrived.
                                    ChangeSubStep(10);
                                };
                                NetServiceLocator.GetService().SendRequest(request3);
                                // Sub steps 1, 2 and 3 mark which response is awaited, and each is
                                // set right after its request is sent.
                                ChangeSubStep(3);
                            };
                            NetServiceLocator.GetService().SendRequest(request2);
                            ChangeSubStep(2);
                        };
                        NetServiceLocator.GetService().SendRequest(request);
                        ChangeSubStep(1);
                    }else{
                        ChangeSubStep(10);
                    }
                    break;
                case 1:
                // Idle while a request is outstanding; only the callbacks move the sub step on.
                case 2:
                case 3:
                    // 職転リクエスト、更新リクエストを待つ
                    break;
                case 10:
                    // Sub steps 10 to 13 fade out, show the job change log, wait for it to close,
                    // fade back in and return to job selection.
                    FadeMng.GetInstance().StartFade(-0.5f, 16);
                    ChangeSubStep(11);
                    break;
                case 11:
                    if (!FadeMng.GetInstance().IsFading()) {
                        // Log is built only once the fade has finished.
                        SetupChangeJobLog();

                        SetLogFront(true);
                        ChangeSubStep(12);
                    }
                    break;
                case 12:
                    // Waits until the log is gone before bringing the log layer back and fading
                    // in.
                    if (!IsLogExist()) {
                        SetLogFront(false);

                        FadeMng.GetInstance().StartFade(0.0f, 16);
                        ChangeSubStep(13);
                    }
                    break;
                case 13:
                    if (!FadeMng.GetInstance().IsFading()) {
                        SetupStep(Step.Church_JobSelect);
                    }
                    break;
                }
                break;
			}

			// ShopSceneBase
			base.ProcMain();
		}

		/// <summary>
		/// Handles only RETURN. In JobSelect it leaves the scene, and in the confirm step it
		/// cancels the dialog and returns to selection. Other button IDs return early without
		/// reaching base.
		/// </summary>
		public override void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			switch(id) {
			case HomeNaviBar.BTN_ID.RETURN:
				switch (step_) {
				case Step.Church_JobSelect:
					ChangeState(State.Leave);
					break;
                case Step.Church_JobChangeConfirm:
                    this.dlgWin_.CancelDialog();
                    SetupStep(Step.Church_JobSelect);
                    break;
				}
				break;
			default:
				return;
			}

			base.DoHomeNaviBarButtonCommand(id);
		}

		/// <summary>
		/// UI for the step is configured first, then base.SetupStep runs, and step_ is updated last
		/// through ChangeStep. Prepare and Execute need no church-specific setup.
		/// </summary>
		protected override void SetupStep(Step step)
		{
			switch (step) {
			case Step.TopMenu:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				menu_.SetupShopInfo(townType_, spotType_);
				break;
			case Step.Church_Prepare:
				break;
			case Step.Church_JobSelect:
                banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Church_JobSelect);
                stockList_.SetupMode(
                    ShopStockList.Mode.Church_JobSelect,
                    townType_,
                    spotType_);
                break;
            case Step.Church_JobChangeConfirm:
                StartChangeJobConfirmDialog();
                break;
            case Step.Church_JobChangeExecute:
                break;
			}

			// ShopSceneBase
			base.SetupStep(step);

			ChangeStep(step);
		}

        /// <summary>
        /// Fills the log's timeline data with the player ID, a ChangeJob event, the current UTC
        /// time and a single JobName parameter holding the job enum's name, then registers it. Does
        /// nothing when there is no log.
        /// </summary>
        private void SetupChangeJobLog() {
			if (log_ == null) {
				return;
			}
            var timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.ChangeJob;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 1;
            timelineData.Params[0].ParamType = TimelineParamType.JobName;
            timelineData.Params[0].Value = this.selectJob_.ToString();
			log_.RegisterLogTimeline();
		}

		/// <summary>
		/// Builds the text key from the enum name, so Warrior gives "MES_Job_Warrior". The display
		/// text goes into preset slot 0 for the confirm message, and the position and appearance
		/// are set after StartDialog.
		/// </summary>
		private void StartChangeJobConfirmDialog()
		{
            var jobMessage = TextMng.GetTextObj("MES_Job_" + this.selectJob_);
			
            dlgWin_.SetPresetText(0, jobMessage.GetDispText());
            var dlgType = DialogWindow.DlgType.YesNo;
            var message = "MES_Church_Confirm_ChangeJob";
			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(dlgType, message);

			dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}
	}
}
