/*
 * Shows a gold amount as text inside the home navigation bar's area. SetGold only stores the
 * value. Update repositions and rescales the message every frame, and rebuilds the text through
 * the tag parser only when the gold value or the derived canvas size changes from the last drawn
 * one. Init registers the message from a static build list under its fixed name and Term deletes
 * that same list.
 */
using UnityEngine;

namespace Pelrania
{
	// 持ち物シーンの所持ゴールドを描画するクラス
	public class InventoryMenu : CommonPartsBase
	{
		// 位置
		private const float			MSG_POS_Z			= -18.77f;
		
		// 描画関係
		private const float			MSG_RES_SIZE_Y		= 64f;

		// テキスト情報（所持ゴールド）
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo( "MsgInvMG", Vector3.zero, Vector2.one, null ),
		};

		// 変数宣言
		private GameObject			base_;							// 親のオブジェクト
		private UIMessageCtrl		msgCtrl_;						// 持っているメッセージデータ
		private TextTagParser		parser_;
		/// <summary>
		/// The canvas size and gold value last drawn together decide whether Update has to rebuild
		/// the text.
		/// </summary>
		private Vector2				msgCanvasSize_;					// 最後のメッセージキャンバスサイズ
		private int					gold_;
		private int					msgGold_;

		// コンストラクタ
		// 引数：なし
		// 戻り値：なし
		public InventoryMenu()
		{
			Init();
		}

		// デストラクタ
		// 引数：なし
		// 戻り値：なし
		public void				PreDestroy()		{ Term(); }

		// 更新
		// 引数：なし
		// 戻り値：なし
		public void				Update()			
		{ 
			SetupMessageDisp();
		}

		// ゲームオブジェクトを取得
		// 引数：なし
		// 戻り値：ゲームオブジェクト
		public GameObject		GetGameObject()		{ return base_; }
		
		// 画面の操作をするかの設定
		// 引数：画面を操作可能かどうか
		// 戻り値：なし
		public void			SetUIEnable( bool isUIEnable ) 
		{ 
			if( msgCtrl_ != null )
			{
				// SetupMessageDisp enables the message again on each Update, so a false value here
				// lasts only until then.
				msgCtrl_.SetEnable( isUIEnable );
			}
		}

		// 描画設定
		// 引数：描画するかどうか
		// 戻り値：なし
		public override void	SetDisp( bool isDisp ) 		
		{ 
			SetDisp( isDisp, false );
		}

		// 描画設定
		// 引数：描画するかどうか
		// 戻り値：なし
		public override void	SetDisp( bool isDisp, bool isImmediately ) 		
		{ 
			isDisp_ = isDisp;
			if( msgCtrl_ != null )
			{
				msgCtrl_.SetDisp( isDisp_, isImmediately );
			}
		}

		/// <summary>
		/// The new value appears on the next Update, which compares it against msgGold_.
		/// </summary>
		public void				SetGold( int gold ) 	{ gold_ = gold; }

		// 初期化
		// 引数：なし
		// 戻り値：なし
		void Init()
		{
			// 基本メンバ変数の初期化
			isDisp_ = false;
			isOperate_ = true;

			// ゲームオブジェクトの作成
			base_ = new GameObject( "InventoryMenu" );
			solritor.Debug.Assert( base_ );

			// メッセージの作成
			UIMng.GetInstance().AddMessageList( g_msgInfoList );
			// 作ったメッセージを捜す
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( g_msgInfoList[ 0 ].name_ );
			// The control is found by the unchanged template name, since no per-instance suffix is
			// added.
			if( msgCtrl_ != null )
			{
				// 配色変更
				msgCtrl_.SetColor( GameConst.HOME_MSG_COLOR );
				// 親を設定
				if( base_ != null )
				{
					msgCtrl_.SetParentGameObject( base_ );
				}
			}
			// テキストタグ解析クラスを生成
			CreateTagParser();

			// 状態クリア
			msgCanvasSize_ = Vector2.zero;
			// Gold starts equal to its cache, so the first Update draws because the canvas size
			// differs from zero.
			gold_ = 0;
			msgGold_ = 0;
		}

		// 終端処理
		// 引数：なし
		// 戻り値：なし
		void Term()
		{
			// テキストタグ解析クラスを破棄
			DestroyTagParser();

			// メッセージ破棄
			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );

			// ゲームオブジェクト削除
			if( base_ != null )
			{
				Object.Destroy( base_ );
				base_ = null;
			}
		}

		// メッセージ表示を整える
		// 引数：なし
		// 戻り値：なし
		void SetupMessageDisp()
		{
			if( msgCtrl_ == null )
				return;

			Vector3 pos = GetMessageSuitableDispPos();
			Vector2 size = GetMessageSuitableDispSize();
			// For example, a bar height of 96 gives scale 1.5 and a canvas of size / 1.5, whose
			// height is always 64.
			float fontSize = size.y / MSG_RES_SIZE_Y;
			Vector3 posRevise = pos;
			Vector3 scaleRevise = new Vector3( fontSize, fontSize, 1.0f );
			msgCtrl_.SetEnable( true );
			msgCtrl_.SetDisp( isDisp_ );
			msgCtrl_.SetPos( posRevise );
			msgCtrl_.SetScale( scaleRevise );

			Vector2 msgCanvasSize = size / fontSize;
			// The text is rebuilt only when the scaled canvas or the gold value differs from the
			// last drawn one.
			if( msgCanvasSize != this.msgCanvasSize_ || this.gold_ != this.msgGold_ )
			{
				System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
				strBuilder.Length = 0;
				TextObj strObj = TextMng.GetTextObj( "MES_Inventory_Menu_Gold" );
				parser_.SetPresetText(0, gold_.ToString());
				strBuilder.Append( parser_.ParseText( strObj.GetDispText(0) ) );
				
				// Unlike the banner, which draws straight into its font, this hands the finished
				// string to the message control.
				msgCtrl_.StartMessage( strBuilder.ToString() );
				
				// サイズキープ
				msgCanvasSize_ = msgCanvasSize;
				msgGold_ = gold_;
			}
		}
		
		// メッセージ座標を画面解像度に適正な高さとする
		// 引数：なし
		// 戻り値：メッセージ座標
		Vector3 GetMessageSuitableDispPos()
		{
			Vector2 bnrSize = HomeNaviBar.GetSuitableDispSize();
			Vector3 dispPos;
			Vector2 screenSize = GameConst.GetResolution();
			float screenRatio = GameConst.GetResolutionRatio();
			dispPos.x = 0.0f;
			// Half the screen height minus half the bar height puts the text on the navigation
			// bar's vertical centre.
			dispPos.y = ( screenSize.y * 0.5f / screenRatio ) 
						- ( bnrSize.y * 0.5f );
			dispPos.z = MSG_POS_Z;
			return dispPos;
		}

		// メッセージ描画サイズを画面解像度に適応する
		// 引数：なし
		// 戻り値：メッセージ描画サイズ
		Vector2 GetMessageSuitableDispSize()
		{
			// The message area matches the navigation bar's size exactly.
			return HomeNaviBar.GetSuitableDispSize();
		}
		
		// テキストタグ解析クラスを作る
		// 引数：なし
		// 戻り値：なし
		void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}

		// テキストタグ解析クラスを破棄する
		// 引数：なし
		// 戻り値：なし
		void DestroyTagParser()
		{
			if( parser_ != null )
			{
				// Nulling the parser keeps a repeated Term from releasing it twice.
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
