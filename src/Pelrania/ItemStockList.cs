/*
 * Shows the player's item stock as one vertically scrolling list grouped under sub-category
 * headings. It uses a fixed pool of 9 heading rows and 20 item rows, and the item rows are reused
 * as the list scrolls. Construction flattens every category's data into a heading list and an item
 * list, and each item entry points back at its heading. Each Update recomputes sizes and the
 * scroll range, clamps the scroll position set by the owner, then lays out the scroll bar,
 * headings and item rows in that order, because the later steps read the values the first step
 * stores. Taps are latched in flags and a result index, which the owner reads and then resets.
 */
using UnityEngine;
using System.Collections.Generic;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania {
public class ItemStockList : CommonPartsBase
{
    //--------------------------------------------------
    // 定数宣言

    private const int TITLE_NUM = 9;
    /// <summary>
    /// Number of reused item rows; each row only ever shows items whose visible index leaves the
    /// same remainder when divided by this.
    /// </summary>
    private const int ITEM_NUM = 20;
    /// <summary>
    /// Items above the first visible one that keep their rows once reuse starts; with 6, the row
    /// window begins five items above the first visible item.
    /// </summary>
    private const int ITEM_ROTATE_WITHHOLD_NUM = 6;

    //--------------------------------------------------
    // コンストラクタ

    public ItemStockList(ItemStockList shareList)
    {
        Init(shareList);
    }

    public void PreDestroy()
    {
        Term();
    }

    public void Update()
    {
        // Must run first: it clamps scrollPos_ and sets the sizes, scroll limit and base position
        // that every later step reads.
        SetupDispInfo();
        SetupDisp();

        SetupScrollBarDisp();
        SetupTitleDisp();
        SetupItemDisp();
    }

    public override void SetDisp(bool isDisp)
    {
        // Plain visibility changes are passed on as not immediate.
        SetDisp(isDisp, false);
    }

    public override void SetDisp(bool isDisp, bool isImmediately)
    {
        isDisp_ = isDisp;

        if (scrlBar_ != null) {
            scrlBar_.SetDisp(isDisp_, isImmediately);
        }
        if (titles_ != null) {
            for (int i = 0; i < TITLE_NUM; ++i) {
                if (titles_[i] != null) {
                    titles_[i].SetDisp(isDisp_, isImmediately);
                }
            }
        }
        if (items_ != null) {
            for (int i = 0; i < ITEM_NUM; ++i) {
                if (items_[i] != null) {
                    items_[i].SetDisp(isDisp_, isImmediately);
                }
            }
        }
    }

    public void SetPos(Vector3 pos)
    {
        pos_ = pos;
    }

    /// <summary>
    /// The value is clamped to the scroll limit only at the next Update, so any position may be
    /// passed here.
    /// </summary>
    public void SetScrollPos(Vector2 scrollPos)
    {
        scrollPos_ = scrollPos;
    }

    /// <summary>
    /// Range computed in the last Update: yMax is 0, and yMin is 0 or negative, the farthest the
    /// list can scroll down.
    /// </summary>
    public Rect GetScrollLimitRect()
    {
        return scrollLimitRect_;
    }

    public bool IsScrollBarOperating()
    {
        if (scrlBar_ != null) {
            return scrlBar_.IsButtonOperating();
        }

        return false;
    }

    public bool IsScrollBarDragging()
    {
        if (scrlBar_ != null) {
            return scrlBar_.IsButtonDragging();
        }

        return false;
    }

    public Vector2 GetScrollBarDraggingPosRatio()
    {
        if (scrlBar_ != null) {
            return scrlBar_.GetButtonDraggingPosRatio();
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Converts the screen resolution into display units by dividing by the resolution ratio; for
    /// example 1080x1920 with ratio 1.5 gives 720x1280.
    /// </summary>
    static public Vector2 GetSuitableDispSize()
    {
        Vector2 dispSize;

        Vector2 resolution = GameConst.GetResolution();
        float resoRatio = GameConst.GetResolutionRatio();
        dispSize.x = resolution.x / resoRatio;
        dispSize.y = resolution.y / resoRatio;

        return dispSize;
    }

    /// <summary>
    /// Clears the pressed state of every heading and item row; the item view scene calls this while
    /// the list is being scrolled.
    /// </summary>
    public void ResetAllButton()
    {
        if (titles_ != null) {
            for (int i = 0; i < TITLE_NUM; ++i) {
                if (titles_[i] != null) {
                    titles_[i].ResetButton();
                }
            }
        }
        if (items_ != null) {
            for (int i = 0; i < ITEM_NUM; ++i) {
                if (items_[i] != null) {
                    items_[i].ResetAllButton();
                }
            }
        }
    }

    public bool IsDecide()
    {
        return isDecide_;
    }

    public void ResetDecide()
    {
        isDecide_ = false;
    }

    public bool IsIconButtonDecide()
    {
        return isIconButtonDecide_;
    }

    public void ResetIconButtonDecide()
{
    isIconButtonDecide_ = false;
}

    /// <summary>
    /// Index into the flattened item list of the last tapped row; it starts at 0 and is -1 when the
    /// tapped row held no item.
    /// </summary>
    public int GetResultItemIndex()
{
    return resultItemIndex_;
}

    public string GetResultItemID()
{
    // Returns null before any data is built, or when the stored index is outside the item list,
    // such as -1.
    if (itemInfoes_ != null) {
        if (resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
            return itemInfoes_[resultItemIndex_].itemID;
        }
    }

    return null;
}

    /// <summary>
    /// Also null for items whose ID is not a valid equipment ID, since those entries store no
    /// equipment data.
    /// </summary>
    public EquipmentData GetResultItemEquipmentData()
{
    if (itemInfoes_ != null) {
        if (resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
            return itemInfoes_[resultItemIndex_].equip;
        }
    }

    return null;
}

    private void Init(ItemStockList shareList)
{
    // 自身を管理するオブジェクトを作成する
    dispObj_ = new DispObject();
    Debug.Assert(dispObj_!=null);
    GameObject obj = new GameObject("ItemStockList_");
    Debug.Assert(obj != null);
    dispObj_.SetGameObject(obj);
    dispObj_.SetTransform(obj.transform);

    // スクロールバーの初期化
    scrlBar_ = new ScrollBar();
    Debug.Assert(scrlBar_!=null);

    // タイトルの確保
    titles_ = new ShopStockTitle[TITLE_NUM];
    Debug.Assert(titles_!=null);
    for (int i = 0; i < TITLE_NUM; ++i) {
        // Every row after the first is given row 0 as its shared source, so row 0 is created first
        // and exists when it is passed.
        titles_[i] = new ShopStockTitle(i, obj, (i == 0) ? null : titles_[0]);
        Debug.Assert(titles_[i] != null);
        titles_[i].SetMode(ShopStockTitle.Mode.Item);
    }
    items_ = new ShopStockItem[ITEM_NUM];
    Debug.Assert(items_ != null);
    for (int i = 0; i < ITEM_NUM; ++i) {
        items_[i] = new ShopStockItem(i, obj, (i == 0) ? null : items_[0]);
        Debug.Assert(items_[i] != null);
        items_[i].SetMode(ShopStockItem.Mode.Normal);
    }

    // [エラー] 引数
    titleInfoes_ = new List<TitleInfo>();
    itemInfoes_ = new List<ItemInfo>(itemElemNum_);

    // Categories are appended in this order, which fixes the heading order: equipment, fused
    // equipment, consumables, ingredients, accessories. Only the fused set is left unsorted and is
    // marked virtual.
    AddItemAndTitleInfo(EquipmentItemData.GetCategoryName(),
                        EquipmentItemData.GetCategorizedData(),
                        isSort:true);
    AddItemAndTitleInfo(EquipmentItemData.GetCategoryName(),
                        EquipmentPreviewData.GetFusedEquipmentCategorizedData(),
                        isVirtual:true);
    AddItemAndTitleInfo(ConsumableItemData.GetCategoryName(),
                        ConsumableItemData.GetCategorizedData(),
                        isSort:true);
    AddItemAndTitleInfo(IngredientItemData.GetCategoryName(),
                        IngredientItemData.GetCategorizedData(),
                        isSort:true);
    AddItemAndTitleInfo(AccessoryItemData.GetCategoryName(),
                        AccessoryItemData.GetCategorizedData(),
                        isSort:true);

    // Counts are taken only after all data is added; the layout and result code use them as
    // bounds.
    titleElemNum_ = (int)titleInfoes_.Count;
    itemElemNum_ = (int)itemInfoes_.Count;

    isDisp_ = true;
    pos_ = Vector3.zero;
    scrollPos_ = Vector2.zero;
    scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
    titleDispSize_ = Vector2.zero;
    itemDispBasePos_ = Vector3.zero;
    itemDispSize_ = Vector2.zero;

    isDecide_ = false;
    isIconButtonDecide_ = false;
    resultItemIndex_ = 0;
}

    private void Term()
{
    itemInfoes_ = null;

    if (items_ != null) {
        for (int i = 0; i < ITEM_NUM; ++i) {
            if (items_[i] != null) {
                items_[i].PreDestroy();
                items_[i] = null;
            }
        }
        items_ = null;
    }

    titleInfoes_ = null;

    if (titles_ != null) {
        for (int i = 0; i < TITLE_NUM; ++i) {
            if (titles_[i] != null) {
                titles_[i].PreDestroy();
                titles_[i] = null;
            }
        }
        titles_ = null;
    }

    if (scrlBar_ != null) {
        scrlBar_.PreDestroy();
        scrlBar_ = null;
    }

    // The root object is destroyed last, after the rows and the scroll bar have run their own
    // PreDestroy.
    if (dispObj_ != null) {
        GameObject obj = dispObj_.GetGameObject();
        if (obj != null) {
            Object.Destroy(obj);
            dispObj_.SetGameObject(null);
        }
        dispObj_ = null;
    }
}

    private void AddItemAndTitleInfo(string categoryName,
                                     Dictionary<string, List<string>> categorizedData,
                                     bool isVirtual = false, bool isSort = false)
{
    foreach (KeyValuePair<string, List<string>> pair in categorizedData) {
        // Each dictionary entry becomes one heading whose item count is the length of that entry's
        // list.
        TitleInfo tinfo = new TitleInfo();
        tinfo.itemCateg = categoryName;
        tinfo.itemSubCateg = pair.Key;
        tinfo.itemNum = pair.Value.Count;
        titleInfoes_.Add(tinfo);

        List<string> ids = pair.Value;
        if (isSort) {
            // Sorts the passed list in place by ordinal comparison ignoring case, so the caller's
            // list is reordered as well.
            ids.Sort(delegate(string itemID1, string itemID2) {
                return string.Compare(itemID1, itemID2, System.StringComparison.OrdinalIgnoreCase);
            });
        }

        foreach (string id in ids) {
            ItemInfo iinfo = new ItemInfo();
            iinfo.itemID = id;
            // Only valid equipment IDs get equipment data; every other item keeps null here.
            if (EquipmentData.IsValidID(id)) {
                iinfo.equip = new EquipmentData(id);
                // Fused entries take essence, rarity and type from the fused ID, and
                // two-handedness from the type, instead of loading item data.
                if (isVirtual) {
                    Essence essence;
                    int rarity;
                    EquipmentItemType type;
                    EquipmentPreviewData.GetPropertyByFusedEquipmentID(id, out essence, out rarity, out type);
                    iinfo.equip.Essence = essence;
                    iinfo.equip.Rarity = rarity;
                    iinfo.equip.Type = type;
                    iinfo.equip.TwoHanded = EquipmentItemTypeExtensions.IsTwoHanded(type);
                }
                else {
                    iinfo.equip.EquipmentItemData = DataLoader.GetData<EquipmentItemData>(id);
                }
            }
            else {
                iinfo.equip = null;
            }
            // Points at the heading just added for this entry, so items stay grouped in heading
            // order.
            iinfo.titleIndex = (int)titleInfoes_.Count - 1;
            itemInfoes_.Add(iinfo);
        }
    }
}

    private void SetupDispInfo()
{
    // タイトル領域のサイズの算出
    Vector2 navBarDispSize = HomeNaviBar.GetSuitableDispSize();
    titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
    itemDispSize_ = ShopStockItem.GetSuitableDispSize();

    // 表示基準位置の算出
    itemDispBasePos_ = new Vector3(0.0f, 400.0f - navBarDispSize.y, -10.25f);

    // 表示制限の算出
    Vector2 resolution = GameConst.GetResolution();
    float resoRatio = GameConst.GetResolutionRatio();
    // topY is the visible height in display units minus the nav bar.
    float topY = resolution.y / resoRatio - navBarDispSize.y;
    float totalHeight = 0.0f;
    // Total content height: every heading counts, but its items count only when it is unfolded;
    // headings beyond the row pool are treated as unfolded.
    if (titles_ != null && titleInfoes_ != null) {
        for (int i = 0; i < titleElemNum_; ++i) {
            totalHeight += titleDispSize_.y;
            if (i >= TITLE_NUM || (titles_[i] != null && !titles_[i].IsFold())) {
                totalHeight += itemDispSize_.y * titleInfoes_[i].itemNum;
            }
        }
    }
    // The list can scroll as far as the content exceeds the view. For example, topY 1180 with 1500
    // of content gives yMin -320. Content shorter than the view gives a positive value, which is
    // set to 0, so there is no scrolling.
    scrollLimitRect_ = Rect.MinMaxRect(0.0f, topY - totalHeight, 0.0f, 0.0f);
    if (scrollLimitRect_.yMin > 0.0f) {
        scrollLimitRect_.yMin = 0.0f;
    }

    scrollPos_.x = Mathf.Clamp(scrollPos_.x,
                               scrollLimitRect_.xMin, scrollLimitRect_.xMax);
    scrollPos_.y = Mathf.Clamp(scrollPos_.y,
                               scrollLimitRect_.yMin, scrollLimitRect_.yMax);

    // Subtracting a negative scroll y raises the content, so scrolling to -320 lifts every row by
    // 320.
    itemDispBasePos_.x -= scrollPos_.x;
    itemDispBasePos_.y -= scrollPos_.y;
}

    private void SetupDisp()
{
    if (dispObj_ == null) {
        return;
    }

    if (isDisp_) {
        dispObj_.SetupTransformPos(pos_);
    }
}

    private void SetupScrollBarDisp()
{
    if (scrlBar_ == null) {
        return;
    }

    // Visibility and operability are pushed before the parameters, and the bar's own Update runs
    // even while it is hidden.
    scrlBar_.SetDisp(isDisp_);
    scrlBar_.SetOperate(isOperate_);
    if (isDisp_) {
        Vector2 navBarDispSize = HomeNaviBar.GetSuitableDispSize();
        Vector2 resolution = GameConst.GetResolution();
        float resoRatio = GameConst.GetResolutionRatio();
        // The bar spans from half the screen below centre up to half the screen above it less the
        // nav bar, in display units, and is given the current scroll y and its lower limit.
        scrlBar_.SetDispParam(0.0f,
                              resolution.y * -0.5f / resoRatio,
                              resolution.y * 0.5f / resoRatio - navBarDispSize.y,
                              -10.75f,
                              scrollPos_.y, scrollLimitRect_.yMin);
    }
    scrlBar_.Update();
}

    private void SetupTitleDisp()
{
    if (titles_ != null) {
        for (int i = 0; i < TITLE_NUM; ++i) {
            if (titles_[i] != null) {
                // Heading rows are not reused: row i always shows heading i, so headings beyond
                // the pool have no row.
                int titleIndex = i;
                bool isExistTitle = (titleIndex >= 0 && titleIndex < titleElemNum_);
                // Walks every heading above this one. Each adds its own height and, when unfolded,
                // its items' height. With heading 60 and item 100, a heading below an unfolded
                // heading of 3 items sits at -30 - 60 - 300 = -390.
                float titleY = -(titleDispSize_.y * 0.5f);
                if (isExistTitle) {
                    for (int j = 0; j < titleIndex; ++j) {
                        titleY -= titleDispSize_.y;    // 各タイトルの高さ
                        if (!titles_[j].IsFold()) {
                            titleY -= itemDispSize_.y * titleInfoes_[j].itemNum;    // 折りたたまれていなければその下の分
                        }
                    }

                    // 表示領域外まで来たら描画不要である
                    if (itemDispBasePos_.y + titleY + titleDispSize_.y * 0.5f < -400.0f ||
                        itemDispBasePos_.y + titleY + titleDispSize_.y * -0.5f > 400.0f)
                    {
                        isExistTitle = false;
                    }
                }

                titles_[i].SetDisp(isDisp_ && isExistTitle);
                if (isExistTitle) {
                    titles_[i].SetItemCategory(titleInfoes_[titleIndex].itemCateg);
                    titles_[i].SetItemSubCategory(titleInfoes_[titleIndex].itemSubCateg);
                    titles_[i].SetItemNum(titleInfoes_[titleIndex].itemNum);
                }
                else {
                    // Cleared rows get empty text and a count of 0.
                    titles_[i].SetItemCategory(string.Empty);
                    titles_[i].SetItemSubCategory(string.Empty);
                    titles_[i].SetItemNum(0);
                }
                titles_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, titleY, 0.0f));
                titles_[i].SetDispSize(titleDispSize_);
                titles_[i].SetDispRangeZ(-0.2f);
                titles_[i].Update();

                // Only foldable headings toggle. The new fold state is seen by the item layout
                // later this frame, but by the scroll range only on the next Update.
                if (titles_[i].IsButtonDecide()) {
                    titles_[i].ResetButton();
                    if (titles_[i].IsFoldable()) {
                        titles_[i].SetFold(!titles_[i].IsFold());

                        SoundManager.Play("KET01");
                    }
                }
            }
        }
    }
}

    private void SetupItemDisp()
{
    if (items_ != null) {
        // タイトルとアイテムの折りたたみ状態も考慮して、描画開始位置にあるアイテムのインデックスを調査
        int itemPosIndex = 0;
        int basePosTitleIndex = -1;
        // rest starts as the distance scrolled down. The walk charges one heading height when a
        // new heading's first item is reached and one item height per item passed. For example,
        // heading 60, item 100 and scroll -250 give 250, then 190, then 90, which stops at index
        // 1.
        float rest = -scrollPos_.y;
        while (true) {
            // 描画領域内に入ったアイテムのタイトルがまだ確定していない場合は、折りたたみ状態も含めて調べる
            if (itemInfoes_[itemPosIndex].titleIndex != basePosTitleIndex) {
                rest -= titleDispSize_.y;
                basePosTitleIndex = itemInfoes_[itemPosIndex].titleIndex;
            }
            if (rest <= 0.0f) {
                break;
            }
            if (rest >= itemDispSize_.y) {
                rest -= itemDispSize_.y;
                ++itemPosIndex;
                continue;
            }
            break;
        }

        int rotNum = 0;
        int rotIndex = 0;
        bool isRotate = false;
        // Reuse starts once six items are passed. For example, itemPosIndex 10 gives rotNum 0 and
        // rotIndex 4, so rows 0-4 take items 20-24 and rows 5-19 keep items 5-19, a window of
        // 5..24.
        if (itemPosIndex >= ITEM_ROTATE_WITHHOLD_NUM) {
            rotNum = (itemPosIndex - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
            rotIndex = itemPosIndex - ITEM_ROTATE_WITHHOLD_NUM
                               - ITEM_NUM * rotNum;
            isRotate = true;
        }

        for (int i = 0; i < ITEM_NUM; ++i) {
            if (items_[i] != null) {
                int itemIndex = i;

                // スクロールバーが一番下にある時に全部描画されて欲しいため、以下のような細工が必要
                if (isRotate) {
                    // A row moves one pool length down once it passes out of the top. Near the
                    // end, an index past the item count steps back by 20, so the row keeps the
                    // item it showed before.
                    itemIndex = i + ITEM_NUM * (rotNum + ((i <= rotIndex) ? 1 : 0));
                    if (itemIndex >= itemElemNum_) {
                        itemIndex -= ITEM_NUM;
                    }
                }

                // itemIndex counts only items under unfolded headings or headings beyond the pool;
                // this scan turns it into an index into itemInfoes_, or leaves -1 when nothing
                // matches.
                int itemInfoIndex = -1;
                if (itemIndex >= 0 && itemIndex < itemElemNum_) {
                    int count = 0;
                    for (int j = 0; j < itemElemNum_; ++j) {
                        if (itemInfoes_[j].titleIndex >= TITLE_NUM || !titles_[itemInfoes_[j].titleIndex].IsFold()) {
                            if (count == itemIndex) {
                                itemInfoIndex = j;
                                break;
                            }
                            ++count;
                        }
                    }
                }
                bool isExistItem = (itemInfoIndex >= 0 && itemInfoIndex < itemElemNum_);

                // タイトルに折りたたまれているかどうかも考慮する
                bool isFoldByTitle = false;
                if (isExistItem) {
                    isFoldByTitle = itemInfoes_[itemInfoIndex].titleIndex < TITLE_NUM && titles_[itemInfoes_[itemInfoIndex].titleIndex].IsFold();
                }

                // 描画位置を算出する
                float itemY = 0.0f;
                if (isExistItem) {
                    itemY = -(itemDispSize_.y * 0.5f);
                    // Subtracts every heading up to and including this item's heading and every
                    // counted item before it. With heading 60, item 100, heading index 1 and
                    // itemIndex 3: -50 - 120 - 300 = -470.
                    itemY -= titleDispSize_.y * (1 + itemInfoes_[itemInfoIndex].titleIndex) + itemDispSize_.y * itemIndex;

                    // 表示領域外まで来たら描画不要である
                    if (itemDispBasePos_.y + itemY + itemDispSize_.y * 0.5f < -400.0f ||
                        itemDispBasePos_.y + itemY + itemDispSize_.y * -0.5f > 400.0f)
                    {
                        isExistItem = false;
                    }
                }

                items_[i].SetDisp(isDisp_ && isExistItem && !isFoldByTitle);
                if (isExistItem) {
                    items_[i].SetItemID(itemInfoes_[itemInfoIndex].itemID);
                    items_[i].SetEquipmentData(itemInfoes_[itemInfoIndex].equip);
                }
                else {
                    items_[i].SetItemID(string.Empty);
                    items_[i].SetEquipmentData(null);
                }
                items_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, itemY, 0.0f));
                items_[i].SetDispSize(itemDispSize_);
                items_[i].SetDispRangeZ(-0.2f);
                items_[i].Update();

                // A tap latches the result; if several rows report a tap in one frame, the last
                // row in pool order wins.
                if (items_[i].IsButtonDecide()) {
                    items_[i].ResetButton();
                    isDecide_ = true;
                    resultItemIndex_ = itemInfoIndex;
                }
                // Icon taps are latched in their own flag but share resultItemIndex_ with row
                // taps.
                if (items_[i].IsIconButtonDecide()) {
                    items_[i].ResetIconButton();
                    isIconButtonDecide_ = true;
                    resultItemIndex_ = itemInfoIndex;
                }
            }
        }
    }
}

    /// <summary>
    /// Owns the root GameObject that is passed to every row; it is destroyed in Term.
    /// </summary>
    private DispObject dispObj_;
    private ShopStockTitle[] titles_;
    private ShopStockItem[] items_;
    /// <summary>
    /// One entry per sub-category heading, in the order Init added them.
    /// </summary>
    private List<TitleInfo> titleInfoes_;
    /// <summary>
    /// All items flattened in heading order; titleIndex links each entry to its heading.
    /// </summary>
    private List<ItemInfo> itemInfoes_;

    private Vector3 pos_;
    /// <summary>
    /// Scroll offset supplied by the owner and clamped each Update to scrollLimitRect_; y is 0 at
    /// the top and negative when scrolled down.
    /// </summary>
    private Vector2 scrollPos_;
    private Rect scrollLimitRect_;
    private int titleElemNum_;
    private int itemElemNum_;

    private Vector2 titleDispSize_;
    /// <summary>
    /// Top-centre of the content after scrolling, recomputed every Update.
    /// </summary>
    private Vector3 itemDispBasePos_;
    private Vector2 itemDispSize_;

    private string winModifiedName_;
    private ScrollBar scrlBar_;
    
    private bool isDecide_;
    private bool isIconButtonDecide_;
    private int resultItemIndex_;

    private struct ItemInfo {
        public string itemID;
        public EquipmentData equip;
        public int titleIndex;
    };
    private struct TitleInfo {
        public string itemCateg;
        public string itemSubCateg;
        public int itemNum;
    };
};

}
