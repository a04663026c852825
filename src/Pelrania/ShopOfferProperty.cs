/*
 * Drives a three-row offer form (quantity, price, comment) as a MonoBehaviour whose state is
 * pushed into UI controls owned by UIMng. Init registers the static build-info tables with UIMng,
 * then finds each row's button, value message, title message and manual message by name and keeps
 * them in btnInfoes_, indexed by BTN_ID. Callers set values, ranges and the display, operate and
 * confirm flags through setters, then call ManualUpdate. ManualUpdate trims the comment and lets
 * SetupButtonDisp recompute every row's visibility, input, layout and text. Instances come from
 * Create and are released with Destroy, so Init and Term bracket the UIMng registration.
 */
using UnityEngine; 
using System.Text;

//-----------------------------------------------------
// 出品情報
//-----------------------------------------------------
namespace Pelrania
{
	public class ShopOfferProperty : MonoBehaviour
	{
		const float BTN_POS_Z				= -10.27f;							// ボタンのZ座標
		const float MSG_POS_Z				= -10.29f;							// メッセージのZ座標
		const float BTN_DISP_SIZE_Y			= 64.0f;							// ボタンのY座標の表示サイズ
		/// <summary>
		/// Used twice: as the base message height before DPI scaling, and as the divisor that turns
		/// a display height into a scale. So a message's unscaled draw height always comes back to
		/// this value and only its width varies.
		/// </summary>
		const float MSG_RES_SIZE_Y			= 64.0f;							// メッセージのY座標のResoluton座標
		/// <summary>
		/// The X ratios are fractions of the horizontal resolution, divided by
		/// GameConst.GetResolutionRatio(). The _SHORT_ forms are picked for rows that
		/// IsButtonDispShort reports as short, which are the quantity and price rows.
		/// </summary>
		const float BTN_DISP_OFFSET_RATIO_X	= 0.1f;								// ボタンのX座標の表示サイズの比率
		const float BTN_DISP_RATIO_X		= 0.5f;								// ボタンのX座標の表示サイズの比率
		const float BTN_DISP_OFFSET_RATIO_SHORT_X	= 0.175f;					// ボタンのX座標の表示サイズの比率(個数, 価格)
		const float BTN_DISP_RATIO_SHORT_X	= 0.35f;							// ボタンのX座標の表示サイズの比率(個数, 価格)
		const float MSG_DISP_OFFSET_RATIO_X	= -0.125f;							// メッセージのX座標の表示サイズの比率
		const float MSG_DISP_RATIO_X		= 0.45f;							// メッセージのX座標の表示サイズの比率
		const float MSG_DISP_OFFSET_RATIO_SHORT_X	= 0.025f;					// メッセージのX座標の表示サイズの比率(個数, 価格)
		const float MSG_DISP_RATIO_SHORT_X	= 0.3f;								// メッセージのX座標の表示サイズの比率(個数, 価格)
		const float TITLE_MSG_DISP_OFFSET_RATIO_X	= -0.35f;					// メッセージのX座標の表示サイズの比率(題名)
		const float TITLE_MSG_DISP_RATIO_X		= 0.18f;						// メッセージのX座標の表示サイズの比率(題名)
		const float TITLE_MSG_DISP_OFFSET_RATIO_SHORT_X	= -0.35f;				// メッセージのX座標の表示サイズの比率(個数, 価格)
		const float TITLE_MSG_DISP_RATIO_SHORT_X		= 0.33f;				// メッセージのX座標の表示サイズの比率(個数, 価格)
		const float MANUAL_MSG_DISP_OFFSET_RATIO_X	= 0.35f;					// マニュアルメッセージのX座標の表示サイズの比率
		const float MANUAL_MSG_DISP_RATIO_X		= 0.65f;						// マニュアルメッセージのX座標の表示サイズの比率

		// ボタンID
		public enum BTN_ID
		{
			/// <summary>
			/// The values double as indexes into btnInfoes_ and into each static build-info table,
			/// so the row order in those tables must match this order. NUM sizes the array and
			/// bounds the loops.
			/// </summary>
			FORM_QUANTITY = 0,													// 個数
			FORM_PRICE,															// 価格
			FORM_COMMENT,														// コメント

			NUM,
		};



		// 内部ボタン情報
		private struct BtnInfo
		{
			/// <summary>
			/// Per-row flags set through SetButtonDisp and SetButtonOperate. SetupButtonDisp ANDs
			/// them with the form-wide isDisp_, isOperate_ and confirm flags, so one row can be
			/// hidden or locked without touching the others.
			/// </summary>
			public bool		isDisp;												// 表示を行うかどうか？
			public bool		isOperate;											// 入力を行うかどうか？
			public bool		isPress;											// 押されているか？
			public UIWindowButtonCtrl btnCtrl;									// ボタンへの参照
			public UIMessageCtrl msgCtrl;										// メッセージへの参照
			public UIMessageCtrl titleMsgCtrl;									// タイトルメッセージへの参照
			public UIMessageCtrl manualMsgCtrl;									// マニュアルメッセージへの参照

			/// <summary>
			/// Last text and unscaled draw size handed to each message. SetupButtonDisp compares
			/// against them and calls StartMessage only when one differs, so an unchanged row is
			/// not rebuilt on every update.
			/// </summary>
			public string msgText;												// メッセージの文字列
			public string titleMsgText;											// タイトルメッセージの文字列
			public string manualMsgText;										// マニュアルメッセージの文字列
			public Vector2 msgDrawSize;											// メッセージの表示サイズ
			public Vector2 titleMsgDrawSize;									// タイトルメッセージの表示サイズ
			public Vector2 manualMsgDrawSize;									// マニュアルメッセージの表示サイズ

			/// <summary>
			/// Every field is assigned here, leaving the control references null until Init finds
			/// them. The caches start empty, so the first update builds every message.
			/// </summary>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp				= _isDisp;
				isOperate 			= _isOperate;
				isPress				= _isPress;

				btnCtrl				= null;
				msgCtrl				= null;
				titleMsgCtrl		= null;
				manualMsgCtrl		= null;

				msgText				= null;
				titleMsgText		= null;
				manualMsgText		= null;
				msgDrawSize			= Vector2.zero;
				titleMsgDrawSize 	= Vector2.zero;
				manualMsgDrawSize	= Vector2.zero;
			}
		};



		/// <summary>
		/// Build descriptions for the three row buttons, in BTN_ID order. Position and size are
		/// zero because SetupButtonDisp sets both on every update. The names are what Init looks up
		/// with SearchControlByName after registration, and Term hands this same array back to
		/// UIMng for deletion.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_infoList	= new UIWindowButtonBuildInfo[]{
			new UIWindowButtonBuildInfo( "WinSOPQua",	Vector3.zero,	Vector2.zero, GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", string.Empty	),	// 個数
			new UIWindowButtonBuildInfo( "WinSOPPri",	Vector3.zero,	Vector2.zero, GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", "WinSOPQua"	),	// 価格
			new UIWindowButtonBuildInfo( "WinSOPCom",	Vector3.zero,	Vector2.zero, GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", "WinSOPQua"	),	// コメント
		};

		private static Color g_msgColor									= Color.black;		// メッセージの色

		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]{
			new UIMessageBuildInfo( "MsgSOPQua",	Vector3.zero,	Vector2.zero, string.Empty ),	// 個数
			new UIMessageBuildInfo( "MsgSOPPri",	Vector3.zero,	Vector2.zero, string.Empty ),	// 価格
			new UIMessageBuildInfo( "MsgSOPCom",	Vector3.zero,	Vector2.zero, string.Empty ),	// コメント
		};

		/// <summary>
		/// Each title row carries a text key. SetupButtonDisp reads dispString_ from these entries
		/// whenever a row has no min/max range to show, and always reads it for the comment row.
		/// </summary>
		private static UIMessageBuildInfo[] g_titleMsgInfoList = new UIMessageBuildInfo[]{
			new UIMessageBuildInfo( "MsgSOPQuaT",	Vector3.zero,	Vector2.zero, "MES_Bazaar_OfferProp_Quantity",		TextMng.TextSetID.Game ),	// 個数
			new UIMessageBuildInfo( "MsgSOPPriT",	Vector3.zero,	Vector2.zero, "MES_Bazaar_OfferProp_Price",			TextMng.TextSetID.Game ),	// 価格
			new UIMessageBuildInfo( "MsgSOPComT",	Vector3.zero,	Vector2.zero, "MES_Bazaar_OfferProp_Comment",		TextMng.TextSetID.Game ),	// コメント
		};

		/// <summary>
		/// Only the price row is given a text key for its manual message. SetupButtonDisp reads
		/// these dispString_ values unchanged on every update, so manual text does not follow the
		/// form's values.
		/// </summary>
		private static UIMessageBuildInfo[] g_manualMsgInfoList = new UIMessageBuildInfo[]{
			new UIMessageBuildInfo( "MsgSOPQuaM",	Vector3.zero,	Vector2.zero, string.Empty ),													// 個数
			new UIMessageBuildInfo( "MsgSOPPriM",	Vector3.zero,	Vector2.zero, "MES_Bazaar_OfferProp_Price_Manual",	TextMng.TextSetID.Game ),	// 価格
			new UIMessageBuildInfo( "MsgSOPComM",	Vector3.zero,	Vector2.zero, string.Empty ),													// コメント
		};



		//--------------------
		// 構築メソッド
		//--------------------
		public static ShopOfferProperty Create()
		{
			// ゲームオブジェクト作成
			GameObject gameObj = new GameObject( "ShopOfferProperty_" );
			if( gameObj != null )
			{
				// アタッチ
				ShopOfferProperty shopOfferProp = gameObj.AddComponent< ShopOfferProperty >();
				if( shopOfferProp != null )
				{
					// Init registers the UI parts and fills btnInfoes_. Components added any other
					// way leave btnInfoes_ null, and the methods that touch it then do nothing.
					shopOfferProp.Init();

					return shopOfferProp;
				}

				// AddComponent gave nothing, so the empty GameObject is removed and the caller
				// gets null.
				Object.Destroy( gameObj );
			}

			return null;
		}

		public static void Destroy( ShopOfferProperty offerProp )
		{
			if( offerProp != null )
			{
				// Term runs first so the message and button lists are removed from UIMng before
				// the GameObject goes away.
				offerProp.Term();

				Object.Destroy( offerProp.gameObject );
			}
		}

		//-------------
		// メソッド
		//-------------
		public void ManualUpdate()
		{
			// コメントの文字数制限をかける
			this.LimitCommentLength();
			
			// 表示のセットアップを行う
			this.SetupButtonDisp();
		}

		// UIの操作の可不可を設定
		public void SetUIEnable( bool isUIEnable )
		{
			// SetupButtonDisp calls SetEnable(true) on all four controls of each complete row
			// every update, so disabling here lasts only until the next ManualUpdate.
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if( btnCtrl != null )
					{
						btnCtrl.SetEnable( isUIEnable );
					}

					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if( msgCtrl != null )
					{
						msgCtrl.SetEnable( isUIEnable );
					}

					UIMessageCtrl titleMsgCtrl = btnInfoes_[i].titleMsgCtrl;
					if( titleMsgCtrl != null )
					{
						titleMsgCtrl.SetEnable( isUIEnable );
					}

					UIMessageCtrl manualMsgCtrl = btnInfoes_[i].manualMsgCtrl;
					if( manualMsgCtrl != null )
					{
						manualMsgCtrl.SetEnable( isUIEnable );
					}
				}
			}
		}

		// 表示状態を設定
		public void SetDisp( bool isDisp )
		{
			this.SetDisp( isDisp, false );
		}

		public void SetDisp( bool isDisp, bool isImmediately )
		{
			// The flag is stored for SetupButtonDisp and also pushed to the controls at once. This
			// pass does not consult isConfirm_ or isConfirmQuantity_; the next SetupButtonDisp
			// recomputes button visibility with them.
			this.isDisp_ = isDisp;

			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
					if( ctrl != null )
					{
						// A control shows only when both the form-wide flag and its row flag are
						// true; isImmediately is passed through unchanged to every control.
						ctrl.SetDisp( (isDisp_ && btnInfoes_[i].isDisp), isImmediately );
					}

					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if( msgCtrl != null )
					{
						msgCtrl.SetDisp( (isDisp_ && btnInfoes_[i].isDisp), isImmediately );
					}

					UIMessageCtrl titleMsgCtrl = btnInfoes_[i].titleMsgCtrl;
					if( titleMsgCtrl != null )
					{
						titleMsgCtrl.SetDisp( (isDisp_ && btnInfoes_[i].isDisp), isImmediately );
					}

					UIMessageCtrl manualMsgCtrl = btnInfoes_[i].manualMsgCtrl;
					if( manualMsgCtrl != null )
					{
						manualMsgCtrl.SetDisp( (isDisp_ && btnInfoes_[i].isDisp), isImmediately );
					}
				}
			}
		}
		// 操作状態を設定
		public void SetOperate( bool isOperate )
		{
			// Only stored here. It reaches the buttons through SetInput in the next
			// SetupButtonDisp.
			this.isOperate_ = isOperate;
		}

		// 現在操作中かどうか？
		public bool IsOperating()
		{
			if( btnInfoes_ != null )
			{
				// どれか1つでも操作中か調べる
				for( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl ctrl = btnInfoes_[ i ].btnCtrl;
					if( ctrl != null )
					{
						// Returns at the first row whose button reports it is being operated. Rows
						// whose control was not found are skipped, and an uninitialised form
						// reports false.
						if( ctrl.IsOperating() )
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		// 全ボタンを非選択状態にする
		public void ResetAllButton()
		{
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl ctrl = btnInfoes_[ i ].btnCtrl;
					if( ctrl != null )
					{
						// Each found button is reset; missing controls are skipped.
						ctrl.Reset();
					}
				}
			}
		}

		// IDを指定して、ボタンの表示状態を設定
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			if( btnInfoes_ != null )
			{
				// btnInfoes_ holds structs, so the field is written through the array element; a
				// local copy would change only the copy. id must be below NUM, and the change
				// shows on the next ManualUpdate.
				btnInfoes_[ (int)id ].isDisp = isDisp;
			}
		}

		// IDを指定して、ボタンの入力状態を設定
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			if( btnInfoes_ != null )
			{
				btnInfoes_[ (int)id ].isOperate = isOperate;
			}
		}

		// IDを指定して、ボタンに決定されたかどうか
		public bool IsButtonDecide( BTN_ID id )
		{
			if( btnInfoes_ != null )
			{
				// Gives false when the form is not initialised or the row's button was not found.
				UIWindowButtonCtrl ctrl = btnInfoes_[ (int)id ].btnCtrl;
				if( ctrl != null )
				{
					if( ctrl.IsDecide() )
					{
						return true;
					}
				}
			}

			return false;
		}

		// 確定状態を設定
		public void SetConfirm( bool isConfirm )
		{
			// While true, SetupButtonDisp hides all three input buttons and blocks their input.
			// The quantity and price values switch to their formatted texts, and an empty comment
			// shows a no-comment text.
			this.isConfirm_ = isConfirm;
		}
		// 確定状態を取得
		public bool IsConfirm()
		{
			return this.isConfirm_;
		}

		// 個数確定中状態を設定
		public void SetConfirmQuantity( bool isConfirmQuantity )
		{
			// While true, only the quantity button is hidden and locked, and the quantity value
			// uses its formatted text.
			this.isConfirmQuantity_ = isConfirmQuantity;
		}
		// 個数確定中状態を取得
		public bool IsConfirmQuantity()
		{
			return this.isConfirmQuantity_;
		}

		// 個数の値をセットする
		public void SetQuantity( int quantity )
		{
			// Stored as given; nothing here clamps it to quantityMin_ and quantityMax_.
			this.quantity_ = quantity;
		}
		// 個数の値を取得する
		public int GetQuantity()
		{
			return quantity_;
		}

		// 個数の下限値をセットする
		public void SetQuantityMin( int quantityMin )
		{
			// When the minimum equals the maximum, the quantity title shows the plain title text
			// instead of the range text.
			quantityMin_ = quantityMin;
		}
		// 個数の下限値を取得する
		public int GetQuantityMin()
		{
			return quantityMin_;
		}

		// 個数の上限値をセットする
		public void SetQuantityMax( int quantityMax )
		{
			quantityMax_ = quantityMax;
		}
		// 個数の上限値を取得する
		public int GetQuantityMax()
		{
			return quantityMax_;
		}

		// 価格の値をセットする
		public void SetPrice( int price )
		{
			this.price_ = price;
		}
		// 価格の値を取得する
		public int GetPrice()
		{
			return price_;
		}

		// 価格の下限値をセットする
		public void SetPriceMin( int priceMin )
		{
			// As with quantity, equal price minimum and maximum make the title fall back to its
			// plain text.
			priceMin_ = priceMin;
		}
		// 価格の下限値を取得する
		public int GetPriceMin()
		{
			return priceMin_;
		}

		// 価格の価格の上限値をセットする
		public void SetPriceMax( int priceMax )
		{
			priceMax_ = priceMax;
		}
		// 価格の価格の上限値を取得する
		public int GetPriceMax()
		{
			return priceMax_;
		}

		// コメントをセットする
		public void SetComment( string comment )
		{
			// Stored untrimmed; LimitCommentLength shortens it on the next ManualUpdate. null is
			// accepted and shows as an empty value.
			comment_ = comment;
		}
		// コメントを取得する
		public string GetComment()
		{
			return comment_;
		}

		// コメントが文字数制限を超えている場合、制限内に抑える
		public void LimitCommentLength()
		{
			// A null or empty comment needs no trimming and is left as is.
			if( !string.IsNullOrEmpty( comment_ ) )
			{
				// maxLength starts at the character count and falls by one per pass. Reaching 0
				// leaves an empty string and ends the loop whatever the measured length.
				int maxLength = comment_.Length;
				while( true )
				{
					// Sjisにして長さを調べる
					int length = solritor.Util.GetStrSjisLength( comment_ );
					// The limit is 32 in the Shift-JIS byte count that solritor.Util.GetStrSjisLength
					// reports, not 32 characters, so double-byte text is cut sooner. Each pass
					// drops one trailing char and measures again, so a 40-char comment whose bytes
					// sum to 36 loses chars from the end until it measures 32 or less.
					if( length <= 32 || maxLength <= 0 )
					{
						break;
					}
					--maxLength;
					this.comment_ = this.comment_.Substring( 0, maxLength );
				}
			}
		}

		// 入力文字カーソルの表示インデックス
		public int inputtingIndex
		{
			// -1 means no row shows the cursor. When it equals a row index, that row's value text
			// is replaced by inputtingText plus a blinking underscore.
			get { return this.inputtingIndex_; }
			set { this.inputtingIndex_ = value; }
		}
		// 入力文字カーソルの表示文字列
		public string inputtingText
		{
			get { return this.inputtingText_; }
			set { this.inputtingText_ = value; }
		}

		//-------------------
		// プライベート関数
		//-------------------
		// 初期化
		private void Init()
		{
			// UI表示・操作状態初期化
			this.isDisp_				= false;
			// The form starts hidden but operable, so nothing shows until SetDisp(true) and the
			// next ManualUpdate.
			this.isOperate_				= true;
			this.isConfirm_				= false;
			this.isConfirmQuantity_		= false;

			// 値初期化
			this.quantity_				= 0;
			this.quantityMin_			= 0;
			this.quantityMax_			= 0;
			this.price_					= 0;
			this.priceMin_				= 0;
			this.priceMax_				= 0;
			this.comment_				= null;

			// 部品作成
			UIMng.GetInstance().AddWindowButtonList( g_infoList );
			UIMng.GetInstance().AddMessageList( g_msgInfoList );
			UIMng.GetInstance().AddMessageList( g_titleMsgInfoList );
			UIMng.GetInstance().AddMessageList( g_manualMsgInfoList );

			// 変数初期化
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for( int i = 0; i < (int)BTN_ID.NUM; ++i )
			{
				// Each row starts displayed, operable and not pressed.
				btnInfoes_[ i ] = new BtnInfo( true, true, false );

				// ボタンコントロール取得
				UIWindowButtonCtrl btnCtrl = ( UIWindowButtonCtrl )UIMng.GetInstance().SearchControlByName( g_infoList[ i ].name_ );
				if( btnCtrl != null )
				{
					btnInfoes_[ i ].btnCtrl = btnCtrl;
				}

				// メッセージコントロール取得
				UIMessageCtrl msgCtrl = ( UIMessageCtrl )UIMng.GetInstance().SearchControlByName( g_msgInfoList[ i ].name_ );
				if( msgCtrl != null )
				{
					btnInfoes_[ i ].msgCtrl = msgCtrl;

					msgCtrl.SetColor( g_msgColor );
					// Value and title messages are left-aligned and vertically centred.
					msgCtrl.SetAlign( Message.AlignH.Left, Message.AlignV.Center );
				}

				// タイトルメッセージコントール取得
				UIMessageCtrl titleMsgCtrl = ( UIMessageCtrl )UIMng.GetInstance().SearchControlByName( g_titleMsgInfoList[ i ].name_ );
				if( titleMsgCtrl != null )
				{
					btnInfoes_[ i ].titleMsgCtrl = titleMsgCtrl;

					titleMsgCtrl.SetColor( g_msgColor );
					titleMsgCtrl.SetAlign( Message.AlignH.Left, Message.AlignV.Center );
				}

				// マニュアルメッセージコントロール取得
				UIMessageCtrl manualMsgCtrl = ( UIMessageCtrl )UIMng.GetInstance().SearchControlByName( g_manualMsgInfoList[ i ].name_ );
				if( manualMsgCtrl != null )
				{
					btnInfoes_[ i ].manualMsgCtrl = manualMsgCtrl;

					manualMsgCtrl.SetColor( g_msgColor );
					// Manual messages align right and top, matching the position
					// GetManualMessageSuitableDispPos gives at the button's lower edge.
					manualMsgCtrl.SetAlign( Message.AlignH.Right, Message.AlignV.Top );
				}
			}

			// SetupButtonDisp formats texts with parser_, so it must exist before the first
			// ManualUpdate.
			this.CreateTagParser();
		}

		private void Term()
		{
			// The parser is released before the lists, reversing the order in Init.
			this.DestroyTagParser();

			if( btnInfoes_ != null )
			{
				btnInfoes_ = null;
			}

			// Deletion runs in the reverse order of registration in Init, using the same static
			// arrays.
			UIMng.GetInstance().DeleteMessageList( g_manualMsgInfoList );
			UIMng.GetInstance().DeleteMessageList( g_titleMsgInfoList );
			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );
			UIMng.GetInstance().DeleteWindowButtonList( g_infoList );
		}

		// 表示のセットアップを行う
		private void SetupButtonDisp()
		{
			// まだ初期化できていない場合は何もしない
			if( btnInfoes_ == null )
			{
				return;
			}

			// 3 equals the BTN_ID.NUM count, so every row is visited.
			for( int i = 0; i < 3; ++i )
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[ i ].msgCtrl;
				UIMessageCtrl titleMsgCtrl = btnInfoes_[ i ].titleMsgCtrl;
				UIMessageCtrl manualMsgCtrl = btnInfoes_[ i ].manualMsgCtrl;
				// A row missing any of its four controls is skipped entirely, keeping all later
				// calls free of null checks.
				if( btnCtrl == null || msgCtrl == null || titleMsgCtrl == null || manualMsgCtrl == null )
				{
					continue;
				}

				// 個数・価格・コメントの3つのボタン部品の表示設定、操作設定
				bool isDisp = isDisp_ && !this.isConfirm_ && btnInfoes_[ i ].isDisp;
				bool isOperate = isOperate_ && !this.isConfirm_ && btnInfoes_[ i ].isOperate;
				
				// 個数確定中の場合は個数の入力ボタンを非表示・操作不可にする
				if( i == 0 && this.isConfirmQuantity_ )
				{
					isDisp = false;
					isOperate = false;
				}
				
				// Re-enabled every update, overriding any earlier SetUIEnable(false) for this row.
				btnCtrl.SetEnable( true );
				btnCtrl.SetDisp( isDisp );
				btnCtrl.SetInput( isOperate );

				// Position and size are recomputed each update, so resolution or DPI changes are
				// picked up without rebuilding the controls.
				Vector3 dispPos = GetButtonSuitableDispPos( (BTN_ID)i );
				Vector2 dispSize = GetButtonSuitableDispSize( (BTN_ID)i );
				btnCtrl.SetPos( dispPos );
				btnCtrl.SetSize( dispSize );

				// Messages ignore the confirm flags, so values stay visible after confirmation
				// while the buttons disappear.
				bool isMsgDisp = isDisp_ && btnInfoes_[ i ].isDisp;
				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isMsgDisp );
				titleMsgCtrl.SetEnable( true );
				titleMsgCtrl.SetDisp( isMsgDisp );
				manualMsgCtrl.SetEnable( true );
				manualMsgCtrl.SetDisp( isMsgDisp );

				// Hidden rows skip layout and text work and keep their caches, so they rebuild
				// when shown only if text or size changed meanwhile.
				if( !isMsgDisp )
				{
					continue;
				}

				// One builder is reused for the value, title and manual messages, cleared by
				// setting Length to 0 before each use.
				StringBuilder strBldr = new StringBuilder();

				// メッセージの表示座標・サイズ・スケールを調べる
				Vector3 dispPosMsg = GetMessageSuitableDispPos( (BTN_ID)i );
				Vector2 dispSizeMsg = GetMessageSuitableDispSize( (BTN_ID)i );
				// Worked example: ratio 1 and dpiRatio 2 give a height of 64 / 1 * 2 = 128, so
				// scale is 128 / 64 = 2. A width of 324 then becomes a draw width of 324 / 2 = 162
				// in unscaled text units.
				float scale = dispSizeMsg.y / MSG_RES_SIZE_Y;
				Vector2 drawSize = dispSizeMsg / scale;	// 実体寸法では無く、内側の実際の表示サイズ

				// メッセージの表示座標・スケールを適用
				msgCtrl.SetPos( dispPosMsg );
				msgCtrl.SetScale( new Vector3( scale, scale, 1.0f ) );

				// メッセージを構築する
				string text = string.Empty;
				switch( (BTN_ID)i )
				{
				case BTN_ID.FORM_QUANTITY:
					// Either confirm flag switches the quantity from a bare number to its
					// formatted text, with the number placed into preset slot 0.
					if( this.isConfirm_ || this.isConfirmQuantity_ )
					{
						this.parser_.SetPresetText( 0, this.quantity_.ToString() );
						text = this.parser_.ParseText( TextMng.GetTextObj( "MES_Shop_Item_Quantity" ).GetDispText( 0 ) );
					}
					else
					{
						text = this.quantity_.ToString();
					}
					break;
				case BTN_ID.FORM_PRICE:
					// Price uses its formatted text only under full confirmation, not under
					// quantity confirmation.
					if( this.isConfirm_ )
					{
						this.parser_.SetPresetText( 0, this.price_.ToString() );
						text = this.parser_.ParseText( TextMng.GetTextObj( "MES_Shop_Item_Price" ).GetDispText( 0 ) );
					}
					else
					{
						text = this.price_.ToString();
					}
					break;
				case BTN_ID.FORM_COMMENT:
					// The no-comment text appears only under confirmation; while editing, an empty
					// or null comment shows as is.
					if( this.isConfirm_ && string.IsNullOrEmpty( this.comment_ ) )
					{
						text = TextMng.GetTextObj( "MES_Shop_Item_NoOfferComment" ).GetDispText( 0 );
					}
					else
					{
						text = this.comment_;
					}
					break;
				}

				// 入力カーソル用の文字列を調べる
				const int BLINK_FRAME_COUNT = 30;
				// The cursor row shows inputtingText_ in place of the value built above.
				if( i == this.inputtingIndex_ )
				{
					// The underscore is visible for 30 frames and hidden for the next 30. For
					// example, frameCount 45 gives 45 % 60 = 45, which is not below 30, so it is
					// hidden. Hiding wraps the underscore in a color tag instead of dropping it,
					// and the changed string triggers a rebuild every 30 frames.
					bool isVisible = ( ( Time.frameCount % ( BLINK_FRAME_COUNT * 2 ) < BLINK_FRAME_COUNT ) );
					text = this.inputtingText_ + ( !isVisible ? "<color=Transparency>" : string.Empty ) + "_" + ( !isVisible ? "</color>" : string.Empty );
				}

				// 文字列か表示サイズが変わっていたら、表示文字列を再構築する
				if( ( text != this.btnInfoes_[i].msgText ) ||
					( drawSize != this.btnInfoes_[i].msgDrawSize ) )
				{
					// The width is measured with the message's own font. Text wider than the draw
					// width goes through GetSizeReducedString with both lengths; otherwise it is
					// used whole.
					solritor.Font font = msgCtrl.GetMessage().GetFont();

					float drawLength = ( !string.IsNullOrEmpty( text ) ) ? font.GetStringDrawLength( text ) : 0.0f;
					float limitLength = drawSize.x;
					strBldr.Length = 0;
					if( drawLength > limitLength )
					{
						strBldr.Append( TimelineDataHelper.GetSizeReducedString( text, drawLength, limitLength ) );
					}
					else
					{
						strBldr.Append( text );
					}
					msgCtrl.StartMessage( strBldr.ToString() );

					btnInfoes_[ i ].msgText = text;
					btnInfoes_[ i ].msgDrawSize = drawSize;
				}
				
				// メッセージの表示座標・サイズ・スケールを調べる
				dispPosMsg = GetTitleMessageSuitableDispPos( (BTN_ID)i );
				dispSizeMsg = GetTitleMessageSuitableDispSize( (BTN_ID)i );
				scale = dispSizeMsg.y / MSG_RES_SIZE_Y;
				drawSize = dispSizeMsg / scale;	// 実体寸法では無く、内側の実際の表示サイズ

				// メッセージの表示座標・スケールを適用
				titleMsgCtrl.SetPos( dispPosMsg );
				titleMsgCtrl.SetScale( new Vector3( scale, scale, 1.0f ) );

				// メッセージを構築する
				text = string.Empty;
				switch( (BTN_ID)i )
				{
				case BTN_ID.FORM_QUANTITY:
					// A range is shown only when min and max differ, with min in preset slot 0 and
					// max in slot 1.
					if( this.quantityMin_ != this.quantityMax_ )
					{
						this.parser_.SetPresetText( 0, this.quantityMin_.ToString() );
						this.parser_.SetPresetText( 1, this.quantityMax_.ToString() );
						text = this.parser_.ParseText( TextMng.GetTextObj( "MES_Bazaar_OfferProp_Quantity_Range" ).GetDispText( 0 ) );
					}
					else
					{
						text = g_titleMsgInfoList[ i ].dispString_;
					}
					break;
				case BTN_ID.FORM_PRICE:
					if( this.priceMin_ != this.priceMax_ )
					{
						this.parser_.SetPresetText( 0, this.priceMin_.ToString() );
						this.parser_.SetPresetText( 1, this.priceMax_.ToString() );
						text = this.parser_.ParseText( TextMng.GetTextObj( "MES_Bazaar_OfferProp_Price_Range" ).GetDispText( 0 ) );
					}
					else
					{
						text = g_titleMsgInfoList[ i ].dispString_;
					}
					break;
				// The comment row always uses its plain title text.
				default:
					text = g_titleMsgInfoList[ i ].dispString_;
					break;
				}

				// 文字列か表示サイズが変わっていたら、表示文字列を再構築する
				if( ( text != this.btnInfoes_[i].titleMsgText ) ||
					( drawSize != this.btnInfoes_[i].titleMsgDrawSize ) )
				{
					solritor.Font font = titleMsgCtrl.GetMessage().GetFont();

					float drawLength = ( !string.IsNullOrEmpty( text ) ) ? font.GetStringDrawLength( text ) : 0.0f;
					float limitLength = drawSize.x;
					strBldr.Length = 0;
					if( drawLength > limitLength )
					{
						strBldr.Append( TimelineDataHelper.GetSizeReducedString( text, drawLength, limitLength ) );
					}
					else
					{
						strBldr.Append( text );
					}
					titleMsgCtrl.StartMessage( strBldr.ToString() );

					btnInfoes_[ i ].titleMsgText = text;
					btnInfoes_[ i ].titleMsgDrawSize = drawSize;
				}
				
				
				// マニュアルメッセージの表示座標・サイズ・スケールを調べる
				dispPosMsg = GetManualMessageSuitableDispPos( (BTN_ID)i );
				dispSizeMsg = GetManualMessageSuitableDispSize( (BTN_ID)i );
				scale = dispSizeMsg.y / MSG_RES_SIZE_Y;
				drawSize = dispSizeMsg / scale;	// 実体寸法では無く、内側の実際の表示サイズ

				// メッセージの表示座標・スケールを適用
				manualMsgCtrl.SetPos( dispPosMsg );
				manualMsgCtrl.SetScale( new Vector3( scale, scale, 1.0f ) );

				// メッセージを構築する
				text = g_manualMsgInfoList[ i ].dispString_;

				// 文字列か表示サイズが変わっていたら、表示文字列を再構築する
				if( ( text != this.btnInfoes_[i].manualMsgText ) ||
					( drawSize != this.btnInfoes_[i].manualMsgDrawSize ) )
				{
					// Manual text is fixed per row, so after the first build this block runs again
					// only when the draw size changes, as after a resolution or DPI change.
					solritor.Font font = manualMsgCtrl.GetMessage().GetFont();

					float drawLength = ( !string.IsNullOrEmpty( text ) ) ? font.GetStringDrawLength( text ) : 0.0f;
					float limitLength = drawSize.x;
					strBldr.Length = 0;
					if( drawLength > limitLength )
					{
						strBldr.Append( TimelineDataHelper.GetSizeReducedString( text, drawLength, limitLength ) );
					}
					else
					{
						strBldr.Append( text );
					}
					manualMsgCtrl.StartMessage( strBldr.ToString() );

					btnInfoes_[ i ].manualMsgText = text;
					btnInfoes_[ i ].manualMsgDrawSize = drawSize;
				}
				
			}
		}

		// IDを指定して、ボタンが短い表示かどうかを調べる
		private bool IsButtonDispShort( BTN_ID id )
		{
			// Quantity and price use the short layout constants; the comment row and any other
			// value use the long ones.
			switch( id )
			{
			case BTN_ID.FORM_QUANTITY:
				return true;
			case BTN_ID.FORM_PRICE:
				return true;
			case BTN_ID.FORM_COMMENT:
			default:
				return false;
			}
		}
		
		// IDを指定して、現在のボタンの表示位置座標を求める
		private Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector2 stockItemSize = ShopStockItem.GetSuitableDispSize();
			Vector2 bannerSize = ShopBanner.GetSuitableDispSize();

			Vector2 rsl = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			// The band between the navigation bar plus banner at the top and the tab bar at the
			// bottom is inset by one stock-item height on each side. It is measured in resolution
			// units divided by ratio.
			float topLimitY = rsl.y * 0.5f / ratio - ( naviSize.y + bannerSize.y ) + stockItemSize.y * -1.0f;
			float bottomLimitY = rsl.y * -0.5f / ratio + tabSize.y + stockItemSize.y * 1.0f;

			Vector3 dispPos;
			if( IsButtonDispShort( id ) )
			{
				// With rsl.x 1080 and ratio 1, short rows sit at x = 1080 * 0.175 = 189 and the
				// long row at x = 108.
				dispPos.x = rsl.x * BTN_DISP_OFFSET_RATIO_SHORT_X / ratio;
			}
			else
			{
				dispPos.x = rsl.x * BTN_DISP_OFFSET_RATIO_X / ratio;
			}
			// The band is cut into NUM equal slices and each row is centred in its own slice. With
			// top 300 and bottom -300, id 0 gives 300 - 600 * 0.5 / 3 = 200, id 1 gives 0 and id 2
			// gives -200.
			dispPos.y = topLimitY + ( bottomLimitY - topLimitY ) * ( 0.5f + (int)id ) / (int)BTN_ID.NUM;
			dispPos.z = BTN_POS_Z;

			return dispPos;
		}

		// IDを指定して、現在のボタンの表示サイズを調べる
		private Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2 dispSize;

			Vector2 rsl = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			if( IsButtonDispShort( id ) )
			{
				// With rsl.x 1080 and ratio 1, short buttons are 378 wide and the comment button
				// is 540.
				dispSize.x = rsl.x * BTN_DISP_RATIO_SHORT_X / ratio;
			}
			else
			{
				dispSize.x = rsl.x * BTN_DISP_RATIO_X / ratio;
			}
			// Height ignores the resolution width and scales only with ratio and DPI.
			dispSize.y = BTN_DISP_SIZE_Y / ratio * dpiRatio;
			
			return dispSize;
		}
		
		// IDを指定して、現在のメッセージの表示位置座標を求める
		private Vector3 GetMessageSuitableDispPos( BTN_ID id )
		{
			// 現在のボタンの表示位置座標と同じ
			Vector3 dispPos = GetButtonSuitableDispPos( id );
			
			// X座標をメッセージの表示位置にする
			Vector2 rsl = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			// Y comes from the button, so the value message shares its row's vertical centre; only
			// X and depth differ.
			if( IsButtonDispShort( id ) )
			{
				dispPos.x = rsl.x * MSG_DISP_OFFSET_RATIO_SHORT_X / ratio;
			}
			else
			{
				dispPos.x = rsl.x * MSG_DISP_OFFSET_RATIO_X / ratio;
			}
			dispPos.z = MSG_POS_Z;
			
			return dispPos;
		}
		
		// 現在のメッセージの表示サイズを求める
		private Vector2 GetMessageSuitableDispSize( BTN_ID id )
		{
			Vector2 dispSize;
			
			Vector2 rsl = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			if( IsButtonDispShort( id ) )
			{
				dispSize.x = rsl.x * MSG_DISP_RATIO_SHORT_X / ratio;
			}
			else
			{
				dispSize.x = rsl.x * MSG_DISP_RATIO_X / ratio;
			}
			dispSize.y = MSG_RES_SIZE_Y / ratio * dpiRatio;
			
			return dispSize;
		}
		
		// IDを指定して、現在のタイトルメッセージの表示位置座標を求める
		private Vector3 GetTitleMessageSuitableDispPos( BTN_ID id )
		{
			// 現在のボタンの表示位置座標と同じ
			Vector3 dispPos = GetButtonSuitableDispPos( id );
			
			// X座標をタイトルメッセージの表示位置にする
			Vector2 rsl = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			if( IsButtonDispShort( id ) )
			{
				dispPos.x = rsl.x * TITLE_MSG_DISP_OFFSET_RATIO_X / ratio;
			}
			else
			{
				dispPos.x = rsl.x * TITLE_MSG_DISP_OFFSET_RATIO_X / ratio;
			}
			dispPos.z = MSG_POS_Z;
			
			return dispPos;
		}
		
		// 現在のタイトルメッセージの表示サイズを求める
		private Vector2 GetTitleMessageSuitableDispSize( BTN_ID id )
		{
			Vector2 dispSize;
			
			Vector2 rsl = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			if( IsButtonDispShort( id ) )
			{
				dispSize.x = rsl.x * TITLE_MSG_DISP_RATIO_SHORT_X / ratio;
			}
			else
			{
				dispSize.x = rsl.x * TITLE_MSG_DISP_RATIO_X / ratio;
			}
			dispSize.y = MSG_RES_SIZE_Y / ratio * dpiRatio;
			
			return dispSize;
		}
		
		// IDを指定して、現在のマニュアルメッセージの表示位置座標を求める
		private Vector3 GetManualMessageSuitableDispPos( BTN_ID id )
		{
			// 現在のボタンの表示位置座標とサイズ
			Vector3 dispPos = GetButtonSuitableDispPos( id );
			Vector2 btnSize = GetButtonSuitableDispSize( id );
			
			// ボタンの下端位置に表示する
			Vector3 msgDispPos;
			Vector2 rsl = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			// Every row uses the same X for its manual message.
			msgDispPos.x = rsl.x * MANUAL_MSG_DISP_OFFSET_RATIO_X / ratio;
			// Sits at the button's lower edge: a button centred at y 0 with height 64 puts the
			// message at y -32.
			msgDispPos.y = dispPos.y + btnSize.y * -0.5f;
			msgDispPos.z = MSG_POS_Z;

			return msgDispPos;
		}
		
		// 現在のマニュアルメッセージの表示サイズを求める
		private Vector2 GetManualMessageSuitableDispSize( BTN_ID id )
		{
			Vector2 dispSize;
			
			Vector2 rsl = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// Width and height do not depend on the row; id is not used.
			dispSize.x = rsl.x * MANUAL_MSG_DISP_RATIO_X / ratio;
			dispSize.y = MSG_RES_SIZE_Y / ratio * dpiRatio;
			
			return dispSize;
		}
		
		// テキストタグパーサを構築する
		private void CreateTagParser()
		{
			// Created once per instance in Init and shared by every formatting step in
			// SetupButtonDisp.
			this.parser_ = new TextTagParser();
			solritor.Debug.Assert( this.parser_ != null );
		}
		// テキストタグパーサを破棄する
		private void DestroyTagParser()
		{
			if( this.parser_ != null )
			{
				// PreDestroy is called before the reference is dropped, and the null check lets
				// repeated calls pass.
				this.parser_.PreDestroy();
				this.parser_ = null;
			}
		}

		//---------
		// 変数
		//---------
		private bool isDisp_;										// 表示状態
		private bool isOperate_;									// 操作状態
		private bool isConfirm_;									// 確定状態
		private bool isConfirmQuantity_;							// 個数確定状態

		/// <summary>
		/// -1 matches no row index, so no cursor shows until inputtingIndex is set.
		/// </summary>
		private int inputtingIndex_ = -1;							// 入力文字カーソルのインデックス値
		private string inputtingText_ = string.Empty;				// 入力文字カーソルの文字列

		private TextTagParser parser_;								// テキストタグパーサ

		private BtnInfo[] btnInfoes_;								// ボタンの情報
		/// <summary>
		/// SerializeField lets Unity serialize these private fields and show them in the Inspector.
		/// </summary>
		[SerializeField]
		private int quantity_;										// 個数
		private int quantityMin_;									// 個数下限値
		private int quantityMax_;									// 個数上限値
		[SerializeField]
		private int price_;											// 価格
		private int priceMin_;										// 価格下限値
		private int priceMax_;										// 価格上限値
		[SerializeField]
		private string comment_;									// コメント
	};
}
