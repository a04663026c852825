/*
 * Shows a scrollable list of player and timeline rows for the follow, follower, edit, timeline and
 * search screens. Rows live in itemInfoes_, which the Setup*List, AddPlayer and RemovePlayer
 * methods fill, and most of those sort it by category and then by name. Each Update first works
 * out the layout and clamps the scroll position. It then drives the scroll bar and maps the fixed
 * pool of twenty ShopStockItem widgets onto the rows that are currently in view, so the same
 * widgets are reused as the list scrolls. Button presses on a widget set decide flags and a row
 * index, which the caller polls and then clears with the Reset methods. PreDestroy tears down the
 * widgets, the scroll bar and the root GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pelrania {

//====================================================================================================
//２ページ目のリスト（フレンドリスト）を表示する。
//====================================================================================================
public class FollowStockList : CommonPartsBase{
	// コードでの定数
	private const		int				ITEM_NUM			= 20;
	/// <summary>
	/// ITEM_NUM is the size of the widget pool, so at most twenty rows are drawn at once. This
	/// constant is how many rows may scroll off the top before the pool starts moving widgets from
	/// the top to the bottom of the list.
	/// </summary>
	private const		int				ITEM_ROTATE_WITHHOLD_NUM	= 2;

	/// <summary>
	/// Picks the header that sits above the list, which sets the list's top edge in SetupDispInfo
	/// and SetupScrollBarDisp; Num only counts the modes.
	/// </summary>
	public enum Mode {
		//--------------------------------------------------
		Follow,				// 自分の 「フォロー」 ページ。
		Follower,			// フレンドの 「フォロワー」 ページ。

		Edit,				// フォロー編集画面。

		Timeline,			// タイムライン一覧。

		Search,				// 「さがす」 ページ。

		Num,
	}

	// ゲーム中パラメータ。
	private		solritor.DispObject			dispObj_;		// 表示物。
	/// <summary>
	/// Fixed pool of ITEM_NUM widgets created in Init; the widget at slot i shows row i, or a row
	/// ITEM_NUM further on once the list has scrolled.
	/// </summary>
	private		ShopStockItem[]			items_;
	private		TextTagParser			parser_;		// テキストタグパーサ。
	
	/// <summary>
	/// Rows in display order; a row can hold a player, a timeline, both, or neither (an empty slot
	/// or the add-friend plate).
	/// </summary>
	private 	List<ItemInfo> itemInfoes_;	// 表示対象アイテムのリスト。

	private		Mode				mode_;				// モード種別。
	private		Vector3				pos_;					// 表示物の位置。
	/// <summary>
	/// Only y is ever non-zero after clamping, and it runs from scrollLimitRect_.yMin (a negative
	/// number or zero) up to 0, with 0 meaning the top of the list.
	/// </summary>
	private		Vector2				scrollPos_;				// スクロール位置。
	/// <summary>
	/// Rebuilt each Update from the list height; xMin, xMax and yMax stay 0.
	/// </summary>
	private		Rect				scrollLimitRect_;		// スクロール位置の上限・下限を描いた矩形範囲。
	private		Vector3				itemDispBasePos_;		// 0 番目のアイテム表示を置く場所の左上位置。
	private		Vector2				itemDispSize_;			// 各アイテム表示のサイズ。
	private		string				winModifiedName_;		// エディットウインドウのモディファイヤ名。
	private 	ScrollBar			scrlBar_;				// スクロールバー部品。

	//----------------------------------------------------------------------------------------------------
	private 	bool				isDecide_;				// 確定通知。ステータス と その他
	private 	bool				isIconButtonDecide_;	// 確定通知。アイコン の ボタン。
	private 	bool				isAddButtonDecide_;		// 確定通知。「ともだちを追加」プレートの ボタン。
	/// <summary>
	/// Index into itemInfoes_ of the row whose button was pressed last; it can be -1 when a widget
	/// with no row reports a press.
	/// </summary>
	private 	int					resultItemIndex_;		// 結果か確定したアイテム番号。
	/// <summary>
	/// -1 means no row is highlighted.
	/// </summary>
	private		int					highlightItemIndex_;	// 強調表示するアイテム番号。

	//====================================================================================================
	// パブリック メソッド。
	//====================================================================================================
	public FollowStockList(Mode mode)
	{
		// All widgets, the scroll bar and the root GameObject are created here, so a list must be
		// released with PreDestroy.
		Init(mode);
	}

	public void PreDestroy()
	{
		Term();
	}

	public void Update()
	{
		// SetupDispInfo must run first because it clamps scrollPos_ and computes itemDispBasePos_,
		// itemDispSize_ and scrollLimitRect_, which the scroll bar and item steps read.
		SetupDispInfo();
		SetupDisp();
		SetupScrollBarDisp();
		SetupItemDisp();
	} 

	public UnityEngine.GameObject GetGameObject()
	{
		if (dispObj_ != null) return dispObj_.GetGameObject();
		return null;
	}

	public void SetUIEnable(bool isUIEnable)
	{
		// Forwards to the scroll bar and every pooled widget; the list keeps no flag of its own
		// for this.
		if (scrlBar_ != null) scrlBar_.SetUIEnable(isUIEnable);
		if (items_ != null) {
			for (int i = 0; i < ITEM_NUM; i++) {
				if (items_[i] != null) items_[i].SetUIEnable(isUIEnable);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	public override	void	SetDisp(bool isDisp)					{ SetDisp(isDisp, false); }
	/// <summary>
	/// Sets isDisp_ and pushes it to the children at once so isImmediately can reach them; Update
	/// later re-applies isDisp_ without that flag.
	/// </summary>
	public override	void	SetDisp(bool isDisp, bool isImmediately){
		isDisp_ = isDisp;
		if (scrlBar_ != null) scrlBar_.SetDisp(isDisp_, isImmediately);
		if (items_ != null) {
			for (int i = 0; i < ITEM_NUM; i++) {
				if (items_[i] != null) items_[i].SetDisp(isDisp_, isImmediately);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	public void SetPos(Vector3 pos)	{ pos_ = pos; }
	public void SetScrollPos(Vector2 scrollPos) { scrollPos_ = scrollPos; }
	public Rect GetScrollLimitRect() { return scrollLimitRect_; }

	//----------------------------------------------------------------------------------------------------
	public bool IsScrollBarOperating()			{ if (scrlBar_ != null) return scrlBar_.IsButtonOperating(); return false; }
	public bool IsScrollBarDragging()			{ if (scrlBar_ != null) return scrlBar_.IsButtonDragging(); return false; }
	public Vector2 GetScrollBarDraggingPosRatio() { if (scrlBar_ != null) return scrlBar_.GetButtonDraggingPosRatio(); return Vector2.zero; }

	//----------------------------------------------------------------------------------------------------
	public static Vector2 GetSuitableDispSize()
	{
		// Screen size in display units, found by dividing the pixel resolution by the resolution
		// ratio; for example 1080 pixels high at a ratio of 2 gives 540.
		var resolution = GameConst.GetResolution();
		float resolutionRatio = GameConst.GetResolutionRatio();
		Vector2 size = new Vector2();
		size.x = resolution.x / resolutionRatio;
		size.y = resolution.y / resolutionRatio;
		return size;
	}

	//----------------------------------------------------------------------------------------------------
	public void ClearList()
	{
		itemInfoes_.Clear();
	}

	public void SetupList()
	{
		// Only empties the rows, so the next Update hides every widget.
		ClearList();
	}

	public void SetupFollowList(
		List<PlayerData> players,	// プレイヤー情報のリスト。
		List<TimelineData> timelines,	// タイムライン情報のリスト。
		bool isMyself = false
	){
		// Players and timelines are paired by index; see AddItemInfo.
		itemInfoes_.Clear();
		AddItemInfo(players, timelines);
		if (isMyself) {
			// When viewing the caller's own list, pads it with empty slots up to MaxFollowingSlots
			// and then adds one add-friend plate. For example, with 10 slots and 7 rows this adds
			// 3 empty rows; with more rows than slots, slotNum is negative and the loop adds none.
			int slotNum		= FollowData.Follow.MaxFollowingSlots - itemInfoes_.Count;
			for (int i = 0; i < slotNum; i++) {
				AddEmptyItem();
			}
			AddAddSlotItem();
		}
		SetupItemOrder();
	}

	//----------------------------------------------------------------------------------------------------
	public void SetupFollowList(
		IDictionary<string, object> data,
		bool isMyself = false
	){
		// Each key is a user ID, and each value is a dictionary that must hold "snapshot" and
		// "timeline" entries, because those are read with the indexer. Best-friend IDs are
		// collected across all users so they can be requested in a single call after the loop.
		List<string> bestFriendIDs = new List<string>();
		itemInfoes_.Clear();
		foreach (KeyValuePair<string, object> pair in data) {
			string userID = (string)pair.Key;

			IDictionary<string, object> value = pair.Value as IDictionary<string, object>;
			solritor.Debug.Assert(value != null);
			if (value == null) continue;

			//----------
			PlayerData player = null;
			string playerKey = null;
			// The snapshot's "key" value, when present, is passed to the first lookup.
			IDictionary<string, object> playerSnapshot = value["snapshot"] as IDictionary<string, object>;
			if (playerSnapshot != null && playerSnapshot.ContainsKey("key")) {
				playerKey = playerSnapshot["key"].ToString();
			}

			// Lookup order: the ID together with the snapshot key, then the ID with an empty key,
			// and only if both fail a new PlayerData built from the payload.
			if (!string.IsNullOrEmpty(playerKey)) {
				player = PlayerMng.GetInstance().SearchPlayerByPlayerID(userID, playerKey);
			}

			if (player == null) {
				player = PlayerMng.GetInstance().SearchPlayerByPlayerID(userID, string.Empty);
			}

			// A new player is filled from the "avatar" and "snapshot" entries, marked as received
			// and registered with TimelinePlayers, so later lookups can find it.
			if (player == null) {
				player = new PlayerData();

				player.PlayerID = userID;

				PlayerDataHelper.ParseFace(
					player.FaceData,
					value["avatar"] as IDictionary
				);

				player.FaceDataReceived = true;

				PlayerDataHelper.ParseToPlayer(
					value["snapshot"] as IDictionary<string, object>,
					player
				);

				player.SnapshotReceived = true;

				PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player);
			}



			// Skips empty IDs and IDs already gathered, so each best friend is requested once.
			if (!string.IsNullOrEmpty(player.BestFriendID) && !bestFriendIDs.Contains(player.BestFriendID)) {
				bestFriendIDs.Add(player.BestFriendID);
			}

			//----------
			TimelineContainer container = new TimelineContainer();
			
			// "timeline" must hold a list, since its Count is read directly; the whole list is
			// parsed from index 0.
			IList timelineObj = value["timeline"] as IList;
			TimelineDataHelper.ParseTimelineForFollow(
				container,
				userID,
				timelineObj,
				0,
				timelineObj.Count
			);
			
			// Adds one row per parsed timeline entry, so a user whose timeline yields no entries
			// adds no row.
			AddItemInfo(player, container.GetTimelineList());
		}
		
		// Sent only when at least one ID was gathered.
		if (bestFriendIDs.Count > 0)
			TimelineDataHelper.RegisterAndRequestPlayersForBestFriend(bestFriendIDs);
		
		if (isMyself) {
			// Same padding as the list-based overload: empty slots up to MaxFollowingSlots, then
			// the add-friend plate.
			int slotNum = FollowData.Follow.MaxFollowingSlots - itemInfoes_.Count;
			for (int i = 0; i < slotNum; i++) {
				AddEmptyItem();
			}
			AddAddSlotItem();
		}
		SetupItemOrder();
	}

	public void SetupFollowerList(
		List<PlayerData> players,	// プレイヤー情報のリスト。
		List<TimelineData> timelines	// タイムライン情報のリスト。
	){
		// No padding and no add plate; rows are only paired and sorted.
		itemInfoes_.Clear();
		AddItemInfo(players, timelines);
		SetupItemOrder();
	}

	public void SetupEditList(
		List<PlayerData> players,	// プレイヤー情報のリスト。
		List<TimelineData> timelines	// タイムライン情報のリスト。
	){
		// Edit and search lists are built the same way as follower lists.
		SetupFollowerList(players, timelines);
	}

	public void SetupTimelineList(
		PlayerData player,	// プレイヤー情報。
		List<TimelineData> timelines	// タイムライン情報のリスト。
	){
		// Every row gets the same player, and the rows are not sorted, so they stay in timeline
		// order.
		itemInfoes_.Clear();
		AddItemInfo(player, timelines);
	}

	public void SetupSearchList(
		List<PlayerData> players, 	// プレイヤー情報のリスト。
		List<TimelineData> timelines 	// タイムライン情報のリスト。
	){
		SetupFollowerList(players, timelines);
	}

	//----------------------------------------------------------------------------------------------------
	public void ResetAllButton()
	{
		if (items_ != null) {
			for (int i = 0; i < ITEM_NUM; i++) {
				if (items_[i] != null) items_[i].ResetAllButton();
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	public bool IsDecide()
	{
		// Decide flags stay true until the caller clears them with the matching Reset method;
		// SetupItemDisp only ever sets them.
		return isDecide_;
	}

	//----------------------------------------------------------------------------------------------------
	public void ResetDecide()
	{
		isDecide_ = false;
	}

	//----------------------------------------------------------------------------------------------------
	public bool IsIconButtonDecide()
	{
		return isIconButtonDecide_;
	}

	//----------------------------------------------------------------------------------------------------
	public void ResetIconButtonDecide()
	{
		isIconButtonDecide_ = false;
	}

	public bool IsAddButtonDecide()
	{
		return isAddButtonDecide_;
	}

	//----------------------------------------------------------------------------------------------------
	public void ResetAddButtonDecide()
	{
		isAddButtonDecide_ = false;
	}

	//----------------------------------------------------------------------------------------------------
	public int GetResultItemIndex()
	{
		return resultItemIndex_;
	}

	//----------------------------------------------------------------------------------------------------
	public PlayerData GetResultItemPlayerData()
	{
		// The bounds check returns null when resultItemIndex_ is -1 or the list has shrunk since
		// the press.
		if (itemInfoes_ != null && 0 <= resultItemIndex_ && resultItemIndex_ < itemInfoes_.Count) {
  			return itemInfoes_[resultItemIndex_].player;
		}
		return null;
	}

	//----------------------------------------------------------------------------------------------------
	public TimelineData GetResultItemTimelineData()
	{
		if (itemInfoes_ != null && 0 <= resultItemIndex_ && resultItemIndex_ < itemInfoes_.Count) {
  			return itemInfoes_[resultItemIndex_].timeline;
		}
		return null;
	}

	//----------------------------------------------------------------------------------------------------
	public bool IsResultItemButtonUse()
	{
		if (itemInfoes_ != null && 0 <= resultItemIndex_ && resultItemIndex_ < itemInfoes_.Count) {
  			return itemInfoes_[resultItemIndex_].isButtonUse;
		}
		return false;
	}

	//----------------------------------------------------------------------------------------------------
	public void SetHighlightItemIndex(int itemIndex)
	{
		// Compared with row indexes in itemInfoes_, not with widget slots.
		highlightItemIndex_ = itemIndex;
	}

	//----------------------------------------------------------------------------------------------------
	public void ResetHighlightItemIndex()
	{
		highlightItemIndex_ = -1;
	}

	//====================================================================================================
	// プライベート メソッド。
	//====================================================================================================
	private void Init(Mode mode)
	{
		// Creates the root GameObject that the scroll bar and every widget are parented to.
		mode_	= mode;
		
		dispObj_ = new solritor.DispObject();
		solritor.Debug.Assert(dispObj_ != null);

		GameObject	go = new GameObject("FollowStockList_");
		solritor.Debug.Assert(go != null);

		dispObj_.SetGameObject(go);
		dispObj_.SetTransform(go.transform);

		scrlBar_ = new ScrollBar(null);
		solritor.Debug.Assert(scrlBar_ != null);
		scrlBar_.SetParentGameObject(go);

		items_ = new ShopStockItem[ITEM_NUM];
		solritor.Debug.Assert(items_ != null);
		for (int i = 0; i < ITEM_NUM; i++) {
			// Slot 0 is created first so it can be passed to each later widget; all widgets use
			// ShopStockItem's Timeline mode.
			items_[i] = new ShopStockItem(i, go, (i == 0)? null: items_[0]);
			solritor.Debug.Assert(items_[i] != null);
			items_[i].SetMode(ShopStockItem.Mode.Timeline);
		}

		CreateTagParser();

		// Must exist before any Setup*List call, because those methods clear it without a null
		// check.
		itemInfoes_	= new List<ItemInfo>();

		isDisp_			= true;
		pos_			= Vector3.zero;
		scrollPos_		= Vector2.zero;
		// An all-zero limit pins the scroll at 0 until the first SetupDispInfo.
		scrollLimitRect_	= Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
		itemDispBasePos_		= Vector3.zero;
		itemDispSize_	= Vector2.zero;

		isDecide_			= false;
		isIconButtonDecide_	= false;
		isAddButtonDecide_	= false;
		// resultItemIndex_ starts at 0, so GetResultItem* returns row 0 before any press if rows
		// exist.
		resultItemIndex_	= 0;
		highlightItemIndex_	= -1;
	} 

	private void Term()
	{
		// Teardown runs children first and ends with the root GameObject, because the widgets and
		// the scroll bar are parented to it.
		itemInfoes_	= null;

		DestroyTagParser();

		if (items_ != null) {
			for (int i = 0; i < ITEM_NUM; i++) {
				if (items_[i] != null) {
					items_[i].PreDestroy();
					items_[i] = null;
				}
			}
			items_ = null;
		}

		// The scroll bar is detached from the root before its own PreDestroy.
		if (scrlBar_ != null) {
			scrlBar_.SetParentGameObject(null);
		}

		if (scrlBar_ != null) {
			scrlBar_.PreDestroy();
			scrlBar_ = null;
		}

		// Destroying the root GameObject also removes any child objects still attached to it.
		if (dispObj_ != null) {
			GameObject	go = dispObj_.GetGameObject();
			if (go != null) {
				Object.Destroy(go);
				dispObj_.SetGameObject(null);
			}
			dispObj_ = null;
		}
	} 

	private void AddItemInfo(
		List<PlayerData> players	// プレイヤー情報のリスト。
	){
		// Adds rows that carry a player and no timeline.
		foreach (PlayerData player in players) {
			ItemInfo itemInfo	= new ItemInfo(player, null);
			itemInfoes_.Add(itemInfo);
		}
	}

	private void AddItemInfo(
		PlayerData player,	// プレイヤー情報。
		List<TimelineData> timelines	// タイムライン情報のリスト。
	){
		// A null timeline list adds nothing; otherwise each entry becomes a row for the same
		// player.
		if (timelines != null) {
			int timelineNum	= timelines.Count;
			for (int i = 0; i < timelineNum; i++) {
				ItemInfo itemInfo	= new ItemInfo(player, timelines[i]);
				itemInfoes_.Add(itemInfo);
			}
		}
	}

	private void AddItemInfo(
		List<PlayerData> players,	// プレイヤー情報のリスト。
		List<TimelineData> timelines	// タイムライン情報のリスト。
	){
		if (players != null && timelines != null) {
			int playerNum	= players.Count;
			int timelineNum	= timelines.Count;
			// Pairs players[i] with timelines[i] up to the shorter count, so extra entries on
			// either side are dropped; with 5 players and 3 timelines, 3 rows are added.
			int num		= Mathf.Min(playerNum, timelineNum);
			for (int i = 0; i < num; i++) {
				ItemInfo itemInfo	= new ItemInfo(players[i], timelines[i]);
				itemInfoes_.Add(itemInfo);
			}
		}
	}

	private void AddEmptyItem()
	{
		ItemInfo itemInfo	= new ItemInfo(null, null);
		// Category 98 sorts after normal rows (0) and before the add plate (99).
		itemInfo.category	= 98;	// 空アイテム。
		itemInfoes_.Add(itemInfo);
	}

	private void AddAddSlotItem()
	{
		const int maxVisits = 5;
		const int expandVisitsValue = 100;

		ItemInfo itemInfo	= new ItemInfo(null, null);

		// The plate's button covers half the row's width and 0.46 of its height, positioned with a
		// zero ratio.
		itemInfo.isButtonUse = true;
		itemInfo.buttonPosRatio = Vector2.zero;
		itemInfo.buttonSizeRatio = new Vector2(0.5f, 0.46f);
		itemInfo.buttonType = GameConst.CommonButtonType.Important;
		// Fills preset slots 0 and 1 of the parser with 5 and 100, which the tags in the add-slot
		// message text then expand.
		parser_.SetPresetText(0, maxVisits.ToString());
		parser_.SetPresetText(1, expandVisitsValue.ToString());
		itemInfo.buttonText = parser_.ParseText(TextMng.GetTextObj("MES_Follow_Item_AddSlot").GetDispText(0));
	
		// The highest category, so sorting always puts the plate last.
		itemInfo.category	= 99;	// 「ともだちを追加」プレートアイテム。
		itemInfoes_.Add(itemInfo);
	}

	//----------------------------------------------------------------------------------------------------
	public void AddPlayer(PlayerData player, TimelineData timeline, bool isSubstEmpty)
	{
		// Adds one row and re-sorts, so the row index a caller saw earlier may now point at
		// another row.
		ItemInfo itemInfo = new ItemInfo(player, timeline);

		bool add = false;
		// With isSubstEmpty, the first row with no player is replaced. After sorting, empty slots
		// (98) come before the add plate (99), so an empty slot is taken while any remain.
		// ItemInfo is a struct, so the assignment overwrites the row in place.
		if (isSubstEmpty) {
			for (int i = 0; i < itemInfoes_.Count; i++) {
				if (itemInfoes_[i].player == null) {	// 未登録があれば、置き換える。
					itemInfoes_[i] = itemInfo;
					add = true;
					break;
				}
			}
		}

		if (!add) {	// 足す。
			itemInfoes_.Add(itemInfo);
		}

		SetupItemOrder();
	}

	public void RemovePlayer(string playerID)
	{
		// Removes every row for the ID, which may be several when the player had more than one
		// timeline entry; nothing is re-sorted or padded afterwards.
		itemInfoes_.RemoveAll((ItemInfo info) => {	// ID が一致するアイテム情報は除去する。
			return (info.player != null && info.player.PlayerID == playerID);
		});
	}



	public List<PlayerData> GetPlayers()
	{
		// One entry per row that has a player, so a player with several rows appears several
		// times.
		return itemInfoes_.Where(info => info.player != null).Select(info => info.player).ToList();
	}

	public List<string> GetPlayerIDs()
	{
		return itemInfoes_.Where(info => info.player != null).Select(info => info.player.PlayerID).ToList();
	}

	public List<TimelineData> GetTimelines()
	{
		// Includes a null for each row without a timeline, so the count equals the row count.
		return itemInfoes_.Select(info => info.timeline).ToList();
	}

	public int GetPlayerNum()
	{
		int num	= 0;
		for (int i = 0, iCnt = itemInfoes_.Count; i < iCnt; i++) {
			if (itemInfoes_[i].player != null) num++;
		}
		return num;
	}

	public int GetTimelineNum()
	{
		int num	= 0;
		for (int i = 0, iCnt = itemInfoes_.Count; i < iCnt; i++) {
			if (itemInfoes_[i].timeline != null) num++;
		}
		return num;
	}

	//----------------------------------------------------------------------------------------------------
	private void SetupItemOrder()
	{
		// Orders rows by category (0 rows, then 98 empty slots, then the 99 add plate), then by
		// name ignoring case, then by player ID. A null name or ID sorts before any string, and
		// rows with no player compare equal on both keys.
		itemInfoes_.Sort((ItemInfo info1, ItemInfo info2) => {
			int rslt;

			rslt = info1.category - info2.category;
			if (rslt != 0) return rslt;

			rslt = string.Compare((info1.player != null)? info1.player.Name: null, (info2.player != null)? info2.player.Name: null, System.StringComparison.OrdinalIgnoreCase);
			if (rslt != 0) return rslt;

			rslt = string.Compare((info1.player != null)? info1.player.PlayerID: null, (info2.player != null)? info2.player.PlayerID: null, System.StringComparison.OrdinalIgnoreCase);
			if (rslt != 0) return rslt;

			return 0;
		});
	}

	//----------------------------------------------------------------------------------------------------
	private void SetupDispInfo()
	{
		Vector2 homeNaviBarSize	= HomeNaviBar.GetSuitableDispSize();
		Vector2 homeTabSize	= HomeTab.GetSuitableDispSize();
		Vector2 followBannerSize = FollowBanner.GetSuitableDispSize();
		Vector2 followSearchSize = FollowSearch.GetSuitableDispSize();

		float localSubY;

		// localSubY is the height of the header between the nav bar and the list: the follow
		// banner for Follow, Follower and any other value, none for Edit and Timeline, and the
		// search bar for Search.
		switch (mode_) {
		case Mode.Follow:
		case Mode.Follower:
		default:
			localSubY = followBannerSize.y;
			break;
		case Mode.Edit:
		case Mode.Timeline:
			localSubY = 0.0f;
			break;
		case Mode.Search:
			localSubY = followSearchSize.y;
			break;
		}

		itemDispSize_		= ShopStockItem.GetSuitableDispSize();

		Vector2 resolution = GameConst.GetResolution();
		float resolutionRatio = GameConst.GetResolutionRatio();

		// 0 番目のアイテムの左上位置。
		itemDispBasePos_	= new Vector3(0.0f, 400.0f + (-(homeNaviBarSize.y + localSubY)), -17.0f);

		// スクロール位置の限界位置。
		float limitRectMaxY		= resolution.y / resolutionRatio - (homeNaviBarSize.y + localSubY + homeTabSize.y);
		// The lowest scroll is the visible height minus the total row height. For example, a
		// visible height of 1000 with 30 rows of 100 gives yMin = -2000. When the rows fit on
		// screen the result is positive, so it is capped at 0 and scrolling is disabled.
		float limitRectMinY		= itemDispSize_.y * itemInfoes_.Count;
		scrollLimitRect_		= Rect.MinMaxRect(0.0f, limitRectMaxY - limitRectMinY, 0.0f, 0.0f);
		if (scrollLimitRect_.yMin > 0.0f) scrollLimitRect_.yMin = 0.0f;

		// スクロール位置を限界値に収める。
		scrollPos_.x	= Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
		// Clamping here keeps scrolling within range even after rows are removed and the list gets
		// shorter.
		scrollPos_.y	= Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);

		// A negative scroll y raises the base position, which moves the rows up the screen.
		itemDispBasePos_.x += -scrollPos_.x;
		itemDispBasePos_.y += -scrollPos_.y;
	} 

	private void SetupDisp()
	{
		if (dispObj_ == null) return;

		// The position is applied only while shown; a hidden list keeps its last transform.
		if (isDisp_) {
			dispObj_.SetupTransformPos(pos_);
		}
	}

	private void SetupScrollBarDisp()
	{
		if (scrlBar_ == null) return;

		// Display and operate states are pushed every frame so the scroll bar follows isDisp_ and
		// isOperate_.
		scrlBar_.SetDisp(isDisp_);
		scrlBar_.SetOperate(isOperate_);

		if (isDisp_) {
			Vector2 homeNaviBarSize	= HomeNaviBar.GetSuitableDispSize();
			Vector2 homeTabSize	= HomeTab.GetSuitableDispSize();
			
			Vector2 followBannerSize = FollowBanner.GetSuitableDispSize();
			Vector2 followSearchSize = FollowSearch.GetSuitableDispSize();
			
			float localSubY;
			switch (mode_) {
			case Mode.Follow:
			case Mode.Follower:
			default:
				localSubY = followBannerSize.y;
				break;
			case Mode.Edit:
			case Mode.Timeline:
				localSubY = 0.0f;
				break;
			case Mode.Search:
				localSubY = followSearchSize.y;
				break;
			}

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			// Passes the list area's lower edge (just above the tab bar) and upper edge (below the
			// nav bar and this mode's header), a depth, and the current scroll next to its lowest
			// limit.
			scrlBar_.SetDispParam(
				0.0f,
				((resolution.y * (-0.5f)) / resolutionRatio) + homeTabSize.y,
				((resolution.y * 0.5f) / resolutionRatio) - (homeNaviBarSize.y + localSubY),
				-17.225f,
				scrollPos_.y,
				scrollLimitRect_.yMin
			);
		}

		scrlBar_.Update();
	} 

	private void SetupItemDisp()
	{
		if (items_ != null) {
			Vector2 homeNaviBarSize	= HomeNaviBar.GetSuitableDispSize();
			Vector2 homeTabSize	= HomeTab.GetSuitableDispSize();

			var resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			// Counts how many whole rows have scrolled past the top. For example, with 100-unit
			// rows and scrollPos_.y of -450, scrollOfs starts at 450, the loop runs four times and
			// hitItemIndex becomes 4.
			int hitItemIndex	= 0;
			float scrollOfs	= -scrollPos_.y;
			if (itemInfoes_.Count > 0) {
				while (true) {
					if (scrollOfs <= 0.0f) break;
					if (scrollOfs >= itemDispSize_.y) {
						scrollOfs -= itemDispSize_.y;
						hitItemIndex++;
					} else break;
				}
			}

			int ofsCycle = 0;
			int ofsSlot	 = 0;
			bool isOfs	 = false;
			// Once ITEM_ROTATE_WITHHOLD_NUM rows are past the top, slots move to later rows. With
			// hitItemIndex 4: ofsCycle = (4-2)/20 = 0 and ofsSlot = 4-2-0 = 2.
			if (hitItemIndex >= ITEM_ROTATE_WITHHOLD_NUM) {
				ofsCycle	= (hitItemIndex - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
				ofsSlot		= hitItemIndex - ITEM_ROTATE_WITHHOLD_NUM - (ITEM_NUM * ofsCycle);
				isOfs		= true;
			}

			for (int i = 0; i < ITEM_NUM; i++) {
				if (items_[i] != null) {

					//----------------------------------------------------------------------
					// 表示情報を整理。
					int itemInfoIndex = i;
					if (isOfs) {
						// Slots up to ofsSlot jump one extra cycle ahead. In the example above,
						// slots 0 to 2 show rows 20 to 22, and slots 3 to 19 show rows 3 to 19. If
						// that overshoots the row count, the slot falls back one cycle; with 21
						// rows, slots 1 and 2 show rows 1 and 2.
						itemInfoIndex += ITEM_NUM * (ofsCycle + ((i <= ofsSlot)? 1: 0));

						if (itemInfoIndex >= itemInfoes_.Count) {
							itemInfoIndex -= ITEM_NUM;
						}
					}

					int itemStackIndex = (int)(itemInfoIndex);	// 今回実際に表示しているアイテム番号へ。
					
					{
						// Turns the row index into a position in itemInfoes_, giving -1 when it is
						// out of range; since the counter rises by one per row, an in-range index
						// maps to itself.
						int resultItemStackIndex = -1;
						if (0 <= itemStackIndex && itemStackIndex < itemInfoes_.Count) {
							
							int index = 0;
							for (int j = 0; j < itemInfoes_.Count; j++) {
								if (index == itemStackIndex) {
									resultItemStackIndex = j;
									break;
								}
								index++;
							}
						}
						itemStackIndex = resultItemStackIndex;
					}
					
					// A slot with no row is hidden, cannot be operated and is given placeholder
					// data below.
					bool isUseItem = (0 <= itemStackIndex && itemStackIndex < itemInfoes_.Count);
					
					float itemOfsY = 0.0f;
					if (isUseItem) {
						// Row centres are placed half a row below the base, then one row height
						// further down per row index.
						itemOfsY = -(itemDispSize_.y * 0.5f);
						itemOfsY += -(itemDispSize_.y * itemInfoIndex);
					}
					
					Vector3 pos = itemDispBasePos_ + (new Vector3(0.0f, itemOfsY, 0.0f));

					// A row counts as on screen when its centre is within half a row of the list
					// area's bottom edge (above the tab bar) or its top edge (below the nav bar).
					// The header height is not part of this test.
					bool isScreenIn	= (pos.y >= (((resolution.y * (-0.5f)) / resolutionRatio) + homeTabSize.y) - (itemDispSize_.y * 0.5f) &&
										pos.y <= (((resolution.y * 0.5f) / resolutionRatio) - (homeNaviBarSize.y) + (itemDispSize_.y * 0.5f)));

					// Widgets that are off screen or have no row are hidden and cannot be
					// operated, so only visible rows can raise decide events.
					items_[i].SetDisp(isDisp_ && isUseItem && isScreenIn);
					items_[i].SetOperate(isOperate_ && isUseItem && isScreenIn);
					
					// itemStackIndex equals the row index, so it matches values given to
					// SetHighlightItemIndex.
					items_[i].SetHighlight(isUseItem && isScreenIn && itemStackIndex == highlightItemIndex_);
					
					// Only visible rows get real data; every other widget is cleared so stale data
					// from a reused slot is not kept.
					if (isDisp_ && isUseItem && isScreenIn) {
						items_[i].SetPlayerData(itemInfoes_[itemStackIndex].player);
						items_[i].SetTimelineData(itemInfoes_[itemStackIndex].timeline);
						items_[i].SetButtonUse(itemInfoes_[itemStackIndex].isButtonUse);
						items_[i].SetButtonPosRatio(itemInfoes_[itemStackIndex].buttonPosRatio);
						items_[i].SetButtonSizeRatio(itemInfoes_[itemStackIndex].buttonSizeRatio);
						items_[i].SetButtonType(itemInfoes_[itemStackIndex].buttonType);
						items_[i].SetButtonText(itemInfoes_[itemStackIndex].buttonText);
					}
					else {
						items_[i].SetPlayerData(null);
						items_[i].SetTimelineData(null);
						items_[i].SetButtonUse(false);
						items_[i].SetButtonPosRatio(Vector2.zero);
						items_[i].SetButtonSizeRatio(Vector2.zero);
						items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
						items_[i].SetButtonText(string.Empty);
					}
					
					// Position, size and depth are set on every widget each frame, whether or not
					// it is shown.
					items_[i].SetDispPos(pos);
					items_[i].SetDispSize(itemDispSize_);
					items_[i].SetDispRangeZ(-0.2f);
					items_[i].Update();

					//------------------------------
					if (items_[i].IsButtonDecide()) {
						items_[i].ResetButton();
						isDecide_		= true;
						resultItemIndex_	= itemStackIndex;
					}

					// Same handling for the icon button, which sets its own flag but shares
					// resultItemIndex_.
					if (items_[i].IsIconButtonDecide()) {
						items_[i].ResetIconButton();
						isIconButtonDecide_		= true;
						resultItemIndex_		= itemStackIndex;
					}

					if (items_[i].IsAddButtonDecide()) {
						items_[i].ResetAddButton();
						isAddButtonDecide_		= true;
						resultItemIndex_		= itemStackIndex;
					}

					//----------------------------------------------------------------------
				}
			}
		}
	}
	//----------------------------------------------------------------------

	//----------------------------------------------------------------------
	private void CreateTagParser()
	{
		// The parser is created in Init and is needed by AddAddSlotItem to build the plate's
		// label.
		parser_ = new TextTagParser();
		solritor.Debug.Assert(parser_ != null);
	}

	private void DestroyTagParser()
	{
		// Called from Term before the widgets are destroyed.
		if (parser_ != null) {
			parser_.PreDestroy();
			parser_ = null;
		}
	}
	//----------------------------------------------------------------------

	//----------------------------------------------------------------------
	struct ItemInfo {
		/// <summary>
		/// A row of the list; it is a struct, so copies taken from itemInfoes_ do not change the
		/// stored row.
		/// </summary>
		public PlayerData player;
		public TimelineData timeline;

		public bool isButtonUse;
		public Vector2 buttonPosRatio;
		public Vector2 buttonSizeRatio;
		public GameConst.CommonButtonType buttonType;
		public string buttonText;
	
		/// <summary>
		/// Sort key: 0 for normal rows, 98 for empty slots, 99 for the add-friend plate.
		/// </summary>
		public int category;

		public ItemInfo(
			PlayerData _player,
			TimelineData _timeline
		){
			// The defaults give a normal row with no button; AddAddSlotItem overrides the button
			// fields.
			player = _player;
			timeline = _timeline;

			isButtonUse = false;
			buttonPosRatio = Vector2.zero;
			buttonSizeRatio = Vector2.zero;
			buttonType = GameConst.CommonButtonType.Affirmative;
			buttonText = string.Empty;

			category = 0;
		}
	}
	//----------------------------------------------------------------------
}

}
