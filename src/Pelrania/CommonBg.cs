/*
 * Creates the shared wall background full-screen with input enabled, and deletes its control when
 * PreDestroy is called.
 */
using UnityEngine;

namespace Pelrania
{
	/*
	 * 共通背景
	 */
	public class CommonBg : BackdropBg
	{
		// メソッド定義 ----------------------------
		public CommonBg() { Init(); }

		public override void PreDestroy() { Term(); }

		private void Init()
		{
			// 共通背景
			CreateBg( "common/common_wall" , FIT_TYPE.FULL );

			SetButtonOperate( BTN_ID.BG, true );
		}
		private void Term()
		{
			DestroyBg();
		}
	
	};
}
