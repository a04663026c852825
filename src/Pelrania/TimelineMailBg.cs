/*
 * Builds a layered backdrop: a full-screen wall background plus five parts from a static layout
 * table, then sets a base Z and Z range. The constructor runs Init, and PreDestroy later tears
 * everything down in reverse order.
 */
using UnityEngine;

namespace Pelrania
{
	public class TimelineMailBg : LayoutBg
	{
		public TimelineMailBg()
		{
			Init ();
		}

		/// <summary>
		/// Eight values handed to the header DoubleWall entry as its fourth argument; being static,
		/// every instance shares this array.
		/// </summary>
		static float[]
		g_doubleWallHeaderUvs = new float[]
		{
			0,0, 1,0, 0,0, 0.102f,0,
		};
		
		static float[]
		g_doubleWallFooterUvs = new float[]
		{
			0,0, 1,0, 0.686f,0, 0.314f,0,
		};
		
		/// <summary>
		/// CreateParts receives these five entries in order; both DoubleWall entries sit at z 0.20,
		/// apart from the text area (0.01) and rules (0.02).
		/// </summary>
		static LayoutBg.LayoutInfo[]
		g_layoutInfoList =
		{
			new LayoutBg.LayoutInfo
				(
					LayoutBg.PartsType.TextArea,
					new Vector3( 0,0.106f, 0.01f ),
					new Vector2( 0.8f,0.588f ),
					null
				),
			new LayoutBg.LayoutInfo
				(
					LayoutBg.PartsType.HR_SS,
					new Vector3( 0, 0.400f, 0.02f ),
					new Vector2( 18.30f, 2.00f ),
					null
				),
			new LayoutBg.LayoutInfo
				(
					LayoutBg.PartsType.HR_SS,
					new Vector3( 0, -0.188f, 0.02f ),
					new Vector2( 18.30f, 2.00f ),
					null
				),
			new LayoutBg.LayoutInfo
				(
					LayoutBg.PartsType.DoubleWall,
					new Vector3( 0, 0.450f+0.000f, 0.20f ),
					new Vector2( 1,0.100f ),
					g_doubleWallHeaderUvs
				),
			new LayoutBg.LayoutInfo
				(
					LayoutBg.PartsType.DoubleWall,
					new Vector3( 0, -0.344f, 0.20f ),
					new Vector2( 1,0.312f ),
					g_doubleWallFooterUvs
				),
		};
		
		public override void PreDestroy()
		{
			Term();
		}
		
		// データの初期化
		void Init()
		{
			CreateBg( "common/common_wall", BackdropBg.FIT_TYPE.FULL_EXC_HOME );
			
			CreateParts( g_layoutInfoList );
			SetPosZ( -17 );
			SetRangeZ( -0.200f );
		}
		
		void Term()
		{
			// Parts go before the background, reversing the creation order in Init.
			DestroyParts();
			DestroyBg();
		}
	}	// class TimelineMailBg
}   // namespace Pelrania
