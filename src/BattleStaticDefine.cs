/*
 * Enums and constants shared by battle code: outcome, win type, orb and combatant states,
 * background scenes, drop kinds and party indices. Each enum ends with Num, which equals the
 * member count because numbering starts at zero and runs without gaps; in BattleBgType the count
 * starts at None, not Dungeon.
 */
using UnityEngine;

public enum BattleResult
{
    None = 0,
    Win,
    Lose,
    Num,
}

// 戦闘終了時の勝利形態
public enum BattleWinType
{
    Normal           = 0,    // 通常勝利
    Flee,                    // 逃走
    Num,
}

// 戦闘オーブタイプ
public enum BattleOrbState
{
	Alive = 0,		// 生存
	Knockout,		// 弱った状態
	Weakness,		// 瀕死状態
	SeriousWeakness,// かなり瀕死
	Vanish,			// 消滅/精霊化
	Num,
}

public enum BattleAliveState
{
	Alive =0 ,		// 生きている
	Knockout,		// 弱った状態
	Vanish,			// 消滅している
	Flee,			// 逃げた
	Num,
}

/// <summary>
/// 背景種類
/// </summary>
public enum BattleBgType
{
	/// <summary>
	/// Because Dungeon is -1, it sits outside the 0-based run and is not counted by Num.
	/// </summary>
	Dungeon = -1,	// ダンジョンの背景を使う（デバッグ設定の既定値）
	None = 0,
	/// ナッパー
	Nappar_SeasideGrotto,
	Nappar_TrueSeasideGrotto,
	Nappar_SouthernShoreline,
	Nappar_TreasureIsland,
	Nappar_SeabirdsRoost,
	Nappar_GhostShip,
	/// カナーン
	Canah_SandDunes,
	Canah_OasissSource,
	Canah_LakesidePalace,
	Canah_ThievesCave,
	Canah_Pyramid,
	Canah_TruePyramid,
	/// ダルバン
	Darban_CastleRamparts,
	Darban_BackAlley,
	Darban_RiversideDocks,
	Darban_MerchantsMansion,
	Darban_UndergroundTemple,
	Darban_TrueUndergroundTemple,
	Darban_FourEldersFightEasy,
	Darban_FourEldersFightHard,
	/// アペルダム
	Appeldam_WheatField,
	Appeldam_DesertedChurch,
	Appeldam_TrueDesertedChurch,
	Appeldam_LightningValley,
	Appeldam_AbandonedMine,
	Appeldam_SwampOfNoReturn_Mon_Tue,
	Appeldam_SwampOfNoReturn_Wed_Thurs,
	Appeldam_SwampOfNoReturn_Fri_Sat_Sun,
	Appeldam_WindmillTower,
	/// ホッグ平原
	Hojhogg_IceForest,
	Hojhogg_RedNosedsHouse,
	Hojhogg_SubglacialPoint,
	Hojhogg_TownOfIcePickled,
	Hojhogg_TrollsPlankRoad,
	Hojhogg_TrueSubglacialPoint,
	// エリア間移動バトル用
	Nappar_Canah,
	Canah_Nappar,
	Canah_Darban,
	Darban_Canah,
	Darban_Appeldam,
	Appeldam_Darban,
	Appeldam_Hojhogg,
	Hojhogg_Appeldam,
	BattleLeague,
	Num,
	/// <summary>
	/// Top is declared after Num, so it does not shift Num; it is a second name for 0, the same
	/// value as None.
	/// </summary>
	Top = 0,
}

public enum BattleDropType
{
    None = 0,     // なし
    Normal,       // 通常　ゴールドのみ
    Rare,         // レア　装備品も入手
    Num,
}

// パーティ番号
public static class BattleDefine
{
	public const int PARTY_AVATAR = 0;	// 味方
	public const int PARTY_ENEMY = 1;	// 敵
}
