/*
 * Runs a three-level drill-down timeline screen, plus the snapshot, item-detail and enemy-detail
 * views it can open, as one per-frame state machine. Init builds the lists, the scroll trackers
 * and the child displays. Update then runs, in order: touch handling, the level slide animation,
 * the prepare states, follow processing, layout, the manual popup, paging requests and any pending
 * state change. Term tears everything down in reverse order. A tap in the current list either
 * pushes one level deeper, where the next list reads rootTlData_ and descendIndexes_, or sets
 * nextState_ to open a detail view, and the HOME button walks back. Timeline pages come from the
 * server in fixed-size requests, with timelineQueryStep_ allowing only one at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania
{


public class TimelineScene {
	
	/// <summary>
	/// Number of stacked timeline lists and scroll trackers, so valid level indexes are 0 to 2.
	/// </summary>
	private const int LIST_LEVEL_MAX = 3;
	/// <summary>
	/// Length of a level slide in 60 Hz frame units. ProcMove advances its counter by 60 ×
	/// deltaTime, so the slide lasts about half a second at any frame rate.
	/// </summary>
	private const int LIST_MOVE_TIME = 30;
	
	/// <summary>
	/// Step values shared by three separate counters: moveStep_ uses INIT and MOVE,
	/// timelineQueryStep_ uses INIT and WAIT, and step_ in the prepare states uses INIT, CHANGE and
	/// EXEC. MOVE, WAIT and CHANGE all equal 1, so each counter only tells its own names apart.
	/// </summary>
	private const int STEP_INIT = 0;
	private const int STEP_MOVE = 1;
	private const int STEP_WAIT = 1;
	private const int STEP_CHANGE = 1;
	private const int STEP_EXEC = 10;
	
	/// <summary>
	/// Page size of each timeline request, both for a pull-down reload and for loading further
	/// entries.
	/// </summary>
	private const int TIMELINE_GET_NUM = 20;
	
	/// <summary>
	/// Index 0 is the top timeline, and indexes 1 and 2 show sub events of the entry picked one
	/// level up.
	/// </summary>
	private TimelineList[] lists_;
	private TimelineSnapshotDisplay snapshot_;
	private TimelineItemDisplay itemDisp_;
	private TimelineEnemyDisplay enemyDisp_;
	private DialogWindow dlgWin_;
	private FollowProcess followProc_;

	private bool isDisp_;
	private bool isOperate_;
	/// <summary>
	/// nextState_ is only applied at the end of Update, so a change requested anywhere during a
	/// frame takes effect on the next frame. prevState_ records which state ItemDetail returns to.
	/// </summary>
	private State state_;
	private State nextState_;
	private State prevState_;
	/// <summary>
	/// Sub-step inside the *_Prepare states; ChangeState resets it to STEP_INIT.
	/// </summary>
	private int step_;
	
	/// <summary>
	/// Recomputed every frame in SetupDisp. It is set while any list is scrolling and is then
	/// passed to the dialog window's SetConceal.
	/// </summary>
	private bool isDlgWinConceal_;


	
	/// <summary>
	/// Top-level entry the current drill-down started from. Together with descendIndexes_ it
	/// identifies which sub event each deeper list shows.
	/// </summary>
	private TimelineData rootTlData_;

	/// <summary>
	/// Item indexes picked at levels 1 and up. At level k it holds k-1 entries, for example none at
	/// level 1 and one index at level 2.
	/// </summary>
	private List<int> descendIndexes_;
	
	/// <summary>
	/// Newest entry seen in list 0. When a later frame finds a different key, a reload has arrived
	/// and the list is snapped to the bottom.
	/// </summary>
	private TimelineData newestTlData_;
	/// <summary>
	/// Entry count of list 0 at the last layout. When the count grows, entries were appended and
	/// the scroll offset is shifted to make up for them.
	/// </summary>
	private int prevTopTimelineNum_;
	
	/// <summary>
	/// STEP_INIT while no timeline request is outstanding. STEP_WAIT from sending a request until
	/// its callback or error callback sets it back to STEP_INIT.
	/// </summary>
	private int timelineQueryStep_;
	
	private PlayerData selectPlayer_;
	/// <summary>
	/// Snapshot to show for selectPlayer_. Null means the player's snapshots are fetched by player
	/// ID instead of by key.
	/// </summary>
	private string selectSnapshotKey_;
	
	private EquipmentData selectEquip_;
	private EnemyData selectEnemy_;
	/// <summary>
	/// Enemy ID whose asset bundle was requested; it is unloaded before a different enemy is
	/// loaded.
	/// </summary>
	private string loadEnemyID_;
	
	// スクロールをチェックのため
	private ScrollInfo[] scrollInfoes_;
	/// <summary>
	/// Separate tracker for the pull-down-to-reload gesture, used on list 0 only.
	/// </summary>
	private ScrollInfo scrollInfoForRefresh_;

	// 今の階層、表示の階層
	private int currentLevel_;
	/// <summary>
	/// Fractional level currently drawn. It trails currentLevel_ during a slide, for example about
	/// 0.7 partway through a slide from 0 to 1.
	/// </summary>
	private float dispLevel_;
	
	// タイムラインの移動
	private int moveStep_;
	/// <summary>
	/// Frames elapsed since StartMove, counted at 60 Hz.
	/// </summary>
	private float moveCount_;
	private float moveStartLevel_;
	private float moveEndLevel_;


	/// <summary>
	/// Screens this scene can show. The *_Prepare states wait for data (a snapshot download or an
	/// enemy asset bundle) and then switch to the matching viewing state.
	/// </summary>
	private enum State
	{
		Timeline,
		Snapshot_Prepare,
		Snapshot,
		ItemDetail,
		EnemyDetail_Prepare,
		EnemyDetail,
	}


	public TimelineScene()
	{
	}

	//---------------------------------------------------------------
	// フレーム更新処理
	//---------------------------------------------------------------
	public void Update() {

		// スクロールを行っているかチェックして、行っていれば位置を再計算する
		if (isOperate_) {
			// Touch scrolling and tap selection run only while the owner has enabled operation.
			ProcOperate();
		}
		
		// 移動の処理
		ProcMove();
		
		// ひとりずつのステートの処理 
		ProcState();
		
		// フォローの処理
		ProcFollow();
		
		// 表示位置更新
		SetupDisp();
		
		// 手動ポップアップの設定
		SetupManualPopup();
		
		// 要求をするか
		ProcQuery();
		
		// ステートが変わっていたらステート変更
		if (nextState_ != state_) {
			// ChangeState also resets step_, and the prepare handlers rely on that to begin at
			// STEP_INIT.
			ChangeState(nextState_);
		}

	}

	// 初期化
	public void Init() {
		
		// The scroll trackers must exist before the lists and before SetOperate runs, because
		// SetOperate indexes them without null checks.
		scrollInfoes_ = new ScrollInfo[LIST_LEVEL_MAX];
		Debug.Assert(scrollInfoes_ != null);
		
		for (int i = 0; i < LIST_LEVEL_MAX; ++i) {
			scrollInfoes_[i] = new ScrollInfo();
			Debug.Assert(scrollInfoes_[i] != null);
		}
		
		scrollInfoForRefresh_ = new ScrollInfo();
		Debug.Assert(scrollInfoForRefresh_ != null);
		// Enables the pull-down gesture; ProcQuery checks its decision to start a reload.
		scrollInfoForRefresh_.SetPullDown(true, true);

		// タイムラインのリスト
		lists_ = new TimelineList[LIST_LEVEL_MAX];
		Debug.Assert(lists_ != null);
		
		for (int i = 0; i < LIST_LEVEL_MAX; ++i) {
			if (i == 0) {
				lists_[i] = new TimelineList(i, null);
			}
			else {
				// Deeper lists are built with list 0 as their second constructor argument.
				lists_[i] = new TimelineList(i, lists_[0]);
			}
			Debug.Assert(lists_[i] != null);
			
			lists_[i].SetParentTimeline(null, null);		// 最初は上がないので
			lists_[i].SetDateTimeDisp(i == 0);				// 最初のリストだけ日付や時刻を表示する
			lists_[i].SetPlayerMedalUse(i == 0);			// 最初のリストだけメダルを使用する
		}
		
		rootTlData_ = null;
		
		descendIndexes_ = new List<int>();
		
		newestTlData_ = null;
		prevTopTimelineNum_ = 0;
		
		timelineQueryStep_ = STEP_INIT;
		
		// スナップショットの表示作成
		CreateSnapshotDisplay();
		
		// アイテムの表示作成
		CreateItemDisplay();
		
		// 敵の表示作成
		CreateEnemyDisplay();
		
		// ダイアログウィンドウ作成
		CreateDialogWindow();
		
		// フォロー関係
		CreateFollowProcess();
		
		// 今の階層設定
		SetCurrentLevel(0);
		SetDispLevel(0.0f);
		
		// ボタンとか
		SetUIEnable(false);
		// The scene starts hidden and inoperable, and the owner turns it on later through SetDisp,
		// SetUIEnable and SetOperate.
		SetDisp(false);
		SetOperate(false);
		
		// Setting nextState_ and prevState_ equal to state_ keeps Update from firing a state
		// change on the first frame, and gives ItemDetail a valid state to return to.
		ChangeState(State.Timeline);
		nextState_ = state_;
		prevState_ = state_;
		isDlgWinConceal_ = false;
		
		// Scroll limits depend on the lists built above. They are applied after those lists exist
		// and before the first SetupDisp lays everything out.
		SetupAndApplyScrollLimitAll();
		SetupAndApplyScrollLimitForRefresh();
		
		SetupDisp();
		
	}

	// 終了処理
	public void Term() {
		
		// フォローのやつ作った順番と逆から解除する
		DestroyFollowProcess();
		
		// ダイアログウィンドウ破棄
		DestroyDialogWindow();
		
		// 敵の表示破棄
		DestroyEnemyDisplay();
		
		// アイテムの表示破棄
		DestroyItemDisplay();
		
		// スナップショットの表示破棄
		DestroySnapshotDisplay();
		
		newestTlData_ = null;
		
		descendIndexes_ = null;
		
		rootTlData_ = null;
		
		if (lists_ != null) {
			// Lists, and then trackers, are released from the deepest level up, in reverse of the
			// order Init created them.
			for (int i = LIST_LEVEL_MAX - 1; i >= 0; i--) {
				if (lists_[i] != null) {
					lists_[i].PreDestroy();
					lists_[i] = null;
				}
			}
			lists_ = null;
		}
		
		if (scrollInfoForRefresh_ != null) {
			scrollInfoForRefresh_.PreDestroy();
			scrollInfoForRefresh_ = null;
		}
		
		if (scrollInfoes_ != null) {
			for (int i = LIST_LEVEL_MAX - 1; i >= 0; i--) {
				if (scrollInfoes_[i] != null) {
					scrollInfoes_[i].PreDestroy();
					scrollInfoes_[i] = null;
				}
			}
			scrollInfoes_ = null;
		}
	}

	// UIを使用可能設定(タッチなどの操作を可能にする)
	public void SetUIEnable(bool isUIEnable) {
		
		// リスト
		if (lists_ != null) {
			for (int i = 0; i < LIST_LEVEL_MAX; ++i) {
				if (lists_[i] != null) {
					// Only the list at the current level accepts input; the other lists stay
					// disabled even when the UI is enabled.
					lists_[i].SetUIEnable((isUIEnable) && (i == currentLevel_));
				}
			}
		}
		
		// スナップショット
		if (snapshot_ != null) {
			snapshot_.SetUIEnable(isUIEnable);
		}
		
		// アイテム詳細
		if (itemDisp_ != null) {
			itemDisp_.SetUIEnable(isUIEnable);
		}
		
		// 敵詳細
		if (enemyDisp_ != null) {
			enemyDisp_.SetUIEnable(isUIEnable);
		}
		
		// ダイアログウィンドウ
		if (dlgWin_ != null) {
			dlgWin_.SetUIEnable(isUIEnable);
		}
	}
	
	// 表示するかどうか設定
	public void SetDisp(bool isDisp) {
		// Overload that does not switch immediately. The two-argument version decides each child's
		// visibility from the current state.
		SetDisp(isDisp, false);
	}

	// 表示するかどうか設定
	public void SetDisp(bool isDisp, bool isImmediately) {
		
		isDisp_ = isDisp;
		
		// リスト
		if (lists_ != null) {
			for (int i = 0; i < LIST_LEVEL_MAX; ++i) {
				if (lists_[i] != null) {
					lists_[i].SetDisp((isDisp_) && (i == currentLevel_), isImmediately);
				}
			}
		}
		
		// スナップショット
		if (snapshot_ != null) {
			// The snapshot display is shown in both Snapshot_Prepare and Snapshot, and the enemy
			// display in both of its states.
			snapshot_.SetDisp((isDisp_) && ((IsSnapshotViewing()) || (IsSnapshotPrepareViewing())), isImmediately);
		}
		
		// アイテム詳細
		if (itemDisp_ != null) {
			itemDisp_.SetDisp((isDisp_) && (IsItemDetailViewing()), isImmediately);
		}
		
		// 敵詳細
		if (enemyDisp_ != null) {
			enemyDisp_.SetDisp((isDisp_) && ((IsEnemyDetailViewing()) || (IsEnemyDetailPrepareViewing())), isImmediately);
		}
		
		// ダイアログウィンドウ
		if (dlgWin_ != null) {
			dlgWin_.SetDisp(isDisp_, isImmediately);
		}

	}
	
	// 操作するかどうかを設定
	public void SetOperate(bool isOperate) {
		isOperate_ = isOperate;
		// Turning operation off clears the touch state, so a drag in progress does not resume when
		// operation comes back.
		if (!isOperate_) {
			for (int i = 0; i < LIST_LEVEL_MAX; ++i) {
				scrollInfoes_[i].ResetTouchState();
			}
			scrollInfoForRefresh_.ResetTouchState();
		}
	}

	// シーンごとの共通ボタンかフォローのボタンが押された時
	public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
	
		if (id == HomeNaviBar.BTN_ID.HOME) {
			// While a follow flow is active, HOME only cancels it and does no navigation.
			if (followProc_.IsFollowProcess()) {
				// フォローをやめる
				followProc_.CancelFollowProcess();
			}
			else {
				switch (state_) {
				case State.Timeline:			// 親に帰る
					if (currentLevel_ > 0) {
						currentLevel_--;
						// The slide starts from the current dispLevel_, so pressing HOME in the
						// middle of a slide reverses it smoothly.
						StartMove(currentLevel_);
						// 一階層上になるので、一個消す
						if(currentLevel_>0)
						{
							// Keeps the first currentLevel_-1 indexes. Example: at level 2 with
							// one stored index, going up to level 1 removes from position 0 for a
							// count of 1, leaving the list empty. Going up to level 0 trims
							// nothing, because the next top-level pick clears the list.
							int descendCount = descendIndexes_.Count;
							if(descendCount > currentLevel_-1)
							{
								descendIndexes_.RemoveRange(	currentLevel_ - 1,
																descendCount - (currentLevel_ - 1)
																);
							}
						}


					}
					break;
				case State.Snapshot:			// スナップショット、タイムラインを出す
					// Inside the snapshot view, HOME first leaves the Ranking sub-view, and only a
					// second HOME returns to the timeline.
					if (snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking) {
						// ランキングの時はスナップショットに戻す
						snapshot_.ChangeState(TimelineSnapshotDisplay.State.Snapshot);
					}
					else {
						nextState_ = State.Timeline;
					}
					break;
				case State.EnemyDetail:			// 敵の詳細(タイムライン)を出す
					// Enemy detail is only opened from the timeline, so HOME returns there
					// directly.
					nextState_ = State.Timeline;
					break;
				case State.ItemDetail:			// アイテム詳細、前状態を出す
					// Item detail is opened from the timeline or from the snapshot, and prevState_
					// was set to whichever one opened it.
					nextState_ = prevState_;
					break;
				}
			}
		}
		else if (id == HomeNaviBar.BTN_ID.FOLLOW) {
			if (!followProc_.IsFollowProcess()) {
				// ダイアログウィンドウ、フォロー先
				followProc_.SetDialogWindow(dlgWin_);
				followProc_.SetPlayer(selectPlayer_);
				followProc_.StartFollowProcess();
			}
		}
	}

	// アバターモデルリフレッシュ命令
	public void DoRefreshAvatarModel() {
		if (snapshot_ != null) {
			snapshot_.Refresh();
		}
	}

	// アバターモデルを監視 
	public void ObserveAvatarModel() {
		// カメラ追加とかリサイズ対応
		if (snapshot_ != null) {
			snapshot_.ObserveAvatarModel();
		}
	}
	
	// 一番上のレベル
	public bool IsTopLevel() {
		return (currentLevel_ == 0);
	}
	
	// スナップショットのプレイヤーにフォロー中
	public bool IsSnapshotPlayerFollowing() {
		if (IsSnapshotViewing() && selectPlayer_ != null) {
			// Follow queries only apply in the Snapshot state with a player selected; in any other
			// case they return false.
			return FollowUty.IsPlayerFollowing(selectPlayer_);
		}
		return false;
	}
	
	// スナップショットのプレイヤーにフォロー可能
	public bool IsSnapshotPlayerFollowable() {
		if (IsSnapshotViewing() && selectPlayer_ != null
		 && followProc_ != null && followProc_.IsFollowSettable()) {
			return FollowUty.IsPlayerFollowable(selectPlayer_);
		}
		return false;
	}
	
	// スナップショットのプレイヤーにフォロー
	public void FollowSnapshotPlayer() {
		if (IsSnapshotViewing() && selectPlayer_ != null) {
			FollowUty.FollowPlayer(selectPlayer_);
		}
	}

	// 操作中
	// 各リストのスクロール処理を行う
	private void ProcOperate() {

		// Scrolling is only updated in the Timeline state, but the limits are reapplied every
		// frame in every state.
		if (IsTimelineViewing()) {
			UpdateScroll(currentLevel_);
			if (currentLevel_ == 0) {
				UpdateScrollForRefresh();
			}
		}

		SetupAndApplyScrollLimit(currentLevel_);
		if (currentLevel_ == 0) {
			SetupAndApplyScrollLimitForRefresh();
		}
		
		if (lists_ != null) {
			
			var currentLevelList = lists_[currentLevel_];
			// A tap on a timeline row.
			if (currentLevelList.IsDecide()) {
				
				// 決定したら
				currentLevelList.ResetDecide();
				
				// タイムラインとインデックスの決定
				TimelineData tlData = currentLevelList.GetResultItemTimeline();
				if (tlData != null) {
					
					// SE 再生
					SoundManager.Play("KET01", null, 0.0f);

					// 選択したアイテムで表示を切る
					int itemIndex = currentLevelList.GetResultItemIndex();
					// Highlights the tapped row so it stays marked when the user comes back up to
					// this level.
					currentLevelList.SetHighlightItemIndex(itemIndex);
					
					// Drills down only when the entry has sub events and a deeper list exists. At
					// level 2 the tap only highlights the row and runs the quest hook.
					if (tlData.SubEventNum > 0 && currentLevel_  < LIST_LEVEL_MAX - 1) {
						
						// 次のリストで
						var nextLevelList = lists_[currentLevel_ + 1];
						
						if (currentLevel_ == 0) {
		 					// タイムラインが全て表示されているやつで、押したのであれば、親のタイムラインのデータとインデックスは決まっているので記録する
							
							// 親のタイムが確定するので、サブイベント取得をしないか確認して、でもダンジョンのやつはそのままで
							if (GameSave.IsDungeonEventExistByKey(tlData.Key)) {
								
								// A single sub event of type None is treated as not yet filled in.
								// For dungeon events the data is taken from the local save and
								// merged at once.
								if (tlData.SubEventNum == 1 && tlData.SubEvents[0].EventType == TimelineEventType.None) {
									// マージしておく
									System.Collections.IDictionary subEventData = GameSave.SearchDungeonEventByKey(tlData.Key);
									if (subEventData != null) {
										TimelineDataHelper.ParseEventToTimeline(tlData, subEventData, 0);
										TimelineDataHelper.CompleteReceiveTimelines(tlData, true);
									}
								}
								
							}
							else {
								// サブが一つで、戦闘のとき
								if (tlData.SubEventNum == 1 && tlData.SubEvents[0].EventType == TimelineEventType.None) {
									
									// get_sub_events 要求
									var getSubEventsRequest = NetRequestFactory.BuildGetSubEventsRequest(GameSave.PlayerID, tlData.Key, true);		// 同期する
									getSubEventsRequest.Block = true;
									getSubEventsRequest.Callback += (response) => {
										// イベント取得とオマケ情報を合わせる
										if (response.ContainsKey("subEvents") && response["subEvents"] != null) {
											var subEvents = response["subEvents"] as System.Collections.IList;
											if (subEvents != null) {
												System.Collections.IDictionary workEvent = new Dictionary<string, object>();
												TimelineDataHelper.ParseTimelineToEvent(workEvent, tlData, 0);
												if (workEvent.Contains("subEvents")) {
													workEvent["subEvents"] = subEvents;
												}
												else {
													workEvent.Add("subEvents", subEvents);
												}
												TimelineDataHelper.ParseEventToTimeline(tlData, workEvent, 0);
												TimelineDataHelper.CompleteReceiveTimelines(tlData, true);
											}
										}
									};
									NetServiceLocator.GetService().SendRequest(getSubEventsRequest);
								}
							}
							
							// A top-level pick starts a new drill-down path, so the index path
							// below it is cleared.
							rootTlData_ = tlData;
							
							// 下も消しておく
							descendIndexes_.Clear();
						}
						else {
							// At deeper levels the picked index extends the path, so the next list
							// can find its sub event under rootTlData_.
							descendIndexes_.Add(itemIndex);
						}
							
						// 親のタイムラインを確認して一致しなかったら、一個上の階層のスクロールを初期化する
						if (!nextLevelList.IsParentTimelineEqual(rootTlData_, descendIndexes_)) {
							// スクロール初期化
							scrollInfoes_[currentLevel_ + 1].Clear();
							
							// 移動することでアイテムに戻るように、選択して色変わったアイテムを消す
							for (int i = currentLevel_ + 1; i < LIST_LEVEL_MAX; ++i) {
								lists_[i].ResetHighlightItemIndex();
							}
						}
						
						// タイムラインのデータを移す
						nextLevelList.SetParentTimeline(rootTlData_, descendIndexes_);
						
						// 階層を増やして移動を行う
						currentLevel_++;
						// currentLevel_ changes at once, while dispLevel_ catches up through
						// ProcMove.
						StartMove(currentLevel_);
						
					}
					
					// クエスト
					QuestDataHelper.SetupCompletedQuestsForTimeline(tlData);
					
				}
				
			}
			
			// A tap on an icon or button inside a row, as opposed to a tap on the row itself.
			if (currentLevelList.IsIconButtonDecide()) {
				
				// アイコンやアイテムのボタンが押されたら
				currentLevelList.ResetIconButtonDecide();
				
				// タイムラインとインデックスの決定
				TimelineData tlData = currentLevelList.GetResultItemTimeline();
				if (tlData != null) {
					
					// SE 再生	
					SoundManager.Play("KET01", null, 0.0f);
					
					// 押されたボタンの種類を判定して画面遷移の状態を変える
					PlayerData btnPlayerData = currentLevelList.GetResultButtonPlayerData();
					PlayerData btnFacePlayerData = currentLevelList.GetResultButtonFacePlayerData();
					// The player button takes priority over the face button.
					PlayerData dispPlayer = btnPlayerData != null ? btnPlayerData : btnFacePlayerData;
					string itemID = currentLevelList.GetResultButtonItemID();
					if (dispPlayer != null) {
					
						// 顔データだけ見つかるときがあるので、その時は顔データを移動しておく
						if (!dispPlayer.FaceDataReceived && btnFacePlayerData != null && btnFacePlayerData.FaceDataReceived) {
							dispPlayer.FaceData = btnFacePlayerData.FaceData;
							dispPlayer.FaceDataReceived = true;
						}
					
						// プレイヤーが存在すれば
						if (TimelineExtensions.IsDispOtherPlayer(tlData.EventType)) {
							// プレイヤー詳細になるので、プレイヤーの場合はその時のスナップショット表示はしない
							selectPlayer_ = dispPlayer;
							if (dispPlayer.SnapshotReceived) {
								selectSnapshotKey_ = dispPlayer.SnapshotKey;
								nextState_ = State.Snapshot;		// スナップショット取得ずみなので、そのまま遷移する
							}
							else {
								selectSnapshotKey_ = null;
								nextState_ = State.Snapshot_Prepare;	// スナップショットの取得を行う
							}
						}
						else {
							// 当時のスナップショットを表示するので、プレイヤーは最新のスナップショットを取得する
							selectPlayer_ = dispPlayer;				// これはフォロー、フレンド登録とかアルバム表示とかそういうのに使う
							selectSnapshotKey_ = tlData.SnapshotKey;	// このボタンで見たいのは
							// Looks for a player already cached with that exact snapshot key; if
							// one is found, no download is needed.
							PlayerData tmpPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(dispPlayer.PlayerID, tlData.SnapshotKey, true, false);
							if (tmpPlayer != null) {
								// 見つかったやつがあればそれを使う
								selectPlayer_= tmpPlayer;
								nextState_ = State.Snapshot;
							}
							else {
								nextState_ = State.Snapshot_Prepare;	// スナップショットの取得を行う
							}
						}
						
					}
					else {
						// For non-player buttons, a valid consumable, ingredient or accessory ID
						// opens item detail and a valid enemy ID opens enemy detail. Any other ID
						// is ignored.
						if (!itemID.Equals(GameConst.KEY_ITEM_ID) && !itemID.Contains("Wallpaper")
						 && (ConsumableItemData.IsValidID(itemID) || IngredientItemData.IsValidID(itemID) || AccessoryItemData.IsValidID(itemID))) {
							// アイテムかスキルならアイテムのポップアップ,KIDTKEY=キッズタイムキー,アイテムでは無いので除外
							selectEquip_ = new EquipmentData(itemID, string.Empty);
							selectEquip_.CompleteProperty();
							prevState_ = state_;				// 元に戻れるように
							nextState_ = State.ItemDetail;
						}
						else if (EnemyData.IsValidID(itemID)) {
							// 敵なら敵の詳細表示に行く
							if (!string.IsNullOrEmpty(loadEnemyID_)) {
								// 前取得して無ければアンロードしておく
								DataLoader.UnloadAssetBundleFromMemory(loadEnemyID_, true);
							}
							selectEnemy_ = null;
							loadEnemyID_ = itemID;
							// The asset bundle load itself starts in ProcEnemyDetailPrepare on a
							// later frame, once the state change has been applied.
							nextState_ = State.EnemyDetail_Prepare;
						}
					}
					
				}
				
			}
		}
	}
	
	// フォロー処理
	private void ProcFollow() {
		if (followProc_ != null) {
			followProc_.Update();
		}
	}
	
	// 要求をするか
	private void ProcQuery() {
	
		// Only one timeline request can be outstanding at a time, because STEP_WAIT skips all
		// checks until a callback returns the step to STEP_INIT.
		switch(timelineQueryStep_) {
		case STEP_INIT:
			// 一番上のレベルで表示切り換わって移動が終わったら実行する
			if (currentLevel_ == 0 && scrollInfoForRefresh_.IsPullDownDecide()) {
				
				// リロードする
				scrollInfoForRefresh_.ResetPullDownDecide();		// 決定状態初期化
				
				// 開始位置の取得
				int start = 0;					// 始まりは０
				int num = TIMELINE_GET_NUM;		// 取得数は固定
				Debug.Print("タイムライン取得(リロード) start:" + start + " num:" + num);
				var timelineRequest = NetRequestFactory.BuildGetTimelineRequest(GameSave.PlayerID, start, num, false);		// 同期しない
				timelineRequest.Block = true;
				timelineRequest.Callback += (data) => {
					TimelineDataHelper.ParseTimeline(data, start, num);		// JSONの受信
					TimelineDataHelper.CompleteReceiveTimelines(false);		// 受信したデータを確定する
					
					if (DungeonMng.GetInstance ().IsDungeonLoaded == true) {
						TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines ();
					}
					
					// After a reload, the level, slide, scroll and highlight state all return to
					// the top list, and the follow scene's list level is reset too.
					lists_[0].ResetScrollBarButton();	//スクロールバーボタンを表示させる
					scrollInfoes_[0].ResetTouchState();		// スクロール初期化
					ResetLevelAndMove();				// 階層のリストとかスクロールと移動を初期化しておく
					
					// フォロー画面のタイムラインリストをリセット
					var seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					seq.GetFollowScene().ResetMyTimelineListLevel();

					timelineQueryStep_ = STEP_INIT;
				};
				timelineRequest.ErrorCallback += (data) => {
					timelineQueryStep_ = STEP_INIT;
				};
				NetServiceLocator.GetService().SendRequest(timelineRequest);
				
				timelineQueryStep_ = STEP_WAIT;
			}
			else {
				if (currentLevel_ == 0) {
					// 親のリストでスクロールの位置がぎりぎりだったら取る
					var timelineData = TimelineMng.GetInstance().ReceiveTimelines;
					// Further entries are only requested while the received count is below its
					// maximum.
					if (timelineData.IsTimelineMax() == false) {		// 受け取っているタイムラインが最大値になっていたら取得しない
						Vector2 scrollPos = lists_[currentLevel_].GetScrollPos();
						float height = scrollPos.y;
						Vector2 timelineSize = TimelineItem.GetSuitableDispSize();
						// Prefetch threshold: list 0's scroll y is compared with five item
						// heights. Example: with an item height of 100, a request is sent once y
						// is -500 or higher.
						if(height >= -timelineSize.y * 5.0f) {			
							// とりあえず５個先読みしよう
							// 開始位置の取得
							int start = TimelineMng.GetInstance().ReceiveTimelines.GetTimelineNum();
							int num = TIMELINE_GET_NUM;				// 取得数は固定
							Debug.Print("タイムライン取得(続き) start:" + start + " num:" + num);
							var timelineRequest = NetRequestFactory.BuildGetTimelineRequest(GameSave.PlayerID, start, num, false);		// 同期しない
							// Unlike the reload, this callback keeps the current level and scroll
							// position. SetupListDisp later shifts the scroll by the number of
							// entries added.
							timelineRequest.Callback += (data) => {
								TimelineDataHelper.ParseTimeline(data, start, num);		// JSONの受信
								TimelineDataHelper.CompleteReceiveTimelines(false);		// 受信したデータを確定する
								
								lists_[0].ResetScrollBarButton();	//スクロールバーボタンを表示させる
								scrollInfoes_[0].ResetTouchState();		// スクロール初期化
								
								timelineQueryStep_ = STEP_INIT;
							};
							timelineRequest.ErrorCallback += (data) => {
								timelineQueryStep_ = STEP_INIT;
							};
							NetServiceLocator.GetService().SendRequest(timelineRequest);
							
							timelineQueryStep_ = STEP_WAIT;
							break;
						}
					}
				}
				
				// 特に無しなら処理終了
			}
			break;
		case STEP_WAIT:
			// 特に無し
			break;
		}
	}
	
	// 要求中を確認
	private bool IsQuerying() {
		return (timelineQueryStep_ != STEP_INIT);
	}

	// 移動処理
	private void ProcMove() {
		switch (moveStep_) {
		case STEP_INIT:					// 初期化
			break;
		case STEP_MOVE:					// 移動中
			// Sine ease-out from the start level to the end level over LIST_MOVE_TIME frames.
			// Example: start 0, end 1 and moveCount_ 15 give sin(π/4) ≈ 0.71. At 30 or more it
			// snaps to exactly 1 and stops.
			dispLevel_ = moveStartLevel_ + (moveEndLevel_ - moveStartLevel_) * Mathf.Sin(Mathf.PI * 0.5f * moveCount_ / LIST_MOVE_TIME);
			if (moveCount_ >= LIST_MOVE_TIME) {
				dispLevel_ = moveEndLevel_;
				moveStep_ = STEP_INIT;
			}
			break;
		}
		// The counter keeps advancing even when no slide is running; StartMove resets it to 0.
		moveCount_ += 60.0f * Time.deltaTime;
	}
	
	// 移動開始
	private void StartMove(int targetLevelIndex) {
		// Starts from the drawn level rather than the logical one, so an interrupted slide
		// continues from where it is.
		moveStartLevel_ = dispLevel_;
		moveEndLevel_ = targetLevelIndex;
		moveStep_ = STEP_MOVE;
		moveCount_ = 0.0f;
	}

	// 移動中止
	private void CancelMove() {
		moveStep_ = STEP_INIT;
		moveCount_ = 0.0f;
		// Reverts to the slide's starting level; ResetLevelAndMove then forces level 0 right after
		// calling this.
		dispLevel_ = moveStartLevel_;			// 表示の方の位置は元に戻しておく
	}
	
	// スクロール処理の更新
	private void UpdateScroll(int levelIndex) {
		Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);
		
		var scroll = scrollInfoes_[levelIndex];		// 参照
		
		// タッチスクロールの更新処理
		if (IsListCovererOperating(levelIndex) == false) {
			scroll.Update();
		}
		else {
			scroll.ResetTouchState();		// スクロールバーの位置がぶれないように消しておく
		}
	}

	// スクロール範囲を設定して現在のスクロールに反映させる
	private void SetupAndApplyScrollLimitAll() {
		for (int i = 0; i < LIST_LEVEL_MAX; ++i) {
			SetupAndApplyScrollLimit(i);
		}
	}
	
	// スクロール範囲を設定して現在のスクロールに反映させる
	private void SetupAndApplyScrollLimit(int levelIndex) {
		SetupScrollLimit(levelIndex);
		ApplyScrollLimit(levelIndex);
	}
	
	// スクロール範囲を使用できるように設定
	private void SetupScrollLimit(int levelIndex) {
		Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);
		ScrollInfo scroll = scrollInfoes_[levelIndex];		// 参照
		if (lists_ != null && lists_[levelIndex] != null) {
			scroll.SetScrollLimit(lists_[levelIndex].GetScrollLimitRect());
		}
	}
	
	// 現在の位置やスクロール量をスクロール範囲に合わせる
	private void ApplyScrollLimit(int levelIndex) {
		Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);
		ScrollInfo scroll = scrollInfoes_[levelIndex];		// 参照
		scroll.ApplyScrollLimit();
	}

	// 下に行くように設定
	private void SetupScrollPosToBottom(int levelIndex) {
		Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);
		ScrollInfo scroll = scrollInfoes_[levelIndex];		// 参照
		if (lists_ != null && lists_[levelIndex] != null) {
			// スクロールの位置を最下部に持っていく
			var rect = lists_[levelIndex].GetScrollLimitRect();
			var targetPos = new Vector2(0, rect.yMin);		// 最下部	
			scroll.Clear();
			scroll.SetScrollPos(targetPos);
		}
	}

	// スクロール処理の更新(リフレッシュ用)
	private void UpdateScrollForRefresh() {
		if (IsListCovererOperating(0) == false) {
			// 上の方まで来ていないと更新処理は行わない
			if (lists_ != null && lists_[0] != null
			 && lists_[0].GetScrollPos().y <= lists_[0].GetScrollLimitRect().yMin) {
				scrollInfoForRefresh_.Update();
			}
			else {
				scrollInfoForRefresh_.ResetTouchState();		// 更新しないフラグクリアをしておく
			}
		}
		else {
			scrollInfoForRefresh_.ResetTouchState();
		}
	}

	// スクロール範囲を設定して現在のスクロールに反映させる(リフレッシュ用)
	private void SetupAndApplyScrollLimitForRefresh() {
		SetupScrollLimitForRefresh();
		ApplyScrollLimitForRefresh();
	}
	
	// スクロール範囲を使用できるように設定(リフレッシュ用)
	private void SetupScrollLimitForRefresh() {
		if (lists_ != null && lists_[0] != null) {
			scrollInfoForRefresh_.SetScrollLimit(lists_[0].GetScrollLimitRectForRefresh());
		}
	}
	
	// 現在の位置やスクロール量をスクロール範囲に合わせる(リフレッシュ用)
	private void ApplyScrollLimitForRefresh() {
		scrollInfoForRefresh_.ApplyScrollLimit();
	}
	
	// 階層を設定
	private void SetCurrentLevel(int levelIndex) {
		Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);
		currentLevel_ = levelIndex;
	}

	// 階層を取得
	private int GetCurrentLevel() {
		return currentLevel_;
	}

	// 表示レベルを設定
	private void SetDispLevel(float levelIndex) {
		// Accepts fractional levels from 0 to 2, which is the range a slide passes through.
		Debug.Assert(levelIndex >= 0 && levelIndex <= (LIST_LEVEL_MAX - 1));
		dispLevel_ = levelIndex;
	}

	// 表示レベルを取得
	private float GetDispLevel() {
		return dispLevel_;
	}

	// 階層やスクロールを初期化(リフレッシュ、一番上に移動する)用
	private void ResetLevelAndMove() {
		// The slide is cancelled first, and then both levels are forced to 0, so no slide is left
		// running toward an old level.
		CancelMove();
		SetCurrentLevel(0);
		SetDispLevel(0.0f);
		SetupScrollPosToBottom(0);		// リストをボトムに映すように戻しておく
		rootTlData_ = null;				// 親は一番上に移動する
		descendIndexes_.Clear();
		if (lists_ != null) {
			for (int i = 0; i < LIST_LEVEL_MAX; ++i) {
				if (lists_[i] != null) {
					lists_[i].ResetHighlightItemIndex();
				}
			}
		}
	}

	// 表示位置決め
	private void SetupDisp() {
		
		// ダイアログウィンドウの食い込みのリセット
		isDlgWinConceal_ = false;
		
		// リスト(タイムライン)
		SetupListDisp();		// 何か食い込むようだったらisDlgWinConceal_ = true;にしてください
		
		// スナップショット
		SetupSnapshotDisplayDisp();
		
		// アイテム詳細
		SetupItemDisplayDisp();
		
		// 敵詳細
		SetupEnemyDisplayDisp();
		
		// ダイアログウィンドウ
		SetupDialogWindowDisp();
	}
	
	// 手動登録予約
	private void SetupManualPopup() {
		
		// とりあえず一旦クリアしてからボタンを押しているか確認する
		string itemID = null;
		// Each frame starts empty and takes the values from whichever detail view is visible, so
		// the popup clears itself when no view offers one. Only the snapshot view supplies a
		// param.
		object param = null;
		Vector3 pos = Vector3.zero;
		if (isDisp_) {
			if (snapshot_ != null) {
				if (IsSnapshotViewing()) {
					itemID = snapshot_.GetManualItemID();
					pos = snapshot_.GetManualPos();
					param = snapshot_.GetManualParam();
				}
			}
			if (itemDisp_ != null) {
				if (IsItemDetailViewing()) {
					itemID = itemDisp_.GetManualItemID();
					pos = itemDisp_.GetManualPos();
				}
			}
			if (enemyDisp_ != null) {
				if (IsEnemyDetailViewing()) {
					itemID = enemyDisp_.GetManualItemID();
					pos = enemyDisp_.GetManualPos();
				}
			}
		}
		
		// ホームシーンからマニュアルポップアップを出す
		var seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		// The current sequence is cast to TownSeqObj, and that object's home scene owns the popup.
		seq.GetHomeScene().GetManualPopup().SetItemID(itemID);
		seq.GetHomeScene().GetManualPopup().SetPos(pos);
		seq.GetHomeScene().GetManualPopup().SetParam(param);
	}

	// リスト(タイムライン)の表示位置決め
	private void SetupListDisp() {
		
		if (lists_ != null) {
			// Width of one list; the lists are placed side by side, one width apart, offset by
			// dispLevel_.
			Vector2 disp_size = TimelineList.GetSuitableDispSize();
			for (int i = 0; i < LIST_LEVEL_MAX; ++i) {
				if (lists_[i] != null) {
					
					// スクロールバードラッグ中でボタンを表示していたら、スクロール位置をドラッグしている位置に持っていく
					if (lists_[i].IsScrollBarDragging()) {
						
						// スクロール範囲の取得
						Rect scrollLimit = scrollInfoes_[i].GetScrollLimit();
						
						// スクロールバーのドラッグ中の位置取得
						Vector2 scrollBarPosRatio = lists_[i].GetScrollBarDraggingPosRatio();
						// A drag ratio of -1 maps to yMin and 0 maps to yMax. Example: limits of
						// -2000 to 0 and a ratio of -0.25 give -2000 + 2000 × 0.75 = -500.
						float posY = Mathf.Clamp(scrollBarPosRatio.y, -1.0f, 0.0f);
						
						scrollInfoes_[i].SetScrollPos(new Vector2(0, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (posY + 1.0f)));
					}
					
					// スクロールが止まったらとりあえず全部のボタンの表示させておく
					if (scrollInfoes_[i].IsScrollDone()) {
						lists_[i].ResetAllButton();
					}
					
					if (scrollInfoes_[i].IsScrolling()) {
						// If any list is scrolling, the dialog window is concealed for this frame.
						isDlgWinConceal_ = true;
					}
					
					// 表示状態
					bool isDisp;
					// At rest only the current list is visible. During a slide, every list within
					// one level of dispLevel_ is visible. Example: dispLevel_ 0.5 shows lists 0
					// and 1, and hides list 2 because 2 > 1.5.
					if (dispLevel_ == currentLevel_) {
						isDisp = (isDisp_) && IsTimelineViewing() && (i == dispLevel_);
					}
					else {
						// 二つしか表示しない
						isDisp = (isDisp_) && IsTimelineViewing() && ((i >= dispLevel_ - 1.0f) && (i <= dispLevel_ + 1.0f));
					}
					
					// 操作状態
					bool isOperate = isOperate_ && IsTimelineViewing() && (IsQuerying() == false);		// 問い合わせ中は操作不可
					
					// 表示状態によってゲームオブジェクトを表示しない
					if (lists_[i].GetGameObject() != null) {
						// An inactive list skips all further layout for this frame.
						if (isDisp == false) {
							lists_[i].GetGameObject().SetActive(false);
							continue;
						}
						else {
							lists_[i].GetGameObject().SetActive(true);
						}
					}
					
					// 一旦表示させないと駄目なのでここから
					// 表示フラグ設定
					lists_[i].SetDisp(isDisp);
					
					// 操作状態設定
					lists_[i].SetOperate(isOperate);
					
					// 座標設定
					lists_[i].SetPos(new Vector3(disp_size.x * (i - dispLevel_), 0, 0));
					
					// スクロール位置設定
					lists_[i].SetScrollPos(scrollInfoes_[i].GetScrollPos());
					
					// 引っ張って更新するやつ
					if (i == 0) {
						// Only list 0 has the pull-down offset applied.
						lists_[i].SetScrollPosForRefresh(scrollInfoForRefresh_.GetScrollPos());
					}
					
					// 先に情報の更新を行っておきたいので、一旦情報の更新を行う
					lists_[i].UpdateInfo();
					
					// 各アイテムの表示位置をスクロール位置に合わせて調整する
					if (i == 0) {
						// リロードの時
						TimelineData newestTimeline = lists_[i].GetNewestTimeline();
						// List 0 has two cases after UpdateInfo. A different newest entry means a
						// reload, which jumps to the bottom. A changed count with the same newest
						// entry means entries were appended.
						int timelineNum = lists_[i].GetTimelineNum();
						if (newestTimeline != null && newestTlData_ != null && newestTimeline.Key != newestTlData_.Key) {
							// リロードしたので、一番下になるようにスクロールの設定をして
							SetupScrollPosToBottom(i);
							lists_[i].SetScrollPos(scrollInfoes_[i].GetScrollPos());
							lists_[i].UpdateInfo();		// もう一回計算する
							newestTlData_ = newestTimeline;
						}
						else if (timelineNum != prevTopTimelineNum_) {
							// 続きを読み込んだ時とか
							// スクロールの値を増やして移動の距離を修正して
							var scrollPos = scrollInfoes_[i].GetScrollPos();
							// Shifts by one item height per new entry so the visible rows stay in
							// place. Example: 20 new entries at a height of 100 lower y by 2000.
							scrollPos.y += -TimelineItem.GetSuitableDispSize().y * (timelineNum - prevTopTimelineNum_);
							scrollInfoes_[i].SetScrollPos(scrollPos);
							// 反映させよう
							SetupAndApplyScrollLimit(i);
							lists_[i].SetScrollPos(scrollInfoes_[i].GetScrollPos());
							lists_[i].UpdateInfo();		// もう一回計算する
							prevTopTimelineNum_ = timelineNum;
						}
					}
					
					// アイテム表示の更新
					lists_[i].UpdateDisp();
					
				}
			}
		}
	}
	
	// 覆ってる画面を操作中か判定
	private bool IsListCovererOperating(int levelIndex) {
		if (lists_ != null && lists_[levelIndex] != null && lists_[levelIndex].IsScrollBarOperating()) {
			return true;
		}
		return false;
	}


	//---------------------------------------------------------------
	// スナップショット表示
	//---------------------------------------------------------------
	
	// スナップショット表示作成
	private void CreateSnapshotDisplay() {
		
		// うまく行っていなければ破棄
		DestroySnapshotDisplay();
		
		// インスタンス化
		snapshot_ = new TimelineSnapshotDisplay();
		Debug.Assert(snapshot_ != null);
	}
	
	// スナップショット表示破棄
	private void DestroySnapshotDisplay() {
		if (snapshot_ != null) {
			snapshot_.PreDestroy();
			snapshot_ = null;
		}
	}
	
	// スナップショット表示表示位置決め
	private void SetupSnapshotDisplayDisp() {
		
		// 表示状態によってゲームオブジェクトを表示しない
		if (snapshot_ != null && snapshot_.GetGameObject() != null) {
			// The snapshot object is active in Snapshot_Prepare and in Snapshot. In any other
			// state it is deactivated and not updated.
			if ((isDisp_ == false) || ((IsSnapshotViewing() == false) && (IsSnapshotPrepareViewing() == false))) {
				snapshot_.GetGameObject().SetActive(false);
				return;
				}
			else {
				snapshot_.GetGameObject().SetActive(true);
			}
		}
		
		if (snapshot_ != null) {
			
			snapshot_.SetDisp((isDisp_) && ((IsSnapshotViewing()) || (IsSnapshotPrepareViewing())));
			// Snapshot input is blocked while a follow flow is active.
			snapshot_.SetOperate((isOperate_) && (IsSnapshotViewing()) && (followProc_.IsFollowProcess() == false));
			// The player is only passed in the Snapshot state, so the display has no player during
			// preparation.
			snapshot_.SetPlayerData((IsSnapshotViewing()) ? selectPlayer_ : null);
			
			snapshot_.Update();
			
			// Checks the first three button IDs; the first decided button is handled and the loop
			// stops.
			for (int i = 0; i < 3; ++i) {
				if (snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i)) {
					snapshot_.ResetAllButton();
					PlayerEquipSlot equipSlot = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);
					if(snapshot_.IsEquipChangable())
					{	//スナップショットの画面から武器変更が可能な場合
					}
					else
					{
						// SE 再生
						SoundManager.Play("KET01", null, 0.0f);
						// Opens item detail for the equipment in the pressed slot and records the
						// current state so HOME returns to the snapshot. Empty slots are ignored.
						if (selectPlayer_ != null) {
							EquipmentData equip = selectPlayer_.GetEquip(equipSlot);
							if (equip != null && !string.IsNullOrEmpty(equip.EquipmentID)) {
								selectEquip_ = equip;
								prevState_ = state_;
								nextState_ = State.ItemDetail;
							}
						}
					}
					break;
				}
			}
		}
	}


	//---------------------------------------------------------------
	// アイテム表示
	//---------------------------------------------------------------

	// アイテム表示作成
	private void CreateItemDisplay() {
		
		// うまく行っていなければ破棄
		DestroyItemDisplay();
		
		// インスタンス化
		itemDisp_ = new TimelineItemDisplay();
		Debug.Assert(itemDisp_ != null);

		itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
	}
	
	// アイテム表示破棄
	private void DestroyItemDisplay() {
		if (itemDisp_ != null) {
			itemDisp_.PreDestroy();
			itemDisp_ = null;
		}
	}
	
	// アイテム表示表示位置決め
	private void SetupItemDisplayDisp() {
		
		// 表示状態によってゲームオブジェクトを表示しない
		if (itemDisp_ != null && itemDisp_.GetGameObject() != null) {
			if ((isDisp_ == false) || (IsItemDetailViewing() == false)) {
				itemDisp_.GetGameObject().SetActive(false);
				return;
			}
			else {
				itemDisp_.GetGameObject().SetActive(true);
			}
		}
		
		if (itemDisp_ != null) {
			
			itemDisp_.SetDisp((isDisp_) && (IsItemDetailViewing()));
			itemDisp_.SetOperate((isOperate_) && (IsItemDetailViewing()));
			// selectEquip_ is passed every frame, so a new selection appears on the next update.
			itemDisp_.SetEquipmentData(selectEquip_);

			itemDisp_.Update();
			
			// クエスト
			QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
			
		}
	}

	//---------------------------------------------------------------
	// 敵表示
	//---------------------------------------------------------------

	// 敵表示作成
	private void CreateEnemyDisplay() {
		
		// うまく行っていなければ破棄
		DestroyEnemyDisplay();
		
		// インスタンス化
		enemyDisp_ = new TimelineEnemyDisplay();
		Debug.Assert(enemyDisp_ != null);
		
	}
	
	// 敵表示破棄
	private void DestroyEnemyDisplay() {
		if (enemyDisp_ != null) {
			enemyDisp_.PreDestroy();
			enemyDisp_ = null;
		}
	}
	
	// 敵表示表示位置決め
	private void SetupEnemyDisplayDisp() {
		
		// 表示状態によってゲームオブジェクトを表示しない
		if (enemyDisp_ != null && enemyDisp_.GetGameObject() != null) {
			if ((isDisp_ == false) || ((IsEnemyDetailViewing() == false) && (IsEnemyDetailPrepareViewing() == false))) {
				enemyDisp_.GetGameObject().SetActive(false);
				return;
			}
			else {
				enemyDisp_.GetGameObject().SetActive(true);
			}
		}
		
		if (enemyDisp_ != null) {
			
			enemyDisp_.SetDisp((isDisp_) && ((IsEnemyDetailViewing()) || (IsEnemyDetailPrepareViewing())));
			enemyDisp_.SetOperate((isOperate_) && (IsEnemyDetailViewing()));
			// selectEnemy_ stays null until the asset bundle load completes, so the display
			// receives null during preparation.
			enemyDisp_.SetEnemyData(selectEnemy_);
			
			enemyDisp_.Update();
			
			// クエスト
			QuestDataHelper.SetupCompletedQuestsForEnemyDetail(enemyDisp_);
			
		}
	}


	//---------------------------------------------------------------
	// ダイアログウィンドウ
	//---------------------------------------------------------------
	
	// ダイアログウィンドウ作成
	private void CreateDialogWindow() {
		
		// うまく行っていなければ破棄
		DestroyDialogWindow();
		
		// インスタンス化
		dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
		Debug.Assert(dlgWin_ != null);
	}
	
	// ダイアログウィンドウ破棄
	private void DestroyDialogWindow() {
		if (dlgWin_ != null) {
			DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
			dlgWin_ = null;
		}
	}
	
	// ダイアログウィンドウ表示位置決め
	private void SetupDialogWindowDisp() {
		if (dlgWin_ != null) {
			dlgWin_.SetDisp(isDisp_);
			// The conceal flag comes from SetupListDisp, which runs earlier in the same SetupDisp
			// pass.
			dlgWin_.SetConceal(isDlgWinConceal_);
		}
	}


	//---------------------------------------------------------------
	// フォロー処理
	//---------------------------------------------------------------
	
	// フォローの処理を作る
	private void CreateFollowProcess() {

		// うまく行っていなければ破棄
		DestroyFollowProcess();
		
		// インスタンス化
		followProc_ = new FollowProcess();
		Debug.Assert(followProc_ != null);
	}
	
	// フォローの処理を破棄
	private void DestroyFollowProcess() {
		if (followProc_ != null) {
			followProc_.PreDestroy();
			followProc_ = null;
		}
	}
	
	// ステート遷移
	private void ChangeState(State state) {
		// Only the state and step change here. Because Update calls this after SetupDisp, the new
		// state's layout shows on the next frame.
		state_ = state;
		step_ = STEP_INIT;
	}
	
	// ステートの中でステップを切り替える
	private void ChangeStep(int step) {
		step_ = step;
	}
	
	// ひとりずつの処理 状態遷移や表示切り替えに進む
	private void ProcState() {
		// Only the two prepare states need work every frame; the other states are driven by input
		// handling.
		switch (state_) {
		case State.Snapshot_Prepare:
			ProcSnapshotPrepare();
			break;
		case State.EnemyDetail_Prepare:
			ProcEnemyDetailPrepare();
			break;
		}
	}
	
	// スナップショットの準備
	private void ProcSnapshotPrepare() {
		switch (step_) {
		case STEP_INIT:
			// プレイヤーIDとスナップショットのキーが存在してれば
			if (selectPlayer_ != null && !string.IsNullOrEmpty(selectPlayer_.PlayerID)) {
				// とりあえずフェードしておいて
				FadeMng.GetInstance().StartFade(-0.5f, 8);
				
				// プレイヤーのスナップショットがとれたら、詳細に進む
				NetRequest getSnapshotsRequest;
				// A known snapshot key requests that exact snapshot; otherwise the player's
				// snapshots are requested by player ID.
				if (!string.IsNullOrEmpty(selectSnapshotKey_)) {
					List<string> targetSnapshotKeys = new List<string> { selectSnapshotKey_ };
					getSnapshotsRequest = NetRequestFactory.BuildGetSnapshotsRequest(targetSnapshotKeys, null);
				}
				else {
					List<string> targetPlayerIDs = new List<string> { selectPlayer_.PlayerID };
					getSnapshotsRequest = NetRequestFactory.BuildGetSnapshotsRequest(null, targetPlayerIDs);
				}
				getSnapshotsRequest.Block = true;
				getSnapshotsRequest.Callback += (response) => {
					// The response maps each player ID to a list of snapshot dictionaries. Entries
					// that are not lists, and items that are not dictionaries, are skipped.
					var snapshots = response["snapshots"] as System.Collections.IDictionary;
					if (snapshots != null) {
						foreach (string playerID in snapshots.Keys) {
							
							var snapshotsForPlayer = snapshots[playerID] as List<object>;
							
							if (snapshotsForPlayer == null) {
								continue;
							}

							foreach (object snapshotForPlayerObj in snapshotsForPlayer) {
								var snapshot = snapshotForPlayerObj as IDictionary<string, object>;
								
								if (snapshot == null) {
									continue;
								}

								string snapshotKey = snapshot["key"].ToString();
								
								if(!string.IsNullOrEmpty(selectSnapshotKey_))
								{
									// When a key was requested, the returned key is asserted to
									// match it, and a different player ID only produces a warning.
									solritor.Debug.Assert(snapshotKey == selectSnapshotKey_);
									if(playerID!=selectPlayer_.PlayerID)
									{
										solritor.Debug.Warning("TimelineScene: player \""+selectPlayer_.PlayerID+
										                   "\" expected but \""+playerID+"\" received, probably old timeline data");
									}
								}

								// Reuses a cached timeline player with this ID and key, or creates
								// a new one, then fills it from the snapshot and registers it.
								PlayerData targetPlayer = PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(playerID, snapshotKey, false, false);
								if (targetPlayer == null) {
									targetPlayer = new PlayerData();
								}
								
								// スナップショットの読み込み
								PlayerDataHelper.ParseToPlayer(snapshot, targetPlayer);		// データ確定
								targetPlayer.SnapshotKey = snapshotKey;						// スナップショットのキーを記憶
								targetPlayer.SnapshotReceived = true;							// 受信済みオン
								
								// 右上のプレイヤーレジスター以外にも登録
								PlayerMng.GetInstance().TimelinePlayers.AddPlayer(targetPlayer, false);
								
								// 顔データが取得できていなかったら、前のやつを代入しておく
								if (!targetPlayer.FaceDataReceived && selectPlayer_.FaceDataReceived) {
									targetPlayer.FaceData = selectPlayer_.FaceData;
									targetPlayer.FaceDataReceived = true;
								}
								
								// If several snapshots arrive, the last one parsed becomes the
								// selection.
								selectPlayer_ = targetPlayer;
								selectSnapshotKey_ = snapshotKey;
								
								// ベストフレンドが存在していたらプレイヤー登録
								if (!string.IsNullOrEmpty(targetPlayer.BestFriendID)) {
									TimelineDataHelper.RegisterAndRequestPlayersForBestFriend(new List<string>{targetPlayer.BestFriendID});
								}
							}
						}
					}

					// Moves on to STEP_EXEC once the response is processed, even when it held no
					// snapshots.
					ChangeStep(STEP_EXEC);
				};
				NetServiceLocator.GetService().SendRequest(getSnapshotsRequest);
				
				// STEP_CHANGE idles until the request callback moves the step on.
				ChangeStep(STEP_CHANGE);
			}
			else {
				nextState_ = State.Timeline;		// タイムラインに戻る
			}
			break;
		case STEP_CHANGE:
			break;
		case STEP_EXEC:
			// フェードインして当時のスナップショット画面に設定
			FadeMng.GetInstance().StartFade(0.0f, 8);
			nextState_ = State.Snapshot;
			break;
		}
	}
	
	// 敵詳細の準備
	private void ProcEnemyDetailPrepare() {
		switch (step_) {
		case STEP_INIT:
			// IDが存在していたら
			if (!string.IsNullOrEmpty(loadEnemyID_)) {
				// とりあえずフェードしておいて
				FadeMng.GetInstance().StartFade(-0.5f, 8);
				
				// 敵の情報が取れるまでは動かない
				ChangeStep(STEP_CHANGE);
				
				DataLoader.LoadAssetBundleIntoMemory(loadEnemyID_, () => {
					// アセットバンドルを取得
					selectEnemy_ = new EnemyData(loadEnemyID_);
					
					ChangeStep(STEP_EXEC);
				});
			}
			else {
				nextState_ = State.Timeline;		// タイムラインに戻る
			}
			break;
		case STEP_CHANGE:
			break;
		case STEP_EXEC:
			// フェードインして敵詳細画面に設定
			FadeMng.GetInstance().StartFade(0.0f, 8);
			nextState_ = State.EnemyDetail;
			break;
		}
	}

	// タイムラインの表示
	public bool IsTimelineViewing() {
		return (state_ == State.Timeline);
	}
	
	// スナップショットの表示
	public bool IsSnapshotViewing() {
		return (state_ == State.Snapshot);
	}
	
	// スナップショットの準備
	public bool IsSnapshotPrepareViewing() {
		return (state_ == State.Snapshot_Prepare);
	}

	// アイテム詳細の表示
	public bool IsItemDetailViewing() {
		return (state_ == State.ItemDetail);
	}
	
	// アイテム詳細の表示(装備詳細)
	public bool IsItemDetailEquipmentViewing() {
		if (IsItemDetailViewing()) {
			// True only in ItemDetail with a selected equipment whose ID is valid.
			return (selectEquip_ != null && selectEquip_.IsValidID());
		}
		return false;
	}
	
	// 敵詳細の表示
	public bool IsEnemyDetailViewing() {
		return (state_ == State.EnemyDetail);
	}
	
	// 敵詳細の準備
	public bool IsEnemyDetailPrepareViewing() {
		return (state_ == State.EnemyDetail_Prepare);
	}
	
	// ランキングの表示
	public bool IsRankingDetailViewing() {
		// Ranking is a sub-view inside the Snapshot state, tracked by the snapshot display's own
		// state.
		return (state_ == State.Snapshot) && (snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking);
	}
}
}
