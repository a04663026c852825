/*
 * Builds a vertically scrolling party list with two header rows, one over the party's players and
 * one over two consumable-item slots. It draws them with a fixed pool of four header widgets and
 * twenty row widgets, all parented to one GameObject. SetupList copies the current party and
 * selected consumables into titleInfoes_ and itemInfoes_. Each Update then recomputes sizes and
 * the scroll limit, clamps scrollPos_, and lays out the scroll bar, headers and rows in that
 * order, hiding any widget outside the ±400 band. Row button presses are latched in isDecide_ or
 * isIconButtonDecide_ with resultItemIndex_ until the caller reads and resets them.
 */
using UnityEngine;
using solritor;
using System.Collections.Generic;

namespace Pelrania
{
//-------------------------------------------------------------------------
public class TimelinePartyList : TimelinePartsBase
{
    // データ定義 -------------------------

    // 見出し最大数
    private const int TITLE_NUM = 4;
    // 要素最大数
    private const int ITEM_NUM = 20;
    // 描画せずに回して待機する要素数
    private const int ITEM_ROTATE_WITHHOLD_NUM = 4;

    // 所持品情報
    private struct ItemInfo {
        /// <summary>
        /// Player ID for party rows; for consumable rows, the selected item ID or string.Empty when
        /// the slot is empty.
        /// </summary>
        public string itemID;
        /// <summary>
        /// Header this row sits under: 0 for players, 1 for consumables; rows whose index is
        /// outside the header count are laid out and sized as if they had no header.
        /// </summary>
        public int titleIndex;
    };

    // 見出し情報
    private struct TitleInfo {
        public string itemName;
        /// <summary>
        /// Row count under this header, used for layout even when rows are empty slots.
        /// </summary>
        public int itemNum;
        /// <summary>
        /// Count shown on the header itself; for consumables only the slots holding a valid item
        /// ID.
        /// </summary>
        public int itemDispNum;
        public int itemMax;
    };

    // メンバ変数 -------------------------

    private solritor.DispObject dispObj_;
    /// <summary>
    /// Header widget pool; only the first titleElemNum_ slots are ever shown.
    /// </summary>
    private ShopStockTitle[] titles_;
    /// <summary>
    /// Row widget pool; SetupItemDisp maps each slot to a row index, cycling by ITEM_NUM once
    /// enough rows have scrolled past the top.
    /// </summary>
    private ShopStockItem[] items_;
    private List<TitleInfo> titleInfoes_;
    private List<ItemInfo> itemInfoes_;

    private Vector3 pos_;
    /// <summary>
    /// After each SetupDispInfo, x is 0 and y lies in [scrollLimitRect_.yMin, 0]; more negative y
    /// brings lower rows into view.
    /// </summary>
    private Vector2 scrollPos_;
    /// <summary>
    /// xMin, xMax and yMax are 0; yMin is the negative scroll range, or 0 when the content fits.
    /// </summary>
    private Rect scrollLimitRect_;

    private int titleElemNum_;
    private int itemElemNum_;
    private Vector2 titleDispSize_;
    /// <summary>
    /// Top of the list after scrolling, rebuilt every Update; headers and rows are placed by
    /// offsets from it.
    /// </summary>
    private Vector3 itemDispBasePos_;
    private Vector2 itemDispSize_;
    private string winModifiedName_;
    private ScrollBar scrlBar_;

    private bool isDecide_;
    private bool isIconButtonDecide_;
    /// <summary>
    /// Index into itemInfoes_ of the row last pressed, or -1 when the pressed slot had no row.
    /// </summary>
    private int resultItemIndex_;

    // 初期化する
    public TimelinePartyList(TimelinePartyList shareList)
    {
        Init(shareList);
    }

    // 消去前処理
    public void PreDestroy()
    {
        Term();
    }

    // 毎フレーム処理（描画前）
    public void Update()
    {
        // 表示情報セットアップ
        SetupDispInfo();

        // 見た目の反映
        SetupDisp();
        // These depend on SetupDispInfo having run first, since they read the clamped scroll
        // position, sizes and base position it writes.
        SetupScrollBarDisp();
        SetupTitleDisp();
        // Rows run after headers because their placement and visibility read each header's fold
        // state.
        SetupItemDisp();
    }

    // 操作を有効かどうか設定する
    public void SetUIEnable(bool isUIEnable)
    {
        if (scrlBar_ != null)
        {
            scrlBar_.SetUIEnable(isUIEnable);
        }
        if (titles_ != null)
        {
            for (int i = 0; i < TITLE_NUM; i++)
            {
                if (titles_[i] != null)
                {
                    titles_[i].SetUIEnable(isUIEnable);
                }
            }
        }
        if (items_ != null)
        {
            for (int i = 0; i < ITEM_NUM; i++)
            {
                if (items_[i] != null)
                {
                    items_[i].SetUIEnable(isUIEnable);
                }
            }
        }
    }

    // 表示するかどうか
    public override void SetDisp(bool isDisp)
    {
        SetDisp(isDisp, false);
    }

    // 表示するかどうか
    //     isImmediately: すぐに見た目を反映するかどうか
    public override void SetDisp(bool isDisp, bool isImmediately)
    {
        // Pushes the flag to every widget at once; the next Update then recomputes each header and
        // row from isDisp_ combined with its own range and culling checks.
        isDisp_ = isDisp;

        if (scrlBar_ != null) {
            scrlBar_.SetDisp(isDisp_, isImmediately);
        }
        if (titles_ != null)
        {
            for (int i = 0; i < TITLE_NUM; i++)
            {
                if (titles_[i] != null)
                {
                    titles_[i].SetDisp(isDisp_, isImmediately);
                }
            }
        }
        if (items_ != null)
        {
            for (int i = 0; i < ITEM_NUM; i++)
            {
                if (items_[i] != null)
                {
                    items_[i].SetDisp(isDisp_, isImmediately);
                }
            }
        }
    }

    // 表示するかどうか取得
    public bool IsDisp() {
        return isDisp_;
    }

    // 座標を設定する
    public void SetPos(Vector3 pos)
    {
        pos_ = pos;
    }

    // スクロール位置を設定する
    public void SetScrollPos(Vector2 scrollPos) {
        scrollPos_ = scrollPos;
    }

    // スクロール制限矩形を取得する
    public Rect GetScrollLimitRect() {
        return scrollLimitRect_;
    }

    // スクロールバー操作中かどうか
    public bool IsScrollBarOperating() {
        if (scrlBar_ != null) {
            // With no scroll bar, reports not operating.
            return scrlBar_.IsButtonOperating();
        } else {
            return false;
        }
    }

    // スクロールバードラッグ中かどうか
    public bool IsScrollBarDragging() {
        if (scrlBar_ != null) {
            return scrlBar_.IsButtonDragging();
        } else {
            return false;
        }
    }

    // スクロールバードラッグ中座標の画面表示サイズ割合を取得
    public Vector2 GetScrollBarDraggingPosRatio() {
        if (scrlBar_ != null) {
            return scrlBar_.GetButtonDraggingPosRatio();
        } else {
            return Vector2.zero;
        }
    }

    // 表示サイズを取得する
    //     戻り値: 測定サイズ
    public static Vector2 GetSuitableDispSize() {
        // Height is the screen height in layout units minus the nav bar and tab heights, the same
        // value SetupDispInfo uses; e.g. height 1920 at ratio 1.5 gives 1280, minus 100 and 80
        // leaves 1100.
        Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
        Vector2 tabSize = HomeTab.GetSuitableDispSize();

        Vector2 dispSize;
        Vector2 resolution = GameConst.GetResolution();
        float resolutionRatio = GameConst.GetResolutionRatio();
        dispSize.x = resolution.x / resolutionRatio;
        dispSize.y = (resolution.y / resolutionRatio) - (naviSize.y + tabSize.y);
        return dispSize;
    }

    // ボタンの押下状態をリセットする
    public void ResetAllButton() {
        if (titles_ != null) {
            for (int i = 0; i < TITLE_NUM; i++) {
                if (titles_[i] != null) {
                    titles_[i].ResetButton();
                }
            }
        }
        if (items_ != null) {
            for (int i = 0; i < ITEM_NUM; i++) {
                if (items_[i] != null) {
                    items_[i].ResetAllButton();
                }
            }
        }
    }

    // 決定したかどうか
    public bool IsDecide() {
        return isDecide_;
    }

    // 決定したかどうかリセット
    public void ResetDecide() {
        isDecide_ = false;
    }

    // アイコンボタンを押したかどうか
    public bool IsIconButtonDecide() {
        return isIconButtonDecide_;
    }

    // アイコンボタンを押したかどうかをリセット
    public void ResetIconButtonDecide()
    {
        isIconButtonDecide_ = false;
    }

    // どの要素を選択したかを取得
    public int GetResultItemIndex() {
        return resultItemIndex_;
    }

    // どの要素を選択したかを取得
    public string GetResultItemID()
    {
        // Returns null before any list is set up or when the index is negative or beyond the
        // current rows.
        if (itemInfoes_ != null)
        {
            if (resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
            {
                return itemInfoes_[resultItemIndex_].itemID;
            }
        }
        return null;
    }

    // リストのセットアップ
    public void SetupList() {
        // 項目情報セットアップ
        SetupItemInfo();

        // Clears only the decide latch; isIconButtonDecide_ keeps its value.
        isDecide_ = false;
        resultItemIndex_ = 0;
    }

    // 初期化
    private void Init(TimelinePartyList shareList)
    {
        dispObj_ = new DispObject();
        solritor.Debug.Assert(dispObj_ != null);

        GameObject dispGameObj = new GameObject("TimelinePartyList_");
        solritor.Debug.Assert(dispGameObj != null);

        dispObj_.SetGameObject(dispGameObj);
        dispObj_.SetTransform(dispGameObj.transform);

        // The scroll bar is built without a parent object, so it is not under dispGameObj.
        scrlBar_ = new ScrollBar(null);
        solritor.Debug.Assert(scrlBar_ != null);

        titles_ = new ShopStockTitle[TITLE_NUM];
        solritor.Debug.Assert(titles_ != null);
        for (int i = 0; i < TITLE_NUM; i++) {
            // Slot 0 gets no share source and every later slot receives slot 0, so slot 0 must
            // exist before the rest.
            titles_[i] = new ShopStockTitle(
                i,
                dispGameObj,
                i == 0 ? null : titles_[0]
            );
            solritor.Debug.Assert(titles_[i] != null);

            titles_[i].SetMode(ShopStockTitle.Mode.Limited);
            // With folding off, pressing a header never collapses its rows.
            titles_[i].SetFoldable(false);
        }

        items_ = new ShopStockItem[ITEM_NUM];
        solritor.Debug.Assert(items_ != null);
        for (int i = 0; i < ITEM_NUM; i++)
        {
            items_[i] = new ShopStockItem(
                i,
                dispGameObj,
                i == 0 ? null : items_[0]
            );
            solritor.Debug.Assert(items_[i] != null);

            // Initial mode only; SetupItemDisp sets each visible row to Party_Player or
            // Party_Consumable.
            items_[i].SetMode(ShopStockItem.Mode.Party_Player);
        }

        // リストのセットアップ
        SetupList();

        // 表示設定
        isDisp_ = true;

        pos_ = Vector3.zero;
        scrollPos_ = Vector2.zero;
        // Zero range until the first Update computes the real limit.
        scrollLimitRect_ = Rect.MinMaxRect(0f, 0f, 0f, 0f);

        titleDispSize_ = Vector2.zero;
        itemDispBasePos_ = Vector3.zero;
        itemDispSize_ = Vector2.zero;

        isDecide_ = false;
        isIconButtonDecide_ = false;
        resultItemIndex_ = 0;
    }

    // 終了
    private void Term()
    {
        // Drops the list data, then widgets, then the GameObject they were parented to, nulling
        // each reference so the null checks elsewhere skip work afterwards.
        ReleaseItemInfo();

        if (items_ != null)
        {
            for (int i = 0; i < ITEM_NUM; i++)
            {
                if (items_[i] != null)
                {
                    items_[i].PreDestroy();
                    items_[i] = null;
                }
            }
            items_ = null;
        }
        if (titles_ != null)
        {
            for (int i = 0; i < TITLE_NUM; i++)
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
        if (dispObj_ != null)
        {
            GameObject dispGameObj = dispObj_.GetGameObject();
            if (dispGameObj != null)
            {
                Object.Destroy(dispGameObj);
                dispObj_.SetGameObject(null);
            }
            dispObj_ = null;
        }
    }

    // ディスプレイオブジェクト取得
    public GameObject GetGameObject()
    {
        if (dispObj_ != null)
        {
            return dispObj_.GetGameObject();
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the row and header data from the current party and the selected consumables,
    /// replacing any previous lists.
    /// </summary>
    private void SetupItemInfo() {
        ReleaseItemInfo();

        // パーティキャラ情報セットアップ
        int partyPlayerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();

        // 消費アイテム情報セットアップ
        int partyConsumableItemNum = 2;

        titleElemNum_ = 2;
        // E.g. three players give five rows: indices 0–2 are players and 3–4 are the two
        // consumable slots.
        itemElemNum_ = partyPlayerNum + partyConsumableItemNum;
        titleInfoes_ = new List<TitleInfo>(titleElemNum_);
        itemInfoes_ = new List<ItemInfo>(itemElemNum_);

        for (int i = 0; i < partyPlayerNum; i++) {
            string playerID = PlayerMng.GetInstance().PartyPlayers.GetPlayerIDByIndex(i);

            ItemInfo itemInfo;
            itemInfo = new ItemInfo();
            itemInfo.itemID = playerID;
            itemInfo.titleIndex = 0;
            itemInfoes_.Add(itemInfo);
        }

        // スロットから読み込み
        List<string> consumableItemIDList = InventoryData.Inventory.SelectedConsumableItemList;
        int consumableItemIDNum = 0;

        for (int i = 0; i < partyConsumableItemNum; i++)
        {
            ItemInfo itemInfo;
            itemInfo = new ItemInfo();
            // Slots past the end of the selection get string.Empty, so both consumable rows always
            // exist.
            itemInfo.itemID = i < consumableItemIDList.Count ? consumableItemIDList[i] : string.Empty;
            itemInfo.titleIndex = 1;
            itemInfoes_.Add(itemInfo);

            // Only valid IDs count toward the consumable header's displayed number.
            if (ConsumableItemData.IsValidID(itemInfo.itemID)) {
                ++consumableItemIDNum;
            }
        }

        for (int i = 0; i < titleElemNum_; i++)
        {
            TitleInfo titleInfo;
            titleInfo = new TitleInfo();
            if (i == 0)
            {
                titleInfo.itemName = TextMng.GetTextObj("MES_Prop_PartyPlayerNum").GetDispText(0);
                titleInfo.itemNum = partyPlayerNum;
                titleInfo.itemDispNum = partyPlayerNum;
                // The player header always shows a maximum of 4.
                titleInfo.itemMax = 4;
            }
            else
            {
                titleInfo.itemName = TextMng.GetTextObj("MES_ItemCategory_Consumable").GetDispText(0);
                titleInfo.itemNum = partyConsumableItemNum;
                titleInfo.itemDispNum = consumableItemIDNum;
                titleInfo.itemMax = partyConsumableItemNum;
            }
            titleInfoes_.Add(titleInfo);
        }
    }

    // 内部管理項目情報を開放
    private void ReleaseItemInfo()
    {
        // Zeroing the counts keeps every loop over titleElemNum_ or itemElemNum_ from touching the
        // null lists.
        titleInfoes_ = null;
        titleElemNum_ = 0;
        itemInfoes_ = null;
        itemElemNum_ = 0;
    }

    // 表示情報セットアップ
    private void SetupDispInfo() {
        // ナビバーのぶんを引く
        Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
        Vector2 tabSize = HomeTab.GetSuitableDispSize();

        titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
        itemDispSize_ = ShopStockItem.GetSuitableDispSize();
        // y starts at 400 less the nav bar height, the top of the visible band; scrolling is added
        // below.
        itemDispBasePos_ = new Vector3(0f,
            400f + -naviSize.y,
            -17f);

        // スクロール制限矩形セットアップ
        Vector2 resolution = GameConst.GetResolution();
        float resolutionRatio = GameConst.GetResolutionRatio();
        // Visible list height, matching GetSuitableDispSize.
        float dispSizeY = (resolution.y / resolutionRatio) - (naviSize.y + tabSize.y);
        float containerSizeY = 0f;
        // Content height is every header plus every row whose header is not folded.
        for (int i = 0; i < titleElemNum_; i++) {
            containerSizeY += titleDispSize_.y;
        }
        if (itemInfoes_ != null)
        {
            for (int i = 0; i < itemElemNum_; i++)
            {
                int titleIndex = itemInfoes_[i].titleIndex;
                if (titleIndex >= 0 && titleIndex < titleElemNum_)
                {
                    if (titles_ != null && titles_[titleIndex] != null)
                    {
                        if (!titles_[titleIndex].IsFold())
                        {
                            containerSizeY += itemDispSize_.y;
                        }
                    }
                }
                else
                {
                    // Rows with no valid header always count.
                    containerSizeY += itemDispSize_.y;
                }
            }
        }
        // E.g. visible 1100 and content 1500 give yMin -400, so y may scroll 400 units; content of
        // 900 gives +200, which is clamped to 0 below.
        scrollLimitRect_ = Rect.MinMaxRect(
            0f,
            dispSizeY - containerSizeY,
            0f,
            0f);
        // Content shorter than the view cannot scroll.
        if (scrollLimitRect_.yMin > 0f)
        {
            scrollLimitRect_.yMin = 0f;
        }

        // スクロール位置をリミット範囲内に補正
        scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
        scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);

        // Negative scrollPos_.y raises the base, moving content up.
        itemDispBasePos_.x += -scrollPos_.x;
        itemDispBasePos_.y += -scrollPos_.y;
    }

    // 表示のセットアップ
    private void SetupDisp() {
        if (this.dispObj_ == null) {
            return;
        }

        if (isDisp_) {
            // Position is applied only while shown.
            dispObj_.SetupTransformPos(pos_, false);
        }
    }

    // スクロールバー表示のセットアップ
    private void SetupScrollBarDisp() {
        if (this.scrlBar_ == null) {
            return;
        }
        scrlBar_.SetDisp(isDisp_);
        scrlBar_.SetOperate(isOperate_);
        if (isDisp_) {
            // ナビバーのぶんを引く
            Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 tabSize = HomeTab.GetSuitableDispSize();

            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            // The visible band spans from the screen's bottom edge to its top edge less the nav
            // bar; the track's lower end is raised by the tab height.
            float viewRectMinY = -(resolution.y * 0.5f / resolutionRatio);
            float viewRectMaxY = (resolution.y * 0.5f / resolutionRatio) - naviSize.y;
            // The bar gets the current y and the most negative y to size and place its handle.
            scrlBar_.SetDispParam(
                0f,
                viewRectMinY + tabSize.y,
                viewRectMaxY,
                -17.225f,
                scrollPos_.y,
                scrollLimitRect_.yMin);
        }
        scrlBar_.Update();
    }

    // 見出し表示のセットアップ
    private void SetupTitleDisp()
    {
        if (titles_ != null)
        {
            for (int i = 0; i < TITLE_NUM; i++)
            {
                if (titles_[i] != null)
                {
                    int titleIndex = i;
                    // Only slots below titleElemNum_ (2) are shown; slots 2 and 3 stay hidden and
                    // blank.
                    bool isTitleDisp = (titleIndex >= 0 && titleIndex < titleElemNum_);

                    float titlePosDiffY = 0f;
                    if (isTitleDisp)
                    {
                        // Centre offset: half a header, then for each earlier header its height
                        // plus its rows if unfolded; e.g. header 50 and row 100 with three players
                        // put header 1 at -25-50-300 = -375.
                        titlePosDiffY = -(titleDispSize_.y * 0.5f);
                        for (int j = 0; j < titleIndex && j < titleElemNum_; j++)
                        {
                            titlePosDiffY += -titleDispSize_.y;
                            if (!titles_[j].IsFold())
                            {
                                titlePosDiffY += -(itemDispSize_.y * titleInfoes_[j].itemNum);
                            }
                        }

                        // 画面範囲外なら非表示にする
                        if ((itemDispBasePos_.y + titlePosDiffY + titleDispSize_.y * 0.5f < -400f) ||
                        (itemDispBasePos_.y + titlePosDiffY + titleDispSize_.y * -0.5f > 400f))
                        {
                            // Hidden when the header lies wholly below -400 or above 400 relative
                            // to the band.
                            isTitleDisp = false;
                        }
                    }

                    titles_[i].SetDisp(isDisp_ && isTitleDisp);
                    titles_[i].SetOperate(isOperate_ && isTitleDisp);

                    if (isTitleDisp)
                    {
                        titles_[i].SetItemName(titleInfoes_[titleIndex].itemName);
                        // Shows the filled count, not the slot count.
                        titles_[i].SetItemNum(titleInfoes_[titleIndex].itemDispNum);
                        titles_[i].SetItemMax(titleInfoes_[titleIndex].itemMax);
                    }
                    else
                    {
                        titles_[i].SetItemName(string.Empty);
                        titles_[i].SetItemNum(0);
                        titles_[i].SetItemMax(0);
                    }

                    titles_[i].SetDispPos(itemDispBasePos_ + new Vector3(
                        0f,
                        titlePosDiffY,
                        0f));
                    titles_[i].SetDispSize(titleDispSize_);
                    titles_[i].SetDispRangeZ(-0.2f);
                    titles_[i].Update();

                    // Press is consumed every frame, but folding toggles only for foldable
                    // headers.
                    if (titles_[i].IsButtonDecide())
                    {
                        titles_[i].ResetButton();
                        if (titles_[i].IsFoldable())
                        {
                            titles_[i].SetFold(!titles_[i].IsFold());
                            SoundManager.Play("KET01", null, 0f);
                        }
                    }
                }
            }
        }
    }

    // 要素表示のセットアップ
    private void SetupItemDisp()
    {
        if (items_ != null)
        {
            // Counts how many rows have scrolled entirely past the top, subtracting each header's
            // height when the header changes.
            int offsetItemIndex = 0;
            int titleIndex = -1;
            // Distance scrolled, positive as content moves up.
            float normalPosY = -scrollPos_.y;
            for (int i=0; i<itemElemNum_; i++) {
                if (itemInfoes_[i].titleIndex != titleIndex) {
                    normalPosY -= titleDispSize_.y;
                    titleIndex = itemInfoes_[i].titleIndex;
                }

                // Stops once the scrolled distance is used up inside a header.
                if (normalPosY <= 0f) {
                    break;
                }

                // A row counts as passed only when the whole row is above the top.
                if (normalPosY >= itemDispSize_.y) {
                    normalPosY -= itemDispSize_.y;
                    ++offsetItemIndex;
                } else {
                    break;
                }
            }

            int itemRotateNum = 0;
            int itemRotateOffsetIndex = 0;
            bool itemRotated = false;
            // Once more than four rows have passed, pool slots are reassigned so slots scrolled
            // off the top show rows further down.
            if (offsetItemIndex >= TITLE_NUM) {
                itemRotateNum = (offsetItemIndex - TITLE_NUM) / ITEM_NUM;
                itemRotateOffsetIndex = offsetItemIndex - TITLE_NUM - ITEM_NUM * itemRotateNum;
                itemRotated = true;
            }

            for (int i = 0; i < ITEM_NUM; ++i)
            {
                if (items_[i] != null)
                {
                    int itemIndex = i;
                    if (itemRotated) {
                        // E.g. 6 rows passed: rotate count 0 and offset index 2, so slots 0–2 map
                        // to rows 20–22 and slots 3–19 keep 3–19; any result past the row count
                        // falls back by ITEM_NUM.
                        itemIndex += ITEM_NUM * (itemRotateNum + (i <= itemRotateOffsetIndex ? 1 : 0));
                        if (itemIndex >= itemElemNum_) {
                            itemIndex -= ITEM_NUM;
                        }
                    }

                    // itemIndex counts only rows under unfolded headers; this walk finds the
                    // matching itemInfoes_ entry, or leaves -1.
                    int itemInfoIndex = -1;
                    if (itemIndex >= 0 && itemIndex < itemElemNum_) {
                        int itemDispIndex = 0;
                        for (int j=0; j<itemElemNum_; j++)
                        {
                            int titleIndex2 = itemInfoes_[j].titleIndex;
                            if (titleIndex2 >= 0 && titleIndex2 < titleElemNum_)
                            {
                                if (!titles_[titleIndex2].IsFold())
                                {
                                    if (itemDispIndex == itemIndex)
                                    {
                                        itemInfoIndex = j;
                                        break;
                                    }
                                    itemDispIndex++;
                                }
                            }
                            else
                            {
                                if (itemDispIndex == itemIndex)
                                {
                                    itemInfoIndex = j;
                                    break;
                                }
                                itemDispIndex++;
                            }
                        }
                    }

                    bool isItemDisp = (itemInfoIndex >= 0 && itemInfoIndex < itemElemNum_);

                    bool isItemFold=false;
                    float itemPosDiffY = 0f;
                    if (isItemDisp)
                    {
                        int itemTitleIndex = itemInfoes_[itemInfoIndex].titleIndex;
                        // Centre offset: half a row plus itemIndex rows, then one header height
                        // per header up to its own; e.g. row 100, header 50, row 4 under header 1
                        // gives -(50+400)-100 = -550.
                        itemPosDiffY = -(itemDispSize_.y * 0.5f + itemDispSize_.y * itemIndex);
                        if (itemTitleIndex >= 0 && itemTitleIndex < titleElemNum_)
                        {
                            isItemFold = titles_[itemTitleIndex].IsFold();
                            itemPosDiffY += -(titleDispSize_.y * (1 + itemInfoes_[itemInfoIndex].titleIndex));
                        }

                        // 画面範囲外なら非表示にする
                        if ((itemDispBasePos_.y + itemPosDiffY + itemDispSize_.y * 0.5f < -400f) ||
                        (itemDispBasePos_.y + itemPosDiffY + itemDispSize_.y * -0.5f > 400f))
                        {
                            // Hidden when the row lies wholly outside the ±400 band.
                            isItemDisp = false;
                        }
                    }

                    // Rows under a folded header are neither shown nor operable.
                    bool isItemDisp2 = isDisp_ && isItemDisp && !isItemFold;
                    bool isItemOperate = isOperate_ && isItemDisp && !isItemFold;

                    items_[i].SetDisp(isItemDisp2);
                    items_[i].SetOperate(isItemOperate);

                    if (isItemDisp2)
                    {
                        if (isItemDisp)
                        {
                            // Rows before the player count are players, because SetupItemInfo adds
                            // players first.
                            if (itemInfoIndex < PlayerMng.GetInstance().PartyPlayers.GetPlayerNum())
                            {
                                items_[i].SetMode(ShopStockItem.Mode.Party_Player);
                                items_[i].SetPlayerData(PlayerMng.GetInstance().PartyPlayers.SearchPlayerByPlayerID(
                                    itemInfoes_[itemInfoIndex].itemID));
                                items_[i].SetItemID(string.Empty);
                            }
                            else
                            {
                                items_[i].SetMode(ShopStockItem.Mode.Party_Consumable);
                                items_[i].SetPlayerData(null);
                                items_[i].SetItemID(itemInfoes_[itemInfoIndex].itemID);
                            }
                        }
                        else
                        {
                            items_[i].SetPlayerData(null);
                            items_[i].SetItemID(string.Empty);
                        }

                        items_[i].SetDispPos(itemDispBasePos_ + new Vector3(
                            0f,
                            itemPosDiffY,
                            0f));
                        items_[i].SetDispSize(itemDispSize_);
                        items_[i].SetDispRangeZ(-0.2f);
                    }
                    items_[i].Update();

                    // Press is consumed and latched; the latch holds until ResetDecide even if
                    // later frames have no press.
                    if (items_[i].IsButtonDecide())
                    {
                        items_[i].ResetButton();
                        isDecide_ = true;
                        resultItemIndex_ = itemInfoIndex;
                    }

                    if (items_[i].IsIconButtonDecide()) {
                        items_[i].ResetIconButton();
                        isIconButtonDecide_ = true;
                        resultItemIndex_ = itemInfoIndex;
                    }
                }
            }
        }
    }
}
//-------------------------------------------------------------------------
} // namespace Pelrania
