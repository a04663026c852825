/*
 * Builds one sprite button that shows the battle map picture and repositions it on every Update
 * according to the mode: bottom right above the home tab in Town, above the base position in
 * WorldMap, and screen centre otherwise. Its size follows the DPI and screen-inch scale, and the
 * picture is scaled from its 256x256 resource to that size. Input is enabled only in Town, and the
 * picture stays greyed until SetCalculated(true) is called.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// バトルの覗き窓. Shows the battle's map picture in a small window (Town: bottom right, WorldMap: over
	/// the base position, Battle: screen centre); in Town it is a button that opens the return dialog.
	/// </summary>
	public class BattleEyecatch
	{
		public enum Mode
		{
			Town,
			WorldMap,
			Battle,
		}

		private const float WIN_POS_Z = -15.0f;
		private const float WIN_DISP_SIZE_X = 240.0f;
		private const float WIN_DISP_SIZE_Y = 160.0f;
		private const float WIN_RES_SIZE_X = 256.0f;
		private const float WIN_RES_SIZE_Y = 256.0f;
		private const float MARGIN = 8.0f;
		private static int totalIndex_ = 0;

		private Mode mode_;
		private bool isDisp_;
		private bool isOperate_;
		private bool isCalculated_;
		private Vector3 basePos_;
		private string name_;
		private UISpriteButtonCtrl btnCtrl_;

		public BattleEyecatch(Mode mode, BattleBgType bgType)
		{
			mode_ = mode;
			BattleDataHelper.BattleBgInfo info = BattleDataHelper.SearchBattleBgInfoByBattleBgType(bgType);
			name_ = "BtnBEye" + mode;
			// Another instance already holds this name, so a shared counter suffix keeps the name
			// unique.
			if (UIMng.GetInstance().SearchControlByName(name_) != null) {
				name_ += "_" + (totalIndex_++);
			}
			UIMng.GetInstance().AddSpriteButtonList(new UISpriteButtonBuildInfo[] {
				new UISpriteButtonBuildInfo(name_, Vector3.zero, Vector2.one, "peephole", info.mapName, info.mapName, info.mapName, "eyecatch/eyecatch.uss", string.Empty),
			});
			btnCtrl_ = UIMng.GetInstance().SearchControlByName(name_) as UISpriteButtonCtrl;
		}

		public void PreDestroy()
		{
			if (btnCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(btnCtrl_);
				btnCtrl_ = null;
			}
		}

		public void Update()
		{
			if (btnCtrl_ == null) {
				return;
			}
			Vector2 size = GetPeepholeSize();
			btnCtrl_.SetEnable(true);
			btnCtrl_.SetDisp(isDisp_);
			// The other modes stay display-only even after SetOperate(true).
			btnCtrl_.SetInput(isOperate_ && mode_ == Mode.Town);
			btnCtrl_.SetColor(isCalculated_ ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f));
			btnCtrl_.SetPos(GetPeepholePos());
			// Example: with ratio 1 the window is 240x160, which gives a scale of 0.9375 by 0.625
			// on the 256x256 resource.
			btnCtrl_.SetScale(new Vector3(size.x / WIN_RES_SIZE_X, size.y / WIN_RES_SIZE_Y, 1.0f));
		}

		public void SetUIEnable(bool isUIEnable)
		{
			if (btnCtrl_ != null) {
				btnCtrl_.SetEnable(isUIEnable);
			}
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (btnCtrl_ != null) {
				btnCtrl_.SetDisp(isDisp, isImmediately);
			}
		}

		public void SetOperate(bool isOperate)				{ isOperate_ = isOperate; }
		public void SetCalculated(bool isCalculated)		{ isCalculated_ = isCalculated; }
		public void SetPeepholeBasePos(Vector3 basePos)		{ basePos_ = basePos; }
		public bool IsModelLoaded()							{ return btnCtrl_ != null; }
		public bool IsButtonDecide()						{ return btnCtrl_ != null && btnCtrl_.IsDecide(); }

		public void ResetButton()
		{
			if (btnCtrl_ != null) {
				btnCtrl_.Reset();
			}
		}

		public Vector2 GetPeepholeSize()
		{
			// Scales the 240x160 design size by the DPI and screen-inch factors and divides by the
			// resolution ratio, which puts it in the same units as GetPeepholePos.
			float ratio = GameConst.GetDpiRatio() * GameConst.scaleByScreenInch / GameConst.GetResolutionRatio();
			return new Vector2(WIN_DISP_SIZE_X * ratio, WIN_DISP_SIZE_Y * ratio);
		}

		public Vector3 GetPeepholePos()
		{
			Vector2 size = GetPeepholeSize();
			Vector2 screen = GameConst.GetResolution() / GameConst.GetResolutionRatio();
			switch (mode_) {
			case Mode.Town:
				// X is the right edge minus half the width and the margin. Y is the bottom edge
				// plus the home tab height, half the window height and the margin, so the window
				// sits just above the tab.
				return new Vector3(screen.x * 0.5f - size.x * 0.5f - MARGIN,
					screen.y * -0.5f + HomeTab.GetSuitableDispSize().y + size.y * 0.5f + MARGIN, WIN_POS_Z);
			case Mode.WorldMap:
				// Centres the window horizontally on basePos_ and lifts it so its bottom edge is
				// MARGIN above that point. Until SetPeepholeBasePos is called, basePos_ is the
				// zero vector.
				return new Vector3(basePos_.x, basePos_.y + size.y * 0.5f + MARGIN, WIN_POS_Z);
			default:
				return new Vector3(0.0f, 0.0f, WIN_POS_Z);
			}
		}
	}
}
