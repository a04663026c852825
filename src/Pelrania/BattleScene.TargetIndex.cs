/*
 * Chooses target and acting-character indices for a battle action, and answers questions about the
 * current action's actor and target through the shared actionInfo_ record and the avatarInfoes_
 * and enemyInfoes_ lists, which avatarNum_ and enemyNum_ bound. Party index 0 is the allies and 1
 * the enemies. Each targeting rule (lowest HP ratio, highest element status rate, priority, most
 * status effects, random) has a dispatcher that reads actionInfo_.targetPartyIndex and calls an
 * ally or enemy variant. Each variant scans its party in index order, skips characters that
 * IsAllyBeableTarget or IsEnemyBeableTarget reject, and returns -1 when none qualify. Cover
 * handling ranks covering characters by passed turns, and TryChangeTargetByCover rewrites
 * actionInfo_ target fields when a cover roll succeeds. The remaining helpers turn indices into
 * actors, HP percentages, effect positions and scales, and the clamped hit multiplier of
 * CalcAttackAccuracy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// バトルシーンデータクラス
    /// </summary>
    public partial class BattleScene
    {
        /// <summary>
        /// バトルアクション情報の取得（ターゲットキャラクター情報.弱っている順）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>ターゲットキャラクターインデックス</returns>
        private int GetTargetIndexByWeakened(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            int result;
            // Only 0 selects the ally scan; 1 and any other value go to the enemy scan, so
            // targetPartyIndex must be set before this call.
            if (actionInfo_.targetPartyIndex == 0)
            {
                result = GetAllyTargetIndexByWeakened(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            }
            else
            {
                result = GetEnemyTargetIndexByWeakened(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            }
            return result;
        }

        /// <summary>
        /// バトルデータ情報の取得（味方.弱っている順）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>味方ターゲットキャラクターインデックス</returns>
        private int GetAllyTargetIndexByWeakened(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            // -1 is the result when no ally qualifies, and it also marks that no candidate has
            // been seen yet, which the result < 0 test below uses so the first eligible ally is
            // taken whatever its ratio.
            int result = -1;
            float minRate = float.MaxValue;
            for (int avatarIndex = 0; avatarIndex < avatarNum_; avatarIndex++)
            {
                // All condition lists and excludes go to IsAllyBeableTarget unchanged, so what a
                // null list means is decided there, not here.
                if (!IsAllyBeableTarget(avatarIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    continue;
                }
                // The rate is a 0 to 100 percentage from GetHPRatio; for example 30 HP out of 120
                // gives 25.
                float rate = GetAllyHPRatioByIndex(avatarIndex);
                // The strict comparison keeps the earlier index on a tie: eligible allies at 25,
                // 40 and 25 percent yield index 0.
                if (result < 0 || rate < minRate)
                {
                    result = avatarIndex;
                    minRate = rate;
                }
            }
            return result;
        }

        /// <summary>
        /// バトルデータ情報の取得（敵.弱っている順）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>敵ターゲットキャラクターインデックス</returns>
        private int GetEnemyTargetIndexByWeakened(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            int result = -1;
            float minRate = float.MaxValue;
            for (int enemyIndex = 0; enemyIndex < enemyNum_; enemyIndex++)
            {
                if (!IsEnemyBeableTarget(enemyIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    continue;
                }
                // The scale matches the ally scan; an enemy whose total max HP is 0 or less
                // reports 0 and so ranks as the weakest unless an earlier one also reports 0.
                float rate = GetEnemyHPRatioByIndex(enemyIndex);
                if (result < 0 || rate < minRate)
                {
                    result = enemyIndex;
                    minRate = rate;
                }
            }
            return result;
        }

        /// <summary>
        /// バトルデータ情報の取得（属性の状態変化成功率が一番高く倍率が付いているキャラクター）
        /// </summary>
        /// <returns>バトルデータ情報</returns>
        private int GetTargetIndexByWeakInAttackType(
            SkillElement skillElement,
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null,
            bool isRandom = false
            )
        {
            int result;
            // As in the other dispatchers, 0 means allies and every other value means enemies;
            // skillElement and isRandom pass through unchanged.
            if (actionInfo_.targetPartyIndex == 0)
            {
                result = GetAllyTargetIndexByWeakInAttackType(skillElement, aliveStateConds, orbStateConds, essences, resistConds, excludes, isRandom);
            }
            else
            {
                result = GetEnemyTargetIndexByWeakInAttackType(skillElement, aliveStateConds, orbStateConds, essences, resistConds, excludes, isRandom);
            }
            return result;
        }

        /// <summary>
        /// 属性の状態変化成功率が一番高く倍率が付いているキャラクター（味方）
        /// </summary>
        /// <returns>バトルデータ情報</returns>
        private int GetAllyTargetIndexByWeakInAttackType(
            SkillElement skillElement,
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null,
            bool isRandom = false
            )
        {
            // resultArray gathers every index tied at the current maximum so isRandom can pick
            // among them, while result keeps the first index that reached that maximum.
            List<int> resultArray = new List<int>();
            int result = -1;
            float maxRate = float.MinValue;
            for (int avatarIndex = 0; avatarIndex < avatarNum_; avatarIndex++)
            {
                if (!IsAllyBeableTarget(avatarIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    continue;
                }
                // The rate comes from GetAttackTypeStatusSuccessRateMagnifyRatio for this ally's
                // actor (party 0) against skillElement, and a larger value ranks higher.
                float Rate = GetAttackTypeStatusSuccessRateMagnifyRatio(GetActorByIndex(0, avatarIndex), skillElement);
                // A strictly higher rate drops the earlier ties; the first eligible ally enters
                // through result < 0 and is then added to resultArray by the equality check below.
                if (result < 0 || Rate > maxRate)
                {
                    resultArray.Clear();
                    result = avatarIndex;
                    maxRate = Rate;
                }
                // Example: rates 10, 30, 30 at indices 0, 1, 2 leave resultArray as [1, 2] and
                // result as 1.
                if (Rate == maxRate)
                {
                    resultArray.Add(avatarIndex);
                }
            }

            // Without isRandom the lowest tied index is returned; with it, Unity's
            // Random.Range(int, int) excludes its upper bound, so each tied index has chance
            // 1/count. When no ally qualified the list is empty and result stays -1.
            if(isRandom)
            {
                int count = resultArray.Count;
                if(count > 0)
                {
                    int randomIndex = Random.Range(0, count);
                    result = resultArray[randomIndex];
                }
            }

            return result;
        }

        /// <summary>
        /// 属性の状態変化成功率が一番高く倍率が付いているキャラクター（敵）
        /// </summary>
        /// <returns>バトルデータ情報</returns>
        private int GetEnemyTargetIndexByWeakInAttackType(
            SkillElement skillElement,
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null,
            bool isRandom = false
            )
        {
            List<int> resultArray = new List<int>();
            int result = -1;
            float maxRate = float.MinValue;
            for (int enemyIndex = 0; enemyIndex < enemyNum_; enemyIndex++)
            {
                if (!IsEnemyBeableTarget(enemyIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    continue;
                }
                // Party 1 selects the enemy actor; the tie collection and random choice work as in
                // the ally version.
                float Rate = GetAttackTypeStatusSuccessRateMagnifyRatio(GetActorByIndex(1, enemyIndex), skillElement);
                if (result < 0 || Rate > maxRate)
                {
                    resultArray.Clear();
                    result = enemyIndex;
                    maxRate = Rate;
                }
                if (Rate == maxRate)
                {
                    resultArray.Add(enemyIndex);
                }
            }

            // Example: tied enemies [0, 3] with isRandom return 0 or 3 with equal chance, and
            // without it always 0.
            if(isRandom)
            {
                int count = resultArray.Count;
                if(count > 0)
                {
                    int randomIndex = Random.Range(0, count);
                    result = resultArray[randomIndex];
                }
            }

            return result;
        }

        /// <summary>
        /// バトルアクション情報の取得（ターゲットキャラクター情報.優先度順）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>バトルデータ情報</returns>
        private int GetTargetIndexByPriority(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            int result;
            // Same party split as the other dispatchers; the two variants rank differently, allies
            // by party order and enemies by a priority table.
            if (actionInfo_.targetPartyIndex == 0)
            {
                result = GetAllyTargetIndexByPriority(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            }
            else
            {
                result = GetEnemyTargetIndexByPriority(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            }
            return result;
        }

        /// <summary>
        /// バトルデータ情報の取得（味方.優先度順）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>味方ターゲットキャラクターインデックス</returns>
        private int GetAllyTargetIndexByPriority(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            // For allies, priority is plain party order: the first eligible ally wins and the loop
            // stops.
            int result = -1;
            for (int avatarIndex = 0; avatarIndex < avatarNum_; avatarIndex++)
            {
                if (!IsAllyBeableTarget(avatarIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    continue;
                }
                result = avatarIndex;
                break;
            }
            return result;
        }

        /// <summary>
        /// バトルデータ情報の取得（敵.優先度順）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>敵ターゲットキャラクターインデックス</returns>
        private int GetEnemyTargetIndexByPriority(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            int result = -1;
            int minVal = int.MaxValue;
            for (int enemyIndex = 0; enemyIndex < enemyNum_; enemyIndex++)
            {
                // The same eligibility filter as the other enemy scans runs before any priority
                // lookup.
                if (!IsEnemyBeableTarget(enemyIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    continue;
                }
                // A lower value from BattleUty.GetEnemyPriority for the actor ID wins; the strict
                // comparison keeps the earlier index on equal values, so priorities 3, 1, 1 give
                // index 1.
                int val = BattleUty.GetEnemyPriority(GetActorByIndex(1, enemyIndex).GetActorID());
                if (result < 0 || val < minVal)
                {
                    result = enemyIndex;
                    minVal = val;
                }
            }
            return result;
        }

        /// <summary>
        /// バトルアクション情報の取得（ターゲットキャラクター情報.ステータス数順）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <param name="checkGood">指定バフフラグ</param>
        /// <param name="good">バフフラグ</param>
        /// <param name="checkTemporary">指定一時的フラグ</param>
        /// <param name="temporary">一時的フラグ</param>
        /// <param name="excludeEffects">除外する状態変化</param>
        /// <returns>ターゲットキャラクターインデックス</returns>
        private int GetTargetIndexByStatusNum(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null,
            bool checkGood = false,
            bool good = false,
            bool checkTemporary = false,
            bool temporary = false,
            List<StatusEffect> excludeEffects = null
            )
        {
            int result;
            // Besides the shared filters, the good, temporary and excludeEffects arguments reach
            // the status count unchanged.
            if (actionInfo_.targetPartyIndex == 0)
            {
                result = GetAllyTargetIndexByStatusNum(aliveStateConds, orbStateConds, essences, resistConds, excludes, checkGood, good, checkTemporary, temporary, excludeEffects);
            }
            else
            {
                result = GetEnemyTargetIndexByStatusNum(aliveStateConds, orbStateConds, essences, resistConds, excludes, checkGood, good, checkTemporary, temporary, excludeEffects);
            }
            return result;
        }

        /// <summary>
        /// バトルデータ情報の取得（味方.ステータス数順）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <param name="checkGood">指定バフフラグ</param>
        /// <param name="good">バフフラグ</param>
        /// <param name="checkTemporary">指定一時的フラグ</param>
        /// <param name="temporary">一時的フラグ</param>
        /// <param name="excludeEffects">除外するステータスの状態変化</param>
        /// <returns>味方ターゲットキャラクターインデックス</returns>
        private int GetAllyTargetIndexByStatusNum(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null,
            bool checkGood = false,
            bool good = false,
            bool checkTemporary = false,
            bool temporary = false,
            List<StatusEffect> excludeEffects = null)
        {
            int result = -1;
            int maxVal = int.MinValue;
            for (int avatarIndex = 0; avatarIndex < avatarNum_; avatarIndex++)
            {
                if (!IsAllyBeableTarget(avatarIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    continue;
                }
                CharacterBattleStatus status = GetActorByIndex(0, avatarIndex).GetBattleStatus();
                // GetStatusTypeNum counts this ally's status effects under the good, temporary and
                // excludeEffects filters; the ally with the largest count wins, and ties keep the
                // earlier index.
                int val = status.GetStatusTypeNum(checkGood, good, checkTemporary, temporary, null, excludeEffects);
                if (result < 0 || val > maxVal)
                {
                    result = avatarIndex;
                    maxVal = val;
                }
            }
            return result;
        }

        /// <summary>
        /// バトルデータ情報の取得（敵.ステータス数順）
        /// 同じステータス総数の敵が居たときは低優先度の敵を優先させる
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <param name="checkGood">指定バフフラグ</param>
        /// <param name="good">バフフラグ</param>
        /// <param name="checkTemporary">指定一時的フラグ</param>
        /// <param name="temporary">一時的フラグ</param>
        /// <param name="excludeEffects">除外するステータスの状態変化</param>
        /// <returns>敵ターゲットキャラクターインデックス</returns>
        private int GetEnemyTargetIndexByStatusNum(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null,
            bool checkGood = false,
            bool good = false,
            bool checkTemporary = false,
            bool temporary = false,
            List<StatusEffect> excludeEffects = null)
        {
            // maxVal holds the best count so far and minVal the priority value of the current
            // pick, used only to break count ties.
            int result = -1;
            int maxVal = int.MinValue;
            int minVal = int.MaxValue;
            for (int enemyIndex = 0; enemyIndex < enemyNum_; enemyIndex++)
            {
                if (!IsEnemyBeableTarget(enemyIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                {
                    continue;
                }
                CharacterBattleStatus status = GetActorByIndex(1, enemyIndex).GetBattleStatus();
                int val = status.GetStatusTypeNum(checkGood, good, checkTemporary, temporary, null, excludeEffects);
                // A lower value from GetEnemyPriority ranks higher here, matching
                // GetEnemyTargetIndexByPriority.
                int minVal_ = BattleUty.GetEnemyPriority(GetActorByIndex(1, enemyIndex).GetActorID());
                // Example: counts 2, 3, 3 with priorities 5, 4, 1 pick index 2: index 1 takes the
                // lead on count, then index 2 ties on count with the lower priority value.
                if (result < 0 || val > maxVal || (val == maxVal && minVal_ < minVal))
                {
                    result = enemyIndex;
                    maxVal = val;
                    minVal = minVal_;
                }
            }
            return result;
        }

        /// <summary>
        /// バトルアクション情報の取得（ターゲットキャラクター情報.ランダム選択）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>ターゲットキャラクターインデックス</returns>
        private int GetTargetIndexByRandom(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            int result;
            // The random variants share the same filters; the chosen index depends on Unity's
            // global random state.
            if (actionInfo_.targetPartyIndex == 0)
            {
                result = GetAllyTargetIndexByRandom(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            }
            else
            {
                result = GetEnemyTargetIndexByRandom(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            }
            return result;
        }

        /// <summary>
        /// バトルデータ情報の取得（味方.ランダム選択）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>味方ターゲットキャラクターインデックス</returns>
        private int GetAllyTargetIndexByRandom(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            // Draws a rank among eligible allies, then walks the party skipping ineligible ones
            // until that rank is reached. GetAllyBeableTargetNum has to count exactly the allies
            // IsAllyBeableTarget accepts; if it reports more, the walk can end without a match and
            // -1 is returned.
            int num = GetAllyBeableTargetNum(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            if (num > 0)
            {
                // Example: eligible allies at indices 0, 2 and 3 give num 3; a drawn numIndex of 1
                // returns index 2.
                int numIndex = Random.Range(0, num);
                int paramIndex = 0;
                for (int avatarIndex = 0; avatarIndex < avatarNum_; avatarIndex++)
                {
                    if (!IsAllyBeableTarget(avatarIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                    {
                        continue;
                    }
                    if (paramIndex == numIndex)
                    {
                        return avatarIndex;
                    }
                    paramIndex++;
                }
            }
            return -1;
        }

        /// <summary>
        /// バトルデータ情報の取得（敵.ランダム選択）
        /// </summary>
        /// <param name="aliveStateConds">対象生存状態条件</param>
        /// <param name="orbStateConds">対象オーブ状態条件</param>
        /// <param name="essences">対象属性条件</param>
        /// <param name="resistConds">対象耐性条件</param>
        /// <param name="excludes">除外対象キャラクター</param>
        /// <returns>敵ターゲットキャラクターインデックス</returns>
        private int GetEnemyTargetIndexByRandom(
            List<AliveStateCond> aliveStateConds = null,
            List<OrbStateCond> orbStateConds = null,
            List<Essence> essences = null,
            List<ResistCond> resistConds = null,
            List<BattleCharaIndex> excludes = null
            )
        {
            // The same rank-and-walk scheme as the ally version, drawing over eligible enemies
            // only; no eligible enemy returns -1 without drawing.
            int num = GetEnemyBeableTargetNum(aliveStateConds, orbStateConds, essences, resistConds, excludes);
            if (num > 0)
            {
                int numIndex = Random.Range(0, num);
                int paramIndex = 0;
                for (int enemyIndex = 0; enemyIndex < enemyNum_; enemyIndex++)
                {
                    if (!IsEnemyBeableTarget(enemyIndex, aliveStateConds, orbStateConds, essences, resistConds, excludes))
                    {
                        continue;
                    }
                    if (paramIndex == numIndex)
                    {
                        return enemyIndex;
                    }
                    paramIndex++;
                }
            }
            return -1;
        }

        /// <summary>
        /// アクション実行プレイヤーキャラクターインデックスの取得（素早さ）
        /// </summary>
        /// <param name="partyIndex">フォーメーションのインデックス</param>
        /// <param name="charaIndex">キャラクターのインデックス</param>
        /// <returns>成否</returns>
        private bool GetActionCharacterIndexByAgility(out int partyIndex, out int charaIndex)
        {
            // partyIndex_ and charaIndex_ hold the chosen actor; both stay 0 when no one
            // qualifies, so callers must check the returned flag before using the out values.
            bool result = false;
            int partyIndex_ = 0;
            int charaIndex_ = 0;

            // One loop covers both parties: indices below avatarNum_ are allies and the rest are
            // enemies offset by avatarNum_, so allies are always checked first.
            int totalNum = avatarNum_ + enemyNum_;
            int maxAgility = int.MinValue;
            for (int index = 0; index < totalNum; index++)
            {
                int partyIndex__;
                int charaIndex__;
                IBattleActor actor;
                if (index < avatarNum_)
                {
                    partyIndex__ = 0;
                    charaIndex__ = index;
                    // Characters that IsAllyDoableAction rejects are skipped before their action
                    // status is read; enemies go through IsEnemyDoableAction the same way.
                    if (!IsAllyDoableAction(charaIndex__))
                    {
                        continue;
                    }
                    actor = avatarInfoes_[charaIndex__].actor;
                }
                else
                {
                    partyIndex__ = 1;
                    charaIndex__ = index - avatarNum_;
                    if (!IsEnemyDoableAction(charaIndex__))
                    {
                        continue;
                    }
                    actor = enemyInfoes_[charaIndex__].actor;
                }
                // Characters without a selected action, or whose action is already done, do not
                // take part.
                if (!actor.GetActionStatus().IsActionSelect())
                {
                    continue;
                }
                if (actor.GetActionStatus().ActionDone)
                {
                    continue;
                }
                // ActionSelectIndex picks the chosen entry in ActionInfos, and its SkillID drives
                // the immediate-execution rules below.
                int selectIndex = actor.GetActionStatus().ActionSelectIndex;
                string skillID = actor.GetActionStatus().ActionInfos[selectIndex].SkillID;
                bool isExec = false;
                SkillData skillData = BattleUty.GetSkillData(skillID);
                // Buff and Defend skills go at once unless the skill has a cover status effect;
                // such cover skills fall back to the induction check and agility.
                if (skillData.Type == SkillType.Buff || skillData.Type == SkillType.Defend)
                {
                    if (!skillData.HasCoverStatusEffect())
                    {
                        isExec = true;
                    }
                }
                if (!isExec)
                {
                    // Otherwise an ActionPrioritize induction effect at SelectActionCharacter
                    // timing also makes the action go at once; other effect kinds are ignored
                    // here.
                    IList<InductionInfo> inductionEffect = GetInductionEffect(InductionTiming.SelectActionCharacter, actor, skillID);
                    if (inductionEffect != null && inductionEffect.Count > 0)
                    {
                        foreach (var effect in inductionEffect)
                        {
                            InductionEffect effectType = effect.GetEffect();
                            switch (effectType)
                            {
                                case InductionEffect.ActionPrioritize: // アクションがすぐに実行される
                                    isExec = true;
                                    break;
                            }
                            if (isExec)
                            {
                                break;
                            }
                        }
                    }
                }
                // An immediate actor ends the search, so among several immediate actors the first
                // in ally-then-enemy order wins whatever the agility.
                if (isExec)
                {
                    maxAgility = GetActorTotalAgility(actor);
                    partyIndex_ = partyIndex__;
                    charaIndex_ = charaIndex__;
                    result = true;
                    break;
                }
                // Otherwise the highest total agility wins; with strict > an ally beats an enemy
                // of equal agility and an earlier index beats a later one.
                if (GetActorTotalAgility(actor) > maxAgility)
                {
                    maxAgility = GetActorTotalAgility(actor);
                    partyIndex_ = partyIndex__;
                    charaIndex_ = charaIndex__;
                    result = true;
                }
            }
            partyIndex = partyIndex_;
            charaIndex = charaIndex_;
            return result;
        }

        /// <summary>
        /// かばうをしているキャラクターの数の取得
        /// </summary>
        /// <param name="ally">味方かどうか</param>
        /// <returns>かばうをしているキャラクターの数</returns>
        private int GetCoverNum(bool ally)
        {
            if (ally)
            {
                return GetAllyCoverNum();
            }
            else
            {
                return GetEnemyCoverNum();
            }
        }

        /// <summary>
        /// かばうをしている味方キャラクターの数の取得
        /// </summary>
        /// <returns>かばうをしている味方キャラクターの数</returns>
        private int GetAllyCoverNum()
        {
            // Counts every ally with a cover status, with no alive or action check, so this count
            // bounds the ranks GetCoverIndexByActionTurn accepts.
            int result = 0;
            for (int avatarIndex = 0; avatarIndex < avatarNum_; avatarIndex++)
            {
                if (avatarInfoes_[avatarIndex].actor.GetBattleStatus().HasCoverStatus())
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// かばうをしている敵キャラクターの数の取得
        /// </summary>
        /// <returns>かばうをしている敵キャラクターの数</returns>
        private int GetEnemyCoverNum()
        {
            // Same count for enemies; TryChangeTargetByCover uses it as its loop bound.
            int result = 0;
            for (int enemyIndex = 0; enemyIndex < enemyNum_; enemyIndex++)
            {
                if (enemyInfoes_[enemyIndex].actor.GetBattleStatus().HasCoverStatus())
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// かばっているキャラクターのインデックスの取得 (パーティ順)
        /// </summary>
        /// <param name="ally">味方かどうか</param>
        /// <param name="index">インデックス</param>
        /// <returns>キャラクターインデックス</returns>
        private int GetCoverIndexByOrderInParty(bool ally, int index)
        {
            if (ally)
            {
                return GetAllyCoverIndexByOrderInParty(index);
            }
            else
            {
                return GetEnemyCoverIndexByOrderInParty(index);
            }
        }

        /// <summary>
        /// かばっている味方キャラクターのインデックスの取得 (パーティ順)
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>キャラクターインデックス</returns>
        private int GetAllyCoverIndexByOrderInParty(int index)
        {
            // index is a zero-based rank among covering allies in party order: with covers at
            // indices 1 and 4, index 0 returns 1, index 1 returns 4 and index 2 returns -1.
            int count = 0;
            for (int avatarIndex = 0; avatarIndex < avatarNum_; avatarIndex++)
            {
                if (avatarInfoes_[avatarIndex].actor.GetBattleStatus().HasCoverStatus())
                {
                    if (count == index)
                    {
                        return avatarIndex;
                    }
                    else
                    {
                        count++;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// かばっている敵キャラクターのインデックスの取得 (パーティ順)
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>キャラクターインデックス</returns>
        private int GetEnemyCoverIndexByOrderInParty(int index)
        {
            // Enemy version of the same rank walk; a rank past the last covering enemy returns -1.
            int count = 0;
            for (int enemyIndex = 0; enemyIndex < enemyNum_; enemyIndex++)
            {
                if (enemyInfoes_[enemyIndex].actor.GetBattleStatus().HasCoverStatus())
                {
                    if (count == index)
                    {
                        return enemyIndex;
                    }
                    else
                    {
                        count++;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// かばっているキャラクターのインデックスの取得 (アクション順)
        /// </summary>
        /// <param name="ally">味方かどうか</param>
        /// <param name="index">インデックス</param>
        /// <returns>キャラクターインデックス</returns>
        private int GetCoverIndexByActionTurn(bool ally, int index)
        {
            // temp holds one packed sort key per covering character: the smallest passed-turn
            // count among its cover statuses in the high 16 bits and its party index in the low 16
            // bits.
            List<int> temp = new List<int>();
            int num = ally ? avatarNum_ : enemyNum_;
            for (int charaIndex = 0; charaIndex < num; charaIndex++)
            {
                IBattleActor actor = GetActorByIndex(ally ? 0 : 1, charaIndex);
                if (actor.GetBattleStatus().HasCoverStatus())
                {
                    int minNum = int.MaxValue;
                    // For a character with several cover statuses, the smallest passed-turn count
                    // decides its place.
                    int coverNum = actor.GetBattleStatus().GetCoverStatusNum();
                    for (int i = 0; i < coverNum; i++)
                    {
                        int passTurnNum = actor.GetBattleStatus().GetCoverPassedTurnNum(i);
                        if (passTurnNum < minNum)
                        {
                            minNum = passTurnNum;
                        }
                    }
                    // minNum stays at int.MaxValue only when GetCoverStatusNum reports no
                    // statuses, and such a character is left out of the order.
                    if (minNum < int.MaxValue)
                    {
                        // Example: character 2 with 1 passed turn packs to 0x10002, and character
                        // 0 with 3 passed turns packs to 0x30000.
                        temp.Add(((short)minNum << 16) | charaIndex);
                    }
                }
            }

            // The ascending sort orders by passed turns first and by party index on equal turns,
            // so character 2 above comes before character 0; this holds while turn counts and
            // indices fit in 16 bits.
            temp.Sort((value1, value2) =>
            {
                return value1 - value2;
            });

            // An out-of-range rank returns -1; the mask takes the character index back out of the
            // key.
            if (index >= 0 && index < temp.Count)
            {
                return temp[index] & 0xffff;
            }
            return -1;
        }

        /// <summary>
        /// ターゲットがかばうを持っている場合の変更
        /// </summary>
        /// <returns>変更の有無</returns>
        private bool TryChangeTargetByCover(int candidateIndex, out float damageRatio)
        {
            bool result = false;
            // damageRatio starts at 1, meaning no reduction, and stays there whenever no cover
            // applies.
            damageRatio = 1f;
            // The skill data is read here only to tell area skills apart in the cover-all check
            // below.
            SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
            bool ally = IsTargetAlly();
            // Covering characters are looked up on the target's side only, so only teammates of
            // the original target can step in.
            int coverNum = GetCoverNum(ally);
            if (coverNum <= 0)
            {
                return result;
            }
            for (int i = 0; i < coverNum; i++)
            {
                // partyIndex is the target's party, and charaIndex is the i-th covering character
                // in passed-turn order from GetCoverIndexByActionTurn.
                int partyIndex = actionInfo_.targetPartyIndex;
                int charaIndex = GetCoverIndexByActionTurn(ally, i);
                if (charaIndex >= 0)
                {
                    IBattleActor actor = GetActorByIndex(partyIndex, charaIndex);
                    int coverEffectNum = actor.GetBattleStatus().GetCoverStatusNum();
                    for (int j = 0; j < coverEffectNum; j++)
                    {
                        int successRate = actor.GetBattleStatus().GetCoverEffectSuccessRate(j);
                        // Random.Range(0, 100) returns 0 to 99, so a success rate of 100 or more
                        // always triggers, 0 or less never does, and 30 triggers on 30 of the 100
                        // values.
                        if (Random.Range(0, 100) < successRate)
                        {
                            if (skillData.Target.IsForAll() && !actor.GetBattleStatus().GetCoverStatusInfo(j).Effect.IsCoverAll())
                            {
                                // 全体攻撃の場合は、かばう(全体)の対象にしかならない
                                continue;
                            }
                            // 対象を変更する
                            string sourceSkillID = actor.GetBattleStatus().GetCoverSourceSkillID(j);
                            // Example: a reduction of 30 gives damageRatio 0.7; a reduction above
                            // 100 would go negative and is clamped to 0 just below.
                            if (BattleUty.IsCoverDamageReductionSkillID(sourceSkillID))
                            {
                                // かばう条件付き特定攻撃威力減耗パッシブ
                                damageRatio = 1f - BattleUty.GetCoverDamageReductionRatio(sourceSkillID) / 100f;
                                if (damageRatio < 0f)
                                {
                                    damageRatio = 0f;
                                }
                            }
                            // Effects that are not cover-status kinds move the main target and the
                            // candidate slot; cover-status kinds leave those alone and only set
                            // statusTargetCharaIndex.
                            if (!actor.GetBattleStatus().GetCoverStatusInfo(j).Effect.IsCoverStatus())
                            {
                                actionInfo_.targetCharaIndex = charaIndex;
                                // A candidateIndex out of range, such as -1, skips the candidate
                                // update while targetCharaIndex still changes.
                                if (candidateIndex >= 0 && candidateIndex < actionInfo_.targetCharaCandidates.Count)
                                {
                                    actionInfo_.targetCharaCandidates[candidateIndex] = new BattleCharaIndex(partyIndex, charaIndex);
                                }
                            }
                            // statusTargetCharaIndex is written on every successful cover, whether
                            // or not the main target moved.
                            actionInfo_.statusTargetCharaIndex = charaIndex;
                            result = true;
                            // The first successful roll ends both loops, so at most one character
                            // covers and later statuses of the same character are not rolled.
                            break;
                        }
                    }
                    if (result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// アクションのアクター情報が正しいかどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsActorInfoLegal()
        {
            // Party 0 checks against the ally count and party 1 against the enemy count; any other
            // party index is illegal.
            if (actionInfo_.partyIndex == 0)
            {
                return actionInfo_.charaIndex >= 0 && actionInfo_.charaIndex < avatarNum_;
            }
            else if (actionInfo_.partyIndex == 1)
            {
                return actionInfo_.charaIndex >= 0 && actionInfo_.charaIndex < enemyNum_;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// アクションのターゲット情報が正しいかどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsTargetInfoLegal()
        {
            SkillData skillData = BattleUty.GetSkillData(actionInfo_.skillID);
            // Skills aimed at everyone are legal with at least one candidate and ignore
            // targetCharaIndex; single-target skills need targetCharaIndex in range for their
            // party.
            if (skillData.Target.IsForAll())
            {
                return actionInfo_.targetCharaCandidates.Count > 0;
            }
            else
            {
                if (actionInfo_.targetPartyIndex == 0)
                {
                    return actionInfo_.targetCharaIndex >= 0 && actionInfo_.targetCharaIndex < avatarNum_;
                }
                else if (actionInfo_.targetPartyIndex == 1)
                {
                    return actionInfo_.targetCharaIndex >= 0 && actionInfo_.targetCharaIndex < enemyNum_;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// アクターのパーティインデックスの取得
        /// </summary>
        /// <returns>パーティインデックス</returns>
        private int GetActorPartyIndex()
        {
            return actionInfo_.partyIndex;
        }

        /// <summary>
        /// アクターのキャラクターインデックスの取得
        /// </summary>
        /// <returns>キャラクターインデックス</returns>
        private int GetActorCharacterIndex()
        {
            return actionInfo_.charaIndex;
        }

        /// <summary>
        /// アクターのキャラデータの取得
        /// </summary>
        /// <returns>キャラデータ</returns>
        private IBattleActor GetActor()
        {
            // An illegal actor record gives null, so callers such as IsActorPlayer get false
            // instead of indexing out of range.
            if (IsActorInfoLegal())
            {
                if (actionInfo_.partyIndex == 0)
                {
                    return avatarInfoes_[actionInfo_.charaIndex].actor;
                }
                else if (actionInfo_.partyIndex == 1)
                {
                    return enemyInfoes_[actionInfo_.charaIndex].actor;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// アクターが味方かどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsActorAlly()
        {
            return GetActorPartyIndex() == 0;
        }

        /// <summary>
        /// アクターが敵かどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsActorEnemy()
        {
            return GetActorPartyIndex() == 1;
        }

        /// <summary>
        /// アクターがプレイヤーかどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsActorPlayer()
        {
            // The is test yields false for null, so an illegal actor counts as neither player nor
            // monster.
            return GetActor() is PlayerData;
        }

        /// <summary>
        /// アクターがモンスターかどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsActorMonster()
        {
            return GetActor() is EnemyData;
        }

        /// <summary>
        /// ターゲットのパーティインデックスの取得
        /// </summary>
        /// <returns>パーティインデックス</returns>
        private int GetTargetPartyIndex()
        {
            return actionInfo_.targetPartyIndex;
        }

        /// <summary>
        /// ターゲットのキャラクターインデックスの取得
        /// </summary>
        /// <returns>キャラクターインデックス</returns>
        private int GetTargetCharacterIndex()
        {
            return actionInfo_.targetCharaIndex;
        }

        /// <summary>
        /// ターゲットキャラデータの取得
        /// </summary>
        /// <returns>ターゲットキャラデータ</returns>
        private IBattleActor GetTargetActor()
        {
            // Unlike GetActor, this does no range check on targetCharaIndex and depends on a
            // target that IsTargetInfoLegal would accept.
            if (actionInfo_.targetPartyIndex == 0)
            {
                return avatarInfoes_[actionInfo_.targetCharaIndex].actor;
            }
            else if (actionInfo_.targetPartyIndex == 1)
            {
                return enemyInfoes_[actionInfo_.targetCharaIndex].actor;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// ターゲットが味方かどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsTargetAlly()
        {
            return GetTargetPartyIndex() == 0;
        }

        /// <summary>
        /// ターゲットが敵かどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsTargetEnemy()
        {
            return GetTargetPartyIndex() == 1;
        }

        /// <summary>
        /// ターゲットがプレイヤーかどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsTargetPlayer()
        {
            return GetTargetActor() is PlayerData;
        }

        /// <summary>
        /// ターゲットがモンスターかどうか
        /// </summary>
        /// <returns>判定結果</returns>
        private bool IsTargetMonster()
        {
            return GetTargetActor() is EnemyData;
        }

        /// <summary>
        /// ターゲットのエフェクト位置の取得
        /// </summary>
        /// <returns>ターゲットのエフェクト位置</returns>
        private Vector3 GetTargetEffectPos()
        {
            // Uses actionInfo_.targetCharaIndex, so it needs a valid single target; the party-wide
            // point comes from GetTargetPartyAverageEffectPos.
            return GetEffectPosByIndex(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);
        }

        /// <summary>
        /// ターゲットのパーティの位置の平均の取得
        /// </summary>
        /// <returns>ターゲットのパーティの位置の平均</returns>
        private Vector3 GetTargetPartyAverageEffectPos()
        {
            return GetPartyAverageEffectPos(actionInfo_.targetPartyIndex);
        }

        /// <summary>
        /// パーティインデックスによるアクター数の取得
        /// </summary>
        /// <param name="partyIndex">パーティインデックス</param>
        /// <returns>アクター数</returns>
        private int GetActorNumByPartyIndex(int partyIndex)
        {
            if (partyIndex == 0)
            {
                return avatarNum_;
            }
            else if (partyIndex == 1)
            {
                return enemyNum_;
            }
            // Unknown party indices report 0 actors, so loops bounded by this result run zero
            // times.
            return 0;
        }

        /// <summary>
        /// キャラデータの取得
        /// </summary>
        /// <param name="partyIndex">フォーメーション順（0:味方|1:敵）</param>
        /// <param name="charaIndex">キャラクターインデックス</param>
        /// <returns>キャラデータ</returns>
        private IBattleActor GetActorByIndex(int partyIndex, int charaIndex)
        {
            // Unknown parties and out-of-range indices give null rather than failing, and several
            // helpers here depend on that.
            if (partyIndex == 0)
            {
                if (charaIndex >= 0 && charaIndex < avatarNum_)
                {
                    return avatarInfoes_[charaIndex].actor;
                }
            }
            else if (partyIndex == 1)
            {
                if (charaIndex >= 0 && charaIndex < enemyNum_)
                {
                    return enemyInfoes_[charaIndex].actor;
                }
            }
            return null;
        }

        /// <summary>
        /// アクターからバトル情報を取得する
        /// </summary>
        /// <param name="actor">アクター</param>
        private ActorInfo GetActorInfoByActor(IBattleActor actor, out int partyIndex, out int charaIndex)
        {
            // Matches by reference, searching allies before enemies. When the actor is in neither
            // list the out values are 0 and 0 and the result is null, so callers must test the
            // return value, not the out values.
            for (int i = 0; i < avatarNum_; i++)
            {
                if (avatarInfoes_[i].actor == actor)
                {
                    partyIndex = 0;
                    charaIndex = i;
                    return avatarInfoes_[i];
                }
            }
            for (int i = 0; i < enemyNum_; i++)
            {
                if (enemyInfoes_[i].actor == actor)
                {
                    partyIndex = 1;
                    charaIndex = i;
                    return enemyInfoes_[i];
                }
            }
            partyIndex = 0;
            charaIndex = 0;
            return null;
        }

        /// <summary>
        /// キャラクター(味方).インデックスによるHPの割合の取得
        /// </summary>
        /// <param name="charaIndex">キャラクターインデックス</param>
        /// <returns>HPの割合</returns>
        private float GetAllyHPRatioByIndex(int charaIndex)
        {
            return GetHPRatioByIndex(0, charaIndex);
        }

        /// <summary>
        /// キャラクター(敵).インデックスによるHPの割合の取得
        /// </summary>
        /// <param name="charaIndex">キャラクターインデックス</param>
        /// <returns>HPの割合</returns>
        private float GetEnemyHPRatioByIndex(int charaIndex)
        {
            return GetHPRatioByIndex(1, charaIndex);
        }

        /// <summary>
        /// キャラクター.インデックスによるHPの割合の取得
        /// </summary>
        /// <param name="partyIndex">フォーメーション順（0:味方|1:敵）</param>
        /// <param name="charaIndex">キャラクターインデックス</param>
        /// <returns>HPの割合</returns>
        private float GetHPRatioByIndex(int partyIndex, int charaIndex)
        {
            return GetHPRatio(GetActorByIndex(partyIndex, charaIndex));
        }

        /// <summary>
        /// アクターのHPの割合の取得
        /// </summary>
        /// <param name="actor">アクター</param>
        /// <returns>HPの割合</returns>
        private float GetHPRatio(IBattleActor actor)
        {
            if (actor != null)
            {
                int maxVal = actor.GetTotalMaxHp();
                if (maxVal > 0)
                {
                    // Percentage from current HP over total max HP: 30 of 120 gives 25. A null
                    // actor or a max HP of 0 or less gives 0.
                    return 100f * actor.GetHp() / maxVal;
                }
            }
            return 0f;
        }

        /// <summary>
        /// キャラクター.インデックスによる行動開始時HPの割合の取得
        /// </summary>
        /// <param name="partyIndex">フォーメーション順（0:味方|1:敵）</param>
        /// <param name="charaIndex">キャラクターインデックス</param>
        /// <returns>HPの割合</returns>
        private float GetHPRatioAtStartActionByIndex(int partyIndex, int charaIndex)
        {
            return GetHPRatioAtStartAction(GetActorByIndex(partyIndex, charaIndex));
        }

        /// <summary>
        /// アクターの行動開始時HPの割合の取得
        /// </summary>
        /// <param name="actor">アクター</param>
        /// <returns>HPの割合</returns>
        private float GetHPRatioAtStartAction(IBattleActor actor)
        {
            if (actor != null)
            {
                // Reads Hp and MaxHp from BattlePowerAtStartAction instead of the live values
                // GetHPRatio uses; the percentage scale and zero fallback are the same.
                BattlePower power = actor.GetBattleStatus().BattlePowerAtStartAction;
                int maxVal = power.MaxHp;
                if (maxVal > 0)
                {
                    return 100f * power.Hp / maxVal;
                }
            }
            return 0f;
        }

        /// <summary>
        /// バトル：キャラクター：インデックスによるエフェクト位置の取得
        /// </summary>
        /// <param name="partyIndex">フォーメーション順（0:味方|1:敵）</param>
        /// <param name="charaIndex">キャラクターインデックス</param>
        /// <returns>エフェクト位置</returns>
        /// <remarks>
        /// フォーメーションによる位置決定管理</remarks>
        private Vector3 GetEffectPosByIndex(int partyIndex, int charaIndex)
        {
            Vector3 result = Vector3.zero;
            float battleScale = battleScale_;
            IBattleActor actor = GetActorByIndex(partyIndex, charaIndex);
            // Any party index other than 0 reads enemyInfoes_, and charaIndex is not range-checked
            // here, while actor may be null if GetActorByIndex rejected the index.
            ActorInfo actorInfo = partyIndex == 0 ? avatarInfoes_[charaIndex] : enemyInfoes_[charaIndex];
            if (actorInfo.model != null)
            {
                // Player models use their model position raised by 60 times battleScale; other
                // actors use the object from GetAtariAttachGameObject and stay at zero when it is
                // missing.
                if (actor is PlayerData)
                {
                    result = actorInfo.model.GetPos();
                    result.y += 60f * battleScale;
                }
                else
                {
                    GameObject atariGO = actorInfo.model.GetAtariAttachGameObject();
                    if (atariGO != null)
                    {
                        result = atariGO.transform.position;
                    }
                }
            }
            // z is forced to -15.5 whatever the source position.
            result.z = -15.5f;
            return result;
        }

        /// <summary>
        /// バトル：キャラクターの位置の平均の取得
        /// </summary>
        /// <param name="partyIndex">フォーメーション順（0:味方|1:敵）</param>
        /// <returns>キャラクターの位置の平均</returns>
        private Vector3 GetPartyAverageEffectPos(int partyIndex)
        {
            // Averages the effect positions of every member of the party with no alive check; an
            // empty or unknown party gives the zero vector.
            Vector3 result = Vector3.zero;
            if (partyIndex == 0)
            {
                if (avatarNum_ > 0)
                {
                    for (int avatarIndex = 0; avatarIndex < avatarNum_; avatarIndex++)
                    {
                        result += GetEffectPosByIndex(partyIndex, avatarIndex);
                    }
                    result /= avatarNum_;
                }
            }
            else if (partyIndex == 1)
            {
                if (enemyNum_ > 0)
                {
                    for (int avatarIndex = 0; avatarIndex < enemyNum_; avatarIndex++)
                    {
                        result += GetEffectPosByIndex(partyIndex, avatarIndex);
                    }
                    result /= enemyNum_;
                }
            }
            result.z = -15.5f;
            return result;
        }

        /// <summary>
        /// キャラクター全員の位置の平均の取得
        /// </summary>
        /// <returns>キャラクター全員の位置の平均</returns>
        private Vector3 GetWholeAverageEffectPos()
        {
            Vector3 result = Vector3.zero;
            // Averages the two party averages, not all characters, so each side weighs the same.
            // An empty party adds the zero vector: an ally average of (100, 0) with no enemies
            // gives (50, 0).
            for (int i = 0; i < 2; i++)
            {
                result += GetPartyAverageEffectPos(i);
            }
            result *= 0.5f;
            result.z = -15.5f;
            return result;
        }

        /// <summary>
        /// バトル：キャラクター：インデックスによるエフェクトノード位置の取得
        /// </summary>
        /// <param name="partyIndex">フォーメーション順（0:味方|1:敵）</param>
        /// <param name="charaIndex">キャラクターインデックス</param>
        /// <returns>エフェクト位置</returns>
        private Vector3 GetEffectNodePosByIndex(int partyIndex, int charaIndex, string nodeName)
        {
            // Returns zero when the index is invalid, the effect or its sprite is missing,
            // nodeName is empty, or no node of that name exists; a found node's position gets z
            // -16.5.
            Vector3 result = Vector3.zero;
            Effect effect = null;
            if (partyIndex == 0)
            {
                if (charaIndex >= 0 && charaIndex < avatarNum_)
                {
                    effect = avatarInfoes_[charaIndex].effect;
                }
            }
            else if (partyIndex == 1)
            {
                if (charaIndex >= 0 && charaIndex < enemyNum_)
                {
                    effect = enemyInfoes_[charaIndex].effect;
                }
            }
            if (effect != null && effect.GetSprite() != null)
            {
                if (!string.IsNullOrEmpty(nodeName))
                {
                    GameObject nodeGO = effect.GetSprite().FindGameObject(nodeName);
                    if (nodeGO != null)
                    {
                        Vector3 pos = nodeGO.transform.position;
                        result = new Vector3(pos.x, pos.y, -16.5f);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// エフェクトの拡大率の取得
        /// </summary>
        /// <returns>エフェクトの拡大率</returns>
        private Vector3 GetEffectScale()
        {
            float battleScale = battleScale_;
            // Example: a battleScale of 2 gives 1.125 on x and y, while z stays 1.
            float effectScale = 0.5625f * battleScale;
            return new Vector3(effectScale, effectScale, 1f);
        }

        /// <summary>
        /// 全体用エフェクトの拡大率の取得
        /// </summary>
        /// <returns>全体用エフェクトの拡大率</returns>
        private Vector3 GetAllEffectScale()
        {
            float battleScale = battleScale_;
            // Same formula and result as GetEffectScale.
            float effectScale = 0.5625f * battleScale;
            return new Vector3(effectScale, effectScale, 1f);
        }

        /// <summary>
        /// バトル全体用エフェクトの拡大率の取得
        /// </summary>
        /// <returns>バトル全体用エフェクトの拡大率</returns>
        private Vector3 GetWholeEffectScale()
        {
            float battleScale = battleScale_;
            // Uses WHOLE_EFFECT_SCALE_STD in place of 0.5625; z stays 1 here as well.
            float effectScale = WHOLE_EFFECT_SCALE_STD * battleScale;
            return new Vector3(effectScale, effectScale, 1f);
        }

        /// <summary>
        /// バトル中のオフセットから疑似3Dのオフセットの取得
        /// </summary>
        /// <param name="ofs">バトル中のオフセット</param>
        /// <returns>疑似3Dのオフセット</returns>
        private Vector3 GetPseudo3DOffsetByBattleOffset(Vector3 ofs)
        {
            float battleScale = battleScale_;
            // x and y are scaled and z comes from y, so offsets with larger y get larger z.
            // Example: ofs (10, 100) at scale 1 gives (10, 100, 0.5).
            return new Vector3(ofs.x * battleScale, ofs.y * battleScale, ofs.y * battleScale * 0.005f);
        }

        /// <summary>
        /// プレイヤーの攻撃アイテムの種別の取得
        /// </summary>
        /// <returns>プレイヤーの攻撃アイテムの種別</returns>
        private EquipmentItemType GetActorPlayerAttackEquipmentItemType()
        {
            PlayerData player = GetActor() as PlayerData;
            if (player != null)
            {
                // Integer division maps each block of four skill indices to one equipment slot:
                // skillIndex 5 gives slot 1.
                PlayerEquipSlot slot = (PlayerEquipSlot)(actionInfo_.skillIndex / 4);
                return player.GetEquip(slot).Type;
            }
            // Non-player actors, including a null actor, report Sword.
            return EquipmentItemType.Sword;
        }

        /// <summary>
        /// 攻撃の命中率の乗算の取得
        /// </summary>
        /// <returns>攻撃の命中率の乗算</returns>
        private float CalcAttackAccuracy()
        {
            float result;
            // The base hit comes from the agility ratio; induction effects at CalcAttackAccuracy
            // timing then scale it or replace it.
            int agility = GetActorTotalAgility();
            int targetAgility = GetTargetTotalAgility();
            IList<InductionInfo> inductionEffect = GetInductionEffect(InductionTiming.CalcAttackAccuracy, GetActor(), null);
            // paramAccuracyRate is a percentage starting at 100, and a paramAccuracyFixed of -1
            // means no fixed value is set.
            float paramAccuracyRate = 100f;
            float paramAccuracyFixed = -1f;
            if (inductionEffect != null && inductionEffect.Count > 0)
            {
                foreach (var effect in inductionEffect)
                {
                    InductionEffect effectType = effect.GetEffect();
                    switch (effectType)
                    {
                        case InductionEffect.AccuracyPercent: // 命中率倍率
                            float paramVal = effect.GetValue();
                            // Each AccuracyPercent effect multiplies in: values 50 and 80 give 100
                            // * 0.5 * 0.8 = 40.
                            paramAccuracyRate *= paramVal / 100f;
                            break;
                        case InductionEffect.AccuracyFixed: // 命中率固定値
                            float paramAccuracyFixedTemp = effect.GetValue();
                            // With several AccuracyFixed effects the last one in the list wins; a
                            // value of 75 becomes 0.75.
                            paramAccuracyFixed = paramAccuracyFixedTemp / 100f;
                            break;
                    }
                }
            }
            // A target with no agility is always fully hit; an attacker with no agility against a
            // positive target gets the 0.3 floor.
            if (targetAgility <= 0)
            {
                result = 1f;
            }
            else if (agility <= 0)
            {
                result = 0.3f;
            }
            else
            {
                // The curve maps coef from 0.3 to 1 onto 0.3 to 1 linearly, which reduces to coef
                // itself. Example: agility 80 against 100 gives coef 0.86 and result 0.86; 20
                // against 100 gives 0.26, raised to 0.3.
                float coef = (float)agility / targetAgility + 0.06f;
                if (coef >= 1f)
                {
                    result = 1f;
                }
                else if (coef <= 0.3f)
                {
                    result = 0.3f;
                }
                else
                {
                    result = 0.3f + 0.7f * (coef - 0.3f) / (1f - 0.3f);
                }
            }
            // Precise skills replace the agility result with 1 but are still scaled by
            // AccuracyPercent effects and can be replaced by AccuracyFixed.
            if (BattleUty.IsPreciseSkillID(actionInfo_.skillID))
            {
                result = 1f;
            }
            // Example: a base of 0.86 with a rate of 40 gives 0.344.
            result = result * paramAccuracyRate / 100f;
            // A fixed value replaces everything above, including the precise rule and the
            // percentage scaling.
            if (paramAccuracyFixed >= 0f)
            {
                result = paramAccuracyFixed;
            }
            // The final multiplier is kept within 0 to 1, so rates above 100 cannot push a hit
            // past certainty.
            if (result < 0f)
            {
                result = 0f;
            }
            else if (result > 1f)
            {
                result = 1f;
            }
            return result;
        }

        /// <summary>
        /// 攻略入力演出攻撃命中率の乗算の取得
        /// </summary>
        /// <returns>攻略入力演出攻撃命中率の乗算</returns>
        private float CalcCollectAttackAccuracy()
        {
            // Always 1, so this accuracy never lowers a hit.
            float result = 1f;
            return result;
        }
    }
}
