/*
 * Builds and runs the header strip of a shop screen: a banner image with one line of text, a main
 * bar on the left with the spot's name, and up to two sub bars on the right with the player's job,
 * level and currency counts, plus an optional currency icon sprite. Init registers four window
 * buttons and four message controls with UIMng and keeps them, with per-button flags and cached
 * text, in btnInfoes_. Each Update first advances the slide-in animation in ProcEnter and then, in
 * SetupButtonDisp, recomputes visibility, input, position, size and text for every button. Layout
 * is derived from the screen resolution, the nav bar and tab sizes, and whether the current town
 * shop scene is the hiding shop. Term deletes the registered controls by their template names and
 * releases the parser and icon.
 */
using System.Linq;
using System.Text;

using UnityEngine;
using solritor;

namespace Pelrania
{
	//--------------------------------------------------------------------------------
	//	バナー
	//--------------------------------------------------------------------------------
	public class ShopBanner : ShopPartsBase
	{
		//--------------------------------------------------------------------------------
		//	定数
		//--------------------------------------------------------------------------------
		private const float BTN_POS_Z					= -10.5f;
		/// <summary>
		/// Depths used as the z of the positions computed below; the banner message uses
		/// MSG_POS_Z_BANNER_MES and the bar messages use MSG_POS_Z.
		/// </summary>
		private const float MAIN_BAR_POS_Z				= -10.67f;
		private const float SUB_BAR_POS_Z				= -10.68f;
		private const float MSG_POS_Z					= -10.69f;
		private const float MSG_POS_Z_BANNER_MES		= -10.66f;

		/// <summary>
		/// Pixel size of the banner art. Its 4:1 ratio sets the banner height from the screen
		/// width, and in the hiding shop BNR_RES_SIZE_Y also caps the shown banner height.
		/// </summary>
		private const float BNR_RES_SIZE_X				= 1024f;
		private const float BNR_RES_SIZE_Y				= 256f;
		/// <summary>
		/// Banner height cap, as a fraction of the screen height left over after the nav bar and
		/// tabs. It is also reused to cap the currency icon's size.
		/// </summary>
		private const float BNR_DISP_RATIO_MAX_Y		= 0.2f;

		private const float MAIN_BAR_DISP_SIZE_RATIO_X	= 1f;
		/// <summary>
		/// The main bar spans the full logical screen width. Its height is this value before it is
		/// divided by the resolution ratio and multiplied by the dpi ratio.
		/// </summary>
		private const float MAIN_BAR_DISP_SIZE_Y		= 48f;

		/// <summary>
		/// Sub bars take half the logical width, and SUB_BAR_2 is narrowed further. Their height
		/// also gets the screen-inch scale.
		/// </summary>
		private const float SUB_BAR_DISP_SIZE_RATIO_X	= 0.5f;
		private const float SUB_BAR_DISP_SIZE_Y			= 48f;

		/// <summary>
		/// Message box heights, as fractions of the height of the button that holds them.
		/// </summary>
		private const float BNR_MSG_DISP_SIZE_RATIO_Y	= 0.1875f;
		private const float MAIN_BAR_MSG_DISP_SIZE_RATIO_Y	= 0.6f;
		private const float SUB_BAR_MSG_DISP_SIZE_RATIO_Y	= 0.6f;

		private const float	BNR_MSG_DISP_MARGIN_RATIO_LX	= 0.05f;
		private const float	BNR_MSG_DISP_MARGIN_RATIO_RX	= 0.05f;
		private const float	BNR_MSG_DISP_MARGIN_RATIO_BY	= 0.05f;

		private const float	MAIN_BAR_MSG_DISP_MARGIN_RATIO_LX	= 0.05f;
		private const float	MAIN_BAR_MSG_DISP_MARGIN_RATIO_RX	= 0.05f;

		/// <summary>
		/// Margins, as fractions of the sub bar's draw width, for the left-aligned job text and the
		/// right-aligned count. The SHORT pair applies when the text needed the wider 0.85 fit.
		/// </summary>
		private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_LX			= 0.1f;
		private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_RX			= 0.1f;
		private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX		= 0.075f;
		private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_RX		= 0.075f;
		/// <summary>
		/// Gap in font units between the job text and the count, counted when measuring whether the
		/// sub bar text fits.
		/// </summary>
		private const float SUB_BAR_MSG_DISP_PADD						= 16f;

		/// <summary>
		/// The font's native line height. A message box height divided by this gives the font
		/// scale, e.g. 28.8 / 32 = 0.9.
		/// </summary>
		private const float MSG_RES_SIZE_Y				= 32f;

		/// <summary>
		/// Nominal icon size. It reserves width when fitting the sub bar text and, against the
		/// banner-based cap, shrinks the icon's scale.
		/// </summary>
		private const float MONEY_ICON_SIZE				= 64f;
		private const float MONEY_ICON_SIZE_RATIO		= 0.245f;

		/// <summary>
		/// Slide-in length in 60-per-second ticks, so about half a second whatever the frame rate.
		/// </summary>
		private const int	BAR_ENTER_TIME				= 30;
		
		/// <summary>
		/// Indexes btnInfoes_, g_infoList and g_msgInfoList, which must all keep this order; NUM is
		/// the count and is not a valid button.
		/// </summary>
		public enum BTN_ID
		{
			BANNER = 0,
			MAIN_BAR,
			SUB_BAR,
			SUB_BAR_2,

			NUM
		}

		/// <summary>
		/// Apart from Num, each member name forms the text key "MES_Shop_Banner_" + name for the
		/// banner line, so renaming a member changes which text is fetched.
		/// </summary>
		public enum BannerMessageMode
		{
			None = 0,
			Alchemy_ItemSelect,
			Alchemy_ItemQuantity,
			Alchemy_ItemRecipe,
			Make_ItemSelect,
			Make_ItemRecipe,
			Enhance_ItemSelect,
			Enhance_ItemQuantity,
			Enhance_ItemRecipe,
            Decline_ItemSelect,
			Synthesis_ItemSelect,
			Synthesis_ItemPreview,
            Polish_ItemSelect,
            GoodsShop_ItemBuySelect,
			GoodsShop_ItemSellSelect,
			GoodsShop_ItemSellQuantity,
			Bazaar_ItemBidSelect,
			Bazaar_ItemBidSortOrder,
			Bazaar_ItemBidFilter_TopMenu,
			Bazaar_ItemBidFilter,
			Bazaar_ItemOfferList,
			Bazaar_ItemOfferSelect,
			Bazaar_ItemOfferProperty,
			Bank_GoldQuantity,
			Guild_QuestSelect,
			Church_JobSelect,
			Board_WeeklyWorldRanking,
			Board_WeeklyFollowRanking,
			Board_LastWeeklyWorldRanking,
			Board_LastWeeklyFollowRanking,
			Board_ThisWeekRewards,
			Board_BattleLeagueGuide,
			Board_BattleLeagueStatus,
			Board_BattleLeagueMatching,
			HidingShop_ChestSelect,
			HidingShop_ShopGuide,
			BattleCoin_ItemList,

			Num
		};

		/// <summary>
		/// Per-button state: the flags set by the owner, the two controls found after creation, and
		/// the last text and draw size rendered into the message font, which let SetupButtonDisp
		/// skip redrawing when nothing changed.
		/// </summary>
		private struct BtnInfo
		{
			public bool				isDisp;
			public bool				isOperate;
			public UIWindowButtonCtrl	btnCtrl;	// 装飾用ウィンドウ
			public UIMessageCtrl	msgCtrl;		// 表示用メッセージ
			public string			msgText;		// 表示文字列
			public string			msgSubText;		// 表示文字列
			public Vector2			msgDrawSize;	// 表示文字列のサイズ
			
			/// <summary>
			/// Starts with no controls and no cached text, so the first visible Update always
			/// draws.
			/// </summary>
			public BtnInfo( bool _isDisp, bool _isOperate )
			{
				isDisp			= _isDisp;
				isOperate		= _isOperate;

				btnCtrl			= null;
				msgCtrl			= null;

				msgText			= null;
				msgSubText		= null;
				msgDrawSize		= Vector2.zero;
			}
		};

		//--------------------------------------------------------------------------------
		//	定数
		//--------------------------------------------------------------------------------
		private static UIWindowButtonBuildInfo[] g_infoList = {
			new UIWindowButtonBuildInfo("WinShBn", Vector3.zero, Vector2.zero, new float[]{ 0f, 0f, 1f, 0f, 0f, 0f, 1f, 0f }, false, 0, 0, 0, "town/banner/banner_itemstore"	, string.Empty ),
			new UIWindowButtonBuildInfo("WinShMB", Vector3.zero, Vector2.zero, GameConst.CommonShopMainBarUvs            ,  true, 0, 0, 0, "common/button_01"				, string.Empty) ,
			new UIWindowButtonBuildInfo("WinShSB", Vector3.zero, Vector2.zero, GameConst.CommonShopSubBarUvs             ,  true, 0, 0, 0, "common/button_01"				, string.Empty) ,
			new UIWindowButtonBuildInfo("WinShSB2", Vector3.zero, Vector2.zero, GameConst.CommonShopSubBarUvs             ,  true, 0, 0, 0, "common/button_01"				, string.Empty) ,
		};

		/// <summary>
		/// The banner and main bar get white text with a black edge, which Init turns on; the sub
		/// bars only get black text.
		/// </summary>
		private static Color	g_bannerMsgColor		= Color.white;
		private static Color	g_bannerMsgEdgeColor	= Color.black;
		private static Color	g_mainBarMsgColor		= Color.white;
		private static Color	g_mainBarMsgEdgeColor	= Color.black;
		private static Color	g_subBarMsgColor			= Color.black;
		
		/// <summary>
		/// Message templates, one per BTN_ID in the same order. Init finds the created controls
		/// again by these names, and Term deletes by this list.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = {
			new UIMessageBuildInfo(
				"MsgShBn", Vector3.zero, Vector2.zero, string.Empty
			) ,
			new UIMessageBuildInfo(
				"MsgShMB", Vector3.zero, Vector2.zero, string.Empty
			) ,
			new UIMessageBuildInfo(
				"MsgShSB", Vector3.zero, Vector2.zero, string.Empty
			) ,
			new UIMessageBuildInfo(
				"MsgShSB2", Vector3.zero, Vector2.zero, string.Empty
			) ,
		};

		//--------------------------------------------------------------------------------
		//	公開プロパティ
		//--------------------------------------------------------------------------------
		public bool			IsSubBarDisp{ get; set; }

		//--------------------------------------------------------------------------------
		//	メンバ変数
		//--------------------------------------------------------------------------------
		SpotType			spotType_;
		BannerMessageMode	bannerMessageMode_;
		/// <summary>
		/// Step 0 keeps the bars fully out for two Update calls. In step 1, enterCount_ is the
		/// elapsed slide-in time in 60 Hz ticks.
		/// </summary>
		int					enterStep_	= 0;
		float				enterCount_	= 0.0f;
		/// <summary>
		/// dispOfsRatio_ is 1 when the bars are pushed out by their full width and 0 when they are
		/// in place. msgDispOfsRatio_ keeps last frame's value so that any movement forces the sub
		/// bars to redraw.
		/// </summary>
		float				dispOfsRatio_;
		float				msgDispOfsRatio_;

		TextTagParser		parser_;

		BtnInfo[]			btnInfoes_;

		/// <summary>
		/// Created only for the hiding shop, the bank and the battle coin shop. Its position is
		/// refreshed whenever a sub bar redraws.
		/// </summary>
		solritor.Sprite			moneyIcon_;
		Vector2				moneyIconPos_;

		//--------------------------------------------------------------------------------
		//	パブリック関数
		//--------------------------------------------------------------------------------
		public ShopBanner( SpotType spotType )
		{
			Init( spotType );
		}
		
		// 更新系
		public void PreDestroy()
		{
			Term();
		}
		
		public void Update()
		{
			// The animation advances first so that this frame's offset is the one applied to the
			// layout.
			ProcEnter();
			SetupButtonDisp();
		}

		/// <summary>
		/// Walks every slot and skips missing controls. SetupButtonDisp calls SetEnable(true) on
		/// each visited control every frame, so a false set here lasts only until the next Update.
		/// </summary>
		public void SetUIEnable( bool isUIEnable )
		{
			if( btnInfoes_ != null ) {
				for( int i=0; i<(int)BTN_ID.NUM; ++i ) {
					UIWindowButtonCtrl 	windowCtrl = btnInfoes_[i].btnCtrl;
					if( windowCtrl != null ) {
						windowCtrl.SetEnable( isUIEnable );
					}
					
					UIMessageCtrl	msgCtrl = btnInfoes_[i].msgCtrl;
					if( msgCtrl != null ) {
						msgCtrl.SetEnable( isUIEnable );
					}
				}
			}
		}

		public override void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}
		/// <summary>
		/// Applies visibility at once instead of waiting for Update. A control shows only if the
		/// whole banner, its own flag and the spot rule in IsButtonDisp all allow it. The icon
		/// follows only the banner flag and always switches immediately.
		/// </summary>
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			this.isDisp_ = isDisp;

			if( btnInfoes_ != null ) {
				for( int i=0; i<(int)BTN_ID.NUM; ++i ) {
					UIWindowButtonCtrl	windowCtrl = btnInfoes_[i].btnCtrl;
					if( windowCtrl != null ) {
						windowCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp && IsButtonDisp((BTN_ID)i), isImmediately );
					}
					
					UIMessageCtrl	msgCtrl = btnInfoes_[i].msgCtrl;
					if( msgCtrl != null ) {
						msgCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp && IsButtonDisp((BTN_ID)i), isImmediately );
					}
				}
			}
			
			if( moneyIcon_ != null ) {
				moneyIcon_.SetDisp( isDisp_, true );
			}
		}
		
		/// <summary>
		/// True while any button control reports it is operating. Returns false once Term has
		/// cleared the array.
		/// </summary>
		public bool IsOperating()
		{
			if( btnInfoes_ != null ) {
				for( int i=0; i<(int)BTN_ID.NUM; ++i ) {
					UIWindowButtonCtrl	windowCtrl = btnInfoes_[i].btnCtrl;
					if( windowCtrl != null ) {
						if( windowCtrl.IsOperating() ) {
							return true;
						}
					}
				}
			}
			
			return	false;
		}

		public void ResetAllButton()
		{
			if( btnInfoes_ != null ) {
				for( int i=0; i<(int)BTN_ID.NUM; ++i ) {
					UIWindowButtonCtrl	windowCtrl = btnInfoes_[i].btnCtrl;
					if( windowCtrl != null ) {
						windowCtrl.Reset();
					}
				}
			}
		}

		/// <summary>
		/// Only records the flag, which the next Update or SetDisp applies. id must be one of the
		/// four buttons, not NUM.
		/// </summary>
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			if( btnInfoes_	== null ) return;
			
			btnInfoes_[(int)id].isDisp		= isDisp;	
		}
		
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			if( btnInfoes_	== null ) return;
			
			btnInfoes_[(int)id].isOperate	= isOperate;
		}
		
		/// <summary>
		/// SetupButtonDisp resets a decided button during Update, so a decide is only seen by a
		/// caller that polls before the next Update.
		/// </summary>
		public bool IsButtonDecide( BTN_ID id )
		{
			if( btnInfoes_	== null ) return false;

			UIWindowButtonCtrl	windowCtrl	= btnInfoes_[(int)id].btnCtrl;
			if( windowCtrl != null ) {
				return	windowCtrl.IsDecide();
			}
			
			return	false;
		}
		
		/// <summary>
		/// Passing the current spot returns without reloading. Otherwise only the banner art is
		/// reloaded; the main bar text follows spotType_ on the next Update, and the currency icon
		/// chosen in Init is kept as is.
		/// </summary>
		public void SetupSpot(SpotType spotType)
		{
			if(spotType==spotType_) {
				return;
			}
			spotType_ = spotType;

			if( btnInfoes_	== null ) return;
			
			UIWindowButtonCtrl	windowCtrl	= btnInfoes_[0].btnCtrl;
			if( windowCtrl != null ) {
				// Cloned so that the shared static template keeps its own path.
				UIWindowButtonBuildInfo 	info = g_infoList[0].Clone();
				info.resPath_ = GetSpotBannerResourcePath(spotType);
				windowCtrl.Reload(info);
			}
		}
		
		/// <summary>
		/// Banner art path built from the spot's shopBannerName.
		/// </summary>
		string GetSpotBannerResourcePath(SpotType spotType)
		{
			SpotDataHelper.SpotInfo	spot = SpotDataHelper.SearchSpotInfoBySpotType(spotType);
			return "town_Common/banner/"+spot.shopBannerName;
		}


		/// <summary>
		/// Read by the next Update to choose the banner text.
		/// </summary>
		public void SetBannerMessageMode(BannerMessageMode mode)
		{
			bannerMessageMode_ = mode;
		}
		
		/// <summary>
		/// Restarts the slide-in with the bars fully out.
		/// </summary>
		public void ResetEnter()
		{
			ChangeEnterStep( 0 );
			dispOfsRatio_	= 1.0f;
		}

		/// <summary>
		/// Zeroes the counter so that each step starts its own timing.
		/// </summary>
		public void ChangeEnterStep( int step )
		{
			enterStep_	= step;
			enterCount_	= 0;
		}

		private void Init( SpotType spotType )
		{
			// isDisp_ and isOperate_ are base class fields. The banner starts hidden until
			// SetDisp.
			isDisp_				= false;
			isOperate_			= true;

			spotType_			= spotType;
			bannerMessageMode_	= BannerMessageMode.None;

			ChangeEnterStep( 0 );
			dispOfsRatio_	= 1.0f;
			IsSubBarDisp	= true;

			btnInfoes_			= new BtnInfo[(int)BTN_ID.NUM];
			for( int i=0; i<(int)BTN_ID.NUM; ++i ) {
				btnInfoes_[i]	= new BtnInfo( true, true );
			}
			
			// Each template is registered with UIMng and the created control is fetched back by
			// name. If a lookup fails, that slot's control stays null and every later loop skips
			// it.
			for( int i=0; i<(int)BTN_ID.NUM; ++i ) {
				if(i==(int)BTN_ID.BANNER) {
					//ショップ内背景ファイル
					UIWindowButtonBuildInfo info	= g_infoList[i].Clone();
					// The banner is registered from a clone that points at the spot's own art.
					info.resPath_ = GetSpotBannerResourcePath(spotType);
					UIMng.GetInstance().AddWindowButton( info );
				} else {
					UIMng.GetInstance().AddWindowButton( g_infoList[i] );
				}

				UIMng.GetInstance().AddMessage( g_msgInfoList[i] );

				UIWindowButtonCtrl	windowCtrl	= (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_infoList[i].name_ );
				if( windowCtrl != null ) {
					btnInfoes_[i].btnCtrl	= windowCtrl;
				}

				UIMessageCtrl	msgCtrl	= (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( g_msgInfoList[i].name_ );
				if( msgCtrl != null ) {
					btnInfoes_[i].msgCtrl	= msgCtrl;

					if( i == (int)BTN_ID.BANNER ) {
						msgCtrl.SetColor( g_bannerMsgColor );
						msgCtrl.SetEdgeColor( g_bannerMsgEdgeColor );
						msgCtrl.SetEdge( true );
						msgCtrl.SetAlign( Message.AlignH.Left, Message.AlignV.Center );
					} else if( i == (int)BTN_ID.MAIN_BAR ) {
						msgCtrl.SetColor( g_mainBarMsgColor );
						msgCtrl.SetEdgeColor( g_mainBarMsgEdgeColor );
						msgCtrl.SetEdge( true );
						msgCtrl.SetAlign( Message.AlignH.Left, Message.AlignV.Center );
					} else if( i == (int)BTN_ID.SUB_BAR || i == (int)BTN_ID.SUB_BAR_2 ) {
						msgCtrl.SetColor( g_subBarMsgColor );
					}
				}
			}

			// The icon's animation number selects the battle coin item for the battle coin shop
			// and the key item otherwise.
			if(spotType==SpotType.HidingShop || spotType_==SpotType.Bank || spotType_ == SpotType.BattleCoinShop) {
				//	お金表示用アイコン
				moneyIcon_	= new solritor.Sprite( 0 );
				solritor.Debug.Assert( moneyIcon_ != null );
				moneyIcon_.Load( "ing_icon/ing_icon.uss", string.Empty );
				moneyIcon_.SetAnimNo( spotType_ == SpotType.BattleCoinShop ? GameConst.BATTLE_COIN_ITEM_ID : GameConst.KEY_ITEM_ID );
			}

			CreateTagParser();
		}
		
		/// <summary>
		/// btnInfoes_ becomes null, which turns later public calls into no-ops.
		/// </summary>
		private void Term()
		{
			DestroyTagParser();

			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );
			UIMng.GetInstance().DeleteWindowButtonList( g_infoList );
			
			if( btnInfoes_ != null ) {
				btnInfoes_	= null;
			}

			if( moneyIcon_ != null ) {
				moneyIcon_.PreDestroy( false );
				moneyIcon_ = null;
			}
		}
		
        // 画面表示の遷移演出
		private void ProcEnter()
		{
			// Step 0 counts two calls at full offset and then moves to step 1 with the counter
			// zeroed.
			switch( enterStep_ ) {
			case 0:
				{
					if( ( ++enterCount_ ) >= 2 ) {
						ChangeEnterStep( 1 );
					}

					dispOfsRatio_	= 1.0f;
				}
				break;
			case 1:
				{
					if( isDisp_ ) {
						// Time is measured in 60 Hz ticks scaled by frame time and clamped at
						// BAR_ENTER_TIME. It advances only while the banner is shown, so the slide
						// starts when the banner appears.
						enterCount_	+= 60.0f * Time.deltaTime;
						if( enterCount_ > BAR_ENTER_TIME ) {
							enterCount_	= BAR_ENTER_TIME;
						}
					}
					
					if( enterCount_ >= BAR_ENTER_TIME ) {
						dispOfsRatio_	= 0.0f;
					} else {
						// An ease-out curve, 1 − sin(π/2 · t/30). At t = 15 it gives 1 − 0.707 ≈
						// 0.293: the bars move fast at first and settle into place.
						dispOfsRatio_	= 1.0f - Mathf.Sin( solritor.MathUtils.PI * 0.5f * enterCount_ / BAR_ENTER_TIME );
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Runs each frame for each slot that has both controls. It sets display and input, places
		/// the button with its slide offset, and rebuilds the message text, redrawing the font only
		/// when the text, box size or offset changed.
		/// </summary>
		private void SetupButtonDisp()
		{
			if( btnInfoes_	== null ) return;
			
			for( int i=0; i<(int)BTN_ID.NUM; ++i ) {
				UIWindowButtonCtrl	windowCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl		msgCtrl		= btnInfoes_[i].msgCtrl;
				if( windowCtrl == null || msgCtrl == null ) continue;
				
				bool	isDisp		= isDisp_ && btnInfoes_[i].isDisp && IsButtonDisp((BTN_ID)i);
				// Input needs both the banner-level and the per-button operate flags, and also the
				// spot's display rule.
				bool	isOperate	= isOperate_ && btnInfoes_[i].isOperate && IsButtonDisp((BTN_ID)i);
				
				windowCtrl.SetEnable( true );
				windowCtrl.SetDisp( isDisp );
				windowCtrl.SetInput( isOperate );
				
				Vector3	ofsSuitableDispPos		= GetButtonSuitableDispPos( (BTN_ID)i );
				Vector2	originalDispSize		= GetButtonOriginalDispSize( (BTN_ID)i );
				
				// The main bar comes in from the left (negative x) and the sub bars from the
				// right, each by its full width times dispOfsRatio_; the banner does not move. The
				// messages get the same offset.
				Vector3	enterOfs	= Vector3.zero;
				if( i == (int)BTN_ID.MAIN_BAR ) {
						enterOfs.x	= originalDispSize.x * -dispOfsRatio_;
				} else if( i == (int)BTN_ID.SUB_BAR || i == (int)BTN_ID.SUB_BAR_2 ) {
						enterOfs.x	= originalDispSize.x * dispOfsRatio_;
				}
				windowCtrl.SetPos( ofsSuitableDispPos + enterOfs );
				windowCtrl.SetSize( originalDispSize );
				// A decide is cleared here, so callers must read it with IsButtonDecide before
				// this runs.
				if( windowCtrl.IsDecide() ) {
					windowCtrl.Reset();
				}

				Vector3	msgOfsSuitableDispPos	= GetMessageSuitableDispPos( (BTN_ID)i );
				Vector2	msgDispSize				= GetMessageSuitableDispSize( (BTN_ID)i );
				
				// Text is laid out in font units at the native 32-unit line height and then
				// scaled. With a 28.8-high box the scale is 0.9, and the box width w becomes w /
				// 0.9 in font units.
				float	fontScale		= msgDispSize.y / MSG_RES_SIZE_Y;
				Vector2	msgDrawSize		= msgDispSize / fontScale;
				
				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isDisp );
				msgCtrl.SetPos( msgOfsSuitableDispPos + enterOfs );
				msgCtrl.SetScale( new Vector3( fontScale, fontScale, 1.0f ) );
				if( isDisp ) {
					StringBuilder workText	= new StringBuilder();
					
					TextObj	textObj = null;
					string	text = null;
					string	subText = null;
					solritor.Font	font = msgCtrl.GetMessage().GetFont();
					Vector2	textSize;
					
					if( i == (int)BTN_ID.BANNER ) {
						textObj	= TextMng.GetTextObj( "MES_Shop_Banner_" + bannerMessageMode_.ToString() );
						parser_.ClearPresetTextAll();
						// Clearing the presets first stops values left by the sub bar from filling
						// this text's tags.
						text = parser_.ParseText( textObj.GetDispText( 0 ) );
						textSize	= font.GetStringDrawSize( text );
						if( spotType_!=SpotType.HidingShop ) {
							// The text is shortened to 90% of the box width. In the hiding shop
							// the limit comes from the screen width instead.
							text	= TimelineDataHelper.GetSizeReducedString( text, textSize.x, msgDrawSize.x*0.9f );
						} else {
							text	= TimelineDataHelper.GetSizeReducedString( text, textSize.x, GameConst.GetResolution().x*1.2f/GameConst.GetResolutionRatio() );
						}

						// Drawn from x 0 (the message is left-aligned) and shifted down by half
						// its height so it is centred on y 0.
						if( text != btnInfoes_[i].msgText || msgDrawSize != btnInfoes_[i].msgDrawSize ) {
							font.ClearDraw();
							textSize	 = font.GetStringDrawSize( text );
							font.DrawString( text, new Vector2( 0.0f, textSize.y * -0.5f ), true );
							btnInfoes_[i].msgText		= text;
							btnInfoes_[i].msgDrawSize	= msgDrawSize;
						}
					} else if( i == (int)BTN_ID.MAIN_BAR ) {
						SpotDataHelper.SpotInfo	spot = SpotDataHelper.SearchSpotInfoBySpotType( spotType_ );

						textObj = TextMng.GetTextObj( "MES_Spot_"+spot.msgName );
						text = textObj.GetDispText( 0 );
						textSize = font.GetStringDrawSize( text );
						// Shortened to the box width, which GetMessageSuitableDispSize makes stop
						// short of the sub bar.
						text = TimelineDataHelper.GetSizeReducedString( text, textSize.x, msgDrawSize.x );

						if( text != btnInfoes_[i].msgText || msgDrawSize != btnInfoes_[i].msgDrawSize ) {
							font.ClearDraw();
							textSize	 = font.GetStringDrawSize( text );
							font.DrawString( text, new Vector2( 0.0f, textSize.y * -0.5f ), true );
							btnInfoes_[i].msgText		= text;
							btnInfoes_[i].msgDrawSize	= msgDrawSize;
						}
					} else if( i == (int)BTN_ID.SUB_BAR ) {
						PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
						switch(spotType_)
						{
						default:
							// With no player data the job text stays empty, but the gold or count
							// text is still built.
							workText.Length = 0;
							if( playerData != null ) {
								textObj = TextMng.GetTextObj( "MES_Prop_JobAndLevel" );
								// 初代ではプリセットは1つのみなので、逆順で設定する
								parser_.SetPresetText( 0, TextMng.GetTextObj( "MES_Job_" + playerData.Job.ToString() ).GetDispText( 0 ) );
								parser_.SetPresetText( 1, playerData.GetCurrentJobLevel().ToString() );
								workText.Append( parser_.ParseText( textObj.GetDispText( 0 ) ));
							}
							text = workText.ToString();
							
							workText.Length = 0;
							textObj = TextMng.GetTextObj( "MES_Shop_Item_Price" );
							parser_.SetPresetText( 0, InventoryData.Inventory.Gold.ToString() );
							workText.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
							subText = workText.ToString();
							break;
		
						case SpotType.HidingShop:
						case SpotType.BattleCoinShop:
							// メインバー：主人公名
							workText.Length = 0;
							if( playerData != null ) {
								textObj = TextMng.GetTextObj( "MES_Prop_JobAndLevel" );
								// 初代ではプリセットは1つのみなので、逆順で設定する
								parser_.SetPresetText( 0, TextMng.GetTextObj( "MES_Job_" + playerData.Job.ToString() ).GetDispText(0) );
								parser_.SetPresetText	( 1, playerData.GetCurrentJobLevel().ToString() );
								workText.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
							}
							text = workText.ToString();
							
							// サブバー：鍵・コインの所持数
							workText.Length = 0;
							if (spotType_ == SpotType.HidingShop)
							{
								workText.Append("×" + InventoryData.Inventory.ChestKey.ToString());
								subText = workText.ToString();
							} else if (spotType_ == SpotType.BattleCoinShop){
								workText.Append("×" + InventoryData.Inventory.BattleCoin.ToString());
								subText = workText.ToString();
							}
							break;
						}

						// Total width in font units: both strings, the gap, and the icon width
						// converted from screen size by dividing by fontScale.
						float textSizeTotal = font.GetStringDrawLength( text )
							+ SUB_BAR_MSG_DISP_PADD
							+ font.GetStringDrawLength( subText )
							+ new Vector2(MONEY_ICON_SIZE/fontScale, 0.0f).x;
						// The text should fit in 80% of the box. If it is too long, 85% is allowed
						// and the narrower margins apply (isSmall). If it is still too long, both
						// strings are wrapped in a size tag of ratio100, the percentage that
						// shrinks the total to the limit, e.g. limit 850 and total 1000 give 85.
						Vector2	firstLineMaxSize	= msgDrawSize * 0.8f;
						bool	isSmall = false;
						if( textSizeTotal > firstLineMaxSize.x ) {
							firstLineMaxSize = msgDrawSize * 0.85f;
							isSmall	 = true;
						}
						if( textSizeTotal > firstLineMaxSize.x && textSizeTotal > 0.0f ) {
							int ratio100 = (int)( firstLineMaxSize.x * 100.0f / textSizeTotal );
							workText.Length = 0;
							workText.Append("<size=");
							workText.Append( ratio100 );
							workText.Append(",100>");
							workText.Append( text );
							workText.Append("</size>");
							text = workText.ToString();
							workText.Length = 0;
							workText.Append("<size=");
							workText.Append( ratio100 );
							workText.Append(",100>");
							workText.Append( subText );
							workText.Append("</size>");
							subText = workText.ToString();
						}

						// The offset check is there because the icon position below is taken from
						// the message control's position, which includes the slide offset.
						if( text != btnInfoes_[i].msgText || subText != btnInfoes_[i].msgSubText || msgDrawSize != btnInfoes_[i].msgDrawSize || msgDispOfsRatio_ != dispOfsRatio_ ) {
							font.ClearDraw();
							textSize	 = font.GetStringDrawSize( text );
							// The job text starts at the box's left edge plus the margin. The
							// count ends at the right edge minus the same margin: dp2 subtracts
							// the count's own width.
							Vector2 	dp1 = new Vector2(  msgDrawSize.x * ( -0.5f + ( isSmall ? SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX : SUB_BAR_MSG_DISP_MARGIN_RATIO_LX ) ), textSize.y * ( -0.5f ) );
							font.DrawString( text, dp1, true );
							textSize	 = font.GetStringDrawSize( subText );
							// プリセットで、最大が4桁であることを保証するために、桁数が4まで動かない場所を右下にしておく。
							Vector2 	dp2 = new Vector2( msgDrawSize.x * (  0.5f + -( isSmall ? SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX : SUB_BAR_MSG_DISP_MARGIN_RATIO_LX ) ) + textSize.x * ( -1 ), textSize.y * ( -0.5f ) );
							font.DrawString( subText, dp2, true );

							btnInfoes_[i].msgText		= text;
							btnInfoes_[i].msgSubText	= subText;
							btnInfoes_[i].msgDrawSize	= msgDrawSize;
							// When SUB_BAR_2 is shown, it places the icon instead.
							if( !IsButtonDisp(BTN_ID.SUB_BAR_2) && moneyIcon_ != null ) {
								float moneyIconRatio = 1.0f;
								// The cap is the logical width times 0.2. If 64 exceeds it, the
								// scale shrinks by cap/64, e.g. a cap of 32 gives 0.245 × 0.5 =
								// 0.1225.
								float ratio100		= GameConst.GetResolution().x*BNR_DISP_RATIO_MAX_Y/GameConst.GetResolutionRatio();
								if(MONEY_ICON_SIZE>ratio100){
									moneyIconRatio = ratio100/MONEY_ICON_SIZE;
								}

								Vector2 iconScale = new Vector2( MONEY_ICON_SIZE_RATIO*moneyIconRatio, MONEY_ICON_SIZE_RATIO*moneyIconRatio );
								moneyIcon_.SetScale( new Vector3( iconScale.x, iconScale.y, 0.0f ) );
								// dp2 is converted back to screen units by fontScale, so the icon
								// sits just left of the count at the bar's height.
								moneyIconPos_ = new Vector2( msgCtrl.GetPos().x + dp2.x*fontScale - MONEY_ICON_SIZE*iconScale.x, windowCtrl.GetPos().y );	//	バナー左端部分が参照位置
								moneyIcon_.SetPos( new Vector3( moneyIconPos_.x, moneyIconPos_.y, -12.5f ) );
							}
						}
						if( moneyIcon_ != null ) {
							moneyIcon_.Update();
						}
					} else if( i == (int)BTN_ID.SUB_BAR_2 ) {
						// Shows only the chest key count; the main text is empty, so just the icon
						// width and gap count towards the fit.
						text		= string.Empty;

						workText.Length = 0;
						workText.Append("×" + InventoryData.Inventory.ChestKey.ToString());
						subText = workText.ToString();

						float textSizeTotal = font.GetStringDrawLength( text )
							+ SUB_BAR_MSG_DISP_PADD
							+ font.GetStringDrawLength( subText )
							+ new Vector2(MONEY_ICON_SIZE/fontScale, 0.0f).x;
						Vector2	firstLineMaxSize	= msgDrawSize * 0.8f;
						if( textSizeTotal > firstLineMaxSize.x ) {
							firstLineMaxSize = msgDrawSize * 0.85f;
						}
						if( textSizeTotal > firstLineMaxSize.x && textSizeTotal > 0.0f ) {
							int ratio100 = (int)( firstLineMaxSize.x * 100.0f / textSizeTotal );
							workText.Length = 0;
							workText.Append("<size=");
							workText.Append( ratio100 );
							workText.Append(",100>");
							workText.Append( text );
							workText.Append("</size>");
							text = workText.ToString();
							workText.Length = 0;
							workText.Append("<size=");
							workText.Append( ratio100 );
							workText.Append(",100>");
							workText.Append( subText );
							workText.Append("</size>");
							subText = workText.ToString();
						}

						if( text != btnInfoes_[i].msgText || subText != btnInfoes_[i].msgSubText || msgDrawSize != btnInfoes_[i].msgDrawSize || msgDispOfsRatio_ != dispOfsRatio_ ) {
							font.ClearDraw();
							textSize	 = font.GetStringDrawSize( subText );
							// The count is drawn starting 20% of its width left of the message
							// centre, and the icon is placed just left of that.
							Vector2 	dp2 = new Vector2( textSize.x * -0.2f, textSize.y * -0.5f );
							font.DrawString( subText, dp2, true );

							btnInfoes_[i].msgText		= text;
							btnInfoes_[i].msgSubText	= subText;
							btnInfoes_[i].msgDrawSize	= msgDrawSize;
							if( moneyIcon_ != null ) {
								float moneyIconRatio = 1.0f;
								float ratio100		= GameConst.GetResolution().x*BNR_DISP_RATIO_MAX_Y/GameConst.GetResolutionRatio();
								if(MONEY_ICON_SIZE>ratio100){
									moneyIconRatio = ratio100/MONEY_ICON_SIZE;
								}
								
								Vector2 iconScale = new Vector2( MONEY_ICON_SIZE_RATIO*moneyIconRatio, MONEY_ICON_SIZE_RATIO*moneyIconRatio );
								moneyIcon_.SetScale( new Vector3( iconScale.x, iconScale.y, 0.0f ) );
								moneyIconPos_ = new Vector2( msgCtrl.GetPos().x + dp2.x*fontScale - MONEY_ICON_SIZE*iconScale.x, windowCtrl.GetPos().y );	//	バナー左端部分が参照位置
								moneyIcon_.SetPos( new Vector3( moneyIconPos_.x, moneyIconPos_.y, -12.5f ) );
							}
						}
						if( moneyIcon_ != null ) {
							moneyIcon_.Update();
						}
					}
				}
			}

			// Recorded after every slot is processed, so that all the sub bars see the same change
			// this frame.
			msgDispOfsRatio_ = dispOfsRatio_;
		}

		public static Vector3 GetSuitableDispPos()
		{
			return GetButtonSuitableDispPos( BTN_ID.BANNER );
		}

		public static Vector2 GetSuitableDispSize()
		{
			return GetButtonSuitableDispSize( BTN_ID.BANNER );
		}

		/// <summary>
		/// Positions are centres in logical units, with the screen top at resolution.y × 0.5 /
		/// ratio. All bars hang just below the nav bar: the main bar is left-aligned and the sub
		/// bars are right-aligned.
		/// </summary>
		public static Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			Vector2	navigateSize			= HomeNaviBar.GetSuitableDispSize();
			Vector2	buttonSize				= GetButtonSuitableDispSize( id );

			Vector3	suitableDispPos;
			Vector2	resolution				= GameConst.GetResolution();
			float	resolutionRatio			= GameConst.GetResolutionRatio();
			
			switch( id ) {
			case BTN_ID.BANNER:
			default:
				{
					Vector2	originalDispSize		= GetButtonOriginalDispSize( id );
					suitableDispPos.x = 0.0f;

					float assistY;
					// The current sequence must be a TownSeqObj, since the cast is not checked.
					TownSeqObj	object_ 	= (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		
					if( object_.GetShopScene() is ShopSceneHidingShop ) {
						// The button keeps its full original height, but this shift puts its lower
						// edge at top − nav − shown height. For example, with an original height
						// 320 and a shown height 200, the centre rises by 120.
						assistY = originalDispSize.y > BNR_RES_SIZE_Y ? originalDispSize.y-BNR_RES_SIZE_Y : 0.0f;
					} else {
						assistY = originalDispSize.y > buttonSize.y ? originalDispSize.y-buttonSize.y : 0.0f;
					}
					suitableDispPos.y = ( resolution.y * 0.5f / resolutionRatio - ( navigateSize.y + ( originalDispSize.y * 0.5f ) ) + assistY );
					
					suitableDispPos.z = BTN_POS_Z;
				}
				break;
			case BTN_ID.MAIN_BAR:
				suitableDispPos.x = resolution.x / resolutionRatio * -0.5f + buttonSize.x * 0.5f;
				suitableDispPos.y = resolution.y * 0.5f / resolutionRatio - ( navigateSize.y + buttonSize.y * 0.5f );
				suitableDispPos.z = MAIN_BAR_POS_Z;
				break;
			case BTN_ID.SUB_BAR:
				suitableDispPos.x = resolution.x / resolutionRatio * 0.5f + buttonSize.x * -0.5f;
				suitableDispPos.y = resolution.y * 0.5f / resolutionRatio - ( navigateSize.y + buttonSize.y * 0.5f );
				suitableDispPos.z = SUB_BAR_POS_Z;
				break;
			case BTN_ID.SUB_BAR_2:
				suitableDispPos.x = resolution.x / resolutionRatio * 0.5f + buttonSize.x * -0.5f;
				// Placed under SUB_BAR, lowered by 91% of that bar's height.
				suitableDispPos.y = GetButtonSuitableDispPos( BTN_ID.SUB_BAR ).y - GetButtonSuitableDispSize( BTN_ID.SUB_BAR ).y * 0.91f;
				suitableDispPos.z = SUB_BAR_POS_Z - 0.03f;
				break;
			}
			
			return	suitableDispPos;
		}
		
		/// <summary>
		/// The banner height is the full art height limited to 20% of the space under the nav bar
		/// and tabs. In the hiding shop it is limited to 256 instead. Other buttons return their
		/// original size.
		/// </summary>
		public static Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2	originalDispSize		= GetButtonOriginalDispSize( id );

			if( id == BTN_ID.BANNER ) {
				Vector2	navigateSize			= HomeNaviBar.GetSuitableDispSize();
				Vector2	tabSize					= HomeTab.GetSuitableDispSize();
				
				Vector2	resolution				= GameConst.GetResolution();
				float	resolutionRatio			= GameConst.GetResolutionRatio();
				
				TownSeqObj	object_ 	= (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
				if( !(object_.GetShopScene() is ShopSceneHidingShop) ) {
					// For example, a logical height of 1280 with 280 taken by the nav bar and tabs
					// gives a limit of 1000 × 0.2 = 200.
					float	limitSize	= ( resolution.y/resolutionRatio - ( navigateSize.y + tabSize.y ) ) * BNR_DISP_RATIO_MAX_Y;
					if( originalDispSize.y > limitSize ) {
						originalDispSize.y	= limitSize;
					}
				} else {
					Vector2	originalDispSizeOnlySpot	= GetButtonOriginalDispSize( id );
					float	assistY	= originalDispSizeOnlySpot.y > BNR_RES_SIZE_Y ? originalDispSizeOnlySpot.y-BNR_RES_SIZE_Y : 0.0f;
						// Subtracting the excess over 256 leaves min(height, 256).
						originalDispSize.y -= assistY;
				}
			}

			return	originalDispSize;
		}
		
		/// <summary>
		/// The banner is as wide as the logical screen and a quarter as tall. For example, a
		/// logical width of 1280 gives 320. In the hiding shop it is never smaller than 1024×256.
		/// </summary>
		private static Vector2 GetButtonOriginalDispSize( BTN_ID id )
		{
			Vector2 originalDispSize;
			Vector2	resolution				= GameConst.GetResolution();
			float	resolutionRatio			= GameConst.GetResolutionRatio();
			float	dpiRatio				= GameConst.GetDpiRatio();
			
			switch( id ) {
			case BTN_ID.BANNER:
			default:
				{
					TownSeqObj	object_ 	= (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		
					if( object_.GetShopScene() is ShopSceneHidingShop ) {
						originalDispSize.x = resolution.x / resolutionRatio;

						if( originalDispSize.x < BNR_RES_SIZE_X ) {
							originalDispSize.x = BNR_RES_SIZE_X;
							originalDispSize.y = BNR_RES_SIZE_Y;
						} else {
							originalDispSize.y = originalDispSize.x * BNR_RES_SIZE_Y / BNR_RES_SIZE_X;
						}
					} else {
						originalDispSize.x = resolution.x / resolutionRatio;
						originalDispSize.y = originalDispSize.x * BNR_RES_SIZE_Y / BNR_RES_SIZE_X;
					}
				}
				break;
			case BTN_ID.MAIN_BAR:
				originalDispSize.x = resolution.x / resolutionRatio * MAIN_BAR_DISP_SIZE_RATIO_X;
				originalDispSize.y = MAIN_BAR_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				break;
			case BTN_ID.SUB_BAR:
			case BTN_ID.SUB_BAR_2:
				originalDispSize.x = resolution.x / resolutionRatio * SUB_BAR_DISP_SIZE_RATIO_X;
				if( id == BTN_ID.SUB_BAR_2 ) {
					// SUB_BAR_2 keeps 40% of the sub bar width.
					originalDispSize.x -= originalDispSize.x*0.6f;
				}
				originalDispSize.y = SUB_BAR_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				originalDispSize.y *= GameConst.scaleByScreenInch;
				break;
			}
			
			return	originalDispSize;
		}
		
		/// <summary>
		/// Uses the button's original size rather than its suitable size. The banner text is placed
		/// 45% of the width left of centre (48% of the screen in the hiding shop), with its centre
		/// near the banner's lower edge. Main bar text is left-aligned, and the sub bar texts stay
		/// centred on their bars.
		/// </summary>
		private Vector3 GetMessageSuitableDispPos( BTN_ID id )
		{
			Vector3	buttonPos				= GetButtonSuitableDispPos( id );
			Vector2	buttonSize				= GetButtonOriginalDispSize( id );

			Vector3	suitableDispPos			= buttonPos;
			
			Vector2	dispSize				= GetMessageSuitableDispSize( id );
			
			Vector2	resolution				= GameConst.GetResolution();
			float	resolutionRatio			= GameConst.GetResolutionRatio();
			
			switch( id ) {
			case BTN_ID.BANNER:
			default:
				{
					TownSeqObj	object_ 	= (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		
					if( object_.GetShopScene() is ShopSceneHidingShop ) {
						suitableDispPos.x = resolution.x * -0.48f / resolutionRatio;
					} else {
						suitableDispPos.x = buttonSize.x * -0.45f;
					}
					suitableDispPos.y = buttonPos.y + buttonSize.y * -0.45f + dispSize.y * 0.5f;
					suitableDispPos.z = MSG_POS_Z_BANNER_MES;
				}
				break;
			case BTN_ID.MAIN_BAR:
				suitableDispPos.x = buttonSize.x * -0.45f;
				suitableDispPos.z = MSG_POS_Z;
				break;
			case BTN_ID.SUB_BAR:
				suitableDispPos.z = MSG_POS_Z;
				break;
			case BTN_ID.SUB_BAR_2:
				suitableDispPos.z = -16.035f;
				break;
			}
			
			return	suitableDispPos;
		}

		/// <summary>
		/// Main bar text gets 90% of the bar width minus the sub bar width, so it ends before the
		/// sub bar.
		/// </summary>
		private Vector2 GetMessageSuitableDispSize( BTN_ID id )
		{
			Vector2	buttonSize				= GetButtonSuitableDispSize( id );

			Vector2	dispSize				= buttonSize;
			
			switch( id ) {
			case BTN_ID.BANNER:
			default:
				if( spotType_!=SpotType.HidingShop ) {
					dispSize.y	*= BNR_MSG_DISP_SIZE_RATIO_Y;
				} else {
					dispSize.y	*= 0.075f;
				}
				break;
			case BTN_ID.MAIN_BAR:
				{
					Vector2	subBarSize				= GetButtonSuitableDispSize( BTN_ID.SUB_BAR );
					dispSize.x = buttonSize.x * 0.9f - subBarSize.x;
					dispSize.y *= MAIN_BAR_MSG_DISP_SIZE_RATIO_Y;
				}
				break;
			case BTN_ID.SUB_BAR:
			case BTN_ID.SUB_BAR_2:
				dispSize.y *= SUB_BAR_MSG_DISP_SIZE_RATIO_Y;
				break;
			}

			return	dispSize;
		}
		
		/// <summary>
		/// The banner always shows. The main bar shows everywhere except the bulletin board. The
		/// sub bars follow IsSubBarDisp, and the second one also needs the bank.
		/// </summary>
		private bool IsButtonDisp( BTN_ID id )
		{
			switch( id ) {
			case BTN_ID.BANNER:		return true;
			case BTN_ID.MAIN_BAR:	return spotType_ != SpotType.BulletinBoard;
			case BTN_ID.SUB_BAR:	return IsSubBarDisp;
			case BTN_ID.SUB_BAR_2:	return IsSubBarDisp && spotType_== SpotType.Bank;
			}
			return	true;
		}
		
		// TextTagParser
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}
		
		private void DestroyTagParser()
		{
			if( parser_ != null ) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}

		/// <summary>
		/// Changes the shared static template, so the path stays for every instance. Init and
		/// SetupSpot set resPath_ on their own clones, so they are not affected.
		/// </summary>
		public void SetBannerResourcePath(string path)
		{
			if( btnInfoes_	== null ) return;
	
			g_infoList[0].resPath_ = path;
			btnInfoes_[0].btnCtrl.Reload(g_infoList[0]);

		}
	}
}
