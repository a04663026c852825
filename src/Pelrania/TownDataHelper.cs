/*
 * Holds static town and route tables for lookups by town type, town ID or dungeon ID. The town
 * table is fixed in code. The route table starts empty and is filled by InitData from the
 * ai/AITowns JSON asset, so route lookups depend on InitData having run. Each search scans
 * linearly, returns the first match and falls back to element 0 when nothing matches; the
 * Is...Exist methods let a caller tell a real match from that fallback. ParseTown passes the
 * "town" entry of a parsed dictionary to TownData.Town.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public class TownDataHelper
	{
		// 街情報の構造体
		public struct TownInfo
		{
			public TownType		townType;
			public string		townID;
			public	string		bgName;
			public string		atariName;
			public	string		mapName;
			public string		shopNetName;
			public string		bgmName;
			public int 			alchemySlotNum;

			public TownInfo(TownType _townType, string _townID, string _bgName, string _atariName, string _mapName, string _shopNetName, string _bgmName, int _alchemySlotNum)
			{
				townType = _townType;
				townID = _townID;
				bgName = _bgName;
				atariName = _atariName;
				mapName = _mapName;
				shopNetName = _shopNetName;
				bgmName = _bgmName;
				alchemySlotNum = _alchemySlotNum;
			}
		}
		// 移動情報の構造体
		public struct TravelInfo
		{
			public string				srcTownID;		// 出発地
			public string				dstTownID;		// 到着地
			public string				dungeonID;		// 経由するダンジョン
			/// <summary>
			/// Route curve points read from the flat controlPoints list in InitData; null when that
			/// key is absent or its value is not a list.
			/// </summary>
			public Vector2[] 		ctrlPoses;		// コントロールポイント
			public TravelInfo(string _srcTownID, string _dstTownID, string _dungeonID, Vector2[] _ctrlPoses)
			{
				srcTownID = _srcTownID;
				dstTownID = _dstTownID;
				dungeonID = _dungeonID;
				ctrlPoses = _ctrlPoses;
			}
		}

		/// <summary>
		/// 街データ配列定義
		/// </summary>
		static TownInfo[] g_townInfoList =
		{
			new TownInfo(TownType.Nappar, 	"town_Nappar", 		"town_Nappar_bg",	"town_Nappar_bg_atari", 	"Nappar", 	"Nappar", 	"SD_BGM01", 	1),
			new TownInfo(TownType.Canah, 	"town_Canah", 		"town_Canah_bg",	"town_Canah_bg_atari", 		"Canah", 		"Canah", 		"SD_BGM05",		1),
			new TownInfo(TownType.Darban,	"town_Darban",  	"town_Darban_bg",	"town_Darban_bg_atari", 	"Darban", 	"Darban", 	"SD_BGM06",		1),
			new TownInfo(TownType.Appeldam, "town_Appeldam",	"town_Appeldam_bg",	"town_Appeldam_bg_atari", 	"Appeldam",	"Appeldam", "SD_BGM09",		1),
			new TownInfo(TownType.Hojhogg,	"town_Hojhogg",		"town_Hojhogg_bg",	"town_Hojhogg_bg_atari",	"Hojhogg",	"Hojhogg", 	"SD_BGM11",		1),
		};

		/// <summary>
		/// 移動データリスト定義
		/// </summary>
		static List<TravelInfo> g_travelInfoList = new List<TravelInfo>();

		public static List<string> TownList = new List<string>();

		/// <summary>
		/// 移動情報を初期化
		/// </summary>
		public static void InitData()
		{
			TextAsset textAsset = DataLoader.GetAsset<TextAsset>("ai/AITowns");
			if(textAsset == null)
			{
				return;
			}

			// MiniJSON yields nested IDictionary and IList objects; if the asset is not a JSON
			// object, the method returns and leaves the current routes untouched.
			IDictionary definitionDic = MiniJSON.Json.Deserialize(textAsset.text) as IDictionary;

			if(definitionDic == null)
			{
				return;
			}

			// 移動情報取得
			if(definitionDic.Contains("travelInfoList"))
			{
				// The list is cleared only when travelInfoList exists, so a file without it keeps
				// the routes from any earlier call instead of emptying them.
				g_travelInfoList.Clear();
				foreach(object townData in (definitionDic["travelInfoList"] as IList))
				{
					Dictionary<string, object> travelDict = townData as Dictionary<string, object>;

					// A missing srcTown, dstTown or dungeon key leaves the field as an empty
					// string, which then matches only a lookup made with an empty ID.
					string		srcTownID = string.Empty;
					string		dstTownID = string.Empty;
					string		dungeonID = string.Empty;
					Vector2[]	ctrlPoses = null;

					if(travelDict.ContainsKey("srcTown")) 		{ srcTownID = travelDict["srcTown"].ToString(); 		}
					if(travelDict.ContainsKey("dstTown")) 		{ dstTownID = travelDict["dstTown"].ToString(); 		}
					if(travelDict.ContainsKey("dungeon")) 		{ dungeonID = travelDict["dungeon"].ToString(); 		}
					if(travelDict.ContainsKey("controlPoints")) 
					{
						IList ctrlPosesInt = travelDict["controlPoints"] as IList;
						if(ctrlPosesInt != null)
						{
							List<Vector2> posList = new List<Vector2>();
							// Coordinates arrive as a flat list x0, y0, x1, y1 and so on; posNum
							// halves the count, so five numbers build two points and the fifth
							// value is ignored.
							int posNum = ctrlPosesInt.Count / 2;
							for(int i=0; i< posNum; ++i)
							{
								float x = float.Parse(ctrlPosesInt[2*i+0].ToString());
								float y = float.Parse(ctrlPosesInt[2*i+1].ToString());
								posList.Add(new Vector2(x, y));
							}

							ctrlPoses = posList.ToArray();
						}
					}

					g_travelInfoList.Add(new TravelInfo(srcTownID, dstTownID, dungeonID, ctrlPoses));
				}
			}
		}

		/// <summary>
		/// TownTypeから街情報構造体を取得する
		/// </summary>
		public static TownInfo SearchTownInfoByTownType(TownType townType)
		{
			// Linear scan over the five fixed entries; a TownType not in the table gets the
			// fallback below, so a caller cannot tell a miss from a real Nappar lookup.
			for(int cnt = 0; cnt < g_townInfoList.Length; ++cnt)
			{	
				if(g_townInfoList[cnt].townType == townType)
				{
					return g_townInfoList[cnt];
				}
			}
			// 該当の街が存在しない場合、ナッパーを返す
			return g_townInfoList[0];
		}

		/// <summary>
		/// TownIDから街情報構造体を取得する
		/// </summary>
		public static TownInfo SearchTownInfoByTownID(string townID)
		{
			// IDs such as "town_Canah" are compared with ordinal string equality; a null or
			// mistyped ID falls through to the fallback.
			for(int cnt = 0; cnt < g_townInfoList.Length; ++cnt)
			{	
				if(g_townInfoList[cnt].townID == townID)
				{
					return g_townInfoList[cnt];
				}
			}
			// 該当の街が存在しない場合、ナッパーを返す
			return g_townInfoList[0];
		}

		/// <summary>
		/// TownIDから移動情報構造体を取得する
		/// </summary>
		public static TravelInfo SearchTravelInfoByTownID(string srcTownID, string dstTownID)
		{
			// Both srcTownID and dstTownID must match, so routes are directional: Canah to Darban
			// does not match an entry stored as Darban to Canah. The fallback at index 0 needs at
			// least one route loaded by InitData; on an empty list it throws
			// ArgumentOutOfRangeException.
			for(int cnt = 0; cnt < g_travelInfoList.Count; ++cnt)
			{	
				if(g_travelInfoList[cnt].srcTownID == srcTownID)
				{
					if(g_travelInfoList[cnt].dstTownID == dstTownID)
					{
						return g_travelInfoList[cnt];
					}
				}
			}
			// 該当の情報が存在しない場合、リストの初めの情報を返す
			return g_travelInfoList[0];
		}

		/// <summary>
		/// 該当する移動情報構造体があるかどうか
		/// </summary>
		public static bool IsTravelInfoExistByTownID(string srcTownID, string dstTownID)
		{
			// Same test as SearchTravelInfoByTownID but with no fallback, so on an empty list it
			// returns false instead of throwing.
			for(int cnt = 0; cnt < g_travelInfoList.Count; ++cnt)
			{	
				if(g_travelInfoList[cnt].srcTownID == srcTownID)
				{
					if(g_travelInfoList[cnt].dstTownID == dstTownID)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// DungeonIDから移動情報構造体を取得する
		/// </summary>
		public static TravelInfo SearchTravelInfoByDungeonID(string dungeonID)
		{
			// Returns the first route whose dungeon matches, so when several routes pass through
			// one dungeon, list order decides; the empty-list rule of the town-pair search applies
			// here too.
			for(int cnt = 0; cnt < g_travelInfoList.Count; ++cnt)
			{	
				if(g_travelInfoList[cnt].dungeonID == dungeonID)
				{
					return g_travelInfoList[cnt];
				}
			}
			// 該当の情報が存在しない場合、リストの初めの情報を返す
			return g_travelInfoList[0];
		}

		/// <summary>
		/// 該当する移動情報構造体があるかどうか
		/// </summary>
		public static bool IsTravelInfoExistByDungeonID(string dungeonID)
		{
			for(int cnt = 0; cnt < g_travelInfoList.Count; ++cnt)
			{	
				if(g_travelInfoList[cnt].dungeonID == dungeonID)
				{
					return true;
				}
			}

			return false;
		}
		
		public static void ParseTown(IDictionary<string, object> data)
		{
			// The as cast turns a town value that is not a dictionary into null, which SetupTown
			// ignores.
			if(data.ContainsKey("town") && data["town"] != null)
			{
				TownData.Town.SetupTown(data["town"] as IDictionary<string, object>);
			}
		}
	}
}
