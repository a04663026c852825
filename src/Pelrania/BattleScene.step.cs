/*
 * Runs the scene's post-battle phase as step machines that are called every frame. Each Proc
 * method switches on one of the shared counters (step_, priStep_, secStep_ or terStep_) and
 * advances it through the matching Change*Step call. A waiting case simply breaks until a fade,
 * dialog, timer or network callback moves it on. Ordinary battles show win or loss pages, may
 * offer a continue, then show arrival or return logs; arena battles post points per fight and,
 * when the league ends, run a network sequence and a display sequence side by side. Both routes
 * reach the party and inventory checks that hand control back to the town sequence, and unloading
 * walks through UnloadData, End and None.
 */
using UnityEngine;
using solritor;
using System;
using System.Collections;
using System.Collections.Generic;
using String = System.String;

namespace Pelrania
{

public partial class BattleScene {

	//-----------------------------------------------------------------------
	// step
	//-----------------------------------------------------------------------
	#region step

	private bool ProcResultDisp() {

		//
		bool result = false;

		// Only step 100 makes this return true, so the caller keeps ticking it until then. Steps
		// are grouped in tens: 10–22 are the win pages, 30–32 the loss page, 40–43 the continue
		// dialogs, 50–60 the gold purchase, 70–72 continuing or giving up, 80–83 the Lose_Exp page
		// and 90–91 the collection logs.
		switch( terStep_ ) {
		case 0:
			// Models and ingredient items are set up once here, before step 1 waits, so the
			// display is filled before any mode is chosen.
			resultDisp_.SetupAvatarModels();
			resultDisp_.SetupIngredientItems();
			ChangeTertiaryStep( 1 );
			break;

		case 1:
			// Nothing is decided until terStepCount_ since entering step 1 reaches 30; a win then
			// goes to step 10 and an ordinary loss to step 30.
			if( terStepCount_ >= 30.0f ) {
				if( GetBattleResult() == BattleResult.Win ) {
					ChangeTertiaryStep( 10 );
				} else {
					// A give-up or turn-limit loss skips the results and the continue offer and
					// goes straight to STEP_ENFEEBLE.
					if( isGiveUp_ || isExceedTurnLimit_ ) {
						ChangeTertiaryStep( STEP_ENFEEBLE );
					} else {
						ChangeTertiaryStep( 30 );
					}
				}
			}
			break;
		
		// win ----------------------------------------------
		case 10:
			{	
				// The blacksmith shop belongs to the destination town when a travel battle was won
				// and a destination is set, otherwise to the source town; with neither, townID
				// stays null and SetShopID is not called.
				string townID = null;
				if( IsTravel() && GetBattleResult() == BattleResult.Win && ! String.IsNullOrEmpty( dstTownID_ ) ) {
					townID = dstTownID_;
				} else if( ! String.IsNullOrEmpty( srcTownID_ ) ) {
					townID = srcTownID_;
				}
				resultDisp_.SetMode( BattleResultDisplay.Mode.Win_Exp );
				resultDisp_.InitMove();
				// The display has read the values before the run: the exit request may now bring those after it.
				isDeferNet_ = false;
				if( ! String.IsNullOrEmpty( townID ) ) {
					// townInfo is used without a null check, so SearchTownInfoByTownID is relied
					// on to find an entry for any non-empty townID reaching here.
					TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID( townID );
					string shopID = ShopDataHelper.GetShopID( townInfo.townType, SpotType.Blacksmith );
					resultDisp_.SetShopID( shopID );
				}
				// isResultViewing_ stays true through the win pages until step 22 clears it after
				// the closing fade.
				isResultViewing_ = true;
				FadeMng.GetInstance().StartFade( 0.0f, 16 );
				ChangeTertiaryStep( 11 );
			}
			break;
		
		case 11:
			// StartMove waits for the fade begun in step 10 to finish.
			if( ! FadeMng.GetInstance().IsFading() ) {
				resultDisp_.StartMove();
				ChangeTertiaryStep( 12 );
			}
			break;

		case 12:
			// BGM starts 90 counts after StartMove. The cast throws InvalidCastException if the
			// current sequence is not a TownSeqObj, which holds for every such cast in this file.
			if( terStepCount_ >= 90.0f ) {
				((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( true );
				ChangeTertiaryStep( 13 );
			}
			break;
		
		case 13:
			// ResetAllButton clears the press so step 21, which tests the same DECIDE button, does
			// not read it again on the next frame.
			if( resultDisp_.IsButtonDecide( BattleResultDisplay.BTN_ID.DECIDE ) ) {
				resultDisp_.ResetAllButton();
				SoundManager.Play( "KET02", null, 0.0f );
				ChangeTertiaryStep( 20 );
			}
			break;
		
		case 20:
			// The second page switches to Win_Ing and starts its move at once, with no fade wait
			// as the first page had.
			resultDisp_.SetMode( BattleResultDisplay.Mode.Win_Ing );
			resultDisp_.InitMove();
			resultDisp_.StartMove();
			ChangeTertiaryStep( 21 );
			break;
		
		case 21:
			if( resultDisp_.IsButtonDecide( BattleResultDisplay.BTN_ID.DECIDE ) ) {
				resultDisp_.ResetAllButton();
				SoundManager.Play( "KET02", null, 0.0f );
				((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( false );
				// BGM stops and the closing fade starts together; step 22 waits for the fade
				// before leaving for STEP_COLLECT.
				FadeMng.GetInstance().StartFade( -1.0f, 16 ); 
				ChangeTertiaryStep( 22 );
			}
			break;
			
		case 22:
			if( ! FadeMng.GetInstance().IsFading() ) {
				isResultViewing_ = false;
				ChangeTertiaryStep( STEP_COLLECT );
			}
			break;
		
		// lose -------------------------------
		case 30:
			// The loss page sets Lose_Ing, starts BGM at once and, like the win route, waits for
			// the fade in step 31 before its move.
			resultDisp_.SetMode( BattleResultDisplay.Mode.Lose_Ing );
			resultDisp_.InitMove();
			isResultViewing_ = true;
			((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( true );
			FadeMng.GetInstance().StartFade( 0.0f, 16 );
			ChangeTertiaryStep( 31 );
			break;
		
		case 31:	
			if( ! FadeMng.GetInstance().IsFading() ) {
				resultDisp_.StartMove();
				ChangeTertiaryStep( 32 );
			}
			break;
		
		case 32:
			// After 90 counts the loss page moves on to STEP_PRE without waiting for a button
			// press.
			if( terStepCount_ >= 90.0f ) {
				ChangeTertiaryStep( STEP_PRE );
			}
			break;

		case 40:
			StartContinueConfirmDialog();
			ChangeTertiaryStep( 41 );
			break;

		case 41:
			// Decide leads to STEP_ENHANCE with isContinue_ set only when Gold covers
			// GetContinueFee(): Gold 100 against a fee of 100 passes, Gold 99 goes to
			// STEP_PHYSICAL. Declining asks again through the reconfirm dialog in steps 42–43.
			if( dlgWin_.IsDialogEnd() ) {
				if( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide ) {
					if( InventoryData.Inventory.Gold >= DungeonMng.GetInstance().GetContinueFee() ) {
						isContinue_ = true;
						ChangeTertiaryStep( STEP_ENHANCE );
					} else {
						ChangeTertiaryStep( STEP_PHYSICAL );
					}
				} else {
					ChangeTertiaryStep( 42 );
				}
			}
			break;

		case 42:
			StartNotContinueReconfirmDialog();
			ChangeTertiaryStep( 43 );
			break;
			
		case 43:
			if( dlgWin_.IsDialogEnd() ) {
				// Confirming the refusal clears isContinue_ and also goes to STEP_ENHANCE;
				// cancelling returns to STEP_PRE.
				if( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide ) {
					isContinue_ = false;
					ChangeTertiaryStep( STEP_ENHANCE );
				} else {
					ChangeTertiaryStep( STEP_PRE );
				}
			}
			break;
		
		case 50:
			// The buy-gold dialog opens only when the billing service lists at least one product;
			// a null or empty list logs a warning and returns to STEP_PRE.
			List<string> productList = BillingServiceLocator.GetService().GetProductList();
			if( productList != null && productList.Count > 0 ) {
				FollowUty.StartBuyGoldConfirmDialog( dlgWin_ );
				ChangeTertiaryStep( 51 );
			} else {
				solritor.Debug.Warning( "BattleScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"" );
				ChangeTertiaryStep( STEP_PRE );
			}
			break;
		
		case 51:
			if( dlgWin_.IsDialogEnd() ) {
				// A null or empty product ID from the dialog means nothing was chosen and returns
				// to STEP_PRE.
				productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID( dlgWin_ );
				if( ! String.IsNullOrEmpty( productID_ ) ) {
					ChangeTertiaryStep( 60 );
				} else {
					ChangeTertiaryStep( STEP_PRE );
				}
			}
			break;
		
		case 60:
			// Purchase is started and the step moves on in the same frame; the purchase result is
			// not awaited here.
			BillingServiceLocator.GetService().Purchase( productID_ );
			ChangeTertiaryStep( STEP_PRE );
			break;

		case 70:
			// BGM is stopped only when continuing; in both cases step 71 acts after the fade ends.
			if( isContinue_ ) {
				((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( false );
			}
			FadeMng.GetInstance().StartFade( -1.0f, 16 ); 
			ChangeTertiaryStep( 71 );
			break;
			
		case 71:
			if( ! FadeMng.GetInstance().IsFading() ) {
				isResultViewing_ = false;
				if( isContinue_ ) {
					// The continue request is blocking and the step then parks in 72; only the
					// callback moves on, by changing the whole state to FinishCheck.
					NetRequest request = NetRequestFactory.BuildContinueDungeonRequest( GameSave.PlayerID );
					request.Block = true;
					request.Callback += delegate( IDictionary<string, object> response ) {
						// Gold is replaced by the server value only when the key is present and
						// non-null; Convert.ToInt32 on its string form throws on a non-numeric
						// value.
						if( response.ContainsKey( "gold" ) && response[ "gold" ] != null ) {
							InventoryData.Inventory.Gold = Convert.ToInt32( response[ "gold" ].ToString() );
						}
						DungeonMng.GetInstance().Recorder.Continue();
						DungeonMng.GetInstance().LocalRecorder.Continue();
						DungeonMng.GetInstance().SetFinish( false );
						DungeonMng.GetInstance().SetAuto( false );
						// The turn index advances by one and is copied into BattleMng, so the
						// continued battle resumes on the next turn rather than repeating the last
						// one.
						DungeonMng.GetInstance().SetCurrentTurnIndex( DungeonMng.GetInstance().GetCurrentTurnIndex() + 1 );
						BattleMng.GetInstance().SetTurn( DungeonMng.GetInstance().GetCurrentTurnIndex() );
						if( avatarInfoes_ != null ) {	
							// Every avatar is revived if not alive, its action charge set to 0 and
							// HP set to MaxHp; each actor must be a PlayerData or the cast throws.
							for( int i = 0; i < avatarNum_; ++i ) {
								PlayerData player = (PlayerData) avatarInfoes_[ i ].actor;
								if( player.GetBattleStatus().AliveState != BattleAliveState.Alive ) {
									player.GetBattleStatus().ChangeAliveState( BattleAliveState.Alive );
								}	
								player.GetActionStatus().SetActionChargeAll( 0 );
								player.GetBattlePower().Hp = player.GetBattlePower().MaxHp;	// recover
							}
						}
						// Progress is saved after the party is restored, so the saved state holds
						// the revived party before logic, results and animations are
						// reinitialised.
						SaveDungeonProgress( false, false, false );
						TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
						InitLogic();
						ClearResult();
						InitPartyAnim();
						InitEnemyAnim();
						ChangeState( State.FinishCheck );
					};
					NetServiceLocator.GetService().SendRequest( request );
					ChangeTertiaryStep( 72 );
				} else {
					// Not continuing goes to STEP_ENFEEBLE, the same target a give-up or
					// turn-limit loss takes from step 1.
					ChangeTertiaryStep( STEP_ENFEEBLE );
				}
			}
			break;
			
		case 72:
			break;
		
		//-----
		case 80:
			// Unlike step 10, StartMove is called before the fade, so step 81 only waits for the
			// fade before accepting the decide press in step 82.
			resultDisp_.SetMode( BattleResultDisplay.Mode.Lose_Exp );
			resultDisp_.InitMove();
			isDeferNet_ = false;
			resultDisp_.StartMove();
			isResultViewing_ = true;
			((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( true );
			FadeMng.GetInstance().StartFade( 0.0f, 16 );
			ChangeTertiaryStep( 81 );
			break;
			
		case 81:
			if( ! FadeMng.GetInstance().IsFading() ) {
				ChangeTertiaryStep( 82 );
			}
			break;
		
		case 82:
			if( resultDisp_.IsButtonDecide( BattleResultDisplay.BTN_ID.DECIDE ) ) {
				resultDisp_.ResetAllButton();
				SoundManager.Play( "KET02", null, 0.0f );
				((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( false );
				FadeMng.GetInstance().StartFade( -1.0f, 16 ); 
				ChangeTertiaryStep( 83 );
			}
			break;
			
		case 83:
			if( ! FadeMng.GetInstance().IsFading() ) {
				isResultViewing_ = false;
				ChangeTertiaryStep( STEP_COLLECT );
			}
			break;
		
		// 回収処理 -------------------
		case 90:
			// Arena battles skip the town logs. Otherwise the same destination-or-source rule as
			// step 10 picks an arrival or return log, which is brought to the front; with no town
			// at all, STEP_ESCAPE follows directly.
			if( IsArena() ) {
				ChangeTertiaryStep( STEP_ESCAPE );
			} else if( IsTravel() && GetBattleResult() == BattleResult.Win && ! String.IsNullOrEmpty( dstTownID_ ) ) {
				SetupArriveTownLog( dstTownID_ );
				if( log_ != null ) {
					log_.SetFront( true );
				}
				ChangeTertiaryStep( 91 );
			} else if( ! String.IsNullOrEmpty( srcTownID_ ) ) {
				SetupReturnTownLog( srcTownID_ );
				if( log_ != null ) {
					log_.SetFront( true );
				}
				ChangeTertiaryStep( 91 );
			} else {
				ChangeTertiaryStep( STEP_ESCAPE );
			}
			break;

		case 91:
			// 表示するログがなくなるまで
			if( log_ == null || ! log_.IsLogTimelineExist() ) {
				// SetFront(false) undoes the SetFront(true) from step 90 before leaving.
				if( log_ != null ) {
					log_.SetFront( false );
				}
				ChangeTertiaryStep( STEP_ESCAPE );
			}
			break;

		// The only step that returns true.
		case 100:
			result = true;
			break;
		}

		//
		return result;
	}
	
	/// <summary>
	/// Posts the arena battle's points, then shows the Arena_Battle page. Step 11 idles until the
	/// request callback moves to step 20.
	/// </summary>
	private void ProcArenaBattleResult() {

		switch( step_ ) {
		case 0:
			resultDisp_.SetupAvatarModels();
			ChangeStep( 10 );
			break;
		
		case 10:
			{	
				// A flee win counts as a win result but not as isWin. isVictory ignores the flee
				// flag, so a flee win in the last battle still reports victory.
				bool isWinResult = ( GetBattleResult() == BattleResult.Win );
				bool isWinFlee = isWinResult && ( GetBattleWinType() == BattleWinType.Flee );
				bool isWin = isWinResult && ! isWinFlee;
				bool isVictory = isWinResult && DungeonMng.GetInstance().IsCurrentBattleLastBattle();
				// turnNum is 1-based: turn index 0 reports 1.
				int turnNum = 1 + DungeonMng.GetInstance().GetCurrentTurnIndex();
				int orbNum = 0;
				// Avatar orbs count only for a non-flee win, one for each avatar whose OrbState is
				// not Vanish; acquired orbs are added in every case. For example, three avatars
				// with one vanished and Orb 2 give 4, and a loss with Orb 2 gives 2.
				if( isWin ) {
					for( int i = 0; i < avatarNum_; ++i ) {
						if( GetActorByIndex( 0, i ).GetBattleStatus().OrbState != BattleOrbState.Vanish ) {
							orbNum++;
						}
					}
				}
				orbNum += BattleAcquisitionData.Acquisition.Orb;
				NetRequest request = NetRequestFactory.BuildUpdateBattlePointRequest( orbNum, turnNum, isWin, isVictory );
				request.Block = true;
				request.Callback += delegate( IDictionary<string, object> response ) {
					//
					BattlePointData battlePointData = new BattlePointData();
					// The local values are stored with whichever point fields the server returned;
					// any missing or null key leaves that field unset.
					battlePointData.Win = isWin;
					battlePointData.Victory = isVictory;
					battlePointData.Turn = turnNum;
					battlePointData.Orb = orbNum;
					if( response.ContainsKey( "victory" ) && response[ "victory" ] != null ) {		// コスト:victoryの表記間違い
						battlePointData.WinPoint = int.Parse( response[ "victory" ].ToString() );
					}
					if( response.ContainsKey( "straightVictory" ) && response[ "straightVictory" ] != null ) {
						battlePointData.VictoryPoint = int.Parse( response[ "straightVictory" ].ToString() );
					}
					if( response.ContainsKey( "turn" ) && response[ "turn" ] != null ) {
						battlePointData.TurnPoint = int.Parse( response[ "turn" ].ToString() );
					}
					if( response.ContainsKey( "orb" ) && response[ "orb" ] != null ) {
						battlePointData.OrbPoint = int.Parse( response[ "orb" ].ToString() );
					}
					
					//
					solritor.Debug.Assert( BattleAcquisitionData.Acquisition.BattlePoints.Count == DungeonMng.GetInstance().GetCurrentBattleIndex() );
					// The assertion expects exactly one BattlePoints entry for each earlier
					// battle, so this appends the entry for the current battle index.
					BattleAcquisitionData.Acquisition.BattlePoints.Add( battlePointData );

					//
					if( GetBattleResult() == BattleResult.Win ) {
						// A last-battle win finishes the league as won, and any loss finishes it
						// as lost. A win that is not the last advances the battle index, resets
						// the turn index and bonus flag, and clears per-battle records and effects
						// so the next fight starts empty; step 30 then restarts the scene.
						if( DungeonMng.GetInstance().IsCurrentBattleLastBattle() ) {
							DungeonMng.GetInstance().SetFinish( true );
							DungeonMng.GetInstance().SetWin( true );
							SaveDungeonProgress( false, true, false );
							if( ! IsAutoBattle() ) {
								// The league progress save request is sent only outside auto
								// battle, on all three branches.
								NetServiceLocator.GetService().SendRequest( NetRequestFactory.BuildSaveBattleLeagueProgressRequest( false ) );
							}
						} else {
							int currentBattleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
							DungeonMng.GetInstance().SetCurrentBattleIndex( currentBattleIndex + 1 );
							DungeonMng.GetInstance().SetCurrentTurnIndex( 0 );
							DungeonMng.GetInstance().SetBonusDone( false );
							ClearBattleQuantityRecordAll();
							BattleQuantityData.ClearBattleQuantityRecordAll();
							BattleAcquisitionData.ClearBattleAcquisitionAll();
							ClearBattleEffectAll();
							SaveDungeonProgress( false, true, false );
							if( ! IsAutoBattle() ) {
								NetServiceLocator.GetService().SendRequest( NetRequestFactory.BuildSaveBattleLeagueProgressRequest( false ) );
							}
						}
					} else {
						DungeonMng.GetInstance().SetFinish( true );
						DungeonMng.GetInstance().SetWin( false );
						SaveDungeonProgress( false, false, false );
						if( ! IsAutoBattle() ) {
							NetServiceLocator.GetService().SendRequest( NetRequestFactory.BuildSaveBattleLeagueProgressRequest( false ) );
						}
					}
					//
					ChangeStep( 20 );
				};
				NetServiceLocator.GetService().SendRequest( request );
				ChangeStep( 11 );
			}
			break;
		
		case 11:
			break;
		
		case 20:
			// Same page flow as the win route: fade, move, a 90-count wait before BGM, the decide
			// press, then the closing fade.
			resultDisp_.SetMode( BattleResultDisplay.Mode.Arena_Battle );
			resultDisp_.InitMove();
			isResultViewing_ = true;
			FadeMng.GetInstance().StartFade( 0.0f, 16 );
			ChangeStep( 21 );
			break;
		
		case 21:
			if( ! FadeMng.GetInstance().IsFading() ) {
				resultDisp_.StartMove();
				ChangeStep( 22 );
			}
			break;

		case 22:
			if( stepCount_ >= 90.0f ) {
				((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( true );
				ChangeStep( 23 );
			}
			break;
		
		case 23:
			if( resultDisp_.IsButtonDecide( BattleResultDisplay.BTN_ID.DECIDE ) ) {
				resultDisp_.ResetAllButton();
				SoundManager.Play( "KET02", null, 0.0f );
				((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( false );
				FadeMng.GetInstance().StartFade( -1.0f, 16 ); 
				ChangeStep( 24 );
			}
			break;
		
		case 24:
			if( ! FadeMng.GetInstance().IsFading() ) {
				isResultViewing_ = false;
				ChangeStep( 30 );
			}
			break;
		
		case 30:
			// A win with the league unfinished calls End() then Start() to run the next battle in
			// the same scene; a finished league or any loss goes to ArenaFinalResult.
			if( GetBattleResult() == BattleResult.Win ) {
				if( DungeonMng.GetInstance().IsFinish() ) {
					ChangeState( State.ArenaFinalResult );
				} else {
					End();
					Start();
				}
			} else {
				ChangeState( State.ArenaFinalResult );
			}
			break;
		}
	}

	/// <summary>
	/// Both sequences are ticked before the switch on every frame, so they progress in parallel.
	/// Step 0 waits for the display to finish; if the network is still busy, the net dialog is
	/// shown and step 1 waits. Step 10 then clears quantity and acquisition records and moves to
	/// InventoryCheck.
	/// </summary>
	private void ProcArenaFinalResult() {
		
		bool netStatus, dispStatus;
		netStatus = ProcArenaFinalResultNet();
		dispStatus = ProcArenaFinalResultDisp();

		switch( step_ ) {
		case 0:	if( dispStatus ) {
					if( netStatus ) {
						ChangeStep( 10 );
					} else {
						NetServiceLocator.GetService().StartNetDialog();
						ChangeStep( 1 );
					}
				}
			break;
		case 1:	if( netStatus ) {
					NetServiceLocator.GetService().EndNetDialog();
					ChangeStep( 10 );
				}
			break;

		// 回収処理 -------------------
		case 10:
			BattleQuantityData.ClearQuantityRecordAll();
			BattleAcquisitionData.ClearAcquisitionAll();
			ChangeState( State.InventoryCheck );
			break;
		}
	}
	
	/// <summary>
	/// Returns true only at priStep_ 40. Without a valid player ID the league exit in step 10 is
	/// skipped and only the player list in step 30 is requested.
	/// </summary>
	private bool ProcArenaFinalResultNet() {
		
		bool result = false;
		
		switch( priStep_ ) {
		case 0:
			if( ! GameSave.IsPlayerIDValid() ) {
				ChangePrimaryStep( 30 );
			} else {
				ChangePrimaryStep( 10 );
			}
			break;
		
		case 10:
			// Held until the final result (its step 10) has read the points from before the league.
			if( secStep_ <= 10 ) {
				break;
			}
			// Sleep is disabled around the non-blocking exit request and enabled again from its
			// callback.
			solritor.Sleep.Disable( 0.0f );
			{
				NetRequest request = NetRequestFactory.BuildExitBattleLeagueRequest();
				request.Block = false;
				request.Callback += delegate( IDictionary<string, object> response ) {
					solritor.Sleep.Enable( 30.0f );
					//
					if( response.ContainsKey( "battleTicketsNum" ) && response[ "battleTicketsNum" ] != null &&
						response.ContainsKey( "battleTicketsUseTime" ) && response[ "battleTicketsUseTime" ] != null ) { 
						// Tickets are updated only when both the count and the use time are
						// present and non-null.
						BattleLeagueData.SetupReferenceTickets( int.Parse( response[ "battleTicketsNum" ].ToString() ), TimelineDataHelper.GetDateTimeByNetString( response[ "battleTicketsUseTime" ].ToString() ) );
					}
					if( response.ContainsKey( "thisWeekBP" ) && response[ "thisWeekBP" ] != null ) { 
						PlayerMng.GetInstance().MyPlayer.SetBattlePoint( BattleLeagueData.BPKind.ThisWeek, int.Parse( response[ "thisWeekBP" ].ToString() ) );
					}
					if( response.ContainsKey( "totalBP" ) && response[ "totalBP" ] != null ) { 
						PlayerMng.GetInstance().MyPlayer.SetBattlePoint( BattleLeagueData.BPKind.Total, int.Parse( response[ "totalBP" ].ToString() ) );
					}
					if( response.ContainsKey( "rank" ) && response[ "rank" ] != null ) { 
						// Enum.Parse throws if the rank string names no BattleLeagueData.Rank
						// member.
						PlayerMng.GetInstance().MyPlayer.SetRank( (BattleLeagueData.Rank) Enum.Parse( typeof( BattleLeagueData.Rank ), response[ "rank" ].ToString() ) );
					}
					if( response.ContainsKey( "battlePointToNextRank" ) && response[ "battlePointToNextRank" ] != null ) { 
						// The next-rank table is cleared and then refilled from the nested
						// dictionary, so entries absent from the response do not survive.
						BattleLeagueData.BattleLeague.BattlePointTNR.Clear();
						foreach( KeyValuePair<string, object> pair in ( response[ "battlePointToNextRank" ] as IDictionary<string, object> ) ) {
							BattleLeagueData.AddBattlePointTNR( pair.Key, int.Parse( pair.Value.ToString() ) );
						}
					}
					if( response.ContainsKey( "winBattleLeague" ) && response[ "winBattleLeague" ] != null ) { 
						PlayerMng.GetInstance().MyPlayer.SetWinBattleLeague( int.Parse( response[ "winBattleLeague" ].ToString() ) );
					}
					
					//
					if( response.ContainsKey( "events" ) && response[ "events" ] != null ) {
						IList events = response[ "events" ] as IList;
						if( events != null ) {
							TimelineDataHelper.AddTimelinesToReceiveTimelines( events, true );
						}
					}
					
					//
					if( response.ContainsKey( "completedQuests" ) && response[ "completedQuests" ] != null ) {
						PlayerDataHelper.ParseCompletedQuestsToMyPlayer( response[ "completedQuests" ] as IList );
					}
					
					//
					string timelineKey = DungeonMng.GetInstance().GetTimelineKey();
					// When the dungeon has a timeline key and a matching received timeline exists,
					// the local records become an event dictionary carrying that timeline's date.
					// The dictionary is stored in the save and added to the received timelines.
					if( ! String.IsNullOrEmpty( timelineKey ) ) {
						TimelineData timelineData = TimelineMng.GetInstance().ReceiveTimelines.SearchTimelineByKey( timelineKey );
						if( timelineData != null ) {
							IDictionary eventDict = new Dictionary<string, object>();
							TimelineDataHelper.ParseRecordsToEvent( eventDict, DungeonMng.GetInstance().LocalRecorder.Records, DungeonMng.GetInstance().IsBattleLeague(), DungeonMng.GetInstance().GetDungeonData(), BattleAcquisitionData.Acquisition, timelineKey, timelineData.Date );
							GameSave.AddDungeonEvent( eventDict );
							TimelineDataHelper.AddTimelineToReceiveTimelines( eventDict, true );
						}
					}

					//
					if( DungeonMng.GetInstance().IsUseItem ) {
						// When items were used, each selected consumable's count is subtracted
						// from the possessed number and the selection cleared; the inventory list
						// is refreshed either way.
						foreach( KeyValuePair< string, int > pair in InventoryData.Inventory.SelectedConsumableItems ) {
							InventoryData.Inventory.DecPossessNum( pair.Key, pair.Value );
						}
						InventoryData.ClearSelectedConsumables();
					}
					TownSeqObj townSeqObj = (TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence();
					townSeqObj.SetupInventoryList();
					
					//
					if( avatarInfoes_ != null ) {
						// Statuses are cleared and equipment status rebuilt;
						// SetupEquipAndConsumableStatus is used only when no items were used.
						for( int i = 0; i < avatarNum_; ++i ) {
							PlayerData player = ( PlayerData ) avatarInfoes_[ i ].actor;
							player.GetBattleStatus().ClearStatuses( null );
							if( DungeonMng.GetInstance().IsUseItem ) {
								player.SetupEquipStatus( true );
							} else {
								player.SetupEquipAndConsumableStatus( true );
							}
						}
					}

					//
					DeleteDungeonProgress( true );
					// Progress is deleted and battle data unloaded before moving to step 30, so
					// the player list request always follows a finished exit.
					DungeonMng.GetInstance().UnloadBattleData();

					//
					ChangePrimaryStep( 30 );
				};
				NetServiceLocator.GetService().SendRequest( request );
				ChangePrimaryStep( 11 );
			}
			break;
		
		case 11:
			break;
		
		case 30:
			{
				string townID = GetReturnTownID();
				NetRequest request = NetRequestFactory.BuildGetPlayersInLocationRequest( GameSave.PlayerID, townID );
				request.Block = false;
				request.Callback += delegate( IDictionary<string, object> response ) {
					//
					PlayerDataHelper.ParseGetPlayersInLocation( response );
					PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
					List<PlayerData> playerList = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();
					// Each party member except the local player is deleted from TownPlayers and
					// re-added, after the response for the return town has been parsed.
					foreach( PlayerData player in playerList ) {
						if( myPlayer != null && player.PlayerID == myPlayer.PlayerID ) { // データが必要
							continue;
						}
						//
						PlayerMng.GetInstance().TownPlayers.DeletePlayer( player, true );
						PlayerMng.GetInstance().TownPlayers.AddPlayer( player, false );
					}	
			
					//
					ChangePrimaryStep( 40 );
				};
				NetServiceLocator.GetService().SendRequest( request );
				ChangePrimaryStep( 31 );
			}
			break;
		
		case 31:
			break;
		
		case 40:	// 終了。
			result = true;
			break;
		}

		//
		return result;
	}
	
	/// <summary>
	/// Returns true at secStep_ 20. Step 0 waits 30 counts before showing the Arena_Final page,
	/// which then runs the same fade, move, BGM and decide-press sequence as the other result
	/// pages.
	/// </summary>
	private bool ProcArenaFinalResultDisp() {
		
		bool result = false;
		
		switch( secStep_ ) {
		case 0:
			if( secStepCount_ >= 30.0f ) {
				ChangeSecondaryStep( 10 );
			}
			break;
		
		case 10:
			resultDisp_.SetMode( BattleResultDisplay.Mode.Arena_Final );
			resultDisp_.InitMove();
			isResultViewing_ = true;
			FadeMng.GetInstance().StartFade( 0.0f, 16 );
			ChangeSecondaryStep( 11 );
			break;
		
		case 11:
			if( ! FadeMng.GetInstance().IsFading() ) {
				resultDisp_.StartMove();
				ChangeSecondaryStep( 12 );
			}
			break;

		case 12:
			// Wait 90 counts of secStepCount_ after the move starts, as step 0 does.
			if( secStepCount_ >= 90.0f ) {
				((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( true );
				ChangeSecondaryStep( 13 );
			}
			break;
		
		case 13:
			if( resultDisp_.IsButtonDecide( BattleResultDisplay.BTN_ID.DECIDE ) ) {
				resultDisp_.ResetAllButton();
				SoundManager.Play( "KET02", null, 0.0f );
				((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM( false );
				FadeMng.GetInstance().StartFade( -1.0f, 16 ); 
				ChangeSecondaryStep( 14 );
			}
			break;
		
		case 14:
			if( ! FadeMng.GetInstance().IsFading() ) {
				isResultViewing_ = false;
				ChangeSecondaryStep( 20 );
			}
			break;		
		
		case 20:
			result = true;
			break;
		}

		//
		return result;
	}
	
	// 自分以外のメンバーの退出
	//（実態は自分以外のメンバーを暗転キャラから一時的に全表示してしまう処理、
	// 暗転キャラから該当キャラは次回以降のTownScene.Start() -> UpdateTownInfo()で退出したことになる。）
	private void ProcPartyLeaveCheck() {
		
		switch( step_ ) {
		case 0:
			if( ! GameSave.IsPlayerIDValid() ) {
				ChangeStep( 10 );
			} else {
				PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
				List<PlayerData> playerList = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();
				// Non-local members still in TownPlayers are kept and moved to the end of
				// TownPlayers by delete and re-add; the rest are collected as leavers. The party
				// is then rebuilt with the local player first and the kept members after, in their
				// original order.
				List<PlayerData> tmpList1 = new List<PlayerData>();
				List<PlayerData> tmpList2 = new List<PlayerData>();
				foreach( PlayerData player in playerList ) {
					if( myPlayer != null && player.PlayerID == myPlayer.PlayerID ) {
						continue;
					}
					if( PlayerMng.GetInstance().TownPlayers.ContainsPlayer( player.PlayerID ) ) {
						tmpList1.Add( player );
						PlayerMng.GetInstance().TownPlayers.DeletePlayer( player, true );
						PlayerMng.GetInstance().TownPlayers.AddPlayer( player, false );
					} else {
						tmpList2.Add( player );
					}
				}
				PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
				PlayerMng.GetInstance().PartyPlayers.AddPlayer( myPlayer, false );
				foreach( PlayerData player in tmpList1 ) {
					PlayerMng.GetInstance().PartyPlayers.AddPlayer( player, false );
				}
				PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();
				foreach( PlayerData player in tmpList2 ) {
					PlayerMng.GetInstance().LeavePlayers.AddPlayer( player, false );
				}
				int playerNum = PlayerMng.GetInstance().LeavePlayers.GetPlayerNum();
				// With no leavers the log step is skipped; otherwise one leave log is set up per
				// leaver before step 1 waits for the logs to drain.
				if( playerNum <= 0 ) {
					ChangeStep( 10 );
				} else {
					for( int i = 0; i < playerNum; i++ ) {
						SetupPartyLeaveLog( PlayerMng.GetInstance().LeavePlayers.GetPlayerByIndex( i ) );
					}
					if( log_ != null ) {
						log_.SetFront( true );
					}
					ChangeStep( 1 );
				}
			}
			break;
		
		case 1:
			// 表示するログがなくなるまで
			if( log_ == null || ! log_.IsLogTimelineExist() ) {
				if( log_ != null ) {
					log_.SetFront( false );
				}
				ChangeStep( 10 );
			}
			break;
		
		case 10:
			// LeavePlayers is emptied again after the logs, so it holds leavers only while they
			// are shown.
			PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();
			ChangeState( State.InventoryCheck );
			break;
		}
	}
	
	// インベントリスロット拡張チェック＆誘導
	private void ProcInventoryCheck() {
		
		// Every purchase, slot addition or request error loops back to step 10, which re-tests
		// IsUsedSlotOver and re-opens the dialog until the player declines or slots suffice; step
		// 60 then leaves the scene.
		switch( step_ ) {
		case 0:
			if( ! GameSave.IsPlayerIDValid() ) {
				ChangeStep( 60 );
			} else {
				ChangeStep( 10 );
			}
			break;
		
		case 10:
			// 判定
			if( InventoryData.Inventory.IsUsedSlotOver() ) {
				StartAddSlotConfirmDialog();
				ChangeStep( 11 );
			} else {
				ChangeStep( 60 );
			}
			break;

		case 11:
			if( dlgWin_.IsDialogEnd() ) {
				if( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide ) {
					// Adding slots needs Gold of at least 100: Gold 99 goes to the buy-gold flow
					// in step 20 instead.
					if( InventoryData.Inventory.Gold >= 100 ) {
						ChangeStep( 40 );
					} else {
						ChangeStep( 20 );
					}
				} else {
					ChangeStep( 60 );
				}
			}
			break;
		
		case 20:
			List<string> productList = BillingServiceLocator.GetService().GetProductList();
			if( productList != null && productList.Count > 0 ) {
				FollowUty.StartBuyGoldConfirmDialog( dlgWin_ );
				ChangeStep( 21 );
			} else {
				solritor.Debug.Warning( "BattleScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"" );
				ChangeStep( 10 );
			}
			break;
		
		case 21:
			if( dlgWin_.IsDialogEnd() ) {
				productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID( dlgWin_ );
				if( ! String.IsNullOrEmpty( productID_ ) ) {
					ChangeStep( 30 );
				} else {
					ChangeStep( 10 );
				}
			}
			break;
		
		case 30:
			BillingServiceLocator.GetService().Purchase( productID_ );
			ChangeStep( 10 );
			break;
			
		case 40:
			{
				// Requests five more slots; the server's size and gold replace the local values.
				// An error returns to step 10, so the dialog reappears if slots are still over.
				NetRequest request = NetRequestFactory.BuildAddInventorySlotsRequest( GameSave.PlayerID, 5 );
				request.Block = true;
				request.Callback += delegate( IDictionary<string, object> response ) {
					if( response.ContainsKey( "size" ) && response[ "size" ] != null ) {
						InventoryData.Inventory.SlotNum = Convert.ToInt32( response[ "size" ].ToString() );
					}
					if( response.ContainsKey( "gold" ) && response[ "gold" ] != null ) {
						InventoryData.Inventory.Gold = Convert.ToInt32( response[ "gold" ].ToString() );
					}
					
					//
					TownSeqObj townSeqObj = (TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence();
					townSeqObj.SetupInventoryList();

					//
					ChangeStep( 50 );
				};
				request.ErrorCallback += delegate( IDictionary<string, object> response ) {
					ChangeStep( 10 );
				};
				NetServiceLocator.GetService().SendRequest( request );
				// Step 41 idles until a callback sets step 50 or 10.
				ChangeStep( 41 );
			}
			break;
			
		case 41:
			break;
		
		case 50:
			StartAddSlotNotifyDialog();
			ChangeStep( 51 );
			break;
			
		case 51:
			if( dlgWin_.IsDialogEnd() ) {
				ChangeStep( 10 );
			}
			break;
		
		case 60:
			{
				TownSeqObj townSeqObj = (TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence();
				objectWorld_ = null;	// ここはTownメニューも含めたTown共通のメニュー。万が一AutoBattle中にバトルリーグを開始するまで行ったとしても平気なようにここで。
				// End() runs before the sequence switch. A still-full inventory goes to the goods
				// shop of the current town, the battle league dungeon goes to the bulletin board
				// with IsBattleLeagueJoin set, and anything else returns to the town.
				End();
				if( InventoryData.Inventory.IsUsedSlotOver() ) {
					TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID( TownData.Town.CurrentLocation );
					townSeqObj.ChangeToShop( townInfo.townType, SpotType.GoodsShop );
				} else if( dungeonID_ == GameConst.BATTLE_LEAGUE_DUNGEON_ID ) { 
					BattleLeagueData.IsBattleLeagueJoin = true;
					TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID( TownData.Town.CurrentLocation );
					townSeqObj.ChangeToShop( townInfo.townType, SpotType.BulletinBoard );
				} else {
					townSeqObj.ChangeToTown( TownData.Town.CurrentLocation );
				}
			}
			break;
		}
	}
	
	//-----------------------------------------------------------------------
	// unload
	//-----------------------------------------------------------------------
	private void ProcUnload() {
		//
		EventManager.EndEvent();
		// Display objects go first, then enemies, party, skill window and background, with
		// BattleMng destroyed last before UnloadData releases the bundles.
		DestroyItemDisplay();
		DestroyResultDisplay();
		DestroyBonusActor();
		DestroyEyecatch();
		DestroyEffect();
		DestroyLog();
		DestroyMenu();
		DestroyTargetMarker();
		DestroyOrbStocker();
		DestroyEnemy();
		DestroyParty();
		DestroySkillWindow();
		DestroyBg();
		BattleMng.Destroy();
		//
		ChangeState( State.UnloadData );
	}
	
	/// <summary>
	/// Auto battle destroys only enemies, party and BattleMng, and its UnloadData step unloads no
	/// bundles.
	/// </summary>
	private void ProcUnloadForAutoBattle() {
		//
		DestroyEnemy();
		DestroyParty();
		BattleMng.Destroy();
		//
		ChangeState( State.UnloadData );
	}

	private void ProcUnloadData() {
		//
		DataLoader.UnloadAssetBundlesFromMemory( loadEnemyIDs_, true );
		// The enemy bundles listed in loadEnemyIDs_ and the dungeon bundle are unloaded before the
		// End state.
		DataLoader.UnloadAssetBundleFromMemory( loadDungeonID_, false );
		//
		ChangeState( State.End );
	}
	
	private void ProcUnloadDataForAutoBattle() {
		//
		ChangeState( State.End );
	}
	
	/// <summary>
	/// The final state destroys the dialog window, drops parser_ and sets the state to None.
	/// </summary>
	private void ProcEnd() {
		//
		DestroyDialogWindow();
		parser_ = null;
		//
		ChangeState( State.None );
	}
	
	#endregion

}

}
