/*
 * Shows one quest as an on-screen panel: a background window, one message canvas with the quest's
 * title, condition, progress and reward, a single claim-reward button with its own label, and two
 * item icons. The caller sets the mode, quest, progress and cleared or claimable flags with the
 * setters, then calls Update each frame. Update recomputes layout from the current resolution and
 * bar sizes, then lays out the window, message, button, clear icon and reward icon, in that order.
 * The message pass records where the title line ends and where the reward line begins, and the two
 * icon passes place their icons from those positions. The message is redrawn only when its inputs
 * change or Refresh was called.
 */
using UnityEngine;

namespace Pelrania
{
    // 演出用クエストディスプレイ.
    public class TimelineQuestDisplay : TimelinePartsBase
    {
        /// <summary>
        /// Guild mode shows the claim button; Normal mode hides it and can show a recommendation
        /// line in the message instead. Num is a count marker, not a mode used by the code.
        /// </summary>
        public enum Mode
        {
            Normal,
            Guild,

            Num,
        }

        /// <summary>
        /// Indexes btnInfoes_ and the parallel build-info tables; NUM is the number of buttons, so
        /// each table needs at least NUM entries.
        /// </summary>
        public enum BTN_ID
        {
            CLAIM_REWARD = 0,
            
            NUM
        }

		// 表示描画用Z位置.
		const float WIN_POS_Z = -17.0f;

        // メッセージ解像度の高さ.
        const float MSG_RES_SIZE_Y = 768.0f;

        // メッセージ表示の左右マージン率.
        const float MSG_DISP_MARGIN_RATIO_LX = 0.12f;
        const float MSG_DISP_MARGIN_RATIO_RX = 0.12f;
        const float MSG_DISP_MARGIN_RATIO_NARROW_LX = 0.05f;
        const float MSG_DISP_MARGIN_RATIO_NARROW_RX = 0.05f;

        // メッセージ表示のオフセット率.
        const float MSG_DISP_OFS_RATIO_X = 0.0f;

        // メッセージ表示の内部余白.
        const float MSG_DISP_PADD = 16.0f;

        // ボタンの内部余白.
        const float BTN_INSIDE_MARGIN_X = 32.0f;

        // ボタンの表示領域の横幅率.
        const float BTN_DISP_RATIO_X = 0.625f;

        // ボタンの表示領域の縦幅.
        const float BTN_DISP_SIZE_Y = 64.0f;

        // ボタンメッセージの文字幅解像度.
        const float BTN_MSG_RES_SIZE_Y = 64.0f;

        // 報酬獲得アイコンの表示領域.
        const float CLEAR_ICON_DISP_SIZE_X = 64.0f;
        const float CLEAR_ICON_DISP_SIZE_Y = 64.0f;

        // 報酬獲得アイコンの表示内部マージン.
        const float CLEAR_ICON_DISP_MARGIN_X = 8.0f;

        // 報酬メッセージの表示内部余白.
        const float REWARD_MSG_DISP_PADD = 48.0f;

        // アイテムアイコンの表示領域.
        const float REWARD_ICON_DISP_SIZE_X = 72.0f;
        const float REWARD_ICON_DISP_SIZE_Y = 72.0f;

        // ウインドウビルド情報.
        static UIWindowBuildInfo[] g_winInfoList = new UIWindowBuildInfo[]
		{
			new UIWindowBuildInfo("WinTQD", 
            Vector3.zero, Vector2.zero, GameConst.CommonFullUvs, false,
			"common/common_wall", string.Empty
			)
		};

        // 表示要素ごとの属性.
        struct BtnInfo
        {
            public bool isDisp;      // 表示フラグ.
            public bool isOperate;   // 操作可能フラグ.
            public bool isPress;     // 押しっぱなしフラグ.

            /// <summary>
            /// Controls looked up from UIMng in Init; either may be null if the lookup fails, and
            /// SetupButtonDisp then skips this button.
            /// </summary>
            public UIWindowButtonCtrl btnCtrl;
            public UIMessageCtrl msgCtrl;

            public string text;             // 表示文字列.
            public string msgText;          // メッセージ表示文字列.
            /// <summary>
            /// text is the wanted label, while msgText and msgCanvasSize record what was last sent
            /// to msgCtrl; SetupButtonDisp compares the two to decide whether to re-lay-out the
            /// label.
            /// </summary>
            public Vector2 msgCanvasSize;   // 文字列Canvas解像度.

            /// <summary>
            /// Starts with no controls and no text; Init fills in the controls and label after
            /// construction.
            /// </summary>
            public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
            {
                isDisp = _isDisp;
                isOperate = _isOperate;
                isPress = _isPress;

                btnCtrl = null;
                msgCtrl = null;
                text = null;
                msgText = null;
                msgCanvasSize = Vector2.zero;
            }
        }

        // メッセージ行ピッチ.
        private static Vector2 g_msgPitch = new Vector2(0.0f, 40.0f);

        // メッセージカラー.
        private static Color g_msgColor = Color.black;

        // メッセージビルド情報.
        static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
            new UIMessageBuildInfo("MsgTQD", Vector3.zero, Vector2.one, null),
		};

        // ボタンウインドウビルド情報.
		static UIWindowButtonBuildInfo[] g_btnInfoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo("WinTQDCR", 
			Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 0,
			"common/button_01", string.Empty),
		};

        // ボタンメッセージビルド情報.
        static UIMessageBuildInfo[] g_btnMsgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo("MsgRQDCR", Vector3.zero, Vector2.one, null),
		};
		
		/// <summary>
		/// Shared across all instances and incremented once per Init, so each instance gets its own
		/// numeric suffix for the control names it registers with UIMng.
		/// </summary>
		private static int totalIndex_ = 0;

        /// <summary>
        /// Used only to fill the reward-quantity placeholder in the reward line; created at the end
        /// of Init and released first in Term.
        /// </summary>
        TextTagParser parser_;

		Mode mode_;
		QuestData quest_;
		int progressValue_;
		bool isCleared_;
		bool isRewardClaimable_;

		// 最後に表示を更新したデータを保持.
		Mode msgMode_;
		/// <summary>
		/// Snapshot of the inputs used for the last message draw; SetupMessageDisp compares the
		/// live fields against it and redraws only on a difference.
		/// </summary>
		QuestData msgQuest_;
		int msgProgressValue_;
        bool isMsgCleared_;
        bool isMsgRewardClaimable_;
        /// <summary>
        /// Canvas size of the last draw, so a change of resolution or bar size also forces a
        /// redraw.
        /// </summary>
        Vector2 msgCanvasSize_;

        // ウインドウに付加する一意の名前.
        string winModifiedName_;

        // メッセージに付加する一意の名前.
        string msgModifiedName_;

		// メッセージ再設定フラグ.
		bool isMsgRefresh_;

        /// <summary>
        /// Root object; the window, message, button controls and both icons are parented to it, and
        /// Term destroys it last.
        /// </summary>
        GameObject base_;
        UIWindowCtrl winCtrl_;
        UIMessageCtrl msgCtrl_;
		ShopStockItemIcon clearIcon_;
        /// <summary>
        /// World position of the right end of the title line, set during the message redraw and
        /// read by SetupClearIconDisp; it stays at its last value while the message is not redrawn.
        /// </summary>
        Vector3 clearIconTailPos_;
        ShopStockItemIcon rewardIcon_;
        /// <summary>
        /// World position of the left start of the reward line, set during the message redraw and
        /// read by SetupRewardIconDisp.
        /// </summary>
        Vector3 rewardIconHeadPos_;

        // 表示位置・大きさ.
        Vector3 baseDispPos_;
        Vector2 baseDispSize_;
        /// <summary>
        /// Small Z spread used to stack the parts in front of or behind the window's Z; Update sets
        /// it to -0.2 before any layout runs.
        /// </summary>
        float dispRangeZ_;

        // ボタン情報.
        BtnInfo[] btnInfoes_;

        // コンストラクタ.
        public TimelineQuestDisplay()
        {
            // All controls are registered with UIMng here, so every instance must later call
            // PreDestroy to remove them.
            Init();
        }

        // 破棄前通知.
        public void PreDestroy()
        {
            // Deletes the UIMng controls and destroys the root object; the instance cannot be used
            // afterwards.
            Term();
        }

        // 実行.
        public void Update()
        {
            // Position and size are recalculated on every call, so changes in resolution or bar
            // height take effect on the next frame.
            baseDispPos_ = GetSuitableDispPos();
            baseDispSize_ = GetSuitableDispSize();
            dispRangeZ_ = -0.2f;

            // Order matters: SetupMessageDisp stores the clear-icon and reward-icon anchor
            // positions that the two icon passes read afterwards.
            SetupBaseDisp();
            SetupMessageDisp();
            SetupButtonDisp();
            SetupClearIconDisp();
            SetupRewardIconDisp();
        }

        // ゲームオブジェクト取得.
        public GameObject GetGameObject()
        {
            return base_;
        }

        // UI操作可能の設定.
        public void SetUIEnable(bool isUIEnable)
        {
            // Each control is null-checked, so this is safe to call after Term.
            if (winCtrl_ != null)
            {
                winCtrl_.SetEnable(isUIEnable);
            }

            if (msgCtrl_ != null)
            {
                msgCtrl_.SetEnable(isUIEnable);
            }

            // Covers the button windows and their labels; the two item icons are not switched
            // here.
            if (btnInfoes_ != null)
            {
                for (int i = 0; i < (int)BTN_ID.NUM; i++)
                {
                    if (btnInfoes_[i].btnCtrl != null)
                    {
                        btnInfoes_[i].btnCtrl.SetEnable(isUIEnable);
                    }

                    if (btnInfoes_[i].msgCtrl != null)
                    {
                        btnInfoes_[i].msgCtrl.SetEnable(isUIEnable);
                    }
                }
            }
        }

        // 表示の設定.
        public override void SetDisp(bool isDisp)
        {
            // Uses the non-immediate path, leaving the controls to handle the change the way they
            // do by default.
            SetDisp(isDisp, false);
        }

        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            // Stores the flag before touching the controls, so the later Update passes use the
            // same value even for controls that are null now.
            isDisp_ = isDisp;

            if (winCtrl_ != null)
            {
                winCtrl_.SetDisp(isDisp_, isImmediately);
            }

            if (msgCtrl_ != null)
            {
                msgCtrl_.SetDisp(isDisp_, isImmediately);
            }

            if (btnInfoes_ != null)
            {
                for (int i = 0; i < (int)BTN_ID.NUM; i++)
                {
                    if (btnInfoes_[i].btnCtrl != null)
                    {
                        btnInfoes_[i].btnCtrl.SetDisp(isDisp_, isImmediately);
                    }

                    if (btnInfoes_[i].msgCtrl != null)
                    {
                        btnInfoes_[i].msgCtrl.SetDisp(isDisp_, isImmediately);
                    }
                }
            }

			// The icons are switched with the same flag here, but SetupClearIconDisp and
			// SetupRewardIconDisp apply their own conditions on the next Update.
			if (clearIcon_ != null)
			{
				clearIcon_.SetDisp(isDisp_, isImmediately);
			}

			if (rewardIcon_ != null)
			{
				rewardIcon_.SetDisp(isDisp_, isImmediately);
			}
        }

        // 表示中の取得.
        public bool IsDisp()
        {
            return isDisp_;
        }

        // 操作中の取得.
        public bool IsOperating()
        {
            // Returns true as soon as any button reports that it is being operated; false when
            // there are no buttons.
            if (btnInfoes_ != null)
            {
                for (int i = 0; i < (int)BTN_ID.NUM; i++)
                {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    if (btnCtrl != null)
                    {
                        if (btnCtrl.IsOperating())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        // 全てのボタンのリセット.
        public void ResetAllButton()
        {
            // Calls each button's Reset; the reward icon's button is reset separately through
            // ResetRewardIconButton.
            if (btnInfoes_ != null)
            {
                for (int i = 0; i < (int)BTN_ID.NUM; i++)
                {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    if (btnCtrl != null)
                    {
                        btnCtrl.Reset();
                    }
                }
            }
        }

        // ボタン情報の設定.
        public void SetButtonDisp(BTN_ID id, bool isDisp)
        {
			// Only the stored flag changes; SetupButtonDisp combines it with isDisp_ and the mode
			// on the next Update. id must be below NUM or the array index throws.
			if (btnInfoes_ != null)
			{
            	btnInfoes_[(int)id].isDisp = isDisp;
			}
        }

        public void SetButtonOperate(BTN_ID id, bool isOperate)
        {
			if (btnInfoes_ != null)
			{
            	btnInfoes_[(int)id].isOperate = isOperate;
			}
        }

        public void SetButtonPress(BTN_ID id, bool isPress)
        {
			if (btnInfoes_ != null)
			{
            	btnInfoes_[(int)id].isPress = isPress;
			}
        }

        /// <summary>
        /// Returns false when the buttons or their control are missing, so it is safe to poll at
        /// any time.
        /// </summary>
        public bool IsButtonDecide(BTN_ID id)
        {
            if (btnInfoes_ != null)
            {
            	UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
            	if (btnCtrl != null)
            	{
            	    if (btnCtrl.IsDecide())
            	    {
            	        return true;
            	    }
            	}
            }

            return false;
        }

		/// <summary>
		/// The mode is read on the next Update; a change also triggers a message redraw because
		/// msgMode_ then differs.
		/// </summary>
		public void SetMode(Mode mode)
		{
			mode_ = mode;
		}

		public Mode GetMode()
		{
			return mode_;
		}

		public void SetQuestData(QuestData quest)
		{
			quest_ = quest;
		}

		public QuestData GetQuestData()
		{
			return quest_;
		}

		public void SetProgressValue(int progressValue)
		{
			progressValue_ = progressValue;
		}

		public int GetProgressValue()
		{
			return progressValue_;
		}

		public void SetCleared(bool isCleared)
		{
			isCleared_ = isCleared;
		}

		public bool IsCleared()
		{
			return isCleared_;
		}

		public void SetRewardClaimable(bool isRewardClaimable)
		{
			isRewardClaimable_ = isRewardClaimable;
		}

		public bool IsRewardClaimable()
		{
			return isRewardClaimable_;
		}

		/// <summary>
		/// Forces one message redraw on the next Update even when no input changed; the flag is
		/// cleared after that Update.
		/// </summary>
		public void Refresh()
		{
			isMsgRefresh_ = true;
		}

        /// <summary>
        /// Acts only on the reward icon's own button.
        /// </summary>
        public void ResetRewardIconButton()
        {
			if (rewardIcon_ != null)
			{
				rewardIcon_.ResetButton();
			}
        }

        /// <summary>
        /// Returns false once Term has cleared the icon.
        /// </summary>
        public bool IsRewardIconButtonDecide()
        {
			if (rewardIcon_ != null)
			{
				return rewardIcon_.IsButtonDecide();
			}

            return false;
        }

        // 以下Private関数.

        // 初期化.
        void Init()
        {
            // Post-increment: the first instance gets suffix 0 and the next gets 1, for example
            // names "WinTQD_0", then "WinTQD_1".
            int totalIdx = totalIndex_++;

			mode_ = Mode.Normal;
			quest_ = null;
			isCleared_ = false;
			isRewardClaimable_ = false;
			progressValue_ = 0;

			msgMode_ = Mode.Normal;
			msgQuest_ = null;
			isMsgCleared_ = false;
			isMsgRewardClaimable_ = false;
			msgProgressValue_ = 0;
			msgCanvasSize_ = Vector2.zero;

            // Suffixed names are required because each control is found again by name right after
            // it is added; two instances with the same name would find the same control.
            winModifiedName_ = g_winInfoList[0].name_ + "_" + totalIdx;
            msgModifiedName_ = g_msgInfoList[0].name_ + "_" + totalIdx;

            isMsgRefresh_ = false;

            baseDispPos_ = Vector3.zero;
            baseDispSize_ = Vector2.zero;
            dispRangeZ_ = 0.0f;

            base_ = new GameObject("TimelineQuestDisplay");
            // Assert only checks in debug builds; the later null checks on base_ still guard the
            // parenting calls.
            solritor.Debug.Assert(base_ != null);

            // ウインドウの作成.
            UIWindowBuildInfo winInfo = g_winInfoList[0].Clone();
            // The static table entry is cloned before renaming, so the shared template keeps its
            // base name for the next instance.
            winInfo.name_ = winModifiedName_;
            UIMng.GetInstance().AddWindow(winInfo);
            // Fetches the control UIMng created from the build info; the cast assumes that the
            // name resolves to a window control.
            winCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
            if (winCtrl_ != null && base_ != null)
            {
                winCtrl_.SetParentGameObject(base_);
            }

            // メッセージの作成.
            UIMessageBuildInfo msgInfo = g_msgInfoList[0].Clone();
            msgInfo.name_ = msgModifiedName_;
            UIMng.GetInstance().AddMessage(msgInfo);
            msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgModifiedName_);
            if (msgCtrl_ != null)
            {
                msgCtrl_.SetPitch(g_msgPitch);
                msgCtrl_.SetColor(g_msgColor);
                if (base_ != null)
                {
                    msgCtrl_.SetParentGameObject(base_);
                }
            }

            // 項目領域の作成.
            btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
            // Each button registers two controls, a button window and a label message, both
            // carrying the same instance suffix.
            for (int i = 0; i < (int)BTN_ID.NUM; i++)
            {
                string btnModifiedName = g_btnInfoList[i].name_ + "_" + totalIdx;
                string btnMsgModifiedName = g_btnMsgInfoList[i].name_ + "_" + totalIdx;

                UIWindowButtonBuildInfo btnInfo = g_btnInfoList[i].Clone();
                btnInfo.name_ = btnModifiedName;
                UIMng.GetInstance().AddWindowButton(btnInfo);

                UIMessageBuildInfo msgInfo2 = g_btnMsgInfoList[i].Clone();
                msgInfo2.name_ = btnMsgModifiedName;
                UIMng.GetInstance().AddMessage(msgInfo2);

                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(btnModifiedName);
                UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(btnMsgModifiedName);

                // Visible and operable by default, not pressed; the public setters change these
                // per button later.
                btnInfoes_[i] = new BtnInfo(true, true, false);
                btnInfoes_[i].btnCtrl = btnCtrl;
                btnInfoes_[i].msgCtrl = msgCtrl;

                // Only the claim-reward button, index 0, gets a label text; any other index would
                // get an empty string.
                if (i == 0)
                {
                    btnInfoes_[i].text = TextMng.GetTextObj("MES_Guild_Menu_ClaimReward").GetDispText(0);
                }
                else
                {
                    btnInfoes_[i].text = string.Empty;
                }

                if (btnCtrl != null && base_ != null)
                {
                    btnCtrl.SetParentGameObject(base_);
                }
                if (msgCtrl != null && base_ != null)
                {
                    msgCtrl.SetParentGameObject(base_);
                }
            }

			// Both icons are parented to base_ by their constructor, so destroying base_ in Term
			// follows their own PreDestroy calls.
			clearIcon_ = new ShopStockItemIcon(base_);
			solritor.Debug.Assert(clearIcon_ != null);
            clearIconTailPos_ = Vector3.zero;

			rewardIcon_ = new ShopStockItemIcon(base_);
			solritor.Debug.Assert(rewardIcon_ != null);
			rewardIconHeadPos_ = Vector3.zero;

            // The tag parser is created last and destroyed first in Term.
            CreateTagParser();
        }

        // 破棄.
        void Term()
        {
            // Releases resources in roughly the reverse order of Init: parser, icons, button
            // labels and windows, main message, window, then the root object.
            DestroyTagParser();

            if (rewardIcon_ != null)
            {
                rewardIcon_.PreDestroy();
                rewardIcon_ = null;
            }

			if (clearIcon_ != null)
			{
				clearIcon_.PreDestroy();
				clearIcon_ = null;
			}

            // Each control is removed from UIMng and its reference cleared, so a second Term call
            // finds nothing to delete.
            if (btnInfoes_ != null)
            {
                for (int i = 0; i < (int)BTN_ID.NUM; i++)
                {
                    if (btnInfoes_[i].msgCtrl != null)
                    {
                        UIMng.GetInstance().DeleteControl(btnInfoes_[i].msgCtrl);
                        btnInfoes_[i].msgCtrl = null;
                    }

                    if (btnInfoes_[i].btnCtrl != null)
                    {
                        UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
                        btnInfoes_[i].btnCtrl = null;
                    }
                }
                btnInfoes_ = null;
            }

            if (msgCtrl_ != null)
            {
                UIMng.GetInstance().DeleteControl(msgCtrl_);
                msgCtrl_ = null;
            }

            if (winCtrl_ != null)
            {
                UIMng.GetInstance().DeleteControl(winCtrl_);
                winCtrl_ = null;
            }

            // The root is destroyed last, after the controls parented to it have been deleted from
            // UIMng.
            if (base_ != null)
            {
                GameObject.Destroy(base_);
                base_ = null;
            }
        }

        // 表示位置の取得.
        Vector3 GetSuitableDispPos()
        {
            // Both bar sizes come from static helpers, so the result follows their current values
            // on each call.
            Vector2 navi = HomeNaviBar.GetSuitableDispSize();
            Vector2 tab = HomeTab.GetSuitableDispSize();

            Vector3 ret;
            ret.x = 0.0f;
            // Moves the panel by half the difference between the tab and navigation bar heights;
            // for example, tab 100 and navi 140 give y = -20. Z is fixed at WIN_POS_Z (-17).
            ret.y = (tab.y - navi.y) * 0.5f;
            ret.z = WIN_POS_Z;

            return ret;
        }

        // 表示大きさの取得.
        Vector2 GetSuitableDispSize()
        {
            Vector2 navi = HomeNaviBar.GetSuitableDispSize();
            Vector2 tab = HomeTab.GetSuitableDispSize();

            Vector2 ret;
            Vector2 res = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            // Full screen width in layout units; for example, resolution 1080x1920 at ratio 1.5
            // gives 720 wide, and the height is 1280 minus both bar heights.
            ret.x = res.x / resolutionRatio;
            ret.y = (res.y / resolutionRatio) - (navi.y + tab.y);

            return ret;
        }

        // ボタン表示位置の取得.
        Vector3 GetButtonSuitableDispPos(BTN_ID id)
        {
            Vector2 tabSize = HomeTab.GetSuitableDispSize();
            Vector2 btnSize = GetButtonSuitableDispSize(id);

            Vector3 ret;
            ret.x = 0.0f;
            // Fixed offset of -400 plus the tab and button heights; for example, tab 100 and
            // button 64 give y = -236.
            ret.y = -400.0f + (tabSize.y + btnSize.y * 1.0f);
            // With dispRangeZ_ -0.2 the button sits at Z -17.02, slightly apart from the window's
            // -17.
            ret.z = baseDispPos_.z + (dispRangeZ_ * 0.1f);

            return ret;
        }

        // ボタン表示大きさの取得.
        Vector2 GetButtonSuitableDispSize(BTN_ID id)
        {
            Vector2 ret;
            Vector2 res = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpi = GameConst.GetDpiRatio();
            // Button width is 62.5% of the scaled screen width and its height is 64 scaled by the
            // resolution ratio and DPI; for example, 1280 wide at ratio 1 and DPI 1 gives 800x64.
            ret.x = res.x * BTN_DISP_RATIO_X / resolutionRatio;
            ret.y = (BTN_DISP_SIZE_Y / resolutionRatio) * dpi;

            return ret;
        }

        // ボタンメッセージ表示位置の取得.
        Vector3 GetMessageSuitableDispPos(BTN_ID id)
        {
            Vector3 ret = GetButtonSuitableDispPos(id);
            // Same X and Y as the button, but offset three times as far in Z (-17.06 with
            // dispRangeZ_ -0.2), so the label sits at a separate depth from its button.
            ret.z = baseDispPos_.z + (dispRangeZ_ * 0.3f);

            return ret;
        }

        // ボタンメッセージ表示大きさの取得.
        Vector2 GetMessageSuitableDispSize(BTN_ID id)
        {
            Vector2 btnSize = GetButtonSuitableDispSize(id);

            Vector2 ret;
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpi = GameConst.GetDpiRatio();
            // The label is one button-height narrower than the button; for example, 800x64 becomes
            // 736x64.
            ret.x = btnSize.x - ((BTN_DISP_SIZE_Y / resolutionRatio) * dpi);
            ret.y = btnSize.y;

            return ret;
        }

        // 無地の表示設定.
        private void SetupBaseDisp()
        {
            // Re-applies enable, visibility, position and size every frame from the values
            // computed in Update.
            UIWindowCtrl ctrl = winCtrl_;
            if (ctrl == null)
            {
                return;
            }

            ctrl.SetEnable(true);
			ctrl.SetDisp(isDisp_);
            ctrl.SetPos(baseDispPos_);
            ctrl.SetSize(baseDispSize_);
        }

        // 文章の表示設定.
        private void SetupMessageDisp()
        {
            UIMessageCtrl ctrl = msgCtrl_;
            if (ctrl == null)
            {
                return;
            }

            // Text is laid out on a canvas 768 units tall and then scaled; for example, a panel
            // 384 high gives rescale 0.5.
            float rescale = baseDispSize_.y / MSG_RES_SIZE_Y;
            Vector3 pos = new Vector3(
                baseDispPos_.x + (baseDispSize_.x * MSG_DISP_OFS_RATIO_X),
                baseDispPos_.y,
                baseDispPos_.z + (dispRangeZ_ * 0.3f));
            Vector3 scale = new Vector3(rescale, rescale, 1.0f);
            // Removes the left and right margins (12% each) and divides by rescale; for example, a
            // panel of 1024x768 gives a canvas of 778.24x768.
            Vector2 canvasSize = new Vector2((baseDispSize_.x - (baseDispSize_.x * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX))) / rescale,
                baseDispSize_.y / rescale);

            // Redraws only when an input differs from the last drawn snapshot, Refresh was
            // requested, or the canvas size changed; otherwise the existing text stays and only
            // position and scale are updated below.
            if (mode_ != msgMode_
                || quest_ != msgQuest_
                || progressValue_ != msgProgressValue_
                || isCleared_ != isMsgCleared_
                || isRewardClaimable_ != isMsgRewardClaimable_
                || isMsgRefresh_
                || canvasSize != msgCanvasSize_)
            {
                System.Text.StringBuilder textPool = new System.Text.StringBuilder();

                // Clears the previous drawing, so a null quest or one with an empty ID leaves the
                // message blank.
                solritor.Font font = ctrl.GetMessage().GetFont();
                font.ClearDraw();

                // With no quest, or an empty ID, nothing is drawn and both icon anchors keep their
                // previous values.
                if (quest_ != null && !string.IsNullOrEmpty(quest_.ID))
                {
                    Vector2 dispPos, drawSize;
                    // (40 - 32) * 0.5 = 4, a small downward offset added to every line's Y.
                    float addSpaceY = ((g_msgPitch.y - BTN_INSIDE_MARGIN_X) * 0.5f);

                    // 名称.
                    textPool.Length = 0;
                    textPool.Append("<size=120>");
                    textPool.Append(quest_.GetTitleDispString());
                    textPool.Append("</size>");
                    if (textPool.Length > 0) {
                        string text = textPool.ToString();
                        drawSize = font.GetStringDrawSize(text);
                        float drawableWidth = drawSize.x;
                        float normalWidth = canvasSize.x;
                        // When the clear icon will be shown, the title gets less width: (64 + 8) /
                        // rescale, for example 72 at rescale 1, leaving room for the icon at the
                        // line's right end.
                        if (isCleared_ || isRewardClaimable_)
                        {
                            normalWidth -= (CLEAR_ICON_DISP_SIZE_X + CLEAR_ICON_DISP_MARGIN_X) / rescale;
                        }

                        // Passes the measured width and the allowed width so the helper can
                        // shorten or shrink the text to fit.
                        text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);
                        font.DrawString(text, new Vector2(
                            canvasSize.x * -0.5f,
                            canvasSize.y * -0.5f + g_msgPitch.y * 0.3f + addSpaceY),
                            true
                        );
                    }

                    // Right edge of the canvas on the title row; the clear icon anchor is taken
                    // from here even when the icon is hidden.
                    dispPos = new Vector2(
                        canvasSize.x * 0.5f,
                        canvasSize.y * -0.5f + g_msgPitch.y * 0.3f + addSpaceY
					);
					// Converts from canvas units to world units by scaling with rescale and adding
					// the panel position.
					clearIconTailPos_.x = baseDispPos_.x + dispPos.x * rescale;
					// Y is subtracted rather than added, so a line lower on the canvas maps to a
					// lower world Y.
					clearIconTailPos_.y = baseDispPos_.y - dispPos.y * rescale;
                    clearIconTailPos_.z = 0.0f;

                    // クリア条件.
                    textPool.Length = 0;
                    // Each section heading is drawn at the left edge at full canvas width, and its
                    // value line below it is indented to -0.45 of the width and limited to 90% of
                    // the width.
                    textPool.Append(TextMng.GetTextObj("MES_Prop_QuestCondition").GetDispText(0));
                    textPool.Append(":");
                    if (textPool.Length > 0) {
                        string text = textPool.ToString();
                        drawSize = font.GetStringDrawSize(text);
                        float drawableWidth = drawSize.x;
                        float normalWidth = canvasSize.x;
                        text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);
                        font.DrawString(text, new Vector2(
							canvasSize.x * -0.5f,
							canvasSize.y * -0.5f + g_msgPitch.y * 2.6f + addSpaceY), true);
                    }

                    textPool.Length = 0;
                    textPool.Append("<size=90>");
                    textPool.Append(quest_.GetConditionDispString());
                    textPool.Append("</size>");
                    if (textPool.Length > 0) {
                        string text = textPool.ToString();
                        drawSize = font.GetStringDrawSize(text);
                        float drawableWidth = drawSize.x;
                        // Value lines are limited to 90% of the canvas width to match their
                        // indent.
                        float normalWidth = canvasSize.x * 0.9f;
                        text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);
                        // Row positions are multiples of the 40-unit line pitch from the top edge;
                        // for example, row 3.7 on a 768-tall canvas gives -384 + 148 + 4 = -232.
                        font.DrawString(text, new Vector2(
							canvasSize.x * -0.45f,
							canvasSize.y * -0.5f + g_msgPitch.y * 3.7f + addSpaceY), true);
                    }

                    // 進捗.
                    textPool.Length = 0;
                    textPool.Append(TextMng.GetTextObj("MES_Prop_QuestProgress").GetDispText(0));
                    textPool.Append(":");
                    if (textPool.Length > 0) {
                        string text = textPool.ToString();
                        drawSize = font.GetStringDrawSize(text);
                        float drawableWidth = drawSize.x;
                        float normalWidth = canvasSize.x;
                        text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);
                        font.DrawString(text, new Vector2(
							canvasSize.x * -0.5f,
							canvasSize.y * -0.5f + g_msgPitch.y * 8.1f + addSpaceY), true);
                    }

                    textPool.Length = 0;
                    textPool.Append("<size=90>");
                    // These two condition types show a done or in-progress text instead of a
                    // count; any positive progress counts as done.
                    if (quest_.Condition == QuestCondition.EventFlag || quest_.Condition == QuestCondition.LimitedPartyChallenge)
                    {
                        if (progressValue_ > 0)
                        {
                            textPool.Append(TextMng.GetTextObj("MES_Guild_Progress_Processed").GetDispText(0));
                        }
                        else
                        {
                            textPool.Append(TextMng.GetTextObj("MES_Guild_Progress_Processing").GetDispText(0));
                        }
                    }
                    else
                    {
                        // The shown count is clamped to the goal; for example, progress 7 with a
                        // goal of 5 shows "5 / 5". A negative value is shown as is.
                        int progressValue = progressValue_;
                        int progressGoal = quest_.ConditionQuantity;
                        if (progressValue > progressGoal)
                        {
                            progressValue = progressGoal;
                        }
                        textPool.Append(progressValue.ToString());
                        textPool.Append(" / ");
                        textPool.Append(progressGoal.ToString());
                    }
                    textPool.Append("</size>");
                    if (textPool.Length > 0) {
                        string text = textPool.ToString();
                        drawSize = font.GetStringDrawSize(text);
                        float drawableWidth = drawSize.x;
                        float normalWidth = canvasSize.x * 0.9f;
                        text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);
                        // Measured again after shortening so that the line is centred on its final
                        // width.
                        drawSize = font.GetStringDrawSize(text);

                        font.DrawString(text, new Vector2(
                            drawSize.x * -0.5f,
							canvasSize.y * -0.5f + g_msgPitch.y * 9.2f + addSpaceY), true);
                    }

                    // 報酬.
                    textPool.Length = 0;
                    textPool.Append(TextMng.GetTextObj("MES_Prop_QuestReward").GetDispText(0));
                    textPool.Append(":");
                    if (textPool.Length > 0) {
                        string text = textPool.ToString();
                        drawSize = font.GetStringDrawSize(text);
                        float drawableWidth = drawSize.x;
                        float normalWidth = canvasSize.x;
                        text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);
                        font.DrawString(text, new Vector2(
							canvasSize.x * -0.5f,
							canvasSize.y * -0.5f + g_msgPitch.y * 11.7f + addSpaceY), true);
                    }

                    // Both branches below set this to true, so the reward text is shifted right to
                    // make room for the reward icon in either case.
                    bool rewardSidena = false;

                    textPool.Length = 0;
                    textPool.Append("<size=90>");
                    if (!string.IsNullOrEmpty(quest_.RewardItem))
                    {
                        rewardSidena = true;

                        textPool.Append(EquipmentData.GetDispName(quest_.RewardItem, false));
                        if (quest_.RewardQuantity > 1)
                        {
                            textPool.Append(" ");
                            parser_.SetPresetText(0, quest_.RewardQuantity.ToString());
                            textPool.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_RewardNum").GetDispText(0)));
                        }
                    }
                    else
                    {
                        rewardSidena = true;

                        parser_.SetPresetText(0, quest_.RewardQuantity.ToString());
                        textPool.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Price").GetDispText(0)));
                    }
                    textPool.Append("</size>");
                    if (textPool.Length > 0) {
                        string text = textPool.ToString();
                        dispPos = new Vector2(
							canvasSize.x * -0.45f,
							canvasSize.y * -0.5f + g_msgPitch.y * 12.8f + addSpaceY);
                        if (rewardSidena)
                        {
                            // The shift is the icon width in canvas units plus a 48-unit pad that
                            // is not divided by rescale; for example, at rescale 0.5 the text
                            // moves 144 + 48 = 192 units.
                            dispPos.x += REWARD_ICON_DISP_SIZE_X / rescale + REWARD_MSG_DISP_PADD;
                        }
                        drawSize = font.GetStringDrawSize(text);
                        float drawableWidth = drawSize.x;
                        float normalWidth = canvasSize.x * 0.9f;
                        if (rewardSidena)
                        {
                            normalWidth -= REWARD_ICON_DISP_SIZE_X / rescale + REWARD_MSG_DISP_PADD;
                        }
                        text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);
                        font.DrawString(text, dispPos, true);
                    }

                    // Recomputes the unshifted line start, so the reward icon anchor is the
                    // indented line start and not the shifted text position.
                    dispPos = new Vector2(
                        canvasSize.x * -0.45f,
						canvasSize.y * -0.5f + g_msgPitch.y * 12.8f + addSpaceY);
					rewardIconHeadPos_.x = baseDispPos_.x + dispPos.x * rescale;
					rewardIconHeadPos_.y = baseDispPos_.y - dispPos.y * rescale;
                    rewardIconHeadPos_.z = 0.0f;

                    // レコメンド.
                    if (mode_ != Mode.Guild)
                    {
                        // The recommendation line appears only outside Guild mode and only when
                        // the reward is claimable, centred like the progress line.
                        if (isRewardClaimable_)
                        {
                            textPool.Length = 0;
                            textPool.Append("<size=90>");
                            textPool.Append(TextMng.GetTextObj("MES_Guild_Menu_RecommendClaimReward").GetDispText(0));
                            textPool.Append("</size>");
                            if (textPool.Length > 0) {
                                string text = textPool.ToString();
                                drawSize = font.GetStringDrawSize(text);
                                float drawableWidth = drawSize.x;
                                float normalWidth = canvasSize.x * 0.9f;
                                text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);
                                drawSize = font.GetStringDrawSize(text);

                                font.DrawString(text, new Vector2(
                                    drawSize.x * -0.5f,
									canvasSize.y * -0.5f + g_msgPitch.y * 16.4f + addSpaceY), true);
                            }
                        }
                    }
                }

                // Snapshot is saved only after a redraw, so the next Update skips drawing until
                // something changes again.
                msgMode_ = mode_;
                msgQuest_ = quest_;
                msgProgressValue_ = progressValue_;
                msgCanvasSize_ = canvasSize;
                isMsgCleared_ = isCleared_;
                isMsgRewardClaimable_ = isRewardClaimable_;
            }
            // Cleared on every Update, so a Refresh call takes effect only once.
            isMsgRefresh_ = false;

            // Position and scale are applied every frame, even without a redraw, so the message
            // follows panel resizing.
            ctrl.SetEnable(true);
			ctrl.SetDisp(isDisp_);
            ctrl.SetPos(pos);
            ctrl.SetScale(scale);
        }

        // ボタンの表示設定.
        private void SetupButtonDisp()
        {
			if (btnInfoes_ == null)
			{
				return;
			}

            for (int i = 0; i < (int)BTN_ID.NUM; i++)
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;

                if (btnCtrl == null || msgCtrl == null)
                {
                    continue;
                }

                // Each button combines the panel-wide flags with its own per-button flags set
                // through the public setters.
                bool isDisp = isDisp_ && btnInfoes_[i].isDisp;
                bool isOperate = isOperate_ && btnInfoes_[i].isOperate;
                // Shows the focused look either when UIMng has this button focused or when the
                // caller has marked it pressed.
                bool isFocus = UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[i].isPress;

                // In Guild mode the button is hidden once the quest is cleared and operable only
                // while it is uncleared and claimable; in any other mode it is always hidden and
                // inoperable.
                if (mode_ == Mode.Guild)
                {
                    if (isCleared_)
                    {
                        isDisp = false;
                    }

                    if (isCleared_ || !isRewardClaimable_)
                    {
                        isOperate = false;
                    }
                }
                else
                {
                    isDisp = false;
                    isOperate = false;
                }

                // ウインドウ.
                btnCtrl.SetEnable(true);
                btnCtrl.SetDisp(isDisp);

                btnCtrl.SetInput(isOperate);
                // When the reward is claimable the animation numbers come from the build table,
                // with the off state showing the on animation while focused; otherwise all three
                // states use animation 2.
                if (isRewardClaimable_)
                {
                    btnCtrl.SetOffAnimNo(isFocus ? g_btnInfoList[i].animNoOn_ : g_btnInfoList[i].animNoOff_);
                    btnCtrl.SetOnAnimNo(g_btnInfoList[i].animNoOn_);
                    btnCtrl.SetDisableAnimNo(g_btnInfoList[i].animNoDisable_);
                }
                else
                {
                    btnCtrl.SetOffAnimNo(2);
                    btnCtrl.SetOnAnimNo(2);
                    btnCtrl.SetDisableAnimNo(2);
                }

                Vector3 pos = GetButtonSuitableDispPos((BTN_ID)i);
                Vector2 size = GetButtonSuitableDispSize((BTN_ID)i);

                btnCtrl.SetPos(pos);
                btnCtrl.SetSize(size);

                // メッセージ.
                Vector3 msgPos = GetMessageSuitableDispPos((BTN_ID)i);
                Vector2 msgSize = GetMessageSuitableDispSize((BTN_ID)i);

                // Label text is laid out on a canvas 64 units tall; for example, a label size of
                // 736x64 gives rescale 1 and a canvas of 736x64.
                float rescale = msgSize.y / BTN_MSG_RES_SIZE_Y;
                Vector2 msgCanvasSize = msgSize / rescale;

                msgCtrl.SetEnable(true);
                msgCtrl.SetDisp(isDisp);
                msgCtrl.SetPos(msgPos);
                msgCtrl.SetScale(new Vector3(rescale, rescale, 1.0f));
                msgCtrl.SetColor(isFocus ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);

                // Hidden labels are not re-laid-out; the cached text is left as is, so the label
                // is redrawn once it becomes visible if its text or size differs.
                if (isDisp)
                {
                    // Re-lays out only when the wanted text or the canvas size differs from what
                    // was last sent, avoiding a StartMessage call every frame.
                    if (btnInfoes_[i].text != btnInfoes_[i].msgText ||
                        msgCanvasSize != btnInfoes_[i].msgCanvasSize)
                    {
                        solritor.Font font = msgCtrl.GetMessage().GetFont();

                        string text = btnInfoes_[i].text;
                        Vector2 drawSize = font.GetStringDrawSize(text);
                        float drawableWidth = drawSize.x;
                        float normalWidth = msgCanvasSize.x;
                        text = TimelineDataHelper.GetSizeReducedString(text, drawableWidth, normalWidth);

                        msgCtrl.StartMessage(text);

                        btnInfoes_[i].msgText = text;
                        btnInfoes_[i].msgCanvasSize = msgCanvasSize;
                    }
                }
            }
        }

		// 報酬獲得アイコンの設定.
		private void SetupClearIconDisp()
		{
			if (clearIcon_ != null)
			{
				// The icon appears when the quest is cleared or the reward is claimable, and only
				// while the whole panel is shown.
				bool isClearedIcon = isCleared_ || isRewardClaimable_;
				clearIcon_.SetDisp(isDisp_ && isClearedIcon);
				clearIcon_.SetOperate(isOperate_ && isClearedIcon);
				if (isDisp_ && isClearedIcon)
				{
                    // Centres the 64x64 icon so that its right edge sits on the title line's right
                    // end and shifts it half an icon down from the anchor, at the same Z step as
                    // the button.
                    Vector3 dispPos = new Vector3(
                        clearIconTailPos_.x - CLEAR_ICON_DISP_SIZE_X * 0.5f,
						clearIconTailPos_.y - CLEAR_ICON_DISP_SIZE_Y * 0.5f,
                        baseDispPos_.z + (dispRangeZ_ * 0.1f)
					);
					Vector2 dispSize = new Vector2(CLEAR_ICON_DISP_SIZE_X, CLEAR_ICON_DISP_SIZE_Y);

					// Cleared takes priority, giving "star"; claimable but not cleared gives
					// "clear".
					clearIcon_.SetItemID(isCleared_ ? "star"
						: isRewardClaimable_ ? "clear"
						: string.Empty
					);
					clearIcon_.SetPos(dispPos);
					clearIcon_.SetSize(dispSize);
				}

				// Update runs even when the icon is hidden, so the icon can apply the visibility
				// and operate flags set above.
				clearIcon_.Update();
			}
		}

		// 報酬アイコンの設定.
		private void SetupRewardIconDisp()
		{
			if (rewardIcon_ != null)
			{
				// The icon is shown whenever a quest is set, even one with an empty ID whose text
				// was not drawn.
				bool isReward = quest_ != null;
				rewardIcon_.SetDisp(isDisp_ && isReward);
				rewardIcon_.SetOperate(isOperate_ && isReward);
				if (isDisp_ && isReward)
				{
                    // Centres the 72x72 icon so that its left edge sits at the reward line's
                    // start, half an icon below the anchor.
                    Vector3 dispPos = new Vector3(
                        rewardIconHeadPos_.x + REWARD_ICON_DISP_SIZE_X * 0.5f,
						rewardIconHeadPos_.y - REWARD_ICON_DISP_SIZE_Y * 0.5f,
                        baseDispPos_.z + (dispRangeZ_ * 0.1f)
					);
					Vector2 dispSize = new Vector2(REWARD_ICON_DISP_SIZE_X, REWARD_ICON_DISP_SIZE_Y);

                    // An item reward shows that item with a usable button; with no item ID the
                    // gold icon is shown with the button turned off.
                    if (!string.IsNullOrEmpty(quest_.RewardItem))
                    {
                        rewardIcon_.SetItemID(quest_.RewardItem);
                        rewardIcon_.SetButtonUse(true);

                        // Weapons are moved further left by half the icon width (36) and up by 0.3
                        // of it (21.6).
                        if (EquipmentData.IsWeapon(quest_.RewardItem))
                        {
                            dispPos.x += -REWARD_ICON_DISP_SIZE_X * 0.5f;
                            dispPos.y += -REWARD_ICON_DISP_SIZE_X * 0.3f;
                        }
                    }
                    else
                    {
                        rewardIcon_.SetItemID(GameConst.GOLD_ITEM_ID);
                        rewardIcon_.SetButtonUse(false);
                    }

                    rewardIcon_.SetPos(dispPos);
                    rewardIcon_.SetSize(dispSize);

                    // The icon's button uses the same rectangle as the icon, including the weapon
                    // offset.
                    rewardIcon_.SetButtonPos(dispPos);
                    rewardIcon_.SetButtonSize(dispSize);
				}

				// Runs every frame regardless of visibility, matching SetupClearIconDisp.
				rewardIcon_.Update();
			}
		}

        /// <summary>
        /// Called once from Init; the parser is used only while the reward line is built.
        /// </summary>
        private void CreateTagParser()
        {
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }

        /// <summary>
        /// Safe to call twice because the reference is cleared after PreDestroy.
        /// </summary>
        private void DestroyTagParser()
        {
            if (parser_ != null)
            {
                parser_.PreDestroy();
                parser_ = null;
            }
        }
    }
}
