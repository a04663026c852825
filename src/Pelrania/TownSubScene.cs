/*
 * Runs the overlay panels that town and world map share: menu, party list, consumable and
 * equipment lists, snapshot, item detail, floor/quest list and banner. Every Update first applies
 * the queued next states of the party list, snapshot and floor list. It then updates each panel,
 * and each panel derives whether it is shown and operable from isDisp_, isOperate_, its viewing
 * flag and the current state. Panels hand control to each other by setting next states, so a
 * choice made in one frame opens its panel in the following frame. Results the owning scene must
 * act on stay latched in Decide flags until the caller resets them. Init must run before any other
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 街とワールドマップで共有する重ね表示: メニュー, パーティリスト, スナップショット, フロア/クエストリスト, フォロー処理.
	/// A Set*NextState is applied at the next Update; Set*State applies at once.
	/// </summary>
	public class TownSubScene
	{
		public enum PartyListState { PartyList, Consumable, Snapshot, Equipment, ItemDetail }
		public enum SnapshotState { Snapshot, Equipment, ItemDetail }
		public enum FloorListState { QuestSelect, QuestDetail, TargetFloorSelect, AutoPilotFloorSelect, ItemDetail }

		/// <summary>
		/// 目標フロア決定時の判定 (false で却下).
		/// </summary>
		public delegate bool DecidingFloor(string dungeonID, int floor);
		/// <summary>
		/// Optional veto, called with the dungeon ID and floor when a target floor is chosen;
		/// returning false leaves the floor unset and latches no decision.
		/// </summary>
		public DecidingFloor decidingFloor;

		/// <summary>
		/// Number of consumable carry slots; UpdateConsumableList always rebuilds a selection list
		/// of exactly this length.
		/// </summary>
		private const int CONSUMABLE_SLOT_NUM = 2;

		private TownMenu menu_;
		private TimelinePartyList partyList_;
		private InventoryStockList consList_;
		private InventoryStockList equipList_;
		private TownStockList stockList_;
		private TownFloorBanner banner_;
		private TimelineSnapshotDisplay snapshot_;
		private TimelineItemDisplay itemDisp_;
		private TimelineQuestDisplay questDisp_;
		private FollowProcess followProc_;
		/// <summary>
		/// Each ScrollInfo belongs to the list of the same name and is cleared whenever that list
		/// is rebuilt for a new purpose.
		/// </summary>
		private ScrollInfo partyScroll_;
		private ScrollInfo consScroll_;
		private ScrollInfo equipScroll_;
		private ScrollInfo stockScroll_;
		private DialogWindow dlgWin_;

		private bool isDisp_;
		private bool isOperate_;
		/// <summary>
		/// Cleared at the start of every Update and set again only while the floor list scrolls, so
		/// it reports only the current frame.
		/// </summary>
		private bool isDlgWinConceal_;

		private bool isMenuViewing_;
		private bool isMenuDecide_;
		/// <summary>
		/// Meaningful only while isMenuDecide_ is set.
		/// </summary>
		private TownMenu.BTN_ID menuResultBtnID_;

		private bool isPartyListViewing_;
		private bool isPartyListOperate_;
		private bool isPartyListDecide_;
		private bool isPartyListConsumableSettable_;
		private PartyListState partyListState_;
		/// <summary>
		/// Queued state copied into partyListState_ at the start of the next Update; the snapshot
		/// and floor list next-state fields work the same way.
		/// </summary>
		private PartyListState partyListNextState_;
		/// <summary>
		/// State the party list was in when a member's snapshot opened, so the scene can go back to
		/// it; the PrevForItemDetail fields keep the return state for item detail.
		/// </summary>
		private PartyListState partyListPrevForSnapshot_;
		private PartyListState partyListPrevForItemDetail_;
		private PlayerData partyListSelectPlayer_;
		/// <summary>
		/// Consumable slot being edited: the party list item index minus the member count.
		/// </summary>
		private int consSelectIndex_;

		private bool isSnapshotViewing_;
		private bool isSnapshotEquipChangable_;
		private bool isSnapshotFollowSettable_;
		private SnapshotState snapshotState_;
		private SnapshotState snapshotNextState_;
		private SnapshotState snapshotPrevForItemDetail_;
		private PlayerData snapshotPlayer_;

		private bool isFloorListViewing_;
		private bool isFloorListOperate_;
		private bool isFloorListDecide_;
		private FloorListState floorListState_;
		private FloorListState floorListNextState_;
		private FloorListState floorListPrevForItemDetail_;
		private QuestData selectQuest_;

		private EquipmentData detailEquip_;

		/// <summary>
		/// Creates every panel and scroll tracker; the quest display is fixed to normal mode here.
		/// Viewing flags start false, so nothing appears until the scene enables a panel.
		/// </summary>
		public void Init()
		{
			menu_ = new TownMenu();
			partyList_ = new TimelinePartyList(null);
			consList_ = new InventoryStockList(InventoryStockList.Mode.Consumable);
			equipList_ = new InventoryStockList(InventoryStockList.Mode.Equipment);
			stockList_ = new TownStockList();
			banner_ = new TownFloorBanner();
			snapshot_ = new TimelineSnapshotDisplay();
			itemDisp_ = new TimelineItemDisplay();
			questDisp_ = new TimelineQuestDisplay();
			questDisp_.SetMode(TimelineQuestDisplay.Mode.Normal);
			followProc_ = new FollowProcess();
			partyScroll_ = new ScrollInfo();
			consScroll_ = new ScrollInfo();
			equipScroll_ = new ScrollInfo();
			stockScroll_ = new ScrollInfo();
			isDisp_ = false;
			isOperate_ = false;
		}

		/// <summary>
		/// dlgWin_ is only cleared here, not destroyed.
		/// </summary>
		public void Term()
		{
			menu_.PreDestroy();
			partyList_.PreDestroy();
			consList_.PreDestroy();
			equipList_.PreDestroy();
			stockList_.PreDestroy();
			banner_.PreDestroy();
			snapshot_.PreDestroy();
			itemDisp_.PreDestroy();
			questDisp_.PreDestroy();
			followProc_.PreDestroy();
			partyScroll_.PreDestroy();
			consScroll_.PreDestroy();
			equipScroll_.PreDestroy();
			stockScroll_.PreDestroy();
			dlgWin_ = null;
		}

		public void SetUIEnable(bool isUIEnable)
		{
			menu_.SetUIEnable(isUIEnable);
			partyList_.SetUIEnable(isUIEnable);
			consList_.SetUIEnable(isUIEnable);
			equipList_.SetUIEnable(isUIEnable);
			stockList_.SetUIEnable(isUIEnable);
			banner_.SetUIEnable(isUIEnable);
			snapshot_.SetUIEnable(isUIEnable);
			itemDisp_.SetUIEnable(isUIEnable);
			questDisp_.SetUIEnable(isUIEnable);
		}

		/// <summary>
		/// Pushes visibility to every panel at once, optionally skipping transitions; the per-panel
		/// updates repeat this each frame without the immediate flag.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately = false)
		{
			isDisp_ = isDisp;
			menu_.SetDisp(isDisp_ && isMenuViewing_, isImmediately);
			partyList_.SetDisp(isDisp_ && IsPartyListPartyListViewing(), isImmediately);
			consList_.SetDisp(isDisp_ && IsPartyListConsumableViewing(), isImmediately);
			equipList_.SetDisp(isDisp_ && IsEquipmentUse(), isImmediately);
			stockList_.SetDisp(isDisp_ && IsStockListUse(), isImmediately);
			banner_.SetDisp(isDisp_ && IsBannerUse(), isImmediately);
			snapshot_.SetDisp(isDisp_ && IsSnapshotDisplayUse(), isImmediately);
			itemDisp_.SetDisp(isDisp_ && IsItemDetailUse(), isImmediately);
			questDisp_.SetDisp(isDisp_ && IsFloorListQuestDetailViewing(), isImmediately);
		}

		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
		}

		public void Update()
		{
			// Queued states are applied before any panel updates, so every panel in this frame
			// sees the same states, and a state queued during this frame takes effect only in the
			// next one.
			partyListState_ = partyListNextState_;
			snapshotState_ = snapshotNextState_;
			floorListState_ = floorListNextState_;
			isDlgWinConceal_ = false;

			UpdateMenu();
			UpdatePartyList();
			UpdateConsumableList();
			UpdateEquipmentList();
			UpdateStockList();
			UpdateBanner();
			UpdateSnapshot();
			UpdateItemDisplay();
			UpdateQuestDisplay();
		}

		public void ObserveAvatarModel()
		{
			snapshot_.ObserveAvatarModel();
		}

		public void DoRefreshAvatarModel()
		{
			snapshot_.Refresh();
			partyList_.SetupList();
		}

		//----------------------------------------------------------------
		// メニュー
		public void SetMenuViewing(bool isViewing)						{ isMenuViewing_ = isViewing; }
		public void SetMenuButtonDisp(TownMenu.BTN_ID id, bool isDisp)		{ menu_.SetButtonDisp(id, isDisp); }
		public void SetMenuButtonOperate(TownMenu.BTN_ID id, bool isOperate)	{ menu_.SetButtonOperate(id, isOperate); }
		public bool IsMenuOperating()										{ return menu_.IsOperating(); }
		public bool IsMenuDecide()											{ return isMenuDecide_; }
		public void ResetMenuDecide()										{ isMenuDecide_ = false; }
		public TownMenu.BTN_ID GetMenuResultButtonID()						{ return menuResultBtnID_; }

		private void UpdateMenu()
		{
			// The quest button shows a new-arrival icon while the own player has any completed
			// quest; with no own player there is no icon.
			PlayerData my = PlayerMng.GetInstance().MyPlayer;
			menu_.SetButtonNewArrivalIconUse(TownMenu.BTN_ID.QUEST, my != null && my.CompletedQuests.Count > 0);
			menu_.SetDisp(isDisp_ && isMenuViewing_);
			menu_.SetOperate(isOperate_ && isMenuViewing_);
			menu_.Update();
			// Only the first decided button in ID order is taken; ResetAllButton clears the rest,
			// and the result stays latched until ResetMenuDecide.
			for (int i = 0; i < (int)TownMenu.BTN_ID.NUM; i++) {
				if (menu_.IsButtonDecide((TownMenu.BTN_ID)i)) {
					menu_.ResetAllButton();
					SoundManager.Play("KET01");
					isMenuDecide_ = true;
					menuResultBtnID_ = (TownMenu.BTN_ID)i;
					break;
				}
			}
		}

		//----------------------------------------------------------------
		// パーティリスト
		public bool IsPartyListViewing()					{ return isPartyListViewing_; }
		/// <summary>
		/// Each state check also requires the viewing flag, so a hidden party list reports no state
		/// as visible.
		/// </summary>
		public bool IsPartyListPartyListViewing()			{ return isPartyListViewing_ && partyListState_ == PartyListState.PartyList; }
		public bool IsPartyListConsumableViewing()			{ return isPartyListViewing_ && partyListState_ == PartyListState.Consumable; }
		public bool IsPartyListSnapshotViewing()			{ return isPartyListViewing_ && partyListState_ == PartyListState.Snapshot; }
		public bool IsPartyListEquipmentViewing()			{ return isPartyListViewing_ && partyListState_ == PartyListState.Equipment; }
		public bool IsPartyListItemDetailViewing()			{ return isPartyListViewing_ && partyListState_ == PartyListState.ItemDetail; }
		public void SetPartyListViewing(bool isViewing)	{ isPartyListViewing_ = isViewing; }
		public void SetPartyListOperate(bool isOperate)	{ isPartyListOperate_ = isOperate; }
		public bool IsPartyListDecide()					{ return isPartyListDecide_; }
		public void SetPartyListDecide(bool isDecide)		{ isPartyListDecide_ = isDecide; }
		public PlayerData GetPartyListSelectPlayer()		{ return partyListSelectPlayer_; }
		public void SetPartyListConsumableSettable(bool isSettable)	{ isPartyListConsumableSettable_ = isSettable; }
		public PartyListState GetPartyListPrevStateForSnapshot()		{ return partyListPrevForSnapshot_; }
		public PartyListState GetPartyListPrevStateForItemDetail()		{ return partyListPrevForItemDetail_; }

		public void SetPartyListState(PartyListState state)
		{
			partyListState_ = state;
		}

		public void SetPartyListNextState(PartyListState state)
		{
			// Entering Snapshot also puts the shared snapshot display back on its Snapshot page,
			// for example away from Ranking.
			if (state == PartyListState.Snapshot) {
				snapshot_.ChangeState(TimelineSnapshotDisplay.State.Snapshot);
			}
			partyListNextState_ = state;
		}

		public void SetupPartyListList()
		{
			partyList_.SetupList();
		}

		private void UpdatePartyList()
		{
			bool isUse = isDisp_ && IsPartyListPartyListViewing();
			// The party list is operable only when the sub-scene, the panel and the party list's
			// own operate flag all allow it.
			bool isOpe = isOperate_ && isUse && isPartyListOperate_;
			// Touch scrolling is switched off while the scroll bar is being operated, so only one
			// input moves the list at a time.
			ProcScroll(partyScroll_, isOpe && !partyList_.IsScrollBarOperating(), partyList_.IsScrollBarDragging(), partyList_.GetScrollBarDraggingPosRatio());
			if (partyScroll_.IsScrollDone()) {
				partyList_.ResetAllButton();
			}
			partyList_.SetDisp(isUse);
			partyList_.SetOperate(isOpe);
			partyList_.SetScrollPos(partyScroll_.GetScrollPos());
			partyList_.Update();
			// The limit is read back after the list has updated and then clamps the position used
			// next frame.
			partyScroll_.SetScrollLimit(partyList_.GetScrollLimitRect());
			partyScroll_.ApplyScrollLimit();

			// Items below playerNum are party members and the ones after are consumable slots;
			// with 3 members, index 4 edits slot 1.
			int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			int index = partyList_.GetResultItemIndex();
			if (partyList_.IsDecide()) {
				partyList_.ResetDecide();
				// Choosing a member only latches the player in isPartyListDecide_; the scene
				// decides what follows.
				if (index < playerNum) {
					// メンバーの選択 (TownScene が脱退を確認する)
					SoundManager.Play("KET01");
					partyListSelectPlayer_ = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(index);
					isPartyListDecide_ = true;
				}
				else if (isPartyListConsumableSettable_) {
					SoundManager.Play("KET02");
					consSelectIndex_ = index - playerNum;
					consList_.SetupList();
					consScroll_.Clear();
					partyListNextState_ = PartyListState.Consumable;
				}
			}
			else if (partyList_.IsIconButtonDecide()) {
				partyList_.ResetIconButtonDecide();
				// The icon button opens a snapshot only for members, and the current state is
				// saved so the scene can return.
				if (index < playerNum) {
					SoundManager.Play("KET01");
					snapshotPlayer_ = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(index);
					partyListPrevForSnapshot_ = partyListState_;
					SetPartyListNextState(PartyListState.Snapshot);
				}
			}
		}

		// 持ち込み・装備リストのスクロールと表示
		private void UpdateList(InventoryStockList list, ScrollInfo scroll, bool isUse)
		{
			ProcScroll(scroll, isOperate_ && isUse && !list.IsScrollBarOperating(), list.IsScrollBarDragging(), list.GetScrollBarDraggingPosRatio());
			if (scroll.IsScrollDone()) {
				list.ResetAllButton();
			}
			list.SetDisp(isUse);
			list.SetOperate(isOperate_ && isUse);
			list.SetScrollPos(scroll.GetScrollPos());
			list.Update();
			scroll.SetScrollLimit(list.GetScrollLimitRect());
			scroll.ApplyScrollLimit();
		}

		private void UpdateConsumableList()
		{
			bool isUse = isDisp_ && IsPartyListConsumableViewing();
			UpdateList(consList_, consScroll_, isUse);
			if (consList_.IsDecide()) {
				consList_.ResetDecide();
				SoundManager.Play("KET02");
				// 持ち込み枠 consSelectIndex_ を選んだアイテムに差し替える
				List<string> selected = InventoryData.Inventory.SelectedConsumableItemList;
				List<object> list = new List<object>();
				for (int i = 0; i < CONSUMABLE_SLOT_NUM; i++) {
					list.Add(i < selected.Count ? selected[i] : string.Empty);
				}
				list[consSelectIndex_] = consList_.GetResultItemID();
				InventoryData.SetupSelectedConsumables(list);
				// Every party member's equipment and consumable status is rebuilt after the
				// change, then the list is redrawn and control returns to the member list next
				// frame.
				foreach (PlayerData player in PlayerMng.GetInstance().PartyPlayers.GetPlayerList()) {
					player.SetupEquipAndConsumableStatus(true);
				}
				partyList_.SetupList();
				partyListNextState_ = PartyListState.PartyList;
			}
		}

		//----------------------------------------------------------------
		// スナップショット
		public bool IsSnapshotViewing()						{ return isSnapshotViewing_; }
		public bool IsSnapshotSnapshotViewing()				{ return isSnapshotViewing_ && snapshotState_ == SnapshotState.Snapshot; }
		public bool IsSnapshotEquipmentViewing()			{ return isSnapshotViewing_ && snapshotState_ == SnapshotState.Equipment; }
		public bool IsSnapshotItemDetailViewing()			{ return isSnapshotViewing_ && snapshotState_ == SnapshotState.ItemDetail; }
		public void SetSnapshotViewing(bool isViewing)		{ isSnapshotViewing_ = isViewing; }
		public void SetSnapshotState(SnapshotState state)	{ snapshotState_ = state; }
		public void SetSnapshotEquipChangable(bool isChangable)	{ isSnapshotEquipChangable_ = isChangable; }
		public void SetSnapshotFollowSettable(bool isSettable)		{ isSnapshotFollowSettable_ = isSettable; }
		public SnapshotState GetSnapshotPrevStateForItemDetail()	{ return snapshotPrevForItemDetail_; }

		public void SetSnapshotNextState(SnapshotState state)
		{
			if (state == SnapshotState.Snapshot) {
				snapshot_.ChangeState(TimelineSnapshotDisplay.State.Snapshot);
			}
			snapshotNextState_ = state;
		}

		/// <summary>
		/// The player is looked up among the town, party and (for oneself) own data.
		/// </summary>
		public void SetupSnapshotPlayerID(string playerID)
		{
			PlayerMng mng = PlayerMng.GetInstance();
			// The own player is matched first, then town players, then party players;
			// snapshotPlayer_ becomes null if none has the ID.
			snapshotPlayer_ = (mng.MyPlayer != null && mng.MyPlayer.PlayerID == playerID) ? mng.MyPlayer
				: (mng.TownPlayers.SearchPlayerByPlayerID(playerID) ?? mng.PartyPlayers.SearchPlayerByPlayerID(playerID));
		}

		public bool IsSnapshotPlayerFollowing()
		{
			// False whenever the snapshot display is not in use, whatever the player's follow
			// state.
			return IsSnapshotDisplayUse() && snapshotPlayer_ != null && FollowUty.IsPlayerFollowing(snapshotPlayer_);
		}

		public bool IsSnapshotPlayerFollowable()
		{
			// Follow can be offered only when the scene allows it, the follow process can accept
			// it and the player is followable.
			return IsSnapshotDisplayUse() && snapshotPlayer_ != null && isSnapshotFollowSettable_
				&& followProc_.IsFollowSettable() && FollowUty.IsPlayerFollowable(snapshotPlayer_);
		}

		public bool IsRankingDetailViewing()
		{
			return IsSnapshotDisplayUse() && snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking;
		}

		private bool IsSnapshotDisplayUse()
		{
			// One snapshot display serves both the standalone snapshot and the party list's
			// snapshot state.
			return IsSnapshotSnapshotViewing() || IsPartyListSnapshotViewing();
		}

		private void UpdateSnapshot()
		{
			bool isUse = isDisp_ && IsSnapshotDisplayUse();
			snapshot_.SetDisp(isUse);
			// The snapshot stays inoperable while a follow process runs.
			snapshot_.SetOperate(isOperate_ && isUse && !followProc_.IsFollowProcess());
			// The player is cleared while the display is hidden.
			snapshot_.SetPlayerData(isUse ? snapshotPlayer_ : null);
			// Equipment is changeable only when the scene allows it and the shown player is the
			// own player.
			snapshot_.SetEquipChangable(isSnapshotEquipChangable_ && snapshotPlayer_ != null && snapshotPlayer_ == PlayerMng.GetInstance().MyPlayer);
			snapshot_.Update();
			for (int i = 0; i < (int)TimelineSnapshotDisplay.BTN_ID.NUM; i++) {
				if (snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i)) {
					snapshot_.ResetAllButton();
					PlayerEquipSlot slot = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);
					// equip is null when no player is shown.
					EquipmentData equip = (snapshotPlayer_ != null) ? snapshotPlayer_.GetEquip(slot) : null;
					if (snapshot_.IsEquipChangable()) {
						// 自分の装備は装備リストから変更する
						SoundManager.Play("KET02");
						equipList_.SetEquipSlot(slot);
						equipList_.SetupList();
						equipScroll_.Clear();
						// The state machine that moves is the one whose path is showing the
						// snapshot, so closing the equipment list returns to the same path.
						if (IsPartyListSnapshotViewing()) {
							partyListNextState_ = PartyListState.Equipment;
						}
						else {
							snapshotNextState_ = SnapshotState.Equipment;
						}
					}
					else if (equip != null && equip.IsValidID()) {
						SoundManager.Play("KET01");
						detailEquip_ = equip;
						if (IsPartyListSnapshotViewing()) {
							partyListPrevForItemDetail_ = partyListState_;
							partyListNextState_ = PartyListState.ItemDetail;
						}
						else {
							snapshotPrevForItemDetail_ = snapshotState_;
							snapshotNextState_ = SnapshotState.ItemDetail;
						}
					}
					break;
				}
			}
		}

		//----------------------------------------------------------------
		// 装備変更 (自分のスナップショットから)
		private bool IsEquipmentUse()
		{
			// The equipment list is reached from either path's snapshot.
			return IsPartyListEquipmentViewing() || IsSnapshotEquipmentViewing();
		}

		private void UpdateEquipmentList()
		{
			bool isUse = isDisp_ && IsEquipmentUse();
			UpdateList(equipList_, equipScroll_, isUse);
			if (equipList_.IsDecide()) {
				equipList_.ResetDecide();
				SoundManager.Play("KET02");
				// After equipping, control goes back to the snapshot on the same path.
				ChangeMyEquip(equipList_.GetEquipSlot(), equipList_.GetResultItemKey());
				if (IsPartyListEquipmentViewing()) {
					partyListNextState_ = PartyListState.Snapshot;
				}
				else {
					snapshotNextState_ = SnapshotState.Snapshot;
				}
			}
		}

		/// <summary>
		/// Equips the inventory item newKey (empty: nothing) in slot. A two-handed weapon in either hand frees
		/// the other hand. The change is sent, the party replica saved and the avatar models refreshed.
		/// </summary>
		private void ChangeMyEquip(PlayerEquipSlot slot, string newKey)
		{
			InventoryData inv = InventoryData.Inventory;
			PlayerData my = PlayerMng.GetInstance().MyPlayer;
			// An empty key means the slot is to be left empty.
			EquipmentData newEquip = string.IsNullOrEmpty(newKey) ? null : inv.GetEquipmentItems()[newKey];
			bool isHand = (slot == PlayerEquipSlot.LeftHand || slot == PlayerEquipSlot.RightHand);
			PlayerEquipSlot other = (slot == PlayerEquipSlot.LeftHand) ? PlayerEquipSlot.RightHand : PlayerEquipSlot.LeftHand;
			// Re-equipping the item already in this slot sends no request and changes nothing.
			if (!string.IsNullOrEmpty(newKey) && inv.EquippedEquipmentSlots.ContainsKey(newKey) && inv.EquippedEquipmentSlots[newKey] == slot) {
				return;
			}
			// The loop iterates a copy so that entries can be removed inside it.
			foreach (KeyValuePair<string, PlayerEquipSlot> pair in new List<KeyValuePair<string, PlayerEquipSlot>>(inv.EquippedEquipmentSlots)) {
				// For a hand slot, the other hand is freed when either the new item or the item
				// held there is two-handed. Equipping a two-handed item in LeftHand clears
				// RightHand, and a one-handed item in LeftHand also clears a two-handed item in
				// RightHand.
				bool isOtherFree = isHand && newEquip != null && pair.Value == other
					&& (newEquip.TwoHanded || inv.EquippedEquipmentItems[pair.Key].TwoHanded);
				// Removed entries are the slot's current occupant, a freed other hand, and the new
				// item itself if it is worn elsewhere, so one item never fills two slots. Each
				// freed slot gets an empty EquipmentData.
				if (pair.Value == slot || isOtherFree || pair.Key == newKey) {
					inv.EquippedEquipmentItems.Remove(pair.Key);
					inv.EquippedEquipmentSlots.Remove(pair.Key);
					my.SetEquip(pair.Value, new EquipmentData(string.Empty, string.Empty));
				}
			}
			if (newEquip != null) {
				inv.EquippedEquipmentItems.Add(newKey, newEquip);
				inv.EquippedEquipmentSlots.Add(newKey, slot);
				my.SetEquip(slot, newEquip);
			}
			// After the local change, the request is sent, consumable status rebuilt, the party
			// replica saved and the avatar models refreshed.
			inv.SendEquipEquippedEquipmentsRequest();
			my.SetupConsumableStatus(true);
			PlayerDataHelper.SaveAndSetupReplicaParty();
			((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).NotifyRefreshAvatarModel();
		}

		//----------------------------------------------------------------
		// アイテム詳細
		public bool IsItemDetailEquipmentViewing()
		{
			// Item detail counts as equipment only when the equipment has a valid ID.
			return IsItemDetailUse() && detailEquip_ != null && detailEquip_.IsValidID();
		}

		private bool IsItemDetailUse()
		{
			return IsPartyListItemDetailViewing() || IsSnapshotItemDetailViewing() || IsFloorListItemDetailViewing();
		}

		private void UpdateItemDisplay()
		{
			bool isUse = isDisp_ && IsItemDetailUse();
			itemDisp_.SetDisp(isUse);
			itemDisp_.SetOperate(isOperate_ && isUse);
			itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
			itemDisp_.SetEquipmentData(isUse ? detailEquip_ : null);
			itemDisp_.Update();
			// Completed quests are pushed to the item display after its update, every frame.
			QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
		}

		//----------------------------------------------------------------
		// フロアリスト (ダンジョンのフロア選択 / クエスト一覧)
		public bool IsFloorListViewing()					{ return isFloorListViewing_; }
		public bool IsFloorListQuestSelectViewing()			{ return isFloorListViewing_ && floorListState_ == FloorListState.QuestSelect; }
		public bool IsFloorListQuestDetailViewing()			{ return isFloorListViewing_ && floorListState_ == FloorListState.QuestDetail; }
		public bool IsFloorListItemDetailViewing()			{ return isFloorListViewing_ && floorListState_ == FloorListState.ItemDetail; }
		public bool IsFloorListFloorSelectViewing()
		{
			// Both floor-select variants share the same stock list and banner.
			return isFloorListViewing_ && (floorListState_ == FloorListState.TargetFloorSelect || floorListState_ == FloorListState.AutoPilotFloorSelect);
		}
		public void SetFloorListViewing(bool isViewing)		{ isFloorListViewing_ = isViewing; }
		public void SetFloorListOperate(bool isOperate)		{ isFloorListOperate_ = isOperate; }
		public bool IsFloorListDecide()						{ return isFloorListDecide_; }
		public void SetFloorListDecide(bool isDecide)		{ isFloorListDecide_ = isDecide; }
		public void SetFloorListState(FloorListState state)		{ floorListState_ = state; }
		public void SetFloorListNextState(FloorListState state)	{ floorListNextState_ = state; }
		public FloorListState GetFloorListPrevStateForItemDetail()	{ return floorListPrevForItemDetail_; }
		public void ResetFloorListEnter()					{ banner_.ResetEnter(); }
		public void StartFloorListTitleMessageEnter()		{ stockList_.StartTitleMessageEnter(); }

		public void ClearFloorListScroll()
		{
			stockScroll_.Clear();
			stockList_.ClearScroll();
		}

		public void SetupFloorListDungeon(string dungeonID, bool isInitializeAll, bool isForAutoPilot)
		{
			stockList_.SetupDungeonFloorInfo(dungeonID, isInitializeAll, isForAutoPilot);
			banner_.SetupDungeon(dungeonID);
		}

		public void SetupFloorListQuest(bool isForCleared)
		{
			stockList_.SetupQuestInfo(isForCleared);
		}

		public void RefreshFloorListQuest()
		{
			// The quest list is rebuilt with its existing cleared filter, but only if it is
			// currently a quest list.
			if (stockList_.IsSetupQuestInfo()) {
				stockList_.SetupQuestInfo(stockList_.IsQuestInfoForCleared());
			}
		}

		private bool IsStockListUse()
		{
			// The stock list shows for quest select and both floor selects; quest detail and item
			// detail hide it.
			return isFloorListViewing_ && (floorListState_ == FloorListState.QuestSelect || IsFloorListFloorSelectViewing());
		}

		private bool IsBannerUse()
		{
			// The banner needs dungeon floor info to have been set up.
			return IsFloorListFloorSelectViewing() && stockList_.IsSetupDungeonFloorInfo();
		}

		private void UpdateBanner()
		{
			bool isUse = isDisp_ && IsBannerUse();
			banner_.SetDisp(isUse);
			banner_.SetOperate(isOperate_ && isUse);
			banner_.Update();
		}

		private void UpdateStockList()
		{
			bool isUse = isDisp_ && IsStockListUse();
			bool isOpe = isOperate_ && isUse && isFloorListOperate_;
			ProcScroll(stockScroll_, isOpe && !stockList_.IsScrollBarOperating(), stockList_.IsScrollBarDragging(), stockList_.GetScrollBarDraggingPosRatio());
			if (stockScroll_.IsScrollDone()) {
				stockList_.ResetAllItemButton();
			}
			// The dialog window is asked to hide while the floor list is scrolling.
			if (stockScroll_.IsScrolling()) {
				isDlgWinConceal_ = true;
			}
			stockList_.SetDisp(isUse);
			stockList_.SetOperate(isOpe);
			stockList_.SetScrollPos(stockScroll_.GetScrollPos());
			stockList_.Update();
			stockScroll_.SetScrollLimit(stockList_.GetScrollLimitRect());
			stockScroll_.ApplyScrollLimit();

			// Both decide flags are used up every frame even when the list is not operable, so a
			// decision made while it is inoperable is dropped, not kept for later.
			bool isDecide = stockList_.IsDecide() || stockList_.IsIconButtonDecide();
			stockList_.ResetDecide();
			stockList_.ResetIconButtonDecide();
			if (!isDecide || !isOpe) {
				return;
			}
			DungeonMng dungeon = DungeonMng.GetInstance();
			int floor = stockList_.GetResultItemFloor();
			switch (floorListState_) {
			case FloorListState.TargetFloorSelect:
				{
					string dungeonID = stockList_.GetDungeonFloorInfoDungeonID();
					// A veto leaves the target floor, the highlight and the decide flag unchanged.
					if (decidingFloor != null && !decidingFloor(dungeonID, floor)) {
						break;
					}
					SoundManager.Play("KET02");
					dungeon.SetTargetFloor(floor);
					// "auto" の付いた階 (到達済み) はオートパイロットで到達階まで進める
					bool isAuto = (stockList_.GetResultItemID() == "auto");
					dungeon.SetAutoPilotFloor(isAuto ? Mathf.Min(floor, PlayerDataHelper.GetDungeonMyHighestFloor(dungeonID)) : 0);
					stockList_.SetPrimaryHighlightItemIndex(stockList_.GetResultItemIndex());
					isFloorListDecide_ = true;
				}
				break;
			case FloorListState.AutoPilotFloorSelect:
				// Grayed-out floors are ignored.
				if (!stockList_.IsResultItemGrayOut()) {
					SoundManager.Play("KET02");
					dungeon.SetAutoPilotFloor(floor);
					isFloorListDecide_ = true;
				}
				break;
			case FloorListState.QuestSelect:
				// An ID with no quest leaves the list in QuestSelect, with selectQuest_ null.
				selectQuest_ = BattleUty.GetQuestData(stockList_.GetResultItemID());
				if (selectQuest_ != null) {
					SoundManager.Play("KET01");
					floorListNextState_ = FloorListState.QuestDetail;
				}
				break;
			}
		}

		private void UpdateQuestDisplay()
		{
			bool isUse = isDisp_ && IsFloorListQuestDetailViewing();
			questDisp_.SetDisp(isUse);
			questDisp_.SetOperate(isOperate_ && isUse);
			// The claim-reward button is always hidden in this display.
			questDisp_.SetButtonDisp(TimelineQuestDisplay.BTN_ID.CLAIM_REWARD, false);
			questDisp_.SetQuestData(selectQuest_);
			questDisp_.SetProgressValue(QuestDataHelper.GetQuestProgressValue(PlayerMng.GetInstance().MyPlayer, selectQuest_));
			if (selectQuest_ != null) {
				questDisp_.SetCleared(PlayerDataHelper.IsContainedInMyClearedQuests(selectQuest_.ID));
			}
			questDisp_.Update();
			if (questDisp_.IsRewardIconButtonDecide()) {
				questDisp_.ResetRewardIconButton();
				// The reward icon opens detail only for quests that have a reward item.
				if (selectQuest_ != null && !string.IsNullOrEmpty(selectQuest_.RewardItem)) {
					SoundManager.Play("KET01");
					detailEquip_ = new EquipmentData(selectQuest_.RewardItem, string.Empty);
					// An equipment ID loads its item data, and other reward IDs go through
					// CompleteProperty instead.
					if (EquipmentData.IsValidID(selectQuest_.RewardItem)) {
						detailEquip_.EquipmentItemData = DataLoader.GetData<EquipmentItemData>(selectQuest_.RewardItem);
					}
					else {
						detailEquip_.CompleteProperty();
					}
					// The current state is saved so the scene can return from item detail.
					floorListPrevForItemDetail_ = floorListState_;
					floorListNextState_ = FloorListState.ItemDetail;
				}
			}
		}

		//----------------------------------------------------------------
		// フォロー処理とダイアログ
		public void SetDialogWindow(DialogWindow dlgWin)	{ dlgWin_ = dlgWin; }
		public bool IsDialogWindowConceal()					{ return isDlgWinConceal_; }
		public bool IsFollowProcess()						{ return followProc_.IsFollowProcess(); }
		public void CancelFollowProcess()					{ followProc_.CancelFollowProcess(); }
		public void ProcFollow()							{ followProc_.Update(); }

		public void StartFollowProcess()
		{
			// The dialog window must already be set through SetDialogWindow, and the follow target
			// is the player in the current snapshot.
			followProc_.SetDialogWindow(dlgWin_);
			followProc_.SetPlayer(snapshotPlayer_);
			followProc_.StartFollowProcess();
		}

		//----------------------------------------------------------------
		// The list follows touch scrolling, or the scroll bar while it is dragged (ratio -1..0 over the limit).
		private void ProcScroll(ScrollInfo scroll, bool isTouchUse, bool isBarDragging, Vector2 barRatio)
		{
			// When touch is not usable, touch state is reset so a touch begun earlier does not
			// carry over.
			if (isTouchUse) {
				scroll.Update();
			}
			else {
				scroll.ResetTouchState();
			}
			if (isBarDragging) {
				Rect limit = scroll.GetScrollLimit();
				// The bar ratio runs from -1 to 0 across the limit. With yMin -500 and yMax 0, a
				// ratio of -1 gives -500, -0.5 gives -250 and 0 gives 0.
				float ratio = Mathf.Clamp(barRatio.y, -1.0f, 0.0f);
				scroll.SetScrollPos(new Vector2(0.0f, limit.yMin + (limit.yMax - limit.yMin) * (ratio + 1.0f)));
			}
		}
	}
}
