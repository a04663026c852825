using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// レベル別のプレイヤー基礎戦闘力.
	/// </summary>
	public class PlayerPowerData
	{
		public int Level { get; set; }
		public BattlePower BasePower { get; set; }
	}

	/// <summary>
	/// ジョブ一つ分の戦闘力テーブル (Powers[level - 1]).
	/// </summary>
	public class PlayerPowerSetData
	{
		public PlayerJob Job { get; set; }
		public PlayerPowerData[] Powers { get; set; }
	}

	/// <summary>
	/// Reads database/PlayerPower.bin once: header 'PPWD', size, version 0, reserved; then size, jobNum and per
	/// job s32 job, s32 levelNum and per level s32 hp, maxHp, attack, defense, magic, agility.
	/// </summary>
	public class PlayerPowerMngImpl
	{
		private const uint FORMAT_VERSION = 0;
		private const uint FORMAT_ID = 'P' | ('P' << 8) | ('W' << 16) | ((uint)'D' << 24);
		private static string g_dataPath = "database/PlayerPower.bin";

		private TextAsset asset_;
		private List<PlayerPowerSetData> setList_ = new List<PlayerPowerSetData>();

		public void LoadData()
		{
			if (asset_ != null) {
				return;
			}
			BinaryReader reader = BuildingMngImpl.OpenData(g_dataPath, FORMAT_ID, FORMAT_VERSION, out asset_);
			if (reader == null) {
				return;
			}
			uint jobNum = reader.ReadU32();
			for (int i = 0; i < jobNum; i++) {
				PlayerPowerSetData set = new PlayerPowerSetData();
				set.Job = (PlayerJob)reader.ReadS32();
				set.Powers = new PlayerPowerData[reader.ReadS32()];
				for (int j = 0; j < set.Powers.Length; j++) {
					BattlePower power = new BattlePower();
					power.Hp = reader.ReadS32();
					power.MaxHp = reader.ReadS32();
					power.Attack = reader.ReadS32();
					power.Defense = reader.ReadS32();
					power.Magic = reader.ReadS32();
					power.Agility = reader.ReadS32();
					set.Powers[j] = new PlayerPowerData { Level = j + 1, BasePower = power };
				}
				setList_.Add(set);
			}
		}

		public void UnloadData()
		{
			setList_.Clear();
			if (asset_ != null) {
				Resources.UnloadAsset(asset_);
				asset_ = null;
			}
		}

		public bool IsDataLoaded()
		{
			return asset_ != null;
		}

		public PlayerPowerSetData GetPowerSetData(PlayerJob job)
		{
			return setList_.Find(s => s.Job == job);
		}

		/// <summary>
		/// null when the job or the level is not in the table.
		/// </summary>
		public PlayerPowerData GetPowerData(PlayerJob job, int level)
		{
			PlayerPowerSetData set = GetPowerSetData(job);
			if (set == null || level < 1 || level > set.Powers.Length) {
				return null;
			}
			return set.Powers[level - 1];
		}
	}
}
