/*
 * Holds battle league state on the static BattleLeague instance, which the static constructor
 * creates with every collection empty and the reference date unset. The static Add and Set methods
 * fill it from received data, and each one quietly does nothing when BattleLeague is null. Tickets
 * regenerate lazily: SetupReferenceTickets stores a count and a reference date,
 * SetTimeToAddTickets stores the interval in minutes, and each UpdateBattleTickets call adds one
 * ticket per whole elapsed interval up to the maximum. A separate per-stat multiplier table, built
 * by SetupCorrectBattlePower, is applied to a player's battle power by AddCorrectBattlePower.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// バトルリーグデータ
    /// </summary>
    public class BattleLeagueData
    {
        /// <summary>
        /// Num is placed after the real members, so (int)BPKind.Num equals the number of kinds, 3.
        /// </summary>
        public enum BPKind
        {
            ThisWeek,   // 今週のバトルポイント
            LastWeek,   // 先週のバトルポイント
            Total,      // 累計のバトルポイント
            Num
        }
        /// <summary>
        /// Num is placed after the ten ranks, so (int)Rank.Num is 10 and the ranks can index arrays
        /// from Commoner = 0.
        /// </summary>
        public enum Rank
        {
            Commoner,   // 平民
            Hope,       // 謙虚な希望
            Winner,     // 勝ち組
            Noble,      // 貴族
            Baron,      // 男爵位
            Lord,       // 大貴族
            Royal,      // 王族
            King,       // 国王位
            Tycoon,     // 商売の神様
            Emperor,    // 神皇位
            Num
        }
        /// <summary>
        /// One ranking row, stored in the weekly dictionaries under the player's id, so the id is
        /// not repeated here.
        /// </summary>
        public struct RankingData
        {
            public string name;
            public PlayerJob job;
            public int level;
            public int thisWeekBP;
            public int lastWeekBP;
            public int totalBP;
            public RankingData (string _name, PlayerJob _job, int _level, int _thisWeekBP, int _lastWeekBP, int _totalBP)
            {
                name = _name;
                job = _job;
                level = _level;
                thisWeekBP = _thisWeekBP;
                lastWeekBP = _lastWeekBP;
                totalBP = _totalBP;
            }
        }
        /// <summary>
        /// The constructor takes (itemID, quantity, rank), which is not the order the fields are
        /// declared in, so callers must follow the parameter order.
        /// </summary>
        public struct RewardData
        {
            public int          rank;
            public string       itemID;
            public int          quantity;
            public RewardData (string _itemID, int _quantity, int _rank)
            {
                rank = _rank;
                itemID = _itemID;
                quantity = _quantity;
            }
        }

        // 定数
        public const int RANKING_LIST_MAX = 100;
        public const int RANK_IN_MAX = 1000;	// ランキング圏外の順位

        // 静的メンバ
        public static BattleLeagueData BattleLeague;
        /// <summary>
        /// DateTime(0) is the "not yet received" sentinel that IsValidDate tests for;
        /// SetupReferenceTickets stores it converted to local time, and UpdateBattleTickets moves
        /// it forward by whole intervals.
        /// </summary>
        private DateTime referenceDate_;                      // バトルチケットの基準日時
        /// <summary>
        /// Read as minutes by UpdateBattleTickets; zero or a negative value turns regeneration off.
        /// </summary>
        private int timeToAddTickets_;                        // 次回の自動加算までにかかる時間
        /// <summary>
        /// Stat multipliers keyed "Hp", "Attack", "Defense", "Magic" and "Speed"; the field stays
        /// null until SetupCorrectBattlePower runs, and AddCorrectBattlePower makes no change while
        /// it is null.
        /// </summary>
        private Dictionary<string, float> correctBattlePower_;        // 補正パラメータ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private BattleLeagueData ()
        {
        }

        /// <summary>
        /// スタティックコンストラクタ
        /// </summary>
        static BattleLeagueData ()
        {
            // The static constructor runs before the first member access, so every dictionary and
            // list exists before any Add call, unless a caller later replaces BattleLeague or one
            // of the properties that have public setters.
            BattleLeague					= new BattleLeagueData();
            BattleLeague.PlayerDataDic		= new Dictionary<string, PlayerData>();
            BattleLeague.MatchingPlayerDataDic = new Dictionary<string, PlayerData>();
            BattleLeague.RankingDataDic_ThisWeek = new Dictionary<string, RankingData>();
            BattleLeague.RankingDataDic_LastWeek = new Dictionary<string, RankingData>();
            BattleLeague.RewardDataList		= new List<RewardData>();
			BattleLeague.MatchingCountTable = new Dictionary<string, int>();
			BattleLeague.BattlePointTNR		= new Dictionary<string, int>();
            BattleLeague.EnemyConsumableItemList = new List<List<string>>();
            // The zero-tick date marks the ticket reference as unset until SetupReferenceTickets
            // runs.
            BattleLeague.referenceDate_     = new DateTime (0);
        }

        public List<RewardData> RewardDataList { get; private set; }
        public Dictionary<string, PlayerData>   PlayerDataDic { get; private set; }
        /// <summary>
        /// Unlike most collections here, this one and EnemyConsumableItemList have public setters,
        /// so callers may swap them out or set them to null.
        /// </summary>
        public Dictionary<string, PlayerData>   MatchingPlayerDataDic   { get; set; }
        public Dictionary<string, RankingData>  RankingDataDic_ThisWeek { get; private set; }
        public Dictionary<string, RankingData>  RankingDataDic_LastWeek { get; private set; }
        public Dictionary<string, int>          MatchingCountTable { get; private set; }
		public Dictionary<string, int>			BattlePointTNR { get; private set; }
        public List<List<string>>               EnemyConsumableItemList {get; set;}
        public int          BattleTicketsNum { get; private set; }	     // バトルチケットの数
        public int          BattleTicketsMax { get; private set; }		 // バトルチケットの最大値

        public static bool IsBattleLeagueJoin { get; set; }		// バトルリーグに参加したかどうか
		public static bool  IsLimitedTimeBattleLeague { get; set; }	// 期間限定バトルリーグかどうか

        /// <summary>
        /// プレイヤーデータを追加
        /// </summary>
        public static void AddPlayerData(string id, PlayerData playerData)
        {
            if (BattleLeague == null)
                return;

            // Dictionary.Add throws ArgumentException on a repeated id, so each player may be
            // added only once between resets.
            BattleLeague.PlayerDataDic.Add(id, playerData);
        }

        /// <summary>
        /// マッチングユーザをリストに加える
        /// </summary>
        public static void AddMatchingPlayerData(PlayerData playerData)
        {
            if (BattleLeague == null)
                return;

            // A repeated PlayerID is ignored instead of throwing, so the first data received for a
            // player is the one kept.
            if (BattleLeague.MatchingPlayerDataDic.ContainsKey(playerData.PlayerID))
                return;

            BattleLeague.MatchingPlayerDataDic.Add(playerData.PlayerID, playerData);
        }

        /// <summary>
        /// ランキングデータを追加
        /// </summary>
        public static void AddRangkingData(string id, string name, PlayerJob job, int level, int thisWeekBP, int lastWeekBP, int totalBP)
        {
            if (BattleLeague == null)
                return;

            // A repeated id throws from Dictionary.Add, and the dictionary is never cleared here,
            // so each id may be loaded only once.
            BattleLeague.RankingDataDic_ThisWeek.Add(id, new RankingData(name, job, level, thisWeekBP, lastWeekBP, totalBP));
        }

        /// <summary>
        /// ランキングデータを追加(先週ランキング)
        /// </summary>
        public static void AddRangkingData_LastWeek(string id, string name, PlayerJob job, int level, int thisWeekBP, int lastWeekBP, int totalBP)
        {
            if (BattleLeague == null)
                return;

            // Same rules as the this-week table, kept in a separate dictionary so both weeks can
            // be shown side by side.
            BattleLeague.RankingDataDic_LastWeek.Add(id, new RankingData(name, job, level, thisWeekBP, lastWeekBP, totalBP));
        }

        /// <summary>
        /// 報酬データを追加
        /// </summary>
        public static void AddRewardData(string itemID, int quantity, int rank)
        {
            if (BattleLeague == null)
                return;

            // Rewards are appended in call order, and duplicates are allowed.
            BattleLeague.RewardDataList.Add(new RewardData(itemID, quantity, rank));
        }

		/// <summary>
        /// ランキング順位表にキーと値を追加
		/// </summary>
		public static void AddBattlePointTNR(string key, int value)
		{
			if( BattleLeague == null )
				return;

			// Throws on a repeated key, like the other Add helpers here.
			BattleLeague.BattlePointTNR.Add(key, value);
		}

        public void SetupCorrectBattlePower(System.Collections.IDictionary power)
        {
            if (BattleLeague == null)
                return;

            // Each call builds a new table, so any stat absent from this power dictionary no
            // longer applies afterwards.
            BattleLeague.correctBattlePower_ = new Dictionary<string, float>();

            // Each value goes through ToString and then double.Parse with the current culture
            // before narrowing to float; a value that is not numeric throws FormatException and
            // leaves the table partly filled.
            if (power.Contains("Hp"))
            {
                BattleLeague.correctBattlePower_.Add("Hp", (float)double.Parse(power["Hp"].ToString()));
            }
            if (power.Contains("Attack"))
            {
                BattleLeague.correctBattlePower_.Add("Attack", (float)double.Parse(power["Attack"].ToString()));
            }
            if (power.Contains("Defense"))
            {
                BattleLeague.correctBattlePower_.Add("Defense", (float)double.Parse(power["Defense"].ToString()));
            }
            if (power.Contains("Magic"))
            {
                BattleLeague.correctBattlePower_.Add("Magic", (float)double.Parse(power["Magic"].ToString()));
            }
            if (power.Contains("Speed"))
            {
                // The server key "Speed" is kept as is and is applied to the Agility stat later.
                BattleLeague.correctBattlePower_.Add("Speed", (float)double.Parse(power["Speed"].ToString()));
            }
        }

        public void AddCorrectBattlePower(PlayerData player)
        {
            // With no table set up, the player's power is left unchanged.
            if (BattleLeague == null || BattleLeague.correctBattlePower_ == null)
                return;

            //--------------------------------------------
            // バトルパワー
            //--------------------------------------------
            if (BattleLeague.correctBattlePower_.ContainsKey("Hp"))
            {
                // Scales and rounds with Mathf.RoundToInt, which rounds halves to even: Hp 150 ×
                // 1.25 = 187.5 gives 188. MaxHp is then set equal to the new Hp, so the player
                // starts at full health. Calling this twice applies the multiplier twice.
                player.GetBattlePower().Hp = Mathf.RoundToInt(player.GetBattlePower().Hp * BattleLeague.correctBattlePower_["Hp"]);
                player.GetBattlePower().MaxHp = player.GetBattlePower().Hp;
            }
            if (BattleLeague.correctBattlePower_.ContainsKey("Attack"))
            {
                player.GetBattlePower().Attack = Mathf.RoundToInt(player.GetBattlePower().Attack * BattleLeague.correctBattlePower_["Attack"]);
            }
            if (BattleLeague.correctBattlePower_.ContainsKey("Defense"))
            {
                player.GetBattlePower().Defense = Mathf.RoundToInt(player.GetBattlePower().Defense * BattleLeague.correctBattlePower_["Defense"]);
            }
            if (BattleLeague.correctBattlePower_.ContainsKey("Magic"))
            {
                player.GetBattlePower().Magic = Mathf.RoundToInt(player.GetBattlePower().Magic * BattleLeague.correctBattlePower_["Magic"]);
            }
            if (BattleLeague.correctBattlePower_.ContainsKey("Speed"))
            {
                // The "Speed" multiplier scales Agility; for example Agility 40 × 0.9 = 36.
                player.GetBattlePower().Agility = Mathf.RoundToInt(player.GetBattlePower().Agility * BattleLeague.correctBattlePower_["Speed"]);
            }
        }

        public Dictionary<string, float> GetCorrectBattlePower()
        {
            if (BattleLeague == null)
                return null;

            // Returns the live dictionary, not a copy, so any change a caller makes changes the
            // multipliers that are applied.
            return BattleLeague.correctBattlePower_;
        }

        /// <summary>
        /// バトルチケットの数をセット
        /// </summary>
        public static void SetBattleTicketsNum(int num)
        {
            if (BattleLeague == null)
                return;

            BattleLeague.BattleTicketsNum = num;
        }

        /// <summary>
        /// バトルチケットの最大値をセット
        /// </summary>
        public static void SetBattleTicketsMax(int num)
        {
            if (BattleLeague == null)
                return;

            BattleLeague.BattleTicketsMax = num;
        }

        /// <summary>
        /// 次回の自動加算までにかかる時間をセット
        /// </summary>
        public static void SetTimeToAddTickets(int time)
        {
            if (BattleLeague == null)
                return;

            BattleLeague.timeToAddTickets_ = time;
        }

        public static bool IsValidDate()
        {
            if (BattleLeague == null)
                return false;

            // 基準日時が未設定のときは、情報が取れていない
            return (BattleLeague.referenceDate_.CompareTo(new DateTime(0)) == 0) ? false : true;
        }

        /// <summary>
        /// 基準日時から timeToAddTickets_ 分ごとに1枚ずつ最大値までチケットを加算し、次の加算までの時間を返す
        /// (基準日時が未設定なら false)
        /// </summary>
        public static bool UpdateBattleTickets(out TimeSpan timeLeft)
        {
            // timeLeft stays zero when the method returns false and also when tickets are already
            // at or above the maximum.
            timeLeft = TimeSpan.Zero;
            if (!IsValidDate() || BattleLeague.timeToAddTickets_ <= 0)
                return false;

            // The interval is converted to ticks: 30 minutes gives 18,000,000,000 ticks.
            long period = TimeSpan.FromMinutes(BattleLeague.timeToAddTickets_).Ticks;
            DateTime now = DateTimeManager.GetNowDateTime();
            // Integer division counts whole intervals only. With the reference at 10:00, now at
            // 11:10 and a 30-minute interval, count is 2. If now is earlier than the reference,
            // count is zero or negative and nothing changes.
            long count = (now - BattleLeague.referenceDate_).Ticks / period;
            if (count > 0)
            {
                // Tickets are added only while below the maximum and are capped there: 4 tickets
                // with a maximum of 5 and count 2 gives 5. A count above the maximum already is
                // never lowered.
                if (BattleLeague.BattleTicketsNum < BattleLeague.BattleTicketsMax)
                    BattleLeague.BattleTicketsNum = (int)Math.Min(BattleLeague.BattleTicketsMax, BattleLeague.BattleTicketsNum + count);
                // The reference moves forward by whole intervals even when tickets are full (10:00
                // becomes 11:00 in the example), so the partly elapsed interval is kept and time
                // spent at the cap does not build up into extra tickets.
                BattleLeague.referenceDate_ = BattleLeague.referenceDate_.AddTicks(count * period);
            }
            if (BattleLeague.BattleTicketsNum < BattleLeague.BattleTicketsMax)
                timeLeft = BattleLeague.referenceDate_.AddTicks(period) - now;
            return true;
        }

        /// <summary>
        /// 基準リソースデータと基準日時をセットアップ
        /// </summary>
        public static void SetupReferenceTickets(int referenceTickets, DateTime referenceDate)
        {
            if (BattleLeague == null)
                return;

            // This replaces the current count outright, and the reference date starts the next
            // regeneration interval.
            BattleLeague.BattleTicketsNum = referenceTickets;
            // ToLocalTime leaves a Local value unchanged and treats an Unspecified value as UTC.
            BattleLeague.referenceDate_ = referenceDate.ToLocalTime();
        }

        public static void SetupMatchingCountTable(System.Collections.Generic.IDictionary<string, object> table)
        {
            if (BattleLeague == null)
                return;

            foreach (KeyValuePair<string, object> kvp in table)
            {
                // Each value is parsed through ToString; the table is not cleared first, so
                // loading the same keys again throws from Dictionary.Add.
                BattleLeague.MatchingCountTable.Add(kvp.Key, int.Parse(kvp.Value.ToString()));
            }
        }
    }
}
