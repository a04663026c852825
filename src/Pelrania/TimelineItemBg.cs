/*
 * Builds the background for a timeline pop-up on top of LayoutBg. Construction creates a wall
 * backdrop, passes the empty part table to CreateParts and sets depth. ChangeLayoutType then hands
 * CreateParts one of the static part tables. PreDestroy tears the parts down and then the
 * backdrop. Each table entry gives a part type, a local position and a scale, and all instances
 * share these tables.
 */
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// タイムライン ポップ表示背景 
    /// </summary>
    public class TimelineItemBg : LayoutBg
    {
        /// <summary>
        /// Everything is built here, so a new instance has its backdrop and depth set before any
        /// layout is chosen.
        /// </summary>
        public TimelineItemBg()
        {
            Init();
        }

        /// <summary>
        /// Cleanup runs through Term when the object is about to be destroyed.
        /// </summary>
        public override void PreDestroy()
        {
            Term();
        }

        #region PRIVATE

        /// <summary>
        /// 種別ごとの背景レイアウト情報
        /// </summary>
        private static LayoutInfo[] g_layoutInfoList_Equip = new LayoutInfo[]{
            new LayoutInfo(PartsType.HR_M		, new Vector3(  0.000f,  0.426f, 0.01f), new Vector2(0.75f, 1.00f  ), null),
            new LayoutInfo(PartsType.HR_L		, new Vector3(  0.000f,  0.029f, 0.01f), Vector2.one               , null),
            new LayoutInfo(PartsType.TextArea	, new Vector3(  0.000f,  0.216f, 0.01f), new Vector2(0.668f, 0.318f), null),		// 名称＋Kind
            new LayoutInfo(PartsType.TextArea   , new Vector3(  0.000f, -0.050f, 0.01f), new Vector2(0.668f, 0.092f), null),	    // 効果
            new LayoutInfo(PartsType.TextTitle  , new Vector3(  0.000f, -0.027f, 0.02f), new Vector2(0.668f, 0.046f), null),
            // 左
            new LayoutInfo(PartsType.TextArea	, new Vector3( -0.158f, -0.287f, 0.01f), new Vector2(0.360f, 0.360f), null),
            new LayoutInfo(PartsType.TextTitle	, new Vector3( -0.158f, -0.132f, 0.02f), new Vector2(0.360f, 0.050f), null),
            new LayoutInfo(PartsType.HR_SS		, new Vector3( -0.158f, -0.207f, 0.02f), new Vector2(7.50f, 1.00f  ), null),
            new LayoutInfo(PartsType.HR_SS		, new Vector3( -0.158f, -0.244f, 0.02f), new Vector2(7.50f, 1.00f  ), null),
            // 右上
            new LayoutInfo(PartsType.TextArea	, new Vector3(  0.184f, -0.225f, 0.01f), new Vector2(0.297f, 0.229f), null),
            new LayoutInfo(PartsType.TextTitle	, new Vector3(  0.184f, -0.134f, 0.02f), new Vector2(0.297f, 0.047f), null),
            new LayoutInfo(PartsType.HR_SS		, new Vector3(  0.184f, -0.208f, 0.02f), new Vector2(6.00f, 1.00f  ), null),    // Max
            new LayoutInfo(PartsType.HR_SS		, new Vector3(  0.184f, -0.245f, 0.02f), new Vector2(6.00f, 1.00f  ), null),    // Try
            new LayoutInfo(PartsType.HR_SS		, new Vector3(  0.184f, -0.283f, 0.02f), new Vector2(6.00f, 1.00f  ), null),    // Rare
            new LayoutInfo(PartsType.HR_SS		, new Vector3(  0.184f, -0.320f, 0.02f), new Vector2(6.00f, 1.00f  ), null),    // Cons
            // 右下
            new LayoutInfo(PartsType.TextArea	, new Vector3(  0.184f, -0.410f, 0.01f), new Vector2(0.297f, 0.113f), null),
            new LayoutInfo(PartsType.TextTitle	, new Vector3(  0.184f, -0.377f, 0.02f), new Vector2(0.297f, 0.047f), null),
        };

        /// <summary>
        /// This table keeps the first three Equip entries unchanged. It uses one tall text area
        /// with its title for the cost parts and has none of the left or right column entries.
        /// </summary>
        private static LayoutInfo[] g_layoutInfoList_ConsIng = new LayoutInfo[]{
            new LayoutInfo(PartsType.HR_M		, new Vector3(  0.000f,  0.426f, 0.01f), new Vector2(0.75f, 1.00f  ), null),
            new LayoutInfo(PartsType.HR_L		, new Vector3(  0.000f,  0.029f, 0.01f), Vector2.one               , null),
            new LayoutInfo(PartsType.TextArea	, new Vector3(  0.000f,  0.216f, 0.01f), new Vector2(0.668f, 0.318f), null),		// 名称＋Kind
            new LayoutInfo(PartsType.TextArea   , new Vector3(  0.000f, -0.228f, 0.01f), new Vector2(0.668f, 0.467f), null),	    // 各コストパーツ
            new LayoutInfo(PartsType.TextTitle  , new Vector3(  0.000f, -0.028f, 0.02f), new Vector2(0.668f, 0.067f), null),
        };

        /// <summary>
        /// This table has no entries. Init uses it, and ChangeLayoutType falls back to it for any
        /// unlisted value.
        /// </summary>
        private static LayoutInfo[] g_layoutInfoList_Dummy = new LayoutInfo[]{
        };

        /// <summary>
        /// Each value chooses which static table ChangeLayoutType passes to CreateParts.
        /// </summary>
        public enum LayoutType
        {
            Equip = 0,      // 装備品用
            /// <summary>
            /// This value is implicitly 1 and selects the consumable and ingredient table.
            /// </summary>
            ConsIngAcce,
        }


        void Init()
        {
            // The backdrop is created before the parts, with the full-screen fit mode that
            // excludes home.
            CreateBg("common/common_wall", BackdropBg.FIT_TYPE.FULL_EXC_HOME);

            CreateParts(g_layoutInfoList_Dummy);

            SetPosZ(-17.0f );       // Scaling(0.001)とCamera視錐台(25m~0.1m)から算出 
            SetRangeZ(-0.2f);       // Scaling(0.001)とCamera視錐台(25m~0.1m)から算出 
        }


        /// <summary>
        /// Parts are destroyed before the backdrop, the reverse of the order Init creates them in.
        /// </summary>
        void Term()
        {
            DestroyParts();
            DestroyBg();
        }
        #endregion

        #region PUBLIC
        /// <summary>
        /// レイアウト変更
        /// </summary>
        public void ChangeLayoutType( LayoutType layoutType )
        {
            // There is no dedicated case for the dummy table. An integer cast such as
            // (LayoutType)5 reaches the default branch.
            switch( layoutType )
            {
            case LayoutType.Equip:   CreateParts(g_layoutInfoList_Equip);   break;
            case LayoutType.ConsIngAcce:   CreateParts(g_layoutInfoList_ConsIng);   break;
            // Unknown values get the empty table, so CreateParts receives no part entries.
            default: CreateParts(g_layoutInfoList_Dummy); break;
            }
        }
        #endregion
    }
}
