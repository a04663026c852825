/*
 * Scene holding one AssetStockList and one ScrollInfo. Init creates both and Term releases them.
 * Each Update feeds touch or scroll-bar drag into the list's scroll position, updates the list,
 * plays a sound on any decision, and hands the list's recomputed limit back to the scroller. The
 * only state, AssetList, is also the enum default, so the list is always shown and operable.
 */
using UnityEngine;

namespace Pelrania
{
  public class AssetViewScene
  {
    // 状態
    private enum State
    {
      AssetList = 0,
    }

    // 在庫一覧
    private AssetStockList stockList_;

    // 一覧用スクロール
    private ScrollInfo scrollInfo_;

    // 状態
    private State state_;

    /// <summary>
    /// Init must be called before Update, because SetupStockListDisp uses scrollInfo_ without a
    /// null check.
    /// </summary>
    public AssetViewScene()
    {
    }

    public void Update()
    {
      SetupDisp();
    }
    
    // 初期化
    public void Init()
    {
      // 一覧用スクロール
      scrollInfo_ = new ScrollInfo();
      solritor.Debug.Assert(scrollInfo_ != null);

      CreateStockList();
    }


    // 終了処理
    public void Term()
    {
      DestroyStockList();

      // 一覧用スクロール
      scrollInfo_ = null;
    }

    // HomNaviBarのコマンド実行
    public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
    {
      switch (state_)
      {
      case State.AssetList:
        break;
      default:
        break;
      }
    }

    // オブジェクトのセットアップを行う
    private void SetupDisp()
    {
      SetupStockListDisp();
    }

    // 在庫一覧を作成する
    private void CreateStockList()
    {
      // Any existing list is released first, so calling this again does not leave the old
      // GameObject behind.
      DestroyStockList();

      // 在庫一覧を作成する
      stockList_ = new AssetStockList(null);
      solritor.Debug.Assert(stockList_ != null);
    }

    // 在庫一覧を解放する
    private void DestroyStockList()
    {
      // 在庫一覧を解放する
      if (stockList_ != null)
      {
        stockList_.PreDestroy();
        stockList_ = null;
      }
    }

    // 在庫一覧表示のセットアップを行う
    private void SetupStockListDisp()
    {
      // スクロールバー以外の操作を行っているか
      if (IsStockListCovererOperating() == false)
      {
        // スクロールを更新する
        scrollInfo_.Update();
      }
      else
      {
        // 触れたランダム処理をなんとかする
        scrollInfo_.ResetTouchState();
      }

      if (stockList_ != null)
      {
        // 在庫一覧スクロールバーのドラッグ位置を見る
        if (stockList_.IsScrollBarDragging() != false)
        {
          Rect scrlLimit = scrollInfo_.GetScrollLimit();
          Vector2 scrlBarPosRatio = stockList_.GetScrollBarDraggingPosRatio();
          const float DRAG_OUTPUT_MAX = -1.0f;
          // The ratio is clamped to [-1, 0]: 0 maps to yMax and -1 to yMin. With limits -400..0, a
          // ratio of -0.5 gives -400 + 400 * 0.5 = -200.
          float clampRatioV = Mathf.Clamp(scrlBarPosRatio.y, DRAG_OUTPUT_MAX, 0.0f);
          scrollInfo_.SetScrollPos(new Vector2(0.0f,
            scrlLimit.yMin + ((scrlLimit.yMax - scrlLimit.yMin) * (clampRatioV + 1.0f))));
        }

        // スクロールを行っているなら
        // ResetAllButton()で取りこぼしが出る可能性があるので処理を切り出しておく
        if (scrollInfo_.IsScrollDone() != false)
        {
          // When ScrollInfo reports a scroll, pending list buttons are cleared before the list
          // update so they are not taken as decisions.
          stockList_.ResetAllButton();
        }

        // 表示状態
        stockList_.SetDisp(IsAssetListViewing());
        stockList_.SetOperate(IsAssetListViewing());
  
        // スクロール位置
        stockList_.SetScrollPos(scrollInfo_.GetScrollPos());

        // 表示情報セットアップ
        stockList_.Update();
  
        // 決定したか
        if (stockList_.IsDecide() != false)
        {
          // 決定状態をリセットしておく
          stockList_.ResetDecide();

          // 決定音
          SoundManager.Play("KET01");
        }
        else if (stockList_.IsIconButtonDecide() != false)
        {
          // にアイコンの決定ボタンの押下状態をリセットしておく
          stockList_.ResetIconButtonDecide();

          // 決定音
          SoundManager.Play("KET01");
        }
  
        // スクロールリミットをセットして
        scrollInfo_.SetScrollLimit(stockList_.GetScrollLimitRect());
        // スクロール可能範囲に収まるようにスクロールを制御
        scrollInfo_.ApplyScrollLimit();
      }
    }
  
    // 在庫一覧のスクロールバーを操作中か否か
    private bool IsStockListCovererOperating()
    {
      if (stockList_ == null)
      {
        return false;
      }
  
      if (stockList_.IsScrollBarOperating() != false)
      {
        return true;
      }

      return false;
    }

    // 状態を変更する
    private void ChangeState(State state)
    {
      state_ = state;
    }

    public bool IsAssetListViewing()
    {
      return state_ == State.AssetList;
    }
  }
}
