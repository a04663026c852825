/*
 * Loads battle configuration from the ai/AISkills JSON text asset into static lookup tables keyed
 * by skill, item, equipment or enemy ID. It then caches skill, monster, quest and quest-chain data
 * and answers battle-logic queries from those tables. Init must run first: until it does, ID
 * checks return false, ratio getters return their fallbacks, and the data getters go to DataLoader
 * for every ID. Most effect tables keep the raw JSON lists, and each getter parses them again into
 * a fresh list of EffectInfo, so actor- and target-dependent amounts are computed at call time.
 * Amplify-by-status and induction entries are parsed once, during Init. Nested classes hold the
 * parsed regulation, mug and bonus settings.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/*
 * <summary>
 * バトルで使う汎用関数群
 * </summary>
 */

namespace Pelrania
{
    /*
     * <summary>
     * バトルで使用する
     * </summary>
     */
    public class BattleUty
    {
    ///////////////////////////////////////////////////////////////////////////////////
    //外部から呼ばれるもの
    ///////////////////////////////////////////////////////////////////////////////////

        //初期化処理
        public static void Init()
        {
            //AIスキル設定
            UnityEngine.TextAsset aiSkillSettings = DataLoader.GetAsset<UnityEngine.TextAsset>("ai/AISkills");
            // MiniJSON yields nested dictionaries and lists of objects. Every typed value below is
            // recovered by calling ToString on the stored object and parsing that text. Each cast
            // to IDictionary<string, object> or IList assumes the JSON has that shape and throws
            // InvalidCastException otherwise, which aborts the rest of Init.
            IDictionary dic = (IDictionary)MiniJSON.Json.Deserialize(aiSkillSettings.text);
            // Each top-level section is optional. A table is cleared and refilled only when its
            // key is present, so an Init call whose JSON lacks a key leaves that table as an
            // earlier call left it.
            if (dic.Contains("skillDictionary"))
            {
                g_skillDic.Clear();
                foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)dic["skillDictionary"])
                {
                    SkillGroup sg;
                    // Entries whose value does not parse as a SkillGroup are skipped, so
                    // GetSkillGroup reports None for those IDs.
                    if (solritor.Util.TryParseEnum<SkillGroup>(pair.Value.ToString(), true, out sg))
                    {
                        g_skillDic.Add(pair.Key, sg);
                    }
                }
            }
            if (dic.Contains("enemyPriorityList"))
            {
                g_priorEnemyList.Clear();
                // Order matters here because GetEnemyPriority uses each ID's list position as its
                // priority. Each element is cast to string, so a non-string element throws
                // InvalidCastException during enumeration.
                g_priorEnemyList.AddRange(((IList)dic["enemyPriorityList"]).Cast<string>());
            }
            // Every sub-key below follows the same rule as the top level: an absent sub-key keeps
            // the previous contents, and a present one replaces that table wholesale.
            if (dic.Contains("specialSkillIDs"))
            {
                IDictionary<string, object> specialSkillIDs = (IDictionary<string, object>)dic["specialSkillIDs"];
                if (specialSkillIDs.ContainsKey("precise"))
                {
                    preciseIDs.Clear();
                    // UnionWith into a HashSet drops any ID repeated in the JSON list, so
                    // duplicates are harmless in the set-based sections.
                    preciseIDs.UnionWith(((IList)specialSkillIDs["precise"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("pierce"))
                {
                    pierceIDs.Clear();
                    pierceIDs.UnionWith(((IList)specialSkillIDs["pierce"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("damageMultiply"))
                {
                    damageMultiplyIDs.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["damageMultiply"])
                    {
                        // Ratio tables map an ID to a float parsed from the value's text. A
                        // non-numeric value makes float.Parse throw and stops Init at this point.
                        damageMultiplyIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                    }
                }
                if (specialSkillIDs.ContainsKey("healMultiply"))
                {
                    healMultiplyIDs.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["healMultiply"])
                    {
                        healMultiplyIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                    }
                }
                if (specialSkillIDs.ContainsKey("bandit"))
                {
                    banditIDs.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["bandit"])
                    {
                        banditIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                    }
                }
                if (specialSkillIDs.ContainsKey("gravity"))
                {
                    gravityIDs.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["gravity"])
                    {
                        gravityIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                    }
                }
                if (specialSkillIDs.ContainsKey("assassinate"))
                {
                    assassinateIDs.Clear();
                    assassinateIDs.UnionWith(((IList)specialSkillIDs["assassinate"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("byAttack"))
                {
                    byAttackIDs.Clear();
                    byAttackIDs.UnionWith(((IList)specialSkillIDs["byAttack"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("byDefense"))
                {
                    byDefenseIDs.Clear();
                    byDefenseIDs.UnionWith(((IList)specialSkillIDs["byDefense"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("byMagic"))
                {
                    byMagicIDs.Clear();
                    byMagicIDs.UnionWith(((IList)specialSkillIDs["byMagic"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("doubleEdged"))
                {
                    doubleEdgedIDs.Clear();
                    // doubleEdged accepts two shapes. A plain list of IDs gives each one a fixed
                    // ratio of 25; an object maps each ID to its own ratio. Any other shape leaves
                    // the table empty after the Clear above.
                    if (specialSkillIDs["doubleEdged"] is IList)
                    {
                        foreach (string name in ((IList)specialSkillIDs["doubleEdged"]).Cast<string>())
                        {
                            doubleEdgedIDs.Add(name, 25.0f);
                        }
                    }
                    else if (specialSkillIDs["doubleEdged"] is IDictionary)
                    {
                        foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["doubleEdged"])
                        {
                            doubleEdgedIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                        }
                    }
                }
                if (specialSkillIDs.ContainsKey("selfDestruct"))
                {
                    selfDestructIDs.Clear();
                    selfDestructIDs.UnionWith(((IList)specialSkillIDs["selfDestruct"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("drain"))
                {
                    drainIDs.Clear();
                    // drain, like drainShare below, takes either a list of IDs that all get 100 or
                    // an ID-to-ratio object. With the list form, GetDrainAbsorptionRatio returns
                    // 100 for every listed ID.
                    if (specialSkillIDs["drain"] is IList)
                    {
                        foreach (string name in ((IList)specialSkillIDs["drain"]).Cast<string>())
                        {
                            drainIDs.Add(name, 100.0f);
                        }
                    }
                    else if (specialSkillIDs["drain"] is IDictionary)
                    {
                        foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["drain"])
                        {
                            drainIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                        }
                    }
                }
                if (specialSkillIDs.ContainsKey("drainShare"))
                {
                    drainShareIDs.Clear();
                    // Same two shapes as drain: list entries default to 100, object entries carry
                    // their own ratio, and any other shape leaves the table empty.
                    if (specialSkillIDs["drainShare"] is IList)
                    {
                        foreach (string name in ((IList)specialSkillIDs["drainShare"]).Cast<string>())
                        {
                            drainShareIDs.Add(name, 100.0f);
                        }
                    }
                    else if (specialSkillIDs["drainShare"] is IDictionary)
                    {
                        foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["drainShare"])
                        {
                            drainShareIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                        }
                    }
                }
                if (specialSkillIDs.ContainsKey("share"))
                {
                    shareIDs.Clear();
                    // Unlike drain, share accepts only the ID-to-ratio object form; a list here
                    // fails the cast.
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["share"])
                    {
                        shareIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                    }
                }
                if (specialSkillIDs.ContainsKey("revive"))
                {
                    reviveIDs.Clear();
                    reviveIDs.UnionWith(((IList)specialSkillIDs["revive"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("doubleStatus"))
                {
                    doubleStatusIDs.Clear();
                    doubleStatusIDs.UnionWith(((IList)specialSkillIDs["doubleStatus"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("changeStatusDuration"))
                {
                    changeStatusDurationIDs.Clear();
                    changeStatusDurationIDs.UnionWith(((IList)specialSkillIDs["changeStatusDuration"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("coverDamageReduction"))
                {
                    coverDamageReductionIDs.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["coverDamageReduction"])
                    {
                        coverDamageReductionIDs.Add(pair.Key, float.Parse(pair.Value.ToString()));
                    }
                }
                if (specialSkillIDs.ContainsKey("mug"))
                {
                    mugIDs.Clear();
                    mugIDs.UnionWith(((IList)specialSkillIDs["mug"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("escape"))
                {
                    escapeIDs.Clear();
                    escapeIDs.UnionWith(((IList)specialSkillIDs["escape"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("flee"))
                {
                    fleeIDs.Clear();
                    fleeIDs.UnionWith(((IList)specialSkillIDs["flee"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("cutOff"))
                {
                    cutOffIDs.Clear();
                    cutOffIDs.UnionWith(((IList)specialSkillIDs["cutOff"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("targetLight"))
                {
                    targetLightIDs.Clear();
                    targetLightIDs.UnionWith(((IList)specialSkillIDs["targetLight"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("targetDark"))
                {
                    targetDarkIDs.Clear();
                    targetDarkIDs.UnionWith(((IList)specialSkillIDs["targetDark"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("selectableInBind"))
                {
                    selectableInBindIDs.Clear();
                    selectableInBindIDs.UnionWith(((IList)specialSkillIDs["selectableInBind"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("selectableInConfusion"))
                {
                    selectableInConfusionIDs.Clear();
                    selectableInConfusionIDs.UnionWith(((IList)specialSkillIDs["selectableInConfusion"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("traceAlly"))
                {
                    traceAllyIDs.Clear();
                    traceAllyIDs.UnionWith(((IList)specialSkillIDs["traceAlly"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("traceEnemy"))
                {
                    traceEnemyIDs.Clear();
                    traceEnemyIDs.UnionWith(((IList)specialSkillIDs["traceEnemy"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("traceWhole"))
                {
                    traceWholeIDs.Clear();
                    traceWholeIDs.UnionWith(((IList)specialSkillIDs["traceWhole"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("sealAlly"))
                {
                    sealAllyIDs.Clear();
                    sealAllyIDs.UnionWith(((IList)specialSkillIDs["sealAlly"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("sealEnemy"))
                {
                    sealEnemyIDs.Clear();
                    sealEnemyIDs.UnionWith(((IList)specialSkillIDs["sealEnemy"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("sealWhole"))
                {
                    sealWholeIDs.Clear();
                    sealWholeIDs.UnionWith(((IList)specialSkillIDs["sealWhole"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("advanceTurnToLimit"))
                {
                    advanceTurnToLimitIDs.Clear();
                    advanceTurnToLimitIDs.UnionWith(((IList)specialSkillIDs["advanceTurnToLimit"]).Cast<string>());
                }
                if (specialSkillIDs.ContainsKey("standardRevive"))
                {
                    // Only a single ID is kept. When the key is absent, the previous value stays,
                    // and that value starts as an empty string.
                    standardReviveID = specialSkillIDs["standardRevive"].ToString();
                }
                if (specialSkillIDs.ContainsKey("sameName"))
                {
                    sameNameIDs.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["sameName"])
                    {
                        // Every key gets a set, even when its value is not a list, in which case
                        // the set is empty. The key only names the group: GetSameNameSkillIDs
                        // searches set contents, not keys, so an ID must appear inside a list to
                        // be matched.
                        List<string> skillSet = new List<string>();
                        if (pair.Value is IList)
                        {
                            skillSet.AddRange(((IList)pair.Value).Cast<string>());
                        }
                        sameNameIDs.Add(pair.Key, skillSet);
                    }
                }
                if (specialSkillIDs.ContainsKey("elementForStatus"))
                {
                    elementForStatusIDs.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["elementForStatus"])
                    {
                        SkillElement se;
                        // IDs whose element name does not parse are left out, so
                        // GetSkillElementForStatus returns None for them.
                        if (solritor.Util.TryParseEnum<SkillElement>(pair.Value.ToString(), true, out se))
                        {
                            elementForStatusIDs.Add(pair.Key, se);
                        }
                    }
                }
                if (specialSkillIDs.ContainsKey("amplifyByStatus"))
                {
                    amplifyByStatusIDs.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["amplifyByStatus"])
                    {
                        List<AmplifyByStatusInfo> amplifyByStatusInfo = new List<AmplifyByStatusInfo>();
                        // Amplify entries are parsed once here. A non-list value gives an empty
                        // list, which still makes IsAmplifyByStatusSkillID true while adding
                        // nothing to the ratio.
                        ParseAmplifyByStatusEffects(amplifyByStatusInfo, pair.Value as IList);
                        amplifyByStatusIDs.Add(pair.Key, amplifyByStatusInfo);
                    }
                }
                if (specialSkillIDs.ContainsKey("absorbParameterEffect"))
                {
                    absorbParameterEffect.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["absorbParameterEffect"])
                    {
                        // This and the following effect tables store the raw JSON value unparsed.
                        // The matching getter rebuilds EffectInfo objects from it on every call.
                        absorbParameterEffect.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("mergeParameterEffect"))
                {
                    mergeParameterEffect.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["mergeParameterEffect"])
                    {
                        mergeParameterEffect.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("additionalEffectPreOnActor"))
                {
                    additionalEffectPreOnActor.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["additionalEffectPreOnActor"])
                    {
                        additionalEffectPreOnActor.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("additionalEffectPostOnActor"))
                {
                    additionalEffectPostOnActor.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["additionalEffectPostOnActor"])
                    {
                        additionalEffectPostOnActor.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("additionalEffectHitOnTarget"))
                {
                    additionalEffectHitOnTarget.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["additionalEffectHitOnTarget"])
                    {
                        additionalEffectHitOnTarget.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("fireCoverEffectOnOpponent"))
                {
                    fireCoverEffectOnOpponent.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["fireCoverEffectOnOpponent"])
                    {
                        fireCoverEffectOnOpponent.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("rageEffectOnSelf"))
                {
                    rageEffectOnSelf.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["rageEffectOnSelf"])
                    {
                        rageEffectOnSelf.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("toxinEffectHitOnTarget"))
                {
                    toxinEffectHitOnTarget.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["toxinEffectHitOnTarget"])
                    {
                        toxinEffectHitOnTarget.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("iceAuraInductionEffectHitOnTarget"))
                {
                    iceAuraInductionEffectHitOnTarget.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["iceAuraInductionEffectHitOnTarget"])
                    {
                        iceAuraInductionEffectHitOnTarget.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("echoEffectOnSelf"))
                {
                    echoEffectOnSelf.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["echoEffectOnSelf"])
                    {
                        echoEffectOnSelf.Add(pair.Key, pair.Value);
                    }
                }
                if (specialSkillIDs.ContainsKey("inductionEffect"))
                {
                    inductionEffect.Clear();
                    // Both induction tables are cleared together because inductionTimingEffect is
                    // derived from inductionEffect. Rebuilding one alone would leave timing
                    // entries for skills no longer configured.
                    inductionTimingEffect.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)specialSkillIDs["inductionEffect"])
                    {
                        inductionEffect.Add(pair.Key, pair.Value);
                        // The value must be a list. Elements that fail ParseInductionEffect are
                        // dropped from the timing table, but the raw entry above still makes
                        // IsInductionEffectSkillID true for the skill.
                        foreach (object obj in (IList)pair.Value)
                        {
                            InductionInfo info = ParseInductionEffect(obj as IDictionary<string, object>, pair.Key);
                            if (info != null)
                            {
                                // Entries are filed under the timing GetTiming returns, and a
                                // bucket is created on first use. GetInductionEffectByTiming can
                                // then return every matching entry across all skills without
                                // scanning.
                                InductionTiming timing = (InductionTiming)info.GetTiming();
                                if (inductionTimingEffect.ContainsKey(timing))
                                {
                                    inductionTimingEffect[timing].Add(info);
                                }
                                else
                                {
                                    inductionTimingEffect.Add(timing, new List<InductionInfo>() { info });
                                }
                            }
                        }
                    }
                }
            }
            if (dic.Contains("battleRegulation"))
            {
                // ParseData ignores a null argument, so a section that is not an object keeps the
                // regulation's current values. Otherwise the regulation resets to its defaults
                // before applying keys.
                battleRegulation.ParseData(dic["battleRegulation"] as IDictionary);
            }
            if (dic.Contains("battleLeagueRegulation"))
            {
                battleLeagueRegulation.ParseData(dic["battleLeagueRegulation"] as IDictionary);
            }
            if (dic.Contains("consumableEffect"))
            {
                consumableEffect.Clear();
                // Keyed by consumable ID rather than skill ID; the raw value is parsed later by
                // GetConsumableEffect.
                foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)dic["consumableEffect"])
                {
                    consumableEffect.Add(pair.Key, pair.Value);
                }
            }
            if ( dic.Contains( "specialEquipmentIDs" ) )
            {
                // This section and specialEnemyIDs below follow the same present-key-replaces rule
                // as specialSkillIDs.
                IDictionary<string,object> specialEquipmentIDs = (IDictionary<string,object> )dic[ "specialEquipmentIDs" ];
                if ( specialEquipmentIDs.ContainsKey( "faceCovering" ) )
                {
                    faceCoveringIDs.Clear();
                    faceCoveringIDs.UnionWith( ((IList)specialEquipmentIDs[ "faceCovering" ]).Cast<string>() );
                }
            }
            if ( dic.Contains( "specialEnemyIDs" ) )
            {
                IDictionary<string,object> specialEnemyIDs = (IDictionary<string,object> )dic[ "specialEnemyIDs" ];
                if ( specialEnemyIDs.ContainsKey( "resourceSharing" ) )
                {
                    resourceSharingEnemyIDs.Clear();
                    foreach ( KeyValuePair<string,object> pair in ( IDictionary<string,object> )specialEnemyIDs[ "resourceSharing" ] )
                    {
                        // Built the same way as sameName: every key gets a set, possibly empty,
                        // and lookups search the set contents.
                        List<string> enemySet = new List<string>();
                        if ( pair.Value is IList )
                        {
                            enemySet.AddRange( ( ( IList )pair.Value ).Cast<string>() );
                        }
                        resourceSharingEnemyIDs.Add( pair.Key, enemySet );
                    }
                }
            }
            // The helper initializers and the three cache loads run only after every JSON table is
            // filled, and they are reached only if no earlier parse or cast has thrown.
            PlayerDataHelper.InitData();
            TownDataHelper.InitData();
            QuestDataHelper.InitCondition();
            // Until these loads complete, GetSkillData, GetMonsterData, GetQuestData and
            // GetQuestChainData fall back to DataLoader for every ID.
            LoadSkillData();
            LoadMonsterData();
            LoadQuestData();
        }

        //スキルデータ読み込み
        public static void LoadSkillData()
        {
            IList<SkillData> skills = DataLoader.GetDataAll<SkillData>();
            g_skillDataDic.Clear();
            foreach (SkillData skill in skills)
            {
                // IDs rejected by IsValidID are not cached, but GetSkillData still serves them
                // through DataLoader. A valid ID that appears twice makes Dictionary.Add throw
                // ArgumentException.
                if (!SkillData.IsValidID(skill.ID))
                {
                    continue;
                }
                g_skillDataDic.Add(skill.ID, skill);
            }
        }
        //スキルデータ取得
        public static SkillData GetSkillData(string skillID)
        {
            if (g_skillDataDic.ContainsKey(skillID))
            {
                return g_skillDataDic[skillID];
            }
            // A cache miss falls back to DataLoader. This covers IDs filtered out by IsValidID and
            // any lookup made before LoadSkillData has run.
            return DataLoader.GetData<SkillData>(skillID);
        }
        //モンスターデータ読み込み
        public static void LoadMonsterData()
        {
            IList<MonsterData> monsters = DataLoader.GetDataAll<MonsterData>();
            g_monsterDataDic.Clear();
            foreach (MonsterData monster in monsters)
            {
                // Same filtering as LoadSkillData; a repeated valid monster ID makes Add throw.
                if (!MonsterData.IsValidID(monster.ID))
                {
                    continue;
                }
                g_monsterDataDic.Add(monster.ID, monster);
            }
        }
        //モンスターデータ取得
        public static MonsterData GetMonsterData(string monsterID)
        {
            if (g_monsterDataDic.ContainsKey(monsterID))
            {
                return g_monsterDataDic[monsterID];
            }
            // Falls back to DataLoader on a miss, as GetSkillData does.
            return DataLoader.GetData<MonsterData>(monsterID);
        }
        //クエストデータ読み込み
        public static void LoadQuestData()
        {
            IList<QuestData> quests = DataLoader.GetDataAll<QuestData>();
            g_questDataDic.Clear();
            foreach (QuestData quest in quests)
            {
                // Quests and chains are filtered by their own IsValidID checks before caching, and
                // each cache is cleared first so repeated loads do not hit duplicate-key errors.
                if (!QuestData.IsValidID(quest.ID))
                {
                    continue;
                }
                g_questDataDic.Add(quest.ID, quest);
            }
            IList<QuestChainData> questChains = DataLoader.GetDataAll<QuestChainData>();
            g_questChainDataDic.Clear();
            foreach (QuestChainData questChain in questChains)
            {
                if (!QuestChainData.IsValidID(questChain.ID))
                {
                    continue;
                }
                g_questChainDataDic.Add(questChain.ID, questChain);
            }
            // Builds the reverse quest-to-chain table by scanning every chain's quest list for
            // each quest, so the cost is the number of quests times the total chain entries. There
            // is no break, so when a quest belongs to several chains the one enumerated last wins:
            // quest Q listed in chain A and then chain B maps to B.
            g_questToQuestChainDic.Clear();
            foreach (string questID in g_questDataDic.Keys)
            {
                string questChainID = null;
                foreach (KeyValuePair<string, QuestChainData> pair in g_questChainDataDic)
                {
                    string questChainIDc = pair.Key;
                    QuestChainData questChain = pair.Value;
                    // Null chains or chains without a quest list are skipped.
                    if (questChain != null && questChain.Quests != null)
                    {
                        foreach (string questIDc in questChain.Quests)
                        {
                            if (questIDc == questID)
                            {
                                questChainID = questChainIDc;
                            }
                        }
                    }
                }
                // Quests found in no chain get no entry, so GetQuestChainIDByQuestID takes its
                // slow path for them.
                if (!String.IsNullOrEmpty(questChainID))
                {
                    g_questToQuestChainDic.Add(questID, questChainID);
                }
            }
        }
        //クエストデータ取得
        public static QuestData GetQuestData(string questID)
        {
            if (g_questDataDic.ContainsKey(questID))
            {
                return g_questDataDic[questID];
            }
            // Falls back to DataLoader on a miss.
            return DataLoader.GetData<QuestData>(questID);
        }
        //クエストチェインデータ取得
        public static QuestChainData GetQuestChainData(string questChainID)
        {
            if (g_questChainDataDic.ContainsKey(questChainID))
            {
                return g_questChainDataDic[questChainID];
            }
            // Falls back to DataLoader on a miss.
            return DataLoader.GetData<QuestChainData>(questChainID);
        }
        //クエスチェインIDをクエストIDから取得
        public static string GetQuestChainIDByQuestID(string questID)
        {
            // Cached quests answer immediately from the table LoadQuestData built; any other ID
            // falls through to a full scan through DataLoader.
            if (g_questToQuestChainDic.ContainsKey(questID))
            {
                return g_questToQuestChainDic[questID];
            }
            // An empty ID that was not cached returns null before any scan.
            if (String.IsNullOrEmpty(questID))
            {
                return null;
            }
            string questChainID = null;
            List<string> questChainIDList = DataLoader.GetIDList<QuestChainData>();
            if (questChainIDList != null)
            {
                // This scan returns the first chain in DataLoader's ID list that contains the
                // quest. The result is not cached, so repeated calls for the same uncached quest
                // repeat the whole scan.
                foreach (string questChainIDc in questChainIDList)
                {
                    QuestChainData questChain = DataLoader.GetData<QuestChainData>(questChainIDc);
                    if (questChain != null && questChain.Quests != null)
                    {
                        foreach (string questIDc in questChain.Quests)
                        {
                            if (questIDc == questID)
                            {
                                return questChainIDc;
                            }
                        }
                    }
                }
            }
            // Reached only when no chain lists the quest, so this returns null.
            return questChainID;
        }

        //スキルグループ取得
        public static SkillGroup GetSkillGroup(string skillID)
        {
            // IDs not in the skillDictionary section, including those whose group failed to parse,
            // map to SkillGroup.None.
            if (g_skillDic.ContainsKey(skillID))
            {
                return g_skillDic[skillID];
            }
            return SkillGroup.None;
        }
        //スキルグループ判定
        public static bool IsSkillGroupSkillID(string skillID, SkillGroup skillGroup)
        {
            return GetSkillGroup(skillID) == skillGroup;
        }
        //スキルファミリー取得
        public static SkillFamily GetSkillFamily(string skillID)
        {
            // Revive is tested before CutOff, so an ID present in both sets is reported as Revive.
            if (IsReviveSkillID(skillID))
            {
                return SkillFamily.Revive;
            }
            if (IsCutOffSkillID(skillID))
            {
                return SkillFamily.CutOff;
            }
            return SkillFamily.None;
        }
        //スキルファミリー判定
        public static bool IsSkillFamilySkillID(string skillID, SkillFamily skillFamily)
        {
            return GetSkillFamily(skillID) == skillFamily;
        }
        //スキルタイプ判定
        public static bool IsUsableAsSkillTypeSkillID(string skillID, SkillType skillType)
        {
            // Unknown skills give false. A known skill matches its own type, Debuff and Status are
            // accepted for each other, and a mug skill also qualifies as Attack. A Status skill
            // queried as Debuff gives true; a Debuff skill queried as Attack gives false unless it
            // is in the mug set.
            SkillData skill = GetSkillData(skillID);
            if (skill == null)
            {
                return false;
            }
            if (skill.Type == skillType)
            {
                return true;
            }
            if (skill.Type == SkillType.Debuff && skillType == SkillType.Status)
            {
                return true;
            }
            if (skill.Type == SkillType.Status && skillType == SkillType.Debuff)
            {
                return true;
            }
            if (IsMugSkillID(skillID) && skillType == SkillType.Attack)
            {
                return true;
            }
            return false;
        }
        //部位命中判定
        public static bool IsPreciseSkillID(string skillID)
        {
            return preciseIDs.Contains(skillID);
        }
        //防御無効判定
        public static bool IsPierceSkillID(string skillID)
        {
            return pierceIDs.Contains(skillID);
        }
        //ダメージ倍率スキル判定
        public static bool IsDamageMultiplySkillID(string skillID)
        {
            return damageMultiplyIDs.ContainsKey(skillID);
        }
        //ダメージ倍率取得
        public static float GetDamageMultiplyRatio(string skillID)
        {
            // Unlisted skills get 100. The heal and bandit getters share this fallback, while
            // gravity, drain and the other ratio getters fall back to 0; the matching Is check
            // tells an unlisted skill from one configured at the fallback value.
            if (damageMultiplyIDs.ContainsKey(skillID))
            {
                return damageMultiplyIDs[skillID];
            }
            return 100.0f;
        }
        //回復倍率スキル判定
        public static bool IsHealMultiplySkillID(string skillID)
        {
            return healMultiplyIDs.ContainsKey(skillID);
        }
        //回復倍率取得
        public static float GetHealMultiplyRatio(string skillID)
        {
            if (healMultiplyIDs.ContainsKey(skillID))
            {
                return healMultiplyIDs[skillID];
            }
            // Falls back to 100 for unlisted skills, as the damage ratio does.
            return 100.0f;
        }
        //盗賊スキル判定
        public static bool IsBanditSkillID(string skillID)
        {
            return banditIDs.ContainsKey(skillID);
        }
        //盗賊スキル倍率取得
        public static float GetBanditRatio(string skillID)
        {
            if (banditIDs.ContainsKey(skillID))
            {
                return banditIDs[skillID];
            }
            // Falls back to 100 for unlisted skills.
            return 100.0f;
        }
        //重力スキル判定
        public static bool IsGravitySkillID(string skillID)
        {
            return gravityIDs.ContainsKey(skillID);
        }
        //重力スキルダメージ割合取得
        public static float GetGravityDamageRatio(string skillID)
        {
            if (gravityIDs.ContainsKey(skillID))
            {
                return gravityIDs[skillID];
            }
            // Falls back to 0 rather than 100.
            return 0.0f;
        }
        //アサシネイトスキル判定
        public static bool IsAssassinateSkillID(string skillID)
        {
            return assassinateIDs.Contains(skillID);
        }
        //対物スキル判定
        public static bool IsByAttackSkillID(string skillID)
        {
            return byAttackIDs.Contains(skillID);
        }
        //対物防御スキル判定
        public static bool IsByDefenseSkillID(string skillID)
        {
            return byDefenseIDs.Contains(skillID);
        }
        //対魔スキル判定
        public static bool IsByMagicSkillID(string skillID)
        {
            return byMagicIDs.Contains(skillID);
        }
        //相打スキル判定
        public static bool IsDoubleEdgedSkillID(string skillID)
        {
            return doubleEdgedIDs.ContainsKey(skillID);
        }
        //相打スキルダメージ割合取得
        public static float GetDoubleEdgedActorDamageRatio(string skillID)
        {
            // A doubleEdged ID loaded from the list form returns 25 here; an unlisted skill
            // returns 0.
            if (doubleEdgedIDs.ContainsKey(skillID))
            {
                return doubleEdgedIDs[skillID];
            }
            return 0.0f;
        }
        //自爆スキル判定
        public static bool IsSelfDestructSkillID(string skillID)
        {
            return selfDestructIDs.Contains(skillID);
        }
        //吸収スキル判定
        public static bool IsDrainSkillID(string skillID)
        {
            return drainIDs.ContainsKey(skillID);
        }
        //吸収スキル吸収割合取得
        public static float GetDrainAbsorptionRatio(string skillID)
        {
            // A drain ID loaded from the list form returns 100 here; an unlisted skill returns 0.
            if (drainIDs.ContainsKey(skillID))
            {
                return drainIDs[skillID];
            }
            return 0.0f;
        }
        //吸収分配スキル判定
        public static bool IsDrainShareSkillID(string skillID)
        {
            return drainShareIDs.ContainsKey(skillID);
        }
        //吸収分配スキル吸収割合取得
        public static float GetDrainShareAbsorptionRatio(string skillID)
        {
            if (drainShareIDs.ContainsKey(skillID))
            {
                // List-form drainShare IDs return 100, dictionary-form IDs their own value, and
                // unlisted skills 0.
                return drainShareIDs[skillID];
            }
            return 0.0f;
        }
        //さすけねスキル判定
        public static bool IsShareSkillID(string skillID)
        {
            return shareIDs.ContainsKey(skillID);
        }
        //さすけねスキル消費割合取得
        public static float GetShareConsumptionRatio(string skillID)
        {
            if (shareIDs.ContainsKey(skillID))
            {
                return shareIDs[skillID];
            }
            // Falls back to 0; share only has the dictionary form, so every listed ID carries an
            // explicit ratio.
            return 0.0f;
        }
        //復活スキル判定
        public static bool IsReviveSkillID(string skillID)
        {
            return reviveIDs.Contains(skillID);
        }
        /// <summary>
        /// Returns the single ID from specialSkillIDs.standardRevive, or an empty string when Init
        /// never set it.
        /// </summary>
        public static string GetStandardReviveSkillID()
        {
            return standardReviveID;
        }
        //状態倍化スキル判定
        public static bool IsDoubleStatusSkillID(string skillID)
        {
            return doubleStatusIDs.Contains(skillID);
        }
        //状態時間変化スキル判定
        public static bool IsChangeStatusDurationSkillID(string skillID)
        {
            return changeStatusDurationIDs.Contains(skillID);
        }
        //かばうダメージ軽減スキル判定
        public static bool IsCoverDamageReductionSkillID(string skillID)
        {
            return coverDamageReductionIDs.ContainsKey(skillID);
        }
        //かばうダメージ軽減スキル倍率取得
        public static float GetCoverDamageReductionRatio(string skillID)
        {
            if (coverDamageReductionIDs.ContainsKey(skillID))
            {
                return coverDamageReductionIDs[skillID];
            }
            // Falls back to 0 for skills not in the coverDamageReduction section.
            return 0.0f;
        }
        //ぬすむスキル判定
        public static bool IsMugSkillID(string skillID)
        {
            return mugIDs.Contains(skillID);
        }
        //にげるスキル判定
        public static bool IsEscapeSkillID(string skillID)
        {
            return escapeIDs.Contains(skillID);
        }
        //どろんスキル判定
        public static bool IsFleeSkillID(string skillID)
        {
            return fleeIDs.Contains(skillID);
        }
        //きりすてスキル判定
        public static bool IsCutOffSkillID(string skillID)
        {
            return cutOffIDs.Contains(skillID);
        }
        //光対象判定
        public static bool IsTargetLightSkillID(string skillID)
        {
            return targetLightIDs.Contains(skillID);
        }
        //闇対象判定
        public static bool IsTargetDarkSkillID(string skillID)
        {
            return targetDarkIDs.Contains(skillID);
        }
        //束縛時使用可能スキル判定
        public static bool IsSelectableInBindSkillID(string skillID)
        {
            return selectableInBindIDs.Contains(skillID);
        }
        //混乱時使用可能スキル判定
        public static bool IsSelectableInConfusionSkillID(string skillID)
        {
            return selectableInConfusionIDs.Contains(skillID);
        }
        //選択可能なスキルか判定
        public static bool IsSelectableSkillID(string skillID, IBattleActor actor)
        {
            // Checks run in this order: a missing actor or status rejects first, then anything not
            // Alive, then Bind unless the skill is in the bind list, then Confusion unless it is
            // in the confusion list. An actor that is both bound and confused needs the skill in
            // both lists.
            if (actor == null || actor.GetBattleStatus() == null)
            {
                return false;
            }
            //戦闘不能は使用不可
            if (actor.GetBattleStatus().AliveState != BattleAliveState.Alive)
            {
                return false;
            }
            //束縛中で使用可能スキル対象外は使用不可
            if (actor.GetBattleStatus().HasStatus(StatusEffect.Bind) && !IsSelectableInBindSkillID(skillID))
            {
                return false;
            }
            //混乱中で使用可能スキル対象外は使用不可
            if (actor.GetBattleStatus().HasStatus(StatusEffect.Confusion) && !IsSelectableInConfusionSkillID(skillID))
            {
                return false;
            }
            return true;
        }
        //操作対象判定
        public static bool IsTraceAllySkillID(string skillID)
        {
            return traceAllyIDs.Contains(skillID);
        }
        public static bool IsTraceEnemySkillID(string skillID)
        {
            return traceEnemyIDs.Contains(skillID);
        }
        public static bool IsTraceWholeSkillID(string skillID)
        {
            return traceWholeIDs.Contains(skillID);
        }
        public static bool IsTraceSkillID(string skillID)
        {
            // True when the ID is in any of the three trace sets.
            return IsTraceAllySkillID(skillID) || IsTraceEnemySkillID(skillID) || IsTraceWholeSkillID(skillID);
        }
        //封印スキル判定
        public static bool IsSealAllySkillID(string skillID)
        {
            return sealAllyIDs.Contains(skillID);
        }
        public static bool IsSealEnemySkillID(string skillID)
        {
            return sealEnemyIDs.Contains(skillID);
        }
        public static bool IsSealWholeSkillID(string skillID)
        {
            return sealWholeIDs.Contains(skillID);
        }
        public static bool IsSealSkillID(string skillID)
        {
            // True when the ID is in any of the three seal sets.
            return IsSealAllySkillID(skillID) || IsSealEnemySkillID(skillID) || IsSealWholeSkillID(skillID);
        }
        //ターンを進めてリミットにするスキル判定
        public static bool IsAdvanceTurnToLimitSkillID(string skillID)
        {
            return advanceTurnToLimitIDs.Contains(skillID);
        }
        //ターンを操作するスキル判定
        public static bool IsManipulateTurnSkillID(string skillID)
        {
            // Only the advance-turn-to-limit set counts as turn manipulation.
            return IsAdvanceTurnToLimitSkillID(skillID);
        }
        //同名として扱われるスキルIDセット取得
        public static IList<string> GetSameNameSkillIDs(string skillID)
        {
            // A linear scan over every group returns the first list that contains the ID. The
            // stored list itself is returned, not a copy, so a caller that modifies it changes the
            // table. The result is null when the ID is in no group.
            foreach (KeyValuePair<string,object> pair in sameNameIDs)
            {
                IList<string> skillSet = pair.Value as IList<string>;
                if (skillSet != null && skillSet.Contains(skillID))
                {
                    return skillSet;
                }
            }
            return null;
        }
        //同名スキルIDか判定
        public static bool IsSameNameSkillID(string skillID, string skillID2)
        {
            // Identical IDs always count as the same name, even when neither belongs to a group.
            // Otherwise skillID2 must sit in the first group found for skillID.
            if (skillID == skillID2)
            {
                return true;
            }
            IList<string> skillSet = GetSameNameSkillIDs(skillID);
            return (skillSet != null && skillSet.Contains(skillID2));
        }
        //状態からスキル属性判定
        public static bool IsElementForStatusSkillID(string skillID)
        {
            return elementForStatusIDs.ContainsKey(skillID);
        }
        //状態からスキル属性取得
        public static SkillElement GetSkillElementForStatus(string skillID)
        {
            if (elementForStatusIDs.ContainsKey(skillID))
            {
                return elementForStatusIDs[skillID];
            }
            // Unlisted IDs give SkillElement.None.
            return SkillElement.None;
        }
        //状態で増幅されるスキル判定
        public static bool IsAmplifyByStatusSkillID(string skillID)
        {
            return amplifyByStatusIDs.ContainsKey(skillID);
        }
        //状態による増幅スキルダメージ割合取得
        public static float GetAmplifyByStatusDamageRatio(string skillID, IBattleActor actor = null, IBattleActor target = null)
        {
            // Starts from 100 and, for each configured entry, adds value_ times what
            // GetStatusTypeNum returns for the chosen side and filters. Entries for a side whose
            // argument is null add nothing. One Actor entry with value 10 and an actor reporting 3
            // gives 100 + 10 * 3 = 130; a negative value lowers the ratio.
            float ratio = 100.0f;
            if (amplifyByStatusIDs.ContainsKey(skillID))
            {
                foreach (AmplifyByStatusInfo info in amplifyByStatusIDs[skillID])
                {
                    if (info.subject_ == EffectSubject.Actor && actor != null)
                    {
                        ratio += info.value_ * actor.GetBattleStatus().GetStatusTypeNum(info.checkGood_, info.good_, info.checkTemporary_, info.temporary_);
                    }
                    if (info.subject_ == EffectSubject.Target && target != null)
                    {
                        ratio += info.value_ * target.GetBattleStatus().GetStatusTypeNum(info.checkGood_, info.good_, info.checkTemporary_, info.temporary_);
                    }
                }
            }
            return ratio;
        }
        //パラメータ取込スキル判定
        public static bool IsAbsorbParameterEffectSkillID(string skillID)
        {
            return absorbParameterEffect.ContainsKey(skillID);
        }
        //パラメータ取込時効果取得
        public static IList<EffectInfo> GetAbsorbParameterEffect(string skillID, IBattleActor target, bool onActor)
        {
            // Builds a new list on each call from the raw JSON. target is required because the
            // effect value is computed from the target's current parameter, and a null target
            // yields an empty list.
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (absorbParameterEffect.ContainsKey(skillID))
            {
                ParseAbsorbParameterEffects(effectList, absorbParameterEffect[skillID] as IList, skillID, target, onActor);
            }
            return effectList;
        }
        //パラメータ山分けスキル判定
        public static bool IsMergeParameterEffectSkillID(string skillID)
        {
            return mergeParameterEffect.ContainsKey(skillID);
        }
        //パラメータ山分け時効果取得
        public static IList<EffectInfo> GetMergeParameterEffect(string skillID, IBattleActor target, bool onActor)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            // Merge effects exist only on the actor side: with onActor false the list is always
            // empty, even for a configured skill. They reuse the absorb parser, so the actor gains
            // ParamUp on dstStat sized from the target's srcStat.
            if (mergeParameterEffect.ContainsKey(skillID) && onActor)
            {
                ParseAbsorbParameterEffects(effectList, mergeParameterEffect[skillID] as IList, skillID, target, onActor);
            }
            return effectList;
        }
        //発動者への直前付加効果判定
        public static bool IsAdditionalEffectPreOnActorSkillID(string skillID)
        {
            return additionalEffectPreOnActor.ContainsKey(skillID);
        }
        //発動者への直前付加効果取得
        public static IList<EffectInfo> GetAdditionalEffectPreOnActor(string skillID)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (additionalEffectPreOnActor.ContainsKey(skillID))
            {
                // Parsed without an actor or target, so an entry that sizes its value from
                // qtySubject and qtyType gets 0 from GetQuantityByActorAndQuantityType.
                ParseEffects(effectList, additionalEffectPreOnActor[skillID] as IList, skillID);
            }
            return effectList;
        }
        //発動者への直後付加効果判定
        public static bool IsAdditionalEffectPostOnActorSkillID(string skillID)
        {
            return additionalEffectPostOnActor.ContainsKey(skillID);
        }
        //発動者への直後付加効果取得
        public static IList<EffectInfo> GetAdditionalEffectPostOnActor(string skillID)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (additionalEffectPostOnActor.ContainsKey(skillID))
            {
                // Same parse as the pre-action effects, also without an actor or target.
                ParseEffects(effectList, additionalEffectPostOnActor[skillID] as IList, skillID);
            }
            return effectList;
        }
        //対象への命中付加効果判定
        public static bool IsAdditionalEffectHitOnTargetSkillID(string skillID)
        {
            return additionalEffectHitOnTarget.ContainsKey(skillID);
        }
        //対象への命中付加効果取得
        public static IList<EffectInfo> GetAdditionalEffectHitOnTarget(string skillID, IBattleActor actor = null, IBattleActor target = null)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (additionalEffectHitOnTarget.ContainsKey(skillID))
            {
                // Actor and target are forwarded, so quantity-based values can be read from either
                // side at the moment this is called.
                ParseEffects(effectList, additionalEffectHitOnTarget[skillID] as IList, skillID, actor, target);
            }
            return effectList;
        }
        //攻撃対象への火炎かばう状態付与判定
        public static bool IsFireCoverEffectOnOpponentSkillID(string skillID)
        {
            return fireCoverEffectOnOpponent.ContainsKey(skillID);
        }
        //攻撃対象への火炎かばう状態付与取得
        public static IList<EffectInfo> GetFireCoverEffectOnOpponent(string skillID)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (fireCoverEffectOnOpponent.ContainsKey(skillID))
            {
                // Parsed without an actor or target, so quantity-based values come out as 0.
                ParseEffects(effectList, fireCoverEffectOnOpponent[skillID] as IList, skillID);
            }
            return effectList;
        }
        //発動時のタイプ羅刹付与効果判定
        public static bool IsRageEffectOnSelfSkillID(string skillID)
        {
            return rageEffectOnSelf.ContainsKey(skillID);
        }
        //発動時のタイプ羅刹付与効果取得
        public static IList<EffectInfo> GetRageEffectOnSelf(string skillID, int effectTurns)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (rageEffectOnSelf.ContainsKey(skillID))
            {
                // When effectTurns is positive it overrides every entry's own effectTurns. With 0
                // or less, each entry falls back to its data value and then to 1.
                int effectTurnsUse = effectTurns;//発動時バックアップ
                ParseEffects(effectList, rageEffectOnSelf[skillID] as IList, skillID, null, null, false, effectTurnsUse);
            }
            return effectList;
        }
        //命中時の毒効果判定
        public static bool IsToxinEffectHitOnTargetSkillID(string skillID)
        {
            return toxinEffectHitOnTarget.ContainsKey(skillID);
        }
        //命中時の毒効果取得
        public static IList<EffectInfo> GetToxinEffectHitOnTarget(string skillID)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (toxinEffectHitOnTarget.ContainsKey(skillID))
            {
                // Parsed without an actor or target, with data-driven durations.
                ParseEffects(effectList, toxinEffectHitOnTarget[skillID] as IList, skillID);
            }
            return effectList;
        }
        //命中時の凍結誘発効果判定
        public static bool IsIceAuraInductionEffectHitOnTargetSkillID(string skillID)
        {
            return iceAuraInductionEffectHitOnTarget.ContainsKey(skillID);
        }
        //命中時の凍結誘発効果取得
        public static IList<InductionInfo> GetIceAuraInductionEffectHitOnTarget(string skillID)
        {
            List<InductionInfo> inductionList = new List<InductionInfo>();
            if (iceAuraInductionEffectHitOnTarget.ContainsKey(skillID))
            {
                // These entries go through the same induction parser as inductionEffect, but they
                // are parsed on each call and never added to the timing table.
                ParseInductionEffects(inductionList, iceAuraInductionEffectHitOnTarget[skillID] as IList, skillID);
            }
            return inductionList;
        }
        //発動者へのこだまする状態付与判定
        public static bool IsEchoEffectOnSelfSkillID(string skillID)
        {
            return echoEffectOnSelf.ContainsKey(skillID);
        }
        //発動者へのこだまする状態付与取得
        public static IList<EffectInfo> GetEchoEffectOnSelf(string skillID, IBattleActor actor = null, IBattleActor target = null)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (echoEffectOnSelf.ContainsKey(skillID))
            {
                // Actor and target are forwarded so quantity-based values are evaluated for this
                // use.
                ParseEffects(effectList, echoEffectOnSelf[skillID] as IList, skillID, actor, target);
            }
            return effectList;
        }
        //状態リストからの付加効果取得
        public static IList<EffectInfo> GetAdditionalEffectByStatusList(IList statusList)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (statusList != null)
            {
                // Passes a null skill ID, so each result's SourceSkillID is null.
                ParseEffects(effectList, statusList, null);
            }
            return effectList;
        }
        //誘発効果判定
        public static bool IsInductionEffectSkillID(string skillID)
        {
            // True even when every entry of the skill failed to parse, since this checks the raw
            // table and not the timing table.
            return inductionEffect.ContainsKey(skillID);
        }
        //タイミング別誘発効果取得
        public static IList<InductionInfo> GetInductionEffectByTiming(InductionTiming timing)
        {
            // Returns the shared list stored in the table, not a copy, or null when no entry has
            // that timing, so callers must check for null.
            if (inductionTimingEffect.ContainsKey(timing))
            {
                return inductionTimingEffect[timing];
            }
            return null;
        }
        //所持時効果アイテム判定
        public static bool IsConsumableEffectConsumableID(string consID)
        {
            return consumableEffect.ContainsKey(consID);
        }
        //所持時効果アイテム取得
        public static IList<EffectInfo> GetConsumableEffect(string consID)
        {
            List<EffectInfo> effectList = new List<EffectInfo>();
            if (consumableEffect.ContainsKey(consID))
            {
                // Consumable effects use int.MaxValue turns, overriding any effectTurns in the
                // data, and are not marked DuringBattle.
                ParseEffects(effectList, consumableEffect[consID] as IList, consID, null, null, false, int.MaxValue);
            }
            return effectList;
        }
        //数量取得
        public static int GetQuantityByActorAndQuantityType(IBattleActor actor, InductionQuantityType qtyType)
        {
            // Returns 0 for a null actor and for any quantity type the switch does not list.
            // ParseEffects relies on that 0 when no actor or target was supplied.
            int quantity = 0;
            if (actor == null)
            {
                return quantity;
            }
            switch (qtyType)
            {
                case InductionQuantityType.LastDamageTaken:
                    quantity = actor.GetBattleStatus().LastDamageTaken;
                    break;
                case InductionQuantityType.LastHealTaken:
                    quantity = actor.GetBattleStatus().LastHealTaken;
                    break;
                case InductionQuantityType.BattleTotalDamageTaken:
                    quantity = actor.GetBattleStatus().BattleTotalDamageTaken;
                    break;
                case InductionQuantityType.BattleTotalHealTaken:
                    quantity = actor.GetBattleStatus().BattleTotalHealTaken;
                    break;
                case InductionQuantityType.DungeonTotalDamageTaken:
                    quantity = actor.GetBattleStatus().DungeonTotalDamageTaken;
                    break;
                case InductionQuantityType.DungeonTotalHealTaken:
                    quantity = actor.GetBattleStatus().DungeonTotalHealTaken;
                    break;
                case InductionQuantityType.HpAtStartAction:
                    quantity = actor.GetBattleStatus().BattlePowerAtStartAction.Hp;
                    break;
                case InductionQuantityType.MaxHpAtStartAction:
                    quantity = actor.GetBattleStatus().BattlePowerAtStartAction.MaxHp;
                    break;
                case InductionQuantityType.AttackAtStartAction:
                    quantity = actor.GetBattleStatus().BattlePowerAtStartAction.Attack;
                    break;
                case InductionQuantityType.DefenseAtStartAction:
                    quantity = actor.GetBattleStatus().BattlePowerAtStartAction.Defense;
                    break;
                case InductionQuantityType.MagicAtStartAction:
                    quantity = actor.GetBattleStatus().BattlePowerAtStartAction.Magic;
                    break;
                case InductionQuantityType.AgilityAtStartAction:
                    quantity = actor.GetBattleStatus().BattlePowerAtStartAction.Agility;
                    break;
            }
            return quantity;
        }
        //混乱時に使えるスキルか判定
        public static bool IsUsableInConfusionSkillID(string skillID)
        {
            // Revive, escape and cut-off skills are rejected; every other ID, including unknown
            // ones, is allowed.
            if (IsReviveSkillID(skillID))
            {
                return false;
            }
            if (IsEscapeSkillID(skillID))
            {
                return false;
            }
            if (IsCutOffSkillID(skillID))
            {
                return false;
            }
            return true;
        }
        //敵優先度取得
        public static int GetEnemyPriority(string enemyID)
        {
            // Priority is the position in enemyPriorityList, so lower means listed earlier.
            // Unlisted enemies get int.MaxValue and sort after all listed ones: for a list [a, b],
            // b gives 1 and c gives int.MaxValue. A duplicated ID resolves to its first index.
            int index = g_priorEnemyList.IndexOf(enemyID);
            if (index < 0)
            {
                return int.MaxValue;
            }
            return index;
        }
        //頬被り装備判定
        public static bool IsFaceCoveringEquipmentID(string equipID)
        {
            // Filled from specialEquipmentIDs.faceCovering, so it is keyed by equipment ID, not
            // skill ID.
            return faceCoveringIDs.Contains(equipID);
        }
        //リソースを共有する敵IDセット取得
        public static IList<string> GetResourceSharingEnemyIDs(string enemyID)
        {
            // Same lookup as GetSameNameSkillIDs: it returns the first stored list containing the
            // enemy ID, not a copy, or null.
            foreach (KeyValuePair<string,object> pair in resourceSharingEnemyIDs)
            {
                IList<string> enemySet = pair.Value as IList<string>;
                if (enemySet != null && enemySet.Contains(enemyID))
                {
                    return enemySet;
                }
            }
            return null;
        }
        public static BattleRegulation GetBattleRegulation()
        {
            // Returns the shared instance. Init re-parses into this same object, so references
            // callers hold see updated values.
            return battleRegulation;
        }
        public static BattleLeagueRegulation GetBattleLeagueRegulation()
        {
            return battleLeagueRegulation;
        }
        
    ///////////////////////////////////////////////////////////////////////////////////
    //内部で使われるもの
    ///////////////////////////////////////////////////////////////////////////////////
        //増幅情報解析
        private static void ParseAmplifyByStatusEffects(IList<AmplifyByStatusInfo> effectInfoes, IList effects)
        {
            // Does nothing for a null destination or source, and skips elements that are not
            // dictionaries. Parsed infos are appended, so Init passes a fresh list per skill.
            if (effectInfoes == null)
            {
                return;
            }
            if (effects == null)
            {
                return;
            }
            foreach (object obj in effects)
            {
                if (!(obj is IDictionary<string, object>))
                {
                    continue;
                }
                AmplifyByStatusInfo info = new AmplifyByStatusInfo();
                info.ParseData(obj as IDictionary);
                effectInfoes.Add(info);
            }
        }
        //効果解析
        private static void ParseEffects(IList<EffectInfo> effectInfoes, IList effects, string skillID, IBattleActor actor = null, IBattleActor target = null, bool duringBattle = false, int effectTurns = 0)
        {
            if (effectInfoes == null)
            {
                return;
            }
            if (effects == null)
            {
                return;
            }
            // The skill is looked up once per call, only to supply a default
            // ElementForSuccessRate.
            SkillData skill = null;
            if (SkillData.IsValidID(skillID))
            {
                skill = GetSkillData(skillID);
            }
            foreach (object obj in effects)
            {
                IDictionary<string, object> effect = obj as IDictionary<string, object>;
                // Entries without an effect key, or whose effect name fails to parse, are skipped.
                // The same happens below when stat, element, essence, qtySubject, qtyType or
                // elementForSuccessRate is present but unparseable, so one bad field drops the
                // whole entry. A non-numeric integer field makes int.Parse throw instead.
                if (effect == null || !effect.ContainsKey("effect"))
                {
                    continue;
                }
                EffectInfo info = new EffectInfo();
                StatusEffect statusEffect;
                if (!solritor.Util.TryParseEnum<StatusEffect>(effect["effect"].ToString(), true, out statusEffect))
                {
                    continue;
                }
                info.Effect = statusEffect;
                info.SourceSkillID = skillID;
                info.DuringBattle = duringBattle;
                //持続ターン数(指定がなければデータから)
                int turns = effectTurns;
                // A positive effectTurns argument wins outright. Otherwise the data's effectTurns
                // is used, and anything 0 or below becomes 1. With argument 0 and data 3 the
                // effect lasts 3 turns; with no data key it lasts 1; consumables and bonuses pass
                // int.MaxValue and ignore the data.
                if (turns <= 0)
                {
                    if (effect.ContainsKey("effectTurns"))
                    {
                        turns = int.Parse(effect["effectTurns"].ToString());
                    }
                    if (turns <= 0)
                    {
                        turns = 1;
                    }
                }
                info.EffectTurns = turns;
                if (effect.ContainsKey("effectSuccessRate"))
                {
                    info.Params.Add(SkillParameter.EffectSuccessRate, int.Parse(effect["effectSuccessRate"].ToString()));
                }
                if (effect.ContainsKey("stat"))
                {
                    Parameter stat;
                    if (!solritor.Util.TryParseEnum<Parameter>(effect["stat"].ToString(), true, out stat))
                    {
                        continue;
                    }
                    info.Params.Add(SkillParameter.Stat, stat);
                }
                if (effect.ContainsKey("element"))
                {
                    SkillElement element;
                    if (!solritor.Util.TryParseEnum<SkillElement>(effect["element"].ToString(), true, out element))
                    {
                        continue;
                    }
                    info.Params.Add(SkillParameter.Element, element);
                }
                if (effect.ContainsKey("essence"))
                {
                    Essence essence;
                    if (!solritor.Util.TryParseEnum<Essence>(effect["essence"].ToString(), true, out essence))
                    {
                        continue;
                    }
                    info.Params.Add(SkillParameter.Essence, essence);
                }
                if (effect.ContainsKey("percent"))
                {
                    info.Params.Add(SkillParameter.Percent, int.Parse(effect["percent"].ToString()));
                }
                // A literal value takes precedence. qtySubject and qtyType are read only when
                // value is absent, and both must be present.
                if (effect.ContainsKey("value"))
                {
                    info.Params.Add(SkillParameter.Value, int.Parse(effect["value"].ToString()));
                }
                else if (effect.ContainsKey("qtySubject") && effect.ContainsKey("qtyType"))
                {
                    //数量を対象の状況から算出
                    InductionSubject qtySubject;
                    if (!solritor.Util.TryParseEnum<InductionSubject>(effect["qtySubject"].ToString(), true, out qtySubject))
                    {
                        continue;
                    }
                    InductionQuantityType qtyType;
                    if (!solritor.Util.TryParseEnum<InductionQuantityType>(effect["qtyType"].ToString(), true, out qtyType))
                    {
                        continue;
                    }
                    IBattleActor qtyActor = null;
                    // Any subject other than Actor or Target leaves qtyActor null, which yields a
                    // quantity of 0.
                    if (qtySubject == InductionSubject.Actor)
                    {
                        qtyActor = actor;
                    }
                    else if (qtySubject == InductionSubject.Target)
                    {
                        qtyActor = target;
                    }
                    int quantity = GetQuantityByActorAndQuantityType(qtyActor, qtyType);
                    if (effect.ContainsKey("qtyPercent"))
                    {
                        float qtyPercent = float.Parse(effect["qtyPercent"].ToString());
                        // qtyPercent scales the quantity and the int cast truncates toward zero:
                        // 250 with qtyPercent 30 gives 75, and 7 with 50 gives 3.5, cut to 3.
                        quantity = (int)(quantity * qtyPercent / 100.0f);
                    }
                    info.Params.Add(SkillParameter.Value, quantity);
                }
                if (effect.ContainsKey("calcSuccessRate"))
                {
                    // MiniJSON booleans print as True or False, which bool.Parse accepts; any
                    // other text throws.
                    info.CalcSuccessRate = bool.Parse(effect["calcSuccessRate"].ToString());
                }
                if (effect.ContainsKey("elementForSuccessRate"))
                {
                    SkillElement elementForSuccessRate;
                    if (!solritor.Util.TryParseEnum<SkillElement>(effect["elementForSuccessRate"].ToString(), true, out elementForSuccessRate))
                    {
                        continue;
                    }
                    info.ElementForSuccessRate = elementForSuccessRate;
                }
                else
                {
                    // Without an explicit elementForSuccessRate, the source skill's element is
                    // used, or None when the ID is not valid or no skill was found.
                    info.ElementForSuccessRate = (skill != null) ? skill.Element : SkillElement.None;
                }
                effectInfoes.Add(info);
            }
        }
        //パラメータ取込効果解析
        private static void ParseAbsorbParameterEffects(IList<EffectInfo> effectInfoes, IList effects, string skillID, IBattleActor target, bool onActor)
        {
            if (effectInfoes == null)
            {
                return;
            }
            if (effects == null)
            {
                return;
            }
            // A null target returns nothing because the value below is computed from the target's
            // parameter.
            if (target == null)
            {
                return;
            }
            foreach (object obj in effects)
            {
                IDictionary<string, object> effect = obj as IDictionary<string, object>;
                // Both srcStat and dstStat are required, even though each side uses only one of
                // them.
                if (effect == null || !effect.ContainsKey("srcStat") || !effect.ContainsKey("dstStat"))
                {
                    continue;
                }
                EffectInfo info = new EffectInfo();
                Parameter srcStat;
                if (!solritor.Util.TryParseEnum<Parameter>(effect["srcStat"].ToString(), true, out srcStat))
                {
                    continue;
                }
                Parameter dstStat;
                if (!solritor.Util.TryParseEnum<Parameter>(effect["dstStat"].ToString(), true, out dstStat))
                {
                    continue;
                }
                //発動者は上昇、対象は低下
                info.Effect = onActor ? StatusEffect.ParamUp : StatusEffect.ParamDown;
                info.SourceSkillID = skillID;
                if (effect.ContainsKey("effectTurns"))
                {
                    info.EffectTurns = int.Parse(effect["effectTurns"].ToString());
                }
                else
                {
                    // Defaults to 1 turn. A 0 or negative value in the data is kept unchanged,
                    // unlike ParseEffects, which raises it to 1.
                    info.EffectTurns = 1;
                }
                info.Params.Add(SkillParameter.Stat, onActor ? dstStat : srcStat);
                if (effect.ContainsKey("percent"))
                {
                    int percent = int.Parse(effect["percent"].ToString());
                    // The amount is the target's srcStat times percent, integer-divided by 100,
                    // and is the same for both sides: a target Attack of 150 with percent 30 gives
                    // 45. percent takes precedence over value, and with neither key the info
                    // carries no Value parameter.
                    int value = target.GetParameterValue(srcStat) * percent / 100;
                    info.Params.Add(SkillParameter.Value, value);
                }
                else if (effect.ContainsKey("value"))
                {
                    info.Params.Add(SkillParameter.Value, int.Parse(effect["value"].ToString()));
                }
                effectInfoes.Add(info);
            }
        }
        //誘発効果リスト解析
        private static void ParseInductionEffects(IList<InductionInfo> inductionInfoes, IList effects, string skillID)
        {
            if (inductionInfoes == null)
            {
                return;
            }
            if (effects == null)
            {
                return;
            }
            foreach (object obj in effects)
            {
                IDictionary<string, object> effect = obj as IDictionary<string, object>;
                if (effect == null)
                {
                    continue;
                }
                // Each entry is parsed independently. A failed entry returns null and is dropped
                // without affecting the others.
                InductionInfo info = ParseInductionEffect(effect, skillID);
                if (info != null)
                {
                    inductionInfoes.Add(info);
                }
            }
        }
        //誘発効果解析
        private static InductionInfo ParseInductionEffect(IDictionary<string, object> effect, string skillID)
        {
            if (effect == null)
            {
                return null;
            }
            // An empty skill ID rejects the entry, so every induction info carries a source skill.
            if (String.IsNullOrEmpty(skillID))
            {
                return null;
            }
            InductionInfo info = new InductionInfo();
            info.SourceSkillID = skillID;
            if (effect.ContainsKey("timing"))
            {
                InductionTiming timing;
                // Every enum-valued key returns null when it fails to parse, discarding the whole
                // entry. Numeric keys use float.Parse or int.Parse and throw on bad text instead.
                // All keys are optional; an absent key adds no parameter.
                if (!solritor.Util.TryParseEnum<InductionTiming>(effect["timing"].ToString(), true, out timing))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.Timing, timing);
            }
            if (effect.ContainsKey("effect"))
            {
                InductionEffect inductionEffectType;
                if (!solritor.Util.TryParseEnum<InductionEffect>(effect["effect"].ToString(), true, out inductionEffectType))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.Effect, inductionEffectType);
            }
            if (effect.ContainsKey("dest"))
            {
                SkillTarget dest;
                if (!solritor.Util.TryParseEnum<SkillTarget>(effect["dest"].ToString(), true, out dest))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.Dest, dest);
            }
            if (effect.ContainsKey("aliveState"))
            {
                BattleAliveState aliveState;
                if (!solritor.Util.TryParseEnum<BattleAliveState>(effect["aliveState"].ToString(), true, out aliveState))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.AliveState, aliveState);
            }
            if (effect.ContainsKey("value"))
            {
                // value and successRate are stored as float, while chargeTurns is stored as int.
                info.Params.Add(InductionParameter.Value, float.Parse(effect["value"].ToString()));
            }
            if (effect.ContainsKey("chargeTurns"))
            {
                info.Params.Add(InductionParameter.ChargeTurns, int.Parse(effect["chargeTurns"].ToString()));
            }
            if (effect.ContainsKey("subject"))
            {
                InductionSubject subject;
                if (!solritor.Util.TryParseEnum<InductionSubject>(effect["subject"].ToString(), true, out subject))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.Subject, subject);
            }
            if (effect.ContainsKey("subjectModifier"))
            {
                SkillTarget subjectModifier;
                if (!solritor.Util.TryParseEnum<SkillTarget>(effect["subjectModifier"].ToString(), true, out subjectModifier))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.SubjectModifier, subjectModifier);
            }
            if (effect.ContainsKey("successRate"))
            {
                info.Params.Add(InductionParameter.SuccessRate, float.Parse(effect["successRate"].ToString()));
            }
            if (effect.ContainsKey("actor"))
            {
                SkillTarget actorTarget;
                if (!solritor.Util.TryParseEnum<SkillTarget>(effect["actor"].ToString(), true, out actorTarget))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.Actor, actorTarget);
            }
            if (effect.ContainsKey("target"))
            {
                SkillTarget targetTarget;
                if (!solritor.Util.TryParseEnum<SkillTarget>(effect["target"].ToString(), true, out targetTarget))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.Target, targetTarget);
            }
            if (effect.ContainsKey("skillType"))
            {
                SkillType skillType;
                if (!solritor.Util.TryParseEnum<SkillType>(effect["skillType"].ToString(), true, out skillType))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.SkillType, skillType);
            }
            if (effect.ContainsKey("element"))
            {
                SkillElement element;
                if (!solritor.Util.TryParseEnum<SkillElement>(effect["element"].ToString(), true, out element))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.Element, element);
            }
            if (effect.ContainsKey("statusEffect"))
            {
                StatusEffect statusEffect;
                if (!solritor.Util.TryParseEnum<StatusEffect>(effect["statusEffect"].ToString(), true, out statusEffect))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.StatusEffect, statusEffect);
            }
            //HP割合条件
            if (effect.ContainsKey("hpRateMin"))
            {
                // HP-rate bounds for the generic, actor and target cases are stored as separate
                // float parameters, each exactly as parsed.
                info.Params.Add(InductionParameter.HpRateMin, float.Parse(effect["hpRateMin"].ToString()));
            }
            if (effect.ContainsKey("hpRateMax"))
            {
                info.Params.Add(InductionParameter.HpRateMax, float.Parse(effect["hpRateMax"].ToString()));
            }
            if (effect.ContainsKey("actorHpRateMin"))
            {
                info.Params.Add(InductionParameter.ActorHpRateMin, float.Parse(effect["actorHpRateMin"].ToString()));
            }
            if (effect.ContainsKey("actorHpRateMax"))
            {
                info.Params.Add(InductionParameter.ActorHpRateMax, float.Parse(effect["actorHpRateMax"].ToString()));
            }
            if (effect.ContainsKey("targetHpRateMin"))
            {
                info.Params.Add(InductionParameter.TargetHpRateMin, float.Parse(effect["targetHpRateMin"].ToString()));
            }
            if (effect.ContainsKey("targetHpRateMax"))
            {
                info.Params.Add(InductionParameter.TargetHpRateMax, float.Parse(effect["targetHpRateMax"].ToString()));
            }
            //行動開始時HP割合条件
            if (effect.ContainsKey("hpRateAtStartActionMin"))
            {
                // The same bounds again, under separate parameters for HP at the start of the
                // action.
                info.Params.Add(InductionParameter.HpRateAtStartActionMin, float.Parse(effect["hpRateAtStartActionMin"].ToString()));
            }
            if (effect.ContainsKey("hpRateAtStartActionMax"))
            {
                info.Params.Add(InductionParameter.HpRateAtStartActionMax, float.Parse(effect["hpRateAtStartActionMax"].ToString()));
            }
            if (effect.ContainsKey("actorHpRateAtStartActionMin"))
            {
                info.Params.Add(InductionParameter.ActorHpRateAtStartActionMin, float.Parse(effect["actorHpRateAtStartActionMin"].ToString()));
            }
            if (effect.ContainsKey("actorHpRateAtStartActionMax"))
            {
                info.Params.Add(InductionParameter.ActorHpRateAtStartActionMax, float.Parse(effect["actorHpRateAtStartActionMax"].ToString()));
            }
            if (effect.ContainsKey("targetHpRateAtStartActionMin"))
            {
                info.Params.Add(InductionParameter.TargetHpRateAtStartActionMin, float.Parse(effect["targetHpRateAtStartActionMin"].ToString()));
            }
            if (effect.ContainsKey("targetHpRateAtStartActionMax"))
            {
                info.Params.Add(InductionParameter.TargetHpRateAtStartActionMax, float.Parse(effect["targetHpRateAtStartActionMax"].ToString()));
            }
            //数量
            if (effect.ContainsKey("qtySubject"))
            {
                // Unlike ParseEffects, quantity settings are only recorded here, not evaluated,
                // since no actor or target is passed to this parser.
                InductionSubject qtySubject;
                if (!solritor.Util.TryParseEnum<InductionSubject>(effect["qtySubject"].ToString(), true, out qtySubject))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.QuantitySubject, qtySubject);
            }
            if (effect.ContainsKey("qtyType"))
            {
                InductionQuantityType qtyType;
                if (!solritor.Util.TryParseEnum<InductionQuantityType>(effect["qtyType"].ToString(), true, out qtyType))
                {
                    return null;
                }
                info.Params.Add(InductionParameter.QuantityType, qtyType);
            }
            if (effect.ContainsKey("qtyPercent"))
            {
                info.Params.Add(InductionParameter.QuantityPercent, float.Parse(effect["qtyPercent"].ToString()));
            }
            if (effect.ContainsKey("statusList") && effect["statusList"] is IList)
            {
                // statusList is kept as the raw JSON list, and only when it is a list;
                // GetAdditionalEffectByStatusList can turn such a list into EffectInfo.
                info.Params.Add(InductionParameter.StatusList, effect["statusList"] as IList);
            }
            return info;
        }
        //増幅スキル用情報
        class AmplifyByStatusInfo
        {
            /// <summary>
            /// Each info reads one side of the skill use, and GetAmplifyByStatusDamageRatio
            /// multiplies value_ by that side's GetStatusTypeNum result for the check flags and
            /// values below.
            /// </summary>
            public EffectSubject subject_;//判定対象
            public bool checkGood_;//状態区分を調べるか
            public bool good_;//状態区分が「良い状態」か
            public bool checkTemporary_;//一時的状態か調べるか
            public bool temporary_;//一時的状態か
            public float value_;
            //コンストラクタ
            public AmplifyByStatusInfo()
            {
                Clear();
            }
            //クリア
            public void Clear()
            {
                subject_ = EffectSubject.Actor;
                checkGood_ = false;
                good_ = false;
                checkTemporary_ = false;
                temporary_ = false;
                value_ = 0.0f;
            }
            //データ解析
            public void ParseData(IDictionary data)
            {
                if (data == null)
                {
                    return;
                }
                // Clear runs first so a reused instance drops earlier values. A subject that fails
                // to parse leaves the default Actor.
                Clear();
                EffectSubject subject;
                if (data.Contains("subject") && solritor.Util.TryParseEnum<EffectSubject>(data["subject"].ToString(), true, out subject))
                {
                    subject_ = subject;
                }
                if (data.Contains("good"))
                {
                    // Presence of the key turns the check on, so good set to false is a real
                    // filter, distinct from omitting the key, which leaves checkGood_ false.
                    checkGood_ = true;
                    good_ = bool.Parse(data["good"].ToString());
                }
                if (data.Contains("temporary"))
                {
                    checkTemporary_ = true;
                    temporary_ = bool.Parse(data["temporary"].ToString());
                }
                if (data.Contains("value"))
                {
                    value_ = float.Parse(data["value"].ToString());
                }
            }
        }
        //効果対象区分
        enum EffectSubject
        {
            Actor,//スキル使用者
            Target,//スキル使用対象
        }
        //通常行動数
        public class ActionRange
        {
            /// <summary>
            /// Values are taken as given and missing keys stay 0. GetBonusEffect treats a maximum
            /// not above the minimum as a fixed count equal to the minimum.
            /// </summary>
            public int minimum_;//最小
            public int maximum_;//最大
            //コンストラクタ
            public ActionRange()
            {
                Clear();
            }
            //クリア
            public void Clear()
            {
                minimum_ = 0;
                maximum_ = 0;
            }
            //データ解析
            public void ParseData(IDictionary data)
            {
                if (data == null)
                {
                    return;
                }
                // Reset before parsing, so a key omitted from this data reverts to 0.
                Clear();
                if (data.Contains("minimum"))
                {
                    minimum_ = int.Parse(data["minimum"].ToString());
                }
                if (data.Contains("maximum"))
                {
                    maximum_ = int.Parse(data["maximum"].ToString());
                }
            }
        }
        //盗み設定
        public class MugSettings
        {
            public float successRateMin_;//成功率最小値
            public float successRateMax_;//成功率最大値
            public float successRateMaxIncrease_;//成功率最大アップ値
            public float successRateByDropRateMin_;//ドロップ率に対する成功率算出最小値
            public float successRateByDropRateMax_;//ドロップ率に対する成功率算出最大値
            public float successRateByAgilityMin_;//素早さ比に対する成功率算出最小値
            public float successRateByAgilityMax_;//素早さ比に対する成功率算出最大値
            public float successRateCoByDropRate_;//ドロップ率による成功率算出構成比
            public float successRateCoByAgility_;//素早さ比による成功率算出構成比
            public float playerDropRate_;//プレイヤーのドロップ倍率
            //コンストラクタ
            public MugSettings()
            {
                Clear();
            }
            //クリア
            public void Clear()
            {
                // Defaults used for any key the mug section omits, and for the whole block when
                // the regulation has no mug section.
                successRateMin_ = 0.0010f;
                successRateMax_ = 0.2500f;
                successRateMaxIncrease_ = 0.0000f;
                successRateByDropRateMin_ = 0.0000f;
                successRateByDropRateMax_ = 1.0000f;
                successRateByAgilityMin_ = -0.4000f;
                successRateByAgilityMax_ = 0.4000f;
                successRateCoByDropRate_ = 0.2500f;
                successRateCoByAgility_ = 0.0040f;
                playerDropRate_ = 0.1000f;
            }
            //データ解析
            public void ParseData(IDictionary data)
            {
                if (data == null)
                {
                    return;
                }
                // Clear restores every default before parsing, so keys omitted from a later config
                // revert rather than keep earlier values.
                Clear();
                if (data.Contains("successRateMin"))
                {
                    successRateMin_ = float.Parse(data["successRateMin"].ToString());
                }
                if (data.Contains("successRateMax"))
                {
                    successRateMax_ = float.Parse(data["successRateMax"].ToString());
                }
                if (data.Contains("successRateMaxIncrease"))
                {
                    successRateMaxIncrease_ = float.Parse(data["successRateMaxIncrease"].ToString());
                }
                if (data.Contains("successRateByDropRateMin"))
                {
                    successRateByDropRateMin_ = float.Parse(data["successRateByDropRateMin"].ToString());
                }
                if (data.Contains("successRateByDropRateMax"))
                {
                    successRateByDropRateMax_ = float.Parse(data["successRateByDropRateMax"].ToString());
                }
                if (data.Contains("successRateByAgilityMin"))
                {
                    successRateByAgilityMin_ = float.Parse(data["successRateByAgilityMin"].ToString());
                }
                if (data.Contains("successRateByAgilityMax"))
                {
                    successRateByAgilityMax_ = float.Parse(data["successRateByAgilityMax"].ToString());
                }
                if (data.Contains("successRateCoByDropRate"))
                {
                    successRateCoByDropRate_ = float.Parse(data["successRateCoByDropRate"].ToString());
                }
                if (data.Contains("successRateCoByAgility"))
                {
                    successRateCoByAgility_ = float.Parse(data["successRateCoByAgility"].ToString());
                }
                if (data.Contains("playerDropRate"))
                {
                    playerDropRate_ = float.Parse(data["playerDropRate"].ToString());
                }
            }
        }
        //追加効果選択方法
        public enum BonusSelect
        {
            /// <summary>
            /// None makes GetBonusEffect return an empty list. It is also the result when
            /// bonusSelect is missing or fails to parse.
            /// </summary>
            None,//未設定
            All,//すべて
            Random,//ランダム
        }
        //追加効果設定
        public class BonusSettings
        {
            public BonusSelect bonusSelect_;//選択方法
            public ActionRange bonusSelectRange_;//選択個数範囲
            /// <summary>
            /// Raw effect dictionaries in ParseEffects format, parsed only when effects are
            /// requested.
            /// </summary>
            public List<Dictionary<string,object>> bonusEffect_;//効果リスト
            //コンストラクタ
            public BonusSettings()
            {
                // The list is created before Clear because Clear empties it in place and would
                // otherwise meet a null reference.
                bonusEffect_ = new List<Dictionary<string,object>>();
                Clear();
            }
            //クリア
            public void Clear()
            {
                bonusSelect_ = BonusSelect.None;
                // A null range means Random mode draws exactly 0 effects, since min and max both
                // stay 0.
                bonusSelectRange_ = null;
                bonusEffect_.Clear();
            }
            //データ解析
            public void ParseData(IDictionary data)
            {
                if (data == null)
                {
                    return;
                }
                Clear();
                BonusSelect bonusSelect;
                if (data.Contains("bonusSelect") && solritor.Util.TryParseEnum<BonusSelect>(data["bonusSelect"].ToString(), true, out bonusSelect))
                {
                    bonusSelect_ = bonusSelect;
                }
                if (data.Contains("bonusSelectRange"))
                {
                    bonusSelectRange_ = new ActionRange();
                    bonusSelectRange_.ParseData(data["bonusSelectRange"] as IDictionary);
                }
                if (data.Contains("bonusEffect"))
                {
                    bonusEffect_.Clear();
                    foreach (object obj in data["bonusEffect"] as IList<object>)
                    {
                        // Each entry is copied into a new Dictionary so the stored settings do not
                        // share the parsed JSON objects. Elements must be JSON objects and the
                        // list must be an IList<object>, which MiniJSON lists are.
                        Dictionary<string,object> tbl = new Dictionary<string,object>();
                        foreach (KeyValuePair<string,object> pair in obj as IDictionary<string,object>)
                        {
                            tbl.Add(pair.Key, pair.Value);
                        }
                        bonusEffect_.Add(tbl);
                    }
                }
            }
            //追加効果リスト取得
            public IList<EffectInfo> GetBonusEffect()
            {
                List<EffectInfo> result = new List<EffectInfo>();
                switch (bonusSelect_)
                {
                    case BonusSelect.All:
                        //全て
                        ParseEffects(result, bonusEffect_, string.Empty, null, null, true, int.MaxValue);
                        break;
                    case BonusSelect.Random:
                        //ランダム
                        int min = 0;
                        int max = 0;
                        if (bonusSelectRange_ != null)
                        {
                            min = bonusSelectRange_.minimum_;
                            max = bonusSelectRange_.maximum_;
                        }
                        int number;
                        // UnityEngine.Random.Range with ints excludes its upper bound, hence max+1
                        // to make the draw inclusive. With min 1 and max 3 the count is 1, 2 or 3;
                        // when max is not above min, the count is fixed at min.
                        if (max > min)
                        {
                            number = UnityEngine.Random.Range(min, max+1);
                        }
                        else
                        {
                            number = min;
                        }
                        int count = bonusEffect_.Count;
                        if (count > 0)
                        {
                            // The count is capped at the number of entries so the distinct-index
                            // loop below can finish: with 2 entries and a drawn 3, only 2 are
                            // picked. A count of 0 or below picks none.
                            if (number > count)
                            {
                                number = count;
                            }
                            List<int> indexList = new List<int>();
                            for (int i = 0; i < number; ++i)
                            {
                                int index;
                                // Rejection sampling: an index already chosen is drawn again, so
                                // each entry is picked at most once.
                                do
                                {
                                    index = UnityEngine.Random.Range(0, count);
                                } while (indexList.Contains(index));
                                indexList.Add(index);
                                // Each picked entry is parsed on its own through a one-element
                                // list, so the result follows the draw order.
                                ParseEffects(result, new List<object>() { bonusEffect_[index] }, string.Empty, null, null, true, int.MaxValue);
                            }
                        }
                        break;
                }
                return result;
            }
            //追加効果リスト取得(候補)
            public IList<EffectInfo> GetBonusEffectCandidate()
            {
                List<EffectInfo> result = new List<EffectInfo>();
                // Returns every entry regardless of bonusSelect_, including when it is None, with
                // the same turn count and DuringBattle flag as All.
                ParseEffects(result, bonusEffect_, string.Empty, null, null, true, int.MaxValue);
                return result;
            }
        }
        //通常戦闘規定
        public class BattleRegulation
        {
            //選択初期化
            public bool resetSelectOnKnockout_;//戦闘不能
            public bool resetSelectOnBind_;//束縛
            public bool resetSelectOnConfusion_;//混乱
            public bool resetSelectOnDelay_;//状態遅延
            //盗み設定
            public MugSettings mug_ = new MugSettings();
            //コンストラクタ
            public BattleRegulation()
            {
                // Starts with every reset flag off and the mug settings at their defaults.
                Clear();
            }
            //クリア
            public void Clear()
            {
                resetSelectOnKnockout_ = false;
                resetSelectOnBind_ = false;
                resetSelectOnConfusion_ = false;
                resetSelectOnDelay_ = false;
                mug_.Clear();
            }
            //データ解析
            public void ParseData(IDictionary data)
            {
                if (data == null)
                {
                    return;
                }
                // Clear first, so flags omitted from the data revert to false, and a missing mug
                // section restores mug defaults.
                Clear();
                if (data.Contains("resetSelectOnKnockout"))
                {
                    resetSelectOnKnockout_ = bool.Parse(data["resetSelectOnKnockout"].ToString());
                }
                if (data.Contains("resetSelectOnBind"))
                {
                    resetSelectOnBind_ = bool.Parse(data["resetSelectOnBind"].ToString());
                }
                if (data.Contains("resetSelectOnConfusion"))
                {
                    resetSelectOnConfusion_ = bool.Parse(data["resetSelectOnConfusion"].ToString());
                }
                if (data.Contains("resetSelectOnDelay"))
                {
                    resetSelectOnDelay_ = bool.Parse(data["resetSelectOnDelay"].ToString());
                }
                if (data.Contains("mug"))
                {
                    mug_.ParseData(data["mug"] as IDictionary);
                }
            }
        }
        //闘技場戦闘規定
        public class BattleLeagueRegulation
        {
            //行動充填率初期値
            public ActionInitialCharge initialCharge_;
            //味方行動充填時通常行動数
            public ActionRange allyFullChargeRange_;
            //敵行動充填時通常行動数
            public List<ActionRange> enemyFullChargeRanges_;
            //行動充填最大値
            public Dictionary<string, int> maxChargeIDs_;
            //ボーナス使用
            public bool useBonus_;
            //ボーナス設定
            public List<BonusSettings> bonuses_;
            //優勢属性ダメージ倍率
            public float superiorEssenceDamageRate_;
            //劣勢属性ダメージ倍率
            public float inferiorEssenceDamageRate_;
            //コンストラクタ
            public BattleLeagueRegulation()
            {
                // Collections are created before Clear because Clear empties them in place.
                enemyFullChargeRanges_ = new List<ActionRange>();
                maxChargeIDs_ = new Dictionary<string, int>();
                bonuses_ = new List<BonusSettings>();
                Clear();
            }
            //クリア
            public void Clear()
            {
                // Defaults: full initial charge, no ally range, no enemy ranges, no charge limits,
                // bonuses off and empty, and essence damage rates of 1.25 and 0.75.
                initialCharge_ = ActionInitialCharge.Full;
                allyFullChargeRange_ = null;
                enemyFullChargeRanges_.Clear();
                maxChargeIDs_.Clear();
                useBonus_ = false;
                bonuses_.Clear();
                superiorEssenceDamageRate_ = 1.25f;
                inferiorEssenceDamageRate_ = 0.75f;
            }
            //データ解析
            public void ParseData(IDictionary data)
            {
                if (data == null)
                {
                    return;
                }
                Clear();
                ActionInitialCharge charge;
                // An initialCharge that fails to parse keeps the default Full.
                if (data.Contains("initialCharge") && solritor.Util.TryParseEnum<ActionInitialCharge>(data["initialCharge"].ToString(), true, out charge))
                {
                    initialCharge_ = charge;
                }
                if (data.Contains("allyFullChargeRange"))
                {
                    allyFullChargeRange_ = new ActionRange();
                    allyFullChargeRange_.ParseData(data["allyFullChargeRange"] as IDictionary);
                }
                if (data.Contains("enemyFullChargeRange"))
                {
                    enemyFullChargeRanges_.Clear();
                    // A non-list value leaves the list empty. Each element becomes an ActionRange,
                    // and a non-object element yields a 0 to 0 range because ParseData ignores
                    // null.
                    if (data["enemyFullChargeRange"] is IList)
                    {
                        IList list = data["enemyFullChargeRange"] as IList;
                        foreach (object obj in list)
                        {
                            ActionRange info = new ActionRange();
                            info.ParseData(obj as IDictionary);
                            enemyFullChargeRanges_.Add(info);
                        }
                    }
                }
                if (data.Contains("maxCharge"))
                {
                    maxChargeIDs_.Clear();
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)data["maxCharge"])
                    {
                        // Each charge limit is parsed as an int keyed by ID; non-integer text
                        // makes int.Parse throw.
                        maxChargeIDs_.Add(pair.Key, int.Parse(pair.Value.ToString()));
                    }
                }
                if (data.Contains("useBonus"))
                {
                    useBonus_ = bool.Parse(data["useBonus"].ToString());
                }
                if (data.Contains("bonus"))
                {
                    bonuses_.Clear();
                    // Each bonus object gets its own BonusSettings. A non-object element gives a
                    // BonusSettings left in its cleared state, which selects nothing.
                    foreach (object obj in data["bonus"] as IList<object>)
                    {
                        BonusSettings info = new BonusSettings();
                        info.ParseData(obj as IDictionary);
                        bonuses_.Add(info);
                    }
                }
                if (data.Contains("superiorEssenceDamageRate"))
                {
                    superiorEssenceDamageRate_ = float.Parse(data["superiorEssenceDamageRate"].ToString());
                }
                if (data.Contains("inferiorEssenceDamageRate"))
                {
                    inferiorEssenceDamageRate_ = float.Parse(data["inferiorEssenceDamageRate"].ToString());
                }
            }
        }
        //行動充填方法
        public enum ActionInitialCharge
        {
            Full,//最大値
            Random,//ランダム
        }
        
        //戦闘ログ速度種類
        public enum BATTLE_LOG_SPEED
        {
            /// <summary>
            /// Slow is 0, so BattleLogSpeed starts as Slow until it is set. Num is 3, the count of
            /// speeds, and Top and Btm alias the first and last values.
            /// </summary>
            Slow = 0,//遅い　戦闘メッセージ表示
            Fast,//速い　戦闘メッセージ非表示
            None,//スキップ　ログにだけ記録される
            Num,

            Top = Slow,
            Btm = None,
        };

        //戦闘補助：世界情報
        //＊変更禁止
        private static Dictionary<string, SkillData> g_skillDataDic = new Dictionary<string, SkillData>();//スキル
        /// <summary>
        /// Caches filled by LoadSkillData, LoadMonsterData and LoadQuestData. Each load clears its
        /// table first, and the getters fall back to DataLoader on a miss.
        /// </summary>
        private static Dictionary<string, MonsterData> g_monsterDataDic = new Dictionary<string, MonsterData>();//モンスター
        private static Dictionary<string, QuestData> g_questDataDic = new Dictionary<string, QuestData>();//クエスト
        private static Dictionary<string, QuestChainData> g_questChainDataDic = new Dictionary<string, QuestChainData>();//クエストチェイン
        /// <summary>
        /// Derived from the two quest tables above and rebuilt at the end of LoadQuestData; quests
        /// in no chain have no entry.
        /// </summary>
        private static Dictionary<string, string> g_questToQuestChainDic = new Dictionary<string, string>();//クエスト→クエストチェイン逆引き表
        //＊変更可能、データベース化すべき
        //AIスキル種別リスト
        public enum SkillGroup
        {
            /// <summary>
            /// None is what GetSkillGroup returns for unlisted IDs. Names in the skillDictionary
            /// section must parse to one of these members.
            /// </summary>
            None,
            //アタック
            Attack,//ノーマル
            Attack_SlightlyStrong,//少し強い
            Attack_Strong,//強い
            Attack_VeryStrong,//かなり強い
            Attack_Faint,//大ダメージの代わりに自身を失神状態にする
            Attack_Faint_OneTurn,//大ダメージの代わりに自身を1ターンだけ失神状態にする
            //盗む
            Mug,//1人
            MugAll,//相手全員
            //マジックアタック
            MagicAttack,//ノーマル
            MagicAttack_SlightlyStrong,//少し強い
            MagicAttack_Strong,//強い
            MagicAttack_AoE,//ノーマル・範囲
            MagicAttack_AoE_Strong,//強い・範囲
            MagicAttack_CounterDark,//闇対象時、消費を2倍にすることで効果をなくす
            //弱体化
            Enfeeble,//ノーマル
            Enfeeble_Strong,//強い
            Enfeeble_Essence,//属性一致時、消費を2倍にすることで効果を強くする
            //かばう
            Cover,//ノーマル
            Cover_Strong,//弱くする代わりにダメージを軽減する
            Cover_OneTurn,//1ターンだけ
            Cover_Uncertain,//1ターンで確率失敗
            CoverAll,//味方全員
            FireCover,//やけどだと3回に増加、やけど状態時、消費を2倍にすることで効果を5回に増加
            //回復
            Heal,//ノーマル
            Heal_Strong,//かなり強い
            Heal_Sacrifice,//リターンとして使用者自身を失神状態にする
            Heal_AoE,//ノーマル・範囲
            Heal_AoE_Strong,//強い・範囲
            //リゲン
            Regen,//ノーマル
            Regen_AoE,//範囲
            //蘇生
            Revive,//ノーマル
            //コレクト
            Collect,//ノーマル
            CollectAll,//相手全員
            //エンハンス
            Enhance_Offensive,//オフェンシブ
            Enhance_Offensive_Strong,//オフェンシブ強い
            Enhance_Defensive,//ディフェンシブ
            Enhance_Defensive_Strong,//ディフェンシブ強い
            Enhance_Essence,//属性一致時、消費を2倍にすることで効果を強くする
            Enhance_Rob,//相手からバフを奪う
            //封印
            Seal,//ノーマル
            //ブースト
            Boost,//ノーマル
            //リフレッシュ
            Refresh,//ノーマル
            //切り捨て
            CutOff,//味方を切り捨て
            //その他
            Misc,
            /// <summary>
            /// Num follows the last group, so its value equals the number of members declared
            /// before it.
            /// </summary>
            Num,
        }
        /// <summary>
        /// Filled from the skillDictionary section, holding only entries whose group parsed.
        /// </summary>
        private static Dictionary<string, SkillGroup> g_skillDic = new Dictionary<string, SkillGroup>();//スキル

        //戦闘補助：戦場状況
        //＊変更禁止
        //手動上書
        private static List<string> g_priorEnemyList = new List<string>();//敵優先度リスト
        //＊変更可能、データベース化すべき
        //スペシャルフラグ名
        //AI関連
        private static HashSet<string> preciseIDs = new HashSet<string>();//部位命中スキルID一覧
        /// <summary>
        /// The plain sets only answer membership; the float dictionaries among them also carry a
        /// per-skill ratio from the JSON.
        /// </summary>
        private static HashSet<string> pierceIDs = new HashSet<string>();//防御無効スキルID一覧
        private static Dictionary<string,float> damageMultiplyIDs = new Dictionary<string,float>();//ダメージ倍率スキルID一覧
        private static Dictionary<string,float> healMultiplyIDs = new Dictionary<string,float>();//回復倍率スキルID一覧
        private static Dictionary<string,float> banditIDs = new Dictionary<string,float>();//盗賊スキルID一覧
        private static Dictionary<string,float> gravityIDs = new Dictionary<string,float>();//重力スキルID一覧
        private static HashSet<string> assassinateIDs = new HashSet<string>();//アサシネイトスキルID一覧
        private static HashSet<string> byAttackIDs = new HashSet<string>();//対物スキルID一覧
        private static HashSet<string> byDefenseIDs = new HashSet<string>();//対物防御スキルID一覧
        private static HashSet<string> byMagicIDs = new HashSet<string>();//対魔スキルID一覧
        /// <summary>
        /// Holds 25 for each ID when the JSON gives a plain list.
        /// </summary>
        private static Dictionary<string,float> doubleEdgedIDs = new Dictionary<string, float>();//相打スキルID一覧
        private static HashSet<string> selfDestructIDs = new HashSet<string>();//自爆スキルID一覧
        private static Dictionary<string,float> drainIDs = new Dictionary<string,float>();//吸収スキルID一覧
        private static Dictionary<string,float> drainShareIDs = new Dictionary<string,float>();//吸収分配スキルID一覧
        private static Dictionary<string,float> shareIDs = new Dictionary<string,float>();//さすけねスキルID一覧
        private static HashSet<string> reviveIDs = new HashSet<string>();//復活スキルID一覧
        /// <summary>
        /// Empty until Init reads specialSkillIDs.standardRevive.
        /// </summary>
        private static string standardReviveID = string.Empty;//標準蘇生スキルID
        private static HashSet<string> doubleStatusIDs = new HashSet<string>();//状態倍化スキルID一覧
        private static HashSet<string> changeStatusDurationIDs = new HashSet<string>();//状態時間変化スキルID一覧
        private static Dictionary<string,float> coverDamageReductionIDs = new Dictionary<string,float>();//かばうダメージ軽減スキルID一覧
        private static HashSet<string> mugIDs = new HashSet<string>();//ぬすむスキルID一覧
        private static HashSet<string> escapeIDs = new HashSet<string>();//にげるスキルID一覧
        private static HashSet<string> fleeIDs = new HashSet<string>();//どろんスキルID一覧
        private static HashSet<string> cutOffIDs = new HashSet<string>();//きりすてスキルID一覧
        private static HashSet<string> targetLightIDs = new HashSet<string>();//光対象スキルID一覧
        private static HashSet<string> targetDarkIDs = new HashSet<string>();//闇対象スキルID一覧
        private static HashSet<string> selectableInBindIDs = new HashSet<string>();//束縛状態で使用可能なスキルID一覧
        private static HashSet<string> selectableInConfusionIDs = new HashSet<string>();//混乱状態で使用可能なスキルID一覧
        private static HashSet<string> traceAllyIDs = new HashSet<string>();//操る(味方)スキルID一覧
        private static HashSet<string> traceEnemyIDs = new HashSet<string>();//操る(敵)スキルID一覧
        private static HashSet<string> traceWholeIDs = new HashSet<string>();//操る(全体)スキルID一覧
        private static HashSet<string> sealAllyIDs = new HashSet<string>();//封印(味方)スキルID一覧
        private static HashSet<string> sealEnemyIDs = new HashSet<string>();//封印(敵)スキルID一覧
        private static HashSet<string> sealWholeIDs = new HashSet<string>();//封印(全体)スキルID一覧
        private static HashSet<string> advanceTurnToLimitIDs = new HashSet<string>();//ターンを進めてリミットにするスキルID一覧
        /// <summary>
        /// Values are List&lt;string&gt; stored as object; lookups cast them back with as
        /// IList&lt;string&gt;.
        /// </summary>
        private static Dictionary<string,object> sameNameIDs = new Dictionary<string,object>();//同名扱いのスキルIDセット一覧
        private static Dictionary<string,SkillElement> elementForStatusIDs = new Dictionary<string,SkillElement>();//状態からスキル属性算定スキルID一覧
        /// <summary>
        /// Parsed once in Init, unlike the raw effect tables below.
        /// </summary>
        private static Dictionary<string,List<AmplifyByStatusInfo>> amplifyByStatusIDs = new Dictionary<string,List<AmplifyByStatusInfo>>();//状態で増幅されるスキルID一覧
        //効果
        //補助スキル
        private static Dictionary<string, object> absorbParameterEffect = new Dictionary<string, object>();//パラメータ取込スキルID一覧
        private static Dictionary<string, object> mergeParameterEffect = new Dictionary<string, object>();//パラメータ平等化スキルID一覧
        private static Dictionary<string, object> additionalEffectPreOnActor = new Dictionary<string, object>();//発動者への直前付加効果スキルID一覧
        private static Dictionary<string, object> additionalEffectPostOnActor = new Dictionary<string, object>();//発動者への直後付加効果スキルID一覧
        private static Dictionary<string, object> additionalEffectHitOnTarget = new Dictionary<string, object>();//対象への命中付加効果スキルID一覧
        private static Dictionary<string, object> fireCoverEffectOnOpponent = new Dictionary<string, object>();//攻撃対象への火炎かばう状態付与スキルID一覧
        //特殊状態付与
        private static Dictionary<string, object> rageEffectOnSelf = new Dictionary<string, object>();//発動時のタイプ羅刹付与
        //特殊状態付加
        private static Dictionary<string, object> toxinEffectHitOnTarget = new Dictionary<string, object>();//命中時の毒効果
        private static Dictionary<string, object> iceAuraInductionEffectHitOnTarget = new Dictionary<string, object>();//命中時の凍結誘発効果
        //特殊状態変化
        private static Dictionary<string, object> echoEffectOnSelf = new Dictionary<string, object>();//発動者へのこだまする状態付与
        //特殊誘発
        private static Dictionary<string, object> inductionEffect = new Dictionary<string, object>();//誘発スキルID一覧
        /// <summary>
        /// Derived from inductionEffect in Init; entries that failed to parse are absent here.
        /// </summary>
        private static Dictionary<InductionTiming, List<InductionInfo>> inductionTimingEffect = new Dictionary<InductionTiming, List<InductionInfo>>();//誘発タイミング別一覧
        //特殊所持時
        private static Dictionary<string, object> consumableEffect = new Dictionary<string, object>();//所持時効果アイテムID一覧
        //特殊敵
        private static Dictionary<string, object> resourceSharingEnemyIDs = new Dictionary<string, object>();//リソースを共有する敵のIDセット一覧

        //バトル設定
        private static BattleRegulation battleRegulation = new BattleRegulation();//通常戦闘規定
        /// <summary>
        /// Both regulation instances are created once and updated in place by ParseData, so the
        /// getters always return the same objects.
        /// </summary>
        private static BattleLeagueRegulation battleLeagueRegulation = new BattleLeagueRegulation();//闘技場戦闘規定

        //戦闘ログ速度
        public static BATTLE_LOG_SPEED BattleLogSpeed { get; set; }

        //スキルファミリー
        public enum SkillFamily
        {
            /// <summary>
            /// GetSkillFamily derives only Revive and CutOff from the loaded sets; None covers
            /// every other ID.
            /// </summary>
            None,
            //固有システム
            Revive,//復活
            CutOff,//きりすて
            Num,
        }
        //特殊装備
        private static HashSet<string> faceCoveringIDs = new HashSet<string>();//頬被り装備IDセット
	}
}
