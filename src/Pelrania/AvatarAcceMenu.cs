/*
 * Builds and lays out an avatar-editing accessory menu along the bottom of the screen. It has five
 * mode buttons, each with an icon, a full-width bar behind them, and three equipment toggle
 * buttons with text labels stacked on the right. Init registers the static build-info tables with
 * the UIMng singleton, looks each control up by name and stores it in per-item state structs; Term
 * deletes the same tables again. Between those calls, Update recomputes every control's
 * visibility, input, position and size from the current resolution each frame. Callers drive the
 * menu through per-button flags and the body and hand flags, and poll IsButtonDecide for presses.
 */
using System;
using UnityEngine;
using solritor;

namespace Pelrania
{
    /// <summary>
    /// Visibility and input are gated twice. The inherited isDisp_ and isOperate_ apply to the
    /// whole menu, and each item's isDisp and isOperate apply to that item. A control is shown only
    /// when both flags are true.
    /// </summary>
    public class AvatarAcceMenu : AvatarEditPartsBase
    {
        public enum BAR_ID
        {
            BAR = 0,
            NUM
        }

        /// <summary>
        /// Order matters here. The value indexes g_infoList, g_iconInfoList and btnInfoes_, and it
        /// is also the slot in the horizontal layout, with 0 leftmost.
        /// </summary>
        public enum BTN_ID
        {
            MODE_HEAD = 0,
            MODE_FACE,
            MODE_BACK,
            MODE_NECK,
            MODE_INNER,
            NUM,
            BTN_MAX = NUM   // AvatarEditScene での呼び名
        }

        /// <summary>
        /// Indexes g_eInfoList, g_buttonMsgInfoList and eBtnInfoes_. GetEquipButtonSuitableDispPos
        /// places lower values higher on screen.
        /// </summary>
        public enum EQUIP_BTN_ID
        {
            RIGHT_HAND = 0,
            LEFT_HAND,
            BODY,
            NUM,
            MAX = NUM   // AvatarEditScene での呼び名
        }

        /// <summary>
        /// Holds one entry per BTN_ID in the same order. Init reads entry i for BTN_ID i, so the
        /// table needs at least BTN_ID.NUM entries. Positions and sizes are zero here because
        /// SetupButtonDisp sets them every frame.
        /// </summary>
        static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
        {
            new UIWindowButtonBuildInfo("BtnAMFac",
            Vector3.zero, Vector2.zero, GameConst.CommonConnectiveLButtonUvs, true, 0, 1, 1, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("BtnAMHai", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true, 0, 1, 1, "common/button_01", "BtnAMFac"),
            new UIWindowButtonBuildInfo("BtnAMEyb", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true, 0, 1, 1, "common/button_01", "BtnAMFac"),
            new UIWindowButtonBuildInfo("BtnAMEye", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveCButtonUvs, true, 0, 1, 1, "common/button_01", "BtnAMFac"),
            new UIWindowButtonBuildInfo("BtnAMNos", Vector3.zero, Vector2.zero, GameConst.CommonConnectiveRButtonUvs, true, 0, 1, 1, "common/button_01", "BtnAMFac"),
        };

        /// <summary>
        /// Holds the button entries for EQUIP_BTN_ID, indexed in enum order.
        /// </summary>
        static UIWindowButtonBuildInfo[] g_eInfoList = new UIWindowButtonBuildInfo[]
        {
            new UIWindowButtonBuildInfo("BtnAMRH",
            Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("BtnAMLH", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("BtnAMBD", Vector3.zero, Vector2.zero, GameConst.CommonImportantButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
        };

        /// <summary>
        /// Label controls are paired by index with g_eInfoList. The string each one starts with
        /// becomes the label prefix that Init stores in EquipBtnInfo.text.
        /// </summary>
        static UIMessageBuildInfo[] g_buttonMsgInfoList = new UIMessageBuildInfo[]
        {
            new UIMessageBuildInfo("MsgAMRH",
                Vector3.zero, Vector2.zero, "MES_EquipSlot_RightHand", TextMng.TextSetID.Game ),
            new UIMessageBuildInfo("MsgAMLH", Vector3.zero, Vector2.zero, "MES_EquipSlot_LeftHand", TextMng.TextSetID.Game ),
            new UIMessageBuildInfo("MsgAMBD", Vector3.zero, Vector2.zero, "MES_EquipSlot_Body", TextMng.TextSetID.Game ),
        };
      
        /// <summary>
        /// Icons are paired by index with g_infoList. Each one is centred on its mode button and
        /// scaled to that button's height.
        /// </summary>
        static UISpriteBuildInfo[] g_iconInfoList = new UISpriteBuildInfo[]
        {
            new UISpriteBuildInfo("IcoAMFac",
                Vector3.zero, Vector2.zero,  "avatar_edit_parts_09", "avatar_edit/button/avatar_edit_01.uss", string.Empty ),
            new UISpriteBuildInfo("IcoAMHai", Vector3.zero, Vector2.zero, "avatar_edit_parts_11", "avatar_edit/button/avatar_edit_01.uss", "IcoAMFac" ),
            new UISpriteBuildInfo("IcoAMEyb", Vector3.zero, Vector2.zero, "avatar_edit_parts_10", "avatar_edit/button/avatar_edit_01.uss", "IcoAMFac" ),
            new UISpriteBuildInfo("IcoAMEye", Vector3.zero, Vector2.zero, "avatar_edit_parts_13", "avatar_edit/button/avatar_edit_01.uss", "IcoAMFac" ),
            new UISpriteBuildInfo("IcoAMNos", Vector3.zero, Vector2.zero, "avatar_edit_parts_12", "avatar_edit/button/avatar_edit_01.uss", "IcoAMFac" ),
        };

        /// <summary>
        /// Holds the single entry for BAR_ID.BAR, built with a shorter constructor overload than
        /// the other button tables.
        /// </summary>
        static UIWindowButtonBuildInfo[] g_barInfoList = new UIWindowButtonBuildInfo[]
        {
            new UIWindowButtonBuildInfo("BtnMBar2", Vector3.zero, Vector2.zero, GameConst.CommonNaviBarUvs, false,
            "common/button_01", string.Empty), //BAR_ID.BAR
        };

        /// <summary>
        /// Sets a depth value per control kind, so each kind gets its own z. The icons sit 0.02
        /// away from their buttons.
        /// </summary>
        const float BTN_POS_Z = -16.02f;
        const float EQUIP_BTN_POS_Z = -10.27f;
        const float MSG_POS_Z = -10.67f;
        const float ICON_POS_Z = -16.04f;

        const float BAR_POS_Z = -16f;

        /// <summary>
        /// This width is subtracted from the equipment button to get the label width, after scaling
        /// by dpi and resolution ratio.
        /// </summary>
        const float EQUIP_BTN_INSIDE_MARGIN_X = 32.0f;
        /// <summary>
        /// GetEquipButtonSuitableDispPos uses this as the factor 1 + (1 - 0.7) = 1.3, which is the
        /// vertical pitch between equipment buttons measured in button heights.
        /// </summary>
        const float EQUIP_BTN_DISP_RATIO_X = 0.7f;
        const float EQUIP_BTN_DISP_SIZE_Y = 64.0f;
        /// <summary>
        /// This is the label design height. SetupEquipButtonDisp divides the label height by it to
        /// get the label scale.
        /// </summary>
        const float EQUIP_BTN_MSG_RES_SIZE_Y = 64.0f;
        const float EQUIP_DISP_PIXEL_MAX_Y = 32.0f;

        const float BTN_RES_SIZE_X = 96.0f;

        /// <summary>
        /// This is the icon design height. GetIconSuitableDispScale divides the mode button height
        /// by it.
        /// </summary>
        const float BTN_RES_SIZE_Y = 64.0f;
        /// <summary>
        /// Caps the height of both the mode buttons and the bar, before it is divided by the
        /// resolution ratio and multiplied by the dpi ratio.
        /// </summary>
        const float BTN_DISP_PIXEL_MAX_Y = 64.0f;

        /// <summary>
        /// Holds per-item state for a mode button or the bar. Because it is a struct, it must be
        /// changed through the array element (btnInfoes_[i].isDisp = ...); changing a local copy
        /// leaves the stored state untouched.
        /// </summary>
        struct BtnInfo
        {
            public bool isDisp;
            public bool isOperate;
            /// <summary>
            /// Setting isPress gives the button the on animation, just as having UI focus does.
            /// </summary>
            public bool isPress;
            public UIWindowButtonCtrl btnCtrl;
            public UIWindowButtonCtrl BtnCtrl()
            {
                return btnCtrl;
            }
            public UISpriteCtrl icoCtrl;
            public UISpriteCtrl IcoCtrl()
            {
                return icoCtrl;
            }


            public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
            {
                isDisp = _isDisp;
                isOperate = _isOperate;
                isPress = _isPress;
                btnCtrl = null;
                icoCtrl = null;
            }
        }

        /// <summary>
        /// Holds per-item state for an equipment button and its label. text is the label prefix
        /// read at Init. msgText and msgCanvasSize record what the label was last redrawn with, and
        /// SetupEquipButtonDisp compares against them.
        /// </summary>
        struct EquipBtnInfo
        {
            public bool isDisp;
            public bool isOperate;
            public bool isPress;
            public UIWindowButtonCtrl btnCtrl;
            public UIWindowButtonCtrl BtnCtrl()
            {
                return btnCtrl;
            }
            public UIMessageCtrl msgCtrl;
            public UIMessageCtrl MsgCtrl()
            {
                return msgCtrl;
            }

            public string text;
            public string msgText;
            public Vector2 msgCanvasSize;

            public EquipBtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
            {
                isDisp = _isDisp;
                isOperate = _isOperate;
                isPress = _isPress;
                btnCtrl = null;
                msgCtrl = null;
                text = null;
                msgText = null;
                msgCanvasSize = Vector2.zero;
            }
        }

        /// <summary>
        /// These flags are shown as on/off suffixes on the equipment labels. A change appears only
        /// on the next Update.
        /// </summary>
        bool isBodyDisp_ = false;
        bool isLeftHandDisp_ = false;
        bool isRightHandDisp_ = false;

        /// <summary>
        /// Init creates these arrays and most methods index them directly, so they are only usable
        /// between Init and Term.
        /// </summary>
        BtnInfo[] btnInfoes_ = null;
        EquipBtnInfo[] eBtnInfoes_ = null;
        BtnInfo[] barInfoes_ = null;


        /// <summary>
        /// Called per frame. It re-applies the stored flags and recomputes layout, so changes made
        /// through the setters show on the next call.
        /// </summary>
        public void Update()
        {
            SetupButtonDisp();
            SetupEquipButtonDisp();
            SetupBarDisp();
        }

        /// <summary>
        /// Toggles enable on every control without touching the per-item flags. The next Update
        /// calls SetEnable(true) on every control again, so passing false here lasts only until
        /// then.
        /// </summary>
        public void SetUIEnable( bool isUIEnable )
        {
            for( int i = 0; i < (int)BTN_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[i].BtnCtrl();
                if( btnCtrl != null )
                {
                    btnCtrl.SetEnable( isUIEnable );
                }

                UISpriteCtrl icoCtrl = btnInfoes_[i].IcoCtrl();
                if( icoCtrl != null )
                {
                    icoCtrl.SetEnable( isUIEnable );
                }
            }

            // Equipment controls are skipped when eBtnInfoes_ is null, as it is after Term.
            if( eBtnInfoes_ != null )
            {
                for( int i = 0; i < (int)EQUIP_BTN_ID.NUM; i++ )
                {
                    UIWindowButtonCtrl btnCtrl = eBtnInfoes_[i].BtnCtrl();
                    if( btnCtrl != null )
                    {
                        btnCtrl.SetEnable( isUIEnable );
                    }

                    UIMessageCtrl msgCtrl = eBtnInfoes_[i].MsgCtrl();
                    if( msgCtrl != null )
                    {
                        msgCtrl.SetEnable( isUIEnable );
                    }
                }
            }

            for( int i = 0; i < (int)BAR_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = barInfoes_[i].BtnCtrl();
                if( btnCtrl != null )
                {
                    btnCtrl.SetEnable( isUIEnable );
                }
            }
        }
        /// <summary>
        /// Shorthand for SetDisp with isImmediately false.
        /// </summary>
        public override void SetDisp( bool isDisp )
        {
            SetDisp( isDisp, false );
        }

        /// <summary>
        /// Stores the menu-wide flag and pushes it to every control at once instead of waiting for
        /// Update. isImmediately is passed through to each control's SetDisp.
        /// </summary>
        public override void SetDisp( bool isDisp, bool isImmediately )
        {
            isDisp_ = isDisp;

            for( int i = 0; i < (int)BTN_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[i].BtnCtrl();
                if( btnCtrl != null )
                {
                    btnCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp, isImmediately );
                }

                UISpriteCtrl icoCtrl = btnInfoes_[i].IcoCtrl();
                if( icoCtrl != null )
                {
                    icoCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp, isImmediately );
                }
            }

            if( eBtnInfoes_ != null )
            {
                for( int i = 0; i < (int)EQUIP_BTN_ID.NUM; i++ )
                {
                    UIWindowButtonCtrl btnCtrl = eBtnInfoes_[i].BtnCtrl();
                    if( btnCtrl != null )
                    {
                        btnCtrl.SetDisp( isDisp_ && eBtnInfoes_[i].isDisp, isImmediately );
                    }

                    UIMessageCtrl msgCtrl = eBtnInfoes_[i].MsgCtrl();
                    if( msgCtrl != null )
                    {
                        msgCtrl.SetDisp( isDisp_ && eBtnInfoes_[i].isDisp, isImmediately );
                    }
                }
            }

            for( int i = 0; i < (int)BAR_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = barInfoes_[i].BtnCtrl();
                if( btnCtrl != null )
                {
                    btnCtrl.SetDisp( isDisp_ && barInfoes_[i].isDisp, isImmediately );
                }
            }
        }

        /// <summary>
        /// Must run before any other instance method, because it creates the item arrays the others
        /// index.
        /// </summary>
        public void Init( PlayerData player )
        {
            // Body display starts from the player's saved setting, and both hands start on.
            isBodyDisp_ = player.BodyEquipDisp;
            isLeftHandDisp_ = true;
            isRightHandDisp_ = true;

            // The tables are registered before the lookups below, which search by the names held
            // in these same tables.
            UIMng.GetInstance().AddWindowButtonList( g_infoList );
            UIMng.GetInstance().AddWindowButtonList( g_eInfoList );
            UIMng.GetInstance().AddMessageList( g_buttonMsgInfoList );
            UIMng.GetInstance().AddSpriteList( g_iconInfoList );
            UIMng.GetInstance().AddWindowButtonList( g_barInfoList );

            btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
            for( int i = 0; i < (int)BTN_ID.NUM; i++ )
            {
                btnInfoes_[i] = new BtnInfo( true, true, false );
                // SetupButtonDisp needs both this lookup and the icon lookup to succeed, since it
                // calls through btnCtrl and icoCtrl without a null check.
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_infoList[i].name_ );
                if( btnCtrl != null )
                {
                    btnInfoes_[i].btnCtrl = btnCtrl;
                }

                UISpriteCtrl iconCtrl = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName( g_iconInfoList[i].name_ );
                if( iconCtrl != null )
                {
                    btnInfoes_[i].icoCtrl = iconCtrl;
                    iconCtrl.GetSprite().SetEvalAttributeFlags( solritor.Sprite.AttrFlag.Cell );
                }
            }
            eBtnInfoes_ = new EquipBtnInfo[(int)EQUIP_BTN_ID.NUM];
            for( int i = 0; i < (int)EQUIP_BTN_ID.NUM; i++ )
            {
                eBtnInfoes_[i] = new EquipBtnInfo( true, true, false );
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_eInfoList[i].name_ );
                if( btnCtrl != null )
                {
                    eBtnInfoes_[i].btnCtrl = btnCtrl;
                }
            }
            for( int i = 0; i < (int)EQUIP_BTN_ID.NUM; i++ )
            {
                UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( g_buttonMsgInfoList[i].name_ );
                if( msgCtrl != null )
                {
                    eBtnInfoes_[i].msgCtrl = msgCtrl;
                    // Keeps the label's initial string as the prefix that SetupEquipButtonDisp
                    // appends the on/off text to.
                    eBtnInfoes_[i].text = eBtnInfoes_[i].MsgCtrl().GetMessage().GetMessageString();
                }
            }

            barInfoes_ = new BtnInfo[(int)BAR_ID.NUM];
            for( int i = 0; i < (int)BAR_ID.NUM; i++ )
            {
                barInfoes_[i] = new BtnInfo( true, true, false );
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_barInfoList[i].name_ );
                if( btnCtrl != null )
                {
                    barInfoes_[i].btnCtrl = btnCtrl;
                }
            }

            // The menu starts hidden and not accepting input until a caller uses SetDisp. Only the
            // mode buttons are laid out here; the others wait for the first Update.
            isDisp_ = false;
            isOperate_ = false;

            SetupButtonDisp();
        }

        /// <summary>
        /// Drops the mode and equipment arrays and unregisters all five tables. Init must run again
        /// before Update or SetDisp are used.
        /// </summary>
        public void Term()
        {
            if( btnInfoes_ != null )
            {
                btnInfoes_ = null;
            }
            if( eBtnInfoes_ != null )
            {
                eBtnInfoes_ = null;
            }

            UIMng.GetInstance().DeleteMessageList( g_buttonMsgInfoList );
            UIMng.GetInstance().DeleteWindowButtonList( g_barInfoList );
            UIMng.GetInstance().DeleteSpriteList( g_iconInfoList );
            UIMng.GetInstance().DeleteWindowButtonList( g_infoList );
            UIMng.GetInstance().DeleteWindowButtonList( g_eInfoList );
        }




        /// <summary>
        /// Clears the state of the mode and equipment buttons. The bar is left out because
        /// SetupBarDisp resets it whenever it is decided.
        /// </summary>
        public void ResetAllButton()
        {
            for( int i = 0; i < (int)BTN_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[i].BtnCtrl();
                if( btnCtrl != null )
                {
                    btnCtrl.Reset();
                }
            }
            for( int i = 0; i < (int)EQUIP_BTN_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = eBtnInfoes_[i].BtnCtrl();
                if( btnCtrl != null )
                {
                    btnCtrl.Reset();
                }
            }
        }

        /// <summary>
        /// These setters only change stored flags, and the control picks them up on the next
        /// Update.
        /// </summary>
        public void SetButtonDisp( AvatarAcceMenu.BTN_ID id, bool isDisp )
        {
            btnInfoes_[(int)id].isDisp = isDisp;
        }

        public void SetButtonOperate( AvatarAcceMenu.BTN_ID id, bool isOperate )
        {
            btnInfoes_[(int)id].isOperate = isOperate;
        }
        public void SetButtonPress( AvatarAcceMenu.BTN_ID id, bool isPress )
        {
            btnInfoes_[(int)id].isPress = isPress;
        }
        /// <summary>
        /// Returns false when the control was not found at Init.
        /// </summary>
        public bool IsButtonDecide( AvatarAcceMenu.BTN_ID id )
        {
            UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].BtnCtrl();
            if( btnCtrl != null )
            {
                return btnCtrl.IsDecide();
            }
            return false;
        }

        public bool IsButtonDecide( AvatarAcceMenu.EQUIP_BTN_ID id )
        {
            UIWindowButtonCtrl btnCtrl = eBtnInfoes_[(int)id].BtnCtrl();
            if( btnCtrl != null )
            {
                return btnCtrl.IsDecide();
            }
            return false;
        }

        /// <summary>
        /// For each mode button, it shows the button when both display flags are set and accepts
        /// input when both operate flags are set. It then places the button and centres and scales
        /// its icon. The button uses its on animation when it has UI focus or isPress is set.
        /// </summary>
        void SetupButtonDisp()
        {
            for( int i = 0; i < (int)BTN_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[i].BtnCtrl();
                UISpriteCtrl icoCtrl = btnInfoes_[i].IcoCtrl();

                bool isBtnOn = ( UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[i].isPress );

                btnCtrl.SetEnable( true );
                btnCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp );
                btnCtrl.SetInput( isOperate_ && btnInfoes_[i].isOperate );

                Vector3 btnPos = GetButtonSuitableDispPos( (BTN_ID)i );
                Vector2 btnSize = GetButtonSuitableDispSize();
                btnCtrl.SetPos( btnPos );
                btnCtrl.SetSize( btnSize );
                btnCtrl.SetOffAnimNo( ( isBtnOn ) ? g_infoList[i].animNoOn_ : g_infoList[i].animNoOff_ );

                Vector3 icoPos = GetIconSuitableDispPos( (BTN_ID)i );
                Vector3 icoScale = GetIconSuitableDispScale();

                icoCtrl.SetEnable( true );
                icoCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp );
                icoCtrl.SetPos( icoPos );
                icoCtrl.SetScale( icoScale );
            }
        }

        /// <summary>
        /// Lays out each equipment button with its label stacked on the right. It also rebuilds the
        /// label text as prefix plus on/off text. Equipment buttons get no SetInput call here.
        /// </summary>
        void SetupEquipButtonDisp()
        {
            if( eBtnInfoes_ == null ) return;

            for( int i = 0; i < (int)EQUIP_BTN_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = eBtnInfoes_[i].BtnCtrl();
                UIMessageCtrl msgCtrl = eBtnInfoes_[i].MsgCtrl();

                // Equipment items missing either control are skipped entirely.
                if( btnCtrl == null ||
                msgCtrl == null )
                {
                    continue;
                }

                bool isDisp = isDisp_ && eBtnInfoes_[i].isDisp;
                bool isBtnOn = ( UIMng.GetInstance().GetFocusControl() == btnCtrl || eBtnInfoes_[i].isPress );

                btnCtrl.SetEnable( true );
                btnCtrl.SetDisp( isDisp );

                Vector3 btnPos = GetEquipButtonSuitableDispPos( (EQUIP_BTN_ID)i );
                Vector2 btnSize = GetEquipButtonSuitableDispSize();
                btnCtrl.SetPos( btnPos );
                btnCtrl.SetSize( btnSize );

                // GetMessageSuitableDispPos reads the button's position, so the button must be
                // placed first.
                Vector3 msgPos = GetMessageSuitableDispPos((EQUIP_BTN_ID)i);
                Vector2 msgSize = GetMessageSuitableDispSize();
                // With the current constants the label height equals EQUIP_BTN_MSG_RES_SIZE_Y (64
                // / 64), so the scale is 1 and the canvas equals the label size. For a 158-wide
                // button at ratios of 1, that is 126 x 64.
                float msgScaleRatio = msgSize.y / EQUIP_BTN_MSG_RES_SIZE_Y;
                Vector2 msgCanvasSize = msgSize / msgScaleRatio;
                msgCtrl.SetEnable( true );
                msgCtrl.SetDisp( isDisp );
                msgCtrl.SetPos( msgPos );
                msgCtrl.SetScale( new Vector3( msgScaleRatio, msgScaleRatio, 1 ) );
                msgCtrl.SetColor( isBtnOn ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR );

                // The label is the Init prefix plus the on or off text that matches this slot's
                // display flag.
                string str = eBtnInfoes_[i].text;
                EQUIP_BTN_ID id = (EQUIP_BTN_ID)i;
                switch( id )
                {
                    case EQUIP_BTN_ID.LEFT_HAND:
                        str = str + TextMng.GetTextObj(((GetLeftHandDisp()) ? "MES_AccessorySet_EquipOn" : "MES_AccessorySet_EquipOff")).GetDispText(0);
                        break;
                    case EQUIP_BTN_ID.RIGHT_HAND:
                        str = str + TextMng.GetTextObj(((GetRightHandDisp()) ? "MES_AccessorySet_EquipOn" : "MES_AccessorySet_EquipOff")).GetDispText(0);
                        break;
                    case EQUIP_BTN_ID.BODY:
                        str = str + TextMng.GetTextObj(((GetBodyDisp()) ? "MES_AccessorySet_EquipOn" : "MES_AccessorySet_EquipOff")).GetDispText(0);
                        break;
                }

                // When the stored prefix, the last drawn text or the canvas size differ, the
                // string is measured with the label's font, shortened to the canvas width and
                // restarted.
                if( eBtnInfoes_[i].text != eBtnInfoes_[i].msgText ||
                    str != eBtnInfoes_[i].msgText ||
                    msgCanvasSize.Equals( eBtnInfoes_[i].msgCanvasSize ) == false )
                {
                    solritor.Font font = msgCtrl.GetMessage().GetFont();
                    Vector2 drawSize = font.GetStringDrawSize( str );
                    str = TimelineDataHelper.GetSizeReducedString( str, drawSize.x, msgCanvasSize.x );

                    msgCtrl.StartMessage( str );

                    // Records the prefix and canvas size used for this redraw so later frames can
                    // compare against them.
                    eBtnInfoes_[i].msgText = eBtnInfoes_[i].text;
                    eBtnInfoes_[i].msgCanvasSize = msgCanvasSize;
                }
            }
        }

        /// <summary>
        /// Lays out the bar the same way as the mode buttons. A decided bar is reset within the
        /// same call, so its press never stays latched, and no IsButtonDecide overload exists for
        /// it.
        /// </summary>
        void SetupBarDisp()
        {
            for( int i = 0; i < (int)BAR_ID.NUM; i++ )
            {
                UIWindowButtonCtrl btnCtrl = barInfoes_[i].BtnCtrl();

                btnCtrl.SetEnable( true );
                btnCtrl.SetDisp( isDisp_ && barInfoes_[i].isDisp );
                btnCtrl.SetInput( isOperate_ && barInfoes_[i].isOperate );

                Vector3 btnPos = GetBarSuitableDispPos();
                Vector2 btnSize = GetBarSuitableDispSize();
                btnCtrl.SetPos( btnPos );
                btnCtrl.SetSize( btnSize );

                if( btnCtrl.IsDecide() )
                {
                    btnCtrl.Reset();
                }
            }
        }

        /// <summary>
        /// Centres the bar horizontally and sits its bottom edge on the screen's bottom edge: y is
        /// minus half the screen height plus half the bar height. It is static, so it can be used
        /// without an instance.
        /// </summary>
        public static Vector3 GetBarSuitableDispPos()
        {
            Vector2 barSize = GetBarSuitableDispSize();
            Vector3 pos;
            Vector2 res = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            pos.x = 0.0f;
            pos.y = res.y / resRatio * -0.5f + barSize.y * 0.5f;
            pos.z = BAR_POS_Z;

            return pos;
        }

        /// <summary>
        /// The bar is the full screen width and one fifth of that width high (BTN_ID.NUM), capped
        /// at 64 / resRatio * dpiRatio. That matches the mode button height, so the bar sits behind
        /// them. For example, 1280 wide at ratios of 1 gives 1280 x 64.
        /// </summary>
        public static Vector2 GetBarSuitableDispSize()
        {
            Vector2 barSize = new Vector2();
            Vector2 res = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            barSize.x = res.x / resRatio;
            barSize.y = barSize.x / (float)BTN_ID.NUM;
            float maxHeight = BTN_DISP_PIXEL_MAX_Y / resRatio * dpiRatio;
            if( barSize.y > maxHeight )
            {
                barSize.y = maxHeight;
            }
            return barSize;
        }

        /// <summary>
        /// Centres the row with x = width * (2 * id + 1 - NUM) / 2. With five buttons, id 0 gives
        /// -2 widths, id 2 gives 0 and id 4 gives +2. y puts each button's bottom on the screen
        /// bottom.
        /// </summary>
        Vector3 GetButtonSuitableDispPos( BTN_ID id )
        {
            Vector2 btnSize = GetButtonSuitableDispSize();
            Vector3 pos;
            Vector2 res = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            pos.x = btnSize.x * ( ( ( ((int)id) << 1 ) + 1 ) - (int)BTN_ID.NUM ) * 0.5f;
            pos.y = res.y * -0.5f / resRatio + btnSize.y * 0.5f;
            pos.z = BTN_POS_Z;

            return pos;
        }

        /// <summary>
        /// Width is a fifth of the screen width in resolution-ratio units. Height starts equal to
        /// the width and is then capped. For example, 1280 at ratios of 1 gives 256 wide and
        /// min(256, 64) = 64 high.
        /// </summary>
        Vector2 GetButtonSuitableDispSize()
        {
            Vector2 btnSize = new Vector2();
            Vector2 res = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            btnSize.x = res.x / resRatio / (float)BTN_ID.NUM;
            btnSize.y = btnSize.x;
            float maxHeight = BTN_DISP_PIXEL_MAX_Y / resRatio * dpiRatio;
            if( btnSize.y > maxHeight )
            {
                btnSize.y = maxHeight;
            }
            return btnSize;
        }

        /// <summary>
        /// x puts the button's right edge 0.05 widths inside the screen's right edge. y starts at
        /// the mode row's centre and stacks by (NUM - id) * height * 1.3. With 64-high buttons,
        /// RIGHT_HAND is 249.6 above that centre, LEFT_HAND 166.4 and BODY 83.2.
        /// </summary>
        Vector3 GetEquipButtonSuitableDispPos( EQUIP_BTN_ID id )
        {
            Vector2 btnSize = GetButtonSuitableDispSize();
            Vector3 pos;
            Vector2 res = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            pos.x = res.x * 0.5f / resRatio - GetEquipButtonSuitableDispSize().x * 0.55f;
            pos.y = res.y * -0.5f / resRatio + btnSize.y * 0.5f + ( (int)EQUIP_BTN_ID.NUM - ( (int)id ) ) * GetEquipButtonSuitableDispSize().y * ( 1f + ( 1f - EQUIP_BTN_DISP_RATIO_X ) );
            pos.z = EQUIP_BTN_POS_Z;

            return pos;
        }

        /// <summary>
        /// Width is 35% of the screen width in resolution-ratio units, at most 158, so 1280 at
        /// ratio 1 gives min(448, 158) = 158. Height is fixed at 64, so the clamp below never
        /// changes it.
        /// </summary>
        Vector2 GetEquipButtonSuitableDispSize()
        {
            Vector2 res = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            Vector2 size = new Vector2();
            size.x = Mathf.Min( res.x * 0.35f / resRatio, 158f );
            size.y = EQUIP_BTN_DISP_SIZE_Y;
            float maxHeight = EQUIP_BTN_DISP_SIZE_Y;
            if( size.y > maxHeight )
            {
                size.y = maxHeight;
            }
            return size;
        }

        /// <summary>
        /// Takes the equipment button's current position, so it is only valid after SetPos for that
        /// button. Only z changes, to MSG_POS_Z - 0.4.
        /// </summary>
        Vector3 GetMessageSuitableDispPos( EQUIP_BTN_ID id )
        {
            Vector3 btnPos = eBtnInfoes_[(int)id].BtnCtrl().GetPos();
            return new Vector3( btnPos.x, btnPos.y, MSG_POS_Z - 0.4f );
        }

        /// <summary>
        /// The label is the button's size minus an inside margin of 32 / resRatio * dpiRatio in
        /// width.
        /// </summary>
        Vector2 GetMessageSuitableDispSize()
        {
            Vector2 btnSize = GetEquipButtonSuitableDispSize();
            float dpiRatio = GameConst.GetDpiRatio();
            float resRatio = GameConst.GetResolutionRatio();
            Vector2 msgSize;
            msgSize.x = btnSize.x - EQUIP_BTN_INSIDE_MARGIN_X / resRatio * dpiRatio;
            msgSize.y = btnSize.y;
            return msgSize;
        }


        Vector3 GetIconSuitableDispPos( BTN_ID id )
        {
            Vector3 btnPos = GetButtonSuitableDispPos( id );
            Vector3 pos;
            pos.x = btnPos.x;
            pos.y = btnPos.y;
            pos.z = ICON_POS_Z;
            return pos;
        }

        /// <summary>
        /// Computes a uniform scale from button height over icon design height: 64 high gives 1,
        /// and 32 high gives 0.5.
        /// </summary>
        Vector3 GetIconSuitableDispScale()
        {
            Vector2 btnSize = GetButtonSuitableDispSize();
            Vector3 scale = new Vector3();
            scale.y = btnSize.y / BTN_RES_SIZE_Y;
            scale.x = scale.y;
            scale.z = 1;
            return scale;
        }

        /// <summary>
        /// These setters only store the value, and the label text changes on the next Update.
        /// </summary>
        public void SetBodyDisp(bool value)
        {
            isBodyDisp_ = value;
        }

        public bool GetBodyDisp()
        {
            return isBodyDisp_;
        }

        public void SetLeftHandDisp(bool value)
        {
            isLeftHandDisp_ = value;
        }

        public bool GetLeftHandDisp()
        {
            return isLeftHandDisp_;
        }

        public void SetRightHandDisp(bool value)
        {
            isRightHandDisp_ = value;
        }

        public bool GetRightHandDisp()
        {
            return isRightHandDisp_;
        }
    }
}
