/*
 * Answers counting and lookup questions about the two sides of a battle: how many members are in a
 * given alive state, how many can act, and how many have an executable action, optionally of one
 * SkillType and limited to listed skill groups. Each query comes as an ally loop over slots 0 to
 * avatarNum_-1 and an enemy loop over slots 0 to enemyNum_-1, plus a wrapper that picks one by a
 * bool. A count and its matching "ByOrderInParty" lookup apply the same filter in the same slot
 * order. So while battle state is unchanged, any value below the count resolves to a slot, and any
 * value at or above it returns -1. Target checks combine optional condition lists and skip any
 * list passed as null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
    public partial class BattleScene
    {
        /// <summary>
        /// True when the enemy in this slot is alive and, if it is bound, still has at least one
        /// action it may use while bound. The per-side counters and lookups below use this as their
        /// first filter for enemies.
        /// </summary>
        private bool IsEnemyDoableAction(int index)
        {
            if (!IsEnemyAlive(index))
                return false;

            // A bound enemy counts as able to act only if one of its actions is executable and its
            // skill ID passes IsSelectableInBindSkillID. Both tests must pass for the same action.
            if (CheckEnemyStatus(index, StatusEffect.Bind)) {
                // Party 1 is the enemy side. IsEnemyBeableTarget and IsCurrentTargetValid use the
                // same numbering.
                var bindActor = GetActorByIndex(1, index);
                var doable = false;
                foreach (var actionIndex in bindActor.GetActionStatus().ActionInfos.Keys) {
                    // Skips actions that are not executable right now, so a bind-usable skill that
                    // cannot be executed does not make the enemy doable.
                    if (false == bindActor.GetActionStatus().IsActionExecutable(actionIndex))
                        continue;
                    var skillId = bindActor.GetActionStatus().ActionInfos[actionIndex].SkillID;
                    if (false == BattleUty.IsSelectableInBindSkillID(skillId))
                        continue;
                    // The first qualifying action is enough, so the scan stops there. Which key it
                    // stops on does not matter, because only the bool is kept.
                    doable = true;
                    break;
                }
                // Bound, with no executable action that bind allows: this enemy is treated as
                // unable to act at all.
                if (false == doable)
                    return false;
            }
            // An alive enemy that is not bound passes without any look at its actions. Whether it
            // has anything executable is left to the Executable counters.
            return true;
        }

        /// <summary>
        /// Routes to the ally or enemy version. Each list parameter is an independent filter, and a
        /// null list means "no constraint" for that aspect.
        /// </summary>
        private bool IsBeableTarget(bool ally, int index, List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            return ally
                ? IsAllyBeableTarget(index, aliveStateConds, orbStateConds, essences, resistConds, excludes)
                : IsEnemyBeableTarget(index, aliveStateConds, orbStateConds, essences, resistConds, excludes);
        }

        /// <summary>
        /// Runs the filters in a fixed order and returns false at the first failure. When every
        /// list is null the result is true for any index, because no check touches the slot.
        /// </summary>
        private bool IsAllyBeableTarget(int index, List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            if (aliveStateConds != null  &&  !CheckAllyAliveState(index, aliveStateConds))
                return false;

            if (orbStateConds != null  &&  !CheckAllyOrbState(index, orbStateConds))
                return false;

            if (essences != null  &&  !CheckAllyEssence(index, essences))
                return false;

            if (resistConds != null  &&  !CheckAllyResistance(index, resistConds))
                return false;

            // Rejects the slot if any entry in excludes matches party 0 with this index through
            // IsEqual. An empty excludes list excludes nothing.
            if (excludes != null  &&  excludes.FindIndex(x => x.IsEqual(0, index)) >= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Enemy mirror of IsAllyBeableTarget. It uses the enemy Check* helpers and party 1 when
        /// matching excludes.
        /// </summary>
        private bool IsEnemyBeableTarget(int index, List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            if (aliveStateConds != null  &&  !CheckEnemyAliveState(index, aliveStateConds))
                return false;

            if (orbStateConds != null  &&  !CheckEnemyOrbState(index, orbStateConds))
                return false;

            if (essences != null  &&  !CheckEnemyEssence(index, essences))
                return false;

            if (resistConds != null  &&  !CheckEnemyResistance(index, resistConds))
                return false;

            // Same exclusion rule as on the ally side, but excludes entries are matched against
            // party 1.
            if (excludes != null  &&  excludes.FindIndex(x => x.IsEqual(1, index)) >= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Validates the target stored in actionInfo_ against the given filters. A targetPartyIndex
        /// of 0 selects the ally checks, and every other value, not only 1, goes to the enemy
        /// checks.
        /// </summary>
        private bool IsCurrentTargetValid(List<AliveStateCond> aliveStateConds = null, List<OrbStateCond> orbStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null, List<BattleCharaIndex> excludes = null)
        {
            return actionInfo_.targetPartyIndex == 0
                ? IsAllyBeableTarget(actionInfo_.targetCharaIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes)
                : IsEnemyBeableTarget(actionInfo_.targetCharaIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes);
        }

        /// <summary>
        /// These four wrappers are thin shortcuts. Each one counts members of one side that match a
        /// shared condition list (g_aliveConds, g_knockoutConds, g_vanishConds or g_fleeConds).
        /// </summary>
        private int GetAliveNum(bool ally)
        {
            return ally ? GetAllyAliveNum() : GetEnemyAliveNum();
        }

        private int GetKnockoutNum(bool ally)
        {
            return ally ? GetAllyKnockoutNum() : GetEnemyKnockoutNum();
        }

        private int GetVanishNum(bool ally)
        {
            return ally ? GetAllyVanishNum() : GetEnemyVanishNum();
        }

        private int GetFleeNum(bool ally)
        {
            return ally ? GetAllyFleeNum() : GetEnemyFleeNum();
        }

        /// <summary>
        /// Counts members of one side whose alive state passes the given conditions. The list is
        /// handed as it is to the side's Check*AliveState helper.
        /// </summary>
        private int GetAliveStateNum(bool ally, List<AliveStateCond> aliveStateConds = null)
        {
            return ally
                ? GetAllyAliveStateNum(aliveStateConds)
                : GetEnemyAliveStateNum(aliveStateConds);
        }

        /// <summary>
        /// Returns the slot of the index-th member (counting from 0) that passes the alive-state
        /// conditions, or -1 when fewer than index+1 members pass.
        /// </summary>
        private int GetAliveStateIndexByOrderInParty(bool ally, int index, List<AliveStateCond> aliveStateConds = null)
        {
            return ally
                ? GetAllyAliveStateIndexByOrderInParty(index,aliveStateConds)
                : GetEnemyAliveStateIndexByOrderInParty(index,aliveStateConds);
        }

        /// <summary>
        /// The ally and enemy counters use the same g_* condition lists. A change to one of those
        /// lists changes the counts for both sides.
        /// </summary>
        private int GetAllyAliveNum()
        {
            return GetAllyAliveStateNum(g_aliveConds);
        }

        private int GetAllyKnockoutNum()
        {
            return GetAllyAliveStateNum(g_knockoutConds);
        }

        private int GetAllyVanishNum()
        {
            return GetAllyAliveStateNum(g_vanishConds);
        }

        public int GetAllyFleeNum()
        {
            return GetAllyAliveStateNum(g_fleeConds);
        }

        /// <summary>
        /// Counts matching ally slots from 0 up to avatarNum_-1. With avatarNum_ at 0 the loop
        /// never runs and the result is 0.
        /// </summary>
        private int GetAllyAliveStateNum(List<AliveStateCond> aliveStateConds = null)
        {
            var aliveStateNum = 0;

            for (var i = 0; i < avatarNum_; i++) {
                if (CheckAllyAliveState(i, aliveStateConds))
                    aliveStateNum++;
            }
            return aliveStateNum;
        }

        /// <summary>
        /// Maps a position among the matching allies to a slot index. For example, if slots 0, 2
        /// and 3 match, index 0 gives 0, index 1 gives 2, index 2 gives 3, and index 3 gives -1.
        /// </summary>
        private int GetAllyAliveStateIndexByOrderInParty(int index, List<AliveStateCond> aliveStateConds = null)
        {
            var aliveStateIndex = 0;

            for (var i = 0; i < avatarNum_; i++) {
                if (CheckAllyAliveState(i, aliveStateConds)) {
                    // The index check comes before the increment, so index is counted from zero
                    // among the matches and not among all slots.
                    if (aliveStateIndex == index)
                        return i;
                    aliveStateIndex++;
                }
            }
            // Reached when index is negative or not below the number of matches. Callers must
            // handle -1 before using it to index avatarInfoes_.
            return -1;
        }

        public int GetEnemyAliveNum()
        {
            return GetEnemyAliveStateNum(g_aliveConds);
        }

        public int GetEnemyKnockoutNum()
        {
            return GetEnemyAliveStateNum(g_knockoutConds);
        }

        public int GetEnemyVanishNum()
        {
            return GetEnemyAliveStateNum(g_vanishConds);
        }

        public int GetEnemyFleeNum()
        {
            return GetEnemyAliveStateNum(g_fleeConds);
        }

        /// <summary>
        /// Enemy counterpart of GetAllyAliveStateNum over 0 to enemyNum_-1. Unlike the ally
        /// version, the condition list has no default here and must be passed.
        /// </summary>
        private int GetEnemyAliveStateNum(List<AliveStateCond> aliveStateConds)
        {
            var aliveStateNum = 0;

            for (var i = 0; i < enemyNum_; i++) {
                if (CheckEnemyAliveState(i, aliveStateConds))
                    aliveStateNum++;
            }
            return aliveStateNum;
        }

        /// <summary>
        /// Same order-to-slot mapping as the ally version, using enemy slots and
        /// CheckEnemyAliveState.
        /// </summary>
        private int GetEnemyAliveStateIndexByOrderInParty(int index, List<AliveStateCond> aliveStateConds = null)
        {
            var aliveStateIndex = 0;

            for (var i = 0; i < enemyNum_; i++) {
                if (CheckEnemyAliveState(i, aliveStateConds)) {
                    if (aliveStateIndex == index)
                        return i;
                    aliveStateIndex++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Counts the members of one side that can take any action at all. Allies are decided by
        /// IsAllyDoableAction, enemies by IsEnemyDoableAction, which includes the bind rule.
        /// </summary>
        private int GetDoableActionNum(bool ally)
        {
            return ally ? GetAllyDoableActionNum() : GetEnemyDoableActionNum();
        }

        private int GetAllyDoableActionNum()
        {
            var doableNum = 0;

            for (var i = 0; i < avatarNum_; i++) {
                if (IsAllyDoableAction(i))
                    doableNum++;
            }
            return doableNum;
        }

        /// <summary>
        /// Counts enemy slots that pass IsEnemyDoableAction. An alive enemy that is not bound
        /// counts even when it has no executable action.
        /// </summary>
        private int GetEnemyDoableActionNum()
        {
            var doableNum = 0;

            for (var i = 0; i < enemyNum_; i++) {
                if (IsEnemyDoableAction(i))
                    doableNum++;
            }
            return doableNum;
        }

        /// <summary>
        /// Counts members who can act and who also have at least one executable action, limited to
        /// the listed skill groups when skillGroups is not null.
        /// </summary>
        private int GetExecutableActionNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally ? GetAllyExecutableActionNum(skillGroups) : GetEnemyExecutableActionNum(skillGroups);
        }

        private int GetAllyExecutableActionNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableNum = 0;

            for (var i = 0; i < avatarNum_; i++) {
                // The doable test comes first, so a member that fails it is never asked about its
                // actions. This keeps the count consistent with
                // GetAllyExecutableActionIndexByOrderInParty.
                if (!IsAllyDoableAction(i))
                    continue;
                // The chosen action index is not needed for a count, so it goes into a throwaway
                // variable.
                int _;
                if (IsActorExecutableAction(avatarInfoes_[i].actor, out _, skillGroups))
                    executableNum++;
            }
            return executableNum;
        }

        /// <summary>
        /// Enemy version of the executable-action count. Bound enemies pass only if
        /// IsEnemyDoableAction allows them, and then IsActorExecutableAction still has to find an
        /// action.
        /// </summary>
        private int GetEnemyExecutableActionNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableNum = 0;

            for (var i = 0; i < enemyNum_; i++) {
                if (!IsEnemyDoableAction(i))
                    continue;
                int _;
                if (IsActorExecutableAction(enemyInfoes_[i].actor, out _, skillGroups))
                    executableNum++;
            }
            return executableNum;
        }

        /// <summary>
        /// Returns the slot of the index-th member with an executable action, and sets _skillIndex
        /// to the action IsActorExecutableAction chose for that member.
        /// </summary>
        private int GetExecutableActionIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableActionIndexByOrderInParty(index, out _skillIndex, skillGroups)
                : GetEnemyExecutableActionIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }

        private int GetAllyExecutableActionIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableIndex = 0;

            for (var i = 0; i < avatarNum_; i++) {
                if (!IsAllyDoableAction(i))
                    continue;
                // _skillIndex is rewritten on every member tested. Only the value from the member
                // whose slot is returned reaches the caller.
                if (IsActorExecutableAction(avatarInfoes_[i].actor, out _skillIndex, skillGroups)) {
                    if (executableIndex == index)
                        return i;
                    executableIndex++;
                }
            }
            // When no slot matches, _skillIndex is set to 0. Callers should rely on the -1 return,
            // not on the out value, to detect failure.
            _skillIndex = 0;
            return -1;
        }

        /// <summary>
        /// Enemy mirror of the lookup above. It uses the same skip, match and count steps over
        /// enemy slots and enemyNum_.
        /// </summary>
        private int GetEnemyExecutableActionIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableIndex = 0;

            for (var i = 0; i < enemyNum_; i++) {
                if (!IsEnemyDoableAction(i))
                    continue;
                if (IsActorExecutableAction(enemyInfoes_[i].actor, out _skillIndex, skillGroups)) {
                    if (executableIndex == index)
                        return i;
                    executableIndex++;
                }
            }
            _skillIndex = 0;
            return -1;
        }

        /// <summary>
        /// Finds the first executable action of an actor, optionally restricted by skill group, and
        /// reports its key in ActionInfos through _skillIndex.
        /// </summary>
        private bool IsActorExecutableAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // The skill groups form the outer loop, so they act as a priority list. With groups
            // [A, B], an executable group-A action wins over any group-B action, whatever their
            // key order. A non-null empty list matches nothing and gives false.
            if (skillGroups != null) {
                foreach (var skillGroup in skillGroups) {
                    foreach (var actionIndex in actor.GetActionStatus().ActionInfos.Keys) {
                        if (!actor.GetActionStatus().IsActionExecutable(actionIndex))
                            continue;
                        var skillId = actor.GetActionStatus().ActionInfos[actionIndex].SkillID;
                        // Each action's skill ID is mapped to its group with
                        // BattleUty.GetSkillGroup and compared with the group being searched.
                        if (BattleUty.GetSkillGroup(skillId) != skillGroup)
                            continue;
                        _skillIndex = actionIndex;
                        return true;
                    }
                }
            } else {
                // With no group filter, the first executable key that ActionInfos.Keys yields is
                // taken.
                foreach (var actionIndex in actor.GetActionStatus().ActionInfos.Keys) {
                    if (!actor.GetActionStatus().IsActionExecutable(actionIndex))
                        continue;
                    _skillIndex = actionIndex;
                    return true;
                }
            }
            // No executable action was found, or none fell in the listed groups. The out value 0
            // means nothing here.
            _skillIndex = 0;
            return false;
        }

        /// <summary>
        /// Counts members with an executable action of SkillType.Attack. The per-type wrappers
        /// below all forward to the generic Executable*Type* methods with one fixed SkillType.
        /// </summary>
        private int GetExecutableAttackNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally ? GetAllyExecutableAttackNum(skillGroups) : GetEnemyExecutableAttackNum(skillGroups);
        }

        private int GetAllyExecutableAttackNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Attack, skillGroups);
        }

        private int GetEnemyExecutableAttackNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Attack, skillGroups);
        }

        private int GetExecutableAttackIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableAttackIndexByOrderInParty(index, out _skillIndex, skillGroups)
                : GetEnemyExecutableAttackIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }

        /// <summary>
        /// Overload that returns a list of skill indexes through _skillIndexes, not a single index.
        /// C# tells it apart from the previous overload by the out parameter's type.
        /// </summary>
        private int GetExecutableAttackIndexByOrderInParty(bool ally, int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableAttackIndexByOrderInParty(index, out _skillIndexes, skillGroups)
                : GetEnemyExecutableAttackIndexByOrderInParty(index, out _skillIndexes, skillGroups);
        }

        private int GetAllyExecutableAttackIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Attack, index, out _skillIndex, skillGroups);
        }

        private int GetAllyExecutableAttackIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Attack, index, out _skillIndexes, skillGroups);
        }

        private int GetEnemyExecutableAttackIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Attack, index, out _skillIndex, skillGroups);
        }

        private int GetEnemyExecutableAttackIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Attack, index, out _skillIndexes, skillGroups);
        }

        /// <summary>
        /// The "MagicAttack" wrappers forward SkillType.Magic.
        /// </summary>
        private int GetExecutableMagicAttackNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally ? GetAllyExecutableMagicAttackNum(skillGroups) : GetEnemyExecutableMagicAttackNum(skillGroups);
        }

        private int GetAllyExecutableMagicAttackNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Magic, skillGroups);
        }

        private int GetEnemyExecutableMagicAttackNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Magic, skillGroups);
        }

        private int GetExecutableMagicAttackIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableMagicAttackIndexByOrderInParty(index, out _skillIndex, skillGroups)
                : GetEnemyExecutableMagicAttackIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }

        private int GetExecutableMagicAttackIndexByOrderInParty(bool ally, int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableMagicAttackIndexByOrderInParty(index, out _skillIndexes, skillGroups)
                : GetEnemyExecutableMagicAttackIndexByOrderInParty(index, out _skillIndexes, skillGroups);
        }

        private int GetAllyExecutableMagicAttackIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Magic, index, out _skillIndex, skillGroups);
        }

        private int GetAllyExecutableMagicAttackIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Magic, index, out _skillIndexes, skillGroups);
        }

        private int GetEnemyExecutableMagicAttackIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Magic, index, out _skillIndex, skillGroups);
        }

        private int GetEnemyExecutableMagicAttackIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Magic, index, out _skillIndexes, skillGroups);
        }

        /// <summary>
        /// The "Heal" wrappers forward SkillType.Heal and come only in the single-index form.
        /// </summary>
        private int GetExecutableHealNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally ? GetAllyExecutableHealNum(skillGroups) : GetEnemyExecutableHealNum(skillGroups);
        }

        private int GetAllyExecutableHealNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Heal, skillGroups);
        }

        private int GetEnemyExecutableHealNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Heal, skillGroups);
        }

        private int GetExecutableHealIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableHealIndexByOrderInParty(index, out _skillIndex, skillGroups)
                : GetEnemyExecutableHealIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }

        private int GetAllyExecutableHealIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Heal, index, out _skillIndex, skillGroups);
        }

        private int GetEnemyExecutableHealIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Heal, index, out _skillIndex, skillGroups);
        }

        /// <summary>
        /// The "Enhance" wrappers forward SkillType.Buff.
        /// </summary>
        private int GetExecutableEnhanceNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally ? GetAllyExecutableEnhanceNum(skillGroups) : GetEnemyExecutableEnhanceNum(skillGroups);
        }

        private int GetAllyExecutableEnhanceNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Buff, skillGroups);
        }

        private int GetEnemyExecutableEnhanceNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Buff, skillGroups);
        }

        private int GetExecutableEnhanceIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableEnhanceIndexByOrderInParty(index, out _skillIndex, skillGroups)
                : GetEnemyExecutableEnhanceIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }

        private int GetExecutableEnhanceIndexByOrderInParty(bool ally, int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableEnhanceIndexByOrderInParty(index, out _skillIndexes, skillGroups)
                : GetEnemyExecutableEnhanceIndexByOrderInParty(index, out _skillIndexes, skillGroups);
        }

        private int GetAllyExecutableEnhanceIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Buff, index, out _skillIndex, skillGroups);
        }

        private int GetAllyExecutableEnhanceIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Buff, index, out _skillIndexes, skillGroups);
        }

        private int GetEnemyExecutableEnhanceIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Buff, index, out _skillIndex, skillGroups);
        }

        private int GetEnemyExecutableEnhanceIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Buff, index, out _skillIndexes, skillGroups);
        }

        /// <summary>
        /// The "Enfeeble" wrappers forward SkillType.Status.
        /// </summary>
        private int GetExecutableEnfeebleNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally ? GetAllyExecutableEnfeebleNum(skillGroups) : GetEnemyExecutableEnfeebleNum(skillGroups);
        }

        private int GetAllyExecutableEnfeebleNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Status, skillGroups);
        }

        private int GetEnemyExecutableEnfeebleNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Status, skillGroups);
        }

        private int GetExecutableEnfeebleIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableEnfeebleIndexByOrderInParty(index, out _skillIndex, skillGroups)
                : GetEnemyExecutableEnfeebleIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }

        private int GetExecutableEnfeebleIndexByOrderInParty(bool ally, int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableEnfeebleIndexByOrderInParty(index, out _skillIndexes, skillGroups)
                : GetEnemyExecutableEnfeebleIndexByOrderInParty(index, out _skillIndexes, skillGroups);
        }

        private int GetAllyExecutableEnfeebleIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Status, index, out _skillIndex, skillGroups);
        }

        private int GetAllyExecutableEnfeebleIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Status, index, out _skillIndexes, skillGroups);
        }

        private int GetEnemyExecutableEnfeebleIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Status, index, out _skillIndex, skillGroups);
        }

        private int GetEnemyExecutableEnfeebleIndexByOrderInParty(int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Status, index, out _skillIndexes, skillGroups);
        }

        /// <summary>
        /// The "Collect" wrappers forward SkillType.Collect and come only in the single-index form.
        /// </summary>
        private int GetExecutableCollectNum(bool ally, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally ? GetAllyExecutableCollectNum(skillGroups) : GetEnemyExecutableCollectNum(skillGroups);
        }

        private int GetAllyExecutableCollectNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Collect, skillGroups);
        }

        private int GetEnemyExecutableCollectNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Collect, skillGroups);
        }

        private int GetExecutableCollectIndexByOrderInParty(bool ally, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableCollectIndexByOrderInParty(index, out _skillIndex, skillGroups)
                : GetEnemyExecutableCollectIndexByOrderInParty(index, out _skillIndex, skillGroups);
        }

        private int GetAllyExecutableCollectIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Collect, index, out _skillIndex, skillGroups);
        }

        private int GetEnemyExecutableCollectIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Collect, index, out _skillIndex, skillGroups);
        }

        /// <summary>
        /// Generic counter behind all the per-type wrappers. It counts members of a side that can
        /// act and for whom IsActorExecutableTypeAction accepts the given type and optional groups.
        /// </summary>
        private int GetExecutableTypeNum(bool ally, SkillType skillType, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableTypeNum(skillType, skillGroups)
                : GetEnemyExecutableTypeNum(skillType, skillGroups);
        }

        private int GetAllyExecutableTypeNum(SkillType skillType, List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableNum = 0;

            // Same two steps, doable first and then the type test, as
            // GetAllyExecutableTypeIndexByOrderInParty. This is what lets a value below this count
            // resolve to a slot there.
            for (var i = 0; i < avatarNum_; i++) {
                if (!IsAllyDoableAction(i))
                    continue;
                int _;
                if (IsActorExecutableTypeAction(avatarInfoes_[i].actor, skillType, out _, skillGroups))
                    executableNum++;
            }
            return executableNum;
        }

        /// <summary>
        /// Enemy counterpart of GetAllyExecutableTypeNum over slots 0 to enemyNum_-1.
        /// </summary>
        private int GetEnemyExecutableTypeNum(SkillType skillType, List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableNum = 0;

            for (var i = 0; i < enemyNum_; i++) {
                if (!IsEnemyDoableAction(i))
                    continue;
                int _;
                if (IsActorExecutableTypeAction(enemyInfoes_[i].actor, skillType, out _, skillGroups))
                    executableNum++;
            }
            return executableNum;
        }

        /// <summary>
        /// Generic order-to-slot lookup for a skill type. It dispatches by side and returns -1 when
        /// fewer than index+1 members qualify.
        /// </summary>
        private int GetExecutableTypeIndexByOrderInParty(bool ally, SkillType skillType, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableTypeIndexByOrderInParty(skillType, index, out _skillIndex, skillGroups)
                : GetEnemyExecutableTypeIndexByOrderInParty(skillType, index, out _skillIndex, skillGroups);
        }

        private int GetExecutableTypeIndexByOrderInParty(bool ally, SkillType skillType, int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return ally
                ? GetAllyExecutableTypeIndexByOrderInParty(skillType, index, out _skillIndexes, skillGroups)
                : GetEnemyExecutableTypeIndexByOrderInParty(skillType, index, out _skillIndexes, skillGroups);
        }

        /// <summary>
        /// Walks ally slots in order and counts only members that can act and that have an action
        /// of skillType. It returns the slot at position index among them, and _skillIndex is left
        /// as IsActorExecutableTypeAction set it for that member.
        /// </summary>
        private int GetAllyExecutableTypeIndexByOrderInParty(SkillType skillType, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableIndex = 0;

            for (var i = 0; i < avatarNum_; i++) {
                if (!IsAllyDoableAction(i))
                    continue;
                if (IsActorExecutableTypeAction(avatarInfoes_[i].actor, skillType, out _skillIndex, skillGroups)) {
                    if (executableIndex == index)
                        return i;
                    executableIndex++;
                }
            }
            _skillIndex = 0;
            return -1;
        }

        /// <summary>
        /// List form of the lookup. The returned member's _skillIndexes is whatever
        /// IsActorExecutableTypeAction produced for it.
        /// </summary>
        private int GetAllyExecutableTypeIndexByOrderInParty(SkillType skillType, int index, out List<int> _skillIndexes, List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableIndex = 0;

            for (var i = 0; i < avatarNum_; i++) {
                if (!IsAllyDoableAction(i))
                    continue;
                if (IsActorExecutableTypeAction(avatarInfoes_[i].actor, skillType, out _skillIndexes, skillGroups)) {
                    if (executableIndex == index)
                        return i;
                    executableIndex++;
                }
            }
            // On failure the out list is null, not empty. Callers must check the -1 return before
            // they enumerate _skillIndexes.
            _skillIndexes = null;
            return -1;
        }

        /// <summary>
        /// Enemy single-index form of the typed lookup. It applies the same bind-aware doable
        /// filter as GetEnemyExecutableTypeNum.
        /// </summary>
        private int GetEnemyExecutableTypeIndexByOrderInParty(SkillType skillType, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            var executableIndex = 0;

            for (var i = 0; i < enemyNum_; i++) {
                if (!IsEnemyDoableAction(i))
                    continue;
                if (IsActorExecutableTypeAction(enemyInfoes_[i].actor, skillType, out _skillIndex, skillGroups)) {
                    if (executableIndex == index)
                        return i;
                    executableIndex++;
                }
            }
            // As in the other single-index lookups, _skillIndex is reset to 0 only on the -1 path.
            _skillIndex = 0;
            return -1;
        }
    }
}
