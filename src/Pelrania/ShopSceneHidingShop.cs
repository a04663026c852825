/*
 * Runs a hidden shop where chest keys open five chests per stage, each chest hiding one accessory.
 * The Prepare step fetches each stage's prize IDs and stage values from the server, shuffles which
 * prize lies in which chest, and builds the chest buttons, the banner accessory icons and a
 * mannequin that wears the stage's prizes. From chest select, a chest tap or the open-all button
 * fills selectItemIDList_ and prizeInfoList_. A confirm dialog then checks the key count, and
 * GetPrize sends a buy request whose callbacks start the open and prize-get demos, which use up
 * those lists one prize at a time. ProcMain advances the step logic each frame, and SetupDisp lays
 * out and polls every control. The static prizeLists_ and stageKey_ hold the stage data and the
 * stage on screen.
 */
namespace Pelrania {
    using solritor;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using UnityEngine;
    using Sprite = solritor.Sprite;
    using Font = solritor.Font;

    /// <summary>
    /// Uses step_, subStep_, subStepCount_, prevStep_, isDisp_, isOperate_, dlgWin_, banner_, bg_,
    /// stockList_ and the step and state machine from ShopSceneBase. Most overrides handle the
    /// HidingShop_ steps and then also call the base version.
    /// </summary>
    public class ShopSceneHidingShop : ShopSceneBase {
        /// <summary>
        /// One entry per prize being bought: where its icon is drawn, how opaque it is, and a copy
        /// of the chest's info. The copy still reaches that chest's isOpened array and btnCtrl,
        /// because both are references, so writes through them land on the real chest. Entries stay
        /// in the same order as selectItemIDList_ and prizeIconInfo_, and GetPrizeDemo removes
        /// index 0 from all three together.
        /// </summary>
        private struct PrizeInfo {
            public Vector3 prizeIconPos;
            public float prizeIconAlpha;
            public ChestBtnInfo chestBtnInfo;

            public PrizeInfo(Vector3 _iconPos, float _iconAlpha, ChestBtnInfo _chestBtnInfo) {
                this.prizeIconPos = _iconPos;
                this.prizeIconAlpha = _iconAlpha;
                this.chestBtnInfo = _chestBtnInfo;
            }
        }

        /// <summary>
        /// The three window buttons in BTN_ID order. Entry i is paired with g_buttonMsgInfoList[i]
        /// for its label, and Init finds both by name_ after registering the lists with UIMng.
        /// </summary>
        private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[] { new UIWindowButtonBuildInfo("WinHSAG", Vector3.zero, Vector2.zero, GameConst.CommonImportantButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty), new UIWindowButtonBuildInfo("WinHSNext", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty), new UIWindowButtonBuildInfo("WinHSOK", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty) };
        /// <summary>
        /// Line pitch of the main message. Its y of 40 also feeds guideTextOfsY in ProcMain and the
        /// open-all button height in GetButtonSuitableDispSize.
        /// </summary>
        private Vector2 g_msgPitch = new Vector2(0f, 40f);
        private static UIMessageBuildInfo[] g_buttonMsgInfoList = new UIMessageBuildInfo[] { new UIMessageBuildInfo("MsgHSAG", Vector3.zero, Vector2.zero, "MES_HidingShop_PrizeAllGetButton", TextMng.TextSetID.Game), new UIMessageBuildInfo("MsgHSNext", Vector3.zero, Vector2.one, "MES_Board_Battle_League_Next", TextMng.TextSetID.Game), new UIMessageBuildInfo("MsgHSOK", Vector3.zero, Vector2.one, "MES_Battle_SkillWin_Turn_Ready", TextMng.TextSetID.Game) };
        /// <summary>
        /// Z depths for the controls placed by the Get...SuitableDispPos methods. Each kind of
        /// control has its own value, so the kinds never share a depth.
        /// </summary>
        private const float BTN_POS_Z = -1f;
        private const float PRZ_ICON_POS_Z = -10.515f;
        private const float AVATER_POS_Z = -10.52f;
        private const float MSG_POS_Z = -10.2f;
        private const float CST_ICON_POS_Z = -1.5f;
        private const float ARROW_ICON_POS_Z = -14f;
        /// <summary>
        /// Padding taken off a button's width to get its label width in
        /// GetMessageSuitableDispSize(BTN_ID). It is divided by the resolution ratio and multiplied
        /// by the DPI ratio first.
        /// </summary>
        private const float BTN_INSIDE_MARGIN_X = 32f;
        private const float BTN_DISP_RATIO_X = 0.7f;
        private const float BTN_DISP_SIZE_Y = 64f;
        private const float BTN_MSG_RES_SIZE_Y = 64f;
        private const float GUIDE_MSG_RES_SIZE_Y = 640f;
        private const float MSG_DISP_OFS_RATIO_X = 0f;
        private const float MSG_DISP_MARGIN_RATIO_LX = 0.05f;
        private const float MSG_DISP_MARGIN_RATIO_RX = 0.05f;
        private const float MSG_DISP_MARGIN_RATIO_NARROW_RX = 0.15f;
        private const float PRZ_ICON_DISP_SIZE_RATIO_X = 0.7f;
        private const float PRZ_ICON_DISP_SIZE_RATIO_Y = 0.7f;
        private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] { new UIMessageBuildInfo("MsgSSBM01", Vector3.zero, Vector2.one, null) };
        /// <summary>
        /// The chest sprite is authored at 128 and shown at 154. GetChestIconSuitableDispSize
        /// therefore returns a scale of 154 / 128 = 1.203125 on both axes when no width limit
        /// applies.
        /// </summary>
        private const float SPRITE_ICON_DISP_SIZE_X = 154f;
        private const float SPRITE_ICON_DISP_SIZE_Y = 154f;
        private const float SPRITE_ICON_RES_SIZE_X = 128f;
        private const float SPRITE_ICON_RES_SIZE_Y = 128f;
        private const float PRIZE_ICON_UP_TIME = 12f;
        /// <summary>
        /// Five treasure-chest sprite buttons, indexed like CHEST_BTN_ID. They are registered only
        /// after the prize response arrives in the Prepare step, not in Init.
        /// </summary>
        private static UISpriteButtonBuildInfo[] g_chestInfoList = new UISpriteButtonBuildInfo[] { new UISpriteButtonBuildInfo("BtnSHSC00", Vector3.zero, Vector2.zero, "box", "open_anim", "open_anim", "open_anim", "shop/Treasure_Chest.uss", string.Empty), new UISpriteButtonBuildInfo("BtnSHSC01", Vector3.zero, Vector2.zero, "box", "open_anim", "open_anim", "open_anim", "shop/Treasure_Chest.uss", "BtnSHSC00"), new UISpriteButtonBuildInfo("BtnSHSC02", Vector3.zero, Vector2.zero, "box", "open_anim", "open_anim", "open_anim", "shop/Treasure_Chest.uss", "BtnSHSC00"), new UISpriteButtonBuildInfo("BtnSHSC03", Vector3.zero, Vector2.zero, "box", "open_anim", "open_anim", "open_anim", "shop/Treasure_Chest.uss", "BtnSHSC00"), new UISpriteButtonBuildInfo("BtnSHSC04", Vector3.zero, Vector2.zero, "box", "open_anim", "open_anim", "open_anim", "shop/Treasure_Chest.uss", "BtnSHSC00") };
        /// <summary>
        /// Z offsets given to FadeMng when the screen is dimmed: 18 for the guide and 7.7 for the
        /// prize-get demo. ProcUnload sets the offset back to 0.
        /// </summary>
        private const float FADE_POSZ_OFFSET_GUIDE = 18f;
        private const float FADE_POSZ_OFFSET_PRIZEGET = 7.7f;
        /// <summary>
        /// Left arrow, then right arrow. The order matches ARROW_BTN_ID and the case 0 and case 1
        /// branches in SetupArrowIconDisp, which move stageKey_ down and up.
        /// </summary>
        private static UISpriteButtonBuildInfo[] g_arrowInfoList = new UISpriteButtonBuildInfo[] { new UISpriteButtonBuildInfo("BtnSHSA_L", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_05_off", "avatar_edit_button_05_on", "avatar_edit_button_05_off", "avatar_edit/button/avatar_edit_01.uss", string.Empty), new UISpriteButtonBuildInfo("BtnSHSA_R", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_04_off", "avatar_edit_button_04_on", "avatar_edit_button_04_off", "avatar_edit/button/avatar_edit_01.uss", "BtnSHSA_L") };
        /// <summary>
        /// Prize IDs per stage from the server, indexed by stageKey_ and then by a chest's
        /// prizeNum. The list is static so GetPrizeList can return the current stage to other code.
        /// ProcUnload empties it but keeps the list object.
        /// </summary>
        private static List<List<string>> prizeLists_;
        /// <summary>
        /// Index of the stage on screen, held statically. Init and each prize response reset it to
        /// 0, and the arrows wrap it within 0 to stages_.Count − 1.
        /// </summary>
        private static int stageKey_ = 0;
        /// <summary>
        /// Stage table from the prize response, keyed by the parsed JSON key. Lookups use stageKey_
        /// as the key, so the keys must run from 0 to Count − 1. The value goes into the buy
        /// request and the banner path.
        /// </summary>
        private Dictionary<int, int> stages_;
        /// <summary>
        /// Guide page number, starting at 1. The text key is MES_HidingShop_ShopGuide_ followed by
        /// this number, and a next page exists when the key for number + 1 has any pages.
        /// </summary>
        private int guideNum_ = 1;
        /// <summary>
        /// Only buttons whose index is below this count can be shown. Init sets it to 3, so all
        /// three qualify.
        /// </summary>
        private int buttonNum_;
        /// <summary>
        /// Index of the chest last tapped. SetupChestIconDisp pulses this chest while a
        /// single-chest confirm is open.
        /// </summary>
        private int selectChestNum_;
        /// <summary>
        /// Prize IDs picked for the pending purchase, one per chest. GetPrize sends them, and
        /// GetPrizeDemo removes the front ID after each prize is shown until none are left.
        /// </summary>
        private List<string> selectItemIDList_;
        /// <summary>
        /// Set by Refresh. It forces the chest-select or guide text to be drawn again on the next
        /// ProcMain, even when the canvas size has not changed.
        /// </summary>
        private bool isMsgRefresh_ = false;
        /// <summary>
        /// Guide page last drawn. ShopGuide draws again when it differs from guideNum_.
        /// </summary>
        private int msgGuideNum_;
        /// <summary>
        /// Canvas size of the last drawn main message. Chest select and the guide compare it to
        /// skip drawing text every frame.
        /// </summary>
        private Vector2 msgCanvasSize_;
        private Vector3 baseDispPos_ = Vector3.zero;
        private Vector2 baseDispSize_ = Vector2.zero;
        /// <summary>
        /// Depth span for the main message. Its z is baseDispPos_.z + dispRangeZ_ × 0.7, so with
        /// the −17 from GetSuitableDispPos it sits at −17.14.
        /// </summary>
        private float dispRangeZ_ = -0.2f;
        /// <summary>
        /// Phase of the pulse on the selected chest. It moves by 0.05 per frame between 0 and 1,
        /// and isSelectChestScaleTurn_ flips the direction at each end.
        /// </summary>
        private float selectChestScale_;
        private bool isSelectChestScaleTurn_;
        /// <summary>
        /// Icon position and alpha per selected prize, in the same order as selectItemIDList_.
        /// </summary>
        private List<PrizeInfo> prizeInfoList_;
        private BtnInfo[] btnInfoes_;
        private ChestBtnInfo[] chestBtnInfoes_;
        private ArrowBtnInfo[] arrowBtnInfoes_;
        /// <summary>
        /// Prize icons made by CreatePrizeIcon after a purchase, in the same order as
        /// prizeInfoList_.
        /// </summary>
        private List<IconInfo> prizeIconInfo_;
        private UIMessageCtrl msgCtrl_;
        private Sprite bannerChestIcon_;
        /// <summary>
        /// Accessory icons in the banner, one slot per entry in the current stage's prize list,
        /// five slots in all. A null slot draws nothing.
        /// </summary>
        private IconInfo[] bannerAcceIcon_;
        /// <summary>
        /// A separate avatar and its own player data, used to preview the stage's accessories. Its
        /// gender is copied from the player, but its face comes from one of the default face
        /// strings below.
        /// </summary>
        private AvatarModel mannequin_;
        private PlayerData mannequinPlayer_;
        /// <summary>
        /// JSON face settings that PlayerDataHelper.ParseFace reads in Init. The male or the female
        /// string is chosen by the mannequin's gender.
        /// </summary>
        private const string maleFaceDefault_ = "{\"face\":\"face_square_001\",\"faceColor\":0,\"hairFront\":\"hair_01_front\",\"hairBack\":\"hair_01_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_002\",\"eyebrowScale\":5,\"eyebrowRotate\":5,\"eyebrowX\":4,\"eyebrowY\":5,\"eye\":\"eye_001\",\"eyeScale\":5,\"eyeRotate\":4,\"eyeX\":5,\"eyeY\":5,\"nose\":\"nose_001\",\"noseScale\":5,\"noseY\":5,\"mouth\":\"mouth_001\",\"mouthScale\":5,\"mouthY\":5,\"bodyHeight\":63,\"bodyBuild\":63}";
        private const string femaleFaceDefault_ = "{\"face\":\"face_oval_001\",\"faceColor\":1,\"hairFront\":\"hair_14_front\",\"hairBack\":\"hair_14_back\",\"hairColor\":0,\"eyebrow\":\"eyeblow_001\",\"eyebrowScale\":5,\"eyebrowRotate\":4,\"eyebrowX\":4,\"eyebrowY\":4,\"eye\":\"eye_013\",\"eyeScale\":5,\"eyeRotate\":5,\"eyeX\":5,\"eyeY\":4,\"nose\":\"nose_001\",\"noseScale\":4,\"noseY\":4,\"mouth\":\"mouth_004\",\"mouthScale\":5,\"mouthY\":6,\"bodyHeight\":63,\"bodyBuild\":63}";

        public enum BTN_ID {
            PRIZE_ALL_GET,
            NEXT,
            OK,
            NUM
        }

        public enum CHEST_BTN_ID {
            CHEST_1,
            CHEST_2,
            CHEST_3,
            CHEST_4,
            CHEST_5,
            NUM
        }

        /// <summary>
        /// State for each of the three window buttons. It is a struct, so the code writes through
        /// btnInfoes_[i] directly rather than through a copy. text is the label wanted and msgText
        /// is the label last laid out; SetupButtonDisp lays the label out again when they differ or
        /// the canvas size changes.
        /// </summary>
        private struct BtnInfo {
            public bool isDisp;
            public bool isOperate;
            public bool isPress;
            public UIWindowButtonCtrl btnCtrl;
            public UIMessageCtrl msgCtrl;
            public SynthesisType synthType;
            public int synthSlotIndex;
            public SynthesisState synthState;
            public string itemID;
            public string text;
            public string msgText;
            public Vector2 msgCanvasSize;

            public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress) {
                this.isDisp = _isDisp;
                this.isOperate = _isOperate;
                this.isPress = _isPress;
                this.btnCtrl = null;
                this.msgCtrl = null;
                this.synthType = SynthesisType.Alchemy;
                this.synthSlotIndex = 0;
                this.synthState = SynthesisState.None;
                this.itemID = null;
                this.text = null;
                this.msgText = null;
                this.msgCanvasSize = Vector2.zero;
            }
        }

        /// <summary>
        /// State for each chest. isOpened and prizeNum have one element per stage and are indexed
        /// by stageKey_, so a chest opened on one stage stays closed on the others.
        /// </summary>
        private struct ChestBtnInfo {
            public bool isDisp;
            public bool isOperate;
            public bool isPress;
            public bool[] isOpened;
            public UISpriteButtonCtrl btnCtrl;
            public int[] prizeNum;

            /// <summary>
            /// numList holds one shuffled order of 0..4 per stage, and this chest's prize on stage
            /// j is numList[j][chestNo]. Example: if stage 0's order is [3,0,4,1,2], chest 2 holds
            /// prize index 4 of that stage's list.
            /// </summary>
            public ChestBtnInfo(bool _isDisp, bool _isOperate, bool _isPress, int chestNo, List<List<int>> numList) {
                this.isDisp = _isDisp;
                this.isOperate = _isOperate;
                this.isPress = _isPress;
                this.btnCtrl = null;
                this.isOpened = new bool[numList.Count];
                for (int i = 0; i < numList.Count; i++) {
                    this.isOpened[i] = false;
                }
                this.prizeNum = new int[numList.Count];
                for (int j = 0; j < numList.Count; j++) {
                    this.prizeNum[j] = numList[j][chestNo];
                }
            }
        }

        public enum ARROW_BTN_ID {
            LEFT,
            RIGHT,
            NUM
        }

        public enum DLG_KIND {
            OPEN_CHEST,
            OPEN_ALL_CHEST,
            GET_PRIZE,
            NUM
        }

        private struct ArrowBtnInfo {
            public bool isDisp;
            public bool isOperate;
            public bool isPress;
            public UISpriteButtonCtrl btnCtrl;

            public ArrowBtnInfo(bool _isDisp, bool _isOperate, bool _isPress) {
                this.isDisp = _isDisp;
                this.isOperate = _isOperate;
                this.isPress = _isPress;
                this.btnCtrl = null;
            }
        }

        /// <summary>
        /// Used for both prize icons and banner icons: a shop item icon plus a background sprite,
        /// which the create methods parent to the icon's game object. It is a class, so nulling
        /// icon or baseIcon through a list or array element changes the stored entry itself.
        /// </summary>
        private class IconInfo {
            public bool isDisp;
            public ShopStockItemIcon icon;
            public Sprite baseIcon;

            public IconInfo(bool _isDisp) {
                this.isDisp = _isDisp;
                this.icon = null;
                this.baseIcon = null;
            }
        }

        /// <summary>
        /// Reports the chests as being viewed in every step except Prepare and ShopGuide, including
        /// steps that this class does not handle itself.
        /// </summary>
        public override bool IsHidingShopChestViewing() {
            switch (this.step_) {
                case Step.HidingShop_Prepare:
                case Step.HidingShop_ShopGuide:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True only while the prize list step is active.
        /// </summary>
        public override bool IsHidingShopPrizeListViewing() {
            if (this.step_ != Step.HidingShop_PrizeList) {
            }
            else {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the controls that live for the whole scene: the three window buttons with their
        /// labels, the main message, the two arrows, the banner chest sprite and the mannequin.
        /// Chest buttons, banner accessory icons and prize icons need the server's prize data, so
        /// they are made later, in the Prepare callback and after a purchase.
        /// </summary>
        public override void Init() {
            this.baseDispPos_ = Vector3.zero;
            this.baseDispSize_ = Vector2.zero;
            this.dispRangeZ_ = -0.2f;
            this.isMsgRefresh_ = false;
            stageKey_ = 0;
            this.guideNum_ = 1;
            this.prizeInfoList_ = new List<PrizeInfo>();
            this.selectItemIDList_ = new List<string>();
            this.prizeIconInfo_ = new List<IconInfo>();
            // The fixed count of 3 matches g_infoList and g_buttonMsgInfoList. SetDisp,
            // SetUIEnable, SetupButtonDisp and ResetAllButton loop over the same count.
            this.buttonNum_ = 3;
            this.btnInfoes_ = new BtnInfo[3];
            for (int i = 0; i < 3; i++) {
                this.btnInfoes_[i] = new BtnInfo(true, true, false);
            }
            UIMng.GetInstance().AddWindowButtonList(g_infoList);
            for (int j = 0; j < 3; j++) {
                // If the control is not found, btnCtrl stays null and later loops skip that
                // button.
                UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl) UIMng.GetInstance().SearchControlByName(g_infoList[j].name_);
                if (btnCtrl != null) {
                    this.btnInfoes_[j].btnCtrl = btnCtrl;
                }
            }
            UIMng.GetInstance().AddMessageList(g_buttonMsgInfoList);
            for (int k = 0; k < 3; k++) {
                UIMessageCtrl msgCtrl = (UIMessageCtrl) UIMng.GetInstance().SearchControlByName(g_buttonMsgInfoList[k].name_);
                if (msgCtrl != null) {
                    this.btnInfoes_[k].msgCtrl = msgCtrl;
                    // The label string is captured once here. SetupButtonDisp compares it with
                    // msgText to know when to lay the label out again.
                    this.btnInfoes_[k].text = this.btnInfoes_[k].msgCtrl.GetMessage().GetMessageString();
                }
            }
            UIMng.GetInstance().AddMessageList(g_msgInfoList);
            // Unlike the buttons, the main message is used here without a null check, so its
            // control must exist after AddMessageList.
            this.msgCtrl_ = (UIMessageCtrl) UIMng.GetInstance().SearchControlByName(g_msgInfoList[0].name_);
            this.msgCtrl_.SetPitch(this.g_msgPitch);
            this.msgCtrl_.SetColor(Color.white);
            this.msgCtrl_.SetEdgeColor(Color.black);
            this.msgCtrl_.SetEdge(true);

            this.arrowBtnInfoes_ = new ArrowBtnInfo[2];
            for (int m = 0; m < 2; m++) {
                this.arrowBtnInfoes_[m] = new ArrowBtnInfo(true, true, false);
            }
            UIMng.GetInstance().AddSpriteButtonList(g_arrowInfoList);
            for (int n = 0; n < 2; n++) {
                UISpriteButtonCtrl arrowCtrl = (UISpriteButtonCtrl) UIMng.GetInstance().SearchControlByName(g_arrowInfoList[n].name_);
                if (arrowCtrl != null) {
                    this.arrowBtnInfoes_[n].btnCtrl = arrowCtrl;
                }
            }
            // The banner chest sprite starts on the open_blank animation. SetupBannerChestIconDisp
            // mirrors and places it every frame.
            this.bannerChestIcon_ = new Sprite(0);
            solritor.Debug.Assert(this.bannerChestIcon_ != null);
            this.bannerChestIcon_.Load("shop/Treasure_Chest.uss", string.Empty);
            this.bannerChestIcon_.SetAnimNo("open_blank");

            this.mannequinPlayer_ = new PlayerData();
            this.mannequinPlayer_.Gender = PlayerMng.GetInstance().MyPlayer.Gender;
            this.mannequin_ = new AvatarModel(this.mannequinPlayer_, null, 0);
            string faceJson = (this.mannequinPlayer_.Gender == PlayerGender.Male) ? maleFaceDefault_ : femaleFaceDefault_;
            PlayerDataHelper.ParseFace(this.mannequinPlayer_.FaceData, (IDictionary) MiniJSON.Json.Deserialize(faceJson));
            this.mannequin_.SetFaceData(this.mannequinPlayer_.FaceData);
            this.mannequin_.GetFace().SetFaceData(this.mannequin_.GetFaceData());
            // The mannequin starts its wait animation and is then held still through IsAnimStop,
            // with its shadow hidden.
            this.mannequin_.StartAnim(BattleModel.AnimType.Wait);
            this.mannequin_.SetShadowDisp(false);
            this.mannequin_.IsAnimStop = true;
            base.Init();
        }

        /// <summary>
        /// Only sets a flag. The text is drawn again in the next ProcMain for ChestSelect or
        /// ShopGuide, and that step clears the flag.
        /// </summary>
        public void Refresh() {
            this.isMsgRefresh_ = true;
        }

        /// <summary>
        /// Unloading runs after base.Term, and ProcUnload itself begins by calling base.ProcUnload.
        /// </summary>
        public override void Term() {
            base.Term();
            this.ProcUnload();
        }

        /// <summary>
        /// The fade is handled only when visibility actually changes. Hiding resets FadeMng;
        /// showing during the guide or the prize-get demo restores the dimmed fade with that step's
        /// z offset. After base.SetDisp updates isDisp_, each control is shown only when the scene
        /// is shown and its own flag and view test allow it. The main message follows the isDisp
        /// argument instead.
        /// </summary>
        public override void SetDisp(bool isDisp, bool isImmediately) {
            if (this.isDisp_ != isDisp) {
                if (!isDisp) {
                    FadeMng.GetInstance().Reset();
                }
                else if (this.step_ == Step.HidingShop_ShopGuide) {
                    FadeMng.GetInstance().SetPosZOffSet(FADE_POSZ_OFFSET_GUIDE);
                    FadeMng.GetInstance().SetFadeRatio(-0.5f);
                }
                else if (this.step_ == Step.HidingShop_GetPrizeDemo) {
                    FadeMng.GetInstance().SetPosZOffSet(FADE_POSZ_OFFSET_PRIZEGET);
                    FadeMng.GetInstance().SetFadeRatio(-0.5f);
                }
            }
            base.SetDisp(isDisp, isImmediately);
            if (this.btnInfoes_ != null) {
                for (int i = 0; i < 3; i++) {
                    if (this.btnInfoes_[i].btnCtrl != null) {
                        this.btnInfoes_[i].btnCtrl.SetDisp(this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately);
                    }
                    if (this.btnInfoes_[i].msgCtrl != null) {
                        this.btnInfoes_[i].msgCtrl.SetDisp(this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately);
                    }
                }
            }
            if (this.msgCtrl_ != null) {
                this.msgCtrl_.SetDisp(isDisp, isImmediately);
            }
            if (this.chestBtnInfoes_ != null) {
                for (int j = 0; j < 5; j++) {
                    UISpriteButtonCtrl btnCtrl = this.chestBtnInfoes_[j].btnCtrl;
                    if (btnCtrl != null) {
                        // Chests also need IsChestsView, so they stay hidden in Prepare, ShopGuide
                        // and PrizeList.
                        btnCtrl.SetDisp(this.isDisp_ && this.chestBtnInfoes_[j].isDisp && this.IsChestsView(), isImmediately);
                    }
                }
            }
            if (this.arrowBtnInfoes_ != null) {
                for (int k = 0; k < 2; k++) {
                    UISpriteButtonCtrl arrowCtrl = this.arrowBtnInfoes_[k].btnCtrl;
                    if (arrowCtrl != null) {
                        // Arrows appear only when there is more than one stage to switch between.
                        arrowCtrl.SetDisp(this.isDisp_ && this.arrowBtnInfoes_[k].isDisp && this.stages_ != null && this.stages_.Keys.Count > 1, isImmediately);
                    }
                }
            }
            if (this.prizeIconInfo_ != null) {
                for (int m = 0; m < this.prizeIconInfo_.Count; m++) {
                    if ((this.prizeIconInfo_[m] != null) && ((this.prizeIconInfo_[m].icon != null) && (this.prizeIconInfo_[m].baseIcon != null))) {
                        // The prize icon shows in both demo steps, but its background sprite shows
                        // only in the prize-get demo.
                        this.prizeIconInfo_[m].icon.SetDisp(this.isDisp_ && this.IsPrizeIconView(), isImmediately);
                        this.prizeIconInfo_[m].baseIcon.SetDisp((this.isDisp_ && (this.step_ == Step.HidingShop_GetPrizeDemo)) && this.IsPrizeIconView(), isImmediately);
                    }
                }
            }
            if (this.bannerAcceIcon_ != null) {
                for (int n = 0; n < this.bannerAcceIcon_.Length; n++) {
                    if ((this.bannerAcceIcon_[n] != null) && ((this.bannerAcceIcon_[n].icon != null) && (this.bannerAcceIcon_[n].baseIcon != null))) {
                        this.bannerAcceIcon_[n].icon.SetDisp(this.isDisp_, isImmediately);
                        this.bannerAcceIcon_[n].baseIcon.SetDisp(this.isDisp_, isImmediately);
                    }
                }
            }
            if (this.bannerChestIcon_ != null) {
                this.bannerChestIcon_.SetDisp(this.isDisp_, isImmediately);
            }
            if (this.mannequin_ != null) {
                this.mannequin_.SetDisp(this.isDisp_, isImmediately);
            }
        }

        /// <summary>
        /// Window buttons are enabled only when IsButtonOperate allows them in the current step.
        /// Chests and arrows follow isUIEnable alone here; SetupChestIconDisp and
        /// SetupArrowIconDisp narrow their input each frame.
        /// </summary>
        public override void SetUIEnable(bool isUIEnable) {
            base.SetUIEnable(isUIEnable);
            if (this.msgCtrl_ != null) {
                this.msgCtrl_.SetEnable(isUIEnable);
            }
            if (this.btnInfoes_ != null) {
                for (int i = 0; i < 3; i++) {
                    if (this.btnInfoes_[i].btnCtrl != null) {
                        this.btnInfoes_[i].btnCtrl.SetEnable(isUIEnable && this.IsButtonOperate((BTN_ID) i));
                    }
                    if (this.btnInfoes_[i].msgCtrl != null) {
                        this.btnInfoes_[i].msgCtrl.SetEnable(isUIEnable && this.IsButtonOperate((BTN_ID) i));
                    }
                }
            }
            if (this.chestBtnInfoes_ != null) {
                for (int j = 0; j < 5; j++) {
                    UISpriteButtonCtrl btnCtrl = this.chestBtnInfoes_[j].btnCtrl;
                    if (btnCtrl != null) {
                        btnCtrl.SetEnable(isUIEnable);
                    }
                }
            }
            if (this.arrowBtnInfoes_ != null) {
                for (int k = 0; k < 2; k++) {
                    UISpriteButtonCtrl arrowCtrl = this.arrowBtnInfoes_[k].btnCtrl;
                    if (arrowCtrl != null) {
                        arrowCtrl.SetEnable(isUIEnable);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the shop, enters Prepare and waits in State.WaitLoad until the town_Common
        /// bundle is in memory. The load callback then moves to State.Load.
        /// </summary>
        protected override void ProcStart() {
            this.shopID_ = ShopDataHelper.GetShopID(this.townType_, this.spotType_);
            this.ChangeStep(Step.HidingShop_Prepare);
            FadeMng.GetInstance().SetFadeRatio(-1f);
            this.ChangeState(State.WaitLoad);
            DataLoader.LoadAssetBundleIntoMemory("town_Common", delegate {
                this.ChangeState(State.Load);
            });
        }

        /// <summary>
        /// Replaces the base background with a HidingShopBg, calling PreDestroy on the old one
        /// first. It also turns off the new background's BG button.
        /// </summary>
        protected override void ProcLoadCreate() {
            base.ProcLoadCreate();
            this.banner_.ChangeEnterStep(2);
            this.bg_.PreDestroy();
            this.bg_ = new HidingShopBg();
            solritor.Debug.Assert(this.bg_ != null);
            this.bg_.SetButtonOperate(BackdropBg.BTN_ID.BG, false);
        }

        /// <summary>
        /// Runs once per frame. It recomputes the base display area, advances the current step by
        /// its sub-step, then raises subStepCount_ and calls the base. Several steps only wait here
        /// for a dialog or a network callback, and the callbacks call SetupStep to move on.
        /// </summary>
        protected override void ProcMain() {
            NetRequest request;
            this.baseDispPos_ = this.GetSuitableDispPos();
            this.baseDispSize_ = this.GetSuitableDispSize();
            float guideTextOfsY = (this.g_msgPitch.y - BTN_INSIDE_MARGIN_X) * 0.5f;
            switch (this.step_) {
                // Prepare sub-steps: 0 opens the network dialog, 1 sends the prize request, 2
                // waits for its callback in the default branch, and 3 waits for the error dialog
                // and then leaves. The fade ratio is set to −1 on every frame spent in this step.
                case Step.HidingShop_Prepare:
                    FadeMng.GetInstance().SetFadeRatio(-1f);
                    switch (this.subStep_) {
                        case 0:
                            NetServiceLocator.GetService().StartNetDialog();
                            this.ChangeSubStep(1);
                            break;

                        case 1:
                            request = NetRequestFactory.BuildGetHidingShopPrizesRequest();
                            // On success the callback builds, in this order, the prize lists, the
                            // stage table, the chest shuffle, the chest buttons, the banner icons
                            // and the mannequin's outfit, and then moves to ChestSelect. The order
                            // matters: BannerChange and CreateBannerAcceIcon read prizeLists_ and
                            // stages_ at stageKey_ 0.
                            request.Callback += delegate(IDictionary<string, object> response) {
                                NetServiceLocator.GetService().EndNetDialog();
                                // A prizeList that is present but empty shows the error dialog and
                                // stops. A missing prizeList key skips this block and leaves
                                // prizeLists_ as it was.
                                if (response.ContainsKey("prizeList") && (response["prizeList"] != null)) {
                                    IList prizeListJson = response["prizeList"] as IList;
                                    if (prizeListJson.Count > 0) {
                                        prizeLists_ = new List<List<string>>();
                                        // MiniJSON returns arrays as List<object>, so each inner
                                        // stage array is read that way and its IDs are turned into
                                        // strings.
                                        foreach (List<object> stagePrizes in prizeListJson) {
                                            List<string> stagePrizeIDs = new List<string>();
                                            foreach (object prizeID in stagePrizes) {
                                                stagePrizeIDs.Add(prizeID.ToString());
                                            }
                                            prizeLists_.Add(stagePrizeIDs);
                                        }
                                    }
                                    else {
                                        this.NotGetPrizeErrorDialog();
                                        this.ChangeSubStep(3);
                                        return;
                                    }
                                }
                                // Starts a fade toward ratio 0. SetupStep(ChestSelect) at the end
                                // of the callback also resets FadeMng.
                                FadeMng.GetInstance().StartFade(0f, 8);
                                if (response.ContainsKey("stage") && (response["stage"] != null)) {
                                    IDictionary stageDict = response["stage"] as IDictionary;
                                    this.stages_ = new Dictionary<int, int>();
                                    // MiniJSON returns objects as Dictionary<string, object>. Each
                                    // key and value is parsed as an int, so a non-numeric one
                                    // throws FormatException.
                                    foreach (KeyValuePair<string, object> pair in stageDict as Dictionary<string, object>) {
                                        this.stages_.Add(int.Parse(pair.Key.ToString()), int.Parse(pair.Value.ToString()));
                                    }
                                }
                                stageKey_ = 0;
                                this.banner_.ResetEnter();
                                this.BannerChange();
                                // There are always five chests, and each one draws its prize by a
                                // prizeNum from 0 to 4. Every stage list therefore needs at least
                                // five IDs.
                                this.chestBtnInfoes_ = new ChestBtnInfo[5];
                                List<List<int>> prizeOrders = new List<List<int>>();
                                for (int i = 0; i < this.stages_.Keys.Count; i++) {
                                    // Sorting 0..4 by a random key from 0 to 4 gives each stage
                                    // its own chest order. OrderBy is stable, so elements with
                                    // equal keys keep their ascending order. Example: keys
                                    // [2,0,2,1,4] give [1,3,0,2,4].
                                    prizeOrders.Add(Enumerable.ToList<int>(Enumerable.OrderBy<int, int>(Enumerable.Range(0, 5), delegate(int x) {
                                        return UnityEngine.Random.Range(0, 5);
                                    })));
                                }
                                for (int j = 0; j < 5; j++) {
                                    this.chestBtnInfoes_[j] = new ChestBtnInfo(true, true, false, j, prizeOrders);
                                }
                                // Chest buttons are registered here rather than in Init. The small
                                // negative z steps per index and per priority spread the parts of
                                // each chest sprite across depth.
                                UIMng.GetInstance().AddSpriteButtonList(g_chestInfoList);
                                for (int k = 0; k < 5; k++) {
                                    UISpriteButtonCtrl chestCtrl = (UISpriteButtonCtrl) UIMng.GetInstance().SearchControlByName(g_chestInfoList[k].name_);
                                    if (chestCtrl != null) {
                                        this.chestBtnInfoes_[k].btnCtrl = chestCtrl;
                                        this.chestBtnInfoes_[k].btnCtrl.GetSprite().SetPosZIntervalPerIndex(-0.0001f);
                                        this.chestBtnInfoes_[k].btnCtrl.GetSprite().SetPosZIntervalPerPriority(-0.002f);
                                        this.chestBtnInfoes_[k].btnCtrl.IsTickAnimeFPS = true;
                                    }
                                }
                                this.CreateBannerAcceIcon();
                                // Fills only empty slots on the mannequin, so when two prizes
                                // share a slot the first one in the list stays. The arrow handler
                                // instead clears every slot and lets later prizes overwrite
                                // earlier ones.
                                foreach (string prizeID in prizeLists_[stageKey_]) {
                                    PlayerAccessorySlot accessorySlot = (PlayerAccessorySlot) DataLoader.GetData<AccessoryItemData>(prizeID).Type;
                                    if (this.mannequinPlayer_.GetAccessory(accessorySlot).Equals(string.Empty)) {
                                        this.mannequinPlayer_.SetAccessory(accessorySlot, prizeID);
                                    }
                                }
                                this.mannequin_.RefreshAccessory(this.mannequinPlayer_);
                                this.SetupStep(Step.HidingShop_ChestSelect);
                            };
                            NetServiceLocator.GetService().SendRequest(request);
                            // Sub-step 2 has no case of its own, so ProcMain idles in the default
                            // branch until the callback calls SetupStep or moves to sub-step 3.
                            this.ChangeSubStep(2);
                            break;

                        // Reached only after the empty-prize error. The scene waits until that
                        // dialog is closed and then leaves.
                        case 3:
                            if (this.dlgWin_.IsDialogEnd()) {
                                this.ChangeState(State.Leave);
                            }
                            break;

                        default:
                            break;
                    }
                    break;

                case Step.HidingShop_ChestSelect: {
                        // The guide text resource is 640 high, so msgScale scales the 640-high canvas
                        // to the available height. Example: 480 available gives 0.75.
                        float msgScale = this.baseDispSize_.y / GUIDE_MSG_RES_SIZE_Y;
                        // The message y is the bottom screen edge, raised by the tab height plus
                        // 50 scaled units. Example: a height of 720 at ratio 1, a tab of 100 and
                        // msgScale 0.75 give −360 + 100 + 37.5 = −222.5.
                        Vector2 tabSize = HomeTab.GetSuitableDispSize();
                        Vector2 resolution = GameConst.GetResolution();
                        float resolutionRatio = GameConst.GetResolutionRatio();
                        Vector3 pos = new Vector3(0f, (((resolution.y * -0.5f) / resolutionRatio) + tabSize.y) + (50f * msgScale), this.baseDispPos_.z + (this.dispRangeZ_ * 0.7f));
                        Vector3 scale = new Vector3(msgScale, msgScale, 1f);
                        Vector2 messageSuitableDispSize = this.GetMessageSuitableDispSize();
                        Vector2 msgCanvasSize = messageSuitableDispSize / msgScale;
                        // Skips drawing when the canvas size matches the last one and no Refresh
                        // is pending, so the text is not laid out every frame.
                        if (msgCanvasSize.Equals(this.msgCanvasSize_) && !this.isMsgRefresh_) {
                            break;
                        }
                        StringBuilder builder = new StringBuilder();
                        Font font = this.msgCtrl_.GetMessage().GetFont();
                        // The font is cleared and drawn at unit scale; msgCtrl_.SetScale below
                        // applies msgScale to the whole canvas.
                        font.ClearDraw();
                        font.SetScale(Vector3.one);
                        builder.Append(TextMng.GetTextObj("MES_HidingShop_PleaseTouchChest").GetDispText(0));
                        if (builder.Length > 0) {
                            string msg = builder.ToString();
                            Vector2 drawSize = font.GetStringDrawSize(msg);
                            float drawWidth = drawSize.x;
                            float maxWidth = msgCanvasSize.x * 0.85f;
                            // Shortens the text to fit 85% of the canvas width and 80% of its
                            // height. The size is measured again afterwards so the centring uses
                            // the shortened string.
                            msg = TimelineDataHelper.GetSizeReducedString(msg, new Vector2(drawWidth, drawSize.y), new Vector2(maxWidth, msgCanvasSize.y * 0.8f));
                            drawSize = font.GetStringDrawSize(msg);
                            font.DrawString(msg, new Vector2(-drawSize.x * 0.5f, 0f), true);
                        }
                        this.msgCtrl_.SetPos(pos);
                        this.msgCtrl_.SetScale(scale);
                        this.msgCanvasSize_ = msgCanvasSize;
                        this.isMsgRefresh_ = false;
                        break;
                    }
                // Waits for the key-shortage dialog to close, then returns to chest select.
                case Step.HidingShop_KeyShortage:
                    if (this.dlgWin_.IsDialogEnd()) {
                        this.SetupStep(Step.HidingShop_ChestSelect);
                    }
                    break;

                // On Decide the purchase goes ahead only when ChestKey covers one key per selected
                // prize. Otherwise KeyBuy opens, with ChestSelect as the step to return to.
                // Example: 2 keys and an open-all of 3 chests lead to KeyBuy.
                case Step.HidingShop_OpenConfirm:
                    if (this.dlgWin_.IsDialogEnd()) {
                        if (this.dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                            if (InventoryData.Inventory.ChestKey >= this.selectItemIDList_.Count) {
                                this.SetupStep(Step.HidingShop_GetPrize);
                            }
                            else {
                                this.prevStep_ = Step.HidingShop_ChestSelect;
                                this.SetupStep(Step.Common_KeyBuy);
                            }
                        }
                        else {
                            // Any answer other than Decide returns to chest select. The selection
                            // lists are cleared on the next chest tap or open-all.
                            this.SetupStep(Step.HidingShop_ChestSelect);
                        }
                    }
                    break;

                // An empty selection has nothing to buy, so the step returns to chest select at
                // once.
                case Step.HidingShop_GetPrize:
                    if (this.selectItemIDList_.Count == 0) {
                        this.SetupStep(Step.HidingShop_ChestSelect);
                        break;
                    }
                    switch (this.subStep_) {
                        case 0: {
                            // Builds the ID-to-count map for the buy request, one of each, and
                            // leaves out IDs that EquipmentData accepts as valid. Dictionary.Add
                            // throws on a repeated key, so the selection must not hold the same ID
                            // twice.
                            Dictionary<string, int> prizeCounts = new Dictionary<string, int>();
                            foreach (string itemID in this.selectItemIDList_) {
                                if (!EquipmentData.IsValidID(itemID)) {
                                    prizeCounts.Add(itemID, 1);
                                }
                            }
                            request = NetRequestFactory.BuildBuyHidingShopPrizeRequest(GameSave.PlayerID, this.stages_[stageKey_], prizeCounts, TownData.Town.CurrentLocation);
                            // Block is set on both requests, the buy request and the inventory
                            // fetch that follows it.
                            request.Block = true;
                            // The buy callback records any event timeline and any completed
                            // quests, then fetches the inventory. Only the second callback updates
                            // the key count, the inventory list and the chests, and then starts
                            // OpenDemo.
                            request.Callback += delegate(IDictionary<string, object> response) {
                                NetRequest inventoryRequest;
                                if (response.ContainsKey("event") && (response["event"] != null)) {
                                    TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as IDictionary, true);
                                }
                                if (response.ContainsKey("completedQuests") && (response["completedQuests"] != null)) {
                                    PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as IList);
                                }
                                inventoryRequest = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
                                inventoryRequest.Block = true;
                                inventoryRequest.Callback += delegate(IDictionary<string, object> invResponse) {
                                    IDictionary<string, object> inventory = invResponse["inventory"] as IDictionary<string, object>;
                                    InventoryData.Inventory.ChestKey = int.Parse(inventory["chestKey"].ToString());
                                    TownSeqObj currentSequence = (TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence();
                                    // Turns off the home navigation bar for the demos. It is
                                    // turned back on in SetupPrizeIconDisp when the prize icon is
                                    // tapped during GetPrizeDemo.
                                    currentSequence.SetupInventoryList();
                                    currentSequence.GetHomeScene().GetHomeNaviBar().SetOperate(false);
                                    this.CreatePrizeIcon();
                                    // info is a copy, but isOpened and btnCtrl are references
                                    // shared with chestBtnInfoes_. Marking the stage opened and
                                    // switching to the non-looping open_anm animation therefore
                                    // act on the real chests. Reading info again before each call
                                    // has the same effect.
                                    for (int i = 0; i < this.prizeInfoList_.Count; i++) {
                                        PrizeInfo info = this.prizeInfoList_[i];
                                        info.chestBtnInfo.isOpened[stageKey_] = true;
                                        info = this.prizeInfoList_[i];
                                        info.chestBtnInfo.btnCtrl.GetSprite().SetAnimNo("open_anm");
                                        info = this.prizeInfoList_[i];
                                        info.chestBtnInfo.btnCtrl.SetOffAnimNo("open_anm");
                                        info = this.prizeInfoList_[i];
                                        info.chestBtnInfo.btnCtrl.SetOnAnimNo("open_anm");
                                        info = this.prizeInfoList_[i];
                                        info.chestBtnInfo.btnCtrl.SetDisableAnimNo("open_anm");
                                        info = this.prizeInfoList_[i];
                                        info.chestBtnInfo.btnCtrl.GetSprite().SetAnimLoop(false);
                                        info = this.prizeInfoList_[i];
                                        info.chestBtnInfo.btnCtrl.GetSprite().RestartAnim();
                                    }
                                    this.SetupStep(Step.HidingShop_OpenDemo);
                                };
                                NetServiceLocator.GetService().SendRequest(inventoryRequest);
                            };
                            // Runs its branches only when the error dialog was closed with Decide.
                            // A missing-stage error leaves the scene, and any other error returns
                            // to chest select. With any other dialog result the step stays in
                            // GetPrize sub-step 1.
                            request.ErrorResultCallback += delegate(IDictionary<string, object> response, DialogWindow.DlgResult result) {
                                if ((response.ContainsKey("error") && (response["error"] != null)) && (result == DialogWindow.DlgResult.Decide)) {
                                    IDictionary error = (IDictionary) response["error"];
                                    if (error["msgID"].ToString().Equals(NetErrorMessage.MissingHidingShopPrizeStage)) {
                                        this.ChangeState(State.Leave);
                                    }
                                    else {
                                        this.SetupStep(Step.HidingShop_ChestSelect);
                                    }
                                }
                            };
                            NetServiceLocator.GetService().SendRequest(request);
                            // Sub-step 1 does nothing and waits for either callback.
                            this.ChangeSubStep(1);
                            break;
                        }
                        case 1:
                            break;
                    }
                    break;

                // Open demo. A chest whose animation ended on animation number 2 switches to the
                // looping open animation. Sub-step 0 fades the prize icons in at the chests'
                // effect points, 1 holds them, and 2 fades them out and hands over to
                // GetPrizeDemo.
                case Step.HidingShop_OpenDemo: {
                        int prizeIndex;
                        for (prizeIndex = 0; prizeIndex < this.prizeInfoList_.Count; prizeIndex++) {
                            PrizeInfo prize = this.prizeInfoList_[prizeIndex];
                            if (prize.chestBtnInfo.btnCtrl.GetSprite().IsAnimEnd()) {
                                if (prize.chestBtnInfo.btnCtrl.GetSprite().GetAnimNo() == 2) {
                                    prize.chestBtnInfo.btnCtrl.GetSprite().SetAnimNo("open");
                                    prize.chestBtnInfo.btnCtrl.SetOffAnimNo("open");
                                    prize.chestBtnInfo.btnCtrl.SetOnAnimNo("open");
                                    prize.chestBtnInfo.btnCtrl.SetDisableAnimNo("open");
                                    prize.chestBtnInfo.btnCtrl.GetSprite().SetAnimLoop(true);
                                    prize.chestBtnInfo.btnCtrl.GetSprite().RestartAnim();
                                }
                            }
                        }
                        // isFadeDone starts true, and any icon still fading clears it. Sub-step 1
                        // never clears it.
                        bool isFadeDone = true;
                        switch (this.subStep_) {
                            case 0: {
                                    for (int i = 0; i < this.prizeInfoList_.Count; i++) {
                                        PrizeInfo prize = this.prizeInfoList_[i];
                                        // During the fade-in, each frame moves the icon to the
                                        // chest sprite's effect child, with a fixed z.
                                        prize.prizeIconPos = prize.chestBtnInfo.btnCtrl.GetSprite().FindGameObject("effect").transform.position;
                                        prize.prizeIconPos.z = PRZ_ICON_POS_Z;
                                        this.prizeInfoList_[i] = prize;
                                        // 0.01666667 is 1/60, so the fade-in takes 60 ProcMain
                                        // calls to reach alpha 1. isFadeDone stays true only once every
                                        // prize icon has reached it.
                                        prize.prizeIconAlpha += 0.01666667f;
                                        if (prize.prizeIconAlpha < 1f) {
                                            isFadeDone = false;
                                        }
                                        else {
                                            prize.prizeIconAlpha = 1f;
                                        }
                                        this.prizeInfoList_[i] = prize;
                                    }
                                    if (isFadeDone) {
                                        this.ChangeSubStep(1);
                                    }
                                    break;
                                }
                            case 1:
                                // subStepCount_ rises by one per ProcMain call. The threshold
                                // scales with the frame time: at 60 fps it is 7200 × 1/60 = 120
                                // calls; at 30 fps it is 240 calls. While in this sub-step isFadeDone
                                // stays true, so touches below do not skip the hold.
                                if (this.subStepCount_ >= (7200f * UnityEngine.Time.deltaTime)) {
                                    this.ChangeSubStep(2);
                                    for (int j = 0; j < this.prizeInfoList_.Count; j++) {
                                        PrizeInfo prize = this.prizeInfoList_[j];
                                        prize.chestBtnInfo.btnCtrl.GetSprite().SetAnimNo("open_end");
                                        prize.chestBtnInfo.btnCtrl.SetOffAnimNo("open_end");
                                        prize.chestBtnInfo.btnCtrl.SetOnAnimNo("open_end");
                                        prize.chestBtnInfo.btnCtrl.SetDisableAnimNo("open_end");
                                        prize.chestBtnInfo.btnCtrl.GetSprite().SetAnimLoop(false);
                                        prize.chestBtnInfo.btnCtrl.GetSprite().RestartAnim();
                                    }
                                }
                                break;

                            case 2: {
                                    for (int k = 0; k < this.prizeInfoList_.Count; k++) {
                                        PrizeInfo prize = this.prizeInfoList_[k];
                                        // The fade-out lowers alpha by 0.025 per call, so going
                                        // from 1 to 0 takes 40 calls.
                                        prize.prizeIconAlpha = this.prizeInfoList_[k].prizeIconAlpha - 0.025f;
                                        if (prize.prizeIconAlpha > 0f) {
                                            isFadeDone = false;
                                        }
                                        else {
                                            prize.prizeIconAlpha = 0f;
                                        }
                                        this.prizeInfoList_[k] = prize;
                                    }
                                    if (isFadeDone) {
                                        for (int m = 0; m < this.prizeInfoList_.Count; m++) {
                                            PrizeInfo prize = this.prizeInfoList_[m];
                                            // Every icon moves to x 0, 1.3 icon heights below
                                            // centre. GetPrizeIconSuitableDispSize returns the
                                            // enlarged size once GetPrizeDemo starts.
                                            prize.prizeIconPos = new Vector3(0f, -this.GetPrizeIconSuitableDispSize().y * 1.3f, PRZ_ICON_POS_Z);
                                            this.prizeInfoList_[m] = prize;
                                        }
                                        // The dimmed fade and the home disable here match what
                                        // SetupStep also does when entering GetPrizeDemo.
                                        FadeMng.GetInstance().SetPosZOffSet(FADE_POSZ_OFFSET_PRIZEGET);
                                        FadeMng.GetInstance().SetFadeRatio(-0.5f);
                                        ((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).SetHomeOperate(false);
                                        this.SetupStep(Step.HidingShop_GetPrizeDemo);
                                    }
                                    break;
                                }
                        }
                        // A touch while a fade is still running skips the demo. Alphas drop to 0
                        // and the chests go to open_blank, so on the next call sub-step 2 finds
                        // every icon at 0 and moves to GetPrizeDemo at once.
                        if (!isFadeDone && solritor.Pad.IsTouched()) {
                            this.ChangeSubStep(2);
                            for (int n = 0; n < this.prizeInfoList_.Count; n++) {
                                PrizeInfo prize = this.prizeInfoList_[n];
                                prize.prizeIconAlpha = 0f;
                                this.prizeInfoList_[n] = prize;
                            }
                            for (prizeIndex = 0; prizeIndex < this.prizeInfoList_.Count; prizeIndex++) {
                                PrizeInfo prize = this.prizeInfoList_[prizeIndex];
                                prize.chestBtnInfo.btnCtrl.GetSprite().SetAnimNo("open_blank");
                                prize.chestBtnInfo.btnCtrl.SetOffAnimNo("open_blank");
                                prize.chestBtnInfo.btnCtrl.SetOnAnimNo("open_blank");
                                prize.chestBtnInfo.btnCtrl.SetDisableAnimNo("open_blank");
                                prize.chestBtnInfo.btnCtrl.GetSprite().SetAnimLoop(false);
                                prize.chestBtnInfo.btnCtrl.GetSprite().RestartAnim();
                            }
                        }
                        break;
                    }
                // Prize-get demo, one prize at a time from index 0. The other entries still have
                // alpha 0 from the open demo, so only the front prize shows. Sub-step 0 fades it
                // in by 0.025 per call and opens the GET_PRIZE dialog at full alpha, 1 waits for
                // the dialog, and 2 fades the prize out and removes it.
                case Step.HidingShop_GetPrizeDemo: {
                        for (int prizeIndex = 0; prizeIndex < this.prizeInfoList_.Count; prizeIndex++) {
                            PrizeInfo prize = this.prizeInfoList_[prizeIndex];
                            if (prize.chestBtnInfo.btnCtrl.GetSprite().IsAnimEnd()) {
                                // A chest whose animation ended on animation number 4 is set to
                                // loop open_blank.
                                if (prize.chestBtnInfo.btnCtrl.GetSprite().GetAnimNo() == 4) {
                                    prize.chestBtnInfo.btnCtrl.GetSprite().SetAnimNo("open_blank");
                                    prize.chestBtnInfo.btnCtrl.SetOffAnimNo("open_blank");
                                    prize.chestBtnInfo.btnCtrl.SetOnAnimNo("open_blank");
                                    prize.chestBtnInfo.btnCtrl.SetDisableAnimNo("open_blank");
                                    prize.chestBtnInfo.btnCtrl.GetSprite().SetAnimLoop(true);
                                    prize.chestBtnInfo.btnCtrl.GetSprite().RestartAnim();
                                }
                            }
                        }
                        switch (this.subStep_) {
                            case 0: {
                                    PrizeInfo prize = this.prizeInfoList_[0];
                                    prize.prizeIconAlpha = this.prizeInfoList_[0].prizeIconAlpha + 0.025f;
                                    if (prize.prizeIconAlpha >= 1f) {
                                        prize.prizeIconAlpha = 1f;
                                        this.StartConfirmDialog(DLG_KIND.GET_PRIZE);
                                        this.ChangeSubStep(1);
                                    }
                                    this.prizeInfoList_[0] = prize;
                                    break;
                                }
                            case 1:
                                if (this.dlgWin_.IsDialogEnd()) {
                                    this.ChangeSubStep(2);
                                }
                                break;

                            case 2: {
                                    PrizeInfo prize = this.prizeInfoList_[0];
                                    prize.prizeIconAlpha = this.prizeInfoList_[0].prizeIconAlpha - 0.025f;
                                    this.prizeInfoList_[0] = prize;
                                    if (prize.prizeIconAlpha <= 0f) {
                                        prize.prizeIconAlpha = 0f;
                                        this.prizeInfoList_[0] = prize;
                                        // The front entry is removed from prizeInfoList_,
                                        // prizeIconInfo_ and selectItemIDList_ together, which
                                        // keeps the three lists aligned at index 0.
                                        this.prizeInfoList_.RemoveAt(0);
                                        if (this.prizeIconInfo_[0].icon != null) {
                                            this.prizeIconInfo_[0].icon.PreDestroy();
                                            this.prizeIconInfo_[0].icon = null;
                                        }
                                        if (this.prizeIconInfo_[0].baseIcon != null) {
                                            this.prizeIconInfo_[0].baseIcon.PreDestroy(false);
                                            this.prizeIconInfo_[0].baseIcon = null;
                                        }
                                        this.prizeIconInfo_.RemoveAt(0);
                                        this.selectItemIDList_.RemoveAt(0);
                                        // After the last prize the demo cleans up, makes home
                                        // operable again and returns to chest select. Otherwise
                                        // sub-step 0 starts the next prize.
                                        if (this.selectItemIDList_.Count == 0) {
                                            this.DestroyPrizeIcon();
                                            FadeMng.GetInstance().Reset();
                                            ((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).SetHomeOperate(true);
                                            this.SetupStep(Step.HidingShop_ChestSelect);
                                        }
                                        else {
                                            this.ChangeSubStep(0);
                                        }
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                // Guide. The text for page guideNum_ is drawn in the base display area and drawn
                // again when the canvas size, the page or the refresh flag changes.
                case Step.HidingShop_ShopGuide: {
                        float msgScale = this.baseDispSize_.y / GUIDE_MSG_RES_SIZE_Y;
                        Vector3 pos = new Vector3(this.baseDispPos_.x + (this.baseDispSize_.x * 0f), this.baseDispPos_.y, this.baseDispPos_.z + (this.dispRangeZ_ * 0.7f));
                        Vector3 scale = new Vector3(msgScale, msgScale, 1f);
                        Vector2 messageSuitableDispSize = this.GetMessageSuitableDispSize();
                        Vector2 msgCanvasSize = messageSuitableDispSize / msgScale;
                        if (!msgCanvasSize.Equals(this.msgCanvasSize_) || ((this.msgGuideNum_ != this.guideNum_) || this.isMsgRefresh_)) {
                            StringBuilder builder = new StringBuilder();
                            Font font = this.msgCtrl_.GetMessage().GetFont();
                            font.ClearDraw();
                            font.SetScale(Vector3.one);
                            builder.Append(TextMng.GetTextObj("MES_HidingShop_ShopGuide_" + this.guideNum_).GetDispText(0));
                            if (builder.Length > 0) {
                                string msg = builder.ToString();
                                Vector2 drawSize = font.GetStringDrawSize(msg);
                                float drawWidth = drawSize.x;
                                float maxWidth = msgCanvasSize.x * 0.85f;
                                msg = TimelineDataHelper.GetSizeReducedString(msg, new Vector2(drawWidth, drawSize.y), new Vector2(maxWidth, msgCanvasSize.y * 0.8f));
                                drawSize = font.GetStringDrawSize(msg);
                                // guideTextOfsY is (40 − 32) × 0.5 = 4. The text starts half a line pitch
                                // (20) plus 4 below the canvas top.
                                font.DrawString(msg, new Vector2(-drawSize.x * 0.5f, (msgCanvasSize.y * -0.5f) + (this.g_msgPitch.y * 0.5f) + guideTextOfsY), true);
                            }
                            this.msgCtrl_.SetPos(pos);
                            this.msgCtrl_.SetScale(scale);
                            this.msgGuideNum_ = this.guideNum_;
                            this.msgCanvasSize_ = msgCanvasSize;
                            this.isMsgRefresh_ = false;
                        }
                        break;
                    }
                // Prize list. A decided stock icon opens item detail with an empty item ID, and
                // the decide flag is cleared first so the action fires once.
                case Step.HidingShop_PrizeList:
                    if (this.stockList_.IsIconButtonDecide()) {
                        this.stockList_.ResetIconButtonDecide();
                        this.SetupAndChangeStepToItemDetail(string.Empty, true, false);
                    }
                    break;

                default:
                    break;
            }
            // Raised once per call after the step logic. OpenDemo sub-step 1 measures its hold
            // time with it.
            this.subStepCount_++;
            base.ProcMain();
        }

        /// <summary>
        /// Releases the controls made by Init and by the Prepare callback, then the prize and
        /// banner icons, and sets the fade z offset back to 0. prizeLists_ is emptied in place, so
        /// GetPrizeList finds no stage list until a new prize response fills it.
        /// </summary>
        protected override void ProcUnload() {
            base.ProcUnload();
            if (prizeLists_ != null) {
                prizeLists_.Clear();
            }
            UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
            UIMng.GetInstance().DeleteMessageList(g_buttonMsgInfoList);
            UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
            if (this.btnInfoes_ != null) {
                this.btnInfoes_ = null;
            }
            if (this.msgCtrl_ != null) {
                this.msgCtrl_ = null;
            }
            UIMng.GetInstance().DeleteSpriteButtonList(g_chestInfoList);
            if (this.chestBtnInfoes_ != null) {
                this.chestBtnInfoes_ = null;
            }
            UIMng.GetInstance().DeleteSpriteButtonList(g_arrowInfoList);
            if (this.arrowBtnInfoes_ != null) {
                this.arrowBtnInfoes_ = null;
            }
            if (this.mannequin_ != null) {
                this.mannequin_.PreDestroy();
                this.mannequin_ = null;
            }
            if (this.bannerChestIcon_ != null) {
                this.bannerChestIcon_.PreDestroy(false);
                this.bannerChestIcon_ = null;
            }
            this.DestroyPrizeIcon();
            this.DestroyBannerAcceIcon();
            FadeMng.GetInstance().SetPosZOffSet(0f);
        }

        /// <summary>
        /// RETURN depends on the step. Chest select leaves the scene, the guide goes back a page
        /// (or to prevStep_ from page 1), the prize list returns to chest select, and the dialog
        /// steps cancel an open dialog. The prize-list and guide buttons work only when no dialog
        /// is open, and they store the current step in prevStep_. The base handler runs for every
        /// id.
        /// </summary>
        public override void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
            switch (id) {
                case HomeNaviBar.BTN_ID.RETURN:
                    switch (this.step_) {
                        case Step.HidingShop_ChestSelect:
                            this.ChangeState(State.Leave);
                            break;

                        case Step.HidingShop_ShopGuide:
                            if (this.guideNum_ == 1) {
                                this.SetupStep(this.prevStep_);
                            }
                            else {
                                this.guideNum_--;
                            }
                            break;

                        case Step.HidingShop_PrizeList:
                            this.SetupStep(Step.HidingShop_ChestSelect);
                            break;

                        case Step.HidingShop_KeyShortage:
                        case Step.HidingShop_OpenConfirm:
                        case Step.HidingShop_AllOpenConfirm:
                            if (!this.dlgWin_.IsDialogEnd()) {
                                this.dlgWin_.CancelDialog();
                            }
                            break;
                    }
                    break;

                case HomeNaviBar.BTN_ID.HIDINGSHOP_PRIZELIST:
                    if ((this.step_ == Step.HidingShop_ChestSelect) && this.dlgWin_.IsDialogEnd()) {
                        this.prevStep_ = this.step_;
                        this.SetupStep(Step.HidingShop_PrizeList);
                    }
                    break;

                case HomeNaviBar.BTN_ID.HIDINGSHOP_GUIDE:
                    if ((this.step_ == Step.HidingShop_ChestSelect) || (this.step_ == Step.HidingShop_PrizeList)) {
                        if (this.dlgWin_.IsDialogEnd()) {
                            this.prevStep_ = this.step_;
                            this.guideNum_ = 1;
                            this.SetupStep(Step.HidingShop_ShopGuide);
                        }
                    }
                    break;
            }
            base.DoHomeNaviBarButtonCommand(id);
        }

        /// <summary>
        /// Handles a decided window button, indexed by BTN_ID, after resetting it and playing
        /// KET02.
        /// </summary>
        private void MenuButtonDecideProc(int btnNo) {
            this.btnInfoes_[btnNo].btnCtrl.Reset();
            SoundManager.Play("KET02", null, 0f);
            switch (btnNo) {
                // Open-all collects every chest still closed on this stage, in chest order, then
                // opens the confirm dialog. Example: with chests 1 and 3 already open, chests 0, 2
                // and 4 are selected and the dialog shows 3.
                case 0:
                    this.selectItemIDList_.Clear();
                    this.prizeInfoList_.Clear();
                    foreach (ChestBtnInfo info in this.chestBtnInfoes_) {
                        if (!info.isOpened[stageKey_]) {
                            this.selectItemIDList_.Add(prizeLists_[stageKey_][info.prizeNum[stageKey_]]);
                            UISpriteButtonCtrl btnCtrl = info.btnCtrl;
                            this.prizeInfoList_.Add(new PrizeInfo(new Vector3(btnCtrl.GetSprite().GetPos().x, btnCtrl.GetSprite().GetPos().y, PRZ_ICON_POS_Z), 0f, info));
                        }
                    }
                    this.StartConfirmDialog(DLG_KIND.OPEN_ALL_CHEST);
                    this.SetupStep(Step.HidingShop_OpenConfirm);
                    return;

                // NEXT acts only in the guide, and moves to the next page only if that page's text
                // has pages.
                case 1: {
                        if (this.step_ != Step.HidingShop_ShopGuide) {
                        }
                        else {
                            if (TextMng.GetTextObj("MES_HidingShop_ShopGuide_" + (this.guideNum_ + 1)).GetPageNum() > 0) {
                                this.guideNum_++;
                            }
                            break;
                        }
                        break;
                    }
                // OK acts only in the guide, and returns to the step that opened it.
                case 2: {
                        if (this.step_ != Step.HidingShop_ShopGuide) {
                        }
                        else {
                            this.SetupStep(this.prevStep_);
                            break;
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies the fade, banner and stock-list settings for the step before calling
        /// base.SetupStep and ChangeStep. ChestSelect and ShopGuide call Refresh so their text is
        /// drawn again on entry.
        /// </summary>
        protected override void SetupStep(Step step) {
            switch (step) {
                case Step.HidingShop_Prepare:
                    this.banner_.IsSubBarDisp = false;
                    break;

                case Step.HidingShop_ChestSelect:
                    FadeMng.GetInstance().Reset();
                    this.Refresh();
                    this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.HidingShop_ChestSelect);
                    this.stockList_.SetupMode(ShopStockList.Mode.HidingShop_ChestSelect, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
                    break;

                case Step.HidingShop_ShopGuide:
                    FadeMng.GetInstance().SetPosZOffSet(FADE_POSZ_OFFSET_GUIDE);
                    FadeMng.GetInstance().SetFadeRatio(-0.5f);
                    this.Refresh();
                    this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.HidingShop_ShopGuide);
                    this.stockList_.SetupMode(ShopStockList.Mode.HidingShop_ChestSelect, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
                    break;

                case Step.HidingShop_PrizeList:
                    FadeMng.GetInstance().Reset();
                    this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.HidingShop_ChestSelect);
                    this.stockList_.SetupMode(ShopStockList.Mode.HidingShop_PrizeList, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
                    break;

                case Step.HidingShop_OpenDemo:
                case Step.HidingShop_GetPrizeDemo: {
                        // OpenDemo sets the fade to 0 and GetPrizeDemo dims it to −0.5. Both turn
                        // off the home navigation bar.
                        FadeMng.GetInstance().SetFadeRatio((step == Step.HidingShop_GetPrizeDemo) ? -0.5f : 0f);
                        TownSeqObj currentSequence = (TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence();
                        currentSequence.GetHomeScene().GetHomeNaviBar().SetOperate(false);
                        if (step == Step.HidingShop_GetPrizeDemo) {
                            ((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).SetHomeOperate(false);
                        }
                        break;
                    }
            }
            base.SetupStep(step);
            this.ChangeStep(step);
        }

        /// <summary>
        /// Each part both lays out and polls its controls, so button, chest, icon and arrow taps
        /// are handled inside these calls.
        /// </summary>
        protected override void SetupDisp() {
            this.SetupButtonDisp();
            this.SetupMessageDisp();
            this.SetupChestIconDisp();
            this.SetupPrizeIconDisp();
            this.SetupBannerAcceIconDisp();
            this.SetupBannerChestIconDisp();
            this.SetupMannequinDisp();
            this.SetupArrowIconDisp();
            base.SetupDisp();
        }

        /// <summary>
        /// For each button, sets its visibility for the step, places the button and its label,
        /// handles a decide, and lays out the label only when its text or canvas size changed.
        /// </summary>
        private void SetupButtonDisp() {
            if (this.btnInfoes_ != null) {
                for (int i = 0; i < 3; i++) {
                    UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
                    UIMessageCtrl msgCtrl = this.btnInfoes_[i].msgCtrl;
                    if ((btnCtrl != null) && (msgCtrl != null)) {
                        // Button 0 (open-all) shows with the chests. NEXT shows in the guide while
                        // a next page exists and OK shows in the guide on the last page, so the
                        // two never show together.
                        if (i == 0) {
                            this.btnInfoes_[i].isDisp = this.IsChestsView();
                        }
                        else if (i == 1) {
                            if (this.step_ == Step.HidingShop_ShopGuide) {
                                if (TextMng.GetTextObj("MES_HidingShop_ShopGuide_" + (this.guideNum_ + 1)).GetPageNum() > 0) {
                                    this.btnInfoes_[i].isDisp = true;
                                }
                                else {
                                    this.btnInfoes_[i].isDisp = false;
                                }
                            }
                            else {
                                this.btnInfoes_[i].isDisp = false;
                            }
                        }
                        else if (i == 2) {
                            if (this.step_ == Step.HidingShop_ShopGuide) {
                                if (TextMng.GetTextObj("MES_HidingShop_ShopGuide_" + (this.guideNum_ + 1)).GetPageNum() == 0) {
                                    this.btnInfoes_[i].isDisp = true;
                                }
                                else {
                                    this.btnInfoes_[i].isDisp = false;
                                }
                            }
                            else {
                                this.btnInfoes_[i].isDisp = false;
                            }
                        }
                        bool isDisp = (this.isDisp_ && this.btnInfoes_[i].isDisp) && ((i >= 0) && (i < this.buttonNum_));
                        // A button is drawn highlighted while it has focus or is flagged as
                        // pressed.
                        bool isHighlighted = (UIMng.GetInstance().GetFocusControl() == btnCtrl) || this.btnInfoes_[i].isPress;
                        btnCtrl.SetEnable(true);
                        btnCtrl.SetDisp(isDisp);
                        btnCtrl.SetInput(this.IsButtonOperate((BTN_ID) i));
                        Vector3 buttonSuitableDispPos = this.GetButtonSuitableDispPos((BTN_ID) i);
                        Vector2 buttonSuitableDispSize = this.GetButtonSuitableDispSize((BTN_ID) i);
                        btnCtrl.SetPos(buttonSuitableDispPos);
                        btnCtrl.SetSize(buttonSuitableDispSize);
                        if (btnCtrl.IsDecide()) {
                            this.MenuButtonDecideProc(i);
                        }
                        Vector3 messageSuitableDispPos = this.GetMessageSuitableDispPos((BTN_ID) i);
                        Vector2 messageSuitableDispSize = this.GetMessageSuitableDispSize((BTN_ID) i);
                        // The message resource is 64 high, so msgScale scales it to the button height.
                        // The canvas (size / msgScale) is therefore always 64 high. Example: 57.6 high
                        // gives msgScale = 0.9, and a 220-wide area becomes a canvas of about 244.4.
                        float msgScale = messageSuitableDispSize.y / BTN_MSG_RES_SIZE_Y;
                        Vector2 msgCanvasSize = messageSuitableDispSize / msgScale;
                        msgCtrl.SetEnable(true);
                        msgCtrl.SetDisp(isDisp);
                        msgCtrl.SetPos(messageSuitableDispPos);
                        msgCtrl.SetScale(new Vector3(msgScale, msgScale, 1f));
                        msgCtrl.SetColor(isHighlighted ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
                        if ((this.btnInfoes_[i].text != this.btnInfoes_[i].msgText) || !msgCanvasSize.Equals(this.btnInfoes_[i].msgCanvasSize)) {
                            Font font = msgCtrl.GetMessage().GetFont();
                            string msg = this.btnInfoes_[i].text;
                            Vector2 stringDrawSize = font.GetStringDrawSize(msg);
                            // Shortens the label to the canvas width only; the canvas height is
                            // always 64 by the scale rule above.
                            msg = TimelineDataHelper.GetSizeReducedString(msg, stringDrawSize.x, msgCanvasSize.x);
                            msgCtrl.StartMessage(msg);
                            this.btnInfoes_[i].msgText = this.btnInfoes_[i].text;
                            this.btnInfoes_[i].msgCanvasSize = msgCanvasSize;
                        }
                    }
                }
            }
        }

        private void SetupMessageDisp() {
            if (this.msgCtrl_ != null) {
                switch (this.step_) {
                    case Step.HidingShop_ChestSelect:
                    case Step.HidingShop_ShopGuide:
                        this.msgCtrl_.SetDisp(true);
                        break;

                    default:
                        this.msgCtrl_.SetDisp(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Lays out the five chests, pulses the chosen chest during a single-chest confirm, and
        /// turns a chest tap into a one-prize selection.
        /// </summary>
        private void SetupChestIconDisp() {
            if (this.chestBtnInfoes_ != null) {
                for (int i = 0; i < 5; i++) {
                    UISpriteButtonCtrl btnCtrl = this.chestBtnInfoes_[i].btnCtrl;
                    if (btnCtrl != null) {
                        bool isDisp = (this.isDisp_ && this.chestBtnInfoes_[i].isDisp) && this.IsChestsView();
                        bool isOperate = (this.isOperate_ && this.chestBtnInfoes_[i].isOperate) && this.IsChestsView();
                        btnCtrl.SetEnable(true);
                        btnCtrl.SetDisp(isDisp);
                        // Chests take no input while prize icons are on screen.
                        btnCtrl.SetInput(isOperate && !this.IsPrizeIconView());
                        btnCtrl.GetSprite().Update();
                        if (isDisp) {
                            btnCtrl.SetPos(this.GetChestIconSuitableDispPos(i));
                            btnCtrl.SetScale(this.GetChestIconSuitableDispSize(false));
                            // The pulse runs only when a single prize is selected, so open-all
                            // confirms do not pulse. In every other case the phase goes back to 0.
                            if ((this.step_ == Step.HidingShop_OpenConfirm) && (this.selectItemIDList_.Count == 1)) {
                                if (this.selectChestNum_ == i) {
                                    if (this.selectChestScale_ >= 1f) {
                                        this.isSelectChestScaleTurn_ = true;
                                    }
                                    if (this.selectChestScale_ <= 0f) {
                                        this.isSelectChestScaleTurn_ = false;
                                    }
                                    // Adds 0.1 × sin(phase) to the scale. The phase runs from 0 to
                                    // 1 and back in 0.05 steps, 20 frames each way, so the largest
                                    // gain is 0.1 × sin 1 ≈ 0.084 on top of the base scale of
                                    // 1.203.
                                    btnCtrl.SetScale(btnCtrl.GetSprite().GetScale() + (new Vector3(0.1f, 0.1f, 0f) * Mathf.Sin(this.selectChestScale_)));
                                    this.selectChestScale_ += !this.isSelectChestScaleTurn_ ? 0.05f : -0.05f;
                                }
                            }
                            else {
                                this.selectChestScale_ = 0f;
                            }
                        }
                        if (btnCtrl.IsDecide()) {
                            this.ResetAllButton();
                            this.selectChestScale_ = 0f;
                            // Ignores taps on a chest already opened on this stage, and taps
                            // outside chest select and the open confirm. Tapping another chest
                            // while the confirm is up replaces the selection and restarts the
                            // dialog. return ends the loop, so later chests are not laid out this
                            // frame.
                            if (this.chestBtnInfoes_[i].isOpened[stageKey_] || ((this.step_ != Step.HidingShop_ChestSelect) && (this.step_ != Step.HidingShop_OpenConfirm))) {
                                return;
                            }
                            this.selectChestNum_ = i;
                            this.selectItemIDList_.Clear();
                            this.prizeInfoList_.Clear();
                            // The chest's prizeNum for the current stage picks the ID from that
                            // stage's list.
                            int prizeNo = this.chestBtnInfoes_[this.selectChestNum_].prizeNum[stageKey_];
                            this.selectItemIDList_.Add(prizeLists_[stageKey_][prizeNo]);
                            this.prizeInfoList_.Add(new PrizeInfo(new Vector3(btnCtrl.GetSprite().GetPos().x, btnCtrl.GetSprite().GetPos().y, PRZ_ICON_POS_Z), 0f, this.chestBtnInfoes_[i]));
                            SoundManager.Play("KET01", null, 0f);
                            this.StartConfirmDialog(DLG_KIND.OPEN_CHEST);
                            this.SetupStep(Step.HidingShop_OpenConfirm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the prize icons at the positions and alphas kept in prizeInfoList_, index for
        /// index. It stops at the first entry that lacks an icon or a background.
        /// </summary>
        private void SetupPrizeIconDisp() {
            if (this.prizeIconInfo_ != null) {
                for (int i = 0; i < this.prizeIconInfo_.Count; i++) {
                    ShopStockItemIcon icon = this.prizeIconInfo_[i].icon;
                    Sprite baseIcon = this.prizeIconInfo_[i].baseIcon;
                    if ((icon == null) || (baseIcon == null)) {
                        return;
                    }
                    bool isDisp = this.isDisp_ && this.IsPrizeIconView();
                    bool isOperate = this.isOperate_ && this.IsPrizeIconView();
                    icon.SetDisp(isDisp);
                    icon.SetOperate(isOperate);
                    baseIcon.SetDisp(isDisp && (this.step_ == Step.HidingShop_GetPrizeDemo));
                    if (isDisp) {
                        Vector3 iconPos = this.prizeInfoList_[i].prizeIconPos;
                        Vector2 prizeIconSuitableDispSize = this.GetPrizeIconSuitableDispSize();
                        icon.SetAlpha(this.prizeInfoList_[i].prizeIconAlpha);
                        baseIcon.SetVertexAlpha(this.prizeInfoList_[i].prizeIconAlpha);
                        icon.SetPos(iconPos);
                        icon.SetSize(prizeIconSuitableDispSize);
                        icon.SetButtonPos(iconPos);
                        icon.SetButtonSize(prizeIconSuitableDispSize);
                        baseIcon.SetPos(new Vector3(iconPos.x, iconPos.y, iconPos.z + 0.01f));
                        // The background is scaled by 0.015 per unit of icon size and placed at
                        // the icon's z plus 0.01.
                        baseIcon.SetScale(prizeIconSuitableDispSize * 0.015f);
                    }
                    icon.Update();
                    baseIcon.TickAnim(1f, false);
                    baseIcon.Update();
                    if (icon.IsButtonDecide()) {
                        icon.ResetButton();
                        // A tap counts only while the GET_PRIZE dialog step waits (sub-step 1). It
                        // clears the fade, turns the navigation bar and home back on, and opens
                        // item detail for that prize.
                        if ((this.step_ == Step.HidingShop_GetPrizeDemo) && (this.subStep_ == 1)) {
                            FadeMng.GetInstance().SetFadeRatio(0f);
                            TownSeqObj currentSequence = (TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence();
                            currentSequence.GetHomeScene().GetHomeNaviBar().SetOperate(true);
                            ((TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence()).SetHomeOperate(true);
                            this.SetupAndChangeStepToItemDetail(icon.GetItemID(), true, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the banner accessory icons in an arc. Tapping one puts that accessory on the
        /// mannequin or takes it off.
        /// </summary>
        private void SetupBannerAcceIconDisp() {
            if (this.bannerAcceIcon_ != null) {
                float tiltStep = 0f;
                for (int i = 0; i < this.bannerAcceIcon_.Length; i++) {
                    if (this.bannerAcceIcon_[i] != null) {
                        ShopStockItemIcon icon = this.bannerAcceIcon_[i].icon;
                        Sprite baseIcon = this.bannerAcceIcon_[i].baseIcon;
                        if ((icon != null) && (baseIcon != null)) {
                            bool isDisp = this.isDisp_;
                            bool isOperate = this.isOperate_;
                            icon.SetDisp(isDisp);
                            icon.SetOperate(isOperate);
                            baseIcon.SetDisp(isDisp);
                            if (isDisp) {
                                Vector3 bannerAcceIconSuitableDispPos = this.GetBannerAcceIconSuitableDispPos(i);
                                Vector3 bannerAcceIconSuitableDispSize = this.GetBannerAcceIconSuitableDispSize();
                                // tiltStep grows 0.5 per icon present, giving tilts of 30, 15, 0, −15,
                                // −30 degrees across the arc. Empty slots do not advance the tilt.
                                Vector3 rot = new Vector3(0f, 0f, 30f - (30f * tiltStep));
                                icon.SetPos(bannerAcceIconSuitableDispPos);
                                icon.SetRot(rot);
                                icon.SetSize(bannerAcceIconSuitableDispSize);
                                icon.SetButtonPos(bannerAcceIconSuitableDispPos);
                                icon.SetButtonSize(bannerAcceIconSuitableDispSize);
                                baseIcon.SetPos(new Vector3(bannerAcceIconSuitableDispPos.x, bannerAcceIconSuitableDispPos.y, bannerAcceIconSuitableDispPos.z + 0.01f));
                                baseIcon.SetRot(rot);
                                baseIcon.SetScale(new Vector3(bannerAcceIconSuitableDispSize.x * 0.015f, bannerAcceIconSuitableDispSize.y * 0.015f, 1f));
                            }
                            icon.Update();
                            baseIcon.Update();
                            if (icon.IsButtonDecide()) {
                                icon.ResetButton();
                                SoundManager.Play("KET01", null, 0f);
                                if (icon.GetItemID() != null) {
                                    PlayerAccessorySlot accessorySlot = (PlayerAccessorySlot) DataLoader.GetData<AccessoryItemData>(icon.GetItemID()).Type;
                                    // A tap toggles the accessory: if the slot already holds this
                                    // ID it is emptied, otherwise this ID is put on.
                                    if (!this.mannequinPlayer_.GetAccessory(accessorySlot).Equals(icon.GetItemID())) {
                                        this.mannequinPlayer_.SetAccessory(accessorySlot, icon.GetItemID());
                                    }
                                    else {
                                        this.mannequinPlayer_.SetAccessory(accessorySlot, string.Empty);
                                    }
                                    this.mannequin_.RefreshAccessory(this.mannequinPlayer_);
                                }
                            }
                            tiltStep += 0.5f;
                        }
                    }
                }
            }
        }

        private void SetupBannerChestIconDisp() {
            if (this.bannerChestIcon_ != null) {
                bool isDisp = this.isDisp_;
                this.bannerChestIcon_.SetDisp(isDisp);
                if (isDisp) {
                    Vector2 chestScale = this.GetChestIconSuitableDispSize(true);
                    // The negative x scale mirrors the chest sprite. It is placed to the left of
                    // and below the first banner icon: at the unlimited scale, 154 × 1.203125 ≈
                    // 185.3, so the offsets are about 37.1 left and 92.6 down. Only its z is taken
                    // from GetBannerChestIconSuitableDispPos.
                    this.bannerChestIcon_.SetScale(new Vector3(-chestScale.x, chestScale.y, 1f));
                    this.bannerChestIcon_.SetPos(new Vector3((this.GetBannerAcceIconSuitableDispPos(0).x - ((chestScale.y * 154f) * 0.2f)), (this.GetBannerAcceIconSuitableDispPos(0).y - ((chestScale.y * 154f) * 0.5f)), this.GetBannerChestIconSuitableDispPos().z));
                }
                this.bannerChestIcon_.Update();
            }
        }

        /// <summary>
        /// Shows the mannequin with the scene, facing −x through SetDir, at a fixed scale of 0.55.
        /// </summary>
        private void SetupMannequinDisp() {
            if (this.mannequin_ != null) {
                bool isDisp = this.isDisp_;
                this.mannequin_.SetDisp(isDisp);
                if (isDisp) {
                    this.mannequin_.SetPos(this.GetMannequinSuitableDispPos());
                    this.mannequin_.SetDir(new Vector2(-1f, 0f));
                    this.mannequin_.SetScale(this.GetMannequinSuitableDispSize());
                }
                this.mannequin_.Update();
            }
        }

        /// <summary>
        /// Lays out the stage arrows. On a tap it moves to the previous or next stage and rebuilds
        /// everything that depends on stageKey_.
        /// </summary>
        private void SetupArrowIconDisp() {
            if (this.arrowBtnInfoes_ != null) {
                for (int i = 0; i < 2; i++) {
                    UISpriteButtonCtrl btnCtrl = this.arrowBtnInfoes_[i].btnCtrl;
                    if (btnCtrl != null) {
                        bool isDisp = (this.isDisp_ && this.arrowBtnInfoes_[i].isDisp) && ((this.stages_ != null) && (this.stages_.Keys.Count > 1));
                        bool isOperate = this.isOperate_ && this.arrowBtnInfoes_[i].isOperate;
                        bool isHighlighted = (UIMng.GetInstance().GetFocusControl() == btnCtrl) || this.arrowBtnInfoes_[i].isPress || !isOperate;
                        btnCtrl.SetEnable(true);
                        btnCtrl.SetDisp(isDisp);
                        // Input is blocked during the open confirm, during the purchase and while
                        // prize icons show, so the stage cannot change under a pending selection.
                        btnCtrl.SetInput((isOperate && (this.step_ != Step.HidingShop_OpenConfirm)) && ((this.step_ != Step.HidingShop_GetPrize) && !this.IsPrizeIconView()));
                        // The off animation uses the on look while the arrow has focus, is pressed
                        // or cannot be operated.
                        btnCtrl.SetOffAnimNo(isHighlighted ? g_arrowInfoList[i].animNameOn_ : g_arrowInfoList[i].animNameOff_);
                        if (isDisp) {
                            btnCtrl.SetPos(this.GetArrowIconSuitableDispPos(i));
                            btnCtrl.SetScale(Vector3.one);
                        }
                        if (btnCtrl.IsDecide()) {
                            this.ResetAllButton();
                            SoundManager.Play("KET01", null, 0f);
                            int prevStageKey = stageKey_;
                            switch (i) {
                                // The index wraps around: with 3 stages, left from 0 goes to 2 and
                                // right from 2 goes to 0.
                                case 0:
                                    stageKey_--;
                                    if (stageKey_ < 0) {
                                        stageKey_ = this.stages_.Keys.Count - 1;
                                    }
                                    break;

                                case 1:
                                    stageKey_++;
                                    if (stageKey_ > (this.stages_.Keys.Count - 1)) {
                                        stageKey_ = 0;
                                    }
                                    break;
                            }
                            // When the stage changed, this rebuilds the banner icons and dresses
                            // the mannequin from empty slots, with later prizes in a slot
                            // overwriting earlier ones. It then switches the banner, sets each
                            // chest to open_blank or close by its isOpened for the new stage, and
                            // reruns SetupStep on the current step to apply its stock-list mode
                            // again.
                            if (prevStageKey != stageKey_) {
                                this.CreateBannerAcceIcon();
                                foreach (PlayerAccessorySlot slot in Enum.GetValues(typeof(PlayerAccessorySlot))) {
                                    this.mannequinPlayer_.Accessories[slot] = string.Empty;
                                }
                                foreach (string prizeID in prizeLists_[stageKey_]) {
                                    PlayerAccessorySlot slot = (PlayerAccessorySlot) DataLoader.GetData<AccessoryItemData>(prizeID).Type;
                                    this.mannequinPlayer_.SetAccessory(slot, prizeID);
                                }
                                this.mannequin_.RefreshAccessory(this.mannequinPlayer_);
                                this.BannerChange();
                                for (int j = 0; j < this.chestBtnInfoes_.Length; j++) {
                                    if (this.chestBtnInfoes_[j].isOpened[stageKey_]) {
                                        this.chestBtnInfoes_[j].btnCtrl.GetSprite().SetAnimNo("open_blank");
                                        this.chestBtnInfoes_[j].btnCtrl.SetOffAnimNo("open_blank");
                                        this.chestBtnInfoes_[j].btnCtrl.SetOnAnimNo("open_blank");
                                        this.chestBtnInfoes_[j].btnCtrl.SetDisableAnimNo("open_blank");
                                    }
                                    else {
                                        this.chestBtnInfoes_[j].btnCtrl.GetSprite().SetAnimNo("close");
                                        this.chestBtnInfoes_[j].btnCtrl.SetOffAnimNo("close");
                                        this.chestBtnInfoes_[j].btnCtrl.SetOnAnimNo("close");
                                        this.chestBtnInfoes_[j].btnCtrl.SetDisableAnimNo("close");
                                    }
                                    this.chestBtnInfoes_[j].btnCtrl.GetSprite().SetAnimLoop(true);
                                    this.chestBtnInfoes_[j].btnCtrl.GetSprite().RestartAnim();
                                }
                                this.SetupStep(base.step_);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chests 0 and 1 form the upper row (totalNum 5 − 3 = 2), and chests 2 to 4 form the lower
        /// row (totalNum 3, index chestNo − 2). X is 600 × ofsRatioX: −78 and 78 above, −156, 0 and
        /// 156 below. With the chest height of 154, y is −123.2 above and −130.9 − 146.3 = −277.2
        /// below.
        /// </summary>
        private Vector3 GetChestIconSuitableDispPos(int chestNo) {
            if (this.chestBtnInfoes_ == null) {
                return Vector3.zero;
            }
            float ofsRatioX;
            float ofsRatioY;
            this.GetChestIconOffsetRatio((chestNo < 2) ? chestNo : (chestNo - 2), (this.chestBtnInfoes_ != null) ? ((chestNo < 2) ? (this.chestBtnInfoes_.Length - 3) : (this.chestBtnInfoes_.Length - 2)) : 0, out ofsRatioX, out ofsRatioY);
            return new Vector3(600f * ofsRatioX, (chestNo < 2) ? (-(this.GetChestIconSuitableDispSize(false).y * SPRITE_ICON_RES_SIZE_Y) * 0.8f) : ((-(this.GetChestIconSuitableDispSize(false).y * SPRITE_ICON_RES_SIZE_Y) * 0.85f) + (-(this.GetChestIconSuitableDispSize(false).y * SPRITE_ICON_RES_SIZE_Y) * 0.95f)), CST_ICON_POS_Z);
        }

        /// <summary>
        /// Returns a sprite scale, not a size: display size over resource size. With isLimit the
        /// width is capped at 30% of the screen in resolution units. Example: a 400-wide screen at
        /// ratio 1 caps it at 120, so the scale is 120 / 128 = 0.9375 on both axes.
        /// </summary>
        private Vector3 GetChestIconSuitableDispSize(bool isLimit = false) {
            Vector3 size;
            size.x = SPRITE_ICON_DISP_SIZE_X;
            size.y = SPRITE_ICON_DISP_SIZE_Y;
            size.z = 1f;
            if (isLimit) {
                float limitRatio = 1f;
                float maxWidth = (GameConst.GetResolution().x * 0.3f) / GameConst.GetResolutionRatio();
                if (size.x > maxWidth) {
                    limitRatio = maxWidth / SPRITE_ICON_DISP_SIZE_X;
                }
                size.x *= limitRatio;
                size.y *= limitRatio;
            }
            size.x /= SPRITE_ICON_RES_SIZE_X;
            size.y /= SPRITE_ICON_RES_SIZE_Y;
            return size;
        }

        /// <summary>
        /// Centres index within a row of totalNum items, 0.26 apart. Two items sit at ±0.13 and
        /// three at −0.26, 0 and 0.26. A row of one gives 0, and four or more use index − 2.
        /// ofsRatioY is always 0.0625 and the method always returns true.
        /// </summary>
        private bool GetChestIconOffsetRatio(int index, int totalNum, out float ofsRatioX, out float ofsRatioY) {
            if (totalNum <= 1) {
                ofsRatioX = 0f;
            }
            else {
                switch (totalNum) {
                    case 2:
                        ofsRatioX = 0.26f * (index - 0.5f);
                        break;

                    case 3:
                        ofsRatioX = 0.26f * (index - 1f);
                        break;

                    default:
                        ofsRatioX = 0.26f * (index - 2f);
                        break;
                }
            }
            ofsRatioY = 0.0625f;
            return true;
        }

        private Vector3 GetBannerAcceIconSuitableDispPos(int iconNo) {
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float bannerTopY = ((resolution.y * 0.5f) / resolutionRatio) - naviBarSize.y;
            Vector3 pos = new Vector3();
            pos.x = ((resolution.x * -0.3f) / resolutionRatio) + (iconNo * (this.GetBannerAcceIconSuitableDispSize().x * 1.3f));
            switch (iconNo) {
                case 2:
                    pos.y = (bannerTopY - (bannerSize.y * 0.6f)) + (this.GetBannerAcceIconSuitableDispSize().y * 0.72f);
                    break;

                case 1:
                case 3:
                    pos.y = (bannerTopY - (bannerSize.y * 0.6f)) + (this.GetBannerAcceIconSuitableDispSize().y * 0.55f);
                    break;

                case 0:
                case 4:
                default:
                    pos.y = bannerTopY - (bannerSize.y * 0.6f);
                    break;
            }
            pos.z = -10.515f - (0.02f * iconNo);
            return pos;
        }

        /// <summary>
        /// Starts from 96 units scaled by the resolution and DPI ratios and by 1.1 × the
        /// screen-inch factor. It caps that at 20% of 60% of the screen width, shrinks it to 70%
        /// and caps each axis at 60. Example: 1280 wide with all ratios at 1 gives 105.6, under the
        /// 153.6 cap, then 73.92, capped to 60 × 60.
        /// </summary>
        private Vector3 GetBannerAcceIconSuitableDispSize() {
            Vector3 size;
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            size.x = (GameConst.GetResolution().x * 0.6f) / resolutionRatio;
            size.y = (96f / resolutionRatio) * dpiRatio;
            size.y *= 1.1f * GameConst.scaleByScreenInch;
            float maxHeight = size.x * 0.2f;
            if (size.y > maxHeight) {
                size.y = maxHeight;
            }
            size.x = size.y * 0.7f;
            size.y = size.y * 0.7f;
            if (size.x > 60f) {
                size.x = 60f;
            }
            if (size.y > 60f) {
                size.y = 60f;
            }
            size.z = 1f;
            return size;
        }

        /// <summary>
        /// Returns a square size based on the stock item height: 1.75 times it in the prize-get
        /// demo and in OpenDemo sub-step 3, 0.7 times it otherwise.
        /// </summary>
        private Vector2 GetPrizeIconSuitableDispSize() {
            Vector2 stockItemSize = ShopStockItem.GetSuitableDispSize();
            float ratioX;
            float ratioY;
            if ((((this.step_ == Step.HidingShop_OpenDemo) && (this.subStep_ == 3)) || (this.step_ == Step.HidingShop_GetPrizeDemo))) {
                ratioX = 1.75f;
                ratioY = 1.75f;
            }
            else {
                ratioX = PRZ_ICON_DISP_SIZE_RATIO_X;
                ratioY = PRZ_ICON_DISP_SIZE_RATIO_Y;
            }
            Vector2 size;
            size.x = stockItemSize.y * ratioX;
            size.y = stockItemSize.y * ratioY;
            return size;
        }

        private Vector3 GetBannerChestIconSuitableDispPos() {
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float bannerTopY = ((resolution.y * 0.5f) / resolutionRatio) - naviBarSize.y;
            Vector3 pos;
            pos.x = ((resolution.x * -0.5f) / resolutionRatio) + (GetMannequinSuitableDispSize().x * 4f);
            pos.y = bannerTopY - bannerSize.y;
            pos.z = -10.5f;
            return pos;
        }

        /// <summary>
        /// Places the mannequin 35% of the screen width right of centre, less 1.1 units, and 95% of
        /// the banner height below the banner top.
        /// </summary>
        private Vector3 GetMannequinSuitableDispPos() {
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float bannerTopY = ((resolution.y * 0.5f) / resolutionRatio) - naviBarSize.y;
            Vector3 pos;
            pos.x = ((resolution.x * 0.35f) / resolutionRatio) - (GetMannequinSuitableDispSize().x * 2f);
            pos.y = bannerTopY - (bannerSize.y * 0.95f);
            pos.z = AVATER_POS_Z;
            return pos;
        }

        private Vector3 GetMannequinSuitableDispSize() {
            Vector3 size;
            size.x = 0.55f;
            size.y = 0.55f;
            size.z = 1f;
            return size;
        }

        /// <summary>
        /// Places the arrows 45% of the screen width left or right of centre, halfway down the
        /// banner.
        /// </summary>
        private Vector3 GetArrowIconSuitableDispPos(int arrowNo) {
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float bannerTopY = ((resolution.y * 0.5f) / resolutionRatio) - naviBarSize.y;
            Vector3 pos;
            pos.x = ((resolution.x * ((arrowNo == 0) ? -0.45f : 0.45f)) / resolutionRatio);
            pos.y = bannerTopY - (bannerSize.y * 0.5f);
            pos.z = ARROW_ICON_POS_Z;
            return pos;
        }

        /// <summary>
        /// Opens the dialog for the given kind and shows it full width at y −400 with no tail.
        /// OPEN_CHEST and OPEN_ALL_CHEST are Yes/No dialogs; GET_PRIZE is OK only and names the
        /// front prize.
        /// </summary>
        private void StartConfirmDialog(DLG_KIND kind) {
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
            string text = string.Empty;
            switch (kind) {
                case DLG_KIND.OPEN_CHEST:
                    dlgType = DialogWindow.DlgType.YesNo;
                    text = "MES_HidingShop_Confirm_OpenChest";
                    break;

                case DLG_KIND.OPEN_ALL_CHEST: {
                        dlgType = DialogWindow.DlgType.YesNo;
                        text = "MES_HidingShop_Confirm_OpenAllChest";
                        // Counts the chests still closed on the current stage for the preset text:
                        // 5 chests with 2 opened gives 3.
                        int closedNum = this.chestBtnInfoes_.Length;
                        foreach (ChestBtnInfo info in this.chestBtnInfoes_) {
                            if (info.isOpened[stageKey_]) {
                                closedNum--;
                            }
                        }
                        this.dlgWin_.SetPresetText(0, closedNum.ToString());
                        break;
                    }
                case DLG_KIND.GET_PRIZE: {
                        dlgType = DialogWindow.DlgType.OK;
                        text = "MES_HidingShop_GetAccessory";
                        string itemID = string.Empty;
                        // Finds the front selected ID in the stage's list and takes its display
                        // name from the text key built from that ID.
                        foreach (string prizeID in prizeLists_[stageKey_]) {
                            if (prizeID.Equals(this.selectItemIDList_[0])) {
                                itemID = prizeID;
                            }
                        }
                        this.dlgWin_.SetPresetText(0, TextMng.GetTextObj("MES_" + itemID).GetDispText(0));
                        break;
                    }
            }
            this.dlgWin_.SetFullWidth(true);
            this.dlgWin_.StartDialog(dlgType, text, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            this.dlgWin_.SetPos(new Vector3(0f, -400f, 0f));
            this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
            this.dlgWin_.SetTailDisp(false);
            this.dlgWin_.SetForefront(true);
            this.dlgWin_.SetTransparent(false);
            this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
        }

        /// <summary>
        /// Rebuilds prizeIconInfo_ from selectItemIDList_, with one icon and a shop_getitem
        /// background per non-empty ID. Empty IDs are skipped, so the index match with
        /// prizeInfoList_ holds only when no ID is empty.
        /// </summary>
        private void CreatePrizeIcon() {
            if (this.prizeIconInfo_ != null) {
                this.DestroyPrizeIcon();
                int prizeNo = 0;
                foreach (string itemID in this.selectItemIDList_) {
                    if (!string.IsNullOrEmpty(itemID)) {
                        IconInfo info = new IconInfo(false);
                        ShopStockItemIcon icon = new ShopStockItemIcon(null);
                        solritor.Debug.Assert(icon != null);
                        icon.SetItemID(itemID);
                        icon.SetButtonUse(true);
                        info.isDisp = false;
                        info.icon = icon;
                        info.baseIcon = new Sprite(0);
                        solritor.Debug.Assert(info.baseIcon != null);
                        info.baseIcon.Load("shop/shop_getitem.uss", string.Empty);
                        info.baseIcon.SetAnimNo(0);
                        if (info.icon != null) {
                            info.baseIcon.SetParentGameObject(info.icon.GetGameObject());
                        }
                        this.prizeIconInfo_.Add(info);
                    }
                    prizeNo++;
                }
            }
        }

        private void DestroyPrizeIcon() {
            if (this.prizeIconInfo_ != null) {
                for (int i = 0; i < this.prizeIconInfo_.Count; i++) {
                    if (this.prizeIconInfo_[i].icon != null) {
                        this.prizeIconInfo_[i].icon.PreDestroy();
                        this.prizeIconInfo_[i].icon = null;
                    }
                    if (this.prizeIconInfo_[i].baseIcon != null) {
                        this.prizeIconInfo_[i].baseIcon.PreDestroy(false);
                        this.prizeIconInfo_[i].baseIcon = null;
                    }
                }
                this.prizeIconInfo_.Clear();
            }
        }

        /// <summary>
        /// Rebuilds a five-slot array from the current stage's list. slotNo advances for every
        /// entry, so an empty ID leaves its slot null and later icons keep their arc positions. The
        /// array holds five, so the stage list may hold at most five IDs.
        /// </summary>
        private void CreateBannerAcceIcon() {
            this.DestroyBannerAcceIcon();
            this.bannerAcceIcon_ = new IconInfo[5];
            int slotNo = 0;
            foreach (string itemID in prizeLists_[stageKey_]) {
                if (!string.IsNullOrEmpty(itemID)) {
                    IconInfo info = new IconInfo(false);
                    ShopStockItemIcon icon = new ShopStockItemIcon(null);
                    solritor.Debug.Assert(icon != null);
                    icon.SetItemID(itemID);
                    icon.SetButtonUse(true);
                    icon.SetButtonInputPriority(-1);
                    info.isDisp = false;
                    info.icon = icon;
                    info.baseIcon = new Sprite(0);
                    solritor.Debug.Assert(info.baseIcon != null);
                    info.baseIcon.Load("shop/item_box.uss", string.Empty);
                    if (info.icon != null) {
                        info.baseIcon.SetParentGameObject(info.icon.GetGameObject());
                    }
                    this.bannerAcceIcon_[slotNo] = info;
                }
                slotNo++;
            }
        }

        /// <summary>
        /// Destroys each icon and its background, then drops the array itself. CreateBannerAcceIcon
        /// calls this before building a new set.
        /// </summary>
        private void DestroyBannerAcceIcon() {
            if (this.bannerAcceIcon_ != null) {
                for (int i = 0; i < this.bannerAcceIcon_.Length; i++) {
                    if (this.bannerAcceIcon_[i] != null) {
                        if (this.bannerAcceIcon_[i].icon != null) {
                            this.bannerAcceIcon_[i].icon.PreDestroy();
                            this.bannerAcceIcon_[i].icon = null;
                        }
                        if (this.bannerAcceIcon_[i].baseIcon != null) {
                            this.bannerAcceIcon_[i].baseIcon.PreDestroy(false);
                            this.bannerAcceIcon_[i].baseIcon = null;
                        }
                        this.bannerAcceIcon_[i] = null;
                    }
                }
                this.bannerAcceIcon_ = null;
            }
        }

        /// <summary>
        /// Steps in which the chests and the open-all button are shown. Common_KeyBuy is included,
        /// so the chests stay visible while keys are bought.
        /// </summary>
        private bool IsChestsView() {
            switch (this.step_) {
                case Step.HidingShop_ChestSelect:
                case Step.HidingShop_KeyShortage:
                case Step.HidingShop_OpenConfirm:
                case Step.HidingShop_AllOpenConfirm:
                case Step.HidingShop_GetPrize:
                case Step.HidingShop_OpenDemo:
                case Step.HidingShop_GetPrizeDemo:
                case Step.Common_KeyBuy:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Prize icons are shown only during the two demo steps.
        /// </summary>
        private bool IsPrizeIconView() {
            switch (this.step_) {
                case Step.HidingShop_OpenDemo:
                case Step.HidingShop_GetPrizeDemo:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// In chest select every button is operable except open-all, which is blocked once all
        /// chests on this stage are open. In the guide only NEXT and OK are operable, and in any
        /// other step none are.
        /// </summary>
        private bool IsButtonOperate(BTN_ID id) {
            switch (this.step_) {
                case Step.HidingShop_ChestSelect:
                    if (id == BTN_ID.PRIZE_ALL_GET) {
                        foreach (ChestBtnInfo info in this.chestBtnInfoes_) {
                            if (!info.isOpened[stageKey_]) {
                                return true;
                            }
                        }
                        return false;
                    }
                    return true;

                case Step.HidingShop_ShopGuide:
                    if ((id == BTN_ID.NEXT) || (id == BTN_ID.OK)) {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Centre of the space between the top bars and the bottom tab. Example: a navigation bar
        /// of 80, a banner of 200 and a tab of 100 give y = (100 − 80 − 200) × 0.5 = −90.
        /// </summary>
        private Vector3 GetSuitableDispPos() {
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
            Vector2 tabSize = HomeTab.GetSuitableDispSize();
            Vector3 pos;
            pos.x = 0f;
            pos.y = ((tabSize.y - naviBarSize.y) - bannerSize.y) * 0.5f;
            pos.z = -17f;
            return pos;
        }

        /// <summary>
        /// Width is the full screen in resolution units; height is what remains after the
        /// navigation bar, banner and tab. Example: a height of 720 at ratio 1 with 80, 200 and 100
        /// leaves 340.
        /// </summary>
        private Vector2 GetSuitableDispSize() {
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
            Vector2 tabSize = HomeTab.GetSuitableDispSize();
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            Vector2 size = new Vector2();
            size.x = resolution.x / resolutionRatio;
            size.y = (resolution.y / resolutionRatio) - (((naviBarSize.y + bannerSize.y) + tabSize.y));
            return size;
        }

        /// <summary>
        /// Open-all sits flush with the right screen edge, 1.15 banner heights below the banner
        /// top. OK and NEXT are centred on x.
        /// </summary>
        private Vector3 GetButtonSuitableDispPos(BTN_ID id) {
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            Vector3 pos = new Vector3();
            pos.z = BTN_POS_Z;
            if (id == BTN_ID.PRIZE_ALL_GET) {
                float bannerTopY = ((resolution.y * 0.5f) / resolutionRatio) - naviBarSize.y;
                pos.x = ((resolution.x * 0.5f) / resolutionRatio) - (GetButtonSuitableDispSize(id).x * 0.5f);
                pos.y = bannerTopY - (bannerSize.y * 1.15f);
            }
            else if ((id == BTN_ID.OK) || (id == BTN_ID.NEXT)) {
                Vector2 tabSize = HomeTab.GetSuitableDispSize();
                // tabTopY is the top of the bottom tab, which is negative. OK and NEXT sit at 90% of
                // that distance below centre.
                float tabTopY = ((resolution.y * -0.5f) / resolutionRatio) + tabSize.y;
                // In the Board_BattleLeagueItemList step the buttons sit at 30% of that distance
                // instead.
                if (this.step_ != Step.Board_BattleLeagueItemList) {
                    pos.x = 0f;
                    pos.y = tabTopY * 0.9f;
                }
                else {
                    pos.x = 0f;
                    pos.y = tabTopY * 0.3f;
                }
            }
            return pos;
        }

        /// <summary>
        /// Open-all width is 31.5% of the screen, capped at 158. Its height is the area height
        /// times the pitch of 40, clamped to 0.6 × 64 = 38.4, since heightScale is that height over
        /// 64; so it is 38.4 whenever the area is taller than 0.96. OK and NEXT are 35% of the
        /// width, capped at 287, with a fixed height of 57.6.
        /// </summary>
        private Vector2 GetButtonSuitableDispSize(BTN_ID id) {
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float heightScale = this.baseDispSize_.y / 64f;
            Vector2 size = new Vector2();
            if (id == BTN_ID.PRIZE_ALL_GET) {
                size.x = Mathf.Min(((resolution.x * 0.315f) / resolutionRatio), 158f);
                size.y = this.baseDispSize_.y * this.g_msgPitch.y;
                size.y = Mathf.Clamp(size.y, 0f, (this.baseDispSize_.y * 0.6f) / heightScale);
            }
            else if ((id == BTN_ID.OK) || (id == BTN_ID.NEXT)) {
                size.x = (resolution.x * 0.35f) / resolutionRatio;
                size.x = Mathf.Clamp(size.x, 0f, 287f);
                size.y = 57.6f;
            }
            return size;
        }

        private Vector3 GetMessageSuitableDispPos(BTN_ID id) {
            Vector3 pos = this.btnInfoes_[(int) id].btnCtrl.GetPos();
            return new Vector3(pos.x, pos.y, MSG_POS_Z);
        }

        /// <summary>
        /// The label area is the button less 32 units of padding, scaled by the resolution and DPI
        /// ratios. Example: a width of 287 with both ratios at 1 gives 255.
        /// </summary>
        private Vector2 GetMessageSuitableDispSize(BTN_ID id) {
            Vector2 buttonSuitableDispSize = this.GetButtonSuitableDispSize(id);
            Vector2 size = new Vector2();
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            size.x = buttonSuitableDispSize.x - ((BTN_INSIDE_MARGIN_X / resolutionRatio) * dpiRatio);
            size.y = buttonSuitableDispSize.y;
            return size;
        }

        /// <summary>
        /// 85% of the base display width at full height. ProcMain then fits the text to 85% of this
        /// width again.
        /// </summary>
        private Vector2 GetMessageSuitableDispSize() {
            Vector2 suitableDispSize = this.GetSuitableDispSize();
            Vector2 size = new Vector2();
            size.x = suitableDispSize.x * 0.85f;
            size.y = suitableDispSize.y;
            return size;
        }

        /// <summary>
        /// Resets every window, chest and arrow button. It is called before acting on a chest or
        /// arrow tap.
        /// </summary>
        public void ResetAllButton() {
            if (this.btnInfoes_ != null) {
                for (int i = 0; i < 3; i++) {
                    UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
                    if (btnCtrl != null) {
                        btnCtrl.Reset();
                    }
                }
            }
            if (this.chestBtnInfoes_ != null) {
                for (int j = 0; j < 5; j++) {
                    UISpriteButtonCtrl chestCtrl = this.chestBtnInfoes_[j].btnCtrl;
                    if (chestCtrl != null) {
                        chestCtrl.Reset();
                    }
                }
            }
            if (this.arrowBtnInfoes_ != null) {
                for (int k = 0; k < 2; k++) {
                    UISpriteButtonCtrl arrowCtrl = this.arrowBtnInfoes_[k].btnCtrl;
                    if (arrowCtrl != null) {
                        arrowCtrl.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the static data, so it works only after a prize response has filled prizeLists_
        /// with an entry at stageKey_.
        /// </summary>
        public static List<string> GetPrizeList() {
            return prizeLists_[stageKey_];
        }

        /// <summary>
        /// Uses a stage banner when all prizes have different accessory types, and the common
        /// banner as soon as a type repeats. Example: stageKey_ 0 with a stage value of 3 gives a
        /// path ending in hidingshop1_03, since {0:d2} pads to two digits.
        /// </summary>
        private void BannerChange() {
            bool hasSharedType = false;
            List<AccessoryItemType> types = new List<AccessoryItemType>();
            foreach (string prizeID in prizeLists_[stageKey_]) {
                AccessoryItemData data = DataLoader.GetData<AccessoryItemData>(prizeID);
                if (!types.Contains(data.Type)) {
                    types.Add(data.Type);
                }
                else {
                    hasSharedType = true;
                    break;
                }
            }
            if (!hasSharedType) {
                this.banner_.SetBannerResourcePath("town_Common/banner/town_Common_banner_hidingshop" + (stageKey_ + 1) + "_" + string.Format("{0:d2}", this.stages_[stageKey_]));
            }
            else {
                this.banner_.SetBannerResourcePath("town_Common/banner/town_Common_banner_hidingshop_common");
            }
        }

        /// <summary>
        /// Shows a centred OK dialog for an empty prize list. Prepare sub-step 3 leaves the scene
        /// once this dialog ends.
        /// </summary>
        private void NotGetPrizeErrorDialog() {
            this.dlgWin_.StartDialog(DialogWindow.DlgType.OK, "MES_HidingShop_NotGetPrizeErrorDialog", null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            this.dlgWin_.SetPos(Vector3.zero);
            this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Center);
            this.dlgWin_.SetTailDisp(false);
            this.dlgWin_.SetForefront(true);
            this.dlgWin_.SetTransparent(false);
            this.dlgWin_.SetEnterType(DialogWindow.EnterType.None);
        }
    }
}
