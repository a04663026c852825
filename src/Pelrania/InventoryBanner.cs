/*
 * Builds and lays out, every frame, a banner for the inventory scene. It has a full-width bar, two
 * half-width sub-bars on the right and two item-count icons, and each bar pairs a UIMng window
 * button with a message control. Init registers the controls under names suffixed with a static
 * instance counter, parents them to base_ and creates the icons and a tag parser, and Term deletes
 * them again. Update runs SetupButtonDisp, which recomputes every position and size from the
 * current resolution on each call. It redraws text only when a cached value (slot counts,
 * job/level/gold, coin/key counts or canvas size) changes. Shop mode hides both sub-bars and the
 * icons and moves the banner below the shop bar.
 */
using UnityEngine;

namespace Pelrania
{
	// 持ち物シーンのバナーを描画するクラス
	public class InventoryBanner : CommonPartsBase
	{
		// ボタン
		public enum BTN_ID
		{
			/// <summary>
			/// These values index btnInfoes_, g_infoList and g_msgInfoList in step, and NUM sizes
			/// every loop over them, so a new entry needs a matching build info in both static
			/// arrays.
			/// </summary>
			BANNER,
			SUB_BAR,
			SUB_BAR_2,

			NUM,
		}

		// 位置
		private const float			BTN_POS_Z				= -17.25f;
		private const float			BAR_POS_Z				= -17.27f;
		private const float			MSG_POS_Z				= -17.29f;

		// バナー関係
		// バナーの種類
		public enum BannerMessageMode
		{
			/// <summary>
			/// Code only ever compares the mode against InventoryShop, so None and Inventory lay
			/// out and draw the same way.
			/// </summary>
			None,
			Inventory,
			InventoryShop,	// ショップ
		
			Num,
		}

		private BannerMessageMode	bannerMessageMode_;		// バナーの文字表示タイプ

		// 描画サイズ
		private const float			BNR_DISP_SIZE_Y			= 40f;
		/// <summary>
		/// The sub-bars take this fraction of the scaled screen width, e.g. 1080 / ratio 1 * 0.5 =
		/// 540.
		/// </summary>
		private const float			SUB_BAR_DISP_SIZE_RATIO_X = 0.5f;
		private const float			SUB_BAR_DISP_SIZE_Y		= 48f;
		/// <summary>
		/// The message height is this fraction of its bar's height, and the vertical scale is
		/// derived from that height.
		/// </summary>
		private const float			BNR_MSG_DISP_SIZE_RATIO_Y	= 0.6f;
		private const float			SUB_BAR_MSG_DISP_SIZE_RATIO_Y = 0.6f;
		// メッセージの表示領域のpadding
		private const float			BNR_MSG_DISP_MARGIN_RATIO_LX = 0.05f;
		private const float			BNR_MSG_DISP_MARGIN_RATIO_RX = 0.05f;
		/// <summary>
		/// These are the left and right margins of the job-and-level and gold texts, as fractions
		/// of canvas width; 0.1 on each side leaves the 0.8 used as the first width limit in
		/// SetupButtonDisp.
		/// </summary>
		private const float			SUB_BAR_MSG_DISP_MARGIN_RATIO_LX = 0.1f;
		private const float			SUB_BAR_MSG_DISP_MARGIN_RATIO_RX = 0.1f;
		/// <summary>
		/// The narrower margins are used once text overflows 0.8 of the canvas; 0.075 on each side
		/// matches the second limit of 0.85.
		/// </summary>
		private const float			SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX = 0.075f;
		private const float			SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_RX = 0.075f;
		/// <summary>
		/// This is the gap in canvas units counted between the two texts of a sub-bar when their
		/// total width is measured.
		/// </summary>
		private const float			SUB_BAR_MSG_DISP_PADD = 16f;

		// メッセージ
		// 描画関係
		private const float			MSG_RES_SIZE_Y			= 32f;
		/// <summary>
		/// This is the icon size in sprite units, used both for the width estimate and for placing
		/// icons left of their counts.
		/// </summary>
		private const float			MONEY_ICON_SIZE			= 64f;
		private const float			MONEY_ICON_SIZE_RATIO	= (0.245f);
		// カラー
		private static Color g_bannerMsgColor = GameConst.HOME_MSG_COLOR;
		private static Color g_subBarMsgColor = Color.black;

		// 情報・各ボタンの生成情報（バナー・サブバー１）。
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[] 
		{
			new UIWindowButtonBuildInfo( "WinInBn", Vector3.zero, Vector2.zero, 
								 		 GameConst.CommonInventoryBarUvs, false,
								 		 0, 0, 0, "common/button_01", string.Empty ),
			new UIWindowButtonBuildInfo( "WinInSB", Vector3.zero, Vector2.zero, 
								 		 GameConst.CommonShopSubBarUvs, true,
								 		 0, 0, 0, "common/button_01", string.Empty ),
			new UIWindowButtonBuildInfo( "WinInSB2", Vector3.zero, Vector2.zero, 
								 		 GameConst.CommonShopSubBarUvs, true,
								 		 0, 0, 0, "common/button_01", string.Empty ),
			
		};

		// メッセージデータ
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo( "MsgInBn", Vector3.zero, Vector2.zero, string.Empty ),
			new UIMessageBuildInfo( "MsgInSB", Vector3.zero, Vector2.zero, string.Empty ),
			new UIMessageBuildInfo( "MsgInSB2", Vector3.zero, Vector2.zero, string.Empty ),
		};

		// 生成したインスタンスの通し番号
		private static int			totalIndex_ = 0;

		// ボタンの情報
		private struct BtnInfo
		{
			/// <summary>
			/// This is ANDed with the overall isDisp_, so a bar shows only when both are true.
			/// </summary>
			public bool				isDisp;								// 描画認識
			public bool				isOperate;							// 操作受付
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl 	msgCtrl;
			/// <summary>
			/// This caches the canvas size of the last drawn text, and a different size forces a
			/// redraw even when the values are unchanged.
			/// </summary>
			public Vector2			msgCanvasSize;						// 最後のメッセージキャンバスサイズ

            /// <summary>
            /// Init creates every entry with both flags true; the controls are attached afterwards.
            /// </summary>
            public BtnInfo( bool _isDisp, bool _isOperate )
			{
				isDisp		= _isDisp;
				isOperate	= _isOperate;
				btnCtrl		= null;
				msgCtrl		= null;
				msgCanvasSize = Vector2.zero;
			}
		}

		/// <summary>
		/// These values index moneyIcon_ and moneyIconPos_, and Num sizes both arrays.
		/// </summary>
		public enum MONEY
		{
			ChestKey,
			BattleCoin,
			
			Num,
		}

		// 変数宣言
		private GameObject			base_;								// 親のオブジェクト
		/// <summary>
		/// This is null after Term, which makes every public method that checks it a no-op.
		/// </summary>
		private BtnInfo[]			btnInfoes_;							// 持っているボタンデータ

		/// <summary>
		/// These caches start at -1 so the first shown frame sees a difference for any non-negative
		/// value and draws.
		/// </summary>
		private int					msgUsedSlotNum_;					// 最後に描画したバッグスロットの使用数
		private int					msgSlotNum_;						// 最後に描画したバッグスロット量の数
		private PlayerJob			msgJob_;							// 最後に描画したバッグの情報
		private int					msgLevel_;
		private int					msgGold_;

		/// <summary>
		/// These are compared only in the SUB_BAR_2 branch; a mismatch, or a canvas size change,
		/// triggers a redraw of the counts and icon placement.
		/// </summary>
		private int 				msgKey_;
		private int					msgBattleCoin_;
		private solritor.Sprite[] 		moneyIcon_;							// お金情報アイコン
		/// <summary>
		/// This holds world x/y positions derived from the drawn text positions, and z is added
		/// when they are applied.
		/// </summary>
		private Vector2[]			moneyIconPos_;						// お金情報アイコンポジション
		/// <summary>
		/// One parser is shared by every bar, so preset slots 0 and 1 are set again right before
		/// each ParseText.
		/// </summary>
		private TextTagParser		parser_;


		// コンストラクタ
		// 引数：なし
		// 戻り値：なし
		public InventoryBanner()
		{
			// All controls and icons are created here, and PreDestroy must be called to delete
			// them from UIMng.
			Init();
		}
		
		// デストラクタ
		// 引数：なし
		// 戻り値：なし
		public void			PreDestroy()		{ Term(); }

		// 更新
		// 引数：なし
		// 戻り値：なし
		public void			Update()			
		{ 
			// This must run every frame, because layout, enable state and text refresh all happen
			// there.
			SetupButtonDisp();
		}

		// ゲームオブジェクトを取得
		// 引数：なし
		// 戻り値：ゲームオブジェクト
		public GameObject	GetGameObject()		{ return base_; }

		// 画面の操作をするかの設定
		// 引数：画面を操作可能かどうか
		// 戻り値：なし
		public void			SetUIEnable( bool isUIEnable ) 
		{ 
			// SetupButtonDisp sets both controls enabled again on each Update, so this setting
			// lasts only until the next Update.
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < ( int )BTN_ID.NUM; i++ )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null )
					{
						btnCtrl.SetEnable( isUIEnable );
					}
					UIMessageCtrl msgCtrl = btnInfoes_[ i ].msgCtrl;
					if( msgCtrl != null )
					{
						msgCtrl.SetEnable( isUIEnable );
					}
				}
			}
		}

		// 描画設定
		// 引数：描画するかどうか
		// 戻り値：なし
		public override void SetDisp( bool isDisp ) 	
		{ 
			// Forwards as a non-immediate change.
			SetDisp( isDisp, false );
		}

		// 描画設定
		// 引数：描画するかどうか
		// 戻り値：なし
		public override void SetDisp( bool isDisp, bool isImmediately ) 	
		{ 
			// The flag is kept so that SetupButtonDisp can reapply it each frame together with the
			// per-bar flags.
			isDisp_ = isDisp;
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < ( int )BTN_ID.NUM; i++ )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null )
					{
						btnCtrl.SetDisp( isDisp_ && btnInfoes_[ i ].isDisp, isImmediately );
					}
					UIMessageCtrl msgCtrl = btnInfoes_[ i ].msgCtrl;
					if( msgCtrl != null )
					{
						msgCtrl.SetDisp( isDisp_ && btnInfoes_[ i ].isDisp, isImmediately );
					}
				}
			}
			if( moneyIcon_ != null )
			{
				for( int i = 0; i < ( int )MONEY.Num; i++ )
				{
					if( moneyIcon_[ i ] == null )
						continue;
					// Icons follow the overall flag, SUB_BAR_2's own flag and the shop mode.
					bool isIconDisp = isDisp_ && bannerMessageMode_ != BannerMessageMode.InventoryShop &&
									  ( btnInfoes_ == null || btnInfoes_[ ( int )BTN_ID.SUB_BAR_2 ].isDisp );
					// When btnInfoes_ is already null, only the overall flag and the mode decide
					// the icons' visibility.
					moneyIcon_[ i ].SetDisp( isIconDisp, isImmediately );
				}
			}
		}

		// ボタン操作中かのチェック
		// 引数：なし
		// 戻り値：操作中判定、true：操作中　false：非操作中
		public bool			IsOperating() 
		{
			if( btnInfoes_ != null )
			{
				// Returns true as soon as any bar's button is mid-operation, and false when none
				// are or the controls are gone.
				for( int i = 0; i < ( int )BTN_ID.NUM; i++ )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null && btnCtrl.IsOperating() )
					{
						return true;
					}
				}
			}
			return false;		
		}

		public void			ResetAllButton() 
		{
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < ( int )BTN_ID.NUM; i++ )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null )
					{
						btnCtrl.Reset();
					}
				}
			}
		}

		// ボタンを表示するか設定
		// 引数：描画ID、描画するかどうか
		// 戻り値：なし
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			if( btnInfoes_ != null )
			{
				// This only stores the flag; it reaches the controls on the next Update or
				// SetDisp.
				btnInfoes_[ (int)id ].isDisp = isDisp;
			}
		}
		
		// ボタンを操作可能にするか設定
		// 引数：ボタンID、操作可能かどうか
		// 戻り値：なし
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			if( btnInfoes_ != null )
			{
				// This is ANDed with isOperate_ in SetupButtonDisp, and shop mode still forces the
				// sub-bars to be non-operable.
				btnInfoes_[ (int)id ].isOperate = isOperate;
			}
		}

		// ボタンを押されたかのチェック
		// 引数：ID
		// 戻り値：ボタン押下判定、true：押されている　false：押されていない
		public bool IsButtonDecide( BTN_ID id )
		{
			if( btnInfoes_ != null )
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[ (int)id ].btnCtrl;
				if( btnCtrl != null )
				{
					return btnCtrl.IsDecide();
				}
			}
			return false;
		}

		// バナーのメッセージ表示情報を設定
		// 引数：メッセージ表示の情報
		// 戻り値：なし
		public void SetBannerMessageMode( BannerMessageMode mode )
		{
			// Takes effect at the next Update, where it changes visibility and the banner's
			// vertical position.
			bannerMessageMode_ = mode;
		}

		// 初期化
		// 引数：なし
		// 戻り値：なし
		void Init()
		{
			// The post-increment gives the first instance 0, so its names become e.g. "WinInBn_0"
			// and "MsgInBn_0", which keeps each instance's lookups apart.
			int totalIndex = totalIndex_++;
			// 基本メンバ変数の初期化
			isDisp_ = false;
			isOperate_ = true;
			bannerMessageMode_ = BannerMessageMode.None;

			// ゲームオブジェクトの作成
			base_ = new GameObject( "InventoryBanner" );
			solritor.Debug.Assert( ( bool )base_ );

			btnInfoes_ = new BtnInfo[ ( int )BTN_ID.NUM ];
			for( int i = 0; i < ( int )BTN_ID.NUM; i++ )
			{
				btnInfoes_[ i ] = new BtnInfo( true, true );
			}
			for( int i = 0; i < ( int )BTN_ID.NUM; i++ )
			{
				// ボタンの作成と登録
				string btnName = g_infoList[ i ].name_ + "_" + totalIndex;
				// The template is cloned so that renaming leaves the shared static entry with its
				// base name for later instances.
				UIWindowButtonBuildInfo localInfo = g_infoList[ i ].Clone();
				localInfo.name_ = btnName;
				UIMng.GetInstance().AddWindowButton( localInfo );
				// 作ったボタンを捜す
				UIWindowButtonCtrl btnCtrl = 
						(UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( btnName );
				// Each control is registered and then looked up by its new name; if the lookup
				// fails the field stays null and every later loop skips it.
				if( btnCtrl != null )
				{	// ボタンが見つかれば、管理下へ追加
					btnInfoes_[ i ].btnCtrl = btnCtrl;
					// 親を設定
					if( base_ != null )
					{
						btnCtrl.SetParentGameObject( base_ );
					}
				}
				// メッセージの作成と登録
				string msgName = g_msgInfoList[ i ].name_ + "_" + totalIndex;
				UIMessageBuildInfo localMsgInfo = g_msgInfoList[ i ].Clone();
				localMsgInfo.name_ = msgName;
				UIMng.GetInstance().AddMessage( localMsgInfo );
				// 作ったメッセージを捜す
				UIMessageCtrl msgCtrl = 
						(UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgName );
				if( msgCtrl != null )
				{	// メッセージが見つかれば、管理下へ追加
					btnInfoes_[ i ].msgCtrl = msgCtrl;
					// The banner text (index 0) is left-aligned in the home message colour; both
					// sub-bars use black with default alignment.
					if( i == 0 )
					{
						// 配色変更
						msgCtrl.SetColor( g_bannerMsgColor );
						msgCtrl.SetAlign( Message.AlignH.Left, Message.AlignV.Center );
					}
					else if( i == 1 || i == 2 )
					{
						msgCtrl.SetColor( g_subBarMsgColor );
					}
					// 親を設定
					if( base_ != null )
					{
						msgCtrl.SetParentGameObject( base_ );
					}
				}
			}
			// お金表示アイコンを取得
			moneyIcon_ = new solritor.Sprite[ ( int )MONEY.Num ];
			moneyIconPos_ = new Vector2[ ( int )MONEY.Num ];
			for (int i = 0; i < (int)( MONEY.Num ); i++) {
				// Both icons load the same sprite sheet, and the animation number then picks the
				// key or battle-coin image.
				moneyIcon_[ i ] = new solritor.Sprite( 0 );
				solritor.Debug.Assert( moneyIcon_ != null );
				moneyIcon_[ i ].Load( "ing_icon/ing_icon.uss", string.Empty);
				if( i == (int)( MONEY.ChestKey ) )
				{
					moneyIcon_[ i ].SetAnimNo( GameConst.KEY_ITEM_ID );
				}
				else if( i == (int)( MONEY.BattleCoin ) )
				{
					moneyIcon_[ i ].SetAnimNo( GameConst.BATTLE_COIN_ITEM_ID );
				}
				moneyIconPos_[ i ] = new Vector2();
			}
			// テキストタグ解析クラスを生成
			CreateTagParser();

			// 状態クリア
			msgUsedSlotNum_ 	= -1;
			// A Warrior job with level -1 makes the first job/level comparison differ for any
			// non-negative level.
			msgSlotNum_			= -1;
			msgJob_				= PlayerJob.Warrior;
			msgLevel_			= -1;
			msgGold_			= -1;
		}

		// 終端処理
		// 引数：なし
		// 戻り値：なし
		void Term()
		{
			// テキストタグ解析クラスを破棄
			DestroyTagParser();

			// ボタン・メッセージの削除
			if( btnInfoes_ != null )
			{
				// For each bar the message is deleted before its button, and both fields are
				// nulled so a second Term does nothing.
				for (int i = 0; i < (int)( BTN_ID.NUM ); i++) {
					if( btnInfoes_[ i ].msgCtrl != null )
					{
						UIMng.GetInstance().DeleteControl( btnInfoes_[ i ].msgCtrl );
						btnInfoes_[ i ].msgCtrl = null;
					}
					if( btnInfoes_[ i ].btnCtrl != null )
					{
						UIMng.GetInstance().DeleteControl( btnInfoes_[ i ].btnCtrl );
						btnInfoes_[ i ].btnCtrl = null;
					}
				}
				// From here on, SetUIEnable, SetDisp, IsOperating and the other accessors skip
				// their work.
				btnInfoes_ = null;
			}
			//お金表示アイコンを解放
			if( moneyIcon_ != null )
			{
				for (int i = 0; i < (int)( MONEY.Num ); i++) {
					if( moneyIcon_[ i ] == null )
						continue;
					// Each icon is released and its slot nulled, so SetDisp's null check skips it
					// afterwards.
					moneyIcon_[ i ].PreDestroy( false );
					moneyIcon_[ i ] = null;
				}
			}
			// ゲームオブジェクト削除
			if( base_ != null )
			{
				Object.Destroy( base_ );
				base_ = null;
			}
		}

		// ボタン表示を整える
		// 引数：なし
		// 戻り値：なし
		void SetupButtonDisp()
		{
			if( btnInfoes_ == null )
				return;

			// ボタンの座標とサイズを解像度向けに変更
			bool isShopMode = ( bannerMessageMode_ == BannerMessageMode.InventoryShop );
			for( int i = 0; i < ( int )BTN_ID.NUM; i++ )
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[ i ].msgCtrl;
				if( btnCtrl == null || msgCtrl == null )
					continue;
				bool isDisp = isDisp_ && btnInfoes_[ i ].isDisp;
				bool isOperate = isOperate_ && btnInfoes_[ i ].isOperate;
				if( isShopMode )
				{
					// Only BANNER survives shop mode; the sub-bars are forced hidden and
					// non-operable whatever their own flags say.
					if ( i != (int)( BTN_ID.BANNER ) ) {
						isDisp = false;
						isOperate = false;
					}
				}
				// Enabling is forced on every frame, which overrides SetUIEnable.
				btnCtrl.SetEnable( true );
				btnCtrl.SetDisp( isDisp );
				btnCtrl.SetInput( isOperate );
				// ボタンの座標を解像度とdpi向けに変更
				Vector3 posRevise = GetButtonSuitableDispPos( (BTN_ID)( i ), isShopMode );
				Vector2 sizeRevise = GetButtonSuitableDispSize( (BTN_ID)( i ) );
				btnCtrl.SetPos( posRevise );
				btnCtrl.SetSize( sizeRevise );
				// A decided button is reset within this same update.
				if( btnCtrl.IsDecide() )
				{	// 押されたBTNは戻す
					btnCtrl.Reset();
				}

				// メッセージの座標を解像度向けに変更
				Vector3 msgPosRevise = GetMessageSuitableDispPos( (BTN_ID)( i ), isShopMode );
				Vector2 msgSizeRevise = GetMessageSuitableDispSize( (BTN_ID)( i ) );
				// For example, a message height of 24 gives scale 24/32 = 0.75, and the canvas
				// becomes size / 0.75, so its height is always 32 and its width grows as the scale
				// shrinks.
				float fontSize = msgSizeRevise.y / MSG_RES_SIZE_Y;
				Vector2 msgCanvasSize = msgSizeRevise / fontSize;
				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isDisp );
				// The icons follow SUB_BAR_2's effective visibility each frame, overriding what
				// SetDisp set; in shop mode isDisp is false, so they hide.
				if( i == (int)( BTN_ID.SUB_BAR_2 ) && moneyIcon_ != null )
				{
					for( int j = 0; j < ( int )MONEY.Num; j++ )
					{
						if( moneyIcon_[ j ] != null )
							moneyIcon_[ j ].SetDisp( isDisp, false );
					}
				}
				msgCtrl.SetPos( msgPosRevise );
				msgCtrl.SetScale( new Vector3( fontSize, fontSize, 1.0f ) );
				// メッセージ表示を更新
				if( isDisp )
				{
					if( i == 0 )
					{
						int usedSlotNum = InventoryData.Inventory.GetUsedSlotNum();
						int slotNum = InventoryData.Inventory.SlotNum;
						if( usedSlotNum != this.msgUsedSlotNum_ || 
							slotNum != this.msgSlotNum_ ||
							msgCanvasSize != btnInfoes_[ i ].msgCanvasSize )
						{
							System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
							strBuilder.Length = 0;
							solritor.Font font = msgCtrl.GetMessage().GetFont();
							parser_.SetPresetText(0, usedSlotNum.ToString());
							parser_.SetPresetText(1, slotNum.ToString());
							// Usage above capacity selects the over-capacity text; both texts
							// receive the used count in slot 0 and the capacity in slot 1.
							if ( usedSlotNum > slotNum ) {
								strBuilder.Append(parser_.ParseText( TextMng.GetTextObj("MES_Inventory_Banner_SlotOver").GetDispText(0)));
							}
							else {
								strBuilder.Append(parser_.ParseText( TextMng.GetTextObj("MES_Inventory_Banner_Slot").GetDispText(0)));
							}
							string str = strBuilder.ToString();
							Vector2 stringSize = font.GetStringDrawSize( str );
							// The measured width and the canvas width go to GetSizeReducedString,
							// and its result is what gets drawn.
							str = TimelineDataHelper.GetSizeReducedString( str, stringSize.x, msgCanvasSize.x );

							font.ClearDraw();
							// The size is measured again because the returned string may differ
							// from the one measured before.
							stringSize = font.GetStringDrawSize( str );
							// An offset of half the height upward centres the text vertically on
							// the message origin; x is 0 because the banner message is
							// left-aligned.
							font.DrawString( str, new Vector2( 0, stringSize.y * -0.5f ), true );

							// 状態キープ
							this.msgUsedSlotNum_ 	= usedSlotNum;
							this.msgSlotNum_		= slotNum;
							// サイズキープ
							btnInfoes_[ i ].msgCanvasSize = msgCanvasSize;
						}
					}
					else if( i == 1 )
					{
						PlayerData player = PlayerMng.GetInstance().MyPlayer;
						// Without a player, Warrior at level 0 is shown.
						PlayerJob job = ( player != null )? player.Job : PlayerJob.Warrior;
						int jobLevel = ( player != null )? player.GetCurrentJobLevel() : 0;
						int gold = InventoryData.Inventory.Gold;
						if( job != this.msgJob_ ||
							jobLevel != this.msgLevel_ ||
							gold != this.msgGold_ || 
							msgCanvasSize != btnInfoes_[ i ].msgCanvasSize )
						{
							System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
							strBuilder.Length = 0;
							solritor.Font font = msgCtrl.GetMessage().GetFont();
							// The job name comes from the text key "MES_Job_" plus the enum name,
							// e.g. "MES_Job_Warrior".
							parser_.SetPresetText(0, TextMng.GetTextObj( "MES_Job_" + job.ToString() ).GetDispText( 0 ) );
							parser_.SetPresetText(1, jobLevel.ToString());
							strBuilder.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Prop_JobAndLevel" ).GetDispText( 0 ) ) );
							string jobAndLevelText = strBuilder.ToString();
							strBuilder.Length = 0;
							// Slot 0 is reused for the gold amount after the job-and-level text
							// has been parsed.
							parser_.SetPresetText(0, gold.ToString() );
							strBuilder.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Shop_Item_Price" ).GetDispText(0) ) );
							string goldText = strBuilder.ToString();
							Vector2 size;
							float strTotalWith = font.GetStringDrawLength( jobAndLevelText ) + SUB_BAR_MSG_DISP_PADD + font.GetStringDrawLength( goldText );
							float maxDispWidth = msgCanvasSize.x * 0.8f;
							bool isUseShortMargin = false;
							// The limit loosens once: for a canvas 550 wide, 0.8 gives 440, and a
							// total of 500 exceeds it, so the limit becomes 467.5 and the short
							// margins are used.
							if( strTotalWith > maxDispWidth )
							{
								maxDispWidth = msgCanvasSize.x * 0.85f;
								isUseShortMargin = true;
							}
							if( strTotalWith > maxDispWidth && strTotalWith > 0.0f )
							{// 文字サイズを圧縮
								// Continuing that example, (int)(467.5 * 100 / 500) = 93, so both
								// texts are wrapped in a 93% horizontal size tag.
								int sizePercent = (int)( maxDispWidth * 100.0f / strTotalWith );
								strBuilder.Length = 0;
								strBuilder.Append( "<size=" );
								strBuilder.Append( sizePercent );
								strBuilder.Append( ",100>" );
								strBuilder.Append( jobAndLevelText );
								strBuilder.Append( "</size>" );
								jobAndLevelText = strBuilder.ToString();
								strBuilder.Length = 0;
								strBuilder.Append( "<size=" );
								strBuilder.Append( sizePercent );
								strBuilder.Append( ",100>" );
								strBuilder.Append( goldText );
								strBuilder.Append( "</size>" );
								goldText = strBuilder.ToString();
							}

							font.ClearDraw();
							
							size = font.GetStringDrawSize( jobAndLevelText );
							// The left text starts at canvas.x * -0.4, or at -0.425 with the short
							// margins, measured from the canvas centre.
							font.DrawString( jobAndLevelText
										, new Vector2( msgCanvasSize.x * ( -0.5f + ( ( isUseShortMargin ) ? SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX : SUB_BAR_MSG_DISP_MARGIN_RATIO_LX ) )
										, 		 	   size.y * -0.5f ), true );
							size = font.GetStringDrawSize( goldText );
							// The gold text is right-aligned: its start is the right margin point
							// minus its own width, e.g. 0.4 * 500 - width.
							font.DrawString( goldText
										, new Vector2( msgCanvasSize.x * ( 0.5f + -( ( isUseShortMargin ) ? SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_RX  : SUB_BAR_MSG_DISP_MARGIN_RATIO_RX ) ) + size.x * -1,
														size.y * -0.5f ), true );

							// 状態キープ
							this.msgJob_	= job;
							this.msgLevel_	= jobLevel;
							this.msgGold_	= gold;
							// サイズキープ
							btnInfoes_[ i ].msgCanvasSize = msgCanvasSize;
						}
					}
					else if( i == 2 )
					{
						// The count strings and any size tags are rebuilt every shown frame, and
						// only the drawing below is gated by the cache comparison.
						string keyNum = string.Empty;
						string battleCoinNum = string.Empty;
						System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
						int battleCoin = InventoryData.Inventory.BattleCoin;
						strBuilder.Length = 0;
						strBuilder.Append( "×" + battleCoin.ToString() );
						battleCoinNum = strBuilder.ToString();

						int key = InventoryData.Inventory.ChestKey;
						strBuilder.Length = 0;
						strBuilder.Append( "×" + key.ToString() );
						keyNum = strBuilder.ToString();
						
						solritor.Font font = msgCtrl.GetMessage().GetFont();
						// アイコンの拡大率
						Vector2 iconScale = sizeRevise;
						// パラメータの作成
						if( moneyIcon_ != null )
						{
							// アイコンサイズを画面解像度へ調整
							float RES_ICON_SIZE_RATIO = 1.0f;
							// The icons are capped at 20% of the scaled screen width, e.g. width
							// 300 at ratio 1 gives a cap of 60, so 60/64 = 0.9375 and the scale
							// becomes 0.245 * 0.9375 ≈ 0.23.
							float maxIconsize = GameConst.GetResolution().x * 0.20f / GameConst.GetResolutionRatio();
							if( MONEY_ICON_SIZE > maxIconsize )
								RES_ICON_SIZE_RATIO = maxIconsize / MONEY_ICON_SIZE;
							// アイコンサイズを縮小
							iconScale.x = MONEY_ICON_SIZE_RATIO * RES_ICON_SIZE_RATIO;
							iconScale.y = MONEY_ICON_SIZE_RATIO * RES_ICON_SIZE_RATIO;
						}

						// The width estimate adds two icon widths converted to canvas units by
						// dividing by fontSize, plus the padding between the pairs.
						float strTotalWith = font.GetStringDrawLength( battleCoinNum ) 
											+ SUB_BAR_MSG_DISP_PADD 
											+ ( MONEY_ICON_SIZE / fontSize )
											+ font.GetStringDrawLength( keyNum ) 
											+ ( new Vector2( MONEY_ICON_SIZE / fontSize, 0 ) ).x;
						float maxDispWidth = msgCanvasSize.x * 0.8f;
						if( strTotalWith > maxDispWidth )
						{
							maxDispWidth = msgCanvasSize.x * 0.85f;
						}
						if( strTotalWith > maxDispWidth && strTotalWith > 0.0f )
						{	// ｻｲｽﾞ圧縮
							int sizePercent = (int)( maxDispWidth * 100.0f / strTotalWith );
							strBuilder.Length = 0;
							strBuilder.Append( "<size=" );
							strBuilder.Append( sizePercent );
							strBuilder.Append( ",100>" );
							strBuilder.Append( battleCoinNum );
							strBuilder.Append( "</size>" );
							battleCoinNum = strBuilder.ToString();

							strBuilder.Length = 0;
							strBuilder.Append( "<size=" );
							strBuilder.Append( sizePercent );
							strBuilder.Append( ",100>" );
							strBuilder.Append( keyNum );
							strBuilder.Append( "</size>" );
							keyNum = strBuilder.ToString();
						}

						if( battleCoin != this.msgBattleCoin_ ||
							key != this.msgKey_ || 
							msgCanvasSize != btnInfoes_[ i ].msgCanvasSize )
						{
							font.ClearDraw();
							Vector2 size = font.GetStringDrawSize( battleCoinNum );
							// The coin count sits at 40% left of centre, shifted right by three
							// scaled icon widths to leave room for its icon.
							Vector2 coinPos = new Vector2( ( msgCanvasSize.x * ( -0.4f ) ) + ( ( MONEY_ICON_SIZE * iconScale.x ) * 3 ),
														size.y * -0.5f );
							font.DrawString( battleCoinNum, coinPos, true );

							size = font.GetStringDrawSize( keyNum );
							// The key count is right-aligned so that it ends at 40% right of
							// centre.
							Vector2 keyPos = new Vector2( ( msgCanvasSize.x * ( 0.4f ) ) + ( size.x * -1 ),
													size.y * -0.5f );
							font.DrawString( keyNum, keyPos, true );

							if( moneyIcon_ != null )
							{
								int coinIndex = (int)( MONEY.BattleCoin );
								moneyIcon_[ coinIndex ].SetScale( iconScale );
								// The canvas x is converted to world space by multiplying by
								// fontSize, the icon is moved one scaled icon width left of its
								// count, and its y is taken from the button.
								moneyIconPos_[ coinIndex ] = new Vector2( msgCtrl.GetPos().x + ( coinPos.x * fontSize ) - MONEY_ICON_SIZE * iconScale.x, 
																	btnCtrl.GetPos().y );
								moneyIcon_[ coinIndex ].SetPos( new Vector3( moneyIconPos_[ coinIndex ].x, moneyIconPos_[ coinIndex ].y, -17.47f ) );

								int keyIndex = (int)( MONEY.ChestKey );
								moneyIcon_[ keyIndex ].SetScale( iconScale );
								moneyIconPos_[ keyIndex ] = new Vector2( msgCtrl.GetPos().x + ( keyPos.x * fontSize ) - MONEY_ICON_SIZE * iconScale.x,
																	btnCtrl.GetPos().y );
								moneyIcon_[ keyIndex ].SetPos( new Vector3( moneyIconPos_[ keyIndex ].x, moneyIconPos_[ keyIndex ].y, -17.47f ) );
							}
						}
						if( moneyIcon_ != null )
						{
							for( int j = 0; j < ( int )MONEY.Num; j++ )
							{
								// Both icons are updated every shown frame, not only on redraw.
								moneyIcon_[ j ].Update();
							}
						}

						// 状態キープ
						this.msgKey_ = key;
						// The caches are written every shown frame, even when nothing was redrawn.
						this.msgBattleCoin_ = battleCoin;
						// サイズキープ
						btnInfoes_[ i ].msgCanvasSize = msgCanvasSize;
					}
				}
			}
		}
		
		// バナー座標を画面解像度に適正な高さとする
		// 引数：持ち物シーンにバナーを描画するか（ショップと共に描画するならtrue）
		// 戻り値：バナー座標
		public static Vector3 GetSuitableDispPos( bool isInShop = false )
		{
			// These static helpers let other screens size and place themselves around the banner
			// without an instance.
			return GetButtonSuitableDispPos( BTN_ID.BANNER, isInShop );
		}

		// バナー描画サイズを画面解像度に適応する
		// 引数：なし
		// 戻り値：バナー描画サイズ
		public static Vector2 GetSuitableDispSize()
		{
			return GetButtonSuitableDispSize( BTN_ID.BANNER );
		}

		// ボタン座標を取得
		// 引数：ボタンID、持ち物シーンにバナーを描画するか（ショップと共に描画するならtrue）
		// 戻り値：ボタン座標
		public static Vector3 GetButtonSuitableDispPos( BTN_ID id, bool isInShop = false )
		{
			Vector3 dispPos;
			
			// The positions depend on the HomeNaviBar and ShopBanner sizes, so the banner stacks
			// directly under those bars.
			Vector2 homeBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 shopBarSize = ShopBanner.GetSuitableDispSize();
			Vector2 btnSize = GetButtonSuitableDispSize( id );
			Vector2 screenSize = GameConst.GetResolution();
			float screenRatio = GameConst.GetResolutionRatio();

			switch (id) {
			case InventoryBanner.BTN_ID.BANNER:
			// Unknown IDs fall through to the banner layout.
			default:
				dispPos.x = 0.0f;
				if( isInShop == false )
				{
					// For example, height 1920 at ratio 1 gives 960 - (homeBar.y + half the banner
					// height), which puts the banner's top edge against the home bar's bottom.
					dispPos.y = ( screenSize.y * 0.5f / screenRatio )
								- ( (homeBarSize.y) + (btnSize.y * 0.5f) );
				}
				else
				{
					// In the shop, the shop bar's height is also subtracted, so the banner sits
					// under both bars.
					dispPos.y = ( screenSize.y * 0.5f / screenRatio )
								- ( ( homeBarSize.y
								  +   shopBarSize.y)
								  +   btnSize.y * 0.5f );
				}
				dispPos.z = BTN_POS_Z;
				break;
			case InventoryBanner.BTN_ID.SUB_BAR:
				// Right-aligned: with width 1080 the bar is 540 wide, so x = 540 - 270 = 270 and
				// its right edge meets the screen edge.
				dispPos.x = ( screenSize.x / screenRatio * 0.5f ) + ( btnSize.x * -0.5f );
				dispPos.y = ( screenSize.y * 0.5f / screenRatio )
							- ( ( homeBarSize.y) + (btnSize.y * 0.5f) );
				dispPos.z = BAR_POS_Z;
				break;
			case InventoryBanner.BTN_ID.SUB_BAR_2:
				dispPos.x = ( screenSize.x / screenRatio * 0.5f ) + ( btnSize.x * -0.5f );
				// SUB_BAR_2 sits 0.91 of SUB_BAR's height below it, so the two overlap by 9%;
				// SUB_BAR is always taken at its non-shop position.
				dispPos.y = GetButtonSuitableDispPos( BTN_ID.SUB_BAR ).y // バナー描画に適応した座標
							 - GetButtonSuitableDispSize( BTN_ID.SUB_BAR ).y * 0.91f;
				dispPos.z = -17.300001f;
				break;
			}
			
			return dispPos;
		}

		// ボタン描画サイズを取得
		// 引数：ボタンID
		// 戻り値：ボタン描画サイズ
		public static Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2 size = new Vector2();
			
			Vector2 screenSize = GameConst.GetResolution();
			float screenRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			switch (id) {
			case InventoryBanner.BTN_ID.BANNER:
			default:
				// The banner spans the full scaled screen width.
				size.x = screenSize.x / screenRatio;
				size.y = ( BNR_DISP_SIZE_Y / screenRatio ) * dpiRatio;
				break;
			case InventoryBanner.BTN_ID.SUB_BAR:
				size.x = ( screenSize.x / screenRatio * SUB_BAR_DISP_SIZE_RATIO_X );
				size.y = ( SUB_BAR_DISP_SIZE_Y / screenRatio ) * dpiRatio;
				break;
			case InventoryBanner.BTN_ID.SUB_BAR_2:
				size.x = ( screenSize.x / screenRatio * SUB_BAR_DISP_SIZE_RATIO_X );
				// SUB_BAR_2 is 75% of a sub-bar's width, e.g. 540 becomes 405, and stays
				// right-aligned through its position formula.
				size.x = size.x - ( size.x * 0.25f );
				size.y = ( SUB_BAR_DISP_SIZE_Y / screenRatio ) * dpiRatio;
				break;
			}

			// Every bar's height, but not its width, is multiplied by the screen-inch factor.
			size.y *= GameConst.scaleByScreenInch; // インチによる縦幅拡大

			return size;
		}

		// 文字座標を画面解像度に適正な高さとする
		// 引数：ボタンID、持ち物シーンにバナーを描画するか（ショップと共に描画するならtrue）
		// 戻り値：文字座標
		Vector3 GetMessageSuitableDispPos( BTN_ID id, bool isInShop = false )
		{
			// Each message starts at its button's position and only the banner's x and the z
			// values change.
			Vector3 pos = GetButtonSuitableDispPos( id, isInShop );
			Vector2 size = GetButtonSuitableDispSize( id );
			Vector3 posRevise = pos;

			switch (id) {
			case InventoryBanner.BTN_ID.BANNER:
			default:
				// The banner text's left edge is placed 45% left of centre, matching the left
				// alignment set in Init.
				posRevise.x = size.x * -0.45f;
				posRevise.z = MSG_POS_Z;
				break;
			case InventoryBanner.BTN_ID.SUB_BAR:
				posRevise.z = MSG_POS_Z;
				break;
			case InventoryBanner.BTN_ID.SUB_BAR_2:
				posRevise.z = -19.019001f;
				break;
			}
			return posRevise;
		}
		
		// 文字描画サイズを画面解像度に適応する
		// 引数：ボタンID
		// 戻り値：文字描画サイズ
		Vector2 GetMessageSuitableDispSize( BTN_ID id )
		{
			Vector2 size = GetButtonSuitableDispSize( id );
			Vector2 sizeRevise = size;

			switch (id) {
			case InventoryBanner.BTN_ID.BANNER:
			default:
				Vector2 subBarSize = GetButtonSuitableDispSize( BTN_ID.SUB_BAR );
				// The banner text width leaves room for the sub-bar on the right, e.g. 1080 * 0.9
				// - 540 = 432.
				sizeRevise.x = size.x * 0.9f - subBarSize.x;
				sizeRevise.y *= BNR_MSG_DISP_SIZE_RATIO_Y;
				break;
			case InventoryBanner.BTN_ID.SUB_BAR:
			case InventoryBanner.BTN_ID.SUB_BAR_2:
				sizeRevise.y *= SUB_BAR_MSG_DISP_SIZE_RATIO_Y;
				break;
			}

			return sizeRevise;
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
				// The parser is released and nulled so that a repeated Term does not release it
				// twice.
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
