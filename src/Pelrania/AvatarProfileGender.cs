/*
 * Builds and runs a gender choice panel with two select buttons, each paired with a label message
 * and a radio button, plus one title message above them. The constructor registers four build-info
 * lists with the UI manager and finds the created controls by name. PreDestroy removes those lists
 * in reverse order. Update re-applies visibility, input, position, size and the pressed look to
 * every control, combining the panel-wide isDisp_ and isOperate_ flags with per-button flags set
 * through SetButtonDisp, SetButtonOperate and SetButtonPress. Layout is computed from the
 * resolution, the resolution ratio and the DPI ratio on each Update, so controls follow changes in
 * those values.
 */
using UnityEngine;

using solritor;

namespace Pelrania
{
	/// <summary>
	/// Uses the base class fields isDisp_ and isOperate_ as panel-wide switches that are ANDed with
	/// each entry's own flags.
	/// </summary>
	public class AvatarProfileGender : AvatarEditPartsBase
	{
		//-----
		// 定義.
		//-----
		public enum BTN_ID
		{
			/// <summary>
			/// Index i of this enum selects the same entry in btnInfoes_, g_infoList, g_msgInfoList
			/// and g_rbtnInfoList, so those lists must stay in the same order.
			/// </summary>
			GENDER_00,
			GENDER_01,

			/// <summary>
			/// NUM is the loop bound everywhere, and it is also the size of btnInfoes_.
			/// </summary>
			NUM,

			/// <summary>
			/// The aliases come after NUM so that NUM still counts only the two real buttons.
			/// </summary>
			TOP = GENDER_00,
			BTM = GENDER_01,
		}

		/// <summary>
		/// Indexes both manMsgInfoes_ and g_manMsgInfoList.
		/// </summary>
		public enum MAN_MSG_ID
		{
			TITLE,

			NUM,
		}
		
		//-----
		// クラス定義.
		//-----
		// ボタン情報.
		private struct BtnInfo
		{
			/// <summary>
			/// These are per-button requests. SetupButtonDisp combines them with the panel flags,
			/// so a change only shows on the next Update.
			/// </summary>
			public bool isDisp;			// 表示フラグ.
			public bool isOperate;		// 操作可能フラグ.
			public bool isPress;		// 押下フラグ.

			/// <summary>
			/// These stay null when the name lookup in Init finds nothing. SetupButtonDisp skips an
			/// entry unless all three controls are present.
			/// </summary>
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl msgCtrl;
			public UIWindowButtonCtrl rbtnCtrl;

			// コンストラクタ.
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				msgCtrl = null;
				rbtnCtrl = null;
			}
		}

		// メッセージ情報.
		private struct MsgInfo
		{
			public bool isDisp;						// 表示フラグ.
			public UIMessageCtrl msgCtrl;			// メッセージアクセスクラス.
			/// <summary>
			/// Keeps the full, unclipped text, so each re-clip starts from the whole string rather
			/// than from an already shortened one.
			/// </summary>
			public string msgText;					// メッセージ文字列.
			/// <summary>
			/// Stores the canvas size used for the last clip. Because it starts at zero, the first
			/// Update that shows the message re-clips whenever the computed canvas is non-zero.
			/// </summary>
			public Vector2 msgCanvasSize;			// メッセージキャンバスサイズ.

			// コンストラクタ.
			public MsgInfo(bool _isDisp)
			{
				isDisp = _isDisp;
				msgCtrl = null;
				msgText = null;
				msgCanvasSize = Vector2.zero;
			}
		}



		//-----
		// 定数定義.
		//-----
		private const float BTN_POS_Z = -16.02f;
		/// <summary>
		/// This depth differs from BTN_POS_Z, so the label and its button are drawn at separate
		/// depths.
		/// </summary>
		private const float MSG_POS_Z = -16.04f;

		private const float MAN_MSG_POS_Z = -16.04f;	// 手動メッセージ関連の奥行位置.

		private const float RBTN_POS_Z = -16.02f;

		private const float BTN_DISP_RATIO_X = 0.20f;	// ボタンの横比率.
		/// <summary>
		/// Also serves as the reference height for label scaling: a 64-unit button gives a label
		/// scale of 1.
		/// </summary>
		private const float BTN_DISP_SIZE_Y = 64.0f;	// ボタンの縦サイズ.

		private const float MSG_RES_SIZE_Y = 64.0f;	// メッセージのサイズ.

		/// <summary>
		/// This value is multiplied by the radio width. At -1 the radio's x is one radio width left
		/// of the select button's left edge.
		/// </summary>
		private const float RBTN_DISP_MARGIN_RATIO_X = -1.00f;		// ラジオボタンの左右マージン比率.
		private const float RBTN_DISP_SIZE_X = 32.0f;	// ラジオボタンの横サイズ.
		private const float RBTN_DISP_SIZE_Y = 32.0f;	// ラジオボタンの縦サイズ.

		/// <summary>
		/// The title takes 80% of the screen width, and its x starts at minus half of that width.
		/// </summary>
		private const float MAN_MSG_DISP_RATIO_X = 0.80f;		// 文言表示の横比率.

		private const float MAN_MSG_TITLE_DISP_SIZE_Y = 36.0f;
		private const float MAN_MSG_TITLE_DISP_MARGIN_Y = 8.0f;
		
		/// <summary>
		/// Reference height for the title's scale. The canvas height therefore always works out to
		/// this value.
		/// </summary>
		private const float MAN_MSG_RES_SIZE_Y = 32.0f;						// メッセージのサイズ.

		//-----
		// UI構築情報.
		//-----
		// ボタン.
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[] {
			new UIWindowButtonBuildInfo("BtnG00", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, 0, 1, 0, "common/button_01", string.Empty),
			new UIWindowButtonBuildInfo("BtnG01", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, 0, 1, 0, "common/button_01", "BtnG00"),
		};

		// メッセージ.
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
			new UIMessageBuildInfo("MsgG00", Vector3.zero, Vector2.zero, "MES_Gender_Male", TextMng.TextSetID.Game),
			new UIMessageBuildInfo("MsgG01", Vector3.zero, Vector2.zero, "MES_Gender_Female", TextMng.TextSetID.Game),
		};

		// 手動メッセージ.
		private static Color g_manMsgColor = Color.white;
		private static Color g_manMsgEdgeColor = Color.black;
		/// <summary>
		/// The text is empty here because Init fills it in from TextMng.
		/// </summary>
		private static UIMessageBuildInfo[] g_manMsgInfoList = new UIMessageBuildInfo[] {
			new UIMessageBuildInfo("MsgGMTit", Vector3.zero, Vector2.zero, string.Empty),
		};

		// ラジオボタン.
		private static UIWindowButtonBuildInfo[] g_rbtnInfoList = new UIWindowButtonBuildInfo[] {
			new UIWindowButtonBuildInfo("BtnGR00", Vector3.zero, Vector2.zero, GameConst.CommonRadioButtonUvs, false, 0, 1, 0, "common/button_01", string.Empty),
			new UIWindowButtonBuildInfo("BtnGR01", Vector3.zero, Vector2.zero, GameConst.CommonRadioButtonUvs, false, 0, 1, 0, "common/button_01", "BtnGR00"),
		};

		//-----
		// メンバ変数.
		//-----
		private BtnInfo[] btnInfoes_;
		/// <summary>
		/// Both arrays are null after Term, and every public method checks for that, so calls made
		/// after PreDestroy do nothing.
		/// </summary>
		private MsgInfo[] manMsgInfoes_;

		//-----
		// 公開関数.
		//-----
		// コンストラクタ.
		public AvatarProfileGender()
		{
			// 初期化.
			Init();
		}

		// 破棄前処理.
		public void PreDestroy()
		{
			// 終了.
			Term();
		}
		
		// 更新.
		public void Update()
		{
			// 表示設定.
			SetupButtonDisp();

			// 文言表示設定.
			SetupManualMessageDisp();
		}

		// UI有効設定.
		public void SetUIEnable(bool isUIEnable)
		{
			//-----
			// ボタン関連.
			//-----
			if (btnInfoes_ != null) {
				// SetupButtonDisp calls SetEnable(true) on every complete entry, so a false set
				// here only lasts until the next Update.
				for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
					// ボタン.
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null) {
						btnCtrl.SetEnable(isUIEnable);
					}

					// メッセージ.
					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if (msgCtrl != null) {
						msgCtrl.SetEnable(isUIEnable);
					}

					// ラジオボタン.
					UIWindowButtonCtrl rbtnCtrl = btnInfoes_[i].rbtnCtrl;
					if (rbtnCtrl != null) {
						rbtnCtrl.SetEnable(isUIEnable);
					}
				}
			}

			//-----
			// 手動メッセージ関連.
			//-----
			if (manMsgInfoes_ != null) {
				for (int i = 0; i < (int)MAN_MSG_ID.NUM; ++i) {
					// メッセージ.
					UIMessageCtrl msgCtrl = manMsgInfoes_[i].msgCtrl;
					if (msgCtrl != null) {
						msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		// 表示設定.
		public override void SetDisp(bool isDisp)
		{
			// 表示設定.
			SetDisp(isDisp, false);
		}
		/// <summary>
		/// Pushes visibility to every control at once, with the caller's isImmediately. Update
		/// later calls SetDisp on the controls again without that argument.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			//-----
			// ボタン関連.
			//-----
			if (btnInfoes_ != null) {
				for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
					// ボタン.
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null) {
						btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}

					// メッセージ.
					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if (msgCtrl != null) {
						msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}

					// ラジオボタン.
					UIWindowButtonCtrl rbtnCtrl = btnInfoes_[i].rbtnCtrl;
					if (rbtnCtrl != null) {
						rbtnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
				}
			}

			//-----
			// 手動メッセージ関連.
			//-----
			if (manMsgInfoes_ != null) {
				for (int i = 0; i < (int)MAN_MSG_ID.NUM; ++i) {
					// メッセージ.
					UIMessageCtrl msgCtrl = manMsgInfoes_[i].msgCtrl;
					if (msgCtrl != null) {
						msgCtrl.SetDisp(isDisp_ && manMsgInfoes_[i].isDisp, isImmediately);
					}
				}
			}
		}

		// 動作中か.人と問わず動作中というフラグが一個でも立っていればtrueを返します.
		public bool IsOperating()
		{
			//-----
			// ボタン関連.
			//-----
			if (btnInfoes_ != null) {
				// Only the select and radio buttons are checked; label messages are never checked.
				// The method returns on the first control that reports it is operating.
				for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
					// ボタン.
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null) {
						if (btnCtrl.IsOperating() == true) {
							return true;
						}
					}

					// ラジオボタン.
					UIWindowButtonCtrl rbtnCtrl = btnInfoes_[i].rbtnCtrl;
					if (rbtnCtrl != null) {
						if (rbtnCtrl.IsOperating() == true) {
							return true;
						}
					}
				}
			}

			return false;
		}
		// ボタンを全員初期状態にリセット.
		public void ResetAllButton()
		{
			//-----
			// ボタン関連.
			//-----
			if (btnInfoes_ != null) {
				for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
					// ボタン.
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null) {
						btnCtrl.Reset();
					}
						
					// ラジオボタン.
					UIWindowButtonCtrl rbtnCtrl = btnInfoes_[i].rbtnCtrl;
					if (rbtnCtrl != null) {
						rbtnCtrl.Reset();
					}
				}
			}
		}

		// ボタン表示設定.
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			//-----
			// ボタン関連.
			//-----
			if (btnInfoes_ != null) {
				// id must be GENDER_00 or GENDER_01 (TOP and BTM are aliases for them). NUM would
				// index past the array.
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		// ボタン操作可能設定.
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			//-----
			// ボタン関連.
			//-----
			if (btnInfoes_ != null) {
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		// ボタン押下設定.
		public void SetButtonPress(BTN_ID id, bool isPress)
		{
			//-----
			// ボタン関連.
			//-----
			if (btnInfoes_ != null) {
				// Forces the pressed look even when the button has no focus. It takes effect on
				// the next Update.
				btnInfoes_[(int)id].isPress = isPress;
			}
		}

		// ボタン決定.
		public bool IsButtonDecide(BTN_ID id)
		{
			//-----
			// ボタン関連.
			//-----
			if (btnInfoes_ != null) {
				// ボタン.
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				// Returns true if either the select button or its radio was decided. Update resets
				// any decided control, so read this before the next Update.
				if (btnCtrl != null) {
					if (btnCtrl.IsDecide() == true) {
						return true;
					}
				}

				// ラジオボタン.
				UIWindowButtonCtrl rbtnCtrl = btnInfoes_[(int)id].rbtnCtrl;
				if (rbtnCtrl != null) {
					if (rbtnCtrl.IsDecide() == true) {
						return true;
					}
				}
			}

			return false;
		}

		// 手動メッセージ表示設定.
		public void SetManualMessageDisp(MAN_MSG_ID id, bool isDisp)
		{
			//-----
			// 手動メッセージ関連.
			//-----
			if (manMsgInfoes_ != null) {
				manMsgInfoes_[(int)id].isDisp = isDisp;
			}
		}

		//-----
		// 非公開関数.
		//-----
		// 初期化.
		private void Init()
		{
			// 初期化.
			isDisp_ = false;
			// The panel starts hidden but operable. Nothing in this class changes isOperate_
			// afterwards.
			isOperate_ = true;

			// ボタン生成.
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			// The order is buttons, labels, title, radios. Term deletes them in exactly the
			// reverse order.
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			UIMng.GetInstance().AddMessageList(g_manMsgInfoList);
			UIMng.GetInstance().AddWindowButtonList(g_rbtnInfoList);

			// ボタン毎に作業
			// アクセスクラス取得.
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			// Entry i collects the i-th control from each of the three lists, so one gender's
			// button, label and radio share a single BtnInfo.
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				btnInfoes_[i] = new BtnInfo(true, true, false);

				//-----
				// ボタン関連.
				//-----
				// ボタン.
				UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				// A control that is not found leaves its slot null instead of failing.
				if (btnCtrl != null) {
					btnInfoes_[i].btnCtrl = btnCtrl;
				}

				// メッセージ.
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if (msgCtrl != null) {
					btnInfoes_[i].msgCtrl = msgCtrl;
				}

				// ラジオボタン.
				UIWindowButtonCtrl rbtnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_rbtnInfoList[i].name_);
				if (rbtnCtrl != null) {
					btnInfoes_[i].rbtnCtrl = rbtnCtrl;
				}
			}

			//-----
			// 手動メッセージ関連.
			//-----
			// 文言毎に作業
			// アクセスクラス取得.
			manMsgInfoes_ = new MsgInfo[(int)MAN_MSG_ID.NUM];
			for (int i = 0; i < (int)MAN_MSG_ID.NUM; ++i) {
				// The title starts visible; SetManualMessageDisp can turn it off.
				manMsgInfoes_[i] = new MsgInfo(true);

				// メッセージ.
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_manMsgInfoList[i].name_);
				if (msgCtrl != null) {
					manMsgInfoes_[i].msgCtrl = msgCtrl;

					// The colour, edge colour and edge are set once here, and Update never changes
					// them.
					msgCtrl.SetColor(g_manMsgColor);
					msgCtrl.SetEdgeColor(g_manMsgEdgeColor);
					msgCtrl.SetEdge(true);

					string msg = string.Empty;
					MAN_MSG_ID id = (MAN_MSG_ID)i;
					switch (id) {
					case MAN_MSG_ID.TITLE:
						// タイトル表示.
						msg = TextMng.GetTextObj("MES_Prop_Gender").GetDispText(0);
						// Left/bottom alignment makes the position from
						// GetManualMessageSuitableDispPos act as the text's lower-left anchor,
						// just above the buttons.
						msgCtrl.SetAlign(Message.AlignH.Left, Message.AlignV.Bottom);
						break;
					}
					// Saves the full text so that SetupManualMessageDisp can clip it again
					// whenever the canvas size changes.
					manMsgInfoes_[i].msgText = msg;

					msgCtrl.StartMessage(msg);
				}
			}
		}

		// 終了.
		private void Term()
		{
			// 手動メッセージ関連.
			if (manMsgInfoes_ != null) {
				// The arrays are cleared before the UI lists are deleted, so the null checks turn
				// later calls into no-ops.
				manMsgInfoes_ = null;
			}

			// ボタン関連.
			if (btnInfoes_ != null) {
				btnInfoes_ = null;
			}

			// ボタン破棄.
			UIMng.GetInstance().DeleteWindowButtonList(g_rbtnInfoList);
			UIMng.GetInstance().DeleteMessageList(g_manMsgInfoList);
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
		}

		// 表示設定.
		private void SetupButtonDisp()
		{
			if (btnInfoes_ == null) {
				return;
			}
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				// ボタン.
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				// メッセージ.
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				// ラジオボタン.
				UIWindowButtonCtrl rbtnCtrl = btnInfoes_[i].rbtnCtrl;
				// Partially built entries are skipped entirely, so a missing control leaves that
				// row as it is.
				if (btnCtrl == null || msgCtrl == null || rbtnCtrl == null) {
					continue;
				}

				// 内部フラグと操作対象のフラグとその他諸々で考える.

				// 表示フラグ.
				bool isDisp = isDisp_ && btnInfoes_[i].isDisp;
				// 操作フラグ.
				bool isOpe = isOperate_ && btnInfoes_[i].isOperate;
				// 押下フラグ.
				bool isPress = UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[i].isPress;

				// ボタン.
				btnCtrl.SetEnable(true);
				// Shown only when both isDisp_ and the entry's isDisp are true. The pressed state
				// counts when the button has focus or isPress is set.
				btnCtrl.SetDisp(isDisp);
				btnCtrl.SetInput(isOpe);
				Vector3 pos = GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 size = GetButtonSuitableDispSize((BTN_ID)i);
				btnCtrl.SetPos(pos);
				btnCtrl.SetSize(size);
				// When pressed, both the off and the disabled animations use the on animation, so
				// the button keeps looking selected even when input is off.
				btnCtrl.SetOffAnimNo(isPress ? g_infoList[i].animNoOn_ : g_infoList[i].animNoOff_);
				btnCtrl.SetDisableAnimNo(isPress ? g_infoList[i].animNoOn_ : g_infoList[i].animNoOff_);
				// [ボタン]押下中でも決定フラグが立っていたら初期化.
				if (btnCtrl.IsDecide()) {
					// [ボタン]選択状態にリセット.
					btnCtrl.Reset();
				}

				// メッセージ.
				float scale = size.y / BTN_DISP_SIZE_Y;
				// The label scale is the button height divided by 64. With a resolution ratio of 1
				// and a DPI ratio of 1, the height is 64 and the scale is 1; with a ratio of 2 it
				// is 32 and the scale is 0.5.
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDisp);
				msgCtrl.SetPos(new Vector3(pos.x, pos.y, MSG_POS_Z));
				msgCtrl.SetScale(new Vector3(scale, scale, 1.0f));
				// The label takes the button's x and y, and its own z depth.
				msgCtrl.SetColor(isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);

				// ラジオボタン.
				rbtnCtrl.SetEnable(true);
				rbtnCtrl.SetDisp(isDisp);
				rbtnCtrl.SetInput(isOpe);
				// The radio button is placed to the left of the select button's left edge (see
				// GetRadioButtonSuitableDispPos).
				rbtnCtrl.SetPos(GetRadioButtonSuitableDispPos((BTN_ID)i));
				rbtnCtrl.SetSize(GetRadioButtonSuitableDispSize((BTN_ID)i));
				// The radio uses the same pressed test as its select button, so the two always
				// switch their look together.
				rbtnCtrl.SetOffAnimNo(isPress ? g_rbtnInfoList[i].animNoOn_ : g_rbtnInfoList[i].animNoOff_);
				rbtnCtrl.SetDisableAnimNo(isPress ? g_rbtnInfoList[i].animNoOn_ : g_rbtnInfoList[i].animNoOff_);
				// [ラジオボタン]押下中でも決定フラグが立っていたら初期化.
				if (rbtnCtrl.IsDecide()) {
					// [ラジオボタン]選択状態にリセット.
					rbtnCtrl.Reset();
				}
			}
		}

		// 文言表示設定.
		private void SetupManualMessageDisp()
		{
			// Returns early once Term has run.
			if (manMsgInfoes_ == null) {
				return;
			}
			for (int i = 0; i < (int)MAN_MSG_ID.NUM; ++i) {
				// メッセージ.
				UIMessageCtrl msgCtrl = manMsgInfoes_[i].msgCtrl;
				if (msgCtrl == null) {
					continue;
				}

				// 内部フラグと操作対象のフラグとその他諸々で考える.

				// 表示フラグ.
				bool isDisp = isDisp_ && manMsgInfoes_[i].isDisp;

				// メッセージ.
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDisp);
				Vector3 pos = GetManualMessageSuitableDispPos((MAN_MSG_ID)i);
				Vector2 size = GetManualMessageSuitableDispSize((MAN_MSG_ID)i);
				// For example, with a ratio of 1, a DPI ratio of 1 and a width of 1280, the size
				// is 1024 by 36 and the scale is 1.125. The canvas is then about 910.2 by 32.
				float scale = size.y / MAN_MSG_RES_SIZE_Y;
				Vector2 canvasSize = size / scale;	// サイズをスケールで割って、meshに拡大率として適用しても、描画上は割った前のサイズになる.
				msgCtrl.SetPos(pos);
				msgCtrl.SetScale(new Vector3(scale, scale, 1.0f));

				if (isDisp == true) {
					// Re-clips only when the message is shown and its canvas has changed. While it
					// is hidden the stored size is not updated, so it re-clips when shown again.
					if (canvasSize != manMsgInfoes_[i].msgCanvasSize) {
						// メッセージキャンバスのサイズ変更.
						string text = manMsgInfoes_[i].msgText;
						// Measures the full text with the message's own font, then shortens it to
						// fit the canvas width.
						solritor.Font font = msgCtrl.GetMessage().GetFont();
						Vector2 wid = font.GetStringDrawSize(text);
						// サイズに合わせて切る.
						text = TimelineDataHelper.GetSizeReducedString(text, wid.x, canvasSize.x);
						// Restarts the message with the shortened text and records the canvas
						// size, so an unchanged layout does no further work.
						msgCtrl.StartMessage(text);
						manMsgInfoes_[i].msgCanvasSize = canvasSize;
					}
				}
			}
		}

		// メニューボタン用の位置を取得.
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			Vector3 pos;
			// GENDER_01 goes at +25% of the width and GENDER_00 at -15%. At 1280 by 720 with a
			// ratio of 1, the x values are 320 and -192, and y is 54 for both.
			pos.x = resolution.x * (id == BTN_ID.GENDER_01 ? 0.25f : -0.15f) / resolutionRatio;
			pos.y = resolution.y * 0.075f / resolutionRatio;
			pos.z = BTN_POS_Z;

			return pos;
		}

		// メニューボタン用のサイズを取得.
		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			Vector2 size;
			size.x = resolution.x * BTN_DISP_RATIO_X / resolutionRatio;
			// The width follows the screen width, but the height depends only on the resolution
			// ratio and DPI ratio, so the aspect changes between devices.
			size.y = BTN_DISP_SIZE_Y / resolutionRatio * dpiRatio;

			return size;
		}

		// ラジオボタン用の位置を取得.
		private Vector3 GetRadioButtonSuitableDispPos(BTN_ID id)
		{
			Vector3 btnPos = GetButtonSuitableDispPos(id);
			Vector2 btnSize = GetButtonSuitableDispSize(id);

			Vector2 rbtnSize = GetRadioButtonSuitableDispSize(id);

			Vector3 pos;
			// For example, GENDER_00 with a button width of 256 and a radio width of 32 gives x =
			// -192 - 128 - 32 = -352.
			pos.x = btnPos.x + (btnSize.x * -0.5f) + (rbtnSize.x * RBTN_DISP_MARGIN_RATIO_X);
			pos.y = btnPos.y;
			pos.z = RBTN_POS_Z;

			return pos;
		}

		// ラジオボタン用のサイズを取得.
		private Vector2 GetRadioButtonSuitableDispSize(BTN_ID id)
		{
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			Vector2 size;
			// This does not depend on the screen width, so the radio keeps its size while the
			// buttons stretch.
			size.x = RBTN_DISP_SIZE_X / resolutionRatio * dpiRatio;
			size.y = RBTN_DISP_SIZE_Y / resolutionRatio * dpiRatio;

			return size;
		}

		// 手動メッセージ関連用の位置を取得.
		private Vector3 GetManualMessageSuitableDispPos(MAN_MSG_ID id)
		{
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			Vector3 pos;

			switch (id) {
			case MAN_MSG_ID.TITLE:
			default:
				// The title is always placed relative to GENDER_00, because both buttons share the
				// same y and height.
				Vector3 btnPos = GetButtonSuitableDispPos(BTN_ID.GENDER_00);
				Vector2 btnSize = GetButtonSuitableDispSize(BTN_ID.GENDER_00);
				pos.x = resolution.x * MAN_MSG_DISP_RATIO_X * -0.5f / resolutionRatio;
				// Its bottom sits half a button height plus a margin above the button row. With a
				// ratio of 1, a DPI ratio of 1 and a button y of 54, that gives 54 + 32 + 8 = 94.
				pos.y = btnPos.y + (btnSize.y * 0.5f) + (MAN_MSG_TITLE_DISP_MARGIN_Y / resolutionRatio * dpiRatio);
				break;
			}

			pos.z = MAN_MSG_POS_Z;

			return pos;
		}

		// 手動メッセージ関連用のサイズを取得.
		private Vector2 GetManualMessageSuitableDispSize(MAN_MSG_ID id)
		{
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			Vector2 size;
			size.x = resolution.x * MAN_MSG_DISP_RATIO_X / resolutionRatio;

			switch (id) {
			case MAN_MSG_ID.TITLE:
			default:
				// This height is divided by MAN_MSG_RES_SIZE_Y in SetupManualMessageDisp to give
				// the title's scale.
				size.y = MAN_MSG_TITLE_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				break;
			}

			return size;
		}

	}

}
