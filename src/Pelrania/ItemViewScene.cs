/*
 * Runs the item viewing screen in two states: a scrolling stock list, and a detail view of one
 * selected item. A tap on an item's icon switches from the list to the detail view, and the nav
 * bar's back command returns to the list. Each Update drives touch scrolling and the list, then
 * the detail display, then points the manual popup at the detailed item. A ScrollInfo holds the
 * scroll state and feeds its position into the list; the list's computed range is fed back for the
 * next frame. Init must run before Update.
 */
using solritor;

namespace Pelrania {
public class ItemViewScene
{
    enum State
    {
        ItemList,
        ItemDetail
    };

    public ItemViewScene()
    {
    }

	public void Update()
	{
        SetupDisp();
        SetupManualPopup();
	}

    public void Init()
    {
        scrollInfo_ = new ScrollInfo();
        Debug.Assert(scrollInfo_ != null);

        CreateStockList();
        CreateItemDisplay();
    }
    public void Term()
    {
        DestroyItemDisplay();
        DestroyStockList();
        scrollInfo_ = null;
    }

    public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
    {
        switch (state_) {
            case State.ItemList:
                break;

            // Only the back command is handled, and only in the detail state.
            case State.ItemDetail:
                switch (id) {
                    case HomeNaviBar.BTN_ID.BACK:
                        ChangeState(State.ItemList);
                        break;
                }
                break;
        }
    }

    private void SetupDisp()
    {
        SetupStockListDisp();
        SetupItemDisplayDisp();
    }

    private void SetupManualPopup()
    {
        string itemID = null;
        UnityEngine.Vector3 itemPos = UnityEngine.Vector3.zero;
        if (itemDisp_ != null && IsItemDetailViewing()) {
            itemID = itemDisp_.GetManualItemID();
            itemPos = itemDisp_.GetManualPos();
        }
        // Assumes the current sequence is an ItemViewSeqObj, since the cast throws otherwise.
        // Outside the detail view, the popup gets a null ID and a zero position.
        ItemViewSeqObj seq = (ItemViewSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
        seq.GetHomeScene().GetManualPopup().SetItemID(itemID);
        seq.GetHomeScene().GetManualPopup().SetPos(itemPos);
    }

    private void CreateStockList()
    {
        DestroyStockList();
        stockList_ = new ItemStockList(null);
        Debug.Assert(stockList_ != null);
    }
    private void DestroyStockList()
    {
        if (stockList_ != null) {

            stockList_.PreDestroy();
            stockList_ = null;
        }
    }

    private void SetupStockListDisp()
    {
        // While the scroll bar itself is operated, touch scrolling is skipped and its touch state
        // dropped, so touch input does not move the list at the same time.
        if (!IsStockListCovererOperating()) {
            scrollInfo_.Update();
        }
        else {
            scrollInfo_.ResetTouchState();
        }
        if (stockList_ != null) {

            // スクロールバーのドラッグ
            if (stockList_.IsScrollBarDragging()) {
                UnityEngine.Rect scrollLimit = scrollInfo_.GetScrollLimit();

                UnityEngine.Vector2 posRatio = stockList_.GetScrollBarDraggingPosRatio();
                // Maps the drag ratio, clamped to -1..0, linearly onto the scroll range: with yMin
                // -300 and yMax 0, -1 gives -300, -0.5 gives -150 and 0 gives 0.
                float t = UnityEngine.Mathf.Clamp(posRatio.y, -1.0f, 0.0f);
                scrollInfo_.SetScrollPos(new UnityEngine.Vector2(0.0f,
                                                                 scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (t + 1.0f)));
            }

            // スクロール中は選択状態を解除する
            if (scrollInfo_.IsScrollDone()) {
                stockList_.ResetAllButton();
            }

            // The list is shown and operable only in the list state, but it is still updated every
            // frame.
            stockList_.SetDisp(IsItemListViewing());
            stockList_.SetOperate(IsItemListViewing());
            stockList_.SetScrollPos(scrollInfo_.GetScrollPos());
            stockList_.Update();

            if (stockList_.IsDecide()) {
                stockList_.ResetDecide();
                SoundManager.Play("KET01");
            }
            else if (stockList_.IsIconButtonDecide()) {
                stockList_.ResetIconButtonDecide();
                SoundManager.Play("KET01");

                // Entries without equipment data get one built from their ID and completed before
                // the detail view opens.
                selectEquip_ = stockList_.GetResultItemEquipmentData();
                if (selectEquip_ == null) {
                    string id = stockList_.GetResultItemID();
                    selectEquip_ = new EquipmentData(id);
                    selectEquip_.CompleteProperty();
                }

                ChangeState(State.ItemDetail);
            }

            // The limit comes from the list's Update just run, so it is set and applied afterwards
            // and bounds the next frame's scrolling.
            scrollInfo_.SetScrollLimit(stockList_.GetScrollLimitRect());
            scrollInfo_.ApplyScrollLimit();
        }
    }

    private bool IsStockListCovererOperating()
    {
        if (stockList_ != null &&
            stockList_.IsScrollBarOperating())
		{
            return true;
        }

        return false;
    }

    private void CreateItemDisplay()
    {
        DestroyItemDisplay();
        itemDisp_ = new TimelineItemDisplay();
        Debug.Assert(itemDisp_ != null);
        itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
    }

    private void DestroyItemDisplay()
    {
        if (itemDisp_ != null) {
            itemDisp_.PreDestroy();
            itemDisp_ = null;
        }
    }

    private void SetupItemDisplayDisp()
    {
        if (itemDisp_ != null) {
            itemDisp_.SetDisp(IsItemDetailViewing());
            itemDisp_.SetOperate(IsItemDetailViewing());
            itemDisp_.SetEquipmentData(selectEquip_);
            itemDisp_.Update();
        }
    }

	private void ChangeState(State state)
	{
        state_ = state;
	}

    public bool IsItemListViewing()
    {
        return (state_ == State.ItemList);
    }
    public bool IsItemDetailViewing()
    {
        return (state_ == State.ItemDetail);
    }
    public bool IsItemDetailEquipmentViewing()
    {
		// True only in the detail view, with an equipment whose ID is valid.
		if (IsItemDetailViewing()) {
			return (selectEquip_ != null && selectEquip_.IsValidID());
		}
        return false;
    }

// 変数
    private ItemStockList stockList_;
    private TimelineItemDisplay itemDisp_;
    private ScrollInfo scrollInfo_;
    /// <summary>
    /// Starts as ItemList, the first enum value.
    /// </summary>
    private State state_;
    private EquipmentData selectEquip_;
};

}
