/*
 * Builds a row of eight mode buttons, each with an icon, plus a bar behind them along the bottom
 * of the screen. Init registers the static build lists with UIMng, finds each created control by
 * name and caches it in the BtnInfo arrays, then starts hidden with input off. Each Update
 * recomputes visibility, input, position and size by combining the menu-wide isDisp_/isOperate_
 * with the per-button flags. Init must run before any other call because every method indexes the
 * cached arrays, and Term unregisters the lists in reverse order.
 */
using UnityEngine;
using solritor;

namespace Pelrania {
// 手足目口鼻眉目顔アイコン

public class AvatarEditMenu : AvatarEditPartsBase {
	/// <summary>
	/// Bar, button and icon each get their own depth (-16.00, -16.02, -16.04), so the three
	/// overlapping layers of the strip never share a Z value.
	/// </summary>
	private const float BTN_POS_Z = -16.02f;
	private const float ICON_POS_Z = -16.04f;
	private const float BAR_POS_Z = -16.00f;

	private const float BTN_RES_SIZE_X  = 96.0f;
	/// <summary>
	/// Divisor for the icon scale: a button drawn 64 units tall gives its icon a scale of 1.
	/// </summary>
	private const float BTN_RES_SIZE_Y  = 64.0f;
	/// <summary>
	/// The button and bar height is capped at (96 / ratio) * dpi.
	/// </summary>
	private const float BTN_DISP_PIXEL_MAX_Y  = 96.0f;
	/// <summary>
	/// The values index btnInfoes_, g_infoList and g_iconInfoList, so both static lists must stay
	/// in this order; NUM is the loop bound and also the number of horizontal slots in the layout.
	/// </summary>
	public enum BTN_ID {
		MODE_FACE     = 0,
		MODE_HAIR     = 1,
		MODE_EYEBROW  = 2,
		MODE_EYE      = 3,
		MODE_NOSE     = 4,
		MODE_MOUTH    = 5,
		MODE_BODY     = 6,
		MODE_ACCE     = 7,
		NUM           = 8,

		/// <summary>
		/// The face group spans FACE through MOUTH, so MODE_FACE_NUM = 5 - 0 + 1 = 6; BTN_MAX is
		/// only another name for NUM.
		/// </summary>
		MODE_FACE_TOP = MODE_FACE,
		MODE_FACE_BTM = MODE_MOUTH,
		MODE_FACE_NUM = (MODE_FACE_BTM - MODE_FACE_TOP + 1),
		BTN_MAX = NUM,	// AvatarEditScene での呼び名
	};
	public enum BAR_ID {
		BAR    = 0,
		NUM    = 1,
	};

	/// <summary>
	/// Null until Init and set back to null by Term; one entry per BTN_ID.
	/// </summary>
	private BtnInfo[] btnInfoes_ = null;


	/// <summary>
	/// This is a struct, so the code writes fields through btnInfoes_[i] directly; a copy held in a
	/// local would not update the array.
	/// </summary>
	private struct BtnInfo {
		public bool isDisp;
		public bool isOperate;
		public bool isPress;

		public UIWindowButtonCtrl btnCtrl;			// ボタンコントロール
		public UISpriteCtrl       icoCtrl;			// アイコンコントロール

		public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress) {
			isDisp = _isDisp;
			isOperate = _isOperate;
			isPress = _isPress;

			btnCtrl = null;
			icoCtrl = null;
		}
	};

	/// <summary>
	/// Entry i becomes button BTN_ID i; the first and last entries use their own UV sets, and the
	/// middle six share one.
	/// </summary>
	private static UIWindowButtonBuildInfo[] g_infoList = {
		new UIWindowButtonBuildInfo("BtnMFac", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveLButtonUvs, true,  0, 1, 1, "common/button_01", ""),
		new UIWindowButtonBuildInfo("BtnMHai", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true,  0, 1, 1, "common/button_01", "BtnMFac"),
		new UIWindowButtonBuildInfo("BtnMEyb", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true,  0, 1, 1, "common/button_01", "BtnMFac"),
		new UIWindowButtonBuildInfo("BtnMEye", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true,  0, 1, 1, "common/button_01", "BtnMFac"),
		new UIWindowButtonBuildInfo("BtnMNos", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true,  0, 1, 1, "common/button_01", "BtnMFac"),
		new UIWindowButtonBuildInfo("BtnMMou", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true,  0, 1, 1, "common/button_01", "BtnMFac"),
		new UIWindowButtonBuildInfo("BtnMBod", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true,  0, 1, 1, "common/button_01", "BtnMFac"),
		new UIWindowButtonBuildInfo("BtnMAcc", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveRButtonUvs, true,  0, 1, 1, "common/button_01", "BtnMFac"),
	};

	/// <summary>
	/// Paired by index with g_infoList, so icon i is drawn over button i.
	/// </summary>
	private static UISpriteBuildInfo[] g_iconInfoList = {
		new UISpriteBuildInfo("IcoMFac", Vector3.zero, Vector2.zero, "avatar_edit_parts_01", "avatar_edit/button/avatar_edit_01.uss", ""),
		new UISpriteBuildInfo("IcoMHai", Vector3.zero, Vector2.zero, "avatar_edit_parts_02", "avatar_edit/button/avatar_edit_01.uss", "IcoMFac"),
		new UISpriteBuildInfo("IcoMEyb", Vector3.zero, Vector2.zero, "avatar_edit_parts_03", "avatar_edit/button/avatar_edit_01.uss", "IcoMFac"),
		new UISpriteBuildInfo("IcoMEye", Vector3.zero, Vector2.zero, "avatar_edit_parts_04", "avatar_edit/button/avatar_edit_01.uss", "IcoMFac"),
		new UISpriteBuildInfo("IcoMNos", Vector3.zero, Vector2.zero, "avatar_edit_parts_05", "avatar_edit/button/avatar_edit_01.uss", "IcoMFac"),
		new UISpriteBuildInfo("IcoMMou", Vector3.zero, Vector2.zero, "avatar_edit_parts_06", "avatar_edit/button/avatar_edit_01.uss", "IcoMFac"),
		new UISpriteBuildInfo("IcoMBod", Vector3.zero, Vector2.zero, "avatar_edit_parts_07", "avatar_edit/button/avatar_edit_01.uss", "IcoMFac"),
		new UISpriteBuildInfo("IcoMAcc", Vector3.zero, Vector2.zero, "avatar_edit_parts_08", "avatar_edit/button/avatar_edit_01.uss", "IcoMFac"),
	};

	/// <summary>
	/// A single bar, matching BAR_ID.NUM = 1.
	/// </summary>
	private static UIWindowButtonBuildInfo[] g_barInfoList = {
		new UIWindowButtonBuildInfo("BtnMBar", Vector3.zero, Vector2.zero, GameConst.CommonNaviBarUvs, false,  "common/button_01", ""),
	};

	private BtnInfo[] barInfoes_ = null;

	// 更新
	public void Update() {
		// Rebuilds button and bar state from the flags on every call, so flag setters take effect
		// here.
		SetupButtonDisp();
		SetupBarDisp();
	}

	public void SetUIEnable(bool isUIEnable)
	{
		// Null controls are skipped. SetupButtonDisp and SetupBarDisp call SetEnable(true), so
		// disabling here lasts only until the next Update.
		for (int i = 0; i < (int)BTN_ID.NUM; i++) {
			var ctrl = btnInfoes_[i].btnCtrl;
			if (ctrl != null) {
				ctrl.SetEnable(isUIEnable);
			}
			var ico = btnInfoes_[i].icoCtrl;
			if (ico != null) {
				ico.SetEnable(isUIEnable);
			}
		}

		for (int i = 0; i < (int)BAR_ID.NUM; i++) {
			var ctrl = barInfoes_[i].btnCtrl;
			if (ctrl != null) {
				ctrl.SetEnable(isUIEnable);
			}
		}
	}

	// 表示/非表示設定
	public override void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}

	// 表示/非表示設定
	public override void SetDisp(bool isDisp, bool isImmediately) {

		// Each control is shown only when both the menu flag and its own isDisp are true;
		// isImmediately is passed on to the controls.
		isDisp_ = isDisp;

		for (int i = 0; i < (int)BTN_ID.NUM; i++) {
			var ctrl = btnInfoes_[i].btnCtrl;
			if (ctrl != null) {
				ctrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
			}
			var ico = btnInfoes_[i].icoCtrl;
			if (ico != null) {
				ico.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
			}
		}

		for (int i = 0; i < (int)BAR_ID.NUM; i++) {
			var ctrl = barInfoes_[i].btnCtrl;
			if (ctrl != null) {
				ctrl.SetDisp(isDisp_ && barInfoes_[i].isDisp, isImmediately);
			}
		}
	}

	// 初期化処理
	public void Init() {

		// ボタン情報を登録
		UIMng.GetInstance().AddWindowButtonList(g_infoList);
		UIMng.GetInstance().AddSpriteList(g_iconInfoList);
		UIMng.GetInstance().AddWindowButtonList(g_barInfoList);

		// ボタンコントロール参照
		btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];

		// Every button starts visible, operable and not pressed; lookups use the same names the
		// build lists registered.
		for(int i = 0; i < (int)BTN_ID.NUM; i++) {
			btnInfoes_[i] = new BtnInfo(true, true, false);

			// The explicit cast throws if a control of another type holds the name, while a
			// missing control stays null.
			UIWindowButtonCtrl ctrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
			if (ctrl != null) {
				btnInfoes_[i].btnCtrl = ctrl;
			}

			UISpriteCtrl ico = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName(g_iconInfoList[i].name_);
			if (ico != null) {
				btnInfoes_[i].icoCtrl = ico;
				ico.GetSprite().SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);
			}
		}

		// バー参照
		barInfoes_ = new BtnInfo[(int)BAR_ID.NUM];

		for(int i = 0; i < (int)BAR_ID.NUM; i++) {
			barInfoes_[i] = new BtnInfo(true, true, false);

			UIWindowButtonCtrl ctrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_barInfoList[i].name_);
			if (ctrl != null) {
				barInfoes_[i].btnCtrl = ctrl;
			}
		}

		// The menu starts hidden with input off until SetDisp/SetOperate are called;
		// SetupButtonDisp applies this at once.
		isDisp_ = false;
		isOperate_ = false;

		SetupButtonDisp();
	}

	// 解放処理
	public void Term() {

		// ボタンコントロール参照
		if (btnInfoes_ != null) {
			// After this, methods that index btnInfoes_ throw NullReferenceException until Init
			// runs again.
			btnInfoes_ = null;
		}

		// ボタン情報を登録解除
		UIMng.GetInstance().DeleteWindowButtonList(g_barInfoList);
		// Deletes the three lists in the reverse of the order Init added them.
		UIMng.GetInstance().DeleteSpriteList(g_iconInfoList);
		UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
	}

	// 操作状態を強制解除
	public void ResetAllButton() {
		// Only the mode buttons are reset; the bar is reset in SetupBarDisp when it is decided.
		for (int i = 0; i < (int)BTN_ID.NUM; i++) {
			var ctrl = btnInfoes_[i].btnCtrl;
			if (ctrl != null) {
				ctrl.Reset();
			}
		}
	}

	// ボタン表示フラグ設定
	public void SetButtonDisp(BTN_ID id, bool isDisp) {
		// These setters only store flags; they reach the controls on the next Update or, for
		// display, on SetDisp.
		btnInfoes_[(int)id].isDisp = isDisp;
	}

	// ボタン操作フラグ設定
	public void SetButtonOperate(BTN_ID id, bool isOperate) {
		btnInfoes_[(int)id].isOperate = isOperate;
	}

	// ボタン押下フラグ設定
	public void SetButtonPress(BTN_ID id, bool isPress) {
		btnInfoes_[(int)id].isPress = isPress;
	}

	// ボタン決定取得
	public bool IsButtonDecide(BTN_ID id) {
		// Returns false when the control was not found in Init.
		var ctrl = btnInfoes_[(int)id].btnCtrl;
		if (ctrl != null) {
			return ctrl.IsDecide();
		}
		return false;
	}
	
	// 表示設定をセットアップ
	private void SetupButtonDisp() {
		// Dereferences ctrl and ico without null checks, so Init must have found every button and
		// icon control.
		for(int i = 0; i < (int)BTN_ID.NUM; i++) {
			var ctrl = btnInfoes_[i].btnCtrl;
			var ico = btnInfoes_[i].icoCtrl;
			// A button shows its "on" animation while it holds UIMng focus or while SetButtonPress
			// has marked it pressed.
			var isOn = (ctrl == UIMng.GetInstance().GetFocusControl() ) || btnInfoes_[i].isPress;
			
			// コントロール設定
			ctrl.SetEnable(true);
			// As in SetDisp, display and input each require both the menu-wide flag and the
			// per-button flag.
			ctrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp);
			ctrl.SetInput(isOperate_ && btnInfoes_[i].isOperate);

			// 画面サイズ取得
			var pos  = GetButtonSuitableDispPos((BTN_ID)i);
			var size = GetButtonSuitableDispSize();

			// 配置を設定
			ctrl.SetPos(pos);
			ctrl.SetSize(size);
			// Only the off-animation number is switched, choosing the build info's on or off
			// animation by isOn.
			ctrl.SetOffAnimNo(isOn ? g_infoList[i].animNoOn_ : g_infoList[i].animNoOff_);

			// アイコン参照
			pos  = GetIconSuitableDispPos((BTN_ID)i);
			// Icons keep their aspect ratio and scale with the button height.
			var icoScale = GetIconSuitableDispScale();

			// コントロール設定
			ico.SetEnable(true);
			ico.SetDisp(isDisp_ && btnInfoes_[i].isDisp);
			ico.SetPos(pos);
			ico.SetScale(icoScale);
		}
	}

	// バー表示設定セットアップ
	private void SetupBarDisp() {
		// The bar follows the same flag rules as the buttons, but its position and size are shared
		// across the whole width.
		for(int i = 0; i < (int)BAR_ID.NUM; i++) {
			var ctrl = barInfoes_[i].btnCtrl;

			// コントロール設定
			ctrl.SetEnable(true);
			ctrl.SetDisp(isDisp_ && barInfoes_[i].isDisp);
			ctrl.SetInput(isOperate_ && barInfoes_[i].isOperate);

			// 画面サイズ取得
			var pos  = GetBarSuitableDispPos();
			var size = GetBarSuitableDispSize();

			// 配置を設定
			ctrl.SetPos(pos);
			ctrl.SetSize(size);
			// 決定された際は明示的に状態をリセットする
			if (ctrl.IsDecide()) {
				ctrl.Reset();
			}
		}
	}

	/// <summary>
	/// 適正表示位置の取得
	/// </summary>
	public static Vector3 GetBarSuitableDispPos() {
		var size = GetBarSuitableDispSize();

		// 元データ参照
		Vector3 ret;
		Vector2 resolution = GameConst.GetResolution();
		float ratio = GameConst.GetResolutionRatio();

		// 配置
		ret.x = 0.0f;
		// The centre sits half a bar height above the bottom edge (-height/2) of the virtual
		// screen, so the bar rests on that edge.
		ret.y = (resolution.y / ratio) * -0.5f + size.y * 0.5f;
		ret.z = BAR_POS_Z;

		return ret;
	}

	/// <summary>
	/// 適正表示サイズの取得
	/// </summary>
	public static Vector2 GetBarSuitableDispSize() {

		Vector2 ret;
		Vector2 resolution = GameConst.GetResolution();	// 解像度
		float ratio = GameConst.GetResolutionRatio();	// 解像度に対する仮想解像度
		float dpi = GameConst.GetDpiRatio();			// 1080P基準のdpi比

		// Example: ratio 1.5 and dpi 1 give a cap of 96 / 1.5 = 64.
		float btn_disp_max_size_y = (BTN_DISP_PIXEL_MAX_Y / ratio) * dpi;
				
		// サイズ格納
		ret.x = resolution.x / ratio;
		// The bar height equals the button height (virtual width / 8, with the same cap), so the
		// bar spans the same strip as the buttons.
		ret.y = (float)ret.x / (float)BTN_ID.NUM;

		// 高さが上限を超えないように制限
		if (ret.y > btn_disp_max_size_y) {
			ret.y = btn_disp_max_size_y;
		}
		return ret;
	}

	/// <summary>
	/// 適正表示位置の取得
	/// </summary>
	private Vector3 GetButtonSuitableDispPos(BTN_ID id) {
		// 適正表示サイズ取得
		var size = GetButtonSuitableDispSize();

		// 元データ参照
		Vector3 ret;
		Vector2 resolution = GameConst.GetResolution();
		float ratio = GameConst.GetResolutionRatio();

		// 横に並ぶように格納
		ret.x = (float)size.x * (int)((((int)id * 2) + 1) - (int)BTN_ID.NUM) * 0.5f;
		// Places the bottom edge of the button on the bottom edge of the virtual screen.
		ret.y = (resolution.y * -0.5f) / ratio + size.y * 0.5f;
		ret.z = BTN_POS_Z;

		return ret;
	}

	/// <summary>
	/// 適正表示サイズの取得
	/// </summary>
	private Vector2 GetButtonSuitableDispSize()	{

		Vector2 ret;
		Vector2 resolution = GameConst.GetResolution();	// 解像度
		float ratio = GameConst.GetResolutionRatio();	// 解像度に対する仮想解像度
		float dpi = GameConst.GetDpiRatio();			// 1080P基準のdpi比

		float btn_disp_max_size_y = (BTN_DISP_PIXEL_MAX_Y / ratio) * dpi;
		// サイズ格納
		ret.x = (resolution.x / ratio) / (float)BTN_ID.NUM;
		ret.y = ret.x;
		// 高さが上限を超えないように制限
		if (ret.y > btn_disp_max_size_y) {
			ret.y = btn_disp_max_size_y;
		}
		return ret;
	}

	/// <summary>
	/// アイコンの適正表示位置の取得
	/// </summary>
	private Vector3 GetIconSuitableDispPos(BTN_ID id) {
		// The icon is centred on its button and differs only in Z.
		var pos = GetButtonSuitableDispPos(id);
		Vector3 ret;
		ret.x = pos.x;
		ret.y = pos.y;
		ret.z = ICON_POS_Z;
		return ret;	
	}

	/// <summary>
	/// アイコンの適正表示倍率
	/// </summary>
	private Vector3 GetIconSuitableDispScale() {
		// 適正表示サイズ取得
		var size = GetButtonSuitableDispSize();
		Vector3 ret = new Vector3();
		// Example: a button height of 64 gives a scale of 1, and a height of 96 gives 1.5.
		ret.y = size.y / BTN_RES_SIZE_Y;
		ret.x = ret.y;
		ret.z = 1.0f;
		return ret;	
	}
};

}	// Pelrania
