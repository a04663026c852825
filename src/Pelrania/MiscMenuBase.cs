/*
 * Shared machinery for a menu of window buttons with text labels. A subclass fills three build
 * tables in ListInit. Init, called from the constructor, registers those tables with UIMng, looks
 * up the created controls by name and keeps one BtnInfo per id in btnInfos_; every setter and
 * query consults btnInfos_ and treats it as absent while null. Per-button flags are combined with
 * the menu-wide display and operate flags, and helpers derive positions and sizes from a row
 * layout. PreDestroy unregisters everything and drops btnInfos_.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
    /// <summary>
    /// Base for row-laid-out menus. The constructor calls the virtual Init, so a subclass override
    /// runs before the subclass's own constructor body.
    /// </summary>
    public class MiscMenuBase : CommonPartsBase
    {
        /// <summary>
        /// Ids for every button a menu may show. Init walks them in declaration order and creates a
        /// BtnInfo only for ids that the subclass gave button build info.
        /// </summary>
        public enum BTN_ID
        {
            SEARCH_ID,
            MAILBOX,
            AVATAR_REEDIT,
            ACCESSORY_SET,
            PLAYING_GUIDE,
            OPTION,
            FACEBOOK_LOG_IN_OUT,
            NOTIFICATIONS_ON_OFF,
            BGM_ON_OFF,
            VOLUME_DOWN,
            VOLUME_LABEL,
            VOLUME_UP,
            BATTLE_LOG_SPEED_LABEL,
            BATTLE_LOG_SLOW,
            BATTLE_LOG_FAST,
            BATTLE_LOG_NONE,
            OFFICIAL_PAGE,
            TWITTER,
            POLICY,
            USER_POLICY,
            PRIVACY_POLICY,
            FUND,
            TRADING,
            MENU_TITLE,
            NUM,
        }
        /// <summary>
        /// Messages sit at a different depth from their buttons: -17.04 against -17.02.
        /// </summary>
        protected const float BTN_POS_Z = -17.02f;
        private const float MSG_POS_Z = -17.04f;
        /// <summary>
        /// Horizontal padding inside a button on each side. GetMessageSuitableDispSize subtracts it
        /// twice by default.
        /// </summary>
        protected const float BTN_INSIDE_MARGIN_X = 32;		// px
        /// <summary>
        /// Share of the screen width that one row of buttons spans.
        /// </summary>
        protected const float BTN_DISP_RATIO_X = 0.7f;
        /// <summary>
        /// Reference button height. The actual height is adjusted by dpi and resolution ratio, and
        /// subclasses divide by this value to get the label scale.
        /// </summary>
        protected const float BTN_DISP_SIZE_Y = 64;			// px
        protected const float MSG_RES_SIZE_Y = 64;

        /// <summary>
        /// Build tables filled by ListInit and keyed by id: button controls, their primary labels,
        /// and optional secondary labels. Every button key needs a primary label entry, which Init
        /// asserts.
        /// </summary>
        protected Dictionary<MiscMenuBase.BTN_ID, UIWindowButtonBuildInfo> g_infoList;
        protected Dictionary<MiscMenuBase.BTN_ID, UIMessageBuildInfo> g_msgInfoList;
        protected Dictionary<MiscMenuBase.BTN_ID, UIMessageBuildInfo> g_secondaryMsgInfoList;

        /// <summary>
        /// Bound controls and flags per id. The dictionary is null before Init and after Term, and
        /// all public members check for that.
        /// </summary>
        protected Dictionary<MiscMenuBase.BTN_ID, MiscMenuBase.BtnInfo> btnInfos_;
        /// <summary>
        /// Per-button state. The display, operate and press flags are combined with the menu-wide
        /// flags when used, and isToggle picks which label shows. msgCanvasSize is the canvas size
        /// the label was last drawn for, with zero meaning it was never drawn.
        /// </summary>
        protected class BtnInfo
        {
            public bool isDisp;
            public bool isOperate;
            public bool isPress;
            public bool isToggle;
            public UIWindowButtonCtrl btnCtrl;
            public UIMessageCtrl msgCtrl;
            public UIMessageCtrl secondaryMsgCtrl;
            public Vector2 msgCanvasSize;

            public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
            {
                isDisp = _isDisp;
                isOperate = _isOperate;
                isPress = _isPress;
                isToggle = false;
                btnCtrl = null;
                msgCtrl = null;
                secondaryMsgCtrl = null;
                msgCanvasSize = Vector2.zero;
            }
        }

        /// <summary>
        /// Mailbox count last drawn. The start value -1 never equals a real count, which forces the
        /// first mailbox draw.
        /// </summary>
        protected int newArrival_ = -1;
        protected int volume_ = -1;
        // Constructor
        public MiscMenuBase()
        {
            // Dispatches to the most derived Init, so the whole control setup happens during
            // construction.
            Init();
        }
        // List Init
        protected virtual void ListInit()
        {
        }
        // preDestroy Proc
        public void PreDestroy()
        {
            // Unregisters all controls, after which every guarded method becomes a no-op.
            Term();
        }
        // SetEnable
        public void SetUIEnable(bool isUIEnable)
        {
            // Applies the enable state to the button and both labels of every bound id, regardless
            // of the display flags.
            if (btnInfos_ != null)
            {
                foreach (MiscMenuBase.BtnInfo info in btnInfos_.Values)
                {
                    if (info != null)
                    {
                        if (info.btnCtrl != null)
                        {
                            info.btnCtrl.SetEnable(isUIEnable);
                        }
                        if (info.msgCtrl != null)
                        {
                            info.msgCtrl.SetEnable(isUIEnable);
                        }
                        if (info.secondaryMsgCtrl != null)
                        {
                            info.secondaryMsgCtrl.SetEnable(isUIEnable);
                        }
                    }
                }
            }
        }
        // SetDisp
        public override void SetDisp(bool isDisp)
        {
            // Defaults to the non-immediate form.
            SetDisp(isDisp, false);
        }
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            // The menu-wide flag is stored before it is applied, so later per-frame updates see it
            // too.
            isDisp_ = isDisp;
            if (btnInfos_ != null)
            {
                foreach (MiscMenuBase.BtnInfo info in btnInfos_.Values)
                {
                    if (info != null)
                    {
                        if (info.btnCtrl != null)
                        {
                            info.btnCtrl.SetDisp(isDisp_ && info.isDisp, isImmediately);
                        }
                        if (info.msgCtrl != null)
                        {
                            // The primary label shows only while the button is untoggled and the
                            // secondary only while it is toggled, so at most one of the two is
                            // visible.
                            info.msgCtrl.SetDisp(isDisp_ && info.isDisp && !info.isToggle, isImmediately);
                        }
                        if (info.secondaryMsgCtrl != null)
                        {
                            info.secondaryMsgCtrl.SetDisp(isDisp_ && info.isDisp && info.isToggle, isImmediately);
                        }
                    }
                }
            }
        }
        // IsOperating
        public bool IsOperating()
        {
            // True as soon as any bound button reports that it is operating.
            if (btnInfos_ != null)
            {
                foreach (MiscMenuBase.BtnInfo info in btnInfos_.Values)
                {
                    if (info != null && info.btnCtrl != null && info.btnCtrl.IsOperating())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        // Reset All Button
        public void ResetAllButton()
        {
            if (btnInfos_ != null)
            {
                foreach (MiscMenuBase.BtnInfo info in btnInfos_.Values)
                {
                    if (info != null && info.btnCtrl != null)
                    {
                        info.btnCtrl.Reset();
                    }
                }
            }
        }
        // Set Button State
        public void SetButtonDisp(MiscMenuBase.BTN_ID id, bool isDisp)
        {
            // Flag setters only store state for ids that have a BtnInfo. The change reaches the
            // controls on the next layout pass or SetDisp call.
            if (btnInfos_ != null && btnInfos_.ContainsKey(id))
            {
                btnInfos_[id].isDisp = isDisp;
            }
        }
        public void SetButtonOperate(MiscMenuBase.BTN_ID id, bool isOperate)
        {
            if (btnInfos_ != null && btnInfos_.ContainsKey(id))
            {
                btnInfos_[id].isOperate = isOperate;
            }
        }
        public void SetButtonToggle(MiscMenuBase.BTN_ID id, bool isToggle)
        {
            if (btnInfos_ != null && btnInfos_.ContainsKey(id))
            {
                btnInfos_[id].isToggle = isToggle;
                // Unlike the other setters, toggling updates label visibility at once, using the
                // same rule as SetDisp.
                if (btnInfos_[id].msgCtrl != null) btnInfos_[id].msgCtrl.SetDisp((isDisp_ && !isToggle && btnInfos_[id].isDisp), true);
                if (btnInfos_[id].secondaryMsgCtrl != null) btnInfos_[id].secondaryMsgCtrl.SetDisp((isDisp_ && isToggle && btnInfos_[id].isDisp), true);
            }
        }
        public bool IsButtonDecide(MiscMenuBase.BTN_ID id)
        {
            // False for unknown ids, before Init and after Term.
            return btnInfos_ != null && btnInfos_.ContainsKey(id) && btnInfos_[id].btnCtrl != null && btnInfos_[id].btnCtrl.IsDecide();
        }
        // Init
        protected virtual void Init()
        {
            // ListInit must create all three tables here, because the registration calls below
            // read their Values right away.
            ListInit();
            // The menu starts hidden but operable.
            isDisp_ = false;
            isOperate_ = true;
            // Registration comes before the lookups below, which find controls by the name_ in
            // each build info.
            UIMng.GetInstance().AddWindowButtonList(g_infoList.Values);
            UIMng.GetInstance().AddMessageList(g_msgInfoList.Values);
            UIMng.GetInstance().AddMessageList(g_secondaryMsgInfoList.Values);
            btnInfos_ = new Dictionary<MiscMenuBase.BTN_ID, MiscMenuBase.BtnInfo>();
            foreach (MiscMenuBase.BTN_ID id in System.Enum.GetValues(typeof(MiscMenuBase.BTN_ID)))
            {
                // Each BtnInfo starts visible, operable and not pressed.
                MiscMenuBase.BtnInfo info = new MiscMenuBase.BtnInfo(true, true, false);
                if (!g_infoList.ContainsKey(id)) continue;
                // A missing control leaves the field null, and the id is still added. A control of
                // another type makes the cast throw.
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[id].name_);
                if (btnCtrl != null)
                {
                    info.btnCtrl = btnCtrl;
                }
                solritor.Debug.Assert(g_msgInfoList.ContainsKey(id));
                UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[id].name_);
                if (msgCtrl != null)
                {
                    info.msgCtrl = msgCtrl;
                }
                // Secondary labels are optional per id.
                if (g_secondaryMsgInfoList.ContainsKey(id))
                {
                    msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_secondaryMsgInfoList[id].name_);
                    if (msgCtrl != null)
                    {
                        info.secondaryMsgCtrl = msgCtrl;
                    }
                }
                btnInfos_.Add(id, info);
            }
        }
        // Update
        public virtual void Update()
        {
        }
        // Term
        private void Term()
        {
            // Unregisters in the reverse order of Init's registration, then drops btnInfos_.
            UIMng.GetInstance().DeleteMessageList(g_secondaryMsgInfoList.Values);
            UIMng.GetInstance().DeleteMessageList(g_msgInfoList.Values);
            UIMng.GetInstance().DeleteWindowButtonList(g_infoList.Values);
            if (btnInfos_ != null)
            {
                btnInfos_.Clear();
                btnInfos_ = null;
            }
        }
        // Button Suitable Pos and Size
        protected virtual Vector3 GetButtonSuitableDispPos(MiscMenuBase.BTN_ID[][] layout, int rowIndex, int columnIndex = 0)
        {
            Vector2 hnbSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 htSize = HomeTab.GetSuitableDispSize();
            Vector3 position;
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            // upperY and bottomY bound the band between the navigation bar and the tab, in
            // screen-centred units divided by resolutionRatio.
            float upperY = resolution.y * 0.5f / resolutionRatio - hnbSize.y;
            float bottomY = resolution.y * -0.5f / resolutionRatio + htSize.y;
            float dispMaxX = resolution.x * BTN_DISP_RATIO_X / resolutionRatio;
            float btnHalfMaxX = dispMaxX / layout[rowIndex].Length;
            position.x = btnHalfMaxX * (columnIndex + 0.5f) - dispMaxX / 2;
            // Rows are evenly spaced with an equal gap at both ends. With seven rows, row i sits
            // (i + 1) / 8 of the way from upperY to bottomY.
            position.y = upperY + ((bottomY - upperY) * (1 + rowIndex) / (1 + layout.Length));
            position.z = BTN_POS_Z;
            return position;
        }
        protected virtual Vector2 GetButtonSuitableDispSize(MiscMenuBase.BTN_ID[][] layout, int rowIndex, int columnIndex = 0)
        {
            Vector2 hnbSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 htSize = HomeTab.GetSuitableDispSize();
            Vector2 disp;
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            // Width splits 70 % of the screen among the row's buttons. Height is the 64 px
            // reference adjusted by dpi and capped at one row pitch; for example, an 800-unit band
            // with seven rows caps the height at 100.
            disp.x = resolution.x * BTN_DISP_RATIO_X / resolutionRatio / layout[rowIndex].Length;
            disp.y = BTN_DISP_SIZE_Y / resolutionRatio * dpiRatio;
            float upperY = resolution.y * 0.5f / resolutionRatio - hnbSize.y;
            float bottomY = resolution.y * -0.5f / resolutionRatio + htSize.y;
            float rowMaxY = Mathf.Abs(bottomY - upperY) / (1 + layout.Length);
            if (disp.y > rowMaxY) disp.y = rowMaxY;
            return disp;
        }
        // Message Suitable Pos and Size
        protected Vector3 GetMessageSuitableDispPos(MiscMenuBase.BTN_ID[][] layout, int rowIndex, int columnIndex = 0)
        {
            Vector3 position = GetButtonSuitableDispPos(layout, rowIndex, columnIndex);
            // Same x and y as the button, moved only to the message depth.
            return (new Vector3(position.x, position.y, MSG_POS_Z));
        }
        protected Vector2 GetMessageSuitableDispSize(MiscMenuBase.BTN_ID[][] layout, int rowIndex, int columnIndex = 0, float insideMarginRev = 2f)
        {
            Vector2 buttonDispSize = GetButtonSuitableDispSize(layout, rowIndex, columnIndex);
            Vector2 size;
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            // Width loses the inside margin of 32 px times insideMarginRev (both sides by
            // default), scaled like the height. For example, with ratio and dpi of 1, a 350-wide
            // button gives a 286-wide message.
            size.x = buttonDispSize.x - (BTN_INSIDE_MARGIN_X * insideMarginRev / resolutionRatio) * dpiRatio;
            size.y = buttonDispSize.y;
            return size;
        }
    }
}
