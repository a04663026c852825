/*
 * Runs the battle's start and action-select phases as step machines that advance one step per
 * call. Each Proc method switches on phaseStep_; ChangePhaseStep moves between steps, and
 * ChangePhase also sets the BattleMng phase and sends the machine back to step 0. The start phase
 * records the battle, clears each actor's action choices, plays the encounter and turn-start logs,
 * then hands over to Select. The select phase takes a restored reservation, AI choices or player
 * taps, asks for a target when a skill matches several characters, fills in confused and enemy
 * actions, then records the turn and enters the Action phase. The marked-target accessors share
 * actionInfo_, which start step 0 clears and select step 2 fills with candidates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    //===========================================================
    //
    // シーン管理クラス
    //
    //===========================================================
    public partial class BattleScene
    {
        //-------------------------------------------------------
        // ターゲット印
        //-------------------------------------------------------
        public bool IsTargetMarking()
        {
            // A target counts as marked only when both indices are non-negative. Party 0 with
            // character -1, for example, is not a marking.
            return ((actionInfo_.markedPartyIndex >= 0) && (actionInfo_.markedCharaIndex >= 0));
        }
        /// <summary>
        /// The setters store the value as given, with no range check. Target selection writes party
        /// 0 or 1 and the tapped character index here.
        /// </summary>
        public void SetMarkedPartyIndex(int partyIndex)
        {
            actionInfo_.markedPartyIndex = partyIndex;
        }
        public int GetMarkedPartyIndex()
        {
            return actionInfo_.markedPartyIndex;
        }
        public void SetMarkedCharacterIndex(int charaIndex)
        {
            actionInfo_.markedCharaIndex = charaIndex;
        }
        public int GetMarkedCharacterIndex()
        {
            return actionInfo_.markedCharaIndex;
        }
        /// <summary>
        /// The last-marked pair is stored apart from the current marked pair, so changing one does
        /// not change the other.
        /// </summary>
        private void SetLastMarkedPartyIndex(int partyIndex)
        {
            actionInfo_.lastMarkedPartyIndex = partyIndex;
        }
        private int GetLastMarkedPartyIndex()
        {
            return actionInfo_.lastMarkedPartyIndex;
        }
        private void SetLastMarkedCharacterIndex(int charaIndex)
        {
            actionInfo_.lastMarkedCharaIndex = charaIndex;
        }
        private int GetLastMarkedCharacterIndex()
        {
            return actionInfo_.lastMarkedCharaIndex;
        }
        private bool IsTargetMarkerValid(int index)
        {
            // An index is valid only inside matchedCharaCandidates. With 3 candidates, indices 0
            // to 2 pass and 3 or -1 fail; with an empty list, no index passes.
            return ((index >= 0) && (index < actionInfo_.matchedCharaCandidates.Count));
        }

        //-------------------------------------------------------
        // フェイズ変更
        //-------------------------------------------------------
        private void ChangePhase(BattleMng.Phase phase)
        {
            // With no BattleMng instance the phase itself is left as it was, but the step below is
            // still reset.
            if (BattleMng.GetInstance() != null)
            {
                BattleMng.GetInstance().SetPhase(phase);
            }
            // Resetting to step 0 makes the next Proc call for the new phase begin at its
            // initialisation case.
            ChangePhaseStep(0);
        }

        //-------------------------------------------------------
        // フェイズ取得
        //-------------------------------------------------------
        private BattleMng.Phase GetPhase()
        {
            return BattleMng.GetInstance().GetPhase();
        }

        //-------------------------------------------------------
        // フェイズステップ変更
        //-------------------------------------------------------
        private void ChangePhaseStep(int phaseStep)
        {
            // Every step change also clears phaseCount_, so a count kept within a step starts
            // again from zero.
            phaseStep_ = phaseStep;
            phaseCount_ = 0.0f;
        }

        //-------------------------------------------------------
        // フェイズステップ取得
        //-------------------------------------------------------
        private int GetPhaseStep()
        {
            return phaseStep_;
        }


        //-------------------------------------------------------
        // スタートフェイズ
        //-------------------------------------------------------
        private void ProcStartPhase()
        {
            // This method is called again and again. Waiting cases leave the step unchanged, and
            // the others move it forward with ChangePhaseStep or ChangePhase.
            int step = GetPhaseStep();
            switch (step)
            {
            //-----------------------
            // 行動選択初期化
            //-----------------------
            case 0:

                // The start is recorded only on turn 0, and only while the recorder's battle index
                // is not past the current battle. With a recorder index of 3 and a current index
                // of 3 it records; with 4 and 3 it does not.
                if ((DungeonMng.GetInstance().GetCurrentTurnIndex() == 0) &&
                    (DungeonMng.GetInstance().Recorder.BattleIndex <= DungeonMng.GetInstance().GetCurrentBattleIndex()))
                {
                    RecordStartBattle();
                }

                // Arena tactics are set up once, on the first turn of an arena battle.
                if ((DungeonMng.GetInstance().GetCurrentTurnIndex() == 0) && (IsArena()))
                {
                    SetupTactics();
                }

                // Only manual battles save progress and turn the current records into received
                // timelines. Auto battles skip both.
                if (!IsAutoBattle())
                {
                    SaveDungeonProgress(false, false, false);

                    TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
                }

                // 行動選択解除
                if (avatarInfoes_ != null)
                {
                    // Both the selection flag and the done flag are reset, so no choice or
                    // completion from the previous turn carries into this one.
                    for (int i = 0; i < avatarNum_; i++)
                    {
                        IBattleActor actor = avatarInfoes_[i].actor;
                        actor.GetActionStatus().ResetActionSelect();
                        actor.GetActionStatus().ResetActionDone();
                    }
                }
                // 行動選択解除
                if (enemyInfoes_ != null)
                {
                    for (int i = 0; i < enemyNum_; i++)
                    {
                        IBattleActor actor = enemyInfoes_[i].actor;
                        actor.GetActionStatus().ResetActionSelect();
                        actor.GetActionStatus().ResetActionDone();
                        // Enemies also push their skill info to the display after the reset.
                        NotifyEnemySkillInfoToDisplay(actor);
                    }
                }

                // Clearing actionInfo_ after the actor resets drops the previous turn's marked
                // target and candidate list.
                actionInfo_.Clear();

                // Auto battle skips the log steps and goes straight to the Select phase at step 0.
                // Manual play goes on to the encounter log.
                if (IsAutoBattle())
                {
                    ChangePhase(BattleMng.Phase.Select);
                }
                else
                {
                    ChangePhaseStep(1);
                }
                break;

            //-----------------------
            // 遭遇ログ
            //-----------------------
            case 1:
                // The encounter log is built only on turn 0. Later turns jump straight to the
                // turn-start log at step 3.
                if (DungeonMng.GetInstance().GetCurrentTurnIndex() == 0)
                {
                    SetupMeetEnemyLog();
                    ChangePhaseStep(2);
                }
                else
                {
                    ChangePhaseStep(3);
                }
                break;

            //-----------------------
            // 遭遇ログ着弾待ち
            //-----------------------
            case 2:
                {
                    // This step waits while a log timeline still exists. A null log_ lets it pass
                    // at once.
                    if ((log_ == null) ||
                        (!log_.IsLogTimelineExist()))
                    {
                        ChangePhaseStep(3);
                    }
                }
                break;

            //-----------------------
            // ターン開始ログ
            //-----------------------
            case 3:
                // Setting up the turn-start log and moving to step 4 happen in the same call, so
                // the log begins before the wait starts.
                SetupStartTurnLog();
                ChangePhaseStep(4);
                break;

            //-----------------------
            // ターン開始ログ着弾待ち
            //-----------------------
            case 4:
                {
                    if ((log_ == null) ||
                        (!log_.IsLogTimelineExist()))
                    {
                        // There is no case 10, so on the next call the default branch runs and
                        // enters the Select phase.
                        ChangePhaseStep(10);
                    }
                }
                break;

            //-----------------------
            // 行動選択フェイズへ
            //-----------------------
            default:
                // Any step without a case of its own ends the start phase here.
                ChangePhase(BattleMng.Phase.Select);
                break;
            }
        }

        //-------------------------------------------------------
        // 行動選択フェイズ
        //-------------------------------------------------------
        private void ProcSelectPhase()
        {
            // Step 0 chooses the route, steps 1 and 3 wait for taps, step 2 decides whether a
            // target is needed, step 4 fills in automatic actions, and step 5 falls to the default
            // branch to end the phase.
            int step = GetPhaseStep();
            switch (step)
            {
            //-----------------------
            // 行動選択初期化
            //-----------------------
            case 0:
                // A reservation saved in dungeon progress is restored and then cleared, so it is
                // used once. Going to step 5 skips input, the confusion rolls and enemy AI, and
                // ends the phase on the next call.
                if (IsRestorableReservedActionFromDungeonProgress())
                {
                    RestoreReservedActionFromDungeonProgress();
                    ClearDungeonProgressReservedAction();
                    ChangePhaseStep(5);
                }
                else if (IsAutoBattle())
                {
                    // Auto battle lets the AI choose ally actions, then goes to step 4 for
                    // confusion and enemy actions.
                    SetupAllyActionByAI(null);

                    ChangePhaseStep(4);
                }
                else
                {
                    // Manual play closes any open dialog before the input step starts.
                    CancelDialog();

                    ChangePhaseStep(1);
                }
                break;
            //-----------------------
            // 行動選択メイン
            //-----------------------
            case 1:
                // While isOperate_ is false, input is ignored and the step stays at 1.
                if (!isOperate_)
                {
                    break;
                }

                // The input checks below are chained. Each one runs only if nothing earlier
                // handled input this call, in this order: ally tap, enemy tap, skill window, skill
                // manual dialog, menu buttons, give-up dialog.
                int wNum, wIndex;
                bool isInputHandled = false;

                ScrollBg scrollBg = GetScrollBg();

                // 自分
                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; i++)
                    {
                        // The button is reset before the action-count check, so a tap on a
                        // character with no actions is used up and ignored. The loop does not stop
                        // at a hit, so if several allies report a tap in one call, the last one
                        // sets the selection.
                        AvatarAtari atari = avatarInfoes_[i].model.GetAtari();
                        if ((atari != null) && (atari.IsButtonDecide()))
                        {
                            atari.ResetButton();

                            if (avatarInfoes_[i].actor.GetActionStatus().GetActionNum() <= 0)
                            {
                                continue;
                            }

                            PlaySound("KET01", false);
                            
                            // スキル選択開始
                            SetSkillSelecting(true);
                            
                            // スキルセットアップ
                            SetSkillSelectingPartyIndex(0);
                            // Party 0 with the ally's index is what steps 2 and 3 later read
                            // through the selecting indices.
                            SetSkillSelectingCharacterIndex(i);
                            skillWin_.SetupSkill(avatarInfoes_[i].actor, false, false);
                            // The head position is turned into window space by taking away the
                            // scroll offset and dividing by the pinch ratio. A head y of 500, a
                            // scroll y of 100 and a ratio of 2 give a tail y of 200.
                            Vector2 pos = (Vector2)(avatarInfoes_[i].model.GetHeadPos());
                            if (scrollBg != null)
                            {
                                pos = (pos - scrollBg.GetScrollPos()) / scrollBg.GetPinchRatio();
                            }
                            skillWin_.SetTailPosY(pos.y);

                            // 決定フラグを立てる
                            isInputHandled = true;

                            // スクロールと同期しない
                            if (scrollBg != null)
                            {
                                // Clearing the scroll and pinch done flags stops the tap from also
                                // being used as a scroll or pinch.
                                scrollBg.SetScrollDone(false);
                                scrollBg.SetPinchDone(false);
                            }
                        }
                    }
                }

                if (isInputHandled)
                {
                }
                else
                {

                    // 敵
                    if (enemyInfoes_ != null)
                    {
                        // An enemy tap opens the same window with party index 1 and two true
                        // flags. Decisions made in that window never set an action, because only
                        // party 0 goes on to SetupAllyActionStatus.
                        for (int i = 0; i < enemyNum_; i++)
                        {
                            AvatarAtari atari = enemyInfoes_[i].model.GetAtari();
                            if ((atari != null) && (atari.IsButtonDecide()))
                            {
                                atari.ResetButton();

                                // As with allies, a tap on an enemy with no actions is used up and
                                // ignored.
                                if (enemyInfoes_[i].actor.GetActionStatus().GetActionNum() <= 0)
                                {
                                    continue;
                                }

                                PlaySound("KET01", false);

                                // スキル選択開始
                                SetSkillSelecting(true);

                                // スキルセットアップ
                                SetSkillSelectingPartyIndex(1);
                                SetSkillSelectingCharacterIndex(i);
                                skillWin_.SetupSkill(enemyInfoes_[i].actor, true, true);
                                Vector2 pos = (Vector2)(enemyInfoes_[i].model.GetHeadPos());
                                if (scrollBg != null)
                                {
                                    pos = (pos - scrollBg.GetScrollPos()) / scrollBg.GetPinchRatio();
                                }
                                skillWin_.SetTailPosY(pos.y);

                                // 決定フラグを立てる
                                isInputHandled = true;

                                // スクロールと同期しない
                                if (scrollBg != null)
                                {
                                    scrollBg.SetScrollDone(false);
                                    scrollBg.SetPinchDone(false);
                                }
                            }
                        }
                    }

                    if (isInputHandled)
                    {
                    }
                    else
                    {

                        // スキル選択中
                        if (IsSkillSelecting())
                        {
                            // 通常スキルボタン検査
                            wNum = skillWin_.GetSkillItemButtonNum();
                            // Each skill button is checked for a decide or a long touch. A decide
                            // closes the window before anything else is checked.
                            for (wIndex = 0; wIndex < wNum; wIndex++)
                            {
                                if (skillWin_.IsSkillItemButtonDecide(wIndex))
                                {
                                    skillWin_.ResetSkillItemAllButton();

                                    // スキル選択終了
                                    SetSkillSelecting(false);

                                    string skillID = skillWin_.GetSkillItemButtonSkillID(wIndex);

                                    // A skill that BattleUty reports as an induction effect plays
                                    // the cancel sound, and no action is set, even though the
                                    // window has already closed.
                                    if (BattleUty.IsInductionEffectSkillID(skillID))
                                    {
                                        PlaySound("CANCEL01", false);
                                    }
                                    else
                                    {
                                        PlaySound("KET02", false);

                                        // 決定フラグを立てる
                                        if (GetSkillSelectingPartyIndex() == 0)
                                        {
                                            // The decidingSkill hook can veto the choice. A null
                                            // hook allows it; a false return leaves the window
                                            // closed, sets no action, and keeps the step at 1.
                                            if (decidingSkill == null || decidingSkill(GetSkillSelectingCharacterIndex(), skillWin_.GetSkillItemButtonSkillID(wIndex)) == true)
                                            {
                                                // The action is set from the button's skill index,
                                                // not its ID. Only this path marks input as handled,
                                                // which leads to step 2.
                                                SetupAllyActionStatus(GetSkillSelectingCharacterIndex(), skillWin_.GetSkillItemButtonSkillIndex(wIndex), null, null, true);
                                                isInputHandled = true;
                                            }
                                        }
                                    }
                                }
                                else if (skillWin_.IsSkillItemButtonLongTouch(wIndex))
                                {
                                    // A long touch closes the window and opens the skill manual
                                    // dialog instead of choosing the skill.
                                    skillWin_.ResetSkillItemAllButton();

                                    // スキル選択終了
                                    SetSkillSelecting(false);

                                    IBattleActor actor = GetActorByIndex(GetSkillSelectingPartyIndex(), GetSkillSelectingCharacterIndex());

                                    string skillID = skillWin_.GetSkillItemButtonSkillID(wIndex);
                                    int restTurn = skillWin_.GetSkillItemButtonRestTurnNum(wIndex);
                                    // The last argument is true when the window belongs to an
                                    // enemy, when the actor lookup returns null, or when BattleUty
                                    // says the skill cannot be selected for that actor.
                                    StartSkillManualDialog(skillID, restTurn, ((GetSkillSelectingPartyIndex() != 0) || (!((actor != null) && (BattleUty.IsSelectableSkillID(skillID, actor))))));
                                    // The index and ID are kept so that pressing Decide in the
                                    // dialog can later set up the same action.
                                    dlgManualSkillIndex_ = skillWin_.GetSkillItemButtonSkillIndex(wIndex);
                                    dlgManualSkillID_ = skillID;
                                    isDlgManual_ = true;
                                }
                            }

                            // 決定?
                            if (isInputHandled)
                            {
                                // A decided skill goes to step 2, which checks whether a target
                                // must be chosen.
                                ChangePhaseStep(2);
                            }

                            // スクロールバーにてスクロール/ピンチが始まったら中止
                            if (scrollBg != null)
                            {
                                // Any touch, scroll or pinch on the background closes the skill
                                // window and stops the later checks for this call. This check
                                // comes after the button loop, so a skill decided in the same call
                                // still moves to step 2.
                                if ((scrollBg.IsTouching()) || (scrollBg.IsScrolling()) || (scrollBg.IsPinching()))
                                {
                                    skillWin_.ResetSkillItemAllButton();

                                    // スキル選択終了
                                    SetSkillSelecting(false);

                                    isInputHandled = true;
                                }
                            }
                        }

                        if (isInputHandled)
                        {
                        }
                        else
                        {

                            // スキル取扱説明
                            if (isDlgManual_)
                            {
                                // スキル取扱説明終了
                                if (dlgWin_.IsDialogEnd())
                                {
                                    // Only a Decide result on a SkillManual dialog for an ally
                                    // sets the action, and it still goes through the decidingSkill
                                    // hook. Any finished dialog clears isDlgManual_.
                                    if ((dlgWin_.GetDialogType() == DialogWindow.DlgType.SkillManual) &&
                                        (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) && 
                                        (GetSkillSelectingPartyIndex() == 0))
                                    {
                                        if (decidingSkill == null || decidingSkill(GetSkillSelectingCharacterIndex(), dlgManualSkillID_) == true)
                                        {
                                            SetupAllyActionStatus(GetSkillSelectingCharacterIndex(), dlgManualSkillIndex_, null, null, true);
                                            isInputHandled = true;
                                        }
                                    }
                                    isDlgManual_ = false;
                                }
                                if (isInputHandled)
                                {
                                    ChangePhaseStep(2);
                                }

                                // スクロールバーにてスクロール/ピンチが始まったら中止
                                if (scrollBg != null)
                                {
                                    // Scrolling or touching the background cancels the open manual
                                    // dialog and ends the manual state without setting an action.
                                    if ((scrollBg.IsTouching()) || (scrollBg.IsScrolling()) || (scrollBg.IsPinching()))
                                    {
                                        dlgWin_.CancelDialog();

                                        isDlgManual_ = false;

                                        isInputHandled = true;
                                    }
                                }
                            }

                            if (isInputHandled)
                            {
                            }
                            else
                            {

                                
                                // スキップ/AI
                                if (menu_.IsButtonDecide(BattleMenu.BTN_ID.SKIP) ||
                                    menu_.IsButtonDecide(BattleMenu.BTN_ID.AI) ||
                                    menu_.IsButtonDecide(BattleMenu.BTN_ID.AUTO_AI))
                                {
                                    // The AI and AUTO_AI flags are read before ResetAllButton,
                                    // which would clear them. The hook receives character index 0
                                    // and "AI" for either AI button, or "SKIP".
                                    bool isUIAI = menu_.IsButtonDecide(BattleMenu.BTN_ID.AI);
                                    bool isAutoAI = menu_.IsButtonDecide(BattleMenu.BTN_ID.AUTO_AI);
                                    menu_.ResetAllButton();

                                    CancelDialog();

                                    PlaySound("KET02", false);

                                    if (decidingSkill == null || decidingSkill(0, (isUIAI || isAutoAI) ? "AI" : "SKIP") == true)
                                    {
                                        // SKIP sets no ally actions and jumps straight to step 4.
                                        // The UI AI button uses the ForUI version of the ally AI,
                                        // and AUTO_AI uses the same AI as auto battle.
                                        if (isUIAI)
                                        {
                                            SetupAllyActionByAI_ForUI(null);
                                        }
                                        else if (isAutoAI)
                                        {
                                            SetupAllyActionByAI(null);
                                        }
                                        ChangePhaseStep(4);

                                        isInputHandled = true;
                                    }
                                }

                                if (isInputHandled)
                                {
                                }
                                else
                                {
                                    

                                    // ダイアログ
                                    if (IsDialogSelecting() && dlgWin_.IsDialogEnd())
                                    {
                                        // The give-up dialog is handled only once it has ended. A
                                        // YesNo dialog ended with Decide ends the battle as a
                                        // loss; any other result just closes the dialog.
                                        if ((dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo) && (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide))
                                        {
                                            // The loss is set before the flag clears and the
                                            // recording, so SetBattleEnd at the end sees a lost
                                            // battle.
                                            SetBattleResult(BattleResult.Lose);
                                            isGiveUp_ = true;
                                            isForbidBattleEnd_ = false;

                                            // 戦闘終了
                                            RecordStartTurn();
                                            // j is the party: 0 for allies, 1 for enemies.
                                            // PlayerData actors are skipped, and every other
                                            // knocked-out actor is recorded as a defeat with its
                                            // index k in that party.
                                            for (int j = 0; j < 2; j++)
                                            {
                                                int actorNum = ((j == 0) ? avatarNum_ : enemyNum_);
                                                for (int k = 0; k < actorNum; k++)
                                                {
                                                    IBattleActor actor = GetActorByIndex(j, k);
                                                    bool bIsFellow = (j == 0);
                                                    bool bIsPlayerData = (actor is PlayerData);
                                                    if (bIsPlayerData)
                                                    {
                                                        continue;
                                                    }

                                                    if (actor.GetBattleStatus().AliveState == BattleAliveState.Knockout)
                                                    {
                                                        DungeonMng.GetInstance().Recorder.Defeat(bIsFellow, bIsPlayerData, actor, k, actor.Collected, actor.Overkill, actor.Finished);
                                                    }
                                                }
                                            }
                                            // Both the shared recorder and the local recorder
                                            // close the battle with false.
                                            DungeonMng.GetInstance().Recorder.EndBattle(false);
                                            DungeonMng.GetInstance().LocalRecorder.EndBattle(false);
                                            SetBattleEnd(true);
                                        }

                                        // ダイアログ終了
                                        SetDialogSelecting(false);

                                        isInputHandled = true;
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            //-----------------------
            // 決定情報処理
            //-----------------------
            case 2:
                // This step reads avatarInfoes_ through the selecting index and expects it to
                // point at the ally whose action was just set in step 1.
                if (GetSkillSelectingCharacterIndex() >= 0)
                {
                    IBattleActor actor = avatarInfoes_[GetSkillSelectingCharacterIndex()].actor;
                    if (actor.GetActionStatus().IsActionSelect())
                    {
                        int j = actor.GetActionStatus().ActionSelectIndex;
                        string skillID = actor.GetActionStatus().ActionInfos[j].SkillID;
                        SkillData skillData = BattleUty.GetSkillData(skillID);
                        // A target is asked for only when the skill is not aimed at everyone and
                        // more than one character matches. With one candidate, or an all-target
                        // skill, control goes straight to step 4.
                        if ((!skillData.Target.IsForAll()) &&
                            (actor.GetActionStatus().ActionMatchedCharacterCandidates.Count > 1))
                        {
                            // The candidates are copied into actionInfo_ so that step 3 can check
                            // taps against them.
                            actionInfo_.matchedCharaCandidates.Clear();
                            actionInfo_.matchedCharaCandidates.AddRange(actor.GetActionStatus().ActionMatchedCharacterCandidates);
                            CancelDialog();

                            ChangePhaseStep(3);
                            // This break leaves the switch, so the ChangePhaseStep(4) below does
                            // not run.
                            break;
                        }
                    }
                }

                ChangePhaseStep(4);
                break;
            //-----------------------
            // ターゲット選択メイン
            //-----------------------
            case 3:
                // Target taps are ignored while isOperate_ is false.
                if (!isOperate_)
                {
                    break;
                }

                ScrollBg bg = GetScrollBg();
                bool isTargetInputHandled = false;


                // 自分
                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; i++)
                    {
                        AvatarAtari atari = avatarInfoes_[i].model.GetAtari();
                        if ((atari != null) && (atari.IsButtonDecide()))
                        {
                            // A tap on a character outside the candidates is reset and ignored,
                            // and so is a tap the decidingTarget hook rejects.
                            atari.ResetButton();

                            // Taps on characters outside the matched candidates are consumed but
                            // ignored, as are taps the decidingTarget hook vetoes, so only valid targets can be marked.
                            if (!actionInfo_.IsContainedInMatchedCharaCandidates(0, i) || (decidingTarget != null && !decidingTarget(0, i, true)))
                            {
                                continue;
                            }

                            PlaySound("KET02", false);

                            // The ally whose skill is being aimed takes the tapped index as its
                            // target. Setting the marked pair makes IsTargetMarking true.
                            IBattleActor selectingActor = avatarInfoes_[GetSkillSelectingCharacterIndex()].actor;
                            selectingActor.GetActionStatus().ActionTargetCharacterIndex = i;
                            selectingActor.GetActionStatus().SetupActionTargetCharacterCandidates(0, i);
                            SetMarkedPartyIndex(0);
                            SetMarkedCharacterIndex(i);

                            // 決定
                            isTargetInputHandled = true;

                            // スクロールと同期しない
                            if (bg != null)
                            {
                                bg.SetScrollDone(false);
                                bg.SetPinchDone(false);
                            }
                        }
                    }

                    // 決定?
                    if (isTargetInputHandled)
                    {
                        // The step changes here inside the ally block, and the shared flag keeps
                        // the enemy and cancel checks from running in the same call.
                        ChangePhaseStep(4);
                    }
                }

                if (isTargetInputHandled)
                {
                }
                else
                {

                    // 敵
                    if (enemyInfoes_ != null)
                    {
                        for (int i = 0; i < enemyNum_; i++)
                        {
                            AvatarAtari atari = enemyInfoes_[i].model.GetAtari();
                            if ((atari != null) && (atari.IsButtonDecide()))
                            {
                                atari.ResetButton();

                                // Enemy taps use party 1 for both the candidate check and the
                                // decidingTarget hook.
                                if (!actionInfo_.IsContainedInMatchedCharaCandidates(1, i) || (decidingTarget != null && !decidingTarget(1, i, true)))
                                {
                                    continue;
                                }

                                PlaySound("KET02", false);

                                // The actor is still taken from avatarInfoes_, because only ally
                                // skills reach target selection. Its target is set to the tapped
                                // enemy.
                                IBattleActor selectingActor = avatarInfoes_[GetSkillSelectingCharacterIndex()].actor;
                                selectingActor.GetActionStatus().ActionTargetCharacterIndex = i;
                                selectingActor.GetActionStatus().SetupActionTargetCharacterCandidates(1, i);
                                SetMarkedPartyIndex(1);
                                SetMarkedCharacterIndex(i);

                                // 決定
                                isTargetInputHandled = true;

                                // スクロールと同期しない
                                if (bg != null)
                                {
                                    bg.SetScrollDone(false);
                                    bg.SetPinchDone(false);
                                }
                            }
                        }

                        // 決定?
                        if (isTargetInputHandled)
                        {
                            ChangePhaseStep(4);
                        }
                    }

                    if (isTargetInputHandled)
                    {
                    }
                    else
                    {

                        // キャンセル
                        if ((bg != null) && (bg.IsDecide()))
                        {
                            // A background decide cancels target selection. It clears the ally's
                            // chosen action and its skill info, empties the candidate list, and
                            // returns to skill selection at step 1.
                            PlaySound("CANCEL01", false);

                            IBattleActor selectingActor = avatarInfoes_[GetSkillSelectingCharacterIndex()].actor;
                            selectingActor.GetActionStatus().ResetActionSelect();
                            selectingActor.GetStatusDisplay().ResetSkillInfo(0);
                            actionInfo_.matchedCharaCandidates.Clear();
                            ChangePhaseStep(1);
                            
                            isTargetInputHandled = true;
                        }
                    }
                }

                break;
            //-----------------------
            // 混乱時選択フレーム
            //-----------------------
            case 4:
                // 自分
                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; i++)
                    {
                        // Allies that cannot act are skipped. For a confused ally, the executable
                        // skills usable while confused are gathered in ActionInfos key order.
                        if (!IsAllyDoableAction(i))
                        {
                            continue;
                        }

                        if (CheckAllyStatus(i, StatusEffect.Confusion))
                        {
                            IBattleActor actor = avatarInfoes_[i].actor;
                            List<int> wList = new List<int>();
                            // 攻撃系を探す
                            foreach (int j in actor.GetActionStatus().ActionInfos.Keys)
                            {
                                if (!(actor.GetActionStatus().IsActionExecutable(j)))
                                {
                                    continue;
                                }
                                if (!BattleUty.IsUsableInConfusionSkillID(actor.GetActionStatus().ActionInfos[j].SkillID))
                                {
                                    continue;
                                }

                                wList.Add(j);
                            }
                            //見つかったらランダムに決める
                            int wCount = wList.Count;
                            if (0 < wCount)
                            {
                                // Most confused allies keep their current choice. If
                                // CalcInConfusionActionRate returns 0.3, only rolls below 30 go
                                // on; a roll of 30 or more keeps the existing selection.
                                if (UnityEngine.Random.Range(0.0f, 100.0f) >= (CalcInConfusionActionRate() * 100))
                                {
                                    continue;
                                }

                                // The integer overload of Random.Range excludes its maximum, so
                                // the pick is one of indices 0 to wCount-1 in the gathered list.
                                int actionIndex = wList[UnityEngine.Random.Range(0, wCount)];
                                SetupAllyActionStatus(i, actionIndex, null, null, false);
                            }
                        }
                    }
                }

                // 敵
                if (IsArena())
                {

                    // In the arena, the last ally in index order that has a selected action and is
                    // not confused becomes the reference actor for the enemy tactics AI. If no
                    // ally qualifies, it stays null.
                    IBattleActor enemyActorForArenaTarget = null;
                    for (int i = 0; i < avatarNum_; i++)
                    {
                        IBattleActor act = avatarInfoes_[i].actor;
                        if ((act.GetActionStatus().IsActionSelect()) &&
                            (!CheckAllyStatus(i, StatusEffect.Confusion)))
                        {
                            enemyActorForArenaTarget = act;
                        }
                    }

                    SetupEnemyActionByAI_ForArena(DungeonMng.GetInstance().GetEnemyTactics(), enemyActorForArenaTarget);
                }
                else if (enemyInfoes_ != null)
                {
                    for (int i = 0; i < enemyNum_; i++)
                    {
                        if (!IsEnemyDoableAction(i))
                        {
                            continue;
                        }

                        IBattleActor actor = enemyInfoes_[i].actor;
                        List<int> wList = new List<int>();

                        //攻撃系を探す
                        foreach (int j in actor.GetActionStatus().ActionInfos.Keys)
                        {
                            // Outside the arena, each enemy that can act chooses among its
                            // executable skills, leaving out induction-effect skills and, while
                            // confused, skills not usable in confusion.
                            string skillID = actor.GetActionStatus().ActionInfos[j].SkillID;
                            if (!(actor.GetActionStatus().IsActionExecutable(j)))
                            {
                                continue;
                            }
                            if (BattleUty.IsInductionEffectSkillID(skillID))
                            {
                                continue;
                            }
                            if (CheckEnemyStatus(i, StatusEffect.Confusion) && 
                                (!BattleUty.IsUsableInConfusionSkillID(skillID)))
                            {
                                continue;
                            }

                            wList.Add(j);
                        }
                        //見つかったらランダムに決める
                        int wCount = wList.Count;
                        if (0 < wCount)
                        {
                            // Only a confused enemy makes the action-rate roll and may skip
                            // acting. Otherwise an enemy with at least one usable skill picks one
                            // at random.
                            if (CheckEnemyStatus(i, StatusEffect.Confusion))
                            {
                                if (UnityEngine.Random.Range(0.0f, 100.0f) >= (CalcInConfusionActionRate() * 100))
                                {
                                    continue;
                                }
                            }
                            int actionIndex = wList[UnityEngine.Random.Range(0, wCount)];
                            SetupEnemyActionStatus(i, actionIndex, null);
                        }
                    }
                }

                // Manual arena battles save the chosen actions into dungeon progress, so a resumed
                // session can restore them through the check in step 0.
                if ((!IsAutoBattle()) && (IsArena()))
                {
                    PreserveReservedActionToDungeonProgress();
                    SaveDungeonProgress(false, false, false);
                }

                // Step 5 has no case of its own, so the next call ends the phase in the default
                // branch.
                ChangePhaseStep(5);
                break;
            //-----------------------
            // バトルフェイズへ
            //-----------------------
            default:
                // The target candidates are cleared and the turn start is recorded before control
                // passes to the Action phase at step 0.
                actionInfo_.matchedCharaCandidates.Clear();
                RecordStartTurn();
                ChangePhase(BattleMng.Phase.Action);
                break;
            }
        }
    }
}
