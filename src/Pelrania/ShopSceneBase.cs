/*
 * Runs a town shop screen as a two-level state machine. Update advances a lifecycle State through
 * start, asset load, widget creation, fade-in, main, leave and unload. In Main it also advances a
 * Step with numbered sub-steps, then re-applies display and input flags to every widget from the
 * current step. Start swaps the caller's scene reference for a subclass chosen by spot type, and
 * virtual members such as SetupStep, ProcMain and the Is...Use checks let subclasses add their own
 * steps. The base runs the flows shared by shops: buying gold or keys through billing, adding
 * inventory slots, shortening synthesis time, loading a player snapshot, and item or quest detail
 * screens reached by pushing the current step onto stacks that Return pops.
 */
namespace Pelrania
{
	/// <summary>
	/// Widgets exist only between ProcLoadCreate and their Destroy calls and are null otherwise, so
	/// the per-widget loops check each one for null. Most widgets get display and input as the
	/// scene-wide isDisp_ or isOperate_ ANDed with a per-step Is...Use check.
	/// </summary>
	public class ShopSceneBase
  {
    /// <summary>
    /// The widget fields down to parser_ are each built by a Create method when the State reaches
    /// Load. They are released by the matching Destroy method, which also sets the field back to
    /// null.
    /// </summary>
    protected ShopBanner banner_;
    protected InventoryBanner invBanner_;
    protected ShopMenu menu_;
    protected ShopStockList stockList_;
    protected ShopSubMenu subMenu_;
    protected ShopBidRange bidRange_;
    protected ShopOfferProperty offerProp_;
    protected TimelineSnapshotDisplay snapshot_;
    protected TimelineItemDisplay itemDisp_;
    protected TimelineQuestDisplay questDisp_;
    protected ActionLog log_;
    protected BackdropBg bg_;
    protected DialogWindow dlgWin_;
    protected FollowProcess followProc_;
    protected TextTagParser parser_;
    protected UIKeyboard keyboard_;
    /// <summary>
    /// Created in Init rather than at load because SetupStockListDisp calls Update or
    /// ResetTouchState on it before checking whether the stock list exists. Each call feeds it the
    /// list's scroll limit and reads the position back.
    /// </summary>
    protected ScrollInfo scrollInfo_;
    /// <summary>
    /// Lifecycle stage run by ProcState. None means idle, and IsBusy then reports false.
    /// </summary>
    protected ShopSceneBase.State state_;
    /// <summary>
    /// Current screen within the Main state. It selects the branch ProcMain runs and decides which
    /// widgets the Is...Use checks show.
    /// </summary>
    protected ShopSceneBase.Step step_;
    /// <summary>
    /// Step that the gold, key, slot and reduce-time flows return to through SetupStep when they
    /// finish or are cancelled. It also decides whether Common_AddInventorySlot shows the quest
    /// display or the stock list.
    /// </summary>
    protected ShopSceneBase.Step prevStep_;
    /// <summary>
    /// Return targets for the snapshot, item detail and quest detail screens. The step active on
    /// entry is pushed, and the Return button pops it. For snapshots, a skipped or failed load also
    /// pops it.
    /// </summary>
    protected System.Collections.Generic.Stack<ShopSceneBase.Step> prevStepsForSnapshot_;
    protected System.Collections.Generic.Stack<ShopSceneBase.Step> prevStepsForItemDetail_;
    protected System.Collections.Generic.Stack<ShopSceneBase.Step> prevStepsForQuestDetail_;
    /// <summary>
    /// Position inside the current state or step, reset to 0 by ChangeState and ChangeStep. In each
    /// paid Common flow, sub-steps 10, 11 and 20 are the billing dialog, its result and the
    /// purchase. The other bands hold that flow's confirm, network wait and notice.
    /// </summary>
    protected int subStep_;
    /// <summary>
    /// ProcMain increments this after each run, and any state, step or sub-step change resets it.
    /// It therefore counts ProcMain calls spent in the current sub-step.
    /// </summary>
    protected int subStepCount_;
    /// <summary>
    /// Scene-wide master switches. The per-widget Setup...Disp passes AND them with each widget's
    /// own use check on every Update.
    /// </summary>
    protected bool isDisp_;
    protected bool isOperate_;
    /// <summary>
    /// Recomputed on each SetupDisp call. It is true only while the stock list reports scrolling,
    /// and hides the dialog window for that update.
    /// </summary>
    protected bool isDlgWinConceal_;
    protected int procCount_;
    protected TownType townType_;
    protected SpotType spotType_;
    /// <summary>
    /// Resolved in ProcStart from town and spot. Combined with selectSynthType_ and
    /// selectSlotIndex_, it names the synthesis slot for the reduce-time request.
    /// </summary>
    protected string shopID_;
    protected SynthesisType selectSynthType_;
    protected int selectSlotIndex_;
    protected string selectItemID_;
    protected string selectItemID2_;
    protected string selectItemKey_;
    protected string selectItemKey2_;
    protected EquipmentData selectItemEquip_;
    protected EquipmentData selectItemEquip2_;
    /// <summary>
    /// The top entry is the equipment the item display shows. It is pushed together with
    /// prevStepsForItemDetail_ and popped with it on Return, so both stacks keep the same depth.
    /// </summary>
    protected System.Collections.Generic.Stack<EquipmentData> selectItemEquipsForDetail_;
    /// <summary>
    /// The top entry is the quest RefreshQuest reads cleared and claimable state for. Return pops
    /// it together with prevStepsForQuestDetail_.
    /// </summary>
    protected System.Collections.Generic.Stack<QuestData> selectItemQuestsForDetail_;
    protected int selectItemQuantity_;
    protected int selectItemPrice_;
    protected string selectItemComment_;
    protected int selectPropertyIndex_;
    /// <summary>
    /// Player whose snapshot is requested and shown. After a snapshot loads, it is replaced by the
    /// merged PlayerData held in TimelinePlayers.
    /// </summary>
    protected PlayerData selectPlayerForDetail_;
    /// <summary>
    /// When non-empty, the snapshot is requested by this key instead of by player ID. After a load
    /// it holds the key that came back.
    /// </summary>
    protected string selectSnapshotKey_;
    /// <summary>
    /// Billing product chosen in the buy dialog. A null or empty value means no product was chosen,
    /// and the flow returns instead of purchasing.
    /// </summary>
    protected string productID_;
    protected bool isSnapshotFollowSettable_;
    protected UnityEngine.Vector2 selectScrollPos_;
    protected UnityEngine.Vector2 quantityScrollPos_;
		/// <summary>
		/// Does no setup of its own; Start calls Init on each instance it prepares.
		/// </summary>
		public ShopSceneBase ()
		{
		}
    /// <summary>
    /// The state machine runs first, so the flags SetupDisp derives from step_ reflect any step
    /// change made in the same call. The follow process updates in between. Last, the manual popup
    /// is pointed at whatever the displays report.
    /// </summary>
    public void Update()
    {
      this.ProcState();
      this.ProcFollow();
      this.SetupDisp();
      this.SetupManualPopup();
    }
    /// <summary>
    /// Resets selection and navigation to a fresh TopMenu scene with UI disabled and hidden. Widget
    /// fields are cleared without calling their Destroy methods. The widgets themselves come from
    /// ProcLoadCreate once the State reaches Load. The closing SetupDisp needs scrollInfo_, which
    /// is created first for that reason.
    /// </summary>
    public virtual void Init()
    {
      this.banner_ = null;
      this.invBanner_ = null;
      this.menu_ = null;
      this.stockList_ = null;
      this.subMenu_ = null;
      this.bidRange_ = null;
      this.offerProp_ = null;
      this.bg_ = null;
      this.log_ = null;
      this.dlgWin_ = null;
      this.followProc_ = null;
      this.keyboard_ = null;
      this.scrollInfo_ = new ScrollInfo();
      solritor.Debug.AssertMsg(!(this.scrollInfo_ == null), null);
      // State None makes IsBusy false. Both calls zero subStep_ and subStepCount_.
      this.ChangeState(ShopSceneBase.State.None);
      this.ChangeStep(ShopSceneBase.Step.TopMenu);
      this.prevStepsForSnapshot_ = new System.Collections.Generic.Stack<ShopSceneBase.Step>();
      this.prevStepsForItemDetail_ = new System.Collections.Generic.Stack<ShopSceneBase.Step>();
      this.prevStepsForQuestDetail_ = new System.Collections.Generic.Stack<ShopSceneBase.Step>();
      // Most widgets are null at this point, so these calls mainly record isDisp_ and isOperate_
      // as false. SetupDisp later applies those flags to widgets created during Load.
      this.SetUIEnable(false);
      this.SetDisp(false, false);
      this.SetOperate(false);
      this.isDlgWinConceal_ = false;
      this.procCount_ = 0;
      this.SetTownType(TownType.None);
      this.SetSpotType(SpotType.None);
      this.shopID_ = null;
      this.selectItemID_ = null;
      this.selectItemID2_ = null;
      this.selectItemKey_ = null;
      this.selectItemKey2_ = null;
      this.selectItemEquip_ = null;
      this.selectItemEquip2_ = null;
      this.selectItemEquipsForDetail_ = new System.Collections.Generic.Stack<EquipmentData>();
      this.selectItemQuestsForDetail_ = new System.Collections.Generic.Stack<QuestData>();
      this.selectItemQuantity_ = 0;
      this.selectItemPrice_ = 0;
      this.selectItemComment_ = null;
      this.selectPropertyIndex_ = 0;
      this.selectPlayerForDetail_ = null;
      this.productID_ = null;
      this.selectScrollPos_ = UnityEngine.Vector2.zero;
      this.quantityScrollPos_ = UnityEngine.Vector2.zero;
      this.SetupDisp();
    }
    /// <summary>
    /// Stops the town BGM, then releases the keyboard, every widget and the navigation stacks.
    /// Afterwards scrollInfo_ is null, so Update must not run on this instance again; Start drops
    /// the reference right after calling Term.
    /// </summary>
    public virtual void Term()
    {
      // The current sequence must be a TownSeqObj, because a failed cast throws
      // InvalidCastException. The same cast is used wherever the town sequence is needed.
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      townSeqObj.PlayBGM(false);
      if (!(this.keyboard_ == null))
      {
        this.keyboard_.Terminate();
        this.keyboard_ = null;
      }
      // Widgets are released in the exact reverse of the ProcLoadCreate order. The dialog window
      // is handed back to DialogWindowMng instead of being PreDestroyed.
      this.DestroyTagParser();
      this.DestroyFollowProcess();
      this.DestroyDialogWindow();
      this.DestroyBg();
      this.DestroyQuestDisplay();
      this.DestroyItemDisplay();
      this.DestroySnapshotDisplay();
      this.DestroyOfferProperty();
      this.DestroyBidRange();
      this.DestroySubMenu();
      this.DestroyStockList();
      this.DestroyMenu();
      this.DestroyInventoryBanner();
      this.DestroyBanner();
      this.DestroyLog();
      this.selectItemQuestsForDetail_ = null;
      this.selectItemEquipsForDetail_ = null;
      this.prevStepsForQuestDetail_ = null;
      this.prevStepsForItemDetail_ = null;
      this.prevStepsForSnapshot_ = null;
      this.scrollInfo_ = null;
    }
    /// <summary>
    /// Forwards one flag to each existing widget. Unlike SetDisp and SetOperate, it applies no
    /// per-step filter and stores nothing, so a widget created later does not inherit the value.
    /// </summary>
    public virtual void SetUIEnable(bool isUIEnable)
    {
      if (!(this.banner_ == null))
      {
        this.banner_.SetUIEnable(isUIEnable);
      }
      if (!(this.invBanner_ == null))
      {
        this.invBanner_.SetUIEnable(isUIEnable);
      }
      if (!(this.menu_ == null))
      {
        this.menu_.SetUIEnable(isUIEnable);
      }
      if (!(this.stockList_ == null))
      {
        this.stockList_.SetUIEnable(isUIEnable);
      }
      if (!(this.subMenu_ == null))
      {
        this.subMenu_.SetUIEnable(isUIEnable);
      }
      if (this.bidRange_ != null)
      {
        this.bidRange_.SetUIEnable(isUIEnable);
      }
      if (this.offerProp_ != null)
      {
        this.offerProp_.SetUIEnable(isUIEnable);
      }
      if (!(this.snapshot_ == null))
      {
        this.snapshot_.SetUIEnable(isUIEnable);
      }
      if (!(this.itemDisp_ == null))
      {
        this.itemDisp_.SetUIEnable(isUIEnable);
      }
      if (!(this.questDisp_ == null))
      {
        this.questDisp_.SetUIEnable(isUIEnable);
      }
      if (!(this.bg_ == null))
      {
        this.bg_.SetUIEnable(isUIEnable);
      }
      if (!(this.log_ == null))
      {
        this.log_.SetUIEnable(isUIEnable);
      }
      if (!(this.dlgWin_ == null))
      {
        this.dlgWin_.SetUIEnable(isUIEnable);
      }
    }
    /// <summary>
    /// Uses the animated transition, with isImmediately false.
    /// </summary>
    public void SetDisp(bool isDisp)
    {
      this.SetDisp(isDisp, false);
    }
    /// <summary>
    /// Stores isDisp_ and shows each widget only when the current step also uses it. The log skips
    /// the step check and follows isDisp_ alone. The snapshot display also shows during
    /// Common_SnapshotPrepare. Start passes isImmediately true to hide a new scene without
    /// animation.
    /// </summary>
    public virtual void SetDisp(bool isDisp, bool isImmediately)
    {
      this.isDisp_ = isDisp;
      if (!(this.banner_ == null))
      {
        this.banner_.SetDisp(this.isDisp_ && this.IsBannerUse(), isImmediately);
      }
      if (!(this.invBanner_ == null))
      {
        this.invBanner_.SetDisp(this.isDisp_ && this.IsInventoryBannerUse(), isImmediately);
      }
      if (!(this.menu_ == null))
      {
        this.menu_.SetDisp(this.isDisp_ && this.IsMenuUse(), isImmediately);
      }
      if (!(this.stockList_ == null))
      {
        this.stockList_.SetDisp(this.isDisp_ && this.IsStockListUse(), isImmediately);
      }
      if (!(this.subMenu_ == null))
      {
        this.subMenu_.SetDisp(this.isDisp_ && this.IsSubMenuUse(), isImmediately);
      }
      if (this.bidRange_ != null)
      {
        this.bidRange_.SetDisp(this.isDisp_ && this.IsBidRangeUse(), isImmediately);
      }
      if (this.offerProp_ != null)
      {
        this.offerProp_.SetDisp(this.isDisp_ && this.IsOfferPropertyUse(), isImmediately);
      }
      if (!(this.snapshot_ == null))
      {
        this.snapshot_.SetDisp(this.isDisp_ && (this.IsSnapshotDisplayUse() || this.IsSnapshotDisplayPrepareUse()), isImmediately);
      }
      if (!(this.itemDisp_ == null))
      {
        this.itemDisp_.SetDisp(this.isDisp_ && this.IsItemDisplayUse(), isImmediately);
      }
      if (!(this.questDisp_ == null))
      {
        this.questDisp_.SetDisp(this.isDisp_ && this.IsQuestDisplayUse(), isImmediately);
      }
      if (!(this.bg_ == null))
      {
        this.bg_.SetDisp(this.isDisp_ && this.IsBgUse(), isImmediately);
      }
      if (!(this.log_ == null))
      {
        this.log_.SetDisp(this.isDisp_, isImmediately);
      }
      if (!(this.dlgWin_ == null))
      {
        this.dlgWin_.SetDisp(this.isDisp_ && this.IsDialogWindowUse(), isImmediately);
      }
    }
    /// <summary>
    /// Applies the same gating as SetDisp, but for input. The stock list has an extra rule: it
    /// loses input only when the dialog is still running and the step treats it as modal. In
    /// Common_GoldBuy with the buy dialog open, busy is true and modal is true, giving false. In
    /// TopMenu, modal is false, so the list stays operable.
    /// </summary>
    public virtual void SetOperate(bool isOperate)
    {
      this.isOperate_ = isOperate;
      if (!(this.banner_ == null))
      {
        this.banner_.SetOperate(this.isOperate_ && this.IsBannerUse());
      }
      if (!(this.invBanner_ == null))
      {
        this.invBanner_.SetOperate(this.isOperate_ && this.IsInventoryBannerUse());
      }
      if (!(this.menu_ == null))
      {
        this.menu_.SetOperate(this.isOperate_ && this.IsMenuUse());
      }
      if (!(this.stockList_ == null))
      {
        this.stockList_.SetOperate(this.isOperate_ && this.IsStockListUse() && (!this.IsDialogWindowBusy() || !this.IsDialogWindowUseModal()));
      }
      if (!(this.subMenu_ == null))
      {
        this.subMenu_.SetOperate(this.isOperate_ && this.IsSubMenuUse());
      }
      if (this.bidRange_ != null)
      {
        this.bidRange_.SetOperate(this.isOperate_ && this.IsBidRangeUse());
      }
      if (this.offerProp_ != null)
      {
        this.offerProp_.SetOperate(this.isOperate_ && this.IsOfferPropertyUse());
      }
      if (!(this.snapshot_ == null))
      {
        this.snapshot_.SetOperate(this.isOperate_ && (this.IsSnapshotDisplayUse() || this.IsSnapshotDisplayPrepareUse()));
      }
      if (!(this.itemDisp_ == null))
      {
        this.itemDisp_.SetOperate(this.isOperate_ && this.IsItemDisplayUse());
      }
      if (!(this.questDisp_ == null))
      {
        this.questDisp_.SetOperate(this.isOperate_ && this.IsQuestDisplayUse());
      }
      if (!(this.bg_ == null))
      {
        this.bg_.SetOperate(this.isOperate_ && this.IsBgUse());
      }
      if (!(this.log_ == null))
      {
        this.log_.SetOperate(this.isOperate_);
      }
      if (!(this.dlgWin_ == null))
      {
        this.dlgWin_.SetOperate(this.isOperate_ && this.IsDialogWindowUse());
      }
    }
    /// <summary>
    /// True in every state except None, including the whole time spent in Main.
    /// </summary>
    public bool IsBusy()
    {
      return this.state_ != ShopSceneBase.State.None;
    }
    /// <summary>
    /// Called on the current scene with a ref to it. When the spot type differs, the old scene is
    /// terminated and replaced by the subclass for that spot (a plain ShopSceneBase for a spot type
    /// not listed). When the spot type is the same, the existing instance is reused and re-initialised.
    /// </summary>
    public void Start(ref ShopSceneBase shopScene, TownType townType, SpotType spotType)
    {
      if (this.spotType_ != spotType)
      {
        shopScene.Term();
        shopScene = null;
        // Alchemist and Blacksmith share one subclass. Any unlisted spot gets the plain base
        // scene, whose ProcMain runs only the Common steps.
        switch (spotType)
        {
          case SpotType.Alchemist:
          case SpotType.Blacksmith:
            shopScene = new ShopSceneMake();
            break;
          case SpotType.GoodsShop:
            shopScene = new ShopSceneGoodsShop();
            break;
          case SpotType.Bazaar:
            shopScene = new ShopSceneBazaar();
            break;
          case SpotType.Bank:
            shopScene = new ShopSceneBank();
            break;
          case SpotType.Guild:
            shopScene = new ShopSceneGuild();
            break;
          case SpotType.Church:
            shopScene = new ShopSceneChurch();
            break;
          case SpotType.BulletinBoard:
            shopScene = new ShopSceneBoard();
            break;
          case SpotType.HidingShop:
            shopScene = new ShopSceneHidingShop();
            break;
          case SpotType.BattleCoinShop:
            shopScene = new ShopSceneBattleCoin();
            break;
          default:
            shopScene = new ShopSceneBase();
            break;
        }
      }
      if (shopScene != null)
      {
        shopScene.Init();
        shopScene.SetUIEnable(false);
        shopScene.SetDisp(false, true);
        shopScene.SetOperate(false);
      }
      // Init has just reset the spot type to None, so setting it again here is what lets the next
      // Start call compare against this spot. The banner and menu are also built from these values
      // during Load.
      shopScene.SetTownType(townType);
      shopScene.SetSpotType(spotType);
      // ProcStart runs on the next Update, and IsBusy turns true at once.
      shopScene.ChangeState(ShopSceneBase.State.Start);
    }
    /// <summary>
    /// Tears the scene down in one call instead of going through Leave. Widgets and the town_Common
    /// bundle are released, then the state passes through End and lands on None. No fade or BGM
    /// change happens on this path.
    /// </summary>
    public void End()
    {
      this.ProcUnload();
      this.ProcEnd();
      this.ChangeState(ShopSceneBase.State.None);
    }
    /// <summary>
    /// The stock list is rebuilt, keeping its mode, only while it shows one of the two guild quest
    /// lists. The quest display gets cleared and claimable flags for the quest on top of
    /// selectItemQuestsForDetail_. Both flags stay false when that stack is empty or the quest has
    /// no ID.
    /// </summary>
    public virtual void RefreshQuest()
    {
      if (!(this.stockList_ == null))
      {
        ShopStockList.Mode mode = this.stockList_.GetMode();
        if (mode == ShopStockList.Mode.Guild_QuestSelect_Current || mode == ShopStockList.Mode.Guild_QuestSelect_Cleared)
        {
          this.stockList_.SetupMode(mode, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
        }
      }
      if (!(this.questDisp_ == null))
      {
        QuestData questData = null;
        if (this.selectItemQuestsForDetail_.Count > 0)
        {
          questData = this.selectItemQuestsForDetail_.Peek();
        }
        bool isCleared = false;
        bool isRewardClaimable = false;
        if (questData != null && !string.IsNullOrEmpty(questData.ID))
        {
          isCleared = PlayerDataHelper.IsContainedInMyClearedQuests(questData.ID);
          isRewardClaimable = PlayerDataHelper.IsContainedInMyCompletedQuests(questData.ID);
        }
        this.questDisp_.SetCleared(isCleared);
        this.questDisp_.SetRewardClaimable(isRewardClaimable);
        this.questDisp_.Refresh();
      }
    }
    public void SetTownType(TownType townType)
    {
      this.townType_ = townType;
    }
    public void SetSpotType(SpotType spotType)
    {
      this.spotType_ = spotType;
    }
    protected void SetLogFront(bool isFront)
    {
      if (!(this.log_ == null))
      {
        this.log_.SetFront(isFront);
      }
    }
    /// <summary>
    /// Every state change restarts sub-step numbering, so each Proc handler begins at case 0.
    /// </summary>
    protected void ChangeState(ShopSceneBase.State state)
    {
      this.state_ = state;
      this.subStep_ = 0;
      this.subStepCount_ = 0;
    }
    protected void ChangeStep(ShopSceneBase.Step step)
    {
      this.step_ = step;
      this.subStep_ = 0;
      this.subStepCount_ = 0;
    }
    /// <summary>
    /// Moves within the current step and zeroes only the per-sub-step counter.
    /// </summary>
    protected void ChangeSubStep(int subStep)
    {
      this.subStep_ = subStep;
      this.subStepCount_ = 0;
    }
    /// <summary>
    /// Virtual hook called by the Common flows and the Return handler with the step to move to,
    /// often prevStep_ or a popped detail step. The base body's switch on the Common steps takes no
    /// action.
    /// </summary>
    protected virtual void SetupStep(ShopSceneBase.Step step)
    {
      switch (step)
      {
        case ShopSceneBase.Step.Common_GoldBuy:
        case ShopSceneBase.Step.Common_AddInventorySlot:
        case ShopSceneBase.Step.Common_AddInventorySlotByButton:
        case ShopSceneBase.Step.Common_ReduceTimeByButton:
        case ShopSceneBase.Step.Common_KeyBuy:
        case ShopSceneBase.Step.Common_ItemDetail:
        case ShopSceneBase.Step.Common_QuestDetail:
          break;
      }
    }
    /// <summary>
    /// Resolves the shop ID, resets to TopMenu, sets the fade ratio to -1 and requests the shared
    /// town_Common bundle. The scene waits in WaitLoad, whose handler does nothing, until the
    /// loader's callback switches to Load.
    /// </summary>
    protected virtual void ProcStart()
    {
      this.shopID_ = ShopDataHelper.GetShopID(this.townType_, this.spotType_);
      this.ChangeStep(ShopSceneBase.Step.TopMenu);
      FadeMng.GetInstance().SetFadeRatio(-1f);
      this.ChangeState(ShopSceneBase.State.WaitLoad);
      DataLoader.LoadAssetBundleIntoMemory("town_Common", delegate
      {
        this.ChangeState(ShopSceneBase.State.Load);
      });
    }
    /// <summary>
    /// Runs once after the bundle is in memory: it builds the widgets, starts the town BGM and
    /// moves to Enter. SetupDisp later in the same Update already finds the new widgets.
    /// </summary>
    protected virtual void ProcLoad()
    {
      this.ProcLoadCreate();
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      townSeqObj.PlayBGM(true);
      this.ChangeState(ShopSceneBase.State.Enter);
    }
    /// <summary>
    /// Each Create method destroys any existing instance of its widget before building a new one.
    /// ProcUnload and Term release the widgets in the reverse of this order.
    /// </summary>
    protected virtual void ProcLoadCreate()
    {
      this.CreateLog();
      this.CreateBanner();
      this.CreateInventoryBanner();
      this.CreateMenu();
      this.CreateStockList();
      this.CreateSubMenu();
      this.CreateBidRange();
      this.CreateOfferProperty();
      this.CreateSnapshotDisplay();
      this.CreateItemDisplay();
      this.CreateQuestDisplay();
      this.CreateBg();
      this.CreateDialogWindow();
      this.CreateFollowProcess();
      this.CreateTagParser();
    }
    /// <summary>
    /// Runs the Common steps during Main. Each flow is a numbered sub-step sequence that polls the
    /// dialog window or waits for a network callback. In the gold, key, slot and reduce-time flows,
    /// every exit calls stockList_.ResetAllDecide and SetupStep(prevStep_) to return to where the
    /// flow began.
    /// </summary>
    protected virtual void ProcMain()
    {
      switch (this.step_)
      {
        case ShopSceneBase.Step.Common_GoldBuy:
          switch (this.subStep_)
          {
            // Buying gold has no confirm of its own and goes straight to the billing band at 10.
            case 0:
              this.ChangeSubStep(10);
              break;
            case 10:
            {
              // With a non-empty product list, the buy-gold dialog opens and sub-step 11 polls it.
              // With no products, a warning naming the billing platform is logged and the flow
              // returns to prevStep_ without showing any dialog.
              System.Collections.Generic.List<string> productList = BillingServiceLocator.GetService().GetProductList();
              if (productList != null && productList.Count > 0)
              {
                FollowUty.StartBuyGoldConfirmDialog(this.dlgWin_);
                this.ChangeSubStep(11);
              }
              else
              {
                solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              }
              break;
            }
            case 11:
              // Polled on each call until the dialog ends. A null or empty product ID returns to
              // prevStep_; any other ID moves to 20 to purchase.
              if (this.dlgWin_.IsDialogEnd())
              {
                this.productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(this.dlgWin_);
                if (!string.IsNullOrEmpty(this.productID_))
                {
                  this.ChangeSubStep(20);
                }
                else
                {
                  this.stockList_.ResetAllDecide();
                  this.SetupStep(this.prevStep_);
                }
              }
              break;
            case 20:
              // The flow returns right after Purchase is called and does not wait on its outcome
              // here.
              BillingServiceLocator.GetService().Purchase(this.productID_);
              this.stockList_.ResetAllDecide();
              this.SetupStep(this.prevStep_);
              break;
          }
          break;
        // Adds inventory slots from the shop. The confirm dialog comes first (0–1). After Decide,
        // at least 100 gold leads to the network request (30–41), and less leads to the billing
        // offer (10–20). For example, with 80 gold a Decide goes to 10; with 150 gold it goes to
        // 30.
        case ShopSceneBase.Step.Common_AddInventorySlot:
          switch (this.subStep_)
          {
            case 0:
              // false selects the GoodsShop title key for this confirm dialog.
              this.StartAddSlotConfirmDialog(false);
              this.ChangeSubStep(1);
              break;
            case 1:
              if (this.dlgWin_.IsDialogEnd())
              {
                if (this.dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
                {
                  if (InventoryData.Inventory.Gold >= 100)
                  {
                    this.ChangeSubStep(30);
                  }
                  else
                  {
                    this.ChangeSubStep(10);
                  }
                }
                else
                {
                  this.stockList_.ResetAllDecide();
                  this.SetupStep(this.prevStep_);
                }
              }
              break;
            case 10:
            {
              System.Collections.Generic.List<string> productList2 = BillingServiceLocator.GetService().GetProductList();
              if (productList2 != null && productList2.Count > 0)
              {
                FollowUty.StartBuyGoldConfirmDialog(this.dlgWin_);
                this.ChangeSubStep(11);
              }
              else
              {
                solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              }
              break;
            }
            case 11:
              if (this.dlgWin_.IsDialogEnd())
              {
                this.productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(this.dlgWin_);
                if (!string.IsNullOrEmpty(this.productID_))
                {
                  this.ChangeSubStep(20);
                }
                else
                {
                  this.stockList_.ResetAllDecide();
                  this.SetupStep(this.prevStep_);
                }
              }
              break;
            case 20:
              BillingServiceLocator.GetService().Purchase(this.productID_);
              this.stockList_.ResetAllDecide();
              this.SetupStep(this.prevStep_);
              break;
            case 30:
            {
              // Passes 5, the number shown as preset 0 in the confirm text. The reply callback
              // copies slot count and gold from the response when present, rebuilds the town
              // inventory list and moves to the notice at 40. An error returns to prevStep_
              // without a notice.
              NetRequest addSlotsRequest = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, 5);
              addSlotsRequest.Block = true;
              addSlotsRequest.Callback += delegate(System.Collections.Generic.IDictionary<string, object> response)
              {
                // Each field is applied only when it is present and non-null. Values go through
                // ToString and Convert.ToInt32, so a numeric string or a boxed number both parse,
                // and a non-numeric value throws inside the callback.
                if (response.ContainsKey("size") && response["size"] != null)
                {
                    InventoryData.Inventory.SlotNum = System.Convert.ToInt32(response["size"].ToString());
                }
                if (response.ContainsKey("gold") && response["gold"] != null)
                {
                    InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
                }
                TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                townSeqObj.SetupInventoryList();
                this.ChangeSubStep(40);
              };
              addSlotsRequest.ErrorCallback += delegate(System.Collections.Generic.IDictionary<string, object> response)
              {
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              };
              NetServiceLocator.GetService().SendRequest(addSlotsRequest);
              // Sub-step 31 does nothing, and the scene idles there until a callback changes the
              // sub-step. Return ignores 31 for this step, so the request cannot be abandoned from
              // the UI.
              this.ChangeSubStep(31);
              break;
            }
            case 31:
              break;
            case 40:
              // The notice reads InventoryData.Inventory.SlotNum, which the callback has already
              // updated, so it shows the new total.
              this.StartAddSlotNotifyDialog();
              this.ChangeSubStep(41);
              break;
            case 41:
              if (this.dlgWin_.IsDialogEnd())
              {
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              }
              break;
          }
          break;
        // Variant started from a button. Gold is checked before any dialog, and the confirm
        // (30–31) appears only with enough gold. The network (40–41) and notice (50–51) bands sit
        // 10 higher than in Common_AddInventorySlot. With 120 gold the path is 0, 30, 31, 40, 41,
        // 50, 51; with 60 gold it is 0, 10, 11, 20.
        case ShopSceneBase.Step.Common_AddInventorySlotByButton:
          switch (this.subStep_)
          {
            case 0:
              if (InventoryData.Inventory.Gold >= 100)
              {
                this.ChangeSubStep(30);
              }
              else
              {
                this.ChangeSubStep(10);
              }
              break;
            case 10:
            {
              System.Collections.Generic.List<string> productList3 = BillingServiceLocator.GetService().GetProductList();
              if (productList3 != null && productList3.Count > 0)
              {
                FollowUty.StartBuyGoldConfirmDialog(this.dlgWin_);
                this.ChangeSubStep(11);
              }
              else
              {
                solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              }
              break;
            }
            case 11:
              if (this.dlgWin_.IsDialogEnd())
              {
                this.productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(this.dlgWin_);
                if (!string.IsNullOrEmpty(this.productID_))
                {
                  this.ChangeSubStep(20);
                }
                else
                {
                  this.stockList_.ResetAllDecide();
                  this.SetupStep(this.prevStep_);
                }
              }
              break;
            case 20:
              BillingServiceLocator.GetService().Purchase(this.productID_);
              this.stockList_.ResetAllDecide();
              this.SetupStep(this.prevStep_);
              break;
            case 30:
              // true selects the Inventory title key for this confirm dialog.
              this.StartAddSlotConfirmDialog(true);
              this.ChangeSubStep(31);
              break;
            case 31:
              if (this.dlgWin_.IsDialogEnd())
              {
                if (this.dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
                {
                  this.ChangeSubStep(40);
                }
                else
                {
                  this.stockList_.ResetAllDecide();
                  this.SetupStep(this.prevStep_);
                }
              }
              break;
            case 40:
            {
              // Same request and reply handling as Common_AddInventorySlot, except that success
              // leads to sub-step 50.
              NetRequest addSlotsRequest = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, 5);
              addSlotsRequest.Block = true;
              addSlotsRequest.Callback += delegate(System.Collections.Generic.IDictionary<string, object> response)
              {
                if (response.ContainsKey("size") && response["size"] != null)
                {
                    InventoryData.Inventory.SlotNum = System.Convert.ToInt32(response["size"].ToString());
                }
                if (response.ContainsKey("gold") && response["gold"] != null)
                {
                    InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
                }
                TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                townSeqObj.SetupInventoryList();
                this.ChangeSubStep(50);
              };
              addSlotsRequest.ErrorCallback += delegate(System.Collections.Generic.IDictionary<string, object> response)
              {
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              };
              NetServiceLocator.GetService().SendRequest(addSlotsRequest);
              this.ChangeSubStep(41);
              break;
            }
            case 41:
              break;
            case 50:
              this.StartAddSlotNotifyDialog();
              this.ChangeSubStep(51);
              break;
            case 51:
              if (this.dlgWin_.IsDialogEnd())
              {
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              }
              break;
          }
          break;
        // Shortens a running synthesis for gold. The 50 here is both the gate and the cost
        // StartReduceTimeConfirmDialog shows. The sub-step bands match
        // Common_AddInventorySlotByButton.
        case ShopSceneBase.Step.Common_ReduceTimeByButton:
          switch (this.subStep_)
          {
            case 0:
              if (InventoryData.Inventory.Gold >= 50)
              {
                this.ChangeSubStep(30);
              }
              else
              {
                this.ChangeSubStep(10);
              }
              break;
            case 10:
            {
              System.Collections.Generic.List<string> productList4 = BillingServiceLocator.GetService().GetProductList();
              if (productList4 != null && productList4.Count > 0)
              {
                FollowUty.StartBuyGoldConfirmDialog(this.dlgWin_);
                this.ChangeSubStep(11);
              }
              else
              {
                solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              }
              break;
            }
            case 11:
              if (this.dlgWin_.IsDialogEnd())
              {
                this.productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(this.dlgWin_);
                if (!string.IsNullOrEmpty(this.productID_))
                {
                  this.ChangeSubStep(20);
                }
                else
                {
                  this.stockList_.ResetAllDecide();
                  this.SetupStep(this.prevStep_);
                }
              }
              break;
            case 20:
              BillingServiceLocator.GetService().Purchase(this.productID_);
              this.stockList_.ResetAllDecide();
              this.SetupStep(this.prevStep_);
              break;
            case 30:
              this.StartReduceTimeConfirmDialog();
              this.ChangeSubStep(31);
              break;
            case 31:
              if (this.dlgWin_.IsDialogEnd())
              {
                if (this.dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
                {
                  this.ChangeSubStep(40);
                }
                else
                {
                  this.stockList_.ResetAllDecide();
                  this.SetupStep(this.prevStep_);
                }
              }
              break;
            case 40:
            {
              // The slot is named by shopID_, selectSynthType_ and selectSlotIndex_, which must be
              // set before this step is entered. The trailing 1 matches reduceCount in the confirm
              // text.
              NetRequest reduceTimeRequest = NetRequestFactory.BuildReduceSynthesisTimeRequest(GameSave.PlayerID, ShopDataHelper.GetSlotID(this.shopID_, this.selectSynthType_, this.selectSlotIndex_), 1);
              reduceTimeRequest.Block = true;
              reduceTimeRequest.Callback += delegate(System.Collections.Generic.IDictionary<string, object> response)
              {
                if (response.ContainsKey("gold") && response["gold"] != null)
                {
                    InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
                }
                // The returned result dictionary replaces or adds this slot's entry in
                // SynthesisResults. A completion notification is then scheduled at the result's
                // endTime with its resultID. Both keys are read without checks, so a result must
                // carry them.
                if (response.ContainsKey("result") && response["result"] != null)
                {
                  string slotID = ShopDataHelper.GetSlotID(this.shopID_, this.selectSynthType_, this.selectSlotIndex_);
                  if (InventoryData.Inventory.SynthesisResults.ContainsKey(slotID))
                  {
                    InventoryData.Inventory.SynthesisResults[slotID] = (response["result"] as System.Collections.Generic.Dictionary<string, object>);
                  }
                  else
                  {
                    InventoryData.Inventory.SynthesisResults.Add(slotID, response["result"] as System.Collections.Generic.Dictionary<string, object>);
                  }
                  string currentLocation = TownData.Town.CurrentLocation;
                  System.DateTime notifyAtEpoch = TimelineDataHelper.GetDateTimeByNetString((response["result"] as System.Collections.Generic.Dictionary<string, object>)["endTime"].ToString());
                  NotificationServiceLocator.GetService().SynthesisComplete(currentLocation, this.selectSynthType_, (response["result"] as System.Collections.Generic.Dictionary<string, object>)["resultID"].ToString(), notifyAtEpoch);
                }
                // Reached whether or not a result came back. The notice at 50 then reads the
                // slot's state.
                this.ChangeSubStep(50);
              };
              reduceTimeRequest.ErrorCallback += delegate(System.Collections.Generic.IDictionary<string, object> response)
              {
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              };
              NetServiceLocator.GetService().SendRequest(reduceTimeRequest);
              this.ChangeSubStep(41);
              break;
            }
            case 41:
              break;
            case 50:
              this.StartReduceTimeNotifyDialog();
              this.ChangeSubStep(51);
              break;
            case 51:
              if (this.dlgWin_.IsDialogEnd())
              {
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              }
              break;
          }
          break;
        // Same shape as Common_GoldBuy, but it uses the key dialog and the key product lookup from
        // FollowUty.
        case ShopSceneBase.Step.Common_KeyBuy:
          switch (this.subStep_)
          {
            case 0:
              this.ChangeSubStep(10);
              break;
            case 10:
            {
              System.Collections.Generic.List<string> productList5 = BillingServiceLocator.GetService().GetProductList();
              if (productList5 != null && productList5.Count > 0)
              {
                FollowUty.StartBuyKeyConfirmDialog(this.dlgWin_);
                this.ChangeSubStep(11);
              }
              else
              {
                solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                this.stockList_.ResetAllDecide();
                this.SetupStep(this.prevStep_);
              }
              break;
            }
            case 11:
              if (this.dlgWin_.IsDialogEnd())
              {
                this.productID_ = FollowUty.GetBuyKeyConfirmDialogResultProductID(this.dlgWin_);
                if (!string.IsNullOrEmpty(this.productID_))
                {
                  this.ChangeSubStep(20);
                }
                else
                {
                  this.stockList_.ResetAllDecide();
                  this.SetupStep(this.prevStep_);
                }
              }
              break;
            case 20:
              BillingServiceLocator.GetService().Purchase(this.productID_);
              this.stockList_.ResetAllDecide();
              this.SetupStep(this.prevStep_);
              break;
          }
          break;
        // Loads the selected player's snapshot before moving to Common_Snapshot. The entering code
        // must first push a return step onto prevStepsForSnapshot_, because a missing player ID or
        // a failed request pops it, and Stack.Pop throws on an empty stack.
        case ShopSceneBase.Step.Common_SnapshotPrepare:
          switch (this.subStep_)
          {
            case 0:
              if (this.selectPlayerForDetail_ != null && !string.IsNullOrEmpty(this.selectPlayerForDetail_.PlayerID))
              {
                // This partial fade is undone by fading back to 0, either at sub-step 10 or in the
                // error handler.
                FadeMng.GetInstance().StartFade(-0.5f, 8);
                NetRequest snapshotsRequest;
                // A known snapshot key requests exactly that snapshot. Otherwise the request goes
                // by player ID, and the key that comes back is adopted below.
                if (!string.IsNullOrEmpty(this.selectSnapshotKey_))
                {
                  System.Collections.Generic.List<string> keyList = new System.Collections.Generic.List<string>
                  {
                    this.selectSnapshotKey_
                  };
                  snapshotsRequest = NetRequestFactory.BuildGetSnapshotsRequest(keyList, null);
                }
                else
                {
                  System.Collections.Generic.List<string> playerIdList = new System.Collections.Generic.List<string>
                  {
                    this.selectPlayerForDetail_.PlayerID
                  };
                  snapshotsRequest = NetRequestFactory.BuildGetSnapshotsRequest(null, playerIdList);
                }
                snapshotsRequest.Block = true;
                snapshotsRequest.Callback += delegate(System.Collections.Generic.IDictionary<string, object> response)
                {
                  // The response maps player IDs to lists of snapshot dictionaries. Lists or
                  // entries of any other shape are skipped.
                  System.Collections.IDictionary snapshotsByPlayerID = response["snapshots"] as System.Collections.IDictionary;
                  if (snapshotsByPlayerID != null)
                  {
                    foreach (string playerID in snapshotsByPlayerID.Keys)
                    {
                      System.Collections.Generic.List<object> snapshotList = snapshotsByPlayerID[playerID] as System.Collections.Generic.List<object>;
                      if (snapshotList == null)
                      {
                        continue;
                      }
                      foreach (object snapshotEntry in snapshotList)
                      {
                        System.Collections.Generic.IDictionary<string, object> snapshotDict = snapshotEntry as System.Collections.Generic.IDictionary<string, object>;
                        if (snapshotDict == null)
                        {
                          continue;
                        }
                        string snapshotKey = snapshotDict["key"].ToString();
                        // When the request was by key, the reply is asserted to carry that key. A
                        // different owner ID is only logged as a warning, and processing continues
                        // with the received ID.
                        if (!string.IsNullOrEmpty(this.selectSnapshotKey_))
                        {
                          solritor.Debug.AssertMsg(snapshotKey == this.selectSnapshotKey_, null);
                          if (playerID != this.selectPlayerForDetail_.PlayerID)
                          {
                            solritor.Debug.Warning(string.Concat(new string[]
                            {
                              "TimelineScene: player \"",
                              this.selectPlayerForDetail_.PlayerID,
                              "\" expected but \"",
                              playerID,
                              "\" received, probably old timeline data"
                            }));
                          }
                        }
                        // Reuses the timeline's PlayerData for this ID and key when one exists,
                        // otherwise builds a new one. It then overwrites the data from the
                        // snapshot and adds it back to TimelinePlayers.
                        PlayerData playerData = PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(playerID, snapshotKey, false, false);
                        if (playerData == null)
                        {
                          playerData = new PlayerData();
                        }
                        PlayerDataHelper.ParseToPlayer(snapshotDict, playerData);
                        playerData.SnapshotKey = snapshotKey;
                        playerData.SnapshotReceived = true;
                        PlayerMng.GetInstance().TimelinePlayers.AddPlayer(playerData, false);
                        // Face data held by the previous selection is carried over when the new
                        // data has none.
                        if (!playerData.FaceDataReceived && this.selectPlayerForDetail_.FaceDataReceived)
                        {
                          playerData.FaceData = this.selectPlayerForDetail_.FaceData;
                          playerData.FaceDataReceived = true;
                        }
                        // If the reply holds several snapshots, the last one parsed ends up
                        // selected, and a best friend ID on it triggers a request for that player
                        // as well.
                        this.selectPlayerForDetail_ = playerData;
                        this.selectSnapshotKey_ = snapshotKey;
                        if (!string.IsNullOrEmpty(playerData.BestFriendID))
                        {
                          TimelineDataHelper.RegisterAndRequestPlayersForBestFriend(new System.Collections.Generic.List<string>
                          {
                            playerData.BestFriendID
                          });
                        }
                      }
                    }
                  }
                  // The callback moves on to 10 even when no snapshot was returned. A failed
                  // request restores the fade and returns to the step that pushed this flow.
                  this.ChangeSubStep(10);
                };
                snapshotsRequest.ErrorCallback += delegate(System.Collections.Generic.IDictionary<string, object> response)
                {
                  FadeMng.GetInstance().StartFade(0f, 8);
                  this.SetupStep(this.prevStepsForSnapshot_.Pop());
                };
                NetServiceLocator.GetService().SendRequest(snapshotsRequest);
                // Sub-step 1 waits for the callback, which moves to 10 when the request succeeds.
                this.ChangeSubStep(1);
              }
              else
              {
                this.SetupStep(this.prevStepsForSnapshot_.Pop());
              }
              break;
            case 1:
              break;
            case 10:
              FadeMng.GetInstance().StartFade(0f, 8);
              this.SetupStep(ShopSceneBase.Step.Common_Snapshot);
              break;
          }
          break;
      }
      this.subStepCount_++;
    }
    /// <summary>
    /// Fills dialog preset 0 with the selected item's name and preset 1 with selectItemQuantity_.
    /// An EquipmentData selection supplies its own display name. Otherwise the ID is tested as
    /// equipment (text key MES_Equip_ plus the ID), then consumable, ingredient or accessory (MES_
    /// plus the ID). An ID matching none of these leaves the name empty.
    /// </summary>
    protected virtual void SetupConfirmDialogPresetText()
    {
      string itemName = string.Empty;
      if (this.selectItemEquip_ != null)
      {
        itemName = this.selectItemEquip_.GetDispName();
      }
      else
      {
        TextObj textObj = null;
        if (EquipmentItemData.IsValidID(this.selectItemID_))
        {
          textObj = TextMng.GetTextObj("MES_Equip_" + this.selectItemID_);
        }
        else if (ConsumableItemData.IsValidID(this.selectItemID_))
        {
          textObj = TextMng.GetTextObj("MES_" + this.selectItemID_);
        }
        else if (IngredientItemData.IsValidID(this.selectItemID_))
        {
          textObj = TextMng.GetTextObj("MES_" + this.selectItemID_);
        }
        else if (AccessoryItemData.IsValidID(this.selectItemID_))
        {
          textObj = TextMng.GetTextObj("MES_" + this.selectItemID_);
        }
        if (textObj != null)
        {
          itemName = textObj.GetDispText(0);
        }
      }
      this.dlgWin_.SetPresetText(0, itemName);
      this.dlgWin_.SetPresetText(1, this.selectItemQuantity_.ToString());
    }
    /// <summary>
    /// Dispatches one lifecycle handler per call. None has no case, so an idle scene only refreshes
    /// its display.
    /// </summary>
    private void ProcState()
    {
      switch (this.state_)
      {
        case ShopSceneBase.State.Start:
          this.ProcStart();
          break;
        case ShopSceneBase.State.WaitLoad:
          this.ProcWaitLoad();
          break;
        case ShopSceneBase.State.Load:
          this.ProcLoad();
          break;
        case ShopSceneBase.State.Enter:
          this.ProcEnter();
          break;
        case ShopSceneBase.State.Main:
          this.ProcMain();
          break;
        case ShopSceneBase.State.Leave:
          this.ProcLeave();
          break;
        case ShopSceneBase.State.Unload:
          this.ProcUnload();
          break;
        case ShopSceneBase.State.End:
          this.ProcEnd();
          break;
      }
    }
    private void ProcFollow()
    {
      if (this.followProc_ != null)
      {
        this.followProc_.Update();
      }
    }
    /// <summary>
    /// WaitLoad ends only when the asset loader's callback, set in ProcStart, switches the state to
    /// Load.
    /// </summary>
    private void ProcWaitLoad()
    {
    }
    /// <summary>
    /// Starts the fade-in, except at the HidingShop spot, and enters Main in the same call without
    /// waiting for the fade to finish.
    /// </summary>
    private void ProcEnter()
    {
      switch (this.subStep_)
      {
        case 0:
          if (this.spotType_ != SpotType.HidingShop)
          {
            FadeMng.GetInstance().StartFade(0f, 8);
          }
          this.ChangeState(ShopSceneBase.State.Main);
          break;
        case 1:
          if (!FadeMng.GetInstance().IsFading())
          {
            this.ChangeState(ShopSceneBase.State.Main);
          }
          break;
      }
    }
    /// <summary>
    /// Fades out and stops the town BGM. It then stays at sub-step 1 until FadeMng reports no fade
    /// running, and at that point asks the sequence to return to the town at TownData's current
    /// location.
    /// </summary>
    private void ProcLeave()
    {
      switch (this.subStep_)
      {
        case 0:
          FadeMng.GetInstance().StartFade(-1f, 16);
          TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
          townSeqObj.PlayBGM(false);
          this.ChangeSubStep(1);
          break;
        case 1:
          if (!FadeMng.GetInstance().IsFading())
          {
            TownSeqObj townSeqObj2 = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
            townSeqObj2.ChangeToTown(TownData.Town.CurrentLocation);
          }
          break;
      }
    }
    /// <summary>
    /// Releases the widgets, unloads the town_Common bundle requested in ProcStart and moves to
    /// End. ProcEnd then sets None, on the next Update or at once when End() calls it.
    /// </summary>
    protected virtual void ProcUnload()
    {
      this.DestroyTagParser();
      this.DestroyFollowProcess();
      this.DestroyDialogWindow();
      this.DestroyBg();
      this.DestroyQuestDisplay();
      this.DestroyItemDisplay();
      this.DestroySnapshotDisplay();
      this.DestroyOfferProperty();
      this.DestroySubMenu();
      this.DestroyStockList();
      this.DestroyMenu();
      this.DestroyInventoryBanner();
      this.DestroyBanner();
      this.DestroyLog();
      DataLoader.UnloadAssetBundleFromMemory("town_Common", false);
      this.ChangeState(ShopSceneBase.State.End);
    }
    private void ProcEnd()
    {
      this.ChangeState(ShopSceneBase.State.None);
    }
    /// <summary>
    /// Acts only on Return. A running follow process takes priority and is cancelled alone.
    /// Otherwise Return cancels a paid Common flow only in its dialog sub-steps, before any network
    /// request is sent. It also backs out of the snapshot, item and quest detail screens by popping
    /// their stacks. Other steps and sub-steps ignore Return.
    /// </summary>
    public virtual void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
    {
      if (id != HomeNaviBar.BTN_ID.RETURN)
      {
        return;
      }
      if (this.followProc_.IsFollowProcess())
      {
        this.followProc_.CancelFollowProcess();
        return;
      }
      switch (this.step_)
      {
        case ShopSceneBase.Step.Common_GoldBuy:
        case ShopSceneBase.Step.Common_KeyBuy:
          // Only the billing band can be cancelled here; sub-step 20 lasts a single call before
          // the flow returns on its own.
          if (this.subStep_ == 10 || this.subStep_ == 11)
          {
            this.stockList_.ResetAllDecide();
            this.dlgWin_.CancelDialog();
            this.SetupStep(this.prevStep_);
            return;
          }
          break;
        case ShopSceneBase.Step.Common_AddInventorySlot:
          if (this.subStep_ == 0 || this.subStep_ == 1 || this.subStep_ == 10 || this.subStep_ == 11)
          {
            this.stockList_.ResetAllDecide();
            this.dlgWin_.CancelDialog();
            this.SetupStep(this.prevStep_);
            return;
          }
          break;
        case ShopSceneBase.Step.Common_AddInventorySlotByButton:
        case ShopSceneBase.Step.Common_ReduceTimeByButton:
        case ShopSceneBase.Step.Bazaar_AddOfferSlotByButton:
          if (this.subStep_ == 10 || this.subStep_ == 11 || this.subStep_ == 30 || this.subStep_ == 31)
          {
            this.stockList_.ResetAllDecide();
            this.dlgWin_.CancelDialog();
            this.SetupStep(this.prevStep_);
            return;
          }
          break;
        case ShopSceneBase.Step.Common_Snapshot:
          // A ranking view inside the snapshot backs out to the snapshot first, so a second Return
          // is needed to leave the step.
          if (this.snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking)
          {
            this.snapshot_.ChangeState(TimelineSnapshotDisplay.State.Snapshot);
            return;
          }
          if (this.prevStepsForSnapshot_.Count > 0)
          {
            this.SetupStep(this.prevStepsForSnapshot_.Pop());
            return;
          }
          break;
        case ShopSceneBase.Step.Common_ItemDetail:
          // The equipment and step stacks are popped as a pair. With an empty step stack, the
          // scene stays on item detail.
          if (this.selectItemEquipsForDetail_.Count > 0)
          {
            this.selectItemEquipsForDetail_.Pop();
          }
          if (this.prevStepsForItemDetail_.Count > 0)
          {
            this.SetupStep(this.prevStepsForItemDetail_.Pop());
            return;
          }
          break;
        case ShopSceneBase.Step.Common_QuestDetail:
          if (this.selectItemQuestsForDetail_.Count > 0)
          {
            this.selectItemQuestsForDetail_.Pop();
          }
          if (this.prevStepsForQuestDetail_.Count > 0)
          {
            this.SetupStep(this.prevStepsForQuestDetail_.Pop());
          }
          break;
      }
    }
    /// <summary>
    /// Builds the yes/no add-slot confirm with an Important-styled Yes button. The parser's presets
    /// are 5, the number sent in the request, and 100, the gold gate checked in ProcMain. The text
    /// stays accurate only while these match those two places.
    /// </summary>
    private void StartAddSlotConfirmDialog(bool isByButton)
    {
      this.parser_.SetPresetText(0, 5.ToString());
      this.parser_.SetPresetText(1, 100.ToString());
      string confirmText = this.parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0));
      DialogYesNoParam dialogYesNoParam = new DialogYesNoParam(confirmText, (string)null);
      dialogYesNoParam.yesButtonType = GameConst.CommonButtonType.Important;
      DialogWindow.DlgType dialogType = DialogWindow.DlgType.YesNo;
      string titleTextKey = (!isByButton) ? "MES_GoodsShop_Confirm_AddSlot" : "MES_Inventory_Confirm_AddSlot";
      // Same layout as the other three dialog starters: full width, at y -400, bottom tail hidden,
      // in front, opaque and entering upward.
      this.dlgWin_.SetFullWidth(true);
      this.dlgWin_.StartDialog(dialogType, titleTextKey, dialogYesNoParam, null, null, string.Empty, string.Empty, 0, 0, true, true);
      this.dlgWin_.SetPos(new UnityEngine.Vector3(0f, -400f, 0f));
      this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      this.dlgWin_.SetTailDisp(false);
      this.dlgWin_.SetForefront(true);
      this.dlgWin_.SetTransparent(false);
      this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }
    /// <summary>
    /// OK notice whose preset 0 is the slot total, already updated from the server reply.
    /// </summary>
    private void StartAddSlotNotifyDialog()
    {
      this.dlgWin_.SetPresetText(0, InventoryData.Inventory.SlotNum.ToString());
      DialogWindow.DlgType dialogType = DialogWindow.DlgType.OK;
      string titleTextKey = "MES_Inventory_Notify_AddSlot";
      this.dlgWin_.SetFullWidth(true);
      this.dlgWin_.StartDialog(dialogType, titleTextKey, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
      this.dlgWin_.SetPos(new UnityEngine.Vector3(0f, -400f, 0f));
      this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      this.dlgWin_.SetTailDisp(false);
      this.dlgWin_.SetForefront(true);
      this.dlgWin_.SetTransparent(false);
      this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }
    /// <summary>
    /// goldCost has to follow the 50-gold gate in ProcMain and reduceCount the 1 sent in the
    /// request, or the confirm text disagrees with what happens.
    /// </summary>
    private void StartReduceTimeConfirmDialog()
    {
      int reduceCount = 1;
      int goldCost = 50;
      this.parser_.SetPresetText(0, reduceCount.ToString());
      this.parser_.SetPresetText(1, goldCost.ToString());
      string confirmText = this.parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_ReduceTime").GetDispText(0));
      DialogYesNoParam dialogYesNoParam = new DialogYesNoParam(confirmText, (string)null);
      dialogYesNoParam.yesButtonType = GameConst.CommonButtonType.Important;
      DialogWindow.DlgType dialogType = DialogWindow.DlgType.YesNo;
      string titleTextKey = "MES_Blacksmith_Confirm_ReduceTime";
      this.dlgWin_.SetFullWidth(true);
      this.dlgWin_.StartDialog(dialogType, titleTextKey, dialogYesNoParam, null, null, string.Empty, string.Empty, 0, 0, true, true);
      this.dlgWin_.SetPos(new UnityEngine.Vector3(0f, -400f, 0f));
      this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      this.dlgWin_.SetTailDisp(false);
      this.dlgWin_.SetForefront(true);
      this.dlgWin_.SetTransparent(false);
      this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }
    /// <summary>
    /// The title depends on the slot state after the request. Processed when the slot has finished;
    /// otherwise the processing title, with preset 0 showing the time left until the slot's end
    /// time.
    /// </summary>
    private void StartReduceTimeNotifyDialog()
    {
      DialogWindow.DlgType dialogType = DialogWindow.DlgType.OK;
      string titleTextKey;
      if (ShopDataHelper.GetShopSlotSynthesisState(this.townType_, this.spotType_, this.selectSynthType_, this.selectSlotIndex_) == SynthesisState.Processed)
      {
        titleTextKey = "MES_Blacksmith_Notify_ReduceTime_Processed";
      }
      else
      {
        titleTextKey = "MES_Blacksmith_Notify_ReduceTime_Processing";
        System.DateTime shopSlotSynthesisEndDateTime = ShopDataHelper.GetShopSlotSynthesisEndDateTime(this.townType_, this.spotType_, this.selectSynthType_, this.selectSlotIndex_);
        this.dlgWin_.SetPresetText(0, TimelineDataHelper.GetTimeLeftString(shopSlotSynthesisEndDateTime));
      }
      this.dlgWin_.SetFullWidth(true);
      this.dlgWin_.StartDialog(dialogType, titleTextKey, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
      this.dlgWin_.SetPos(new UnityEngine.Vector3(0f, -400f, 0f));
      this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      this.dlgWin_.SetTailDisp(false);
      this.dlgWin_.SetForefront(true);
      this.dlgWin_.SetTransparent(false);
      this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }
    public bool IsSnapshotViewing()
    {
      return this.step_ == ShopSceneBase.Step.Common_Snapshot;
    }
    public bool IsSnapshotPlayerFollowing()
    {
      return this.IsSnapshotViewing() && this.selectPlayerForDetail_ != null && FollowUty.IsPlayerFollowing(this.selectPlayerForDetail_);
    }
    public bool IsSnapshotPlayerFollowable()
    {
      return this.IsSnapshotViewing() && this.selectPlayerForDetail_ != null && this.followProc_ != null && this.followProc_.IsFollowSettable() && FollowUty.IsPlayerFollowable(this.selectPlayerForDetail_);
    }
    /// <summary>
    /// Relies on snapshot_ existing whenever step_ is Common_Snapshot.
    /// </summary>
    public bool IsRankingDetailViewing()
    {
      return this.step_ == ShopSceneBase.Step.Common_Snapshot && this.snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking;
    }
    public bool IsItemDetailViewing()
    {
      return this.step_ == ShopSceneBase.Step.Common_ItemDetail;
    }
    /// <summary>
    /// True only in item detail when the top equipment entry has a valid ID. An empty stack gives
    /// false.
    /// </summary>
    public bool IsItemDetailEquipmentViewing()
    {
      if (this.IsItemDetailViewing())
      {
        EquipmentData equipmentData = null;
        if (this.selectItemEquipsForDetail_.Count > 0)
        {
          equipmentData = this.selectItemEquipsForDetail_.Peek();
        }
        return equipmentData != null && equipmentData.IsValidID();
      }
      return false;
    }
    /// <summary>
    /// Needs item detail, a top equipment entry with a SellerID, and the seller found by both
    /// PlayerMng lookups, one with flags true, false and one with false, true.
    /// </summary>
    public bool IsItemDetailBazaarSellerViewable()
    {
      if (this.IsItemDetailViewing())
      {
        EquipmentData equipmentData = null;
        if (this.selectItemEquipsForDetail_.Count > 0)
        {
          equipmentData = this.selectItemEquipsForDetail_.Peek();
        }
        if (equipmentData != null && !string.IsNullOrEmpty(equipmentData.SellerID))
        {
          return PlayerMng.GetInstance().SearchPlayerByPlayerID(equipmentData.SellerID, string.Empty, true, false) != null && PlayerMng.GetInstance().SearchPlayerByPlayerID(equipmentData.SellerID, string.Empty, false, true) != null;
        }
      }
      return false;
    }
    protected bool IsLogExist()
    {
      return !(this.log_ == null) && this.log_.IsLogTimelineExist();
    }
    public virtual bool IsCommandViewing()
    {
      return this.state_ == ShopSceneBase.State.Main;
    }
    /// <summary>
    /// Default answers for shop-specific screens: the base scene reports none of them as viewing.
    /// </summary>
    public virtual bool IsGoodsShopSell()
    {
      return false;
    }
    public virtual bool IsGoodsShopBundleSell()
    {
      return false;
    }
    public virtual bool IsBlacksmithEnhanceViewing()
    {
      return false;
    }
    public virtual bool IsBlacksmithDeclineViewing()
    {
      return false;
    }
    public virtual bool IsBlacksmithSynthesizeViewing()
    {
      return false;
    }
    public virtual bool IsBlacksmithPolishViewing()
    {
      return false;
    }
    public virtual bool IsBazaarBidSelectViewing()
    {
      return false;
    }
    public virtual bool IsBazaarBidSelectFilteredViewing()
    {
      return false;
    }
    public virtual bool IsBazaarBidSortOrderViewing()
    {
      return false;
    }
    public virtual bool IsBazaarBidFilterViewing()
    {
      return false;
    }
    public virtual bool IsGuildQuestSelectCurrentViewing()
    {
      return false;
    }
    public virtual bool IsGuildQuestSelectClearedViewing()
    {
      return false;
    }
    public virtual bool IsBoardWorldRankingViewing(bool isLast = false)
    {
      return false;
    }
    public virtual bool IsBoardFollowRankingViewing(bool isLast = false)
    {
      return false;
    }
    public virtual bool IsBoardRewardsListViewing()
    {
      return false;
    }
    public virtual bool IsBoardBattleLeagueStatusViewing()
    {
      return false;
    }
    public virtual bool IsBoardBattleLeagueMatching()
    {
      return false;
    }
    public virtual bool IsHidingShopChestViewing()
    {
      return false;
    }
    public virtual bool IsHidingShopPrizeListViewing()
    {
      return false;
    }
    /// <summary>
    /// Hides the stock list on the detail screens, TopMenu and several prepare and filter steps,
    /// and shows it for every other step, including ones not named here. Common_AddInventorySlot
    /// hides it only when entered from quest detail, where IsQuestDisplayUse shows the quest
    /// display instead.
    /// </summary>
    protected virtual bool IsStockListUse()
    {
      switch (this.step_)
      {
        case ShopSceneBase.Step.Common_Snapshot:
        case ShopSceneBase.Step.Common_ItemDetail:
        case ShopSceneBase.Step.Common_QuestDetail:
        case ShopSceneBase.Step.Bazaar_ItemBidFilter_EquipLevel_Range:
        case ShopSceneBase.Step.Bazaar_ItemBidSearch:
        case ShopSceneBase.Step.TopMenu:
        case ShopSceneBase.Step.Make_Prepare:
        case ShopSceneBase.Step.Synthesis_ItemPreviewPrepare:
        case ShopSceneBase.Step.GoodsShop_Prepare:
        case ShopSceneBase.Step.Bazaar_ItemBidPrepare:
        case ShopSceneBase.Step.Bazaar_ItemBidFilter_Range:
        case ShopSceneBase.Step.Bazaar_ItemOfferPrepare:
        case ShopSceneBase.Step.Bank_Prepare:
        case ShopSceneBase.Step.Church_Prepare:
        case ShopSceneBase.Step.Board_BattleLeagueGuide:
          return false;
        case ShopSceneBase.Step.Common_AddInventorySlot:
          return this.prevStep_ != ShopSceneBase.Step.Common_QuestDetail;
      }
      return true;
    }
    protected virtual bool IsBannerUse()
    {
      return true;
    }
    /// <summary>
    /// The inventory banner appears only in the button-started add-slot flow. SetupStockListDisp
    /// also passes this result to stockList_.SetInventory.
    /// </summary>
    protected virtual bool IsInventoryBannerUse()
    {
      return this.step_ == ShopSceneBase.Step.Common_AddInventorySlotByButton;
    }
    protected virtual bool IsMenuUse()
    {
      return this.step_ == ShopSceneBase.Step.TopMenu;
    }
    /// <summary>
    /// The synthesis steps show the sub menu only once both item IDs are set. For example,
    /// selectItemID_ set with selectItemID2_ null gives false.
    /// </summary>
    protected virtual bool IsSubMenuUse()
    {
      switch (this.step_)
      {
      case ShopSceneBase.Step.Make_Processing:
      case ShopSceneBase.Step.Make_Processed:
      case ShopSceneBase.Step.Bazaar_ItemOfferProperty:
        return true;
      case ShopSceneBase.Step.Synthesis_ItemRecipe:
      case ShopSceneBase.Step.Synthesis_ItemPreview:
      case ShopSceneBase.Step.Synthesis_ItemConfirm:
        return !string.IsNullOrEmpty(this.selectItemID_) && !string.IsNullOrEmpty(this.selectItemID2_);
      }
      return false;
    }
    protected virtual bool IsBidRangeUse()
    {
      return false;
    }
    protected virtual bool IsOfferPropertyUse()
    {
      return false;
    }
    protected virtual bool IsSnapshotDisplayUse()
    {
      return this.step_ == ShopSceneBase.Step.Common_Snapshot;
    }
    protected virtual bool IsSnapshotDisplayPrepareUse()
    {
      return this.step_ == ShopSceneBase.Step.Common_SnapshotPrepare;
    }
    /// <summary>
    /// Polish_ItemConfirm shares the item display with Common_ItemDetail.
    /// </summary>
    protected virtual bool IsItemDisplayUse()
    {
      switch (this.step_)
      {
        case ShopSceneBase.Step.Polish_ItemConfirm:
        case ShopSceneBase.Step.Common_ItemDetail:
          return true;
        default:
          return false;
      }
    }
    protected virtual bool IsQuestDisplayUse()
    {
      switch (this.step_)
      {
        case ShopSceneBase.Step.Common_AddInventorySlot:
          return this.prevStep_ == ShopSceneBase.Step.Common_QuestDetail;
        case ShopSceneBase.Step.Common_QuestDetail:
          return true;
      }
      return false;
    }
    protected virtual bool IsBgUse()
    {
      return true;
    }
    /// <summary>
    /// The dialog window is hidden only during item detail.
    /// </summary>
    protected virtual bool IsDialogWindowUse()
    {
      return this.step_ != ShopSceneBase.Step.Common_ItemDetail;
    }
    /// <summary>
    /// Modal steps are the paid Common flows and Bazaar_AddOfferSlotByButton. While their dialog is
    /// busy, the stock list stops taking input.
    /// </summary>
    protected virtual bool IsDialogWindowUseModal()
    {
      if (!this.IsDialogWindowUse())
      {
        return false;
      }
      switch (this.step_)
      {
      case ShopSceneBase.Step.Common_GoldBuy:
      case ShopSceneBase.Step.Common_AddInventorySlot:
      case ShopSceneBase.Step.Common_AddInventorySlotByButton:
      case ShopSceneBase.Step.Common_ReduceTimeByButton:
      case ShopSceneBase.Step.Common_KeyBuy:
      case ShopSceneBase.Step.Bazaar_AddOfferSlotByButton:
        return true;
      }
      return false;
    }
    private bool IsDialogWindowOperating()
    {
      return this.dlgWin_ != null && this.dlgWin_.IsOperating();
    }
    private bool IsDialogWindowBusy()
    {
      return this.dlgWin_ != null && !this.dlgWin_.IsDialogEnd();
    }
    /// <summary>
    /// While any of these is true, SetupStockListDisp resets scrollInfo_'s touch state instead of
    /// updating it, so these touches do not scroll the list.
    /// </summary>
    protected bool IsStockListCovererOperating()
    {
      return (this.banner_ != null && this.banner_.IsOperating()) || (this.invBanner_ != null && this.invBanner_.IsOperating()) || (this.dlgWin_ != null && this.dlgWin_.IsOperating()) || (this.stockList_ != null && this.stockList_.IsScrollBarOperating());
    }
    /// <summary>
    /// Each Create method first destroys any existing instance, then builds the widget and asserts
    /// it is non-null.
    /// </summary>
    private void CreateLog()
    {
      this.DestroyLog();
      this.log_ = new ActionLog();
      solritor.Debug.AssertMsg(!(this.log_ == null), null);
    }
    private void CreateBanner()
    {
      this.DestroyBanner();
      // The banner is built for spot_Type_ as it stands at Load time, which Start has already set.
      this.banner_ = new ShopBanner(this.spotType_);
      solritor.Debug.AssertMsg(!(this.banner_ == null), null);
    }
    private void CreateInventoryBanner()
    {
      this.DestroyInventoryBanner();
      this.invBanner_ = new InventoryBanner();
      solritor.Debug.AssertMsg(!(this.invBanner_ == null), null);
      this.invBanner_.SetBannerMessageMode(InventoryBanner.BannerMessageMode.InventoryShop);
    }
    private void CreateMenu()
    {
      this.DestroyMenu();
      this.menu_ = new ShopMenu();
      solritor.Debug.AssertMsg(!(this.menu_ == null), null);
      // The menu is fixed to the town and spot at creation and is not updated if they change
      // later.
      this.menu_.SetupShopInfo(this.townType_, this.spotType_);
    }
    private void CreateStockList()
    {
      this.DestroyStockList();
      this.stockList_ = new ShopStockList(null);
      solritor.Debug.AssertMsg(!(this.stockList_ == null), null);
      this.stockList_.SetShop(true);
    }
    private void CreateSubMenu()
    {
      this.DestroySubMenu();
      this.subMenu_ = new ShopSubMenu();
      solritor.Debug.AssertMsg(!(this.subMenu_ == null), null);
    }
    private void CreateBidRange()
    {
      this.DestroyBidRange();
      // Bid range and offer property are made by static Create and released by static Destroy, not
      // through PreDestroy like the other widgets.
      this.bidRange_ = ShopBidRange.Create();
      solritor.Debug.AssertMsg(this.bidRange_ != null, null);
    }
    private void CreateOfferProperty()
    {
      this.DestroyOfferProperty();
      this.offerProp_ = ShopOfferProperty.Create();
      solritor.Debug.AssertMsg(this.offerProp_ != null, null);
    }
    private void CreateSnapshotDisplay()
    {
      this.DestroySnapshotDisplay();
      this.snapshot_ = new TimelineSnapshotDisplay();
      solritor.Debug.AssertMsg(!(this.snapshot_ == null), null);
    }
    private void CreateItemDisplay()
    {
      this.DestroyItemDisplay();
      this.itemDisp_ = new TimelineItemDisplay();
      solritor.Debug.AssertMsg(!(this.itemDisp_ == null), null);
    }
    private void CreateQuestDisplay()
    {
      this.DestroyQuestDisplay();
      this.questDisp_ = new TimelineQuestDisplay();
      solritor.Debug.AssertMsg(!(this.questDisp_ == null), null);
      this.questDisp_.SetMode(TimelineQuestDisplay.Mode.Guild);
    }
    private void CreateBg()
    {
      this.DestroyBg();
      this.bg_ = new CommonBg();
      solritor.Debug.AssertMsg(!(this.bg_ == null), null);
    }
    private void CreateDialogWindow()
    {
      this.DestroyDialogWindow();
      // The window is obtained from DialogWindowMng and must be returned to it, which
      // DestroyDialogWindow does.
      this.dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
      solritor.Debug.AssertMsg(!(this.dlgWin_ == null), null);
    }
    private void CreateFollowProcess()
    {
      this.DestroyFollowProcess();
      this.followProc_ = new FollowProcess();
      solritor.Debug.AssertMsg(!(this.followProc_ == null), null);
    }
    private void CreateTagParser()
    {
      this.parser_ = new TextTagParser();
      solritor.Debug.AssertMsg(!(this.parser_ == null), null);
    }
    /// <summary>
    /// Each Destroy method does nothing when its field is null and clears the field after release,
    /// so a second call has no effect.
    /// </summary>
    private void DestroyTagParser()
    {
      if (this.parser_ != null)
      {
        this.parser_.PreDestroy();
        this.parser_ = null;
      }
    }
    private void DestroyFollowProcess()
    {
      if (this.followProc_ != null)
      {
        this.followProc_.PreDestroy();
        this.followProc_ = null;
      }
    }
    private void DestroyDialogWindow()
    {
      if (this.dlgWin_ != null)
      {
        DialogWindowMng.GetInstance().DestroyDialogWindow(this.dlgWin_);
        this.dlgWin_ = null;
      }
    }
    private void DestroyBg()
    {
      if (this.bg_ != null)
      {
        this.bg_.PreDestroy();
        this.bg_ = null;
      }
    }
    private void DestroyItemDisplay()
    {
      if (this.itemDisp_ != null)
      {
        this.itemDisp_.PreDestroy();
        this.itemDisp_ = null;
      }
    }
    private void DestroyQuestDisplay()
    {
      if (this.questDisp_ != null)
      {
        this.questDisp_.PreDestroy();
        this.questDisp_ = null;
      }
    }
    private void DestroySnapshotDisplay()
    {
      if (this.snapshot_ != null)
      {
        this.snapshot_.PreDestroy();
        this.snapshot_ = null;
      }
    }
    private void DestroyOfferProperty()
    {
      if (this.offerProp_ != null)
      {
        ShopOfferProperty.Destroy(this.offerProp_);
        this.offerProp_ = null;
      }
    }
    private void DestroyBidRange()
    {
      if (this.bidRange_ != null)
      {
        ShopBidRange.Destroy(this.bidRange_);
        this.bidRange_ = null;
      }
    }
    private void DestroySubMenu()
    {
      if (this.subMenu_ != null)
      {
        this.subMenu_.PreDestroy();
        this.subMenu_ = null;
      }
    }
    private void DestroyStockList()
    {
      if (this.stockList_ != null)
      {
        this.stockList_.PreDestroy();
        this.stockList_ = null;
      }
    }
    private void DestroyMenu()
    {
      if (this.menu_ != null)
      {
        this.menu_.PreDestroy();
        this.menu_ = null;
      }
    }
    private void DestroyInventoryBanner()
    {
      if (this.invBanner_ != null)
      {
        this.invBanner_.PreDestroy();
        this.invBanner_ = null;
      }
    }
    private void DestroyBanner()
    {
      if (this.banner_ != null)
      {
        this.banner_.PreDestroy();
        this.banner_ = null;
      }
    }
    private void DestroyLog()
    {
      if (this.log_ != null)
      {
        this.log_.PreDestroy();
        this.log_ = null;
      }
    }
    /// <summary>
    /// Refreshes the widgets in a fixed order on each Update. isDlgWinConceal_ is cleared first,
    /// may be set by the stock list pass, and is applied last by SetupDialogWindowDisp. The
    /// snapshot pass may call SetupStep for item detail before the item display pass runs.
    /// </summary>
    protected virtual void SetupDisp()
    {
      this.isDlgWinConceal_ = false;
      this.SetupLogDisp();
      this.SetupBannerDisp();
      this.SetupInventoryBannerDisp();
      this.SetupMenuDisp();
      this.SetupStockListDisp();
      this.SetupSubMenuDisp();
      this.SetupBidRangeDisp();
      this.SetupOfferPropertyDisp();
      this.SetupSnapshotDisplayDisp();
      this.SetupItemDisplayDisp();
      this.SetupBgDisp();
      this.SetupDialogWindowDisp();
    }
    /// <summary>
    /// Opens item detail for a stock list result or icon. The sound plays before the key-item and
    /// wallpaper checks, so those still sound but open nothing. With isApplyIconItem, selectItemID
    /// or the icon ID becomes new EquipmentData. Otherwise the result's own EquipmentData is used,
    /// optionally requesting the seller's player data, or one is built from the result ID and key.
    /// </summary>
    protected void SetupAndChangeStepToItemDetail(string selectItemID = "", bool isApplyIconItem = false, bool isRequestConcernedSnapshot = false)
    {
      SoundManager.Play("KET01", null, 0f);

      EquipmentData equipmentData = null;

      // The result ID test is a substring match, while the icon ID must match exactly.
      if (selectItemID.Equals(GameConst.KEY_ITEM_ID) || stockList_.GetResultItemID().Contains(GameConst.KEY_ITEM_ID) || stockList_.GetResultIconItemID().Equals(GameConst.KEY_ITEM_ID)) { return; }
      if (selectItemID.Contains("ingredient_Wallpaper") || stockList_.GetResultItemID().Contains("ingredient_Wallpaper") || stockList_.GetResultIconItemID().Contains("ingredient_Wallpaper")) { return; } // 壁紙のアイテム詳細を禁止

      if (isApplyIconItem)
      {
        string itemID = (!string.IsNullOrEmpty(selectItemID)) ? selectItemID : this.stockList_.GetResultIconItemID();
        if (EquipmentData.IsValidIDAsItem(itemID))
        {
          equipmentData = new EquipmentData(itemID, string.Empty);
          if (EquipmentData.IsValidID(itemID))
          {
            EquipmentItemData data = DataLoader.GetData<EquipmentItemData>(itemID);
            equipmentData.EquipmentItemData = data;
          }
          else
          {
            equipmentData.CompleteProperty();
          }
        }
      }
      else
      {
        equipmentData = this.stockList_.GetResultItemEquipmentData();
        if (equipmentData != null)
        {
          if (isRequestConcernedSnapshot)
          {
            string sellerID = equipmentData.SellerID;
            if (!string.IsNullOrEmpty(sellerID))
            {
              TimelineDataHelper.RegisterAndRequestPlayersForSeller(new System.Collections.Generic.List<string>
              {
                sellerID
              });
            }
          }
        }
        else
        {
          string resultItemID = this.stockList_.GetResultItemID();
          string resultItemKey = this.stockList_.GetResultItemKey();
          equipmentData = new EquipmentData(resultItemID, resultItemKey);
          equipmentData.CompleteProperty();
        }
      }
      // The equipment and the current step are pushed as a pair so that Return can pop both
      // together.
      if (equipmentData != null)
      {
        this.selectItemEquipsForDetail_.Push(equipmentData);
        this.prevStepsForItemDetail_.Push(this.step_);
        this.SetupStep(ShopSceneBase.Step.Common_ItemDetail);
      }
    }
    /// <summary>
    /// Points the home scene's manual popup at what the displays report. The item display is
    /// checked second, so it takes precedence for item ID and position, while param comes only from
    /// the snapshot. When the scene is hidden, the popup gets a null item, zero position and null
    /// param.
    /// </summary>
    private void SetupManualPopup()
    {
      string itemID = null;
      object param = null;
      UnityEngine.Vector3 pos = UnityEngine.Vector3.zero;
      if (this.isDisp_)
      {
        if (this.snapshot_ != null && this.IsSnapshotDisplayUse())
        {
          itemID = this.snapshot_.GetManualItemID();
          pos = this.snapshot_.GetManualPos();
          param = this.snapshot_.GetManualParam();
        }
        if (this.itemDisp_ != null && this.IsItemDisplayUse())
        {
          itemID = this.itemDisp_.GetManualItemID();
          pos = this.itemDisp_.GetManualPos();
        }
      }
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      townSeqObj.GetHomeScene().GetManualPopup().SetItemID(itemID);
      townSeqObj.GetHomeScene().GetManualPopup().SetPos(pos);
      townSeqObj.GetHomeScene().GetManualPopup().SetParam(param);
    }
    private void SetupLogDisp()
    {
      if (this.log_ != null)
      {
        this.log_.SetDisp(this.isDisp_);
        this.log_.SetOperate(this.isOperate_);
        this.log_.Update();
      }
    }
    private void SetupBannerDisp()
    {
      if (this.banner_ != null)
      {
        this.banner_.SetDisp(this.isDisp_ && this.IsBannerUse());
        this.banner_.SetOperate(this.isOperate_ && this.IsBannerUse());
        this.banner_.Update();
      }
    }
    private void SetupInventoryBannerDisp()
    {
      if (this.invBanner_ != null)
      {
        this.invBanner_.SetDisp(this.isDisp_ && this.IsInventoryBannerUse());
        this.invBanner_.SetOperate(this.isOperate_ && this.IsInventoryBannerUse());
        this.invBanner_.Update();
      }
    }
    private void SetupMenuDisp()
    {
      if (this.menu_ != null)
      {
        this.menu_.SetDisp(this.isDisp_ && this.IsMenuUse());
        this.menu_.SetOperate(this.isOperate_ && this.IsMenuUse());
        this.menu_.Update();
      }
    }
    /// <summary>
    /// Feeds touch and scroll bar input into scrollInfo_, then pushes the resulting position and
    /// the per-step flags into the stock list.
    /// </summary>
    private void SetupStockListDisp()
    {
      // Touches drive scrolling only while the scene is operable and no banner, dialog or scroll
      // bar is being operated. Otherwise pending touch state is dropped.
      if (this.isOperate_ && !this.IsStockListCovererOperating())
      {
        this.scrollInfo_.Update();
      }
      else
      {
        this.scrollInfo_.ResetTouchState();
      }
      if (this.stockList_ != null)
      {
        if (this.stockList_.IsScrollBarDragging())
        {
          // Maps the drag ratio, clamped to -1..0, linearly onto the scroll limit: -1 gives yMin
          // and 0 gives yMax. For example, with yMin -500, yMax 0 and ratio -0.25: -500 + 500 ×
          // 0.75 = -125.
          UnityEngine.Rect scrollLimit = this.scrollInfo_.GetScrollLimit();
          UnityEngine.Vector2 scrollBarDraggingPosRatio = this.stockList_.GetScrollBarDraggingPosRatio();
          float clampedRatio = UnityEngine.Mathf.Clamp(scrollBarDraggingPosRatio.y, -1f, 0f);
          this.scrollInfo_.SetScrollPos(new UnityEngine.Vector2(0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (clampedRatio + 1f)));
        }
        // Button presses are reset once a scroll finishes, and the dialog is concealed while
        // scrolling continues.
        if (this.scrollInfo_.IsScrollDone())
        {
          this.stockList_.ResetAllButton();
        }
        if (this.scrollInfo_.IsScrolling())
        {
          this.isDlgWinConceal_ = true;
        }
        this.stockList_.SetDisp(this.isDisp_ && this.IsStockListUse());
        this.stockList_.SetOperate(this.isOperate_ && this.IsStockListUse() && (!this.IsDialogWindowBusy() || !this.IsDialogWindowUseModal()));
        this.stockList_.SetScrollPos(this.scrollInfo_.GetScrollPos());
        this.stockList_.SetInventory(this.IsInventoryBannerUse());
        this.stockList_.SetEquippableOnly(EventFlag.Get("CannotBuyUpperEquip"));
        this.stockList_.Update();
        // The limit is taken from the list after its Update and then applied, clamping the
        // position that the next call reads.
        this.scrollInfo_.SetScrollLimit(this.stockList_.GetScrollLimitRect());
        this.scrollInfo_.ApplyScrollLimit();
      }
    }
    private void SetupSubMenuDisp()
    {
      if (this.subMenu_ != null)
      {
        this.subMenu_.SetDisp(this.isDisp_ && this.IsSubMenuUse());
        this.subMenu_.SetOperate(this.isOperate_ && this.IsSubMenuUse());
        this.subMenu_.Update();
      }
    }
    private void SetupBidRangeDisp()
    {
      if (this.bidRange_ != null)
      {
        this.bidRange_.SetDisp(this.isDisp_ && this.IsBidRangeUse());
        this.bidRange_.SetOperate(this.isOperate_ && this.IsBidRangeUse());
        this.bidRange_.ManualUpdate();
      }
    }
    private void SetupOfferPropertyDisp()
    {
      if (this.offerProp_ != null)
      {
        this.offerProp_.SetDisp(this.isDisp_ && this.IsOfferPropertyUse());
        this.offerProp_.SetOperate(this.isOperate_ && this.IsOfferPropertyUse());
        this.offerProp_.ManualUpdate();
      }
    }
    /// <summary>
    /// Shown during both prepare and view, but operable only in view and not while a follow process
    /// runs. Player data is withheld as null during prepare.
    /// </summary>
    private void SetupSnapshotDisplayDisp()
    {
      if (this.snapshot_ != null)
      {
        this.snapshot_.SetDisp(this.isDisp_ && (this.IsSnapshotDisplayUse() || this.IsSnapshotDisplayPrepareUse()));
        this.snapshot_.SetOperate(this.isOperate_ && this.IsSnapshotDisplayUse() && !this.followProc_.IsFollowProcess());
        this.snapshot_.SetPlayerData((!this.IsSnapshotDisplayUse()) ? null : this.selectPlayerForDetail_);
        this.snapshot_.Update();
        // Checks button IDs 0 to 2 and handles at most one per call. A decided button resets all
        // buttons. When equip changes are not allowed, that slot's equipment opens in item detail
        // with the current step pushed as the return target. An empty slot only plays the sound.
        for (int i = 0; i < 3; i++)
        {
          if (this.snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i))
          {
            this.snapshot_.ResetAllButton();
            PlayerEquipSlot buttonEquipSlot = this.snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);
            if (!this.snapshot_.IsEquipChangable())
            {
              SoundManager.Play("KET01", null, 0f);
              if (this.selectPlayerForDetail_ != null)
              {
                EquipmentData equip = this.selectPlayerForDetail_.GetEquip(buttonEquipSlot);
                if (equip != null)
                {
                  this.selectItemEquipsForDetail_.Push(equip);
                  this.prevStepsForItemDetail_.Push(this.step_);
                  this.SetupStep(ShopSceneBase.Step.Common_ItemDetail);
                }
              }
            }
            break;
          }
        }
      }
    }
    /// <summary>
    /// In item detail, the mode is Bazaar when the top of prevStepsForItemDetail_ is a bazaar bid
    /// or offer-list step, otherwise Normal. The top equipment, or null for an empty stack, is
    /// handed over on each call whatever the step.
    /// </summary>
    private void SetupItemDisplayDisp()
    {
      if (this.itemDisp_ != null)
      {
        this.itemDisp_.SetDisp(this.isDisp_ && this.IsItemDisplayUse());
        this.itemDisp_.SetOperate(this.isOperate_ && this.IsItemDisplayUse());
        if (this.step_ == ShopSceneBase.Step.Common_ItemDetail)
        {
          TimelineItemDisplay.Mode mode = TimelineItemDisplay.Mode.Normal;
          if (this.prevStepsForItemDetail_.Count > 0)
          {
            switch (this.prevStepsForItemDetail_.Peek())
            {
            case ShopSceneBase.Step.Bazaar_ItemBidConfirm:
            case ShopSceneBase.Step.Bazaar_ItemOfferList:
            case ShopSceneBase.Step.Bazaar_ItemBidSelect:
              mode = TimelineItemDisplay.Mode.Bazaar;
              break;
            }
          }
          this.itemDisp_.SetMode(mode);
        }
        EquipmentData equipmentData = null;
        if (this.selectItemEquipsForDetail_.Count > 0)
        {
          equipmentData = this.selectItemEquipsForDetail_.Peek();
        }
        this.itemDisp_.SetEquipmentData(equipmentData);
        this.itemDisp_.Update();
        QuestDataHelper.SetupCompletedQuestsForItemDetail(this.itemDisp_);
      }
    }
    private void SetupBgDisp()
    {
      if (this.bg_ != null)
      {
        this.bg_.SetDisp(this.isDisp_ && this.IsBgUse());
        this.bg_.SetOperate(this.isOperate_ && this.IsBgUse());
        this.bg_.Update();
      }
    }
    /// <summary>
    /// Conceal is applied here, after SetupStockListDisp has decided it in the same SetupDisp call.
    /// </summary>
    private void SetupDialogWindowDisp()
    {
      if (this.dlgWin_ != null)
      {
        this.dlgWin_.SetDisp(this.isDisp_ && this.IsDialogWindowUse());
        this.dlgWin_.SetOperate(this.isOperate_ && this.IsDialogWindowUse());
        this.dlgWin_.SetConceal(this.isDlgWinConceal_);
      }
    }
    /// <summary>
    /// Lifecycle in order: Start, WaitLoad, Load, Enter, Main. Main is left through Leave, or
    /// through Unload, End and back to None. Num counts the states and is not itself one.
    /// </summary>
    protected enum State
    {
      None,
      Start,
      WaitLoad,
      Load,
      Enter,
      Main,
      Leave,
      Unload,
      End,
      Num
    }
    /// <summary>
    /// Screens for all shop kinds, grouped by prefix. The base ProcMain runs the paid Common flows
    /// and Common_SnapshotPrepare. Common_Snapshot, Common_ItemDetail and Common_QuestDetail are
    /// driven by the display passes and the Return handler. Num is the count.
    /// </summary>
    protected enum Step
    {
      TopMenu,
      Make_Prepare,
      Make_ItemSelect,
      Make_ItemQuantity,
      Make_ItemRecipe,
      Make_ItemConfirm,
      Make_ItemMakeExecute,
      Make_ItemClaimExecute,
      Make_Processing,
      Make_Processed,
      Synthesis_ItemRecipe,
      Synthesis_ItemSelect,
      Synthesis_ItemPreviewPrepare,
      Synthesis_ItemPreview,
      Synthesis_ItemConfirm,
      Polish_ItemConfirm,
      GoodsShop_Prepare,
      GoodsShop_ItemBuySelect,
      GoodsShop_ItemBuyConfirm,
      GoodsShop_ItemBuyExecute,
      GoodsShop_ItemSellSelect,
      GoodsShop_ItemSellQuantity,
      GoodsShop_ItemSellConfirm,
      GoodsShop_ItemBundleSellConfirm,
      GoodsShop_ItemSellExecute,
      Bazaar_ItemBidPrepare,
      Bazaar_ItemBidSelect,
      Bazaar_ItemBidSortOrder,
      Bazaar_ItemBidSortOrder_EquipLevel,
      Bazaar_ItemBidFilter_TopMenu,
      Bazaar_ItemBidFilter,
      Bazaar_ItemBidFilter_Range,
      Bazaar_ItemBidFilter_EquipItemType,
      Bazaar_ItemBidFilter_Essence,
      Bazaar_ItemBidFilter_Skill,
      Bazaar_ItemBidFilter_EquipLevel,
      Bazaar_ItemBidFilter_EquipLevel_Range,
      Bazaar_ItemBidFilter_Resist,
      Bazaar_ItemBidFilter_Resist_SkillElement,
      Bazaar_ItemBidSearch,
      Bazaar_ItemBidConfirm,
      Bazaar_ItemBidExecute,
      Bazaar_ItemOfferPrepare,
      Bazaar_ItemOfferList,
      Bazaar_ItemOfferSelect,
      Bazaar_ItemOfferProperty,
      Bazaar_ItemOfferConfirm,
      Bazaar_ItemOfferExecute,
      Bazaar_ItemClaimExecute,
      Bazaar_ItemRepurchaseConfirm,
      Bazaar_ItemRepurchaseExecute,
      Bazaar_AddOfferSlotByButton,
      Bank_Prepare,
      Bank_GoldQuantity,
      Bank_GoldBuyConfirm,
      Bank_GoldBuyExecute,
      Guild_QuestSelect,
      Guild_RewardClaimExecute,
      Church_Prepare,
      Church_JobSelect,
      Church_JobChangeConfirm,
      Church_JobChangeExecute,
      Board_WeeklyRankingPrepare,
      Board_WeeklyWorldRanking,
      Board_WeeklyFollowRanking,
      Board_LastWeeklyWorldRanking,
      Board_LastWeeklyFollowRanking,
      Board_RewardsList,
      Board_BattleLeagueGuide,
      Board_BattleLeagueStatus,
      Board_BattleLeagueItemList,
      Board_BattleLeagueItemSelect,
      Board_BattleLeagueMatching,
      HidingShop_Prepare,
      HidingShop_ChestSelect,
      HidingShop_ShopGuide,
      HidingShop_PrizeList,
      HidingShop_KeyShortage,
      HidingShop_OpenConfirm,
      HidingShop_AllOpenConfirm,
      HidingShop_GetPrize,
      HidingShop_OpenDemo,
      HidingShop_GetPrizeDemo,
      BattleCoin_Prepare,
      BattleCoin_ItemSelect,
      BattleCoin_ItemBuyConfirm,
      BattleCoin_ItemBuyExecute,
      Common_GoldBuy,
      Common_AddInventorySlot,
      Common_AddInventorySlotByButton,
      Common_ReduceTimeByButton,
      Common_KeyBuy,
      Common_Snapshot,
      Common_SnapshotPrepare,
      Common_ItemDetail,
      Common_QuestDetail,
      Num
    }
  }
}
