/*
 * Holds fixed lookup tables for battle backgrounds and orb animations, and answers queries against
 * them by linear search. The background table maps each background type to a town ID, a dungeon
 * ID, prefab names and a map name. The orb table maps orb animation types to an animation name and
 * a loop flag. Both tables are static arrays built once with the type, and no shown code changes
 * them, so every lookup reads the same rows. A lookup that finds nothing returns the first entry
 * of its table instead of failing. A separate existence check for orb animations lets callers tell
 * a real match from that fallback.
 */
namespace Pelrania
{
    /// <summary>
    /// バトルに関するデータ(Luaファイルで定義しない固定のデータ)を
    /// 補助するためのヘルパー
    /// </summary>
    public class BattleDataHelper
    {
        /// <summary>
        /// ドロップ情報
        /// </summary>
        public struct BattleDropInfo
        {
            /// <summary>
            /// Pairs a drop type with a string of extra detail for that drop; the struct only holds
            /// the two values and applies no rules to them.
            /// </summary>
            public BattleDropType   dropType;   // ドロップの種類
            public string           netName;    // ドロップの補足情報

            /// <summary>
            /// Copies both arguments as given, so a null name is kept as null.
            /// </summary>
            public BattleDropInfo(BattleDropType _dropType, string _netName)
            {
                dropType    = _dropType;
                netName     = _netName;
            }
        }

        /// <summary>
        /// バトルの背景情報
        /// </summary>
        public struct BattleBgInfo
        {
            /// <summary>
            /// Key for SearchBattleBgInfoByBattleBgType, which returns the first row whose value is
            /// equal.
            /// </summary>
            public BattleBgType bgType;         // 背景の種類
            public string       townID;         // リソースだけの(依存解決の)ために読み込むタウンID (townから呼ばれるダンジョンのみ必要)
            /// <summary>
            /// SearchBattleBgInfoByDungeonID matches this by string ==, which compares contents
            /// ordinally and case-sensitively. GetDungeonIDList collects it from every row.
            /// </summary>
            public string       dungeonID;      // リソースを読み込むためのダンジョンID
            /// <summary>
            /// In every row of the table this equals dungeonID, and scrollBgName is that same
            /// string with "_scrollbg" appended. No code derives one name from another, so each row
            /// must spell out all three.
            /// </summary>
            public string       bgName;         // プレハブファイル名
            public string       scrollBgName;   // 横スクロール背景のプレハブファイル名
            /// <summary>
            /// Does not follow the dungeon ID pattern: the prefix is dropped and some rows differ
            /// further, so it is written out per row.
            /// </summary>
            public string       mapName;        // マップに表示する背景のファイル名

            /// <summary>
            /// Parameter order is type, town, dungeon, prefab, scroll prefab, map. Swapping two
            /// string arguments in a table row still compiles and silently loads the wrong
            /// resource.
            /// </summary>
            public BattleBgInfo(BattleBgType _bgType, string _townID, string _dungeonID, string _bgName, string _scrollBgName, string _mapName)
            {
                bgType      = _bgType;
                townID      = _townID;
                dungeonID   = _dungeonID;
                bgName      = _bgName;
                scrollBgName= _scrollBgName;
                mapName     = _mapName;
            }
        }

        /// <summary>
        /// バトルに登場するオーブのアニメ情報
        /// </summary>
        public struct OrbAnimInfo
        {
            /// <summary>
            /// Key for SearchOrbAnimInfoByAnimType and IsOrbAnimInfoExistByAnimType; the table
            /// lists only the six orb-related AnimType values.
            /// </summary>
            public BattleModel.AnimType animType;   // アニメの種類
            public string               animName;   // アニメ名
            /// <summary>
            /// In the table only the knockout entry loops; the other five play once.
            /// </summary>
            public bool                 isLoop;     // ループさせるかどうか

            public OrbAnimInfo(BattleModel.AnimType _animType, string _animName, bool _isLoop)
            {
                animType    = _animType;
                animName    = _animName;
                isLoop      = _isLoop;
            }
        }

        /// <summary>
        /// バトルの背景情報(インポート)
        /// </summary>
        private static BattleBgInfo[] g_battleBgInfoList =
        {
            // NOTE: デフォ値(bgTypeがNone, Num, 未設定値)の場合はg_battleBgInfoList[0]が使用される
            new BattleBgInfo(BattleBgType.Nappar_SeasideGrotto,         "town_Nappar",      "dungeon_Nappar_SeasideGrotto",         "dungeon_Nappar_SeasideGrotto",         "dungeon_Nappar_SeasideGrotto_scrollbg",        "Nappar_SeasideGrotto"),
            new BattleBgInfo(BattleBgType.Nappar_TrueSeasideGrotto,     "town_Nappar",      "dungeon_Nappar_TrueSeasideGrotto",     "dungeon_Nappar_TrueSeasideGrotto",     "dungeon_Nappar_TrueSeasideGrotto_scrollbg",    "Nappar_TrueSeasideGrotto"),
            new BattleBgInfo(BattleBgType.Nappar_SouthernShoreline,     "town_Nappar",      "dungeon_Nappar_SouthernShoreline",     "dungeon_Nappar_SouthernShoreline",     "dungeon_Nappar_SouthernShoreline_scrollbg",    "Nappar_SouthernShoreline"),
            new BattleBgInfo(BattleBgType.Nappar_TreasureIsland,        "town_Nappar",      "dungeon_Nappar_TreasureIsland",        "dungeon_Nappar_TreasureIsland",        "dungeon_Nappar_TreasureIsland_scrollbg",       "Nappar_TreasureIsland"),
            new BattleBgInfo(BattleBgType.Nappar_SeabirdsRoost,         "town_Nappar",      "dungeon_Nappar_SeabirdsRoost",         "dungeon_Nappar_SeabirdsRoost",         "dungeon_Nappar_SeabirdsRoost_scrollbg",        "Nappar_SeabirdsRoost"),
            new BattleBgInfo(BattleBgType.Nappar_GhostShip,             "town_Nappar",      "dungeon_Nappar_GhostShip",             "dungeon_Nappar_GhostShip",             "dungeon_Nappar_GhostShip_scrollbg",            "Nappar_GhostShip"),
            new BattleBgInfo(BattleBgType.Canah_SandDunes,              "town_Canah",       "dungeon_Canah_SandDunes",              "dungeon_Canah_SandDunes",              "dungeon_Canah_SandDunes_scrollbg",             "Canah_SandDunes"),
            new BattleBgInfo(BattleBgType.Canah_OasissSource,           "town_Canah",       "dungeon_Canah_OasissSource",           "dungeon_Canah_OasissSource",           "dungeon_Canah_OasissSource_scrollbg",          "Canah_OasissSource"),
            new BattleBgInfo(BattleBgType.Canah_LakesidePalace,         "town_Canah",       "dungeon_Canah_LakesidePalace",         "dungeon_Canah_LakesidePalace",         "dungeon_Canah_LakesidePalace_scrollbg",        "Canah_LakesidePalace"),
            new BattleBgInfo(BattleBgType.Canah_ThievesCave,            "town_Canah",       "dungeon_Canah_ThievesCave",            "dungeon_Canah_ThievesCave",            "dungeon_Canah_ThievesCave_scrollbg",           "Canah_ThievesCave"),
            new BattleBgInfo(BattleBgType.Canah_Pyramid,                "town_Canah",       "dungeon_Canah_Pyramid",                "dungeon_Canah_Pyramid",                "dungeon_Canah_Pyramid_scrollbg",               "Canah_Pyramid"),
            new BattleBgInfo(BattleBgType.Canah_TruePyramid,            "town_Canah",       "dungeon_Canah_TruePyramid",            "dungeon_Canah_TruePyramid",            "dungeon_Canah_TruePyramid_scrollbg",           "Canah_TruePyramid"),
            new BattleBgInfo(BattleBgType.Darban_CastleRamparts,        "town_Darban",      "dungeon_Darban_CastleRamparts",        "dungeon_Darban_CastleRamparts",        "dungeon_Darban_CastleRamparts_scrollbg",       "Darban_CastleRamparts"),
            new BattleBgInfo(BattleBgType.Darban_BackAlley,             "town_Darban",      "dungeon_Darban_BackAlley",             "dungeon_Darban_BackAlley",             "dungeon_Darban_BackAlley_scrollbg",            "Darban_BackAlley"),
            new BattleBgInfo(BattleBgType.Darban_RiversideDocks,        "town_Darban",      "dungeon_Darban_RiversideDocks",        "dungeon_Darban_RiversideDocks",        "dungeon_Darban_RiversideDocks_scrollbg",       "Darban_RiversideDocks"),
            new BattleBgInfo(BattleBgType.Darban_MerchantsMansion,      "town_Darban",      "dungeon_Darban_MerchantsMansion",      "dungeon_Darban_MerchantsMansion",      "dungeon_Darban_MerchantsMansion_scrollbg",     "Darban_MerchantsMansion"),
            new BattleBgInfo(BattleBgType.Darban_UndergroundTemple,     "town_Darban",      "dungeon_Darban_UndergroundTemple",     "dungeon_Darban_UndergroundTemple",     "dungeon_Darban_UndergroundTemple_scrollbg",    "Darban_UndergroundTemple"),
            new BattleBgInfo(BattleBgType.Darban_TrueUndergroundTemple, "town_Darban",      "dungeon_Darban_TrueUndergroundTemple", "dungeon_Darban_TrueUndergroundTemple", "dungeon_Darban_TrueUndergroundTemple_scrollbg","Darban_TrueUndergroundTemple"),
            new BattleBgInfo(BattleBgType.Darban_FourEldersFightEasy,   "town_Darban",      "dungeon_Darban_FourEldersFightEasy",   "dungeon_Darban_FourEldersFightEasy",   "dungeon_Darban_FourEldersFightEasy_scrollbg",  "Darban_FourEldersFightEasy"),
            new BattleBgInfo(BattleBgType.Darban_FourEldersFightHard,   "town_Darban",      "dungeon_Darban_FourEldersFightHard",   "dungeon_Darban_FourEldersFightHard",   "dungeon_Darban_FourEldersFightHard_scrollbg",  "Darban_FourEldersFightHard"),
            new BattleBgInfo(BattleBgType.Appeldam_WheatField,          "town_Appeldam",    "dungeon_Appeldam_WheatField",          "dungeon_Appeldam_WheatField",          "dungeon_Appeldam_WheatField_scrollbg",         "Appeldam_WheatField"),
            new BattleBgInfo(BattleBgType.Appeldam_DesertedChurch,      "town_Appeldam",    "dungeon_Appeldam_DesertedChurch",      "dungeon_Appeldam_DesertedChurch",      "dungeon_Appeldam_DesertedChurch_scrollbg",     "Appeldam_DesertedChurch"),
            new BattleBgInfo(BattleBgType.Appeldam_TrueDesertedChurch,  "town_Appeldam",    "dungeon_Appeldam_TrueDesertedChurch",  "dungeon_Appeldam_TrueDesertedChurch",  "dungeon_Appeldam_TrueDesertedChurch_scrollbg", "Appeldam_TrueDesertedChurch"),
            new BattleBgInfo(BattleBgType.Appeldam_LightningValley,     "town_Appeldam",    "dungeon_Appeldam_LightningValley",     "dungeon_Appeldam_LightningValley",     "dungeon_Appeldam_LightningValley_scrollbg",    "Appeldam_LightningValley"),
            new BattleBgInfo(BattleBgType.Appeldam_AbandonedMine,       "town_Appeldam",    "dungeon_Appeldam_AbandonedMine",       "dungeon_Appeldam_AbandonedMine",       "dungeon_Appeldam_AbandonedMine_scrollbg",      "Appeldam_AbandonedMine"),
            new BattleBgInfo(BattleBgType.Appeldam_SwampOfNoReturn_Mon_Tue,    "town_Appeldam", "dungeon_Appeldam_SwampOfNoReturn_Mon_Tue",    "dungeon_Appeldam_SwampOfNoReturn_Mon_Tue",     "dungeon_Appeldam_SwampOfNoReturn_Mon_Tue_scrollbg",    "Appeldam_SwampOfNoReturn_Mon"),
            new BattleBgInfo(BattleBgType.Appeldam_SwampOfNoReturn_Wed_Thurs,  "town_Appeldam", "dungeon_Appeldam_SwampOfNoReturn_Wed_Thurs",  "dungeon_Appeldam_SwampOfNoReturn_Wed_Thurs",   "dungeon_Appeldam_SwampOfNoReturn_Wed_Thurs_scrollbg",  "Appeldam_SwampOfNoReturn_Wed"),
            new BattleBgInfo(BattleBgType.Appeldam_SwampOfNoReturn_Fri_Sat_Sun,"town_Appeldam", "dungeon_Appeldam_SwampOfNoReturn_Fri_Sat_Sun","dungeon_Appeldam_SwampOfNoReturn_Fri_Sat_Sun", "dungeon_Appeldam_SwampOfNoReturn_Fri_Sat_Sun_scrollbg","Appeldam_SwampOfNoReturn_Fri"),
            new BattleBgInfo(BattleBgType.Appeldam_WindmillTower,       "town_Appeldam",    "dungeon_Appeldam_WindmillTower",       "dungeon_Appeldam_WindmillTower",       "dungeon_Appeldam_WindmillTower_scrollbg",      "Appeldam_WindmillTower"),
            new BattleBgInfo(BattleBgType.Hojhogg_IceForest,            "town_Hojhogg",     "dungeon_Hojhogg_IceForest",            "dungeon_Hojhogg_IceForest",            "dungeon_Hojhogg_IceForest_scrollbg",           "Hojhogg_IceForest"),
            new BattleBgInfo(BattleBgType.Hojhogg_RedNosedsHouse,       "town_Hojhogg",     "dungeon_Hojhogg_RedNosedsHouse",       "dungeon_Hojhogg_RedNosedsHouse",       "dungeon_Hojhogg_RedNosedsHouse_scrollbg",      "Hojhogg_RedNosedsHouse"),
            new BattleBgInfo(BattleBgType.Hojhogg_SubglacialPoint,      "town_Hojhogg",     "dungeon_Hojhogg_SubglacialPoint",      "dungeon_Hojhogg_SubglacialPoint",      "dungeon_Hojhogg_SubglacialPoint_scrollbg",     "Hojhogg_SubglacialPoint"),
            new BattleBgInfo(BattleBgType.Hojhogg_TownOfIcePickled,     "town_Hojhogg",     "dungeon_Hojhogg_TownOfIcePickled",     "dungeon_Hojhogg_TownOfIcePickled",     "dungeon_Hojhogg_TownOfIcePickled_scrollbg",    "Hojhogg_TownOfIcePickled"),
            new BattleBgInfo(BattleBgType.Hojhogg_TrollsPlankRoad,      "town_Hojhogg",     "dungeon_Hojhogg_TrollsPlankRoad",      "dungeon_Hojhogg_TrollsPlankRoad",      "dungeon_Hojhogg_TrollsPlankRoad_scrollbg",     "Hojhogg_TrollsPlankRoad"),
            new BattleBgInfo(BattleBgType.Hojhogg_TrueSubglacialPoint,  "town_Hojhogg",     "dungeon_Hojhogg_TrueSubglacialPoint",  "dungeon_Hojhogg_TrueSubglacialPoint",  "dungeon_Hojhogg_TrueSubglacialPoint_scrollbg", "Hojhogg_TrueSubglacialPoint"),
            new BattleBgInfo(BattleBgType.Nappar_Canah,                 "town_Nappar",      "travel_Nappar_Canah",                  "travel_Nappar_Canah",                  "travel_Nappar_Canah_scrollbg",                 "Nappar_To_Canah"),
            new BattleBgInfo(BattleBgType.Canah_Nappar,                 "town_Canah",       "travel_Canah_Nappar",                  "travel_Canah_Nappar",                  "travel_Canah_Nappar_scrollbg",                 "Canah_To_Nappar"),
            new BattleBgInfo(BattleBgType.Canah_Darban,                 "town_Canah",       "travel_Canah_Darban",                  "travel_Canah_Darban",                  "travel_Canah_Darban_scrollbg",                 "Canah_To_Darban"),
            new BattleBgInfo(BattleBgType.Darban_Canah,                 "town_Darban",      "travel_Darban_Canah",                  "travel_Darban_Canah",                  "travel_Darban_Canah_scrollbg",                 "Darban_To_Canah"),
            new BattleBgInfo(BattleBgType.Darban_Appeldam,              "town_Darban",      "travel_Darban_Appeldam",               "travel_Darban_Appeldam",               "travel_Darban_Appeldam_scrollbg",              "Darban_To_Appeldam"),
            new BattleBgInfo(BattleBgType.Appeldam_Darban,              "town_Appeldam",    "travel_Appeldam_Darban",               "travel_Appeldam_Darban",               "travel_Appeldam_Darban_scrollbg",              "Appeldam_To_Darban"),
            new BattleBgInfo(BattleBgType.Appeldam_Hojhogg,             "town_Appeldam",    "travel_Appeldam_Hojhogg",              "travel_Appeldam_Hojhogg",              "travel_Appeldam_Hojhogg_scrollbg",             "Appeldam_To_Hojhogg"),
            new BattleBgInfo(BattleBgType.Hojhogg_Appeldam,             "town_Hojhogg",     "travel_Hojhogg_Appeldam",              "travel_Hojhogg_Appeldam",              "travel_Hojhogg_Appeldam_scrollbg",             "Hojhogg_To_Appeldam"),
            new BattleBgInfo(BattleBgType.BattleLeague,                 "town_Nappar",      "dungeon_BattleLeague",                 "dungeon_BattleLeague",                 "dungeon_BattleLeague_scrollbg",                "dungeon_BattleLeague"),

        };

        /// <summary>
        /// オーブの表示アニメ情報(インポート)
        /// </summary>
        private static OrbAnimInfo[] g_orbAnimInfoList =
        {
            new OrbAnimInfo(BattleModel.AnimType.Orb_Alive,             "essence_aube",     false), // 生存オーブ情報
            new OrbAnimInfo(BattleModel.AnimType.Orb_Knockout,          "essence_aube_02",  true ), // 気絶オーブ情報
            new OrbAnimInfo(BattleModel.AnimType.Orb_Collected,         "essence_aube_get", false), // 消滅オーブ情報
            new OrbAnimInfo(BattleModel.AnimType.OrbFrame_Empty,        "aube_blank",       false), // 空オーブ枠情報
            new OrbAnimInfo(BattleModel.AnimType.OrbFrame_Acquiring,    "aube_get",         false), // アニメ中オーブ枠情報
            new OrbAnimInfo(BattleModel.AnimType.OrbFrame_Acquired,     "aube_get02",       false), // 取得済みオーブ枠情報
        };

        /// <summary>
        /// バトルの背景情報を取得
        /// </summary>
        public static BattleBgInfo SearchBattleBgInfoByBattleBgType(BattleBgType bgType)
        {
            // Scans rows in table order and returns on the first equal bgType, so a duplicated
            // type would only ever yield its earliest row.
            for (int i = 0; i < g_battleBgInfoList.Length; i++)
            {
                if (g_battleBgInfoList[i].bgType == bgType)
                {
                    return g_battleBgInfoList[i];
                }
            }

            // Reached when no row matches. The row at index 0 (Nappar_SeasideGrotto) comes back,
            // so reordering the table changes the fallback scenery for every unmatched type.
            return g_battleBgInfoList[0];
        }

        /// <summary>
        /// バトルの背景情報を取得
        /// </summary>
        public static BattleBgInfo SearchBattleBgInfoByDungeonID(string dungeonID)
        {
            // Same scan as the type lookup but keyed on dungeonID. For example,
            // "travel_Canah_Darban" returns the Canah_Darban row, while an ID absent from the
            // table, or null, falls through to index 0.
            for (int i = 0; i < g_battleBgInfoList.Length; i++)
            {
                // Case matters: "Dungeon_BattleLeague" would not match the "dungeon_BattleLeague"
                // row.
                if (g_battleBgInfoList[i].dungeonID == dungeonID)
                {
                    return g_battleBgInfoList[i];
                }
            }

            // A miss and a genuine match on the first row return the same value. Comparing the
            // returned dungeonID with the argument is the only way to tell them apart.
            return g_battleBgInfoList[0];
        }

        /// <summary>
        /// オーブの表示アニメ情報を取得
        /// </summary>
        public static OrbAnimInfo SearchOrbAnimInfoByAnimType(BattleModel.AnimType animType)
        {
            // Linear scan over the six orb rows; the first match wins.
            for (int i = 0; i < g_orbAnimInfoList.Length; i++)
            {
                if (g_orbAnimInfoList[i].animType == animType)
                {
                    return g_orbAnimInfoList[i];
                }
            }

            // On a miss, such as AnimType.Attack, the Orb_Alive row ("essence_aube", non-looping)
            // is returned. Call IsOrbAnimInfoExistByAnimType first when that fallback is not
            // wanted.
            return g_orbAnimInfoList[0];
        }

        /// <summary>
        /// 指定した種類のオーブの表示アニメ情報が存在しているかどうかを取得
        /// </summary>
        public static bool IsOrbAnimInfoExistByAnimType(BattleModel.AnimType animType)
        {
            // Uses the same equality test as SearchOrbAnimInfoByAnimType, so true here means that
            // search will return the matching row rather than the fallback.
            for (int i = 0; i < g_orbAnimInfoList.Length; i++)
            {
                if (g_orbAnimInfoList[i].animType == animType)
                {
                    return true;
                }
            }

            // Reached for every AnimType outside the six orb values, such as Wait or Num.
            return false;
        }

        /// <summary>
        /// 定義しているダンジョンIDのリストを取得
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> GetDungeonIDList()
        {
            // A new list is built on each call, so callers can modify it without touching the
            // static table; the order follows the table rows.
            System.Collections.Generic.List<string> dungeonIDList = new System.Collections.Generic.List<string>();
            foreach (BattleBgInfo bgInfo in g_battleBgInfoList)
            {
                // One entry per row, including the travel_ routes and the battle league row, not
                // only dungeon_ IDs.
                dungeonIDList.Add(bgInfo.dungeonID);
            }
            return dungeonIDList;
        }
    }
}
