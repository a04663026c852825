/*
 * Turns touch drags and mouse-wheel input into a 2D scroll position with decaying inertia and an
 * optional pull-down mode. Update runs a two-state machine. In state 0 it applies inertia, starts
 * a drag on touch-on, and scrolls by the wheel when pull-down is off. In state 1 it follows the
 * finger relative to the touch start and, on release, sets the pull-down decision or a return
 * velocity. ScrollInertia keeps velo_ as the mean of the latest frame moves. Update never clamps,
 * so callers use ApplyScrollLimit against the range from SetScrollLimit.
 */
using UnityEngine;

namespace Pelrania {
	// ----------------------------------------------------------------
	/**
	 * スクロール情報
	 */
	public class ScrollInfo {
		private const int	DIFF_HISTORY_MAX	= 8;		// 差分記録数
		private const float	DUMP_CO				= 0.9f;		// 惰性減衰係数
		private const float	ZERO_THRES			= 0.01f;	// 惰性閾値
		private const float	MOVE_THRES			= 8.0f;		// スクロール検出閾値
		private int			touchState_;					// タッチ操作状態
		private Vector2		scrollOnPos_;					// スクロール開始時座標
		private Vector2		touchOnPos_;					// タッチ開始座標
		private bool		isScrollDone_;					// スクロール完了？
		private bool		isPullDown_;					// プルダウンあり？
		private bool		isPullDownLowerEnd_;			// 下端にある？
		private bool		isPullDownDecide_;				// プルダウン移行決定？
		private Vector2		pos_;							// スクロール座標
		private Vector2		velo_;							// スクロール速度
		private Rect		limit_;							// スクロール座標範囲
		private Vector2[]	diffHistory_;					// １フレーム前移動量記録バッファ
		private int			diffHistoryCount_;				// １フレーム前移動量記録数

		// コンストラクタ/デストラクタ
		public ScrollInfo() {
			Init();
		}
		public void PreDestroy() {
			Term();
		}

		public void Update() {
			// 解像度補正値
			float ratio = GameConst.GetResolutionRatio();

			// タッチスクリーン操作状態
			switch ( touchState_ ) {
				// 操作無し
				case 0:
					// スクロール惰性
					if ( velo_.x != 0.0f || velo_.y != 0.0f ) {
						// Each idle frame scales speed by 0.9, so a speed of 10 becomes 9, then
						// 8.1; each axis is zeroed below 0.01 so inertia ends instead of creeping
						// forever.
						velo_   *= DUMP_CO;
						if ( Mathf.Abs( velo_.x ) < ZERO_THRES ) {
							velo_.x = 0.0f;
						}
						if ( Mathf.Abs( velo_.y ) < ZERO_THRES ) {
							velo_.y = 0.0f;
						}
						pos_    += velo_;
					}

					// タッチ時
					if ( solritor.Pad.IsTouchOn() == true ) {
						// プルダウンありなら
						if ( isPullDown_ ) {
							// プルダウン移行決定解除
							isPullDownDecide_   = false;

							// 慣性座標調整
							pos_.y  = isPullDownLowerEnd_? limit_.yMin: limit_.yMax;
						}

						// 開始時座標記録
						touchOnPos_     = solritor.Pad.GetTouchOnPoint();

						// スクロール開始時座標記録
						scrollOnPos_    = pos_;

						// スクロール完了解除
						isScrollDone_   = false;

						// 惰性解除
						velo_           = Vector2.zero;

						// 移動量記録数初期化
						diffHistoryCount_   = 0;

						// 状態遷移
						touchState_     = 1;
					}

					// プルダウンなしなら
					if ( isPullDown_ == false ) {
						// マウスホイールで
						float wheelAxis = Input.GetAxis( "Mouse ScrollWheel" );
						// Only runs without pull-down; the history is reset, so the velocity
						// ScrollInertia derives is exactly this one wheel step, which then decays
						// on later idle frames.
						if ( Mathf.Abs( wheelAxis ) > 0.001f ) {
							// 惰性解除
							velo_           = Vector2.zero;

							// 移動量記録数初期化
							diffHistoryCount_   = 0;

							// スクロール座標をホイール回転量に合わせてスクロール
							Vector2 prev    = pos_;
							// A positive wheel axis increases pos_.y by wheelScrollRadius times
							// the axis value.
							pos_.y          += GameConst.wheelScrollRadius * wheelAxis;

							// 慣性追加
							ScrollInertia( prev );

							// スクロール完了
							isScrollDone_   = true;
						}
					}
					break;

				// スクロール中
				case 1:
					// タッチオフ時
					if ( solritor.Pad.IsTouchOff() == true ) {
						// スクロールしていないなら
						if ( isScrollDone_ == false ) {
							// セルを掴んだだけなので慣性解除
							velo_   = Vector2.zero;
						}

						// プルダウンありなら
						if ( isPullDown_ ) {
							// 慣性解除
							velo_   = Vector2.zero;

							// プルダウン移行判定
							if ( isPullDownLowerEnd_ ) {
								// Lower-end mode needs the drag to reach yMax to decide, upper-end
								// mode yMin; otherwise velo_.y is set to a quarter of the distance
								// back to the resting end, for example 40 away gives 10.
								if ( pos_.y >= limit_.yMax ) {
									isPullDownDecide_   = true;
								}
							}
							else {
								if ( pos_.y <= limit_.yMin ) {
									isPullDownDecide_   = true;
								}
							}

							// 移行決定なら
							if ( isPullDownDecide_ ) {
								// 即移行
								pos_.y  = isPullDownLowerEnd_? limit_.yMin: limit_.yMax;
							}
							else {
								// 位置を戻す
								velo_.y = isPullDownLowerEnd_?
											  ( limit_.yMin - pos_.y ) * 0.25f:
											  ( limit_.yMax - pos_.y ) * 0.25f;
							}
						}

						// 状態遷移
						touchState_ = 0;
					}
					// ドラッグ中
					else {
						// Position is rebuilt from the touch start every frame rather than
						// accumulated, so per-frame rounding cannot drift.
						Vector2 touchPos	= solritor.Pad.GetTouchPoint();

						// プルダウンありなら縦方向反転
						Vector2 prev		= pos_;
						Vector2 diff		= touchPos - touchOnPos_;
						// Pull-down inverts vertical direction, so the same finger motion moves
						// pos_.y the opposite way.
						if ( isPullDown_ )	diff.y = -(diff.y);
						// Screen pixels are divided by the resolution ratio: with ratio 2, a
						// finger move of +100 in y lowers pos_.y by 50.
						pos_				= scrollOnPos_ - diff / ratio;

						// プルダウンなしなら慣性
						if ( isPullDown_ == false ) {
							// Velocity is only tracked outside pull-down, because pull-down
							// release discards it anyway.
							ScrollInertia( prev );
						}

						// スクロール完了
						if ( isScrollDone_ == false ) {
							// The threshold is in screen pixels, so with ratio 2 the finger must
							// move 16 on either axis; until then release zeroes velocity and the
							// touch counts as a grab, not a scroll.
							float move = MOVE_THRES * ratio;
							if ( Mathf.Abs( diff.x ) >= move ||
								 Mathf.Abs( diff.y ) >= move ) {
								isScrollDone_ = true;
							}
						}
					}
					break;
			}
		}

		// スクロール慣性発生
		private void ScrollInertia( Vector2 prevScrollPos ) {
			// Once eight moves are stored, the oldest is dropped by shifting left and the newest
			// goes last.
			if ( diffHistoryCount_ >= DIFF_HISTORY_MAX ) {
				for ( int i = 0; i < DIFF_HISTORY_MAX-1; i++ ) {
					diffHistory_[i]     = diffHistory_[i+1];
				}
				diffHistory_[DIFF_HISTORY_MAX-1]   = pos_ - prevScrollPos;
			}
			else {
				diffHistory_[diffHistoryCount_]    = pos_ - prevScrollPos;
				diffHistoryCount_++;
			}
			velo_   = Vector2.zero;
			if ( diffHistoryCount_ > 0 ) {
				for ( int i = 0; i < diffHistoryCount_; i++ ) {
					velo_   += diffHistory_[i];
				}
				// Velocity is the mean of stored moves: moves of 4 and 6 give 5.
				velo_      /= diffHistoryCount_;
			}
		}

		// 初期化
		private void Init() {
			// フレーム前移動量記録バッファ生成
			CreateDiffHistory();

			// タッチ操作状態
			touchState_         = 0;

			// スクロール開始時座標
			scrollOnPos_        = Vector2.zero;

			// タッチ開始座標
			touchOnPos_         = Vector2.zero;

			// スクロール完了？
			isScrollDone_       = false;

			// プルダウンあり？
			isPullDown_         = false;

			// プルダウン下位置？
			isPullDownLowerEnd_ = false;

			// プルダウン移行決定？
			isPullDownDecide_   = false;

			// スクロールデータ
			pos_                = Vector2.zero;					// スクロール座標
			velo_               = Vector2.zero;					// スクロール速度
			// Until SetScrollLimit is called, the range is the single point at the origin, so
			// ApplyScrollLimit would pin pos_ there.
			limit_              = Rect.MinMaxRect(0,0,0,0);		// スクロール座標範囲
		}

		// 終了処理
		private void Term() {
			DestroyDiffHistory();
		}

		// クリア
		public void Clear() {
			// タッチ操作状態
			touchState_         = 0;

			// スクロール開始時座標
			scrollOnPos_        = Vector2.zero;

			// タッチ開始座標
			touchOnPos_         = Vector2.zero;

			// スクロール完了？
			isScrollDone_       = false;

			// プルダウン移行決定？
			isPullDownDecide_   = false;

			// スクロールデータ
			pos_                = Vector2.zero;					// スクロール座標
			// Unlike Init, Clear keeps the pull-down mode, its end and the scroll range.
			velo_               = Vector2.zero;					// スクロール速度

			// 前フレーム移動量バッファクリア
			if ( diffHistory_ != null ) {
				// Zeroed only when the buffer exists; after DestroyDiffHistory it is null.
				for ( int i = 0; i < DIFF_HISTORY_MAX; i++ ) {
					diffHistory_[i]     = Vector2.zero;
				}
			}
			diffHistoryCount_   = 0;
		}

		// タッチ操作状態リセット
		public void ResetTouchState() {
			// Abandons a drag without the release logic, so no pull-down decision or return
			// velocity is produced.
			touchState_         = 0;
			velo_               = Vector2.zero;

			// プルダウンありなら
			if ( isPullDown_ ) {
				// 慣性座標調整
				pos_.y  = isPullDownLowerEnd_? limit_.yMin: limit_.yMax;
			}
		}

		// スクロールデータ設定：スクロール座標設定
		public void SetScrollPos( Vector2 pos ) {
			pos_                = pos;
		}

		// スクロールデータ参照：スクロール座標参照
		public Vector2 GetScrollPos() {
			return( pos_ );
		}

		// スクロールデータ設定：スクロール座標範囲
		public void SetScrollLimit( Rect limit ) {
			limit_              = limit;
		}

		// スクロールデータ参照：スクロール座標範囲
		public Rect GetScrollLimit() {
			return( limit_ );
		}

		// スクロール座標量制限
		public void ApplyScrollLimit() {
			// Ｘ
			if ( pos_.x < limit_.xMin ) {
				// Each axis is clamped independently to the range from SetScrollLimit.
				pos_.x = limit_.xMin;
			}
			else if ( pos_.x > limit_.xMax ) {
				pos_.x = limit_.xMax;
			}

			// Ｙ
			if ( pos_.y < limit_.yMin ) {
				pos_.y = limit_.yMin;
			}
			else if ( pos_.y > limit_.yMax ) {
				pos_.y = limit_.yMax;
			}
		}

	    // スクロール慣性参考用前フレーム移動量バッファ生成
	    public void CreateDiffHistory() {
			// Replaces any existing buffer and restarts the move count.
			diffHistory_        = new Vector2[DIFF_HISTORY_MAX];
			solritor.Debug.Assert( diffHistory_ != null );
			diffHistoryCount_   = 0;
	    }

	    // スクロール慣性参考用前フレーム移動量バッファ破棄
	    public void DestroyDiffHistory() {
			diffHistory_        = null;
	    }

		// タッチ中？
		public bool IsTouching() {
			return( touchState_ != 0 );
		}

		// スクロール完了設定
		public void SetScrollDone( bool isScrollDone ) {
			isScrollDone_       = isScrollDone;
		}

		// スクロール完了？
		public bool IsScrollDone() {
			return( isScrollDone_ );
		}

		// スクロール中？
		public bool IsScrolling() {
			// True only while a touch is held and has passed the move threshold; wheel scrolling
			// sets isScrollDone_ in state 0, so it does not count here.
			return (
				( touchState_ != 0 ) &&
				isScrollDone_
			);
		}

		// プルダウンモード設定
		public void SetPullDown( bool isPullDown, bool isLowerEnd ) {
			isPullDown_         = isPullDown;
			isPullDownLowerEnd_ = isLowerEnd;
		}

		// プルダウン移行決定
		public bool IsPullDownDecide() {
			// Stays true until ResetPullDownDecide, Clear, or the next touch-on in pull-down mode.
			return( isPullDownDecide_ );
		}

		// プルダウン移行決定フラグリセット
		public void ResetPullDownDecide() {
			isPullDownDecide_   = false;
		}
	}

} // Pelrania
