/*
 * Places an invisible empty button over one background spot so taps on that spot can be detected.
 * The constructor registers a uniquely named control with UIMng and keeps a reference to it.
 * Update pushes the stored display and input flags, the spot's centre and its size to that control
 * every frame, so SetDisp and SetOperate only take effect on the next Update. After PreDestroy
 * removes the control, IsButtonDecide reports false.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 背景上のスポットのアタリ (見えないボタン). The spot rect is in world units, centred on the background.
	/// </summary>
	public class AtariButton
	{
		private const int LAYER = 8;	// ScrollBg と同じワールドレイヤー
		private const float POS_Z = -1.0f;
		/// <summary>
		/// Shared by all instances and advanced only when a name is already taken, so each suffix
		/// is unique for the run rather than for the spot.
		/// </summary>
		private static int totalIndex_ = 0;

		private SpotData spot_;
		private UIEmptyButtonCtrl winCtrl_;
		private bool isDisp_ = true;
		private bool isOperate_ = true;

		public AtariButton(SpotData spot)
		{
			spot_ = spot;
			string name = "WinAtari_" + (spot.SpotName ?? spot.SpotType.ToString());
			if (UIMng.GetInstance().SearchControlByName(name) != null) {
				name += "_" + (totalIndex_++);
			}
			UIMng.GetInstance().AddEmptyButton(new UIEmptyButtonBuildInfo(name, GetPos(), spot.Rect.size));
			winCtrl_ = (UIEmptyButtonCtrl)UIMng.GetInstance().SearchControlByName(name);
			if (winCtrl_ != null) {
				winCtrl_.SetLayer(LAYER);
			}
		}

		public void PreDestroy()
		{
			if (winCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
		}

		public void Update()
		{
			if (winCtrl_ != null) {
				winCtrl_.SetEnable(true);
				winCtrl_.SetDisp(isDisp_);
				winCtrl_.SetInput(isOperate_);
				winCtrl_.SetPos(GetPos());
				winCtrl_.SetSize(spot_.Rect.size);
			}
		}

		public void SetDisp(bool isDisp)			{ isDisp_ = isDisp; }
		public void SetOperate(bool isOperate)	{ isOperate_ = isOperate; }
		public SpotType GetSpotType()			{ return spot_.SpotType; }
		public string GetSpotName()				{ return spot_.SpotName; }
		public Vector3 GetPos()					{ return new Vector3(spot_.Rect.center.x, spot_.Rect.center.y, POS_Z); }

		public bool IsButtonDecide()
		{
			return winCtrl_ != null && winCtrl_.IsDecide();
		}

		public void ResetButton()
		{
			if (winCtrl_ != null) {
				winCtrl_.Reset();
			}
		}
	}
}
