/*
 * Runs an enemy encyclopedia screen as a three-state machine: a scrolling enemy list, a
 * preparation state that loads the chosen enemy's asset bundle behind a fade, and a detail view.
 * Update advances the state, updates the list and the enemy display according to that state, then
 * feeds the manual popup owned by the current sequence's home scene. loadEnemyID_ names the bundle
 * held in memory; it is unloaded before another is loaded and on Term. The owning sequence routes
 * navigation bar presses in through DoHomeNaviBarButtonCommand, where BACK returns from the detail
 * view to the list.
 */
using UnityEngine;

namespace Pelrania
{
	//------------------------------------------------------------------------------
	//!
	//! 敵図鑑シーンクラス.
	//!
	//------------------------------------------------------------------------------
	public class EnemyEncycScene
	{
		//------------------------------------------------------------------------------
		//!
		//! 更新.
		//!
		//------------------------------------------------------------------------------
		public void Update()
		{
			// State is processed first, so a state change made here shows in this frame's display
			// and popup.
			ProcState();
			SetupDisp();
			SetupManualPopup();
		}

		//------------------------------------------------------------------------------
		//!
		//! 初期化.
		//!
		//------------------------------------------------------------------------------
		public void Init()
		{
			scrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert(scrollInfo_ != null);

			CreateStockList();
			CreateEnemyDisplay();

			// Nothing is loaded yet, so Term and the next selection find no bundle to unload.
			selectEnemy_	= null;
			loadEnemyID_	= null;
			ChangeState(State.EnemyList);
		}

		//------------------------------------------------------------------------------
		//!
		//! 破棄.
		//!
		//------------------------------------------------------------------------------
		public void Term()
		{
			// Unloads the bundle of the last selected enemy, which stays in memory after returning
			// to the list.
			if (!string.IsNullOrEmpty(loadEnemyID_)) {
				DataLoader.UnloadAssetBundleFromMemory(loadEnemyID_, true);
			}
			DestroyEnemyDisplay();
			DestroyStockList();
			scrollInfo_ = null;
		}

		//------------------------------------------------------------------------------
		//!
		//! ホームナビバーボタン処理.
		//!
		//------------------------------------------------------------------------------
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			switch (state_) {
			case State.EnemyList:
				break;
			case State.EnemyDetail_Prepare:
				break;
			case State.EnemyDetail:
				// Only BACK in the detail state has an effect. The loaded bundle and selectEnemy_
				// stay as they are until the next selection or Term.
				if (id == HomeNaviBar.BTN_ID.BACK) {
					ChangeState(State.EnemyList);
				}
				break;
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! 表示制御.
		//!
		//------------------------------------------------------------------------------
		private void SetupDisp()
		{
			SetupStockListDisp();

			SetupEnemyDisplayDisp();
		}

		//------------------------------------------------------------------------------
		//!
		//! マニュアルポップアップの表示制御.
		//!
		//------------------------------------------------------------------------------
		private void SetupManualPopup()
		{
			string		itemID	= null;
			Vector3		pos		= Vector3.zero;
			// Outside the detail view the popup gets a null item ID and a zero position.
			if (enemyDisp_ != null && IsEnemyDetailViewing()) {
				itemID		= enemyDisp_.GetManualItemID();
				pos			= enemyDisp_.GetManualPos();
			}

			// The cast requires the current sequence to be an EnemyEncycSeqObj; the popup is
			// reached through its AvatarHomeScene.
			EnemyEncycSeqObj	seqObj	= (EnemyEncycSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			seqObj.GetHomeScene().GetManualPopup().SetItemID(itemID);
			seqObj.GetHomeScene().GetManualPopup().SetPos(pos);
		}

		//------------------------------------------------------------------------------
		//!
		//! リスト生成.
		//!
		//------------------------------------------------------------------------------
		private void CreateStockList()
		{
			// Destroying first means a repeat call releases the old list through PreDestroy
			// instead of dropping it.
			DestroyStockList();
			stockList_	= new EnemyStockList(null);
			solritor.Debug.Assert(stockList_ != null);
		}

		//------------------------------------------------------------------------------
		//!
		//! リスト破棄.
		//!
		//------------------------------------------------------------------------------
		private void DestroyStockList()
		{
			if (stockList_ != null) {
				stockList_.PreDestroy();
				stockList_ = null;
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! リストの表示制御.
		//!
		//------------------------------------------------------------------------------
		private void SetupStockListDisp()
		{
			// While the scroll bar is being operated, touch scrolling is reset instead of updated,
			// so the same drag does not also move the list.
			if (!IsStockListCovererOperating()) {
				scrollInfo_.Update();
			} else {
				scrollInfo_.ResetTouchState();
			}

			if (stockList_ != null) {
				//--------------------------------
				// ★スクロールバー操作対応.
				//--------------------------------
				if (stockList_.IsScrollBarDragging()) {
					Rect	scrollLimitRect	= scrollInfo_.GetScrollLimit();
					Vector2	ratio			= stockList_.GetScrollBarDraggingPosRatio();
					// Maps the drag ratio onto the scroll limits, where -1 gives yMin and 0 gives
					// yMax. With yMin 0, yMax 500 and a ratio of -0.4, ratioY + 1 is 0.6 and the
					// scroll position is 300. Ratios outside -1 to 0 are clamped first.
					float	ratioY			= Mathf.Clamp(ratio.y, -1.0f, 0.0f);
					scrollInfo_.SetScrollPos(new Vector2(0.0f, scrollLimitRect.yMin + (scrollLimitRect.yMax - scrollLimitRect.yMin) * (ratioY + 1.0f)));
				}

				//----------------------------
				// ★スクロール解除.
				//----------------------------
				if (scrollInfo_.IsScrollDone()) {
					stockList_.ResetAllButton();
				}

				//--------------------------------
				// ★敵リスト一覧.
				//--------------------------------
				stockList_.SetDisp(   IsEnemyListViewing());
				stockList_.SetOperate(IsEnemyListViewing());
				stockList_.SetScrollPos(scrollInfo_.GetScrollPos());
				stockList_.Update();

				// A plain decide only plays the sound; only an icon press starts loading an enemy.
				if (stockList_.IsDecide()) {
					stockList_.ResetDecide();
					Pelrania.SoundManager.Play("KET01", null, 0.0f);
				} else if (stockList_.IsIconButtonDecide()) {
					stockList_.ResetIconButtonDecide();
					Pelrania.SoundManager.Play("KET01", null, 0.0f);

					// The previous enemy's bundle is unloaded before the new ID replaces
					// loadEnemyID_, so this scene keeps at most one enemy bundle loaded.
					if (!string.IsNullOrEmpty(loadEnemyID_)) {
						DataLoader.UnloadAssetBundleFromMemory(loadEnemyID_, true);
					}

					// Cleared so the display shows no enemy until the load callback builds the new
					// EnemyData.
					selectEnemy_ = null;
					loadEnemyID_ = stockList_.GetResultItemID();
					ChangeState(State.EnemyDetail_Prepare);
				}

				// Runs after stockList_.Update, so the limit is the rect the list reports after
				// this frame's update; the scroll position is then clamped to it.
				scrollInfo_.SetScrollLimit(stockList_.GetScrollLimitRect());

				scrollInfo_.ApplyScrollLimit();
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! リストのカバーが操作中かどうか.
		//!
		//------------------------------------------------------------------------------
		private bool IsStockListCovererOperating()
		{
			if (stockList_ != null && stockList_.IsScrollBarOperating()) {
				return true;
			}
			return false;
		}

		//------------------------------------------------------------------------------
		//!
		//! モデル制御生成.
		//!
		//------------------------------------------------------------------------------
		private void CreateEnemyDisplay()
		{
			DestroyEnemyDisplay();
			enemyDisp_	= new TimelineEnemyDisplay();
			solritor.Debug.Assert(enemyDisp_ != null);
		}

		//------------------------------------------------------------------------------
		//!
		//! モデル表示解除.
		//!
		//------------------------------------------------------------------------------
		private void DestroyEnemyDisplay()
		{
			if (enemyDisp_ != null) {
				enemyDisp_.PreDestroy();
				enemyDisp_ = null;
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! モデルの表示制御.
		//!
		//------------------------------------------------------------------------------
		private void SetupEnemyDisplayDisp()
		{
			if (enemyDisp_ != null) {
				// Shown during preparation as well as detail, but takes input only in detail.
				// selectEnemy_ is null during preparation until the load callback runs.
				enemyDisp_.SetDisp(   IsEnemyDetailViewing() || IsEnemyDetailPrepareViewing());
				enemyDisp_.SetOperate(IsEnemyDetailViewing());
				enemyDisp_.SetEnemyData(selectEnemy_);
				enemyDisp_.Update();
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! 状態遷移.
		//!
		//------------------------------------------------------------------------------
		private void ChangeState(State state)
		{
			// Each state starts at step 0, and ProcEnemyDetailPrepare relies on that to begin
			// loading.
			state_	= state;
			step_	= 0;
		}

		//------------------------------------------------------------------------------
		//!
		//! ステップ遷移.
		//!
		//------------------------------------------------------------------------------
		private void ChangeStep(int step)
		{
			step_	= step;
		}

		//------------------------------------------------------------------------------
		//!
		//! 状態制御.
		//!
		//------------------------------------------------------------------------------
		private void ProcState()
		{
			// Only the preparation state has per-frame work here; the list and detail states are
			// driven by input handlers.
			switch (state_) {
			case State.EnemyList:
				break;
			case State.EnemyDetail_Prepare:
				ProcEnemyDetailPrepare();
				break;
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! 詳細の準備.
		//!
		//------------------------------------------------------------------------------
		private void ProcEnemyDetailPrepare()
		{
			switch (step_) {
			case 0:
				// An empty ID goes straight back to the list without fading or loading.
				if (!string.IsNullOrEmpty(loadEnemyID_)) {
					//----------------------------
					// ★フェード.
					//----------------------------
					FadeMng.GetInstance().StartFade(-0.5f, 16);
					// Set before the load call. If the callback ran inside
					// LoadAssetBundleIntoMemory, setting step 1 afterwards would overwrite its
					// step 10 and stall here.
					ChangeStep(1);

					DataLoader.LoadAssetBundleIntoMemory(loadEnemyID_,
						delegate()
						{
							// Runs once the bundle is in memory, and reads loadEnemyID_ at that
							// moment rather than at the time of the call.
							selectEnemy_	= new EnemyData(loadEnemyID_);
							ChangeStep(10);
						}
					);
				} else {
					ChangeState(State.EnemyList);
				}
				break;
			// Waits here until the load callback moves to step 10.
			case 1:
				break;
			case 10:
				// Starts the second fade and enters the detail view in the same frame.
				FadeMng.GetInstance().StartFade(0.0f, 16);
				ChangeState(State.EnemyDetail);
				break;
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! 敵リストを表示中かどうか.
		//!
		//------------------------------------------------------------------------------
		public bool IsEnemyListViewing()
		{
			return (state_ == State.EnemyList);
		}

		//------------------------------------------------------------------------------
		//!
		//! 詳細を表示中かどうか.
		//!
		//------------------------------------------------------------------------------
		public bool IsEnemyDetailViewing()
		{
			return (state_ == State.EnemyDetail);
		}

		//------------------------------------------------------------------------------
		//!
		//! 詳細の準備を表示中かどうか.
		//!
		//------------------------------------------------------------------------------
		public bool IsEnemyDetailPrepareViewing()
		{
			return (state_ == State.EnemyDetail_Prepare);
		}

		/// <summary>
		/// EnemyList has value 0, so state_ reads EnemyList even before Init calls ChangeState.
		/// </summary>
		enum State {
			EnemyList = 0,
			EnemyDetail_Prepare,
			EnemyDetail,
		}

		//! リスト.
		private EnemyStockList			stockList_;

		//! モデル表示.
		private TimelineEnemyDisplay	enemyDisp_;

		//! スクロール情報.
		private ScrollInfo				scrollInfo_;

		//! 状態.
		private State					state_;

		//! ステップ.
		private int						step_;

		//! 選択中の敵.
		private EnemyData				selectEnemy_;

		//! 読み込み中の敵ID.
		private string					loadEnemyID_;
	}
}
