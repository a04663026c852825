/*
 * Tracks battle action state for a character: a keyed table of skill actions with their charge
 * countdowns, the current selection and targeting choices, and a reserved-actions record for both
 * sides of a battle turn. CharacterActionStatus builds its ActionInfo table from skill ID strings
 * through BattleUty. The tick, charge and reset methods then move each entry's RestTurnNum, and
 * IsActionExecutable reports an entry ready once that count reaches zero. Bulk methods pick
 * entries in one of three ways (all of them, an exact SkillID, or BattleUty's same-name test) and
 * pass each one to the single-index method. CharacterActionStatus and ReservedActionStatus both
 * save and restore their state through string-keyed IDictionary trees, using GetProgressData and
 * ParseProgressData.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
/// <summary>
/// Keys of ActionInfos are action indexes, not list positions: they come from the optional indexes
/// list, so they can be sparse or out of order.
/// </summary>
public class CharacterActionStatus
    {
        public CharacterActionStatus(IList<string> skills, IList<int> indexes = null)
        {
            // The dictionary must exist before Init runs, because SetupActionInfoList copies its
            // current entries first; a null skills list throws here on Count.
            ActionInfos = new Dictionary<int, ActionInfo>(skills.Count);
            Init(skills, indexes);
        }

        /// <summary>
        /// Entries are ActionInfo objects, which is a class, so the per-index methods change a
        /// stored entry in place and any caller holding that entry sees the change.
        /// </summary>
        public Dictionary<int, ActionInfo> ActionInfos { get; private set; }
        /// <summary>
        /// A value of -1 means nothing is selected; Init and ResetActionSelect set it, and
        /// IsActionSelect tests for zero or above.
        /// </summary>
        public int ActionSelectIndex { get; set; }

        public int ActionTargetPartyIndex { get; set; }
        public int ActionTargetCharacterIndex { get; set; }
        /// <summary>
        /// Init and Reinitialize assign a new list here, so a reference taken before reinitializing
        /// no longer follows this object.
        /// </summary>
        public List<BattleCharaIndex> ActionTargetCharacterCandidates { get; private set; }
        public List<BattleCharaIndex> ActionMatchedCharacterCandidates { get; private set; }
        public bool ActionDone { get; set; }

        public void SetupActionTargetCharacterCandidates(int partyIndex, int charaIndex)
        {
            SetupActionTargetCharacterCandidates(new BattleCharaIndex(partyIndex, charaIndex));
        }

        /// <summary>
        /// Replaces the whole candidate list with this one entry rather than appending to it.
        /// </summary>
        public void SetupActionTargetCharacterCandidates(BattleCharaIndex candidate)
        {
            ActionTargetCharacterCandidates.Clear();
            ActionTargetCharacterCandidates.Add(candidate);
        }

        /// <summary>
        /// A null list just empties the candidates; otherwise its items are copied in, so later
        /// changes to the caller's list are not seen here.
        /// </summary>
        public void SetupActionTargetCharacterCandidates(IList<BattleCharaIndex> candidates)
        {
            ActionTargetCharacterCandidates.Clear();
            if (candidates != null)
            {
                ActionTargetCharacterCandidates.AddRange(candidates);
            }
        }

        public void ClearActionTargetCharacterCandidates()
        {
            ActionTargetCharacterCandidates.Clear();
        }

        public void SetupActionMatchedCharacterCandidates(int partyIndex, int charaIndex)
        {
            SetupActionMatchedCharacterCandidates(new BattleCharaIndex(partyIndex, charaIndex));
        }

        public void SetupActionMatchedCharacterCandidates(BattleCharaIndex candidate)
        {
            ActionMatchedCharacterCandidates.Clear();
            ActionMatchedCharacterCandidates.Add(candidate);
        }

        public void SetupActionMatchedCharacterCandidates(IList<BattleCharaIndex> candidates)
        {
            ActionMatchedCharacterCandidates.Clear();
            if (candidates != null)
            {
                ActionMatchedCharacterCandidates.AddRange(candidates);
            }
        }

        public void ClearActionMatchedCharacterCandidates()
        {
            ActionMatchedCharacterCandidates.Clear();
        }

        /// <summary>
        /// Rebuilds the action table and also resets selection, targets, both candidate lists and
        /// ActionDone. Passing initializeTurns false asks SetupActionInfoList to keep the previous
        /// entries' counters when the skill layout is unchanged.
        /// </summary>
        public void Reinitialize(IList<string> skills, IList<int> indexes = null, bool initializeTurns = true)
        {
            Init(skills, indexes, initializeTurns);
        }

        private void Init(IList<string> skills, IList<int> indexes, bool initializeTurns = true)
        {
            SetupActionInfoList(skills, indexes, initializeTurns);
            ActionSelectIndex = -1;
            ActionTargetPartyIndex = 0;
            ActionTargetCharacterIndex = 0;
            ActionTargetCharacterCandidates = new List<BattleCharaIndex>();
            ActionMatchedCharacterCandidates = new List<BattleCharaIndex>();
            ActionDone = false;
        }

        private void SetupActionInfoList(IList<string> skills, IList<int> indexes, bool initializeTurns = true)
        {

            // Snapshot of the previous entries, taken before the table is cleared, so the old
            // ActionInfo objects and their counters can be put back further down.
            Dictionary<int, ActionInfo> actionInfos = new Dictionary<int, ActionInfo>();
            foreach (KeyValuePair<int, ActionInfo> kvp in ActionInfos)
            {
                actionInfos.Add(kvp.Key, kvp.Value);
            }
            ActionInfos.Clear();
            for (int i = 0; i < skills.Count; i++)
            {
                // Skills for which BattleUty returns no data are skipped, but i still advances, so
                // later skills keep their default key; for example, skills "a", "x", "b" with "x"
                // unknown give keys 0 and 2.
                SkillData skillData = BattleUty.GetSkillData(skills[i]);
                ActionInfo info;
                if (skillData != null)
                {
                    info = new ActionInfo();
                    // A fresh entry starts ready, with RestTurnNum 0. StartTurnNum and
                    // FixedStartTurnNum keep 0 and false unless the skill carries those
                    // parameters.
                    info.PeriodTurnNum = skillData.ChargeTurns;
                    info.RestTurnNum = 0;
                    info.StartTurnNum = 0;

                    if (skillData.HasParameter(SkillParameter.StartTurns)){
                        info.StartTurnNum = skillData.GetStartTurns();
                    }
                    info.FixedStartTurnNum = false;
                    if (skillData.HasParameter(SkillParameter.FixedStartTurns))
                    {
                        info.FixedStartTurnNum = skillData.IsFixedStartTurns();
                    }
                    info.SkillID = skillData.ID;
                }
                else
                {
                    continue;
                }
                // The key comes from indexes[i] when that list is long enough, otherwise from i;
                // indexes [5] with two skills gives keys 5 and 1. A repeated key makes Add throw:
                // indexes [1] with two skills gives key 1 twice.
                int index = (indexes != null && i < indexes.Count) ? indexes[i] : i;
                ActionInfos.Add(index, info);
            }

            // With initializeTurns true, the fresh entries stand and every counter starts at 0.
            if (initializeTurns)
            {
            }
            else
            {
                // A different entry count means the layout changed, so the fresh entries are kept.
                if (ActionInfos.Count != actionInfos.Count)
                {
                }
                else
                {
                    bool isMismatch = false;
                    // With equal counts, every new key must exist in the snapshot with the same
                    // SkillID; the first miss ends the check.
                    foreach (KeyValuePair<int, ActionInfo> kvp in ActionInfos)
                    {
                        int index = kvp.Key;
                        ActionInfo info = kvp.Value;
                        if (!actionInfos.ContainsKey(index))
                        {
                            isMismatch = true;
                            break;
                        }
                        if (actionInfos[index].SkillID != info.SkillID)
                        {
                            isMismatch = true;
                            break;
                        }
                    }
                    if (isMismatch)
                    {
                    }
                    else
                    {
                        // The layout matches, so the snapshot's ActionInfo objects replace the
                        // fresh ones. They keep their RestTurnNum and their other fields,
                        // including the old PeriodTurnNum even when the skill data now gives
                        // another value.
                        ActionInfos.Clear();
                        foreach (KeyValuePair<int, ActionInfo> kvp in actionInfos)
                        {
                            ActionInfos.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }

        public int GetActionNum()
        {
            return ActionInfos.Count;
        }

        public int GetActiveActionNum()
        {
            // Entries are split by BattleUty.IsInductionEffectSkillID, so this count and
            // GetPassiveActionNum together cover every entry.
            return ActionInfos.Where(x => !BattleUty.IsInductionEffectSkillID(x.Value.SkillID)).Count();
        }

        public int GetPassiveActionNum()
        {
            return ActionInfos.Where(x => BattleUty.IsInductionEffectSkillID(x.Value.SkillID)).Count();
        }

        public int GetSkillActionNum(string skillID)
        {
            // Matches SkillID as an exact string; GetSkillNameActionNum below leaves the match to
            // BattleUty.IsSameNameSkillID instead.
            return ActionInfos.Where(x => x.Value.SkillID == skillID).Count();
        }

        public int GetSkillNameActionNum(string skillID)
        {
            return ActionInfos.Where(x => BattleUty.IsSameNameSkillID(x.Value.SkillID, skillID)).Count();
        }

        public List<int> GetActionIndexList()
        {
            return ActionInfos.Keys.ToList();
        }

        public List<int> GetActiveActionIndexList()
        {
            // Returns the keys of the filtered entries; ToDictionary cannot throw here because the
            // keys were already unique.
            return ActionInfos.Where(x => !BattleUty.IsInductionEffectSkillID(x.Value.SkillID)).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
        }

        public List<int> GetPassiveActionIndexList()
        {
            return ActionInfos.Where(x => BattleUty.IsInductionEffectSkillID(x.Value.SkillID)).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
        }

        public List<int> GetSkillActionIndexList(string skillID)
        {
            return ActionInfos.Where(x => x.Value.SkillID == skillID).ToDictionary(x => x.Key, x => x.Value).Keys.ToList()
            ;
        }

        public List<int> GetSkillNameActionIndexList(string skillID)
        {
            return ActionInfos.Where(x => BattleUty.IsSameNameSkillID(x.Value.SkillID, skillID)).ToDictionary(x => x.Key, x => x.Value).Keys.ToList()
            ;
        }

        /// <summary>
        /// TickAction changes only a field of the stored ActionInfo, never the dictionary itself,
        /// so looping over Keys while ticking leaves the enumeration valid.
        /// </summary>
        public void TickActionAll(int turnNum)
        {
            foreach (int index in ActionInfos.Keys)
            {
                TickAction(index, turnNum);
            }
        }

        public void TickSkillActionAll(string skillID, int turnNum)
        {
            foreach (int index in ActionInfos.Keys)
            {
                if (ActionInfos[index].SkillID == skillID)
                {
                    TickAction(index, turnNum);
                }
            }
        }

        public void TickSkillNameActionAll(string skillID, int turnNum)
        {
            foreach (int index in ActionInfos.Keys)
            {
                if (BattleUty.IsSameNameSkillID(ActionInfos[index].SkillID, skillID))
                {
                    TickAction(index, turnNum);
                }
            }
        }

        public void SetActionChargeAll(int restTurnNum)
        {
            foreach (int index in ActionInfos.Keys)
            {
                SetActionCharge(index, restTurnNum);
            }
        }

        public void SetSkillActionChargeAll(string skillID, int restTurnNum)
        {
            foreach (int index in ActionInfos.Keys)
            {
                if (ActionInfos[index].SkillID == skillID)
                {
                    SetActionCharge(index, restTurnNum);
                }
            }
        }

        public void SetSkillNameActionChargeAll(string skillID, int restTurnNum)
        {
            foreach (int index in ActionInfos.Keys)
            {
                if (BattleUty.IsSameNameSkillID(ActionInfos[index].SkillID, skillID))
                {
                    SetActionCharge(index, restTurnNum);
                }
            }
        }

        /// <summary>
        /// Each entry draws its own starting countdown independently through
        /// SetActionChargeByRandom.
        /// </summary>
        public void SetActionChargeByRandomAll()
        {
            foreach (int index in ActionInfos.Keys)
            {
                SetActionChargeByRandom(index);
            }
        }

        public void SetSkillActionChargeByRandomAll(string skillID)
        {
            foreach (int index in ActionInfos.Keys)
            {
                if (ActionInfos[index].SkillID == skillID)
                {
                    SetActionChargeByRandom(index);
                }
            }
        }

        public void SetSkillNameActionChargeByRandomAll(string skillID)
        {
            foreach (int index in ActionInfos.Keys)
            {
                if (BattleUty.IsSameNameSkillID(ActionInfos[index].SkillID, skillID))
                {
                    SetActionChargeByRandom(index);
                }
            }
        }

        /// <summary>
        /// Draws from the battle league regulation how many actions start fully charged. It spreads
        /// that count over a random order of the actions, and the remaining actions get
        /// league-specific random countdowns.
        /// </summary>
        public void SetActionChargeByRandomForBattleLeagueAll(bool ally, int battleIndex)
        {
            BattleUty.BattleLeagueRegulation regulations = BattleUty.GetBattleLeagueRegulation();
            int minimum = 0;
            int maximum = 0;
            // Allies use one shared range, while enemies use the range at battleIndex. A missing
            // range or an out-of-bounds battleIndex leaves both bounds at 0, so no action is
            // forced ready.
            if (ally)
            {
                if (regulations.allyFullChargeRange_ != null)
                {
                    minimum = regulations.allyFullChargeRange_.minimum_;
                    maximum = regulations.allyFullChargeRange_.maximum_;
                }
            }
            else
            {
                if (regulations.enemyFullChargeRanges_ != null &&
                    battleIndex >= 0 && battleIndex < regulations.enemyFullChargeRanges_.Count)
                {
                    minimum = regulations.enemyFullChargeRanges_[battleIndex].minimum_;
                    maximum = regulations.enemyFullChargeRanges_[battleIndex].maximum_;
                }
            }

            int num = 0;
            if (maximum > minimum)
            {
                // Unity's int Random.Range excludes its upper bound, hence maximum + 1: a range of
                // 1 to 3 yields 1, 2 or 3. When maximum is not above minimum, minimum is used as
                // it is.
                num = UnityEngine.Random.Range(minimum, maximum + 1);
            }
            else
            {
                num = minimum;
            }

            int actionNum = ActionInfos.Count;
            if (actionNum > 0)
            {
                // The count is capped at the number of actions, so a draw of 4 with 3 actions
                // readies all 3; a negative count readies none.
                if (num > actionNum)
                {
                    num = actionNum;
                }

                // Builds a random order of the keys by redrawing until an unused key comes up. The
                // loop ends because each pass still has at least one unused key.
                List<int> ids = ActionInfos.Keys.ToList();
                List<int> tmps = new List<int>();
                for (int i = 0; i < actionNum; i++)
                {
                    int temp;
                    do
                    {
                        temp = ids[UnityEngine.Random.Range(0, actionNum)];
                    }
                    while (tmps.Contains(temp));
                    tmps.Add(temp);
                }

                for (int i = 0; i < actionNum; i++)
                {
                    int index = tmps[i];
                    // The first num keys in shuffled order get charge 0 and are executable at
                    // once; the others are randomized under the league rules.
                    if (i < num)
                    {
                        SetActionCharge(index, 0);
                    }
                    else
                    {
                        SetActionChargeByRandomForBattleLeague(index);
                    }
                }
            }
        }

        public void ResetActionChargeAll()
        {
            foreach (int index in ActionInfos.Keys)
            {
                ResetActionCharge(index);
            }
        }

        public void ResetSkillActionChargeAll(string skillID)
        {
            foreach (int index in ActionInfos.Keys)
            {
                if (ActionInfos[index].SkillID == skillID)
                {
                    ResetActionCharge(index);
                }
            }
        }

        public void ResetSkillNameActionChargeAll(string skillID)
        {
            foreach (int index in ActionInfos.Keys)
            {
                if (BattleUty.IsSameNameSkillID(ActionInfos[index].SkillID, skillID))
                {
                    ResetActionCharge(index);
                }
            }
        }

        public void TickAction(int actionIndex, int turnNum)
        {
            if (ActionInfos.ContainsKey(actionIndex))
            {
                ActionInfo info = ActionInfos[actionIndex];
                // Counts down by turnNum and stops at 0, so rest 2 ticked by 3 gives 0. A negative
                // turnNum raises the count, and unknown indexes are ignored.
                info.RestTurnNum = Math.Max(info.RestTurnNum - turnNum, 0);
            }
        }

        public void SetActionCharge(int actionIndex, int restTurnNum)
        {
            if (ActionInfos.ContainsKey(actionIndex))
            {
                // Negative input is clamped to 0, which makes the action executable.
                ActionInfos[actionIndex].RestTurnNum = Math.Max(restTurnNum, 0);
            }
        }

        public void SetActionChargeByRandom(int actionIndex)
        {
            if (ActionInfos.ContainsKey(actionIndex))
            {
                ActionInfo info = ActionInfos[actionIndex];
                // A negative StartTurnNum makes the action ready immediately.
                if (info.StartTurnNum < 0)
                {
                    info.RestTurnNum = 0;
                }
                else if (info.StartTurnNum >= info.PeriodTurnNum)
                {
                    // When the start is at or past the period there is no range to draw from, so
                    // the start value is used as it is; a fixed start below the period does the
                    // same.
                    info.RestTurnNum = info.StartTurnNum;
                }
                else if (info.FixedStartTurnNum)
                {
                    info.RestTurnNum = info.StartTurnNum;
                }
                else
                {
                    // Draws from StartTurnNum up to PeriodTurnNum - 1, because the upper bound is
                    // exclusive; start 1 with period 4 yields 1, 2 or 3.
                    info.RestTurnNum = UnityEngine.Random.Range(info.StartTurnNum, info.PeriodTurnNum);
                }
            }
        }

        public void SetActionChargeByRandomForBattleLeague(int actionIndex)
        {
            if (ActionInfos.ContainsKey(actionIndex))
            {
                // The regulation is fetched on every call, so the bulk league method reads it once
                // per action plus once for the count.
                BattleUty.BattleLeagueRegulation regulations = BattleUty.GetBattleLeagueRegulation();

                ActionInfo info = ActionInfos[actionIndex];
                string skillID = info.SkillID;
                // A skill listed in maxChargeIDs_ draws from 0 up to its cap, inclusive; any other
                // skill draws from 0 to PeriodTurnNum - 1.
                if (regulations.maxChargeIDs_ != null && regulations.maxChargeIDs_.ContainsKey(skillID))
                {
                    info.RestTurnNum = UnityEngine.Random.Range(0, regulations.maxChargeIDs_[skillID] + 1);
                }
                else
                {
                    info.RestTurnNum = UnityEngine.Random.Range(0, info.PeriodTurnNum);
                }
            }
        }

        public void ResetActionCharge(int actionIndex)
        {
            if (ActionInfos.ContainsKey(actionIndex))
            {
                ActionInfo info = ActionInfos[actionIndex];
                // Sets the countdown back to a full period, so the action waits PeriodTurnNum
                // turns of ticking before it can be executed again.
                info.RestTurnNum = info.PeriodTurnNum;
            }
        }

        public bool IsActionExecutable(int actionIndex)
        {
            if (ActionInfos.ContainsKey(actionIndex))
            {
                // An action is ready only when its count is exactly zero; an index that is not in
                // the table is never executable.
                return ActionInfos[actionIndex].RestTurnNum == 0;
            }
            return false;
        }

        public void ResetActionDone()
        {
            ActionDone = false;
        }

        public void ResetActionSelect()
        {
            ActionSelectIndex = -1;
        }

        public bool IsActionSelect()
        {
            return ActionSelectIndex >= 0;
        }

        /// <summary>
        /// Saves only the action table; selection, targets, candidates and ActionDone are not
        /// written. Int keys become strings because the nested dictionary is string-keyed.
        /// </summary>
        public IDictionary GetProgressData()
        {
            IDictionary dataDictionary = new Dictionary<string, object>();
            IDictionary actionInfosDictionary = new Dictionary<string, IDictionary>();

            foreach (KeyValuePair<int, ActionInfo> kvp in ActionInfos)
            {
                actionInfosDictionary.Add(kvp.Key.ToString(), kvp.Value.GetProgressData());
            }
            dataDictionary.Add("actionInfos", actionInfosDictionary);
            return dataDictionary;
        }

        /// <summary>
        /// Replaces the whole table only when an "actionInfos" dictionary is present; otherwise the
        /// current entries stay as they are.
        /// </summary>
        public void ParseProgressData(IDictionary data)
        {
            if (data != null)
            {
                if (data.Contains("actionInfos") && data["actionInfos"] != null)
                {
                    IDictionary actionInfosDictionary = data["actionInfos"] as IDictionary;
                    if (actionInfosDictionary != null)
                    {
                        ActionInfos.Clear();
                        // The loop variable holds a stringified action index, as written by
                        // GetProgressData; int.Parse throws on any key that is not an integer.
                        foreach (string skillID in actionInfosDictionary.Keys)
                        {
                            ActionInfo actionInfo = new ActionInfo();
                            // A value that is not a dictionary yields a default ActionInfo,
                            // because ActionInfo.ParseProgressData ignores null.
                            actionInfo.ParseProgressData(actionInfosDictionary[skillID] as IDictionary);
                            ActionInfos.Add(int.Parse(skillID), actionInfo);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds one action's charge state. PeriodTurnNum is the full countdown after a reset, and
    /// RestTurnNum is the number of turns still to wait, with zero meaning executable. StartTurnNum
    /// and FixedStartTurnNum shape the countdown that SetActionChargeByRandom draws.
    /// </summary>
    public class ActionInfo
    {
        public string SkillID;
        public int PeriodTurnNum;
        public int RestTurnNum;
        public int StartTurnNum;
        public bool FixedStartTurnNum;

        /// <summary>
        /// These key names must match the ones ParseProgressData reads below.
        /// </summary>
        public IDictionary GetProgressData()
        {
            IDictionary dataDictionary = new Dictionary<string, object>();

            dataDictionary.Add("skillId", SkillID);
            dataDictionary.Add("periodTurn", PeriodTurnNum);
            dataDictionary.Add("restTurn", RestTurnNum);
            dataDictionary.Add("startTurn", StartTurnNum);
            dataDictionary.Add("fixedStartTurn", FixedStartTurnNum);
            return dataDictionary;
        }

        /// <summary>
        /// Each field is overwritten only when its key is present and non-null, so a partial record
        /// keeps the current values. Values pass through ToString before parsing, so boxed numbers
        /// and numeric strings both work; malformed text makes int.Parse or bool.Parse throw.
        /// </summary>
        public void ParseProgressData(IDictionary data)
        {
            if (data != null)
            {
                if (data.Contains("skillId") && data["skillId"] != null)
                {
                    SkillID = data["skillId"].ToString();
                }
                if (data.Contains("periodTurn") && data["periodTurn"] != null)
                {
                    PeriodTurnNum = int.Parse(data["periodTurn"].ToString());
                }
                if (data.Contains("restTurn") && data["restTurn"] != null)
                {
                    RestTurnNum = int.Parse(data["restTurn"].ToString());
                }
                if (data.Contains("startTurn") && data["startTurn"] != null)
                {
                    StartTurnNum = int.Parse(data["startTurn"].ToString());
                }
                if (data.Contains("fixedStartTurn") && data["fixedStartTurn"] != null)
                {
                    FixedStartTurnNum = bool.Parse(data["fixedStartTurn"].ToString());
                }
            }
        }
    }

    /// <summary>
    /// Holds the actions reserved for one battle turn, with party and enemy sides kept apart; -1 in
    /// BattleIndex and TurnIndex marks an empty record.
    /// </summary>
    public class ReservedActionStatus
    {
        public int BattleIndex;
        public int TurnIndex;
        public List<ReservedActionInfo> PartyActions;
        public List<ReservedActionInfo> EnemyActions;

        public ReservedActionStatus()
        {
            // The lists must exist before Clear runs, because Clear empties them rather than
            // creating them.
            PartyActions = new List<ReservedActionInfo>();
            EnemyActions = new List<ReservedActionInfo>();

            Clear();
        }

        public void Clear()
        {
            BattleIndex = -1;
            TurnIndex = -1;
            PartyActions.Clear();
            EnemyActions.Clear();
        }

        /// <summary>
        /// Returns the first party entry whose ActorId equals playerID. A null or empty playerID,
        /// or no match, gives null.
        /// </summary>
        public ReservedActionInfo GetPartyActionInfoByPlayerID(string playerID)
        {
            if (!string.IsNullOrEmpty(playerID))
            {
                foreach (ReservedActionInfo actionInfo in PartyActions)
                {
                    if (actionInfo.ActorId == playerID)
                    {
                        return actionInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up an entry by its position in PartyActions, with a bounds check; an out-of-range
        /// index returns null instead of throwing.
        /// </summary>
        public ReservedActionInfo GetPartyActionInfoByOrderInParty(int index)
        {
            if (index >= 0 && index < PartyActions.Count)
            {
                return PartyActions[index];
            }

            return null;
        }

        public ReservedActionInfo GetEnemyActionInfoByPlayerID(string playerID)
        {
            if (!string.IsNullOrEmpty(playerID))
            {
                foreach (ReservedActionInfo actionInfo in EnemyActions)
                {
                    if (actionInfo.ActorId == playerID)
                    {
                        return actionInfo;
                    }
                }
            }

            return null;
        }

        public ReservedActionInfo GetEnemyActionInfoByOrderInParty(int index)
        {
            if (index >= 0 && index < EnemyActions.Count)
            {
                return EnemyActions[index];
            }

            return null;
        }

        /// <summary>
        /// Both lists are written in order, so positions are kept when the data goes through
        /// ParseProgressData.
        /// </summary>
        public IDictionary GetProgressData()
        {
            IDictionary dataDictionary = new Dictionary<string, object>();

            dataDictionary.Add("battleIndex", BattleIndex);
            dataDictionary.Add("turnIndex", TurnIndex);

            IList partyActionList = new List<object>();
            foreach (ReservedActionInfo actionInfo in PartyActions)
            {
                partyActionList.Add(actionInfo.GetProgressData());
            }
            dataDictionary.Add("partyActions", partyActionList);

            IList enemyActionList = new List<object>();
            foreach (ReservedActionInfo actionInfo in EnemyActions)
            {
                enemyActionList.Add(actionInfo.GetProgressData());
            }
            dataDictionary.Add("enemyActions", enemyActionList);

            return dataDictionary;
        }

        public void ParseProgressData(IDictionary data)
        {
            if (data != null)
            {
                // Clearing first means any key missing from data leaves -1 indexes and empty lists
                // rather than the old values; a null data argument leaves everything untouched.
                Clear();
                if (data.Contains("battleIndex") && data["battleIndex"] != null)
                {
                    BattleIndex = int.Parse(data["battleIndex"].ToString());
                }
                if (data.Contains("turnIndex") && data["turnIndex"] != null)
                {
                    TurnIndex = int.Parse(data["turnIndex"].ToString());
                }
                if (data.Contains("partyActions") && data["partyActions"] != null)
                {
                    PartyActions.Clear();
                    // A value that is not an IList leaves this side empty. Each element that is
                    // not a dictionary still adds an entry, whose ParseProgressData receives null.
                    IList partyActionList = data["partyActions"] as IList;
                    if (partyActionList != null)
                    {
                        foreach (object actionInfoData in partyActionList)
                        {
                            ReservedActionInfo actionInfo = new ReservedActionInfo();
                            actionInfo.ParseProgressData(actionInfoData as IDictionary);
                            PartyActions.Add(actionInfo);
                        }
                    }
                }
                if (data.Contains("enemyActions") && data["enemyActions"] != null)
                {
                    EnemyActions.Clear();
                    IList enemyActionList = data["enemyActions"] as IList;
                    if (enemyActionList != null)
                    {
                        foreach (object actionInfoData in enemyActionList)
                        {
                            ReservedActionInfo actionInfo = new ReservedActionInfo();
                            actionInfo.ParseProgressData(actionInfoData as IDictionary);
                            EnemyActions.Add(actionInfo);
                        }
                    }
                }
            }
        }
    }
}
