/*
 * Builds and drives one shop item's decide button, which is a UI window button paired with a text
 * message, both registered with the UIMng singleton. The constructor registers the build templates
 * and creates one uniquely named control pair per BTN_ID. The setters only record flags, ratios,
 * type and text into BtnInfo and the base layout fields. Update then recomputes position, size,
 * animation numbers, colour and text from that state on every call and pushes the results to the
 * controls. PreDestroy must be called to delete the controls; afterwards btnInfoes_ is null and
 * every method does nothing.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
	/// <summary>
	/// 商品のボタン
	/// </summary>
	public class ShopStockItemButton : ShopPartsBase
	{
		// ボタンIDの列挙
		public enum BTN_ID
		{
			/// <summary>
			/// Used as an index into btnInfoes_, g_winInfoList and g_msgInfoList, so each template
			/// array needs an entry at every index below NUM.
			/// </summary>
			DECIDE,
			/// <summary>
			/// Count of buttons, not a real button; it sizes btnInfoes_ and bounds every loop, so
			/// it must stay last.
			/// </summary>
			NUM
		};

		// ボタン情報
		private struct BtnInfo
		{
			// コンストラクタ
			public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
			{
				// Init passes (true, true, false): the button is shown and operable by its own
				// flags, and not forced to look pressed.
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				msgCtrl = null;
				posRatio = Vector2.zero;
				sizeRatio = Vector2.zero;
				btnType = GameConst.CommonButtonType.Affirmative;
				text = string.Empty;
				// msgText and msgCanvasSize cache the last text and canvas size sent to the
				// message. Starting them empty and zero makes the first visible Update with a
				// non-zero size send the text.
				msgText = string.Empty;
				msgCanvasSize = Vector2.zero;
			}

			// 表示中フラグ
			public bool isDisp;

			// 操作中フラグ
			public bool isOperate;

			// 押し込み中フラグ
			public bool isPress;

			// UIウィンドウボタンコントローラー
			public UIWindowButtonCtrl btnCtrl;

			// UIメッセージコントローラー
			public UIMessageCtrl msgCtrl;

			// 位置の割合
			public Vector2 posRatio;

			// サイズの割合
			public Vector2 sizeRatio;

			// ボタンタイプ
			public GameConst.CommonButtonType btnType;

			// テキスト
			public string text;

			// 表示テキスト
			public string msgText;

			// メッセージのキャンバスサイズ
			public Vector2 msgCanvasSize;
		};

		// ボタンとメッセージの内側マージン（X軸）
		private const float BTN_INSIDE_MARGIN_X = 32.0f;

		// ボタンのメッセージリソースサイズ（Y軸）
		private const float BTN_MSG_RES_SIZE_Y = 56.0f;

		// ボタン情報
		private BtnInfo[] btnInfoes_;

		// 基準の表示位置
		private Vector3 baseDispPos_;

		// 基準の表示サイズ
		private Vector2 baseDispSize_;

		// 奥行を考慮する範囲
		private float dispRangeZ_;

		// 全体インデックス
		private static int totalIndex_ = 0;

		// コンストラクタ
		public ShopStockItemButton( GameObject parentObj )
		{
			// Controls are created here at once, so PreDestroy is needed to remove them from
			// UIMng.
			Init( parentObj );
		}




		// ウィンドウボタンの作成情報
		private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo( "WinSSIBDec", Vector3.zero, Vector2.zero,
							GameConst.CommonRoundButtonsUvs, true, 0, 1, 0, "common/button_01", string.Empty )	// 決定ボタン
		};

		// メッセージの作成情報
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo( "MsgSSIBDec", Vector3.zero, Vector2.one )	// 決定ボタン
		};


		//==============================================================================
		/**
		 * 事前破棄
		 */
		//==============================================================================
		public void PreDestroy()
		{
			// Term nulls btnInfoes_, so a second call finds nothing to delete.
			Term();
		}

		//==============================================================================
		/**
		 * 更新
		 */
		//==============================================================================
		public void Update()
		{
			// ボタンの表示
			SetupButtonDisp();
		}

		//==============================================================================
		/**
		 * UI有効フラグの設定
		 * @param isUIEnable : UI有効フラグ
		 */
		//==============================================================================
		public void SetUIEnable( bool isUIEnable )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// SetupButtonDisp calls SetEnable(true) on both controls every pass, so a false
				// set here lasts only until the next Update.
				for( int i = 0; i < (int)BTN_ID.NUM; i++ ){
					// ボタン情報を取得
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if( btnCtrl != null ){
						btnCtrl.SetEnable( isUIEnable );
					}
					if( msgCtrl != null ){
						msgCtrl.SetEnable( isUIEnable );
					}
				}
			}
		}

		//==============================================================================
		/**
		 * 表示フラグの設定
		 * @param isDisp : 表示フラグ
		 */
		//==============================================================================
		public override void SetDisp( bool isDisp )
		{
			// The default is an animated, not immediate, display change.
			SetDisp( isDisp, false );
		}

		//==============================================================================
		/**
		 * 表示フラグの設定
		 * @param isDisp : 表示フラグ
		 * @param isImmediately : 即時で補完完了するか？
		 */
		//==============================================================================
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			// 表示フラグを設定
			isDisp_ = isDisp;

			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				for( int i = 0; i < (int)BTN_ID.NUM; i++ ){
					// ボタン情報を取得
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if( btnCtrl != null ){
						// Uses only the part-wide flag. The next Update calls SetDisp again with
						// that flag ANDed with each button's own isDisp.
						btnCtrl.SetDisp( isDisp_, isImmediately );
					}
					if( msgCtrl != null ){
						msgCtrl.SetDisp( isDisp_, isImmediately );
					}
				}
			}
		}

		//==============================================================================
		/**
		 * 操作中か？
		 */
		//==============================================================================
		public bool IsOperating()
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				for( int i = 0; i < (int)BTN_ID.NUM; i++ ){
					// ボタン情報を取得
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if( btnCtrl != null ){
						// One operating button is enough to report the whole part as operating.
						if( btnCtrl.IsOperating() ){
							return true;
						}
					}
				}
			}
			return false;
		}

		//==============================================================================
		/**
		 * 全ボタンリセット
		 */
		//==============================================================================
		public void ResetAllButton()
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				for( int i = 0; i < (int)BTN_ID.NUM; i++ ){
					// ボタン情報を取得
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if( btnCtrl != null ){
						// Only the window buttons are reset; messages are left as they are.
						btnCtrl.Reset();
					}
				}
			}
		}

		//==============================================================================
		/**
		 * ボタンの表示を設定
		 * @param id : ボタンID
		 * @param isDisp : 表示フラグ
		 */
		//==============================================================================
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// 表示を設定
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		//==============================================================================
		/**
		 * ボタンの操作を設定
		 * @param id : ボタンID
		 * @param isOperate : 操作フラグ
		 */
		//==============================================================================
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// 操作を設定
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		//==============================================================================
		/**
		 * ボタンの押し込みを設定
		 * @param id : ボタンID
		 * @param isPress : 押し込みフラグ
		 */
		//==============================================================================
		public void SetButtonPress( BTN_ID id, bool isPress )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// 押し込みを設定
				btnInfoes_[(int)id].isPress = isPress;
			}
		}

		//==============================================================================
		/**
		 * ボタンの決定処理
		 * @param id : ボタンID
		 * @return 決定されたか？
		 */
		//==============================================================================
		public bool IsButtonDecide( BTN_ID id )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// ボタン情報を取得
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				if( btnCtrl != null ){
					// Returns false before Init completes, after Term, or when the control was not
					// found by name.
					if( btnCtrl.IsDecide() ){
						return true;
					}
				}
			}
			return false;
		}

		//==============================================================================
		/**
		 * ボタンの位置割合を設定
		 * @params id: ボタンID
		 * @params posRatio: 位置の割合
		 */
		//==============================================================================
		public void SetButtonPosRatio( BTN_ID id, Vector2 posRatio )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// 位置の割合を設定
				btnInfoes_[(int)id].posRatio = posRatio;
			}
		}

		//==============================================================================
		/**
		 * ボタンのサイズ割合を設定
		 * @params id: ボタンID
		 * @params sizeRatio: サイズの割合
		 */
		//==============================================================================
		public void SetButtonSizeRatio( BTN_ID id, Vector2 sizeRatio )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// サイズの割合を設定
				btnInfoes_[(int)id].sizeRatio = sizeRatio;
			}
		}

		//==============================================================================
		/**
		 * ボタンタイプを設定
		 * @params id: ボタンID
		 * @params btnType: ボタンタイプ
		 */
		//==============================================================================
		public void SetButtonType( BTN_ID id, GameConst.CommonButtonType btnType )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// ボタンタイプを設定
				btnInfoes_[(int)id].btnType = btnType;
			}
		}

		//==============================================================================
		/**
		 * テキストを設定
		 * @params id : ボタンID
		 * @params text : テキスト
		 */
		//==============================================================================
		public void SetButtonText( BTN_ID id, string text )
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// テキストを設定
				btnInfoes_[(int)id].text = text;
			}
		}

		//==============================================================================
		/**
		 * 初期化
		 * @param parentObj : 親となるゲームオブジェクト
		 */
		//==============================================================================
		private void Init( GameObject parentObj )
		{
			// 各種変数の初期化
			isDisp_ = false;
			// A zero base size yields zero-sized buttons until SetDispPos, SetDispSize and
			// SetDispRangeZ are called before Update.
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0.0f;

			// UIマネージャにウィンドウボタンを追加
			UIMng.GetInstance().AddWindowButtonList( g_winInfoList );

			// UIマネージャにメッセージを追加
			UIMng.GetInstance().AddMessageList( g_msgInfoList );

			// ボタン情報を作成
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			solritor.Debug.Assert( btnInfoes_ != null );
			for( int i = 0; i < (int)BTN_ID.NUM; i++ ){
				// インスタンス生成
				btnInfoes_[i] = new BtnInfo( true, true, false );

				// The static counter is shared by all instances and never reset. Each button gets
				// a new suffix such as "_0" then "_1", so SearchControlByName finds only this
				// instance's control.
				int totalIndex = totalIndex_++;

				// ウィンドウボタンを生成
				UIWindowButtonBuildInfo winInfo = g_winInfoList[i].Clone();
				// Cloning keeps the shared template's name unsuffixed, so later instances and Term
				// still see the base name.
				winInfo.name_ = g_winInfoList[i].name_ + "_" + totalIndex;
				UIMng.GetInstance().AddWindowButton( winInfo );
				UIWindowButtonCtrl btnCtrl
					= (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( winInfo.name_ );
				btnInfoes_[i].btnCtrl = btnCtrl;

				// メッセージを生成
				UIMessageBuildInfo msgInfo = g_msgInfoList[i].Clone();
				msgInfo.name_ = g_msgInfoList[i].name_ + "_" + totalIndex;
				UIMng.GetInstance().AddMessage( msgInfo );
				UIMessageCtrl msgCtrl
					= (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgInfo.name_ );
				btnInfoes_[i].msgCtrl = msgCtrl;

				// 親となるゲームオブジェクトがある場合はそこに配置
				if( parentObj != null ){
					// Parenting is applied only when a parent is given and the name lookup
					// returned a control.
					if( btnCtrl != null ){
						btnCtrl.SetParentGameObject( parentObj );
					}
					if( msgCtrl != null ){
						msgCtrl.SetParentGameObject( parentObj );
					}
				}
			}
		}

		//==============================================================================
		/**
		 * 終了
		 */
		//==============================================================================
		private void Term()
		{
			// ボタン情報にアクセス
			if( btnInfoes_ != null ){
				// Walks from the last index down to DECIDE. With NUM equal to 1 this runs once,
				// deleting the message before its button.
				for( int i = (int)BTN_ID.NUM - 1; i >= (int)BTN_ID.DECIDE; i-- ){
					// メッセージを破棄
					if( btnInfoes_[i].msgCtrl != null ){
						// The parent is cleared before deletion, and the field is nulled so no
						// later call can reach the deleted control.
						btnInfoes_[i].msgCtrl.SetParentGameObject( null );
						UIMng.GetInstance().DeleteControl( btnInfoes_[i].msgCtrl );
						btnInfoes_[i].msgCtrl = null;
					}

					// ウィンドウボタンを破棄
					if( btnInfoes_[i].btnCtrl != null ){
						btnInfoes_[i].btnCtrl.SetParentGameObject( null );
						UIMng.GetInstance().DeleteControl( btnInfoes_[i].btnCtrl );
						btnInfoes_[i].btnCtrl = null;
					}

					// 作成情報のリストから追加されたメッセージとボタンを破棄
					UIMessageCtrl listMsgCtrl
						= (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( g_msgInfoList[i].name_ );
					// Also deletes any control still registered under the unsuffixed template
					// names, as registered through the template lists added in Init.
					if( listMsgCtrl != null ){
						UIMng.GetInstance().DeleteControl( listMsgCtrl );
					}
					UIWindowButtonCtrl listBtnCtrl
						= (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_winInfoList[i].name_ );
					if( listBtnCtrl != null ){
						UIMng.GetInstance().DeleteControl( listBtnCtrl );
					}
				}
				// A null array turns every public method into a no-op and stops Term from running
				// twice.
				btnInfoes_ = null;
			}
		}

		//==============================================================================
		/**
		 * ボタンの適切な表示位置を取得
		 * @param id : ボタンID
		 * @return ボタンの適切な表示位置
		 */
		//==============================================================================
		private Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			Vector3 suitableDispPos;
			// Position equals the base position plus the base size times the ratio. For example,
			// base (100, 200, 10), size (400, 80) and posRatio (0.5, 0.25) give x = 300 and y =
			// 220. With dispRangeZ_ 4, z = 10 + 2 = 12.
			suitableDispPos.x = this.baseDispPos_.x + this.baseDispSize_.x * btnInfoes_[(int)id].posRatio.x;
			suitableDispPos.y = this.baseDispPos_.y + this.baseDispSize_.y * btnInfoes_[(int)id].posRatio.y;
			suitableDispPos.z = this.baseDispPos_.z + this.dispRangeZ_ * 0.5f;

			return suitableDispPos;
		}

		//==============================================================================
		/**
		 * ボタンの適切な表示サイズを取得
		 * @param id : ボタンID
		 * @return ボタンの適切な表示サイズ
		 */
		//==============================================================================
		private Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2 suitableDispSize;
			// Size is the base size scaled per axis. Base (400, 80) with sizeRatio (0.75, 1.4)
			// gives (300, 112).
			suitableDispSize.x = this.baseDispSize_.x * btnInfoes_[(int)id].sizeRatio.x;
			suitableDispSize.y = this.baseDispSize_.y * btnInfoes_[(int)id].sizeRatio.y;

			return suitableDispSize;
		}

		//==============================================================================
		/**
		 * メッセージの適切な表示位置を取得
		 * @param id : ボタンID
		 * @return メッセージの適切な表示位置
		 */
		//==============================================================================
		private Vector3 GetMessageSuitableDispPos( BTN_ID id )
		{
			Vector3 suitableDispPos = GetButtonSuitableDispPos(id);
			// Only z differs from the button. With base z 10 and range 4, the message sits at 12.4
			// against the button's 12, so the two never share a depth.
			suitableDispPos.z = this.baseDispPos_.z + this.dispRangeZ_ * 0.6f;

			return suitableDispPos;
		}

		//==============================================================================
		/**
		 * メッセージの適切な表示サイズ
		 * @param id : ボタンID
		 * @return メッセージの適切な表示サイズ
		 */
		//==============================================================================
		private Vector2 GetMessageSuitableDispSize( BTN_ID id )
		{
			Vector2 btnSuitableDispSize = GetButtonSuitableDispSize(id);
			Vector2 msgSuitableDispSize;
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// Width loses the inside margin on both sides, scaled by resolution and DPI. With both
			// ratios 1, a 300-wide button leaves 300 - 64 = 236.
			msgSuitableDispSize.x = btnSuitableDispSize.x - ( BTN_INSIDE_MARGIN_X * 2.0f / resRatio * dpiRatio );
			msgSuitableDispSize.y = btnSuitableDispSize.y;

			return msgSuitableDispSize;
		}

		//==============================================================================
		/**
		 * 表示位置を設定
		 * @param dispPos : 表示位置
		 */
		//==============================================================================
		public void SetDispPos( Vector3 dispPos )
		{
			// Stored only; it takes effect on the next Update.
			baseDispPos_ = dispPos;
		}

		//==============================================================================
		/**
		 * 表示サイズ
		 * @param dispSize : 表示サイズ
		 */
		//==============================================================================
		public void SetDispSize( Vector2 dispSize )
		{
			// Stored only; all button and message sizes are derived from it on the next Update.
			baseDispSize_ = dispSize;
		}

		//==============================================================================
		/**
		 * 奥行を考慮する範囲を設定
		 * @param dispRangeZ : 奥行を考慮する範囲
		 */
		//==============================================================================
		public void SetDispRangeZ( float dispRangeZ )
		{
			// The button uses half of this range and the message uses 0.6 of it, measured from the
			// base z.
			dispRangeZ_ = dispRangeZ;
		}

		//==============================================================================
		/**
		 * ボタンの表示
		 */
		//==============================================================================
		private void SetupButtonDisp()
		{
			// ボタン情報にアクセス
			if( btnInfoes_ == null ){
				// Nothing is laid out after Term.
				return;
			}
			for( int i = 0; i < (int)BTN_ID.NUM; i++ ){
				// ボタン情報を取得
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				if( btnCtrl == null || msgCtrl == null ){
					// A missing control ends the whole pass with return rather than moving on to
					// the next index.
					return;
				}
				// Visible only when both the part-wide flag set by SetDisp and this button's own
				// SetButtonDisp flag are true.
				bool isDisp = this.isDisp_ && btnInfoes_[i].isDisp;
				// isOperate_ is the part-wide flag from ShopPartsBase, combined with the
				// per-button SetButtonOperate flag.
				bool isOperate = this.isOperate_ && btnInfoes_[i].isOperate;
				// The button looks pressed while UIMng has it focused or while SetButtonPress
				// forces it.
				bool isPress = ( UIMng.GetInstance().GetFocusControl() == btnCtrl )
							|| btnInfoes_[i].isPress;

				// ボタンの設定
				btnCtrl.SetEnable( true );
				btnCtrl.SetDisp( isDisp );
				// Input follows the combined operate flag, so either flag being false blocks the
				// button.
				btnCtrl.SetInput( isOperate );

				Vector3 btnSuitableDispPos = GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 btnSuitableDispSize = GetButtonSuitableDispSize((BTN_ID)i);

				btnCtrl.SetPos( btnSuitableDispPos );
				btnCtrl.SetSize( btnSuitableDispSize );

				// Each button type owns three consecutive animation numbers, used here as normal
				// (+0), on (+1) and disabled (+2). If btnType casts to 2, the numbers are 6, 7 and
				// 8.
				int animTypeRate = 3 * (int)btnInfoes_[i].btnType;
				// While pressed, the off state plays the on animation (+1), so a forced or focused
				// press looks lit.
				btnCtrl.SetOffAnimNo( isPress ? (animTypeRate + 1) : (animTypeRate + 0) );
				btnCtrl.SetOnAnimNo( animTypeRate + 1 );
				// When only the part-wide flag blocks input, the disabled state uses the normal
				// look (+0). When the button's own operate flag is false, it uses the disabled
				// look (+2).
				btnCtrl.SetDisableAnimNo( ( !isOperate_ && btnInfoes_[i].isOperate ) ? (animTypeRate + 0) : (animTypeRate + 2) );

				// メッセージの設定
				Vector3 msgSuitableDispPos = GetMessageSuitableDispPos((BTN_ID)i);
				Vector2 msgSuitableDispSize = GetMessageSuitableDispSize((BTN_ID)i);
				// Scale maps the 56-unit message resource height onto the computed height. A
				// message size of (236, 112) gives scale 2 and a canvas of (118, 56), so the
				// canvas height is always the resource height.
				float msgScale = msgSuitableDispSize.y / BTN_MSG_RES_SIZE_Y;
				Vector2 msgCanvasSize = msgSuitableDispSize / msgScale;

				// Enabled unconditionally on every pass, which overrides any earlier
				// SetUIEnable(false).
				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isDisp );
				msgCtrl.SetPos( msgSuitableDispPos );
				msgCtrl.SetScale( new Vector3( msgScale, msgScale, 1.0f ) );
				// The colour switches with the same pressed state used for the button animation.
				msgCtrl.SetColor( isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR );

				// テキストと基準サイズの変更に応じてメッセージを変更する
				if( isDisp ){
					// テキストかキャンバスサイズが変更されている場合
					if ( btnInfoes_[i].text != btnInfoes_[i].msgText
					 || msgCanvasSize != btnInfoes_[i].msgCanvasSize ) {
				
						// フォントを取得
						solritor.Font font = msgCtrl.GetMessage().GetFont();
				
						// 文字表示
						string text = btnInfoes_[i].text;
				
						// メッセージサイズを取得
						Vector2 msgSize = font.GetStringDrawSize( text );
				
						// サイズによっては文字数を減らす
						text = TimelineDataHelper.GetSizeReducedString( text, msgSize.x, msgCanvasSize.x );

						// メッセージの開始
						msgCtrl.StartMessage( text );

						// 保持しているテキストを設定
						btnInfoes_[i].msgText = btnInfoes_[i].text;
						// Text is re-sent only when the text or the canvas size has changed since
						// the last send. Before sending, it is measured with the message's font
						// and shortened by GetSizeReducedString to fit the canvas width. Hidden
						// buttons never update this cache, so changes made while hidden are
						// applied on the next visible pass.
						btnInfoes_[i].msgCanvasSize = msgCanvasSize;
					}
				}
			}
		}
	}

} // namespace Pelrania
