/*
 * Chooses one AI action for the side selected by isAiAlly_, with one Setup method per skill
 * category. Each method returns true only after it has called SetupActionStatus. Each one first
 * counts the actors on that side that can execute a matching skill. It then walks them in party
 * order, tests a category-specific condition (agility, HP, knockouts, essence balance, queued
 * mugs, last used skill or status counts), and commits the first actor and action slot that pass.
 * The side index passed to GetActorByIndex follows isAiAlly_, and the opposing side is always
 * queried with !isAiAlly_. The Single variants wrap one skill group in a list and delegate to the
 * list form.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
    /// <summary>
    /// バトルの状態（シーン）
    /// </summary>
    public partial class BattleScene
    {
        /// <summary>
        /// This always returns an empty string. The skillGroups argument is not read.
        /// </summary>
        private string GetSkillGroupsCommentString(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var sb = new System.Text.StringBuilder { Length = 0 };
            return sb.ToString();
        }
        #region 行動設定


        #region 攻撃
        /// <summary>
        /// 攻撃設定（単体）
        /// </summary>
        private bool SetupAttackSingle(BattleUty.SkillGroup skillGroup, int myAgilityMin = 0, bool isForEffective = false, bool isForTempEnhanced = false, bool isForRobEnhanced = false)
        {
            // A single group is wrapped so the filters behave exactly as in the list form. Passing
            // null to the list form would instead mean all attacks.
            return this.SetupAttack(new List<BattleUty.SkillGroup> { skillGroup }, myAgilityMin, isForEffective, isForTempEnhanced, isForRobEnhanced);
        }

        /// <summary>
        /// 攻撃設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合は攻撃全て</param>
        /// <param name="myAgilityMin">自分素早さ最小値</param>
        /// <param name="isForEffective">効く技</param>
        private bool SetupAttack(List<BattleUty.SkillGroup> skillGroups = null, int myAgilityMin = 0, bool isForEffective = false, bool isForTempEnhanced = false, bool isForRobEnhanced = false)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableAttackNum(this.isAiAlly_, skillGroups);
            // Zero means no actor on the AI side has a usable attack from skillGroups, so the
            // method returns false before any action state is touched.
            if (executableNum <= 0)
            {
                return ret;
            }

            // Side index for GetActorByIndex: 0 when acting for allies and 1 when acting for
            // enemies, so the same code drives either party.
            var index = (this.isAiAlly_) ? 0 : 1;
            // -1 means no actor has been chosen yet; each branch below tests for >= 0 to know
            // whether an actor was committed.
            var myIndexInParty = -1;
            // Overwritten by every lookup's out argument. Only the value from the final selection
            // loop reaches SetupActionStatus.
            var myEnableNumIndex = 0;
            var myActionCandidates = new List<int>();
            // Stays null unless effective mode picks a skill, so plain attacks are set up without
            // a resistance filter.
            List<ResistCond> myResistConds = null;

            // パーティ順で行使可能数だけループ
            for (var i = 0; i < executableNum; i++)
            {
                // パーティ順行使可能インデックス
                var myIndex = this.GetExecutableAttackIndexByOrderInParty(this.isAiAlly_, i, out myEnableNumIndex, skillGroups);

                // キャラ
                var actor = this.GetActorByIndex(index, myIndex);
                // An actor missing at this index is skipped rather than ending the search.
                if (actor == null) { continue; }

                // 素早さ
                if (this.GetActorTotalAgility(actor) < myAgilityMin) { continue; }

                // 他力本願（パーティ攻撃上昇）
                if (isForTempEnhanced && !actor.GetBattleStatus().HasTemporaryStatus(StatusEffect.ParamUp, Parameter.Attack)) { continue; }

                if (isForRobEnhanced)
                {
                    // Rob mode restricts attackers to those with the Rob status.
                    if (!actor.GetBattleStatus().HasStatus(StatusEffect.Rob)) { continue; }
                }

                // Candidates are kept in party order. The selection loops below walk the same
                // order and test membership, so the first actor that survived the filters wins.
                myActionCandidates.Add(myIndex);
            }

            // If every executable actor is filtered out, nothing is set and false is returned.
            if (myActionCandidates.Count <= 0) { return ret; }


            // Effective mode picks the first candidate skill whose element matches at least one
            // living enemy under the element's resist conditions. Those conditions are passed on
            // so targeting uses the same filter.
            if (isForEffective)
            {
                // 効く技
                for (var i = 0; i < executableNum; i++)
                {
                    // パーティ順行使可能インデックス
                    var myIndex = this.GetExecutableAttackIndexByOrderInParty(this.isAiAlly_, i, out List<int> myEnableNumIndexs, skillGroups);

                    // The list form of the lookup is called again for order i because it returns
                    // every usable slot of the actor, whereas the first loop kept only one.
                    if (!myActionCandidates.Contains(myIndex)) { continue; }
                    if (myEnableNumIndexs == null || myEnableNumIndexs.Count <= 0) { continue; }

                    // Slots are tried in the order the lookup returns them, and the first slot
                    // with an effective element decides.
                    foreach (var myEnableNumIndex2 in myEnableNumIndexs)
                    {
                        // 行動情報
                        var myActionInfo = this.GetActorByIndex(index, myIndex).GetActionStatus().ActionInfos[myEnableNumIndex2];

                        // 技データ
                        var myActSkill = BattleUty.GetSkillData(myActionInfo.SkillID);
                        // An element not in this chain yields null conditions, so no resistance
                        // filter applies to it.
                        var myResistConds2 =
                            (myActSkill.Element == SkillElement.None) ? g_noneTargetConds :
                            (myActSkill.Element == SkillElement.Fire) ? g_fireTargetConds :
                            (myActSkill.Element == SkillElement.Ice) ? g_iceTargetConds :
                            (myActSkill.Element == SkillElement.Lightning) ? g_lightningTargetConds :
                            (myActSkill.Element == SkillElement.Poison) ? g_poisonTargetConds :
                            (myActSkill.Element == SkillElement.Mental) ? g_mentalTargetConds :
                            (myActSkill.Element == SkillElement.Curse) ? g_curseTargetConds : (List<ResistCond>)null;

                        // Counts living opponents that pass g_aliveConds and the element's resist
                        // conditions. Any count above 0 commits this actor and slot; 0 moves on to
                        // the next slot.
                        if (this.GetBeableTargetNum(!this.isAiAlly_, g_aliveConds, null, null, myResistConds2) > 0)
                        {
                            myIndexInParty = myIndex;
                            myEnableNumIndex = myEnableNumIndex2;
                            myResistConds = myResistConds2;
                            break;
                        }
                    }
                    // Breaking here stops at the first actor in party order that has an effective
                    // skill. Later actors are not tried once one qualifies.
                    if (myIndexInParty >= 0) { break; }
                }

                // 攻撃候補が無かったら処理終了
                if (myIndexInParty < 0) { return ret; }
            }
            else
            {
                // 通常攻撃
                for (var i = 0; i < executableNum; i++)
                {
                    // パーティ順行使可能インデックス
                    int myIndex = this.GetExecutableAttackIndexByOrderInParty(this.isAiAlly_, i, out myEnableNumIndex, skillGroups);

                    // Calling the single-slot lookup again refreshes myEnableNumIndex for this
                    // actor, replacing the value left by the last pass of the candidate loop.
                    if (!myActionCandidates.Contains(myIndex)) { continue; }

                    myIndexInParty = myIndex;
                    // myIndex is taken as returned, so any value of 0 or more ends the search at
                    // the first candidate.
                    if (myIndexInParty >= 0) { break; }
                }

                // 攻撃候補が無かったら処理終了
                if (myIndexInParty < 0) { return ret; }
            }

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndexInParty, myEnableNumIndex, null, myResistConds);

            ret = true;
            return ret;
        }
        #endregion


        #region 特殊攻撃
        /// <summary>
        /// 特殊攻撃設定（単体）
        /// </summary>
        private bool SetupMagicAttackSingle(BattleUty.SkillGroup skillGroup, int myAgilityMin = 0, bool isForEffective = false, bool isForTempEnhanced = false)
        {
            // Same flow as the attack form but without a Rob flag, so only four filters are passed
            // through.
            return this.SetupMagicAttack(new List<BattleUty.SkillGroup> { skillGroup }, myAgilityMin, isForEffective, isForTempEnhanced);
        }

        /// <summary>
        /// 特殊攻撃設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合は攻撃全て</param>
        /// <param name="myAgilityMin">自分素早さ最小値</param>
        /// <param name="isForEffective">効く技</param>
        private bool SetupMagicAttack(List<BattleUty.SkillGroup> skillGroups = null, int myAgilityMin = 0, bool isForEffective = false, bool isForTempEnhanced = false)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableMagicAttackNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;
            var myIndexInParty = -1;
            var myEnableNumIndex = 0;
            var myActionCandidates = new List<int>();
            List<ResistCond> myResistConds = null;

            // パーティ順で行使可能数だけループ
            for (var i = 0; i < executableNum; i++)
            {
                // パーティ順行使可能インデックス
                int myIndex = this.GetExecutableMagicAttackIndexByOrderInParty(this.isAiAlly_, i, out myEnableNumIndex, skillGroups);

                // キャラ
                var actor = this.GetActorByIndex(index, myIndex);
                if (actor == null) { continue; }

                // 素早さ
                if (this.GetActorTotalAgility(actor) < myAgilityMin) { continue; }

                // 他力本願（パーティ魔法上昇）
                if (isForTempEnhanced && !actor.GetBattleStatus().HasTemporaryStatus(StatusEffect.ParamUp, Parameter.Magic)) { continue; }

                myActionCandidates.Add(myIndex);
            }

            // From here the flow matches SetupAttack, but with the magic-attack lookups, the Magic
            // parameter for the party-up filter and no Rob filter.
            if (myActionCandidates.Count <= 0) { return ret; }


            if (isForEffective)
            {
                // 効く技
                for (var i = 0; i < executableNum; i++)
                {
                    // パーティ順行使可能インデックス
                    var myIndex = this.GetExecutableMagicAttackIndexByOrderInParty(this.isAiAlly_, i, out List<int> myEnableNumIndexs, skillGroups);

                    if (!myActionCandidates.Contains(myIndex)) { continue; }
                    // An actor whose list lookup returns no slots cannot be tested for
                    // effectiveness and is skipped.
                    if (myEnableNumIndexs == null || myEnableNumIndexs.Count <= 0) { continue; }

                    foreach (var myEnableNumIndex2 in myEnableNumIndexs)
                    {
                        // 行動情報
                        var myActionInfo = this.GetActorByIndex(index, myIndex).GetActionStatus().ActionInfos[myEnableNumIndex2];

                        // 技データ
                        var myActSkill = BattleUty.GetSkillData(myActionInfo.SkillID);
                        // Same element-to-conditions chain as in the attack case; an element
                        // outside it leaves no resist filter.
                        var myResistConds2 =
                            (myActSkill.Element == SkillElement.None) ? g_noneTargetConds :
                            (myActSkill.Element == SkillElement.Fire) ? g_fireTargetConds :
                            (myActSkill.Element == SkillElement.Ice) ? g_iceTargetConds :
                            (myActSkill.Element == SkillElement.Lightning) ? g_lightningTargetConds :
                            (myActSkill.Element == SkillElement.Poison) ? g_poisonTargetConds :
                            (myActSkill.Element == SkillElement.Mental) ? g_mentalTargetConds :
                            (myActSkill.Element == SkillElement.Curse) ? g_curseTargetConds : (List<ResistCond>)null;

                        // Any living opponent that the element can affect is enough to commit this
                        // slot.
                        if (this.GetBeableTargetNum(!this.isAiAlly_, g_aliveConds, null, null, myResistConds2) > 0)
                        {
                            myIndexInParty = myIndex;
                            myEnableNumIndex = myEnableNumIndex2;
                            myResistConds = myResistConds2;
                            break;
                        }
                    }
                    // Stops at the first actor in party order that has an effective slot.
                    if (myIndexInParty >= 0) { break; }
                }

                // 攻撃候補が無かったら処理終了
                if (myIndexInParty < 0) { return ret; }
            }
            else
            {
                // 通常攻撃
                for (var i = 0; i < executableNum; i++)
                {
                    // パーティ順行使可能インデックス
                    var myIndex = this.GetExecutableMagicAttackIndexByOrderInParty(this.isAiAlly_, i, out myEnableNumIndex, skillGroups);

                    if (!myActionCandidates.Contains(myIndex)) { continue; }

                    myIndexInParty = myIndex;
                    // Takes the first candidate in party order; the call above has already set
                    // myEnableNumIndex for it.
                    if (myIndexInParty >= 0) { break; }
                }

                // 攻撃候補が無かったら処理終了
                if (myIndexInParty < 0) { return ret; }
            }

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndexInParty, myEnableNumIndex, null, myResistConds);

            ret = true;
            return ret;
        }
        #endregion


        #region 回復
        /// <summary>
        /// 回復設定（単体）
        /// </summary>
        private bool SetupHealSingle(BattleUty.SkillGroup skillGroup, float myHpMin = 0, float hpMax = 100, int candiMin = 1)
        {
            // myHpMin, hpMax and candiMin are passed unchanged; with the defaults 0, 100 and 1,
            // any healer qualifies once a single living member is at or below 100.
            return this.SetupHeal(new List<BattleUty.SkillGroup> { skillGroup }, myHpMin, hpMax, candiMin);
        }

        /// <summary>
        /// 回復設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合は回復全て</param>
        /// <param name="myHpMin">自分ＨＰ最小値</param>
        /// <param name="hpMax">回復対象ＨＰ最大値</param>
        /// <param name="candiMin">回復候補人数最小値</param>
        private bool SetupHeal(List<BattleUty.SkillGroup> skillGroups = null, float myHpMin = 0, float hpMax = 100, int candiMin = 1)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableHealNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            // Side index of the AI party, used both for the healer's own HP and for the members
            // counted below.
            var index = (this.isAiAlly_) ? 0 : 1;

            // パーティ順で行使可能数だけループ
            for (var i = 0; i < executableNum; i++)
            {
                // パーティ順行使可能インデックス
                var myIndex = this.GetExecutableHealIndexByOrderInParty(this.isAiAlly_, i, out var myEnableNumIndex, skillGroups);

                // 自分ＨＰ判定
                if (this.GetHPRatioByIndex(index, myIndex) < myHpMin) { continue; }

                // 回復候補
                var partyNum = (this.isAiAlly_) ? this.avatarNum_ : this.enemyNum_;
                // Counts living AI-side members at or below hpMax. Example: with hpMax 50 and
                // members at 30, 45 and 80, the count is 2, so candiMin 2 passes and candiMin 3
                // does not.
                var candiNum = 0;
                // Walks party slots 0 to partyNum - 1, where partyNum is avatarNum_ for allies and
                // enemyNum_ for enemies.
                for (var j = 0; j < partyNum; j++)
                {
                    // パーティの生死
                    if (!this.IsAlive(this.isAiAlly_, j)) { continue; }
                    // The comparison is inclusive, so a member exactly at hpMax is a candidate.
                    if (this.GetHPRatioByIndex(index, j) <= hpMax) { candiNum++; }
                }

                // With the default candiMin of 1, healing is set as soon as any living member is
                // at or below hpMax. The first actor in party order that passes both checks is
                // used.
                if (candiNum < candiMin) { continue; }

                // 行動設定
                this.SetupActionStatus(this.isAiAlly_, myIndex, myEnableNumIndex);

                ret = true;
                // Only one heal is set per call, for the first healer that passes both checks.
                break;
            }

            return ret;
        }
        #endregion


        #region 蘇生
        /// <summary>
        /// 蘇生設定（単体）
        /// </summary>
        private bool SetupReviveSingle(BattleUty.SkillGroup skillGroup)
        {
            return this.SetupRevive(new List<BattleUty.SkillGroup> { skillGroup });
        }

        /// <summary>
        /// 蘇生設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合は蘇生全て</param>
        private bool SetupRevive(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableReviveNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;
            var myIndexInParty = -1;
            // Slot of the chosen revive action; it is only used once myIndexInParty is 0 or more.
            var myEnableNumIndex = 0;

            // パーティ順で行使可能数だけループ
            for (var i = 0; i < executableNum; i++)
            {
                // パーティ順行使可能インデックス
                var myIndex = this.GetExecutableReviveIndexByOrderInParty(this.isAiAlly_, i, out List<int> myEnableNumIndexs,
                    skillGroups);
                // Actors with no usable revive slot are skipped.
                if (myEnableNumIndexs == null || myEnableNumIndexs.Count <= 0) { continue; }

                foreach (var myEnableNumIndex2 in myEnableNumIndexs)
                {
                    // 行動情報
                    var myActionInfo = this.GetActorByIndex(index, myIndex).GetActionStatus().ActionInfos[myEnableNumIndex2];

                    // 技データ
                    var myActSkill = BattleUty.GetSkillData(myActionInfo.SkillID);

                    // Only the sides the skill can reach are counted. A single-target skill is
                    // capped at 1 per side, so it is judged by whether anyone is down rather than
                    // by how many are.
                    var ally = myActSkill.Target.IsForAlly() ? this.GetKnockoutNum(this.isAiAlly_) : 0;
                    var enemy = myActSkill.Target.IsForEnemy() ? this.GetKnockoutNum(!this.isAiAlly_) : 0;

                    // 単体対象
                    if (!myActSkill.Target.IsForAll())
                    {
                        ally = Mathf.Min(ally, 1);
                        enemy = Mathf.Min(enemy, 1);
                    }

                    // 味方は１人でもいたら、敵と同数以上なら行使
                    if (ally > 0 && ally >= enemy)
                    {
                        // Example: an all-target skill that reaches both sides, with 1 ally and 2
                        // enemies down, gives 1 >= 2, which fails, so the next slot is tried. A
                        // single-target ally skill with 3 allies down gives ally 1 and enemy 0, so
                        // it is used.
                        myIndexInParty = myIndex;
                        myEnableNumIndex = myEnableNumIndex2;
                        break;
                    }
                }
                // Stops at the first actor in party order that has a qualifying revive slot.
                if (myIndexInParty >= 0) { break; }
            }

            // 候補が無かったら処理終了
            if (myIndexInParty < 0) { return ret; }

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndexInParty, myEnableNumIndex);

            ret = true;
            return ret;
        }
        #endregion


        #region エンチャント
        /// <summary>
        /// エンチャント設定（単体）
        /// </summary>
        private bool SetupEnhanceSingle(BattleUty.SkillGroup skillGroup)
        {
            return this.SetupEnhance(new List<BattleUty.SkillGroup> { skillGroup });
        }

        /// <summary>
        /// エンチャント設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合はエンチャント全て</param>
        private bool SetupEnhance(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableEnhanceNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;

            // パーティ順先頭の行使可能インデックス
            var myIndex = this.GetExecutableEnhanceIndexByOrderInParty(this.isAiAlly_, 0, out int myEnableNumIndex, skillGroups);

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndex, myEnableNumIndex);

            // Success needs only a positive executableNum; the actor at order 0 in party order is
            // used with no further test.
            ret = true;
            return ret;
        }
        #endregion


        #region エッセンスエンチャント
        /// <summary>
        /// エッセンスエンチャント設定（単体）
        /// </summary>
        private bool SetupEnhanceEssenceSingle(BattleUty.SkillGroup skillGroup)
        {
            // The essence variant uses the same enhance lookups as SetupEnhance and differs only
            // in its essence comparison.
            return this.SetupEnhanceEssence(new List<BattleUty.SkillGroup> { skillGroup });
        }

        /// <summary>
        /// エッセンスエンチャント設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合はエンチャント全て</param>
        private bool SetupEnhanceEssence(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableEnhanceNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;
            var myIndexInParty = -1;
            var myEnableNumIndex = 0;

            // 敵のエッセンス取得
            var enemyEssences = new List<Essence>();
            // The opposing side's index, the mirror of index.
            var enemyIndex = (this.isAiAlly_) ? 1 : 0;

            // Enemy essences are gathered once, since they are the same for every candidate skill.
            var aliveStateNum = this.GetAliveStateNum(!this.isAiAlly_, g_aliveConds);
            // Walks the opposing side's members that pass g_aliveConds, in party order.
            for (var i = 0; i < aliveStateNum; i++)
            {
                var index_ = this.GetAliveStateIndexByOrderInParty(!this.isAiAlly_, i, g_aliveConds);
                var totalEss = this.GetActorTotalEssence(this.GetActorByIndex(enemyIndex, index_));
                enemyEssences.Add(totalEss);
            }

            // パーティ順で行使可能数だけループ
            for (var i = 0; i < executableNum; i++)
            {
                // パーティ順行使可能インデックス
                var myIndex = this.GetExecutableEnhanceIndexByOrderInParty(this.isAiAlly_, i, out List<int> myEnableNumIndexs, skillGroups);
                if (myEnableNumIndexs == null || myEnableNumIndexs.Count <= 0) { continue; }

                foreach (var myEnableNumIndex2 in myEnableNumIndexs)
                {
                    // 行動情報
                    var actionInfo = this.GetActorByIndex(index, myIndex).GetActionStatus().ActionInfos[myEnableNumIndex2];

                    // 技データ
                    var actSkill = BattleUty.GetSkillData(actionInfo.SkillID);
                    // The essence the enchant would apply, compared with each enemy essence below.
                    var actSkillEss = actSkill.GetEssence();

                    // 味方のエッセンス取得
                    var allyEssences = new List<Essence>();
                    // The ally essences do not depend on the skill, but they are rebuilt for every
                    // candidate skill. The enemy list is built once above.
                    var targetNum = this.GetBeableTargetNum(this.isAiAlly_, g_aliveConds);
                    // Walks the AI side's members that pass g_aliveConds, in party order.
                    for (var j = 0; j < targetNum; j++)
                    {
                        var index_ = this.GetTargetIndexByOrderInParty(this.isAiAlly_, j, g_aliveConds);
                        var totalEss = this.GetActorTotalEssence(this.GetActorByIndex(index, index_));
                        allyEssences.Add(totalEss);
                    }

                    // Example: one ally that is strong against enemy A and neutral to enemy B
                    // gives 1 - 0 = 1. A skill essence strong against both gives 2 - 0 = 2, and 2
                    // > 1 selects this slot. Equal balances do not select it.
                    var myGoodNum = 0;
                    var myBadNum = 0;
                    var enemyGoodNum = 0;
                    var enemyBadNum = 0;

                    // 得意苦手をカウント
                    foreach (var myEss in allyEssences)
                    {
                        foreach (var enemyEess in enemyEssences)
                        {
                            // For every ally and enemy pair, the first check counts the allies'
                            // current advantage. The second counts the advantage the skill's
                            // essence would give against that enemy. Both totals cover the same
                            // number of pairs, so the net balances can be compared directly.
                            if (myEss.IsStrongAgainst(enemyEess)) { myGoodNum++; }
                            else if (myEss.IsWeakAgainst(enemyEess)) { myBadNum++; }
                            if (actSkillEss.IsStrongAgainst(enemyEess)) { enemyGoodNum++; }
                            else if (actSkillEss.IsWeakAgainst(enemyEess)) { enemyBadNum++; }
                        }
                    }

                    // 効果を上回るなら行使
                    if (enemyGoodNum - enemyBadNum > myGoodNum - myBadNum)
                    {
                        myIndexInParty = myIndex;
                        myEnableNumIndex = myEnableNumIndex2;
                        break;
                    }
                }
                // Stops at the first actor in party order whose slot improves the balance.
                if (myIndexInParty >= 0) { break; }
            }

            // 候補が無かったら処理終了
            if (myIndexInParty < 0) { return ret; }

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndexInParty, myEnableNumIndex);

            ret = true;
            return ret;
        }
        #endregion


        #region 盗みエンチャント
        /// <summary>
        /// 盗みエンチャント設定（単体）
        /// </summary>
        private bool SetupEnhanceRobSingle(BattleUty.SkillGroup skillGroup)
        {
            return this.SetupEnhanceRob(new List<BattleUty.SkillGroup> { skillGroup });
        }

        /// <summary>
        /// 盗みエンチャント設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合はエンチャント全て</param>
        private bool SetupEnhanceRob(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableEnhanceNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;
            var myIndexInParty = -1;
            var myEnableNumIndex = 0;
            // AI-side party slot of the member whose mug action was found. It is only set in the
            // same step that selects the enchant slot, so it is valid whenever myIndexInParty is.
            var robTargetIndexInParty = -1;

            // パーティ順で行使可能数だけループ
            for (var i = 0; i < executableNum; i++)
            {
                // パーティ順行使可能インデックス
                var myIndex = this.GetExecutableEnhanceIndexByOrderInParty(this.isAiAlly_, i, out List<int> myEnableNumIndexs, skillGroups);
                // Actors with no usable enhance slot are skipped.
                if (myEnableNumIndexs == null || myEnableNumIndexs.Count <= 0) { continue; }

                foreach (var myEnableNumIndex2 in myEnableNumIndexs)
                {
                    // 行動情報
                    var actionInfo = this.GetActorByIndex(index, myIndex).GetActionStatus().ActionInfos[myEnableNumIndex2];

                    // 技データ
                    var actSkill = BattleUty.GetSkillData(actionInfo.SkillID);

                    // 効果時間
                    var effectTurns = actSkill.GetEffectTurns();

                    // 味方のスチール行動ターン数取得
                    var ableToRob = false;
                    // Recomputed for every candidate slot, because effectTurns depends on the
                    // skill.
                    var targetNum = this.GetBeableTargetNum(this.isAiAlly_, g_aliveConds);
                    for (var j = 0; j < targetNum; j++)
                    {
                        var index_ = this.GetTargetIndexByOrderInParty(this.isAiAlly_, j, g_aliveConds);
                        // Only alive targets are counted; each one whose queued mug action falls
                        // within the enchant's duration is a candidate, and the first found in
                        // party order becomes the fixed target.
                        var actionStatus = this.GetActorByIndex(index, index_).GetActionStatus();

                        // ActionInfos is enumerated as key-value pairs, and only the queued action
                        // in each Value is read.
                        foreach (var k in actionStatus.ActionInfos)
                        {
                            // A mug action qualifies when its remaining wait is at most
                            // effectTurns - 1. For example, a 3-turn enchant accepts RestTurnNum
                            // 0, 1 or 2, so the mug lands while the enchant still holds.
                            if (BattleUty.IsMugSkillID(k.Value.SkillID) && k.Value.RestTurnNum <= effectTurns - 1)
                            {
                                ableToRob = true;
                                robTargetIndexInParty = index_;
                                break;
                            }

                        }

                        // 盗める行動を取りそうなキャラがいたら盗めるよう設定
                        if (ableToRob) { break; }
                    }

                    // 盗めそうならエンチャント
                    if (ableToRob)
                    {
                        myIndexInParty = myIndex;
                        myEnableNumIndex = myEnableNumIndex2;
                        break;
                    }
                }
                if (myIndexInParty >= 0) { break; }
            }

            // 候補が無かったら処理終了
            if (myIndexInParty < 0) { return ret; }

            // 対象
            var target = new BattleCharaIndex(index, robTargetIndexInParty);
            // The candidate list comes from the same side as the fixed target: ally candidates
            // when isAiAlly_ is true and enemy candidates otherwise.
            var targetCandi = (this.isAiAlly_) ?
                this.GetAllyTargetCandidates(g_aliveConds) :
                this.GetEnemyTargetCandidates(g_aliveConds);

            // 対象設定
            this.SetupActionStatusTargetForOneTarget(this.isAiAlly_, myIndexInParty, target, targetCandi);

            // 行動設定（予め対象設定するのでdirectFlag=true）
            this.SetupActionStatus(this.isAiAlly_, myIndexInParty, myEnableNumIndex, null, null, false, true);

            ret = true;
            return ret;
        }
        #endregion


        #region 弱体
        /// <summary>
        /// 弱体設定（単体）
        /// </summary>
        /// <param name="isForEffective">効く技</param>
        private bool SetupEnfeebleSingle(BattleUty.SkillGroup skillGroup, bool isForEffective = false)
        {
            return this.SetupEnfeeble(new List<BattleUty.SkillGroup> { skillGroup }, isForEffective);
        }

        /// <summary>
        /// 弱体設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合は弱体全て</param>
        /// <param name="isForEffective">効く技</param>
        private bool SetupEnfeeble(List<BattleUty.SkillGroup> skillGroups = null, bool isForEffective = false)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableEnfeebleNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;
            var myIndexInParty = -1;
            var myEnableNumIndex = 0;
            List<ResistCond> myResistConds = null;

            // Unlike the attack methods there is no candidate pre-filter; effective mode tests
            // every executable actor directly.
            if (isForEffective)
            {
                // 効く技
                for (var i = 0; i < executableNum; i++)
                {
                    // パーティ順行使可能インデックス
                    var myIndex = this.GetExecutableEnfeebleIndexByOrderInParty(this.isAiAlly_, i, out List<int> myEnableNumIndexs, skillGroups);
                    // Actors with no usable enfeeble slot are skipped.
                    if (myEnableNumIndexs == null || myEnableNumIndexs.Count <= 0) { continue; }

                    foreach (var myEnableNumIndex2 in myEnableNumIndexs)
                    {
                        // 行動情報
                        var myActionInfo = this.GetActorByIndex(index, myIndex).GetActionStatus().ActionInfos[myEnableNumIndex2];

                        // 技データ
                        var myActSkill = BattleUty.GetSkillData(myActionInfo.SkillID);
                        var myResistConds2 =
                            (myActSkill.Element == SkillElement.None) ? g_noneTargetConds :
                            (myActSkill.Element == SkillElement.Fire) ? g_fireTargetConds :
                            (myActSkill.Element == SkillElement.Ice) ? g_iceTargetConds :
                            (myActSkill.Element == SkillElement.Lightning) ? g_lightningTargetConds :
                            (myActSkill.Element == SkillElement.Poison) ? g_poisonTargetConds :
                            (myActSkill.Element == SkillElement.Mental) ? g_mentalTargetConds :
                            (myActSkill.Element == SkillElement.Curse) ? g_curseTargetConds : (List<ResistCond>)null;

                        // Any living opponent that the element can affect commits this slot, and
                        // its resist conditions are kept for targeting.
                        if (this.GetBeableTargetNum(!this.isAiAlly_, g_aliveConds, null, null, myResistConds2) > 0)
                        {
                            myIndexInParty = myIndex;
                            myEnableNumIndex = myEnableNumIndex2;
                            myResistConds = myResistConds2;
                            break;
                        }
                    }
                    // Stops at the first actor in party order that has an effective slot.
                    if (myIndexInParty >= 0) { break; }
                }

                // 候補が無かったら処理終了
                if (myIndexInParty < 0) { return ret; }
            }
            else
            {
                // 通常
                myIndexInParty = this.GetExecutableEnfeebleIndexByOrderInParty(this.isAiAlly_, 0, out myEnableNumIndex,
                    skillGroups);
            }

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndexInParty, myEnableNumIndex, null, myResistConds);

            // In normal mode the actor at order 0 was taken without further checks, and
            // myResistConds is still null.
            ret = true;
            return ret;
        }
        #endregion


        #region エッセンス弱体
        /// <summary>
        /// エッセンス弱体設定（単体）
        /// </summary>
        private bool SetupEnfeebleEssenceSingle(BattleUty.SkillGroup skillGroup)
        {
            return this.SetupEnfeebleEssence(new List<BattleUty.SkillGroup> { skillGroup });
        }

        /// <summary>
        /// エッセンス弱体設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合は弱体全て</param>
        private bool SetupEnfeebleEssence(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableEnfeebleNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;
            var myIndexInParty = -1;
            var myEnableNumIndex = 0;

            // 味方のエッセンス取得
            var allyEssences = new List<Essence>();

            // The AI side's own living essences are gathered once, before the skill loop, because
            // they do not depend on the skill.
            var aliveStateNum = this.GetAliveStateNum(this.isAiAlly_, g_aliveConds);
            for (var i = 0; i < aliveStateNum; i++)
            {
                var index_ = this.GetAliveStateIndexByOrderInParty(this.isAiAlly_, i, g_aliveConds);
                var totalEss = this.GetActorTotalEssence(this.GetActorByIndex(index, index_));
                allyEssences.Add(totalEss);
            }

            // パーティ順で行使可能数だけループ
            for (var i = 0; i < executableNum; i++)
            {
                // パーティ順行使可能インデックス
                var myIndex = this.GetExecutableEnfeebleIndexByOrderInParty(this.isAiAlly_, i, out List<int> myEnableNumIndexs, skillGroups);
                if (myEnableNumIndexs == null || myEnableNumIndexs.Count <= 0) { continue; }

                foreach (var myEnableNumIndex2 in myEnableNumIndexs)
                {
                    // 行動情報
                    var actionInfo = this.GetActorByIndex(index, myIndex).GetActionStatus().ActionInfos[myEnableNumIndex2];

                    // 技データ
                    var actSkill = BattleUty.GetSkillData(actionInfo.SkillID);
                    // The essence the debuff would apply; it is compared against each ally essence
                    // below.
                    var actSkillEss = actSkill.GetEssence();

                    // 相手のエッセンス取得
                    var enemyEssences = new List<Essence>();

                    // 光属性攻撃の場合は光属性のみ
                    List<Essence> targetEsss = null;
                    // targetEsss stays null for skills that are neither light- nor dark-targeted,
                    // so no essence filter applies to the opponents.
                    if (actSkill.Target.IsForLight())
                    {
                        targetEsss = g_lightEssences;
                    }
                    // 闇属性攻撃の場合は闇属性のみ
                    else if (actSkill.Target.IsForDark())
                    {
                        targetEsss = g_darkEssences;
                    }

                    var enemyIndex = (this.isAiAlly_) ? 1 : 0;
                    // Light- or dark-targeted skills count only enemies of that essence. With none
                    // alive the list stays empty, every counter stays 0, the 0 > 0 check fails and
                    // the next skill is tried.
                    var targetNum = this.GetBeableTargetNum(!this.isAiAlly_, g_aliveConds, null, targetEsss);
                    for (var j = 0; j < targetNum; j++)
                    {
                        List<Essence> tmpEsss = targetEsss;
                        // The count and the index lookup receive the same essence filter, so j
                        // stays within the filtered targets.
                        var index_ = this.GetTargetIndexByOrderInParty(!this.isAiAlly_, j, g_aliveConds, null, tmpEsss);
                        var totalEss = this.GetActorTotalEssence(this.GetActorByIndex(enemyIndex, index_));
                        enemyEssences.Add(totalEss);
                    }

                    // Example: one ally and two enemies, with the ally strong against one enemy
                    // and weak to the other, gives 1 - 1 = 0. If the ally is strong against the
                    // skill essence, that counts once per enemy, giving 2 - 0 = 2, and 2 > 0
                    // selects the slot.
                    var myGoodNum = 0;
                    var myBadNum = 0;
                    var enemyGoodNum = 0;
                    var enemyBadNum = 0;

                    // 得意苦手をカウント
                    foreach (var myEss in allyEssences)
                    {
                        foreach (var enemyEess in enemyEssences)
                        {
                            // The first pair counts how the AI side's essences match the current
                            // targets. The second pair counts how the AI side's essences match the
                            // essence the skill applies. The skill is used only when the second
                            // balance beats the first.
                            if (myEss.IsStrongAgainst(enemyEess)) { myGoodNum++; }
                            else if (myEss.IsWeakAgainst(enemyEess)) { myBadNum++; }
                            // This pair compares the skill essence against each ally essence, not
                            // each enemy essence. It runs once per enemy entry, so its count
                            // scales with the enemy count just like the first pair.
                            if (myEss.IsStrongAgainst(actSkillEss)) { enemyGoodNum++; }
                            else if (myEss.IsWeakAgainst(actSkillEss)) { enemyBadNum++; }
                        }
                    }

                    // 効果を上回るなら行使
                    if (enemyGoodNum - enemyBadNum > myGoodNum - myBadNum)
                    {
                        myIndexInParty = myIndex;
                        myEnableNumIndex = myEnableNumIndex2;
                        break;
                    }
                }
                // Stops at the first actor in party order whose slot beats the current balance.
                if (myIndexInParty >= 0) { break; }
            }

            // 候補が無かったら処理終了
            if (myIndexInParty < 0) { return ret; }

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndexInParty, myEnableNumIndex);

            ret = true;
            return ret;
        }
        #endregion


        #region 封印
        /// <summary>
        /// 封印設定（単体）
        /// </summary>
        private bool SetupSealSingle(BattleUty.SkillGroup skillGroup, bool isForHaste = false)
        {
            // isForHaste is passed through; it flips which side must queue the last-used skill
            // more often.
            return this.SetupSeal(new List<BattleUty.SkillGroup> { skillGroup }, isForHaste);
        }

        /// <summary>
        /// 封印設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合は弱体全て</param>
        private bool SetupSeal(List<BattleUty.SkillGroup> skillGroups = null, bool isForHaste = false)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableEnfeebleNum(this.isAiAlly_, skillGroups);
            // Seal skills are counted through the enfeeble lookups; only slots whose skill ID is a
            // seal ID can pass the check below.
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;
            var myIndexInParty = -1;
            var myEnableNumIndex = 0;

            // パーティ順で行使可能数だけループ
            for (var i = 0; i < executableNum; i++)
            {
                // パーティ順行使可能インデックス
                var myIndex = this.GetExecutableEnfeebleIndexByOrderInParty(this.isAiAlly_, i, out List<int> myEnableNumIndexs, skillGroups);
                if (myEnableNumIndexs == null || myEnableNumIndexs.Count <= 0) { continue; }

                foreach (var myEnableNumIndex2 in myEnableNumIndexs)
                {
                    // 行動情報
                    var actionInfo = this.GetActorByIndex(index, myIndex).GetActionStatus().ActionInfos[myEnableNumIndex2];

                    // 封印対象の技ID（最後に使われた技）
                    string skillName = null;
                    // The sealed skill is the last one used. Which tally is read depends on the
                    // seal type: own side, other side, or whole battle. Without a recorded last
                    // skill this action is skipped.
                    if (BattleUty.IsSealSkillID(actionInfo.SkillID))
                    {
                        BattleQuantityData quantityData = null;
                        if (BattleUty.IsSealAllySkillID(actionInfo.SkillID))
                        {
                            // An ally-type seal reads the AI side's own tally: Quantity when
                            // acting for allies and EnemyQuantity otherwise.
                            quantityData = (this.isAiAlly_) ? BattleQuantityData.Quantity : BattleQuantityData.EnemyQuantity;
                        }
                        else if (BattleUty.IsSealEnemySkillID(actionInfo.SkillID))
                        {
                            // An enemy-type seal reads the opposing side's tally, the mirror of
                            // the case above.
                            quantityData = (this.isAiAlly_) ? BattleQuantityData.EnemyQuantity : BattleQuantityData.Quantity;
                        }
                        else if (BattleUty.IsSealWholeSkillID(actionInfo.SkillID))
                        {
                            // A whole-battle seal reads the shared tally whatever side the AI acts
                            // for.
                            quantityData = BattleQuantityData.WholeQuantity;
                        }

                        if (quantityData != null && !string.IsNullOrEmpty(quantityData.LastSkillID))
                        {
                            skillName = quantityData.LastSkillID;
                        }
                    }

                    // A non-seal skill ID, an unmatched seal type or an empty last skill all leave
                    // skillName null, and the slot is skipped.
                    if (string.IsNullOrEmpty(skillName)) { continue; }

                    // 味方の封印対象技の行動数
                    var myOtherActionNum = 0;
                    var targetNum = this.GetBeableTargetNum(this.isAiAlly_, g_aliveConds);
                    for (var j = 0; j < targetNum; j++)
                    {
                        var index_ = this.GetTargetIndexByOrderInParty(this.isAiAlly_, j, g_aliveConds);
                        // This counts how often the skill is queued across the alive members of
                        // the AI side. It is compared below with the same count for the opposing
                        // side.
                        myOtherActionNum += this.GetActorByIndex(index, index_).GetActionStatus()
                            .GetSkillNameActionNum(skillName);
                    }

                    // 相手の封印対象技の行動数
                    var otherActionNum = 0;
                    var enemyIndex = (this.isAiAlly_) ? 1 : 0;
                    // Reuses targetNum for the opposing side's living members.
                    targetNum = this.GetBeableTargetNum(!this.isAiAlly_, g_aliveConds);
                    for (var j = 0; j < targetNum; j++)
                    {
                        var index_ = this.GetTargetIndexByOrderInParty(!this.isAiAlly_, j, g_aliveConds);
                        otherActionNum += this.GetActorByIndex(enemyIndex, index_).GetActionStatus().GetSkillNameActionNum(skillName);
                    }

                    // 疾れ
                    if (isForHaste)
                    {
                        // 味方の行動数＞相手の行動数の場合
                        if (myOtherActionNum > otherActionNum)
                        {
                            // Example: the skill is queued 3 times on the AI side and once on the
                            // other side. Haste mode uses the slot because 3 > 1, while normal
                            // mode needs the reverse. Equal counts select neither.
                            myIndexInParty = myIndex;
                            myEnableNumIndex = myEnableNumIndex2;
                            break;
                        }
                    }
                    else
                    {
                        // 味方の行動数＜相手の行動数の場合
                        if (myOtherActionNum < otherActionNum)
                        {
                            myIndexInParty = myIndex;
                            myEnableNumIndex = myEnableNumIndex2;
                            break;
                        }
                    }
                }
                // Stops at the first actor in party order whose slot meets the mode's comparison.
                if (myIndexInParty >= 0) { break; }
            }

            // 候補が無かったら処理終了
            if (myIndexInParty < 0) { return ret; }

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndexInParty, myEnableNumIndex);

            ret = true;
            return ret;
        }
        #endregion


        #region 闇の波動
        /// <summary>
        /// 闇の波動設定（単体）
        /// </summary>
        /// <param name="skillGroup"></param>
        /// <param name="isForRefresh"></param>
        /// <returns></returns>
        private bool SetupBoostSingle(BattleUty.SkillGroup skillGroup, bool isForRefresh = false)
        {
            // isForRefresh switches between the refresh test and the boost test of the list form.
            return this.SetupBoost(new List<BattleUty.SkillGroup> { skillGroup }, isForRefresh);
        }

        /// <summary>
        /// 闇の波動設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合はエンチャント全て</param>
        private bool SetupBoost(List<BattleUty.SkillGroup> skillGroups = null, bool isForRefresh = false)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableEnhanceNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;

            // パーティ順先頭の行使可能インデックス
            var myIndex = this.GetExecutableEnhanceIndexByOrderInParty(this.isAiAlly_, 0, out int myEnableNumIndex, skillGroups);

            // 味方の良い効果・悪い効果数取得
            var allyGoodStatusCount = 0;
            var allyBadStatusCount= 0;

            // Sums temporary effects over the AI side's living members; the opposing side is
            // summed the same way below.
            var targetNum = this.GetBeableTargetNum(this.isAiAlly_, g_aliveConds);
            for (var i = 0; i < targetNum; i++)
            {
                var index_ = this.GetTargetIndexByOrderInParty(this.isAiAlly_, i, g_aliveConds);

                var battleStatus = this.GetActorByIndex(index, index_).GetBattleStatus();

                // Effects in g_unboostableEffects are excluded, so they count toward neither good
                // nor bad totals.
                var statusList = battleStatus.GetTemporaryStatusList(null, g_unboostableEffects);

                // Every effect that IsGood does not accept counts as bad. For example, a list of 4
                // with 1 good adds 1 good and 3 bad.
                var goodStatusCount = statusList.Where(x => x.Effect.IsGood()).Count();
                allyGoodStatusCount += goodStatusCount;
                allyBadStatusCount += statusList.Count() - goodStatusCount;
            }

            // 敵の良い効果・悪い効果数取得
            var enemyGoodStatusCount = 0;
            var enemyBadStatusCount = 0;
            var enemyIndex = (this.isAiAlly_) ? 1 : 0;

             // Reuses targetNum for the opposing side's living members.
             targetNum = this.GetBeableTargetNum(!this.isAiAlly_, g_aliveConds);
            for (var i = 0; i < targetNum; i++)
            {
                var index_ = this.GetTargetIndexByOrderInParty(!this.isAiAlly_, i, g_aliveConds);

                var battleStatus = this.GetActorByIndex(enemyIndex, index_).GetBattleStatus();

                var statusList = battleStatus.GetTemporaryStatusList(null, g_unboostableEffects);

                var goodStatusCount = statusList.Where(x => x.Effect.IsGood()).Count();
                enemyGoodStatusCount += goodStatusCount;
                enemyBadStatusCount += statusList.Count() - goodStatusCount;
            }

            // 効果時間更新
            if (isForRefresh)
            {
                // Refresh is chosen when effects hurting the AI side (enemy buffs plus ally
                // debuffs) outnumber those helping it. Boost is chosen for the reverse case. With
                // equal totals neither is used, and the method returns false.
                if (allyGoodStatusCount + enemyBadStatusCount < enemyGoodStatusCount + allyBadStatusCount)
                {
                    // 行動設定
                    this.SetupActionStatus(this.isAiAlly_, myIndex, myEnableNumIndex);

                    ret = true;
                }
            }
            // 効果上昇
            else
            {
                // Example: ally good 3 plus enemy bad 1 is 4, against enemy good 2 plus ally bad
                // 1, which is 3, so boost is set. The refresh test 4 < 3 fails for the same
                // numbers.
                if (allyGoodStatusCount + enemyBadStatusCount > enemyGoodStatusCount + allyBadStatusCount)
                {
                    // 行動設定
                    this.SetupActionStatus(this.isAiAlly_, myIndex, myEnableNumIndex);

                    ret = true;
                }
            }

            // Only the actor at order 0 is ever considered; its slot was fetched before the counts
            // were made.
            return ret;
        }
        #endregion


        #region かき集める
        /// <summary>
        /// かき集める設定（単体）
        /// </summary>
        private bool SetupCollectSingle(BattleUty.SkillGroup skillGroup)
        {
            return this.SetupCollect(new List<BattleUty.SkillGroup> { skillGroup });
        }

        /// <summary>
        /// かき集める設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合はかき集める全て</param>
        private bool SetupCollect(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableCollectNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;

            // パーティ順先頭の行使可能インデックス
            var myIndex = this.GetExecutableCollectIndexByOrderInParty(this.isAiAlly_, 0, out var myEnableNumIndex, skillGroups);

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndex, myEnableNumIndex);

            // Success needs only a positive executableNum; the actor at order 0 in party order is
            // used with no further test.
            ret = true;
            return ret;
        }
        #endregion


        #region 斬り捨てる
        /// <summary>
        /// 斬り捨てる設定（単体）
        /// </summary>
        private bool SetupCutOffSingle(BattleUty.SkillGroup skillGroup)
        {
            return this.SetupCutOff(new List<BattleUty.SkillGroup> { skillGroup });
        }

        /// <summary>
        /// 斬り捨てる設定（複数）
        /// </summary>
        /// <param name="skillGroups">技グループリスト。指定がnullの場合は斬り捨てる全て</param>
        private bool SetupCutOff(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var ret = false;

            // 行使可能数
            var executableNum = this.GetExecutableCutOffNum(this.isAiAlly_, skillGroups);
            if (executableNum <= 0)
            {
                return ret;
            }

            var index = (this.isAiAlly_) ? 0 : 1;

            // パーティ順先頭の行使可能インデックス
            var myIndex = this.GetExecutableCutOffIndexByOrderInParty(this.isAiAlly_, 0, out var myEnableNumIndex, skillGroups);

            // 行動設定
            this.SetupActionStatus(this.isAiAlly_, myIndex, myEnableNumIndex);

            // Same unconditional pick of the first actor as in SetupCollect.
            ret = true;
            return ret;
        }
        #endregion


        #region かばう
        /// <summary>
        /// かばう設定（単体）
        /// </summary>
        private bool SetupCoverSingle(BattleUty.SkillGroup skillGroup, List<PlayerJob> myJobs = null, float myHpMin = 0, float otherHpMax = 100, int myAgilityMin = 0)
        {
            // Passes myJobs, myHpMin, otherHpMax and myAgilityMin unchanged to the list form
            // SetupCover.
            return this.SetupCover(new List<BattleUty.SkillGroup> { skillGroup }, myJobs, myHpMin, otherHpMax, myAgilityMin);
        }
        #endregion


        #endregion
    }
}
