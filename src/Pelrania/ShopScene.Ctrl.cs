/*
 * Drives the shop screen as two layered machines: ProcState runs the scene lifecycle (Start,
 * WaitLoad, Load, Enter, Main, Leave, Unload, End), and SetupStep prepares the UI for each step of
 * a shop activity before ChangeStep records it. ProcStart picks the first step and starts the
 * asset bundle load, whose callback moves the scene to Load. ProcLoad builds the UI parts, then
 * may jump to a special first step. SetupStep reads the shared select fields (item IDs, keys,
 * equip data, quantity, price, synthesis type, indices) that earlier steps filled in and hands
 * them to banner_, stockList_, subMenu_, menu_, bidRange_ and the confirm dialogs.
 */
using System;

namespace Pelrania
{
	public partial class ShopScene
	{
		#region Step
		/// <summary>
		/// ステップセットアップ。
		/// </summary>
		/// <param name="step">ステップ.</param>
		private void SetupStep(Step step)
		{
			// Each case only configures the UI; every path, including the empty cases and any step
			// value not listed, falls through to ChangeStep(step) at the end. The
			// stockList_.SetupMode calls are positional: after mode, town and spot come item ID,
			// key and equip, then the second item's ID, key and equip, then quantity and price,
			// with null in unused slots.
			switch(step){
			case Step.TopMenu:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				menu_.SetupShopInfo(townType_, spotType_);
				break;

			case Step.Make_Prepare:
				break;
			case Step.Make_ItemSelect:
				// Alchemy and Synthesis share the Make_ItemSelect stock mode and differ only in
				// the banner text; Strengthen and Downgrade each get their own mode.
				switch(selectSynthType_){
				case SynthesisType.Alchemy:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Alchemy_ItemSelect);
					stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_);
					break;
				case SynthesisType.Synthesis:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Make_ItemSelect);
					stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_);
					break;
				case SynthesisType.Strengthen:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemSelect);
					stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemSelect, townType_, spotType_);
					break;
				case SynthesisType.Downgrade:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Decline_ItemSelect);
					stockList_.SetupMode(ShopStockList.Mode.Decline_ItemSelect, townType_, spotType_);
					break;
				}
				break;
			case Step.Make_ItemQuantity:
				// Only Alchemy and Strengthen have a quantity screen; for Synthesis or Downgrade
				// this step changes without any UI setup.
				switch(selectSynthType_){
				case SynthesisType.Alchemy:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Alchemy_ItemQuantity);
					stockList_.SetupMode(ShopStockList.Mode.Make_ItemQuantity, townType_, spotType_, selectItemID_);
					break;
				case SynthesisType.Strengthen:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemQuantity);
					stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemQuantity, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
					break;
				}
				break;
			case Step.Make_ItemRecipe:
				// SetupMode must run before StartConfirmDialog, because the dialog is built from
				// GetModeSetupResult, which reflects the mode just set up. The quantity sits in
				// the tenth slot, so the three second-item slots are passed as null.
				switch(selectSynthType_){
				case SynthesisType.Alchemy:
				case SynthesisType.Synthesis:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Make_ItemRecipe);
					stockList_.SetupMode(ShopStockList.Mode.Make_ItemRecipe, townType_, spotType_, selectItemID_, null, null, null, null, null, selectItemQuantity_);
					StartConfirmDialog(stockList_.GetModeSetupResult());
					break;
				case SynthesisType.Strengthen:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemRecipe);
					stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemRecipe, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_);
					StartConfirmDialog(stockList_.GetModeSetupResult());
					break;
				}
				break;
			case Step.Make_ItemConfirm:
				// Only Downgrade has a confirm step here; it skips the recipe screen and goes
				// straight to a dialog.
				switch(selectSynthType_){
				case SynthesisType.Downgrade:
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					stockList_.SetupMode(ShopStockList.Mode.Decline_ItemConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
					StartConfirmDialog(stockList_.GetModeSetupResult());
					break;
				}
				break;
			
			case Step.Make_ItemMakeExecute:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				break;
			case Step.Make_ItemClaimExecute:
				break;
			case Step.Make_Processing:
				// The mode is chosen by synthesis type: Alchemy shows Atelier_Making, and every
				// other type shows Synthesis_Processing. Both item pairs and the quantity are
				// passed, so one call covers single- and two-item jobs.
				stockList_.SetupMode(selectSynthType_ == SynthesisType.Alchemy ? ShopStockList.Mode.Atelier_Making : ShopStockList.Mode.Synthesis_Processing, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, selectItemID2_, selectItemKey2_, selectItemEquip2_, selectItemQuantity_);
				// The sub menu shows the slot at selectSlotIndex_ in the Processing state;
				// Make_Processed below makes the same calls with the Processed state.
				subMenu_.SetupShopInfo(townType_, spotType_, selectSynthType_, selectSlotIndex_, SynthesisState.Processing);
				break;
			case Step.Make_Processed:
				stockList_.SetupMode(selectSynthType_ == SynthesisType.Alchemy ? ShopStockList.Mode.Atelier_Making : ShopStockList.Mode.Synthesis_Processing, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, selectItemID2_, selectItemKey2_, selectItemEquip2_, selectItemQuantity_);
				subMenu_.SetupShopInfo(townType_, spotType_, selectSynthType_, selectSlotIndex_, SynthesisState.Processed);
				break;

			case Step.Synthesis_ItemRecipe:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemSelect);
				stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemRecipe, townType_, spotType_, selectItemID_, selectItemKey_, null, selectItemID2_, selectItemKey2_);
				// Requirement info is shown only after both items are chosen; if either ID is null
				// or empty the sub menu is left unchanged.
				if(string.IsNullOrEmpty(selectItemID_) == false && string.IsNullOrEmpty(selectItemID2_) == false){
					subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_);
				}
				break;
			case Step.Synthesis_ItemSelect:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemSelect);
				// selectItemIndex_ tells which of the two slots is being chosen: with 0 the first
				// pair goes first, otherwise the pairs swap. For example, with index 1 the call
				// gets selectItemID2_ and selectItemKey2_ first and selectItemID_ as the other
				// item.
				if(selectItemIndex_ == 0){
					stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemSelect, townType_, spotType_, selectItemID_, selectItemKey_, null, selectItemID2_, selectItemKey2_);
				}
				else{
					stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemSelect, townType_, spotType_, selectItemID2_, selectItemKey2_, null, selectItemID_, selectItemKey_);
				}
				break;
			case Step.Synthesis_ItemPreviewPrepare:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				break;
			case Step.Synthesis_ItemPreview:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemPreview);
				subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_, true);
				break;
			case Step.Synthesis_ItemConfirm:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemPreview);
				// This step calls no SetupMode, so the dialog uses whatever result the last
				// SetupMode call left, normally from the synthesis recipe or select step.
				subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_, true, true);
				StartConfirmDialog(stockList_.GetModeSetupResult());
				break;

			case Step.GoodsShop_Prepare:
				break;
			case Step.GoodsShop_ItemBuySelect:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemBuySelect);
				stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemBuySelect, townType_, spotType_);
				break;
			case Step.GoodsShop_ItemBuyConfirm:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemBuyConfirm, townType_, spotType_, selectItemID_, selectItemKey_);
				StartItemBuySellConfirmDialog(stockList_.GetModeSetupResult());
				break;
			case Step.GoodsShop_ItemBuyExecute:
				break;
			case Step.GoodsShop_ItemSellSelect:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemSellSelect);
				// When the inventory is over its slot limit (see ProcStart), the sell list opens
				// in its only-for-sell mode.
				if(isGoodsShopOnlyForSell_){
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellSelect_OnlyForSell, townType_, spotType_);
				}
				else{
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellSelect, townType_, spotType_);
				}
				break;
			case Step.GoodsShop_ItemSellQuantity:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemSellQuantity);
				stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellQuantity, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
				break;
			case Step.GoodsShop_ItemSellConfirm:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_);
				StartItemBuySellConfirmDialog(stockList_.GetModeSetupResult());
				break;
			case Step.GoodsShop_ItemSellExecute:
				break;

			case Step.Bazaar_ItemBidPrepare:
				break;
			case Step.Bazaar_ItemBidSelect:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidSelect);
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSelect, townType_, spotType_);
				break;
			case Step.Bazaar_ItemBidSortOrder:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidSortOrder);
				// The chosen sort key enum goes through the string slot as its name; the
				// equip-level sort below passes the chosen job the same way.
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder, townType_, spotType_, selectBazaarSortKeyType_.ToString());
				break;
			case Step.Bazaar_ItemBidSortOrder_EquipLevel:
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder_EquipLevel, townType_, spotType_, selectBazaarSortJob_.ToString());
				break;
			case Step.Bazaar_ItemBidFilter_TopMenu:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidFilter_TopMenu);
				menu_.SetupBazaarFilterInfo(townType_, spotType_);
				break;
			case Step.Bazaar_ItemBidFilter:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidFilter);
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter, townType_, spotType_, selectItemID_);
				break;
			case Step.Bazaar_ItemBidFilter_Range:
			{
				int minimum;
				int maximum;
				// The range comes from the filter settings for the chosen filter key; the maximum
				// is applied to bidRange_ before the minimum.
				BazaarData.Bazaar.FilterSetting.GetRange(selectBazaarFilterKeyType_, out minimum, out maximum);
				bidRange_.SetMaximum(maximum);
				bidRange_.SetMinimum(minimum);
			}
				break;
			case Step.Bazaar_ItemBidFilter_EquipItemType:
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_EquipItemType, townType_, spotType_, selectItemID_);
				break;
			case Step.Bazaar_ItemBidFilter_Essence:
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Essence, townType_, spotType_, selectItemID_);
				break;
			case Step.Bazaar_ItemBidFilter_Skill:
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Skill, townType_, spotType_);
				break;
			case Step.Bazaar_ItemBidFilter_EquipLevel:
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_EquipLevel, townType_, spotType_);
				break;
			case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
			{
				int minimum;
				int maximum;
				// Equip-level bounds are looked up per selected job rather than per filter key.
				BazaarData.Bazaar.FilterSetting.GetEquipLevels(selectBazaarSortJob_, out minimum, out maximum);
				bidRange_.SetMaximum(maximum);
				bidRange_.SetMinimum(minimum);
			}
				break;
			case Step.Bazaar_ItemBidFilter_Resist:
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist, townType_, spotType_);
				break;
			case Step.Bazaar_ItemBidFilter_Resist_SkillElement:
			{
				string skillElementString = string.Empty;
				// The index is checked against the resistance string count, so an index at or past
				// the end sends an empty string instead of reading out of range. For example, with
				// a count of 3 and index 3, skillElementString stays empty.
				if(selectItemIndex_ < BazaarData.Bazaar.FilterSetting.ResistanceStrings.Count){
					skillElementString = BazaarData.Bazaar.FilterSetting.ResistanceStrings[selectItemIndex_];
				}
					
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist_SkillElement, townType_, spotType_, skillElementString);
			}
				break;
			case Step.Bazaar_ItemBidSearch:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				break;
			case Step.Bazaar_ItemBidConfirm:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
				StartItemBidOfferConfirmDialog(stockList_.GetModeSetupResult());
				break;
			case Step.Bazaar_ItemBidExecute:
				break;

			case Step.Bazaar_ItemOfferPrepare:
				break;
			case Step.Bazaar_ItemOfferList:
				// Every offer step sets the action type to Offer before its UI setup, and the
				// repurchase confirm sets Repurchase. This way the action type is recorded before
				// any bid/offer confirm dialog is started.
				selectBazaarActionType_ = BazaarActionType.Offer;
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferList);
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferList, townType_, spotType_);
				break;
			case Step.Bazaar_ItemOfferSelect:
				selectBazaarActionType_ = BazaarActionType.Offer;
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferSelect);
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferSelect, townType_, spotType_);
				break;
			case Step.Bazaar_ItemOfferProperty:
				selectBazaarActionType_ = BazaarActionType.Offer;
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferProperty);
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferProperty, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
				subMenu_.SetupBazaarOfferInfo();
				break;
			case Step.Bazaar_ItemOfferConfirm:
				selectBazaarActionType_ = BazaarActionType.Offer;
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				// The offer confirm is the only call that fills the eleventh slot, the price,
				// after the quantity.
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_, selectItemPrice_);
				StartItemBidOfferConfirmDialog(stockList_.GetModeSetupResult());
				break;
			case Step.Bazaar_ItemRepurchaseConfirm:
				selectBazaarActionType_ = BazaarActionType.Repurchase;
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferRepurchase, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
				StartItemBidOfferConfirmDialog(stockList_.GetModeSetupResult());
				break;
			case Step.Bazaar_ItemOfferExecute:
				break;

			case Step.Bazaar_ItemClaimExecute:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				break;

			case Step.Bank_Prepare:
				break;
			case Step.Bank_GoldQuantity:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bank_GoldQuantity);
				stockList_.SetupMode(ShopStockList.Mode.Bank_GoldQuantity, townType_, spotType_);
				break;
			case Step.Bank_GoldBuyConfirm:
				// Gold purchase and job change open their own dialogs without a SetupMode call, so
				// no stock list result is passed.
				StartBuyGoldConfirmDialog();
				break;
			case Step.Bank_GoldBuyExecute:
				break;

			case Step.Guild_QuestSelect:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Guild_QuestSelect);
				// isGuildCleared_ picks between the cleared-quest list and the current-quest list;
				// ProcLoad sets it to false so the guild opens on current quests.
				if(isGuildCleared_){
					stockList_.SetupMode(ShopStockList.Mode.Guild_QuestSelect_Cleared, townType_, spotType_);
				}
				else{
					stockList_.SetupMode(ShopStockList.Mode.Guild_QuestSelect_Current, townType_, spotType_);
				}
				break;
			case Step.Guild_RewardClaimExecute:
				break;

			case Step.Church_Prepare:
				break;
			case Step.Church_JobSelect:
				banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Church_JobSelect);
				stockList_.SetupMode(ShopStockList.Mode.Church_JobSelect, townType_, spotType_);
				break;
			case Step.Church_JobChangeConfirm:
				StartChangeJobConfirmDialog();
				break;
			case Step.Church_JobChangeExecute:
				break;

			// These common steps need no setup here and only change the step.
			case Step.Common_AddInventorySlot:
			case Step.Common_AddInventorySlotByButton:
			case Step.Common_AddOfferSlotByButton:
			case Step.Common_ReduceTimeByButton:
			case Step.Common_ItemDetail:
			case Step.Common_QuestDetail:
				break;
			}
			ChangeStep(step);
		}

		/// <summary>
		/// サブステップ変更.
		/// </summary>
		private void ChangeSubStep(int subStep)
		{
			// Resets the counter along with the sub step, so any count kept for a sub step
			// restarts at 0 on each change.
			subStep_ = subStep;
			subStepCount_ = 0;
		}
		#endregion

		#region Proc
		/// <summary>
		/// 処理.
		/// </summary>
		private void ProcState()
		{
			// Calls exactly one handler for the current state_; a state not listed does nothing.
			switch(state_){
			case State.Start:		ProcStart();		break;
			case State.WaitLoad:	ProcWaitLoad();		break;
			case State.Load:		ProcLoad();			break;
			case State.Enter:		ProcEnter();		break;
			case State.Main:		ProcMain();			break;
			case State.Leave:		ProcLeave();		break;
			case State.Unload:		ProcUnload();		break;
			case State.End:			ProcEnd();			break;
			}
		}
	
		/// <summary>
		/// 処理:開始.
		/// </summary>
		private void ProcStart()
		{
			// The shop ID is derived from the town and spot pair before anything else runs.
			shopID_ = ShopDataHelper.GetShopID(townType_, spotType_);

			// 倉庫スロットが一杯で売却できないときは、最初から売却画面から開く
			isGoodsShopOnlyForSell_ = (spotType_ == SpotType.GoodsShop && InventoryData.Inventory.IsUsedSlotOver());

			// Bank and church start at their own prepare steps and every other spot at the top
			// menu. ChangeStep is used instead of SetupStep because the UI objects that SetupStep
			// drives are only created later, in ProcLoad.
			if(spotType_ == SpotType.Bank){
				ChangeStep(Step.Bank_Prepare);
			}
			else if(spotType_ == SpotType.Church){
				ChangeStep(Step.Church_Prepare);
			}
			else{
				ChangeStep(Step.TopMenu);
			}

			// The fade ratio is set before loading starts; ProcEnter later starts a fade toward
			// 0.0.
			FadeMng.GetInstance().SetFadeRatio(-1.0f);

			// WaitLoad is set before the load starts. If the completion callback fires at once,
			// the state it sets to Load is then not overwritten.
			ChangeState(State.WaitLoad);

			// アセットバンドルを読み込む
			DataLoader.LoadAssetBundleIntoMemory("town_Common", delegate(){
				ChangeState(State.Load);
			});
		}

		/// <summary>
		/// 処理:読み込み待ち.
		/// </summary>
		private void ProcWaitLoad()
		{
		}

		/// <summary>
		/// 処理:読み込み.
		/// </summary>
		private void ProcLoad()
		{
			// All UI parts are created here, and this must happen before the SetupStep calls
			// below, which configure banner_, stockList_, subMenu_ and the rest.
			CreateLog();
			CreateBanner();
			CreateInventoryBanner();
			CreateMenu();
			CreateStockList();
			CreateSubMenu();
			CreateBidRange();
			CreateOfferProperty();
			CreateSnapshotDisplay();
			CreateItemDisplay();
			CreateQuestDisplay();
			CreateBg();
			CreateDialogWindow();
			CreateFollowProcess();
			CreateTagParser();

			// These branches override the step chosen in ProcStart. A goods shop in only-for-sell
			// mode opens on the sell list with the action set to Sell and scrollInfo_ cleared.
			// Every other spot keeps its first step without UI setup here.
			if(spotType_ == SpotType.GoodsShop && isGoodsShopOnlyForSell_){
				selectGoodsShopActionType_ = GoodsShopActionType.Sell;
				scrollInfo_.Clear();
				SetupStep(ShopScene.Step.GoodsShop_ItemSellSelect);
			}
			else if(spotType_ == SpotType.Guild){
				// ギルドは最初は受注可能クエストから
				isGuildCleared_ = false;
				SetupStep(ShopScene.Step.Guild_QuestSelect);
			}

			// BGM再生
			TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			townSeqObj.PlayBGM(true);

			ChangeState(State.Enter);
		}

		/// <summary>
		/// 処理:介入.
		/// </summary>
		private void ProcEnter()
		{
			// With sub step 0 the fade is started and the scene enters Main at once, without
			// waiting. With sub step 1 it waits until FadeMng reports no fade in progress before
			// entering Main.
			switch(subStep_){
			case 0:
				FadeMng.GetInstance().StartFade(0.0f, 16);
				ChangeState(State.Main);
				break;

			case 1:
				if(!FadeMng.GetInstance().IsFading()){
					ChangeState(State.Main);
				}
				break;
			}
		}
		#endregion
	}
}
