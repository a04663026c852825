/*
 * Builds a shop-screen board background: the constructor loads a wall backdrop and creates the
 * status layout's text areas, title and horizontal rules from a static table, then sets its depth
 * range, and PreDestroy removes the parts and backdrop again.
 */
using UnityEngine;

namespace Pelrania
{
	public class ShopSceneBoardBg : LayoutBg
	{
		public enum LayoutType
		{
			Status,
		}
		
		/// <summary>
		/// The board is fully built as soon as it is constructed, because Init runs here.
		/// </summary>
		public ShopSceneBoardBg()
		{
			// 初期化
			Init();
		}

		/// 静的なレイアウト情報
		// ステータス画面
		private static LayoutInfo[] g_layoutInfoList_Status = new LayoutInfo[]
		{
			new LayoutInfo(LayoutBg.PartsType.TextArea,		new Vector3(0.000f,  -0.145f, 0.01f),  new Vector2(0.668f, 0.24f)),     // テキストエリア１（詳細）
			new LayoutInfo(LayoutBg.PartsType.HR_SS,		new Vector3(0.100f, -0.095f, 0.01f), new Vector2(11.2f,    1.3f)),      // 水平罫線
			new LayoutInfo(LayoutBg.PartsType.HR_SS,		new Vector3(0.100f, -0.170f, 0.01f), new Vector2(11.2f,    1.3f)),      // 水平罫線
			new LayoutInfo(LayoutBg.PartsType.HR_SS,		new Vector3(0.100f, -0.245f, 0.01f), new Vector2(11.2f,    1.3f)),      // 水平罫線
			new LayoutInfo(LayoutBg.PartsType.TextTitle,	new Vector3(0.000f, -0.325f, 0.01f),   new Vector2(0.668f, 0.05f)),     // テキスト１：タイトル
			new LayoutInfo(LayoutBg.PartsType.TextArea,		new Vector3(0.000f, -0.390f, 0.01f),   new Vector2(0.668f, 0.18f)),     // テキストエリア２（説明）
		};

		// レイアウト情報の解放
		public override void PreDestroy()
		{
			// 解放
			Term();
		}
		
		private void Init()
		{
			CreateBg("common/common_wall", BackdropBg.FIT_TYPE.FULL_EXC_HOME_BANNER);

			// 指定されたレイアウトを構築
			CreateParts(g_layoutInfoList_Status);

			// ボードの背景は、ゲーム全体の背景より手前に配置
			SetPosZ(-17.0f);
			SetRangeZ(-0.2f);
		}
		
		/// <summary>
		/// Parts are destroyed before the backdrop, the reverse of the order Init creates them in.
		/// </summary>
		private void Term()
		{
			// 生成したレイアウトを破棄
			DestroyParts();
			DestroyBg();
		}

		// 背景 (壁紙) の表示切替。枠・罫線はそのまま
		public void SetIsBackBGDisp(bool isDisp) { SetButtonDisp(BTN_ID.BG, isDisp); }

		// レイアウトタイプを変更する
		public void ChangeLayoutType(LayoutType layoutType)
		{
			// Status is the only handled case, so any other value falls through to default and
			// leaves the current parts unchanged.
			switch (layoutType)
			{
			// ステータス情報
			case LayoutType.Status:
				CreateParts(g_layoutInfoList_Status);
				break;
			default:
				break;
			}
		}
	}
}
