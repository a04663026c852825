/*
 * Sequence object for the asset view. OnInit resets fades, builds an AvatarHomeScene set to the
 * AssetView nav mode, and builds an AssetViewScene. Update runs the home scene, hands at most one
 * nav bar press to the scene, then updates the scene. OnTerm releases the scene and then the home
 * scene, and Update must not run before OnInit.
 */
using UnityEngine;

namespace Pelrania
{
  public class AssetViewSeqObj : SequenceObj
  {
    // ホームシーン
    private AvatarHomeScene homeScene_;

    // シーン
    private AssetViewScene scene_;

    public AssetViewSeqObj(SEQID seqID)
    {
      Init(seqID);
    }

    private void Init(SEQID seqID)
    {
      // 登録
      this.seqID_ = seqID;

      // 一時停止設定
      isPause_ = false;
    }

    // 終了処理
    private void Term()
    {
    }

    // 更新
    public override void Update()
    {
      // ホームシーン更新
      homeScene_.Update();

      // HomeNaviBar結果の照合
      DispatchHomeNaviBarResult();

      // シーン更新
      scene_.Update();
    }

    // 初期化が呼ばれた
    public override void OnInit(SEQID prevSeqID, int param)
    {
      // フェードマネージャのリセット
      FadeMng.GetInstance().Reset();

      // ホームシーン作成
      homeScene_ = new AvatarHomeScene();
      homeScene_.Init();
      homeScene_.SetDisp(true);
      homeScene_.SetOperate(true);

      // ナビバーのモードはディフォルトの場合、探索Windowとなっているので、待機にする
      homeScene_.GetHomeNaviBar().SetMode(HomeNaviBar.Mode.AssetView);
  
      // シーンを作成する
      scene_ = new AssetViewScene();
      scene_.Init();
    }

    // 終了が呼ばれた
    public override void OnTerm(bool isAbort)
    {
      // シーンを解放する
      scene_.Term();
      scene_ = null;

      // ホームシーン解放
      homeScene_.Term();
      homeScene_ = null;
    }

    // 戻りが呼ばれた
    public override void OnReturn(SEQID retSeqID, int param)
    {
    }

    // ホームシーンを取得する
    public AvatarHomeScene GetHomeScene()
    {
      return homeScene_;
    }

    // HomeNaviBar結果の照合
    private void DispatchHomeNaviBarResult()
    {
      bool isBackspaceKeyDown = false;
      // On Android the Escape key code is the system back key; it is handled below as a HOME
      // press.
      if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
      {
          isBackspaceKeyDown = true;
      }
      // ホームナビボタン
      for (int btnId = ((int)HomeNaviBar.BTN_ID.HOME); btnId < ((int)HomeNaviBar.BTN_ID.NUM); btnId++)
      {
        bool isInputDown = false;
        isInputDown |= homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)btnId);
        // 戻るキーは HOMEボタンにも割り当てておく
        if (btnId == ((int)HomeNaviBar.BTN_ID.HOME))
        {
          isInputDown |= isBackspaceKeyDown;
        }

        // 入力検知
        if (isInputDown != false)
        {
          homeScene_.GetHomeNaviBar().ResetAllButton();
          scene_.DoHomeNaviBarButtonCommand((HomeNaviBar.BTN_ID)btnId);

          // 一つ入力検知出来れば処理は終了
          break;
        }
      }
    }
  }
}
