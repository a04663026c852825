using UnityEngine;
using UnityEngine.Events;

namespace Pelrania
{
    /// <summary>
    /// アバター編集背景クラス.
    /// </summary>
    public class AvatarEditBg : BackdropBg
    {
		//! コンストラクタ.
		public AvatarEditBg()
		{
			// 初期化.
			Init();
		}

		/// <summary>
		/// 終了前処理.
		/// </summary>
		public override void PreDestroy()
		{
			// 終了.
			Term();
		}

		// 初期化.
		private void Init()
		{
			// 背景テクスチャ生成.
			CreateBg("avatar_edit/bg/avatar_edit_bg", FIT_TYPE.LONG_FIT);
		}

		// 終了.
		private void Term()
		{
			// 背景テクスチャ破棄.
			DestroyBg();
		}
	}
}
