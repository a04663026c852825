/*
 * Manages five sprite buttons and two rows of three text messages, all registered with the shared
 * UI manager and looked up there by name on each use. Init registers the controls and starts them
 * hidden and without input. Update reapplies display, input, position, scale and colour every
 * frame, using the menu-wide flags and the per-button flags. Term unregisters the controls.
 * Callers poll IsButtonDecide by BTN_ID and push text with SetValueMessage by PROP_ID, so both
 * enums have to stay in the same order as the build and position tables.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
    /*
     ****************************************
     * クラスの定義
     ****************************************
     */
    // 敵図鑑のメニューを管理するクラスです.
    public class EnemyViewMenu : EnemyViewPartsBase
    {
        //***************************************************************
        // 定義
        //***************************************************************
        private struct BtnInfo
        {
            /// <summary>
            /// Per-button flags, combined by AND with the menu-wide isDisp_ and isOperate_ in
            /// SetupButtonDisp.
            /// </summary>
            public bool isDisp;     // 表示判定.
            public bool isOperate;  // 操作判定.

            // コンストラクタ.
            public BtnInfo(bool _isDisp, bool _isOperate)
            {
                isDisp = _isDisp;
                isOperate = _isOperate;
            }
        }

        //***************************************************************
        // 定数
        //***************************************************************
        // 座標.
        private const float POS_Y_BASE = -280.0f;
        /// <summary>
        /// Buttons sit at z -10 and messages at z -11.
        /// </summary>
        private const float POS_Z = -10.0f;
        private const float MSG_POS_Z = -11.0f;
        
        // アイテムボタンのサイズ.
        private const float BTN_RES_SIZE_X = 40.0f;   // リソース座標.
        private const float BTN_RES_SIZE_Y = 40.0f;
        /// <summary>
        /// A resource size of 40 times BTN_SCALE 2 gives the display size of 80; SetupButtonDisp
        /// applies only the scale.
        /// </summary>
        private const float BTN_DISP_SIZE_X = 80.0f;  // 表示座標.
        private const float BTN_DISP_SIZE_Y = 80.0f;
        private const float BTN_SCALE_X = 2.0f;       // 表示スケール.
        private const float BTN_SCALE_Y = 2.0f;

        // メッセージのスケール.
        private const float TITLE_MSG_SCALE_X = 0.5f;
        private const float TITLE_MSG_SCALE_Y = 0.5f;
        /// <summary>
        /// Value text is drawn at 0.375, smaller than the 0.5 used for title text.
        /// </summary>
        private const float VALUE_MSG_SCALE_X = 0.375f;
        private const float VALUE_MSG_SCALE_Y = 0.375f;

        //***************************************************************
        // 内部変数
        //***************************************************************
        private BtnInfo[] btnInfoes_;       // ボタンの状態.

        // UIコントロールビルド情報.
        private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]
        {
            new UISpriteButtonBuildInfo("BtnMnIP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_05_off", "avatar_edit_button_05_on", "avatar_edit_button_05_on", "avatar_edit/button/avatar_edit_01.uss", ""),
            new UISpriteButtonBuildInfo("BtnMnIN", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_04_off", "avatar_edit_button_04_on", "avatar_edit_button_04_on", "avatar_edit/button/avatar_edit_01.uss", "BtnMnIP"),
            new UISpriteButtonBuildInfo("BtnMnMP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_05_off", "avatar_edit_button_05_on", "avatar_edit_button_05_on", "avatar_edit/button/avatar_edit_01.uss", "BtnMnIP"),
            new UISpriteButtonBuildInfo("BtnMnMN", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_04_off", "avatar_edit_button_04_on", "avatar_edit_button_04_on", "avatar_edit/button/avatar_edit_01.uss", "BtnMnIP"),
            new UISpriteButtonBuildInfo("BtnMnCP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_04_off", "avatar_edit_button_04_on", "avatar_edit_button_04_on", "avatar_edit/button/avatar_edit_01.uss", "BtnMnIP")
        };

        // 敵ID、モーション、モーション再生ボタンの座標.
        private static Vector2[] g_propButtonPos = new Vector2[]
        {
            new Vector2(-130.0f, 300.0f),   // 敵ID前へ.
            new Vector2( -50.0f, 300.0f),   // 敵ID後へ.
            new Vector2( 130.0f, 300.0f),   // モーション前へ.
            new Vector2( 210.0f, 300.0f),   // モーション後へ.
            new Vector2(-120.0f, 360.0f),   // モーション再生.
        };

        // メッセージのUIコントロールビルド情報.
        private static UIMessageBuildInfo[] g_titleMsgInfoList = new UIMessageBuildInfo[]
        {
            new UIMessageBuildInfo("MsgMnIT", Vector3.zero, Vector2.one, "敵"),
            new UIMessageBuildInfo("MsgMnMT", Vector3.zero, Vector2.one, "モーション"),
            new UIMessageBuildInfo("MsgMnCT", Vector3.zero, Vector2.one, "再生")
        };

        // 値メッセージのUIコントロールビルド情報.
        private static UIMessageBuildInfo[] g_valueMsgInfoList = new UIMessageBuildInfo[]
        {
            new UIMessageBuildInfo("MsgMnIV", Vector3.zero, Vector2.one, ""),
            new UIMessageBuildInfo("MsgMnMV", Vector3.zero, Vector2.one, ""),
            new UIMessageBuildInfo("MsgMnCV", Vector3.zero, Vector2.one, "")
        };

        // 敵ID、モーションとモーション再生ボタンのメッセージの座標.
        private static Vector2[] g_titleMsgPos = new Vector2[]
        {
            new Vector2(-210.0f, 310.0f),   // 敵ID.
            new Vector2(  50.0f, 310.0f),   // モーション.
            new Vector2(-210.0f, 370.0f),   // モーション再生.
        };

        // 敵ID、モーション、モーション再生の値メッセージの座標.
        private static Vector2[] g_valueMsgPos = new Vector2[]
        {
            new Vector2(-210.0f, 290.0f),   // 敵ID.
            new Vector2(  50.0f, 290.0f),   // モーション.
            new Vector2(-210.0f, 350.0f),   // モーション再生.
        };

        //***************************************************************
        // メソッド
        //***************************************************************
        // 更新処理.
        public void Update()
        {
            // Runs buttons, then titles, then values. Each step looks its controls up by name, so
            // Init must have run first.
            SetupButtonDisp();
            SetupTitleMessageDisp();
            SetupValueMessageDisp();
        }

        // 初期化.
        public void Init()
        {
            // アイテムボタンのUIコントロール作成.
            UIMng.GetInstance().AddSpriteButtonList(g_infoList);
            // One entry per BTN_ID, all shown and enabled, indexed in the same order as g_infoList
            // and g_propButtonPos.
            btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
            for (int i = 0; i < (int)BTN_ID.NUM; ++i)
            {
                btnInfoes_[i] = new BtnInfo(true, true);
            }

            // UIコントロール作成.
            UIMng.GetInstance().AddMessageList(g_titleMsgInfoList);
            UIMng.GetInstance().AddMessageList(g_valueMsgInfoList);

            // 初期設定.
            isDisp_ = false;
            // Starts hidden and without input. The immediate SetupButtonDisp applies this to the
            // new buttons before the first Update; the messages are not set up until Update.
            isOperate_ = false;
            SetupButtonDisp();
        }

        // 終了.
        public void Term()
        {
            // UIコントロール削除.
            UIMng.GetInstance().DeleteMessageList(g_valueMsgInfoList);
            // Messages are removed first, then the button flags, and the buttons last.
            UIMng.GetInstance().DeleteMessageList(g_titleMsgInfoList);

            // ボタン状態配列破棄.
            if (btnInfoes_ != null)
            {
                btnInfoes_ = null;
            }

            // UIコントロール削除.
            UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
        }

        // 全ボタンのリセット.
        public void ResetAllButton()
        {
            for (int i = 0; i < (int)BTN_ID.NUM; ++i)
            {
                // Looks up each button by its build name; missing controls are skipped.
                UISpriteButtonCtrl ctrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
                if (ctrl != null)
                {
                    ctrl.Reset();
                }
            }
        }

        // ボタン表示設定.
        public void SetButtonDisp(BTN_ID id, bool isDisp)
        {
            // Only stores the flag; it reaches the control on the next SetupButtonDisp, which
            // Update runs.
            btnInfoes_[(int)id].isDisp = isDisp;
        }
        
        // ボタン操作設定.
        public void SetButtonOperate(BTN_ID id, bool isOperate)
        {
            // Same as SetButtonDisp: the flag is applied on the next Update.
            btnInfoes_[(int)id].isOperate = isOperate;
        }

        // ボタン決定判定.
        public bool IsButtonDecide(BTN_ID id)
        {
            // Reads the control's decide state by BTN_ID through g_infoList; returns false when no
            // control has that name.
            UISpriteButtonCtrl ctrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[(int)id].name_);
            if (ctrl != null)
            {
                return ctrl.IsDecide();
            }
            return false;
        }
        
        // ボタンの表示設定
        private void SetupButtonDisp()
        {
            // 各ボタンについて
            for (int i = 0; i < (int)BTN_ID.NUM; ++i)
            {
                UISpriteButtonCtrl ctrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);

                // 可視判定.
                bool isVisible = false;
                // PROP_TOP to PROP_BTM covers indexes 0 to 4. Buttons in this range are visible
                // and placed from g_propButtonPos; others would keep their build position.
                if (i >= (int)BTN_ID.PROP_TOP && i <= (int)BTN_ID.PROP_BTM)
                {
                    isVisible = true;
                }

                // ボタンの状態設定.
                ctrl.SetEnable(true);
                // A button shows only when the menu flag, its own flag and the range check all
                // allow it; input is combined the same way from the operate flags.
                ctrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp && isVisible);
                ctrl.SetInput(isOperate_ && btnInfoes_[i].isOperate && isVisible);

                // 座標.
                Vector3 pos;
                if (i >= (int)BTN_ID.PROP_TOP && i <= (int)BTN_ID.PROP_BTM)
                {
                    // g_propButtonPos is indexed by the same i, so its order has to match BTN_ID.
                    pos.x = g_propButtonPos[i].x;
                    pos.y = g_propButtonPos[i].y;
                    pos.z = POS_Z;
                }
                else
                {
                    pos = g_infoList[i].pos_;
                }

                // スケール.
                Vector3 scale = new Vector3(BTN_SCALE_X, BTN_SCALE_Y, 1.0f);
                
                // 位置・スケールの変更.
                ctrl.SetPos(pos);
                ctrl.SetScale(scale);
            }
        }

        // タイトルメッセージ表示設定
        private void SetupTitleMessageDisp()
        {
            // Three title messages, one per PROP_ID, indexed in step with g_titleMsgPos.
            for (int i = 0; i < (int)PROP_ID.NUM; ++i)
            {
                UIMessageCtrl ctrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_titleMsgInfoList[i].name_);

                // 状態設定.
                ctrl.SetEnable(true);
                // Title and value messages follow only isDisp_; isOperate_ has no effect on them.
                ctrl.SetDisp(isDisp_);

                // 座標.
                Vector3 pos = new Vector3(g_titleMsgPos[i].x, g_titleMsgPos[i].y, MSG_POS_Z);
                
                // スケール.
                Vector3 scale = new Vector3(TITLE_MSG_SCALE_X, TITLE_MSG_SCALE_Y, 1.0f);

                // 色.
                UnityEngine.Color col = Color.white;

                // 位置変更.
                ctrl.SetPos(pos);
                ctrl.SetScale(scale);
                ctrl.SetColor(col);
            }
        }

        // バリュー表示設定.
        private void SetupValueMessageDisp()
        {
            // Each value message shares its title's x, and sits 20 lower: y 290 against 310, and
            // 350 against 370.
            for (int i = 0; i < (int)PROP_ID.NUM; ++i)
            {
                UIMessageCtrl ctrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_valueMsgInfoList[i].name_);

                // 状態設定.
                ctrl.SetEnable(true);
                ctrl.SetDisp(isDisp_);

                // 座標.
                Vector3 pos = new Vector3(g_valueMsgPos[i].x, g_valueMsgPos[i].y, MSG_POS_Z);

                // スケール.
                Vector3 scale = new Vector3(VALUE_MSG_SCALE_X, VALUE_MSG_SCALE_Y, 1.0f);

                // 色.
                UnityEngine.Color col = Color.white;

                // 位置変更.
                ctrl.SetPos(pos);
                ctrl.SetScale(scale);
                ctrl.SetColor(col);
            }
        }

        // バリューメッセージ更新.
        public void SetValueMessage(PROP_ID propId, string message)
        {
            // propId indexes g_valueMsgInfoList, so PROP_ID.MOTION (1) picks MsgMnMV.
            UIMessageCtrl ctrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_valueMsgInfoList[(int)propId].name_);
            ctrl.StartMessage(message);
        }
        
        //***************************************************************
        // 列挙
        //***************************************************************
        public enum BTN_ID
        {
            ENEMYID_PREV,  // 敵ID前へ.
            ENEMYID_NEXT,  // 敵ID後へ.
            MOTION_PREV,   // モーション前へ.
            MOTION_NEXT,   // モーション後へ.
            CONTROL_PLAY,  // モーション再生.
            /// <summary>
            /// NUM is 5; it sizes btnInfoes_ and bounds the button loops.
            /// </summary>
            NUM,           // 総数.
            /// <summary>
            /// Aliases: PROP_TOP equals ENEMYID_PREV (0), PROP_BTM equals CONTROL_PLAY (4) and
            /// PROP_NUM equals NUM (5).
            /// </summary>
            PROP_TOP = ENEMYID_PREV,
            PROP_BTM = CONTROL_PLAY,
            PROP_NUM = NUM,
        }

        public enum PROP_ID
        {
            ENEMYID, // 敵ID.
            MOTION,  // モーション.
            CONTROL, // 止めるか.
            /// <summary>
            /// NUM is 3; it bounds the message loops and matches the three entries in each message
            /// table.
            /// </summary>
            NUM,     // 総数.
        }
    }
}
