/*
 * Runs the avatar confirmation screen. Init creates an avatar model and a dialog window; after
 * that, Update is expected to be called each frame to advance a step/sub-step state machine and
 * then refresh the model. StartConfirm starts the Confirm step. That step waits out any fade, then
 * shows a yes/no dialog filled with the player's name, gender and job. On Decide it sends an
 * avatar-update request when re-editing, or a register-player request followed by a set-location
 * request otherwise. Request callbacks move the sub-step forward, and a timed attack animation and
 * fade-out lead into ChangeToEnd.
 */
using UnityEngine;
using System.Collections;


namespace Pelrania
{


//------------------------------------------------------------------------------
// クラス定義部
//------------------------------------------------------------------------------
// キャラ確認画面(アバターエディットシーケンスのサブシーンみたいな感じ)
public class AvatarConfirmScene
{
	/// <summary>
	/// This is a frame count compared with subStepCount_. Sub-step 21 waits this many calls before
	/// it plays the attack animation.
	/// </summary>
	private const int PRE_DECIDE_ANIM_TIME  = 15;
	/// <summary>
	/// Frames spent in the battle-ready pose during sub-step 23 before the fade-out starts.
	/// </summary>
	private const int POST_DECIDE_ANIM_TIME = 15;

	private PlayerData				player_;
	private bool					isReedit_;
	private AvatarModel				model_;
	private DialogWindow			dlgWin_;
	/// <summary>
	/// step_ selects the top-level phase. subStep_ is the position inside Confirm and takes the
	/// values 0, 1, 2, 10, 11 and 20 to 24.
	/// </summary>
	private Step					step_;
	private int						subStep_;
	/// <summary>
	/// Counts ProcStep calls since the last ChangeStep or ChangeSubStep, both of which reset it to
	/// 0.
	/// </summary>
	private int						subStepCount_;
	/// <summary>
	/// Cached so that SetupDisp and ObserveAvatarModel can reapply visibility every frame.
	/// </summary>
	private bool					isDisp_;
	private bool					isOperate_;

	//------------------------------------------------------------------------
	// 公開関数
	//------------------------------------------------------------------------
	public AvatarConfirmScene( PlayerData player )
	{
		// Only stores the player. The model and dialog stay null until Init, which is why most
		// methods null-check them.
		player_ = player;
		isReedit_ = false;
		model_    = null;
		dlgWin_   = null;
	}

	public void Update()
	{
		// The state machine runs first, so an animation started in ProcStep is applied by the
		// model update in the same frame.
		ProcStep();

		SetupDisp();
	}

	public void Init( bool isReedit )
	{
		isReedit_ = isReedit;

		// アバター
		model_ = new AvatarModel( player_, null, 0 );
		solritor.Debug.Assert( model_ != null );
		// On re-edit the model takes the player's current face data.
		if( isReedit_ )
		{
			model_.SetFaceData( player_.FaceData );
		}
		model_.StartAnim( BattleModel.AnimType.Wait );

		// ダイアログ
		dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow( 0, string.Empty );
		solritor.Debug.Assert( dlgWin_ != null );

		// Leaves the scene idle, hidden and non-operable until a caller uses SetDisp, SetOperate
		// and StartConfirm.
		ChangeStep( Step.None );
		SetDisp( false );
		SetOperate( false );
	}

	public void Term()
	{
		// ダイアログ
		if( dlgWin_ != null )
		{
			// Each resource is released and then nulled, so a repeated Term call does nothing.
			DialogWindowMng.GetInstance().DestroyDialogWindow( dlgWin_ );
			dlgWin_ = null;
		}

		// アバター
		if( model_ != null )
		{
			model_.PreDestroy();
			model_ = null;
		}
	}

	public void SetUIEnable( bool isUIEnable )
	{
		if( dlgWin_ != null )
		{
			dlgWin_.SetUIEnable( isUIEnable );
		}
	}

	public void SetDisp( bool isDisp )
	{
		SetDisp( isDisp, false );
	}

	public void SetDisp( bool isDisp, bool isImmediately )
	{
		// Stored even when no model or dialog exists yet, so that SetupDisp applies it later.
		isDisp_ = isDisp;

		if( model_ != null )
		{
			model_.SetDisp( isDisp_, isImmediately );
		}

		if( dlgWin_ != null )
		{
			dlgWin_.SetDisp( isDisp_, isImmediately );
		}
	}

	public void SetOperate( bool isOperate )
	{
		isOperate_ = isOperate;

		if( dlgWin_ != null )
		{
			dlgWin_.SetOperate( isOperate_ );
		}
	}

	/// <summary>
	/// Every button id is handled the same way: the dialog is cancelled and the sequence returns to
	/// editing.
	/// </summary>
	public void DoHomeNaviBarButtonCommand( HomeNaviBar.BTN_ID id )
	{
		AvatarEditSeqObj seqObj = SequenceMng.GetInstance().GetCurrentSequence() as AvatarEditSeqObj;

		dlgWin_.CancelDialog();
		seqObj.ChangeToEdit();
	}

	public void ObserveAvatarModel()
	{
		// モデルの更新をポール
		if(    model_ != null
			&& model_.IsHierarchyChanged() )
		{
			// Reapplies visibility immediately after a hierarchy change, then clears the flag so
			// this runs once per change.
			model_.SetDisp( isDisp_, true );
			model_.SetHierarchyChanged( false );
		}
	}

	// 性別の変更への追随用
	public void ApplyPlayerJobToAvatarEquipment()
	{
		if(    player_ != null
			&& model_ != null )
		{
			// Resets the player's initial equipment from the job, then rebuilds the model's
			// equipment from the player.
			PlayerDataHelper.SetupInitialEquipmentByJob( player_, false );
			model_.RefreshEquipment( player_ );
		}
	}

	// 外からアバターのフェイスデータを弄る
	public void SetAvatarFaceData( AFLFaceData faceData )
	{
		if( model_ != null )
		{
			model_.SetFaceData( faceData );
		}
	}

	// 外からアバターの表示フラグを弄る
	public void SetAccessory( PlayerData player )
	{
		if( model_ != null )
		{
			// The incoming player's BodyEquipDisp is copied into both the model and player_, and
			// sub-step 20 later sends the value from player_.
			model_.GetEquipment().SetBodyDisp( player.BodyEquipDisp );
			model_.RefreshAccessory( player );
			player_.BodyEquipDisp = player.BodyEquipDisp;
		}
	}

	public void StartConfirm()
	{
		// Resets subStep_ to 0, so every call restarts the confirmation from the beginning.
		ChangeStep( Step.Confirm );
	}

	//------------------------------------------------------------------------
	// 内部関数
	//------------------------------------------------------------------------
	private void ChangeStep( Step step )
	{
		step_ = step;
		subStep_ = 0;
		subStepCount_ = 0;
	}

	private void ChangeSubStep( int subStep )
	{
		subStep_ = subStep;
		subStepCount_ = 0;
	}

	private void ProcStep()
	{
		switch( step_ )
		{
		case Step.None:
			break;

		case Step.Confirm:
			switch( subStep_ )
			{
			case 0:
				// Polls every frame and opens the dialog only after the current fade has finished.
				if( !FadeMng.GetInstance().IsFading() )
				{
					// 選択結果をダイアログに反映
					if( player_ != null )
					{
						// Preset slots 0 to 2 hold the name and the localized gender and job. The
						// text keys are built from enum names, for example "MES_Job_" plus the job
						// value.
						dlgWin_.SetPresetText( 0, player_.Name );
						dlgWin_.SetPresetText( 1, TextMng.GetTextObj( "MES_Gender_" + player_.Gender.ToString() ).GetDispText( 0 ) );
						dlgWin_.SetPresetText( 2, TextMng.GetTextObj( "MES_Job_" + player_.Job.ToString() ).GetDispText( 0 ) );
					}
					// 確認ダイアログを開く
					dlgWin_.SetFullWidth( true );
					if( isReedit_ )
					{
						dlgWin_.StartDialog( DialogWindow.DlgType.YesNo, "MES_AvatarEdit_Confirm_Reedit" );
					}
					else
					{
						dlgWin_.StartDialog( DialogWindow.DlgType.YesNo, "MES_AvatarEdit_Confirm" );
					}
					dlgWin_.SetPos( new Vector3( 0f, -400f, 0f ) );
					dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
					dlgWin_.SetTailDisp( false );
					dlgWin_.SetForefront( true );
					dlgWin_.SetTransparent( false );
					dlgWin_.SetEnterType( DialogWindow.EnterType.Upward );
					ChangeSubStep( 1 );

				}
				break;

			case 1:
				// Any result other than Decide sends the sequence back to editing.
				if( dlgWin_.IsDialogEnd() )
				{
					// シークエンスオブジェクト取得
					AvatarEditSeqObj seqObj = SequenceMng.GetInstance().GetCurrentSequence() as AvatarEditSeqObj;

					if( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide )
					{
						// 決定
						if( isReedit_ )
						{
							if(    player_ != null
								&& model_ != null )
							{
								// リクエスト作成
								System.Collections.IDictionary options = new System.Collections.Generic.Dictionary<string, object>();
								PlayerDataHelper.SerializeFace( options, model_.GetFaceData() );
								// Fade ratio -0.5 is used while the request is pending, and the
								// callback restores it to 0.
								FadeMng.GetInstance().SetFadeRatio( -0.5f );
								NetRequest req = NetRequestFactory.BuildSetAvatarRequest( player_.PlayerID, options );
								req.Block = true;
								// The re-edit callback copies player_.FaceData into MyPlayer and
								// jumps straight to 20, skipping the location sub-steps.
								req.Callback += delegate( System.Collections.Generic.IDictionary<string, object> response )
								{
									FadeMng.GetInstance().SetFadeRatio( 0f );
									PlayerData pl = PlayerMng.GetInstance().MyPlayer;
									if(pl != null)
									{
										pl.FaceData.CopyFrom( player_.FaceData );
									}
									ChangeSubStep( 20 );
								};
								NetServiceLocator.GetService().SendRequest( req );

								// 次のステップへ
								ChangeSubStep( 2 );
							}
							else
							{
								// 切り替え
								seqObj.ChangeToEnd();
							}
						}
						else
						{
							// セーブをクリア
							GameSave.Clear();

							if(    player_ != null
								&& model_ != null )
							{
								// リクエスト作成
								System.Collections.IDictionary options = new System.Collections.Generic.Dictionary<string, object>();
								PlayerDataHelper.SerializeFace( options, model_.GetFaceData() );
								FadeMng.GetInstance().SetFadeRatio( -0.5f );
								// Registers a new player from name, job, gender and the serialized
								// face options.
								NetRequest req = NetRequestFactory.BuildRegisterPlayerRequest( player_.Name, player_.Job, player_.Gender, options );
								req.Block = true;
								req.Callback += delegate( System.Collections.Generic.IDictionary<string, object> response )
								{
									// Moves to 10 and passes the response to ParseToken. Sub-step
									// 10 then waits for GameSave to report a valid player ID.
									ChangeSubStep( 10 );
									NetServiceLocator.GetService().ParseToken( response );
								};
								NetServiceLocator.GetService().SendRequest( req );

								// 次のステップへ
								ChangeSubStep( 2 );

							}
							else
							{
								// 切り替え
								seqObj.ChangeToEnd();
							}
						}
					}
					else
					{
						// 戻る
						seqObj.ChangeToEdit();
					}
				}
				break;

			// Idles until a request callback changes the sub-step.
			case 2:
				// この待ち処理は消さないで下さい
				break;

			case 10:
				// The party is emptied, player_ is added under the registered ID and saved as the
				// replica party, and the party is emptied again.
				if( GameSave.IsPlayerIDValid() )
				{
					// 初期パーティー設定
					PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
					player_.PlayerID = GameSave.PlayerID;		// 登録で決まった ID (リプレイスの保存キー)
					PlayerMng.GetInstance().PartyPlayers.AddPlayer( player_, false );
					PlayerDataHelper.SaveAndSetupReplicaParty();
					PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();

					// 初期ロケーションはナッパーの街で設定
					TownDataHelper.TownInfo info = TownDataHelper.SearchTownInfoByTownType( TownType.Nappar );
					// Requests the town found for TownType.Nappar as the starting location. The
					// callback clears the fade and moves to 20.
					NetRequest req = NetRequestFactory.BuildSetLocationRequest( GameSave.PlayerID, info.townID );
					req.Block = true;
					req.Callback += delegate( System.Collections.Generic.IDictionary<string, object> response )
					{
						FadeMng.GetInstance().SetFadeRatio( 0f );
						ChangeSubStep( 20 );
					};
					NetServiceLocator.GetService().SendRequest( req );
					TownData.Town.CurrentLocation = info.townID;		// コールバックを待たずにここで設定しておく

					// サーバーにロケーション情報を書き込む処理を待つためのステップ
					ChangeSubStep( 11 );
				}
				break;

			case 11:
				// Idles until the location callback arrives.
				break;

			case 20:
				// On re-edit, body display and accessories are copied from player_ to MyPlayer.
				// EquippedAccessorySlots is rebuilt and the result is sent to the server. Both
				// paths then save locally.
				if( isReedit_ )
				{
					// 再調整時はボディの表示の情報をサーバーに送る
					{
						PlayerData player = PlayerMng.GetInstance().MyPlayer;
						player.BodyEquipDisp = player_.BodyEquipDisp;
						
						// 表示設定をそれぞれ保存する
						InventoryData.Inventory.EquippedAccessorySlots.Clear();
						if(player != null)
						{
							// Slots 0 to 4 are produced by casting the index to
							// PlayerAccessorySlot. A slot with an empty accessory string is set on
							// the player but left out of EquippedAccessorySlots.
							for( int i = 0; i < 5; ++i )
							{
								PlayerAccessorySlot slot = (PlayerAccessorySlot)i;
								player.SetAccessory( slot, player_.GetAccessory( slot ) );
								if(!player_.GetAccessory( slot ).Equals(string.Empty)){
									InventoryData.Inventory.EquippedAccessorySlots.Add( slot, player_.GetAccessory( slot ) );
								}
							}
						}
						// 装備アクセサリーをサーバーへ送り、スナップショットのキーを受け取る
						NetRequest req = NetRequestFactory.BuildSetEquippedAccessoriesRequest(
							player.BodyEquipDisp,
							GameSave.PlayerID,
							player_.Accessories[PlayerAccessorySlot.Head],
							player_.Accessories[PlayerAccessorySlot.Face],
							player_.Accessories[PlayerAccessorySlot.Back],
							player_.Accessories[PlayerAccessorySlot.Neck],
							player_.Accessories[PlayerAccessorySlot.Inner]
						);
						// Stores the snapshot key only when the response holds a non-null value.
						// The callback does not change the sub-step, so the flow goes on without
						// waiting for it.
						req.Callback += delegate( System.Collections.Generic.IDictionary<string, object> response )
						{
							if( response.ContainsKey("snapshotKey") && response["snapshotKey"] != null )
							{
								PlayerMng.GetInstance().MyPlayer.SnapshotKey = response["snapshotKey"].ToString();
								PlayerMng.GetInstance().MyPlayer.SnapshotReceived = true;
							}
						};
						NetServiceLocator.GetService().SendRequest(req);
					}
				}

				// 端末へ情報を記録
				PlayerDataHelper.SaveAndSetupReplicaParty();

				ChangeSubStep( 21 );
				break;

			case 21:
				// Example: the frame that enters 21 ends with the counter at 1, so this check
				// passes on the 15th call after that frame.
				if( subStepCount_ >= PRE_DECIDE_ANIM_TIME )
				{
					// 攻撃アニメ
					if( model_ != null )
					{
						model_.StartAnim( BattleModel.AnimType.Attack );
					}
					// なし、剣、ナイフ
					if( player_ != null )
					{
						EquipmentData weapon = player_.GetEquip( PlayerEquipSlot.RightHand );
						if( weapon != null )
						{
							// A knife plays "knife01" and any other weapon type plays "ken01".
							// With nothing in the right hand, no sound plays.
							switch( weapon.Type )
							{
							case EquipmentItemType.Knife:
								SoundManager.Play( "knife01" );
								break;

							default:
								SoundManager.Play( "ken01" );
								break;
							}
						}
					}
					ChangeSubStep( 22 );
				}
				break;

			case 22:
				// Waits for the attack animation to finish before switching to the battle-ready
				// pose.
				if(    model_ != null
					&& model_.IsAnimEnd() )
				{
					// 構えに切り替え
					model_.StartAnim( BattleModel.AnimType.BattleWait );
					//結果ステップへ
					ChangeSubStep( 23 );
				}
				break;

			case 23:
				if( subStepCount_ >= POST_DECIDE_ANIM_TIME )
				{
					// フェードアウト
					FadeMng.GetInstance().StartFade( -1f, 32 );
					ChangeSubStep( 24 );
				}
				break;

			case 24:
				// Waits for the fade started in 23 to finish before ending the sequence.
				if( !FadeMng.GetInstance().IsFading() )
				{
					// シークエンスオブジェクト取得
					AvatarEditSeqObj seqObj = SequenceMng.GetInstance().GetCurrentSequence() as AvatarEditSeqObj;
					// 切り替え
					seqObj.ChangeToEnd();
				}
				break;
			}
			// Incremented after the switch on every Confirm call, including the call that changed
			// the sub-step.
			subStepCount_++;
			break;
		}
	}

	private void SetupDisp()
	{
		if( model_ != null )
		{
			// アバター座標
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			// The x term is multiplied by 0, so x is always 0. y is a quarter of the scaled height
			// below centre; for example, a height of 1280 with ratio 1 gives -320.
			Vector3 avatarPos = new Vector3( resolution.x / resolutionRatio * 0f, resolution.y / resolutionRatio * -0.25f, -10f );
			// アバター拡縮
			Vector3 avatarScale = new Vector3( 1.25f, 1.25f, 1f );
			// 表示/非表示
			model_.SetDisp( isDisp_ );
			// 座標
			model_.SetPos( avatarPos );
			// 拡縮
			model_.SetScale( avatarScale );
			// モデル更新
			model_.Update();
		}
	}


	//------------------------------------------------------------------------------
	// 定義部
	//------------------------------------------------------------------------------
	enum Step
	{
		None = 0,
		Confirm,


		/// <summary>
		/// Num follows the real steps and equals their count.
		/// </summary>
		Num
	};

	}
}
