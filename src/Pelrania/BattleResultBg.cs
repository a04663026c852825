/*
 * Builds the result screen wall and swaps its inner parts for each result type, using a static
 * table of part types, positions and sizes.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// バトル結果画面の背景（結果の種類ごとに枠を組み替える）
	/// </summary>
	public class BattleResultBg : LayoutBg
	{
		public enum LayoutType
		{
			Dungeon_Exp,	// 経験値
			Dungeon_Ing,	// 獲得素材
			Arena_Battle,	// 決闘一戦ごと
			Arena_Final,	// 決闘最終

			Num
		}

		/// <summary>
		/// One list per LayoutType, in enum order. Num has no entry, so it must never be passed to
		/// ChangeLayoutType.
		/// </summary>
		static LayoutBg.LayoutInfo[][] g_layoutInfoLists = new LayoutBg.LayoutInfo[][]
		{
			new LayoutBg.LayoutInfo[] {
				new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea, new Vector3(0.0f, -0.05f, 0.01f), new Vector2(0.9f, 0.8f)),
			},
			new LayoutBg.LayoutInfo[] {
				new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea, new Vector3(0.0f, 0.0f, 0.01f), new Vector2(0.9f, 0.9f)),
			},
			new LayoutBg.LayoutInfo[] {
				new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea, new Vector3(0.0f, 0.1f, 0.01f), new Vector2(0.9f, 0.5f)),
				new LayoutBg.LayoutInfo(LayoutBg.PartsType.HR_L, new Vector3(0.0f, -0.2f, 0.01f), Vector2.one),
			},
			new LayoutBg.LayoutInfo[] {
				new LayoutBg.LayoutInfo(LayoutBg.PartsType.TextArea, new Vector3(0.0f, 0.0f, 0.01f), new Vector2(0.9f, 0.7f)),
			},
		};

		private GameObject parentObj_;	// 組み替えた枠にも付け直す親

		public BattleResultBg()
		{
			CreateBg("common/common_wall", BackdropBg.FIT_TYPE.FULL_EXC_HOME);
			SetPosZ(-16.0f);
			SetRangeZ(-0.2f);
			// Starts with the experience layout so that parts exist before any change.
			ChangeLayoutType(LayoutType.Dungeon_Exp);
		}

		public override void PreDestroy()
		{
			DestroyParts();
			DestroyBg();
		}

		public override void SetParentGameObject(GameObject parentObj)
		{
			parentObj_ = parentObj;
			base.SetParentGameObject(parentObj);
		}

		public void ChangeLayoutType(LayoutType layoutType)
		{
			CreateParts(g_layoutInfoLists[(int)layoutType]);
			// New parts must be attached to the parent again. The base method is called directly
			// with the stored parent, which is null until SetParentGameObject has been called.
			base.SetParentGameObject(parentObj_);
		}
	}
}
