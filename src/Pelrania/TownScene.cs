/*
 * Runs the town scene as a per-frame state machine. Update dispatches on state_ to a Proc method,
 * and each Proc advances step_ and subStep_ until it calls ChangeState; the usual path is Start,
 * Net, LoadData, Feed, Load, Enter, Main, then Leave, Unload and End. ProcLoad_coroutine builds
 * the background, avatars, attendant, log, eyecatch and a hidden BattleScene, and the Destroy
 * methods tear them down. In Main, touches become spot, player, eyecatch or menu actions, or walk
 * orders, while ProcAvatarMove eases the camera. Dungeon entry runs through DungeonConfig's
 * dialogs and PostNet's chained server requests, and overdue auto-pilot battles are simulated in a
 * time-sliced coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using solritor;
using String = System.String;

namespace Pelrania {
  /// <summary>
  /// Owns every part it creates in its Create methods; each Create first calls the matching
  /// Destroy, so calling one twice replaces the part instead of leaking it.
  /// </summary>
  public class TownScene {
    #region enum

    /// <summary>
    /// Chooses which character touch input steers: the own avatar in town, or the attendant once
    /// ProcNet finds a dungeon loaded. Num is a count marker and is never passed to
    /// ChangeOperateMode here.
    /// </summary>
    public enum OpeMode {
      Avatar,
      Attendant,
      Num,
    }
    /// <summary>
    /// Update has no case for None, Loading or Num, so in those states nothing runs until a
    /// coroutine, a callback or an outside call changes the state.
    /// </summary>
    private enum State {
      None,
      Start,
      Net,
      LoadData,
      Feed,
      Load,
      Loading,
      Enter,
      Main,
      ReturnToTitle,
      PartyConfig,
      DungeonConfig,
      PostNet,
      Leave,
      Unload,
      End,
      Num,
    }
    /// <summary>
    /// Set before the scene enters Leave; ProcLeave reads it twice, first to decide whether the BGM
    /// stops and then to pick the next sequence.
    /// </summary>
    private enum Result {
      None,
      ToWorldMap,
      ToShop,
      ToBattle,
      Num,
    }
    private const float AVATAR_SCALE_STD = 0.375f;
    private const float ATTENDANT_SCALE_STD = 0.375f;
    private const float BUILDING_SCALE_STD = 1.0f;
    /// <summary>
    /// Full width of the camera dead zone at the start of a follow; ProcAvatarMove halves it and
    /// shrinks it linearly to zero over FOLLOW_TIME frames.
    /// </summary>
    private const float FOLLOW_BOX_SIZE = 128.0f;
    private const int FOLLOW_TIME = 50;
    /// <summary>
    /// Step numbers for ProcDungeonConfig. Other Procs reuse the values 1 and 10 as ordinary step
    /// numbers, and ProcReturnToTitle and ProcPostNet jump with STEP_DNGCFG_END into cases written
    /// as the literal 10, so STEP_DNGCFG_END must stay 10 and STEP_DNGCFG_TARGET_FLOOR_SELECT must
    /// stay 1.
    /// </summary>
    private const int STEP_DNGCFG_START = 0;
    private const int STEP_DNGCFG_TARGET_FLOOR_SELECT = 1;
    private const int STEP_DNGCFG_MANUAL_CONFIRM = 2;
    private const int STEP_DNGCFG_AUTO_CONFIRM = 3;
    private const int STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT = 4;
    private const int STEP_DNGCFG_AUTO_MANUAL_CONFIRM = 5;
    private const int STEP_DNGCFG_AUTO_STAMINA_SELECT = 6;
    private const int STEP_DNGCFG_AUTO_STAMINA_RECOVER = 7;
    private const int STEP_DNGCFG_AUTO_STAMINA_RECOVER_CFG = 8;
    private const int STEP_DNGCFG_AUTO_STAMINA_SPEND = 9;
    private const int STEP_DNGCFG_END = 10;
    #endregion

    public delegate bool DecidingAutoBattle(bool isAutoBattle);
    /// <summary>
    /// Consulted when an enter-spot dialog is confirmed; returning false stops the move to a shop
    /// or to dungeon configuration. A null hook lets every spot through.
    /// </summary>
    public delegate bool DecidingSpot(SpotType spotType, string spotID);
    /// <summary>
    /// Consulted when a spot is tapped, before any dialog opens; returning true consumes the tap
    /// and ends the spot scan for that frame.
    /// </summary>
    public delegate bool EventOverrideSpot(Vector3 spotPos, string spotID);

    #region Data
    /// <summary>
    /// Start positions per town, indexed by (int)TownType, so the row order has to follow the enum
    /// order named in the row comments. CreateSingleAvatar reads only element 0, for the own
    /// avatar; an empty row sends the own avatar to a random free point.
    /// </summary>
    private static Vector3[][] g_avatarInitPoses = new Vector3[][] {
      // TownType.town_none
      new Vector3[] {
      },
      // TownType.town_Ship
      new Vector3[] {
        new Vector3(  0.0f,    0.0f, 0.0f),
        new Vector3(180.0f,   60.0f, 0.0f),
        new Vector3( 90.0f,  150.0f, 0.0f),
        new Vector3(-180.0f,  -30.0f, 0.0f),
      },
      // TownType.town_Nappar
      new Vector3[] {
        new Vector3(-75.0f,  230.0f, 0.0f),
        new Vector3(300.0f,   60.0f, 0.0f),
        new Vector3( 9.0f,  150.0f, 0.0f),
        new Vector3(-180.0f,  -30.0f, 0.0f),
      },
      // TownType.town_StoneCity
      new Vector3[] {
        new Vector3(  0.0f, -180.0f, 0.0f),
        new Vector3(300.0f,   60.0f, 0.0f),
        new Vector3(210.0f,  150.0f, 0.0f),
        new Vector3(-180.0f,  -90.0f, 0.0f),
      },
      // TownType.dungeon_Nappar
      new Vector3[] {
        new Vector3(920.0f,  -520.0f, 0.0f),
      },
      // TownType.dungeon_Bagan
      new Vector3[] {
        new Vector3(-659.0f, -761.0f, 0.0f),
      },
    };
    /// <summary>
    /// Attendant start positions with the same TownType indexing; CreateAttendant reads element i
    /// for each of its attendantNum_ attendants, so every row it uses needs at least that many
    /// entries.
    /// </summary>
    private static Vector3[][] g_attendantInitPoses = new Vector3[][] {
      // TownType.town_none
      new Vector3[] {
      },
      // TownType.town_Ship
      new Vector3[] {
        new Vector3(60.0f, 30.0f, 0.0f),
      },
      // TownType.town_Nappar
      new Vector3[] {
        new Vector3(-20.0f, 190.0f, 0.0f),
      },
      // TownType.town_StoneCity
      new Vector3[] {
        new Vector3(60.0f, -210.0f, 0.0f),
      },
      // TownType.dungeon_Nappar
      new Vector3[] {
        new Vector3(0.0f, 0.0f, 0.0f),
      },
      // TownType.dungeon_Bagan
      new Vector3[] {
        new Vector3(-690.0f, -744.0f, 0.0f),
      },
    };
    /// <summary>
    /// Static, so it outlives a single scene: after the first town telop, ProcStart shows it again
    /// only when the entry spot is None or Ship.
    /// </summary>
    private static bool isDispedTownTelop_ = false;
    #endregion

    private class AvatarInfo {
      public AvatarModel model;
      /// <summary>
      /// Spawn position only; avatars walk afterwards, so StartPlayerDialog prefers the
      /// controller's live position when one exists.
      /// </summary>
      public Vector3 pos;
      public Vector3 dir;
    }
    /// <summary>
    /// A struct, so CreateAttendant writes through attendantInfoes_[i].field to change the stored
    /// element; the foreach in SetupAttendantDisp works on copies, which is enough there because it
    /// only calls methods on the model reference.
    /// </summary>
    private struct AttendantInfo {
      public AttendantModel model;
      public Vector3 pos;
      public Vector3 dir;
    }

    // Field
    private DialogWindow dlg_;
    private State state_;
    /// <summary>
    /// Progress counters of the current Proc. ChangeState zeroes both step_ and subStep_,
    /// ChangeStep zeroes only subStep_.
    /// </summary>
    private int step_;
    private int subStep_;
    private Result result_;
    private OpeMode opeMode_;
    private bool isDisp_;
    private bool isOperate_;
    /// <summary>
    /// Set from outside; on top of isOperate_ it blocks all touch handling in ProcOperate, hides
    /// the command menu and stops the check-in return to the title.
    /// </summary>
    private bool isForbidOperate_;
    private bool isForbidTouchObject_;
    /// <summary>
    /// While set, pending presses on spots and avatars are discarded and ProcTouchOperate leaves
    /// before the menu and movement sections; touching the background while a town dialog is open
    /// clears it.
    /// </summary>
    private bool isScenarioDialogSelecting_;
    private TownType townType_;
    private string townID_;
    private TownBg bg_;
    /// <summary>
    /// Keyed by player ID; built by CreateAvatar and null whenever avatars are not created.
    /// </summary>
    private Dictionary<string, AvatarInfo> avatarInfoes_;
    private AttendantInfo[] attendantInfoes_;
    private int attendantNum_;
    /// <summary>
    /// Controller that touch movement drives: the own avatar in Avatar mode or the attendant in
    /// Attendant mode, assigned in CreateSingleAvatar or CreateAttendant.
    /// </summary>
    private AvatarController opeAvatar_;
    private bool isFollowing_;
    private int followCount_;
    private Vector2 followStartScrollPos_;
    private ActionLog log_;
    private DialogWindow dlgWin_;
    private bool isDlgSelecting_;
    private bool isDlgOverInfo_;
    /// <summary>
    /// Index of the spot whose enter dialog was opened by a tap.
    /// </summary>
    private int dlgAtariIndex_;
    /// <summary>
    /// Player ID of the tapped avatar, read when its player dialog ends to pick the snapshot or the
    /// party member.
    /// </summary>
    private string dlgAtariID_;
    private SpotType selectSpotType_;
    private string selectDungeonID_;
    private PlayerData selectPlayer_;
    /// <summary>
    /// Stamina captured when a shortage is detected; recovery prices and the recovery request
    /// amount are measured from this value, not from the live stamina.
    /// </summary>
    private int referenceStamina_;
    /// <summary>
    /// Stamina level the chosen recovery aims for; subStep 30 requests targetStamina_ minus
    /// referenceStamina_.
    /// </summary>
    private int targetStamina_;
    private string productID_;
    private BattleEyecatch eyecatch_;
    private bool isEyecatchViewing_;
    /// <summary>
    /// Hidden BattleScene used only to simulate auto-pilot battles while in a dungeon.
    /// </summary>
    private BattleScene autoBattle_;
    private bool isAutoBattleCalcing_;
    private bool isInDungeon_;
    private TextTagParser parser_;
    private GameObject objectWorld_;
    /// <summary>
    /// Avatar paused while its player dialog is open; CancelDialog and the dialog-end handling
    /// resume it and clear this field.
    /// </summary>
    private AvatarController selectedAvatar_;
    public DecidingSpot decidingSpot;
    public DecidingAutoBattle decidingAutoBattle;
    public EventOverrideSpot eventOverrideSpot;
    /// <summary>
    /// Seconds since the last touch; the walk stops once it passes 0.2. A spot tap sets it to -10,
    /// so without further touches the character keeps walking for about 10.2 seconds.
    /// </summary>
    private float noTouchTime_;
    /// <summary>
    /// Time of the last walk order, used to rate-limit new orders while a touch is held.
    /// </summary>
    private float directedTime_;

    /// <summary>
    /// Runs once per frame. States without a case, such as Loading while ProcLoad_coroutine runs,
    /// do nothing here. Auto battles are checked only in Main, and SetupDisp runs in every state so
    /// the parts keep receiving the current display and operate flags.
    /// </summary>
    public void Update() {
      switch (state_) {
      case State.Start:		ProcStart();		break;
      case State.Net:		ProcNet();		break;
      case State.LoadData:	ProcLoadData();		break;
      case State.Feed:		ProcFeed();		break;
      case State.Load:		ProcLoad();		break;
      case State.Enter:		ProcEnter();		break;
      case State.Main:		ProcMain();		break;
      case State.ReturnToTitle:	ProcReturnToTitle();	break;
      case State.PartyConfig:	ProcPartyConfig();	break;
      case State.DungeonConfig:	ProcDungeonConfig();	break;
      case State.PostNet:	ProcPostNet();		break;
      case State.Leave:		ProcLeave();		break;
      case State.Unload:	ProcUnload();		break;
      case State.End:		ProcEnd();		break;
      default:											break;
      }

      if (state_ == State.Main) {
        UpdateAutoBattle();
      }

      SetupDisp();
    }

    // Method
    public void Init() {
      townType_ = TownType.None;
      bg_ = null;
      avatarInfoes_ = null;
      attendantInfoes_ = null;
      dlgWin_ = null;
      eyecatch_ = null;
      autoBattle_ = null;

      ChangeState(State.None);
      SetResult(Result.None);
      ChangeOperateMode(OpeMode.Avatar);
      isFollowing_ = false;
      // With the parts nulled above, SetUIEnable reaches nothing, and SetDisp and SetOperate
      // mostly record isDisp_ and isOperate_ for SetupDisp to apply later.
      SetUIEnable(false);
      SetDisp(false);
      SetOperate(false);
      SetForbidOperate(false);
      SetDialogSelecting(false);
      SetDialogSelectingOverInfo(false);
      SetDialogSelectingAtariIndex(0);
      dlgAtariID_ = null;
      selectDungeonID_ = null;
      productID_ = null;
      SetEyecatchViewing(false);
      SetAutoBattleCalculating(false);
      SetInDungeon(false);

      ClearTown();
      if (!String.IsNullOrEmpty(TownData.Town.CurrentLocation)) {
        SetTownID(TownData.Town.CurrentLocation);
      }

      SetupDisp();
    }
    /// <summary>
    /// Stops the BGM, ends the event and destroys every part, the tag parser first and the dialog
    /// window last. Unlike ProcUnload it leaves the town asset bundles loaded. The cast to
    /// TownSeqObj requires the town sequence to be the current one.
    /// </summary>
    public void Term() {
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      townSeqObj.PlayBGM(false);

      EventManager.EndEvent();

      DestroyTagParser();
      DestroyAutoBattle();
      DestroyAttendant();
      DestroyAvatar();
      DestroyBg();
      DestroyEyecatch();
      DestroyLog();
      DestroyDialogWindow();
    }
    /// <summary>
    /// Forwards the flag only to the parts that exist; nothing is stored, so parts created later do
    /// not receive it.
    /// </summary>
    public void SetUIEnable(bool isUIEnable) {
      if (log_ != null) {
        log_.SetUIEnable(isUIEnable);
      }
      if (dlgWin_ != null) {
        dlgWin_.SetUIEnable(isUIEnable);
      }
      if (eyecatch_ != null) {
        eyecatch_.SetUIEnable(isUIEnable);
      }
    }
    public void SetDisp(bool isDisp) {
      SetDisp(isDisp, false);
    }
    /// <summary>
    /// isImmediately is passed to each part. The eyecatch appears only when the eyecatch-viewing
    /// flag is also set, which ProcNet does when a dungeon is loaded.
    /// </summary>
    public void SetDisp(bool isDisp, bool isImmediately) {
      isDisp_ = isDisp;

      if (objectWorld_) {
        objectWorld_.SetActive(isDisp_);
      }
      if (log_ != null) {
        log_.SetDisp(isDisp_, isImmediately);
      }
      if (bg_ != null) {
        bg_.SetDisp(isDisp_, isImmediately);
      }
      if (dlgWin_ != null) {
        dlgWin_.SetDisp(isDisp_, isImmediately);
      }
      if (eyecatch_ != null) {
        eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing(), isImmediately);
      }
    }
    /// <summary>
    /// The background accepts scrolling only when operation is on and nothing else owns input: no
    /// forbid flag, no operating dialog window, no open menu and no info view. SetupBgDisp
    /// recomputes the same condition every frame.
    /// </summary>
    public void SetOperate(bool isOperate) {
      isOperate_ = isOperate;

      if (bg_ != null) {
        bg_.SetOperate(isOperate_ && !isForbidOperate_
        && !IsDialogWindowOperating() && !IsMenuOperating() && !IsAnyInfoViewing());
      }
    }
    public void SetForbidOperate(bool isForbidOperate) {
      isForbidOperate_ = isForbidOperate;
    }
    public void SetForbidTouchObject(bool isForbidTouchObject) {
      isForbidTouchObject_ = isForbidTouchObject;
    }
    public void SetScenarioDialogSelecting(bool isScenarioDialogSelecting) {
      isScenarioDialogSelecting_ = isScenarioDialogSelecting;
    }
    /// <summary>
    /// Besides closing the dialog, resumes the avatar paused when its player dialog opened, so it
    /// does not stay frozen.
    /// </summary>
    public void CancelDialog() {
      if (dlgWin_ != null) {
        dlgWin_.CancelDialog();
      }

      SetDialogSelecting(false);

      if (selectedAvatar_) {
        selectedAvatar_.Pause(false);
        selectedAvatar_ = null;
      }
    }
    /// <summary>
    /// Handles the navigation bar. BACK unwinds one level of whichever view is open, checking the
    /// follow process, then the snapshot, party list and floor list views in that order; PARTY
    /// opens the party list; FOLLOW starts the follow process only from Main.
    /// </summary>
    public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      TownSubScene townSubScene = townSeqObj.GetTownSubScene();

      if (id == HomeNaviBar.BTN_ID.TO_WORLDMAP) {
        SetResult(Result.ToWorldMap);
        ChangeState(State.Leave);
      }
      else if (id == HomeNaviBar.BTN_ID.BACK) {
        // Leaving the follow process also clears the dialog flag that FOLLOW set with over-info.
        if (state_ == State.Main && townSubScene.IsFollowProcess()) {
          townSubScene.CancelFollowProcess();
          SetDialogSelecting(false);
        }
        else if (townSubScene.IsSnapshotViewing()) {
          if (townSubScene.IsRankingDetailViewing()) {
            townSubScene.SetSnapshotNextState(TownSubScene.SnapshotState.Snapshot);
          }
          else if (townSubScene.IsSnapshotSnapshotViewing()) {
            townSubScene.SetSnapshotViewing(false);
          }
          else if (townSubScene.IsSnapshotEquipmentViewing() || townSubScene.IsRankingDetailViewing()) {
            townSubScene.SetSnapshotNextState(TownSubScene.SnapshotState.Snapshot);
          }
          else if (townSubScene.IsSnapshotItemDetailViewing()) {
            townSubScene.SetSnapshotNextState(townSubScene.GetSnapshotPrevStateForItemDetail());
          }
        }
        else if (townSubScene.IsPartyListViewing()) {
          // A removal confirmation from ProcPartyConfig is open, so BACK cancels it, returns input
          // to the list and goes back to Main without removing anyone.
          if (state_ == State.PartyConfig) {
            townSubScene.SetPartyListOperate(true);
            dlgWin_.CancelDialog();
            SetDialogSelecting(false);
            ChangeState(State.Main);
          }
          else if (townSubScene.IsPartyListPartyListViewing()) {
            townSubScene.SetPartyListViewing(false);
          }
          else if (townSubScene.IsPartyListConsumableViewing()) {
            townSubScene.SetPartyListNextState(TownSubScene.PartyListState.PartyList);
          }
          else if (townSubScene.IsPartyListSnapshotViewing()) {
            if (townSubScene.IsRankingDetailViewing()) {
              townSubScene.SetSnapshotNextState(TownSubScene.SnapshotState.Snapshot);
            }
            else {
              townSubScene.SetPartyListNextState(townSubScene.GetPartyListPrevStateForSnapshot());
            }
          }
          else if (townSubScene.IsPartyListEquipmentViewing()) {
            townSubScene.SetPartyListNextState(TownSubScene.PartyListState.Snapshot);
          }
          else if (townSubScene.IsPartyListItemDetailViewing()) {
            townSubScene.SetPartyListNextState(townSubScene.GetPartyListPrevStateForItemDetail());
          }
        }
        else if (townSubScene.IsFloorListViewing()) {
          // BACK walks the configuration flow backwards: target-floor selection exits to Main;
          // both confirmations return to target-floor selection; auto-pilot floor selection resets
          // the list scroll and title and returns there too; the auto manual confirmation and
          // stamina choice return to auto-pilot floor selection; each recovery dialog returns to
          // the auto confirmation or the stamina choice that opened it. Steps not listed ignore
          // BACK.
          if (state_ == State.DungeonConfig) {
            if(step_ == STEP_DNGCFG_TARGET_FLOOR_SELECT) {
              townSubScene.SetFloorListViewing(false);
              ChangeState(State.Main);
            }
            else if(step_ == STEP_DNGCFG_MANUAL_CONFIRM) {
              dlgWin_.CancelDialog();
              SetDialogSelecting(false);
              ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
            }
            else if(step_ == STEP_DNGCFG_AUTO_CONFIRM) {
              dlgWin_.CancelDialog();
              SetDialogSelecting(false);
              ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
            }
            else if(step_ == STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT) {
              dlgWin_.CancelDialog();
              SetDialogSelecting(false);
              townSubScene.ClearFloorListScroll();
              townSubScene.StartFloorListTitleMessageEnter();
              ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
            }
            else if(step_ == STEP_DNGCFG_AUTO_MANUAL_CONFIRM) {
              dlgWin_.CancelDialog();
              SetDialogSelecting(false);
              ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
            }
            else if(step_ == STEP_DNGCFG_AUTO_STAMINA_SELECT) {
              dlgWin_.CancelDialog();
              SetDialogSelecting(false);
              ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
            }
            else if(step_ == STEP_DNGCFG_AUTO_STAMINA_RECOVER) {
              dlgWin_.CancelDialog();
              SetDialogSelecting(false);
              ChangeStep(STEP_DNGCFG_AUTO_CONFIRM);
            }
            else if(step_ == STEP_DNGCFG_AUTO_STAMINA_RECOVER_CFG) {
              dlgWin_.CancelDialog();
              SetDialogSelecting(false);
              ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SELECT);
            }
          }
          else if (townSubScene.IsFloorListQuestSelectViewing()) {
            townSubScene.SetFloorListViewing(false);
          }
          else if (townSubScene.IsFloorListQuestDetailViewing()) {
            townSubScene.SetFloorListNextState(TownSubScene.FloorListState.QuestSelect);
          }
          else if (townSubScene.IsFloorListItemDetailViewing()) {
            townSubScene.SetFloorListNextState(townSubScene.GetFloorListPrevStateForItemDetail());
          }
        }
      }
      else if (id == HomeNaviBar.BTN_ID.PARTY) {
        // Consumable and equipment changes are offered only outside a dungeon and in Avatar mode.
        townSubScene.SetupPartyListList();
        townSubScene.SetPartyListOperate(true);
        townSubScene.SetPartyListViewing(true);
        townSubScene.SetPartyListState(TownSubScene.PartyListState.PartyList);
        townSubScene.SetPartyListNextState(TownSubScene.PartyListState.PartyList);
        townSubScene.SetPartyListConsumableSettable(!IsInDungeon() && (opeMode_ != OpeMode.Attendant));
        townSubScene.SetSnapshotEquipChangable(!IsInDungeon() && (opeMode_ != OpeMode.Attendant));
      }
      else if (id == HomeNaviBar.BTN_ID.FOLLOW) {
        if (state_ == State.Main && !townSubScene.IsFollowProcess()) {
          // Over-info is set so the dialog window stays operable while the follow UI counts as an
          // info view; the sub-scene gets dlgWin_ to show its own dialogs.
          SetDialogSelecting(true, true);
          townSubScene.SetDialogWindow(dlgWin_);
          townSubScene.StartFollowProcess();
        }
      }
    }
    /// <summary>
    /// Re-applies the own player's equipment and accessories to the own avatar model; does nothing
    /// when avatars are not built, the own avatar has no entry, or no own player data exists.
    /// </summary>
    public void DoRefreshAvatarModel() {
      PlayerData mydata = PlayerMng.GetInstance().MyPlayer;

      AvatarModel myavatar = null;
      if (avatarInfoes_ != null && avatarInfoes_.ContainsKey(GameSave.PlayerID)) {
        myavatar = avatarInfoes_[GameSave.PlayerID].model;
      }

      if (myavatar != null && mydata != null) {
        myavatar.RefreshEquipment(mydata);
        myavatar.RefreshAccessory(mydata);
      }
    }
    public void ObserveAvatarModel() {
    }
    public bool IsDialogSelecting() {
      return isDlgSelecting_;
    }
    /// <summary>
    /// isDlgOverInfo defaults to false, so every call that omits it also clears over-info.
    /// Over-info keeps the dialog window operable while an info view is open, as
    /// SetupDialogWindowDisp shows.
    /// </summary>
    private void SetDialogSelecting(bool isDlgSelecting, bool isDlgOverInfo=false) {
      isDlgSelecting_ = isDlgSelecting;
      isDlgOverInfo_ = isDlgOverInfo;
    }
    private void SetDialogSelectingOverInfo(bool isDlgOverInfo) {
      isDlgOverInfo_ = isDlgOverInfo;
    }
    private bool IsDialogSelectingOverInfo() {
      return isDlgOverInfo_;
    }
    private void SetDialogSelectingAtariIndex(int atariIndex) {
      dlgAtariIndex_ = atariIndex;
    }
    private int GetDialogSelectingAtariIndex() {
      return dlgAtariIndex_;
    }
    /// <summary>
    /// True exactly when the scene is in Main and operation is not forbidden.
    /// </summary>
    public bool IsCommandViewing() {
      return (state_ == State.Main && !isForbidOperate_);
    }
    public bool IsDungeonConfigViewing() {
      return (state_ == State.DungeonConfig);
    }
    private void SetEyecatchViewing(bool isEyecatchViewing) {
      isEyecatchViewing_ = isEyecatchViewing;
    }
    private bool IsEyecatchViewing() {
      return isEyecatchViewing_;
    }
    private void SetAutoBattleCalculating(bool isAutoBattleCalcing) {
      isAutoBattleCalcing_ = isAutoBattleCalcing;
    }
    private bool IsAutoBattleCalculating() {
      return isAutoBattleCalcing_;
    }
    private void SetInDungeon(bool isInDungeon) {
      isInDungeon_ = isInDungeon;
    }
    public bool IsInDungeon() {
      return isInDungeon_;
    }
    /// <summary>
    /// Asks the sub-scene of the current sequence, so the current sequence must be a TownSeqObj
    /// whenever this runs.
    /// </summary>
    public bool IsMenuOperating() {
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      TownSubScene townSubScene = townSeqObj.GetTownSubScene();
      return townSubScene.IsMenuOperating();
    }
    /// <summary>
    /// True when the snapshot, party list or floor list view is open, or the action log still holds
    /// timeline entries; ProcOperate and every operate flag treat this as owning input.
    /// </summary>
    public bool IsAnyInfoViewing() {
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      TownSubScene townSubScene = townSeqObj.GetTownSubScene();
      bool isLogTimelineExist = ((log_ != null) && log_.IsLogTimelineExist());

      return (townSubScene.IsSnapshotViewing() || townSubScene.IsPartyListViewing()
      || townSubScene.IsFloorListViewing() || isLogTimelineExist);
    }

    public TownType townType { get { return townType_; } }

    // Method of Proc
    public void StartEnterSpotDialog(SpotType spotType, string spotName, Vector3 spotPos) {
      SetDialogSelecting(true);

      ScrollBg scrollBg = GetScrollBg();
      scrollBg.SetScrollDone(false);
      scrollBg.SetPinchDone(false);
      scrollBg.SetOperate(false);

      DialogTownEnterSpotParam dlgParam = new DialogTownEnterSpotParam();
      dlgParam.spotType = spotType;
      dlgParam.spotName = spotName;
      dlgParam.isLimited = (opeMode_ == OpeMode.Attendant);
      dlgWin_.SetLayer(PreDisplayListLayer.CurrentLayer);
      dlgWin_.SetFullWidth(false);
      dlgWin_.StartDialog(DialogWindow.DlgType.Town_EnterSpot, "", dlgParam, null, null, "", "", 0, 0, true);
      dlgWin_.SetPos(spotPos);
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(true);
      dlgWin_.SetForefront(false);
      dlgWin_.SetTransparent(true);
      dlgWin_.SetEnterType(DialogWindow.EnterType.None);
      FixDialogPos();
    }
    /// <summary>
    /// Opens a choice dialog anchored at spotPos. When isAttendantLimited is false, isLimited keeps
    /// its default. ProcTouchOperate has no branch for the Selector type, so when the dialog ends
    /// there it only clears the flag and resumes any paused avatar.
    /// </summary>
    public void StartSelectorDialog(string dlgMessageID, string choices, Vector3 spotPos, bool isUseMessageID=true, bool isAttendantLimited=true) {
      SetDialogSelecting(true);

      ScrollBg scrollBg = GetScrollBg();
      scrollBg.SetScrollDone(false);
      scrollBg.SetScrollDone(false);
      scrollBg.SetPinchDone(false);
      scrollBg.SetOperate(false);

      DialogTownEnterSpotParam dlgParam = new DialogTownEnterSpotParam();
      if (isAttendantLimited) {
        dlgParam.isLimited = (opeMode_ == OpeMode.Attendant);
      }
      dlgWin_.SetLayer(PreDisplayListLayer.CurrentLayer);
      dlgWin_.SetFullWidth(false);
      dlgWin_.StartDialog(DialogWindow.DlgType.Selector, dlgMessageID, dlgParam, null, null, choices, "", 0, 0, true, isUseMessageID);
      dlgWin_.SetPos(spotPos);
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(true);
      dlgWin_.SetForefront(false);
      dlgWin_.SetTransparent(true);
      dlgWin_.SetEnterType(DialogWindow.EnterType.None);

      FixDialogPos();
    }
    /// <summary>
    /// Outside entry into dungeon configuration; ProcDungeonConfig starts from step 0 because
    /// ChangeState resets the step.
    /// </summary>
    public void StartDungeonConfig(string dungeonID) {
      selectDungeonID_ = dungeonID;
      ChangeState(State.DungeonConfig);
    }

    public DialogWindow GetDlgWin() { return dlgWin_; }
    public string GetSelectDungeonID() {
      return selectDungeonID_;
    }
    public OpeMode GetOpeMode() { return opeMode_; }
    public SceneBg GetSceneBg() { return bg_; }
    //***************************************** protected, private methods

    // Method of operation
    private void ProcOperate() {
      if (!isForbidOperate_) {
        ProcTouchOperateAnytime();
        if (!IsAnyInfoViewing()) {
          ProcTouchOperate();
          ProcPinchOperate();
        }
      }
    }
    /// <summary>
    /// A party-list member decision is consumed every time, but the removal flow in PartyConfig
    /// starts only outside a dungeon.
    /// </summary>
    private void ProcTouchOperateAnytime() {
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      TownSubScene townSubScene = townSeqObj.GetTownSubScene();

      if (townSubScene.IsPartyListDecide()) {
        townSubScene.SetPartyListDecide(false);
        if (!IsInDungeon()) {
          selectPlayer_ = townSubScene.GetPartyListSelectPlayer();
          ChangeState(State.PartyConfig);
        }
      }
    }
    /// <summary>
    /// Handles one frame of touch input in fixed priority: spot taps, avatar taps, the eyecatch,
    /// ending dialogs, the command menu, then movement. Once a section acts it sets isDone and
    /// jumps to LABEL_EXIT, so later sections are skipped and a claimed tap cannot also move the
    /// character.
    /// </summary>
    private void ProcTouchOperate() {
      ScrollBg scrollBg = GetScrollBg();
      if (scrollBg == null) {
        return;
      }
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      TownSubScene townSubScene = townSeqObj.GetTownSubScene();

      // A scroll or pinch that just finished makes pending presses count as drags, so they are
      // discarded below.
      bool isScrollingPinchingDone = (scrollBg.IsScrollDone() || scrollBg.IsPinchDone());

      bool isDone = false;

      // Building or Spot
      if (bg_ != null) {
        int atariNum = bg_.GetAtariNum();
        for (int i = 0; i < atariNum; i++) {
          AtariButton atari = bg_.GetAtari(i);

          // Each of these three conditions discards the pending press, so the decision check below
          // only sees taps made while object touches are allowed, no drag just ended and no
          // scenario dialog is up.
          if (isForbidTouchObject_) {
            atari.ResetButton();
          }
          if (isScrollingPinchingDone) {
            atari.ResetButton();
          }
          if (isScenarioDialogSelecting_) {
            atari.ResetButton();
          }
          if (atari.IsButtonDecide()) {
            atari.ResetButton();
            SoundManager.Play("KET01");

            if (eventOverrideSpot != null && eventOverrideSpot(atari.GetPos(), atari.GetSpotName())) {
              break;
            }

            SpotType spotType = atari.GetSpotType();
            // Becomes the dialog's isLimited flag. The listed types are open to the steered
            // character; in Attendant mode Church, BulletinBoard and Dungeon are left out, so
            // their dialogs stay limited, as does any type not listed in either mode.
            bool isMyselfOnlyCond = true;
            if (opeMode_ == OpeMode.Avatar) {
              switch (spotType) {
              case SpotType.GoodsShop:
              case SpotType.Alchemist:
              case SpotType.HidingShop:
              case SpotType.Blacksmith:
              case SpotType.Bazaar:
              case SpotType.Bank:
              case SpotType.Guild:
              case SpotType.Church:
              case SpotType.BulletinBoard:
              case SpotType.Dungeon:
              case SpotType.BattleCoinShop:
                isMyselfOnlyCond = false;
                break;
              }
            }
            else {
              switch (spotType) {
              case SpotType.GoodsShop:
              case SpotType.Alchemist:
              case SpotType.HidingShop:
              case SpotType.Blacksmith:
              case SpotType.Bazaar:
              case SpotType.Bank:
              case SpotType.Guild:
              case SpotType.BattleCoinShop:
                isMyselfOnlyCond = false;
                break;
              }
            }
            SetDialogSelecting(true);
            SetDialogSelectingAtariIndex(i);
            StartEnterSpotDialog(i, isMyselfOnlyCond);

            scrollBg.SetScrollDone(false);
            scrollBg.SetPinchDone(false);
            // Delays the no-touch stop by about ten seconds, so a character already walking keeps
            // going while the spot dialog is open.
            noTouchTime_ = -10.0f;
            isDone = true;
            break;
          }
        }
      }
      if (isDone) { goto LABEL_EXIT; }

      // Avatar
      if (avatarInfoes_ != null) {
        // There is no break, so every avatar's press is checked and reset this frame; if two
        // report a decision, the later one's ID and dialog win.
        foreach (KeyValuePair<string, AvatarInfo> item in avatarInfoes_) {
          AvatarInfo info = item.Value;
          AvatarAtari atari = info.model.GetAtari();

          if (isForbidTouchObject_) {
            atari.ResetButton();
          }
          if (isScrollingPinchingDone) {
            atari.ResetButton();
          }
          if (isScenarioDialogSelecting_) {
            atari.ResetButton();
          }
          if (atari.IsButtonDecide()) {
            atari.ResetButton();
            SoundManager.Play("KET01");

            string id = item.Key;
            SetDialogSelecting(true);
            dlgAtariID_ = id;
            StartPlayerDialog(id);
            GameObject avatarGO = info.model.GetGameObject();
            if (avatarGO != null) {
              // Paused until the dialog ends or is cancelled, where Pause(false) is called and the
              // field cleared.
              selectedAvatar_ = avatarGO.GetComponent<AvatarController>();
              if(selectedAvatar_ != null) {
                selectedAvatar_.Pause(true);
              }
            }

            scrollBg.SetScrollDone(false);
            scrollBg.SetPinchDone(false);
            scrollBg.SetDecide(false);
            isFollowing_ = false;

            isDone = true;
          }
        }
      }
      if (isDone) { goto LABEL_EXIT; }

      // Eyecatch
      if ((eyecatch_ != null) && eyecatch_.IsButtonDecide()) {
        eyecatch_.ResetButton();
        SoundManager.Play("KET01");

        // The return dialog opens only while steering the attendant, with no simulation running,
        // and unless the current battle is both within auto-pilot and overdue, which is the case
        // UpdateAutoBattle is about to simulate. The tap is consumed either way.
        if ((opeMode_ != OpeMode.Avatar) && !IsAutoBattleCalculating()
        && (!DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot() || !DungeonMng.GetInstance().IsCurrentBattleOverdue())) {
          SetDialogSelecting(true);
          StartReturnDungeonDialog();
        }

        scrollBg.SetScrollDone(false);
        scrollBg.SetPinchDone(false);
        scrollBg.SetDecide(false);

        isDone = true;
      }
      if (isDone) { goto LABEL_EXIT; }

      // Dialog
      if (IsDialogSelecting()) {
        // Runs once the open dialog ends. Town_EnterSpot with Decide leads to a shop or to dungeon
        // configuration; Town_Player opens the snapshot view or toggles party membership;
        // Town_ReturnDungeon goes to PostNet. Any other type or result just closes.
        if (dlgWin_.IsDialogEnd()) {
          if (dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_EnterSpot) {
            if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
              DialogTownEnterSpotParam dlgParam = (DialogTownEnterSpotParam)dlgWin_.GetDialogParam();
              SpotType spotType = dlgParam.spotType;
              string spotID = dlgParam.spotName;

              // A null decidingSpot hook allows the spot; otherwise it may veto it, leaving the
              // scene in Main.
              if (decidingSpot == null || decidingSpot(spotType, spotID)) {
                selectSpotType_ = spotType;
                switch (spotType) {
                case SpotType.GoodsShop:
                case SpotType.Alchemist:
                case SpotType.HidingShop:
                case SpotType.Blacksmith:
                case SpotType.Bazaar:
                case SpotType.Bank:
                case SpotType.Guild:
                case SpotType.Church:
                case SpotType.BulletinBoard:
                case SpotType.BattleCoinShop:
                  SetResult(Result.ToShop);
                  // The spot is recorded before Leave; ProcLeave later passes selectSpotType_ to
                  // ChangeToShop once the fade ends.
                  StartPosition.EnterSpot(spotType, string.Empty);
                  ChangeState(State.Leave);
                  break;
                case SpotType.Dungeon:
                  selectDungeonID_ = spotID;
                  ChangeState(State.DungeonConfig);
                  break;
                }
              }
            }
          }
          else if (dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_Player) {
            if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide_ViewStatus) {
              townSubScene.SetSnapshotViewing(true);
              townSubScene.SetSnapshotState(TownSubScene.SnapshotState.Snapshot);
              townSubScene.SetSnapshotNextState(TownSubScene.SnapshotState.Snapshot);
              townSubScene.SetSnapshotEquipChangable(!IsInDungeon() && (opeMode_ != OpeMode.Attendant));
              townSubScene.SetSnapshotFollowSettable(true);
              townSubScene.SetupSnapshotPlayerID(dlgAtariID_);
            }
            else if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide_AddToParty) {
              // Toggles membership: a member is removed and its equipment status reset; a
              // non-member joins only while the party has fewer than 4 players, and the camera
              // starts following. With a valid player ID outside a dungeon, the party is sent to
              // the server and the replica saved.
              if (GameSave.IsPlayerIDValid()) {
                string id = dlgAtariID_;
                PlayerData playerData = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(id);
                if (playerData != null) {
                  if (PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(id)) {
                    PlayerMng.GetInstance().PartyPlayers.DeletePlayer(playerData);
                    playerData.SetupEquipStatus(true);
                  }
                  else if (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() < 4) {
                    PlayerMng.GetInstance().PartyPlayers.AddPlayer(playerData);
                    PlayerMng.GetInstance().TimelinePlayers.AddPlayer(playerData);
                    playerData.SetupEquipAndConsumableStatus(true);
                    FollowingCamera(true);
                  }
                  if (GameSave.IsPlayerIDValid() && !IsInDungeon()) {
                    NetServiceLocator.GetService().
                      SendRequest(NetRequestFactory.BuildSetPartyRequest(PlayerDataHelper.MakePartySnapshots()));
                    PlayerDataHelper.SaveAndSetupReplicaParty();
                  }
                }
              }
            }
          }
          else if (dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_ReturnDungeon) {
            ChangeState(State.PostNet);
          }

          SetDialogSelecting(false);
          if (selectedAvatar_) {
            selectedAvatar_.Pause(false);
            selectedAvatar_ = null;
          }
          isDone = true;
        }

        // Touching, scrolling or pinching the background while a dialog is open cancels it and
        // also drops any scenario dialog selection.
        if (scrollBg.IsTouching() || scrollBg.IsScrolling() || scrollBg.IsPinching()) {
          CancelDialog();
          isDone = true;
          isScenarioDialogSelecting_ = false;
        }
      }
      // A scenario dialog selection blocks the menu and movement even when no town dialog is open.
      if (isDone || isScenarioDialogSelecting_) { goto LABEL_EXIT; }

      // Menu
      if (townSubScene.IsMenuDecide()) {
        townSubScene.ResetMenuDecide();

        // ATTENDANT starts the attendant's situational message when it has one; QUEST opens the
        // floor list on quest selection. Other buttons only clear the decision.
        TownMenu.BTN_ID btnID = townSubScene.GetMenuResultButtonID();
        switch (btnID) {
        case TownMenu.BTN_ID.ATTENDANT:
          {
            BuBuTips bubutips = GetAttendantBuBuTips();
            if(bubutips != null) {
              bubutips.StartSituationalMessage();
            }
          }
          break;
        case TownMenu.BTN_ID.QUEST:
          townSubScene.SetupFloorListQuest(false);
          townSubScene.SetFloorListState(TownSubScene.FloorListState.QuestSelect);
          townSubScene.SetFloorListNextState(TownSubScene.FloorListState.QuestSelect);
          townSubScene.SetFloorListOperate(true);
          townSubScene.SetFloorListViewing(true);
          break;
        }

        scrollBg.SetScrollDone(false);
        scrollBg.SetPinchDone(false);
        scrollBg.SetDecide(false);

        isDone = true;
      }
      if (isDone) { goto LABEL_EXIT; }

      // Move
      if (scrollBg.IsTouching()) {
        // A held touch steers the character toward the touch point. A new walk is issued when it
        // is idle, or when more than 0.2 s have passed since the last order and the touch lies
        // over 30 units from the current goal (900 is 30 squared), so small finger movement does
        // not reissue orders every frame.
        Vector2 touchPos = scrollBg.GetTouchWorldPos();
        if (!(opeAvatar_.isMoving) || ((Time.time - directedTime_) > 0.2f && (touchPos - opeAvatar_.GetGoalPos2()).sqrMagnitude > 900.0f)) {
          if (opeAvatar_.Walk(touchPos, true)) {
            if (!isFollowing_) {
              FollowingCamera(true);
            }
            scrollBg.SetScrollDone(false);
            scrollBg.SetPinchDone(false);
            directedTime_ = Time.time;
          }
        }
        scrollBg.SetDecide(false);
        isDone = true;
        noTouchTime_ = 0.0f;
      }
      else {
        // Without a touch the timer runs; after 0.2 s with no touch the walk stops.
        noTouchTime_ += Time.deltaTime;
        if (noTouchTime_ > 0.2f) {
          opeAvatar_.StopWalking();
        }
      }
      if (isDone) { goto LABEL_EXIT; }

    LABEL_EXIT:
      // by operate
      if (scrollBg.IsScrollDone() || IsDialogSelecting()) {
        isFollowing_ = false;
      }
    }
    /// <summary>
    /// Turning on resets followCount_ and takes the current scroll position as the easing start
    /// that ProcAvatarMove blends away from.
    /// </summary>
    public void FollowingCamera(bool active) {
      if (active) {
        ScrollBg scrollBg = GetScrollBg();
        isFollowing_ = true;
        followCount_ = 0;
        followStartScrollPos_ = scrollBg.GetScrollPos();
      }
      else {
        isFollowing_ = false;
      }
    }
    /// <summary>
    /// A finished pinch restarts following from the new view; a pinch or scroll still animating
    /// turns following off.
    /// </summary>
    private void ProcPinchOperate() {
      ScrollBg scrollBg = GetScrollBg();
      if (scrollBg == null) {
        return;
      }

      if (scrollBg.IsPinchDone()) {
        FollowingCamera(true);
        scrollBg.SetPinchDone(false);
      }
      else if (scrollBg.isMovingPinchRatio || scrollBg.isMovingScrollPos) {
        FollowingCamera(false);
      }
    }
    // Special Operation
    private void TargetInCamera() {
      ScrollBg scrollBg = GetScrollBg();

      AvatarController opeAvatar;
      if (opeMode_ == OpeMode.Avatar) {
        opeAvatar = AvatarController.myAvatar;
      }
      else {
        opeAvatar = AvatarController.myAttendant;
      }

      if (!scrollBg || !opeAvatar) {
        return;
      }

      if (scrollBg.IsScrollDone()) {
        Rect rect = scrollBg.dispArea;
        rect.xMin += 30;
        rect.xMax -= 30;
        rect.yMax -= 120;
        Vector2 center = rect.center;
        rect.width *= 0.6f;
        rect.height *= 0.6f;
        rect.center = center;
        if (!rect.Contains(opeAvatar.transform.localPosition)) {
          rect.width = 60.0f;
          rect.height = 60.0f;
          rect.center = scrollBg.GetScrollPos();
          if (!(opeAvatar_.isMoving) || !(rect.Contains(opeAvatar.GetGoalPos2()))) {
            Vector3 walkToPos = scrollBg.GetScrollPos();
            walkToPos.y -= 60.0f;
            opeAvatar_.Walk(walkToPos, true);
          }
        }
      }
    }
    /// <summary>
    /// Eases the camera toward the steered character; runs only while following and when the debug
    /// config enables FollowCamera. A dead zone around the scroll position shrinks over FOLLOW_TIME
    /// frames while a sine phase blends the target from the start position to the character.
    /// </summary>
    private void ProcAvatarMove() {
      ScrollBg scrollBg = GetScrollBg();
      if (scrollBg == null) {
        return;
      }

      if (isFollowing_ && DebugConfigService.GetConfig().FollowCamera) {
        followCount_++;
      
       	Vector2 scrollPos = scrollBg.GetScrollPos();
      	Vector2 oldScrollPos = scrollPos;

        float avatx = opeAvatar_.gameObject.transform.localPosition.x;
        float avaty = opeAvatar_.gameObject.transform.localPosition.y;
      
        // phase = sin(pi/2 * count / 50); at count 25 it is about 0.707, and from count 50 on it
        // stays 1, so the target is the character itself.
        float phase;
        if (followCount_ >= FOLLOW_TIME) {
          phase = 1.0f;
        }
        else {
          phase = Mathf.Sin(Mathf.PI * 0.5f * followCount_ / FOLLOW_TIME);
        }
        // rate falls from 1 to 0 over FOLLOW_TIME frames; at count 25, rate 0.5 gives a half-width
        // boxSize of 128 * 0.5 * 0.5 = 32.
        float rate = 1 - (float)followCount_ / FOLLOW_TIME;
        if (rate < 0.0f) {
          rate = 0.0f;
        }
        float boxSize = FOLLOW_BOX_SIZE * 0.5f * rate;
        // Only the axis the character has left the box on is moved. Example at count 25: character
        // x 100, scroll x 0, start x 0 exceeds 32, so the target x is (100 - 32) * 0.707, about
        // 48.
        if ((avatx - scrollPos.x) < -boxSize) {
          scrollPos.x = (avatx + boxSize) * phase + followStartScrollPos_.x * (1.0f - phase);
        }
        else if ((avatx - scrollPos.x) > boxSize) {
          scrollPos.x = (avatx - boxSize) * phase + followStartScrollPos_.x * (1.0f - phase);
        }
      
        if ((avaty - scrollPos.y) < -boxSize) {
          scrollPos.y = (avaty + boxSize) * phase + followStartScrollPos_.y * (1.0f - phase);
        }
        else if ((avaty - scrollPos.y) > boxSize) {
          scrollPos.y = (avaty - boxSize) * phase + followStartScrollPos_.y * (1.0f - phase);
        }
      
      	// Only 10 percent of the move to the target is applied each frame; with old x 0 and target
      	// x 48 the view moves to about 4.8.
      	scrollBg.SetScrollPos(scrollPos * 0.1f + oldScrollPos * 0.9f);
      }
    }

    // Setup
    private void SetupDisp() {
      if (objectWorld_) {
        objectWorld_.SetActive(isDisp_);
      }

      SetupLogDisp();
      SetupBgDisp();
      SetupAvatarDisp();
      SetupAttendantDisp();
      SetupTownsmanDisp();
      SetupDialogWindowDisp();
      SetupEyecatchDisp();
      SetupMenuDisp();
    }
    /// <summary>
    /// Loads the collision map and path data before creating the background; CreateAvatar and
    /// CreateSingleAvatar depend on both the scroll background and TownAtariMng, so
    /// ProcLoad_coroutine calls this first.
    /// </summary>
    private void CreateBg() {
      DestroyBg();

      TownDataHelper.TownInfo town = TownDataHelper.SearchTownInfoByTownType(townType_);

      TownAtariMng.Create();

      // The collision file path is built from the town's ID and collision name, giving
      // townID/bg/name.bin.
      TownAtariMng.GetInstance().Load(town.townID + "/bg/" + town.atariName + ".bin");

      TownPathMng.Create();

      bg_ = new TownBg(townType_);
      solritor.Debug.Assert(bg_ != null);

      WorldController.SetScrollBg(bg_.GetScrollBg());
      // The background's own touch scrolling is switched off; in Main a held touch is read by
      // ProcTouchOperate as a walk target instead.
      bg_.GetScrollBg().ForbidTouchScroll(true);
    }
    /// <summary>
    /// The path and collision managers are destroyed even when no background exists.
    /// </summary>
    private void DestroyBg() {
      if (bg_ != null) {
        bg_.PreDestroy();
        bg_ = null;
      }

      TownPathMng.Destroy();

      TownAtariMng.Destroy();
    }
    private void SetupBgDisp() {
      if (bg_ != null) {
        bg_.SetDisp(isDisp_);
        bg_.SetOperate(isOperate_ && !isForbidOperate_
        && !IsDialogWindowOperating() && !IsMenuOperating() && !IsAnyInfoViewing());
        bg_.Update();
      }
    }
    /// <summary>
    /// Builds one avatar per town player, skipping IDs already added and, inside a dungeon, party
    /// members. The random-walk area is the background size centered on the origin, e.g. a
    /// 1600x1200 background gives a rect from (-800,-600) sized 1600x1200; without a background a
    /// 2048 square is used.
    /// </summary>
    private void CreateAvatar() {
      DestroyAvatar();

      avatarInfoes_ = new Dictionary<string, AvatarInfo>();
      solritor.Debug.Assert(avatarInfoes_ != null);

      Rect randomWalkArea;
      ScrollBg scrollBg = GetScrollBg();
      if (scrollBg != null) {
        float width = scrollBg.GetBgSize().x;
        float height = scrollBg.GetBgSize().y;
        randomWalkArea = new Rect(-width * 0.5f, -height * 0.5f, width, height);
      }
      else {
        randomWalkArea = new Rect(-1024.0f, -1024.0f, 2048.0f, 2048.0f);
      }
      foreach (string id in PlayerMng.GetInstance().TownPlayers.GetPlayerIDList()) {
        if (avatarInfoes_.ContainsKey(id)) {
          continue;
        }
        if (IsInDungeon() && PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(id)) {
          continue;
        }

        PlayerData playerData = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(id);
        AvatarInfo avatarInfo = CreateSingleAvatar(playerData, randomWalkArea, true);
        avatarInfoes_.Add(playerData.PlayerID, avatarInfo);
      }
    }
    /// <summary>
    /// Builds the model and controller for one player. The own player spawns at the town's first
    /// start position when its row has one and is tagged MyAvatar; in Avatar mode it also gets the
    /// physics body and becomes the steered controller. Every other avatar spawns at a random free
    /// point and walks on its own inside randomWalkArea.
    /// </summary>
    private AvatarInfo CreateSingleAvatar(PlayerData player, Rect randomWalkArea, bool isApplyFaceDataToModel) {
      AvatarInfo avatarInfo = new AvatarInfo();
      bool isSpecial = (player.PlayerID == GameSave.PlayerID);
      avatarInfo.pos = Vector3.zero;
      if (isSpecial && g_avatarInitPoses[(int)townType_].Length > 0) {
        avatarInfo.pos = g_avatarInitPoses[(int)townType_][0];
      }
      else {
        // Draws points until one is free of collision: Range(0, 2048) excludes 2048, so x and y
        // fall in -1024 to 1023.
        while (true) {
          int x = UnityEngine.Random.Range(0, 2048) - 1024;
          int y = UnityEngine.Random.Range(0, 2048) - 1024;
          if (!TownAtariMng.GetInstance().IsAtari(x, y)) {
            avatarInfo.pos = new Vector3((float)x, (float)y, 0.0f);
            break;
          }
        }
      }
      avatarInfo.dir = Vector3.zero;
      // Avatars spawned left of the origin face +x; others keep a zero direction and the model's
      // default facing.
      if (avatarInfo.pos.x < 0.0f) {
        avatarInfo.dir = new Vector3(1.0f, 0.0f, 0.0f);
      }

      bool isSameFace = false;
      avatarInfo.model = new AvatarModel(player, isSameFace ? avatarInfoes_[GameSave.PlayerID].model : null, PreDisplayListLayer.CurrentLayer);
      solritor.Debug.Assert(avatarInfo.model != null);

      GameObject avatarObj = avatarInfo.model.GetGameObject();
      avatarObj.name += player.Name;
      if (objectWorld_) {
        avatarObj.transform.parent = objectWorld_.transform;
      }
      if (isApplyFaceDataToModel) {
        avatarInfo.model.SetFaceData(player.FaceData);
      }
      avatarInfo.model.StartAnim(BattleModel.AnimType.Wait);
      // A random start frame from 0 to 59 keeps the idle animations of different avatars out of
      // step.
      avatarInfo.model.GetSprite().TickAnim(UnityEngine.Random.Range(0, 60), false);
      avatarInfo.model.AddAtari(isSameFace ? avatarInfoes_[GameSave.PlayerID].model : null);
      avatarInfo.model.SetDir(avatarInfo.dir);

      AvatarController avatarCtl = avatarObj.AddComponent<AvatarController>();
      avatarCtl.SetAvatarModel(avatarInfo.model);
      avatarCtl.playerID = player.PlayerID;
      if (isSpecial) {
        avatarCtl.SetTag("MyAvatar");
        if (opeMode_ == OpeMode.Avatar) {
          opeAvatar_ = avatarCtl;
          // Gravity is off and rotation locked so the 2D body only slides; the 100x60 trigger
          // collider detects overlaps without blocking other bodies.
          Rigidbody2D rigidbody2D = avatarObj.AddComponent<Rigidbody2D>();
          rigidbody2D.gravityScale = 0.0f;
          rigidbody2D.fixedAngle = true;
          BoxCollider2D boxCollider2D = avatarObj.AddComponent<BoxCollider2D>();
          boxCollider2D.isTrigger = true;
          boxCollider2D.size = new Vector2(100.0f, 60.0f);
        }
      }
      else {
        avatarCtl.AutoWalk(randomWalkArea);
      }
      avatarInfo.model.SetPos(avatarInfo.pos);
      avatarInfo.model.SetScale(new Vector3(AVATAR_SCALE_STD, AVATAR_SCALE_STD, 1.0f));
      avatarInfo.model.SetFaceOffset(Vector3.zero);
      avatarInfo.model.SetShadowOffset(Vector3.zero);
      avatarInfo.model.Update();

      return avatarInfo;
    }
    /// <summary>
    /// Releases each model with PreDestroy and then drops the dictionary, so a later CreateAvatar
    /// starts from empty.
    /// </summary>
    private void DestroyAvatar() {
      if (avatarInfoes_ != null) {
        foreach (AvatarInfo avatarInfo in avatarInfoes_.Values) {
          if (avatarInfo.model != null) {
            avatarInfo.model.PreDestroy();
            avatarInfo.model = null;
          }
        }
        avatarInfoes_ = null;
      }
    }
    /// <summary>
    /// Avatars accept input only in Main with operation on and nothing else owning input; unlike
    /// the background, an open menu does not disable them.
    /// </summary>
    private void SetupAvatarDisp() {
      if (avatarInfoes_ != null) {
        bool isOpe = isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsAnyInfoViewing()
          && state_ == State.Main;
        foreach (KeyValuePair<string, AvatarInfo> item in avatarInfoes_) {
          AvatarInfo info = item.Value;
          info.model.SetOperate(isOpe);
        }
      }
    }
    /// <summary>
    /// Builds a fixed count of one attendant, tagged MyAttendant with a BuBuTips component for its
    /// situational messages. In Attendant mode it becomes the steered controller; otherwise it
    /// follows on its own. It always gets the physics body, unlike other avatars.
    /// </summary>
    private void CreateAttendant() {
      DestroyAttendant();

      attendantNum_ = 1;

      attendantInfoes_ = new AttendantInfo[attendantNum_];
      solritor.Debug.Assert(attendantInfoes_ != null);

      for (int i = 0; i < attendantNum_; i++) {
        attendantInfoes_[i].model = new AttendantModel("", (i == 0) ? null : attendantInfoes_[0].model, PreDisplayListLayer.CurrentLayer);
        solritor.Debug.Assert(attendantInfoes_[i].model != null);
        attendantInfoes_[i].model.StartAnim(AttendantModel.AnimType.Wait);
        attendantInfoes_[i].model.GetSprite().TickAnim(UnityEngine.Random.Range(0, 60), false);
        attendantInfoes_[i].model.AddAtari(null);
        attendantInfoes_[i].pos = g_attendantInitPoses[(int)townType_][i];
        attendantInfoes_[i].dir = Vector3.zero;
        if (attendantInfoes_[i].pos.x < 0.0f) {
          attendantInfoes_[i].dir = new Vector3(1.0f, 0.0f, 0.0f);
        }

        // The controller, tips and physics are attached to the sprite's root object rather than
        // the model's game object.
        GameObject attendantObj = attendantInfoes_[i].model.GetSprite().FindGameObject("root");
        if (objectWorld_) {
          attendantObj.transform.parent = objectWorld_.transform;
        }
        AvatarController avatarCtl = attendantObj.AddComponent<AvatarController>();
        avatarCtl.SetAvatarModel(attendantInfoes_[i].model);
        avatarCtl.SetTag("MyAttendant");
        attendantObj.AddComponent<BuBuTips>();
        if (opeMode_ == OpeMode.Attendant) {
          opeAvatar_ = avatarCtl;
        }
        else {
          avatarCtl.AutoAttendant();
        }
        Rigidbody2D rigidbody2D = attendantObj.AddComponent<Rigidbody2D>();
        rigidbody2D.gravityScale = 0.0f;
        rigidbody2D.fixedAngle = true;
        BoxCollider2D boxCollider2D = attendantObj.AddComponent<BoxCollider2D>();
        boxCollider2D.isTrigger = true;
        boxCollider2D.size = new Vector2(100.0f, 60.0f);
        attendantInfoes_[i].model.SetPos(attendantInfoes_[i].pos);
        attendantInfoes_[i].model.SetDir(attendantInfoes_[i].dir);
        attendantInfoes_[i].model.SetScale(new Vector3(ATTENDANT_SCALE_STD, ATTENDANT_SCALE_STD, 1.0f));
        attendantInfoes_[i].model.Update();
      }
    }
    /// <summary>
    /// Walks the array from the last index down, using attendantNum_ as the count.
    /// </summary>
    private void DestroyAttendant() {
      if (attendantInfoes_ != null) {
        for (int i = attendantNum_ - 1; i >= 0; i--) {
          if (attendantInfoes_[i].model != null) {
            attendantInfoes_[i].model.PreDestroy();
            attendantInfoes_[i].model = null;
          }
        }
        attendantInfoes_ = null;
      }
    }
    private void SetupAttendantDisp() {
      if (attendantInfoes_ != null) {
        foreach (AttendantInfo info in attendantInfoes_) {
          info.model.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsAnyInfoViewing() && state_ == State.Main);
        }
      }
    }
    /// <summary>
    /// Returns null when no attendant exists or its root object is missing; SetupMenuDisp and the
    /// ATTENDANT menu action both handle null.
    /// </summary>
    private BuBuTips GetAttendantBuBuTips() {
      BuBuTips attendantBubu = null;
      if (attendantInfoes_ != null) {
        if(attendantNum_ > 0) {
          GameObject attendantObj = attendantInfoes_[0].model.GetSprite().FindGameObject("root");
          if(attendantObj == null) {
            goto LABEL_EXIT;
          }
          attendantBubu = attendantObj.GetComponent<BuBuTips>();
        }
      }
    LABEL_EXIT:
      return attendantBubu;
    }
    /// <summary>
    /// Town residents are enabled with the same rule as the avatars, except that an operating
    /// dialog window does not disable them.
    /// </summary>
    private void SetupTownsmanDisp() {
      Townsman.SetOperateAll(isOperate_ && !isForbidOperate_ && !IsAnyInfoViewing()
        && state_ == State.Main);
    }
    private void CreateLog() {
      DestroyLog();

      log_ = new ActionLog();
      solritor.Debug.Assert(log_ != null);
    }
    private void DestroyLog() {
      if (log_ != null) {
        log_.PreDestroy();
        log_ = null;
      }
    }
    private void SetupLogDisp() {
      if (log_ != null) {
        log_.SetDisp(isDisp_);
        log_.SetOperate(isOperate_);
        log_.Update();
      }
    }
    /// <summary>
    /// Fills the log's timeline record for a member that left and registers it: the record carries
    /// the own player ID, with the leaver's actor name and ID as its two parameters.
    /// </summary>
    private void SetupPartyLeaveLog(PlayerData player) {
      if (log_ == null) {
        return;
      }

      TimelineData tdata = log_.GetLogTimelineData();
      tdata.PlayerID = GameSave.PlayerID;
      tdata.EventType = TimelineEventType.PartyMemberLeave;
      tdata.Date = System.DateTime.UtcNow;
      tdata.ParamNum = 2;
      tdata.Params[0].ParamType = TimelineParamType.PlayerName;
      tdata.Params[0].Value = player.GetActorName();
      tdata.Params[1].ParamType = TimelineParamType.PlayerId;
      tdata.Params[1].Value = player.GetActorID();

      log_.RegisterLogTimeline();
    }
    /// <summary>
    /// Records a job change for the player, with the new job name as the single parameter.
    /// </summary>
    private void SetupChangeJobLog(PlayerData player) {
      if (log_ == null) {
        return;
      }

      TimelineData tdata = log_.GetLogTimelineData();
      tdata.PlayerID = player.PlayerID;
      tdata.EventType = TimelineEventType.ChangeJob;
      tdata.Date = System.DateTime.UtcNow;
      tdata.ParamNum = 1;
      tdata.Params[0].ParamType = TimelineParamType.JobName;
      tdata.Params[0].Value = player.Job.ToString();

      log_.RegisterLogTimeline();
    }
    /// <summary>
    /// Records an equipment change with no parameters.
    /// </summary>
    private void SetupChangeEquipmentLog(PlayerData player) {
      if (log_ == null) {
        return;
      }

      TimelineData tdata = log_.GetLogTimelineData();
      tdata.PlayerID = player.PlayerID;
      tdata.EventType = TimelineEventType.ChangeEquipment;
      tdata.Date = System.DateTime.UtcNow;
      tdata.ParamNum = 0;

      log_.RegisterLogTimeline();
    }
    /// <summary>
    /// Records a level-up with the current job level as the single parameter.
    /// </summary>
    private void SetupLevelUpLog(PlayerData player) {
      if (log_ == null) {
        return;
      }

      TimelineData tdata = log_.GetLogTimelineData();
      tdata.PlayerID = player.PlayerID;
      tdata.EventType = TimelineEventType.LevelUp;
      tdata.Date = System.DateTime.UtcNow;
      tdata.ParamNum = 1;
      tdata.Params[0].ParamType = TimelineParamType.Num;
      tdata.Params[0].Value = player.GetCurrentJobLevel().ToString();

      log_.RegisterLogTimeline();
    }
    /// <summary>
    /// The window is created on the current display layer under a fixed name and destroyed through
    /// the same manager.
    /// </summary>
    private void CreateDialogWindow() {
      DestroyDialogWindow();

      dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(PreDisplayListLayer.CurrentLayer, "Town_DialogWindow");
      solritor.Debug.Assert(dlgWin_ != null);
    }
    private void DestroyDialogWindow() {
      if (dlgWin_ != null) {
        DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
        dlgWin_ = null;
      }
    }
    /// <summary>
    /// With over-info the window stays operable while an info view is open; otherwise info views
    /// disable it. It is also rescaled every frame so it tracks pinch zoom.
    /// </summary>
    private void SetupDialogWindowDisp() {
      if (dlgWin_ != null) {
        dlgWin_.SetDisp(isDisp_);
        if (IsDialogSelecting() && IsDialogSelectingOverInfo()) {
          dlgWin_.SetOperate(isOperate_ && !isForbidOperate_);
        }
        else {
          dlgWin_.SetOperate(isOperate_ && !isForbidOperate_ && !IsAnyInfoViewing());
        }

        float scaleRatio = CalcDialogWindowScaleRatio();
        dlgWin_.SetScale(new Vector3(scaleRatio, scaleRatio, 1.0f));

        TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
        TownSubScene townSubScene = townSeqObj.GetTownSubScene();
        dlgWin_.SetConceal((townSubScene != null) ? townSubScene.IsDialogWindowConceal() : false);
      }
    }
    private bool IsDialogWindowOperating() {
      return DialogWindowMng.GetInstance().IsOperating();
    }
    /// <summary>
    /// World-layer dialogs follow the pinch zoom, multiplied in Main by the screen-size factor;
    /// e.g. a pinch ratio of 0.8 becomes 0.8 times scaleByScreenInch. Other layers use the screen
    /// factor unless full-width, and every other case returns 1.
    /// </summary>
    private float CalcDialogWindowScaleRatio() {
      if (dlgWin_.GetLayer() == PreDisplayListLayer.CurrentLayer) {
        ScrollBg scrollBg = GetScrollBg();
        if (scrollBg != null) {
          float scaleRatio = scrollBg.GetPinchRatio();
          if (state_ == State.Main) {
            scaleRatio *= GameConst.scaleByScreenInch;
          }
          return scaleRatio;
        }
      }
      else {
        if (!dlgWin_.IsFullWidth()) {
          return GameConst.scaleByScreenInch;
        }
      }
      return 1.0f;
    }
    /// <summary>
    /// Inside a dungeon the battle background is taken from the selected dungeon, which ProcNet
    /// sets before loading; otherwise a fixed default background type is used.
    /// </summary>
    private void CreateEyecatch() {
      DestroyEyecatch();

      BattleBgType bgType = BattleBgType.Nappar_SeasideGrotto;
      if (IsInDungeon()) {
        bgType = BattleDataHelper.SearchBattleBgInfoByDungeonID(selectDungeonID_).bgType;
      }
      eyecatch_ = new BattleEyecatch(BattleEyecatch.Mode.Town, bgType);
      solritor.Debug.Assert(eyecatch_ != null);
    }
    private void DestroyEyecatch() {
      if (eyecatch_ != null) {
        eyecatch_.PreDestroy();
        eyecatch_ = null;
      }
    }
    private void SetupEyecatchDisp() {
      if (eyecatch_ != null) {
        eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing());
        eyecatch_.SetOperate(isOperate_ && !isForbidOperate_ && IsEyecatchViewing());
        eyecatch_.Update();
      }
    }
    /// <summary>
    /// The battle scene is initialized but hidden; it is driven only by StartAutoBattle_coroutine.
    /// </summary>
    private void CreateAutoBattle() {
      DestroyAutoBattle();

      autoBattle_ = new BattleScene();
      solritor.Debug.Assert(autoBattle_ != null);

      autoBattle_.Init();

      autoBattle_.SetDisp(false);
    }
    private void DestroyAutoBattle() {
      if (autoBattle_ != null) {
        autoBattle_.Term();
        autoBattle_ = null;
      }
    }
    /// <summary>
    /// Starts a simulation when in a dungeon on auto-pilot outside battle league, the current
    /// battle is within auto-pilot and overdue, and none is running. The flag set inside the loop
    /// ends the loop, so at most one coroutine starts per call.
    /// </summary>
    private void UpdateAutoBattle() {
      if (IsInDungeon() && DungeonMng.GetInstance().IsAuto()
      && !DungeonMng.GetInstance().IsBattleLeague() && (autoBattle_ != null)) {
        float startTime = Time.realtimeSinceStartup;
        while (!IsAutoBattleCalculating()
        && (DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot() && DungeonMng.GetInstance().IsCurrentBattleOverdue())) {
          SetAutoBattleCalculating(true);
          GameMain.inst.StartCoroutine(StartAutoBattle_coroutine(startTime, 0.01f));
        }
      }
    }
    /// <summary>
    /// Simulates one battle off screen. The recorders are given the battle's end date while
    /// camouflage is on, the battle is stepped to its end, the dungeon's battle index or finish
    /// state is updated from the result, and progress is saved. Sleep is disabled for the run and
    /// the calculating flag is cleared at the end.
    /// </summary>
    private IEnumerator StartAutoBattle_coroutine(float startTime, float deltaTime) {
      Sleep.Disable(0.0f);

      DungeonMng.GetInstance().Recorder.SetCamouflageDateTime(DungeonMng.GetInstance().GetCurrentBattleEndDateTime());
      DungeonMng.GetInstance().Recorder.SetCamouflage(true);
      DungeonMng.GetInstance().LocalRecorder.SetCamouflageDateTime(DungeonMng.GetInstance().GetCurrentBattleEndDateTime());
      DungeonMng.GetInstance().LocalRecorder.SetCamouflage(true);

      autoBattle_.Start();
      autoBattle_.UpdateForAutoBattle();
      while (!autoBattle_.IsBattleEnd()) {
        // Time slicing: once more than deltaTime (0.01 s) of real time has passed, the coroutine
        // yields a frame and restarts the clock; a negative difference also yields, so a clock
        // jump cannot stall the frame.
        float dT = Time.realtimeSinceStartup - startTime;
        if (dT > deltaTime || dT < 0.0f) {
          yield return null;
          startTime = Time.realtimeSinceStartup;
        }
        autoBattle_.UpdateForAutoBattle();
      }
      // A win on the last battle finishes the dungeon as won; a win elsewhere advances to the next
      // battle with turn and bonus reset; a loss finishes it as lost.
      bool isNextBattleOverdue = false;
      if (autoBattle_.GetBattleResult() == BattleResult.Win) {
        if (DungeonMng.GetInstance().IsCurrentBattleLastBattle()) {
          DungeonMng.GetInstance().SetFinish(true);
          DungeonMng.GetInstance().SetWin(true);
        }
        else {
          int battleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
          isNextBattleOverdue = DungeonMng.GetInstance().IsBattleOverdue(battleIndex + 1);
          DungeonMng.GetInstance().SetCurrentBattleIndex(battleIndex + 1);
          DungeonMng.GetInstance().SetCurrentTurnIndex(0);
          DungeonMng.GetInstance().SetBonusDone(false);
        }
      }
      else {
        DungeonMng.GetInstance().SetFinish(true);
        DungeonMng.GetInstance().SetWin(false);
      }
      autoBattle_.ClearBattleQuantityRecordAll();
      BattleQuantityData.ClearBattleQuantityRecordAll();
      BattleAcquisitionData.ClearBattleAcquisitionAll();
      autoBattle_.ClearBattleEffectAll();

      // When the next battle is already overdue, progress is only set up locally; the next frame's
      // UpdateAutoBattle then simulates that battle at once, and the save to the server happens
      // after the last overdue battle.
      if (!isNextBattleOverdue) {
        autoBattle_.SaveDungeonProgress(false, (autoBattle_.GetBattleResult() == BattleResult.Win), false);
        TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();

        if(DungeonMng.GetInstance().IsBattleLeague()) {
          NetServiceLocator.GetService().SendRequest(
            NetRequestFactory.BuildSaveBattleLeagueProgressRequest(false));
        }
        else {
          NetServiceLocator.GetService().SendRequest(
            NetRequestFactory.BuildSaveDungeonProgressRequest(false));
        }
      }
      else {
        autoBattle_.SetupDungeonProgress(
            false, (autoBattle_.GetBattleResult() == BattleResult.Win));
      }
      autoBattle_.EndForAutoBattle();
      DungeonMng.GetInstance().Recorder.SetCamouflage(false);
      DungeonMng.GetInstance().LocalRecorder.SetCamouflage(false);

      // Marks the eyecatch as calculated once a battle result exists.
      if (eyecatch_ != null) {
        eyecatch_.SetCalculated(true);
      }

      Sleep.Enable(10.0f);
      SetAutoBattleCalculating(false);
    }
    /// <summary>
    /// The menu shows only in Main, with operation not forbidden, the dialog manager not busy and
    /// neither the party nor the floor list open. The attendant button is shown and operable only
    /// when its tips have a situational message to start.
    /// </summary>
    private void SetupMenuDisp() {
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      TownSubScene townSubScene = townSeqObj.GetTownSubScene();
      if (townSubScene == null) {
        return;
      }

      townSubScene.SetMenuViewing((state_ == State.Main) && !isForbidOperate_ && !DialogWindowMng.GetInstance().IsBusy()
      && !(townSubScene.IsPartyListViewing() || townSubScene.IsFloorListViewing()));

      bool isCommandButtonEnable = false;
      BuBuTips bubutips = GetAttendantBuBuTips();
      if(bubutips != null) {
        isCommandButtonEnable = bubutips.IsStartableSituationalMessage();
      }
      townSubScene.SetMenuButtonDisp(TownMenu.BTN_ID.ATTENDANT, isCommandButtonEnable);
      townSubScene.SetMenuButtonOperate(TownMenu.BTN_ID.ATTENDANT, isCommandButtonEnable);
    }
    private void CreateTagParser() {
      parser_ = new TextTagParser();
      solritor.Debug.Assert(parser_ != null);
    }
    private void DestroyTagParser() {
      if (parser_ != null) {
        parser_.PreDestroy();
        parser_ = null;
      }
    }
    /// <summary>
    /// Null until CreateBg runs and after DestroyBg; callers check or rely on the scene being
    /// loaded.
    /// </summary>
    private ScrollBg GetScrollBg() {
      return ((bg_ != null) ? bg_.GetScrollBg() : null);
    }

    // ControlMethod of town
    public bool IsBusy() {
      return (state_ != State.None);
    }
    public void Start() {
      ChangeState(State.Start);
    }
    /// <summary>
    /// Unloads and ends immediately instead of waiting for Update; ProcLeave uses it with Start to
    /// restart the scene in place.
    /// </summary>
    public void End() {
      ProcUnload();
      ProcEnd();

      ChangeState(State.None);
    }
    /// <summary>
    /// Sets the default town ID; Init keeps it when no current location is saved.
    /// </summary>
    public void ClearTown() {
      SetTownID("town_Nappar");
    }
    public void SetTownID(string townID) {
      townID_ = townID;
    }
    public string GetTownID() {
      return townID_;
    }

    /// <summary>
    /// Every state change restarts the new Proc at step 0, subStep 0, so a Proc's default or case 0
    /// is its entry action.
    /// </summary>
    private void ChangeState(State state) {
      state_ = state;
      step_ = 0;
      subStep_ = 0;
    }
    private void ChangeStep(int step) {
      step_ = step;
      subStep_ = 0;
    }
    private void ChangeSubStep(int subStep) {
      subStep_ = subStep;
    }
    private void SetResult(Result result) {
      result_ = result;
    }
    private void ChangeOperateMode(OpeMode opeMode) {
      opeMode_ = opeMode;
    }

    // Procedure of town
    private void ProcStart() {
      townType_ = DebugConfigService.GetConfig().TownType;
      if (townType_ == TownType.town_none) {
        TownDataHelper.TownInfo town = TownDataHelper.SearchTownInfoByTownID(townID_);
        townType_ = town.townType;
      }
      ChangeOperateMode(OpeMode.Avatar);
      isFollowing_ = false;
      SetDialogSelecting(false);
      SetDialogSelectingOverInfo(false);
      SetDialogSelectingAtariIndex(0);
      selectDungeonID_ = null;
      SetEyecatchViewing(false);
      SetAutoBattleCalculating(false);
      SetInDungeon(false);

      objectWorld_ = WorldController.GetGameObject();

      EventManager.StartTownScene(this);

      CreateDialogWindow();

      FadeMng.GetInstance().SetFadeRatio(-1.0f);

      // The telop shows on the first town entry of the run, or whenever the recorded entry spot is
      // None or Ship.
      if(!isDispedTownTelop_
      || (StartPosition.enterSpotType == SpotType.None) || (StartPosition.enterSpotType == SpotType.Ship)) {
        EffectTelop.TownStart(townID_);
        isDispedTownTelop_ = true;
      }

      ChangeState(State.Net);
    }
    /// <summary>
    /// A dungeon already loaded switches the scene to dungeon mode: its ID is selected, the
    /// eyecatch shows and the attendant is steered.
    /// </summary>
    private void ProcNet() {
      if (DungeonMng.GetInstance().IsDungeonLoaded) {
        selectDungeonID_ = DungeonMng.GetInstance().GetDungeonID();
        SetEyecatchViewing(true);
        ChangeOperateMode(OpeMode.Attendant);
        SetInDungeon(true);
      }

      ChangeState(State.LoadData);
    }
    /// <summary>
    /// Step 1 waits; the load callback moves straight to Feed, so step 1 never advances by itself.
    /// </summary>
    private void ProcLoadData() {
      switch (step_) {
      case 0:
        ChangeStep(1);
        DataLoader.LoadAssetBundlesIntoMemory(new string[2]{ "town_Common", townID_ }, delegate {
          ChangeState(State.Feed);
        });
        break;
      case 1:				/* Nothing */																break;
      }
    }
    /// <summary>
    /// Offers a share prompt the first time a town other than town_Nappar is reached. The event
    /// flag is set and uploaded before the prompt, so it appears once per town even if declined.
    /// Step 1 waits for the answer and reports the town to the share service only on Decide.
    /// </summary>
    private void ProcFeed() {
      switch (step_) {
      default:
        string key = "Feed" + townID_;
        if (townID_ == "town_Nappar" || EventFlag.Get(key)) {
          ChangeState(State.Load);
        } else {
          EventFlag.Set(key, true);
          EventFlag.Upload(key);
          dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareTown"
                                           , new System.Collections.Generic.List<string>(new string[]{ TextMng.GetTextObj("MES_" + townID_ + "_S").GetDispText(0) }));
          if (dlg_ == null) {
            ChangeState(State.Load);
          } else {
            ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
          }
        }
        break;
      case STEP_DNGCFG_TARGET_FLOOR_SELECT:
        if (dlg_.IsDialogEnd()) {
          if (dlg_.GetDialogResult () == DialogWindow.DlgResult.Decide) {
            FacebookServiceLocator.GetService().ReachTown(townID_);
          }
          dlg_ = EventUty.YesNoDialogEnd(dlg_);
          ChangeState(State.Load);
        }
        break;
      }
    }
    /// <summary>
    /// Switches to Loading first, which Update ignores, so the coroutine runs once while nothing
    /// else advances.
    /// </summary>
    private void ProcLoad() {
      ChangeState(State.Loading);
      GameMain.inst.StartCoroutine(ProcLoad_coroutine());
    }
    /// <summary>
    /// Waits one frame, then builds all parts. The background comes before avatars because avatar
    /// placement needs the scroll background and collision map; the eyecatch is built only in a
    /// dungeon.
    /// </summary>
    private IEnumerator ProcLoad_coroutine() {
      yield return null;

      GameObject worldObj = GameObject.Find("World");
      if (worldObj != null) {
        dlgWin_.SetParentGameObject(worldObj);
      }

      CreateLog();
      if (IsInDungeon()) {
        CreateEyecatch();
      }
      CreateBg();
      CreateAvatar();
      CreateAttendant();
      CreateAutoBattle();
      CreateTagParser();
      // An empty party gets the own player, in both the party and timeline lists, so it always has
      // at least one member when the own data exists.
      if (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() <= 0) {
        PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
        if (myPlayer != null) {
          PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer);
          PlayerMng.GetInstance().TimelinePlayers.AddPlayer(myPlayer);
        }
      }
      if (IsInDungeon()) {
        PlayerDataHelper.RestorePartyStatusBySaveDataDungeonProgress();
      }

      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();

      townSeqObj.PlayBGM(true);

      EventManager.StartTownEvent(townType_);

      StartPosition.SetPos();

      EffectTelop.TownEnd();

      // Fades from -1 to 0 on the forefront layer; ProcEnter step 0 waits for this fade to finish.
      FadeMng.GetInstance().StartFade(0.0f, PreDisplayListLayer.ForefrontLayer);

      GameMain.UnloadUnusedAssets(false);

      ChangeState(State.Enter);
    }
    /// <summary>
    /// After the fade, logs members who left and compares each other party member with its replica
    /// to log job, equipment or level changes. Step 1 waits until the log has shown all timeline
    /// entries, and step 10 clears the leave list and enters Main.
    /// </summary>
    private void ProcEnter() {
      switch (step_) {
      case 0:
        if (!(FadeMng.GetInstance().IsFading())) {
          bool isPartyLeave = false;
          bool isPartyChange = false;

          int playerNum = PlayerMng.GetInstance().LeavePlayers.GetPlayerNum();
          if (playerNum > 0) {
            for (int i = 0; i < playerNum; i++) {
              SetupPartyLeaveLog(PlayerMng.GetInstance().LeavePlayers.GetPlayerByIndex(i));
            }
            isPartyLeave = true;
          }

          playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
          if (playerNum > 0) {
            for (int i = 0; i < playerNum; i++) {
              PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
              PlayerData replica = null;
              if (player != null) {
                // The own player is never compared, and a replica whose levels have not arrived is
                // skipped so no false change is logged.
                if (GameSave.IsPlayerIDValid() && player.PlayerID == GameSave.PlayerID) {
                  continue;
                }
                replica = PlayerMng.GetInstance().ReplicaPlayers.SearchPlayerByPlayerID(player.PlayerID);
              }
              if (player != null && replica != null) {
                if (!replica.LevelsReceived) {
                  continue;
                }
                // Only one entry per member: a job change wins over an equipment change, which
                // wins over a level-up.
                if (player.Job != replica.Job) {
                  SetupChangeJobLog(player);
                  isPartyChange = true;
                }
                else {
                  bool isEquipChanged = false;
                  // Compares the first three equipment slots; a slot counts as changed when only
                  // one side is empty, or when both hold items with different ID or key.
                  for (int slot = 0; slot < 3; slot++) {
                    EquipmentData equip = player.GetEquip((PlayerEquipSlot)slot);
                    EquipmentData replicaEquip = replica.GetEquip((PlayerEquipSlot)slot);
                    if ((equip == null) != (replicaEquip == null)) {
                      isEquipChanged = true;
                    }
                    else if (equip != null && replicaEquip != null) {
                      if (equip.EquipmentID != replicaEquip.EquipmentID || equip.EquipmentKey != replicaEquip.EquipmentKey) {
                        isEquipChanged = true;
                      }
                    }
                    if (isEquipChanged) {
                      break;
                    }
                  }
                  if (isEquipChanged) {
                    SetupChangeEquipmentLog(player);
                    isPartyChange = true;
                  }
                  else if (player.GetCurrentJobLevel() > replica.GetCurrentJobLevel()) {
                    SetupLevelUpLog(player);
                    isPartyChange = true;
                  }
                }
              }
            }
          }

          // Server sync and replica save happen only with a valid player ID outside a dungeon; the
          // party is sent only if someone left, the replica saved if anything changed.
          if (GameSave.IsPlayerIDValid() && !IsInDungeon()) {
            if (isPartyLeave) {
              NetServiceLocator.GetService().
                SendRequest(NetRequestFactory.BuildSetPartyRequest(PlayerDataHelper.MakePartySnapshots()));
            }
            if (isPartyLeave || isPartyChange) {
              PlayerDataHelper.SaveAndSetupReplicaParty();
            }
          }

          ChangeStep(1);
        }
        break;
      case 1:
        if (!log_.IsLogTimelineExist()) {
          ChangeStep(STEP_DNGCFG_END);
        }
        break;
      case STEP_DNGCFG_END:
        PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();
        ChangeState(State.Main);
        break;
      }
    }
    /// <summary>
    /// Runs touch handling only when operation is on, but the camera easing and the sub-scene's
    /// follow processing run every Main frame.
    /// </summary>
    private void ProcMain() {
      if (isOperate_) {
        ProcOperate();
      }
      ProcAvatarMove();
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      TownSubScene townSubScene = townSeqObj.GetTownSubScene();
      townSubScene.ProcFollow();

      // A finished check-in returns to the title only while the scene is shown, operable, not
      // forbidden and free of info views; otherwise the flag stays set until those hold.
      if (isDisp_ && isOperate_ && !isForbidOperate_  && !IsAnyInfoViewing()
      && (state_ == State.Main && DateTimeManager.IsCheckinDone()) ) {
        DateTimeManager.ResetCheckinDone();
        townSeqObj.SetHomeOperate(false);
        ChangeState(State.ReturnToTitle);
      }
    }
    /// <summary>
    /// Shows a notice, waits for it, fades out and stops the BGM, then waits for any running
    /// simulation and for the fade before unloading spots and jumping to the title. Step 1 jumps to
    /// case 10 via STEP_DNGCFG_END.
    /// </summary>
    private void ProcReturnToTitle() {
      TownSeqObj townseq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();

      switch (step_) {
      default:
        FollowUty.StartReturnToTitleNotifyDialog(dlgWin_);
        ChangeStep(1);
        break;
      case 1:
        if (dlgWin_.IsDialogEnd()) {
          ChangeStep(STEP_DNGCFG_END);
        }
        break;
      case 10:
        FadeMng.GetInstance().StartFade(-1.0f, PreDisplayListLayer.ForefrontLayer);
        townseq.PlayBGM(false);
        ChangeStep(11);
        break;
      case 11:
        if (IsAutoBattleCalculating()) {
          break;
        }
        if (!(FadeMng.GetInstance().IsFading())) {
          SpotMng.UnloadData();
          townseq.SetHomeOperate(true);
          SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TITLE);
        }
        break;
      }
    }
    /// <summary>
    /// Step 0 asks whether to remove selectPlayer_ from the party, or returns to Main when none is
    /// selected. On Decide the member is removed, its equipment status reset and the list
    /// refreshed; the list regains input and Main resumes on either answer.
    /// </summary>
    private void ProcPartyConfig() {
      switch (step_) {
      default:
        if (selectPlayer_ != null) {
          TownSeqObj townseq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
          TownSubScene townSubScene = townseq.GetTownSubScene();

          townSubScene.SetPartyListOperate(false);

          SetDialogSelecting(true, true);
          FollowUty.StartDeletePlayerFromPartyConfirmDialog(dlgWin_, selectPlayer_);
          ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
        }
        else {
          ChangeState(State.Main);
        }
        break;
      case STEP_DNGCFG_TARGET_FLOOR_SELECT:
        if (dlgWin_.IsDialogEnd()) {
          TownSeqObj townseq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
          TownSubScene townSubScene = townseq.GetTownSubScene();

          if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
            PlayerMng.GetInstance().PartyPlayers.DeletePlayer(selectPlayer_);
            selectPlayer_.SetupEquipStatus(true);
            townSubScene.SetupPartyListList();

            if (GameSave.IsPlayerIDValid() && !IsInDungeon()) {
              NetServiceLocator.GetService().
                SendRequest(NetRequestFactory.BuildSetPartyRequest(PlayerDataHelper.MakePartySnapshots()));
              PlayerDataHelper.SaveAndSetupReplicaParty();
            }
          }

          townSubScene.SetPartyListOperate(true);

          SetDialogSelecting(false);
          ChangeState(State.Main);
        }
        break;
      }
    }
    /// <summary>
    /// Dungeon entry flow: pick a target floor, optionally an auto-pilot floor, confirm, then
    /// settle stamina. Each dialog step opens its dialog in subStep 0 and reads it in subStep 1.
    /// Every path ends at STEP_DNGCFG_END, which closes the floor list and moves to PostNet.
    /// </summary>
    private void ProcDungeonConfig() {
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
      TownSubScene townSubScene = townSeqObj.GetTownSubScene();

      switch (step_) {
      default:
        // The highest reachable floor is the player's record, or the dungeon's full floor count
        // once it has been cleared at least once; without player data it is 0.
        PlayerData mplData = PlayerMng.GetInstance().MyPlayer;
        int highestFloor = 0;
        if (mplData != null) {
          highestFloor = mplData.GetDungeonHighestFloor(selectDungeonID_);
          if (mplData.GetDungeonClearTimes(selectDungeonID_) > 0) {
            if (TownData.Town.Dungeons.ContainsKey(selectDungeonID_)) {
              highestFloor = TownData.Town.Dungeons[selectDungeonID_].NumFloors;
            }
          }
        }
        DungeonMng.GetInstance().SetHighestFloor(highestFloor);
        float dropRateMultiplier = 1.0f;
        float expMultiplier = 1.0f;
        // Dungeons missing from the town data use multipliers of 1.
        if (TownData.Town.Dungeons.ContainsKey(selectDungeonID_)) {
          dropRateMultiplier = TownData.Town.Dungeons[selectDungeonID_].DropRateMultiplier;
          expMultiplier = TownData.Town.Dungeons[selectDungeonID_].ExpMultiplier;
        }
        DungeonMng.GetInstance().SetDropRateMultiplier(dropRateMultiplier);
        DungeonMng.GetInstance().SetExpMultiplier(expMultiplier);

        townSubScene.SetDialogWindow(dlgWin_);
        townSubScene.ResetFloorListEnter();
        townSubScene.ClearFloorListScroll();
        townSubScene.StartFloorListTitleMessageEnter();
        townSubScene.SetupFloorListDungeon(selectDungeonID_, true, false);
        ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
        break;
      case STEP_DNGCFG_TARGET_FLOOR_SELECT:
        switch (subStep_) {
        default:
          // Auto-pilot floor and spent stamina are reset each time target selection opens, so a
          // previous choice does not carry over.
          DungeonMng.GetInstance().SetAutoPilotFloor(0);
          DungeonMng.GetInstance().SetSpentStamina(0);

          townSubScene.SetupFloorListDungeon(selectDungeonID_, false, false);
          townSubScene.SetFloorListState(TownSubScene.FloorListState.TargetFloorSelect);
          townSubScene.SetFloorListNextState(TownSubScene.FloorListState.TargetFloorSelect);
          townSubScene.SetFloorListOperate(true);
          townSubScene.SetFloorListDecide(false);
          townSubScene.SetFloorListViewing(true);
          ChangeSubStep(1);
          break;
        case 1:
          if (townSubScene.IsFloorListDecide()) {
            townSubScene.SetFloorListDecide(false);
            townSubScene.SetFloorListOperate(false);
            // If the auto-pilot floor is above zero when the list reports a decision, the auto
            // path is taken; otherwise the manual confirmation.
            if (DungeonMng.GetInstance().GetAutoPilotFloor() <= 0) {
              DungeonMng.GetInstance().SetAuto(false);
              ChangeStep(STEP_DNGCFG_MANUAL_CONFIRM);
            }
            else {
              DungeonMng.GetInstance().SetAuto(true);
              ChangeStep(STEP_DNGCFG_AUTO_CONFIRM);
            }
          }
          break;
        }
        break;
      // Shared by both manual confirmations; on refusal, step_ tells which selection to return to.
      case STEP_DNGCFG_MANUAL_CONFIRM:
      case STEP_DNGCFG_AUTO_MANUAL_CONFIRM:
        switch (subStep_) {
        default:
          SetDialogSelecting(true, true);
          StartManualBattleConfirmDialog();
          ChangeSubStep(1);
          break;
        case 1:
          if (IsDialogSelecting() && dlgWin_.IsDialogEnd()) {
            SetDialogSelecting(false);

            if ((dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo)
            && (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)) {
              ChangeStep(STEP_DNGCFG_END);
            }
            else {
              if (step_ == STEP_DNGCFG_MANUAL_CONFIRM) {
                ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
              }
              else {
                ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
              }
            }
          }
          break;
        }
        break;
      // YesNo with custom buttons: OK checks stamina, going to spending if enough or to recovery
      // with the current value captured; the second button opens auto-pilot floor selection with
      // the list reset.
      case STEP_DNGCFG_AUTO_CONFIRM:
        switch (subStep_) {
        default:
          SetDialogSelecting(true, true);
          StartAutoBattleConfirmDialog();
          ChangeSubStep(1);
          break;
        case 1:
          if (IsDialogSelecting() && dlgWin_.IsDialogEnd()) {
            SetDialogSelecting(false);

            if ((dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo)
            && (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)) {
              int needStamina = CalcSpentStamina();
              int currentStamina = StaminaData.GetCurrentStamina();
              if(currentStamina >= needStamina) {
                ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SPEND);
              }
              else {
                referenceStamina_ = currentStamina;
                ChangeStep(STEP_DNGCFG_AUTO_STAMINA_RECOVER);
              }
            }
            else {
              townSubScene.ClearFloorListScroll();
              townSubScene.StartFloorListTitleMessageEnter();
              ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
            }
          }
          break;
        }
        break;
      // Same list in auto-pilot mode; a floor of zero leads to the manual confirmation, above zero
      // to the stamina choice.
      case STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT:
        switch (subStep_) {
        default:
          townSubScene.SetupFloorListDungeon(selectDungeonID_, false, true);
          townSubScene.SetFloorListState(TownSubScene.FloorListState.AutoPilotFloorSelect);
          townSubScene.SetFloorListNextState(TownSubScene.FloorListState.AutoPilotFloorSelect);
          townSubScene.SetFloorListOperate(true);
          ChangeSubStep(1);
          break;
        case 1:
          if (townSubScene.IsFloorListDecide()) {
            townSubScene.SetFloorListDecide(false);
            townSubScene.SetFloorListOperate(false);
            if (DungeonMng.GetInstance().GetAutoPilotFloor() <= 0) {
              DungeonMng.GetInstance().SetAuto(false);
              ChangeStep(STEP_DNGCFG_AUTO_MANUAL_CONFIRM);
            }
            else {
              DungeonMng.GetInstance().SetAuto(true);
              ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SELECT);
            }
          }
          break;
        }
        break;
      // Decide checks stamina as in the auto confirmation but recovers through the RECOVER_CFG
      // step; refusing ends the configuration and proceeds to PostNet.
      case STEP_DNGCFG_AUTO_STAMINA_SELECT:
        switch (subStep_) {
        default:
          SetDialogSelecting(true, true);
          StartAutoBattleStaminaDialog();
          ChangeSubStep(1);
          break;
        case 1:
          if (IsDialogSelecting() && dlgWin_.IsDialogEnd()) {
            SetDialogSelecting(false);

            if ((dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo)
            && (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)) {
              int needStamina = CalcSpentStamina();
              int currentStamina = StaminaData.GetCurrentStamina();
              if(currentStamina >= needStamina) {
                ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SPEND);
              }
              else {
                referenceStamina_ = currentStamina;
                ChangeStep(STEP_DNGCFG_AUTO_STAMINA_RECOVER_CFG);
              }
            }
            else {
              ChangeStep(STEP_DNGCFG_END);
            }
          }
          break;
        }
        break;
      // Recovery flow. subStep 1 reads the choice; 10 and 11 offer gold purchase when gold is
      // short and 20 starts it, after which subStep 0 reopens the dialog; 30 sends the recovery
      // request and 31 waits for its callbacks.
      case STEP_DNGCFG_AUTO_STAMINA_RECOVER:
      case STEP_DNGCFG_AUTO_STAMINA_RECOVER_CFG:
        switch (subStep_) {
        default:
          SetDialogSelecting(true, true);
          StartRecoverStaminaDialog();
          ChangeSubStep(1);
          break;
        case 1:
          if (IsDialogSelecting() && dlgWin_.IsDialogEnd()) {
            SetDialogSelecting(false);

            // Choice 0 recovers just enough stamina, choice 1 recovers to max, and choice 2 or
            // anything else spends what is available.
            int resultIndex = dlgWin_.GetDialogResultChoiceIndex();
            switch (resultIndex) {
            case 0:
              // gold enough check;
              if (InventoryData.Inventory.Gold >= CalcStaminaEnoughRecoveryPrice(referenceStamina_)) {
                // Example: need 8, max 20, reference 3 gives target 8 and a request for 5 stamina;
                // full recovery would target 20 and request 17.
                targetStamina_ = Mathf.Min(CalcSpentStamina(), StaminaData.GetMaxStamina());
                ChangeSubStep(30);
              }
              else {
                // Not enough gold: the value 10 used here lands on the gold purchase subStep
                // below.
                ChangeSubStep(STEP_DNGCFG_END);
              }
              break;
            case 1:
              // gold enough check;
              if (InventoryData.Inventory.Gold >= CalcStaminaFullRecoveryPrice(referenceStamina_)) {
                targetStamina_ = StaminaData.GetMaxStamina();
                ChangeSubStep(30);
              }
              else {
                ChangeSubStep(STEP_DNGCFG_END);
              }
              break;
            case 2:
            default:
              ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SPEND);
              break;
            }
          }
          break;
        // Without billing products a warning is logged and the recovery dialog reopens.
        case 10:
          List<string> productList = BillingServiceLocator.GetService().GetProductList();
          if (productList != null && productList.Count > 0) {
            SetDialogSelecting(true, true);
            FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
            ChangeSubStep(11);
          }
          else {
            solritor.Debug.Warning("TownScene: no billing product data for platform \""
              + BillingServiceLocator.GetService().Platform + "\"");
            ChangeSubStep(0);
          }
          break;
        case 11:
          if (dlgWin_.IsDialogEnd()) {
            SetDialogSelecting(false);
            // An empty product ID means the purchase was declined, so the recovery dialog reopens.
            productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
            if (!String.IsNullOrEmpty(productID_)) {
              ChangeSubStep(20);
            }
            else {
              ChangeSubStep(0);
            }
          }
          break;
        case 20:
          BillingServiceLocator.GetService().Purchase(productID_);
          ChangeSubStep(0);
          break;
        case 30:
          NetRequest req = NetRequestFactory.BuildRecoverStaminaRequest(targetStamina_ - referenceStamina_);
          req.Block = true;
          // Applies each field present in the response, then moves on to spending; stamina and its
          // use time are applied only when both are present.
          req.Callback += delegate (IDictionary<string, object> response) {
            if (response.ContainsKey("gold") && response["gold"] != null) {
              InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
            }
            if (response.ContainsKey("maxStamina") && response["maxStamina"] != null) {
              StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
            }
            if (response.ContainsKey("stamina") && response["stamina"] != null
            && response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null) {
              StaminaData.SetupReferenceStamina(
                int.Parse(response["stamina"].ToString()),
                TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString()));
            }
            if (response.ContainsKey("staminaExp") && response["staminaExp"] != null) {
              StaminaData.SetExp(int.Parse(response["staminaExp"].ToString()));
            }
            if (response.ContainsKey("staminaExpToNextLevel") && response["staminaExpToNextLevel"] != null) {
              StaminaData.SetExpToNextLevel(int.Parse(response["staminaExpToNextLevel"].ToString()));
            }
            if (response.ContainsKey("totalStaminaExp") && response["totalStaminaExp"] != null) {
              StaminaData.SetTotalExp(int.Parse(response["totalStaminaExp"].ToString()));
            }
            ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SPEND);
          };
          // A failed request reopens the recovery dialog.
          req.ErrorCallback += delegate (IDictionary<string, object> response) {
            ChangeSubStep(0);
          };
          NetServiceLocator.GetService().SendRequest(req);
          ChangeSubStep(31);
          break;
        case 31:
          break;
        }
        break;
      case STEP_DNGCFG_AUTO_STAMINA_SPEND:
        // The stamina spent is clamped to between 0 and the current stamina; e.g. need 8 with 5
        // available spends 5, which is how choice 2 proceeds with a shortage.
        int spentStamina = CalcSpentStamina();
        int currentAmt = StaminaData.GetCurrentStamina();
        if (spentStamina < 0) {
          spentStamina = 0;
        }
        else if(spentStamina > currentAmt) {
          spentStamina = currentAmt;
        }
        DungeonMng.GetInstance().SetSpentStamina(spentStamina);
        ChangeStep(STEP_DNGCFG_END);
        break;
      case STEP_DNGCFG_END:
        townSubScene.SetFloorListViewing(false);
        ChangeState(State.PostNet);
        break;
      }
    }
    /// <summary>
    /// Step 0 leaves for the battle directly inside a dungeon; otherwise it sends the party (step
    /// 1), then the selected consumables (step 2), then saves the initial progress (step 10 to 11)
    /// and requests the dungeon instance (step 20 to 21). Each callback advances the step; an
    /// invalid player ID returns to Main.
    /// </summary>
    private void ProcPostNet() {
      switch (step_) {
      case 0:
        if (!GameSave.IsPlayerIDValid()) {
          ChangeState(State.Main);
        }
        else {
          dlgWin_.SetParentGameObject(null);

          SetResult(Result.ToBattle);
          if (IsInDungeon()) {
            ChangeState(State.Leave);
          }
          else {
            NetRequest partyReq = NetRequestFactory.BuildSetPartyRequest(PlayerDataHelper.MakePartySnapshots());
            partyReq.Block = true;
            partyReq.Callback += delegate (IDictionary<string, object> obj) {
              PlayerDataHelper.SetupAndSetupReplicaParty();

              List<string> consumableItemList = new List<string>();
              solritor.Debug.Assert(consumableItemList != null);
              // Empty slots in the selected consumables are skipped, so only set item IDs are
              // sent.
              int consumableItemNum = InventoryData.Inventory.SelectedConsumableItemList.Count;
              for (int i = 0; i < consumableItemNum; i++) {
                string id = InventoryData.Inventory.SelectedConsumableItemList[i];
                if (String.IsNullOrEmpty(id)) {
                  continue;
                }
                consumableItemList.Add(id);
              }

              NetRequest consReq = NetRequestFactory.BuildSetSelectedConsumablesRequest(GameSave.PlayerID, consumableItemList);
              consReq.Block = true;
              consReq.Callback += delegate (IDictionary<string, object> consObj) {
                // Goes to case 10 through STEP_DNGCFG_END.
                ChangeStep(STEP_DNGCFG_END);
              };
              NetServiceLocator.GetService().SendRequest(consReq);

              ChangeStep(2);
            };
            NetServiceLocator.GetService().SendRequest(partyReq);

            ChangeStep(1);
          }
        }
        break;
      case 1:
        break;
      case 2:
        break;
      case 10:
        PlayerDataHelper.SaveInitialDungeonProgress();

        NetRequest dprgReq = NetRequestFactory.BuildSaveDungeonProgressRequest(true);
        dprgReq.Block = true;
        dprgReq.Callback += delegate (IDictionary<string, object> response) {
          ChangeStep(20);
        };
        NetServiceLocator.GetService().SendRequest(dprgReq);

        ChangeStep(11);
        break;
      case 11:
        break;
      case 20:
        int spentStamina = DungeonMng.GetInstance().GetSpentStamina();
        NetRequest req = NetRequestFactory.BuildGetDungeonInstanceRequest(GameSave.PlayerID, selectDungeonID_, spentStamina);
        // Loads the battle data, sends an auto-finish or town-reach notification, applies stamina
        // fields, stores the settlement event key, clears battle records and saves progress; the
        // save callback records the dungeon spot and leaves.
        req.Callback += delegate (IDictionary<string, object> response) {
          DungeonMng.GetInstance().SetupBattleData(
              response["dungeon"] as IDictionary);
          string dungeonID = DungeonMng.GetInstance().GetDungeonID();
          if (DungeonMng.GetInstance().IsAuto()) {
            NotificationServiceLocator.GetService().DungeonAutoFinish(dungeonID);
          }
          else {
            if (TownDataHelper.IsTravelInfoExistByDungeonID(dungeonID)) {
              TownDataHelper.TravelInfo tinfo = TownDataHelper.SearchTravelInfoByDungeonID(dungeonID);
              NotificationServiceLocator.GetService().ReachTown(tinfo.dstTownID);
            }
          }

          if (response.ContainsKey("maxStamina") && response["maxStamina"] != null) {
            StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
          }
          if (response.ContainsKey("stamina") && response["stamina"] != null
          && response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null) {
            StaminaData.SetupReferenceStamina(
              int.Parse(response["stamina"].ToString()),
              TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString()));
          }
          // Stamina recovery is deferred until the dungeon's end time.
          StaminaData.SetupRecoverDeferment(DungeonMng.GetInstance().GetEndDateTime(false));

          // The key stays empty when the response has no event or the event has no key.
          string settlementEventKey = "";
          if (response.ContainsKey("event") && response["event"] != null) {
            IDictionary eventIDictionary = response["event"] as IDictionary;
            if (eventIDictionary != null) {
              TimelineDataHelper.AddTimelineToReceiveTimelines(eventIDictionary);
              if (eventIDictionary.Contains("key") && eventIDictionary["key"] != null) {
                settlementEventKey = eventIDictionary["key"].ToString();
              }
            }
          }
          DungeonMng.GetInstance().SetTimelineKey(settlementEventKey);

          BattleQuantityData.ClearQuantityRecordAll();
          BattleAcquisitionData.ClearAcquisitionAll();

          PlayerDataHelper.SaveInitialDungeonProgress();

          TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();

          NetRequest drprgReq = NetRequestFactory.BuildSaveDungeonProgressRequest(false);
          drprgReq.Block = true;
          drprgReq.Callback += delegate (IDictionary<string, object> response2) {
            StartPosition.EnterSpot(SpotType.Dungeon, selectDungeonID_);
            ChangeState(State.Leave);
          };
          NetServiceLocator.GetService().SendRequest(drprgReq);
        };
        // A 400 meaning the player is already in a dungeon loads that dungeon's data and leaves
        // for it anyway; any other 400 returns to Main.
        req.ErrorCallback += delegate (IDictionary<string, object> response) {
          if (response.ContainsKey("status") && int.Parse(response["status"].ToString()) == 400) {
            if (NetErrorMessage.GetError(response["error"].ToString()) == NetErrorMessage.AlreadyInDungeon) {
              NetRequest currentDungeonReq = NetRequestFactory.BuildGetCurrentDungeonRequest(GameSave.PlayerID);
              currentDungeonReq.Callback += delegate (IDictionary<string, object> currentDungeonResponse) {
                DungeonMng.GetInstance().SetupBattleData(
                    currentDungeonResponse["dungeon"] as IDictionary);

                StartPosition.EnterSpot(SpotType.Dungeon, selectDungeonID_);
                ChangeState(State.Leave);
              };
              NetServiceLocator.GetService().SendRequest(currentDungeonReq);
              return;
            }
            else {
              ChangeState(State.Main);
            }
          }
        };
        NetServiceLocator.GetService().SendRequest(req);

        ChangeStep(21);
        break;
      case 21:
        break;
      }
    }
    /// <summary>
    /// Step 0 fades out and decides whether the BGM stops: always for the world map and shops, and
    /// for battles when in a dungeon or not on auto-pilot. Step 1 waits for any simulation and the
    /// fade, then switches by result_.
    /// </summary>
    private void ProcLeave() {
      TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();

      switch (step_) {
      default:
        FadeMng.GetInstance().StartFade(-1.0f, PreDisplayListLayer.ForefrontLayer);

        bool needFadeOutBgm = false;
        switch (result_) {
        case Result.ToWorldMap:
        case Result.ToShop:
          needFadeOutBgm = true;
          break;
        case Result.ToBattle:
        default:
          needFadeOutBgm = (IsInDungeon() || !DungeonMng.GetInstance().IsAuto());
          break;
        }
        if (needFadeOutBgm) {
          townSeqObj.PlayBGM(false);
        }

        ChangeStep(1);
        break;
      case 1:
        if (IsAutoBattleCalculating()) {
          break;
        }
        if (!(FadeMng.GetInstance().IsFading())) {
          switch (result_) {
          case Result.ToWorldMap:
            townSeqObj.ChangeToWorldMap();
            break;
          case Result.ToShop:
            townSeqObj.ChangeToShop(townType_, selectSpotType_);
            break;
          case Result.ToBattle:
          default:
            if (IsInDungeon()) {
              DungeonMng.GetInstance().SetAuto(false);
              townSeqObj.ChangeToBattle(selectDungeonID_, townID_);
            }
            else {
              // An auto-pilot start from town restarts this scene instead of switching to battle;
              // ProcNet then checks IsDungeonLoaded again.
              if (DungeonMng.GetInstance().IsAuto()) {
                End();
                Start();
              }
              else {
                townSeqObj.ChangeToBattle(selectDungeonID_, townID_);
              }
            }
            break;
          }
        }
        break;
      }
    }
    /// <summary>
    /// Destroys the parts in the same order as Term, unloads the town's asset bundles in reverse
    /// load order and goes to End; the dialog window survives until ProcEnd.
    /// </summary>
    private void ProcUnload() {
      EventManager.EndEvent();

      DestroyTagParser();
      DestroyAutoBattle();
      DestroyAttendant();
      DestroyAvatar();
      DestroyBg();
      DestroyEyecatch();
      DestroyLog();

      DataLoader.UnloadAssetBundlesFromMemory(new string[2] { townID_, "town_Common" });

      ChangeState(State.End);
    }
    private void ProcEnd() {
      DestroyDialogWindow();

      ChangeState(State.None);
    }
    /// <summary>
    /// Auto-pilot time is the dungeon's per-floor time multiplied by the auto-pilot floor; e.g. 2.5
    /// per floor over 3 floors gives 7.5. It is 0 when no floor is chosen or the dungeon is
    /// unknown.
    /// </summary>
    private float CalcAutoPilotTime() {
      float time = 0.0f;
      int floor = DungeonMng.GetInstance().GetAutoPilotFloor();
      if (floor > 0) {
        float timePerFloor = 0.0f;
        if (!String.IsNullOrEmpty(selectDungeonID_)) {
          if (TownData.Town.Dungeons.ContainsKey(selectDungeonID_)) {
            timePerFloor = TownData.Town.Dungeons[selectDungeonID_].FloorTime;
          }
        }
        time = timePerFloor * floor;
      }
      return time;
    }
    /// <summary>
    /// Rounds the auto-pilot time up, so 7.5 costs 8 stamina.
    /// </summary>
    private int CalcSpentStamina() {
      return Mathf.CeilToInt(1.0f * CalcAutoPilotTime());
    }
    /// <summary>
    /// Charges per started step with integer ceiling division, then applies the discount; e.g. max
    /// 20, reference 3, step 5 gives (17 + 4) / 5 = 4 steps, and at 10 gold per step with 0.25
    /// discount, 30 gold. The result is never below 1.
    /// </summary>
    private int CalcStaminaFullRecoveryPrice(int referenceStamina) {
      int step = StaminaData.GetRecoveryStep();
      float baseGold = StaminaData.GetRecoveryPrice();
      float discount = StaminaData.GetRecoveryDiscount();
      int gold = Mathf.CeilToInt((StaminaData.GetMaxStamina() - referenceStamina + (step - 1)) / step * baseGold * (1.0f - discount));
      if (gold < 1) {
        gold = 1;
      }
      return gold;
    }
    /// <summary>
    /// Same step pricing toward the needed stamina, capped at max and without discount; e.g. need
    /// 8, reference 3, step 5 gives 1 step, so 10 gold at 10 per step. The result is never below 1.
    /// </summary>
    private int CalcStaminaEnoughRecoveryPrice(int referenceStamina) {
      int step = StaminaData.GetRecoveryStep();
      float baseGold = StaminaData.GetRecoveryPrice();
      int needStamina = Mathf.Min(CalcSpentStamina(), StaminaData.GetMaxStamina());
      int gold = Mathf.CeilToInt((needStamina - referenceStamina + (step - 1)) / step * baseGold);
      if (gold < 1) {
        gold = 1;
      }
      return gold;
    }

    // Proc-independent Methodetc
    private void StartEnterSpotDialog(int spotIndex, bool isLimited) {
      SpotType spotType = bg_.GetAtari(spotIndex).GetSpotType();
      string spotName = bg_.GetAtari(spotIndex).GetSpotName();
      Vector3 spotPos = bg_.GetAtariWorldPos(spotIndex);

      DialogTownEnterSpotParam dlgParam = new DialogTownEnterSpotParam();
      dlgParam.spotType = spotType;
      dlgParam.spotName = spotName;
      dlgParam.isLimited = isLimited;
      dlgWin_.SetLayer(PreDisplayListLayer.CurrentLayer);
      dlgWin_.SetFullWidth(false);
      dlgWin_.StartDialog(DialogWindow.DlgType.Town_EnterSpot, "", dlgParam, null, null, "", "", 0, 0, true);
      dlgWin_.SetPos(spotPos);
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(true);
      dlgWin_.SetForefront(false);
      dlgWin_.SetTransparent(true);
      dlgWin_.SetEnterType(DialogWindow.EnterType.None);

      FixDialogPos();
    }
    /// <summary>
    /// Fills the player dialog: name, job and level when the player is found, plus whether it is
    /// the own player, limited, in the party, and whether the party is full at 4. The key must be
    /// present in avatarInfoes_, which holds for IDs taken from that dictionary.
    /// </summary>
    private void StartPlayerDialog(string playerID) {
      DialogTownPlayerParam dlgParam = new DialogTownPlayerParam();

      PlayerData playerData = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(playerID);
      if (playerData != null) {
        dlgParam.playerName = playerData.Name;
        dlgParam.job = playerData.Job;
        dlgParam.level = playerData.GetCurrentJobLevel();
      }
      dlgParam.isMyself = (playerID == GameSave.PlayerID);
      dlgParam.isLimited = (opeMode_ == OpeMode.Attendant);
      dlgParam.isInParty = PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(playerID);
      if (!(dlgParam.isMyself || dlgParam.isInParty)) {
        int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
        dlgParam.isFullMember = (playerNum >= 4);
        int totalLevel = 0;
        for (int i = 0; i < playerNum; i++) {
          if (i == 0) {
            continue;
          }
          PlayerData member = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
          if (member != null) {
            totalLevel += member.GetCurrentJobLevel();
          }
        }
        dlgParam.isCostOver = false;
      }

      Vector3 worldPos = avatarInfoes_[playerID].pos;
      GameObject avatarObj = avatarInfoes_[playerID].model.GetGameObject();
      if (avatarObj != null) {
        selectedAvatar_ = avatarObj.GetComponent<AvatarController>();
        if(selectedAvatar_ != null) {
          worldPos = selectedAvatar_.GetPos();
        }
      }
      dlgWin_.SetLayer(PreDisplayListLayer.CurrentLayer);
      dlgWin_.SetFullWidth(false);
      dlgWin_.StartDialog(DialogWindow.DlgType.Town_Player, "", dlgParam, null, null, "", "", 0, 0, true);
      // Anchored 100 units above the avatar's live position, or its spawn position when no
      // controller is found.
      dlgWin_.SetPos(worldPos + new Vector3(0.0f, 100.0f, 0.0f));
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(true);
      dlgWin_.SetForefront(false);
      dlgWin_.SetTransparent(true);
      dlgWin_.SetEnterType(DialogWindow.EnterType.None);

      FixDialogPos();
    }
    /// <summary>
    /// Anchored on the eyecatch peephole, a quarter of its height above its center; e.g. a peephole
    /// at (0,200) sized 400x300 gives (0,275). Without an eyecatch it sits at the origin.
    /// </summary>
    private void StartReturnDungeonDialog() {
      Vector3 windowPos = Vector3.zero;
      Vector2 windowSize = Vector2.zero;
      if (eyecatch_ != null) {
        windowPos = eyecatch_.GetPeepholePos();
        windowSize = eyecatch_.GetPeepholeSize();
      }

      DialogTownReturnDungeonParam dlgParam = new DialogTownReturnDungeonParam();
      dlgParam.isTravel = false;
      dlgParam.isFinish = DungeonMng.GetInstance().IsFinish();
      dlgParam.isWin = DungeonMng.GetInstance().IsWin();
      dlgWin_.SetLayer(PreDisplayListLayer.NoneLayer);
      dlgWin_.SetFullWidth(false);
      dlgWin_.StartDialog(DialogWindow.DlgType.Town_ReturnDungeon, "", dlgParam, null, null, "", "", 0, 0, true);
      dlgWin_.SetPos(new Vector3(windowPos.x, windowPos.y + (windowSize.y * 0.25f), 0.0f));
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(true);
      dlgWin_.SetForefront(false);
      dlgWin_.SetTransparent(true);
      dlgWin_.SetEnterType(DialogWindow.EnterType.None);

      FixDialogPos();
    }
    /// <summary>
    /// The floor text fills preset 0 of the message; the window slides up full-width at y -400 on
    /// the forefront with no tail.
    /// </summary>
    private void StartManualBattleConfirmDialog() {
      int targetFloor = DungeonMng.GetInstance().GetTargetFloor();
      parser_.SetPresetText(0, targetFloor.ToString());
      dlgWin_.SetPresetText(0, parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Floor").GetDispText(0)));

      DialogWindow.DlgType dlgType =  DialogWindow.DlgType.YesNo;
      string dlgMessageID = "MES_Town_Confirm_ManualBattle";
      dlgWin_.SetLayer(PreDisplayListLayer.NoneLayer);
      dlgWin_.SetFullWidth(true);
      dlgWin_.StartDialog(dlgType, dlgMessageID);
      dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(false);
      dlgWin_.SetForefront(true);
      dlgWin_.SetTransparent(false);
      dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }
    /// <summary>
    /// Presets 0 and 1 hold the target and auto-pilot floor texts, parsed with the same parser slot
    /// in turn; 2 holds the stamina and 3 the time. The second button leads back to auto-pilot
    /// configuration.
    /// </summary>
    private void StartAutoBattleConfirmDialog() {
      int targetFloor = DungeonMng.GetInstance().GetTargetFloor();
      int autoPilotFloor = DungeonMng.GetInstance().GetAutoPilotFloor();
      int needStamina = CalcSpentStamina();
      float time = CalcAutoPilotTime();
      parser_.SetPresetText(0, targetFloor.ToString());
      dlgWin_.SetPresetText(0, parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Floor").GetDispText(0)));
      parser_.SetPresetText(0, autoPilotFloor.ToString());
      dlgWin_.SetPresetText(1, parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Floor").GetDispText(0)));
      dlgWin_.SetPresetText(2, needStamina.ToString());
      dlgWin_.SetPresetText(3, time.ToString());

      string buttonOKText = TextMng.GetTextObj("MES_Dialog_OK").GetDispText(0);
      string buttonCancelText = TextMng.GetTextObj("MES_Town_Item_AutoBattle_Config").GetDispText(0);
      DialogYesNoParam dlgParam = new DialogYesNoParam(buttonOKText, buttonCancelText);
      DialogWindow.DlgType dlgType =  DialogWindow.DlgType.YesNo;
      string dlgMessageID = "MES_Town_Confirm_AutoBattle";
      dlgWin_.SetLayer(PreDisplayListLayer.NoneLayer);
      dlgWin_.SetFullWidth(true);
      dlgWin_.StartDialog(dlgType, dlgMessageID, dlgParam);
      dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(false);
      dlgWin_.SetForefront(true);
      dlgWin_.SetTransparent(false);
      dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }
    private void StartAutoBattleStaminaDialog() {
      int needStamina = CalcSpentStamina();
      float time = CalcAutoPilotTime();

      DialogWindow.DlgType dlgType =  DialogWindow.DlgType.YesNo;
      string dlgMessageID = "MES_Town_Confirm_AutoBattle_Stamina";
      dlgWin_.SetPresetText(0, needStamina.ToString());
      // The time is truncated for display, so 7.5 shows as 7.
      dlgWin_.SetPresetText(1, ((int)time).ToString());
      dlgWin_.SetLayer(PreDisplayListLayer.NoneLayer);
      dlgWin_.SetFullWidth(true);
      dlgWin_.StartDialog(dlgType, dlgMessageID);
      dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(false);
      dlgWin_.SetForefront(true);
      dlgWin_.SetTransparent(false);
      dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }
    /// <summary>
    /// Builds three choices: enough recovery, full recovery with its discount percent, and no
    /// recovery. Both recovery choices are disabled when the reference stamina is already at max.
    /// </summary>
    private void StartRecoverStaminaDialog() {
      int needStamina = CalcSpentStamina();
      int currentStamina = referenceStamina_;
      int maxStamina = StaminaData.GetMaxStamina();
      float recoveryTime = 0.0f;
      int fullGoldAmt = 0;
      int enoughGoldAmt = 0;
      // Prices and time stay 0 when the reference stamina already covers the need.
      if (needStamina > currentStamina) {
        recoveryTime = (needStamina - currentStamina) / 1.0f;
        fullGoldAmt = CalcStaminaFullRecoveryPrice(currentStamina);
        enoughGoldAmt = CalcStaminaEnoughRecoveryPrice(currentStamina);
      }

      dlgWin_.SetPresetText(0, ((int)recoveryTime).ToString());
      DialogWindow.DlgType dlgType =  DialogWindow.DlgType.ManyChoices;
      string dlgMessageID = "MES_Town_Confirm_AutoBattle_StaminaShortage";
      DialogManyChoicesParam manyChoicesParam = new DialogManyChoicesParam();
      manyChoicesParam.choiceInfoes = new List<DialogManyChoicesParam.ChoiceInfo>();
      for (int i = 0; i < 3; i++) {
        DialogManyChoicesParam.ChoiceInfo info = new DialogManyChoicesParam.ChoiceInfo();
        if (i == 0) {
          int maxAmt = Mathf.Min(CalcSpentStamina(), StaminaData.GetMaxStamina());
          parser_.SetPresetText(0, enoughGoldAmt.ToString());
          parser_.SetPresetText(1, (maxAmt - referenceStamina_).ToString());
          parser_.SetPresetText(2, StaminaData.GetRecoveryPrice().ToString());
          parser_.SetPresetText(3, StaminaData.GetRecoveryStep().ToString());
          info.text = parser_.ParseText(TextMng.GetTextObj("MES_Dungeon_Item_StaminaEnoughRecovery").GetDispText(0));
          info.buttonType = GameConst.CommonButtonType.Important;
          info.isOperateInvalid = (currentStamina >= maxStamina);
          info.isFitToMax = true;
          info.fitTextAlignH = Message.AlignH.Left;
        }
        else if (i == 1) {
          parser_.SetPresetText(0, fullGoldAmt.ToString());
          // The discount shows as a whole percent, e.g. 0.25 as 25.
          parser_.SetPresetText(1, ((int)(StaminaData.GetRecoveryDiscount() * 100.0f)).ToString());
          info.text = parser_.ParseText(TextMng.GetTextObj("MES_Dungeon_Item_StaminaRecovery").GetDispText(0));
          info.buttonType = GameConst.CommonButtonType.Important;
          info.isOperateInvalid = (currentStamina >= maxStamina);
          info.isFitToMax = true;
          info.fitTextAlignH = Message.AlignH.Left;
        }
        else {
          info.text = parser_.ParseText(TextMng.GetTextObj("MES_Dungeon_Item_StaminaNoRecovery").GetDispText(0));
          info.buttonType = GameConst.CommonButtonType.Affirmative;
          info.isFitToMax = false;
        }
        manyChoicesParam.choiceInfoes.Add(info);
      }
      dlgWin_.SetLayer(PreDisplayListLayer.NoneLayer);
      dlgWin_.SetFullWidth(true);
      dlgWin_.StartDialog(dlgType, dlgMessageID, manyChoicesParam);
      dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
      dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
      dlgWin_.SetTailDisp(false);
      dlgWin_.SetForefront(true);
      dlgWin_.SetTransparent(false);
      dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }
    /// <summary>
    /// Applies the current scale, then keeps the window inside the scroll background's display area
    /// for world-layer dialogs, or inside the screen rect for other layers.
    /// </summary>
    private void FixDialogPos() {
      float scaleRatio = CalcDialogWindowScaleRatio();
      dlgWin_.SetScale(new Vector3(scaleRatio, scaleRatio, 1.0f));
      if (dlgWin_.GetLayer() == PreDisplayListLayer.CurrentLayer) {
        dlgWin_.FixPos(GetScrollBg().dispArea);
      }
      else {
        dlgWin_.FixPos(GameConst.GetScreenRangeRect());
      }
    }
  }
}
