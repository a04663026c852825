/*
 * Builds the background for the timeline's enemy menu: a wall backdrop plus a fixed set of rules,
 * text areas and title bars placed from a static table. The constructor runs Init, which creates
 * the backdrop and then the parts and sets their depth. PreDestroy runs Term, which destroys them
 * in the reverse order.
 */
using UnityEngine;

namespace Pelrania {
	// ==================================================================================================================== //
	// @brief タイムライン(敵メニュー)の背景
	// ==================================================================================================================== //
	public class TimelineEnemyBg : LayoutBg
	{
		/// <summary>
		/// Each entry pairs a part type with a Vector3 position and a Vector2. Each TextTitle
		/// shares x and Vector2 width with the TextArea just before it but has z 0.02 rather than
		/// 0.01. The four HR_SS rules share x 0.122 with the right-hand area, step down about 0.042
		/// in y each (-0.164 to -0.289) and use an x value of 8.5. The table is static, so every
		/// instance builds from the same entries.
		/// </summary>
		private static LayoutBg.LayoutInfo[] g_layoutInfoList = new LayoutBg.LayoutInfo[]
		{
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_S,       new Vector3(   0f,  0.43f,  0.01f), Vector2.one, null),
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_L,       new Vector3(   0f, -0.029f, 0.01f), Vector2.one, null),
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,   new Vector3(   0f,  0.203f,  0.01f), new Vector2(0.67f, 0.4f),   null), 
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,   new Vector3(-0.222f, -0.205f, 0.01f), new Vector2(0.23f, 0.296f), null), new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextTitle, new Vector3(-0.222f, -0.083f, 0.02f), new Vector2(0.23f, 0.052f), null), 
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,   new Vector3( 0.122f, -0.205f, 0.01f), new Vector2(0.427f, 0.296f), null), new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextTitle, new Vector3( 0.122f, -0.083f, 0.02f), new Vector2(0.427f, 0.052f), null),
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_SS, new Vector3( 0.122f, -0.164f, 0.02f), new Vector2(8.5f, 1f), null),
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_SS, new Vector3( 0.122f, -0.206f, 0.02f), new Vector2(8.5f, 1f), null),
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_SS, new Vector3( 0.122f, -0.247f, 0.02f), new Vector2(8.5f, 1f), null),
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_SS, new Vector3( 0.122f, -0.289f, 0.02f), new Vector2(8.5f, 1f), null),
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,   new Vector3(-0.172f, -0.418f, 0.01f), new Vector2(0.329f, 0.104f), null), new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextTitle, new Vector3(-0.172f, -0.392f, 0.02f), new Vector2(0.329f, 0.052f), null), 
			new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea,   new Vector3( 0.172f, -0.418f, 0.01f), new Vector2(0.329f, 0.104f), null), new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextTitle, new Vector3( 0.172f, -0.392f, 0.02f), new Vector2(0.329f, 0.052f), null),
		};
	
		// ----------------------------------------------- //
		// public
		// ----------------------------------------------- //
		public TimelineEnemyBg() { Init(); }
		/// <summary>
		/// Teardown happens here rather than in a destructor.
		/// </summary>
		public override void      PreDestroy() { Term(); }
	
		// ----------------------------------------------- //
		// private
		// ----------------------------------------------- //
		private void Init() {
			// The backdrop is created before the parts.
			CreateBg("common/common_wall", BackdropBg.FIT_TYPE.FULL_EXC_HOME);
			CreateParts(g_layoutInfoList);
			// Depth is set after all parts exist.
			SetPosZ(-17f);
			SetRangeZ(-0.2f);
		}
	
		private void Term() {
			// Parts are destroyed first and the backdrop last, the reverse of Init.
			DestroyParts();
			DestroyBg();
		}
	}
}
