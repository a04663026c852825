/*
 * Builds a pair of UI buttons, each with a text label, and lays them out every frame just above
 * the home book area, sized to fit their text. The constructor runs Init, which creates the
 * controls through UIMng and stores them in btnInfoes_. The caller's setters and
 * SetDisp/SetUIEnable only record flags. Update then merges those flags with the menu-wide state
 * and pushes position, size, scale, enable, visibility and animation to each control. PreDestroy
 * runs Term, which deletes the controls and nulls btnInfoes_, after which every public method does
 * nothing or returns false.
 */
using UnityEngine;

namespace Pelrania
{
public class FollowMenu : CommonPartsBase
{
	private const float	BTN_POS_Z				= -18.77f;						// ボタンの配置Ｚ
	/// <summary>
	/// The message sits 0.02 further along negative Z than its button.
	/// </summary>
	private const float	MSG_POS_Z				= -18.79f;						// メッセージの配置Ｚ
	private const float	BTN_DISP_MARGIN_X		= 32.0f;						// ボタンのＸの表示余白
	private const float	BTN_DISP_RATIO_Y		= 0.875f;						// ボタンのＹの表示比
	private const float	MSG_RES_SIZE_Y			= 64.0f;						// メッセージのＹの解像度サイズ

	//==============================
	//
	//	列挙定義
	//
	//==============================
	//--------------------
	//	ボタンの種類
	//--------------------
	public enum BTN_ID {
		FOLLOWING = 0x00,					// フォローしている
		NOT_FOLLOWING,						// フォローしていない
		/// <summary>
		/// Count of buttons; it sizes btnInfoes_ and bounds every loop, and the static build lists
		/// are indexed by the same values.
		/// </summary>
		NUM
	}

	//==============================
	//
	//	クラス定義
	//
	//==============================
	//--------------------
	//	ボタン情報
	//--------------------
	private struct BtnInfo
	{
		/// <summary>
		/// Combined each frame with the menu-wide isDisp_ and isOperate_; a per-button flag alone
		/// cannot show or enable a button.
		/// </summary>
		public bool 				isDisp;				// 表示するかどうか
		public bool 				isOperate;			// 操作できるかどうか
		public bool 				isPress;			// 押されているかどうか
		public UIWindowButtonCtrl	btnCtrl;			// ボタン
		public UIMessageCtrl		msgCtrl;			// メッセージ
		/// <summary>
		/// Pixel size of the label text at its built scale, measured once in Init and used to
		/// derive the button width.
		/// </summary>
		public Vector2				msgDrawSize;		// メッセージの描画サイズ

		public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
		{
			isDisp		= _isDisp;
			isOperate	= _isOperate;
			isPress		= _isPress;
			btnCtrl		= null;
			msgCtrl		= null;
			msgDrawSize	= Vector2.zero;
		}
	}

	//==============================
	//
	//	変数定義
	//
	//==============================
	//--------------------
	//	ボタンリスト
	//--------------------
	private BtnInfo[]				btnInfoes_;							// ボタン情報の配列

	//--------------------
	//	リスト
	//--------------------
	static private UIWindowButtonBuildInfo[]	g_winInfoList = new UIWindowButtonBuildInfo[] {
		new UIWindowButtonBuildInfo(			"WinFolMF",
												Vector3.zero, Vector2.zero,
												GameConst.CommonAffirmativeButtonUvs,
												true, 0, 1, 0,
												"common/button_01", string.Empty ),
		new UIWindowButtonBuildInfo(			"WinFolMNF",
												Vector3.zero, Vector2.zero,
												GameConst.CommonImportantButtonUvs,
												true, 0, 1, 0,
												"common/button_01", string.Empty ),
	};
	/// <summary>
	/// Entries line up by index with g_winInfoList and BTN_ID, so each label is paired with the
	/// button at the same index.
	/// </summary>
	static private UIMessageBuildInfo[]			g_msgInfoList = new UIMessageBuildInfo[] {
		new UIMessageBuildInfo(					"MsgFolMF",
												Vector3.zero, Vector2.one,
												"MES_Follow_Menu_Following", TextMng.TextSetID.Game ),
		new UIMessageBuildInfo(					"MsgFolMNF",
												Vector3.zero, Vector2.one,
												"MES_Follow_Menu_NotFollowing", TextMng.TextSetID.Game ),
	};
	static private Color[]						g_msgColorList = new Color[ (int)BTN_ID.NUM ] {
												Color.white,
												Color.white,
	};

	//==============================
	//
	//	コンストラクタ
	//
	//==============================
	public FollowMenu( GameObject parentObj )
	{
		//------------
		// 初期化
		//------------
		Init( parentObj );
	}

	//==============================
	//
	//	消滅前関数
	//
	//==============================
	public void PreDestroy()
	{
		//------------
		// 初期化解除
		//------------
		Term();
	}

	//==============================
	//
	//	毎フレーム処理関数
	//
	//==============================
	public void Update()
	{
		//------------
		// ボタン表示設定
		//------------
		SetupButtonDisp();
	}

	//==============================
	//
	//	操作状態設定関数
	//
	//==============================
	public void SetUIEnable( bool isUIEnable )
	{
		// Stored even when no buttons exist; SetupButtonDisp re-applies enable state every frame
		// from this flag, so the loop below only takes effect until the next Update.
		isOperate_	= isUIEnable;
		//------------
		// 対象判定
		//------------
		if( btnInfoes_ == null )
		{
			return;
		}
		//------------
		// 操作状態設定
		//------------
		for( int i = 0; i < (int)BTN_ID.NUM; i++ )
		{
			UIWindowButtonCtrl	btnCtrl	= btnInfoes_[ i ].btnCtrl;
			UIMessageCtrl		msgCtrl	= btnInfoes_[ i ].msgCtrl;

			if( btnCtrl != null )
			{
				btnCtrl.SetEnable(	isUIEnable );
			}
			if( msgCtrl != null )
			{
				msgCtrl.SetEnable(	isUIEnable );
			}
		}
	}

	//==============================
	//
	//	表示設定関数
	//
	//==============================
	public override void SetDisp( bool isDisp )
	{
		//------------
		// 表示設定
		//------------
		SetDisp( isDisp, false );
	}
	/// <summary>
	/// isDisp_ is kept for SetupButtonDisp, which later ANDs it with each button's own flag and
	/// calls SetDisp without the immediate option.
	/// </summary>
	public override void SetDisp( bool isDisp, bool isImmediately )
	{
		//------------
		// 現表示取得
		//------------
		isDisp_	= isDisp;

		//------------
		// 対象判定
		//------------
		if( btnInfoes_ == null )
		{
			return;
		}
		//------------
		// 個々に設定
		//------------
		for( int i = 0; i < (int)BTN_ID.NUM; i++ )
		{
			UIWindowButtonCtrl	btnCtrl	= btnInfoes_[ i ].btnCtrl;
			UIMessageCtrl		msgCtrl	= btnInfoes_[ i ].msgCtrl;

			if( btnCtrl != null )
			{
				btnCtrl.SetDisp( isDisp_, isImmediately );
			}
			if( msgCtrl != null )
			{
				msgCtrl.SetDisp( isDisp_, isImmediately );
			}
		}
	}

	//==============================
	//
	//	操作中判定関数
	//
	//==============================
	public bool IsOperating()
	{
		//------------
		// 対象判定
		//------------
		if( btnInfoes_ == null )
		{
			return false;
		}
		//------------
		// 操作中判定
		//------------
		for( int i = 0; i < (int)BTN_ID.NUM; i++ )
		{
			UIWindowButtonCtrl	btnCtrl	= btnInfoes_[ i ].btnCtrl;

			// True as soon as any one button reports it is being operated.
			if(		btnCtrl		!= null
			&&		btnCtrl.IsOperating()
			) {
				return true;
			}
		}
		return false;
	}

	//==============================
	//
	//	全ボタン解除関数
	//
	//==============================
	public void ResetAllButton()
	{
		//------------
		// 対象判定
		//------------
		if( btnInfoes_ == null )
		{
			return;
		}
		//------------
		// 状態解除
		//------------
		for( int i = 0; i < (int)BTN_ID.NUM; i++ )
		{
			UIWindowButtonCtrl	btnCtrl	= btnInfoes_[ i ].btnCtrl;

			if( btnCtrl != null )
			{
				btnCtrl.Reset();
			}
		}
	}

	//==============================
	//
	//	ボタン表示設定関数
	//
	//==============================
	public void SetButtonDisp( BTN_ID id, bool isDisp )
	{
		//------------
		// 表示設定
		//------------
		if( btnInfoes_ != null )
		{
			// Only recorded here; the control changes on the next Update.
			btnInfoes_[ (int)id ].isDisp	= isDisp;
		}
	}

	//==============================
	//
	//	ボタン操作設定関数
	//
	//==============================
	public void SetButtonOperate( BTN_ID id, bool isOperate )
	{
		//------------
		// 操作設定
		//------------
		if( btnInfoes_ != null )
		{
			btnInfoes_[ (int)id ].isOperate	= isOperate;
		}
	}

	//==============================
	//
	//	ボタン押下設定関数
	//
	//==============================
	public void SetButtonPress( BTN_ID id, bool isPress )
	{
		//------------
		// 押下設定
		//------------
		if( btnInfoes_ != null )
		{
			btnInfoes_[ (int)id ].isPress	= isPress;
		}
	}

	//==============================
	//
	//	ボタン決定判定関数
	//
	//==============================
	public bool IsButtonDecide( BTN_ID id )
	{
		//------------
		// 決定判定
		//------------
		if( btnInfoes_ != null )
		{
			UIWindowButtonCtrl	btnCtrl	= btnInfoes_[ (int)id ].btnCtrl;
			
			if( btnCtrl != null && btnCtrl.IsDecide() )
			{
				return true;
			}
		}
		return false;
	}

	//==============================
	//
	//	クラス情報の初期化関数
	//
	//==============================
	private void Init( GameObject parentObj )
	{
		//------------
		// クラス変数の初期化
		//------------
		isDisp_			= false;
		// Starts operable but hidden until SetDisp(true) is called.
		isOperate_		= true;

		//------------
		// ボタンリストの作成
		//------------
		UIMng.GetInstance().AddWindowButtonList( g_winInfoList );
		UIMng.GetInstance().AddMessageList( g_msgInfoList );

		//------------
		// 動的メモリ確保
		//------------
		this.btnInfoes_	= new BtnInfo[ (int)BTN_ID.NUM ];
solritor.Debug.Assert( this.btnInfoes_ != null );
		for( int i = 0; i < (int)BTN_ID.NUM; i++ )
		{
			btnInfoes_[ i ]			= new BtnInfo( true, true, false );
			//------------
			// ボタンの作成
			//------------
			UIMng.GetInstance().AddWindowButton( g_winInfoList[ i ] );
			// Controls are looked up by the name_ given in the build info, so each name must be
			// unique within UIMng.
			UIWindowButtonCtrl	btnCtrl	= (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(	g_winInfoList[ i ].name_ );

			btnInfoes_[ i ].btnCtrl	= btnCtrl;

			//------------
			// メッセージの作成
			//------------
			UIMng.GetInstance().AddMessage( g_msgInfoList[ i ] );
			UIMessageCtrl	msgCtrl	= (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(	g_msgInfoList[ i ].name_ );

			btnInfoes_[ i ].msgCtrl	= msgCtrl;

			//------------
			// メッセージサイズ取得
			//------------
			solritor.Font		font		= msgCtrl.GetMessage().GetFont();
			// Measured from the build info's text, before any scaling that SetupButtonDisp applies
			// later.
			Vector2			drawSize	= font.GetStringDrawSize( g_msgInfoList[ i ].dispString_ );

			btnInfoes_[ i ].msgDrawSize	= drawSize;
			//------------
			// 色の設定
			//------------
			msgCtrl.SetColor( g_msgColorList[ i ] );
			//------------
			// 親設定
			//------------
			if( parentObj != null )
			{
				// Without a parent object the controls are still created; only the reparenting is
				// skipped.
				if( btnCtrl != null )
				{
					btnCtrl.SetParentGameObject( parentObj );
				}
				if( msgCtrl != null )
				{
					msgCtrl.SetParentGameObject( parentObj );
				}
			}
		}
	}

	//==============================
	//
	//	クラス情報の初期化解除関数
	//
	//==============================
	private void Term()
	{
		//------------
		// ボタンの削除（逆順で削除する）
		//------------
		if( btnInfoes_ != null )
		{
			// Deletes in reverse of creation order, and within each button deletes the message
			// before the button. Each control is detached from its parent first and its reference
			// is cleared so a second Term call finds nothing to delete.
			for( int i = (int)BTN_ID.NUM - 1; i >= 0; i-- )
			{
				if( btnInfoes_[ i ].msgCtrl != null )
				{
					btnInfoes_[ i ].msgCtrl.SetParentGameObject( null );
					UIMng.GetInstance().DeleteControl( btnInfoes_[ i ].msgCtrl );
					btnInfoes_[ i ].msgCtrl	= null;
				}
				if( btnInfoes_[ i ].btnCtrl != null )
				{
					btnInfoes_[ i ].btnCtrl.SetParentGameObject( null );
					UIMng.GetInstance().DeleteControl( btnInfoes_[ i ].btnCtrl );
					btnInfoes_[ i ].btnCtrl	= null;
				}
			}
			// Nulling the array is what turns every other public method into a no-op after
			// teardown.
			btnInfoes_ = null;
		}
	}

	//==============================
	//
	//	ボタンの最適表示位置取得関数
	//
	//==============================
	private Vector3 GetButtonSuitableDispPos( BTN_ID id )
	{
		// The id is not used here, so both buttons get the same position.
		Vector3		suitablePos;
		//------------
		// ナビと本の表示位置とサイズを取得
		//------------
		Vector3		navigateBarPos	= HomeNaviBar.GetSuitableDispPos();
		Vector2		navigateBarSize	= HomeNaviBar.GetSuitableDispSize();
		Vector3		bookPos			= HomeTab.GetSuitableDispPos();
		Vector2		bookSize		= HomeTab.GetSuitableDispSize();
		//------------
		// 表示位置計算
		//------------
		suitablePos.x	= navigateBarPos.x;
		// Places the button's centre half a nav bar height above the top edge of the book. For
		// example, bookPos.y 100, bookSize.y 400 and a nav bar height of 80 give 100 + 200 + 40 =
		// 340.
		suitablePos.y	= bookPos.y + bookSize.y * 0.5f + navigateBarSize.y * 0.5f;
		suitablePos.z	= BTN_POS_Z;
		return suitablePos;
	}

	//==============================
	//
	//	ボタンの最適表示サイズ取得関数
	//
	//==============================
	private Vector2 GetButtonSuitableDispSize( BTN_ID id )
	{
		Vector2		suitableSize	= new Vector2();
		//------------
		// ナビの表示サイズを取得
		//------------
		Vector2		navigateBarSize	= HomeNaviBar.GetSuitableDispSize();
		//------------
		// 画面サイズ取得
		//------------
		float		resolutionRatio	= GameConst.GetResolutionRatio();
		float		dpiRatio		= GameConst.GetDpiRatio();
		//------------
		// 表示サイズ計算
		//------------
		suitableSize.y	= navigateBarSize.y * BTN_DISP_RATIO_Y;

		float		rate			= suitableSize.y / MSG_RES_SIZE_Y;
		// Relies on btnInfoes_ being non-null; it is only called from SetupButtonDisp, which
		// checks this first.
		suitableSize.x	= btnInfoes_[ (int)id ].msgDrawSize.x * rate + BTN_DISP_MARGIN_X / resolutionRatio * dpiRatio * 2.0f;
		return suitableSize;
	}

	//==============================
	//
	//	ボタン表示設定関数
	//
	//==============================
	private void SetupButtonDisp()
	{
		//============================================================
		//
		//	ボタンリストが無いなら終了
		//
		//============================================================
		if( btnInfoes_ == null )
		{
			return;
		}
		//============================================================
		//
		//	フォローボタン、フォロー解除ボタンの表示を設定する
		//
		//============================================================
		for( int i = 0; i < (int)BTN_ID.NUM; i++ )
		{
			UIWindowButtonCtrl	btnCtrl	= btnInfoes_[ i ].btnCtrl;
			UIMessageCtrl		msgCtrl	= btnInfoes_[ i ].msgCtrl;
			//------------
			// クラス有効状態
			//------------
			if( btnCtrl == null || msgCtrl == null )
			{
				// This ends the whole pass, not just this button, so later buttons keep last
				// frame's state.
				return;
			}
			//------------
			// 表示フラグ計算
			//------------
			bool	isDisp		= isDisp_ && btnInfoes_[ i ].isDisp;
			//------------
			// 表示状態計算
			//------------
			bool	isOn		= false;
			// The button is drawn as on while it has UI focus or while the caller has forced it
			// pressed with SetButtonPress.
			isOn	|= ( UIMng.GetInstance().GetFocusControl() == btnCtrl );
			isOn	|= btnInfoes_[ i ].isPress;
			//------------
			// パーツの状態設定
			//------------
			bool	isEnable	= isOperate_ && btnInfoes_[ i ].isOperate;
			btnCtrl.SetEnable( isEnable );
			btnCtrl.SetDisp( isDisp );
			//------------
			// ボタンの表示状態設定
			//------------
			Vector3		suitablePos		= GetButtonSuitableDispPos( (BTN_ID)i );
			Vector2		suitableSize	= GetButtonSuitableDispSize( (BTN_ID)i );

			btnCtrl.SetPos( suitablePos );
			btnCtrl.SetSize( suitableSize );
			// The off-state animation slot is switched between the on and off numbers from the
			// build info, so the highlight follows isOn without the button itself being pressed.
			btnCtrl.SetOffAnimNo( isOn ? g_winInfoList[ i ].animNoOn_ : g_winInfoList[ i ].animNoOff_ );
			//------------
			// メッセージの表示状態設定
			//------------
			float		rate			= suitableSize.y / MSG_RES_SIZE_Y;

			msgCtrl.SetEnable( isEnable );
			msgCtrl.SetDisp( isDisp );
			// The label is centred on the button's x and y, at its own depth.
			msgCtrl.SetPos( new Vector3( suitablePos.x, suitablePos.y, MSG_POS_Z ) );
			msgCtrl.SetScale( new Vector3( rate, rate, 1.0f ) );
		}
	}
}

}
