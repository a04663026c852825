/*
 * Builds and drives an on-screen menu of nine sprite buttons and ten text messages for the avatar
 * viewer. It registers them with UIMng by name, then reapplies their visibility, input, position
 * and scale on every Update. AvatarViewMenu.Init registers the controls, sets each per-button flag
 * to true and switches the whole menu off by clearing the inherited isDisp_ and isOperate_.
 * Callers then enable it through SetDisp and SetOperate, toggle single buttons with SetButtonDisp
 * and SetButtonOperate, and poll IsButtonDecide. Each control is found again through
 * SearchControlByName, so the name_ values in the build tables link registration, per-frame setup
 * and Term.
 */
using UnityEngine;


/// <summary>
/// Holds the on/off state for a menu part: isDisp_ gates whether its controls are shown and
/// isOperate_ whether they take input. A subclass reads both when it lays out its controls, so a
/// change here appears only at that subclass's next layout pass.
/// </summary>
public class AvatarViewPartsBase
{
    protected bool isDisp_;				// 表示中？
    protected bool isOperate_;			// 操作中？

    public AvatarViewPartsBase()
    {
        // Both flags start true, but AvatarViewMenu.Init overwrites them with false.
        isDisp_    = true;
        isOperate_ = true;
    }

    // 表示設定
    public void SetDisp(bool isDisp)
    {
        // Only stores the flag; AvatarViewMenu applies it on its next Update, ANDed with each
        // button's own flag.
        isDisp_ = isDisp;
    }

    // 操作設定
    public void SetOperate(bool isOperate)
    {
        isOperate_ = isOperate;
    }
}


namespace Pelrania {
/// <summary>
/// Update must run every frame after Init. It rewrites each button's visibility, input, position
/// and scale, and each message's visibility, position, scale and colour, from the current flags and
/// tables. Any direct change to those properties on the controls is therefore overwritten on the
/// next call.
/// </summary>
public class AvatarViewMenu : AvatarViewPartsBase			// 装備メニュー系 (4選択+再生)
{
    /// <summary>
    /// Values index g_infoList, g_propButtonPos and btnInfoes_ alike, so this order must match both
    /// tables; NUM is 9.
    /// </summary>
    public enum BTN_ID {				// ボタンID
        MOTION_PREV = 0,			// モーション前
        MOTION_NEXT,				// モーション次
        BODY_PREV,					// 体アイテム前
        BODY_NEXT,					// 体アイテム次
        LHAND_PREV,					// 左手アイテム前
        LHAND_NEXT,					// 左手アイテム次
        RHAND_PREV,					// 右手アイテム前
        RHAND_NEXT,					// 右手アイテム次
        CONTROL_PLAY,				// 再生コントロール
        NUM,

        /// <summary>
        /// These aliases come after NUM. PROP_TOP is 0 and PROP_BTM is 8, so the property range
        /// checked in SetupButtonDisp runs from MOTION_PREV through CONTROL_PLAY inclusive, and
        /// PROP_NUM equals 9.
        /// </summary>
        PROP_TOP   = MOTION_PREV,	// プロパティボタンの先頭
        PROP_BTM   = CONTROL_PLAY,	// プロパティボタンの末尾
        PROP_NUM   = NUM,			// プロパティボタンの数
    };
    /// <summary>
    /// Indexes the two message build tables and both message position tables; NUM is 5, the length
    /// of each of those four.
    /// </summary>
    public enum PROP_ID {				// プロパティID
        MOTION,						// モーション
        BODY,						// 体
        LHAND,						// 左手
        RHAND,						// 右手
        CONTROL,					// 再生コントロール(ボタンにあるのでみとくけど使わない)
        NUM,
    };


    // 内部定数
    const float POS_Y_BASE		= -280.0f;				// ボタン表示ベース位置Ｙ(８Ｐ)
    const float POS_Z   		= -10.0f;				// ボタン表示Ｚ位置(８Ｐ)
    /// <summary>
    /// Messages sit at z -11 and buttons at z -10, so the two are kept on separate depth planes.
    /// </summary>
    const float MSG_POS_Z		= -11.0f;				// メッセージ表示Ｚ位置(８Ｐ)
    const float BTN_RES_SIZE_X	= 40.0f;				// ボタン表示リソースサイズＸ(８Ｐ)
    const float BTN_RES_SIZE_Y	= 40.0f;				// ボタン表示リソースサイズＹ(８Ｐ)
    const float BTN_DISP_SIZE_X	= BTN_RES_SIZE_X*2;		// ボタン表示サイズＸ＝２倍(８Ｐ)
    const float BTN_DISP_SIZE_Y	= BTN_RES_SIZE_Y*2;		// ボタン表示サイズＹ＝２倍(８Ｐ)
    /// <summary>
    /// Buttons are drawn at twice their 40x40 resource size: 80/40 gives a scale of 2 on each axis,
    /// applied through SetScale.
    /// </summary>
    const float BTN_SCALE_X		= (BTN_DISP_SIZE_X/BTN_RES_SIZE_X);		// ボタン表示倍率Ｘ＝２
    const float BTN_SCALE_Y		= (BTN_DISP_SIZE_Y/BTN_RES_SIZE_Y);		// ボタン表示倍率Ｙ＝２
    const float TITLE_MSG_SCALE_X	= 0.5f;				// タイトルメッセージ表示倍率Ｘ
    const float TITLE_MSG_SCALE_Y	= 0.5f;				// タイトルメッセージ表示倍率Ｙ
    /// <summary>
    /// Value messages use 0.375, smaller than the 0.5 used for titles.
    /// </summary>
    const float VALUE_MSG_SCALE_X	= 0.375f;			// バリューメッセージ表示倍率Ｘ
    const float VALUE_MSG_SCALE_Y	= 0.375f;			// バリューメッセージ表示倍率Ｙ


    // データ構造
    private	BtnInfo[] btnInfoes_;		// ボタン情報ポインタ配列


    /// <summary>
    /// Per-button flags that SetupButtonDisp ANDs with the menu-wide flags. Because this is a
    /// struct, SetButtonDisp and SetButtonOperate must write through the array element, as they do;
    /// a copied local would leave the stored entry unchanged.
    /// </summary>
    struct BtnInfo	{					// ボタン情報
        public BtnInfo(bool _isDisp, bool _isOperate)
        {
            isDisp    = _isDisp;
            isOperate = _isOperate;
        }
        public bool	isDisp;				// 表示中？
        public bool	isOperate;			// 操作中？
    };

	/// <summary>
	/// Button positions in BTN_ID order, each PREV/NEXT pair sharing a row 80 units apart. For
	/// example, motion is at (-130,300) and (-50,300). Its title sits at (-210,310) and its value
	/// at (-210,290): 80 units left of MOTION_PREV, and 10 above and below that row.
	/// </summary>
	static Vector2[] g_propButtonPos = new Vector2[]
	{
		new Vector2(-130, 300),
		new Vector2( -50, 300),
		new Vector2( 130, 300),
		new Vector2( 210, 300),
		new Vector2( 130, 240),
		new Vector2( 210, 240),
		new Vector2(-130, 240),
		new Vector2( -50, 240),
		new Vector2(-120, 360)
	};

/// <summary>
/// Build data for the nine buttons in BTN_ID order. PREV entries use the _05 sprites, while NEXT
/// entries and the play button use _04. name_ is the key for every later lookup, so renaming an
/// entry changes which registered control is found.
/// </summary>
private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]
{
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnMP",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_05_off",
		"avatar_edit_button_05_on",
		"avatar_edit_button_05_on",
		"avatar_edit/button/avatar_edit_01.uss",
		""				//- string senarioPath,
	),
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnMN",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_04_off",
		"avatar_edit_button_04_on",
		"avatar_edit_button_04_on",
		"avatar_edit/button/avatar_edit_01.uss",
		"BtnMnMP"
	),
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnBP",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_05_off",
		"avatar_edit_button_05_on",
		"avatar_edit_button_05_on",
		"avatar_edit/button/avatar_edit_01.uss",
		"BtnMnMP"
	),
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnBN",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_04_off",
		"avatar_edit_button_04_on",
		"avatar_edit_button_04_on",
		"avatar_edit/button/avatar_edit_01.uss",
		"BtnMnMP"
	),
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnLP",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_05_off",
		"avatar_edit_button_05_on",
		"avatar_edit_button_05_on",
		"avatar_edit/button/avatar_edit_01.uss",
		"BtnMnMP"
	),
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnLN",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_04_off",
		"avatar_edit_button_04_on",
		"avatar_edit_button_04_on",
		"avatar_edit/button/avatar_edit_01.uss",
		"BtnMnMP"
	),
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnRP",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_05_off",
		"avatar_edit_button_05_on",
		"avatar_edit_button_05_on",
		"avatar_edit/button/avatar_edit_01.uss",
		"BtnMnMP"
	),
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnRN",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_04_off",
		"avatar_edit_button_04_on",
		"avatar_edit_button_04_on",
		"avatar_edit/button/avatar_edit_01.uss",
		"BtnMnMP"
	),
	// 装備ボタン
	new UISpriteButtonBuildInfo(
		"BtnMnCP",
		new Vector3(0, 0, 0),
		new Vector2(0, 0),
		"avatar_editer_button_01_on",
		"avatar_edit_button_04_off",
		"avatar_edit_button_04_on",
		"avatar_edit_button_04_on",
		"avatar_edit/button/avatar_edit_01.uss",
		"BtnMnMP"
	)
};

    // メッセージ
    static UIMessageBuildInfo[] g_titleMsgInfoList = new UIMessageBuildInfo[]
    {
        new UIMessageBuildInfo(
            "MsgMnMT",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            "モーション"							//- string message
        ),
        new UIMessageBuildInfo(
            "MsgMnBT",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            "体装備"								//- string message
        ),
        new UIMessageBuildInfo(
            "MsgMnLT",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            "左手装備"								//- string message
        ),
        new UIMessageBuildInfo(
            "MsgMnRT",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            "右手装備"								//- string message
        ),
        new UIMessageBuildInfo(
            "MsgMnCT",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            "再生"									//- string message
        ),
    };
    /// <summary>
    /// Value messages start with empty text. SetValueMessage fills the entry for a PROP_ID by
    /// calling StartMessage on the control found by its name. The setup pass sets no text; it only
    /// positions and shows these messages.
    /// </summary>
    static UIMessageBuildInfo[] g_valueMsgInfoList = new UIMessageBuildInfo[]
    {
        new UIMessageBuildInfo(
            "MsgMnMV",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            ""										//- string message
        ),
        new UIMessageBuildInfo(
            "MsgMnBV",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            ""										//- string message
        ),
        new UIMessageBuildInfo(
            "MsgMnLV",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            ""										//- string message
        ),
        new UIMessageBuildInfo(
            "MsgMnRV",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            ""										//- string message
        ),
        new UIMessageBuildInfo(
            "MsgMnCV",								//- string name,
            new Vector3(0,0,0),						//- Vector3 pos,
            new Vector2(1,1),						//- Vector2 size,
            ""										//- string message
        ),
    };

	/// <summary>
	/// Title anchors in PROP_ID order: motion, body, left hand, right hand, play.
	/// </summary>
	private static Vector2[] g_titleMsgPos = new Vector2[5]
	{
		new Vector2(-210, 310),			// モーション
		new Vector2(  50, 310),			// 体
		new Vector2(  50, 250),			// 左手
		new Vector2(-210, 250),			// 右手
		new Vector2(-210, 370)			// 再生
	};

	private static Vector2[] g_valueMsgPos = new Vector2[5]
	{
		new Vector2(-210, 290),			// モーション
		new Vector2(  50, 290),			// 体
		new Vector2(  50, 230),			// 左手
		new Vector2(-210, 230),			// 右手
		new Vector2(-210, 350)			// 再生
	};


// 動作処理元締め
public void Update()
{
	// ボタン表示
	SetupButtonDisp();

	// タイトルメッセージ表示
	SetupTitleMessageDisp();

	// バリューメッセージ表示
	SetupValueMessageDisp();
}


// 初期化
public void Init()
{
	// スプライトボタン配置要請
	UIMng.GetInstance().AddSpriteButtonList(g_infoList);

	// ボタン情報データ取得
	btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];

	// ボタン情報データ初期化
	for(int i = 0; i < (int)BTN_ID.NUM; i++) {
		// Every button starts enabled on its own account, so until a caller clears one, its
		// visibility and input depend only on isDisp_ and isOperate_.
		btnInfoes_[i] = new BtnInfo(true, true);
	}

	// メッセージ配置要請
	UIMng.GetInstance().AddMessageList(g_titleMsgInfoList);
	// Titles and values are registered separately; Term deletes values first, then titles, and
	// removes the buttons last.
	UIMng.GetInstance().AddMessageList(g_valueMsgInfoList);

	// This replaces the constructor's true values. The SetupButtonDisp call below immediately
	// hides the buttons and blocks their input, and the messages follow on the first Update.
	// Nothing shows until SetDisp(true), and nothing takes input until SetOperate(true).
	isDisp_			= false;
	isOperate_		= false;

	// ボタン表示
	SetupButtonDisp();
}


// 終了
public void Term()
{
	// メッセージ削除要請
	UIMng.GetInstance().DeleteMessageList(g_valueMsgInfoList);
	UIMng.GetInstance().DeleteMessageList(g_titleMsgInfoList);

	// ボタン情報データ解放
	if(btnInfoes_ != null) {
		// Once this is null, Update, SetButtonDisp and SetButtonOperate index a null array, so
		// they need Init to run again first.
		btnInfoes_ = null;
	}

	// スプライトボタン削除要請
	UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
}


// 全ボタンリセット
public void ResetAllButton()
{
	// Calls Reset on each of the nine buttons; a name with no registered control is skipped.
	for(int index = 0; index < (int)BTN_ID.NUM; ++index)
	{
		UISpriteButtonCtrl	uiSB  = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[index].name_);
		if(uiSB != null) {
			uiSB.Reset();
		}
	}
}


// ボタン表示
public void SetButtonDisp(BTN_ID id, bool isDisp)
{
	// Takes effect at the next Update, which rebuilds the control's visibility from this flag.
	btnInfoes_[(int)id].isDisp = isDisp;
}


// ボタン操作
public void SetButtonOperate(BTN_ID id, bool isOperate)
{
	btnInfoes_[(int)id].isOperate = isOperate;
}


// ボタン選択確認
public bool IsButtonDecide(BTN_ID id)
{
	// スプライトボタンとして取得
	UISpriteButtonCtrl	uiSB = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[(int)id].name_);

	// ボタン決定中？
	if(uiSB != null) {
		// Reads the live control's state; btnInfoes_ plays no part in the result.
		return uiSB.IsDecide();
	}

	// An unregistered button reads as not decided.
	return false;
}


// ボタン表示
private void SetupButtonDisp()
{
	for(int i = 0; i < (int)BTN_ID.NUM; i++) {
		// Unlike ResetAllButton and IsButtonDecide, this result is used without a null check, so
		// every name in g_infoList must be registered (by Init) before this runs.
		UISpriteButtonCtrl	uiSB  = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);

		//- 本当に有効なボタンか
		bool appflag = false;

		// appflag marks indices 0 through 8 as property buttons; an index outside that range stays
		// hidden and inert whatever the flags say.
		if(((int)BTN_ID.PROP_TOP <= (int)i) && ((int)i <= (int)BTN_ID.PROP_BTM)) {
			//- ６Ｐ：プロパティボタンの先頭からプロパティボタンの末尾まで
			appflag = true;
		}

		// 有効化
		uiSB.SetEnable(true);

		// 表示・非表示(自分自身＆親が表示しかつボタン表示が表示かつ有効な場合だけ表示)
		uiSB.SetDisp(isDisp_&&btnInfoes_[i].isDisp&&appflag);

		// 操作中・停止中(これでボタンが無効になる時は、ボタンが渡すメッセージは表示用で操作用が無効となる)
		uiSB.SetInput(isOperate_&&btnInfoes_[i].isOperate&&appflag);

		Vector3	pos;
		// Property buttons take x and y from g_propButtonPos with z -10; any other index keeps the
		// pos_ from its build info.
		if(((int)BTN_ID.PROP_TOP <= (int)i) && ((int)i <= (int)BTN_ID.PROP_BTM)) {
			//- (5P)プロパティボタンの先頭からプロパティボタンの末尾まで設定値
			pos.x = g_propButtonPos[(int)i].x;
			pos.y = g_propButtonPos[(int)i].y;
			pos.z = POS_Z;
		} else {
			//- (5P)初期化時に指定したx,y指定位置
			pos = g_infoList[i].pos_;
		}

		// サイズ
		Vector3 scale = new Vector3(BTN_SCALE_X, BTN_SCALE_Y, 1);

		// 位置 表示位置を変更する
		uiSB.SetPos(pos);

		// 表示スケール  表示サイズを変更する
		uiSB.SetScale(scale);
	}
}


// タイトルメッセージ表示
private void SetupTitleMessageDisp()
{
	for(int i = 0; i < (int)PROP_ID.NUM; i++) {
		// Each title must also be registered, since the lookup result is used unchecked. Titles
		// have no per-entry flag, so all five show or hide together with isDisp_, and isOperate_
		// has no effect on them.
		UIMessageCtrl	uiTitleMsg = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_titleMsgInfoList[i].name_);

		// メッセージは有効化
		uiTitleMsg.SetEnable(true);

		// 表示する(自分自身が表示設定かつ親が表示設定なら表示)
		uiTitleMsg.SetDisp(isDisp_);

		// 表示位置の設定
		Vector3 pos = new Vector3(
			//- (5P)プロパティタイトル設定値
			g_titleMsgPos[i].x,
			//- (5P)プロパティタイトル設定値
			g_titleMsgPos[i].y,
			MSG_POS_Z
		);

		// 表示スケール
		Vector3 scale = new Vector3(TITLE_MSG_SCALE_X, TITLE_MSG_SCALE_Y, 1);

		// 位置
		uiTitleMsg.SetPos(pos);

		// 表示スケール
		uiTitleMsg.SetScale(scale);

		// 表示色
		uiTitleMsg.SetColor(Color.white);
	}
}


// バリューメッセージ表示
private void SetupValueMessageDisp()
{
	for(int i = 0; i < (int)PROP_ID.NUM; i++) {
		// Values follow the same rules as titles; their anchors sit 20 units below the matching
		// title, e.g. body at (50,290) under (50,310).
		UIMessageCtrl	uiValueMsg = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_valueMsgInfoList[i].name_);

		// メッセージは有効化
		uiValueMsg.SetEnable(true);

		// 表示する(自分自身が表示設定かつ親が表示設定なら表示)
		uiValueMsg.SetDisp(isDisp_);

		// 表示位置の設定
		Vector3 pos = new Vector3(
			//- (5P)中央頭上あたりプロパティ値設定値
			g_valueMsgPos[i].x,
			//- (5P)中央頭上あたりプロパティ値設定値
			g_valueMsgPos[i].y,
			MSG_POS_Z
		);

		// 表示スケール
		Vector3 scale = new Vector3(VALUE_MSG_SCALE_X, VALUE_MSG_SCALE_Y, 1);

		// 位置
		uiValueMsg.SetPos(pos);

		// 表示スケール
		uiValueMsg.SetScale(scale);

		// 表示色
		uiValueMsg.SetColor(Color.white);
	}
}


// プロパティ値設定
public void SetValueMessage(PROP_ID propId, string message)
{
	// メッセージ取得
	UIMessageCtrl	uiValueMsg = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_valueMsgInfoList[(int)propId].name_);

	// メッセージ開始
	uiValueMsg.StartMessage(message);
}


}

}	// namespace Pelrania
