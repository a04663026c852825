/*
 * Queues snapshots of a reusable timeline template and shows them one at a time through a single
 * ActionLogItem that slides in, holds and slides out. Callers fill the template from
 * GetLogTimelineData and then call RegisterLogTimeline, which appends a Clone of it to the queue.
 * Each Update runs a two-step loop. Step 0 hands the queue head to the item and starts its move.
 * Step 1 waits until the item stops moving, removes the head and returns to step 0. The item is
 * visible and operable only while a step is running, and a decide or touch pushes it to its
 * fastest speed.
 */
namespace Pelrania
{

	//---------------------------------------------
	/// <summary>
	/// アクションログ管理
	/// </summary>
	public class ActionLog : CommonPartsBase
	{
		/// <summary>
		/// CreateLog allocates exactly this many TimelineParam objects into the template, so
		/// callers can fill indices 0 to 7 without allocating.
		/// </summary>
		const int	LOG_TIMELINE_PARAM_MAX = 8;	// タイムラインログのタイムラインパラメータデータは8個で固定

		/// <summary>
		/// A single display item that is reused for every queued entry.
		/// </summary>
		private ActionLogItem	logItem_;
		/// <summary>
		/// Template that callers edit. The queue holds the results of Clone, not this object, so
		/// later edits do not touch entries already registered.
		/// </summary>
		private TimelineData	logTlData_;
		/// <summary>
		/// FIFO queue. Index 0 is the entry being shown, or the next one to show, and it stays in
		/// the list until its move has ended.
		/// </summary>
		private System.Collections.Generic.List<TimelineData>	logTlDataList_;
		/// <summary>
		/// 0 means waiting for an entry to start. 1 means the item is moving with the queue head.
		/// </summary>
		private int			logAutoMoveStep_;
		/// <summary>
		/// When false, step 0 never starts a move, so registered entries pile up in the queue until
		/// this is set back.
		/// </summary>
		private bool			isLogAutoMove_;
		/// <summary>
		/// When true, every move started from step 0 is switched to the Speedy hold time.
		/// </summary>
		private bool			isLogSpeedy_;

		//---------------------------------------------
		public ActionLog()
		{
			Init();
		}

		//---------------------------------------------
		/// <summary>
		/// 破棄前処理
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		//---------------------------------------------
		/// <summary>
		/// 毎フレーム処理
		/// </summary>
		public void Update()
		{
			// ログ表示
			SetupLogDisp();
		}

		//---------------------------------------------
		/// <summary>
		/// UI有効フラグ
		/// </summary>
		/// <param name="isUIEnable"></param>
		public void SetUIEnable(bool isUIEnable)
		{
			// ログ
			if (logItem_ != null)
			{
				logItem_.SetUIEnable(isUIEnable);
			}
		}

		//---------------------------------------------
		/// <summary>
		/// 表示状態の設定
		/// </summary>
		/// <param name="isDisp"></param>
		public override void SetDisp(bool isDisp)
		{
			// Forwards with isImmediately false.
			SetDisp(isDisp, false);
		}

		//---------------------------------------------
		/// <summary>
		/// 表示状態の設定
		/// </summary>
		/// <param name="isDisp"></param>
		/// <param name="isImmediately"></param>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// SetupLogDisp reapplies isDisp_ each frame as isDisp_ && step != 0, so the direct
			// call below only lasts until the next Update.
			isDisp_ = isDisp;
			// ログ表示
			if (logItem_ != null)
			{
				logItem_.SetDisp(isDisp_, isImmediately);
			}
		}

		//---------------------------------------------
		/// <summary>
		/// 動作中かどうか取得
		/// </summary>
		/// <returns></returns>
		public bool IsOperating()
		{
			// 自アイテムが動作中か
			if (logItem_ != null)
			{
				return logItem_.IsOperating();
			}
			// With no item, for example after PreDestroy, this reports not operating.
			return false;
		}

		//---------------------------------------------
		/// <summary>
		/// タイムライン取得
		/// </summary>
		/// <returns></returns>
		public TimelineData GetLogTimelineData()
		{
			// Returns the template, not a queued entry. Changes take effect only at the next
			// RegisterLogTimeline.
			return logTlData_;
		}

		//---------------------------------------------
		/// <summary>
		/// 前面フラグの設定
		/// </summary>
		/// <param name="isFront"></param>
		public void SetFront(bool isFront)
		{
			// ログ表示領域
			if (logItem_ != null)
			{
				logItem_.SetFront(isFront);
			}
		}

		//---------------------------------------------
		/// <summary>
		/// 最前面フラグの設定
		/// </summary>
		/// <param name="isForefront"></param>
		public void SetForefront(bool isForefront)
		{
			// ログ表示領域
			if (logItem_ != null)
			{
				logItem_.SetForefront(isForefront);
			}
		}

		//---------------------------------------------
		// 初期化
		void Init()
		{
			// メンバ変数初期化
			logItem_ = null;
			logTlData_ = null;
			logTlDataList_ = null;
			logAutoMoveStep_ = 0;
			isLogAutoMove_ = true;
			isLogSpeedy_ = false;

			// ログ作成
			CreateLog();
		}

		//---------------------------------------------
		// 終了
		void Term()
		{
			// ログ削除
			DestroyLog();
		}

		//---------------------------------------------
		// ログ作成
		void CreateLog()
		{
			// Log削除
			DestroyLog();

			// オブジェクトログを作成する
			logItem_ = new ActionLogItem();
			solritor.Debug.Assert(logItem_ != null);
			// ログ用タイムラインデータを作成する
			logTlData_ = new TimelineData();
			solritor.Debug.Assert(logTlData_ != null);
			// ParamNum is set to match the array length, and every slot gets its own
			// TimelineParam, so no slot is left null.
			TimelineParam[] params_ = new TimelineParam[LOG_TIMELINE_PARAM_MAX];
			solritor.Debug.Assert(params_ != null);
			logTlData_.ParamNum = LOG_TIMELINE_PARAM_MAX;
			logTlData_.Params = params_;
			for (int i = 0; i < LOG_TIMELINE_PARAM_MAX; i++)
			{
				TimelineParam param = new TimelineParam();
				solritor.Debug.Assert(param != null);
				params_[i] = param;
			}
			// ログ用タイムラインデータリストを作成する
			logTlDataList_ = new System.Collections.Generic.List<TimelineData>();
			solritor.Debug.Assert(logTlDataList_ != null);
		}

		//---------------------------------------------
		// ログ削除
		void DestroyLog()
		{
			// ログ用タイムラインデータリストを削除する
			DeleteLogTimelineAll();
			// DeleteLogTimelineAll has already called PreDestroy on every queued clone before the
			// list is dropped.
			logTlDataList_ = null;

			// ログ用タイムラインデータを削除する
			if (logTlData_ != null)
			{
				logTlData_.PreDestroy();
				logTlData_ = null;
			}

			// オブジェクトログを削除する
			if (logItem_ != null)
			{
				logItem_.PreDestroy();
				logItem_ = null;
			}
		}

		//---------------------------------------------
		// ログ用タイムラインすべて削除
		void DeleteLogTimelineAll()
		{
			// The list is null before CreateLog and after DestroyLog, so there is nothing to
			// delete.
			if (logTlDataList_ == null)
			{
				return;
			}

			// リストが空になるまで
			while (logTlDataList_.Count > 0)
			{
				// 先頭の削除
				DeleteLogTimelineAt(0);
			}
			// 削除チェック
			solritor.Debug.Assert(logTlDataList_.Count <= 0);
		}

		//---------------------------------------------
		// ログ用タイムライン削除
		void DeleteLogTimelineAt(int index)
		{
			// Out-of-range indexes are ignored. For example, index 0 on an empty list does
			// nothing.
			if (logTlDataList_ == null)
			{
				return;
			}

			// 有効なインデックス番号かチェック
			if ((index >= 0) && (index < logTlDataList_.Count))
			{
				// Null entries are removed without PreDestroy.
				if (logTlDataList_[index] != null)
				{
					logTlDataList_[index].PreDestroy();
					logTlDataList_[index] = null;
				}

				// RemoveAt shifts the remaining entries down, so the next queued entry becomes
				// index 0.
				logTlDataList_.RemoveAt(index);
			}
		}

		//---------------------------------------------
		/// <summary>
		/// ログ用タイムラインを登録
		/// </summary>
		public void RegisterLogTimeline()
		{
			// Each call enqueues a new clone. Calling it twice without editing the template queues
			// two identical entries.
			logTlDataList_.Add(logTlData_.Clone());
		}

		//---------------------------------------------
		/// <summary>
		/// ログ用タイムラインが存在しているかどうか
		/// </summary>
		/// <returns></returns>
		public bool IsLogTimelineExist()
		{
			if (logTlDataList_ != null)
			{
				// Also counts the entry currently being shown, because the head is only removed
				// once its move ends.
				return logTlDataList_.Count > 0;
			}
			return false;
		}

		//---------------------------------------------
		/// <summary>
		/// ログ自動移動の設定
		/// </summary>
		/// <param name="isLogAutoMove"></param>
		public void SetLogAutoMove(bool isLogAutoMove)
		{
			isLogAutoMove_ = isLogAutoMove;
		}

		//---------------------------------------------
		/// <summary>
		/// ログ自動移動かどうか
		/// </summary>
		/// <returns></returns>
		public bool IsLogAutoMove()
		{
			return isLogAutoMove_;
		}

		//---------------------------------------------
		/// <summary>
		/// ログ高速化の設定
		/// </summary>
		/// <param name="isLogSpeedy"></param>
		public void SetLogSpeedy(bool isLogSpeedy)
		{
			isLogSpeedy_ = isLogSpeedy;
		}

		//---------------------------------------------
		/// <summary>
		/// ログ高速化かどうか
		/// </summary>
		/// <returns></returns>
		public bool IsLogSpeedy()
		{
			return isLogSpeedy_;
		}

		//---------------------------------------------
		// ログ表示セットアップ
		void SetupLogDisp()
		{
			// ログ表示
			if (logItem_ != null)
			{
				// 動き更新
				switch (logAutoMoveStep_)
				{
				// Step 0 passes the head entry to the item without removing it, because the item
				// keeps a reference to it until the move ends.
				case 0:
					// ログ移動開始
					if (IsLogAutoMove() && (logTlDataList_.Count > 0))
					{
						// ログ用タイムラインデータを設定する
						logItem_.SetTimelineData(logTlDataList_[0]);
						// ログ用タイムラインを再描画させる
						logItem_.SetTimelineRedraw(true);
						// ログ移動開始する
						logItem_.StartMove();
						// 高速移動の場合
						if (IsLogSpeedy())
						{
							// StartMove resets the speed to Normal, so Speedy has to be set after
							// StartMove. In the other order it would be overwritten.
							logItem_.SetMoveSpeed(ActionLogItem.MoveSpeed.Speedy);
						}
						// STEPを進める
						logAutoMoveStep_++;
					}
					break;
				// Step 1 waits until the item's state returns to None, then destroys and removes
				// the head. After step returns to 0 the item is hidden for the rest of this frame,
				// and the next entry starts on the following Update.
				case 1:
					// 移動完了で削除して次に
					if (!logItem_.IsMoving())
					{
						DeleteLogTimelineAt(0);
						// STEPを戻す
						logAutoMoveStep_ = 0;
					}
					break;
				}

				// 表示非表示
				logItem_.SetDisp(isDisp_ && (logAutoMoveStep_ != 0));

				// 操作出来る
				logItem_.SetOperate(isOperate_ && (logAutoMoveStep_ != 0));

				// ログ行件更新
				logItem_.Update();

				// 決定かタップで即座に消える
				if (logItem_.IsDecide() || solritor.Pad.IsTouchOn())
				{
					// 決定リセット
					logItem_.ResetDecide();
					// 移動最速
					logItem_.SetMoveSpeed(ActionLogItem.MoveSpeed.Speediest);
				}
			}
		}
	};

}
