/*
 * Picks one action for the side named by ally by running a fixed priority list. Each Setup call is
 * tried in turn, and the method returns at the first one that reports success, so order alone
 * decides which action wins. Two counts taken for the !ally side, collect targets and executable
 * damage actions, choose one of four lists: both positive, only collect targets, only damage
 * actions, or neither. The ally flag is stored in isAiAlly_ before anything else, and none of the
 * Setup calls receives it as an argument. When an opponent whose action is already selected is
 * passed in, the first and third lists can answer that pending skill with a cover before moving on
 * to their general order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class BattleScene
	{
		/// <summary>
		/// ally picks the acting side, and every count on the other side uses !ally. opponent is
		/// optional: with null, the response to a selected enemy skill is skipped and only the
		/// fixed lists run. The method returns nothing. If every call in the chosen list returns
		/// false, it ends without any Setup having succeeded.
		/// </summary>
		private void SetupActionByAI_ForArena_Tactics0(bool ally, IBattleActor opponent = null)
		{
			// Assigned before the counts and every Setup call below, none of which takes a side
			// parameter.
			isAiAlly_ = ally;

			// Both counts positive selects this list, and the same two counts drive the else-if
			// chain. For example, collect 2 with damage 0 falls to the second branch, collect 0
			// with damage 3 falls to the third, and both 0 falls to the last. Each else-if calls
			// the count methods again rather than reusing these results.
			if (GetCollectTargetNum(!ally) > 0 && GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0) // 勝てる
			{
				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 51, 2)) return;
				// The heal groups run in a fixed order, all with 0 and 51. The last argument is 2
				// for the two AoE groups and 1 for the single-target ones. Heal_AoE is then
				// retried with 40 and 1, so a group that failed under the first values can still
				// succeed.
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0, 51, 2)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0, 51, 1)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0, 51, 1)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 40, 1)) return;

				// Placed after the opening heals, so a heal that succeeds this turn pre-empts
				// collecting.
				if (SetupCollectGroup()) return; // 味方が回収できる

				// 敵が行動選択しているなら，味方に防御を被せる
				if (opponent != null)
				{
					// Only an already selected action is read. If the opponent has not chosen yet,
					// this whole response is skipped and the fixed cover order below takes over.
					if (opponent.GetActionStatus().IsActionSelect())
					{
						// The pending skill is found by indexing ActionInfos with
						// ActionSelectIndex. Its data and group are then looked up from the skill
						// ID.
						int index = opponent.GetActionStatus().ActionSelectIndex;
						string skill_id = opponent.GetActionStatus().ActionInfos[index].SkillID;
						SkillData skill_data = BattleUty.GetSkillData(skill_id);
						BattleUty.SkillGroup skill_group = BattleUty.GetSkillGroup(skill_id);
						// The two tests differ only in IsForAll, so at most one of the two blocks
						// runs for a given skill. Both also require at least two living members on
						// the acting side.
						if (g_skillGroupsForDamage.Contains(skill_group) && skill_data.Target.IsForAll() && GetAliveNum(ally) >= 2)
						{
							// The last argument is one above the opponent's total agility, so 40
							// gives 41.
							if (SetupCoverSingle(BattleUty.SkillGroup.CoverAll, g_jobsSuitableForCover, 51, 30, GetActorTotalAgility(opponent) + 1)) return;
						}
						if (g_skillGroupsForDamage.Contains(skill_group) && !skill_data.Target.IsForAll() && GetAliveNum(ally) >= 2)
						{
							// A single-target damage skill is answered first with FireCover and
							// then with Cover_OneTurn. Both receive the same agility-plus-one
							// value as the CoverAll call.
							if (SetupCoverSingle(BattleUty.SkillGroup.FireCover, g_jobsSuitableForCover, 51, 30, GetActorTotalAgility(opponent) + 1)) return;
							if (SetupCoverSingle(BattleUty.SkillGroup.Cover_OneTurn, g_jobsSuitableForCover, 51, 30, GetActorTotalAgility(opponent) + 1)) return;
						}
					}
				}

				// Reached with no opponent, or when the pending-skill response did not succeed.
				// Cover is tried as Cover_Strong, then Cover, then Cover_Uncertain, all with
				// g_jobsSuitableForCover and the same 51 and 30.
				if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Strong, g_jobsSuitableForCover, 51, 30)) return; // 味方が防御を被せる

				if (SetupCoverSingle(BattleUty.SkillGroup.Cover, g_jobsSuitableForCover, 51, 30)) return;

				// Regen_AoE sits between the cover tries, with 75 as its third argument instead of
				// the 51 used by the opening heals.
				if (SetupHealSingle(BattleUty.SkillGroup.Regen_AoE, 0, 75, 2)) return;

				if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Uncertain, g_jobsSuitableForCover, 51, 30)) return;

				// 味方が回復する（AoE）
				if (SetupHeal(g_skillGroupsForHealAoE, 0, 51, 1)) return;

				// 敵にカットオフを仕掛ける
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return;

				// 味方が回復する
				if (SetupHeal(g_skillGroupsForHealAoE, 0, 67, 2)) return;

				// 敵を攻撃する
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false)) return;
				// The attack pass starts with groups called with extra flags, as in the
				// Attack_SlightlyStrong call above. Many of the same groups come back later with
				// fewer or default arguments, so an attack that fails in its flagged form can
				// still be chosen further down.
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true, false)) return;
				// Mug and MugAll are tried here with the fifth argument true and the fourth false.
				// The next two lines try them again with the fourth argument true and no fifth.
				if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true, false)) return;
				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_AoE, 0, true, false)) return;
				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_SlightlyStrong, 0, true, false)) return;
				// From here the groups already tried above recur with default arguments.
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn)) return;
				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_Strong, 0, true, false)) return;
				// Seal, enfeeble and enhance-rob attempts sit between the two attack passes, so
				// they are reached only after every flagged attack above has failed.
				if (SetupSealGroup()) return;
				if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble_Strong)) return;
				if (SetupEnhanceRob(g_skillGroupsForEnhanceRob)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.MugAll)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Mug)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;
				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive)) return;
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;

				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong)) return;
				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong)) return;
				if (SetupBoostGroup()) return;
				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack)) return;

				// essences is a local alias of g_darkEssences and serves as the last filter of
				// GetBeableTargetNum. Because of the &&, SetupMagicAttack with the counter-dark
				// groups is called only when that count is above zero.
				List<Essence> essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return;

				// 敵を弱体化し，味方を強化・回復する
				if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble, false)) return;
				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive)) return;
				// Heal-sacrifice groups get 80 as their second argument, while plain heal groups
				// get 0. Every branch keeps this pairing.
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 67, 2)) return;
				if (SetupHeal(g_skillGroupsForHeal, 0, 67, 1)) return;

				// 敵を攻撃し，味方を防御する
				if (SetupAttack(g_skillGroupsForAttackStrong, 0, false)) return;

				// The cover group list is tried with g_jobsSuitableForCover and 45, 67. The
				// uncertain cover groups then follow with null in place of the job list and 85,
				// 51.
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45, 67)) return;
				if (SetupCover(g_skillGroupsForCoverUncertain, null, 85, 51)) return;

				// 殲滅する
				if (SetupAttack(g_skillGroupsForAttack)) return;

				// 味方を蘇生・回復する
				if (SetupRevive()) return;
				// The third argument for g_skillGroupsForHeal rises from 67 above to 80 here, so
				// these calls retry groups that already failed with the earlier values.
				if (SetupHeal(g_skillGroupsForHeal, 0, 80, 1)) return;
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 80, 1)) return;
				if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) return;

				// 敵を弱体化し，味方を強化する
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) return;
				if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) return;
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;

				if (SetupBoostGroup()) return;
				// If this call and the enfeeble call after it both fail, the method ends with no
				// Setup having succeeded.
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) return;

				// 敵を弱体化する
				if (SetupEnfeeble(g_skillGroupsForEnfeeble)) return;
			}
			else if (GetCollectTargetNum(!ally) > 0) // 引き分け
			{
				// Only in this branch, and only in a boss battle, is SetupCollectGroup tried
				// before the heals. It is tried again after them in every battle.
				if (DungeonMng.GetInstance().IsCurrentBattleBossBattle()) // ボス戦なら早めに回収を試みる
				{
					if (SetupCollectGroup()) return;
				}

				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 33, 2)) return;
				// The heals here use 33 where the first branch uses 51. The same groups come back
				// later in this branch with 60.
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0, 33, 2)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0, 33, 1)) return;

				if (SetupCollectGroup()) return; // 味方が回収できる

				// Plain heal groups and sacrifice groups are both tried with 33 before the cut-off
				// and the revive.
				if (SetupHeal(g_skillGroupsForHeal, 0, 33, 1)) return;
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 33, 1)) return;

				// 敵にカットオフを仕掛ける
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return;

				if (SetupRevive()) return;
				if (SetupHeal(g_skillGroupsForHealAoE, 0, 33, 1)) return;

				// The attack block requires at least one living member on the other side. With
				// none alive, the branch goes straight to the counter-dark check, the heals and
				// the enhancements.
				if (GetAliveNum(!ally) > 0) // 敵生存・引き分けだと，以下は優先して実行
				{
					// Unlike the first branch, Mug and MugAll with the fifth argument true come
					// before the flagged Attack_SlightlyStrong.
					if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true)) return;

					if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true, false)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true, false)) return;

					// The magic attacks here pass true and false after the 0, like their flagged
					// forms in the first branch.
					if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_AoE, 0, true, false)) return;
					if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_SlightlyStrong, 0, true, false)) return;

					if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, true)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn)) return;

					if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_Strong, 0, true, false)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.MugAll)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Mug)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong)) return;
					if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;
				}

				// Runs whether or not the attack block was entered. The && keeps SetupMagicAttack
				// from being called when the count is zero.
				List<Essence> essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return;

				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 60, 2)) return;
				// The same single-group heals are retried with 60 after every attack above has
				// failed.
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0, 60, 2)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0, 60, 1)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0, 60, 1)) return;

				// 味方を強化する
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
				if (SetupBoostGroup()) return;

				// Uses the same alive check as the attack block, this time guarding the offensive
				// enhancements, the seal and the enfeeble tries.
				if (GetAliveNum(!ally) > 0)
				{
					// 味方を強化し，敵を封印・弱体化する
					if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive)) return;
					if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
					if (SetupSealGroup()) return;
					if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble_Strong)) return;
					if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong)) return;
					if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong)) return;
					if (SetupBoostGroup()) return;
				}

				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0, 80, 1)) return;
				// Sacrifice heals come back with 80 and 1, with Enhance_Defensive as the final
				// fallback of this branch.
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 80, 1)) return;

				// 味方を強化する
				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive)) return;
			}
			else if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0) // 負ける
			{
				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 51, 2)) return;
				// The heal opening matches the first branch: same groups, same 0 and 51, then
				// Heal_AoE with 40 and 1. No collect step follows, because this branch has no
				// collect targets.
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0, 51, 2)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0, 51, 1)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0, 51, 1)) return;

				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 40, 1)) return;

				// 敵が行動選択しているなら，味方に防御を被せる
				if (opponent != null)
				{
					// The pending-skill response is the same as in the first branch.
					if (opponent.GetActionStatus().IsActionSelect())
					{
						int index = opponent.GetActionStatus().ActionSelectIndex;
						string skill_id = opponent.GetActionStatus().ActionInfos[index].SkillID;
						SkillData skill_data = BattleUty.GetSkillData(skill_id);
						BattleUty.SkillGroup skill_group = BattleUty.GetSkillGroup(skill_id);
						if (g_skillGroupsForDamage.Contains(skill_group) && skill_data.Target.IsForAll() && GetAliveNum(ally) >= 2)
						{
							// CoverAll receives 61 here, where the first branch passes 51.
							// FireCover and Cover_OneTurn keep 51.
							if (SetupCoverSingle(BattleUty.SkillGroup.CoverAll, g_jobsSuitableForCover, 61, 30, GetActorTotalAgility(opponent) + 1)) return;
						}
						if (g_skillGroupsForDamage.Contains(skill_group) && !skill_data.Target.IsForAll() && GetAliveNum(ally) >= 2)
						{
							if (SetupCoverSingle(BattleUty.SkillGroup.FireCover, g_jobsSuitableForCover, 51, 30, GetActorTotalAgility(opponent) + 1)) return;
							if (SetupCoverSingle(BattleUty.SkillGroup.Cover_OneTurn, g_jobsSuitableForCover, 51, 30, GetActorTotalAgility(opponent) + 1)) return;
						}
					}
				}

				// 味方を防御する
				if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Strong, g_jobsSuitableForCover, 51, 30)) return;
				// The cover order after the response is the same as in the first branch:
				// Cover_Strong, Cover, Regen_AoE, then Cover_Uncertain.
				if (SetupCoverSingle(BattleUty.SkillGroup.Cover, g_jobsSuitableForCover, 51, 30)) return;

				if (SetupHealSingle(BattleUty.SkillGroup.Regen_AoE, 0, 75, 2)) return;

				if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Uncertain, g_jobsSuitableForCover, 51, 30)) return;

				// 味方が回復する（AoE）
				if (SetupHeal(g_skillGroupsForHealAoE, 0, 51, 1)) return;

				// 敵にカットオフを仕掛ける
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return;

				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 67, 2)) return;
				// Only the AoE heal groups are retried with 67 and 2 before the attacks.
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0, 67, 2)) return;

				// 敵を攻撃する
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true, false)) return;
				// 負けだが，全滅狙い
				if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true)) return;
				// MugAll is tried with the fifth argument true just above, but Mug in that form is
				// held back until after Enfeeble_Strong.
				if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true, false)) return;
				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_AoE, 0, true, false)) return;
				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_SlightlyStrong, 0, true, false)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn)) return;
				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_Strong, 0, true, false)) return;

				// Seal and enhance-rob are tried once the flagged attack pass has failed
				// completely.
				if (SetupSealGroup()) return;
				if (SetupEnhanceRob(g_skillGroupsForEnhanceRob)) return;

				// 敵を弱体化する
				if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble_Strong)) return;

				// 負けだが，全滅狙い
				if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.MugAll)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Mug)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;

				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack)) return;

				// 味方を強化する
				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive)) return;
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;

				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong)) return;
				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong)) return;
				if (SetupBoostGroup()) return;

				// 敵を攻撃する
				if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack)) return;

				// The counter-dark check follows the same short-circuit rule as in the other
				// branches.
				List<Essence> essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return;

				if (SetupAttackSingle(BattleUty.SkillGroup.Attack)) return;

				// 敵を弱体化し，味方を強化・回復する
				if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble, false)) return;
				if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive)) return;
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 67, 2)) return;
				if (SetupHeal(g_skillGroupsForHeal, 0, 67, 1)) return;

				// 敵を攻撃する
				if (SetupAttack(g_skillGroupsForAttackStrong)) return;

				// The cover list reappears several times in this branch with different numbers: 45
				// and 67 here, then 45 and 58, 70 and 100, and finally 40 and 100.
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45, 67)) return;

				if (SetupCover(g_skillGroupsForCoverUncertain, null, 85, 51)) return;

				// 敵を攻撃する
				if (SetupAttack(g_skillGroupsForAttack)) return;

				// 味方を蘇生・回復する
				if (SetupRevive()) return;
				if (SetupHeal(g_skillGroupsForHeal, 0, 80, 1)) return;
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 80, 1)) return;
				if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) return;

				// 敵を弱体化し，味方を強化する
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) return;
				if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) return;
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;

				if (SetupBoostGroup()) return;

				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) return;
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) return;

				// 敵を弱体化する
				if (SetupEnfeeble(g_skillGroupsForEnfeeble)) return;

				// 味方を防御する
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45, 58)) return;

				// 味方を回復する
				if (SetupHeal(g_skillGroupsForHeal, 0, 51, 1)) return;
				// A second pass of heals, cut-off, attacks and enhancements begins here, repeating
				// groups already tried with other arguments.
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 51, 1)) return;
				if (SetupHeal(g_skillGroupsForHealAoE, 0, 51, 1)) return;

				// 敵にカットオフを仕掛ける
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return;

				// 味方が回復する
				if (SetupHeal(g_skillGroupsForHealAoE, 0, 67, 2)) return;

				// 敵を攻撃する
				int difference_ = GetExecutableActionAgilityMin(!ally, g_skillGroupsForDamage) + 1;
				// difference_ is one above the smallest agility among the other side's executable
				// damage actions, so 25 gives 26. It is passed only to the faint-one-turn attack
				// groups.
				if (SetupAttack(g_skillGroupsForAttackFaintOneTurn, difference_)) return;
				if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) return;
				if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) return;

				// Reassigns the local declared earlier in this branch to the same list before the
				// second counter-dark check.
				essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return;

				// 敵を攻撃する
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, true, false)) return;
				if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, true, false)) return;

				// 味方を回復する（HP2/3以下の味方を回復）
				if (SetupHeal(g_skillGroupsForHeal, 0, 67, 1)) return;
				// Heal and sacrifice groups are retried with 67 between the magic and strong
				// attack passes.
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 67, 1)) return;

				// 敵を攻撃する
				if (SetupAttack(g_skillGroupsForAttackStrong)) return;

				// In this second pass, cover uses 70 and 100 before the final attacks.
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 70, 100)) return;

				if (SetupCover(g_skillGroupsForCoverUncertain, null, 85, 51)) return;

				// 敵を攻撃する
				if (SetupAttack(g_skillGroupsForAttack)) return;

				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 40, 100)) return;

				// 味方を蘇生・回復する
				if (SetupRevive()) return;
				// From here to the end, this branch repeats the tail of the first branch, with the
				// magic attack groups added after the strong ones.
				if (SetupHeal(g_skillGroupsForHeal, 0, 80, 1)) return;
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 80, 1)) return;
				if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) return;

				// 敵を弱体化し，味方を強化する
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) return;
				if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) return;
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;

				if (SetupBoostGroup()) return;

				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) return;
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) return;

				// 敵を弱体化する
				if (SetupEnfeeble(g_skillGroupsForEnfeeble)) return;
			}
			else // 弱すぎ
			{
				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 33, 2)) return;
				// Only the AoE heal groups open this branch, with 33 and 2, ahead of the revive.
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0, 33, 2)) return;

				if (SetupRevive()) return; // 全滅してしまうのを防ぐ

				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0, 40, 1)) return;
				// Single-target strong heals and sacrifice heals use 40 before the cut-off. The
				// AoE groups are retried with 40 and 1 after it.
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 40, 1)) return;

				// 敵にカットオフを仕掛ける
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return;

				// 味方が回復する
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0, 40, 1)) return;
				if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0, 40, 1)) return;

				// 殲滅する
				if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true)) return;
				// The extermination pass tries Mug and MugAll with the fifth argument true first.
				// Their flagged forms follow, here with an explicit false as the fifth argument.
				if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true, false)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true, false)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true, false)) return;
				if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true, false)) return;

				// 敵を弱体化する
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) return;
				// The enfeeble calls come before any magic attack in this branch, unlike the three
				// branches above.
				if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) return;

				List<Essence> essences = g_darkEssences;
				// After the counter-dark check, the strong magic groups and then the plain magic
				// groups are tried with the same true and false flags.
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return;
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, true, false)) return;
				if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, true, false)) return;

				// 味方が回復する
				if (SetupHeal(g_skillGroupsForHealAoE, 0, 65, 2)) return;

				// 味方を回復・強化する
				if (SetupHeal(g_skillGroupsForHeal, 0, 65, 1)) return;
				// Heals at 65 are followed by offensive, essence and boost enhancements before the
				// plain attack lists.
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 65, 1)) return;
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
				if (SetupBoostGroup()) return;

				// 敵を攻撃する
				if (SetupAttack(g_skillGroupsForAttackStrong)) return;
				if (SetupAttack(g_skillGroupsForAttack)) return;

				// 味方が回復する
				if (SetupHeal(g_skillGroupsForHeal, 0, 80, 1)) return;
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80, 80, 1)) return;
				if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) return;

				// 敵を攻撃する
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) return;
				// If this call and the enfeeble call after it both fail, the method returns with
				// no Setup having succeeded.
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) return;

				// 敵を弱体化する
				if (SetupEnfeeble(g_skillGroupsForEnfeeble)) return;
			}
		}
	}
}
