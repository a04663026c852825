/*
 * Builds and refreshes the display of one timeline entry: a window-button background, a face or
 * item icon, an optional stamp icon, an extra button, a strip of status icons and a multi-line
 * text message. The constructor runs Init, which creates every part and registers the window and
 * message controls with UIMng under names made unique by a static counter. PreDestroy runs Term,
 * which releases those parts again. Between the two, the owner pushes state through setters
 * (entry, mode, position, size, flags) and calls Update, which applies that state to each part in
 * a fixed order. The icon and message steps cache the entry and mode they were built from, so
 * player lookups run again only when these change or a lookup has not found its player yet;
 * message text is redrawn only when one of its inputs changes.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
    /// <summary>
    /// Owns every display part of a single entry. Each instance gets its own control names from the
    /// static counter, so many instances can be registered with UIMng at the same time without
    /// their name lookups colliding.
    /// </summary>
    public class TimelineItem
    {
        /// <summary>
        /// Selects which data sources the icon and message steps read: Battle reads the battle
        /// league matching dictionary and BattleMng's enemy party, while Timeline reads PlayerMng
        /// and the values carried in the entry's params. Num is not tested anywhere in this class.
        /// </summary>
        public enum Mode
        {
            Timeline,
            Battle,
            Num,
        }


        #region member variables. basic

        /// <summary>
        /// Size given to the window template; the live layout uses baseDispSize_ instead.
        /// BASE_DISP_SIZE_Y is also the starting height in GetSuitableDispSize.
        /// </summary>
        private const float BASE_DISP_SIZE_X = 256f;
        private const float BASE_DISP_SIZE_Y = 96f;
        /// <summary>
        /// Base edge length of the status icon area, divided by the resolution ratio and multiplied
        /// by the DPI ratio in SetupActorDisp; for example ratio 2 and DPI ratio 1 give 64 on each
        /// side.
        /// </summary>
        private const float LOADING_ICON_RES_SIZE_Y = 128f;
        private const float LOADING_ICON_DISP_RATIO_Y = 0.75f;
        private const float LOADING_ICON_DISP_OFS_RATIO_X = 0.55f;
        private const float LOADING_ICON_DISP_OFS_RATIO_Y = 0f;
        /// <summary>
        /// The face icon ratios scale with row height, not width. For a height of 96 the icon is
        /// 0.75*96 = 72 square, and its center sits 0.55*96 = 52.8 right of the row's left edge.
        /// </summary>
        private const float FACE_ICON_RES_SIZE_Y = 96f;
        /// <summary>
        /// Caps the row height at this fraction of the row width in GetSuitableDispSize, so a
        /// narrow screen cannot produce a row taller than 20 percent of its width.
        /// </summary>
        private const float FACE_ICON_DISP_RATIO_MAX_X = 0.2f;
        private const float FACE_ICON_DISP_RATIO_X = 0.75f;
        private const float FACE_ICON_DISP_RATIO_Y = 0.75f;
        private const float FACE_ICON_DISP_OFS_RATIO_X = 0.55f;
        private const float FACE_ICON_DISP_OFS_RATIO_Y = 0f;
        /// <summary>
        /// The stamp ratios also scale with height. For a height of 96 the stamp is 144 by 72,
        /// centered 1.375*96 = 132 left of the row's right edge and 7.2 below the center.
        /// </summary>
        private const float STAMP_ICON_DISP_RATIO_X = 1.5f;
        private const float STAMP_ICON_DISP_RATIO_Y = 0.75f;
        private const float STAMP_ICON_DISP_OFS_RATIO_X = -1.375f;
        private const float STAMP_ICON_DISP_OFS_RATIO_Y = -0.075f;
        /// <summary>
        /// The status strip starts 1.3 heights right of the left edge and 0.45 heights below the
        /// center; for a height of 96 that is 124.8 and 43.2.
        /// </summary>
        private const float STATUS_ICON_DISP_OFS_RATIO_X = 1.3f;
        private const float STATUS_ICON_DISP_OFS_RATIO_Y = -0.45f;
        /// <summary>
        /// Message layout inputs: text is scaled by height/MSG_RES_SIZE_Y; the left and right
        /// margins, in row heights, are cut from the canvas width; MSG_DISP_SIZE_Y is the canvas
        /// height; and MSG_DISP_PADD is extra width given up when a stamp occupies the right side.
        /// </summary>
        private const float MSG_RES_SIZE_Y = 144f;
        private const float MSG_DISP_SIZE_X = 512f;
        private const float MSG_DISP_SIZE_Y = 112f;
        private const float MSG_DISP_MARGIN_RATIO_LX = 1.3f;
        private const float MSG_DISP_MARGIN_RATIO_RX = 0.6f;
        private const float MSG_DISP_PADD = 16f;

        // ウィンドウビルド情報リスト. Window build information list
        private static UIWindowButtonBuildInfo[] g_winInfoList =
        {
			new UIWindowButtonBuildInfo(
				"WinTLIB",
				Vector3.zero,
				new Vector2(BASE_DISP_SIZE_X, BASE_DISP_SIZE_Y),
				GameConst.CommonListUvs,
				false,
				0, 0, 0, "common/button_01", string.Empty
			),
        };

        // テキストビルド情報リスト. Text build information list
        private static Vector2 g_msgPitch = new Vector2(0.0f, 40.0f);
        /// <summary>
        /// Applied once to the message control in Init. The per-frame tint comes from GetBaseColor
        /// in SetupMessageDisp instead. Elsewhere g_msgPitch.y (40) is the offset from the name
        /// line to the event line and the divisor for the sub-event symbol height.
        /// </summary>
        private static Color g_msgColor = Color.black;

        /// <summary>
        /// Only element 0 of this list and of g_winInfoList is read; Init takes its clone and
        /// renames it for each instance.
        /// </summary>
        private static UIMessageBuildInfo[] g_msgInfoList =
        {
            new UIMessageBuildInfo("MsgTLIB",
                                    Vector3.zero, Vector2.one, null)
        };

		/// <summary>
		/// Shared by all instances and incremented once in each Init, never decremented, so every
		/// instance built in a run gets a distinct suffix even after others are destroyed.
		/// </summary>
		private static int totalIndex_ = 0;

        /// <summary>
        /// Face or item icon, created in Init, refreshed by SetupIconDisp and released in Term.
        /// </summary>
        private ShopStockItemIcon icon_ = null;

        /// <summary>
        /// A second icon object of the same class, used only to show the stamp ID from
        /// StampReceived entries.
        /// </summary>
        private ShopStockItemIcon stamp_ = null;

        /// <summary>
        /// Extra button beside the entry; this class drives only its DECIDE button.
        /// </summary>
        private ShopStockItemButton button_ = null;

        /// <summary>
        /// Holds the battle status list and the status display whose icons SetupActorDisp rebuilds
        /// from the entry's StatusList param.
        /// </summary>
        private TimelineActor actor_ = null;

		/// <summary>
		/// Created last in Init and destroyed first in Term; SetParamMessageToPresetText writes
		/// into it, so it needs a live instance.
		/// </summary>
		private TextTagParser parser_;

        /// <summary>
        /// Parent for the window, the message and the status icons; Init sets it before
        /// CreateActor, which passes it on.
        /// </summary>
        private GameObject parentObj_ = null;

        /// <summary>
        /// Requested visibility and input state; Update copies these into every part on each call.
        /// </summary>
        private bool isDisp_ = false;
        private bool isOperate_ = false;
        private bool isGrayOut_ = false;

        /// <summary>
        /// Passed, with isGrayOut_, to GetBaseColor and to the icons, so every part shares one
        /// tint.
        /// </summary>
        private bool isHighlight_ = false;
        private int highlightType_ = 0;

        /// <summary>
        /// One-shot request to redraw the message text; SetupMessageDisp clears it after a redraw.
        /// </summary>
        private bool isRedraw_ = false;

        /// <summary>
        /// The current inputs. The icon and message caches compare against mode_ and tlData_, so
        /// changing either one rebuilds both on the next Update.
        /// </summary>
        private Mode mode_ = Mode.Timeline;
        private int levelIndex_ = 0;
        private int index_ = 0;
        private TimelineData tlData_ = null;
        /// <summary>
        /// When true, the right-hand field shows elapsed time since the entry's date instead of HP.
        /// </summary>
        private bool isDateTimeDisp_ = false;
        /// <summary>
        /// Used only when the icon shows a player and that player has a friendship level other than
        /// None.
        /// </summary>
        private bool isPlayerMedalUse_ = false;

        /// <summary>
        /// Entry and mode the icon data below was built from; the rebuild check compares these to
        /// the current inputs.
        /// </summary>
        private TimelineData iconTlData_ = null;
        private Mode iconMode_ = Mode.Timeline;
        private PlayerData iconPlayer_ = null;
        /// <summary>
        /// Each Required/Result pair acts as a retry flag: Required becomes 1 when a lookup is
        /// attempted and Result becomes 1 only if it found a player, so Result below Required makes
        /// the next Update try again.
        /// </summary>
        private int iconPlayerRequired_ = 0;
        private int iconPlayerResult_ = 0;
        private PlayerData iconFacePlayer_ = null;
        private int iconFacePlayerRequired_ = 0;
        private int iconFacePlayerResult_ = 0;
        /// <summary>
        /// When non-empty, the icon shows this item or enemy resource instead of a player's face.
        /// Besides names taken from params, it can hold "question", "orb" or "info".
        /// </summary>
        private string iconItemID_ = null;
        private bool isIconButtonUse_ = false;
        /// <summary>
        /// Passed to the icon for opponent-type entries; it is set even when no ID param was found.
        /// </summary>
        private bool isIconEnemyPlayer_ = false;
        /// <summary>
        /// Settings for the extra DECIDE button; they are copied into button_ on each Update.
        /// </summary>
        private bool isButtonUse_ = false;
        private bool isButtonOperate_ = true;
        private Vector2 buttonPosRatio_ = Vector2.zero;
        private Vector2 buttonSizeRatio_ = Vector2.zero;
        private GameConst.CommonButtonType buttonType_ = GameConst.CommonButtonType.Affirmative;
        private string buttonText_ = string.Empty;

        /// <summary>
        /// Entry and mode the message's actor name and HP were built from, with the same
        /// Required/Result retry rule as the icon fields.
        /// </summary>
        private TimelineData msgTlData_ = null;
        private Mode msgMode_ = Mode.Timeline;
        private PlayerData msgPlayer_ = null;
        private int msgPlayerRequired_ = 0;
        private int msgPlayerResult_ = 0;
        private string msgActorName_ = null;
        private int msgHp_ = 0;
        private int msgMaxHp_ = 0;
        /// <summary>
        /// Set for actor and enemy entries so the right-hand field shows HP when elapsed time is
        /// not shown.
        /// </summary>
        private bool isMsgHpDisp_ = false;
        /// <summary>
        /// Elapsed span of the last drawn text; a different span forces a redraw, so the time label
        /// stays current while the entry stays the same.
        /// </summary>
        private System.TimeSpan msgTimeSpan_ = System.TimeSpan.Zero;
        /// <summary>
        /// Canvas size of the last drawn text; a resize forces a redraw so names and strings are
        /// shortened again to the new width.
        /// </summary>
        private Vector2 msgCanvasSize_ = Vector2.zero;
        /// <summary>
        /// Reference to the status list the status icons were last built from. It is compared by
        /// reference, so a new list object triggers a rebuild while changes inside the same object
        /// do not.
        /// </summary>
        private IList msgStatusList_ = null;

        /// <summary>
        /// Per-instance control names, the template name plus "_" and the counter value; they are
        /// the keys used to find the controls in UIMng.
        /// </summary>
        private string winModifiedName_;
        private string msgModifiedName_;

        private UIWindowButtonCtrl winCtrl_;
        private UIMessageCtrl msgCtrl_;

        /// <summary>
        /// Center of the row: every part computes its left or right edge as baseDispPos_.x minus or
        /// plus half of baseDispSize_.x.
        /// </summary>
        private Vector3 baseDispPos_ = Vector3.zero;
        private Vector2 baseDispSize_ = Vector2.zero;

        /// <summary>
        /// Depth span split between the parts: stamp at 0.2, icon at 0.3, sub icon at 0.5, status
        /// icons at 0.7 and message at 0.9 of this range, added to the base z.
        /// </summary>
        private float dispRangeZ_ = 0.0f;

		#endregion

        #region Creating&Destroying

        // コンストラクタ
        public TimelineItem(int levelIndex, int index,
            GameObject parentObj, TimelineItem shareItem)
        {
            // When shareItem is given, the new window is registered with that item's window name
            // as its shareName_.
            Init(levelIndex, index, parentObj, shareItem);
        }
        // デストロイ前. Before destroy
        public void PreDestroy()
        {
            // Releases the parser, the window and message controls and every child part; none of
            // these is usable afterwards.
            Term();
        }

        #endregion


        #region Updating

        // 更新. Update
        public void Update()
        {
			// Each step reads only the setter-fed fields and its own caches, so one call brings
			// every part up to the latest state. The window comes first and the message last; the
			// stamp and message steps each compute the stamp ID themselves.
			SetupBaseDisp();
            SetupIconDisp();
            SetupStampDisp();
            SetupButtonDisp();
            SetupActorDisp();
			SetupMessageDisp();
        }

        #endregion

        #region Helper

        // 各UIの有効設定
        public void SetUIEnable(bool isUIEnable)
        {
            // The icons and the stamp are not touched here. SetupBaseDisp and SetupMessageDisp
            // call SetEnable(true) on every Update, so disabling the window or the message through
            // this method holds only until the next Update.
            if (this.winCtrl_ != null)
                this.winCtrl_.SetEnable(isUIEnable);
            if(this.button_ != null)
                this.button_.SetUIEnable(isUIEnable);
            if (this.msgCtrl_ != null)
                this.msgCtrl_.SetEnable(isUIEnable);
        }

        // 表示設定
        public void SetDisp(bool isDisp)
        {
            // Shorthand for the non-immediate form.
            SetDisp(isDisp, false);
        }

        // 表示設定
        public void SetDisp(bool isDisp, bool isImmediately)
        {
            // Pushes visibility to every part at once and passes isImmediately through. Update
            // later sets visibility again without that flag, and for the icon and stamp it can
            // narrow it further, for example when there is no stamp ID.
            this.isDisp_ = isDisp;
            if (this.winCtrl_ != null)
                this.winCtrl_.SetDisp(this.isDisp_, isImmediately);
            if (this.icon_ != null)
                this.icon_.SetDisp(this.isDisp_, isImmediately);
            if (this.stamp_ != null)
                this.stamp_.SetDisp(this.isDisp_, isImmediately);
            if (this.button_ != null)
                this.button_.SetDisp(this.isDisp_, isImmediately);
            // The status display lives inside the actor, so it is reached through
            // GetStatusDisplay.
            if (this.actor_ != null)
                this.actor_.GetStatusDisplay().SetDisp(this.isDisp_, isImmediately);
            if (this.msgCtrl_ != null)
                this.msgCtrl_.SetDisp(this.isDisp_, isImmediately);
        }

        // 表示設定されているか
        public bool IsDisp()
        {
            return this.isDisp_;
        }
        
        // 操作設定
        public void SetOperate(bool isOperate)
        {
            this.isOperate_ = isOperate;
        }

        // 操作設定されているか
        public bool IsOperate()
        {
            return this.isOperate_;
        }

        // グレー設定
        public void SetGrayOut(bool isGrayOut)
        {
            this.isGrayOut_ = isGrayOut;
        }

        // グレー設定されているか
        public bool IsGrayOut()
        {
            return this.isGrayOut_;
        }

        // ハイライト設定
        public void SetHighlight(bool isHighlight)
        {
            this.isHighlight_ = isHighlight;
        }

        // ハイライト設定されているか
        public bool IsHighlight()
        {
            return this.isHighlight_;
        }

        // ハイライト種別設定
        public void SetHighlightType(int highlightType)
        {
            this.highlightType_ = highlightType;
        }

        // ハイライト種別を取得
        public int GetHighlightType()
        {
            return this.highlightType_;
        }

        // 再描画設定
        public void SetRedraw(bool isRedraw)
        {
            // The redraw runs in the next SetupMessageDisp and only when an entry is set; the flag
            // is cleared there.
            this.isRedraw_ = isRedraw;
        }

        // 再描画設定されているか
        public bool IsRedraw()
        {
            return this.isRedraw_;
        }

        // モード設定
        public void SetMode(Mode mode)
        {
            // Any change of mode invalidates the icon and message caches, so the next Update
            // repeats the lookups with the other data source.
            this.mode_ = mode;
        }

        // モード取得
        public Mode GetMode()
        {
            return this.mode_;
        }

        // タイムライン情報設定
        public void SetTimelineData(TimelineData tlData)
        {
            // The caches compare entries by reference. A different object forces the icon and
            // message to rebuild; changing fields inside the same object does not, unless
            // SetRedraw is used for the text.
            this.tlData_ = tlData;
        }

        // タイムライン情報取得
        public TimelineData GetTimelineData()
        {
            return this.tlData_;
        }

        // 日時表示情報設定
        public void SetDateTimeDisp(bool isDisp)
        {
            // Switches the right-hand field between elapsed time and HP; the change takes effect
            // once the message redraws.
            this.isDateTimeDisp_ = isDisp;
        }

        // 日時表示情報取得
        public bool IsDateTimeDisp()
        {
            return this.isDateTimeDisp_;
        }

        // プレイヤーの称号使用設定
        public void SetPlayerMedalUse(bool isUse)
        {
            this.isPlayerMedalUse_ = isUse;
        }

        // プレイヤーの称号設定されているか
        public bool IsPlayerMedalUse()
        {
            return this.isPlayerMedalUse_;
        }

        // 全てのボタン操作中か
        public bool IsOperating()
        {
            // True while any of the window, the icon button or the extra button is being operated.
            return this.IsButtonOperating()
                || this.IsIconButtonOperating()
                || this.IsAddButtonOperating();
        }

        // 全てのボタン操作をリセットする
        public void ResetAllButton()
        {
            // Resets the window, the icon button and every button of the extra button part.
            this.ResetButton();
            this.ResetIconButton();
            this.ResetAddButton();
        }

        // ボタン操作をリセットする
        public void ResetButton()
        {
            // Each reset and query below returns a default when its part is missing: false for the
            // queries and no action for the resets.
            if (this.winCtrl_ != null)
                this.winCtrl_.Reset();
        }
        // ボタン操作中か
        public bool IsButtonOperating()
        {
            if (this.winCtrl_ != null)
                return this.winCtrl_.IsOperating();
            return false;
        }
        // ボタン押したか
        public bool IsButtonDecide()
        {
            if (this.winCtrl_ != null)
                return this.winCtrl_.IsDecide();
            return false;
        }

        // アイコンボタン操作をリセットする
        public void ResetIconButton()
        {
            if (this.icon_ != null)
                this.icon_.ResetButton();
        }
        // アイコンボタン操作中か
        public bool IsIconButtonOperating()
        {
            if (this.icon_ != null)
                return this.icon_.IsButtonOperating();
            return false;
        }
        // アイコンボタン押したか
        public bool IsIconButtonDecide()
        {
            if (this.icon_ != null)
                return this.icon_.IsButtonDecide();
            return false;
        }

        // アイコンプレイヤーデータ取得(表示前)
        public PlayerData GetIconPlayerData()
        {
            // Holds the result of the last SetupIconDisp, which may still refer to an earlier
            // entry if Update has not run since the entry changed. It is null when the lookup
            // failed or the entry type shows an item.
            return this.iconPlayer_;
        }

        // アイコン顔付プレイヤーデータ取得(表示前)
        public PlayerData GetIconFacePlayerData()
        {
            // Found by a separate PlayerMng search with different flags from GetIconPlayerData, so
            // the two can differ.
            return this.iconFacePlayer_;
        }

        // アイコンアイテムID取得(表示前)
        public string GetIconItemID()
        {
            // Can return "question" after an Update, since the placeholder is written into this
            // field.
            return this.iconItemID_;
        }

        // 追加ボタン操作をリセットする
        public void ResetAddButton()
        {
            if (this.button_ != null)
                this.button_.ResetAllButton();
        }
        // 追加ボタン操作中か
        public bool IsAddButtonOperating()
        {
            if (this.button_ != null)
                return this.button_.IsOperating();
            return false;
        }
        // 追加ボタン押したか
        public bool IsAddButtonDecide()
        {
            // Only the DECIDE button of the extra button part is checked.
            if (this.button_ != null)
                return this.button_.IsButtonDecide(ShopStockItemButton.BTN_ID.DECIDE);
            return false;
        }

        // 追加ボタン使用設定
        public void SetButtonUse(bool isUse)
        {
            // Gates both the visibility and the input of the extra button in SetupButtonDisp,
            // whatever isDisp_ and isOperate_ are.
            this.isButtonUse_ = isUse;
        }

        // 追加ボタン使用設定されているか
        public bool IsButtonUse()
        {
            return this.isButtonUse_;
        }

        // 追加ボタン操作設定
        public void SetButtonOperate(bool isOperate)
        {
            // Sets only the DECIDE button's own operate state; the whole part is still gated by
            // isOperate_ and isButtonUse_. It starts as true.
            this.isButtonOperate_ = isOperate;
        }

        // 追加ボタン操作設定されているか
        public bool IsButtonOperate()
        {
            return this.isButtonOperate_;
        }

        // 追加ボタン位置設定
        public void SetButtonPosRatio(Vector2 posRatio)
        {
            // Position and size ratios are passed unchanged to the DECIDE button, which applies
            // them against the row position and size given in SetupButtonDisp.
            this.buttonPosRatio_ = posRatio;
        }

        // 追加ボタン位置取得
        public Vector2 GetButtonPosRatio()
        {
            return this.buttonPosRatio_;
        }

        // 追加ボタンサイズ設定
        public void SetButtonSizeRatio(Vector2 sizeRatio)
        {
            this.buttonSizeRatio_ = sizeRatio;
        }

        // 追加ボタンサイズ取得
        public Vector2 GetButtonSizeRatio()
        {
            return this.buttonSizeRatio_;
        }

        // 追加ボタン種別設定
        public void SetButtonType(GameConst.CommonButtonType btnType)
        {
            this.buttonType_ = btnType;
        }

        // 追加ボタンボタン種別取得
        public GameConst.CommonButtonType GetButtonType()
        {
            return this.buttonType_;
        }
        
        // 追加ボタンテキスト設定
        public void SetButtonText(string text)
        {
            this.buttonText_ = text;
        }

        // 追加ボタンテキスト取得
        public string GetButtonText()
        {
            return this.buttonText_;
        }

        #endregion
        #region Construct / Destroy

        // 初期化. Initialize
        private void Init(int levelIndex, int index,
            GameObject parentObj, TimelineItem shareItem)
        {
			// Post-increment: the first instance gets 0 and the counter becomes 1, so its controls
			// are named "WinTLIB_0" and "MsgTLIB_0".
			int totalIndex = TimelineItem.totalIndex_++;

			// Has to be set before CreateActor below, which reads parentObj_ rather than the
			// parameter.
			parentObj_ = parentObj;

			isDisp_ = false;
			isOperate_ = false;
            isRedraw_ = false;

            mode_ = Mode.Timeline;
            tlData_ = null;
            isDateTimeDisp_ = false;
            isPlayerMedalUse_ = false;

            iconTlData_ = null;
            iconMode_ = Mode.Timeline;
            iconPlayer_ = null;
            iconPlayerRequired_ = 0;
            iconPlayerResult_ = 0;
            iconFacePlayer_ = null;
            iconFacePlayerRequired_ = 0;
            iconFacePlayerResult_ = 0;
            iconItemID_ = null;
            isIconButtonUse_ = false;
            isIconEnemyPlayer_ = false;
            isButtonUse_ = false;
            isButtonOperate_ = true;
            buttonPosRatio_ = Vector2.zero;
            buttonSizeRatio_ = Vector2.zero;
            buttonType_ = GameConst.CommonButtonType.Affirmative;
            buttonText_ = string.Empty;

            msgTlData_ = null;
            msgMode_ = Mode.Timeline;
            msgPlayer_ = null;
            msgPlayerRequired_ = 0;
            msgPlayerResult_ = 0;
            msgActorName_ = null;
            msgHp_ = 0;
            msgMaxHp_ = 0;
            isMsgHpDisp_ = false;
            msgTimeSpan_ = System.TimeSpan.Zero;
            msgCanvasSize_ = Vector2.zero;
            msgStatusList_ = null;

            // Built before registration because the names are both the registration keys and the
            // keys for SearchControlByName.
            this.winModifiedName_ = TimelineItem.g_winInfoList[0].name_ + "_" + totalIndex;
            this.msgModifiedName_ = TimelineItem.g_msgInfoList[0].name_ + "_" + totalIndex;

            baseDispPos_ = Vector3.zero;
            baseDispSize_ = Vector2.zero;

            dispRangeZ_ = 0.0f;

            // The child parts are created before the window and message controls. Term undoes them
            // in its own order: the message first, then the parts, then the window.
            CreateIcon(parentObj);
            CreateStamp(parentObj);
            CreateButton(parentObj);
            CreateActor();
            // The clone is renamed to this instance's name, and when shareItem is given its
            // shareName_ points at that item's window name.
            UIWindowButtonBuildInfo winInfo = TimelineItem.g_winInfoList[0].Clone();
            winInfo.name_ = this.winModifiedName_;
            if (shareItem != null)
                winInfo.shareName_ = shareItem.winModifiedName_;
            UIMng instance = UIMng.GetInstance();
            instance.AddWindowButton(winInfo);
            // Looked up by name after registration; if the lookup returns null, every later use
            // checks and skips, so the item simply has no background.
            this.winCtrl_ = ((UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(this.winModifiedName_));
            UIMessageBuildInfo msgInfo = TimelineItem.g_msgInfoList[0].Clone();
            msgInfo.name_ = this.msgModifiedName_;
            UIMng.GetInstance().AddMessage(msgInfo);
            this.msgCtrl_ = ((UIMessageCtrl)UIMng.GetInstance().SearchControlByName(this.msgModifiedName_));
            // Pitch and color are set once here; only the vertex tint changes per frame.
            if (this.msgCtrl_ != null)
            {
                this.msgCtrl_.SetPitch(TimelineItem.g_msgPitch);
                this.msgCtrl_.SetColor(TimelineItem.g_msgColor);
            }
            // Without a parent object the controls stay wherever UIMng puts them.
            if (parentObj != null)
            {
                if (this.winCtrl_ != null)
                    this.winCtrl_.SetParentGameObject(parentObj);
                if (this.msgCtrl_ != null)
                    this.msgCtrl_.SetParentGameObject(parentObj);
            }

            // The parser is created after all display parts.
            CreateTagParser();
        }

        // 終了. Terminate
        private void Term()
        {
            // The parents are detached before the controls are deleted. The window is deleted
            // last, after the child parts.
            DestroyTagParser();
            if (this.winCtrl_ != null)
                  this.winCtrl_.SetParentGameObject(null);
            if (this.msgCtrl_ != null)
                this.msgCtrl_.SetParentGameObject(null);
            if (this.msgCtrl_ != null)
            {
                UIMng.GetInstance().DeleteControl(this.msgCtrl_);
                this.msgCtrl_ = null;
            }
            DestroyActor();
            DestroyButton();
            DestroyStamp();
            DestroyIcon();
            if (this.winCtrl_ != null)
            {
                UIMng.GetInstance().DeleteControl(this.winCtrl_);
                this.winCtrl_ = null;
            }
		}

        #endregion

        #region Setup

        // 表示座標設定
        public void SetDispPos(Vector3 dispPos)
        {
            // Center position of the row; every part's position is derived from it on each Update.
            this.baseDispPos_ = dispPos;
        }

        // 表示サイズ設定
        public void SetDispSize(Vector2 dispSize)
        {
            // Row width and height. Most layout offsets scale with the height, while the width
            // sets the left and right edges and the canvas width.
            this.baseDispSize_ = dispSize;
        }

        // 表示Z範囲設定
        public void SetDispRangeZ(float dispRangeZ)
        {
            // Fractions of this depth range separate the parts; with 0 they all share the base z.
            this.dispRangeZ_ = dispRangeZ;
        }

        // 適切な表示サイズを取得
        public static Vector2 GetSuitableDispSize()
        {
            // Width is the screen resolution width divided by the resolution ratio; height is 96
            // divided by the ratio, times the DPI ratio, times 1.1 and scaleByScreenInch, capped
            // at 20 percent of the width. Example: resolution width 1080 and all factors 1 give
            // 1080 by 105.6, under the 216 cap; resolution width 400 gives a cap of 80, so the
            // height becomes 80.
            Vector2 dispSize;
            float ratio = GameConst.GetResolutionRatio();
            var dpiRatio = GameConst.GetDpiRatio();
            dispSize.x = GameConst.GetResolution().x / ratio;
            dispSize.y = (BASE_DISP_SIZE_Y / ratio) * dpiRatio;
            dispSize.y *= 1.1f * GameConst.scaleByScreenInch;
            float maxHeight = dispSize.x * FACE_ICON_DISP_RATIO_MAX_X;
            if (dispSize.y > maxHeight)
            {
                dispSize.y = maxHeight;
            }
            return dispSize;
        }

        // 基本表示設定
		private void SetupBaseDisp()
		{
            // Does nothing without a window control. Otherwise it re-enables the window and
            // applies visibility, input, position, size and tint on every call.
            var win = this.winCtrl_;
			if (win == null) return;

			win.SetEnable(true);
			win.SetDisp(this.isDisp_);
			// Window input follows isOperate_ directly; the icon and extra button receive their
			// own operate flags in later steps.
			win.SetInput(this.isOperate_);

			win.SetPos(this.baseDispPos_);
			win.SetSize(this.baseDispSize_);

            // One color from gray-out, highlight and highlight type, so the background matches the
            // icons and the text tint.
            win.SetColor(ShopPartsBase.GetBaseColor( isGrayOut_, isHighlight_, highlightType_));
        }

        // アイコン生成. Create the icon
        private void CreateIcon(GameObject parentObj)
        {
            // The assert only reports a failed construction; Init continues either way.
            this.icon_ = new ShopStockItemIcon(parentObj);
            solritor.Debug.Assert(this.icon_ != null);
        }

        // アイコン削除. Delete the icon
        private void DestroyIcon()
        {
            // PreDestroy is called before the reference is dropped so the icon can release its own
            // controls.
            if (this.icon_ != null)
            {
                this.icon_.PreDestroy();
                this.icon_ = null;
            }
        }

        // アイコン表示設定
        private void SetupIconDisp()
        {
            // Same retry rule as the message: icon data is rebuilt when the entry or mode changes,
            // or when a required player or face player was not found yet, or while a found face
            // player still shows the "question" placeholder. Otherwise the lookups are skipped.
            if (tlData_ != iconTlData_
                || mode_ != iconMode_
                || iconPlayerResult_ < iconPlayerRequired_
                || iconFacePlayerResult_ < iconFacePlayerRequired_
                || (iconFacePlayer_ != null && iconItemID_ == "question")
                )
            {
                // Every icon field is cleared before the switch, so data from the previous entry
                // never survives a rebuild, and an entry with no matching params ends with nothing
                // to show.
                iconPlayer_ = null;
                iconPlayerRequired_ = 0;
                iconPlayerResult_ = 0;
                iconFacePlayer_ = null;
                iconFacePlayerRequired_ = 0;
                iconFacePlayerResult_ = 0;
                iconItemID_ = null;
                isIconButtonUse_ = false;
                isIconEnemyPlayer_ = false;

                // With no entry the fields stay cleared; the drawing below still runs with those
                // empty values.
                if (tlData_ != null)
                {
                    // Each case group picks where the icon's subject comes from: a player by ID,
                    // an enemy or item resource name, or a fixed placeholder ID.
                    switch (tlData_.EventType)
                    {
                        case TimelineEventType.BattleStartStatus:
                        case TimelineEventType.AllyUseSkill:
                        case TimelineEventType.AllyInvalidSkill:
                        case TimelineEventType.AllyDamage:
                        case TimelineEventType.AllyAttack:
                        case TimelineEventType.AllyMiss:
                        case TimelineEventType.AllyHeal:
                        case TimelineEventType.AllySacrifice:
                        case TimelineEventType.AllyStatus:
                        case TimelineEventType.AllyRecover:
                        case TimelineEventType.AllyRevive:
                        case TimelineEventType.AllyEnhance:
                        case TimelineEventType.AllyHaste:
                        case TimelineEventType.AllyHasteFull:
                        case TimelineEventType.AllyHasteEvade:
                        case TimelineEventType.AllyDelay:
                        case TimelineEventType.AllyDelayFull:
                        case TimelineEventType.AllyDelayEvade:
                        case TimelineEventType.AllyDecStatusDuration:
                        case TimelineEventType.AllyIncStatusDuration:
                        case TimelineEventType.AllyCollectMiss:
                        case TimelineEventType.AllyCollectNone:
                        case TimelineEventType.AllyCollectExp:
                        case TimelineEventType.AllyCollectAddExp:
                        case TimelineEventType.AllyFlee:
                        case TimelineEventType.AllyFleeMiss:
                        case TimelineEventType.AllyCutOff:
                        case TimelineEventType.AllyDefeat:
                        case TimelineEventType.Steal:
                        case TimelineEventType.StartBattleLeagueBattle:
                        case TimelineEventType.MeetOpponent:
                        case TimelineEventType.OpponentUseSkill:
                        case TimelineEventType.OpponentInvalidSkill:
                        case TimelineEventType.OpponentDamage:
                        case TimelineEventType.OpponentMiss:
                        case TimelineEventType.OpponentHeal:
                        case TimelineEventType.OpponentSacrifice:
                        case TimelineEventType.OpponentStatus:
                        case TimelineEventType.OpponentRecover:
                        case TimelineEventType.OpponentRevive:
                        case TimelineEventType.OpponentHaste:
                        case TimelineEventType.OpponentHasteFull:
                        case TimelineEventType.OpponentHasteEvade:
                        case TimelineEventType.OpponentDelay:
                        case TimelineEventType.OpponentDelayFull:
                        case TimelineEventType.OpponentDelayEvade:
                        case TimelineEventType.OpponentDecStatusDuration:
                        case TimelineEventType.OpponentIncStatusDuration:
                        case TimelineEventType.OpponentCollectMiss:
                        case TimelineEventType.OpponentCollectNone:
                        case TimelineEventType.OpponentCollectExp:
                        case TimelineEventType.OpponentCollectAddExp:
                        case TimelineEventType.OpponentFlee:
                        case TimelineEventType.OpponentFleeMiss:
                        case TimelineEventType.OpponentCutOff:
                        case TimelineEventType.OpponentDefeat:
                            // Actor and opponent battle events show a player's face.
                            TimelineParam param;
                            // In Battle mode, an opponent event whose OpponentId is a key of the
                            // matching dictionary takes both the player and the face from that one
                            // entry. The break then leaves the whole switch, so the PlayerId
                            // lookup after it is skipped. If the key is missing, control falls
                            // through to the PlayerId lookup.
                            if (this.mode_ == Mode.Battle)
                            {
                                if (TimelineExtensions.IsActorOpponent(tlData_.EventType))
                                {
                                    param = SearchParamByParamType(TimelineParamType.OpponentId);
                                    if (param != null && BattleLeagueData.BattleLeague.MatchingPlayerDataDic.ContainsKey(param.Value))
                                    {
                                        this.iconPlayerRequired_ = 1;
                                        this.iconPlayer_ = BattleLeagueData.BattleLeague.MatchingPlayerDataDic[param.Value];
                                        if (this.iconPlayer_ != null)
                                        {
                                            this.iconPlayerResult_ = 1;
                                        }
                                        this.iconFacePlayerRequired_ = 1;
                                        this.iconFacePlayer_ = BattleLeagueData.BattleLeague.MatchingPlayerDataDic[param.Value];
                                        if (this.iconFacePlayer_ != null)
                                        {
                                            this.iconFacePlayerResult_ = 1;
                                            this.isIconButtonUse_ = true;
                                        }
                                        this.isIconEnemyPlayer_ = true;
                                        break;
                                    }
                                }

                                // The player is searched with the entry's snapshot key first and
                                // with an empty key second. The face player comes from a separate
                                // search with other flags, and only finding the face makes the
                                // icon clickable.
                                param = SearchParamByParamType(TimelineParamType.PlayerId);
                                if (param != null)
                                {
                                    this.iconPlayerRequired_ = 1;
                                    this.iconPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, this.tlData_.SnapshotKey, true);
                                    if (this.iconPlayer_ == null)
                                    {
                                        this.iconPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, true);
                                    }
                                    if (this.iconPlayer_ != null)
                                    {
                                        this.iconPlayerResult_ = 1;
                                    }
                                    this.iconFacePlayerRequired_ = 1;
                                    this.iconFacePlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, false, true);
                                    if (this.iconFacePlayer_ != null)
                                    {
                                        this.iconFacePlayerResult_ = 1;
                                        this.isIconButtonUse_ = true;
                                    }
                                }
                            }
                            else
                            {
                                // Timeline mode uses ActorId. Opponent events fall back to
                                // OpponentId and are marked as enemy even when neither param
                                // exists.
                                param = SearchParamByParamType(TimelineParamType.ActorId);
                                if (TimelineExtensions.IsActorOpponent(tlData_.EventType))
                                {
                                    if (param == null)
                                    {
                                        param = SearchParamByParamType(TimelineParamType.OpponentId);
                                    }

                                    this.isIconEnemyPlayer_ = true;
                                }

                                if (param != null)
                                {
                                    this.iconPlayerRequired_ = 1;
                                    this.iconPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, this.tlData_.SnapshotKey, true);
                                    if (this.iconPlayer_ == null)
                                    {
                                        this.iconPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, true);
                                    }
                                    if (this.iconPlayer_ != null)
                                    {
                                        this.iconPlayerResult_ = 1;
                                    }
                                    this.iconFacePlayerRequired_ = 1;
                                    this.iconFacePlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, false, true);
                                    if (this.iconFacePlayer_ != null)
                                    {
                                        this.iconFacePlayerResult_ = 1;
                                        this.isIconButtonUse_ = true;
                                    }
                                }
                            }
                            break;
                        // Social and party events name the player through PlayerId, with the same
                        // OpponentId fallback and enemy marking for opponent-type events.
                        case TimelineEventType.ItemPurchased:
                        case TimelineEventType.ItemPurchasedPrice:
                        case TimelineEventType.Followed:
                        case TimelineEventType.InvitedToDungeon:
                        case TimelineEventType.FriendshipLevelUp:
                        case TimelineEventType.FriendshipLevelUpPassive:
                        case TimelineEventType.PartyMemberJoin:
                        case TimelineEventType.PartyMemberLeave:
                        case TimelineEventType.StampReceived:
                        case TimelineEventType.PartyMemberJoinBattleLeague:
                        case TimelineEventType.InvitedToBattleLeague:
                        case TimelineEventType.DefendedBattleLeague:
                            param = SearchParamByParamType(TimelineParamType.PlayerId);
                            if (TimelineExtensions.IsActorOpponent(tlData_.EventType))
                            {
                                if (param == null)
                                {
                                    param = SearchParamByParamType(TimelineParamType.OpponentId);
                                }

                                this.isIconEnemyPlayer_ = true;
                            }
                            if (param != null)
                            {
								this.iconPlayerRequired_ = 1;
								this.iconPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, this.tlData_.SnapshotKey, true);
								if (this.iconPlayer_ == null)
								{
									this.iconPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, true);
								}
								if (this.iconPlayer_ != null)
								{
									this.iconPlayerResult_ = 1;
								}
								this.iconFacePlayerRequired_ = 1;
								this.iconFacePlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, false, true);
								if (this.iconFacePlayer_ != null)
								{
									this.iconFacePlayerResult_ = 1;
									this.isIconButtonUse_ = true;
								}
							}
                            break;
                        // Enemy events show the enemy as an item resource: the EnemyName param in
                        // Battle mode, the ActorId param in Timeline mode. The icon is clickable
                        // only when that param exists.
                        case TimelineEventType.EnemyUseSkill:
                        case TimelineEventType.EnemyInvalidSkill:
                        case TimelineEventType.EnemyDamage:
                        case TimelineEventType.EnemyAttack:
                        case TimelineEventType.EnemyMiss:
                        case TimelineEventType.EnemyHeal:
                        case TimelineEventType.EnemySacrifice:
                        case TimelineEventType.EnemyStatus:
                        case TimelineEventType.EnemyRecover:
                        case TimelineEventType.EnemyRevive:
                        case TimelineEventType.EnemyEnhance:
                        case TimelineEventType.EnemyHaste:
                        case TimelineEventType.EnemyHasteFull:
                        case TimelineEventType.EnemyHasteEvade:
                        case TimelineEventType.EnemyDelay:
                        case TimelineEventType.EnemyDelayFull:
                        case TimelineEventType.EnemyDelayEvade:
                        case TimelineEventType.EnemyDecStatusDuration:
                        case TimelineEventType.EnemyIncStatusDuration:
                        case TimelineEventType.EnemyCollectMiss:
                        case TimelineEventType.EnemyCollectNone:
                        case TimelineEventType.EnemyCollectExp:
                        case TimelineEventType.EnemyCollectAddExp:
                        case TimelineEventType.EnemyFlee:
                        case TimelineEventType.EnemyFleeMiss:
                        case TimelineEventType.EnemyCutOff:
                        case TimelineEventType.EnemyDefeat:
                            if (this.mode_ == Mode.Battle)
                            {
                                param = this.SearchParamByParamType(TimelineParamType.EnemyName);
                                if (param != null)
                                {
                                    this.iconItemID_ = param.Value;
                                    this.isIconButtonUse_ = true;
                                }
                            }
                            else
                            {
                                param = this.SearchParamByParamType(TimelineParamType.ActorId);
                                if (param != null)
                                {
                                    this.iconItemID_ = param.Value;
                                    this.isIconButtonUse_ = true;
                                }
                            }
                            break;
                        // Battle start and encounter entries show the enemy from EnemyName in
                        // either mode.
                        case TimelineEventType.StartBattle:
                        case TimelineEventType.MeetEnemy:
                        case TimelineEventType.MeetEnemyMulti:
                            param = this.SearchParamByParamType(TimelineParamType.EnemyName);
                            if (param != null)
                            {
                                this.iconItemID_ = param.Value;
                                this.isIconButtonUse_ = true;
                            }
                            break;
                        case TimelineEventType.BuyItem:
                        case TimelineEventType.BuyItemPrice:
                        case TimelineEventType.SellItem:
                        case TimelineEventType.OfferItem:
                        case TimelineEventType.OfferItemPrice:
                        case TimelineEventType.ClaimItem:
                        case TimelineEventType.AlchemyItem:
                        case TimelineEventType.SynthesizeItem:
                        case TimelineEventType.StrengthenItem:
                        case TimelineEventType.DowngradeItem:
                        case TimelineEventType.FuseItem:
                        case TimelineEventType.FusionIngredient:
                        case TimelineEventType.StartAlchemyItem:
                        case TimelineEventType.StartSynthesizeItem:
                        case TimelineEventType.StartStrengthenItem:
                        case TimelineEventType.StartDowngradeItem:
                        case TimelineEventType.GetItem:
                        case TimelineEventType.AllyCollect:
                        case TimelineEventType.EnemyCollect:
                        case TimelineEventType.UseConsumableItem:
                        case TimelineEventType.OpponentCollect:
                        case TimelineEventType.OpponentItemActivate:
                        case TimelineEventType.PolishItem:
                            // Item events prefer ResourceName as it stands. Otherwise ItemName is
                            // used, replaced by GetStandardResourceName's result when that is
                            // non-empty; with neither param the icon falls back to "question"
                            // below.
                            param = this.SearchParamByParamType(TimelineParamType.ResourceName);
                            string standard;
                            if (param != null)
                            {
                                iconItemID_ = param.Value;
                                isIconButtonUse_ = true;
                            }
                            else
                            {
                                param = this.SearchParamByParamType(TimelineParamType.ItemName);
                                if (param != null)
                                {
                                    iconItemID_ = param.Value;
                                    standard = EquipmentData.GetStandardResourceName(param.Value);
                                    if (!string.IsNullOrEmpty(standard))
                                    {
                                        iconItemID_ = standard;
                                    }
                                    isIconButtonUse_ = true;
                                }
                            }
                            break;
                        case TimelineEventType.AllyCollectOrb:
                        case TimelineEventType.EnemyCollectOrb:
                        case TimelineEventType.OpponentCollectOrb:
                        case TimelineEventType.AllyStealOrb:
                        case TimelineEventType.OpponentStealOrb:
                        case TimelineEventType.AllyGetOrb:
                        case TimelineEventType.OpponentGetOrb:
                            // Orb events show a fixed icon and leave the icon button off.
                            iconItemID_ = "orb";
                            break;
                        case TimelineEventType.StartFuseItem:
                        case TimelineEventType.BeginCombat:
                        case TimelineEventType.StartTurn:
                        case TimelineEventType.WinBattle:
                        case TimelineEventType.LoseBattle:
                        case TimelineEventType.FleeBattle:
                        case TimelineEventType.Continue:
                        case TimelineEventType.ExceedTurnLimit:
                        case TimelineEventType.AdvanceTurnToLimit:
                        case TimelineEventType.BonusStatus:
                        case TimelineEventType.NextFloor:
                        case TimelineEventType.DungeonResult:
                        case TimelineEventType.NextBattle:
                        case TimelineEventType.BattleLeagueResult:
                            // Flow and result events show a fixed information icon with no button.
                            iconItemID_ = "info";
                            break;
                        // None leaves every icon field empty, and the "question" substitution
                        // below is skipped for None, so nothing is shown.
                        case TimelineEventType.None:
                            break;
                        default:
                            // Any other event type uses the entry's own PlayerID field rather than
                            // a param, with the same snapshot-then-empty-key search.
                            if (!string.IsNullOrEmpty(this.tlData_.PlayerID))
                            {
                                this.iconPlayerRequired_ = 1;
                                this.iconPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(this.tlData_.PlayerID, this.tlData_.SnapshotKey, true);
                                if (this.iconPlayer_ == null)
                                {
                                    this.iconPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(this.tlData_.PlayerID, string.Empty, true);
                                }
                                if (this.iconPlayer_ != null)
                                {
                                    this.iconPlayerResult_ = 1;
                                }
                                this.iconFacePlayerRequired_ = 1;
                                this.iconFacePlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(this.tlData_.PlayerID, string.Empty, false, true);
                                if (this.iconFacePlayer_ != null)
                                {
                                    this.iconFacePlayerResult_ = 1;
                                    this.isIconButtonUse_ = true;
                                }
                            }
                            break;
                    }
                }
            }

            if (this.icon_ != null)
			{
                // Icon center is left edge plus 0.55 heights, at 30 percent of the depth range;
                // the sub icon has the same x and y at 50 percent. Example: position (0,0,0), size
                // (600,96), range 10 gives x = -300 + 52.8 = -247.2, icon z 3, sub icon z 5, icon
                // size 72 by 72.
                var iconPos = new Vector3(baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * FACE_ICON_DISP_OFS_RATIO_X, baseDispPos_.y + baseDispSize_.y * FACE_ICON_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * 0.3f);
                var iconSize = new Vector2(baseDispSize_.y * FACE_ICON_DISP_RATIO_X, baseDispSize_.y * FACE_ICON_DISP_RATIO_Y);
                var subIconPos = new Vector3(baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * FACE_ICON_DISP_OFS_RATIO_X, baseDispPos_.y + baseDispSize_.y * FACE_ICON_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * 0.5f);

                // Vector3 is a value type, so the button keeps the unshifted position even when a
                // weapon icon is moved below.
                var buttonPos = iconPos;
                var buttonSize = iconSize;
                // The local player's friendship level toward the icon's player; it stays None for
                // the local player itself, for players not in FriendshipLevels and when either
                // player is missing.
                var friendshipLevel = FriendshipLevel.None;
                var player = PlayerMng.GetInstance().MyPlayer;
                if (iconPlayer_ != null && player != null)
                {
                    var playerID = iconPlayer_.PlayerID;
                    if (playerID != player.PlayerID && player.FriendshipLevels.ContainsKey(playerID))
                    {
                        friendshipLevel = player.FriendshipLevels[playerID];
                    }
                }

				// This runs after the cache check, so the placeholder written here is what the
				// next Update's rebuild condition detects; the lookup then repeats until the face
				// player has FaceDataReceived set and the real face can replace "question".
				if (tlData_ != null && tlData_.EventType != TimelineEventType.None) {
					if ((iconFacePlayer_ != null && !iconFacePlayer_.FaceDataReceived)
						|| (iconFacePlayer_ == null && string.IsNullOrEmpty(iconItemID_))) {
						iconItemID_ = "question";
					}
				}

                // Weapon icons move left by half the icon width and down by 0.3 of its height; for
                // a 72 icon that is -36 and -21.6.
                if (EquipmentData.IsWeapon(iconItemID_))
                {
                    iconPos.x += iconSize.x * -0.5f;
                    iconPos.y += iconSize.y * -0.3f;
                }

                // When a player face would be shown, the icon stays hidden until that player's
                // face data has arrived.
                var isDisp = isDisp_;
                if (string.IsNullOrEmpty(iconItemID_))
                {
                    if (iconFacePlayer_ != null)
                    {
                        isDisp &= iconFacePlayer_.FaceDataReceived;
                    }
                }
                this.icon_.SetDisp(isDisp);
				this.icon_.SetOperate(isOperate_);
				this.icon_.SetGrayOut(isGrayOut_);
                this.icon_.SetHighlight(this.isHighlight_);
                this.icon_.SetHighlightType(this.highlightType_);
                // A player face carries the medal and friendship settings; an item ID clears the
                // player data so the icon draws only the item.
                if (string.IsNullOrEmpty(iconItemID_))
                {
                    this.icon_.SetPlayerData(iconFacePlayer_);
                    this.icon_.SetPlayerMedalUse(isPlayerMedalUse_ && friendshipLevel != FriendshipLevel.None);
                    this.icon_.SetPlayerFriendshipLevel(friendshipLevel);
                }
                else
                {
                    this.icon_.SetPlayerData(null);
                    this.icon_.SetPlayerMedalUse(false);
                    this.icon_.SetPlayerFriendshipLevel(FriendshipLevel.None);
                }
                this.icon_.SetItemID(this.iconItemID_);
                this.icon_.SetIsEnemyPlayer(this.isIconEnemyPlayer_);
                this.icon_.SetPos(iconPos);
                this.icon_.SetSize(iconSize);
                this.icon_.SetSubPos(subIconPos);
                this.icon_.SetSubSize(iconSize);
                this.icon_.SetButtonUse(this.isIconButtonUse_);
                this.icon_.SetButtonPos(buttonPos);
                this.icon_.SetButtonSize(buttonSize);
                // All settings are pushed before Update so the icon applies them in one pass.
                this.icon_.Update();
            }

            // The cache is recorded even when icon_ is null, so a missing icon does not force a
            // lookup on every frame.
            this.iconTlData_ = this.tlData_;
            this.iconMode_ = this.mode_;
        }

        // スタンプ生成. create stamp
        private void CreateStamp(GameObject parentObj)
        {
            this.stamp_ = new ShopStockItemIcon(parentObj);
            solritor.Debug.Assert(this.stamp_ != null);
        }
        // スタンプ削除. destroy stamp
        private void DestroyStamp()
        {
            if (this.stamp_ != null)
            {
                this.stamp_.PreDestroy();
                this.stamp_ = null;
            }
        }

        // スタンプ表示設定
        private void SetupStampDisp()
        {
            // Computed on every call; SetupMessageDisp calls the same method to decide whether the
            // event text must leave room for the stamp.
            var stampID = GetDispStampID();

            if (stamp_ != null)
            {
                // Stamp center is right edge minus 1.375 heights, at 20 percent of the depth
                // range. Example: width 600 and height 96 give x = 300 - 132 = 168, y = -7.2, size
                // 144 by 72.
                var stampPos = new Vector3(baseDispPos_.x + baseDispSize_.x * 0.5f + baseDispSize_.y * STAMP_ICON_DISP_OFS_RATIO_X, baseDispPos_.y + baseDispSize_.y * STAMP_ICON_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * 0.2f);
                var stampSize = new Vector2(baseDispSize_.y * STAMP_ICON_DISP_RATIO_X, baseDispSize_.y * STAMP_ICON_DISP_RATIO_Y);

                // The stamp is shown only when the row is visible and an ID was found.
                stamp_.SetDisp(isDisp_ && !string.IsNullOrEmpty(stampID));
                stamp_.SetOperate(isOperate_);
                stamp_.SetGrayOut(isGrayOut_);
                stamp_.SetHighlight(isHighlight_);
                stamp_.SetHighlightType(highlightType_);
                stamp_.SetItemID(stampID);
                stamp_.SetPos(stampPos);
                stamp_.SetSize(stampSize);
                stamp_.Update();
            }
        }

        // スタンプIDを取得
        private string GetDispStampID()
        {
            // Only StampReceived entries with a StampId param yield an ID; every other case
            // returns null.
            string stampID = null;

            if (tlData_ != null)
            {
                switch (tlData_.EventType)
                {
                    case TimelineEventType.StampReceived:
                        {
                            var param = SearchParamByParamType(TimelineParamType.StampId);
                            if (param != null)
                                stampID = param.Value;
                        }
                        break;
                }
            }

            return stampID;
        }

        // ボタン生成. Create the button
        private void CreateButton(GameObject parentObj)
        {
            this.button_ = new ShopStockItemButton(parentObj);
            solritor.Debug.Assert(this.button_ != null);
        }

        // ボタン削除. Delete the button
        private void DestroyButton()
        {
            if (this.button_ != null)
            {
                this.button_.PreDestroy();
                this.button_ = null;
            }
        }

        // ボタン表示設定
        private void SetupButtonDisp()
        {
            if (this.button_ != null)
            {
                // Visibility and input are both gated by isButtonUse_, so a row without the button
                // ignores isDisp_ and isOperate_ here.
                this.button_.SetDisp(isDisp_ && isButtonUse_);
                this.button_.SetOperate(isOperate_ && isButtonUse_);
                this.button_.SetButtonOperate(ShopStockItemButton.BTN_ID.DECIDE, isButtonOperate_);
                this.button_.SetButtonPosRatio(ShopStockItemButton.BTN_ID.DECIDE, buttonPosRatio_);
                this.button_.SetButtonSizeRatio(ShopStockItemButton.BTN_ID.DECIDE, buttonSizeRatio_);
                this.button_.SetButtonType(ShopStockItemButton.BTN_ID.DECIDE, buttonType_);
                this.button_.SetButtonText(ShopStockItemButton.BTN_ID.DECIDE, buttonText_);
                // The button gets the row's full position, size and depth range and places itself
                // through the ratios set above.
                this.button_.SetDispPos(baseDispPos_);
                this.button_.SetDispSize(baseDispSize_);
                this.button_.SetDispRangeZ(dispRangeZ_);
                this.button_.Update();
            }
        }

        // アクター生成. create actor
        private void CreateActor()
        {
            this.actor_ = new TimelineActor();
            solritor.Debug.Assert(this.actor_ != null);
			// Reads parentObj_, which Init has already assigned at this point.
			this.actor_.GetStatusDisplay().CreateDisp(0, this.parentObj_);
		}

        // アクター削除. destroy actor
        private void DestroyActor()
        {
            if (this.actor_ != null)
            {
                // The status display is destroyed before the actor reference is dropped.
                this.actor_.GetStatusDisplay().DestroyDisp();
                this.actor_ = null;
            }
        }

        // アクター表示設定
        private void SetupActorDisp()
        {
            if (this.actor_ != null)
            {
                // Statuses are rebuilt only while the row is visible, so a hidden row keeps its
                // previous icons until it is shown again.
                if(this.isDisp_)
                {
                    IList statusList = null;
					if(this.tlData_ != null)
					{
                        TimelineParam param = this.SearchParamByParamType(TimelineParamType.StatusList);
						if(param != null)
						{
							// A StatusList value that is not an IList is treated as no list.
							statusList = param.ValueObject as IList;
						}
					}

					if(!object.ReferenceEquals(statusList, this.msgStatusList_))
					{
						// ステータス情報が異なるならば再生成の必要あり
						// Must be recreate if the status information is different.
						this.actor_.GetBattleStatus().ClearStatuses();
						if(statusList != null)
						{
							foreach(object obj in statusList)
							{
								// List elements that are not dictionaries are skipped.
								IDictionary param = obj as IDictionary;
								if(param != null)
								{
									StatusInfo info = new StatusInfo();
									info.ParseProgressData(param);
									if(info.Disp != null)
									{
										// Each parsed status display is drawn in 2D and attached
										// under this item's parent object.
										info.Disp.IsDisp2D = true;
										info.Disp.IsConnectToParentObj = true;
										info.Disp.ParentObj = parentObj_;
									}
									this.actor_.GetBattleStatus().AddStatus(info);
								}
							}
						}
					
						// Recorded only after a rebuild, so the next frame sees the same reference
						// and skips this work.
						this.msgStatusList_ = statusList;
					}
				}

                this.actor_.GetStatusDisplay().SetDisp(this.isDisp_);
				if(this.isDisp_)
				{
                    // Example: resolution ratio 2 and DPI ratio 1 give a 64 by 64 status area and
                    // an icon scale of 0.5. With a row at (0,0,0), size (600,96) and range 10, the
                    // strip sits at x = -300 + 124.8 = -175.2, y = -43.2, z = 7.
                    float ratio = GameConst.GetResolutionRatio();
                    float dpiRatio = GameConst.GetDpiRatio();

					this.actor_.GetStatusDisplay().SetDispPos(new Vector3
					(
                        baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * STATUS_ICON_DISP_OFS_RATIO_X,
                        baseDispPos_.y + baseDispSize_.y * STATUS_ICON_DISP_OFS_RATIO_Y,
                        baseDispPos_.z + dispRangeZ_ * 0.7f
					));

					this.actor_.GetStatusDisplay().SetDispSize(new Vector2
                    (
                        (LOADING_ICON_RES_SIZE_Y / ratio) * dpiRatio,
                        (LOADING_ICON_RES_SIZE_Y / ratio) * dpiRatio
					));

                    this.actor_.GetStatusDisplay().SetIconScale((1.0f / ratio) * dpiRatio);
                }
				// Called whether the row is visible or not, so the display processes its hidden
				// state as well.
				this.actor_.GetStatusDisplay().Update(this.actor_);
			}
		}

        // メッセージ表示設定
        private void SetupMessageDisp()
        {
            // Without a message control nothing is laid out or drawn.
            var msg = msgCtrl_;
            if (msg == null)
                return;

            // Text scale is height/144; for a height of 96 that is about 0.667. The message center
            // moves right by (1.3 - 0.6) / 2 = 0.35 heights, which is 33.6.
            float msgDispSizeRatio = baseDispSize_.y / MSG_RES_SIZE_Y;
			var msgDispPos = new Vector3(baseDispPos_.x + baseDispSize_.y * (MSG_DISP_MARGIN_RATIO_LX - MSG_DISP_MARGIN_RATIO_RX) * 0.5f, baseDispPos_.y, baseDispPos_.z + dispRangeZ_ * 0.9f);
            var msgDispScale = new Vector3(msgDispSizeRatio, msgDispSizeRatio, 1.0f);
			// Canvas width is the row width minus 1.9 heights of margin, converted back to
			// unscaled units. Example: (600 - 182.4) / 0.667 is about 626.4, with a height of 112.
			var msgSizeMax = new Vector2
			(
                (baseDispSize_.x - baseDispSize_.y * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX)) / msgDispSizeRatio,
                MSG_DISP_SIZE_Y
			);
            // With a stamp on the right, the event text loses the stamp's width in unscaled units
            // plus 16; for the example that is 626.4 - (216 + 16) = 394.4.
            var msgSizeRight = new Vector2
			(
                msgSizeMax.x - (baseDispSize_.y * STAMP_ICON_DISP_RATIO_X / msgDispSizeRatio + MSG_DISP_PADD),
				msgSizeMax.y
			);
            bool msgExistRight = !string.IsNullOrEmpty(GetDispStampID());

			// Name and HP data are rebuilt on an entry or mode change, or while a required player
			// is still missing. Unlike the icon, there is no retry for face data.
			if(tlData_ != msgTlData_
				|| mode_ != msgMode_
				|| msgPlayerResult_ < msgPlayerRequired_
			)
			{
				// Cleared first so an entry type that sets nothing shows no name and no HP.
				msgPlayer_ = null;
				msgPlayerRequired_ = 0;
				msgPlayerResult_ = 0;
				msgActorName_ = null;
				msgHp_ = 0;
				msgMaxHp_ = 0;
				isMsgHpDisp_ = false;
				if(tlData_ != null)
				{
					switch(tlData_.EventType)
					{
						// Ally and opponent entries, including collect and orb events, show the
						// actor's name and HP.
						case TimelineEventType.BattleStartStatus:
						case TimelineEventType.AllyUseSkill:
						case TimelineEventType.AllyInvalidSkill:
						case TimelineEventType.AllyDamage:
						case TimelineEventType.AllyAttack:
						case TimelineEventType.AllyMiss:
						case TimelineEventType.AllyHeal:
						case TimelineEventType.AllySacrifice:
						case TimelineEventType.AllyStatus:
						case TimelineEventType.AllyRecover:
						case TimelineEventType.AllyRevive:
						case TimelineEventType.AllyEnhance:
						case TimelineEventType.AllyHaste:
						case TimelineEventType.AllyHasteFull:
						case TimelineEventType.AllyHasteEvade:
						case TimelineEventType.AllyDelay:
						case TimelineEventType.AllyDelayFull:
						case TimelineEventType.AllyDelayEvade:
						case TimelineEventType.AllyDecStatusDuration:
						case TimelineEventType.AllyIncStatusDuration:
						case TimelineEventType.AllyCollect:
						case TimelineEventType.AllyCollectMiss:
						case TimelineEventType.AllyCollectNone:
                        case TimelineEventType.AllyCollectOrb:
						case TimelineEventType.AllyCollectExp:
						case TimelineEventType.AllyCollectAddExp:
						case TimelineEventType.AllyFlee:
						case TimelineEventType.AllyFleeMiss:
						case TimelineEventType.AllyCutOff:
						case TimelineEventType.AllyDefeat:
						case TimelineEventType.Steal:
						case TimelineEventType.OpponentUseSkill:
						case TimelineEventType.OpponentInvalidSkill:
						case TimelineEventType.OpponentDamage:
						case TimelineEventType.OpponentMiss:
						case TimelineEventType.OpponentHeal:
						case TimelineEventType.OpponentSacrifice:
						case TimelineEventType.OpponentStatus:
						case TimelineEventType.OpponentRecover:
						case TimelineEventType.OpponentRevive:
						case TimelineEventType.OpponentHaste:
						case TimelineEventType.OpponentHasteFull:
						case TimelineEventType.OpponentHasteEvade:
						case TimelineEventType.OpponentDelay:
						case TimelineEventType.OpponentDelayFull:
						case TimelineEventType.OpponentDelayEvade:
						case TimelineEventType.OpponentDecStatusDuration:
						case TimelineEventType.OpponentIncStatusDuration:
						case TimelineEventType.OpponentCollect:
						case TimelineEventType.OpponentCollectMiss:
						case TimelineEventType.OpponentCollectNone:
                        case TimelineEventType.OpponentCollectOrb:
						case TimelineEventType.OpponentCollectExp:
						case TimelineEventType.OpponentCollectAddExp:
						case TimelineEventType.OpponentFlee:
						case TimelineEventType.OpponentFleeMiss:
						case TimelineEventType.OpponentCutOff:
						case TimelineEventType.OpponentDefeat:
                        case TimelineEventType.AllyStealOrb:
                        case TimelineEventType.OpponentStealOrb:
                        case TimelineEventType.AllyGetOrb:
                        case TimelineEventType.OpponentGetOrb:
                            {
                                TimelineParam param;
                                // In Battle mode the name comes from the OpponentName or
                                // PlayerName param text. A matched opponent takes HP from the
                                // matching dictionary entry, and its break leaves the switch,
                                // skipping the PlayerId lookup that follows.
                                if(this.mode_ == Mode.Battle)
                                {
                                    if(TimelineExtensions.IsActorOpponent(tlData_.EventType))
                                    {
                                        this.msgActorName_ = GetParamTypeText(TimelineParamType.OpponentName);
                                        param = SearchParamByParamType(TimelineParamType.OpponentId);
                                        if (param != null && BattleLeagueData.BattleLeague.MatchingPlayerDataDic.ContainsKey(param.Value))
                                        {
                                            this.msgPlayerRequired_ = 1;
                                            this.msgPlayer_ = BattleLeagueData.BattleLeague.MatchingPlayerDataDic[param.Value];
                                            if (this.msgPlayer_ != null)
                                            {
                                                this.msgPlayerResult_ = 1;
                                                this.msgHp_ = this.msgPlayer_.GetHp();
                                                this.msgMaxHp_ = this.msgPlayer_.GetTotalMaxHp();
                                            }
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        this.msgActorName_ = GetParamTypeText(TimelineParamType.PlayerName);
                                    }

                                    param = this.SearchParamByParamType(TimelineParamType.PlayerId);
                                    if(param != null)
                                    {
                                        this.msgPlayerRequired_ = 1;
                                        // The party players are searched with the snapshot key
                                        // first; PlayerMng with an empty key is the fallback. HP
                                        // comes from the found player's live values.
                                        this.msgPlayer_ = PlayerMng.GetInstance().PartyPlayers.SearchPlayerByPlayerID(param.Value, this.tlData_.SnapshotKey, true);
                                        if(this.msgPlayer_ == null)
                                        {
                                            this.msgPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, true);
                                        }
                                        if(this.msgPlayer_ != null)
                                        {
                                            this.msgPlayerResult_ = 1;
                                            this.msgHp_ = this.msgPlayer_.GetHp();
                                            this.msgMaxHp_ = this.msgPlayer_.GetTotalMaxHp();
                                        }
                                    }
                                }
                                else
                                {
                                    // Timeline mode takes the name from the found player and HP
                                    // from the CurrentHp and MaxHp params. These are parsed as
                                    // float and truncated, so "87.9" shows as 87, and a
                                    // non-numeric value makes float.Parse throw.
                                    param = this.SearchParamByParamType(TimelineParamType.ActorId);
                                    if(TimelineExtensions.IsActorOpponent(tlData_.EventType))
                                    {
                                        if(param == null)
                                        {
                                            param = this.SearchParamByParamType(TimelineParamType.OpponentId);
                                        }
                                    }
                                    if(param != null)
                                    {
                                        this.msgPlayerRequired_ = 1;
                                        this.msgPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, this.tlData_.SnapshotKey, true);
                                        if(this.msgPlayer_ == null)
                                        {
                                            this.msgPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, true);
                                        }
                                        if(this.msgPlayer_ != null)
                                        {
                                            this.msgPlayerResult_ = 1;
                                            this.msgActorName_ = this.msgPlayer_.Name;
                                        }
                                    }

                                    param = this.SearchParamByParamType(TimelineParamType.CurrentHp);
                                    if(param != null)
                                    {
                                        this.msgHp_ = (int)float.Parse(param.Value);
                                    }
                                    param = this.SearchParamByParamType(TimelineParamType.MaxHp);
                                    if(param != null)
                                    {
                                        this.msgMaxHp_ = (int)float.Parse(param.Value);
                                    }
                                }

                                // HP text is enabled for every actor entry that reaches this
                                // point.
                                this.isMsgHpDisp_ = true;
                            }
                            break;
                        case TimelineEventType.EnemyUseSkill:
                        case TimelineEventType.EnemyInvalidSkill:
                        case TimelineEventType.EnemyDamage:
                        case TimelineEventType.EnemyAttack:
                        case TimelineEventType.EnemyMiss:
                        case TimelineEventType.EnemyHeal:
                        case TimelineEventType.EnemySacrifice:
                        case TimelineEventType.EnemyStatus:
                        case TimelineEventType.EnemyRecover:
                        case TimelineEventType.EnemyRevive:
                        case TimelineEventType.EnemyEnhance:
                        case TimelineEventType.EnemyHaste:
                        case TimelineEventType.EnemyHasteFull:
                        case TimelineEventType.EnemyHasteEvade:
                        case TimelineEventType.EnemyDelay:
                        case TimelineEventType.EnemyDelayFull:
                        case TimelineEventType.EnemyDelayEvade:
                        case TimelineEventType.EnemyDecStatusDuration:
                        case TimelineEventType.EnemyIncStatusDuration:
                        case TimelineEventType.EnemyCollect:
                        case TimelineEventType.EnemyCollectMiss:
						case TimelineEventType.EnemyCollectNone:
                        case TimelineEventType.EnemyCollectOrb:
                        case TimelineEventType.EnemyCollectExp:
						case TimelineEventType.EnemyCollectAddExp:
						case TimelineEventType.EnemyFlee:
						case TimelineEventType.EnemyFleeMiss:
						case TimelineEventType.EnemyCutOff:
						case TimelineEventType.EnemyDefeat:
							// In Battle mode the enemy's HP is read live from BattleMng's enemy
							// party through the integer EnemyIndex param; a null actor leaves the
							// HP at 0.
							if(this.mode_ == Mode.Battle)
							{
								this.msgActorName_ = GetParamTypeText(TimelineParamType.EnemyName);
								TimelineParam param = this.SearchParamByParamType(TimelineParamType.EnemyIndex);
								if(param != null)
								{
									EnemyData enemyData = (EnemyData)BattleMng.GetInstance().GetEnemyPartyActor(int.Parse(param.Value));
									if(enemyData != null)
									{
										this.msgHp_ = enemyData.GetHp();
										this.msgMaxHp_ = enemyData.GetTotalMaxHp();
									}
								}
							}
							else
							{
								// Timeline mode gets the display name from EnemyData by ActorId,
								// and HP from the params, parsed the same way as for players.
								TimelineParam param = this.SearchParamByParamType(TimelineParamType.ActorId);
								if(param != null)
								{
									this.msgActorName_ = EnemyData.GetDispName(param.Value, false);
								}
								param = this.SearchParamByParamType(TimelineParamType.CurrentHp);
								if(param != null)
								{
									this.msgHp_ = (int)float.Parse(param.Value);
								}
								param = this.SearchParamByParamType(TimelineParamType.MaxHp);
								if(param != null)
								{
									this.msgMaxHp_ = (int)float.Parse(param.Value);
								}
							}
							this.isMsgHpDisp_ = true;
                            break;

						// These entries show only their event text, with no name and no HP.
						case TimelineEventType.FusionIngredient:
						case TimelineEventType.StartBattle:
						case TimelineEventType.MeetEnemy:
						case TimelineEventType.MeetEnemyMulti:
						case TimelineEventType.BeginCombat:
						case TimelineEventType.StartTurn:
						case TimelineEventType.WinBattle:
						case TimelineEventType.LoseBattle:
						case TimelineEventType.FleeBattle:
						case TimelineEventType.Continue:
						case TimelineEventType.ExceedTurnLimit:
						case TimelineEventType.AdvanceTurnToLimit:
						case TimelineEventType.BonusStatus:
						case TimelineEventType.NextFloor:
						case TimelineEventType.DungeonResult:
                        case TimelineEventType.PartyMemberJoin:
                        case TimelineEventType.PartyMemberLeave:
						case TimelineEventType.UseConsumableItem:
						case TimelineEventType.PartyMemberJoinBattleLeague:
						case TimelineEventType.StartBattleLeagueBattle:
						case TimelineEventType.NextBattle:
						case TimelineEventType.MeetOpponent:
						case TimelineEventType.BattleLeagueResult:
                            break;
						case TimelineEventType.None:
                            break;
						default:
							// Other entry types use the entry's PlayerID to find the actor name;
							// HP is not shown for them.
							if(!string.IsNullOrEmpty(this.tlData_.PlayerID))
							{
								this.msgPlayerRequired_ = 1;
								this.msgPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(this.tlData_.PlayerID, this.tlData_.SnapshotKey, true);
								if(this.msgPlayer_ == null)
								{
									this.msgPlayer_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(this.tlData_.PlayerID, string.Empty, true);
								}
								if(this.msgPlayer_ != null)
								{
									this.msgPlayerResult_ = 1;
									this.msgActorName_ = this.msgPlayer_.Name;
								}
							}
							break;
					}
				}
			}
            // Starts at minus one second and stays there when date display is off, so msgTimeSpan_
            // then stays the same and never forces a redraw on its own.
            System.TimeSpan timeSpan = new System.TimeSpan( 0, 0, -1 );
            if(isDateTimeDisp_)
            {
            	if(tlData_ != null)
                timeSpan = TimelineDataHelper.GetElapsedTime(tlData_.Date);
            }

			if(tlData_ != null)
			{
                // Text is redrawn only when the entry, mode, elapsed time or canvas size changes,
                // or a redraw was requested; otherwise the existing drawing is kept.
                if (tlData_ != msgTlData_
                     || mode_ != msgMode_
                     || timeSpan != msgTimeSpan_
                     || msgSizeMax != msgCanvasSize_
                     || this.isRedraw_
                )
                {
                    StringBuilder sb = new StringBuilder();
                    solritor.Font font = msg.GetMessage().GetFont();


                    // Clears the font's earlier drawing so the redrawn lines do not stack on top
                    // of the old ones.
                    font.ClearDraw();

                    if (!string.IsNullOrEmpty(msgActorName_))
                    {
                        var actorNameSize = font.GetStringDrawSize(msgActorName_);
                        // The actor name is shortened to fit 70 percent of the canvas width and
                        // drawn at the corner given by minus half the canvas size.
                        var drawActorName = TimelineDataHelper.GetSizeReducedString(msgActorName_, actorNameSize.x, msgSizeMax.x * 0.7f);
                        actorNameSize = font.GetStringDrawSize(drawActorName);
                        font.DrawString(drawActorName, msgSizeMax * -0.5f, true);
                    }

                    sb.Length = 0;
                    // The right-hand field is wrapped in a size tag around either elapsed time or
                    // HP. HP is clamped at zero, so -5 of 120 shows as "0/120".
                    sb.Append("<size=87.5>");
                    if (isDateTimeDisp_)
                    {
                        string timeSpanStr = TimelineDataHelper.GetTimeSpanElapsedTimeString(timeSpan);
                        sb.Append(timeSpanStr);
                    }
                    else
                    {
                        if (this.isMsgHpDisp_)
                        {
                            sb.Append(Mathf.Max(msgHp_, 0));
                            sb.Append("/");
                            sb.Append(msgMaxHp_);
                        }
                    }
                    sb.Append("</size>");
                    if (sb.Length > 0)
                    {
                        string str = sb.ToString();
                        var strSize = font.GetStringDrawSize(str);

                        // Shortened to 28 percent of the canvas width and right-aligned, with x
                        // set to half the canvas width minus the string's width.
                        str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, msgSizeMax.x * 0.28f);
                        strSize = font.GetStringDrawSize(str);
                        font.DrawString(str, new Vector2(msgSizeMax.x * 0.5f - strSize.x, msgSizeMax.y * -0.5f + strSize.y * -0.2f), true);
                    }

                    sb.Length = 0;
                    // The event description is shortened to the narrower width when a stamp is
                    // present and drawn one pitch (40) below the name line.
                    if (tlData_.EventType != TimelineEventType.None)
                    {
                        sb.Append(TimelineDataHelper.GetEventDispString(tlData_));
                    }
                    if (sb.Length > 0)
                    {
                        string str = sb.ToString();
                        var strSize = font.GetStringDrawSize(str);
                        str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, msgExistRight ? msgSizeRight.x : msgSizeMax.x);
                        strSize = font.GetStringDrawSize(str);
                        font.DrawString(str, msgSizeMax * -0.5f + new Vector2(0f, g_msgPitch.y), true);
                    }

                    // Entries with sub-events get a symbol text at the right edge; its measured
                    // height is scaled by 64/40 = 1.6 before it is centered vertically.
                    if (tlData_.SubEventNum > 0)
                    {
                        sb.Length = 0;
                        sb.Append(TextMng.GetTextObj("MES_Timeline_SubEventSymbol").GetDispText(0));
                        if (sb.Length > 0)
                        {
                            string str = sb.ToString();
                            var strSize = font.GetStringDrawSize(str);
                            strSize.y *= 64f / g_msgPitch.y;
                            font.DrawString(str, new Vector2(msgSizeMax.x * 0.5f, -strSize.y * 0.5f), true);
                        }
                    }

                    // The cache is recorded only after a redraw, and the one-shot redraw flag is
                    // cleared here.
                    this.msgTlData_ = this.tlData_;
                    this.msgMode_ = this.mode_;
                    this.msgTimeSpan_ = timeSpan;
                    this.msgCanvasSize_ = msgSizeMax;
                    this.isRedraw_ = false;
                }
            }

			// The message shows only when the row is visible and has an entry; position, scale and
			// tint are applied on every call, whether or not the text was redrawn.
			bool isDisp = isDisp_ && tlData_ != null;
            msg.SetEnable(true);
			msg.SetDisp(isDisp);
			msg.SetPos(msgDispPos);
			msg.SetScale(msgDispScale);
			msg.SetVertexColor(ShopPartsBase.GetBaseColor( isGrayOut_, isHighlight_, highlightType_));
		}

		// パラメータ情報から、タイプで探索
		private TimelineParam SearchParamByParamType(TimelineParamType paramType, int index = 0)
		{
			// Returns the index-th match, counted from 0, among the first ParamNum params.
			// Example: types [A, B, A] with index 1 for A return the third param. It returns null
			// when there is no entry, no param array, or too few matches.
			var tlData = this.tlData_;
			if(tlData == null) return null;
			TimelineParam[] param = tlData.Params;
			if(param == null) return null;

			int foundNum = 0;
			for(int i = 0;i < tlData.ParamNum;i ++)
			{
				if(param[i].ParamType == paramType)
				{
					if(foundNum == index)
					{
						return param[i];
					}
					foundNum ++;
				}
			}

			return null;
		}

		// パラメータ情報から、タイプで探索したテキストを取得
		private string GetParamTypeText(TimelineParamType paramType, int index = 0)
		{
			// A missing param gives an empty string rather than null, so callers can assign the
			// result directly as a name.
			TimelineParam param = SearchParamByParamType(paramType, index);
			if(param == null) return string.Empty;
			return TimelineDataHelper.GetTimelineParamText(param, null);
		}

		// パラメータ情報から、タイプで探索した数を取得
		private int GetParamNumByParamType(TimelineParamType paramType)
		{
			// Counts matches over the same ParamNum range as the search; it returns 0 without an
			// entry or param array.
			var tlData = this.tlData_;
			if(tlData == null) return 0;
			TimelineParam[] param = tlData.Params;
			if(param == null) return 0;

			int foundNum = 0;
			for(int i = 0;i < tlData.ParamNum;i ++)
			{
				if(param[i].ParamType == paramType)
				{
					foundNum ++;
				}
			}

			return foundNum;
		}

		// パラメータ情報から、タイプで探索したテキストをタグパーサのプリセットテキストへ設定
		private void SetParamMessageToPresetText(int presetNo, TimelineParamType paramType)
		{
            // Writes the param text into the parser's preset slot; parser_ must exist, so this is
            // valid only between Init and Term.
            this.parser_.SetPresetText(presetNo, this.GetParamTypeText(paramType));
        }

        #endregion

        #region TagParser

        private void CreateTagParser()
        {
            // The assert only reports a failed construction.
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }

        private void DestroyTagParser()
        {
            // PreDestroy runs before the reference is dropped; a second call does nothing because
            // the field is then null.
            if (parser_ != null)
            {
                parser_.PreDestroy();
                parser_ = null;
            }
        }

        #endregion
    }
} // namespace Pelrania
