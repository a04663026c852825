/*
 * Builds and lays out a job-selection panel: four select buttons, each with a text label and a
 * radio button, plus a title line above the top button and an explanation line below the bottom
 * one. Init registers the static build-info lists with the UIMng singleton, looks the created
 * controls up by name and keeps them in btnInfoes_ and manMsgInfoes_. Each Update recomputes every
 * position and size from the current resolution, resolution ratio and dpi ratio, then applies the
 * display, input and focus flags. The public setters only record flags, which the next Update
 * applies. Term forgets the controls and deletes the lists in reverse registration order.
 */
using UnityEngine;

namespace Pelrania
{
    public class AvatarProfileJob : AvatarEditPartsBase
    {
        private const float		BTN_POS_Z				= -16.02f;
        /// <summary>
        /// Labels and explanation text sit 0.02 away from the button depth, so they do not share
        /// the button plane.
        /// </summary>
        private const float		MSG_POS_Z				= BTN_POS_Z - 0.02f;
        private const float		MAN_MSG_POS_Z			= BTN_POS_Z - 0.02f;
        private const float		RBTN_POS_Z				= BTN_POS_Z;
        private const float		BTN_DISP_OFFSET_RATIO_X	= 0.05f;		// ボタンの中心点を左にどれだけずらすか(画面の幅との比率)
        private const float		BTN_DISP_RATIO_X		= 0.75f;		// ボタン大きさ(画面の幅との比率)
        private const float		BTN_DISP_SIZE_Y			= 64.0f;		// ボタン大きさ(縦)(100dpi時)
        private const float		BTN_DISP_MARGIN_TY		= 52.0f;		// 最上ボタンのマージン(100dpi時)
        private const float		BTN_DISP_MARGIN_BY		= 48.0f;		// 最下ボタンのマージン(100dpi時)
        private const float		MSG_RES_SIZE_Y			= 64.0f;		// 文字元サイズ(100dpi時)
        /// <summary>
        /// Used in GetRadioButtonSuitableDispPos: the radio button's center is placed one
        /// radio-button width (-1.0 × its width) left of the select button's left edge.
        /// </summary>
        private const float		RBTN_DISP_MARGIN_RATIO_X= -1.0f;		// ラジオボタンのマージン(横)(ボタン大きさとの比率)
        private const float		RBTN_DISP_SIZE_X		= 32.0f;		// ラジオボタン大きさ(横)(100dpi時)
        private const float		RBTN_DISP_SIZE_Y		= 32.0f;		// ラジオボタン大きさ(縦)(100dpi時)
        private const float		MAN_MSG_DISP_RATIO_X		= 0.80f;	// 説明表示大きさ(画面の幅との比率)
        private const float		MAN_MSG_TITLE_DISP_SIZE_Y	= 36.0f;	// 説明表示大きさ(縦)(100dpi時)
        private const float		MAN_MSG_TITLE_DISP_MARGIN_Y	= 8.0f;		// 説明表示のマージン(縦)(100dpi時) *ボタンはみ出しから
        private const float		MAN_MSG_MANUAL_DISP_SIZE_Y	= 24.0f;	// 説明表示大きさ(縦)(100dpi時)
        private const float		MAN_MSG_MANUAL_DISP_MARGIN_Y= 8.0f;		// 説明表示のマージン(縦)(100dpi時) *ボタンはみ出しから
        private const float		MAN_MSG_RES_SIZE_Y			= 32.0f;	// 説明文字元サイズ(100dpi時)

        /// <summary>
        /// Indexes btnInfoes_, g_infoList, g_msgInfoList and g_rbtnInfoList in parallel. NUM (4)
        /// sizes the arrays, and TOP/BTM alias the first and last job.
        /// </summary>
        public enum BTN_ID
        {
            JOB_00,			// 職業ボタン00
            JOB_01,			// 職業ボタン01
            JOB_02,			// 職業ボタン02
            JOB_03,			// 職業ボタン03
            NUM,			// 総数
            TOP	= JOB_00,	// 先頭ボタン
            BTM	= JOB_03,	// 最後尾ボタン
        }

        //---------------------------------------------------------------
        // 表示物
        //---------------------------------------------------------------

        AvatarProfileJob.BtnInfo[]		btnInfoes_;			// ボタン情報(BTN_ID)
        /// <summary>
        /// Stored in an array and changed in place through btnInfoes_[i].field. Copying an element
        /// into a local and editing that would not change the array.
        /// </summary>
        private struct BtnInfo
        {
            public bool					isDisp;				// 表示フラグ
            public bool					isOperate;			// 操作可能フラグ

            public bool					isPress;			// 見た目フォーカスフラグ

            public UIWindowButtonCtrl	btnCtrl;			// ボタンコントロール
            public UIMessageCtrl		msgCtrl;			// 文字コントロール
            public UIWindowButtonCtrl	rbtnCtrl;			// ラジオボタンコントロール

            /// <summary>
            /// Controls start null; Init fills only those that UIMng finds by name.
            /// </summary>
            public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress) {isDisp = _isDisp; isOperate = _isOperate; isPress = _isPress; btnCtrl = null; msgCtrl = null; rbtnCtrl = null;}
        }

        /// <summary>
        /// Positions and sizes are zero here because SetupButtonDisp sets both on every Update.
        /// animNoOn_/animNoOff_ of these entries choose the focused and unfocused look.
        /// </summary>
        private static UIWindowButtonBuildInfo[]	g_infoList = new UIWindowButtonBuildInfo[]
        {
            // ボタンコントロール
            new UIWindowButtonBuildInfo("BtnJ00",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), GameConst.CommonSelectButtonUvs, true, 0, 1, 0, "common/button_01", ""),
            new UIWindowButtonBuildInfo("BtnJ01",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), GameConst.CommonSelectButtonUvs, true, 0, 1, 0, "common/button_01", "BtnJ00"),
            new UIWindowButtonBuildInfo("BtnJ02",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), GameConst.CommonSelectButtonUvs, true, 0, 1, 0, "common/button_01", "BtnJ00"),
            new UIWindowButtonBuildInfo("BtnJ03",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), GameConst.CommonSelectButtonUvs, true, 0, 1, 0, "common/button_01", "BtnJ00"),
        };

        /// <summary>
        /// Entry order must match BTN_ID, since Init pairs g_msgInfoList[i] with button i. Each
        /// entry names a text key from the Game text set.
        /// </summary>
        private static UIMessageBuildInfo[]		g_msgInfoList = new UIMessageBuildInfo[]
        {
            // 文字コントロール
            new UIMessageBuildInfo("MsgJ00",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), "MES_Job_Warrior"		, TextMng.TextSetID.Game),
            new UIMessageBuildInfo("MsgJ01",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), "MES_Job_Mage"		, TextMng.TextSetID.Game),
            new UIMessageBuildInfo("MsgJ02",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), "MES_Job_Priest"	, TextMng.TextSetID.Game),
            new UIMessageBuildInfo("MsgJ03",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), "MES_Job_Thief"		, TextMng.TextSetID.Game),
        };



        //---------------------------------------------------------------
        // 説明関連
        //---------------------------------------------------------------

        public enum MAN_MSG_ID
        {
            TITLE,		// 説明文字表示_タイトル
            MANUAL,		// 説明文字表示_マニュアル
            NUM,		// 総数
        }

                AvatarProfileJob.MsgInfo[]	manMsgInfoes_;	// メッセージ情報(MAN_MSG_ID)
        private struct MsgInfo
        {
            public bool					isDisp;				// 表示フラグ
            public UIMessageCtrl		msgCtrl;			// 文字コントロール
            public string				msgText;			// 表示文字列
            /// <summary>
            /// Caches the unscaled area the text was last fitted to. Its zero start forces a fit on
            /// the first visible Update, and any later size change forces a refit.
            /// </summary>
            public Vector2				msgCanvasSize;		// 表示文字列出力領域

            public MsgInfo(bool _isDisp) {isDisp = _isDisp; msgCtrl = null; msgText = null; msgCanvasSize = Vector2.zero;}
        }

        private static Color					g_manMsgColor			= new Color(1.0f, 1.0f, 1.0f);
        private static Color					g_manMsgEdgeColor		= new Color(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Text is empty here; Init loads the real strings from TextMng and starts them on the
        /// controls.
        /// </summary>
        private static UIMessageBuildInfo[]		g_manMsgInfoList = new UIMessageBuildInfo[]
        {
            // 文字コントロール
            new UIMessageBuildInfo("MsgJMTit", new Vector3(0.0f, 0.0f, 0.0f), new Vector2(0.0f, 0.0f), ""),
            new UIMessageBuildInfo("MsgJMMan", new Vector3(0.0f, 0.0f, 0.0f), new Vector2(0.0f, 0.0f), ""),
        };

        //---------------------------------------------------------------
        // ラジオボタン関連
        //---------------------------------------------------------------

        private static UIWindowButtonBuildInfo[]	g_rbtnInfoList = new UIWindowButtonBuildInfo[]
        {
            // ラジオボタンコントロール
            new UIWindowButtonBuildInfo("BtnJR00",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), GameConst.CommonRadioButtonUvs, false, 0, 1, 0, "common/button_01", ""),
            new UIWindowButtonBuildInfo("BtnJR01",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), GameConst.CommonRadioButtonUvs, false, 0, 1, 0, "common/button_01", "BtnJR00"),
            new UIWindowButtonBuildInfo("BtnJR02",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), GameConst.CommonRadioButtonUvs, false, 0, 1, 0, "common/button_01", "BtnJR00"),
            new UIWindowButtonBuildInfo("BtnJR03",  new Vector3(0.0f,  0.0f, 0.0f), new Vector2(0.0f, 0.0f), GameConst.CommonRadioButtonUvs, false, 0, 1, 0, "common/button_01", "BtnJR00"),
        };

        #region パブリック関数

        //-----------------------------------------------------
        // コンストラクタ
        //-----------------------------------------------------

        public AvatarProfileJob() {Init();}

        //-----------------------------------------------------
        //パブリック更新処理
        //-----------------------------------------------------

        public void PreDestroy() {Term();}
        /// <summary>
        /// Both passes rebuild the layout from scratch each call, so a resolution or dpi change is
        /// picked up on the next Update.
        /// </summary>
        public void Update  () {SetupButtonDisp(); SetupManualMessageDisp();}

        //-----------------------------------------------------
        // 操作系関数
        //-----------------------------------------------------
        
        // UI操作可能フラグセット
        public void SetUIEnable(bool isUIEnable)
        {
            // SetupButtonDisp and SetupManualMessageDisp call SetEnable(true) on every entry whose
            // controls were found, so a false set here holds only until the next Update.
            if(this.btnInfoes_ != null)
            {
                for(int i = 0; i < (int)BTN_ID.NUM; ++ i)
                {
                    UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
                    if(btnCtrl != null) {btnCtrl.SetEnable(isUIEnable);}
                    UIMessageCtrl msgCtrl = this.btnInfoes_[i].msgCtrl;
                    if(msgCtrl != null) {msgCtrl.SetEnable(isUIEnable);}
					UIWindowButtonCtrl rbtnCtrl = this.btnInfoes_[i].rbtnCtrl;
					if (rbtnCtrl != null) { rbtnCtrl.SetEnable(isUIEnable); }
				}
            }

            if(this.manMsgInfoes_ != null)
            {
                for(int i = 0; i < (int)MAN_MSG_ID.NUM; ++ i)
                {
                    UIMessageCtrl msgCtrl = this.manMsgInfoes_[i].msgCtrl;
                    if(msgCtrl != null) {msgCtrl.SetEnable(isUIEnable);}
                }
            }
        }

        // 操作系表示設定
        public override void SetDisp(bool isDisp)
        {SetDisp(isDisp, false);}

        /// <summary>
        /// Stores the panel-wide flag and pushes it at once, ANDed with each entry's own isDisp.
        /// Update later reapplies the same combined flag without the isImmediately argument.
        /// </summary>
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            this.isDisp_ = isDisp;

            if(this.btnInfoes_ != null)
            {
                for(int i = 0; i < (int)BTN_ID.NUM; ++ i)
                {
                    UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
                    if(btnCtrl != null)
                    {
                        btnCtrl.SetDisp(this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately);
                    }
                    UIMessageCtrl msgCtrl = this.btnInfoes_[i].msgCtrl;
                    if(msgCtrl != null)
                    {
                        msgCtrl.SetDisp(this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately);
                    }
					UIWindowButtonCtrl rbtnCtrl = this.btnInfoes_[i].rbtnCtrl;
					if (rbtnCtrl != null)
					{
						rbtnCtrl.SetDisp(this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately);
					}
				}
            }

            if(this.manMsgInfoes_ != null)
            {
                for(int i = 0; i < (int)MAN_MSG_ID.NUM; ++ i)
                {
                    UIMessageCtrl msgCtrl = this.manMsgInfoes_[i].msgCtrl;
                    if(msgCtrl != null)
                    {
                        msgCtrl.SetDisp(this.isDisp_ && this.manMsgInfoes_[i].isDisp, isImmediately);
                    }
                }
            }
        }

        // 操作中かチェック
        public bool IsOperating()
        {
             // Only the select and radio buttons are polled; the first one that reports operating
             // ends the loop with true.
             if(this.btnInfoes_ != null)
            {
                for(int i = 0; i < (int)BTN_ID.NUM; ++ i)
                {
                    UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
                    if(btnCtrl != null)
                    {
                        if(btnCtrl.IsOperating()) {return true;}
                    }
                    UIWindowButtonCtrl rbtnCtrl = this.btnInfoes_[i].rbtnCtrl;
                    if(rbtnCtrl != null)
                    {
                        if(rbtnCtrl.IsOperating()) {return true;}
                    }
                }
            }

            return false;
        }

        // ボタンのリセット
        public void ResetAllButton()
        {
            if(this.btnInfoes_ != null)
            {
                for(int i = 0; i < (int)BTN_ID.NUM; ++ i)
                {
                    UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
                    if(btnCtrl != null) {btnCtrl.Reset();}
					UIWindowButtonCtrl rbtnCtrl = this.btnInfoes_[i].rbtnCtrl;
					if (rbtnCtrl != null) { rbtnCtrl.Reset(); }
				}
            }
        }

        // ボタン表示判定設定
        public void SetButtonDisp(BTN_ID id, bool isDisp)
        {
            // Records the flag only; the next Update applies it. Passing BTN_ID.NUM indexes past
            // the four-entry array and throws.
            if(this.btnInfoes_ != null)
            {
                this.btnInfoes_[(int)id].isDisp = isDisp;
            }
        }

        // ボタン操作判定設定
        public void SetButtonOperate(BTN_ID id, bool isOperate)
        {
            if(this.btnInfoes_ != null)
            {
                // Combined with the panel-wide isOperate_ in SetupButtonDisp to drive SetInput on
                // both the button and its radio button.
                this.btnInfoes_[(int)id].isOperate = isOperate;
            }
        }

        // ボタン見た目フォーカス設定
        public void SetButtonPress(BTN_ID id, bool isPress)
        {
            if(this.btnInfoes_ != null)
            {
                // Forces the focused look (on animation, highlight text color) even when UIMng has
                // not focused this button.
                this.btnInfoes_[(int)id].isPress = isPress;
            }
        }

        // ボタン決定判定チェック
        public bool IsButtonDecide(BTN_ID id)
        {
            // Either the select button or its radio button counts as a decision. SetupButtonDisp
            // resets a decided button during Update, so a decision is visible here only until this
            // object's next Update.
            if(this.btnInfoes_ != null)
            {
                UIWindowButtonCtrl btnCtrl = this.btnInfoes_[(int)id].btnCtrl;
                if(btnCtrl != null)
                {
                    if(btnCtrl.IsDecide()) {return true;}
                }
                UIWindowButtonCtrl rbtnCtrl = this.btnInfoes_[(int)id].rbtnCtrl;
                if(rbtnCtrl != null)
                {
                    if(rbtnCtrl.IsDecide()) {return true;}
                }
            }

            return false;
        }



        // 説明表示判定設定
        public void SetManualMessageDisp(MAN_MSG_ID id, bool isDisp)
        {
            if(this.manMsgInfoes_ != null)
            {
                // Hiding a message here also stops its text refit in SetupManualMessageDisp until
                // it is shown again.
                this.manMsgInfoes_[(int)id].isDisp = isDisp;
            }
        }

        #endregion // パブリック関数

        #region プライベート関数

        //-----------------------------------------------------
        // 初期化
        //-----------------------------------------------------

        private void Init()
        {
            // Nothing shows until a caller sets SetDisp(true); input is allowed by default.
            this.isDisp_	= false;
            this.isOperate_	= true;

            UIMng uiMng = UIMng.GetInstance();

            // Registration creates the controls that the name lookups below depend on, so it must
            // come first. Term deletes these lists in reverse order.
            uiMng.AddWindowButtonList(g_infoList);
            uiMng.AddMessageList(g_msgInfoList);
            uiMng.AddMessageList(g_manMsgInfoList);
            uiMng.AddWindowButtonList(g_rbtnInfoList);

            this.btnInfoes_  = new BtnInfo[(int)BTN_ID.NUM];

            for(int i = 0; i < (int)BTN_ID.NUM; ++ i)
            {
                this.btnInfoes_[i] = new BtnInfo(true, true, false);
                // A missing control leaves the field null, and SetupButtonDisp then skips the
                // whole entry. A control of another type under this name would make the cast
                // throw.
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)uiMng.SearchControlByName(g_infoList[i].name_);
                if(btnCtrl != null)
                {
                    this.btnInfoes_[i].btnCtrl = btnCtrl;
                }
                UIMessageCtrl msgCtrl = (UIMessageCtrl)uiMng.SearchControlByName(g_msgInfoList[i].name_);
                if(msgCtrl != null)
                {
                    this.btnInfoes_[i].msgCtrl = msgCtrl;
                }
				UIWindowButtonCtrl rbtnCtrl = (UIWindowButtonCtrl)uiMng.SearchControlByName(g_rbtnInfoList[i].name_);
				if(rbtnCtrl != null)
				{
					this.btnInfoes_[i].rbtnCtrl = rbtnCtrl;
				}

            }

            this.manMsgInfoes_  = new MsgInfo[(int)MAN_MSG_ID.NUM];
            for(int i = 0; i < (int)MAN_MSG_ID.NUM; ++ i)
            {
                // Both explanation lines start visible, subject to the panel-wide isDisp_.
                this.manMsgInfoes_[i] = new MsgInfo(true);
                UIMessageCtrl msgCtrl = (UIMessageCtrl)uiMng.SearchControlByName(g_manMsgInfoList[i].name_);
                if(msgCtrl != null)
                {
                    this.manMsgInfoes_[i].msgCtrl = msgCtrl;
                    // White text with a black edge.
                    msgCtrl.SetColor    (g_manMsgColor);
                    msgCtrl.SetEdgeColor(g_manMsgEdgeColor);
                    msgCtrl.SetEdge     (true);
                    string msg = "";
                    switch((MAN_MSG_ID)i)
                    {
                    // Title is left/bottom aligned and the manual is right/top aligned. This
                    // matches GetManualMessageSuitableDispPos, which anchors the title at the left
                    // edge just above the top button and the manual at the right edge just below
                    // the bottom button.
                    case MAN_MSG_ID.TITLE:  msg = TextMng.GetTextObj("MES_Prop_Job")           .GetDispText(0); msgCtrl.SetAlign(Message.AlignH.Left,  Message.AlignV.Bottom); break;
                    case MAN_MSG_ID.MANUAL: msg = TextMng.GetTextObj("MES_AvatarEdit_Job_Manual").GetDispText(0); msgCtrl.SetAlign(Message.AlignH.Right, Message.AlignV.Top   ); break;
                    }
                    // The full text is kept so that each refit starts from the original string,
                    // not from an already shortened one.
                    this.manMsgInfoes_[i].msgText = msg;
                    msgCtrl.StartMessage(msg);
                }
            }
        }

        private void Term()
        {
            if(this.manMsgInfoes_ != null)
            {
                // Dropping the arrays makes every public method and both Update passes skip their
                // work after PreDestroy.
                this.manMsgInfoes_ = null;
            }

            if(this.btnInfoes_ != null)
            {
                this.btnInfoes_ = null;
            }

            UIMng uiMng = UIMng.GetInstance();

            // Deletes in the reverse of Init's registration order.
            uiMng.DeleteWindowButtonList(g_rbtnInfoList);
            uiMng.DeleteMessageList     (g_manMsgInfoList);
            uiMng.DeleteMessageList     (g_msgInfoList);
            uiMng.DeleteWindowButtonList(g_infoList);
        }

        // ボタンの表示を整える
        private void SetupButtonDisp()
        {
            if(this.btnInfoes_ == null) {return;}

            for(int i = 0; i < (int)BTN_ID.NUM; ++ i)
            {
                UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
                UIMessageCtrl      msgCtrl = this.btnInfoes_[i].msgCtrl;
                UIWindowButtonCtrl rbtnCtrl = this.btnInfoes_[i].rbtnCtrl;
                // An entry is laid out only when all three of its controls were found.
                if(btnCtrl == null || msgCtrl == null || rbtnCtrl == null) {continue;}

                bool isDisp   = this.isDisp_    && this.btnInfoes_[i].isDisp;
                bool isInput  = this.isOperate_ && this.btnInfoes_[i].isOperate;
                // Focus counts only the select button, not its radio button; the radio button
                // takes its look from the select button's focus.
                bool isAppFcs = (UIMng.GetInstance().GetFocusControl() == btnCtrl) || this.btnInfoes_[i].isPress;

                btnCtrl.SetEnable       (true);
                btnCtrl.SetDisp         (isDisp);
                btnCtrl.SetInput        (isInput);
                Vector3 btnPos  = GetButtonSuitableDispPos ((BTN_ID)i);
                Vector2 btnSize = GetButtonSuitableDispSize((BTN_ID)i);
                btnCtrl.SetPos          (btnPos);
                btnCtrl.SetSize         (btnSize);
                // The on animation is used for both the off and disable states while focused, so
                // the highlight stays even when input is off.
                btnCtrl.SetOffAnimNo    (isAppFcs ? g_infoList[i].animNoOn_ : g_infoList[i].animNoOff_);
                btnCtrl.SetDisableAnimNo(isAppFcs ? g_infoList[i].animNoOn_ : g_infoList[i].animNoOff_);
                // Clears the decided state every frame, so callers must read IsButtonDecide before
                // this Update.
                if(btnCtrl.IsDecide()) {btnCtrl.Reset();}
                // Label scale follows button height. With resolutionRatio 1 and dpiRatio 1.5 the
                // button is 96 high, giving scale 96 / 64 = 1.5.
                float txtScale = btnSize.y / BTN_DISP_SIZE_Y;
                msgCtrl.SetEnable    (true);
                msgCtrl.SetDisp      (isDisp);
                // Label is centered on its button.
                msgCtrl.SetPos       (new Vector3(btnPos.x, btnPos.y, MSG_POS_Z));
                msgCtrl.SetScale     (new Vector3(txtScale, txtScale, 1.0f));
                msgCtrl.SetColor     (isAppFcs ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
                rbtnCtrl.SetEnable        (true);
                rbtnCtrl.SetDisp          (isDisp);
                rbtnCtrl.SetInput         (isInput);
                // The radio button takes its button's display, input and focus state, so the pair
                // always appears and reacts together.
                rbtnCtrl.SetPos           (GetRadioButtonSuitableDispPos ((BTN_ID)i));
                rbtnCtrl.SetSize          (GetRadioButtonSuitableDispSize((BTN_ID)i));
                rbtnCtrl.SetOffAnimNo     (isAppFcs ? g_rbtnInfoList[i].animNoOn_ : g_rbtnInfoList[i].animNoOff_);
                rbtnCtrl.SetDisableAnimNo (isAppFcs ? g_rbtnInfoList[i].animNoOn_ : g_rbtnInfoList[i].animNoOff_);
                if(rbtnCtrl.IsDecide()) {rbtnCtrl.Reset();}
            }
        }


        // 説明の表示を整える
        private void SetupManualMessageDisp()
        {
            if(this.manMsgInfoes_ == null) {return;}

            for(int i = 0; i < (int)MAN_MSG_ID.NUM; ++ i)
            {
                UIMessageCtrl msgCtrl = this.manMsgInfoes_[i].msgCtrl;
                if(msgCtrl == null) {continue;}

                // Explanation lines have no input flag; only display is driven.
                bool isDisp   = this.isDisp_ && this.manMsgInfoes_[i].isDisp;

                msgCtrl.SetEnable    (true);
                msgCtrl.SetDisp      (isDisp);
                Vector3 mesPos  = GetManualMessageSuitableDispPos ((MAN_MSG_ID)i);
                Vector2 mesSize = GetManualMessageSuitableDispSize((MAN_MSG_ID)i);
                // Scale maps the 32-unit text height to the computed height. Title at ratio 1 and
                // dpi 1: 36 / 32 = 1.125, so mesCssSize = (width / 1.125, 32); the canvas height
                // is always 32 and the width is in unscaled text units.
                float   txtScale   = mesSize.y / MAN_MSG_RES_SIZE_Y; // テキスト高さ32pixel固定になっているらしい
                Vector2 mesCssSize = mesSize / txtScale;
                msgCtrl.SetPos       (mesPos);
                msgCtrl.SetScale     (new Vector3(txtScale, txtScale, 1.0f));
                // Refits only while shown and when the unscaled area changed, so a hidden message
                // keeps its last text until shown again.
                if(isDisp && mesCssSize != this.manMsgInfoes_[i].msgCanvasSize)
                {
                    string   msgStr   = this.manMsgInfoes_[i].msgText;
                    solritor.Font dispFont = msgCtrl.GetMessage().GetFont();
                    Vector2 fontStrDrawSize = dispFont.GetStringDrawSize(msgStr);
                    // Passes the full text's drawn width and the available unscaled width; the
                    // result replaces the shown text but not msgText.
                    msgStr = TimelineDataHelper.GetSizeReducedString(msgStr, fontStrDrawSize.x, mesCssSize.x);
                    msgCtrl.StartMessage (msgStr);
                    this.manMsgInfoes_[i].msgCanvasSize = mesCssSize;
                }
            }
        }

        // ボタン表示位置取得
        private Vector3 GetButtonSuitableDispPos(BTN_ID id)
        {
            Vector2 resolution   = GameConst.GetResolution();
            float resolutionRatio= GameConst.GetResolutionRatio();
            float dpiRatio       = GameConst.GetDpiRatio();

            Vector2 btnDispSize  = GetButtonSuitableDispSize(id);

            // Screen y=0 is the vertical center and the bottom edge is -resolution.y/2/ratio. The
            // top button's center sits its margin plus half its height below the center, and the
            // bottom button's center sits its margin plus half its height above the bottom edge.
            // Example: resolution 1080×1920, both ratios 1, button height 64: baseTopY = -(52 +
            // 32) = -84, baseBtmY = -960 + (48 + 32) = -880.
            float   baseTopY     = 0.0f                                                  - (BTN_DISP_MARGIN_TY / resolutionRatio * dpiRatio + btnDispSize.y * 0.5f);
            float   baseBtmY     = (resolution.y * -0.5f) / resolutionRatio + (BTN_DISP_MARGIN_BY / resolutionRatio * dpiRatio + btnDispSize.y * 0.5f);
            Vector3 btnDispPos   = new Vector3();
            // Center x is +5% of the width; at 1080 wide that is 54.
            btnDispPos.x = ((resolution.x * BTN_DISP_OFFSET_RATIO_X) / resolutionRatio);
            btnDispPos.y = baseTopY;
            // Dividing by 3 (the BTM index) spreads the four ids evenly from top (0) to bottom
            // (1). In the example, id 1 lands at -84 + (-796 / 3) ≈ -349.3.
            btnDispPos.y = baseTopY + ((baseBtmY - baseTopY) * (((int)id) / 3.0f));
            btnDispPos.z = BTN_POS_Z;
            return btnDispPos;
        }

        // 適切なボタン表示サイズ取得
        private Vector2 GetButtonSuitableDispSize(BTN_ID id)
        {
            Vector2 resolution    = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio        = GameConst.GetDpiRatio();

            Vector2 btnDispSize = new Vector2();
            // Width is 75% of the screen width in ratio units and does not depend on id or dpi;
            // height is 64 scaled by dpiRatio / resolutionRatio. Example: 1080 wide, ratios 1,
            // gives 810×64.
            btnDispSize.x = (resolution.x * BTN_DISP_RATIO_X) / resolutionRatio;
            btnDispSize.y = (BTN_DISP_SIZE_Y               ) / resolutionRatio * dpiRatio;
            return btnDispSize;
        }

        // ラジオボタン表示位置取得
        private Vector3 GetRadioButtonSuitableDispPos(BTN_ID id)
        {
            Vector3 baseBtnDispPos     = GetButtonSuitableDispPos(id);
            Vector2 baseBtnDispSize    = GetButtonSuitableDispSize(id);
            Vector2 rbtnDispSize       = GetRadioButtonSuitableDispSize(id);
            Vector3 rbtnDispPos        = new Vector3();
            // Left edge of the button minus one radio-button width. Example: button center 54,
            // width 810, left edge -351, radio 32 wide gives x = -383.
            rbtnDispPos.x = (baseBtnDispPos.x + (baseBtnDispSize.x * -0.5f)) + (rbtnDispSize.x * RBTN_DISP_MARGIN_RATIO_X);
            rbtnDispPos.y = baseBtnDispPos.y;
            rbtnDispPos.z = RBTN_POS_Z;
            return rbtnDispPos;
        }

        // 適切なラジオボタン表示サイズ取得
        private Vector2 GetRadioButtonSuitableDispSize(BTN_ID id)
        {
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio        = GameConst.GetDpiRatio();

            Vector2 rbtnDispSize  = new Vector2();
            // 32×32 at 100 dpi, scaled like the button height.
            rbtnDispSize.x = (RBTN_DISP_SIZE_X) / resolutionRatio * dpiRatio;
            rbtnDispSize.y = (RBTN_DISP_SIZE_Y) / resolutionRatio * dpiRatio;
            return rbtnDispSize;
        }



        // メッセージ表示位置取得
        private Vector3 GetManualMessageSuitableDispPos(MAN_MSG_ID id)
        {
            Vector2 resolution    = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio        = GameConst.GetDpiRatio();

            Vector3 manualMsgPos = new Vector3();
            switch(id)
            {
            // Any unknown id falls back to the title layout.
            default:
            case MAN_MSG_ID.TITLE:
            {
                Vector3 btnDispPos  = GetButtonSuitableDispPos (BTN_ID.JOB_00);
                Vector2 btnDispSize = GetButtonSuitableDispSize(BTN_ID.JOB_00);
                // Left edge of an area 80% of the screen width centered at x=0; at 1080 wide,
                // -432.
                manualMsgPos.x = (resolution.x * MAN_MSG_DISP_RATIO_X * -0.5f) / resolutionRatio;
                // Top edge of the top button plus an 8-unit margin. In the 1080×1920 example: -84
                // + 32 + 8 = -44.
                manualMsgPos.y = btnDispPos.y + (btnDispSize.y * 0.5f) + ((MAN_MSG_TITLE_DISP_MARGIN_Y / resolutionRatio) * dpiRatio);
            }
            break;
            case MAN_MSG_ID.MANUAL:
            {
                Vector3 btnDispPos  = GetButtonSuitableDispPos (BTN_ID.JOB_03);
                Vector2 btnDispSize = GetButtonSuitableDispSize(BTN_ID.JOB_03);
                // Right edge of the same 80% area, +432 in the example.
                manualMsgPos.x = (resolution.x * MAN_MSG_DISP_RATIO_X *  0.5f) / resolutionRatio;
                // Bottom edge of the bottom button minus an 8-unit margin. In the example: -880 -
                // 32 - 8 = -920.
                manualMsgPos.y = btnDispPos.y + (btnDispSize.y * -0.5f) + ((MAN_MSG_MANUAL_DISP_MARGIN_Y / resolutionRatio) * dpiRatio *-1.0f);
            }
            break;
            }
            manualMsgPos.z = MAN_MSG_POS_Z;
            return manualMsgPos;
        }

        // メッセージ表示サイズ取得
        private Vector2 GetManualMessageSuitableDispSize(MAN_MSG_ID id)
        {
            Vector2 resolution    = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio        = GameConst.GetDpiRatio();

            Vector2 manualMsgSize = new Vector2();
            // Both lines share the 80% width and differ only in height: 36 for the title and 24
            // for the manual, scaled by dpiRatio / resolutionRatio.
            manualMsgSize.x =  (resolution.x * MAN_MSG_DISP_RATIO_X * 1.0f) / resolutionRatio;
            switch(id)
            {
            default:
            case MAN_MSG_ID.TITLE:  manualMsgSize.y = (((MAN_MSG_TITLE_DISP_SIZE_Y  / resolutionRatio) * dpiRatio)); break;
            case MAN_MSG_ID.MANUAL: manualMsgSize.y = (((MAN_MSG_MANUAL_DISP_SIZE_Y / resolutionRatio) * dpiRatio)); break;
            }
            return manualMsgSize;
        }

        #endregion
    }
}
