/*
 * Drives the world map screen through a per-frame state machine: Update runs the handler for the
 * current State, then pushes display and operate flags to every child object. After Start, control
 * goes Start, Net, LoadData, Load, Enter, then Main, where touches on town spots, the avatar and
 * the town menu open dialogs that lead to Confirm, PostNet, Leave or ReturnToTitle. The
 * background, track, avatar, attendant, dialog window, eyecatch and background auto battle are
 * created in ProcLoad and released in ProcUnload or Term, and each Setup*Disp step null-checks
 * them. State and step are shared fields; ChangeState resets step_ to 0, and network callbacks and
 * coroutines advance them asynchronously.
 */
namespace Pelrania
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;

	public class WorldMapScene
	{
		/// <summary>
		/// Phases of the scene; ProcState dispatches on every value except None and Num, and None
		/// means idle, so IsBusy is false.
		/// </summary>
		private enum State {None, Start, Net, Load, LoadData, Enter, Main, ReturnToTitle, Confirm,
												PostNet, Leave, Unload, End, Num}

		/// <summary>
		/// Consulted after the player confirms a Town spot in the enter dialog; returning false
		/// keeps selectTownID_ and the state unchanged. A null delegate lets every town through.
		/// </summary>
		public delegate bool DecidingTown(string townID);
		/// <summary>
		/// Consulted when a map spot button is decided; returning false resets the button and ends
		/// the touch phase without opening the enter dialog. A null delegate allows every spot.
		/// </summary>
		public delegate bool OnTouchTown(string townID);

		// ----------------------------------------

		private static Vector2 g_attendOfsInTown = new Vector2(50.0f, -25.0f);
		/// <summary>
		/// In the dungeon, the x offset is subtracted when the avatar faces right and added
		/// otherwise, so the attendant trails behind; the y offset flips the same way with vertical
		/// direction.
		/// </summary>
		private static Vector2 g_attendOfsInDungeon = new Vector2(60.0f, 30.0f);
		/// <summary>
		/// Added to the avatar's world position before it is projected to screen space as the
		/// eyecatch peephole centre.
		/// </summary>
		private static Vector2 g_eyecatchOfs = new Vector2(0.0f, 20.0f);

		/// <summary>
		/// Avatar and attendant are scaled equally in x and y, with z kept at 1.
		/// </summary>
		private const float AVATAR_SCALE_STD = 0.375f;
		private const float ATTENDANT_SCALE_STD = 0.375f;
		/// <summary>
		/// Fractions of the track reserved before the first battle and after the last, so battle
		/// positions are spread over the middle 0.7 of the track.
		/// </summary>
		private const float AVATAR_TRACK_MARGIN_RATIO_PRE = 0.15f;
		private const float AVATAR_TRACK_MARGIN_RATIO_POST = 0.15f;
		/// <summary>
		/// Frames per full track UV cycle; also the exclusive upper bound of the random animation
		/// start offset for the avatar and attendant.
		/// </summary>
		private const int TRACK_SCROLL_TIME = 60;
		private const int PEEPHOLE_SCROLL_TIME = 300;

		/// <summary>
		/// step_ is the sub-step inside the current state; ChangeState always resets it to 0,
		/// ChangeStep only moves it.
		/// </summary>
		private State state_;
		private int step_;
		private bool isDisp_;
		private bool isOperate_;
		private bool isForbidOperate_;
		private WorldMapBg bg_;
		private WorldMapTrack track_;
		/// <summary>
		/// Frame counter in [0, TRACK_SCROLL_TIME) that drives the track's vertical UV offset.
		/// </summary>
		private int trackCount_;
		private AvatarModel model_;
		/// <summary>
		/// Last animation started on the avatar, compared each frame so StartAnim runs only when
		/// the wanted animation changes.
		/// </summary>
		private BattleModel.AnimType curAnimType_;
		private AttendantModel attendModel_;
		private AttendantModel.AnimType curAttendAnimType_;
		private DialogWindow dlgWin_;
		private bool isDlgSelecting_;
		/// <summary>
		/// When set with isDlgSelecting_, the dialog stays operable while info panels are open and
		/// the background, avatar and attendant stop taking input.
		/// </summary>
		private bool isDlgModal_;
		private int dlgAtariIndex_;
		private string selectTownID_;
		private string selectDungeonID_;
		private BattleEyecatch eyecatch_;
		/// <summary>
		/// Gates the eyecatch display; set only when the scene starts while a dungeon is loaded.
		/// </summary>
		private bool isEyecatchViewing_;
		private BattleScene autoBattle_;
		/// <summary>
		/// True while StartAutoBattle_coroutine runs; it stops UpdateAutoBattle from starting a
		/// second run and holds ProcLeave and ProcReturnToTitle until the run ends.
		/// </summary>
		private bool isAutoBattleCalcing_;
		private bool isInDungeon_;
		/// <summary>
		/// Scene root fetched in ProcStart; avatar and attendant roots are parented to it, and it
		/// is activated or deactivated from isDisp_ every frame.
		/// </summary>
		private GameObject objectWorld_;

		/// <summary>
		/// Both hooks may be left null, in which case every touched spot and every decided town is
		/// accepted.
		/// </summary>
		public OnTouchTown onTouchTown = null;
		public DecidingTown decidingTown = null;

		public WorldMapScene()
		{
		}

		/// <summary>
		/// State processing runs before the display pass, so changes made by a handler this frame
		/// are already applied to the children in the same frame.
		/// </summary>
		public void Update()
		{
			ProcState();
			SetupDisp();
		}

		/// <summary>
		/// Resets every flag and drops object references without destroying them; the final
		/// SetupDisp applies the cleared flags at once.
		/// </summary>
		public void Init()
		{
			bg_ = null;
			track_ = null;
			model_ = null;
			dlgWin_ = null;
			autoBattle_ = null;
			ChangeState(State.None);
			SetUIEnable(false);
			SetDisp(false);
			SetOperate(false);
			SetForbidOperate(false);
			SetDialogSelecting(false);
			SetDialogSelectingAtariIndex(0);
			selectTownID_ = null;
			selectDungeonID_ = null;
			SetEyecatchViewing(false);
			SetAutoBattleCalculating(false);
			SetInDungeon(false);
			SetupDisp();
		}

		/// <summary>
		/// Full teardown: stops BGM, ends the running event and destroys every child, including the
		/// dialog window that ProcUnload leaves for ProcEnd.
		/// </summary>
		public void Term()
		{
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			current.PlayBGM(false);
			EventManager.EndEvent();
			DestroyAutoBattle();
			DestroyAttendant();
			DestroyParty();
			DestroyTrack();
			DestroyBg();
			DestroyEyecatch();
			DestroyDialogWindow();
		}

		public void SetUIEnable(bool isUIEnable)
		{
		}

		/// <summary>
		/// Stores the flag and forwards it to whichever children exist; children created later pick
		/// it up from isDisp_ in SetupDisp.
		/// </summary>
		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if(bg_ != null)
				bg_.SetDisp(isDisp_, isImmediately);
			if(track_ != null)
				track_.SetDisp(isDisp_, isImmediately);
			if(model_ != null)
				model_.SetDisp(isDisp_, isImmediately);
			if(attendModel_ != null)
				attendModel_.SetDisp(isDisp_, isImmediately);
			if(dlgWin_ != null)
				dlgWin_.SetDisp(isDisp_, isImmediately);
			// The eyecatch is shown only when the scene is displayed and the eyecatch is marked
			// viewing, for example visible scene plus viewing false gives hidden.
			if(eyecatch_ != null)
				eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing(), isImmediately);
		}

		/// <summary>
		/// The background takes input only when the scene is operable, not forbidden, no dialog is
		/// operating, no menu or info panel is active and no modal selection is pending; the same
		/// test is repeated every frame in SetupBgDisp.
		/// </summary>
		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
			if(bg_ != null){
				bg_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating()
							&& !IsMenuOperating() && !IsAnyInfoViewing() && !IsDialogSelectingModal());
				// Spot buttons on the map are disabled while in a dungeon.
				bg_.SetAtariOperateAll(!IsInDungeon());
			}
		}

		public void SetForbidOperate(bool isForbidOperate)
		{
			isForbidOperate_ = isForbidOperate;
		}

		/// <summary>
		/// Routes navigation bar buttons into the town sub-scene; BACK steps back exactly one level
		/// of whichever panel or follow process is active.
		/// </summary>
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			TownSubScene townSub = current.GetTownSubScene();
			if(id == HomeNaviBar.BTN_ID.BACK){
				// During Main, BACK first cancels a running follow process and clears the modal
				// selection it opened, before any panel is considered.
				if(state_ == State.Main && townSub.IsFollowProcess()){
					townSub.CancelFollowProcess();
					SetDialogSelecting(false);
				}
				else if(townSub.IsPartyListViewing()){
					// Party list levels: closing at the top list, returning to the list from
					// consumables, to snapshot from equipment, and to the stored previous state
					// from snapshot or item detail.
					if(townSub.IsPartyListPartyListViewing())
						townSub.SetPartyListViewing(false);
					else if(townSub.IsPartyListConsumableViewing())
						townSub.SetPartyListNextState(TownSubScene.PartyListState.PartyList);
					else if(townSub.IsPartyListSnapshotViewing()){
						// From a ranking detail opened inside a snapshot, BACK returns to the
						// snapshot rather than leaving it.
						if(townSub.IsRankingDetailViewing())
							townSub.SetSnapshotNextState(TownSubScene.SnapshotState.Snapshot);
						else
							townSub.SetPartyListNextState(townSub.GetPartyListPrevStateForSnapshot());
					}
					else if(townSub.IsPartyListEquipmentViewing())
						townSub.SetPartyListNextState(TownSubScene.PartyListState.Snapshot);
					else if(townSub.IsPartyListItemDetailViewing())
						townSub.SetPartyListNextState(townSub.GetPartyListPrevStateForItemDetail());
				}
				else if(townSub.IsFloorListViewing()){
					// Floor list levels: the quest select level closes the panel, quest detail
					// goes back to quest select, item detail goes back to its stored previous
					// state.
					if(townSub.IsFloorListQuestSelectViewing())
						townSub.SetFloorListViewing(false);
					else if(townSub.IsFloorListQuestDetailViewing())
						townSub.SetFloorListNextState(TownSubScene.FloorListState.QuestSelect);
					else if(townSub.IsFloorListItemDetailViewing())
						townSub.SetFloorListNextState(townSub.GetFloorListPrevStateForItemDetail());
				}
			}
			else if(id == HomeNaviBar.BTN_ID.PARTY){
				// Opens the party list at its top level with current and next state aligned, so no
				// transition is pending on open.
				townSub.SetupPartyListList();
				townSub.SetPartyListOperate(true);
				townSub.SetPartyListViewing(true);
				townSub.SetPartyListState(TownSubScene.PartyListState.PartyList);
				townSub.SetPartyListNextState(TownSubScene.PartyListState.PartyList);
				// Consumables and equipment can be changed only outside a dungeon.
				townSub.SetPartyListConsumableSettable(!IsInDungeon());
				townSub.SetSnapshotEquipChangable(!IsInDungeon());
			}
			else if(id == HomeNaviBar.BTN_ID.FOLLOW){
				// Starts following only from Main and only once; the modal selection keeps map
				// input off and the shared dialog window is handed to the sub-scene.
				if(state_ == State.Main && !townSub.IsFollowProcess()){
					SetDialogSelecting(true, true);
					townSub.SetDialogWindow(dlgWin_);
					townSub.StartFollowProcess();
				}
			}
		}

		/// <summary>
		/// Re-applies the current player's equipment to the avatar; nothing happens if either the
		/// avatar or the player is missing.
		/// </summary>
		public void DoRefreshAvatarModel()
		{
			PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
			if(model_ != null && myPlayer != null)
				model_.RefreshEquipment(myPlayer, null);
		}

		/// <summary>
		/// After the avatar's hierarchy changes, its visibility is re-applied immediately and the
		/// changed flag is cleared so this runs once per change.
		/// </summary>
		public void ObserveAvatarModel()
		{
			if(model_ != null && model_.IsHierarchyChanged()){
				model_.SetDisp(isDisp_, true);
				model_.SetHierarchyChanged(false);
			}
		}

		/// <summary>
		/// The command layer counts as viewing only in Main.
		/// </summary>
		public bool IsCommandViewing()
		{
			return state_ == State.Main;
		}

		private void SetEyecatchViewing(bool isEyecatchViewing)
		{
			isEyecatchViewing_ = isEyecatchViewing;
		}

		private bool IsEyecatchViewing()
		{
			return isEyecatchViewing_;
		}

		private void SetAutoBattleCalculating(bool isAutoBattleCalcing)
		{
			isAutoBattleCalcing_ = isAutoBattleCalcing;
		}

		private bool IsAutoBattleCalculating()
		{
			return isAutoBattleCalcing_;
		}

		private void SetInDungeon(bool isInDungeon)
		{
			isInDungeon_ = isInDungeon;
		}

		public bool IsInDungeon()
		{
			return isInDungeon_;
		}

		public bool IsMenuOperating()
		{
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			TownSubScene townSub = current.GetTownSubScene();
			return townSub.IsMenuOperating();
		}

		public bool IsAnyInfoViewing()
		{
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			TownSubScene townSub = current.GetTownSubScene();
			return townSub.IsPartyListViewing() || townSub.IsFloorListViewing();
		}

		private void SetDialogSelecting(bool isDlgSelecting, bool isDlgModal = false)
		{
			isDlgSelecting_ = isDlgSelecting;
			isDlgModal_ = isDlgModal;
		}

		private bool IsDialogSelecting()
		{
			return isDlgSelecting_;
		}

		/// <summary>
		/// Modal requires both flags, so clearing selection with SetDialogSelecting(false) also
		/// ends modality.
		/// </summary>
		private bool IsDialogSelectingModal()
		{
			return isDlgSelecting_ && isDlgModal_;
		}

		private void SetDialogSelectingAtariIndex(int atariIndex)
		{
			dlgAtariIndex_ = atariIndex;
		}

		private int GetDialogSelectingAtariIndex()
		{
			return dlgAtariIndex_;
		}

		/// <summary>
		/// Spends a pending party list decision every frame even while panels are open; map touches
		/// are processed only when no party or floor list is showing.
		/// </summary>
		private void ProcOperate()
		{
			if(!isForbidOperate_){
				ProcTouchOperateAnytime();
				if(!IsAnyInfoViewing())
					ProcTouchOperate();
			}
		}

		/// <summary>
		/// Clears the party list decide flag so a decision is not left pending; nothing else is
		/// done with it here.
		/// </summary>
		private void ProcTouchOperateAnytime()
		{
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			TownSubScene townSub = current.GetTownSubScene();
			if(townSub.IsPartyListDecide()){
				townSub.SetPartyListDecide(false);
			}
		}

		/// <summary>
		/// Handles one frame of map input as a chain of phases; once a phase sets isNextPhase, the
		/// later phases skip. Order: spot buttons, avatar tap, dialog outcome, town menu decision,
		/// then any leftover decide on the scroll background. Each handled phase clears the scroll
		/// and pinch done flags so a gesture is consumed once.
		/// </summary>
		private void ProcTouchOperate()
		{
			ScrollBg scrollBg = GetScrollBg();
			if(scrollBg == null)
				return;
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			TownSubScene townSub = current.GetTownSubScene();
			bool isNextPhase = false;
			// True when a scroll or pinch finished this frame; used to discard an avatar tap that
			// was really the end of a drag.
			bool isScrollewn = scrollBg.IsScrollDone() || scrollBg.IsPinchDone();
			if(bg_ != null){
				int atariNum = bg_.GetAtariNum();
				for(int i = 0; i < atariNum; i++){
					if(bg_.GetAtari(i).IsButtonDecide()){
						bg_.GetAtari(i).ResetButton();
						// Each decided button is reset first, so a rejected touch is not seen
						// again next frame.
						if(onTouchTown == null || onTouchTown(bg_.GetAtari(i).GetSpotName()))
						{
							// A spot missing from TownDataHelper.TownList is skipped before the
							// scroll flags are cleared, so on its own it does not end the phase.
							if (TownDataHelper.TownList.Contains(bg_.GetAtari(i).GetSpotName())!=true)
								continue;
							SoundManager.Play("KET01");
							SetDialogSelecting(true);
							SetDialogSelectingAtariIndex(i);
							StartEnterSpotDialog(i);
						}
						// Reached also when onTouchTown rejects the spot, so a rejected touch
						// still consumes the gesture.
						scrollBg.SetScrollDone(false);
						scrollBg.SetPinchDone(false);
						isNextPhase = true;
					}
				}
			}
			if(isNextPhase){
			}
			else{
				// Avatar tap, checked only when no spot button was decided.
				if(model_ != null){
					AvatarAtari atari = model_.GetAtari();
					// A drag or pinch that ends on the avatar resets its button, so the tap check
					// below fails.
					if(isScrollewn)
						atari.ResetButton();
					if(atari.IsButtonDecide()){
						atari.ResetButton();
						SoundManager.Play("KET01");
						if(!IsAutoBattleCalculating()){
							// The return dialog opens unless the current battle is both within the
							// auto pilot range and overdue, and never while the background battle
							// is being calculated; the gesture is consumed either way.
							if(!DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot() || !DungeonMng.GetInstance().IsCurrentBattleOverdue()){
								SetDialogSelecting(true);
								StartReturnDungeonDialog();
							}
						}
						scrollBg.SetScrollDone(false);
						scrollBg.SetPinchDone(false);
						scrollBg.SetDecide(false);
						isNextPhase = true;
					}
				}
			}
			if(isNextPhase){
			}
			else{
				// Resolves a finished non-modal dialog; modal ones such as the travel confirmation
				// are resolved in their own state.
				if(IsDialogSelecting()){
					if(dlgWin_.IsDialogEnd()){
						// A decided enter dialog on a Town spot goes to Confirm when it means
						// travel to another town and straight to Leave when it is the current
						// town; other spot types and cancel do nothing.
						if(dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_EnterSpot){
							if(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide){
								DialogTownEnterSpotParam param = (DialogTownEnterSpotParam)dlgWin_.GetDialogParam();
								SpotType spotType = param.spotType;
								if(
									spotType == SpotType.Town
								){
									// The chosen town is stored before the state change because
									// ProcConfirm and ProcLeave read selectTownID_.
									if(decidingTown == null || decidingTown(param.spotName)){
										selectTownID_ = param.spotName;
										if(param.isTravel){
											ChangeState(State.Confirm);
										}
										else{
											ChangeState(State.Leave);
										}
									}
								}
							}
							else{
								//is cancel
							}
						}
						else if(dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_ReturnDungeon){
							// Any end of the return dialog, whatever its result, moves to PostNet,
							// which goes straight to Leave when in a dungeon.
							ChangeState(State.PostNet);
						}
						SetDialogSelecting(false);
						isNextPhase = true;
					}
					// Touching, scrolling or pinching the map while a dialog is open cancels it;
					// this can follow the end check above in the same frame.
					if(scrollBg.IsTouching() || scrollBg.IsScrolling() || scrollBg.IsPinching()){
						dlgWin_.CancelDialog();
						SetDialogSelecting(false);
						isNextPhase = true;
					}
				}
			}
			if(isNextPhase){
			}
			else{
				// Town menu: ATTENDANT starts the attendant's situational message when its tips
				// component exists; QUEST opens the floor list at quest select with matching
				// current and next state.
				if(townSub.IsMenuDecide()){
					townSub.ResetMenuDecide();
					TownMenu.BTN_ID id = townSub.GetMenuResultButtonID();
					switch(id){
					case TownMenu.BTN_ID.ATTENDANT:
						{
							BuBuTips buBuTips = GetAttendantBuBuTips();
							if(buBuTips != null)
							{
								buBuTips.StartSituationalMessage();
							}
						}
						break;
					case TownMenu.BTN_ID.QUEST:
						townSub.SetupFloorListQuest(false);
						townSub.SetFloorListState(TownSubScene.FloorListState.QuestSelect);
						townSub.SetFloorListNextState(TownSubScene.FloorListState.QuestSelect);
						townSub.SetFloorListOperate(true);
						townSub.SetFloorListViewing(true);
						break;
					}
					scrollBg.SetScrollDone(false);
					scrollBg.SetPinchDone(false);
					scrollBg.SetDecide(false);
					isNextPhase = true;
				}
			}
			if(isNextPhase){
			}
			else{
				// A decide on empty background is only consumed here, so it cannot fire later.
				if(scrollBg.IsDecide()){
					scrollBg.SetScrollDone(false);
					scrollBg.SetPinchDone(false);
					scrollBg.SetDecide(false);
					isNextPhase = true;
				}
			}
		}

		/// <summary>
		/// Per-frame display pass; each Setup step tolerates its child being null, so it is safe in
		/// any state.
		/// </summary>
		private void SetupDisp()
		{
			if(objectWorld_ != null)
				objectWorld_.SetActive(isDisp_);
			SetupBgDisp();
			SetupTrackDisp();
			SetupPartyDisp();
			SetupAttendantDisp();
			SetupDialogWindowDisp();
			SetupEyecatchDisp();
			SetupMenuDisp();
		}

		/// <summary>
		/// Any previous background is destroyed first, so calling this twice leaves one instance.
		/// </summary>
		private void CreateBg()
		{
			DestroyBg();
			bg_ = new WorldMapBg();
			solritor.Debug.Assert(bg_ != null);
			// Registers the new scroll background with WorldController.
			WorldController.SetScrollBg(bg_.GetScrollBg());
		}

		private void DestroyBg()
		{
			if(bg_ != null){
				bg_.PreDestroy();
				bg_ = null;
			}
		}

		/// <summary>
		/// Re-evaluates the same input gate as SetOperate every frame and ticks the background.
		/// </summary>
		private void SetupBgDisp()
		{
			if(bg_ != null){
				bg_.SetDisp(isDisp_);
				bg_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating()
							&& !IsMenuOperating() && !IsAnyInfoViewing() && !IsDialogSelectingModal());
				bg_.SetAtariOperateAll(!IsInDungeon());
				bg_.Update();
			}
		}

		/// <summary>
		/// The dungeon ID is applied only when in a dungeon; the UV offset and counter restart at
		/// zero.
		/// </summary>
		private void CreateTrack()
		{
			DestroyTrack();
			track_ = new WorldMapTrack(null);
			solritor.Debug.Assert(track_ != null);
			if(IsInDungeon())
				track_.SetDungeonID(DungeonMng.GetInstance().GetDungeonID());
			track_.SetUVOffset(Vector2.zero);
			trackCount_ = 0;
		}

		private void DestroyTrack()
		{
			if(track_ != null){
				track_.PreDestroy();
				track_ = null;
			}
		}

		/// <summary>
		/// The track scrolls only while a dungeon run is unfinished, and is visible only in a
		/// dungeon; outside a dungeon the counter stays frozen.
		/// </summary>
		private void SetupTrackDisp()
		{
			if(track_ != null){
				if(IsInDungeon() && !DungeonMng.GetInstance().IsFinish()){
					trackCount_ ++;
					if(trackCount_ >= TRACK_SCROLL_TIME)
						trackCount_ = 0;
				}
				// Example: trackCount_ 30 gives t 0.5 and a vertical UV offset of 0.5; at 60 the
				// counter wraps to 0.
				float t = ((float)trackCount_) / TRACK_SCROLL_TIME;
				track_.SetDisp(isDisp_ && IsInDungeon());
				track_.SetUVOffset(new Vector2(0.0f, 1.0f*t));
				track_.Update();
			}
		}

		/// <summary>
		/// Places the avatar at the current town spot first; the track placement then overrides it
		/// only when in a dungeon. The track must exist before this runs.
		/// </summary>
		private void CreateParty()
		{
			DestroyParty();
			PlayerData player = PlayerMng.GetInstance().MyPlayer;
			if(player != null)
				CreateSingleAvatar(player, true);
			SetupPartyPosByCurrentLocation();
			SetupPartyPosByTrack();
		}

		/// <summary>
		/// Builds the player's avatar in its wait animation, parents it under the scene root with a
		/// disabled AvatarController tagged MyAvatar, and applies the standard scale facing left.
		/// </summary>
		private void CreateSingleAvatar(PlayerData player, bool isApplyFaceDataToModel)
		{
			model_ = new AvatarModel(player, null);
			solritor.Debug.Assert(model_ != null);
			if(isApplyFaceDataToModel)
				model_.SetFaceData(player.FaceData);
			curAnimType_ = BattleModel.AnimType.Wait;
			model_.StartAnim(curAnimType_);
			// Starts the animation at a random frame from 0 to 59, so the wait loop does not begin
			// in the same phase every time.
			model_.GetSprite().TickAnim(UnityEngine.Random.Range(0, TRACK_SCROLL_TIME), false);
			model_.AddAtari(null);
			GameObject root = model_.GetGameObject();
			// The controller is added only when both roots exist; otherwise the avatar stays
			// unparented.
			if(root != null && objectWorld_ != null){
				root.transform.parent = objectWorld_.transform;
				AvatarController controller = root.AddComponent<AvatarController>();
				controller.SetAvatarModel(model_);
				controller.playerID = player.PlayerID;
				controller.SetTag("MyAvatar");
				controller.enabled = false;
			}
			model_.SetPos(Vector3.zero);
			model_.SetDir(new Vector3(-1,0,0));
			model_.SetScale(new Vector3(AVATAR_SCALE_STD, AVATAR_SCALE_STD, 1));
		}

		private void DestroyParty()
		{
			if(model_ != null){
				model_.PreDestroy();
				model_ = null;
			}
		}

		/// <summary>
		/// Per frame: repositions on the track, picks the dungeon animation, and gates input.
		/// </summary>
		private void SetupPartyDisp()
		{
			if(model_ != null){
				SetupPartyPosByTrack();
				if(IsInDungeon()){
					BattleModel.AnimType animType;
					// In a dungeon: finished and won shows Wait, finished and lost shows Down,
					// still running shows Run; outside a dungeon the animation is left as is.
					if(DungeonMng.GetInstance().IsFinish()){
					if(DungeonMng.GetInstance().IsWin())
							animType = BattleModel.AnimType.Wait;
						else
							animType = BattleModel.AnimType.Down;
					}
					else
						animType = BattleModel.AnimType.Run;
					if(animType != curAnimType_){
						model_.StartAnim(animType);
						curAnimType_ = animType;
					}
				}
				model_.SetDisp(isDisp_);
				// The avatar takes taps only in Main and only in a dungeon, which is where
				// ProcTouchOperate offers the return dialog.
				model_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating()
							&& !IsAnyInfoViewing() && !IsDialogSelectingModal() && IsInDungeon() && state_ == State.Main);
				model_.Update();
			}
		}

		/// <summary>
		/// Town placement always faces left.
		/// </summary>
		private void SetupPartyPosByCurrentLocation()
		{
			if(model_ == null)
				return;
			model_.SetPos(GetPosByCurrentLocation());
			model_.SetDir(new Vector3(-1, 0, 0));
		}

		private void SetupPartyPosByTrack()
		{
			if(model_ == null)
				return;
			if(IsInDungeon()){
				bool isDirRight;
				bool isDirUp;
				model_.SetPos(GetPosByTrack(out isDirRight, out isDirUp));
				model_.SetDir(new Vector3(isDirRight? 1 : -1, 0, 0));
			}
		}

		/// <summary>
		/// Finds the spot whose name matches the current location; with no match, spot 0 is used,
		/// and with no spots at all the origin is returned.
		/// </summary>
		private Vector3 GetPosByCurrentLocation()
		{
			Vector3 pos = Vector3.zero;
			if(bg_ != null && bg_.GetAtariNum() > 0){
				int num = bg_.GetAtariNum();
				int i;
				int atariIndex = 0;
				for(i = 0; i < num; i ++){
					string spotName = bg_.GetAtari(i).GetSpotName();
					if(spotName == TownData.Town.CurrentLocation){
						atariIndex = i;
						break;
					}
				}
				Vector2 atariPos = bg_.GetAtariWorldPos(atariIndex);
				pos.x = atariPos.x;
				pos.y = atariPos.y;
				// Depth grows with y, for example y 200 gives z -9 and y -200 gives z -11, keeping
				// sprites ordered by height.
				pos.z = -10 + atariPos.y * 0.005f;
			}
			return pos;
        }

		/// <summary>
		/// Positions the party between the track points of the current and next battle and reports
		/// the travel direction from the current point toward the next.
		/// </summary>
		private Vector3 GetPosByTrack(out bool isDirRight, out bool isDirUp)
		{
			Vector3 pos = Vector3.zero;
			isDirRight = false;
			isDirUp = false;
			if(IsInDungeon() && track_ != null){
				float preRatio = 0.0f;
				float postRatio = 1.0f;
				// A won, finished run parks the party at 0.85 facing toward the end at 1.0.
				if(DungeonMng.GetInstance().IsFinish() && DungeonMng.GetInstance().IsWin()){
					preRatio = 1.0f - AVATAR_TRACK_MARGIN_RATIO_POST;
					postRatio = 1.0f;
				}
				else{
					int battleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
					int battleNum = DungeonMng.GetInstance().GetBattleNum();
					// Example with 4 battles at index 1: pre is 0.15 + 0.7 * 1 / 4 = 0.325. A
					// single battle gives 0.15; an index at or past the count gives 0.85.
					if(battleNum <= 1)
						preRatio = AVATAR_TRACK_MARGIN_RATIO_PRE;
					else if(battleIndex >= battleNum)
						preRatio = 1.0f - AVATAR_TRACK_MARGIN_RATIO_POST;
					else
						preRatio = AVATAR_TRACK_MARGIN_RATIO_PRE + (1.0f - AVATAR_TRACK_MARGIN_RATIO_PRE - AVATAR_TRACK_MARGIN_RATIO_POST)*battleIndex/battleNum;
					// Same formula for the next battle: index 2 of 4 gives 0.5; a single battle
					// aims at 1.0, and the last battle aims at 0.85.
					int nextBattleIndex = battleIndex + 1;
					if(battleNum <= 1)
						postRatio = 1.0f;
					else if(nextBattleIndex >= battleNum)
						postRatio = 1.0f - AVATAR_TRACK_MARGIN_RATIO_POST;
					else
						postRatio = AVATAR_TRACK_MARGIN_RATIO_PRE + (1.0f - AVATAR_TRACK_MARGIN_RATIO_PRE - AVATAR_TRACK_MARGIN_RATIO_POST)*nextBattleIndex/battleNum;
				}
				Vector3 prePos = track_.GetTrackPosByArriveRatio(preRatio);
				Vector3 postPos = track_.GetTrackPosByArriveRatio(postRatio);
				pos.x = prePos.x;
				pos.y = prePos.y;
				pos.z = -10 + prePos.y * 0.005f;
				// Directions compare only the next point with the current one; equal coordinates
				// count as left and down.
				isDirRight = postPos.x > prePos.x;
				isDirUp = postPos.y > prePos.y;
			}
			return pos;
        }

		/// <summary>
		/// Town placement first, then track placement when in a dungeon, as for the party.
		/// </summary>
		private void CreateAttendant()
		{
			DestroyAttendant();
			CreateSingleAttendant();
			SetupAttendantPosByCurrentLocation();
			SetupAttendantPosByTrack();
		}

		/// <summary>
		/// Builds the attendant in its wait animation under the scene root with a disabled
		/// controller tagged MyAttendant and a BuBuWorldMapTips component on the "root" object.
		/// </summary>
		private void CreateSingleAttendant()
		{
			attendModel_ = new AttendantModel(string.Empty);
			solritor.Debug.Assert(attendModel_ != null);
			curAttendAnimType_ = AttendantModel.AnimType.Wait;
			attendModel_.StartAnim(curAttendAnimType_);
			attendModel_.GetSprite().TickAnim(UnityEngine.Random.Range(0, TRACK_SCROLL_TIME), false);
			attendModel_.AddAtari(null);
			// GetAttendantBuBuTips later looks up the same "root" object to reach the tips
			// component added here.
			GameObject root = attendModel_.GetSprite().FindGameObject("root");
			if(root != null && objectWorld_ != null){
				root.transform.parent = objectWorld_.transform;
				AvatarController controller = root.AddComponent<AvatarController>();
				controller.SetAvatarModel(attendModel_);
				controller.SetTag("MyAttendant");
				controller.enabled = false;
				root.AddComponent<BuBuWorldMapTips>();
			}
			attendModel_.SetPos(Vector3.zero);
			attendModel_.SetDir(new Vector3(-1,0,0));
			attendModel_.SetScale(new Vector3(ATTENDANT_SCALE_STD, ATTENDANT_SCALE_STD, 1));
		}

		private void DestroyAttendant()
		{
			if(attendModel_ != null){
				attendModel_.PreDestroy();
				attendModel_ = null;
			}
		}

		/// <summary>
		/// Dungeon animation is Wait once the run is finished and Run otherwise; the attendant
		/// takes input only in Main, in or out of a dungeon.
		/// </summary>
		private void SetupAttendantDisp()
		{
			if(attendModel_ != null){
				SetupAttendantPosByTrack();
				if(IsInDungeon()){
					AttendantModel.AnimType animType;
					// Unlike the avatar, the attendant has no Down animation for a lost run.
					if(DungeonMng.GetInstance().IsFinish())
						animType = AttendantModel.AnimType.Wait;
					else
						animType = AttendantModel.AnimType.Run;
					if(animType != curAttendAnimType_){
						attendModel_.StartAnim(animType);
						curAttendAnimType_ = animType;
					}
				}
				attendModel_.SetDisp(isDisp_);
				attendModel_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating()
							&& !IsAnyInfoViewing() && !IsDialogSelectingModal() && state_ == State.Main);
				attendModel_.Update();
			}
		}

		/// <summary>
		/// Example: a spot at (100, 200) puts the attendant at (150, 175) with z -9.125.
		/// </summary>
		private void SetupAttendantPosByCurrentLocation()
		{
			if(attendModel_ == null)
				return;
			Vector3 pos = GetPosByCurrentLocation();
			pos.x += g_attendOfsInTown.x;
			pos.y += g_attendOfsInTown.y;
			pos.z = -10 + pos.y * 0.005f;
			attendModel_.SetPos(pos);
			attendModel_.SetDir(new Vector3(-1, 0, 0));
		}

		/// <summary>
		/// Follows the avatar's track position with offsets that flip with direction; depth is
		/// recomputed after the offset.
		/// </summary>
		private void SetupAttendantPosByTrack()
		{
			if(attendModel_ == null)
				return;
			if(IsInDungeon()){
				bool isDirRight;
				bool isDirUp;
				Vector3 pos = GetPosByTrack(out isDirRight, out isDirUp);
				// Example: track point (0, 0) moving right and up gives (-60, -30); moving left
				// and down gives (60, 30).
				pos.x += isDirRight? -g_attendOfsInDungeon.x : g_attendOfsInDungeon.x;
				pos.y += isDirUp? -g_attendOfsInDungeon.y : g_attendOfsInDungeon.y;
				pos.z = -10 + pos.y * 0.005f;
				attendModel_.SetPos(pos);
				attendModel_.SetDir(new Vector3(isDirRight? 1 : -1, 0, 0));
			}
		}

		/// <summary>
		/// Returns null when there is no attendant, no "root" object, or no BuBuTips component on
		/// it.
		/// </summary>
		private BuBuTips GetAttendantBuBuTips()
		{
			BuBuTips buBuTips = null;
			if(attendModel_ != null){
				GameObject objectBuBuTips = attendModel_.GetSprite().FindGameObject("root");
				if(objectBuBuTips != null)
					buBuTips = objectBuBuTips.GetComponent<BuBuTips>();
			}
			return buBuTips;
		}

		private void CreateDialogWindow()
		{
			DestroyDialogWindow();
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow();
			solritor.Debug.Assert(dlgWin_ != null);
		}

		private void DestroyDialogWindow()
		{
			if(dlgWin_ != null){
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}

		/// <summary>
		/// Pushes visibility, operability, pinch-based scale and the sub-scene's conceal flag to
		/// the dialog window each frame.
		/// </summary>
		private void SetupDialogWindowDisp()
		{
			if(dlgWin_ != null){
				dlgWin_.SetDisp(isDisp_);
				// A modal selection stays operable while party or floor panels are open; other
				// dialogs lose input while a panel shows.
				if(IsDialogSelecting() && IsDialogSelectingModal())
					dlgWin_.SetOperate(isOperate_ && !isForbidOperate_);
				else
					dlgWin_.SetOperate(isOperate_ && !isForbidOperate_ && !IsAnyInfoViewing());
				float scale = CalcDialogWindowScaleRatio();
				dlgWin_.SetScale(new Vector3(scale, scale, 1));
				TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
				TownSubScene townSub = current.GetTownSubScene();
				dlgWin_.SetConceal(townSub != null? townSub.IsDialogWindowConceal() : false);
			}
		}

		private bool IsDialogWindowOperating()
		{
			return DialogWindowMng.GetInstance().IsOperating();
		}

		/// <summary>
		/// Dialogs on layer 8, the one set by the spot and return dialogs, follow the map pinch;
		/// others keep scale 1.
		/// </summary>
		private float CalcDialogWindowScaleRatio()
		{
			// Example: pinch ratio 0.8 in Main is multiplied by GameConst.scaleByScreenInch;
			// outside Main it stays 0.8, and without a scroll background it falls back to 1.
			if(dlgWin_.GetLayer() == 8){
				ScrollBg scrollBg = GetScrollBg();
				if(scrollBg != null){
					float ratio = scrollBg.GetPinchRatio();
					if(state_ == State.Main)
						ratio *= GameConst.scaleByScreenInch;
					return ratio;
				}
			}
			return 1.0f;
		}

		/// <summary>
		/// The background type defaults to Canah_SandDunes; in a dungeon it is looked up from
		/// selectDungeonID_, which ProcNet sets before ProcLoad calls this.
		/// </summary>
		private void CreateEyecatch()
		{
			DestroyEyecatch();
			BattleBgType startBgType = BattleBgType.Canah_SandDunes;
			if(IsInDungeon())
				startBgType = BattleDataHelper.SearchBattleBgInfoByDungeonID(selectDungeonID_).bgType;
 			eyecatch_ = new BattleEyecatch(BattleEyecatch.Mode.WorldMap, startBgType);
			solritor.Debug.Assert(eyecatch_ != null);
		}

		private void DestroyEyecatch()
		{
			if(eyecatch_ != null){
				eyecatch_.PreDestroy();
				eyecatch_ = null;
			}
		}

		/// <summary>
		/// Keeps the eyecatch non-interactive and moves its peephole to follow the avatar on
		/// screen.
		/// </summary>
		private void SetupEyecatchDisp()
		{
			if(eyecatch_ != null){
				eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing());
				eyecatch_.SetOperate(false);
				if(model_ != null){
					GameObject root = model_.GetGameObject();
					if(root != null){
						Vector3 modelPos = root.transform.position;
						modelPos.x += g_eyecatchOfs.x;
						modelPos.y += g_eyecatchOfs.y;
						// Projects the offset avatar position to screen pixels with the world
						// camera.
						Vector3 peepholeBasePos = GameConst.worldCamera.WorldToScreenPoint(modelPos);
						Vector2 resolution = GameConst.GetResolution();
						float resoRatio = GameConst.GetResolutionRatio();
						// Shifts the origin to the screen centre and divides by the resolution
						// ratio; example: at 1280x720 a point at (640, 360) becomes (0, 0).
						peepholeBasePos.x = (peepholeBasePos.x + resolution.x*(-0.5f))/resoRatio;
						peepholeBasePos.y = (peepholeBasePos.y + resolution.y*(-0.5f))/resoRatio;
						eyecatch_.SetPeepholeBasePos(peepholeBasePos);
					}
				}
				eyecatch_.Update();
			}
		}

		/// <summary>
		/// The auto battle scene is initialised hidden; it is stepped only from
		/// StartAutoBattle_coroutine.
		/// </summary>
		private void CreateAutoBattle()
		{
			DestroyAutoBattle();
			autoBattle_ = new BattleScene();
			solritor.Debug.Assert(autoBattle_ != null);
			autoBattle_.Init();
			autoBattle_.SetDisp(false);
		}

		private void DestroyAutoBattle()
		{
			if(autoBattle_ != null){
				autoBattle_.Term();
				autoBattle_ = null;
			}
		}

		/// <summary>
		/// Runs each Main frame; in an auto, non league dungeon it starts one coroutine when the
		/// current battle is within auto pilot and overdue.
		/// </summary>
		private void UpdateAutoBattle()
		{
			if(IsInDungeon() && DungeonMng.GetInstance().IsAuto() && !DungeonMng.GetInstance().IsBattleLeague() && autoBattle_ != null){
				float startTime = Time.realtimeSinceStartup;
				// The loop body runs at most once per call because it sets the flag its condition
				// tests; the coroutine clears it when finished, so later overdue battles are
				// picked up on later frames.
				while(!IsAutoBattleCalculating() && DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot() && DungeonMng.GetInstance().IsCurrentBattleOverdue()){
					SetAutoBattleCalculating(true);
					GameMain.inst.StartCoroutine(StartAutoBattle_coroutine(startTime, 0.01f));
				}
			}
		}
 
		/// <summary>
		/// Plays one battle to its end, spread over frames, then updates dungeon progress from the
		/// result.
		/// </summary>
		private IEnumerator StartAutoBattle_coroutine(float startTime, float deltaTime)
		{
			// Sleep is disabled for the run and re-enabled with 10 at the end.
			solritor.Sleep.Disable(0);

			// Both recorders get the current battle's end time as camouflage time and are switched
			// to camouflage for the run, then back off before returning.
			DungeonMng.GetInstance().Recorder.SetCamouflageDateTime(DungeonMng.GetInstance().GetCurrentBattleEndDateTime());
			DungeonMng.GetInstance().Recorder.SetCamouflage(true);
			DungeonMng.GetInstance().LocalRecorder.SetCamouflageDateTime(DungeonMng.GetInstance().GetCurrentBattleEndDateTime());
			DungeonMng.GetInstance().LocalRecorder.SetCamouflage(true);

			autoBattle_.Start();
			autoBattle_.UpdateForAutoBattle();
			while(!autoBattle_.IsBattleEnd()){
				float dT = Time.realtimeSinceStartup - startTime;
				// Steps as fast as possible and yields a frame when more than deltaTime seconds of
				// real time passed since the last yield, or if the clock went backwards; with 0.01
				// each frame spends about 10 ms here.
				if(dT > deltaTime || dT < 0.0f){
					yield return null;
					startTime = Time.realtimeSinceStartup;
				}
				autoBattle_.UpdateForAutoBattle();
			}
			bool isNextBattleOverdue = false;

			// A won non-final battle advances to the next index and resets turn and bonus; a won
			// final battle or any loss finishes the run with the matching win flag.
			if(autoBattle_.GetBattleResult() == BattleResult.Win){
				if(DungeonMng.GetInstance().IsCurrentBattleLastBattle()){
					DungeonMng.GetInstance().SetFinish(true);
					DungeonMng.GetInstance().SetWin(true);
				}
				else{
					int battleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
					// Checked before the index advances, so it refers to the battle that will run
					// next.
					isNextBattleOverdue = DungeonMng.GetInstance().IsBattleOverdue(battleIndex + 1);
					DungeonMng.GetInstance().SetCurrentBattleIndex(battleIndex + 1);
					DungeonMng.GetInstance().SetCurrentTurnIndex(0);
					DungeonMng.GetInstance().SetBonusDone(false);
				}
			}
			else{
				DungeonMng.GetInstance().SetFinish(true);
				DungeonMng.GetInstance().SetWin(false);
			}
			// Per-battle records and effects are cleared whatever the result.
			autoBattle_.ClearBattleQuantityRecordAll();
			BattleQuantityData.ClearBattleQuantityRecordAll();
			BattleAcquisitionData.ClearBattleAcquisitionAll();
			autoBattle_.ClearBattleEffectAll();
			// Progress is saved and sent only when the next battle is not overdue; while overdue
			// battles remain, progress is only set up locally and the next Main frame starts the
			// following battle, so a backlog is saved once at its end.
			if(!isNextBattleOverdue){
				autoBattle_.SaveDungeonProgress(false, autoBattle_.GetBattleResult() == BattleResult.Win, false);
				TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
				if(DungeonMng.GetInstance().IsBattleLeague()){
					NetRequest req = NetRequestFactory.BuildSaveBattleLeagueProgressRequest(false);
					NetServiceLocator.GetService().SendRequest(req);
				}
				else{
					NetRequest req = NetRequestFactory.BuildSaveDungeonProgressRequest(false);
					NetServiceLocator.GetService().SendRequest(req);
				}
			}
			else{
				// No network request is sent on this branch.
				autoBattle_.SetupDungeonProgress(false, autoBattle_.GetBattleResult() == BattleResult.Win);
			}
			autoBattle_.EndForAutoBattle();

			DungeonMng.GetInstance().Recorder.SetCamouflage(false);
			DungeonMng.GetInstance().LocalRecorder.SetCamouflage(false);

			// Tells the eyecatch that the calculation finished, when it exists.
			if(eyecatch_ != null)
				eyecatch_.SetCalculated(true);
			solritor.Sleep.Enable(10);
			SetAutoBattleCalculating(false);
		}

		/// <summary>
		/// Shows the town menu only in Main when operation is allowed, the dialog manager is idle
		/// and no panel is open; the ATTENDANT button shows and works only when a situational
		/// message can start.
		/// </summary>
		private void SetupMenuDisp()
		{
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			TownSubScene townSub = current.GetTownSubScene();
			if(townSub == null)
				return;
			// A null sub-scene is handled above, but the sequence cast itself assumes the current
			// sequence is a TownSeqObj.
			townSub.SetMenuViewing(state_ == State.Main && !isForbidOperate_
										&& !DialogWindowMng.GetInstance().IsBusy()
										&& !(townSub.IsPartyListViewing() || townSub.IsFloorListViewing()));
			bool isAttendantTipsDisp = false;
			BuBuTips buBuTips = GetAttendantBuBuTips();
			if(buBuTips != null)
			{
				isAttendantTipsDisp = buBuTips.IsStartableSituationalMessage();
			}
			// Display and operability of the button always follow the same flag.
			townSub.SetMenuButtonDisp(TownMenu.BTN_ID.ATTENDANT, isAttendantTipsDisp);
			townSub.SetMenuButtonOperate(TownMenu.BTN_ID.ATTENDANT, isAttendantTipsDisp);
		}

		private ScrollBg GetScrollBg()
		{
			return (bg_ != null)? bg_.GetScrollBg() : null;
		}

		/// <summary>
		/// Busy from Start until ProcEnd or End returns to None.
		/// </summary>
		public bool IsBusy()
		{
			return state_ != State.None;
		}

		public void Start()
		{
			ChangeState(State.Start);
		}

		/// <summary>
		/// Tears down synchronously in the same call: ProcUnload then ProcEnd, leaving the scene
		/// idle.
		/// </summary>
		public void End()
		{
			ProcUnload();
			ProcEnd();
			ChangeState(State.None);
		}

		/// <summary>
		/// Every state change restarts the new state at step 0.
		/// </summary>
		private void ChangeState(State state)
		{
			state_ = state;
			step_ = 0;
		}

		private void ChangeStep(int step)
		{
			step_ = step;
		}

		/// <summary>
		/// Only one handler runs per frame; the background battle is polled only while Main is the
		/// state after the handler.
		/// </summary>
		private void ProcState()
		{
			switch(state_){
			case State.Start:	ProcStart();	break;
			case State.Net:		ProcNet();		break;
			case State.Load:	ProcLoad();		break;
			case State.LoadData:	ProcLoadData();		break;
			case State.Enter:	ProcEnter();	break;
			case State.Main:	ProcMain();		break;
			case State.ReturnToTitle:	ProcReturnToTitle();		break;
			case State.Confirm:	ProcConfirm();	break;
			case State.PostNet:	ProcPostNet();	break;
			case State.Leave:	ProcLeave();	break;
			case State.Unload:	ProcUnload();	break;
			case State.End:		ProcEnd();		break;
			}
			// Checked after the handler, so a handler that left Main this frame skips the auto
			// battle check.
			if(state_ == State.Main)
				UpdateAutoBattle();
		}

		/// <summary>
		/// Clears selection, dungeon flags and IDs, binds the scene root and the event manager,
		/// creates the dialog window and sets the fade ratio to -1 before moving on.
		/// </summary>
		private void ProcStart()
		{
			SetDialogSelecting(false);
			SetDialogSelectingAtariIndex(0);
			selectTownID_ = null;
			selectDungeonID_ = null;
			SetEyecatchViewing(false);
			SetAutoBattleCalculating(false);
			SetInDungeon(false);
			// Must be set before ProcLoad, since avatar and attendant parenting depend on it.
			objectWorld_ = WorldController.GetGameObject();

			EventManager.StartWorldMapScene(this);

			CreateDialogWindow();

			FadeMng.GetInstance().SetFadeRatio(-1.0f);

			ChangeState(State.Net);
		}

		/// <summary>
		/// When a dungeon is already loaded, the scene restarts in dungeon mode with its travel
		/// destination selected and the eyecatch shown; otherwise it opens in town mode.
		/// </summary>
		private void ProcNet()
		{
			if(DungeonMng.GetInstance().IsDungeonLoaded){
				selectDungeonID_ = DungeonMng.GetInstance().GetDungeonID();
				TownDataHelper.TravelInfo travel = TownDataHelper.SearchTravelInfoByDungeonID(selectDungeonID_);
				selectTownID_ = travel.dstTownID;
				SetEyecatchViewing(true);
				SetInDungeon(true);
			}
			ChangeState(State.LoadData);
		}

		/// <summary>
		/// Step 1 waits so the asset bundle load is requested once; its completion callback moves
		/// to Load.
		/// </summary>
		private void ProcLoadData()
		{
			switch(step_){
			case 0:
				ChangeStep(1);
				DataLoader.LoadAssetBundleIntoMemory("worldmap", ()=>{
					ChangeState(State.Load);
				});
				break;
			case 1:
				break;
			}
		}

		/// <summary>
		/// Creation order matters: the background supplies spot positions and the track supplies
		/// dungeon positions that CreateParty and CreateAttendant read.
		/// </summary>
		private void ProcLoad()
		{
			if(IsInDungeon())
				CreateEyecatch();
			CreateBg();
			CreateTrack();
			CreateParty();
			CreateAttendant();
			CreateAutoBattle();
			// Centres the map scroll on the avatar's starting position.
			ScrollBg scroll = GetScrollBg();
			if(scroll != null && model_ != null){
				Vector3 pos = model_.GetPos();
				Vector2 p;
				p.x = pos.x;
				p.y = pos.y;
				scroll.SetScrollPos(p);
			}
			// An empty party gets the player added to both party and timeline players.
			if(PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() <= 0){
				PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
				if(myPlayer != null){
					PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer, false);
					PlayerMng.GetInstance().TimelinePlayers.AddPlayer(myPlayer, false);
				}
			}
			// In a dungeon, party status is restored from saved dungeon progress.
			if(IsInDungeon())
				PlayerDataHelper.RestorePartyStatusBySaveDataDungeonProgress();
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			current.PlayBGM(true);
			EventManager.StartWorldMapEvent();

			ChangeState(State.Enter);
		}

		/// <summary>
		/// Fades to 0 over 16 and enters Main once the fade stops.
		/// </summary>
		private void ProcEnter()
		{
			switch(step_){
			case 0:
				FadeMng.GetInstance().StartFade(0.0f, 16);
				ChangeStep(1);
				break;
			case 1:
				if(!FadeMng.GetInstance().IsFading())
					ChangeState(State.Main);
				break;
			}
		}

		/// <summary>
		/// Input runs only when operable, while the follow process advances every frame.
		/// </summary>
		private void ProcMain()
		{
			if(isOperate_)
				ProcOperate();
			((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).GetTownSubScene().ProcFollow();

			// A completed check-in while the map is visible, operable and free of panels disables
			// home operation and returns to title.
			if(isDisp_ && isOperate_ && !isForbidOperate_ && !IsAnyInfoViewing() && state_ == State.Main
				&& DateTimeManager.IsCheckinDone())
			{
				DateTimeManager.ResetCheckinDone();
				((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).SetHomeOperate(false);
				ChangeState(State.ReturnToTitle);
			}
		}

		/// <summary>
		/// Shows the notify dialog, waits for it to end, fades out and stops BGM, then jumps to the
		/// title once the fade ends.
		/// </summary>
		private void ProcReturnToTitle()
		{
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			switch(step_)
			{
			case 0:
				FollowUty.StartReturnToTitleNotifyDialog(dlgWin_);
				ChangeStep(1);
				break;

			case 1:
				if(dlgWin_.IsDialogEnd())
					ChangeStep(10);
				break;

			case 10:
				FadeMng.GetInstance().StartFade(-1.0f, 16);
				current.PlayBGM(false);
				ChangeStep(11);
				break;

			case 11:
				// Waits for a running background battle before leaving, so its coroutine finishes
				// before the scene changes.
				if(IsAutoBattleCalculating())
					break;
				if(!FadeMng.GetInstance().IsFading())
				{
					((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).SetHomeOperate(true);
					SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TITLE, 0);
				}
				break;
			}
		}

		/// <summary>
		/// Step 0 opens a modal yes/no travel dialog; step 1 waits for it, and only a decided YesNo
		/// leads to PostNet, anything else returns to Main.
		/// </summary>
		private void ProcConfirm()
		{
			switch(step_){
			case 0:
				SetDialogSelecting(true, true);
				StartTravelConfirmDialog();
				ChangeStep(1);
				break;
			case 1:
				if(dlgWin_.IsDialogEnd()){
					bool isTravel = false;
					if(dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo){
						if(dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide){
							// The travel entry for the current and chosen towns gives the dungeon
							// to run.
							string srcTownID = TownData.Town.CurrentLocation;
							string dstTownID = selectTownID_;
							TownDataHelper.TravelInfo travel = TownDataHelper.SearchTravelInfoByTownID(srcTownID, dstTownID);
							selectDungeonID_ = travel.dungeonID;
							// Falls back to one floor when the dungeon is not in TownData;
							// highest, target and auto pilot floors are all set to the full count.
							int numFloors = 1;
							if(TownData.Town.Dungeons.ContainsKey(selectDungeonID_))
								numFloors = TownData.Town.Dungeons[selectDungeonID_].NumFloors;
							DungeonMng.GetInstance().SetHighestFloor(numFloors);
							DungeonMng.GetInstance().SetTargetFloor(numFloors);
							DungeonMng.GetInstance().SetAutoPilotFloor(numFloors);
							DungeonMng.GetInstance().SetSpentStamina(0);
							DungeonMng.GetInstance().SetDropRateMultiplier(1);
							DungeonMng.GetInstance().SetExpMultiplier(1);
							isTravel = true;
						}
					}
					// Selection is cleared on both paths so map input resumes.
					SetDialogSelecting(false);
					if(isTravel)
						ChangeState(State.PostNet);
					else
						ChangeState(State.Main);
				}
				break;
			}
		}

		/// <summary>
		/// Network phase: steps 1, 2, 11 and 21 wait while request callbacks move the step forward.
		/// Town travel runs set party, then consumables (step 10), then initial progress save (step
		/// 20), then the travel instance and a final save before Leave.
		/// </summary>
		private void ProcPostNet()
		{
			switch(step_){
			case 0:
			{
				// Without a valid player ID nothing is sent and the scene returns to Main.
				if(!GameSave.IsPlayerIDValid()){
					ChangeState(State.Main);
					break;
				}
				// From inside a dungeon no requests are needed; the scene leaves directly.
				if(IsInDungeon()){
					ChangeState(State.Leave);
					break;
				}
				// Sends the party snapshots blocking, then on success rebuilds the party and sends
				// the selected consumables.
				IDictionary<string, string> snapshots = PlayerDataHelper.MakePartySnapshots();
				NetRequest req = NetRequestFactory.BuildSetPartyRequest(snapshots);
				req.Block = true;
				// Empty consumable slots are left out of the list.
				req.Callback += (IDictionary<string, object> obj) => {
					PlayerDataHelper.SetupAndSetupReplicaParty();
					List<string> itemIds = new List<string>();
					solritor.Debug.Assert(itemIds != null);
					int num = InventoryData.Inventory.SelectedConsumableItemList.Count;
					for(int i = 0; i < num; i ++){
						string consumableID = InventoryData.Inventory.SelectedConsumableItemList[i];
						if(!string.IsNullOrEmpty(consumableID))
							itemIds.Add(consumableID);
					}
					NetRequest req2 = NetRequestFactory.BuildSetSelectedConsumablesRequest(GameSave.PlayerID, itemIds);
					req2.Block = true;
					req2.Callback += (IDictionary<string, object> consObj) => {
						ChangeStep(10);
					};
					NetServiceLocator.GetService().SendRequest(req2);
					// Step 2 waits for the consumables callback to move to step 10.
					ChangeStep(2);
				};
				NetServiceLocator.GetService().SendRequest(req);
				ChangeStep(1);
				break;
			}
			case 1:
				break;
			case 2:
				break;
			// Marks the run automatic, saves initial progress and sends it with true; its callback
			// moves to step 20.
			case 10:
				DungeonMng.GetInstance().SetAuto(true);
				PlayerDataHelper.SaveInitialDungeonProgress();
				{
					NetRequest req = NetRequestFactory.BuildSaveDungeonProgressRequest(true);
					req.Block = true;
					req.Callback += (IDictionary<string, object> response) => {
						ChangeStep(20);
					};
					NetServiceLocator.GetService().SendRequest(req);
					ChangeStep(11);
				}
				break;
			case 11:
				break;
			// Requests the travel instance between the current location and the chosen town.
			case 20:
				{
					NetRequest req = NetRequestFactory.BuildGetTownTravelInstanceRequest(GameSave.PlayerID, TownData.Town.CurrentLocation, selectTownID_);
					req.Callback += (IDictionary<string, object> response) => {
						DungeonMng.GetInstance().SetupBattleData(response["travel"] as IDictionary);
						DungeonMng.GetInstance().SetAuto(true);
						// Stamina fields are applied only when present and non-null; recovery is
						// deferred until the run's end time.
						if(response.ContainsKey("maxStamina") && response["maxStamina"] != null)
							StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
						if(response.ContainsKey("stamina") && response["stamina"] != null
								&& response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null)
							StaminaData.SetupReferenceStamina(int.Parse(response["stamina"].ToString()),
									TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString()));
						StaminaData.SetupRecoverDeferment(DungeonMng.GetInstance().GetEndDateTime(false));

						string timelineKey = string.Empty;
						// An event in the response is added to the received timelines and its key,
						// or an empty string, is stored in DungeonMng.
						if(response.ContainsKey("event") && response["event"] != null)
						{
							IDictionary eventDic = response["event"] as IDictionary;
							if(eventDic != null)
							{
								TimelineDataHelper.AddTimelineToReceiveTimelines(eventDic, false);
								if(eventDic.Contains("key") && eventDic["key"] != null)
									timelineKey = eventDic["key"].ToString();
							}
						}
						DungeonMng.GetInstance().SetTimelineKey(timelineKey);

						BattleQuantityData.ClearQuantityRecordAll();
						BattleAcquisitionData.ClearAcquisitionAll();
						PlayerDataHelper.SaveInitialDungeonProgress();
						TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();

						NetRequest req2 = NetRequestFactory.BuildSaveDungeonProgressRequest(false);
						req2.Block = true;
						req2.Callback += (IDictionary<string, object> response2) => {
							ChangeState(State.Leave);
						};
						NetServiceLocator.GetService().SendRequest(req2);
					};
					// On status 400 with error_AlreadyInDungeon, the current dungeon is fetched
					// and used instead, then the scene leaves.
					req.ErrorCallback += (IDictionary<string, object> response) => {
						if(int.Parse(response["status"].ToString()) == 400 && response["error"].ToString() == "error_AlreadyInDungeon") {
							NetRequest req2 = NetRequestFactory.BuildGetCurrentDungeonRequest(GameSave.PlayerID);
							req2.Callback += (IDictionary<string, object> currentDungeonResponse) => {
								DungeonMng.GetInstance().SetupBattleData(currentDungeonResponse["dungeon"] as IDictionary);
								DungeonMng.GetInstance().SetAuto(true);
								ChangeState(State.Leave);
							};
							NetServiceLocator.GetService().SendRequest(req2);
						}
					};
					NetServiceLocator.GetService().SendRequest(req);
					ChangeStep(21);
				}
				break;
			case 21:
				break;
			}
		}

		/// <summary>
		/// Step 0 fades out; step 1 waits for the background battle and the fade, then picks the
		/// destination.
		/// </summary>
		private void ProcLeave()
		{
			TownSeqObj current = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			switch(step_){
			case 0:
				FadeMng.GetInstance().StartFade(-1.0f, 16);
				// BGM stops unless leaving a town toward another town with auto on, the case that
				// restarts this scene below.
				if(selectTownID_ == TownData.Town.CurrentLocation || string.IsNullOrEmpty(TownData.Town.CurrentLocation) || IsInDungeon() || !DungeonMng.GetInstance().IsAuto())
					current.PlayBGM(false);
				ChangeStep(1);
				break;
			case 1:
				// Leaving waits for a running background battle to finish.
				if(IsAutoBattleCalculating())
					break;
				if(!FadeMng.GetInstance().IsFading()){
					string srcTownID = TownData.Town.CurrentLocation;
					string dstTownID = selectTownID_;
					// Same or empty source goes straight to the town; from a dungeon auto is
					// turned off and the travel sequence starts; from a town with auto on the
					// scene restarts and ProcNet picks up the loaded dungeon; otherwise the travel
					// sequence starts.
					if(dstTownID == srcTownID || string.IsNullOrEmpty(srcTownID)){
						current.ChangeToTown(dstTownID);
					}
					else if(IsInDungeon()){
						DungeonMng.GetInstance().SetAuto(false);
						current.ChangeToTravel(srcTownID, dstTownID);
					}
					else if(DungeonMng.GetInstance().IsAuto()){
						// Restarts in place: End unloads and idles, Start sets the Start state for
						// the next Update.
						End();
						Start();
					}
					else{
						current.ChangeToTravel(srcTownID, dstTownID);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Destroys everything except the dialog window, requests unused asset unloading, releases
		/// the world map bundle and moves to End.
		/// </summary>
		private void ProcUnload()
		{
			EventManager.EndEvent();
			DestroyAutoBattle();
			DestroyAttendant();
			DestroyParty();
			DestroyTrack();
			DestroyBg();
			DestroyEyecatch();

			// The unload is only requested here; it is carried out elsewhere.
			GameMain.requestUnloadUnusedAssets = true;
			DataLoader.UnloadAssetBundleFromMemory("worldmap", false);

			ChangeState(State.End);
		}

		/// <summary>
		/// Releases the dialog window last and returns to idle.
		/// </summary>
		private void ProcEnd()
		{
			DestroyDialogWindow();
			ChangeState(State.None);
		}

		/// <summary>
		/// Opens the enter dialog above the touched spot on layer 8, so it scales with the pinch
		/// and is clamped to the map's display area.
		/// </summary>
		private void StartEnterSpotDialog(int spotIndex)
		{
			SpotType spotType = bg_.GetAtari(spotIndex).GetSpotType();
			string spotName = bg_.GetAtari(spotIndex).GetSpotName();
			Vector3 spotPos = bg_.GetAtariWorldPos(spotIndex);
			string srcTownID = TownData.Town.CurrentLocation;
			string dstTownID = spotName;
			DialogTownEnterSpotParam param = new DialogTownEnterSpotParam();
			param.spotType = spotType;
			param.spotName = spotName;
			// Travel means the spot differs from the current location.
			param.isTravel = (srcTownID != dstTownID);
			// A travel target is flagged limited when no travel entry joins the two towns; staying
			// in the same town is never limited.
			param.isLimited = param.isTravel? !TownDataHelper.IsTravelInfoExistByTownID(srcTownID, dstTownID) : false;
			dlgWin_.SetLayer(8);
			dlgWin_.SetFullWidth(false);
			dlgWin_.StartDialog(DialogWindow.DlgType.Town_EnterSpot, string.Empty, param, null, null, string.Empty, string.Empty,
				0, 0, true, true);
			dlgWin_.SetPos(spotPos);
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(true);
			dlgWin_.SetForefront(false);
			dlgWin_.SetTransparent(true);
			dlgWin_.SetEnterType(DialogWindow.EnterType.None);
			FixDialogPos();
		}

		/// <summary>
		/// Fills the preset texts first, then shows a full-width, opaque, forefront yes/no dialog
		/// on layer 0 at a fixed screen position entering upward.
		/// </summary>
		private void StartTravelConfirmDialog()
		{
			SetupConfirmDialogPresetText();

			DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
			string messageID = "MES_WorldMap_Confirm_Travel";
			dlgWin_.SetLayer(0);
			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(dlgType, messageID, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
			dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		/// <summary>
		/// Preset 0 is the chosen town's short name and preset 1 the run time in minutes; either
		/// stays empty when no town is selected or the dungeon is unknown.
		/// </summary>
		private void SetupConfirmDialogPresetText()
		{
			string spotName = string.Empty;
			string minutes = string.Empty;
			
			if(string.IsNullOrEmpty(selectTownID_) == false)
			{
				TextObj textObj = TextMng.GetTextObj("MES_" + selectTownID_ + "_S");
				spotName = textObj.GetDispText(0);
			}
						
			string srcTownID = TownData.Town.CurrentLocation;
			string dstTownID = selectTownID_;
			TownDataHelper.TravelInfo travel = TownDataHelper.SearchTravelInfoByTownID(srcTownID, dstTownID);
			string dungeonID = travel.dungeonID;

			if(TownData.Town.Dungeons.ContainsKey(dungeonID))
			{
				int numFloors = TownData.Town.Dungeons[dungeonID].NumFloors;
				float floorTime = TownData.Town.Dungeons[dungeonID].FloorTime;
				// Minutes are truncated: floor time 2.5 and 3 floors give 7.5, shown as "7".
				minutes = ((int)(floorTime * numFloors)).ToString();
			}
			
			dlgWin_.SetPresetText(0, spotName);
			dlgWin_.SetPresetText(1, minutes);
		}

		/// <summary>
		/// Opens the return dialog 100 units above the avatar; the dialog parameters carry dungeon,
		/// finish and win flags.
		/// </summary>
		private void StartReturnDungeonDialog()
		{
			Vector3 dlgPos = Vector3.zero;
			if(model_ != null)
				dlgPos = model_.GetPos();
			DialogTownReturnDungeonParam param = new DialogTownReturnDungeonParam();
			param.isTravel = IsInDungeon();
			param.isFinish = DungeonMng.GetInstance().IsFinish();
			param.isWin = DungeonMng.GetInstance().IsWin();
			// For a finished run the target town is the travel destination on a win and the source
			// town on a loss.
			if(param.isTravel && param.isFinish){
				TownDataHelper.TravelInfo travel = TownDataHelper.SearchTravelInfoByDungeonID(DungeonMng.GetInstance().GetDungeonID());
				param.townID = param.isWin? travel.dstTownID : travel.srcTownID;
			}
			dlgWin_.SetLayer(8);
			dlgWin_.SetFullWidth(false);
			dlgWin_.StartDialog(DialogWindow.DlgType.Town_ReturnDungeon, string.Empty, param, null, null, string.Empty, string.Empty,
								0, 0, true, true);
			// Without an avatar, the dialog sits at (0, 100, 0).
			dlgWin_.SetPos(dlgPos + new Vector3(0.0f, 100.0f, 0));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(true);
			dlgWin_.SetForefront(false);
			dlgWin_.SetTransparent(true);
			dlgWin_.SetEnterType(DialogWindow.EnterType.None);
			FixDialogPos();
		}

		/// <summary>
		/// Applies the current scale before clamping, so the fit uses the scaled size.
		/// </summary>
		private void FixDialogPos()
		{
			float scale = CalcDialogWindowScaleRatio();
			dlgWin_.SetScale(new Vector3(scale, scale, 1));
			// Layer 8 dialogs are kept inside the scroll background's display area; others are
			// kept inside the screen rectangle.
			if(dlgWin_.GetLayer() == 8)
				dlgWin_.FixPos(GetScrollBg().dispArea);
			else
				dlgWin_.FixPos(GameConst.GetScreenRangeRect());
		}
	}
}
