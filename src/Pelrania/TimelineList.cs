/*
 * Shows a vertically scrolling list of timeline entries through a fixed pool of ITEM_NUM item
 * views that are reassigned to entries as the list scrolls. Each Update first rebuilds
 * itemTimelines_ in ascending date order from one source, picked in this order: another player's
 * container from SetTimelines, the sub-events reached from a parent entry through descendIndexes_,
 * or the manager's received timelines. It then derives the visible item count and the scroll
 * limits from that count. The display pass places the scroll bar, the pull-refresh indicator and
 * every pooled item, and latches button decisions into flags and result indexes that callers read
 * and clear with the Reset methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania {	// Pelraniaプロジェクトで使用するものを記述できます
	/// <summary>
	/// TLリスト.
	/// </summary>
	public class TimelineList {

		/// <summary>
		/// Size of the pool of item views; entries beyond this count reuse the same views as the
		/// list scrolls, so every loop over items_ runs to this bound.
		/// </summary>
		private const int ITEM_NUM = 20;

		/// <summary>
		/// Pull-refresh travel as a multiple of one item height; at 1.0 the pull range is exactly
		/// one item tall.
		/// </summary>
		private const float SCRL_REFRESH_MOVE_DIST_RATIO = 1.0f;

		// ディスプレイオブジェクト.
		private DispObject dispObj_ = null;

		// TLアイテム.
		private TimelineItem[] items_ = null;

		// 親TL.
		private TimelineData parentTimeline_ = null;

		// 子孫TLインデックス.
		private List<int> descendIndexes_ = null;

		// 他プレイヤー用TL.
		private TimelineContainer extTimelines_ = null;

		// 他プレイヤープレイヤーID.
		private string extTimelinePlayerID_ = null;

		// アイテム表示用TLリスト.
		private List<TimelineData> itemTimelines_ = null;

		// 作業用TLリスト.
		private List<TimelineData> workTimelines_ = null;

		// 「つぶやき」送信ボタン用TL.
		private TimelineData sendStampTimeline_ = null;

		// 「つぶやき」送信ボタン文字列.
		private string sendStampButtonText_ = null;

		// 日付時刻表示中か.
		private bool isDateTimeDisp_;

		// プレイヤー勲章表示中か.
		private bool isPlayerMedalUse_;

		// 表示中か.
		private bool isDisp_;

		// 操作可能か.
		private bool isOperate_;

		// 表示座標.
		private Vector3 pos_;

		// スクロール位置.
		private Vector2 scrollPos_;

		// スクロール限界.
		private Rect scrollLimitRect_;

		// 引っ張り更新用スクロール位置.
		private Vector2 scrollPosForRefresh_;

		// 引っ張り更新用スクロール限界.
		private Rect scrollLimitRectForRefresh_;

		// アイテムの要素数.
		private int itemElemNum_;

		// アイテムの表示数.
		private int itemDispNum_;

		// アイテムの表示開始座標.
		private Vector3 itemDispBasePos_;

		// アイテムの表示サイズ.
		private Vector2 itemDispSize_;
   
		// 「改」付き名前.
		private string winModifiedName_ = null;

		// スクロールバー.
		private ScrollBar scrlBar_ = null;
		// 引っ張り更新.
		private ScrollRefresh scrlRefresh_ = null;

		// テキストタグパーサー.
		private TextTagParser parser_ = null;

		// 決定したか.
		private bool isDecide_;
		// アイコンボタン決定したか.
		private bool isIconButtonDecide_;
		// +ボタン決定したか.
		private bool isAddButtonDecide_;
		// 結果レスポンスボタンインデックス.
		private int resultButtonIndex_;
		// 結果TLアイテムインデックス.
		private int resultItemIndex_;

		// ハイライトTLアイテムインデックス.
		private int highlightItemIndex_;
		// ハイライトTLアイテムTLキー.
		private string highlightItemTimelineKey_;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public TimelineList(int levelIndex, TimelineList shareList) {
			// levelIndex names the GameObject and items; only level 0 gets a pull-refresh control.
			Init(levelIndex, shareList);
		}

		/// <summary>
		/// 解放直前処理.
		/// </summary>
		public void PreDestroy() {
			// Releases all owned objects; the list must not be updated after this, since fields
			// such as items_ and descendIndexes_ become null.
			Term();
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void Update() {
			// Info must run first because the display pass reads itemElemNum_, the scroll limits
			// and the clamped scroll position that it produces.
			UpdateInfo();
			UpdateDisp();
		}

		/// <summary>
		/// 情報更新.
		/// </summary>
		public void UpdateInfo() {
			// SetupDispInfo builds the scroll limit from itemElemNum_, so the entry list has to be
			// rebuilt before it.
			SetupItemInfo();
			SetupDispInfo();
		}

		/// <summary>
		/// 表示更新.
		/// </summary>
		public void UpdateDisp() {
			// Item placement reads scroll and highlight state but not the scroll bar, so only the
			// first three steps could be reordered freely.
			SetupDisp();
			SetupScrollBarDisp();
			SetupScrollRefreshDisp();
			SetupItemDisp();
		}

		/// <summary>
		/// ゲームオブジェクト取得.
		/// </summary>
		/// <returns>ゲームオブジェクト</returns>
		public GameObject GetGameObject() {
			// Returns null once Term has cleared dispObj_.
			if (dispObj_ != null) {
				return dispObj_.GetGameObject();
			}
			return null;
		}

		/// <summary>
		/// 親TLのセット.
		/// </summary>
		/// <param name="parentTimeline">親TL</param>
		/// <param name="descendIndexes">子孫TLインデックス</param>
		public void SetParentTimeline(TimelineData parentTimeline, List<int> descendIndexes = null) {
			// The indexes are copied into the list's own buffer, so later changes to the caller's
			// list have no effect.
			parentTimeline_ = parentTimeline;
			descendIndexes_.Clear();
			if (descendIndexes != null) {
				descendIndexes_.AddRange(descendIndexes);
			}
		}

		/// <summary>
		/// 親TLの取得.
		/// </summary>
		public TimelineData GetParentTimeline() {
			return parentTimeline_;
		}
		
		/// <summary>
		/// 親TLが等しいか.
		/// </summary>
		/// <param name="parentTimeline">親TL</param>
		/// <param name="descendIndexes">子孫TLインデックス</param>
		/// <returns>等しいか</returns>
		public bool IsParentTimelineEqual(TimelineData parentTimeline, List<int> descendIndexes = null) {
			// Parents are compared by reference, not by content.
			if (parentTimeline != parentTimeline_) {
				return false;
			}

			// A null list counts as equal only to an empty stored path, so null and an empty list
			// match each other.
			if (descendIndexes != null) {
				if (descendIndexes.Count != descendIndexes_.Count) {
					return false;
				}

				// 要素単位で調べる.
				for (int i = 0; i < descendIndexes.Count; i++) {
					if (descendIndexes[i] != descendIndexes_[i]) {
						return false;
					}
				}
			}
			else {
				if (descendIndexes_.Count > 0) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// 他プレイヤーのTLのセット.
		/// </summary>
		/// <param name="timelines">TL</param>
		/// <param name="playerID">プレイヤーID</param>
		public void SetTimelines(TimelineContainer timelines, string playerID) {
			// When set, this container overrides any parent timeline on the next SetupItemInfo;
			// passing null returns to the parent or received-timeline source.
			extTimelines_ = timelines;
			extTimelinePlayerID_ = playerID;
		}

		/// <summary>
		/// 他プレイヤーのTLの取得.
		/// </summary>
		/// <returns>他プレイヤーのTL</returns>
		public TimelineContainer GetTimelines() {
			return extTimelines_;
		}

		/// <summary>
		/// 日付時刻表示のセット.
		/// </summary>
		/// <param name="isDisp">表示中か</param>
		public void SetDateTimeDisp(bool isDisp) {
			isDateTimeDisp_ = isDisp;
		}

		/// <summary>
		/// 日付時刻表示判定.
		/// </summary>
		/// <returns>日付時刻表示中か</returns>
		public bool IsDateTimeDisp() {
			return isDateTimeDisp_;
		}

		/// <summary>
		/// プレイヤー勲章使用のセット.
		/// </summary>
		/// <param name="isUse">使用中か</param>
		public void SetPlayerMedalUse(bool isUse) {
			isPlayerMedalUse_ = isUse;
		}
		
		/// <summary>
		/// プレイヤー勲章使用判定.
		/// </summary>
		/// <returns>使用中か</returns>
		public bool IsPlayerMedalUse() {
			return isPlayerMedalUse_;
		}

		/// <summary>
		/// タッチ可能フラグの設定.
		/// </summary>
		/// <param name="isUIEnable">タッチ可能か</param>
		public void SetUIEnable(bool isUIEnable) {
			// Forwards the flag to each part that exists; pull-refresh is absent on lists above
			// level 0.
			if (scrlBar_ != null) {
				scrlBar_.SetUIEnable(isUIEnable);
			}
			if (scrlRefresh_ != null) {
				scrlRefresh_.SetUIEnable(isUIEnable);
			}
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].SetUIEnable(isUIEnable);
					}
				}
			}
		}

		/// <summary>
		/// 表示のセット.
		/// </summary>
		/// <param name="isDisp">表示中か</param>
		public void SetDisp(bool isDisp) {
			// Applies the change without the immediate flag.
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示のセット.
		/// </summary>
		/// <param name="isDisp">表示中か</param>
		/// <param name="isImmediately">即時反映か</param>
		public void SetDisp(bool isDisp, bool isImmediately) {
			// The flag is also reapplied each frame by the Setup*Disp methods; only this call
			// passes isImmediately through.
			isDisp_ = isDisp;
			if (scrlBar_ != null) {
				scrlBar_.SetDisp(isDisp_, isImmediately);
			}
			if (scrlRefresh_ != null) {
				scrlRefresh_.SetDisp(isDisp_, isImmediately);
			}
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		/// <summary>
		/// 表示判定
		/// </summary>
		public bool IsDisp() {
			return isDisp_;
		}

		/// <summary>
		/// 操作のセット.
		/// </summary>
		/// <param name="isOperate">操作可能か</param>
		public void SetOperate(bool isOperate) {
			isOperate_ = isOperate;
		}

		/// <summary>
		/// 操作判定
		/// </summary>
		public bool IsOperate() {
			return isOperate_;
		}

		/// <summary>
		/// 座標のセット.
		/// </summary>
		/// <param name="pos">座標</param>
		public void SetPos(Vector3 pos) {
			pos_ = pos;
		}

		/// <summary>
		/// スクロール位置のセット.
		/// </summary>
		/// <param name="scrollPos">位置</param>
		public void SetScrollPos(Vector2 scrollPos) {
			scrollPos_ = scrollPos;
		}

		/// <summary>
		/// スクロール位置の取得
		/// </summary>
		public Vector2 GetScrollPos() {
			return scrollPos_;
		}

		/// <summary>
		/// スクロール限界範囲の取得
		/// </summary>
		public Rect GetScrollLimitRect() {
			return scrollLimitRect_;
		}

		/// <summary>
		/// 引っ張り更新用スクロール位置のセット.
		/// </summary>
		/// <param name="scrollPos">位置</param>
		public void SetScrollPosForRefresh(Vector2 scrollPos) {
			scrollPosForRefresh_ = scrollPos;
		}

		/// <summary>
		/// 引っ張り更新用スクロール位置の取得
		/// </summary>
		public Vector2 GetScrollPosForRefresh() {
			return scrollPosForRefresh_;
		}

		/// <summary>
		/// 引っ張り更新用スクロール限界範囲の取得
		/// </summary>
		public Rect GetScrollLimitRectForRefresh() {
			return scrollLimitRectForRefresh_;
		}

		/// <summary>
		/// スクロールバー操作中取得.
		/// </summary>
		/// <returns>操作中か</returns>
		public bool IsScrollBarOperating() {
			// Without a scroll bar no operation can be in progress, so false is returned.
			if (scrlBar_ != null) {
				return scrlBar_.IsButtonOperating();
			}
			return false;
		}

		/// <summary>
		/// スクロールバードラッグ中取得.
		/// </summary>
		/// <returns>ドラッグ中か</returns>
		public bool IsScrollBarDragging() {
			if (scrlBar_ != null) {
				return scrlBar_.IsButtonDragging();
			}
			return false;
		}

		/// <summary>
		/// スクロールバードラッグ位置取得.
		/// </summary>
		/// <returns>ドラッグ位置</returns>
		public Vector2 GetScrollBarDraggingPosRatio() {
			// Returns the zero vector when there is no scroll bar.
			if (scrlBar_ != null) {
				return scrlBar_.GetButtonDraggingPosRatio();
			}
			return Vector2.zero;
		}

		/// <summary>
		/// スクロールバーボタンリセット.
		/// </summary>
		public void ResetScrollBarButton() {
			if (scrlBar_ != null) {
				scrlBar_.ResetButton();
			}
		}

		/// <summary>
		/// 適切な表示サイズの取得.
		/// </summary>
		/// <returns>適切な表示サイズ</returns>
		public static Vector2 GetSuitableDispSize() {
			// Full screen size in layout units, minus the heights of the navigation bar and tab
			// bar; for example a 1136 high screen at ratio 1 with bars of 88 and 100 gives 948.
			Vector2 dispSizeNaviBar = HomeNaviBar.GetSuitableDispSize();
			Vector2 dispSizeTabBar = HomeTab.GetSuitableDispSize();
			Vector2 dispSize;
			float resolutionRatio = GameConst.GetResolutionRatio();
			dispSize.x = GameConst.GetResolution().x / resolutionRatio;
			dispSize.y = GameConst.GetResolution().y / resolutionRatio - (dispSizeNaviBar.y + dispSizeTabBar.y);
			return dispSize;
		}

		/// <summary>
		/// ボタン系のリセット.
		/// </summary>
		public void ResetAllButton() {
			// Clears pending button state in every pooled item.
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].ResetAllButton();
					}
				}
			}
		}

		/// <summary>
		/// 決定したか取得.
		/// </summary>
		/// <returns>決定したか</returns>
		public bool IsDecide() {
			return isDecide_;
		}

		/// <summary>
		/// 決定解除リセット.
		/// </summary>
		public void ResetDecide() {
			// The decide flags stay set until the caller clears them, since SetupItemDisp only
			// ever sets them to true.
			isDecide_ = false;
		}

		/// <summary>
		/// アイコンボタン決定したか取得.
		/// </summary>
		/// <returns>アイコンボタン決定したか</returns>
		public bool IsIconButtonDecide() {
			return isIconButtonDecide_;
		}

		/// <summary>
		/// アイコンボタン決定解除リセット.
		/// </summary>
		public void ResetIconButtonDecide() {
			isIconButtonDecide_ = false;
		}

		/// <summary>
		/// +ボタン決定したか取得.
		/// </summary>
		/// <returns>+ボタン決定したか</returns>
		public bool IsAddButtonDecide() {
			return isAddButtonDecide_;
		}
		
		/// <summary>
		/// +ボタン決定解除リセット.
		/// </summary>
		public void ResetAddButtonDecide() {
			isAddButtonDecide_ = false;
		}

		/// <summary>
		/// 結果レスポンスボタンインデックス.
		/// </summary>
		/// <returns>結果レスポンスボタンインデックス</returns>
		public int GetResultButtonIndex() {
			return resultButtonIndex_;
		}

		/// <summary>
		/// 結果TLアイテムインデックス.
		/// </summary>
		/// <returns>結果TLアイテムインデックス</returns>
		public int GetResultItemIndex() {
			return resultItemIndex_;
		}

		/// <summary>
		/// 結果PlayerDataの取得
		/// </summary>
		/// <returns>結果PlayerData</returns>
		public PlayerData GetResultButtonPlayerData() {
			// resultButtonIndex_ is a pool slot, not an entry index, so it is bounded by ITEM_NUM
			// and reads the data currently held by that slot.
			if ((items_ != null) && (resultButtonIndex_ >= 0) && (resultButtonIndex_ < ITEM_NUM)) {
				return items_[resultButtonIndex_].GetIconPlayerData();
			}
			return null;
		}

		/// <summary>
		/// 結果経験者PlayerDataの取得
		/// </summary>
		/// <returns>結果経験者PlayerData</returns>
		public PlayerData GetResultButtonFacePlayerData() {
			if ((items_ != null) && (resultButtonIndex_ >= 0) && (resultButtonIndex_ < ITEM_NUM)) {
				return items_[resultButtonIndex_].GetIconFacePlayerData();
			}
			return null;
		}

		/// <summary>
		/// 結果ItemIDの取得
		/// </summary>
		/// <returns>結果ItemID</returns>
		public string GetResultButtonItemID() {
			if ((items_ != null) && (resultButtonIndex_ >= 0) && (resultButtonIndex_ < ITEM_NUM)) {
				return items_[resultButtonIndex_].GetIconItemID();
			}
			return null;
		}

		/// <summary>
		/// 結果TLの取得
		/// </summary>
		/// <returns>結果TL</returns>
		public TimelineData GetResultItemTimeline() {
			// resultItemIndex_ is an entry index, so it is checked against itemElemNum_; it refers
			// to the list as rebuilt on the latest update.
			if ((itemTimelines_ != null) && (resultItemIndex_ >= 0) && (resultItemIndex_ < itemElemNum_)) {
				return itemTimelines_[resultItemIndex_];
			}
			return null;
		}

		/// <summary>
		/// 最古TLの取得.
		/// </summary>
		/// <returns>最古TL</returns>
		public TimelineData GetOldestTimeline() {
			// The list is sorted by ascending date, so index 0 holds the oldest entry.
			if ((itemTimelines_ != null) && (itemElemNum_ > 0)) {
				return itemTimelines_[0];
			}
			return null;
		}

		/// <summary>
		/// 最新TLの取得.
		/// </summary>
		/// <returns>最新TL</returns>
		public TimelineData GetNewestTimeline() {
			if ((itemTimelines_ != null) && (itemElemNum_ > 0)) {
				// The send-stamp entry is dated DateTime.MaxValue, so when present it is the one
				// returned here.
				return itemTimelines_[itemElemNum_ - 1];
			}
			return null;
		}

		/// <summary>
		/// TL数の取得.
		/// </summary>
		/// <returns>TL数</returns>
		public int GetTimelineNum() {
			return itemElemNum_;
		}

		/// <summary>
		/// ハイライトTLアイテムインデックスの設定.
		/// </summary>
		/// <param name="itemIndex">ハイライトTLアイテムインデックス</param>
		public void SetHighlightItemIndex(int itemIndex) {
			// The entry key is stored as well so the highlight can follow the same entry when the
			// list is rebuilt and indexes shift.
			highlightItemIndex_ = itemIndex;
			highlightItemTimelineKey_ = null;
			if ((itemTimelines_ != null) && (itemIndex >= 0) && (itemIndex < itemElemNum_)) {
				highlightItemTimelineKey_ = itemTimelines_[itemIndex].Key;
			}
		}

		/// <summary>
		/// ハイライトTLアイテムインデックスのリセット.
		/// </summary>
		public void ResetHighlightItemIndex() {
			// -1 means no highlight; SetupItemDisp only compares indexes when this value is zero
			// or above.
			highlightItemIndex_ = -1;
			highlightItemTimelineKey_ = null;
		}

		/// <summary>
		/// ハイライトTLアイテムインデックスの取得.
		/// </summary>
		/// <returns>ハイライトTLアイテムインデックス</returns>
		public int GetHighlightItemIndex() {
			// Searches for the stored key first; if it is empty or no longer found, the raw stored
			// index is returned instead.
			if ((itemTimelines_ != null) && (!string.IsNullOrEmpty(highlightItemTimelineKey_))) {
				for (int i = 0; i < itemElemNum_; i++) {
					if (itemTimelines_[i].Key == highlightItemTimelineKey_) {
						return i;
					}
				}
			}
			return highlightItemIndex_;
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init(int levelIndex, TimelineList shareList) {
			// 表示オブジェクト生成.
			dispObj_ = new DispObject();
			Debug.Assert(dispObj_ != null);

			// ゲームオブジェクト生成.
			GameObject gameObj = new GameObject("TimelineList_" + levelIndex);
			// The GameObject is named from the level index, e.g. level 0 gives TimelineList_0.
			Debug.Assert(gameObj != null);

			// ゲームオブジェクトのセットアップ.
			dispObj_.SetGameObject(gameObj);

			// トランスフォームのセットアップ.
			dispObj_.SetTransform(gameObj.transform);

			// スクロールバー作成.
			scrlBar_ = new ScrollBar(null);
			Debug.Assert(scrlBar_ != null);

			// 引っ張り更新.
			if (levelIndex == 0) {
				// Only the top-level list has pull-to-refresh; deeper lists leave scrlRefresh_
				// null and every use checks for that.
				scrlRefresh_ = new ScrollRefresh(null);
				Debug.Assert(scrlRefresh_ != null);
				// Pull-refresh is driven from the lower end of the list.
				scrlRefresh_.SetMode(ScrollRefresh.Mode.LowerEnd);
			}

			// 親子関係をセット.
			scrlBar_.SetParentGameObject(gameObj);
			if (scrlRefresh_ != null) {
				scrlRefresh_.SetParentGameObject(gameObj);
			}

			// TLアイテムリスト作成.
			items_ = new TimelineItem[ITEM_NUM];
			Debug.Assert(items_ != null);
			// Every item view is created up front and parented to the list's GameObject.
			for (int i = 0; i < ITEM_NUM; i++) {
				// 各アイテム生成.
				if (i == 0) {
					// Slot 0 is built without a reference item.
					items_[i] = new TimelineItem(levelIndex, i, gameObj, null);
				}
				else {
					// Every other slot receives slot 0 as its reference item.
					items_[i] = new TimelineItem(levelIndex, i, gameObj, items_[0]);
				}
				Debug.Assert(items_[i] != null);
				items_[i].SetMode(TimelineItem.Mode.Timeline);
			}

			// パーサー作成.
			CreateTagParser();

			// メンバ初期化.
			parentTimeline_ = null;
			// descendIndexes_ must exist before SetParentTimeline, which clears it without a null
			// check.
			descendIndexes_ = new List<int>();
			extTimelines_ = null;
			extTimelinePlayerID_ = null;
			itemTimelines_ = new List<TimelineData>();
			workTimelines_ = new List<TimelineData>();
			sendStampTimeline_ = null;
			// The send button label is read once here and reused on every update.
			sendStampButtonText_ = TextMng.GetTextObj("MES_Follow_Menu_SendStamp").GetDispText(0);
			isDateTimeDisp_ = false;
			isPlayerMedalUse_ = false;
			isDisp_ = true;
			isOperate_ = true;
			pos_ = Vector3.zero;
			scrollPos_ = Vector2.zero;
			// A zero rectangle means no scrolling until SetupDispInfo computes real limits.
			scrollLimitRect_ = Rect.MinMaxRect(0, 0, 0, 0);
			scrollPosForRefresh_ = Vector2.zero;
			scrollLimitRectForRefresh_ = Rect.MinMaxRect(0, 0, 0, 0);
			itemElemNum_ = 0;
			itemDispNum_ = 0;
			itemDispBasePos_ = Vector3.zero;
			itemDispSize_ = Vector2.zero;
			isDecide_ = false;
			isIconButtonDecide_ = false;
			isAddButtonDecide_ = false;
			// Result indexes start at slot and entry 0, so reading results before any decision
			// returns the first slot or entry.
			resultButtonIndex_ = 0;
			resultItemIndex_ = 0;
			// -1 with a null key means nothing is highlighted.
			highlightItemIndex_ = -1;
			highlightItemTimelineKey_ = null;
		}

		/// <summary>
		/// 開放処理.
		/// </summary>
		private void Term() {
			// メンバ開放.
			parentTimeline_ = null;
			descendIndexes_ = null;
			extTimelines_ = null;
			itemTimelines_ = null;
			workTimelines_ = null;
			// The send-stamp entry is created by this list, so it is released here along with it.
			if (sendStampTimeline_ != null) {
				sendStampTimeline_.PreDestroy();
				sendStampTimeline_ = null;
			}
			DestroyTagParser();

			// TLアイテム開放.
			if (items_ != null) {
				// Each pooled view is released before the array is dropped.
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].PreDestroy();
						items_[i] = null;
					}
				}
				items_ = null;
			}

			// 親子関係を切る.
			if (scrlRefresh_ != null) {
				// Parent links are cut before the controls are released.
				scrlRefresh_.SetParentGameObject(null);
			}
			if (scrlBar_ != null) {
				scrlBar_.SetParentGameObject(null);
			}

			// スクロールバー開放.
			if (scrlRefresh_ != null) {
				scrlRefresh_.PreDestroy();
				scrlRefresh_ = null;
			}
			if (scrlBar_ != null) {
				scrlBar_.PreDestroy();
				scrlBar_ = null;
			}

			// 表示オブジェクト開放.
			if (dispObj_ != null) {
				// Destroying the list's GameObject also removes the child objects parented to it.
				GameObject gameObj = dispObj_.GetGameObject();
				if (gameObj != null) {
					GameObject.Destroy(gameObj);
					dispObj_.SetGameObject(null);
				}
				dispObj_ = null;
			}
		}

		/// <summary>
		/// 情報のセットアップ.
		/// </summary>
		private void SetupItemInfo() {
			// 親TL, 他プレイヤーTLがあれば上書き.
			if (extTimelines_ != null) {
				// 非送信稼働中の衝突を回避するため、ゼロ個のTLはBuildTLPackで削除済みだが、念の為、入っていても弾くようにする.
				int timelineNum = extTimelines_.GetTimelineNum();
				// Both lists are cleared before filling so entries from the previous frame do not
				// carry over.
				itemTimelines_.Clear();
				workTimelines_.Clear();
				for (int i = 0; i < timelineNum; i++) {
					TimelineData timeline = extTimelines_.GetTimeline(i);
					// Null entries and entries with EventType None are dropped from the container.
					if ((timeline != null) && (timeline.EventType != TimelineEventType.None)) {
						workTimelines_.Add(timeline);
					}
				}

				// フォローしているときはつぶやきボタンを入れておく.
				if ((!string.IsNullOrEmpty(extTimelinePlayerID_)) && (FollowData.Follow.IsContainedInMyFollowings(extTimelinePlayerID_))) {
					// The send button entry is added only when a player ID is set and that player
					// is among the local player's followings.
					if (sendStampTimeline_ == null) {
						// 作っていなければ作成（プレイヤーIDは外部更新）.
						sendStampTimeline_ = new TimelineData();
						// The entry is created once and kept across frames so its identity stays
						// stable.
						sendStampTimeline_.PlayerID = extTimelinePlayerID_;
						// The maximum date places this entry last after the ascending sort.
						sendStampTimeline_.Date = DateTime.MaxValue;
					}
					else {
						// The same entry is reused when the shown player changes, with only the ID
						// updated.
						if (sendStampTimeline_.PlayerID != extTimelinePlayerID_) {
							sendStampTimeline_.PlayerID = extTimelinePlayerID_;
						}
					}
					// SetupItemDisp draws a send button for an entry whose EventType is None;
					// source entries of that type are filtered out above.
					workTimelines_.Add(sendStampTimeline_);
				}

				// 日付昇順.
				itemTimelines_.AddRange(workTimelines_.OrderBy(tl => tl.Date.Ticks).ToList());
				// workTimelines_ is only scratch space and is emptied after each use.
				workTimelines_.Clear();

				// itemElemNum_ drives the scroll limits and the slot-to-entry mapping in the
				// display pass.
				itemElemNum_ = itemTimelines_.Count;
				
			}
			else if (parentTimeline_ != null) {
				// 空を挟んだら強制終了.
				TimelineData timeline = parentTimeline_;
				// Walks down the nested sub-events, one index per level, starting at the parent.
				if (descendIndexes_ != null) {
					foreach (int descendIndex in descendIndexes_) {
						// A null entry at any level ends the walk, leaving timeline null and the
						// list empty.
						if (timeline == null) {
							break;
						}
						// An out-of-range index or a missing SubEvents array also ends the walk as
						// null.
						if ((timeline.SubEvents != null) && (descendIndex >= 0) && (descendIndex < timeline.SubEvents.Length)) {
							timeline = timeline.SubEvents[descendIndex];
						}
						else {
							timeline = null;
						}
					}
				}

				// 日付順.
				itemTimelines_.Clear();
				// An unresolved path yields an empty list and itemElemNum_ of zero.
				workTimelines_.Clear();
				if (timeline != null) {
					// SubEventNum is trusted only as far as the array length allows; the checks
					// below stop at whichever ends first.
					int subEventNum = timeline.SubEventNum;
					for (int i = 0; i < subEventNum; i++) {
						// 空を挟んだら強制終了.
						if (timeline.SubEvents == null) {
							// With no array there are no children to collect.
							break;
						}
						if (i >= timeline.SubEvents.Length) {
							break;
						}
						// Null children and children with EventType None are skipped, as in the
						// other sources.
						if ((timeline.SubEvents[i] != null) && (timeline.SubEvents[i].EventType != TimelineEventType.None)) {
							workTimelines_.Add(timeline.SubEvents[i]);
						}
					}
				}

				// 日付昇順.
				itemTimelines_.AddRange(workTimelines_.OrderBy(tl => tl.Date.Ticks).ToList());
				// OrderBy is a stable sort, so entries with equal dates keep their order from the
				// source.
				workTimelines_.Clear();

				// Same count update as for the other sources.
				itemElemNum_ = itemTimelines_.Count;
			}
			else {
				// 今回は受信TL.
				TimelineContainer timelines = TimelineMng.GetInstance().ReceiveTimelines;
				// 非送信稼働中の衝突を回避するため、ゼロ個のTLはBuildTLPackで削除済みだが、念の為、入っていても弾くようにする.
				int timelineNum = timelines.GetTimelineNum();
				// This branch runs when neither another player's container nor a parent entry is
				// set.
				itemTimelines_.Clear();
				workTimelines_.Clear();
				for (int i = 0; i < timelineNum; i++) {
					// Null entries and entries with EventType None are skipped.
					if ((timelines.GetTimeline(i) != null) && (timelines.GetTimeline(i).EventType != TimelineEventType.None)) {
						workTimelines_.Add(timelines.GetTimeline(i));
					}
				}

				// 日付昇順.
				itemTimelines_.AddRange(workTimelines_.OrderBy(tl => tl.Date.Ticks).ToList());
				// The scratch list is emptied once the sorted copy is taken.
				workTimelines_.Clear();

				// The count is refreshed on every update.
				itemElemNum_ = itemTimelines_.Count;
			}
		}

		/// <summary>
		/// 表示情報のセットアップ.
		/// </summary>
		private void SetupDispInfo() {
			// Bar sizes are read every update, so layout follows any change in them.
			Vector2 dispSizeNaviBar = HomeNaviBar.GetSuitableDispSize();
			Vector2 dispSizeTabBar = HomeTab.GetSuitableDispSize();
			itemDispSize_ = TimelineItem.GetSuitableDispSize();

			// 表示可能アイテム数決定.
			float resolutionRatio = GameConst.GetResolutionRatio();
			// Same visible height as GetSuitableDispSize.
			float dispAreaHeight = GameConst.GetResolution().y / resolutionRatio - (dispSizeNaviBar.y + dispSizeTabBar.y);
			// For example a 948 high area with 160 high items gives 5 here.
			itemDispNum_ = (int)(dispAreaHeight / itemDispSize_.y);	// 端数切捨て.
			// A partly visible item counts as a full one: 948 - 5 * 160 = 148 > 0, so the count
			// becomes 6.
			if ((dispAreaHeight - (itemDispSize_.y * itemDispNum_)) > 0) {
				itemDispNum_++;	// 端数切上げ.
			}
			// The count never exceeds the pool size.
			if (itemDispNum_ > ITEM_NUM) {
				itemDispNum_ = ITEM_NUM;
			}

			// 表示座標決定.
			itemDispBasePos_ = new Vector3(0, 400f - dispSizeNaviBar.y, -10.0f);	// dispAreaHeightが400より大きくて分からなくなるので埋めておいた.

			// スクロール限界範囲取得.
			scrollLimitRect_ = Rect.MinMaxRect(0, dispAreaHeight - (itemDispSize_.y * itemElemNum_), 0, 0);
			// With 10 items of 160 and a 948 area, yMin = 948 - 1600 = -652, so scroll y runs from
			// -652 to 0; with 3 items the result 468 is positive and is reset to 0, which blocks
			// scrolling.
			if (scrollLimitRect_.yMin > 0) {
				scrollLimitRect_.yMin = 0;
			}

			// スクロール位置補正.
			scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
			// The saved position is clamped each frame, so a shrinking list pulls an over-scrolled
			// position back into range.
			scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);

			// 引っ張り更新用スクロール限界範囲取得.
			scrollLimitRectForRefresh_ = Rect.MinMaxRect(0, 0, 0, itemDispSize_.y * SCRL_REFRESH_MOVE_DIST_RATIO);

			// 引っ張り更新用スクロール位置補正.
			scrollPosForRefresh_.x = Mathf.Clamp(scrollPosForRefresh_.x, scrollLimitRectForRefresh_.xMin, scrollLimitRectForRefresh_.xMax);
			// Pull-refresh y is kept between 0 and one item height.
			scrollPosForRefresh_.y = Mathf.Clamp(scrollPosForRefresh_.y, scrollLimitRectForRefresh_.yMin, scrollLimitRectForRefresh_.yMax);

			// スクロール位置だけ反映しておく.
			itemDispBasePos_.x += -scrollPos_.x;
			// Scrolling down makes scroll y negative, so subtracting it moves the base, and every
			// item, upward.
			itemDispBasePos_.y += -scrollPos_.y;
		}

		/// <summary>
		/// 表示更新.
		/// </summary>
		private void SetupDisp() {
			// Nothing is placed after Term.
			if (dispObj_ == null) {
				return;
			}

			// The position is left as it was while hidden.
			if (isDisp_) {
				// 座標セットアップ.
				dispObj_.SetupTransformPos(pos_, false);
			}

		}

		/// <summary>
		/// スクロールバー表示更新.
		/// </summary>
		private void SetupScrollBarDisp() {
			// Lists without a scroll bar skip this step.
			if (scrlBar_ == null) {
				return;
			}

			// 表示状態セットアップ.
			scrlBar_.SetDisp(isDisp_);

			// 操作状態セットアップ.
			scrlBar_.SetOperate(isOperate_);

			// 表示情報...
			if (isDisp_) {
				// Bar heights are read again here because this step lays out in screen-centred
				// coordinates.
				Vector2 dispSizeNaviBar = HomeNaviBar.GetSuitableDispSize();
				Vector2 dispSizeTabBar = HomeTab.GetSuitableDispSize();
				Vector2 resolution = GameConst.GetResolution();
				float resolutionRatio = GameConst.GetResolutionRatio();
				// baseY is the bottom of the visible area, half the screen height below centre and
				// raised by the tab bar.
				var baseY = resolution.y * -0.5f / resolutionRatio + dispSizeTabBar.y;
				// The bar spans from baseY up to the top edge minus the navigation bar, and is
				// given the current scroll y with the scroll limit's yMin.
				scrlBar_.SetDispParam(0, baseY, 
					resolution.y * 0.5f / resolutionRatio - dispSizeNaviBar.y, 
					-10.9f /* z軸はカメラの反対の壁で、カメラからの距離はnear clip planeが-10、far clip planeが-20 */,
					scrollPos_.y, scrollLimitRect_.yMin);
			}

			// 更新.
			scrlBar_.Update();
		}

		/// <summary>
		/// 引っ張り更新表示更新.
		/// </summary>
		private void SetupScrollRefreshDisp() {
			// Only the level-0 list has a pull-refresh control.
			if (scrlRefresh_ == null) {
				return;
			}

			// 表示状態セットアップ.
			scrlRefresh_.SetDisp(isDisp_);

			// 表示情報...
			if (isDisp_) {
				// Reread each frame so the indicator follows the current layout.
				Vector2 dispSizeTabBar = HomeTab.GetSuitableDispSize();
				Vector2 resolution = GameConst.GetResolution();
				float resolutionRatio = GameConst.GetResolutionRatio();
				var ratio = 0f;
				// The check avoids dividing by zero while item size, and so the pull range, is
				// still zero.
				if ((scrollLimitRectForRefresh_.yMax > 0) && (scrollLimitRectForRefresh_.yMax > scrollLimitRectForRefresh_.yMin)) {
					// For example a pull y of 80 in a 0 to 160 range gives a ratio of 0.5.
					ratio = (scrollPosForRefresh_.y - scrollLimitRectForRefresh_.yMin) / (scrollLimitRectForRefresh_.yMax - scrollLimitRectForRefresh_.yMin);
				}
				// The indicator moves from the top of the tab bar up by one pull range.
				scrlRefresh_.SetDispParam(resolution.y * -0.5f / resolutionRatio + dispSizeTabBar.y, resolution.y * -0.5f / resolutionRatio + dispSizeTabBar.y + itemDispSize_.y * SCRL_REFRESH_MOVE_DIST_RATIO,
					-10.9f /* z軸はカメラの反対の壁で、カメラからの距離はnear clip planeが-10、far clip planeが-20 */, ratio);
			}

			// 更新.
			scrlRefresh_.Update();
		}

		/// <summary>
		/// TLアイテム表示更新.
		/// </summary>
		private void SetupItemDisp() {
			// Slot-to-entry mapping and placement run only while the pool exists.
			if (items_ != null) {
				Vector2 dispSizeNaviBar = HomeNaviBar.GetSuitableDispSize();
				Vector2 dispSizeTabBar = HomeTab.GetSuitableDispSize();
				Vector2 resolution = GameConst.GetResolution();
				float resolutionRatio = GameConst.GetResolutionRatio();

				//　描画するアイテム番号開始インデックスを計算.
				int scrlItemIndex = (int)(-scrollPos_.y / itemDispSize_.y);

				//　描画する開始アイテムIndex計算.
				int frontDispBasePosIndex = 0;	//　何周目かの余りを計算.
				// frontDispBasePosIndex counts full laps of the pool and backDispBasePosIndex is
				// the remainder.
				int backDispBasePosIndex = 0;
				// Until two items have scrolled past, slot i shows entry i directly.
				bool isDown = false;	//　下スクロールかどうか.
				// For example scroll y of -4000 with 160 high items gives scrlItemIndex 25, so the
				// first lap count is (25 - 2) / 20 = 1 with remainder 3.
				if (scrlItemIndex >= 2) {
					// Integer division gives the number of full laps of the pool.
					frontDispBasePosIndex = (scrlItemIndex - 2) / ITEM_NUM;
					// Remainder within the current lap.
					backDispBasePosIndex = (scrlItemIndex - 2) - (ITEM_NUM * frontDispBasePosIndex);
					// Marks that the wrapped mapping below is used.
					isDown = true;
				}

				// 「つぶやき」送信可能か.
				bool isSendableStamp = DateTimeManager.IsSendableStamp();

				// Each slot i shows only entries whose index leaves remainder i when divided by
				// ITEM_NUM, so a view moves in steps of a full lap.
				for (int i = 0; i < ITEM_NUM; i++) {
					// Slots are skipped only if their view is missing.
					if (items_[i] != null) {
						//　表示番号計算.
						int itemIndex = i;
						// The wrapped mapping applies only once at least two items are scrolled
						// past.
						if (isDown) {
							// Continuing the example, slots 0 to 3 take entries 40 to 43 and slots
							// 4 to 19 take entries 24 to 39, a window one item before
							// scrlItemIndex and 18 after it.
							itemIndex = i + (ITEM_NUM * (frontDispBasePosIndex + ((i <= backDispBasePosIndex) ? 1 : 0)));
							//  もし、座標が1周目の最大地点より大きくなったらそこで折り返す.
							if (itemIndex >= itemElemNum_) itemIndex -= ITEM_NUM;
						}

						// Slots mapped past the last entry, or to a negative index, stay invalid
						// and receive no timeline data.
						bool isValid = (itemIndex >= 0) && (itemIndex < itemElemNum_);

						// 表示位置セットアップ.
						Vector3 itemDispPos = itemDispBasePos_ + new Vector3(0, itemDispSize_.y * -(0.5f + itemIndex), 0);

						// 表示範囲内判定.
						bool isInDispArea = (itemDispPos.y >= (resolution.y) / resolutionRatio * -0.5f + dispSizeTabBar.y + itemDispSize_.y * -0.5f) &&
											(itemDispPos.y <= (resolution.y / resolutionRatio * 0.5f) + -dispSizeNaviBar.y + itemDispSize_.y * 0.5f);

						// 色付き検査用に、表示対象のTL自体を取得しておく.
						TimelineData timelineData = (isDisp_ && isValid && isInDispArea) ? itemTimelines_[itemIndex] : null;

						// ハイライト検査.
						bool isHighlight = false;
						// Highlight applies only to a slot that is shown with valid data.
						if (timelineData != null) {
							// A stored key wins, so the highlight follows the entry even after the
							// list is reordered.
							if (!string.IsNullOrEmpty(highlightItemTimelineKey_)) {
								// タイムラインキーでの指定が可能ならば、優先.
								isHighlight = timelineData.Key == highlightItemTimelineKey_;
							} else {
								// Without a key the stored index is compared with the entry index,
								// not the slot.
								isHighlight = (highlightItemIndex_ >= 0) ? (itemIndex == highlightItemIndex_) : false;
							}
						}

						// アイコン表示などのセットアップ.
						items_[i].SetDisp(isDisp_ && isInDispArea);
						// Input is enabled only for slots that hold a real entry inside the
						// visible area.
						items_[i].SetOperate(isOperate_ && isValid && isInDispArea);
						items_[i].SetHighlight(isHighlight);
						items_[i].SetTimelineData(timelineData);
						items_[i].SetDateTimeDisp(isDateTimeDisp_);
						items_[i].SetPlayerMedalUse(isPlayerMedalUse_);

						// ボタンセットアップ.
						if ((timelineData != null) && (timelineData.EventType == TimelineEventType.None)) {
							// Only the send-stamp entry shows a button here.
							items_[i].SetButtonUse(true);
							// 「つぶやき」送信ボタンだけはリスト独自で表示.
							items_[i].SetButtonOperate(isSendableStamp);
							// Position, size and type are set on every frame in both branches.
							items_[i].SetButtonPosRatio(Vector2.zero);	// 指定必須.
							// Half the item width and slightly under half its height.
							items_[i].SetButtonSizeRatio(new Vector2(0.5f, 0.46f));	// 指定必須.
							// The type decides the button colour.
							items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);	// 指定必須（タイプにより色が決まる）.
							// While sending is allowed the button shows the fixed label read in
							// Init.
							if (isSendableStamp) {
								items_[i].SetButtonText(sendStampButtonText_);
							}
							else {
								// Otherwise the time left until the send ban ends is put into
								// preset slot 0 of the parser.
								parser_.SetPresetText(0, TimelineDataHelper.GetTimeLeftString(DateTimeManager.GetSendStampForbidEndDateTime()));
								// The template text is parsed so preset slot 0 is replaced by that
								// remaining time.
								items_[i].SetButtonText(parser_.ParseText(TextMng.GetTextObj("MES_Follow_Menu_TimeLeft").GetDispText(0)));
							}
						}
						else {
							// Other entries hide and disable the button but still set every button
							// field.
							items_[i].SetButtonUse(false);
							items_[i].SetButtonOperate(false);
							items_[i].SetButtonPosRatio(Vector2.zero);	// 指定必須.
							items_[i].SetButtonSizeRatio(Vector2.zero);	// 指定必須.
							items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);	// 指定必須（タイプにより色が決まる）.
							items_[i].SetButtonText(string.Empty);
						}

						// 座標セットアップ.
						items_[i].SetDispPos(itemDispPos);

						// サイズセットアップ.
						items_[i].SetDispSize(itemDispSize_);

						// z座標の範囲（奥行き）をセットアップ（スクロールバーから奥にする）.
						items_[i].SetDispRangeZ(-0.8f /* ScrollBar.csのDISP_RANGE_BASE_ZCOORD_ADDが-0.7なのでそれ以下ならOK */);

						// 更新.
						items_[i].Update();

						// 表示座標がリストの表示範囲外にあっても決定はできる.
						if (items_[i].IsButtonDecide()) {
							// Each decision is cleared in the item as soon as it is copied, so one
							// press is reported once.
							items_[i].ResetButton();
							// If several slots decide in the same frame, the slot processed last
							// sets the result indexes.
							isDecide_ = true;
							// Pool slot, read back by the GetResultButton methods.
							resultButtonIndex_ = i;
							// Entry index into itemTimelines_, read back by GetResultItemTimeline.
							resultItemIndex_ = itemIndex;
						}
						// Icon decisions share the same result indexes as the main button.
						if (items_[i].IsIconButtonDecide()) {
							items_[i].ResetIconButton();
							isIconButtonDecide_ = true;
							resultButtonIndex_ = i;
							resultItemIndex_ = itemIndex;
						}
						// The add button also writes the shared result indexes.
						if (items_[i].IsAddButtonDecide()) {
							items_[i].ResetAddButton();
							isAddButtonDecide_ = true;
							resultButtonIndex_ = i;
							resultItemIndex_ = itemIndex;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// パーサー作成.
		/// </summary>
		private void CreateTagParser() {
			// パーサー作成.
			parser_ = new TextTagParser();
			// The parser is created once and reused for every time-left label.
			Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// パーサー破棄.
		/// </summary>
		private void DestroyTagParser() {
			// Releasing the parser twice is harmless because the field is cleared.
			if (parser_ != null) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
