/*
 * Computes the numbers a battle action needs: hit chance, physical, gravity and magic damage,
 * fixed-HP damage, healing, HP consumed by share skills, and status, collect, mug and escape
 * rates. The Calc methods read the acting and target actors through GetActor and GetTargetActor
 * and the skill through actionInfo_.skillID, so those must describe the current action before any
 * call. Damage and heal follow one pipeline: base stat plus status bonus, times status, essence,
 * element and induction ratios from GetInductionEffect on both sides, then the Truce override,
 * fixed-value overrides and a floor. The helpers below resolve essence matchups and weakness or
 * resistance counts, and pass stat ratios and bonuses through to the actor.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class BattleScene
	{
		#region ダメージ・成功率算出
		/// <summary>
		/// 命中率算出（暗殺）
		/// </summary>
		/// <returns>
		/// 命中率
		/// </returns>
		private float CalcAssassinateAttackAccuracy()
		{
			// Hit chance is the skill's success rate as a fraction, cut by 25 percent per Poison
			// resistance on the target, then clamped to [0, 1]. Example: rate 80 with 2
			// resistances gives 0.8 * 0.5 = 0.4.
			float accuracy;
			// 100 percent is used as the base when the skill has no success rate of its
			// own.
			int assassinateSuccessRate = 100;
			SkillData skill = BattleUty.GetSkillData(actionInfo_.skillID);
			if (skill.HasParameter(SkillParameter.SuccessRate))
			{
				assassinateSuccessRate = skill.GetSuccessRate();
			}
			// Resistance is always looked up for Poison, whatever the skill's own element.
			// GetAttackTypeResistanceNum returns 0 when the target has Nullify, so a Nullify
			// target takes the full rate.
			int attackTypeResistanceNum = GetAttackTypeResistanceNum(GetTargetActor(), SkillElement.Poison);
			float attackTypeMagnifyRatio = 1.0f + (-0.25f * attackTypeResistanceNum);
			// Four resistances bring the ratio to exactly 0, and five or more would make it
			// negative, so it is floored at 0 here.
			if (attackTypeMagnifyRatio < 0.0f)
			{
				attackTypeMagnifyRatio = 0.0f;
			}
			// A success rate above 100 can give accuracy above 1, which the clamp below caps.
			accuracy = (assassinateSuccessRate / 100.0f) * attackTypeMagnifyRatio;
			if (accuracy < 0.0f)
			{
				accuracy = 0.0f;
			}
			else if (accuracy > 1.0f)
			{
				accuracy = 1.0f;
			}
			return accuracy;
		}

		/// <summary>
		/// 攻撃ダメージ値算出
		/// </summary>
		/// <param name="isCollect">収集かどうか</param>
		/// <param name="isByDefense">物防参照の攻撃かどうか</param>
		/// <returns>ダメージ値</returns>
		private int CalcAttackDamage(bool isCollect = false, bool isByDefense = false)
		{
			// Physical damage follows attack / (1 + defense / attack) and is then scaled by
			// several percent factors. isByDefense makes the attacker's Defense stat, and its
			// status ratio and bonus, stand in for Attack, and it ignores AttackPercent
			// inductions. isCollect adds the CalcCollectAttackDamage induction timing for both
			// sides.
			int attackDamage;
			int attackPhysicalAttack = GetActor().GetParameterValue(isByDefense ? Parameter.Defense : Parameter.Attack);
			int receivePhysicalDefense = GetTargetActor().GetParameterValue(Parameter.Defense);
			// skillPower is a percent; 100 keeps the formula's raw result.
			float skillPower = 100.0f;

			// タメージ倍率取得(数値 * 倍率)
			SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
			// Order matters: Power is read first, a damage-multiply ratio then replaces it, and
			// SkillFixed on the target replaces both. These steps run only when the skill has
			// Power or a multiply ratio, so SkillFixed does not touch a skill with neither.
			if (skillData.HasParameter(SkillParameter.Power) || BattleUty.IsDamageMultiplySkillID(actionInfo_.skillID))
			{
				if (skillData.HasParameter(SkillParameter.Power))
				{
					// Parameters holds an object, so Convert.ToInt32 is used; a value it cannot
					// convert throws.
					skillPower = (float)Convert.ToInt32(skillData.Parameters[SkillParameter.Power]);
				}
				if (BattleUty.IsDamageMultiplySkillID(actionInfo_.skillID))
				{
					skillPower = BattleUty.GetDamageMultiplyRatio(actionInfo_.skillID);
				}
				if (GetTargetActor().GetBattleStatus().HasStatus(StatusEffect.SkillFixed))
				{
					skillPower = GetTargetActor().GetBattleStatus().GetLastPercent(StatusEffect.SkillFixed);
				}
			}
			float essenceDamageRatio = GetEssenceDamageMagnifyRatio();
			float attackTypeDamageRatio = GetAttackTypeDamageMagnifyRatio();
			float attackStatusRatio = GetActorStatusPhysicalAttackMagnifyRatio(isByDefense);
			int attackStatusValue = GetActorStatusPhysicalAttackBonus(isByDefense);
			float defenseStatusRatio = GetTargetStatusPhysicalDefenseMagnifyRatio();
			int defenseStatusValue = GetTargetStatusPhysicalDefenseBonus();
			// The damage-taken ratio is a plain multiplier. Scaling it by 100 puts it on the same
			// percent scale as the other factors, each of which is divided by 100 in the final
			// formula.
			float damageTakenStatusRatio = 100.0f * GetTargetStatusDamageTakenMagnifyRatio(false);
			float damageAmplifyByStatusRatio = 100.0f;
			if (BattleUty.IsAmplifyByStatusSkillID(actionInfo_.skillID))
			{
				damageAmplifyByStatusRatio = BattleUty.GetAmplifyByStatusDamageRatio(actionInfo_.skillID, GetActor(), GetTargetActor());
			}
			// The bandit ratio applies in an arena against a player target only when that target's
			// OrbState is Vanish. In any other battle it applies only when the target's CanDrop is
			// false. Otherwise it stays at 100 percent.
			float damageBanditRatio = 100.0f;
			if (BattleUty.IsBanditSkillID(actionInfo_.skillID))
			{
				if (IsArena() &&
					IsTargetPlayer())
				{
					if (GetTargetActor().GetBattleStatus().OrbState == BattleOrbState.Vanish)
					{
						damageBanditRatio = BattleUty.GetBanditRatio(actionInfo_.skillID);
					}
				}
				else if (!GetTargetActor().CanDrop)
				{
					damageBanditRatio = BattleUty.GetBanditRatio(actionInfo_.skillID);
				}
			}

			// 誘発効果リストを作成
			List<InductionInfo> inductionList = new List<InductionInfo>();
			// The actor's effects for both timings go into one list so a single loop handles them.
			// GetInductionEffect may return null, and that case is skipped.
			IList<InductionInfo> inductionWork = GetInductionEffect(InductionTiming.CalcAttackDamage, GetActor());
			if (inductionWork != null)
			{
				inductionList.AddRange(inductionWork);
			}
			if (isCollect)
			{
				inductionWork = GetInductionEffect(InductionTiming.CalcCollectAttackDamage, GetActor());
				if (inductionWork != null)
				{
					inductionList.AddRange(inductionWork);
				}
			}

			// 自分の誘発効果参照
			float attackManualInductionRatio = 1.0f;
			float shareInductionRatio = 100.0f;
			int achillesIndustionValue = -1;
			float suffeOrbInductionRatio = 100.0f;
			int abiIndustionValue = -1;
			if ((inductionList != null) && (inductionList.Count > 0))
			{
				foreach (InductionInfo inductionInfo in inductionList)
				{
					InductionEffect inductionEffect = inductionInfo.GetEffect();
					// AttackPercent is skipped when damage comes from Defense. Percent effects
					// multiply together: two effects of 150 give 1.5 * 1.5 = 2.25.
					if ((inductionEffect == InductionEffect.AttackPercent) && !isByDefense)
					{
						float inductionValue = inductionInfo.GetValue();
						attackManualInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.DamagePercent)
					{
						float inductionValue = inductionInfo.GetValue();
						shareInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.DamageFixed)
					{
						// Fixed and remaining effects overwrite instead of combining, so the last
						// one read wins.
						int inductionValue = (int)inductionInfo.GetValue();
						achillesIndustionValue = inductionValue;
					}
					else if (inductionEffect == InductionEffect.DamageRemaining)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						// A remaining value R sets damage to the target's HP minus R, leaving R
						// HP. Example: HP 300 and R 50 give 250. If R exceeds the current HP the
						// value is negative, counts as unset, and the computed damage is kept.
						achillesIndustionValue = GetTargetActor().GetHp() - inductionValue;
					}
				}
			}

			// 相手の誘発効果参照
			inductionList.Clear();
			// The list is cleared before the target's effects are added, so the actor's effects
			// are not read a second time.
			inductionWork = GetInductionEffect(InductionTiming.CalcAttackDamage, GetTargetActor());
			if (inductionWork != null)
			{
				inductionList.AddRange(inductionWork);
			}
			if (isCollect)
			{
				inductionWork = GetInductionEffect(InductionTiming.CalcCollectAttackDamage, GetTargetActor());
				if (inductionWork != null)
				{
					inductionList.AddRange(inductionWork);
				}
			}
			// For the target, DefensePercent scales defense, and the DamageTaken effects feed the
			// same ratio and fixed value as the actor's. The Severe effects are kept apart because
			// they apply only to a hit that would reach the target's HP.
			float defenseInductionRatio = 1.0f;
			if ((inductionList != null) && (inductionList.Count > 0))
			{
				foreach (InductionInfo inductionInfo in inductionList)
				{
					InductionEffect inductionEffect = inductionInfo.GetEffect();
					if (inductionEffect == InductionEffect.DefensePercent)
					{
						float inductionValue = inductionInfo.GetValue();
						defenseInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.DamageTakenPercent)
					{
						float inductionValue = inductionInfo.GetValue();
						// This multiplies into the same ratio as the actor's DamagePercent, so
						// both sides stack: 120 from the actor and 50 from the target give 100 *
						// 1.2 * 0.5 = 60 percent.
						shareInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.DamageTakenFixed)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						// The target's effects are read after the actor's, so a target fixed value
						// replaces an actor fixed value.
						achillesIndustionValue = inductionValue;
					}
					else if (inductionEffect == InductionEffect.DamageTakenRemaining)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						achillesIndustionValue = GetTargetActor().GetHp() - inductionValue;
					}
					else if (inductionEffect == InductionEffect.SevereDamageTakenPercent)
					{
						float inductionValue = inductionInfo.GetValue();
						// Severe percents multiply together, like the other percent effects, and
						// are applied only on a lethal hit.
						suffeOrbInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.SevereDamageTakenFixed)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						abiIndustionValue = inductionValue;
					}
					else if (inductionEffect == InductionEffect.SevereDamageTakenRemaining)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						abiIndustionValue = GetTargetActor().GetHp() - inductionValue;
					}
				}
			}

			// The flat bonus is added before any ratio. Example: Attack 100, bonus 20, essence
			// 1.25 and every other ratio 1 give 150.
			float calcAttackPhysicalAttack = (attackPhysicalAttack + attackStatusValue) * essenceDamageRatio * attackTypeDamageRatio * attackStatusRatio * attackManualInductionRatio;
			// Defense follows the same pattern: base plus status bonus, times the status ratio and
			// the target's DefensePercent inductions.
			float calcReceivePhysicalDefense = (receivePhysicalDefense + defenseStatusValue) * defenseStatusRatio * defenseInductionRatio;
			bool isFixedDamageActive = false;

			// 貫通
			if (BattleUty.IsPierceSkillID(actionInfo_.skillID))
			{
				// Pierce skills ignore all defense, so the formula below returns the full attack
				// value.
				calcReceivePhysicalDefense = 0.0f;
			}
			if (calcAttackPhysicalAttack < 0.0f)
			{
				calcAttackPhysicalAttack = 0.0f;
			}
			if (calcReceivePhysicalDefense < 0.0f)
			{
				calcReceivePhysicalDefense = 0.0f;
			}
			// A zero attack would divide by zero below, so it gives 0 damage directly. The final
			// floor then raises that to 1 unless a fixed value is active.
			if (calcAttackPhysicalAttack <= 0.0f)
			{
				attackDamage = 0;
			}
			else
			{
				// attack / (1 + defense / attack) equals attack² / (attack + defense). With attack
				// 150 and defense 50 this is 150 / 1.333, or 112 after truncation.
				attackDamage = (int)(calcAttackPhysicalAttack / (1 + (calcReceivePhysicalDefense / calcAttackPhysicalAttack)));
				// Each percent factor is divided by 100. Example: 112 with skill power 150 and
				// every other factor at 100 gives 168. The result is truncated again.
				attackDamage = (int)(attackDamage * skillPower / 100.0f * damageTakenStatusRatio / 100.0f * damageAmplifyByStatusRatio / 100.0f * damageBanditRatio / 100.0f * shareInductionRatio / 100.0f);
			}
			if (GetTargetActor().GetBattleStatus().HasStatus(StatusEffect.Truce))
			{
				// Truce replaces the computed damage and counts as fixed, so the result may be 0
				// instead of being floored to 1. A fixed induction value below still overrides it.
				attackDamage = GetTruceFixedDamage(GetTargetActor());

				isFixedDamageActive = true;
			}

			// 固定ダメージ
			if (achillesIndustionValue >= 0)
			{
				// This runs after Truce, so an induction fixed value replaces even Truce damage.
				attackDamage = achillesIndustionValue;

				// 誘発効果により保護は貫通できる
				isFixedDamageActive = true;
			}

			// 致死ダメージ
			if (attackDamage >= GetTargetActor().GetHp())
			{
				// Only a hit that reaches or passes the target's current HP is scaled by the
				// Severe percent. Example: 200 damage on a target with 150 HP and a Severe effect
				// of 50 becomes 100, which the target survives. A Severe fixed value replaces that
				// result.
				attackDamage = (int)(attackDamage * suffeOrbInductionRatio / 100.0f);

				// 固定ダメージ
				if (abiIndustionValue >= 0)
				{
					attackDamage = abiIndustionValue;

					// 誘発効果により保護は貫通できる
					isFixedDamageActive = true;
				}
			}

			// Fixed results may be 0 but never negative, while computed results are floored to 1,
			// so a normal hit deals at least 1 damage.
			if (isFixedDamageActive)
			{
				if (attackDamage < 0)
				{
					attackDamage = 0;
				}
			}
			else if (attackDamage < 1)
			{
				attackDamage = 1;
			}

			return attackDamage;
		}

		/// <summary>
		/// 重力攻撃ダメージ値算出
		/// </summary>
		/// <returns>ダメージ値</returns>
		private int CalcGravityAttackDamage()
		{
			// Gravity removes a percent of the target's current HP and ignores stats. Example:
			// ratio 50 on 301 HP gives 150 after truncation. The result is floored only at 0, so a
			// target with 1 HP takes 0.
			int damage;

			float damageRatio = BattleUty.GetGravityDamageRatio(actionInfo_.skillID);

			// HPに対するパーセンテージでHPを減らす
			damage = (int)((GetTargetActor().GetHp() * damageRatio) / 100.0f);

			if (GetTargetActor().GetBattleStatus().HasStatus(StatusEffect.Truce))
			{
				// Truce replaces the HP-based damage, as in the other damage paths.
				damage = GetTruceFixedDamage(GetTargetActor());
			}

			if (damage < 0)
			{
				damage = 0;
			}

			return damage;
		}

		/// <summary>
		/// ダメージ値算出（暗殺）
		/// </summary>
		/// <returns>
		/// ダメージ値
		/// </returns>
		private int CalcAssassinateAttackDamage()
		{
			// HP - 1 leaves the target on exactly 1 HP. A target at 0 HP gives -1, which the floor
			// turns into 0.
			int damage = GetTargetActor().GetHp() - 1;

			if (GetTargetActor().GetBattleStatus().HasStatus(StatusEffect.Truce))
			{
				damage = GetTruceFixedDamage(GetTargetActor());
			}

			if (damage < 0)
			{
				damage = 0;
			}

			return damage;
		}

		/// <summary>
		/// 魔法攻撃命中率算出
		/// </summary>
		/// <returns>命中率</returns>
		private float CalcMagicAttackAccuracy()
		{
			// Magic attacks use the constant rate 1.0, so they always hit.
			return 1.0f;
		}

		/// <summary>
		/// 魔法攻撃ダメージ値算出
		/// </summary>
		/// <returns>ダメージ値</returns>
		private int CalcMagicDamage()
		{
			// Magic damage uses the same formula as physical damage, with these differences: the
			// skill's Power is added to Magic as a flat amount, defense reads the target's Defense
			// parameter, inductions come from the CalcMagicDamage timing, and no bandit ratio is
			// applied.
			int damage;
			int attackMagicAttack = GetActor().GetParameterValue(Parameter.Magic);
			int skillAttackPower = 0;
			int receiveMagicDefense = GetTargetActor().GetParameterValue(Parameter.Defense);
			float skillPower = 100.0f;

			// タメージ倍率取得(数値 * 倍率)
			SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
			if (skillData.HasParameter(SkillParameter.Power))
			{
				// Power is an additive bonus here, not a percent: Magic 80 with Power 40 starts at
				// 120 before ratios.
				skillAttackPower = Convert.ToInt32(skillData.Parameters[SkillParameter.Power]);
			}
			// Unlike the physical path, SkillFixed on the target matters only for skills with a
			// damage-multiply ratio. Otherwise skillPower stays at 100.
			if (BattleUty.IsDamageMultiplySkillID(actionInfo_.skillID))
			{
				skillPower = BattleUty.GetDamageMultiplyRatio(actionInfo_.skillID);

				if (GetTargetActor().GetBattleStatus().HasStatus(StatusEffect.SkillFixed))
				{
					skillPower = GetTargetActor().GetBattleStatus().GetLastPercent(StatusEffect.SkillFixed);
				}
			}
			float essenceDamageRatio = GetEssenceDamageMagnifyRatio();
			float attackTypeDamageRatio = GetAttackTypeDamageMagnifyRatio();
			float attackStatusRatio = GetActorStatusMagicAttackMagnifyRatio();
			int attackStatusValue = GetActorStatusMagicAttackBonus();
			float defenseStatusRatio = GetTargetStatusMagicDefenseMagnifyRatio();
			int defenseStatusValue = GetTargetStatusMagicDefenseBonus();
			// Passing true selects the target's magic damage-taken ratio; the physical path passes
			// false.
			float damageTakenStatusRatio = 100.0f * GetTargetStatusDamageTakenMagnifyRatio(true);
			float damageAmplifyByStatusRatio = 100.0f;
			if (BattleUty.IsAmplifyByStatusSkillID(actionInfo_.skillID))
			{
				damageAmplifyByStatusRatio = BattleUty.GetAmplifyByStatusDamageRatio(actionInfo_.skillID, GetActor(), GetTargetActor());
			}

			// 自分の誘発効果参照
			IList<InductionInfo> inductionInfoList;
			// Only MagicPercent, DamagePercent, DamageFixed and DamageRemaining are read from the
			// actor. Any other effect kind is ignored.
			inductionInfoList = GetInductionEffect(InductionTiming.CalcMagicDamage, GetActor());
			float attackManualInductionRatio = 1.0f;
			float shareInductionRatio = 100.0f;
			int achillesIndustionValue = -1;
			float suffeOrbInductionRatio = 100.0f;
			int abiIndustionValue = -1;
			if ((inductionInfoList != null) && (inductionInfoList.Count > 0))
			{
				foreach (InductionInfo inductionInfo in inductionInfoList)
				{
					InductionEffect inductionEffect = inductionInfo.GetEffect();
					if (inductionEffect == InductionEffect.MagicPercent)
					{
						float inductionValue = inductionInfo.GetValue();
						attackManualInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.DamagePercent)
					{
						float inductionValue = inductionInfo.GetValue();
						shareInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.DamageFixed)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						achillesIndustionValue = inductionValue;
					}
					else if (inductionEffect == InductionEffect.DamageRemaining)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						achillesIndustionValue = GetTargetActor().GetHp() - inductionValue;
					}
				}
			}

			// 相手の誘発効果参照
			inductionInfoList = GetInductionEffect(InductionTiming.CalcMagicDamage, GetTargetActor());
			// The target's effects are handled as in the physical path. Because they are read
			// after the actor's, a target fixed value replaces an actor fixed value.
			float defenseInductionRatio = 1.0f;
			if ((inductionInfoList != null) && (inductionInfoList.Count > 0))
			{
				foreach (InductionInfo inductionInfo in inductionInfoList)
				{
					InductionEffect inductionEffect = inductionInfo.GetEffect();
					if (inductionEffect == InductionEffect.DefensePercent)
					{
						float inductionValue = inductionInfo.GetValue();
						defenseInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.DamageTakenPercent)
					{
						float inductionValue = inductionInfo.GetValue();
						shareInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.DamageTakenFixed)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						achillesIndustionValue = inductionValue;
					}
					else if (inductionEffect == InductionEffect.DamageTakenRemaining)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						achillesIndustionValue = GetTargetActor().GetHp() - inductionValue;
					}
					else if (inductionEffect == InductionEffect.SevereDamageTakenPercent)
					{
						float inductionValue = inductionInfo.GetValue();
						suffeOrbInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.SevereDamageTakenFixed)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						abiIndustionValue = inductionValue;
					}
					else if (inductionEffect == InductionEffect.SevereDamageTakenRemaining)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						abiIndustionValue = GetTargetActor().GetHp() - inductionValue;
					}
				}
			}

			// Flat Power and the status bonus are summed with Magic before the ratios. Example:
			// (80 + 40 + 0) * 1.25 = 150 when every other ratio is 1.
			float calcAttackMagicAttack = (attackMagicAttack + skillAttackPower + attackStatusValue) *
			                               essenceDamageRatio * attackTypeDamageRatio * attackStatusRatio * attackManualInductionRatio;
			float calcReceiveMagicDefense = (receiveMagicDefense + defenseStatusValue) *
			                                 defenseStatusRatio * defenseInductionRatio;
			bool isFixedDamageActive = false;

			// 貫通
			if (skillData.Element == SkillElement.Lightning)
			{
				// Lightning skills ignore defense completely; this takes the place of the pierce
				// check in the physical path.
				calcReceiveMagicDefense = 0.0f;
			}
			if (calcAttackMagicAttack < 0.0f)
			{
				calcAttackMagicAttack = 0.0f;
			}
			if (calcReceiveMagicDefense < 0.0f)
			{
				calcReceiveMagicDefense = 0.0f;
			}
			// This guard keeps the division below from dividing by zero; the result is then
			// floored to 1 unless a fixed value is active.
			if (calcAttackMagicAttack <= 0.0f)
			{
				damage = 0;
			}
			else
			{
				// Same curve as physical damage: magic 150 against defense 50 gives 112.
				damage = (int)(calcAttackMagicAttack / (1 + (calcReceiveMagicDefense / calcAttackMagicAttack)));
				damage = (int)(damage * skillPower / 100.0f * damageTakenStatusRatio / 100.0f * damageAmplifyByStatusRatio / 100.0f * shareInductionRatio / 100.0f);
			}
			if (GetTargetActor().GetBattleStatus().HasStatus(StatusEffect.Truce))
			{
				damage = GetTruceFixedDamage(GetTargetActor());

				isFixedDamageActive = true;
			}

			// アキレス
			if (achillesIndustionValue >= 0)
			{
				// Applied after Truce, so an induction fixed value wins over Truce damage.
				damage = achillesIndustionValue;

				// 誘発効果により保護は貫通できる
				isFixedDamageActive = true;
			}

			// 致死ダメージ
			if (damage >= GetTargetActor().GetHp())
			{
				// A lethal hit is scaled by the Severe percent, and a Severe fixed value then
				// replaces it and is exempt from the floor of 1.
				damage = (int)(damage * suffeOrbInductionRatio / 100.0f);

				// 固定ダメージ
				if (abiIndustionValue >= 0)
				{
					damage = abiIndustionValue;

					// 誘発効果により保護は貫通できる
					isFixedDamageActive = true;
				}
			}

			// The floor is 0 for fixed results and 1 for computed ones.
			if (isFixedDamageActive)
			{
				if (damage < 0)
				{
					damage = 0;
				}
			}
			else if (damage < 1)
			{
				damage = 1;
			}

			return damage;
		}

		/// <summary>
		/// 自身破壊魔法ダメージ値算出
		/// </summary>
		/// <returns>ダメージ値</returns>
		private int CalcSelfDestructMagicDamage()
		{
			// HP - 1 leaves the target on 1 HP; Truce replaces it, and a target at 0 HP yields 0
			// after the floor.
			int damage = GetTargetActor().GetHp() - 1;

			if (GetTargetActor().GetBattleStatus().HasStatus(StatusEffect.Truce))
			{
				damage = GetTruceFixedDamage(GetTargetActor());
			}

			if (damage < 0)
			{
				damage = 0;
			}

			return damage;
		}

		/// <summary>
		/// 回復量算出（魔法）
		/// </summary>
		/// <returns>回復量</returns>
		private int CalcMagicHeal()
		{
			// The heal is (Magic + status bonus) * status ratio * MagicPercent inductions, floored
			// at 0, plus the skill's Power as a flat amount. That sum is scaled by the
			// heal-multiply ratio and HealPercent inductions. Example: Magic 60, Power 30, ratios
			// 1 and multiply 150 give (60 + 30) * 1.5 = 135.
			int healValue;
			int healMagicAttack = GetActor().GetParameterValue(Parameter.Magic);
			int skillMagicAttackPower = 0;

			// 回復倍率取得(数値 * 倍率)
			SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
			if (skillData.HasParameter(SkillParameter.Power))
			{
				skillMagicAttackPower = Convert.ToInt32(skillData.Parameters[SkillParameter.Power]);
			}
			float attackStatusRatio = GetActorStatusMagicAttackMagnifyRatio();
			int attackStatusValue = GetActorStatusMagicAttackBonus();
			float healMultiplyRatio = 100.0f;
			if (BattleUty.IsHealMultiplySkillID(actionInfo_.skillID))
			{
				healMultiplyRatio = BattleUty.GetHealMultiplyRatio(actionInfo_.skillID);
			}

			// 自分の誘発効果参照
			IList<InductionInfo> inductionInfoList;
			inductionInfoList = GetInductionEffect(InductionTiming.CalcMagicHeal, GetActor());
			float attackManualInductionRatio = 1.0f;
			float shareInductionRatio = 100.0f;
			// -1 means no fixed heal. HealFixed and HealPercentOfMaxHp both set it, and the last
			// one read wins.
			int abiIndustionValue = -1;
			if ((inductionInfoList != null) && (inductionInfoList.Count > 0))
			{
				foreach (InductionInfo inductionInfo in inductionInfoList)
				{
					InductionEffect inductionEffect = inductionInfo.GetEffect();
					if (inductionEffect == InductionEffect.MagicPercent)
					{
						float inductionValue = inductionInfo.GetValue();
						attackManualInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.HealPercent)
					{
						float inductionValue = inductionInfo.GetValue();
						shareInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.HealFixed)
					{
						int inductionValue = (int)inductionInfo.GetValue();
						abiIndustionValue = inductionValue;
					}
					else if (inductionEffect == InductionEffect.HealPercentOfMaxHp)
					{
						float inductionValue = inductionInfo.GetValue();
						// This is taken from the target's total max HP: 20 on a target with 500
						// max HP fixes the heal at 100.
						abiIndustionValue = (int)(GetTargetActor().GetTotalMaxHp() * inductionValue / 100.0f);
					}
				}
			}

			bool isFixedDamageActive = false;

			healValue = (int)((healMagicAttack + attackStatusValue) * attackStatusRatio * attackManualInductionRatio);
			// Flooring before Power is added keeps a negative stat result from reducing the
			// skill's flat heal.
			if (healValue < 0)
			{
				healValue = 0;
			}
			healValue += skillMagicAttackPower;
			healValue = (int)(healValue * healMultiplyRatio / 100.0f * shareInductionRatio / 100.0f);

			// 固定回復
			if (abiIndustionValue >= 0)
			{
				healValue = abiIndustionValue;

				isFixedDamageActive = true;
			}

			// A fixed heal may be 0, while a computed heal is raised to at least 1.
			if (isFixedDamageActive)
			{
				if (healValue < 0)
				{
					healValue = 0;
				}
			}
			else if (healValue < 1)
			{
				healValue = 1;
			}

			return healValue;
		}

		/// <summary>
		/// シェア使用分HP算出（魔法）
		/// </summary>
		/// <returns>シェア使用分HP</returns>
		private int CalcShareMagicHeal()
		{
			// Returns the part of the actor's current HP that a share skill consumes: ratio 30 on
			// 200 HP gives 60. A skill that is not a share skill keeps the ratio at 0 and returns
			// 0.
			int value;

			float shareConsumptionRatio = 0.0f;
			if (BattleUty.IsShareSkillID(actionInfo_.skillID))
			{
				shareConsumptionRatio = BattleUty.GetShareConsumptionRatio(actionInfo_.skillID);
			}

			// HPに割合配分する
			value = (int)((GetActor().GetHp() * shareConsumptionRatio) / 100.0f);
			if (value < 0)
			{
				value = 0;
			}

			return value;
		}

		/// <summary>
		/// ステータス効果成功率算出（計算後の%で返す）
		/// </summary>
		/// <returns>成功率（Min〜Max）[0-1.0f]</returns>
		private float CalcStatusSuccessRate()
		{
			// The skill uses 100 percent when it has no EffectSuccessRate. The element passed on
			// comes from GetAttackTypeForStatus, so a skill with an override element is checked
			// against that element.
			SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
			float skillPercent = 100.0f;
			if (skillData.HasParameter(SkillParameter.EffectSuccessRate))
			{
				skillPercent = skillData.GetStatusEffectSuccessRate();
			}
			return CalcStatusSuccessRateImpl(GetActor(), GetTargetActor(), GetAttackTypeForStatus(), skillPercent);
		}

		/// <summary>
		/// ステータス効果成功率算出（計算後の%で返す）
		/// </summary>
		/// <param name="actor">スキル使用者</param>
		/// <param name="target">スキル使用対象者</param>
		/// <param name="skillElement">スキル属性</param>
		/// <param name="skillPercent">スキル発動率[0-100のパーセント]</param>
		/// <returns>成功率（Min〜Max）[0-1.0f]</returns>
		private float CalcStatusSuccessRateImpl(IBattleActor actor, IBattleActor target, SkillElement skillElement, float skillPercent)
		{
			if (actor == null || target == null)
			{
				// If either actor is missing, the rate is 0.
				return 0;
			}

			float successRate;
			int attackMagicAttack = actor.GetParameterValue(Parameter.Magic);
			// The target side of the comparison is the target's Magic parameter, the same stat the
			// actor contributes.
			int receiveMagicDefense = target.GetParameterValue(Parameter.Magic);
			// Fire, Ice and Lightning always get 1.0 here; any other element uses the weakness and
			// resistance damage ratio.
			float attackTypeMagnifyRatio = GetAttackTypeStatusSuccessRateMagnifyRatio(target, skillElement);

			// 自分の誘発効果参照
			IList<InductionInfo> inductionInfoList;
			inductionInfoList = GetInductionEffect(InductionTiming.CalcStatusSuccessRate, actor);
			// Percent effects multiply from 100. The fixed value starts at -1, meaning unset, and
			// once set it replaces the final rate.
			float attackManualInductionRatio = 100.0f;
			float attackFixedInductionValue = -1;
			if ((inductionInfoList != null) && (inductionInfoList.Count > 0))
			{
				foreach (InductionInfo inductionInfo in inductionInfoList)
				{
					InductionEffect inductionEffect = inductionInfo.GetEffect();
					if (inductionEffect == InductionEffect.SuccessRatePercent)
					{
						float inductionValue = inductionInfo.GetValue();
						attackManualInductionRatio *= (inductionValue / 100.0f);
					}
					else if (inductionEffect == InductionEffect.SuccessRateFixed)
					{
						float inductionValue = inductionInfo.GetValue();
						// Fixed values are stored as fractions: 60 becomes 0.6.
						attackFixedInductionValue = inductionValue / 100.0f;
					}
				}
			}

			// 状態異常成功率 [0-1.0f] =
			//		(スキル発動率 + (魔法攻撃力 - 対象者の魔法攻撃力) / 8％) × 属性倍率
			if (receiveMagicDefense <= 0) // 対象者の魔法攻撃力が0以下の場合は 100%
			{
				// A target with Magic at or below 0 starts at 1.0, and an actor with Magic at or
				// below 0 starts at 0. Both cases skip the element ratio, and the target check
				// comes first.
				successRate = 1.0f;
			}
			else if (attackMagicAttack <= 0) // スキル使用者の魔法攻撃力が0以下の場合は 0%
			{
				successRate = 0.0f;
			}
			else
			{
				// Each 8 points of Magic advantage adds one percent. Example: skill 50 with Magic
				// 120 against 80 gives 0.5 + 40 / 8 / 100 = 0.55, which is multiplied by the
				// element ratio and clamped to [0, 1].
				successRate = ((skillPercent / 100.0f) + ((float)(attackMagicAttack - receiveMagicDefense) / 8 / 100.0f)) * attackTypeMagnifyRatio;
				if (successRate < 0.0f)
				{
					successRate = 0.0f;
				}
				else if (successRate > 1.0f)
				{
					successRate = 1.0f;
				}
			}
			// The induction percent applies after the clamp, so 150 can raise 0.8 to 1.2 before
			// the final clamp brings it back to 1.
			successRate = successRate * attackManualInductionRatio / 100.0f;
			if (attackFixedInductionValue >= 0)
			{
				// A fixed success rate overrides every earlier step and is still subject to the
				// final clamp.
				successRate = attackFixedInductionValue;
			}

			if (successRate < 0.0f)
			{
				successRate = 0.0f;
			}
			else if (successRate > 1.0f)
			{
				successRate = 1.0f;
			}

			return successRate;
		}

		/// <summary>
		/// 集結成功率算出
		/// </summary>
		/// <returns>
		/// 集結成功率
		/// </returns>
		private float CalcCollectSuccessRate()
		{
			// The rate starts at 1.0, is clamped to [0.8, 1.0], and is set to 1.0 during the
			// training period.
			float successRate = 1.0f;		// 成功率固定100％

			if (successRate < 0.8f)
			{
				successRate = 0.8f;
			}
			else if (successRate > 1.0f)
			{
				successRate = 1.0f;
			}

			if (IsTrainingPeriod() == true) {
				successRate = 1.0f;
			}

			return successRate;
		}

		/// <summary>
		/// 盗み成功率算出
		/// </summary>
		/// <returns>
		/// 盗み成功率
		/// </returns>
		/// <param name='isRare'>
		/// レアドロップ使用かどうか
		/// </param>
		private float CalcMugSuccessRate(bool isRare = false)
		{
			// The mug chance is the sum of a drop-rate term and an agility term, each clamped by
			// the regulation's mug settings. The sum is clamped between successRateMin_ and a cap
			// that grows with how often the target has already been mugged. It is then multiplied
			// by the Rob ratio and clamped to [0, 1].
			BattleUty.MugSettings mugSetting = BattleUty.GetBattleRegulation().mug_;
			float totalRate;
			float successRateClamp;
			float successRateByDropRate;
			float successRateByAgility;
			float mugActorRatio;
			int actorAgility;
			int targetAgility;
			int mugCount;
			float dropRate = 0.0f;

			IBattleActor actor = GetActor();
			IBattleActor target = GetTargetActor();

			actorAgility = GetActorTotalAgility();
			targetAgility = GetTargetTotalAgility();
			// The count is read from the target's battle status, so repeated mugs on the same
			// target raise the cap computed below.
			mugCount = target.GetBattleStatus().BattleTimesMugged;

			// アイテムドロップ率による上昇率（個別成功率）
			if (target is EnemyData)
			{
				// Enemies use their own drop rate, rare or normal according to isRare, and players
				// use the regulation's player rate. Any other actor type keeps 0, so only the
				// minimum clamp can lift its drop term.
				dropRate = (float)(target as EnemyData).GetDropRate(isRare);
			}
			else if (target is PlayerData)
			{
				dropRate = mugSetting.playerDropRate_;
			}
			successRateByDropRate = dropRate * mugSetting.successRateCoByDropRate_;
			if (successRateByDropRate < mugSetting.successRateByDropRateMin_)
			{
				successRateByDropRate = mugSetting.successRateByDropRateMin_;
			}
			else if (successRateByDropRate > mugSetting.successRateByDropRateMax_)
			{
				successRateByDropRate = mugSetting.successRateByDropRateMax_;
			}

			// 素早さによる上昇率（個別成功率）
			successRateByAgility = (actorAgility - targetAgility) * mugSetting.successRateCoByAgility_;
			// The agility term turns negative when the target is faster, and the minimum clamp
			// limits how far it can pull the total down.
			if (successRateByAgility < mugSetting.successRateByAgilityMin_)
			{
				successRateByAgility = mugSetting.successRateByAgilityMin_;
			}
			else if (successRateByAgility > mugSetting.successRateByAgilityMax_)
			{
				successRateByAgility = mugSetting.successRateByAgilityMax_;
			}

			// 盗む対象者状態による成功率
			mugActorRatio = 1.0f;
			if (actor.GetBattleStatus().HasStatus(StatusEffect.Rob))
			{
				int robPowerUpPercent = actor.GetBattleStatus().GetCombinedPercent(StatusEffect.Rob);
				// 100 percent is the base, and Rob adds to it. For example, a base of
				// 100 with 50 from Rob multiplies the rate by 1.5.
				mugActorRatio = (100 + robPowerUpPercent) / 100.0f;
			}

			// 合計した成功率
			totalRate = successRateByDropRate + successRateByAgility;
			// 回数による成功率の上限算出
			successRateClamp = mugSetting.successRateMax_ + mugSetting.successRateMaxIncrease_ * (float)(mugCount);
			// The cap rises by successRateMaxIncrease_ for each earlier mug and is then bounded by
			// successRateMin_ and 1.0. Example: max 0.5, increase 0.1 and two earlier mugs give
			// 0.7.
			if (successRateClamp < mugSetting.successRateMin_)
			{
				successRateClamp = mugSetting.successRateMin_;
			}
			else if (successRateClamp > 1.0f)
			{
				successRateClamp = 1.0f;
			}
			// 成功率を上下限で制限
			if (totalRate < mugSetting.successRateMin_)
			{
				totalRate = mugSetting.successRateMin_;
			}
			else if (totalRate > successRateClamp)
			{
				totalRate = successRateClamp;
			}
			// 成功率へ盗む対象者状態による成功率を適用
			totalRate *= mugActorRatio;
			// 成功率を0-1に収める
			if (totalRate < 0.0f)
			{
				// Rob is applied after the cap, so it can lift the rate above the mug cap; only
				// this final clamp to [0, 1] limits it.
				totalRate = 0.0f;
			}
			else if (totalRate > 1.0f)
			{
				totalRate = 1.0f;
			}

			return totalRate;
		}

		/// <summary>
		/// 逃げ成功率算出
		/// </summary>
		/// <returns>
		/// 逃げ成功率
		/// </returns>
		private float CalcEscapeSuccessRate()
		{
			// Escape compares the actor's agility with the fastest member of the other party: 45
			// percent plus 1 percent per point of difference, clamped to [0.2, 0.8]. Example: 60
			// against 50 gives 0.55.
			float successRate;
			int playerActorSpeed = GetActorTotalAgility();
			// This starts at 0, so an empty opposing party, or one with no positive agility,
			// counts as agility 0.
			int enemyActorSpeed = 0;
			int enemyPartyIndex;
			// Any partyIndex other than 0 treats party 0 as the opposing side.
			if (actionInfo_.partyIndex == 0)
			{
				enemyPartyIndex = 1;
			}
			else
			{
				enemyPartyIndex = 0;
			}
			int n = GetActorNumByPartyIndex(enemyPartyIndex);
			for (int i = 0; i < n; i++)
			{
				IBattleActor actor = GetActorByIndex(enemyPartyIndex, i);
				int actorSpeed = GetActorTotalAgility(actor);
				if (actorSpeed > enemyActorSpeed)
				{
					enemyActorSpeed = actorSpeed;
				}
			}

			successRate = 0.45f + (playerActorSpeed - enemyActorSpeed) * 0.01f;
			if (successRate < 0.2f)
			{
				successRate = 0.2f;
			}
			else if (successRate > 0.8f)
			{
				successRate = 0.8f;
			}

			return successRate;
		}

		/// <summary>
		/// 錯乱時行動率算出
		/// </summary>
		/// <returns>錯乱時行動率</returns>
		private float CalcInConfusionActionRate()
		{
			// A confused actor acts at a constant rate of 0.7.
			return 0.7f;
		}
		#endregion

		#region その他
		/// <summary>
		/// 属性補正ダメージ倍率算出
		/// </summary>
		/// <returns>属性補正ダメージ倍率</returns>
		private float GetEssenceDamageMagnifyRatio()
		{
			// Light beats Dark, Dark beats any essence that is neither Light nor Dark, such as
			// None, and that group beats Light; matching essences give 1.0. The winning side gets
			// the superior ratio and the losing side gets the inferior ratio, both read after
			// status effects are resolved.
			Essence actorTotalEssence = GetActorTotalEssence();
			Essence targetTotalEssence = GetTargetTotalEssence();
			float essenceDamageMagnifyRatio;
			if (actorTotalEssence == Essence.Light)
			{
				if (targetTotalEssence == Essence.Light)
				{
					essenceDamageMagnifyRatio = 1.0f;
				}
				else if (targetTotalEssence == Essence.Dark)
				{
					essenceDamageMagnifyRatio = GetSuperiorEssenceDamageMagnifyRatio();
				}
				else
				{
					essenceDamageMagnifyRatio = GetInferiorEssenceDamageMagnifyRatio();
				}
			}
			else
			{
				if (actorTotalEssence == Essence.Dark)
				{
					if (targetTotalEssence == Essence.Light)
					{
						essenceDamageMagnifyRatio = GetInferiorEssenceDamageMagnifyRatio();
					}
					else if (targetTotalEssence == Essence.Dark)
					{
						essenceDamageMagnifyRatio = 1.0f;
					}
					else
					{
						essenceDamageMagnifyRatio = GetSuperiorEssenceDamageMagnifyRatio();
					}
				}
				else
				{
					if (targetTotalEssence == Essence.Light)
					{
						essenceDamageMagnifyRatio = GetSuperiorEssenceDamageMagnifyRatio();
					}
					else if (targetTotalEssence == Essence.Dark)
					{
						essenceDamageMagnifyRatio = GetInferiorEssenceDamageMagnifyRatio();
					}
					else
					{
						essenceDamageMagnifyRatio = 1.0f;
					}
				}
			}

			return essenceDamageMagnifyRatio;
		}

		/// <summary>
		/// 上位属性ダメージ倍率算出
		/// </summary>
		/// <returns>上位属性ダメージ倍率</returns>
		private float GetSuperiorEssenceDamageMagnifyRatio()
		{
			// Arena battles take both essence ratios from the league regulation. Elsewhere they
			// are fixed at 1.25 here and 0.75 for the inferior ratio.
			if(IsArena())
			{
				return BattleUty.GetBattleLeagueRegulation().superiorEssenceDamageRate_;
			}

			return 1.25f;
		}

		/// <summary>
		/// 下位属性ダメージ倍率算出
		/// </summary>
		/// <returns>下位属性ダメージ倍率</returns>
		private float GetInferiorEssenceDamageMagnifyRatio()
		{
			if(IsArena())
			{
				return BattleUty.GetBattleLeagueRegulation().inferiorEssenceDamageRate_;
			}

			return 0.75f;
		}

		/// <summary>
		/// 攻撃属性ダメージ倍率算出
		/// </summary>
		/// <returns>攻撃属性ダメージ倍率</returns>
		private float GetAttackTypeDamageMagnifyRatio()
		{
			IBattleActor targetActor = GetTargetActor();
			SkillElement skillElement = BattleUty.GetSkillData(actionInfo_.skillID).Element;
			return GetAttackTypeDamageMagnifyRatio(targetActor, skillElement);
		}

		/// <summary>
		/// 攻撃属性ダメージ倍率算出
		/// </summary>
		/// <param name="targetActor">スキル使用対象者</param>
		/// <param name="skillElement">スキル属性</param>
		/// <returns>攻撃属性ダメージ倍率</returns>
		private float GetAttackTypeDamageMagnifyRatio(IBattleActor targetActor, SkillElement skillElement)
		{
			// Each weakness adds 50 percent and each resistance removes 25 percent, and the two
			// factors multiply. Example: 1 weakness and 1 resistance give 1.5 * 0.75 = 1.125, and
			// 4 resistances give 0.
			float attackTypeDamageMagnifyRatio;
			int attackTypeWeakpointNum = GetAttackTypeWeakPointNum(targetActor, skillElement);
			int attackTypeResistanceNum;

			attackTypeResistanceNum = GetAttackTypeResistanceNum(targetActor, skillElement);
			attackTypeDamageMagnifyRatio = 1.0f;
			attackTypeDamageMagnifyRatio *= 1.0f + (0.5f * attackTypeWeakpointNum);
			attackTypeDamageMagnifyRatio *= 1.0f + (-0.25f * attackTypeResistanceNum);
			// Five or more resistances would make the ratio negative, which this floor turns into
			// 0.
			if (attackTypeDamageMagnifyRatio < 0.0f)
			{
				attackTypeDamageMagnifyRatio = 0.0f;
			}

			return attackTypeDamageMagnifyRatio;
		}

		/// <summary>
		/// ステータス効果成功率の参照に使用する属性を得る
		/// </summary>
		/// <returns>属性</returns>
		private SkillElement GetAttackTypeForStatus()
		{
			// For skills that BattleUty lists, status success uses the override element instead of
			// the skill's own element.
			SkillElement skillElement = BattleUty.GetSkillData(actionInfo_.skillID).Element;

			// 特定スキルは属性が変更有り
			if (BattleUty.IsElementForStatusSkillID(actionInfo_.skillID))
			{
				skillElement = BattleUty.GetSkillElementForStatus(actionInfo_.skillID);
			}

			return skillElement;
		}

		/// <summary>
		/// ステータス効果成功率参照の属性ダメージ倍率算出
		/// </summary>
		/// <returns>属性ダメージ倍率</returns>
		private float GetAttackTypeStatusSuccessRateMagnifyRatio()
		{
			return GetAttackTypeStatusSuccessRateMagnifyRatio(GetTargetActor(), GetAttackTypeForStatus());
		}

		/// <summary>
		/// ステータス効果成功率参照の属性ダメージ倍率算出
		/// </summary>
		/// <param name="targetActor">スキル使用対象者</param>
		/// <param name="skillElement">スキル属性</param>
		/// <returns>属性ダメージ倍率</returns>
		private float GetAttackTypeStatusSuccessRateMagnifyRatio(IBattleActor targetActor, SkillElement skillElement)
		{
			// Status checks for Fire, Ice and Lightning ignore weaknesses and resistances. Every
			// other element reuses the damage ratio, so enough resistances can bring a status
			// chance down to 0.
			switch (skillElement)
			{
			case SkillElement.Fire:
			case SkillElement.Ice:
			case SkillElement.Lightning:
				return 1.0f;
			default:
				return GetAttackTypeDamageMagnifyRatio(targetActor, skillElement);
			}
		}

		/// <summary>
		/// 攻撃属性弱点数取得
		/// </summary>
		/// <returns>
		/// 攻撃属性弱点数
		/// </returns>
		/// <param name='targetActor'>
		/// Target actor.
		/// </param>
		/// <param name='skillElement'>
		/// Skill element.
		/// </param>
		private int GetAttackTypeWeakPointNum(IBattleActor targetActor, SkillElement skillElement)
		{
			// The count is the target's base weakness for the element plus the number of
			// ResistDown effects on that element, so debuffs stack with innate weaknesses.
			int attackTypeWeakpointNum = 0;

			if (targetActor.GetBattleStatus().Weaknesses.ContainsKey(skillElement))
			{
				attackTypeWeakpointNum = targetActor.GetBattleStatus().Weaknesses[skillElement];
			}

			attackTypeWeakpointNum += targetActor.GetBattleStatus().GetStatusNum<SkillElement>(StatusEffect.ResistDown, skillElement);

			return attackTypeWeakpointNum;
		}

		/// <summary>
		/// 攻撃属性耐性数取得
		/// </summary>
		/// <returns>
		/// 攻撃属性耐性数
		/// </returns>
		private int GetAttackTypeResistanceNum(IBattleActor targetActor, SkillElement skillElement)
		{
			// Nullify removes every resistance, including ResistUp buffs, while weaknesses still
			// count.
			if(targetActor.GetBattleStatus().HasStatus(StatusEffect.Nullify))
			{
				return 0;
			}

			int attackTypeResistanceNum = 0;

			if (targetActor.GetBattleStatus().Resistances.ContainsKey(skillElement))
			{
				attackTypeResistanceNum = targetActor.GetBattleStatus().Resistances[skillElement];
			}

			attackTypeResistanceNum += targetActor.GetBattleStatus().GetStatusNum<SkillElement>(StatusEffect.ResistUp, skillElement);

			return attackTypeResistanceNum;
		}

		/// <summary>
		/// ステータス効果による自分の物攻撃力用倍率算出
		/// </summary>
		/// <param name="isByDefense">生命力から攻撃力を求める処理用かどうか</param>
		/// <returns>自分の物攻撃力用倍率</returns>
		private float GetActorStatusPhysicalAttackMagnifyRatio(bool isByDefense = false)
		{
			// isByDefense switches to the Defense status ratio, matching the Defense stat that
			// CalcAttackDamage then uses as attack.
			return GetActorStatusParameterMagnifyRatio(GetActor(), isByDefense ? Parameter.Defense : Parameter.Attack);
		}

		/// <summary>
		/// ステータス効果による自分の物攻撃力用加算値算出
		/// </summary>
		/// <param name="isByDefense">生命力から攻撃力を求める処理用かどうか</param>
		/// <returns>自分の物攻撃力用加算値</returns>
		private int GetActorStatusPhysicalAttackBonus(bool isByDefense = false)
		{
			return GetActorStatusParameterBonus(GetActor(), isByDefense ? Parameter.Defense : Parameter.Attack);
		}

		/// <summary>
		/// ステータス効果による自分の魔法攻撃力用倍率算出
		/// </summary>
		/// <returns>自分の魔法攻撃力用倍率</returns>
		private float GetActorStatusMagicAttackMagnifyRatio()
		{
			return GetActorStatusParameterMagnifyRatio(GetActor(), Parameter.Magic);
		}

		/// <summary>
		/// ステータス効果による自分の魔法攻撃力用加算値算出
		/// </summary>
		/// <returns>自分の魔法攻撃力用加算値</returns>
		private int GetActorStatusMagicAttackBonus()
		{
			return GetActorStatusParameterBonus(GetActor(), Parameter.Magic);
		}

		/// <summary>
		/// ステータス効果による対象者の物防御力用倍率算出
		/// </summary>
		/// <returns>対象者の物防御力用倍率</returns>
		private float GetTargetStatusPhysicalDefenseMagnifyRatio()
		{
			return GetActorStatusParameterMagnifyRatio(GetTargetActor(), Parameter.Defense);
		}

		/// <summary>
		/// ステータス効果による対象者の物防御力用加算値算出
		/// </summary>
		/// <returns>対象者の物防御力用加算値</returns>
		private int GetTargetStatusPhysicalDefenseBonus()
		{
			return GetActorStatusParameterBonus(GetTargetActor(), Parameter.Defense);
		}

		/// <summary>
		/// ステータス効果による対象者の魔法防御力用倍率算出
		/// </summary>
		/// <returns>対象者の魔法防御力用倍率</returns>
		private float GetTargetStatusMagicDefenseMagnifyRatio()
		{
			// Magic defense uses the same Defense ratio and bonus as physical defense, matching
			// CalcMagicDamage reading the target's Defense parameter.
			return GetTargetStatusPhysicalDefenseMagnifyRatio();
		}

		/// <summary>
		/// ステータス効果による対象者の魔法防御力用加算値算出
		/// </summary>
		/// <returns>対象者の魔法防御力用加算値</returns>
		private int GetTargetStatusMagicDefenseBonus()
		{
			return GetTargetStatusPhysicalDefenseBonus();
		}

		/// <summary>
		/// ステータス効果による対象者の防御用倍率算出
		/// </summary>
		/// <param name="isMagic">魔法ダメージ計算かどうか</param>
		/// <returns>対象者の防御用倍率</returns>
		private float GetTargetStatusDamageTakenMagnifyRatio(bool isMagic)
		{
			return GetActorStatusDamageTakenMagnifyRatio(GetTargetActor(), isMagic);
		}

		/// <summary>
		/// ステータス効果による自分の素早さ用倍率算出
		/// </summary>
		/// <returns>自分の素早さ用倍率</returns>
		private float GetActorStatusAgilityMagnifyRatio()
		{
			return GetActorStatusParameterMagnifyRatio(GetActor(), Parameter.Speed);
		}

		/// <summary>
		/// ステータス効果による自分の素早さ用加算値算出
		/// </summary>
		/// <returns>自分の素早さ用加算値</returns>
		private int GetActorStatusAgilityBonus()
		{
			return GetActorStatusParameterBonus(GetActor(), Parameter.Speed);
		}

		/// <summary>
		/// 自分の素早さ用ステータス
		/// </summary>
		/// <returns>自分の素早さ</returns>
		private int GetActorTotalAgility()
		{
			return GetActorTotalAgility(GetActor());
		}

		/// <summary>
		/// ステータス効果による対象者の素早さ用倍率算出
		/// </summary>
		/// <returns>対象者の素早さ用倍率</returns>
		private float GetTargetStatusAgilityMagnifyRatio()
		{
			return GetActorStatusParameterMagnifyRatio(GetTargetActor(), Parameter.Speed);
		}

		/// <summary>
		/// ステータス効果による対象者の素早さ用加算値算出
		/// </summary>
		/// <returns>対象者の素早さ用加算値</returns>
		private int GetTargetStatusAgilityBonus()
		{
			return GetActorStatusParameterBonus(GetTargetActor(), Parameter.Speed);
		}

		/// <summary>
		/// 対象者の素早さ用ステータス
		/// </summary>
		/// <returns>対象者の素早さ</returns>
		private int GetTargetTotalAgility()
		{
			return GetActorTotalAgility(GetTargetActor());
		}

		/// <summary>
		/// ステータス効果による行動者の素早さ用倍率算出
		/// </summary>
		/// <returns>行動者の素早さ用倍率</returns>
		private float GetActorStatusAgilityMagnifyRatio(IBattleActor actor)
		{
			return GetActorStatusParameterMagnifyRatio(actor, Parameter.Speed);
		}

		/// <summary>
		/// ステータス効果による行動者の素早さ用加算値算出
		/// </summary>
		/// <returns>行動者の素早さ用加算値</returns>
		private int GetActorStatusAgilityBonus(IBattleActor actor)
		{
			return GetActorStatusParameterBonus(actor, Parameter.Speed);
		}

		/// <summary>
		/// 行動者の素早さ用ステータス
		/// </summary>
		/// <returns>行動者の素早さ</returns>
		private int GetActorTotalAgility(IBattleActor actor)
		{
			// Total agility is whatever the actor's GetTotalParameterValue returns for Speed; the
			// agility ratio and bonus helpers here are not added on top of it.
			return GetActorTotalParameterValue(actor, Parameter.Speed);
		}

		/// <summary>
		/// ステータス効果によるパラメーター用倍率算出
		/// </summary>
		/// <param name="actor">対象</param>
		/// <param name="parameter">パラメーター</param>
		/// <returns>パラメーター用倍率</returns>
		private float GetActorStatusParameterMagnifyRatio(IBattleActor actor, Parameter parameter)
		{
			// Passes the call through to the actor; the result multiplies a stat after its flat
			// bonus has been added.
			return actor.GetStatusParameterMagnifyRatio(parameter);
		}

		/// <summary>
		/// ステータス効果によるパラメーター用加算値算出
		/// </summary>
		/// <param name="actor">対象</param>
		/// <param name="parameter">パラメーター</param>
		/// <returns>パラメーター用加算値</returns>
		private int GetActorStatusParameterBonus(IBattleActor actor, Parameter parameter)
		{
			return actor.GetStatusParameterBonus(parameter);
		}

		/// <summary>
		/// ステータス効果による防御用倍率算出
		/// </summary>
		/// <param name="actor">対象</param>
		/// <param name="isMagic">魔法ダメージ計算かどうか</param>
		/// <returns>防御用倍率</returns>
		private float GetActorStatusDamageTakenMagnifyRatio(IBattleActor actor, bool isMagic)
		{
			return actor.GetStatusDamageTakenMagnifyRatio(isMagic);
		}

		/// <summary>
		/// 指定したパラメーターの合計値取得
		/// </summary>
		/// <param name="actor">対象</param>
		/// <param name="parameter">パラメーター</param>
		/// <returns>パラメーターの合計値</returns>
		private int GetActorTotalParameterValue(IBattleActor actor, Parameter parameter)
		{
			return actor.GetTotalParameterValue(parameter);
		}

		/// <summary>
		/// 自分の属性ステータス
		/// </summary>
		/// <returns>自分の属性</returns>
		private Essence GetActorTotalEssence()
		{
			return GetActorTotalEssence(GetActor());
		}

		/// <summary>
		/// 対象者の属性ステータス
		/// </summary>
		/// <returns>対象者の属性</returns>
		private Essence GetTargetTotalEssence()
		{
			return GetActorTotalEssence(GetTargetActor());
		}

		/// <summary>
		/// 行動者の属性ステータス
		/// </summary>
		/// <returns>行動者の属性</returns>
		private Essence GetActorTotalEssence(IBattleActor actor)
		{
			// Essence status effects override the base essence. Light and Dark together cancel to
			// None, and either one alone sets that essence. A None status sets None only when
			// neither Light nor Dark is present, and with no essence status the base Essence
			// stays.
			Essence totalEssence = actor.GetBattleStatus().Essence;
			bool isStatusNone = actor.GetBattleStatus().HasStatus<Essence>(StatusEffect.Essence, Essence.None);
			bool isStatusLight = actor.GetBattleStatus().HasStatus<Essence>(StatusEffect.Essence, Essence.Light);
			bool isStatusDark = actor.GetBattleStatus().HasStatus<Essence>(StatusEffect.Essence, Essence.Dark);

			if (isStatusLight || isStatusDark)
			{
				if (isStatusLight && isStatusDark)
				{
					totalEssence = Essence.None;
				}
				else
				if (isStatusLight && !isStatusDark)
				{
					totalEssence = Essence.Light;
				}
				else
				if (!isStatusLight && isStatusDark)
				{
					totalEssence = Essence.Dark;
				}
			}
			else
			if (isStatusNone)
			{
				totalEssence = Essence.None;
			}

			return totalEssence;
		}

		/// <summary>
		/// 味方の行動をAIに従って設定する
		/// </summary>
		/// <param name="opponent">対象</param>
		private void SetupAllyActionByAI(IBattleActor opponent = null)
		{
			// Passes true for the ally side; opponent may be left null.
			SetupActionByAI(true, opponent);
		}

		/// <summary>
		/// 敵の行動をAIに従って設定する
		/// </summary>
		/// <param name="opponent">対象</param>
		private void SetupEnemyActionByAI(IBattleActor opponent = null) {
			// Passes false for the enemy side; opponent may be left null.
			SetupActionByAI(false, opponent);
		}
		#endregion
	}
}
