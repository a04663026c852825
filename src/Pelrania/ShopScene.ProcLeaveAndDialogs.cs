/*
 * Runs the closing states of the shop scene, builds every confirmation and notice dialog the shop
 * shows, and answers view-state queries from outside. ProcLeave fades out and hands control back
 * to the town sequence. ProcUnload tears down the scene's parts, frees the shared town bundle and
 * moves to End, and ProcEnd then moves to None. Each Start*Dialog method fills numbered preset
 * slots on the one dlgWin_ window, picks an OK or Yes/No type and a text key, then starts the
 * window with the same layout. The public Is* methods only read step_, state_ and a few flags and
 * selections, and change nothing.
 */
using UnityEngine;

namespace Pelrania
{
    public partial class ShopScene
    {
        /// <summary>
        /// Two sub-steps driven by subStep_. Sub-step 0 starts a fade, stops the town music and
        /// moves to sub-step 1. Sub-step 1 checks each call whether the fade has finished, and only
        /// then asks the town sequence to switch to TownData.Town.CurrentLocation. The explicit
        /// casts throw if the current sequence is not a TownSeqObj.
        /// </summary>
        private void ProcLeave()
        {
            switch (subStep_) {
                case 0:
                    FadeMng.GetInstance().StartFade(-1.0f, 16);
                    TownSeqObj tseq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                    tseq.PlayBGM(false);
                    ChangeSubStep(1);
                    break;

                case 1:
                    if (!FadeMng.GetInstance().IsFading()) {
                        // tseq is declared in case 0, but all switch sections share one scope, so
                        // case 1 reuses the name. It must assign it afresh, because nothing from
                        // the earlier call is kept.
                        tseq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                        tseq.ChangeToTown(TownData.Town.CurrentLocation);
                    }

                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Destroys each part the scene owns, unloads the "town_Common" asset bundle after those
        /// parts are gone, and only then moves to State.End. ProcEnd takes End to None.
        /// </summary>
        private void ProcUnload()
        {
            DestroyTagParser();
            DestroyFollowProcess();
            DestroyDialogWindow();
            DestroyBg();
            DestroyQuestDisplay();
            DestroyItemDisplay();
            DestroySnapshotDisplay();
            DestroyOfferProperty();
            DestroySubMenu();
            DestroyStockList();
            DestroyMenu();
            DestroyInventoryBanner();
            DestroyBanner();
            DestroyLog();

            DataLoader.UnloadAssetBundleFromMemory("town_Common", false);

            ChangeState(State.End);
        }


        /// <summary>
        /// Last step of the Leave, Unload, End chain: End becomes None.
        /// </summary>
        private void ProcEnd()
        {
            ChangeState(State.None);
        }


        /// <summary>
        /// Forwards the update to the follow process. Does nothing while followProc_ is null, for
        /// example before it is created or after DestroyFollowProcess.
        /// </summary>
        private void ProcFollow()
        {
            if (followProc_ != null)
                followProc_.Update();
        }


        /// <summary>
        /// Tells whether taking the stock list's chosen result would overflow the inventory. If the
        /// result ID is a valid EquipmentData ID, it only asks whether the used slots are already
        /// full. Any other ID asks whether adding a quantity of that item would pass the limit. The
        /// quantity comes from the result's equipment data, or is 1 when that data is null.
        /// </summary>
        private bool IsOverInventoryItem()
        {
            bool isOver = false;

            var itemID = stockList_.GetResultItemID();
            if (EquipmentData.IsValidID(itemID)) {
                if (InventoryData.Inventory.IsUsedSlotFull())
                    isOver = true;
            } else {
                var itemEquip = stockList_.GetResultItemEquipmentData();
                var quantity = (itemEquip != null) ? itemEquip.Quantity : 1;
                if (InventoryData.Inventory.IsUsedSlotOverWithItems(itemID, quantity))
                    isOver = true;
            }

            return isOver;
        }


        /// <summary>
        /// Blacksmith confirmation. Maps the stock list's setup result and selectSynthType_ to a
        /// dialog type and text key. Blocking results (Unable, Equipped and the three shortages)
        /// get an OK dialog. Level or job mismatches and None get Yes/No. For example, GoldShortage
        /// gives OK with the GoldShortage key, while None with Synthesis and a quantity of 3 gives
        /// Yes/No with the Make_Quantity key.
        /// </summary>
        private void StartConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult)
        {
            // Slots 0 and 1 are filled first (item name and quantity, or the repurchase fee), so a
            // case below can add or overwrite a slot afterwards.
            SetupConfirmDialogPresetText();

            // dlgType has no initial value, so C#'s definite-assignment rule makes every case,
            // defaults included, set it before StartDialog reads it.
            DialogWindow.DlgType dlgType;
            string dialogText = string.Empty;

            switch (modeSetupResult) {
                case ShopStockList.ModeSetupResult.Unable:
                    dlgType = DialogWindow.DlgType.OK;
                    // Strengthen and Downgrade have their own Unable keys. Synthesis and any other
                    // type, including Fusion and Alchemy, fall to the Make key.
                    switch (selectSynthType_) {
                        case SynthesisType.Synthesis:
                        default :
                            dialogText = "MES_Blacksmith_Confirm_Make_Unable";
                            break;
                        case SynthesisType.Strengthen:
                            dialogText = "MES_Blacksmith_Confirm_Enhance_Unable";
                            break;
                        case SynthesisType.Downgrade:
                            dialogText = "MES_Blacksmith_Confirm_Decline_Unable";
                            break;
                    }
                    break;

                case ShopStockList.ModeSetupResult.Equipped:
                    dlgType = DialogWindow.DlgType.OK;
                    // Only Downgrade gets the Decline key. Every other synthesis type shows the
                    // Enhance key.
                    switch (selectSynthType_) {
                        case SynthesisType.Fusion:
                        case SynthesisType.Strengthen:
                        default:
                            dialogText = "MES_Blacksmith_Confirm_Enhance_Equipped";
                            break;
                        case SynthesisType.Downgrade:
                            dialogText = "MES_Blacksmith_Confirm_Decline_Equipped";
                            break;
                    }
                    break;

                case ShopStockList.ModeSetupResult.IngShortage:
                    dlgType = DialogWindow.DlgType.OK;
                    dialogText = "MES_Blacksmith_Confirm_IngShortage";
                    break;

                case ShopStockList.ModeSetupResult.GoldShortage:
                    dlgType = DialogWindow.DlgType.OK;
                    dialogText = "MES_Blacksmith_Confirm_GoldShortage";
                    break;

                case ShopStockList.ModeSetupResult.IngGoldShortage:
                    dlgType = DialogWindow.DlgType.OK;
                    dialogText = "MES_Blacksmith_Confirm_IngGoldShortage";
                    break;

                case ShopStockList.ModeSetupResult.CurLevelShortage:
                case ShopStockList.ModeSetupResult.CurJobExcluded:
                    {
                        // Slot 2 gets the local player's job name, looked up as "MES_Job_" plus
                        // the job value. If MyPlayer is null, slot 2 is not set here.
                        var my = PlayerMng.GetInstance().MyPlayer;
                        if (my != null) {
                            dlgWin_.SetPresetText(2, TextMng.GetTextObj("MES_Job_" + my.Job.ToString()).GetDispText(0));
                        }
                    }

                    dlgType = DialogWindow.DlgType.YesNo;
                    // In this and the next three switches only Fusion picks a Synthesize key.
                    // Every other type, default included, picks the Make key.
                    if (modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
                        switch (selectSynthType_) {
                            case SynthesisType.Strengthen:
                            case SynthesisType.Synthesis:
                            default:  // 実際は起きない
                                dialogText = "MES_Blacksmith_Confirm_Make_CurJobExcluded";
                                break;
                            case SynthesisType.Fusion:
                                dialogText = "MES_Blacksmith_Confirm_Synthesize_CurJobExcluded";
                                break;
                        }
                    } else {
                        switch (selectSynthType_) {
                            case SynthesisType.Strengthen:
                            case SynthesisType.Synthesis:
                            default:  // 実際は起きない
                                dialogText = "MES_Blacksmith_Confirm_Make_CurLevelShortage";
                                break;
                            case SynthesisType.Fusion:
                                dialogText = "MES_Blacksmith_Confirm_Synthesize_CurLevelShortage";
                                break;
                        }
                    }
                    break;

                // Unlike the Cur* pair, these results set no job name in slot 2.
                case ShopStockList.ModeSetupResult.AllLevelShortage:
                case ShopStockList.ModeSetupResult.AllJobExcluded:
                    dlgType = DialogWindow.DlgType.YesNo;
                    if (modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
                        switch (selectSynthType_) {
                            case SynthesisType.Strengthen:
                            case SynthesisType.Synthesis:
                            default:  // 実際は起きない
                                dialogText = "MES_Blacksmith_Confirm_Make_AllJobExcluded";
                                break;
                            case SynthesisType.Fusion:
                                dialogText = "MES_Blacksmith_Confirm_Synthesize_AllJobExcluded";
                                break;
                        }
                    } else {
                        switch (selectSynthType_) {
                            case SynthesisType.Strengthen:
                            case SynthesisType.Synthesis:
                            default:  // 実際は起きない
                                dialogText = "MES_Blacksmith_Confirm_Make_AllLevelShortage";
                                break;
                            case SynthesisType.Fusion:
                                dialogText = "MES_Blacksmith_Confirm_Synthesize_AllLevelShortage";
                                break;
                        }
                    }
                    break;

                case ShopStockList.ModeSetupResult.None:
                default:
                    // この操作を行いますか？
                    dlgType = DialogWindow.DlgType.YesNo;
                    // Alchemy and Synthesis choose the _Quantity key only when selectItemQuantity_
                    // is above 1, so 1 gives the plain key and 2 gives _Quantity. Strengthen
                    // always uses its _Quantity key. Downgrade and Fusion have one key each.
                    switch (selectSynthType_) {
                        case SynthesisType.Alchemy:
                        default:  // 実際は起きない
                            if (selectItemQuantity_ > 1) {
                                dialogText = "MES_Blacksmith_Confirm_Alchemy_Quantity";
                            } else {
                                dialogText = "MES_Blacksmith_Confirm_Alchemy";
                            }
                            break;
                        case SynthesisType.Synthesis:
                            if (selectItemQuantity_ > 1) {
                                dialogText = "MES_Blacksmith_Confirm_Make_Quantity";
                            } else {
                                dialogText = "MES_Blacksmith_Confirm_Make";
                            }
                            break;
                        case SynthesisType.Strengthen:
                            dialogText = "MES_Blacksmith_Confirm_Enhance_Quantity";
                            break;
                        case SynthesisType.Downgrade:
                            dialogText = "MES_Blacksmith_Confirm_Decline";
                            break;
                        case SynthesisType.Fusion:
                            dialogText = "MES_Blacksmith_Confirm_Synthesize";
                            break;
                    }
                    break;
            }

            // This block appears in every Start*Dialog method: full width is set before
            // StartDialog, and position (0, -400, 0), bottom tail alignment, hidden tail,
            // forefront, opaque and upward entry are set after it.
            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// Goods-shop version for buying and selling. Only Equipped and GoldShortage block with an
        /// OK dialog. Unlike the blacksmith dialog, Unable falls through to the normal Yes/No
        /// confirmation.
        /// </summary>
        private void StartItemBuySellConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult)
        {
            SetupConfirmDialogPresetText();

            DialogWindow.DlgType dlgType;
            string dialogText = string.Empty;

            switch (modeSetupResult) {
                case ShopStockList.ModeSetupResult.Equipped:
                    dlgType = DialogWindow.DlgType.OK;
                    dialogText = "MES_GoodsShop_Confirm_Sell_Equipped";
                    break;

                case ShopStockList.ModeSetupResult.GoldShortage:
                    dlgType = DialogWindow.DlgType.OK;
                    dialogText = "MES_GoodsShop_Confirm_Buy_GoldShortage";
                    break;

                case ShopStockList.ModeSetupResult.CurLevelShortage:
                case ShopStockList.ModeSetupResult.CurJobExcluded:
                    {
                        // Same job-name fill for slot 2 as in the blacksmith dialog. Nothing is
                        // set when there is no local player.
                        var my = PlayerMng.GetInstance().MyPlayer;
                        if (my != null) {
                            dlgWin_.SetPresetText(2, TextMng.GetTextObj("MES_Job_" + my.Job.ToString()).GetDispText(0));
                        }
                    }

                    dlgType = DialogWindow.DlgType.YesNo;
                    if (modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
                        dialogText = "MES_GoodsShop_Confirm_Buy_CurJobExcluded";
                    } else {
                        dialogText = "MES_GoodsShop_Confirm_Buy_CurLevelShortage";
                    }
                    break;

                case ShopStockList.ModeSetupResult.AllLevelShortage:
                case ShopStockList.ModeSetupResult.AllJobExcluded:
                    dlgType = DialogWindow.DlgType.YesNo;
                    if (modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
                        dialogText = "MES_GoodsShop_Confirm_Buy_AllJobExcluded";
                    } else {
                        dialogText = "MES_GoodsShop_Confirm_Buy_AllLevelShortage";
                    }
                    break;

                case ShopStockList.ModeSetupResult.Unable:
                case ShopStockList.ModeSetupResult.None:
                default:
                    // この操作を行いますか？
                    dlgType = DialogWindow.DlgType.YesNo;
                    // Any action other than Buy, including Num, uses the Sell keys. The _Quantity
                    // variant is chosen when selectItemQuantity_ is above 1.
                    if (selectGoodsShopActionType_ == GoodsShopActionType.Buy) {
                        if (selectItemQuantity_ > 1) {
                            dialogText = "MES_GoodsShop_Confirm_Buy_Quantity";
                        } else {
                            dialogText = "MES_GoodsShop_Confirm_Buy";
                        }
                    } else {
                        if (selectItemQuantity_ > 1) {
                            dialogText = "MES_GoodsShop_Confirm_Sell_Quantity";
                        } else {
                            dialogText = "MES_GoodsShop_Confirm_Sell";
                        }
                    }
                    break;
            }

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// Bazaar version with three branches on selectBazaarActionType_. Repurchase blocks only on
        /// GoldShortage. Bid mirrors the goods-shop buy checks and keys. Every other value, Offer
        /// or Num, checks the offer's equipped, quantity and price results.
        /// </summary>
        private void StartItemBidOfferConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult)
        {
            SetupConfirmDialogPresetText();

            DialogWindow.DlgType dlgType;
            string dialogText = string.Empty;

            // For Repurchase, SetupConfirmDialogPresetText has put the fee-adjusted price in slot
            // 0 instead of the item name.
            if (selectBazaarActionType_ == BazaarActionType.Repurchase) {
                switch (modeSetupResult) {
                    case ShopStockList.ModeSetupResult.GoldShortage:
                        dlgType = DialogWindow.DlgType.OK;
                        dialogText = "MES_GoodsShop_Confirm_Buy_GoldShortage";
                        break;

                    case ShopStockList.ModeSetupResult.None:
                    default:
                        // この操作を行いますか？
                        dlgType = DialogWindow.DlgType.YesNo;
                        dialogText = "MES_GoodsShop_Confirm_Repurchase";
                        break;
                }
            } else if (selectBazaarActionType_ == BazaarActionType.Bid) {
                switch (modeSetupResult) {
                    case ShopStockList.ModeSetupResult.GoldShortage:
                        dlgType = DialogWindow.DlgType.OK;
                        dialogText = "MES_GoodsShop_Confirm_Buy_GoldShortage";
                        break;

                    case ShopStockList.ModeSetupResult.CurLevelShortage:
                    case ShopStockList.ModeSetupResult.CurJobExcluded:
                        {
                            var my = PlayerMng.GetInstance().MyPlayer;
                            if (my != null) {
                                dlgWin_.SetPresetText(2, TextMng.GetTextObj("MES_Job_" + my.Job.ToString()).GetDispText(0));
                            }
                        }

                        dlgType = DialogWindow.DlgType.YesNo;
                        if (modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
                            dialogText = "MES_GoodsShop_Confirm_Buy_CurJobExcluded";
                        } else {
                            dialogText = "MES_GoodsShop_Confirm_Buy_CurLevelShortage";
                        }
                        break;

                    case ShopStockList.ModeSetupResult.AllLevelShortage:
                    case ShopStockList.ModeSetupResult.AllJobExcluded:
                        dlgType = DialogWindow.DlgType.YesNo;
                        if (modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
                            dialogText = "MES_GoodsShop_Confirm_Buy_AllJobExcluded";
                        } else {
                            dialogText = "MES_GoodsShop_Confirm_Buy_AllLevelShortage";
                        }
                        break;

                    case ShopStockList.ModeSetupResult.Unable:
                    case ShopStockList.ModeSetupResult.None:
                    default:
                        // この操作を行いますか？
                        dlgType = DialogWindow.DlgType.YesNo;
                        // Same quantity rule as for goods-shop buys: above 1 picks the
                        // Buy_Quantity key.
                        if (selectItemQuantity_ > 1) {
                            dialogText = "MES_GoodsShop_Confirm_Buy_Quantity";
                        } else {
                            dialogText = "MES_GoodsShop_Confirm_Buy";
                        }
                        break;
                }
            } else {    // 出品時
                switch (modeSetupResult) {
                    case ShopStockList.ModeSetupResult.Equipped:
                        dlgType = DialogWindow.DlgType.OK;
                        dialogText = "MES_Bazaar_Confirm_Equipped";
                        break;

                    case ShopStockList.ModeSetupResult.Offer_QuantityTooFew:
                        dlgType = DialogWindow.DlgType.OK;
                        dialogText = "MES_Bazaar_Confirm_QuantityTooFew";
                        break;

                    case ShopStockList.ModeSetupResult.Offer_QuantityTooMuch:
                        dlgType = DialogWindow.DlgType.OK;
                        dialogText = "MES_Bazaar_Confirm_QuantityTooMuch";
                        break;

                    case ShopStockList.ModeSetupResult.Offer_PriceTooFew:
                        // Overwrites slot 0, which SetupConfirmDialogPresetText filled with the
                        // item name, with the literal 10 as text. The PriceTooMuch case below does
                        // the same with 10000.
                        dlgWin_.SetPresetText(0, 10.ToString());
                        dlgType = DialogWindow.DlgType.OK;
                        dialogText = "MES_Bazaar_Confirm_PriceTooFew";
                        break;

                    case ShopStockList.ModeSetupResult.Offer_PriceTooMuch:
                        dlgWin_.SetPresetText(0, 10000.ToString());
                        dlgType = DialogWindow.DlgType.OK;
                        dialogText = "MES_Bazaar_Confirm_PriceTooMuch";
                        break;

                    case ShopStockList.ModeSetupResult.Unable:
                    case ShopStockList.ModeSetupResult.None:
                    default:
                        // この操作を行いますか？
                        dlgType = DialogWindow.DlgType.YesNo;
                        dialogText = "MES_Bazaar_Confirm";
                        break;
                }
            }


            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// Yes/No dialog for buying gold. Slot 0 gets the product name that the billing service
        /// returns for selectItemID_. It does not call SetupConfirmDialogPresetText, so slot 1 is
        /// not set here.
        /// </summary>
        private void StartBuyGoldConfirmDialog()
        {
            dlgWin_.SetPresetText(0, BillingServiceLocator.GetService().GetProductName(selectItemID_));

            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string dialogText = "MES_Bank_Confirm_BuyGold";

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// Yes/No dialog for a job change. Slot 0 gets the display text of the "MES_Job_" key built
        /// from selectJob_.
        /// </summary>
        private void StartChangeJobConfirmDialog()
        {
            TextObj jobName = TextMng.GetTextObj("MES_Job_" + selectJob_);
            dlgWin_.SetPresetText(0, jobName.GetDispText(0));

            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string dialogText = "MES_Church_Confirm_ChangeJob";

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// Yes/No dialog for adding inventory slots. The literals 5 and 100 go into presets 0 and 1
        /// of parser_, not of dlgWin_. The parsed "MES_Inventory_Item_AddSlot" text is the first
        /// argument of DialogYesNoParam, whose yes button is styled Important. parser_ must have
        /// been made by CreateTagParser, or this throws. isByButton picks the Inventory key when
        /// true and the GoodsShop key when false.
        /// </summary>
        private void StartAddSlotConfirmDialog(bool isByButton)
        {
            parser_.SetPresetText(0, 5.ToString());
            parser_.SetPresetText(1, 100.ToString());
            string s = parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0));

            var yesNoParam = new DialogYesNoParam(s, null);
            yesNoParam.yesButtonType = GameConst.CommonButtonType.Important;

            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string dialogText = isByButton ? "MES_Inventory_Confirm_AddSlot" : "MES_GoodsShop_Confirm_AddSlot";

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText, yesNoParam);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        private void StartAddSlotNotifyDialog()
        {
            // Shows InventoryData.Inventory.SlotNum as read at the time of the call.
            dlgWin_.SetPresetText(0, InventoryData.Inventory.SlotNum.ToString());

            DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
            string dialogText = "MES_Inventory_Notify_AddSlot";

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// Yes/No dialog for buying one more bazaar offering slot. The price is the total from the
        /// current count to one more, so with 3 slots it asks GetOfferingSlotTotalPrice(3, 4).
        /// Count and price go into parser_ slots 0 and 1, and the parsed text is passed to
        /// DialogYesNoParam as in StartAddSlotConfirmDialog.
        /// </summary>
        private void StartAddOfferSlotConfirmDialog()
        {
            int baseOfferingSlots = PlayerDataHelper.GetCurrentTownMyOfferingSlots();
            int addSlots = 1;
            int addPrice = BazaarData.GetOfferingSlotTotalPrice(baseOfferingSlots, baseOfferingSlots + addSlots);
            parser_.SetPresetText(0, addSlots.ToString());
            parser_.SetPresetText(1, addPrice.ToString());
            string s = parser_.ParseText(TextMng.GetTextObj("MES_Bazaar_Item_AddSlot").GetDispText(0));

            var yesNoParam = new DialogYesNoParam(s, null);
            yesNoParam.yesButtonType = GameConst.CommonButtonType.Important;

            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string dialogText = "MES_Bazaar_Confirm_AddSlot";

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText, yesNoParam);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        private void StartAddOfferSlotNotifyDialog()
        {
            // Reads the offering-slot count at the time of the call and shows it in slot 0.
            int myOffers = PlayerDataHelper.GetCurrentTownMyOfferingSlots();
            dlgWin_.SetPresetText(0, myOffers.ToString());

            DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
            string dialogText = "MES_Bazaar_Notify_AddSlot";

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// Yes/No dialog for shortening a blacksmith job, built the same way as the add-slot
        /// dialogs. The values placed in parser_ are the fixed literals 1 and 50, not computed
        /// ones.
        /// </summary>
        private void StartReduceTimeConfirmDialog()
        {
            int minutes = 1;
            int money = 50;
            parser_.SetPresetText(0, minutes.ToString());
            parser_.SetPresetText(1, money.ToString());
            string s = parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_ReduceTime").GetDispText(0));

            var yesNoParam = new DialogYesNoParam(s, null);
            yesNoParam.yesButtonType = GameConst.CommonButtonType.Important;

            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string dialogText = "MES_Blacksmith_Confirm_ReduceTime";

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText, yesNoParam);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// OK notice after shortening a job. It reads the synthesis state of the selected slot in
        /// this town and spot. A Processed slot shows the Processed key. Any other state shows the
        /// Processing key and puts the time left until the slot's end time in slot 0.
        /// </summary>
        private void StartReduceTimeNotifyDialog()
        {
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
            string dialogText;
            if (ShopDataHelper.GetShopSlotSynthesisState(townType_, spotType_, selectSynthType_, selectSlotIndex_) == SynthesisState.Processed) {
                dialogText = "MES_Blacksmith_Notify_ReduceTime_Processed";
            } else {
                dialogText = "MES_Blacksmith_Notify_ReduceTime_Processing";
                System.DateTime endDateTime = ShopDataHelper.GetShopSlotSynthesisEndDateTime(townType_, spotType_, selectSynthType_, selectSlotIndex_);
                dlgWin_.SetPresetText(0, TimelineDataHelper.GetTimeLeftString(endDateTime));
            }

            dlgWin_.SetFullWidth(true);
            dlgWin_.StartDialog(dlgType, dialogText);
            dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
            dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin_.SetTailDisp(false);
            dlgWin_.SetForefront(true);
            dlgWin_.SetTransparent(false);
            dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }


        /// <summary>
        /// Fills dialog slots 0 and 1 for the confirmation methods. It reads
        /// selectBazaarActionType_ for every caller, blacksmith and goods shop included. Unless
        /// that field is Repurchase, slot 0 gets the item name and slot 1 gets selectItemQuantity_.
        /// </summary>
        private void SetupConfirmDialogPresetText()
        {
            string s = string.Empty;
            // Name lookup order: the selected equipment's own display name, then a text key chosen
            // by which ID table accepts selectItemID_. Equipment uses the "MES_Equip_" prefix, and
            // consumables and ingredients use "MES_". An ID no table accepts leaves the name
            // empty.
            if (selectItemEquip_ != null) {
                s = selectItemEquip_.GetDispName();
            } else {
                TextObj textObj = null;
                if (EquipmentItemData.IsValidID(selectItemID_))
                    textObj = TextMng.GetTextObj("MES_Equip_" + selectItemID_);
                else if (ConsumableItemData.IsValidID(selectItemID_))
                    textObj = TextMng.GetTextObj("MES_" + selectItemID_);
                else if (IngredientItemData.IsValidID(selectItemID_))
                    textObj = TextMng.GetTextObj("MES_" + selectItemID_);

                if (textObj != null)
                    s = textObj.GetDispText(0);
            }

            if (selectBazaarActionType_ != BazaarActionType.Repurchase) {
                dlgWin_.SetPresetText(0, s);
                dlgWin_.SetPresetText(1, selectItemQuantity_.ToString());
            } else {
                // Repurchase path: selectItemEquip_ must be non-null, since its ArticleKey is read
                // directly. The key is looked up in the player's own bazaar offerings. Slot 0 then
                // shows GetFeePrice of the stored price and the bazaar fee, not the name. If the
                // key is missing, neither slot is set.
                EquipmentData bazaarItem = null;
                var myOffers = BazaarData.Bazaar.MyOfferingEquipmentItems;
                myOffers.TryGetValue(selectItemEquip_.ArticleKey, out bazaarItem);
                if (bazaarItem != null) {
                    dlgWin_.SetPresetText(0, BazaarData.Bazaar.GetFeePrice(bazaarItem.Price, BazaarData.Bazaar.Fee).ToString());
                    dlgWin_.SetPresetText(1, selectItemQuantity_.ToString());
                }
            }
        }


        private void CreateTagParser()
        {
            // Creates the parser that the add-slot and reduce-time dialogs use for their Yes/No
            // parameters.
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }


        private void DestroyTagParser()
        {
            // Calls PreDestroy before dropping the reference, and clears it so a second call does
            // nothing.
            if (parser_ != null) {
                parser_.PreDestroy();
                parser_ = null;
            }
        }


        //----------------------------------------------------
        // 外部からのアクセス
        //----------------------------------------------------
        public bool IsCommandViewing()
        {
            if (state_ == State.Main) {
                // 商店の売却だけを行っていて、売却するアイテムがなければ、戻るしかない
                if (isGoodsShopOnlyForSell_) {
                    // In a sell-only shop, the commands stay hidden while the bag
                    // is still over its limit, so the player sells first.
                    if (step_ == Step.GoodsShop_ItemSellSelect && InventoryData.Inventory.IsUsedSlotOver()) {
                        return false;
                    }
                }

                return true;
            }

            // Any state other than Main, including Enter, Leave and Unload, hides the commands.
            return false;
        }


        // 強化窓口
        public bool IsBlacksmithEnhanceViewing()
        {
            // True only while a Make_* step is active and the selected synthesis type is
            // Strengthen. Any other step gives false whatever the type.
            switch (step_) {
                case Step.Make_ItemSelect:
                case Step.Make_ItemQuantity:
                case Step.Make_ItemRecipe:
                case Step.Make_ItemConfirm:
                case Step.Make_Processing:
                case Step.Make_Processed:
                    return selectSynthType_ == SynthesisType.Strengthen;

                default:
                    break;
            }

            return false;
        }


        // 分解窓口
        public bool IsBlacksmithDeclineViewing()
        {
            // Same steps as the enhance check, but true only for Downgrade.
            switch (step_) {
                case Step.Make_ItemSelect:
                case Step.Make_ItemQuantity:
                case Step.Make_ItemRecipe:
                case Step.Make_ItemConfirm:
                case Step.Make_Processing:
                case Step.Make_Processed:
                    return selectSynthType_ == SynthesisType.Downgrade;

                default:
                    break;
            }

            return false;
        }


        // 合成窓口
        public bool IsBlacksmithSynthesizeViewing()
        {
            // Unlike the two checks above, this covers the Synthesis_* steps plus Make_Processing
            // and Make_Processed, but not Make_ItemSelect through Make_ItemConfirm. It is true
            // there only when the type is Fusion.
            switch (step_) {
                case Step.Make_Processing:
                case Step.Make_Processed:
                case Step.Synthesis_ItemRecipe:
                case Step.Synthesis_ItemSelect:
                case Step.Synthesis_ItemPreviewPrepare:
                case Step.Synthesis_ItemPreview:
                case Step.Synthesis_ItemConfirm:
                    return selectSynthType_ == SynthesisType.Fusion;

                default:
                    break;
            }

            return false;
        }


        public bool IsBazaarBidSelectViewing()
        {
            // During Bazaar_ItemBidSelect exactly one of this and IsBazaarBidSelectFilteredViewing
            // is true, chosen by isBazaarFiltered_.
            return (step_ == Step.Bazaar_ItemBidSelect) && !isBazaarFiltered_;
        }


        public bool IsBazaarBidSelectFilteredViewing()
        {
            return (step_ == Step.Bazaar_ItemBidSelect) && isBazaarFiltered_;
        }


        public bool IsBazaarBidSortOrderViewing()
        {
            return (step_ == Step.Bazaar_ItemBidSortOrder);
        }


        public bool IsBazaarBidFilterViewing()
        {
            return (step_ == Step.Bazaar_ItemBidFilter);
        }


        public bool IsGuildQuestSelectCurrentViewing()
        {
            // isGuildCleared_ splits Guild_QuestSelect the same way: this method covers current
            // quests, the next one cleared quests.
            return (step_ == Step.Guild_QuestSelect) && !isGuildCleared_;
        }


        public bool IsGuildQuestSelectClearedViewing()
        {
            return (step_ == Step.Guild_QuestSelect) && isGuildCleared_;
        }


        /// <summary>
        /// Re-runs the stock list setup with its current mode, but only when that mode is one of
        /// the two guild quest lists. It then refreshes the quest display from the quest that
        /// selectItemQuestsForDetail_.Peek returns. An empty collection, or a quest with an empty
        /// ID, shows it as neither cleared nor claimable.
        /// </summary>
        public void RefreshQuest()
        {
            if (stockList_ != null) {
                var mode = stockList_.GetMode();
                if (mode == ShopStockList.Mode.Guild_QuestSelect_Current || mode == ShopStockList.Mode.Guild_QuestSelect_Cleared)
                    stockList_.SetupMode(mode, townType_, spotType_, null, null, null, null, null, null, 1, 0, 0);
            }

            if (questDisp_ != null) {
                QuestData curQuest = null;
                if (selectItemQuestsForDetail_.Count > 0)
                    curQuest = selectItemQuestsForDetail_.Peek();

                bool isCleared = false;
                bool isRewardClaimable = false;
                // Cleared and reward-claimable come from two separate player lists, so a quest can
                // be marked as one without the other.
                if (curQuest != null && !string.IsNullOrEmpty(curQuest.ID)) {
                    isCleared = PlayerDataHelper.IsContainedInMyClearedQuests(curQuest.ID);
                    isRewardClaimable = PlayerDataHelper.IsContainedInMyCompletedQuests(curQuest.ID);
                }

                questDisp_.SetCleared(isCleared);
                questDisp_.SetRewardClaimable(isRewardClaimable);

                questDisp_.Refresh();
            }
        }


        // 他プレイヤー詳細表示中
        public bool IsSnapshotViewing()
        {
            return (step_ == Step.Common_Snapshot);
        }


        // 追従中
        public bool IsSnapshotPlayerFollowing()
        {
            // False unless the snapshot step is showing and a player is selected. Otherwise
            // FollowUty decides.
            if (IsSnapshotViewing() && selectPlayerForDetail_ != null)
                return FollowUty.IsPlayerFollowing(selectPlayerForDetail_);

            return false;
        }


        // 追従設定可能
        public bool IsSnapshotPlayerFollowable()
        {
            // Also needs followProc_ to exist and report that following can be set, before
            // FollowUty checks the player.
            if (IsSnapshotViewing() && selectPlayerForDetail_ != null) {
                if (followProc_ != null && followProc_.IsFollowSettable())
                    return FollowUty.IsPlayerFollowable(selectPlayerForDetail_);
            }

            return false;
        }


        // 追従設定
        public void FollowSnapshotPlayer()
        {
            // Only checks the snapshot step and the selected player. It does not call
            // IsSnapshotPlayerFollowable first, so callers that need that check must make it
            // themselves.
            if (IsSnapshotViewing() && selectPlayerForDetail_ != null)
                FollowUty.FollowPlayer(selectPlayerForDetail_);
        }


        // アイテム詳細表示中なのか
        public bool IsItemDetailViewing()
        {
            return (step_ == Step.Common_ItemDetail);
        }


        // アイテム詳細表示中、それは装備なのか
        public bool IsItemDetailEquipmentViewing()
        {
            // Uses the item that Peek returns from selectItemEquipsForDetail_. It is true only
            // when that item is non-null and has a valid ID. An empty collection gives false.
            if (IsItemDetailViewing()) {
                EquipmentData equip = null;
                if (selectItemEquipsForDetail_.Count > 0)
                    equip = selectItemEquipsForDetail_.Peek();

                return equip != null && equip.IsValidID();
            }

            return false;
        }


        // アイテム詳細表示中、バザール出品者のプロフィールを見れるか
        public bool IsItemDetailBazaarSellerViewable()
        {
            // Needs the detail item to carry a seller ID, and both PlayerMng searches, made with
            // different flag pairs, to find that player. If either search returns null, the result
            // is false.
            if (IsItemDetailViewing()) {
                EquipmentData equip = null;
                if (selectItemEquipsForDetail_.Count > 0)
                    equip = selectItemEquipsForDetail_.Peek();

                if (equip != null && !string.IsNullOrEmpty(equip.SellerID)) {
                    return (PlayerMng.GetInstance().SearchPlayerByPlayerID(equip.SellerID, string.Empty, true, false) != null) &&
                        (PlayerMng.GetInstance().SearchPlayerByPlayerID(equip.SellerID, string.Empty, false, true) != null);
                }
            }

            return false;
        }


        /// <summary>
        /// The scene's life stages. ProcLeave, ProcUnload and ProcEnd handle the last three, and
        /// Num follows End. With None at 0, End is 8 and Num is 9.
        /// </summary>
        private enum State
        {
            None = 0,
            Start,
            WaitLoad,
            Load,
            Enter,
            Main,
            Leave,
            Unload,
            End,

            Num
        };


        /// <summary>
        /// Buy is 0 and Sell is 1, so Num is 2. The buy/sell dialog treats every value except Buy
        /// as selling.
        /// </summary>
        private enum GoodsShopActionType
        {
            Buy = 0,
            Sell,

            Num
        };


        /// <summary>
        /// Num is 3. StartItemBidOfferConfirmDialog and SetupConfirmDialogPresetText test for
        /// Repurchase and Bid explicitly, and any other value takes the offer path.
        /// </summary>
        private enum BazaarActionType
        {
            Bid = 0,
            Offer,
            Repurchase,

            Num
        }
    };
}
