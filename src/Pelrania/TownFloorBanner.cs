/*
 * Builds and drives a three-part dungeon header for the town screen: a banner image, a main bar
 * with the dungeon name, and a sub bar with a second text. The constructor creates one window
 * button and one message control per part through UIMng, and PreDestroy deletes them again. Each
 * Update first advances the enter animation, which yields dispOfsRatio_, then places, sizes, fades
 * and redraws every part from that ratio. SetupDungeon picks the dungeon, loads its banner texture
 * asynchronously, and decides which texts are drawn. All layout comes from static size and
 * position helpers that stack the parts below the navigation bar.
 */
using System;
using UnityEngine;


namespace Pelrania
{
    /// @brief ダンジョン部屋ボタンクラス
    public class TownFloorBanner : CommonPartsBase
    {
        //-----------------------------------------------------------
        // [constants] 定数の設定

        // ボタン表示位置Z座標
        private const float BTN_POS_Z = -17.25f;

        // バー表示位置Z座標
        private const float MAIN_BAR_POS_Z = -17.27f;
        private const float SUB_BAR_POS_Z = -17.27f;

        // メッセージ表示位置Z座標
        private const float MSG_POS_Z = -17.29f;

        // バナー解像度
        private const float BNR_RES_SIZE_X = 512f;
        private const float BNR_RES_SIZE_Y = 128f;

        // バナー表示最大高さ
        private const float BNR_DISP_RATIO_MAX_Y = 0.2f;

        // メインバー表示高さ
        private const float MAIN_BAR_DISP_SIZE_Y = 48f;

        // サブバー文字メッセージ表示高さ
        private const float SUB_BAR_MSG_DISP_SIZE_Y = 24f;

        // 文字メッセージカラー
        private static Color g_msgColor = Color.white;

        // 文字メッセージエッジカラー
        private static Color g_msgEdgeColor = Color.black;

        // メイン文字メッセージ高さ比率
        private const float MAIN_BAR_MSG_DISP_SIZE_RATIO_Y = 0.6f;

        // 文字メッセージ左側マージン比率
        private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_LX = 0.015f;

        // 文字メッセージ右側マージン比率
        private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_RX = 0.025f;

        // 文字メッセージ上側マージン比率
        private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_TY = 0.05f;

        // 文字メッセージ下側マージン比率
        private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_BY = 0.05f;

        // メインバー文字メッセージ左側マージン比率
        private const float MAIN_BAR_MSG_DISP_MARGIN_RATIO_LX = 0.015f;

        // メインバー文字メッセージ右側マージン比率
        private const float MAIN_BAR_MSG_DISP_MARGIN_RATIO_RX = 0.025f;

        // 文字メッセージ解像度
        private const float MSG_RES_SIZE_Y = 32f;

        // バー出現時間
        private const int BAR_ENTER_TIME = 30;

        // 出現ステップ
        private enum EnterStep { NONE, DISP }

        // ボタンID
        public enum BTN_ID
        {
            /// <summary>
            /// The enum order is used as the index into g_winInfoList, g_msgInfoList and
            /// btnInfoes_, so all three must keep this order; NUM is the part count used by every
            /// loop.
            /// </summary>
            BANNER,
            MAIN_BAR,
            SUB_BAR,
            NUM,
        }

        //-----------------------------------------------------------
        // [structs]  構造体の定義

        // ボタン情報
        private struct BtnInfo
        {
            public bool                 isDisp;     // 表示状態
            public bool                 isOperate;  // 操作状態
            public UIWindowButtonCtrl   btnCtrl;    // ボタンコントロールクラス
            public UIMessageCtrl        msgCtrl;    // メッセージコントロールクラス

            /// <summary>
            /// msgText and msgDrawSize cache the last text and layout size drawn into the font, so
            /// SetupButtonDisp redraws only when one of them changes.
            /// </summary>
            public string msgText;    // メッセージテキスト
            public string msgSubText; // メッセージサブテキスト
            public Vector2 msgDrawSize; // 描画サイズ

            // コンストラクタ
            public BtnInfo(bool _isDisp, bool _isOperate) {
                // The controls start as null; Init fills them in after the UI manager has created
                // the matching controls.
                isDisp =_isDisp;
                isOperate = _isOperate;
                btnCtrl = null;
                msgCtrl = null;

                msgText = null;
                msgSubText = null;
                msgDrawSize = Vector2.zero;
            }

        }

        //-----------------------------------------------------------
        // [variables] 変数の宣言

        // ダンジョンID
        private String    dungeonID_;

        // 出現ステップ
        private int   enterStep_      = 0;

        // 出現カウンタ
        private float  enterCount_     = 0.0f;

        // 出現制御
        private float  dispOfsRatio_   = 0.0f;
        

        // ボタン情報
        private TownFloorBanner.BtnInfo[] btnInfoes_;

        // パーサー
        private TextTagParser parser_ = null;


        // バー情報設定
        private static UIWindowButtonBuildInfo[] g_winInfoList =
        {
            // バナー
            new UIWindowButtonBuildInfo("WinTowFBBnr", Vector3.zero, Vector2.zero,
                                        GameConst.CommonInventoryBarUvs, false, 0, 0, 0,
                                        "common/button_01", ""),
            // メインバー
            new UIWindowButtonBuildInfo("WinTowFBMB", Vector3.zero, Vector2.zero,
                                        GameConst.CommonShopMainBarUvs, true, 0, 0, 0,
                                        "common/button_01", ""),
            // サブバー
            new UIWindowButtonBuildInfo("WinTowFBSB", Vector3.zero, Vector2.zero,
                                        GameConst.CommonShopMainBarUvs, true, 0, 0, 0,
                                        "common/button_01", ""),
        };

        // メッセージ情報設定
        static private UIMessageBuildInfo[] g_msgInfoList =
        {
            // バナー
            new UIMessageBuildInfo("MsgTowFBBnr", Vector3.zero, Vector2.zero,
                                   ""),
            // メインバー
            new UIMessageBuildInfo("MsgTowFBMB", Vector3.zero, Vector2.zero,
                                   ""),
            // サブバー
            new UIMessageBuildInfo("MsgTowFBSB", Vector3.zero, Vector2.zero,
                                   ""),
        };

        //-----------------------------------------------------------
        // [constructor/destructor] コンストラクタ・デストラクタの定義

        // コンストラクタ
        /// @brief コンストラクタ
        public TownFloorBanner() : base() {

            // 初期化
            Init();
        }


        // プリデストラクタ
        /// @brief プリデストラクタ
        public void PreDestroy()
        {
            // 終端処理
            Term();
        }

        //-----------------------------------------------------------
        // [general method] 一般的なメソッドの定義

        // 更新
        /// @brief 更新
        public void Update()
        {
            // バー出現
            ProcEnter();
            
            // ボタン表示セットアップ
            SetupButtonDisp();
        }

        // UIの有効設定
        /// @param[in] isUIEnable UIの有効フラグ
        /// @brief UIの有効設定
        public void SetUIEnable(bool isUIEnable)
        {
            // Controls that were not found stay null and are skipped. SetupButtonDisp enables
            // every control again on each Update, so a disable set here only holds until the next
            // Update.
            if (btnInfoes_ != null) {
                for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    if (btnCtrl != null) {
                        btnCtrl.SetEnable(isUIEnable);
                    }
                    // 表示メッセージクラス取得
                    UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
                    if (msgCtrl != null) {
                        msgCtrl.SetEnable(isUIEnable);
                    }
                }
            }
        }


        // 表示設定
        /// @param[in] isDisp 表示設定     
        /// @brief 表示設定
        public override void SetDisp(bool isDisp)
        {
            // 表示設定
            SetDisp(isDisp, false);
        }

        // 表示設定
        /// @param[in] isDisp 表示状態
        /// @param[in] isImmediately 即時フラグ
        /// @brief 表示設定
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            // Stored even when the controls are gone, because SetupButtonDisp and ProcEnter read
            // isDisp_ every frame.
            isDisp_ = isDisp;
            
            // ボタン表示設定
            if (btnInfoes_ != null) {
                for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                    // 表示ウィンドウクラス取得
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    if (btnCtrl != null) {
                        // A part is shown only when both the whole header and that part's own flag
                        // are on.
                        btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
                    }
                    
                    // 表示メッセージクラス取得
                    UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
                    if (msgCtrl != null) {
                        msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
                    }
                }
            }
        }
        
        // 操作中か
        /// @return  操作中ならtrue
        /// @brief 操作中か
        public bool IsOperating()
        {
            // ボタンの操作状態をチェック
            if (btnInfoes_ != null) {
                // True as soon as any single part reports that it is being operated; false after
                // Term, when the array is null.
                for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    if (btnCtrl != null && btnCtrl.IsOperating()) {
                        return true;
                    }
                }
            }
            return false;
        }


        // ボタンを全て初期化状態にする
        /// @brief ボタン初期化
        public void ResetAllButton()
        {
            if (btnInfoes_ != null) {
                for (int i = 0; i < (int)BTN_ID.NUM; i++) {
                    // WindowButtonクラス取得
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    if (btnCtrl != null) {
                        btnCtrl.Reset();
                    }
                }
            }
        }


        // ボタン表示設定
        /// @param[in] id   ボタンID
        /// @param[in] isDisp  ボタン表示フラグ
        /// @brief ボタン表示設定
        public void SetButtonDisp(BTN_ID id, bool isDisp)
        {
            if (btnInfoes_ != null) {
                // BtnInfo is a struct, so the flag must be written through the array element;
                // writing to a local copy would be lost. The value takes effect on the next
                // Update.
                btnInfoes_[(int)id].isDisp = isDisp;
            }
        }

        // ボタン操作設定
        /// @param[in] id   ボタンID
        /// @param[in] isOperate ボタン操作フラグ
        /// @brief ボタン操作設定
        public void SetButtonOperate(BTN_ID id, bool isOperate)
        {
            if (btnInfoes_ != null) {
                btnInfoes_[(int)id].isOperate = isOperate;
            }
        }


        // ボタン決定チェック
        /// @param[in] id   ボタンID
        /// @brief ボタン決定チェック
        public bool IsButtonDecide(BTN_ID id)
        {
            if (btnInfoes_ != null) {
                // WindowButtonクラス取得
                UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
                if (btnCtrl != null) {
                    // SetupButtonDisp resets a decided button on every Update, so a decision is
                    // only visible between the input and the next Update.
                    return btnCtrl.IsDecide();
                }
            }
            return false;
        }


        // ダンジョンセットアップ
        public void SetupDungeon(string dungeonID)
        {
            // Repeating the current ID does nothing. Because dungeonID_ starts as null, a first
            // call with null also returns here.
            if (dungeonID == dungeonID_) {
                return;
            }
            // ダンジョンID設定
            dungeonID_ = dungeonID;

            if (btnInfoes_ != null)
            {
                // Index 0 is BTN_ID.BANNER; only the banner texture changes per dungeon.
                UIWindowButtonCtrl btnCtrl = btnInfoes_[0].btnCtrl;
                if (btnCtrl != null)
                {
                    // The static template is cloned so that changing the path and UVs does not
                    // alter the shared build info used to create the control.
                    UIWindowButtonBuildInfo winInfo = g_winInfoList[0].Clone();
                    if (!String.IsNullOrEmpty(dungeonID_))
                    {
                        // With a dungeon, the banner shows the whole image (full UVs) from that
                        // dungeon's scroll background; without one, it falls back to the shared
                        // button texture and its inventory bar UVs.
                        winInfo.resPath_ = GetDungeonBannerResourcePath(dungeonID_);
                        winInfo.uvs_ = GameConst.CommonFullUvs;
                    }
                    else
                    {
                        winInfo.resPath_ = "common/button_01";
                        winInfo.uvs_ = GameConst.CommonInventoryBarUvs;
                    }
                    // ダンジョンバナーのアセットバンドルをロードしてから再設定
                    string loadedDungeonID = dungeonID_;
                    // The ID is copied into a local so that the callback reloads and unloads the
                    // bundle it asked for, even if dungeonID_ changes before the load completes.
                    DataLoader.LoadAssetBundleIntoMemory(loadedDungeonID,
                        () =>
                        {
                            // After the reload, the button's resource path matches the dungeon
                            // path, which is what makes IsDungeonBannerResourceLoaded true and
                            // lets the banner fade in.
                            btnCtrl.Reload(winInfo);
                            DataLoader.UnloadAssetBundleFromMemory(loadedDungeonID, false);
                        }
                    );
                }
            }
        }

        // ダンジョンのバナー画像がロード済みか
        public bool IsDungeonBannerResourceLoaded(string dungeonID)
        {
            if (btnInfoes_ != null)
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)BTN_ID.BANNER].btnCtrl;
                if (btnCtrl != null && !String.IsNullOrEmpty(dungeonID))
                {
                    // Compares the path the banner currently uses with the path this dungeon
                    // needs; a null or empty ID is never treated as loaded.
                    return btnCtrl.GetResourcePath() == GetDungeonBannerResourcePath(dungeonID);
                }
            }
            return false;
        }
        
        // ダンジョンバナー画像パスを取得
        private string GetDungeonBannerResourcePath(string dungeonID)
        {
            BattleDataHelper.BattleBgInfo info = BattleDataHelper.SearchBattleBgInfoByDungeonID(dungeonID);
            // The path is built as "<dungeonID from the lookup>/scrollbg/<scrollBgName>".
            return info.dungeonID + "/scrollbg/" + info.scrollBgName;
        }

        // 出現リセット
        public void ResetEnter()
        {
            // 出現ステップを変更
            ChangeEnterStep((int)EnterStep.NONE);

            // スクロールオフセット制御
            dispOfsRatio_ = 1.0f;
        }

        
        //-----------------------------------------------------------
        // [inner method] 内部的なメソッドの定義

        // 初期化
        private void Init() {

            // 初期化
            isDisp_       = false;
            // isDisp_ starts false, so nothing appears until SetDisp(true) is called.
            isOperate_    = true;
            
            // A null ID makes the banner transparent and leaves both bar texts empty until
            // SetupDungeon sets a dungeon.
            dungeonID_ = null;

            // 出現ステップを変更
            ChangeEnterStep((int)EnterStep.NONE);

            // スクロールオフセット制御
            dispOfsRatio_ = 1.0f;

            // 処理を開始

            // ボタン情報を作成
            // バー表示管理クラスを作成
            btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
            // The array holds one BtnInfo per BTN_ID entry, all created visible and operable.
            solritor.Debug.Assert(btnInfoes_ != null);

            // ボタン数分繰り返す
            for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
                // 表示情報を作成
                btnInfoes_[i] = new BtnInfo(true, true);
                
                // UIWindowButtonを作る
                UIMng.GetInstance().AddWindowButton(g_winInfoList[i]);

                // UIMessageを作成
                UIMng.GetInstance().AddMessage(g_msgInfoList[i]);

                // WindowButtonクラスを取得
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(
                        g_winInfoList[i].name_);
                // Controls are found by the fixed names in the build lists; if a lookup fails, the
                // slot stays null and every method skips that part.
                if (btnCtrl != null) {
                    // ボタンクラスを設定
                    btnInfoes_[i].btnCtrl = btnCtrl;
                }

                // メッセージクラスを取得
                UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(
                        g_msgInfoList[i].name_);
                // Only a found message control gets the shared white text with a black edge.
                if (msgCtrl != null) {

                    // メッセージクラスを設定
                    btnInfoes_[i].msgCtrl = msgCtrl;

                    // 文字カラー設定
                    msgCtrl.SetColor(g_msgColor);
                    msgCtrl.SetEdgeColor(g_msgEdgeColor);
                    // Text is left-aligned and vertically centred; message positions are computed
                    // against the left edge of each bar.
                    msgCtrl.SetEdge(true);

                    // 文字整列設定
                    msgCtrl.SetAlign(Message.AlignH.Left,
                                     Message.AlignV.Center);
                }
            }

            // パーサー作成
            CreateTagParser();
        }
        
        // 終端処理
        private void Term() {
            // パーサー破棄
            DestroyTagParser();
            
            // UIMessageを破棄
            UIMng.GetInstance().DeleteMessageList(g_msgInfoList);

            // UIWindowButtonを破棄
            UIMng.GetInstance().DeleteWindowButtonList(g_winInfoList);
            
            // バー表示管理クラスを破棄
            if (btnInfoes_ != null) {
                // Setting the array to null makes every public method a no-op after PreDestroy.
                btnInfoes_ = null;
            }
        }
        

        // バー出現処理
        private void ProcEnter() {

            // 出現ステップ分け
            switch (enterStep_) {

            // 何もしない
            case (int)EnterStep.NONE:
                // 出現待ち
                if ((enterCount_ += 1f) >= 2f) {
                    // 出現へ
                    ChangeEnterStep((int)EnterStep.DISP);
                }

                // スクロールオフセット制御
                dispOfsRatio_ = 1.0f;
                // The NONE step waits two Update calls, counted per call rather than by time, and
                // keeps the parts fully offset (ratio 1) until the DISP step begins.
                break;

            // 出現
            case (int)EnterStep.DISP:
                // 表示設定
                if (isDisp_) {
                    // カウンタ増加
                    enterCount_ += 60f*Time.deltaTime;
                    {
                        // In DISP the counter advances at 60 per second of Time.deltaTime, one per
                        // frame at 60 fps, so the enter takes 30 frames there. The counter is
                        // clamped to BAR_ENTER_TIME and only grows while the header is displayed,
                        // so a hidden header pauses the animation.
                        if (enterCount_ > (float)(BAR_ENTER_TIME)) {
                            enterCount_ = (float)(BAR_ENTER_TIME);
                        }
                    }
                }

                // 完了判定
                if (enterCount_ >= BAR_ENTER_TIME) {
                    // スクロールオフセット制御
                    dispOfsRatio_ = 0.0f;
                }
                else {
                    // サイン
                    dispOfsRatio_ = 1.0f - Mathf.Sin(MathUtil.RAD_90 * enterCount_ / (float)(BAR_ENTER_TIME));
                }
                // At or beyond BAR_ENTER_TIME the ratio is set to exactly 0; before that it
                // follows the sine curve, starting at 1 when the counter is 0.
                break;
            }
        }

        // 選択ステップを変更
        private void ChangeEnterStep(int step) {
            // Kept as an int and compared against the cast EnterStep values in ProcEnter.
            enterStep_ = step;
            // Each step change restarts the counter, so ResetEnter begins the two-call wait again.
            enterCount_ = 0f;
        }

        // ボタン表示設定
        private void SetupButtonDisp() {
            // Called every frame from Update; does nothing after Term.
            if (btnInfoes_ == null) {
                return;
            }

            // ボタン数分繰り返す
            for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
                UIWindowButtonCtrl btnCtrl  = btnInfoes_[i].btnCtrl;
                UIMessageCtrl msgCtrl  = btnInfoes_[i].msgCtrl;
                // A part needs both its button and its message control, otherwise it is skipped
                // completely.
                if (btnCtrl == null || msgCtrl == null) {
                    continue;
                }

                // Same visibility rule as SetDisp, applied again every frame so that SetButtonDisp
                // changes show up without another SetDisp call.
                bool isDisp = (isDisp_ && btnInfoes_[i].isDisp);
                btnCtrl.SetEnable(true);
                btnCtrl.SetDisp(isDisp);

                // ボタン表示制御
                Vector3 pos = GetButtonSuitableDispPos((BTN_ID)i);
                // The button is sized with the original size, not the clamped one, so the banner
                // keeps its 4:1 shape. GetButtonSuitableDispPos moves it so that its bottom lines
                // up with the clamped area.
                Vector2 dispSize = GetButtonOriginalDispSize((BTN_ID)i);
                
                // 出現オフセット
                Vector3 ofsPos = Vector3.zero;

                // バー出現オフセット
                if (i == (int)BTN_ID.MAIN_BAR) {
                    // X軸を-
                    ofsPos.x = (dispSize.x * 0.5f) * -dispOfsRatio_;
                }
                else if (i == (int)BTN_ID.SUB_BAR) {
                    // X軸を+
                    ofsPos.x = (dispSize.x * 0.5f) * dispOfsRatio_;
                }

                // The main bar slides in from the left and the sub bar from the right, by up to
                // half their width. For example, with a width of 720 and a ratio of 1, the offsets
                // are -360 and +360; both reach 0 when the animation ends.
                btnCtrl.SetPos(   pos + ofsPos);
                btnCtrl.SetSize(dispSize);

                // バナーの場合
                if (i == (int)BTN_ID.BANNER) {
                    // The banner fades in as the ratio falls from 1 to 0.
                    var ratio = 1.0f - dispOfsRatio_;
                    // 読み込み完了していない場合は非表示
                    if (!IsDungeonBannerResourceLoaded(dungeonID_))
                    {
                        // The banner stays transparent until the reloaded texture path matches
                        // this dungeon, and also while no dungeon is set.
                        ratio = 0f;
                    }
                    btnCtrl.SetColor(new Color(1.0f, 1.0f, 1.0f, ratio));
                }
                else if (i == (int)BTN_ID.MAIN_BAR) {
                    // The main bar fades from 0 to fully opaque.
                    btnCtrl.SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f-dispOfsRatio_));
                }
                else if (i == (int)BTN_ID.SUB_BAR) {
                    // The sub bar only reaches half opacity: 0.5 times (1 - ratio).
                    btnCtrl.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.5f*(1f-dispOfsRatio_)));
                }

                // ボタン決定されている場合、決定情報をクリア
                if (btnCtrl.IsDecide()) {
                    // WindowButtonクラスのリセット処理
                    btnCtrl.Reset();
                }

                // メッセージ表示制御
                Vector3 msgPos = GetMessageSuitableDispPos((BTN_ID)i);
                Vector2 msgSize = GetMessageSuitableDispSize((BTN_ID)i);
                // Text is laid out at the 32-unit message resolution and scaled down by msgRatio.
                // For example, a message height of 28.8 gives msgRatio 0.9.
                float msgRatio = msgSize.y / MSG_RES_SIZE_Y;
                // This always makes the y of msgDrawSize equal to MSG_RES_SIZE_Y. For example,
                // (600, 28.8) divided by 0.9 gives (666.7, 32), the layout area in font units.
                Vector2 msgDrawSize = msgSize / msgRatio;

                // The message also gets the bar's slide offset, so the text moves with its bar.
                msgCtrl.SetEnable(true);
                msgCtrl.SetDisp(isDisp);
                msgCtrl.SetPos(   msgPos + ofsPos);
                msgCtrl.SetScale(new Vector3(msgRatio, msgRatio, 1f));

                // Hidden parts skip font work. The banner part never draws text, because only the
                // two bar branches below draw.
                if (isDisp) {

                    TextObj textObj;

                    string msgText = String.Empty;
                    // フォントクラスを取得
                    solritor.Font msgFont = msgCtrl.GetMessage().GetFont();

                    Vector2 drawSize;

                    // Without a dungeon, msgText stays empty, which still counts as a change and
                    // clears the previous drawing.
                    if (i == (int)BTN_ID.MAIN_BAR) {
                        if (!String.IsNullOrEmpty(dungeonID_))
                        {
                            // 名前を描画
                            textObj = TextMng.GetTextObj("MES_" + dungeonID_);
                            // The name text is looked up under the key "MES_" plus the dungeon ID.
                            msgText = textObj.GetDispText(0);
                        }
                        
                        // 描画した時のサイズを計算
                        drawSize = msgFont.GetStringDrawSize(msgText);
                        
                        // The font is redrawn only when the text or the layout size changed since
                        // the last draw; otherwise the existing drawing is kept.
                        if (msgText != btnInfoes_[i].msgText ||
                            msgDrawSize != btnInfoes_[i].msgDrawSize) {

                            float reqSizeX = drawSize.x;
                            // The usable width is 96% of the layout width, after the 1.5% left and
                            // 2.5% right margins.
                            float reqDispSizeX = msgDrawSize.x * (1.0f - MAIN_BAR_MSG_DISP_MARGIN_RATIO_LX - MAIN_BAR_MSG_DISP_MARGIN_RATIO_RX);

                            // 描画サイズを指定のサイズに収まるように調整
                            string drawText = TimelineDataHelper.GetSizeReducedString(msgText, reqSizeX, reqDispSizeX);

                            // 調整したサイズを取得
                            drawSize = msgFont.GetStringDrawSize(drawText);

                            msgFont.ClearDraw();
                            // The string is drawn with its vertical centre on the origin, which
                            // matches the centred alignment set in Init.
                            msgFont.DrawString(drawText, new Vector2(0, drawSize.y * -0.5f), true);

                            // The cache is written through the array element so that it persists
                            // on the struct.
                            btnInfoes_[i].msgText = msgText;
                            btnInfoes_[i].msgDrawSize = msgDrawSize;
                        }
                    }
                    else if (i == (int)BTN_ID.SUB_BAR) {
                        if (!String.IsNullOrEmpty(dungeonID_))
                        {
                            // The sub bar text uses the key "MES_Manual_" plus the dungeon ID.
                            textObj = TextMng.GetTextObj("MES_Manual_" + dungeonID_);
                            msgText = textObj.GetDispText(0);
                        }

                        // 描画した時のサイズを計算
                        drawSize = msgFont.GetStringDrawSize(msgText);

                        // 高さが収まるように調整
                        float dispHeightLimit = dispSize.y * (1.0f - SUB_BAR_MSG_DISP_MARGIN_RATIO_TY - SUB_BAR_MSG_DISP_MARGIN_RATIO_BY);
                        // The limit is the sub bar height minus 5% top and 5% bottom margins,
                        // converted into font units by dividing by msgRatio. For example, a height
                        // of 100 with msgRatio 0.75 gives 90 / 0.75 = 120.
                        dispHeightLimit /= msgRatio;
                        // msgDrawSize.y is 32 here, so the left side equals drawSize.y, the text's
                        // height in font units. A negative limit never triggers shrinking.
                        if ((msgDrawSize.y * (drawSize.y / MSG_RES_SIZE_Y)) > dispHeightLimit && dispHeightLimit >= 0f)
                        {
                            // 収まるサイズに応じて大きさを縮小
                            float reductRatio = dispHeightLimit / (msgDrawSize.y * (drawSize.y / MSG_RES_SIZE_Y));
                            // The text is scaled down to fit. For example, a drawn height of 160
                            // against a limit of 120 gives reductRatio 0.75, so msgRatio goes from
                            // 0.75 to 0.5625.
                            msgSize.y *= reductRatio;
                            msgRatio *= reductRatio;
                            // The y stays at 32 while the x grows by 1 / reductRatio, so a smaller
                            // scale leaves more font-unit width for trimming.
                            msgDrawSize = msgSize / msgRatio;
                            msgCtrl.SetScale(new Vector3(msgRatio, msgRatio, 1f));
                        }

                        if (msgText != btnInfoes_[i].msgText ||
                            msgDrawSize != btnInfoes_[i].msgDrawSize) {

                            float reqSizeX = drawSize.x;
                            // The sub bar uses the same 96% width after its left and right
                            // margins.
                            float reqDispSizeX = (msgDrawSize.x * (1.0f - SUB_BAR_MSG_DISP_MARGIN_RATIO_LX - SUB_BAR_MSG_DISP_MARGIN_RATIO_RX));

                            // 描画サイズを指定のサイズに収まるように調整
                            string drawText = TimelineDataHelper.GetSizeReducedString(msgText, reqSizeX, reqDispSizeX);
                            
                            msgFont.ClearDraw();
                            // Drawn from the origin rather than centred; GetMessageSuitableDispPos
                            // puts that origin just under the sub bar's top edge.
                            msgFont.DrawString(drawText, Vector2.zero, true);

                            btnInfoes_[i].msgText = msgText;
                            btnInfoes_[i].msgDrawSize = msgDrawSize;
                        }
                    }
                }
            }
        }

        
        //-----------------------------------------------------------
        // [static method] 静的なメソッドの定義

        // バー表示位置取得
        /// @return バー表示位置
        /// @brief バー表示位置取得
        static public Vector3 GetSuitableDispPos()
        {
            // バーの表示位置取得
            return GetButtonSuitableDispPos(BTN_ID.BANNER);
        }

        // バー表示サイズ取得
        /// @return バー表示サイズ
        /// @brief バー表示サイズ取得
        static public Vector2 GetSuitableDispSize()
        {
            // バーの表示サイズ取得
            return GetButtonSuitableDispSize(BTN_ID.BANNER);
        }

        // ボタン適切表示位置取得
        /// @param[in] id ボタンID
        /// @return ボタン適切表示位置
        /// @brief ボタン適切表示位置取得
        static public Vector3 GetButtonSuitableDispPos(BTN_ID id)
        {
            // ナビバーの適切表示サイズを取得
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();

            // 自身の適切表示サイズを取得
            Vector2 suitableSize = GetButtonSuitableDispSize(id);

            // 位置とサイズを求める
            Vector3 pos;

            // 解像度を取得
            Vector2 reso = GameConst.GetResolution();
            // 解像度倍率を取得
            float ratio = GameConst.GetResolutionRatio();

            // Y measures from the screen centre, so reso.y * 0.5 / ratio is the top edge in
            // display units; each part is stacked down from the navigation bar.
            switch (id) {
            case BTN_ID.BANNER:
            default:

                // オリジナル画像のサイズで調整
                Vector2 orgDispSize = GetButtonOriginalDispSize(id);
                // naviBarOfs is the height the original banner loses to the clamp; it is 0 when
                // the banner is not clamped.
                float naviBarOfs = (orgDispSize.y > suitableSize.y) ? orgDispSize.y - suitableSize.y : 0f;

                // X軸は中央、Y軸はナビゲーションバーの一つ下で上に合わせ
                pos.x = 0f;
                // This puts the bottom of the full-size banner at the bottom of the clamped area
                // (top - navi - suitable height), and any extra height rises up toward the
                // navigation bar. For example, an original height of 180 against a clamp of 160
                // raises the centre by 20.
                pos.y = reso.y * 0.5f / ratio - (naviBarSize.y + orgDispSize.y*0.5f) + naviBarOfs;
                pos.z = BTN_POS_Z;

                break;

            case BTN_ID.MAIN_BAR:
                
                // X軸は中央、Y軸はナビゲーションバーの一つ下で上に合わせ
                pos.x = 0f;
                // The main bar's top edge touches the bottom of the navigation bar.
                pos.y = reso.y*0.5f / ratio - (naviBarSize.y + suitableSize.y*0.5f);
                pos.z = MAIN_BAR_POS_Z;
                break;

            case BTN_ID.SUB_BAR:
                
                // メインバーの高さを取得
                Vector2 dispSize = GetButtonSuitableDispSize(BTN_ID.MAIN_BAR);

                // X軸は中央、Y軸はメインバーの一つ下で上に合わせ
                pos.x = 0f;
                // The sub bar sits right below the main bar. Because its height is the banner
                // height minus the main bar height, both bars together end where the banner ends.
                pos.y = reso.y*0.5f / ratio - (naviBarSize.y + dispSize.y + suitableSize.y*0.5f);
                pos.z = SUB_BAR_POS_Z;
                break;
            }

            // 位置を返す
            return pos;
        }

        // ボタン適切表示サイズ取得
        /// @param[in] id ボタンID
        /// @return ボタン適切表示サイズ
        /// @brief ボタン適切表示サイズ取得
        static public Vector2 GetButtonSuitableDispSize(BTN_ID id)
        {
            // オリジナルのサイズを取得
            Vector2 dispSize = GetButtonOriginalDispSize(id);

            // Only the banner is clamped; the other parts return their original size unchanged.
            if (id == BTN_ID.BANNER) {
                // オリジナルの表示サイズを取得
                dispSize = GetButtonOriginalDispSize(id);

                // ナビバー、ホームタブの表示サイズを取得
                Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
                // The home tab height is subtracted too, so the available height is the screen
                // minus the navigation bar and the tab.
                Vector2 homeTabSize = HomeTab.GetSuitableDispSize();

                // 解像度を取得
                Vector2 reso = GameConst.GetResolution();
                // 解像度倍率を取得
                float ratio = GameConst.GetResolutionRatio();
                
                // バナーの表示最大サイズを計算
                float dispMaxY = (reso.y / ratio - (naviBarSize.y + homeTabSize.y)) * BNR_DISP_RATIO_MAX_Y;

                // The banner may use at most 20% of that height. For example, (1280 - 100 - 180) *
                // 0.2 = 200, so an original height of 180 stays, while with 800 available it would
                // shrink to 160.
                if (dispSize.y > dispMaxY) {
                    // 高さをDisp最大値以下に制限
                    dispSize.y = dispMaxY;
                }
            }

            // 形を返す
            return dispSize;
        }

        // ボタンオリジナル解像度取得
        /// @param[in] id ボタンID
        /// @return ボタンオリジナル表示サイズ
        /// @brief ボタンオリジナル表示サイズ取得
        static private Vector2 GetButtonOriginalDispSize(BTN_ID id)
        {
            // 表示サイズを求める
            Vector2 dispSize;

            // 解像度を取得
            Vector2 reso = GameConst.GetResolution();
            // 解像度倍率を取得
            float ratio = GameConst.GetResolutionRatio();
            // DIP倍率を取得
            float dipRatio = GameConst.GetDpiRatio();

            switch (id) {
            case BTN_ID.BANNER:
            default:

                // 解像度の横幅一杯分で作成
                dispSize.x = reso.x / ratio;
                // 解像度比率は512:128の4倍
                dispSize.y = dispSize.x * BNR_RES_SIZE_Y / BNR_RES_SIZE_X;

                // The banner fills the whole width with a 512:128 aspect, so its height is a
                // quarter of the width; for example, a width of 720 gives 180.
                break;

            case BTN_ID.MAIN_BAR:

                // 解像度の横幅一杯分で作成
                dispSize.x = reso.x / ratio;
                // 高さは固定サイズをDPI倍率で調整
                dispSize.y = MAIN_BAR_DISP_SIZE_Y / ratio *dipRatio;
                
                // The main bar height is a fixed 48, divided by the resolution ratio and
                // multiplied by the DPI ratio.
                break;

            // This calls GetButtonSuitableDispSize only for the banner and the main bar, whose
            // sizes never lead back to SUB_BAR, so the mutual calls end.
            case BTN_ID.SUB_BAR:

                // 解像度の横幅一杯分で作成
                dispSize.x = reso.x / ratio;
                // バナー取得対応高さを計算
                dispSize.y = GetButtonSuitableDispSize(BTN_ID.BANNER).y - GetButtonSuitableDispSize(BTN_ID.MAIN_BAR).y;
                // The sub bar fills what is left of the clamped banner height below the main bar;
                // it is negative if the main bar is taller than the banner.
                break;
            }

            // 形を返す
            return dispSize;
        }

        
        // メッセージ適切表示位置取得
        /// @param[in] id ボタンID
        /// @return メッセージ適切表示位置
        /// @brief メッセージ適切表示位置取得
        private Vector3 GetMessageSuitableDispPos(BTN_ID id)
        {
            // ボタン適切表示位置取得
            Vector3 buttonPos = GetButtonSuitableDispPos(id);

            // ボタンのオリジナル表示サイズを取得
            Vector2 buttonSize = GetButtonOriginalDispSize(id);

            // 位置を求める
            Vector3 pos = buttonPos;

            // The banner message stays at the banner's centre.
            switch (id) {
            case BTN_ID.BANNER:
            default:

                break;

            // Starts 1.5% of the width inside the bar's left edge, measured from the screen
            // centre.
            case BTN_ID.MAIN_BAR:

                // ボタン中心から横幅の左端少し内側から
                pos.x = buttonSize.x * (-0.5f + MAIN_BAR_MSG_DISP_MARGIN_RATIO_LX);

                break;

            case BTN_ID.SUB_BAR:

                // ボタン中心から横幅の左端少し内側から
                pos.x = buttonSize.x * (-0.5f + SUB_BAR_MSG_DISP_MARGIN_RATIO_LX);
                // The sub bar text origin is 5% of its height below its top edge.
                pos.y = buttonPos.y + buttonSize.y * (0.5f - SUB_BAR_MSG_DISP_MARGIN_RATIO_TY);
                break;
            }

            // All messages share one depth, just in front of the bars and the banner.
            pos.z = MSG_POS_Z;

            // ナビバーのスタミナゲージ表示サイズ
            var staminaDispSize = HomeStamina.GetSuitableDispSize();

            // スタミナゲージ表示部の分
            pos.x += staminaDispSize.x;

            // 位置を返す
            return pos;
        }

        // メッセージ適切表示サイズ取得
        /// @param[in] id ボタンID
        /// @return メッセージ適切表示サイズ
        /// @brief メッセージ適切表示サイズ取得
        private Vector2 GetMessageSuitableDispSize(BTN_ID id)
        {
            // ボタン適切表示サイズを取得
            Vector2 dispSize = GetButtonSuitableDispSize(id);

            // 解像度倍率を取得
            float ratio = GameConst.GetResolutionRatio();
            // DIP倍率を取得
            float dipRatio = GameConst.GetDpiRatio();

            // The banner and main bar text use 60% of the part's suitable height.
            switch (id) {
            case BTN_ID.BANNER:
            case BTN_ID.MAIN_BAR:
            default:

                // ボタン適切表示サイズ分取得
                dispSize.y *= MAIN_BAR_MSG_DISP_SIZE_RATIO_Y;
                break;

            // The sub bar text has a fixed height of 24, adjusted by the resolution ratio and the
            // DPI ratio like the main bar height.
            case BTN_ID.SUB_BAR:

                // 固定サイズをDPI倍率で調整
                dispSize.y = SUB_BAR_MSG_DISP_SIZE_Y / ratio * dipRatio;

                break;
            }

            // ナビバーのスタミナゲージ表示サイズ
            var staminaDispSize = HomeStamina.GetSuitableDispSize();

            // スタミナゲージ表示部の分
            dispSize.x -= staminaDispSize.x;

            // 幅がマイナスにならないようにする
            if (dispSize.x < 0f) {
                // The stamina gauge width is taken off the text width, and clamped at 0 so that a
                // wide gauge cannot give a negative layout width.
                dispSize.x = 0f;
            }

            // 形を返す
            return dispSize;
        }

        // パーサー作成
        private void CreateTagParser() {
            // The parser is created with the header and released in Term through DestroyTagParser.
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }

        // パーサー破棄
        private void DestroyTagParser() {
            // PreDestroy is called before the reference is dropped; a second Term finds null and
            // skips it.
            if (parser_ != null) {
                parser_.PreDestroy();
                parser_ = null;
            }
        }
    }
}
