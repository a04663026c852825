/*
 * Runs town events for the player's avatar and attendant: story scenarios run as coroutines on
 * EventManager.scenario, and a ship flow moves the party to another town. Update refreshes ambient
 * volume and effects, then acts on step_. In the scenario step it finishes a requested scenario,
 * initializes once, resolves scene references through Setup and may launch a scenario. The ship
 * steps poll dialogs or park in WAIT while network callbacks pick the next step. A trip runs:
 * greeting coroutine, cost request, town selector, confirm dialog, move request with fade-out,
 * player list request and party rebuild, then location and town requests. InitScenario and
 * TermScenario bracket the scenarios here and share mw_, dlg_ and scenarioStart_; subclasses
 * extend behaviour through the virtual hooks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	public class EventTown : FullInspector.BaseBehavior
	{
		#region delegates
		public delegate void DelegateTermScenario();
		#endregion

		#region event
		public event DelegateTermScenario onTermScenario;
		#endregion

		#region enum
		/// <summary>
		/// The ship steps are entered in numeric order except TOWNMOVE (4), which follows
		/// GET_PLAYERS_IN_TOWN (5); WAIT parks Update while a request is pending.
		/// </summary>
		protected enum Step
		{
			STEP_SCENARIO = 0,
			STEP_USESHIP_TOWN_SELECT = 1,
			STEP_USESHIP_CONFIRM = 2,
			STEP_USESHIP_GOLDSHORTTAGE = 3,
			STEP_USESHIP_TOWNMOVE = 4,
			STEP_USESHIP_GET_PLAYERS_IN_TOWN = 5,
			STEP_USESHIP_WAIT = 6
		}
		#endregion

		#region public
		public string scenarioState_ = string.Empty;
		#endregion

		#region protected
		protected AvatarController			myAvatar_;				// 主人公
		protected AvatarController			myAttendant_;			// お供
		protected ScrollBg					scrollBg_;				// 背景スクロールバー

		[SerializeField]
		[FullInspector.ShowInInspector]
		protected bool						scenarioStart_;			// シナリオスタートフラグ

		protected bool						isEnterMyAvatar_;		// 主人公判定
		protected bool						haveDisable_;			// disabled flag
		protected bool						isInitialized_;			// 1回初期化したか
		protected bool						isSetup_;				// 初期パラメータ取得終了したか
		protected bool						requestTermScenario_;	// 1クッション置いてScenario終了してみる

		protected TownSeqObj				townSeqObj_;			// 街シーケンス
		protected TownScene					townScene_;				// 街シーン

		protected MessageWindow				mw_;					// 吹き出しメッセージ
		protected DialogWindow				dlg_;					// ダイアログ

		protected PlayerData				myPlayerData_;			// 主人公のデータ

		/// <summary>
		/// Set on every scenario-step pass and never cleared here, so the attendant's repeat tips
		/// can start only on the first pass, and only if no scenario began in it.
		/// </summary>
		protected bool						isGreeted_ = false;

		protected Townsman					sailor_;
		protected Step						step_ = Step.STEP_SCENARIO;
		protected int						subStep_ = 0;

		// ship related
		protected TownType					shipToTown_ = TownType.Nappar;
		/// <summary>
		/// Town names in the same order as the selector's choices, so a choice index maps back to a
		/// TownType by enum name.
		/// </summary>
		protected List<string>				toTownList_ = new List<string>();
		#endregion

		#region public
		/// <summary>
		/// Dungeon IDs that LaunchScenario skips when looking for a clear scenario.
		/// </summary>
		public List<string> personalDungeonIDs = new List<string>();
		/// <summary>
		/// Ambient sources whose volume EnvSEVolumeUpdate sets every frame.
		/// </summary>
		public List<AudioSource> audioSourceList_ = new List<AudioSource>();
		#endregion

		#region MonoBehavior
		private void OnTriggerEnter2D(Collider2D c)
		{
			// Only colliders tagged MyAvatar set the flag.
			if (c.tag == "MyAvatar") {
				isEnterMyAvatar_ = true;
			}
		}
		private void OnTriggerExit2D(Collider2D c)
		{
		}
		private void OnDisable()
		{
			// Acts only when the parent object is inactive, not when this component alone is
			// turned off.
			if (! transform.parent.gameObject.activeSelf) {
				haveDisable_ = true;

				// Cleared so InitSituation runs again on the next scenario-step pass after
				// re-enabling.
				isInitialized_ = false;

				if (scenarioStart_) {
					EventManager.scenario.StopAllCoroutines();	// シナリオ停止（終了処理は個別に)
					TermScenario();								// シナリオ終了
					scenarioStart_ = false;
				}

				// お供のつぶやき解除
				if (myAttendant_) {
					BuBuTips tips = myAttendant_.GetComponent<BuBuTips>();
					if (tips) {
						tips.repeatMessage = null;
					}
				}

				// spotのcallback解除
				ResetSpotCallback();
				if (townScene_ != null) {
					townScene_.eventOverrideSpot = null;
				}
			}
		}
		private void Start()
		{
			// Every lifetime starts in the scenario step.
			step_ = Step.STEP_SCENARIO;
			subStep_ = 0;
		}
		private void Update()
		{
			EnvSEVolumeUpdate();
			EffectUpdate();

			switch(step_) {
			case Step.STEP_SCENARIO:
				// シナリオ終了リクエストがあれば（内部的な終了処理も含む）
				if (requestTermScenario_) {
					TermScenario();
					requestTermScenario_ = false;
				}

				// シナリオ開始中なら何もしない
				if (scenarioStart_) {
					break;
				}

				// シナリオの条件ができたら1回だけ初期化（1回だけなのでInspectorで指摘したSituationは使えないかも？）
				if (!isInitialized_) {
					InitSituation();
					isInitialized_ = true;
				}

				// Setup wins when all references exist; with no avatar but an attendant, the
				// attendant-only hook runs instead.
				if (Setup()) {
					LaunchScenario();
				} else if (IsAttendantOnly()) {
					LaunchScenario_AttendantOnly();
				}

				// おすすめダンジョンシナリオ中はお供のつぶやきオフ
				if (! isGreeted_ && ! scenarioStart_) {
					BuBuTips tips = myAttendant_.GetComponent<BuBuTips>();
					if (tips) {
						tips.DispRepeatMessage();
					}
				}
				isGreeted_ = true;
				break;
			case Step.STEP_USESHIP_TOWN_SELECT:
				UseShipTownSelectDialogResult();
				break;
			case Step.STEP_USESHIP_CONFIRM:
				UseShipConfirmDialogResult();
				break;
			// Waits for the buy-gold dialog. A chosen product starts a purchase, and either way
			// the flow returns to the scenario step, so travel must be requested again.
			case Step.STEP_USESHIP_GOLDSHORTTAGE:
				{
					DialogWindow dlg = townScene_.GetDlgWin ();
					if (dlg == null)
					{
						break;
					}
					if (dlg.IsDialogEnd ())
					{
						string productID = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlg);
						if (! string.IsNullOrEmpty(productID))
						{
							BillingServiceLocator.GetService().Purchase(productID);
						}
						ChangeStep (Step.STEP_SCENARIO);
					}
				}
				break;
			case Step.STEP_USESHIP_GET_PLAYERS_IN_TOWN:
				// Returning skips the whole frame, so the player request waits until the fade-out
				// started by the move callback has finished.
				if (FadeMng.GetInstance().IsFading()) {
					return;
				}

				SoundManager.StopAll(0.2f);

				GetPlayersInTown();
				break;
			case Step.STEP_USESHIP_TOWNMOVE:
				ShipMoveTown();
				break;
			case Step.STEP_USESHIP_WAIT:
				break;
			default:
				break;
			}
		}
		#endregion

		#region Setup & Cleanup
		/// <summary>
		/// Fills each missing reference from its global source, re-reads the town sequence and
		/// scene on every call, and re-registers spot callbacks whenever the scene exists. It runs
		/// every scenario-step frame until a scenario starts.
		/// </summary>
		private bool Setup()
		{
			if (! myAvatar_) {
				myAvatar_ = AvatarController.myAvatar;
			}
			if (! myAttendant_) {
				myAttendant_ = AvatarController.myAttendant;
			}
			if (! scrollBg_) {
				GameObject go = GameObject.Find ("ScrollBg_");
				if (go) {
					scrollBg_ = go.GetComponent<ScrollBg>();
				}
			}
			townSeqObj_ = SequenceMng.GetTownSeqObj();
			if (townSeqObj_ != null) {
				townScene_ = townSeqObj_.GetTownScene();
			}
			if (townScene_ != null) {
				SetSpotCallback();
			}
			if (PlayerMng.GetInstance() != null) {
				myPlayerData_ = PlayerMng.GetInstance().MyPlayer;
			}

			// All six references must exist and no scenario may be running; isSetup_ mirrors the
			// result.
			if (scrollBg_ && myAvatar_ && myPlayerData_ != null && myAttendant_ && townSeqObj_ != null && townScene_ != null && ! scenarioStart_) {
				isSetup_ = true;
				return true;
			} else {
				isSetup_ = false;
				return false;
			}
		}
		/// <summary>
		/// Reads the fields Setup just filled; unlike Setup it needs no town scene, and it requires
		/// the avatar to be absent.
		/// </summary>
		private bool IsAttendantOnly()
		{
			// 主人公がいないお供単独でのイベント
			if (scrollBg_ && ! myAvatar_ && myPlayerData_ != null && myAttendant_ && townSeqObj_ != null) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Finds the sailor by object name once; overrides can prepare more, and it reruns after
		/// OnDisable clears isInitialized_.
		/// </summary>
		protected virtual void InitSituation()
		{
			if (! sailor_) {
				GameObject go = GameObject.Find ("Townsman_Sailor");
				if (go) {
					sailor_ = go.GetComponent<Townsman>();
				}
			}
		}
		private void ResetSpotCallback()
		{
			if (townScene_ != null) {
				townScene_.decidingSpot = null;
			}
		}
		#endregion

		#region update
		/// <summary>
		/// Sources play at a tenth of the global volume while the fade ratio is above -1, and go
		/// silent at -1, the target the ship move passes to StartFade.
		/// </summary>
		private void EnvSEVolumeUpdate()
		{
			foreach(AudioSource src in audioSourceList_) {
				if (FadeMng.GetInstance().GetFadeRatio() > -1.0f) {
					src.volume = SoundManager.GetVolume() * 0.1f;
				} else {
					src.volume = 0.0f;
				}
			}
		}
		/// <summary>
		/// Hook called from Setup on each frame the town scene exists; empty here.
		/// </summary>
		protected virtual void SetSpotCallback()
		{
		}
		/// <summary>
		/// Shows a tips bubble over the attendant; does nothing if the attendant or its BuBuTips
		/// component is missing.
		/// </summary>
		protected void BuBuTipsMessage(string label, IList<string> presetText = null, int w = 13, int h = 3, bool cursor = true, bool inCamera = true)
		{
			if (myAttendant_) {
				BuBuTips tips = myAttendant_.GetComponent<BuBuTips>();
				if (tips) {
					tips.Message(label, presetText, w, h, cursor, inCamera);
				}
			}
		}
		#endregion

		#region Scenario Management
		/// <summary>
		/// Starts at most one dungeon-clear scenario per call. The chosen dungeon is the first in
		/// the dictionary's enumeration order that is neither a travel nor a personal dungeon, has
		/// no Clear flag yet, and was cleared at least once or has its Test flag.
		/// </summary>
		protected virtual void LaunchScenario()
		{
			if (TownData.Town.Dungeons == null)
				return;

			foreach (KeyValuePair<string, DungeonSizeData> entry in TownData.Town.Dungeons) {
				if (entry.Key.Contains("travel_") || personalDungeonIDs.Contains(entry.Key)) {
					continue;
				}

				string dungeonID = entry.Key;
				// Strips the town prefix to get the short name, e.g. location town_Nappar and
				// dungeon_Nappar_Cave give Cave, so the flags checked are ClearCave and
				// ClearCaveTest.
				string dungeonName = dungeonID.Replace("dungeon_" + TownData.Town.CurrentLocation.Replace("town_", string.Empty) + "_", string.Empty);
				if (EventFlag.Get("Clear" + dungeonName)) {
					continue;
				}

				// Dungeons neither cleared nor flagged are skipped so the next one can be tried.
				if (myPlayerData_.GetDungeonClearTimes(dungeonID) > 0 || EventFlag.Get("Clear" + dungeonName + "Test")) {
					scenarioState_ = "Clear" + dungeonName + " start";
					EventManager.scenario.StartCoroutine(Scenario_DungeonClearCommon(dungeonID, dungeonName));
					return;
				} else {
					continue;
				}
			}
		}
		protected virtual void LaunchScenario_AttendantOnly()
		{
		}
		/// <summary>
		/// Hook called at the top of every Update, before the step is handled; empty here.
		/// </summary>
		protected virtual void EffectUpdate()
		{
		}
		/// <summary>
		/// Marks the scenario as running both globally and locally, which stops Update from
		/// launching another. It replaces any existing message window with a new one on the
		/// attendant.
		/// </summary>
		protected void InitScenario()
		{
			EventManager.ScenarioRunning(true);
			scenarioStart_ = true;

			if (mw_ != null) {
				MessageWindow.Destroy(mw_);
				mw_ = null;
			}
			mw_ = MessageWindow.Create(myAttendant_, EventUty.mwOffsetAttendant, string.Empty);
			myAttendant_.speedMax = 250.0f;
		}
		/// <summary>
		/// Runs the onTermScenario handlers first, so handlers such as EventPresent.Terminate close
		/// their dialogs. It then removes the dialog and message window and returns control to the
		/// town, scroll background and attendant. It expects townScene_, scrollBg_ and myAttendant_
		/// set, as after a successful Setup.
		/// </summary>
		protected void TermScenario()
		{
			if (onTermScenario != null) {
				onTermScenario();
			}
			if (dlg_ != null) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlg_);
				dlg_ = null;
			}

			MessageWindow.Destroy(mw_);
			mw_ = null;

			townScene_.SetForbidTouchObject(false);

			EventManager.SetTownOperate(true);

			scrollBg_.MoveScrollPos(false);
			myAttendant_.AutoAttendant(true);
			AvatarController.ExcludeFrom(false);
			Townsman.ResetAll();

			scenarioStart_ = false;

			EventManager.ScenarioRunning(false);

			Debug.Log("Scenario is finished.");
		}
		/// <summary>
		/// Shows one attendant message with town input blocked, optionally sets and uploads a flag,
		/// then ends the scenario directly.
		/// </summary>
		protected IEnumerator Scenario_Message(string mes, List<string> presetText = null, string flag = "")
		{
			InitScenario();

			EventManager.SetTownOperate(false);
			mw_.Message(mes, presetText);
			while (! mw_.isEnd) {
				yield return null;
			}
			if (flag != string.Empty) {
				EventFlag.Set(flag, true);
				EventFlag.Upload(flag);
			}

			TermScenario();
		}
		/// <summary>
		/// Places the party, waits one second, plays the clear telop, and claims the dungeon bonus
		/// if not yet claimed. It then offers a Facebook share and sets the Clear flag.
		/// </summary>
		private IEnumerator Scenario_DungeonClearCommon(string dungeonID, string dungeonName)
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_" + dungeonName);

			yield return new WaitForSeconds(1.0f);

			EffectTelop.DungeonClear();
			while (! EffectTelop.IsEnd()) {
				yield return null;
			}

			// The handler added to onTermScenario closes the present dialog if the scenario is
			// torn down, for example by OnDisable, before the reply is shown.
			if (! EventPresent.Already("bonus_" + dungeonID)) {
				EventPresent present = new EventPresent("bonus_" + dungeonID);

				// シーンを抜けたらアイテムダイアログを終了しないと残っちゃうので。
				onTermScenario += delegate() {
					present.Terminate();
				};

				while (! present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {TextMng.GetTextObj("MES_" + dungeonID).GetDispText(0)} ));
			while (! dlg_.IsDialogEnd()) {
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear(dungeonID);
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			// This flag keeps LaunchScenario from picking the same dungeon again.
			EventFlag.Set("Clear" + dungeonName, true);
			EventFlag.Upload();

			// Update calls TermScenario on its next scenario-step pass, before its scenarioStart_
			// check.
			requestTermScenario_ = true;
		}
		#endregion

		// ---------------------------------------------------------------- //
		// ship


		protected void StartUseShipConfirmDialog(int cost, TownType ToTown)
		{
			// Without a dialog window nothing happens and step_ stays as it was.
			DialogWindow dlg = townScene_.GetDlgWin();
			if (dlg == null)
				return;

			// if not enough gold
			if (InventoryData.Inventory.Gold < cost) {
				var billingProductList = BillingServiceLocator.GetService().GetProductList();
				if (billingProductList != null && billingProductList.Count > 0) {
					FollowUty.StartBuyGoldConfirmDialog(dlg);
					ChangeStep(Step.STEP_USESHIP_GOLDSHORTTAGE);
				} else {
					solritor.Debug.Warning("EventTown: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
					dlg.ResetDialog ();
				}
			} else {
				DialogWindow.DlgType	type = DialogWindow.DlgType.YesNo;
				string		msg  = "MES_UseShipConfirm";

				// The destination is recorded only when the trip is affordable.
				shipToTown_ = ToTown;
				dlg.SetPresetText(0, cost.ToString());
				dlg.SetPresetText(1, TextMng.GetTextObj("MES_town_" + ToTown.ToString() + "_S").GetDispText(0));
				dlg.SetLayer(0);
				dlg.SetFullWidth(true);
				dlg.StartDialog(type, msg);
				dlg.SetPos(new Vector3(0, -400, 0));
				dlg.SetTailAlign(DialogWindow.TailAlign.Bottom);
				dlg.SetTailDisp(false);
				dlg.SetForefront(true);
				dlg.SetTransparent(false);
				dlg.SetEnterType(DialogWindow.EnterType.Upward);

				ChangeStep(Step.STEP_USESHIP_CONFIRM);
			}
		}

		private void UseShipConfirmDialogResult()
		{
			DialogWindow dlg = townScene_.GetDlgWin();
			if (dlg == null)
				return;

			if (townScene_.GetDlgWin().IsDialogEnd())
			{
				// Proceeds only on Decide, a destination other than the enum's zero value, and a
				// valid player ID; anything else returns to the scenario step.
				if (dlg.GetDialogResult() == DialogWindow.DlgResult.Decide && shipToTown_ != 0 && GameSave.IsPlayerIDValid()) {
					EventManager.SetTownOperate(false);

					TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					seq.SetHomeOperate(false);

					TownDataHelper.TownInfo info = TownDataHelper.SearchTownInfoByTownType(shipToTown_);
					NetRequest			req = NetRequestFactory.BuildUseShipMoveRequest(info.townID);
					req.Block = true;
					// On success, stores the new gold total, starts the fade-out and moves on to
					// fetching the destination's players.
					req.Callback += delegate(IDictionary<string, object> response) {
						if ((response.ContainsKey("gold")) && (response["gold"] != null)) {
							InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
						}

						// フェードアウト
						FadeMng.GetInstance().StartFade(-1.0f, 16);

						ChangeStep(Step.STEP_USESHIP_GET_PLAYERS_IN_TOWN);
					};
					req.ErrorCallback += delegate(IDictionary<string, object> response) {
						ChangeStep(Step.STEP_SCENARIO);
					};
					NetServiceLocator.GetService().SendRequest(req);
					// WAIT keeps Update from re-reading the finished dialog while the request is
					// pending; the callbacks choose the next step.
					ChangeStep(Step.STEP_USESHIP_WAIT);
				}
				else {
					ChangeStep(Step.STEP_SCENARIO);
				}
			}
		}
		/// <summary>
		/// Sends the location change without waiting for its reply and sets CurrentLocation locally
		/// at once, then fetches the new town. step_ returns to the scenario step right away rather
		/// than in the callback.
		/// </summary>
		private void ShipMoveTown()
		{
			// 街変更
			TownDataHelper.TownInfo info = TownDataHelper.SearchTownInfoByTownType(shipToTown_);
			NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildSetLocationRequest(GameSave.PlayerID, info.townID));
			TownData.Town.CurrentLocation = info.townID;

			NetRequest req = NetRequestFactory.BuildGetTownRequest(TownData.Town.CurrentLocation);
			req.Callback += delegate(IDictionary<string, object> response) {
				// Only a non-null town entry triggers the scene switch.
				if ((response.ContainsKey("town")) && (response["town"] != null)) {
					//セーブデータ更新
					townScene_.End();

					TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					seq.ChangeToTown(TownDataHelper.SearchTownInfoByTownType(shipToTown_).townID);	// 街変更した後でないとisEnterが当然出来ず行動不能

					StartPosition.EnterSpot (SpotType.Ship, string.Empty);

                    TownData.Town.SetupTown(response["town"] as IDictionary<string, object>);
					EventManager.SetTownOperate(true);
					((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).SetHomeOperate(true);
				}
			};
			// On failure the screen fades back in and town and home control are restored.
			req.ErrorCallback += delegate(IDictionary<string, object> response) {
				FadeMng.GetInstance().StartFade(0.0f, 16);
				EventManager.SetTownOperate(true);
				((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).SetHomeOperate(true);
			};
			NetServiceLocator.GetService().SendRequest(req);

			ChangeStep(Step.STEP_SCENARIO);
		}
		/// <summary>
		/// Either outcome advances to TOWNMOVE; only a successful reply refreshes town players and
		/// the party.
		/// </summary>
		private void GetPlayersInTown()
		{
			// プレイヤーが全て揃っていない街ならば、request
			TownDataHelper.TownInfo info = TownDataHelper.SearchTownInfoByTownType(shipToTown_);
			NetRequest req = NetRequestFactory.BuildGetPlayersInLocationRequest(GameSave.PlayerID, info.townID);
			req.Block = true;
			req.Callback += delegate(IDictionary<string, object> data) {
				PlayerDataHelper.ParseGetPlayersInLocation(data);
				ProcPartyLeaveCheck();

				ChangeStep(Step.STEP_USESHIP_TOWNMOVE);
			};
			req.ErrorCallback += delegate(IDictionary<string, object> data) {
				ChangeStep(Step.STEP_USESHIP_TOWNMOVE);
			};
			NetServiceLocator.GetService().SendRequest(req);
			ChangeStep(Step.STEP_USESHIP_WAIT);
		}
		private void ProcPartyLeaveCheck()
		{
			if (! GameSave.IsPlayerIDValid()) {
				return;
			}

			// This local shadows the field of the same name, reading the player fresh from
			// PlayerMng.
			PlayerData myPlayerData_ = PlayerMng.GetInstance().MyPlayer;
			List<PlayerData> playerWhoIsInPartyList = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();
			List<PlayerData> restPlayerWhoIsInPartyList = new List<PlayerData>();	// townから返ってきたパーティメンバー
			List<PlayerData> playerWhoIsOutOfPartyList = new List<PlayerData>();		// 返ってこなかったパーティメンバー
			foreach(PlayerData player in playerWhoIsInPartyList) {
				if (myPlayerData_ != null && player.PlayerID == myPlayerData_.PlayerID) {
					continue;
				}
				if (PlayerMng.GetInstance().TownPlayers.ContainsPlayer(player.PlayerID)) {
					restPlayerWhoIsInPartyList.Add(player);

					// remove from Town
					PlayerMng.GetInstance().TownPlayers.DeletePlayer(player);
					// add again, because sorted
					PlayerMng.GetInstance().TownPlayers.AddPlayer(player, false);
				} else {
					playerWhoIsOutOfPartyList.Add(player);
				}
			}

			// update party members
			PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
			PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayerData_, false);
			foreach(PlayerData player in restPlayerWhoIsInPartyList) {
				PlayerMng.GetInstance().PartyPlayers.AddPlayer(player, false);
			}

			// update leave members
			PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();
			foreach(PlayerData player in playerWhoIsOutOfPartyList) {
				PlayerMng.GetInstance().LeavePlayers.AddPlayer(player, false);
			}
		}

		/// <summary>
		/// Runs when the sailor is used; ignored without a sailor or while a dialog selection is
		/// open.
		/// </summary>
		protected virtual void UseShip()
		{
			if (! sailor_) {
				return;
			}
			if (townScene_.IsDialogSelecting()) {
				return;
			}
			sailor_.SetEventMode(true);
			EventManager.SetTownOperate(false);

			// The avatar acts if one exists, otherwise the attendant.
			AvatarController i;
			if (AvatarController.myAvatar) {
				i = myAvatar_;
			} else {
				i = myAttendant_;
			}

			Vector3 localPosDist = i.transform.localPosition - sailor_.transform.localPosition;
			// Within 100 units the character only turns toward the sailor along x. Further away it
			// walks to the point 100 units from the sailor on its own side, e.g. from 300 units
			// away it stops at 100.
			if (localPosDist.sqrMagnitude < 100.0f * 100.0f) {
				i.SetDir(new Vector2(-localPosDist.x, 0.0f));
			} else {
				i.Walk(localPosDist.normalized * 100.0f + sailor_.transform.localPosition);
			}
			sailor_.ac.SetDirToward(i.transform.localPosition);

			EventManager.scenario.StartCoroutine(Scenario_UseShip());
		}
		/// <summary>
		/// Handles three cases. On the first visit it plays the ship tutorial and sets TutoShip. In
		/// attendant-only mode it greets without offering travel. Otherwise it greets and requests
		/// move costs, whose callback opens the town selector and enters TOWN_SELECT.
		/// </summary>
		protected IEnumerator Scenario_UseShip()
		{
			sailor_.mw.SetDisp(true);

			if (! EventFlag.Get("TutoShip")) {
				sailor_.mw.Message("MES_OpenShip");
				while (! sailor_.mw.isEnd) {
					yield return null;
				}

				EventFlag.Set("TutoShip", true);
				EventFlag.Upload();

				EventManager.SetTownOperate(true);
			} else if(townScene_.GetOpeMode() == TownScene.OpeMode.Attendant) {
				sailor_.mw.Message("MES_HelloShip_OnlyAttendant");
				while (! sailor_.mw.isEnd) {
					yield return null;
				}

				EventManager.SetTownOperate(true);
			} else {
				sailor_.mw.Message("MES_HelloShip", null, 0, 0);
				while (! sailor_.mw.isEnd) {
					yield return null;
				}

				NetRequest getShipMoveCostsRequest = NetRequestFactory.BuildGetShipMoveCostsRequest();
				getShipMoveCostsRequest.Block = true;
				getShipMoveCostsRequest.Callback += delegate(IDictionary<string, object> response) { 
					if ((response.ContainsKey("shipMoveCosts")) && (response["shipMoveCosts"] != null)) {
						System.Collections.IDictionary costs = response["shipMoveCosts"] as System.Collections.IDictionary;
						StartUseShipSeletorDialog(costs as IDictionary<string, object>);
						EventManager.SetTownOperate(true);
						ChangeStep(Step.STEP_USESHIP_TOWN_SELECT);
					}
				};
				getShipMoveCostsRequest.ErrorCallback += delegate(IDictionary<string, object> response) {
					EventManager.SetTownOperate(true);
				};
				NetServiceLocator.GetService().SendRequest(getShipMoveCostsRequest);
			}
			// Event mode ends when the coroutine finishes, which in the travel case is before the
			// cost reply arrives.
			sailor_.SetEventMode(false);
		}
		/// <summary>
		/// Builds the selector text and the dialog preset values together, so choice i shows preset
		/// $i. Each reachable town other than the current one adds its name and cost string, with
		/// $0 renumbered, and its name to toTownList_.
		/// </summary>
		protected void StartUseShipSeletorDialog(IDictionary<string, object> costs)
		{
			ShipData.SetupShipMoveCosts(costs);

			string	costStr = TextMng.GetTextObj("MES_UseShip_CostStr").GetDispText(0);

			int i = 0;
			toTownList_.Clear();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (TownData.Town.CurrentLocation != "town_Nappar") {
				// E.g. in town_Canah with only Darban's flag set, Nappar uses $0 and Darban $1,
				// and toTownList_ becomes Nappar, Darban.
				sb.Append(TextMng.GetTextObj("MES_town_Nappar_S").GetDispText(0) + costStr.Replace("$0", "$" + i.ToString()) + " ");
				townScene_.GetDlgWin().SetPresetText(i, ShipData.Ship.ShipMoveCosts[TownType.Nappar].ToString());
				toTownList_.Add("Nappar");
				i++;
			}
			if (EventFlag.Get("WelcomeCanah") && TownData.Town.CurrentLocation != "town_Canah") {
				sb.Append(TextMng.GetTextObj("MES_town_Canah_S").GetDispText(0) + costStr.Replace("$0", "$" + i.ToString()) + " ");
				townScene_.GetDlgWin().SetPresetText(i, ShipData.Ship.ShipMoveCosts[TownType.Canah].ToString());
				toTownList_.Add("Canah");
				i++;
			}
			if (EventFlag.Get("WelcomeDarban") && TownData.Town.CurrentLocation != "town_Darban") {
				sb.Append(TextMng.GetTextObj("MES_town_Darban_S").GetDispText(0) + costStr.Replace("$0", "$" + i.ToString()) + " ");
				townScene_.GetDlgWin().SetPresetText(i, ShipData.Ship.ShipMoveCosts[TownType.Darban].ToString());
				toTownList_.Add("Darban");
				i++;
			}
			if (EventFlag.Get("WelcomeAppeldam") && TownData.Town.CurrentLocation != "town_Appeldam") {
				sb.Append(TextMng.GetTextObj("MES_town_Appeldam_S").GetDispText(0) + costStr.Replace("$0", "$" + i.ToString()) + " ");
				townScene_.GetDlgWin().SetPresetText(i, ShipData.Ship.ShipMoveCosts[TownType.Appeldam].ToString());
				toTownList_.Add("Appeldam");
				i++;
			}
			if (EventFlag.Get("ClearTownOfIcePickled") && TownData.Town.CurrentLocation != "town_Hojhogg") {
				sb.Append(TextMng.GetTextObj("MES_town_Hojhogg_S").GetDispText(0) + costStr.Replace("$0", "$" + i.ToString()) + " ");
				townScene_.GetDlgWin().SetPresetText(i, ShipData.Ship.ShipMoveCosts[TownType.Hojhogg].ToString());
				toTownList_.Add("Hojhogg");
				i++;
			}

			townScene_.StartSelectorDialog("MES_Ship_ChoiceTown", sb.ToString(), sailor_.mw.transform.localPosition, false, true);
		}

		/// <summary>
		/// On Cancel, returns to the scenario step. Otherwise the choice index is mapped through
		/// toTownList_ to a TownType, and its cost from the table loaded by the selector goes to
		/// the confirm dialog.
		/// </summary>
		protected virtual void UseShipTownSelectDialogResult()
		{
			DialogWindow dlg = townScene_.GetDlgWin();
			if (dlg == null)
				return;

			if (dlg.IsDialogEnd()) {
				if (dlg.GetDialogResult() == DialogWindow.DlgResult.Cancel) {
					ChangeStep (Step.STEP_SCENARIO);
				}
				else {
					TownType ToTown = (TownType)System.Enum.Parse(typeof(TownType), toTownList_[dlg.GetDialogResultChoiceIndex()]);
					StartUseShipConfirmDialog(ShipData.Ship.ShipMoveCosts[ToTown], ToTown);
				}
			}
		}

		/// <summary>
		/// Only switches state; the new step acts on the next Update.
		/// </summary>
		protected void ChangeStep(Step nextStep)
		{
			step_ = nextStep;
		}
		protected void ChangeSubStep(int nextSubStep)
		{
			subStep_ = nextSubStep;
		}
	}
}
