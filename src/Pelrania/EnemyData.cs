/*
 * Represents one enemy in battle as a BattleActor built from its MonsterData master record.
 * Construction copies the record's base power, skills, weaknesses, resistances and essence into
 * fresh per-battle status objects and resets the drop flags, while drop queries look the record up
 * again by EnemyID. GetProgressData and ParseProgressData save and restore the statuses and flags
 * as a keyed dictionary, so both must use the same key names. Static helpers check the enemy_ ID
 * prefix and build localized display names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pelrania;

namespace Pelrania
{
    /// <summary>
    /// 敵データ
    /// </summary>
    public class EnemyData : BattleActor
    {
        /// <summary>
        /// Per-instance status objects, all created together in InitStatus and handed out only
        /// through the Get* overrides.
        /// </summary>
        private BattleDamage battleDamage_;
        private BattlePower battlePower_;
        private CharacterActionStatus actionStatus_;
        private CharacterBattleStatus battleStatus_;
        private CharacterStatusDisplay statusDisplay_;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="enemyID">エネミーID(キャラマスタに登録されているもの限定)</param>
        public EnemyData(string enemyID)
        {
            // The ID is resolved through the master data first; EnemyID then comes from the
            // returned record's own ID, not from this argument.
            this.Init(BattleUty.GetMonsterData(enemyID));
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">キャラデータ</param>
        public EnemyData(MonsterData data)
        {
            this.Init(data);
        }

        /// <summary>
        /// 敵ID
        /// </summary>
        public string EnemyID { get; set; }

        /// <summary>
        /// 有効なIDか
        /// </summary>
        /// <returns>bool</returns>
        public bool IsValidID()
        {
            return IsValidID(EnemyID);
        }

        /// <summary>
        /// TextMngに登録されているファイルにアクセスする際のキー名を取得
        /// </summary>
        /// <returns>string</returns>
        public override string GetActorName()
        {
            // Both the text key and the actor ID are the raw enemy ID.
            return EnemyID;
        }

        /// <summary>
        /// IDを取得
        /// </summary>
        /// <returns>ID</returns>
        public override string GetActorID()
        {
            return EnemyID;
        }

        /// <summary>
        /// 表示用の名前を取得
        /// </summary>
        /// <returns></returns>
        public string GetDispName()
        {
            return GetDispName(EnemyID);
        }

        /// <summary>
        /// ドロップアイテムIDを取得
        /// </summary>
        /// <param name="overkill"></param>
        /// <param name="rare"></param>
        /// <returns>ドロップアイテムID</returns>
        public override string GetDropID(bool overkill, bool rare)
        {
            // The master record is fetched again on each call instead of being kept. The two flags
            // pick one of four fields: overkill and rare gives OverkillRareDrop, overkill alone
            // gives OverkillCommonDrop, rare alone gives RegularRareDrop, and neither gives
            // RegularCommonDrop.
            MonsterData data = BattleUty.GetMonsterData(EnemyID);
            if (overkill)
            {
                return rare ? data.OverkillRareDrop : data.OverkillCommonDrop;
            }
            else
            {
                return rare ? data.RegularRareDrop : data.RegularCommonDrop;
            }
        }

        /// <summary>
        /// ドロップ率を取得
        /// </summary>
        /// <param name="rare"></param>
        /// <returns>ドロップ率</returns>
        public double GetDropRate(bool rare)
        {
            MonsterData data = BattleUty.GetMonsterData(EnemyID);
            // Only two rates exist; overkill does not change the rate, only which item GetDropID
            // returns.
            return rare ? data.RareDropRate : data.DropRate;
        }

        /// <summary>
        /// 永続化用のデータを取得
        /// </summary>
        /// <returns>データ</returns>
        public IDictionary GetProgressData()
        {
            // Each nested status writes its own dictionary under a fixed key. These keys and the
            // four flag keys below are the ones ParseProgressData looks for, so renaming a key on
            // one side alone loses that value on reload.
            IDictionary data = new Dictionary<string, object>();
            data.Add("actionStatus", GetActionStatus().GetProgressData());
            data.Add("battleStatus", GetBattleStatus().GetProgressData());
            data.Add("battlePower", GetBattlePower().GetProgressData());

            data.Add("canDrop", CanDrop);					// 4.ドロップシステム
            data.Add("collected", Collected);				// 4.ドロップシステム
            data.Add("overkill", Overkill);				    // 4.ドロップシステム
            data.Add("finished", Finished);				    // 6.戦闘終了時ドロップ判定
            return data;
        }

        /// <summary>
        /// 永続化用のデータを解釈
        /// </summary>
        /// <param name="data">データ</param>
        public void ParseProgressData(IDictionary data)
        {
            // A null dictionary leaves the enemy exactly as constructed.
            if (data == null)
            {
                return;
            }

            // ステータス
            if (data.Contains("actionStatus"))
            {
                GetActionStatus().ParseProgressData(data["actionStatus"] as IDictionary);
            }
            if (data.Contains("battleStatus"))
            {
                GetBattleStatus().ParseProgressData(data["battleStatus"] as IDictionary);
            }
            if (data.Contains("battlePower"))
            {
                GetBattlePower().ParseProgressData(data["battlePower"] as IDictionary);
            }

            // Values pass through ToString before bool.Parse, so both a stored bool and text such
            // as "True" are accepted; any other text makes bool.Parse throw FormatException.
            if (data.Contains("canDrop"))
            {
                CanDrop = bool.Parse(data["canDrop"].ToString());
            }
            if (data.Contains("collected"))
            {
                Collected = bool.Parse(data["collected"].ToString());
            }
            if (data.Contains("overkill"))
            {
                Overkill = bool.Parse(data["overkill"].ToString());
            }
            if (data.Contains("finished"))
            {
                Finished = bool.Parse(data["finished"].ToString());
            }
        }

        // #################### プライベートメソッド

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="data">データ</param>
        private void Init(MonsterData data)
        {
            // EnemyID is set before anything reads it, because the drop lookups and the
            // parameterless InitStatus resolve the record again from it. Drop and steal types
            // start at None, the enemy is not a boss, and it can drop but is not yet collected,
            // overkilled or finished.
            EnemyID = data.ID;

            DropType = BattleDropType.None;
            StealType = BattleDropType.None;
            Boss = false;

            CanDrop = true;
            Collected = false;
            Overkill = false;
            Finished = false;

            InitStatus(data);
        }

        /// <summary>
        /// 終了
        /// </summary>
        private void Term()
        {
        }

        /// <summary>
        /// 行動能力を取得
        /// </summary>
        /// <returns>行動能力</returns>
        public override CharacterActionStatus GetActionStatus()
        {
            return this.actionStatus_;
        }

        /// <summary>
        /// 戦闘能力を取得
        /// </summary>
        /// <returns>戦闘能力</returns>
        public override CharacterBattleStatus GetBattleStatus()
        {
            return this.battleStatus_;
        }

        /// <summary>
        /// ダメージ管理を取得
        /// </summary>
        /// <returns>ダメージ管理</returns>
        public override BattleDamage GetBattleDamage()
        {
            return this.battleDamage_;
        }

        /// <summary>
        /// 戦闘パワーを取得
        /// </summary>
        /// <returns>戦闘パワー</returns>
        public override BattlePower GetBattlePower()
        {
            return this.battlePower_;
        }

        /// <summary>
        /// ステータス：表示用を取得
        /// </summary>
        /// <returns>ステータス：表示用</returns>
        public override CharacterStatusDisplay GetStatusDisplay()
        {
            return this.statusDisplay_;
        }

        /// <summary>
        /// ステータスを初期化
        /// </summary>
        private void InitStatus()
        {
            // Rebuilds every status object from the master record for the current EnemyID,
            // replacing the existing ones.
            this.InitStatus(BattleUty.GetMonsterData(this.EnemyID));
        }

        /// <summary>
        /// ステータスを初期化
        /// </summary>
        /// <param name="monsterData">モンスターデータ</param>
        private void InitStatus(MonsterData monsterData)
        {
            // Empty collections are the defaults, so a null record still yields status objects
            // with no skills, weaknesses or resistances.
            List<string> actionIds = new List<string>();
            IDictionary<SkillElement, int> resistances = new Dictionary<SkillElement, int>();
            IDictionary<SkillElement, int> weaknesses = new Dictionary<SkillElement, int>();

            this.battlePower_ = new BattlePower();
            if (monsterData != null)
            {
                // battlePower_ is a new object filled from the record's BasePower, so it is a
                // separate instance from the one the record holds.
                this.battlePower_.CopyFrom(monsterData.BasePower);
                actionIds.AddRange(monsterData.Skills);
                // The number of times an element occurs in a list becomes its value: Weaknesses
                // [A, A, B] gives A→2 and B→1. Elements that are not listed get no entry at all
                // rather than 0.
                foreach (SkillElement element in Enum.GetValues(typeof(SkillElement)))
                {
                    if (monsterData.Weaknesses.Contains(element))
                    {
                        weaknesses.Add(element, monsterData.Weaknesses.Count(x => x == element));
                    }
                    if (monsterData.Resistances.Contains(element))
                    {
                        resistances.Add(element, monsterData.Resistances.Count(x => x == element));
                    }
                }
            }

            this.actionStatus_ = new CharacterActionStatus(actionIds, null);
            // Essence starts as None and is replaced by the record's Essence (its Nature) only
            // when a record exists.
            this.battleStatus_ = new CharacterBattleStatus(resistances, Essence.None, false, weaknesses);
            if (monsterData != null)
            {
                this.battleStatus_.Essence = monsterData.Essence;
            }
            // The display object is created last, after the other statuses, and is given this
            // enemy.
            this.statusDisplay_ = new EnemyStatusDisplay(this);
            this.battleDamage_ = new BattleDamage();
        }

        /// <summary>
        /// 有効なIDか
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>bool</returns>
        public static bool IsValidID(string id)
        {
            // Case-insensitive prefix check: "ENEMY_01" and "enemy_01" pass, while null, empty or
            // unprefixed IDs fail. MonsterData.IsValidID applies the same rule.
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            return id.StartsWith("enemy_", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 表示用の名前を取得
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="plural">複数系にする場合はtrue(デフォルトはfalse)</param>
        /// <returns>string</returns>
        public static string GetDispName(string id, bool plural = false)
        {
            if (string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }
            // The text key is "MES_" plus the ID, with "_Plural" appended when plural is set; for
            // "enemy_01" with plural set this gives "MES_enemy_01_Plural". A null or empty ID
            // returns an empty string without touching TextMng.
            return TextMng.GetTextObj("MES_" + id + (plural ? "_Plural" : string.Empty)).GetDispText(0);
        }



        // #################### プロパティ

        /// <summary>
        /// ドロップタイプ
        /// </summary>
        public override BattleDropType DropType { get; set; }

        /// <summary>
        /// 盗むタイプ
        /// </summary>
        public override BattleDropType StealType { get; set; }

        /// <summary>
        /// ボスかどうか
        /// </summary>
        public override bool Boss { get; set; }

        /// <summary>
        /// ドロップ可能かどうか
        /// </summary>
        public override bool CanDrop { get; set; }

        /// <summary>
        /// 採取済み
        /// </summary>
        public override bool Collected { get; set; }

        /// <summary>
        /// オーバーキル
        /// </summary>
        public override bool Overkill { get; set; }

        /// <summary>
        /// ドロップ取得済み
        /// </summary>
        public override bool Finished { get; set; }
    }
}
