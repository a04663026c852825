/*
 * Wraps a scroll background loaded from the battle background info and forwards display, input and
 * per-frame updates to it. The constructor also derives the pinch ratios at which the picture
 * fills the view.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// バトル背景（横スクロール背景）
	/// 画像はダンジョンのアセットバンドル内 "bgName/bg/scrollBgName"
	/// </summary>
	public class BattleBg : BattlePartsBase
	{
		/// <summary>背景が横・縦いっぱいに見えるピンチ率（ScrollBg のピンチ上限と同じ計算）</summary>
		public float pinchRatioMaxX;
		public float pinchRatioMaxY;

		private ScrollBg scrollBg_;

		public BattleBg(BattleBgType bgType)
		{
			BattleDataHelper.BattleBgInfo info = BattleDataHelper.SearchBattleBgInfoByBattleBgType(bgType);
			scrollBg_ = ScrollBg.CreateScrollBg(info.bgName + "/bg/" + info.scrollBgName);
			Vector2 bgSize = scrollBg_.GetBgSize();
			Vector2 reso = GameConst.GetResolution();
			// Visible height left after the navigation bar and the home tab, clamped to at least 1
			// so the division below never uses zero or a negative value.
			float dispY = Mathf.Max(1.0f, 800.0f - HomeNaviBar.GetSuitableDispSize().y - HomeTab.GetSuitableDispSize().y);
			// Example: at 1280x720 the view is 800 * 1280 / 720 ≈ 1422 units wide, so a 2844-wide
			// background gives 2.0.
			pinchRatioMaxX = bgSize.x / (800.0f * reso.x / reso.y);
			pinchRatioMaxY = bgSize.y / dispY;
		}

		public void PreDestroy()
		{
			ScrollBg.DestroyScrollBg(scrollBg_);
			scrollBg_ = null;
		}

		public ScrollBg GetScrollBg() { return scrollBg_; }

		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (scrollBg_ != null) { scrollBg_.SetDisp(isDisp, isImmediately); }
		}

		public override void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
			if (scrollBg_ != null) { scrollBg_.SetOperate(isOperate); }
		}

		public void Update()
		{
			if (scrollBg_ != null) { scrollBg_.UpdateScrollBg(); }
		}
	}
}
