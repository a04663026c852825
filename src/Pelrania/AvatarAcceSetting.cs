/*
 * Drives the accessory panel of the avatar editor: eight selection buttons in a two-column grid,
 * previous and next page buttons, and a page-number message, all registered with UIMng by Init and
 * removed by Term. The active MODE picks an accessory type. ChangeMode counts the owned items of
 * that type to get the page count, and SetPage fills each selection icon with that page's owned
 * item IDs, skipping IDs already on a button. Update must run each frame after Init; it recomputes
 * layout, visibility, input and pressed look from panel flags, per-button flags and the player's
 * equipped accessories. Sizes follow resolution and DPI but are capped by the free screen height.
 */
using System;

using UnityEngine;


using solritor;

namespace Pelrania
{
	/// <summary>
	/// アバターUI【アクセサリ設定】.
	/// </summary>
	public class AvatarAcceSetting : AvatarEditPartsBase
	{
		/**
		 * @brief	ボタン番号
		 */
		public enum BTN_ID
		{
			/// <summary>
			/// These values double as indices into g_infoList and btnInfoes_, so this order must
			/// match g_infoList; the select entries also index g_selectButtonMarginRatio directly.
			/// </summary>
			SELECT_00,	//!< 選択用
			SELECT_01,	//!< 選択用
			SELECT_02,	//!< 選択用
			SELECT_03,	//!< 選択用
			SELECT_04,	//!< 選択用
			SELECT_05,	//!< 選択用
			SELECT_06,	//!< 選択用
			SELECT_07,	//!< 選択用

			PAGE_PREV,	//!< 前ページ用
			PAGE_NEXT,	//!< 次ページ用

			/// <summary>
			/// NUM is 10, the count of real buttons; the entries after it are ranges and aliases,
			/// not extra buttons.
			/// </summary>
			NUM,

			SELECT_TOP = SELECT_00,
			SELECT_BTM = SELECT_07,
			/// <summary>
			/// SELECT_NUM works out to 7 - 0 + 1 = 8, the buttons per page used by every page
			/// calculation; PAGE_NUM is 9 - 8 + 1 = 2.
			/// </summary>
			SELECT_NUM = ( SELECT_BTM - SELECT_TOP + 1 ),

			PAGE_TOP = PAGE_PREV,
			PAGE_BTM = PAGE_NEXT,
			PAGE_NUM = ( PAGE_BTM - PAGE_TOP + 1 ),
			PART_1 = SELECT_00, PART_8 = SELECT_07	// AvatarEditScene での呼び名
		}

		/**
		 * @brief	モード種別
		 */
		public enum MODE
		{
			/// <summary>
			/// Names must equal the AccessoryItemType names in upper case, because item filtering
			/// compares mode_.ToString() with the uppercased type name; the order must match
			/// g_modeInfoList.
			/// </summary>
			HEAD = 0,
			FACE,
			BACK,
			NECK,
			INNER,
			NUM
		}

		/**
		 * @brief	レイアウト種別
		 */
		private enum LAY_TYPE
		{
			ARR_2x4,
			NUM
		}

		/**
		 * @brief	モード情報構造体
		 */
		private struct MODE_INFO
		{
			/// <summary>
			/// Count of owned accessories of the mode's type; the page count and the number of
			/// shown buttons derive from it.
			/// </summary>
			public int          elemNum;        //!< 要素数
			public LAY_TYPE     layoutType;		//!< レイアウト種別
			public string		resBaseName;	//!< 名称ベース

			/**
			 *	@brief	コンストラクタ
			 */
			public MODE_INFO( int _elemNum, LAY_TYPE _layoutType, string _resBaseName )
			{
				elemNum = _elemNum;
				layoutType = _layoutType;
				resBaseName = _resBaseName;
			}
		}

		/**
		 * @brief	ボタン情報構造体
		 */
		private struct BtnInfo
		{
			/// <summary>
			/// isDisp and isOperate are per-button gates ANDed with the panel-wide isDisp_ and
			/// isOperate_; for select buttons isPress is overwritten by each SetupButtonDisp.
			/// </summary>
			public bool                 isDisp;		//!< 表示フラグ
			public bool                 isOperate;	//!< 操作フラグ
			public bool                 isPress;	//!< 押し込みフラグ
			public UISpriteButtonCtrl   btnCtrl;	//!< ボタンUI
			/// <summary>
			/// Only the eight select buttons get an icon, so this stays null for the page buttons.
			/// </summary>
			public ShopStockItemIcon	item;		//!< アイテム

			/**
			 *	@brief	コンストラクタ
			 */
			public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				item = null;
			}
		}

		// 定数.
		private const float BTN_POS_Z = -16.02f;		//!< ボタンZ座標
		/// <summary>
		/// The button, icon and message use three distinct depths so they keep a fixed depth order.
		/// </summary>
		private const float ICON_POS_Z = -16.07f;		//!< アイコンZ座標
		private const float MSG_POS_Z = -16.10f;		//!< メッセージZ座標

		/// <summary>
		/// Resource and display sizes are equal, so the scale from GetButtonSuitableDispScale is
		/// just the capped display size over 64 (44 for page buttons).
		/// </summary>
		private const float SELECT_BTN_RES_SIZE_X = 64.0f;
		private const float SELECT_BTN_RES_SIZE_Y = 64.0f;
		private const float SELECT_BTN_DISP_SIZE_X = 64.0f;
		private const float SELECT_BTN_DISP_SIZE_Y = 64.0f;
		/// <summary>
		/// Select buttons may take at most 10% of the height left between the nav bar and the menu
		/// bar.
		/// </summary>
		private const float SELECT_BTN_DISP_RATIO_MAX_Y = 0.10f;

		private const float PAGE_BTN_RES_SIZE_X = 44.0f;
		private const float PAGE_BTN_RES_SIZE_Y = 44.0f;
		private const float PAGE_BTN_DISP_SIZE_X = 44.0f;
		private const float PAGE_BTN_DISP_SIZE_Y = 44.0f;

		private const float MSG_DISP_SIZE_Y = 32.0f;
		private const float MSG_RES_SIZE_Y = 36.0f;

		/// <summary>
		/// Passed to every button sprite as its Z step per priority.
		/// </summary>
		private const float BTN_INTV_PER_PRIO = -0.002f;

		/// <summary>
		/// Entries are in BTN_ID order, and Init finds each control by the name_ at the same index;
		/// later entries of each group pass the group's first name as their last argument.
		/// </summary>
		private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]
		{
			new UISpriteButtonBuildInfo(
				"BtnACS00", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_03_off",
				"avatar_edit_button_03_on", "avatar_edit_button_03_on",
				"avatar_edit/button/avatar_edit_01.uss", string.Empty),

			new UISpriteButtonBuildInfo(
				"BtnACS01", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_03_off",
				"avatar_edit_button_03_on", "avatar_edit_button_03_on",
				"avatar_edit/button/avatar_edit_01.uss", "BtnACS00"),

			new UISpriteButtonBuildInfo(
				"BtnACS02", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_03_off",
				"avatar_edit_button_03_on", "avatar_edit_button_03_on",
				"avatar_edit/button/avatar_edit_01.uss", "BtnACS00"),

			new UISpriteButtonBuildInfo(
				"BtnACS03", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_03_off",
				"avatar_edit_button_03_on", "avatar_edit_button_03_on",
				"avatar_edit/button/avatar_edit_01.uss", "BtnACS00"),

			new UISpriteButtonBuildInfo(
				"BtnACS04", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_03_off",
				"avatar_edit_button_03_on", "avatar_edit_button_03_on",
				"avatar_edit/button/avatar_edit_01.uss", "BtnACS00"),

			new UISpriteButtonBuildInfo(
				"BtnACS05", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_03_off",
				"avatar_edit_button_03_on", "avatar_edit_button_03_on",
				"avatar_edit/button/avatar_edit_01.uss", "BtnACS00"),

			new UISpriteButtonBuildInfo(
				"BtnACS06", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_03_off",
				"avatar_edit_button_03_on", "avatar_edit_button_03_on",
				"avatar_edit/button/avatar_edit_01.uss", "BtnACS00"),

			new UISpriteButtonBuildInfo(
				"BtnACS07", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_03_off",
				"avatar_edit_button_03_on", "avatar_edit_button_03_on",
				"avatar_edit/button/avatar_edit_01.uss", "BtnACS00"),

			new UISpriteButtonBuildInfo(
				"BtnACSPP", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_05_off",
				"avatar_edit_button_05_on", "avatar_edit_button_05_on",
				"avatar_edit/button/avatar_edit_01.uss", string.Empty),

			new UISpriteButtonBuildInfo(
				"BtnACSPN", Vector3.zero, Vector2.zero,
				"avatar_editer_button_01_on", "avatar_edit_button_04_off",
				"avatar_edit_button_04_on", "avatar_edit_button_04_on",
				"avatar_edit/button/avatar_edit_01.uss", "BtnACSPP"),
		};

		private static Color g_msgColor = Color.black;

		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo(
				"MsgAS", Vector3.zero, Vector2.zero, string.Empty)
		};

		/// <summary>
		/// Per-select-button offsets in multiples of the button's own size. Columns sit at -2.0 and
		/// -0.875 widths and rows step by 1.125 heights, so with a 64-unit button the columns land
		/// 128 and 56 units from the anchor.
		/// </summary>
		private static Vector2[] g_selectButtonMarginRatio = new Vector2[]
		{
			new Vector2( -2.000f, -1.625f ),
			new Vector2( -0.875f, -1.625f ),
			new Vector2( -2.000f, -2.750f ),
			new Vector2( -0.875f, -2.750f ),
			new Vector2( -2.000f, -3.875f ),
			new Vector2( -0.875f, -3.875f ),
			new Vector2( -2.000f, -5.000f ),
			new Vector2( -0.875f, -5.000f ),
		};

		/// <summary>
		/// Page button offsets, indexed from PAGE_TOP, so PAGE_PREV uses entry 0.
		/// </summary>
		private static Vector2[] g_pageButtonMarginRatio = new Vector2[]
		{
			new Vector2( -3.181f, -1.000f ),
			new Vector2( -1.000f, -1.000f ),
		};

		/// <summary>
		/// Built once from the inventory when the type loads; Init rebuilds it so the counts follow
		/// the current inventory.
		/// </summary>
		private static MODE_INFO[] g_modeInfoList = new MODE_INFO[]
		{
			new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Head ),  LAY_TYPE.ARR_2x4, "Head"  ),
			new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Face ),  LAY_TYPE.ARR_2x4, "Face"  ),
			new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Back ) , LAY_TYPE.ARR_2x4, "Back" ),
			new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Neck ) , LAY_TYPE.ARR_2x4, "Neck" ),
			new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Inner ), LAY_TYPE.ARR_2x4, "Inner"),
		};

		private MODE mode_;				//!< モード
		private int page_;				//!< ページ
		private int pageNum_;			//!< ページ数
		/// <summary>
		/// Select buttons shown on the current page, for example min(elemNum, 8) on page 0.
		/// </summary>
		private int dispElemNum_;		//!< 表示要素数

		/// <summary>
		/// -1 means no cursor selection.
		/// </summary>
		private int cursorSelectNo_;	//!< カーソルでの選択番号
		/// <summary>
		/// In SetPage, the index among matching items of the first item on the current page (page ×
		/// 8); CreateAccessory uses it to count the icons it filled.
		/// </summary>
		private int headNo_;

		private BtnInfo[] btnInfoes_;			//!< ボタン情報配列
		private UIMessageCtrl msgCtrl_;			//!< メッセージ
		private TextTagParser parser_;			//!< タグパーサ

		/**
		 *	@brief	更新
		 */
		public void Update()
		{
			// Both steps read state set up by Init, so Update must not run before Init.
			this.SetupButtonDisp();
			this.SetupMessageDisp();
		}

		/**
		 *	@brief	ボタン操作設定
		 */
		public void SetUIEnable( bool isUIEnable )
		{
			// SetupButtonDisp calls SetEnable(true) on every button, so a false set here lasts
			// only until the next Update.
			for( int i = 0; i < ( int )BTN_ID.NUM; ++i )
			{
				var btnCtrl = this.btnInfoes_[i].btnCtrl;
				if( btnCtrl != null ) { btnCtrl.SetEnable( isUIEnable ); }
			}
		}

		/**
		 *	@brief	表示設定
		 */
		public override void SetDisp( bool isDisp )
		{
			// Defaults to not forcing an immediate change.
			this.SetDisp( isDisp, false );
		}

		/**
		 *	@brief	表示設定（強制的に速やかに表示していいか）
		 */
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			// Stored so that the per-frame SetupButtonDisp and SetupMessageDisp keep applying it.
			this.isDisp_ = isDisp;

			for( int i = 0; i < ( int )BTN_ID.NUM; ++i )
			{
				var btnCtrl = this.btnInfoes_[i].btnCtrl;
				if( btnCtrl != null )
				{
					btnCtrl.SetDisp( this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately );
				}

				if( this.btnInfoes_[i].item != null )
				{
					var item = this.btnInfoes_[i].item;
					if( item != null )
					{
						item.SetDisp( this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately );
					}
				}
			}

			if( this.msgCtrl_ != null )
			{
				// The page message appears only with two or more pages, the same rule
				// SetupMessageDisp uses.
				this.msgCtrl_.SetDisp( this.isDisp_ && !( this.pageNum_ < 2 ), isImmediately );
			}
		}

		/**
		 *	@brief	初期化
		 */
		public void Init()
		{
			// Recomputed here because the static initializer ran once at type load, and the owned
			// counts may have changed since.
			g_modeInfoList = new MODE_INFO[]
			{
				new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Head ),  LAY_TYPE.ARR_2x4, "Head"  ),
				new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Face ),  LAY_TYPE.ARR_2x4, "Face"  ),
				new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Back ) , LAY_TYPE.ARR_2x4, "Back" ),
				new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Neck ) , LAY_TYPE.ARR_2x4, "Neck" ),
				new MODE_INFO( GetAccessoryCategoryCount( AccessoryItemType.Inner ), LAY_TYPE.ARR_2x4, "Inner"),
			};

			// Controls must be registered before the name lookups below can find them.
			UIMng.GetInstance().AddSpriteButtonList( g_infoList );

			// シーン遷移した場合、ここが複数呼ばれることがあるので、
			// array not initialized がスローしないよう、
			// 警告が出るのを承知の上で、Member.btnInfoes_ をnewした挙動にする。
			this.DestroyAccessory();
			this.btnInfoes_ = new BtnInfo[( int )BTN_ID.NUM];

			for( int i = 0; i < ( int )BTN_ID.NUM; ++i )
			{
				// Every button starts visible, operable and not pressed.
				this.btnInfoes_[i] = new BtnInfo( true, true, false );

				// Index i maps to the g_infoList entry of the same index; a control that is not
				// found leaves btnCtrl null.
				UISpriteButtonCtrl btnCtrl =
					( UISpriteButtonCtrl )UIMng.GetInstance().SearchControlByName( g_infoList[i].name_ );
				if( btnCtrl != null )
				{
					this.btnInfoes_[i].btnCtrl = btnCtrl;
					this.btnInfoes_[i].btnCtrl.GetSprite().SetPosZIntervalPerPriority( BTN_INTV_PER_PRIO );
					this.btnInfoes_[i].btnCtrl.GetSprite().SetEvalAttributeFlags(
						solritor.Sprite.AttrFlag.Cell );
				}
			}

			UIMng.GetInstance().AddMessageList( g_msgInfoList );
			msgCtrl_ = ( UIMessageCtrl )UIMng.GetInstance().SearchControlByName( g_msgInfoList[0].name_ );
			if( msgCtrl_ != null ) { msgCtrl_.SetColor( g_msgColor ); }

			// Icons need btnInfoes_ in place, so this follows the array setup; it fills them for
			// whatever mode_ holds before ChangeMode below, which is HEAD on a new instance.
			this.CreateAccessory();

			// The parser must exist before ChangeMode, because ChangeMode reaches
			// UpdatePageMessage and uses parser_.
			this.CreateTagParser();

			this.isDisp_ = false;
			this.isOperate_ = false;
			// ChangeMode resets the page and cursor but does not reassign icon items; SetPage does
			// that.
			this.ChangeMode( MODE.HEAD );

			this.SetupButtonDisp();
			this.SetupMessageDisp();
		}

		/**
		 *	@brief	後始末
		 */
		public void Term()
		{
			// Tears down in roughly reverse order of Init: parser, icons, message list, then
			// button list.
			this.DestroyTagParser();

			this.DestroyAccessory();

			msgCtrl_ = null;
			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );

			if( this.btnInfoes_ != null )
			{
				this.btnInfoes_ = null;
			}
			UIMng.GetInstance().DeleteSpriteButtonList( g_infoList );
		}

		/**
		 *	@brief	モード切替（ページ１に戻ります）
		 */
		public void ChangeMode( MODE mode )
		{
			this.mode_ = mode;
			this.dispElemNum_ = g_modeInfoList[( int )this.mode_].elemNum;
			if( this.dispElemNum_ > (int)BTN_ID.SELECT_NUM ){ this.dispElemNum_ = (int)BTN_ID.SELECT_NUM; }
			this.page_ = 0;
			// Ceiling division. With 10 Head items, dispElemNum_ = min(10, 8) = 8 and pageNum_ =
			// (10 + 7) / 8 = 2; with 0 items both are 0.
			this.pageNum_ = ( g_modeInfoList[( int )this.mode_].elemNum + (int)BTN_ID.SELECT_NUM - 1 ) / (int)BTN_ID.SELECT_NUM;

			this.cursorSelectNo_ = - 1;

			this.UpdatePageMessage();
		}

		/**
		 *	@brief	モード取得
		 */
		public MODE GetMode()
		{
			return this.mode_;
		}

		/**
		 *	@brief	ページ切替
		 */
		public void SetPage( int page )
		{
			this.page_ = page;
			// Clamped to 0..pageNum_-1; when pageNum_ is 0 the second branch yields -1.
			if( this.page_ < 0 )
			{
				this.page_ = 0;
			}
			else if( this.page_ >= this.pageNum_ )
			{
				this.page_ = this.pageNum_ - 1;
			}

			// Items left for this page, clamped to 0..8; for example, 10 items on page 1 give 10 -
			// 8 = 2 shown buttons.
			this.dispElemNum_ = g_modeInfoList[( int )this.mode_].elemNum - (int)BTN_ID.SELECT_NUM * page;
			if( this.dispElemNum_ < 0 )
			{
				this.dispElemNum_ = 0;
			}
			else if( this.dispElemNum_ >  (int)BTN_ID.SELECT_NUM )
			{
				this.dispElemNum_ = (int)BTN_ID.SELECT_NUM;
			}

			if( btnInfoes_ != null )
			{
				// Index of the first match for this page: page 1 starts at the 9th matching item.
				headNo_ = page_*(int)BTN_ID.SELECT_NUM;

				for( int i = 0; i < ( int )BTN_ID.NUM; ++i )
				{
					// Clearing every select icon first means IsBtnSetAccessory below only sees
					// items placed on this page.
					if( (int)i >= 0 && i <= (int)BTN_ID.SELECT_NUM-1 )
						this.btnInfoes_[i].item.SetItemID( string.Empty );
				}
				for( int i = 0; i < ( int )BTN_ID.NUM; ++i )
				{
					if( i < 0 || i > (int)BTN_ID.SELECT_NUM-1 ) { continue; }
					int count = 0;
					// For each button, this counts matching items not yet on a button and takes
					// the first one whose count reaches headNo_. On page 1, button 0 takes item 9;
					// button 1 then skips item 9 and takes item 10. A button left over when items
					// run out keeps the empty ID.
					foreach(var cloths in InventoryData.Inventory.AccessoryItems.Keys)
					{
						if(IsBtnSetAccessory(cloths))continue;
						AccessoryItemData accessory = DataLoader.GetData<AccessoryItemData>(cloths);
						// A Head type becomes "HEAD" and so matches MODE.HEAD.
						if(mode_.ToString()==accessory.Type.ToString().ToUpper())
						{
							if(headNo_<=count)
							{
								this.btnInfoes_[i].item.SetItemID(cloths);
								++count;
								break;
							}
							++count;
						}
					}
				}
			}

			this.UpdatePageMessage();
		}

		/**
		 *	@brief	ページメッセージ更新
		 */
		public void UpdatePageMessage()
		{
			// The parser fills the text's preset slots 0 and 1 with the 1-based current page and
			// the page count before parsing.
			if( this.msgCtrl_ != null && this.pageNum_ > 1 )
			{
				TextObj msgNo = TextMng.GetTextObj( "MES_AvatarEdit_FacePartsPage" );
				this.parser_.SetPresetText( 0, ( 1 + this.page_ ).ToString() );
				this.parser_.SetPresetText( 1,       this.pageNum_.ToString() );
				string msgStr = this.parser_.ParseText( msgNo.GetDispText( 0 ) );
				solritor.Font font = this.msgCtrl_.GetMessage().GetFont();
				Vector2 halfSpaceSize = font.GetStringDrawSize( " " );
				Vector2 originalSize = font.GetStringDrawSize( msgStr );
				float dispSizeX = originalSize.x;
				float maxDispSizeX = halfSpaceSize.x * 9.0f / 2.0f; // 9文字分
				msgStr = TimelineDataHelper.GetSizeReducedString(
					msgStr,
					new Vector2( dispSizeX, originalSize.y ),
					new Vector2( maxDispSizeX, originalSize.y ) );
				this.msgCtrl_.StartMessage( msgStr );
			}
		}

		/**
		 *	@brief	ページ取得
		 */
		public int GetPage()
		{
			return this.page_;
		}

		/**
		 *	@brief	ページ数取得
		 */
		public int GetPageNum()
		{
			return this.pageNum_;
		}

		/**
		 *	@brief	全ボタンリセット
		 */
		public void ResetAllButton()
		{
			for( int i = 0; i < ( int )BTN_ID.NUM; ++i )
			{
				var btnCtrl = this.btnInfoes_[i].btnCtrl;
				if( btnCtrl != null ) { btnCtrl.Reset(); }
			}
		}

		/**
		 *	@brief	ボタン表示設定
		 */
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			// Takes effect at the next Update, through SetupButtonDisp; the same holds for the two
			// setters below.
			this.btnInfoes_[( int )id].isDisp = isDisp;
		}

		/**
		 *	@brief	ボタン操作設定
		 */
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			this.btnInfoes_[( int )id].isOperate = isOperate;
		}

		/**
		 *	@brief	ボタン押し込み設定
		 */
		public void SetButtonPress( BTN_ID id, bool isPress )
		{
			// For select buttons the next Update overwrites this with the equipped state whenever
			// a sequence is current.
			this.btnInfoes_[( int )id].isPress = isPress;
		}

		/**
		 *	@brief	ボタン決定か
		 */
		public bool IsButtonDecide( BTN_ID id )
		{
			// Returns false when the control was not found at Init.
			UISpriteButtonCtrl btnCtrl = this.btnInfoes_[( int )id].btnCtrl;
			if( btnCtrl != null )
			{
				return btnCtrl.IsDecide();
			}
			return false;
		}

		/**
		 *	@brief  ボタン表示更新
		 */
		private void SetupButtonDisp()
		{
			Vector3 iconPos = new Vector3();
			for( int i = 0; i < ( int )BTN_ID.NUM; ++i )
			{
				var btnCtrl = this.btnInfoes_[i].btnCtrl;

				bool isDispElemNum = false;
				bool isPageNumEnable = true;
				// A select button shows only below dispElemNum_; on page 1 of 10 items, only
				// buttons 0 and 1 show.
				if( ( BTN_ID )i >= BTN_ID.SELECT_TOP && ( BTN_ID )i <= BTN_ID.SELECT_BTM )
				{
					isDispElemNum = ( int )i < this.dispElemNum_;
					var seq = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					if (seq != null)
					{
						// The button looks pressed when the player's equipped accessories contain
						// its icon's item ID.
						btnInfoes_[i].isPress = seq.GetAvatarEditScene().GetPlayer().Accessories.ContainsValue(btnInfoes_[i].item.GetItemID());
					}
				}
				else if( ( BTN_ID )i >= BTN_ID.PAGE_TOP && ( BTN_ID )i <= BTN_ID.PAGE_BTM )
				{
					// Page buttons show only with two or more pages; prev operates from page 1
					// onward, and next operates up to the second-to-last page.
					isDispElemNum = ( this.pageNum_ >= 2 );
					if( ( BTN_ID )i == BTN_ID.PAGE_PREV )
					{
						isPageNumEnable = this.page_ > 0;
					}
					else if( ( BTN_ID )i == BTN_ID.PAGE_NEXT )
					{
						isPageNumEnable = this.page_ < this.pageNum_ - 1;
					}
				}

				bool isDisp = this.isDisp_ && this.btnInfoes_[i].isDisp && isDispElemNum;
				bool isOperate = this.isOperate_ && this.btnInfoes_[i].isOperate && isDispElemNum && isPageNumEnable;
				// The down look applies when the button is focused, pressed or not operable; it
				// swaps the off animation for the on animation.
				bool isDownDesign = ( ( object )UIMng.GetInstance().GetFocusControl() == ( object )btnCtrl || this.btnInfoes_[i].isPress || !isOperate );
				btnCtrl.SetEnable( true );
				btnCtrl.SetDisp( isDisp );
				btnCtrl.SetInput( isOperate );

				Vector3 pos = this.GetButtonSuitableDispPos( ( BTN_ID )i );
				Vector2 size = this.GetButtonSuitableDispSize( ( BTN_ID )i );
				Vector3 scale = this.GetButtonSuitableDispScale( ( BTN_ID )i );
				btnCtrl.SetPos( pos );
				btnCtrl.SetScale( scale );
				btnCtrl.SetOffAnimNo( isDownDesign ? g_infoList[i].animNameOn_ :
					g_infoList[i].animNameOff_ );

				if( this.btnInfoes_[i].item != null )
				{
					var item = this.btnInfoes_[i].item;
					if( item != null )
					{
						// The icon is offset by -2.5% of the button width in x; in the down look
						// it moves a further +5% of width in x and -5% of height in y.
						iconPos.x = pos.x + ( size.x * -0.025f );
						iconPos.y = pos.y;
						Vector3 iconScale = new Vector3();
						if( ( BTN_ID )i >= BTN_ID.SELECT_TOP && ( BTN_ID )i <= BTN_ID.SELECT_BTM )
						{
							// Select icons are 1.125× the button scale; the size below is scale ×
							// 64 × 0.7, so scale 1 gives 64 × 1.125 × 0.7 = 50.4.
							iconScale.x = scale.x * 1.125f;
							iconScale.y = scale.y * 1.125f;
						}
						else if( ( BTN_ID )i >= BTN_ID.PAGE_TOP && ( BTN_ID )i <= BTN_ID.PAGE_BTM )
						{
							iconScale.x = scale.x;
							iconScale.y = scale.y;
						}

						if( isDownDesign )
						{
							iconPos.x = iconPos.x + ( size.x * 0.05f );
							iconPos.y = iconPos.y + ( size.y *-0.05f );
						}
						iconPos.z = ICON_POS_Z;
						iconScale.z = 1.0f;
						item.SetDisp( isDisp );
						item.SetPos( iconPos );
						item.SetSize( iconScale * SELECT_BTN_RES_SIZE_X * 0.7f );
						item.Update();
					}
				}
			}
		}

		/**
		 * @brief	ボタンの適切な表示位置を取得
		 * @param[in]	id	ボタンID
		 * @return	ボタンの表示位置
		 */
		private Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			// Anchors at half the scaled width, and at half the scaled height minus the nav bar
			// height, then adds margin × button size.
			Vector2 frameSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 buttonSize = this.GetButtonSuitableDispSize( id );

			Vector3 retPos;

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			if( id >= BTN_ID.SELECT_TOP && id <= BTN_ID.SELECT_BTM )
			{
				Vector2 margin = g_selectButtonMarginRatio[( int )id];
				retPos.x =  ( resolution.x / resolutionRatio) * 0.5f + ( buttonSize.x * margin.x );
				retPos.y =  ( resolution.y / resolutionRatio) * 0.5f - frameSize.y + ( buttonSize.y * margin.y );
				retPos.z = BTN_POS_Z;
			}
			else if( id >= BTN_ID.PAGE_TOP && id <= BTN_ID.PAGE_BTM )
			{
				Vector2 margin = g_pageButtonMarginRatio[( int )id - ( int )BTN_ID.PAGE_TOP];
				retPos.x =  ( resolution.x / resolutionRatio) * 0.5f + ( buttonSize.x * margin.x );
				retPos.y =  ( resolution.y / resolutionRatio) * 0.5f - frameSize.y + ( buttonSize.y * margin.y );
				retPos.z = BTN_POS_Z;
			}
			else
			{
				// IDs outside both ranges get the origin.
				retPos = Vector3.zero;
			}

			return retPos;
		}

		/**
		 * @brief	ボタンの適切な表示サイズを取得
		 * @param[in]	id	ボタンID
		 * @return	ボタンの表示サイズ
		 */
		private Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2 retSize;
			Vector2 size;

			Vector2 resolution = GameConst.GetResolution();
			float   resolutionRatio = GameConst.GetResolutionRatio();
			float   dpiRatio = GameConst.GetDpiRatio();

			if( id >= BTN_ID.SELECT_TOP && id <= BTN_ID.SELECT_BTM )
			{
				size.x = SELECT_BTN_DISP_SIZE_X;
				size.y = SELECT_BTN_DISP_SIZE_Y;
			}
			else if( id >= BTN_ID.PAGE_TOP && id <= BTN_ID.PAGE_BTM )
			{
				size.x = PAGE_BTN_DISP_SIZE_X;
				size.y = PAGE_BTN_DISP_SIZE_Y;
			}
			else
			{
				size = Vector2.zero;
			}

			// Base size over the resolution ratio, times the DPI ratio; 64 with ratio 2 and DPI
			// 1.5 gives 48.
			retSize.x = size.x / resolutionRatio * dpiRatio;
			retSize.y = size.y / resolutionRatio * dpiRatio;

			Vector2 frameSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 barSize = AvatarEditMenu.GetBarSuitableDispSize();

			// Vertical space left after the nav bar and the menu bar.
			float yMax = ( resolution.y / resolutionRatio ) - ( frameSize.y + barSize.y );
			float yChkMax;
			if( id >= BTN_ID.SELECT_TOP && id <= BTN_ID.SELECT_BTM )
			{
				yChkMax = yMax * SELECT_BTN_DISP_RATIO_MAX_Y;
			}
			else if( id >= BTN_ID.PAGE_TOP && id <= BTN_ID.PAGE_BTM )
			{
				// The page cap is the select cap × 44/64, keeping both kinds of button in their
				// 44:64 ratio when capped.
				yChkMax = yMax * SELECT_BTN_DISP_RATIO_MAX_Y * PAGE_BTN_DISP_SIZE_Y / SELECT_BTN_DISP_SIZE_Y;
			}
			else
			{
				yChkMax = 0.0f;
			}

			// Height and width shrink by the same factor; yMax 400 gives a select cap of 40, so
			// 48×48 becomes 40×40.
			if( retSize.y > yChkMax )
			{
				retSize.x *= ( yChkMax / retSize.y );
				retSize.y = yChkMax;
			}

			return retSize;
		}

		/**
		 * @brief	ボタンの適切なスケールを取得
		 * @param[in]	id	ボタンID
		 * @return	ボタンのスケール
		 */
		private Vector3 GetButtonSuitableDispScale( BTN_ID id )
		{
			Vector3 retScale;
			Vector2 scale = this.GetButtonSuitableDispSize( id );
			if( id >= BTN_ID.SELECT_TOP && id <= BTN_ID.SELECT_BTM )
			{
				// Ratio of the final display size to the sprite's resource size.
				retScale.x = scale.x / SELECT_BTN_RES_SIZE_X;
				retScale.y = scale.y / SELECT_BTN_RES_SIZE_Y;
			}
			else if( id >= BTN_ID.PAGE_TOP && id <= BTN_ID.PAGE_BTM )
			{
				retScale.x = scale.x / PAGE_BTN_RES_SIZE_X;
				retScale.y = scale.y / PAGE_BTN_RES_SIZE_Y;
			}
			else
			{
				retScale.x = 0.0f;
				retScale.y = 0.0f;
			}
			retScale.z = 1.0f;
			return retScale;
		}

		/**
		* @brief	アクセサリアイコン初期化.
		*/
		private void CreateAccessory()
		{
			// Clearing old icons first keeps a repeated Init from leaving earlier ones behind.
			this.DestroyAccessory();

			if( this.btnInfoes_ != null )
			{
				headNo_ = 0;
				for( int i = 0; i < ( int )BTN_ID.NUM; ++i )
				{
					if( i < 0 || i > (int)BTN_ID.SELECT_NUM-1 ) { continue; }

					// Each of the 8 select buttons gets a new icon and the first matching owned
					// item not already on a button, so the buttons fill with items 1, 2, 3 and so
					// on.
					this.btnInfoes_[i].item = new ShopStockItemIcon(null);
					solritor.Debug.Assert(this.btnInfoes_[i].item != null);
					
					foreach(var cloths in InventoryData.Inventory.AccessoryItems.Keys)
					{
						if(IsBtnSetAccessory(cloths))continue;
						AccessoryItemData accessory = DataLoader.GetData<AccessoryItemData>(cloths);
						if(mode_.ToString()==accessory.Type.ToString().ToUpper())
						{
							this.btnInfoes_[i].item.SetItemID( cloths );
							++headNo_;
							break;
						}
					}
				}
			}
		}

		/**
		 * @brief アクセサリアイコン 破棄
		 */
		private void DestroyAccessory()
		{
			if( this.btnInfoes_ != null )
			{
				// Walks all ten entries, though only select buttons hold icons.
				for( int i = ( int )BTN_ID.NUM - 1; i >= 0; --i )
				{
					if( this.btnInfoes_[i].item != null )
					{
						this.btnInfoes_[i].item.PreDestroy();
						this.btnInfoes_[i].item = null;
					}
				}
			}
		}

		private bool IsBtnSetAccessory(string id)
		{
			// Scans every button icon; null items and null IDs never match.
			for( int i = 0; i < (int)BTN_ID.NUM; ++i )
				if(btnInfoes_[i].item != null && btnInfoes_[i].item.GetItemID()!=null && btnInfoes_[i].item.GetItemID()==id)return true;
			return false;
		}

		/**
		 * @brief メッセージ表示更新
		 */
		private void SetupMessageDisp()
		{
			if( this.msgCtrl_ != null )
			{
				UIMessageCtrl msgCtrl = this.msgCtrl_;

				bool isDisp = this.isDisp_ && !( this.pageNum_ < 2 );
				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isDisp );

				Vector3 pos = this.GetMessageSuitableDispPos();
				Vector3 scale = this.GetMessageSuitableDispScale();
				msgCtrl.SetPos( pos );
				msgCtrl.SetScale( scale );
			}
		}

		/**
		 * @brief メッセージの適切な表示位置を取得
		 * @return	メッセージテキストの表示位置
		 */
		private Vector3 GetMessageSuitableDispPos()
		{
			Vector3 btnPrevPos = this.GetButtonSuitableDispPos( BTN_ID.PAGE_PREV );
			Vector3 btnNextPos = this.GetButtonSuitableDispPos( BTN_ID.PAGE_NEXT );

			Vector3 retPos;
			// Placed midway between the prev and next page buttons.
			retPos.x = ( btnPrevPos.x + btnNextPos.x ) * 0.5f;
			retPos.y = ( btnPrevPos.y + btnNextPos.y ) * 0.5f;
			retPos.z = MSG_POS_Z;

			return retPos;
		}

		/**
		 * @brief	メッセージの適切な表示スケールを取得
		 * @return	メッセージテキストの表示スケール
		 */
		private Vector3 GetMessageSuitableDispScale()
		{
			Vector3 retScale = new Vector3();
			Vector2 btnSelect00Size = this.GetButtonSuitableDispSize( BTN_ID.SELECT_00 );

			// The 32/36 font scale times the select button's height relative to 64; a 48-high
			// button gives 0.889 × 0.75 ≈ 0.667 on both axes.
			retScale.x = ( MSG_DISP_SIZE_Y / MSG_RES_SIZE_Y ) * ( btnSelect00Size.y / SELECT_BTN_DISP_SIZE_Y );
			retScale.y = retScale.x;
			retScale.z = 1.0f;
			return retScale;
		}

		public void SetSelectToCursor(int selectNo)
		{
			// selectNo is checked against the mode's whole item count, not the per-page count.
			solritor.Debug.Assert( selectNo >= 0 && selectNo < g_modeInfoList[( int )this.mode_].elemNum );
			cursorSelectNo_ = selectNo;
		}
		
		public int GetSelectToCursor()
		{
			return cursorSelectNo_;
		}
		
		public void SetPartsToCursor(int partsNo)
		{
			solritor.Debug.Assert( partsNo >= 0 && partsNo < g_modeInfoList[( int )this.mode_].elemNum );
			// Parts numbers and select numbers map one to one, so partsNo is stored unchanged.
			cursorSelectNo_ = this.GetPartsSelectNo( partsNo );
		}
		
		public void ResetCursor()
		{
			cursorSelectNo_ = -1;
		}
		public int GetSelectPartsNo( int selectNo )
		{
			return selectNo;
		}
		
		public int GetPartsSelectNo( int partsNo )
		{
			return partsNo;
		}
		
		public bool GetSelectButtonIsPress(BTN_ID btnID)
		{
			// Refreshed by SetupButtonDisp from the equipped accessories.
			return btnInfoes_[(int)btnID].isPress;
		}

		public string GetItemID(BTN_ID btnID)
		{
			// Only select IDs have an icon here; page buttons never get one.
			return btnInfoes_[(int)btnID].item.GetItemID();
		}

		private static int GetAccessoryCategoryCount( AccessoryItemType type )
		{
			int count = 0;
			// Looks up each owned ID in DataLoader and counts those of the given type; both the
			// static initializer and Init call this.
			foreach(var accessoryID in InventoryData.Inventory.AccessoryItems.Keys)
			{
				AccessoryItemData accessory = DataLoader.GetData<AccessoryItemData>(accessoryID);
				if(type==accessory.Type)++count;
			}
			return count;
		}
		
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}

		private void DestroyTagParser()
		{
			if( parser_ != null )
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
