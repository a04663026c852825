/*
 * Runs one shop screen in a town: it owns the shop's UI panels, a State and a Step, and every
 * selection the player has made on the way through buying, selling, crafting, bazaar bidding and
 * offering. Each frame, Update runs the state logic and the follow process, then pushes the
 * scene-wide display and operate flags into every existing panel. Each panel's visibility and
 * input are the scene flag ANDed with its own Is…Use predicate on step_, so changing the step
 * decides which panels show and respond. The back button walks the step graph backwards, restoring
 * saved scroll positions and cancelling dialogs, while snapshot and detail screens return through
 * stacks of earlier steps. Init must run before Update or the button handler, because it creates
 * the stacks and scroll info; after Term those are null again.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using UnityEngine;

namespace Pelrania
{
    public partial class ShopScene
    {
        /// <summary>
        /// Created by CreateBanner from spotType_; IsBannerUse is always true, so it follows the
        /// scene display and operate flags unchanged.
        /// </summary>
        private ShopBanner banner_;

        /// <summary>
        /// Shown and operable only in the sell-select, offer-select and
        /// add-inventory-slot-by-button steps (see IsInventoryBannerUse).
        /// </summary>
        private InventoryBanner invBanner_;

        /// <summary>
        /// Used only at TopMenu and at the bazaar filter top menu (see IsMenuUse).
        /// </summary>
        private ShopMenu menu_;

        /// <summary>
        /// List panel whose checked IDs are read back when leaving the bazaar filter sub-steps; its
        /// input is also blocked while a modal dialog is busy.
        /// </summary>
        private ShopStockList stockList_;

        private ShopSubMenu subMenu_;

        /// <summary>
        /// Minimum and maximum are read from this panel and committed to the bazaar filter settings
        /// when backing out of the range steps.
        /// </summary>
        private ShopBidRange bidRange_;

        private ShopOfferProperty offerProp_;

        private TimelineSnapshotDisplay snapshot_;

        private TimelineItemDisplay itemDisp_;

        private TimelineQuestDisplay questDisp_;

        /// <summary>
        /// Unlike the other panels, the log has no use predicate and follows isDisp_ and isOperate_
        /// directly.
        /// </summary>
        private ActionLog log_;

        private CommonBg bg_;

        /// <summary>
        /// The back handler calls CancelDialog on this in many steps without a null check, so it
        /// must exist whenever those steps are active.
        /// </summary>
        private DialogWindow dlgWin_;

        /// <summary>
        /// A running follow process takes the back button before any step handling.
        /// </summary>
        private FollowProcess followProc_;

        private TextTagParser parser_;

        private UIKeyboard keyboard_;

        /// <summary>
        /// Shared scroll state for whichever list is active; steps clear it and then seed it with a
        /// saved position before switching steps.
        /// </summary>
        private ScrollInfo scrollInfo_;

        private ShopScene.State state_;

        private ShopScene.Step step_;

        /// <summary>
        /// Step to return to from the Common_GoldBuy and Common_AddInventorySlot… steps when they
        /// are backed out of.
        /// </summary>
        private ShopScene.Step prevStep_;

        /// <summary>
        /// Steps to return to from the snapshot screen, popped one per back press so nested visits
        /// unwind in order.
        /// </summary>
        private Stack<ShopScene.Step> prevStepsForSnapshot_;

        private Stack<ShopScene.Step> prevStepsForItemDetail_;

        private Stack<ShopScene.Step> prevStepsForQuestDetail_;

        /// <summary>
        /// Numeric sub-phase inside a step; the back handler honours a press in the Common_*
        /// purchase and slot steps only at specific values of it.
        /// </summary>
        private int subStep_;

        private int subStepCount_;

        /// <summary>
        /// Scene-wide display flag; each panel shows only when this and its own use predicate are
        /// both true.
        /// </summary>
        private bool isDisp_;

        /// <summary>
        /// Scene-wide input flag, combined with each panel's use predicate in the same way as
        /// isDisp_.
        /// </summary>
        private bool isOperate_;

        /// <summary>
        /// Cleared at the start of every SetupDisp pass.
        /// </summary>
        private bool isDlgWinConceal_;

        private int procCount_;

        private TownType townType_;

        private SpotType spotType_;

        private string shopID_;

        private SynthesisType selectSynthType_;

        private ShopScene.GoodsShopActionType selectGoodsShopActionType_;

        private ShopScene.BazaarActionType selectBazaarActionType_;

        /// <summary>
        /// Written back to BazaarData sort settings when the player backs out of the sort-order
        /// step.
        /// </summary>
        private BazaarSortKeyType selectBazaarSortKeyType_;

        private BazaarSortKeyType selectBazaarFilterKeyType_;

        /// <summary>
        /// Serves both as the sort job committed when leaving the equip-level sort step and as the
        /// job for the equip-level range filter.
        /// </summary>
        private PlayerJob selectBazaarSortJob_;

        private BazaarSortOrderType selectBazaarSortOrderType_;

        private int selectSlotIndex_;

        private int selectItemIndex_;

        private string selectItemID_;

        private string selectItemID2_;

        private string selectItemKey_;

        private string selectItemKey2_;

        private EquipmentData selectItemEquip_;

        private EquipmentData selectItemEquip2_;

        private EquipmentData selectItemEquipForSynthResult_;

        /// <summary>
        /// Equipment shown on item-detail screens, popped together with prevStepsForItemDetail_ on
        /// back; each pop is guarded separately, so the two can have different depths.
        /// </summary>
        private Stack<EquipmentData> selectItemEquipsForDetail_;

        /// <summary>
        /// Quests for the quest-detail screens, kept in step with prevStepsForQuestDetail_ in the
        /// same way.
        /// </summary>
        private Stack<QuestData> selectItemQuestsForDetail_;

        private int selectItemQuantity_;

        private int selectItemPrice_;

        private string selectItemComment_;

        private PlayerJob selectJob_;

        private int selectPropertyIndex_;

        /// <summary>
        /// Player handed to the follow process when the FOLLOW button starts it.
        /// </summary>
        private PlayerData selectPlayerForDetail_;

        private string productID_;

        /// <summary>
        /// When true, the goods shop is a sell-only entry, and backing out of sell-select leaves
        /// the scene instead of returning to TopMenu.
        /// </summary>
        private bool isGoodsShopOnlyForSell_;

        /// <summary>
        /// Set by the FILTER button and cleared when backing out of the filter top menu; it decides
        /// whether backing out of bid-select returns to the filter list or to TopMenu.
        /// </summary>
        private bool isBazaarFiltered_;

        /// <summary>
        /// Chooses between the cleared and current quest list modes on the guild quest screen.
        /// </summary>
        private bool isGuildCleared_;

        private bool isSnapshotFollowSettable_;

        private List<PlayerData> churchPartyPlayers_;

        /// <summary>
        /// Saved scroll positions per list depth (list, nested list, selection, quantity), restored
        /// into scrollInfo_ when the back button returns to that list.
        /// </summary>
        private Vector2 listScrollPos_;

        private Vector2 listScrollPos2_;

        private Vector2 selectScrollPos_;

        private Vector2 quantityScrollPos_;

        /// <summary>
        /// All setup happens in Init, not here.
        /// </summary>
        public ShopScene()
        {
            
        }

        /// <summary>
        /// State logic runs first so that panel flags and the manual popup reflect any step change
        /// made in the same frame.
        /// </summary>
        public void Update()
        {
            ProcState();
            ProcFollow();
            SetupDisp();
            SetupManualPopup();
        }

        /// <summary>
        /// Resets the scene to TopMenu with every panel reference cleared and every selection
        /// emptied; the detail and previous-step stacks are created here, so it must precede any
        /// back-button handling.
        /// </summary>
        public void Init()
        {
            banner_ = null;
            invBanner_ = null;
            menu_ = null;
            stockList_ = null;
            subMenu_ = null;
            bidRange_ = null;
            offerProp_ = null;
            bg_ = null;
            log_ = null;
            dlgWin_ = null;
            followProc_ = null;
            keyboard_ = null;
            scrollInfo_ = new ScrollInfo();
            solritor.Debug.Assert(scrollInfo_ != null);
            ChangeState(ShopScene.State.None);
            ChangeStep(ShopScene.Step.TopMenu);
            prevStepsForSnapshot_ = new Stack<ShopScene.Step>();
            prevStepsForItemDetail_ = new Stack<ShopScene.Step>();
            prevStepsForQuestDetail_ = new Stack<ShopScene.Step>();
            // With the panels nulled above, these calls mainly record false into isDisp_ and
            // isOperate_; any panel reference not nulled here also receives the flags.
            SetUIEnable(false);
            SetDisp(false);
            SetOperate(false);
            isDlgWinConceal_ = false;
            procCount_ = 0;
            SetTownType(TownType.None);
            SetSpotType(SpotType.None);
            shopID_ = null;
            selectItemID_ = null;
            selectItemID2_ = null;
            selectItemKey_ = null;
            selectItemKey2_ = null;
            selectItemEquip_ = null;
            selectItemEquip2_ = null;
            selectItemEquipForSynthResult_ = null;
            selectItemEquipsForDetail_ = new Stack<EquipmentData>();
            selectItemQuestsForDetail_ = new Stack<QuestData>();
            selectItemQuantity_ = 0;
            selectItemPrice_ = 0;
            selectItemComment_ = null;
            selectJob_ = PlayerJob.Warrior;
            selectPropertyIndex_ = 0;
            selectPlayerForDetail_ = null;
            productID_ = null;
            isGoodsShopOnlyForSell_ = false;
            isBazaarFiltered_ = false;
            isGuildCleared_ = false;
            churchPartyPlayers_ = null;
            listScrollPos_ = Vector2.zero;
            listScrollPos2_ = Vector2.zero;
            selectScrollPos_ = Vector2.zero;
            quantityScrollPos_ = Vector2.zero;
            // Applies the freshly reset flags so panel state matches the reset step before the
            // first Update.
            SetupDisp();
        }

        /// <summary>
        /// Tears down the scene: it calls PlayBGM(false) on the current town sequence, terminates
        /// the keyboard, destroys every panel and nulls the stacks and scroll info, so Init is
        /// required before the scene is used again.
        /// </summary>
        public void Term()
        {
            // Casts the current sequence to TownSeqObj; it throws if the active sequence is some
            // other type.
            var currentSequence = (TownSeqObj)(object)SequenceMng.GetInstance().GetCurrentSequence();
            currentSequence.PlayBGM(false);
            if (keyboard_ != null)
            {
                keyboard_.Terminate();
                keyboard_ = null;
            }
            DestroyTagParser();
            DestroyFollowProcess();
            DestroyDialogWindow();
            DestroyBg();
            DestroyQuestDisplay();
            DestroyItemDisplay();
            DestroySnapshotDisplay();
            DestroyOfferProperty();
            DestroyBidRange();
            DestroySubMenu();
            DestroyStockList();
            DestroyMenu();
            DestroyInventoryBanner();
            DestroyBanner();
            DestroyLog();
            churchPartyPlayers_ = null;
            selectItemQuestsForDetail_ = null;
            selectItemEquipsForDetail_ = null;
            prevStepsForQuestDetail_ = null;
            prevStepsForItemDetail_ = null;
            prevStepsForSnapshot_ = null;
            scrollInfo_ = null;
        }

        /// <summary>
        /// Forwards the flag to every existing panel as is, without the per-step use predicates
        /// that SetDisp and SetOperate apply.
        /// </summary>
        public void SetUIEnable(bool isUIEnable)
        {
            if (banner_ != null)
            {
                banner_.SetUIEnable(isUIEnable);
            }
            if (invBanner_ != null)
            {
                invBanner_.SetUIEnable(isUIEnable);
            }
            if (menu_ != null)
            {
                menu_.SetUIEnable(isUIEnable);
            }
            if (stockList_ != null)
            {
                stockList_.SetUIEnable(isUIEnable);
            }
            if (subMenu_ != null)
            {
                subMenu_.SetUIEnable(isUIEnable);
            }
            if (bidRange_ != null)
            {
                bidRange_.SetUIEnable(isUIEnable);
            }
            if (offerProp_ != null)
            {
                offerProp_.SetUIEnable(isUIEnable);
            }
            if (snapshot_ != null)
            {
                snapshot_.SetUIEnable(isUIEnable);
            }
            if (itemDisp_ != null)
            {
                itemDisp_.SetUIEnable(isUIEnable);
            }
            if (questDisp_ != null)
            {
                questDisp_.SetUIEnable(isUIEnable);
            }
            if (bg_ != null)
            {
                bg_.SetUIEnable(isUIEnable);
            }
            if (log_ != null)
            {
                log_.SetUIEnable(isUIEnable);
            }
            if (dlgWin_ != null)
            {
                dlgWin_.SetUIEnable(isUIEnable);
            }
        }

        /// <summary>
        /// Non-immediate form; each panel decides how it transitions.
        /// </summary>
        public void SetDisp(bool isDisp)
        {
            SetDisp(isDisp, false);
        }

        /// <summary>
        /// Stores the scene flag, then gives each panel isDisp &amp;&amp; its use predicate. For
        /// example, with isDisp true and step_ at TopMenu, menu_ is shown and invBanner_ is hidden,
        /// and at GoodsShop_ItemSellSelect the reverse holds.
        /// </summary>
        public void SetDisp(bool isDisp, bool isImmediately)
        {
            isDisp_ = isDisp;
            if (banner_ != null)
            {
                banner_.SetDisp(isDisp_ && IsBannerUse(), isImmediately);
            }
            if (invBanner_ != null)
            {
                invBanner_.SetDisp(isDisp_ && IsInventoryBannerUse(), isImmediately);
            }
            if (menu_ != null)
            {
                menu_.SetDisp(isDisp_ && IsMenuUse(), isImmediately);
            }
            if (stockList_ != null)
            {
                stockList_.SetDisp(isDisp_ && IsStockListUse(), isImmediately);
            }
            if (subMenu_ != null)
            {
                subMenu_.SetDisp(isDisp_ && IsSubMenuUse(), isImmediately);
            }
            if (bidRange_ != null)
            {
                bidRange_.SetDisp(isDisp_ && IsBidRangeUse(), isImmediately);
            }
            if (offerProp_ != null)
            {
                offerProp_.SetDisp(isDisp_ && IsOfferPropertyUse(), isImmediately);
            }
            if (snapshot_ != null)
            {
                snapshot_.SetDisp(isDisp_ && IsSnapshotDisplayUse(), isImmediately);
            }
            if (itemDisp_ != null)
            {
                itemDisp_.SetDisp(isDisp_ && IsItemDisplayUse(), isImmediately);
            }
            if (questDisp_ != null)
            {
                questDisp_.SetDisp(isDisp_ && IsQuestDisplayUse(), isImmediately);
            }
            if (bg_ != null)
            {
                bg_.SetDisp(isDisp_ && IsBgUse(), isImmediately);
            }
            if (log_ != null)
            {
                log_.SetDisp(isDisp_, isImmediately);
            }
            if (dlgWin_ != null)
            {
                dlgWin_.SetDisp(isDisp_ && IsDialogWindowUse(), isImmediately);
            }
        }

        /// <summary>
        /// Like SetDisp, each panel is operable only when the scene is operable and its use
        /// predicate holds for step_.
        /// </summary>
        public void SetOperate(bool isOperate)
        {
            isOperate_ = isOperate;
            if (banner_ != null)
            {
                banner_.SetOperate(isOperate_ && IsBannerUse());
            }
            if (invBanner_ != null)
            {
                invBanner_.SetOperate(isOperate_ && IsInventoryBannerUse());
            }
            if (menu_ != null)
            {
                menu_.SetOperate(isOperate_ && IsMenuUse());
            }
            if (stockList_ != null)
            {
                // Also blocks list input while the dialog window is busy in modal use, so taps
                // cannot reach the list behind an open modal dialog.
                stockList_.SetOperate(isOperate_ && IsStockListUse() && !(IsDialogWindowBusy() && IsDialogWindowUseModal()));
            }
            if (subMenu_ != null)
            {
                subMenu_.SetOperate(isOperate_ && IsSubMenuUse());
            }
            if (bidRange_ != null)
            {
                bidRange_.SetOperate(isOperate_ && IsBidRangeUse());
            }
            if (offerProp_ != null)
            {
                offerProp_.SetOperate(isOperate_ && IsOfferPropertyUse());
            }
            if (snapshot_ != null)
            {
                snapshot_.SetOperate(isOperate_ && IsSnapshotDisplayUse());
            }
            if (itemDisp_ != null)
            {
                itemDisp_.SetOperate(isOperate_ && IsItemDisplayUse());
            }
            if (questDisp_ != null)
            {
                questDisp_.SetOperate(isOperate_ && IsQuestDisplayUse());
            }
            if (bg_ != null)
            {
                bg_.SetOperate(isOperate_ && IsBgUse());
            }
            if (log_ != null)
            {
                log_.SetOperate(isOperate_);
            }
            if (dlgWin_ != null)
            {
                dlgWin_.SetOperate(isOperate_ && IsDialogWindowUse());
            }
        }

        /// <summary>
        /// Handles the bottom navigation bar: BACK steps backwards through the shop flow, guide
        /// buttons open external pages, and the remaining buttons act only in the steps that offer
        /// them.
        /// </summary>
        public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
        {
            if (id == HomeNaviBar.BTN_ID.BACK)
            {
                // An active follow process consumes the back press; step handling runs only on a
                // later press.
                if (followProc_.IsFollowProcess())
                {
                    followProc_.CancelFollowProcess();
                    return;
                }
                switch (step_)
                {
                // Root steps of each shop type: backing out leaves the scene.
                case ShopScene.Step.TopMenu:
                case ShopScene.Step.Bank_GoldQuantity:
                case ShopScene.Step.Guild_QuestSelect:
                case ShopScene.Step.Church_JobSelect:
                    ChangeState(ShopScene.State.Leave);
                    break;
                case ShopScene.Step.Make_ItemSelect:
                case ShopScene.Step.Make_Processing:
                case ShopScene.Step.Make_Processed:
                case ShopScene.Step.Synthesis_ItemRecipe:
                case ShopScene.Step.GoodsShop_ItemBuySelect:
                case ShopScene.Step.GoodsShop_ItemSellSelect:
                case ShopScene.Step.Bazaar_ItemOfferList:
                    // In the sell-only goods shop, back from sell-select leaves the scene only
                    // while IsCommandViewing is true; otherwise the press is ignored.
                    if (step_ == ShopScene.Step.GoodsShop_ItemSellSelect && isGoodsShopOnlyForSell_)
                    {
                        if (IsCommandViewing())
                        {
                            ChangeState(ShopScene.State.Leave);
                        }
                    }
                    else
                    {
                        SetupStep(ShopScene.Step.TopMenu);
                    }
                    break;
                // Clearing and then seeding scrollInfo_ before SetupStep makes the restored list
                // reopen at the position saved when it was left.
                case ShopScene.Step.Bazaar_ItemOfferSelect:
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(listScrollPos_);
                    SetupStep(ShopScene.Step.Bazaar_ItemOfferList);
                    break;
                case ShopScene.Step.Make_ItemQuantity:
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(selectScrollPos_);
                    SetupStep(ShopScene.Step.Make_ItemSelect);
                    break;
                case ShopScene.Step.Make_ItemRecipe:
                    // Blacksmith and Strengthen go back to the quantity step; every other
                    // synthesis type goes back to item selection.
                    if (selectSynthType_ == SynthesisType.Blacksmith)
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(quantityScrollPos_);
                        dlgWin_.CancelDialog();
                        SetupStep(ShopScene.Step.Make_ItemQuantity);
                    }
                    else if (selectSynthType_ == SynthesisType.Strengthen)
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(quantityScrollPos_);
                        dlgWin_.CancelDialog();
                        SetupStep(ShopScene.Step.Make_ItemQuantity);
                    }
                    else
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(selectScrollPos_);
                        dlgWin_.CancelDialog();
                        SetupStep(ShopScene.Step.Make_ItemSelect);
                    }
                    break;
                case ShopScene.Step.Make_ItemConfirm:
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(selectScrollPos_);
                    dlgWin_.CancelDialog();
                    SetupStep(ShopScene.Step.Make_ItemSelect);
                    break;
                case ShopScene.Step.Synthesis_ItemSelect:
                case ShopScene.Step.Synthesis_ItemPreview:
                    scrollInfo_.Clear();
                    SetupStep(ShopScene.Step.Synthesis_ItemRecipe);
                    break;
                case ShopScene.Step.Synthesis_ItemConfirm:
                    dlgWin_.CancelDialog();
                    SetupStep(ShopScene.Step.Synthesis_ItemPreview);
                    break;
                case ShopScene.Step.GoodsShop_ItemBuyConfirm:
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(selectScrollPos_);
                    dlgWin_.CancelDialog();
                    SetupStep(ShopScene.Step.GoodsShop_ItemBuySelect);
                    break;
                case ShopScene.Step.GoodsShop_ItemSellQuantity:
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(selectScrollPos_);
                    SetupStep(ShopScene.Step.GoodsShop_ItemSellSelect);
                    break;
                case ShopScene.Step.GoodsShop_ItemSellConfirm:
                    // A non-equipment item held more than once went through the quantity step, so
                    // back returns there; for example, 3 of a consumable returns to quantity,
                    // while equipment or a single item returns to selection.
                    if (!EquipmentData.IsValidID(selectItemID_) && InventoryData.Inventory.GetPossessNum(selectItemID_) > 1)
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(quantityScrollPos_);
                        dlgWin_.CancelDialog();
                        SetupStep(ShopScene.Step.GoodsShop_ItemSellQuantity);
                    }
                    else
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(selectScrollPos_);
                        dlgWin_.CancelDialog();
                        SetupStep(ShopScene.Step.GoodsShop_ItemSellSelect);
                    }
                    break;
                // With a filter active, back returns to the filter list at its saved position;
                // otherwise it returns to TopMenu.
                case ShopScene.Step.Bazaar_ItemBidSelect:
                    if (isBazaarFiltered_)
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(listScrollPos_);
                        SetupStep(ShopScene.Step.Bazaar_ItemBidFilter);
                    }
                    else
                    {
                        SetupStep(ShopScene.Step.TopMenu);
                    }
                    break;
                case ShopScene.Step.Bazaar_ItemBidSortOrder:
                case ShopScene.Step.Bazaar_ItemBidFilter_TopMenu:
                case ShopScene.Step.Bazaar_ItemBidConfirm:
                    // Leaving the sort-order step commits the selected sort key, and leaving the
                    // filter top menu turns filtering off; all three steps then return to
                    // bid-select at its saved position.
                    if (step_ == ShopScene.Step.Bazaar_ItemBidSortOrder)
                    {
                        BazaarData.Bazaar.SortSetting.SortKeyType = selectBazaarSortKeyType_;
                    }
                    else if (step_ == ShopScene.Step.Bazaar_ItemBidFilter_TopMenu)
                    {
                        isBazaarFiltered_ = false;
                    }
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(selectScrollPos_);
                    dlgWin_.CancelDialog();
                    SetupStep(ShopScene.Step.Bazaar_ItemBidSelect);
                    break;
                case ShopScene.Step.Bazaar_ItemBidSortOrder_EquipLevel:
                    // Commits the chosen sort job before returning to the sort-order step.
                    BazaarData.Bazaar.SortSetting.SortJob = selectBazaarSortJob_;
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(listScrollPos_);
                    SetupStep(ShopScene.Step.Bazaar_ItemBidSortOrder);
                    break;
                case ShopScene.Step.Bazaar_ItemBidFilter:
                    SetupStep(ShopScene.Step.Bazaar_ItemBidFilter_TopMenu);
                    break;
                case ShopScene.Step.Bazaar_ItemBidFilter_Range:
                case ShopScene.Step.Bazaar_ItemBidFilter_EquipItemType:
                case ShopScene.Step.Bazaar_ItemBidFilter_Essence:
                case ShopScene.Step.Bazaar_ItemBidFilter_Skill:
                case ShopScene.Step.Bazaar_ItemBidFilter_EquipLevel:
                case ShopScene.Step.Bazaar_ItemBidFilter_Resist:
                    // Leaving a filter sub-step commits its setting: range from bidRange_, item
                    // types and essences by parsing checked IDs as enum member names (Enum.Parse
                    // throws on a name that is not a member), and skills as raw IDs; EquipLevel
                    // and Resist commit nothing at this point.
                    if (step_ == ShopScene.Step.Bazaar_ItemBidFilter_Range)
                    {
                        BazaarData.Bazaar.FilterSetting.SetRange(selectBazaarFilterKeyType_, bidRange_.GetMinimum(), bidRange_.GetMaximum());
                    }
                    else if (step_ == ShopScene.Step.Bazaar_ItemBidFilter_EquipItemType)
                    {
                        List<string> checkedItemIDList = stockList_.GetCheckedItemIDList();
                        BazaarData.Bazaar.FilterSetting.SetEquipItemTypes(checkedItemIDList.Select((string x) => (EquipmentItemType)((int)Enum.Parse(typeof(EquipmentItemType), x))).ToList());
                    }
                    else if (step_ == ShopScene.Step.Bazaar_ItemBidFilter_Essence)
                    {
                        List<string> checkedItemIDList2 = stockList_.GetCheckedItemIDList();
                        BazaarData.Bazaar.FilterSetting.SetEssences(checkedItemIDList2.Select((string x) => (Essence)((int)Enum.Parse(typeof(Essence), x))).ToList());
                    }
                    else if (step_ == ShopScene.Step.Bazaar_ItemBidFilter_Skill)
                    {
                        List<string> checkedItemIDList3 = stockList_.GetCheckedItemIDList();
                        BazaarData.Bazaar.FilterSetting.SetSkills(checkedItemIDList3);
                    }
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(listScrollPos_);
                    SetupStep(ShopScene.Step.Bazaar_ItemBidFilter);
                    break;
                case ShopScene.Step.Bazaar_ItemBidFilter_EquipLevel_Range:
                    // Commits the level range for the job in selectBazaarSortJob_ before returning
                    // to the equip-level list at its nested scroll position.
                    BazaarData.Bazaar.FilterSetting.SetEquipLevels(selectBazaarSortJob_, bidRange_.GetMinimum(), bidRange_.GetMaximum());
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(listScrollPos2_);
                    SetupStep(ShopScene.Step.Bazaar_ItemBidFilter_EquipLevel);
                    break;
                case ShopScene.Step.Bazaar_ItemBidFilter_Resist_SkillElement:
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(listScrollPos2_);
                    SetupStep(ShopScene.Step.Bazaar_ItemBidFilter_Resist);
                    break;
                case ShopScene.Step.Bazaar_ItemOfferProperty:
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(selectScrollPos_);
                    SetupStep(ShopScene.Step.Bazaar_ItemOfferSelect);
                    break;
                case ShopScene.Step.Bazaar_ItemOfferConfirm:
                    // Takes the offer panel out of its confirm state so the properties can be
                    // edited again.
                    offerProp_.SetConfirm(false);
                    dlgWin_.CancelDialog();
                    SetupStep(ShopScene.Step.Bazaar_ItemOfferProperty);
                    break;
                case ShopScene.Step.Bazaar_ItemRepurchaseConfirm:
                    scrollInfo_.Clear();
                    scrollInfo_.SetScrollPos(selectScrollPos_);
                    dlgWin_.CancelDialog();
                    SetupStep(ShopScene.Step.Bazaar_ItemOfferList);
                    break;
                case ShopScene.Step.Bank_GoldBuyConfirm:
                    dlgWin_.CancelDialog();
                    SetupStep(ShopScene.Step.Bank_GoldQuantity);
                    break;
                case ShopScene.Step.Church_JobChangeConfirm:
                    dlgWin_.CancelDialog();
                    SetupStep(ShopScene.Step.Church_JobSelect);
                    break;
                case ShopScene.Step.Common_GoldBuy:
                    // Back is accepted only at sub-steps 10 and 11; at any other sub-step the
                    // press does nothing.
                    if (subStep_ == 10 || subStep_ == 11)
                    {
                        stockList_.ResetAllDecide();
                        dlgWin_.CancelDialog();
                        SetupStep(prevStep_);
                    }
                    break;
                case ShopScene.Step.Common_AddInventorySlot:
                    // Here back is also accepted at sub-steps 0 and 1, in addition to 10 and 11.
                    if (subStep_ == 0 || subStep_ == 1 || subStep_ == 10 || subStep_ == 11)
                    {
                        stockList_.ResetAllDecide();
                        dlgWin_.CancelDialog();
                        SetupStep(prevStep_);
                    }
                    break;
                case ShopScene.Step.Common_AddInventorySlotByButton:
                case ShopScene.Step.Common_AddOfferSlotByButton:
                case ShopScene.Step.Common_ReduceTimeByButton:
                    // These button-driven purchases accept back at sub-steps 10, 11, 30 and 31;
                    // each accepted press resets the list's decided state, cancels the dialog and
                    // returns to prevStep_.
                    if (subStep_ == 10 || subStep_ == 11 || subStep_ == 30 || subStep_ == 31)
                    {
                        stockList_.ResetAllDecide();
                        dlgWin_.CancelDialog();
                        SetupStep(prevStep_);
                    }
                    break;
                case ShopScene.Step.Common_Snapshot:
                    // With an empty stack, back on the snapshot screen does nothing.
                    if (prevStepsForSnapshot_.Count > 0)
                    {
                        SetupStep(prevStepsForSnapshot_.Pop());
                    }
                    break;
                case ShopScene.Step.Common_ItemDetail:
                    // The equipment and step stacks are popped independently, and each is skipped
                    // when empty.
                    if (selectItemEquipsForDetail_.Count > 0)
                    {
                        selectItemEquipsForDetail_.Pop();
                    }
                    if (prevStepsForItemDetail_.Count > 0)
                    {
                        SetupStep(prevStepsForItemDetail_.Pop());
                    }
                    break;
                case ShopScene.Step.Common_QuestDetail:
                    if (selectItemQuestsForDetail_.Count > 0)
                    {
                        selectItemQuestsForDetail_.Pop();
                    }
                    if (prevStepsForQuestDetail_.Count > 0)
                    {
                        SetupStep(prevStepsForQuestDetail_.Pop());
                    }
                    break;
                }
            }
            else if (id == HomeNaviBar.BTN_ID.ENHANCE_GUIDE)
            {
                // The guide buttons open their pages through Application.OpenURL with GameConst
                // values and leave the step unchanged.
                Application.OpenURL(GameConst.ENHANCE_GUIDE_URL);
            }
            else if (id == HomeNaviBar.BTN_ID.DECLINE_GUIDE)
            {
                Application.OpenURL(GameConst.DECLINE_GUIDE_URL);
            }
            else if (id == HomeNaviBar.BTN_ID.SYNTHESIZE_GUIDE)
            {
                Application.OpenURL(GameConst.SYNTHESIZE_GUIDE_URL);
            }
            else
            {
                if (id == HomeNaviBar.BTN_ID.SELLER)
                {
                    // From an item detail, SELLER moves on to the seller's snapshot.
                    if (step_ == ShopScene.Step.Common_ItemDetail)
                    {
                        SetupAndChangeStepToSnapshot();
                    }
                }
                else if (id == HomeNaviBar.BTN_ID.SORT)
                {
                    if (step_ == ShopScene.Step.Bazaar_ItemBidSelect)
                    {
                        // Saves the bid list position so that backing out of the sort-order step
                        // can restore it.
                        selectScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(ShopScene.Step.Bazaar_ItemBidSortOrder);
                    }
                }
                else if (id == HomeNaviBar.BTN_ID.FILTER)
                {
                    if (step_ == ShopScene.Step.Bazaar_ItemBidSelect)
                    {
                        // Marks filtering as active before entering the filter menu; this flag
                        // decides where back from bid-select goes.
                        isBazaarFiltered_ = true;
                        selectScrollPos_ = scrollInfo_.GetScrollPos();
                        SetupStep(ShopScene.Step.Bazaar_ItemBidFilter_TopMenu);
                    }
                }
                else if (id == HomeNaviBar.BTN_ID.SEARCH)
                {
                    if (step_ == ShopScene.Step.Bazaar_ItemBidFilter)
                    {
                        SetupStep(ShopScene.Step.Bazaar_ItemBidSearch);
                    }
                }
                else if (id == HomeNaviBar.BTN_ID.ASCENDING || id == HomeNaviBar.BTN_ID.DESCENDING)
                {
                    // The order buttons act only on the sort-order step and write the order
                    // straight into the bazaar sort settings.
                    if (step_ == ShopScene.Step.Bazaar_ItemBidSortOrder)
                    {
                        if (id == HomeNaviBar.BTN_ID.ASCENDING)
                        {
                            selectBazaarSortOrderType_ = BazaarSortOrderType.Ascending;
                        }
                        else if (id == HomeNaviBar.BTN_ID.DESCENDING)
                        {
                            selectBazaarSortOrderType_ = BazaarSortOrderType.Descending;
                        }
                        BazaarData.Bazaar.SortSetting.SortOrderType = selectBazaarSortOrderType_;
                    }
                }
                else if (id == HomeNaviBar.BTN_ID.CURRENT_QUEST || id == HomeNaviBar.BTN_ID.CLEARED_QUEST)
                {
                    if (step_ == ShopScene.Step.Guild_QuestSelect)
                    {
                        // Switches the quest list mode in place without changing step; page
                        // argument 1 and zero offsets are passed the same way for both modes.
                        isGuildCleared_ = (id == HomeNaviBar.BTN_ID.CLEARED_QUEST);
                        if (isGuildCleared_)
                        {
                            stockList_.SetupMode(ShopStockList.Mode.Guild_QuestSelect_Cleared, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
                        }
                        else
                        {
                            stockList_.SetupMode(ShopStockList.Mode.Guild_QuestSelect_Current, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
                        }
                    }
                }
                else if (id == HomeNaviBar.BTN_ID.FOLLOW)
                {
                    // Starts following only when no follow process is running, using the dialog
                    // window and the player selected for detail.
                    if (!followProc_.IsFollowProcess())
                    {
                        followProc_.SetDialogWindow(dlgWin_);
                        followProc_.SetPlayer(selectPlayerForDetail_);
                        followProc_.StartFollowProcess();
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame panel refresh: it clears the conceal flag, then runs each panel's display
        /// setup, with the dialog window last.
        /// </summary>
        private void SetupDisp()
        {
            isDlgWinConceal_ = false;
            SetupLogDisp();
            SetupBannerDisp();
            SetupInventoryBannerDisp();
            SetupMenuDisp();
            SetupStockListDisp();
            SetupSubMenuDisp();
            SetupBidRangeDisp();
            SetupOfferPropertyDisp();
            SetupSnapshotDisplayDisp();
            SetupItemDisplayDisp();
            SetupQuestDisplayDisp();
            SetupBgDisp();
            SetupDialogWindowDisp();
        }

        /// <summary>
        /// Points the home scene's manual popup at the item under the active snapshot or item
        /// display. When both are in use, the item display wins because it is read second; when
        /// neither is in use or the scene is hidden, the popup gets null and Vector3.zero.
        /// </summary>
        private void SetupManualPopup()
        {
            string itemID = null;
            Vector3 pos = Vector3.zero;
            if (isDisp_)
            {
                if (snapshot_ != null && IsSnapshotDisplayUse())
                {
                    itemID = snapshot_.GetManualItemID();
                    pos = snapshot_.GetManualPos();
                }
                if (itemDisp_ != null && IsItemDisplayUse())
                {
                    itemID = itemDisp_.GetManualItemID();
                    pos = itemDisp_.GetManualPos();
                }
            }
            var currentSequence = (TownSeqObj)(object)SequenceMng.GetInstance().GetCurrentSequence();
            currentSequence.GetHomeScene().GetManualPopup().SetItemID(itemID);
            currentSequence.GetHomeScene().GetManualPopup().SetPos(pos);
        }

        /// <summary>
        /// Destroys any existing banner first, so calling it again replaces the banner instead of
        /// leaking the old one.
        /// </summary>
        private void CreateBanner()
        {
            DestroyBanner();
            banner_ = new ShopBanner(spotType_);
            solritor.Debug.Assert(banner_ != null);
        }

        /// <summary>
        /// Calls PreDestroy and drops the reference; a second call finds null and does nothing.
        /// </summary>
        private void DestroyBanner()
        {
            if (banner_ != null)
            {
                banner_.PreDestroy();
                banner_ = null;
            }
        }

        /// <summary>
        /// Reapplies the display and operate flags and ticks the banner each frame, so step changes
        /// show up without an explicit SetDisp call.
        /// </summary>
        private void SetupBannerDisp()
        {
            if (banner_ != null)
            {
                banner_.SetDisp(isDisp_ && IsBannerUse());
                banner_.SetOperate(isOperate_ && IsBannerUse());
                banner_.Update();
            }
        }

        /// <summary>
        /// The banner is in use on every step.
        /// </summary>
        private bool IsBannerUse()
        {
            return true;
        }

        /// <summary>
        /// Replaces any existing inventory banner and sets its message mode for use in the shop.
        /// </summary>
        private void CreateInventoryBanner()
        {
            DestroyInventoryBanner();
            invBanner_ = new InventoryBanner();
            solritor.Debug.Assert(invBanner_ != null);
            invBanner_.SetBannerMessageMode(InventoryBanner.BannerMessageMode.InventoryShop);
        }

        private void DestroyInventoryBanner()
        {
            if (invBanner_ != null)
            {
                invBanner_.PreDestroy();
                invBanner_ = null;
            }
        }

        private void SetupInventoryBannerDisp()
        {
            if (invBanner_ != null)
            {
                invBanner_.SetDisp(isDisp_ && IsInventoryBannerUse());
                invBanner_.SetOperate(isOperate_ && IsInventoryBannerUse());
                invBanner_.Update();
            }
        }

        /// <summary>
        /// True only for the sell-select, offer-select and add-inventory-slot-by-button steps.
        /// </summary>
        private bool IsInventoryBannerUse()
        {
            ShopScene.Step step = this.step_;
            return step == ShopScene.Step.GoodsShop_ItemSellSelect || step == ShopScene.Step.Bazaar_ItemOfferSelect || step == ShopScene.Step.Common_AddInventorySlotByButton;
        }

        /// <summary>
        /// The menu is built from townType_ and spotType_, so both must be set before this call.
        /// </summary>
        private void CreateMenu()
        {
            DestroyMenu();
            menu_ = new ShopMenu();
            solritor.Debug.Assert(menu_ != null);
            menu_.SetupShopInfo(townType_, spotType_);
        }

        private void DestroyMenu()
        {
            if (menu_ != null)
            {
                menu_.PreDestroy();
                menu_ = null;
            }
        }

        private void SetupMenuDisp()
        {
            if (menu_ != null)
            {
                menu_.SetDisp(isDisp_ && IsMenuUse());
                menu_.SetOperate(isOperate_ && IsMenuUse());
                menu_.Update();
            }
        }

        private bool IsMenuUse()
        {
            ShopScene.Step step = this.step_;
            // True only at TopMenu and at the bazaar filter top menu, which both present the menu.
            return step == ShopScene.Step.TopMenu || step == ShopScene.Step.Bazaar_ItemBidFilter_TopMenu;
        }

        /// <summary>
        /// Replaces any existing stock list, passing null to its constructor and marking it for
        /// shop use with SetShop(true).
        /// </summary>
        private void CreateStockList()
        {
            DestroyStockList();
            stockList_ = new ShopStockList(null);
            solritor.Debug.Assert(stockList_ != null);
            stockList_.SetShop(true);
        }
    }
}
