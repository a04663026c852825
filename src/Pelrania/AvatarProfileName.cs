/*
 * Runs a single name-entry field for the avatar profile: one tappable button with a message
 * control laid over it that shows the player name, plus a left-aligned title label above it.
 * Create registers the static build lists with UIMng and looks the controls up by name into
 * per-item info structs. Destroy runs Term to unregister those lists before the GameObject is
 * removed. The owner pushes visibility and operability through SetDisp and SetOperate, then calls
 * ManualUpdate each frame. ManualUpdate trims the name, lays the controls out from the current
 * resolution, and redraws text only when the text or the canvas size has changed.
 */
using UnityEngine;
using System.Text;

namespace Pelrania
{
	//
	// アバタープロフィール名前クラス.
	//
	public class AvatarProfileName : MonoBehaviour
	{
		//
		// ボタンID.
		//
		public enum BTN_ID
		{
			/// <summary>
			/// Also the index into btnInfoes_ and into the parallel g_infoList and g_msgInfoList,
			/// which must hold their entries in this order.
			/// </summary>
			FORM,
			NUM,
		}

		/// <summary>
		/// The button and its message use different z values, so the name text sits at a separate
		/// depth from the button frame; keep MSG_POS_Z distinct from BTN_POS_Z.
		/// </summary>
		private const float		BTN_POS_Z = -16.02f;				// ボタン座標Z(16.0:UIカメラ+0.01:UI準備).
		private const float		MSG_POS_Z = -16.04f;				// メッセージ座標Z(16.0:UIカメラ+0.04:UI準備+描画優先+).
		private const float		MAN_MSG_POS_Z = -16.04f;			// 手動メッセージ座標Z(16.0:UIカメラ+0.04:UI準備+描画優先+).
		/// <summary>
		/// Fraction of screen width used for the button; with a width of 1080 and a resolution
		/// ratio of 1, the button is 810 wide.
		/// </summary>
		private const float		BTN_DISP_RATIO_X = 0.75f;			// お気に入りボタン表示用サイズX(パーセント).
		private const float		BTN_DISP_SIZE_Y = 64.0f;			// お気に入りボタン表示用サイズY.
		private const float		BNR_BTN_DISP_RATIO_X = 0.7f;		// バナーお気に入りボタン表示用サイズX(パーセント).
		private const float		BNR_BTN_DISP_SIZE_Y = 56.0f;		// バナーお気に入りボタン表示用サイズY.
		/// <summary>
		/// The name is drawn on a canvas this tall and then scaled to the button height; see
		/// SetupButtonDisp.
		/// </summary>
		private const float		MSG_RES_SIZE_Y = 64.0f;				// メッセージ解像度サイズY.
		private const float		MSG_DISP_MARGIN_RATIO_X = 0.05f;	// メッセージ表示用余白X(パーセント).

		/// <summary>
		/// Fraction of screen width used for the title; it also fixes the title's left edge at
		/// minus half of this width.
		/// </summary>
		private const float		MAN_MSG_DISP_RATIO_X = 0.8f;		// 手動メッセージ表示用サイズX(パーセント).

		private const float		MAN_MSG_TITLE_DISP_SIZE_Y = 36.0f;	// 手動メッセージ：タイトルの表示サイズY.
		private const float		MAN_MSG_TITLE_DISP_MARGIN_Y = 8.0f;	// 手動メッセージ：タイトルの下余白Y.
		/// <summary>
		/// Title canvas height; the scale is the title's display height divided by this value, so
		/// 36/32 = 1.125 when the resolution ratio and dpi ratio are both 1.
		/// </summary>
		private const float		MAN_MSG_RES_SIZE_Y = 32.0f;			// 手動メッセージ：解像度サイズY.


		//
		// ボタン情報構造体.
		//
		private struct BtnInfo
		{
			/// <summary>
			/// Per-button flag that is ANDed with the field-wide isDisp_ to give the button's
			/// effective visibility.
			/// </summary>
			public bool isDisp;										// 非表示はfalse.
			/// <summary>
			/// ANDed with isOperate_ and applied through SetInput in SetupButtonDisp.
			/// </summary>
			public bool isOperate;									// 操作不可はfalse.
			public bool isPress;									// 押下された.
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl msgCtrl;
			/// <summary>
			/// msgText and msgCanvasSize hold the untruncated text and the canvas size from the
			/// last redraw; SetupButtonDisp redraws only when either of them differs.
			/// </summary>
			public string msgText;
			public Vector2 msgCanvasSize;

			//
			// コンストラクタ.
			//
			public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				msgCtrl = null;
				msgText = string.Empty;
				msgCanvasSize = Vector2.zero;
			}
		};

		//
		// 手動メッセージID.
		//
		public enum MAN_MSG_ID
		{
			/// <summary>
			/// Index into manMsgInfoes_ and into g_manMsgInfoList.
			/// </summary>
			TITLE,																// タイトル.
			NUM,
		}

		//
		// メッセージ情報構造体.
		//
		private struct MsgInfo
		{
			public bool isDisp;												// 非表示はfalse.
			public UIMessageCtrl msgCtrl;
			/// <summary>
			/// Holds the full title text set by Init, so each re-truncation starts from the whole
			/// string and not from an already shortened one.
			/// </summary>
			public string msgText;
			public Vector2 msgCanvasSize;

			//
			// コンストラクタ.
			//
			public MsgInfo( bool _isDisp )
			{
				isDisp = _isDisp;											// 非表示はfalse.
				msgCtrl = null;
				msgText = null;
				msgCanvasSize = Vector2.zero;
			}
		};

		/// <summary>
		/// Init clears this to empty, so a value stored on the component does not survive Create.
		/// </summary>
		[SerializeField]
		private string						playerName_ = string.Empty;		// プレイヤー名前.
		private	bool						isDisp_;						// 非表示はfalse.
		private	bool						isOperate_;						// 入力不可はfalse.
		public	bool						isFaceNo = false;				// 顔指定設定をした.
		public	int							faceNo = 0;						// 顔指定番号設定値.
		public	string						faceData = string.Empty;		// カスタム顔設定値.
		/// <summary>
		/// Uncommitted IME text; it is drawn in gray after the name while inputting_ is true.
		/// </summary>
		private	string						inputtingText_ = string.Empty;	//	入力中の文字.
		private	bool						inputting_;						//	文字入力中か.
		private	BtnInfo[]					btnInfoes_;
		private	MsgInfo[]					manMsgInfoes_;

		// ボタン情報リスト.
		private static UIWindowButtonBuildInfo[]	g_infoList =
		{
			//                                           名前,            座標,                   サイズ
			new UIWindowButtonBuildInfo( "BtnNFrm",	Vector3.zero,	Vector2.zero,	GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01")
		};

		/// <summary>
		/// Applied only to the FORM message in Init.
		/// </summary>
		private static Color								g_msgColor = Color.black;
		private static UIMessageBuildInfo[]					g_msgInfoList =
		{
			//                                           名前,            座標,                   テキスト
			new UIMessageBuildInfo( "MsgNFrm",	Vector3.zero,	Vector2.zero,	string.Empty )
		};

		/// <summary>
		/// The title is drawn in white with a black edge.
		/// </summary>
		private static Color								g_manMsgColor = Color.white;
		private static Color								g_manMsgEdgeColor = Color.black;
		private static UIMessageBuildInfo[]					g_manMsgInfoList =
		{
			//                                                名前,         座標,                   テキスト
			new UIMessageBuildInfo( "MsgNMTit",	Vector3.zero,	Vector2.zero,	string.Empty )
		};


		//
		// 作る.
		//
		public static AvatarProfileName Create()
		{
			GameObject		gameObj = new GameObject( "AvatarProfileName_" );
			if ( gameObj != null ) {
				// If AddComponent yields null, the new GameObject is destroyed and null is
				// returned through profName.
				AvatarProfileName		profName = gameObj.AddComponent< AvatarProfileName >();
				if ( profName != null ) {
					// Init must run before any other member is used, because every loop depends on
					// the btnInfoes_ and manMsgInfoes_ arrays that it allocates.
					profName.Init();
				}
				else {
					Destroy( gameObj );
				}
				return profName;
			}
			return null;
		}

		//
		// 破棄する.
		//
		public static void Destroy( AvatarProfileName profName )
		{
			// A null argument is ignored.
			if ( profName != null ) {
				// Term runs first, while UIMng still holds the lists it unregisters.
				profName.Term();
				// The argument is a GameObject, so this call resolves to Unity's Object.Destroy
				// and does not recurse into this static overload.
				Destroy( profName.gameObject );
			}
		}


		//
		// 手動更新.
		//
		public void ManualUpdate()
		{
			// プレイヤー名の長さを制限する.
			LimitPlayerNameLength();

			// ボタン表示準備.
			SetupButtonDisp();
			// 手動メッセージ
			SetupManualMessageDisp();
		}

		//
		// UIの有効/無効を設定する.
		//
		public void SetUIEnable( bool isUIEnable )
		{
			// Enables or disables each button, its message and the title; an array that has not
			// been allocated is skipped.
			if ( btnInfoes_ != null ) {
				for ( int i = 0;i < (int)BTN_ID.NUM;i++ ) {
					UIWindowButtonCtrl		btnCtrl = btnInfoes_[ i ].btnCtrl;
					if ( btnCtrl != null ) {
						btnCtrl.SetEnable( isUIEnable );
					}
					UIMessageCtrl			msgCtrl = btnInfoes_[ i ].msgCtrl;
					if ( msgCtrl != null ) {
						msgCtrl.SetEnable( isUIEnable );
					}
				}
			}
			if ( manMsgInfoes_ != null ) {
				for ( int i = 0;i < (int)MAN_MSG_ID.NUM;i++ ) {
					UIMessageCtrl			msgCtrl = manMsgInfoes_[ i ].msgCtrl;
					if ( msgCtrl != null ) {
						msgCtrl.SetEnable( isUIEnable );
					}
				}
			}
		}

		//
		// 表示設定.
		//
		public void SetDisp( bool isDisp )
		{
			// Defaults to a non-immediate change.
			SetDisp( isDisp, false );
		}
		public void SetDisp( bool isDisp, bool isImmediately )
		{
			// Stored so that SetupButtonDisp and SetupManualMessageDisp reapply the same combined
			// flag each frame.
			isDisp_ = isDisp;

			if ( btnInfoes_ != null ) {
				for ( int i = 0;i < (int)BTN_ID.NUM;i++ ) {
					UIWindowButtonCtrl		btnCtrl = btnInfoes_[ i ].btnCtrl;
					if ( btnCtrl != null ) {
						// Effective visibility is the field flag AND the item flag, so an item
						// hidden through SetButtonDisp stays hidden even when the field is shown.
						btnCtrl.SetDisp( isDisp_ && btnInfoes_[ i ].isDisp, isImmediately );
					}
					UIMessageCtrl			msgCtrl = btnInfoes_[ i ].msgCtrl;
					if ( msgCtrl != null ) {
						msgCtrl.SetDisp( isDisp_ && btnInfoes_[ i ].isDisp, isImmediately );
					}
				}
			}
			if ( manMsgInfoes_ != null ) {
				for ( int i = 0;i < (int)MAN_MSG_ID.NUM;i++ ) {
					UIMessageCtrl			msgCtrl = manMsgInfoes_[ i ].msgCtrl;
					if ( msgCtrl != null ) {
						msgCtrl.SetDisp( isDisp_ && manMsgInfoes_[ i ].isDisp, isImmediately );
					}
				}
			}
		}

		//
		// 操作持続を設定する.
		//
		public void SetOperate( bool isOperate )
		{
			// Only stored here; it takes effect on the next ManualUpdate, through SetInput.
			isOperate_ = isOperate;
		}

		//
		// 操作中取得.
		//
		public bool IsOperating()
		{
			// True as soon as any found button control reports that it is being operated.
			if ( btnInfoes_ != null ) {
				for ( int i = 0;i < (int)BTN_ID.NUM;i++ ) {
					UIWindowButtonCtrl		btnCtrl = btnInfoes_[ i ].btnCtrl;
					if ( btnCtrl != null && btnCtrl.IsOperating() ) {
						return true;
					}
				}
			}
			return false;
		}

		//
		// ボタンだけ全部初期状態にする.
		//
		public void ResetAllButton()
		{
			// The scene calls this right after a FORM decide has been consumed.
			if ( btnInfoes_ != null ) {
				for ( int i = 0;i < (int)BTN_ID.NUM;i++ ) {
					UIWindowButtonCtrl		btnCtrl = btnInfoes_[ i ].btnCtrl;
					if ( btnCtrl != null ) {
						btnCtrl.Reset();
					}
				}
			}
		}

		//
		// ボタン表示設定.
		//
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			if ( btnInfoes_ != null ) {
				// Only the flag is set; it is applied on the next SetDisp or ManualUpdate. An id
				// at or above BTN_ID.NUM indexes past the array.
				btnInfoes_[ (int)id ].isDisp = isDisp;
			}
		}

		//
		// ボタン操作持続設定.
		//
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			if ( btnInfoes_ != null ) {
				btnInfoes_[ (int)id ].isOperate = isOperate;
			}
		}

		//
		// ボタン押下チェック.
		//
		public bool IsButtonDecide( BTN_ID id )
		{
			// True only when the array exists, the control was found and that control reports a
			// decide.
			if ( btnInfoes_ != null ) {
				UIWindowButtonCtrl		btnCtrl = btnInfoes_[ (int)id ].btnCtrl;
				if ( btnCtrl != null ) {
					if ( btnCtrl.IsDecide() == true ) {
						return true;
					}
				}
			}
			return false;
		}

		//
		// 手動メッセージ表示設定.
		//
		public void SetManualMessageDisp( MAN_MSG_ID id, bool isDisp )
		{
			if ( manMsgInfoes_ != null ) {
				// Flag only; it is applied on the next SetDisp or ManualUpdate.
				manMsgInfoes_[ (int)id ].isDisp = isDisp;
			}
		}


		//
		// プレイヤー名前の設定.
		//
		public void SetPlayerName( string playerName )
		{
			// Stored as given, even if null or too long; trimming happens on the next
			// LimitPlayerNameLength.
			playerName_ = playerName;
		}

		//
		// プレイヤー名前の取得.
		//
		public string GetPlayerName()
		{
			return playerName_;
		}

		/// <summary>
		/// プレイヤーネームの長さを制限します。
		/// </summary>
		public void LimitPlayerNameLength()
		{
			// Null or empty names are left as they are. Otherwise one character at a time is cut
			// from the end until solritor.Util.GetStrSjisLength reports 20 or less. For example,
			// if it reports 24 and the last characters count 2 each, two characters are removed.
			// The length > 0 guard stops the loop at an empty string.
			if (!string.IsNullOrEmpty(playerName_))
			{
				int length = playerName_.Length;
				while (solritor.Util.GetStrSjisLength(playerName_) > 20 && length > 0)
				{
					length--;
					playerName_ = playerName_.Substring(0, length);
				}
			}
		}


		//
		// 初期化.
		//
		private void Init()
		{
			// Starts hidden and operable; the owner shows the field through SetDisp.
			isDisp_ = false;													// 非表示はfalse.
			isOperate_ = true;													// 操作可はtrue.

			// ボタン情報リストを管理対象に追加.
			UIMng.GetInstance().AddWindowButtonList( g_infoList );
			// メッセージリストを管理対象に追加.
			UIMng.GetInstance().AddMessageList( g_msgInfoList );
			// 手動メッセージリストを管理対象に追加.
			UIMng.GetInstance().AddMessageList( g_manMsgInfoList );

			// ボタン準備.
			btnInfoes_ = new BtnInfo[ (int)BTN_ID.NUM ];
			// Controls are looked up by name after the Add calls above, so those calls must come
			// first; g_msgInfoList[i] is paired with g_infoList[i].
			for ( int i = 0;i < (int)BTN_ID.NUM;i++ ) {
				btnInfoes_[ i ] = new BtnInfo( true, true, false );
				UIWindowButtonCtrl		btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_infoList[ i ].name_ );
				UIMessageCtrl			msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( g_msgInfoList[ i ].name_ );
				
				btnInfoes_[ i ].btnCtrl = btnCtrl;
				btnInfoes_[ i ].msgCtrl = msgCtrl;

				// Only the FORM message is given black text.
				if ( msgCtrl != null && i == (int)BTN_ID.FORM ) {
					msgCtrl.SetColor( g_msgColor );
				}
			}

			// 手動メッセージ準備.
			manMsgInfoes_ = new MsgInfo[ (int)MAN_MSG_ID.NUM ];
			for ( int i = 0;i < (int)MAN_MSG_ID.NUM;i++ ) {
				// The title starts visible at item level, but is still subject to isDisp_.
				manMsgInfoes_[ i ] = new MsgInfo( true );

				UIMessageCtrl			msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( g_manMsgInfoList[ i ].name_ );
				if ( msgCtrl != null ) {
					manMsgInfoes_[ i ].msgCtrl = msgCtrl;
					msgCtrl.SetColor( g_manMsgColor );
					msgCtrl.SetEdgeColor( g_manMsgEdgeColor );
					msgCtrl.SetEdge( true );

					string					msg = string.Empty;
					switch ( (MAN_MSG_ID)i ) {
					case MAN_MSG_ID.TITLE:
						// The title text comes from a TextMng key. Left and bottom alignment keeps
						// the text growing upward from the point set in
						// GetManualMessageSuitableDispPos, which is above the button.
						msg = TextMng.GetTextObj( "MES_Prop_Name" ).GetDispText();
						msgCtrl.SetAlign( Message.AlignH.Left, Message.AlignV.Bottom );
						break;
					}
					// msgCanvasSize is still zero, so the first visible ManualUpdate re-truncates
					// and redraws the title.
					manMsgInfoes_[ i ].msgText = msg;
					msgCtrl.StartMessage( msg );
				}
			}

			playerName_ = string.Empty;
		}

		//
		// 終了.
		// ※管理対象から外したリソースの解放も行う.
		//
		private void Term()
		{
			// 手動メッセージ準備解放.
			if ( manMsgInfoes_ != null ) {
				// The arrays are dropped so that later calls on this instance do nothing.
				manMsgInfoes_ = null;
			}
			// ボタン準備解放.
			if ( btnInfoes_ != null ) {
				btnInfoes_ = null;
			}

			// 手動メッセージリストを管理対象から外す.
			UIMng.GetInstance().DeleteMessageList( g_manMsgInfoList );
			// メッセージリストを管理対象から外す.
			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );
			// ボタン情報リストを管理対象から外す.
			UIMng.GetInstance().DeleteWindowButtonList( g_infoList );
		}

		//
		// ボタン表示準備.
		//
		private void SetupButtonDisp()
		{
			if ( btnInfoes_ == null ) {
				return;
			}

			for ( int i = 0;i < (int)BTN_ID.NUM;i++ ) {
				UIWindowButtonCtrl			btnCtrl = btnInfoes_[ i ].btnCtrl;
				UIMessageCtrl				msgCtrl = btnInfoes_[ i ].msgCtrl;
				// Items without a message control are skipped entirely.
				if ( msgCtrl == null ) {
					continue;
				}

				bool						isDisp = isDisp_ && btnInfoes_[ i ].isDisp;
				bool						isOperate = isOperate_ && btnInfoes_[ i ].isOperate;

				// ボタン表示.
				btnCtrl.SetEnable( true );									// ★なぜか一度falseにしないと次のSetEnableが効かない...(2014/11/06現在).
				btnCtrl.SetDisp( isDisp );
				btnCtrl.SetInput( isOperate );

				// Position and size are recomputed every frame from the current resolution, so
				// they follow resolution changes.
				Vector3					suitableDispPos = GetButtonSuitableDispPos( (BTN_ID)i );
				Vector2					suitableDispSize = GetButtonSuitableDispSize( (BTN_ID)i );
				btnCtrl.SetPos( suitableDispPos );
				btnCtrl.SetSize( suitableDispSize );

				// メッセージ表示.
				Vector3					msgSuitableDispPos = GetMessageSuitableDispPos( (BTN_ID)i );
				Vector2					msgSuitableDispSize = GetMessageSuitableDispSize( (BTN_ID)i );
				// The scale maps the 64-high canvas onto the button height, so the canvas height
				// always equals MSG_RES_SIZE_Y. Example: width 1080, resolution ratio 1 and dpi
				// ratio 2 give a size of 810x128, a scale of 2 and a canvas of 405x64.
				float					msgSuitableDispGenScale = msgSuitableDispSize.y / MSG_RES_SIZE_Y;
				Vector2					msgSuitableCanvasSize = msgSuitableDispSize / msgSuitableDispGenScale;
				msgCtrl.SetEnable( true );									// ★なぜか一度falseにしないと次のSetEnableが効かない...(2014/11/06現在).
				msgCtrl.SetDisp( isDisp && playerName_ != null );
				msgCtrl.SetPos( msgSuitableDispPos );
				msgCtrl.SetScale( new Vector3( msgSuitableDispGenScale, msgSuitableDispGenScale, 1.0f ) );

				if ( isDisp ) {
					string msg = null;
					switch ( (BTN_ID)i ) {
					case BTN_ID.FORM:
						msg = playerName_ != null ? playerName_ : string.Empty;

						if ( inputting )
						{
							// 黒カーソルを使うと明るい背景でカーソルが見えない場合があるので、
							// 薄い灰色で点滅させるように変更。
							bool on = (UnityEngine.Time.frameCount % 60 < 30);
							// The cursor is shown for 30 of every 60 frames. At frame 95, 95 % 60
							// = 35, so the underscore is wrapped in the Transparency color tag.
							// The IME text is drawn in DimGray between the name and the cursor.
							msg += $"<color=DimGray>{inputtingText_}</color>" +(!on ? "<color=Transparency>" : string.Empty) + "_" +(!on ? "</color>" : string.Empty);
						}

						break;
					}

					// While inputting, the cursor tag changes every 30 frames, which changes msg
					// and forces a redraw.
					if ( msg != btnInfoes_[ i ].msgText || msgSuitableCanvasSize != btnInfoes_[ i ].msgCanvasSize ) {
						switch ( (BTN_ID)i ) {
						case BTN_ID.FORM:
						{
							StringBuilder			drawMsg = new StringBuilder();
							var font = msgCtrl.GetMessage().GetFont();
							// An empty name counts as zero width without asking the font.
							float					msgDrawLength = !string.IsNullOrEmpty(msg) ? font.GetStringDrawLength( msg ) : 0.0f;
							// The allowed width is 90% of the canvas; a 405-wide canvas allows
							// 364.5, and longer text is shortened by GetSizeReducedString.
							float					allowedMsgDrawLength = msgSuitableCanvasSize.x * 0.9f;
							drawMsg.Length = 0;
							if ( msgDrawLength > allowedMsgDrawLength ) {
								drawMsg.Append( TimelineDataHelper.GetSizeReducedString( msg, msgDrawLength, allowedMsgDrawLength ) );
							}
							else {
								drawMsg.Append( msg );
							}
							msgCtrl.StartMessage( drawMsg.ToString() );

							break;
						}
						}
						// The untruncated msg is cached, so the next frame compares like with
						// like.
						btnInfoes_[ i ].msgText = msg;
						btnInfoes_[ i ].msgCanvasSize = msgSuitableCanvasSize;
					}
				}
			}
		}

		//
		// 手動メッセージ表示準備.
		//
		private void SetupManualMessageDisp()
		{
			if ( manMsgInfoes_ == null ) {
				return;
			}

			for ( int i = 0;i < (int)MAN_MSG_ID.NUM;i++ ) {
				UIMessageCtrl				msgCtrl = manMsgInfoes_[ i ].msgCtrl;
				if ( msgCtrl == null ) {
					continue;
				}

				bool						isDisp = isDisp_ && manMsgInfoes_[ i ].isDisp;

				// 手動メッセージ表示.
				msgCtrl.SetEnable( true );									// ★なぜか一度falseにしないと次のSetEnableが効かない...(2014/11/06現在).
				msgCtrl.SetDisp( isDisp );

				Vector3						suitableDispPos = GetManualMessageSuitableDispPos( (MAN_MSG_ID)i );
				Vector2						suitableDispSize = GetManualMessageSuitableDispSize( (MAN_MSG_ID)i );
				// Title scale is display height / 32. With resolution ratio and dpi ratio 1 this
				// is 36/32 = 1.125; a width of 0.8 × 1080 = 864 then gives a canvas of 768x32.
				float 						msgSuitableDispGenScale = suitableDispSize.y / MAN_MSG_RES_SIZE_Y;
				Vector2						msgSuitableCanvasSize = suitableDispSize / msgSuitableDispGenScale;

				msgCtrl.SetPos( suitableDispPos );
				msgCtrl.SetScale( new Vector3( msgSuitableDispGenScale, msgSuitableDispGenScale, 1.0f ) );

				// 横に長すぎたら情報無くす.
				if ( isDisp ) {
					// The title is redrawn only when the canvas size changes, and is always
					// shortened from the full msgText.
					if ( msgSuitableCanvasSize != manMsgInfoes_[ i ].msgCanvasSize ) {
						string				msg = manMsgInfoes_[ i ].msgText;
						solritor.Font font = msgCtrl.GetMessage().GetFont();
						Vector2				drawRect = font.GetStringDrawSize( msg );
						// Unlike the name, the title is shortened to the full canvas width, with
						// no 90% margin.
						msg = TimelineDataHelper.GetSizeReducedString( msg, drawRect.x, msgSuitableCanvasSize.x );
						msgCtrl.StartMessage( msg );
						manMsgInfoes_[ i ].msgCanvasSize = msgSuitableCanvasSize;
					}
				}
			}
		}

		//
		// 適したボタン表示座標を取得する.
		//
		private Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			Vector2		resolution = GameConst.GetResolution();	// 解像度取得.
			float		resolutionRatio = GameConst.GetResolutionRatio();
			Vector3		suitableDispPos = Vector3.zero;
			switch ( id ) {
			case BTN_ID.FORM:
				suitableDispPos.x = 0;
				// Centered horizontally; y is a quarter of the resolution height divided by the
				// ratio, so a height of 1920 at ratio 1 gives 480.
				suitableDispPos.y = ( resolution.y * 0.25f ) / resolutionRatio;
				break;
			}
			suitableDispPos.z = BTN_POS_Z;

			return suitableDispPos;
		}

		//
		// 適したボタン表示サイズを取得する.
		//
		private Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2		resolution = GameConst.GetResolution();	// 解像度取得.
			float		resolutionRatio = GameConst.GetResolutionRatio();
			float		dpiRatio = GameConst.GetDpiRatio();
			Vector2		suitableDispSize = Vector2.zero;
			switch ( id ) {
			case BTN_ID.FORM:
				suitableDispSize.x = ( resolution.x * BTN_DISP_RATIO_X ) / resolutionRatio;
				// The height is a fixed 64 scaled by dpiRatio / resolutionRatio, while the width
				// follows the screen width.
				suitableDispSize.y = BTN_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				break;
			}

			return suitableDispSize;
		}

		//
		// 適したメッセージ表示座標を取得する.
		//
		private Vector3 GetMessageSuitableDispPos( BTN_ID id )
		{
			// Same x and y as the button, but with the message depth.
			Vector3		suitableDispPos = GetButtonSuitableDispPos( id );
			suitableDispPos.z = MSG_POS_Z;

			return suitableDispPos;
		}

		//
		// 適したメッセージ表示サイズを取得する.
		//
		private Vector2 GetMessageSuitableDispSize( BTN_ID id )
		{
			// The message fills exactly the button's rectangle.
			return GetButtonSuitableDispSize( id );
		}

		//
		// 適した手動メッセージ表示座標を取得する.
		//
		private Vector3 GetManualMessageSuitableDispPos( MAN_MSG_ID id )
		{
			Vector2		resolution = GameConst.GetResolution();	// 解像度取得.
			float		resolutionRatio = GameConst.GetResolutionRatio();
			float		dpiRatio = GameConst.GetDpiRatio();
			Vector3		suitableDispPos;
			Vector3		formDispPos;
			Vector2		formDispSize;

			formDispPos = GetButtonSuitableDispPos( BTN_ID.FORM );
			formDispSize = GetButtonSuitableDispSize( BTN_ID.FORM );
			// Left edge of a region that is 80% of the screen wide and centered on 0; a width of
			// 1080 gives -432, matching the title's left alignment.
			suitableDispPos.x = ( resolution.x * MAN_MSG_DISP_RATIO_X ) * -0.5f / resolutionRatio;
			// The title's bottom sits above the top of the button plus a margin: 480 + 32 + 8 =
			// 520 at a 1080x1920 resolution with both ratios at 1.
			suitableDispPos.y = formDispPos.y + ( formDispSize.y * 0.5f ) + ( MAN_MSG_TITLE_DISP_MARGIN_Y / resolutionRatio * dpiRatio );

			suitableDispPos.z = MAN_MSG_POS_Z;

			return suitableDispPos;
		}

		//
		// 適した手動メッセージ表示サイズを取得する.
		//
		private Vector2 GetManualMessageSuitableDispSize( MAN_MSG_ID id )
		{
			Vector2		resolution = GameConst.GetResolution();	// 解像度取得.
			float		resolutionRatio = GameConst.GetResolutionRatio();
			float		dpiRatio = GameConst.GetDpiRatio();
			Vector2		suitableDispSize;

			suitableDispSize.x = resolution.x * MAN_MSG_DISP_RATIO_X / resolutionRatio;

			switch ( id ) {
			case MAN_MSG_ID.TITLE:
			// Any id falls back to the title height.
			default:
				suitableDispSize.y = MAN_MSG_TITLE_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				break;
			}

			return suitableDispSize;
		}

		//
		// プロパティ.
		//
		public bool inputting
		{
			// SetupButtonDisp reads this to decide whether to append the IME text and the cursor.
			get { return inputting_; }
			set { inputting_ = value; }
		}
		public string inputtingText
		{
			get { return inputtingText_; }
			set { inputtingText_ = value; }
		}
	}

} // namespace Pelrania
