/*
 * Keeps the state of one follow screen and advances its network work as a step machine, one step
 * per Update call. The caller sets the mode, the target player and the lists, then starts work
 * with StartNet, StartNetForRegister or StartNetForUnregister and polls IsNetBusy. Register and
 * unregister requests run ahead of mode processing. Follow mode fills list_ with followings and
 * then subList_ with followers, and Timeline mode fills timelineList_. Each comes from the
 * FollowData cache when it is valid, otherwise from a server request whose callback advances
 * netStep_. Search mode sends one search request.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// フォローコンテキスト.
	/// </summary>
	public class FollowStockContext
	{
		/// <summary>
		/// 外枠の状態.
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// フォロー・フォロワーモード.
			/// </summary>
			Follow,
			
			/// <summary>
			/// 編集モード.
			/// </summary>
			Edit,
			
			/// <summary>
			/// タイムラインモード.
			/// </summary>
			Timeline,
			
			/// <summary>
			/// 検索モード.
			/// </summary>
			Search,
			
			/// <summary>
			/// Count of modes. Update has no case for it, so a context in this mode only handles
			/// register and unregister.
			/// </summary>
			Num
		}

		/// <summary>
		/// モード.
		/// </summary>
		private Mode mode_;
		
		/// <summary>
		/// プレイヤーデータ.
		/// </summary>
		private PlayerData player_;
		
		/// <summary>
		/// プレイヤーID.
		/// </summary>
		private string playerID_;
		
		/// <summary>
		/// 自分かどうか.
		/// </summary>
		private bool isMyself_;
		
		/// <summary>
		/// リスト.
		/// </summary>
		private FollowStockList list_;
		
		/// <summary>
		/// サブリスト.
		/// </summary>
		private FollowStockList subList_;
		
		/// <summary>
		/// タイムラインリスト.
		/// </summary>
		private TimelineList timelineList_;
		
		/// <summary>
		/// 登録PlayID.
		/// </summary>
		private string registerPlayerID_;
		
		/// <summary>
		/// 解除PlayID.
		/// </summary>
		private string unregisterPlayerID_;
		
		/// <summary>
		/// 検索名.
		/// </summary>
		private string searchName_;

		/// <summary>
		/// ネット開始フラグ.
		/// </summary>
		private bool isNetStart_;
		
		/// <summary>
		/// ネット開始フラグ.
		/// </summary>
		private bool isNetStartForRegister_;
		
		/// <summary>
		/// ネット開始フラグ.
		/// </summary>
		private bool isNetStartForUnregister_;
		
		/// <summary>
		/// 現在ネット中かどうか.
		/// </summary>
		private bool isNetBusy_;

		/// <summary>
		/// サブリストを表示中かどうか.
		/// </summary>
		private bool isSubListViewing_;
		
		/// <summary>
		/// ネットステップ.
		/// </summary>
		private int netStep_ = 0;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public FollowStockContext(Mode mode, PlayerData player)
		{
			mode_     = mode;
			player_   = player;
			// A null player leaves the ID null.
			playerID_ = (player != null ? player.PlayerID : null);
			Init();
		}
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public FollowStockContext(Mode mode, string playerID)
		{
			mode_     = mode;
			player_   = null;
			playerID_ = playerID;
			Init();
		}

		/// <summary>
		/// 前デストラクタ.
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 更新する.
		/// </summary>
		public void Update()
		{
			// Only one action runs per call. While a register or unregister start flag is set,
			// mode processing waits. Example: with both flags set, one call registers and the next
			// unregisters.
			if (isNetStartForRegister_) {
				ProcFollowRegister();
				return;
			}
			if (isNetStartForUnregister_) {
				ProcFollowUnregister();
				return;
			}
			switch (mode_) {
			case Mode.Follow:   ProcFollow();   break;
			case Mode.Edit:     ProcEdit();     break;
			case Mode.Timeline: ProcTimeline(); break;
			case Mode.Search:   ProcSearch();   break;
			}
		}

		/// <summary>
		/// 外枠の状態を取得.
		/// </summary>
		public Mode GetMode()
		{
			return mode_;
		}

		/// <summary>
		/// プレイヤーデータ取得.
		/// </summary>
		public PlayerData GetPlayerData()
		{
			return player_;
		}

		/// <summary>
		/// プレイヤーID取得.
		/// </summary>
		public string GetPlayerID()
		{
			return playerID_;
		}
		
		/// <summary>
		/// 自分かどうかを設定.
		/// </summary>
		public void SetMyself(bool isMyself)
		{
			isMyself_ = isMyself;
		}

		/// <summary>
		/// リフレッシュするかをセット.
		/// </summary>
		public void SetRefresh(bool isRefresh)
		{
		}

		/// <summary>
		/// ユーザリストを設定.
		/// </summary>
		public void SetStockList(FollowStockList list)
		{
			this.list_ = list;
		}
		
		/// <summary>
		/// ユーザリストを設定.
		/// </summary>
		public void SetSubStockList(FollowStockList list)
		{
			this.subList_ = list;
		}

		/// <summary>
		/// タイムラインリストを設定.
		/// </summary>
		public void SetTimelineList(TimelineList list)
		{
			this.timelineList_ = list;
		}

		/// <summary>
		/// 登録PlayIDを設定.
		/// </summary>
		public void SetRegisterPlayerID(string registerPlayerID)
		{
			registerPlayerID_ = registerPlayerID;
		}
		
		/// <summary>
		/// 解除PlayIDを設定.
		/// </summary>
		public void SetUnregisterPlayerID(string unregisterPlayerID)
		{
			unregisterPlayerID_ = unregisterPlayerID;
		}

		/// <summary>
		/// ユーザを削除.
		/// </summary>
		public void DeletePlayer(string playerID)
		{
			// list_ must have been set through SetStockList, or this throws
			// NullReferenceException.
			list_.RemovePlayer(playerID);
		}

		/// <summary>
		/// 検索名を設定.
		/// </summary>
		public void SetSearchName(string searchName)
		{
			searchName_ = searchName;
		}
		
		/// <summary>
		/// フォロー取得処理を開始する.
		/// </summary>
		public void StartNet()
		{
			isNetStart_ = true;
			// All three starters share netStep_ and reset it to 0.
			netStep_    = 0;
		}
		
		/// <summary>
		/// フォロー登録処理を開始する.
		/// </summary>
		public void StartNetForRegister()
		{
			// Update handles this on its next call, before any mode processing.
			isNetStartForRegister_ = true;
			netStep_               = 0;
		}
		
		/// <summary>
		/// フォロー解除処理を開始する.
		/// </summary>
		public void StartNetForUnregister()
		{
			isNetStartForUnregister_ = true;
			netStep_                 = 0;
		}
		
		/// <summary>
		/// 現在ネット中か.
		/// </summary>
		public bool IsNetBusy()
		{
			// Only the Follow, Timeline and Search paths set isNetBusy_. Edit, register and
			// unregister are busy only until Update clears their start flag.
			return isNetStart_ || isNetStartForRegister_ || isNetStartForUnregister_ || isNetBusy_;
		}

		/// <summary>
		/// サブリスト表示中かどうか設定.
		/// </summary>
		public void SetSubListViewing(bool isSubListViewing)
		{
			isSubListViewing_ = isSubListViewing;
		}
		
		/// <summary>
		/// サブリスト表示中かどうか.
		/// </summary>
		public bool IsSubListViewing()
		{
			return isSubListViewing_;
		}

		/// <summary>
		/// ユーザリスト取得.
		/// </summary>
		public List<PlayerData> GetPlayers()
		{
			// Returns a new empty list when list_ is unset, so callers need no null check. The
			// same holds for the other list getters.
			return list_ != null ? list_.GetPlayers() : new List<PlayerData>();
		}

		/// <summary>
		/// ユーザリスト取得.
		/// </summary>
		public List<string> GetPlayerIDs()
		{
			return list_ != null ? list_.GetPlayerIDs() : new List<string>();
		}

		/// <summary>
		/// タイムラインリスト取得.
		/// </summary>
		public List<TimelineData> GetTimelines()
		{
			// Reads timelines from list_, not from timelineList_.
			return list_ != null ? list_.GetTimelines() : new List<TimelineData>();
		}

		/// <summary>
		/// プレイヤー数取得.
		/// </summary>
		public int GetPlayerNum()
		{
			return list_ != null ? list_.GetPlayerNum() : 0;
		}
		
		/// <summary>
		/// タイムライン数取得.
		/// </summary>
		public int GetTimelineNum()
		{
			return list_ != null ? list_.GetTimelineNum() : 0;
		}
		
		/// <summary>
		/// ユーザリスト取得.
		/// </summary>
		public List<PlayerData> GetSubPlayers()
		{
			return subList_ != null ? subList_.GetPlayers() : new List<PlayerData>();
		}
		
		/// <summary>
		/// ユーザリスト取得.
		/// </summary>
		public List<string> GetSubPlayerIDs()
		{
			return subList_ != null ? subList_.GetPlayerIDs() : new List<string>();
		}
		
		/// <summary>
		/// タイムラインリスト取得.
		/// </summary>
		public List<TimelineData> GetSubTimelines()
		{
			return subList_ != null ? subList_.GetTimelines() : new List<TimelineData>();
		}
		
		/// <summary>
		/// プレイヤー数取得.
		/// </summary>
		public int GetSubPlayerNum()
		{
			return subList_ != null ? subList_.GetPlayerNum() : 0;
		}
		
		/// <summary>
		/// タイムライン数取得.
		/// </summary>
		public int GetSubTimelineNum()
		{
			return subList_ != null ? subList_.GetTimelineNum() : 0;
		}

		/// <summary>
		/// フォロー情報と同期を取る.
		/// </summary>
		public void SyncWithFollowData()
		{
			// First drops IDs that FollowData no longer reports as followed. Then, for each
			// followed ID not in the list, it looks up the player locally. If found, it requests
			// that player's newest timeline entry and adds the player in the callback. Players not
			// found locally are not added.
			var currentPlayerIDs = list_.GetPlayerIDs();
			foreach (var playerID in currentPlayerIDs) {
				if (!FollowData.Follow.IsContainedInFollowings(playerID)) {
					// フォローしていない対象だったので、現在リストから取り除く.
					list_.RemovePlayer(playerID);
				}
			}
			// フォロー中だがリストに含まれていないものが有れば、リストに追加する.
			var followings = FollowData.Follow.FollowingPlayerIDs;
			foreach (var followingID in followings) {
				if (!list_.GetPlayerIDs().Contains(followingID)) {
					PlayerData player = PlayerMng.GetInstance().SearchPlayerByPlayerID(followingID, string.Empty, false, false);
					if (player != null) {
						// タイムラインも取得してリストに追加する.
						NetRequest request = NetRequestFactory.BuildGetTimelineRequest(followingID, 0, 1, false);
						request.Block = true;
						request.Callback += (IDictionary<string, object> data) => {
							// A response without a timeline, or with a null one, adds nothing for
							// that player.
							if (data.ContainsKey("timeline") && data["timeline"] != null) {
								TimelineContainer container = new TimelineContainer();
								TimelineDataHelper.ParseTimelineForFollow(container, followingID, data["timeline"] as System.Collections.IList, 0, 1);
								// 画像URLなどを本体保持の配列から補完する.
								TimelineDataHelper.CompleteTimelinesForFollow(container, false);
								// The player is added with the first parsed entry, or with null
								// when parsing produced none.
								list_.AddPlayer(player, container.GetTimelineNum() > 0 ? container.GetTimeline(0) : null, true);
							}
						};
						NetServiceLocator.GetService().SendRequest(request);
					}
				}
			}
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init()
		{
			isMyself_           = false;
			list_               = null;
			subList_            = null;
			timelineList_       = null;
			registerPlayerID_   = null;
			unregisterPlayerID_ = null;
			searchName_         = null;

			isNetStart_               = false;
			isNetStartForRegister_    = false;
			isNetStartForUnregister_  = false;
			isNetBusy_                = false;
			isSubListViewing_         = false;
			netStep_                  = 0;
		}

		/// <summary>
		/// 破棄.
		/// </summary>
		private void Term()
		{
		}
		
		/// <summary>
		/// フォロー処理.
		/// </summary>
		private void ProcFollow()
		{
			// Steps are 0 (waiting to start), 10 (followings), 11 (awaiting the followings reply),
			// 20 (followers), 21 (awaiting the followers reply) and 30 (done). When both caches
			// are valid, one call runs 0 → 10 → 20 → 30 and clears busy.
			if (netStep_ == 0) {
				// 開始待ち.
				if (!isNetStart_) {
					return;
				}
				isNetStart_ = false;
				isNetBusy_  = true;
				netStep_    = 10;
			}

			if (netStep_ == 10) {
				if (FollowData.Follow.ValidFollowingCacheDataExists(playerID_)) {
					// フォロー情報をセットアップ.
					list_.SetupFollowList(FollowData.Follow.GetPlayerFollowingCacheData(playerID_), isMyself_);
					// Only the player's own context refreshes the global set of followings.
					if (isMyself_) {
						FollowData.Follow.SetupFollowings(GetPlayerIDs());
					}
					netStep_ = 20;
				} else {
					NetRequest request = NetRequestFactory.BuildGetFollowingListRequest(playerID_, false);
					request.Block = true;
					request.Callback += (IDictionary<string, object> response) => {
						// The reply's "following" entry is used as the list data and is also
						// stored in the cache.
						IDictionary<string, object> data = response["following"] as IDictionary<string, object>;
						// フォロー情報をセットアップ.
						list_.SetupFollowList(data, isMyself_);
						if (isMyself_) {
							FollowData.Follow.SetupFollowings(GetPlayerIDs());
						}
						// キャッシュを更新.
						FollowData.Follow.SetupPlayerFollowingCacheData(playerID_, data);
						// プレイヤーをまとめて格納する.
						PlayerDataHelper.ParsePlayersAndStoreToContainer(data);
						netStep_ = 20;
					};
					NetServiceLocator.GetService().SendRequest(request);
					// No branch handles 11 or 21, so Update does nothing until the callback moves
					// the step to 20 or 30.
					netStep_ = 11;
					return;
				}
			}

			if (netStep_ == 20) {
				if (FollowData.Follow.ValidFollowerCacheDataExists(playerID_)) {
					// フォロワー情報をセットアップ.
					subList_.SetupFollowList(FollowData.Follow.GetPlayerFollowerCacheData(playerID_), false);
					if (isMyself_) {
						FollowData.Follow.SetupFollowers(GetSubPlayerIDs());
					}
					netStep_ = 30;
				} else {
					NetRequest request = NetRequestFactory.BuildGetFollowerListRequest(playerID_, false);
					request.Block = true;
					request.Callback += (IDictionary<string, object> response) => {
						IDictionary<string, object> data = response["followers"] as IDictionary<string, object>;
						// フォロー情報をセットアップ.
						subList_.SetupFollowList(data, false);
						if (isMyself_) {
							FollowData.Follow.SetupFollowers(GetSubPlayerIDs());
						}
						// キャッシュを更新.
						FollowData.Follow.SetupPlayerFollowerCacheData(playerID_, data);
						// プレイヤーをまとめて格納する.
						PlayerDataHelper.ParsePlayersAndStoreToContainer(data);
						netStep_ = 30;
					};
					NetServiceLocator.GetService().SendRequest(request);
					netStep_ = 21;
					return;
				}
			}
				
			// The step stays at 30, so later calls only clear busy again until StartNet resets the
			// step.
			if (netStep_ == 30) {
				// 終了.
				isNetBusy_ = false;
			}
		}
		
		/// <summary>
		/// 編集処理.
		/// </summary>
		private void ProcEdit()
		{
			// 開始待ち.
			if (!isNetStart_) {
				return;
			}
			// No step machine or busy flag is used here. The unfollow uses the ID from
			// SetUnregisterPlayerID.
			isNetStart_ = false;
			
			// フォローを解除する.
			FollowData.Follow.UnfollowPlayer(unregisterPlayerID_);
		}
		
		/// <summary>
		/// タイムライン処理.
		/// </summary>
		private void ProcTimeline()
		{
			// Same scheme as ProcFollow, with steps 0, 10, 11 (awaiting the reply) and 20 (done).
			if (netStep_ == 0) {
				// 開始待ち.
				if (!isNetStart_) {
					return;
				}
				isNetStart_ = false;
				isNetBusy_  = true;
				netStep_    = 10;
			}
				
			if (netStep_ == 10) {
				if (FollowData.Follow.ValidTimelineCacheDataExists(playerID_)) {
					IList<TimelineData> timelines = FollowData.Follow.GetPlayerTimelineCacheData(playerID_);
					TimelineContainer container = new TimelineContainer();
					container.AddTimelines(timelines, false);
					// A null timelineList_ is tolerated. The data is then only cached.
					if (timelineList_ != null) {
						timelineList_.SetTimelines(container, playerID_);
					}
					netStep_ = 20;
				} else {
					int start = 0;
					// A fresh fetch covers the first 20 entries from index 0. The lambda captures
					// start and num for parsing.
					int num   = 20;
					solritor.Debug.Print("タイムライン取得 id:" + playerID_ + " start:" + start + " num:" + num);
					NetRequest request = NetRequestFactory.BuildGetTimelineRequest(playerID_, start, num, false);
					request.Block = true;
					request.Callback += (IDictionary<string, object> response) => {
						IList<object> data = response["timeline"] as IList<object>;
						TimelineContainer container = new TimelineContainer();
						TimelineDataHelper.ParseTimelineForFollow(container, playerID_, data as System.Collections.IList, start, num);
						// 画像URLなどを本体保持の配列から補完する.
						TimelineDataHelper.CompleteTimelinesForFollow(container, false);
						if (timelineList_ != null) {
							timelineList_.SetTimelines(container, playerID_);
						}
						// キャッシュを更新.
						FollowData.Follow.SetupPlayerTimelineCacheData(playerID_, container.GetTimelineList());
						netStep_ = 20;
					};
					NetServiceLocator.GetService().SendRequest(request);
					netStep_ = 11;
					return;
				}
			}
				
			if (netStep_ == 20) {
				// 終了.
				isNetBusy_ = false;
			}
		}

		/// <summary>
		/// 検索.
		/// </summary>
		private void ProcSearch()
		{
			// 開始待ち.
			if (!isNetStart_) {
				return;
			}
			isNetStart_ = false;
			// An empty name consumes the start flag without setting busy or sending anything.
			if (String.IsNullOrEmpty(searchName_)) {
				return;
			}
			
			// 送信開始.
			isNetBusy_ = true;
			NetRequest request = null;
			// PlayerData.IsValidID decides between an ID search and a name search. Both ask for up
			// to 20 results.
			if (PlayerData.IsValidID(searchName_)) {
				// 数値なのでIDで検索.
				request = NetRequestFactory.BuildGetPlayerBySearchIDRequest(searchName_, 20);
			} else {
				// それ以外なので名前で検索.
				request = NetRequestFactory.BuildGetPlayerByNameRequest(searchName_, 20);
			}
			if (request != null) {
				request.Block = true;
				// busy is cleared only here, so IsNetBusy stays true until the reply arrives.
				request.Callback += (IDictionary<string, object> response) => {
					// フォローリストを生成.
					list_.SetupFollowList(response["playerList"] as IDictionary<string, object>, false);
					// 終了.
					isNetBusy_ = false;
				};
				NetServiceLocator.GetService().SendRequest(request);
			}
		}
		
		/// <summary>
		/// フォロー登録処理.
		/// </summary>
		private void ProcFollowRegister()
		{
			// 開始待ち.
			if (!isNetStartForRegister_) {
				return;
			}
			// The flag is cleared before calling FollowData, so each StartNetForRegister triggers
			// one follow.
			isNetStartForRegister_ = false;
			
			// フォローを登録する.
			FollowData.Follow.FollowPlayer(registerPlayerID_);
		}
		
		/// <summary>
		/// フォロー解除処理.
		/// </summary>
		private void ProcFollowUnregister()
		{
			// 開始待ち.
			if (!isNetStartForUnregister_) {
				return;
			}
			// Same pattern as registration, using unregisterPlayerID_.
			isNetStartForUnregister_ = false;
			
			// フォローを解除する.
			FollowData.Follow.UnfollowPlayer(unregisterPlayerID_);
		}
	}
}
