/*
 * Builds and drives the concrete miscellaneous menu. ListInit fills the static row layout and the
 * per-button build tables; the base class then registers those tables with UIMng and binds each id
 * to its created controls; Update lays out, styles and redraws every bound button each frame. The
 * layout and the tables both add the TWITTER entry only when the system language is Japanese, so
 * the two must stay in step. Button availability is re-derived every frame from the current
 * TownSeqObj and the accessory inventory. Label text is redrawn only when its canvas size or the
 * mailbox count changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
    /// <summary>
    /// Concrete menu whose rows are spaced by layout.Length + 0.5 rather than the base 1 +
    /// layout.Length. Its label-only ids (SEARCH_ID, VOLUME_LABEL) keep their button hidden and
    /// inert while their message stays visible.
    /// </summary>
    public class MiscMenu : MiscMenuBase
    {
        /// <summary>
        /// Rows of button ids from top to bottom, with each inner array sharing its row width
        /// evenly. The field is static, so every instance uses the layout last built by ListInit.
        /// It stays null until ListInit runs, and SetupButtonDisp does nothing while it is null.
        /// </summary>
        static private MiscMenuBase.BTN_ID[][] Layout = null;
        /// <summary>
        /// Called from the base Init before any control lookup. Every id placed in Layout needs a
        /// g_infoList entry, or SetupButtonDisp skips it. Every g_infoList key needs a
        /// g_msgInfoList entry to pass the assert in the base Init.
        /// </summary>
        protected override void ListInit()
        {
            if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                // Japanese layout has eight rows, with the TWITTER row between OFFICIAL_PAGE and
                // OPTION. AVATAR_REEDIT and ACCESSORY_SET share the second row, each taking half
                // its width.
                Layout = new MiscMenuBase.BTN_ID[][]{
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.MAILBOX},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.AVATAR_REEDIT,MiscMenuBase.BTN_ID.ACCESSORY_SET},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.PLAYING_GUIDE},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.OFFICIAL_PAGE},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.TWITTER},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.OPTION},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.POLICY},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.SEARCH_ID},
                                                        	};
            }
            else
            {
                // Other languages get the same rows without TWITTER, seven in total, which changes
                // the vertical spacing of every row.
                Layout = new MiscMenuBase.BTN_ID[][]{
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.MAILBOX},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.AVATAR_REEDIT,MiscMenuBase.BTN_ID.ACCESSORY_SET},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.PLAYING_GUIDE},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.OFFICIAL_PAGE},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.OPTION},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.POLICY},
                                                        		new MiscMenuBase.BTN_ID[]{MiscMenuBase.BTN_ID.SEARCH_ID},
                                                        	};
            }
            // Button build info per id. The first string is the control name that the base Init
            // searches for, and all buttons share the same texture and UVs.
            g_infoList = new Dictionary<MiscMenuBase.BTN_ID, UIWindowButtonBuildInfo>();
            g_infoList.Add(MiscMenuBase.BTN_ID.MAILBOX, new UIWindowButtonBuildInfo("WinMMMailbox", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", ""));
            g_infoList.Add(MiscMenuBase.BTN_ID.AVATAR_REEDIT, new UIWindowButtonBuildInfo("WinMMAvatarReedit", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", ""));
            g_infoList.Add(MiscMenuBase.BTN_ID.ACCESSORY_SET, new UIWindowButtonBuildInfo("WinMMAccessorySet", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", ""));
            g_infoList.Add(MiscMenuBase.BTN_ID.PLAYING_GUIDE, new UIWindowButtonBuildInfo("WinMMPlayingGuide", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit"));
            g_infoList.Add(MiscMenuBase.BTN_ID.OFFICIAL_PAGE, new UIWindowButtonBuildInfo("WinMMOfficialPage", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit"));
            // TWITTER button and message info are added under the same language test as the
            // layout, so the id has a BtnInfo exactly when it appears in Layout.
            if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                g_infoList.Add(MiscMenuBase.BTN_ID.TWITTER, new UIWindowButtonBuildInfo("WinMMTwitter", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit"));
            }
            g_infoList.Add(MiscMenuBase.BTN_ID.OPTION, new UIWindowButtonBuildInfo("WinMMOption", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit"));
            g_infoList.Add(MiscMenuBase.BTN_ID.POLICY, new UIWindowButtonBuildInfo("WinMMPolicy", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit"));
            g_infoList.Add(MiscMenuBase.BTN_ID.SEARCH_ID, new UIWindowButtonBuildInfo("WinMMSearchID", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", ""));
            // Message build info per id, holding a control name and a text key. SetupButtonDisp
            // draws the dispString_ of these entries, except for MAILBOX and SEARCH_ID, whose text
            // it builds itself.
            g_msgInfoList = new Dictionary<MiscMenuBase.BTN_ID, UIMessageBuildInfo>();
            g_msgInfoList.Add(MiscMenuBase.BTN_ID.MAILBOX, new UIMessageBuildInfo("MsgMMMailbox", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Mailbox", TextMng.TextSetID.Game));
            g_msgInfoList.Add(MiscMenuBase.BTN_ID.AVATAR_REEDIT, new UIMessageBuildInfo("MsgMMAvatarReedit", Vector3.zero, Vector2.zero, "MES_Misc_Menu_AvatarReedit", TextMng.TextSetID.Game));
            g_msgInfoList.Add(MiscMenuBase.BTN_ID.ACCESSORY_SET, new UIMessageBuildInfo("MsgMMAccessorySet", Vector3.zero, Vector2.zero, "MES_Misc_Menu_AccessorySet", TextMng.TextSetID.Game));
            g_msgInfoList.Add(MiscMenuBase.BTN_ID.PLAYING_GUIDE, new UIMessageBuildInfo("MsgMMPlayingGuide", Vector3.zero, Vector2.zero, "MES_Misc_Menu_PlayingGuide", TextMng.TextSetID.Game));
            g_msgInfoList.Add(MiscMenuBase.BTN_ID.OFFICIAL_PAGE, new UIMessageBuildInfo("MsgMMOfficialPage", Vector3.zero, Vector2.zero, "MES_Misc_Menu_OfficialPage", TextMng.TextSetID.Game));
            if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                g_msgInfoList.Add(MiscMenuBase.BTN_ID.TWITTER, new UIMessageBuildInfo("MsgMMTwitter", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Twitter", TextMng.TextSetID.Game));
            }
            g_msgInfoList.Add(MiscMenuBase.BTN_ID.OPTION, new UIMessageBuildInfo("MsgMMOption", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Option", TextMng.TextSetID.Game));
            g_msgInfoList.Add(MiscMenuBase.BTN_ID.POLICY, new UIMessageBuildInfo("MsgMMPolicy", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Policy", TextMng.TextSetID.Game));
            g_msgInfoList.Add(MiscMenuBase.BTN_ID.SEARCH_ID, new UIMessageBuildInfo("MsgMMSearchID", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Search_ID", TextMng.TextSetID.Game));
            // Left empty, so no button gets a secondary label and the toggle-with-secondary
            // branches in SetupButtonDisp are not taken for this menu.
            g_secondaryMsgInfoList = new Dictionary<MiscMenuBase.BTN_ID, UIMessageBuildInfo>();
        }
        /// <summary>
        /// Per-frame layout, styling and redraw for the shared static Layout.
        /// </summary>
        public override void Update()
        {
            SetupButtonDisp(Layout);
        }
        private void Term()
        {
            UIMng.GetInstance().DeleteMessageList(g_secondaryMsgInfoList.Values);
            UIMng.GetInstance().DeleteMessageList(g_msgInfoList.Values);
            UIMng.GetInstance().DeleteWindowButtonList(g_infoList.Values);
            if (btnInfos_ != null)
            {
                btnInfos_.Clear();
                btnInfos_ = null;
            }
        }
        // Init
        protected override void Init()
        {
            // ACCESSORY_SET is operable and toggled only while the inventory holds at least one
            // accessory. SetupButtonDisp re-evaluates the operable flag every frame and
            // additionally requires the avatar to be re-editable.
            SetButtonOperate(MiscMenuBase.BTN_ID.ACCESSORY_SET, (InventoryData.Inventory.AccessoryItems.Keys.Count > 0));
            SetButtonToggle(MiscMenuBase.BTN_ID.ACCESSORY_SET, (InventoryData.Inventory.AccessoryItems.Keys.Count > 0));
            // base.Init runs ListInit, registers the controls and creates btnInfos_. The setters
            // above act only on ids already present in btnInfos_.
            base.Init();
        }
        // Button Layout
        private void SetupButtonDisp(MiscMenuBase.BTN_ID[][] layout)
        {
            // Nothing is laid out before Init has created btnInfos_ or after Term has cleared it.
            if (btnInfos_ == null || layout == null) return;
            PlayerData playerdata = PlayerMng.GetInstance().MyPlayer;
            // The current sequence must be a TownSeqObj: any other type makes this cast throw, and
            // a null sequence throws on the next call.
            TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
            bool boole = seq.IsAvatarReeditable();
            SetButtonOperate(MiscMenuBase.BTN_ID.AVATAR_REEDIT, boole);
            // Accessory setting follows avatar re-editing and also needs at least one accessory in
            // the inventory.
            SetButtonOperate(MiscMenuBase.BTN_ID.ACCESSORY_SET, boole && InventoryData.Inventory.AccessoryItems.Keys.Count > 0);
            for (int i = 0; i < layout.Length; ++i)
            {
                MiscMenuBase.BTN_ID[] ids = layout[i];
                for (int j = 0; j < ids.Length; ++j)
                {
                    MiscMenuBase.BTN_ID id = ids[j];
                    // Layout ids without button build info have no BtnInfo and are skipped.
                    if (!btnInfos_.ContainsKey(id)) continue;
                    MiscMenuBase.BtnInfo info = btnInfos_[id];
                    UIWindowButtonCtrl btnCtrl = info.btnCtrl;
                    UIMessageCtrl msgCtrl, secondaryMsgCtrl;
                    // A toggled button that has a secondary label shows that label as its main
                    // one, and the primary label becomes the one hidden below.
                    if (info.secondaryMsgCtrl != null && info.isToggle)
                    {
                        msgCtrl = info.secondaryMsgCtrl;
                        secondaryMsgCtrl = info.msgCtrl;
                    }
                    else
                    {
                        msgCtrl = info.msgCtrl;
                        secondaryMsgCtrl = info.secondaryMsgCtrl;
                    }
                    // A button whose control or label was not found by name during Init is left
                    // untouched.
                    if (btnCtrl == null || msgCtrl == null) continue;
                    // A button shows, or accepts input, only when both the menu-wide flag and its
                    // own flag allow it. It counts as pressed while it holds UI focus or its
                    // isPress flag is set.
                    bool disp = isDisp_ && info.isDisp;
                    bool operate = isOperate_ && info.isOperate;
                    bool press = UIMng.GetInstance().GetFocusControl() == btnCtrl || info.isPress;
                    // SEARCH_ID and VOLUME_LABEL act as plain labels: their button frame is hidden
                    // and ignores input, while their message below still follows disp.
                    btnCtrl.SetDisp(disp && id != MiscMenuBase.BTN_ID.VOLUME_LABEL && id != MiscMenuBase.BTN_ID.SEARCH_ID);
                    btnCtrl.SetInput(operate && id != MiscMenuBase.BTN_ID.VOLUME_LABEL && id != MiscMenuBase.BTN_ID.SEARCH_ID);
                    // Position and size follow the row and column in Layout, so each button in a
                    // two-entry row gets half the row width.
                    Vector3 btnDispPos = GetButtonSuitableDispPos(Layout, i, j);
                    Vector2 btnDispSize = GetButtonSuitableDispSize(Layout, i, j);
                    btnCtrl.SetPos(btnDispPos);
                    btnCtrl.SetSize(btnDispSize);
                    // OFF
                    if (info.secondaryMsgCtrl != null && info.isToggle)
                    {
                        // Toggled buttons that have a secondary label use animation number 2 for
                        // every state.
                        btnCtrl.SetOffAnimNo(2);
                        btnCtrl.SetOnAnimNo(2);
                        btnCtrl.SetDisableAnimNo(2);
                    }
                    else
                    {
                        // Otherwise a pressed button shows its on animation even in the off state,
                        // which keeps it highlighted. When only the menu-wide operate flag is off
                        // but the button itself is operable, the disabled state reuses the off
                        // animation.
                        btnCtrl.SetOffAnimNo((press ?
                                              g_infoList[id].animNoOn_ :
                                              g_infoList[id].animNoOff_));
                        btnCtrl.SetOnAnimNo(g_infoList[id].animNoOn_);
                        btnCtrl.SetDisableAnimNo(!isOperate_ && info.isOperate ?
                                                 g_infoList[id].animNoOff_ : g_infoList[id].animNoDisable_);
                    }
                    // Any button reporting a decision is reset here on each pass, after its layout
                    // has been applied.
                    if (btnCtrl.IsDecide())
                    {
                        btnCtrl.Reset();
                    }
                    // message
                    Vector3 msgDispPos = GetMessageSuitableDispPos(Layout, i, j);
                    Vector2 msgDispSize = GetMessageSuitableDispSize(Layout, i, j);
                    // Labels are drawn on a canvas sized for the 64 px reference height and then
                    // scaled to the button. For example, a 48-high button gives resizeScale 0.75,
                    // so a 300 x 48 message area becomes a 400 x 64 canvas shown at scale 0.75.
                    float resizeScale = btnDispSize.y / MiscMenu.BTN_DISP_SIZE_Y;
                    Vector2 resResizeDispSize = msgDispSize / resizeScale;
                    msgCtrl.SetDisp(disp);
                    msgCtrl.SetPos(msgDispPos);
                    msgCtrl.SetScale(new Vector3(resizeScale, resizeScale, 1.0f));
                    // Label-only ids are drawn black; other labels change colour while pressed.
                    if (id == MiscMenuBase.BTN_ID.VOLUME_LABEL || id == MiscMenuBase.BTN_ID.SEARCH_ID)
                    {
                        msgCtrl.SetColor(GameConst.BLACK_COLOR);
                    }
                    else
                    {
                        msgCtrl.SetColor(press ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
                    }
                    // Only one label per button is visible; the other one is hidden again every
                    // frame.
                    if (secondaryMsgCtrl != null)
                    {
                        secondaryMsgCtrl.SetDisp(false);
                    }
                    // Text is re-rendered only when the canvas size differs from the one last
                    // drawn or the mailbox count has changed. Because msgCanvasSize starts at zero
                    // and newArrival_ at -1, the first pass normally draws. Glyphs always go to
                    // the font of info.msgCtrl, the unswapped primary label.
                    if (resResizeDispSize != info.msgCanvasSize || (id == MiscMenuBase.BTN_ID.MAILBOX && playerdata.NewArrivalMessages != newArrival_))
                    {
                        solritor.Font msgFont = info.msgCtrl.GetMessage().GetFont();
                        msgFont.ClearDraw();
                        // The font has already been cleared at this point. An id missing from
                        // g_msgInfoList therefore stays blank, and because msgCanvasSize is not
                        // updated, the redraw is retried every frame.
                        if (!g_msgInfoList.ContainsKey(id)) continue;
                        string msg = g_msgInfoList[id].dispString_;
                        switch (id)
                        {
                            default:
                                break;
                            case MiscMenuBase.BTN_ID.MAILBOX:
                                {
                                    // Storing the count here stops the mailbox label from
                                    // redrawing until the count changes. When there are new
                                    // arrivals, the count replaces $0 in the arrival text; for
                                    // example, 3 new messages fill $0 with 3.
                                    newArrival_ = playerdata.NewArrivalMessages;
                                    if (newArrival_ > 0)
                                    {
                                        msg = TextMng.GetTextObj("MES_Misc_Menu_Mailbox_NewArrival").GetDispText(0);
                                        msg = msg.Replace("$0", newArrival_.ToString());
                                    }
                                    else
                                    {
                                        msg = TextMng.GetTextObj("MES_Misc_Menu_Mailbox").GetDispText(0);
                                    }
                                }
                                break;
                            case MiscMenuBase.BTN_ID.SEARCH_ID:
                                {
                                    msg = TextMng.GetTextObj("MES_Misc_Menu_Search_ID").GetDispText(0);
                                    string searchID = playerdata.SearchID;
                                    if (!string.IsNullOrEmpty(searchID))
                                    {
                                        // The ID is split into groups of four. Inserting at 4, 9
                                        // and 14 in the growing string turns ABCDEFGHIJKLMNOP into
                                        // ABCD EFGH IJKL MNOP. The last insert needs at least 12
                                        // characters before spacing, and a shorter ID makes Insert
                                        // throw.
                                        System.Text.StringBuilder sb = new System.Text.StringBuilder(searchID);
                                        for (int _i = 4; _i <= 16; _i += 5)
                                        {
                                            sb = sb.Insert(_i, " ");
                                        }
                                        msg = msg.Replace("$0", sb.ToString());
                                    }
                                    else
                                    {
                                        // An empty or missing ID shows the literal ReadFailed in
                                        // place of $0.
                                        msg = msg.Replace("$0", "ReadFailed");
                                    }
                                }
                                break;
                        }
                        // The text is measured, shortened to fit the canvas width, then measured
                        // again so that centring uses the shortened size.
                        Vector2 sizeF = msgFont.GetStringDrawSize(msg);
                        msg = TimelineDataHelper.GetSizeReducedString(msg, sizeF.x, resResizeDispSize.x);
                        sizeF = msgFont.GetStringDrawSize(msg);
                        if (id != MiscMenuBase.BTN_ID.SEARCH_ID)
                        {
                            // Drawing at minus half the text size centres it on the message
                            // origin.
                            msgFont.DrawString(msg, sizeF * -0.5f, true);
                        }
                        else
                        {
                            // The search ID label is shifted vertically by 0.6 of its height
                            // rather than 0.5.
                            msgFont.DrawString(msg, new Vector2(sizeF.x * -0.5f, sizeF.y * -0.6f), true);
                        }
                        // A registered secondary label is redrawn with the same fitting and
                        // centring against the same canvas width.
                        if (info.secondaryMsgCtrl != null && g_secondaryMsgInfoList.ContainsKey(id))
                        {
                            msgFont = info.secondaryMsgCtrl.GetMessage().GetFont();
                            msgFont.ClearDraw();
                            msg = g_secondaryMsgInfoList[id].dispString_;
                            sizeF = msgFont.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, sizeF.x, resResizeDispSize.x);
                            sizeF = msgFont.GetStringDrawSize(msg);
                            msgFont.DrawString(msg, sizeF * -0.5f, true);
                        }
                        // Recording the canvas size suppresses further redraws until the layout
                        // size changes.
                        info.msgCanvasSize = resResizeDispSize;
                    }
                }
            }
        }
        // Button Suitable Pos and Size
        protected override Vector3 GetButtonSuitableDispPos(MiscMenuBase.BTN_ID[][] layout, int rowIndex, int columnIndex = 0)
        {
            // Coordinates are centred on the screen and divided by the resolution ratio. The
            // usable band runs from below the navigation bar (upperY) down to above the tab
            // (bottomY).
            Vector2 hnbSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 htSize = HomeTab.GetSuitableDispSize();
            Vector3 position;
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float upperY = resolution.y * 0.5f / resolutionRatio - hnbSize.y;
            float bottomY = resolution.y * -0.5f / resolutionRatio + htSize.y;
            float dispMaxX = resolution.x * BTN_DISP_RATIO_X / resolutionRatio;
            // btnHalfMaxX holds one column's width: 70 % of the screen width divided by the row's
            // button count. For example, with dispMaxX 700 and two buttons, the column centres are
            // at -175 and 175.
            float btnHalfMaxX = dispMaxX / layout[rowIndex].Length;
            position.x = btnHalfMaxX * (columnIndex + 0.5f) - dispMaxX / 2;
            // Rows step down by span / (rows + 0.5), where the base uses span / (rows + 1). With
            // eight rows, row 0 sits 1/8.5 of the way down and row 7 at 8/8.5, leaving a half-step
            // gap at the bottom.
            position.y = upperY + ((bottomY - upperY) * (1 + rowIndex) / (layout.Length + 0.5f));
            position.z = BTN_POS_Z;
            return position;
        }
    }
}
