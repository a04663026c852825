 /*
  * Resolves triggered (induction) effects during battle and answers per-actor state queries for
  * the battle scene. GetInductionEffect takes the definitions for one timing, keeps those whose
  * source skill sits in any actor's action slots and whose conditions pass against the current
  * action (actionInfo_, GetActor, GetTargetActor), and returns clones stamped with the owning
  * actor. ApplyChangeStatusDurationImpl, ApplyRevive and ApplyInductionEffects use that list to
  * change turn counts or heal amounts, or to deal damage, charge turns, change durations and apply
  * status; results go to battle logs and the dungeon recorders. GetModifiedCharaIndexes expands
  * one position into target positions. The remaining checks read avatarInfoes_ or enemyInfoes_,
  * bounded by avatarNum_ or enemyNum_.
  */
 using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pelrania {
	public partial class BattleScene {
		/// <summary>
		/// 一時ステータスの持続ターン数を変更する
		/// </summary>
		/// <param name="target">対象アクター</param>
		/// <param name="turnNum">変更するターン数</param>
		private void ApplyChangeStatusDurationImpl(
			IBattleActor target,
			int turnNum)
		{
			// A null target leaves every status untouched and writes no log.
			if(target == null) {
				return;
			}

			int partyIndex, charaIndex;
			// The indices are only used to decide the side for the recorder; party 0 counts as the
			// ally side. An actor not found in either party stops here.
			BattleScene.ActorInfo info = GetActorInfoByActor(target, out partyIndex, out charaIndex);
			if(info == null) {
				return;
			}

			bool ally = (partyIndex == 0);
			bool isPlayer = (target is PlayerData);

			// The same null and g_unboostableEffects filter is used for the presence check, the
			// list and the tick below, so all three see the same set of temporary statuses.
			CharacterBattleStatus battleStatus = target.GetBattleStatus();

			// 対象となる一時ステータスが付与されていない場合は、発動しない
			if(!battleStatus.HasTemporaryStatus(null, g_unboostableEffects)) {
				return;
			}

			// 誘発効果でターン数の増加がかかっているかを調べる
			IList<InductionInfo> inductionEffects = GetInductionEffect(InductionTiming.BoostByAction, target);
			// Each TurnsIncrease entry adds its value, truncated to int, to turnNum. For example a
			// request of 2 with one induction of value 1 becomes 3. Other effect kinds in the list
			// are ignored.
			if(inductionEffects != null && inductionEffects.Count > 0) {
				// 増加効果のある誘発効果が見つかった場合
				foreach(InductionInfo info2 in inductionEffects) {
					InductionEffect effect = info2.GetEffect();
					switch(effect) {
						case InductionEffect.TurnsIncrease:
						{
							int rate = (int)info2.GetValue();
							turnNum += rate;
						}
							break;
					}
				}
			}

			// A net change of zero, for example a request of -1 offset by an induction of +1,
			// skips the tick, the HP fix and all logging.
			if(turnNum != 0) {
				// ステータスを更新する
				IEnumerable<StatusInfo> infos = battleStatus.GetTemporaryStatusList(null, g_unboostableEffects);
				// The tick receives the negated count, so a turnNum of 3 is passed as -3 with the
				// same effect filter.
				battleStatus.TickStatusAll(-turnNum, true, null, g_unboostableEffects);
				// FixHp runs after the durations change and before anything is logged.
				target.FixHp();

				// With exactly one affected status, the log names that effect plus its element,
				// stat or essence qualifier. With zero or several, a generic log without an effect
				// is written. The log indices come from actionInfo_, not from the indices resolved
				// for target above.
				if(infos.Count() == 1) {
					foreach(StatusInfo info2 in infos) {
						var effect = info2.Effect;
						if(effect.IsPerElement()) {
							SetupChangeStatusDurationLog(
								actionInfo_.targetPartyIndex,
								actionInfo_.targetCharaIndex,
								turnNum,
								effect,
								info2.GetElement());
						} else if(effect.IsPerStat()) {
							SetupChangeStatusDurationLog(
								actionInfo_.targetPartyIndex,
								actionInfo_.targetCharaIndex,
								turnNum,
								effect,
								info2.GetParameter());
						} else if(effect.IsPerEssence()) {
							SetupChangeStatusDurationLog(
								actionInfo_.targetPartyIndex,
								actionInfo_.targetCharaIndex,
								turnNum,
								effect,
								info2.GetEssence());
						} else {
							SetupChangeStatusDurationLog(
								actionInfo_.targetPartyIndex,
								actionInfo_.targetCharaIndex,
								turnNum,
								effect);
						}

						// The recorder receives the effect name and the qualifier as strings. The
						// qualifier is null for effects that are not per element, stat or essence,
						// matching the final log branch above.
						DungeonMng.GetInstance().LocalRecorder.ChangeStatusDuration(
							ally, isPlayer, target, turnNum,
							effect.ToString(),
							effect.IsPerElement() ? info2.GetElement().ToString() :
							effect.IsPerStat() ? info2.GetParameter().ToString() :
							effect.IsPerEssence() ? info2.GetEssence().ToString() : null
						);
					}
				} else {
					// The summary path records only the turn change, with no effect name.
					SetupChangeStatusDurationLog(
						actionInfo_.targetPartyIndex,
						actionInfo_.targetCharaIndex,
						turnNum);

					DungeonMng.GetInstance().LocalRecorder.ChangeStatusDuration(ally, isPlayer, target, turnNum);
				}
			}
		}

		/// <summary>
		/// 復活を使用する
		/// </summary>
		/// <param name="partyIndex">パーティ番号</param>
		/// <param name="charaIndex">キャラインデックス</param>
		/// <param name="actor">アクター</param>
		/// <param name="skillID">スキルID</param>
		private void ApplyRevive(int partyIndex, int charaIndex, IBattleActor actor, string skillID) {
			// A null or empty ID falls back to the standard revive skill, so skillData is looked
			// up from a non-empty ID.
			if(string.IsNullOrEmpty(skillID)) {
				skillID = BattleUty.GetStandardReviveSkillID();
			}

			SkillData skillData = BattleUty.GetSkillData(skillID);
			// The base heal is 100 percent of total max HP unless the skill carries a Percent
			// parameter.
			int recoverRate = 100;
			if(skillData.HasParameter(SkillParameter.Percent)) {
				recoverRate = Convert.ToInt32(skillData.GetPercent());
			}

			// The reviving actor is passed as the destination, so Dest-filtered inductions must
			// target this actor or its side. HealPercent entries multiply together; two entries of
			// 150 give 100 × 1.5 × 1.5 = 225. HealFixed and HealPercentOfMaxHp both overwrite
			// healFixed, so the last such entry in the list wins.
			IList<InductionInfo> inductionEffects = GetInductionEffect(InductionTiming.CalcReviveHeal, actor);
			float healRatio = 100f;
			int healFixed = -1;
			if(inductionEffects != null && inductionEffects.Count > 0) {
				// 復活での回復量が増加する誘発効果が見つかった場合
				foreach(InductionInfo info in inductionEffects) {
					InductionEffect effect = info.GetEffect();
					if(effect == InductionEffect.HealPercent) {
						float rate = info.GetValue();
						healRatio *= rate / 100f;
					} else if(effect == InductionEffect.HealFixed) {
						int heal = (int)info.GetValue();
						healFixed = heal;
					} else if(effect == InductionEffect.HealPercentOfMaxHp) {
						float pow = info.GetValue();
						healFixed = (int)(actor.GetTotalMaxHp() * pow / 100f);
					}
				}
			}

			// Each step truncates. For example, max HP 800 with recoverRate 50 gives 400, then
			// healRatio 150 gives 600.
			int recoveryValue = (int)((float)actor.GetTotalMaxHp() * (float)recoverRate / 100f);
			recoveryValue = (int)(recoveryValue * healRatio / 100f);
			// Any fixed value of 0 or more replaces the ratio result entirely. The -1 default
			// means no fixed heal was found.
			if(healFixed >= 0) {
				// 倍率ではなく、固定値による回復が適用される
				recoveryValue = healFixed;
			}

			// A heal of 0 or less, including a fixed value of 0, is raised to 1, so a revive
			// always heals at least 1.
			if(recoveryValue <= 0) {
				recoveryValue = 1;
			}

			// HP is forced to 0 first, so the heal starts from zero rather than from whatever HP
			// value the actor still held.
			actor.GetBattlePower().Hp = 0;
			ApplyDamageOrHeal(actor, recoveryValue, true);

			SetupReviveLog(partyIndex, charaIndex);
			SetupHealLog(partyIndex, charaIndex, recoveryValue);

			// リプレイ用データ
			bool ally = (partyIndex == 0);
			// isPlayer is taken from the actor found at the given indices, not from the actor
			// parameter.
			bool isPlayer = (GetActorByIndex(partyIndex, charaIndex) is PlayerData);
			// The heal goes to both the replay Recorder and the LocalRecorder; the revive log is
			// set up before the heal log.
			DungeonMng.GetInstance().Recorder.Heal(ally, isPlayer, actor, recoveryValue);
			DungeonMng.GetInstance().LocalRecorder.Heal(ally, isPlayer, actor, recoveryValue);
		}

		// ---
		// 誘発効果関連メソッド
		// ---

		private IList<InductionInfo> GetInductionEffect(
			InductionTiming timing,
			IBattleActor destActor = null,
			string applySkillID = null
		) {
			// 発動タイミングが一致するものを取得
			IList<InductionInfo> baseInfos = BattleUty.GetInductionEffectByTiming(timing);
			// Returns null rather than an empty list when nothing is defined for the timing, and
			// also at the end when no definition passes. Callers therefore check for null before
			// Count.
			if(baseInfos == null || baseInfos.Count <= 0) {
				return null;
			}

			// The list is created only when the first definition passes every condition.
			List<InductionInfo> activeInductions = null;

			// 使用するスキルID
			string usingSkillID = actionInfo_.skillID;
			// An explicit applySkillID replaces the current action's skill for the SkillType,
			// Element and StatusEffect checks only.
			if(!string.IsNullOrEmpty(applySkillID)) {
				usingSkillID = applySkillID;
			}

			// アクティブな誘発効果スキルのステータスを集める
			for(int i = 0; i < 2; i++) {
				// 味方と敵を個別に処理
				int partyNum = i == 0 ? avatarNum_ : enemyNum_;
				// The outer loop index i is the party index: 0 uses avatarNum_, 1 uses enemyNum_.
				// An induction skill in any action slot makes its definitions candidates, whatever
				// the owner's alive state, unless an AliveState condition is set.
				for(int j = 0; j < partyNum; j++) {
					IBattleActor actor = GetActorByIndex(i, j);
					CharacterActionStatus actionStatus = actor.GetActionStatus();
					foreach(ActionInfo actionInfo in actionStatus.ActionInfos.Values) {
						// Only skills that BattleUty marks as induction skills can contribute;
						// other slots are skipped before the definitions are scanned.
						if(!BattleUty.IsInductionEffectSkillID(actionInfo.SkillID)) {
							// 誘発効果スキルのIDではない
							continue;
						}

						// A definition matches each time its source skill appears. If two actors,
						// or two slots, hold the skill, separate clones are added, and each can
						// trigger independently.
						foreach(InductionInfo baseInfo in baseInfos) {
							if(baseInfo.SourceSkillID != actionInfo.SkillID) {
								// 対象のスキルIDではない
								continue;
							}

							// Dest is checked only when a destination actor is given. Self
							// requires that the owner is the destination. AllAllies requires the
							// owner's party to equal the destination's party, and AllEnemies
							// requires the opposite. If the destination cannot be found in either
							// party, the party filters let the definition pass.
							if(baseInfo.HasParameter(InductionParameter.Dest) && destActor != null) {
								// 効果対象者が指定されている
								SkillTarget destin = baseInfo.GetDestination();

								// 効果対象者の条件を満たしていない
								if(destin == SkillTarget.Self && actor != destActor) {
									continue;
								}
								else if(destin == SkillTarget.AllAllies) {
									int targetPartyIndex, targetCharaIndex;
									ActorInfo info = GetActorInfoByActor(destActor, out targetPartyIndex, out targetCharaIndex);
									if(info != null && i != targetPartyIndex) {
										continue;
									}
								} else if(destin == SkillTarget.AllEnemies) {
									int targetPartyIndex, targetCharaIndex;
									ActorInfo info = GetActorInfoByActor(destActor, out targetPartyIndex, out targetCharaIndex);
									if(info != null && i == targetPartyIndex) {
										continue;
									}
								}
							}

							// The alive state compared is the owner's, not the destination's.
							if(baseInfo.HasParameter(InductionParameter.AliveState)) {
								// 生存状態が指定されている
								BattleAliveState aliveState = baseInfo.GetAliveState();

								// 生存状態が一致しない
								if(actor.GetBattleStatus().AliveState != aliveState) {
									continue;
								}
							}

							// The roll is drawn from 0 to 100, and the definition passes only when
							// the roll is below the rate. A rate of 30 passes about 30 percent of
							// the time, and a rate of 0 never passes. Each candidate that reaches
							// this check draws a random number, so the number of calls affects the
							// random sequence.
							if(baseInfo.HasParameter(InductionParameter.SuccessRate)) {
								// 発動条件の成功率が指定されている
								float successRate = baseInfo.GetSuccessRate();
								if(UnityEngine.Random.Range(0f, 100f) >= successRate) {
									// 抽選外
									continue;
								}
							}

							// Actor conditions are relative to the acting actor. With no acting
							// actor the definition is dropped; otherwise Self requires the owner
							// to be that actor, and AllAllies or AllEnemies compare the owner's
							// party index i with the actor's party index.
							if(baseInfo.HasParameter(InductionParameter.Actor)) {
								// スキルを使用したアクターの取得
								if(GetActor() == null) {
									// スキルを使用したアクターがありえない
									continue;
								}

								// 効果対象者が指定されている
								SkillTarget destin = baseInfo.GetActor();

								// 効果対象者の条件を満たしていない
								if(destin == SkillTarget.Self && actor != GetActor()) {
									continue;
								} else if(destin == SkillTarget.AllAllies && i != GetActorPartyIndex()) {
									continue;
								} else if(destin == SkillTarget.AllEnemies && i == GetActorPartyIndex()) {
									continue;
								}
							}

							// The same rules as the Actor check, but measured against the current
							// action's target actor and its party.
							if(baseInfo.HasParameter(InductionParameter.Target)) {
								// スキルを使用した対象アクターの取得
								if(GetTargetActor() == null) {
									// スキルを使用した対象アクターがありえない
									continue;
								}

								// 効果対象者が指定されている
								SkillTarget destin = baseInfo.GetTarget();

								// 効果対象者の条件を満たしていない
								if(destin == SkillTarget.Self && actor != GetTargetActor()) {
									continue;
								} else if(destin == SkillTarget.AllAllies && i != GetTargetPartyIndex()) {
									continue;
								} else if(destin == SkillTarget.AllEnemies && i == GetTargetPartyIndex()) {
									continue;
								}
							}

							// The skill-type test uses usingSkillID, so an applySkillID passed by
							// the caller is what is tested here.
							if(baseInfo.HasParameter(InductionParameter.SkillType)) {
								// スキル種別が指定されている
								SkillType skillType = baseInfo.GetSkillType();

								// スキルIDと種別が一致しない
								if(!BattleUty.IsUsableAsSkillTypeSkillID(usingSkillID, skillType)) {
									continue;
								}
							}

							// Element and StatusEffect conditions look up SkillData for
							// usingSkillID and compare against that skill's element or status
							// effects.
							if(baseInfo.HasParameter(InductionParameter.Element)) {
								// 属性が指定されている
								SkillElement element = baseInfo.GetElement();

								// すでにスキル用に取得しているスキルデータから取得
								SkillData skillData = BattleUty.GetSkillData(usingSkillID);
								// 属性が一致しない
								if(skillData.Element != element) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.StatusEffect)) {
								// ステータスエフェクトが指定されている
								StatusEffect effect = baseInfo.GetStatusEffect();

								// すでにスキル用に取得しているスキルデータから取得
								SkillData skillData = BattleUty.GetSkillData(usingSkillID);
								// 付与されているか
								if(!skillData.HasStatusEffect(effect)) {
									continue;
								}
							}

							// The HP bounds are inclusive: a Min fails only when the ratio is
							// below it, and a Max fails only when the ratio is above it. Plain
							// conditions use the owner, Actor conditions the acting actor, and
							// Target conditions the target actor.
							if(baseInfo.HasParameter(InductionParameter.HpRateMin)) {
								// 条件となるHP割合下限値
								float requiredHp = baseInfo.GetHPRateMin();

								// HPの割合が下限値未満
								if(GetHPRatio(actor) < requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.HpRateMax)) {
								// 条件となるHP割合上限値
								float requiredHp = baseInfo.GetHPRateMax();

								// HPの割合が上限値より大きい
								if(GetHPRatio(actor) > requiredHp) {
									continue;
								}
							}

							// This and the next Actor HP condition measure GetActor(), not the
							// owner; unlike the Actor parameter check, they do not drop the
							// definition when the actor is null.
							if(baseInfo.HasParameter(InductionParameter.ActorHpRateMin)) {
								// 条件となるHP割合下限値
								float requiredHp = baseInfo.GetActorHPRateMin();

								// HPの割合が下限値未満
								if(GetHPRatio(GetActor()) < requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.ActorHpRateMax)) {
								// 条件となるHP割合上限値
								float requiredHp = baseInfo.GetActorHPRateMax();

								// HPの割合が上限値より大きい
								if(GetHPRatio(GetActor()) > requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.TargetHpRateMin)) {
								// 条件となるHP割合下限値
								float requiredHp = baseInfo.GetTargetHPRateMin();

								// HPの割合が下限値未満
								if(GetHPRatio(GetTargetActor()) < requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.TargetHpRateMax)) {
								// 条件となるHP割合上限値
								float requiredHp = baseInfo.GetTargetHPRateMax();

								// HPの割合が上限値より大きい
								if(GetHPRatio(GetTargetActor()) > requiredHp) {
									continue;
								}
							}

							// These variants use the HP ratio at the start of the action, so
							// damage taken during the current action does not change the result.
							if(baseInfo.HasParameter(InductionParameter.HpRateAtStartActionMin)) {
								// 条件となるHP割合下限値
								float requiredHp = baseInfo.GetHPRateAtStartActionMin();

								// HPの割合が下限値未満
								if(GetHPRatioAtStartAction(actor) < requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.HpRateAtStartActionMax)) {
								// 条件となるHP割合上限値
								float requiredHp = baseInfo.GetHPRateAtStartActionMax();

								// HPの割合が上限値より大きい
								if(GetHPRatioAtStartAction(actor) > requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.ActorHpRateAtStartActionMin)) {
								// 条件となるHP割合下限値
								float requiredHp = baseInfo.GetActorHPRateAtStartActionMin();

								// HPの割合が下限値未満
								if(GetHPRatioAtStartAction(GetActor()) < requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.ActorHpRateAtStartActionMax)) {
								// 条件となるHP割合上限値
								float requiredHp = baseInfo.GetActorHPRateAtStartActionMax();

								// HPの割合が上限値より大きい
								if(GetHPRatioAtStartAction(GetActor()) > requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.TargetHpRateAtStartActionMin)) {
								// 条件となるHP割合下限値
								float requiredHp = baseInfo.GetTargetHPRateAtStartActionMin();

								// HPの割合が下限値未満
								if(GetHPRatioAtStartAction(GetTargetActor()) < requiredHp) {
									continue;
								}
							}

							if(baseInfo.HasParameter(InductionParameter.TargetHpRateAtStartActionMax)) {
								// 条件となるHP割合上限値
								float requiredHp = baseInfo.GetTargetHPRateAtStartActionMax();

								// HPの割合が上限値より大きい
								if(GetHPRatioAtStartAction(GetTargetActor()) > requiredHp) {
									continue;
								}
							}

							// The list is created on the first definition that passes every check,
							// so a timing with no survivors keeps the null result.
							if(activeInductions == null) {
								activeInductions = new List<InductionInfo>();
							}

							// 発動情報には発動元アクターをセットしておく
							InductionInfo active = baseInfo.Clone();
							active.SourceActor = actor;
							activeInductions.Add(active);
						}
					}
				}
			}

			return activeInductions;
		}

		/// <summary>
		/// ターン開始時・ターン終了時の誘発効果を適用する
		/// </summary>
		/// <param name="timing">誘発効果の発動タイミング</param>
		private void ApplyInductionEffects(InductionTiming timing) {
			// 発動している誘発効果を取得する
			IList<InductionInfo> inductionEffects = GetInductionEffect(timing);
			// Only a timing is passed, with no destination, so Dest conditions are not applied to
			// turn-start or turn-end inductions.
			if(inductionEffects != null && inductionEffects.Count > 0) {
				// 発動した誘発効果
				foreach(InductionInfo info in inductionEffects) {
					// Inductions without a Subject are skipped, because the subject decides who is
					// affected.
					if(!info.HasParameter(InductionParameter.Subject)) {
						// 誘発効果の主体が設定されていない
						continue;
					}

					var subject = info.GetSubject();
					// Without a SubjectModifier, only the subject actor itself is affected.
					SkillTarget subjectModifier = SkillTarget.Self;

					if(info.HasParameter(InductionParameter.SubjectModifier)) {
						// 誘発効果の対象修飾が設定されている
						subjectModifier = info.GetSubjectModifier();
					}

					List<IBattleActor> subjects = new List<IBattleActor>();
					IBattleActor excludedActor = null;
					IBattleActor priorActor = null;
					// Possessor is the owner stamped by GetInductionEffect, Actor is the acting
					// actor, and Target is the current target. For Target, the acting actor is
					// also kept as priorActor to serve as the source of any status applied.
					switch(subject) {
					case InductionSubject.Possessor:
						excludedActor = info.SourceActor;
						break;
					case InductionSubject.Actor:
						excludedActor = GetActor();
						break;
					case InductionSubject.Target:
						excludedActor = GetTargetActor();
						priorActor = GetActor();
						break;
					}

					// If the chosen role has no actor, for example no current target at turn
					// start, this induction is skipped.
					if(excludedActor == null) {
						// 対象がいない
						continue;
					}

					int partyIndex, charaIndex;
					ActorInfo info2 = GetActorInfoByActor(excludedActor, out partyIndex, out charaIndex);
					if(info2 == null) {
						// 主体の行動者情報がない
						continue;
					}

					// A non-Self modifier expands the subject's position through
					// GetModifiedCharaIndexes. Whether the subject itself is included depends on
					// the modifier, and positions with no actor are dropped.
					if(subjectModifier != SkillTarget.Self) {
						// 対象を調整する
						List<BattleCharaIndex> excludedIndexes = GetModifiedCharaIndexes(
							new BattleCharaIndex(partyIndex, charaIndex),
							subjectModifier
						);
						if(excludedIndexes != null) {
							foreach(BattleCharaIndex index in excludedIndexes) {
								IBattleActor actor = GetActorByIndex(index.partyIndex, index.charaIndex);
								if(actor == null) {
									// キャラクターがいない
									continue;
								}

								subjects.Add(actor);
							}
						}
					} else {
						// 誘発効果の行動者自身を対象にして効果を発動する
						subjects.Add(excludedActor);
					}

					// partyIndex and charaIndex are overwritten here with each affected actor's
					// own position before logging.
					foreach(IBattleActor id in subjects) {
						ActorInfo info3 = GetActorInfoByActor(id, out partyIndex, out charaIndex);
						if(info3 == null) {
							// キャラクターがいない
							continue;
						}

						bool ally = partyIndex == 0;
						bool isPlayer = id is PlayerData;

						// 誘発効果に指定されている増減量を取得
						int quantity = 0;
						// quantity stays 0 unless both QuantitySubject and QuantityType are set.
						// It is read from the chosen actor and then optionally scaled; for example
						// 400 with QuantityPercent 25 gives 100.
						if(info.HasParameter(InductionParameter.QuantitySubject)
						&& info.HasParameter(InductionParameter.QuantityType)
						) {
							InductionSubject quantitySubject = info.GetQuantitySubject();
							InductionQuantityType quantityType = info.GetQuantityType();

							IBattleActor quantityActor = null;
							switch(quantitySubject) {
							case InductionSubject.Possessor:
								quantityActor = info.SourceActor;
								break;
							case InductionSubject.Actor:
								quantityActor = GetActor();
								break;
							case InductionSubject.Target:
								quantityActor = GetTargetActor();
								break;
							}

							quantity = BattleUty.GetQuantityByActorAndQuantityType(quantityActor, quantityType);

							if(info.HasParameter(InductionParameter.QuantityPercent)) {
								float percent = info.GetQuantityPercent();
								quantity = (int)(quantity * percent / 100f);
							}
						}

						// 誘発効果の発動
						InductionEffect effect = info.GetEffect();
						// Damage is passed to ApplyDamageOrHeal as a negative value, but logged
						// and recorded as a positive amount.
						if(effect == InductionEffect.Damage) {
							// ダメージ
							int damageValue = quantity;
							ApplyDamageOrHeal(id, -damageValue, false);
							SetupDamageLog(partyIndex, charaIndex, damageValue);
							// リプレイ用データ
							DungeonMng.GetInstance().Recorder.Damage(ally, isPlayer, id, damageValue);
							DungeonMng.GetInstance().LocalRecorder.Damage(ally, isPlayer, id, damageValue);
						} else if(effect == InductionEffect.Charge) {
							// チャージ
							ApplyChargeTurnsImpl(id, (int)info.GetValue(), info.GetChargeTurns());
						} else if(effect == InductionEffect.Boost) {
							// バースト
							ApplyChangeStatusDurationImpl(id, info.GetChargeTurns());
						} else if(effect == InductionEffect.Status) {
							// ステータス異常
							System.Collections.IList statusList = info.GetStatusList();
							// A status induction applies its list only when the list is non-empty.
							// When priorActor resolves to a position, that position is given as
							// the source; otherwise -1 indices are passed.
							if(statusList != null && statusList.Count > 0) {
								int priorPartyIndex, priorCharaIndex;
								if(priorActor != null
								&& GetActorInfoByActor(priorActor, out priorPartyIndex, out priorCharaIndex) != null
								) {
									ApplyAdditionalEffect(
										partyIndex, charaIndex,
										BattleUty.GetAdditionalEffectByStatusList(statusList),
										priorPartyIndex, priorCharaIndex,
										-1, -1,
										false
									);
								} else {
									ApplyAdditionalEffect(
										partyIndex, charaIndex,
										BattleUty.GetAdditionalEffectByStatusList(statusList),
										-1, -1, -1, -1,
										false
									);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 変化後のキャラインデックスのリストを返す
		/// </summary>
		/// <param name="baseIndex">対象選択で選ばれたキャラインデックス</param>
		/// <param name="modifier">行動対象</param>
		/// <returns>修飾後のキャラインデックスのリスト</returns>
		private List<BattleCharaIndex> GetModifiedCharaIndexes(BattleCharaIndex baseIndex, SkillTarget modifier) {
			// Always returns a list, which is empty when baseIndex is null, when no candidate
			// exists, or when the modifier matches no case.
			List<BattleCharaIndex> ret = new List<BattleCharaIndex>();

			if(baseIndex != null) {
				int partyIndex = baseIndex.partyIndex;
				int charaIndex = baseIndex.charaIndex;

				// The side is relative to the base position: party 0 starts as ally, and a
				// modifier that targets only enemies flips it. For example, a base in party 1 with
				// AllEnemies gives ally = true, so candidates come from party 0.
				bool ally = (partyIndex == 0);
				if(modifier.IsForEnemy() && !modifier.IsForAlly()) {
					ally = !ally;
				}

				// Self returns a copy of the base index, not the instance that was passed in.
				switch(modifier) {
				case SkillTarget.Self:
					// 使用者のみ
					ret.Add(baseIndex.Clone());
					break;
				// Picks one random alive candidate from the resolved side, or none if the side has
				// no alive candidate.
				case SkillTarget.OneEnemy:
				case SkillTarget.OneAlly:
				{
					// 再計算したキャラでの単体指定
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_aliveConds);
					int num = modifiedIndexes.Count;
					if(num > 0) {
						ret.Add(modifiedIndexes[UnityEngine.Random.Range(0, num)]);
					}
				}
					break;
				case SkillTarget.AllEnemies:
				case SkillTarget.AllAllies:
				{
					// 全体選択(ALL)
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_aliveConds);
					ret.AddRange(modifiedIndexes);
				}
					break;
				// Light and dark variants return every alive candidate whose essence is in
				// g_lightEssences or g_darkEssences respectively.
				case SkillTarget.LightEnemies:
				case SkillTarget.LightAllies:
				{
					// 再計算したキャラでの光属性指定
					List<Essence> essences = g_lightEssences;
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_aliveConds, null, essences);
					ret.AddRange(modifiedIndexes);
				}
					break;
				case SkillTarget.DarkEnemies:
				case SkillTarget.DarkAllies:
				{
					// 再計算したキャラでの闇属性指定
					List<Essence> essences = g_darkEssences;
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_aliveConds, null, essences);
					ret.AddRange(modifiedIndexes);
				}
					break;
				// Fled and dead single-target variants pick one random candidate, using
				// g_fleeConds or g_knockoutConds instead of the alive conditions.
				case SkillTarget.FledEnemy:
				case SkillTarget.FledAlly:
				{
					// 再計算したキャラでの単体指定
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_fleeConds);
					int num = modifiedIndexes.Count;
					if(num > 0) {
						ret.Add(modifiedIndexes[UnityEngine.Random.Range(0, num)]);
					}
				}
					break;
				case SkillTarget.OneDeadEnemy:
				case SkillTarget.OneDeadAlly:
				{
					// 再計算したキャラでの単体指定
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_knockoutConds);
					int num = modifiedIndexes.Count;
					if(num > 0) {
						ret.Add(modifiedIndexes[UnityEngine.Random.Range(0, num)]);
					}
				}
					break;
				case SkillTarget.AllDeadEnemies:
				case SkillTarget.AllDeadAllies:
				{
					// 全体選択(ALL)
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_knockoutConds);
					ret.AddRange(modifiedIndexes);
				}
					break;
				// The combined cases add the resolved side first and then the opposite side, using
				// alive or knockout conditions.
				case SkillTarget.AllAlliesEnemies:
				{
					// 全体選択(ALL)
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_aliveConds);
					ret.AddRange(modifiedIndexes);

					modifiedIndexes = GetTargetCandidates(!ally, g_aliveConds);
					ret.AddRange(modifiedIndexes);
				}
					break;
				case SkillTarget.AllDeadAlliesEnemies:
				{
					// 全体選択(ALL)
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_knockoutConds);
					ret.AddRange(modifiedIndexes);

					modifiedIndexes = GetTargetCandidates(!ally, g_knockoutConds);
					ret.AddRange(modifiedIndexes);
				}
					break;
				// Only player-versus-player pairs with an equal Job are left out; non-player
				// actors always stay in the list. If the base actor is a player on that side, it
				// is left out as well. The list limits GetTargetCandidates, which still applies
				// the alive conditions.
				case SkillTarget.SameJobAllies:
				case SkillTarget.SameJobEnemies:
				{
					// 自身と同じジョブのキャラクター以外を対象に選択する
					List<BattleCharaIndex> including = new List<BattleCharaIndex>();
					IBattleActor targetActor = GetActorByIndex(partyIndex, charaIndex);
					bool targetIsPlayer = targetActor is PlayerData;

					int orgPartyIndex = ally ? 0 : 1;
					int num = GetActorNumByPartyIndex(orgPartyIndex);
					for(int i = 0; i < num; i++) {
						IBattleActor according = GetActorByIndex(orgPartyIndex, i);
						bool isPlayer = according is PlayerData;

						if(targetIsPlayer
						&& isPlayer
						&& ((PlayerData)according).Job == ((PlayerData)targetActor).Job
						) {
							// プレイヤーはジョブ指定
							continue;
						}

						including.Add(new BattleCharaIndex(orgPartyIndex, i));
					}

					// 再計算したキャラでの指定
					List<BattleCharaIndex> modifiedIndexes = GetTargetCandidates(ally, g_aliveConds, null, null, null, including);
					ret.AddRange(modifiedIndexes);
				}
					break;
				}
			}

			return ret;
		}

		// ---
		// 指定したキャラが条件を満たしているかどうか
		// ---

		// ---
		// 生存状態
		// ---

		private bool IsAlive(bool ally, int index) {
			// Each side pair below dispatches on the same ally flag: true reads the avatar side,
			// false reads the enemy side.
			if(ally) {
				return IsAllyAlive(index);
			} else {
				return IsEnemyAlive(index);
			}
		}
		/// <summary>
		/// Alive, knockout and vanish differ only in the condition list passed to the shared state
		/// check.
		/// </summary>
		private bool IsAllyAlive(int index) {
			return CheckAllyAliveState(index, g_aliveConds);
		}
		public bool IsEnemyAlive(int index) {
			return CheckEnemyAliveState(index, g_aliveConds);
		}

		private bool IsKnockout(bool ally, int index) {
			if(ally) {
				return IsAllyKnockout(index);
			} else {
				return IsEnemyKnockout(index);
			}
		}
		private bool IsAllyKnockout(int index) {
			return CheckAllyAliveState(index, g_knockoutConds);
		}
		private bool IsEnemyKnockout(int index) {
			return CheckEnemyAliveState(index, g_knockoutConds);
		}

		private bool IsVanish(bool ally, int index) {
			if(ally) {
				return IsAllyVanish(index);
			} else {
				return IsEnemyVanish(index);
			}
		}
		private bool IsAllyVanish(int index) {
			return CheckAllyAliveState(index, g_vanishConds);
		}
		private bool IsEnemyVanish(int index) {
			return CheckEnemyAliveState(index, g_vanishConds);
		}
		
		/// <summary>
		/// Generic form of the alive, knockout and vanish checks, taking any condition list.
		/// </summary>
		private bool CheckAliveState(bool ally, int index, List<AliveStateCond> aliveStateConds) {
			if(ally) {
				return CheckAllyAliveState(index, aliveStateConds);
			} else {
				return CheckEnemyAliveState(index, aliveStateConds);
			}
		}
		/// <summary>
		/// Returns true when any condition matches: same alive state and a turn count within the
		/// bounds, where a negative bound is not checked. For a condition with min 2 and max -1, a
		/// count of 1 fails and 3 passes. Null inputs, an index outside 0 to avatarNum_ - 1, or an
		/// empty list give false.
		/// </summary>
		private bool CheckAllyAliveState(int index, List<AliveStateCond> aliveStateConds) {
			if(avatarInfoes_ != null && aliveStateConds != null) {
				if(0 <= index && index < avatarNum_) {
					foreach(AliveStateCond cond in aliveStateConds ) {
						// 生存状態が一致しているか
						if(avatarInfoes_[index].actor.GetBattleStatus().AliveState != cond.aliveState) {
							continue;
						}

						// 生存状態のターン数
						int turnCnt = avatarInfoes_[index].actor.GetBattleStatus().AliveStateTurnCount;

						if(cond.aliveStateTurnMin >= 0 && turnCnt < cond.aliveStateTurnMin) {
							// 生存状態のターン数が下限値未満
							continue;
						}
						if(cond.aliveStateTurnMax >= 0 && turnCnt > cond.aliveStateTurnMax) {
							// 生存状態のターン数が上限値より大きい
							continue;
						}

						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Same matching as the ally version, over enemyInfoes_ bounded by enemyNum_.
		/// </summary>
		private bool CheckEnemyAliveState(int index, List<AliveStateCond> aliveStateConds) {
			if(enemyInfoes_ != null && aliveStateConds != null) {
				if(0 <= index && index < enemyNum_) {
					foreach(AliveStateCond cond in aliveStateConds ) {
						// 生存状態が一致しているか
						if(enemyInfoes_[index].actor.GetBattleStatus().AliveState != cond.aliveState) {
							continue;
						}

						// 生存状態のターン数
						int turnCnt = enemyInfoes_[index].actor.GetBattleStatus().AliveStateTurnCount;

						if(cond.aliveStateTurnMin >= 0 && turnCnt < cond.aliveStateTurnMin) {
							// 生存状態のターン数が下限値未満
							continue;
						}
						if(cond.aliveStateTurnMax >= 0 && turnCnt > cond.aliveStateTurnMax) {
							// 生存状態のターン数が上限値より大きい
							continue;
						}

						return true;
					}
				}
			}
			return false;
		}

		// ---
		// 撃状態
		// ---

		/// <summary>
		/// 撃状態かどうか
		/// </summary>
		/// <param name="ally">true:味方 / false:敵</param>
		/// <param name="index">アクターのインデックス</param>
		/// <param name="orbStateConds">撃状態の条件一覧</param>
		/// <returns>true:条件に一致 / false:不一致</returns>
		private bool CheckOrbState(bool ally, int index, List<OrbStateCond> orbStateConds) {
			// Same dispatch as the alive checks, using the orb state conditions instead.
			if(ally) {
				return CheckAllyOrbState(index, orbStateConds);
			} else {
				return CheckEnemyOrbState(index, orbStateConds);
			}
		}

		/// <summary>
		/// 味方が撃状態かどうか
		/// </summary>
		/// <param name="index">指定する味方のインデックス</param>
		/// <param name="orbStateConds">撃状態の条件一覧</param>
		/// <returns>true:条件に一致 / false:不一致</returns>
		private bool CheckAllyOrbState(int index, List<OrbStateCond> orbStateConds) {
			// Matches like the alive-state check, but on OrbState and OrbStateTurnCount. Negative
			// turn bounds are skipped, and any single matching condition is enough.
			if(avatarInfoes_ != null && orbStateConds != null) {
				if(0 <= index && index < avatarNum_) {
					foreach(OrbStateCond cond in orbStateConds ) {
						// 撃状態が一致しているか
						if(avatarInfoes_[index].actor.GetBattleStatus().OrbState != cond.orbState) {
							continue;
						}

						// 撃状態のターン数
						int turnCnt = avatarInfoes_[index].actor.GetBattleStatus().OrbStateTurnCount;

						if(cond.orbStateTurnMin >= 0 && turnCnt < cond.orbStateTurnMin) {
							// 撃状態のターン数が下限値未満
							continue;
						}
						if(cond.orbStateTurnMax >= 0 && turnCnt > cond.orbStateTurnMax) {
							// 撃状態のターン数が上限値より大きい
							continue;
						}

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 敵が撃状態かどうか
		/// </summary>
		/// <param name="index">指定する敵のインデックス</param>
		/// <param name="orbStateConds">撃状態の条件一覧</param>
		/// <returns>true:条件に一致 / false:不一致</returns>
		private bool CheckEnemyOrbState(int index, List<OrbStateCond> orbStateConds) {
			// Enemy counterpart, bounded by enemyNum_; a null list, an empty list or a bad index
			// gives false.
			if(enemyInfoes_ != null && orbStateConds != null) {
				if(0 <= index && index < enemyNum_) {
					foreach(OrbStateCond cond in orbStateConds ) {
						// 撃状態が一致しているか
						if(enemyInfoes_[index].actor.GetBattleStatus().OrbState != cond.orbState) {
							continue;
						}

						// 撃状態のターン数
						int turnCnt = enemyInfoes_[index].actor.GetBattleStatus().OrbStateTurnCount;

						if(cond.orbStateTurnMin >= 0 && turnCnt < cond.orbStateTurnMin) {
							// 撃状態のターン数が下限値未満
							continue;
						}
						if(cond.orbStateTurnMax >= 0 && turnCnt > cond.orbStateTurnMax) {
							// 撃状態のターン数が上限値より大きい
							continue;
						}

						return true;
					}
				}
			}
			return false;
		}

		// ---
		// 状態異常状態
		// ---

		private bool CheckStatus(bool ally, int index, StatusEffect statusID) {
			if(ally) {
				return CheckAllyStatus(index, statusID);
			} else {
				return CheckEnemyStatus(index, statusID);
			}
		}

		/// <summary>
		/// An index out of range, or a missing info array, gives false instead of throwing.
		/// </summary>
		private bool CheckAllyStatus(int index, StatusEffect statusID) {
			if(avatarInfoes_ != null) {
				if(0 <= index && index < avatarNum_) {
					return avatarInfoes_[index].actor.GetBattleStatus().HasStatus(statusID);
				}
			}
			return false;
		}

		private bool CheckEnemyStatus(int index, StatusEffect statusID) {
			if(enemyInfoes_ != null) {
				if(0 <= index && index < enemyNum_) {
					return enemyInfoes_[index].actor.GetBattleStatus().HasStatus(statusID);
				}
			}
			return false;
		}

		// ---
		// 属気状態
		// ---

		private bool CheckEssence(bool ally, int index, List<Essence> essences) {
			if(ally) {
				return CheckAllyEssence(index, essences);
			} else {
				return CheckEnemyEssence(index, essences);
			}
		}

		/// <summary>
		/// Compares the actor's total essence with each listed essence and returns true on the
		/// first equal one; an empty list gives false.
		/// </summary>
		private bool CheckAllyEssence(int index, List<Essence> essences) {
			if(avatarInfoes_ != null && essences != null) {
				if(0 <= index && index < avatarNum_) {
					foreach(Essence essence in essences) {
						if(GetActorTotalEssence(avatarInfoes_[index].actor) == essence) {
							return true;
						}
					}
				}
			}
			return false;
		}

		private bool CheckEnemyEssence(int index, List<Essence> essences) {
			if(enemyInfoes_ != null && essences != null) {
				if(0 <= index && index < enemyNum_) {
					foreach(Essence essence in essences) {
						if(GetActorTotalEssence(enemyInfoes_[index].actor) == essence) {
							return true;
						}
					}
				}
			}
			return false;
		}

		// ---
		// 耐性状態
		// ---

		private bool CheckResistance(bool ally, int index, List<ResistCond> resistConds) {
			if(ally) {
				return CheckAllyResistance(index, resistConds);
			} else {
				return CheckEnemyResistance(index, resistConds);
			}
		}

		/// <summary>
		/// The score is the number of resistances minus the number of weak points for the
		/// condition's element. A bound equal to int.MinValue is not checked, and the bounds are
		/// inclusive. For example, 2 resistances and 1 weak point give 1, which passes min 1 with
		/// max unset.
		/// </summary>
		private bool CheckAllyResistance(int index, List<ResistCond> resistConds) {
			if(avatarInfoes_ != null && resistConds != null) {
				if(0 <= index && index < avatarNum_) {
					foreach(ResistCond cond in resistConds) {
						// 耐性数から弱点数を引いた値
						IBattleActor actor = avatarInfoes_[index].actor;
						int resist = GetAttackTypeResistanceNum(actor, cond.skillElement) - GetAttackTypeWeakPointNum(actor, cond.skillElement);

						if(cond.resistMin > int.MinValue && resist < cond.resistMin) {
							// 下限値未満
							continue;
						}
						if(cond.resistMax > int.MinValue && resist > cond.resistMax) {
							// 上限値より大きい
							continue;
						}

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Enemy counterpart of the resistance check, with the same score and the same inclusive
		/// bounds.
		/// </summary>
		private bool CheckEnemyResistance(int index, List<ResistCond> resistConds) {
			if(enemyInfoes_ != null && resistConds != null) {
				if(0 <= index && index < enemyNum_) {
					foreach(ResistCond cond in resistConds) {
						// 耐性数から弱点数を引いた値
						IBattleActor actor = enemyInfoes_[index].actor;
						int resist = GetAttackTypeResistanceNum(actor, cond.skillElement) - GetAttackTypeWeakPointNum(actor, cond.skillElement);

						if(cond.resistMin > int.MinValue && resist < cond.resistMin) {
							// 下限値未満
							continue;
						}
						if(cond.resistMax > int.MinValue && resist > cond.resistMax) {
							// 上限値より大きい
							continue;
						}

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 対象を選んだ時にその選択が可能かどうか
		/// 原則、選択候補以外が対象になることはない
		/// 選択した味方に対して呼ぶ
		/// </summary>
		/// <param name="ally">true:味方 / false:敵</param>
		/// <param name="index">アクターのインデックス</param>
		/// <returns>true:可能 / false:不可能</returns>
		private bool IsDoableSelect(bool ally, int index) {
			// Both side helpers return true for any index, including an index outside the party.
			if(ally) {
				return IsAllyDoableSelect(index);
			} else {
				return IsEnemyDoableSelect(index);
			}
		}

		private bool IsAllyDoableSelect(int index) {
			return true;
		}

		private bool IsEnemyDoableSelect(int index) {
			return true;
		}

		/// <summary>
		/// 行動させることのできるキャラかどうか
		/// </summary>
		/// <param name="ally">true:味方 / false:敵</param>
		/// <param name="index">アクターのインデックス</param>
		/// <returns>true:可能 / false:不可能</returns>
		private bool IsDoableAction(bool ally, int index) {
			if(ally) {
				return IsAllyDoableAction(index);
			} else {
				return IsEnemyDoableAction(index);
			}
		}

		/// <summary>
		/// An alive ally that is not bound can always act. A bound ally can act only if at least
		/// one action slot is executable and its skill is allowed while bound. The actor is read
		/// from party 0 at the same index.
		/// </summary>
		private bool IsAllyDoableAction(int index) {
			if(!IsAllyAlive(index)) {
				// 生存状態でない
				return false;
			}

			if(CheckAllyStatus(index, StatusEffect.Bind)) {
				// 拘束状態
				IBattleActor actor = GetActorByIndex(0, index);

				// 行動できるスキルを調べる
				bool available = false;
				foreach(int actionKey in actor.GetActionStatus().ActionInfos.Keys) {
					if(!actor.GetActionStatus().IsActionExecutable(actionKey)) {
						// 使用不能なので対象外
						continue;
					}

					string skillID = actor.GetActionStatus().ActionInfos[actionKey].SkillID;
					if(!BattleUty.IsSelectableInBindSkillID(skillID)) {
						// 拘束状態で使用できない
						continue;
					}

					available = true;
					break;
				}

				// Reached when the bound ally has no slot that is both executable and allowed
				// while bound.
				if(!available) {
					// 拘束状態のため行動できない
					return false;
				}
			}

			return true;
		}
	}
}
