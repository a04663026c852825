/*
 * Tracks per-side combat tallies: the last skill IDs recorded, the latest damage and healing
 * amounts, and damage and healing totals kept per battle and per dungeon. Only three instances
 * exist, created by the static constructor: own side, enemies, and both combined.
 * ClearBattleQuantityRecordAll resets battle-level values on all three but keeps dungeon totals,
 * while ClearQuantityRecordAll resets everything. Values round-trip through a string-keyed
 * dictionary for saved progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public class BattleQuantityData
	{
		public static BattleQuantityData Quantity;	// 自身の量
		public static BattleQuantityData EnemyQuantity;	// 敵のさまざまな量
		public static BattleQuantityData WholeQuantity;	// 両方をあわせた量

		/// <summary>
		/// Private, so only the static constructor can create instances; Clear starts each with
		/// empty skill IDs and zero counters.
		/// </summary>
		private BattleQuantityData()
		{
			Clear();
		}

		static BattleQuantityData()
		{
			Quantity = new BattleQuantityData();
			EnemyQuantity = new BattleQuantityData();
			WholeQuantity = new BattleQuantityData();
		}

		public string LastSkillID	{ get; set; }
		public string LastTraceableSkillID	{ get; set; }
		public int LastDamageTaken	{ get; set; }
		public int LastHealTaken	{ get; set; }
		public int BattleTotalDamageTaken	{ get; set; }
		public int BattleTotalHealTaken	{ get; set; }
		public int DungeonTotalDamageTaken	{ get; set; }
		public int DungeonTotalHealTaken	{ get; set; }

		public static void ClearQuantityRecordAll()
		{
			Quantity.Clear();
			EnemyQuantity.Clear();
			WholeQuantity.Clear();
		}

		public static void ClearBattleQuantityRecordAll()
		{
			Quantity.ClearBattle();
			EnemyQuantity.ClearBattle();
			WholeQuantity.ClearBattle();
		}

		public void Clear()
		{
			LastSkillID = string.Empty;
			LastTraceableSkillID = string.Empty;
			LastDamageTaken = 0;
			LastHealTaken = 0;

			BattleTotalDamageTaken = 0;
			BattleTotalHealTaken = 0;

			DungeonTotalDamageTaken = 0;
			DungeonTotalHealTaken = 0;
		}

		/// <summary>
		/// Same as Clear except the two dungeon totals are kept, so they keep accumulating across
		/// battles.
		/// </summary>
		public void ClearBattle()
		{
			LastSkillID = string.Empty;
			LastTraceableSkillID = string.Empty;
			LastDamageTaken = 0;
			LastHealTaken = 0;

			BattleTotalDamageTaken = 0;
			BattleTotalHealTaken = 0;
		}

		/// <summary>
		/// Returns a new dictionary on each call, with the counters stored as boxed ints.
		/// </summary>
		public IDictionary GetProgressData()
		{
			IDictionary data = new Dictionary<string, object>();

			data.Add("lastSkillId", LastSkillID);
			data.Add("lastTraceableSkillId", LastTraceableSkillID);

			data.Add("lastDamageTaken", LastDamageTaken);
			data.Add("lastHealTaken", LastHealTaken);

			data.Add("battleTotalDamageTaken", BattleTotalDamageTaken);
			data.Add("battleTotalHealTaken", BattleTotalHealTaken);

			data.Add("dungeonTotalDamageTaken", DungeonTotalDamageTaken);
			data.Add("dungeonTotalHealTaken", DungeonTotalHealTaken);

			return data;
		}

		public void ParseProgressData(IDictionary data)
		{
			if(data == null)
			{
				return;
			}

			// Absent keys keep their current values. Counters are read back through ToString and
			// int.Parse, matching what GetProgressData writes.
			if (data.Contains("lastSkillId"))
			{
				LastSkillID = data["lastSkillId"].ToString();
			}

			if (data.Contains("lastTraceableSkillId"))
			{
				LastTraceableSkillID = data["lastTraceableSkillId"].ToString();
			}

			if (data.Contains("lastDamageTaken"))
			{
				LastDamageTaken = int.Parse(data["lastDamageTaken"].ToString());
			}

			if (data.Contains("lastHealTaken"))
			{
				LastHealTaken = int.Parse(data["lastHealTaken"].ToString());
			}

			if (data.Contains("battleTotalDamageTaken"))
			{
				BattleTotalDamageTaken = int.Parse(data["battleTotalDamageTaken"].ToString());
			}

			if (data.Contains("battleTotalHealTaken"))
			{
				BattleTotalHealTaken = int.Parse(data["battleTotalHealTaken"].ToString());
			}

			if (data.Contains("dungeonTotalDamageTaken"))
			{
				DungeonTotalDamageTaken = int.Parse(data["dungeonTotalDamageTaken"].ToString());
			}

			if (data.Contains("dungeonTotalHealTaken"))
			{
				DungeonTotalHealTaken = int.Parse(data["dungeonTotalHealTaken"].ToString());
			}
		}
	}
}
