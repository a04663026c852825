/*
 * Builds and runs a scrolling list of downloaded asset file names, grouped under foldable title
 * rows, using a fixed pool of 4 title views and 20 item views that are pointed at data entries
 * again each frame. Init reads the names from DataLoader, sorts them, and fills flat title and
 * item info lists. Each Update first computes sizes and scroll limits and clamps the scroll
 * position, then places the root object, drives the scroll bar, lays out titles, and maps item
 * views to entries. The owner sets position and scroll with SetPos and SetScrollPos, then reads
 * the limit rect and any decision back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
  public class AssetStockList : CommonPartsBase
  {
    // TITLEの表示数
    private const int TITLE_NUM = 4;

    // ITEMの表示数
    private const int ITEM_NUM = 20;

    // ITEMの回転数を減らすためのウィズホールド数
    private const int ITEM_ROTATE_WITHHOLD_NUM = 4;

    // 表示オブジェクト管理
    private solritor.DispObject dispObj_;

    // 講座表示オブジェクト管理
    private ShopStockTitle[] titles_;
    private ShopStockItem[] items_;

    // Titleの情報
    private List<TitleInfo> titleInfoes_;

    // Itemの情報
    private List<ItemInfo> itemInfoes_;

    // 表示位置
    private Vector3 pos_;

    // スクロール位置
    private Vector2 scrollPos_;

    // スクロール可能範囲
    private Rect scrollLimitRect_;

    // Titleの要素数
    private int titleElemNum_;

    // Itemの要素数
    private int itemElemNum_;

    // Titleの表示サイズ
    private Vector2 titleDispSize_;

    // Itemの表示基本座標
    private Vector3 itemDispBasePos_;

    // Itemの表示サイズ
    private Vector2 itemDispSize_;

    // 表示中Windowの識別名
    private string winModifiedName_;
    private ScrollBar scrlBar_;

    // 決定したか否か
    private bool isDecide_;

    // アイコンの決定ボタンが押されたか否か
    private bool isIconButtonDecide_;

    // 決定結果のItemのindex
    private int resultItemIndex_;

    /// <summary>
    /// Builds every view and the info lists at once; the GameObject created here stays alive until
    /// PreDestroy.
    /// </summary>
    public AssetStockList(AssetStockList shareList)
    {
      Init(shareList);
    }

    public void PreDestroy()
    {
      Term();
    }

    public void Update()
    {
      // SetupDispInfo must run first, because the later steps read the sizes, base position and
      // clamped scroll position it writes this frame.
      SetupDispInfo();
      SetupDisp();
      SetupScrollBarDisp();
      SetupTitleDisp();
      SetupItemDisp();
    }

    public override void SetDisp(bool isDisp)
    {
      SetDisp(isDisp, false);
    }

    /// <summary>
    /// The flag is stored so later Update calls can combine it with per-row checks; here it is
    /// pushed to every pooled view, including views with no data, and the next Update narrows it
    /// again.
    /// </summary>
    public override void SetDisp(bool isDisp, bool isImmediately)
    {
      // 表示状態を覚えておく
      isDisp_ = isDisp;
  
      if (scrlBar_ != null)
      {
        scrlBar_.SetDisp(isDisp_, isImmediately);
      }
  
      if (titles_ != null)
      {
        for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++)
        {
          if (titles_[titleIndex] != null)
          {
            titles_[titleIndex].SetDisp(isDisp_, isImmediately);
          }
        }
      }
  
      if (items_ != null)
      {
        for (int itemIndex = 0; itemIndex < ITEM_NUM; itemIndex++)
        {
          if (items_[itemIndex] != null)
          {
            items_[itemIndex].SetDisp(isDisp_, isImmediately);
          }
        }
      }
    }

    public void SetPos(Vector3 pos)
    {
      pos_ = pos;
    }

    public void SetScrollPos(Vector2 scrollPos)
    {
      scrollPos_ = scrollPos;
    }

    /// <summary>
    /// The x range is always 0 to 0; y runs from minus the content overflow up to 0, as set by the
    /// last Update.
    /// </summary>
    public Rect GetScrollLimitRect()
    {
      return scrollLimitRect_;
    }

    // Scrollを操作中か否か
    public bool IsScrollBarOperating()
    {
      if (scrlBar_ != null)
      {
        return scrlBar_.IsButtonOperating();
      }

      return false;
    }

    // Scrollをドラッグ中か否か
    public bool IsScrollBarDragging()
    {
      if (scrlBar_ != null)
      {
        return scrlBar_.IsButtonDragging();
      }

      return false;
    }

    // Scrollのドラッグ位置を取得
    public Vector2 GetScrollBarDraggingPosRatio()
    {
      if (scrlBar_ != null)
      {
        return scrlBar_.GetButtonDraggingPosRatio();
      }

      return Vector2.zero;
    }

    // ResolutionRenderTextureサイズに合わせた表示サイズ
    public static Vector2 GetSuitableDispSize()
    {
      Vector2 adjustSize = new Vector2();
  
      Vector2 resol = GameConst.GetResolution();
      float resolRatio = GameConst.GetResolutionRatio();
      // Example: a resolution of 1080x1920 with a ratio of 2 gives 540x960.
      adjustSize.x = resol.x / resolRatio;
      adjustSize.y = resol.y / resolRatio;
  
      return adjustSize;
    }

    // Buttonをリセットする
    public void ResetAllButton()
    {
      if (titles_ != null)
      {
        for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++)
        {
          if (titles_[titleIndex] != null)
          {
            titles_[titleIndex].ResetButton();
          }
        }
      }

      if (items_ != null)
      {
        for (int ItemIndex = 0; ItemIndex < ITEM_NUM; ItemIndex++)
        {
          if (items_[ItemIndex] != null)
          {
            items_[ItemIndex].ResetAllButton();
          }
        }
      }
    }

    // 決定状態を取得する
    public bool IsDecide()
    {
      return isDecide_;
    }

    // 決定状態をリセットする
    public void ResetDecide()
    {
      isDecide_ = false;
    }

    // アイコンの決定ボタンが押されたか否かを取得する
    public bool IsIconButtonDecide()
    {
      return isIconButtonDecide_;
    }

    // アイコンの決定ボタンが押されたか否かをリセットする
    public void ResetIconButtonDecide()
    {
      isIconButtonDecide_ = false;
    }

    // 決定結果のIndex
    public int GetResultItemIndex()
    {
      return resultItemIndex_;
    }

    // 決定結果のID
    public string GetResultItemID()
    {
      // resultItemIndex_ indexes itemInfoes_ directly, so it is checked against itemElemNum_;
      // after Term, or for the -1 recorded when a view with no matched entry reports a press, this
      // returns null.
      if ((itemInfoes_ != null) &&
          (resultItemIndex_ >= 0) && (resultItemIndex_ < itemElemNum_))
      {
          return itemInfoes_[resultItemIndex_].itemID;
      }

      return null;
    }


    //---------.---------.---------.---------.--------

    // 初期化
    private void Init(AssetStockList shareList)
    {
      // 表示オブジェクト管理
      dispObj_ = new solritor.DispObject();
      solritor.Debug.Assert(dispObj_ != null);
  
      // ゲームオブジェクトを作る
      GameObject instObj = new GameObject("AssetStockList_");
      solritor.Debug.Assert(instObj != null);
  
      // 表示オブジェクトにゲームオブジェクトを関連付けする
      dispObj_.SetGameObject(instObj);
      dispObj_.SetTransform(instObj.transform);
  
      // ScrollBar
      scrlBar_ = new ScrollBar();
      solritor.Debug.Assert(scrlBar_ != null);
  
      // Title
      titles_ = new ShopStockTitle[TITLE_NUM];
      solritor.Debug.Assert(titles_ != null);
      for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++)
      {
        // Each title after the first gets titles_[0] as its share source, so slot 0 has to be
        // built before the others; ascending order makes sure it is.
        titles_[titleIndex] = new ShopStockTitle(titleIndex, instObj, titleIndex == 0 ? null : titles_[0]);
        solritor.Debug.Assert(titles_[titleIndex] != null);

          titles_[titleIndex].SetMode(ShopStockTitle.Mode.Normal);
      }
  
      // Item
      items_ = new ShopStockItem[ITEM_NUM];
      solritor.Debug.Assert(items_ != null);
      for (int itemIndex = 0; itemIndex < ITEM_NUM; itemIndex++)
      {
        // Same rule as for titles: items_[0] must exist before the other items are built, because
        // they are given it.
        items_[itemIndex] = new ShopStockItem(itemIndex, instObj, itemIndex == 0 ? null : items_[0]);
        solritor.Debug.Assert(items_[itemIndex] != null);

        items_[itemIndex].SetMode(ShopStockItem.Mode.Asset);
      }
  
      // Title情報を作る
      titleInfoes_ = new List<TitleInfo>();
  
      // Item情報を作る
      itemInfoes_ = new List<ItemInfo>();

      var assetSet = DataLoader.GetDownloadedAssetFileNames();
      Dictionary<string, List<string>> categorizedAssetSet =
        new Dictionary<string, List<string>>();
      // There is only one key, so titleInfoes_ ends up with a single entry named "assets" and only
      // title slot 0 ever shows data.
      categorizedAssetSet.Add("Asset", assetSet);
      // Sorting is done with List.Sort on this list object, so the list returned by DataLoader is
      // reordered in place.
      AddItemAndTitleInfo("assets", categorizedAssetSet, true);

      // 要素数を作成する
      titleElemNum_ = titleInfoes_.Count;
      // The counts are taken once; the info lists are not changed later in this class, so they
      // stay in step.
      itemElemNum_ = itemInfoes_.Count;
  
      // 表示状態
      isDisp_ = true;
  
      // 表示位置
      pos_ = Vector3.zero;
  
      // スクロール位置
      scrollPos_ = Vector2.zero;

      // スクロール可能範囲
      scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
  
      // Titleの表示サイズ
      titleDispSize_ = Vector2.zero;
  
      // Itemの表示基本座標
      itemDispBasePos_ = Vector3.zero;
  
      // Itemの表示サイズ
      itemDispSize_ = Vector2.zero;

      // 決定したか否か
      isDecide_ = false;

      // アイコンの決定ボタンが押されたか否か
      isIconButtonDecide_ = false;

      // 決定結果のItemのindex
      resultItemIndex_ = 0;
    }

    // 終了処理
    private void Term()
    {
      // Items are released before titles, then the scroll bar, then the root GameObject; every
      // reference is nulled so a second call does nothing.
      itemInfoes_ = null;
      
      if (items_ != null)
      {
        for (int itemIndex = 0; itemIndex < ITEM_NUM; itemIndex++)
        {
          if (items_[itemIndex] != null)
          {
            items_[itemIndex].PreDestroy();
            items_[itemIndex] = null;
          }
        }
        items_ = null;
      }
      
      titleInfoes_ = null;
      
      if (titles_ != null)
      {
        for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++)
        {
          if (titles_[titleIndex] != null)
          {
            titles_[titleIndex].PreDestroy();
            titles_[titleIndex] = null;
          }
        }
        titles_ = null;
      }

      // 各種終了
      if (scrlBar_ != null)
      {
        scrlBar_.PreDestroy();
        scrlBar_ = null;
      }

      // 表示オブジェクト管理
      if (dispObj_ != null)
      {
        GameObject releaseObj = dispObj_.GetGameObject();
        if (releaseObj != null)
        {
          // ゲームオブジェクトの解放
          GameObject.Destroy(releaseObj);
          // Unity's Destroy removes the object at the end of the frame, so the reference is
          // cleared now.
          dispObj_.SetGameObject(null);
        }
        dispObj_ = null;
      }
    }

    // Titleの情報を追加する
    private void AddItemAndTitleInfo(string categoryName, Dictionary<string, List<string>> categorizedData, bool isSort = false)
    {
      // Adds one TitleInfo per dictionary entry, always named categoryName, since the key is not
      // read. The entry's items are appended right after it with its index, so itemInfoes_ stays
      // grouped by titleIndex in order, and SetupItemDisp's scan depends on that grouping.
      foreach (var itemNames in categorizedData)
      {
        TitleInfo titleInfo = new TitleInfo();
        titleInfo.itemName = categoryName;
        titleInfo.itemNum = itemNames.Value.Count;
        titleInfoes_.Add(titleInfo);
        List<string> itemIDList = itemNames.Value;

        if (isSort)
        {
          itemIDList.Sort((itemID1, itemID2) => {
            // OrdinalIgnoreCase compares character codes with case folded, so "apple", "Banana",
            // "cherry" sort in that order.
            return String.Compare(itemID1, itemID2, StringComparison.OrdinalIgnoreCase);
          });
        }

        foreach (var itemID in itemIDList)
        {
          ItemInfo itemInfo = new ItemInfo();
          itemInfo.itemID = itemID;
          itemInfo.iconItemID = "info";
          itemInfo.titleIndex = titleInfoes_.Count - 1;
          itemInfoes_.Add(itemInfo);
        }
      }
    }

    // 表示情報を組む
    private void SetupDispInfo()
    {
      // HomeNaviBar
      Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();

      // Titleの表示サイズ
      titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
  
      // Itemの表示サイズ
      itemDispSize_ = ShopStockItem.GetSuitableDispSize();
  
      // Itemの表示基本座標
      itemDispBasePos_ = new Vector3(0.0f,
        400.0f - naviSize.y,
        -10.25f);

      // 表示領域を考慮したスクロール可能範囲を作る
      Vector2 resol = GameConst.GetResolution();
      float resolRatio = GameConst.GetResolutionRatio();
      // Visible height below the nav bar; for example 1920 / 2 - 100 = 860.
      float scrollYMin = (resol.y / resolRatio) - naviSize.y;
      // Titleの表示数分
      float scrollYMax = 0.0f;
      if ((titles_ != null) && (titleInfoes_ != null))
      {
        for (int titleIndex = 0; titleIndex < titleElemNum_; titleIndex++)
        {
          // Content height: each title adds its row, and an unfolded title adds one item row per
          // entry. With a title of 60, items of 120 and 10 unfolded items this is 60 + 1200 =
          // 1260, so yMin = 860 - 1260 = -400.
          scrollYMax += titleDispSize_.y;
          // Titleが折られていないのなら折り返されているItem分を足す
          if (titles_[titleIndex] != null && !titles_[titleIndex].IsFold())
          {
            scrollYMax += itemDispSize_.y * titleInfoes_[titleIndex].itemNum;
          }
        }
      }
      scrollLimitRect_ = Rect.MinMaxRect(0.0f, scrollYMin - scrollYMax, 0.0f, 0.0f);

      // 表示基本座標を更新
      if (scrollLimitRect_.yMin > 0.0f)
      {
        // When the content is shorter than the view, yMin would be positive; it is set to 0 so the
        // range collapses to 0..0.
        scrollLimitRect_.yMin = 0.0f;
      }

      // スクロール位置を丸める
      scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
      // Scroll y stays inside [yMin, 0], and x is held at 0.
      scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);

      // 表示座標にスクロール位置を反映する
      itemDispBasePos_.x += -scrollPos_.x;
      // Scroll y is 0 or negative, so subtracting it moves the base up; for example scroll -400
      // turns base y 300 into 700.
      itemDispBasePos_.y += -scrollPos_.y;
    }

    // オブジェクトのセットアップを行う
    private void SetupDisp()
    {
      if (dispObj_ == null)
      {
        return;
      }
  
      // 表示中なら
      if (isDisp_ != false)
      {
        // Transform
        dispObj_.SetupTransformPos(pos_);
      }
    }

    // Scroll表示のセットアップを行う
    private void SetupScrollBarDisp()
    {
      if (scrlBar_ == null)
      {
        return;
      }
  
      // 表示状態
      scrlBar_.SetDisp(isDisp_);
      // isOperate_ belongs to the base class and is set by the owner through SetOperate.
      scrlBar_.SetOperate(isOperate_);
      if (isDisp_ != false)
      {
        // HomeNaviBar
        Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();

        // 画面サイズ
        Vector2 resol = GameConst.GetResolution();
        float resolRatio = GameConst.GetResolutionRatio();

        // 表示領域
        float barMaxPos = resol.y * -0.5f / resolRatio;
        // The bar runs from -half the screen height to half the height minus the nav bar; for 960
        // and 100 that is -480 to 380, at z -10.75, and it gets the current scroll y and its
        // minimum.
        scrlBar_.SetDispParam(0.0f, barMaxPos,
          (resol.y * 0.5f / resolRatio) - naviSize.y, -10.75f,
          scrollPos_.y, scrollLimitRect_.yMin);
      }
  
      scrlBar_.Update();
    }

    // Titleの表示のセットアップを行う
    private void SetupTitleDisp()
    {
      if (titles_ == null)
      {
        return;
      }
  
      for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++)
      {
        if (titles_[titleIndex] == null)
        {
          continue;
        }
  
        // 表示の要素数が指定の位置より多いか
        int elemIndex = titleIndex;
        // Title slots map one to one onto title entries with no reuse, so at most TITLE_NUM titles
        // can be shown.
        bool isTitleExist = elemIndex >= 0 && elemIndex < titleElemNum_;
        // Title centre relative to the base: it starts at minus half a title height and moves down
        // past each earlier title and its unfolded items. With a title of 60, items of 120 and one
        // earlier unfolded title of 10 items: -30 - 60 - 1200 = -1290.
        float itemYMin = -(titleDispSize_.y * 0.5f);
        if (isTitleExist != false)
        {
          // Titleの表示位置
          for (int i = 0; i < elemIndex; i++)
          {
            itemYMin += -titleDispSize_.y;
            // Titleが折られていないのなら折り返されているItem分ずらす
            if (titles_[i].IsFold() == false)
            {
              itemYMin += -(itemDispSize_.y * titleInfoes_[i].itemNum);
            }
          }
          // 画面外チェック
          if ((itemDispBasePos_.y + itemYMin + (titleDispSize_.y * 0.5f) < -400.0f) ||
            (itemDispBasePos_.y + itemYMin + (titleDispSize_.y * -0.5f) > 400.0f))
          {
            isTitleExist = false;
          }
        }
  
        // 表示状態
        titles_[titleIndex].SetDisp((isDisp_ != false) && (isTitleExist != false));
        // 表示するのなら情報を構築して表示
        if (isTitleExist != false)
        {
          titles_[titleIndex].SetItemName(titleInfoes_[elemIndex].itemName);
          titles_[titleIndex].SetItemNum(titleInfoes_[elemIndex].itemNum);
        }
        else
        {
          // Slots without data are emptied so they keep no old name or count.
          titles_[titleIndex].SetItemName(string.Empty);
          titles_[titleIndex].SetItemNum(0);
        }
  
        // 表示位置
        titles_[titleIndex].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, itemYMin, 0.0f));
  
        // 表示サイズ
        titles_[titleIndex].SetDispSize(titleDispSize_);
  
        // 表示Z座標範囲
        const float BG_MARGIN_POS_Z = -0.2f;
        titles_[titleIndex].SetDispRangeZ(BG_MARGIN_POS_Z);
  
        // 表示情報セットアップ
        titles_[titleIndex].Update();
  
        // ボタンで決定状態か否か
        if (titles_[titleIndex].IsButtonDecide() != false)
        {
          // ボタンをリセットしておく
          titles_[titleIndex].ResetButton();
  
          // Store情報を開いたり閉じたりする
          if (titles_[titleIndex].IsFoldable() != false)
          {
            // 開閉状態をチェンジする
            titles_[titleIndex].SetFold(!titles_[titleIndex].IsFold());

            // 決定音
            SoundManager.Play("KET01");
          }
        }
      }
    }

    // Itemの表示のセットアップを行う
    private void SetupItemDisp()
    {
      if (items_ == null)
      {
        return;
      }

      // Itemの現在の表示開始indexを取得
      int scrollTopItemIndex = 0;
      {
        // Finds the first item at the top of the view. yMin starts as the distance scrolled, loses
        // a title height each time the group changes, and loses one item per step. Example: scroll
        // -400, title 60, items 120: 400 becomes 340, then 220 at index 1, then 100 at index 2,
        // which is less than 120, so the result is 2.
        int titleIndex = -1;

        float yMin = -scrollPos_.y;
        if (itemElemNum_ > 0)
        {
          // Itemが折られているかもしれないので最初のインデックス決め打ちに頼らない
          while (true)
          {
            // Titleの位置を調整
            if (itemInfoes_[scrollTopItemIndex].titleIndex != titleIndex)
            {
              yMin -= titleDispSize_.y;
              titleIndex = itemInfoes_[scrollTopItemIndex].titleIndex;
            }

            // 判定終了
            if (yMin <= 0.0f)
            {
              break;
            }
            // スクロール先頭付近のItemなら負のオフセット分の座標補正で巻き戻す
            else if (yMin < itemDispSize_.y)
            {
              break;
            }

            // ITEM_NUM位飛ばして判定はしない
            {
              yMin -= itemDispSize_.y;
              scrollTopItemIndex++;
            }
          }
        }
      }

      // 無限スクロール判定を作る
      int repeatScrollNum = 0;
      int repeatScrollIndex = 0;
      bool isSpecialSphearAppear = false;
      // Past the first TITLE_NUM items, the top index is split into a 20-item round and an offset.
      // Example: top 27 gives (27 - 4) / 20 = 1 with offset 3.
      if (scrollTopItemIndex >= TITLE_NUM)
      {
        repeatScrollNum = (scrollTopItemIndex - TITLE_NUM) / ITEM_NUM;
        repeatScrollIndex = scrollTopItemIndex - TITLE_NUM - (ITEM_NUM * repeatScrollNum);
        isSpecialSphearAppear = true;
      }

      // Itemの表示
      for (int itemIndex = 0; itemIndex < ITEM_NUM; itemIndex++)
      {
        if (items_[itemIndex] == null)
        {
          continue;
        }

        // 表示の要素のインデックスを計算する
        int elemIndex = itemIndex;
        if (isSpecialSphearAppear != false)
        {
          // Continuing the example, slots 0..3 get i + 40 and slots 4..19 get i + 20, covering
          // entries 24..43, so each slot keeps a fixed index modulo 20. An index past the end
          // steps back one round: with 42 items, slot 2 goes from 42 to 22.
          elemIndex += ITEM_NUM * (repeatScrollNum + (itemIndex <= repeatScrollIndex ? 1 : 0));
          if (elemIndex >= itemElemNum_)
          {
            elemIndex -= ITEM_NUM;
          }
        }

        // 表示の要素数が指定の位置より多いか
        int itemIndexReal = -1;
        if (elemIndex >= 0 && elemIndex < itemElemNum_)
        {
          //折られているアイテムを除いてデータに対応するインデックスを算出する
          int countValidIndex = 0;
          // elemIndex counts only items under unfolded titles; the scan turns it into the real
          // index. Example: if title 0 is folded and title 1's items start at index 10, elemIndex
          // 0 becomes 10.
          for (int idx = 0; idx < itemElemNum_; idx++)
          {
            if (!titles_[itemInfoes_[idx].titleIndex].IsFold())
            {
              if (countValidIndex == elemIndex)
              {
                itemIndexReal = idx;
                break;
              }
              countValidIndex++;
            }
          }
        }
        bool isItemExist = itemIndexReal >= 0 && itemIndexReal < itemElemNum_;

        // 折り返していなければ非表示にする
        bool isTitleFold = false;
        if (isItemExist != false)
        {
          isTitleFold = titles_[itemInfoes_[itemIndexReal].titleIndex].IsFold();
        }
  
        // 表示の要素数が指定の位置より多いか
        float itemYMin = 0.0f;
        if (isItemExist != false)
        {
          // Itemの表示位置
          itemYMin = -(itemDispSize_.y * 0.5f);
          // The row sits below (titleIndex + 1) title rows and elemIndex item rows, offset by half
          // an item. Example with titleIndex 0, elemIndex 3, title 60, items 120: -60 - 60 - 360 =
          // -480.
          itemYMin += -(titleDispSize_.y * (1 + itemInfoes_[itemIndexReal].titleIndex) + itemDispSize_.y * elemIndex);
          // 画面外チェック
          if ((itemDispBasePos_.y + itemYMin + (itemDispSize_.y * 0.5f) < -400.0f) ||
            (itemDispBasePos_.y + itemYMin + (itemDispSize_.y * -0.5f) > 400.0f))
          {
            isItemExist = false;
          }
        }
  
        // 表示状態
        items_[itemIndex].SetDisp((isDisp_ != false) && (isItemExist != false) && (isTitleFold == false));
        // 表示するのなら情報を構築して表示
        if (isItemExist != false)
        {
          items_[itemIndex].SetItemID(itemInfoes_[itemIndexReal].itemID);
          items_[itemIndex].SetIconItemID(itemInfoes_[itemIndexReal].iconItemID);
        }
        else
        {
          items_[itemIndex].SetItemID(string.Empty);
          items_[itemIndex].SetIconItemID(string.Empty);
        }
  
        // 表示位置
        items_[itemIndex].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, itemYMin, 0.0f));
  
        // 表示サイズ
        items_[itemIndex].SetDispSize(itemDispSize_);
  
        // 表示Z座標範囲
        const float BG_MARGIN_POS_Z = -0.2f;
        items_[itemIndex].SetDispRangeZ(BG_MARGIN_POS_Z);
  
        // 表示情報セットアップ
        items_[itemIndex].Update();
  
        // ボタンで決定状態か否か
        if (items_[itemIndex].IsButtonDecide() != false)
        {
          // ボタンをリセットしておく
          items_[itemIndex].ResetButton();
     
          // 決定状態
          isDecide_ = true;
          // Both kinds of press store itemIndexReal, so if several views report in one frame the
          // last slot in the loop wins; the flags stay set until the owner resets them.
          resultItemIndex_ = itemIndexReal;
        }

        // アイコンのボタンで決定状態か否か
        if (items_[itemIndex].IsIconButtonDecide() != false)
        {
          // ボタンをリセットしておく
          items_[itemIndex].ResetIconButton();
     
          // 決定状態
          isIconButtonDecide_ = true;
          resultItemIndex_ = itemIndexReal;
        }
      }
    }
  
    //---------.---------.---------.---------.---------.---------.---------.---------.---------.---------.

    // Titleの情報
    private struct TitleInfo
    {
      // 表示名
      public string itemName;

      // リストの数
      public int itemNum;
    }

    // Itemの情報
    private struct ItemInfo
    {
      // 表示名
      public string itemID;

      // アイコンの表示名
      public string iconItemID;

      // 独自Titleのインデックス
      public int titleIndex;
    }
  }
}
