/*
 * Runs the social screen as a per-frame state machine over the follow list, follower list,
 * unfollow edit list, a three-level nested timeline, player search, stamp sending, and snapshot,
 * item and enemy detail views. Update handles touch scrolling first, then ticks the current
 * navigation context, runs the current state's steps, the follow process and every widget's
 * display and tap handling, then the level-0 timeline fetch, and only at the end applies a state
 * change requested through SetNextState. Navigation history is a stack of FollowStockContext
 * entries indexed by contextIndex_. The list widgets are shared by all entries, so each new or
 * re-entered context clears and refills the widget it owns. Init must run before Update, and Term
 * releases everything in the reverse order of creation. Network and asset-load callbacks only move
 * step_, subStep_ or timelineQueryStep_, and the following frames poll those values.
 */
using solritor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = solritor.Debug;

namespace Pelrania
{
	/// <summary>
	/// ソーシャルシーン
	/// </summary>
	public class FollowScene
	{
		/// <summary>
		/// 作成中のタイムラインイベント情報
		/// </summary>
		public struct TimelineEventInfo
		{
			/// <summary>
			/// タイムラインのキー
			/// </summary>
			public string key;

			/// <summary>
			/// アイテムID
			/// </summary>
			public string itemID;

			/// <summary>
			/// タイムラインのタイプ
			/// </summary>
			public TimelineEventType type;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="_key">タイムラインのキー</param>
			/// <param name="_itemID">アイテムID</param>
			/// <param name="_type">タイムラインのタイプ</param>
			public TimelineEventInfo(string _key, string _itemID, TimelineEventType _type)
			{
				// The three arguments are stored as given. SetupTimelineListDisp builds one of
				// these per tapped timeline event and compares key against the last stored entry,
				// so it skips the same event tapped twice in a row.
				key = _key;
				itemID = _itemID;
				type = _type;
			}
		}

		/// <summary>
		/// 状態
		/// </summary>
		private enum State : int
		{
			/// <summary>
			/// Update compares state_ with nextState_ on every frame. The two _Prepare states are
			/// loading states that ProcState polls until their data has arrived, and then they
			/// forward to Snapshot or EnemyDetail.
			/// </summary>
			FollowList,					// フォローリスト
			FollowerList,				// フォロワーリスト
			Edit,						// 編集
			Timeline,					// タイムライン
			Search,						// 検索
			Snapshot_Prepare,			// スナップショットデータ準備
			Snapshot,					// スナップショット
			ItemDetail,					// アイテム詳細
			EnemyDetail_Prepare,		// 敵詳細データ準備
			EnemyDetail,				// 敵詳細

			Num,
		}

		/// <summary>
		/// Number of nested timeline lists. Level 0 is the player's timeline, and each deeper level
		/// shows the sub events of a row picked one level up. The drill and BACK code keep
		/// currentLevel_ between 0 and 2.
		/// </summary>
		private const int TIMELINE_LIST_LEVEL_MAX = 3;		// タイムラインリストのレベルの数
		/// <summary>
		/// Slide duration in units of one sixtieth of a second. ProcMove adds 60 * deltaTime to the
		/// counter on each frame, so 30 units take about half a second at any frame rate.
		/// </summary>
		private const int TIMELINE_LIST_MOVE_TIME = 30;		// タイムラインリストの移動時間

		/// <summary>
		/// Steps of the Edit state, held in step_. SELECT waits for a row tap, CONFIRM waits on the
		/// unfollow dialog, and EXECUTE waits for the context's network call before it removes the
		/// row and returns to SELECT.
		/// </summary>
		private const int STEP_EDIT_SELECT = 0;				// 編集 リスト選択
		private const int STEP_EDIT_CONFIRM = 1;			// 編集 解除確認
		private const int STEP_EDIT_EXECUTE = 2;			// 編集 実行

		/// <summary>
		/// Steps of the FollowList state. The add-slot button leads to ADD_SLOT_CONFIRM when gold
		/// is at least 100 and to BUY_GOLD_CONFIRM otherwise, and every branch ends back at SELECT.
		/// </summary>
		private const int STEP_FOLLOW_LIST_SELECT = 0;					// フォローリスト リスト選択
		private const int STEP_FOLLOW_LIST_BUY_GOLD_CONFIRM = 1;		// フォローリスト ゴールド購入確認
		private const int STEP_FOLLOW_LIST_BUY_GOLD_EXECUTE = 2;		// フォローリスト ゴールド購入実行
		private const int STEP_FOLLOW_LIST_ADD_SLOT_CONFIRM = 3;		// フォローリスト スロット増設確認
		private const int STEP_FOLLOW_LIST_ADD_SLOT_EXECUTE = 4;		// フォローリスト スロット増設実行
		private const int STEP_FOLLOW_LIST_ADD_SLOT_NOTIFY = 5;			// フォローリスト スロット増設通知

		/// <summary>
		/// Any Timeline step other than SELECT means the stamp list is on screen, as
		/// IsStampListViewing reports. In those steps the timeline lists are hidden and take no
		/// taps, and BACK steps back one stage at a time.
		/// </summary>
		private const int STEP_TIMELINE_SELECT = 0;					// タイムライン リスト選択
		private const int STEP_TIMELINE_SELECT_STAMP = 1;			// タイムライン スタンプ選択
		private const int STEP_TIMELINE_SEND_STAMP_CONFIRM = 2;		// タイムライン スタンプ送信確認
		private const int STEP_TIMELINE_SEND_STAMP_EXECUTE = 3;		// タイムライン スタンプ送信実行

		/// <summary>
		/// Size given to the FixedSizeQueue in selectItemIDs_. The duplicate check in
		/// SetupTimelineListDisp only looks at the queue's last entry.
		/// </summary>
		private const int TOUCH_ITEM_ID_KEEP_SIZE = 1;	// 作成中のタイムラインのイベントIDを保持する要素数

		/// <summary>
		/// バナー
		/// </summary>
		private FollowBanner banner_;

		/// <summary>
		/// フォローリスト
		/// </summary>
		private FollowStockList followList_;

		/// <summary>
		/// フォロワーリスト
		/// </summary>
		private FollowStockList followerList_;

		/// <summary>
		/// 編集リスト
		/// </summary>
		private FollowStockList editList_;

		/// <summary>
		/// タイムラインリスト
		/// </summary>
		private TimelineList[] timelineLists_;

		/// <summary>
		/// 検索
		/// </summary>
		private FollowSearch search_;

		/// <summary>
		/// 検索リスト
		/// </summary>
		private FollowStockList searchList_;

		/// <summary>
		/// スタンプリスト
		/// </summary>
		private TimelineStampList stampList_;

		/// <summary>
		/// スナップショット表示
		/// </summary>
		private TimelineSnapshotDisplay snapshot_;

		/// <summary>
		/// アイテム詳細表示
		/// </summary>
		private TimelineItemDisplay itemDisp_;

		/// <summary>
		/// 敵詳細表示
		/// </summary>
		private TimelineEnemyDisplay enemyDisp_;

		/// <summary>
		/// 背景
		/// </summary>
		private CommonBg bg_;

		/// <summary>
		/// ダイアログウィンドウ
		/// </summary>
		private DialogWindow dlgWin_;

		/// <summary>
		/// フォロー処理
		/// </summary>
		private FollowProcess followProc_;

		/// <summary>
		/// テキストタグパーサ
		/// </summary>
		private TextTagParser parser_;

		/// <summary>
		/// キーボード
		/// </summary>
		private UIKeyboard keyboard_;

		/// <summary>
		/// フォローリストのスクロール情報
		/// </summary>
		private ScrollInfo followScrollInfo_;

		/// <summary>
		/// フォロワーリストのスクロール情報
		/// </summary>
		private ScrollInfo followerScrollInfo_;

		/// <summary>
		/// 編集リストのスクロール情報
		/// </summary>
		private ScrollInfo editScrollInfo_;

		/// <summary>
		/// タイムラインリストレベルごとのスクロール情報
		/// </summary>
		private ScrollInfo[] timelineScrollInfoes_;

		/// <summary>
		/// 検索リストのスクロール情報
		/// </summary>
		private ScrollInfo searchScrollInfo_;

		/// <summary>
		/// スタンプリストのスクロール情報
		/// </summary>
		private ScrollInfo stampScrollInfo_;

		/// <summary>
		/// リプレイ中にタイムラインリストの最新に到達したことを判定するのに使うスクロール情報
		/// </summary>
		private ScrollInfo timelineScrollInfoForRefresh_;

		/// <summary>
		/// Master visibility flag. Each Setup*Disp method ANDs it with its own viewing check, so
		/// false hides every widget, including the background and the dialog window.
		/// </summary>
		private bool isDisp_;			// 表示中？
		/// <summary>
		/// Master input flag. While it is false Update skips ProcOperate, and SetOperate clears the
		/// touch state of every scroll info.
		/// </summary>
		private bool isOperate_;		// 操作中？

		/// <summary>
		/// Only ChangeState changes this field, and it also zeroes step_ and subStep_.
		/// </summary>
		private State state_;				// 状態
		/// <summary>
		/// Pending state set by SetNextState while the frame runs. Update applies it after all
		/// processing, so several requests in one frame resolve to the last one.
		/// </summary>
		private State nextState_;			// 次の状態
		/// <summary>
		/// State that BACK returns to from Snapshot. It is recorded just before each switch into
		/// Snapshot or Snapshot_Prepare.
		/// </summary>
		private State prevStateForSnapshot_;					// スナップショット表示の遷移元の状態
		/// <summary>
		/// State that BACK returns to from ItemDetail. The timeline's icon taps and the snapshot's
		/// equipment buttons record it before they switch.
		/// </summary>
		private State prevStateForItemDetail_;					// アイテム詳細表示の遷移元の状態
		/// <summary>
		/// Direction of the pending change: true for drill-down moves and false for BACK. Update
		/// uses it to decide whether the timeline level resets, and clears it after each applied
		/// change.
		/// </summary>
		private bool isNextStateForward_;						// 次が前進した状態か

		/// <summary>
		/// Step inside the current state, read against that state's STEP_ constants. The two
		/// prepare states use 0 for start, 1 for waiting and 10 for done.
		/// </summary>
		private int step_;				// 状態内の進行状況
		/// <summary>
		/// Sub step inside a step, used by the dialog and request steps. ChangeStep and ChangeState
		/// reset it to 0, and ChangeSubStep moves it forward.
		/// </summary>
		private int subStep_;			// 状態内の進行状況 内の進行状況

		/// <summary>
		/// Read by SetupDialogWindowDisp and passed to the dialog window as its conceal flag.
		/// </summary>
		private bool isDlgWinConceal_;	// ダイアログウィンドウを隠す？

		/// <summary>
		/// Level-0 entry whose sub events levels 1 and 2 display. It is set when the player drills
		/// down from level 0 and cleared by ResetLevelAndMove.
		/// </summary>
		private TimelineData rootTlData_;						// タイムラインリストの一番上のデータ
		/// <summary>
		/// Row indexes picked at level 1 and above, below rootTlData_. Entry k is the row picked at
		/// level k+1, so level 2 needs one entry and level 1 needs none.
		/// </summary>
		private List<int> descendIndexes_;						// タイムラインリストの下書きのインデックスの履歴
		private TimelineData newestTlData_;						// タイムラインリストの一番上の客データ
		/// <summary>
		/// Level-0 entry count seen on the previous frame. When the count changes, the level-0
		/// scroll position moves by one row height per entry of difference.
		/// </summary>
		private int prevTopTimelineNum_;						// 一つ前のタイムラインの手紙数
		
		/// <summary>
		/// 0 means idle, and a reload or page request may start. 1 means a request is waiting for
		/// its reply. Both callbacks of each request set it back to 0.
		/// </summary>
		private int timelineQueryStep_;							// タイムラインの取得の進行状況
		/// <summary>
		/// Player whose timeline the pending reload asked for. The reply handler compares it with
		/// the context that is current when the reply arrives.
		/// </summary>
		private string timelineQueryPlayerID_;					// タイムラインの取得中のプレイヤーID
		/// <summary>
		/// Scratch container that a reload reply is parsed into before it is copied into level 0
		/// and into the cache.
		/// </summary>
		private TimelineContainer queryTimelines_;				// タイムライン取得中の客

		/// <summary>
		/// Search text at the moment the keyboard opened. SetupSearchDisp writes it back into the
		/// search box when input is cancelled.
		/// </summary>
		private string keepName_ = string.Empty;		// キーボード中断の時用に検索名を保持しておく
		/// <summary>
		/// Navigation stack. Init fills index 0 with the local player's follow context, and
		/// TransToNew drops every entry above contextIndex_ before it pushes.
		/// </summary>
		private List<FollowStockContext> contexts_;		// 遷移を管理するスタック
		/// <summary>
		/// Current entry of contexts_. TransToPrev lowers it without removing entries, so an entry
		/// above stays until TransToNew or Term releases it.
		/// </summary>
		private int contextIndex_;						// スタックのインデックス
		/// <summary>
		/// Target of the pending unfollow or stamp send. It is set when the confirm dialog opens
		/// and read in the matching execute step.
		/// </summary>
		private string selectPlayerID_;					// 選択プレイヤーID
		/// <summary>
		/// Player whose snapshot is shown. Snapshot_Prepare replaces it with the record built from
		/// the fetched snapshot.
		/// </summary>
		private PlayerData selectPlayer_;				// 選択プレイヤーデータ
		/// <summary>
		/// Snapshot key to request. When it is null or empty, Snapshot_Prepare asks for the
		/// player's latest snapshot by player ID instead.
		/// </summary>
		private string selectSnapshotKey_;				// 選択プレイヤーのスナップショットのキー
		private EquipmentData selectEquip_;				// スナップショットから飛んだアイテム詳細のアイテム
		private EnemyData selectEnemy_;					// 図鑑データから飛んだ敵詳細の敵
		/// <summary>
		/// Enemy whose asset bundle is loaded for EnemyDetail. The previous bundle is unloaded
		/// before a new ID is stored here.
		/// </summary>
		private string loadEnemyID_;					// ロードする敵の敵ID
		private string selectStampID_;					// スタンプ送信確認で選択したスタンプのスタンプID
		/// <summary>
		/// Last name sent to search. Entering the identical name again does not start a new query.
		/// </summary>
		private string lastSearchName_;					// 前回の検索で使用したプレイヤー名
		/// <summary>
		/// Product chosen in the buy-gold dialog, passed to Purchase in the execute step.
		/// </summary>
		private string productID_;						// 購入で選択したプロダクトのID

		/// <summary>
		/// Level that takes input. It changes by one at once on a drill-down or on BACK, while
		/// dispLevel_ slides toward it.
		/// </summary>
		private int currentLevel_;				// 現在の一番孫寄りのタイムラインリストのレベル
		/// <summary>
		/// Fractional level shown on screen. List i is drawn at x = width * (i - dispLevel_), so
		/// 0.5 places levels 0 and 1 half a screen to either side.
		/// </summary>
		private float dispLevel_;				// 表示されている一番孫寄りのタイムラインリストのレベル
		/// <summary>
		/// 0 while the lists are at rest and 1 while they slide toward moveEndLevel_.
		/// </summary>
		private int moveStep_;					// タイムラインリストの移動の進行状況
		/// <summary>
		/// Time since StartMove, in units of one sixtieth of a second.
		/// </summary>
		private float moveCount_;				// タイムラインリストの移動用カウンタ
		private float moveStartLevel_;			// タイムラインリスト移動の開始時のレベル
		private float moveEndLevel_;			// タイムラインリスト移動の終了時のレベル
		/// <summary>
		/// Timeline events tapped at any level that did not drill down further. GetSelectItemIDs
		/// exposes this queue to callers.
		/// </summary>
		private FollowUty.FixedSizeQueue<TimelineEventInfo> selectItemIDs_;	// タイムラインリストで選択したイベントID

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FollowScene()
		{
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			// Touch-driven scrolling runs first, so this frame's list positions and scroll limits
			// reflect the latest input.
			if (isOperate_)
			{
				ProcOperate();
			}

			// Only the current context is ticked. A lower entry stays idle until TransToPrev makes
			// it current and restarts its fetch.
			if (contexts_ != null)
			{
				if (0 <= contextIndex_ && contextIndex_ < contexts_.Count && contexts_[contextIndex_] != null)
				{
					contexts_[contextIndex_].Update();
				}
			}

			// ProcState and the tap handlers inside SetupDisp may both call SetNextState. The
			// change waits until the end of Update, so every step of this frame still sees the old
			// state_.
			ProcState();
			ProcFollow();
			SetupDisp();
			SetupManualPopup();

			// The level-0 fetch runs after the display pass, so it reads the scroll position set
			// on this frame.
			ProcQuery();

			// Apply the pending change. The timeline level resets when Timeline is entered going
			// forward or left going back. Returning to Timeline from Snapshot, or moving forward
			// out of it, keeps the level and highlights, so the user lands on the same nested
			// list.
			if (nextState_ != state_)
			{
				State prev = state_;
				ChangeState(nextState_);

				if (isNextStateForward_)
				{
					if (nextState_ == State.Timeline)
					{
						// 状態が変化した時に遷移元がタイムラインじゃなくて、
						// 遷移先がタイムラインの時は、タイムラインリストのレベルをリセット
						SetCurrentLevel(0);
						SetDispLevel(0.0f);

						for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
						{
							// 強調されている手紙インデックスをリセット
							timelineLists_[i].ResetHighlightItemIndex();
						}
					}
				}
				else
				{
					if (prev == State.Timeline)
					{
						// 状態が変化した時に遷移元はタイムラインで、
						// 遷移先がタイムラインじゃない時は、タイムラインリストのレベルをリセット
						SetCurrentLevel(0);
						SetDispLevel(0.0f);

						for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
						{
							// 強調されている手紙インデックスをリセット
							timelineLists_[i].ResetHighlightItemIndex();
						}
					}
				}

				isNextStateForward_ = false;
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init()
		{
			// スクロール情報を作成
			{
				// The scroll infos must exist before SetOperate(false) below, which resets the
				// touch state of each of them.
				followScrollInfo_ = new ScrollInfo();
				Debug.Assert(followScrollInfo_ != null);

				followerScrollInfo_ = new ScrollInfo();
				Debug.Assert(followerScrollInfo_ != null);

				editScrollInfo_ = new ScrollInfo();
				Debug.Assert(editScrollInfo_ != null);

				timelineScrollInfoes_ = new ScrollInfo[TIMELINE_LIST_LEVEL_MAX];
				Debug.Assert(timelineScrollInfoes_ != null);

				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
				{
					timelineScrollInfoes_[i] = new ScrollInfo();
					Debug.Assert(timelineScrollInfoes_[i] != null);
				}

				searchScrollInfo_ = new ScrollInfo();
				Debug.Assert(searchScrollInfo_ != null);

				stampScrollInfo_ = new ScrollInfo();
				Debug.Assert(stampScrollInfo_ != null);

				timelineScrollInfoForRefresh_ = new ScrollInfo();
				Debug.Assert(timelineScrollInfoForRefresh_ != null);
				// Only the refresh tracker is set up for pull-down. It follows the drag that
				// reloads level 0 when that list sits at its scroll limit.
				timelineScrollInfoForRefresh_.SetPullDown(true, true);
			}

			// The widgets are created before the first context, because CreateFollowContext clears
			// followList_ and followerList_ and attaches them to the context.
			CreateBanner();
			CreateFollowList();
			CreateFollowerList();
			CreateEditList();
			CreateTimelineList();
			CreateSearch();
			CreateSearchList();
			CreateStampList();
			CreateSnapshotDisplay();
			CreateItemDisplay();
			CreateEnemyDisplay();
			CreateBg();
			CreateDialogWindow();
			CreateFollowProcess();
			CreateTagParser();

			// コンテキストを作成
			{
				contexts_ = new List<FollowStockContext>();
				Debug.Assert(contexts_ != null);
				contextIndex_ = 0;

				// The root context is the local player's follow list, and its fetch starts at
				// once.
				contexts_.Add(CreateFollowContext(GameSave.PlayerID));
			}

			keyboard_ = null;

			// 遷移先データ類を初期化
			selectPlayerID_ = null;
			selectPlayer_ = null;
			selectSnapshotKey_ = null;
			selectEquip_ = null;
			selectEnemy_ = null;
			loadEnemyID_ = null;
			selectStampID_ = null;
			lastSearchName_ = null;
			productID_ = null;

			SetCurrentLevel(0);
			SetDispLevel(0.0f);

			// The scene starts hidden, with its UI disabled and no input. Callers turn these on
			// later through SetUIEnable, SetDisp and SetOperate.
			SetUIEnable(false);
			SetDisp(false);
			SetOperate(false);
			// ChangeState followed by SetNextState with the same value, so Update finds no pending
			// change on its first frame.
			ChangeState(State.FollowList);
			SetNextState(state_, false);

			prevStateForSnapshot_ = state_;
			prevStateForItemDetail_ = state_;

			isDlgWinConceal_ = false;

			// Each timeline scroll info, and the refresh tracker, is given its list's current
			// limit rect before the first frame.
			SetupAndApplyTimelineScrollLimitAll();
			SetupAndApplyTimelineScrollLimitForRefresh();
			SetupDisp();
			
			// Created last. SetupTimelineListDisp reads it whenever a timeline row is tapped, so
			// Update must not run before Init.
			selectItemIDs_ = new FollowUty.FixedSizeQueue<TimelineEventInfo>(TOUCH_ITEM_ID_KEEP_SIZE);
		}

		/// <summary>
		/// 解放
		/// </summary>
		public void Term()
		{
			// An open keyboard is closed before the contexts are dropped.
			if (keyboard_ != null)
			{
				keyboard_.Terminate();
				keyboard_ = null;
			}

			// コンテキストを解放
			while (contexts_.Count > 0)
			{
				// Contexts are released from the top of the stack down, each through PreDestroy.
				contexts_[contexts_.Count - 1].PreDestroy();
				contexts_.RemoveAt(contexts_.Count - 1);
			}

			contexts_ = null;

			// The widgets are released in the reverse order of Init's Create calls, and the scroll
			// infos after them, also in reverse order.
			DestroyTagParser();
			DestroyFollowProcess();
			DestroyDialogWindow();
			DestroyBg();
			DestroyEnemyDisplay();
			DestroyItemDisplay();
			DestroySnapshotDisplay();
			DestroyStampList();
			DestroySearchList();
			DestroySearch();
			DestroyTimelineList();
			DestroyEditList();
			DestroyFollowerList();
			DestroyFollowList();
			DestroyBanner();

			// スクロール情報を解放
			{
				if (timelineScrollInfoForRefresh_ != null)
				{
					timelineScrollInfoForRefresh_.PreDestroy();
					timelineScrollInfoForRefresh_ = null;
				}

				if (stampScrollInfo_ != null)
				{
					stampScrollInfo_.PreDestroy();
					stampScrollInfo_ = null;
				}

				if (searchScrollInfo_ != null)
				{
					searchScrollInfo_.PreDestroy();
					searchScrollInfo_ = null;
				}

				if (timelineScrollInfoes_ != null)
				{
					for (int i = TIMELINE_LIST_LEVEL_MAX - 1; i >= 0; i--)
					{
						if (timelineScrollInfoes_[i] != null)
						{
							timelineScrollInfoes_[i].PreDestroy();
							timelineScrollInfoes_[i] = null;
						}
					}

					timelineScrollInfoes_ = null;
				}

				if (editScrollInfo_ != null)
				{
					editScrollInfo_.PreDestroy();
					editScrollInfo_ = null;
				}

				if (followerScrollInfo_ != null)
				{
					followerScrollInfo_.PreDestroy();
					followerScrollInfo_ = null;
				}

				if (followScrollInfo_ != null)
				{
					followScrollInfo_.PreDestroy();
					followScrollInfo_ = null;
				}
			}
		}

		/// <summary>
		/// UI可否を設定
		/// </summary>
		/// <param name="isUIEnable">UI可否を設定</param>
		public void SetUIEnable(bool isUIEnable)
		{
			if (banner_ != null)
			{
				banner_.SetUIEnable(isUIEnable);
			}

			if (followList_ != null)
			{
				followList_.SetUIEnable(isUIEnable);
			}

			if (followerList_ != null)
			{
				followerList_.SetUIEnable(isUIEnable);
			}

			if (editList_ != null)
			{
				editList_.SetUIEnable(isUIEnable);
			}

			if (timelineLists_ != null)
			{
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
				{
					if (timelineLists_[i] != null)
					{
						// Only the level that takes input gets its UI enabled. The other timeline
						// levels stay disabled even while they are visible during a slide.
						timelineLists_[i].SetUIEnable(isUIEnable && (i == currentLevel_));
					}
				}
			}

			if (search_ != null)
			{
				search_.SetUIEnable(isUIEnable);
			}

			if (searchList_ != null)
			{
				searchList_.SetUIEnable(isUIEnable);
			}

			if (stampList_ != null)
			{
				stampList_.SetUIEnable(isUIEnable);
			}

			if (snapshot_ != null)
			{
				snapshot_.SetUIEnable(isUIEnable);
			}

			if (itemDisp_ != null)
			{
				itemDisp_.SetUIEnable(isUIEnable);
			}

			if (enemyDisp_ != null)
			{
				enemyDisp_.SetUIEnable(isUIEnable);
			}

			if (bg_ != null)
			{
				bg_.SetUIEnable(isUIEnable);
			}

			if (dlgWin_ != null)
			{
				dlgWin_.SetUIEnable(isUIEnable);
			}
		}

		/// <summary>
		/// 表示を設定
		/// </summary>
		/// <param name="isDisp">表示</param>
		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示を設定
		/// </summary>
		/// <param name="isDisp">表示</param>
		/// <param name="isImmediately">即時反映</param>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			// Stores the master flag and pushes it to each widget, ANDed with that widget's
			// viewing check. isImmediately is passed through unchanged.
			isDisp_ = isDisp;

			if (banner_ != null)
			{
				banner_.SetDisp(isDisp_ && IsBannerViewing(), isImmediately);
			}

			if (followList_ != null)
			{
				followList_.SetDisp(isDisp_ && IsFollowListViewing(), isImmediately);
			}

			if (followerList_ != null)
			{
				followerList_.SetDisp(isDisp_ && IsFollowerListViewing(), isImmediately);
			}

			if (editList_ != null)
			{
				editList_.SetDisp(isDisp_ && IsEditListViewing(), isImmediately);
			}

			if (timelineLists_ != null)
			{
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
				{
					if (timelineLists_[i] != null)
					{
						// Here only currentLevel_ is shown. SetupTimelineListDisp widens this to
						// the neighbouring levels while a slide runs.
						timelineLists_[i].SetDisp(isDisp_ && IsTimelineListViewing() && (i == currentLevel_), isImmediately);
					}
				}
			}

			if (search_ != null)
			{
				search_.SetDisp(isDisp_ && IsSearchViewing(), isImmediately);
			}

			if (searchList_ != null)
			{
				searchList_.SetDisp(isDisp_ && IsSearchListViewing(), isImmediately);
			}

			if (stampList_ != null)
			{
				stampList_.SetDisp(isDisp_ && IsStampListViewing(), isImmediately);
			}

			if (snapshot_ != null)
			{
				// The snapshot widget is also shown during Snapshot_Prepare, and the enemy widget
				// during EnemyDetail_Prepare, while their data loads.
				snapshot_.SetDisp(isDisp_ && (IsSnapshotViewing() || IsSnapshotPrepareViewing()), isImmediately);
			}

			if (itemDisp_ != null)
			{
				itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing(), isImmediately);
			}

			if (enemyDisp_ != null)
			{
				enemyDisp_.SetDisp(isDisp_ && (IsEnemyDetailViewing() || IsEnemyDetailPrepareViewing()), isImmediately);
			}

			if (bg_ != null)
			{
				// The background and the dialog window follow only the master flag.
				bg_.SetDisp(isDisp_, isImmediately);
			}

			if (dlgWin_ != null)
			{
				dlgWin_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// 操作を設定
		/// </summary>
		/// <param name="isOperate">操作</param>
		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
			// When input is turned off, or a covering widget is being touched, every list's touch
			// state is cleared, so a drag that started earlier is dropped rather than resumed.
			if (!isOperate_ || IsStockListCovererOperating())
			{
				followScrollInfo_.ResetTouchState();
				followerScrollInfo_.ResetTouchState();
				editScrollInfo_.ResetTouchState();

				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
				{
					timelineScrollInfoes_[i].ResetTouchState();
				}

				searchScrollInfo_.ResetTouchState();

				timelineScrollInfoForRefresh_.ResetTouchState();
			}
			// The stamp list has its own, narrower coverer check, because the stamp list is itself
			// one of the coverers of the other lists.
			if (!isOperate_ || IsStampListCovererOperating())
			{
				stampScrollInfo_.ResetTouchState();
			}
		}

		/// <summary>
		/// ホームメニューに対するコマンドを実行
		/// </summary>
		/// <param name="id">ボタンID</param>
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			// BACK unwinds the innermost thing first, in this order: a running follow process, the
			// unfollow confirm dialog, the stamp steps, the snapshot's ranking page, the snapshot,
			// item or enemy detail, a deeper timeline level, and finally the context stack.
			if (id == HomeNaviBar.BTN_ID.BACK)
			{
				if (followProc_.IsFollowProcess())
				{
					followProc_.CancelFollowProcess();
				}
				else if (state_ == State.Edit && step_ == STEP_EDIT_CONFIRM)
				{
					// The tapped row, its highlight and the dialog are cleared, so the edit list
					// returns to plain selection.
					editList_.ResetAllButton();
					editList_.ResetDecide();
					editList_.ResetHighlightItemIndex();
					dlgWin_.CancelDialog();

					ChangeStep(STEP_EDIT_SELECT);
				}
				else if (state_ == State.Timeline && step_ != STEP_TIMELINE_SELECT)
				{
					// The stamp steps go back one step each. BACK during SEND_STAMP_EXECUTE
					// matches neither branch and does nothing while the request runs.
					if (step_ == STEP_TIMELINE_SELECT_STAMP)
					{
						ChangeStep(STEP_TIMELINE_SELECT);
					}
					else if (step_ == STEP_TIMELINE_SEND_STAMP_CONFIRM)
					{
						dlgWin_.CancelDialog();
						stampList_.ResetHighlightItemIndex();
						ChangeStep(STEP_TIMELINE_SELECT_STAMP);
					}
				}
				else if (state_ == State.Snapshot)
				{
					// On the ranking page BACK only returns to the snapshot page, and a second
					// BACK leaves the snapshot.
					if (snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking)
					{
						snapshot_.ChangeState(TimelineSnapshotDisplay.State.Snapshot);
					}
					else
					{
						SetNextState(prevStateForSnapshot_, false);
					}
				}
				else if (state_ == State.ItemDetail)
				{
					SetNextState(prevStateForItemDetail_, false);
				}
				else if (state_ == State.EnemyDetail)
				{
					// Enemy detail is entered only from a timeline icon tap, so BACK goes to
					// Timeline.
					SetNextState(State.Timeline, false);
				}
				else if (GetCurrentContext().GetMode() == FollowStockContext.Mode.Timeline && currentLevel_ > 0)
				{
					// Step up one level and slide back. Going from level 2 to 1 trims the history
					// to 0 indexes, because level 1 needs only rootTlData_. Going to level 0
					// leaves the history as is, because the next drill from level 0 clears it.
					currentLevel_--;
					StartMove(currentLevel_);

					// 現在のレベルから一つ外れるので、履歴の現在レベル以下を削る
					if (currentLevel_ > 0)
					{
						int currentDescendIdxCount = descendIndexes_.Count;
						int newDescendIdxCount = currentLevel_ - 1;
						if (currentDescendIdxCount > newDescendIdxCount)
						{
							descendIndexes_.RemoveRange(newDescendIdxCount, (currentDescendIdxCount - newDescendIdxCount));
						}
					}
				}
				else
				{
					// At level 0, or outside the timeline, BACK pops the context stack. At the
					// root TransToPrev does nothing, and the state below is chosen again from the
					// root context's mode.
					dlgWin_.CancelDialog();
					TransToPrev();

					// The state follows the mode of the context that is now current. A follow
					// context remembers whether its follower tab was open.
					switch (GetCurrentContext().GetMode())
					{
						case FollowStockContext.Mode.Follow:
						default:
							{
								if (GetCurrentContext().IsSubListViewing())
								{
									SetNextState(State.FollowerList, false);
								}
								else
								{
									SetNextState(State.FollowList, false);
								}
							}
							break;

						case FollowStockContext.Mode.Edit:
							{
								SetNextState(State.Edit, false);
							}
							break;

						case FollowStockContext.Mode.Timeline:
							{
								SetNextState(State.Timeline, false);
							}
							break;

						case FollowStockContext.Mode.Search:
							{
								SetNextState(State.Search, false);
							}
							break;
					}
				}
			}
			else if (id == HomeNaviBar.BTN_ID.EDIT)
			{
				// Edit pushes a new context. Its list is filled from the current context's players
				// when that context is a follow list.
				dlgWin_.CancelDialog();

				TransToNew(CreateEditContext(GetCurrentContext()));
				SetNextState(State.Edit, true);
			}
			else if (id == HomeNaviBar.BTN_ID.FOLLOW_LIST)
			{
				dlgWin_.CancelDialog();

				// Opens the follow list of the current context's player as a new stack entry.
				TransToNew(CreateFollowContext(GetCurrentContext().GetPlayerData()));
				SetNextState(State.FollowList, true);
			}
			else if (id == HomeNaviBar.BTN_ID.FOLLOW)
			{
				// Starts following only when no follow process is running. In Snapshot the target
				// is the snapshot's player, and otherwise it is the current context's player.
				if (!followProc_.IsFollowProcess())
				{
					followProc_.SetDialogWindow(dlgWin_);
					followProc_.SetPlayer(IsSnapshotViewing() ? selectPlayer_ : GetCurrentContext().GetPlayerData());
					followProc_.StartFollowProcess();
				}
			}
		}

		/// <summary>
		/// アバターモデルを作り直す
		/// </summary>
		public void DoRefreshAvatarModel()
		{
			if (snapshot_ != null)
			{
				snapshot_.Refresh();
			}
		}

		/// <summary>
		/// アバターモデルを変更監視対象にセットアップする
		/// </summary>
		public void ObserveAvatarModel()
		{
			if (snapshot_ != null)
			{
				snapshot_.ObserveAvatarModel();
			}
		}

		/// <summary>
		/// リストをセットアップ
		/// </summary>
		public void SetupList()
		{
			if (followList_ != null)
			{
				followList_.SetupList();
			}

			if (followerList_ != null)
			{
				followerList_.SetupList();
			}

			if (editList_ != null)
			{
				editList_.SetupList();
			}

			if (searchList_ != null)
			{
				searchList_.SetupList();
			}
		}

		/// <summary>
		/// フォローリストをセットアップ
		/// </summary>
		/// <param name="followData">フォロワーリストのデータ</param>
		/// <param name="isMyself">プレイヤー自身のフォローリストかどうか</param>
		public void SetupFollowList(IDictionary<string, object> followData, bool isMyself = false)
		{
			if (followList_ != null)
			{
				// For the local player the loaded IDs are also copied into FollowData's following
				// set.
				followList_.SetupFollowList(followData, isMyself);
				if (isMyself)
				{
					FollowData.Follow.SetupFollowings(followList_.GetPlayerIDs());
				}
			}
		}

		/// <summary>
		/// フォロワーリストをセットアップ
		/// </summary>
		/// <param name="followerData">フォロワーリストのデータ</param>
		/// <param name="isMyself">プレイヤー自身のフロワーリストかどうか</param>
		public void SetupFollowerList(IDictionary<string, object> followerData, bool isMyself = false)
		{
			if (followerList_ != null)
			{
				// isMyself is not forwarded to the follower list. It only decides whether
				// FollowData's follower set is updated.
				followerList_.SetupFollowList(followerData, false);
				if (isMyself)
				{
					FollowData.Follow.SetupFollowers(followerList_.GetPlayerIDs());
				}
			}
		}

		/// <summary>
		/// 自分のコンテキスト？
		/// </summary>
		/// <returns>true=自分のコンテキスト、false=そうじゃない</returns>
		public bool IsTopContext()
		{
			// True at the bottom of the stack, which Init fills with the local player's follow
			// context.
			return (contextIndex_ == 0);
		}

		/// <summary>
		/// 自分のコンテキスト？
		/// </summary>
		/// <returns>true=自分のコンテキスト、false=そうじゃない</returns>
		public bool IsMyContext()
		{
			// Compares by player ID, so a deeper context that shows the local player also counts.
			return (GetCurrentContext().GetPlayerID() == GameSave.PlayerID);
		}

		/// <summary>
		/// コンテキストのプレイヤーはフォローしてる？
		/// </summary>
		/// <returns>true=してる、false=してない</returns>
		public bool IsContextPlayerFollowing()
		{
			return FollowUty.IsPlayerFollowing(GetCurrentContext().GetPlayerData());
		}

		/// <summary>
		/// コンテキストのプレイヤーはフォローできる？
		/// </summary>
		/// <returns>true=できる、false=できない</returns>
		public bool IsContextPlayerFollowable()
		{
			// The follow process must allow setting a follow, and the player must be followable.
			// If either check fails, the result is false.
			if (followProc_ != null)
			{
				if (followProc_.IsFollowSettable())
				{
					return FollowUty.IsPlayerFollowable(GetCurrentContext().GetPlayerData());
				}
			}

			return false;
		}

		/// <summary>
		/// コンテキストのプレイヤーを含んだフォロー処理中？
		/// </summary>
		/// <returns>true=フォロー処理中、false=してない</returns>
		public bool IsContextPlayerFollowProcess()
		{
			if (followProc_ != null)
			{
				return followProc_.IsFollowProcess();
			}

			return false;
		}

		/// <summary>
		/// コンテキストのプレイヤーに対するスタンプ送信処理中？
		/// </summary>
		/// <returns>true=スタンプ送信中、false=してない</returns>
		public bool IsContextPlayerSendStampProcess()
		{
			// Same condition as IsStampListViewing: any Timeline step past SELECT.
			return (state_ == State.Timeline && step_ != STEP_TIMELINE_SELECT);
		}

		/// <summary>
		/// スナップショットのプレイヤーはフォローしてる？
		/// </summary>
		/// <returns>true=してる、false=してない</returns>
		public bool IsSnapshotPlayerFollowing()
		{
			if (selectPlayer_ != null)
			{
				return FollowUty.IsPlayerFollowing(selectPlayer_);
			}

			return false;
		}

		/// <summary>
		/// スナップショットのプレイヤーはフォローできる？
		/// </summary>
		/// <returns>true=できる、false=できない</returns>
		public bool IsSnapshotPlayerFollowable()
		{
			if (selectPlayer_ != null)
			{
				if (followProc_ != null)
				{
					if (followProc_.IsFollowSettable())
					{
						return FollowUty.IsPlayerFollowable(selectPlayer_);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// 操作の更新
		/// </summary>
		private void ProcOperate()
		{
			// Each visible list's scroll info either takes this frame's touch input or, when a
			// covering widget is active, drops its touch state.
			if (IsFollowListViewing())
			{
				if (!isOperate_ || IsStockListCovererOperating())
				{
					followScrollInfo_.ResetTouchState();
				}
				else
				{
					followScrollInfo_.Update();
				}
			}

			if (IsFollowerListViewing())
			{
				if (!isOperate_ || IsStockListCovererOperating())
				{
					followerScrollInfo_.ResetTouchState();
				}
				else
				{
					followerScrollInfo_.Update();
				}
			}

			if (IsEditListViewing())
			{
				if (!isOperate_ || IsStockListCovererOperating())
				{
					editScrollInfo_.ResetTouchState();
				}
				else
				{
					editScrollInfo_.Update();
				}
			}

			if (IsTimelineListViewing())
			{
				if (!isOperate_ || IsStockListCovererOperating())
				{
					// Only the level that takes input scrolls, and the other levels keep their
					// stored positions.
					timelineScrollInfoes_[currentLevel_].ResetTouchState();
				}
				else
				{
					timelineScrollInfoes_[currentLevel_].Update();
				}

				// 0レベルの引っ張って更新用のスクロール情報
				if (currentLevel_ == 0)
				{
					// The refresh tracker follows a drag only while level 0 is at or past its
					// scroll limit's yMin. Anywhere else its touch state is cleared, so an
					// ordinary scroll does not start a reload.
					if (IsStockListCovererOperating())
					{
						timelineScrollInfoForRefresh_.ResetTouchState();
					}
					else
					{
						if (timelineLists_ != null && 
							timelineLists_[0] != null && 
							timelineLists_[0].GetScrollPos().y <= timelineLists_[0].GetScrollLimitRect().yMin)
						{
							timelineScrollInfoForRefresh_.Update();
						}
						else
						{
							timelineScrollInfoForRefresh_.ResetTouchState();
						}
					}
				}
			}

			if (IsSearchListViewing())
			{
				if (!isOperate_ || IsStockListCovererOperating())
				{
					searchScrollInfo_.ResetTouchState();
				}
				else
				{
					searchScrollInfo_.Update();
				}
			}

			if (IsStampListViewing())
			{
				if (!isOperate_ || IsStampListCovererOperating())
				{
					stampScrollInfo_.ResetTouchState();
				}
				else
				{
					stampScrollInfo_.Update();
				}
			}

			// Limits are set again after scrolling, so the positions are clamped to each list's
			// current content.
			if (IsTimelineListViewing())
			{
				// タイムラインリストのスクロールリミットを設定して反映する
				SetupAndApplyTimelineScrollLimit(currentLevel_);

				if (currentLevel_ == 0)
				{
					SetupAndApplyTimelineScrollLimitForRefresh();
				}
			}
		}
		
		/// <summary>
		/// クエリの更新
		/// </summary>
		private void ProcQuery()
		{
			// Drives two kinds of level-0 fetch, one at a time. A pull-down asks for the newest 20
			// entries, and paging asks for 20 more once the list is scrolled far enough. Step 1
			// blocks both kinds until a callback resets the step.
			switch (timelineQueryStep_)
			{
				case 0:
				{
					if (state_ == State.Timeline && currentLevel_ == 0)
					{
						if (timelineScrollInfoForRefresh_.IsPullDownDecide())
						{
							// The pull decision is consumed even when the context is busy, so a
							// pull made during a fetch is dropped rather than queued.
							timelineScrollInfoForRefresh_.ResetPullDownDecide();

							if (!GetCurrentContext().IsNetBusy())
							{
								string playerID = GetCurrentContext().GetPlayerID();
								int start = 0;
								int num = 20;

								Debug.Print("タイムライン取得(リロード) id:" + playerID + " start:" + start + " num:" + num);

								NetRequest request = NetRequestFactory.BuildGetTimelineRequest(playerID, start, num, false);
								// The reload is sent with Block set, unlike the paging request
								// below.
								request.Block = true;
								request.Callback += (response) =>
								{
									// The reply is parsed into the scratch container, not straight
									// into level 0. An empty reply therefore leaves the shown list
									// and the cache as they were.
									queryTimelines_.DeleteTimelineAll();
									TimelineDataHelper.ParseTimelineForFollow(
											queryTimelines_, playerID, response["timeline"] as IList, start, num);
									TimelineDataHelper.CompleteTimelinesForFollow(queryTimelines_, false);

									if (queryTimelines_.GetTimelineNum() > 0)
									{
										// The cache is stored under the ID captured when the
										// request was sent. Level 0 is replaced only if that
										// player's context is still current.
										FollowData.Follow.SetupPlayerTimelineCacheData(timelineQueryPlayerID_, queryTimelines_.GetTimelineList());

										if (GetCurrentContext().GetPlayerID() == timelineQueryPlayerID_)
										{
											TimelineContainer tlContainer = timelineLists_[0].GetTimelines();
											tlContainer.DeleteTimelineAll();
											tlContainer.AddTimelines(queryTimelines_.GetTimelineList(), false);
											// After the content is replaced, the scroll bar and
											// touch state are reset, and ResetLevelAndMove returns
											// to level 0 at the bottom.
											timelineLists_[0].ResetScrollBarButton();
											timelineScrollInfoes_[0].ResetTouchState();

											ResetLevelAndMove();
										}
									}

									// The step goes back to idle once the response is handled.
									// A failed fetch also returns it to idle, so later reloads
									// and page requests can still be made.
									timelineQueryStep_ = 0;
								};
								request.ErrorCallback += (response) =>
								{
									timelineQueryStep_ = 0;
								};
								NetServiceLocator.GetService().SendRequest(request);

								timelineQueryStep_ = 1;
								timelineQueryPlayerID_ = playerID;

								// break leaves the switch, so a reload sent on this frame skips
								// the paging check below.
								break;
							}
						}
					}

					// Paging applies only at level 0 of Timeline, and only while the container
					// does not report that it is at its maximum.
					if (state_ == State.Timeline && currentLevel_ == 0)
					{
						TimelineContainer tlContainer = timelineLists_[currentLevel_].GetTimelines();
						if (tlContainer != null && !tlContainer.IsTimelineMax())
						{
							Vector2 scrollPos = timelineLists_[currentLevel_].GetScrollPos();
							float y = scrollPos.y;
							// Paging is skipped while the scroll y is below minus five row
							// heights. With rows 100 high the threshold is -500, so y = -600 waits
							// and y = -400 may send a request.
							Vector2 dispSize = TimelineItem.GetSuitableDispSize();
							if (y < (-dispSize.y * 5.0f))
							{
								break;
							}

							if (!GetCurrentContext().IsNetBusy())
							{
								string playerID = GetCurrentContext().GetPlayerID();
								// The next page starts after the entries already held. With 40
								// held, the request asks for start 40 and num 20.
								int start = tlContainer.GetTimelineNum();
								int num = 20;

								Debug.Print("タイムライン取得(続き) id:" + playerID + " start:" + start + " num:" + num);

								NetRequest request = NetRequestFactory.BuildGetTimelineRequest(playerID, start, num, false);
								// The reply is parsed into the level-0 container captured at send
								// time, and the cache is then written with that container's whole
								// list.
								request.Callback += (response) =>
								{
									TimelineDataHelper.ParseTimelineForFollow(
											tlContainer, playerID, response["timeline"] as IList, start, num);
									TimelineDataHelper.CompleteTimelinesForFollow(tlContainer, false);
									timelineLists_[0].ResetScrollBarButton();
									timelineScrollInfoes_[0].ResetTouchState();

									FollowData.Follow.SetupPlayerTimelineCacheData(playerID, tlContainer.GetTimelineList());

									timelineQueryStep_ = 0;
								};
								request.ErrorCallback += (response) =>
								{
									timelineQueryStep_ = 0;
								};
								NetServiceLocator.GetService().SendRequest(request);

								timelineQueryStep_ = 1;

								break;
							}
						}
					}

					break;
				}

				case 1:		// 取得待ち
				{
					break;
				}
			}
		}

		/// <summary>
		/// クエリ中
		/// </summary>
		/// <returns>true=クエリ中である、false=クエリ中ではない</returns>
		private bool IsQuerying()
		{
			// SetupTimelineListDisp uses this to block timeline taps while a fetch is pending.
			return (timelineQueryStep_ != 0);
		}

		/// <summary>
		/// 表示を更新
		/// </summary>
		private void SetupDisp()
		{
			// The flag is cleared here. Any list scrolling during the passes below sets it again,
			// and SetupDialogWindowDisp, which runs last, passes the result on.
			isDlgWinConceal_ = false;

			SetupBannerDisp();
			SetupFollowListDisp();
			SetupFollowerListDisp();
			SetupEditListDisp();
			SetupTimelineListDisp();
			SetupSearchDisp();
			SetupSearchListDisp();
			SetupStampListDisp();
			SetupSnapshotDisplayDisp();
			SetupItemDisplayDisp();
			SetupEnemyDisplayDisp();
			SetupBgDisp();
			SetupDialogWindowDisp();
		}

		/// <summary>
		/// マニュアルハンドラを更新
		/// </summary>
		private void SetupManualPopup()
		{
			// Starts from empty values, so when hidden or in any other state the popup gets no
			// item ID. Only one of the three states below can be current, so at most one branch
			// fills the values.
			string itemID = null;
			object param = null;
			Vector3 pos = Vector3.zero;

			if (isDisp_)
			{
				if (snapshot_ != null && IsSnapshotViewing())
				{
					itemID = snapshot_.GetManualItemID();
					pos = snapshot_.GetManualPos();
					// Only the snapshot supplies an extra parameter, and item and enemy detail
					// leave param null.
					param = snapshot_.GetManualParam();
				}

				if (itemDisp_ != null && IsItemDetailViewing())
				{
					itemID = itemDisp_.GetManualItemID();
					pos = itemDisp_.GetManualPos();
				}

				if (enemyDisp_ != null && IsEnemyDetailViewing())
				{
					itemID = enemyDisp_.GetManualItemID();
					pos = enemyDisp_.GetManualPos();
				}
			}

			// The cast requires the current sequence to be a TownSeqObj.
			TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			seq.GetHomeScene().GetManualPopup().SetItemID(itemID);
			seq.GetHomeScene().GetManualPopup().SetPos(pos);
			seq.GetHomeScene().GetManualPopup().SetParam(param);
		}

		/// <summary>
		/// バナーを作成
		/// </summary>
		private void CreateBanner()
		{
			// Any existing banner is released first, so a second call does not leave the old one
			// alive. Every Create method here except CreateTagParser follows the same pattern.
			DestroyBanner();

			banner_ = new FollowBanner(null);
			Debug.Assert(banner_ != null);
		}

		/// <summary>
		/// バナーを解放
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
		/// バナーの表示を更新
		/// </summary>
		private void SetupBannerDisp()
		{
			// When hidden, the GameObject is deactivated and the method returns before it reads
			// any taps. The setup below runs only while the banner is visible.
			if (banner_ != null)
			{
				if (banner_.GetGameObject() != null)
				{
					if (!isDisp_ || !IsBannerViewing())
					{
						banner_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						banner_.GetGameObject().SetActive(true);
					}
				}
			}

			if (banner_ != null)
			{
				// Three banner buttons are checked and only the first one pressed is handled. Only
				// FOLLOW and FOLLOWER have actions here.
				for (int i = 0; i < 3; i++)
				{
					if (banner_.IsButtonDecide((FollowBanner.BTN_ID)i))
					{
						banner_.ResetAllButton();

						if (i == (int)FollowBanner.BTN_ID.FOLLOW)
						{
							SoundManager.Play("KET01", null, 0);

							// The tab choice is stored on the context, so BACK into this context
							// reopens the same tab.
							GetCurrentContext().SetSubListViewing(false);
							SetNextState(State.FollowList, true);
						}
						else if (i == (int)FollowBanner.BTN_ID.FOLLOWER)
						{
							SoundManager.Play("KET01", null, 0);

							GetCurrentContext().SetSubListViewing(true);
							SetNextState(State.FollowerList, true);
						}
						break;
					}
				}

				if (banner_.IsIconButtonDecide())
				{
					banner_.ResetIconButton();

					SoundManager.Play("KET01", null, 0);

					PlayerData playerData = banner_.GetIconButtonPlayerData();
					if (playerData != null)
					{
						// Opening a snapshot records the current state, so BACK returns here. The
						// snapshot key comes from the tapped player's data.
						selectPlayer_ = playerData;
						selectSnapshotKey_ = playerData.SnapshotKey;
						prevStateForSnapshot_ = state_;
						SetNextState(State.Snapshot, true);
					}
				}

				// Tab highlight: FOLLOW and FOLLOWER are pressed only while their own list is
				// shown, and the third button is always set pressed.
				for (int i = 0; i < 3; i++)
				{
					bool isPress = true;

					if (i == (int)FollowBanner.BTN_ID.FOLLOW)
					{
						isPress = IsFollowListViewing();
					}
					else if (i == (int)FollowBanner.BTN_ID.FOLLOWER)
					{
						isPress = IsFollowerListViewing();
					}

					banner_.SetButtonPress((FollowBanner.BTN_ID)i, isPress);
				}

				banner_.SetDisp(isDisp_ && IsBannerViewing());
				// Input is allowed only while no dialog is open and no follow process runs. Most
				// widgets below use the same rule.
				banner_.SetOperate(isOperate_ && IsBannerViewing() && !IsDialogWindowBusy() && !followProc_.IsFollowProcess());
				// At the root the banner shows the local player's record from PlayerMng rather
				// than the context's copy.
				banner_.SetPlayerData(IsTopContext() ? PlayerMng.GetInstance().MyPlayer : GetCurrentContext().GetPlayerData());
				banner_.SetFollowNum(GetCurrentContext().GetPlayerNum());
				banner_.SetFollowerNum(GetCurrentContext().GetSubPlayerNum());
				// The slot count is shown only in the local player's context, and other contexts
				// get 0.
				banner_.SetFollowSlotNum(IsMyContext() ? FollowData.Follow.MaxFollowingSlots : 0);

				banner_.Update();
			}
		}

		/// <summary>
		/// フォローリストを作成
		/// </summary>
		private void CreateFollowList()
		{
			DestroyFollowList();

			followList_ = new FollowStockList(FollowStockList.Mode.Follow);
			Debug.Assert(followList_ != null);
		}

		/// <summary>
		/// フォローリストを解放
		/// </summary>
		private void DestroyFollowList()
		{
			if (followList_ != null)
			{
				followList_.PreDestroy();
				followList_ = null;
			}
		}

		/// <summary>
		/// フォローリストの表示を更新
		/// </summary>
		private void SetupFollowListDisp()
		{
			if (followList_ != null)
			{
				if (followList_.GetGameObject() != null)
				{
					if (!isDisp_ || !IsFollowListViewing())
					{
						followList_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						followList_.GetGameObject().SetActive(true);
					}
				}
			}

			if (followList_ != null)
			{
				// Map the scroll bar drag to a scroll position. The ratio is clamped to -1..0 and
				// mapped linearly, so -1 gives yMin and 0 gives yMax. With limits -1000..0, a
				// ratio of -0.5 gives -1000 + 1000 * 0.5 = -500.
				if (followList_.IsScrollBarDragging())
				{
					Rect scrollLimit = followScrollInfo_.GetScrollLimit();
					Vector2 scrollBarPosRatio = followList_.GetScrollBarDraggingPosRatio();
					float posY = Mathf.Clamp(scrollBarPosRatio.y, -1.0f, 0.0f);

					followScrollInfo_.SetScrollPos(new Vector2(0.0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (posY + 1.0f)));
				}

				if (followScrollInfo_.IsScrollDone())
				{
					followList_.ResetAllButton();
				}

				// While any list scrolls, the dialog window is concealed for this frame.
				if (followScrollInfo_.IsScrolling())
				{
					isDlgWinConceal_ = true;
				}

				// 完了しているクエストデータを設定
				QuestDataHelper.SetupCompletedQuestsForFollowList(followList_, GetCurrentContext().GetPlayerID());

				// A row tap with player data opens that player's timeline as a new context. A
				// decision with neither player data nor a result button opens search. A result
				// button without player data does nothing.
				if (followList_.IsDecide())
				{
					followList_.ResetDecide();

					SoundManager.Play("KET01", null, 0);

					// リストに決定があった場合は、タイムラインリストへの遷移準備
					PlayerData playerData = followList_.GetResultItemPlayerData();
					bool isUseResultButton = followList_.IsResultItemButtonUse();
					if (playerData != null)
					{
						dlgWin_.CancelDialog();

						TransToNew(CreateTimelineContext(playerData));
						SetNextState(State.Timeline, true);
					}
					else if (!isUseResultButton)
					{
						// リスト下部の検索ボタンが押された時は、検索画面への遷移準備

						dlgWin_.CancelDialog();

						TransToNew(CreateSearchContext());
						SetNextState(State.Search, true);
					}
				}
				else if (followList_.IsIconButtonDecide())
				{
					followList_.ResetIconButtonDecide();

					SoundManager.Play("KET01", null, 0);

					PlayerData playerData = followList_.GetResultItemPlayerData();
					if (playerData != null)
					{
						selectPlayer_ = playerData;
						selectSnapshotKey_ = playerData.SnapshotKey;
						prevStateForSnapshot_ = state_;
						SetNextState(State.Snapshot, true);
					}
				}

				// State is pushed after the taps are handled. The list then updates, and its new
				// limit rect clamps the scroll info used on the next frame.
				followList_.SetDisp(isDisp_ && IsFollowListViewing());
				followList_.SetOperate(isOperate_ && IsFollowListViewing() && !IsDialogWindowBusy() && !followProc_.IsFollowProcess());
				followList_.SetScrollPos(followScrollInfo_.GetScrollPos());

				followList_.Update();

				followScrollInfo_.SetScrollLimit(followList_.GetScrollLimitRect());
				followScrollInfo_.ApplyScrollLimit();
			}
		}

		/// <summary>
		/// フォロワーリストを作成
		/// </summary>
		private void CreateFollowerList()
		{
			DestroyFollowerList();

			followerList_ = new FollowStockList(FollowStockList.Mode.Follower);
			Debug.Assert(followerList_ != null);
		}

		/// <summary>
		/// フォロワーリストを解放
		/// </summary>
		private void DestroyFollowerList()
		{
			if (followerList_ != null)
			{
				followerList_.PreDestroy();
				followerList_ = null;
			}
		}

		/// <summary>
		/// フォロワーリストの表示を更新
		/// </summary>
		private void SetupFollowerListDisp()
		{
			if (followerList_ != null)
			{
				if (followerList_.GetGameObject() != null)
				{
					if (!isDisp_ || !IsFollowerListViewing())
					{
						followerList_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						followerList_.GetGameObject().SetActive(true);
					}
				}
			}

			if (followerList_ != null)
			{
				// Same scroll-bar mapping as in SetupFollowListDisp.
				if (followerList_.IsScrollBarDragging())
				{
					Rect scrollLimit = followerScrollInfo_.GetScrollLimit();
					Vector2 scrollBarPosRatio = followerList_.GetScrollBarDraggingPosRatio();
					float posY = Mathf.Clamp(scrollBarPosRatio.y, -1.0f, 0.0f);

					followerScrollInfo_.SetScrollPos(new Vector2(0.0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (posY + 1.0f)));
				}

				if (followerScrollInfo_.IsScrollDone())
				{
					followerList_.ResetAllButton();
				}

				if (followerScrollInfo_.IsScrolling())
				{
					isDlgWinConceal_ = true;
				}

				// Follower rows lead only to a timeline, and this list has no search entry.
				if (followerList_.IsDecide())
				{
					followerList_.ResetDecide();

					SoundManager.Play("KET01", null, 0);

					// リストに決定があった場合は、タイムラインリストへの遷移準備
					PlayerData playerData = followerList_.GetResultItemPlayerData();
					if (playerData != null)
					{
						dlgWin_.CancelDialog();

						TransToNew(CreateTimelineContext(playerData));
						SetNextState(State.Timeline, true);
					}
				}
				else if (followerList_.IsIconButtonDecide())
				{
					followerList_.ResetIconButtonDecide();

					SoundManager.Play("KET01", null, 0);

					PlayerData playerData = followerList_.GetResultItemPlayerData();
					if (playerData != null)
					{
						selectPlayer_ = playerData;
						selectSnapshotKey_ = playerData.SnapshotKey;
						prevStateForSnapshot_ = state_;
						SetNextState(State.Snapshot, true);
					}
				}

				followerList_.SetDisp(isDisp_ && IsFollowerListViewing());
				followerList_.SetOperate(isOperate_ && IsFollowerListViewing() && !IsDialogWindowBusy() && !followProc_.IsFollowProcess());
				followerList_.SetScrollPos(followerScrollInfo_.GetScrollPos());

				followerList_.Update();

				followerScrollInfo_.SetScrollLimit(followerList_.GetScrollLimitRect());
				followerScrollInfo_.ApplyScrollLimit();
			}
		}

		/// <summary>
		/// 編集リストを作成
		/// </summary>
		private void CreateEditList()
		{
			DestroyEditList();

			editList_ = new FollowStockList(FollowStockList.Mode.Edit);
			Debug.Assert(editList_ != null);
		}

		/// <summary>
		/// 編集リストを解放
		/// </summary>
		private void DestroyEditList()
		{
			if (editList_ != null)
			{
				editList_.PreDestroy();
				editList_ = null;
			}
		}

		/// <summary>
		/// 編集リストの表示を更新
		/// </summary>
		private void SetupEditListDisp()
		{
			if (editList_ != null)
			{
				if (editList_.GetGameObject() != null)
				{
					if (!isDisp_ || !IsEditListViewing())
					{
						editList_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						editList_.GetGameObject().SetActive(true);
					}
				}
			}

			if (editList_ != null)
			{
				if (editList_.IsScrollBarDragging())
				{
					Rect scrollLimit = editScrollInfo_.GetScrollLimit();
					Vector2 scrollBarPosRatio = editList_.GetScrollBarDraggingPosRatio();
					float posY = Mathf.Clamp(scrollBarPosRatio.y, -1.0f, 0.0f);

					editScrollInfo_.SetScrollPos(new Vector2(0.0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (posY + 1.0f)));
				}

				if (editScrollInfo_.IsScrollDone())
				{
					editList_.ResetAllButton();
				}

				if (editScrollInfo_.IsScrolling())
				{
					isDlgWinConceal_ = true;
				}

				// Row taps in the edit list are handled by ProcEdit, not here.
				editList_.SetDisp(isDisp_ && IsEditListViewing());
				editList_.SetOperate(isOperate_ && IsEditListViewing() && !IsDialogWindowBusy() && !followProc_.IsFollowProcess());
				editList_.SetScrollPos(editScrollInfo_.GetScrollPos());

				editList_.Update();

				editScrollInfo_.SetScrollLimit(editList_.GetScrollLimitRect());
				editScrollInfo_.ApplyScrollLimit();
			}
		}

		/// <summary>
		/// タイムラインリストを作成
		/// </summary>
		private void CreateTimelineList()
		{
			DestroyTimelineList();

			timelineLists_ = new TimelineList[TIMELINE_LIST_LEVEL_MAX];
			Debug.Assert(timelineLists_ != null);

			for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
			{
				// Level 0 owns a fresh container. The deeper levels get level 0 as a constructor
				// argument and start with no parent timeline.
				if (i == 0)
				{
					timelineLists_[i] = new TimelineList(i, null);
				}
				else
				{
					timelineLists_[i] = new TimelineList(i, timelineLists_[0]);
				}

				Debug.Assert(timelineLists_[i] != null);

				if (i == 0)
				{
					timelineLists_[i].SetTimelines(new TimelineContainer(), null);
				}
				else
				{
					timelineLists_[i].SetParentTimeline(null, null);
				}

				// Only level 0 shows the date and time.
				timelineLists_[i].SetDateTimeDisp(i == 0);
			}

			rootTlData_ = null;
			descendIndexes_ = new List<int>();
			newestTlData_ = null;
			prevTopTimelineNum_ = 0;
			timelineQueryStep_ = 0;
			timelineQueryPlayerID_ = null;
			queryTimelines_ = new TimelineContainer();
		}

		/// <summary>
		/// タイムラインリストを解放
		/// </summary>
		private void DestroyTimelineList()
		{
			newestTlData_ = null;
			descendIndexes_ = null;
			rootTlData_ = null;

			if (timelineLists_ != null)
			{
				for (int i = TIMELINE_LIST_LEVEL_MAX - 1; i >= 0; i--)
				{
					if (timelineLists_[i] != null)
					{
						timelineLists_[i].PreDestroy();
						timelineLists_[i] = null;
					}
				}

				timelineLists_ = null;
			}
		}

		/// <summary>
		/// タイムラインリストの表示を更新
		/// </summary>
		private void SetupTimelineListDisp()
		{
			// The slide advances before positions are computed, so dispLevel_ is current for this
			// frame's layout.
			ProcMove();

			if (timelineLists_ != null)
			{
				Vector2 dispSize = TimelineList.GetSuitableDispSize();

				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
				{
					if (timelineLists_[i] != null)
					{
						if (timelineLists_[i].IsScrollBarDragging())
						{
							Rect scrollLimit = timelineScrollInfoes_[i].GetScrollLimit();
							Vector2 scrollBarPosRatio = timelineLists_[i].GetScrollBarDraggingPosRatio();
							float posY = Mathf.Clamp(scrollBarPosRatio.y, -1.0f, 0.0f);

							timelineScrollInfoes_[i].SetScrollPos(new Vector2(0.0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (posY + 1.0f)));
						}

						if (timelineScrollInfoes_[i].IsScrollDone())
						{
							timelineLists_[i].ResetAllButton();
						}

						if (timelineScrollInfoes_[i].IsScrolling())
						{
							isDlgWinConceal_ = true;
						}

						// At rest, only the list at dispLevel_ is shown. During a slide, every
						// list within one level of dispLevel_ is shown. With dispLevel_ at 0.4,
						// levels 0 and 1 show and level 2 does not, because 2 > 1.4.
						bool isDisp = false;
						if (dispLevel_ == currentLevel_)
						{
							isDisp = (isDisp_ && IsTimelineListViewing() && (i == dispLevel_));
						}
						else
						{
							isDisp = (isDisp_ && IsTimelineListViewing() && ((i >= dispLevel_ - 1) && (i <= dispLevel_ + 1)));
						}

						// The lists take taps only in the SELECT step, with no dialog, fetch or
						// follow process running. Every visible level gets the same flag.
						bool isOperate = (isOperate_ && IsTimelineListViewing() && 
								!IsDialogWindowBusy() && !IsQuerying() && !followProc_.IsFollowProcess() && 
								(state_ == State.Timeline && step_ == STEP_TIMELINE_SELECT));

						// A hidden list is deactivated and skipped, so it keeps its last position
						// and scroll until it is shown again.
						if (timelineLists_[i].GetGameObject())
						{
							if (!isDisp)
							{
								timelineLists_[i].GetGameObject().SetActive(false);
								continue;
							}
							else
							{
								timelineLists_[i].GetGameObject().SetActive(true);
							}
						}

						timelineLists_[i].SetDisp(isDisp);
						timelineLists_[i].SetOperate(isOperate);
						// The lists are laid side by side one display width apart, offset by
						// dispLevel_. With width 640 and dispLevel_ at 0.5, level 0 sits at x =
						// -320 and level 1 at x = 320.
						timelineLists_[i].SetPos(new Vector3(dispSize.x * (i - dispLevel_), 0.0f, 0.0f));
						timelineLists_[i].SetScrollPos(timelineScrollInfoes_[i].GetScrollPos());
						
						if (i == 0)
						{
							timelineLists_[i].SetScrollPosForRefresh(timelineScrollInfoForRefresh_.GetScrollPos());
						}

						timelineLists_[i].UpdateInfo();

						if (i == 0)
						{
							// Level 0 only: the newest entry and the entry count are compared with
							// what was seen before, to keep the view anchored as entries arrive.
							TimelineData curNewestTlData = timelineLists_[i].GetNewestTimeline();
							int curTopTimelineNum = timelineLists_[i].GetTimelineNum();

							// 最新のタイムラインのデータが変わった時は、一番下に移動
							if (curNewestTlData != null && newestTlData_ != null && 
									!string.Equals(curNewestTlData.Key, newestTlData_.Key))
							{
								SetupTimelineScrollPosToBottom(i);
								timelineLists_[i].SetScrollPos(timelineScrollInfoes_[i].GetScrollPos());
								timelineLists_[i].UpdateInfo(); // インフォ内のデータもスクロール位置に合わせて調整してもらう
								newestTlData_ = curNewestTlData;
							}
							// 前回と違う手紙数なら、手紙数の増減分だけスクロール位置をずらす(新着でシークした時だけ)
							// (表示中にタイムラインの下から定期受け取りしていって前の方にある手紙を見ている状況で、
							// スクロール制約をした時に座標補正が入ってしまうので防ぐ)
							else if (curTopTimelineNum != prevTopTimelineNum_)
							{
								Vector2 newestScrollPos = timelineScrollInfoes_[i].GetScrollPos();
								Vector2 itemDispSize = TimelineItem.GetSuitableDispSize();
								// The view shifts by one row height per entry of difference. Three
								// new entries with rows 100 high move y by -300, and a loss of two
								// moves it by +200.
								newestScrollPos.y = (newestScrollPos.y + (-itemDispSize.y * (curTopTimelineNum - prevTopTimelineNum_)));
								timelineScrollInfoes_[i].SetScrollPos(newestScrollPos);

								// The shifted position is clamped to the new limit before it is
								// handed to the list.
								SetupAndApplyTimelineScrollLimit(i);
								timelineLists_[i].SetScrollPos(timelineScrollInfoes_[i].GetScrollPos());
								timelineLists_[i].UpdateInfo(); // インフォ内のデータもスクロール位置に合わせて調整してもらう

								prevTopTimelineNum_ = curTopTimelineNum;
							}
						}

						timelineLists_[i].UpdateDisp();
					}
				}

                // Taps are read only from the level that takes input.
                if (timelineLists_[currentLevel_].IsDecide())
                {
                    TimelineList timelineList = timelineLists_[currentLevel_];

                    timelineList.ResetDecide();

                    TimelineData tlData = timelineList.GetResultItemTimeline();
                    if (tlData != null)
                    {
                        SoundManager.Play("KET01", null, 0);

                        int index = timelineList.GetResultItemIndex();

                        if (tlData.EventType != TimelineEventType.None)
                        {
                            // Rows that carry an event stay highlighted, and rows without one get
                            // no highlight.
                            timelineList.SetHighlightItemIndex(index);
                        }

                        // At level 0 the row is swapped for the entry with the same key in
                        // TimelineMng's received timelines, when one exists.
                        if (currentLevel_ == 0 && !string.IsNullOrEmpty(tlData.Key))
                        {
                            TimelineData receiveTlData = TimelineMng.GetInstance().ReceiveTimelines.SearchTimelineByKey(tlData.Key);
                            if (receiveTlData != null)
                            {
                                tlData = receiveTlData;
                            }
                        }

                        // A row with sub events drills one level down, at most to level 2. At
                        // level 2, or for a row without sub events, the tap is recorded in
                        // selectItemIDs_ instead, if it carries an event.
                        if (tlData.SubEventNum > 0 && currentLevel_ < (TIMELINE_LIST_LEVEL_MAX - 1))
                        {
                            // 下のタイムラインリスト
                            TimelineList newTimelineList = timelineLists_[currentLevel_ + 1];
                            if (currentLevel_ == 0)
                            {
                                // A single sub event of type None is treated as not loaded yet.
                                // For a key found in GameSave's dungeon events, the sub events are
                                // filled from there at once. Otherwise they are requested from the
                                // server and filled in by the callback.
                                string playerID = GetCurrentContext().GetPlayerID();

                                // ルートは、まだサブイベントを取得していない場合は取得しに行ってリストを整形する
                                if (GameSave.IsDungeonEventExistByKey(tlData.Key))
                                {
                                    if (tlData.SubEventNum == 1 && tlData.SubEvents[0].EventType == TimelineEventType.None)
                                    {
                                        IDictionary subTlData = GameSave.SearchDungeonEventByKey(tlData.Key);
                                        if (subTlData != null)
                                        {
                                            TimelineDataHelper.ParseEventToTimeline(tlData, subTlData, 0);
                                            TimelineDataHelper.CompleteTimelinesForFollow(timelineList.GetTimelines(), true);
                                        }
                                    }
                                }
                                else if (tlData.SubEventNum == 1 && tlData.SubEvents[0].EventType == TimelineEventType.None)
                                {
                                    // The drill does not wait for this reply. Level 1 gets
                                    // rootTlData_ at once, and the sub events are parsed into that
                                    // same object when the reply comes.
                                    NetRequest request = NetRequestFactory.BuildGetSubEventsRequest(playerID, tlData.Key, true);
                                    request.Block = true;
                                    request.Callback += (response) =>
                                    {
                                        if (response.ContainsKey("subEvents") && response["subEvents"] != null)
                                        {
                                            IList subTimeline = response["subEvents"] as IList;
                                            if (subTimeline != null)
                                            {
                                                // ここだけの為にタイムラインデータを作ってるので、毎回複製はせず一時利用
                                                IDictionary tempTlData = new Dictionary<string, object>();
                                                // tlData is written into a temporary event
                                                // dictionary, its subEvents entry is replaced by the
                                                // reply, and the result is parsed back into tlData.
                                                TimelineDataHelper.ParseTimelineToEvent(tempTlData, tlData, 0);
                                                if (tempTlData.Contains("subEvents"))
                                                {
                                                    tempTlData["subEvents"] = subTimeline;
                                                }
                                                else
                                                {
                                                    tempTlData.Add("subEvents", subTimeline);
                                                }

                                                TimelineDataHelper.ParseEventToTimeline(tlData, tempTlData, 0);
                                                TimelineDataHelper.CompleteTimelinesForFollow(timelineList.GetTimelines(), true);

                                                // The level-0 list, now holding the new sub events,
                                                // is written to the cache for this player.
                                                FollowData.Follow.SetupPlayerTimelineCacheData(playerID, timelineList.GetTimelines().GetTimelineList());
                                            }
                                        }
                                    };
                                    NetServiceLocator.GetService().SendRequest(request);
                                }

                                // A drill from level 0 starts a new path: tlData becomes the root
                                // and the index history is emptied. A drill from level 1 appends
                                // the picked row index instead.
                                rootTlData_ = tlData;
                                descendIndexes_.Clear();
                            }
                            else
                            {
                                descendIndexes_.Add(index);
                            }

                            if (!newTimelineList.IsParentTimelineEqual(rootTlData_, descendIndexes_))
                            {
                                // 選んだタイムラインの親と、新しく作成するタイムラインリストの親が違うから、
                                // そのタイムラインリストの選択済み情報などをクリア
                                timelineScrollInfoes_[currentLevel_ + 1].Clear();
                                // Highlights are cleared on the new level and on every level below
                                // it, but only the new level's scroll is reset.
                                for (int i = currentLevel_ + 1; i < TIMELINE_LIST_LEVEL_MAX; i++)
                                {
                                    timelineLists_[i].ResetHighlightItemIndex();
                                }
                            }

                            newTimelineList.SetParentTimeline(rootTlData_, descendIndexes_);

                            // currentLevel_ moves at once, while dispLevel_ slides to it over
                            // TIMELINE_LIST_MOVE_TIME.
                            currentLevel_++;
                            StartMove(currentLevel_);
                        }
                        else if (tlData.EventType != TimelineEventType.None && (selectItemIDs_.Count() == 0 || 
                            (selectItemIDs_.Count() > 0 && 
                            selectItemIDs_.ToArray()[selectItemIDs_.Count()-1].key.Equals(timelineList.GetResultItemTimeline().Key) == false)))
                        {
                            // Stores the key, the button's item ID and the event type. The check
                            // above skips an event whose key equals the last stored one, so
                            // tapping the same row twice records it once.
                            selectItemIDs_.Enqueue(new TimelineEventInfo(timelineList.GetResultItemTimeline().Key, timelineList.GetResultButtonItemID(), timelineList.GetResultItemTimeline().EventType));
                        }

                        // 完了しているクエストデータを設定
                        QuestDataHelper.SetupCompletedQuestsForTimeline(tlData);
                    }
                }
                else if (timelineLists_[currentLevel_].IsIconButtonDecide())
                {
                    TimelineList timelineList = timelineLists_[currentLevel_];

                    timelineList.ResetIconButtonDecide();

                    TimelineData tlData = timelineList.GetResultItemTimeline();
                    if (tlData != null)
                    {
                        SoundManager.Play("KET01", null, 0);

                        // When the button carries no player of its own, the face-data player takes
                        // its place.
                        PlayerData buttonFacePlayer = timelineList.GetResultButtonFacePlayerData();
                        PlayerData buttonPlayer = timelineList.GetResultButtonPlayerData() ?? buttonFacePlayer;
                        string buttonItemID = timelineList.GetResultButtonItemID();

                        // Icon taps are checked in this order. A player opens a snapshot, a
                        // consumable, ingredient or accessory ID opens item detail, and an enemy
                        // ID opens enemy detail.
                        if (buttonPlayer != null)
                        {
                            // プレイヤー情報は上書きされる事があるので、記憶しておいた顔情報を設定
                            if (!buttonPlayer.FaceDataReceived && buttonFacePlayer != null && buttonFacePlayer.FaceDataReceived)
                            {
                                buttonPlayer.FaceData = buttonFacePlayer.FaceData;
                                buttonPlayer.FaceDataReceived = true;
                            }

                            // For events that show another player, a snapshot already received
                            // opens at once. Otherwise the key is left null, and Snapshot_Prepare
                            // fetches that player's latest snapshot.
                            if (tlData.EventType.IsDispOtherPlayer())
                            {
                                selectPlayer_ = buttonPlayer; // 表示側のプレイヤーIDを設定
                                selectSnapshotKey_ = (buttonPlayer.SnapshotReceived ? buttonPlayer.SnapshotKey : null);

                                // スナップショットは常に相手側のプレイヤーIDで見に行く
                                if (buttonPlayer.SnapshotReceived)
                                {
                                    prevStateForSnapshot_ = state_;
                                    SetNextState(State.Snapshot, true);
                                }
                                else
                                {
                                    prevStateForSnapshot_ = state_;
                                    SetNextState(State.Snapshot_Prepare, true);
                                }
                            }
                            else
                            {
                                // Other events use the entry's own snapshot key. If PlayerMng
                                // already holds that player for that key, the stored record opens
                                // at once, and otherwise Snapshot_Prepare fetches it by key.
                                selectPlayer_ = buttonPlayer; // 表示側のプレイヤーIDを設定
                                selectSnapshotKey_ = tlData.SnapshotKey;
                                if (PlayerMng.GetInstance().SearchPlayerByPlayerID(buttonPlayer.PlayerID, tlData.SnapshotKey, true, false) != null)
                                {
                                    selectPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(buttonPlayer.PlayerID, tlData.SnapshotKey, true, false);
                                    
                                    // スナップショットは常に相手側のプレイヤーIDで見に行く
                                    prevStateForSnapshot_ = state_;
                                    SetNextState(State.Snapshot, true);
                                }
                                else
                                {
                                    prevStateForSnapshot_ = state_;
                                    SetNextState(State.Snapshot_Prepare, true);
                                }
                            }
                        }
                        else if (ConsumableItemData.IsValidID(buttonItemID) || IngredientItemData.IsValidID(buttonItemID) || AccessoryItemData.IsValidID(buttonItemID))
                        {
                            selectEquip_ = new EquipmentData(buttonItemID, string.Empty);
                            selectEquip_.CompleteProperty();
                            prevStateForItemDetail_ = state_;
                            SetNextState(State.ItemDetail, true);
                        }
                        else if (EnemyData.IsValidID(buttonItemID))
                        {
                            // Only one enemy bundle is kept loaded. The previous bundle is
                            // unloaded before the new ID is stored, and selectEnemy_ stays null
                            // until the load finishes.
                            if (!string.IsNullOrEmpty(loadEnemyID_))
                            {
                                DataLoader.UnloadAssetBundleFromMemory(loadEnemyID_, true);
                            }
                            selectEnemy_ = null;
                            loadEnemyID_ = buttonItemID;

                            SetNextState(State.EnemyDetail_Prepare, true);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// 検索を作成
		/// </summary>
		private void CreateSearch()
		{
			DestroySearch();

			search_ = FollowSearch.Create();
			Debug.Assert(search_ != null);
		}

		/// <summary>
		/// 検索を解放
		/// </summary>
		private void DestroySearch()
		{
			if (search_ != null)
			{
				FollowSearch.Destroy(search_);
				search_ = null;
			}
		}

		/// <summary>
		/// 検索の表示を更新
		/// </summary>
		private void SetupSearchDisp()
		{
			if (search_ != null)
			{
				if (search_.GetGameObject() != null)
				{
					if (!isDisp_ || !IsSearchViewing())
					{
						search_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						search_.GetGameObject().SetActive(true);
					}
				}
			}

			if (search_ != null)
			{
				// While the keyboard is open, its text and its IME composition are copied into the
				// search box on each frame.
				if (keyboard_ != null)
				{
					search_.SetSearchName(keyboard_.text);
					search_.inputtingText = keyboard_.ime;

					// Input ends when the keyboard reports done or Pad reports a touch. Either
					// way, the outcome then depends only on wasCanceled.
					if (keyboard_.done || Pad.IsTouchOn())
					{
						if (!keyboard_.wasCanceled)
						{
							SoundManager.Play("KET02", null, 0);

							// A search runs only for non-null text that differs from the last
							// search, so entering the same name twice starts one query.
							if (keyboard_.text != null && keyboard_.text != lastSearchName_)
							{
								FollowStockContext context = GetCurrentContext();
								context.SetSearchName(keyboard_.text);
								context.StartNet();
								lastSearchName_ = keyboard_.text;
							}
						}
						else
						{
							SoundManager.Play("CANCEL01", null, 0);

							// Cancel restores the text from when the keyboard opened.
							search_.SetSearchName(keepName_);
						}

						keyboard_.Terminate();
						keyboard_ = null;
						search_.inputting = false;
						search_.inputtingText = string.Empty;
					}
				}

				// Two search buttons are checked, and only FORM has an action. It opens a keyboard
				// only when the context is not fetching and no keyboard is open yet.
				for (int i = 0; i < 2; i++)
				{
					if (search_.IsButtonDecide((FollowSearch.BTN_ID)i))
					{
						search_.ResetAllButton();

						if (i == (int)FollowSearch.BTN_ID.FORM)
						{
							SoundManager.Play("KET02", null, 0);

							FollowStockContext context = GetCurrentContext();

							if (!context.IsNetBusy())
							{
								if (keyboard_ == null)
								{
									keepName_ = search_.GetSearchName();
									keyboard_ = new UIKeyboard(search_.GetSearchName(), TouchScreenKeyboardType.Default, true);
									search_.inputting = true;
									search_.inputtingText = string.Empty;
								}
							}
						}
						break;
					}
				}

				search_.SetDisp(isDisp_ && IsSearchViewing());
				search_.SetOperate(isOperate_ && IsSearchViewing() && !IsDialogWindowBusy() && !followProc_.IsFollowProcess());

				search_.ManualUpdate();
			}
		}

		/// <summary>
		/// 検索リストを作成
		/// </summary>
		private void CreateSearchList()
		{
			DestroySearchList();

			searchList_ = new FollowStockList(FollowStockList.Mode.Search);
			Debug.Assert(searchList_ != null);
		}

		/// <summary>
		/// 検索リストを解放
		/// </summary>
		private void DestroySearchList()
		{
			if (searchList_ != null)
			{
				searchList_.PreDestroy();
				searchList_ = null;
			}
		}

		/// <summary>
		/// 検索リストの表示を更新
		/// </summary>
		private void SetupSearchListDisp()
		{
			if (searchList_ != null)
			{
				if (searchList_.GetGameObject() != null)
				{
					if (!isDisp_ || !IsSearchListViewing())
					{
						searchList_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						searchList_.GetGameObject().SetActive(true);
					}
				}
			}

			if (searchList_ != null)
			{
				if (searchList_.IsScrollBarDragging())
				{
					Rect scrollLimit = searchScrollInfo_.GetScrollLimit();
					Vector2 scrollBarPosRatio = searchList_.GetScrollBarDraggingPosRatio();
					float posY = Mathf.Clamp(scrollBarPosRatio.y, -1.0f, 0.0f);

					searchScrollInfo_.SetScrollPos(new Vector2(0.0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (posY + 1.0f)));
				}

				if (searchScrollInfo_.IsScrollDone())
				{
					searchList_.ResetAllButton();
				}

				if (searchScrollInfo_.IsScrolling())
				{
					isDlgWinConceal_ = true;
				}

				if (searchList_.IsDecide())
				{
					searchList_.ResetDecide();

					SoundManager.Play("KET01", null, 0);

					// A row tap opens that player's timeline as a new context, and an icon tap
					// opens the snapshot.
					PlayerData playerData = searchList_.GetResultItemPlayerData();

					dlgWin_.CancelDialog();

					TransToNew(CreateTimelineContext(playerData));
					SetNextState(State.Timeline, true);
				}
				else if (searchList_.IsIconButtonDecide())
				{
					searchList_.ResetIconButtonDecide();

					SoundManager.Play("KET01", null, 0);

					PlayerData playerData = searchList_.GetResultItemPlayerData();
					if (playerData != null)
					{
						selectPlayer_ = playerData;
						selectSnapshotKey_ = playerData.SnapshotKey;
						prevStateForSnapshot_ = state_;
						SetNextState(State.Snapshot, true);
					}
				}

				searchList_.SetDisp(isDisp_ && IsSearchListViewing());
				searchList_.SetOperate(isOperate_ && IsSearchListViewing() && !IsDialogWindowBusy() && !followProc_.IsFollowProcess());
				searchList_.SetScrollPos(searchScrollInfo_.GetScrollPos());

				searchList_.Update();

				searchScrollInfo_.SetScrollLimit(searchList_.GetScrollLimitRect());
				searchScrollInfo_.ApplyScrollLimit();
			}
		}

		/// <summary>
		/// スタンプリストを作成
		/// </summary>
		private void CreateStampList()
		{
			DestroyStampList();

			stampList_ = new TimelineStampList();
			Debug.Assert(stampList_ != null);
		}

		/// <summary>
		/// スタンプリストを解放
		/// </summary>
		private void DestroyStampList()
		{
			if (stampList_ != null)
			{
				stampList_.PreDestroy();
				stampList_ = null;
			}
		}

		/// <summary>
		/// スタンプリストの表示を更新
		/// </summary>
		private void SetupStampListDisp()
		{
			if (stampList_ != null)
			{
				if (stampList_.GetGameObject() != null)
				{
					if (!isDisp_ || !IsStampListViewing())
					{
						stampList_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						stampList_.GetGameObject().SetActive(true);
					}
				}
			}

			if (stampList_ != null)
			{
				if (stampList_.IsScrollBarDragging())
				{
					Rect scrollLimit = stampScrollInfo_.GetScrollLimit();
					Vector2 scrollBarPosRatio = stampList_.GetScrollBarDraggingPosRatio();
					float posY = Mathf.Clamp(scrollBarPosRatio.y, -1.0f, 0.0f);

					stampScrollInfo_.SetScrollPos(new Vector2(0.0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (posY + 1.0f)));
				}

				if (stampScrollInfo_.IsScrollDone())
				{
					stampList_.ResetAllButton();
				}

				if (stampScrollInfo_.IsScrolling())
				{
					isDlgWinConceal_ = true;
				}

				// ProcTimeline runs earlier in the frame and consumes stamp taps during the
				// stamp-select step. A decision still pending here is cleared with only a sound.
				if (stampList_.IsDecide())
				{
					stampList_.ResetDecide();
					SoundManager.Play("KET01", null, 0);
				}

				stampList_.SetDisp(isDisp_ && IsStampListViewing());
				stampList_.SetOperate(isOperate_ && IsStampListViewing() && !IsDialogWindowBusy() && !followProc_.IsFollowProcess());
				stampList_.SetScrollPos(stampScrollInfo_.GetScrollPos());

				stampList_.Update();

				stampScrollInfo_.SetScrollLimit(stampList_.GetScrollLimitRect());
				stampScrollInfo_.ApplyScrollLimit();
			}
		}

		/// <summary>
		/// スナップショット表示を作成
		/// </summary>
		private void CreateSnapshotDisplay()
		{
			DestroySnapshotDisplay();

			snapshot_ = new TimelineSnapshotDisplay();
			Debug.Assert(snapshot_ != null);
		}

		/// <summary>
		/// スナップショット表示を解放
		/// </summary>
		private void DestroySnapshotDisplay()
		{
			if (snapshot_ != null)
			{
				snapshot_.PreDestroy();
				snapshot_ = null;
			}
		}

		/// <summary>
		/// スナップショット表示の表示を更新
		/// </summary>
		private void SetupSnapshotDisplayDisp()
		{
			if (snapshot_ != null)
			{
				if (snapshot_.GetGameObject() != null)
				{
					if (!isDisp_ || (!IsSnapshotViewing() && !IsSnapshotPrepareViewing()))
					{
						snapshot_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						snapshot_.GetGameObject().SetActive(true);
					}
				}
			}

			if (snapshot_ != null)
			{
				snapshot_.SetDisp(isDisp_ && (IsSnapshotViewing() || IsSnapshotPrepareViewing()));
				// Input needs the Snapshot state itself. During Snapshot_Prepare the widget is
				// shown without player data and without input.
				snapshot_.SetOperate(isOperate_ && IsSnapshotViewing() && !followProc_.IsFollowProcess());
				snapshot_.SetPlayerData(IsSnapshotViewing() ? selectPlayer_ : null);

				snapshot_.Update();

				// ボタンが押された時の処理
				for (int i = 0; i < 3; i++)
				{
					// Three equipment buttons. When the snapshot is not in equipment-changing
					// mode, a tap on a slot that holds equipment opens its item detail and records
					// the current state for BACK.
					if (snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i))
					{
						snapshot_.ResetAllButton();

                        PlayerEquipSlot pes = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);

                        if (!snapshot_.IsEquipChangable())
                        {
                            SoundManager.Play("KET01", null, 0);

                            if (selectPlayer_ != null)
                            {
                                EquipmentData equip = selectPlayer_.GetEquip(pes);
                                if (equip != null && !string.IsNullOrEmpty(equip.EquipmentID))
                                {
                                    selectEquip_ = equip;
                                    prevStateForItemDetail_ = state_;
                                    SetNextState(State.ItemDetail, true);
                                }
                            }
                        }
						
						break;
					}
				}
				
			}
		}

		/// <summary>
		/// アイテム詳細表示を作成
		/// </summary>
		private void CreateItemDisplay()
		{
			DestroyItemDisplay();

			itemDisp_ = new TimelineItemDisplay();
			Debug.Assert(itemDisp_ != null);

			itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
		}

		/// <summary>
		/// アイテム詳細表示を解放
		/// </summary>
		private void DestroyItemDisplay()
		{
			if (itemDisp_ != null)
			{
				itemDisp_.PreDestroy();
				itemDisp_ = null;
			}
		}

		/// <summary>
		/// アイテム詳細表示の表示を更新
		/// </summary>
		private void SetupItemDisplayDisp()
		{
			if (itemDisp_ != null)
			{
				if (itemDisp_.GetGameObject() != null)
				{
					if (!isDisp_ || !IsItemDetailViewing())
					{
						itemDisp_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						itemDisp_.GetGameObject().SetActive(true);
					}
				}
			}

			if (itemDisp_ != null)
			{
				itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing());
				itemDisp_.SetOperate(isOperate_ && IsItemDetailViewing());
				itemDisp_.SetEquipmentData(selectEquip_);

				itemDisp_.Update();

				// 完了しているクエストデータを設定
				QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
			}
		}

		/// <summary>
		/// 敵詳細表示を作成
		/// </summary>
		private void CreateEnemyDisplay()
		{
			DestroyEnemyDisplay();

			enemyDisp_ = new TimelineEnemyDisplay();
			Debug.Assert(enemyDisp_ != null);
		}

		/// <summary>
		/// 敵詳細表示を解放
		/// </summary>
		private void DestroyEnemyDisplay()
		{
			if (enemyDisp_ != null)
			{
				enemyDisp_.PreDestroy();
				enemyDisp_ = null;
			}
		}

		/// <summary>
		/// 敵詳細表示の表示を更新
		/// </summary>
		private void SetupEnemyDisplayDisp()
		{
			if (enemyDisp_ != null)
			{
				if (enemyDisp_.GetGameObject() != null)
				{
					if (!isDisp_ || (!IsEnemyDetailViewing() && !IsEnemyDetailPrepareViewing()))
					{
						enemyDisp_.GetGameObject().SetActive(false);
						return;
					}
					else
					{
						enemyDisp_.GetGameObject().SetActive(true);
					}
				}
			}

			if (enemyDisp_ != null)
			{
				enemyDisp_.SetDisp(isDisp_ && (IsEnemyDetailViewing() || IsEnemyDetailPrepareViewing()));
				enemyDisp_.SetOperate(isOperate_ && IsEnemyDetailViewing() && !followProc_.IsFollowProcess());
				// selectEnemy_ stays null until the bundle load finishes, so the widget has no
				// enemy during EnemyDetail_Prepare.
				enemyDisp_.SetEnemyData(selectEnemy_);

				enemyDisp_.Update();

				// 完了しているクエストデータを設定
				QuestDataHelper.SetupCompletedQuestsForEnemyDetail(enemyDisp_);
			}
		}

		/// <summary>
		/// 背景を作成
		/// </summary>
		private void CreateBg()
		{
			DestroyBg();

			bg_ = new CommonBg();
			Debug.Assert(bg_ != null);
		}

		/// <summary>
		/// 背景を解放
		/// </summary>
		private void DestroyBg()
		{
			if (bg_ != null)
			{
				bg_.PreDestroy();
				bg_ = null;
			}
		}

		/// <summary>
		/// 背景の表示を更新
		/// </summary>
		private void SetupBgDisp()
		{
			if (bg_ != null)
			{
				bg_.SetDisp(isDisp_);
				bg_.SetOperate(isOperate_ && !followProc_.IsFollowProcess());

				bg_.Update();
			}
		}

		/// <summary>
		/// ダイアログウィンドウを作成
		/// </summary>
		private void CreateDialogWindow()
		{
			DestroyDialogWindow();

			// The window comes from DialogWindowMng and is handed back to it on release.
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, "");
			Debug.Assert(dlgWin_ != null);
		}

		/// <summary>
		/// ダイアログウィンドウを解放
		/// </summary>
		private void DestroyDialogWindow()
		{
			if (dlgWin_ != null)
			{
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}

		/// <summary>
		/// ダイアログウィンドウの表示を更新
		/// </summary>
		private void SetupDialogWindowDisp()
		{
			if (dlgWin_ != null)
			{
				dlgWin_.SetDisp(isDisp_);
				dlgWin_.SetConceal(isDlgWinConceal_);
			}
		}

		/// <summary>
		/// ダイアログウィンドウの操作中？
		/// </summary>
		/// <returns>true=操作中、false=そうじゃない</returns>
		private bool IsDialogWindowOperating()
		{
			return (dlgWin_ != null ? dlgWin_.IsOperating() : false);
		}

		/// <summary>
		/// ダイアログウィンドウの処理中？
		/// </summary>
		/// <returns>true=処理中、false=そうじゃない</returns>
		private bool IsDialogWindowBusy()
		{
			// Busy means a dialog has not ended, and with no window the result is false.
			return (dlgWin_ != null ? !dlgWin_.IsDialogEnd() : false);
		}

		/// <summary>
		/// フォロー処理を作成
		/// </summary>
		private void CreateFollowProcess()
		{
			DestroyFollowProcess();

			followProc_ = new FollowProcess();
			Debug.Assert(followProc_ != null);
		}

		/// <summary>
		/// フォロー処理を解放
		/// </summary>
		private void DestroyFollowProcess()
		{
			if (followProc_ != null)
			{
				followProc_.PreDestroy();
				followProc_ = null;
			}
		}

		/// <summary>
		/// 全フォローリストを作り直す
		/// </summary>
		public void RemakeAllMyFollowList()
		{
			// 見ているのが自分のフォローリスト(一番下にあるはず)
			// -> それだけを作り直す
			FollowStockContext context = GetCurrentContext();
			// Only the current context is touched, and only when it is the local player's follow
			// context. In any other case nothing is rebuilt.
			if (context.GetPlayerID() == GameSave.PlayerID)
			{
				if (context.GetMode() == FollowStockContext.Mode.Follow)
				{
					context.SyncWithFollowData();
				}
			}
		}

		/// <summary>
		/// 現在のフォローリストを取得し直す
		/// </summary>
		public void RegetCurrentFollowList()
		{
			FollowStockContext context = GetCurrentContext();
			// The fetch restarts only when the current context is a follow context.
			// RegetCurrentTimelineList below does the same for timeline contexts.
			if (context.GetMode() == FollowStockContext.Mode.Follow)
			{
				context.StartNet();
			}
		}

		/// <summary>
		/// 現在のタイムラインリストを取得し直す
		/// </summary>
		public void RegetCurrentTimelineList()
		{
			FollowStockContext context = GetCurrentContext();
			if (context.GetMode() == FollowStockContext.Mode.Timeline)
			{
				context.StartNet();
			}
		}

		/// <summary>
		/// 自分のタイムラインリストのレベルをリセット
		/// </summary>
		public void ResetMyTimelineListLevel()
		{
			FollowStockContext context = GetCurrentContext();
			// The timeline level resets only while the local player's context is current.
			if (context.GetPlayerID() == GameSave.PlayerID)
			{
				ResetLevelAndMove();
			}
		}

		/// <summary>
		/// 状態を変化
		/// </summary>
		/// <param name="state">変化後の状態</param>
		private void ChangeState(State state)
		{
			// Every state change starts at step 0 and sub step 0, which each Proc method treats as
			// its entry step.
			state_ = state;
			step_ = 0;
			subStep_ = 0;
		}

		/// <summary>
		/// 状態内を変化
		/// </summary>
		/// <param name="step">変化後の状態内の進行状況</param>
		private void ChangeStep(int step)
		{
			// A new step always begins at sub step 0, so a dialog started in a sub step is started
			// again.
			step_ = step;
			subStep_ = 0;
		}

		/// <summary>
		/// 状態内のステップを変化
		/// </summary>
		/// <param name="subStep">変化後の状態内のステップ</param>
		private void ChangeSubStep(int subStep)
		{
			subStep_ = subStep;
		}

		/// <summary>
		/// 次の状態を設定
		/// </summary>
		/// <param name="state">次の状態</param>
		/// <param name="isForward">次の状態は、前進する状態かどうか</param>
		private void SetNextState(State state, bool isForward)
		{
			// Only records the request. Update applies it at the end of the frame, and a later
			// call in the same frame overwrites it.
			nextState_ = state;
			isNextStateForward_ = isForward;
		}

		/// <summary>
		/// 状態の更新
		/// </summary>
		private void ProcState()
		{
			// Only states with multi-step logic have a handler. FollowerList, Search, Snapshot,
			// ItemDetail and EnemyDetail are driven entirely by their display methods.
			switch (state_)
			{
				case State.FollowList:
					{
						ProcFollowList();
					}
					break;


				case State.Edit:
					{
						ProcEdit();
					}
					break;

				case State.Timeline:
					{
						ProcTimeline();
					}
					break;

				case State.Snapshot_Prepare:
					{
						ProcSnapshotPrepare();
					}
					break;

				case State.EnemyDetail_Prepare:
					{
						ProcEnemyDetailPrepare();
					}
					break;
			}
		}

		/// <summary>
		/// フォローの更新
		/// </summary>
		private void ProcFollow()
		{
			if (followProc_ != null)
			{
				followProc_.Update();
			}
		}

		/// <summary>
		/// フォローリストの更新
		/// </summary>
		private void ProcFollowList()
		{
			switch (step_)
			{
				case STEP_FOLLOW_LIST_SELECT:			// リスト選択
				{
					// The add-slot button checks gold against 100. With 100 or more the add-slot
					// confirm opens, and with less the buy-gold confirm opens.
					if (followList_.IsAddButtonDecide())
					{
						followList_.ResetAddButtonDecide();
						
						SoundManager.Play("KET02", null, 0);

						if (InventoryData.Inventory.Gold >= 100)
						{
							ChangeStep(STEP_FOLLOW_LIST_ADD_SLOT_CONFIRM);
						}
						else
						{
							ChangeStep(STEP_FOLLOW_LIST_BUY_GOLD_CONFIRM);
						}
					}

					break;
				}

				case STEP_FOLLOW_LIST_BUY_GOLD_CONFIRM:		// ゴールド購入確認
				{
					switch (subStep_)
					{
						case 0:
						{
							// When there are no billing products, no dialog is shown, a warning is
							// logged and the list returns to SELECT.
							List<string> productList = BillingServiceLocator.GetService().GetProductList();
							if (productList != null && productList.Count > 0)
							{
								FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
								ChangeSubStep(1);
							}
							else
							{
								Debug.Warning("FollowScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
								ChangeStep(STEP_FOLLOW_LIST_SELECT);
							}
							break;
						}

						case 1:
						{
							if (dlgWin_.IsDialogEnd())
							{
								// An empty product ID from the dialog means no purchase, and a
								// non-empty one moves to EXECUTE.
								productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
								if (!string.IsNullOrEmpty(productID_))
								{
									ChangeStep(STEP_FOLLOW_LIST_BUY_GOLD_EXECUTE);
								}
								else
								{
									ChangeStep(STEP_FOLLOW_LIST_SELECT);
								}
							}
							break;
						}
					}

					break;
				}

				case STEP_FOLLOW_LIST_BUY_GOLD_EXECUTE:		// ゴールド購入実行
				{
					// Purchase is started and the list returns to SELECT on the same frame; this
					// step does not wait for the outcome.
					BillingServiceLocator.GetService().Purchase(productID_);
					ChangeStep(STEP_FOLLOW_LIST_SELECT);

					break;
				}

				case STEP_FOLLOW_LIST_ADD_SLOT_CONFIRM:		// スロット増設確認
				{
					switch (subStep_)
					{
						case 0:
						{
							FollowUty.StartAddSlotConfirmDialog(dlgWin_);
							ChangeSubStep(1);

							break;
						}

						case 1:
						{
							if (dlgWin_.IsDialogEnd())
							{
								if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
								{
									ChangeStep(STEP_FOLLOW_LIST_ADD_SLOT_EXECUTE);
								}
								else
								{
									ChangeStep(STEP_FOLLOW_LIST_SELECT);
								}
							}
							break;
						}
					}

					break;
				}

				case STEP_FOLLOW_LIST_ADD_SLOT_EXECUTE:		// スロット増設実行
				{
					switch (subStep_)
					{
						case 0:
						{
							// Sub step 0 sends the request and sub step 1 only waits; the
							// callbacks move the step. On success, the reply's values are applied,
							// the local player's following cache is invalidated and the context
							// fetches again before the notify dialog opens.
							NetRequest request = NetRequestFactory.BuildAddFollowSlotsRequest(GameSave.PlayerID, 5);
							request.Block = true;
							request.Callback += (response) =>
							{
								if (response.ContainsKey("size") && response["size"] != null)
								{
									// Each value is read through its string form. A size or gold
									// value that is missing or null leaves the stored value
									// unchanged.
									FollowData.Follow.MaxFollowingSlots = Convert.ToInt32(response["size"].ToString());
								}

								if (response.ContainsKey("gold") && response["gold"] != null)
								{
									InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
								}

								PlayerData myPlayerData = PlayerMng.GetInstance().MyPlayer;
								if (myPlayerData != null)
								{
									FollowData.Follow.InvalidatePlayerFollowingCacheData(myPlayerData.PlayerID);
								}

								GetCurrentContext().StartNet();

								ChangeStep(STEP_FOLLOW_LIST_ADD_SLOT_NOTIFY);
							};
							request.ErrorCallback += (response) =>
							{
								ChangeStep(STEP_FOLLOW_LIST_SELECT);
							};
							NetServiceLocator.GetService().SendRequest(request);

							ChangeSubStep(1);

							break;
						}
					}

					break;
				}

				case STEP_FOLLOW_LIST_ADD_SLOT_NOTIFY:		// スロット増設通知
				{
					switch (subStep_)
					{
						case 0:
						{
							FollowUty.StartAddSlotNotifyDialog(dlgWin_);
							ChangeSubStep(1);

							break;
						}

						case 1:
						{
							if (dlgWin_.IsDialogEnd())
							{
								ChangeStep(STEP_FOLLOW_LIST_SELECT);
							}
							break;
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// 編集の更新
		/// </summary>
		private void ProcEdit()
		{
			switch (step_)
			{
				case STEP_EDIT_SELECT:			// リスト選択
				{
					// A row tap highlights the row and opens the unfollow confirm. The player ID
					// is kept for the execute step.
					if (editList_.IsDecide())
					{
						editList_.ResetDecide();

						SoundManager.Play("KET01", null, 0);

						editList_.SetHighlightItemIndex(editList_.GetResultItemIndex());

						PlayerData playerData = editList_.GetResultItemPlayerData();
						FollowUty.StartUnfollowConfirmDialog(dlgWin_, playerData);

						selectPlayerID_ = playerData.PlayerID;

						ChangeStep(STEP_EDIT_CONFIRM);
					}
					else if (editList_.IsIconButtonDecide())
					{
						editList_.ResetIconButtonDecide();

						SoundManager.Play("KET01", null, 0);

						PlayerData playerData = editList_.GetResultItemPlayerData();
						if (playerData != null)
						{
							selectPlayer_ = playerData;
							selectSnapshotKey_ = playerData.SnapshotKey;
							prevStateForSnapshot_ = state_;
							SetNextState(State.Snapshot, true);
						}
					}

					break;
				}

				case STEP_EDIT_CONFIRM:		// 解除確認
				{
					if (dlgWin_.IsDialogEnd())
					{
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							FollowStockContext context = GetCurrentContext();
							// Confirming hands the ID to the context and starts its network call,
							// which EXECUTE waits for.
							context.SetUnregisterPlayerID(selectPlayerID_);
							context.StartNet();

							ChangeStep(STEP_EDIT_EXECUTE);
						}
						else
						{
							editList_.ResetAllButton();
							editList_.ResetDecide();
							editList_.ResetHighlightItemIndex();

							ChangeStep(STEP_EDIT_SELECT);
						}
					}

					break;
				}

				case STEP_EDIT_EXECUTE:		// 実行
				{
					// Once the context is idle, the row is removed locally and the local follow
					// list is synced, then the list returns to plain selection.
					if (!GetCurrentContext().IsNetBusy())
					{
						FollowStockContext context = GetCurrentContext();
						context.DeletePlayer(selectPlayerID_);
						RemakeAllMyFollowList();

						editList_.ResetAllButton();
						editList_.ResetDecide();
						editList_.ResetHighlightItemIndex();

						ChangeStep(STEP_EDIT_SELECT);
					}

					break;
				}
			}
		}

		/// <summary>
		/// タイムラインの更新
		/// </summary>
		private void ProcTimeline()
		{
			switch (step_)
			{
				case STEP_TIMELINE_SELECT:	// リスト選択
				{
					TimelineList timelineList = timelineLists_[currentLevel_];

					// The add button opens the stamp list only for a row whose event type is None.
					if (timelineList.IsAddButtonDecide())
					{
						timelineList.ResetAddButtonDecide();

						SoundManager.Play("KET02", null, 0);

						TimelineData tlData = timelineList.GetResultItemTimeline();
						if (tlData != null && tlData.EventType == TimelineEventType.None)
						{
							stampList_.ResetHighlightItemIndex();
							ChangeStep(STEP_TIMELINE_SELECT_STAMP);
						}
					}

					break;
				}

				case STEP_TIMELINE_SELECT_STAMP:	// スタンプ選択
				{
					if (stampList_.IsDecide())
					{
						stampList_.ResetDecide();

						SoundManager.Play("KET02", null, 0);

						// The highlight is set even when the stamp ID is empty. In that case the
						// step stays on stamp selection.
						int index = stampList_.GetResultItemIndex();
						stampList_.SetHighlightItemIndex(index);

						selectStampID_ = stampList_.GetResultItemID();
						if (!string.IsNullOrEmpty(selectStampID_))
						{
							ChangeStep(STEP_TIMELINE_SEND_STAMP_CONFIRM);
						}
					}

					break;
				}

				case STEP_TIMELINE_SEND_STAMP_CONFIRM:	// スタンプ送信確認
				{
					switch (subStep_)
					{
						case 0:
						{
							// The stamp goes to the current context's player, captured when the
							// dialog opens.
							PlayerData playerData = GetCurrentContext().GetPlayerData();
							FollowUty.StartSendStampConfirmDialog(dlgWin_, playerData);

							selectPlayerID_ = playerData.PlayerID;

							ChangeSubStep(1);
							break;
						}

						case 1:
						{
							if (dlgWin_.IsDialogEnd())
							{
								if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
								{
									ChangeStep(STEP_TIMELINE_SEND_STAMP_EXECUTE);
								}
								else
								{
									stampList_.ResetHighlightItemIndex();
									ChangeStep(STEP_TIMELINE_SELECT_STAMP);
								}
							}
							break;
						}
					}

					break;
				}

				case STEP_TIMELINE_SEND_STAMP_EXECUTE:	// スタンプ送信実行
				{
					switch (subStep_)
					{
						case 0:
						{
							// On success, the send time is recorded, the target's timeline cache
							// is invalidated and the context fetches again. Success and failure
							// both return to SELECT.
							NetRequest request = NetRequestFactory.BuildSendStampRequest(GameSave.PlayerID, selectPlayerID_, selectStampID_);
							request.Block = true;
							request.Callback += (response) =>
							{									
								DateTimeManager.SetupSendStamp();
								FollowData.Follow.InvalidatePlayerTimelineCacheData(selectPlayerID_);
								GetCurrentContext().StartNet();
								ChangeStep(STEP_TIMELINE_SELECT);
							};
							request.ErrorCallback += (response) =>
							{
								ChangeStep(STEP_TIMELINE_SELECT);
							};
							NetServiceLocator.GetService().SendRequest(request);

							ChangeSubStep(1);

							break;
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// スナップショット表示の準備の更新
		/// </summary>
		private void ProcSnapshotPrepare()
		{
			switch (step_)
			{
				case 0:			// スナップショット情報取得
				{
					// Without a player ID the state falls back to Timeline. Otherwise a fade
					// starts before the request, and another starts at step 10.
					if (selectPlayer_ != null && !string.IsNullOrEmpty(selectPlayer_.PlayerID))
					{
						FadeMng.GetInstance().StartFade(-0.5f, 8);

						NetRequest request;

						if (!string.IsNullOrEmpty(selectSnapshotKey_))
						{
							// タイムラインの情報でスナップショットキーの指定がある場合は、
							// 指定されたスナップショットキーで取ってくる
							List<string> snapshotKeys = new List<string>();
							snapshotKeys.Add(selectSnapshotKey_);
							request = NetRequestFactory.BuildGetSnapshotsRequest(snapshotKeys, null);
						}
						else
						{
							// 他の情報で指定無しの場合は、そのプレイヤーIDの最新のスナップショットを取ってくる
							List<string> playerIDs = new List<string>();
							playerIDs.Add(selectPlayer_.PlayerID);
							request = NetRequestFactory.BuildGetSnapshotsRequest(null, playerIDs);
						}
						request.Block = true;
						request.Callback += (response) =>
						{
							// The reply maps a player ID to a list of snapshot entries. Each
							// usable entry updates or creates that player in TimelinePlayers, and
							// the last entry processed becomes selectPlayer_.
							IDictionary snapShotData = response["snapshots"] as IDictionary;

							if (snapShotData != null)
							{
								foreach (string key1 in snapShotData.Keys)
								{
									List<object> snapshotDataList = snapShotData[key1] as List<object>;
									if (snapshotDataList == null)
									{
										continue;
									}
									foreach (object value in snapshotDataList)
									{
										IDictionary<string, object> snapshotData = value as IDictionary<string, object>;
										if (snapshotData == null)
										{
											continue;
										}

										string key2 = snapshotData["key"].ToString();
										
										if (!string.IsNullOrEmpty(selectSnapshotKey_))
										{
											Debug.Assert(key2 == selectSnapshotKey_);

											// スナップショットキー指定があったのに、
											// 返ってきたスナップショットのプレイヤーIDが違う時は、警告
											if (key1 != selectPlayer_.PlayerID)
											{
												Debug.Warning("FollowScene: player \"" + selectPlayer_.PlayerID + "\" expected but \"" + key1 + "\" received, probably old timeline data");
											}
										}

										// An existing record for this player and key is reused and
										// updated in place, and otherwise a new one is created.
										PlayerData playerData = PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(key1, key2, false, false);
										if (playerData == null)
										{
											playerData = new PlayerData();
										}

										PlayerDataHelper.ParseToPlayer(snapshotData, playerData);
										playerData.SnapshotKey = key2;
										playerData.SnapshotReceived = true;

										PlayerMng.GetInstance().TimelinePlayers.AddPlayer(playerData, false);

										// Face data already held by the tapped player is carried
										// over when the fetched record has none.
										if (!playerData.FaceDataReceived && selectPlayer_.FaceDataReceived)
										{
											playerData.FaceData = selectPlayer_.FaceData;
											playerData.FaceDataReceived = true;
										}

										selectPlayer_ = playerData;
										selectSnapshotKey_ = key2;

										// 相棒設定がされているなら補填
										if (!string.IsNullOrEmpty(playerData.BestFriendID))
										{
											List<string> playerIDs = new List<string>();
											playerIDs.Add(playerData.BestFriendID);
											TimelineDataHelper.RegisterAndRequestPlayersForBestFriend(playerIDs);
										}
									}
								}
							}

							// Step 10 is reached even when the reply holds no snapshots. Snapshot
							// then opens with the player as it was tapped.
							ChangeStep(10);
						};
						NetServiceLocator.GetService().SendRequest(request);

						// Step 1 idles until the callback moves to step 10.
						ChangeStep(1);
					}
					else
					{
						SetNextState(State.Timeline, false);
					}

					break;
				}

				case 1:			// 取得待ち
				{
					break;
				}

				case 10:		// 終了
				{
					FadeMng.GetInstance().StartFade(0.0f, 8);

					SetNextState(State.Snapshot, true);

					break;
				}
			}
		}

		/// <summary>
		/// 敵詳細表示の準備の更新
		/// </summary>
		private void ProcEnemyDetailPrepare()
		{
			switch (step_)
			{
				case 0:			// 敵情報読み込み
				{
					if (!string.IsNullOrEmpty(loadEnemyID_))
					{
						FadeMng.GetInstance().StartFade(-0.5f, 8);

						// ChangeStep(1) runs before the load call, so a completion that fires at
						// once still ends at step 10.
						ChangeStep(1);

						DataLoader.LoadAssetBundleIntoMemory(loadEnemyID_, () =>
						{
							// The enemy is built from the loaded ID once its bundle is in memory.
							selectEnemy_ = new EnemyData(loadEnemyID_);

							ChangeStep(10);
						});
					}
					else
					{
						SetNextState(State.Timeline, false);
					}

					break;
				}

				case 1:			// 取得待ち
				{
					break;
				}

				case 10:		// 終了
				{
					FadeMng.GetInstance().StartFade(0.0f, 8);

					SetNextState(State.EnemyDetail, true);

					break;
				}
			}
		}

		/// <summary>
		/// 前のコンテキストへ遷移
		/// </summary>
		private void TransToPrev()
		{
			// At the root nothing happens. Otherwise the index steps down, and the shared widget
			// of the context that is now current is cleared and refetched, because the contexts
			// above it refilled that widget.
			if (contextIndex_ > 0)
			{
				--contextIndex_;

				switch (contexts_[contextIndex_].GetMode())
				{
					case FollowStockContext.Mode.Follow:
					{
						followList_.ClearList();
						followerList_.ClearList();
						contexts_[contextIndex_].StartNet();

						break;
					}

					case FollowStockContext.Mode.Timeline:
					{
						// GetCurrentContext already returns the context just stepped down to, so
						// level 0 gets an empty container for that context's player.
						timelineLists_[0].SetTimelines(new TimelineContainer(), GetCurrentContext().GetPlayerID());
						contexts_[contextIndex_].StartNet();

						break;
					}

					case FollowStockContext.Mode.Search:
					{
						searchList_.ClearList();
						contexts_[contextIndex_].StartNet();

						break;
					}
				}
			}
		}

		/// <summary>
		/// 次のコンテキストに遷移
		/// </summary>
		private void TransToNext()
		{
			// Moves forward only when an entry exists beyond the current one. No entry is created
			// here.
			if (contextIndex_ < contexts_.Count - 1)
			{
				contextIndex_++;
			}
		}
		
		/// <summary>
		/// 新しいコンテキストに遷移
		/// </summary>
		/// <param name="context">遷移先のコンテキスト</param>
		private void TransToNew(FollowStockContext context)
		{
			// 現在のコンテキストより後にスタックされたコンテキストを全て解放
			while (contexts_.Count > contextIndex_ + 1)
			{
				// Entries above the current index are released, so going back and then opening a
				// new screen discards the old forward history. With three entries at index 0, two
				// are released and the new one becomes index 1.
				contexts_[contexts_.Count - 1].PreDestroy();
				contexts_.RemoveAt(contexts_.Count - 1);
			}

			// 後方に新しいコンテキストを積む
			contexts_.Add(context);
			contextIndex_++;
		}

		/// <summary>
		/// 現在のコンテキストを上書き
		/// </summary>
		/// <param name="context">上書き先のコンテキスト</param>
		private void TransOverwrite(FollowStockContext context)
		{
			// The replaced context is released, and the index stays the same.
			Debug.Assert(contextIndex_ >= 0 && contextIndex_ < contexts_.Count);
			if (contextIndex_ >= 0 && contextIndex_ < contexts_.Count)
			{
				contexts_[contextIndex_].PreDestroy();
				contexts_[contextIndex_] = context;
			}
		}

		/// <summary>
		/// 現在のコンテキストを取得
		/// </summary>
		/// <returns>現在のコンテキスト</returns>
		private FollowStockContext GetCurrentContext()
		{
			// The List indexer throws when contextIndex_ is out of range.
			Debug.Assert(contextIndex_ >= 0 && contextIndex_ < contexts_.Count);

			return contexts_[contextIndex_];
		}

		/// <summary>
		/// フォローリストコンテキストを作成
		/// </summary>
		/// <param name="player">プレイヤー</param>
		/// <returns>作成したフォローリストコンテキスト</returns>
		private FollowStockContext CreateFollowContext(PlayerData player)
		{
			// Both follow widgets are cleared and attached to the new context, which starts its
			// fetch at once. An earlier context that used them refills them when TransToPrev
			// returns to it.
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Follow, player);
			Debug.Assert(context != null);

			followList_.ClearList();
			followerList_.ClearList();

			// Marked as the local player only when the ID matches, and a null player never counts
			// as the local player.
			context.SetMyself((player != null) && (player.PlayerID == GameSave.PlayerID));
			context.SetStockList(followList_);
			context.SetSubStockList(followerList_);

			context.StartNet();

			return context;
		}

		/// <summary>
		/// フォローリストコンテキストを作成
		/// </summary>
		/// <param name="playerID">プレイヤーID</param>
		/// <returns>作成したフォローリストコンテキスト</returns>
		private FollowStockContext CreateFollowContext(string playerID)
		{
			// Same as the PlayerData overload but built from an ID. Init uses this overload for
			// the root context.
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Follow, playerID);
			Debug.Assert(context != null);

			followList_.ClearList();
			followerList_.ClearList();

			context.SetMyself(playerID == GameSave.PlayerID);
			context.SetStockList(followList_);
			context.SetSubStockList(followerList_);

			context.StartNet();

			return context;
		}

		/// <summary>
		/// 編集コンテキストを作成
		/// </summary>
		/// <param name="currentContext">現在のコンテキスト</param>
		/// <returns>作成した編集コンテキスト</returns>
		private FollowStockContext CreateEditContext(FollowStockContext currentContext)
		{
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Edit, GameSave.PlayerID);
			Debug.Assert(context != null);

			// The edit list is filled from the current context only when that context is a follow
			// list, and otherwise it keeps its earlier contents. No fetch is started here.
			if (currentContext.GetMode() == FollowStockContext.Mode.Follow)
			{
				editList_.SetupEditList(currentContext.GetPlayers(), currentContext.GetTimelines());
			}

			context.SetStockList(editList_);

			return context;
		}

		/// <summary>
		/// タイムラインコンテキストを作成
		/// </summary>
		/// <param name="player">プレイヤー</param>
		/// <returns>作成したタイムラインコンテキスト</returns>
		private FollowStockContext CreateTimelineContext(PlayerData player)
		{
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Timeline, player);
			Debug.Assert(context != null);

			// Level 0 is emptied for the new player, and the highlights on every level are cleared
			// before the context takes over level 0.
			timelineLists_[0].SetTimelines(new TimelineContainer(), player.PlayerID);

			for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
			{
				timelineLists_[i].ResetHighlightItemIndex();
			}

			context.SetTimelineList(timelineLists_[0]);

			context.StartNet();

			return context;
		}
		
		/// <summary>
		/// 検索コンテキストを作成
		/// </summary>
		/// <returns>作成した検索コンテキスト</returns>
		private FollowStockContext CreateSearchContext()
		{
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Search, GameSave.PlayerID);
			Debug.Assert(context != null);

			// A search context starts with an empty list and no fetch. SetupSearchDisp starts the
			// fetch once a name is entered.
			searchList_.ClearList();
			context.SetStockList(searchList_);

			return context;
		}

		/// <summary>
		/// テキストタグパーサを作成
		/// </summary>
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// テキストタグパーサを解放
		/// </summary>
		private void DestroyTagParser()
		{
			if (parser_ != null)
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}

		/// <summary>
		/// ハガキを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsBannerViewing()
		{
			// The banner is shown with both the follow list and the follower list.
			return (state_ == State.FollowList || state_ == State.FollowerList);
		}

		/// <summary>
		/// メニューを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsMenuViewing()
		{
			return (state_ == State.FollowList || state_ == State.FollowerList || state_ == State.Timeline);
		}

		/// <summary>
		/// フォローリストを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsFollowListViewing()
		{
			return (state_ == State.FollowList);
		}

		/// <summary>
		/// フォロワーリストを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsFollowerListViewing()
		{
			return (state_ == State.FollowerList);
		}

		/// <summary>
		/// 編集リストを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsEditListViewing()
		{
			return (state_ == State.Edit);
		}

		/// <summary>
		/// タイムラインリストを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsTimelineListViewing()
		{
			// False during the stamp steps, so the timeline lists are hidden and stop scrolling
			// while a stamp is chosen.
			return (state_ == State.Timeline && !IsStampListViewing());
		}

		/// <summary>
		/// 検索を見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsSearchViewing()
		{
			return (state_ == State.Search);
		}

		/// <summary>
		/// 検索リストを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsSearchListViewing()
		{
			return (state_ == State.Search);
		}

		/// <summary>
		/// スタンプリストを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsStampListViewing()
		{
			if (state_ == State.Timeline && step_ != STEP_TIMELINE_SELECT)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// スナップショットを見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsSnapshotViewing()
		{
			return (state_ == State.Snapshot);
		}

		/// <summary>
		/// スナップショット準備を見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsSnapshotPrepareViewing()
		{
			return (state_ == State.Snapshot_Prepare);
		}

		/// <summary>
		/// アイテム詳細表示を見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsItemDetailViewing()
		{
			return (state_ == State.ItemDetail);
		}

		/// <summary>
		/// アイテム詳細表示で表示しているアイテムが装備品？
		/// </summary>
		/// <returns>true=装備品、false=それ以外</returns>
		public bool IsItemDetailEquipmentViewing()
		{
			if (IsItemDetailViewing())
			{
				// True only in item detail, for a selectEquip_ whose ID is valid.
				return (selectEquip_ != null && selectEquip_.IsValidID());
			}

			return false;
		}

		/// <summary>
		/// 敵詳細表示を見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsEnemyDetailViewing()
		{
			return (state_ == State.EnemyDetail);
		}

		/// <summary>
		/// 敵詳細表示の準備を見てる？
		/// </summary>
		/// <returns>true=見てる、false=見てない</returns>
		public bool IsEnemyDetailPrepareViewing()
		{
			return (state_ == State.EnemyDetail_Prepare);
		}

		/// <summary>
		/// 個人ランキング詳細？
		/// </summary>
		/// <returns>true=個人ランキング詳細、false=そうじゃない</returns>
		public bool IsRankingDetailViewing()
		{
			// Only the Snapshot state can show the ranking page, and the snapshot widget's own
			// state tells which page is up.
			if (state_ == State.Snapshot)
			{
				return snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking;
			}

			return false;
		}

		/// <summary>
		/// 各リストを上の層から覆っている人が操作中？
		/// </summary>
		/// <returns>true=操作中、false=そうじゃない</returns>
		private bool IsStockListCovererOperating()
		{
			// A banner, search box, stamp list or dialog being touched blocks list scrolling. So
			// does any list's scroll bar being dragged.
			if (banner_ != null && banner_.IsOperating())
			{
				return true;
			}

			if (search_ != null && search_.IsOperating())
			{
				return true;
			}

			if (stampList_ != null && stampList_.IsOperating())
			{
				return true;
			}

			if (dlgWin_ != null && dlgWin_.IsOperating())
			{
				return true;
			}

			// あらかじめ、スクロールバーを動かしていたなら、
			// 奥のスクロールバーも動かさないようにしておき、
			// もし奥の引っ張りの最中なら、その引っ張りを止める
			if (followList_ != null && followList_.IsScrollBarOperating())
			{
				return true;
			}

			if (followerList_ != null && followerList_.IsScrollBarOperating())
			{
				return true;
			}

			if (editList_ != null && editList_.IsScrollBarOperating())
			{
				return true;
			}

			if (timelineLists_ != null)
			{
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
				{
					if (timelineLists_[i] != null && timelineLists_[i].IsScrollBarOperating())
					{
						return true;
					}
				}
			}

			if (searchList_ != null && searchList_.IsScrollBarOperating())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// スタンプリストを覆っている人が操作中？
		/// </summary>
		/// <returns>true=操作中、false=そうじゃない</returns>
		private bool IsStampListCovererOperating()
		{
			// Only the dialog and the stamp list's own scroll bar block stamp scrolling.
			if (dlgWin_ != null && dlgWin_.IsOperating())
			{
				return true;
			}

			// あらかじめ、スクロールバーを動かしていたなら、
			// 奥のスクロールバーも動かさないようにしておき、
			// もし奥の引っ張りの最中なら、その引っ張りを止める
			if (stampList_ != null && stampList_.IsScrollBarOperating())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// タイムラインリストのレベルを設定
		/// </summary>
		/// <param name="levelIndex">レベルのインデックス</param>
		private void SetCurrentLevel(int levelIndex)
		{
			Debug.Assert(levelIndex >= 0 && levelIndex < TIMELINE_LIST_LEVEL_MAX);
			currentLevel_ = levelIndex;
		}

		/// <summary>
		/// タイムラインリストのレベルを取得
		/// </summary>
		/// <returns>タイムラインリストのレベル</returns>
		private int GetCurrentLevel()
		{
			return currentLevel_;
		}

		/// <summary>
		/// 表示のタイムラインリストレベルを設定
		/// </summary>
		/// <param name="levelIndex">表示のレベルのインデックス</param>
		private void SetDispLevel(float levelIndex)
		{
			// dispLevel_ is fractional during slides, so the range check is done on floats from 0
			// to TIMELINE_LIST_LEVEL_MAX - 1.
			Debug.Assert(levelIndex >= 0.0f && levelIndex <= TIMELINE_LIST_LEVEL_MAX - 1);
			dispLevel_ = levelIndex;
		}

		/// <summary>
		/// 表示のタイムラインリストレベルを取得
		/// </summary>
		/// <returns>表示のタイムラインリストレベル</returns>
		private float GetDispLevel()
		{
			return dispLevel_;
		}

		/// <summary>
		/// タイムラインリストのレベルをリセット
		/// </summary>
		private void ResetLevelAndMove()
		{
			// Cancels a slide and returns input and display to level 0, scrolled to the bottom. It
			// also forgets the drill path and all highlights.
			CancelMove();

			SetCurrentLevel(0);
			SetDispLevel(0.0f);
			SetupTimelineScrollPosToBottom(0);

			rootTlData_ = null;
			descendIndexes_.Clear();

			if (timelineLists_ != null)
			{
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
				{
					if (timelineLists_[i] != null)
					{
						timelineLists_[i].ResetHighlightItemIndex();
					}
				}
			}
		}

		/// <summary>
		/// タイムラインリストの移動を更新
		/// </summary>
		private void ProcMove()
		{
			switch (moveStep_)
			{
				case 0:			// 非移動中
				{
					break;
				}

				case 1:			// 移動中
				{
					// Eases with a quarter sine: start + (end - start) * sin(pi/2 * count / 30).
					// Going from 0 to 1, count 15 gives sin(pi/4), about 0.71. At count 30 or more
					// the level snaps to 1 and the slide stops.
					dispLevel_ = moveStartLevel_ + ((moveEndLevel_ - moveStartLevel_) * Mathf.Sin((Mathf.PI * 0.5f) * moveCount_ / TIMELINE_LIST_MOVE_TIME));
					if (moveCount_ >= TIMELINE_LIST_MOVE_TIME)
					{
						dispLevel_ = moveEndLevel_;
						moveStep_ = 0;
					}

					break;
				}
			}
			
			// The counter grows on every frame, moving or not, by one unit per sixtieth of a
			// second. StartMove resets it to zero.
			moveCount_ += 60.0f * Time.deltaTime;
		}

		/// <summary>
		/// タイムラインリストの移動を開始
		/// </summary>
		/// <param name="targetLevelIndex">移動先のタイムラインリストレベルのインデックス</param>
		private void StartMove(int targetLevelIndex)
		{
			// Starts from the displayed level, so a slide begun during another slide continues
			// from where the screen is.
			moveStartLevel_ = dispLevel_;
			moveEndLevel_ = targetLevelIndex;
			moveStep_ = 1;
			moveCount_ = 0.0f;
		}

		/// <summary>
		/// タイムラインリストの移動を中止
		/// </summary>
		private void CancelMove()
		{
			moveStep_ = 0;
			moveCount_ = 0.0f;
			dispLevel_ = moveStartLevel_;		// 今の表示位置は移動開始時の状態に戻す
		}

		/// <summary>
		/// タイムラインリストのスクロール制限を全てセットアップして、適用
		/// </summary>
		private void SetupAndApplyTimelineScrollLimitAll()
		{
			// 各レベルのスクロールリミット設定
			for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; i++)
			{
				SetupAndApplyTimelineScrollLimit(i);
			}
		}

		/// <summary>
		/// タイムラインリストのスクロール制限をセットアップして、適用
		/// </summary>
		/// <param name="levelIndex">リストレベルのインデックス</param>
		private void SetupAndApplyTimelineScrollLimit(int levelIndex)
		{
			SetupTimelineScrollLimit(levelIndex);
			ApplyTimelineScrollLimit(levelIndex);
		}

		/// <summary>
		/// タイムラインリストのスクロール制限をセットアップ
		/// </summary>
		/// <param name="levelIndex">リストレベルのインデックス</param>
		private void SetupTimelineScrollLimit(int levelIndex)
		{
			Debug.Assert(levelIndex >= 0 && levelIndex < TIMELINE_LIST_LEVEL_MAX);

			ScrollInfo scrollInfo = timelineScrollInfoes_[levelIndex];
			if (timelineLists_ != null && timelineLists_[levelIndex] != null)
			{
				scrollInfo.SetScrollLimit(timelineLists_[levelIndex].GetScrollLimitRect());
			}
		}

		/// <summary>
		/// タイムラインリストのスクロール制限を適用
		/// </summary>
		/// <param name="levelIndex">リストレベルのインデックス</param>
		private void ApplyTimelineScrollLimit(int levelIndex)
		{
			Debug.Assert(levelIndex >= 0 && levelIndex < TIMELINE_LIST_LEVEL_MAX);

			ScrollInfo scrollInfo = timelineScrollInfoes_[levelIndex];
			scrollInfo.ApplyScrollLimit();
		}

		/// <summary>
		/// タイムラインリストのスクロール位置を一番下にセットアップ
		/// </summary>
		/// <param name="levelIndex">リストレベルのインデックス</param>
		private void SetupTimelineScrollPosToBottom(int levelIndex)
		{
			Debug.Assert(levelIndex >= 0 && levelIndex < TIMELINE_LIST_LEVEL_MAX);
			
			ScrollInfo scrollInfo = timelineScrollInfoes_[levelIndex];
			if (timelineLists_ != null && timelineLists_[levelIndex] != null)
			{
				// The bottom is taken to be the limit's yMin. The scroll info is cleared before
				// the position is set.
				float scrollLimitMinY = timelineLists_[levelIndex].GetScrollLimitRect().yMin;

				Vector2 newestScrollPos = new Vector2(0.0f, scrollLimitMinY);
				scrollInfo.Clear();
				scrollInfo.SetScrollPos(newestScrollPos);
			}
		}

		/// <summary>
		/// タイムラインリストのスクロール制限を更新
		/// </summary>
		private void SetupAndApplyTimelineScrollLimitForRefresh()
		{
			SetupTimelineScrollLimitForRefresh();
			ApplyTimelineScrollLimitForRefresh();
		}

		/// <summary>
		/// タイムラインリストのスクロール制限を更新
		/// </summary>
		private void SetupTimelineScrollLimitForRefresh()
		{
			if (timelineLists_ != null && timelineLists_[0] != null)
			{
				// The refresh tracker uses level 0's separate refresh limit rect.
				timelineScrollInfoForRefresh_.SetScrollLimit(timelineLists_[0].GetScrollLimitRectForRefresh());
			}
		}

		/// <summary>
		/// タイムラインリストのスクロール制限を更新
		/// </summary>
		private void ApplyTimelineScrollLimitForRefresh()
		{
			timelineScrollInfoForRefresh_.ApplyScrollLimit();
		}

		/// <summary>
		/// 作成中のタイムラインのイベントIDを取得する
		/// </summary>
		public FollowUty.FixedSizeQueue<TimelineEventInfo> GetSelectItemIDs()
		{
			// Exposes the queue that timeline taps fill in SetupTimelineListDisp.
			return selectItemIDs_;
		}
	}
}
