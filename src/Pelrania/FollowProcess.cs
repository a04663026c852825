/*
 * Runs the follow-a-player flow as a state machine advanced once per Update call. It shows a
 * follow confirm dialog and, when the following slots are full, offers more slots for gold,
 * detouring to a gold purchase when funds are short. Each step opens its dialog or request at
 * sub-step 0 and polls it at sub-step 1. ChangeStep always resets the sub-step to zero. Network
 * and purchase outcomes feed back by changing the step. SetDialogWindow must precede
 * StartFollowProcess, because the Confirm step dereferences the window on its second sub-step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania {
	public class FollowProcess {
		private enum Step {
			Idle,
			Confirm,
			BuyGoldConfirm,
			BuyGoldExecute,
			AddSlotConfirm,
			AddSlotExecute,
			AddSlotNotify,
		}

		private Step step_;
		/// <summary>
		/// 0 opens the step's dialog or request, 1 waits on it, and 2 (Confirm only) waits for the
		/// follow to take effect.
		/// </summary>
		private int subStep_;

		private DialogWindow dlgWin_;
		private PlayerData player_;
		private string productID_;

		public
		FollowProcess () {
			Init();
		}

		public void
		PreDestroy () {
			Term();
		}

		public void
		Update () {
			ProcStep();
		}

		private void
		Init () {
			ChangeStep( Step.Idle );
			dlgWin_ = null;
			player_ = null;
			productID_ = null;
		}

		/// <summary>
		/// Only the window reference is dropped; the player and product ID are kept.
		/// </summary>
		private void
		Term () {
			dlgWin_ = null;
		}

		private void
		ProcStep () {
			switch ( step_ ) {
			case Step.Idle:
				break;
			case Step.Confirm:
				switch ( subStep_ ) {
				case 0:
					FollowUty.StartFollowConfirmDialog( dlgWin_, player_ );
					ChangeSubStep( 1 );
					break;
				case 1:
					if ( dlgWin_.IsDialogEnd() ==  true ) {
						if ( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide ) {
							// With full slots the follow is not sent; it is retried only after the
							// flow returns to Confirm and the user decides again.
							if ( FollowData.Follow.IsMyFollowingSlotFull() == true ) {
								ChangeStep( Step.AddSlotConfirm );
								break;
							}
							FollowUty.FollowPlayer( player_ );
							ChangeSubStep( 2 );
						}
						else {
							ChangeStep( Step.Idle );
						}
					}
					break;
				case 2:
					// Waits until the player stops counting as a follow subject, then refreshes
					// the town scene's follow and timeline lists if a current sequence exists.
					if ( FollowUty.IsPlayerFollowSubject( player_ ) == false ) {
						SequenceTop seqTop = SequenceMng.GetInstance().GetCurrentSequence();
						TownSeqObj townSeq = (TownSeqObj)seqTop;
						if ( townSeq != null ) {
							townSeq.GetFollowScene().RegetCurrentFollowList();
							townSeq.GetFollowScene().RegetCurrentTimelineList();
						}
						ChangeStep( Step.Idle );
					}
					break;
				default:
					break;
				}
				break;
			case Step.BuyGoldConfirm:
				switch ( subStep_ ) {
				case 0:
					List<string> product_ids = BillingServiceLocator.GetService().GetProductList();
					// Without billing products the gold dialog is skipped, the platform is logged,
					// and the flow goes back to Confirm.
					if ( product_ids != null && product_ids.Count > 0) {
						FollowUty.StartBuyGoldConfirmDialog( dlgWin_ );
						ChangeSubStep( 1 );
					}
					else {
						solritor.Debug.Warning( "FollowProcess: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"" );
						ChangeStep( Step.Confirm );
					}
					break;
				case 1:
					if ( dlgWin_.IsDialogEnd() == true ) {
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID( dlgWin_ );
						// An empty product ID means no product was chosen, so the flow returns to
						// Confirm.
						if ( string.IsNullOrEmpty( productID_ ) == false ) {
							ChangeStep( Step.BuyGoldExecute );
						}
						else {
							ChangeStep( Step.Confirm );
						}
					}
					break;
				default:
					break;
				}
				break;
			case Step.BuyGoldExecute:
				// The purchase is only started; the flow returns to Confirm at once without
				// waiting for its outcome.
				BillingServiceLocator.GetService().Purchase( productID_ );
				ChangeStep( Step.Confirm );
				break;
			case Step.AddSlotConfirm:
				switch ( subStep_ ) {
				case 0:
					FollowUty.StartAddSlotConfirmDialog( dlgWin_ );
					ChangeSubStep( 1 );
					break;
				case 1:
					if ( dlgWin_.IsDialogEnd() == true ) {
						if ( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide ) {
							// Adding slots needs at least 100 gold here; with 80 gold the flow
							// goes to buying gold instead.
							if ( InventoryData.Inventory.Gold >= 100 ) {
								ChangeStep( Step.AddSlotExecute );
							}
							else {//購入確認画面に
								ChangeStep( Step.BuyGoldConfirm );
							}
						}
						else {
							ChangeStep( Step.Confirm );
						}
					}
					break;
				default:
					break;
				}
				break;
			case Step.AddSlotExecute:
				switch ( subStep_ ) {
				case 0:
					// Requests 5 more slots. Sub-step 1 does nothing, so only a callback leaves
					// this step: success goes to AddSlotNotify, and an error goes to Confirm.
					NetRequest request = NetRequestFactory.BuildAddFollowSlotsRequest( GameSave.PlayerID, 5 );
					request.Block = true;
					request.Callback  += delegate( IDictionary<string, object> response ) {
						// Slot limit and gold are overwritten only when the response carries the
						// key with a non-null value.
						if ( response.ContainsKey( "size" ) == true && response[ "size" ] != null ) {
							FollowData.Follow.MaxFollowingSlots = Convert.ToInt32( response[ "size" ].ToString() );
						}
						if ( response.ContainsKey( "gold" ) == true && response[ "gold" ] != null ) {
							InventoryData.Inventory.Gold = Convert.ToInt32( response[ "gold" ].ToString() );
						}

						SequenceTop seqTop = SequenceMng.GetInstance().GetCurrentSequence();
						TownSeqObj townSeq = (TownSeqObj)seqTop;
						if ( townSeq != null ) {
							townSeq.GetFollowScene().RemakeAllMyFollowList();
						}
						ChangeStep( Step.AddSlotNotify );
					};
					request.ErrorCallback += delegate( IDictionary<string, object> response ) {
						ChangeStep( Step.Confirm );
					};
					NetServiceLocator.GetService().SendRequest( request );
					ChangeSubStep( 1 );
					break;
				case 1:
					break;
				default:
					break;
				}
				break;
			case Step.AddSlotNotify:
				switch ( subStep_ ) {
				case 0:
					FollowUty.StartAddSlotNotifyDialog( dlgWin_ );
					ChangeSubStep( 1 );
					break;
				case 1:
					if ( dlgWin_.IsDialogEnd() == true ) {
						ChangeStep( Step.Confirm );
					}
					break;
				default:
					break;
				}
				break;
			}
		}

		private void
		ChangeStep ( Step step ) {
			step_ = step;
			subStep_ = 0;
		}

		private void
		ChangeSubStep ( int subStep ) {
			subStep_ = subStep;
		}

		public void
		SetDialogWindow ( DialogWindow dlgWin ) {
			dlgWin_ = dlgWin;
		}

		public void
		SetPlayer ( PlayerData player ) {
			player_ = player;
		}

		public void
		StartFollowProcess () {
			ChangeStep( Step.Confirm );
		}

		public void
		CancelFollowProcess () {
			// Only steps showing a confirm dialog can be cancelled; during execute or notify steps
			// the call has no effect.
			if ( step_ == Step.Confirm 				||
				 step_ == Step.BuyGoldConfirm	||
				 step_ == Step.AddSlotConfirm
			) {
				dlgWin_.CancelDialog();
				ChangeStep( Step.Idle );
			}
		}

		public bool
		IsFollowProcess () {
			return ( step_ != Step.Idle );
		}

		public bool
		IsFollowSettable () {
			return ( step_ == Step.Idle );
		}
	}
}
