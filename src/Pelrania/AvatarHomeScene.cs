/*
 * Owns the widgets shared across the avatar flow: the bottom navigation bar, the background and
 * the manual popup. Init creates them, and Update pushes the stored display and operate flags into
 * each one before updating it. Term calls PreDestroy on each widget and drops it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrania
{
  public class AvatarHomeScene
  {
    /// <summary>
    /// Set through SetDisp and SetOperate, and pushed to the widgets only on the next Update.
    /// </summary>
    bool isDisp_;           // 表示
    bool isOperate_;        // 操作
    HomeNaviBar homeNaviBar_;      // 下部のバー
    AvatarEditBg bg_; // 背景
    ManualPopup manualPopup_;  //マニュアルポップアップ

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public AvatarHomeScene()
    {
    }

    /// <summary>
    /// 毎フレーム更新
    /// </summary>
    public void Update()
    {
      UpdateHomeNaviBar();
      UpdateBg();
      UpdateManualPopup();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init()
    {
      homeNaviBar_ = new HomeNaviBar();
      solritor.Debug.Assert(homeNaviBar_ != null);
      // Only an initial value: AvatarEditSeqObj sets the bar mode again every frame.
      homeNaviBar_.SetMode(HomeNaviBar.Mode.AvatarEdit);

      bg_ = new AvatarEditBg();
      solritor.Debug.Assert(bg_ != null);

      //メニューポップアップ
      manualPopup_ = new ManualPopup();
      solritor.Debug.Assert(manualPopup_ != null);
      
      isDisp_ = false;
      isOperate_ = false;
    }

    /// <summary>
    /// 後始末
    /// </summary>
    public void Term()
    {
      // The null checks make a second Term call do nothing.
      if (manualPopup_ != null)
      {
        manualPopup_.PreDestroy();
        manualPopup_ = null;
      }
      if (bg_ != null)
      {
        bg_.PreDestroy();
        bg_ = null;
      }
      if (homeNaviBar_ != null)
      {
        homeNaviBar_.PreDestroy();
        homeNaviBar_ = null;
      }
    }

    /// <summary>
    /// 表示設定
    /// </summary>
    public void SetDisp(bool isDisp)
    {
      isDisp_ = isDisp;
    }

    /// <summary>
    /// 操作設定
    /// </summary>
    public void SetOperate(bool isOperate)
    {
      isOperate_ = isOperate;
    }

    /// <summary>
    /// 下部バーの取得
    /// </summary>
    public HomeNaviBar GetHomeNaviBar()
    {
      return homeNaviBar_;
    }

    /// <summary>
    /// メニューポップアップの取得
    /// </summary>
    public ManualPopup GetManualPopup()
    {
      return manualPopup_;
    }

    /// <summary>
    /// ボタン操作中か
    /// </summary>
    public bool IsOperating()
    {
      // Only the navigation bar counts here; the popup and background are not checked.
      if (homeNaviBar_ != null && homeNaviBar_.IsOperating())
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// 下部バー更新
    /// </summary>
    private void UpdateHomeNaviBar()
    {
      if (homeNaviBar_ != null)
      {
        homeNaviBar_.SetDisp(isDisp_);
        homeNaviBar_.SetOperate(isOperate_);
        homeNaviBar_.Update();
      }
    }

    /// <summary>
    /// 背景更新
    /// </summary>
    private void UpdateBg()
    {
      if (bg_ != null)
      {
        bg_.SetDisp(isDisp_);
        // The background is shown or hidden with the others, but it never accepts input.
        bg_.SetOperate(false);
        bg_.Update();
      }
    }

    /// <summary>
    /// マニュアルポップアップ更新
    /// </summary>
    private void UpdateManualPopup()
    {
      if (manualPopup_ != null)
      {
        manualPopup_.SetDisp(isDisp_);
        manualPopup_.SetOperate(isOperate_);
        manualPopup_.Update();
      }
    }
  }
}
