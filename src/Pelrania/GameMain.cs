/*
 * Unity entry component that sets up the game's global managers once, drives them every frame and
 * tears them down on destroy. Awake disables the configured objects, keeps a single registered
 * instance and runs Init, which creates text, data, sequence, UI and gameplay managers in order.
 * Start begins the title sequence. Update refreshes screen info, time and input, updates the
 * current sequence and then each manager, and reports timing and memory to the FPS counter. Term
 * destroys the managers mostly in reverse creation order.
 */
using solritor;
using System.IO;
using System.Diagnostics;
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// ゲームエントリーポイント
    /// </summary>
    public class GameMain : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake and cleared only by that same instance's OnDestroy.
        /// </summary>
        static private    GameMain instance_;     // インスタンスポインタ
		[SerializeField]  private   GameObject[] disableObjects_;
        /// <summary>
        /// Applied only in debug builds, in Start.
        /// </summary>
        [SerializeField]  private   TownType     debugStartTown_;		
		/// <summary>
		/// When true, Update skips re-reading resolution and screen size every frame.
		/// </summary>
		[SerializeField]  private   bool         isFixScreenInfo_;		
		
        /// <summary>
        /// Static, and pushed to the current sequence every frame, so SetOperate affects it from
        /// the next Update.
        /// </summary>
        static private bool isOperate_ = true;                                // 操作フラグ

        //-------------------------------------------------------------------------

        //-------------------------------------------------------------------------
        // Unity 標準メソッド
        //-------------------------------------------------------------------------
        /// <summary>
        /// 初回更新前呼び出し
        /// </summary>
        private void Awake()
        {
			Handheld.ClearShaderCache();
			
			// Runs before the duplicate check, so a second instance also disables its listed
			// objects.
			foreach (var obj in disableObjects_) {
				obj.SetActive(false);
			}
			
            // Destroys only this component, not its GameObject. OnDestroy then returns early
            // because instance_ is not this.
            if(instance_ != null)
            {
                solritor.Debug.Error("シングルトンオブジェクト" + this + "を多重生成");
                Object.Destroy(this);
                return;
            }
            instance_ = this;

            Init();
        }

        /// <summary>
        /// 初回更新
        /// </summary>
        void Start()
        {
            // The debug start town is written into the debug config before the title sequence
            // starts.
            if (UnityEngine.Debug.isDebugBuild)
            {
                var debugConfig = DebugConfigService.GetConfig();
				debugConfig.TownType = debugStartTown_;
            }

			eeafPlugin.ADINIT();

            // タイトルから
            SequenceMng.GetInstance().Start(SEQID.TITLE, 0);
        }

        /// <summary>
        /// フレーム更新
        /// </summary>
        void Update()
        {
            // 開始
            float start = Time.realtimeSinceStartup;

            // Re-reading every frame picks up screen changes after Init unless fixed via
            // SetFixScreenInfo.
            if (!isFixScreenInfo_)
            {
                GameConst.SetupResolution();
                GameConst.SetupScreenInch();
            }

            // Time and input are refreshed before any sequence runs, so every update this frame
            // sees the same values.
            DateTimeManager.SetupNowDateTime();
            Pad.Update();

            // シーケンスマネージャの制御
            {
                // The current sequence is forced visible and given the global operate flag before
                // its own Update, every frame.
                var seqObj = SequenceMng.GetInstance().GetCurrentSequence();
                if (seqObj != null)
                {
                    seqObj.SetDisp(true);
                    seqObj.SetOperate(isOperate_);
                    seqObj.Update();
                }
            }

            // シーケンスマネージャ
            {
                // The manager update runs after the current sequence's own Update.
                SequenceMng.GetInstance().Update();    
            }

            // ダイアログウィンドウ
            {
                DialogWindowMng.GetInstance().Update();    
            }

            // UIマネージャ
            {
                UIMng.GetInstance().Update();    
            }

            // メッセージマネージャ
            {
                MessageMng.GetInstance().Update();
            }

            // フェード
            {
                FadeMng.GetInstance().Update();
            }

            // Measures only the work between the two realtime reads in this method.
            float end = Time.realtimeSinceStartup;
            DebugFpsCounter.GetInstance().SetCpuTime(end - start);
            DebugFpsCounter.GetInstance().SetResolution(GameConst.GetResolution());
            DebugFpsCounter.GetInstance().SetDpi(GameConst.GetDpi());
            // The long byte count is narrowed to int for the counter.
            DebugFpsCounter.GetInstance().SetUsedMemorySize((int)System.GC.GetTotalMemory(false));
            DebugFpsCounter.GetInstance().ManualUpdate();
        }

        /// <summary>
        /// Draws a fully transparent, empty 1×1 button at the top-left corner on every GUI event.
        /// </summary>
        void OnGUI() {
            GUI.backgroundColor = new Color(1,1,1,0);
            GUI.Button(new Rect(0, 0, 1, 1), string.Empty);
        }
        
        /// <summary>
        /// 破棄時呼び出し
        /// </summary>
        private void OnDestroy()
        {
            // Only the registered instance runs teardown; a rejected duplicate skips it.
            if (instance_ != this)
            {
                return;
            }

			// Restores the system's screen sleep setting.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			
            Term();

            // Cleared last, so a later GameMain can register in its Awake.
            instance_ = null;
        }


        /// <summary>
        /// インスタンス取得
        /// </summary>
        static public GameMain GetInstance() { return instance_; }
        static public GameMain inst      { get { return instance_; } }
		
		public void SetFixScreenInfo(bool isFixScreenInfo)
		{
			isFixScreenInfo_ = isFixScreenInfo;
		}

        /// <summary>
        /// 操作フラグ設定
        /// </summary>
        static public void SetOperate(bool isOperate) { isOperate_ = isOperate; }

        //-------------------------------------------------------------------------
        // 処理：制御
        //-------------------------------------------------------------------------
        /// <summary>
        /// 初期化
        /// </summary>
        private void Init()
        {
            // The listener removes itself in OnPackageInfoLoaded, so it handles the event once.
            SA_Singleton<AndroidAppInfoLoader>.instance.addEventListener(AndroidAppInfoLoader.PACKAGE_INFO_LOADED, OnPackageInfoLoaded);
            SA_Singleton<AndroidAppInfoLoader>.instance.LoadPackageInfo();

            Application.targetFrameRate = 60;

            GameConst.SetupCameras();    // カメラ
            GameConst.SetupResolution(); // 解像度
            GameConst.SetupDpi();        // DPI
            GameConst.SetupScreenInch();

            // Save data is loaded before any manager is created.
            GameSave.Load(null, null);   // セーブデータ

            new solritor.Pad();

            // Text is loaded and made the default set before data and managers are created.
            TextMng.Create();
            TextMng.LoadTextSet(TextMng.TextSetID.Game);
            TextMng.SetDefaultTextSet(TextMng.TextSetID.Game);

            DataLoader.Init();

            // シーケンスマネージャ
            SequenceMng.Create();

            // メッセージマネージャ
            MessageMng.Create();

            // UIマネージャ
            UIMng.Create();

            // ダイアログウィンドウマネージャ
            DialogWindowMng.Create();

            // フェードマネージャ
            FadeMng.Create();

            // Network services start before the player manager is created and are unregistered
            // after it is destroyed.
            NetServiceLocator.Startup();

            PlayerMng.Create();

            PlayerPowerMng.Create();

            BuildingMng.Create();

            SpotMng.Create();

            DungeonMng.Create();

            TimelineMng.Create();
        }

        /// <summary>
        /// 終了
        /// </summary>
        private void Term()
        {
            // Gameplay managers go first. Those with loaded data unload it before their Destroy.
            TimelineMng.Destroy();
            DungeonMng.Destroy();
            SpotMng.UnloadData();   
            SpotMng.Destroy();
            BuildingMng.UnloadData();
            BuildingMng.Destroy();
            PlayerPowerMng.UnloadData();
            PlayerPowerMng.Destroy();
            PlayerMng.Destroy();

            // サービスの登録解除処理はPlayerMngから
            // 切り離したので実行
            NetServiceLocator.UnregisterService();
            // フェードマネージャ
            FadeMng.Destroy();

            // ダイアログウィンドウマネージャ
            DialogWindowMng.Destroy();

            // UIマネージャ
            UIMng.Destroy();

            // メッセージマネージャ
            MessageMng.Destroy();

            // シーケンスマネージャ
            SequenceMng.Destroy();

            // Data and text, set up first in Init, are torn down last.
            DataLoader.Term();
            TextMng.UnloadTextSet(TextMng.TextSetID.Game);
            TextMng.Destroy();
        }
		
		private void OnPackageInfoLoaded() {
			// One-shot handler: it only unsubscribes itself.
			SA_Singleton<AndroidAppInfoLoader>.instance.removeEventListener(AndroidAppInfoLoader.PACKAGE_INFO_LOADED, OnPackageInfoLoaded);
		}

        static  private bool requestUnloadUnusedAssets_;
        /// <summary>
        /// Raised by callers to ask for an unload on the next UnloadUnusedAssets call.
        /// </summary>
        static  public bool requestUnloadUnusedAssets {
            get {
                return requestUnloadUnusedAssets_;
            }
            set {
                requestUnloadUnusedAssets_ = value;
            }
        }

        /// <summary>
        /// Unloads only when requested or forced, then clears the request, so repeated calls do
        /// nothing until it is raised again.
        /// </summary>
        static public void UnloadUnusedAssets(bool force = false) {
            if(requestUnloadUnusedAssets || force) {
                Resources.UnloadUnusedAssets();
                requestUnloadUnusedAssets = false;
            }
        }
    }
}
