/*
 * Runs one actor's action at a time as a step machine: each call reads the phase step, does that
 * step's work and moves on with at most one ChangePhaseStep. Step 10 picks the next actor by
 * agility, step 30 resolves the selected skill (including traced skills and the repeat count), and
 * step 40 rebuilds the target list and routes by skill type into the physical, magic, enhance,
 * enfeeble, collect, escape, flee, cut-off, turn or misc branches. All branches share the
 * actionInfo_ record, and the loops overwrite its target fields while walking the candidate list.
 * Steps 150 to 180 repeat the action, settle knockouts and revivals, and then return to step 10,
 * until step 10 finds no actor or no living ally and the end step switches the battle phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania {
	/// <summary>
	/// Battle scene.
	/// Battleシーン.
	/// </summary>
	public partial class BattleScene {
		#region フェーズ

		/// <summary>
		/// アクションフェーズ管理
		/// </summary>
		private void ProcActionPhase() {
			// The step chooses the branch. Steps that animate compare phaseCount_ against fixed
			// thresholds, and in most of them IsAutoBattle() lets the wait pass at once.
			int step = GetPhaseStep();

			switch (step) {
				// Step 0 does no setup of its own and only forwards to actor selection.
				case 0: {
					// 初期化
					ChangePhaseStep(10);
					break;
				}
				case 10: {
					// 行動キャラ選択
					// Select action character
					bool result = false;
					int party_index, chara_index;
					// The out indices are only used when the call returns true. The actor's
					// ActionSelectIndex picks which ActionInfos entry supplies the skill, so
					// ActionInfos must hold an entry at that index.
					if (GetActionCharacterIndexByAgility(out party_index, out chara_index) == true) {
						IBattleActor battle_actor = GetActorByIndex(party_index, chara_index);
						actionInfo_.partyIndex = party_index;
						actionInfo_.charaIndex = chara_index;
						actionInfo_.skillIndex = battle_actor.GetActionStatus().ActionSelectIndex;
						actionInfo_.skillID = battle_actor.GetActionStatus().ActionInfos[actionInfo_.skillIndex].SkillID;
						// orgSkillID starts out equal to skillID. Step 30 may replace skillID with
						// a traced skill, but orgSkillID keeps the skill the actor actually
						// selected, and step 150 stores that one as the last used skill.
						actionInfo_.orgSkillID = actionInfo_.skillID;
						result = true;
					}

					// スキルを使用できるキャラが居ない場合はバトル終了させる
					// If there are no characters that can use the skill, the battle ends
					if (GetAllyAliveNum() == 0) {
						// This check runs after selection, so an actor that was found is still
						// dropped when no ally is alive, and the phase goes to the end branch
						// below.
						result = false;
					}

					if (result == true) {
						bool ally_or_not = IsActorAlly();
						bool player_or_not = IsActorPlayer();
						// The actor accessors read the indices just written into actionInfo_, so
						// they must come after the assignments above.
						IBattleActor actor = GetActor();

						// スキル選択ログ
						// Skill selection log
						SetupUseSkillLog(actionInfo_.partyIndex, actionInfo_.charaIndex, actionInfo_.skillID);

						// スキルを使用した時の記録
						// Record when using the skill
						DungeonMng.GetInstance().Recorder.UseSkill(
							ally_or_not, player_or_not, actionInfo_.skillID, actor, null);
						// Both recorders get the selected skill ID here. If step 30 later swaps in
						// a traced skill, it logs and records the traced ID as well.
						DungeonMng.GetInstance().LocalRecorder.UseSkill(
							ally_or_not, player_or_not, actionInfo_.skillID, actor, null);

						// Auto battle skips the step-forward presentation of steps 20 and 21 and
						// goes straight to skill resolution.
						if (IsAutoBattle() == true) {
							ChangePhaseStep(30);
						} else {
							// ステータス表示でキャラ名とスキル名を表示
							// Show character name and skill name in status display
							ChangePhaseStep(20);
						}
					} else {
						// 係数表示を戻す
						// Restore coefficient display 
						if (avatarInfoes_ != null) {
							// With no actor left to act, every avatar and every enemy has its
							// pending skill selection cancelled before the phase moves to
							// STEP_END. The two lists are null-checked separately.
							for (int di = 0; di < avatarNum_; ++di) {
								CancelSkillSelect(avatarInfoes_[di].actor);
							}
						}
						if (enemyInfoes_ != null) {
							for (int di = 0; di < enemyNum_; ++di) {
								CancelSkillSelect(enemyInfoes_[di].actor);
							}
						}
						ChangePhaseStep(STEP_END);
					}
					break;
				}
				case 20: {
					// ステータス表示でキャラ名とスキル名を表示
					// Show character name and skill name in status display
					{
						bool ally_or_not = IsActorAlly();
						float ratio;
						// The actor eases forward over 10 units of phaseCount_ on a quarter sine:
						// at 5 the ratio is sin(π/4) ≈ 0.71, at 10 it reaches 1 and stays clamped
						// there.
						if (phaseCount_ >= 10f) {
							ratio = 1f;
						} else {
							ratio = Mathf.Sin(Mathf.PI * 0.5f * phaseCount_ / 10f);
						}
						// The actor's side chooses avatarInfoes_ or enemyInfoes_. Step 170 runs
						// the same curve in reverse to move the actor back.
						if (ally_or_not == true) {
							avatarInfoes_[actionInfo_.charaIndex].forwardRatio = ratio;
						} else {
							enemyInfoes_[actionInfo_.charaIndex].forwardRatio = ratio;
						}
					}
					// The same threshold ends the easing and the step, so forwardRatio is exactly
					// 1 on the call that leaves.
					if (phaseCount_ >= 10f) {
						ChangePhaseStep(21);
					}
					break;
				}
				case 21: {
					// ステータス表示でキャラ名とスキル名を表示
					// Show character name and skill name in status display
					if (phaseCount_ >= 6f) {
						// Holds the forward pose until phaseCount_ reaches 6, so the name and
						// skill display stay visible before resolution.
						ChangePhaseStep(30);
					}
					break;
				}
				case 30: {
					// 選択したスキルの事前情報収集
					// Pre-collect information about the selected skill
					IBattleActor actor = GetActorByIndex(actionInfo_.partyIndex, actionInfo_.charaIndex);
					// The actor is looked up again from the stored indices. A null result skips
					// resolution and goes straight to the post step without touching actionInfo_.
					if (actor != null) {
						bool ally_or_not = IsActorAlly();
						bool player_or_not = IsActorPlayer();

						// The skill is read again from the actor's action status instead of from
						// actionInfo_, so this step always works from the actor's current
						// selection.
						int skill_index = actor.GetActionStatus().ActionSelectIndex;
						string skill_id = actor.GetActionStatus().ActionInfos[skill_index].SkillID;
						string org_skill_id = skill_id;

						// 前行動より使用される陣形コマンドや, 前行動にしてもらった情報などでデータをリセットしないように,
						// ポワを書き換え前にコピー退避, 書き換え後にコピー復帰
						// Do not reset the data with the formation command used by the previous action,
						// or with the information that the previous action was given,
						// so copy and evacuate the pow before rewriting, copy and recover after rewriting
						for (int party_index = 0; party_index < 2; ++party_index) {
							// Snapshots every character on both sides (party 0 counted by
							// avatarNum_, party 1 by enemyNum_) into BattlePowerAtStartAction.
							// CopyFrom takes the current battle power, and then Attack, Defense,
							// Magic and Agility are overwritten with total parameter values, with
							// Agility taken from Parameter.Speed.
							int num = (party_index == 0) ? avatarNum_ : enemyNum_;
							for (int chara_index = 0; chara_index < num; ++chara_index) {
								IBattleActor parent_actor = GetActorByIndex(party_index, chara_index);
								BattlePower battle_power = parent_actor.GetBattleStatus().BattlePowerAtStartAction;
								battle_power.CopyFrom(parent_actor.GetBattlePower());
								battle_power.Attack = parent_actor.GetTotalParameterValue(Parameter.Attack);
								battle_power.Defense = parent_actor.GetTotalParameterValue(Parameter.Defense);
								battle_power.Magic = parent_actor.GetTotalParameterValue(Parameter.Magic);
								battle_power.Agility = parent_actor.GetTotalParameterValue(Parameter.Speed);
							}
						}

						// 前行動のスキルを追跡する場合
						// When tracing the skill of the previous action
						if (BattleUty.IsTraceSkillID(skill_id) == true) {
							// Trace skills take over the last traceable skill from a shared
							// record. An ally trace reads the caster's own side, an enemy trace
							// reads the opposite side, and a whole trace reads the shared record.
							// Party 0 maps to Quantity and party 1 to EnemyQuantity.
							BattleQuantityData quantity_data = null;

							if (BattleUty.IsTraceAllySkillID(skill_id) == true) {
								quantity_data = (actionInfo_.partyIndex == 0) ?
									BattleQuantityData.Quantity : BattleQuantityData.EnemyQuantity;
							} else if (BattleUty.IsTraceEnemySkillID(skill_id) == true) {
								quantity_data = (actionInfo_.partyIndex == 0) ?
									BattleQuantityData.EnemyQuantity : BattleQuantityData.Quantity;
							} else if (BattleUty.IsTraceWholeSkillID(skill_id) == true) {
								quantity_data = BattleQuantityData.WholeQuantity;
							}
							// If no trace kind matched, quantity_data stays null and skill_id is
							// still the trace skill itself, which the next test rejects as
							// untraceable.
							if (quantity_data != null) {
								skill_id = quantity_data.LastTraceableSkillID;
							}
							// The traced skill is used only when an ID exists and is not itself a
							// trace skill. Step 150 stores only non-trace skills as traceable, so
							// in practice this mostly rejects an empty record or an unmatched
							// trace kind.
							if (string.IsNullOrEmpty(skill_id) == false && BattleUty.IsTraceSkillID(skill_id) == false) {

								// スキルを行動状態システムに設定
								// Set skill in action state system
								SetupActionStatus(
									actionInfo_.partyIndex == 0, actionInfo_.charaIndex,
									skill_index, skill_id,
									null,
									false, false);

								// スキル使用通知のログ追加
								// Add log notification of skill use
								SetupUseSkillLog(actionInfo_.partyIndex, actionInfo_.charaIndex, skill_id);

								// スキルを使用した時の記録
								// Record when using the skill
								DungeonMng.GetInstance().Recorder.UseSkill(
									ally_or_not, player_or_not, skill_id, actor, null);
								// From here on the traced ID replaces the selected one for the
								// log, both records and the rest of the action, while org_skill_id
								// still holds the selection.
								DungeonMng.GetInstance().LocalRecorder.UseSkill(
									ally_or_not, player_or_not, skill_id, actor, null);
							} else {
								// 追跡したスキルを該当キャラが所持していなかった場合, 追跡不可を示すログ追加
								// If the corresponding character does not have the pursued skill,
								// add a log indicating that it is not possible to pursue.
								SetupInvalidSkillLog(actionInfo_.partyIndex, actionInfo_.charaIndex);

								// 無効行動を行った時の記録
								// Record when an invalid action is taken
								DungeonMng.GetInstance().LocalRecorder.InvalidSkill(
									ally_or_not, player_or_not, actor);

								// This break leaves the outer switch. The action info below is
								// therefore not rebuilt, and actionInfo_ keeps the values set in
								// step 10.
								ChangePhaseStep(STEP_POST);
								break;
							}
						}

						// 事前にアクション情報をセット
						// Set action information in advance
						actionInfo_.skillIndex = skill_index;
						// The action info is rebuilt from here. Target indices and candidates come
						// from the actor's action status, and the damaged, collected and
						// collect-executed lists are emptied, so results of an earlier action
						// cannot carry into this one.
						actionInfo_.skillID = skill_id;
						actionInfo_.orgSkillID = org_skill_id;
						actionInfo_.targetPartyIndex = actor.GetActionStatus().ActionTargetPartyIndex;
						actionInfo_.targetCharaIndex = actor.GetActionStatus().ActionTargetCharacterIndex;
						actionInfo_.targetCharaCandidates.Clear();
						actionInfo_.targetCharaCandidates.AddRange(actor.GetActionStatus().ActionTargetCharacterCandidates);
						actionInfo_.targetCharaDamaged.Clear();
						actionInfo_.targetCharaCollected.Clear();
						actionInfo_.targetCharaCollectExecuted.Clear();

						// actionCount counts finished repeats, and actionNum is how many repeats
						// step 150 allows. A skill without NumAttacks acts once unless an
						// induction changes it.
						actionInfo_.actionCount = 0;
						actionInfo_.actionNum = 1;
						{
							// actionInfo_.skillID is read here, so a traced skill's NumAttacks is
							// used, not the selected skill's.
							SkillData skill_data = BattleUty.GetSkillData(actionInfo_.skillID);
							if (skill_data.HasParameter(SkillParameter.NumAttacks) == true) {
								actionInfo_.actionNum = skill_data.GetNumAttacks();
							}
						}
						{
							// 行動開始時の誘発が行動回数上昇の場合,
							// 1回目の行動の時に行動回数を上昇させる
							// If the activation at the start of the action is an increase in the number of actions,
							// Increase the number of actions at the first action
							IList<InductionInfo> info_list = GetInductionEffect(InductionTiming.StartAction, GetActor(), null);
							// Induction effects apply in list order, so increase and multiply do
							// not commute. With a base of 2, increase 1 and then multiply 2 gives
							// 6, while multiply 2 and then increase 1 gives 5. A fixed value
							// overrides both after the loop, and if several fixed effects appear,
							// the last one wins.
							int action_num_fixed = -1;
							if (info_list != null && info_list.Count > 0) {
								foreach (InductionInfo info in info_list) {
									InductionEffect inducion_effect = info.GetEffect();
									if (inducion_effect == InductionEffect.ActionsIncrease) {
										// The cast to int drops any fractional part of the
										// induction value toward zero before it is added.
										int action_num_increased = (int)info.GetValue();
										actionInfo_.actionNum += action_num_increased;
									} else if (inducion_effect == InductionEffect.ActionsMultiply) {
										int action_num_multiplied = (int)info.GetValue();
										actionInfo_.actionNum *= action_num_multiplied;
									} else if (inducion_effect == InductionEffect.ActionsFixed) {
										int action_num_fixed_value = (int)info.GetValue();
										action_num_fixed = action_num_fixed_value;
									}
								}
							}
							// action_num_fixed starts at -1 as a "not set" marker, so a fixed
							// value of 0 still applies. Step 150 then raises actionCount to 1,
							// finds 1 < 0 false and stops, so the action still runs once.
							if (action_num_fixed >= 0) {
								actionInfo_.actionNum = action_num_fixed;
							}
						}

						// Resolution is complete, and the pre step takes over with actionInfo_
						// filled in.
						ChangePhaseStep(STEP_PRE);
					} else {
						// The branch for a null actor. It reaches the post step without an action
						// having run.
						ChangePhaseStep(STEP_POST);
					}
					break;
				}
				case 40: {
					// バトルアクションの種類判定
					// 行動種別に応じて設定カウンタと減少タイミングが異なっていくため, 基礎タイプで切り分けを行う
					// Judgment of the type of battle action
					// The setting counter and the decrease timing differ depending on the type of action,
					// so the division is based on the basic type
					int next_step = -1;
					// The skill ID is the one resolved in step 30, so a traced skill is routed by
					// its own type, not by the trace skill's type.
					string skill_id = actionInfo_.skillID;
					SkillData skill_data = BattleUty.GetSkillData(skill_id);
					// Magic, Heal and Status share step 60; Defend and Buff share the enhance
					// step; Attack and Collect share the physical step. Every case assigns
					// next_step, so it is never negative after this switch.
					switch (skill_data.Type) {
						case SkillType.Attack: {
							// 物理攻撃
							next_step = STEP_PHYSICAL;
							break;
						}
						case SkillType.Magic: {
							// 魔法
							next_step = 60;
							break;
						}
						case SkillType.Heal: {
							// 回復
							next_step = 60;
							break;
						}
						case SkillType.Defend: {
							// 防御
							next_step = STEP_ENHANCE;
							break;
						}
						case SkillType.Buff: {
							// バフ
							next_step = STEP_ENHANCE;
							break;
						}
						case SkillType.Debuff: {
							// デバフ
							next_step = STEP_ENFEEBLE;
							break;
						}
						case SkillType.Status: {
							// 状態異常
							next_step = 60;
							break;
						}
						case SkillType.Collect: {
							// コレクト攻撃
							next_step = STEP_PHYSICAL;
							break;
						}
						// Special and any unlisted type are split further by skill ID: gravity and
						// assassinate go through the physical step, escape, flee, cut-off and turn
						// skills get their own steps, and everything else goes to the misc step.
						case SkillType.Special:
						default: {
							// ギミック攻撃
							if (BattleUty.IsGravitySkillID(skill_id) == true ||
								BattleUty.IsAssassinateSkillID(skill_id) == true) {
								next_step = STEP_PHYSICAL;
							} else if (BattleUty.IsEscapeSkillID(skill_id) == true) {
								next_step = STEP_ESCAPE;
							} else if (BattleUty.IsFleeSkillID(skill_id) == true) {
								next_step = STEP_FLEE;
							} else if (BattleUty.IsCutOffSkillID(skill_id) == true) {
								next_step = STEP_CUTOFF;
							} else if (BattleUty.IsManipulateTurnSkillID(skill_id) == true) {
								next_step = STEP_TURN;
							} else {
								next_step = STEP_MISC;
							}
							break;
						}
					}

					// The actor's side drives all target choices below. When ally_or_not is true,
					// party 1 is the opposing side; when it is false, party 0 is.
					bool ally_or_not = IsActorAlly();
					bool player_or_not = IsActorPlayer();
					IBattleActor actor = GetActor();

					// 前行動から対象情報の設定が妥当か判定
					// Whether the setting of target information from the previous action is appropriate
					if (IsTargetInfoLegal() == true ||
						(skill_data.Target.IsForAll() == true)) {
						// Targeting goes on only if the target carried over from the actor's
						// selection is still legal or the skill hits a whole group. Otherwise the
						// else branch turns this into an invalid action.
						SkillTarget actionTarget = skill_data.Target;

						// 混乱状態の場合
						// In confusion
						bool confusion = CheckStatus(ally_or_not, actionInfo_.charaIndex, StatusEffect.Confusion);
						// Confusion can replace the target kind through GetConfusionTarget, so the
						// switch below works on actionTarget instead of skill_data.Target.
						if (confusion == true) {
							actionTarget = GetConfusionTarget(actionTarget, skill_id);
						}

						// Single-target cases keep the carried target while IsCurrentTargetValid
						// passes and pick a new one only when it fails. Group cases always rebuild
						// targetCharaCandidates from scratch.
						switch (actionTarget) {
							case SkillTarget.OneEnemy: {
								// 対象変更(混乱, 共通支援)
								// 対象変更優先度:変更前(必ず対象が選択されている)>スキル情報(敵生存, 味方生存 etc)>その他(敵死亡, 味方死亡 etc)
								// Change target (confusion, common support)
								// Change target priority: before change (target is always selected)> skill information (enemy survival, ally survival etc)> others (enemy death, ally death etc)

								// ステルス状態を考慮
								// Consider stealth
								List<BattleCharaIndex> stealth = new List<BattleCharaIndex>();
								{
									// Collects the stealthed members of the opposing side into a
									// list that is passed to the selectors below. Each selection
									// that returns a negative index is tried again with null in
									// that argument, so the stealth list only shapes the choice
									// while someone is still found with it.
									int party_index = ally_or_not ? 1 : 0;
									int num = GetActorNumByPartyIndex(party_index);
									for (int chara_index = 0; chara_index < num; ++chara_index) {
										if (GetActorByIndex(party_index, chara_index).GetBattleStatus().HasStatus(StatusEffect.Stealth) == true) {
											stealth.Add(new BattleCharaIndex(party_index, chara_index));
										}
									}
								}

								// In the arena, a mug skill passes its conditions in the second
								// argument (the orb conditions) instead of the first. An allied
								// actor picks the enemy by priority, while an enemy actor picks an
								// ally at random.
								if (IsArena() == true && BattleUty.IsMugSkillID(skill_id) == true) {
									// アリーナで強奪スキルの場合

									// 様々なステータスによるランダムネス解除状態でターゲットが切り替わる場合, 対象候補に影響が出ないように先に入れ替え処置やる
									// If the target is switched in the randomness release state due to various statuses,
									// swap the target first so that the target candidates are not affected.
									if (IsCurrentTargetValid(null, g_mugTargetOrbConds, null, null, stealth) == false) {
										// If the current target already passes the orb check,
										// nothing changes and the carried candidates stay as they
										// were.
										int target_chara_index = ally_or_not ?
											GetEnemyTargetIndexByPriority(null, g_mugTargetOrbConds, null, null, stealth) :
											GetAllyTargetIndexByRandom(null, g_mugTargetOrbConds, null, null, stealth);
										// ステルスでターゲットがいない場合で通常の入れ替え処置
										// Normal replacement procedure when there is no target in stealth
										if (target_chara_index < 0) {
											// target_chara_index can still be -1 after the retry.
											// The candidate list then stays empty, and the check
											// after this switch turns the action into an invalid
											// action.
											target_chara_index = ally_or_not ?
												GetEnemyTargetIndexByPriority(null, g_mugTargetOrbConds, null, null, null) :
												GetAllyTargetIndexByRandom(null, g_mugTargetOrbConds, null, null, null);
										}
										int party_index = ally_or_not ? 1 : 0;
										actionInfo_.targetPartyIndex = party_index;
										actionInfo_.targetCharaIndex = target_chara_index;
										actionInfo_.targetCharaCandidates.Clear();
										// The new target becomes the only candidate, so a
										// single-target skill always reaches the action steps with
										// at most one candidate from this branch.
										if (target_chara_index >= 0) {
											actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
										}
									}
								} else if (BattleUty.IsMugSkillID(skill_id) == true) {
									// 強奪スキルの場合

									// 様々なステータスによるランダムネス解除状態でターゲットが切り替わる場合, 対象候補に影響が出ないように先に入れ替え処置やる
									// If the target is switched in the randomness release state due to various statuses,
									// swap the target first so that the target candidates are not affected.
									if (IsCurrentTargetValid(g_mugTargetConds, null, null, null, stealth) == false) {
										int target_chara_index = ally_or_not ?
											GetEnemyTargetIndexByPriority(g_mugTargetConds, null, null, null, stealth) :
											GetAllyTargetIndexByRandom(g_mugTargetConds, null, null, null, stealth);
										// ステルスでターゲットがいない場合で通常の入れ替え処置
										// Normal replacement procedure when there is no target in stealth
										if (target_chara_index < 0) {
											target_chara_index = ally_or_not ?
												GetEnemyTargetIndexByPriority(g_mugTargetConds, null, null, null, null) :
												GetAllyTargetIndexByRandom(g_mugTargetConds, null, null, null, null);
										}
										int party_index = ally_or_not ? 1 : 0;
										actionInfo_.targetPartyIndex = party_index;
										actionInfo_.targetCharaIndex = target_chara_index;
										actionInfo_.targetCharaCandidates.Clear();
										if (target_chara_index >= 0) {
											actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
										}
									}
								} else {
									// Ordinary one-enemy skills keep the carried target while it
									// is alive under g_aliveConds and not excluded by the stealth
									// list.
									if (IsCurrentTargetValid(g_aliveConds, null, null, null, stealth) == false) {
										int target_chara_index;
										if (ally_or_not == true) {
											// Allied actors pick the enemy by skill kind. Status
											// skills go through
											// GetEnemyTargetIndexByWeakInAttackType with the
											// skill's element, amplify skills rank by status
											// count, duration-changing skills with charge turns
											// rank by status count while also passing
											// g_unboostableEffects, and all others use
											// GetEnemyTargetIndexByPriority.
											if (skill_data.Type == SkillType.Status) {
												// 属性攻撃系は攻撃種別と合っている敵が優先
												// Attribute attack system is preferred by enemies that match the attack type
												SkillElement element = skill_data.Element;
												// Some status skills define their own element, which
												// replaces skill_data.Element for the target
												// ranking.
												if (BattleUty.IsElementForStatusSkillID(skill_id) == true) {
													element = BattleUty.GetSkillElementForStatus(skill_id);
												}
												// The trailing true flag is passed the same way in
												// the stealth attempt and in the retry, so only the
												// stealth argument differs between the two calls.
												target_chara_index = GetEnemyTargetIndexByWeakInAttackType(element,
													g_aliveConds, null, null, null, stealth, true);
												// ステルスでターゲットがいない場合で通常の入れ替え処置
												// Normal replacement procedure when there is no target in stealth
												if (target_chara_index < 0) {
													target_chara_index = GetEnemyTargetIndexByWeakInAttackType(element,
														g_aliveConds, null, null, null, null, true);
												}
											} else if (BattleUty.IsAmplifyByStatusSkillID(skill_id) == true) {
												// 状態増幅系は状態異常の数の多い敵優先
												// 状態増幅系なら属性攻撃も足し合わせて調べる
												// Status amplification system takes precedence over enemies with many abnormal conditions
												// If it is a state amplification system, attribute attack is also added and examined.
												target_chara_index = GetEnemyTargetIndexByStatusNum(g_aliveConds, null, null, null,
													stealth, true, false, false, false, null);
												// ステルスでターゲットがいない場合で通常の入れ替え処置
												// Normal replacement procedure when there is no target in stealth
												if (target_chara_index < 0) {
													// The retry keeps every argument of the first call
													// except the stealth list, which becomes null.
													target_chara_index = GetEnemyTargetIndexByStatusNum(g_aliveConds, null, null, null,
														null, true, false, false, false, null);
												}
											} else if (BattleUty.IsChangeStatusDurationSkillID(skill_id) == true &&
													   skill_data.GetChargeTurns() > 0) {
												// 状態変化増減系は解除不可状態以外の敵優先
												// Ally system can be used by enemies except those that cannot be removed
												target_chara_index = GetEnemyTargetIndexByStatusNum(g_aliveConds, null, null, null,
													stealth, true, false, false, false, g_unboostableEffects);

												// ステルスでターゲットがいない場合
												// If there are no targets in stealth
												if (target_chara_index < 0) {

													// 状態変化増減系は解除不可状態以外の敵優先で
													// In the case of status change increase / decrease system, enemies other than those that cannot be canceled are priority
													target_chara_index = GetEnemyTargetIndexByStatusNum(g_aliveConds, null, null, null,
														null, true, false, false, false, g_unboostableEffects);
												}
											} else {
												// 通常の敵は残HP比率を考慮
												// Normal enemy considers remaining HP ratio
												target_chara_index = GetEnemyTargetIndexByPriority(g_aliveConds, null, null, null, stealth);
												// ステルスでターゲットがいない場合で通常の入れ替え処置
												// Normal replacement procedure when there is no target in stealth
												if (target_chara_index < 0) {
													// Fallback without the stealth list, used when every
													// living enemy that otherwise fits is stealthed.
													target_chara_index = GetEnemyTargetIndexByPriority(g_aliveConds, null, null, null, null);
												}
											}
										} else {
											// 味方はランダム
											// Ally is random
											target_chara_index = GetAllyTargetIndexByRandom(g_aliveConds, null, null, null, stealth);
											// ステルスでターゲットがいない場合で通常の入れ替え処置
											// Normal replacement procedure when there is no target in stealth
											if (target_chara_index < 0) {
												// Enemy actors choose among living allies at random,
												// with the same stealth retry.
												target_chara_index = GetAllyTargetIndexByRandom(g_aliveConds, null, null, null, null);
											}
										}
										// party_index is the side opposite the actor, because
										// OneEnemy means the actor's opponents whichever side it
										// stands on.
										int party_index = ally_or_not ? 1 : 0;
										actionInfo_.targetPartyIndex = party_index;
										actionInfo_.targetCharaIndex = target_chara_index;
										actionInfo_.targetCharaCandidates.Clear();
										if (target_chara_index >= 0) {
											actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
										}
									}
								}
								break;
							}
							case SkillTarget.FledEnemy: {
								// 対象変更(共通支援)
								if ((IsEnemyBeableTarget(actionInfo_.targetCharaIndex, g_cutOffTargetConds,
									null, null, null, null) == false)) {
									int party_index = ally_or_not ? 1 : 0;
									// FledEnemy keeps the carried index if it still meets
									// g_cutOffTargetConds. Otherwise it takes a random enemy that
									// does, and -1 leaves the list empty.
									int target_chara_index = GetEnemyTargetIndexByRandom(g_cutOffTargetConds, null, null, null, null);
									actionInfo_.targetPartyIndex = party_index;
									actionInfo_.targetCharaIndex = target_chara_index;
									actionInfo_.targetCharaCandidates.Clear();
									if (target_chara_index >= 0) {
										actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
									}
								}
								break;
							}
							case SkillTarget.OneDeadEnemy: {
								// 対象変更(共通支援)
								if (IsArena() == true && skill_data.Type == SkillType.Collect) {
									// アリーナで狩りスキルの場合
									if (IsCurrentTargetValid(null, g_collectTargetOrbConds, null, null, null) == false) {
										// In the arena, a collect skill aimed at a downed enemy
										// searches with g_collectTargetOrbConds in the second
										// argument. Elsewhere, g_knockoutConds requires a
										// knocked-out target.
										int party_index = ally_or_not ? 1 : 0;
										int target_chara_index = ally_or_not ?
											GetEnemyTargetIndexByPriority(null, g_collectTargetOrbConds, null, null, null) :
											GetAllyTargetIndexByRandom(null, g_collectTargetOrbConds, null, null, null);
										actionInfo_.targetPartyIndex = party_index;
										actionInfo_.targetCharaIndex = target_chara_index;
										actionInfo_.targetCharaCandidates.Clear();
										if (target_chara_index >= 0) {
											actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
										}
									}
								} else {
									// Outside that arena case the carried target must be knocked
									// out. Allied actors pick by priority and enemy actors pick at
									// random.
									if (IsCurrentTargetValid(g_knockoutConds, null, null, null, null) == false) {
										int party_index = ally_or_not ? 1 : 0;
										int target_chara_index = ally_or_not ?
											GetEnemyTargetIndexByPriority(g_knockoutConds, null, null, null, null) :
											GetAllyTargetIndexByRandom(g_knockoutConds, null, null, null, null);
										actionInfo_.targetPartyIndex = party_index;
										actionInfo_.targetCharaIndex = target_chara_index;
										actionInfo_.targetCharaCandidates.Clear();
										if (target_chara_index >= 0) {
											actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
										}
									}
								}
								break;
							}
							case SkillTarget.OneAlly: {
								// 対象変更(共通支援)
								if (BattleUty.IsReviveSkillID(skill_id) == true) {
									// 蘇生スキルの場合
									if (IsCurrentTargetValid(g_knockoutConds, null, null, null, null) == false) {
										// Revive skills need a knocked-out member of the actor's
										// own side, so party_index here is the actor's side, the
										// reverse of the enemy cases above.
										int party_index = ally_or_not ? 0 : 1;
										int target_chara_index = ally_or_not ?
											GetAllyTargetIndexByRandom(g_knockoutConds, null, null, null, null) :
											GetEnemyTargetIndexByRandom(g_knockoutConds, null, null, null, null);
										actionInfo_.targetPartyIndex = party_index;
										actionInfo_.targetCharaIndex = target_chara_index;
										actionInfo_.targetCharaCandidates.Clear();
										if (target_chara_index >= 0) {
											actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
										}
									}
								} else {
									// Non-revive ally skills need a living target. Heals pick the
									// most weakened member through the Weakened selectors, and
									// other skills pick at random.
									if (IsCurrentTargetValid(g_aliveConds, null, null, null, null) == false) {
										int party_index = ally_or_not ? 0 : 1;
										int target_chara_index = -1;
										if (skill_data.Type == SkillType.Heal) {
											// 回復系は対象キャラの割合が低いキャラ
											target_chara_index = ally_or_not ?
												GetAllyTargetIndexByWeakened(g_aliveConds, null, null, null, null) :
												GetEnemyTargetIndexByWeakened(g_aliveConds, null, null, null, null);
										} else {
											target_chara_index = ally_or_not ?
												GetAllyTargetIndexByRandom(g_aliveConds, null, null, null, null) :
												GetEnemyTargetIndexByRandom(g_aliveConds, null, null, null, null);
										}
										actionInfo_.targetPartyIndex = party_index;
										actionInfo_.targetCharaIndex = target_chara_index;
										actionInfo_.targetCharaCandidates.Clear();
										if (target_chara_index >= 0) {
											actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
										}
									}
								}
								break;
							}
							case SkillTarget.FledAlly: {
								// 対象変更(共通支援)
								if ((IsAllyBeableTarget(actionInfo_.targetCharaIndex, g_cutOffTargetConds,
									null, null, null, null) == false)) {
									int party_index = ally_or_not ? 0 : 1;
									int target_chara_index = GetAllyTargetIndexByRandom(g_cutOffTargetConds, null, null, null, null);
									actionInfo_.targetPartyIndex = party_index;
									actionInfo_.targetCharaIndex = target_chara_index;
									actionInfo_.targetCharaCandidates.Clear();
									if (target_chara_index >= 0) {
										actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
									}
								}
								break;
							}
							case SkillTarget.OneDeadAlly: {
								// 対象変更(共通支援)
								if (IsCurrentTargetValid(g_knockoutConds, null, null, null, null) == false) {
									int party_index = ally_or_not ? 0 : 1;
									int target_chara_index = ally_or_not ?
										GetAllyTargetIndexByRandom(g_knockoutConds, null, null, null, null) :
										GetEnemyTargetIndexByRandom(g_knockoutConds, null, null, null, null);
									actionInfo_.targetPartyIndex = party_index;
									actionInfo_.targetCharaIndex = target_chara_index;
									actionInfo_.targetCharaCandidates.Clear();
									if (target_chara_index >= 0) {
										actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
									}
								}
								break;
							}
							case SkillTarget.Self: {
								// 対象変更(共通支援)
								if (IsCurrentTargetValid(g_aliveConds, null, null, null, null) == false) {
									// 以降の判定を合わせるため, ここで対象情報を補っておく
									// In order to match the subsequent judgment, supplement the target information here
									actionInfo_.targetPartyIndex = ally_or_not ? 0 : 1;
									actionInfo_.targetCharaIndex = -1;
									// Self has no candidate to search for. When the current target
									// is invalid, the candidates are cleared, which makes the
									// empty-candidate check below log an invalid action;
									// targetCharaIndex -1 keeps later checks consistent.
									actionInfo_.targetCharaCandidates.Clear();
								}
								break;
							}
							case SkillTarget.AllEnemies: {
								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = ally_or_not ? 1 : 0;
								// Group cases always set the opposing side and refill the
								// candidates. targetCharaIndex is left as it was, because the
								// action steps copy each candidate into the target fields in turn.
								actionInfo_.targetCharaCandidates.Clear();
								// Mug group skills use the orb conditions in the arena and the mug
								// conditions elsewhere; other group skills take every living
								// opponent.
								if (IsArena() == true && BattleUty.IsMugSkillID(skill_id) == true) {
									actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetEnemyTargetCandidates(null, g_mugTargetOrbConds, null, null, null) :
									GetAllyTargetCandidates(null, g_mugTargetOrbConds, null, null, null));
								} else if (BattleUty.IsMugSkillID(skill_id) == true) {
									actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetEnemyTargetCandidates(g_mugTargetConds, null, null, null, null) :
									GetAllyTargetCandidates(g_mugTargetConds, null, null, null, null));
								} else {
									actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetEnemyTargetCandidates(g_aliveConds, null, null, null, null) :
									GetAllyTargetCandidates(g_aliveConds, null, null, null, null));
								}
								break;
							}
							case SkillTarget.LightEnemies: {
								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = ally_or_not ? 1 : 0;
								// Light and dark groups pass g_lightEssences or g_darkEssences in
								// the third argument together with the living conditions.
								actionInfo_.targetCharaCandidates.Clear();
								actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetEnemyTargetCandidates(g_aliveConds, null, g_lightEssences, null, null) :
									GetAllyTargetCandidates(g_aliveConds, null, g_lightEssences, null, null));
								break;
							}
							case SkillTarget.DarkEnemies: {
								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = ally_or_not ? 1 : 0;
								actionInfo_.targetCharaCandidates.Clear();
								actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetEnemyTargetCandidates(g_aliveConds, null, g_darkEssences, null, null) :
									GetAllyTargetCandidates(g_aliveConds, null, g_darkEssences, null, null));
								break;
							}
							case SkillTarget.SameJobEnemies: {
								// 同じ職業の情報精査(混乱状態特殊)
								List<BattleCharaIndex> job_list = new List<BattleCharaIndex>();
								// job_list gets every member of the opposing side except those who
								// share the actor's job. When the actor is not a player, or a
								// member is not PlayerData, nobody is skipped. The cast of actor
								// to PlayerData depends on IsActorPlayer() being true only for
								// PlayerData actors.
								int party_index = ally_or_not ? 1 : 0;
								int num = GetActorNumByPartyIndex(party_index);
								for (int chara_index = 0; chara_index < num; ++chara_index) {
									IBattleActor targetActor = GetActorByIndex(party_index, chara_index);
									// Only PlayerData members have a Job to compare; any other
									// actor type always goes into the list.
									bool targetPlayer = targetActor is PlayerData;
									if (player_or_not == true && targetPlayer == true) {
										if (((PlayerData)targetActor).Job == ((PlayerData)actor).Job) {
											continue;
										}
									}
									job_list.Add(new BattleCharaIndex(party_index, chara_index));
								}

								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = party_index;
								actionInfo_.targetCharaCandidates.Clear();
								// job_list goes into the fifth argument, the same one that carries
								// the stealth list above and the share skill's self list below.
								actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetEnemyTargetCandidates(g_aliveConds, null, null, null, job_list) :
									GetAllyTargetCandidates(g_aliveConds, null, null, null, job_list));
								break;
							}
							case SkillTarget.AllDeadEnemies: {
								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = ally_or_not ? 1 : 0;
								actionInfo_.targetCharaCandidates.Clear();
								if (IsArena() == true && skill_data.Type == SkillType.Collect) {
									// アリーナで狩りスキルの場合
									actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetEnemyTargetCandidates(null, g_collectTargetOrbConds, null, null, null) :
									GetAllyTargetCandidates(null, g_collectTargetOrbConds, null, null, null));
								} else {
									actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetEnemyTargetCandidates(g_knockoutConds, null, null, null, null) :
									GetAllyTargetCandidates(g_knockoutConds, null, null, null, null));
								}
								break;
							}
							case SkillTarget.AllAllies: {
								// シェア系は自分自身を除外
								List<BattleCharaIndex> gorgonList = null;
								// For share skills the caster's own index goes into the fifth
								// argument, as the note above says share skills leave the caster
								// out. For other skills gorgonList stays null and nobody is
								// excluded.
								if (BattleUty.IsShareSkillID(skill_id) == true) {
									List<BattleCharaIndex> self_list = new List<BattleCharaIndex>();
									self_list.Add(new BattleCharaIndex(actionInfo_.partyIndex, actionInfo_.charaIndex));
									gorgonList = self_list;
								}

								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = ally_or_not ? 0 : 1;
								actionInfo_.targetCharaCandidates.Clear();
								// AllAllies targets the actor's own side, so for an enemy actor
								// the enemy-side selector supplies the list.
								actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetAllyTargetCandidates(g_aliveConds, null, null, null, gorgonList) :
									GetEnemyTargetCandidates(g_aliveConds, null, null, null, gorgonList));
								break;
							}
							case SkillTarget.LightAllies: {
								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = ally_or_not ? 0 : 1;
								actionInfo_.targetCharaCandidates.Clear();
								actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetAllyTargetCandidates(g_aliveConds, null, g_lightEssences, null, null) :
									GetEnemyTargetCandidates(g_aliveConds, null, g_lightEssences, null, null));
								break;
							}
							case SkillTarget.DarkAllies: {
								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = ally_or_not ? 0 : 1;
								actionInfo_.targetCharaCandidates.Clear();
								actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetAllyTargetCandidates(g_aliveConds, null, g_darkEssences, null, null) :
									GetEnemyTargetCandidates(g_aliveConds, null, g_darkEssences, null, null));
								break;
							}
							case SkillTarget.SameJobAllies: {
								// 同じ職業の情報精査(混乱状態特殊)
								List<BattleCharaIndex> job_list = new List<BattleCharaIndex>();
								// Same job scan as SameJobEnemies, but run on the actor's own
								// side.
								int party_index = ally_or_not ? 0 : 1;
								int num = GetActorNumByPartyIndex(party_index);
								for (int chara_index = 0; chara_index < num; ++chara_index) {
									IBattleActor targetActor = GetActorByIndex(party_index, chara_index);
									bool targetPlayer = targetActor is PlayerData;
									if (player_or_not == true && targetPlayer == true) {
										if (((PlayerData)targetActor).Job == ((PlayerData)actor).Job) {
											continue;
										}
									}
									job_list.Add(new BattleCharaIndex(party_index, chara_index));
								}

								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = party_index;
								actionInfo_.targetCharaCandidates.Clear();
								actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetAllyTargetCandidates(g_aliveConds, null, null, null, job_list) :
									GetEnemyTargetCandidates(g_aliveConds, null, null, null, job_list));
								break;
							}
							case SkillTarget.AllDeadAllies: {
								// 対象変更(共通支援)
								actionInfo_.targetPartyIndex = ally_or_not ? 0 : 1;
								actionInfo_.targetCharaCandidates.Clear();
								actionInfo_.targetCharaCandidates.AddRange(ally_or_not ?
									GetAllyTargetCandidates(g_knockoutConds, null, null, null, null) :
									GetEnemyTargetCandidates(g_knockoutConds, null, null, null, null));
								break;
							}
							case SkillTarget.AllAlliesEnemies: {
								// 対象候補に味方と敵を突っ込む(対象変更処置は使わない)
								List<BattleCharaIndex> alyl_enemy_list = new List<BattleCharaIndex>();

								// 味方をプッシュ
								alyl_enemy_list.AddRange(GetAllyTargetCandidates(g_aliveConds, null, null, null, null));

								// 敵をプッシュ
								alyl_enemy_list.AddRange(GetEnemyTargetCandidates(g_aliveConds, null, null, null, null));

								// Both sides are pooled here, so targetPartyIndex is set to 0 and
								// targetCharaIndex to -1 as placeholders; each candidate carries
								// its own party index.
								actionInfo_.targetPartyIndex = 0;
								actionInfo_.targetCharaIndex = -1;

								// 全体解除の場合
								if (BattleUty.IsChangeStatusDurationSkillID(skill_id) == true) {
									// Duration-changing skills keep only characters for which
									// HasTemporaryStatus(null, g_unboostableEffects) is true. If
									// none qualify, the list stays empty and the action becomes
									// invalid below.
									actionInfo_.targetCharaCandidates.Clear();
									foreach (BattleCharaIndex index in alyl_enemy_list) {
										IBattleActor parent_actor = GetActorByIndex(index.partyIndex, index.charaIndex);
										// GetActorByIndex is called with each entry's own party,
										// since the pooled list mixes both sides.
										if (parent_actor.GetBattleStatus().HasTemporaryStatus(null,
											g_unboostableEffects) == true) {
											actionInfo_.targetCharaCandidates.Add(index);
										}
									}
								} else {
									actionInfo_.targetCharaCandidates.Clear();
									actionInfo_.targetCharaCandidates.AddRange(alyl_enemy_list);
								}
								break;
							}
							case SkillTarget.AllDeadAlliesEnemies: {
								// 対象候補に味方と敵を突っ込む(対象変更処置は使わない)
								List<BattleCharaIndex> alyl_enemy_list = new List<BattleCharaIndex>();

								// 味方をプッシュ
								alyl_enemy_list.AddRange(GetAllyTargetCandidates(g_knockoutConds, null, null, null, null));

								// 敵をプッシュ
								alyl_enemy_list.AddRange(GetEnemyTargetCandidates(g_knockoutConds, null, null, null, null));

								actionInfo_.targetPartyIndex = 0;
								actionInfo_.targetCharaIndex = -1;
								actionInfo_.targetCharaCandidates.Clear();
								actionInfo_.targetCharaCandidates.AddRange(alyl_enemy_list);
								break;
							}
						}

						// 候補が存在しないことの特殊対処
						// ※混乱や各SkillTargetなどによる, 別のキャラ候補生成ロジックを使った結果「対象スキルの技を使えない」と判定された場合に発生しうる
						// Special countermeasures that candidates do not exist
						// * May occur if it is determined that "the skill of the target skill cannot be used" as a result of using other character candidate generation logic by confusion or each SkillTarget.
						if (actionInfo_.targetCharaCandidates.Count <= 0) {
							// 無効行動ログ
							// Invalid action log
							SetupInvalidSkillLog(actionInfo_.partyIndex, actionInfo_.charaIndex);

							// 無効行動を行った時の記録
							// Record when an invalid action is taken
							DungeonMng.GetInstance().LocalRecorder.InvalidSkill(
								ally_or_not, player_or_not, actor);

							// An empty candidate list here, from any case above, overrides the
							// type step chosen earlier. The action is logged, recorded only in the
							// local recorder, and sent to the post step.
							next_step = STEP_POST;
						}
					} else {
						// 無効行動ログ
						// Invalid action log
						SetupInvalidSkillLog(actionInfo_.partyIndex, actionInfo_.charaIndex);

						// 無効行動を行った時の記録
						// Record when an invalid action is taken
						DungeonMng.GetInstance().LocalRecorder.InvalidSkill(
							ally_or_not, player_or_not, actor);

						next_step = STEP_POST;
					}
					// The routed step is entered only now, after every target list is final.
					if (next_step >= 0) {
						ChangePhaseStep(next_step);
					} else {
						ChangePhaseStep(STEP_POST);
					}

					break;
				}
				case 50: {
					// 物理攻撃(復讐, 大ダメージ, 暗殺, 狩り)
					{
						bool player_or_not = IsActorPlayer();
						// Player actors play the attack animation and a weapon sound: knife01 for
						// knives, ken01 for other slash weapons, punch01 otherwise. Non-player
						// actors play only punch01 and start no animation here.
						if (player_or_not == true) {
							StartActorAnim(BattleModel.AnimType.Attack);
							EquipmentItemType weaponType = GetActorPlayerAttackEquipmentItemType();
							if (weaponType.IsSlashWeapon() == true) {
								if (weaponType == EquipmentItemType.Knife) {
									PlaySound("knife01");
								} else {
									PlaySound("ken01");
								}
							} else {
								PlaySound("punch01");
							}
						} else {
							PlaySound("punch01");
						}
					}

					ChangePhaseStep(51);
					break;
				}
				case 51: {
					// Waits 10 units of phaseCount_ for the swing unless auto battle is on. After
					// that, every hit of one action resolves in this single call.
					if (IsAutoBattle() == true || phaseCount_ >= 10f) {
						bool ally_or_not = IsActorAlly();
						bool player_or_not = IsActorPlayer();
						IBattleActor actor = GetActor();

						// statusFlag marks that at least one target was hit, controlledFlag that a
						// living target was hit, and controlledAllyFlag that a living ally was
						// hit. Together they choose the sound and the next step after the loop.
						bool statusFlag = false;
						bool controlledFlag = false;
						bool controlledAllyFlag = false;

						SkillData skill_data = BattleUty.GetSkillData(actionInfo_.skillID);
						bool collectFlg = skill_data.Type == SkillType.Collect;
						// collectDrop marks a collect skill aimed at enemies (a mug). collectMug
						// marks a non-mug collect skill used in the arena, which deals no HP
						// damage below.
						bool collectDrop = collectFlg && (skill_data.Target == SkillTarget.OneEnemy || skill_data.Target == SkillTarget.AllEnemies);
						bool collectMug = collectFlg && !collectDrop && IsArena();
						bool gravityFlg = BattleUty.IsGravitySkillID(actionInfo_.skillID);
						bool assassinateFlg = BattleUty.IsAssassinateSkillID(actionInfo_.skillID);
						bool maxHpByDefenseFlg = BattleUty.IsByDefenseSkillID(actionInfo_.skillID);
						bool maxHpByMagicFlg = BattleUty.IsByMagicSkillID(actionInfo_.skillID);

						// 行動者への誘発
						ApplyAdditionalEffectPreOnActor();

						// The candidate count is fixed before the loop, and each pass works on the
						// candidate at that position.
						int target_num = actionInfo_.targetCharaCandidates.Count;
						for (int i = 0; i < target_num; ++i) {
							// CopyTargetCharaFromCandidates writes candidate i into the target
							// fields, so every Target call below refers to that candidate until
							// the next pass.
							actionInfo_.CopyTargetCharaFromCandidates(i);

							// 対象変更(対象が庇う)
							float changeRatio = 1f;
							bool change = false;
							// Collect skills never check for cover. For other skills a covering
							// character may take the hit, and changeRatio then scales the damage.
							if (collectFlg == false) {
								change = TryChangeTargetByCover(i, out changeRatio);
							}
							bool targetAlly = IsTargetAlly();
							bool targetPlayer = IsTargetPlayer();
							IBattleActor target = GetTargetActor();
							// Alive is read after the cover check, and it decides the animations,
							// logs, drain and flags below.
							bool alive = IsAlive(targetAlly, actionInfo_.targetCharaIndex);

							float hitRatio;
							if (collectFlg == true) {
								if (collectDrop == true) {
									hitRatio = CalcAttackAccuracy();
								} else {
									hitRatio = CalcCollectAttackAccuracy();
								}
							} else if (gravityFlg == true) {
								// 重力系＆復讐系は命中率一定
								hitRatio = CalcAttackAccuracy();
							} else if (assassinateFlg == true) {
								hitRatio = CalcAssassinateAttackAccuracy();
							} else {
								hitRatio = CalcAttackAccuracy();
							}
							// A roll between 0 and 100 is compared with hitRatio × 100. A hitRatio
							// of 0.85 hits when the roll is below 85, and a hitRatio of 0 never
							// hits.
							if (UnityEngine.Random.Range(0f, 100f) < hitRatio * 100f) {
								// 命中

								// 対象をダメージ済み対象に加える
								actionInfo_.AddTargetCharaFromCandidatesToDamaged(i);

								// ダメージ計算
								// Damage calculation
								int damage;
								// The damage source follows the flags in priority order: gravity,
								// assassinate, max HP by magic, then normal attack damage. Its
								// first argument is true only for a non-mug collect skill.
								if (gravityFlg == true) {
									damage = CalcGravityAttackDamage();
								} else if (assassinateFlg == true) {
									damage = CalcAssassinateAttackDamage();
								} else if (maxHpByMagicFlg == true) {
									damage = CalcMagicDamage();
								} else {
									damage = CalcAttackDamage(collectFlg == true && collectDrop == false, maxHpByDefenseFlg);
								}
								// Cover scales the damage and truncates it: 120 with a changeRatio
								// of 0.5 becomes 60. After this, collectMug leaves HP untouched,
								// and all other hits apply negative damage, with the last argument
								// true when the target was already down.
								if (change == true) {
									damage = (int)(damage * changeRatio);
								}

								// 強奪と通常の処理を分岐
								// Branch mugging and normal processing
								if (collectMug == true) {
								} else {
									// ダメージ反映
									ApplyDamageOrHeal(target, -damage, false, alive == false);
								}

								// ヒットアニメ
								// Hit animation
								if (targetPlayer == true) {
									// Player targets animate only while alive. A downed monster
									// plays DownDamage instead of Damage.
									if (alive == true) {
										StartTargetAnim(BattleModel.AnimType.Damage);
									}
								} else {
									if (alive == true) {
										StartTargetAnim(BattleModel.AnimType.Damage);
									} else {
										StartTargetAnim(BattleModel.AnimType.DownDamage);
									}
								}

								// ヒットエフェクト
								// Hit effect
								if (player_or_not == true) {
									EquipmentItemType weaponType = GetActorPlayerAttackEquipmentItemType();
									if (weaponType.IsSlashWeapon() == true) {
										PlayEffect(EffectID.effect_SlashAttack, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
									} else {
										PlayEffect(EffectID.effect_CrushAttack, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
									}
								} else {
									PlayEffect(EffectID.effect_CrushAttack, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
								}

								// Damage logs, records and drain happen only for living targets
								// and never for collectMug, so hitting a knocked-out target adds
								// no log and heals nobody.
								if (alive == true && collectMug == false) {
									// ダメージログ
									SetupDamageLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, damage);

									// ダメージを与えた時の記録
									// Record when damaged
									DungeonMng.GetInstance().Recorder.Damage(
										targetAlly, targetPlayer, target, damage);
									DungeonMng.GetInstance().LocalRecorder.Damage(
										targetAlly, targetPlayer, target, damage);

									// HP吸収
									if (BattleUty.IsDrainSkillID(actionInfo_.skillID) == true) {
										// 自分に回復を返す
										int drain = (int)(damage * BattleUty.GetDrainAbsorptionRatio(actionInfo_.skillID) / 100f);
										// Drain gives back a percentage of the damage: 200 damage
										// with 30 absorption heals the actor 60. The value is
										// truncated and never goes below zero.
										if (drain < 0) {
											drain = 0;
										}
										// The heal goes to the actor itself and is logged and
										// recorded under the actor's own indices.
										ApplyDamageOrHeal(actor, drain, true);
										SetupAbsorbLog(actionInfo_.partyIndex, actionInfo_.charaIndex, drain);

										// 回復を与えた時の記録
										// Record when you give healing
										DungeonMng.GetInstance().Recorder.Heal(
											ally_or_not, player_or_not, actor, drain);
										DungeonMng.GetInstance().LocalRecorder.Heal(
											ally_or_not, player_or_not, actor, drain);
									} else if (BattleUty.IsDrainShareSkillID(actionInfo_.skillID) == true) {
										// 生きている自分以外のキャラを見る
										List<int> liveCharaIndexList = new List<int>();
										// Drain-share scans the actor's side (by ally_or_not) for
										// living members other than the actor and heals them
										// through actionInfo_.partyIndex. The actor itself gets
										// nothing.
										int num = ally_or_not ? avatarNum_ : enemyNum_;
										for (int ci = 0; ci < num; ci++) {
											if (ci == actionInfo_.charaIndex) {
												continue;
											}
											if (IsAlive(ally_or_not, ci) == false) {
												continue;
											}
											liveCharaIndexList.Add(ci);
										}
										int liveCharaCount = liveCharaIndexList.Count;
										if (liveCharaCount > 0) {
											// 200 damage, ratio 50 and two living teammates give
											// 200 × 50 / (100 × 2) = 50 each. With no living
											// teammate, nothing is healed.
											int dividedDrain = (int)(damage * BattleUty.GetDrainShareAbsorptionRatio(actionInfo_.skillID)
												/ (100f * liveCharaCount));
											if (dividedDrain < 0) {
												dividedDrain = 0;
											}
											for (int ci = 0; ci < liveCharaCount; ci++) {
												IBattleActor liveCharacter = GetActorByIndex(actionInfo_.partyIndex, liveCharaIndexList[ci]);
												ApplyDamageOrHeal(liveCharacter, dividedDrain, true);
												SetupAbsorbLog(actionInfo_.partyIndex, liveCharaIndexList[ci], dividedDrain);

												// 回復を与えた時の記録
												// Record when you give healing
												DungeonMng.GetInstance().Recorder.Heal(
													ally_or_not, player_or_not, liveCharacter, dividedDrain);
												DungeonMng.GetInstance().LocalRecorder.Heal(
													ally_or_not, player_or_not, liveCharacter, dividedDrain);
											}
										}
									}
								}

								// スキルの追加効果
								// Additional effect of skill
								ApplyStatusEffectOnTarget(true);

								// 誘発対象への誘発
								ApplyAdditionalEffectHitOnTarget();

								// 保留効果値を計算
								// Calculate hold effect value
								ApplyChargeTurns();

								// 保留効果発動カウントを計算
								// Calculate hold effect activation count
								ApplyChangeStatusDuration();
								// Set on any hit, whether the target was alive or not.
								statusFlag = true;

								// controlledFlag needs a living target, so a hit that only struck
								// downed targets leads to the hit02 path later.
								if (alive == true) {
									controlledFlag = true;
									// 味方が被弾した場合は効果音変更
									// Change the sound effect when an ally is hit
									if (targetAlly == true) {
										controlledAllyFlag = true;
									}
								}

								// 毒状態時のダメージ
								ApplyToxinEffectHitOnTarget();

								// 氷のオーラ状態時のダメージ
								ApplyIceAuraEffectHitOnTarget();

								// 怒り状態時の回復
								ApplyRageEffectOnTarget();
								// Toxin, ice aura, rage and echo effects follow only on hits,
								// after the status and duration steps above.
								ApplyEchoEffectOnTarget();

								// 反動スキル判定
								if (BattleUty.IsDoubleEdgedSkillID(actionInfo_.skillID) == true) {
									// Recoil costs the actor a percentage of the damage: 40 damage
									// with a ratio of 10 costs 4. With 5 damage the result is 0.5,
									// which truncates to 0 and is raised to 1, so recoil always
									// costs at least 1 HP.
									float doubleEdgedActorDamageRatio = BattleUty.GetDoubleEdgedActorDamageRatio(actionInfo_.skillID) / 100f;
									int doubleEdgedActorDamage = (int)(damage * doubleEdgedActorDamageRatio);
									// The minimum of 1 applies even when damage is 0.
									if (doubleEdgedActorDamage < 1) {
										doubleEdgedActorDamage = 1;
									}
									ApplyDamageOrHeal(actor, -doubleEdgedActorDamage);

									// ダメージログ
									SetupDamageLog(actionInfo_.partyIndex, actionInfo_.charaIndex, doubleEdgedActorDamage);

									// ダメージを与えた時の記録
									// Record when damaged
									DungeonMng.GetInstance().Recorder.Damage(
										ally_or_not, player_or_not, actor, doubleEdgedActorDamage);
									DungeonMng.GetInstance().LocalRecorder.Damage(
										ally_or_not, player_or_not, actor, doubleEdgedActorDamage);
								}

								// カウンター判定
								if (target.GetBattleStatus().HasStatus(StatusEffect.Counter) == true) {
									// Each Counter stack returns the full damage, after cover
									// scaling, to the actor. Two stacks with 30 damage cost 60, as
									// two separately logged and recorded hits.
									int counterCount = target.GetBattleStatus().GetStatusNum(StatusEffect.Counter);
									for (int index = 0; index < counterCount; ++index) {
										// Counter damage reuses the same damage value and does not
										// check whether the actor survived the previous hit.
										ApplyDamageOrHeal(actor, -damage);

										// ダメージログ
										SetupDamageLog(actionInfo_.partyIndex, actionInfo_.charaIndex, damage);

										// ダメージを与えた時の記録
										// Record when damaged
										DungeonMng.GetInstance().Recorder.Damage(
											ally_or_not, player_or_not, actor, damage);
										DungeonMng.GetInstance().LocalRecorder.Damage(
											ally_or_not, player_or_not, actor, damage);
									}
								}

								// 炎のカバー状態時のダメージ
								// Damage with flame cover
								ApplyFireCoverEffectOnActor();

								// 誘発判定 ダメージ可変の種類
								// Trigger judgment Type of damage variable
								ApplyInductionEffects(InductionTiming.Damage);

								// コレクト系は相手を取る
								if (collectFlg == true) {
									// && binds tighter than ||, so this reads: (arena and player
									// target) or the target can drop.
									if (IsArena() == true && targetPlayer == true ||
										target.CanDrop == true) {
										bool collect = false;

										// 強奪
										if (collectDrop == true) {
											// A mug rolls CalcMugSuccessRate(false). Success adds
											// candidate i to the collected list, which steps 90
											// and 91 read.
											float rob = CalcMugSuccessRate(false);
											if (UnityEngine.Random.Range(0f, 100f) < rob * 100f) {
												actionInfo_.AddTargetCharaFromCandidatesToCollected(i);
												collect = true;
											}
										} else {
											// 狩り
											float catchRatio = CalcCollectSuccessRate();

											// コレクトのドロップ不可のものは0
											// 0 for those that cannot be dropped in Collect
											if (!(collectMug == true && targetPlayer == true)) {
												// A target with DropType None has its hunting chance
												// forced to 0, except for an arena collect against a
												// player.
												if (target.DropType == BattleDropType.None) {
													catchRatio = 0f;
												}
											}

											if (UnityEngine.Random.Range(0f, 100f) < catchRatio * 100f) {
												actionInfo_.AddTargetCharaFromCandidatesToCollected(i);
												collect = true;
											}
										}

										// アリーナでプレイヤーから取った場合はオーブを持っていく
										if (collect == true && IsArena() == true && targetPlayer == true) {
											// After a successful arena take from a player, the orb
											// animation starts at the knockout position, and the
											// target's orb is set to Vanish at once.
											ActorInfo target_actor_info;
											if (targetAlly == true) {
												target_actor_info = avatarInfoes_[actionInfo_.targetCharaIndex];
											} else {
												target_actor_info = enemyInfoes_[actionInfo_.targetCharaIndex];
											}
											// The actor info picked above supplies the model for
											// the orb animation, so it must match the target's
											// side.
											SetupOrbAnimPos(target, BattleOrbState.Knockout);
											SetupOrbAnimNoToCollected(target_actor_info.model);
											target.GetBattleStatus().ChangeOrbState(BattleOrbState.Vanish);
										}
									}
								}
							} else {
								// ミス

								// 生存していれば, ミスした時の記録
								// If it is alive, record when missed
								if (alive == true) {
									// A miss on a dead target is silent. A living target gets a
									// miss log and both records.
									SetupMissLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);
									DungeonMng.GetInstance().Recorder.Miss(
										targetAlly, targetPlayer, target);
									DungeonMng.GetInstance().LocalRecorder.Miss(
										targetAlly, targetPlayer, target);
								}
							}
						}

						// 行動者への誘発
						ApplyAdditionalEffectPostOnActor();

						// Sound and route: a living ally hit plays DMG01 and a living hit on
						// anyone else plays hit01, both going to step 52. Hits only on downed
						// targets play hit02 and go to step 54; total misses also go to 54 without
						// a sound.
						if (statusFlag == true) {
							if (controlledFlag == true) {
								if (controlledAllyFlag == true) {
									PlaySound("DMG01");
								} else {
									PlaySound("hit01");
								}
								ChangePhaseStep(52);
							} else {
								PlaySound("hit02");
								ChangePhaseStep(54);
							}
						} else {
							ChangePhaseStep(54);
						}
					}
					break;
				}
				case 52: {
					// 物理攻撃(操作キャラ向け)
					{
						// The value comes from IsActorPlayer(). Only player actors wait for the
						// attack animation to end and return to BattleWait.
						bool ally_or_not = IsActorPlayer();
						if (ally_or_not == true) {
							if (IsModelAnimEnd(actionInfo_.partyIndex, actionInfo_.charaIndex) == true) {
								ChangePhaseStep(53);
								StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleModel.AnimType.BattleWait);
							}
						} else {
							ChangePhaseStep(53);
						}
					}
					break;
				}
				case 53: {
					// 物理攻撃(被弾)
					if (IsAutoBattle() == true) {
						ChangePhaseStep(55);
					} else {
						// アニメーションを待機デフォルトに帰る
						int target_num = actionInfo_.targetCharaCandidates.Count;
						int wait_num = 0;
						for (int i = 0; i < target_num; ++i) {
							actionInfo_.CopyTargetCharaFromCandidates(i);
							bool targetAlly = IsTargetAlly();
							bool targetPlayer = IsTargetPlayer();
							bool alive = IsAlive(targetAlly, actionInfo_.targetCharaIndex);
							// The damaged list, filled in step 51, separates hit targets from
							// missed ones here.
							if (actionInfo_.IsContainedInTargetCharaDamaged(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == false) { // 回避した相手のアニメはいらない
								++wait_num;
							} else if (targetPlayer == true) {
								// 操作キャラ
								if (alive == true) {
									if (IsModelAnimLoop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == false &&
										IsModelAnimEnd(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
										StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.BattleWait);
									}
									if (IsModelAnimLoop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
										++wait_num;
									}
								} else {
									// 使用済みとして扱う
									++wait_num;
								}
							} else {
								if (alive == true) {
									if (IsModelAnimLoop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == false &&
										IsModelAnimEnd(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
										StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.Wait);
									}
									if (IsModelAnimLoop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
										++wait_num;
									}
								} else {
									// 使用済みとして扱う
									++wait_num;
								}
							}
						}
						// With no candidates, target_num is 0 and the step leaves at once.
						if (wait_num >= target_num) {
							ChangePhaseStep(55);
						}
					}
					break;
				}
				case 54: {
					// 物理攻撃(行動者戻し)
					{
						bool ally_or_not = IsActorPlayer();
						// Used when no living target was hit. Only a player actor waits for its
						// attack animation before going back to the idle pose.
						if (ally_or_not == true) {
							if (IsModelAnimEnd(actionInfo_.partyIndex, actionInfo_.charaIndex) == true) {
								StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleModel.AnimType.BattleWait);
								ChangePhaseStep(55);
							}
						} else {
							ChangePhaseStep(55);
						}
					}
					break;
				}
				case 55: {
					// 物理攻撃後, コレクト系なら回収へ
					bool collect = BattleUty.GetSkillData(actionInfo_.skillID).Type == SkillType.Collect;
					// Collect skills go on to result handling in STEP_COLLECT. All other physical
					// actions end at the post step.
					if (collect == true) {
						ChangePhaseStep(STEP_COLLECT);
					} else {
						ChangePhaseStep(STEP_POST);
					}
					break;
				}
				case 60: {
					// 魔法(状態異常)
					{
						// Players start a chant animation and play SD_MAGIC01 for heals or
						// SD_MAGIC02 otherwise. Non-player actors go straight to step 61.
						bool player_or_not = IsActorPlayer();
						if (player_or_not == true) {
							StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleModel.AnimType.ChantBegin);
							SkillData skill_data = BattleUty.GetSkillData(actionInfo_.skillID);
							// 回復系とそれ以外で効果音を変える
							// Use a different sound for healing
							if (skill_data.Type == SkillType.Heal) {
								PlaySound("SD_MAGIC01");
							} else {
								PlaySound("SD_MAGIC02");
							}
							ChangePhaseStep(61);
						} else {
							ChangePhaseStep(61);
						}
						// This break sits inside the case's block, so case 60 ends here.
						break;
					}
				}
				case 61: {
					// 魔法(詠唱始め)
					{
						bool player_or_not = IsActorPlayer();
						if (player_or_not == true) {
							// Waits for ChantBegin to finish before starting ChantMain.
							if (IsModelAnimEnd(actionInfo_.partyIndex, actionInfo_.charaIndex) == true) {
								StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleModel.AnimType.ChantMain);
								ChangePhaseStep(62);
							}
						} else {
							ChangePhaseStep(62);
						}
					}
					break;
				}
				case 62: {
					// 魔法(詠唱中)
					if (IsAutoBattle() == true || phaseCount_ >= 20f) {
						// Reached after 20 units of chanting or at once in auto battle. Every
						// target resolves in this one call.
						bool ally_or_not = IsActorAlly();
						bool player_or_not = IsActorPlayer();
						IBattleActor actor = GetActor();

						// These flags are read once and apply to every target of the action.
						bool selfDestructFlg = BattleUty.IsSelfDestructSkillID(actionInfo_.skillID);
						bool maxHpByAttackFlg = BattleUty.IsByAttackSkillID(actionInfo_.skillID);
						bool maxHpByDefenseFlg = BattleUty.IsByDefenseSkillID(actionInfo_.skillID);

						// 行動者への誘発
						ApplyAdditionalEffectPreOnActor();

						SkillData skill_data = BattleUty.GetSkillData(actionInfo_.skillID);
						SkillType skillType = skill_data.Type;
						switch (skillType) {
							case SkillType.Magic: {
								// 魔法
								int target_num = actionInfo_.targetCharaCandidates.Count;
								// Magic cannot miss. Every candidate is added to the damaged list
								// right after the cover check.
								for (int i = 0; i < target_num; ++i) {
									actionInfo_.CopyTargetCharaFromCandidates(i);

									// 対象変更(対象が庇う)
									float changeRatio;
									// The ratio is used only when a cover actually happened.
									bool change = TryChangeTargetByCover(i, out changeRatio);
									// 対象をダメージ済み対象に加える
									actionInfo_.AddTargetCharaFromCandidatesToDamaged(i);
									bool targetAlly = IsTargetAlly();
									bool targetPlayer = IsTargetPlayer();
									IBattleActor target = GetTargetActor();

									// ダメージ計算
									// Damage calculation
									int damage;
									// Self-destruct damage comes first. Skills that use max HP by
									// attack or defense take attack damage with the defense flag
									// passed on, and other magic uses CalcMagicDamage.
									if (selfDestructFlg == true) {
										damage = CalcSelfDestructMagicDamage();
									} else if (maxHpByAttackFlg == true ||
											   maxHpByDefenseFlg == true) {
										damage = CalcAttackDamage(false, maxHpByDefenseFlg);
									} else {
										damage = CalcMagicDamage();
									}
									if (change == true) {
										damage = (int)(damage * changeRatio);
									}

									// ダメージ反映
									ApplyDamageOrHeal(target, -damage);

									// ダメージログ
									SetupDamageLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, damage);

									// ヒットアニメ
									// Hit animation
									if (targetPlayer == true) {
										// Both branches start the same Damage animation, whether
										// the target is a player or a monster.
										StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.Damage);
									} else {
										StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.Damage);
									}

									// ダメージを与えた時の記録
									// Record when damaged
									DungeonMng.GetInstance().Recorder.Damage(
										targetAlly, targetPlayer, target, damage);
									DungeonMng.GetInstance().LocalRecorder.Damage(
										targetAlly, targetPlayer, target, damage);

									// HP吸収
									if (BattleUty.IsDrainSkillID(actionInfo_.skillID) == true) {
										// 自分に回復を返す
										int drain = (int)(damage * BattleUty.GetDrainAbsorptionRatio(actionInfo_.skillID) / 100f);
										if (drain < 0) {
											drain = 0;
										}
										ApplyDamageOrHeal(actor, drain, true);
										SetupAbsorbLog(actionInfo_.partyIndex, actionInfo_.charaIndex, drain);

										// 回復を与えた時の記録
										// Record when you give healing
										DungeonMng.GetInstance().Recorder.Heal(
											ally_or_not, player_or_not, actor, drain);
										DungeonMng.GetInstance().LocalRecorder.Heal(
											ally_or_not, player_or_not, actor, drain);
									} else if (BattleUty.IsDrainShareSkillID(actionInfo_.skillID) == true) {
										// 生きている自分以外のキャラを見る
										List<int> liveCharaIndexList = new List<int>();
										int num = ally_or_not ? avatarNum_ : enemyNum_;
										for (int ci = 0; ci < num; ci++) {
											if (ci == actionInfo_.charaIndex) {
												continue;
											}
											if (IsAlive(ally_or_not, ci) == false) {
												continue;
											}
											liveCharaIndexList.Add(ci);
										}
										int liveCharaCount = liveCharaIndexList.Count;
										if (liveCharaCount > 0) {
											int dividedDrain = (int)(damage * BattleUty.GetDrainShareAbsorptionRatio(actionInfo_.skillID)
												/ (100f * liveCharaCount));
											if (dividedDrain < 0) {
												dividedDrain = 0;
											}
											for (int ci = 0; ci < liveCharaCount; ci++) {
												IBattleActor liveCharacter = GetActorByIndex(actionInfo_.partyIndex, liveCharaIndexList[ci]);
												ApplyDamageOrHeal(liveCharacter, dividedDrain, true);
												SetupAbsorbLog(actionInfo_.partyIndex, liveCharaIndexList[ci], dividedDrain);

												// 回復を与えた時の記録
												// Record when you give healing
												DungeonMng.GetInstance().Recorder.Heal(
													ally_or_not, player_or_not, liveCharacter, dividedDrain);
												DungeonMng.GetInstance().LocalRecorder.Heal(
													ally_or_not, player_or_not, liveCharacter, dividedDrain);
											}
										}
									}

									// スキルの追加効果
									// Additional effect of skill
									ApplyStatusEffectOnTarget(true);

									// 誘発対象への誘発
									ApplyAdditionalEffectHitOnTarget();

									// 保留効果値を計算
									// Calculate hold effect value
									ApplyChargeTurns();

									// 保留効果発動カウントを計算
									// Calculate hold effect activation count
									ApplyChangeStatusDuration();

									// 怒り状態時の回復
									ApplyRageEffectOnTarget();
									ApplyEchoEffectOnTarget();

									// カウンター判定
									// Counter judgment
									if (target.GetBattleStatus().HasStatus(StatusEffect.Counter) == true) {
										// Counters work as in the physical step: each Counter
										// stack returns the full damage to the caster as its own
										// logged and recorded hit.
										int counterCount = target.GetBattleStatus().GetStatusNum(StatusEffect.Counter);
										for (int index = 0; index < counterCount; ++index) {
											ApplyDamageOrHeal(actor, -damage);

											// ダメージログ
											SetupDamageLog(actionInfo_.partyIndex, actionInfo_.charaIndex, damage);


											// ダメージを与えた時の記録
											// Record when damaged
											DungeonMng.GetInstance().Recorder.Damage(
												ally_or_not, player_or_not, actor, damage);
											DungeonMng.GetInstance().LocalRecorder.Damage(
												ally_or_not, player_or_not, actor, damage);
										}
									}

									// 誘発判定 ダメージ可変の種類
									// Trigger judgment Type of damage variable
									ApplyInductionEffects(InductionTiming.Damage);
								}
								// The landing effect plays once per action, and only when there
								// was at least one target.
								if (target_num > 0) {
									// 着弾エフェクトはここで
									// Impact effects are here
									ApplyMagicLanding();
								}
								break;
							}
							case SkillType.Heal: {
								// 防御中の味方を優先して狙う
								if (SkillTargetExtensions.IsForAll(skill_data.Target) == false &&
									BattleUty.IsReviveSkillID(actionInfo_.skillID) == false &&
									actionInfo_.targetCharaCandidates.Count > 1) {
									// A single-target, non-revive heal with more than one
									// candidate is aimed again at the member with the lowest
									// remaining HP. On the hero side this happens only when party
									// 0 has no marked character (markedPartyIndex not 0 or
									// markedCharaIndex negative), so a marked ally keeps the
									// current candidates.
									bool for_hero = actionInfo_.targetCharaCandidates[0].partyIndex == 0;
									int party_index = 0;
									if (for_hero == true) {
										// The mark check uses only the marked indices, so a mark
										// on party 0 with a non-negative index blocks the re-aim.
										if (actionInfo_.markedPartyIndex != 0 || actionInfo_.markedCharaIndex < 0) {
											// プレイヤー操作の味方の場合は残HPを見る
											party_index = 0;
											int target_chara_index = GetAllyTargetIndexByWeakened(g_aliveConds, null, null, null, null);
											actionInfo_.targetCharaIndex = target_chara_index;
											actionInfo_.targetCharaCandidates.Clear();
											if (target_chara_index >= 0) {
												actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
											}
										}
									} else {
										// 敵の場合は残HPを見る
										party_index = 1;
										int target_chara_index = GetEnemyTargetIndexByWeakened(g_aliveConds, null, null, null, null);
										actionInfo_.targetCharaIndex = target_chara_index;
										actionInfo_.targetCharaCandidates.Clear();
										if (target_chara_index >= 0) {
											actionInfo_.targetCharaCandidates.Add(new BattleCharaIndex(party_index, target_chara_index));
										}
									}
								}

								// 回復量計算
								int healed;
								// シェア系はシェアのみ
								// Share system is share only
								if (BattleUty.IsShareSkillID(actionInfo_.skillID) == true) {
									// A share heal costs the caster exactly what each target
									// receives. healed is computed once, taken from the caster and
									// logged as a sacrifice, and then every candidate gets that
									// same amount.
									healed = CalcShareMagicHeal();
									// シェアは使うだけ消費
									ApplyDamageOrHeal(actor, -healed);

									// 代償ログ
									SetupSacrificeLog(actionInfo_.partyIndex, actionInfo_.charaIndex, healed);
									// 代償を払った時の記録
									DungeonMng.GetInstance().Recorder.Sacrifice(
										ally_or_not, player_or_not, actor, healed);
									DungeonMng.GetInstance().LocalRecorder.Sacrifice(
										ally_or_not, player_or_not, actor, healed);
								} else {
									healed = CalcMagicHeal();
								}

								int target_num = actionInfo_.targetCharaCandidates.Count;
								// revived counts both revivals and ordinary heals. It only decides
								// whether a sound plays after the loop.
								int revived = 0;
								for (int i = 0; i < target_num; ++i) {
									actionInfo_.CopyTargetCharaFromCandidates(i);
									bool targetAlly = IsTargetAlly();
									bool targetPlayer = IsTargetPlayer();
									IBattleActor target = GetTargetActor();
									ActorInfo targetActorInfo;
									if (targetAlly == true) {
										targetActorInfo = avatarInfoes_[actionInfo_.targetCharaIndex];
									} else {
										targetActorInfo = enemyInfoes_[actionInfo_.targetCharaIndex];
									}

									// 蘇生スキルの判定
									if (BattleUty.IsReviveSkillID(actionInfo_.skillID) == true) {
										// A revive acts only on knocked-out targets and does not
										// heal living ones. Living targets of a revive skill are
										// skipped silently.
										if (target.GetBattleStatus().AliveState == BattleAliveState.Knockout) {
											// ターゲットの状態を変更
											target.GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);
											// If the orb has not vanished, it gets a new state and
											// its animation is set up again from the target's
											// current status.
											if (target.GetBattleStatus().OrbState != BattleOrbState.Vanish) {
												target.GetBattleStatus().ChangeOrbState(BattleOrbState.Weakness);
												SetupOrbAnim(targetActorInfo.model, target);
											}

											// ターゲットの戦闘モーションを設定
											if (targetPlayer == true) {
												StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.BattleWait);
											} else {
												StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.Wait);
											}

											// エフェクトを動かす
											PlayEffect(EffectID.effect_CureStatusSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale());

											// 蘇生処理
											ApplyRevive(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, target, actionInfo_.skillID);

											// 回復を与えた時の記録
											// Record when you give healing
											DungeonMng.GetInstance().Recorder.Revive(
												targetAlly, targetPlayer, target, actionInfo_.targetCharaIndex);
											DungeonMng.GetInstance().LocalRecorder.Revive(
												targetAlly, targetPlayer, target, actionInfo_.targetCharaIndex);

											++revived;
										}
									} else {
										// ダメージ反映 蘇生は生きているキャラのHPを回復させない
										ApplyDamageOrHeal(target, healed, true);

										// 回復エフェクト
										// Healing effect
										PlayEffect(EffectID.effect_HealSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale());

										// 回復ログ
										SetupHealLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, healed);

										// 回復を与えた時の記録
										// Record when you give healing
										DungeonMng.GetInstance().Recorder.Heal(
											targetAlly, targetPlayer, target, healed);
										DungeonMng.GetInstance().LocalRecorder.Heal(
											targetAlly, targetPlayer, target, healed);

										// Each ordinary heal adds to the counter, so a heal on any
										// target plays SD_HEAL01 once after the loop.
										++revived;
									}
								}
								// The sound plays at most once per action, whatever the number of
								// targets.
								if (revived > 0) {
									if (BattleUty.IsReviveSkillID(actionInfo_.skillID) == true) {
										PlaySound("SD_HEAL02");
									} else {
										PlaySound("SD_HEAL01");
									}
								}
								break;
							}
							case SkillType.Status: {
								// 状態異常
								int target_num = actionInfo_.targetCharaCandidates.Count;
								for (int i = 0; i < target_num; ++i) {
									actionInfo_.CopyTargetCharaFromCandidates(i);

									// 対象変更(対象が庇う) ダメージは与えないが演出はする
									// Change target (target protects) No damage but effect
									{
										// Status magic still runs the cover check for its
										// presentation but ignores the ratio, since it deals no
										// damage.
										float dummy;
										TryChangeTargetByCover(i, out dummy);
									}
									bool targetAlly = IsTargetAlly();
									bool targetPlayer = IsTargetPlayer();
									IBattleActor target = GetTargetActor();

									// ダメージ計算
									// Damage calculation
									float hitRatio = CalcStatusSuccessRate();
									// Each target rolls CalcStatusSuccessRate the same way a
									// physical hit rolls accuracy. A miss logs and records the
									// target.
									if (UnityEngine.Random.Range(0f, 100f) < hitRatio * 100f) {
										// 疑似命中

										// スキルの追加効果
										// 補足:専ら状態異常を付与する魔法向けの処置で, ゴリ押す作りなので気を付けて使う人がいることが前提
										// Additional effect of skill
										// Supplementary: It is a treatment for magic that gives an abnormal state, and it is made to be pushed, so it is assumed that some people will use it with care.
										ApplyStatusEffectOnTarget(false);

										// 誘発対象への誘発
										ApplyAdditionalEffectHitOnTarget();

										// 保留効果値を計算
										// Calculate hold effect value
										ApplyChargeTurns();

										// 保留効果発動カウントを計算
										// Calculate hold effect activation count
										ApplyChangeStatusDuration();
									} else {
										// ミス

										// ミスした時の記録
										// Record when missed
										SetupStatusMissLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);
										DungeonMng.GetInstance().Recorder.Miss(
											targetAlly, targetPlayer, target);
										DungeonMng.GetInstance().LocalRecorder.Miss(
											targetAlly, targetPlayer, target);
									}
								}
								if (target_num > 0) {
									// 着弾エフェクトはここで
									// Impact effects are here
									ApplyMagicLanding();
								}
								break;
							}
						}

						// 行動者への誘発
						ApplyAdditionalEffectPostOnActor();

						// Only damage magic waits for landing animations in step 63. Heal and
						// status go straight to the chant end in step 64.
						if (skillType == SkillType.Magic) {
							// 魔法の着弾モーション
							// Magic landing motion
							ChangePhaseStep(63);
						} else {
							ChangePhaseStep(64);
						}
					}
					break;
				}
				case 63: {
					// 魔法(着弾後)
					if (IsAutoBattle() == true) {
						ChangePhaseStep(65);
					} else {
						// アニメーションを待機デフォルトに帰す
						// Return the animation to standby default
						int target_num = actionInfo_.targetCharaCandidates.Count;
						// Counts targets whose animation loops again. Ended non-looping animations
						// are first returned to BattleWait for players or Wait for monsters.
						int wait_num = 0;
						for (int i = 0; i < target_num; ++i) {
							actionInfo_.CopyTargetCharaFromCandidates(i);
							bool targetPlayer = IsTargetPlayer();
							if (targetPlayer == true) {
								if (IsModelAnimLoop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == false &&
									IsModelAnimEnd(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
									StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.BattleWait);
								}
							} else {
								if (IsModelAnimLoop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == false &&
									IsModelAnimEnd(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
									StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.Wait);
								}
							}
							if (IsModelAnimLoop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
								++wait_num;
							}
						}
						if (wait_num >= target_num) {
							ChangePhaseStep(64);
						}
					}
					break;
				}
				case 64: {
					// 魔法(詠唱終わり)
					if (IsAutoBattle() == true || phaseCount_ >= 20f) {
						// Another wait of 20 units of phaseCount_, unless auto battle, before the
						// chant ends.
						bool player_or_not = IsActorPlayer();
						if (player_or_not == true) {
							StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex,
								BattleModel.AnimType.ChantEnd);
							ChangePhaseStep(65);
						} else {
							ChangePhaseStep(65);
						}
					}
					break;
				}
				case 65: {
					// 魔法(詠唱終わりモーション待ち)
					bool ally_or_not = IsActorAlly();
					bool player_or_not = IsActorPlayer();
					// Players wait for ChantEnd to finish and return to BattleWait. Non-player
					// actors check for self-destruct instead.
					if (player_or_not == true) {
						if (IsModelAnimEnd(actionInfo_.partyIndex, actionInfo_.charaIndex) == true) {
							StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleModel.AnimType.BattleWait);
							ChangePhaseStep(STEP_POST);
						}
					} else {
						// 自滅スキルの場合
						if (BattleUty.IsSelfDestructSkillID(actionInfo_.skillID) == true) {
							// A non-player self-destruct user has its ActorInfo step reset, so
							// step 66 runs the vanish sequence from sub-step 0.
							if (ally_or_not) {
								// 消滅演出用にステップを初期化しておく
								avatarInfoes_[actionInfo_.charaIndex].ClearStep();
							} else {
								enemyInfoes_[actionInfo_.charaIndex].ClearStep();
							}
							ChangePhaseStep(66);
						} else {

							ChangePhaseStep(STEP_POST);
						}
					}
					break;
				}
				case 66: {
					{
						// 自滅する際の体消却モーション
						bool ally_or_not = IsActorAlly();
						bool player_or_not = IsActorPlayer();
						IBattleActor actor = GetActor();
						if (player_or_not == true) {
							ChangePhaseStep(STEP_POST);
						} else {
							if (BattleUty.IsSelfDestructSkillID(actionInfo_.skillID) == true) {
								ActorInfo actorInfo;
								if (ally_or_not) {
									actorInfo = avatarInfoes_[actionInfo_.charaIndex];
								} else {
									actorInfo = enemyInfoes_[actionInfo_.charaIndex];
								}
								// Sub-steps: 0 chooses the fade (1), or skips to 3 in auto battle;
								// 1 plays the vanish sound; 2 fades over 60 stepCount units; 3
								// sets the actor to Vanish and clears a matching mark; 4 ends the
								// phase step.
								switch (actorInfo.step) {
									case 0: {
										if (IsAutoBattle() == false) {
											// 消えていく演出へ
											actorInfo.ChangeStep(1);
										} else {
											// 演出を飛ばす
											actorInfo.ChangeStep(3);
										}
										break;
									}
									case 1: {
										// 消し音開始
										PlaySound("SD_E_DEATH02");
										// 消えていくアニメーション開始
										actorInfo.ChangeStep(2);
										break;
									}
									case 2: {
										// 消えていくアニメーション
										float ratio;
										// 60は消え終わるまでのカウント
										if (actorInfo.stepCount >= 60f) {
											// The ratio rises linearly, stepCount / 60, so 30
											// units gives 0.5 and the fade completes at 60.
											ratio = 1f;
										} else {
											ratio = actorInfo.stepCount / 60f;
										}
										actorInfo.vanishRatio = ratio;
										// 消し切ったタイミングで復帰
										if (actorInfo.stepCount >= 60f) {
											actorInfo.ChangeStep(3);
										}
										break;
									}
									case 3: {
										// 死亡状態遷移
										actor.GetBattleStatus().ChangeAliveState(BattleAliveState.Vanish);
										// マーク解除
										if (actionInfo_.markedPartyIndex != 0 &&
											actionInfo_.markedCharaIndex == actionInfo_.charaIndex) {
											// The mark is cleared only when it is on a party other
											// than 0 and has the actor's index.
											actionInfo_.markedCharaIndex = -1;
										}
										actorInfo.ChangeStep(4);
										break;
									}
									case 4: {
										// 完了
										ChangePhaseStep(STEP_POST);
										break;
									}
								}
								// stepCount grows by 60 × Time.deltaTime, so 60 units take one
								// second of real time whatever the frame rate.
								actorInfo.stepCount += (60f * Time.deltaTime);
							} else {
								ChangePhaseStep(STEP_POST);
							}
						}
						break;
					}
				}
				case 70: {
					// 能力強化(バフ, 防御, 耐性, 自動回復, 肉壁)
					bool changePosition = false;

					// SE鳴らす
					// Play SE
					PlaySound("SD_POWERUP01");

					// 行動者への誘発
					ApplyAdditionalEffectPreOnActor();

					// Enhance skills cannot miss or be covered. Every candidate receives the
					// effect.
					int target_num = actionInfo_.targetCharaCandidates.Count;
					for (int i = 0; i < target_num; ++i) {
						actionInfo_.CopyTargetCharaFromCandidates(i);

						// スキル判定用に一部先行でやっちゃう
						if (BattleUty.IsMergeParameterEffectSkillID(actionInfo_.skillID) == true) {
							// A merge-parameter skill applies its merge effect to the target
							// instead of the buff effect and status. After the shared steps it
							// also applies to the actor, and a buff effect is shown on the actor
							// once after the loop.
							ApplyMergeParameterEffectOnTarget();
						} else {
							// バフエフェクト表示
							PlayEffect(EffectID.effect_BuffSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale());

							// スキルの追加効果
							// Additional effect of skill
							ApplyStatusEffectOnTarget(false);
						}

						// 誘発対象への誘発
						ApplyAdditionalEffectHitOnTarget();

						// 保留効果値を計算
						// Calculate hold effect value
						ApplyChargeTurns();

						// 保留効果発動カウントを計算
						// Calculate hold effect activation count
						ApplyChangeStatusDuration();

						// The actor-side merge runs once per target, so with several targets it is
						// applied several times.
						if (BattleUty.IsMergeParameterEffectSkillID(actionInfo_.skillID) == true) {
							// 活性は能力共有ですね
							ApplyMergeParameterEffectOnActor();
							changePosition = true;
						}
					}

					// changePosition is set only by merge skills, so the effect on the actor plays
					// only for them.
					if (changePosition == true) {
						// バフエフェクト表示
						// Display buff effect
						PlayEffect(EffectID.effect_BuffSingle, GetEffectPosByIndex(actionInfo_.partyIndex, actionInfo_.charaIndex),
							Vector3.zero, GetEffectScale());
					}

					// 行動者への誘発
					ApplyAdditionalEffectPostOnActor();
					ChangePhaseStep(STEP_POST);
					break;
				}
				case 80: {
					// 弱体(デバフ)
					bool changePosition = false;

					// 行動者への誘発
					ApplyAdditionalEffectPreOnActor();

					int target_num = actionInfo_.targetCharaCandidates.Count;
					for (int i = 0; i < target_num; ++i) {
						actionInfo_.CopyTargetCharaFromCandidates(i);

						// 対象変更(対象が庇う) ダメージが無いスキルだが, 根本処置を変更する
						// Change target (target protects) This skill has no damage, but change basic treatment
						float dummy;
						// A debuff runs the cover check only to switch the target. The ratio is
						// not used because there is no damage.
						TryChangeTargetByCover(i, out dummy);

						// スキル判定用に一部先行でやっちゃう
						// Proceed with some skill judgment first
						if (BattleUty.IsAbsorbParameterEffectSkillID(actionInfo_.skillID) == true) {
							ApplyAbsorbParameterEffectOnTarget();
						} else {
							// スキルの追加効果
							// Additional effect of skill
							ApplyStatusEffectOnTarget(false);
						}

						// 誘発対象への誘発
						ApplyAdditionalEffectHitOnTarget();

						// 保留効果値を計算
						// Calculate hold effect value
						ApplyChargeTurns();

						// 保留効果発動カウントを計算
						// Calculate hold effect activation count
						ApplyChangeStatusDuration();

						// An absorb skill applies to the actor after each target, like merge in
						// the enhance step. If any absorb happened the power-up sound plays;
						// otherwise the power-down sound plays.
						if (BattleUty.IsAbsorbParameterEffectSkillID(actionInfo_.skillID) == true) {
							// 魔力吸収は能力共有ですね
							// Magic absorption is the ability sharing
							ApplyAbsorbParameterEffectOnActor();
							changePosition = true;
						}
					}

					if (changePosition == true) {
						// バフエフェクト表示
						// Display buff effect
						PlayEffect(EffectID.effect_BuffSingle, GetEffectPosByIndex(actionInfo_.partyIndex, actionInfo_.charaIndex),
							Vector3.zero, GetEffectScale());

						PlaySound("SD_POWERUP01");
					} else {
						PlaySound("SD_POWERDOWN01");
					}

					// 行動者への誘発
					ApplyAdditionalEffectPostOnActor();
					ChangePhaseStep(STEP_POST);
					break;
				}
				case 90: {
					// 回収(強奪, 狩り)の結果判定
					// Result of collection (mug, hunt)
					bool ally_or_not = IsActorAlly();
					IBattleActor actor = GetActor();
					string skillID = actionInfo_.skillID;
					SkillData skill_data = BattleUty.GetSkillData(skillID);
					// Collect skills aimed at OneEnemy or AllEnemies count as mugs here and in
					// step 91. Every other collect skill counts as hunting.
					bool enemy1another_target = skill_data.Target == SkillTarget.OneEnemy || skill_data.Target == SkillTarget.AllEnemies;

					int target_num = actionInfo_.targetCharaCandidates.Count;
					for (int i = 0; i < target_num; ++i) {
						actionInfo_.CopyTargetCharaFromCandidates(i);
						bool targetAlly = IsTargetAlly();
						bool targetPlayer = IsTargetPlayer();
						IBattleActor target = GetTargetActor();
						// Every candidate's presentation step is reset here, so step 91 starts
						// each one from sub-step 0.
						if (targetAlly == true) {
							avatarInfoes_[actionInfo_.targetCharaIndex].ClearStep();
						} else {
							enemyInfoes_[actionInfo_.targetCharaIndex].ClearStep();
						}
						// Only targets in the damaged list, meaning those the physical step hit,
						// are processed further.
						if (actionInfo_.IsContainedInTargetCharaDamaged(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == false) {
							// 当たっていないモノは扱わない
							continue;
						}

						// 狩りで倒した敵からは経験値を得る
						// Gain experience from enemies defeated by hunting
						if (targetAlly == false && targetPlayer == false &&
							target.GetBattleStatus().AliveState == BattleAliveState.Knockout &&
							enemy1another_target == false) {
							// Hunting a knocked-out monster grants experience. A monster without
							// MonsterData gives 0.
							MonsterData monster = BattleUty.GetMonsterData(target.GetActorID());
							int exp = (monster != null) ? monster.Experience : 0;
							float totalExpMultiplier = DungeonMng.GetInstance().GetTotalExpMultiplier();
							// Experience is multiplied and truncated: 120 base with a total
							// multiplier of 1.5 gives 180, and 1.25 would give 150.
							int collectExp = (int)(exp * totalExpMultiplier);
							SetupCollectExpLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, collectExp, true);

							// 取得経験値記録
							// Recording of acquired experience value
							DungeonMng.GetInstance().LocalRecorder.CollectExp(
								targetAlly, targetPlayer, target, collectExp, true);

							BattleAcquisitionData.Acquisition.Exp += collectExp;
						}

						// This is the same precedence as in step 51: (arena and player target) or
						// the target can drop.
						if (IsArena() == true && targetPlayer == true || target.CanDrop == true) {
							if (enemy1another_target == true) {
								// 強奪
								bool overkill = target.GetHp() <= -target.GetTotalMaxHp();
								// overkill means HP at or below minus the total max HP. With 100
								// max HP, -100 counts and -99 does not. Mugs read StealType and
								// hunts read DropType for the rare check.
								BattleDropType dropType = target.StealType;
								bool rare = dropType == BattleDropType.Rare;
								// Success is read from the collected list filled by the roll in
								// step 51. Arena players lose orbs, and other targets drop items.
								if (actionInfo_.IsContainedInTargetCharaCollected(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
									if (IsArena() == true && targetPlayer == true) {
										HandleOrbDrop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, ally_or_not);
										DungeonMng.GetInstance().Recorder.StealOrb(
											ally_or_not, skillID, actor, target, actionInfo_.targetCharaIndex, true);
									} else {
										HandleItemDrop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, ally_or_not, overkill, rare);
										DungeonMng.GetInstance().Recorder.Steal(
											skillID, actor, target, actionInfo_.targetCharaIndex, true, overkill);
									}
								} else if (IsArena() == true && targetPlayer == true) {
									HandleOrbNotDrop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, ally_or_not,
										target.GetBattleStatus().OrbState == BattleOrbState.Vanish);
									DungeonMng.GetInstance().Recorder.StealOrb(
										ally_or_not, skillID, actor, target, actionInfo_.targetCharaIndex, false);
								} else {
									HandleItemNotDrop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, ally_or_not,
										overkill, rare, false, enemy1another_target);
									DungeonMng.GetInstance().Recorder.Steal(
										skillID, actor, target, actionInfo_.targetCharaIndex, false, overkill);
								}
								// Both mug counters go up on every mug attempt against such a
								// target, successful or not.
								target.GetBattleStatus().BattleTimesMugged += 1;
								target.GetBattleStatus().DungeonTimesMugged += 1;
							} else {
								// 狩り
								bool overkill = target.GetHp() <= -target.GetTotalMaxHp();
								BattleDropType dropType = target.DropType;
								bool rare = dropType == BattleDropType.Rare;
								if (actionInfo_.IsContainedInTargetCharaCollected(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
									if (IsArena() == true && targetPlayer == true) {
										HandleOrbDrop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, ally_or_not);
										DungeonMng.GetInstance().Recorder.Defeat(
											targetAlly, targetPlayer, target, -1, true, false, false);
										DungeonMng.GetInstance().Recorder.GetOrb(
											ally_or_not, skillID, actor, target, actionInfo_.targetCharaIndex);
									} else {
										HandleItemDrop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, ally_or_not, overkill, rare);
									}
								} else if (IsArena() == true && targetPlayer == true) {
									HandleOrbNotDrop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, ally_or_not,
										target.GetBattleStatus().OrbState == BattleOrbState.Vanish);
								} else {
									HandleItemNotDrop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, ally_or_not,
										overkill, rare, dropType == BattleDropType.None, enemy1another_target);
								}
								// Hunted targets are marked Finished whether or not the catch
								// succeeded.
								target.Finished = true;
							}
						} else if (enemy1another_target == true) {
							// 盗めるものが無い強奪
							bool overkill = target.GetHp() <= -target.GetTotalMaxHp();
							// A mug against a target with nothing to steal logs a collect miss and
							// records a failed steal. It still counts as a mug attempt.
							SetupCollectMissLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, true);
							DungeonMng.GetInstance().LocalRecorder.CollectMiss(
								targetAlly, targetPlayer, target, true);
							if (IsArena() == true && targetPlayer == true) {
								DungeonMng.GetInstance().Recorder.StealOrb(
									ally_or_not, skillID, actor, target, actionInfo_.targetCharaIndex, false);
							} else {
								DungeonMng.GetInstance().Recorder.Steal(
									skillID, actor, target, actionInfo_.targetCharaIndex, false, overkill);
							}
							target.GetBattleStatus().BattleTimesMugged += 1;
							target.GetBattleStatus().DungeonTimesMugged += 1;
						} else {
							// A hunt against a target that cannot drop only marks it Finished.
							target.Finished = true;
						}
					}

					// The presentation in step 91 is needed only if something was collected.
					if (actionInfo_.targetCharaCollected.Count > 0) {
						ChangePhaseStep(91);
					} else {
						ChangePhaseStep(STEP_POST);
					}
					break;
				}
				case 91: {
					// 回収(強奪, 狩り)の演出
					// Collection presentation
					string skillID = actionInfo_.skillID;
					SkillData skill_data = BattleUty.GetSkillData(skillID);
					bool enemy1another_target = skill_data.Target == SkillTarget.OneEnemy || skill_data.Target == SkillTarget.AllEnemies;

					// step_num counts candidates that are finished or skipped, and the phase moves
					// on once it reaches the candidate count. Each target runs its own sub-steps
					// in its ActorInfo, so several collected targets animate side by side across
					// calls.
					if (enemyInfoes_ != null) {
						int target_num = actionInfo_.targetCharaCandidates.Count;
						int step_num = 0;
						for (int i = 0; i < target_num; ++i) {
							actionInfo_.CopyTargetCharaFromCandidates(i);
							bool ally_or_not = IsActorAlly();
							bool targetAlly = IsTargetAlly();
							bool targetPlayer = IsTargetPlayer();
							IBattleActor target = GetTargetActor();
							// Candidates that were not collected, or whose collect already ran,
							// count as done without touching their ActorInfo.
							if (actionInfo_.IsContainedInTargetCharaCollected(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == false) {
								// 捕まえていないモノは扱わない
								++step_num;
								continue;
							}
							if (actionInfo_.IsContainedInTargetCharaCollectExecuted(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
								// 効果実行済みは扱わない
								++step_num;
								continue;
							}
							ActorInfo targetActorInfo;
							if (targetAlly == true) {
								targetActorInfo = avatarInfoes_[actionInfo_.targetCharaIndex];
							} else {
								targetActorInfo = enemyInfoes_[actionInfo_.targetCharaIndex];
							}

							// アリーナで, プレイヤーからはオーブ奪取, モンスターからはアイテム取得
							if (targetActorInfo.step == 0) {
								// Sub-step 0, set by ClearStep in step 90, sends arena players to
								// the orb path 20 and everyone else to the item path 10.
								if (IsArena() == true && targetPlayer == true) {
									targetActorInfo.ChangeStep(20);
								} else {
									targetActorInfo.ChangeStep(10);
								}
							}

							// Items run 10 to 15 and orbs run 20 to 23. Both end at 30, and the
							// collect-executed list then keeps the target out of further work.
							switch (targetActorInfo.step) { // ステップによって演出変更
								case 10: { // 取得開始
									if (IsAutoBattle() == true) { // モーションスキップ時
										targetActorInfo.ChangeStep(15);
									} else {
										Effect effect;
										if (enemy1another_target == true) {
											effect = PlayEffect(EffectID.effect_Mug, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
										} else {
											effect = PlayEffect(EffectID.effect_Collect, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
										}
										if (effect != null) {
											effect.StartMove("effect_get_01");
										}
										targetActorInfo.effect = effect;
										bool overkill = target.GetHp() <= -target.GetTotalMaxHp();
										// The item shown is chosen by GetDropID with the same
										// overkill and rare rules as step 90. Mugs read StealType
										// and hunts read DropType.
										BattleDropType typeDrop = (enemy1another_target == true) ? target.StealType : target.DropType;
										bool rare = typeDrop == BattleDropType.Rare;
										string itemID = target.GetDropID(overkill, rare);
										targetActorInfo.model.GetItemIcon().SetItemID(itemID);
										targetActorInfo.itemPos = GetEffectNodePosByIndex(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, "item");
										targetActorInfo.itemRatio = 0f;
										targetActorInfo.ChangeStep(11);
									}
									break;
								}
								case 11: { // ドロップアイテムが取得正面に誘導されるモーション(アイテムアイコン向け)
									int party_index = actionInfo_.targetPartyIndex;
									int chara_index = actionInfo_.targetCharaIndex;
									targetActorInfo.itemPos = GetEffectNodePosByIndex(party_index, chara_index, "item");
									targetActorInfo.itemRatio = 0f;
									// Holds the item at the target's item node for 25 stepCount
									// units. A hunt also plays the vanish sound when the hold
									// ends.
									if (targetActorInfo.stepCount >= 25f) {
										if (enemy1another_target == false) {
											PlaySound("SD_E_DEATH02");
										}
										targetActorInfo.ChangeStep(12);
									}
									break;
								}
								case 12: { // モンスター本体が消えるモーション
									float ratio;
									// The ratio rises linearly to 1 over 25 units (0.4 at 10). It
									// fades hunted monsters out and drives itemRatio, while mugged
									// targets stay visible.
									if (targetActorInfo.stepCount >= 25f) {
										ratio = 1f;
									} else {
										ratio = targetActorInfo.stepCount / 25f;
									}
									if (enemy1another_target == false) {
										targetActorInfo.vanishRatio = ratio;
									}
									int chara_index = actionInfo_.targetCharaIndex;
									int party_index = actionInfo_.targetPartyIndex;
									targetActorInfo.itemPos = GetEffectNodePosByIndex(party_index, chara_index, "item");
									targetActorInfo.itemRatio = ratio;
									if (targetActorInfo.stepCount >= 25f) {
										Effect effect = targetActorInfo.effect;
										if (effect != null) {
											effect.StartMove("effect_get_02");
										}
										targetActorInfo.ChangeStep(13);
									}
									break;
								}
								case 13: { // ドロップアイテムを触った or 全てのアイテムを獲得演出に移行
									bool buttonDecide = false;
									ShopStockItemIcon icon = null;
									if (targetActorInfo.model != null) {
										icon = targetActorInfo.model.GetItemIcon();
									}
									if (icon != null) { // 通常操作
										if (icon.IsButtonDecide() == true) {
											icon.ResetButton();
											buttonDecide = true;
										}
									}
									// The item waits for a tap on its icon or 75 stepCount units,
									// whichever comes first. ResetButton clears the tap, so one
									// tap is used only once.
									if (targetActorInfo.stepCount >= 75f) { // 時間経過による移行
										buttonDecide = true;
									}
									int chara_index = actionInfo_.targetCharaIndex;
									int party_index = actionInfo_.targetPartyIndex;
									targetActorInfo.itemPos = GetEffectNodePosByIndex(party_index, chara_index, "item");
									if (buttonDecide == true) { // アイテムを獲得演出に移行
										Effect effect = targetActorInfo.effect;
										if (effect != null) {
											effect.StartMove("effect_get_03");
										}
										targetActorInfo.ChangeStep(14);
									}
									break;
								}
								case 14: { // アイテムを操作キャラまで誘導(アイテムアイコン向け)
									// The item eases from the target toward the actor on x and y
									// with a quarter sine over 20 units (0.71 at 10). z keeps the
									// target's item depth.
									float ratio = Mathf.Sin(Mathf.PI * 0.5f * targetActorInfo.stepCount / 20f);
									Vector3 pos_targetItem = GetEffectNodePosByIndex(
										actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, "item");
									Vector3 pos_orgChara = GetEffectPosByIndex(actionInfo_.partyIndex, actionInfo_.charaIndex);
									Vector3 pos;
									pos.x = pos_targetItem.x * (1f - ratio) + pos_orgChara.x * ratio;
									pos.y = pos_targetItem.y * (1f - ratio) + pos_orgChara.y * ratio;
									pos.z = pos_targetItem.z;
									targetActorInfo.itemPos = pos;
									if (targetActorInfo.stepCount >= 20f) {
										PlaySound("SD_COLLECT01");
										targetActorInfo.ChangeStep(15);
									}
									break;
								}
								case 15: { // 取得したアイテムを獲得系UIに入れるモーション
									targetActorInfo.itemRatio = 0f;
									if (enemy1another_target == false) {
										// A hunted target vanishes and is recorded as defeated
										// here, with its Collected, Overkill and Finished flags. A
										// mark on that index is cleared.
										target.GetBattleStatus().ChangeAliveState(BattleAliveState.Vanish);
										DungeonMng.GetInstance().Recorder.Defeat(
											targetAlly, targetPlayer, target, actionInfo_.targetCharaIndex,
											target.Collected, target.Overkill, target.Finished);
										if (actionInfo_.markedPartyIndex != 0 && actionInfo_.markedCharaIndex == actionInfo_.targetCharaIndex) {
											actionInfo_.markedCharaIndex = -1;
										}
									}
									// Marking the target as executed makes the check above skip it
									// from the next call on.
									actionInfo_.AddTargetCharaFromCandidatesToCollectExecuted(i);
									targetActorInfo.ChangeStep(30);
									break;
								}
								case 20: { // 取得中(オーブ奪取)
									if (IsAutoBattle() == true) {
										targetActorInfo.ChangeStep(23);
									} else {
										targetActorInfo.ChangeStep(21);
									}
									break;
								}
								case 21: { // 獲得オーブを獲得運搬物で強調表示&アニメ再生
									if (orbStockers_ != null) {
										// orbStockers_ index 0 serves the ally side and 1 the
										// enemy side. The highlighted slot is the acquired count
										// plus this target's position in the collected list: with
										// 2 orbs acquired and this target collected second (index
										// 1), slot 3 is highlighted. A slot outside the stocker is
										// skipped.
										BattleOrbStocker orbStocker = orbStockers_[ally_or_not ? 0 : 1];
										int acquiring = orbStocker.GetAcquiredOrbNum();
										int stoleNum = actionInfo_.GetTargetCharaCollectedIndex(
											actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);
										if (stoleNum >= 0) {
											acquiring += stoleNum;
										}
										if (acquiring >= 0 && acquiring < orbStocker.GetOrbNum()) {
											orbStocker.GetOrb(acquiring).StartAnim(BattleModel.AnimType.OrbFrame_Acquiring);
										}
									}
									targetActorInfo.ChangeStep(22);
									break;
								}
								case 22: { // 来るモーション
									// Waits 30 units before playing the collect sound.
									if (targetActorInfo.stepCount >= 30f) {
										PlaySound("SD_COLLECT01");
										targetActorInfo.ChangeStep(23);
									}
									break;
								}
								case 23: { // 獲得オーブを獲得済み状態にして運搬物で強調表示
									targetActorInfo.itemRatio = 0f;
									if (orbStockers_ != null) {
										BattleOrbStocker orbStocker = orbStockers_[ally_or_not ? 0 : 1];
										int acquired = orbStocker.GetAcquiredOrbNum();
										// Marks the next free slot as acquired and raises the
										// count by one, so each orb taken fills the following
										// slot.
										if (acquired >= 0 && acquired < orbStocker.GetOrbNum()) {
											orbStocker.GetOrb(acquired).StartAnim(BattleModel.AnimType.OrbFrame_Acquired);
											orbStocker.SetAcquiredOrbNum(orbStocker.GetAcquiredOrbNum() + 1);
										}
									}
									actionInfo_.AddTargetCharaFromCandidatesToCollectExecuted(i);
									targetActorInfo.ChangeStep(30); // 完了
									break;
								}
								case 30: {
									// 終わったら完了数に数える
									++step_num;
									break;
								}
							}
							// Only targets still animating advance their own counter. Skipped ones
							// keep theirs.
							targetActorInfo.stepCount += (60f * Time.deltaTime);
						}

						// 全て終わったか判定
						if (step_num >= target_num) {
							ChangePhaseStep(STEP_POST);
						}
					}
					break;
				}
				case 100: {
					// 逃げるスキル(テレポート, 泡)
					if (IsAutoBattle() == true || phaseCount_ >= 10f) {
						ChangePhaseStep(101);
					}
					break;
				}
				case 101: {
					// 逃げるスキル結果判定(テレポート, 泡)
					float p = CalcEscapeSuccessRate();
					// One roll decides the whole escape. Success makes every living candidate
					// flee, and failure affects nobody.
					if (UnityEngine.Random.Range(0f, 100f) < p * 100f) {
						ChangePhaseStep(102);
					} else {
						ChangePhaseStep(103);
					}
					break;
				}
				case 102: {
					// 逃げるスキル演出(テレポート, 泡)
					float ratio;
					// The fade ratio is phaseCount_ / 30, so 0.5 at 15. It is applied to every
					// living candidate on each call.
					if (phaseCount_ >= 30f) {
						ratio = 1f;
					} else {
						ratio = phaseCount_ / 30f;
					}
					int target_num = actionInfo_.targetCharaCandidates.Count;
					for (int i = 0; i < target_num; ++i) {
						actionInfo_.CopyTargetCharaFromCandidates(i);
						bool targetAlly = IsTargetAlly();
						IBattleActor target = GetTargetActor();
						// Candidates who are not alive get no fade and do not change state.
						if (target.GetBattleStatus().AliveState == BattleAliveState.Alive) {
							if (targetAlly) {
								avatarInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio;
							} else {
								enemyInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio;
							}
						}
					}

					if (IsAutoBattle() == true || phaseCount_ >= 30f) {
						for (int i = 0; i < target_num; ++i) {
							actionInfo_.CopyTargetCharaFromCandidates(i);
							bool targetAlly = IsTargetAlly();
							bool targetPlayer = IsTargetPlayer();
							IBattleActor target = GetTargetActor();
							// Only candidates still Alive switch to Flee. A mark on a fleeing
							// character is cleared only when both its party and index match.
							if (target.GetBattleStatus().AliveState == BattleAliveState.Alive) {
								// 生存己認定挟んだ形ならここで切り替え
								target.GetBattleStatus().ChangeAliveState(BattleAliveState.Flee);
								// 逃走ログ
								SetupFleeLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);

								// 逃走時の記録
								// Record when fleeing
								DungeonMng.GetInstance().LocalRecorder.Flee(targetAlly, targetPlayer, target);

								// マーク解除
								if (actionInfo_.markedPartyIndex == actionInfo_.targetPartyIndex &&
									actionInfo_.markedCharaIndex == actionInfo_.targetCharaIndex) {
									actionInfo_.markedCharaIndex = -1;
								}
							}
						}
						ChangePhaseStep(STEP_POST);
					}
					break;
				}
				case 103: {
					// 逃げるスキル演出失敗時(テレポート, 泡)
					// 対象情報の事前設定が狂いそうなので, 対象情報を上書きしておく
					actionInfo_.targetPartyIndex = actionInfo_.partyIndex;
					// The target fields are pointed at the actor, so the failure log and record
					// name the actor.
					actionInfo_.targetCharaIndex = actionInfo_.charaIndex;

					bool ally_or_not = IsTargetAlly();
					bool player_or_not = IsTargetPlayer();
					IBattleActor actor = GetTargetActor();

					// 逃走失敗ログ
					SetupFleeMissLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);

					// 記録
					// Record
					DungeonMng.GetInstance().LocalRecorder.FleeMiss(ally_or_not, player_or_not, actor);

					ChangePhaseStep(STEP_POST);
					break;
				}
				case 110: {
					// 自分だけ逃げれるスキル(逃亡, 撤退)
					if (IsAutoBattle() == true || phaseCount_ >= 10f) {
						ChangePhaseStep(111);
					}

					break;
				}
				case 111: {
					// 自分だけ逃げれるスキル演出(逃亡, 撤退)
					float ratio;
					if (phaseCount_ >= 30f) {
						ratio = 1f;
					} else {
						ratio = phaseCount_ / 30f;
					}
					// Self-only escape reads the target fields, so they must already refer to the
					// fleeing character when this step runs. The fade and the Flee switch follow
					// the same timing as step 102.
					bool ally_or_not = IsTargetAlly();
					bool player_or_not = IsTargetPlayer();
					IBattleActor actor = GetTargetActor();
					if (ally_or_not == true) {
						avatarInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio;
					} else {
						enemyInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio;
					}

					if (IsAutoBattle() == true || phaseCount_ >= 30f) {
						// 生存己認定挟んだ形ならここで切り替え
						actor.GetBattleStatus().ChangeAliveState(BattleAliveState.Flee);
						// 逃走ログ
						SetupFleeLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);

						// 逃走時の記録
						// Record when fleeing
						DungeonMng.GetInstance().LocalRecorder.Flee(ally_or_not, player_or_not, actor);

						// マーク解除
						if (actionInfo_.markedPartyIndex == actionInfo_.targetPartyIndex &&
							actionInfo_.markedCharaIndex == actionInfo_.targetCharaIndex) {
							actionInfo_.markedCharaIndex = -1;
						}
						ChangePhaseStep(STEP_POST);
					}
					break;
				}
				case 120: {
					// 逃走した対象を復帰させる
					if (IsAutoBattle() == true || phaseCount_ >= 10f) {
						// The cut-off target becomes Alive as soon as the wait ends, before it
						// fades back in during step 121.
						GetTargetActor().GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);
						ChangePhaseStep(121);
					}
					break;
				}
				case 121: {
					{
						float ratio;
						// fleeRatio falls from 1 to 0 over 30 units (0.5 at 15), reversing the
						// flee fade.
						if (phaseCount_ >= 30f) {
							ratio = 0f;
						} else {
							ratio = 1f - (phaseCount_ / 30f);
						}
						bool ally_or_not = IsTargetAlly();
						bool player_or_not = IsTargetPlayer();
						IBattleActor actor = GetTargetActor();
						if (ally_or_not == true) {
							avatarInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio;
						} else {
							enemyInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio;
						}

						if (IsAutoBattle() == true || phaseCount_ >= 30f) {
							// 復帰ログ
							SetupCutOffLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);

							// 記録
							// Record
							DungeonMng.GetInstance().Recorder.CutOff(ally_or_not, player_or_not, actor);
							DungeonMng.GetInstance().LocalRecorder.CutOff(ally_or_not, player_or_not, actor);

							ChangePhaseStep(STEP_POST);
						}
						break;
					}
				}
				// Only turn-advance skills act, and only in battles with a positive TurnLimit.
				// Anything else goes straight to the post step.
				case 130: {
					// ターン操作系
					if (BattleUty.IsAdvanceTurnToLimitSkillID(actionInfo_.skillID) == true) {
						// 残りターン進行
						if (DungeonMng.GetInstance().GetCurrentBattleData().TurnLimit > 0) {
							// 残ターン数補足
							ChangePhaseStep(131);
						} else {
							// 残りターン無しは無視
							ChangePhaseStep(STEP_POST);
						}
					} else {
						// それ以外
						ChangePhaseStep(STEP_POST);
					}
					break;
				}
				case 131: {
					// 残りターン進行
					SetupAdvanceTurnToLimitLog();
					ChangePhaseStep(132);
					break;
				}
				case 132: {
					// 残りターン進行演出用ウェイト
					if (IsAutoBattle() == true || phaseCount_ >= 30f) {
						ChangePhaseStep(133);
					}
					break;
				}
				case 133: {
					// 残りターン進行演出用ターン数挙動
					float ratio;
					// A double sine ease over 180 units: at 45 the ratio is about 0.05, at 90
					// exactly 0.5 and at 135 about 0.95, so the counter moves slowly at both ends.
					if (phaseCount_ >= 180f) {
						ratio = 1f;
					} else {
						float v = 1f * phaseCount_ / 180f;
						v = (-0.5f + v) * Mathf.PI;
						v = Mathf.Sin(v); //-1 ~ 0 ~ 1
						v = Mathf.Sin(0.5f * Mathf.PI * v); //-1 ~ 0 ~ 1
						ratio = 0.5f + 0.5f * v;
					}

					int turnNow = DungeonMng.GetInstance().GetCurrentTurnIndex();
					int turnLimit = DungeonMng.GetInstance().GetCurrentBattleData().TurnLimit - 1; // ターンリミットから1を引いた値以下の数値
					// With current turn 3 and TurnLimit 10, turnLimit is 9, and at ratio 0.5 the
					// shown turn is 3 + 6 × 0.5 = 6. The count sound plays only when the shown
					// turn changes.
					int turnCount = (int)(turnNow + (turnLimit - turnNow) * ratio);
					bool seStart = (turnCount == BattleMng.GetInstance().GetTurn()) ? false : true;
					BattleMng.GetInstance().SetTurn(turnCount);
					if (seStart == true) {
						PlaySound("count01", true);
					}

					// When the wait ends, the turn is set to TurnLimit - 1 in both the dungeon and
					// battle managers, whatever the ease reached.
					if (IsAutoBattle() == true || phaseCount_ >= 180f) {
						// ターンリミットを現在ターンにして処理完了
						DungeonMng.GetInstance().SetCurrentTurnIndex(turnLimit);
						BattleMng.GetInstance().SetTurn(turnLimit);

						ChangePhaseStep(134);
					}
					break;
				}
				case 134: {
					// 残りターン進行演出用ポストウェイト
					if (IsAutoBattle() == true || phaseCount_ >= 30f) {
						ChangePhaseStep(STEP_POST);
					}
					break;
				}
				case 140: {
					// その他(演出なし)
					ChangePhaseStep(STEP_POST);
					break;
				}
				case 150: {
					// エフェクト参照をクリア
					if (avatarInfoes_ != null) {
						// Effect references held in every ActorInfo are dropped before the next
						// repeat or the next actor.
						for (int i = 0; i < avatarNum_; ++i) {
							avatarInfoes_[i].effect = null;
						}
					}
					if (enemyInfoes_ != null) {
						for (int i = 0; i < enemyNum_; ++i) {
							enemyInfoes_[i].effect = null;
						}
					}

					{
						// 行動回数判定
						actionInfo_.actionCount++;
						// Each repeat runs the pre step again with the same actionInfo_. The skill
						// is stored only after the last repeat.
						if (actionInfo_.actionCount < actionInfo_.actionNum) {
							// 行動の処置を複数回やる
							ChangePhaseStep(STEP_PRE);
						} else {
							// 前回行動スキル保存
							if (actionInfo_.partyIndex == 0) {
								// orgSkillID, the selected skill even when a trace replaced it,
								// becomes the last skill of the actor's side and of the whole
								// battle.
								BattleQuantityData.Quantity.LastSkillID = actionInfo_.orgSkillID;
							} else {
								BattleQuantityData.EnemyQuantity.LastSkillID = actionInfo_.orgSkillID;
							}
							BattleQuantityData.WholeQuantity.LastSkillID = actionInfo_.orgSkillID;

							// 追跡可能スキルはここで保存
							if (BattleUty.IsTraceSkillID(actionInfo_.orgSkillID) == false) {
								// Trace skills are not stored as traceable, so a later trace
								// copies the last non-trace skill.
								if (actionInfo_.partyIndex == 0) {
									BattleQuantityData.Quantity.LastTraceableSkillID = actionInfo_.orgSkillID;
								} else {
									BattleQuantityData.EnemyQuantity.LastTraceableSkillID = actionInfo_.orgSkillID;
								}
								BattleQuantityData.WholeQuantity.LastTraceableSkillID = actionInfo_.orgSkillID;
							}

							ChangePhaseStep(151);
						}
					}
					break;
				}
				case 151: {
					// The step stays put while the log still has timeline entries.
					bool can_go_next = true;
					{
						// ログ処理完了を待つ
						if (log_ != null) {
							if (log_.IsLogTimelineExist()) {
								can_go_next = false;
							}
						}
					}

					if (can_go_next == true) {
						// If the target info is no longer legal, knockout handling is skipped:
						// auto battle goes to step 180 and otherwise to STEP_BACKWARD.
						if (IsTargetInfoLegal() == false) {
							// 死亡状態適用スキップ
							if (IsAutoBattle() == true) {
								ChangePhaseStep(180);
							} else {
								ChangePhaseStep(STEP_BACKWARD);
							}
						} else {
							ChangePhaseStep(152);
						}
					}
					break;
				}
				case 152: {
					// HP0になったキャラの戦闘不能モーション開始
					int org_party_index = actionInfo_.targetPartyIndex;
					// Scans the target's party first and then the other one, overwriting the
					// target fields as it goes. Anyone still Alive with HP at or below 0 starts
					// the Down animation. targetPartyIndex is restored afterwards, while
					// targetCharaIndex keeps the last scanned index.
					int others_party_index = (org_party_index == 0) ? 1 : 0;
					int deadNum = 0;
					bool monsterDead = false;
					for (int i = 0; i < 2; ++i) {
						actionInfo_.targetPartyIndex = (i == 0) ?
							org_party_index : others_party_index;
						int num = (actionInfo_.targetPartyIndex == 0) ? avatarNum_ : enemyNum_;
						for (int j = 0; j < num; ++j) {
							actionInfo_.targetCharaIndex = j;
							bool playerOrNot = IsTargetPlayer();
							IBattleActor parentActor = GetTargetActor();
							if (playerOrNot == true) {
								if (parentActor.GetBattleStatus().AliveState == BattleAliveState.Alive &&
									parentActor.GetHp() <= 0) {
									StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.Down);
									++deadNum;
								}
							} else {
								if (parentActor.GetBattleStatus().AliveState == BattleAliveState.Alive &&
									parentActor.GetHp() <= 0) {
									StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.Down);
									++deadNum;
									monsterDead = true;
								}
							}
						}
					}
					// Restores the party only, so later target reads use the saved side.
					actionInfo_.targetPartyIndex = org_party_index;

					// The death sound plays only when a monster went down. With nobody down,
					// knockout handling is skipped.
					if (deadNum > 0) {
						if (monsterDead == true) {
							PlaySound("SD_E_DEATH01");
						}
						ChangePhaseStep(153);
					} else {
						if (IsAutoBattle() == true) {
							ChangePhaseStep(180);
						} else {
							ChangePhaseStep(STEP_BACKWARD);
						}
					}
					break;
				}
				case 153: {
					// 戦闘不能演出
					if (IsAutoBattle() == true || phaseCount_ >= 30f) {
						IBattleActor actor = GetActor();
						bool player_or_not = IsActorPlayer();

						// 道連れ状態なら, 対象が倒れた時に自分も倒れる
						// With the Michidure status, the actor falls together with a fallen target
						bool change = false;
						// Michidure: an actor that is still alive with this status falls too if
						// any candidate is Alive with HP at or below 0. Its HP drops to 0 but its
						// state stays Alive, so step 155 knocks it out with the others.
						if (actor.GetBattleStatus().AliveState == BattleAliveState.Alive &&
							actor.GetBattleStatus().HasStatus(StatusEffect.Michidure)) {

							int target_num = actionInfo_.targetCharaCandidates.Count;
							for (int i = 0; i < target_num; ++i) {
								actionInfo_.CopyTargetCharaFromCandidates(i);
								IBattleActor target = GetTargetActor();

								// いずれかの対象が倒れていたらOK
								if (target.GetBattleStatus().AliveState == BattleAliveState.Alive &&
									target.GetHp() <= 0) {
									change = true;
									break;
								}
							}

							// いずれかの対象が倒れていた場合はここから演出に入る
							if (change == true) {
								// Damage equal to the current HP brings it to exactly 0. An actor
								// already at 0 takes nothing more.
								if (actor.GetHp() > 0) {
									ApplyDamageOrHeal(actor, -actor.GetHp(), false, true);
								}
								//スキルを使った演出
								PlayEffect(EffectID.effect_CurseSingle, GetEffectPosByIndex(actionInfo_.partyIndex, actionInfo_.charaIndex), Vector3.zero, GetEffectScale());
								PlaySound("SD_CURSE01");
								if (player_or_not == true) {
									StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleModel.AnimType.Down);
								} else {
									StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleModel.AnimType.Down);
								}
							}
						}
						if (change == true) {
							ChangePhaseStep(154);
						} else {
							ChangePhaseStep(155);
						}
					}
					break;
				}
				case 154: {
					// 消えるの待つ
					if (IsAutoBattle() == true || phaseCount_ >= 30f) {
						ChangePhaseStep(155);
					}
					break;
				}
				case 155: {
					// 戦闘不能処理
					int org_party_index = actionInfo_.targetPartyIndex;
					int others_party_index = (org_party_index == 0) ? 1 : 0;
					// The state test, not the candidate list, decides who is knocked out, so
					// characters downed as a side effect are handled too.
					for (int i = 0; i < 2; ++i) {
						actionInfo_.targetPartyIndex = (i == 0) ?
							org_party_index : others_party_index;
						int num = (actionInfo_.targetPartyIndex == 0) ? avatarNum_ : enemyNum_;
						for (int j = 0; j < num; ++j) {
							actionInfo_.targetCharaIndex = j;
							bool ally_or_not = IsTargetAlly();
							bool player_or_not = IsTargetPlayer();
							IBattleActor target = GetTargetActor();
							ActorInfo targetActorInfo;
							if (ally_or_not == true) {
								targetActorInfo = avatarInfoes_[actionInfo_.targetCharaIndex];
							} else {
								targetActorInfo = enemyInfoes_[actionInfo_.targetCharaIndex];
							}
							// オーダーを見ての周回ではなくなので, 巻き添えで戦闘不能になったキャラの戦闘不能処置用に変更
							if (target.GetBattleStatus().AliveState == BattleAliveState.Alive &&
								target.GetHp() <= 0) {
								// 生存状態遷移
								target.GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
								// When the regulation asks for it, a knocked-out character also
								// loses its pending skill selection.
								if (BattleUty.GetBattleRegulation().resetSelectOnKnockout_ == true) {
									CancelSkillSelect(target);
								}

								// オーブが通常状態なら戦闘不能状態に, それ以外は消滅させる
								if (target.GetBattleStatus().OrbState == BattleOrbState.Alive) {
									// An orb in the Alive state becomes Knockout. Any other orb
									// state becomes Vanish, and an arena player whose orb had not
									// yet vanished is recorded as defeated at that moment.
									target.GetBattleStatus().ChangeOrbState(BattleOrbState.Knockout);
								} else {
									if (target.GetBattleStatus().OrbState != BattleOrbState.Vanish && IsArena() == true && player_or_not == true) {
										DungeonMng.GetInstance().Recorder.Defeat(
											ally_or_not, player_or_not, target, -1, false, false, false);
									}
									target.GetBattleStatus().ChangeOrbState(BattleOrbState.Vanish);
								}

								// オーブモーションに合わせて, 体の誘発アニメーションの変更
								SetupOrbAnim(targetActorInfo.model, target);

								// 戦闘不能に入るログを用意
								SetupDefeatLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);

								// 戦闘不能時の記録
								// Record when incapacitated
								if (player_or_not == true) {
									// Players outside the arena get a global defeat record. Arena
									// players are recorded globally only through the orb path
									// above. Monsters are recorded locally with their index.
									if (!IsArena()) {
										DungeonMng.GetInstance().Recorder.Defeat(
											ally_or_not, player_or_not, target, -1, false, false, false);
									}
									DungeonMng.GetInstance().LocalRecorder.Defeat(
										ally_or_not, player_or_not, target, -1, false, false, false);
								} else {
									DungeonMng.GetInstance().LocalRecorder.Defeat(
											ally_or_not, player_or_not, target, actionInfo_.targetCharaIndex, false, false, false);
								}

								// 相手が敵ならば、経験値取得ログを挿入
								// If the opponent is an enemy, insert an experience acquisition log
								if (!ally_or_not && !player_or_not) {
									// Experience follows the same rule as hunting, with 0 for a
									// monster that has no MonsterData.
									MonsterData monster = BattleUty.GetMonsterData(target.GetActorID());

									//モンスターデータは、PKレベルのようなどうしても取得ができないもの(ニーズで使用部分のみMonsterDataになっている)がいるので、NULLチェック(ない場合は経験値＝０)
									int exp = (monster != null) ? monster.Experience : 0;
									float totalExpMultiplier = DungeonMng.GetInstance().GetTotalExpMultiplier();
									// 80 base with a 1.5 multiplier adds 120 to the battle's
									// acquired experience.
									int collectExp = (int)((float)exp * totalExpMultiplier);
									SetupCollectExpLog(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, collectExp, false);

									// 取得経験値記録
									// Recording of acquired experience value
									DungeonMng.GetInstance().LocalRecorder.CollectExp(
										ally_or_not, player_or_not, target, collectExp, false);

									BattleAcquisitionData.Acquisition.Exp += collectExp;
								}

								// 戦闘不能誘発
								ApplyInductionEffects(InductionTiming.Knockout);

							}
						}
					}
					// Restores the party index after the two-side scan, as in step 152.
					actionInfo_.targetPartyIndex = org_party_index;

					ChangePhaseStep(156);
					break;
				}
				case 156: {
					// モデル操作後戦闘不能モーション正規終了待ち
					if (IsAutoBattle() == true) {
						ChangePhaseStep(157);
					} else {
						int org_party_index = actionInfo_.targetPartyIndex;
						int others_party_index = (org_party_index == 0) ? 1 : 0;
						int waitNum = 0;
						for (int i = 0; i < 2; ++i) {
							actionInfo_.targetPartyIndex = (i == 0) ?
								org_party_index : others_party_index;
							int num = (actionInfo_.targetPartyIndex == 0) ? avatarNum_ : enemyNum_;
							for (int j = 0; j < num; ++j) {
								actionInfo_.targetCharaIndex = j;
								// Counts characters whose animation is looping or has ended. The
								// step moves on once that covers every avatar and enemy.
								if (IsModelAnimLoop(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true ||
									IsModelAnimEnd(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex) == true) {
									++waitNum;
								}
							}
						}
						actionInfo_.targetPartyIndex = org_party_index;
						// The total is avatarNum_ + enemyNum_, so every character on both sides
						// must have settled.
						if (waitNum >= (avatarNum_ + enemyNum_)) {
							ChangePhaseStep(157);
						}
					}
					break;
				}
				case 157: {
					// ログ処理完了を待つ
					if (log_ == null || log_.IsLogTimelineExist() == false) {
						ChangePhaseStep(158);
					}
					break;
				}
				case 158: {
					// 再生持ちの蘇生
					int org_party_index = actionInfo_.targetPartyIndex;
					int others_party_index = (org_party_index == 0) ? 1 : 0;
					int waitNum = 0;
					for (int i = 0; i < 2; ++i) {
						actionInfo_.targetPartyIndex = (i == 0) ?
							org_party_index : others_party_index;
						int num = (actionInfo_.targetPartyIndex == 0) ? avatarNum_ : enemyNum_;
						for (int j = 0; j < num; ++j) {
							actionInfo_.targetCharaIndex = j;
							bool ally_or_not = IsTargetAlly();
							bool player_or_not = IsTargetPlayer();
							IBattleActor target = GetTargetActor();
							ActorInfo targetActorInfo;
							if (ally_or_not == true) {
								targetActorInfo = avatarInfoes_[actionInfo_.targetCharaIndex];
							} else {
								targetActorInfo = enemyInfoes_[actionInfo_.targetCharaIndex];
							}
							// A knocked-out character with Reraise has the status consumed and
							// returns to Alive. Its orb, unless vanished, gets a new state and
							// animation, and ApplyRevive runs without a skill ID.
							if (target.GetBattleStatus().AliveState == BattleAliveState.Knockout &&
								target.GetBattleStatus().HasStatus(StatusEffect.Reraise) == true) {
								// 再生持ち
								// Has Reproduction
								CharacterBattleStatus battleStatus = target.GetBattleStatus();
								// Clearing Reraise first means it is used only once.
								battleStatus.ClearStatus(StatusEffect.Reraise, false);
								target.GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);
								if (target.GetBattleStatus().OrbState != BattleOrbState.Vanish) {
									target.GetBattleStatus().ChangeOrbState(BattleOrbState.SeriousWeakness);
									SetupOrbAnim(targetActorInfo.model, target);
								}
								if (player_or_not == true) {
									StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.BattleWait);
								} else {
									StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleModel.AnimType.Wait);
								}
								PlayEffect(EffectID.effect_CureStatusSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
								ApplyRevive(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, target, null);
								++waitNum;
							}
						}
					}
					// The revive sound plays once if anyone came back.
					if (waitNum > 0) {
						PlaySound("SD_HEAL02");
					}
					ChangePhaseStep(159);
					break;
				}
				case 159: {
					// ログ処理完了を待つ
					if (log_ == null || log_.IsLogTimelineExist() == false) {
						ChangePhaseStep(160);
					}
					break;
				}
				case 160: {
					// 蘇生演出待ち
					if (IsAutoBattle() == true || phaseCount_ >= 30f) {
						// After 30 units, or at once in auto battle, the action ends through step
						// 180 in auto battle and through STEP_BACKWARD otherwise.
						if (IsAutoBattle() == true) {
							ChangePhaseStep(180);
						} else {
							ChangePhaseStep(STEP_BACKWARD);
						}
					}
					break;
				}
				case 170: {
					// 行動キャラが後ろに下がってくる演出
					bool ally_or_not = IsActorAlly();
					float ratio;
					// The reverse of step 20: the ratio is 1 − sin(π/2 · phaseCount_ / 10), so
					// about 0.29 at 5 and 0 at 10.
					if (phaseCount_ >= 10f) {
						ratio = 0f;
					} else {
						ratio = 1f - Mathf.Sin(0.5f * Mathf.PI * phaseCount_ / 10f);
					}
					if (ally_or_not == true) {
						avatarInfoes_[actionInfo_.charaIndex].forwardRatio = ratio;
					} else {
						enemyInfoes_[actionInfo_.charaIndex].forwardRatio = ratio;
					}
					if (phaseCount_ >= 10f) {
						ChangePhaseStep(180);
					}
					break;
				}
				case 180: {
					// 行動終了処置
					IBattleActor orgActor = GetActor();
					{
						// 必殺ゲージ減少
						if (orgActor.GetActionStatus().IsActionSelect() == true) {
							// Charge and selection are reset only while a selection is still set,
							// and a player's status display clears its skill info. ActionDone is
							// set either way, and then step 10 looks for the next actor.
							orgActor.GetActionStatus().ResetActionCharge(actionInfo_.skillIndex);
							orgActor.GetActionStatus().ResetActionSelect();
							if (IsActorPlayer() == true) {
								orgActor.GetStatusDisplay().ResetSkillInfo(0);
							}
						}
					}
					{
						// 行動済み処置
						orgActor.GetActionStatus().ActionDone = true;
					}

					// Going back to step 10 makes the phase loop over actors until selection
					// fails.
					ChangePhaseStep(10);
					break;
				}
				// The end step and any unknown step land here.
				case 190:
				default: {
					// とりあえずちょい待ち(オートの場合のみ)
					if (IsAutoBattle() == true || phaseCount_ >= 30f) {
						// Waits 30 units unless auto battle, then switches the battle to
						// BattleMng.Phase.End.
						ChangePhase(BattleMng.Phase.End);
					}
					break;
				}
			}
		}

		#endregion
	}
}
