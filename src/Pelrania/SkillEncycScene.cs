/*
 * Runs a skill encyclopedia screen with two states: a scrollable stock list of skills, and a
 * detail view of one chosen skill. Init creates the shared ScrollInfo and both displays, Term
 * destroys them, and Update is called manually between them to refresh the list, then the detail
 * view, then the manual popup. Choosing an icon in the list loads that skill's SkillData and opens
 * the detail view. The navigation bar's BACK button returns to the list.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
	public class SkillEncycScene
	{
		private enum State
		{
			SkillList,
			SkillDetail,
		}

		private SkillStockList						stockList_     	= null;
		private TimelineSkillDisplay				skillDisp_		= null;
		private ScrollInfo							scrollInfo_		= null;
		private State								state_			= State.SkillList;

		/// <summary>
		/// This value is kept when returning to the list and is passed to the detail display on
		/// every update.
		/// </summary>
		private SkillData							selectSkillData_  = null;

		public SkillEncycScene()
		{}

		// 手動更新
		public void Update()
		{
			// Dispの適用
			SetupDisp();
			// This runs after SetupDisp so the popup reads the detail display's freshly updated
			// item ID and position. Outside the detail view the popup gets a null ID and a zero
			// position.
			SetupManualPopup();
		}

		public void Init()
		{
			scrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert( scrollInfo_ != null );

			CreateStockList();
			CreateSkillDisplay();
		}
		
		public void Term()
		{
			DestroySkillDisplay();
			DestroyStockList();

			scrollInfo_ = null;
		}

		public void DoHomeNaviBarButtonCommand( HomeNaviBar.BTN_ID id )
		{
			switch( state_ )
			{
				case State.SkillList:
					// なし
					break;
				
				case State.SkillDetail:
				{
					// Only BACK in the detail state has an effect. Any other button, or any button
					// in the list state, is ignored.
					if( id == HomeNaviBar.BTN_ID.BACK )
					{
						ChangeState( State.SkillList );
					}
					
					break;
				}
			}
		}

		private void SetupDisp()
		{
			SetupStockListDisp();
			SetupSkillDisplayDisp();
		}
		
		private void SetupManualPopup()
		{
			string itemID = null;
			Vector3 pos   = Vector3.zero;
			if(skillDisp_ != null)
			if( IsSkillDetailViewing() )
			{
				itemID = skillDisp_.GetManualItemID();
				pos    = skillDisp_.GetManualPos();
			}
			
			// The cast throws if the current sequence is not a SkillEncycSeqObj.
			SkillEncycSeqObj seqObj = (SkillEncycSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			seqObj.GetHomeScene().GetManualPopup().SetItemID( itemID );
			seqObj.GetHomeScene().GetManualPopup().SetPos   ( pos );
		}

		// ストックリスト生成
		private void CreateStockList()
		{
			DestroyStockList();

			stockList_ = new SkillStockList(null);
			solritor.Debug.Assert( stockList_ != null );
		}
		
		// ストックリスト破棄
		private void DestroyStockList()
		{
			if( stockList_ != null )
			{
				stockList_.PreDestroy();
				stockList_ = null;
			}
		}

		// ストックリスト表示更新
		private void SetupStockListDisp()
		{
			// スクロール処理
			if( !IsStockListCovererOperating() )
				scrollInfo_.Update();
			else
				scrollInfo_.ResetTouchState();
			
			if( stockList_ != null )
			{
				// スクロールバーの反映
				if( stockList_.IsScrollBarDragging() )
				{
					// Touch scrolling is skipped and its touch state reset while the scroll bar is
					// operating, so the bar alone drives the position.
					Rect     currRect = scrollInfo_.GetScrollLimit();
					Vector2  posRatio = stockList_.GetScrollBarDraggingPosRatio();
					float	 posY     = Mathf.Clamp( posRatio.y, -1.0f, 0.0f );
					// A ratio of -1 maps to yMin and 0 maps to yMax. For example, with yMin 0 and
					// yMax 500, a ratio of -0.4 gives 500 × 0.6 = 300.
					scrollInfo_.SetScrollPos( new Vector2( 0.0f, currRect.yMin + ( currRect.yMax - currRect.yMin ) * ( posY + 1.0f ) ) );
				}
				if( scrollInfo_.IsScrollDone() )
				{
					stockList_.ResetAllButton();
				}
				
				// ストックリストの制御
				stockList_.SetDisp   ( IsSkillListViewing() );
				stockList_.SetOperate( IsSkillListViewing() );
				stockList_.SetScrollPos( scrollInfo_.GetScrollPos() );
				stockList_.Update();
				
				// Because of the else, an icon decide is only checked on updates where IsDecide is
				// false.
				if( stockList_.IsDecide() )
				{
					stockList_.ResetDecide();

					// SEを再生
					SoundManager.Play( "KET01", null, 0.0f );
				}

				// ストックリストの決定ボタンが押された？
				else
				if( stockList_.IsIconButtonDecide() )
				{
					stockList_.ResetIconButtonDecide();

					// SEを再生
					SoundManager.Play( "KET01", null, 0.0f );

					selectSkillData_  = DataLoader.GetData<SkillData>( stockList_.GetResultItemID() );
					ChangeState( State.SkillDetail );
					
				}
				
				// The limit is read after the list updates, so it matches the list's current size,
				// and the position is then kept within it.
				scrollInfo_.SetScrollLimit( stockList_.GetScrollLimitRect() );
				scrollInfo_.ApplyScrollLimit();
			}
		}
		
		private bool IsStockListCovererOperating()
		{
			if( stockList_ != null &&
				stockList_.IsScrollBarOperating() )
			{
				return true;
			}
			
			return false;
		}

		// スキル表示の生成
		private void CreateSkillDisplay()
		{
			DestroySkillDisplay();

			skillDisp_ = new TimelineSkillDisplay();
			solritor.Debug.Assert( skillDisp_ != null );
		}
		
		// スキル表示の破棄
		private void DestroySkillDisplay()
		{
			if( skillDisp_ != null )
			{
				skillDisp_.PreDestroy();
				skillDisp_ = null;
			}
		}
		
		// スキル表示の表示更新
		private void SetupSkillDisplayDisp()
		{
			if( skillDisp_ != null )
			{
				skillDisp_.SetDisp   ( IsSkillDetailViewing() );
				skillDisp_.SetOperate( IsSkillDetailViewing() );
				skillDisp_.SetSkillData( selectSkillData_ );
				skillDisp_.Update();
			}
		}

		private void ChangeState( State state )
		{
			// Nothing happens on transition. Each display picks up the new state on the next
			// SetupDisp.
			state_ = state;
		}
		
		public bool IsSkillListViewing()
		{
			return state_ == State.SkillList;
		}
		public bool IsSkillDetailViewing()
		{
			return state_ == State.SkillDetail;
		}


	}
}
