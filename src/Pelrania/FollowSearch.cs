/*
 * Builds and drives a search bar made of two button/message control pairs registered with UIMng:
 * an input frame that shows the search name and a banner that shows a fixed label. Create makes a
 * host GameObject, adds this component and runs Init, which registers the build info, finds each
 * control by name and parents it to a separate base_ object. Destroy runs Term and then destroys
 * the host. The caller must call ManualUpdate every frame, because only there are the per-button
 * flags combined with isDisp_ and isOperate_ and pushed to the controls with layout and text. Text
 * is redrawn only when the composed string or the message size changes.
 */
using System;
using System.Text;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 検索.
	/// </summary>
	public class FollowSearch : MonoBehaviour
	{
        // 定数定義.
        private const float BTN_POS_Z = -17.16f;
        private const float BNR_POS_Z = -17.14f;
        private const float MSG_POS_Z = -17.18f;
		private const float BASE_DISP_SIZE_X = 256.0f;
		/// <summary>
		/// Base bar height before GetSuitableDispSize divides it by the resolution ratio and
		/// multiplies it by the DPI and screen-inch factors.
		/// </summary>
		private const float BASE_DISP_SIZE_Y = 96.0f;
		/// <summary>
		/// Caps the bar height at this fraction of the bar width. For example, a width of 540 caps
		/// the height at 108.
		/// </summary>
		private const float ITEM_ICON_DISP_RATIO_MAX_X = 0.2f;
		private const float ITEM_ICON_DISP_OFS_RATIO_X = 0.55f;
		/// <summary>
		/// Vertical offset of the form button from the bar centre, as a fraction of bar height. At
		/// zero both share the same y.
		/// </summary>
		private const float ITEM_ICON_DISP_OFS_RATIO_Y = 0.000f;
		private const float ITEM_ICON_DISP_SIZE_RATIO_X = 0.75f;
		private const float ITEM_ICON_DISP_SIZE_RATIO_Y = 0.75f;
		/// <summary>
		/// Reference height for the form message. The message scale is the button height divided by
		/// this value.
		/// </summary>
		private const float BTN_MSG_RES_SIZE_Y = 64.0f;
		/// <summary>
		/// The form button is 60% as tall as the bar.
		/// </summary>
		private const float BTN_DISP_SIZE_RATIO_Y = 0.6f;
		/// <summary>
		/// Reference height for the banner message scale, used in the same way as
		/// BTN_MSG_RES_SIZE_Y.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 112.0f;
		private const float MSG_DISP_MARGIN_RATIO_X = 0.05f;

		/// <summary>
		/// ボタンID.
		/// </summary>
		public enum BTN_ID
		{
			/// <summary>
			/// Values index btnInfoes_, g_winInfoList and g_msgInfoList, so the entry order must
			/// match those arrays. NUM is the count and must stay last.
			/// </summary>
			FORM = 0,
			BANNER,
			NUM
		}

		/// <summary>
		/// ボタン情報.
		/// </summary>
		private struct BtnInfo
		{
			/// <summary>
			/// isDisp, isOperate and isPress are per-button requests. SetupButtonDisp ANDs the
			/// first two with isDisp_ and isOperate_, and isPress forces the focus animation.
			/// </summary>
			public bool isDisp;
			public bool isOperate;
			public bool isPress;
			
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl msgCtrl;
			/// <summary>
			/// Message size used for the last text draw. A different size forces a redraw even when
			/// the text is unchanged.
			/// </summary>
			public Vector2 msgDrawSize;

			/// <summary>
			/// The controls start null and are filled in by Init.
			/// </summary>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				msgCtrl = null;
				msgDrawSize = Vector2.zero;	
			}
		};

		// メンバ変数.
		private bool			isDisp_;
		private bool    		isOperate_;
		private TextTagParser	parser_;
		private GameObject		base_;
		private BtnInfo[]		btnInfoes_;

		[SerializeField]
		private string			searchName_ = string.Empty;
		/// <summary>
		/// Composed string drawn on the last update. SetupButtonDisp compares against it to skip
		/// redrawing unchanged text.
		/// </summary>
		private string          msgSearchName_ = string.Empty;

		/// <summary>
		/// While true, the drawn text appends inputtingText_ in dim grey and a blinking underscore
		/// cursor.
		/// </summary>
		private bool			inputting_;
		private string			inputtingText_ = string.Empty;
		
		// プロパティ.
		public bool inputting
		{
			get { return inputting_; }
			set { inputting_ = value; }
		}
		public string inputtingText
		{
			get { return inputtingText_; }
			set { inputtingText_ = value; }
		}

		/// <summary>
		/// 生成.
		/// </summary>
		public static FollowSearch Create()
		{
			GameObject obj = new GameObject("FollowSearch_");
			if (obj != null) {
				FollowSearch search = obj.AddComponent<FollowSearch>();
				if (search != null) {
					// A null parent leaves base_ at the scene root instead of under the host
					// object.
					search.Init(null);
					return search;
				} else {
					// If AddComponent fails, the host object is destroyed so nothing is left
					// behind.
					UnityEngine.Object.Destroy(obj);
				}
			}
			return null;
		}

		/// <summary>
		/// 破棄.
		/// </summary>
		public static void Destroy(FollowSearch search)
		{
			if (search != null) {
				// Term runs first, so the UIMng controls and base_ are released before the host
				// object goes away.
				search.Term();
				UnityEngine.Object.Destroy(search.gameObject);
			}
		}

        /// <summary>
        /// ウインドウボタン生成情報.
        /// </summary>
        static private UIWindowButtonBuildInfo[] g_winInfoList =
        {
            new UIWindowButtonBuildInfo("WinFolSFrm", Vector3.zero, Vector2.zero, GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("WinFolSBnr", Vector3.zero, Vector2.zero, GameConst.CommonListBarUvs   , false, 0, 0, 0, "common/button_01", string.Empty),
        };

        /// <summary>
        /// メッセージカラー.
        /// </summary>
        static private Color g_msgColor = Color.black;

        /// <summary>
        /// メッセージ生成情報.
        /// </summary>
        static private UIMessageBuildInfo[] g_msgInfoList =
        {
            new UIMessageBuildInfo("MsgFolSFrm", Vector3.zero, Vector2.one, null),
            new UIMessageBuildInfo("MsgFolSBnr", Vector3.zero, Vector2.one, null),
        };

		/// <summary>
		/// 更新.
		/// </summary>
		public void ManualUpdate()
		{
            // The name is trimmed first, so the text composed in SetupButtonDisp always uses the
            // limited name.
            LimitSearchNameLength();
            SetupButtonDisp();
        }

		/// <summary>
		/// GameObject取得.
		/// </summary>
		public GameObject GetGameObject()
		{
			return base_;
		}

		/// <summary>
		/// UI反応状態を設定.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			// Takes effect only until the next ManualUpdate, because SetupButtonDisp calls
			// SetEnable(true) on both controls every update.
			if (btnInfoes_ != null) {
                for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    UIMessageCtrl      msgCtrl = btnInfoes_[i].msgCtrl;
					if (btnCtrl != null) {
                        btnCtrl.SetEnable(isUIEnable);
					}
					if (msgCtrl != null) {
                        msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		/// <summary>
		/// 表示状態を設定.
		/// </summary>
		public void SetDisp(bool isDisp)
		{
            // Defaults to a non-immediate change.
            SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示状態を設定(即時でも良いか指定).
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			// The value is pushed to all controls now, ignoring the per-button isDisp. The next
			// ManualUpdate reapplies it combined with those flags.
			this.isDisp_ = isDisp;
			if (btnInfoes_ != null) {
                for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    UIMessageCtrl      msgCtrl = btnInfoes_[i].msgCtrl;
					if (btnCtrl != null) {
                        btnCtrl.SetDisp(isDisp_, isImmediately);
					}
					if (msgCtrl != null) {
                        msgCtrl.SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		/// <summary>
		/// 操作可能状態を設定.
		/// </summary>
		public void SetOperate(bool isOperate)
		{
			// Stored only. SetupButtonDisp applies it on the next update.
			this.isOperate_ = isOperate;
		}

		/// <summary>
		/// 操作中かどうか.
		/// </summary>
		public bool IsOperating()
		{
			// Returns true as soon as any button control reports that it is operating.
			if (btnInfoes_ != null) {
                for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null && btnCtrl.IsOperating()) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// リセットする.
		/// </summary>
		public void ResetAllButton()
		{
			if (btnInfoes_ != null) {
                for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null) {
						btnCtrl.Reset();
					}
				}
			}
		}

		/// <summary>
		/// ボタンの表示状態を設定.
		/// </summary>
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			if (btnInfoes_ != null) {
				// id must be FORM or BANNER. NUM would index past the array.
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		/// <summary>
		/// ボタンの操作可能状態を設定.
		/// </summary>
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			if (btnInfoes_ != null) {
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		/// <summary>
		/// ボタンの押し状態を設定.
		/// </summary>
		public void SetButtonPress(BTN_ID id, bool isPress)
		{
			if (btnInfoes_ != null) {
				// A press flag shows the focus animation on FORM. SetupButtonDisp ignores it for
				// BANNER.
				btnInfoes_[(int)id].isPress = isPress;
			}
		}

		/// <summary>
		/// ボタンが押されたか.
		/// </summary>
		public bool IsButtonDecide(BTN_ID id)
		{
			if (btnInfoes_ != null) {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				// SetupButtonDisp resets BANNER once it reports a decision. Check BANNER before
				// calling ManualUpdate in the same frame.
				if (btnCtrl != null && btnCtrl.IsDecide()) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 検索名をセット.
		/// </summary>
		public void SetSearchName(string searchName)
		{
			// The value is not trimmed here. The next ManualUpdate limits its length.
			this.searchName_ = searchName;
		}

		/// <summary>
		/// 検索名を取得.
		/// </summary>
		public string GetSearchName()
		{
			return searchName_;
		}

		/// <summary>
		/// 検索名の文字数を制限.
		/// </summary>
		public void LimitSearchNameLength()
		{
			// Each pass drops the last character and measures again with GetStrSjisLength until
			// the measure is 20 or less.
			if (!string.IsNullOrEmpty(searchName_)) {
				int len = searchName_.Length;
				while (true) {
					int sjisLen = solritor.Util.GetStrSjisLength(searchName_);
					// The len check ends the loop once the string is empty, even if the measure
					// never falls to 20.
					if (sjisLen <= 20 || len <= 0) {
						break;
					} else {
						len--;
						searchName_ = searchName_.Substring(0, len);
					}
				}
			}
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init(GameObject parentObj)
		{
			isDisp_  = false;
			// base_ is a separate object that holds the controls. Term destroys it apart from the
			// host object.
			base_    = new GameObject("FollowSearch");
			solritor.Debug.Assert(base_);
			if (parentObj != null) {
                base_.transform.parent = parentObj.transform;
			}
			// The whole build lists are registered before each control is added and looked up by
			// name below.
			UIMng.GetInstance().AddWindowButtonList(g_winInfoList);
			UIMng.GetInstance().AddMessageList(g_msgInfoList);

			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			solritor.Debug.Assert(btnInfoes_ != null);
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				btnInfoes_[i] = new BtnInfo(true, true, false);
				UIMng.GetInstance().AddWindowButton(g_winInfoList[i]);
                // The lookup is by name, so the names in the build info must be unique. The cast
                // throws if a control of another type carries that name.
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_winInfoList[i].name_);
                btnInfoes_[i].btnCtrl = btnCtrl;
				UIMng.GetInstance().AddMessage(g_msgInfoList[i]);
                UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
                btnInfoes_[i].msgCtrl = msgCtrl;
				if (msgCtrl != null) {
                    // The text colour is set once here and not reapplied in updates.
                    msgCtrl.SetColor(g_msgColor);
				}
				if (base_ != null) {
					if (btnCtrl != null) {
						btnCtrl.SetParentGameObject(base_);
					}
					if (msgCtrl != null) {
						msgCtrl.SetParentGameObject(base_);
					}
				}
			}

			CreateTagParser();
			// An empty msgSearchName_ together with a zero msgDrawSize makes the first update draw
			// both messages.
			searchName_    = string.Empty;
			msgSearchName_ = string.Empty;
		}

		/// <summary>
		/// 破棄.
		/// </summary>
		private void Term()
		{
			// タグパーサ破棄.
			DestroyTagParser();
			// コントロール破棄.
			if (btnInfoes_ != null) {
                // Releases in reverse index order, and the message before the button at each
                // index. Each control is detached before deletion, and the fields are nulled.
                for (int i = (int)BTN_ID.NUM-1; i >= 0; i--) {
					if (btnInfoes_[i].msgCtrl != null) {
						btnInfoes_[i].msgCtrl.SetParentGameObject(null);
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].msgCtrl);
						btnInfoes_[i].msgCtrl = null;
					}
					if (btnInfoes_[i].btnCtrl != null) {
						btnInfoes_[i].btnCtrl.SetParentGameObject(null);
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
						btnInfoes_[i].btnCtrl = null;
					}
				}
				btnInfoes_ = null;
			}
			if (base_ != null) {
				UnityEngine.Object.Destroy(base_);
				base_ = null;
			}
		}

        /// <summary>
        /// 適した表示座標を取得.
        /// </summary>
        public static Vector3 GetSuitableDispPos()
        {
            // Places the banner centre just under the top navigation bar, with the screen centre
            // as origin.
            Vector2 fromTopBarSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 bannerSize     = GetSuitableDispSize();
            Vector3 pos;
            Vector2 resolution = GameConst.GetResolution();
            float   scale      = GameConst.GetResolutionRatio();
            pos.x = 0.0f;
            // Example: a resolution height of 1920 and a ratio of 2 give 480. With a top bar 60
            // high and a banner 96 high, y = 480 - (60 + 48) = 372.
            pos.y = resolution.y / 2.0f / scale - (fromTopBarSize.y + bannerSize.y / 2.0f);
            pos.z = BNR_POS_Z;
            return pos;
        }
        
        /// <summary>
        /// 適した表示サイズを取得.
        /// </summary>
        public static Vector2 GetSuitableDispSize()
        {
            Vector2 size;
            float scale = GameConst.GetResolutionRatio();
			float dpiScale = GameConst.GetDpiRatio();
            // The bar spans the full screen width in scaled units.
            size.x = GameConst.GetResolution().x / scale;
            // Example: 96 / 2 × 1.5 = 72 before the screen-inch factor. It is then capped at 20%
            // of the width.
            size.y = BASE_DISP_SIZE_Y / scale * dpiScale;
			size.y *= GameConst.scaleByScreenInch;
			float itemIconSizeMax = size.x * ITEM_ICON_DISP_RATIO_MAX_X;
			if (size.y > itemIconSizeMax) {
				size.y = itemIconSizeMax;
			}
            return size;
        }

		/// <summary>
		/// ボタンに適した表示座標を取得.
		/// </summary>
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector3 pos = Vector3.zero;
			if (id == BTN_ID.FORM) {
				Vector3 barPos = GetSuitableDispPos();
				Vector2 barSize = GetSuitableDispSize();
				// The form sits 10% of the bar width right of the bar centre. Being 70% wide, it
				// spans from -0.25 to +0.45 of the bar width.
				pos.x = barPos.x + barSize.x * 0.1f;
				pos.y = barPos.y + barSize.y * ITEM_ICON_DISP_OFS_RATIO_Y;
				pos.z = BTN_POS_Z;
			} else if (id == BTN_ID.BANNER) {
				pos = GetSuitableDispPos();
			}
			return pos;
		}

		/// <summary>
		/// ボタンに適した表示サイズを取得.
		/// </summary>
		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 size = Vector2.zero;
			if (id == BTN_ID.FORM) {
				Vector2 refSize = GetSuitableDispSize();
				// 70% of the bar width and BTN_DISP_SIZE_RATIO_Y of its height. For a bar 72 high
				// the form is 43.2 high.
				size.x = refSize.x * 0.7f;
				size.y = refSize.y * BTN_DISP_SIZE_RATIO_Y;
			} else if (id == BTN_ID.BANNER) {
				size = GetSuitableDispSize();
			}
			return size;
		}

        /// <summary>
        /// ボタンの表示をセットアップ.
        /// </summary>
        private void SetupButtonDisp()
        {
			// Does nothing before Init or after Term.
			if (btnInfoes_ == null) {
				return;
			}

			string fullname = string.Empty;
			if (inputting_) {
				// The cursor is visible for 30 of every 60 frames. At frame 45, viewCursor is
				// false and the underscore is wrapped in a transparent colour tag. Either way the
				// string changes every 30 frames, which triggers a redraw.
				bool viewCursor = (Time.frameCount % 60) < 30;
				fullname = searchName_ + "<color=DimGray>" + inputtingText_ + "</color>" + (!viewCursor ? "<color=Transparency>" : string.Empty) + "_" + (!viewCursor ? "</color>" : string.Empty);
			} else {
				fullname = searchName_;
			}

            for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                UIMessageCtrl      msgCtrl = btnInfoes_[i].msgCtrl;
                // Returns rather than skipping ahead. A missing control stops the later buttons
                // and leaves msgSearchName_ unchanged.
                if (btnCtrl == null || msgCtrl == null) {
                    return;
                }
                bool   btnIsDisp   = isDisp_    && btnInfoes_[i].isDisp;
                bool   btnIsOp     = isOperate_ && btnInfoes_[i].isOperate;
                // A button shows focus when UIMng has it focused or its press flag is set. The
                // banner never shows focus.
                bool   btnFocus    = UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[i].isPress;
                if (i == (int)BTN_ID.BANNER) {
                    btnFocus = false;
                }

                btnCtrl.SetEnable(true);
                btnCtrl.SetDisp(btnIsDisp);
                btnCtrl.SetInput(btnIsOp);
                Vector3 btnPos  = GetButtonSuitableDispPos((BTN_ID)i);
                Vector2 btnSize = GetButtonSuitableDispSize((BTN_ID)i);
                btnCtrl.SetPos(btnPos);
                btnCtrl.SetSize(btnSize);
                // The "off" animation slot is given the on-animation number while focused, which
                // switches the look.
                btnCtrl.SetOffAnimNo(btnFocus ? g_winInfoList[i].animNoOn_ : g_winInfoList[i].animNoOff_);
                // A banner decision is consumed here, so it is seen only by checks made before
                // this update.
                if (i == (int)BTN_ID.BANNER && btnCtrl.IsDecide()) {
                    btnCtrl.Reset();
                }
                
                // メッセージの表示設定.
                float msgScale = 1.0f;
                // Example: a form 43.2 high gives a scale of 43.2 / 64 = 0.675. msgSize is then
                // the button size in the message's unscaled units.
                if (i == (int)BTN_ID.FORM) {
                    msgScale = btnSize.y / BTN_MSG_RES_SIZE_Y;
                } else if (i == (int)BTN_ID.BANNER) {
                    msgScale = btnSize.y / MSG_RES_SIZE_Y;
                }
                // The message is centred on its button and placed at the message depth.
                Vector3 msgPos  = new Vector3(btnPos.x, btnPos.y, MSG_POS_Z);
                Vector2 msgSize = btnSize / msgScale;
                msgCtrl.SetEnable(true);
                msgCtrl.SetDisp(btnIsDisp);
                msgCtrl.SetPos(msgPos);
                msgCtrl.SetScale(new Vector3(msgScale, msgScale, 1.0f ));

                // メッセージの文字列はボタンの文字列をちょっと内側に設定する.
                if (fullname != msgSearchName_ || msgSize != btnInfoes_[i].msgDrawSize) {
                    StringBuilder builder = new StringBuilder();
                    TextObj textObj;
                    // メッセージのサイズが変わったときは再設定さす.
                    btnInfoes_[i].msgDrawSize = msgSize;
                    
                    solritor.Font font = msgCtrl.GetMessage().GetFont();
                    // Clears the previous drawing before redrawing, which also leaves the message
                    // blank when fullname is empty.
                    font.ClearDraw();
                    if (i == (int)BTN_ID.FORM) {
                        if (!string.IsNullOrEmpty(fullname)) {
                            // ボタンに入る大きさでなかったら長さを文字列の長さにあわせる.
                            float strSize = font.GetStringDrawLength(fullname);
                            float maxSize = msgSize.x * 0.9f;
                            builder.Length = 0;
                            if (strSize > maxSize) {
                                // The text is shrunk horizontally to fit 90% of the width.
                                // Example: a measured length of 300 against a maximum of 240 gives
                                // 80, producing "<size=80,100>" around the text.
                                int ratio = (int)(maxSize * 100.0f / strSize);
                                builder.Append("<size=");
                                builder.Append(ratio);
                                builder.Append(",100>");
                                builder.Append(fullname);
                                builder.Append("</size>");
                            } else {
                                builder.Append(fullname);
                            }
                            if (builder.Length > 0) {
                                string builderStr = builder.ToString();
                                Vector2 drawStrSize = font.GetStringDrawSize(builderStr);
                                // The offset of minus half the drawn size centres the string on
                                // the message origin.
                                font.DrawString(builderStr, drawStrSize * -0.5f, true);
                            }
                        }
                    } else if (i == (int)BTN_ID.BANNER) {
                        builder.Length = 0;
                        // The banner label is the first display text of a text-table entry.
                        textObj = TextMng.GetTextObj("MES_Follow_Search");
                        builder.Append(textObj.GetDispText(0));
                        if (builder.Length > 0) {
                            string builderStr = builder.ToString();
                            Vector2 drawStrSize = font.GetStringDrawSize(builderStr);
                            // The label's right edge sits 30% of the message width left of centre,
                            // and the label is centred vertically.
                            font.DrawString(builderStr, new Vector2((-drawStrSize.x) + msgSize.x * -0.3f, drawStrSize.y * -0.5f), true);
                        }
                    }
                }
            }
            // Saved after the loop so both buttons compared against the same previous string.
            msgSearchName_ = fullname;
        }

        /// <summary>
        /// タグパーサ生成.
        /// </summary>
        private void CreateTagParser()
        {
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }

        /// <summary>
        /// タグパーサ破棄.
        /// </summary>
        private void DestroyTagParser()
        {
            if (parser_ != null) {
				// The parser's PreDestroy runs before the reference is dropped.
				parser_.PreDestroy();
                parser_ = null;
            }
        }
	}
}
