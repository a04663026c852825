/*
 * Builds and drives a vertically scrolling list of enemy entries grouped under category titles,
 * reusing a fixed pool of title widgets and item widgets. Init creates the pools and fills a title
 * list and a flat item list from the monster ID list. Update then runs its steps in a fixed order:
 * scroll limits and base position, parent placement, scroll bar, titles, and finally items.
 * Pressing a foldable title toggles its fold, which changes the scroll limits and which items get
 * laid out. Item presses latch flags and a result index, and these stay set until the caller
 * resets them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania
{
    /*
     ****************************************
     * クラスの定義
     ****************************************
     */
    // 敵図鑑のストック一覧を管理するクラスです.
    public class EnemyStockList : CommonPartsBase
    {
        //***************************************************************
        // 定義
        //***************************************************************
        private struct TitleInfo
        {
            public string itemName; // 名称.
            public int itemNum; // 数.
        }
        
        /// <summary>
        /// One entry per enemy ID, kept in list order. titleIndex is the position in titleInfoes_
        /// of the title added just before the item; the layout uses it to count title rows above
        /// the item and to read the item's fold state.
        /// </summary>
        private struct ItemInfo
        {
            public string itemID; // アイテムID.
            public int titleIndex; // 属するタイトルのインデックス.
        }
        
        //***************************************************************
        // 定数
        //***************************************************************
        private const int TITLE_NUM = 4;                   // 一度に表示できるタイトルの数.
        private const int ITEM_NUM = 20;                   // 一度に表示できるストックアイテムの数.
        /// <summary>
        /// Equals TITLE_NUM, which is the same threshold SetupItemDisp compares the first visible
        /// item index against before it starts recycling slots.
        /// </summary>
        private const int ITEM_ROTATE_WITHHOLD_NUM = TITLE_NUM; // 見切れ防止のためにループ再利用を停止させる数.

        //***************************************************************
        // 内部変数
        //***************************************************************
        private DispObject          dispObj_;                   // 表示オブジェクト.
        /// <summary>
        /// Fixed pool of TITLE_NUM title widgets; slot i always shows title i.
        /// </summary>
        private ShopStockTitle[]    titles_;                    // ストックタイトルクラスの配列.
        /// <summary>
        /// Fixed pool of ITEM_NUM widgets, reused for different rows as the list scrolls.
        /// </summary>
        private ShopStockItem[]     items_;                     // ストックアイテムクラスの配列.
        /// <summary>
        /// One entry per category, holding its display name and item count; built once in Init.
        /// </summary>
        private List<TitleInfo>     titleInfoes_;               // タイトル表示情報の配列.
        /// <summary>
        /// Flat list of all items in display order; resultItemIndex_ refers to positions in this
        /// list.
        /// </summary>
        private List<ItemInfo>      itemInfoes_;                // アイテム表示情報の配列.
        private Vector3             pos_;                       // 表示座標.
        /// <summary>
        /// Set by the caller. SetupDispInfo clamps it into scrollLimitRect_ every frame, so y ends
        /// up between yMin and 0 and x is forced to 0.
        /// </summary>
        private Vector2             scrollPos_;                 // スクロール座標.
        /// <summary>
        /// Rebuilt every frame. The x range is always 0 to 0; the y range runs from a non-positive
        /// yMin up to 0.
        /// </summary>
        private Rect                scrollLimitRect_;           // スクロールリミット矩形.
        /// <summary>
        /// Cached once in Init from the info lists; the layout loops use these counts rather than
        /// the list counts.
        /// </summary>
        private int                 titleElemNum_;              // タイトル情報の要素数.
        private int                 itemElemNum_;               // アイテム情報の要素数.
        private Vector2             titleDispSize_;             // タイトル表示サイズ.
        /// <summary>
        /// Top reference point of the list after scrolling is applied; titles and items are
        /// positioned as offsets below it.
        /// </summary>
        private Vector3             itemDispBasePos_;           // アイテム表示基準座標.
        private Vector2             itemDispSize_;              // アイテム表示サイズ.
        private string              winModifiedName_;           // 加工済みのWindow名.
        private ScrollBar           scrlBar_;                   // 縦スクロールバー.
        /// <summary>
        /// Latched by SetupItemDisp when an item's main button is pressed, and stays true until
        /// ResetDecide.
        /// </summary>
        private bool                isDecide_;                  // メニュー決定.
        /// <summary>
        /// Latched when an item's icon button is pressed, and stays true until
        /// ResetIconButtonDecide.
        /// </summary>
        private bool                isIconButtonDecide_;        // アイコン選択.
        /// <summary>
        /// Index into itemInfoes_ of the last pressed item, written by either kind of press. It
        /// becomes -1 if the pressed slot maps to no entry.
        /// </summary>
        private int                 resultItemIndex_;           // 結果アイテム番号.

        //***************************************************************
        // メソッド
        //***************************************************************        
        // コンストラクタ.
        public EnemyStockList(EnemyStockList shareList)
        {
            Init(shareList);
        }
        
        // デストラクタ.
        public void PreDestroy()
        {
            // Tears down the pools and the parent object through Term. A second call does nothing,
            // because Term nulls each field it frees.
            Term();
        }

        // 更新処理.
        public void Update()
        {
            // The order matters. SetupDispInfo computes the sizes, scroll limits and
            // itemDispBasePos_ that the later steps read. Titles run before items, so a fold
            // toggled in this frame already changes which items are laid out.
            SetupDispInfo();
            SetupDisp();
            SetupScrollBarDisp();
            SetupTitleDisp();
            SetupItemDisp();
           
        }
        
        // 表示設定.
        public override void SetDisp(bool isDisp)
        {
            // Forwards with isImmediately false; that flag is passed on to each widget's own
            // SetDisp.
            SetDisp(isDisp, false);
        }
        
        // 表示設定.
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            // Stores the flag for later Updates and pushes it straight to the scroll bar and every
            // pooled widget. The next Update then narrows each widget's visibility by its own
            // culling.
            isDisp_ = isDisp;

            if (scrlBar_ != null)
            {
                scrlBar_.SetDisp(isDisp_, isImmediately);
            }
            
            if (titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (titles_[i] != null)
                    {
                        titles_[i].SetDisp(isDisp_, isImmediately);
                    }
                }
            }
            
            if (items_ != null)
            {
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (items_[i] != null)
                    {
                        items_[i].SetDisp(isDisp_, isImmediately);
                    }
                }
            }
        }
        
        // 座標設定.
        public void SetPos(Vector3 pos)
        {
            pos_ = pos;
        }
        
        // スクロール座標設定.
        public void SetScrollPos(Vector2 scrollPos)
        {
            // Takes effect on the next Update, where the value is clamped into the scroll limits;
            // out-of-range values are not rejected here.
            scrollPos_ = scrollPos;
        }
        
        // スクロールリミット矩形取得.
        public Rect GetScrollLimitRect()
        {
            // Reflects the limits computed by the last Update; before the first Update every edge
            // is 0.
            return scrollLimitRect_;
        }
        
        // スクロールバーの操作中判定.
        public bool IsScrollBarOperating()
        {
            // Reports false once PreDestroy has cleared the scroll bar. The dragging check below
            // follows the same rule, and the ratio getter returns Vector2.zero instead.
            if (scrlBar_ != null)
            {
                return scrlBar_.IsButtonOperating();
            }
            return false;
        }
        
        // スクロールバーのドラッグ中判定.
        public bool IsScrollBarDragging()
        {
            if (scrlBar_ != null)
            {
                return scrlBar_.IsButtonDragging();
            }
            return false;
        }
        
        // スクロールバーのドラッグ位置割合取得.
        public Vector2 GetScrollBarDraggingPosRatio()
        {
            if (scrlBar_ != null)
            {
                return scrlBar_.GetButtonDraggingPosRatio();
            }
            return Vector2.zero;
        }

        // 表示サイズの最適値取得.
        public static Vector2 GetSuitableDispSize()
        {
            Vector2 dispSize;
            Vector2 resolution = GameConst.GetResolution(); // 画面サイズ.
            float resolutionRatio = GameConst.GetResolutionRatio(); // 画面サイズ比.
            // Screen size in the list's units: each axis of the resolution is divided by the
            // resolution ratio, so 1080 x 1920 at ratio 1.5 gives 720 x 1280.
            dispSize.x = resolution.x / resolutionRatio;
            dispSize.y = resolution.y / resolutionRatio;
            return dispSize;
        }
        
        // 全ボタンのリセット.
        public void ResetAllButton()
        {
            // Titles are reset with ResetButton and items with ResetAllButton; null slots are
            // skipped.
            if (titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (titles_[i] != null)
                    {
                        titles_[i].ResetButton();
                    }
                }
            }
            
            if (items_ != null)
            {
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (items_[i] != null)
                    {
                        items_[i].ResetAllButton();
                    }
                }
            }
        }
        
        // 「決定」判定.
        public bool IsDecide()
        {
            // Stays true across frames until ResetDecide is called.
            return isDecide_;
        }
        
        // 決定リセット。
        public void ResetDecide()
        {
            isDecide_ = false;
        }

        // アイコンボタン押下判定(アイコンボタンがすべて表示されているカテゴリはDecideが呼ばれます).
        public bool IsIconButtonDecide()
        {
            return isIconButtonDecide_;
        }
        // アイコンボタンフラグのリセット.
        public void ResetIconButtonDecide()
        {
            isIconButtonDecide_ = false;
        }

        //結果番号取得.
        public int GetResultItemIndex()
        {
            return resultItemIndex_;
        }
        //結果ID取得.
        public string GetResultItemID()
        {
            // Returns null when the info list is gone after PreDestroy or when the stored index is
            // outside 0 to itemElemNum_ - 1, such as -1 from a press on an empty slot.
            if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
            {
                return itemInfoes_[resultItemIndex_].itemID;
            }
            return null;
        }

        // 初期化処理.
        private void Init(EnemyStockList shareList)
        {
            dispObj_ = new DispObject();
            Debug.Assert(dispObj_ != null);

            // SetupDisp moves this parent to pos_, and every pooled title and item receives it in
            // its constructor.
            GameObject goParent = new GameObject("EnemyStockList_"); // 親ゲームオブジェクト.
            Debug.Assert(goParent != null);
            dispObj_.SetGameObject(goParent);
            dispObj_.SetTransform(goParent.transform);

            // ２Ｄ表示.
            scrlBar_ = new ScrollBar(null); // ２Ｄスクロールバー.
            Debug.Assert(scrlBar_ != null);

            // タイトルの生成.
            titles_ = new ShopStockTitle[TITLE_NUM];
            Debug.Assert(titles_ != null);
            for (int i = 0; i < TITLE_NUM; ++i)
            {
                // Slot 0 is built with null, and every later slot gets slot 0 as its last
                // argument, so slot 0 has to exist before the rest are created.
                titles_[i] = new ShopStockTitle(i, goParent, (i == 0) ? null : titles_[0]);
                Debug.Assert(titles_[i] != null);
                titles_[i].SetMode(ShopStockTitle.Mode.Normal);
            }
            
            // アイテムの生成.
            items_ = new ShopStockItem[ITEM_NUM];
            Debug.Assert(items_ != null);
            for (int i = 0; i < ITEM_NUM; ++i)
            {
                // Same pattern as the titles; every item is put into Enemy_Encyclopedia mode.
                items_[i] = new ShopStockItem(i, goParent, (i == 0) ? null : items_[0]);
                Debug.Assert(items_[i] != null);
                items_[i].SetMode(ShopStockItem.Mode.Enemy_Encyclopedia);
            }
            
            // 情報格納用のインスタンス作成.
            titleInfoes_ = new List<TitleInfo>();
            itemInfoes_ = new List<ItemInfo>();

            // カテゴリ分けしたいデータリスト
            Dictionary<string, List<string>> categorizedData_Monster = new Dictionary<string, List<string>>(){
                { "Monster", DataLoader.GetIDList<MonsterData>() }
            };

            // 敵リストの取得.
            AddItemAndTitleInfo("Monster", categorizedData_Monster, true);

            // 要素数取得.
            titleElemNum_ = titleInfoes_.Count;
            // The counts are fixed here. With the single Monster category, titleElemNum_ is 1 and
            // itemElemNum_ equals the number of monster IDs.
            itemElemNum_ = itemInfoes_.Count;
            
            // その他の初期化.
            isDisp_ = true;
            pos_ = Vector3.zero;
            scrollPos_ = Vector2.zero;
            // Zero-size limits until the first SetupDispInfo computes real ones.
            scrollLimitRect_ = Rect.MinMaxRect(0, 0, 0, 0);
            titleDispSize_ = Vector2.zero;
            itemDispBasePos_ = Vector3.zero;
            itemDispSize_ = Vector2.zero;
            isDecide_ = false;
            isIconButtonDecide_ = false;
            // Starts at 0, so GetResultItemID returns the first sorted ID even before any press,
            // as long as the list is not empty.
            resultItemIndex_ = 0;
        }
        
        // 終端処理.
        private void Term()
        {
            // アイテム情報配列破棄.
            if (itemInfoes_!= null)
            {
                // The info lists are simply dropped. Items are freed before titles, then the
                // scroll bar, and the parent object is destroyed last.
                itemInfoes_ = null;
            }
            if (items_ != null)
            {
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (items_[i] != null)
                    {
                        // Each widget gets PreDestroy before its reference is cleared.
                        items_[i].PreDestroy();
                        items_[i] = null;
                    }
                }
                items_ = null;
            }
            
            // タイトル情報配列破棄.
            if (titleInfoes_ != null)
            {
                titleInfoes_ = null;
            }
            if (titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (titles_[i] != null)
                    {
                        titles_[i].PreDestroy();
                        titles_[i] = null;
                    }
                }
                titles_ = null;
            }

            if (scrlBar_ != null)
            {
                scrlBar_.PreDestroy();
                scrlBar_ = null;
            }
            
            // ゲームオブジェクトの破棄.
            if (dispObj_ != null)
            {
                GameObject goParent = dispObj_.GetGameObject();
                if (goParent != null)
                {
                    // In Unity, Object.Destroy takes effect at the end of the current frame rather
                    // than immediately.
                    UnityEngine.Object.Destroy(goParent);
                    dispObj_.SetGameObject(null);
                }
                dispObj_ = null;
            }
        }

        // タイトル情報とアイテム情報の追加.
        private void AddItemAndTitleInfo(string categoryName, Dictionary<string, List<string>> categorizedData, bool isSort = false)
        {
            // Each dictionary entry becomes one title followed by its items. The title text comes
            // from categoryName, not from the dictionary key, so every entry of one call gets the
            // same title text.
            foreach (var category in categorizedData)
            {
                // タイトル情報追加.
                TitleInfo t = new TitleInfo();
                // The text key is "MES_EnemyEncyc_Menu_" plus categoryName, for example
                // MES_EnemyEncyc_Menu_Monster; the first display text is used.
                t.itemName = TextMng.GetTextObj("MES_EnemyEncyc_Menu_" + categoryName).GetDispText(0);
                // Counted before sorting; sorting does not change the count.
                t.itemNum = category.Value.Count;
                titleInfoes_.Add(t);
                
                // アイテム情報追加.
                List<string> cData = category.Value;
                // 昇順ソート.
                if (isSort)
                {
                    // Sorts the category's list in place by ordinal, case-insensitive comparison,
                    // so characters compare by code: "A10" sorts before "a2".
                    cData.Sort((itemID1, itemID2) => string.Compare(itemID1, itemID2, StringComparison.OrdinalIgnoreCase));
                }

                foreach (var elem in cData)
                {
                    ItemInfo item = new ItemInfo();
                    item.itemID = elem;
                    // Index of the title just added, which links each item to the title it is
                    // listed under.
                    item.titleIndex = titleInfoes_.Count - 1;
                    itemInfoes_.Add(item);
                }
            }
        }

        // 表示情報のセットアップ.
        private void SetupDispInfo()
        {
            // ホームナビの表示サイズ取得.
            Vector2 naveDispSize = HomeNaviBar.GetSuitableDispSize();
            
            // タイトルの表示サイズ取得.
            titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
            
            // アイテムの表示サイズ取得.
            itemDispSize_ = ShopStockItem.GetSuitableDispSize();

            // アイテムの表示開始位置設定.
            itemDispBasePos_ = new Vector3(0.0f, 400.0f + -naveDispSize.y, -10.25f);

            // スクロールリミット矩形のセットアップ.
            Vector2 resolution = GameConst.GetResolution(); // 画面サイズ.
            float resolutionRatio = GameConst.GetResolutionRatio(); // 画面サイズ比.
            // Visible height below the nav bar: a 1280-high screen with a 100-high nav bar gives
            // 1180. The base position set above starts the list at y 400 minus the nav height, at
            // z -10.25.
            float excess = (resolution.y / resolutionRatio - naveDispSize.y);
            float totalDispHeight = 0.0f;
            if (titles_ != null && titleInfoes_ != null)
            {
                // Content height is one title row per title, plus one item row per item for
                // unfolded titles only.
                for (int i = 0; i < titleElemNum_; i++)
                {
                    totalDispHeight += titleDispSize_.y;
                    if (titles_[i] != null && !titles_[i].IsFold())
                    {
                        totalDispHeight += itemDispSize_.y * titleInfoes_[i].itemNum;
                    }
                }
            }
            // yMin is how far the content can scroll. With one 60-high title and 50 items of
            // height 100, it is 1180 - (60 + 5000) = -3880.
            scrollLimitRect_ = Rect.MinMaxRect(0, excess - totalDispHeight, 0, 0);
            
            // When the content is shorter than the view, yMin would be positive. Forcing it to 0
            // leaves a 0 to 0 range, so the list cannot scroll.
            if (scrollLimitRect_.yMin > 0)
            {
                scrollLimitRect_.yMin = 0;
            }
            
            // The x range is 0 to 0, so scrollPos_.x is always reset to 0.
            scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
            scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);
                
            // スクロール位置を加味する.
            itemDispBasePos_.x += -scrollPos_.x;
            // A negative scroll y raises the base: a scroll y of -1000 moves a base of 300 up to
            // 1300, bringing lower rows into view.
            itemDispBasePos_.y += -scrollPos_.y;
        }
        
        // 表示オブジェクトのセットアップ.
        private void SetupDisp()
        {
            if(dispObj_ == null)
            {
                return;
            }
            
            if(isDisp_)
            {
                // The parent is moved only while shown; when hidden, it keeps its last position.
                dispObj_.SetupTransformPos(pos_, false);
            }
        }

        // スクロールバーの表示設定.
        private void SetupScrollBarDisp()
        {
            if(scrlBar_ == null)
            {
                return;
            }

            // 表示・更新.
            scrlBar_.SetDisp(isDisp_);
            // The scroll bar follows the list's own display and operation flags every frame.
            scrlBar_.SetOperate(isOperate_);
            if (isDisp_)
            {
                Vector2 naveDispSize = HomeNaviBar.GetSuitableDispSize();
                Vector2 resolution = GameConst.GetResolution(); // 画面サイズ.
                float resolutionRatio = GameConst.GetResolutionRatio(); // 画面サイズ比.
                // Passes x 0, half the screen height below the centre, half the height minus the
                // nav bar above it, z -10.75, the clamped scroll y and yMin, all in
                // resolution-ratio units.
                scrlBar_.SetDispParam(0.0f, resolution.y * -0.5f / resolutionRatio, resolution.y * 0.5f / resolutionRatio - naveDispSize.y, -10.75f, scrollPos_.y, scrollLimitRect_.yMin);
            }
            // Updated every frame, even while hidden, after its flags have been set.
            scrlBar_.Update();
            
        }
        
        // タイトルの表示設定.
        private void SetupTitleDisp()
        {
            if(titles_ != null)
            {
                for (int index = 0; index < TITLE_NUM; ++index)
                {
                    if(titles_[index] != null)
                    {
                        // Titles are not recycled: the slot index equals the title index, so at
                        // most TITLE_NUM titles can appear, and slots beyond titleElemNum_ are
                        // blanked.
                        int dataIndex = index; // タイトル情報リストのインデックス.
                        bool isValid = (dataIndex >= 0 && dataIndex < titleElemNum_);

                        // 座標算出.
                        float titleElemPosY = -(titleDispSize_.y * 0.5f);
                        if (isValid)
                        {
                            // The centre y is relative to the base. It starts half a title below
                            // the base, then steps down past each earlier title and, if that title
                            // is unfolded, its items. With title height 60, item height 100 and
                            // title 0 open with 5 items, title 1 sits at -30 - 60 - 500 = -590.
                            for (int i = 0; i < dataIndex; ++i)
                            {
                                titleElemPosY += -(titleDispSize_.y);                                            // タイトル.
                                if (!titles_[i].IsFold())
                                {
                                    titleElemPosY += -(itemDispSize_.y * titleInfoes_[i].itemNum);               // アイテム.
                                }
                            }

                            float upperLine = itemDispBasePos_.y + titleElemPosY + titleDispSize_.y * 0.5f;
                            float lowerLine = itemDispBasePos_.y + titleElemPosY + titleDispSize_.y * -0.5f;
                            // Culled when the row lies wholly outside the y band -400 to 400 after
                            // the base offset; a row that overlaps the band stays shown.
                            if (upperLine < -400.0f || lowerLine > 400.0f)
                            {
                                isValid = false;
                            }
                        }

                        // 表示.
                        titles_[index].SetDisp(isDisp_ && isValid);
                        
                        // 表示情報のセットアップ. 
                        if (isValid)
                        {
                            titles_[index].SetItemName(titleInfoes_[dataIndex].itemName);
                            titles_[index].SetItemNum(titleInfoes_[dataIndex].itemNum);
                        }
                        else
                        {
                            // Invalid or culled slots are blanked, but they are still positioned
                            // and updated.
                            titles_[index].SetItemName(string.Empty);
                            titles_[index].SetItemNum(0);
                        }
                        
                        titles_[index].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, titleElemPosY, 0.0f));
                        titles_[index].SetDispSize(titleDispSize_);
                        titles_[index].SetDispRangeZ(-0.2f);
                        titles_[index].Update();

                        // 入力処理.
                        if (titles_[index].IsButtonDecide()) // ボタン決定.
                        {
                            // The press is consumed before toggling; titles that are not foldable
                            // ignore it.
                            titles_[index].ResetButton();
                            if (titles_[index].IsFoldable())
                            {
                                // The new fold state is read by this frame's SetupItemDisp, and by
                                // the next frame's scroll limits and title positions.
                                titles_[index].SetFold(!titles_[index].IsFold());
                                SoundManager.Play ("KET01", null);
                            }
                        }
                    }
                }
            }
        }
        
        // アイテムの表示設定.
        private void SetupItemDisp()
        {
            // Returns at once if the pool is gone. The search below reads itemInfoes_[0] first, so
            // it needs at least one item.
            if (items_ != null)
            {
                // 見切れたタイトルの高さを考慮して、直近で表示されているアイテム情報のインデックスを検索する.
                int itemInfoFirstIndex = 0;
                int preTitleIndex = -1;
                // buf starts as the distance scrolled. The loop subtracts a title height whenever
                // the walk enters a new title, and one item height per item passed, stopping at
                // the first item that is still partly visible. With scroll -250, title 60 and item
                // 100: 250 - 60 = 190, one item leaves 90, which is under 100, so the first index
                // is 1.
                float buf = -scrollPos_.y;
                while (true)
                {
                    if (itemInfoes_[itemInfoFirstIndex].titleIndex != preTitleIndex)
                    {
                        buf -= titleDispSize_.y;
                        preTitleIndex = itemInfoes_[itemInfoFirstIndex].titleIndex;
                    }
                    if (buf <= 0.0f)
                    {
                        break;
                    }
                    else if (buf >= itemDispSize_.y)
                    {
                        buf -= itemDispSize_.y;
                        ++itemInfoFirstIndex;
                    }
                    else
                    {
                        break;
                    }
                }

                // ループ状態はゲームオブジェクトの再利用で実装する(演出用).
                // 直近のループ回数.
                int recentLoopCount = 0;
                
                // ループの余剰分の数.
                int extraLoopNum = 0;
                
                // ループ実施判定.
                bool isLoop = false;
                
                // Slot recycling starts once the first visible index reaches TITLE_NUM; below
                // that, slot i simply shows row i.
                if (itemInfoFirstIndex >= TITLE_NUM)
                {
                    // Full pool cycles past that threshold: a first index of 30 gives (30 - 4) /
                    // 20 = 1.
                    recentLoopCount = (itemInfoFirstIndex - TITLE_NUM) / ITEM_NUM;
                    
                    // Remainder of that division: (30 - 4) - 20 = 6.
                    extraLoopNum = (itemInfoFirstIndex - TITLE_NUM) - (ITEM_NUM * recentLoopCount);
                    
                    isLoop = true;
                }
                
                for (int index = 0; index < ITEM_NUM; ++index)
                {
                    if(items_[index] != null)
                    {
                        int dataIndex = index; // アイテム情報リストのインデックス.
                        
                        // ループ座標の調整 
                        if (isLoop)
                        {
                            // Slots up to the remainder jump one cycle further ahead. With a cycle
                            // count of 1 and a remainder of 6, slots 0 to 6 show rows 40 to 46 and
                            // slots 7 to 19 show rows 27 to 39, so the pool covers rows 27 to 46.
                            dataIndex += (ITEM_NUM * (recentLoopCount + (index <= extraLoopNum ? 1 : 0)));
                            // Near the end of the list, a slot pushed past the last row falls back
                            // one cycle: row 45 in a 45-row list becomes 25.
                            if (dataIndex >= itemElemNum_)
                            {
                                dataIndex -= ITEM_NUM;
                            }
                            
                        }
                        
                        // 選択有効要素の判定.
                        int actualDataIndex = -1;
                        // dataIndex counts rows among unfolded items only. This scan maps it to
                        // the matching index in itemInfoes_, leaving -1 when there are fewer
                        // unfolded items.
                        if (dataIndex >= 0 && dataIndex < itemElemNum_)
                        {
                            int selectableCount = 0; // 選択可能回数.
                            for (int i = 0; i < itemElemNum_; ++i)
                            {
                                if (!titles_[itemInfoes_[i].titleIndex].IsFold())
                                {
                                    if (selectableCount == dataIndex)
                                    {
                                        actualDataIndex = i;
                                        break;
                                    }
                                    ++selectableCount;
                                }
                            }
                        }
                        bool isValid = (actualDataIndex >= 0 && actualDataIndex < itemElemNum_);
                        
                        // 折りたたみ判定.
                        bool isTitleFoldLocal = false;
                        if (isValid)
                        {
                            isTitleFoldLocal = titles_[itemInfoes_[actualDataIndex].titleIndex].IsFold();
                        }
                        
                        // ローカル座標算出.
                        float posYLocal = 0.0f;
                        if (isValid)
                        {
                            posYLocal = -(itemDispSize_.y * 0.5f);
                            // The centre y below the base is half an item, plus one title row per
                            // title up to and including this item's title, plus one item row per
                            // earlier row. With item 100, title 60, title index 0 and row 2: -50 -
                            // 60 - 200 = -310.
                            posYLocal += -(titleDispSize_.y * (1 + itemInfoes_[actualDataIndex].titleIndex) + itemDispSize_.y * dataIndex);
                            
                            float upperLine = itemDispBasePos_.y + posYLocal + itemDispSize_.y * 0.5f;
                            float lowerLine = itemDispBasePos_.y + posYLocal + itemDispSize_.y * -0.5f;
                            // Uses the same -400 to 400 culling band as the titles.
                            if (upperLine < -400.0f || lowerLine > 400.0f)
                            {
                                isValid = false;
                            }
                        }
                        
                        // 表示設定.
                        items_[index].SetDisp(isDisp_ && isValid && !isTitleFoldLocal);
                        
                        // 表示情報のセットアップ.
                        items_[index].SetItemID(isValid ? itemInfoes_[actualDataIndex].itemID : string.Empty);
                        // Slots without a valid entry get an empty ID. Position, size and depth
                        // are set even for hidden slots.
                        items_[index].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, posYLocal, 0.0f));
                        items_[index].SetDispSize(itemDispSize_);
                        items_[index].SetDispRangeZ(-0.2f);

                        items_[index].Update();

                        // 入力処理.
                        if (items_[index].IsButtonDecide()) // ボタン決定.
                        {
                            // The press is consumed here; only the latched flag and the index
                            // remain.
                            items_[index].ResetButton();
                            // If a later slot is pressed in the same frame, it overwrites
                            // resultItemIndex_.
                            isDecide_ = true;
                            resultItemIndex_ = actualDataIndex;
                        }
                        if (items_[index].IsIconButtonDecide())
                        {
                            // The icon press also writes resultItemIndex_, so the last press of
                            // either kind decides the result.
                            items_[index].ResetIconButton();
                            isIconButtonDecide_ = true;
                            resultItemIndex_ = actualDataIndex;
                        }
                    }
                }
            }
        }
    }
}
