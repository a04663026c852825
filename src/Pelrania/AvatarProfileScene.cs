/*
 * Runs the avatar profile screen, which owns the name field, the gender and job selectors, a
 * warning dialog and an on-screen keyboard. Init builds them hidden and inoperable in step None,
 * and StartProfile enters Profile, where ProcStep turns keyboard input and button decides into the
 * name, genderValue_ and jobValue_. Each Update runs ProcStep first, then pushes display state,
 * operability and the selected button into the parts. NEXT with an empty or forbidden name moves
 * to Confirm, which shows a one-button dialog and returns to Profile once it closes; a valid name
 * hands over to the edit sequence.
 */
using UnityEngine;
using System.IO;

namespace Pelrania
{
	//
	// アバタープロフィールクラス.
	//
	public class AvatarProfileScene
	{
		//
		// ステップ.
		//
		private enum Step
		{
			/// <summary>
			/// ProcStep does nothing in this step, and the parts cannot be operated because they
			/// require Profile.
			/// </summary>
			None,
			Profile,
			Confirm,
			Num,
		}

		private AvatarProfileName				name_;				// アバタープロフィール名前.
		private AvatarProfileGender				gender_;			// アバタープロフィール性別.
		private AvatarProfileJob				job_;				// アバタープロフィール職業.
		private DialogWindow					dlgWin_;			//	警告ダイアログ.
		private UIKeyboard						keyboard_;			//	キーボード.
		/// <summary>
		/// Restored into the name field if the keyboard is canceled.
		/// </summary>
		private string							keepName_ = string.Empty;	//	キーボード入力中に保存したプレイヤー名(キャンセルされたら戻せるように).
		private Step							step_;				// ステップ.
		/// <summary>
		/// Reset to 0 by each ChangeStep.
		/// </summary>
		private int								subStep_;			// サブステップ.
		private bool							isDisp_;			// 表示中はtrue.
		private bool							isOperate_;			// 操作可はtrue.
		private PlayerGender					genderValue_;		// 性別プレイヤーステータス.
		private PlayerJob						jobValue_;			// ジョブプレイヤーステータス.

		//
		// コンストラクタ.
		//
		public AvatarProfileScene()
		{
		}


		//
		// 更新.
		//
		public void Update()
		{
			// ステップ処理.
			ProcStep();

			if ( name_ != null ) {
				name_.SetDisp( isDisp_ );
				// The parts accept input only in Profile, so during Confirm only the dialog can be
				// operated.
				name_.SetOperate( isOperate_ && IsProfileViewing() );

				// 名前を処理.
				name_.ManualUpdate();

				// キーボードで入力した文字を反映する.
				if (null != keyboard_)
				{
					// This runs after ManualUpdate has trimmed the name, so the keyboard buffer is
					// clamped to the same limit every frame.
					keyboard_.text = name_.GetPlayerName();
				}
			}
			if ( gender_ != null ) {
				for ( int i = 0;i < (int)AvatarProfileGender.BTN_ID.NUM;i++ ) {
					// Highlights the button whose index equals the selected enum value, which
					// requires the PlayerGender values to match the button indices.
					gender_.SetButtonPress( (AvatarProfileGender.BTN_ID)i, i == ( 0 + (int)genderValue_ ) );
				}
				gender_.SetDisp( isDisp_ );
				gender_.SetOperate( isOperate_ && IsProfileViewing() );
				gender_.Update();
			}
			if ( job_ != null ) {
				for ( int i = 0;i < (int)AvatarProfileJob.BTN_ID.NUM;i++ ) {
					job_.SetButtonPress( (AvatarProfileJob.BTN_ID)i, i == ( 0 + (int)jobValue_ ) );
				}
				job_.SetDisp( isDisp_ );
				job_.SetOperate( isOperate_ && IsProfileViewing() );
				job_.Update();
			}

			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_);
				// The dialog accepts input only in Confirm.
				dlgWin_.SetOperate(isOperate_ && IsConfirmViewing());
			}

			// 表示処理.
			SetupDisp();
		}


		//
		// 初期化.
		//
		public void Init()
		{
			// アバタープロフィール名前構築.
			name_ = AvatarProfileName.Create();
			solritor.Debug.Assert( name_ != null );

			// 一応自動生成で設定しておく.
			SetupNameByAutoGen();

			// アバタープロフィール性別構築.
			gender_ = new AvatarProfileGender();
			solritor.Debug.Assert( gender_ != null );

			// アバタープロフィール職業構築.
			job_ = new AvatarProfileJob();
			solritor.Debug.Assert( job_ != null );

			// 警告ダイアログ構築.
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(DialogWindow.Style.WINOUT_MIN_ALPHA, string.Empty);
			solritor.Debug.Assert(dlgWin_ != null);

			keyboard_ = null;
			// Starts in None, hidden and inoperable; the caller must then call SetDisp, SetOperate
			// and StartProfile.
			ChangeStep(Step.None);
			SetDisp(false);
			SetOperate(false);

			genderValue_ = PlayerGender.Male;
			jobValue_ = PlayerJob.Warrior;

			// 表示処理.
			SetupDisp();
		}

		//
		// 終了.
		//
		public void Term()
		{
			if (null != dlgWin_)
			{
				// The name field is removed through AvatarProfileName.Destroy, which also
				// unregisters its UI lists.
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}

			if ( job_ != null ) {
				job_.PreDestroy();
				job_ = null;
			}
			if ( gender_ != null ) {
				gender_.PreDestroy();
				gender_ = null;
			}
			if ( name_ != null ) {
				AvatarProfileName.Destroy( name_ );
				name_ = null;
			}

			if (keyboard_ != null)
			{
				// A keyboard that is still open at teardown is terminated.
				keyboard_.Terminate();
				keyboard_ = null;
			}
		}

		//
		// UIの有効/無効を設定する.
		//
		public void SetUIEnable( bool isUIEnable )
		{
			if ( name_ != null ) {
				name_.SetUIEnable( isUIEnable );
			}
			if ( gender_ != null ) {
				gender_.SetUIEnable( isUIEnable );
			}
			if ( job_ != null ) {
				job_.SetUIEnable( isUIEnable );
			}
			if (dlgWin_ != null) {
				dlgWin_.SetUIEnable(isUIEnable);
			}
		}

		//
		// 表示設定.
		//
		public void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}
		public void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;

			if ( name_ != null ) {
				name_.SetDisp( isDisp_, isImmediately );
			}
			if ( gender_ != null ) {
				gender_.SetDisp( isDisp_, isImmediately );
			}
			if ( job_ != null ) {
				job_.SetDisp( isDisp_, isImmediately );
			}
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_, isImmediately);
			}
		}

		//
		// 操作持続を設定する.
		//
		public void SetOperate( bool isOperate )
		{
			// Update later narrows each part to isOperate_ combined with the step check, so this
			// plain value holds only until the next Update.
			isOperate_ = isOperate;

			if ( name_ != null ) {
				name_.SetOperate( isOperate_ );
			}
			if ( gender_ != null ) {
				gender_.SetOperate( isOperate_ );
			}
			if ( job_ != null ) {
				job_.SetOperate( isOperate_ );
			}
			if (dlgWin_ != null) {
				dlgWin_.SetOperate(isOperate_);
			}
		}

		//
		// ホーム常時メニューボタンコマンド実行.
		//
		public void DoHomeNaviBarButtonCommand( HomeNaviBar.BTN_ID id )
		{
			switch ( id ) {
			case HomeNaviBar.BTN_ID.BACK:
				// BACK jumps to the title whatever the current step is.
				SequenceMng.GetInstance().JumpSequence( SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TITLE );
				break;
			case HomeNaviBar.BTN_ID.NEXT:
				{
					string playerName = GetPlayerName();
					// An empty name (or null, when name_ is missing) or a forbidden name moves to
					// Confirm only from Profile, so further presses while in Confirm do nothing.
					if (string.IsNullOrEmpty(playerName) || PlayerDataHelper.IsForbiddenName(playerName))
					{
						if (step_ == Step.Profile) {
							ChangeStep(Step.Confirm);
						}
					}
					else
					{
						// The cast requires the current sequence to be an AvatarEditSeqObj; any
						// other type throws InvalidCastException.
						AvatarEditSeqObj		avatarEditSeqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
						avatarEditSeqObj.ChangeToEdit();
					}
				}
				break;
			}
		}

		//
		// プレイヤー名前の取得.
		//
		public string GetPlayerName()
		{
			if ( name_ != null ) {
				return name_.GetPlayerName();
			}
			// Null before Init or after Term.
			return null;
		}

		//
		// プレイヤー性別の取得.
		//
		public PlayerGender GetPlayerGender()
		{
			return genderValue_;
		}

		//
		// プレイヤー職業の取得.
		//
		public PlayerJob GetPlayerJob()
		{
			return jobValue_;
		}

		//
		// プロフィール開始.
		//
		public void StartProfile()
		{
			ChangeStep( Step.Profile );
		}

		//
		// プロフィ時閲覧中か.
		//
		public bool IsProfileViewing()
		{
			return step_ == Step.Profile;
		}

		//
		// 警告ダイアログ閲覧中か.
		//
		public bool IsConfirmViewing()
		{
			return step_ == Step.Confirm;
		}

		//
		// ステップを変更する.
		//
		private void ChangeStep( Step step )
		{
			step_ = step;
			// Resetting here means every entry into Confirm rebuilds the dialog at sub-step 0.
			subStep_ = 0;
		}

		//
		// サブステップを変更する.
		//
		private void ChangeSubStep( int subStep )
		{
			subStep_ = subStep;
		}

		//
		// ステップ処理.
		//
		private void ProcStep()
		{
			switch ( step_ ) {
			case Step.Profile:
				{
					bool		inputCompFlag = false;

					if (null != keyboard_)
					{
						// キーボードで入力した文字を反映する.
						name_.SetPlayerName(keyboard_.text);
						name_.inputtingText = keyboard_.ime;

						// キーボードに入力したら終了する.
						if (keyboard_.done || solritor.Pad.IsTouchOn())
						{
							// キーボード入力を解除する.
							if ( !keyboard_.wasCanceled ) {
								SoundManager.Play( "KET02", null );
							}
							else {
								SoundManager.Play( "CANCEL01", null );

								//	入力前に戻す.
								name_.SetPlayerName(keepName_);
							}

							keyboard_.Terminate();
							keyboard_ = null;

							// Clearing the flag stops the cursor and IME text from being drawn.
							name_.inputting = false;
							name_.inputtingText = string.Empty;
						}
					}

					// 名前確認.
					if ( name_.IsButtonDecide( AvatarProfileName.BTN_ID.FORM ) ) {
						// 名前一致.
						name_.ResetAllButton();
						inputCompFlag = true;
						SoundManager.Play( "KET02", null );

						// A keyboard is opened only if none is open, and the current name is first
						// saved for a possible cancel.
						if (null == keyboard_)
						{
							keepName_ = name_.GetPlayerName();
							//	キーボードを表示する.
							keyboard_ = new UIKeyboard(name_.GetPlayerName(), TouchScreenKeyboardType.Default, true);
							name_.inputting = true;
							name_.inputtingText = string.Empty;
						}
					}

					// A name decide takes priority, so gender and job buttons are not checked in
					// that frame.
					if ( inputCompFlag == false ) {
						// 性別確認.
						for ( int i = 0;i < (int)AvatarProfileGender.BTN_ID.NUM;i++ ) {
							if ( gender_.IsButtonDecide( (AvatarProfileGender.BTN_ID)i ) == true ) {
								// 集中されたら、解除.
								gender_.ResetAllButton();

								inputCompFlag = true;
								// The first decided button wins, and the sound plays only when the
								// selection actually changes.
								if ( i != (int)genderValue_ ) {
									SoundManager.Play( "KET01", null );
								}
								genderValue_ = (PlayerGender)i;
								break;
							}
						}
						if ( inputCompFlag ) {
							// This break leaves the switch case, so job buttons are not checked in
							// the frame a gender is picked.
							break;
						}

						// 職業確認.
						for ( int i = 0;i < (int)AvatarProfileJob.BTN_ID.NUM;i++ ) {
							if ( job_.IsButtonDecide( (AvatarProfileJob.BTN_ID)i ) == true ) {
								// 集中されたら、解除.
								job_.ResetAllButton();

								inputCompFlag = true;
								if ( i != (int)jobValue_ ) {
									SoundManager.Play( "KET01", null );
								}
								jobValue_ = (PlayerJob)i;
								break;
							}
						}
						if ( inputCompFlag ) {
							break;
						}
					}
					break;
				}

			case Step.Confirm:
				{
					switch ( subStep_ ) {
					case 0:
						// Changed while the dialog is shown and set back to 0 in sub-step 1.
						FadeMng.GetInstance().SetFadeRatio(-0.5f);
						dlgWin_.SetFullWidth(true);
						// The message key depends on whether the name is empty or forbidden.
						if (string.IsNullOrEmpty(GetPlayerName()))
						{
							dlgWin_.StartDialog(DialogWindow.DlgType.OK, "MES_AvatarEdit_Confirm_NoName");
						}
						else
						{
							dlgWin_.StartDialog(DialogWindow.DlgType.OK, "MES_AvatarEdit_Confirm_ForbiddenName");
						}

						dlgWin_.SetPos(new Vector3(0, -400, 0));
						dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
						dlgWin_.SetTailDisp(false);
						dlgWin_.SetForefront(true);
						dlgWin_.SetTransparent(false);
						dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);

						// Setup runs once; sub-step 1 then polls until the dialog ends.
						ChangeSubStep(1);
						break;
					case 1:
						if (dlgWin_.IsDialogEnd())
						{
							FadeMng.GetInstance().SetFadeRatio(0.0f);
							// Returns to Profile, which also resets the sub-step.
							ChangeStep(Step.Profile);
						}
						break;
					}
					break;
				}
			}
		}

		//
		// 表示準備.
		//
		private void SetupDisp()
		{
		}

		//
		// 名前を自動生成から設定.
		//
		private void SetupNameByAutoGen()
		{
		    name_.SetPlayerName(string.Empty);
		}
	}

} // namespace Pelrania
