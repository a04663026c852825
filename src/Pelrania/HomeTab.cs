/*
 * Builds and lays out the five-button tab bar along the bottom edge of the screen. The constructor
 * registers the button descriptions with UIMng and keeps the created controls by index. Update
 * must then run every frame to push visibility, input, pressed look, position and scale to them.
 * The bar spans the full UI width and its height grows with pixel density and screen size, so the
 * layout follows resolution changes without recreating controls. PreDestroy removes the controls;
 * after that, the null-checked methods do nothing.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// ホーム用タブ (画面下端の5ボタン). A pressed tab shows its "on" animation.
	/// </summary>
	public class HomeTab : HomePartsBase
	{
		public enum BTN_ID
		{
			ADVENTURE,
			TIMELINE,
			FOLLOW,
			INVENTORY,
			MISC,
			NUM,
		};

		private const float BTN_POS_Z = -17.75f;
		private const float BTN_RES_SIZE_X = 128.0f;
		private const float BTN_RES_SIZE_Y = 128.0f;
		private const float BAR_DISP_SIZE_Y = 96.0f;
		private const string RES_PATH = "home_tab/home_tab.uss";

		/// <summary>
		/// The order must match BTN_ID, since controls are fetched, pressed and laid out by that
		/// index.
		/// </summary>
		private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]{
			new UISpriteButtonBuildInfo("BtnHTAdv", Vector3.zero, Vector2.zero, "tab", "adventure_off", "adventure_on", "adventure_off", RES_PATH, string.Empty),
			new UISpriteButtonBuildInfo("BtnHTTim", Vector3.zero, Vector2.zero, "tab", "timeline_off", "timeline_on", "timeline_off", RES_PATH, "BtnHTAdv"),
			new UISpriteButtonBuildInfo("BtnHTFol", Vector3.zero, Vector2.zero, "tab", "follow_off", "follow_on", "follow_off", RES_PATH, "BtnHTAdv"),
			new UISpriteButtonBuildInfo("BtnHTInv", Vector3.zero, Vector2.zero, "tab", "inventory_off", "inventory_on", "inventory_off", RES_PATH, "BtnHTAdv"),
			new UISpriteButtonBuildInfo("BtnHTMsc", Vector3.zero, Vector2.zero, "tab", "misc_off", "misc_on", "misc_off", RES_PATH, "BtnHTAdv"),
		};

		private UISpriteButtonCtrl[] btnCtrls_;
		private bool[] isPress_;

		public HomeTab()
		{
			btnCtrls_ = new UISpriteButtonCtrl[(int)BTN_ID.NUM];
			isPress_ = new bool[(int)BTN_ID.NUM];
			UIMng.GetInstance().AddSpriteButtonList(g_infoList);
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				// Looked up by name. An entry that UIMng didn't create stays null and is skipped
				// by the loops below.
				btnCtrls_[i] = UIMng.GetInstance().SearchControlByName(g_infoList[i].name_) as UISpriteButtonCtrl;
			}
			isDisp_ = false;
			isOperate_ = false;
		}

		public void PreDestroy()
		{
			UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
			btnCtrls_ = null;
		}

		public void Update()
		{
			if (btnCtrls_ == null) {
				return;
			}
			Vector2 size = GetButtonSuitableDispSize();
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UISpriteButtonCtrl ctrl = btnCtrls_[i];
				if (ctrl == null) {
					continue;
				}
				ctrl.SetEnable(true);
				ctrl.SetDisp(isDisp_);
				ctrl.SetInput(isOperate_);
				// A pressed tab swaps its idle animation for the "on" image, so it stays lit while
				// it isn't being touched.
				ctrl.SetOffAnimNo(isPress_[i] ? g_infoList[i].animNameOn_ : g_infoList[i].animNameOff_);
				ctrl.SetPos(GetButtonSuitableDispPos((BTN_ID)i));
				// Scaled relative to the 128×128 source art so that each button fills exactly one
				// fifth of the bar.
				ctrl.SetScale(new Vector3(size.x / BTN_RES_SIZE_X, size.y / BTN_RES_SIZE_Y, 1.0f));
			}
		}

		public void ResetAllButton()
		{
			foreach (UISpriteButtonCtrl ctrl in btnCtrls_) {
				if (ctrl != null) {
					ctrl.Reset();
				}
			}
		}

		public void SetButtonPress(BTN_ID id, bool isPress)
		{
			// Only recorded here; the look changes on the next Update.
			isPress_[(int)id] = isPress;
		}

		public bool IsButtonDecide(BTN_ID id)
		{
			return btnCtrls_ != null && btnCtrls_[(int)id] != null && btnCtrls_[(int)id].IsDecide();
		}

		public bool IsOperating()
		{
			if (btnCtrls_ != null) {
				foreach (UISpriteButtonCtrl ctrl in btnCtrls_) {
					if (ctrl != null && ctrl.IsOperating()) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The bar spans the screen width at the bottom edge.
		/// </summary>
		public static Vector3 GetSuitableDispPos()
		{
			Vector2 size = GetSuitableDispSize();
			// The screen bottom in UI units is -height / 2, and adding half the bar height puts
			// the bar's lower edge on it. Example: 640 px at ratio 0.8 gives a bottom of -400, so
			// a 120-unit bar is centred at -340.
			return new Vector3(0.0f, GameConst.GetResolution().y * -0.5f / GameConst.GetResolutionRatio() + size.y * 0.5f, BTN_POS_Z);
		}

		public static Vector2 GetSuitableDispSize()
		{
			Vector2 size;
			size.x = GameConst.GetResolution().x / GameConst.GetResolutionRatio();
			// 96 px at the base density, converted to UI units and then enlarged by density and
			// screen size. Example: ratio 0.8, dpi ratio 1 and scale 1 give 120 units.
			size.y = BAR_DISP_SIZE_Y / GameConst.GetResolutionRatio() * GameConst.GetDpiRatio() * GameConst.scaleByScreenInch;
			return size;
		}

		private static Vector2 GetButtonSuitableDispSize()
		{
			Vector2 size = GetSuitableDispSize();
			return new Vector2(size.x / (int)BTN_ID.NUM, size.y);
		}

		private static Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector3 pos = GetSuitableDispPos();
			Vector2 size = GetButtonSuitableDispSize();
			// Centre of the slot for id. Example: a 1420-wide bar has 284-wide slots, so TIMELINE
			// (1) sits at 284 × 1.5 − 710 = −284.
			pos.x = size.x * ((int)id + 0.5f) - GetSuitableDispSize().x * 0.5f;
			return pos;
		}
	}
}
