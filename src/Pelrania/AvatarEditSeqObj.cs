/*
 * Runs avatar creation and re-editing as a small state machine over a profile, an edit and a
 * confirm scene, plus a home scene that holds the bottom navigation bar. OnInit builds all scenes
 * up front, copies the current player when re-editing, and picks the first mode. ChangeToProfile,
 * ChangeToEdit and ChangeToConfirm pass data between scenes, start a fade and set nextMode_.
 * Update then applies the switch by turning the old scene off and the new one on, and updates only
 * the active scene. New avatars first load equipment bundles for every job, and OnTerm unloads
 * them.
 */
using UnityEngine;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
  /// <summary>
  /// アバター編集シーケンスクラス
  /// </summary>
  public class AvatarEditSeqObj : SequenceObj
  {
    /// <summary>
    /// モード
    /// </summary>
    public enum MODE
    {
      LOADDATA, // データ読み込み
      PROFILE, // プロフィール入力
      EDIT, // アバターデザイン変更
      CONFIRM, // 確定
      NUM,
    };

    /// <summary>
    /// OnInit の param (MiscScene から指定)
    /// </summary>
    public enum JUMP_MODE
    {
      /// <summary>
      /// OnInit treats 0 as new and any other value as re-edit, so NEW is the only value that leads
      /// to the profile step.
      /// </summary>
      NEW = 0, // 新規作成
      REEDIT, // 再編集
      EQUIP_ACCESSORY, // 再編集・装飾品の設定
    };

    /// <summary>
    /// mode_ is the scene currently driven by Update; nextMode_ is the requested scene, and Update
    /// copies it into mode_ on its next call.
    /// </summary>
    MODE mode_;
    MODE nextMode_;
    /// <summary>
    /// isReedit_ is true for any nonzero OnInit param; isAccessorySet_ is true only when the param
    /// is exactly 2.
    /// </summary>
    bool isReedit_;
    bool isAccessorySet_;

    /// <summary>
    /// The same instance is passed to the edit and confirm scene constructors, and ChangeToEdit
    /// writes profile choices into it.
    /// </summary>
    PlayerData player_;
    AvatarHomeScene homeScene_;
    AvatarProfileScene profScene_;
    AvatarEditScene editScene_;
    AvatarConfirmScene confScene_;

    /// <summary>
    /// Distinct, non-empty equipment IDs whose bundles ChangeToLoadData requested; OnTerm unloads
    /// them. Null before OnInit and after OnTerm.
    /// </summary>
    List<string> loadEquipIDs_;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public AvatarEditSeqObj(SEQID seqID)
    {
      Init(seqID);
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Init(SEQID seqID)
    {
      seqID_ = seqID;
      isPause_ = false;
      isDisp_ = true;
      isOperate_ = true;

      // Placeholder only: OnInit overwrites mode_ with EDIT or LOADDATA.
      mode_ = MODE.PROFILE;
      nextMode_ = mode_;

      isReedit_ = false;

      homeScene_ = null;
      profScene_ = null;
      editScene_ = null;
      confScene_ = null;

      loadEquipIDs_ = null;
    }

    private void Term()
    {
    }

    public override void Update()
    {
      // バー設定
      SetupHomeNaviBarMode();

      // バー表示位置
      homeScene_.SetDisp(isDisp_);
      // バー操作
      homeScene_.SetOperate(isOperate_);
      // バー更新
      homeScene_.Update();

      // バー操作反映
      DispatchHomeNaviBarResult();

      // The old scene is hidden with the immediate flag set, so it vanishes without a transition,
      // and it stops taking input before the new scene's UI is enabled.
      if (nextMode_ != mode_)
      {
        // 次のシーンと異なる場合
        SetSceneUIEnable(mode_, false);
        SetSceneDisp(mode_, false, true);
        SetSceneOperate(mode_, false);

        SetSceneUIEnable(nextMode_, true);
        mode_ = nextMode_;
      }

      // Runs every frame, not only on a switch, so changes to isDisp_ or isOperate_ reach the
      // active scene.
      SetSceneDisp(nextMode_, isDisp_);
      SetSceneOperate(nextMode_, isOperate_);

      // シーンの更新
      UpdateScene(mode_);

      // アバターモデルの監視
      ObserveAvatarModel();
    }

    public override void OnInit(SEQID prevSeqID, int param)
    {
      FadeMng.GetInstance().Reset();

      // Example: param 1 gives re-edit without accessories, 2 gives re-edit with accessories, and
      // 5 also counts as re-edit.
      isReedit_ = (param == 0) ? false : true;
      isAccessorySet_ = (param == 2) ? true : false;

      // プレイヤー初期化
      player_ = new PlayerData();
      solritor.Debug.Assert(player_ != null);
      // If MyPlayer is null, player_ stays a fresh PlayerData, but the flow still starts in EDIT.
      if (isReedit_)
      {
        PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
        if (myPlayer != null)
        {
          player_.FaceData = myPlayer.FaceData.Clone();
          player_.PlayerID = myPlayer.PlayerID;
          player_.Name = myPlayer.Name;
          player_.Job = myPlayer.Job;
          player_.Gender = myPlayer.Gender;
          for (int i = 0; i < (int)PlayerEquipSlot.Num; ++i)
          {
            player_.SetEquip((PlayerEquipSlot)i, myPlayer.GetEquip((PlayerEquipSlot)i));
          }
          for (int i = 0; i < (int)PlayerAccessorySlot.Num; ++i)
          {
            player_.SetAccessory((PlayerAccessorySlot)i, myPlayer.GetAccessory((PlayerAccessorySlot)i));
          }
          player_.BodyEquipDisp = myPlayer.BodyEquipDisp;
        }
      }

      // ホームシーン初期化
      homeScene_ = new AvatarHomeScene();
      solritor.Debug.Assert(homeScene_ != null);
      homeScene_.Init();
      // Every scene starts hidden and inoperable; only the starting mode's scene is switched on
      // after the mode is chosen.
      homeScene_.SetDisp(false);
      homeScene_.SetOperate(false);

      // プロフィールシーン初期化
      profScene_ = new AvatarProfileScene();
      solritor.Debug.Assert(profScene_ != null);
      profScene_.Init();
      profScene_.SetUIEnable(false);
      profScene_.SetDisp(false, true);
      profScene_.SetOperate(false);

      // 編集シーン初期化
      editScene_ = new AvatarEditScene(player_);
      solritor.Debug.Assert(editScene_ != null);
      editScene_.Init(isReedit_, isAccessorySet_);
      editScene_.SetUIEnable(false);
      editScene_.SetDisp(false, true);
      editScene_.SetOperate(false);

      // 確認シーン初期化
      confScene_ = new AvatarConfirmScene(player_);
      solritor.Debug.Assert(confScene_ != null);
      confScene_.Init(isReedit_);
      confScene_.SetUIEnable(false);
      confScene_.SetDisp(false, true);
      confScene_.SetOperate(false);

      // Must exist before ChangeToLoadData runs, because that method clears it without a null
      // check.
      loadEquipIDs_ = new List<string>();

      // モード初期化
      if (isReedit_)
      {
        mode_ = MODE.EDIT;
        nextMode_ = mode_;
        // Re-edit skips loading and profile input; ChangeToEdit also skips copying profile data
        // because isReedit_ is set.
        ChangeToEdit();
      }
      else
      {
        mode_ = MODE.LOADDATA;
        nextMode_ = mode_;
        ChangeToLoadData();
      }
      
      // For LOADDATA these three calls match no switch case and do nothing. The profile scene is
      // enabled later by Update, once nextMode_ changes.
      SetSceneUIEnable(mode_, true);
      SetSceneDisp(mode_, true);
      SetSceneOperate(mode_, true);

      // バー設定
      SetupHomeNaviBarMode();
    }

    /// <summary>
    /// Bundles are unloaded before the scenes are terminated, and the scenes are terminated in
    /// reverse order of creation.
    /// </summary>
    public override void OnTerm(bool isAbort)
    {
      // ロードしたアバタークラス用データを解放する
      if (loadEquipIDs_ != null)
      {
        if (loadEquipIDs_.Count > 0)
        {
          DataLoader.UnloadAssetBundlesFromMemory(loadEquipIDs_, false);
        }
        loadEquipIDs_ = null;
      }

      // クラスデータを解放する
      confScene_.Term();
      confScene_ = null;
      editScene_.Term();
      editScene_ = null;
      profScene_.Term();
      profScene_ = null;
      homeScene_.Term();
      homeScene_ = null;
    }

    public override void OnReturn(SEQID retSeqID, int param)
    {
    }

    /// <summary>
    /// Collects the initial equipment ID of every slot for every PlayerJob, without duplicates. For
    /// example, two jobs with the same ID in one slot add it once. If any IDs are found, a net
    /// dialog is shown while the bundles load, and the callback closes it and moves to the profile.
    /// With no IDs, the method goes straight to the profile.
    /// </summary>
    public void ChangeToLoadData()
    {
      // フェードの調整
      FadeMng.GetInstance().SetFadeRatio(-1f);

      // Cleared so that entering this step again does not keep IDs from an earlier pass.
      loadEquipIDs_.Clear();

      // 職業に必要なデータのロード
      foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
      {
        for (int i = 0; i < (int)PlayerEquipSlot.Num; ++i)
        {
          // 装備IDの取得
          string equipmentID = PlayerDataHelper.GetInitialEquipmentIDByJob(job, (PlayerEquipSlot)i);
          if (!string.IsNullOrEmpty(equipmentID) && !loadEquipIDs_.Contains(equipmentID))
          {
            loadEquipIDs_.Add(equipmentID);
          }
        }
      }
      if (loadEquipIDs_.Count > 0)
      {
        // データ読み込み開始
        NetServiceLocator.GetService().StartNetDialog();
        DataLoader.LoadAssetBundlesIntoMemory(loadEquipIDs_, delegate()
        {
          // データ読み込み終了
          NetServiceLocator.GetService().EndNetDialog();

          // プロフィールに変更
          ChangeToProfile();
        });
      }
      else
      {
        // プロフィールに変更
        ChangeToProfile();
      }
    }

    public void ChangeToProfile()
    {
      if (profScene_ != null)
      {
        profScene_.StartProfile();
      }
      // フェードの調整
      FadeMng.GetInstance().SetFadeRatio(-1f);
      FadeMng.GetInstance().StartFade(0f, 16);
      
      // Takes effect on the next Update, not immediately.
      nextMode_ = MODE.PROFILE;
    }

    /// <summary>
    /// For a new avatar, copies name, job and gender from the profile scene and reapplies the job's
    /// equipment. The face is reset only when the gender actually changed, so returning with the
    /// same gender keeps the edited face.
    /// </summary>
    public void ChangeToEdit()
    {
      // 新規作成時
      if (!isReedit_)
      {
        // 性別を適用する
        bool isGenderChange = false;
        if (profScene_ != null)
        {
          player_.Name = profScene_.GetPlayerName();
          player_.Job = profScene_.GetPlayerJob();
          if (player_.Gender != profScene_.GetPlayerGender())
          {
            player_.Gender = profScene_.GetPlayerGender();
            isGenderChange = true;
          }
        }

        // 装備を適用する
        if (editScene_ != null)
        {
          editScene_.ApplyPlayerJobToAvatarEquipment();
          if (isGenderChange)
          {
            editScene_.SetDefaultFaceData();
          }
        }
      }

      // フェードの調整
      FadeMng.GetInstance().SetFadeRatio(-1f);
      FadeMng.GetInstance().StartFade(0f, 16);
      
      nextMode_ = MODE.EDIT;
    }

    /// <summary>
    /// Always passes the edited face and accessories to the confirm scene, but job equipment only
    /// for a new avatar. StartConfirm then runs even if the edit scene is null.
    /// </summary>
    public void ChangeToConfirm()
    {
      // Editclassから確認シーンに情報を渡す
      if (editScene_ != null && confScene_ != null)
      {
        // 新規作成時
        if (!isReedit_)
        {
          // 装備を適用
          confScene_.ApplyPlayerJobToAvatarEquipment();
        }
        //顔データを適用
        confScene_.SetAvatarFaceData(editScene_.GetAvatarFaceData());
        //アクセサリを適用
        confScene_.SetAccessory(editScene_.GetPlayer());
      }

      if (confScene_ != null)
      {
        confScene_.StartConfirm();
      }

      // フェードの調整
      FadeMng.GetInstance().SetFadeRatio(-1f);
      FadeMng.GetInstance().StartFade(0f, 16);
      
      nextMode_ = MODE.CONFIRM;
    }

    /// <summary>
    /// Leaves nextMode_ unchanged and jumps from the current sequence: to TOWN after re-edit, to
    /// TITLE after creation.
    /// </summary>
    public void ChangeToEnd()
    {
      if (isReedit_)
      {
        SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TOWN, 0);
      }
      else
      {
        SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TITLE, 0);
      }
    }

    /// <summary>
    /// 編集シーンの取得
    /// </summary>
    public AvatarEditScene GetAvatarEditScene()
    {
      return editScene_;
    }

    /// <summary>
    /// This switch and the other per-mode dispatchers below have no LOADDATA or NUM case, so those
    /// modes do nothing.
    /// </summary>
    private void SetSceneUIEnable(MODE mode, bool isEnable)
    {
      switch (mode)
      {
        case MODE.PROFILE:
          if (profScene_ != null)
          {
            profScene_.SetUIEnable(isEnable);
          }
          break;
        case MODE.EDIT:
          if (editScene_ != null)
          {
            editScene_.SetUIEnable( isEnable );
          }
          break;
        case MODE.CONFIRM:
          if (confScene_ != null)
          {
            confScene_.SetUIEnable( isEnable );
          }
          break;
      }
    }

    /// <summary>
    /// Defaults to a non-immediate change, so the scene may show a transition.
    /// </summary>
    private void SetSceneDisp(MODE mode, bool isDisp)
    {
      SetSceneDisp(mode, isDisp, false);
    }

    private void SetSceneDisp(MODE mode, bool isDisp, bool isImmediately)
    {
      switch (mode)
      {
        case MODE.PROFILE:
          if (profScene_ != null)
          {
            profScene_.SetDisp( isDisp, isImmediately );
          }
          break;
        case MODE.EDIT:
          if (editScene_ != null)
          {
            editScene_.SetDisp( isDisp, isImmediately );
          }
          break;
        case MODE.CONFIRM:
          if (confScene_ != null)
          {
            confScene_.SetDisp( isDisp, isImmediately );
          }
          break;
      }
    }

    private void SetSceneOperate(MODE mode, bool isOperate)
    {
      switch (mode)
      {
        case MODE.PROFILE:
          if (profScene_ != null)
          {
            profScene_.SetOperate( isOperate );
          }
          break;
        case MODE.EDIT:
          if (editScene_ != null)
          {
            editScene_.SetOperate(isOperate);
          }
          break;
        case MODE.CONFIRM:
          if (confScene_ != null)
          {
            confScene_.SetOperate(isOperate);
          }
          break;
      }
    }

    /// <summary>
    /// The bar shows AvatarProfile only while the profile is not showing its confirmation view, and
    /// AvatarEdit in edit. Every other case, including a null profile scene, leaves it as None.
    /// </summary>
    private void SetupHomeNaviBarMode()
    {
      HomeNaviBar.Mode navBarMode = HomeNaviBar.Mode.None;
      switch (mode_)
      {
        case MODE.LOADDATA:
          navBarMode = HomeNaviBar.Mode.None;
          break;
        case MODE.PROFILE:
          if (profScene_ != null)
          {
            // 確認表示の場合
            if (profScene_.IsConfirmViewing())
            {
              navBarMode = HomeNaviBar.Mode.None;
            }
            else
            {
              navBarMode = HomeNaviBar.Mode.AvatarProfile;
            }
          }
          break;
        case MODE.EDIT:
          navBarMode = HomeNaviBar.Mode.AvatarEdit;
          break;
        case MODE.CONFIRM:
          navBarMode = HomeNaviBar.Mode.None;
          break;
      }
      homeScene_.GetHomeNaviBar().SetMode(navBarMode);
    }

    /// <summary>
    /// On Android the Escape key counts as a BACK press. Buttons are scanned in BTN_ID order, and
    /// only the first decided one is forwarded, after all bar button states have been reset.
    /// </summary>
    private void DispatchHomeNaviBarResult()
    {
      bool isBackButtonDown = false; // 戻るボタン
      // ESCキー押下
      if ((Application.platform == RuntimePlatform.Android) &&
          Input.GetKeyDown(KeyCode.Escape))
      {
        isBackButtonDown = true;
      }

      // アバター編集
      for (int i = 0; i < (int)HomeNaviBar.BTN_ID.NUM; ++i)
      {
        bool isDecide = homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)i);

        // 戻るボタン特別対処
        if (i == (int)HomeNaviBar.BTN_ID.BACK)
        {
          isDecide = isDecide || isBackButtonDown;
        }

        if (isDecide)
        {
          homeScene_.GetHomeNaviBar().ResetAllButton();
          // Dispatch uses mode_ before Update applies any pending switch, so the command reaches
          // the scene that was active when the button was pressed.
          DispatchHomeNaviBarButtonCommandToScene(mode_, (HomeNaviBar.BTN_ID)i);
          break;
        }
      }
    }

    private void DispatchHomeNaviBarButtonCommandToScene(MODE mode, HomeNaviBar.BTN_ID id)
    {
      switch (mode)
      {
        case MODE.PROFILE:
          if (profScene_ != null)
          {
            profScene_.DoHomeNaviBarButtonCommand(id);
          }
          break;
        case MODE.EDIT:
          if (editScene_ != null)
          {
            editScene_.DoHomeNaviBarButtonCommand(id);
          }
          break;
        case MODE.CONFIRM:
          if (confScene_ != null)
          {
            confScene_.DoHomeNaviBarButtonCommand(id);
          }
          break;
      }
    }

    private void UpdateScene(MODE mode)
    {
      switch (mode)
      {
        case MODE.PROFILE:
          if (profScene_ != null)
          {
            profScene_.Update();
          }
          break;
        case MODE.EDIT:
          if (editScene_ != null)
          {
            editScene_.Update();
          }
          break;
        case MODE.CONFIRM:
          if (confScene_ != null)
          {
            confScene_.Update();
          }
          break;
      }
    }

    /// <summary>
    /// Both models are observed every frame, whatever the current mode.
    /// </summary>
    private void ObserveAvatarModel()
    {
      if ( editScene_ != null )
      {
        editScene_.ObserveAvatarModel();
      }
      if ( confScene_ != null )
      {
        confScene_.ObserveAvatarModel();
      }
    }

    /// <summary>
    /// True only when OnInit received param 2.
    /// </summary>
    public bool IsAccessorySet()
    {
      return isAccessorySet_;
    }

    /// <summary>
    /// モードの取得
    /// </summary>
    public MODE GetMode()
    {
      return mode_;
    }
  }
}
