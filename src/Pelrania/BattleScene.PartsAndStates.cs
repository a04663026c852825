/*
 * Builds, refreshes and tears down the battle scene's UI parts, and drives the scene's state
 * machine. The parts are the target markers, skill window, menu, log, eyecatch, bonus actor,
 * result and item displays, and dialog. Each part mostly follows a Create/Destroy/SetupXxxDisp
 * pattern: Create first destroys any existing instance, Setup feeds isDisp_, isOperate_ and the
 * current state into SetDisp/SetOperate and then calls Update, and Destroy releases the part and
 * nulls its field. ProcState dispatches on state_ and advances the step counters, and ChangeState
 * and the ChangeXxxStep helpers reset them. The normal path runs Start, Net, RecordCheck, Bonus,
 * LoadData, Load, FinishCheck and then the eyecatch states, while the auto-battle path skips the
 * visual parts and goes from Load straight to Main.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class BattleScene
	{
		// マーカーの表示
		void SetupTargetMarkerDisp()
		{
			// Marker i is driven by matchedCharaCandidates[i]. The method first decides whether
			// that list differs from the snapshot taken the last time it changed, because intro
			// animations restart only on a change.
			if (targetMarkers_ != null) {
				int targetMarkerNum = targetMarkers_.Count;
				// 有効キャラが変化したかどうか
				bool isMatchedCharaCandidatesChanged = false;
				// A different count is a change. With equal counts, each pair is compared in order
				// with IsEqual, so the same characters in another order also count as a change.
				if (actionInfo_.matchedCharaCandidates.Count != actionInfo_.lastMatchedCharaCandidates.Count) {
					isMatchedCharaCandidatesChanged = true;
				} else {
					int num = actionInfo_.matchedCharaCandidates.Count;
					for (int i = 0; i < num; i++) {
						if (!actionInfo_.matchedCharaCandidates[i].IsEqual(actionInfo_.lastMatchedCharaCandidates[i])) {
							isMatchedCharaCandidatesChanged = true;
							break;
						}
					}
				}
				// TargetMarkerDisp
				for (int i = 0; i < targetMarkerNum; i++) {
					// A marker shows only while the scene is displayed, outside the eyecatch
					// states, and when IsTargetMarkerValid accepts index i. Hidden markers still
					// get Update below.
					bool isCurrentDisp = isDisp_ && IsBattleViewing() && IsTargetMarkerValid(i);
					targetMarkers_[i].SetDisp(isCurrentDisp);
					if (isCurrentDisp) {
						ScrollBg scrollBg = GetScrollBg();
						BattleTargetMarker.AnimType animType;
						// partyIndex 0 reads from avatarInfoes_ and any other value reads from
						// enemyInfoes_, both indexed by charaIndex.
						int party = actionInfo_.matchedCharaCandidates[i].partyIndex;
						int chara = actionInfo_.matchedCharaCandidates[i].charaIndex;
						// Pos
						Vector3 pos = Vector3.zero;
						if (party == 0) {
							if (avatarInfoes_ != null && scrollBg != null) {
								Vector2 charaPos = (Vector2)avatarInfoes_[chara].model.GetBodyPos();
								// The body position is offset by the scroll position and divided
								// by the pinch ratio; e.g. body (300, 100), scroll (200, 0) and
								// pinch 2 give (50, 50). If the info list or scroll bg is missing,
								// the marker stays at zero.
								pos = (Vector3)((charaPos - scrollBg.GetScrollPos()) / scrollBg.GetPinchRatio());
							}
						} else {
							if (enemyInfoes_ != null && scrollBg != null) {
								Vector2 charaPos = (Vector2)enemyInfoes_[chara].model.GetBodyPos();
								pos = (Vector3)((charaPos - scrollBg.GetScrollPos()) / scrollBg.GetPinchRatio());
							}
						}
						targetMarkers_[i].SetPos(pos);
						// Scale
						targetMarkers_[i].SetScale(new Vector3(0.625f, 0.625f, 1.0f));
						if (isMatchedCharaCandidatesChanged) {
							// Party 0 markers animate with Left and all others with Right. This
							// runs only on frames where the candidate list changed.
							animType = (party == 0) ? BattleTargetMarker.AnimType.Left : BattleTargetMarker.AnimType.Right;
							targetMarkers_[i].StartAnim(animType);
						}
					}
					targetMarkers_[i].Update();
				}

				// The snapshot is refreshed after the loop, so every marker in this frame saw the
				// same change flag; the next call compares against it.
				if (isMatchedCharaCandidatesChanged) {
					actionInfo_.lastMatchedCharaCandidates.Clear();
					actionInfo_.lastMatchedCharaCandidates.AddRange(actionInfo_.matchedCharaCandidates);
				}
			}
		}

		// skillWindow
		private void CreateSkillWindow()
		{
			// Destroying first means a repeated Create releases the previous window through
			// PreDestroy before replacing it. The menu, log, eyecatch, result and item Create
			// methods do the same.
			DestroySkillWindow();
			skillWin_ = new BattleSkillWindow();
			solritor.Debug.Assert(skillWin_ != null);
		}

		private void DestroySkillWindow()
		{
			if (skillWin_ != null) {
				skillWin_.PreDestroy();
				skillWin_ = null;
			}
		}
	
		private void SetupSkillWindowDisp()
		{
			if (skillWin_ != null) {
				// The window is visible only in battle view while a skill is being chosen.
				// Operating it also needs isOperate_, no operation ban and no dialog selection in
				// progress.
				skillWin_.SetDisp(isDisp_ && IsBattleViewing() && IsSkillSelecting());
				skillWin_.SetOperate(isOperate_ && !isForbidOperate_ && IsSkillSelecting() && !IsDialogSelecting());
				skillWin_.Update();
			}
		}

		private bool IsSkillWindowOperating()
		{
			// A missing window reports as not operating.
			return skillWin_ != null ? skillWin_.IsOperating() : false;
		}

		// menu
		private void CreateMenu()
		{
			DestroyMenu();
			menu_ = new BattleMenu();
			solritor.Debug.Assert(menu_ != null);
		}

		private void DestroyMenu()
		{
			if (menu_ != null) {
				menu_.PreDestroy();
				menu_ = null;
			}
		}

		private void SetupMenuDisp()
		{
			if (menu_ != null) {
				if (skillWin_ != null) {
					// The menu's button target size follows the skill window's item button size
					// whenever the skill window exists.
					menu_.SetButtonTargetSize(skillWin_.GetSkillItemButtonDispSize());
				}

				// The cast requires the current sequence to be a TownSeqObj. The turn readout is
				// placed at the position and size the navi bar gives for its BATTLE_TURN button.
				TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
				HomeNaviBar navi = townSeqObj.GetHomeScene().GetHomeNaviBar();
				Vector3 turnDispPos = navi.GetMessageSuitableDispPos(HomeNaviBar.BTN_ID.BATTLE_TURN);
				Vector2 turnDispSize = navi.GetMessageSuitableDispSize(HomeNaviBar.BTN_ID.BATTLE_TURN);
				menu_.SetTurnDispPos(turnDispPos);
				menu_.SetTurnDispSize(turnDispSize);

				// SKIP and AI buttons show only in the Select phase at phase step 1. AUTO_AI also
				// needs the BattleAutoAI debug flag.
				bool isBtnDisp = GetPhase() == BattleMng.Phase.Select && GetPhaseStep() == 1;
				menu_.SetDisp(isDisp_ && IsMenuViewing());
				menu_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogSelecting());
				menu_.SetButtonDisp(BattleMenu.BTN_ID.SKIP, isBtnDisp);
				menu_.SetButtonDisp(BattleMenu.BTN_ID.AI, isBtnDisp);
				menu_.SetButtonDisp(BattleMenu.BTN_ID.AUTO_AI, isBtnDisp && DebugConfigService.GetConfig().BattleAutoAI);
				menu_.SetTurnNum(BattleMng.GetInstance().GetTurn());
				menu_.Update();
			}
		}

		private bool IsMenuOperating()
		{
			return menu_ != null ? menu_.IsOperating() : false;
		}

		// log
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

		private void SetupLogDisp()
		{
			if (log_ != null) {
				// The log follows isDisp_ and isOperate_ alone, with no state or dialog checks,
				// unlike the other parts.
				log_.SetDisp(isDisp_);
				log_.SetOperate(isOperate_);
				log_.Update();
			}
		}

		private bool IsLogOperating()
		{
			return log_ != null ? log_.IsOperating() : false;
		}

		// effect へのインスタンスを作成しておく。
		private void CreateEffect()
		{
			// all
			EffectManager.CreateEffects(EffectID.effect_FireSingle, 1);
			// Pre-creates effect instances before battle: one each in this group, four each in the
			// parallel group and eight each in the multi group.
			EffectManager.CreateEffects(EffectID.effect_FireAll, 1);
			EffectManager.CreateEffects(EffectID.effect_IceSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_IceAll, 1);
			EffectManager.CreateEffects(EffectID.effect_ThunderSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_ThunderAll, 1);
			EffectManager.CreateEffects(EffectID.effect_PoisonSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_PoisonAll, 1);
			EffectManager.CreateEffects(EffectID.effect_MindSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_MindAll, 1);
			EffectManager.CreateEffects(EffectID.effect_CurseAll, 1);

			// parallel
			int paralNum = Mathf.Max(4, 4);
			// Mathf.Max(4, 4) evaluates to 4.
			EffectManager.CreateEffects(EffectID.effect_SlashAttack, paralNum);
			EffectManager.CreateEffects(EffectID.effect_CrushAttack, paralNum);
			EffectManager.CreateEffects(EffectID.effect_HealSingle, paralNum);
			EffectManager.CreateEffects(EffectID.effect_CureStatusSingle, paralNum);
			EffectManager.CreateEffects(EffectID.effect_Collect, paralNum);
			EffectManager.CreateEffects(EffectID.effect_Mug, paralNum);

			// multi
			int multiNum = 8;
			EffectManager.CreateEffects(EffectID.effect_CurseSingle, multiNum);
			EffectManager.CreateEffects(EffectID.effect_BuffSingle, multiNum);
		}

		private void DestroyEffect()
		{
			EffectManager.DestroyEffectsWithoutInit();
		}

		// eyecatch
		private void CreateEyecatch()
		{
			DestroyEyecatch();
			// The debug config picks the background type. The Dungeon value defers to the type
			// registered for dungeonID_, so dungeonID_ must be set before this runs.
			BattleBgType bgType = DebugConfigService.GetConfig().BattleBgType;
			if (bgType == BattleBgType.Dungeon) {
				bgType = BattleDataHelper.SearchBattleBgInfoByDungeonID(dungeonID_).bgType;
			}
			eyecatch_ = new BattleEyecatch(BattleEyecatch.Mode.Battle, bgType);
			solritor.Debug.Assert(eyecatch_ != null);
		}

		private void DestroyEyecatch()
		{
			if (eyecatch_ != null) {
				eyecatch_.PreDestroy();
				eyecatch_ = null;
			}
		}
	
		private void SetupEyecatchDisp()
		{
			if (eyecatch_ != null) {
				// The eyecatch is visible only in the three eyecatch states.
				eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing());
				eyecatch_.Update();
			}
		}

		// bonus actor
		private void CreateBonusActor()
		{
			DestroyBonusActor();
			bonusActor_ = new BonusActor();
			solritor.Debug.Assert(bonusActor_ != null);

			// The status display is created right after construction. Teardown in
			// DestroyBonusActor goes through DestroyDisp rather than PreDestroy.
			bonusActor_.GetStatusDisplay().CreateDisp(0, null);
		}

		private void DestroyBonusActor()
		{
			if (bonusActor_ != null) {
				bonusActor_.GetStatusDisplay().DestroyDisp();
				bonusActor_ = null;
			}
		}
	
		private void SetupBonusActorDisp()
		{
			if (bonusActor_ != null) {
				// The bonus display is drawn during the eyecatch states only, and is placed
				// relative to the eyecatch peephole.
				bool isDraw = isDisp_ && IsEyecatchViewing();
				bonusActor_.GetStatusDisplay().SetDisp(isDraw);
				if (isDraw) {
					Vector3 peepholePos = Vector3.zero;
					Vector2 peepholeSize = Vector2.zero;
					// Without an eyecatch, the peephole position and size are taken as zero.
					if (eyecatch_ != null) {
						peepholePos = eyecatch_.GetPeepholePos();
						peepholeSize = eyecatch_.GetPeepholeSize();
					}
					Vector2 resolution = GameConst.GetResolution();
					float resRatio = GameConst.GetResolutionRatio();
					float dpiRatio = GameConst.GetDpiRatio();
					// x is the peephole x plus half the resolution width (divided by resRatio)
					// times bonusPosOfsRatio_, and y is the peephole y plus half its height. For
					// example, width 1920, resRatio 2 and offset 0.5 shift x by 240.
					bonusActor_.GetStatusDisplay().SetDispPos(new Vector3(peepholePos.x + resolution.x / resRatio * 0.5f * bonusPosOfsRatio_, peepholePos.y + peepholeSize.y * 0.5f, BONUS_POS_Z));
					// The size is 128 scaled by dpiRatio / resRatio, so resRatio 2 and dpiRatio 1
					// give 64 x 64.
					bonusActor_.GetStatusDisplay().SetDispSize(new Vector2(128.0f / resRatio * dpiRatio, 128.0f / resRatio * dpiRatio));
					// The icon scale is (2 + 2 * bonusScaleOfsRatio_) / resRatio * dpiRatio; an
					// offset of 0 with resRatio 2 and dpiRatio 1 gives 1.
					bonusActor_.GetStatusDisplay().SetIconScale((2.0f + 2.0f * bonusScaleOfsRatio_) / resRatio * dpiRatio);
				}
				// Update runs whether or not the display is drawn.
				bonusActor_.GetStatusDisplay().Update(bonusActor_);
			}
		}
		
		// result
		private void CreateResultDisplay()
		{
			DestroyResultDisplay();
			resultDisp_ = new BattleResultDisplay();
			solritor.Debug.Assert(resultDisp_ != null);
		}

		private void DestroyResultDisplay()
		{
			if (resultDisp_ != null) {
				resultDisp_.PreDestroy();
				resultDisp_ = null;
			}
		}

		private void SetupResultDisplayDisp()
		{
			// If the display has a GameObject, it is deactivated and the method returns while the
			// result is not viewed. So the calls below run only when the result is shown, or when
			// no GameObject exists.
			if (resultDisp_ != null && resultDisp_.GetGameObject() != null) {
				if (!isDisp_ || !IsResultViewing()) {
					resultDisp_.GetGameObject().SetActive(false);
					return;
				} else {
					resultDisp_.GetGameObject().SetActive(true);
				}
			}

			if (resultDisp_ != null) {
				resultDisp_.SetDisp(isDisp_ && IsResultViewing());
				// Operation is blocked while the item detail view is open.
				resultDisp_.SetOperate(isOperate_ && IsResultViewing() && !IsItemDisplayUse());
				resultDisp_.Update();
				// The decided icon is reset at once, so each press is handled once. An empty item
				// ID does nothing further.
				if (resultDisp_.IsIconButtonDecide()) {
					resultDisp_.ResetIconButtonDecide();
					if (!string.IsNullOrEmpty(resultDisp_.GetResultItemID())) {
						// 装備詳細閲覧時の効果音を鳴らす
						SoundManager.Play("KET01", null, 0.0f);
						// Setting this flag opens the item display and, through IsItemDisplayUse,
						// blocks result operation from the next pass.
						isItemDisplayUse_ = true;
						var itemID = resultDisp_.GetResultItemID();
						var result = new EquipmentData(itemID, string.Empty);
						// A valid equipment ID gets its item data from DataLoader, and any other
						// ID fills its fields through CompleteProperty. The result is stored in
						// selectEquip_ for the item display.
						if (EquipmentData.IsValidID(itemID)) {
							var itemData = DataLoader.GetData<EquipmentItemData>(itemID);
							result.EquipmentItemData = itemData;
						} else {
							result.CompleteProperty();
						}
						selectEquip_ = result;
                    }
				}
			}
		}

		private void CreateItemDisplay()
		{
			DestroyItemDisplay();
			itemDisp_ = new TimelineItemDisplay();
			solritor.Debug.Assert(itemDisp_ != null);
			itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
		}

		private void DestroyItemDisplay()
		{
			if (itemDisp_ != null) {
				itemDisp_.PreDestroy();
				itemDisp_ = null;
			}
		}

		private void SetupItemDisplayDisp()
		{
			// Uses the same early-return pattern as the result display, keyed on
			// isItemDisplayUse_.
			if (itemDisp_ != null && itemDisp_.GetGameObject() != null) {
				if (!isDisp_ || !IsItemDisplayUse()) {
					itemDisp_.GetGameObject().SetActive(false);
					return;
				} else {
					itemDisp_.GetGameObject().SetActive(true);
				}
			}

			if (itemDisp_ != null) {
				itemDisp_.SetDisp(isDisp_ && IsItemDisplayUse());
				itemDisp_.SetOperate(isOperate_ && IsItemDisplayUse());
				// selectEquip_ is passed every frame, so the display shows whatever
				// SetupResultDisplayDisp last chose.
				itemDisp_.SetEquipmentData(selectEquip_);
				itemDisp_.Update();
				QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
			}
		}

		private bool IsItemDisplayUse()
		{
			return isItemDisplayUse_;
		}
	
		// is
		private bool IsEyecatchViewing()
		{
			// IsEyecatchViewing and IsBattleViewing are exact opposites over the three eyecatch
			// states. Every other state, None included, counts as battle viewing.
			switch (state_) {
				case State.EyecatchEnter:
				case State.EyecatchMain:
				case State.EyecatchLeave:
					return true;
				default:
					return false;
			}
		}

		private bool IsBattleViewing()
		{
			switch (state_) {
				case State.EyecatchEnter:
				case State.EyecatchMain:
				case State.EyecatchLeave:
					return false;
				default:
					return true;
			}
		}

		private bool IsMenuViewing()
		{
			// The menu is viewed only in the Main state.
			return state_ == State.Main;
		}

		private bool IsResultViewing()
		{
			return isResultViewing_;
		}

		// dialog
		private void CreateDialogWindow()
		{
			DestroyDialogWindow();
			// The dialog is a Message dialog with empty text. It is created and destroyed through
			// the same manager instance.
			dlgWin_ =  DialogWindowMng.GetInstance().CreateDialogWindow(DialogID.Message, string.Empty);
			solritor.Debug.Assert(dlgWin_ != null);
		}

		private void DestroyDialogWindow()
		{
			if (dlgWin_ != null) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}

		private void SetupDialogWindowDisp()
		{
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_);
				// The operation ban isForbidOperate_ applies to the dialog only in Main. In any
				// other state, isOperate_ alone decides.
				if (state_ != State.Main) {
					dlgWin_.SetOperate(isOperate_);
				} else {
					dlgWin_.SetOperate(isOperate_ && !isForbidOperate_);
				}
			}
		}

		private bool IsDialogWindowOperating()
		{
			return dlgWin_ != null ? dlgWin_.IsOperating() : false;
		}

		// bg
		private ScrollBg GetScrollBg()
		{
			// Returns null when there is no bg.
			return bg_ != null ? bg_.GetScrollBg() : null;
		}

		private Vector2 GetLimitSize()
		{
			// Returns zero when there is no scroll bg. Otherwise the longer screen axis takes the
			// bg size on that axis and the other axis follows the screen aspect; e.g. resolution
			// 1920x1080 with bg width 2048 gives 2048 x 1152.
			Vector2 restrictSize = Vector2.zero;
			ScrollBg scrollBg = GetScrollBg();
			if (scrollBg != null) {
				Vector2 resolution = GameConst.GetResolution();
				Vector2 bgSize = scrollBg.GetBgSize();
				if (resolution.x > resolution.y) {
					restrictSize.x = bgSize.x;
					restrictSize.y = restrictSize.x * (resolution.y / resolution.x);
				} else {
					restrictSize.y = bgSize.y;
					restrictSize.x = restrictSize.y * (resolution.x / resolution.y);
				}
			}
			return restrictSize;
		}
		
		public bool IsBusy()
		{
			// Busy means any state other than None. End, EndForAutoBattle, and ProcNet's
			// missing-dungeon path return the scene to None.
			return state_ != State.None;
		}

		// 更新処理開始
		public void Start()
		{
			// Start only sets the state; work begins the next time a ProcState variant runs.
			ChangeState(State.Start);
		}

		// 更新処理終了
		public void End()
		{
			// Runs the unload, data unload and end handlers directly instead of waiting for their
			// states, then goes idle.
			ProcUnload();
			ProcUnloadData();
			ProcEnd();
			ChangeState(State.None);
		}

		// 自動戦闘中に中断した時の処理
		public void EndForAutoBattle()
		{
			// This is the auto-battle counterpart of End, calling the ForAutoBattle handlers.
			ProcUnloadForAutoBattle();
			ProcUnloadDataForAutoBattle();
			ProcEndForAutoBattle();
			ChangeState(State.None);
		}

		// ダンジョンID指定用クリア関数
		public void ClearDungeon()
		{
			// Resets to a fixed default dungeon ID.
			SetDungeonID("dungeon_Nappar_SeasideGrotto");
		}

		// ダンジョンID設定用関数
		public void SetDungeonID(string dungeonID)
		{
			dungeonID_ = dungeonID;
		}

		// 町ID指定用クリア関数
		public void ClearTown()
		{
			// Resets to a fixed default town with no destination.
			SetTownID("town_Nappar");
		}

		// 町ID設定用関数
		public void SetTownID(string townID)
		{
			// A single town means a null destination, so GetReturnTownID falls back to this source
			// town.
			SetTravelTownID(townID, null);
		}

		// 町IDペア設定用関数
		public void SetTravelTownID(string srcTownID, string dstTownID)
		{
			srcTownID_ = srcTownID;
			dstTownID_ = dstTownID;
		}

		// 帰る町のID取得用関数
		public string GetReturnTownID()
		{
			string townID = string.Empty;
			// The destination town is returned only when travelling, when the battle was won, and
			// when a destination is set. Otherwise the source town is returned, or an empty string
			// if neither is set.
			if (IsTravel() && GetBattleResult() == BattleResult.Win && !string.IsNullOrEmpty(dstTownID_)) {
				townID = dstTownID_;
			} else if (!string.IsNullOrEmpty(srcTownID_)) {
				townID = srcTownID_;
			}
			return townID;
		}
	
		// 戦闘結果設定用のクリア関数
		public void ClearResult()
		{
			// ProcStart and ProcStartForAutoBattle call this after InitLogic, so each run begins
			// with no result flags and no selected equipment.
			isResultViewing_ = false;
			isDeferNet_ = false;
			isContinue_ = false;
			isGiveUp_ = false;
			isExceedTurnLimit_ = false;
			isItemDisplayUse_ = false;
			selectEquip_ = null;
		}

		// state を変更する。
		private void ChangeState(State state)
		{
			// Entering a state resets the step and all three sub-steps with their counters, so
			// every handler begins at step 0.
			state_ = state;
			step_ = 0;
			stepCount_ = 0.0f;
			priStep_ = 0;
			priStepCount_ = 0.0f;
			secStep_ = 0;
			secStepCount_ = 0.0f;
			terStep_ = 0;
			terStepCount_ = 0.0f;
		}

		// state の step を変更する。
		private void ChangeStep(int step)
		{
			// Only this level and its counter are reset; the sub-steps keep their values.
			step_ = step;
			stepCount_ = 0.0f;
		}

		// state の priStep を変更する。
		private void ChangePrimaryStep(int step)
		{
			priStep_ = step;
			priStepCount_ = 0.0f;
		}

		// state の 第2 Step を変更する。
		private void ChangeSecondaryStep(int step)
		{
			secStep_ = step;
			secStepCount_ = 0.0f;
		}

		// state の 第3 Step を変更する。
		private void ChangeTertiaryStep(int step)
		{
			terStep_ = step;
			terStepCount_ = 0.0f;
		}

		// state 処理
		private void ProcState()
		{
			// States with no case here, such as None, run no handler, but the counters below still
			// advance.
			switch (state_) {
				case State.Start:
					ProcStart();
					break;
				case State.Net:
					ProcNet();
					break;
				case State.RecordCheck:
					ProcRecordCheck();
					break;
				case State.Bonus:
					ProcBonus();
					break;
				case State.LoadData:
					ProcLoadData();
					break;
				case State.Load:
					ProcLoad();
					break;
				case State.FinishCheck:
					ProcFinishCheck();
					break;
				case State.EyecatchEnter:
					ProcEyecatchEnter();
					break;
				case State.EyecatchMain:
					ProcEyecatchMain();
					break;
				case State.EyecatchLeave:
					ProcEyecatchLeave();
					break;
				case State.Enter:
					ProcEnter();
					break;
				case State.Main:
					ProcMain();
					break;
				case State.Abort:
					ProcAbort();
					break;
				case State.Leave:
					ProcLeave();
					break;
				case State.Result:
					ProcResult();
					break;
				case State.ArenaBattleResult:
					ProcArenaBattleResult();
					break;
				case State.ArenaFinalResult:
					ProcArenaFinalResult();
					break;
				case State.PartyLeaveCheck:
					ProcPartyLeaveCheck();
					break;
				case State.InventoryCheck:
					ProcInventoryCheck();
					break;
				case State.Unload:
					ProcUnload();
					break;
				case State.UnloadData:
					ProcUnloadData();
					break;
				case State.End:
					ProcEnd();
					break;
			}
			// count(フレーム経過時間を60倍してフレーム数に換算する。)
			float time = 60.0f * Time.deltaTime;
			// Counters are in 60 Hz frames: at 30 fps deltaTime is about 0.0333, adding 2 per
			// frame. They advance after the handler, so a state entered this frame already holds
			// one frame's worth.
			stepCount_ += time;
			priStepCount_ += time;
			secStepCount_ += time;
			terStepCount_ += time;
		}
	
		// state 処理
		private void ProcStateForAutoBattle()
		{
			// Only the listed states are handled, so the eyecatch, result and arena states do
			// nothing here. After the handler, only stepCount_ advances, by one per call, and the
			// sub-step counters are left untouched.
			switch (state_) {
				case State.Start:
					ProcStartForAutoBattle();
					break;
				case State.Net:
					ProcNet();
					break;
				case State.RecordCheck:
					ProcRecordCheck();
					break;
				case State.Bonus:
					ProcBonus();
					break;
				case State.LoadData:
					ProcLoadDataForAutoBattle();
					break;
				case State.Load:
					ProcLoadForAutoBattle();
					break;
				case State.Main:
					ProcMainForAutoBattle();
					break;
				case State.Unload:
					ProcUnloadForAutoBattle();
					break;
				case State.UnloadData:
					ProcUnloadDataForAutoBattle();
					break;
				case State.End:
					ProcEndForAutoBattle();
					break;
			}
			// count(1回の処理を1として数える。)
			stepCount_++;
		}

		// 開始処理
		private void ProcStart()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);

			objectWorld_ = WorldController.GetGameObject();
			
			// ダイアログの初期化
			CreateDialogWindow();

			// ロジックの初期化
			InitLogic();
			ClearResult();

			FadeMng.GetInstance().SetFadeRatio(-1.0f);
			// Both start handlers reach Net after InitLogic and ClearResult. The auto-battle one
			// also turns on auto battle and log skip, and creates no dialog window or world object
			// reference.
			ChangeState(State.Net);
		}
	
		// 開始処理
		private void ProcStartForAutoBattle()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
	
			// ロジックの初期化
			InitLogic();
			SetAutoBattle(true);
			SetLogSkip(true);
			ClearResult();

			ChangeState(State.Net);
		}
	
		// Setup時通信処理
		private void ProcNet()
		{
			// Without a valid player ID, a debug party is set up and the record and bonus checks
			// are skipped.
			if (!GameSave.IsPlayerIDValid()) {
				SetupDebugPartyPlayer();
				ChangeState(State.LoadData);
				return;
			}
			// A normal dungeon proceeds once it is loaded. A battle league needs both the dungeon
			// and the league data loaded.
			if (!DungeonMng.GetInstance().IsBattleLeague()) {
				if (DungeonMng.GetInstance().IsDungeonLoaded) {
					ChangeState(State.RecordCheck);
					return;
				}
			} else {
				if (DungeonMng.GetInstance().IsDungeonLoaded && DungeonMng.GetInstance().IsBattleLeagueLoaded()) {
					ChangeState(State.RecordCheck);
					return;
				}
			}
			// An unloaded normal dungeon ends the scene with an error. An unloaded battle league
			// stays in Net and is checked again on the next call.
			if (!DungeonMng.GetInstance().IsBattleLeague()) {
				solritor.Debug.Error("BattleScene: dungeon not found");
				ChangeState(State.None);
			}
		}
	
		// Record整合性チェック処理
		private void ProcRecordCheck()
		{
			switch (step_) {
				case 0:
					// A finished dungeon skips the record comparison.
					if (DungeonMng.GetInstance().IsFinish()) {
						ChangeState(State.Bonus);
					} else {
						int battleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
						int turnIndex = DungeonMng.GetInstance().GetCurrentTurnIndex();
						int battleNum;
						int turnNum;
						DungeonMng.GetInstance().LocalRecorder.EstimateCurrentBattleAndTurnIndex(out battleNum, out turnNum);
						// The indices are 0-based and the recorder counts from 1, so battle index
						// 2 and turn index 0 must match battleNum 3 and turnNum 1.
						if (battleNum == 1 + battleIndex && turnNum == 1 + turnIndex) {
							ChangeState(State.Bonus);
						} else {
							solritor.Debug.Warning("BattleScene: Battle=" + (1 + battleIndex) + ", Turn=" + (1 + turnIndex) + " expected but Battle=" + battleNum + ", Turn=" + turnNum + " recorded");
							// On a mismatch, step 1 (on the next call) reinitialises dungeon
							// progress and clears the quantity and acquisition records before
							// moving to Bonus.
							ChangeStep(1);
						}
					}
					break;
				case 1:
					DungeonMng.GetInstance().ReinitializeProgress();
					BattleQuantityData.ClearQuantityRecordAll();
					BattleAcquisitionData.ClearAcquisitionAll();
					PlayerDataHelper.SetupInitialDungeonProgress();
					ChangeState(State.Bonus);
					break;
			}
		}

		private void ProcBonus()
		{
			// The bonus lists are cleared on every pass and refilled only in an arena whose bonus
			// is not yet done.
			bonusEffects_.Clear();
			bonusEffectCandidates_.Clear();
			isBonusRoulette_ = false;
			if (IsArena() && !DungeonMng.GetInstance().IsBonusDone()) {
				if (BattleUty.GetBattleLeagueRegulation().useBonus_) {
					int index = DungeonMng.GetInstance().GetCurrentBattleIndex();
					// Settings are picked by current battle index; an out-of-range index leaves
					// both lists empty.
					if (index >= 0 && index < BattleUty.GetBattleLeagueRegulation().bonuses_.Count) {
						BattleUty.BonusSettings settings = BattleUty.GetBattleLeagueRegulation().bonuses_[index];
						IList<EffectInfo> bonusEffects = settings.GetBonusEffect();
						IList<EffectInfo> bonusEffectCandidates = settings.GetBonusEffectCandidate();
						// Only results that are List<EffectInfo> are copied; null or another IList
						// implementation adds nothing.
						if (bonusEffects is List<EffectInfo>) {
							foreach (var bonus in bonusEffects) {
								bonusEffects_.Add(bonus);
							}
						}
						if (bonusEffectCandidates is List<EffectInfo>) {
							foreach (var candidate in bonusEffectCandidates) {
								bonusEffectCandidates_.Add(candidate);
							}
						}
						// isBonusRoulette_ is true only for the Random selection mode.
						isBonusRoulette_ = settings.bonusSelect_ == BattleUty.BonusSelect.Random;
					}
				}
				// The done flag is set even when the regulation uses no bonus, so this branch runs
				// once until the flag is cleared.
				DungeonMng.GetInstance().SetBonusDone(true);
			}
			ChangeState(State.LoadData);
		}

		// LoadData時データ処理
		private void ProcLoadData()
		{
			switch (step_) {
				case 0:
					// Step 1 is set before the asynchronous load, so later calls only wait; the
					// state changes from the innermost callback.
					ChangeStep(1);
					loadDungeonID_ = BattleDataHelper.SearchBattleBgInfoByDungeonID(dungeonID_).bgName;
					DataLoader.LoadAssetBundleIntoMemory(loadDungeonID_, () => {
						// After the background bundle loads, enemy IDs are gathered from the
						// current battle's opponents, skipping non-enemies, empty IDs and
						// duplicates. Their bundles are then loaded as one batch.
						loadEnemyIDs_.Clear();
						DungeonBattleData currentBattle = DungeonMng.GetInstance().GetCurrentBattleData();
						int num = currentBattle.GetOpponentNum();
						for (int i = 0; i < num; i++) {
							if (currentBattle.Opponents[i].IsEnemy()) {
								string enemyID = currentBattle.Opponents[i].Enemy.EnemyID;
								if (!string.IsNullOrEmpty(enemyID)) {
									if (!loadEnemyIDs_.Contains(enemyID)) {
										loadEnemyIDs_.Add(enemyID);
									}
								}
							}
						}
						DataLoader.LoadAssetBundlesIntoMemory(loadEnemyIDs_, () => {
							ChangeState(State.Load);
						});
					});
					break;
				case 1:
					// DataLoader.LoadAssetBundlesIntoMemory/LoadAssetBundleIntoMemory待ち
					break;
			}
		}
	
		// LoadData時データ処理
		private void ProcLoadDataForAutoBattle()
		{
			// Auto battle loads no asset bundles.
			ChangeState(State.Load);
		}
	
		// Load時データ処理
		private void ProcLoad()
		{
			// 生成
			BattleMng.Create();
			// The turn counter is restored from dungeon progress only when a dungeon is loaded.
			if (DungeonMng.GetInstance().IsDungeonLoaded) {
				BattleMng.GetInstance().SetTurn(DungeonMng.GetInstance().GetCurrentTurnIndex());
			}
			CreateBg();
			CreateSkillWindow();
			CreateParty();
			CreateEnemy();
			// Restoring progress and applying bonuses come after party and enemy creation and
			// before their animations are initialised.
			if (DungeonMng.GetInstance().IsDungeonLoaded) {
				RestoreStatusFromDungeonProgress();
				RestoreQuantityFromDungeonProgress();
				RestoreAcquisitionFromDungeonProgress();
				ApplyBonusEffectOnAll();
			}
			EventManager.StartBattleScene(this);
			InitPartyAnim();
			InitEnemyAnim();
			if (IsArena()) {
				// The orb stocker exists only in arena battles.
				CreateOrbStocker();
			}
			CreateTargetMarker();
			CreateMenu();
			CreateLog();
			CreateEffect();
			CreateEyecatch();
			CreateBonusActor();
			CreateResultDisplay();
			CreateItemDisplay();

			ChangeState(State.FinishCheck);
		}
	
		// Load時データ処理
		private void ProcLoadForAutoBattle()
		{
			// 生成
			BattleMng.Create();
			if (DungeonMng.GetInstance().IsDungeonLoaded) {
				BattleMng.GetInstance().SetTurn(DungeonMng.GetInstance().GetCurrentTurnIndex());
			}
			CreateParty();
			CreateEnemy();
			if (DungeonMng.GetInstance().IsDungeonLoaded) {
				RestoreStatusFromDungeonProgress();
				RestoreQuantityFromDungeonProgress();
				RestoreAcquisitionFromDungeonProgress();
				ApplyBonusEffectOnAll();
			}
			
			ChangeState(State.Main);
		}
	
		// 終了判定処理
		private void ProcFinishCheck()
		{
			switch (step_) {
				case 0:
					if (DungeonMng.GetInstance().IsFinish()) {
						// A win is typed as Flee when any ally has fled, otherwise as Normal.
						SetBattleResult(DungeonMng.GetInstance().IsWin() ? BattleResult.Win : BattleResult.Lose);
						if (GetBattleResult() == BattleResult.Win) {
							SetBattleWinType(GetAllyFleeNum() > 0 ? BattleWinType.Flee : BattleWinType.Normal);
						}
						if (IsArena()) {
							ChangeState(State.ArenaFinalResult);
						} else {
							if (GetBattleResult() == BattleResult.Lose) {
								// On a loss, isExceedTurnLimit_ is true unless all allies are down
								// with none fled; e.g. 0 alive and 0 fled gives false, while 1
								// alive gives true.
								isExceedTurnLimit_ = !(GetAllyAliveNum() == 0 && GetAllyFleeNum() == 0);
							}
							// The result's network step waits until the screen has read the values before the run.
							isDeferNet_ = true;
							ChangeState(State.Result);
						}
					} else if (IsRestorableReservedActionFromDungeonProgress()) {
						// A reserved action saved in dungeon progress is replayed in step 1 before
						// the normal start in step 10.
						ChangeStep(1);
					} else {
						ChangeStep(10);
					}
					break;
				case 1:
					// Replays the rest of the current turn in one call: ProcLogic loops in auto,
					// log-skip mode until the battle ends or the turn index moves on. Manual mode
					// is then restored, and step 0 checks for a finish again.
					int turn = DungeonMng.GetInstance().GetCurrentTurnIndex();
					SetAutoBattle(true);
					SetLogSkip(true);
					while (!IsBattleEnd() && DungeonMng.GetInstance().GetCurrentTurnIndex() == turn) {
						ProcLogic();
					}
					if (!IsBattleEnd()) {
						solritor.Debug.Assert(GetPhase() == BattleMng.Phase.Start);
					}
					SetAutoBattle(false);
					SetLogSkip(false);
					InitPartyAnim();
					InitEnemyAnim();
					// これで再開する。
					ChangeStep(0);
					break;
				case 10:
					// For a boss battle PlayBGM(false) is called first; PlayBGM(true) is then
					// called for every battle.
					if (DungeonMng.GetInstance() != null && DungeonMng.GetInstance().IsCurrentBattleBossBattle()) {
						TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
						townSeqObj.PlayBGM(false);
					}
					{
						TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
						townSeqObj.PlayBGM(true);
					}
					EventManager.StartBattleEvent();
					ChangeState(State.EyecatchEnter);
					break;
			}
		}
	
		// エンカウント前処理
		private void ProcEyecatchEnter()
		{
			switch (step_) {
				case 0:
					// デバッグ情報のフロア情報とゲーム内時刻の表示
					System.DateTime now = DateTimeManager.GetNowDateTime().ToLocalTime();
					System.DateTime start = DungeonMng.GetInstance().GetStartDateTime().ToLocalTime();
					int currentFloor = DungeonMng.GetInstance().GetCurrentFloor();
					int targetFloor = DungeonMng.GetInstance().GetTargetFloor();
					int currentBattle = DungeonMng.GetInstance().GetCurrentBattleIndexInFloor();
					int battleNum = DungeonMng.GetInstance().GetBattleNumInCurrentFloor();
					// battleNum is clamped to at least 1, so the division below never divides by
					// zero.
					if (battleNum < 1) {
						battleNum = 1;
					}
					float floorTime = DungeonMng.GetInstance().GetFloorTime();
					// Estimated time is floorTime times the floors already passed plus this
					// floor's fraction, counting the current battle. TimeSpan reads it as minutes,
					// with the fraction as seconds; e.g. floorTime 10, floor 2 and battle index 0
					// of 4 give 12.5, which is 12 min 30 s.
					float estimateTime = floorTime * ((currentFloor - 1) + (float)(currentBattle + 1) / (float)battleNum);
					System.TimeSpan floorTimeSpan = new System.TimeSpan(0, (int)estimateTime, (int)((estimateTime - (int)estimateTime) * 60.0f));
					System.DateTime end = start.Add(floorTimeSpan);
					solritor.Debug.Print("フロア" + currentFloor + "/" + targetFloor + " バトル" + (1 + currentBattle) + "/" + battleNum + " 終了予定:" + TimelineDataHelper.GetDateTimeNetString(end) +" 現在:" + TimelineDataHelper.GetDateTimeNetString(now) + " <color=yellow>マニュアルバトル</color>");
					// 読み込み完了後にフェードさせる
					if (eyecatch_.IsModelLoaded()) {
						// The fade starts only after the eyecatch model has loaded; until then
						// step 0 repeats on each call. This requires eyecatch_ to exist.
						FadeMng.GetInstance().StartFade(0.0f, 16);
						ChangeStep(1);
					}
					// EEAF
					if (step_ == 1 && IsTrainingPeriod()) {
						if (currentFloor == 1 && currentBattle == 1) {
							eeafPlugin.CPA(GameConst.EEAFId, "1", GameSave.PlayerID ?? string.Empty, string.Empty);
						}
					}
					break;
				case 1:
					// フェードイン待ち
					if (!FadeMng.GetInstance().IsFading()) {
						ChangeState(State.EyecatchMain);
					}
					break;
			}
		}
	}
}
