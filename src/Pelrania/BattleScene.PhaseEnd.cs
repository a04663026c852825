/*
 * Runs the end of each battle turn as a step machine that is called again and again: ProcEndPhase
 * reads the current step and runs one case. Each case either finishes at once or waits until auto
 * battle is on, phaseCount_ reaches 30 or 60, or the log timeline is empty. It then picks the next
 * step with ChangePhaseStep. Along the way it applies damage and healing from status ailments,
 * knocks out actors at zero HP, revives knocked-out actors that hold Reraise, ticks turn counters,
 * removes monsters and arena orbs that stayed knocked out, and decides win, loss or turn limit.
 * Otherwise it advances the turn index and goes back to the Start phase. DungeonMng's Recorder and
 * LocalRecorder are fed at each event, and the helper methods cover start-of-battle records, arena
 * tactics and drop outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pelrania
{
    public partial class BattleScene {

		// 1行動更新
		private void ProcEndPhase()
		{
			// 進行
			int step = GetPhaseStep();
			// Step order: 0 goes to 1 only when HP changed, otherwise to 10. Steps 1 to 5 handle
			// knockouts and revives. 10 always ticks counters. 20/21 and 30/31 handle removal.
			// STEP_PRE either ends the battle through 41 and 42 or moves to STEP_PHYSICAL, which
			// starts the next turn.
			switch( step ) {
				case 0:     // 状態異常
                {
                    // The loop below writes each actor's party and slot into actionInfo_ before
                    // processing it, so the target fields always name the actor being handled.
                    actionInfo_.Clear();
					// isDamaged records any HP change or curse this step. isHealed is set when
					// ProcessStatusAilments reports a change whose isHeal came back false, and it
					// picks the damage sound below. isSpoiled records a mature sentence or
					// punishment.
					bool isDamaged = false;
					bool isHealed = false;
                    bool isSpoiled = false;
					// Party 0 is the avatar side with avatarNum_ slots, and party 1 is the enemy
					// side with enemyNum_ slots. The same double loop is used by every step below.
					for( int i = 0; i < 2; ++i ) {
                        int actorNum = i == 0 ? avatarNum_ : enemyNum_;
						for( int j = 0; j < actorNum; ++j ) {
							// ダメージ
                            actionInfo_.targetPartyIndex = i;
                            actionInfo_.targetCharaIndex = j;
                            IBattleActor actor = GetActorByIndex( i, j );
                            bool isHeal = false;
							// Returns true only for an Alive actor holding Burn, Poison, Scar,
							// Regen or an expiring Note, even if the net amount is zero.
							if( ProcessStatusAilments( i, j, actor, out isHeal ) ) {
								isDamaged = true;
                                if( !isHeal ) {
                                    isHealed = true;
                                }
							}

                            // A mature sentence or punishment is only checked on actors still
                            // Alive. It drops HP by the actor's full current HP, which leaves it
                            // at zero for the knockout check in step 1.
                            if (actor.GetBattleStatus().AliveState == BattleAliveState.Alive)
                            {
                                if (HasMatureSentenceStatus(actor)
                                    || HasMaturePunishmentStatus(actor))
                                {
                                    // When HP is already zero or below, no adjustment is applied,
                                    // but the curse effect and both flags below are still set.
                                    if (actor.GetHp() > 0)
                                    {
                                        ApplyDamageOrHeal(actor, -actor.GetHp(), false, true);
                                    }

                                    // The effect is placed with GetTargetEffectPos, which runs
                                    // while actionInfo_ targets this actor.
                                    PlayEffect(EffectID.effect_CurseSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale());

                                    isDamaged = true;
                                    isSpoiled = true;
                                }
                            }
						}
					}

                    // The curse sound takes priority over the damage sound. A turn with only heals
                    // plays neither here.
                    if (isSpoiled)
                    {
                        PlaySound("SD_CURSE01", false);
                    }
                    else if (isHealed)
                    {
                        PlaySound("DMG01", false);
                    }

					// 次へ
					if( isDamaged ) {
						// Step 1 is needed because damage may have left actors at zero HP that
						// must be knocked out.
						ChangePhaseStep( 1 );
					} else {
						// With no HP change there can be no new knockout, so the knockout, revive
						// and log steps are skipped.
						ChangePhaseStep( 10 );
					}
					break;
				}
				// Nothing happens until auto battle is on or phaseCount_ reaches 60. Then the
				// whole scan runs at once.
				case 1:     // 状態異常警告
					// 全滅待機
					if( IsAutoBattle() || phaseCount_ >= 60f ) {
						// 倒れている敵がいたら死亡音
						bool battleResult = false;
						// The death sound is played once after the loop, however many monsters
						// fell.
						bool playSeDeath01 = false;
						for( int i = 0; i < 2; ++i ) {
							int actorNum = i == 0 ? avatarNum_ : enemyNum_;
							for( int j = 0; j < actorNum; ++j ) {
								actionInfo_.targetPartyIndex = i;
								actionInfo_.targetCharaIndex = j;
                                IBattleActor actor = GetActorByIndex(i, j);
                                bool isAvatarSide = (i == 0);
                                bool isPlayer = (actor is PlayerData);
                                ActorInfo actorInfo = isAvatarSide ? avatarInfoes_[j] : enemyInfoes_[j];
                                // Only actors that are still Alive are converted, so an actor
                                // already at Knockout is never defeated twice.
                                if (actor.GetBattleStatus().AliveState == BattleAliveState.Alive && actor.GetHp() <= 0)
                                {
                                    actor.GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
                                    // When the regulation flag is set, a knocked-out actor's
                                    // pending skill choice is cancelled.
                                    if (BattleUty.GetBattleRegulation().resetSelectOnKnockout_) {
                                        CancelSkillSelect(actor);
                                    }
                                    // An orb at Alive only drops to Knockout. Any other orb state
                                    // is pushed straight to Vanish. Example: an actor revived
                                    // earlier with its orb at SeriousWeakness loses the orb on
                                    // this second knockout.
                                    if (actor.GetBattleStatus().OrbState == BattleOrbState.Alive)
                                    {
                                        actor.GetBattleStatus().ChangeOrbState(BattleOrbState.Knockout);
                                    }
                                    else
                                    {
                                        // In the arena, a player's defeat goes to Recorder only
                                        // when its orb really goes to Vanish, and only if it was
                                        // not already vanished.
                                        if (actor.GetBattleStatus().OrbState != BattleOrbState.Vanish && IsArena() && isPlayer)
                                        {
                                            // Player defeats pass -1 as the slot argument, while
                                            // monsters pass j (see the LocalRecorder call for
                                            // monsters below).
                                            DungeonMng.GetInstance().Recorder.Defeat(isAvatarSide, isPlayer, actor, -1, false, false, false);
                                        }
                                        actor.GetBattleStatus().ChangeOrbState(BattleOrbState.Vanish);
                                    }
                                    SetupOrbAnim(actorInfo.model, actor);

                                    if (isPlayer)
                                    {
                                        if (!IsArena())
                                        {
                                            // Outside the arena, a player's defeat goes to
                                            // Recorder at knockout time. In the arena it goes
                                            // there only when the orb vanishes, above or in step
                                            // 31.
                                            DungeonMng.GetInstance().Recorder.Defeat(isAvatarSide, isPlayer, actor, -1, false, false, false);
                                        }
                                        DungeonMng.GetInstance().LocalRecorder.Defeat(isAvatarSide, isPlayer, actor, -1, false, false, false);
                                        StartModelAnim(i, j, BattleModel.AnimType.Down);
                                    }
                                    else
                                    {
                                        // A monster's defeat goes only to LocalRecorder here. Its
                                        // Recorder.Defeat call comes in step 21, when it vanishes
                                        // and its Collected, Overkill and Finished flags are
                                        // known.
                                        DungeonMng.GetInstance().LocalRecorder.Defeat(isAvatarSide, isPlayer, actor, j, false, false, false);
                                        StartModelAnim(i, j, BattleModel.AnimType.Down);
                                    }

                                    SetupDefeatLog(i, j);

                                    // Experience is given only for non-player actors on the enemy
                                    // side.
                                    if (!isAvatarSide && !isPlayer)
                                    {
                                        // Missing monster data yields 0 experience, which is still
                                        // logged and recorded.
                                        MonsterData monData = BattleUty.GetMonsterData(actor.GetActorID());
                                        int exp = monData != null ? monData.Experience : 0;
                                        float totalExpMagnify = DungeonMng.GetInstance().GetTotalExpMultiplier();
                                        // The product is cut down to an int. Example: Experience
                                        // 25 with multiplier 1.5 gives 37.5, so 37 is gained.
                                        int gainedExp = (int)(exp * totalExpMagnify);

                                        SetupCollectExpLog(i, j, gainedExp, false);

                                        DungeonMng.GetInstance().LocalRecorder.CollectExp(isAvatarSide, isPlayer, actor, gainedExp, false);
                                        // The gain adds to the acquisition totals kept for the
                                        // whole battle.
                                        BattleAcquisitionData.Acquisition.Exp += gainedExp;
                                    }

                                    // Runs once for each actor knocked out in this pass.
                                    ApplyInductionEffects(InductionTiming.Knockout);

                                    battleResult = true;
                                    if (!isPlayer)
									{
                                        // Only monster knockouts trigger the death sound. Player
                                        // knockouts are silent here.
                                        playSeDeath01 = true;
									}
								}
							}
						}
						if (playSeDeath01)
						{
							PlaySound("SD_E_DEATH01", false);
						}

						// 次へ
						if(battleResult) {
							if( log_ != null ) {
								// Auto-move is paused so the new knockout lines stay on screen.
								// Step 2 turns it back on after 30 counts.
								log_.SetLogAutoMove( false );
							}

							// Only turns with a new knockout reach step 4, so Reraise revives are
							// only checked on those turns.
							ChangePhaseStep( 2 );
						} else {
							ChangePhaseStep( 10 );
						}
					}
					// Without this break the case would fall through, and C# requires it anyway.
					break;
				case 2:     // ログ停止
					// ログ停止時間
					if( IsAutoBattle() || phaseCount_ >= 30f ) {
						// ログ再開
						if( log_ != null ) {
							// Step 2 must turn auto-move back on, or step 3 could wait forever on
							// a timeline that never advances.
							log_.SetLogAutoMove( true );
						}

						// 次へ
						ChangePhaseStep( 3 );
					}
					break;
				case 3:     // ログ消去待ち
					// 自動送り待ち
					if( log_ == null || !log_.IsLogTimelineExist() ) {
						// 次へ
						ChangePhaseStep( 4 );
					}
					break;
				case 4:     // 死亡遅延
                {
					// 戦闘不能で再生持ち有りの人は復活
					bool playSoundFlag = false;
					// Every actor at Knockout is checked, not only those knocked out in step 1.
					for( int i = 0; i < 2; ++i ) {
						int actorNum = i == 0 ? avatarNum_ : enemyNum_;
						for( int j = 0; j < actorNum; ++j ) {
							actionInfo_.targetPartyIndex = i;
							actionInfo_.targetCharaIndex = j;
                            IBattleActor actor = GetActorByIndex(i, j);
                            bool isPlayer = (actor is PlayerData);
							ActorInfo actorInfo = i == 0 ? avatarInfoes_[j] : enemyInfoes_[j];

                            bool reboot = false;
							// Reraise is used up before the revive, so each Reraise restores an
							// actor only once.
							if( actor.GetBattleStatus().AliveState == BattleAliveState.Knockout ) {
                                if (actor.GetBattleStatus().HasStatus(StatusEffect.Reraise))
                                {
                                    actor.GetBattleStatus().ClearStatus(StatusEffect.Reraise, false);

                                    reboot = true;
                                }
                            }

                            if (reboot)
                            {
                                actor.GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);
                                // A revived actor whose orb is not gone restarts at
                                // SeriousWeakness. Step 30 then raises it one stage each time it
                                // has counted a turn, to Weakness and then back to Alive.
                                if (actor.GetBattleStatus().OrbState != BattleOrbState.Vanish)
                                {
                                    actor.GetBattleStatus().ChangeOrbState(BattleOrbState.SeriousWeakness);
                                    SetupOrbAnim(actorInfo.model, actor);
                                }
                                // Players return to the battle-idle pose and monsters to their
                                // plain wait pose.
                                if (isPlayer)
                                {
                                    StartModelAnim(i, j, BattleModel.AnimType.BattleWait);
                                }
                                else
                                {
                                    StartModelAnim(i, j, BattleModel.AnimType.Wait);
                                }

                                PlayEffect(EffectID.effect_CureStatusSingle, GetEffectPosByIndex(i, j), UnityEngine.Vector3.zero, GetEffectScale());

                                // ApplyRevive is called after the state, orb and pose are reset
                                // for this actor.
                                ApplyRevive(i, j, actor, null);

                                playSoundFlag = true;
                            }
						}
					}
					if( playSoundFlag ) {
						// One heal sound covers all revives in this pass.
						PlaySound("SD_HEAL02", false);
					}

					// 次へ
					ChangePhaseStep( 5 );
					// Step 5 always follows, even with no revive, and waits for any revive log to
					// clear.
					break;
                }
				case 5: // 復活ログ削除待ち
					// ログ消去待ち
					if( log_ == null || !log_.IsLogTimelineExist() ) {
						// 次へ
						ChangePhaseStep( 10 );
					}
					break;
				case 10:    // 付着残りカウント
					// Counters are ticked for every slot, including actors at Knockout or Vanish,
					// so the turn counts used in steps 20 and 30 keep growing.
					for( int i = 0; i < 2; ++i ) {
						int actorNum = i == 0 ? avatarNum_ : enemyNum_;
						for( int j = 0; j < actorNum; ++j ) {
                            IBattleActor actor = GetActorByIndex(i, j);

                            BattleAliveState aliveState = actor.GetBattleStatus().AliveState;
                            // 生存中又は逃亡状態ならばスキルを進行
                            if (aliveState == BattleAliveState.Alive || aliveState == BattleAliveState.Flee)
                            {
                                // Actors that are knocked out or vanished do not advance their
                                // skills.
                                actor.GetActionStatus().TickActionAll(1);
                            }

							// 逃亡なら状態カウント増加処理は行わない
                            if (aliveState != BattleAliveState.Flee)
							{
								// Punishment is left out of the tick when the actor has not acted
								// this turn, so it only counts down on turns when the actor acted.
								List<StatusEffect> ignoreStatusEffect = new List<StatusEffect>();
								if (!actor.GetActionStatus().ActionDone)
                                {
                                    ignoreStatusEffect.Add(StatusEffect.Punishment);
                                }
								// Ticking can expire statuses, so HP is fixed right after it for
								// the next checks.
								actor.GetBattleStatus().TickStatusAll(1, false, null, ignoreStatusEffect);

                                // 行動後にHPが0になったら判定のため固定
                                actor.FixHp(false);
							}

							// 無効カウント
							actor.GetBattleStatus().TickAliveStateTurn(1);
                            // These turn counts feed the removal checks: AliveStateTurnCount in
                            // step 20 and OrbStateTurnCount in step 30.
                            actor.GetBattleStatus().TickOrbStateTurn(1);
						}
					}

					// 次へ
					ChangePhaseStep( 20 );
					// Step 20 always follows and decides for itself whether any removal is due.
					break;
				case 20:    // 置き去り警告
					// 置き去り敵がいる？
					bool isNeglect = false;
					for( int i = 0; i < 2; ++i ) {
						int actorNum = i == 0 ? avatarNum_ : enemyNum_;
						for( int j = 0; j < actorNum; ++j ) {
							IBattleActor actor = GetActorByIndex( i, j );

							bool isPlayer = (actor is PlayerData);
                            // This condition must match the one in step 21 exactly, or the fade
                            // would pick different actors from those that triggered the warning.
                            if (!isPlayer && actor.GetBattleStatus().AliveState == BattleAliveState.Knockout && actor.GetBattleStatus().AliveStateTurnCount >= 2) {
								isNeglect = true;
							}
						}
					}

					// 警告 or スキップ
					if(isNeglect) {
						// Step 21 runs its fade on later calls. The warning sound plays once as
						// the step changes.
						ChangePhaseStep( 21 );
						PlaySound( "SD_E_DEATH02", false );
					} else {
						// With no monster to remove, orb checks follow directly.
						ChangePhaseStep( 30 );
					}
					break;
				case 21:    // 置き去り発生
					// アニメーション進行値
					float progress;
					// progress runs from 0 to 1 over 60 counts. Example: phaseCount_ 30 gives 0.5,
					// and anything at or above 60 gives 1.
					if( phaseCount_ >= 60f ) {
						progress = 1f;
					} else {
						progress = phaseCount_ / 60f;
					}

					// 置き去り敵を透明にしながら落とす
					for( int i = 0; i < 2; ++i ) {
						int actorNum = i == 0 ? avatarNum_ : enemyNum_;
						for( int j = 0; j < actorNum; ++j ) {
							IBattleActor actor = GetActorByIndex( i, j );

							bool isAvatarSide = (i == 0);
							bool isPlayer = (actor is PlayerData);
							ActorInfo actorInfo = isAvatarSide ? avatarInfoes_[j] : enemyInfoes_[j];

                            // Actors that qualify fade through vanishRatio every call until the
                            // step ends.
                            if (!isPlayer && actor.GetBattleStatus().AliveState == BattleAliveState.Knockout && actor.GetBattleStatus().AliveStateTurnCount >= 2) {
								// Only the ratio is set here. Drawing the fade is left to whatever
								// reads actorInfo.vanishRatio.
								actorInfo.vanishRatio = progress;

                                if (IsAutoBattle() || phaseCount_ >= 60f)
                                {
                                    // Once at Vanish, the actor no longer matches the Knockout
                                    // checks in steps 20, 21 or STEP_PRE.
                                    actor.GetBattleStatus().ChangeAliveState(BattleAliveState.Vanish);

                                    // Recorder gets the monster's final drop flags. HandleItemDrop
                                    // sets Collected and Overkill while a drop succeeds.
                                    DungeonMng.GetInstance().Recorder.Defeat( isAvatarSide, isPlayer, actor, j, actor.Collected, actor.Overkill, actor.Finished );

                                    #region ---ターゲット実行処理
                                    // The mark is cleared when it points at a party other than 0
                                    // and at this slot j, so a vanished monster does not stay
                                    // marked.
                                    if (actionInfo_.markedPartyIndex != 0
                                        && actionInfo_.markedCharaIndex == j)
                                    {
                                        // ターゲット対象を初期化
                                        actionInfo_.markedCharaIndex = -1;
                                    }
                                    #endregion
                                }
                            }
						}
					}

					// 次へ
                    if (IsAutoBattle() || phaseCount_ >= 60f)
					{
						// The step ends on the same call that vanishes the actors, so each actor
						// is vanished and recorded once.
						ChangePhaseStep( 30 );
					}
					// Before the count reaches 60, the step repeats each call and only updates the
					// fade ratio.
					break;
				case 30:    // 置き逃げ待機
					// 置き逃げ敵がいる？
					bool isNeglectOrbState = false;
					for( int i = 0; i < 2; ++i ) {
						int actorNum = i == 0 ? avatarNum_ : enemyNum_;
						for( int j = 0; j < actorNum; ++j ) {
							IBattleActor actor = GetActorByIndex( i, j );

							bool isPlayer = (actor is PlayerData);
							ActorInfo actorInfo = i == 0 ? avatarInfoes_[j] : enemyInfoes_[j];

							BattleOrbState orbState = actor.GetBattleStatus().OrbState;
							// Each orb moves at most one stage per end phase, because the branches
							// below are exclusive.
							int orbStateTurnCount = actor.GetBattleStatus().OrbStateTurnCount;
                            // Outside the arena, or for monsters, a knocked-out orb vanishes here
                            // at once with no animation step.
                            if (orbState == BattleOrbState.Knockout && orbStateTurnCount >= 2)
                            {
                                if (IsArena() && isPlayer)
                                {
                                    // 置き去り有り
                                    isNeglectOrbState = true;
                                }
                                else
                                {
                                    // The orb model is set up again after every orb state change,
                                    // so the model follows the state.
                                    actor.GetBattleStatus().ChangeOrbState(BattleOrbState.Vanish);
                                    SetupOrbAnim(actorInfo.model, actor);
                                }
                            }
                            else if (orbState == BattleOrbState.Weakness && orbStateTurnCount >= 1)
							{
								// Weakness heals back to Alive after one counted turn.
								actor.GetBattleStatus().ChangeOrbState(BattleOrbState.Alive);
								SetupOrbAnim(actorInfo.model, actor);
							}
							else if (orbState == BattleOrbState.SeriousWeakness && orbStateTurnCount >= 1)
							{
								// SeriousWeakness eases to Weakness after one counted turn, so
								// full recovery takes two steps.
								actor.GetBattleStatus().ChangeOrbState(BattleOrbState.Weakness);
								SetupOrbAnim(actorInfo.model, actor);
							}
						}
					}

					// 警告 or スキップ
					if(isNeglectOrbState) {
						ChangePhaseStep( 31 );
						PlaySound( "SD_E_DEATH02", false );
					} else {
						// With no orb to animate, the win and loss check follows directly.
						ChangePhaseStep( STEP_PRE );
					}
					// The sound for step 31 is played here once, as the step changes.
					break;
				case 31:    // 置き逃げ発生
					// アニメーション進行値
					float addProgress;
					// Same 0 to 1 curve over 60 counts as in step 21.
					if( phaseCount_ >= 60f ) {
						addProgress = 1f;
					} else {
						addProgress = phaseCount_ / 60f;
					}

					// 置き逃げ敵をアイテムを落としながら消す
					for( int i = 0; i < 2; ++i ) {
						int actorNum = i == 0 ? avatarNum_ : enemyNum_;
						for( int j = 0; j < actorNum; ++j ) {
							IBattleActor actor = GetActorByIndex( i, j );

							bool isAvatarSide = (i == 0);
							bool isPlayer = (actor is PlayerData);
							ActorInfo actorInfo = i == 0 ? avatarInfoes_[j] : enemyInfoes_[j];

							// Only arena players are checked, matching the condition that set
							// isNeglectOrbState in step 30.
							if( IsArena() && isPlayer ) {
                                BattleOrbState orbState = actor.GetBattleStatus().OrbState;
                                int orbStateTurnCount = actor.GetBattleStatus().OrbStateTurnCount;
								// orbState is read before the change below, so the Recorder check
								// inside still sees Knockout.
								if( orbState == BattleOrbState.Knockout && orbStateTurnCount >= 2 ) {
									// itemRatio shrinks from 1 toward 0. Example: phaseCount_ 45
									// gives 0.25.
									actorInfo.itemRatio = 1f - addProgress;

                                    if (IsAutoBattle() || phaseCount_ >= 60f)
                                    {
                                        if (orbState != BattleOrbState.Vanish && IsArena() && isPlayer)
                                        {
                                            // Records the arena player's defeat at the moment its
                                            // orb is lost, like the arena branch in step 1.
                                            DungeonMng.GetInstance().Recorder.Defeat(isAvatarSide, isPlayer, actor, -1, false, false, false);
                                        }
                                        actor.GetBattleStatus().ChangeOrbState(BattleOrbState.Vanish);
                                        // Each orb change is followed by a model setup.
                                        SetupOrbAnim(actorInfo.model, actor);
                                    }
                                }
							}
						}
					}

					// 次へ
                    if (IsAutoBattle() || phaseCount_ >= 60f)
                    {
						// The win and loss check runs only after the drop animation has finished.
						ChangePhaseStep( STEP_PRE );
					}
					break;
				// isAllDead starts true and is cleared by any ally still standing. isAnyEnemy
				// starts false and is set by any opponent still standing.
				case STEP_PRE:     // 勝敗判定
				{

						// 味方が全滅したか
						bool isAllDead = true;

						// 敵が1体いる？
						bool isAnyEnemy = false;
						// Arena players count as standing until their orb vanishes. Other players
						// count while Alive or Fled. Monsters count while Alive or Knockout, so a
						// downed monster that has not vanished still blocks victory.
						for( int i = 0; i < 2; ++i ) {
							int actorNum = i == 0 ? avatarNum_ : enemyNum_;
							for( int j = 0; j < actorNum; ++j ) {
								IBattleActor actor = GetActorByIndex( i, j );

								bool isPlayer = (actor is PlayerData);
                                BattleAliveState aliveState = actor.GetBattleStatus().AliveState;
                                if (isPlayer && IsArena())
                                {
                                    BattleOrbState orbState = actor.GetBattleStatus().OrbState;
                                    if (i == 0)
                                    {
                                        // Example: an arena ally that is knocked out with its orb
                                        // at Knockout still keeps isAllDead false.
                                        isAllDead &= (orbState == BattleOrbState.Vanish);
                                    }
                                    else
                                    {
                                        isAnyEnemy |= (orbState != BattleOrbState.Vanish);
                                    }
                                }
                                else if (isPlayer)
                                {
                                    // A fled player counts as remaining, so fleeing alone does not
                                    // make the side count as wiped out.
                                    bool isRemaining = (aliveState == BattleAliveState.Alive || aliveState == BattleAliveState.Flee);
                                    if (i == 0)
                                    {
                                        isAllDead &= !isRemaining;
                                    }
                                    else
                                    {
                                        isAnyEnemy |= isRemaining;
                                    }
                                }
                                else if (aliveState == BattleAliveState.Alive || aliveState == BattleAliveState.Knockout)
                                {
                                    if (i == 0)
                                    {
                                        isAllDead = false;
                                    }
                                    else
                                    {
                                        isAnyEnemy = true;
                                    }
                                    // The break only leaves the loop for this party. The flag it
                                    // has just set already decides the result for that side, so
                                    // the slots it skips would not change it.
                                    break; // 1体でも残っているモンスターがいれば判定を終了
                                }
							}
						}

						// 敗北？
						if (isAllDead || (GetAllyAliveNum() == 0 && GetAllyFleeNum() == 0))
						{
							// Loss is checked first, so a wiped-out side loses even when there are
							// no enemies left.
							SetBattleResult( BattleResult.Lose );
							//Loseログ
							SetupLoseBattleLog();

                            // Both recorders close the battle as a loss.
                            DungeonMng.GetInstance().Recorder.EndBattle(false);
                            DungeonMng.GetInstance().LocalRecorder.EndBattle(false);

							// Every result path goes through step 41, which waits for the log
							// before ending the battle.
							ChangePhaseStep(41);
						}
						// 勝利？
						else if( isAnyEnemy == false || GetAllyFleeNum() > 0 )
						{
							// Any fled ally ends the battle as a win of type Flee, even with
							// enemies remaining.
							SetBattleResult( BattleResult.Win );
                            //Win,Flee用のログを設定しておく
                            if ( GetAllyFleeNum() > 0 ) {
                                // A flee closes both recorders with FleeBattle instead of
                                // EndBattle.
                                SetBattleWinType(BattleWinType.Flee);
                                SetupFleeBattleLog();
                                DungeonMng.GetInstance().Recorder.FleeBattle();
                                DungeonMng.GetInstance().LocalRecorder.FleeBattle();
                            } else {
                                SetBattleWinType(BattleWinType.Normal);
                                SetupWinBattleLog();
                                DungeonMng.GetInstance().Recorder.EndBattle(true);
                                DungeonMng.GetInstance().LocalRecorder.EndBattle(true);
                            }

                            // The same win sound plays for both win types.
                            PlaySound("win01", false);

                            ChangePhaseStep(41);
						}
                        // ターン制限越え
                        else if (DungeonMng.GetInstance().GetCurrentBattleData().TurnLimit > 0
                            && DungeonMng.GetInstance().GetCurrentTurnIndex() >= DungeonMng.GetInstance().GetCurrentBattleData().TurnLimit - 1)
                        {
							// The turn index counts from 0, so with TurnLimit 5 the battle is lost
							// when the index reaches 4, at the end of the fifth turn. A TurnLimit
							// of 0 or less disables the check.
							SetBattleResult( BattleResult.Lose );
							//Loseログ
							SetupExceedTurnLimitLog();
							// The flag marks a loss caused by the turn limit rather than a
							// wipe-out.
							isExceedTurnLimit_ = true;

                            DungeonMng.GetInstance().Recorder.EndBattle(false);
                            DungeonMng.GetInstance().LocalRecorder.EndBattle(false);

                            ChangePhaseStep(41);
                    	}
						// 通常
						else
						{
							// 次へ
							ChangePhaseStep( STEP_PHYSICAL );
						}
						// Ends the braced case block. Each branch above has already chosen the
						// next step.
						break;
				}
				case 41:    // 死亡ログ削除待ち
					// ログ消去待ち
					if( log_ == null || !log_.IsLogTimelineExist() ) {
						// The battle is flagged as over only after the result log has cleared.
						SetBattleEnd( true );
						ChangePhaseStep( 42 );
					}
					// Until the log clears, the step repeats each call.
					break;
				case 42:    // 戦闘終了（つまり、何もしない
					// Step 42 is the final state. Nothing is done, so each later call ends at
					// once.
					break;
				case STEP_PHYSICAL:		// 肉体誘導
					// 進行値
					DungeonMng.GetInstance().SetCurrentTurnIndex(DungeonMng.GetInstance().GetCurrentTurnIndex() + 1);
					// The turn count in BattleMng is taken from DungeonMng right after the
					// increase.
					BattleMng.GetInstance().SetTurn(DungeonMng.GetInstance().GetCurrentTurnIndex());

					// 次へ
					ChangePhase( BattleMng.Phase.Start );
					// The end phase hands control to the Start phase, which begins the next turn.
					break;
			}
		}

        #region Setup

        /// <summary>戦闘開始時の戦績情報をセットアップします.</summary>
        private void RecordStartBattle()
        {
            // Runs only on the first turn of a battle. RecordStartTurn skips its own BeginTurn on
            // that turn, because the call is made here.
            if (DungeonMng.GetInstance().GetCurrentTurnIndex() == 0)
            {
                int currentBattleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
                // Catches the recorder up to the current battle one battle at a time. The loop
                // body never changes BattleIndex, so the loop ends only if Recorder.BeginBattle
                // advances it.
                while (DungeonMng.GetInstance().Recorder.BattleIndex <= currentBattleIndex)
                {
                    int battleIndex = DungeonMng.GetInstance().Recorder.BattleIndex;
                    // Example: the recorder is at 0, the current battle is 2, and the floors are
                    // 1, 1, 2. Pass 0 begins a floor and a battle, pass 1 only a battle, and pass
                    // 2 a new floor and a battle.
                    if (battleIndex == 0)
                    {
                        DungeonMng.GetInstance().Recorder.BeginFloor();
                        DungeonMng.GetInstance().LocalRecorder.BeginFloor();
                    }
                    if (battleIndex > 0)
                    {
                        // A new floor is begun only when the floor number goes up from the
                        // previous battle's data.
                        if(DungeonMng.GetInstance().GetBattleData(battleIndex).Floor > DungeonMng.GetInstance().GetBattleData(battleIndex - 1).Floor) {
                            DungeonMng.GetInstance().Recorder.BeginFloor();
                            DungeonMng.GetInstance().LocalRecorder.BeginFloor();
                        }
                    }
                    DungeonMng.GetInstance().Recorder.BeginBattle();
                    DungeonMng.GetInstance().LocalRecorder.BeginBattle();
                }
                DungeonMng.GetInstance().Recorder.BeginTurn();
                DungeonMng.GetInstance().LocalRecorder.BeginTurn();
                // The start status of each avatar is recorded into both recorders. With no avatar
                // infos this is skipped.
                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; ++i)
                    {
                        DungeonMng.GetInstance().Recorder.BattleStartStatus(avatarInfoes_[i].actor);
                        DungeonMng.GetInstance().LocalRecorder.BattleStartStatus(avatarInfoes_[i].actor);
                    }
                }
                // Only LocalRecorder gets BeginCombat, and it is called after the turn and start
                // statuses are recorded.
                DungeonMng.GetInstance().LocalRecorder.BeginCombat();
            }
        }

        /// <summary>ターン開始時の戦績情報をセットアップします.</summary>
        private void RecordStartTurn()
        {
            // The first turn's BeginTurn was already made by RecordStartBattle, so it is not
            // repeated here. StartTurn is called on every turn.
            if (DungeonMng.GetInstance().GetCurrentTurnIndex() != 0)
            {
                DungeonMng.GetInstance().Recorder.BeginTurn();
                DungeonMng.GetInstance().LocalRecorder.BeginTurn();
            }
            DungeonMng.GetInstance().Recorder.StartTurn();
            DungeonMng.GetInstance().LocalRecorder.StartTurn();
        }

        /// <summary>初ターンの敵の出方を決定します.</summary>
        private void SetupTactics()
        {
            // Only on the first turn of an arena battle.
            if (DungeonMng.GetInstance().GetCurrentTurnIndex() == 0 && IsArena())
            {
                // The integer overload of Random.Range excludes its upper bound, so the tactics
                // value is 0, 1 or 2.
                DungeonMng.GetInstance().SetEnemyTactics(UnityEngine.Random.Range(0, 3));
            }
        }

        #endregion

        #region ProcEndPhase内用

        /// <summary>状態異常によるダメージ・回復を処理します.</summary>
        private bool ProcessStatusAilments(int partyIndex, int charaIndex, IBattleActor actor, out bool isHealed)
        {
            // damageSum uses a sign convention: negative means damage and positive means healing.
            // It adds up every status before a single ApplyDamageOrHeal call.
            bool isChanged = false;

            isHealed = false;

            // Actors that are not Alive take no status damage, and isHealed stays false.
            if (actor.GetBattleStatus().AliveState != BattleAliveState.Alive)
            {
                return false;
            }

            int damageSum = 0;
            // hasHateStatus means at least one damaging status was present, even if its amount was
            // cut to zero.
            bool hasHateStatus = false;
            bool hasRegenStatus = false;

            #region 火傷
            if (actor.GetBattleStatus().HasStatus(StatusEffect.Burn))
            {
                int value = actor.GetBattleStatus().GetCombinedValue(StatusEffect.Burn);
                // Scaled by the fire damage ratio and cut down to an int. Example: value 40 with
                // ratio 1.5 gives 60 damage.
                value = (int)(value * GetAttackTypeDamageMagnifyRatio(actor, SkillElement.Fire));
                damageSum -= value;
                hasHateStatus = true;
            }
            #endregion

            #region 毒
            if (actor.GetBattleStatus().HasStatus(StatusEffect.Poison))
            {
                int percent = actor.GetBattleStatus().GetCombinedPercent(StatusEffect.Poison);
                int hp = actor.GetHp();
                // The product is cut to an int before the integer division by 100. Example: 250 HP
                // at 10 percent with ratio 1.0 gives 2500 / 100 = 25 damage.
                damageSum -= (int)(hp * percent * GetAttackTypeDamageMagnifyRatio(actor, SkillElement.Poison)) / 100;
                hasHateStatus = true;
            }
            #endregion

            #region 呪怨
            if (actor.GetBattleStatus().HasStatus(StatusEffect.Scar))
            {
                int value = actor.GetBattleStatus().GetCombinedValue(StatusEffect.Scar);
                // Scaled by the curse ratio in the same way as Burn.
                value = (int)(value * GetAttackTypeDamageMagnifyRatio(actor, SkillElement.Curse));
                damageSum -= value;
                hasHateStatus = true;
            }
            #endregion

            #region 再生(回復)
            if (actor.GetBattleStatus().HasStatus(StatusEffect.Regen))
            {
                int value = actor.GetBattleStatus().GetCombinedValue(StatusEffect.Regen);
                // Regen is not scaled and counters the damage above.
                damageSum += value;
                hasRegenStatus = true;
            }
            #endregion

            #region 見せ札
            if (actor.GetBattleStatus().HasStatus(StatusEffect.Note))
            {
                // The status list is copied with ToList before the loop over it.
                var statusList = actor.GetBattleStatus().GetStatusList(StatusEffect.Note).ToList();
                foreach (StatusInfo noteStatus in statusList)
                {
                    // Only Note entries with one turn or less left deal their value, and each
                    // entry is added separately.
                    if (noteStatus.RestTurnNum <= 1)
                    {
                        int value = noteStatus.GetValue();
                        damageSum -= value;
                        hasHateStatus = true;
                    }
                }
            }
            #endregion

            // Returns false when none of these statuses applied, so the caller sees no change.
            if (hasHateStatus || hasRegenStatus)
            {
                // Full HP is checked before the change, so a heal on an actor already at full HP
                // is applied but not logged or recorded.
                bool isAlreadyFullHp = (actor.GetHp() >= actor.GetTotalMaxHp());
                bool isHeal;
                if (damageSum > 0)
                {
                    isHeal = true;
                }
                else if (damageSum < 0)
                {
                    isHeal = false;
                }
                else
                {
                    // At a net zero, the result is treated as a heal only with Regen alone.
                    // Example: Burn 30 against Regen 30 gives 0, which is logged and recorded as 0
                    // damage.
                    isHeal = !hasHateStatus;
                }
                ApplyDamageOrHeal(actor, damageSum, isHeal, false);

                bool isAvatarSide = (partyIndex == 0);
                bool isPlayer = (actor is PlayerData);
                if (isHeal)
                {
                    if (!isAlreadyFullHp)
                    {
                        SetupHealLog(partyIndex, charaIndex, damageSum);

                        DungeonMng.GetInstance().Recorder.Heal(isAvatarSide, isPlayer, actor, damageSum);
                        DungeonMng.GetInstance().LocalRecorder.Heal(isAvatarSide, isPlayer, actor, damageSum);
                    }
                }
                else
                {
                    // Damage is always logged, as a positive amount by negating damageSum.
                    SetupDamageLog(partyIndex, charaIndex, -damageSum);

                    DungeonMng.GetInstance().Recorder.Damage(isAvatarSide, isPlayer, actor, -damageSum);
                    DungeonMng.GetInstance().LocalRecorder.Damage(isAvatarSide, isPlayer, actor, -damageSum);
                }

                // The caller uses this out value to choose the damage sound.
                isHealed = isHeal;
                isChanged = true;
            }

            return isChanged;
        }

        /// <summary>ドロップ処理です。</summary>
        private void HandleItemDrop(int targetPartyIndex, int targetCharaIndex, bool isActorAlly, bool isOverkill, bool isRare)
        {
            IBattleActor target = GetActorByIndex(targetPartyIndex, targetCharaIndex);
            bool isTargetAvatarSide = (targetPartyIndex == 0);
            bool isTargetPlayer = (target is PlayerData);

            // The drop ID is fetched before the flags change, so GetDropID sees the target's state
            // before the drop.
            string dropId = target.GetDropID(isOverkill, isRare);

            // The target is marked as already collected. Recorder.Defeat in step 21 later reads
            // Collected and Overkill.
            target.CanDrop = false;
            target.Collected = true;
            target.Overkill = isOverkill;

            SetupCollectLog(targetPartyIndex, targetCharaIndex, dropId);

            DungeonMng.GetInstance().LocalRecorder.Collect(isTargetAvatarSide, isTargetPlayer, target, dropId);

            //-------------------
            // 公開済みクエストチェックの為、全アバター側からのアイテム取得を計算
            if (isActorAlly)
            {
                // Drops go to the avatar-side totals when the actor is an ally, and to the
                // enemy-side totals otherwise.
                BattleAcquisitionData.Acquisition.IngredientItems.Add(dropId);
            }
            else
            {
                BattleAcquisitionData.EnemyAcquisition.IngredientItems.Add(dropId);
            }
        }

        /// <summary>ドロップ失敗の処理です。</summary>
        private void HandleItemNotDrop(int targetPartyIndex, int targetCharaIndex, bool isActorAlly, bool isOverkill, bool isRare, bool isDropNone, bool isMug)
        {
            IBattleActor target = GetActorByIndex(targetPartyIndex, targetCharaIndex);
            bool isTargetAvatarSide = (targetPartyIndex == 0);
            bool isTargetPlayer = (target is PlayerData);

            // Only a mug attempt logs and records a miss. Any other failed drop leaves no trace.
            if (isMug)
            {
                SetupCollectMissLog(targetPartyIndex, targetCharaIndex, isDropNone);

                DungeonMng.GetInstance().LocalRecorder.CollectMiss(isTargetAvatarSide, isTargetPlayer, target, isDropNone);
            }
        }

        /// <summary>オーブドロップ処理です。</summary>
        private void HandleOrbDrop(int targetPartyIndex, int targetCharaIndex, bool isActorAlly)
        {
            IBattleActor target = GetActorByIndex(targetPartyIndex, targetCharaIndex);
            bool isTargetAvatarSide = (targetPartyIndex == 0);
            bool isTargetPlayer = (target is PlayerData);

            SetupCollectOrbLog(targetPartyIndex, targetCharaIndex);

            DungeonMng.GetInstance().LocalRecorder.CollectOrb(isTargetAvatarSide, isTargetPlayer, target);

            // -------------------
            // 公開済みクエストチェックの為、全アバター側からのアイテム取得を計算
            if (isActorAlly)
            {
                // Each orb drop adds one to the orb count of the collecting side.
                BattleAcquisitionData.Acquisition.Orb++;
            }
            else
            {
                BattleAcquisitionData.EnemyAcquisition.Orb++;
            }
        }

        /// <summary>オーブドロップ失敗処理です。</summary>
        private void HandleOrbNotDrop(int targetPartyIndex, int targetCharaIndex, bool isActorAlly, bool isDropNone)
        {
            IBattleActor target = GetActorByIndex(targetPartyIndex, targetCharaIndex);
            bool isTargetAvatarSide = (targetPartyIndex == 0);
            bool isTargetPlayer = (target is PlayerData);

            // Unlike the item version, an orb miss is always logged and recorded.
            SetupCollectMissLog(targetPartyIndex, targetCharaIndex, isDropNone);

            DungeonMng.GetInstance().LocalRecorder.CollectMiss(isTargetAvatarSide, isTargetPlayer, target, isDropNone);
        }

        #endregion

        #region SetupActionStatus

        /// <summary>アバター側にスキルバフ、状態異常を付与します.</summary>
        /// <param name="index">アバター側のインデックス.</param>
        /// <param name="skillIndex">使用するスキル画面での選択者のインデックス.</param>
        /// <param name="applySkillID"> 付与したいスキルのID.使用者のスキルではなく強制的に変更したいステータスのIDを入れるとその効果のみ掛ける</param>
        private void SetupAllyActionStatus(int index, int skillIndex, string applySkillID = null, List<ResistCond> resistConds = null, bool isApplyMarking = false)
        {
            // Forwards with the ally flag set and passes every optional argument through.
            SetupActionStatus( true, index, skillIndex, applySkillID, resistConds, isApplyMarking );
        }

        /// <summary>エネミー側にスキルバフ、状態異常を付与します.</summary>
        /// <param name="index">エネミー側のインデックス.</param>
        /// <param name="skillIndex">使用するスキル(こう動く)のインデックス.</param>
        /// <param name="applySkillID"> 付与したいスキルのID.使用者のスキルではなく強制的に変更したいステータスのIDを入れるとその効果のみ掛ける</param>
        private void SetupEnemyActionStatus(int index, int skillIndex, string applySkillID = null)
        {
            // The enemy version passes no resist conditions or marking, so SetupActionStatus uses
            // its own defaults for those.
            SetupActionStatus( false, index, skillIndex, applySkillID );
        }

        #endregion
    }
}
