/*
 * Drives a scrolling town list shown either as dungeon floors to choose from or as the player's
 * current or cleared quests. SetupDungeonFloorInfo or SetupQuestInfo rebuilds the title and item
 * work lists from game data and sets every item widget's mode. Update, called each frame, clamps
 * the scroll, lays out the scroll bar and fills a fixed pool of 4 title and 20 item widgets from
 * the rows near the view. Presses found during Update become decide flags plus resultItemIndex_,
 * which the caller polls and clears with the matching Reset method; PreDestroy releases
 * everything.
 */
namespace Pelrania
{
	using System.Collections.Generic;
	using UnityEngine;
	using solritor;

	// ========================================================================
	// TownStockListクラス
	// ========================================================================
	public class TownStockList : CommonPartsBase
	{
		// モード.
		public enum Mode
		{
			DungeonFloor,
			Quest,

			/// <summary>
			/// Num follows the real modes; mode_ is only ever set to DungeonFloor or Quest in this
			/// class.
			/// </summary>
			Num,
		}
		
		// 構造体: アイテム情報.
		private struct ItemInfo
		{
			// グレーアウトするかどうか
			public bool isGrayOut;
			
			// アイテムID
			public string itemID;
			
			// アイテムキー
			public string itemKey;
			
			// アイテム数
			public int itemQuantity;
			
			// アイテムアイコンID
			public string iconItemID;
			
			// ボタン使用するかどうか
			public bool isIconButtonUse;
			
			// ボタン使用するかどうか
			public bool isButtonUse;
			
			// ボタン座標比率
			public Vector2 buttonPosRatio;
			
			// ボタンサイズ比率
			public Vector2 buttonSizeRatio;
			
			// 共通ボタン種類
			public GameConst.CommonButtonType buttonType;
			
			// ボタンテキスト
			public string buttonText;

			// 選択ボタン使用するかどうか
			public bool isRadioButtonUse;

			// 選択ボタン座標比率
			public Vector2 radioButtonPosRatio;

			// 選択ボタンサイズ比率
			public Vector2 radioButtonSizeRatio;

			// 表示する名称のインデックス(タイトルを使用しない場合は-1とする)
			public int titleIndex;
			
			// コンストラクタ.
			public ItemInfo(string _itemID)
			{
				// Every field starts at an inert value, so each setup path sets only what its mode
				// uses; the floor and quest paths both replace titleIndex with 0 while a title
				// exists.
				isGrayOut = false;
				itemID = _itemID;
				itemKey = string.Empty;
				itemQuantity = 0;
				iconItemID = string.Empty;
				isIconButtonUse = false;
				isButtonUse = false;
				buttonPosRatio = Vector2.zero;
				buttonSizeRatio = Vector2.zero;
				buttonType = GameConst.CommonButtonType.Affirmative;
				buttonText = string.Empty;
				isRadioButtonUse = false;
				radioButtonPosRatio = Vector2.zero;
				radioButtonSizeRatio = Vector2.zero;
				// -1 marks a row with no title.
				titleIndex = -1;
			}
		};
		
		// 構造体: タイトル情報.
		private struct TitleInfo
		{
			// 名称
			public string itemName;
			
			// アイテム数
			public int itemNum;

			// 最大値
			public int itemMax;
		};
		
		// 定数.
		private const int TITLE_NUM = 4;										// タイトル数
		/// <summary>
		/// Size of the item widget pool; the list can hold more rows than this because widgets are
		/// reused as the view scrolls, and GetItemButtonNum reports this pool size.
		/// </summary>
		private const int ITEM_NUM = 20;										// アイテム数
		/// <summary>
		/// Rows kept above the first visible row before SetupItemDisp starts rotating widgets; see
		/// the worked example there.
		/// </summary>
		private const int ITEM_ROTATE_WITHHOLD_NUM = 4;							// スクロールでアイテムを更新する際に、見えない部分のアイテムを保持しておく数
		
		// 変数.
		private solritor.DispObject dispObj_;										// 表示物
		
		/// <summary>
		/// Pooled widgets are created once in Init and kept until Term; each frame they are
		/// refilled from the work lists below.
		/// </summary>
		private ShopStockTitle[] titles_;										// 在庫リスト: タイトル
		private ShopStockItem[] items_;											// 在庫リスト: アイテム
		
		private TextTagParser parser_;											// テキストタグパーサ
		
		/// <summary>
		/// Work lists rebuilt by each Setup*ItemInfo call and nulled by ReleaseItemInfo;
		/// titleElemNum_ and itemElemNum_ give how many entries are in use, and the display code
		/// loops by those counts rather than by List.Count.
		/// </summary>
		private List<TitleInfo> titleInfoes_;									// タイトル情報ワーク
		private List<ItemInfo> itemInfoes_;										// アイテム情報ワーク
		private Mode mode_;
		
		/// <summary>
		/// Can be null, as Init passes null; the list then shows a single placeholder floor.
		/// </summary>
		private string floorDungeonID_;											// [フロア]選択中のダンジョンID
		private bool isFloorForAutoPilot_;										// [フロア]オートパイロット転送用かどうか
		private bool isQuestForCleared_;										// [クエスト]クリア済みかどうか
		private Vector3 pos_;													// 表示位置
		/// <summary>
		/// Kept within scrollLimitRect_ by SetupDispInfo each frame; y runs from
		/// scrollLimitRect_.yMin up to 0, and more negative values show rows further down.
		/// </summary>
		private Vector2 scrollPos_;												// スクロール位置
		private Rect scrollLimitRect_;											// スクロールの限界矩形
		
		private int titleElemNum_;												// タイトルの数
		private int itemElemNum_;												// アイテムの数
		
		private Vector2 titleDispSize_;											// タイトル表示サイズ
		/// <summary>
		/// Screen position of the top of the first title, already shifted by the scroll; recomputed
		/// at the start of every Update.
		/// </summary>
		private Vector3 itemDispBasePos_;										// アイテム表示基準位置
		private Vector2 itemDispSize_;											// アイテム表示サイズ
		
		private string winModifiedName_;										// スクロールバー付きウィンドウがアクセスする用の名称
		
		private ScrollBar scrlBar_;												// スクロールバー
		/// <summary>
		/// Set by SetupItemDisp when a widget reports a press and left set until the matching Reset
		/// method or the next Setup call clears it.
		/// </summary>
		private bool isDecide_;													// 決定をしたかどうか
		private bool isIconButtonDecide_;										// アイコンボタン決定をしたかどうか
		private bool isAddButtonDecide_;										// 追加ボタン決定をしたかどうか
		private bool isRadioButtonDecide_;										// 選択ボタン決定をしたかどうか
		/// <summary>
		/// Index into itemInfoes_, not into the widget pool, so the GetResult methods can read it
		/// directly.
		/// </summary>
		private int resultItemIndex_;											// 決定アイテムのインデックス
		/// <summary>
		/// -1 means no highlight; when both priorities name the same row the secondary style is
		/// used.
		/// </summary>
		private int primaryHighlightItemIndex_;									// 強調表示中のアイテムインデックス(第一優先)
		private int secondaryHighlightItemIndex_;								// 強調表示中のアイテムインデックス(第二優先)
		private int radioButtonCheckedItemIndex_;								// 選択ボタンでチェック中のアイテムインデックス

		// コンストラクタ.
		public TownStockList()
		{
			// Init builds the widgets and fills the list with placeholder floor data, so a new
			// instance can Update before either Setup method is called.
			Init();
		}
		
		// 事前破棄.
		public void PreDestroy()
		{
			Term();
		}
		
		// 更新.
		public void Update()
		{
			// SetupDispInfo must run first: it clamps scrollPos_ and computes the sizes, the
			// scroll limit and the base position that the remaining steps read.
			SetupDispInfo();	// 表示情報の取得
			SetupDisp();		// ディスプレイ表示の設定
			SetupScrollBarDisp();	// スクロールバーの表示の設定
			SetupTitleDisp();	// 各タイトルの表示設定
			SetupItemDisp();	// 各アイテムの表示設定
		}
		
		// 各UI要素の操作可能状態を設定.
		public void SetUIEnable(bool isUIEnable)
		{
			// スクロールバー.
			if(scrlBar_ != null)
			{
				scrlBar_.SetUIEnable(isUIEnable);
			}
			
			// リスト.
			if(titles_ != null)
			{
				// These loops cover every pooled widget, including those with no row assigned.
				for(int i = 0; i < TITLE_NUM; i++)
				{
					if(titles_[i] != null)
					{
						titles_[i].SetUIEnable(isUIEnable);
					}
				}
			}
			if(items_ != null)
			{
				for(int i = 0; i < ITEM_NUM; i++)
				{
					if(items_[i] != null)
					{
						items_[i].SetUIEnable(isUIEnable);
					}
				}
			}
		}
		
		// 表示設定.
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		/// <summary>
		/// Applies isImmediately to the scroll bar and all widgets at once; the next Update again
		/// decides per widget whether it is shown, combining isDisp_ with whether it has a visible
		/// row.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			
			if(scrlBar_ != null)
			{
				scrlBar_.SetDisp(isDisp_, isImmediately);
			}
			
			if(titles_ != null)
			{
				for(int i = 0; i < TITLE_NUM; i++)
				{
					if(titles_[i] != null)
					{
						titles_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
			if(items_ != null)
			{
				for(int i = 0; i < ITEM_NUM; i++)
				{
					if(items_[i] != null)
					{
						items_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}
		
		// 表示位置設定.
		public void SetPos(Vector3 pos)
		{
			// Applied to the root transform during Update, and only while the list is displayed.
			pos_ = pos;
		}
		
		// スクロール位置設定.
		public void SetScrollPos(Vector2 scrollPos)
		{
			// The value is clamped to the scroll limit on the next Update, so out-of-range input
			// is accepted here.
			scrollPos_ = scrollPos;
		}

		// スクロール可能範囲取得.
		public Rect GetScrollLimitRect()
		{
			// Valid after an Update; xMin, xMax and yMax are 0 and yMin is 0 or negative.
			return scrollLimitRect_;
		}
		
		// スクロールバー作動中かどうか.
		public bool IsScrollBarOperating()
		{
			if(scrlBar_ == null)
			{
				return false;
			}
			// False once Term has dropped the scroll bar.
			return scrlBar_.IsButtonOperating();
		}
		
		// スクロールバーのドラッグ移動中かどうか.
		public bool IsScrollBarDragging()
		{
			if(scrlBar_ == null)
			{
				return false;
			}
			return scrlBar_.IsButtonDragging();
		}

		// スクロールバーのドラッグ移動中の位置を0～1の割合で取得
		public Vector2 GetScrollBarDraggingPosRatio()
		{
			if(scrlBar_ == null)
			{
				return Vector2.zero;
			}
			return scrlBar_.GetButtonDraggingPosRatio();
		}

		// スクロールウインドウの大きさと、画面サイズの比率が等しくなる大きさ.
		public static Vector2 GetSuitableDispSize()
		{
			// Divides the native resolution by the resolution ratio; for example 1080 by 1920 at
			// ratio 1.5 gives 720 by 1280.
			Vector2 dispSize = new Vector2();
			Vector2 nativeResolution = GameConst.GetResolution();
			float nativeResolutionRatio = GameConst.GetResolutionRatio();
			dispSize.x = nativeResolution.x / nativeResolutionRatio;
			dispSize.y = nativeResolution.y / nativeResolutionRatio;
			return dispSize;
		}
		
		// [フロア]情報の設定.
		public void SetupDungeonFloorInfo(string dungeonID, bool isInitializeAll, bool isForAutoPilot)
		{
			// アイテム情報.
			SetupDungeonFloorItemInfo(dungeonID, isInitializeAll, isForAutoPilot);
			
			// 各モード設定を一括で切り替え.
			SetupItemMode();
			
			// その他.
			isDecide_ = false;
			isIconButtonDecide_ = false;
			isAddButtonDecide_ = false;
			isRadioButtonDecide_ = false;
			resultItemIndex_ = 0;
			// Outside autopilot no row starts highlighted; for autopilot the row whose floor
			// equals the dungeon manager's target floor is highlighted, searched over itemInfoes_,
			// so the release row at index 0 shifts every floor by one.
			if(isForAutoPilot == false)
			{
				primaryHighlightItemIndex_ = -1;
			}
			else
			{
				for(int i = 0; i < itemElemNum_; i++)
				{
					// Example: 5 floors with target floor 3 gives rows [release, 1, 2, 3, 4, 5],
					// and the match is index 3.
					if(itemInfoes_[i].itemQuantity == DungeonMng.GetInstance().GetTargetFloor())
					{
						primaryHighlightItemIndex_ = i;
						break;
					}
				}
			}
			secondaryHighlightItemIndex_ = -1;
		}
		
		// [フロア]情報が設定されているかどうか.
		public bool IsSetupDungeonFloorInfo()
		{
			// Both mode checks read mode_, so exactly one of IsSetupDungeonFloorInfo and
			// IsSetupQuestInfo is true.
			return (mode_ == Mode.DungeonFloor);
		}
		
		// [フロア]選択中ダンジョンID取得.
		public string GetDungeonFloorInfoDungeonID()
		{
			return floorDungeonID_;
		}
		
		// [フロア]オートパイロット転送用かどうか.
		public bool IsDungeonFloorInfoForAutoPilot()
		{
			return isFloorForAutoPilot_;
		}
		
		// [クエスト]情報の設定.
		public void SetupQuestInfo(bool isForCleared)
		{
			SetupQuestItemInfo(isForCleared);
			
			// 各モード設定を一括で切り替え.
			SetupItemMode();
			
			// その他.
			isDecide_ = false;
			isIconButtonDecide_ = false;
			isAddButtonDecide_ = false;
			isRadioButtonDecide_ = false;
			resultItemIndex_ = 0;
			primaryHighlightItemIndex_ = -1;
			secondaryHighlightItemIndex_ = -1;
			radioButtonCheckedItemIndex_ = -1;
		}
		
		// [クエスト]情報が設定されているかどうか.
		public bool IsSetupQuestInfo()
		{
			return (mode_ == Mode.Quest);
		}
		
		// [クエスト]クリア済みかどうか.
		public bool IsQuestInfoForCleared()
		{
			return isQuestForCleared_;
		}
		
		// スクロールリセット.
		public void ClearScroll()
		{
			scrollPos_ = Vector2.zero;
		}
		
		// タイトルのメッセージ送り開始.
		public void StartTitleMessageEnter()
		{
			if(titles_ != null)
			{
				// Bounded by titleElemNum_, so only titles that carry data start their message.
				for(int i = 0; i < titleElemNum_; i++)
				{
					if(titles_[i] != null)
					{
						titles_[i].StartMessageEnter();
					}
				}
			}
		}
		
		// アイテムのボタン総数取得.
		public int GetItemButtonNum()
		{
			// Returns the widget pool size, not the number of rows.
			return ITEM_NUM;
		}
		
		// 全てのアイテムの全ての押下状態を解除.
		public void ResetAllItemButton()
		{
			if(items_ != null)
			{
				for(int i = 0; i < ITEM_NUM; i++)
				{
					// No per-slot null check: relies on Init having filled every slot, which holds
					// until Term.
					items_[i].ResetAllButton();
				}
			}
		}
		
		// 決定をしたかどうか.
		public bool IsDecide()
		{
			// Stays true until ResetDecide or a Setup call; the caller reads the chosen row
			// through GetResultItemIndex and the GetResult methods.
			return isDecide_;
		}
		
		// 決定状態解除.
		public void ResetDecide()
		{
			isDecide_ = false;
		}
		
		// アイコンボタン決定をしたかどうか.
		public bool IsIconButtonDecide()
		{
			return isIconButtonDecide_;
		}
		
		// アイコンボタン決定状態解除.
		public void ResetIconButtonDecide()
		{
			isIconButtonDecide_ = false;
		}
		
		// 追加ボタン決定をしたかどうか.
		public bool IsAddButtonDecide()
		{
			return isAddButtonDecide_;
		}
		
		// 追加ボタン決定状態解除.
		public void ResetAddButtonDecide()
		{
			isAddButtonDecide_ = false;
		}

		// 選択ボタン決定をしたかどうか.
		public bool IsRadioButtonDecide()
		{
			return isRadioButtonDecide_;
		}
		
		// 選択ボタン決定状態解除.
		public void ResetRadioButtonDecide()
		{
			isRadioButtonDecide_ = false;
		}

		// 決定アイテムインデックス取得.
		public int GetResultItemIndex()
		{
			return resultItemIndex_;
		}
		
		// 決定アイテムIDを取得.
		public string GetResultItemID()
		{
			// Each GetResult method checks the index against itemElemNum_ and falls back to null,
			// 0 or false when no valid row is selected or the lists are released.
			if((itemInfoes_ != null) && (resultItemIndex_ >= 0) && (resultItemIndex_ < itemElemNum_))
			{
				return itemInfoes_[resultItemIndex_].itemID;
			}
			return null;
		}
		
		// 決定アイテムキーを取得.
		public string GetResultItemKey()
		{
			if((itemInfoes_ != null) && (resultItemIndex_ >= 0) && (resultItemIndex_ < itemElemNum_))
			{
				return itemInfoes_[resultItemIndex_].itemKey;
			}
			return null;
		}
		
		// 決定アイテムフロアを取得.
		public int GetResultItemFloor()
		{
			if((itemInfoes_ != null) && (resultItemIndex_ >= 0) && (resultItemIndex_ < itemElemNum_))
			{
				// In floor mode itemQuantity holds the floor number, so the autopilot release row
				// returns 0.
				return itemInfoes_[resultItemIndex_].itemQuantity;
			}
			return 0;
		}
		
		// 決定アイコンアイテムIDを取得.
		public string GetResultIconItemID()
		{
			if((itemInfoes_ != null) && (resultItemIndex_ >= 0) && (resultItemIndex_ < itemElemNum_))
			{
				return itemInfoes_[resultItemIndex_].iconItemID;
			}
			return null;
		}
		
		// ダンジョン選択ダイアログ用の決定アイテムがグレーアウトしているかどうか.
		public bool IsResultItemGrayOut()
		{
			if((itemInfoes_ != null) && (resultItemIndex_ >= 0) && (resultItemIndex_ < itemElemNum_))
			{
				return itemInfoes_[resultItemIndex_].isGrayOut;
			}
			return false;
		}
		
		// アイテムフロアを取得.
		public int GetItemFloor(int itemIndex)
		{
			if((itemInfoes_ != null) && (itemIndex >= 0) && (itemIndex < itemElemNum_))
			{
				return itemInfoes_[itemIndex].itemQuantity;
			}
			return 0;
		}
		
		// 強調表示中のアイテムインデックスを設定(第一優先).
		public void SetPrimaryHighlightItemIndex(int itemIndex)
		{
			primaryHighlightItemIndex_ = itemIndex;
		}
		
		// 強調表示中のアイテムインデックスをリセット(第一優先).
		public void ResetPrimaryHighlightItemIndex()
		{
			primaryHighlightItemIndex_ = -1;
		}
		
		// 強調表示中のアイテムインデックスを設定(第二優先).
		public void SetSecondaryHighlightItemIndex(int itemIndex)
		{
			secondaryHighlightItemIndex_ = itemIndex;
		}
		
		// 強調表示中のアイテムインデックスをリセット(第二優先).
		public void ResetSecondaryHighlightItemIndex()
		{
			secondaryHighlightItemIndex_ = -1;
		}
		
		// 選択ボタンでチェック中のアイテムインデックス取得.
		public int GetRadioButtonCheckedItemIndex()
		{
			return radioButtonCheckedItemIndex_;
		}
		
		// 選択ボタンでチェック中のアイテムインデックス設定.
		public void SetRadioButtonCheckedItemIndex(int itemIndex)
		{
			radioButtonCheckedItemIndex_ = itemIndex;
		}
		
		// 選択ボタンでチェック中のアイテムインデックスをリセット.
		public void ResetRadioButtonCheckedItemIndex()
		{
			radioButtonCheckedItemIndex_ = -1;
		}
		
		// 初期化.
		private void Init()
		{
			// 生成.
			dispObj_ = new solritor.DispObject();
			solritor.Debug.Assert(dispObj_ != null);
			GameObject go = new GameObject("TownStockList_");
			solritor.Debug.Assert(go != null);
			dispObj_.SetGameObject(go);
			dispObj_.SetTransform(go.transform);
			scrlBar_ = new ScrollBar(null);
			solritor.Debug.Assert(scrlBar_ != null);
			titles_ = new ShopStockTitle[TITLE_NUM];
			solritor.Debug.Assert(titles_ != null);
			for(int i = 0; i < TITLE_NUM; i++)
			{
				// Titles and items after slot 0 receive slot 0 as a constructor argument, and all
				// are built under the one GameObject; titles are fixed to the no-number mode and
				// made non-foldable.
				titles_[i] = new ShopStockTitle(i, go, (i == 0) ? null : titles_[0]);
				solritor.Debug.Assert(titles_[i] != null);
				titles_[i].SetMode(ShopStockTitle.Mode.NoNumber);
				titles_[i].SetFoldable(false);
			}
			items_ = new ShopStockItem[ITEM_NUM];
			solritor.Debug.Assert(items_ != null);
			for(int i = 0; i < ITEM_NUM; i++)
			{
				items_[i] = new ShopStockItem(i, go, (i == 0) ? null : items_[0]);
				solritor.Debug.Assert(items_[i] != null);
			}
			// After the parser, the work lists are filled by a floor setup with a null dungeon,
			// which also puts mode_ in DungeonFloor; that call must follow widget creation because
			// it sets every item widget's mode.
			CreateTagParser();
			
			// ワークの初期化.
			SetupDungeonFloorInfo(null, false, false);
			
			// 変数の初期化.
			isDisp_ = true;
			pos_ = Vector3.zero;
			scrollPos_ = Vector2.zero;
			scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
			titleDispSize_ = Vector2.zero;
			itemDispBasePos_ = Vector3.zero;
			itemDispSize_ = Vector2.zero;
		}
		
		// 解放.
		private void Term()
		{
			// Widgets and the scroll bar are released before the GameObject they were built under
			// is destroyed.
			DestroyTagParser();
			ReleaseItemInfo();
			if(items_ != null)
			{
				for(int i = 0; i < ITEM_NUM; i++)
				{
					if(items_[i] != null)
					{
						items_[i].PreDestroy();
						items_[i] = null;
					}
				}
				items_ = null;
			}
			if(titles_ != null)
			{
				for(int i = 0; i < TITLE_NUM; i++)
				{
					if(titles_[i] != null)
					{
						titles_[i].PreDestroy();
						titles_[i] = null;
					}
				}
				titles_ = null;
			}
			if(scrlBar_ != null)
			{
				scrlBar_.PreDestroy();
				scrlBar_ = null;
			}
			if(dispObj_ != null)
			{
				GameObject go = dispObj_.GetGameObject();
				if(go != null)
				{
					GameObject.Destroy(go);
					dispObj_.SetGameObject(null);
				}
				dispObj_ = null;
			}
		}
		
		// GameObject取得.
		public GameObject GetGameObject()
		{
			if(dispObj_ != null)
			{
				return dispObj_.GetGameObject();
			}
			return null;
		}
		
		// [フロア]アイテム情報のセットアップ.
		private void SetupDungeonFloorItemInfo(string dungeonID, bool isInitializeAll, bool isForAutoPilot)
		{
			// 現在のアイテム情報を解放.
			ReleaseItemInfo();
			// mode_ is set before any display code runs, since SetupItemMode and the layout steps
			// branch on it.
			mode_ = Mode.DungeonFloor;

			// ダンジョンID.
			floorDungeonID_ = dungeonID;

			// オートパイロット転送用かどうか.
			isFloorForAutoPilot_ = isForAutoPilot;
			
			// ワークの初期化.
			titleInfoes_ = new List<TitleInfo>();
			itemInfoes_ = new List<ItemInfo>();
			
			// プレイヤーデータから対象のダンジョンの最高到達フロア取得.
			int floor = PlayerDataHelper.GetDungeonMyHighestFloor(dungeonID);

			// ダンジョンが存在する場合.
			int dungeonFloorNum = 1;
			float dungeonFloorTimeTakenSec = 0.0f;
			titleElemNum_ = 1;
			itemElemNum_ = 1;
			// Without a known dungeon ID the list keeps one placeholder floor with zero floor
			// time; with one it shows NumFloors rows.
			if((string.IsNullOrEmpty(dungeonID) == false) && TownData.Town.Dungeons.ContainsKey(dungeonID))
			{
				dungeonFloorNum = TownData.Town.Dungeons[dungeonID].NumFloors;
				dungeonFloorTimeTakenSec = TownData.Town.Dungeons[dungeonID].FloorTime;
				itemElemNum_ = dungeonFloorNum;
			}
			
			// オートパイロット転送用の場合、最初にオートパイロット解除を追加.
			if(isForAutoPilot == true)
			{
				// The autopilot list gets an extra first row with empty IDs and floor 0, so
				// itemElemNum_ becomes the floor count plus one.
				itemElemNum_++;
				
				ItemInfo infoRelease = new ItemInfo(string.Empty);
				infoRelease.itemKey = string.Empty;
				infoRelease.itemQuantity = 0;
				infoRelease.iconItemID = string.Empty;
				infoRelease.titleIndex = (titleElemNum_ > 0) ? 0 : -1;
				itemInfoes_.Add(infoRelease);
			}
			
			// アイテムワークの追加.
			for(int i = 0; i < dungeonFloorNum; i++)
			{
				string itemID;
				// Floor rows carry the item ID "auto" only when the DisableAutoBattle event flag
				// is off and the player has reached at least one floor; otherwise the ID is empty.
				if(EventFlag.Get("DisableAutoBattle"))
				{
					itemID = string.Empty;
				}
				else if(floor <= 0)
				{
					itemID = string.Empty;
				}
				else
				{
					itemID = "auto";
				}
				ItemInfo info = new ItemInfo(itemID);
				// Reached floors show a cumulative time truncated to an integer: with FloorTime
				// 12.5 the third floor (i = 2) gets 12.5 × 3 = 37.5, shown as "37"; unreached
				// floors get an empty key and no star icon.
				info.itemKey = (i < floor) ? ((int)(dungeonFloorTimeTakenSec * (i + 1))).ToString() : string.Empty;
				info.itemQuantity = i + 1;
				info.iconItemID = (i < floor) ? "star" : string.Empty;
				
				// オートパイロット転送用の場合.
				if(isForAutoPilot == true)
				{
					// 未クリアまたは制限階を超えた階は、グレーアウト.
					if((i >= floor) || (i >= DungeonMng.GetInstance().GetTargetFloor()))
					{
						// Example: highest floor 4 and target floor 3 leave floors 1 to 3
						// selectable and gray out floor 4 onward.
						info.isGrayOut = true;
					}
				}
				info.titleIndex = (titleElemNum_ > 0) ? 0 : -1;
				itemInfoes_.Add(info);
			}
			
			// タイトルワーク追加.
			for(int i = 0; i < titleElemNum_; i++)
			{
				TitleInfo info = new TitleInfo();
				if(isForAutoPilot == true)
				{
					info.itemName = TextMng.GetTextObj("MES_Dungeon_Menu_AutoPilotFloorSelect").GetDispText(0);
				}
				else
				{
					info.itemName = TextMng.GetTextObj("MES_Dungeon_Menu_TargetFloorSelect").GetDispText(0);
				}
				// The count includes the autopilot release row when present.
				info.itemNum = itemElemNum_;
				info.itemMax = itemElemNum_;
				titleInfoes_.Add(info);
			}
		}
		
		// [クエスト]アイテム情報のセットアップ.
		private void SetupQuestItemInfo(bool isForCleared)
		{
			// 現在のアイテム情報を解放.
			ReleaseItemInfo();
			// isQuestForCleared_ lets callers tell which of the two quest lists is shown.
			mode_ = Mode.Quest;
			isQuestForCleared_ = isForCleared;

			// ワークの初期化.
			titleInfoes_ = new List<TitleInfo>();
			itemInfoes_ = new List<ItemInfo>();
			
			// プレイヤーデータ取得.
			PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
			
			// クエスト.
			titleElemNum_ = 1;
			itemInfoes_ = new List<ItemInfo>();
			if(playerData != null)
			{
				if(isForCleared == false)
				{
					// Current quests map a key to one quest number; each becomes one row carrying
					// that key.
					foreach(KeyValuePair<string, string> keyValue in playerData.CurrentQuests)
					{
						string clientKey = keyValue.Key;
						string questNo = keyValue.Value;
						QuestData questData = BattleUty.GetQuestData(questNo);
						if(questData == null)
						{
							// Quest numbers without quest data are logged and skipped, so
							// itemElemNum_ can be smaller than the number of entries in player
							// data.
							solritor.Debug.Warning("TownStockList: no data for quest \"" + questNo + "\"");
							continue;
						}

						// アイテム情報を追加.
						ItemInfo info = new ItemInfo(questNo);
						info.itemKey = clientKey;
						// Icon choice: "clear" when the quest is in CompletedQuests, else the
						// quest's reward item, else the gold item.
						if(playerData.CompletedQuests.Contains(questNo) == true)
						{
							info.iconItemID = "clear";
						}
						else if(!string.IsNullOrEmpty(questData.RewardItem))
						{
							info.iconItemID = questData.RewardItem;
						}
						else
						{
							info.iconItemID = GameConst.GOLD_ITEM_ID;
						}
						info.isIconButtonUse = true;
						info.titleIndex = (titleElemNum_ > 0) ? 0 : -1;
						itemInfoes_.Add(info);
					}
				}
				else
				{
					// Cleared quests map a key to a list of quest numbers, giving one row per
					// number, each with the star icon.
					foreach(KeyValuePair<string, List<string>> keyValue in playerData.ClearedQuests)
					{
						string clientKey = keyValue.Key;
						List<string> questNoList = keyValue.Value;
						foreach(string questNo in questNoList)
						{
							QuestData questData = BattleUty.GetQuestData(questNo);
							if(questData == null)
							{
								solritor.Debug.Warning("TownStockList: no data for quest \"" + questNo + "\"");
								continue;
							}

							// アイテム情報を追加.
							ItemInfo info = new ItemInfo(questNo);
							info.itemKey = clientKey;
							info.iconItemID = "star";
							info.isIconButtonUse = true;
							info.titleIndex = (titleElemNum_ > 0) ? 0 : -1;
							itemInfoes_.Add(info);
						}
					}
				}
			}
			
			// アイテム数設定.
			itemElemNum_ = itemInfoes_.Count;
			
			// ソート.
			itemInfoes_.Sort(
				delegate(ItemInfo info1, ItemInfo info2)
				{
					// Rows sort by itemKey and then by itemID, both ignoring case, so rows sharing
					// a key stay together, ordered by quest number as text.
					if(info1.itemKey != info2.itemKey)
					{
						return string.Compare(info1.itemKey, info2.itemKey, System.StringComparison.OrdinalIgnoreCase);
					}
					if(info1.itemID != info2.itemID)
					{
						return string.Compare(info1.itemID, info2.itemID, System.StringComparison.OrdinalIgnoreCase);
					}
					return 0;
				}
			);
			
			// タイトルワーク追加.
			for(int i = 0; i < titleElemNum_; i++)
			{
				// As in floor mode there is exactly one title, whose count and maximum both equal
				// the number of rows kept.
				TitleInfo info = new TitleInfo();
				if(isForCleared == false)
				{
					info.itemName = TextMng.GetTextObj("MES_Guild_Menu_CurrentQuest").GetDispText(0);
				}
				else
				{
					info.itemName = TextMng.GetTextObj("MES_Guild_Menu_ClearedQuest").GetDispText(0);
				}
				info.itemNum = itemElemNum_;
				info.itemMax = itemElemNum_;
				titleInfoes_.Add(info);
			}
		}
		
		// アイテム情報の解放.
		private void ReleaseItemInfo()
		{
			// アイテム情報.
			titleInfoes_ = null;
			// Counts drop to 0 together with the lists, so the loops and bounds checks elsewhere
			// see an empty list rather than indexing a null one.
			titleElemNum_ = 0;
			itemInfoes_ = null;
			itemElemNum_ = 0;
		}

		// 各モード設定を一括で切り替え.
		private void SetupItemMode()
		{
			if(items_ != null)
			{
				// Every pooled widget gets the same mode; any mode_ other than the two listed
				// leaves them in Normal.
				ShopStockItem.Mode mode = ShopStockItem.Mode.Normal;
				switch(mode_)
				{
				case Mode.DungeonFloor:
					mode = ShopStockItem.Mode.Dungeon_FloorSelect;
					break;
				case Mode.Quest:
					mode = ShopStockItem.Mode.Guild_QuestSelect;
					break;
				}
				for(int i = 0; i < ITEM_NUM; i++)
				{
					items_[i].SetMode(mode);
				}
			}
		}

		// 表示情報の取得.
		private void SetupDispInfo()
		{
			// Layout is recomputed each frame from the current bar, tab and banner sizes, so size
			// changes take effect without a new Setup call.
			Vector2 dispSizeHomeNaviBar = HomeNaviBar.GetSuitableDispSize();
			Vector2 dispSizeHomeTab = HomeTab.GetSuitableDispSize();
			Vector2 dispSizeFloorBanner = TownFloorBanner.GetSuitableDispSize();
			titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
			itemDispSize_ = ShopStockItem.GetSuitableDispSize();
			itemDispBasePos_ = new Vector3(
				0.0f, 400.0f - dispSizeHomeNaviBar.y, -17.0f
			);
			// In floor mode the floor banner's height is taken off both the list's starting Y and
			// the visible height.
			if(mode_ == Mode.DungeonFloor)
			{
				// 画面下部の [フロア数] が被る場合の対処.
				itemDispBasePos_.y -= dispSizeFloorBanner.y;
			}
			Vector2 nativeResolution = GameConst.GetResolution();
			float nativeResolutionRatio = GameConst.GetResolutionRatio();
			// Visible height is the screen height in layout units minus the navigation bar and tab
			// heights.
			float dispSizeHeight = (nativeResolution.y / nativeResolutionRatio) - (dispSizeHomeNaviBar.y + dispSizeHomeTab.y);
			if(mode_ == Mode.DungeonFloor)
			{
				// 画面下部の [フロア数] が被る場合の対処.
				dispSizeHeight -= dispSizeFloorBanner.y;
			}
			float allTitleAndItemSizeHeight = 0.0f;												// 全て表示しきった場合の縦サイズ
			// Content height adds each title's height and, for unfolded titles, its rows; for
			// example one 50-high title with 12 rows of 100 gives 1250.
			if((titles_ != null) && (titleInfoes_ != null))
			{
				for(int i = 0; i < titleElemNum_; i++)
				{
					allTitleAndItemSizeHeight += titleDispSize_.y;
					if((titles_[i] != null) && (titles_[i].IsFold() == false))
					{
						allTitleAndItemSizeHeight += (itemDispSize_.y * titleInfoes_[i].itemNum);
					}
				}
			}
			// yMin is visible height minus content height, capped at 0: with visible 800 and
			// content 1250 it is -450, so scrollPos_.y may run from -450 to 0; content shorter
			// than the view gives a range of just 0.
			scrollLimitRect_ = Rect.MinMaxRect(0.0f, dispSizeHeight - allTitleAndItemSizeHeight, 0.0f, 0.0f);
			if(scrollLimitRect_.yMin > 0.0f)
			{
				scrollLimitRect_.yMin = 0.0f;
			}
			scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
			scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);
			// Shifting the base by the negated scroll moves the content up as scrollPos_.y goes
			// negative; with scrollPos_.y = -100 the base rises by 100.
			itemDispBasePos_.x += -scrollPos_.x;
			itemDispBasePos_.y += -scrollPos_.y;
		}

		// 表示情報の設定.
		private void SetupDisp()
		{
			if(dispObj_ == null)
			{
				return;
			}
			if(isDisp_ == true)
			{
				// Root position is only pushed while displayed, so a hidden list keeps its last
				// transform.
				dispObj_.SetupTransformPos(pos_);
			}
		}

		// スクロールバーの表示情報の設定.
		private void SetupScrollBarDisp()
		{
			if(scrlBar_ == null)
			{
				return;
			}
			scrlBar_.SetDisp(isDisp_);
			scrlBar_.SetOperate(isOperate_);
			if(isDisp_ == true)
			{
				Vector2 dispSizeHomeNaviBar = HomeNaviBar.GetSuitableDispSize();
				Vector2 dispSizeHomeTab = HomeTab.GetSuitableDispSize();
				Vector2 dispSizeFloorBanner = TownFloorBanner.GetSuitableDispSize();
				float bottomOffsetForFloorNum = 0.0f;
				if(mode_ == Mode.DungeonFloor)
				{
					// 画面下部の [フロア数] が被る場合の対処.
					bottomOffsetForFloorNum = dispSizeFloorBanner.y;
				}
				Vector2 nativeResolution = GameConst.GetResolution();
				float nativeResolutionRatio = GameConst.GetResolutionRatio();
				// The bar spans from the top of the tab up to below the navigation bar, less the
				// floor banner height in floor mode, and receives the current scroll Y and yMin.
				float uiPosBottom = (nativeResolution.y * -0.5f / nativeResolutionRatio) + dispSizeHomeTab.y;
				scrlBar_.SetDispParam(
					0.0f, uiPosBottom,
					(nativeResolution.y * 0.5f / nativeResolutionRatio) - (dispSizeHomeNaviBar.y + bottomOffsetForFloorNum),
					-17.225f, scrollPos_.y, scrollLimitRect_.yMin);
			}
			scrlBar_.Update();
		}

		// 各タイトルの表示設定.
		private void SetupTitleDisp()
		{
			if(titles_ == null)
			{
				return;
			}
			for(int i = 0; i < TITLE_NUM; i++)
			{
				if(titles_[i] == null)
				{
					continue;
				}
				int titleIndex = i;
				// Only the first titleElemNum_ widgets get a title; the others are hidden and
				// blanked.
				bool isInitialDisp = (titleIndex >= 0) && (titleIndex < titleElemNum_);
				float dispPosOffsetY = 0.0f;
				if(isInitialDisp == true)
				{
					// Centre Y of title i is half a title below the base, plus, for every earlier
					// title, one full title height and, if unfolded, that title's rows.
					dispPosOffsetY = -(titleDispSize_.y * 0.5f);
					for(int j = 0; j < titleIndex; j++)
					{
						dispPosOffsetY += -titleDispSize_.y;
						if(titles_[j].IsFold() == false)
						{
							dispPosOffsetY += -(itemDispSize_.y * titleInfoes_[j].itemNum);
						}
					}
					// A title whose extent lies fully below -400 or fully above 400 is treated as
					// off screen, hidden and made inoperable.
					if(((itemDispBasePos_.y + dispPosOffsetY + (titleDispSize_.y * 0.5f)) < -400.0f) ||
						((itemDispBasePos_.y + dispPosOffsetY + (titleDispSize_.y * -0.5f)) > 400.0f))
					{
						isInitialDisp = false;
					}
				}
				
				titles_[i].SetDisp((isDisp_ == true) && (isInitialDisp == true));
				titles_[i].SetOperate((isOperate_ == true) && (isInitialDisp == true));
				if(isInitialDisp == true)
				{
					titles_[i].SetItemName(titleInfoes_[titleIndex].itemName);
					titles_[i].SetItemNum(titleInfoes_[titleIndex].itemNum);
					titles_[i].SetItemMax(titleInfoes_[titleIndex].itemMax);
				}
				else
				{ 
					titles_[i].SetItemName(string.Empty);
					titles_[i].SetItemNum(0);
					titles_[i].SetItemMax(0);
				}
				titles_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, dispPosOffsetY, 0.0f));
				titles_[i].SetDispSize(titleDispSize_);
				titles_[i].SetDispRangeZ(-0.2f);
				titles_[i].Update();
				
				// ボタン状態取得.
				if(titles_[i].IsButtonDecide() == true)
				{
					titles_[i].ResetButton();
					// In this class only Init calls SetFoldable, with false, so a title press is
					// just cleared unless foldability is changed.
					if(titles_[i].IsFoldable() == true)
					{
						titles_[i].SetFold(!titles_[i].IsFold());
						SoundManager.Play("KET01");
					}
				}
			}
		}

		// 各アイテムの表示設定.
		private void SetupItemDisp()
		{
			if(items_ == null)
			{
				return;
			}
			
			// 先頭アイテム位置算出.
			int itemTop = 0;
			int itemTopTitleIndex = -1;
			// Finds itemTop, the first row at least partly in view: starting from the scroll
			// distance, it subtracts a title height at each new title and then whole row heights
			// while a full row remains.
			float subDispPosY = -scrollPos_.y;
			if(itemElemNum_ > 0)													// 1つも存在しない場合はスクロール位置より後の読み込みを行わない
			{
				for(;;)
				{
					// Example: scroll Y -250, title height 50, row height 100: 250 minus the title
					// leaves 200, two rows are skipped to reach 0, and itemTop is 2.
					if(itemInfoes_[itemTop].titleIndex != itemTopTitleIndex)
					{
						subDispPosY -= titleDispSize_.y;
						itemTopTitleIndex = itemInfoes_[itemTop].titleIndex;
					}
					if(subDispPosY <= 0.0f)
					{
						break;
					}
					if(subDispPosY >= itemDispSize_.y)
					{
						// 上に逃がしているアイテムの影響下にある場合も、最先頭アイテムが更新されるようにするためこの順番になっている.
						subDispPosY -= itemDispSize_.y;
						itemTop++;			// アイテム数を上回ってもよい（余剰部分は読み込まれない（合計で 見えている数 + ITEM_ROTATE_WITHHOLD_NUM 分は固定数持ったまま）はず）.
					}
					else
					{
						break;
					}
				}
			}
			
			// 各アイテムの設定.
			int surplusItemTop = 0;
			int surplusItemVert = 0;
			bool isWithholdSurplusItem = false;
			// Once itemTop reaches ITEM_ROTATE_WITHHOLD_NUM, widgets stop mapping one-to-one to
			// rows: widget i keeps rows whose index mod ITEM_NUM is i, so scrolling by one row
			// moves only one widget.
			if(itemTop >= ITEM_ROTATE_WITHHOLD_NUM)
			{
				surplusItemTop = (itemTop - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
				surplusItemVert = itemTop - ITEM_ROTATE_WITHHOLD_NUM - (ITEM_NUM * surplusItemTop);
				isWithholdSurplusItem = true;
			}
			for(int i = 0; i < ITEM_NUM; i++)
			{
				if(items_[i] == null)
				{
					continue;
				}
				int itemIndex = i;
				if(isWithholdSurplusItem == true)
				{
					// Example: itemTop 30 gives surplusItemTop 1 and surplusItemVert 6, so widgets
					// 0 to 6 show rows 40 to 46 and widgets 7 to 19 show rows 27 to 39.
					itemIndex = itemIndex + (ITEM_NUM * (surplusItemTop + ((i <= surplusItemVert) ? 1 : 0)));
					// With 45 rows in that example, widget 6 would get row 46 and instead shows
					// row 26.
					if(itemIndex >= itemElemNum_)
					{
						// この場合は、上に逃がすことで、下の空いた部分を埋める.
						itemIndex -= ITEM_NUM;
					}
				}
				int filterdItemIndex = -1;
				// itemIndex counts only rows under unfolded titles; this loop turns it into the
				// matching index in itemInfoes_, which equals itemIndex when nothing is folded.
				if((itemIndex >= 0) && (itemIndex < itemElemNum_))
				{
					int counter = 0;
					for(int infoIndex = 0; infoIndex < itemElemNum_; infoIndex++)
					{
						if(titles_[itemInfoes_[infoIndex].titleIndex].IsFold() == false)
						{
							if(counter == itemIndex)
							{
								filterdItemIndex = infoIndex;
								break;
							}
							counter++;
						}
					}
				}
				
				bool isInitialDisp = (filterdItemIndex >= 0) && (filterdItemIndex < itemElemNum_);
				bool isFold = false;
				if(isInitialDisp == true)
				{
					isFold = titles_[itemInfoes_[filterdItemIndex].titleIndex].IsFold();
				}
				float dispPosOffsetY = 0.0f;
				if(isInitialDisp == true)
				{
					dispPosOffsetY = -(itemDispSize_.y * 0.5f);
					// Row Y is half a row, plus one title height per title up to and including
					// this row's, plus itemIndex full rows; with title 50 and row 100, row 2 under
					// title 0 gives -50 - (50 + 200) = -300.
					dispPosOffsetY += -((titleDispSize_.y * (1 + itemInfoes_[filterdItemIndex].titleIndex)) + (itemDispSize_.y * itemIndex));
					if(((itemDispBasePos_.y + dispPosOffsetY + (itemDispSize_.y * 0.5f)) < -400.0f) ||
						((itemDispBasePos_.y + dispPosOffsetY + (itemDispSize_.y * -0.5f)) > 400.0f))
					{
						isInitialDisp = false;
					}
				}
				
				items_[i].SetDisp((isDisp_ == true) && (isInitialDisp == true) && (isFold == false));
				items_[i].SetOperate((isOperate_ == true) && (isInitialDisp == true) && (isFold == false));
				if(isInitialDisp == true)
				{
					items_[i].SetGrayOut(itemInfoes_[filterdItemIndex].isGrayOut);
					// Highlight style 1 marks the secondary index and wins when both indices name
					// the same row.
					items_[i].SetHighlight((filterdItemIndex == primaryHighlightItemIndex_) || (filterdItemIndex == secondaryHighlightItemIndex_));
					items_[i].SetHighlightType((filterdItemIndex == secondaryHighlightItemIndex_) ? 1 : 0);
					items_[i].SetItemID(itemInfoes_[filterdItemIndex].itemID);
					items_[i].SetItemKey(itemInfoes_[filterdItemIndex].itemKey);
					items_[i].SetItemQuantity(itemInfoes_[filterdItemIndex].itemQuantity);
					items_[i].SetIconItemID(itemInfoes_[filterdItemIndex].iconItemID);
					items_[i].SetIconButtonUse(itemInfoes_[filterdItemIndex].isIconButtonUse);
					items_[i].SetButtonUse(itemInfoes_[filterdItemIndex].isButtonUse);
					items_[i].SetButtonPosRatio(itemInfoes_[filterdItemIndex].buttonPosRatio);
					items_[i].SetButtonSizeRatio(itemInfoes_[filterdItemIndex].buttonSizeRatio);
					items_[i].SetButtonType(itemInfoes_[filterdItemIndex].buttonType);
					items_[i].SetButtonText(itemInfoes_[filterdItemIndex].buttonText);
					items_[i].SetRadioButtonUse(itemInfoes_[filterdItemIndex].isRadioButtonUse);
					items_[i].SetRadioButtonChecked(filterdItemIndex == radioButtonCheckedItemIndex_);
					items_[i].SetRadioButtonPosRatio(itemInfoes_[filterdItemIndex].radioButtonPosRatio);
					items_[i].SetRadioButtonSizeRatio(itemInfoes_[filterdItemIndex].radioButtonSizeRatio);
				}
				else
				{
					items_[i].SetGrayOut(false);
					items_[i].SetHighlight(false);
					items_[i].SetHighlightType(0);
					items_[i].SetItemID(string.Empty);
					items_[i].SetItemKey(string.Empty);
					items_[i].SetItemQuantity(0);
					items_[i].SetIconItemID(string.Empty);
					items_[i].SetIconButtonUse(false);
					items_[i].SetButtonUse(false);
					items_[i].SetButtonPosRatio(Vector2.zero);
					items_[i].SetButtonSizeRatio(Vector2.zero);
					items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
					items_[i].SetButtonText(string.Empty);
					items_[i].SetRadioButtonUse(false);
					items_[i].SetRadioButtonChecked(false);
					items_[i].SetRadioButtonPosRatio(Vector2.zero);
					items_[i].SetRadioButtonSizeRatio(Vector2.zero);
				}
				items_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, dispPosOffsetY, 0.0f));
				items_[i].SetDispSize(itemDispSize_);
				items_[i].SetDispRangeZ(-0.2f);
				items_[i].Update();

				// ボタン状態取得.
				if(items_[i].IsButtonDecide() == true)
				{
					items_[i].ResetButton();
					// Each press is cleared on the widget and recorded as a flag with the row's
					// itemInfoes_ index; if several widgets report in one frame, the last one
					// processed sets resultItemIndex_.
					isDecide_ = true;
					resultItemIndex_ = filterdItemIndex;
				}
				if(items_[i].IsIconButtonDecide() == true)
				{
					items_[i].ResetIconButton();
					isIconButtonDecide_ = true;
					resultItemIndex_ = filterdItemIndex;
				}
				if(items_[i].IsAddButtonDecide() == true)
				{
					items_[i].ResetAddButton();
					isAddButtonDecide_ = true;
					resultItemIndex_ = filterdItemIndex;
				}
				if(items_[i].IsRadioButtonDecide() == true)
				{
					items_[i].ResetRadioButton();
					isRadioButtonDecide_ = true;
					resultItemIndex_ = filterdItemIndex;
				}
			}
		}
		
		// テキストタグパーサ作成.
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}
		
		// テキストタグパーサ破棄.
		private void DestroyTagParser()
		{
			if(parser_ != null)
			{
				// Term calls this first, before the work lists and widgets are released.
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
