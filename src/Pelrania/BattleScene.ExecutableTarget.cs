/*
 * Helpers that let battle logic ask which party members can act with a given kind of skill, which
 * skill they would use, and which members can be chosen as targets. Each party-level method walks
 * either the ally slots (avatarInfoes_, up to avatarNum_) or the enemy slots (enemyInfoes_, up to
 * enemyNum_). It skips members that fail IsAllyDoableAction or IsEnemyDoableAction, then asks a
 * per-actor IsActorExecutable* check. That check scans actor.GetActionStatus().ActionInfos and
 * uses BattleUty to read each skill's type, family, group or cover data. Results are slot numbers
 * within one side, or -1 when nothing matches, plus the action key or keys of the chosen skill. An
 * optional skillGroups list narrows every check and sets which group is preferred.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrania;

namespace Pelrania
{
    /// バトルシーン
    public partial class BattleScene
    {
        /// 実行可能な行動タイプが存在する敵の味方全体での並び順から探す添字を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @param skillType
        /// @param index 
        /// @param _skillIndexes 
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableTypeIndexByOrderInParty(SkillType skillType, int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Finds the index-th enemy (counting from 0) that can act and has an executable action
            // of skillType, and returns its slot number. For example, with four enemies where only
            // slots 1 and 3 qualify, index 0 gives 1, index 1 gives 3, and index 2 gives -1.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (!IsEnemyDoableAction(cntr))
                    continue;
                // Every call rewrites _skillIndexes, and a failing call sets it to null. So when
                // the match returns, the list belongs to the enemy in slot cntr and not to an
                // earlier one.
                if (IsActorExecutableTypeAction(enemyInfoes_[cntr].actor, skillType, out _skillIndexes, skillGroups))
                {
                    // count rises only for qualifying enemies, so index counts matches and not raw
                    // slots.
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            // This is reached when fewer than index+1 enemies qualify. A negative index also ends
            // here, because count starts at 0 and never equals it.
            _skillIndexes = null;
            return -1;
        }

        /// 実行可能な蘇生行動を持つ味方、または敵の味方全体での並び順の数を取得する
        /// @param _ally
        private int GetExecutableReviveNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The flag only picks the side. skillGroups is passed on unchanged, and null means no
            // group filter.
            if (ally)
                return GetAllyExecutableReviveNum(skillGroups);
            else
                return GetEnemyExecutableReviveNum(skillGroups);
        }
        /// 実行可能な蘇生行動を持つ味方の味方全体での並び順の数を取得する
        private int GetAllyExecutableReviveNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Counts allies that can act and have at least one executable Revive-family action.
            // The result equals GetAllyExecutableFamilyNum with SkillFamily.Revive, and the found
            // action key is thrown away.
            int count = 0;
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (!IsAllyDoableAction(cntr))
                    continue;
                // This local exists only to receive the out value, which the count does not need.
                int _skillIndex;
                if (IsActorExecutableReviveAction(avatarInfoes_[cntr].actor, out _skillIndex, skillGroups))
                    count++;
            }
            return count;
        }
        /// 実行可能な蘇生行動を持つ敵の味方全体での並び順の数を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableReviveNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The enemy version of the Revive count. It gives the same result as
            // GetEnemyExecutableFamilyNum with SkillFamily.Revive.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (!IsEnemyDoableAction(cntr))
                    continue;
                int _skillIndex;
                if (IsActorExecutableReviveAction(enemyInfoes_[cntr].actor, out _skillIndex, skillGroups))
                    count++;
            }
            return count;
        }

        /// 実行可能な蘇生行動を持つ味方、または敵の味方全体での並び順から探す添字を取得する
        /// @param _ally
        /// @param _index
        /// @param _skillIndex
        private int GetExecutableReviveIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Single-key overload. On success _skillIndex is the first matching action key of the
            // returned member, as chosen by IsActorExecutableFamilyAction.
            if (ally)
                return GetAllyExecutableReviveIndexByOrderInParty(index, out _skillIndex, skillGroups);
            else
                return GetEnemyExecutableReviveIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }
        /// 実行可能な蘇生行動を持つ味方、または敵の味方全体での並び順から探す添字を取得する
        /// @param _ally
        /// @param _index
        /// @param _skillIndexes
        private int GetExecutableReviveIndexByOrderInParty(bool ally, int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // List overload. On success _skillIndexes holds every matching action key of the
            // returned member. When nothing is found it is null, never an empty list.
            if (ally)
                return GetAllyExecutableReviveIndexByOrderInParty(index, out _skillIndexes, skillGroups);
            else
                return GetEnemyExecutableReviveIndexByOrderInParty(index, out _skillIndexes, skillGroups);
        }
        /// 実行可能な蘇生行動を持つ味方の味方全体での並び順から探す添字を取得する
        private int GetAllyExecutableReviveIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // A Revive search is the generic family search with SkillFamily.Revive fixed.
            return GetAllyExecutableFamilyIndexByOrderInParty(index, BattleUty.SkillFamily.Revive, out _skillIndex, skillGroups);
        }
        /// 実行可能な蘇生行動を持つ味方の味方全体での並び順から探す添字を取得する
        private int GetAllyExecutableReviveIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Same as above, but collects all matching Revive action keys of the chosen ally.
            return GetAllyExecutableFamilyIndexByOrderInParty(index, BattleUty.SkillFamily.Revive, out _skillIndexes, skillGroups);
        }
        /// 実行可能な蘇生行動を持つ敵の味方全体での並び順から探す添字を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableReviveIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The enemy Revive search, delegated to the generic family search.
            return GetEnemyExecutableFamilyIndexByOrderInParty(index, BattleUty.SkillFamily.Revive, out _skillIndex, skillGroups);
        }
        /// 実行可能な蘇生行動を持つ敵の味方全体での並び順から探す添字を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableReviveIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Enemy list form. The returned list is the one built for the enemy in the returned
            // slot.
            return GetEnemyExecutableFamilyIndexByOrderInParty(index, BattleUty.SkillFamily.Revive, out _skillIndexes, skillGroups);
        }

        /// 実行可能な割込み行動を持つ味方、または敵の味方全体での並び順の数を取得する
        /// @param _ally
        private int GetExecutableCutOffNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // A thin dispatcher. The CutOff count is the family count with SkillFamily.CutOff.
            if (ally)
                return GetAllyExecutableCutOffNum(skillGroups);
            else
                return GetEnemyExecutableCutOffNum(skillGroups);
        }
        /// 実行可能な割込み行動を持つ味方の味方全体での並び順の数を取得する
        private int GetAllyExecutableCutOffNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Counts allies that can act and hold an executable CutOff-family action.
            return GetAllyExecutableFamilyNum(BattleUty.SkillFamily.CutOff, skillGroups);
        }
        /// 実行可能な割込み行動を持つ敵の味方全体での並び順の数を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableCutOffNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Counts enemies that can act and hold an executable CutOff-family action.
            return GetEnemyExecutableFamilyNum(BattleUty.SkillFamily.CutOff, skillGroups);
        }

        /// 実行可能な割込み行動を持つ味方、または敵の味方全体での並び順から探す添字を取得する
        /// @param _ally
        /// @param _index
        /// @param _skillIndex
        private int GetExecutableCutOffIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Dispatches by side. Only a single-key form exists for CutOff at party level.
            if (ally)
                return GetAllyExecutableCutOffIndexByOrderInParty(index, out _skillIndex, skillGroups);
            else
                return GetEnemyExecutableCutOffIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }
        /// 実行可能な割込み行動を持つ味方の味方全体での並び順から探す添字を取得する
        private int GetAllyExecutableCutOffIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Returns the index-th qualifying ally slot, with the first CutOff action key found
            // for it.
            return GetAllyExecutableFamilyIndexByOrderInParty(index, BattleUty.SkillFamily.CutOff, out _skillIndex, skillGroups);
        }
        /// 実行可能な割込み行動を持つ敵の味方全体での並び順から探す添字を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableCutOffIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Enemy counterpart of the CutOff search, with the same -1 and 0 results on a miss.
            return GetEnemyExecutableFamilyIndexByOrderInParty(index, BattleUty.SkillFamily.CutOff, out _skillIndex, skillGroups);
        }

        /// 実行可能な所属行動を持つ味方、または敵の味方全体での並び順の数を取得する
        /// @param _ally
        /// @param _skillFamily
        private int GetExecutableFamilyNum(bool ally, BattleUty.SkillFamily skillFamily, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Dispatch by side for a count of members having any executable action in skillFamily.
            if (ally)
                return GetAllyExecutableFamilyNum(skillFamily, skillGroups);
            else
                return GetEnemyExecutableFamilyNum(skillFamily, skillGroups);
        }
        /// 実行可能な所属行動を持つ味方の味方全体での並び順の数を取得する
        private int GetAllyExecutableFamilyNum(BattleUty.SkillFamily skillFamily, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The total gives the valid range for the matching index search. An index from 0 to
            // count-1 returns a slot, and anything else returns -1.
            int count = 0;
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (!IsAllyDoableAction(cntr))
                    continue;
                // The action key is not used here. Only whether one exists matters for the count.
                int _skillIndex;
                if (IsActorExecutableFamilyAction(avatarInfoes_[cntr].actor, skillFamily, out _skillIndex, skillGroups))
                    count++;
            }
            return count;
        }
        /// 実行可能な所属行動を持つ敵の味方全体での並び順の数を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableFamilyNum(BattleUty.SkillFamily skillFamily, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Enemy family count. Only enemies passing IsEnemyDoableAction are considered, and a
            // present but unable enemy adds nothing.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (!IsEnemyDoableAction(cntr))
                    continue;
                int _skillIndex;
                if (IsActorExecutableFamilyAction(enemyInfoes_[cntr].actor, skillFamily, out _skillIndex, skillGroups))
                    count++;
            }
            return count;
        }

        /// 実行可能な所属行動を持つ味方、または敵の味方全体での並び順から探す添字を取得する
        /// @param _ally
        /// @param _index
        /// @param _skillFamily
        /// @param _skillIndex
        private int GetExecutableFamilyIndexByOrderInParty(bool ally, int index, BattleUty.SkillFamily skillFamily, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Dispatch by side for the single-key family search.
            if (ally)
                return GetAllyExecutableFamilyIndexByOrderInParty(index, skillFamily, out _skillIndex, skillGroups);
            else
                return GetEnemyExecutableFamilyIndexByOrderInParty(index, skillFamily, out _skillIndex, skillGroups);
        }
        /// 実行可能な所属行動を持つ味方、または敵の味方全体での並び順から探す添字を取得する
        /// @param _ally
        /// @param _index
        /// @param _skillFamily
        /// @param _skillIndexes
        private int GetExecutableFamilyIndexByOrderInParty(bool ally, int index, BattleUty.SkillFamily skillFamily, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Dispatch by side for the list family search.
            if (ally)
                return GetAllyExecutableFamilyIndexByOrderInParty(index, skillFamily, out _skillIndexes, skillGroups);
            else
                return GetEnemyExecutableFamilyIndexByOrderInParty(index, skillFamily, out _skillIndexes, skillGroups);
        }
        /// 実行可能な所属行動を持つ味方の味方全体での並び順から探す添字を取得する
        private int GetAllyExecutableFamilyIndexByOrderInParty(int index, BattleUty.SkillFamily skillFamily, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Scans ally slots in order. It counts members that can act and have an executable
            // action of skillFamily, and stops at the index-th one.
            int count = 0;
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (!IsAllyDoableAction(cntr))
                    continue;
                // _skillIndex is overwritten by each checked ally. When the method returns cntr,
                // it holds that ally's key.
                if (IsActorExecutableFamilyAction(avatarInfoes_[cntr].actor, skillFamily, out _skillIndex, skillGroups))
                {
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            // On a miss the key is set to 0 only to fill the out parameter. Callers must test the
            // -1 return before using it.
            _skillIndex = 0;
            return -1;
        }
        /// 実行可能な所属行動を持つ味方の味方全体での並び順から探す添字を取得する
        private int GetAllyExecutableFamilyIndexByOrderInParty(int index, BattleUty.SkillFamily skillFamily, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Same walk as the single-key form. The out list collects every matching key of the
            // found ally.
            int count = 0;
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (!IsAllyDoableAction(cntr))
                    continue;
                if (IsActorExecutableFamilyAction(avatarInfoes_[cntr].actor, skillFamily, out _skillIndexes, skillGroups))
                {
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            // This null matches the null that IsActorExecutableFamilyAction gives on failure, so a
            // miss never yields an empty list.
            _skillIndexes = null;
            return -1;
        }
        /// 実行可能な所属行動を持つ敵の味方全体での並び順から探す添字を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableFamilyIndexByOrderInParty(int index, BattleUty.SkillFamily skillFamily, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Enemy family search by order. It counts only enemies that pass IsEnemyDoableAction,
            // so unable enemies do not shift the numbering.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (!IsEnemyDoableAction(cntr))
                    continue;
                if (IsActorExecutableFamilyAction(enemyInfoes_[cntr].actor, skillFamily, out _skillIndex, skillGroups))
                {
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            // A miss gives -1 with key 0, the same as the ally version.
            _skillIndex = 0;
            return -1;
        }
        /// 実行可能な所属行動を持つ敵の味方全体での並び順から探す添字を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableFamilyIndexByOrderInParty(int index, BattleUty.SkillFamily skillFamily, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Enemy list form. It ends with a null list when fewer than index+1 enemies qualify.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (!IsEnemyDoableAction(cntr))
                    continue;
                if (IsActorExecutableFamilyAction(enemyInfoes_[cntr].actor, skillFamily, out _skillIndexes, skillGroups))
                {
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            _skillIndexes = null;
            return -1;
        }

        /// 実行可能な回避行動を持つ味方、または敵の味方全体での並び順の数を取得する
        /// @param _ally
        private int GetExecutableCoverNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Dispatch by side for counting members that have an executable skill with a cover
            // status effect.
            if (ally)
                return GetAllyExecutableCoverNum(skillGroups);
            else
                return GetEnemyExecutableCoverNum(skillGroups);
        }
        /// 実行可能な回避行動を持つ味方の味方全体での並び順の数を取得する
        private int GetAllyExecutableCoverNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Counts allies that can act and for which IsActorExecutableCoverAction finds at least
            // one cover skill.
            int count = 0;
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (!IsAllyDoableAction(cntr))
                    continue;
                int _skillIndex;
                if (IsActorExecutableCoverAction(avatarInfoes_[cntr].actor, out _skillIndex, skillGroups))
                    count++;
            }
            return count;
        }
        /// 実行可能な回避行動を持つ敵の味方全体での並び順の数を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableCoverNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Enemy count of members with an executable cover skill.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (!IsEnemyDoableAction(cntr))
                    continue;
                int _skillIndex;
                if (IsActorExecutableCoverAction(enemyInfoes_[cntr].actor, out _skillIndex, skillGroups))
                    count++;
            }
            return count;
        }

        /// 実行可能な回避行動を持つ味方、または敵の味方全体での並び順から探す添字を取得する
        /// @param _ally
        /// @param _index
        /// @param _skillIndex
        private int GetExecutableCoverIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Members are taken in slot order here, not ranked by success rate.
            // GetExecutableCoverIndexByEffectSuccessRate ranks them.
            if (ally)
                return GetAllyExecutableCoverIndexByOrderInParty(index, out _skillIndex, skillGroups);
            else
                return GetEnemyExecutableCoverIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }
        /// 実行可能な回避行動を持つ味方の味方全体での並び順から探す添字を取得する
        private int GetAllyExecutableCoverIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Returns the index-th qualifying ally. _skillIndex is that ally's
            // highest-success-rate cover skill, as picked by IsActorExecutableCoverAction.
            int count = 0;
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (!IsAllyDoableAction(cntr))
                    continue;
                if (IsActorExecutableCoverAction(avatarInfoes_[cntr].actor, out _skillIndex, skillGroups))
                {
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            // No qualifying ally at that position gives -1 and key 0.
            _skillIndex = 0;
            return -1;
        }
        /// 実行可能な回避行動を持つ敵の味方全体での並び順から探す添字を取得する(IsEnemyDoableActionでのみ使用可能)
        /// @sa IsEnemyDoableAction
        private int GetEnemyExecutableCoverIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Enemy counterpart. It walks enemy slots in order and uses the same best-cover-skill
            // choice per enemy.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (!IsEnemyDoableAction(cntr))
                    continue;
                if (IsActorExecutableCoverAction(enemyInfoes_[cntr].actor, out _skillIndex, skillGroups))
                {
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            // No qualifying enemy at that position gives -1 and key 0.
            _skillIndex = 0;
            return -1;
        }

        /// 実行可能な回避行動を持つ味方、または敵の味方全体での並び順から探す添字を状態異常の発生率によって取得する
        /// @param _ally
        /// @param _index
        /// @param _skillIndex
        private int GetExecutableCoverIndexByEffectSuccessRate(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Each entry packs one member's best cover skill into a single int: success rate in
            // the high bits, slot in bits 8 to 15, action key in bits 0 to 7. One sort then ranks
            // members by rate.
            List<int> skillValues = new List<int>();
            {
                int skillIndex;
                // Side 0 is allies and side 1 is enemies, the same numbering BattleCharaIndex uses
                // below.
                int partyNum = ally ? avatarNum_ : enemyNum_;
                for (int cntr = 0; cntr < partyNum; cntr++)
                {
                    // The actor is fetched before the can-act test, but it is only used once that
                    // test passes.
                    var actor = GetActorByIndex(ally ? 0 : 1, cntr);
                    if(ally)
                    {
                        if (!IsAllyDoableAction(cntr))
                            continue;
                    }
                    else
                    {
                        if(!IsEnemyDoableAction(cntr))
                            continue;
                    }
                    // This returns only the single best cover skill per actor, so each member adds
                    // at most one entry to skillValues.
                    if (IsActorExecutableCoverAction(actor, out skillIndex, skillGroups))
                    {
                        var skillID = actor.GetActionStatus().ActionInfos[skillIndex].SkillID;
                        var skillData = BattleUty.GetSkillData(skillID);
                        int successRate = skillData.GetStatusEffectSuccessRate();
                        // For example, rate 30, slot 2 and key 5 pack to (30 << 16) | (2 << 8) | 5
                        // = 1966597. Slot and key are cut to one byte each, so they decode
                        // unchanged only while they stay within 0 to 255.
                        skillValues.Add((short)successRate << 16 | (byte)cntr << 8 | (byte)skillIndex);
                    }
                }
            }
            // 発生率の降順、同率なら味方全体での並び順の昇順
            skillValues.Sort((int value1, int value2) =>
                {
                    // Takes the rate back out of the upper 16 bits for comparison.
                    int successRate1 = (value1 >> 16) & 0xFFFF;
                    int successRate2 = (value2 >> 16) & 0xFFFF;
                    if (successRate1 != successRate2)
                        return successRate2 - successRate1;
                    // The low 16 bits equal slot * 256 + key. Because each slot appears at most
                    // once, equal rates fall back to slot order: slot 1 key 9 gives 265 and slot 2
                    // key 0 gives 512, so slot 1 comes first.
                    int orderInParty1 = value1 & 0xFFFF;
                    int orderInParty2 = value2 & 0xFFFF;
                    return orderInParty1 - orderInParty2;
                }
            );
            // index is a position in the ranked list. 0 means the member with the highest cover
            // success rate.
            if (index >= 0 && index < skillValues.Count)
            {
                // The low byte is the action key and the next byte is the slot number returned to
                // the caller.
                _skillIndex = skillValues[index] & 0xFF;
                return (skillValues[index] >> 8) & 0xFF;
            }
            // An empty or too-short ranking, or a negative index, gives -1 and key 0.
            _skillIndex = 0;
            return -1;
        }

        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableAttackAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Attack maps straight to SkillType.Attack. Like the wrappers below, it passes the
            // first matching executable key through _skillIndex.
            return IsActorExecutableTypeAction(actor, SkillType.Attack, out _skillIndex, skillGroups);
        }

        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableMagicAttackAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The magic-attack check is a SkillType.Magic type check.
            return IsActorExecutableTypeAction(actor, SkillType.Magic, out _skillIndex, skillGroups);
        }

        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableHealAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The heal check is a SkillType.Heal type check.
            return IsActorExecutableTypeAction(actor, SkillType.Heal, out _skillIndex, skillGroups);
        }

        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableEnhanceAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The enhance check maps to SkillType.Buff.
            return IsActorExecutableTypeAction(actor, SkillType.Buff, out _skillIndex, skillGroups);
        }

        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableEnfeebleAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The enfeeble check maps to SkillType.Status.
            return IsActorExecutableTypeAction(actor, SkillType.Status, out _skillIndex, skillGroups);
        }
        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableCollectAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The collect check maps to SkillType.Collect.
            return IsActorExecutableTypeAction(actor, SkillType.Collect, out _skillIndex, skillGroups);
        }
        /// 該当の行動タイプによる実行可能な行動を持っているかどうか
        /// @param _actor
        /// @param _skillType
        /// @param _skillIndex
        private bool IsActorExecutableTypeAction(IBattleActor actor, SkillType skillType, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // With groups given, the outer loop walks skillGroups in list order. An action in an
            // earlier group wins even when a later group's action has a lower key. An empty
            // non-null list finds nothing, unlike null.
            if (skillGroups != null)
            {
                foreach (BattleUty.SkillGroup skillGroup in skillGroups)
                {
                    foreach (int index in actor.GetActionStatus().ActionInfos.Keys)
                    {
                        // Actions that the action status marks as not executable are skipped
                        // before their skill data is read.
                        if (!actor.GetActionStatus().IsActionExecutable(index))
                            continue;
                        var skillID = actor.GetActionStatus().ActionInfos[index].SkillID;
                        // The type test goes through BattleUty.IsUsableAsSkillTypeSkillID and not
                        // through a direct comparison of stored types.
                        if (!BattleUty.IsUsableAsSkillTypeSkillID(skillID, skillType))
                            continue;
                        if (BattleUty.GetSkillGroup(skillID) != skillGroup)
                            continue;
                        // The first action passing all filters is returned. Later matches, even in
                        // the same group, are ignored.
                        _skillIndex = index;
                        return true;
                    }
                }
            }
            else
            {
                // Without groups, the result is the first executable action of the type in the
                // order ActionInfos.Keys yields them.
                foreach (int index in actor.GetActionStatus().ActionInfos.Keys)
                {
                    if (!actor.GetActionStatus().IsActionExecutable(index))
                        continue;
                    var skillID = actor.GetActionStatus().ActionInfos[index].SkillID;
                    if (!BattleUty.IsUsableAsSkillTypeSkillID(skillID, skillType))
                        continue;
                    _skillIndex = index;
                    return true;
                }
            }
            // No match sets key 0 only to fill the out parameter. The false return is what callers
            // test.
            _skillIndex = 0;
            return false;
        }
        /// 該当の行動タイプによる実行可能な行動を持っているかどうか
        /// @param _actor
        /// @param _skillType
        /// @param _skillIndexes
        private bool IsActorExecutableTypeAction(IBattleActor actor, SkillType skillType, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Collects every matching key instead of stopping at the first, using the same filters
            // as the single-key overload.
            List<int> skillIndexes = new List<int>();
            if (skillGroups != null)
            {
                foreach (BattleUty.SkillGroup skillGroup in skillGroups)
                {
                    foreach (int index in actor.GetActionStatus().ActionInfos.Keys)
                    {
                        if (!actor.GetActionStatus().IsActionExecutable(index))
                            continue;
                        var skillID = actor.GetActionStatus().ActionInfos[index].SkillID;
                        if (!BattleUty.IsUsableAsSkillTypeSkillID(skillID, skillType))
                            continue;
                        if (BattleUty.GetSkillGroup(skillID) != skillGroup)
                            continue;
                        // Order is group first, then key. A group listed twice in skillGroups adds
                        // its keys twice.
                        skillIndexes.Add(index);
                    }
                }
            }
            else
            {
                foreach (int index in actor.GetActionStatus().ActionInfos.Keys)
                {
                    if (!actor.GetActionStatus().IsActionExecutable(index))
                        continue;
                    var skillID = actor.GetActionStatus().ActionInfos[index].SkillID;
                    if (!BattleUty.IsUsableAsSkillTypeSkillID(skillID, skillType))
                        continue;
                    skillIndexes.Add(index);
                }
            }
            // An empty result becomes null with false, so callers never receive an empty list.
            if (skillIndexes.Count > 0)
            {
                _skillIndexes = skillIndexes;
                return true;
            }
            _skillIndexes = null;
            return false;
        }

        /// 実行可能な蘇生行動を持っているかどうか
        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableReviveAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The Revive check is a family check with SkillFamily.Revive.
            return IsActorExecutableFamilyAction(actor, BattleUty.SkillFamily.Revive, out _skillIndex, skillGroups);
        }
        /// 実行可能な蘇生行動を持っているかどうか
        /// @param _actor
        /// @param _skillIndexes
        private bool IsActorExecutableReviveAction(IBattleActor actor, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // List form of the Revive check. It returns null when the actor has no executable
            // Revive action.
            return IsActorExecutableFamilyAction(actor, BattleUty.SkillFamily.Revive, out _skillIndexes, skillGroups);
        }

        /// 実行可能な割込み行動を持っているかどうか
        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableCutOffAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The CutOff check is a family check with SkillFamily.CutOff.
            return IsActorExecutableFamilyAction(actor, BattleUty.SkillFamily.CutOff, out _skillIndex, skillGroups);
        }
        /// 実行可能な割込み行動を持っているかどうか
        /// @param _actor
        /// @param _skillIndexes
        private bool IsActorExecutableCutOffAction(IBattleActor actor, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // List form of the CutOff check.
            return IsActorExecutableFamilyAction(actor, BattleUty.SkillFamily.CutOff, out _skillIndexes, skillGroups);
        }

        /// 実行可能な所属行動を持っているかどうか
        /// @param _actor
        /// @param _skillFamily
        /// @param _skillIndex
        private bool IsActorExecutableFamilyAction(IBattleActor actor, BattleUty.SkillFamily skillFamily, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Same structure as the type check, but membership is exact equality of
            // BattleUty.GetSkillFamily with skillFamily. As there, group order sets priority when
            // groups are given.
            if (skillGroups != null)
            {
                foreach (BattleUty.SkillGroup skillGroup in skillGroups)
                {
                    foreach (int index in actor.GetActionStatus().ActionInfos.Keys)
                    {
                        if (!actor.GetActionStatus().IsActionExecutable(index))
                            continue;
                        var skillID = actor.GetActionStatus().ActionInfos[index].SkillID;
                        // Skills of other families are skipped before the group test, so the group
                        // only narrows family matches.
                        if (BattleUty.GetSkillFamily(skillID) != skillFamily)
                            continue;
                        if (BattleUty.GetSkillGroup(skillID) != skillGroup)
                            continue;
                        // The first executable family match in the earliest listed group is
                        // returned.
                        _skillIndex = index;
                        return true;
                    }
                }
            }
            else
            {
                // Without groups, the first executable family match in key order is returned.
                foreach (int index in actor.GetActionStatus().ActionInfos.Keys)
                {
                    if (!actor.GetActionStatus().IsActionExecutable(index))
                        continue;
                    var skillID = actor.GetActionStatus().ActionInfos[index].SkillID;
                    if (BattleUty.GetSkillFamily(skillID) != skillFamily)
                        continue;
                    _skillIndex = index;
                    return true;
                }
            }
            // No executable action of that family (or group) gives false and key 0.
            _skillIndex = 0;
            return false;
        }
        /// 実行可能な所属行動を持っているかどうか
        /// @param _actor
        /// @param _skillFamily
        /// @param _skillIndexes
        private bool IsActorExecutableFamilyAction(IBattleActor actor, BattleUty.SkillFamily skillFamily, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The list form of the family check. It gathers all matching keys in group-then-key
            // order.
            List<int> skillIndexes = new List<int>();
            if (skillGroups != null)
            {
                foreach (BattleUty.SkillGroup skillGroup in skillGroups)
                {
                    foreach (int index in actor.GetActionStatus().ActionInfos.Keys)
                    {
                        if (!actor.GetActionStatus().IsActionExecutable(index))
                            continue;
                        var skillID = actor.GetActionStatus().ActionInfos[index].SkillID;
                        if (BattleUty.GetSkillFamily(skillID) != skillFamily)
                            continue;
                        if (BattleUty.GetSkillGroup(skillID) != skillGroup)
                            continue;
                        // Duplicate groups in skillGroups add the same key more than once.
                        skillIndexes.Add(index);
                    }
                }
            }
            else
            {
                foreach (int index in actor.GetActionStatus().ActionInfos.Keys)
                {
                    if (!actor.GetActionStatus().IsActionExecutable(index))
                        continue;
                    var skillID = actor.GetActionStatus().ActionInfos[index].SkillID;
                    if (BattleUty.GetSkillFamily(skillID) != skillFamily)
                        continue;
                    skillIndexes.Add(index);
                }
            }
            // Nothing found gives null and false, never an empty list.
            if (skillIndexes.Count > 0)
            {
                _skillIndexes = skillIndexes;
                return true;
            }
            _skillIndexes = null;
            return false;
        }

        /// 実行可能な回避行動を持っているかどうか
        /// @param _actor
        /// @param _skillIndex
        private bool IsActorExecutableCoverAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // max starts at int.MinValue as a marker for "nothing found yet", and index holds the
            // key of the best rate so far.
            int max = int.MinValue;
            int index = 0;
            if (skillGroups != null)
            {
                foreach (BattleUty.SkillGroup skillGroup in skillGroups)
                {
                    foreach (int skillIndex in actor.GetActionStatus().ActionInfos.Keys)
                    {
                        if (!actor.GetActionStatus().IsActionExecutable(skillIndex))
                            continue;
                        var skillID = actor.GetActionStatus().ActionInfos[skillIndex].SkillID;
                        // Only the group is filtered here. Whether a skill counts as cover is
                        // decided by HasCoverStatusEffect on its skill data, not by type or
                        // family.
                        if (BattleUty.GetSkillGroup(skillID) != skillGroup)
                            continue;
                        var skillData = BattleUty.GetSkillData(skillID);
                        if (skillData.HasCoverStatusEffect())
                        {
                            int statusEffectSuccessRate = skillData.GetStatusEffectSuccessRate();
                            // The strict comparison keeps the first of equal rates. Keys with
                            // rates 40, 60 and 60 give the first 60's key.
                            if (statusEffectSuccessRate > max)
                            {
                                max = statusEffectSuccessRate;
                                index = skillIndex;
                            }
                        }
                    }
                }
            }
            else
            {
                // Without groups, every executable action is a candidate and the highest-rate
                // cover skill wins.
                foreach (int skillIndex in actor.GetActionStatus().ActionInfos.Keys)
                {
                    if (!actor.GetActionStatus().IsActionExecutable(skillIndex))
                        continue;
                    var skillID = actor.GetActionStatus().ActionInfos[skillIndex].SkillID;
                    var skillData = BattleUty.GetSkillData(skillID);
                    if (skillData.HasCoverStatusEffect())
                    {
                        int statusEffectSuccessRate = skillData.GetStatusEffectSuccessRate();
                        if (statusEffectSuccessRate > max)
                        {
                            max = statusEffectSuccessRate;
                            index = skillIndex;
                        }
                    }
                }
            }
            // max still at its start value means no executable cover skill was seen.
            if (max > int.MinValue)
            {
                _skillIndex = index;
                return true;
            }
            _skillIndex = 0;
            return false;
        }

        /// 味方、または敵の対象になることができる者の数を取得する
        /// @param _ally
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private int GetBeableTargetNum(bool ally,
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Dispatch by side. Every filter list is passed through unchanged to the per-member
            // target test.
            if (ally)
                return GetAllyBeableTargetNum(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            else
                return GetEnemyBeableTargetNum(aliveStateConds, orbStateConds, essences, resistConds, excludes);
        }

        /// 味方の対象になることができる者の数を取得する
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private int GetAllyBeableTargetNum(
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Counts ally slots that IsAllyBeableTarget accepts under the given filters and
            // excludes. It does not check IsAllyDoableAction, because being a target is separate
            // from being able to act.
            int count = 0;
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (IsAllyBeableTarget(cntr, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                    count++;
            }
            return count;
        }

        /// 敵の対象になることができる者の数を取得する
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private int GetEnemyBeableTargetNum(
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Counts enemy slots that IsEnemyBeableTarget accepts under the same filter lists.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (IsEnemyBeableTarget(cntr, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                    count++;
            }
            return count;
        }

        /// 味方、または敵の対象になることができる者達を取得する
        /// @param _ally
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private List<BattleCharaIndex> GetTargetCandidates(bool ally,
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Dispatch by side. The list items carry side 0 for allies and 1 for enemies.
            if (ally)
                return GetAllyTargetCandidates(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            else
                return GetEnemyTargetCandidates(aliveStateConds, orbStateConds, essences, resistConds, excludes);
        }

        /// 味方の対象になることができる者達を取得する
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private List<BattleCharaIndex> GetAllyTargetCandidates(
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Builds the list in slot order with side 0. If no ally qualifies, it returns an empty
            // list, not null.
            List<BattleCharaIndex> indexes = new List<BattleCharaIndex>();
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (IsAllyBeableTarget(cntr, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                    indexes.Add(new BattleCharaIndex(0, cntr));
            }
            return indexes;
        }

        /// 敵の対象になることができる者達を取得する
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private List<BattleCharaIndex> GetEnemyTargetCandidates(
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Enemy candidates in slot order with side 1. It returns an empty list when none
            // qualify.
            List<BattleCharaIndex> indexes = new List<BattleCharaIndex>();
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (IsEnemyBeableTarget(cntr, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                    indexes.Add(new BattleCharaIndex(1, cntr));
            }
            return indexes;
        }

        /// 味方、または敵の対象になることができる者達の内、共通並び順に基づいた者のみの添字を返す
        /// @param _ally
        /// @param _index
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private int GetTargetIndexByOrderInParty(bool ally, int index,
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Dispatch by side. The result is a plain slot number, with the side implied by the
            // ally flag.
            if (ally)
                return GetAllyTargetIndexByOrderInParty(index, aliveStateConds, orbStateConds, essences, resistConds, excludes);
            else
                return GetEnemyTargetIndexByOrderInParty(index, aliveStateConds, orbStateConds, essences, resistConds, excludes);
        }

        /// 味方の対象になることができる者達の内、共通並び順に基づいた者のみの添字を返す
        /// @param _index
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private int GetAllyTargetIndexByOrderInParty(int index,
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Returns the slot of the index-th ally accepted by IsAllyBeableTarget, the same
            // member as the index-th entry of GetAllyTargetCandidates with equal filters. It
            // returns -1 when there are too few or index is negative.
            int count = 0;
            for (int cntr = 0; cntr < avatarNum_; cntr++)
            {
                if (IsAllyBeableTarget(cntr, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            return -1;
        }

        /// 敵の対象になることができる者達の内、共通並び順に基づいた者のみの添字を返す
        /// @param _index
        /// @param _aliveStateCond
        /// @param _orbStateCond
        /// @param _essence
        /// @param _resistCond
        /// @param _excludes
        private int GetEnemyTargetIndexByOrderInParty(int index,
            List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            // Enemy version. With enemies 0 to 2 where only slot 2 qualifies, index 0 gives 2 and
            // index 1 gives -1.
            int count = 0;
            for (int cntr = 0; cntr < enemyNum_; cntr++)
            {
                if (IsEnemyBeableTarget(cntr, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    if (count == index)
                        return cntr;
                    count++;
                }
            }
            return -1;
        }
    }
}
