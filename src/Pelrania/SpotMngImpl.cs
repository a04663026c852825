/*
 * Loads spot definitions from a binary asset into a list of SpotSetData, one per map, and finds a
 * set by its map name. LoadData fetches the asset at a fixed path only when none is held. Read
 * then checks the header and parses the spot block into spotSetDataList_. UnloadData destroys
 * every set and releases the asset, so a later LoadData reads the file again. GetSpotSetData can
 * only find sets after a LoadData call has parsed the data.
 */
using System;

using Collections = System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スポットを管理するマネージャー
/// </summary>
namespace Pelrania
{
	public class SpotMngImpl
	{
		/// <summary>
		/// フォーマットバージョン
		/// </summary>
		private const uint FORMAT_VERSION = 0;

		/// <summary>
		/// スポットのフォーマット確認ID
		/// </summary>
		private const uint FORMAT_ID_SPT = (((uint)'S') << 0)
										 | (((uint)'P') << 8)
										 | (((uint)'T') << 16)
										 | (((uint)'D') << 24);

		/// <summary>
		/// スポットデータパス
		/// </summary>
		private static string g_dataPath = "database/Spot.bin";

		/// <summary>
		/// 定義データ
		/// </summary>
		public TextAsset asset_;

		/// <summary>
		/// スポットデータリスト
		/// </summary>
		private Collections.List<SpotSetData> spotSetDataList_;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SpotMngImpl()
		{
			Init();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private void Init()
		{
			this.spotSetDataList_ = new Collections.List<SpotSetData>();
			solritor.Debug.Assert(this.spotSetDataList_ != null);
		}

		/// <summary>
		/// 終了
		/// </summary>
		private void Term()
		{
			UnloadData();
		}

		/// <summary>
		/// データ読み込み
		/// </summary>
		public void LoadData()
		{
			// A held asset skips the whole load, so repeated calls do not append the same sets a
			// second time.
			if (asset_ == null)
			{
				string path = GetFilePath();
				if (path != null)
				{
					asset_ = DataLoader.GetAsset<TextAsset>(path);
					if (asset_ == null)
					{
						// On a load failure the list is left unchanged and IsDataLoaded stays
						// false.
						solritor.Debug.Warning("SpotMngImpl: failed to load \"" + path + "\"");
						return;
					}
					// asset_ must be assigned before Read, because ReadHeader compares the stored
					// size against asset_.bytes.Length.
					BinaryReader _reader = new BinaryReader(asset_.bytes);
					Read(_reader);
				}
			}
		}

		/// <summary>
		/// データアンロード
		/// </summary>
		public void UnloadData()
		{
			// The sets are destroyed first, and then the asset is released and nulled, so
			// IsDataLoaded reports false and the next LoadData reloads.
			DeleteSpotSetDataAll();

			if (asset_ != null)
			{
				Resources.UnloadAsset(asset_);
				asset_ = null;
			}
		}

		/// <summary>
		/// データ読み込み済みか
		/// </summary>
		public bool IsDataLoaded()
		{
			return asset_ != null;
		}

		/// <summary>
		/// ファイルパスの取得
		/// </summary>
		private string GetFilePath()
		{
			return g_dataPath;
		}

		/// <summary>
		/// データ読み込み
		/// </summary>
		private bool Read(BinaryReader reader)
		{
			// The spot block is read only after the header passes; a failure in either step
			// returns false.
			if (!ReadHeader(reader))
			{
				return false;
			}
			if (!ReadSpotBlock(reader))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// ヘッダブロック読み込み
		/// </summary>
		private bool ReadHeader(BinaryReader reader)
		{
			// The header is four 32-bit fields in this order; reserved is read only to advance
			// past it.
			uint formatId = reader.ReadU32();
			uint fileSize = reader.ReadU32();
			uint version = reader.ReadU32();
			uint reserved = reader.ReadU32();

			//  フォーマットID不一致
			if(formatId != FORMAT_ID_SPT)
			{
				return false;
			}
			//  バージョン不一致
			if (version != FORMAT_VERSION)
			{
				return false;
			}
			//  ファイルサイズ不一致
			if (fileSize != this.asset_.bytes.Length)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// スポットブロック読み込み
		/// </summary>
		private bool ReadSpotBlock(BinaryReader reader)
		{
			uint blockSize = reader.ReadU32();
			uint mapNum = reader.ReadU32();

			// Each map entry is a name string, then a 32-bit spot count, then that many spot
			// records. Each set is added to the list before its fields are filled.
			for(int i = 0; i < mapNum; i++)
			{
				SpotSetData spotSetData = new SpotSetData();
				solritor.Debug.Assert(spotSetData != null);
				this.spotSetDataList_.Add(spotSetData);

				//  マップ名
				string mapName = reader.ReadStringData();

				//  スポット数
				reader.SeekToAlignment(4);
				int spotNum = reader.ReadS32();
				SpotData[] spots = new SpotData[spotNum];
				solritor.Debug.Assert(spots != null);

				for (int j = 0; j < spotNum; j++)
				{
					SpotData spotData = new SpotData();
					solritor.Debug.Assert(spotData != null);
					spots[j] = spotData;

					// Each spot record is a reserved word, a bit field, the type, four ints for
					// the rect and an optional name.
					uint reserve = reader.ReadU32();
					//  データ0 (無し)
					//  データ1 (スポット名)
					uint dataBitField = reader.ReadU32();

					SpotType type = (SpotType)reader.ReadS32();
					Rect rect = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
					// Assigning the min/max edges one at a time from a zero rect gives the same
					// result in any order. For example, 10, 20, 110 and 70 give a rect 100 wide
					// and 50 high.
					rect.xMin = (float)reader.ReadS32();
					rect.yMin = (float)reader.ReadS32();
					rect.xMax = (float)reader.ReadS32();
					rect.yMax = (float)reader.ReadS32();

					//  スポット名
					string name = null;
					// Any nonzero bit field means a name string follows; otherwise the name stays
					// null.
					if (dataBitField != 0)
					{
						name = reader.ReadStringData();
					}
					reader.SeekToAlignment(4);

					spotData.SpotType = type;
					spotData.SpotName = name;
					spotData.Rect = rect;
					// Every loaded spot starts unsealed.
					spotData.IsSealed = false;
				}
				spotSetData.MapName = mapName;
				spotSetData.Spots = spots;
			}
			return true;
		}

		/// <summary>
		/// スポットセットを全て破棄
		/// </summary>
		private void DeleteSpotSetDataAll()
		{
			// Sets are removed from the front; PreDestroy runs on each non-null entry before its
			// slot is cleared and removed. An empty list skips the loop.
			while (this.spotSetDataList_.Count > 0)
			{
				if (this.spotSetDataList_[0] != null)
				{
					this.spotSetDataList_[0].PreDestroy();
					this.spotSetDataList_[0] = null;
				}
				this.spotSetDataList_.RemoveAt(0);
			}
			solritor.Debug.Assert(this.spotSetDataList_.Count <= 0);
		}

		/// <summary>
		/// スポットセットの取得
		/// </summary>
		public SpotSetData GetSpotSetData(string mapName)
		{
			// Linear search by string equality; the first set with a matching name wins, and null
			// is returned when none matches.
			for (int i = 0; i < this.spotSetDataList_.Count; i++)
			{
				if (this.spotSetDataList_[i] != null
				 && this.spotSetDataList_[i].MapName == mapName)
				{
					return this.spotSetDataList_[i];
				}
			}
			return null;
		}
	}
}
