/*
 * Builds and draws a vertically scrolling skill list grouped under title rows, reusing fixed pools
 * of TITLE_NUM title widgets and ITEM_NUM item widgets created under one root GameObject. Init
 * loads every skill ID into a single category sorted without regard to case, recording for each
 * item its ID, an icon ID from its skill category and its title index. Each Update recomputes the
 * layout in order: sizes, scroll limits and the clamped scroll offset, then root position, scroll
 * bar, titles and items, each later step reading values the earlier ones set. Item clicks are
 * latched into flags that the caller reads and clears with ResetDecide or ResetIconButtonDecide.
 */
using System.Collections.Generic;
using UnityEngine;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania
{
	/// <summary>
	/// アイテムストックのリストクラス
	/// </summary>
	public class SkillStockList : CommonPartsBase
	{
		/// <summary>
		/// アイテム情報構造体
		/// </summary>
		private struct ItemInfo
		{
			public string itemID;					// アイテムのID
			public string iconItemID;				// アイコンに用いるアイテムのID
			public int titleIndex;					// タイトルリストインデックス
		};

		/// <summary>
		/// タイトル情報構造体
		/// </summary>
		private struct TitleInfo
		{
			public string itemName;					// アイテム解説
			public int itemNum;						// アイテムの数
		};


		private const int TITLE_NUM = 4;					// タイトル表示数
		private const int ITEM_NUM = 20;					// アイテム表示数
		/// <summary>
		/// Number of leading items kept out of slot rotation in SetupItemDisp. Rotation starts only
		/// once this many items have scrolled past, and the slot window then still covers the three
		/// already-passed items just above the first visible one.
		/// </summary>
		private const int ITEM_ROTATE_WITHHOLD_NUM = 4;		// アイテム表示の回転継続数

		private DispObject dispObj_;									// 表示オブジェクト

		private ShopStockTitle[] titles_;								// タイトルリスト
		private ShopStockItem[] items_;									// アイテムリスト
		private List<TitleInfo> titleInfoes_ = new List<TitleInfo>();	// タイトルリスト情報
		private List<ItemInfo> itemInfoes_ = new List<ItemInfo>();		// アイテムリスト情報

		private Vector3 pos_ = Vector3.zero;			// 座標
		/// <summary>
		/// Clamped in SetupDispInfo to scrollLimitRect_ every frame, so x ends as 0 and y lies
		/// between the negative content overflow and 0. A more negative y shows lower rows.
		/// </summary>
		private Vector2 scrollPos_ = Vector2.zero;		// スクロール位置
		private Rect scrollLimitRect_ = new Rect(0.0f, 0.0f, 0.0f, 0.0f);	// スクロール限界範囲

		/// <summary>
		/// Cached once at the end of Init and used as the bound for every per-frame loop over the
		/// info lists.
		/// </summary>
		private int titleElemNum_ = 0;					// タイトルリスト要素数
		private int itemElemNum_ = 0;					// アイテムリスト要素数

		private Vector2 titleDispSize_ = Vector2.zero;	// タイトル表示サイズ
		private Vector3 itemDispBasePos_ = Vector3.zero;	// アイテム表示基準座標
		private Vector2 itemDispSize_ = Vector2.zero;	// アイテム表示サイズ

		private string winModifiedName_;				// ウインドウでの変更を検出するための名前

		private ScrollBar scrlBar_;						// スクロールバー

		/// <summary>
		/// Latched by SetupItemDisp and cleared only through ResetDecide, so a decision stays
		/// visible until the caller resets it.
		/// </summary>
		private bool isDecide_ = false;					// 決定されたかどうか
		private bool isIconButtonDecide_ = false;		// アイコンボタンが決定されたかどうか
		/// <summary>
		/// Set to the decided slot's itemMasterIndex, which is -1 when no row is mapped to that
		/// slot.
		/// </summary>
		private int resultItemIndex_ = 0;				// 決定された結果のアイテムインデックス


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SkillStockList( SkillStockList shareList )
		{
			Init( shareList );
		}

		/// <summary>
		/// 破棄前処理
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			// 表示情報の設定を行う
			SetupDispInfo();

			// 表示を更新する
			SetupDisp();

			// スクロールバーを更新する
			SetupScrollBarDisp();

			// タイトルを更新する
			SetupTitleDisp();

			// アイテムを更新する
			SetupItemDisp();
		}

		/// <summary>
		/// 表示と非表示のセットを行う
		/// </summary>
		override public void SetDisp( bool isDisp )
		{
			// Defaults to a non-immediate change.
			SetDisp( isDisp, false );
		}

		/// <summary>
		/// 表示と非表示のセットを行う
		/// </summary>
		override public void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;

			// スクロールバーの表示設定
			if( scrlBar_ != null ) {
				scrlBar_.SetDisp( isDisp_, isImmediately );
			}

			// タイトルの表示設定
			if( titles_ != null ) {
				for( int i=0;i<TITLE_NUM;i++ ) {
					if( titles_[i] != null ) {
						titles_[i].SetDisp( isDisp_, isImmediately );
					}
				}
			}

			// アイテムの表示設定
			if( items_ != null ) {
				for( int i=0;i<ITEM_NUM;i++ ) {
					if( items_[i] != null ) {
						items_[i].SetDisp( isDisp_, isImmediately );
					}
				}
			}
		}

		/// <summary>
		/// マスタの座標のセットを行う。
		/// </summary>
		public void SetPos( Vector3 pos )
		{
			pos_ = pos;
		}

		/// <summary>
		/// スクロール値のセット
		/// </summary>
		public void SetScrollPos( Vector2 scrollPos )
		{
			scrollPos_ = scrollPos;
		}

		/// <summary>
		/// スクロール限界範囲の取得
		/// </summary>
		public Rect GetScrollLimitRect()
		{
			return scrollLimitRect_;
		}

		/// <summary>
		/// スクロールバー操作中かどうか
		/// </summary>
		public bool IsScrollBarOperating()
		{
			if( scrlBar_ != null ) {
				return scrlBar_.IsButtonOperating();
			}
			return false;
		}

		/// <summary>
		/// スクロールバーをドラッグしているかどうか
		/// </summary>
		public bool IsScrollBarDragging()
		{
			if( scrlBar_ != null ) {
				return scrlBar_.IsButtonDragging();
			}
			return false;
		}

		/// <summary>
		/// スクロールバーのドラッグ位置比率を取得する
		/// </summary>
		public Vector2 GetScrollBarDraggingPosRatio()
		{
			if( scrlBar_ != null ) {
				return scrlBar_.GetButtonDraggingPosRatio();
			}
			return Vector2.zero;
		}

		/// <summary>
		/// 最適な表示サイズを取得する
		/// </summary>
		static public Vector2 GetSuitableDispSize()
		{
			// Screen resolution divided by the resolution ratio; for example, 1280x720 with a
			// ratio of 2 gives 640x360.
			Vector2 dispSize;

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			dispSize.x = resolution.x / resolutionRatio;
			dispSize.y = resolution.y / resolutionRatio;

			return dispSize;
		}

		/// <summary>
		/// 全てのボタンをリセットし、非選択状態に戻す。
		/// </summary>
		public void ResetAllButton()
		{
			if( titles_ != null ) {
				for( int i=0;i<TITLE_NUM;i++ ) {
					if( titles_[i] != null ) {
						titles_[i].ResetButton();
					}
				}
			}
			if( items_ != null ) {
				for( int i=0;i<ITEM_NUM;i++ ) {
					if( items_[i] != null ) {
						items_[i].ResetAllButton();
					}
				}
			}
		}

		/// <summary>
		/// 決定されたかどうか
		/// </summary>
		public bool IsDecide()
		{
			return isDecide_;
		}

		/// <summary>
		/// 決定フラグをリセットする
		/// </summary>
		public void ResetDecide()
		{
			isDecide_ = false;
		}

		/// <summary>
		/// アイコンボタンが決定されたかどうか
		/// </summary>
		public bool IsIconButtonDecide()
		{
			return isIconButtonDecide_;
		}

		/// <summary>
		/// アイコンボタン決定フラグをリセットする
		/// </summary>
		public void ResetIconButtonDecide()
		{
			isIconButtonDecide_ = false;
		}

		/// <summary>
		/// 決定された結果のアイテムインデックスを取得
		/// </summary>
		public int GetResultItemIndex()
		{
			return resultItemIndex_;
		}

		/// <summary>
		/// 決定された結果のアイテムIDを取得
		/// </summary>
		public string GetResultItemID()
		{
			// Returns null unless resultItemIndex_ lies in 0 to itemElemNum_-1, for example when
			// it holds -1.
			if( itemInfoes_ != null ) {
				if( resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_ ) {
					return itemInfoes_[resultItemIndex_].itemID;
				}
			}

			return null;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private void Init( SkillStockList shareList )
		{
			// 表示オブジェクトを作成する
			{
				dispObj_ = new DispObject();
				Debug.Assert( dispObj_ != null );
				
				// Root object passed to every title and item widget through
				// dispObj_.GetGameObject(). Term destroys it.
				GameObject gameObj = new GameObject( "SkillStockList_" );
				Debug.Assert( gameObj != null );
				
				dispObj_.SetGameObject( gameObj );
				dispObj_.SetTransform( gameObj.transform );
			}

			// スクロールバーの作成
			{
				scrlBar_ = new ScrollBar(null);
				Debug.Assert( scrlBar_ != null );
			}

			// タイトルの作成
			{
				titles_ = new ShopStockTitle[TITLE_NUM];
				Debug.Assert( titles_ != null );
				for( int i=0;i<TITLE_NUM;i++ ) {
					// Slot 0 is built with null as its last argument, and each later slot is given
					// slot 0. The same pattern is used for items below.
					titles_[i] = new ShopStockTitle( i, dispObj_.GetGameObject(), (i==0)?null:(titles_[0]) );
					Debug.Assert( titles_[i] != null );
					titles_[i].SetMode( ShopStockTitle.Mode.Normal );
				}
			}

			// アイテムの作成
			{
				items_ = new ShopStockItem[ITEM_NUM];
				Debug.Assert( items_ != null );
				for( int i=0;i<ITEM_NUM;i++ ) {
					items_[i] = new ShopStockItem( i, dispObj_.GetGameObject(), (i==0)?null:(items_[0]) );
					Debug.Assert( items_[i] != null );
					items_[i].SetMode( ShopStockItem.Mode.Skill_Encyclopedia );
				}
			}

			// タイトルリストとアイテムリスト情報の作成

			titleInfoes_ = new List<TitleInfo>();
			itemInfoes_ = new List<ItemInfo>();

			//　スキルデータ取得
            Dictionary<string, List<string>> skillDatalist = new Dictionary<string, List<string>>();
            // A single dictionary entry means one title row, so titleElemNum_ becomes 1 and only
            // title slot 0 ever holds data.
            skillDatalist.Add("Skill", DataLoader.GetIDList<SkillData>());
            AddItemAndTitleInfo("Skill", skillDatalist, true);

			// SetupDispInfo and SetupItemDisp index titles_ by title index, so titleElemNum_ must
			// not exceed TITLE_NUM.
			titleElemNum_ = ( titleInfoes_ != null ) ? ( titleInfoes_.Count ) : ( 0 ) ;
			itemElemNum_ = ( itemInfoes_ != null ) ? ( itemInfoes_.Count ) : ( 0 ) ;


			// 初期化
			isDisp_ = true;
			pos_ = Vector3.zero;
			scrollPos_ = Vector2.zero;
			scrollLimitRect_ = Rect.MinMaxRect( 0.0f, 0.0f, 0.0f, 0.0f );
			titleDispSize_ = Vector2.zero;
			itemDispBasePos_ = Vector3.zero;
			itemDispSize_ = Vector2.zero;
			isDecide_ = false;
			isIconButtonDecide_ = false;
			resultItemIndex_ = 0;
		}

		/// <summary>
		/// 終了
		/// </summary>
		private void Term()
		{
			// Each widget gets PreDestroy and its reference is cleared before the root GameObject
			// is destroyed.
			itemInfoes_ = null;
			if( items_ != null ) {
				for( int i=0;i<ITEM_NUM;i++ ) {
					if( items_[i] != null ) {
						items_[i].PreDestroy();
						items_[i] = null;
					}
				}
				items_ = null;
			}
			titleInfoes_ = null;
			if( titles_ != null ) {
				for( int i=0;i<TITLE_NUM;i++ ) {
					if( titles_[i] != null ) {
						titles_[i].PreDestroy();
						titles_[i] = null;
					}
				}
				titles_ = null;
			}
			if( scrlBar_ != null ) {
				scrlBar_.PreDestroy();
				scrlBar_ = null;
			}

			// 表示オブジェクトを破棄する。
			if( dispObj_ != null ) {
				GameObject gameObj = dispObj_.GetGameObject();
				if( gameObj != null ) {
					GameObject.Destroy( gameObj );
					dispObj_.SetGameObject( null );
				}
				dispObj_ = null;
			}
		}
		/// <summary>
		/// データからアイテムとタイトルの情報を作成する
		/// </summary>
		/// <param name="categoryName">カテゴリの名前</param>
		/// <param name="categorizedData">カテゴリ毎に分けられたデータ</param>
		/// <param name="isSort">カテゴリ内のデータを名前でソートするフラグ</param>
		private void AddItemAndTitleInfo(string categoryName, Dictionary<string, List<string>> categorizedData, bool isSort = false)
		{
			foreach(KeyValuePair<string, List<string>> category in categorizedData)
			{
				// タイトル情報作成
				TitleInfo tinfo = new TitleInfo();
				// The text key is built from categoryName, not the dictionary key, so every title
				// made in one call gets the same name.
				tinfo.itemName = TextMng.GetTextObj("MES_Prop_" + categoryName).GetDispText(0);
				tinfo.itemNum = category.Value.Count;
				titleInfoes_.Add(tinfo);
				
				// アイテム情報作成
				List<string> sortItems = category.Value;
				if (isSort)
				{
					// アルファベット順にソート
					sortItems.Sort(delegate(string itemID1, string itemID2){return string.Compare(itemID1, itemID2, System.StringComparison.OrdinalIgnoreCase);});
				}

				foreach (string itemID in sortItems)
				{
					// カテゴリ情報をスキルのデータから取得
					SkillCategory category_t = SkillCategory.None;
					if (!string.IsNullOrEmpty (itemID))
					{
						SkillData data = DataLoader.GetData<SkillData>(itemID);
						if(data != null)
						{
							category_t = data.Category;
						}
					}
					
					ItemInfo item = new ItemInfo();
					item.itemID = itemID;
					item.iconItemID = "skillcategory_" + category_t.ToString();
					// Ties the item to the title row added just before it.
					item.titleIndex = titleInfoes_.Count-1;
					itemInfoes_.Add(item);
				}
			}
		}

		/// <summary>
		/// 表示情報の設定を行う
		/// </summary>
		private void SetupDispInfo()
		{
			// 表示領域のサイズを取得する
			Vector2 dispSize = HomeNaviBar.GetSuitableDispSize();

			// 表示サイズを設定する
			{
				titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
				itemDispSize_ = ShopStockItem.GetSuitableDispSize();
			}

			// アイテム表示基準座標を設定する
			{
				// Puts the top of the list at y = 400 minus the HomeNaviBar height. This is the
				// same 400 used as the cull bound in the title and item passes.
				itemDispBasePos_ = new Vector3( 0.0f, ((400.0f) + (-dispSize.y)), -10.25f );
			}

			// スクロール限界範囲を設定する
			{
				Vector2 resolution = GameConst.GetResolution();
				float resolutionRatio = GameConst.GetResolutionRatio();

				// Visible list height: screen height in display units minus the HomeNaviBar
				// height.
				float height = ( resolution.y / resolutionRatio ) - dispSize.y;
				float itemDispHeight = 0.0f;
				// Content height is every title row plus itemNum item rows for each unfolded
				// title. For example, a title of 40 with 10 unfolded items of 100 gives 1040, and
				// a visible height of 600 then yields a lower limit of -440.
				if( titles_ != null && titleInfoes_ != null ) {
					for( int i=0;i<titleElemNum_;i++ ) {
						itemDispHeight += titleDispSize_.y;
						if( titles_[i] != null && !( titles_[i].IsFold() ) ) {
							itemDispHeight += ( itemDispSize_.y * titleInfoes_[i].itemNum );
						}
					}
				}

				scrollLimitRect_ = Rect.MinMaxRect( 0.0f, height - itemDispHeight, 0.0f, 0.0f );

				// Content shorter than the view would give a positive minimum; pinning it to 0
				// disables scrolling.
				if( scrollLimitRect_.yMin > 0.0f ) {
					scrollLimitRect_.yMin = 0.0f;
				}

				scrollPos_.x = Mathf.Clamp( scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax );
				scrollPos_.y = Mathf.Clamp( scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax );

				// Subtracting the clamped offset moves the whole list up as scroll y goes
				// negative.
				itemDispBasePos_.x += -scrollPos_.x;
				itemDispBasePos_.y += -scrollPos_.y;
			}
		}

		/// <summary>
		/// 表示を更新する
		/// </summary>
		private void SetupDisp()
		{
			if( dispObj_ == null ) {
				return;
			}

			// 表示
			if( isDisp_ ) {
				dispObj_.SetupTransformPos( pos_, false );
			}
		}

		/// <summary>
		/// スクロールバーの表示を更新する
		/// </summary>
		private void SetupScrollBarDisp()
		{
			if( scrlBar_ == null ) {
				return;
			}

			// Visibility and operability are pushed to the bar every frame, so changes made
			// through SetDisp or isOperate_ take effect here.
			scrlBar_.SetDisp( isDisp_ );
			scrlBar_.SetOperate( isOperate_ );
			
			if( isDisp_ ) {
				Vector2 dispSize = HomeNaviBar.GetSuitableDispSize();
				
				Vector2 resolution = GameConst.GetResolution();
				float resolutionRatio = GameConst.GetResolutionRatio();
				
				// Reads scrollPos_.y and scrollLimitRect_.yMin after SetupDispInfo has recomputed
				// and clamped them this frame.
				scrlBar_.SetDispParam( 0.0f,
				                      ( resolution.y * -0.5f / resolutionRatio ),
				                      ( resolution.y * 0.5f / resolutionRatio ) - dispSize.y,
				                      -10.75f,
				                      scrollPos_.y,
				                      scrollLimitRect_.yMin );
			}
			scrlBar_.Update();
		}

		/// <summary>
		/// タイトルの表示を更新する
		/// </summary>
		private void SetupTitleDisp()
		{
			if( titles_ == null ) {
				return;
			}

			for( int i=0;i<TITLE_NUM;i++ ) {
				if( titles_[i] != null ) {
					// Title slots are not recycled: slot i always shows title i, so at most
					// TITLE_NUM titles can appear.
					int titleIndex = i;

					// タイトルの情報索引
					bool isElem = ( titleIndex >= 0 && titleIndex < titleElemNum_ ) ? ( true ) : ( false );

					// タイトルの表示座標Y
					float posY = -( titleDispSize_.y * 0.5f );

					if( isElem ) {
						// Stacks each earlier title, plus its items when unfolded. For example,
						// with a title height of 40 and title 0 unfolded with 10 items of 100,
						// title 1 sits at -20 - 40 - 1000 = -1060.
						for( int j=0;j<titleIndex;j++ ) {
							// タイトルが折りたたまれていないならアイテム表示数の合計を加算
							posY += -titleDispSize_.y;
							if( !( titles_[j].IsFold() ) ) {
								posY += -( itemDispSize_.y * titleInfoes_[j].itemNum );
							}
						}

						// 表示範囲外の場合は要素無し扱い
						if(( itemDispBasePos_.y + posY + ( titleDispSize_.y * 0.5f ) ) < -400.0f
						|| ( itemDispBasePos_.y + posY + ( titleDispSize_.y * -0.5f ) ) > 400.0f ) {
							isElem = false;
						}
					}

					titles_[i].SetDisp( isDisp_ && isElem );
					
					if( isElem ) {
						titles_[i].SetItemName( titleInfoes_[titleIndex].itemName );
						titles_[i].SetItemNum( titleInfoes_[titleIndex].itemNum );
					}
					else {
						titles_[i].SetItemName( string.Empty );
						titles_[i].SetItemNum( 0 );
					}
					
					titles_[i].SetDispPos( itemDispBasePos_ + new Vector3( 0.0f, posY, 0.0f ) );
					titles_[i].SetDispSize( titleDispSize_ );
					titles_[i].SetDispRangeZ( -0.2f );
					titles_[i].Update();
					
					// A decided title toggles its fold state only when it is foldable; the button
					// is reset either way so it fires once.
					if( titles_[i].IsButtonDecide() ) {
						titles_[i].ResetButton();
						if( titles_[i].IsFoldable() ) {
							titles_[i].SetFold( !( titles_[i].IsFold() ) );
							SoundManager.Play( "KET01" );
						}
					}
				}
			}
		}

		/// <summary>
		/// アイテムの表示を更新する
		/// </summary>
		private void SetupItemDisp()
		{
			if( items_ == null ) {	
				return;
			}

			// 決まっている分の表示索引は回転させないが、決まり切っていないものは材料から先に入手したもの順に
			// 入手したごとに回転させていくためスクロールで通り過ぎる部分を表示補正する
			// スクロール値を一旦逆算してタイトル表示とアイテム表示の数を決めて通り過ぎた分を表示に反映させる

			{
				// 最初にアイテム表示を行う索引を決めて回転量を求める
				// （アイテム総数は表示アイテム数で打ち止め）
				int itemDispNumIndex = 0;
				int titleIndex = -1;
				// Walks rows from the top, spending the scrolled distance on each new title header
				// and each full item row, to count the items fully scrolled out of view. For
				// example, with title 40, items 100 and scroll y -350, the distance goes 350, 310,
				// 210, 110, 10 and stops with itemDispNumIndex 3.
				float passWay = -scrollPos_.y;
				while( true ) {
					if( itemDispNumIndex >= itemElemNum_ ) {
						break;
					}
					
					if( itemInfoes_[itemDispNumIndex].titleIndex != titleIndex ) {
						passWay -= titleDispSize_.y;
						titleIndex = itemInfoes_[itemDispNumIndex].titleIndex;
					}

					if( passWay <= 0.0f ) {
						break;
					}
					else if( passWay >= itemDispSize_.y ) {
						passWay -= itemDispSize_.y;
						++itemDispNumIndex;
					}
					else {
						break;
					}
				}



				int rotNum = 0;
				int rotari = 0;
				bool isRot = false;
				// Rotation starts once ITEM_ROTATE_WITHHOLD_NUM items have passed. For example, 10
				// items passed gives rotNum 0 and rotari 6, so slots 0-6 show items 20-26 and
				// slots 7-19 keep items 7-19, covering items 7 through 26.
				if( itemDispNumIndex >= ITEM_ROTATE_WITHHOLD_NUM ) {
					rotNum = ( itemDispNumIndex - ITEM_ROTATE_WITHHOLD_NUM ) / ITEM_NUM;
					rotari = itemDispNumIndex - ITEM_ROTATE_WITHHOLD_NUM - ( ITEM_NUM * rotNum );
					isRot = true;
				}

				for( int i=0;i<ITEM_NUM;i++ ) {
					if( items_[i] != null ) {
						int itemIndex = i;

						// 回転処理
						if( isRot ) {
							itemIndex = itemIndex + ( ITEM_NUM * ( rotNum + ( ( i <= rotari ) ? ( 1 ) : ( 0 ) ) ) );
							// Wraps a slot pushed past the last item back by one pool length. For
							// example, with 25 items, slot 6 maps to 26 and falls back to 6.
							if( itemIndex >= itemElemNum_ ) {
								itemIndex -= ITEM_NUM;
							}
						}

						
						// 非表示のものは準備段階からはじいておく
						int itemMasterIndex = -1;
						// itemIndex counts only rows whose title is unfolded. This scan converts
						// it to the position j in itemInfoes_, leaving -1 if no such row exists.
						if( itemIndex >= 0 && itemIndex < itemElemNum_ ) {
							int itemIndex2 = 0;
							for( int j=0;j<( itemElemNum_ );j++ )
							{
								if( !( titles_[itemInfoes_[j].titleIndex].IsFold() ) ) {
									if( itemIndex2 == itemIndex ) {
										itemMasterIndex = j;
										break;
									}
									++itemIndex2;
								}
							}
						}
						

						// アイテムの情報索引
						bool isElem = ( itemMasterIndex >= 0 && itemMasterIndex < itemElemNum_ ) ? ( true ) : ( false );

						// 対象のタイトルは折りたたまれているかどうか
						bool isTitleFold = false;
						if( isElem ) {
							isTitleFold = titles_[itemInfoes_[itemMasterIndex].titleIndex].IsFold();
						}

						// アイテムの表示座標Y
						float posY = 0.0f;
						if( isElem ) {
							posY = -( itemDispSize_.y * 0.5f );

							// Offsets by every title header up to this row's title plus itemIndex
							// item rows. For example, with title 40 and item 100, the first title
							// and itemIndex 2 give -50 - (40 + 200) = -290.
							posY += -( titleDispSize_.y * ( 1 + itemInfoes_[itemMasterIndex].titleIndex ) + itemDispSize_.y * itemIndex );

							// 表示範囲外の場合は要素無し扱い
							if(( itemDispBasePos_.y + posY + ( itemDispSize_.y * 0.5f ) ) < -400.0f
							|| ( itemDispBasePos_.y + posY + ( itemDispSize_.y * -0.5f ) ) > 400.0f ) {
								isElem = false;
							}
						}

						items_[i].SetDisp( isDisp_ && isElem && !isTitleFold );
						if( isElem ) {
							items_[i].SetItemID(itemInfoes_[itemMasterIndex].itemID);
							items_[i].SetIconItemID(itemInfoes_[itemMasterIndex].iconItemID);
						}
						else {
							items_[i].SetItemID(string.Empty);
							items_[i].SetIconItemID(string.Empty);
						}
						items_[i].SetDispPos( itemDispBasePos_ + new Vector3( 0.0f, posY, 0.0f ) );
						items_[i].SetDispSize( itemDispSize_ );
						items_[i].SetDispRangeZ( -0.2f );
						items_[i].Update();

						// If several slots are decided in one frame, the last one processed sets
						// resultItemIndex_. An icon decision on a slot also overwrites it.
						if( items_[i].IsButtonDecide() ) {
							items_[i].ResetButton();
							isDecide_ = true;
							resultItemIndex_ = itemMasterIndex;
						}
						if( items_[i].IsIconButtonDecide() ) {
							items_[i].ResetIconButton();
							isIconButtonDecide_ = true;
							resultItemIndex_ = itemMasterIndex;
						}
					}
				}
			}
		}
	}
}
