/*
 * Lays out two on-screen rows, one for a maximum and one for a minimum bid bound, each made of a
 * button, a value message and a title message that are registered with UIMng from static
 * build-info tables. Create adds the component to a new GameObject and runs Init, which registers
 * the tables and fetches the controls by name; Destroy runs Term, which unregisters them, and then
 * removes the object. Callers set the bounds, the display and operate flags and the inputting
 * index and text, then call ManualUpdate every frame. ManualUpdate places and sizes every element
 * from the screen resolution and restarts a message only when its text or draw size changes.
 */
using UnityEngine;
using System.Text;
using gint = System.Int32;

namespace Pelrania {
public class ShopBidRange : MonoBehaviour {

// ------------------------------
// constant

// ボタン種別
public enum BTN_ID
{
	/// <summary>
	/// Each value is the row index into btnInfoes_ and into all three static tables, so the table
	/// order must match this enum; NUM (2) is the loop bound everywhere.
	/// </summary>
	FORM_MAXIMUM = 0,
	FORM_MINIMUM,
	NUM
}

// 表示
private const float BTN_POS_Z				= -10.27f;

// メッセージ
private const float MSG_POS_Z				= -10.29f;

// 表示
private const float BTN_DISP_OFFSET_RATIO_X	= 0.1f;
/// <summary>
/// Button width as a fraction of resolution width. With width 1080 and resolution ratio 1.0, the
/// width is 540.
/// </summary>
private const float BTN_DISP_RATIO_X		= 0.5f;
/// <summary>
/// Base height shared by buttons, value messages and title messages; it is multiplied by the DPI
/// ratio and divided by the resolution ratio.
/// </summary>
private const float BTN_DISP_SIZE_Y			= 64.0f;	// 想定する表示サイズ

// 想定する表示サイズ
private const float MSG_RES_SIZE_Y			= 64.0f;

// 表示
private const float MSG_DISP_OFFSET_RATIO_X	= -0.125f;
/// <summary>
/// The value message sits left of centre, the title further left at -0.35, and the button right at
/// +0.1 of the resolution width.
/// </summary>
private const float MSG_DISP_RATIO_X		= 0.45f;

// 表示
private const float TITLE_MSG_DISP_OFFSET_RATIO_X	= -0.35f;
private const float TITLE_MSG_DISP_RATIO_X			= 0.18f;

// ------------------------------
// variable

// 状態
private bool isDisp_;							// 表示
/// <summary>
/// Combined with each row's own isOperate flag, and affects only whether the button accepts input.
/// </summary>
private bool isOperate_;						// 入力

// ボタン
private BtnInfo[] btnInfoes_;
/// <summary>
/// Controls are later found by these names in Init. Entry i must correspond to BTN_ID i.
/// </summary>
private static UIWindowButtonBuildInfo[]	g_infoList = new UIWindowButtonBuildInfo[]{
	new UIWindowButtonBuildInfo("WinSBRMax", Vector3.zero, Vector2.zero, GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", string.Empty),
	new UIWindowButtonBuildInfo("WinSBRMin", Vector3.zero, Vector2.zero, GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", "WinSBRMax"),
};

// メッセージ
private static Color						g_msgColor = Color.black;

/// <summary>
/// Value messages start without text; SetupButtonDisp supplies it each frame.
/// </summary>
private static UIMessageBuildInfo[]			g_msgInfoList = new UIMessageBuildInfo[]{
	new UIMessageBuildInfo("MsgSBRMax", Vector3.zero, Vector2.zero, string.Empty),
	new UIMessageBuildInfo("MsgSBRMin", Vector3.zero, Vector2.zero, string.Empty),
};

/// <summary>
/// Title messages carry text IDs. SetupButtonDisp reads their dispString_ as the title to draw.
/// </summary>
private static UIMessageBuildInfo[]			g_titleMsgInfoList = new UIMessageBuildInfo[]{
	new UIMessageBuildInfo("MsgSBRMaxT", Vector3.zero, Vector2.zero, "MES_Bazaar_BidRange_Maximum", TextMng.TextSetID.Game),
	new UIMessageBuildInfo("MsgSBRMinT", Vector3.zero, Vector2.zero, "MES_Bazaar_BidRange_Minimum", TextMng.TextSetID.Game),
};

// 表示
[SerializeField] private gint	maximum_;		// 最大
/// <summary>
/// The sentinels int.MaxValue for the maximum and int.MinValue for the minimum make the field
/// display as empty.
/// </summary>
[SerializeField] private gint	minimum_;		// 最小
/// <summary>
/// Holds the last text shown, for comparison with the next frame's text. It is null after Init, so
/// the first update always writes the text.
/// </summary>
private string					msgMaximum_;	// 最大
private string					msgMinimum_;	// 最小

/// <summary>
/// -1 means no row is being edited. Any index other than 0 or 1 also shows no cursor.
/// </summary>
private gint					inputtingIndex_ = -1;
/// <summary>
/// While a row is being edited, this text replaces the row's number, followed by a blinking
/// underscore.
/// </summary>
private string					inputtingText_ = string.Empty;

// ------------------------------
// struct

private struct BtnInfo
{
	// 状態
	public bool						isDisp;				// 表示
	public bool						isOperate;			// 入力
	public bool						isPress;			// 決定

	// 管理
	public UIWindowButtonCtrl		btnCtrl;
	public UIMessageCtrl			msgCtrl;
	public UIMessageCtrl			titleMsgCtrl;
	// バッファ
	public Vector2					msgDrawSize;
	public Vector2					titleMsgDrawSize;

	/// <summary>
	/// Controls start null and Init fills in the ones it finds. A row missing any control is
	/// skipped by SetupButtonDisp.
	/// </summary>
	public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
	{
		isDisp				= _isDisp;
		isOperate			= _isOperate;
		isPress				= _isPress;

		btnCtrl				= null;
		msgCtrl				= null;
		titleMsgCtrl		= null;
		msgDrawSize			= Vector2.zero;
		titleMsgDrawSize	= Vector2.zero;
	}
}

// ------------------------------
// global

// 生成
public static ShopBidRange Create()
{
	// If AddComponent yields null, the object is destroyed and null is returned. Otherwise Init
	// has already run, so the controls exist when the caller gets the component.
	GameObject obj = new GameObject("ShopBidRange_");
	if (obj != null) {
		{
			ShopBidRange win = obj.AddComponent<ShopBidRange>();
			if (win != null) {
				win.Init();
				return win;
			}
		}

		GameObject.Destroy(obj);
	}

	return null;
}

// 破棄
public static void Destroy(ShopBidRange bidRange)
{
	if (bidRange != null) {
		// Term runs first so the UIMng registrations are removed. Afterwards btnInfoes_ is null,
		// and the public methods turn into no-ops.
		bidRange.Term();
		GameObject.Destroy(bidRange.gameObject);
	}
}

// 更新
public void ManualUpdate()
{
	// Must be called every frame by the owner. Layout, text changes and the cursor blink all
	// happen only here.
	SetupButtonDisp();
}

// ボタンの使用可否
public void SetUIEnable(bool isUIEnable)
{
	if (btnInfoes_ != null) {
		for (gint i = 0 ; i < (gint)BTN_ID.NUM; i++) {
			UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
			if (btnCtrl != null) {
				btnCtrl.SetEnable(isUIEnable);
			}

			UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
			if (msgCtrl != null) {
				msgCtrl.SetEnable(isUIEnable);
			}

			UIMessageCtrl titleMsgCtrl = btnInfoes_[i].titleMsgCtrl;
			if (titleMsgCtrl != null) {
				titleMsgCtrl.SetEnable(isUIEnable);
			}
		}
	}
}

// ボタンの表示
public void SetDisp(bool isDisp)
{
	// Defaults to a non-immediate change.
	SetDisp(isDisp, false);
}
public void SetDisp(bool isDisp, bool isImmediately)
{
	isDisp_ = isDisp;
	if (btnInfoes_ != null) {
		for (gint i = 0 ; i < (gint)BTN_ID.NUM; i++) {
			UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
			if (btnCtrl != null) {
				// Applies the change now. ManualUpdate reapplies the same combined flag each frame
				// without the immediate option.
				btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
			}

			UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
			if (msgCtrl != null) {
				msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
			}

			UIMessageCtrl titleMsgCtrl = btnInfoes_[i].titleMsgCtrl;
			if (titleMsgCtrl != null) {
				titleMsgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
			}
		}
	}
}

// ボタンの操作可能か
public void SetOperate(bool isOperate)
{
	// Only stored; it reaches the buttons on the next ManualUpdate.
	isOperate_ = isOperate;
}

// ボタン操作がされているか
public bool IsOperating()
{
	if (btnInfoes_ != null) {
		for (gint i = 0 ; i < (gint)BTN_ID.NUM; i++) {
			UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
			if (btnCtrl != null && btnCtrl.IsOperating()) {
				return true;
			}
		}
	}

	return false;
}

// ボタンリセット
public void ResetAllButton()
{
	if (btnInfoes_ != null) {
		for (gint i = 0 ; i < (gint)BTN_ID.NUM; i++) {
			UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
			if (btnCtrl != null) {
				btnCtrl.Reset();
			}
		}
	}
}

// ボタン表示
public void SetButtonDisp(BTN_ID id, bool isDisp)
{
	if (btnInfoes_ != null) {
		// Takes effect at the next SetDisp or ManualUpdate.
		btnInfoes_[(gint)id].isDisp = isDisp;
	}
}

// ボタン操作
public void SetButtonOperate(BTN_ID id, bool isOperate)
{
	if (btnInfoes_ != null) {
		btnInfoes_[(gint)id].isOperate = isOperate;
	}
}

// ボタン決定
public bool IsButtonDecide(BTN_ID id)
{
	if (btnInfoes_ != null) {
		UIWindowButtonCtrl btnCtrl = btnInfoes_[(gint)id].btnCtrl;
		if (btnCtrl != null && btnCtrl.IsDecide()) {
			return true;
		}
	}

	return false;
}

// 最大
public void SetMaximum(gint maximum)
{
	// Displayed from the next ManualUpdate; int.MaxValue shows as empty.
	maximum_ = maximum;
}

public gint GetMaximum()
{
	return maximum_;
}

// 最小
public void SetMinimum(gint minimum)
{
	minimum_ = minimum;
}

public gint GetMinimum()
{
	return minimum_;
}

// ------------------------------
// local

// 初期化
private void Init()
{
	// 状態
	isDisp_				= false;			// 表示
	isOperate_			= true;				// 入力

	// 表示
	maximum_			= 0;				// 最大
	minimum_			= 0;				// 最小
	msgMaximum_			= null;				// 最大
	msgMinimum_			= null;				// 最小

	// 情報作成
	UIMng.GetInstance().AddWindowButtonList(g_infoList);
	UIMng.GetInstance().AddMessageList(g_msgInfoList);
	UIMng.GetInstance().AddMessageList(g_titleMsgInfoList);

	// 管理作成
	btnInfoes_ = new BtnInfo[(gint)BTN_ID.NUM];	// ボタン

	// 制御取得
	for (gint i = 0; i < (gint)BTN_ID.NUM; i++) {
		// Each row is visible and operable on its own, but nothing shows until SetDisp(true),
		// because isDisp_ starts false.
		btnInfoes_[i] = new BtnInfo(true, true, false);

		// ボタン
		{
			UIWindowButtonCtrl ctrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
			if (ctrl != null) {
				btnInfoes_[i].btnCtrl = ctrl;
			}
		}

		// メッセージ
		{
			UIMessageCtrl ctrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
			if (ctrl != null) {
				btnInfoes_[i].msgCtrl = ctrl;

				ctrl.SetColor(g_msgColor);
				ctrl.SetAlign(Message.AlignH.Left, Message.AlignV.Center);
			}
		}

		// メッセージ
		{
			UIMessageCtrl ctrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_titleMsgInfoList[i].name_);
			if (ctrl != null) {
				btnInfoes_[i].titleMsgCtrl = ctrl;

				ctrl.SetColor(g_msgColor);
				ctrl.SetAlign(Message.AlignH.Left, Message.AlignV.Center);
			}
		}
	}
}

// 解放
private void Term()
{
	// 管理
	if (btnInfoes_ != null) {
		// Once cleared, ManualUpdate and every setter return without doing anything.
		btnInfoes_ = null;
	}

	// 情報解放
	UIMng.GetInstance().DeleteMessageList(g_titleMsgInfoList);
	UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
	UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
}

// ---------------------------------

// ボタン表示
private void SetupButtonDisp()
{
	if (btnInfoes_ == null) { return; }

	for (gint i = 0; i < (gint)BTN_ID.NUM; i++) {
		UIWindowButtonCtrl buttonCtrl	= btnInfoes_[i].btnCtrl;
		UIMessageCtrl msgCtrl			= btnInfoes_[i].msgCtrl;
		UIMessageCtrl titleMsgCtrl		= btnInfoes_[i].titleMsgCtrl;

		// A row missing any of its three controls is left completely untouched.
		if (buttonCtrl == null || msgCtrl == null || titleMsgCtrl == null) { continue; }

		{
			bool isDisp				= (isDisp_    == true) && btnInfoes_[i].isDisp;
			bool isOpe				= (isOperate_ == true) && btnInfoes_[i].isOperate;

			// Re-enabling every frame means SetUIEnable(false) lasts only until the next
			// ManualUpdate for complete rows.
			buttonCtrl.SetEnable(true);
			buttonCtrl.SetDisp(isDisp);
			buttonCtrl.SetInput(isOpe);

			Vector3 s_pos			= GetButtonSuitableDispPos((BTN_ID)i);
			Vector2 s_size			= GetButtonSuitableDispSize((BTN_ID)i);

			buttonCtrl.SetPos(s_pos);
			buttonCtrl.SetSize(s_size);
		}

		// メッセージ
		{
			bool isDisp				= (isDisp_ == true) && btnInfoes_[i].isDisp;

			Vector3 s_pos			= GetMessageSuitableDispPos((BTN_ID)i);
			Vector2 s_size			= GetMessageSuitableDispSize((BTN_ID)i);

	    	// The value is sized to s_size.y in screen units while the text keeps a fixed layout
	    	// height, so drawSize.y always equals MSG_RES_SIZE_Y.
	    	float resScale			= s_size.y / MSG_RES_SIZE_Y;
			Vector2 drawSize		= s_size / resScale;

			msgCtrl.SetEnable(true);
			msgCtrl.SetDisp(isDisp);
			msgCtrl.SetPos(s_pos);
			msgCtrl.SetScale(new Vector3(resScale, resScale, 1.0f));

			// メッセージ設定
			string value			= null;
			string msg				= null;

			switch ((BTN_ID)i){
			case BTN_ID.FORM_MAXIMUM:
				// The sentinel shows an empty field rather than a number.
				value				= (maximum_ >= int.MaxValue) ? string.Empty : maximum_.ToString();
				msg					= msgMaximum_;
				break;
			case BTN_ID.FORM_MINIMUM:
				value				= (minimum_ <= int.MinValue) ? string.Empty : minimum_.ToString();
				msg					= msgMinimum_;
				break;
			}

			// 入力中は点滅
			if (i == inputtingIndex_)
			{
				// Uses a 60-frame cycle: the underscore is visible for 30 frames and wrapped in a
				// transparent colour tag for the next 30.
				bool isDecoration	= (Time.frameCount % 60 < 30);
				value				= inputtingText_
									+ (!isDecoration ? "<color=Transparency>" : string.Empty)
									+ "_"
									+ (!isDecoration ? "</color>" : string.Empty);
			}

			// 変化するなら再設定
			if (value != msg || drawSize != btnInfoes_[i].msgDrawSize) {
				StringBuilder builder	= new StringBuilder();
				builder.Length			= 0;
				if (value != null) {
					builder.Append(value);
				}
				
				msgCtrl.StartMessage(builder.ToString());
				
				btnInfoes_[i].msgDrawSize	= drawSize;
			}

			// Records what was compared this frame, whether or not it was restarted.
			switch ((BTN_ID)i){
				case BTN_ID.FORM_MAXIMUM:
					msgMaximum_		= value;
					break;
				case BTN_ID.FORM_MINIMUM:
					msgMinimum_		= value;
					break;
			}
		}

		// タイトルメッセージ
		{
			bool isDisp				= (isDisp_ == true) && btnInfoes_[i].isDisp;

			Vector3 s_pos			= GetTitleMessageSuitableDispPos((BTN_ID)i);
			Vector2 s_size			= GetTitleMessageSuitableDispSize((BTN_ID)i);

	    	float resScale			= s_size.y / MSG_RES_SIZE_Y;
			Vector2 drawSize		= s_size / resScale;

			titleMsgCtrl.SetEnable(true);
			titleMsgCtrl.SetDisp(isDisp);
			titleMsgCtrl.SetPos(s_pos);
			titleMsgCtrl.SetScale(new Vector3(resScale, resScale, 1.0f));

			// メッセージ設定
			if (drawSize != btnInfoes_[i].titleMsgDrawSize) {
				string msg			= g_titleMsgInfoList[i].dispString_;

				StringBuilder builder	= new StringBuilder();
				solritor.Font	font		= titleMsgCtrl.GetMessage().GetFont();
				// Measures the title width in the font's units. If that exceeds drawSize.x,
				// GetSizeReducedString shortens the text to fit.
				float		msgLength	= !string.IsNullOrEmpty(msg) ? font.GetStringDrawLength(msg) : 0.0f;
				float		dispLength	= drawSize.x;

				builder.Length			= 0;
				if (msgLength > dispLength) {
					builder.Append(TimelineDataHelper.GetSizeReducedString(msg, msgLength, dispLength));
				}
				else {
					builder.Append(msg);
				}
				
				titleMsgCtrl.StartMessage(builder.ToString());
				
				btnInfoes_[i].titleMsgDrawSize	= drawSize;
			}
		}
	}
}

// 適した表示位置
private Vector3 GetButtonSuitableDispPos(BTN_ID id)
{
	Vector2		navi_dispSize	= HomeNaviBar.GetSuitableDispSize();
	Vector2		home_dispSize	= HomeTab.GetSuitableDispSize();
	Vector2		banner_dispSize	= ShopBanner.GetSuitableDispSize();
	Vector3		s_pos			= Vector3.zero;

	Vector2		s_resolution	= GameConst.GetResolution();
	float		s_scale			= GameConst.GetResolutionRatio();

	// The upper limit is the top half-height in ratio units minus the nav bar and banner heights;
	// the lower limit is the bottom edge plus the home tab height.
	float		s_upper			= s_resolution.y * 0.5f / s_scale - (navi_dispSize.y + banner_dispSize.y);
	float		s_lower			= s_resolution.y * 0.5f / s_scale * -1.0f + home_dispSize.y;

	s_pos.x						= s_resolution.x * BTN_DISP_OFFSET_RATIO_X / s_scale;
	// Rows sit at 1/3 and 2/3 of the span. With upper 500 and lower -400, the maximum row lands at
	// 200 and the minimum row at -100.
	s_pos.y						= s_upper + (s_lower - s_upper) * (1 + (gint)id) / 3.0f;
	s_pos.z						= BTN_POS_Z;

	return s_pos;
}

// 適した表示サイズ
private Vector2 GetButtonSuitableDispSize(BTN_ID id)
{
	Vector2 s_size;

	Vector2		s_resolution	= GameConst.GetResolution();
	float		s_scale			= GameConst.GetResolutionRatio();
	float		d_scale			= GameConst.GetDpiRatio();

	s_size.x					= s_resolution.x * BTN_DISP_RATIO_X / s_scale;
	s_size.y					= BTN_DISP_SIZE_Y / s_scale * d_scale;

	return s_size;
}

// 適した表示位置
private Vector3 GetMessageSuitableDispPos(BTN_ID id)
{
	// Reuses the button's row height, replacing only x and z.
	Vector3	s_pos				= GetButtonSuitableDispPos(id);

	Vector2	s_resolution		= GameConst.GetResolution();
	float	s_scale				= GameConst.GetResolutionRatio();

	// With width 1080 and ratio 1.0, x is -135.
	s_pos.x						= s_resolution.x * MSG_DISP_OFFSET_RATIO_X / s_scale;
	s_pos.z						= MSG_POS_Z;

	return s_pos;
}

// 適した表示サイズ
private Vector2 GetMessageSuitableDispSize(BTN_ID id)
{
	Vector2 s_size;

	Vector2		s_resolution	= GameConst.GetResolution();
	float		s_scale			= GameConst.GetResolutionRatio();
	float		d_scale			= GameConst.GetDpiRatio();

	s_size.x					= s_resolution.x * MSG_DISP_RATIO_X / s_scale;
	s_size.y					= BTN_DISP_SIZE_Y / s_scale * d_scale;

	return s_size;
}

// 適した表示位置
private Vector3 GetTitleMessageSuitableDispPos(BTN_ID id)
{
	Vector3	s_pos				= GetButtonSuitableDispPos(id);

	Vector2	s_resolution		= GameConst.GetResolution();
	float	s_scale				= GameConst.GetResolutionRatio();

	s_pos.x						= s_resolution.x * TITLE_MSG_DISP_OFFSET_RATIO_X / s_scale;
	s_pos.z						= MSG_POS_Z;

	return s_pos;
}

// 適した表示サイズ
private Vector2 GetTitleMessageSuitableDispSize(BTN_ID id)
{
	Vector2 s_size;

	Vector2		s_resolution	= GameConst.GetResolution();
	float		s_scale			= GameConst.GetResolutionRatio();
	float		d_scale			= GameConst.GetDpiRatio();

	s_size.x					= s_resolution.x * TITLE_MSG_DISP_RATIO_X / s_scale;
	s_size.y					= BTN_DISP_SIZE_Y / s_scale * d_scale;

	return s_size;
}

// ------------------------------
// accessor
public gint inputtingIndex { get { return inputtingIndex_; } set { inputtingIndex_ = value; } }
/// <summary>
/// Lets outside editing code set which row shows the blinking cursor and what text it displays.
/// </summary>
public string inputtingText { get { return inputtingText_; } set { inputtingText_ = value; } }

}
} // namespace Pelrania
