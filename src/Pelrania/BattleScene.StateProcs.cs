/*
 * Drives a battle scene's state machine one tick at a time. Each Proc method handles one state,
 * switches on step_, and moves on with ChangeStep or ChangeState. The usual path runs eye catch
 * (an optional bonus roulette that shows and logs each pending bonus effect), eye catch leave,
 * enter, main, and then leave. Leave either restarts the scene for the next battle of the dungeon
 * or goes to the result state, while abort returns straight to the world map, a town or a bulletin
 * board. The result state runs two net sequences, ProcResultNet on priStep_ and ProcResultNet2 on
 * secStep_, alongside ProcResultDisp on every tick, and proceeds only when all three report
 * finished. Fades are started in one step and waited out in the next through FadeMng.IsFading, and
 * isDeferNet_, set when leaving for the result, holds both net sequences at their server queries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Pelrania
{
    /// <summary>
    /// Class to control a battle scene.
    /// </summary>
    public partial class BattleScene
    {
        /// <summary>
        /// Process in an eye catch scene.
        /// </summary>
        private void ProcEyecatchMain()
        {
            // Step 0 picks the path. Step 10 and its follow-ups play each pending effect in
            // bonusEffects_, and step 20 only waits out a fixed pause when there are none.
            switch (step_)
            {
            case 0:
                if (bonusEffects_.Count > 0)
                {
                    ChangeStep(10);
                }
                else
                {
                    ChangeStep(20);
                }
                break;
            case 10:
                // Setup a bonus
                if (stepCount_ >= 60.0f)
                {
                    // These values are reset before the roulette. bonusRouletteIndex_ is -1, so
                    // the first candidate index that step 11 computes, which is 0 or above, counts
                    // as a change and is shown; the position and scale offsets start at zero.
                    bonusRouletteIndex_ = -1;
                    bonusPosOfsRatio_ = 0.0f;
                    bonusScaleOfsRatio_ = 0.0f;
                    ChangeStep(11);
                }
                break;
            case 11:
                // It is just a bonus
                if (bonusEffects_.Count > 0)
                {
                    // Step 11 handles the head of bonusEffects_. With isBonusRoulette_ set, it
                    // cycles the displayed status through bonusEffectCandidates_ until stepCount_
                    // reaches 60, then settles on the real effect. Without it, the real effect is
                    // shown and decided in the same tick. Steps 12 and 13 log and remove that
                    // effect and come back here, so the loop ends only when the list is empty and
                    // step 14 is chosen.
                    EffectInfo effectInfo = null;
                    bool isUpdateActor = false;

                    {
                        // Move the actor
                        if (stepCount_ < 30.0f && isBonusRoulette_)
                        {
                            // Eases the slide-in over the first 30 counts. The offset falls from 1
                            // to 0 along a quarter sine, so it moves fastest at the start and
                            // slows near the end. At stepCount_ 15, sin(π/4) ≈ 0.707 gives an
                            // offset of about 0.293.
                            float ratio = Mathf.Sin(Mathf.PI / 2.0f * stepCount_ / 30.0f);
                            bonusPosOfsRatio_ = 1.0f - ratio;
                        }
                        else
                        {
                            // Past the first 30 counts, or with no roulette, the actor sits at its
                            // final position with no offset.
                            bonusPosOfsRatio_ = 0.0f;
                        }

                        // Choice a state
                        if (stepCount_ >= 60.0f || !isBonusRoulette_)
                        {
                            // Once the roulette time is over, or when there is no roulette, the
                            // shown effect is the real one at the head of the list, and it is
                            // always applied to the actor.
                            effectInfo = bonusEffects_[0];
                            isUpdateActor = true;
                        }
                        else if (bonusEffectCandidates_.Count > 0)
                        {
                            // The int cast binds before the division, so the index advances by one
                            // every 6 counts and wraps over the candidates. With three candidates
                            // and stepCount_ 25: 25 / 6 = 4, and 4 % 3 = 1. isUpdateActor is true
                            // only on the tick the index changes, so the actor and the tick sound
                            // update once per slot, not on every tick.
                            int rouletteIndex = (int)stepCount_ / 6 % bonusEffectCandidates_.Count;
                            effectInfo = bonusEffectCandidates_[rouletteIndex];
                            isUpdateActor = (rouletteIndex != bonusRouletteIndex_);
                            bonusRouletteIndex_ = rouletteIndex;
                        }

                        // Display the state
                        if (effectInfo != null && isUpdateActor)
                        {
                            // The actor's statuses are cleared first, so it displays exactly one
                            // status. That status is built from the chosen EffectInfo and flagged
                            // to draw in 2D when it has display data.
                            if (bonusActor_ != null)
                            {
                                CharacterBattleStatus bonusStatus = bonusActor_.GetBattleStatus();
                                bonusStatus.ClearStatuses(null);
                                StatusInfo statusInfo = new StatusInfo(effectInfo);
                                if (statusInfo.Disp != null)
                                {
                                    statusInfo.Disp.IsDisp2D = true;
                                }
                                bonusStatus.AddStatus(statusInfo);
                            }
                            // The tick sound plays only for a roulette; a direct bonus gets only
                            // the power-up or power-down sound below.
                            if (isBonusRoulette_)
                            {
                                SoundManager.PlaySolo("count01", null, 0.0f);
                            }
                        }
                    }

                    // Decide the result
                    if (stepCount_ >= 60.0f || !isBonusRoulette_)
                    {
                        // This block runs in the same tick as the final selection above, so
                        // effectInfo is the head of bonusEffects_. The sound follows the effect's
                        // IsGood, and the scale offset is set to 1 for step 12 to shrink from.
                        if (effectInfo != null)
                        {
                            if (effectInfo.Effect.IsGood())
                            {
                                SoundManager.Play("SD_POWERUP01", null, 0.0f);
                            }
                            else
                            {
                                SoundManager.Play("SD_POWERDOWN01", null, 0.0f);
                            }
                        }

                        bonusPosOfsRatio_ = 0.0f;
                        bonusScaleOfsRatio_ = 1.0f;
                        ChangeStep(12);
                    }
                }
                else
                {
                    // No effects remain, either on first entry or after the last one was logged,
                    // so step 14 waits before leaving the eye catch.
                    ChangeStep(14);
                }
                break;
            case 12:
                // Shrink the actor
                if (stepCount_ >= 10.0f)
                {
                    bonusScaleOfsRatio_ = 0.0f;
                }
                else
                {
                    // The shrink is linear over 10 counts. At stepCount_ 4 the scale offset is 1 -
                    // 0.4 = 0.6, and from 10 on it stays at 0.
                    float ratio = 1.0f - (stepCount_ / 10.0f);
                    bonusScaleOfsRatio_ = ratio;
                }

                if (stepCount_ >= 10.0f)
                {
                    // Setup the battle log
                    if (bonusEffects_.Count > 0)
                    {
                        // The log variant depends on the kind of effect. Per-element, per-stat and
                        // per-essence effects pass the matching element, parameter or essence,
                        // cover passes the success rate, and any other kind passes null.
                        EffectInfo effectInfo = bonusEffects_[0];
                        StatusEffect effect = effectInfo.Effect;
                        if (effect.IsPerElement())
                        {
                            SetupBonusStatusLog(effect, effectInfo.GetElement());
                        }
                        else if (effect.IsPerStat())
                        {
                            SetupBonusStatusLog(effect, effectInfo.GetParameter());
                        }
                        else if (effect.IsPerEssence())
                        {
                            SetupBonusStatusLog(effect, effectInfo.GetEssence());
                        }
                        else if (effect.IsCover())
                        {
                            SetupBonusStatusLog(effect, effectInfo.GetEffectSuccessRate());
                        }
                        else
                        {
                            SetupBonusStatusLog(effect, null);
                        }
                        // The log is brought to the front while the bonus entry is shown, and step
                        // 13 sends it back once its timeline has ended.
                        if (log_ != null)
                        {
                            log_.SetFront(true);
                        }
                        // Only after the log is set up is the effect taken off the list, so the
                        // next pass through step 11 moves on to the following one.
                        bonusEffects_[0] = null;
                        bonusEffects_.RemoveAt(0);
                    }
                    // Step 13 is entered even if the list was already empty, so the log wait and
                    // the actor cleanup still run.
                    ChangeStep(13);
                }
                break;
            case 13:
                // Wait for the end of a bonus log
                if (log_ == null || !log_.IsLogTimelineExist())
                {
                    // Step 13 also moves on when there is no log at all. The actor's displayed
                    // status is cleared before returning to step 11 for the next effect.
                    if (log_ != null)
                    {
                        log_.SetFront(false);
                    }
                    if (bonusActor_ != null)
                    {
                        CharacterBattleStatus bonusStatus = bonusActor_.GetBattleStatus();
                        bonusStatus.ClearStatuses(null);
                    }
                    ChangeStep(11);
                }
                break;
            case 14:
                // Wait for a bonus
                if (stepCount_ >= 60.0f)
                {
                    ChangeState(BattleScene.State.EyecatchLeave);
                }
                break;
            case 20:
                // No bonus
                if (stepCount_ >= 180.0f)
                {
                    // Without bonuses the eye catch holds for 180 counts, three times the 60-count
                    // pause that follows bonuses in step 14.
                    ChangeState(BattleScene.State.EyecatchLeave);
                }
                break;
            }
        }

        /// <summary>
        /// Process to leave an eye catch scene.
        /// </summary>
        private void ProcEyecatchLeave()
        {
            switch (step_)
            {
            case 0:
                // The fade is started in step 0 and only watched in step 1, so the state changes
                // on the first tick that IsFading reports false. ProcAbort and ProcLeave start
                // their fades with the same arguments.
                FadeMng.GetInstance().StartFade(-1.0f, 16);
                ChangeStep(1);
                break;
            case 1:
                if (!FadeMng.GetInstance().IsFading())
                {
                    ChangeState(BattleScene.State.Enter);
                }
                break;
            }
        }

        /// <summary>
        /// Process in an entry scene.
        /// </summary>
        private void ProcEnter()
        {
            switch (step_)
            {
            case 0:
                // This is the same two-step fade pattern with 0.0f as the first argument. The
                // battle logic in ProcMain starts only once this fade is over.
                FadeMng.GetInstance().StartFade(0.0f, 16);
                ChangeStep(1);
                break;
            case 1:
                if (!FadeMng.GetInstance().IsFading())
                {
                    ChangeState(BattleScene.State.Main);
                }
                break;
            }
        }

        /// <summary>
        /// Process in a main scene.
        /// </summary>
        private void ProcMain()
        {
            // IsBattleEnd is checked both before and after ProcLogic. The first check keeps logic
            // from running once the battle has ended, and the second lets a battle that ends
            // during this tick's logic move to Leave in the same tick.
            if (!IsBattleEnd())
            {
                ProcLogic();
            }
            if (IsBattleEnd())
            {
                ChangeState(BattleScene.State.Leave);
            }
        }

        /// <summary>
        /// Process in an automatic battle main scene.
        /// </summary>
        private void ProcMainForAutoBattle()
        {
            switch (step_)
            {
            // This uses the same end check as ProcMain, but it parks in step 1 instead of changing
            // state; nothing in this method leaves step 1.
            case 0:
                if (!IsBattleEnd())
                {
                    ProcLogic();
                }
                if (IsBattleEnd())
                {
                    ChangeStep(1);
                }
                break;
            case 1:
                // Do nothing
                break;
            }
        }

        /// <summary>
        /// Process to abort.
        /// </summary>
        private void ProcAbort()
        {
            switch (step_)
            {
            case 0:
                // Before the fade, the dungeon is set to auto and progress is saved with all three
                // flags false, the same call ProcLeave makes after a lost battle.
                DungeonMng.GetInstance().SetAuto(true);
                SaveDungeonProgress(false, false, false);
                FadeMng.GetInstance().StartFade(-1.0f, 16);
                // The cast goes through object, so it throws an InvalidCastException if the
                // current sequence is not a TownSeqObj; every scene exit in this file relies on it
                // being one.
                TownSeqObj townSeqObj = (TownSeqObj)(object)SequenceMng.GetInstance().GetCurrentSequence();
                townSeqObj.PlayBGM(false);
                ChangeStep(1);
                break;
            case 1:
                if (!FadeMng.GetInstance().IsFading())
                {
                    // End runs first, and then the town sequence is fetched again. Switch sections
                    // share one scope, so townSeqObj is declared here but not assigned in this
                    // section.
                    End();
                    townSeqObj = (TownSeqObj)(object)SequenceMng.GetInstance().GetCurrentSequence();
                    // A travel battle returns to the world map. The battle league dungeon marks
                    // league participation and opens the bulletin board of the current town's
                    // type. Anything else returns to the current town.
                    if (IsTravel())
                    {
                        townSeqObj.ChangeToWorldMap();
                    }
                    else if (dungeonID_ == GameConst.BATTLE_LEAGUE_DUNGEON_ID)
                    {
                        BattleLeagueData.IsBattleLeagueJoin = true;
                        TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID(TownData.Town.CurrentLocation);
                        townSeqObj.ChangeToShop(townInfo.townType, SpotType.BulletinBoard);
                    }
                    else
                    {
                        townSeqObj.ChangeToTown(TownData.Town.CurrentLocation);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Process to leave a battle scene.
        /// </summary>
        private void ProcLeave()
        {
            switch (step_)
            {
            case 0:
                FadeMng.GetInstance().StartFade(-1.0f, 16);
                // PlayBGM(false) is called only in the cases where the run ends after this fade:
                // an arena battle, a loss, or the last battle of the dungeon. A win that is not
                // the last battle restarts the scene in step 1 and skips it.
                if (IsArena() || GetBattleResult() == BattleResult.Lose || DungeonMng.GetInstance().IsCurrentBattleLastBattle())
                {
                    TownSeqObj townSeqObj = (TownSeqObj)(object)SequenceMng.GetInstance().GetCurrentSequence();
                    townSeqObj.PlayBGM(false);
                }
                ChangeStep(1);
                break;
            case 1:
                if (!FadeMng.GetInstance().IsFading())
                {
                    // Fled avatars are set back to Alive and every flee ratio is reset, so the
                    // next battle or the result screen sees the whole party. The loop takes
                    // avatarNum_ as the count and casts each actor to PlayerData.
                    if (avatarInfoes_ != null)
                    {
                        for (int i = 0; i < avatarNum_; ++i)
                        {
                            PlayerData playerData = (PlayerData)(object)avatarInfoes_[i].actor;
                            if (playerData.GetBattleStatus().AliveState == BattleAliveState.Flee)
                            {
                                playerData.GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);
                            }
                            avatarInfoes_[i].fleeRatio = 0.0f;
                        }
                    }
                    // The arena goes to its own result state. Otherwise a win either finishes the
                    // dungeon (last battle) or advances to the next battle, and any other result
                    // finishes the dungeon as lost.
                    if (IsArena())
                    {
                        DungeonMng.GetInstance().SetupEnemyPlayerStatus();
                        ChangeState(BattleScene.State.ArenaBattleResult);
                    }
                    else if (GetBattleResult() == BattleResult.Win)
                    {
                        if (DungeonMng.GetInstance().IsCurrentBattleLastBattle())
                        {
                            // The finish and win flags are set before SaveDungeonProgress so the
                            // saved progress carries them. The server save request is sent only
                            // outside auto battle.
                            DungeonMng.GetInstance().SetFinish(true);
                            DungeonMng.GetInstance().SetWin(true);
                            SaveDungeonProgress(false, true, false);
                            if (!IsAutoBattle())
                            {
                                NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildSaveDungeonProgressRequest(false));
                            }
                            // isDeferNet_ holds ProcResultNet step 30 and ProcResultNet2 step 10
                            // until the result screen has read the values before the run.
                            isDeferNet_ = true;
                            ChangeState(BattleScene.State.Result);
                        }
                        else
                        {
                            // This advances to the next battle: the battle index goes up by one
                            // (from 2 to 3, for example), the turn index is set to 0, and the
                            // bonus is marked not done. Per-battle quantity, acquisition and
                            // effect records are cleared before saving. End then Start rebuilds
                            // the scene for the new battle instead of changing state.
                            int currentBattleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
                            DungeonMng.GetInstance().SetCurrentBattleIndex(currentBattleIndex + 1);
                            DungeonMng.GetInstance().SetCurrentTurnIndex(0);
                            DungeonMng.GetInstance().SetBonusDone(false);
                            ClearBattleQuantityRecordAll();
                            BattleQuantityData.ClearBattleQuantityRecordAll();
                            BattleAcquisitionData.ClearBattleAcquisitionAll();
                            ClearBattleEffectAll();
                            SaveDungeonProgress(false, true, false);
                            if (!IsAutoBattle())
                            {
                                NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildSaveDungeonProgressRequest(false));
                            }
                            End();
                            Start();
                        }
                    }
                    else
                    {
                        // Any result other than Win lands here. The dungeon is finished and not
                        // won, and it is saved with the second flag false, unlike the two win
                        // branches.
                        DungeonMng.GetInstance().SetFinish(true);
                        DungeonMng.GetInstance().SetWin(false);
                        SaveDungeonProgress(false, false, false);
                        if (!IsAutoBattle())
                        {
                            NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildSaveDungeonProgressRequest(false));
                        }
                        isDeferNet_ = true;
                        ChangeState(BattleScene.State.Result);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Process in a result scene.
        /// </summary>
        private void ProcResult()
        {
            // All three sub-processes run on every tick before the switch, so the net requests
            // proceed while the result display plays. Once a net sequence reaches its final step,
            // it keeps returning true.
            bool isFinishNet = ProcResultNet();
            bool isFinishNet2 = ProcResultNet2();
            bool isFinishDisp = ProcResultDisp();
            switch (step_)
            {
            case 0:
                if (isFinishDisp)
                {
                    // If the display ends before the server work, a net dialog is shown and step 1
                    // waits for both net sequences; if both are already done, the dialog is
                    // skipped.
                    if (isFinishNet && isFinishNet2)
                    {
                        ChangeStep(10);
                    }
                    else
                    {
                        NetServiceLocator.GetService().StartNetDialog();
                        ChangeStep(1);
                    }
                }
                break;
            case 1:
                // Wait for receive of the net response
                if (isFinishNet && isFinishNet2)
                {
                    NetServiceLocator.GetService().EndNetDialog();
                    ChangeStep(10);
                }
                break;
            case 10:
                // Acquisition and quantity records are cleared, and the battle data unloaded, only
                // after both net sequences and the result screen (its floor count) have used them.
                BattleQuantityData.ClearQuantityRecordAll();
                BattleAcquisitionData.ClearAcquisitionAll();
                DungeonMng.GetInstance().UnloadBattleData();
                ChangeState(BattleScene.State.PartyLeaveCheck);
                break;
            }
        }

        /// <summary>
        /// Process for primary net communication in a result scene.
        /// </summary>
        private bool ProcResultNet()
        {
            bool isFinish = false;
            switch (priStep_)
            {
            case 0:
                // onResult fires on the single tick spent in step 0, before the player ID check.
                if (onResult != null)
                {
                    onResult();
                }
                // Without a valid player ID, no request is made and the sequence goes straight to
                // step 60, finished.
                if (!GameSave.IsPlayerIDValid())
                {
                    ChangePrimaryStep(60);
                    break;
                }
                ChangePrimaryStep(30);
                break;
            case 30:
                // Query the results of the dungeon
                if (isDeferNet_)
                {
                    break;
                }
                // Sleep is disabled while the exit request is outstanding, and it is re-enabled
                // first thing in the callback.
                solritor.Sleep.Disable(0.0f);
                var request = NetRequestFactory.BuildExitDungeonRequest(GameSave.PlayerID);
                // Block is false, and the step moves to 31 right after SendRequest. Step 31 only
                // waits, and the callback moves on to STEP_PRE itself. This order relies on the
                // callback running after SendRequest returns, because a step change made inside
                // SendRequest would be overwritten by the change to 31.
                request.Block = false;
                request.Callback += delegate(IDictionary<string, object> response)
                {
                    solritor.Sleep.Enable(30.0f);
                    PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
                    // Each response field is applied only when its key is present and non-null.
                    // Values are read through ToString and parsed, so a field whose text is not a
                    // number or bool makes Parse throw inside the callback.
                    if (response.ContainsKey("level") && response["level"] != null)
                    {
                        myPlayer.SetCurrentJobLevel(int.Parse(response["level"].ToString()));
                    }
                    if (response.ContainsKey("experience") && response["experience"] != null)
                    {
                        myPlayer.SetCurrentJobExp(int.Parse(response["experience"].ToString()));
                    }
                    if (response.ContainsKey("expToNextLevel") && response["expToNextLevel"] != null)
                    {
                        myPlayer.SetCurrentJobExpToNextLevel(int.Parse(response["expToNextLevel"].ToString()));
                    }
                    if (response.ContainsKey("totalExperience") && response["totalExperience"] != null)
                    {
                        myPlayer.SetCurrentJobTotalExp(long.Parse(response["totalExperience"].ToString()));
                    }
                    // Clear times are kept locally by adding one when the server reports a clear,
                    // while the highest floor is taken as sent.
                    if (response.ContainsKey("clear") && response["clear"] != null && bool.Parse(response["clear"].ToString()))
                    {
                        myPlayer.SetDungeonClearTimes(dungeonID_, myPlayer.GetDungeonClearTimes(dungeonID_) + 1);
                    }
                    if (response.ContainsKey("highestFloor") && response["highestFloor"] != null)
                    {
                        myPlayer.SetDungeonHighestFloor(dungeonID_, int.Parse(response["highestFloor"].ToString()));
                    }
                    if (response.ContainsKey("defeatedEnemies") && response["defeatedEnemies"] != null)
                    {
                        // Defeated enemy counts and party sizes are replaced wholesale: the local
                        // dictionaries are cleared and refilled from the response.
                        myPlayer.DefeatedEnemies.Clear();
                        var list = response["defeatedEnemies"] as IDictionary<string, object>;
                        foreach (var pair in list)
                        {
                            myPlayer.DefeatedEnemies.Add(pair.Key, int.Parse(pair.Value.ToString()));
                        }
                    }
                    if (response.ContainsKey("defeatedEnemyPartySizes") && response["defeatedEnemyPartySizes"] != null)
                    {
                        myPlayer.DefeatedEnemyPartySizes.Clear();
                        var list = response["defeatedEnemyPartySizes"] as IDictionary<string, object>;
                        foreach (var pair in list)
                        {
                            myPlayer.DefeatedEnemyPartySizes.Add(pair.Key, int.Parse(pair.Value.ToString()));
                        }
                    }
                    if (response.ContainsKey("friendshipLevels") && response["friendshipLevels"] != null)
                    {
                        // Friendship levels are merged rather than replaced. Each player sent is
                        // inserted or overwritten, and players not in the response keep their
                        // level. Enum.Parse accepts either the member name or its number as text.
                        var jsonArray = response["friendshipLevels"] as IDictionary<string, object>;
                        foreach (var jsonPair in jsonArray)
                        {
                            string playerID = jsonPair.Key;
                            FriendshipLevel friendshipLevel = (FriendshipLevel)Enum.Parse(typeof(FriendshipLevel), jsonPair.Value.ToString());
                            if (myPlayer.FriendshipLevels.ContainsKey(playerID))
                            {
                                myPlayer.FriendshipLevels[playerID] = friendshipLevel;
                            }
                            else
                            {
                                myPlayer.FriendshipLevels.Add(playerID, friendshipLevel);
                            }
                        }
                    }
                    // The best friend is applied only when both the ID and the level are present.
                    // It is also written into FriendshipLevels so the two stay consistent.
                    if (response.ContainsKey("bestFriend") && response["bestFriend"] != null && response.ContainsKey("bestFriendLevel") && response["bestFriendLevel"] != null)
                    {
                        myPlayer.BestFriendID = response["bestFriend"].ToString();
                        myPlayer.BestFriendLevel = (FriendshipLevel)Enum.Parse(typeof(FriendshipLevel), response["bestFriendLevel"].ToString());
                        if (myPlayer.FriendshipLevels.ContainsKey(myPlayer.BestFriendID))
                        {
                            myPlayer.FriendshipLevels[myPlayer.BestFriendID] = myPlayer.BestFriendLevel;
                        }
                        else
                        {
                            myPlayer.FriendshipLevels.Add(myPlayer.BestFriendID, myPlayer.BestFriendLevel);
                        }
                    }
                    if (response.ContainsKey("HP") && response["HP"] != null)
                    {
                        myPlayer.GetBaseBattlePower().Hp = int.Parse(response["HP"].ToString());
                    }
                    if (response.ContainsKey("attack") && response["attack"] != null)
                    {
                        myPlayer.GetBaseBattlePower().Attack = int.Parse(response["attack"].ToString());
                    }
                    if (response.ContainsKey("defense") && response["defense"] != null)
                    {
                        myPlayer.GetBaseBattlePower().Defense = int.Parse(response["defense"].ToString());
                    }
                    if (response.ContainsKey("magic") && response["magic"] != null)
                    {
                        myPlayer.GetBaseBattlePower().Magic = int.Parse(response["magic"].ToString());
                    }
                    if (response.ContainsKey("speed") && response["speed"] != null)
                    {
                        // The response's speed value is stored as Agility.
                        myPlayer.GetBaseBattlePower().Agility = int.Parse(response["speed"].ToString());
                    }
                    if (response.ContainsKey("items") && response["items"] != null)
                    {
                        // Item counts are collected into one dictionary and added in a single
                        // AddItems call.
                        IDictionary<string, int> pairValues = new Dictionary<string, int>();
                        var list = response["items"] as IDictionary<string, object>;
                        foreach (var pair in list)
                        {
                            pairValues.Add(pair.Key, int.Parse(pair.Value.ToString()));
                        }
                        InventoryData.Inventory.AddItems(pairValues);
                    }
                    if (response.ContainsKey("maxStamina") && response["maxStamina"] != null)
                    {
                        StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
                    }
                    // Reference stamina needs both the count and its use time, which is parsed
                    // with the timeline net date format. The recover deferment is cleared whether
                    // or not any stamina field came back.
                    if (response.ContainsKey("stamina") && response["stamina"] != null && response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null)
                    {
                        StaminaData.SetupReferenceStamina(int.Parse(response["stamina"].ToString()), TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString()));
                    }
                    if (response.ContainsKey("staminaExp") && response["staminaExp"] != null)
                    {
                        StaminaData.SetExp(int.Parse(response["staminaExp"].ToString()));
                    }
                    if (response.ContainsKey("staminaExpToNextLevel") && response["staminaExpToNextLevel"] != null)
                    {
                        StaminaData.SetExpToNextLevel(int.Parse(response["staminaExpToNextLevel"].ToString()));
                    }
                    if (response.ContainsKey("totalStaminaExp") && response["totalStaminaExp"] != null)
                    {
                        StaminaData.SetTotalExp(int.Parse(response["totalStaminaExp"].ToString()));
                    }
                    StaminaData.ClearRecoverDeferment();
                    if (response.ContainsKey("events") && response["events"] != null)
                    {
                        var eventList = response["events"] as IList;
                        if (eventList != null)
                        {
                            TimelineDataHelper.AddTimelinesToReceiveTimelines(eventList, true);
                        }
                    }
                    if (response.ContainsKey("completedQuests") && response["completedQuests"] != null)
                    {
                        var questList = response["completedQuests"] as IList;
                        PlayerDataHelper.ParseCompletedQuestsToMyPlayer(questList);
                    }
                    // A dungeon event is added only when the dungeon has a timeline key and that
                    // timeline has been received. On a win the event carries the full
                    // BattleAcquisitionData.Acquisition. On a loss it carries a new record with
                    // only Exp copied, so other acquisitions are left out of the event.
                    string timelineKey = DungeonMng.GetInstance().GetTimelineKey();
                    if (!string.IsNullOrEmpty(timelineKey))
                    {
                        TimelineData timeline = TimelineMng.GetInstance().ReceiveTimelines.SearchTimelineByKey(timelineKey);
                        if (timeline != null)
                        {
                            BattleAcquisitionData acquisition = null;
                            if (!DungeonMng.GetInstance().IsWin())
                            {
                                acquisition = new BattleAcquisitionData();
                                acquisition.Exp = BattleAcquisitionData.Acquisition.Exp;
                            }

                            Dictionary<string, object> timelineEvent = new Dictionary<string, object>();
                            TimelineDataHelper.ParseRecordsToEvent(timelineEvent, DungeonMng.GetInstance().LocalRecorder.Records, DungeonMng.GetInstance().IsBattleLeague(), DungeonMng.GetInstance().GetDungeonData(), DungeonMng.GetInstance().IsWin() ? BattleAcquisitionData.Acquisition : acquisition, timelineKey, timeline.Date);
                            GameSave.AddDungeonEvent(timelineEvent);
                            TimelineDataHelper.AddTimelineToReceiveTimelines(timelineEvent, true);
                        }
                    }
                    // When consumables were used, the selected ones are taken out of the inventory
                    // and the selection is cleared before the inventory list is rebuilt.
                    if (DungeonMng.GetInstance().IsUseItem)
                    {
                        foreach (KeyValuePair<string, int> pair in InventoryData.Inventory.SelectedConsumableItems)
                        {
                            InventoryData.Inventory.DecPossessNum(pair.Key, pair.Value);
                        }
                        InventoryData.ClearSelectedConsumables();
                    }
                    TownSeqObj townSeqObj = (TownSeqObj)(object)SequenceMng.GetInstance().GetCurrentSequence();
                    townSeqObj.SetupInventoryList();
                    if (avatarInfoes_ != null)
                    {
                        // Each avatar's battle statuses are cleared and rebuilt: only from
                        // equipment when the consumables were used up above, and from equipment
                        // and consumables otherwise.
                        for (int j = 0; j < avatarNum_; ++j)
                        {
                            PlayerData playerData = (PlayerData)(object)avatarInfoes_[j].actor;
                            playerData.GetBattleStatus().ClearStatuses(null);
                            if (DungeonMng.GetInstance().IsUseItem)
                            {
                                playerData.SetupEquipStatus(true);
                            }
                            else
                            {
                                playerData.SetupEquipAndConsumableStatus(true);
                            }
                        }
                    }
                    // Local progress is deleted only after the server has confirmed the exit. Then
                    // the next step is started. The battle data stays until step 10 of ProcResult.
                    DeleteDungeonProgress(true);
                    ChangePrimaryStep(BattleScene.STEP_PRE);
                };
                NetServiceLocator.GetService().SendRequest(request);
                ChangePrimaryStep(31);
                break;
            case 31:
                // Wait for exit dungeon operation
                break;
            // Refreshes the other party members after the exit. Each member the response lists is
            // looked up by ID and snapshot key and kept if found, or else built anew from its
            // avatar and snapshot data. Members not listed are kept as they are, and the player's
            // own entry is skipped in the loop.
            case BattleScene.STEP_PRE:
                // Query the party for update status
                var getPartyRequest = NetRequestFactory.BuildGetPartyRequest(GameSave.PlayerID);
                getPartyRequest.Block = false;
                getPartyRequest.Callback += delegate(IDictionary<string, object> response)
                {
                    if (response.ContainsKey("partyList") && response["partyList"] != null)
                    {
                        var partyList = response["partyList"] as IDictionary<string, object>;
                        PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
                        List<PlayerData> playerList = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();

                        List<PlayerData> party = new List<PlayerData>();
                        List<string> playerIDs = new List<string>();

                        foreach (PlayerData player in playerList)
                        {
                            string playerID = player.PlayerID;
                            string snapshotKey = string.Empty;
                            if (myPlayer != null && playerID == myPlayer.PlayerID)
                            {
                                continue;
                            }
                            if (partyList.ContainsKey(playerID) && partyList[playerID] != null)
                            {
                                var json = partyList[playerID] as IDictionary<string, object>;
                                // The avatar and snapshot entries are read directly. A snapshot
                                // without a non-null key leaves snapshotKey empty, which skips the
                                // lookup and builds a new player.
                                var face = json["avatar"] as IDictionary;
                                var snapshot = json["snapshot"] as IDictionary<string, object>;
                                if (snapshot != null && snapshot.ContainsKey("key") && snapshot["key"] != null)
                                {
                                    snapshotKey = snapshot["key"].ToString();
                                }
                                PlayerData newPlayer = null;
                                if (!string.IsNullOrEmpty(playerID) && !string.IsNullOrEmpty(snapshotKey))
                                {
                                    newPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(playerID, snapshotKey, false, false);
                                }
                                if (newPlayer == null)
                                {
                                    newPlayer = new PlayerData();
                                    newPlayer.PlayerID = playerID;
                                    PlayerDataHelper.ParseFace(newPlayer.FaceData, face);
                                    newPlayer.FaceDataReceived = true;
                                    PlayerDataHelper.ParseToPlayer(snapshot, newPlayer);
                                    newPlayer.SnapshotReceived = true;
                                    party.Add(newPlayer);
                                    // Best friend IDs of newly built players are gathered without
                                    // duplicates and requested together after the party is
                                    // rebuilt.
                                    if (!string.IsNullOrEmpty(newPlayer.BestFriendID) && !playerIDs.Contains(newPlayer.BestFriendID))
                                    {
                                        playerIDs.Add(newPlayer.BestFriendID);
                                    }
                                }
                                else
                                {
                                    party.Add(player);
                                }
                            }
                            else
                            {
                                party.Add(player);
                            }
                        }

                        // The party is rebuilt in order: the player's own entry first, then the
                        // others, who are also added to the timeline players.
                        PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
                        if (myPlayer != null)
                        {
                            PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer, false);
                        }
                        foreach (PlayerData player in party)
                        {
                            PlayerMng.GetInstance().PartyPlayers.AddPlayer(player, false);
                            PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, false);
                        }

                        if (playerIDs.Count > 0)
                        {
                            TimelineDataHelper.RegisterAndRequestPlayersForBestFriend(playerIDs);
                        }
                    }
                    // STEP_PHYSICAL follows whether or not partyList came back.
                    ChangePrimaryStep(BattleScene.STEP_PHYSICAL);
                };
                NetServiceLocator.GetService().SendRequest(getPartyRequest);
                ChangePrimaryStep(41);
                break;
            case 41:
                // Wait for query of the party
                break;
            case BattleScene.STEP_PHYSICAL:
                // The location change is sent only after a won travel battle that has a
                // destination town; every other case finishes at once. Steps 51 and 52 wait on the
                // two chained requests.
                if (IsTravel() && GetBattleResult() == BattleResult.Win && !string.IsNullOrEmpty(dstTownID_))
                {
                    var setLocationRequest = NetRequestFactory.BuildSetLocationRequest(GameSave.PlayerID, dstTownID_);
                    setLocationRequest.Block = false;
                    setLocationRequest.Callback += delegate(IDictionary<string, object> setLocationResponse)
                    {
                        PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
                        if (setLocationResponse.ContainsKey("slots") && setLocationResponse["slots"] != null && myPlayer != null)
                        {
                            myPlayer.SetOfferSlots(dstTownID_, int.Parse(setLocationResponse["slots"].ToString()));
                        }
                        if (setLocationResponse.ContainsKey("event") && setLocationResponse["event"] != null)
                        {
                            var eventSet = setLocationResponse["event"] as IDictionary;
                            if (eventSet != null)
                            {
                                TimelineDataHelper.AddTimelineToReceiveTimelines(eventSet, false);
                            }
                        }

                        // The local location switches as soon as set-location answers, before the
                        // town data is requested. The callback of that second request ends the
                        // sequence at step 60.
                        TownData.Town.CurrentLocation = dstTownID_;
                        var getTownRequest = NetRequestFactory.BuildGetTownRequest(dstTownID_);
                        getTownRequest.Block = false;
                        getTownRequest.Callback += delegate(IDictionary<string, object> getTownResponse)
                        {
                            ChangePrimaryStep(60);
                        };
                        NetServiceLocator.GetService().SendRequest(getTownRequest);
                        ChangePrimaryStep(52);
                    };
                    NetServiceLocator.GetService().SendRequest(setLocationRequest);
                    ChangePrimaryStep(51);
                }
                else
                {
                    ChangePrimaryStep(60);
                }
                break;
            case 51:
            case 52:
                // Wait for query of the travel process
                break;
            case 60:
                // Step 60 is terminal because it sets no other step, so every later call returns
                // true.
                isFinish = true;
                break;
            }
            return isFinish;
        }

        /// <summary>
        /// Process for secondary net communication in a result scene.
        /// </summary>
        private bool ProcResultNet2()
        {
            bool isFinish = false;
            switch (secStep_)
            {
            case 0:
                // This is the same player ID check as the primary sequence: without a valid ID,
                // the sequence ends at step 20.
                if (!GameSave.IsPlayerIDValid())
                {
                    ChangeSecondaryStep(20);
                    break;
                }
                ChangeSecondaryStep(1);
                break;
            case 1:
                // Query the shop information of the result destination town
                string resultTownID = GetReturnTownID();
                // The blacksmith shop for the return town's type is requested only when no valid
                // data exists for it. That request has no callback, and the sequence moves to step
                // 10 at once, so its completion is not part of the finish condition.
                if (!string.IsNullOrEmpty(resultTownID))
                {
                    TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID(resultTownID);
                    string shopID = ShopDataHelper.GetShopID(townInfo.townType, SpotType.Blacksmith);
                    if (!ShopData.ValidDataExists(shopID))
                    {
                        NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildGetShopRequest(shopID));
                    }
                }
                ChangeSecondaryStep(10);
                break;
            case 10:
                // Query the person of the result destination town
                if (isDeferNet_)
                {
                    break;
                }
                // This point is reached once isDeferNet_ is false, the same hold as step 30 of the
                // primary sequence. The players at the return town are fetched and parsed in the
                // callback, which ends the sequence at step 20; step 11 waits until then.
                string townID = GetReturnTownID();
                var request = NetRequestFactory.BuildGetPlayersInLocationRequest(GameSave.PlayerID, townID);
                request.Block = false;
                request.Callback += delegate(IDictionary<string, object> response)
                {
                    PlayerDataHelper.ParseGetPlayersInLocation(response);
                    ChangeSecondaryStep(20);
                };
                NetServiceLocator.GetService().SendRequest(request);
                ChangeSecondaryStep(11);
                break;
            case 11:
                // Wait for query of the person in a town
                break;
            case 20:
                isFinish = true;
                break;
            }
            return isFinish;
        }
    }
}
