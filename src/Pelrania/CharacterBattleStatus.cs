/*
 * Keeps one combatant's battle-time state: essence, element weakness and resistance tables, life
 * and orb states with their turn counters, damage, heal and mug counters, and the active status
 * effects. Status entries live in StatusInfos, keyed by effect. An effect flagged per element, per
 * stat or per essence holds a dictionary from that sub-key to a list; any other effect holds a
 * flat list. Each query and mutator checks the effect's flags before casting. AddStatus,
 * TickStatusAll and the Clear methods change the entries, and each resets a flattened cache that
 * GetStatusList rebuilds when next asked. GetProgressData and ParseProgressData carry the state
 * through a string-keyed dictionary.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
    /// <summary>
    /// The constructor and Reinitialize both go through Init. A reused instance therefore gets the
    /// same starting states and counters as a fresh one, but it keeps its own dictionary instances.
    /// </summary>
    public class CharacterBattleStatus
    {
        public int PartyIndex { get; set; }
        /// <summary>
        /// Written to and read back from progress data under "essence". The other fields set by
        /// Init are not.
        /// </summary>
        public Essence Essence { get; set; }
        public bool EssenceResonance { get; set; }
        /// <summary>
        /// Maps each element to an integer. The constructor copies the caller's table, and
        /// Reinitialize refills this same instance in place, so references held elsewhere stay
        /// valid across a reinitialize.
        /// </summary>
        public Dictionary<SkillElement, int> Weaknesses { get; private set; }
        /// <summary>
        /// Built the same way as Weaknesses, except that a resistance table is always required.
        /// </summary>
        public Dictionary<SkillElement, int> Resistances { get; private set; }
        /// <summary>
        /// Each value has one of two shapes. A per-element, per-stat or per-essence effect holds a
        /// Dictionary from SkillElement, Parameter or Essence to List&lt;StatusInfo&gt;; any other
        /// effect holds a List&lt;StatusInfo&gt;. Each list keeps insertion order, so index 0 is
        /// the oldest entry. Changes made straight to this dictionary from outside do not reset
        /// CachedStatusList.
        /// </summary>
        public Dictionary<StatusEffect, ICollection> StatusInfos { get; private set; }
        /// <summary>
        /// Flattened copy of every entry, built by GetStatusList. Null means it must be rebuilt,
        /// and every mutating method in this class sets it back to null.
        /// </summary>
        private List<StatusInfo> CachedStatusList { get; set; }
        /// <summary>
        /// Set to Alive by Init. Changing it through ChangeAliveState also resets the turn count
        /// and may clear statuses; assigning it directly does neither.
        /// </summary>
        public BattleAliveState AliveState { get; set; }
        /// <summary>
        /// Zeroed by ChangeAliveState and advanced by TickAliveStateTurn.
        /// </summary>
        public int AliveStateTurnCount { get; set; }
        public BattleOrbState OrbState { get; set; }
        /// <summary>
        /// Zeroed by ChangeOrbState and advanced by TickOrbStateTurn, with no upper bound.
        /// </summary>
        public int OrbStateTurnCount { get; set; }
        /// <summary>
        /// This class only resets and saves the damage, heal and mug counters; they are raised
        /// elsewhere.
        /// </summary>
        public int LastDamageTaken { get; set; }
        public int LastHealTaken { get; set; }
        public int BattleTotalDamageTaken { get; set; }
        public int BattleTotalHealTaken { get; set; }
        public int BattleTimesMugged { get; set; }
        /// <summary>
        /// The dungeon counters survive ClearBattleQuantityRecord and are zeroed only by
        /// ClearQuantityRecord and Init.
        /// </summary>
        public int DungeonTotalDamageTaken { get; set; }
        public int DungeonTotalHealTaken { get; set; }
        public int DungeonTimesMugged { get; set; }
        /// <summary>
        /// Replaced with a new instance on every Init and has no setter outside the class.
        /// </summary>
        public BattlePower BattlePowerAtStartAction { get; private set; }

        /// <summary>
        /// Copies both tables, so later edits to the caller's dictionaries do not reach this
        /// status. The weakness table is optional and becomes empty when null.
        /// </summary>
        public CharacterBattleStatus(IDictionary<SkillElement, int> resistances, Essence essence = Essence.None, bool essenceResonance = false, IDictionary<SkillElement, int> weaknesses = null)
        {
            Init(essence, essenceResonance);

            // Created before any AddStatus call can happen, since every status method indexes into
            // it without a null check.
            StatusInfos = new Dictionary<StatusEffect, ICollection>();
            CachedStatusList = null;

            if (weaknesses != null)
            {
                Weaknesses = new Dictionary<SkillElement, int>(weaknesses);
            }
            else
            {
                Weaknesses = new Dictionary<SkillElement, int>();
            }

            // Resistances are required, because constructing a Dictionary from a null source
            // throws ArgumentNullException.
            Resistances = new Dictionary<SkillElement, int>(resistances);
        }

        /// <summary>
        /// Resets a pooled status without replacing its collections. All current entries are
        /// terminated, and the tables are refilled from the arguments.
        /// </summary>
        public void Reinitialize(IDictionary<SkillElement, int> resistances, Essence essence = Essence.None, bool essenceResonance = false, IDictionary<SkillElement, int> weaknesses = null)
        {
            Init(essence, essenceResonance);

            // Clearing through ClearStatuses runs Term on every entry; simply emptying the
            // dictionary would skip that per-entry cleanup.
            ClearStatuses(null);
            CachedStatusList = null;

            // Cleared and refilled instead of replaced, so that any reference to this dictionary
            // keeps seeing the current table.
            Weaknesses.Clear();

            if (weaknesses != null)
            {
                foreach (var pair in weaknesses)
                {
                    Weaknesses.Add(pair.Key, pair.Value);
                }
            }

            Resistances.Clear();

            // A null resistances argument throws at this foreach, after the earlier resets have
            // already happened.
            foreach (var pair in resistances)
            {
                Resistances.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Resets the scalar state, the counters and BattlePowerAtStartAction. It leaves status
        /// entries and the element tables to its callers.
        /// </summary>
        void Init(Essence essence = Essence.None, bool essenceResonance = false)
        {
            this.Essence = essence;
            EssenceResonance = essenceResonance;
            AliveState = BattleAliveState.Alive;
            AliveStateTurnCount = 0;
            OrbState = BattleOrbState.Alive;
            OrbStateTurnCount = 0;
            LastDamageTaken = 0;
            LastHealTaken = 0;
            BattleTotalDamageTaken = 0;
            BattleTotalHealTaken = 0;
            BattleTimesMugged = 0;
            DungeonTotalDamageTaken = 0;
            DungeonTotalHealTaken = 0;
            DungeonTimesMugged = 0;
            BattlePowerAtStartAction = new BattlePower();
        }

        /// <summary>
        /// Stores one entry under its effect, choosing the sub-key from the entry's Params when the
        /// effect is per element, per stat or per essence. A per-sub-key entry whose Params lack
        /// the matching key is logged and not stored.
        /// </summary>
        public void AddStatus(StatusInfo info)
        {
            // Runs before anything is stored. The Clear methods re-add surviving entries through
            // here, so those entries get Init again.
            info.Init();

            // The effect is already registered, so its collection already has the shape its flags
            // call for, and the casts below rely on that.
            if (StatusInfos.ContainsKey(info.Effect))
            {
                if (info.Effect.IsPerElement())
                {
                    if (info.Params.ContainsKey(SkillParameter.Element))
                    {
                        IDictionary<SkillElement, List<StatusInfo>> map = (IDictionary<SkillElement, List<StatusInfo>>)StatusInfos[info.Effect];
                        // The sub-key is recovered by parsing the parameter's text as an enum
                        // member name. Enum.Parse throws ArgumentException when the text matches
                        // no member.
                        SkillElement element = (SkillElement)Enum.Parse(typeof(SkillElement), info.Params[SkillParameter.Element].ToString());

                        // Appending keeps the per-sub-key list in arrival order. GetLastPercent
                        // and GetLastValue treat the end of the list as the newest entry, and a
                        // partial ClearStatus removes the front.
                        if (map.ContainsKey(element))
                        {
                            IList<StatusInfo> list = map[element];
                            list.Add(info);
                        }
                        else
                        {
                            map.Add(element, new List<StatusInfo>() { info });
                        }
                    }
                    else
                    {
                        solritor.Debug.Warning("CharacterBattleStatus: Element parameter not found");
                    }
                }
                else if (info.Effect.IsPerStat())
                {
                    if (info.Params.ContainsKey(SkillParameter.Stat))
                    {
                        IDictionary<Parameter, List<StatusInfo>> map = (IDictionary<Parameter, List<StatusInfo>>)StatusInfos[info.Effect];
                        Parameter stat = (Parameter)Enum.Parse(typeof(Parameter), info.Params[SkillParameter.Stat].ToString());

                        if (map.ContainsKey(stat))
                        {
                            IList<StatusInfo> list = map[stat];
                            list.Add(info);
                        }
                        else
                        {
                            map.Add(stat, new List<StatusInfo>() { info });
                        }
                    }
                    else
                    {
                        solritor.Debug.Warning("CharacterBattleStatus: Stat parameter not found");
                    }
                }
                else if (info.Effect.IsPerEssence())
                {
                    if (info.Params.ContainsKey(SkillParameter.Essence))
                    {
                        IDictionary<Essence, List<StatusInfo>> map = (IDictionary<Essence, List<StatusInfo>>)StatusInfos[info.Effect];
                        Essence essence = (Essence)Enum.Parse(typeof(Essence), info.Params[SkillParameter.Essence].ToString());

                        if (map.ContainsKey(essence))
                        {
                            IList<StatusInfo> list = map[essence];
                            list.Add(info);
                        }
                        else
                        {
                            map.Add(essence, new List<StatusInfo>() { info });
                        }
                    }
                    else
                    {
                        solritor.Debug.Warning("CharacterBattleStatus: Essence parameter not found");
                    }
                }
                else
                {
                    // Flat-list effects simply grow; duplicates of the same effect stack as
                    // separate entries.
                    IList<StatusInfo> list = StatusInfos[info.Effect] as IList<StatusInfo>;
                    list.Add(info);
                }
            }
            else
            {
                // Stays null when a required sub-key parameter is missing, so the effect is not
                // registered at all and no empty key can appear.
                ICollection newData = null;

                // The single-entry list is built before the shape is known. It becomes either the
                // flat value itself or the first list inside the new sub-key dictionary.
                List<StatusInfo> list = new List<StatusInfo>() { info };

                if (info.Effect.IsPerElement())
                {
                    if (info.Params.ContainsKey(SkillParameter.Element))
                    {
                        IDictionary<SkillElement, List<StatusInfo>> map = new Dictionary<SkillElement, List<StatusInfo>>();
                        SkillElement element = (SkillElement)Enum.Parse(typeof(SkillElement), info.Params[SkillParameter.Element].ToString());

                        map.Add(element, list);

                        newData = map as ICollection;
                    }
                    else
                    {
                        solritor.Debug.Warning("CharacterBattleStatus: Element parameter not found");
                    }
                }
                else if (info.Effect.IsPerStat())
                {
                    if (info.Params.ContainsKey(SkillParameter.Stat))
                    {
                        IDictionary<Parameter, List<StatusInfo>> map = new Dictionary<Parameter, List<StatusInfo>>();
                        Parameter stat = (Parameter)Enum.Parse(typeof(Parameter), info.Params[SkillParameter.Stat].ToString());

                        map.Add(stat, list);

                        newData = map as ICollection;
                    }
                    else
                    {
                        solritor.Debug.Warning("CharacterBattleStatus: Stat parameter not found");
                    }
                }
                else if (info.Effect.IsPerEssence())
                {
                    if (info.Params.ContainsKey(SkillParameter.Essence))
                    {
                        IDictionary<Essence, List<StatusInfo>> map = new Dictionary<Essence, List<StatusInfo>>();
                        Essence essence = (Essence)Enum.Parse(typeof(Essence), info.Params[SkillParameter.Essence].ToString());

                        map.Add(essence, list);

                        newData = map as ICollection;
                    }
                    else
                    {
                        solritor.Debug.Warning("CharacterBattleStatus: Essence parameter not found");
                    }
                }
                else
                {
                    newData = list;
                }

                if (newData != null)
                {
                    StatusInfos.Add(info.Effect, newData);
                }
            }

            // Any successful add changes the flattened view, so the cache is dropped here instead
            // of inside each branch.
            CachedStatusList = null;
        }

        /// <summary>
        /// Tests only for the presence of a key. The tick and clear methods remove a key once its
        /// collection is empty, and AddStatus never stores an empty one, so a present key has at
        /// least one entry.
        /// </summary>
        public bool HasStatus()
        {
            return StatusInfos.Count > 0;
        }

        public bool HasStatus(StatusEffect effect)
        {
            return StatusInfos.ContainsKey(effect);
        }

        /// <summary>
        /// T must be the sub-key type that AddStatus used for this effect: SkillElement, Parameter
        /// or Essence. Any other T, or a flat-list effect, makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public bool HasStatus<T>(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                return ((IDictionary<T, List<StatusInfo>>)StatusInfos[effect]).Count > 0;
            }

            return false;
        }

        /// <summary>
        /// True when at least one entry is stored under this sub-key. Sub-keys are removed when
        /// they empty, so presence is enough.
        /// </summary>
        public bool HasStatus<T>(StatusEffect effect, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                return ((IDictionary<T, List<StatusInfo>>)StatusInfos[effect]).ContainsKey(subType);
            }

            return false;
        }

        /// <summary>
        /// Looks only at effect keys flagged as cover and never inspects the entries.
        /// </summary>
        public bool HasCoverStatus()
        {
            return StatusInfos.Where(map => map.Key.IsCover()).Count() > 0;
        }

        /// <summary>
        /// Include and exclude lists filter by effect; null means no filter, and an effect on both
        /// lists is skipped. Each effect is checked with the overload that fits its storage shape,
        /// and the search stops at the first non-permanent entry.
        /// </summary>
        public bool HasTemporaryStatus(IList<StatusEffect> includeEffects = null, IList<StatusEffect> excludeEffects = null)
        {
            foreach (var infoSet in StatusInfos)
            {
                StatusEffect effect = infoSet.Key;

                if (includeEffects != null && !includeEffects.Contains(effect))
                {
                    continue;
                }

                if (excludeEffects != null && excludeEffects.Contains(effect))
                {
                    continue;
                }

                if (effect.IsPerElement())
                {
                    if (HasTemporaryStatus<SkillElement>(effect))
                    {
                        return true;
                    }
                }
                else if (effect.IsPerStat())
                {
                    if (HasTemporaryStatus<Parameter>(effect))
                    {
                        return true;
                    }
                }
                else if (effect.IsPerEssence())
                {
                    if (HasTemporaryStatus<Essence>(effect))
                    {
                        return true;
                    }
                }
                else
                {
                    if (HasTemporaryStatus(effect))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Handles flat-list effects only. For a per-sub-key effect the as cast yields null, so
        /// those must go through the generic overload.
        /// </summary>
        public bool HasTemporaryStatus(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IList<StatusInfo> list = StatusInfos[effect] as IList<StatusInfo>;

                foreach (var info in list)
                {
                    if (!info.IsPermanent())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Searches every sub-key list of the effect and returns on the first entry that is not
        /// permanent.
        /// </summary>
        public bool HasTemporaryStatus<T>(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];

                foreach (var key in map.Keys)
                {
                    foreach (var info in map[key])
                    {
                        if (!info.IsPermanent())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same search as the overload above, limited to one sub-key; a missing sub-key gives
        /// false.
        /// </summary>
        public bool HasTemporaryStatus<T>(StatusEffect effect, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];

                if (map.ContainsKey(subType))
                {
                    foreach (var info in map[subType])
                    {
                        if (!info.IsPermanent())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Cover effects go through the flat-list overload here, so this treats them as flat-list
        /// effects.
        /// </summary>
        public bool HasTemporaryCoverStatus()
        {
            foreach (var infoSet in StatusInfos)
            {
                StatusEffect effect = infoSet.Key;

                if (effect.IsCover() && HasTemporaryStatus(effect))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the entries of a flat-list effect; per-sub-key effects need the generic overload
        /// because the as cast gives null for their dictionaries.
        /// </summary>
        public int GetStatusNum(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IList<StatusInfo> list = StatusInfos[effect] as IList<StatusInfo>;

                return list.Count();
            }

            return 0;
        }

        /// <summary>
        /// Counts the entries under one sub-key and returns 0 when the effect or the sub-key is
        /// absent.
        /// </summary>
        public int GetStatusNum<T>(StatusEffect effect, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];
                if (map.ContainsKey(subType))
                {
                    return map[subType].Count();
                }
            }

            return 0;
        }

        /// <summary>
        /// Totals the entries across all cover effects. A cover effect stored as a dictionary fails
        /// the as cast, is skipped, and adds nothing.
        /// </summary>
        public int GetCoverStatusNum()
        {
            int count = 0;

            foreach (var infoSet in StatusInfos)
            {
                StatusEffect effect = infoSet.Key;

                if (effect.IsCover())
                {
                    IList<StatusInfo> list = StatusInfos[effect] as IList<StatusInfo>;

                    if (list != null)
                    {
                        count += list.Count();
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Index is a position in the effect's list, oldest first. A missing effect or an index out
        /// of range both give 0.
        /// </summary>
        public int GetDurationTurnNum(StatusEffect effect, int index)
        {
            StatusInfo info = GetStatusInfo(effect, index);

            if (info != null)
            {
                return info.DurationTurnNum;
            }

            return 0;
        }

        public int GetRestTurnNum(StatusEffect effect, int index)
        {
            StatusInfo info = GetStatusInfo(effect, index);

            if (info != null)
            {
                return info.RestTurnNum;
            }

            return 0;
        }

        /// <summary>
        /// Derived as duration minus remaining. An entry with DurationTurnNum 3 and RestTurnNum 1
        /// has passed 2 turns, and a missing entry yields 0 - 0 = 0.
        /// </summary>
        public int GetPassedTurnNum(StatusEffect effect, int index)
        {
            return GetDurationTurnNum(effect, index) - GetRestTurnNum(effect, index);
        }

        /// <summary>
        /// Same lookup as the flat overload, inside the list for one sub-key.
        /// </summary>
        public int GetDurationTurnNum<T>(StatusEffect effect, int index, T subType)
        {
            StatusInfo info = GetStatusInfo(effect, index, subType);

            if (info != null)
            {
                return info.DurationTurnNum;
            }

            return 0;
        }

        public int GetRestTurnNum<T>(StatusEffect effect, int index, T subType)
        {
            StatusInfo info = GetStatusInfo(effect, index, subType);

            if (info != null)
            {
                return info.RestTurnNum;
            }

            return 0;
        }

        /// <summary>
        /// Same subtraction as the flat overload; a missing effect, sub-key or index gives 0.
        /// </summary>
        public int GetPassedTurnNum<T>(StatusEffect effect, int index, T subType)
        {
            return GetDurationTurnNum(effect, index, subType) - GetRestTurnNum(effect, index, subType);
        }

        /// <summary>
        /// The index runs across all cover effects together, in the order GetCoverStatusInfo walks
        /// them.
        /// </summary>
        public int GetCoverDurationTurnNum(int index)
        {
            StatusInfo info = GetCoverStatusInfo(index);

            if (info != null)
            {
                return info.DurationTurnNum;
            }

            return 0;
        }

        public int GetCoverRestTurnNum(int index)
        {
            StatusInfo info = GetCoverStatusInfo(index);

            if (info != null)
            {
                return info.RestTurnNum;
            }

            return 0;
        }

        /// <summary>
        /// Duration minus remaining for the cover entry at this index, or 0 when there is no such
        /// entry.
        /// </summary>
        public int GetCoverPassedTurnNum(int index)
        {
            return GetCoverDurationTurnNum(index) - GetCoverRestTurnNum(index);
        }

        /// <summary>
        /// Returns 0 for a missing entry and also for an entry with no EffectSuccessRate parameter,
        /// so the two cases cannot be told apart. Convert.ToInt32 throws FormatException when the
        /// stored text is not an integer.
        /// </summary>
        public int GetEffectSuccessRate(StatusEffect effect, int index)
        {
            StatusInfo info = GetStatusInfo(effect, index);

            if (info != null)
            {
                if (info.Params.ContainsKey(SkillParameter.EffectSuccessRate))
                {
                    return Convert.ToInt32(info.Params[SkillParameter.EffectSuccessRate].ToString());
                }
                else
                {
                    return 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Sub-key variant of GetEffectSuccessRate, with the same 0 results for a missing entry or
        /// parameter.
        /// </summary>
        public int GetEffectSuccessRate<T>(StatusEffect effect, int index, T subType)
        {
            StatusInfo info = GetStatusInfo(effect, index, subType);

            if (info != null)
            {
                if (info.Params.ContainsKey(SkillParameter.EffectSuccessRate))
                {
                    return Convert.ToInt32(info.Params[SkillParameter.EffectSuccessRate].ToString());
                }
                else
                {
                    return 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Cover variant, indexed the same way as GetCoverStatusInfo.
        /// </summary>
        public int GetCoverEffectSuccessRate(int index)
        {
            StatusInfo info = GetCoverStatusInfo(index);

            if (info != null)
            {
                if (info.Params.ContainsKey(SkillParameter.EffectSuccessRate))
                {
                    return Convert.ToInt32(info.Params[SkillParameter.EffectSuccessRate].ToString());
                }
                else
                {
                    return 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Null when no cover entry exists at this index.
        /// </summary>
        public string GetCoverSourceSkillID(int index)
        {
            StatusInfo info = GetCoverStatusInfo(index);

            if (info != null)
            {
                return info.SourceSkillID;
            }

            return null;
        }

        /// <summary>
        /// Walks the list with a counter instead of indexing, so a negative or too-large index just
        /// returns null. The direct cast throws InvalidCastException for a per-sub-key effect.
        /// </summary>
        public StatusInfo GetStatusInfo(StatusEffect effect, int index)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                int i = 0;

                foreach (var info in (IList<StatusInfo>)StatusInfos[effect])
                {
                    if (i == index)
                    {
                        return info;
                    }

                    i++;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns null when the effect, the sub-key or the position is missing.
        /// </summary>
        public StatusInfo GetStatusInfo<T>(StatusEffect effect, int index, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];

                if (map.ContainsKey(subType))
                {
                    int i = 0;

                    foreach (var info in map[subType])
                    {
                        if (i == index)
                        {
                            return info;
                        }

                        i++;
                    }
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// The counter keeps running from one cover effect to the next in dictionary enumeration
        /// order. With two cover effects holding 2 and 1 entries, index 2 is the only entry of the
        /// second one walked. Unlike GetCoverStatusNum, the direct cast here throws on a cover
        /// effect stored as a dictionary.
        /// </summary>
        public StatusInfo GetCoverStatusInfo(int index)
        {
            int i = 0;

            foreach (var infoSet in StatusInfos)
            {
                StatusEffect effect = infoSet.Key;

                if (effect.IsCover())
                {
                    foreach (var info in (IList<StatusInfo>)StatusInfos[effect])
                    {
                        if (i == index)
                        {
                            return info;
                        }

                        i++;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Adds up the Percent parameter of every entry that has one, so stacked entries of 20 and
        /// 30 give 50. Entries without Percent are skipped.
        /// </summary>
        public int GetCombinedPercent(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                int combinedPercent = 0;

                foreach (var info in (IList<StatusInfo>)StatusInfos[effect])
                {
                    if (info.Params.ContainsKey(SkillParameter.Percent))
                    {
                        // int.Parse throws FormatException when the stored text is not an integer.
                        combinedPercent += int.Parse(info.Params[SkillParameter.Percent].ToString());
                    }
                }

                return combinedPercent;
            }

            return 0;
        }

        /// <summary>
        /// Sub-key variant of GetCombinedPercent; a missing effect or sub-key gives 0.
        /// </summary>
        public int GetCombinedPercent<T>(StatusEffect effect, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];

                if (map.ContainsKey(subType))
                {
                    int combinedPercent = 0;

                    foreach (var info in map[subType])
                    {
                        if (info.Params.ContainsKey(SkillParameter.Percent))
                        {
                            combinedPercent += int.Parse(info.Params[SkillParameter.Percent].ToString());
                        }
                    }

                    return combinedPercent;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// The newest entry that has a Percent wins, because later entries overwrite the local.
        /// Returns 0 when no entry has one.
        /// </summary>
        public int GetLastPercent(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                int lastPercent = 0;

                foreach (var info in (IList<StatusInfo>)StatusInfos[effect])
                {
                    if (info.Params.ContainsKey(SkillParameter.Percent))
                    {
                        lastPercent = int.Parse(info.Params[SkillParameter.Percent].ToString());
                    }
                }

                return lastPercent;
            }

            return 0;
        }

        /// <summary>
        /// Sub-key variant of GetLastPercent.
        /// </summary>
        public int GetLastPercent<T>(StatusEffect effect, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];

                if (map.ContainsKey(subType))
                {
                    int lastPercent = 0;

                    foreach (var info in map[subType])
                    {
                        if (info.Params.ContainsKey(SkillParameter.Percent))
                        {
                            lastPercent = int.Parse(info.Params[SkillParameter.Percent].ToString());
                        }
                    }

                    return lastPercent;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Sums each entry's Value. When an entry also has a Percent, its Value is first scaled
        /// once by Percent/100 for every turn that has passed.
        /// </summary>
        public int GetCombinedValue(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                int combinedValue = 0;

                foreach (var info in (IList<StatusInfo>)StatusInfos[effect])
                {
                    if (info.Params.ContainsKey(SkillParameter.Value))
                    {
                        float value = int.Parse(info.Params[SkillParameter.Value].ToString());

                        if (info.Params.ContainsKey(SkillParameter.Percent))
                        {
                            float percent = int.Parse(info.Params[SkillParameter.Percent].ToString());
                            // The passed turns count the same way as GetPassedTurnNum. A value of
                            // 0 or less skips the loop and keeps Value unchanged.
                            int duration = info.DurationTurnNum - info.RestTurnNum;
                            // For Value 100 and Percent 50 after 2 passed turns: 100 becomes 50,
                            // then 25.
                            for (int i = 0; i < duration; i++)
                            {
                                value = value * percent / 100.0f;
                            }
                        }

                        // The cast truncates toward zero. Value 10 with Percent 50 after 3 turns
                        // goes 5, then 2.5, then 1.25, and adds 1.
                        combinedValue += (int)value;
                    }
                }

                return combinedValue;
            }

            return 0;
        }

        /// <summary>
        /// Same per-turn scaling and truncation as the flat overload, applied to the list under one
        /// sub-key.
        /// </summary>
        public int GetCombinedValue<T>(StatusEffect effect, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];

                if (map.ContainsKey(subType))
                {
                    int combinedValue = 0;

                    foreach (var info in map[subType])
                    {
                        if (info.Params.ContainsKey(SkillParameter.Value))
                        {
                            float value = int.Parse(info.Params[SkillParameter.Value].ToString());

                            if (info.Params.ContainsKey(SkillParameter.Percent))
                            {
                                float percent = int.Parse(info.Params[SkillParameter.Percent].ToString());
                                int duration = info.DurationTurnNum - info.RestTurnNum;
                                for (int i = 0; i < duration; i++)
                                {
                                    value = value * percent / 100.0f;
                                }
                            }

                            combinedValue += (int)value;
                        }
                    }

                    return combinedValue;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Takes the newest entry's Value as stored, with none of the per-turn scaling that
        /// GetCombinedValue applies.
        /// </summary>
        public int GetLastValue(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                int lastValue = 0;

                foreach (var info in (IList<StatusInfo>)StatusInfos[effect])
                {
                    if (info.Params.ContainsKey(SkillParameter.Value))
                    {
                        lastValue = int.Parse(info.Params[SkillParameter.Value].ToString());
                    }
                }

                return lastValue;
            }

            return 0;
        }

        /// <summary>
        /// Sub-key variant of GetLastValue.
        /// </summary>
        public int GetLastValue<T>(StatusEffect effect, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];

                if (map.ContainsKey(subType))
                {
                    int lastValue = 0;

                    foreach (var info in map[subType])
                    {
                        if (info.Params.ContainsKey(SkillParameter.Value))
                        {
                            lastValue = int.Parse(info.Params[SkillParameter.Value].ToString());
                        }
                    }

                    return lastValue;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Straight sum of the Power parameters, with no scaling by turn.
        /// </summary>
        public int GetCombinedPower(StatusEffect effect)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                int combinedPower = 0;

                foreach (var info in (IList<StatusInfo>)StatusInfos[effect])
                {
                    if (info.Params.ContainsKey(SkillParameter.Power))
                    {
                        combinedPower += int.Parse(info.Params[SkillParameter.Power].ToString());
                    }
                }

                return combinedPower;
            }

            return 0;
        }

        /// <summary>
        /// Sub-key variant of GetCombinedPower; a missing effect or sub-key gives 0.
        /// </summary>
        public int GetCombinedPower<T>(StatusEffect effect, T subType)
        {
            if (StatusInfos.ContainsKey(effect))
            {
                IDictionary<T, List<StatusInfo>> map = (IDictionary<T, List<StatusInfo>>)StatusInfos[effect];

                if (map.ContainsKey(subType))
                {
                    int combinedPower = 0;

                    foreach (var info in map[subType])
                    {
                        if (info.Params.ContainsKey(SkillParameter.Power))
                        {
                            combinedPower += int.Parse(info.Params[SkillParameter.Power].ToString());
                        }
                    }

                    return combinedPower;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Moves every selected non-permanent entry forward by turnNum turns. An entry whose
        /// remaining count reaches 0 is terminated and dropped, and an effect left empty is
        /// removed. isChangeDuration also shortens DurationTurnNum, which changes the passed-turn
        /// counts derived from it.
        /// </summary>
        public void TickStatusAll(int turnNum, bool isChangeDuration = false, IList<StatusEffect> includeEffects = null, IList<StatusEffect> excludeEffects = null)
        {
            // Empty effects are collected and removed after the loop, because removing keys from a
            // Dictionary while enumerating it throws InvalidOperationException.
            List<StatusEffect> clearedEffects = new List<StatusEffect>();

            foreach (var infoSet in StatusInfos)
            {
                StatusEffect effect = infoSet.Key;

                if (includeEffects != null && !includeEffects.Contains(effect))
                {
                    continue;
                }

                if (excludeEffects != null && excludeEffects.Contains(effect))
                {
                    continue;
                }

                // Per-sub-key effects hand their dictionary to TickStatusMap, then are queued for
                // removal when no sub-key survives.
                if (effect.IsPerElement())
                {
                    IDictionary<SkillElement, List<StatusInfo>> map = (IDictionary<SkillElement, List<StatusInfo>>)StatusInfos[effect];

                    TickStatusMap(map, turnNum, isChangeDuration);

                    if (map.Count == 0)
                    {
                        clearedEffects.Add(effect);
                    }
                }
                else if (effect.IsPerStat())
                {
                    IDictionary<Parameter, List<StatusInfo>> map = (IDictionary<Parameter, List<StatusInfo>>)StatusInfos[effect];

                    TickStatusMap(map, turnNum, isChangeDuration);

                    if (map.Count == 0)
                    {
                        clearedEffects.Add(effect);
                    }
                }
                else if (effect.IsPerEssence())
                {
                    IDictionary<Essence, List<StatusInfo>> map = (IDictionary<Essence, List<StatusInfo>>)StatusInfos[effect];

                    TickStatusMap(map, turnNum, isChangeDuration);

                    if (map.Count == 0)
                    {
                        clearedEffects.Add(effect);
                    }
                }
                else
                {
                    List<StatusInfo> list = StatusInfos[effect] as List<StatusInfo>;

                    list.ForEach(item =>
                    {
                        if (!item.IsPermanent())
                        {
                            // Incurable entries get a floor of 1 and never reach 0 by ticking. For
                            // example, RestTurnNum 2 ticked by 3 clamps to 1 instead of -1.
                            int incurable = item.Effect.IsIncurable() ? 1 : 0;

                            if (isChangeDuration)
                            {
                                // The floor applies here too, so an incurable entry's duration
                                // also stops at 1.
                                item.DurationTurnNum = Math.Max(item.DurationTurnNum - turnNum, incurable);
                            }

                            // For an ordinary entry, RestTurnNum 2 ticked by 3 clamps to 0, which
                            // triggers Term just below and removal afterwards.
                            item.RestTurnNum = Math.Max(item.RestTurnNum - turnNum, incurable);

                            if (item.RestTurnNum <= 0)
                            {
                                //  ターン効果が規定ターンを超えて終了
                                item.Term();
                            }
                        }
                    });

                    // Removal looks only at RestTurnNum, not at IsPermanent, so any entry at 0 or
                    // below is dropped here even though Term ran only for non-permanent ones.
                    list.RemoveAll(item => { return item.RestTurnNum <= 0; });

                    if (list.Count == 0)
                    {
                        clearedEffects.Add(effect);
                    }
                }
            }

            // Deferred key removal, now that the enumeration of StatusInfos is over.
            foreach (var clearedEffect in clearedEffects)
            {
                StatusInfos.Remove(clearedEffect);
            }

            CachedStatusList = null;
        }

        /// <summary>
        /// Applies the same countdown, Term and removal as the flat branch of TickStatusAll to
        /// every sub-key list. Sub-keys left empty are then removed from the map.
        /// </summary>
        private void TickStatusMap<T>(IDictionary<T, List<StatusInfo>> map, int turnNum, bool isChangeDuration = false)
        {
            List<T> clearedSubTypes = new List<T>();

            foreach (var infoList in map)
            {
                foreach (var info in infoList.Value)
                {
                    if (!info.IsPermanent())
                    {
                        int incurable = info.Effect.IsIncurable() ? 1 : 0;

                        if (isChangeDuration)
                        {
                            info.DurationTurnNum = Math.Max(info.DurationTurnNum - turnNum, incurable);
                        }

                        info.RestTurnNum = Math.Max(info.RestTurnNum - turnNum, incurable);

                        if (info.RestTurnNum <= 0)
                        {
                            //  ターン効果が規定ターンを超えて終了
                            info.Term();
                        }
                    }
                }

                // Walks backwards so that removing an item does not shift the positions still to
                // be visited.
                for (int i = infoList.Value.Count - 1; i >= 0; i--)
                {
                    if (infoList.Value[i].RestTurnNum <= 0)
                    {
                        infoList.Value.Remove(infoList.Value[i]);
                    }
                }

                if (infoList.Value.Count == 0)
                {
                    clearedSubTypes.Add(infoList.Key);
                }
            }

            // Sub-keys are removed after the loop for the same reason effects are in
            // TickStatusAll: the map is being enumerated.
            foreach (var clearedSubType in clearedSubTypes)
            {
                map.Remove(clearedSubType);
            }

            CachedStatusList = null;
        }

        /// <summary>
        /// Checks effect keys only; for example, good set to false is true as soon as any present
        /// effect reports IsGood false.
        /// </summary>
        public bool IsStatusTypeExist(bool good)
        {
            foreach (var effect in StatusInfos.Keys)
            {
                if (effect.IsGood() == good)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts individual entries from the flattened list, not distinct effects, so three
        /// stacked entries of one effect count 3. Each check flag switches on the filter for its
        /// value.
        /// </summary>
        public int GetStatusTypeNum(bool checkGood = false, bool good = false, bool checkTemporary = false, bool temporary = false, IList<StatusEffect> includeEffects = null, IList<StatusEffect> excludeEffects = null)
        {
            int result = 0;

            IEnumerable<StatusInfo> list = GetStatusList();

            foreach (var info in list)
            {
                StatusEffect effect = info.Effect;

                if (includeEffects != null && !includeEffects.Contains(effect))
                {
                    continue;
                }

                if (excludeEffects != null && excludeEffects.Contains(effect))
                {
                    continue;
                }

                if (checkGood && effect.IsGood() != good)
                {
                    continue;
                }

                // Skips on a match: temporary true drops permanent entries, and temporary false
                // drops non-permanent ones.
                if (checkTemporary && info.IsPermanent() == temporary)
                {
                    continue;
                }

                result++;
            }

            return result;
        }

        /// <summary>
        /// With clearAll, every entry of the effect is terminated and the key is removed. Without
        /// it, only the oldest entry is removed, or the oldest entry of each sub-key for
        /// per-sub-key effects. A missing effect changes nothing except resetting the cache.
        /// </summary>
        public void ClearStatus(StatusEffect effect, bool clearAll = false)
        {
            List<StatusEffect> clearedEffects = new List<StatusEffect>();

            if (StatusInfos.Keys.Contains(effect))
            {
                if (effect.IsPerElement())
                {
                    IDictionary<SkillElement, List<StatusInfo>> map = (IDictionary<SkillElement, List<StatusInfo>>)StatusInfos[effect];

                    ClearStatusMap(map, clearAll);

                    if (map.Count == 0)
                    {
                        clearedEffects.Add(effect);
                    }
                }
                else if (effect.IsPerStat())
                {
                    IDictionary<Parameter, List<StatusInfo>> map = (IDictionary<Parameter, List<StatusInfo>>)StatusInfos[effect];

                    ClearStatusMap(map, clearAll);

                    if (map.Count == 0)
                    {
                        clearedEffects.Add(effect);
                    }
                }
                else if (effect.IsPerEssence())
                {
                    IDictionary<Essence, List<StatusInfo>> map = (IDictionary<Essence, List<StatusInfo>>)StatusInfos[effect];

                    ClearStatusMap(map, clearAll);

                    if (map.Count == 0)
                    {
                        clearedEffects.Add(effect);
                    }
                }
                else
                {
                    List<StatusInfo> list = StatusInfos[effect] as List<StatusInfo>;

                    ClearStatusList(list, clearAll);

                    if (list.Count == 0)
                    {
                        clearedEffects.Add(effect);
                    }
                }
            }

            foreach (var clearedEffect in clearedEffects)
            {
                StatusInfos.Remove(clearedEffect);
            }

            CachedStatusList = null;
        }

        /// <summary>
        /// Terminates and removes every effect except the excluded ones. Excluded effects keep
        /// their collections and entries unchanged, with no Term call.
        /// </summary>
        public void ClearStatuses(IList<StatusEffect> excludeEffects = null)
        {
            Dictionary<StatusEffect, ICollection> excludedStatusInfos = new Dictionary<StatusEffect, ICollection>();

            // Takes the first key anew each pass instead of using foreach, because ClearStatus
            // removes the key from the dictionary being walked. Every pass removes one key, so the
            // loop ends.
            while (StatusInfos.Count > 0)
            {
                StatusEffect effect = StatusInfos.Keys.ToList()[0];

                if (excludeEffects != null && excludeEffects.Contains(effect))
                {
                    // The collection is set aside as-is and removed from StatusInfos, which both
                    // protects it and lets the loop move on.
                    excludedStatusInfos.Add(effect, StatusInfos[effect]);
                    StatusInfos.Remove(effect);
                    continue;
                }

                ClearStatus(effect, true);
            }

            StatusInfos.Clear();

            // The excluded collections return with their original shapes, so no AddStatus call or
            // Init is needed.
            foreach (var pair in excludedStatusInfos)
            {
                StatusInfos.Add(pair.Key, pair.Value);
            }

            CachedStatusList = null;
        }

        /// <summary>
        /// Removes every entry that is neither permanent nor of a stubborn effect. The survivors
        /// are gathered first, then the whole set is terminated, and the survivors are added back.
        /// </summary>
        public void ClearStatusesExcludePermanent()
        {
            List<StatusInfo> buff = new List<StatusInfo>();

            while (StatusInfos.Count > 0)
            {
                StatusEffect effect = StatusInfos.Keys.ToList()[0];

                if (effect.IsPerElement())
                {
                    IDictionary<SkillElement, List<StatusInfo>> map = (IDictionary<SkillElement, List<StatusInfo>>)StatusInfos[effect];

                    foreach (var pair in map)
                    {
                        foreach (var info in pair.Value)
                        {
                            // The test is per entry: IsPermanent comes from the entry and
                            // IsStubborn from its effect.
                            if (info.IsPermanent() || info.Effect.IsStubborn())
                            {
                                buff.Add(info);
                            }
                        }
                    }
                }
                else if (effect.IsPerStat())
                {
                    IDictionary<Parameter, List<StatusInfo>> map = (IDictionary<Parameter, List<StatusInfo>>)StatusInfos[effect];

                    foreach (var pair in map)
                    {
                        foreach (var info in pair.Value)
                        {
                            if (info.IsPermanent() || info.Effect.IsStubborn())
                            {
                                buff.Add(info);
                            }
                        }
                    }
                }
                else if (effect.IsPerEssence())
                {
                    IDictionary<Essence, List<StatusInfo>> map = (IDictionary<Essence, List<StatusInfo>>)StatusInfos[effect];

                    foreach (var pair in map)
                    {
                        foreach (var info in pair.Value)
                        {
                            if (info.IsPermanent() || info.Effect.IsStubborn())
                            {
                                buff.Add(info);
                            }
                        }
                    }
                }
                else
                {
                    List<StatusInfo> list = StatusInfos[effect] as List<StatusInfo>;

                    foreach (var info in list)
                    {
                        if (info.IsPermanent() || info.Effect.IsStubborn())
                        {
                            buff.Add(info);
                        }
                    }
                }

                // Clears with clearAll, so the kept entries are terminated along with the rest
                // before they return below.
                ClearStatus(effect, true);
            }

            StatusInfos.Clear();

            // Re-adding goes through AddStatus, so each survivor gets Init again and lands in a
            // shape rebuilt from its own Params.
            foreach (var info in buff)
            {
                AddStatus(info);
            }

            CachedStatusList = null;
        }

        /// <summary>
        /// Drops every entry flagged DuringBattle and keeps the rest, using the same collect, clear
        /// and re-add pattern as ClearStatusesExcludePermanent.
        /// </summary>
        public void ClearStatusesDuringBattle()
        {
            List<StatusInfo> buff = new List<StatusInfo>();

            while (StatusInfos.Count > 0)
            {
                StatusEffect effect = StatusInfos.Keys.ToList()[0];

                if (effect.IsPerElement())
                {
                    IDictionary<SkillElement, List<StatusInfo>> map = (IDictionary<SkillElement, List<StatusInfo>>)StatusInfos[effect];

                    foreach (var pair in map)
                    {
                        foreach (var info in pair.Value)
                        {
                            // Only entries not flagged DuringBattle are kept.
                            if (!info.DuringBattle)
                            {
                                buff.Add(info);
                            }
                        }
                    }
                }
                else if (effect.IsPerStat())
                {
                    IDictionary<Parameter, List<StatusInfo>> map = (IDictionary<Parameter, List<StatusInfo>>)StatusInfos[effect];

                    foreach (var pair in map)
                    {
                        foreach (var info in pair.Value)
                        {
                            if (!info.DuringBattle)
                            {
                                buff.Add(info);
                            }
                        }
                    }
                }
                else if (effect.IsPerEssence())
                {
                    IDictionary<Essence, List<StatusInfo>> map = (IDictionary<Essence, List<StatusInfo>>)StatusInfos[effect];

                    foreach (var pair in map)
                    {
                        foreach (var info in pair.Value)
                        {
                            if (!info.DuringBattle)
                            {
                                buff.Add(info);
                            }
                        }
                    }
                }
                else
                {
                    List<StatusInfo> list = StatusInfos[effect] as List<StatusInfo>;

                    foreach (var info in list)
                    {
                        if (!info.DuringBattle)
                        {
                            buff.Add(info);
                        }
                    }
                }

                ClearStatus(effect, true);
            }

            StatusInfos.Clear();

            foreach (var info in buff)
            {
                // As in ClearStatusesExcludePermanent, survivors were terminated above and now get
                // Init again through AddStatus.
                AddStatus(info);
            }

            CachedStatusList = null;
        }

        /// <summary>
        /// With clearAll, every entry under every sub-key is terminated and the map is emptied, so
        /// the caller removes the effect.
        /// </summary>
        void ClearStatusMap<T>(IDictionary<T, List<StatusInfo>> map, bool clearAll)
        {
            if (clearAll)
            {
                foreach (var infoList in map)
                {
                    foreach (var info in infoList.Value)
                    {
                        info.Term();
                    }

                    infoList.Value.Clear();
                }

                map.Clear();
            }
            else
            {
                // Without clearAll, one call removes the oldest entry from each sub-key list. A
                // map with three sub-keys loses three entries at once.
                List<T> clearedSubTypes = new List<T>();

                foreach (var infoList in map)
                {
                    if (infoList.Value.Count > 0)
                    {
                        infoList.Value[0].Term();
                        infoList.Value.RemoveAt(0);
                    }

                    if (infoList.Value.Count == 0)
                    {
                        clearedSubTypes.Add(infoList.Key);
                    }
                }

                foreach (var clearedSubType in clearedSubTypes)
                {
                    map.Remove(clearedSubType);
                }

                if (map.Count == 0)
                {
                    map.Clear();
                }
            }

            CachedStatusList = null;
        }

        /// <summary>
        /// Flat-list counterpart of ClearStatusMap. Without clearAll it terminates and removes just
        /// the oldest entry, and an empty list is left unchanged.
        /// </summary>
        void ClearStatusList(List<StatusInfo> list, bool clearAll)
        {
            if (clearAll)
            {
                list.ForEach(item => { item.Term(); });
                list.Clear();
            }
            else
            {
                if (list.Count > 0)
                {
                    list[0].Term();
                    list.RemoveAt(0);
                }

                if (list.Count == 0)
                {
                    list.Clear();
                }
            }

            CachedStatusList = null;
        }

        /// <summary>
        /// Builds the flattened list only when the cache is null, so repeated calls between changes
        /// return the same List instance.
        /// </summary>
        public IEnumerable<StatusInfo> GetStatusList()
        {
            if (CachedStatusList == null)
            {
                CachedStatusList = StatusInfos.SelectMany(infoSet =>
                {
                    StatusEffect effect = infoSet.Key;

                    if (effect.IsPerElement() || effect.IsPerStat() || effect.IsPerEssence())
                    {
                        // The sub-key type is not known here, so the map is read through the
                        // non-generic IDictionary and its values filtered with OfType.
                        return (infoSet.Value as IDictionary).Values.OfType<List<StatusInfo>>().SelectMany(infoList => { return infoList; });
                    }

                    return infoSet.Value as IList<StatusInfo>;
                }).ToList();
            }

            return CachedStatusList;
        }

        /// <summary>
        /// Not cached and evaluated lazily, so the result reflects the statuses at the moment it is
        /// enumerated. Enumerating it while statuses change can throw.
        /// </summary>
        public IEnumerable<StatusInfo> GetStatusList(StatusEffect _effect)
        {
            return StatusInfos.Where(infoSet => { return infoSet.Key == _effect; }).SelectMany(infoSet =>
            {
                StatusEffect effect = infoSet.Key;

                if (effect.IsPerElement() || effect.IsPerStat() || effect.IsPerEssence())
                {
                    return (infoSet.Value as IDictionary).Values.OfType<List<StatusInfo>>().SelectMany(infoList => { return infoList; });
                }

                return infoSet.Value as IList<StatusInfo>;
            });
        }

        /// <summary>
        /// Lazy like GetStatusList(StatusEffect). Filtered effects contribute empty lists, and only
        /// non-permanent entries are returned.
        /// </summary>
        public IEnumerable<StatusInfo> GetTemporaryStatusList(IList<StatusEffect> includeEffects = null, IList<StatusEffect> excludeEffects = null)
        {
            return StatusInfos.SelectMany(infoSet =>
            {
                StatusEffect effect = infoSet.Key;

                if (includeEffects != null && !includeEffects.Contains(effect))
                {
                    return new List<StatusInfo>();
                }

                if (excludeEffects != null && excludeEffects.Contains(effect))
                {
                    return new List<StatusInfo>();
                }

                if (effect.IsPerElement() || effect.IsPerStat() || effect.IsPerEssence())
                {
                    return (infoSet.Value as IDictionary).Values.OfType<List<StatusInfo>>().SelectMany(infoList => { return infoList.Where(info => { return !info.IsPermanent(); }); });
                }

                return (infoSet.Value as IList<StatusInfo>).Where(info => { return !info.IsPermanent(); });
            });
        }

        /// <summary>
        /// Single-effect variant of GetTemporaryStatusList; an absent effect yields an empty
        /// sequence.
        /// </summary>
        public IEnumerable<StatusInfo> GetTemporaryStatusList(StatusEffect _effect)
        {
            return StatusInfos.Where(infoSet => { return infoSet.Key == _effect; }).SelectMany(infoSet =>
            {
                StatusEffect effect = infoSet.Key;

                if (effect.IsPerElement() || effect.IsPerStat() || effect.IsPerEssence())
                {
                    return (infoSet.Value as IDictionary).Values.OfType<List<StatusInfo>>().SelectMany(infoList => { return infoList.Where(info => { return !info.IsPermanent(); }); });
                }

                return (infoSet.Value as IList<StatusInfo>).Where(info => { return !info.IsPermanent(); });
            });
        }

        /// <summary>
        /// Resets the turn count even when the new state equals the current one.
        /// </summary>
        public void ChangeAliveState(BattleAliveState aliveState)
        {
            AliveState = aliveState;
            AliveStateTurnCount = 0;

            if (AliveState != BattleAliveState.Alive && AliveState != BattleAliveState.Flee)
            {
                //  生存・逃走以外になったら永続でない状態異常を解除
                ClearStatusesExcludePermanent();
            }
        }

        /// <summary>
        /// Counts up by whatever is passed in, with no cap and no check for negatives.
        /// </summary>
        public void TickAliveStateTurn(int turnNum)
        {
            AliveStateTurnCount += turnNum;
        }

        /// <summary>
        /// Unlike ChangeAliveState, changing the orb state leaves the statuses alone.
        /// </summary>
        public void ChangeOrbState(BattleOrbState orbState)
        {
            OrbState = orbState;
            OrbStateTurnCount = 0;
        }

        public void TickOrbStateTurn(int turnNum)
        {
            OrbStateTurnCount += turnNum;
        }

        /// <summary>
        /// Zeroes both the battle and the dungeon counters.
        /// </summary>
        public void ClearQuantityRecord()
        {
            LastDamageTaken = 0;
            LastHealTaken = 0;
            BattleTotalDamageTaken = 0;
            BattleTotalHealTaken = 0;
            BattleTimesMugged = 0;
            DungeonTotalDamageTaken = 0;
            DungeonTotalHealTaken = 0;
            DungeonTimesMugged = 0;
        }

        /// <summary>
        /// Leaves the dungeon totals alone, so they keep adding up across battles.
        /// </summary>
        public void ClearBattleQuantityRecord()
        {
            LastDamageTaken = 0;
            LastHealTaken = 0;
            BattleTotalDamageTaken = 0;
            BattleTotalHealTaken = 0;
            BattleTimesMugged = 0;
        }

        /// <summary>
        /// EssenceResonance, Weaknesses, Resistances, PartyIndex and BattlePowerAtStartAction are
        /// not written here, so after a load they keep whatever the constructor or Reinitialize
        /// gave them.
        /// </summary>
        public IDictionary GetProgressData()
        {
            IDictionary data = new Dictionary<string, object>();

            //  属性
            data.Add("essence", Essence.ToString());

            //  状態異常
            IEnumerable<StatusInfo> infoList = GetStatusList();
            // Entries are saved as one flat list. ParseProgressData rebuilds the per-sub-key
            // dictionaries through AddStatus, reading each sub-key from the entry's own Params.
            IList statusInfoData = new List<IDictionary>();

            foreach (var info in infoList)
            {
                statusInfoData.Add(info.GetProgressData());
            }

            data.Add("statusInfos", statusInfoData);

            //  生命状態
            data.Add("aliveState", AliveState.ToString());
            // The turn counts are stored as ints, while the other counters are stored as strings.
            // The parser calls ToString before int.Parse, so both forms read back.
            data.Add("aliveStateTurn", AliveStateTurnCount);

            // 玉状態
            data.Add("orbState", OrbState.ToString());
            data.Add("orbStateTurn", OrbStateTurnCount);

            //  最後に受けたダメージ
            data.Add("lastDamageTaken", LastDamageTaken.ToString());

            //  最後に受けた回復
            data.Add("lastHealTaken", LastHealTaken.ToString());

            //  戦闘中にHPがダメージを受けた合計
            data.Add("battleTotalDamageTaken", BattleTotalDamageTaken.ToString());

            //  戦闘中にHPが回復した合計
            data.Add("battleTotalHealTaken", BattleTotalHealTaken.ToString());

            //  戦闘中に盗まれた回数
            data.Add("battleTimesMugged", BattleTimesMugged.ToString());

            //  ダンジョン中にHPがダメージを受けた合計
            data.Add("dungeonTotalDamageTaken", DungeonTotalDamageTaken.ToString());

            //  ダンジョン中にHPが回復した合計
            data.Add("dungeonTotalHealTaken", DungeonTotalHealTaken.ToString());

            //  ダンジョン中に盗まれた回数
            data.Add("dungeonTimesMugged", DungeonTimesMugged.ToString());

            return data;
        }

        /// <summary>
        /// Each key is optional, and a missing or null value leaves the current field as it is.
        /// Malformed enum or number text throws from Enum.Parse or int.Parse partway through,
        /// leaving the fields read before it already set.
        /// </summary>
        public void ParseProgressData(IDictionary data)
        {
            if (data == null)
            {
                return;
            }

            //  属性
            if (data.Contains("essence") && data["essence"] != null)
            {
                Essence = (Essence)Enum.Parse(typeof(Essence), data["essence"].ToString());
            }

            //  状態異常
            if (data.Contains("statusInfos") && data["statusInfos"] != null)
            {
                IList statusInfoData = data["statusInfos"] as IList;

                // A statusInfos value that is not an IList leaves the current statuses untouched.
                if (statusInfoData != null)
                {
                    // Current entries are terminated before the saved ones are loaded, so loading
                    // replaces statuses instead of merging them.
                    ClearStatuses();

                    foreach (object statusInfoDataSet in statusInfoData)
                    {
                        StatusInfo newStatusInfo = new StatusInfo();
                        newStatusInfo.ParseProgressData(statusInfoDataSet as IDictionary);
                        // AddStatus runs Init on the parsed entry and drops it if its sub-key
                        // parameter is missing.
                        AddStatus(newStatusInfo);
                    }
                }
            }

            //  生命状態
            if (data.Contains("aliveState") && data["aliveState"] != null)
            {
                // Assigned directly rather than through ChangeAliveState, so loading a non-alive
                // state neither clears the statuses just loaded nor resets the turn count read
                // next.
                AliveState = (BattleAliveState)Enum.Parse(typeof(BattleAliveState), data["aliveState"].ToString());
            }

            if (data.Contains("aliveStateTurn") && data["aliveStateTurn"] != null)
            {
                AliveStateTurnCount = int.Parse(data["aliveStateTurn"].ToString());
            }

            // 玉状態
            if (data.Contains("orbState") && data["orbState"] != null)
            {
                OrbState = (BattleOrbState)Enum.Parse(typeof(BattleOrbState), data["orbState"].ToString());
            }

            if (data.Contains("orbStateTurn") && data["orbStateTurn"] != null)
            {
                OrbStateTurnCount = int.Parse(data["orbStateTurn"].ToString());
            }

            //  最後に受けたダメージ
            if (data.Contains("lastDamageTaken") && data["lastDamageTaken"] != null)
            {
                LastDamageTaken = int.Parse(data["lastDamageTaken"].ToString());
            }

            //  最後に受けた回復
            if (data.Contains("lastHealTaken") && data["lastHealTaken"] != null)
            {
                LastHealTaken = int.Parse(data["lastHealTaken"].ToString());
            }

            //  戦闘中にHPがダメージを受けた合計
            if (data.Contains("battleTotalDamageTaken") && data["battleTotalDamageTaken"] != null)
            {
                BattleTotalDamageTaken = int.Parse(data["battleTotalDamageTaken"].ToString());
            }

            //  戦闘中にHPが回復した合計
            if (data.Contains("battleTotalHealTaken") && data["battleTotalHealTaken"] != null)
            {
                BattleTotalHealTaken = int.Parse(data["battleTotalHealTaken"].ToString());
            }

            //  戦闘中に盗まれた回数
            if (data.Contains("battleTimesMugged") && data["battleTimesMugged"] != null)
            {
                BattleTimesMugged = int.Parse(data["battleTimesMugged"].ToString());
            }

            //  ダンジョン中にHPがダメージを受けた合計
            if (data.Contains("dungeonTotalDamageTaken") && data["dungeonTotalDamageTaken"] != null)
            {
                DungeonTotalDamageTaken = int.Parse(data["dungeonTotalDamageTaken"].ToString());
            }

            //  ダンジョン中にHPが回復した合計
            if (data.Contains("dungeonTotalHealTaken") && data["dungeonTotalHealTaken"] != null)
            {
                DungeonTotalHealTaken = int.Parse(data["dungeonTotalHealTaken"].ToString());
            }

            //  ダンジョン中に盗まれた回数
            if (data.Contains("dungeonTimesMugged") && data["dungeonTimesMugged"] != null)
            {
                DungeonTimesMugged = int.Parse(data["dungeonTimesMugged"].ToString());
            }
        }
    }
}
