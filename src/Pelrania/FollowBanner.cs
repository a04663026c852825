/*
 * Shows a follow banner: a full-width bar with a player's name and counts, Follow and Follower
 * buttons, and the player's item icon, all parented under one GameObject. Init registers a window
 * button and a message control per BTN_ID with UIMng, finds each by name and keeps them in
 * btnInfoes_; Term removes them in reverse order. Each Update recomputes position and size from
 * the resolution, DPI and navigation bar, then lays out the icon, the buttons and their texts.
 * Callers feed player data and counts through setters. Button text is redrawn only when these
 * values or a slot's draw size differ from the copies kept from the last redraw.
 */
using System.Text;
using UnityEngine;

namespace Pelrania
{
    //[フォローバナークラス]
    public class FollowBanner : CommonPartsBase
    {
        //ボタンID.
        public enum BTN_ID
        {
            /// <summary>
            /// This order indexes g_winInfoList, g_msgInfoList and btnInfoes_, so all three must
            /// keep the same order.
            /// </summary>
            FOLLOW = 0, //フォローボタン.
            FOLLOWER,   //フォロワーボタン.
            BANNER,     //バナーボタン.

            /// <summary>
            /// NUM is the slot count that sizes btnInfoes_ and bounds every loop.
            /// </summary>
            NUM,
        };

        //ボタン座標Z.
        private const float BTN_POS_Z = -17.16f;
        //バナー座標Z.
        private const float BNR_POS_Z = -17.14f;
        //メッセージ座標Z.
        private const float MSG_POS_Z = -17.18f;
        //基本描画横サイズ.
        private const float BASE_DISP_SIZE_X = 256.0f;
        //基本描画縦サイズ.
        private const float BASE_DISP_SIZE_Y = 96.0f;

        //アイコン描画比率Max横.
        private const float ITEM_ICON_DISP_RATIO_MAX_X = 0.2f;
        //アイコン描画オフセット比率横.
        private const float ITEM_ICON_DISP_OFS_RATIO_X = 0.55f;
        //アイコン描画オフセット比率縦.
        private const float ITEM_ICON_DISP_OFS_RATIO_Y = 0.0f;
        //アイコン描画サイズ比率横.
        private const float ITEM_ICON_DISP_SIZE_RATIO_X = 0.75f;
        //アイコン描画サイズ比率縦.
        private const float ITEM_ICON_DISP_SIZE_RATIO_Y = 0.75f;

        //ボタンメッセージリソース縦サイズ.
        private const float BTN_MSG_RES_SIZE_Y = 52.0f;

        //メッセージリソース縦サイズ.
        private const float MSG_RES_SIZE_Y = 144.0f;

        //ボタン情報管理構造体.
        private struct BtnInfo
        {
            /// <summary>
            /// Combined with the banner-wide isDisp_ in SetupButtonDisp; both must be true for the
            /// button to show.
            /// </summary>
            public bool isDisp;     //ボタン表示フラグ(ボタンだけサイズ変更とかしても対応できるように追加した感じ).
            /// <summary>
            /// Combined with the banner-wide isOperate_ to decide input, and also used to pick the
            /// disabled animation.
            /// </summary>
            public bool isOperate;  //ボタン操作フラグ(ボタンだけ準備中状態にしたいときなどに).
            /// <summary>
            /// Forces the pressed look without focus; ignored for the banner slot.
            /// </summary>
            public bool isPress;    //ボタン状態フラグ(ONボタンにしても実際に押下を受けてない時のために).
            public UIWindowButtonCtrl btnCtrl;
            public UIMessageCtrl msgCtrl;
            /// <summary>
            /// Message draw size (button size divided by message scale) last used to draw this
            /// slot's text; a change triggers a redraw.
            /// </summary>
            public Vector2 msgDrawSize; //メッセージ描画サイズcm.

            // コンストラクタ.
            public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
            {
                isDisp = _isDisp;
                isOperate = _isOperate;
                isPress = _isPress;
                btnCtrl = null;
                msgCtrl = null;
                msgDrawSize = Vector2.zero;
            }
        };

        //メッセージ用テキストタグパーサ.
        private TextTagParser parser_;

        //データ.
        private PlayerData player_;
        /// <summary>
        /// Values the banner shows; callers set them and SetupButtonDisp reads them.
        /// </summary>
        private int followNum_;
        private int followerNum_;
        private int followSlotNum_;

        //メッセージ表示データ.
        private PlayerData msgPlayer_;
        /// <summary>
        /// Copies of player_ and the counts, taken at the end of SetupButtonDisp. Comparing against
        /// them decides whether the texts need redrawing.
        /// </summary>
        private int msgFollowNum_;
        private int msgFollowerNum_;
        private int msgFollowSlotNum_;

        //親オブジェクト.
        private GameObject base_;

        //ボタン情報管理.
        BtnInfo[] btnInfoes_;

        //プレイヤーアイテムアイコン.
        private ShopStockItemIcon icon_;

        //基準表示座標.
        private Vector3 baseDispPos_;
        //基準表示サイズ.
        private Vector2 baseDispSize_;
        //表示Z値範囲.
        private float dispRangeZ_;

        //コンストラクタ.
        public FollowBanner(GameObject parentObj)
        {
            // Builds the icon, controls and parser immediately; PreDestroy undoes this.
            Init(parentObj);
        }

        ///ボタンウィンドウ作成情報.
        private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[]
        {
            new UIWindowButtonBuildInfo("WinFolBFng", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveLButtonUvs,  true, 0, 1, 0, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("WinFolBFer", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveRButtonUvs,  true, 0, 1, 0, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("WinFolBBnr", Vector3.zero, Vector2.zero, GameConst.CommonListBarUvs,            false,0, 0, 0, "common/button_01", string.Empty),
        };
        //メッセージウィンドウ作成情報.
        private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
        {
            new UIMessageBuildInfo("MsgFolBFng", Vector3.zero, Vector2.one, null), //ボタンランク用エフェクトはテクスチャの絵に合わせて色が変化に変更するのでRGBA指定しない.
            new UIMessageBuildInfo("MsgFolBFer", Vector3.zero, Vector2.one, null), //ボタンランク用エフェクトはテクスチャの絵に合わせて色が変化に変更するのでRGBA指定しない.
            new UIMessageBuildInfo("MsgFolBBnr", Vector3.zero, Vector2.one, null),
        };

        //プリデストラクタ.
        public void PreDestroy()
        {
            // Releases everything Init created. Afterwards btnInfoes_ and the icon are null, so
            // the methods that check them do nothing.
            Term();
        }

        //アップデート.
        public void Update()
        {
            // Position, size and Z range are recomputed every frame, so values given through
            // SetDispPos, SetDispSize and SetDispRangeZ are replaced at the next Update.
            baseDispPos_ = GetSuitableDispPos();
            baseDispSize_ = GetSuitableDispSize();
            dispRangeZ_ = -0.2f;

            // The icon is laid out before the buttons; both read the base position and size set
            // just above.
            SetupIconDisp();
            SetupButtonDisp();
        }

        //ゲームオブジェクト取得.
        public GameObject GetGameObject()
        {
            return base_;
        }

        //コントロールのUIEnable/Disable切り替え.
        public void SetUIEnable(bool isUIEnable)
        {
            if(btnInfoes_ != null)
            {
                for(int i = 0;i < (int)BTN_ID.NUM;++i)
                {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
                    if(btnCtrl != null)
                    {
                        btnCtrl.SetEnable(isUIEnable);
                    }
                    if(msgCtrl != null)
                    {
                        msgCtrl.SetEnable(isUIEnable);
                    }
                }
            }
        }

        //描画フラグ設定.
        public override void SetDisp(bool isDisp)
        {
            // Forwards with isImmediately false.
            SetDisp(isDisp, false);
        }

        //描画フラグ設定2.
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            // The flag is stored even when no controls exist, and SetupButtonDisp and
            // SetupIconDisp reapply it on each Update.
            isDisp_ = isDisp;
            if(btnInfoes_ != null)
            {
                for(int i = 0;i < (int)BTN_ID.NUM;++i)
                {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
                    if(btnCtrl != null)
                    {
                        btnCtrl.SetDisp(isDisp_, isImmediately);
                    }
                    if(msgCtrl != null)
                    {
                        msgCtrl.SetDisp(isDisp_, isImmediately);
                    }
                }
            }

            if(icon_ != null)
            {
                icon_.SetDisp(isDisp_, isImmediately);
            }
        }

        //プレイヤーデータを設定.
        public void SetPlayerData(PlayerData player)
        {
            player_ = player;
        }

        //プレイヤーデータを取得.
        public PlayerData GetPlayerData()
        {
            return player_;
        }

        //フォロー人数を設定.
        public void SetFollowNum(int followNum)
        {
            followNum_ = followNum;
        }

        //フォロワー人数を設定.
        public void SetFollowerNum(int followerNum)
        {
            followerNum_ = followerNum;
        }

        //フォロースロット数を設定.
        public void SetFollowSlotNum(int followSlotNum)
        {
            followSlotNum_ = followSlotNum;
        }

        //いずれかのボタンの操作中かチェック.
        public bool IsOperating()
        {
            if(btnInfoes_ != null)
            {
                for(int i = 0;i < (int)BTN_ID.NUM;++i)
                {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    // True as soon as any button's control reports it is being operated.
                    if(btnCtrl != null && btnCtrl.IsOperating())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //全ボタン初期化.
        public void ResetAllButton()
        {
            if(btnInfoes_ != null)
            {
                for(int i = 0;i < (int)BTN_ID.NUM;++i)
                {
                    UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                    if(btnCtrl != null)
                    {
                        btnCtrl.Reset();
                    }
                }
            }
        }

        //ボタンの表示切り替え.
        public void SetButtonDisp(BTN_ID id, bool isDisp)
        {
            if(btnInfoes_ != null)
            {
                // btnInfoes_ holds structs, so the element is written in place through the array
                // index; the flag takes effect on the next Update.
                btnInfoes_[(int)id].isDisp = isDisp;
            }
        }

        //ボタンの操作切り替え.
        public void SetButtonOperate(BTN_ID id, bool isOperate)
        {
            if(btnInfoes_ != null)
            {
                btnInfoes_[(int)id].isOperate = isOperate;
            }
        }

        //ボタンの押下状態切り替え.
        public void SetButtonPress(BTN_ID id, bool isPress)
        {
            if(btnInfoes_ != null)
            {
                btnInfoes_[(int)id].isPress = isPress;
            }
        }

        //ボタンが決定されたかチェック.
        public bool IsButtonDecide(BTN_ID id)
        {
            // Only the button control's decision is checked. SetupButtonDisp resets the banner
            // slot's decision on each Update, so it is seen only until then.
            if(btnInfoes_ != null)
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
                if(btnCtrl != null && btnCtrl.IsDecide())
                {
                    return true;
                }
            }
            return false;
        }

        //アイコンボタン初期化.
        public void ResetIconButton()
        {
            if(icon_ != null)
            {
                icon_.ResetButton();
            }
        }

        // アイコンボタンが決定されたかチェック.
        public bool IsIconButtonDecide()
        {
            if(icon_ != null)
            {
                return icon_.IsButtonDecide();
            }
            return false;
        }

        //アイコンボタンが決定された所に保持されているプレイヤーデータを取得.
        public PlayerData GetIconButtonPlayerData()
        {
            // Returns null when no icon exists.
            if(icon_ != null)
            {
                return icon_.GetPlayerData();
            }
            return null;
        }

        //内部：初期化.
        private void Init(GameObject parentObj)
        {
            //データ.
            isDisp_ = false;
            player_ = null;
            followNum_ = 0;
            followerNum_ = 0;
            followSlotNum_ = 0;

            //レンダー反映メッセージデータ.
            msgPlayer_ = null;
            msgFollowNum_ = 0;
            msgFollowerNum_ = 0;
            msgFollowSlotNum_ = 0;

            //基準表示座標.
            baseDispPos_ = Vector3.zero;
            //基準表示サイズ.
            baseDispSize_ = Vector2.zero;
            //表示Z値範囲.
            dispRangeZ_ = 0.0f;

            //親オブジェクト生成.
            base_ = new GameObject("FollowBanner");
            solritor.Debug.Assert(base_ != null);

            if(parentObj != null)
            {
                // Without a parent object the banner root stays at the scene root.
                base_.transform.parent = parentObj.transform;
            }

            //アイコン生成.
            icon_ = new ShopStockItemIcon(base_);
            solritor.Debug.Assert(icon_ != null);

            //ボタン情報管理生成.
            btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
            solritor.Debug.Assert(btnInfoes_ != null);
            // Each slot starts shown, operable and not pressed.
            for(int i = 0; i < (int)BTN_ID.NUM; ++i)
            {
                //ボタン状態フラグ表示初期化/操作初期化/押下初期化.
                btnInfoes_[i] = new BtnInfo(true, true, false);

                // Each control is added from its build info and then looked up by the same name to
                // get the control reference.
                UIMng.GetInstance().AddWindowButton(g_winInfoList[i]);
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_winInfoList[i].name_);
                btnInfoes_[i].btnCtrl = btnCtrl;

                UIMng.GetInstance().AddMessage(g_msgInfoList[i]);
                UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
                btnInfoes_[i].msgCtrl = msgCtrl;

                // Parenting under base_ groups all controls beneath the banner root.
                if(base_ != null)
                {
                    if(btnCtrl != null)
                    {
                        btnCtrl.SetParentGameObject(base_);
                    }
                    if(msgCtrl != null)
                    {
                        msgCtrl.SetParentGameObject(base_);
                    }
                }
            }

            //タグパーサ作成.
            CreateTagParser();
        }

        //内部：終了.
        private void Term()
        {
            //タグパーサ破棄.
            DestroyTagParser();

            //ボタン情報管理破棄.
            if(btnInfoes_ != null)
            {
                // Slots are torn down in reverse order, with the message control before the button
                // control.
                for(int i = (int)BTN_ID.NUM-1; i >= 0; --i)
                {
                    if(btnInfoes_[i].msgCtrl != null)
                    {
                        // Each control is detached from base_ before DeleteControl; base_ itself
                        // is destroyed last, after the controls and icon are released.
                        btnInfoes_[i].msgCtrl.SetParentGameObject(null);
                        UIMng.GetInstance().DeleteControl(btnInfoes_[i].msgCtrl);
                        btnInfoes_[i].msgCtrl = null;
                    }
                    if(btnInfoes_[i].btnCtrl != null)
                    {
                        btnInfoes_[i].btnCtrl.SetParentGameObject(null);
                        UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
                        btnInfoes_[i].btnCtrl = null;
                    }
                }

                btnInfoes_ = null;
            }

            //アイコン破棄.
            if(icon_ != null)
            {
                icon_.PreDestroy();
                icon_ = null;
            }

            //親オブジェクト破棄.
            if(base_ != null)
            {
                GameObject.Destroy(base_);
                base_ = null;
            }
        }

        //現在の解像度・DPIで適切な表示座標を取得.
        public static Vector3 GetSuitableDispPos()
        {
            // The banner sits directly below the navigation bar, so the bar's height is needed
            // here.
            Vector2 navibarSuitableDispSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 suitableDispSize = GetSuitableDispSize();

            Vector3 suitableDispPos;
            Vector2 resolution = GameConst.GetResolution();
            float dispRatio = GameConst.GetResolutionRatio();

            suitableDispPos.x = 0.0f; // センタリング表示させるので横は0.バナー描画サイズに自分が合わせるように拡縮する.
            // Y is half the screen height in display units minus the navigation bar height and
            // half the banner height, which puts the banner's top edge against the bar. Example:
            // resolution.y 1920 and ratio 2 give 480; with a bar of 50 and a banner of 96 the
            // center is 480 - (50 + 48) = 382.
            suitableDispPos.y = (((resolution.y * 0.5f) / dispRatio) - (navibarSuitableDispSize.y + (suitableDispSize.y * 0.5f)));//この場合は、画面の上側から出す通常の座標を取る.
            suitableDispPos.z = BNR_POS_Z;

            return suitableDispPos;
        }

        //現在の解像度・DPIで適切な描画サイズを取得.
        public static Vector2 GetSuitableDispSize()
        {
            Vector2 suitableDispSize;
            float dispRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();

            // Width spans the whole screen; height scales the base 96 by the DPI and screen-inch
            // factors.
            suitableDispSize.x = GameConst.GetResolution().x / dispRatio;
            suitableDispSize.y = (BASE_DISP_SIZE_Y / dispRatio) * dpiRatio;

            //インチに依存する拡縮率を適用.
            suitableDispSize.y *= GameConst.scaleByScreenInch;

            //アイコンが項目画面の項目みたいになるのを防止.
            float suitableDispSizeYRatioMax = suitableDispSize.x * ITEM_ICON_DISP_RATIO_MAX_X;
            // Height is capped at 0.2 of the width. Example: width 1080 caps height at 216, so a
            // computed 288 becomes 216 while 150 stays.
            if(suitableDispSize.y > suitableDispSizeYRatioMax)
            {
                suitableDispSize.y = suitableDispSizeYRatioMax;
            }

            return suitableDispSize;
        }

        //内部：ボタンの現在の解像度・DPIで適切な表示座標を取得.
        private Vector3 GetButtonSuitableDispPos(BTN_ID id)
        {
            Vector3 suitableDispPos = Vector3.zero;

            // FOLLOW sits at the banner center and FOLLOWER 0.3 widths to its right, both 0.25
            // heights below center. Example: a 1080x200 banner puts FOLLOWER 324 to the right and
            // both buttons 50 below.
            if(id == BTN_ID.FOLLOW || id == BTN_ID.FOLLOWER)
            {
                //センタリング表示させるのでfix値.
                if(id == BTN_ID.FOLLOW)
                {
                    suitableDispPos.x = baseDispPos_.x + (baseDispSize_.x * 0.0f);
                }
                else if(id == BTN_ID.FOLLOWER)
                {
                    suitableDispPos.x = baseDispPos_.x + (baseDispSize_.x * 0.3f);
                }

                suitableDispPos.y = baseDispPos_.y + (baseDispSize_.y * -0.25f);
                // Buttons use their own Z constant; the banner slot keeps the base Z.
                suitableDispPos.z = BTN_POS_Z;
            }
            else if(id == BTN_ID.BANNER)
            {
                suitableDispPos = baseDispPos_;
            }

            return suitableDispPos;
        }

        //内部：ボタンの現在の解像度・DPIで適切な描画サイズを取得.
        private Vector2 GetButtonSuitableDispSize(BTN_ID id)
        {
            Vector2 suitableDispSize = Vector2.zero;

            if(id == BTN_ID.FOLLOW || id == BTN_ID.FOLLOWER)
            {
                // Each small button is 0.3 of the banner width and 0.4 of its height, e.g. 324x80
                // for a 1080x200 banner; the banner slot uses the full size.
                suitableDispSize.x = (baseDispSize_.x * 0.3f);
                suitableDispSize.y = (baseDispSize_.y * 0.4f);
            }
            else if(id == BTN_ID.BANNER)
            {
                suitableDispSize = baseDispSize_;
            }

            return suitableDispSize;
        }

        //描画座標を設定.
        public void SetDispPos(Vector3 dispPos)
        {
            baseDispPos_ = dispPos;
        }

        //描画サイズを設定.
        public void SetDispSize(Vector2 dispSize)
        {
            baseDispSize_ = dispSize;
        }

        //描画Z値範囲を設定.
        public void SetDispRangeZ(float dispRangeZ)
        {
            dispRangeZ_ = dispRangeZ;
        }

        //内部：ボタン表示べたざし.
        private void SetupButtonDisp()
        {
            if(btnInfoes_ == null)
            {
                return;
            }

            for(int i = 0;i < (int)BTN_ID.NUM;++i)
            {
                //コントロールが無ければ描画処理中止.
                UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
                UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
                // If either control of a slot is missing, the method returns, so later slots and
                // the cached message values are left as they were this frame.
                if(btnCtrl == null || msgCtrl == null)
                {
                    return;
                }

                //ボタンの表示/操作/押下状態を判定.
                bool isDisp = this.isDisp_ && btnInfoes_[i].isDisp;
                bool isOperate = this.isOperate_ && btnInfoes_[i].isOperate;
                bool isPress = (UIMng.GetInstance().GetFocusControl() == btnCtrl) || btnInfoes_[i].isPress;

                if(i == (int)BTN_ID.BANNER)
                {
                    // バナーは押下フォーカスしない
                    isPress = false;
                }

                //ボタン操作前後は必ず強制的に全情報をセットする.
                btnCtrl.SetEnable(true);
                btnCtrl.SetDisp(isDisp);
                btnCtrl.SetInput(isOperate);

                //現在の解像度・DPIに適切な描画情報を取得.
                Vector3 buttonDispPos = GetButtonSuitableDispPos((BTN_ID)i);
                // This position and size drive both the button and its message. The disabled
                // animation set below shows the on or off look instead of the disabled one when
                // only the banner-wide operate flag is off.
                Vector2 buttonDispSize = GetButtonSuitableDispSize((BTN_ID)i);

                //ボタンの表示座標を上層から移動.
                btnCtrl.SetPos(buttonDispPos);
                //ボタンの表示サイズを上層から拡縮.
                btnCtrl.SetSize(buttonDispSize);

                //現在のフォーカス状態に合わせてアニメーションNoを切り替え.
                btnCtrl.SetOffAnimNo(isPress ? g_winInfoList[i].animNoOn_ : g_winInfoList[i].animNoOff_);
                //無効状態でフォーカス中はアニメーションNoを切り替え.
                btnCtrl.SetDisableAnimNo(!isOperate_ && btnInfoes_[i].isOperate ? (isPress ? g_winInfoList[i].animNoOn_ : g_winInfoList[i].animNoOff_) : g_winInfoList[i].animNoDisable_);

                //バナーの決定を取ったら初期化しておく.
                if(i == (int)BTN_ID.BANNER)
                {
                    // The banner's decision is cleared on every Update, so callers must check
                    // IsButtonDecide(BANNER) before the next Update.
                    if(btnCtrl.IsDecide())
                    {
                        btnCtrl.Reset();
                    }
                }

                //現在の解像度・DPIでメッセージのサイズ.
                float msgScale = 1.0f;
                if(i == (int)BTN_ID.FOLLOW || i == (int)BTN_ID.FOLLOWER)
                {
                    // Message scale maps the resource height (52 for buttons, 144 for the banner)
                    // onto the button's height. Example: an 80-high button gives 80 / 52 ≈ 1.54.
                    msgScale = buttonDispSize.y / BTN_MSG_RES_SIZE_Y;
                }
                else if(i == (int)BTN_ID.BANNER)
                {
                    msgScale = buttonDispSize.y / MSG_RES_SIZE_Y;
                }

                //現在の解像度・DPIで合わせたメッセージ表示用情報.
                Vector3 msgDispPos = new Vector3(buttonDispPos.x, buttonDispPos.y, MSG_POS_Z);
                // Dividing by the scale turns the button size back into message units, so its
                // height always equals the resource height; e.g. 324x80 becomes about 210.6x52.
                Vector2 msgDrawSize = buttonDispSize / msgScale;

                //メッセージの表示/描画サイズ/表示座標/スケールをセット.
                msgCtrl.SetEnable(true);
                msgCtrl.SetDisp(isDisp);
                msgCtrl.SetPos(msgDispPos);
                msgCtrl.SetScale(new Vector3(msgScale, msgScale, 1));
                // Text color follows the pressed look.
                msgCtrl.SetColor(isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);

                //マイページプレイヤーデータを取得.
                PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;

                //内部：候補更新時はメッセージ文字列を組み直す.
                if(player_ != msgPlayer_ || followNum_ != msgFollowNum_ || followerNum_ != msgFollowerNum_ || followSlotNum_ != msgFollowSlotNum_ || msgDrawSize != btnInfoes_[i].msgDrawSize)
                {
                    //メッセージ設定フォント生成.
                    StringBuilder workSb = new StringBuilder();
                    TextObj textObj;

                    solritor.Font font = msgCtrl.GetMessage().GetFont();
                    // The slot's previous drawing is cleared and its text fully redrawn. This runs
                    // only when the player, a count or this slot's draw size has changed since the
                    // last redraw.
                    font.ClearDraw();

                    Vector2 strSize;
                    //表示テキスト＆描画.
                    if(i == (int)BTN_ID.FOLLOW || i == (int)BTN_ID.FOLLOWER)
                    {
                        workSb.Length = 0;

                        if(i == (int)BTN_ID.FOLLOW)
                        {
                            textObj = TextMng.GetTextObj("MES_Follow_Banner_Follow");
                            workSb.Append(textObj.GetDispText(0));
                        }
                        else if(i == (int)BTN_ID.FOLLOWER)
                        {
                            textObj = TextMng.GetTextObj("MES_Follow_Banner_Follower");
                            workSb.Append(textObj.GetDispText(0));
                        }

                        if(workSb.Length > 0)
                        {
                            string movedStr = workSb.ToString();
                            strSize = font.GetStringDrawSize(movedStr);
                            // Offsetting by half the measured size centers the label on the
                            // button.
                            font.DrawString(movedStr, (strSize * -0.5f), true);
                        }
                    }
                    else if(i == (int)BTN_ID.BANNER)
                    {
                        workSb.Length = 0;

                        if(player_ != null)
                        {
                            // The banner text starts with the player's name, drawn at -0.275 of
                            // the draw width and -0.425 of its height.
                            workSb.Append(player_.Name);
                        }

                        if(workSb.Length > 0)
                        {
                            string movedStr = workSb.ToString();
                            font.DrawString(movedStr, new Vector2(msgDrawSize.x * -0.275f, msgDrawSize.y * -0.425f), true);
                        }

                        workSb.Length = 0;

                        // The player's own banner (same PlayerID as MyPlayer) gets the slot-count
                        // text and others get the plain count text. Presets 0 and 1 receive the
                        // follow count and the slot count before parsing.
                        if(player_ != null && myPlayer != null && player_.PlayerID == myPlayer.PlayerID)
                        {
                            textObj = TextMng.GetTextObj("MES_Follow_Banner_PlayerSlotNum");
                        }
                        else
                        {
                            textObj = TextMng.GetTextObj("MES_Follow_Banner_PlayerNum");
                        }
                        parser_.SetPresetText(0, followNum_.ToString());
                        parser_.SetPresetText(1, followSlotNum_.ToString());
                        workSb.Append(parser_.ParseText(textObj.GetDispText(0)));

                        if(workSb.Length > 0)
                        {
                            string movedStr = workSb.ToString();
                            strSize = font.GetStringDrawSize(movedStr);
                            font.DrawString(movedStr, new Vector2(msgDrawSize.x * 0.125f, msgDrawSize.y * 0.05f) + -strSize, true);
                        }
                        
                        workSb.Length = 0;
                        
                        textObj = TextMng.GetTextObj("MES_Follow_Banner_PlayerNum");

                        parser_.SetPresetText(0, followerNum_.ToString());
                        workSb.Append(parser_.ParseText(textObj.GetDispText(0)));

                        if(workSb.Length > 0)
                        {
                            string movedStr = workSb.ToString();
                            strSize = font.GetStringDrawSize(movedStr);
                            // The follower count reuses the plain count text with preset 0 set to
                            // followerNum_. It is anchored at 0.425 of the width, where the follow
                            // count uses 0.125.
                            font.DrawString(movedStr, new Vector2(msgDrawSize.x * 0.425f, msgDrawSize.y * 0.05f) + -strSize, true);
                        }
                    }

                    //メッセージ情報を記憶.
                    btnInfoes_[i].msgDrawSize = msgDrawSize;
                }
            }

            //基準メッセージ情報を記憶.
            msgPlayer_ = player_;
            // These copies are taken after the loop, so every slot in the loop compares against
            // the same earlier values.
            msgFollowNum_ = followNum_;
            msgFollowerNum_ = followerNum_;
            msgFollowSlotNum_ = followSlotNum_;
        }

        //内部：アイコン描画.
        private void SetupIconDisp()
        {
            if(icon_ == null)
            {
                return;
            }

            // Icon x is the banner's left edge plus 0.55 of its height, y is the center, and z
            // moves by dispRangeZ_ * 0.3 from the base (-0.06 with the -0.2 set in Update).
            // Example: width 1080 and height 200 at x 0 give x = -540 + 110 = -430.
            Vector3 iconPos = new Vector3(
                    baseDispPos_.x + (baseDispSize_.x * -0.5f) + (baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_X),
                    baseDispPos_.y + (baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y),
                    baseDispPos_.z + (dispRangeZ_ * 0.3f)
            );
            // The icon is a square of 0.75 of the banner height, e.g. 150 for 200.
            Vector2 iconSize = new Vector2(
                baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_X,
                baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_Y
            );

            icon_.SetDisp(isDisp_);
            icon_.SetOperate(isOperate_);
            icon_.SetPlayerData(player_);
            icon_.SetPos(iconPos);
            icon_.SetSize(iconSize);
            // The icon acts as a button only when a player is set, and its button rectangle
            // matches the icon.
            icon_.SetButtonUse(player_ == null ? false : true);
            icon_.SetButtonPos(iconPos);
            icon_.SetButtonSize(iconSize);
            icon_.Update();
        }

        //内部：タグパーサ作成.
        private void CreateTagParser()
        {
            // SetupButtonDisp uses the parser for the count texts; PreDestroy releases it through
            // DestroyTagParser.
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }

        //内部：タグパーサ破棄.
        private void DestroyTagParser()
        {
            if(parser_ != null)
            {
                parser_.PreDestroy();
                parser_ = null;
            }
        }
    };
}
