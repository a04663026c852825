/*
 * Applies the outcome of a battle action to actors: HP changes with running totals, status effects
 * from the current skill or from lists of EffectInfo, the elemental hit sound and visual, and
 * charge-turn delay or haste on queued actions. Most entry points read the shared actionInfo_
 * (skill ID, acting indexes, target indexes, status-target indexes) and hand off to
 * ApplyStatusEffect, ApplyAdditionalEffect or ApplyChargeTurnsImpl. Harmful effects can be
 * redirected to the acting actor when the target has Bounce, or otherwise to a covering actor.
 * Each status that is written can then be logged and recorded to both DungeonMng recorders, unless
 * the caller asks to skip that.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Pelrania {
	public partial class BattleScene
	{
		#region ダメージ回復・強化弱体付与
		// 対象行動
		// 行動対象者に、ダメージを適用する
		private void ApplyDamageOrHeal(IBattleActor actor, int value, bool isHeal = false, bool isConceal = false)
		{
			// A null actor leaves HP, the damage display and every counter untouched.
			if (actor == null)
			{
				return;
			}

			int rawHp = actor.GetHp();
			// value is signed and added straight to HP, so damage must arrive as a negative
			// number; isHeal only chooses which counters are updated. Only the top is capped: at
			// 30/50 HP, +40 gives 50 and -45 gives -15.
			int nextHp = Mathf.Clamp(rawHp + value, int.MinValue, actor.GetTotalMaxHp());
			// The counters below use this magnitude, not the real HP change: a +40 heal at 30/50
			// still counts 40 although HP rose by only 20.
			int absAmount = Mathf.Abs(value);

			actor.GetBattlePower().Hp = nextHp;
			// The HP change and the counters still apply during auto battle or when concealed;
			// only the shown damage entry is skipped.
			if (!IsAutoBattle() && !isConceal)
			{
				actor.GetBattleDamage().AddDamage(absAmount, isHeal);
			}

			if (isHeal) // 回復
			{
				// Heal counters take value as passed, while the damage counters in the else branch
				// take the absolute amount.
				actor.GetBattleStatus().LastHealTaken = value;

				actor.GetBattleStatus().BattleTotalHealTaken += value;
				actor.GetBattleStatus().DungeonTotalHealTaken += value;
			}
			else // ダメージ
			{
				actor.GetBattleStatus().LastDamageTaken = absAmount;

				actor.GetBattleStatus().BattleTotalDamageTaken += absAmount;
				actor.GetBattleStatus().DungeonTotalDamageTaken += absAmount;
			}

			// [スキルログ記録]情報取得
			int partyIndex, charaIndex;
			// The side counters are only updated when the actor is found in a party. Party 0
			// writes to Quantity and any other party to EnemyQuantity, and WholeQuantity is
			// updated for both sides.
			if (GetActorInfoByActor (actor, out partyIndex, out charaIndex) != null) {
				BattleQuantityData quantity = (partyIndex == 0) ? BattleQuantityData.Quantity : BattleQuantityData.EnemyQuantity;
				BattleQuantityData quantityWhole = BattleQuantityData.WholeQuantity;

				if (isHeal) {
					quantity.LastHealTaken = value;

					quantity.BattleTotalHealTaken += value;
					quantity.DungeonTotalHealTaken += value;

					quantityWhole.LastHealTaken = value;

					quantityWhole.BattleTotalHealTaken += value;
					quantityWhole.DungeonTotalHealTaken += value;
				} else {
					quantity.LastDamageTaken = absAmount;

					quantity.BattleTotalDamageTaken += absAmount;
					quantity.DungeonTotalDamageTaken += absAmount;

					quantityWhole.LastDamageTaken = absAmount;

					quantityWhole.BattleTotalDamageTaken += absAmount;
					quantityWhole.DungeonTotalDamageTaken += absAmount;
				}
			}
		}

		/// <summary>
		/// True when any Sentence status has one turn or fewer left. An actor with no Sentence
		/// status returns false.
		/// </summary>
		private bool HasMatureSentenceStatus(IBattleActor actor)
		{
			if (actor == null) {
				return false;
			}

			return actor.GetBattleStatus().GetStatusList(StatusEffect.Sentence)
				.ToList()
				.Exists (x => x.RestTurnNum <= 1);
		}
		/// <summary>
		/// The same one-turn-left check on Punishment statuses, which only counts once the actor's
		/// action for this turn is done.
		/// </summary>
		private bool HasMaturePunishmentStatus(IBattleActor actor)
		{
			if (actor == null) {
				return false;
			}

			bool hasStat = actor.GetBattleStatus().GetStatusList(StatusEffect.Punishment)
				.ToList().Exists (x => x.RestTurnNum <= 1);
			return hasStat && actor.GetActionStatus().ActionDone;
		}
		/// <summary>
		/// Returns the value of the last Truce status in the list. Several Truce statuses are not
		/// summed, because each one overwrites the previous value. A null actor or one without
		/// Truce gives 0.
		/// </summary>
		private int GetTruceFixedDamage(IBattleActor actor)
		{
			int damage = 0;
			if (actor != null && actor.GetBattleStatus().HasStatus(StatusEffect.Truce))
			{
				IList<StatusInfo> statusInfos = actor.GetBattleStatus().GetStatusList(StatusEffect.Truce).ToList();
				foreach (StatusInfo statusInfo in statusInfos) {
					damage = statusInfo.GetValue();
				}
			}
			return damage;
		}

		/// <summary>
		/// 行動対象に魔法演出を適用する
		/// </summary>
		private void ApplyMagicLanding()
		{
			// The skill's element chooses the sound and the effect ID. isForAll picks the
			// all-target variant of the effect, and placement checks isForWhole first, then
			// isForAll, then a single target.
			SkillData skillData = BattleUty.GetSkillData (actionInfo_.skillID);
			bool isForAll = skillData.Target.IsForAll();
			bool isForWhole = skillData.Target.IsForWhole();
			// Only used by the no-element branch, where a target in party 0 gets a different hit
			// sound.
			bool isAlly = actionInfo_.targetPartyIndex == 0;
			EffectID effectId = EffectID.None;

			switch (skillData.Element) {
			case SkillElement.Fire:
				PlaySound("fire01", false);
				effectId = isForAll ? EffectID.of_fire_all : EffectID.of_fire;
				break;
			case SkillElement.Ice:
				PlaySound("SD_ICE01", false);
				effectId = isForAll ? EffectID.of_ice_all : EffectID.of_ice;
				break;
			case SkillElement.Lightning:
				PlaySound("SD_TBDR01", false);
				effectId = isForAll ? EffectID.of_thunder_all : EffectID.of_thunder;
				break;
			case SkillElement.Poison:
				PlaySound("SD_POISON01", false);
				effectId = isForAll ? EffectID.of_poison_all : EffectID.of_poison;
				break;
			case SkillElement.Mental:
				PlaySound("SD_MENTAL01", false);
				effectId = isForAll ? EffectID.of_mental_all : EffectID.of_mental;
				break;
			case SkillElement.Curse:
				PlaySound("SD_CURSE01", false);
				effectId = isForAll ? EffectID.of_curse_all : EffectID.of_curse;
				break;
			// Elementless or unlisted elements play only a hit sound and leave effectId at None,
			// so no visual is spawned.
			case SkillElement.None:
			default:
				if (isAlly) {
					PlaySound ("DMG01", false);
				} else {
					PlaySound ("hit01", false);
				}
				break;
			}
			if (effectId != EffectID.None) {
				if (isForWhole) {
					PlayEffect (effectId, GetWholeAverageEffectPos(), Vector3.zero, GetWholeEffectScale());
				} else if (isForAll) {
					PlayEffect (effectId, GetTargetPartyAverageEffectPos (), Vector3.zero, GetAllEffectScale());
				} else {
					PlayEffect (effectId, GetTargetEffectPos (), Vector3.zero, GetEffectScale());
				}
			}
		}

		/// <summary>
		/// 状態異常を設定する
		/// </summary>
		private void ApplyStatusEffectOnTarget(bool useEffectSuccessRate) {
			// The acting actor's indexes serve as the Bounce redirect and the status-target
			// indexes as the cover redirect.
			ApplyStatusEffect (actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, useEffectSuccessRate, actionInfo_.partyIndex, actionInfo_.charaIndex, actionInfo_.statusTargetPartyIndex, actionInfo_.statusTargetCharaIndex);
		}
		/// <summary>
		/// スキルデータによる[状態異常]の書き込みを行います
		/// </summary>
		/// <param name="partyIndex">パーティ番号</param>
		/// <param name="charaIndex">キャラ番号</param>
		/// <param name="useEffectSuccessRate">状態異常発動率の算出に効果発動確率を使用するなら true</param>
		/// <param name="bounceBlamedPartyIndex">効果反射のパーティ番号</param>
		/// <param name="bounceBlamedCharaIndex">効果反射のキャラ番号</param>
		/// <param name="coverBlamedPartyIndex">かばうのパーティ番号</param>
		/// <param name="coverBlamedCharaIndex">かばうのキャラ番号</param>
		private void ApplyStatusEffect(int partyIndex, int charaIndex, bool useEffectSuccessRate, int bounceBlamedPartyIndex = -1, int bounceBlamedCharaIndex = -1, int coverBlamedPartyIndex = -1, int coverBlamedCharaIndex = -1) {
			// 状態異常情報が存在しないスキルは処理なし
			SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
			// Skills without a status effect exit before any roll, write, log or record.
			if (!skillData.HasStatusEffect()) return;

			// 効果反射・かばうを考慮して状態異常付与対象を更新する
			StatusEffect effect = skillData.GetStatusEffect();
			IBattleActor actor = GetActorByIndex(partyIndex, charaIndex);
			// Redirection applies only to effects that are not good. Bounce wins when the target
			// has it and the redirect indexes are valid. Otherwise cover sends the effect to the
			// covering actor, unless that actor is already the target.
			if (!effect.IsGood()) {
				if (actor.GetBattleStatus().HasStatus(StatusEffect.Bounce) && bounceBlamedPartyIndex >= 0 && bounceBlamedCharaIndex >= 0) {
					partyIndex = bounceBlamedPartyIndex;
					charaIndex = bounceBlamedCharaIndex;
					actor = GetActorByIndex(partyIndex, charaIndex);
				} else if (coverBlamedPartyIndex >= 0 && coverBlamedCharaIndex >= 0) {
					// 効果反射優先。かばうは確定行動にのみ発生するので最後に考慮する
					// かばうが掛かっている対象の場合には、かばう側にデバフの発動が送られる
					// 本来の対象者にかばうが掛かっている = かばう側にも同じ状態異常
					if (coverBlamedPartyIndex != partyIndex || coverBlamedCharaIndex != charaIndex) {
						partyIndex = coverBlamedPartyIndex;
						charaIndex = coverBlamedCharaIndex;
						actor = GetActorByIndex(partyIndex, charaIndex);
					}
				}
			}

			// Both flags describe the actor that receives the status after any redirection, not
			// the actor performing the action.
			bool isMyParty = partyIndex == 0;
			bool isPlayerCaster = GetActorByIndex(partyIndex, charaIndex) is PlayerData;

			// 成功の場合に状態異常付与
			if (useEffectSuccessRate) {
				// 状態異常のシミュレーションでは、スキル発動率ではなく効果発動率を使用する
				int seccessRate = 100;
				// The rate defaults to 100 when the skill has no effect success rate parameter.
				if (skillData.HasParameter(SkillParameter.EffectSuccessRate)) {
					seccessRate = skillData.GetStatusEffectSuccessRate();
				}

				float ratio = GetAttackTypeStatusSuccessRateMagnifyRatio();
				// The base rate is scaled by the attack-type ratio. For example, a rate of 60 with
				// a ratio of 0.5 gives 0.3, so a roll from 0 to 100 must fall below 30.
				float trueSeccessRate = (seccessRate / 100f) * ratio;

				bool success = UnityEngine.Random.Range(0f, 100f) < (trueSeccessRate * 100f);
				// A failed roll ends the method, so nothing is written, logged or recorded.
				if (!success) return;
			}
				
			// 状態異常の書き込み
			actor.GetBattleStatus().AddStatus(skillData.CreateStatusInfo());

			// 重ねがけの場合は2回
			if (BattleUty.IsDoubleStatusSkillID(actionInfo_.skillID)) {
				// Skills that stack twice add a second, separately created StatusInfo.
				actor.GetBattleStatus().AddStatus(skillData.CreateStatusInfo());
			}

			// HP上限が変更された場合は現在値を最大値とする
			if (effect == StatusEffect.ParamFixed && skillData.GetParameter() == Parameter.Hp) {
				// A fixed HP parameter sets current HP to the new total maximum. FixHp then runs
				// after every status write, whatever the effect.
				actor.GetBattlePower().Hp = actor.GetTotalMaxHp();
			}
			actor.FixHp();

			// [追記] 即時状態異常
			if (effect == StatusEffect.Bind) {
				// Bind and Confusion cancel the receiver's skill selection only when the battle
				// regulation flag for that effect is set.
				if (BattleUty.GetBattleRegulation ().resetSelectOnBind_) {
					CancelSkillSelect (actor);
				}
			}
			if (effect == StatusEffect.Confusion) {
				if (BattleUty.GetBattleRegulation ().resetSelectOnConfusion_) {
					CancelSkillSelect (actor);
				}
			}

			// 状態異常成功ログ情報
			if (effect.IsPerElement()) {
				// The log's detail argument depends on the effect's category: the element, the
				// parameter, the essence, or the success rate for cover. Other effects pass null.
				SetupStatusLog (partyIndex, charaIndex, effect, skillData.GetEffectElement ());
			} else if (effect.IsPerStat()) {
				SetupStatusLog (partyIndex, charaIndex, effect, skillData.GetParameter ());
			} else if (effect.IsPerEssence()) {
				SetupStatusLog (partyIndex, charaIndex, effect, skillData.GetEssence ());
			} else if (effect.IsCover()) {
				SetupStatusLog (partyIndex, charaIndex, effect, skillData.GetStatusEffectSuccessRate ());
			} else {
				SetupStatusLog (partyIndex, charaIndex, effect, null);
			}

			// [メイン記録]
			DungeonMng.GetInstance().Recorder.Status(isMyParty, isPlayerCaster, actor, effect, effect.IsPerElement() ? skillData.GetEffectElement().ToString() : effect.IsPerStat() ? skillData.GetParameter().ToString() : effect.IsPerEssence() ? skillData.GetEssence().ToString() : null);
			// Both recorders get the same detail string. Cover effects pass null here, although
			// the log above received their success rate.
			DungeonMng.GetInstance().LocalRecorder.Status(isMyParty, isPlayerCaster, actor, effect, effect.IsPerElement() ? skillData.GetEffectElement().ToString() : effect.IsPerStat() ? skillData.GetParameter().ToString() : effect.IsPerEssence() ? skillData.GetEssence().ToString() : null);

		}

		/// <summary>
		/// 行動対象に追加効果[吸収]を適用する
		/// </summary>
		private void ApplyAbsorbParameterEffectOnTarget()
		{
			// Applies only to absorb skills. The target gets the effects with the acting actor as
			// the Bounce redirect and the status target as the cover redirect.
			if (BattleUty.IsAbsorbParameterEffectSkillID(actionInfo_.skillID))
			{
				ApplyAdditionalEffect(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleUty.GetAbsorbParameterEffect(actionInfo_.skillID, GetTargetActor(), false), actionInfo_.partyIndex, actionInfo_.charaIndex, actionInfo_.statusTargetPartyIndex, actionInfo_.statusTargetCharaIndex);
			}
		}
		/// <summary>
		/// 行動者に追加効果[吸収]を適用する
		/// </summary>
		private void ApplyAbsorbParameterEffectOnActor()
		{
			if (BattleUty.IsAbsorbParameterEffectSkillID(actionInfo_.skillID))
			{
				// The same getter is called with true instead of false, and no redirect indexes
				// are passed, so Bounce and cover never move these effects.
				ApplyAdditionalEffect(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleUty.GetAbsorbParameterEffect(actionInfo_.skillID, GetTargetActor(), true));
			}
		}
		/// <summary>
		/// 行動対象に追加効果[合算]を適用する
		/// </summary>
		private void ApplyMergeParameterEffectOnTarget()
		{
			// Mirrors the absorb path for merge skills. The getter is called with false, and the
			// target side uses redirection.
			if (BattleUty.IsMergeParameterEffectSkillID(actionInfo_.skillID))
			{
				ApplyAdditionalEffect(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleUty.GetMergeParameterEffect(actionInfo_.skillID, GetTargetActor(), false), actionInfo_.partyIndex, actionInfo_.charaIndex, actionInfo_.statusTargetPartyIndex, actionInfo_.statusTargetCharaIndex);
			}
		}
		/// <summary>
		/// 行動者に追加効果[合算]を適用する
		/// </summary>
		private void ApplyMergeParameterEffectOnActor()
		{
			if (BattleUty.IsMergeParameterEffectSkillID(actionInfo_.skillID))
			{
				// Called with true and without redirect indexes, so the acting actor always
				// receives these effects.
				ApplyAdditionalEffect(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleUty.GetMergeParameterEffect(actionInfo_.skillID, GetTargetActor(), true));
			}
		}
		/// <summary>
		/// 行動者に追加効果を適用する（行動前）
		/// </summary>
		private void ApplyAdditionalEffectPreOnActor()
		{
			if (BattleUty.IsAdditionalEffectPreOnActorSkillID(actionInfo_.skillID))
			{
				// No redirect indexes are passed, so effects that are not good still land on the
				// acting actor.
				ApplyAdditionalEffect(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleUty.GetAdditionalEffectPreOnActor(actionInfo_.skillID));
			}
		}
		/// <summary>
		/// 行動者に追加効果を適用する（行動後）
		/// </summary>
		private void ApplyAdditionalEffectPostOnActor()
		{
			if (BattleUty.IsAdditionalEffectPostOnActorSkillID(actionInfo_.skillID))
			{
				ApplyAdditionalEffect(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleUty.GetAdditionalEffectPostOnActor(actionInfo_.skillID));
			}
		}
		/// <summary>
		/// 行動対象に追加効果を適用する（命中後）
		/// </summary>
		private void ApplyAdditionalEffectHitOnTarget()
		{
			if (BattleUty.IsAdditionalEffectHitOnTargetSkillID(actionInfo_.skillID))
			{
				// The effect list is built from both the acting actor and the target, and Bounce
				// or cover may redirect it.
				ApplyAdditionalEffect(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleUty.GetAdditionalEffectHitOnTarget(actionInfo_.skillID, GetActor(), GetTargetActor()), actionInfo_.partyIndex, actionInfo_.charaIndex, actionInfo_.statusTargetPartyIndex, actionInfo_.statusTargetCharaIndex);
			}
		}

		/// <summary>
		/// 行動者に炎補正の追加効果を適用する
		/// </summary>
		private void ApplyFireCoverEffectOnActor()
		{
			// The FireCover statuses are read from the target, but their effects are applied to
			// the acting actor with no redirection.
			IBattleActor actor = GetTargetActor();
			// 対象に炎属性補完状態がある場合
			if (actor.GetBattleStatus().HasStatus(StatusEffect.FireCover))
			{
				// ToList takes a snapshot, so statuses added by ApplyAdditionalEffect during the
				// loop are not visited.
				IList<StatusInfo> statusInfos = actor.GetBattleStatus().GetStatusList(StatusEffect.FireCover).ToList();
				foreach (StatusInfo statusInfo in statusInfos) {
					if (string.IsNullOrEmpty (statusInfo.SourceSkillID)) {
						// スキル発生源のIDが入っていないステータスは何もしない
					} else if (BattleUty.IsFireCoverEffectOnOpponentSkillID(statusInfo.SourceSkillID)) {
						ApplyAdditionalEffect(actionInfo_.partyIndex, actionInfo_.charaIndex, BattleUty.GetFireCoverEffectOnOpponent(statusInfo.SourceSkillID));
					}
				}
			}
		}
		/// <summary>
		/// 行動対象に怒り付加時の追加効果を適用する
		/// </summary>
		private void ApplyRageEffectOnTarget()
		{
			// Rage statuses on the target apply effects back to that same target. Each status's
			// remaining turns are passed to the effect getter, and no redirection is used.
			IBattleActor actor = GetTargetActor();
			// 対象に怒り状態がある場合
			if (actor.GetBattleStatus().HasStatus(StatusEffect.Rage))
			{
				IList<StatusInfo> statusInfos = actor.GetBattleStatus().GetStatusList(StatusEffect.Rage).ToList();
				foreach (StatusInfo statusInfo in statusInfos) {
					if (string.IsNullOrEmpty (statusInfo.SourceSkillID)) {
						// スキル発生源のIDが入っていないステータスは何もしない
					} else if (BattleUty.IsRageEffectOnSelfSkillID(statusInfo.SourceSkillID)) {
						ApplyAdditionalEffect(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleUty.GetRageEffectOnSelf(statusInfo.SourceSkillID, statusInfo.RestTurnNum));
					}
				}
			}
		}
		/// <summary>
		/// 行動対象に毒付与時の追加効果を適用する
		/// </summary>
		private void ApplyToxinEffectHitOnTarget()
		{
			// Toxin is read from the acting actor, while its effects go to the target and can be
			// moved by Bounce or cover.
			IBattleActor actor = GetActor();

			// 行動者に毒状態がある場合
			if (actor.GetBattleStatus().HasStatus(StatusEffect.Toxin))
			{
				IList<StatusInfo> statusInfos = actor.GetBattleStatus().GetStatusList(StatusEffect.Toxin)
					.ToList();
				foreach (StatusInfo statusInfo in statusInfos) {
					if (string.IsNullOrEmpty (statusInfo.SourceSkillID)) {
						// スキル発生源のIDが入っていないステータスは何もしない
					} else if (BattleUty.IsToxinEffectHitOnTargetSkillID (statusInfo.SourceSkillID)) {
						ApplyAdditionalEffect (actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleUty.GetToxinEffectHitOnTarget (statusInfo.SourceSkillID), actionInfo_.partyIndex, actionInfo_.charaIndex, actionInfo_.statusTargetPartyIndex, actionInfo_.statusTargetCharaIndex);
					}
				}
			}
		}

		/// <summary>
		/// 氷纏い状態付与時の追加値と効果を適用する
		/// </summary>
		private void ApplyIceAuraEffectHitOnTarget()
		{
			// IceAura on the acting actor yields induction entries instead of status effects, and
			// these act on the target's queued actions.
			IBattleActor actor = GetActor();
			// 氷纏い状態がある場合
			if (actor.GetBattleStatus().HasStatus(StatusEffect.IceAura))
			{
				IList<StatusInfo> statusInfos = actor.GetBattleStatus().GetStatusList(StatusEffect.IceAura).ToList();
				foreach (StatusInfo statusInfo in statusInfos) {
					if (string.IsNullOrEmpty (statusInfo.SourceSkillID)) {
						// スキル発生源のIDが入っていないステータスは何もしない
					} else if (BattleUty.IsIceAuraInductionEffectHitOnTargetSkillID(statusInfo.SourceSkillID)) {
						// 氷纏い状態付与時の追加誘発値と効果
						IList<InductionInfo> effects = BattleUty.GetIceAuraInductionEffectHitOnTarget(statusInfo.SourceSkillID);
						if (effects != null) {
							foreach(InductionInfo info in effects) {
								InductionEffect inductionEffect = info.GetEffect();

								// チャージ：チャージターンを適用する
								if (inductionEffect == InductionEffect.Charge) {
									// For Charge, the entry's value is the number of actions to
									// affect and its charge turns are the shift, as in
									// ApplyChargeTurnsImpl.
									ApplyChargeTurnsImpl(GetTargetActor(), (int)info.GetValue(), info.GetChargeTurns());
								// 増加：状態を延長する
								} else if (inductionEffect == InductionEffect.Boost) {
									// Boost passes the entry's charge turns as the duration
									// change. Any other induction effect is ignored.
									ApplyChangeStatusDurationImpl(GetTargetActor(), info.GetChargeTurns());
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// エコーの追加効果を適用する
		/// </summary>
		private void ApplyEchoEffectOnTarget()
		{
			// Echo statuses on the target apply effects back to that target, and Bounce or cover
			// can still redirect them.
			IBattleActor actor = GetTargetActor();
			// 対象にエコー状態がある場合
			if (actor.GetBattleStatus().HasStatus(StatusEffect.Echo))
			{
				IList<StatusInfo> statusInfos = actor.GetBattleStatus().GetStatusList(StatusEffect.Echo).ToList();
				foreach (StatusInfo statusInfo in statusInfos) {
					if (string.IsNullOrEmpty (statusInfo.SourceSkillID)) {
						// スキル発生源のIDが入っていないステータスは何もしない
					} else if (BattleUty.IsEchoEffectOnSelfSkillID(statusInfo.SourceSkillID)) {
						ApplyAdditionalEffect(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, BattleUty.GetEchoEffectOnSelf(statusInfo.SourceSkillID, GetActor(), GetTargetActor()), actionInfo_.partyIndex, actionInfo_.charaIndex, actionInfo_.statusTargetPartyIndex, actionInfo_.statusTargetCharaIndex);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// [全対象]に特殊値追加効果を適用する
		/// </summary>
		private void ApplyBonusEffectOnAll() {
			// A null or empty bonus list exits before any actor is touched.
			if (bonusEffects_ == null) {
				return;
			}

			if (bonusEffects_.Count <= 0) {
				return;
			}

			// 味方・敵の全員に適用する
			for (int partyIndex = 0; partyIndex < 2; partyIndex++) {
				int maxChara = (partyIndex == 0) ? avatarNum_ : enemyNum_;
				for (int charaIndex = 0; charaIndex < maxChara; charaIndex++) {
					// Every slot in both parties receives the full list, with no redirection and
					// with logging and recording skipped.
					ApplyAdditionalEffect(partyIndex, charaIndex, bonusEffects_, -1, -1, -1, -1, true, true);
				}
			}
		}

		/// <summary>
		/// 戦闘中の効果のステータスを全て解除する
		/// </summary>
		public void ClearBattleEffectAll() {
			// Party 0 is counted with avatarNum_ and the other party with enemyNum_. Empty slots
			// are skipped.
			for (int partyIndex = 0; partyIndex < 2; partyIndex++) {
				int maxChara = (partyIndex == 0) ? avatarNum_ : enemyNum_;
				for (int charaIndex = 0; charaIndex < maxChara; charaIndex++) {
					IBattleActor actor = GetActorByIndex (partyIndex, charaIndex);
					if (actor == null)
						continue;
					actor.GetBattleStatus ().ClearStatusesDuringBattle();
				}
			}
		}

		/// <summary>
		/// 追加効果を適用する
		/// </summary>
		/// <param name="partyIndex">適用するパーティ番号</param>
		/// <param name="charaIndex">適用するキャラ番号</param>
		/// <param name="effectInfoes">付加する追加効果</param>
		/// <param name="bounceBlamedPartyIndex">反射を考慮する場合の行動者番号</param>
		/// <param name="bounceBlamedCharaIndex">反射を考慮する場合の行動者番号</param>
		/// <param name="coverBlamedPartyIndex">かばうを考慮する場合の行動者番号</param>
		/// <param name="coverBlamedCharaIndex">かばうを考慮する場合の行動者番号</param>
		/// <param name="isSkipLog">ログを省略する場合 true</param>
		/// <param name="isSkipRecord">記録を省略する場合 true</param>
		private void ApplyAdditionalEffect(int partyIndex, int charaIndex, IList<EffectInfo> effectInfoes, int bounceBlamedPartyIndex = -1, int bounceBlamedCharaIndex = -1, int coverBlamedPartyIndex = -1, int coverBlamedCharaIndex = -1, bool isSkipLog = false, bool isSkipRecord = false)
		{
			// 無い場合は何もしない
			if (effectInfoes == null) {
				// A null list is a no-op, while an empty list simply runs the loop zero times.
				return;
			}

			// The original target is restored for each effect, so a redirect caused by one effect
			// does not carry over to the next.
			int basePartyIndex = partyIndex;
			int baseCharaIndex = charaIndex;
			foreach (EffectInfo info in effectInfoes) {
				partyIndex = basePartyIndex;
				charaIndex = baseCharaIndex;
				// 効果反射・かばうを考慮して状態異常付与対象を更新する
				StatusEffect effect = info.Effect;
				IBattleActor actor = GetActorByIndex (partyIndex, charaIndex);
				// Uses the same Bounce-then-cover redirection as ApplyStatusEffect, but decides it
				// separately for each effect.
				if (!effect.IsGood ()) {
					if (actor.GetBattleStatus ().HasStatus (StatusEffect.Bounce) && bounceBlamedPartyIndex >= 0 && bounceBlamedCharaIndex >= 0) {
						partyIndex = bounceBlamedPartyIndex;
						charaIndex = bounceBlamedCharaIndex;
						actor = GetActorByIndex (partyIndex, charaIndex);
					} else if (coverBlamedPartyIndex >= 0 && coverBlamedCharaIndex >= 0) {
						// 効果反射優先。かばうは確定行動にのみ発生するので最後に考慮する
						// かばうが掛かっている対象の場合には、かばう側にデバフの発動が送られる
						// 本来の対象者にかばうが掛かっている = かばう側にも同じ状態異常
						if (coverBlamedPartyIndex != partyIndex || coverBlamedCharaIndex != charaIndex) {
							partyIndex = coverBlamedPartyIndex;
							charaIndex = coverBlamedCharaIndex;
							actor = GetActorByIndex (partyIndex, charaIndex);
						}
					}
				}

				bool isMyParty = partyIndex == 0;
				bool isPlayerCaster = GetActorByIndex(partyIndex, charaIndex) is PlayerData;
				
				// 成功の場合に状態異常付与
				if (info.CalcSuccessRate) {
					// 状態異常のシミュレーションでは、スキル発動率ではなく効果発動率を使用する
					int effectSuccessRate = 100;
					if (info.HasParameter(SkillParameter.EffectSuccessRate)) {
						effectSuccessRate = info.GetEffectSuccessRate();
					}

					SkillElement elem = info.ElementForSuccessRate;
					// Unlike the skill path, the ratio here depends on the receiving actor after
					// redirection and on the effect's own element.
					float ratio = GetAttackTypeStatusSuccessRateMagnifyRatio(actor, elem);
					float seccessRate = (effectSuccessRate / 100f) * ratio;
					bool success = UnityEngine.Random.Range(0f, 100f) < (seccessRate * 100f);
					if (!success) {
						// A failed roll skips only this effect, and the rest of the list is still
						// processed.
						continue;
					}
				}

				// 状態異常の書き込み
				actor.GetBattleStatus().AddStatus(new StatusInfo(info));

				// HP上限が変更された場合は現在値を最大値とする
				if (effect == StatusEffect.ParamFixed && info.GetParameter() == Parameter.Hp) {
					actor.GetBattlePower().Hp = actor.GetTotalMaxHp();
				}
				actor.FixHp();

				// [追記] 即時状態異常
				if (effect == StatusEffect.Bind) {
					if (BattleUty.GetBattleRegulation ().resetSelectOnBind_) {
						CancelSkillSelect (actor);
					}
				}
				if (effect == StatusEffect.Confusion) {
					if (BattleUty.GetBattleRegulation ().resetSelectOnConfusion_) {
						CancelSkillSelect (actor);
					}
				}

				// [ログ]
				if (!isSkipLog) {
					// 状態異常成功ログ情報
					if (effect.IsPerElement()) {
						SetupStatusLog (partyIndex, charaIndex, effect, info.GetElement ());
					} else if (effect.IsPerStat()) {
						SetupStatusLog (partyIndex, charaIndex, effect, info.GetParameter ());
					} else if (effect.IsPerEssence()) {
						SetupStatusLog (partyIndex, charaIndex, effect, info.GetEssence ());
					} else if (effect.IsCover()) {
						SetupStatusLog (partyIndex, charaIndex, effect, info.GetEffectSuccessRate ());
					} else {
						SetupStatusLog (partyIndex, charaIndex, effect, null);
					}
				}

				if (!isSkipRecord) {
					// [メイン記録]
					DungeonMng.GetInstance().Recorder.Status(isMyParty, isPlayerCaster, actor, effect, effect.IsPerElement() ? info.GetElement().ToString() : effect.IsPerStat() ? info.GetParameter().ToString() : effect.IsPerEssence() ? info.GetEssence().ToString() : null);
					DungeonMng.GetInstance().LocalRecorder.Status(isMyParty, isPlayerCaster, actor, effect, effect.IsPerElement() ? info.GetElement().ToString() : effect.IsPerStat() ? info.GetParameter().ToString() : effect.IsPerEssence() ? info.GetEssence().ToString() : null);
				}
			}
		}
			
		/// <summary>
		/// チャージ処理を適用する
		/// </summary>
		private void ApplyChargeTurns() {
			// Duration-change skills are handled only by ApplyChangeStatusDuration, so this method
			// and that one never both act on the same skill.
			if (BattleUty.IsChangeStatusDurationSkillID(actionInfo_.skillID)) {
				return;
			}

			// チャージターン情報が存在しないスキルは処理なし
			SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
			if (!skillData.HasParameter(SkillParameter.ChargeTurns)) return;

			// Seal skills re-charge the last skill used, taken from the side's quantity data
			// relative to the acting party. For example, an ally seal used by party 1 reads
			// EnemyQuantity.
			if (BattleUty.IsSealSkillID (actionInfo_.skillID)) {
				BattleQuantityData qForLast = null;
				if (BattleUty.IsSealAllySkillID (actionInfo_.skillID)) {
					qForLast = (actionInfo_.partyIndex == 0) ? BattleQuantityData.Quantity : BattleQuantityData.EnemyQuantity;
				} else if (BattleUty.IsSealEnemySkillID (actionInfo_.skillID)) {
					qForLast = (actionInfo_.partyIndex == 0) ? BattleQuantityData.EnemyQuantity : BattleQuantityData.Quantity;
				} else if (BattleUty.IsSealWholeSkillID (actionInfo_.skillID)) {
					qForLast = BattleQuantityData.WholeQuantity;
				}
				// If no seal variant matched or no last skill is recorded, nothing is charged.
				if (qForLast == null || string.IsNullOrEmpty (qForLast.LastSkillID)) {
					return;
				}
					
				// A skill count of 0 means every action matching that skill ID is affected.
				ApplyChargeTurnsImpl(GetTargetActor(), 0, skillData.GetChargeTurns(), qForLast.LastSkillID);
			} else {
				// Other skills use the skill's value as the number of actions to affect.
				ApplyChargeTurnsImpl(GetTargetActor(), skillData.GetValue(), skillData.GetChargeTurns());
			}
		}

		/// <summary>
		/// チャージ処理を適用する
		/// </summary>
		/// <param name="target">効果適用先</param>
		/// <param name="skillNum">適用する行動数</param>
		/// <param name="turnNum">チャージするターン数</param>
		/// <param name="applySkillID">一度指定して再チャージを行う場合のスキル指定</param>
		private void ApplyChargeTurnsImpl(IBattleActor target, int skillNum, int turnNum, string applySkillID = null) {
			// 対象が無い場合は処理なし
			if (target == null) {
				return;
			}

			int partyIndex;
			int charaIndex;
			// The target must be found in a party, because the logs and the party flag need its
			// indexes.
			if (GetActorInfoByActor (target, out partyIndex, out charaIndex) == null) {
				return;
			}

			bool isMyParty = (partyIndex == 0);
			bool isPlayerTarget = target is PlayerData;

			// 「指定スキル行動」の回数を特定する
			int actionNum = 0;
			// With a skill ID, only actions for that skill are counted. Otherwise all active
			// actions are counted.
			if (!string.IsNullOrEmpty (applySkillID)) {
				actionNum = target.GetActionStatus ().GetSkillNameActionNum (applySkillID);
			} else {
				actionNum = target.GetActionStatus ().GetActiveActionNum ();
			}

			//--- 溜めまたは原動力であればここで誘発効果を調べて溜めますを調整する
			IList<InductionInfo> infos = GetInductionEffect (InductionTiming.ChargeByAction, target, null);
			if (infos != null && infos.Count > 0) {
				foreach (InductionInfo info in infos) {
					InductionEffect effect = info.GetEffect ();
					if (effect == InductionEffect.TurnsIncrease) {
						// Induction increases apply only while the shift is within ±255, so values
						// beyond that range keep their zero or reset meaning. For example, 2 plus
						// an increase of 1 gives 3. Each entry is checked against the running
						// total.
						if (Mathf.Abs(turnNum) <= 255) {
							int incrementValue = (int)info.GetValue ();
							turnNum += incrementValue;
						}
					}
				}
			}

			// Charges change only when matching actions exist and the shift is not zero.
			if (actionNum > 0 && turnNum != 0) {
				// 「指定スキル行動」が存在し、ターン数が増減している場合は処理を行う
				// 該当インデックスを作成する
				List<int> actionIndexList = new List<int> ();
				List<int> applyIndexList = new List<int> ();
				string applyAoEbySkillID = null;
				if (!string.IsNullOrEmpty (applySkillID)) {
					actionIndexList.AddRange (target.GetActionStatus ().GetSkillNameActionIndexList (applySkillID));
				} else {
					actionIndexList.AddRange (target.GetActionStatus ().GetActiveActionIndexList ());
				}

				// 「指定スキル行動」の対象数が0~回数の場合は、該当範囲の回数分該当インデックスから無作為に抽出し適用する
				if (skillNum <= 0 || skillNum >= actionNum) {
					applyIndexList.AddRange (actionIndexList);
				} else {
					for(int count = 0; count < skillNum; count++) {
						while (true) {
							// Random.Range with ints excludes its upper bound, so picks are
							// positions 0 to actionNum-1. The inner loop retries until it finds an
							// index not chosen yet.
							int index = actionIndexList[UnityEngine.Random.Range(0, actionNum)];
							if (!applyIndexList.Contains(index)) {
								applyIndexList.Add(index);
								break;
							}
						}
					}
				}

				// 対象行動インデックスリストに「指定スキル行動」増減を適用する
				foreach (int applyIndex in applyIndexList) {
					// Below -255 the charge is set to zero, and above 255 it is reset. Otherwise
					// the action is ticked by the negated shift, so a delay of 2 ticks it by -2.
					if (turnNum < -255) {
						// 対象スキルのチャージを「0%」にする
						target.GetActionStatus().SetActionCharge(applyIndex, 0);
					} else if (turnNum > 255) {
						// 対象スキルのチャージを「リセット」する
						target.GetActionStatus ().ResetActionCharge (applyIndex);
					} else {
						// 対象スキルのチャージを「(-)」から「(+)」にすることで増減する
						target.GetActionStatus().TickAction (applyIndex, -turnNum);
					}
				}

				// スキル名でチャージする時、該当スキルが一つだけならば溜まったエフェクトを制御するために利用する。
				if (skillNum == 1 && applyIndexList.Count == 1) {
					applyAoEbySkillID = target.GetActionStatus ().ActionInfos [applyIndexList [0]].SkillID;
				} else if (!string.IsNullOrEmpty(applySkillID)) {
					applyAoEbySkillID = applySkillID;
				}

				// ログ出力
				if (turnNum > 0) {
					// 選択中スキルへの遅延効果ならリセット対象
					if (target.GetActionStatus ().IsActionSelect ()
					    && applyIndexList.Contains (target.GetActionStatus ().ActionSelectIndex)) {
						// A delay that hits the action currently selected cancels that selection,
						// but only if the regulation allows it.
						if (BattleUty.GetBattleRegulation ().resetSelectOnDelay_) {
							CancelSkillSelect (target);
						}
					}

					// 遅延「チャージ」ログ
					SetupDelayLog (partyIndex, charaIndex, turnNum, applyAoEbySkillID, false);

					// ローカル記録[遅延]
					DungeonMng.GetInstance ().LocalRecorder.Delay (isMyParty, isPlayerTarget, target, turnNum, applyAoEbySkillID, false);
				} else {
					// 加速「チャージ」ログ
					SetupHasteLog (partyIndex, charaIndex, -turnNum, applyAoEbySkillID, false);

					// ローカル記録[加速]
					DungeonMng.GetInstance ().LocalRecorder.Haste (isMyParty, isPlayerTarget, target, -turnNum, applyAoEbySkillID, false);
				}

				// 敵の場合は表示を更新する
				if (!isPlayerTarget) {
					// Enemy targets refresh the displayed skill info after their charges change.
					NotifyEnemySkillInfoToDisplay (target);
				}
			} else if (actionNum <= 0 && !string.IsNullOrEmpty(applySkillID)) {
				// チャージログだけ出力
				if (turnNum > 0) {
					// 遅延「チャージ」ログ
					SetupDelayLog (partyIndex, charaIndex, turnNum, applySkillID, true);

					// ローカル記録[遅延]
					DungeonMng.GetInstance ().LocalRecorder.Delay (isMyParty, isPlayerTarget, target, turnNum, applySkillID, true);
				} else {
					// 加速「チャージ」ログ
					SetupHasteLog (partyIndex, charaIndex, -turnNum, applySkillID, true);

					// ローカル記録[加速]
					DungeonMng.GetInstance ().LocalRecorder.Haste (isMyParty, isPlayerTarget, target, -turnNum, applySkillID, true);
				}
			}
		}

		/// <summary>
		/// 状態延長処理を適用する
		/// </summary>
		private void ApplyChangeStatusDuration() {
			// Runs only for duration-change skills. It uses the skill's charge-turns parameter as
			// the amount, and the target receives the change.
			if (!BattleUty.IsChangeStatusDurationSkillID(actionInfo_.skillID)) {
				return;
			}

			// チャージターン情報が存在しないスキルは処理なし
			SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
			if (!skillData.HasParameter(SkillParameter.ChargeTurns)) return;

			ApplyChangeStatusDurationImpl(GetTargetActor(), skillData.GetChargeTurns());
		}
	}
}
