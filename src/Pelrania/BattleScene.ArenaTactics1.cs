/*
 * Picks one battle action for the acting side by trying fixed priority lists of Setup calls in
 * order and stopping at the first call that returns true. The acting side is first stored in
 * isAiAlly_. The opposing side (!ally) is then checked for collect targets and for executable
 * damage actions, and the result selects one of four lists. Each list mixes heals, covers,
 * physical and magic attacks, enhancements, enfeebles and collection, with HP thresholds that
 * differ per list. An opponent that has already selected an action lets two of the lists try
 * covers matched to that action; if every entry in the chosen list fails, the method returns with
 * no Setup call having succeeded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Pelrania
{
    public partial class BattleScene
    {


        // Arena用AI戦術1
        // 単発のみ。回復一度にかける。状態変化減らす。
        private void SetupActionByAI_ForArena_Tactics1(bool ally, IBattleActor opponent = null)
        {
            // This is set before any Setup helper runs. None of those helpers is passed ally, so
            // this field is the only record of the acting side this method leaves for the rest of
            // the class. The count and state queries below take ally or !ally directly instead.
            // Calling any Setup helper before this line would let it see whatever side an earlier
            // call stored.
            isAiAlly_ = ally;

            // The four branches cannot overlap. Both counts positive selects the first list. If
            // that fails but collect targets exist, the damage-action count must be zero. The
            // second list therefore covers collect targets with no threat, the third covers damage
            // actions with nothing to collect, and the else covers neither. Heal thresholds follow
            // this split: 51 opens the two lists facing damage actions, 33 opens the two that do
            // not. For example, an ally at 45 percent qualifies for the first list's opening heal
            // but not for the second list's. Only the first and third lists consult opponent.
            if (GetCollectTargetNum(!ally) > 0 && GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0)
            {
                // 殺されそうなら回復 全体 残りHP割合 51％以下ならHP回復 2人以上
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 51.0f, 2))
                    return;

                // 殺されそうなら回復 全体 強 残りHP割合 51％以下ならHP回復 2人以上
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0.0f, 51.0f, 2))
                    return;

                // 殺されそうなら回復 単体 残りHP割合 51％以下ならHP回復
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0.0f, 51.0f, 1))
                    return;

                // 殺されそうなら回復 単体 残りHP割合 51％以下ならHP回復
                if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0.0f, 51.0f, 1))
                    return;

                // 全体ヒール 残り4割以下
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 40.0f, 1))
                    return;

                // 植わるPゲージ追加
                if (SetupCollectGroup())
                    return;

                // 殺されそうで敵が物理攻撃ならカバー
                if (opponent != null && opponent.GetActionStatus().IsActionSelect())
                {
                    // This is reached only when opponent != null and IsActionSelect() both hold.
                    // The && order means GetActionStatus is never called on a null opponent. The
                    // index read here then selects the chosen entry from ActionInfos on the next
                    // line.
                    int action_index = opponent.GetActionStatus().ActionSelectIndex;
                    // This is the skill ID of the opponent's selected action. Both lookups below
                    // are keyed on it, so the cover choice in this block depends only on which
                    // skill the opponent picked.
                    string skill_id = opponent.GetActionStatus().ActionInfos[action_index].SkillID;
                    // skill_data is used only for Target.IsForAll(), which splits the two cover
                    // cases below. An all-target skill tries CoverAll, and a single-target skill
                    // tries FireCover, then Cover_OneTurn. At most one block can run, because they
                    // test IsForAll() and its negation.
                    SkillData skill_data = BattleUty.GetSkillData(skill_id);
                    // skill_group must be in g_skillGroupsForDamage for either block to run. Both
                    // blocks also need at least two living members on the acting side. A
                    // non-damage skill, or a lone survivor, skips both and falls through to
                    // Cover_Strong. The last cover argument is the opponent's total agility plus
                    // one: a total of 87 is passed as 88.
                    BattleUty.SkillGroup skill_group = BattleUty.GetSkillGroup(skill_id);

                    // 攻撃系で 全体攻撃
                    if (g_skillGroupsForDamage.Contains(skill_group) && skill_data.Target.IsForAll() && GetAliveNum(ally) >= 2)
                    {
                        // 攻撃素早さより 素早さ高い 攻撃バフ持ち カバー
                        if (SetupCoverSingle(BattleUty.SkillGroup.CoverAll, g_jobsSuitableForCover,
                                51.0f, 30.0f, GetActorTotalAgility(opponent) + 1))
                            return;
                    }

                    // 攻撃系で 単体攻撃
                    if (g_skillGroupsForDamage.Contains(skill_group) && !skill_data.Target.IsForAll() && GetAliveNum(ally) >= 2)
                    {
                        // 攻撃素早さより 素早さ高い 攻撃バフ持ち カバー
                        if (SetupCoverSingle(BattleUty.SkillGroup.FireCover, g_jobsSuitableForCover,
                                51.0f, 30.0f, GetActorTotalAgility(opponent) + 1))
                            return;

                        // 攻撃素早さより 素早さ高い 攻撃バフ持ち カバー
                        if (SetupCoverSingle(BattleUty.SkillGroup.Cover_OneTurn, g_jobsSuitableForCover,
                                51.0f, 30.0f, GetActorTotalAgility(opponent) + 1))
                            return;
                    }
                }

                // 強カバー
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Strong, g_jobsSuitableForCover, 51.0f, 30.0f))
                    return;

                // カバー
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover, g_jobsSuitableForCover, 51.0f, 30.0f))
                    return;

                // 殺されそうならヒール回復 全体 残りHP割合 75％以下ならHP回復 2人以上
                if (SetupHealSingle(BattleUty.SkillGroup.Regen_AoE, 0.0f, 75.0f, 2))
                    return;

                // カバー 不安定か否か問わず
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Uncertain, g_jobsSuitableForCover, 51.0f, 30.0f))
                    return;

                // ヒール
                if (SetupHeal(g_skillGroupsForHealAoE, 0.0f, 51.0f, 1))
                    return;

                // 攪乱効果群
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff())
                    return;

                // ヒール
                if (SetupHeal(g_skillGroupsForHealAoE, 0.0f, 67.0f, 2))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false))
                    return;

                // 攻撃 ふらつき
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true, false))
                    return;

                // 物理攻撃でのみ単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true, false))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true, false))
                    return;

                // 攻撃 超強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true, false))
                    return;

                // ピアス魔法攻撃 全体
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_AoE, 0, true, false))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, false, false))
                    return;

                // 攻撃 ふらつき
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, false, false))
                    return;

                // 攻撃 超強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, false, false))
                    return;

                // 攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, false))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true))
                    return;


                // 変化群
                if (SetupSealGroup())
                    return;


                // 弱体化 強
                if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble_Strong))
                    return;

                // 強化奪取
                if (SetupEnhanceRob(g_skillGroupsForEnhanceRob))
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_SlightlyStrong, 0, true, false))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false))
                    return;

                // 攻撃
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, true, false))
                    return;

                // 魔法攻撃 超強
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_Strong, 0, true, false))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true))
                    return;



                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, false))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, false, false))
                    return;

                // 強化群 攻撃寄り
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive))
                    return;

                // 精霊強化群
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence))
                    return;

                // 強化群.防御 強
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong))
                    return;

                // 強化群.攻撃 強
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong))
                    return;

                // 増加群
                if (SetupBoostGroup())
                    return;

                // 魔法攻撃
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack, 0))
                    return;

                {
                    // The braces keep the essences local to this check. GetBeableTargetNum is
                    // given the opposing side, g_aliveConds, null and the dark essences. Only a
                    // positive count lets the && go on to call SetupMagicAttack with the
                    // counter-dark groups. With a zero count that call is skipped entirely, and
                    // control moves on to the Enfeeble entry below.
                    List<Essence> essences = g_darkEssences;
                    // カウンタースキルで魔法攻撃が
                    // 闇属性に反射する可能性がある
                    if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 &&
                            // 魔攻撃
                            SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false))
                        return;
                }

                // 弱体化　弱
                if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble))
                    return;

                // 攻撃
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, false, false))
                    return;

                // 強化群.防御
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive))
                    return;

                // 殺されそうならHP回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 67.0f, 2))
                    return;

                // 殺されそうならヒール
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 67.0f))
                    return;

                // 攻撃 強
                if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, false, false))
                    return;

                // カバー 中
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45.0f, 67.0f))
                    return;

                // カバー 不安定
                if (SetupCover(g_skillGroupsForCoverUncertain, null, 85.0f, 51.0f))
                    return;

                // 攻撃
                if (SetupAttack(g_skillGroupsForAttack, 0, false, false, false))
                    return;

                // 蘇生
                if (SetupRevive())
                    return;

                // ヒール
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 80.0f))
                    return;

                // 回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 80.0f))
                    return;

                // 強化群.防御
                if (SetupEnhance(g_skillGroupsForEnhanceDefensive))
                    return;

                // 弱体化 中
                if (SetupEnfeeble(g_skillGroupsForEnfeeble, true))
                    return;

                // 精霊弱体化群
                if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence))
                    return;

                // 強化群 攻撃寄り
                if (SetupEnhance(g_skillGroupsForEnhanceOffensive))
                    return;

                // 精霊強化群
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence))
                    return;

                // 増加群
                if (SetupBoostGroup())
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong))
                    return;

                // 弱体化
                if (SetupEnfeeble(g_skillGroupsForEnfeeble))
                    return;
            }

            // 回収対象がいる場合
            else if (GetCollectTargetNum(!ally) > 0)
            {
                // ボスバトルの場合は回復後に、植わるPゲージ追加を試みる
                if (DungeonMng.GetInstance().IsCurrentBattleBossBattle() && SetupCollectGroup())
                    return;

                // 死にそうなら回復 全体 残りHP割合 33％以下ならHP回復 2人以上
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 33.0f, 2))
                    return;

                // 死にそうなら回復 全体 強 残りHP割合 33％以下ならHP回復 2人以上
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0.0f, 33.0f, 2))
                    return;

                // 殺されそうなら回復 単体 残りHP割合 33％以下ならHP回復
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0.0f, 33.0f, 1))
                    return;

                // 植わるPゲージ追加
                if (SetupCollectGroup())
                    return;

                // 殺されそうならHP回復 生贄は後
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 33.0f))
                    return;

                // 殺されそうならHP回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 33.0f))
                    return;

                // 攪乱効果群
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff())
                    return;

                // 蘇生
                if (SetupRevive())
                    return;

                // ヒール
                if (SetupHeal(g_skillGroupsForHealAoE, 0.0f, 33.0f))
                    return;

                // 敵がいれば 攻撃 ふらつき 単体 範囲小
                if (GetAliveNum(!ally) > 0)
                {
                    // 物理攻撃で単体の盗み
                    if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true))
                        return;

                    // 物理攻撃で単体の盗み
                    if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true))
                        return;

                    // 攻撃 やや強
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false))
                        return;

                    // 攻撃 ふらつき
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true, false))
                        return;

                    // 物理攻撃で単体の盗み
                    if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true, false))
                        return;

                    // 物理攻撃で単体の盗み
                    if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true, false))
                        return;

                    // 攻撃 超強
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true, false))
                        return;

                    // 魔法攻撃 全体
                    if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_AoE, 0, true, false))
                        return;

                    // 魔法攻撃 やや強
                    if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_SlightlyStrong, 0, true, false))
                        return;

                    // 攻撃 やや強
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, false, false))
                        return;

                    // 攻撃 やや強
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false))
                        return;

                    // 攻撃
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, true, false))
                        return;

                    // 攻撃 ふらつき
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, false, false))
                        return;

                    // 魔法攻撃 超強
                    if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_Strong, 0, true, false))
                        return;

                    // 攻撃で単体の盗み
                    if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, false))
                        return;

                    // 物理攻撃で単体の盗み
                    if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, false))
                        return;

                    // 攻撃 超強
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, false, false))
                        return;

                    // 攻撃 やや強
                    if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, false, false))
                        return;
                }

                {
                    // In the collect-target list, this check sits after the block guarded by
                    // GetAliveNum(!ally) > 0 but outside it. It is therefore still tried when that
                    // whole attack block was skipped because no opposing actor is alive. Its own
                    // GetBeableTargetNum gate decides whether SetupMagicAttack is called. Earlier
                    // in this list, a boss battle tries SetupCollectGroup before any heal, while
                    // other battles reach it only after the three 33 percent heals.
                    List<Essence> essences = g_darkEssences;
                    // カウンタースキルで魔法攻撃が
                    // 闇属性に反射する可能性がある
                    if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 &&
                            // 魔攻撃
                            SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false))
                        return;
                }

                // ヒール 全体
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 60.0f, 2))
                    return;

                // ヒール 全体 強
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0.0f, 60.0f, 2))
                    return;

                // ヒール 単体
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0.0f, 60.0f, 1))
                    return;

                // ヒール 単体
                if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0.0f, 60.0f, 1))
                    return;

                // 強化群 攻撃寄り
                if (SetupEnhance(g_skillGroupsForEnhanceOffensive))
                    return;

                // 精霊強化群
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence))
                    return;

                // 増加群
                if (SetupBoostGroup())
                    return;

                // 敵がいれば
                if (GetAliveNum(!ally) > 0)
                {
                    // 強化群 攻撃寄り
                    if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive))
                        return;

                    // 精霊強化群
                    if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence))
                        return;

                    // 変化群
                    if (SetupSealGroup())
                        return;

                    // 弱体化 強
                    if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble_Strong))
                        return;

                    // 強化奪取
                    if (SetupEnhanceRob(g_skillGroupsForEnhanceRob))
                        return;

                    // 強化群
                    if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong))
                        return;

                    // 強化群 攻撃寄り
                    if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong))
                        return;

                    // 増加群
                    if (SetupBoostGroup())
                        return;
                }

                // 殺されそうならHP回復 生贄は後
                if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0.0f, 80.0f, 1))
                    return;

                // 殺されそうならHP回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 80.0f))
                    return;

                // 強化群.防御
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive))
                    return;
            }

            // 敵にダメージ行動がある場合
            else if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0)
            {
                // 殺されそうなら回復 全体 残りHP割合 51％以下ならHP回復 2人以上
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 51.0f, 2))
                    return;

                // 殺されそうなら回復 全体 強 残りHP割合 51％以下ならHP回復 2人以上
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0.0f, 51.0f, 2))
                    return;

                // 殺されそうなら回復 単体 残りHP割合 51％以下ならHP回復
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0.0f, 51.0f, 1))
                    return;

                // 殺されそうなら回復 単体 残りHP割合 51％以下ならHP回復
                if (SetupHealSingle(BattleUty.SkillGroup.Heal, 0.0f, 51.0f, 1))
                    return;

                // 全体ヒール 残り4割以下
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 40.0f, 1))
                    return;

                // 殺されそうで敵が物理攻撃ならカバー
                if (opponent != null && opponent.GetActionStatus().IsActionSelect())
                {
                    // This is the same selected-action lookup as in the first list, under the same
                    // null and IsActionSelect() guard. Here there is nothing to collect, so this
                    // block follows the five opening heals directly, with no SetupCollectGroup
                    // attempt between them.
                    int action_index = opponent.GetActionStatus().ActionSelectIndex;
                    // The selected skill's ID drives both lookups below, exactly as in the first
                    // list. A change to how the opponent's action is read must be made in both
                    // places.
                    string skill_id = opponent.GetActionStatus().ActionInfos[action_index].SkillID;
                    // IsForAll() again chooses between the two blocks. The all-target CoverAll
                    // call in this list passes 61.0f where the first list passes 51.0f. The
                    // single-target FireCover and Cover_OneTurn calls pass 51.0f in both lists, so
                    // editing one list's values leaves the other unchanged.
                    SkillData skill_data = BattleUty.GetSkillData(skill_id);
                    // A non-damage group or fewer than two living allies skips both blocks.
                    // GetActorTotalAgility(opponent) + 1 is recomputed for each cover call: an
                    // opponent total of 150 gives 151 to each call.
                    BattleUty.SkillGroup skill_group = BattleUty.GetSkillGroup(skill_id);

                    // 攻撃系で 全体攻撃
                    if (g_skillGroupsForDamage.Contains(skill_group) && skill_data.Target.IsForAll() && GetAliveNum(ally) >= 2)
                    {
                        // 攻撃素早さより 素早さ高い 攻撃バフ持ち カバー
                        if (SetupCoverSingle(BattleUty.SkillGroup.CoverAll, g_jobsSuitableForCover,
                                61.0f, 30.0f, GetActorTotalAgility(opponent) + 1))
                            return;
                    }

                    // 攻撃系で 単体攻撃
                    if (g_skillGroupsForDamage.Contains(skill_group) && !skill_data.Target.IsForAll() && GetAliveNum(ally) >= 2)
                    {
                        // 攻撃素早さより 素早さ高い 攻撃バフ持ち カバー
                        if (SetupCoverSingle(BattleUty.SkillGroup.FireCover, g_jobsSuitableForCover,
                                51.0f, 30.0f, GetActorTotalAgility(opponent) + 1))
                            return;

                        // 攻撃素早さより 素早さ高い 攻撃バフ持ち カバー
                        if (SetupCoverSingle(BattleUty.SkillGroup.Cover_OneTurn, g_jobsSuitableForCover,
                                51.0f, 30.0f, GetActorTotalAgility(opponent) + 1))
                            return;
                    }
                }

                // 強カバー
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Strong, g_jobsSuitableForCover, 51.0f, 30.0f))
                    return;

                // カバー
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover, g_jobsSuitableForCover, 51.0f, 30.0f))
                    return;

                // 殺されそうならヒール回復 全体 残りHP割合 75％以下ならHP回復 2人以上
                if (SetupHealSingle(BattleUty.SkillGroup.Regen_AoE, 0.0f, 75.0f, 2))
                    return;

                // カバー 不安定か否か問わず
                if (SetupCoverSingle(BattleUty.SkillGroup.Cover_Uncertain, g_jobsSuitableForCover, 51.0f, 30.0f))
                    return;

                // ヒール
                if (SetupHeal(g_skillGroupsForHealAoE, 0.0f, 51.0f, 1))
                    return;

                // 攪乱効果群
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff())
                    return;

                // ヒール 全体
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 67.0f, 2))
                    return;

                // ヒール 全体 強
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0.0f, 67.0f, 2))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false))
                    return;

                // 攻撃 ふらつき
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true, false))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true, false))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true, false))
                    return;

                // 攻撃 超強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true, false))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, false, false))
                    return;

                // 攻撃 ふらつき
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, false, false))
                    return;

                // 攻撃 超強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, false, false))
                    return;

                // 攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, false))
                    return;

                // ピアス魔法攻撃 全体
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_AoE, 0, true, false))
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_SlightlyStrong, 0, true, false))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false))
                    return;

                // 攻撃
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, true, false))
                    return;

                // 魔法攻撃 超強
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack_Strong, 0, true, false))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, false))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, false, false))
                    return;

                // 魔法攻撃
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack, 0))
                    return;

                // 強化群 攻撃寄り
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive))
                    return;

                // 精霊強化群
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence))
                    return;

                // 変化群
                if (SetupSealGroup())
                    return;

                // 弱体化 強
                if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble_Strong))
                    return;

                // 強化奪取
                if (SetupEnhanceRob(g_skillGroupsForEnhanceRob))
                    return;

                // 強化群
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive_Strong))
                    return;

                // 強化群 攻撃寄り
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Offensive_Strong))
                    return;

                // 増加群
                if (SetupBoostGroup())
                    return;

                // 魔法攻撃
                if (SetupMagicAttackSingle(BattleUty.SkillGroup.MagicAttack, 0))
                    return;

                {
                    // This is the first of two copies of the counter-dark check in the third list.
                    // Each copy has its own braces, so both can declare a local named essences
                    // inside the same branch without a redeclaration error. This copy follows the
                    // MagicAttack single-group entry and comes before the plain Attack and
                    // Enfeeble entries.
                    List<Essence> essences = g_darkEssences;
                    // カウンタースキルで魔法攻撃が
                    // 闇属性に反射する可能性がある
                    if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 &&
                            // 魔攻撃
                            SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false))
                        return;
                }

                // 攻撃
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack, 0, false, false, false))
                    return;

                // 弱体化　弱
                if (SetupEnfeebleSingle(BattleUty.SkillGroup.Enfeeble))
                    return;

                // 強化群.防御
                if (SetupEnhanceSingle(BattleUty.SkillGroup.Enhance_Defensive))
                    return;

                // 殺されそうならHP回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 67.0f, 2))
                    return;

                // 殺されそうならヒール
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 67.0f))
                    return;

                // 攻撃 強
                if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, false, false))
                    return;

                // カバー 中
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45.0f, 67.0f))
                    return;

                // カバー 不安定
                if (SetupCover(g_skillGroupsForCoverUncertain, null, 85.0f, 51.0f))
                    return;

                // 攻撃
                if (SetupAttack(g_skillGroupsForAttack, 0, false, false, false))
                    return;

                // 蘇生
                if (SetupRevive())
                    return;

                // ヒール
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 80.0f))
                    return;

                // 回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 80.0f))
                    return;

                // 強化群.防御
                if (SetupEnhance(g_skillGroupsForEnhanceDefensive))
                    return;

                // 弱体化 中
                if (SetupEnfeeble(g_skillGroupsForEnfeeble, true))
                    return;

                // 精霊弱体化群
                if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence))
                    return;

                // 強化群 攻撃寄り
                if (SetupEnhance(g_skillGroupsForEnhanceOffensive))
                    return;

                // 精霊強化群
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence))
                    return;

                // 増加群
                if (SetupBoostGroup())
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong))
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttack(g_skillGroupsForMagicAttack))
                    return;

                // 弱体化
                if (SetupEnfeeble(g_skillGroupsForEnfeeble))
                    return;

                // カバー 守り優先
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45.0f, 58.0f))
                    return;

                // 回復 殺されない 単体
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 51.0f))
                    return;

                // 回復 殺されない 単体 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 51.0f))
                    return;

                // 回復 殺されない 全体
                if (SetupHeal(g_skillGroupsForHealAoE, 0.0f, 51.0f))
                    return;

                // 攪乱効果群
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff())
                    return;

                // 回復
                if (SetupHeal(g_skillGroupsForHealAoE, 0.0f, 67.0f, 2))
                    return;

                // 攻撃 素早さ1より速い 敵がいなければ使わない
                if (SetupAttack(g_skillGroupsForAttackFaintOneTurn,
                        GetExecutableActionAgilityMin(!ally, g_skillGroupsForDamage) + 1))
                    return;

                // 攻撃 やや強
                if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true, false))
                    return;

                // 攻撃
                if (SetupAttack(g_skillGroupsForAttack, 0, false, true, false))
                    return;

                {
                    // This second copy in the third list is reached only if every entry from the
                    // first copy onward returned false, including the first copy itself.
                    // GetBeableTargetNum is called again here rather than reusing a result. Just
                    // above, the faint attack is given the value of
                    // GetExecutableActionAgilityMin(!ally, g_skillGroupsForDamage) plus one, so a
                    // result of 64 is passed as 65.
                    List<Essence> essences = g_darkEssences;
                    // カウンタースキルで魔法攻撃が
                    // 闇属性に反射する可能性がある
                    if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 &&
                            // 魔攻撃
                            SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false))
                        return;
                }

                // 魔法攻撃 超強
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, true, false))
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, true, false))
                    return;

                // 回復
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 67.0f))
                    return;

                // 回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 67.0f))
                    return;

                // 攻撃 強
                if (SetupAttack(g_skillGroupsForAttackStrong))
                    return;

                // カバー 攻撃優先
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 70.0f, 100.0f))
                    return;

                // カバー 不安定
                if (SetupCover(g_skillGroupsForCoverUncertain, null, 85.0f, 51.0f))
                    return;

                // 攻撃
                if (SetupAttack(g_skillGroupsForAttack))
                    return;

                // カバー カカシでも
                if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 40.0f, 100.0f))
                    return;

                // 蘇生
                if (SetupRevive())
                    return;

                // ヒール
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 80.0f, 1))
                    return;

                // 回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 80.0f, 1))
                    return;

                // 強化群.防御
                if (SetupEnhance(g_skillGroupsForEnhanceDefensive))
                    return;

                // 弱体化 中
                if (SetupEnfeeble(g_skillGroupsForEnfeeble, true))
                    return;

                // 精霊弱体化群
                if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence))
                    return;

                // 強化群 攻撃寄り
                if (SetupEnhance(g_skillGroupsForEnhanceOffensive))
                    return;

                // 精霊強化群
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence))
                    return;

                // 増加群
                if (SetupBoostGroup())
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong))
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttack(g_skillGroupsForMagicAttack))
                    return;

                // 弱体化
                if (SetupEnfeeble(g_skillGroupsForEnfeeble))
                    return;
            }
            else
            {
                // 全体ヒール 残り3割以下
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 33.0f, 2))
                    return;

                // 全体ヒール 残り3割以下
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0.0f, 33.0f, 2))
                    return;

                // 蘇生
                if (SetupRevive())
                    return;

                // 単体ヒール 残り4割以下
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_Strong, 0.0f, 40.0f, 1))
                    return;

                // 回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 40.0f))
                    return;

                // 攪乱効果群
                if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0 && SetupCutOff())
                    return;

                // 全体ヒール 残り4割以下 全体ヒール
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE, 0.0f, 40.0f, 1))
                    return;

                // 全体ヒール 残り4割以下
                if (SetupHealSingle(BattleUty.SkillGroup.Heal_AoE_Strong, 0.0f, 40.0f, 1))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, false, true))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, false, true))
                    return;

                // 攻撃 やや強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_SlightlyStrong, 0, false, true, false))
                    return;

                // 攻撃 ふらつき
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_Faint_OneTurn, 0, false, true, false))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.MugAll, 0, false, true, false))
                    return;

                // 物理攻撃で単体の盗み
                if (SetupAttackSingle(BattleUty.SkillGroup.Mug, 0, false, true, false))
                    return;

                // 攻撃 超強
                if (SetupAttackSingle(BattleUty.SkillGroup.Attack_VeryStrong, 0, false, true, false))
                    return;

                // 弱体化 中
                if (SetupEnfeeble(g_skillGroupsForEnfeeble, true))
                    return;

                // 精霊弱体化群
                if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence))
                    return;

                {
                    // In the list for an opposing side with no collect targets and no damage
                    // actions, this check comes after the Mug, attack and enfeeble entries and
                    // before the plain magic groups. opponent is never consulted in this list. If
                    // this and every later entry down to the final SetupEnfeeble return false, the
                    // method ends without a successful Setup call.
                    List<Essence> essences = g_darkEssences;
                    // カウンタースキルで魔法攻撃が
                    // 闇属性に反射する可能性がある
                    if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0 &&
                            // 魔攻撃
                            SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark, 0, true, false))
                        return;
                }

                // 魔法攻撃 超強
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, true, false))
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, true, false))
                    return;

                // 回復
                if (SetupHeal(g_skillGroupsForHealAoE, 0.0f, 65.0f, 2))
                    return;

                // 回復
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 65.0f, 1))
                    return;

                // 回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 65.0f))
                    return;

                // 強化群 攻撃寄り
                if (SetupEnhance(g_skillGroupsForEnhanceOffensive))
                    return;

                // 精霊強化群
                if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence))
                    return;

                // 増加群
                if (SetupBoostGroup())
                    return;

                // 攻撃 強
                if (SetupAttack(g_skillGroupsForAttackStrong))
                    return;

                // 攻撃
                if (SetupAttack(g_skillGroupsForAttack))
                    return;

                // ヒール
                if (SetupHeal(g_skillGroupsForHeal, 0.0f, 80.0f, 1))
                    return;

                // 回復 生贄
                if (SetupHeal(g_skillGroupsForHealSacrifice, 80.0f, 80.0f, 1))
                    return;

                // 強化群.防御
                if (SetupEnhance(g_skillGroupsForEnhanceDefensive))
                    return;

                // 魔法攻撃 超強
                if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong))
                    return;

                // 魔法攻撃 やや強
                if (SetupMagicAttack(g_skillGroupsForMagicAttack))
                    return;

                // 弱体化
                if (SetupEnfeeble(g_skillGroupsForEnfeeble))
                    return;
            }
        }
    }
}
