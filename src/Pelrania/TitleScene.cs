/*
 * Runs the title screen as a per-frame state machine: Update advances the current State and its
 * integer step, then pushes visibility and button state to the menu, logo and map widgets. Control
 * goes Start (asset check), Net (fade, Facebook setup, server ping with offline and maintenance
 * dialogs), Load, Enter, LoadData with a shared Download pass, Main (menu input, optional Facebook
 * login), Notice (reward claims), Leave, PostNet, Unload and End. Network callbacks change state_
 * or step_ themselves, so many steps idle until a reply arrives. The flags netDone_, messageDone_
 * and getPartyDone_ together hold back the logo and start button until login and party loading
 * finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

namespace Pelrania
{

	/// <summary>
	/// Owns the three title widgets and the state machine. ProcState does nothing until Start sets
	/// State.Start; after that Update is called each frame until IsBusy turns false, and Term or
	/// End tears everything down.
	/// </summary>
	public class TitleScene
	{
		private TitleMenu menu_;
		private TitleLogo logo_;
		private TitleMap map_;
		/// <summary>
		/// Current phase, paired with step_, which each Proc method reads as its own sub-step
		/// number. ChangeState resets step_ to 0 unless a step is passed.
		/// </summary>
		private State state_;
		private int step_;
		/// <summary>
		/// Return point for ProcDownload when it reaches step 30. LoadData and Main each store
		/// their own state and step 20 here before switching to State.Download, so one download
		/// routine serves both.
		/// </summary>
		private State retState_;
		private int retStep_;
		/// <summary>
		/// Cached visibility and operability, reapplied to the widgets every frame by the
		/// Setup*Disp methods, so widgets created later still pick them up.
		/// </summary>
		private bool isDisp_;
		private bool isOperate_;
		private int retryCount_;
		/// <summary>
		/// netDone_, getPartyDone_ and messageDone_ must all be true for IsNetDone; the logo only
		/// passes LogoAppear and the start button only shows once they are.
		/// </summary>
		private bool netDone_;
		private bool getPartyDone_;
		/// <summary>
		/// Notice text from the ping reply; when it is non-empty ProcLoad shows it and waits until
		/// it is confirmed.
		/// </summary>
		private string message_;
		/// <summary>
		/// One dialog slot shared by several phases: the maintenance error, the download progress
		/// window and the Notice reward dialogs. Whoever replaces or finishes it destroys the
		/// previous window and sets the field back to null.
		/// </summary>
		private DialogWindow dialog_;
		/// <summary>
		/// Starts true so IsNetDone is not blocked when no server message is shown.
		/// </summary>
		private bool messageDone_ = true;
		/// <summary>
		/// DateTime.MinValue means no known maintenance end time, in which case
		/// WaitServerMaintenance retries at once.
		/// </summary>
		private DateTime retryTime_ = DateTime.MinValue;

		public TitleScene()
		{
		}

		/// <summary>
		/// State logic runs first so that widgets created or changed in this frame get their
		/// display settings in the same frame.
		/// </summary>
		public void Update()
		{
			ProcState();
			SetupDisp();
		}

		/// <summary>
		/// Resets to idle with no widgets. The references are null at this point, so the display
		/// and operate calls only store their flags for the later per-frame setup, and SetUIEnable
		/// has nothing to reach.
		/// </summary>
		public void Init()
		{
			menu_  = null;
			logo_  = null;
			map_   = null;

			ChangeState(State.None);
			SetUIEnable(false);
			SetDisp(false);
			SetOperate(false);

			PlayBGM(true);
		}

		/// <summary>
		/// Stops the BGM and calls End, which destroys the widgets immediately whatever the current
		/// state is.
		/// </summary>
		public void Term()
		{
			PlayBGM(false);

			End();
		}

		/// <summary>
		/// Only forwards to widgets that exist; the flag is not stored, so a widget created
		/// afterwards does not receive it.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			if (menu_ != null) {
				menu_.SetUIEnable(isUIEnable);
			}
			if (logo_ != null) {
				logo_.SetUIEnable(isUIEnable);
			}
			if (map_ != null) {
				map_.SetUIEnable(isUIEnable);
			}
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Stores the flag for the per-frame Setup*Disp calls and forwards it at once to existing
		/// widgets. isImmediately is only passed through here; the per-frame calls use the
		/// one-argument widget overloads.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			if (menu_ != null) {
				menu_.SetDisp(isDisp_, isImmediately);
			}
			if (logo_ != null) {
				logo_.SetDisp(isDisp_, isImmediately);
			}
			if (map_ != null) {
				map_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// Only the menu takes an operate flag; the stored value is reapplied by SetupMenuDisp
		/// every frame.
		/// </summary>
		public void SetOperate(bool isOperate)
		{
			isOperate_= isOperate;

			if (menu_ != null) {
				menu_.SetOperate(isOperate_);
			}
		}

		private void SetupDisp()
		{
			SetupMenuDisp();
			SetupLogoDisp();
			SetupMapDisp();
		}

		/// <summary>
		/// Destroys any previous menu first so at most one exists; the map and logo create methods
		/// follow the same pattern.
		/// </summary>
		private void CreateMenu()
		{
			DestroyMenu();

			menu_  = new TitleMenu();
			solritor.Debug.Assert(menu_ != null);
		}

		/// <summary>
		/// PreDestroy runs before the reference is dropped; a second call does nothing because of
		/// the null check.
		/// </summary>
		private void DestroyMenu()
		{
			if (menu_ != null) {
				menu_.PreDestroy();
				menu_  = null;
			}
		}
		
		/// <summary>
		/// Recomputes both buttons every frame from the state and the network gates, so they appear
		/// as soon as IsNetDone turns true while in State.Main.
		/// </summary>
		private void SetupMenuDisp()
		{
			if (menu_ != null) {
				menu_.SetButtonDisp(TitleMenu.BTN_ID.START, IsMenuStartButtonDisp());
				menu_.SetButtonOperate(TitleMenu.BTN_ID.START, IsMenuStartButtonOperate());
				menu_.SetButtonDisp(TitleMenu.BTN_ID.FACEBOOK_LOGIN, IsMenuFacebookLoginButtonDisp());
				menu_.SetButtonOperate(TitleMenu.BTN_ID.FACEBOOK_LOGIN, IsMenuFacebookLoginButtonOperate());
				menu_.SetDisp(isDisp_);
				menu_.SetOperate(isOperate_);
				menu_.Update();
			}
		}
		
		/// <summary>
		/// The map starts at TitleMap.Step.Start; SetupMapDisp moves it to Wait while its step
		/// value is below zero.
		/// </summary>
		private void CreateMap()
		{
			DestroyMap();
			
			map_ = new TitleMap();
			solritor.Debug.Assert(map_ != null);
			
			map_.ChangeStep(TitleMap.Step.Start);		
		}
		
		private void CreateLogo()
		{
			DestroyLogo();
			
			logo_ = new TitleLogo();
			solritor.Debug.Assert(logo_ != null);
		}
		
		private void DestroyMap()
		{
			if (map_ != null) {
				map_.PreDestroy();
				map_  = null;
			}
		}
		
		private void DestroyLogo()
		{
			if (logo_ != null) {
				logo_.PreDestroy();
				logo_  = null;
			}
		}
		
		/// <summary>
		/// Advances the logo through its steps, each check seeing the step set by the one before
		/// it, so several steps can pass in one frame. The int cast compares declaration order, so
		/// any step before LogoAppear waits for the model. The move to AvatarStop also waits for
		/// IsNetDone, which holds the title animation until login and party loading are done.
		/// </summary>
		private void SetupLogoDisp()
		{
			if (logo_  != null) {
				if ((int)(logo_.GetStep()) < (int)(TitleLogo.Step.LogoAppear)) {
					if (logo_.IsModelLoaded()) {
						logo_.ChangeStep(TitleLogo.Step.LogoAppear);
					}
				}
				if (logo_.GetStep() == TitleLogo.Step.LogoAppear) {
					if (logo_.IsLogoAppearStepDone()) {
						if (IsNetDone()) {
							logo_.ChangeStep(TitleLogo.Step.AvatarStop);
						}
					}
				}
				if (logo_.GetStep() == TitleLogo.Step.AvatarStop) {
					if (logo_.IsAvatarStopStepDone()) {
						// Reaching Wait starts the menu entry and re-enables sleep; this runs once
						// because the step is no longer AvatarStop afterwards.
						logo_.ChangeStep(TitleLogo.Step.Wait);
						if (menu_ != null) {
							menu_.StartEnter();
						}
					
						solritor.Sleep.Enable(20.0f);
					}
				}
				logo_.SetDisp(isDisp_);
				logo_.Update();
			}
		}

		private void SetupMapDisp()
		{
			if (map_ != null) {
				// Only a negative step value is corrected; the cast relies on the enum's
				// underlying values.
				if ((int)(map_.GetStep()) < 0) {
					map_.ChangeStep(TitleMap.Step.Wait);
				}

				map_.SetDisp(isDisp_);
				map_.Update();
			}
		}

		private const int MaxRetries = 3;

		/// <summary>
		/// True until the machine reaches State.None, which ProcEnd or End sets.
		/// </summary>
		public bool IsBusy()
		{
			return (state_ != State.None);
		}

		public void Start()
		{
			ChangeState(State.Start);
		}

		/// <summary>
		/// Tears down immediately: ProcUnload destroys the widgets and moves to End, ProcEnd moves
		/// to None, and the last ChangeState leaves the machine at None.
		/// </summary>
		public void End()
		{
			ProcUnload();
			ProcEnd();

			ChangeState(State.None);
		}

		/// <summary>
		/// The saved BGM_OFF option overrides a play request, while a stop request always stops the
		/// track.
		/// </summary>
		public void PlayBGM(bool isPlay)
		{
			isPlay = isPlay && !GameSave.GetOption("BGM_OFF");
			if (isPlay) {
				SoundManager.Play(SoundFiles.SE.SD_BGM03.ToString()).Loop(true).Volume(0.5f);
			}
			else {
				SoundManager.Stop(SoundFiles.SE.SD_BGM03.ToString(), 0.2f);
			}
		}

		/// <summary>
		/// Every state change resets the step unless one is passed, as ProcDownload does when
		/// returning to retState_ and retStep_.
		/// </summary>
		private void ChangeState(State state, int step = 0)
		{
			state_ = state;
			step_  = step;
		}

		private void ChangeStep(int step)
		{
			step_ = step;
		}

		/// <summary>
		/// Runs one step of the current state per frame; State.None and Num have no case, so
		/// nothing happens in them.
		/// </summary>
		private void ProcState()
		{
			switch (state_) {
			case State.Start:
				ProcStart();
				break;
			case State.Net:
				ProcNet();
				break;
			case State.Load:
				ProcLoad();
				break;
			case State.Enter:
				ProcEnter();
				break;
			case State.LoadData:
				ProcLoadData();
				break;
			case State.Download:
				ProcDownload();
				break;
			case State.Main:
				ProcMain();
				break;
			case State.Notice:
				ProcNotice();
				break;
			case State.Leave:
				ProcLeave();
				break;
			case State.PostNet:
				ProcPostNet();
				break;
			case State.Unload:
				ProcUnload();
				break;
			case State.End:
				ProcEnd();
				break;
			}
		}
		
		/// <summary>
		/// Step numbers for ProcNet. WaitAsync has no case in ProcNet, so the machine idles there
		/// until a dialog or network callback changes the step or the state.
		/// </summary>
		private static class ProcNetSteps
		{
			public const int WaitAsync			= 1;		// 非同期処理
			public const int Start				= 0;		// 開始処理
			public const int WaitForFade		= 30;		// フェード終了待ち
			public const int StartFacebookSetup = 10;		// Facebook有効化開始
			public const int WaitForFacebookSetup = 11;		// Facebook有効化終了待ち
			public const int StartCheckConnection = 20;		// 接続状態を確認する開始処理
			public const int CheckConnection = 21;			// 接続状態を確認する
			public const int NoNetConnection = 22;			// ネット接続無し
			public const int StartGooglePlayServices = 40;	// Google Play 有効化開始
			public const int PlayGamesAuthenticateFailure = 41;	// 認証失敗
			public const int PlayGamesAuthenticateSuccess = 42;	// 認証成功
			public const int PlayGamesWaitForCloudLoad	  = 43;	// クラウド読み込み待ち
			public const int WaitServerMaintenance		  = 50;	// メンテナンス終了までの待機ステップ
		}
		
		/// <summary>
		/// Step 0 registers the launch, adds a DataDownloader to the world object and starts an
		/// asset download if assets are missing; step 10 polls until they are available; step 20
		/// removes the component and hands over to State.Net.
		/// </summary>
		private void ProcStart()
		{
			switch (step_) {
				case 0: {
					// GameSave.PlayerID may be null before a player exists; an empty string is
					// passed in that case.
					eeafPlugin.CPI(GameConst.EEAFId, "pelrania", "pelrania", GameSave.PlayerID ?? string.Empty);

					var downloader = WorldController.GetGameObject ().AddComponent <DataDownloader> ();
					
					if (!downloader.IsAssetsAvailable ()) {
						downloader.DownloadAssets ();
						step_ = 10;
					} else {
						step_ = 20;
					}
				}
					break;
				case 10: {
					if (WorldController.GetGameObject ().GetComponent <DataDownloader> ().IsAssetsAvailable ()) {
	
						step_ = 20;
					}
					
				}
					break;
				case 20: {
					solritor.Sleep.Disable();
					eeafPlugin.DAU(GameConst.EEAFId);
					FadeMng.GetInstance().SetFadeRatio(-1f);
					// The component added in step 0 is looked up again here and in step 10 rather
					// than being kept in a field.
					UnityEngine.Object.Destroy(WorldController.GetGameObject ().GetComponent <DataDownloader> ());
					ChangeState(State.Net);

				}
					break;
			}
		}

		/// <summary>
		/// Fades, creates the map once the fade ends, starts and awaits Facebook setup, then pings
		/// the server. An offline device gets a dialog whose confirmation repeats from
		/// StartFacebookSetup; a maintenance refusal parks the machine in WaitServerMaintenance,
		/// which loops back to CheckConnection.
		/// </summary>
		private void ProcNet()
		{
			switch (step_) {
			case ProcNetSteps.Start:
				FadeMng.GetInstance().StartFade(0.0f, 16);
				ChangeStep(ProcNetSteps.WaitForFade);
				break;

			case ProcNetSteps.WaitForFade:
				if (!FadeMng.GetInstance().IsFading()) {
					CreateMap();
					ChangeStep(ProcNetSteps.StartFacebookSetup);
				}
				break;

			case ProcNetSteps.StartFacebookSetup:
				FacebookServiceLocator.Startup();
				ChangeStep(ProcNetSteps.WaitForFacebookSetup);
				break;

			case ProcNetSteps.WaitForFacebookSetup:
				if (FacebookServiceLocator.GetService().IsSetupFinished) {
					ChangeStep(ProcNetSteps.StartCheckConnection);
				}
				break;
	
			case ProcNetSteps.StartCheckConnection:
				// Cleared before each ping so the logo and start button cannot rely on an earlier
				// success.
				netDone_ = false;
				ChangeStep(ProcNetSteps.CheckConnection);
				break;

			case ProcNetSteps.CheckConnection:
				if (NetServiceLocator.NetReachability != UnityEngine.NetworkReachability.NotReachable) {
					CheckConnection();
					// CheckConnection's callback moves to State.Load on success or to
					// WaitServerMaintenance on maintenance; on other refusals the machine stays on
					// WaitAsync with the error dialog open.
					ChangeStep(ProcNetSteps.WaitAsync);
				}
				else {
					ChangeStep(ProcNetSteps.NoNetConnection);
				}
				break;

			case ProcNetSteps.NoNetConnection: {
				// Input is disabled while the dialog is up; the callback re-enables it whatever
				// the result.
				GameMain.SetOperate(false);
				DialogWindow netConnectionDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
				netConnectionDialog.Async = true;
				netConnectionDialog.SetFullWidth(false);
				netConnectionDialog.StartDialog
				(
					  DialogWindow.DlgType.OK
					, NetErrorMessage.NoNetConnection.TextName
					, null//_OnDlgClickYN
					, null
					, null
					, string.Empty, string.Empty
					, 0, 0
					, true, true	// HukidashiからOnlyMessageに変更。
				);
				netConnectionDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) => 
				{
					DialogWindowMng.GetInstance().DestroyDialogWindow(netConnectionDialog);
					GameMain.SetOperate(true);
					if(result == DialogWindow.DlgResult.Decide)
					{
						// Restarting the network service and returning to Facebook setup repeats
						// the whole check, not only the ping.
						NetServiceLocator.Startup();
						ChangeStep(ProcNetSteps.StartFacebookSetup);
					}
				};
				netConnectionDialog.SetPos(UnityEngine.Vector3.zero);
				netConnectionDialog.SetTailAlign(DialogWindow.TailAlign.Center);
				netConnectionDialog.SetTailDisp(false);
				netConnectionDialog.SetForefront(true);
				netConnectionDialog.SetTransparent(false);
				netConnectionDialog.SetEnterType(DialogWindow.EnterType.None);
				ChangeStep(ProcNetSteps.WaitAsync);
				break;
			}

			case ProcNetSteps.WaitServerMaintenance: {
				DateTime currentTime = DateTime.UtcNow;
				// Example: with a maintenance end of 10:00 UTC, a check at 09:59 keeps waiting; at
				// 10:00:01 the step returns to CheckConnection and retryTime_ is reset, so a later
				// refusal without an end time retries at once.
				if(retryTime_ == DateTime.MinValue || currentTime > retryTime_)
				{	// 終了時刻が不明 or 既に終了していれば再チェック
					ChangeStep(ProcNetSteps.CheckConnection);
					retryTime_ = DateTime.MinValue;
				}
				break;
			}
			}
		}
		
		/// <summary>
		/// Sends the ping and handles its reply. Success needs a canLogin key whose value parses as
		/// true; anything else, including a reply without that key, is handled as a refusal.
		/// bool.Parse throws if the value is not a boolean string.
		/// </summary>
		private void CheckConnection()
		{
			var request = NetRequestFactory.BuildCheckConnectionRequest();
			
			request.Callback += delegate(IDictionary<string, object> data)
			{
				if (
					data.ContainsKey("canLogin") 				// ピングの応答である
					&& bool.Parse(data["canLogin"].ToString())	// 接続可能
					)
				{
					// ピングの応答を受け取れた = 通信が成功した
					
					// お知らせを覚えておく
					message_ = data.ContainsKey("message") ? data["message"].ToString() : null;
					
					// BillingServiceを起動しておく
					BillingServiceLocator.Startup();

					// AssetHash取得
					if(data.ContainsKey("assetHashes")) {
						// Hashes and checksums arrive as JSON strings and are decoded with
						// MiniJSON, while bundle sizes are taken as an already decoded dictionary,
						// or null; checksums and sizes are optional.
						IDictionary hashes = (IDictionary)Json.Deserialize(data["assetHashes"].ToString());
						IDictionary checksums = null;
						IDictionary bundlesize = null;
						if(data.ContainsKey("checksums")) {
							checksums = (IDictionary)Json.Deserialize(data["checksums"].ToString());
						}
						if (data.ContainsKey("bundleSizes")) {
							bundlesize = data["bundleSizes"] as IDictionary;
						}
						DataLoader.DownloadLatestAssetFiles(hashes, checksums, bundlesize);
					}

					// Tokenをもらう
					NetServiceLocator.GetService().ParseToken(data);

					// 端末のプッシュ通知識別IDを準備する
					NotificationServiceLocator.Startup();

					// メンテナンスメッセージの残りがあったりした場合は消しておく
					if(dialog_ != null)
					{
						// Removes a maintenance dialog left by an earlier refused ping and
						// restores the input that refusal disabled.
						DialogWindowMng.GetInstance().DestroyDialogWindow(dialog_);
						dialog_ = null;
						GameMain.SetOperate(true);
					}

					// ロード開始
					ChangeState(State.Load);
				}
				else
				{
					// 接続できなかった = 通信状態が悪いか、サーバー側の理由で拒否された
					GameMain.SetOperate(false);
					// A reason string is mapped to a known error; a missing or null reason falls
					// back to NetworkError.
					NetErrorMessage error = data.ContainsKey("reason") && data["reason"] != null ? NetErrorMessage.GetError(data["reason"].ToString()) : NetErrorMessage.NetworkError;
					DialogWindow errorDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
					errorDialog.Async = true;
					errorDialog.SetFullWidth(false);
					DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
					List<string> callbackParams = null;
					if(error.Equals(NetErrorMessage.ServerMaintenance))
					{	// サーバーメンテナンス中
						// Maintenance and unreleased-version refusals use a Block dialog; every
						// other error gets an OK dialog.
						dlgType = DialogWindow.DlgType.Block;
						if(data.ContainsKey("maintenanceEndTime") && data["maintenanceEndTime"] != null)
						{	// メンテナンス終了予定時刻があれば
							// Example: an end time already past when the reply arrives becomes now
							// plus one minute and the plain maintenance text stays; a future end
							// time switches the text to ServerMaintenanceWithTime with the local
							// short time as its parameter.
							retryTime_ = TimelineDataHelper.GetDateTimeByNetString(data["maintenanceEndTime"].ToString());
							if(retryTime_ < DateTime.UtcNow)
							{	// 終了予定時刻を過ぎている場合は1分後にしておく
								this.retryTime_ = System.DateTime.UtcNow.AddMinutes(1);
							}
							else
							{
								error = NetErrorMessage.ServerMaintenanceWithTime;
								// メンテナンス終了時刻をメッセージに渡す
								callbackParams = new List<string>();
								callbackParams.Add(retryTime_.ToLocalTime().ToShortTimeString());
							}
						}
						// Only one maintenance dialog is kept: a repeated refusal replaces the
						// previous one, and the success branch destroys the last one.
						if(dialog_ != null)
						{
							DialogWindowMng.GetInstance().DestroyDialogWindow(dialog_);
						}
						dialog_ = errorDialog;	// メンテナンスメッセージは閉じないので保持しておく

						// メンテナンスが終わればリトライする専用のステップに変更
						ChangeStep(ProcNetSteps.WaitServerMaintenance);
					}
					else if(error.Equals(NetErrorMessage.VersionNotReleased))
					{	// バージョンが更新されていない
						dlgType = DialogWindow.DlgType.Block;	// 戻れないようにしておく
					}
					errorDialog.StartDialog
					(
						  dlgType
						, error.TextName
						, null//_OnDlgClickYN
						, null
						, callbackParams
						, string.Empty, string.Empty
						, 0, 0
						, true, true	// HukidashiからOnlyMessageに変更。
					);
					// Decide on UpdateRequired calls EventUty.OpenReviewPage and repeats the
					// network check from Facebook setup; Decide on any other error quits the
					// application. Other results only close the dialog and restore input.
					errorDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) => {
						DialogWindowMng.GetInstance().DestroyDialogWindow(errorDialog);
						GameMain.SetOperate(true);
						if(result == DialogWindow.DlgResult.Decide)
						{
							if(error.Equals(NetErrorMessage.UpdateRequired))
							{	// 開く
								EventUty.OpenReviewPage();
								ChangeStep(ProcNetSteps.StartFacebookSetup);
							}
							else
							{	// 終了
								UnityEngine.Application.Quit();
							}
						}
					};
					errorDialog.SetPos(UnityEngine.Vector3.zero);
					errorDialog.SetTailAlign(DialogWindow.TailAlign.Center);
					errorDialog.SetTailDisp(false);
					errorDialog.SetForefront(true);
					errorDialog.SetTransparent(false);
					errorDialog.SetEnterType(DialogWindow.EnterType.None);
				}
			};
			
			// The caller moves ProcNet to WaitAsync after this returns, and the callback above
			// decides what follows.
			NetServiceLocator.GetService().SendRequest(request);
		}

		/// <summary>
		/// Shows an OK dialog with the given error and quits the application on Decide. Input stays
		/// disabled and no step or state changes, so the machine stays where it was.
		/// </summary>
		private void TerminateDueToError(NetErrorMessage error)
		{
			GameMain.SetOperate(false);
			DialogWindow failureDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
			failureDialog.Async = true;
			failureDialog.SetFullWidth(false);
			failureDialog.StartDialog
			(
				  DialogWindow.DlgType.OK
				, error.TextName
				, null//_OnDlgClickYN
				, null
				, null
				, string.Empty, string.Empty
				, 0, 0
				, true, true	// HukidashiからOnlyMessageに変更。
			);
			failureDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) => {
				DialogWindowMng.GetInstance().DestroyDialogWindow(failureDialog);
				if(result == DialogWindow.DlgResult.Decide)
				{
					UnityEngine.Application.Quit();
				}
			};
			failureDialog.SetPos(UnityEngine.Vector3.zero);
			failureDialog.SetTailAlign(DialogWindow.TailAlign.Center);
			failureDialog.SetTailDisp(false);
			failureDialog.SetForefront(true);
			failureDialog.SetTransparent(false);
			failureDialog.SetEnterType(DialogWindow.EnterType.None);
		}
		
		/// <summary>
		/// Sends the login for the saved player ID. Without a valid ID it skips the network and
		/// enters State.Main with the net and party gates open. On success ParseLoginResponse fills
		/// the player and enters Main, while getPartyDone_ stays false until LoadParty's reply.
		/// </summary>
		private void Login()
		{
			// プレイヤーID無しならログインしない
			if (!GameSave.IsPlayerIDValid()) {
				netDone_ 	  = true;
				getPartyDone_ = true;
				ChangeState(State.Main);
				return;
			}
			
			// Reset here so that a repeated login after logging out the other device keeps the
			// start button hidden until the party reloads.
			getPartyDone_ = false;
			
			var request = NetRequestFactory.BuildLoginRequest();
			
			// On success the reply is parsed in full. On failure the player is asked whether to
			// log out the other device. Choosing yes logs it out and then logs in again. Choosing
			// no shows a dialog that quits.
			request.Callback += delegate(IDictionary<string, object> response)
			{
				// レスポンスが成功なら
				if (response.ContainsKey("success") 
					&& bool.Parse(response["success"].ToString()))
				{
					// 成功した
					
					// プレイヤー情報を解析する
					ParseLoginResponse(response);
				}
				else
				{
					// 失敗した
					string deviceID = response.ContainsKey("deviceID") ? response["deviceID"].ToString() : String.Empty;
					GameMain.SetOperate(false);
					DialogWindow failureDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
					failureDialog.Async = true;
					failureDialog.SetFullWidth(false);
					failureDialog.StartDialog
					(
						  DialogWindow.DlgType.YesNo
						, NetErrorMessage.LoggedInOnDifferentDevice.TextName
						, null//_OnDlgClickYN
						, null
						, null
						, string.Empty, string.Empty
						, 0, 0
						, true, true	// HukidashiからOnlyMessageに変更。
					);
					failureDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) => {
						DialogWindowMng.GetInstance().DestroyDialogWindow(failureDialog);
						if(result == DialogWindow.DlgResult.Decide)
						{
							// The logout reply is not inspected; any reply restores input and
							// calls Login again.
							NetRequest logoutRequest = NetRequestFactory.BuildLogoutRequest(deviceID);
							logoutRequest.Callback += (IDictionary<string, object> logoutResponse) => {
								GameMain.SetOperate(true);
								Login();
							};
							NetServiceLocator.GetService().SendRequest(logoutRequest);
						}
						else
						{
							TerminateDueToError(NetErrorMessage.WillCloseGame);
						}
					};
					failureDialog.SetPos(UnityEngine.Vector3.zero);
					failureDialog.SetTailAlign(DialogWindow.TailAlign.Center);
					failureDialog.SetTailDisp(false);
					failureDialog.SetForefront(true);
					failureDialog.SetTransparent(false);
					failureDialog.SetEnterType(DialogWindow.EnterType.None);
				}
			};

			// Only a PlayerDataNotFound message or an error value that is not a dictionary ends
			// the game here; other error messages change nothing.
			request.ErrorCallback += (IDictionary<string, object> response) => {
				// エラーの場合のイベントハンドラ
				if(response.ContainsKey("error"))
				{
					try
					{
						// This cast throws InvalidCastException when error is not a dictionary;
						// the catch below treats that as NetworkFailure.
						IDictionary error = (IDictionary)response["error"];
						
						if(error["msgID"].ToString() == (string)NetErrorMessage.PlayerDataNotFound)
						{
							TerminateDueToError(NetErrorMessage.PlayerDataNotFound);
						}
					}
					catch(InvalidCastException e)
					{
						solritor.Debug.Warning(e.Message);
						TerminateDueToError(NetErrorMessage.NetworkFailure);
					}
				}
			};

			NetServiceLocator.GetService().SendRequest(request);
		}

		/// <summary>
		/// Used by the regular login, which saves only when default equipment had to be created.
		/// </summary>
		private void ParseLoginResponse(IDictionary<string, object> response)
		{
			ParseLoginResponse(response, false);
		}

		/// <summary>
		/// Builds a new PlayerData from playerData, updates shared game tables from top-level keys,
		/// registers the player with PlayerMng, starts the time sync and town request, and ends by
		/// entering State.Main. playerData, name, job, gender, avatarParts and latestSnapshot are
		/// read without key checks, so a reply lacking them throws; most other fields are skipped
		/// when missing or null.
		/// </summary>
		private void ParseLoginResponse(IDictionary<string, object> response, bool forceSave)
		{
			var playerData = response["playerData"] as IDictionary<string, object>;
			
			// プレイヤー情報の取得
			
			PlayerData myPlayer = new PlayerData();
			
			// The player ID comes from the save, not from the reply.
			myPlayer.PlayerID = GameSave.PlayerID;
			myPlayer.Name = playerData["name"] as string;
			
			// Job and gender arrive as strings and go through Enum.Parse, which throws on a value
			// matching no member.
			myPlayer.Job = (PlayerJob)((int)Enum.Parse(typeof(PlayerJob), playerData["job"] as string));
			myPlayer.Gender = (PlayerGender)((int)Enum.Parse(typeof(PlayerGender), playerData["gender"] as string));
			
			PlayerDataHelper.ParseFace(myPlayer.FaceData, playerData["avatarParts"] as IDictionary);
			myPlayer.FaceDataReceived = true;
			// searchID
			if (playerData.ContainsKey( "searchID" ) && playerData["searchID"] != null)
			{
				string searchID = playerData["searchID"].ToString();
				if (!string.IsNullOrEmpty(searchID))
				{
					myPlayer.SearchID = searchID;
				}
			}
			// snapshot
			var snapshot = playerData["latestSnapshot"] as IDictionary<string, object>;
			// The assert reports a missing snapshot in debug builds, but parsing continues below
			// without a snapshot key.
			solritor.Debug.Assert(snapshot != null);
			
			if ((snapshot != null) && snapshot.ContainsKey("key") && snapshot["key"] != null)
			{
				myPlayer.SnapshotKey = snapshot["key"].ToString();
			}
			if (playerData.ContainsKey("levels") && playerData["levels"] != null)
			{
				foreach (var l in playerData["levels"] as IDictionary<string, object>)
				{
					// Each key is a job name parsed to PlayerJob; a null value sets that job's
					// level to 0. LevelsReceived is set only when the levels block is present.
					myPlayer.SetLevel((PlayerJob)((int)Enum.Parse(typeof(PlayerJob), l.Key)), (l.Value != null) ? int.Parse(l.Value.ToString()) : (0));
				}
				myPlayer.LevelsReceived = true;
			}
			if (playerData.ContainsKey("experience") && playerData["experience"] != null)
			{
				foreach (var l in playerData["experience"] as IDictionary<string, object>)
				{
					myPlayer.SetExp((PlayerJob)((int)Enum.Parse(typeof(PlayerJob), l.Key)), (l.Value != null) ? int.Parse(l.Value.ToString()) : (0));
				}
			}
			if (playerData.ContainsKey("expToNextLevel") && playerData["expToNextLevel"] != null)
			{
				foreach (var l in playerData["expToNextLevel"] as IDictionary<string, object>)
				{
					myPlayer.SetExpToNextLevel((PlayerJob)((int)Enum.Parse(typeof(PlayerJob), l.Key)), (l.Value != null) ? int.Parse(l.Value.ToString()) : (0));
				}
				myPlayer.ExpsTNLReceived = true;
			}
			if (playerData.ContainsKey("totalExperience") && playerData["totalExperience"] != null)
			{
				foreach (var l in playerData["totalExperience"] as IDictionary<string, object>)
				{
					myPlayer.SetTotalExp((PlayerJob)((int)Enum.Parse(typeof(PlayerJob), l.Key)), (l.Value != null) ? long.Parse(l.Value.ToString()) : (0));
				}
			}
			if (playerData.ContainsKey("eventFlags") && playerData["eventFlags"] != null)
			{
				foreach (var l in playerData["eventFlags"] as IDictionary<string, object>)
				{
					myPlayer.eventFlag.InitFlag(l.Key, l.Value);
				}
			}
			if (playerData.ContainsKey("currentLocation") && playerData["currentLocation"] != null)
			{
				TownData.Town.CurrentLocation = playerData["currentLocation"] as string;
			}
			if (playerData.ContainsKey("currentDungeon") && playerData["currentDungeon"] != null)
			{
				// ダンジョン情報のセットアップ
				DungeonMng.GetInstance().SetupBattleData(playerData["currentDungeon"] as IDictionary);
				// オンラインの進捗の方が進んでいればそちらを採用する
				if( DungeonMng.GetInstance().IsDungeonLoaded && playerData.ContainsKey("dungeonProgress") && playerData["dungeonProgress"] != null)
				{
					string dungeonProgress = playerData["dungeonProgress"].ToString();
					if(!string.IsNullOrEmpty(dungeonProgress)) {
						IDictionary dungeonProgressData = MiniJSON.Json.Deserialize(dungeonProgress) as IDictionary;
						// A negative result means the local save is behind; then the local
						// progress is cleared and refilled entry by entry from the online data,
						// otherwise the local progress is kept.
						int cmpResult = GameSave.CompareDungeonProgressTo (dungeonProgressData);
						if (cmpResult < 0) // ローカルの方が古ければ
						{
							// オンラインのデータを採用
							GameSave.DungeonProgress.Clear ();
							foreach (object o in dungeonProgressData.Keys) {
								string key = o.ToString ();	// 取得キー
								GameSave.DungeonProgress.Add (key, dungeonProgressData[key]);
							}
						}
					}
				}
			}
			// Battle league progress uses the same comparison and writes into the same
			// GameSave.DungeonProgress store as dungeon progress.
			if (playerData.ContainsKey("currentBattleLeague") && playerData["currentBattleLeague"] != null)
			{
				// バトルリーグ情報のセットアップ
				DungeonMng.GetInstance().SetupBattleData(playerData["currentBattleLeague"] as IDictionary);
				// オンラインの進捗の方が進んでいればそちらを採用する
				if( DungeonMng.GetInstance().IsDungeonLoaded && playerData.ContainsKey("battleLeagueProgress") && playerData["battleLeagueProgress"] != null)
				{
					string dungeonProgress = playerData["battleLeagueProgress"].ToString();
					if(!string.IsNullOrEmpty(dungeonProgress)) {
						IDictionary dungeonProgressData = MiniJSON.Json.Deserialize(dungeonProgress) as IDictionary;
						int cmpResult = GameSave.CompareDungeonProgressTo (dungeonProgressData);
						if (cmpResult < 0) // ローカルの方が古ければ
						{
							// オンラインのデータを採用
							GameSave.DungeonProgress.Clear ();
							foreach (object o in dungeonProgressData.Keys) {
								string key = o.ToString ();	// 取得キー
								GameSave.DungeonProgress.Add (key, dungeonProgressData[key]);
							}
						}
					}
				}
			}
			// Offer slots, clear times and highest floors are cleared first so each starts empty
			// before the reply fills it.
			myPlayer.ClearOfferSlots();
			
			if (playerData.ContainsKey("exchangeSlotMap") && playerData["exchangeSlotMap"] != null)
			{
				foreach (var kv in playerData["exchangeSlotMap"] as IDictionary<string, object>)
				{
					myPlayer.SetOfferSlots(kv.Key, (kv.Value != null) ? int.Parse(kv.Value.ToString()) : (0));
				}
			}
			myPlayer.ClearDungeonClearTimes();
			
			if (playerData.ContainsKey("dungeonClears") && playerData["dungeonClears"] != null)
			{
				foreach (var kv in playerData["dungeonClears"] as IDictionary<string, object>)
				{
					myPlayer.SetDungeonClearTimes(kv.Key, (kv.Value != null) ? int.Parse(kv.Value.ToString()) : (0));
				}
			}
			
			myPlayer.ClearDungeonHighestFloor();
			
			if (playerData.ContainsKey("highestFloors") && playerData["highestFloors"] != null)
			{
				foreach (var kv in playerData["highestFloors"] as IDictionary<string, object>)
				{
					myPlayer.SetDungeonHighestFloor(kv.Key, (kv.Value != null) ? int.Parse(kv.Value.ToString()) : (0));
				}
			}
			if (playerData.ContainsKey("followingListMax"))
			{
				// Written to the shared follow data rather than to the player.
				FollowData.Follow.MaxFollowingSlots = int.Parse (playerData["followingListMax"].ToString());
			}
			if (playerData.ContainsKey("presentFlags") && playerData["presentFlags"] != null)
			{
				foreach (var presentFlag in playerData["presentFlags"] as IList)
				{
					myPlayer.PresentFlags.Add(presentFlag.ToString());
				}
			}
			if (playerData.ContainsKey("friendshipLevels") && playerData["friendshipLevels"] != null)
			{
				var friendshipLevels = playerData["friendshipLevels"] as IDictionary<string, object>;
				foreach (var friendshipLevel in friendshipLevels)
				{
					myPlayer.FriendshipLevels.Add(friendshipLevel.Key, (FriendshipLevel)((int)Enum.Parse(typeof(FriendshipLevel), friendshipLevel.Value.ToString())));
				}
			}
			// Has to run after friendshipLevels is parsed, because the best friend's level is
			// looked up there; an ID with no entry gets FriendshipLevel.None.
			if (playerData.ContainsKey("bestFriend") && playerData["bestFriend"] != null)
			{
				myPlayer.BestFriendID = playerData["bestFriend"].ToString();
				if (myPlayer.FriendshipLevels.ContainsKey(myPlayer.BestFriendID))
				{
					myPlayer.BestFriendLevel = myPlayer.FriendshipLevels[myPlayer.BestFriendID];
				}
				else
				{
					myPlayer.BestFriendLevel = FriendshipLevel.None;
				}
			}
			if (playerData.ContainsKey("clearedQuests") && playerData["clearedQuests"] != null)
			{
				myPlayer.ClearedQuests.Clear();
				var clearedQuests = playerData["clearedQuests"] as IDictionary<string, object>;
				foreach (var fileKeyValuePair in clearedQuests)
				{
					string fileKey = fileKeyValuePair.Key;
					List<string> questNames = new List<string>();
					foreach (var questName in (fileKeyValuePair.Value as IList<object>))
					{
						questNames.Add(questName.ToString());
					}
					myPlayer.ClearedQuests.Add(fileKey, questNames);
				}
			}
			if (playerData.ContainsKey("currentQuests") && playerData["currentQuests"] != null)
			{
				myPlayer.CurrentQuests.Clear();
				var currentQuests = playerData["currentQuests"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in currentQuests)
				{
					myPlayer.CurrentQuests.Add(kv.Key, kv.Value.ToString());
				}
			}
			// Completed quests are read from the top-level response, unlike the quest lists above,
			// which come from playerData.
			if (response.ContainsKey("completedQuests") && response["completedQuests"] != null)
			{
				myPlayer.CompletedQuests.Clear();
				var completedQuests = response["completedQuests"] as IList<object>;
				foreach (var questName in completedQuests)
				{
					myPlayer.CompletedQuests.Add(questName.ToString());
				}
			}
			if (playerData.ContainsKey("loginDays") && playerData["loginDays"] != null)
			{
				myPlayer.LoginDays = int.Parse(playerData["loginDays"].ToString());
			}
			// 討伐記録(敵GroupIDをキー、撃破回数を値に持つ)
			if(playerData.ContainsKey("defeatedEnemies") && playerData["defeatedEnemies"] != null)
			{
				myPlayer.DefeatedEnemies.Clear();
				IDictionary<string, object> defeatedEnemies = playerData["defeatedEnemies"] as IDictionary<string, object>;
				foreach(KeyValuePair<string, object> kv in defeatedEnemies)
				{
					myPlayer.DefeatedEnemies.Add(kv.Key, int.Parse(kv.Value.ToString()));
				}
			}
			// 討伐記録(敵GroupIDをキー、撃破した敵グループ人数を値に持つ)
			if(playerData.ContainsKey("defeatedEnemyPartySizes") && playerData["defeatedEnemyPartySizes"] != null)
			{
				myPlayer.DefeatedEnemyPartySizes.Clear();
				IDictionary<string, object> defeatedEnemyPartySizes = playerData["defeatedEnemyPartySizes"] as IDictionary<string, object>;
				foreach(KeyValuePair<string, object> kv in defeatedEnemyPartySizes)
				{
					myPlayer.DefeatedEnemyPartySizes.Add(kv.Key, int.Parse(kv.Value.ToString()));
				}
			}
			// 合成記録(合成種類をキー、合成回数を値に持つ)
			if(playerData.ContainsKey("synthesisCount") && playerData["synthesisCount"] != null)
			{
				myPlayer.SynthesisCount.Clear();
				IDictionary<string, object> synthesisCount = playerData["synthesisCount"] as IDictionary<string, object>;
				foreach(KeyValuePair<string, object> kv in synthesisCount)
				{
					myPlayer.SynthesisCount.Add((SynthesisType)((int)Enum.Parse(typeof(SynthesisType), kv.Key)), int.Parse(kv.Value.ToString()));
				}
			}
			// 出品数
			if(playerData.ContainsKey("exchangeOffers") && playerData["exchangeOffers"] != null)
			{
				myPlayer.ExchangeOffers = int.Parse(playerData["exchangeOffers"].ToString());
			}
			// 購入数
			if(playerData.ContainsKey("exchangePurchases") && playerData["exchangePurchases"] != null)
			{
				myPlayer.ExchangePurchases = int.Parse(playerData["exchangePurchases"].ToString());
			}
			// バザー売上金額
			if(playerData.ContainsKey("goldEarnedAtExchange") && playerData["goldEarnedAtExchange"] != null)
			{
				myPlayer.GoldEarnedAtExchange = int.Parse(playerData["goldEarnedAtExchange"].ToString());
			}
			// バザー支払金額
			if(playerData.ContainsKey("goldSpentAtExchange") && playerData["goldSpentAtExchange"] != null)
			{
				myPlayer.GoldSpentAtExchange = int.Parse(playerData["goldSpentAtExchange"].ToString());
			}
			if(playerData.ContainsKey("messages") && playerData["messages"] != null)
			{
				myPlayer.Messages.Clear();
				var messages = playerData["messages"] as IDictionary<string, object>;
				foreach(KeyValuePair<string, object> kv in messages)
				{
					myPlayer.Messages.Add(kv.Key, (MessageStatus)((int)Enum.Parse(typeof(MessageStatus), kv.Value.ToString())));
				}
				myPlayer.SetupNewArrivalMessages();
			}
			// 最大スタミナ
			if(playerData.ContainsKey("maxStamina") && playerData["maxStamina"] != null)
			{
				StaminaData.SetMaxStamina(int.Parse(playerData["maxStamina"].ToString()));
			}
			// 現在のスタミナ
			if(playerData.ContainsKey("stamina") && playerData["stamina"] != null
			&& playerData.ContainsKey("staminaUseTime") && playerData["staminaUseTime"] != null)
			{
				// Stamina is set only when both the value and its use time are present, since they
				// are stored together as one reference point.
				StaminaData.SetupReferenceStamina(int.Parse(playerData["stamina"].ToString()), TimelineDataHelper.GetDateTimeByNetString(playerData["staminaUseTime"].ToString()));
			}
			// スタミナ経験値
			if(playerData.ContainsKey("staminaExp") && playerData["staminaExp"] != null)
			{
				StaminaData.SetExp(int.Parse(playerData["staminaExp"].ToString()));
			}
			// スタミナ経験値必要値
			if(playerData.ContainsKey("staminaExpToNextLevel") && playerData["staminaExpToNextLevel"] != null)
			{
				StaminaData.SetExpToNextLevel(int.Parse(playerData["staminaExpToNextLevel"].ToString()));
			}
			// スタミナ累計経験値
			if(playerData.ContainsKey("totalStaminaExp") && playerData["totalStaminaExp"] != null)
			{
				StaminaData.SetTotalExp(int.Parse(playerData["totalStaminaExp"].ToString()));
			}
			// バトルリーグランク
			if(playerData.ContainsKey("battleLeagueRank") && playerData["battleLeagueRank"] != null)
			{
				myPlayer.SetRank((BattleLeagueData.Rank)((int)Enum.Parse(typeof(BattleLeagueData.Rank), playerData["battleLeagueRank"].ToString())));
			}
			// バトルポイント
			if(playerData.ContainsKey("battleLeagueData") && playerData["battleLeagueData"] != null)
			{
				var battleLeagueData = playerData["battleLeagueData"] as IDictionary<string, object>;
				var bp = battleLeagueData["battlePoints"] as IDictionary<string, object>;
				var rankings = battleLeagueData["rankings"] as IDictionary<string, object>;
				// Walks every BPKind by index and looks each up by its enum name in both
				// dictionaries; kinds missing from either dictionary are left unset.
				for(int idx=0; idx<(int)BattleLeagueData.BPKind.Num; idx++)
				{
					if(bp != null && bp.ContainsKey(((BattleLeagueData.BPKind)idx).ToString()))
					{
						myPlayer.SetBattlePoint((BattleLeagueData.BPKind)idx, int.Parse(bp[((BattleLeagueData.BPKind)idx).ToString()].ToString()));
					}
					if(rankings != null && rankings.ContainsKey(((BattleLeagueData.BPKind)idx).ToString()))
					{
						myPlayer.SetRanking((BattleLeagueData.BPKind)idx, int.Parse(rankings[((BattleLeagueData.BPKind)idx).ToString()].ToString()));
					}
				}
			}
			// 獲得称号
			if(playerData.ContainsKey("badges") && playerData["badges"] != null)
			{
				myPlayer.Badges.Clear();
				var badge = playerData["badges"] as IDictionary<string, object>;
				foreach(KeyValuePair<string, object> kv in badge)
				{
					myPlayer.Badges.Add(new PlayerData.Badge(kv.Key.ToString(), int.Parse(kv.Value.ToString())));
				}
			}
			// バトルリーグ参加回数
			if(playerData.ContainsKey("participateBattleLeague") && playerData["participateBattleLeague"] != null)
			{
				myPlayer.SetParticipateBattleLeague(int.Parse(playerData["participateBattleLeague"].ToString()));
			}
			// バトルリーグ勝利回数
			if(playerData.ContainsKey("winBattleLeague") && playerData["winBattleLeague"] != null)
			{
				myPlayer.SetWinBattleLeague(int.Parse(playerData["winBattleLeague"].ToString()));
			}
			// インベントリ
			if(playerData.ContainsKey("inventory") && playerData["inventory"] != null)
			{
				var inventory = playerData["inventory"] as IDictionary<string, object>;
				if(inventory.ContainsKey("isBodyEquipDisp") && inventory["isBodyEquipDisp"] != null) 
				{
					// The body-equip display flag is stored on the player; the whole inventory
					// dictionary then goes to InventoryData.
					myPlayer.BodyEquipDisp = bool.Parse(inventory["isBodyEquipDisp"].ToString());
				}
				InventoryData.SetupInventory(inventory);
			}
			// 所持している装備とアクセサリを装備する
			InventoryData.Inventory.ApplyEquipmentsToPlayer(myPlayer);
			InventoryData.Inventory.ApplyAccessoriesToPlayer(myPlayer);
			
			myPlayer.SnapshotReceived = true;
			
			// The new object replaces the current player; the town list is emptied so the local
			// player is its first member again.
			PlayerMng.GetInstance().MyPlayer = myPlayer;

			PlayerMng.GetInstance().TownPlayers.DeletePlayerAll();
			PlayerMng.GetInstance().TownPlayers.AddPlayer(myPlayer);
			PlayerMng.GetInstance().TimelinePlayers.AddPlayer(myPlayer);

			// 街情報がもらえていれば解析する
			if(response.ContainsKey("town") && response["town"] != null) {
				TownData.Town.SetupTown(response["town"] as IDictionary<string, object>);
			}
			// The three coefficients are applied together, and only when a, b and c are all
			// present.
			if (response.ContainsKey("a") && response["a"] != null && 
				response.ContainsKey("b") && response["b"] != null &&
				response.ContainsKey("c") && response["c"] != null)
			{
				float a = float.Parse (response ["a"].ToString ());
				float b = float.Parse (response ["b"].ToString ());
				float c = float.Parse (response ["c"].ToString ());

				//パラメータ受け取り。
				ExperienceData.SetupCoefficient (a, b, c);
			}
			if(response.ContainsKey("staminaRecoveryStep") && response["staminaRecoveryStep"] != null)
			{
				StaminaData.SetRecoveryStep(int.Parse(response["staminaRecoveryStep"].ToString()));
			}
			if(response.ContainsKey("staminaRecoveryPrice") && response["staminaRecoveryPrice"] != null)
			{
				StaminaData.SetRecoveryPrice(float.Parse(response["staminaRecoveryPrice"].ToString()));
			}
			if(response.ContainsKey("staminaRecoveryDiscount") && response["staminaRecoveryDiscount"] != null)
			{
				StaminaData.SetRecoveryDiscount(float.Parse(response["staminaRecoveryDiscount"].ToString()));
			}
			if(response.ContainsKey("stamina") && response["stamina"] != null)
			{
				StaminaData.SetupExpToNextLevelTable(response["stamina"] as IDictionary<string, object>);
			}
			if(response.ContainsKey("mixTime") && response["mixTime"] != null)
			{
				ShopData.AlchemyTime = int.Parse(response["mixTime"].ToString());
			}
			if(response.ContainsKey("downgradeTime") && response["downgradeTime"] != null)
			{
				ShopData.DowngradeTime = int.Parse(response["downgradeTime"].ToString());
			}
			if(response.ContainsKey("polishTime") && response["polishTime"] != null)
			{
				ShopData.PolishTime = int.Parse(response["polishTime"].ToString());
			}
			if(response.ContainsKey("maxExchangePriceMultiplier") && response["maxExchangePriceMultiplier"] != null)
			{
				BazaarData.Bazaar.OfferingPriceMaxMarkup = float.Parse(response["maxExchangePriceMultiplier"].ToString());
			}
			if(response.ContainsKey("maxExchangeEquipmentPriceMultiplier") && response["maxExchangeEquipmentPriceMultiplier"] != null)
			{
				BazaarData.Bazaar.OfferingPriceMaxEquipmentAddMarkup = float.Parse(response["maxExchangeEquipmentPriceMultiplier"].ToString());
			}
			if(response.ContainsKey("defaultExchangePriceMultiplier") && response["defaultExchangePriceMultiplier"] != null)
			{
				BazaarData.Bazaar.OfferingPriceInitialMarkup = float.Parse(response["defaultExchangePriceMultiplier"].ToString());
			}
			if(response.ContainsKey("maxExchangeSlots") && response["maxExchangeSlots"] != null)
			{
				BazaarData.Bazaar.MaxOfferingSlots = int.Parse(response["maxExchangeSlots"].ToString());
			}
			if(response.ContainsKey("exchangeSlotPrices") && response["exchangeSlotPrices"] != null)
			{
				BazaarData.SetupOfferingSlotPriceTable(response["exchangeSlotPrices"] as IDictionary<string, object>);
			}
			if(response.ContainsKey("continueFee") && response["continueFee"] != null)
			{
				DungeonMng.GetInstance().SetContinueFee(int.Parse(response["continueFee"].ToString()));
			}
			// Tickets need both the count and the last use time; the maximum and the refill
			// interval come from top-level keys.
			if(playerData.ContainsKey("battleTickets") && playerData["battleTickets"] != null
			&& playerData.ContainsKey("battleTicketsUseTime") && playerData["battleTicketsUseTime"] != null)
			{
				solritor.Debug.Print("TicketsNum = "+int.Parse(playerData["battleTickets"].ToString()));
				BattleLeagueData.SetupReferenceTickets(int.Parse(playerData["battleTickets"].ToString()), TimelineDataHelper.GetDateTimeByNetString(playerData["battleTicketsUseTime"].ToString()));
			}
			if(response.ContainsKey("maxBattleTickets") && response["maxBattleTickets"] != null)
			{
				solritor.Debug.Print("TicketsMaxNum = "+int.Parse(response["maxBattleTickets"].ToString()));
				BattleLeagueData.SetBattleTicketsMax(int.Parse(response["maxBattleTickets"].ToString()));
			}
			if(response.ContainsKey("timeToAddTickets") && response["timeToAddTickets"] != null)
			{
				solritor.Debug.Print("TicketAddTime = "+int.Parse(response["timeToAddTickets"].ToString()));
				BattleLeagueData.SetTimeToAddTickets(int.Parse(response["timeToAddTickets"].ToString()));
			}
			if(response.ContainsKey("battleLeagueMatchingCount") && response["battleLeagueMatchingCount"] != null)
			{
				// The matching table is cleared before refilling so entries missing from the reply
				// do not stay.
				BattleLeagueData.BattleLeague.MatchingCountTable.Clear();
				BattleLeagueData.SetupMatchingCountTable(response["battleLeagueMatchingCount"] as IDictionary<string, object>);
			}
			if(response.ContainsKey("battleLeagueStatusCorrects") && response["battleLeagueStatusCorrects"] != null)
			{
				BattleLeagueData.BattleLeague.SetupCorrectBattlePower(response["battleLeagueStatusCorrects"] as IDictionary);
			}
			if(response.ContainsKey("isBattleLeagueLimit") && response["isBattleLeagueLimit"] != null)
			{
				BattleLeagueData.IsBattleLeagueJoin = bool.Parse(response["isBattleLeagueLimit"].ToString());
			}

			// ターン記録の読み込み
			if( DungeonMng.GetInstance().IsDungeonLoaded ) {
				LoadDungeonFromSaveData();

				// ターンのイベントキー取得
				string timelineKey = DungeonMng.GetInstance ().GetTimelineKey ();
				if (string.IsNullOrEmpty (timelineKey)) // サーバーからは受け取っていなかった場合
				{
					IDictionary<string, object> timelineData = null;
					if( DungeonMng.GetInstance().IsBattleLeague() )
					{
						if(response.ContainsKey("battleLeagueEvent") && response["battleLeagueEvent"] != null)
						{
							timelineData = response["battleLeagueEvent"] as IDictionary<string, object>;
						}
					}
					else
					{
						if(response.ContainsKey("dungeonEvent") && response["dungeonEvent"] != null)
						{
							timelineData = response["dungeonEvent"] as IDictionary<string, object>;
						}
					}
					if(timelineData != null && timelineData.ContainsKey("key") && timelineData["key"] != null)
					{
						timelineKey = timelineData["key"].ToString();
					}
					// セーブしたデータが無かったりする場合はサーバーから返ってきた値を格納
					if (!string.IsNullOrEmpty (timelineKey)) {
						DungeonMng.GetInstance ().SetTimelineKey (timelineKey);
					}
				}
			}
			if(UnityEngine.PlayerPrefs.HasKey("battleLogSpeed"))
			{
				int bls = UnityEngine.PlayerPrefs.GetInt("battleLogSpeed");
				// The stored speed is clamped to 0..2 before the cast, so a saved 5 becomes 2 and
				// -1 becomes 0. Without a stored value Slow is used.
				BattleUty.BattleLogSpeed = (BattleUty.BATTLE_LOG_SPEED)UnityEngine.Mathf.Clamp(bls, 0, 2);
			}
			else
			{
				BattleUty.BattleLogSpeed = BattleUty.BATTLE_LOG_SPEED.Slow;
			}
			if (response.ContainsKey("townList") && response["townList"] != null)
			{
				// The town list is replaced, not merged, whenever the reply carries one.
				TownDataHelper.TownList.Clear();
				foreach(var townCode in response["townList"] as IList)
				{
					TownDataHelper.TownList.Add(townCode.ToString());
				}
			}
			if (response.ContainsKey("isShipSell") && response["isShipSell"] != null)
			{
				ShipData.Ship.IsShipSell = bool.Parse(response["isShipSell"].ToString());
			}
			// Both requests are asynchronous; the reply of GetPlayersInTown calls LoadParty, which
			// finally sets getPartyDone_.
			GetTime();
			GetPlayersInTown();
			
			
			// null であれば初期値をセットしておく
			bool isNullEquipment = false;
			// Any job whose saved equipment is null gets the initial set, and one such fill forces
			// a save; forceSave from the Facebook login path saves regardless.
			foreach(var job in System.Enum.GetValues(typeof(PlayerJob)))
			{
				if(GameSave.GetEquippedEquipments((PlayerJob)job) == null)
				{
					GameSave.SetEquippedEquipments((PlayerJob)job, PlayerDataHelper.MakeInitialEquippedEquipments((PlayerJob)job));
					isNullEquipment = true;
				}
			}
			// isNullEquipment あるいは強制保存ならセーブ
			if(isNullEquipment || forceSave)
			{
				GameSave.Save(false);
			}
			

			// Entering Main resets step_ to 0, where ProcMain polls the menu buttons.
			ChangeState(State.Main);
		}
		
		private void GetTime()
		{
			// 同期基準をリセットしておく
			DateTimeManager.SendGetTimeRequest(true);
		}
		
		/// <summary>
		/// Called when the start button leads into ProcNotice.
		/// </summary>
		private void GetMessages()
		{
			MailData.FetchMessages(false);
		}

		/// <summary>
		/// Requests the newest PreviewTimelineCount entries from offset 0, parses them into the
		/// received timelines, and adds current dungeon records when a dungeon is loaded.
		/// </summary>
		private void GetTimelines()
		{
			NetRequest request = NetRequestFactory.BuildGetTimelineRequest(GameSave.PlayerID, 0, PreviewTimelineCount, false);
			request.Callback += delegate(IDictionary<string, object> data) {
				TimelineDataHelper.ParseTimeline(data, 0, PreviewTimelineCount);
				TimelineDataHelper.CompleteReceiveTimelines(false);

				// ダンジョンが始まっていたら
				if(DungeonMng.GetInstance().IsDungeonLoaded)
				{
					// ダンジョン
					TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
				}
			};
			NetServiceLocator.GetService().SendRequest(request);
		}

		/// <summary>
		/// Sends the following and follower requests independently. Each reply adds only IDs not
		/// yet known, so existing entries keep their stored values, then refreshes that player's
		/// cache and parses the listed players. Each reply must contain its list key, which is read
		/// by indexer.
		/// </summary>
		private void GetFollowLists()
		{
			NetRequest request = NetRequestFactory.BuildGetFollowingListRequest(GameSave.PlayerID, false);
			request.Callback += delegate (IDictionary<string, object> data) 
			{
				var following = data["following"] as IDictionary<string, object>;
				if(following != null) 
				{
					foreach(var kv in following)
					{
						if(!FollowData.Follow.MyFollowingData.ContainsKey(kv.Key))
						{
							FollowData.Follow.MyFollowingData.Add(kv.Key, kv.Value);
						}
					}
					// フォロー情報をキャッシュしておく
					FollowData.Follow.SetupPlayerFollowingCacheData(GameSave.PlayerID, following);
					// フォローしている人のプレイヤー情報をキャッシュしておく ( スナップショットは取得していない場合があるので注意 ) 
					PlayerDataHelper.ParsePlayersAndStoreToContainer (following);
				}
			};
			NetServiceLocator.GetService().SendRequest(request);

			NetRequest request2 = NetRequestFactory.BuildGetFollowerListRequest(GameSave.PlayerID, false);
			request2.Callback += delegate (IDictionary<string, object> data) 
			{
				var follower = data["followers"] as IDictionary<string, object>;
				if(follower != null) 
				{
					foreach(var kv in follower)
					{
						if(!FollowData.Follow.MyFollowerData.ContainsKey(kv.Key))
						{
							FollowData.Follow.MyFollowerData.Add(kv.Key, kv.Value);
						}
					}
					// フォロワー情報をキャッシュしておく
					FollowData.Follow.SetupPlayerFollowerCacheData(GameSave.PlayerID, follower);
					// 自分のフォロワーの情報をキャッシュしておく ( スナップショットは取得していない場合があるので注意 ) 
					PlayerDataHelper.ParsePlayersAndStoreToContainer (follower);
				}
			};
			NetServiceLocator.GetService().SendRequest(request2);
		}
		
		/// <summary>
		/// Passes an empty location; the reply is parsed and then LoadParty starts, so party
		/// loading always follows the town player list.
		/// </summary>
		private void GetPlayersInTown()
		{
			var request = NetRequestFactory.BuildGetPlayersInLocationRequest(GameSave.PlayerID, string.Empty);
			request.Callback += delegate(IDictionary<string, Object> data)
			{
				PlayerDataHelper.ParseGetPlayersInLocation(data);

				LoadParty();
			};

			NetServiceLocator.GetService().SendRequest(request);
		}

		/// <summary>
		/// Decides whether the locally saved dungeon progress belongs to the dungeon the server
		/// reports. It resumes when a dungeon is loaded and there is either no saved dungeon entry
		/// or one whose startTime equals the online start; a saved entry without startTime does not
		/// resume. Resuming restores records and counters and defers stamina recovery until the
		/// dungeon ends for non-league dungeons; not resuming clears that deferment.
		/// </summary>
		private void LoadDungeonFromSaveData()
		{
			// ローカル保存されたダンジョンの開始時刻がオンラインと一致する場合は保存された進捗から再開する
			// セーブデータが保存されていない場合も読み込みを行う
			bool resumeFromSaveData = false;
			if(DungeonMng.GetInstance().IsDungeonLoaded)
			{
				IDictionary dungeon = GameSave.GetDungeonProgress("dungeon") as IDictionary;
				if(dungeon != null) 
				{	// ローカル保存されたダンジョンの開始時刻がオンラインデータの開始時刻と同じなら
					if(dungeon.Contains("startTime") && dungeon["startTime"] != null)
					{
						DateTime startTime = TimelineDataHelper.GetDateTimeByNetString(dungeon["startTime"].ToString());
						if(startTime == DungeonMng.GetInstance().GetStartDateTime())
						{
							// 保存された進捗から再開する
							resumeFromSaveData = true;
						}
					}
				}
				else
				{
					resumeFromSaveData = true;
				}
			}
			// ダメージ記録読み込み
			if(resumeFromSaveData)
			{
				IDictionary records = GameSave.GetDungeonProgress("quantityRecords") as IDictionary;
				if(records != null)
				{
					BattleQuantityData.Quantity.ParseProgressData(records);
				}
				records = GameSave.GetDungeonProgress("enemyQuantityRecords") as IDictionary;
				if(records != null)
				{
					BattleQuantityData.EnemyQuantity.ParseProgressData(records);
				}
				records = GameSave.GetDungeonProgress("wholeQuantityRecords") as IDictionary;
				if(records != null)
				{
					BattleQuantityData.WholeQuantity.ParseProgressData(records);
				}
				records = GameSave.GetDungeonProgress("acquisition") as IDictionary;
				if(records != null)
				{
					BattleAcquisitionData.Acquisition.ParseProgressData(records);
				}
				records = GameSave.GetDungeonProgress("enemyAcquisition") as IDictionary;
				if(records != null)
				{
					BattleAcquisitionData.EnemyAcquisition.ParseProgressData(records);
				}
				object highestFloor = GameSave.GetDungeonProgress("highestFloor");
				object targetFloor = GameSave.GetDungeonProgress("targetFloor");
				object autoPilotFloor = GameSave.GetDungeonProgress("autoPilotFloor");
				object spentStamina = GameSave.GetDungeonProgress("spentStamina");
				object enemyTactics = GameSave.GetDungeonProgress("enemyTactics");
				object dropRateMultiplier = GameSave.GetDungeonProgress("dropRateMultiplier");
				object expMultiplier = GameSave.GetDungeonProgress("expMultiplier");
				object currentBattleIndex = GameSave.GetDungeonProgress("battleIndex");	// 戦闘の位置
				object currentTurnIndex = GameSave.GetDungeonProgress("turnIndex");	// タイムラインのローカル位置
				object isAuto = GameSave.GetDungeonProgress("auto");			// オートか
				object isFinish = GameSave.GetDungeonProgress("finish");		// 最深階まで行ったか
				object isWin = GameSave.GetDungeonProgress("win");				// ダンジョン勝利したか？
				object isBonusDone = GameSave.GetDungeonProgress("bonusDone");	// ボーナスの抽選終了しているか？
				object timelineKey = GameSave.GetDungeonProgress("timelineKey");// ログイン読み込み用キー
				object timelineRecords = GameSave.GetDungeonProgress("records");
				object localRecords = GameSave.GetDungeonProgress("localRecords");

				// Missing values fall back to defaults: floors, stamina, tactics and indexes to 0,
				// target floor to 1, multipliers to 1 and the timeline key to empty.
				DungeonMng.GetInstance ().SetHighestFloor ((null != highestFloor) ? int.Parse(highestFloor.ToString()) : (0));
				DungeonMng.GetInstance ().SetTargetFloor ((null != targetFloor) ? int.Parse(targetFloor.ToString()) : (1));
				DungeonMng.GetInstance ().SetAutoPilotFloor ((null != autoPilotFloor) ? int.Parse(autoPilotFloor.ToString()) : (0));
				DungeonMng.GetInstance ().SetSpentStamina ((null != spentStamina) ? int.Parse(spentStamina.ToString()) : (0));
				DungeonMng.GetInstance ().SetEnemyTactics ((null != enemyTactics) ? int.Parse(enemyTactics.ToString()) : (0));
				DungeonMng.GetInstance ().SetDropRateMultiplier ((null != dropRateMultiplier) ? float.Parse(dropRateMultiplier.ToString()) : (1f));
				DungeonMng.GetInstance ().SetExpMultiplier ((null != expMultiplier) ? float.Parse(expMultiplier.ToString()) : (1f));
				DungeonMng.GetInstance().SetCurrentBattleIndex((null != currentBattleIndex) ? int.Parse(currentBattleIndex.ToString()) : (0));
				DungeonMng.GetInstance().SetCurrentTurnIndex((null != currentTurnIndex) ? int.Parse(currentTurnIndex.ToString()) : (0));
				bool result;
				// A flag that is missing or not a boolean string becomes false, because TryParse
				// fails or the null branch is taken.
				DungeonMng.GetInstance().SetAuto(null != isAuto ? bool.TryParse(isAuto.ToString(), out result) ? result : false : false);
				DungeonMng.GetInstance().SetFinish(null != isFinish ? bool.TryParse(isFinish.ToString(), out result) ? result : false : false);
				DungeonMng.GetInstance().SetWin(null != isWin ? bool.TryParse(isWin.ToString(), out result) ? result : false : false);
				DungeonMng.GetInstance().SetBonusDone(null != isBonusDone ? bool.TryParse(isBonusDone.ToString(), out result) ? result : false : false);
				DungeonMng.GetInstance ().SetTimelineKey ((null != timelineKey) ? timelineKey.ToString () : (string.Empty));
				DungeonMng.GetInstance().Recorder.ParseRecords(timelineRecords as IList);
				DungeonMng.GetInstance().LocalRecorder.ParseRecords(localRecords as IList);
				if( ! DungeonMng.GetInstance().IsBattleLeague() ) {
					// ダンジョンが終わるまで回復停止
					StaminaData.SetupRecoverDeferment(DungeonMng.GetInstance().GetEndDateTime(false));
				}
			}
			else
			{	// 保存された進捗を使わない場合は回復停止を解除する
				StaminaData.ClearRecoverDeferment();
			}
		}

		/// <summary>
		/// Rebuilds PartyPlayers and LeavePlayers from the server party list. Both are emptied
		/// before the request, so they stay empty until the reply; the reply ends by setting
		/// getPartyDone_ so the start button can appear.
		/// </summary>
		private void LoadParty()
		{
			// 現在パーティメンバーリストを初期化
			PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
			PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();
			
			var request = NetRequestFactory.BuildGetPartyRequest(GameSave.PlayerID);
			request.Callback += delegate(IDictionary<string, Object> response)
			{
				var myPlayer = PlayerMng.GetInstance().MyPlayer;
				
				var playerAvatars = response["partyList"] as IDictionary<string, object>;
				IDictionary dungeonProgress = GameSave.GetDungeonProgress("partyList") as IDictionary;
				IDictionary replicaParty = GameSave.GetReplica("partyList") as IDictionary;
				List<PlayerData> replicaPartyMembers = new List<PlayerData>();
				List<string> bestFriendIDs = new List<string>();
				
				foreach (var pa in playerAvatars)
				{
                    PlayerData activeMember = null;
					// The local player is reused as is; another member is taken from an existing
					// PlayerData matching both ID and snapshot key, or else built from the avatar
					// and snapshot in the reply.
					if (myPlayer != null && pa.Key == myPlayer.PlayerID)
					{
                        activeMember = myPlayer;
					}
					else
					{
                        // 現状メンバーで存在しているか
						var playerID = pa.Key;
						var snapshotKey = string.Empty;
						var playerAvatar = pa.Value as IDictionary<string, object>;
						var avatarParts = playerAvatar["avatar"] as IDictionary;
						var snapshot = playerAvatar["snapshot"] as IDictionary<string, object>;
						if ((snapshot != null) && snapshot.ContainsKey("key") && snapshot["key"] != null)
						{
							snapshotKey = snapshot["key"].ToString();
						}
                        if (!string.IsNullOrEmpty(playerID) 
							&& !string.IsNullOrEmpty(snapshotKey)
							)
						{
		                    activeMember = PlayerMng.GetInstance().SearchPlayerByPlayerID(playerID, snapshotKey);
						}
						if (activeMember == null)
						{
	                        activeMember = new PlayerData();
							activeMember.PlayerID = playerID;
							PlayerDataHelper.ParseFace(activeMember.FaceData, avatarParts);
							activeMember.FaceDataReceived = true;
							
							PlayerDataHelper.ParseToPlayer(snapshot, activeMember);
							activeMember.SnapshotReceived = true;
							// ベストフレンドIDがあるプレイヤーを関連キャッシュに追加する
							if(!string.IsNullOrEmpty(activeMember.BestFriendID)
								&& !bestFriendIDs.Contains(activeMember.BestFriendID)
							)
							{
								bestFriendIDs.Add(activeMember.BestFriendID);
							}
						}
					}
					// このメンバーに対する途中経過が保存されていたら
					var pid = activeMember.PlayerID;
					// Saved per-member dungeon progress is applied whatever the member's source,
					// the local player included.
					if(dungeonProgress != null && dungeonProgress.Contains(pid))
					{
						activeMember.ParseProgressData(dungeonProgress[pid] as IDictionary);
					}
					replicaPartyMembers.Add(activeMember);
				}
				// 自分をパーティに追加しておく
				if(myPlayer != null) {
					// The local player goes in first, so the ContainsPlayer checks below skip it.
					PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer);
				}
				
				// リプリカデータが存在したりする場合だけ、消えてしまったメンバーを再構築する処理が必要
				if(dungeonProgress != null || replicaParty != null)
				{
					// Saved dungeon progress is preferred over the replica save as the ordering
					// source. Members are added in that saved key order first, and only if the
					// server still lists them.
					IDictionary deactiveMemberParty = (dungeonProgress != null) ? dungeonProgress : replicaParty;
					foreach(var key in deactiveMemberParty.Keys) 
					{
						string pid = key.ToString();
						if(PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(pid))
						{	// もしパーティに居たら飛ばす
							continue;
						}
						foreach(PlayerData deactiveMemberWork in replicaPartyMembers)
						{
							if(deactiveMemberWork.PlayerID == pid)
							{	// 消えたメンバーだったら
								// In a dungeon the server's member is added directly; in town only
								// the copy already in TownPlayers is added, and members not found
								// there are left out.
								if( DungeonMng.GetInstance().IsDungeonLoaded )
								{	// ダンジョン開始している場合
									PlayerMng.GetInstance().PartyPlayers.AddPlayer(deactiveMemberWork);
									PlayerMng.GetInstance().TimelinePlayers.AddPlayer(deactiveMemberWork);
								}
								else
								{	// 街の場合 ( パーティーに現状いないので)「記憶」から復帰させる
									PlayerData playerDataInTown = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(deactiveMemberWork.PlayerID);
									if(playerDataInTown != null)
									{
										PlayerMng.GetInstance().PartyPlayers.AddPlayer(playerDataInTown);
										PlayerMng.GetInstance().TimelinePlayers.AddPlayer(playerDataInTown);
									}
								}
							}
						}
					}
				}
				// パーティメンバー追加
				foreach(PlayerData member in replicaPartyMembers)
				{
					// Any server member not yet added follows the same dungeon or town rule, now
					// in server order.
					if(PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(member.PlayerID))
					{	// 既にパーティに居たら飛ばす
						continue;
					}
					// ダンジョン開始している場合
					if( DungeonMng.GetInstance().IsDungeonLoaded ) {
						PlayerMng.GetInstance().PartyPlayers.AddPlayer(member);
						PlayerMng.GetInstance().TimelinePlayers.AddPlayer(member);
					}
					else
					{	// 街の場合 ( パーティーに現状いないので)「記憶」から復帰させる
						PlayerData playerDataInTown = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(member.PlayerID);
						if(playerDataInTown != null)
						{
							PlayerMng.GetInstance().PartyPlayers.AddPlayer(playerDataInTown);
							PlayerMng.GetInstance().TimelinePlayers.AddPlayer(playerDataInTown);
						}
					}
				}
				// パーティ情報があれば
				if(playerAvatars.Count > 0)
				{	// パーティにいないリプリカを全て離脱メンバーに加えておく
					// Only when the server party is non-empty, replica players who are not in the
					// party and have a name become leave members.
					replicaPartyMembers = PlayerMng.GetInstance().ReplicaPlayers.GetPlayerList();
					foreach(PlayerData leaveMember in replicaPartyMembers) 
					{
						if(PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(leaveMember.PlayerID)) 
						{	// もしパーティに居たら飛ばす
							continue;
						}
                        // 名前が格納されているかどうか
                        if (string.IsNullOrEmpty(leaveMember.Name))
                        {
                            continue;
                        }
						// 離脱メンバーに移動
						PlayerMng.GetInstance().LeavePlayers.AddPlayer(leaveMember);
					}
				}
				// パーティメンバーを全て街のプレイヤーにも追加しておく
				replicaPartyMembers = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();
				// Every party member is also put into TownPlayers when missing, so town lookups
				// find them.
				foreach(PlayerData playerDataForTown in replicaPartyMembers)
				{
					if(!PlayerMng.GetInstance().TownPlayers.ContainsPlayer(playerDataForTown.PlayerID))
					{
						PlayerMng.GetInstance().TownPlayers.AddPlayer(playerDataForTown);
					}
				}
				// ベストフレンドのプレイヤーデータをリクエストする
				if(bestFriendIDs.Count > 0)
				{
					TimelineDataHelper.RegisterAndRequestPlayersForBestFriend(bestFriendIDs);
				}
				// 街で使うリソースのダウンロードを始める
				StartPriorityDownloadForTown();
				
				getPartyDone_ = true;
			};
			NetServiceLocator.GetService().SendRequest(request);
		}
		
		/// <summary>
		/// Collects each distinct non-empty equipment resource name from party and town players and
		/// from the inventory equipment list, then requests a priority download for each. A player
		/// in both lists is visited twice, but the Contains checks keep names distinct.
		/// </summary>
		private void StartPriorityDownloadForTown()
		{
			List<string> resourceNames = new List<string>();
			List<PlayerData> playerList = PlayerMng.GetInstance ().PartyPlayers.GetPlayerList ();
			playerList.AddRange(PlayerMng.GetInstance().TownPlayers.GetPlayerList());
			// プレイヤーが持っている装備
			foreach(PlayerData player in playerList)
			{
				for(int j=0; j < (int)PlayerEquipSlot.Num; j++)
				{
					EquipmentData equip = player.GetEquip((PlayerEquipSlot)j);
					if(equip != null)
					{
						if(!string.IsNullOrEmpty(equip.ResourceName))
						{
							if(!resourceNames.Contains(equip.ResourceName))
							{
								resourceNames.Add(equip.ResourceName);
							}
						}
					}
				}
			}
			
			// 店にある装備
			foreach(var kv in InventoryData.Inventory.GetEquipmentItems())
			{
				EquipmentData equip = kv.Value;
				if(equip != null)
				{
					if(!string.IsNullOrEmpty(equip.ResourceName))
					{
						if(!resourceNames.Contains(equip.ResourceName))
						{
							resourceNames.Add(equip.ResourceName);
						}
					}
				}
			}
			
			// 登録
			foreach(string resourceName in resourceNames)
			{
				DataLoader.RequestPriorityDownload(resourceName);
			}
		}
		
		/// <summary>
		/// Shows message_ as a Block dialog. messageDone_ turns true only on Decide; any other
		/// result closes the dialog but leaves it false, so ProcLoad stays on step 1 and IsNetDone
		/// stays false.
		/// </summary>
		private void DisplayServerMessage()
		{
			messageDone_ = false;
			DialogWindow messageDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
			messageDialog.Async = true;
			messageDialog.SetFullWidth(false);
			messageDialog.StartDialog
			(
				  DialogWindow.DlgType.Block		// 次へ進める
				, string.Empty						// dlgTitle
				, null								// _OnDlgClickYN
				, null								// userdata
				, null								// callbackParams
				, string.Empty						// textFile
				, message_							// text
				, 0, 0
				, true, true	// HukidashiからOnlyMessageに変更。
			);
			messageDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) => 
			{
				DialogWindowMng.GetInstance().DestroyDialogWindow(messageDialog);
				if(result == DialogWindow.DlgResult.Decide)
				{
					messageDone_ = true;
				}
			};
			messageDialog.SetPos(UnityEngine.Vector3.zero);
			messageDialog.SetTailAlign(DialogWindow.TailAlign.Center);
			messageDialog.SetTailDisp(false);
			messageDialog.SetForefront(true);
			messageDialog.SetTransparent(false);
			messageDialog.SetEnterType(DialogWindow.EnterType.None);
		}
		
		/// <summary>
		/// Step 0 creates the menu and either waits on the server message at step 1 or goes
		/// straight to step 2, which enters State.Enter.
		/// </summary>
		private void ProcLoad()
		{
			switch (step_) {
			case 0:
				CreateMenu();
				
				if (!string.IsNullOrEmpty(message_)) {
					DisplayServerMessage();
					ChangeStep(1);
					break;
				}
				ChangeStep(2);
				break;
			
			case 1:
				if (messageDone_) {
					ChangeStep(2);
				}
				break;
			case 2:
				ChangeState(State.Enter);
				break;
			}
		}
		
		/// <summary>
		/// Passes straight through to LoadData.
		/// </summary>
		private void ProcEnter()
		{
			ChangeState(State.LoadData);
		}
		
		/// <summary>
		/// Without a player ID only the logo is created and Main is entered with the net and party
		/// gates open. Otherwise step 10 runs the Download state, which returns here at step 20;
		/// step 20 logs in, loads the saved replica party, creates the logo and parks on step 21
		/// until the login reply changes the state.
		/// </summary>
		private void ProcLoadData()
		{
			switch (step_) {
			case 0:
				// プレイヤーID無しならログインとかしない
				if (!GameSave.IsPlayerIDValid()) {
					CreateLogo();
					netDone_ 	  = true;
					getPartyDone_ = true;
					ChangeState(State.Main);
				} else {
					ChangeStep(10);
				}
				
				break;
			
			case 10:
				retState_ = state_;
				retStep_  = 20;
				ChangeState(State.Download);
				break;
			
			case 20:
				ChangeStep(21);
				Login();
				
				if (GameSave.IsPlayerIDValid()) {
					PlayerDataHelper.LoadReplicaPartyFromSaveData();
				}
				CreateLogo();
				break;
			
			case 21:
				break;
			}
		}
		
		/// <summary>
		/// Shared download and data-loading pass: it waits for DataLoader downloads with a progress
		/// dialog, shows the network dialog, loads data, then the preload bundles and the ai
		/// bundle, and finally returns to retState_ at retStep_.
		/// </summary>
		private void ProcDownload()
		{
			switch (step_) {
			case 0:
				ChangeStep(10);
				break;
			
			case 10:
				// ダウンロード完了
				if (!DataLoader.IsDownloading()) {
					if (dialog_ != null) {
						dialog_.CancelDialog();
						DialogWindowMng.GetInstance().DestroyDialogWindow(dialog_);
						dialog_ = null;
					}
					// Set once downloads finish, before login; IsNetDone still waits for the party
					// and message gates.
					netDone_ = true;
					ChangeStep(20);
					break;
				}
				
				// ダウンロード作業中
				bool isCreated = false;
				if (dialog_ == null) {
					dialog_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
					// If the dialog cannot be created this frame ends here, and creation is tried
					// again next frame.
					if (dialog_ == null) {
						break;
					}
					dialog_.SetFullWidth(false);
					dialog_.StartDialog
					(
						DialogWindow.DlgType.Message 
						, "MES_Dialog_Downloading" 
						, null 
						, null 
						, null 
						, string.Empty, string.Empty 
						, 0, 0 
						, false, true
					);
					dialog_.SetPos(UnityEngine.Vector3.zero);
					dialog_.SetTailAlign(DialogWindow.TailAlign.Center);
					dialog_.SetTailDisp(false);
					dialog_.SetForefront(true);
					dialog_.SetTransparent(false);
					dialog_.SetEnterType(DialogWindow.EnterType.None);
					isCreated = true;
				}
				
				// The percentage is refreshed on the creation frame and then on even frames only.
				// Example: a progress of 0.456 is shown as 46, since the f0 format rounds to whole
				// numbers.
				if (isCreated || (UnityEngine.Time.frameCount % 2 == 0)) {
					int curSize      = 0;
					int maxSize      = 0;
					int sumDlSizeKiB = 0;
					
					float progress = DataLoader.GetDownloadProgress(out curSize, out maxSize, out sumDlSizeKiB);
					
					dialog_.SetPresetText(0, (100.0f*progress).ToString("f0"));
					dialog_.UpdateText(0);
				}
				break;
			
			case 20:
				NetServiceLocator.GetService().StartNetDialog();
				ChangeStep(21);
				break;
			
			case 21:
				// Proceeds when there is no network dialog or its fade has ended.
				if ((NetServiceLocator.GetService().GetNetDialog() == null)
				|| NetServiceLocator.GetService().GetNetDialog().IsDialogFadeEnd()) {
					DataLoader.LoadData();
					ChangeStep(22);
				}
				break;
			
			case 22:
				if (DataLoader.IsLoaded()) {
					// Step 23 is set before the bundle load starts so that step 30, set by the
					// nested callback even if it runs at once, is not overwritten; only the ai
					// callback moves on to step 30.
					ChangeStep(23);
					DataLoader.LoadAssetBundlesIntoMemory(GameConst.PRELOAD_BUNDLE_LIST, delegate() {
						// AIは大きいと言われているので、ここでパースして消す
						DataLoader.LoadAssetBundleIntoMemory ("ai", delegate() {
							// The ai bundle is parsed by BattleUty.Init and unloaded right after;
							// the other data, texts and sounds in the outer callback load without
							// waiting for it.
							BattleUty.Init ();
							DataLoader.UnloadAssetBundleFromMemory ("ai", false);
							
							ChangeStep (30);
						}
						);
						// ゲーム内で使っているデータをパース
						PlayerPowerMng.LoadData ();// プレイヤー戦闘力
						BuildingMng.LoadData ();// 建物
						SpotMng.LoadData ();// スポット
						
						// テキストのロード
						foreach (UnityEngine.TextAsset f in DataLoader.GetAllAssets<UnityEngine.TextAsset>("messages")) {
							TextMng.Instance.LoadTextAsset (f, true);
						}
						
						// サウンドのロード
						SoundManager.LoadSoundFiles();
					}
					);
				}
				break;
			
			case 23:
				break;
			
			case 30:
				NetServiceLocator.GetService().EndNetDialog();
				// Returns to the recorded caller, LoadData step 20 or Main step 20.
				ChangeState(retState_, retStep_);
				break;
			}
		}
		
		/// <summary>
		/// Step 0 polls menu buttons, step 1 waits for Facebook login, and steps 10 to 21 download
		/// and then log in with the Facebook ID when there is no player ID.
		/// </summary>
		private void ProcMain()
		{
			switch (step_) {
			case 0:
				if (menu_ != null) {
					for (int i=0; i < (int)TitleMenu.BTN_ID.NUM; i++) {
						// Only the first decided button is handled this frame, after all buttons
						// are reset.
						if (menu_.IsButtonDecide((TitleMenu.BTN_ID)i)) {
							menu_.ResetAllButton ();
							SoundManager.Play (SoundFiles.SE.KET02.ToString ());
							
							if (i == (int)TitleMenu.BTN_ID.START) {
								ChangeState (State.Notice);
							} else if (i == (int)TitleMenu.BTN_ID.FACEBOOK_LOGIN) {
								FacebookServiceLocator.GetService ().Login ();
								// Clearing netDone_ hides the start button while the Facebook
								// login runs.
								netDone_ = false;
								ChangeStep(1);
							}
							break;
						}
					}
				}
				break;
			case 1:
				// While login is in progress netDone_ is held false each frame. Afterwards a
				// player who already has an ID returns to step 0, and a player without one goes
				// through the download pass, which comes back at step 20.
				if(!FacebookServiceLocator.GetService().IsLoggingIn) {
					if(FacebookServiceLocator.GetService().IsLoggedIn) {
						// プレイヤーID無しの時だけFacebook IDでログインリクエストする
						if(GameSave.IsPlayerIDValid())
						{
							netDone_ = true;
							ChangeStep(0);
						}
						else
						{
							ChangeStep(10);
						}
					} else {
						// ログインしなかった場合
						netDone_ = true;
						ChangeStep(0);
					}
				} else {
					netDone_ = false;
				} 
				break;
			case 10:
				retState_= state_;
				retStep_ = 20;
				ChangeState(State.Download);
				break;
			case 20:
				// Sends the Facebook-ID login; a reply with playerData.id stores it as the player
				// ID and parses the full login with a forced save. Any reply, even one without an
				// ID, reopens the net gate and returns to step 0, while step 21 idles meanwhile.
				var loginFb = NetRequestFactory.BuildLoginWithFacebookIDRequest();
				loginFb.Callback += delegate(IDictionary<string, object> response) 
				{
					NetServiceLocator.GetService().ParseToken(response);
					if(response.ContainsKey("playerData")  && response["playerData"] != null) {
						var pData = response["playerData"] as IDictionary<string, object>;
						if(pData.ContainsKey("id")  && pData["id"] != null) {
							GameSave.PlayerID = pData["id"].ToString();
							ParseLoginResponse(response, true);
						}
					}
					netDone_ = true;
					ChangeStep(0);
				};
				NetServiceLocator.GetService().SendRequest(loginFb);
				ChangeStep(21);
				break;
			case 21:
				break;
			}
		}
		
		/// <summary>
		/// Runs after the start button. Without a player ID it goes straight to Leave. Otherwise it
		/// fetches messages, claims stamina experience (steps 0 to 2) and then battle points (steps
		/// 10 to 15), showing a dialog for each claim that yields anything, and enters Leave at
		/// step 20; step 1 idles for both replies.
		/// </summary>
		private void ProcNotice()
		{
			switch (step_) {
			case 0:
				if (!GameSave.IsPlayerIDValid()) {
					ChangeState(State.Leave);
					break;
				}
				
				// メッセージリストを取得
				GetMessages();
				
				var request = NetRequestFactory.BuildClaimStaminaExpRequest(GameSave.PlayerID);
				request.Callback += delegate(IDictionary<string, object> response)
				{
					int playercount = 0;
					int floorcount = 0;
					// Stamina experience and max stamina are taken before the reply is applied so
					// the gains can be computed afterwards.
					long exp = StaminaData.GetTotalExp() + StaminaData.GetExp();
					int maxstamina = StaminaData.GetMaxStamina();
					
					if (response.ContainsKey("invitedPlayers") 
					    && response["invitedPlayers"] != null)
					{
						playercount = int.Parse(response["invitedPlayers"].ToString());
					}
					if (response.ContainsKey("invitedFloors") 
					    && response["invitedFloors"] != null)
					{
						floorcount = int.Parse(response["invitedFloors"].ToString());
					}
					if (response.ContainsKey("maxStamina") 
					    && response["maxStamina"] != null)
					{
						StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
					}
					if(response.ContainsKey("stamina") && response["stamina"] != null
						&& response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null)
					{
						StaminaData.SetupReferenceStamina(int.Parse(response["stamina"].ToString()), TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString()));
					}
					if (response.ContainsKey("staminaExp") 
					    && response["staminaExp"] != null)
					{
						StaminaData.SetExp(int.Parse(response["staminaExp"].ToString()));
					}
					if (response.ContainsKey("staminaExpToNextLevel") 
					    && response["staminaExpToNextLevel"] != null)
					{
						StaminaData.SetExpToNextLevel(int.Parse(response["staminaExpToNextLevel"].ToString()));
					}
					if (response.ContainsKey("totalStaminaExp") 
					    && response["totalStaminaExp"] != null)
					{
						StaminaData.SetTotalExp(int.Parse(response["totalStaminaExp"].ToString()));
					}
					// 届いている通知情報を取得する
					GetTimelines();
					
					// フォロー情報確認
					GetFollowLists();
					
					// 招待によるフロア数が 0 ならスルー
					if (floorcount > 0)
					{
						// Example: before the reply total 100 plus current 20 gives 120; after it
						// total 130 plus current 5 gives 135, so 15 is shown as gained. A raised
						// max stamina is passed, otherwise 0; the remaining experience is the
						// requirement minus current, e.g. 50 minus 5 gives 45, or 0 without a
						// requirement.
						long gainExp = StaminaData.GetTotalExp() + StaminaData.GetExp() - exp;
						int currentMax = StaminaData.GetMaxStamina();
						int nextLvUpRequiredExp = StaminaData.GetExpToNextLevel();
						int beforeLvExp = StaminaData.GetExp();

						if (dialog_ == null)	// ダイアログが無ければ作成する
						{
							dialog_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
						}
						if (dialog_ != null)
						{
							FollowUty.StartInvitedToDungeonNotifyDialog(dialog_
							                                            , playercount
							                                            , floorcount
							                                            , (int)(gainExp)
							                                            , (currentMax > maxstamina) ? currentMax : (0)
							                                            , (nextLvUpRequiredExp > 0) ? (nextLvUpRequiredExp - beforeLvExp) : (0));

							// Steps 2 and 15 read dialog_ without a null check, so they are
							// entered only after a dialog exists.
							ChangeStep(2);
						}
						else	// 何らかの理由でダイアログが作成できなかった場合はそのまま次に進めてしまう
						{
							ChangeStep(10);
						}
					}
					else
					{
						ChangeStep(10);
					}
				};
				NetServiceLocator.GetService().SendRequest(request);
				ChangeStep(1);
				break;
			case 1:
				break;
			case 2:
				if(dialog_.IsDialogEnd())
				{
					DialogWindowMng.GetInstance().DestroyDialogWindow(dialog_);
					dialog_ = null;
					ChangeStep (10);
				}
				break;
			case 10:
				var request2 = NetRequestFactory.BuildClaimBattlePointRequest(GameSave.PlayerID);
				request2.Callback += delegate(IDictionary<string, object> response)
				{
					int playercount = 0;
					int floorcount = 0;
					int bp = 0;
					BattleLeagueData.Rank rank = PlayerMng.GetInstance().MyPlayer.GetRank();
					BattleLeagueData.Rank originalRank = rank;
					
					if (response.ContainsKey("invitedPlayers") 
					    && response["invitedPlayers"] != null)
					{
						playercount = int.Parse(response["invitedPlayers"].ToString());
					}
					if (response.ContainsKey("invitedBattles") 
					    && response["invitedBattles"] != null)
					{
						floorcount = int.Parse(response["invitedBattles"].ToString());
					}
					if (response.ContainsKey("invitedBP") 
					    && response["invitedBP"] != null)
					{
						bp = int.Parse(response["invitedBP"].ToString());
					}
					if(response.ContainsKey("thisWeekBP") && response["thisWeekBP"] != null)
					{
						PlayerMng.GetInstance().MyPlayer.SetBattlePoint(BattleLeagueData.BPKind.ThisWeek, int.Parse(response["thisWeekBP"].ToString()));
					}
					if(response.ContainsKey("totalBP") && response["totalBP"] != null)
					{
						PlayerMng.GetInstance().MyPlayer.SetBattlePoint(BattleLeagueData.BPKind.Total, int.Parse(response["totalBP"].ToString()));
					}
					if (response.ContainsKey("battleLeagueRank") && response["battleLeagueRank"] != null)
					{
						rank = (BattleLeagueData.Rank)((int)Enum.Parse(typeof(BattleLeagueData.Rank), response["battleLeagueRank"].ToString()));
						PlayerMng.GetInstance().MyPlayer.SetRank(rank);
					}
					if (response.ContainsKey("battlePointToNextRank") && response["battlePointToNextRank"] != null)
					{
						BattleLeagueData.BattleLeague.BattlePointTNR.Clear();
						foreach(KeyValuePair<string, object> kv in response["battlePointToNextRank"] as IDictionary<string, object>)
						{
							BattleLeagueData.AddBattlePointTNR(kv.Key, int.Parse(kv.Value.ToString()));
						}
					}
					// 獲得ポイント総数が 0 ならスルー
					if (bp > 0)
					{
						// The target is the next rank, or Emperor itself at the top, and the
						// lookup needs BattlePointTNR to hold that rank's name. Example: 500
						// required with 320 total BP shows 180 remaining; at Emperor or with no
						// requirement 0 is shown.
						int curRank = (int)rank;
						if(rank != BattleLeagueData.Rank.Emperor) 
						{
							curRank++;	// 次ランク( 帝王なら除外 )
						}
						BattleLeagueData.Rank currentRank = (BattleLeagueData.Rank)curRank;
						int reqPt = BattleLeagueData.BattleLeague.BattlePointTNR[currentRank.ToString()];
						int currentPt = PlayerMng.GetInstance().MyPlayer.GetBattlePoint(BattleLeagueData.BPKind.Total);

						if (dialog_ == null)
						{
							dialog_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
						}
						if (dialog_ != null)
						{
							// rank != originalRank tells the dialog whether this reply changed the
							// rank.
							FollowUty.StartInvitedToBattleLeagueNotifyDialog(dialog_
							                                                 , playercount
							                                                 , floorcount
							                                                 , bp
							                                                 , rank
							                                                 , rank != originalRank
							                                            	 , (reqPt > 0 && rank != BattleLeagueData.Rank.Emperor) ? (reqPt - currentPt) : (0));
							ChangeStep(15);
						}
						else	// 何らかの理由でダイアログが作成できなかった場合はそのまま次に進めてしまう
						{
							ChangeStep(20);
						}
					}
					else
					{
						ChangeStep(20);
					}
				};
				NetServiceLocator.GetService().SendRequest(request2);
				ChangeStep(1);
				break;
			case 15:
				if(dialog_.IsDialogEnd())
				{
					DialogWindowMng.GetInstance().DestroyDialogWindow(dialog_);
					dialog_ = null;
					ChangeStep (20);
				}
				break;
			case 20:
				ChangeState(State.Leave);
				break;
			}
		}
		
		/// <summary>
		/// Fades out and stops the BGM, then moves to PostNet once the fade ends.
		/// </summary>
		private void ProcLeave()
		{
			switch (step_) {
			case 0:
				FadeMng.GetInstance().StartFade(-1f, 16);
				PlayBGM(false);
				ChangeStep(1);
				break;
			
			case 1:
				if (!FadeMng.GetInstance().IsFading()) {
					ChangeState(State.PostNet);
				}
				break;
			}
		}
		
		/// <summary>
		/// While DataLoader still reports downloads the network dialog stays up until they finish;
		/// then Unload runs.
		/// </summary>
		private void ProcPostNet()
		{
			switch (step_) {
			case 0:
				// ダウンロードしてない場合はスルー
				if (!DataLoader.IsDownloading(true)) {
					ChangeStep(10);
				} else {
					NetServiceLocator.GetService().StartNetDialog();
					ChangeStep(1);
				}
				break;
			
			case 1:
				if (!DataLoader.IsDownloading(true)) {
					NetServiceLocator.GetService().EndNetDialog();
					ChangeStep(10);
				}
				break;
			
			case 10:
				ChangeState(State.Unload);
				break;
			}
		}
		
		/// <summary>
		/// Completes in one frame: re-enables sleep, destroys the three widgets, sets GameMain's
		/// asset unload request, and moves to End.
		/// </summary>
		private void ProcUnload()
		{
			solritor.Sleep.Enable();
			
			DestroyLogo();
			DestroyMap();
			DestroyMenu();
			
			// 少し時間かかるので、FullScreen -> Town で止まる。そのためここでUnloadする
			GameMain.requestUnloadUnusedAssets = true;
			
			ChangeState(State.End);
		}
		
		/// <summary>
		/// Returns to None, which makes IsBusy false and stops ProcState.
		/// </summary>
		private void ProcEnd()
		{
			ChangeState(State.None);
		}

		/// <summary>
		/// A loaded battle league dungeon whose league data is not ready holds everything back;
		/// otherwise all three gates must be open.
		/// </summary>
		private bool IsNetDone()
		{
			if(DungeonMng.GetInstance().IsDungeonLoaded && DungeonMng.GetInstance().IsBattleLeague () 
				&& !DungeonMng.GetInstance().IsBattleLeagueLoaded()) {
				return false;
			}
			return (netDone_ && messageDone_ && getPartyDone_);
		}
		
		private bool IsMenuStartButtonDisp()
		{
			return (state_ == State.Main) && IsNetDone();
		}
		
		private bool IsMenuStartButtonOperate()
		{
			return (state_ == State.Main) && IsNetDone();
		}
		
		private bool IsMenuFacebookLoginButtonDisp()
		{
			// Hidden when already logged in with a player ID; otherwise shown under the same rule
			// as the start button.
			if(FacebookServiceLocator.GetService().IsLoggedIn && GameSave.IsPlayerIDValid())
			{
				// プレイヤーID がある
				return false;
			}
			// プレイヤーIDが無い場合は回線テストをしてから
			return IsMenuStartButtonDisp();
		}
		
		private bool IsMenuFacebookLoginButtonOperate()
		{
			// Operable for all of State.Main, even while the button is hidden.
			return (state_ == State.Main);
		}

		/// <summary>
		/// Declaration order differs from run order, where Net leads to Load, Enter and then
		/// LoadData; nothing in this class compares states by order.
		/// </summary>
		private enum State
		{
			None,
			
			Start,
			Net,
			LoadData,
			Download,
			Load,
			Enter,
			Main,
			Notice,
			Leave,
			PostNet,
			Unload,
			End,

			Num,
		}
		
		/// <summary>
		/// Number of timeline entries GetTimelines requests from offset 0.
		/// </summary>
		private const int PreviewTimelineCount = 20;
	}
}
