/*
 * Runs the battle scene's per-frame phase dispatch, holds its battle flags, opens its confirmation
 * dialogs, and moves battle state in and out of the GameSave dungeon-progress store. Each dialog
 * starter fills any preset text, calls StartDialog on the shared dlgWin_, and then sets position,
 * scale and presentation. SetupDungeonProgress writes party, enemy, record and DungeonMng values
 * under string keys. The Restore methods read those same keys back into the actors and into
 * BattleQuantityData or BattleAcquisitionData, skipping keys that are missing or of the wrong
 * type. Reserved actions are saved with the current battle and turn index and are restored only
 * while both still match; nothing reaches storage until GameSave.Save runs, as in
 * SaveDungeonProgress and DeleteDungeonProgress.
 */
namespace Pelrania
{
	/// <summary>
	/// バトルモジュール.
	/// </summary>
	public partial class BattleScene
	{
		// Events-----------------------------------------------------
		/// <summary>
		/// フェイズ下処理：オートバトル終了.
		/// </summary>
		private void ProcEndForAutoBattle()
		{
			// StartAddSlotConfirmDialog calls parser_ directly, so it cannot run after this until
			// parser_ is set again; the state then drops to None.
			parser_ = null;
			ChangeState(State.None);
		}


		/// <summary>
		/// ダイアログ開始：リタイア確認.
		/// </summary>
		private void StartGiveUpConfirmDialog()
		{
			//ダイアログ
			dlgWin_.SetFullWidth(true);
			// In a battle league the longer StartDialog overload is used, with null params and
			// empty strings; otherwise the two-argument form is used. Both are YesNo dialogs with
			// different message IDs.
			if(IsArena()) {
				dlgWin_.StartDialog(DialogWindow.DlgType.YesNo,
				                    "MES_Battle_Confirm_GiveUp_BattleLeague",
				                    null, null, null,
				                    string.Empty, string.Empty);
			}
			else {
				dlgWin_.StartDialog(DialogWindow.DlgType.YesNo,
				                    "MES_Battle_Confirm_GiveUp_KeepExp");
			}
			// This bottom-anchored layout is shared with the continue, reconfirm and add-slot
			// dialogs: y = -400, unit scale, bottom tail hidden, drawn in front, opaque, entering
			// upward. It is applied after StartDialog.
			dlgWin_.SetPos(new UnityEngine.Vector3(0.0f, -400.0f, 0.0f));
			dlgWin_.SetScale(UnityEngine.Vector3.one);
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		/// <summary>
		/// ダイアログ開始：個別対応スキル情報確認.
		/// </summary>
		private void StartSkillManualDialog(string skillID, int restTurnNum, bool isUndecidable = false)
		{
			DialogSkillManualParam	param	= new DialogSkillManualParam();
			param.skillID = skillID;
			// Negative turn counts are clamped to 0 in the param, so -2 becomes 0 and 3 stays 3.
			// The message choice below tests the raw value: 3 picks the not-ready text, while 0 or
			// -2 picks the ready text.
			param.restTurnNum = 0 < restTurnNum ? restTurnNum : 0;
			param.isUndecidable = isUndecidable;

			dlgWin_.SetFullWidth(false);
			if(0 < restTurnNum) {
				//「使用不可能」　 
				dlgWin_.StartDialog(DialogWindow.DlgType.SkillManual,
				                    "MES_Battle_SkillWin_Turn_NotReady",
				                    param);
			}
			else {
				//　「次のターンに使用可能」
				dlgWin_.StartDialog(DialogWindow.DlgType.SkillManual,
				                    "MES_Battle_SkillWin_Turn_Ready",
				                    param);
			}
			// Unlike the confirm dialogs, this one is not full width and is centred at the origin.
			// It is scaled in x and y by GameConst.scaleByScreenInch with z left at 1, kept out of
			// the forefront, transparent, and shown with no entry motion.
			dlgWin_.SetPos(UnityEngine.Vector3.zero);
			dlgWin_.SetScale(new UnityEngine.Vector3(GameConst.scaleByScreenInch, GameConst.scaleByScreenInch, 1.0f));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Center);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(false);
			dlgWin_.SetTransparent(true);
			dlgWin_.SetEnterType(DialogWindow.EnterType.None);
		}

		/// <summary>
		/// ダイアログ開始：つづきから確認.
		/// </summary>
		private void StartContinueConfirmDialog()
		{
			// The fee from DungeonMng goes into preset slot 0 before StartDialog. For example, a
			// fee of 50 supplies the text "50" to the continue prompt.
			int continueFee = DungeonMng.GetInstance().GetContinueFee();

			dlgWin_.SetPresetText(0, continueFee.ToString());
			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(DialogWindow.DlgType.YesNo,
			                    "MES_Battle_Confirm_Continue");
			dlgWin_.SetPos(new UnityEngine.Vector3(0.0f, -400.0f, 0.0f));
			dlgWin_.SetScale(UnityEngine.Vector3.one);
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}


		/// <summary>
		/// ダイアログ開始：やめる再確認.
		/// </summary>
		private void StartNotContinueReconfirmDialog()
		{
			// The type and message ID are fixed, so this dialog never varies; the locals only feed
			// StartDialog.
			DialogWindow.DlgType	type = DialogWindow.DlgType.YesNo;
			string mesID = "MES_Battle_Reconfirm_NotContinue_KeepExp";
			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(type,
			                    mesID);
			dlgWin_.SetPos(new UnityEngine.Vector3(0.0f, -400.0f, 0.0f));
			dlgWin_.SetScale(UnityEngine.Vector3.one);
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}


		/// <summary>
		/// ダイアログ開始：倉庫拡張確認.
		/// </summary>
		private void StartAddSlotConfirmDialog()
		{
			// Preset slot 0 of dlgWin_ gets used slots minus capacity. With 45 used and 40 slots
			// it shows "5"; if usage is within capacity, the value is zero or negative.
			int slotUsing = InventoryData.Inventory.GetUsedSlotNum();
			int slotNum = InventoryData.Inventory.SlotNum;

			dlgWin_.SetPresetText(0, (slotUsing - slotNum).ToString());
			// These literal values fill parser_ slots 0 and 1, and parser_ must be non-null here
			// because ProcEndForAutoBattle sets it to null. Only dispText goes through
			// parser_.ParseText; descText is used exactly as GetDispText(0) returns it.
			parser_.SetPresetText(0, 5.ToString());
			parser_.SetPresetText(1, 100.ToString());
			string dispText = TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0);
			string descText = TextMng.GetTextObj("MES_Inventory_Item_ToGoodsShop").GetDispText(0);
			// The parsed main text and the description go into a YesNo param whose yes button is
			// styled Important and whose no button is styled Affirmative. The param is passed to
			// the long StartDialog overload together with the message ID.
			DialogYesNoParam param = new DialogYesNoParam(parser_.ParseText(dispText), descText);
				param.yesButtonType = GameConst.CommonButtonType.Important;
				param.noButtonType = GameConst.CommonButtonType.Affirmative;
			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(DialogWindow.DlgType.YesNo,
			                    "MES_Battle_Confirm_AddSlot",
			                    param, null, null,
			                    string.Empty, string.Empty);
			dlgWin_.SetPos(new UnityEngine.Vector3(0.0f, -400.0f, 0.0f));
			dlgWin_.SetScale(UnityEngine.Vector3.one);
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}


		/// <summary>
		/// ダイアログ開始：倉庫拡張通知.
		/// </summary>
		private void StartAddSlotNotifyDialog()
		{
			// Shows whatever SlotNum holds at call time, in an OK dialog with the shared bottom
			// layout.
			dlgWin_.SetPresetText(0, InventoryData.Inventory.SlotNum.ToString());
			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(DialogWindow.DlgType.OK,
			                    "MES_Inventory_Notify_AddSlot");
			dlgWin_.SetPos(new UnityEngine.Vector3(0.0f, -400.0f, 0.0f));
			dlgWin_.SetScale(UnityEngine.Vector3.one);
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}


		// Methods----------------------------------------------------

		/// <summary>
		///[DEBUG] パーティープレイヤーデータ設定：
		/// </summary>
		private void SetupDebugPartyPlayer()
		{
			// The existing party is removed first, so calling this again still yields exactly four
			// players rather than eight.
			PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
			int num = 4;
			for (int i = 0; i < num; i++)
			{
				PlayerData data = new PlayerData();
				solritor.Debug.Assert(data != null);
				// IDと名前とジョブを適当に設定
				if(i == 0) {
					data.PlayerID = "battle_player_test_00";
					data.Name = "せんし";
					data.Job = PlayerJob.Warrior;
				}
				else if(i == 1) {
					data.PlayerID = "battle_player_test_01";
					data.Name = "まほうつかい";
					data.Job = PlayerJob.Mage;
				}
				else if(i == 2) {
					data.PlayerID = "battle_player_test_02";
					data.Name = "そうりょ";
					data.Job = PlayerJob.Priest;
				}
				else {
					data.PlayerID = "battle_player_test_03";
					data.Name = "とうぞく";
					data.Job = PlayerJob.Thief;
				}

				// 装備品を適当にセットアップ
				PlayerDataHelper.SetupInitialEquipmentByJob(data, false);

				// The player is added only after its job has been set and the job-based starting
				// equipment has been set up from it.
				PlayerMng.GetInstance().PartyPlayers.AddPlayer(data, false);
			}
		}


		/// <summary>
		/// バトルリーグ？.
		/// </summary>
		/// <returns><c>true</c>, if battle league was ised, <c>false</c> otherwise.</returns>
		public bool IsBattleLeague()
		{
			// Battle league is detected solely by dungeonID_ equalling
			// GameConst.BATTLE_LEAGUE_DUNGEON_ID; IsArena returns the same answer.
			if(dungeonID_ == GameConst.BATTLE_LEAGUE_DUNGEON_ID) {
				return true;
			}
			return false;
		}


		/// <summary>
		/// アリーナ？：ゲーム共通定数で相応しいのが無いだけなので、あとで置き換わるかもしれません.
		/// </summary>
		/// <returns><c>true</c>, if arena was ised, <c>false</c> otherwise.</returns>
		private bool IsArena()
		{
			return IsBattleLeague();
		}

		/// <summary>
		/// バトルシーン論理：初期化
		/// </summary>
		private void InitLogic()
		{
			// Resets every battle flag, sets both skill-selection indexes to 0 and the phase to
			// Start, then builds a fresh BattleActionData and runs Init before Clear.
			SetBattleResult(BattleResult.None);
			SetBattleWinType(BattleWinType.Normal);
			SetBattleEnd(false);
			SetAutoBattle(false);
			SetLogSkip(false);

			SetSkillSelecting(false);
			SetSkillSelectingPartyIndex(0);
			SetSkillSelectingCharacterIndex(0);

			ChangePhase(BattleMng.Phase.Start);
			actionInfo_ = new BattleActionData();
			solritor.Debug.Assert( actionInfo_ != null );
			actionInfo_.Init();
			actionInfo_.Clear();
		}

		/// <summary>
		/// バトルシーン論理：終端化
		/// </summary>
		private void TermLogic()
		{
			// The null check makes a second call, or a call before InitLogic, do nothing.
			if (actionInfo_ != null) {
				actionInfo_.Term();
				actionInfo_ = null;
			}
		}


		/// <summary>
		/// バトルシーン論理：毎フレームの処理.
		/// </summary>
		private void ProcLogic()
		{
			// Each frame runs only the handler for the current phase; an unlisted phase runs
			// nothing.
			BattleMng.Phase	phase = GetPhase();

			switch(phase) {
			case BattleMng.Phase.Start:
				ProcStartPhase();
				break;
			case BattleMng.Phase.Select:
				ProcSelectPhase();
				break;
			case BattleMng.Phase.Action:
				ProcActionPhase();
				break;
			case BattleMng.Phase.End:
				ProcEndPhase();
				break;
			default:
				break;
			}

			// phaseCount_ advances in 60-per-second frame units whatever the real frame rate. At
			// 30 fps deltaTime is about 0.033, adding about 2.0 per frame; at 60 fps it adds about
			// 1.0. It advances even when no phase handler ran.
			phaseCount_ += 60.0f * UnityEngine.Time.deltaTime;
		}

		/// <summary>
		/// バトル終了結果指定.
		/// </summary>
		/// <param name="battleResult">Battle result.</param>
		private void SetBattleResult(BattleResult battleResult)
		{
			battleResult_ = battleResult;
		}

		/// <summary>
		/// バトル終了結果取得.
		/// </summary>
		/// <returns>The battle result.</returns>
		public BattleResult GetBattleResult()
		{
			return battleResult_;
		}

		/// <summary>
		/// バトル勝利時タイプ指定.
		/// </summary>
		/// <param name="battleWinType">Battle win type.</param>
		private void SetBattleWinType(BattleWinType battleWinType)
		{
			battleWinType_ = battleWinType;
		}
		/// <summary>
		/// バトル勝利時タイプ取得.
		/// </summary>
		/// <returns>バトル勝利時タイプ.</returns>
		private BattleWinType GetBattleWinType()
		{
			return battleWinType_;
		}

		/// <summary>
		/// バトル終了状態を指定.
		/// </summary>
		/// <param name="isBattleEnd">If set to <c>true</c> is battle end.</param>
		private void SetBattleEnd(bool isBattleEnd)
		{
			isBattleEnd_ = isBattleEnd;
		}
		/// <summary>
		/// バトル終了状態か？.
		/// </summary>
		/// <returns><c>true</c>, if battle end was ised, <c>false</c> otherwise.</returns>
		public bool IsBattleEnd()
		{
			// The end is reported only when it has been set and ForbidBattleEnd(true) is not in
			// force. For example, isBattleEnd_ true with the forbid flag true returns false.
			return isBattleEnd_ && !isForbidBattleEnd_;
		}
		
		/// <summary>
		/// This property exposes the raw flag and ignores the forbid flag, so it can be true while
		/// IsBattleEnd() returns false.
		/// </summary>
		public bool isBattleEnd
		{
			get
			{
				return isBattleEnd_;
			}
		}

		/// <summary>
		/// バトル終了状態を禁止.
		/// </summary>
		/// <param name="isForbidBattleEnd">Is forbid battle end.</param>
		public void ForbidBattleEnd(bool isForbidBattleEnd)
		{
			// The forbid flag only masks IsBattleEnd and leaves isBattleEnd_ unchanged, so
			// clearing the forbid flag again lets an end that is already set show through.
			isForbidBattleEnd_ = isForbidBattleEnd;
		}


		/// <summary>
		/// バトルオート設定.
		/// </summary>
		/// <param name="isAutoBattle">If set to <c>true</c> is auto battle.</param>
		private void SetAutoBattle(bool isAutoBattle)
		{
			isAutoBattle_ = isAutoBattle;
		}
		/// <summary>
		/// バトルオート？.
		/// </summary>
		/// <returns><c>true</c>, if auto battle was ised, <c>false</c> otherwise.</returns>
		private bool IsAutoBattle()
		{
			return isAutoBattle_;
		}


		/// <summary>
		/// ログスキップ設定.
		/// </summary>
		/// <param name="isLogSkip">If set to <c>true</c> is log skip.</param>
		private void SetLogSkip(bool isLogSkip)
		{
			isLogSkip_ = isLogSkip;
		}
		/// <summary>
		/// ログスキップ？.
		/// </summary>
		/// <returns><c>true</c>, if log skip was ised, <c>false</c> otherwise.</returns>
		private bool IsLogSkip()
		{
			return isLogSkip_;
		}


		/// <summary>
		/// バトル通算記録をクリア.
		/// </summary>
		public void ClearBattleQuantityRecordAll()
		{
			// Clears the record on each actor's battle status for the first avatarNum_ allies and
			// enemyNum_ enemies; nothing is written to the dungeon progress store.
			for (int i = 0; i < avatarNum_; i++) {
				avatarInfoes_[i].actor.GetBattleStatus().ClearBattleQuantityRecord();
			}
			for (int i = 0; i < enemyNum_; i++) {
				enemyInfoes_[i].actor.GetBattleStatus().ClearBattleQuantityRecord();
			}
		}

		/// <summary>
		/// ダンジョン情報：ダンジョン基礎情報を設定する
		/// </summary>
		/// <param name="isClearParty">If set to <c>true</c> is clear party.</param>
		/// <param name="isClearEnemy">If set to <c>true</c> is clear enemy.</param>
		public void SetupDungeonProgress(bool isClearParty = false,
		                                 bool isClearEnemy = false)
		{
			// ダンジョン情報
			GameSave.SetDungeonProgress("dungeon", DungeonMng.GetInstance().GetDungeonData());
			// パーティプレイヤー
			if(isClearParty) {
				// With isClearParty, each party PlayerID is stored with a null entry instead of
				// its progress data.
				this.ClearDungeonProgressPartyStatus();
			}
			else {
				// Every avatar actor must be a PlayerData with a distinct PlayerID. The cast
				// throws InvalidCastException otherwise, Dictionary.Add throws ArgumentException
				// on a repeated key, and in either case "partyList" is not written by this call.
				System.Collections.Generic.Dictionary<string, System.Collections.IDictionary> PLAYERS =
					new System.Collections.Generic.Dictionary<string, System.Collections.IDictionary>();
				for(int i = 0; i < avatarNum_; ++i) {
					PlayerData	player = (PlayerData)avatarInfoes_[i].actor;
					PLAYERS.Add(player.PlayerID, player.GetProgressData());
				}
				GameSave.SetDungeonProgress("partyList", PLAYERS);
			}
			// エネミープレイヤー
			if(isClearEnemy){
				this.ClearDungeonProgressEnemyStatus();
			}
			else {
				// Enemies are stored as a list in enemyInfoes_ order, one dictionary per enemy
				// holding "id" and "progress". RestoreEnemyStatusFromDungeonProgress matches them
				// by that position and checks the ID.
				System.Collections.Generic.List<System.Collections.IDictionary> ENEMIES =
					new System.Collections.Generic.List<System.Collections.IDictionary>();
				for(int i = 0; i < enemyNum_; ++i) {
					System.Collections.IDictionary	enemy = new System.Collections.Generic.Dictionary<string, object>();
					if(enemyInfoes_[i].actor is PlayerData) {
						PlayerData	player = enemyInfoes_[i].actor as PlayerData;
						enemy.Add("id", 	   player.PlayerID);
						enemy.Add("progress", player.GetProgressData());
					}
					else if(enemyInfoes_[i].actor is EnemyData) {
						EnemyData	enemyData = enemyInfoes_[i].actor as EnemyData;
						enemy.Add("id", 	  enemyData.EnemyID);
						enemy.Add("progress", enemyData.GetProgressData());
					}
					// An actor that is neither PlayerData nor EnemyData still adds an empty
					// dictionary, so list positions stay aligned with enemy indexes; the restore
					// skips entries that lack "id" or "progress".
					ENEMIES.Add(enemy);
				}
				// After "enemyStatuses" is written, the "enemyList" key is removed, so the
				// restore's fallback branch cannot read older data under that key.
				GameSave.SetDungeonProgress("enemyStatuses", ENEMIES);
				// 以前のキー名で登録されているエネミー情報を削除
				GameSave.DeleteDungeonProgress("enemyList");
			}
			// バトル通算記録
			GameSave.SetDungeonProgress("quantityRecords", BattleQuantityData.Quantity.GetProgressData());
			// Records, acquisitions and DungeonMng values are written on every call, whatever the
			// two clear flags are.
			GameSave.SetDungeonProgress("enemyQuantityRecords", BattleQuantityData.EnemyQuantity.GetProgressData());
			GameSave.SetDungeonProgress("wholeQuantityRecords", BattleQuantityData.WholeQuantity.GetProgressData());
			// グッドスタッフ記録
			GameSave.SetDungeonProgress("acquisition", BattleAcquisitionData.Acquisition.GetProgressData());
			GameSave.SetDungeonProgress("enemyAcquisition", BattleAcquisitionData.EnemyAcquisition.GetProgressData());
			// 進行状況
			GameSave.SetDungeonProgress("highestFloor", DungeonMng.GetInstance().GetHighestFloor());
			GameSave.SetDungeonProgress("targetFloor", DungeonMng.GetInstance().GetTargetFloor());
			GameSave.SetDungeonProgress("autoPilotFloor", DungeonMng.GetInstance().GetAutoPilotFloor());
			GameSave.SetDungeonProgress("spentStamina", DungeonMng.GetInstance().GetSpentStamina());
			GameSave.SetDungeonProgress("enemyTactics", DungeonMng.GetInstance().GetEnemyTactics());
			// 増加率
			GameSave.SetDungeonProgress("dropRateMultiplier", DungeonMng.GetInstance().GetDropRateMultiplier());
			GameSave.SetDungeonProgress("expMultiplier", DungeonMng.GetInstance().GetExpMultiplier());
			// 「続きから」関連
			GameSave.SetDungeonProgress("battleIndex", DungeonMng.GetInstance().GetCurrentBattleIndex());
			GameSave.SetDungeonProgress("turnIndex", DungeonMng.GetInstance().GetCurrentTurnIndex());
			GameSave.SetDungeonProgress("auto", DungeonMng.GetInstance().IsAuto());
			GameSave.SetDungeonProgress("finish", DungeonMng.GetInstance().IsFinish());
			GameSave.SetDungeonProgress("win", DungeonMng.GetInstance().IsWin());
			GameSave.SetDungeonProgress("bonusDone", DungeonMng.GetInstance().IsBonusDone());
			GameSave.SetDungeonProgress("timelineKey", DungeonMng.GetInstance().GetTimelineKey());
			// 軌跡データ
			GameSave.SetDungeonProgress("records", DungeonMng.GetInstance().Recorder.Records);
			// Only keys in the progress store are set here; nothing is written out until
			// GameSave.Save, which SaveDungeonProgress calls next.
			GameSave.SetDungeonProgress("localRecords", DungeonMng.GetInstance().LocalRecorder.Records);
		}

		/// <summary>
		/// ダンジョン情報：ダンジョン基礎情報の保存
		/// </summary>
		/// <param name="isClearParty">If set to <c>true</c> is clear party.</param>
		/// <param name="isClearEnemy">If set to <c>true</c> is clear enemy.</param>
		/// <param name="isSaveEvent">If set to <c>true</c> is event.</param>
		public void SaveDungeonProgress(bool isClearParty = false,
		                                bool isClearEnemy = false,
		                                bool isSaveEvent = false)
		{
			// The store is filled before saving, so every save through this method carries the
			// current battle state; isSaveEvent is passed to GameSave.Save unchanged.
			SetupDungeonProgress(isClearParty, isClearEnemy);
			GameSave.Save(isSaveEvent);
		}

		/// <summary>
		/// ダンジョン情報：ダンジョン基礎情報の削除
		/// </summary>
		/// <param name="isSaveEvent">If set to <c>true</c> is event.</param>
		public void DeleteDungeonProgress(bool isSaveEvent = false)
		{
			// The whole progress collection, including the reserved action and the records, is
			// cleared and then saved.
			GameSave.DungeonProgress.Clear();
			GameSave.Save(isSaveEvent);
		}

		/// <summary>
		/// ダンジョン情報：ステータスをクリア
		/// </summary>
		public void ClearDungeonProgressStatus()
		{
			// Party entries are set to null and the enemy list is emptied; records, floors and the
			// reserved action are left as they are.
			ClearDungeonProgressPartyStatus();
			ClearDungeonProgressEnemyStatus();
		}

		/// <summary>
		/// ダンジョン情報：味方ステータスをクリア
		/// </summary>
		public void ClearDungeonProgressPartyStatus()
		{
			// Keys stay present with null values, so RestorePartyStatusFromDungeonProgress still
			// finds each PlayerID and passes null to ParseProgressData.
			System.Collections.Generic.Dictionary<string, System.Collections.IDictionary> PLAYERS =
				new System.Collections.Generic.Dictionary<string, System.Collections.IDictionary>();
			for(int i = 0; i < avatarNum_; ++i) {
				PlayerData	player = (PlayerData)avatarInfoes_[i].actor;
				PLAYERS.Add(player.PlayerID, null);
			}
			GameSave.SetDungeonProgress("partyList", PLAYERS);
		}

		/// <summary>
		/// ダンジョン情報：敵ステータスをクリア
		/// </summary>
		public void ClearDungeonProgressEnemyStatus()
		{
			System.Collections.Generic.List<System.Collections.IDictionary> ENEMIES =
				new System.Collections.Generic.List<System.Collections.IDictionary>();
			// An empty list is not null, so the restore takes its first branch, skips every enemy
			// on the Count check, and never reaches the "enemyList" fallback. That key is deleted
			// as well.
			GameSave.SetDungeonProgress("enemyStatuses", ENEMIES);
			// 以前のキー名で登録されているエネミー情報を削除
			GameSave.DeleteDungeonProgress("enemyList");
		}

		/// <summary>
		/// ダンジョン情報：ステータスを復元
		/// </summary>
		private void RestoreStatusFromDungeonProgress()
		{
			// The party is restored first, then the enemies; the two steps are independent, and
			// either may find nothing.
			RestorePartyStatusFromDungeonProgress();
			RestoreEnemyStatusFromDungeonProgress();
		}

		/// <summary>
		/// ダンジョン情報：味方ステータスを復元
		/// </summary>
		private void RestorePartyStatusFromDungeonProgress()
		{
			// A missing key or a non-dictionary value skips the whole party. A PlayerID absent
			// from the map leaves that player unchanged.
			System.Collections.IDictionary PLAYERS = GameSave.GetDungeonProgress("partyList") as System.Collections.IDictionary;
			if(PLAYERS != null) {
				for(int i = 0; i < avatarNum_; ++i) {
					PlayerData player = (PlayerData)avatarInfoes_[i].actor;
					if(PLAYERS.Contains(player.PlayerID)) {
						player.ParseProgressData(PLAYERS[player.PlayerID] as System.Collections.IDictionary);
					}
				}
			}
		}

		/// <summary>
		/// ダンジョン情報：敵ステータスを復元を復元
		/// </summary>
		private void RestoreEnemyStatusFromDungeonProgress()
		{
			// Entries are matched by position: enemy i reads list entry i, and the data is applied
			// only if the stored "id" equals the actor's PlayerID or EnemyID. Short lists, null
			// entries and entries without both keys are skipped, so a reordered line-up leaves
			// mismatched actors untouched.
			System.Collections.IList ENEMIES = GameSave.GetDungeonProgress("enemyStatuses") as System.Collections.IList;
			if(ENEMIES != null) {
				for(int i = 0; i < enemyNum_; ++i) {
					if(ENEMIES.Count <= i) {
						continue;
					}

					System.Collections.IDictionary	enemy = ENEMIES[i] as System.Collections.IDictionary;
					if(enemy == null) {
						continue;
					}
					if(!enemy.Contains("id") || !enemy.Contains("progress")) {
						continue;
					}

					if(enemyInfoes_[i].actor is PlayerData) {
						PlayerData	player = enemyInfoes_[i].actor as PlayerData;
						if(player != null) {
							if(enemy["id"].ToString() == player.PlayerID) {
								player.ParseProgressData(enemy["progress"] as System.Collections.IDictionary);
							}
						}
					}
					else if(enemyInfoes_[i].actor is EnemyData) {
						EnemyData	enemyData = enemyInfoes_[i].actor as EnemyData;
						if(enemyData != null) {
							if(enemy["id"].ToString() == enemyData.EnemyID) {
								enemyData.ParseProgressData(enemy["progress"] as System.Collections.IDictionary);
							}
						}
					}
				}
			}
			else {
				// 以前保存されているやり方 ※主にバージョンアップ由来
				ENEMIES = GameSave.GetDungeonProgress("enemyList") as System.Collections.IList;
				// The "enemyList" fallback holds bare progress dictionaries by position with no
				// ID. It therefore applies only to EnemyData actors, with no ID check.
				if(ENEMIES != null) {
					for(int i = 0; i < enemyNum_; ++i) {
						if(ENEMIES.Count <= i) {
							continue;
						}
						if(enemyInfoes_[i].actor is EnemyData) {
							EnemyData enemyData = enemyInfoes_[i].actor as EnemyData;
							if(enemyData != null) {
								enemyData.ParseProgressData(ENEMIES[i] as System.Collections.IDictionary);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// ダンジョン情報：バトル通算記録をクリア
		/// </summary>
		public void ClearDungeonProgressQuantity()
		{
			// Each clear writes an empty dictionary under its key but does not reset the live
			// BattleQuantityData, so a later SetupDungeonProgress writes the live records back.
			ClearDungeonProgressPartyQuantity();
			ClearDungeonProgressEnemyQuantity();
			ClearDungeonProgressWholeQuantity();
		}

		/// <summary>
		/// ダンジョン情報：味方バトル通算記録をクリア
		/// </summary>
		private void ClearDungeonProgressPartyQuantity()
		{
			System.Collections.IDictionary QUANTITY_RECORDS = new System.Collections.Generic.Dictionary<string, object>();
			GameSave.SetDungeonProgress("quantityRecords", QUANTITY_RECORDS);
		}

		/// <summary>
		/// ダンジョン情報：敵バトル通算記録をクリア
		/// </summary>
		private void ClearDungeonProgressEnemyQuantity()
		{
			System.Collections.IDictionary ENEMY_QUANTITY_RECORDS = new System.Collections.Generic.Dictionary<string, object>();
			GameSave.SetDungeonProgress("enemyQuantityRecords", ENEMY_QUANTITY_RECORDS);
		}

		/// <summary>
		/// ダンジョン情報：味方ダメージ記録をクリア
		/// </summary>
		private void ClearDungeonProgressWholeQuantity()
		{
			System.Collections.IDictionary QUANTITY_RECORDS = new System.Collections.Generic.Dictionary<string, object>();
			GameSave.SetDungeonProgress("wholeQuantityRecords", QUANTITY_RECORDS);
		}

		/// <summary>
		/// ダンジョン情報：バトル通算記録を復元
		/// </summary>
		private void RestoreQuantityFromDungeonProgress()
		{
			// Each restore parses its key only when it holds a dictionary; after a clear, that
			// means parsing an empty one.
			RestorePartyQuantityFromDungeonProgress();
			RestoreEnemyQuantityFromDungeonProgress();
			RestoreWholeQuantityFromDungeonProgress();
		}

		/// <summary>
		/// ダンジョン情報：味方バトル通算記録を復元
		/// </summary>
		private void RestorePartyQuantityFromDungeonProgress()
		{
			System.Collections.IDictionary QUANTITY_RECORDS = GameSave.GetDungeonProgress("quantityRecords") as System.Collections.IDictionary;
			if(QUANTITY_RECORDS != null) {
				BattleQuantityData.Quantity.ParseProgressData(QUANTITY_RECORDS);
			}
		}

		/// <summary>
		/// ダンジョン情報：敵バトル通算記録を復元
		/// </summary>
		private void RestoreEnemyQuantityFromDungeonProgress()
		{
			System.Collections.IDictionary QUANTITY_RECORDS = GameSave.GetDungeonProgress("enemyQuantityRecords") as System.Collections.IDictionary;
			if(QUANTITY_RECORDS != null) {
				BattleQuantityData.EnemyQuantity.ParseProgressData(QUANTITY_RECORDS);
			}
		}

		/// <summary>
		/// ダンジョン情報：味方ダメージ記録を復元
		/// </summary>
		private void RestoreWholeQuantityFromDungeonProgress()
		{
			System.Collections.IDictionary QUANTITY_RECORDS = GameSave.GetDungeonProgress("wholeQuantityRecords") as System.Collections.IDictionary;
			if(QUANTITY_RECORDS != null) {
				BattleQuantityData.WholeQuantity.ParseProgressData(QUANTITY_RECORDS);
			}
		}

		/// <summary>
		/// ダンジョン情報：グッドスタッフ記録をクリア
		/// </summary>
		public void ClearDungeonProgressAcquisition()
		{
			// Same pattern as the quantity records: empty dictionaries are stored under
			// "acquisition" and "enemyAcquisition", and the live BattleAcquisitionData is left as
			// it is.
			ClearDungeonProgressPartyAcquisition();
			ClearDungeonProgressEnemyAcquisition();
		}

		/// <summary>
		/// ダンジョン情報：味方グッドスタッフ記録をクリア
		/// </summary>
		private void ClearDungeonProgressPartyAcquisition()
		{
			System.Collections.IDictionary ACQUISITION = new System.Collections.Generic.Dictionary<string, object>();
			GameSave.SetDungeonProgress("acquisition", ACQUISITION);
		}

		/// <summary>
		/// ダンジョン情報：敵グッドスタッフ記録をクリア
		/// </summary>
		private void ClearDungeonProgressEnemyAcquisition()
		{
			System.Collections.IDictionary ENEMY_ACQUISITION = new System.Collections.Generic.Dictionary<string, object>();
			GameSave.SetDungeonProgress("enemyAcquisition", ENEMY_ACQUISITION);
		}

		/// <summary>
		/// ダンジョン情報：グッドスタッフ記録を復元
		/// </summary>
		private void RestoreAcquisitionFromDungeonProgress()
		{
			// Party acquisitions are restored before enemy ones, each only if its key holds a
			// dictionary.
			RestorePartyAcquisitionFromDungeonProgress();
			RestoreEnemyAcquisitionFromDungeonProgress();
		}


		/// <summary>
		/// ダンジョン情報：味方グッドスタッフ記録を復元
		/// </summary>
		private void RestorePartyAcquisitionFromDungeonProgress()
		{
			System.Collections.IDictionary ACQUISITION = GameSave.GetDungeonProgress("acquisition") as System.Collections.IDictionary;
			if(ACQUISITION != null) {
				BattleAcquisitionData.Acquisition.ParseProgressData(ACQUISITION);
			}
		}

		/// <summary>
		/// ダンジョン情報：敵グッドスタッフ記録を復元
		/// </summary>
		private void RestoreEnemyAcquisitionFromDungeonProgress()
		{
			System.Collections.IDictionary ENEMY_ACQUISITION = GameSave.GetDungeonProgress("enemyAcquisition") as System.Collections.IDictionary;
			if(ENEMY_ACQUISITION != null) {
				BattleAcquisitionData.EnemyAcquisition.ParseProgressData(ENEMY_ACQUISITION);
			}
		}

		/// <summary>
		/// ダンジョン情報：予約行動状態をクリア.
		/// </summary>
		private void ClearDungeonProgressReservedAction()
		{
			// Replaces any snapshot stored by PreserveReservedActionToDungeonProgress with the
			// progress data of a new, unfilled ReservedActionStatus.
			ReservedActionStatus	status = new ReservedActionStatus();
			GameSave.SetDungeonProgress("reservedAction", status.GetProgressData());
		}

		/// <summary>
		/// ダンジョン情報：予約行動状態を保存.
		/// </summary>
		private void PreserveReservedActionToDungeonProgress()
		{
			ReservedActionStatus	status = new ReservedActionStatus();
			// The snapshot is tagged with the current battle and turn indexes. Both
			// RestoreReservedActionFromDungeonProgress and
			// IsRestorableReservedActionFromDungeonProgress accept it only while DungeonMng still
			// reports the same pair.
			status.BattleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
			status.TurnIndex = DungeonMng.GetInstance().GetCurrentTurnIndex();

			// 味方の行動情報
			for(int i = 0; i < avatarNum_; ++i) {
				// Each ally's chosen action index, target party and character indexes, and
				// candidate list are copied in ally order. Clear before AddRange makes the new
				// info hold exactly the actor's current candidates.
				IBattleActor	actor = avatarInfoes_[i].actor;
				ReservedActionInfo	avatarActionInfo = new ReservedActionInfo();
				avatarActionInfo.ActorId                     = actor.GetActorID();
				avatarActionInfo.ActionIndex                 = actor.GetActionStatus().ActionSelectIndex;
				avatarActionInfo.ActionTargetPartyIndex      = actor.GetActionStatus().ActionTargetPartyIndex;
				avatarActionInfo.ActionTargetCharacterIndex  = actor.GetActionStatus().ActionTargetCharacterIndex;
				avatarActionInfo.ActionTargetCharacterCandidates.Clear();
				avatarActionInfo.ActionTargetCharacterCandidates.AddRange(actor.GetActionStatus().ActionTargetCharacterCandidates);
				status.PartyActions.Add(avatarActionInfo);
			}

			// 敵の行動情報
			for(int i = 0; i < enemyNum_; ++i) {
				// Enemies are recorded the same way into EnemyActions, in enemy order, which the
				// order-based lookup for EnemyData actors relies on.
				IBattleActor	actor = enemyInfoes_[i].actor;
				ReservedActionInfo	actionInfo = new ReservedActionInfo();
				actionInfo.ActorId                     = actor.GetActorID();
				actionInfo.ActionIndex                 = actor.GetActionStatus().ActionSelectIndex;
				actionInfo.ActionTargetPartyIndex      = actor.GetActionStatus().ActionTargetPartyIndex;
				actionInfo.ActionTargetCharacterIndex  = actor.GetActionStatus().ActionTargetCharacterIndex;
				actionInfo.ActionTargetCharacterCandidates.Clear();
				actionInfo.ActionTargetCharacterCandidates.AddRange(actor.GetActionStatus().ActionTargetCharacterCandidates);
				status.EnemyActions.Add(actionInfo);
			}

			// バトル状態保存
			GameSave.SetDungeonProgress("reservedAction", status.GetProgressData());
		}

		/// <summary>
		/// ダンジョン情報：予約行動状態に復元.
		/// </summary>
		/// <returns>The reserved action from dungeon progress.</returns>
		private bool RestoreReservedActionFromDungeonProgress()
		{
			// Returns true when at least one actor on either side had its action restored. A
			// missing snapshot or a different battle or turn index returns false without touching
			// any actor.
			System.Collections.IDictionary	reservedActionDict = GameSave.GetDungeonProgress("reservedAction") as System.Collections.IDictionary;
			bool	isRestored = false;
			if(reservedActionDict != null) {
				// 復元可能判定
				ReservedActionStatus	reservedAction = new ReservedActionStatus();
				reservedAction.ParseProgressData(reservedActionDict);

				// 現在の位置情報に保存されている位置情報があるか？
				if(reservedAction.BattleIndex == DungeonMng.GetInstance().GetCurrentBattleIndex() &&
				   reservedAction.TurnIndex == DungeonMng.GetInstance().GetCurrentTurnIndex()) {
					// 復元
					// インデックスは破棄して参照しなおすので、配列からの取得順はこの時点では気にしなくてよい
					// 味方の行動情報
					int	partyCount = 0;
					// partyCount counts restored PlayerData actors and enemyCount counts restored
					// EnemyData actors on this side; both are reset before the enemy loop.
					int	enemyCount = 0;
					for(int i = 0; i < avatarNum_; ++i) {
						IBattleActor	actor = avatarInfoes_[i].actor;
						ReservedActionInfo	actionInfo = null;
						if(actor is PlayerData) {
							// プレイヤーは重複してはいけない
							if(partyCount > 0) {
								// Once one PlayerData actor on this side has been restored, later
								// PlayerData actors are skipped. For example, with four player
								// allies whose actions all match, only the first is restored.
								continue;
							}
							// Players are looked up by actor ID, and EnemyData actors by their
							// position i in the party list.
							actionInfo = reservedAction.GetPartyActionInfoByPlayerID(actor.GetActorID());
						}
						else if(actor is EnemyData) {
							actionInfo = reservedAction.GetPartyActionInfoByOrderInParty(i);
						}
						if(actionInfo != null) {
							int	actionIndex = actionInfo.ActionIndex;
							// かならずしもIDが一致しているということを信用はしないので、もう一度チェック
							if(actionIndex >= 0 && actor.GetActionStatus().IsActionExecutable(actionIndex)) {
								// The stored index is used only if it is non-negative and
								// IsActionExecutable accepts it for this actor, because an ID or
								// position match does not guarantee the action still exists.
								// SetupAllyActionStatus runs before the targets and candidates are
								// copied over.
								SetupAllyActionStatus(i, actionIndex);
								actor.GetActionStatus().ActionTargetPartyIndex     = actionInfo.ActionTargetPartyIndex;
								actor.GetActionStatus().ActionTargetCharacterIndex = actionInfo.ActionTargetCharacterIndex;
								actor.GetActionStatus().SetupActionTargetCharacterCandidates(actionInfo.ActionTargetCharacterCandidates);
								if(actor is PlayerData) {
									++partyCount;
								}
								else if(actor is EnemyData) {
									++enemyCount;
								}
							}
						}
					}
					// Either count being non-zero marks success. An actor of another type, or one
					// whose action is refused, adds to neither count.
					if(partyCount > 0 || enemyCount > 0) {
						isRestored = true;
					}

					// 敵の行動情報
					partyCount = 0;
					enemyCount = 0;
					for(int i = 0; i < enemyNum_; ++i) {
						IBattleActor	actor = enemyInfoes_[i].actor;
						ReservedActionInfo	actionInfo = null;
						if(actor is PlayerData) {
							// プレイヤーは重複してはいけない
							if(partyCount > 0) {
								continue;
							}
							actionInfo = reservedAction.GetEnemyActionInfoByPlayerID(actor.GetActorID());
						}
						else if(actor is EnemyData) {
							actionInfo = reservedAction.GetEnemyActionInfoByOrderInParty(i);
						}
						if(actionInfo != null) {
							int	actionIndex = actionInfo.ActionIndex;
							// かならずしもIDが一致しているということを信用はしないので、もう一度チェック
							if(actionIndex >= 0 && actor.GetActionStatus().IsActionExecutable(actionIndex)) {
								// Enemies use SetupEnemyActionStatus and the enemy lookups but
								// otherwise follow the ally steps exactly, including the
								// single-PlayerData rule.
								SetupEnemyActionStatus(i, actionIndex);
								actor.GetActionStatus().ActionTargetPartyIndex     = actionInfo.ActionTargetPartyIndex;
								actor.GetActionStatus().ActionTargetCharacterIndex = actionInfo.ActionTargetCharacterIndex;
								actor.GetActionStatus().SetupActionTargetCharacterCandidates(actionInfo.ActionTargetCharacterCandidates);
								if(actor is PlayerData) {
									++partyCount;
								}
								else if(actor is EnemyData) {
									++enemyCount;
								}
							}
						}
					}
					if(partyCount > 0 || enemyCount > 0) {
						isRestored = true;
					}
				}
			}
			return isRestored;
		}

		/// <summary>
		/// ダンジョン情報：予約行動状態が復元可能かを確認
		/// </summary>
		/// <returns></returns>
		private bool IsRestorableReservedActionFromDungeonProgress()
		{
			System.Collections.IDictionary	reservedActionDict = GameSave.GetDungeonProgress("reservedAction") as System.Collections.IDictionary;

			// During a training period nothing is restorable, whatever the saved snapshot holds.
			if(IsTrainingPeriod())
			{
				return false;
			}

			if(reservedActionDict != null) {
				// 復元可能判定
				ReservedActionStatus	reservedAction = new ReservedActionStatus();
				reservedAction.ParseProgressData(reservedActionDict);

				// 現在の位置情報に保存されている位置情報があるか？
				if(reservedAction.BattleIndex == DungeonMng.GetInstance().GetCurrentBattleIndex() &&
				   reservedAction.TurnIndex == DungeonMng.GetInstance().GetCurrentTurnIndex()) {
					// 行動が存在するか調べる
					for(int i = 0; i < avatarNum_; ++i) {
						// Apart from the training-period test, this returns true in exactly the
						// cases where RestoreReservedActionFromDungeonProgress would restore at
						// least one actor, but it changes nothing and stops at the first usable
						// action.
						IBattleActor	actor = avatarInfoes_[i].actor;
						ReservedActionInfo	actionInfo = null;
						if(actor is PlayerData) {
							actionInfo = reservedAction.GetPartyActionInfoByPlayerID(actor.GetActorID());
						}
						else if(actor is EnemyData) {
							actionInfo = reservedAction.GetPartyActionInfoByOrderInParty(i);
						}
						
						if(actionInfo != null) {
							int	actionIndex = actionInfo.ActionIndex;
							// かならずしもIDが一致しているということを信用はしないので、もう一度チェック
							if(actionIndex >= 0 && actor.GetActionStatus().IsActionExecutable(actionIndex)) {
								return true;
							}
						}
					}
					// 同様に敵の行動を調べる
					for(int i = 0; i < enemyNum_; ++i) {
						IBattleActor	actor = enemyInfoes_[i].actor;
						ReservedActionInfo	actionInfo = null;
						if(actor is PlayerData) {
							actionInfo = reservedAction.GetEnemyActionInfoByPlayerID(actor.GetActorID());
						}
						else if(actor is EnemyData) {
							actionInfo = reservedAction.GetEnemyActionInfoByOrderInParty(i);
						}
						if(actionInfo != null) {
							int	actionIndex = actionInfo.ActionIndex;
							// かならずしもIDが一致しているということを信用はしないので、もう一度チェック
							if(actionIndex >= 0 && actor.GetActionStatus().IsActionExecutable(actionIndex)) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// アリーナ用当該味方の特技チャージ数を設定
		/// </summary>
		/// <param name="allyIndex"></param>
		/// <param name="restTurnNum"></param>
		public void SetAllySkillCharge(int allyIndex, PlayerEquipSlot equipSlot, int skillIndexInEquip, int restTurnNum)
		{
			// A null ally array, or an index outside 0 to avatarNum_-1, makes the call do nothing.
			if(avatarInfoes_ != null && allyIndex >= 0 && allyIndex < avatarNum_) {
				// Builds the action index from the slot and the position within it: equipSlot 2
				// with skillIndexInEquip 1 gives 4*2+1 = 9. Distinct pairs map to distinct indexes
				// only while skillIndexInEquip stays within 0 to 3.
				int	actionIndex = 4 * (int)equipSlot + skillIndexInEquip;
				avatarInfoes_[allyIndex].actor.GetActionStatus().SetActionCharge(actionIndex, restTurnNum);
			}
		}

		/// <summary>
		/// アリーナ用当該敵の特技チャージ数を設定
		/// </summary>
		/// <param name="enemyIndex"></param>
		/// <param name="restTurnNum"></param>
		public void SetEnemySkillCharge(int enemyIndex, int skillIndex, int restTurnNum)
		{
			// Same guard as the ally version; here skillIndex is used directly as the action
			// index.
			if(enemyInfoes_ != null && enemyIndex >= 0 && enemyIndex < enemyNum_) {
				enemyInfoes_[enemyIndex].actor.GetActionStatus().SetActionCharge(skillIndex, restTurnNum);
			}
		}

		/// <summary>
		/// [アリーナ用]当該敵の特技チャージ数を取得
		/// </summary>
		/// <param name="enemyIndex"></param>
		/// <param name="skillIndex"></param>
		public int GetEnemySkillCharge(int enemyIndex, int skillIndex)
		{
			// Returns -1 when the array is null or the enemy index is out of range. skillIndex is
			// not range-checked, so callers must pass one valid for ActionInfos.
			if(enemyInfoes_ != null && enemyIndex >= 0 && enemyIndex < enemyNum_) {
				return enemyInfoes_[enemyIndex].actor.GetActionStatus().ActionInfos[skillIndex].RestTurnNum;
			}
			return -1;
		}


		/// <summary>
		/// 味方アクターの取得
		/// </summary>
		public IBattleActor GetAlly(int allyIndex)
		{
			// allyIndex must lie within 0 to avatarNum_-1; the same holds for enemyIndex in
			// GetEnemy.
			return avatarInfoes_[allyIndex].actor;
		}

		/// <summary>
		/// 敵アクターの取得
		/// </summary>
		public IBattleActor GetEnemy(int enemyIndex)
		{
			return enemyInfoes_[enemyIndex].actor;
		}

		/// <summary>
		/// アバターモデルの取得
		/// </summary>
		/// <returns>The avatar model.</returns>
		/// <param name="allyIndex">Ally index.</param>
		public AvatarModel GetAvatarModel(int allyIndex)
		{
			// The as-cast returns null when the ally's model is not an AvatarModel.
			return avatarInfoes_[allyIndex].model as AvatarModel;
		}

		/// <summary>
		/// ダイアログのキャンセル.
		/// </summary>
		public void CancelDialog()
		{
			// アバターのアタリボタンリセット
			if(avatarInfoes_ != null) {
				// Each model must be non-null here; only a null atari is tolerated.
				for(int i = 0; i < avatarNum_; i++) {
					AvatarAtari atari = avatarInfoes_[i].model.GetAtari();
					if(atari != null) {
						atari.ResetButton();
					}
				}
			}
			
			// 敵キャラのアタリボタンリセット
			if(enemyInfoes_ != null) {
				for(int i = 0; i < enemyNum_; i++)
				{
					AvatarAtari atari = enemyInfoes_[i].model.GetAtari();
					if(atari != null) 
					{
						atari.ResetButton();
					}
				}
			}
			
			// After the hit buttons, the skill-selection flag and the skill window buttons are
			// reset and the manual-dialog flag is cleared; the dialog itself is cancelled last.
			// skillWin_ and dlgWin_ may be null.
			SetSkillSelecting(false);
			if(skillWin_ != null) {
				skillWin_.ResetSkillItemAllButton();
			}

			isDlgManual_ = false;
			if(dlgWin_ != null) {
				dlgWin_.CancelDialog();
			}
		}


		/// <summary>
		/// スキル選択中設定.
		/// </summary>
		/// <param name="isSkillSelecting">If set to <c>true</c> is skill selecting.</param>
		private void SetSkillSelecting(bool isSkillSelecting)
		{
			isSkillSelecting_ = isSkillSelecting;
		}


		/// <summary>
		/// スキル選択中?.
		/// </summary>
		/// <returns><c>true</c>, if skill selecting was ised, <c>false</c> otherwise.</returns>
		private bool IsSkillSelecting()
		{
			return isSkillSelecting_;
		}


		/// <summary>
		/// 指定スキルパーティーインデックス指定.
		/// </summary>
		/// <param name="partyIndex">Skill selecting party index.</param>
		private void SetSkillSelectingPartyIndex(int partyIndex)
		{
			// The party and character indexes are plain stored values with no range check;
			// InitLogic sets both to 0.
			skillPartyIndex_ = partyIndex;
		}


		/// <summary>
		/// 指定スキルパーティーインデックス取得.
		/// </summary>
		/// <returns>The skill selecting party index.</returns>
		private int GetSkillSelectingPartyIndex()
		{
			return skillPartyIndex_;
		}


		/// <summary>
		/// 指定スキルキャラクターインデックス指定.
		/// </summary>
		/// <param name="characterIndex">Skill selecting character index.</param>
		private void SetSkillSelectingCharacterIndex(int characterIndex)
		{
			skillCharaIndex_ = characterIndex;
		}


		/// <summary>
		/// 指定スキルキャラクターインデックス取得.
		/// </summary>
		/// <returns>The skill selecting character index.</returns>
		private int GetSkillSelectingCharacterIndex()
		{
			return skillCharaIndex_;
		}
	}
} // namespace Pelrania
