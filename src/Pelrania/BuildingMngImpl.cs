using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 建造物の配置データ (マップ一枚分).
	/// </summary>
	public class BuildingSetData
	{
		public struct Building
		{
			public string resName;		// スプライト名 (building フォルダ内)
			public string animName;		// null: アニメ0
			public Vector3 pos;
		}

		public string MapName { get; set; }
		public Building[] Buildings { get; set; }
	}

	/// <summary>
	/// Reads database/Building.bin once: header 'BLDD', size, version 0, reserved; then size, mapNum and per map
	/// name, s32 count and per building resName, animName (each u16 length + ASCII, padded to 4), s32 x, s32 y.
	/// </summary>
	public class BuildingMngImpl
	{
		private const uint FORMAT_VERSION = 0;
		private const uint FORMAT_ID = 'B' | ('L' << 8) | ('D' << 16) | ((uint)'D' << 24);
		private static string g_dataPath = "database/Building.bin";

		private TextAsset asset_;
		private List<BuildingSetData> setList_ = new List<BuildingSetData>();

		public void LoadData()
		{
			if (asset_ != null) {
				return;
			}
			BinaryReader reader = OpenData(g_dataPath, FORMAT_ID, FORMAT_VERSION, out asset_);
			if (reader == null) {
				return;
			}
			uint mapNum = reader.ReadU32();
			for (int i = 0; i < mapNum; i++) {
				BuildingSetData set = new BuildingSetData();
				set.MapName = reader.ReadStringData();
				reader.SeekToAlignment(4);
				set.Buildings = new BuildingSetData.Building[reader.ReadS32()];
				for (int j = 0; j < set.Buildings.Length; j++) {
					set.Buildings[j].resName = reader.ReadStringData();
					reader.SeekToAlignment(4);
					set.Buildings[j].animName = reader.ReadStringData();
					reader.SeekToAlignment(4);
					float x = reader.ReadS32();
					float y = reader.ReadS32();
					set.Buildings[j].pos = new Vector3(x, y, 0.0f);
				}
				setList_.Add(set);
			}
		}

		/// <summary>
		/// Loads a database .bin (header: id, size, version, reserved; then the block's size) and returns its reader
		/// at the block's content; null when the asset is missing or its header does not match.
		/// </summary>
		public static BinaryReader OpenData(string path, uint formatID, uint formatVersion, out TextAsset asset)
		{
			asset = DataLoader.GetAsset<TextAsset>(path);
			if (asset == null) {
				solritor.Debug.Warning("BuildingMngImpl: failed to load \"" + path + "\"");
				return null;
			}
			BinaryReader reader = new BinaryReader(asset.bytes);
			uint id = reader.ReadU32();
			uint size = reader.ReadU32();
			uint version = reader.ReadU32();
			reader.ReadU32();
			if (id != formatID || version != formatVersion || size != asset.bytes.Length) {
				return null;
			}
			reader.ReadU32();
			return reader;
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

		public BuildingSetData GetBuildingSetData(string mapName)
		{
			return setList_.Find(s => s.MapName == mapName);
		}
	}
}
