/*
 * Shows one timeline entry in a TimelineItem and animates it. The item rises from below during
 * Enter, holds during Main, slides right during Leave and then stops in None. Update runs
 * UpdateMove and then SetupDisp. UpdateMove rebuilds moveOfs_ from moveState_ and moveCount_.
 * SetupDisp adds that offset to a base position chosen by the front flags and pushes visibility,
 * position, size and data to the TimelineItem. SetupDisp also latches isDecide_ when a button is
 * pressed. Time is counted in units of 60 per second via Time.deltaTime, and StartMove begins each
 * cycle.
 */
using UnityEngine;

namespace Pelrania
{

	//---------------------------------------------
	// アクションログアイテム
	//---------------------------------------------
	public class ActionLogItem : CommonPartsBase
	{
		// 定数
		const float	MOVE_ENTER_TIME = 24;				// 登場する時間
		/// <summary>
		/// Units of moveCount_: it gains 60 × deltaTime per Update, so 60 is about one second and
		/// Enter's 24 is about 0.4 seconds at any frame rate.
		/// </summary>
		const float	MOVE_MAIN_NORMAL_TIME = 60;			// 通常メインの時間
		/// <summary>
		/// 3 units is about 0.05 seconds of hold.
		/// </summary>
		const float	MOVE_MAIN_SPEEDY_TIME = 3;			// 高速メインの時間
		/// <summary>
		/// 12 units is about 0.2 seconds of leave.
		/// </summary>
		const float	MOVE_LEAVE_TIME = 12;				// 退場する時間

		//---------------------------------------------
		// アイテム移動速度
		public enum MoveSpeed
		{
			Normal,			// 通常
			Speedy,			// 高速
			/// <summary>
			/// Ends Main on its first Update, whatever moveCount_ is.
			/// </summary>
			Speediest,		// 最速
			Num,
		};

		// アイテム移動状態
		enum MoveState
		{
			/// <summary>
			/// IsMoving is false only in this state, and SetupDisp hides and disables the item
			/// here.
			/// </summary>
			None,		// 動いていない
			Enter,		// 登場中
			Main,		// メイン中
			Leave,		// 退場中
			Num,
		}

		//---------------------------------------------
		TimelineData	tlData_;
		TimelineItem	tlItem_;
		MoveState		moveState_;
		/// <summary>
		/// Time spent in the current state, in 1/60-second units. ChangeMoveState resets it to 0.
		/// </summary>
		float			moveCount_;
		/// <summary>
		/// Offset added to the base position. UpdateMove rebuilds it from zero every Update, so it
		/// never accumulates.
		/// </summary>
		Vector3			moveOfs_;
		bool			isFront_;					// 前面フラグ
		bool			isForefront_;				// 最前面フラグ
		/// <summary>
		/// Latched when the TimelineItem reports a button decide. It stays set until ResetDecide or
		/// StartMove clears it.
		/// </summary>
		bool			isDecide_;					// 決定フラグ
		MoveSpeed		moveSpeed_;					// 移動速度

		//---------------------------------------------
		public ActionLogItem()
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
			// 動き更新
			UpdateMove();

			// 表示セットアップ
			SetupDisp();
		}

		//---------------------------------------------
		/// <summary>
		/// UI有効フラグ
		/// </summary>
		/// <param name="isUIEnable"></param>
		public void SetUIEnable(bool isUIEnable)
		{
			if (tlItem_ != null)
			{
				tlItem_.SetUIEnable(isUIEnable);
			}
		}

		//---------------------------------------------
		/// <summary>
		/// 表示状態の設定
		/// </summary>
		/// <param name="isDisp"></param>
		public override void SetDisp(bool isDisp)
		{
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
			isDisp_ = isDisp;
			if (tlItem_ != null)
			{
				// Shown only if requested and the item is moving, so it stays hidden between
				// entries.
				tlItem_.SetDisp(isDisp_ && IsMoving(), isImmediately);
			}
		}

		//---------------------------------------------
		/// <summary>
		/// 動作中かどうか取得
		/// </summary>
		/// <returns></returns>
		public bool IsOperating()
		{
			if (tlItem_ != null)
			{
				return tlItem_.IsOperating();
			}
			return false;
		}

		//---------------------------------------------
		/// <summary>
		/// タイムラインの再描画の設定
		/// </summary>
		/// <param name="isRedraw"></param>
		public void SetTimelineRedraw(bool isRedraw)
		{
			// 設定の方に投げる
			if (tlItem_ != null)
			{
				tlItem_.SetRedraw(isRedraw);
			}
		}

		//---------------------------------------------
		/// <summary>
		/// タイムラインの再描画かどうか取得
		/// </summary>
		/// <returns></returns>
		public bool IsTimelineRedraw()
		{
			if (tlItem_ != null)
			{
				return tlItem_.IsRedraw();
			}
			return false;
		}

		//---------------------------------------------
		/// <summary>
		/// タイムラインデータの設定
		/// </summary>
		/// <param name="tlData"></param>
		public void SetTimelineData(TimelineData tlData)
		{
			// Only the reference is stored. SetupDisp passes it to the TimelineItem every frame,
			// so the caller must keep the entry alive until IsMoving turns false.
			tlData_ = tlData;
		}

		//---------------------------------------------
		/// <summary>
		/// タイムラインデータの取得
		/// </summary>
		/// <returns></returns>
		public TimelineData GetTimelineData()
		{
			return tlData_;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 前面フラグの設定
		/// </summary>
		/// <param name="isFront"></param>
		public void SetFront(bool isFront)
		{
			isFront_ = isFront;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 前面フラグの取得
		/// </summary>
		/// <returns></returns>
		public bool IsFront()
		{
			return isFront_;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 最前面フラグの設定
		/// </summary>
		/// <param name="isForefront"></param>
		public void SetForefront(bool isForefront)
		{
			isForefront_ = isForefront;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 最前面フラグの取得
		/// </summary>
		/// <returns></returns>
		public bool IsForefront()
		{
			return isForefront_;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 決定リセット
		/// </summary>
		public void ResetDecide()
		{
			isDecide_ = false;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 決定かどうか取得
		/// </summary>
		/// <returns></returns>
		public bool IsDecide()
		{
			return isDecide_;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 移動速度の設定
		/// </summary>
		/// <param name="moveSpeed"></param>
		public void SetMoveSpeed(MoveSpeed moveSpeed)
		{
			moveSpeed_ = moveSpeed;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 移動速度の取得
		/// </summary>
		/// <returns></returns>
		public MoveSpeed GetMoveSpeed()
		{
			return moveSpeed_;
		}

		//---------------------------------------------
		public void StartMove()
		{
			// 登場状態に
			ChangeMoveState(MoveState.Enter);
			// Clears any decide and speed left from the previous entry. Callers that want a faster
			// speed set it after this call.
			isDecide_ = false;
			moveSpeed_ = MoveSpeed.Normal;
		}

		//---------------------------------------------
		/// <summary>
		/// 移動しているかどうか
		/// </summary>
		/// <returns></returns>
		public bool IsMoving()
		{
			return moveState_ != MoveState.None;
		}

		//---------------------------------------------
		// 初期化
		void Init()
		{
			// メンバ変数
			isDisp_ = false;
			isOperate_ = false;
			tlData_ = null;
			tlItem_ = new TimelineItem(0, 100, null, null);
			solritor.Debug.Assert(tlItem_ != null);
			tlItem_.SetMode(TimelineItem.Mode.Battle);
			// Also zeroes moveCount_.
			ChangeMoveState(MoveState.None);
			moveOfs_ = Vector3.zero;
			isFront_ = false;
			isForefront_ = false;
			isDecide_ = false;
			moveSpeed_ = MoveSpeed.Normal;
		}

		//---------------------------------------------
		// 終了
		void Term()
		{
			// タイムラインアイテムの破棄
			if (tlItem_ != null)
			{
				tlItem_.PreDestroy();
				tlItem_ = null;
			}
		}

		//---------------------------------------------
		// 表示のセットアップ
		void SetupDisp()
		{
			// タイムラインアイテム
			if (tlItem_ != null)
			{
				// 表示位置を取得する
				Vector3 dispPos = GetSuitableDispPos() + moveOfs_;

				// 表示サイズを取得する
				Vector2 dispSize = GetSuitableDispSize();

				// 表示非表示
				tlItem_.SetDisp(isDisp_ && IsMoving());

				// 操作出来る
				tlItem_.SetOperate(isOperate_ && IsMoving());

				// 表示位置
				tlItem_.SetDispPos(dispPos);

				// 表示サイズ
				tlItem_.SetDispSize(dispSize);

				// 表示範囲
				if (isForefront_)
				{
					// All three branches use the same Z range of -0.2. The layers differ only in
					// dispPos.z from GetSuitableDispPos.
					tlItem_.SetDispRangeZ(-0.2f);
				}
				else if (isFront_)
				{
					tlItem_.SetDispRangeZ(-0.2f);
				}
				else
				{
					tlItem_.SetDispRangeZ(-0.2f);
				}

				// タイムラインデータを更新する
				tlItem_.SetTimelineData(tlData_);

				// 更新
				tlItem_.Update();

				// 決定
				if (tlItem_.IsButtonDecide() || tlItem_.IsIconButtonDecide())
				{
					// ボタンリセット
					tlItem_.ResetAllButton();
					// 決定フラグ
					isDecide_ = true;
				}
			}
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 適切な表示位置を取得する
		/// </summary>
		/// <returns></returns>
		Vector3 GetSuitableDispPos()
		{
			// ホームタブのサイズを取得する
			Vector2 homeTabSize = HomeTab.GetSuitableDispSize();

			// 表示サイズを取得する
			Vector2 dispSize = GetSuitableDispSize();

			// 表示位置を取得する
			Vector3 dispPos;
			// The screen's bottom edge is at -resolution.y × 0.5 / ratio. For example, with y
			// 1136, ratio 1, tab height 100 and item height 80, forefront y = -568 + 40 = -528 and
			// front or normal y = -568 + 100 + 40 = -428. Forefront wins when both flags are set,
			// and its z of -19.5 is nearer than front's -18.5 and normal's -16.75.
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			dispPos.x = 0.0f;
			if (isForefront_)
			{
				dispPos.y = resolution.y * -0.5f / resolutionRatio + dispSize.y * 0.5f;
				dispPos.z = -19.5f;
			}
			else if (isFront_)
			{
				dispPos.y = resolution.y * -0.5f / resolutionRatio + (homeTabSize.y + dispSize.y * 0.5f);
				dispPos.z = -18.5f;
			}
			else
			{
				dispPos.y = resolution.y * -0.5f / resolutionRatio + (homeTabSize.y + dispSize.y * 0.5f);
				dispPos.z = -16.75f;
			}
			return dispPos;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 適切な表示サイズを取得する
		/// </summary>
		/// <returns></returns>
		Vector2 GetSuitableDispSize()
		{
			// タイムラインアイテムのサイズを取得する
			return TimelineItem.GetSuitableDispSize();
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// 動き更新
		/// </summary>
		void UpdateMove()
		{
			// 表示サイズを取得する
			Vector2 dispSize = GetSuitableDispSize();
			// 動きオフセットゼロ再設定
			moveOfs_ = Vector3.zero;
			// 移動状態により処理を分ける
			switch (moveState_)
			{
			case MoveState.Enter:
				// 登場アニメ
				float moveCtr0 = (moveCount_ / MOVE_ENTER_TIME);
				// Sine ease-out from -height at count 0 toward 0 at count 24. For example, at
				// count 12, sin(π/4) ≈ 0.707, so the offset is about -0.293 × height.
				moveOfs_.y = -dispSize.y * (1.0f - Mathf.Sin((Mathf.PI / 2.0f) * moveCtr0));
				// 登場アニメ終了で次のアニメに
				if (moveCount_ >= MOVE_ENTER_TIME)
				{
					ChangeMoveState(MoveState.Main);
				}
				break;
			case MoveState.Main:
				// 決定あり、高速フラグが立っている時 か 【高速メインの時間】
				// もしくは
				// 決定なし【通常メインの時間】かどうか
				if ((moveSpeed_ == MoveSpeed.Speediest) || (moveCount_ >= (moveSpeed_ == MoveSpeed.Speedy ? MOVE_MAIN_SPEEDY_TIME : MOVE_MAIN_NORMAL_TIME)))
				{
					ChangeMoveState(MoveState.Leave);
				}
				break;
			case MoveState.Leave:
				// 退場アニメ
				moveCtr0 = (moveCount_ / MOVE_LEAVE_TIME);
				// Moves right from 0 toward the item's width. At count 6, sin(π/4) ≈ 0.707, so the
				// item is about 0.707 × width to the right.
				moveOfs_.x = dispSize.x * Mathf.Sin((Mathf.PI / 2.0f) * moveCtr0);
				// 退場アニメ終了で何もしないに
				if (moveCount_ >= MOVE_LEAVE_TIME)
				{
					// From here IsMoving is false, which ActionLog step 1 waits for before
					// dropping the entry.
					ChangeMoveState(MoveState.None);
				}
				break;
			}

			// 動きカウント進行
			moveCount_ += 60.0f * Time.deltaTime;
		}

		//---------------------------------------------
		void ChangeMoveState(MoveState moveState)
		{
			moveState_ = moveState;
			// UpdateMove adds the frame's time after its switch, so a state entered inside
			// UpdateMove begins its next Update with one frame already counted.
			moveCount_ = 0;
		}
	};

}
