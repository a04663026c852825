/*
 * Runs the post-battle result screen as a frame-driven state machine. It controls UI controls,
 * shop-style rows, avatar models and ingredient icons, all parented under one GameObject that the
 * constructor builds and PreDestroy tears down. The caller picks a Mode, supplies acquired
 * ingredients, a shop ID and avatars, calls InitMove to work out start and target values, then
 * calls StartMove. From then on Update must run every frame: it recomputes the base area, advances
 * the ProcMove timeline in 60-per-second ticks, runs the one-shot makable-equipment search, and
 * lays out and redraws every part. The timeline ends in WaitInput, where IsMoveEnd turns true and
 * button or icon presses can be read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using solritor;

namespace Pelrania
{
    /// <summary>
    /// Keeps all state for one result screen. Init fills every field, so the constructor alone
    /// gives a usable object, and Term releases the UI registrations, child objects and root
    /// GameObject. Visibility and input also read the inherited isDisp_ and isOperate_, which this
    /// class does not declare.
    /// </summary>
    public class BattleResultDisplay : BattlePartsBase
    {
        //==================================================
        #region Define
        private const float WIN_POS_Z = -16.5f;
        /// <summary>
        /// The depth constants give every layer a fixed z: window -16.5, titles and items -16.52,
        /// avatars and icons -16.54, messages -16.56, button -16.58, button text -16.6, telops
        /// -16.68. Titles and items also get a -0.2 depth range for their own children. Changing
        /// one value can reorder which layer covers which.
        /// </summary>
        private const float BTN_POS_Z = -16.58f;
        private const float BTN_MSG_POS_Z = -16.6f;
        private const float MSG_POS_Z = -16.56f;
        private const float TELOP_POS_Z = -16.68f;
        private const float TITLE_POS_Z = -16.52f;
        private const float TITLE_RANGE_Z = -0.2f;
        private const float ITEM_POS_Z = -16.52f;
        private const float ITEM_RANGE_Z = -0.2f;
        private const float AVATAR_POS_Z = -16.54f;
        private const float ING_ICON_POS_Z = -16.54f;
        /// <summary>
        /// The button is 37.5% of the screen width and 64 units tall before ratios. Its text scale
        /// is the button height divided by the 64 reference height. With resolution ratio 1 and dpi
        /// ratio 1 that scale is exactly 1. In general it equals dpiRatio / resolutionRatio.
        /// </summary>
        private const float BTN_DISP_RATIO_X = 0.375f;
        private const float BTN_DISP_SIZE_Y = 64.0f;
        private const float BTN_MSG_RES_SIZE_Y = 64.0f;
        /// <summary>
        /// A message control is scaled by its height divided by 144. Its drawing canvas keeps a
        /// fixed height of 112 text units, whatever the on-screen size.
        /// </summary>
        private const float MSG_RES_SIZE_Y = 144.0f;
        private const float MSG_DISP_SIZE_Y = 112.0f;
        private const int MSG_UP_TIME = 16;
        private const float MSG_UP_ADD_SCALE = 0.0f;
        /// <summary>
        /// Telop size before ratios; dividing the display size by the matching 128 resource size
        /// gives the sprite scale.
        /// </summary>
        private const float TELOP_DISP_SIZE_X = 128.0f;
        private const float TELOP_DISP_SIZE_Y = 128.0f;
        private const float TELOP_RES_SIZE_X = 128.0f;
        private const float TELOP_RES_SIZE_Y = 128.0f;
        /// <summary>
        /// Avatars are drawn at half scale on both axes.
        /// </summary>
        private const float AVATAR_SCALE_STD = 0.5f;
        /// <summary>
        /// At most 60 ingredient icons are created. The same 60 also bounds the random start frame
        /// given to avatar animations.
        /// </summary>
        private const int ING_ICON_DISP_MAX = 60;
        /// <summary>
        /// An icon is 0.75 of an item row's height, and both its size and its horizontal spread are
        /// then multiplied by 0.8125.
        /// </summary>
        private const float ING_ICON_DISP_SIZE_RATIO_X = 0.75f;
        private const float ING_ICON_DISP_SIZE_RATIO_Y = 0.75f;
        private const float ING_ICON_LIMIT_SIZE_RATIO = 0.8125f;
        /// <summary>
        /// Pop effect: an icon scales by 1 + 0.75 × upCount / 16, so it starts at 1.75× and settles
        /// back to 1× as upCount runs from 16 to 0.
        /// </summary>
        private const int ING_ICON_UP_TIME = 16;
        private const int ING_ICON_UP_INTERVAL = 10;
        private const float ING_ICON_UP_ADD_SCALE = 0.75f;
        private const int BP_DISP_INTERVAL = 10;

        /// <summary>
        /// Chooses which parts are valid and which ProcMove timeline plays. The Exp modes animate
        /// the level and stamina counters, the Ing modes show ingredient icons, Arena_Battle shows
        /// one battle's point breakdown, and Arena_Final adds per-battle totals and the rank row.
        /// Num is only a count.
        /// </summary>
        public enum Mode
        { 
            Win_Exp,
            Win_Ing,
            Lose_Exp,
            Lose_Ing, 
            Arena_Battle, 
            Arena_Final,
            Num,
        };
        /// <summary>
        /// The declaration order matters: IsMoveEnd and several validity checks compare with &gt;=,
        /// so anything placed after WaitInput would count as ended. Play also counts as started for
        /// telops.
        /// </summary>
        private enum MoveStep
        { 
            Idle,
            Play,
            WaitInput,
            Num,
        };
        /// <summary>
        /// NUM sizes btnInfoes_. Init uses the same index into g_btnInfoList and g_btnMsgInfoList,
        /// so both lists need at least NUM entries in the same order.
        /// </summary>
        public enum BTN_ID
        { 
            DECIDE,
            NUM,
        };
        /// <summary>
        /// Indexes msgInfoes_ and, in the same order, g_msgInfoList. Message slots are handled in
        /// this order inside SetupMessageDisp, so BTLPOINT is drawn before RANK in each frame.
        /// </summary>
        private enum MSG_ID
        {
            LEVEL,
            STAMINA,
            BTLPOINT,
            RANK,
            NUM,
        };
        /// <summary>
        /// Order must match g_telopInfoList, because Init binds the control found under the name at
        /// each index to the slot with that TELOP_ID.
        /// </summary>
        private enum TELOP_ID
        { 
	        CLEAR,
	        DEFEATED,      
	        LEVEL_UP,
	        MAX_STAMINA_UP,
            WIN,
            LOSE,
            RESULT,
            RANK_UP,
            NUM,	
        };
        /// <summary>
        /// NUM sizes titles_, and each ShopStockTitle is built with its enum index.
        /// </summary>
        private enum TITLE_ID
        {
            ACQUIRED_EXP,
            ACQUIRED_ING,
            MAKABLE_EQUIP,
            NUM,
        };
        /// <summary>
        /// NUM sizes items_. EQUIP is built in MakableEquip mode with an icon button, ING gets the
        /// "none" text, and the rest are built Locked.
        /// </summary>
        private enum ITEM_ID
        {
            LEVEL,
            STAMINA,
            ING,
            EQUIP,
            NUM,
        };
        /// <summary>
        /// Row order of the Arena_Battle point list: InitMove fills bps[0..4] in this order. Each
        /// member name is appended to the row-label text key, so renaming a member changes the key
        /// that is looked up.
        /// </summary>
        private enum BPType
        {
            Win,
            Orb,
            Turn,
            Victory,
            Total,
            Num,
        }
        #endregion
        //==================================================
        #region ValiableMember

        private TextTagParser parser_ = null;
        //------------------------------
        private Mode mode_ = Mode.Win_Exp;

        /// <summary>
        /// Background whose layout type InitMove switches per mode, and which Update shows or hides
        /// with isDisp_ every frame.
        /// </summary>
        private BattleResultBg bg_ = null;

        /// <summary>
        /// Fixed rows of shop-list widgets reused here as headings and single entries. Each is
        /// positioned from the base area every frame.
        /// </summary>
        private ShopStockTitle[] titles_ = null;
        private ShopStockItem[] items_ = null;

        /// <summary>
        /// Recomputed first in every Update. All Get*SuitableDispPos helpers read these, so every
        /// part in that frame is laid out against the same area.
        /// </summary>
        private Vector3 baseDispPos_ = Vector3.zero;
        private Vector2 baseDispSize_ = Vector2.zero;

        /// <summary>
        /// moveStep_ is the coarse phase, and moveSubStep_ is an integer label inside Play whose
        /// meaning depends on mode_. Both counters grow by 60 × deltaTime per ProcMove, so 60 units
        /// is about one second at any frame rate.
        /// </summary>
        private MoveStep moveStep_ = MoveStep.Idle;
        private float moveCount_ = 0.0f;
        private int moveSubStep_ = 0;
        private float moveSubCount_ = 0.0f;

        /// <summary>
        /// Inventory snapshot and per-item acquired counts, keyed by item ID. SetupIngredientItems
        /// fills them, and the makable-equipment search and the ING item's validity read them.
        /// </summary>
        private Dictionary<string, int> invIngItems_ = null;
        private Dictionary<string, int> acqIngItems_ = null;
        /// <summary>
        /// Shop whose equipment list the makable search scans; while it is empty or not found, the
        /// search stays pending.
        /// </summary>
        private string shopID_ = string.Empty;
        /// <summary>
        /// 0 means idle, 1 means search pending (set by InitMove), 2 means done. The search result,
        /// possibly empty, goes into makableEquipID_.
        /// </summary>
        private int makableEquipCheckStep_ = 0;
        private string makableEquipID_ = string.Empty;

        /// <summary>
        /// Latched when the EQUIP row's icon button or any ingredient icon is decided. The item ID
        /// is kept until ResetIconButtonDecide or InitMove clears it.
        /// </summary>
        private bool isIconButtonDecide_ = false;
        private string resultItemID_ = string.Empty;


        //------------------------------
        private GameObject base_ = null;

        /// <summary>
        /// Per-button state. isDisp and isOperate are ANDed with the base flags and IsButtonValid.
        /// isPress forces the highlighted text colour just as focus does.
        /// </summary>
        private struct BtnInfo
        {
            public bool isDisp;
            public bool isOperate;
            public bool isPress;
            //
            public UIWindowButtonCtrl btnCtrl;
            public UIMessageCtrl msgCtrl;
            public string msgText;
            public Vector2 msgCanvasSize;
            public BtnInfo(
                bool _isDisp,
                bool _isOperate,
                bool _isPress)
            {
                isDisp = _isDisp;
                isOperate = _isOperate;
                isPress = _isPress;
                btnCtrl = null;
                msgCtrl = null;
                msgText = null;
                msgCanvasSize = Vector2.zero;
            }
        };
        private struct MsgInfo
        {
            public bool isDisp;
            //
            public UIMessageCtrl msgCtrl;
            public int level;
            public int valueToNextLevel;
            public int acquiredValue;
            public long totalValue;
            public List<int> bps;
            public List<int> bpProps;
            public int bpEnableNum;
            public int bpDispNum;
            //
            public int msgLevel;
            public int msgValueToNextLevel;
            public int msgAcquiredValue;
            public List<int> msgBps;
            public List<int> msgBpProps;
            public int msgBpEnableNum;
            public int msgBpDispNum;
            public Vector2 msgCanvasSize;
            public Vector3 levelUpTelopPos;

            public float levelUpCount;
            public float valueToNextLevelUpCount;
            public float acquiredValueUpCount;

            public int srcLevel;
            public int dstLevel;
            public int srcValueToNextLevel;
            public int dstValueToNextLevel;
            public int srcAcquiredValue;
            public int dstAcquiredValue;
            public long srcTotalValue;
            public long dstTotalValue;
            public bool isLevelUp;
            public float moveRatio;
            public MsgInfo(bool _isDisp)
            {
                isDisp = _isDisp;
                msgCtrl = null;
                level = 0;
                valueToNextLevel = 0;
                acquiredValue = 0;
                totalValue = 0L;
                bps = new List<int>();
                bpProps = new List<int>();
                bpEnableNum = 0;
                bpDispNum = 0;
                msgLevel = 0;
                msgValueToNextLevel = 0;
                msgAcquiredValue = 0;
                msgBps = new List<int>();
                msgBpProps = new List<int>();
                msgBpEnableNum = 0;
                msgBpDispNum = 0;
                msgCanvasSize = Vector2.zero;
                levelUpTelopPos = Vector3.zero;

                levelUpCount = 0.0f;
                valueToNextLevelUpCount = 0.0f;
                acquiredValueUpCount = 0.0f;

                srcLevel = 0;
                dstLevel = 0;
                srcValueToNextLevel = 0;
                dstValueToNextLevel = 0;
                srcAcquiredValue = 0;
                dstAcquiredValue = 0;
                srcTotalValue = 0L;
                dstTotalValue = 0L;
                isLevelUp = false;
                moveRatio = 0.0f;
            }
            /// <summary>
            /// Records what was just drawn so the next frame can skip redrawing. totalValue is not
            /// part of the snapshot, so a change only to the total does not trigger a redraw.
            /// </summary>
            public void PreserveValueToMessage()
            {
                msgLevel = level;
                msgValueToNextLevel = valueToNextLevel;
                msgAcquiredValue = acquiredValue;
            }
            /// <summary>
            /// Copies list contents rather than list references, so later writes to bps and bpProps
            /// stay different from the snapshot and are caught by IsBattlePointEqualToMessage.
            /// </summary>
            public void PreserveBattlePointToMessage()
            {
                msgBps.Clear();
                msgBps.AddRange(bps);
                msgBpProps.Clear();
                msgBpProps.AddRange(bpProps);
                msgBpEnableNum = bpEnableNum;
                msgBpDispNum = bpDispNum;
            }
            /// <summary>
            /// Compares only level, value-to-next and acquired value against the last drawn
            /// snapshot. Any -1 in the snapshot makes this false, which forces a redraw.
            /// </summary>
            public bool IsValueEqualToMessage()
            {
                if (level != msgLevel)
                {
                    return false;
                }
                if (valueToNextLevel != msgValueToNextLevel)
                {
                    return false;
                }
                if (acquiredValue != msgAcquiredValue)
                {
                    return false;
                }
                return true;
            }
            public bool IsBattlePointEqualToMessage()
            {
                // 個数が違ったら不一致判定
                if (bps.Count != msgBps.Count)
                {
                    return false;
                }
                for (int index = 0; index < bps.Count; index++)
                {
                    // 個々の値が異なっていたら不一致判定
                    if (bps[index] != msgBps[index])
                    {
                        return false;
                    }
                }
                // 個数が違ったら不一致判定
                if (bpProps.Count != msgBpProps.Count)
                {
                    return false;
                }
                for (int index = 0; index < bpProps.Count; index++)
                {
                    // 個々の値が異なっていたら不一致判定
                    if (bpProps[index] != msgBpProps[index])
                    {
                        return false;
                    }
                }
                // The enabled and drawn row counts are compared too, so revealing another row
                // forces a redraw even when no point value changed.
                if (bpEnableNum != msgBpEnableNum)
                {
                    return false;
                }
                if (bpDispNum != msgBpDispNum)
                {
                    return false;
                }

                return true;
            }
        };
        /// <summary>
        /// Telop slot: isDisp is the timeline's request to show. It starts false, and IsTelopValid
        /// still gates it by mode and step.
        /// </summary>
        private struct SprInfo
        {
            public bool isDisp;
            //
            public UISpriteCtrl sprCtrl;
            public SprInfo(bool _isDisp)
            {
                isDisp = _isDisp;
                sprCtrl = null;
            }
        };
        /// <summary>
        /// A class rather than a struct, so list elements can be changed through the reference the
        /// list returns.
        /// </summary>
        private class AvatarInfo
        {
            public bool isDisp;
            //
            public AvatarModel model;
            public AvatarInfo(bool _isDisp)
            {
                isDisp = _isDisp;
                model = null;
            }
        };
        /// <summary>
        /// upCount drives the pop scale of a newly revealed icon. It is set to 16 on reveal and
        /// counted down in frame units by SetupIngredientIconDisp.
        /// </summary>
        private class IconInfo
        {
            public bool isDisp;
            //
            public ShopStockItemIcon icon;
            public float upCount;
            public IconInfo(bool _isDisp)
            {
                isDisp = _isDisp;
                icon = null;
                upCount = 0.0f;
            }
        };
        /// <summary>
        /// The arrays are sized once by their NUM values in Init. The two lists grow only when
        /// CreateAvatar and CreateIngredientIcon run, and are emptied by their Destroy methods.
        /// </summary>
        private BtnInfo[] btnInfoes_ = null;
        private MsgInfo[] msgInfoes_ = null;
        private SprInfo[] telopInfoes_ = null;
        private List<AvatarInfo> avatarInfoes_ = null;
        private List<IconInfo> ingIconInfoes_ = null;

        //------------------------------
        // WindowButton関連
        static UIWindowButtonBuildInfo[] g_btnInfoList = new UIWindowButtonBuildInfo[] {
            new UIWindowButtonBuildInfo(
                "BtnBRDDec",
                Vector3.zero,
                Vector2.zero,
                GameConst.CommonAffirmativeButtonUvs,
                true,
                0,
                1,
                0,
                "common/button_01",
                string.Empty),
        };

        //------------------------------
        // Message関連
        static UIMessageBuildInfo[] g_btnMsgInfoList = new UIMessageBuildInfo[] { 
            new UIMessageBuildInfo(
                "MsgBRDDec",
                Vector3.zero,
                Vector2.one,
                null),
        };

        //------------------------------
        // Message関連
        static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] { 
            new UIMessageBuildInfo(
                "MsgBRDLev",
                Vector3.zero,
                Vector2.one,
                null),
            new UIMessageBuildInfo(
                "MsgBRDSta",
                Vector3.zero,
                Vector2.one,
                null),
            new UIMessageBuildInfo(
                "MsgBRDBP",
                Vector3.zero,
                Vector2.one,
                null),
            new UIMessageBuildInfo(
                "MsgBRDRan",
                Vector3.zero,
                Vector2.one,
                null),
        };
        //
        static Color g_msgColor = Color.black;
        /// <summary>
        /// Vertical distance between text rows in canvas units: in the level and stamina rows, the
        /// second and third lines sit 40 and 80 units below the first.
        /// </summary>
        static Vector2 g_msgPitch = new Vector2(0.0f, 40.0f);

        //------------------------------
        // Sprite関連
        static UISpriteBuildInfo[] g_telopInfoList = new UISpriteBuildInfo[]{
            new UISpriteBuildInfo(
                "TelBRDCle",
                Vector3.zero,
                Vector2.zero,
                "clear_01",
                "result/result_clear.uss",
                string.Empty),
            new UISpriteBuildInfo(
                "TelBRDDef",
                Vector3.zero,
                Vector2.zero,
                "clear_01",
                "result/result_clear02.uss",
                string.Empty),
            new UISpriteBuildInfo(
                "TelBRDLUp",
                Vector3.zero,
                Vector2.zero,
                "anime_1",
                "result/result_lvup.uss",
                string.Empty),
            new UISpriteBuildInfo(
                "TelBRDSUp",
                Vector3.zero,
                Vector2.zero,
                "anime_1",
                "result/result_stup.uss",
                string.Empty),
            new UISpriteBuildInfo(
                "TelBRDWin",
                Vector3.zero,
                Vector2.zero,
                "clear_01",
                "result/result_battle.uss",
                string.Empty),
            new UISpriteBuildInfo(
                "TelBRDLos",
                Vector3.zero,
                Vector2.zero,
                "clear_01",
                "result/result_battle02.uss",
                string.Empty),
            new UISpriteBuildInfo(
                "TelBRDRes",
                Vector3.zero,
                Vector2.zero,
                "result",
                "result/result.uss",
                string.Empty),
            new UISpriteBuildInfo(
                "TelBRDRUp",
                Vector3.zero,
                Vector2.zero,
                "anime_1",
                "result/result_rankup.uss",
                string.Empty),
        };

        //------------------------------
        #endregion
        //==================================================
        #region PublicMethod
        public BattleResultDisplay()
        {
            // All setup happens in Init, including registering UI controls with UIMng, so every
            // instance must later get PreDestroy to undo it.
            Init();
        }
        /// <summary>
        /// Releases everything Init and the Create* methods made. After this, every array and list
        /// field is null, and the null guards in the Setup* methods turn Update into a no-op.
        /// </summary>
        public void PreDestroy()
        {
            Term();
        }
        /// <summary>
        /// The order is needed. The base area comes first because every layout helper reads it.
        /// ProcMove runs before drawing, so a ratio or flag set this frame is shown this frame. The
        /// makable search runs before titles and items, so a found equipment appears at once.
        /// Messages are drawn before telops, because telop positions for level-up and rank-up come
        /// from where the message text was drawn.
        /// </summary>
        public void Update()
        {
            // 基準位置計算
            baseDispPos_ = GetSuitableDispPos();
            // 基準サイズ計算
            baseDispSize_ = GetSuitableDispSize();

            // 移動処理
            ProcMove();

            // 作れる装備有無チェック
            ProcMakableEquipCheck();

            // 背景表示
            SetupBgDisp();

            // ボタン表示
            SetupButtonDisp();

            // メッセージ表示
            SetupMessageDisp();

            // テロップ表示
            SetupTelopDisp();

            // 見出し表示
            SetupTitleDisp();
            // 項目表示
            SetupItemDisp();

            // アバター表示
            SetupAvatarDisp();
            // 素材アイコン表示
            SetupIngredientIconDisp();
        }
        /// <summary>
        /// Root that all parts are parented under; destroying it removes them all from the scene.
        /// </summary>
        public GameObject GetGameObject()
        {
            return base_;
        }
        /// <summary>
        /// Passes the enable flag to the background, buttons, messages, telops, titles and items;
        /// avatars and icons are not touched. SetupButtonDisp, SetupMessageDisp and SetupTelopDisp
        /// call SetEnable(true) on their controls every frame, so a false set here on those
        /// controls lasts only until the next Update.
        /// </summary>
        public void SetUIEnable(bool isUIEnable)
        {
            // 背景Enable設定
            if (bg_ != null)
            {
                bg_.SetUIEnable(isUIEnable);
            }
        
            // ボタンEnable設定
            if (btnInfoes_ != null)
            {
                // Loops run to the enum's NUM rather than the array length; the two are equal
                // because Init sizes each array from NUM.
                for (int index = 0; index < (int)BTN_ID.NUM; index++)
                {
                    if (btnInfoes_[index].btnCtrl != null)
                    {
                        btnInfoes_[index].btnCtrl.SetEnable(isUIEnable);
                    }
                    if (btnInfoes_[index].msgCtrl != null)
                    {
                        btnInfoes_[index].msgCtrl.SetEnable(isUIEnable);
                    }
                }
            }

            // メッセージEnable設定
            if (msgInfoes_ != null)
            {
                for (int index = 0; index < (int)MSG_ID.NUM; index++)
                {
                    if (msgInfoes_[index].msgCtrl != null)
                    {
                        msgInfoes_[index].msgCtrl.SetEnable(isUIEnable);
                    }
                }
            }

            // テロップEnable設定
            if (telopInfoes_ != null)
            {
                for (int index = 0; index < (int)TELOP_ID.NUM; index++)
                {
                    if (telopInfoes_[index].sprCtrl != null)
                    {
                        telopInfoes_[index].sprCtrl.SetEnable(isUIEnable);
                    }
                }
            }

            // 見出しEnable設定
            if (titles_ != null)
            {
                for (int index = 0; index < (int)TITLE_ID.NUM; index++)
                {
                    if (titles_[index] != null)
                    {
                        titles_[index].SetUIEnable(isUIEnable);
                    }
                }
            }

            // 項目Enable設定
            if (items_ != null)
            {
                for (int index = 0; index < (int)ITEM_ID.NUM; index++)
                {
                    if (items_[index] != null)
                    {
                        items_[index].SetUIEnable(isUIEnable);
                    }
                }
            }
        }
        /// <summary>
        /// Shows or hides with the normal transition, not immediately.
        /// </summary>
        public override void SetDisp(bool isDisp)
        {
            SetDisp(isDisp, false);
        }

        /// <summary>
        /// 表示のオン・オフを設定する
        /// </summary>
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            // （基底優先度）基底を先に設定してから参照しよう
            base.isDisp_ = isDisp;

            // 背景表示設定
            if (bg_ != null)
            {
                // isDisp_ is written first because every child below ANDs it with its own flag and
                // validity check. isImmediately is passed unchanged to each child. Titles and
                // items have no per-slot flag and use only the validity check.
                bg_.SetDisp(isDisp_, isImmediately);
            }

            // ボタン表示設定
            if (btnInfoes_ != null)
            {
                for (int index = 0; index < (int)BTN_ID.NUM; index++)
                {
                    if (btnInfoes_[index].btnCtrl != null)
                    {
                        // The decide button appears only once the timeline has reached WaitInput
                        // and the mode is not Lose_Ing, so this call does not show it during
                        // playback.
                        btnInfoes_[index].btnCtrl.SetDisp(isDisp_ && btnInfoes_[index].isDisp && IsButtonValid((BTN_ID)index), isImmediately);
                    }
                    if (btnInfoes_[index].msgCtrl != null)
                    {
                        btnInfoes_[index].msgCtrl.SetDisp(isDisp_ && btnInfoes_[index].isDisp && IsButtonValid((BTN_ID)index), isImmediately);
                    }
                }
            }

            // メッセージ表示設定
            if (msgInfoes_ != null)
            {
                for (int index = 0; index < (int)MSG_ID.NUM; index++)
                {
                    if (msgInfoes_[index].msgCtrl != null)
                    {
                        msgInfoes_[index].msgCtrl.SetDisp(isDisp_ && msgInfoes_[index].isDisp && IsMessageValid((MSG_ID)index), isImmediately);
                    }
                }
            }

            // テロップ表示設定
            if (telopInfoes_ != null)
            {
                for (int index = 0; index < (int)TELOP_ID.NUM; index++)
                {
                    if (telopInfoes_[index].sprCtrl != null)
                    {
                        telopInfoes_[index].sprCtrl.SetDisp(isDisp_ && telopInfoes_[index].isDisp && IsTelopValid((TELOP_ID)index), isImmediately);
                    }
                }
            }

            // 見出し表示設定
            if (titles_ != null)
            {
                for (int index = 0; index < (int)TITLE_ID.NUM; index++)
                {
                    if (titles_[index] != null)
                    {
                        titles_[index].SetDisp(isDisp_ && IsTitleValid((TITLE_ID)index), isImmediately);
                    }
                }
            }
            // 項目表示設定
            if (items_ != null)
            {
                for (int index = 0; index < (int)ITEM_ID.NUM; index++)
                {
                    if (items_[index] != null)
                    {
                        items_[index].SetDisp(isDisp_ && IsItemValid((ITEM_ID)index), isImmediately);
                    }
                }
            }

            // アバター表示設定
            if (avatarInfoes_ != null)
            {
                // The loop bound is taken once, which holds because nothing here adds or removes
                // avatars.
                for (int index = 0, count = avatarInfoes_.Count; index < count; index++)
                {
                    if (avatarInfoes_[index] != null)
                    {
                        if (avatarInfoes_[index].model != null)
                        {
                            avatarInfoes_[index].model.SetDisp(isDisp_ && avatarInfoes_[index].isDisp && IsAvatarValid(index), isImmediately);
                        }
                    }
                }
            }

            // 素材アイコン表示設定
            if (ingIconInfoes_ != null)
            {
                for (int index = 0, count = ingIconInfoes_.Count; index < count; index++)
                {
                    if (ingIconInfoes_[index] != null)
                    {
                        if (ingIconInfoes_[index].icon != null)
                        {
                            ingIconInfoes_[index].icon.SetDisp(isDisp_ && ingIconInfoes_[index].isDisp && IsIngredientIconValid(index), isImmediately);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 表示中か
        /// </summary>
        public bool IsDisp()
        {
            // Returns the base flag only; a true result does not mean that any particular part is
            // currently valid for the mode.
            return isDisp_;
        }

        /// <summary>
        /// モードを設定
        /// </summary>
        public void SetMode(Mode mode)
        {
            // Only stores the mode. InitMove, the timeline and every validity check read it later,
            // so it must be set before InitMove.
            mode_ = mode;
        }
        /// <summary>
        /// モードを取得
        /// </summary>
        public Mode GetMode()
        {
            return mode_;
        }

        /// <summary>
        /// 移動初期化
        /// </summary>
        public void InitMove()
        {
            // Builds the start and target values for the current mode, resets telops, background
            // layout, makable search and icon-press state, and parks the timeline in Idle. Nothing
            // animates until StartMove. In the Ing modes it creates icons from the acquisition
            // list.
            switch (mode_)
            { 
            case Mode.Win_Exp:
            case Mode.Lose_Exp:
                // メッセージ表示
                if (msgInfoes_ != null)
                {
                    // A missing player gives 0 for level, to-next and total, while the acquired
                    // values still come from the acquisition and stamina data.
                    PlayerData mypdat = PlayerMng.GetInstance().MyPlayer;
                    for (int index = 0; index < (int)MSG_ID.NUM; index++)
                    {
                        if (IsMessageValid((MSG_ID)index) == false)
                        {
                            continue;
                        }

                        int level = 0;
                        int valnext = 0;
                        int valacq = 0;
                        long valtotal = 0;

                        switch ((MSG_ID)index)
                        {
                        case MSG_ID.LEVEL:
                            // The level row follows the current job: its level, the experience
                            // still needed for the next level, and the job's total experience.
                            level = mypdat != null ? mypdat.GetCurrentJobLevel() : 0;
                            valnext = mypdat != null ? mypdat.GetCurrentJobExpToNextLevel() : 0;
                            valacq = BattleAcquisitionData.Acquisition.Exp;
                            valtotal = mypdat != null ? mypdat.GetCurrentJobTotalExp() : 0;
                            break;
                        case MSG_ID.STAMINA:
                            // The stamina row's "level" is the maximum stamina. The experience to
                            // the next step is the step requirement minus the current experience.
                            // The total is the stored total plus the current experience.
                            level = StaminaData.GetMaxStamina();
                            valnext = StaminaData.GetExpToNextLevel() - StaminaData.GetExp();
                            valacq = DungeonMng.GetInstance().GetCurrentFloor();
                            if (mode_ == Mode.Lose_Exp)
                            {
                                // After a defeat, the row credits one floor fewer than the current
                                // floor: losing on floor 4 counts 3.
                                valacq--;
                            }
                            valtotal = StaminaData.GetTotalExp() + StaminaData.GetExp();
                            break;
                        }

                        // The current values start equal to the source values, so the first drawn
                        // frame shows the starting numbers.
                        msgInfoes_[index].level = level;
                        msgInfoes_[index].valueToNextLevel = valnext;
                        msgInfoes_[index].acquiredValue = valacq;
                        msgInfoes_[index].totalValue = valtotal;

                        // The -1 snapshot forces a redraw on the next SetupMessageDisp, and it
                        // blocks the pop and count sound for that first draw because those need a
                        // snapshot of 0 or more.
                        msgInfoes_[index].msgLevel = -1;
                        msgInfoes_[index].msgValueToNextLevel = -1;
                        msgInfoes_[index].msgAcquiredValue = -1;

                        msgInfoes_[index].levelUpCount = 0.0f;
                        msgInfoes_[index].valueToNextLevelUpCount = 0.0f;
                        msgInfoes_[index].acquiredValueUpCount = 0.0f;

                        // The level stays the same in both branches below. The level itself is
                        // raised later, in ProcMove, once the bar finishes. Only to-next, acquired
                        // and total move.
                        msgInfoes_[index].srcLevel = level;
                        msgInfoes_[index].srcValueToNextLevel = valnext;
                        msgInfoes_[index].srcAcquiredValue = valacq;
                        msgInfoes_[index].srcTotalValue = valtotal;
                        // Example: to-next 30 and acquired 50 take this branch. The targets are
                        // to-next 0, leftover 20, total + 30, and isLevelUp is set. With acquired
                        // 10, the else branch gives to-next 20, acquired 0, total + 10.
                        if (valacq >= valnext)
                        {
                            msgInfoes_[index].dstLevel = level;
                            msgInfoes_[index].dstValueToNextLevel = 0;
                            msgInfoes_[index].dstAcquiredValue = valacq - valnext;
                            msgInfoes_[index].dstTotalValue = valtotal + valnext;
                            msgInfoes_[index].isLevelUp = true;
                        }
                        else
                        {
                            msgInfoes_[index].dstLevel = level;
                            msgInfoes_[index].dstValueToNextLevel = valnext - valacq;
                            msgInfoes_[index].dstAcquiredValue = 0;
                            msgInfoes_[index].dstTotalValue = valtotal + valacq;
                            msgInfoes_[index].isLevelUp = false;
                        }

                        // 0 pins the interpolation to the source values until ProcMove starts
                        // moving it.
                        msgInfoes_[index].moveRatio = 0.0f;
                    }
                }

                break;

            // Any icons from an earlier run are destroyed first. Win_Ing creates them hidden for
            // the timeline to reveal, and Lose_Ing creates them visible at once.
            case Mode.Win_Ing:
            case Mode.Lose_Ing:
                // 素材アイコン生成
                CreateIngredientIcon();

                break;

            // Runs for each message valid in the mode: BTLPOINT in both arena modes, and RANK as
            // well in Arena_Final. Both get the same battle-point lists below.
            case Mode.Arena_Battle:
            case Mode.Arena_Final:
                // メッセージ表示
                if (msgInfoes_ != null)
                {
                    PlayerData mypdat = PlayerMng.GetInstance().MyPlayer;
                    for (int index = 0; index < (int)MSG_ID.NUM; index++)
                    {
                        if (IsMessageValid((MSG_ID)index) == false)
                        {
                            continue;
                        }
                        
                        // 表示するランク度数の項目は基本情報を算出しておく
                        if (index == (int)MSG_ID.RANK)
                        {
                            int level = 0;
                            int valnext = 0;
                            int valacq = 0;
                            long valtotal = 0L;

                            // The rank enum is stored as the row's integer level. If no player
                            // exists, Commoner is used.
                            level = (int)(mypdat != null ? mypdat.GetRank() : BattleLeagueData.Rank.Commoner);
                            // A rank at or beyond Emperor counts as the top rank. The
                            // distance becomes int.MaxValue, and the !isMax guard below keeps a
                            // rank-up from ever being chosen there.
                            bool isMax = (level >= ((int)BattleLeagueData.Rank.Emperor));
                            // The acquired value is the point total of this run, and the shown
                            // total is this week's points.
                            valacq = BattleAcquisitionData.Acquisition.GetTotalBattlePoint();
                            valtotal = mypdat != null ? mypdat.GetBattlePoint(BattleLeagueData.BPKind.ThisWeek) : 0L;
                            if (isMax)
                            {
                                valnext = int.MaxValue;
                            }
                            else
                            {
                                int total = mypdat != null ? mypdat.GetBattlePoint(BattleLeagueData.BPKind.Total) : 0;
                                // The threshold is looked up by the enum name of the next rank,
                                // and the player's Total BP is subtracted from it. Every rank
                                // below Emperor needs an entry in BattlePointTNR. The
                                // difference is cast down to int.
                                valnext = (int)(BattleLeagueData.BattleLeague.BattlePointTNR[((BattleLeagueData.Rank)(level + 1)).ToString()] - total);
                            }

                            msgInfoes_[index].level = level;
                            msgInfoes_[index].valueToNextLevel = valnext;
                            msgInfoes_[index].acquiredValue = valacq;
                            msgInfoes_[index].totalValue = valtotal;

                            msgInfoes_[index].msgLevel = -1;
                            msgInfoes_[index].msgValueToNextLevel = -1;
                            msgInfoes_[index].msgAcquiredValue = -1;

                            msgInfoes_[index].levelUpCount = 0.0f;
                            msgInfoes_[index].valueToNextLevelUpCount = 0.0f;
                            msgInfoes_[index].acquiredValueUpCount = 0.0f;

                            msgInfoes_[index].srcLevel = level;
                            msgInfoes_[index].srcValueToNextLevel = valnext;
                            msgInfoes_[index].srcAcquiredValue = valacq;
                            msgInfoes_[index].srcTotalValue = valtotal;
                            // Example: 200 to the next rank with 250 acquired gives to-next 0,
                            // leftover 50 and isLevelUp. At the top rank, to-next is int.MaxValue
                            // and the else branch always runs, so to-next stays huge and acquired
                            // goes to 0.
                            if (valacq >= valnext && !isMax)
                            {
                                msgInfoes_[index].dstLevel = level;
                                msgInfoes_[index].dstValueToNextLevel = 0;
                                msgInfoes_[index].dstAcquiredValue = valacq - valnext;
                                msgInfoes_[index].dstTotalValue = valtotal + valnext;
                                msgInfoes_[index].isLevelUp = true;
                            }
                            else
                            {
                                msgInfoes_[index].dstLevel = level;
                                msgInfoes_[index].dstValueToNextLevel = valnext - valacq;
                                msgInfoes_[index].dstAcquiredValue = 0;
                                msgInfoes_[index].dstTotalValue = valtotal + valacq;
                                msgInfoes_[index].isLevelUp = false;
                            }
                            msgInfoes_[index].moveRatio = 0.0f;
                        }

                        // Arena_Battle has five rows (win, orb, turn, victory, total). Arena_Final
                        // has one row per battle plus a final total row. Any other mode leaves 0
                        // rows.
                        int bpNum = 0;
                        if (mode_ == Mode.Arena_Battle)
                        {
                            bpNum = 5;  // battle5勝利, orb分, turn分, victory分, total分
                        }
                        else if (mode_ == Mode.Arena_Final)
                        {
                            // Example: with 3 battles there are 4 rows, indexes 0–2 for the
                            // battles and 3 for the total.
                            bpNum = DungeonMng.GetInstance().GetBattleNum() + 1;   // 各戦分, total分
                        }

                        // リストを初期化＆作成（スワップ用と退避用）
                        msgInfoes_[index].bps.Clear();
                        // The current lists start at 0 and the snapshots at -1, so the two compare
                        // unequal and the first display pass redraws.
                        msgInfoes_[index].bpProps.Clear();
                        msgInfoes_[index].msgBps.Clear();
                        msgInfoes_[index].msgBpProps.Clear();
                        for (int bpIndex = 0; bpIndex < bpNum; bpIndex++)
                        {
                            msgInfoes_[index].bps.Add(0);
                            msgInfoes_[index].bpProps.Add(0);
                            msgInfoes_[index].msgBps.Add(-1);
                            msgInfoes_[index].msgBpProps.Add(-1);
                        }

                        // スワップ用の値を作成
                        if (mode_ == Mode.Arena_Battle)
                        {
                            // Only the most recent battle record is shown. If there are no
                            // records, every row keeps 0.
                            int count = BattleAcquisitionData.Acquisition.BattlePoints.Count;
                            if (count > 0)
                            {
                                BattlePointData posDat = BattleAcquisitionData.Acquisition.BattlePoints[count - 1];
                                msgInfoes_[index].bps[0] = posDat.WinPoint;
                                msgInfoes_[index].bps[1] = posDat.OrbPoint;
                                msgInfoes_[index].bps[2] = posDat.TurnPoint;
                                msgInfoes_[index].bps[3] = posDat.VictoryPoint;
                                msgInfoes_[index].bps[4] = posDat.GetTotalPoint();
                                // bpProps holds each row's counted property, with the flags turned
                                // into 1 or 0. Row 3's value later decides whether the victory row
                                // is drawn, and row 0's value decides between the WIN and LOSE
                                // telop.
                                msgInfoes_[index].bpProps[0] = posDat.Win ? 1 : 0;
                                msgInfoes_[index].bpProps[1] = posDat.Orb;
                                msgInfoes_[index].bpProps[2] = posDat.Turn;
                                msgInfoes_[index].bpProps[3] = posDat.Victory ? 1 : 0;
                            }
                        }
                        else if (mode_ == Mode.Arena_Final)
                        {
                            // Each battle row gets that battle's total. If there are fewer records
                            // than battles, the loop stops early and the later rows stay 0.
                            int battleNum = DungeonMng.GetInstance().GetBattleNum();
                            int count = BattleAcquisitionData.Acquisition.BattlePoints.Count;
                            int subtotalBP = 0;
                            for (int battleIndex = 0; battleIndex < battleNum; battleIndex++)
                            {
                                if (battleIndex >= count) { break; }
                                BattlePointData posDat = BattleAcquisitionData.Acquisition.BattlePoints[battleIndex];
                                int totalPoint = posDat.GetTotalPoint();
                                msgInfoes_[index].bps[battleIndex] = totalPoint;
                                subtotalBP += totalPoint;
                            }
                            // The last row holds the sum of the battle rows filled above. Example:
                            // battle totals 120, 80 and 0 give 200 at index 3.
                            msgInfoes_[index].bps[battleNum] = subtotalBP;
                        }
                        // RANK is enabled from the start, so its block is drawn at once. BTLPOINT
                        // starts with no rows enabled, and ProcMove sub-step 10 reveals them one
                        // by one.
                        msgInfoes_[index].bpEnableNum = (index == (int)MSG_ID.RANK) ? 1 : 0;
                        msgInfoes_[index].bpDispNum = 0;
                        // -1 makes the enable and drawn counts differ from the snapshot, and it
                        // keeps the first row count change from playing the count sound.
                        msgInfoes_[index].msgBpEnableNum = -1;
                        msgInfoes_[index].msgBpDispNum = -1;
                    }
                }

                break;
            }

            // テロップ表示フラグを下げる
            if (telopInfoes_ != null)
            {
                // Telop flags are cleared so that only those raised by the new timeline show.
                // Animations are restarted separately in StartMove.
                for (int telopIndex = 0; telopIndex < (int)TELOP_ID.NUM; telopIndex++)
                {
                    telopInfoes_[telopIndex].isDisp = false;
                }
            }

            // 背景のレイアウトタイプを変更
            if (bg_ != null)
            {
                // The Ing modes and any other value share the Dungeon_Ing layout. Each arena mode
                // has a layout of its own.
                BattleResultBg.LayoutType layoutType;
                switch (mode_)
                {
                case Mode.Win_Exp:
                case Mode.Lose_Exp:
                    layoutType = BattleResultBg.LayoutType.Dungeon_Exp;
                    break;
                case Mode.Win_Ing:
                case Mode.Lose_Ing:
                default:
                    layoutType = BattleResultBg.LayoutType.Dungeon_Ing;
                    break;
                case Mode.Arena_Battle:
                    layoutType = BattleResultBg.LayoutType.Arena_Battle;
                    break;
                case Mode.Arena_Final:
                    layoutType = BattleResultBg.LayoutType.Arena_Final;
                    break;
                }
                bg_.ChangeLayoutType(layoutType);
            }

            // 作れる装備IDの取得準備
            makableEquipCheckStep_ = 1;
            // Arms the makable-equipment search. It runs on a later Update once a valid shop ID is
            // set, and it clears any earlier result now.
            makableEquipID_ = string.Empty;

            // ボタン決定フラグを下げる
            isIconButtonDecide_ = false;
            // 結果画面での選択項目リセット
            resultItemID_ = string.Empty;

            // 移動ステップを切り替え
            ChangeMoveStep(MoveStep.Idle);
        }
        /// <summary>
        /// 移動開始
        /// </summary>
        public void StartMove()
        {
            // Telop sprites do not tick by themselves, because Init turns auto-tick off.
            // Restarting them here makes every telop begin from its first frame when it is later
            // shown.
            for (int telopIndex = 0; telopIndex < (int)TELOP_ID.NUM; telopIndex++)
            {
                RestartTelopAnim((TELOP_ID)telopIndex);
            }

            // 移動ステップを切り替え
            ChangeMoveStep(MoveStep.Play);
        }
        /// <summary>
        /// 移動が終わっているか？
        /// </summary>
        public bool IsMoveEnd()
        {
            // True in WaitInput, which is the last step; Idle and Play return false.
            return (moveStep_ >= MoveStep.WaitInput);
        }

        /// <summary>
        /// ボタンが決定の状態か
        /// </summary>
        public bool IsButtonDecide(BTN_ID id)
        {
            // Reads the decide state straight from the UI control. It stays set until
            // ResetAllButton resets the control.
            if (btnInfoes_ == null)
            {
                return false;
            }
            UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
            if (btnCtrl != null)
            {
                return btnCtrl.IsDecide();
            }
            return false;
        }

        /// <summary>
        /// アバターのモデルを生成
        /// </summary>
        public void SetupAvatarModels()
        {
            // アバター生成
            CreateAvatar();
        }

        /// <summary>
        /// 素材アイテム選択情報作成
        /// </summary>
        public void SetupIngredientItems()
        {
            // Takes a fresh copy of the inventory's ingredient counts, so later inventory changes
            // do not affect the makable search.
            invIngItems_.Clear();
            foreach (KeyValuePair<string, int> data in InventoryData.Inventory.GetIngredientItems())
            {
                invIngItems_.Add(data.Key, data.Value);
            }

            acqIngItems_.Clear();
            // The acquisition list may repeat an ID, and each occurrence counts once. Example: A,
            // B, A gives A = 2 and B = 1. An empty list leaves the map empty, which makes the ING
            // "none" row valid.
            foreach (string itemID in BattleAcquisitionData.Acquisition.IngredientItems)
            {
                if (acqIngItems_.ContainsKey(itemID))
                {
                    acqIngItems_[itemID] += 1;
                }
                else
                {
                    acqIngItems_.Add(itemID, 1);
                }
            }
        }

        /// <summary>
        /// ショップID設定
        /// </summary>
        public void SetShopID(string shopID)
        {
            // Only stored; ProcMakableEquipCheck looks it up in ShopData.ShopList on its next
            // pending run.
            shopID_ = shopID;
        }

        /// <summary>
        /// 全ボタンをリセット
        /// </summary>
        public void ResetAllButton()
        {
            // ボタン取得
            if (btnInfoes_ == null)
            {
                return;
            }

            for (int index = 0; index < (int)BTN_ID.NUM; index++)
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[index].btnCtrl;
                if (btnCtrl != null)
                {
                    // Clears each button's own state, including the decide state that
                    // IsButtonDecide reports.
                    btnCtrl.Reset();
                }
            }
        }

        /// <summary>
        /// アイコンのボタンが押されたか
        /// </summary>
        public bool IsIconButtonDecide()
        {
            // Stays true after a press until ResetIconButtonDecide or InitMove clears it, so one
            // press is reported until the caller acknowledges it.
            return isIconButtonDecide_;
        }
        /// <summary>
        /// アイコンのボタン押下をリセット
        /// </summary>
        public void ResetIconButtonDecide()
        {
            isIconButtonDecide_ = false;
        }
        /// <summary>
        /// アイコンのボタンを押されて選択された項目のアイテムID取得
        /// </summary>
        public string GetResultItemID()
        {
            // The item ID recorded by the last icon press, or empty if there has been none since
            // the last InitMove.
            return resultItemID_;
        }
        //--------------------------------------------------
        #endregion
        //==================================================
        #region PrivateMethod
        private void Init()
        {
            // Sets every field to its start value and builds every long-lived part. Only avatars
            // and icons are created later, by their own methods.
            mode_ = Mode.Win_Exp;

            baseDispPos_ = Vector3.zero;
            baseDispSize_ = Vector2.zero;

            moveStep_ = MoveStep.Idle;
            moveCount_ = 0.0f;
            moveSubStep_ = 0;
            moveSubCount_ = 0.0f;

            invIngItems_ = new Dictionary<string, int>();
            acqIngItems_ = new Dictionary<string, int>();
            shopID_ = string.Empty;
            makableEquipCheckStep_ = 0;
            makableEquipID_ = string.Empty;

            isIconButtonDecide_ = false;
            resultItemID_ = string.Empty;

            //------------------------------
            base_ = new GameObject("BattleResultDisplay");
            solritor.Debug.Assert(base_ != null);

            // Buttons start shown and operable but not pressed; the message rows start
            // displayable.
            btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
            for (int index = 0; index < (int)BTN_ID.NUM; index++)
            {
                btnInfoes_[index] = new BtnInfo(true, true, false);
            }

            msgInfoes_ = new MsgInfo[(int)MSG_ID.NUM];
            for (int index = 0; index < (int)MSG_ID.NUM; index++)
            {
                msgInfoes_[index] = new MsgInfo(true);
            }

            telopInfoes_ = new SprInfo[(int)TELOP_ID.NUM];
            for (int index = 0; index < (int)TELOP_ID.NUM; index++)
            {
                // Telops start hidden, and only the timeline raises their flags.
                telopInfoes_[index] = new SprInfo(false);
            }

            avatarInfoes_ = new List<AvatarInfo>();

            ingIconInfoes_ = new List<IconInfo>();

            // The background is parented under the root so it goes with it.
            bg_ = new BattleResultBg();
            solritor.Debug.Assert(bg_ != null);
            if (base_ != null)
            {
                bg_.SetParentGameObject(base_);
            }

            // WindowButton作成
            UIMng.GetInstance().AddWindowButtonList(g_btnInfoList);
            // Controls are added to UIMng from the static build info and then found again by name.
            // If a lookup fails, the slot's control stays null, and every later use checks for
            // that.
            for (int index = 0; index < (int)BTN_ID.NUM; index++)
            {
                UIWindowButtonCtrl buttonCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_btnInfoList[index].name_);
                if (buttonCtrl != null)
                {
                    btnInfoes_[index].btnCtrl = buttonCtrl;
                    if (base_ != null)
                    {
                        buttonCtrl.SetParentGameObject(base_);
                    }
                }
            }

            // ボタンメッセージ作成
            UIMng.GetInstance().AddMessageList(g_btnMsgInfoList);
            for (int index = 0; index < (int)BTN_ID.NUM; index++)
            {
                UIMessageCtrl messageCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_btnMsgInfoList[index].name_);
                if (messageCtrl != null)
                {
                    btnInfoes_[index].msgCtrl = messageCtrl;
                    // The button's label is set once here from the text table and is not rebuilt
                    // per frame.
                    messageCtrl.StartMessage(TextMng.GetTextObj("MES_Dialog_OK").GetDispText());
                    if (base_ != null)
                    {
                        messageCtrl.SetParentGameObject(base_);
                    }
                }
            }

            // Message作成
            UIMng.GetInstance().AddMessageList(g_msgInfoList);
            for (int index = 0; index < (int)MSG_ID.NUM; index++)
            {
                UIMessageCtrl messageCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[index].name_);
                if (messageCtrl != null)
                {
                    msgInfoes_[index].msgCtrl = messageCtrl;
                    // Message rows are drawn in the fixed colour g_msgColor.
                    messageCtrl.SetColor(g_msgColor);
                    if (base_ != null)
                    {
                        messageCtrl.SetParentGameObject(base_);
                    }
                }
            }

            // Sprite作成
            UIMng.GetInstance().AddSpriteList(g_telopInfoList);
            for (int index = 0; index < (int)TELOP_ID.NUM; index++)
            {
                UISpriteCtrl spriteCtrl = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName(g_telopInfoList[index].name_);
                if (spriteCtrl != null)
                {
                    telopInfoes_[index].sprCtrl = spriteCtrl;
                    if (spriteCtrl.GetSprite() != null)
                    {
                        // Telop animations play once without looping. Each sprite index is placed
                        // 0.002 further along z, and automatic ticking is off, so they advance
                        // only through TickAnim calls in this class.
                        spriteCtrl.GetSprite().SetAnimLoop(false);
                        spriteCtrl.GetSprite().SetPosZIntervalPerIndex(-0.002f);
                    }
                    spriteCtrl.SetAutoTickAnim(false);
                    if (base_ != null)
                    {
                        spriteCtrl.SetParentGameObject(base_);
                    }
                }
            }

            // 見出し作成
            titles_ = new ShopStockTitle[(int)TITLE_ID.NUM];
            for (int index = 0; index < (int)TITLE_ID.NUM; index++)
            {
                string name = string.Empty;
                switch ((TITLE_ID)index)
                {
                case TITLE_ID.ACQUIRED_EXP:   name = TextMng.GetTextObj("MES_Battle_Result_Title_AcquiredExp").GetDispText();     break;
                case TITLE_ID.ACQUIRED_ING:   name = TextMng.GetTextObj("MES_Battle_Result_Title_AcquiredIng").GetDispText();     break;
                case TITLE_ID.MAKABLE_EQUIP:  name = TextMng.GetTextObj("MES_Battle_Result_Title_MakableEquip").GetDispText();    break;
                }
                // Titles use the NoNumber mode, are not foldable, and take their text from the
                // table at creation.
                titles_[index] = new ShopStockTitle(index, base_, null);
                titles_[index].SetMode(ShopStockTitle.Mode.NoNumber);
                titles_[index].SetItemName(name);
                titles_[index].SetFoldable(false);
            }
            // 項目作成
            items_ = new ShopStockItem[(int)ITEM_ID.NUM];
            for (int index = 0; index < (int)ITEM_ID.NUM; index++)
            {
                items_[index] = new ShopStockItem(index, base_, null);
                // Only EQUIP uses MakableEquip mode; its item ID is filled from makableEquipID_
                // each frame while it is shown.
                items_[index].SetMode(index != (int)ITEM_ID.EQUIP ? ShopStockItem.Mode.Locked : ShopStockItem.Mode.MakableEquip);
                items_[index].SetItemID(string.Empty);
                if (index == (int)ITEM_ID.ING)
                {
                    // The ING row shows the table's "none" text at size 125 and is valid only when
                    // nothing was acquired.
                    items_[index].SetItemKey("<size=125>" + TextMng.GetTextObj("MES_Equip_None").GetDispText() + "</size>");
                }
                if (index == (int)ITEM_ID.EQUIP)
                {
                    items_[index].SetIconButtonUse(true);
                }
            }

            // The parser is used to insert preset values into text with tags when labels and point
            // values are drawn.
            CreateTagParser();
        }
        private void Term()
        {
            // Children are released before the root is destroyed. The UI lists are removed using
            // the same static build info that Init added them with.
            DestroyTagParser();

            DestroyIngredientIcon();

            DestroyAvatar();

            if (items_ != null)
            {
                for (int index = 0; index < (int)ITEM_ID.NUM; index++)
                {
                    if (items_[index] != null)
                    {
                        items_[index].PreDestroy();
                        items_[index] = null;
                    }
                }
                items_ = null;
            }
            if (titles_ != null)
            {
                for (int index = 0; index < (int)TITLE_ID.NUM; index++)
                {
                    if (titles_[index] != null)
                    {
                        titles_[index].PreDestroy();
                        titles_[index] = null;
                    }
                }
                titles_ = null;
            }

            UIMng.GetInstance().DeleteSpriteList(g_telopInfoList);
            UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
            UIMng.GetInstance().DeleteMessageList(g_btnMsgInfoList);
            UIMng.GetInstance().DeleteWindowButtonList(g_btnInfoList);

            if (bg_ != null)
            {
                bg_.PreDestroy();
                bg_ = null;
            }

            // Setting these to null turns every Setup* and public method that checks them into a
            // no-op after teardown.
            ingIconInfoes_ = null;
            avatarInfoes_ = null;
            telopInfoes_ = null;
            msgInfoes_ = null;
            btnInfoes_ = null;
            if (base_ != null)
            {
                // Destroying the root GameObject also removes any objects still parented under it.
                GameObject.Destroy(base_);
                base_ = null;
            }
 
            acqIngItems_ = null;
            invIngItems_ = null;
        }
        private void ProcMove()
        {
            // Advances the timeline for the current mode. Each sub-step waits until moveSubCount_
            // passes a threshold and then jumps to the next label. Idle and WaitInput do nothing,
            // though both counters keep growing.
            switch (moveStep_)
            { 
	        case MoveStep.Idle:

                break;

	        case MoveStep.Play:

                switch (mode_)
                { 
		        case Mode.Win_Exp:
                case Mode.Lose_Exp:

                    switch (moveSubStep_)
                    { 
		            case 0:

                        // Lose_Exp shows the LOSE telop on the first Play frame and then waits in
                        // sub-step 2. Win_Exp waits 10 units, plays the clear sound, shows CLEAR
                        // and waits in sub-step 1.
                        if (mode_ == Mode.Lose_Exp)
                        {
                            if (moveSubCount_ >= 0)
                            {
                                telopInfoes_[(int)TELOP_ID.LOSE].isDisp = true;
                                if (telopInfoes_[(int)TELOP_ID.LOSE].sprCtrl.GetSprite() != null)
                                {
                                    // The LOSE animation is pushed forward by 60 at once before it
                                    // appears, instead of starting from its first frame.
                                    telopInfoes_[(int)TELOP_ID.LOSE].sprCtrl.GetSprite().TickAnim(60.0f, false);
                                }
                                ChangeMoveSubStep(2);
                            }
                        }
                        else
                        { 
                            if (moveSubCount_ >= 10)
                            {
                                SoundManager.Play("SD_CLEAR01");
                                telopInfoes_[(int)TELOP_ID.CLEAR].isDisp = true;

                                ChangeMoveSubStep(1);
                            }
                        }

                        break;

		            case 1:

                        // After a win, the CLEAR telop holds for 60 units before the level row
                        // starts.
                        if (moveSubCount_ >= 60)
                        {
                            ChangeMoveSubStep(10);
                        }

			            break;

                    case 2:

                        // After a loss, the telop holds for 40 units before the level row starts.
                        if (moveSubCount_ >= 40)
                        {
                            ChangeMoveSubStep(10);
                        }

                        break;

                    case 10:

                        // If there is no experience to show, the level animation is skipped and
                        // the timeline goes straight to the pause before stamina.
                        if (msgInfoes_[(int)MSG_ID.LEVEL].srcAcquiredValue <= 0)
                        {
                            ChangeMoveSubStep(13);
                        }
                        else
                        {
                            // The level row moves from source to target over 60 units. Example: at
                            // 30 units the ratio is 0.5, so acquired 50 heading to 20 shows 35.
                            msgInfoes_[(int)MSG_ID.LEVEL].moveRatio = moveSubCount_ / 60.0f;
                            if (moveSubCount_ >= 60)
                            {
                                msgInfoes_[(int)MSG_ID.LEVEL].moveRatio = 1.0f;
                                int level;

                                if (msgInfoes_[(int)MSG_ID.LEVEL].isLevelUp)
                                {
                                    SoundManager.Play("SD_LVUP01");
                                    // The level is raised only here, and by exactly one. src and
                                    // dst are both set to the new value so that the interpolation
                                    // keeps it. The -1 snapshot forces a redraw without a pop.
                                    level = msgInfoes_[(int)MSG_ID.LEVEL].level + 1;

                                    msgInfoes_[(int)MSG_ID.LEVEL].level = level;
                                    msgInfoes_[(int)MSG_ID.LEVEL].msgLevel = -1;
                                    msgInfoes_[(int)MSG_ID.LEVEL].srcLevel = level;
                                    msgInfoes_[(int)MSG_ID.LEVEL].dstLevel = level;

                                    telopInfoes_[(int)TELOP_ID.LEVEL_UP].isDisp = true;
                                    RestartTelopAnim(TELOP_ID.LEVEL_UP);
                                    ChangeMoveSubStep(11);
                                }
                                else
                                {
                                    ChangeMoveSubStep(13);
                                }
                            }
                        }

                        break;
                    case 11:

                        if (moveSubCount_ >= 30)
                        {
                            // After the level-up telop has shown for 30 units, a new segment is
                            // set up. It starts from the leftover acquired value and the
                            // requirement for the following level. Example: at new level 6 with 20
                            // left, 20 is compared with the requirement for level 7.
                            int level = msgInfoes_[(int)MSG_ID.LEVEL].level;
                            int valnext = ExperienceData.GetRequiredExperience(level + 1);
                            int valacq = msgInfoes_[(int)MSG_ID.LEVEL].acquiredValue;
                            long valtotal = msgInfoes_[(int)MSG_ID.LEVEL].totalValue;

                            msgInfoes_[(int)MSG_ID.LEVEL].level = level;
                            msgInfoes_[(int)MSG_ID.LEVEL].valueToNextLevel = valnext;
                            msgInfoes_[(int)MSG_ID.LEVEL].acquiredValue = valacq;
                            msgInfoes_[(int)MSG_ID.LEVEL].totalValue = valtotal;

                            msgInfoes_[(int)MSG_ID.LEVEL].msgLevel = -1;
                            msgInfoes_[(int)MSG_ID.LEVEL].msgValueToNextLevel = -1;
                            msgInfoes_[(int)MSG_ID.LEVEL].msgAcquiredValue = -1;

                            msgInfoes_[(int)MSG_ID.LEVEL].srcLevel = level;
                            msgInfoes_[(int)MSG_ID.LEVEL].srcValueToNextLevel = valnext;
                            msgInfoes_[(int)MSG_ID.LEVEL].srcAcquiredValue = valacq;
                            msgInfoes_[(int)MSG_ID.LEVEL].srcTotalValue = valtotal;
                            if (valacq >= valnext)
                            {
                                msgInfoes_[(int)MSG_ID.LEVEL].dstLevel = level;
                                msgInfoes_[(int)MSG_ID.LEVEL].dstValueToNextLevel = 0;
                                msgInfoes_[(int)MSG_ID.LEVEL].dstAcquiredValue = valacq - valnext;
                                msgInfoes_[(int)MSG_ID.LEVEL].dstTotalValue = valtotal + valnext;
                                msgInfoes_[(int)MSG_ID.LEVEL].isLevelUp = true;
                            }
                            else
                            {
                                msgInfoes_[(int)MSG_ID.LEVEL].dstLevel = level;
                                msgInfoes_[(int)MSG_ID.LEVEL].dstValueToNextLevel = valnext - valacq;
                                msgInfoes_[(int)MSG_ID.LEVEL].dstAcquiredValue = 0;
                                msgInfoes_[(int)MSG_ID.LEVEL].dstTotalValue = valtotal + valacq;
                                msgInfoes_[(int)MSG_ID.LEVEL].isLevelUp = false;
                            }
                            msgInfoes_[(int)MSG_ID.LEVEL].moveRatio = 0.0f;

                            // The chain stops when nothing is left or nothing more is needed.
                            // Otherwise sub-step 12 pauses and sub-step 10 animates the next
                            // segment, which can level up again.
                            if (valacq <= 0)
                            {
                                // 獲得経験値が無くなったら、次の演出へ
                                ChangeMoveSubStep(13);
                            }
                            else if (valnext <= 0)
                            {
                                // 次のレベルまでの経験値（カンストしてるので）が無くなったら、次の演出へ
                                ChangeMoveSubStep(13);
                            }
                            else
                            {
                                ChangeMoveSubStep(12);
                            }
                        }

                        break;

                    case 12:

                        if (moveSubCount_ >= 30)
                        {
                            ChangeMoveSubStep(10);
                        }

                        break;

		            case 13:

                        // A 30-unit pause before the stamina row.
                        if (moveSubCount_ >= 30)
                        {
                            ChangeMoveSubStep(20);
                        }

			            break;

		            case 20:

                        // The stamina row follows the same pattern over 30 units, and is skipped
                        // when no floors were credited.
                        if (msgInfoes_[(int)MSG_ID.STAMINA].srcAcquiredValue <= 0)
                        {
                            ChangeMoveSubStep(23);
                        }
                        else
                        {
                            msgInfoes_[(int)MSG_ID.STAMINA].moveRatio = moveSubCount_ / 30.0f;
                            if (moveSubCount_ >= 30)
                            {
                                msgInfoes_[(int)MSG_ID.STAMINA].moveRatio = 1.0f;
                                int level;

                                if (msgInfoes_[(int)MSG_ID.STAMINA].isLevelUp)
                                {
                                    SoundManager.Play("SD_STMNUP01");
                                    // A stamina level-up raises the maximum stamina shown by 10
                                    // rather than 1.
                                    level = msgInfoes_[(int)MSG_ID.STAMINA].level + 10;

                                    msgInfoes_[(int)MSG_ID.STAMINA].level = level;
                                    msgInfoes_[(int)MSG_ID.STAMINA].msgLevel = -1;
                                    msgInfoes_[(int)MSG_ID.STAMINA].srcLevel = level;
                                    msgInfoes_[(int)MSG_ID.STAMINA].dstLevel = level;

                                    telopInfoes_[(int)TELOP_ID.MAX_STAMINA_UP].isDisp = true;
                                    RestartTelopAnim(TELOP_ID.MAX_STAMINA_UP);
                                    ChangeMoveSubStep(21);
                                }
                                else
                                {
                                    ChangeMoveSubStep(23);
                                }
                            }
                        }

			            break;

                    case 21:

                        if (moveSubCount_ >= 30)
                        {
                            int level = msgInfoes_[(int)MSG_ID.STAMINA].level;
                            // The next requirement is looked up from the carried total plus one,
                            // not from the level. The carried total is the previous segment's
                            // target total, because the interpolation ended at ratio 1.
                            int valnext = StaminaData.GetRequiredExperience(msgInfoes_[(int)MSG_ID.STAMINA].totalValue + 1L);
                            int valacq = msgInfoes_[(int)MSG_ID.STAMINA].acquiredValue;
                            long valtotal = msgInfoes_[(int)MSG_ID.STAMINA].totalValue;

                            msgInfoes_[(int)MSG_ID.STAMINA].level = level;
                            msgInfoes_[(int)MSG_ID.STAMINA].valueToNextLevel = valnext;
                            msgInfoes_[(int)MSG_ID.STAMINA].acquiredValue = valacq;
                            msgInfoes_[(int)MSG_ID.STAMINA].totalValue = valtotal;

                            msgInfoes_[(int)MSG_ID.STAMINA].msgLevel = -1;
                            msgInfoes_[(int)MSG_ID.STAMINA].msgValueToNextLevel = -1;
                            msgInfoes_[(int)MSG_ID.STAMINA].msgAcquiredValue = -1;

                            msgInfoes_[(int)MSG_ID.STAMINA].srcLevel = level;
                            msgInfoes_[(int)MSG_ID.STAMINA].srcValueToNextLevel = valnext;
                            msgInfoes_[(int)MSG_ID.STAMINA].srcAcquiredValue = valacq;
                            msgInfoes_[(int)MSG_ID.STAMINA].srcTotalValue = valtotal;
                            if (valacq >= valnext)
                            {
                                msgInfoes_[(int)MSG_ID.STAMINA].dstLevel = level;
                                msgInfoes_[(int)MSG_ID.STAMINA].dstValueToNextLevel = 0;
                                msgInfoes_[(int)MSG_ID.STAMINA].dstAcquiredValue = valacq - valnext;
                                msgInfoes_[(int)MSG_ID.STAMINA].dstTotalValue = valtotal + valnext;
                                msgInfoes_[(int)MSG_ID.STAMINA].isLevelUp = true;
                            }
                            else
                            {
                                msgInfoes_[(int)MSG_ID.STAMINA].dstLevel = level;
                                msgInfoes_[(int)MSG_ID.STAMINA].dstValueToNextLevel = valnext - valacq;
                                msgInfoes_[(int)MSG_ID.STAMINA].dstAcquiredValue = 0;
                                msgInfoes_[(int)MSG_ID.STAMINA].dstTotalValue = valtotal + valacq;
                                msgInfoes_[(int)MSG_ID.STAMINA].isLevelUp = false;
                            }
                            msgInfoes_[(int)MSG_ID.STAMINA].moveRatio = 0.0f;

                            if (valacq <= 0)
                            {
                                // 獲得経験値が無くなったら、次の演出へ
                                ChangeMoveSubStep(23);
                            }
                            else if (valnext <= 0)
                            {
                                // 次のレベルまでの経験値（カンストしてるので）が無くなったら、次の演出へ
                                ChangeMoveSubStep(23);
                            }
                            else
                            {
                                ChangeMoveSubStep(22);
                            }
                        }

                        break;

                    case 22:

                        if (moveSubCount_ >= 30)
                        {
                            ChangeMoveSubStep(20);
                        }

                        break;

		            case 23:

                        // After the final 30-unit pause the timeline enters WaitInput, which makes
                        // IsMoveEnd true and lets the decide button show.
                        if (moveSubCount_ >= 30)
                        {
                            ChangeMoveStep(MoveStep.WaitInput);
                        }

			            break;
                    }

                    break;

                case Mode.Win_Ing:
                    
                    switch (moveSubStep_)
                    { 
		            case 0:

                        // Win_Ing waits 15 units before revealing icons.
                        if (moveSubCount_ >= 15)
                        {
                            ChangeMoveSubStep(1);
                        }

			            break;

                    case 1:

                        int count = ingIconInfoes_.Count;
                        for (int index = 0; index < count; index++)
                        {
                            bool isDispPrev = ingIconInfoes_[index].isDisp;
                            // Icon i appears once the sub-step counter reaches 10 × i, so icon 0
                            // shows on the first frame and icon 3 at 30 units. An icon that was
                            // already shown stays shown.
                            ingIconInfoes_[index].isDisp = (moveSubCount_ >= 10 * index);
                            if (ingIconInfoes_[index].isDisp && !isDispPrev)
                            {
                                SoundManager.Play("SD_ITEM01");
                                // Each newly shown icon plays the item sound once and starts its
                                // pop at 16, which SetupIngredientIconDisp counts down.
                                ingIconInfoes_[index].upCount = 16;
                            }
                        }
                        
                        // The reveal ends 10 units after the last icon's slot. With 5 icons it
                        // ends at 50, and with no icons it ends on the first frame.
                        if (moveSubCount_ >= 10 * count)
                        {
                            ChangeMoveSubStep(2);
                        }

                        break;

                    case 2:

                        if (moveSubCount_ >= 15)
                        {
                            ChangeMoveStep(MoveStep.WaitInput);
                        }

                        break;
                    }

                    break;

                case Mode.Lose_Ing:

                    switch (moveSubStep_)
                    {
                    case 0:

                        // Lose_Ing shows only the DEFEATED telop and then waits 60 units; its
                        // icons were visible from InitMove.
                        if (moveSubCount_ >= 10)
                        {
                            telopInfoes_[(int)TELOP_ID.DEFEATED].isDisp = true;

                            ChangeMoveSubStep(1);
                        }

                        break;

                    case 1:

                        if (moveSubCount_ >= 60)
                        {
                            ChangeMoveStep(MoveStep.WaitInput);
                        }

                        break;
                    }

                    break;

                case Mode.Arena_Battle:
                case Mode.Arena_Final:

                    switch (moveSubStep_)
                    {
                    case 0:

                        // After 10 units the clear sound plays and the first telop is raised.
                        if (moveSubCount_ >= 10)
                        {
                            SoundManager.Play("SD_CLEAR01");

                            if (mode_ == Mode.Arena_Battle)
                            {
                                // Arena_Battle picks WIN or LOSE from the win flag in row 0 of the
                                // battle-point properties. Arena_Final always shows RESULT.
                                if (msgInfoes_[(int)MSG_ID.BTLPOINT].bpProps[(int)BPType.Win] != 0)
                                {
                                    telopInfoes_[(int)TELOP_ID.WIN].isDisp = true;
                                }
                                else
                                {
                                    telopInfoes_[(int)TELOP_ID.LOSE].isDisp = true;
                                }
                            }
                            else if (mode_ == Mode.Arena_Final)
                            {
                                telopInfoes_[(int)TELOP_ID.RESULT].isDisp = true;
                            }
                            ChangeMoveSubStep(1);
                        }

                        break;

                    case 1:

                        // The telop holds for 60 units before the point rows start to appear.
                        if (moveSubCount_ >= 60)
                        {
                            ChangeMoveSubStep(10);
                        }

                        break;

                    case 10:

                        {
                            // One more row is enabled every 10 units, starting with one. Example:
                            // rows 1 to 5 are enabled at 0, 10, 20, 30 and 40 units, and
                            // Arena_Battle moves on when 5 are enabled.
                            int count = 1 + (int)moveSubCount_ / 10;
                            msgInfoes_[(int)MSG_ID.BTLPOINT].bpEnableNum = count;
                            if (mode_ == Mode.Arena_Battle)
                            {
                                if (count >= 5)
                                {
                                    ChangeMoveSubStep(11);
                                }
                            }
                            else if (mode_ == Mode.Arena_Final)
                            {
                                // Arena_Final waits until every battle row plus the total row is
                                // enabled, then pauses before the rank animation.
                                if (count >= DungeonMng.GetInstance().GetBattleNum() + 1)
                                {
                                    ChangeMoveSubStep(12);
                                }
                            }
                        }

                        break;

                    case 11:

                        // Arena_Battle ends 10 units after its last row; it has no rank row.
                        if (moveSubCount_ >= 10)
                        {
                            ChangeMoveStep(MoveStep.WaitInput);
                        }

                        break;

                    case 12:

                        if (moveSubCount_ >= 30)
                        {
                            ChangeMoveSubStep(20);
                        }

                        break;

                    case 20:

                        // The rank row moves over 30 units, like the stamina row.
                        msgInfoes_[(int)MSG_ID.RANK].moveRatio = moveSubCount_ / 30.0f;
                        if (moveSubCount_ >= 30)
                        {
                            msgInfoes_[(int)MSG_ID.RANK].moveRatio = 1.0f;
                            int level;

                            if (msgInfoes_[(int)MSG_ID.RANK].isLevelUp)
                            {
                                SoundManager.Play("SD_LVUP01");
                                // A rank-up moves to the next rank enum value and shows the
                                // RANK_UP telop where the rank name was last drawn.
                                level = msgInfoes_[(int)MSG_ID.RANK].level + 1;

                                msgInfoes_[(int)MSG_ID.RANK].level = level;
                                msgInfoes_[(int)MSG_ID.RANK].msgLevel = -1;
                                msgInfoes_[(int)MSG_ID.RANK].srcLevel = level;
                                msgInfoes_[(int)MSG_ID.RANK].dstLevel = level;

                                telopInfoes_[(int)TELOP_ID.RANK_UP].isDisp = true;
                                RestartTelopAnim(TELOP_ID.RANK_UP);
                                ChangeMoveSubStep(21);
                            }
                            else
                            {
                                ChangeMoveSubStep(23);
                            }
                        }

                        break;

                    case 21:

                        if (moveSubCount_ >= 30)
                        {
                            int level = msgInfoes_[(int)MSG_ID.RANK].level;
                            // At the top rank, to-next becomes int.MaxValue and a further rank-up
                            // cannot be chosen.
                            bool isMax = (level >= ((int)BattleLeagueData.Rank.Emperor));
                            int valnext = 0;
                            int valacq = msgInfoes_[(int)MSG_ID.RANK].acquiredValue;
                            long valtotal = msgInfoes_[(int)MSG_ID.RANK].totalValue;
                            if (isMax)
                            {
                                valnext = int.MaxValue;
                            }
                            else
                            {
                                // The next threshold is found by the enum name of the following
                                // rank, minus the carried total value.
                                valnext = (int)(BattleLeagueData.BattleLeague.BattlePointTNR[((BattleLeagueData.Rank)(level + 1)).ToString()] - valtotal);
                            }

                            msgInfoes_[(int)MSG_ID.RANK].level = level;
                            msgInfoes_[(int)MSG_ID.RANK].valueToNextLevel = valnext;
                            msgInfoes_[(int)MSG_ID.RANK].acquiredValue = valacq;
                            msgInfoes_[(int)MSG_ID.RANK].totalValue = valtotal;

                            msgInfoes_[(int)MSG_ID.RANK].msgLevel = -1;
                            msgInfoes_[(int)MSG_ID.RANK].msgValueToNextLevel = -1;
                            msgInfoes_[(int)MSG_ID.RANK].msgAcquiredValue = -1;

                            msgInfoes_[(int)MSG_ID.RANK].srcLevel = level;
                            msgInfoes_[(int)MSG_ID.RANK].srcValueToNextLevel = valnext;
                            msgInfoes_[(int)MSG_ID.RANK].srcAcquiredValue = valacq;
                            msgInfoes_[(int)MSG_ID.RANK].srcTotalValue = valtotal;
                            if (valacq >= valnext && !isMax)
                            {
                                msgInfoes_[(int)MSG_ID.RANK].dstLevel = level;
                                msgInfoes_[(int)MSG_ID.RANK].dstValueToNextLevel = 0;
                                msgInfoes_[(int)MSG_ID.RANK].dstAcquiredValue = valacq - valnext;
                                msgInfoes_[(int)MSG_ID.RANK].dstTotalValue = valtotal + valnext;
                                msgInfoes_[(int)MSG_ID.RANK].isLevelUp = true;
                            }
                            else
                            {
                                msgInfoes_[(int)MSG_ID.RANK].dstLevel = level;
                                msgInfoes_[(int)MSG_ID.RANK].dstValueToNextLevel = valnext - valacq;
                                msgInfoes_[(int)MSG_ID.RANK].dstAcquiredValue = 0;
                                msgInfoes_[(int)MSG_ID.RANK].dstTotalValue = valtotal + valacq;
                                msgInfoes_[(int)MSG_ID.RANK].isLevelUp = false;
                            }
                            msgInfoes_[(int)MSG_ID.RANK].moveRatio = 0.0f;

                            // The chain stops when points run out or no more are needed; otherwise
                            // it pauses in sub-step 22 and animates again in sub-step 20.
                            if (valacq <= 0)
                            {
                                // 獲得経験値が無くなったら、次の演出へ
                                ChangeMoveSubStep(23);
                            }
                            else if (valnext <= 0)
                            {
                                // 次のレベルまでの獲得データ（カンストしてるので）が無くなったら、次の演出へ
                                ChangeMoveSubStep(23);
                            }
                            else
                            {
                                ChangeMoveSubStep(22);
                            }
                        }

                        break;

                    case 22:

                        if (moveSubCount_ >= 30)
                        {
                            ChangeMoveSubStep(20);
                        }

                        break;

                    case 23:

                        if (moveSubCount_ >= 30)
                        {
                            ChangeMoveStep(MoveStep.WaitInput);
                        }

                        break;
                    }
                    break;
                }
                break;

	        case MoveStep.WaitInput:

		        break;
            }
 
            // The counters are advanced after the switch. So a sub-step entered on this frame
            // already has one frame's worth when it is next checked, not zero. Example: at 30 fps,
            // deltaTime is about 1/30, which adds 2 units per frame.
            float addValue = 60.0f * Time.deltaTime;
            moveCount_ += addValue;
            moveSubCount_ += addValue;
        }
        /// <summary>
        /// Changing the coarse step also resets the sub-step to 0 and clears both counters.
        /// </summary>
        private void ChangeMoveStep(MoveStep moveStep)
        {
            moveStep_ = moveStep;
            moveCount_ = 0.0f;
            moveSubStep_ = 0;
            moveSubCount_ = 0.0f;
        }
        /// <summary>
        /// Only the sub-step counter is cleared; moveCount_ keeps counting from the last
        /// ChangeMoveStep.
        /// </summary>
        private void ChangeMoveSubStep(int moveSubStep)
        {
            moveSubStep_ = moveSubStep;
            moveSubCount_ = 0.0f;
        }
        private void ProcMakableEquipCheck()
        {
            // A one-shot search for the first equipment in the shop's list that the player could
            // make now. Step 1 retries on every Update until the shop ID resolves, then sets step
            // 2.
            switch (makableEquipCheckStep_)
            { 
	        case 0:

                // やること無い

		        break;

	        case 1:

                // The shop ID must be non-empty, present in the shop list, and mapped to a
                // non-null entry; otherwise the step stays at 1.
                if (string.IsNullOrEmpty(shopID_) == false && 
                    ShopData.ShopList.ContainsKey(shopID_) && 
                    ShopData.ShopList[shopID_] != null )
                { 
                    ShopData shopDat = ShopData.ShopList[shopID_];
                    PlayerData mypdat = PlayerMng.GetInstance().MyPlayer;
                    Dictionary<string, int> recipe = new Dictionary<string, int>();
                    foreach (string itemID in shopDat.EquipmentItems)
                    {
                        // Invalid IDs and IDs without loaded data are skipped without stopping the
                        // search.
                        if (EquipmentData.IsValidID(itemID) == false)
                        {
                            continue;
                        }

			            EquipmentItemData equipDat = DataLoader.GetData<EquipmentItemData>(itemID);
                        if (equipDat == null)
                        {
                            continue;
                        }

                        // まず、装備レベルが自分のいずれかのジョブレベルを満たしてるか確認する
                        bool isLevelLimited = false;
                        // Equipment counts as wearable if any job with a positive level
                        // requirement already meets it. A requirement of 0 or less is ignored, so
                        // equipment without any positive requirement is skipped.
                        foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                        {
                            int limit = equipDat.GetLevelReq(job);
                            if (limit > 0)
                            {
                                int level = mypdat != null ? mypdat.GetLevel(job) : 0;
                                if (level >= limit)
                                {
                                    isLevelLimited = true;
                                    break;
                                }
                            }
                        }

                        if (isLevelLimited == false)
                        {
                            continue;
                        }

                        // 次に、自分が入手した素材でレシピを作れるか確認する
                        recipe.Clear();
                        // The recipe list may repeat an ingredient, and each occurrence counts
                        // once. Example: A, A, B gives A = 2 and B = 1.
                        foreach (string ingID in equipDat.Recipe)
                        {
                            if (recipe.ContainsKey(ingID))
                            {
                                recipe[ingID] += 1;
                            }
                            else
                            {
                                recipe.Add(ingID, 1);
                            }
                        }
                        
                        // まず、入手素材にレシピ内の素材が含まれてるか確認する
                        bool isIngPossession = false;
                        // Only equipment that uses at least one ingredient acquired in this battle
                        // can qualify. If nothing was acquired, every item is skipped.
                        if (acqIngItems_.Count > 0)
                        {
                            foreach (KeyValuePair<string, int> data in recipe)
                            {
                                if (acqIngItems_.ContainsKey(data.Key))
                                {
                                    isIngPossession = true;
                                    break;
                                }
                            }
                        }

                        if (isIngPossession == false)
                        {
                            continue;
                        }

                        // 次に、所持素材＆入手素材の合計がレシピを満たしているか確認する
                        bool isRecipeFullfilled = true;
                        // Each ingredient's inventory count plus acquired count must cover the
                        // recipe. Example: needing A = 2 with 1 in inventory and 1 acquired
                        // passes, and the first shortfall rejects the equipment.
                        foreach (KeyValuePair<string, int> data in recipe)
                        {
                            string ingID = data.Key;
                            int recipeNum = data.Value;
                            int invNum = invIngItems_.ContainsKey(ingID) ? invIngItems_[ingID] : 0;
                            int acqNum = acqIngItems_.ContainsKey(ingID) ? acqIngItems_[ingID] : 0;

                            if (invNum + acqNum < recipeNum)
                            {
                                isRecipeFullfilled = false;
                                break;
                            }
                        }
                        
                        if (isRecipeFullfilled == false)
                        {
                            continue;
                        }

                        // The first match in the shop's order wins, and the search stops.
                        makableEquipID_ = itemID;

                        break;
                    }

                    // Marked done even when nothing matched, which leaves makableEquipID_ empty
                    // and keeps the EQUIP title and item hidden.
                    makableEquipCheckStep_ = 2;
                }

		        break;

	        case 2:

                // やること無い

		        break;
            }
        }

        private Vector3 GetSuitableDispPos()
        {
            // The area sits between the navigation bar and the tab bar, so its centre shifts by
            // half their height difference. Example: navi 100 and tab 60 give y = -20.
            Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 tabSize = HomeTab.GetSuitableDispSize();
            return new Vector3(0.0f, (tabSize.y - naviSize.y) * 0.5f, WIN_POS_Z);
        }
        private Vector2 GetSuitableDispSize()
        {
            Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 tabSize = HomeTab.GetSuitableDispSize();
            // The screen size in resolution-ratio units, minus both bar heights, gives the usable
            // area.
            Vector2 resolution = GameConst.GetResolution();
            float resolutionRatio = GameConst.GetResolutionRatio();
            return new Vector2(resolution.x / resolutionRatio, resolution.y / resolutionRatio - (naviSize.y + tabSize.y));
        }

        private void SetupBgDisp()
        {
            if (bg_ == null)
            {
                return;
            }

            // The background shows with isDisp_ alone and updates every frame, whatever the mode.
            bg_.SetDisp(isDisp_);
            bg_.Update();
        }
        private void SetupButtonDisp()
        {
            if (btnInfoes_ == null)
            {
                return;
            }
            for (int index = 0; index < (int)BTN_ID.NUM; index++)
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[index].btnCtrl;
                UIMessageCtrl msgCtrl = btnInfoes_[index].msgCtrl;
                if (btnCtrl == null || msgCtrl == null)
                {
                    continue;
                }

                // A button shows and takes input only if the base flag, its own flag and
                // IsButtonValid all agree.
                bool isDisp = isDisp_ && btnInfoes_[index].isDisp && IsButtonValid((BTN_ID)index);
                bool isOpe = isOperate_ && btnInfoes_[index].isOperate && IsButtonValid((BTN_ID)index);
                // The highlight colour is used while UIMng has this button focused, or while
                // isPress is forced on.
                bool isPress = UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[index].isPress;
 
                btnCtrl.SetEnable(true);
                btnCtrl.SetDisp(isDisp);
                btnCtrl.SetInput(isOpe);
                msgCtrl.SetEnable(true);
                msgCtrl.SetDisp(isDisp);
                if (isDisp)
                {
                    Vector3 pos = GetButtonSuitableDispPos((BTN_ID)index);
                    Vector2 size = GetButtonSuitableDispSize((BTN_ID)index);
                    btnCtrl.SetPos(pos);
                    btnCtrl.SetSize(size);
                    //
                    float ratio = size.y / BTN_MSG_RES_SIZE_Y;
                    Vector3 messagePosition = GetButtonMessageSuitableDispPos((BTN_ID)index);
                    Vector3 messageScale = new Vector3(ratio, ratio, 1.0f);
                    msgCtrl.SetPos(messagePosition);
                    msgCtrl.SetScale(messageScale);
                    msgCtrl.SetColor(isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
                }
            }
        }
        private Vector3 GetButtonSuitableDispPos(BTN_ID id)
        {
            // The button is centred half an item row above the bottom edge of the area.
            Vector2 size = ShopStockItem.GetSuitableDispSize();
            Vector3 pos = new Vector3(baseDispPos_.x, baseDispPos_.y, BTN_POS_Z);
            switch (id)
            { 
            case BTN_ID.DECIDE:
                pos = new Vector3(
                                    baseDispPos_.x, 
                                    baseDispPos_.y + (baseDispSize_.y * -0.5f) + size.y * 0.5f, 
                                    BTN_POS_Z);
                break;
            }
            return pos;
        }
        private Vector2 GetButtonSuitableDispSize(BTN_ID id)
        {
            // The width is 37.5% of screen width in resolution-ratio units. The height is 64
            // adjusted by the resolution and dpi ratios. The id is not used.
            Vector2 screenSize = GameConst.GetResolution();
            float ratio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            return new Vector2(screenSize.x * BTN_DISP_RATIO_X / ratio,
                                            BTN_DISP_SIZE_Y / ratio * dpiRatio);
        }
        private Vector3 GetButtonMessageSuitableDispPos(BTN_ID id)
        {
            Vector3 pos = GetButtonSuitableDispPos(id);
            return new Vector3(pos.x, pos.y, BTN_MSG_POS_Z);
        }
        private bool IsButtonValid(BTN_ID id)
        {
            // The button never appears in Lose_Ing, and in other modes only after the timeline has
            // ended.
            if (mode_ == Mode.Lose_Ing)
            {
                return false;
            }
            if (moveStep_ != MoveStep.WaitInput)
            {
                return false;
            }

            return true;
        }

        private void SetupMessageDisp()
        {
            if (msgInfoes_ == null)
            {
                return;
            }

            // Set when any counter changed against an existing snapshot, or when the number of
            // drawn point rows changed. The count sound then plays once for the frame, not once
            // per row.
            bool isUpPlaySE = false;

            for (int index = 0; index < (int)MSG_ID.NUM; index++)
            {
                UIMessageCtrl msgCtrl = msgInfoes_[index].msgCtrl;
                if (msgCtrl == null)
                {
                    continue;
                }

                // A hidden or invalid row keeps its last text and snapshot untouched, so it
                // redraws only once it is valid again and something differs.
                bool isDisp = isDisp_ && msgInfoes_[index].isDisp && IsMessageValid((MSG_ID)index);

                msgCtrl.SetEnable(true);
                msgCtrl.SetDisp(isDisp);
                if (isDisp)
                {
                    Vector3 pos = GetMessageSuitableDispPos((MSG_ID)index);
                    Vector2 size = GetMessageSuitableDispSize((MSG_ID)index);
                    // The scale is the row height over the 144 reference. Dividing the size by it
                    // gives the canvas in text units, and the canvas height is then fixed at 112.
                    float ratio = size.y / MSG_RES_SIZE_Y;
                    Vector3 scale = new Vector3(ratio, ratio, 1.0f);
                    msgCtrl.SetPos(pos);
                    msgCtrl.SetScale(scale);

                    var font = msgCtrl.GetMessage().GetFont();
                    // サイズ実態はテキストの描画に使うサイズ（0.1倍）、キャンパスはピッチ云々に活躍する（等倍）
                    var canvasSize = size / ratio;
                    canvasSize.y = MSG_DISP_SIZE_Y;
                    
                    Vector2 pitch = g_msgPitch;

                    // 補間移動（現在値は目的値になっているので、元の値を元の値へ持って行くようにしよう）
                    msgInfoes_[index].level = msgInfoes_[index].srcLevel + (int)((msgInfoes_[index].dstLevel - msgInfoes_[index].srcLevel) * msgInfoes_[index].moveRatio);
                    // The (int) cast truncates toward zero. Example: to-next from 30 to 0 at ratio
                    // 0.5 gives 30 + (int)(-15) = 15, and at ratio 1 the value reaches the target
                    // exactly.
                    msgInfoes_[index].valueToNextLevel = msgInfoes_[index].srcValueToNextLevel + (int)((msgInfoes_[index].dstValueToNextLevel - msgInfoes_[index].srcValueToNextLevel) * msgInfoes_[index].moveRatio);
                    msgInfoes_[index].acquiredValue = msgInfoes_[index].srcAcquiredValue + (int)((msgInfoes_[index].dstAcquiredValue - msgInfoes_[index].srcAcquiredValue) * msgInfoes_[index].moveRatio);
                    msgInfoes_[index].totalValue = msgInfoes_[index].srcTotalValue + (long)((msgInfoes_[index].dstTotalValue - msgInfoes_[index].srcTotalValue) * msgInfoes_[index].moveRatio);

                    // 更新中の数値のドローを膨らませるかどうかのフラグを更新
                    if (msgInfoes_[index].level != msgInfoes_[index].msgLevel && msgInfoes_[index].msgLevel >= 0)
                    {
                        msgInfoes_[index].levelUpCount = 16;
                    }
                    // A pop starts only when a value differs from a real snapshot. The -1 set
                    // after InitMove or a level change therefore redraws without popping or
                    // sounding.
                    if (msgInfoes_[index].valueToNextLevel != msgInfoes_[index].msgValueToNextLevel && msgInfoes_[index].msgValueToNextLevel >= 0)
                    {
                        msgInfoes_[index].valueToNextLevelUpCount = 16;
                    }
                    if (msgInfoes_[index].acquiredValue != msgInfoes_[index].msgAcquiredValue && msgInfoes_[index].msgAcquiredValue >= 0)
                    {
                        msgInfoes_[index].acquiredValueUpCount = 16;
                        isUpPlaySE = true;
                    }
                    bool isUp = false;

                    // 膨らみカウンタを減らす
                    float deltaTime = 60.0f * Time.deltaTime;
                    // The counters count down in frame units and stop at 0. While any counter
                    // runs, isUp forces a redraw every frame.
                    if (msgInfoes_[index].levelUpCount > 0)
                    {
                        msgInfoes_[index].levelUpCount -= deltaTime;
                        if (msgInfoes_[index].levelUpCount < 0)
                        { 
                            msgInfoes_[index].levelUpCount = 0.0f;
                        }
                        isUp = true;
                    }
                    if (msgInfoes_[index].valueToNextLevelUpCount > 0)
                    {
                        msgInfoes_[index].valueToNextLevelUpCount -= deltaTime;
                        if (msgInfoes_[index].valueToNextLevelUpCount < 0)
                        { 
                            msgInfoes_[index].valueToNextLevelUpCount = 0.0f;
                        }
                        isUp = true;
                    }
                    if (msgInfoes_[index].acquiredValueUpCount > 0)
                    {
                        msgInfoes_[index].acquiredValueUpCount -= deltaTime;
                        if (msgInfoes_[index].acquiredValueUpCount < 0)
                        { 
                            msgInfoes_[index].acquiredValueUpCount = 0.0f;
                        }
                        isUp = true;
                    }

                    // カウンタから倍率算出
                    float ratioLev = 1.0f;
                    // In every branch these ratios come out as 1.0, so the size tags below stay at
                    // 125 for the level and 100 for the two values.
                    float ratioNex = 1.0f;
                    float ratioAcq = 1.0f;
                    if (msgInfoes_[index].levelUpCount > 0)
                    {
                        if (msgInfoes_[index].levelUpCount >= 8.0f)
                        {
                            ratioLev = 0.0f + 1.0f;
                        }
                        else
                        {
                            ratioLev = 1.0f + (0.0f * msgInfoes_[index].levelUpCount / 8.0f);
                        }
                    }
                    if (msgInfoes_[index].valueToNextLevelUpCount > 0)
                    {
                        if (msgInfoes_[index].valueToNextLevelUpCount >= 8.0f)
                        {
                            ratioNex = 0.0f + 1.0f;
                        }
                        else
                        {
                            ratioNex = 1.0f + (0.0f * msgInfoes_[index].valueToNextLevelUpCount / 8.0f);
                        }
                    }
                    if (msgInfoes_[index].acquiredValueUpCount > 0)
                    {
                        if (msgInfoes_[index].acquiredValueUpCount >= 8.0f)
                        {
                            ratioAcq = 0.0f + 1.0f;
                        }
                        else
                        {
                            ratioAcq = 1.0f + (0.0f * msgInfoes_[index].acquiredValueUpCount / 8.0f);
                        }
                    }

                    switch ((MSG_ID)index)
                    {
                    case MSG_ID.LEVEL:
                    case MSG_ID.STAMINA:

                        // Redraw only on a value change, an active pop, or a new canvas size;
                        // otherwise the glyphs from the last draw stay.
                        if (msgInfoes_[index].IsValueEqualToMessage() == false || isUp || canvasSize != msgInfoes_[index].msgCanvasSize)
                        {
                            StringBuilder builder = new StringBuilder();
                            // Clears the previous glyphs; everything for the row is drawn again
                            // below in one pass.
                            font.ClearDraw();

                            // レベル表示
                            builder.Length = 0;
                            switch ((MSG_ID)index)
                            {
                            case MSG_ID.LEVEL:
                                PlayerData data = PlayerMng.GetInstance().MyPlayer;
                                // The level label takes the current job's display name as preset
                                // 0. If no player exists, an empty name is inserted.
                                parser_.SetPresetText(0, data != null ? TextMng.GetTextObj("MES_Job_" + data.Job.ToString()).GetDispText() : string.Empty);
                                builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Result_Item_JobAndLevel").GetDispText()));
                                break;
                            case MSG_ID.STAMINA:
                                builder.Append(TextMng.GetTextObj("MES_Battle_Result_Item_MaxStamina").GetDispText());
                                break;
                            }
                            if (builder.Length > 0)
                            {
                                string srcStr = builder.ToString();
                                var dstStrSize = font.GetStringDrawSize(srcStr);
                                // Labels are shrunk to fit 45% of the canvas width before they are
                                // measured again for placement.
                                srcStr = TimelineDataHelper.GetSizeReducedString(srcStr, dstStrSize.x, canvasSize.x * 0.45f);
                                dstStrSize = font.GetStringDrawSize(srcStr);
                                // Labels are right-aligned to 5% left of the centre. Example:
                                // canvas width 1000 and text width 300 give x = -50 - 300 = -350.
                                font.DrawString(srcStr, new Vector2(canvasSize.x * -0.05f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f), true);
                            }

                            // レベルの数値
                            builder.Length = 0;
                            builder.Append("<size=");
                            builder.Append(((int)(125.0f * ratioLev)).ToString());
                            builder.Append(">");
                            builder.Append(msgInfoes_[index].level.ToString());
                            builder.Append("</size>");
                            if (builder.Length > 0)
                            {
                                var dstStr = builder.ToString();
                                var dstStrSize = font.GetStringDrawSize(dstStr);
                                dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.35f);
                                dstStrSize = font.GetStringDrawSize(dstStr);
                                // Numbers are right-aligned at 35% of the width, on the same line
                                // as their label.
                                font.DrawString(dstStr, new Vector2(canvasSize.x * 0.35f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f), true);

                                // レベルアップテロップ描画位置
                                Vector2 telopPos = new Vector2(canvasSize.x * 0.35f + dstStrSize.x * -0.5f, canvasSize.y * -0.5f + dstStrSize.y * 1.0f);
                                // The telop anchor is centred over the level number one text
                                // height up, then converted from canvas units with the scale. The
                                // canvas y axis points down, so y is negated.
                                msgInfoes_[index].levelUpTelopPos.x = pos.x + telopPos.x * ratio;
                                msgInfoes_[index].levelUpTelopPos.y = pos.y + -telopPos.y * ratio;
                                msgInfoes_[index].levelUpTelopPos.z = 0.0f;
                            }

                            // 次のレベルまで表示
                            builder.Length = 0;
                            // The second line, smaller at size 75, sits one pitch (40 units) below
                            // the first.
                            builder.Append("<size=75>");
                            switch ((MSG_ID)index)
                            {
                            case MSG_ID.LEVEL:    builder.Append(TextMng.GetTextObj("MES_Battle_Result_Item_ExpToNextLevel").GetDispText());    break;
                            case MSG_ID.STAMINA:  builder.Append(TextMng.GetTextObj("MES_Battle_Result_Item_FloorToNextLevel").GetDispText());  break;
                            }
                            builder.Append("</size>");
                            if (builder.Length > 0)
                            {
                                string srcStr = builder.ToString();
                                var dstStrSize = font.GetStringDrawSize(srcStr);
                                srcStr = TimelineDataHelper.GetSizeReducedString(srcStr, dstStrSize.x, canvasSize.x * 0.45f);
                                dstStrSize = font.GetStringDrawSize(srcStr);
                                font.DrawString(srcStr, new Vector2(canvasSize.x * -0.05f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f + pitch.y * 1.0f), true);
                            }

                            // 必要値表示
                            builder.Length = 0;
                            builder.Append("<size=");
                            builder.Append(((int)(100.0f * ratioNex)).ToString());
                            builder.Append(">");
                            builder.Append(msgInfoes_[index].valueToNextLevel.ToString());
                            builder.Append("</size>");
                            if (builder.Length > 0)
                            {
                                string dstStr = builder.ToString();
                                var dstStrSize = font.GetStringDrawSize(dstStr);
                                dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.35f);
                                dstStrSize = font.GetStringDrawSize(dstStr);
                                font.DrawString(dstStr, new Vector2(canvasSize.x * 0.35f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f + pitch.y * 1.0f), true);
                            }

                            // 獲得で表示
                            builder.Length = 0;
                            switch ((MSG_ID)index)
                            {
                            case MSG_ID.LEVEL:    builder.Append(TextMng.GetTextObj("MES_Battle_Result_Item_AcquiredExp").GetDispText());    break;
                            case MSG_ID.STAMINA:  builder.Append(TextMng.GetTextObj("MES_Battle_Result_Item_AcquiredFloor").GetDispText());    break;
                            }
                            if (builder.Length > 0)
                            {
                                string srcStr = builder.ToString();
                                var dstStrSize = font.GetStringDrawSize(srcStr);
                                srcStr = TimelineDataHelper.GetSizeReducedString(srcStr, dstStrSize.x, canvasSize.x * 0.45f);
                                dstStrSize = font.GetStringDrawSize(srcStr);
                                // The third line sits two pitches (80 units) below the first.
                                font.DrawString(srcStr, new Vector2(canvasSize.x * -0.05f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f + pitch.y * 2.0f), true);
                            }

                            // 獲得の数値表示
                            builder.Length = 0;
                            builder.Append("<size=");
                            builder.Append(((int)(100.0f * ratioAcq)).ToString());
                            builder.Append(">");
                            builder.Append(msgInfoes_[index].acquiredValue.ToString());
                            builder.Append("</size>");
                            if (builder.Length > 0)
                            {
                                string dstStr = builder.ToString();
                                var dstStrSize = font.GetStringDrawSize(dstStr);
                                dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.35f);
                                dstStrSize = font.GetStringDrawSize(dstStr);
                                font.DrawString(dstStr, new Vector2(canvasSize.x * 0.35f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f + pitch.y * 2.0f), true);
                            }

                            // The snapshot and canvas size are stored only after a full draw, so a
                            // skipped frame compares against what is really on screen.
                            msgInfoes_[index].PreserveValueToMessage();
                            msgInfoes_[index].msgCanvasSize = canvasSize;
                        }

                        break;

                    case MSG_ID.BTLPOINT:

                        // Computes the RANK row's animated acquired value here, because the
                        // Arena_Final total row shows that number and it changes while the rank
                        // animates.
                        int acquiredTotal = msgInfoes_[(int)MSG_ID.RANK].srcAcquiredValue + (int)((msgInfoes_[(int)MSG_ID.RANK].dstAcquiredValue - msgInfoes_[(int)MSG_ID.RANK].srcAcquiredValue) * msgInfoes_[(int)MSG_ID.RANK].moveRatio);
                        // In Arena_Final this row also redraws when that animated total differs
                        // from what the RANK row last drew. The RANK row is drawn after this one
                        // in the same frame.
                        if ((mode_ == Mode.Arena_Final ? 
                            (msgInfoes_[index].IsBattlePointEqualToMessage() == false || acquiredTotal != msgInfoes_[(int)MSG_ID.RANK].msgAcquiredValue) : 
                            msgInfoes_[index].IsBattlePointEqualToMessage() == false) || canvasSize != msgInfoes_[index].msgCanvasSize)
                        {
                            StringBuilder builder = new StringBuilder();
                            font.ClearDraw();

                            int bpNum = 0;
                            if (mode_ == Mode.Arena_Battle)
                            {
                                bpNum = 5;  // battle5勝利, orb分, turn分, victory分, total分
                            }
                            else if (mode_ == Mode.Arena_Final)
                            {
                                bpNum = DungeonMng.GetInstance().GetBattleNum() + 1;   // 各戦分, total分
                            }
                            // bpDispNum is recounted on each redraw, so it equals the rows
                            // actually drawn, which can be fewer than the rows enabled.
                            msgInfoes_[index].bpDispNum = 0;
                            for (int bpIndex = 0; bpIndex < bpNum; bpIndex++)
                            {
                                // Rows past the enabled count are skipped; ProcMove raises that
                                // count one row at a time.
                                if (bpIndex >= msgInfoes_[index].bpEnableNum)
                                {
                                    continue;
                                }

                                // Arena_Battle hides the victory row when its property is 0 or
                                // less. Arena_Final hides rows of battles after the current battle
                                // index, but always keeps the total row.
                                if (mode_ == Mode.Arena_Battle)
                                {
                                    // victoryが0の項目は非表示にする
                                    if (bpIndex == 3 && msgInfoes_[index].bpProps[bpIndex] <= 0)
                                    {
                                        continue;
                                    }
                                }
                                else if (mode_ == Mode.Arena_Final)
                                {
                                    if (bpIndex < DungeonMng.GetInstance().GetBattleNum() &&
                                        bpIndex > DungeonMng.GetInstance().GetCurrentBattleIndex())
                                    {
                                        continue;
                                    }
                                }

                                // Row k sits at 0.30 + 1.20k pitches, and the last row is always
                                // at 5.70. Example: row 2 is at 2.70 × 40 = 108 units, and the
                                // total is at 228.
                                float pitchRatio = (bpIndex >= bpNum - 1) ? 5.70f : (0.30f + 1.20f * bpIndex);

                                builder.Length = 0;
                                if (mode_ == Mode.Arena_Battle)
                                {
                                    // The label text key is built from the BPType name of the row,
                                    // with the row's property value, such as the orb count, as
                                    // preset 0.
                                    parser_.SetPresetText(0, msgInfoes_[index].bpProps[bpIndex].ToString());
                                    builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Result_Title_BP_" + ((BPType)bpIndex).ToString()).GetDispText()));
                                }
                                else if (mode_ == Mode.Arena_Final)
                                {
                                    if (bpIndex >= bpNum - 1)
                                    {
                                        builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Result_Title_BP_FinalTotal").GetDispText()));
                                    }
                                    else
                                    {
                                        // Battle rows are labelled with the circled-number text
                                        // for battle 1 + index.
                                        parser_.SetPresetText(0, TextMng.GetTextObj("MES_CircledNumber_" + (1 + bpIndex).ToString()).GetDispText());
                                        builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Result_Title_BP_FinalBattle").GetDispText()));
                                    }
                                }
                                if (builder.Length > 0)
                                {
                                    var dstStr = builder.ToString();
                                    var dstStrSize = font.GetStringDrawSize(dstStr);
                                    dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.48f);
                                    dstStrSize = font.GetStringDrawSize(dstStr);
                                    font.DrawString(dstStr, new Vector2(canvasSize.x * -0.375f, canvasSize.y * -0.5f + pitch.y * pitchRatio), true);
                                }

                                builder.Length = 0;
                                // The Arena_Final total row shows the rank row's animated acquired
                                // value instead of the stored subtotal.
                                if (mode_ == Mode.Arena_Final && bpIndex >= bpNum - 1)
                                {
                                    parser_.SetPresetText(0, acquiredTotal.ToString());
                                }
                                else
                                {
                                    parser_.SetPresetText(0, msgInfoes_[index].bps[bpIndex].ToString());
                                }
                                builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Result_Item_BP").GetDispText()));

                                if (builder.Length > 0)
                                {
                                    var dstStr = builder.ToString();
                                    var dstStrSize = font.GetStringDrawSize(dstStr);
                                    dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.24f);
                                    dstStrSize = font.GetStringDrawSize(dstStr);
                                    font.DrawString(dstStr, new Vector2(canvasSize.x * 0.375f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f + pitch.y * pitchRatio), true);
                                }

                                // Counted only for rows that were actually drawn.
                                ++msgInfoes_[index].bpDispNum;
                            }

                            // A change in the drawn row count plays the count sound, except on the
                            // first draw after InitMove, when the snapshot is -1.
                            if (msgInfoes_[index].bpDispNum != msgInfoes_[index].msgBpDispNum &&
                                msgInfoes_[index].msgBpDispNum >= 0)
                            {
                                isUpPlaySE = true;
                            }

                            // Both the list snapshot and the canvas size are kept so that the next
                            // frame can skip the redraw.
                            msgInfoes_[index].PreserveBattlePointToMessage();
                            msgInfoes_[index].msgCanvasSize = canvasSize;
                        }

                        break;

                    case MSG_ID.RANK:

                        if (msgInfoes_[index].IsValueEqualToMessage() == false ||
                            msgInfoes_[index].IsBattlePointEqualToMessage() == false || 
                            canvasSize != msgInfoes_[index].msgCanvasSize)
                        {
                            StringBuilder builder = new StringBuilder();
                            font.ClearDraw();

                            msgInfoes_[index].bpDispNum = 0;
                            // The rank block is drawn only while enabled; InitMove enables it from
                            // the start in Arena_Final.
                            if (msgInfoes_[index].bpEnableNum > 0)
                            {
                                // At the top rank the line showing points needed for the next rank
                                // is left out.
                                bool isMax = (msgInfoes_[index].level >= ((int)BattleLeagueData.Rank.Emperor));

                                // 「ランク」
                                builder.Length = 0;
                                builder.Append(TextMng.GetTextObj("MES_Prop_BattleLeagueRank").GetDispText());
                                if (builder.Length > 0)
                                {
                                    string src = builder.ToString();
                                    var srcSize = font.GetStringDrawSize(src);
                                    src = TimelineDataHelper.GetSizeReducedString(src, srcSize.x, canvasSize.x * 0.345f);
                                    font.DrawString(src, new Vector2(canvasSize.x * -0.375f, canvasSize.y * -0.5f + pitch.y * 0.3f), true);
                                }

                                builder.Length = 0;
                                builder.Append("<size=125>");
                                // The rank name comes from the text key built from the rank enum
                                // name.
                                builder.Append(TextMng.GetTextObj("MES_Rank_" + ((BattleLeagueData.Rank)msgInfoes_[index].level).ToString()).GetDispText());
                                builder.Append("</size>");
                                if (builder.Length > 0)
                                {
                                    var dstStr = builder.ToString();
                                    var dstStrSize = font.GetStringDrawSize(dstStr);
                                    dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.375f);
                                    dstStrSize = font.GetStringDrawSize(dstStr);
                                    font.DrawString(dstStr, new Vector2(canvasSize.x * 0.375f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f + pitch.y * 0.3f), true);

                                    // レベルアップテロップ描画位置
                                    Vector2 telopPos = new Vector2(canvasSize.x * 0.375f + dstStrSize.x * -0.5f, canvasSize.y * -0.5f + pitch.y * 0.3f + dstStrSize.y * 1.0f);
                                    // Anchor for the RANK_UP telop, centred above the rank name
                                    // and converted the same way as for the level row.
                                    msgInfoes_[index].levelUpTelopPos.x = pos.x + telopPos.x * ratio;
                                    msgInfoes_[index].levelUpTelopPos.y = pos.y + -telopPos.y * ratio;
                                    msgInfoes_[index].levelUpTelopPos.z = 0.0f;
                                }

                                if (isMax == false)
                                {
                                    builder.Length = 0;
                                    builder.Append("<size=75>");
                                    builder.Append(TextMng.GetTextObj("MES_Battle_Result_Item_BPToNextRank").GetDispText());
                                    builder.Append("</size>");
                                    if (builder.Length > 0)
                                    {
                                        string dstStr = builder.ToString();
                                        var dstStrSize = font.GetStringDrawSize(dstStr);
                                        dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.48f);
                                        font.DrawString(dstStr, new Vector2(canvasSize.x * -0.375f, canvasSize.y * -0.5f + pitch.y * 1.65f), true);
                                    }

                                    builder.Length = 0;
                                    // The points still needed, as interpolated by the animation.
                                    parser_.SetPresetText(0, msgInfoes_[index].valueToNextLevel.ToString());
                                    builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Result_Item_BP").GetDispText()));
                                    if (builder.Length > 0)
                                    {
                                        string dstStr = builder.ToString();
                                        var dstStrSize = font.GetStringDrawSize(dstStr);
                                        dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.24f);
                                        dstStrSize = font.GetStringDrawSize(dstStr);
                                        font.DrawString(dstStr, new Vector2(canvasSize.x * 0.375f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f + pitch.y * 1.65f), true);
                                    }
                                }

                                builder.Length = 0;
                                builder.Append(TextMng.GetTextObj("MES_Battle_Result_Item_ThisWeekTotalBP").GetDispText());
                                if (builder.Length > 0)
                                {
                                    string dstStr = builder.ToString();
                                    var dstStrSize = font.GetStringDrawSize(dstStr);
                                    dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.53f);
                                    font.DrawString(dstStr, new Vector2(canvasSize.x * -0.425f, canvasSize.y * -0.5f + pitch.y * 5.70f), true);
                                }

                                builder.Length = 0;
                                // This week's total as interpolated. It is drawn at the same
                                // 5.70-pitch line as the battle-point total row.
                                parser_.SetPresetText(0, msgInfoes_[index].totalValue.ToString());
                                builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Result_Item_BP").GetDispText()));
                                if (builder.Length > 0)
                                {
                                    string dstStr = builder.ToString();
                                    var dstStrSize = font.GetStringDrawSize(dstStr);
                                    dstStr = TimelineDataHelper.GetSizeReducedString(dstStr, dstStrSize.x, canvasSize.x * 0.24f);
                                    dstStrSize = font.GetStringDrawSize(dstStr);
                                    font.DrawString(dstStr, new Vector2(canvasSize.x * 0.375f + dstStrSize.x * -1.0f, canvasSize.y * -0.5f + pitch.y * 5.70f), true);
                                }
                            
                                msgInfoes_[index].bpDispNum += 1;
                            }

                            // Both snapshots are refreshed, because this row redraws when either
                            // its values or its battle-point lists change.
                            msgInfoes_[index].PreserveValueToMessage();
                            msgInfoes_[index].PreserveBattlePointToMessage();
                            msgInfoes_[index].msgCanvasSize = canvasSize;
                        }
                        break;
                    }
                }
            }
            if (isUpPlaySE)
            {
                // Played once per frame at most, through PlaySolo, even if several rows changed.
                SoundManager.PlaySolo("count01");
            }
        }
        private Vector3 GetMessageSuitableDispPos(MSG_ID id)
        {
            // LEVEL and BTLPOINT share the top slot, at 23.5% above the centre; that works because
            // they are never valid in the same mode. STAMINA sits at 6.5% above and RANK at 14.1%
            // below.
            Vector3 pos = new Vector3(baseDispPos_.x, baseDispPos_.y, MSG_POS_Z);
            switch (id)
            {
            case MSG_ID.LEVEL:
            case MSG_ID.BTLPOINT:
                pos.y = baseDispPos_.y + baseDispSize_.y * 0.235f;
                break;
            case MSG_ID.STAMINA:
                pos.y = baseDispPos_.y + baseDispSize_.y * 0.065f;
                break;
            case MSG_ID.RANK:
                pos.y = baseDispPos_.y + baseDispSize_.y * -0.141f;
                break;
            }
            return pos;
        }
        private Vector2 GetMessageSuitableDispSize(MSG_ID id)
        {
            // Every row is 70% of the area's width and 15% of its height, whatever the id.
            var size = GetSuitableDispSize();
            return new Vector2(size.x * 0.7f, size.y * 0.15f);
        }
        private bool IsMessageValid(MSG_ID id)
        {
            // Level and stamina rows belong to the Exp modes, battle points to both arena modes,
            // and the rank row to Arena_Final alone.
            switch (id)
            { 
	        case MSG_ID.LEVEL:
	        case MSG_ID.STAMINA:
                if (mode_ == Mode.Win_Exp || 
                    mode_ == Mode.Lose_Exp)
                { 
                    return true;
                }
		        break;
            case MSG_ID.BTLPOINT:
                if (mode_ == Mode.Arena_Battle || 
                    mode_ == Mode.Arena_Final)
                { 
                    return true;
                }
		        break;
            case MSG_ID.RANK:
                if (mode_ == Mode.Arena_Final)
                { 
                    return true;
                }
		        break;
            }

            return false;
        }
        private void SetupTelopDisp()
        {
            if (telopInfoes_ == null)
            {
                return;
            }

            for (int index = 0; index < (int)TELOP_ID.NUM; index++)
            {
                UISpriteCtrl sprCtrl = telopInfoes_[index].sprCtrl;
                if (sprCtrl == null)
                {
                    continue;
                }

                // A telop shows only when the base flag, the timeline's request and the mode and
                // step check all agree.
                bool isDisp = isDisp_ && telopInfoes_[index].isDisp && IsTelopValid((TELOP_ID)index);

                sprCtrl.SetEnable(true);
                sprCtrl.SetDisp(isDisp);
                if (isDisp)
                {
                    Vector3 pos = GetTelopSuitableDispPos((TELOP_ID)index);
                    Vector3 scale = GetTelopSuitableDispScale((TELOP_ID)index);
                    sprCtrl.SetPos(pos);
                    sprCtrl.SetScale(scale);
                    if (sprCtrl.GetSprite() != null)
                    {
                        // Since auto-tick is off, each displayed frame advances the animation by
                        // exactly 1, whatever the frame time.
                        sprCtrl.GetSprite().TickAnim(1.0f, false);
                    }
                }
            }
        }
        private Vector3 GetTelopSuitableDispPos(TELOP_ID id)
        {
            // Headline telops sit 42.5% of the area height above its centre. DEFEATED sits half an
            // item row below the top edge. Level, stamina and rank-up telops follow the anchors
            // saved while drawing the messages.
            Vector3 pos = new Vector3(baseDispPos_.x, baseDispPos_.y, TELOP_POS_Z);
            switch (id)
            {
	        case TELOP_ID.CLEAR:
            case TELOP_ID.WIN:
            case TELOP_ID.LOSE:
            case TELOP_ID.RESULT:
                pos.y = baseDispPos_.y + (baseDispSize_.y * 0.425f);
		        break;

	        case TELOP_ID.DEFEATED:
                {
                    Vector2 size = ShopStockItem.GetSuitableDispSize();
                    pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + size.y * -0.5f;
                }
		        break;
                
	        case TELOP_ID.LEVEL_UP:
                if (msgInfoes_ != null)
                {
                    // These anchors are the ones SetupMessageDisp stored earlier in the same
                    // Update, so the telop follows the drawn number.
                    pos.x = msgInfoes_[(int)MSG_ID.LEVEL].levelUpTelopPos.x;
                    pos.y = msgInfoes_[(int)MSG_ID.LEVEL].levelUpTelopPos.y;
                }
		        break;
	        
	        case TELOP_ID.MAX_STAMINA_UP:
                if (msgInfoes_ != null)
                {
                    pos.x = msgInfoes_[(int)MSG_ID.STAMINA].levelUpTelopPos.x;
                    pos.y = msgInfoes_[(int)MSG_ID.STAMINA].levelUpTelopPos.y;
                }
		        break;

            case TELOP_ID.RANK_UP:
                if (msgInfoes_ != null)
                {
                    pos.x = msgInfoes_[(int)MSG_ID.RANK].levelUpTelopPos.x;
                    pos.y = msgInfoes_[(int)MSG_ID.RANK].levelUpTelopPos.y;
                }
                break;
            }

            return pos;
        }
        private Vector2 GetTelopSuitableDispSize(TELOP_ID id)
        {
            // 解像度比の逆数を乗算することで解像度（=2048x-）を無視して指定したサイズにする。
            // dpi=160基本で1024x-に補正することで、dpiが変動しても同じサイズに見えるようにする。
            float resolutionRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            Vector2 size = new Vector2(TELOP_DISP_SIZE_X / resolutionRatio * dpiRatio,
                                                TELOP_DISP_SIZE_Y / resolutionRatio * dpiRatio);
            // A further factor for physical screen size, applied on top of the resolution and dpi
            // correction.
            size *= GameConst.scaleByScreenInch;

            return size;
        }
        private Vector3 GetTelopSuitableDispScale(TELOP_ID id)
        {
            Vector2 size = GetTelopSuitableDispSize(id);
            // The sprite scale is the target size over the 128 resource size, so the same telop
            // art fits any screen.
            return new Vector3(size.x / TELOP_RES_SIZE_X, size.y / TELOP_RES_SIZE_Y, 1.0f);
        }
        private bool IsTelopValid(TELOP_ID id)
        {
            // No telop is valid before Play, which keeps them hidden while Idle. WIN and LOSE are
            // valid in Arena_Battle and also in Lose_Exp, whose timeline raises LOSE.
            switch(id)
            {
            case TELOP_ID.CLEAR:
                if (mode_ == Mode.Win_Exp ||
                    mode_ == Mode.Lose_Exp)
                {
                    if (moveStep_ >= MoveStep.Play) { return true; }
                }
                break;
            case TELOP_ID.DEFEATED:
                if (mode_ == Mode.Lose_Ing)
                {
                    if (moveStep_ >= MoveStep.Play) { return true; }
                }
                break;
            case TELOP_ID.LEVEL_UP:
            case TELOP_ID.MAX_STAMINA_UP:
                if (mode_ == Mode.Win_Exp ||
                    mode_ == Mode.Lose_Exp)
                {
                    if (moveStep_ >= MoveStep.Play) { return true; }
                }
                break;
            case TELOP_ID.WIN:
            case TELOP_ID.LOSE:
                if (mode_ == Mode.Arena_Battle ||
                    mode_ == Mode.Lose_Exp)
                {
                    if (moveStep_ >= MoveStep.Play) { return true; }
                }
                break;
            case TELOP_ID.RESULT:
            case TELOP_ID.RANK_UP:
                if (mode_ == Mode.Arena_Final)
                {
                    if (moveStep_ >= MoveStep.Play) { return true; }
                }
                break;
            }
            return false;
        }
        private void RestartTelopAnim(TELOP_ID id)
        {
            if (telopInfoes_ == null)
            {
                return;
            }
            
            // Only restarts the animation; whether the telop shows is still decided by its flag
            // and IsTelopValid.
            if (telopInfoes_[(int)id].sprCtrl != null && telopInfoes_[(int)id].sprCtrl.GetSprite() != null)
            {
                telopInfoes_[(int)id].sprCtrl.GetSprite().RestartAnim();
            }        
        }

        private void SetupTitleDisp()
        {
            if (titles_ == null)
            { 
                return;
            }

            for(int index = 0; index < (int)TITLE_ID.NUM; index++)
            {
                ShopStockTitle title = titles_[index];
                if (title == null)
                {
                    continue;
                }

                // Titles show and take input only when valid. Unlike items, their position and
                // size are set every frame even while hidden.
                bool isDisp = isDisp_ && IsTitleValid((TITLE_ID)index);
                bool isOpe = isOperate_ && IsTitleValid((TITLE_ID)index);
                title.SetDisp(isDisp);
                title.SetOperate(isOpe);

                Vector3 titlePos = GetTitleSuitableDispPos((TITLE_ID)index);
                Vector2 titleSize = GetTitleSuitableDispSize((TITLE_ID)index);
                title.SetDispPos(titlePos);
                title.SetDispSize(titleSize);
                title.SetDispRangeZ(TITLE_RANGE_Z);

                title.Update();
            }
        }
        private Vector3 GetTitleSuitableDispPos(TITLE_ID id)
        {
            Vector2 titleSize = ShopStockTitle.GetSuitableDispSize();
            Vector2 itemSize = ShopStockItem.GetSuitableDispSize();

            // Example: the ACQUIRED_ING title's centre is half a title below the top edge. In
            // Lose_Ing it is one item row lower, matching the ING row and the icons.
            Vector3 pos = new Vector3(baseDispPos_.x, baseDispPos_.y, TITLE_POS_Z);
            switch (id)
            { 
            case TITLE_ID.ACQUIRED_EXP:
                pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -0.5f) + itemSize.y * -1.0f;
                break;
            case TITLE_ID.ACQUIRED_ING:
                if (mode_ == Mode.Lose_Ing)
                {
                    pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -0.5f) + itemSize.y * -1.0f;
                }
                else
                {
                    pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -0.5f);
                }
                break;
            case TITLE_ID.MAKABLE_EQUIP:
                // The MAKABLE_EQUIP title sits below three item rows and one earlier title, just
                // above the EQUIP row.
                pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -1.5f) + itemSize.y * -3.0f;
                break;
            }
            return pos;
        }
        private Vector2 GetTitleSuitableDispSize(TITLE_ID id)
        { 
            return ShopStockTitle.GetSuitableDispSize();
        }
        private bool IsTitleValid(TITLE_ID id)
        {
            switch (id)
            {
	        // This case returns false in every mode.
	        case TITLE_ID.ACQUIRED_EXP:
                break;
	        case TITLE_ID.ACQUIRED_ING:
                if (mode_ == Mode.Win_Ing ||
                    mode_ == Mode.Lose_Ing)
                {
                    return true;
                }
		        break;
	        // Shown only in Win_Ing, after the timeline has ended, once the makable search found
	        // an equipment ID.
	        case TITLE_ID.MAKABLE_EQUIP:
                if (mode_ == Mode.Win_Ing)
                {
                    if (moveStep_ >= MoveStep.WaitInput)
                    {
                        if (string.IsNullOrEmpty(makableEquipID_) == false)
                        { 
                            return true; 
                        }
                    }
                }
		        break;
            }
            return false;
        }

        private void SetupItemDisp()
        {
            if (items_ == null)
            {
                return;
            }

            for (int index = 0; index < (int)ITEM_ID.NUM; index++)
            {
                ShopStockItem item = items_[index];
                if (item == null)
                {
                    continue;
                }

                // Items take layout only while shown, but Update runs for every slot so that
                // icon-button state is still polled.
                bool isDisp = isDisp_ && IsItemValid((ITEM_ID)index);
                bool isOpe = isOperate_ && IsItemValid((ITEM_ID)index);
                item.SetDisp(isDisp);
                item.SetOperate(isOpe);
                if (isDisp)
                {
                    Vector3 itemPos = GetItemSuitableDispPos((ITEM_ID)index);
                    Vector2 itemSize = GetItemSuitableDispSize((ITEM_ID)index);
                    item.SetDispPos(itemPos);
                    item.SetDispSize(itemSize);
                    item.SetDispRangeZ(ITEM_RANGE_Z);
                    if (index == (int)ITEM_ID.EQUIP)
                    {
                        // The EQUIP row shows the search result and picks it up as soon as the
                        // search completes.
                        item.SetItemID(makableEquipID_);
                    }
                }
                item.Update();
                // The press is moved into this class's latch and the item's own button is reset,
                // so one press is reported once.
                if (item.IsIconButtonDecide())
                {
                    item.ResetIconButton();
                    isIconButtonDecide_ = true;
                    resultItemID_ = item.GetItemID();
                }
            }
        }
        private Vector3 GetItemSuitableDispPos(ITEM_ID id)
        {
            Vector2 titleSize = ShopStockTitle.GetSuitableDispSize();
            Vector2 itemSize = ShopStockItem.GetSuitableDispSize();

            // Rows stack down from the top edge. Example: ING sits half an item row below the
            // first title, or one row lower in Lose_Ing, and EQUIP sits below two titles and 3.5
            // rows.
            Vector3 pos = new Vector3(baseDispPos_.x, baseDispPos_.y, ITEM_POS_Z);
            switch (id)
            {
	        case ITEM_ID.LEVEL:
                pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -1.0f) + itemSize.y * -1.5f;
		        break;
	        case ITEM_ID.STAMINA:
                pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -1.0f) + itemSize.y * -2.5f;
		        break;
	        case ITEM_ID.ING:
                if (mode_ == Mode.Lose_Ing)
                {
                    pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -1.0f) + itemSize.y * -1.5f;
                }
                else
                {
                    pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -1.0f) + itemSize.y * -0.5f;
                }
		        break;
	        case ITEM_ID.EQUIP:
                pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -2.0f) + (itemSize.y * -3.5f);
                break;
            }
            return pos;
        }
        private Vector2 GetItemSuitableDispSize(ITEM_ID id)
        {
            return ShopStockItem.GetSuitableDispSize();
        }
        private bool IsItemValid(ITEM_ID id)
        {
            switch (id)
            {
	        case ITEM_ID.LEVEL:
                break;
	        case ITEM_ID.STAMINA:
                break;
	        // The "none" row appears in the Ing modes only when nothing was acquired, taking the
	        // place of the icon grid.
	        case ITEM_ID.ING:
                if (mode_ == Mode.Win_Ing ||
                    mode_ == Mode.Lose_Ing)
                {
                    // 入手素材が無い場合のみ
                    if (acqIngItems_.Count <= 0) 
                    {
                        return true;
                    }
                }
		        break;
	        case ITEM_ID.EQUIP:
                if (mode_ == Mode.Win_Ing)
                {
                    if (moveStep_ >= MoveStep.WaitInput)
                    {
                        if (string.IsNullOrEmpty(makableEquipID_) == false)
                        {
                            return true;
                        }
                    }
                }
		        break;
            }
            return false;
        }

        private void SetupAvatarDisp()
        {
            if (avatarInfoes_ == null)
            {
                return;
            }

            // Avatars are placed only while shown but updated every frame, so their animation
            // keeps running while hidden.
            for (int index = avatarInfoes_.Count, i = 0; i < index; i++)
            {
                AvatarModel model = avatarInfoes_[i].model;
                if (model == null)
                {
                    continue;
                }

                bool isDisp = isDisp_ && avatarInfoes_[i].isDisp && IsAvatarValid(i);

                model.SetDisp(isDisp);
                if (isDisp)
                {
                    Vector3 pos = GetAvatarSuitableDispPos(i);

                    model.SetPos(pos);
                    // Each avatar faces left at the fixed half scale.
                    model.SetDir(new Vector2(-1.0f, 0.0f));

                    model.SetScale(new Vector3(AVATAR_SCALE_STD, AVATAR_SCALE_STD, 1.0f));
                }

                model.Update();
            }
        }
        /// <summary>
        /// Rebuilds the party from the player manager, one avatar per party player, destroying any
        /// earlier ones first.
        /// </summary>
        private void CreateAvatar()
        {
            if (avatarInfoes_ == null)
            {
                return;
            }

            DestroyAvatar();

            int avatarNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
            for (int avatarIndex = 0; avatarIndex < avatarNum; avatarIndex++)
            {
                AvatarInfo avatarInfo = new AvatarInfo(true);

                PlayerData data = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(avatarIndex);
                AvatarModel avatar = new AvatarModel(data, null, 0);
                solritor.Debug.Assert(avatar != null);
                if (base_ != null && avatar.GetGameObject() != null)
                {
                    // Parented under the root so the avatar moves and is destroyed with it.
                    avatar.GetGameObject().transform.parent = base_.transform;
                }

                avatar.SetFaceData(data.FaceData);
                avatar.StartAnim(BattleModel.AnimType.BattleWait);
                // Each avatar's idle animation is advanced by a random whole count from 0 to 59,
                // so party members start at different frames.
                avatar.GetSprite().TickAnim(Random.Range(0, ING_ICON_DISP_MAX), false);

                avatarInfo.model = avatar;

                avatarInfoes_.Add(avatarInfo);
            }
        }
        private void DestroyAvatar()
        {
            if (avatarInfoes_ == null)
            {
                return;
            }

            // Always removes the first element until the list is empty, calling PreDestroy on each
            // model.
            while (avatarInfoes_.Count > 0)
            {
                if (avatarInfoes_[0].model != null)
                {
                    avatarInfoes_[0].model.PreDestroy();
                    avatarInfoes_[0].model = null;
                }
                avatarInfoes_.RemoveAt(0);
            }
            solritor.Debug.Assert(avatarInfoes_.Count <= 0);
        }
        private Vector3 GetAvatarSuitableDispPos(int index)
        {
            Vector2 itemSize = ShopStockItem.GetSuitableDispSize();
            float ofsRatioX, ofsRatioY;
            GetAvatarOffsetRatio(index, avatarInfoes_ != null ? avatarInfoes_.Count : 0, out ofsRatioX, out ofsRatioY);

            Vector3 pos;
            pos.x = baseDispPos_.x + (itemSize.x * ofsRatioX);
            // Avatars stand just above the bottom edge: 1.0625 item rows up from it, spread across
            // the row by the offset ratio.
            pos.y = baseDispPos_.y + (baseDispSize_.y * -0.5f) + (itemSize.y * (1.0f + ofsRatioY));
            pos.z = AVATAR_POS_Z;
            return pos;
        }
        private bool IsAvatarValid(int index)
        {
            if (avatarInfoes_ == null)
            {
                return false;
            }
            if (index < 0 || index >= avatarInfoes_.Count)
            {
                return false;
            }

            // Avatars show in Win_Exp, Lose_Exp and Arena_Battle only.
            if (mode_ == Mode.Win_Exp || 
                mode_ == Mode.Lose_Exp || 
                mode_ == Mode.Arena_Battle)
            {
                return true;
            }

            return false;
        }
        private bool GetAvatarOffsetRatio(int index, int totalNum, out float ofsRatioX, out float ofsRatioY)
        {
            // Avatars are centred in steps of 0.2 item widths. Example: 2 avatars at -0.1 and
            // +0.1, 3 at -0.2, 0 and +0.2. With 4 or more the offset is 0.2 × (index - 1.5), so a
            // fifth avatar lands further right.
            if (totalNum <= 1)
            {
                ofsRatioX = 0.0f;
            }
            else if (totalNum <= 2)
            {
                ofsRatioX = 0.2f * ( index - 0.5f);
            }
            else if (totalNum <= 3)
            {
                ofsRatioX = 0.2f * (index - 1.0f);
            }
            else
            {
                ofsRatioX = 0.2f * (index - 1.5f);
            }
            ofsRatioY = 0.0625f;
            return true;
        }

        private void SetupIngredientIconDisp()
        {
            if (ingIconInfoes_ == null)
            {
                return;
            }

            for (int index = ingIconInfoes_.Count, i = 0; i < index; i++)
            {
                ShopStockItemIcon icon = ingIconInfoes_[i].icon;
                if (icon == null)
                {
                    continue;
                }

                // Icons take input whenever they are valid. Only drawing depends on the reveal
                // flag, so the input check does not depend on whether the icon has been revealed.
                bool isDisp = isDisp_ && ingIconInfoes_[i].isDisp && IsIngredientIconValid(i);
                bool isOpe = isOperate_ && IsIngredientIconValid(i);
                icon.SetDisp(isDisp);
                icon.SetOperate(isOpe);
                if (isDisp)
                {
                    if (ingIconInfoes_[i].upCount > 0)
                    {
                        // The pop counts down in frame units while the icon is shown and stops at
                        // 0.
                        ingIconInfoes_[i].upCount -= 60.0f * Time.deltaTime;
                        if (ingIconInfoes_[i].upCount < 0)
                        { 
                            ingIconInfoes_[i].upCount = 0.0f;
                        }
                    }

                    float ratio = 1.0f;
                    if (ingIconInfoes_[i].upCount > 0)
                    {
                        // Example: upCount 8 gives a scale of 1 + 0.75 × 8 / 16 = 1.375.
                        ratio += ((ING_ICON_UP_ADD_SCALE * ingIconInfoes_[i].upCount) / (float)ING_ICON_UP_TIME);
                    }

                    Vector3 pos = GetIngredientIconSuitableDispPos(i);
                    Vector2 size = GetIngredientIconSuitableDispSize(i) * ratio;
                    icon.SetPos(pos);
                    icon.SetSize(size);
                    // The button area follows the drawn size, so the touch area grows with the
                    // pop.
                    icon.SetButtonPos(pos);
                    icon.SetButtonSize(size);
                }
                icon.Update();
                // An icon press is latched like the EQUIP row's and records this icon's item ID.
                if (icon.IsButtonDecide())
                {
                    icon.ResetButton();
                    isIconButtonDecide_ = true;
                    resultItemID_ = icon.GetItemID();
                }
            }
        }
        private void CreateIngredientIcon()
        {
            if (ingIconInfoes_ == null)
            {
                return;
            }

            // Earlier icons are removed, so calling InitMove twice does not stack icons.
            DestroyIngredientIcon();

            foreach (string itemID in BattleAcquisitionData.Acquisition.IngredientItems)
            {
                // Empty IDs are skipped, and repeated IDs each get their own icon.
                if (string.IsNullOrEmpty(itemID) == false)
                {
                    IconInfo iconInfo = new IconInfo(false);

                    ShopStockItemIcon icon = new ShopStockItemIcon(base_);
                    solritor.Debug.Assert(icon != null);
                    icon.SetItemID(itemID);
                    icon.SetButtonUse(true);

                    // Only Lose_Ing shows icons at once; Win_Ing leaves them for ProcMove to
                    // reveal.
                    iconInfo.isDisp = (mode_ == Mode.Lose_Ing);
                    iconInfo.icon = icon;
                    
                    ingIconInfoes_.Add(iconInfo);
                }
                // Checked after each entry, so creation stops right after the 60th icon.
                if (ingIconInfoes_.Count >= ING_ICON_DISP_MAX)
                {
                    break;
                }
            }
        }
        private void DestroyIngredientIcon()
        {
            if (ingIconInfoes_ == null)
            {
                return;
            }

            while (ingIconInfoes_.Count > 0)
            {
                if (ingIconInfoes_[0].icon != null)
                {
                    ingIconInfoes_[0].icon.PreDestroy();
                    ingIconInfoes_[0].icon = null;
                }
                ingIconInfoes_.RemoveAt(0);
            }
            solritor.Debug.Assert(ingIconInfoes_.Count <= 0);
        }
        private Vector3 GetIngredientIconSuitableDispPos(int index)
        {
            Vector2 titleSize = ShopStockTitle.GetSuitableDispSize();
            Vector2 itemSize = ShopStockItem.GetSuitableDispSize();
            float ofsRatioX, ofsRatioY;
            GetIngredientIconOffsetRatio(index, ingIconInfoes_ != null ? ingIconInfoes_.Count : 0, out ofsRatioX, out ofsRatioY);

            Vector3 pos;
            pos.x = baseDispPos_.x + (itemSize.x * ofsRatioX);
            if (mode_ == Mode.Lose_Ing)
            {
                // The grid starts below the ingredients title, and one item row lower in Lose_Ing.
                pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -1.0f) + itemSize.y * -(1.0f + ofsRatioY);
            }
            else
            {
                pos.y = baseDispPos_.y + (baseDispSize_.y * 0.50f) + (titleSize.y * -1.0f) + itemSize.y * -ofsRatioY;
            }
            pos.z = ING_ICON_POS_Z;
            return pos;
        }
        private Vector2 GetIngredientIconSuitableDispSize(int index)
        {
            Vector2 itemSize = ShopStockItem.GetSuitableDispSize();
            float sizeRatioX, sizeRatioY;
            GetIngredientIconSizeRatio(index, ingIconInfoes_ != null ? ingIconInfoes_.Count : 0, out sizeRatioX, out sizeRatioY);

            Vector2 size;
            // Both sides come from the item row height, so icons are square.
            size.x = itemSize.y * sizeRatioX;
            size.y = itemSize.y * sizeRatioY;
            return size;
        }
        private bool IsIngredientIconValid(int index)
        {
            if (ingIconInfoes_ == null)
            {
                return false;
            }
            if (index < 0 || index >= ingIconInfoes_.Count)
            {
                return false;
            }

            // Icons are valid only in the Ing modes and only for an index inside the list.
            if (mode_ == Mode.Win_Ing ||
                mode_ == Mode.Lose_Ing)
            {
                return true;
            }

            return false;
        }
        private bool GetIngredientIconOffsetRatio(int index, int totalNum, out float ofsRatioX, out float ofsRatioY)
        {
            // The grid gets denser with more icons: up to 15 use 5 columns, up to 24 use 6, up to
            // 40 use 8, and more use 10. Index / 5 is integer division. Example: index 7 of 12 is
            // column 2 and row 1, giving x = 0 and y = 1.5 item rows down.
            if (totalNum <= 15)            // 3x5
            {
                ofsRatioX = 0.2f * ((index % 5) - 2.0f);
                ofsRatioY = 0.5f + 1.0f * (index / 5);
            }
            else if (totalNum <= 24)        // 4x6
            {
                ofsRatioX = 0.166f * ((index % 6) - 2.5f);
                ofsRatioY = 0.375f + 0.75f * (index / 6);
            }
            else if (totalNum <= 40)        // 5x8
            {
                ofsRatioX = 0.125f * ((index % 8) - 3.5f);
                ofsRatioY = 0.3f + 0.6f * (index / 8);
            }
            else                            // 6x10
            {
                ofsRatioX = 0.1f * ((index % 10) - 4.5f);
                ofsRatioY = 0.25f + 0.5f * (index / 10);
            }
            // Only the horizontal spread is squeezed by 0.8125; the row spacing stays as chosen.
            ofsRatioX = ofsRatioX * ING_ICON_LIMIT_SIZE_RATIO;
            return true;
        }
        private bool GetIngredientIconSizeRatio(int index, int totalNum, out float sizeRatioX, out float sizeRatioY)
        {
            // Denser grids use smaller icons: up to 15 use 0.75, up to 24 use 0.5625, up to 40 use
            // 0.45, and more use 0.375 of an item row. All are then multiplied by 0.8125.
            if (totalNum <= 15)              // 3x5
            {
                sizeRatioX = ING_ICON_DISP_SIZE_RATIO_X;
                sizeRatioY = ING_ICON_DISP_SIZE_RATIO_Y;
            }
            else if (totalNum <= 24)         // 4x6
            {
                sizeRatioX = 0.75f * 0.75f;
                sizeRatioY = 0.75f * 0.75f;
            }
            else if (totalNum <= 40)         // 5x8
            {
                sizeRatioX = 0.75f * 0.6f;
                sizeRatioY = 0.75f * 0.6f;
            }
            else                            // 6x10
            {
                sizeRatioX = 0.375f * 1.0f;
                sizeRatioY = 0.375f * 1.0f;
            }
            sizeRatioX = sizeRatioX * ING_ICON_LIMIT_SIZE_RATIO;
            sizeRatioY = sizeRatioY * ING_ICON_LIMIT_SIZE_RATIO;
            return true;
        }
        
        private void CreateTagParser()
        {
            // Created once in Init and reused for every labelled draw until Term releases it.
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }
        private void DestroyTagParser()
        {
            if (parser_ != null)
            {
                parser_.PreDestroy();
                parser_ = null;
            }
        }
        //--------------------------------------------------
        #endregion
    }
}
