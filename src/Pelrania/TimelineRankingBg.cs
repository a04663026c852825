/*
 * Builds a ranking-screen background: a wall backdrop plus a set of parts taken from a static
 * table of part types, positions and sizes. The constructor sets everything up through Init,
 * PreDestroy tears it down through Term, and ChangeLayoutType rebuilds the parts from the table
 * chosen by the enum. Both tables are shared across all instances.
 */
using UnityEngine;

namespace Pelrania
{
	//=========================================================
	/**
	  * タイムランキング画面背景 */
	public class TimelineRankingBg : LayoutBg
	{
		//---------------------------------------------------------
		public enum LayoutType
		{
			/// <summary>
			/// Selects the same table that Init uses, so choosing Normal repeats the constructor's
			/// layout.
			/// </summary>
			Normal = 0,
			Badge,
		}

		//---------------------------------------------------------
		public TimelineRankingBg()
		{
			// Setup runs in the constructor, so callers get a fully built background with the
			// Normal layout and no separate init call.
			Init();
		}

		//---------------------------------------------------------
		static private LayoutBg.LayoutInfo[] g_layoutInfoList_Normal = new LayoutBg.LayoutInfo[]
		{
			new LayoutBg.LayoutInfo(PartsType.HR_M,			new Vector3( 0.0f,  0.41f, 0.01f), new Vector2(0.8f, 1.0f)),
			new LayoutBg.LayoutInfo(PartsType.TextArea,		new Vector3( 0.0f,  0.23f, 0.01f), new Vector2(0.668f, 0.28f)),

			new LayoutBg.LayoutInfo(PartsType.HR_SS,		new Vector3( 0.08f,  0.29f, 0.01f), new Vector2(11.2f, 1.3f)),
			new LayoutBg.LayoutInfo(PartsType.HR_SS,		new Vector3( 0.08f,  0.225f, 0.01f), new Vector2(11.2f, 1.3f)),

			new LayoutBg.LayoutInfo(PartsType.HR_L,			new Vector3( 0.0f,  0.05f, 0.01f), Vector2.one),
			new LayoutBg.LayoutInfo(PartsType.TextTitle,	new Vector3( 0.0f,  -0.01f, 0.01f), new Vector2(0.668f, 0.05f)),

			new LayoutBg.LayoutInfo(PartsType.TextArea,		new Vector3( 0.0f, -0.125f, 0.01f), new Vector2(0.668f, 0.28f)),

			new LayoutBg.LayoutInfo(PartsType.HR_SS,		new Vector3( 0.0f, -0.15f, 0.01f), new Vector2(15.5f, 1.3f)),
		};

		//---------------------------------------------------------
		static private LayoutBg.LayoutInfo[] g_layoutInfoList_Badge = new LayoutBg.LayoutInfo[]
		{
			new LayoutBg.LayoutInfo(PartsType.HR_M,			new Vector3( 0.0f,  0.41f, 0.01f), new Vector2(0.8f, 1.0f)),
			new LayoutBg.LayoutInfo(PartsType.TextArea,		new Vector3( 0.0f,  0.23f, 0.01f), new Vector2(0.668f, 0.28f)),

			new LayoutBg.LayoutInfo(PartsType.HR_SS,		new Vector3( 0.08f,  0.29f, 0.01f), new Vector2(11.2f, 1.3f)),
			new LayoutBg.LayoutInfo(PartsType.HR_SS,		new Vector3( 0.08f,  0.225f, 0.01f), new Vector2(11.2f, 1.3f)),

			new LayoutBg.LayoutInfo(PartsType.HR_L,			new Vector3( 0.0f,  0.05f, 0.01f), Vector2.one),
			new LayoutBg.LayoutInfo(PartsType.TextTitle,	new Vector3( 0.0f,  -0.01f, 0.01f), new Vector2(0.668f, 0.05f)),

			new LayoutBg.LayoutInfo(PartsType.TextArea,		new Vector3( 0.0f, -0.125f, 0.01f), new Vector2(0.668f, 0.28f)),

			new LayoutBg.LayoutInfo(PartsType.HR_SS,		new Vector3( 0.0f, -0.15f, 0.01f), new Vector2(15.5f, 1.3f)),
		};

		//---------------------------------------------------------
		public override void PreDestroy()
		{
			// Hands teardown to Term, which undoes Init step by step.
			Term();
		}

		//---------------------------------------------------------
		private void Init()
		{
			// The backdrop is created before the parts, and Term destroys them in the opposite
			// order.
			CreateBg("common/common_wall", BackdropBg.FIT_TYPE.FULL_EXC_HOME);

			CreateParts(g_layoutInfoList_Normal);

			SetPosZ(-17.0f);
			SetRangeZ(-0.2f);
		}

		//---------------------------------------------------------
		private void Term()
		{
			// Parts go first, then the backdrop, the reverse of their creation in Init.
			DestroyParts();
			DestroyBg();
		}

		//---------------------------------------------------------
		public void ChangeLayoutType(LayoutType layoutType)
		{
			// Any value outside the enum falls to the default branch and builds the Normal table;
			// the Badge table holds the same eight entries as Normal, so both choices give the
			// same arrangement.
			switch (layoutType) {
				case LayoutType.Normal:
				default:
					CreateParts(g_layoutInfoList_Normal);
					break;

				case LayoutType.Badge:
					CreateParts(g_layoutInfoList_Badge);
					break;
			}
		}
	}
}
