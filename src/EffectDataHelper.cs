/*
 * Maps each battle effect ID to the name of its animation file through a fixed static table, and
 * looks up a name by ID with a linear scan. Callers get a whole EffectInfo value back. An ID that
 * has no row in the table yields the first entry instead of an error.
 */
using UnityEngine;

/// <summary>
/// エフェクト：データ補助
/// </summary>
public class EffectDataHelper
{
    /// <summary>
    /// エフェクト情報
    /// </summary>
    public struct EffectInfo
    {
        public EffectID effectID;         // エフェクトID
        public string animFileName;       // アニメファイル名
        /// <summary>
        /// Plain value pair. Because EffectInfo is a struct, each lookup returns a copy, so
        /// changing a returned EffectInfo leaves the table untouched.
        /// </summary>
        public EffectInfo(EffectID _effectID, string _animFileName)
        {
            effectID = _effectID;
            animFileName = _animFileName;
        }
    }
    /// <summary>
    /// Row order matters only for lookup: the scan returns the first row whose ID matches, and row
    /// 0 (the slash attack) doubles as the fallback. Most file names repeat the enum name, but the
    /// collect and mug effects point at effect_get_01 and effect_get_02, so a new ID needs its own
    /// row here with its real file name.
    /// </summary>
    private static EffectInfo[] g_effectInfoList = new EffectInfo[] {
        new EffectInfo( EffectID.effect_SlashAttack,        "effect_SlashAttack" ),         // SL攻撃エフェクト
        new EffectInfo( EffectID.effect_SlashStrongAttack,  "effect_SlashStrongAttack" ),   // SL強攻撃エフェクト
        new EffectInfo( EffectID.effect_SlashDoubleAttack,  "effect_SlashDoubleAttack" ),   // SL2回攻撃エフェクト
        new EffectInfo( EffectID.effect_CrushAttack,        "effect_CrushAttack" ),         // CR攻撃エフェクト
        new EffectInfo( EffectID.effect_CrushStrongAttack,  "effect_CrushStrongAttack" ),   // CR強攻撃エフェクト
        new EffectInfo( EffectID.effect_CrushDoubleAttack,  "effect_CrushDoubleAttack" ),   // CR2回攻撃エフェクト
        new EffectInfo( EffectID.effect_FireSingle,         "effect_FireSingle" ),          // 単体火魔法エフェクト
        new EffectInfo( EffectID.effect_FireAll,            "effect_FireAll" ),				// 全体火魔法エフェクト
        new EffectInfo( EffectID.effect_IceSingle,          "effect_IceSingle" ),			// 単体氷魔法エフェクト
        new EffectInfo( EffectID.effect_IceAll,             "effect_IceAll" ),				// 全体氷魔法エフェクト
        new EffectInfo( EffectID.effect_ThunderSingle,      "effect_ThunderSingle" ),		// 単体雷魔法エフェクト
        new EffectInfo( EffectID.effect_ThunderAll,         "effect_ThunderAll" ),			// 全体雷魔法エフェクト
        new EffectInfo( EffectID.effect_PoisonSingle,       "effect_PoisonSingle" ),		// 単体毒魔法エフェクト
        new EffectInfo( EffectID.effect_PoisonAll,          "effect_PoisonAll" ),			// 全体毒魔法エフェクト
        new EffectInfo( EffectID.effect_MindSingle,         "effect_MindSingle" ),			// 単体精神魔法エフェクト
        new EffectInfo( EffectID.effect_MindAll,            "effect_MindAll" ),				// 全体精神魔法エフェクト
        new EffectInfo( EffectID.effect_CurseSingle,        "effect_CurseSingle" ),			// 単体呪い魔法エフェクト
        new EffectInfo( EffectID.effect_CurseAll,           "effect_CurseAll" ),			// 全体呪い魔法エフェクト
        new EffectInfo( EffectID.effect_HealSingle,         "effect_HealSingle" ),			// 回復魔法エフェクト
        new EffectInfo( EffectID.effect_CureStatusSingle,   "effect_CureStatusSingle" ),	// 状態異常回復魔法エフェクト
        new EffectInfo( EffectID.effect_BuffSingle,         "effect_BuffSingle" ),			// バフデバフ魔法エフェクト
        new EffectInfo( EffectID.effect_Collect,            "effect_get_01" ),				// 採取エフェクト
        new EffectInfo( EffectID.effect_Mug,                "effect_get_02" ),				// 強奪エフェクト
        new EffectInfo( EffectID.effect_RunA,               "effect_RunA" ),				// 逃走 A エフェクト
        new EffectInfo( EffectID.effect_RunB,               "effect_RunB" ),				// 逃走 B エフェクト
    };

    /// <summary>
    /// エフェクトIDに対応したエフェクト情報を検索する
    /// </summary>
    public static EffectInfo SearchEffectInfoByEffectID(EffectID effectID)
    {
        // Linear scan over the 25 rows, stopping at the first match.
        for (int i = 0; i < g_effectInfoList.Length; i++) {
            if (g_effectInfoList[i].effectID == effectID) {
                return g_effectInfoList[i];
            }
        }
        // An ID with no row falls back to effect_SlashAttack, so the slash animation plays instead
        // of a failure; the returned value alone does not show whether a real match was found.
        return g_effectInfoList[0];
    }
}
