/*
 * Picks one battle action for an AI-controlled side by walking a fixed priority list of Setup
 * helpers and stopping at the first one that reports success. The ally flag gives the side, and
 * the count helpers are passed !ally so they query the other side. Two counts taken from that
 * other side, collect targets and executable damage actions, pick one of four lists. Each list
 * orders heal, cover, attack, steal, seal, enhance, enfeeble and revive attempts differently. When
 * an opponent actor is supplied and has an action selected, its chosen skill is read so that
 * matching cover skills can be tried ahead of the general list.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    public partial class BattleScene
    {
        /// <summary>
        /// ブレイク成功率も考慮した戦略ありAIをセットアップするやーつ
        /// </summary>
        /// <param name="ally">対象が味方かどうか</param>
        /// <param name="opponent">過去アクションから読みを発動するなら対戦相手がいる。confirm時のみ使用。</param>
        private void SetupActionByAI_ForArena_Tactics2(bool ally, IBattleActor opponent = null)
        {
            // Assigned before any Setup helper is called, so any helper that reads this field sees
            // the side chosen for this call; nothing here resets it when the method returns.
            isAiAlly_ = ally;

            // Both counts positive selects this first list. If only collect targets exist, the
            // second list runs. If there are no collect targets but at least one executable damage
            // action, the third list runs. If neither exists, the final else runs. For example, 0
            // collect targets and 3 damage actions goes to the third list. The counts are taken
            // again in the else-if conditions rather than kept from here.
            if (GetCollectTargetNum(!ally) > 0 && GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0)
            {
                // Each call ends the method at once when it returns true and falls through to the
                // next candidate when it returns false. The order of these lines is therefore the
                // priority order, and moving a line changes which action wins when several are
                // possible.
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 51f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0f, 51f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0f, 51f, 1)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0f, 51f, 1)) return;
                // Heal_AoE is tried a second time with different numeric arguments, and only after
                // every heal group above has declined.
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 40f, 1)) return;

                // Collection is tried only after all five heal attempts above have declined, so in
                // this list healing takes precedence over collecting.
                if (SetupCollectGroup()) return; // なるべく捕獲取らない感じに

                // 相手が攻撃を持つなら味方全員においこむ
                if (opponent != null && opponent.GetActionStatus().IsActionSelect())
                {
                    // Read only after IsActionSelect has passed. The index goes straight into
                    // ActionInfos to fetch the skill the opponent has picked.
                    int actionIndex = opponent.GetActionStatus().ActionSelectIndex;
                    string skillID = opponent.GetActionStatus().ActionInfos[actionIndex].SkillID;
                    SkillData skillData = BattleUty.GetSkillData(skillID);
                    // The group decides whether the opponent's move counts as damage. The Target
                    // of skillData decides which cover group is tried.
                    BattleUty.SkillGroup skillGroup = BattleUty.GetSkillGroup(skillID);
                    if (g_skillGroupsForDamage.Contains(skillGroup))
                    {
                        // CoverAll is tried only when at least two members of this side are alive
                        // and the opponent's skill targets everyone. The && chain short-circuits,
                        // so SetupCoverSingle is not called unless both checks pass. Its last
                        // argument is one more than the opponent's total agility, for example 41
                        // for a total of 40.
                        if (GetAliveNum(ally) >= 2 &&
                            SkillTargetExtensions.IsForAll(skillData.Target) &&
                            SetupCoverSingle(BattleUty.SkillGroup.CoverAll, g_jobsSuitableForCover, 51.0f, 30.0f, GetActorTotalAgility(opponent)+1)) return;
                    }
                    if (g_skillGroupsForDamage.Contains(skillGroup))
                    {
                        // This mirrors the check above for opponent skills that do not target
                        // everyone. FireCover is tried first, then Cover_OneTurn, with the same
                        // agility-plus-one argument.
                        if (GetAliveNum(ally) >= 2 &&
                            !SkillTargetExtensions.IsForAll(skillData.Target))
                        {
                            if (SetupCoverSingle(BattleUty.SkillGroup.FireCover, g_jobsSuitableForCover, 51.0f, 30.0f, GetActorTotalAgility(opponent) + 1)) return;
                            if (SetupCoverSingle(BattleUty.SkillGroup.Cover_OneTurn, g_jobsSuitableForCover, 51.0f, 30.0f, GetActorTotalAgility(opponent) + 1)) return;
                        }
                    }
                }

                // From here the cover attempts do not look at the opponent's move and omit the
                // agility argument. They also run when opponent is null or has nothing selected.
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Strong, g_jobsSuitableForCover, 51.0f, 30.0f)) return;
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover, g_jobsSuitableForCover, 51.0f, 30.0f)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Regen_AoE, 0f, 75f, 2)) return;
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Uncertain, g_jobsSuitableForCover, 51.0f, 30.0f)) return;
                if (SetupHeal(g_skillGroupsForHealAoE, 0f, 51f, 1)) return;
                // SetupCutOff is called only when the count of opposing actors matching
                // g_cutOffTargetConds is above zero. A zero count skips it without calling it.
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return; // cut off 可能なら狙う
                if (SetupHeal(g_skillGroupsForHealAoE, 0f, 67f, 2)) return;

                // These attack calls pass extra boolean arguments. The plain call of the same
                // group further down runs only if every call in between has declined.
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return; 
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true)) return;
                // MugAll and Mug are each tried twice in a row, with the true flag in a different
                // argument position each time.
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true)) return;
                // Magic attacks here pass true, false as the last two arguments. The calls further
                // down without those arguments only get a turn after these decline.
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_AoE, 0, true, false)) return;
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_SlightlyStrong, 0, true, false)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, true)) return;

                if (SetupSealGroup()) return; // シール攻撃

                // In this list Enfeeble_Strong comes after the seal attempt. In the third list it
                // comes before it, so the two lists differ in which one wins when both are
                // possible.
                if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble_Strong)) return;

                if (SetupEnhanceRob(g_skillGroupsForEnhanceRob)) return; // ぬすむ（攻撃強化特化技）

                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn)) return; // 暗闇状態へ

                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_Strong, 0, true, false)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll)) return;

                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive)) return;
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Mug)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;

                // ↑ 撃破優先
                // ↓ 味方強化優先

                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong)) return;
                // This line and the one above it open the section that favours strengthening this
                // side. They are reached only when every attack and steal attempt above has
                // declined.
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong)) return;
                if (SetupBoostGroup()) return; // かさくする（魔法攻撃強化特化技）
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack, 0, false, false)) return; // 魔法攻撃（防御ダウン状態になる）
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack)) return;

                // カウンター暗闇属性なら魔法を打ってみる。
                {
                    List<Essence> targetBreakEssences = g_darkEssences;
                    // Counts opposing actors that pass g_aliveConds and match g_darkEssences in
                    // the fourth filter slot, with the other filters null. The counter-dark magic
                    // groups are tried only when this count is above zero.
                    int targetNum = GetBeableTargetNum(!ally, g_aliveConds, null, targetBreakEssences, null, null);
                    if (targetNum > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return; // 魔法攻撃（防御ダウン状態になる）
                }

                if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble)) return;
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive)) return;

                // The sacrifice heal groups take 80 as their first numeric argument, where the
                // other heal calls pass 0.
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 67f, 2)) return;
                if (SetupHeal(g_skillGroupsForHeal, 0f, 67f, 1)) return;

                if (SetupAttack(g_skillGroupsForAttackStrong)) return;
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45f, 67f)) return;

                // This uncertain-cover call passes null for the job list, unlike the cover calls
                // above that pass g_jobsSuitableForCover.
                if (SetupCover(g_skillGroupsForCoverUncertain, null, 85f, 51f)) return;

                if (SetupAttack(g_skillGroupsForAttack)) return;

                // Revive comes late in this list, after the main attack groups. In the final else
                // list it comes right after the first two heals.
                if (SetupRevive()) return;

                if (SetupHeal(g_skillGroupsForHeal, 0f, 80f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) return;
                if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) return;
                if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) return;
                if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) return;
            
                if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
                if (SetupBoostGroup()) return; // かさくする（魔法攻撃強化特化技）
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) return;
                // If this last call also declines, the method returns without any action being set
                // up by this code.
                if (SetupEnfeeble(g_skillGroupsForEnfeeble)) return;
            } 
            else if (GetCollectTargetNum(!ally) > 0)
            {
                // In a boss battle, collection is tried before any healing. Otherwise it waits
                // until the three heal attempts just below have declined.
                if (DungeonMng.GetInstance().IsCurrentBattleBossBattle())
                {
                    // ボス戦ならとりま捕獲取りに行く
                    if (SetupCollectGroup()) return;
                }

                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 33f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0f, 33f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0f, 33f, 1)) return;
                if (SetupCollectGroup()) return; // 捕獲

                if (SetupHeal(g_skillGroupsForHeal, 0f, 33f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 33f, 1)) return;
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return; // cut off 可能なら狙う
                if (SetupRevive()) return;
                if (SetupHeal(g_skillGroupsForHealAoE, 0f, 33f, 1)) return;

                // The whole attack block is skipped when no opposing actor is alive. Heals,
                // enhances and the dark-essence check outside it still run.
                if (GetAliveNum(!ally) > 0)
                {
                    // The Mug groups with the fifth flag set come before Attack_SlightlyStrong
                    // here, the reverse of their order in the first list.
                    if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true)) return;
                    if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true)) return;
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return;
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true)) return;
                    if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true)) return;
                    if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true)) return;

                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true)) return;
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

                // カウンター暗闇属性なら魔法を打ってみる。
                {
                    List<Essence> targetBreakEssences = g_darkEssences;
                    // This is the same dark-essence count and counter-dark magic attempt as in the
                    // first list. It sits outside the alive guard above.
                    int targetNum = GetBeableTargetNum(!ally, g_aliveConds, null, targetBreakEssences, null, null);
                    if (targetNum > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return; // 魔法攻撃（防御ダウン状態になる）
                }

                // The heal groups from the top of this branch are retried with 60 as the second
                // numeric argument instead of 33.
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 60f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0f, 60f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0f, 60f, 1)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0f, 60f, 1)) return;

                if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
                if (SetupBoostGroup()) return; // かさくする（魔法攻撃強化特化技）

                // This block has the same alive guard as the attack block. SetupEnhanceEssence and
                // SetupBoostGroup appear both just above and inside it, so they get a second try
                // only when some opposing actor is alive.
                if (GetAliveNum(!ally) > 0)
                {                  
                    if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive)) return;
                    if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
                    if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong)) return;
                    if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong)) return;
                    if (SetupBoostGroup()) return; // かさくする（魔法攻撃強化特化技）
                }

                if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0f, 80f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) return;
                // This branch ends here. It has no attack or magic fallback other than the
                // alive-guarded block and the dark-essence check.
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive)) return;

            }
            else if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0)
            {
                // This third list opens like the first but has no collection attempt, because it
                // is reached only when the opposing side has no collect targets.
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 51f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0f, 51f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0f, 51f, 1)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0f, 51f, 1)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 40f, 1)) return;

                // 相手が攻撃を持つなら味方全員においこむ
                if (opponent != null && opponent.GetActionStatus().IsActionSelect())
                {
                    int actionIndex = opponent.GetActionStatus().ActionSelectIndex;
                    string skillID = opponent.GetActionStatus().ActionInfos[actionIndex].SkillID;
                    SkillData skillData = BattleUty.GetSkillData(skillID);
                    BattleUty.SkillGroup skillGroup = BattleUty.GetSkillGroup(skillID);
                    if (g_skillGroupsForDamage.Contains(skillGroup))
                    {
                        // This is the same opponent check as in the first list, except that
                        // CoverAll gets 61 as its first numeric argument instead of 51.
                        if (GetAliveNum(ally) >= 2 &&
                            SkillTargetExtensions.IsForAll(skillData.Target) &&
                            SetupCoverSingle(BattleUty.SkillGroup.CoverAll, g_jobsSuitableForCover, 61.0f, 30.0f, GetActorTotalAgility(opponent) + 1)) return;
                    }
                    if (g_skillGroupsForDamage.Contains(skillGroup))
                    {
                        if (GetAliveNum(ally) >= 2 &&
                            !SkillTargetExtensions.IsForAll(skillData.Target))
                        {
                            if (SetupCoverSingle(BattleUty.SkillGroup.FireCover, g_jobsSuitableForCover, 51.0f, 30.0f, GetActorTotalAgility(opponent) + 1)) return;
                            if (SetupCoverSingle(BattleUty.SkillGroup.Cover_OneTurn, g_jobsSuitableForCover, 51.0f, 30.0f, GetActorTotalAgility(opponent) + 1)) return;
                        }
                    }
                }

                if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Strong, g_jobsSuitableForCover, 51.0f, 30.0f)) return;
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover, g_jobsSuitableForCover, 51.0f, 30.0f)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Regen_AoE, 0f, 75f, 2)) return;
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Uncertain, g_jobsSuitableForCover, 51.0f, 30.0f)) return;
                if (SetupHeal(g_skillGroupsForHealAoE, 0f, 51f, 1)) return;
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return; // cut off 可能なら狙う
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 67f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0f, 67f, 2)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return; 
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true)) return;

                // Enfeeble_Strong, the seal attempt and the rob-style enhance come right after the
                // Mug attempts here, earlier than in the first list.
                if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble_Strong)) return;
                if (SetupSealGroup()) return; // シール攻撃
                if (SetupEnhanceRob(g_skillGroupsForEnhanceRob)) return; // ぬすむ（攻撃強化特化技）
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true)) return;
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_AoE, 0, true, false)) return;
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_SlightlyStrong, 0, true, false)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, true)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn)) return;

                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_Strong, 0, true, false)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll)) return;
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive)) return;
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Mug)) return;

                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong)) return;


                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack, 0, false, false)) return;

                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong)) return;
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong)) return;
                if (SetupBoostGroup()) return; // かさくする（魔法攻撃強化特化技）
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack, 0, false, false)) return; // 魔法攻撃（防御ダウン状態になる）

                // カウンター暗闇属性なら魔法を打ってみる。
                {
                    List<Essence> targetBreakEssences = g_darkEssences;
                    int targetNum = GetBeableTargetNum(!ally, g_aliveConds, null, targetBreakEssences, null, null);
                    if (targetNum > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return; // 魔法攻撃（防御ダウン状態になる）
                }
                if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack)) return;
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive)) return;

                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 67f, 2)) return;
                if (SetupHeal(g_skillGroupsForHeal, 0f, 67f, 1)) return;

                if (SetupAttack(g_skillGroupsForAttackStrong)) return;
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45f, 67f)) return;

                if (SetupCover(g_skillGroupsForCoverUncertain, null, 85f, 51f)) return;

                if (SetupAttack(g_skillGroupsForAttack)) return;

                if (SetupRevive()) return;

                if (SetupHeal(g_skillGroupsForHeal, 0f, 80f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) return;
                if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) return;
                if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) return;
                if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) return;
            
                if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
                if (SetupBoostGroup()) return; // かさくする（魔法攻撃強化特化技）
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) return;
                if (SetupMagicAttack(g_skillGroupsForMagicAttack)) return;
                if (SetupEnfeeble(g_skillGroupsForEnfeeble)) return;
                // A second pass over heal, cut-off, attack, magic and cover groups follows, with
                // some calls repeated with the same or different numbers. It matters only when
                // every earlier call in this list has declined.
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45.0f, 58.0f)) return;

                if (SetupHeal(g_skillGroupsForHeal, 0f, 51f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 51f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealAoE, 0f, 51f, 1)) return;
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return; // cut off 可能なら狙う
                if (SetupHeal(g_skillGroupsForHealAoE, 0f, 67f, 2)) return;

                // The agility argument is whatever GetExecutableActionAgilityMin returns for the
                // opposing side's damage groups, plus one; for example, a result of 25 passes 26.
                if (SetupAttack(g_skillGroupsForAttackFaintOneTurn, GetExecutableActionAgilityMin(!ally, g_skillGroupsForDamage) + 1)) return;
                if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) return;
                if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) return;
                // カウンター暗闇属性なら魔法を打ってみる。
                {
                    List<Essence> targetBreakEssences = g_darkEssences;
                    int targetNum = GetBeableTargetNum(!ally, g_aliveConds, null, targetBreakEssences, null, null);
                    if (targetNum > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return; // 魔法攻撃（防御ダウン状態になる）
                }
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, true, false)) return;
                if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, true, false)) return;

                if (SetupHeal(g_skillGroupsForHeal, 0f, 67f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 67f, 1)) return;

                if (SetupAttack(g_skillGroupsForAttackStrong)) return;
                // Cover is tried twice near the tail of this list, first with 70 and then with 40
                // as the first argument, both times with 100 as the second.
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 70.0f, 100.0f)) return;

                if (SetupCover(g_skillGroupsForCoverUncertain, null, 85f, 51f)) return;

                if (SetupAttack(g_skillGroupsForAttack)) return;
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 40.0f, 100.0f)) return;

                if (SetupRevive()) return;

                if (SetupHeal(g_skillGroupsForHeal, 0f, 80f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) return;
                if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) return;
                if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) return;
                if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) return;
            
                if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
                if (SetupBoostGroup()) return; // かさくする（魔法攻撃強化特化技）
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) return;
                if (SetupMagicAttack(g_skillGroupsForMagicAttack)) return;
                if (SetupEnfeeble(g_skillGroupsForEnfeeble)) return;
            }  
            else
            {
                // This list runs when the opposing side has neither collect targets nor executable
                // damage actions. No cover is attempted anywhere in it, and revive comes right
                // after the two AoE heals.
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 33f, 2)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0f, 33f, 2)) return;
                // 蘇生と回復
                if (SetupRevive()) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0f, 40f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 40f, 1)) return;
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff()) return; // cut off 可能なら狙う
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0f, 40f, 1)) return;
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0f, 40f, 1)) return;

                // No alive-count guard wraps these attacks here, unlike the matching block in the
                // second list.
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true)) return;
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true)) return;
            
                // Enfeeble with the extra true flag and essence enfeeble come before any magic
                // attack in this list. In the other lists they sit near the end.
                if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) return;
                if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) return;
                // カウンター暗闇属性なら魔法を打ってみる。
                {
                    List<Essence> targetBreakEssences = g_darkEssences;
                    int targetNum = GetBeableTargetNum(!ally, g_aliveConds, null, targetBreakEssences, null, null);
                    if (targetNum > 0 && SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false)) return; // 魔法攻撃（防御ダウン状態になる）
                }
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, true, false)) return;
                if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, true, false)) return;          

                // The heal retries in this list use 65 as the second numeric argument, where the
                // earlier calls used 33 or 40.
                if (SetupHeal(g_skillGroupsForHealAoE, 0f, 65f, 2)) return;
                if (SetupHeal(g_skillGroupsForHeal, 0f, 65.0f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 65f, 1)) return;

                if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) return;
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) return;
                if (SetupBoostGroup()) return; // かさくする（魔法攻撃強化特化技）

                if (SetupAttack(g_skillGroupsForAttackStrong)) return;
                if (SetupAttack(g_skillGroupsForAttack)) return;

                if (SetupHeal(g_skillGroupsForHeal, 0f, 80f, 1)) return;
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) return;
                if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) return;

                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) return;
                if (SetupMagicAttack(g_skillGroupsForMagicAttack)) return;
                // This is the last candidate of the method. If it declines, nothing further is
                // attempted.
                if (SetupEnfeeble(g_skillGroupsForEnfeeble)) return;
            }
        }

        private string GetSkillIDCommentString(int partyIndex, int charaIndex, int skillIndex)
        {
            var stringBuilder = new StringBuilder() { Length = 0 };

            return stringBuilder.ToString();
        }
    }
}
