/*
 * Shows one mail in a detail panel: title, scrollable body with text links, a reward line with an
 * icon, a read mark, and delete and claim-reward buttons over a background. The constructor
 * creates every part under one root GameObject. It registers its message and button controls with
 * UIMng under names suffixed by a per-instance counter. Callers set the mail and its flags through
 * setters, then call Update each frame. Update recomputes layout from the resolution and the home
 * navigation bar and tab sizes, and redraws text only when something changed. PreDestroy releases
 * the parts in reverse creation order.
 */
using System.Text;
using UnityEngine;

namespace Pelrania {
  // 告知画面.
  public class TimelineMailDisplay : TimelinePartsBase {
    //==============================
    // ■ 定数等
    //==============================
    // ウィンドウの Z 位置.
    private const float WIN_POS_Z = -17.0f;
    // UI 入力プライオリティ.
    // ボタン＆メッセージ.
    private const int BUTTON_UI_INPUT_PRIO = -3;
    // アイコン.
    private const int REWARD_ICON_UI_INPUT_PRIO = -3;
    // 2重の壁.
    private const int DOUBLE_WALL_UI_INPUT_PRIO = -2;
    // テキストリンク.
    private const int TEXT_LINK_UI_INPUT_PRIO = -1;


    // 解像度のサイズの基準値.
    private const float MSG_RES_SIZE_Y = 768.0f;

    // メッセージの表示用の基準のマージン.
    private const float MSG_DISP_MARGIN_RATIO_LX = 0.12f;
    /// <summary>
    /// The left and right ratios together remove 24% of the panel width from the text canvas. For
    /// example, a 1000-wide panel leaves 760 display units, which is then divided by the scale.
    /// </summary>
    private const float MSG_DISP_MARGIN_RATIO_RX = 0.12f;
    private const float MSG_DISP_MARGIN_RATIO_BODY_LX = 0.025f;
    private const float MSG_DISP_MARGIN_RATIO_BODY_RX = 0.05f;
    private const float MSG_DISP_MARGIN_RATIO_NARROW_LX = 0.05f;
    private const float MSG_DISP_MARGIN_RATIO_NARROW_RX = 0.05f;

    // メッセージの表示用の基準のオフセット.
    private const float MSG_DISP_OFS_RATIO_X = 0.0f;

    // メッセージの表示用のパディング.
    private const float MSG_DISP_PADD = 16.0f;

    // ボタンの内マージン.
    private const float BTN_INSIDE_MARGIN_X = 32.0f;

    // 削除ボタンの表示用の基準のオフセット.
    private const float DELETE_BTN_DISP_OFS_RATIO_X = -0.21f;

    // 報酬ボタンの表示用の基準のオフセット.
    private const float CLAIM_BTN_DISP_OFS_RATIO_X = 0.21f;

    // ボタンの表示用の基準のレシオ.
    private const float BTN_DISP_RATIO_X = 0.34f;

    // ボタンの表示用の基準のサイズ.
    private const float BTN_DISP_SIZE_Y = 64.0f;

    // ボタンの文言の解像度のサイズの基準値.
    private const float BTN_MSG_RES_SIZE_Y = 64.0f;


    // 既読アイコンの表示用の基準のサイズ.
    private const float READ_ICON_DISP_SIZE_X = 72.0f;
    /// <summary>
    /// The read mark has the same 72×72 size as the reward icon and is placed from the same head
    /// position, so the two overlap.
    /// </summary>
    private const float READ_ICON_DISP_SIZE_Y = 72.0f;

    // 報酬メッセージの表示用のパディング.
    private const float REWARD_MSG_DISP_PADD = 48.0f;

    // 報酬アイコンの表示用の基準のサイズ.
    private const float REWARD_ICON_DISP_SIZE_X = 72.0f;
    /// <summary>
    /// The reward text converts this width into canvas units by dividing by the message scale, then
    /// adds REWARD_MSG_DISP_PADD to push the reward text right of the icon.
    /// </summary>
    private const float REWARD_ICON_DISP_SIZE_Y = 72.0f;
    //==============================
    // ■ 宣言
    //==============================
    private struct BtnInfo {
      /// <summary>
      /// These three flags are per-button overrides set through SetButtonDisp, SetButtonOperate and
      /// SetButtonPress. SetupButtonDisp ANDs the first two with the panel-wide display and input
      /// flags.
      /// </summary>
      public bool isDisp;
      public bool isOperate;
      /// <summary>
      /// Forces the pressed look and label colour even while UIMng's focus is on another control.
      /// </summary>
      public bool isPress;

      /// <summary>
      /// Both controls are registered with UIMng in Init and deleted through UIMng in Term.
      /// </summary>
      public UIWindowButtonCtrl btnCtrl;
      public UIMessageCtrl msgCtrl;

      /// <summary>
      /// text holds the label from TextMng. msgText holds the possibly shortened string last sent
      /// to msgCtrl, and msgCanvasSize holds the canvas it was fitted to. SetupButtonDisp restarts
      /// the label only when one of these comparisons differs.
      /// </summary>
      public string text;
      public string msgText;
      public Vector2 msgCanvasSize;


      //==============================
      // ■ コンストラクタ
      //==============================
      public BtnInfo(bool  _isDisp,
                     bool  _isOperate,
                     bool  _isPress) {
        // Init always passes true, true, false, so each button starts visible, operable and not
        // forced pressed.
        isDisp    = _isDisp;
        isOperate = _isOperate;
        isPress   = _isPress;

        // A struct constructor must assign every field, so the references and cached label data
        // start empty here.
        btnCtrl = null;
        msgCtrl = null;

        text    = null;
        msgText = null;
        msgCanvasSize = Vector2.zero;
      }
    }



    /// <summary>
    /// Each value indexes btnInfoes_, g_btnInfoList and g_btnMsgInfoList, so the order here must
    /// match the entries of both static arrays.
    /// </summary>
    public enum BTN_ID {
      DELETE = 0,       // 削除.
      CLAIM_REWARD,     // 報酬.

      /// <summary>
      /// NUM is the count of buttons (2) and is used as the array size and loop bound everywhere.
      /// </summary>
      NUM,
    }
    //==============================
    // ■ 変数、定数.
    //==============================
    // パーツ.
    private TextTagParser  parser_;
    /// <summary>
    /// Root object that the scroll bar, background, messages and buttons are parented to; Term
    /// destroys it last and sets it to null.
    /// </summary>
    private GameObject base_;

    private TimelineMailBg        bg_;
    /// <summary>
    /// Title message control; the reward line is also drawn on its font, so it stays fixed while
    /// the body scrolls.
    /// </summary>
    private UIMessageCtrl         msgCtrl_;

    /// <summary>
    /// Body message control. It alone is positioned with the scroll offset and owns the text link
    /// buttons.
    /// </summary>
    private UIMessageCtrl         bodyMsgCtrl_;
    /// <summary>
    /// Set on each body redraw, in display units (canvas size times scale). DispSize is the drawn
    /// text and LimitSize the visible window; they set the scroll range. The upper and lower
    /// margins bound the scroll bar.
    /// </summary>
    private Vector2               bodyMsgDispSize_;
    private Vector2               bodyMsgLimitSize_;
    private Vector2               bodyMsgUpperMarginSize_;
    private Vector2               bodyMsgLowerMarginSize_;

    /// <summary>
    /// Indexed by BTN_ID; null after Term, which every accessor checks.
    /// </summary>
    private BtnInfo[]             btnInfoes_;

    /// <summary>
    /// Shows the "check" item when the mail is read and carries a reward.
    /// </summary>
    private ShopStockItemIcon     readIcon_;

    private ShopStockItemIcon     rewardIcon_;
    /// <summary>
    /// Top-left of the reward row in display units. It is written only when the message text is
    /// redrawn and keeps its last value between redraws.
    /// </summary>
    private Vector3               rewardIconHeadPos_;


    // メッセージ用.
    // 設定.
    private static Vector2 g_msgPitch = new Vector2(0.0f, 40.0f);
    /// <summary>
    /// Together with the 40-unit line pitch above, this is applied to both message controls in
    /// Init. Many vertical offsets in SetupMessageDisp are multiples of g_msgPitch.y.
    /// </summary>
    private static Color   g_msgColor = Color.black;
    // 設定値.
    private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
      // タイトル.
      new UIMessageBuildInfo("MsgTMDWh", Vector3.zero, Vector2.one, null),
      // 本文.
      new UIMessageBuildInfo("MsgTMDBo", Vector3.zero, Vector2.one, null),
    };


    // ボタン用.
    // 設定値.
    private static UIWindowButtonBuildInfo[] g_btnInfoList = new UIWindowButtonBuildInfo[] {
      // 削除.
      new UIWindowButtonBuildInfo("WinTMDDe", Vector3.zero, Vector2.zero,
                      GameConst.CommonNegativeButtonUvs, true, 0, 1, 0, "common/button_01", string.Empty),
      // 報酬受け取り.
      new UIWindowButtonBuildInfo("WinTMDCR", Vector3.zero, Vector2.zero,
                      GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 0, "common/button_01", string.Empty),
    };

    // 文言用.
    // 設定値.
    private static UIMessageBuildInfo[] g_btnMsgInfoList = new UIMessageBuildInfo[] {
      // 削除.
      new UIMessageBuildInfo("MsgRMDDe", Vector3.zero, Vector2.one, null),
      // 報酬受け取り.
      new UIMessageBuildInfo("MsgRMDCR", Vector3.zero, Vector2.one, null),
    };

    // 位置.
    private Vector3      baseDispPos_;
    /// <summary>
    /// Recomputed at the start of every Update, so screen or bar size changes take effect on the
    /// next frame.
    /// </summary>
    private Vector2      baseDispSize_;
    /// <summary>
    /// Depth span for the parts. Each part sits at baseDispPos_.z plus a fraction of this: with -17
    /// and -0.2, the body is at -17.02, the reward icon at -17.06, the read mark at -17.08, the
    /// buttons at -17.1 and the labels at -17.12.
    /// </summary>
    private float        dispRangeZ_;

    // スクロール情報.
    private Vector2 scrollPos_;
    /// <summary>
    /// Only yMin is ever non-zero, so the allowed scroll range is x = 0 and y in [yMin, 0].
    /// </summary>
    private Rect scrollLimitRect_;

    // スクロールバー.
    private ScrollBar scrlBar_;

    // 他
    private MailMessage mail_;
    /// <summary>
    /// Caller-set state read during Update. isRead_ also takes part in the redraw check.
    /// </summary>
    private bool        isRead_;
    private bool        isDeletable_;
    private bool        isRewardClaimable_;


    // 通知が切り替わったとき検出用.
    private MailMessage msgMail_;
    /// <summary>
    /// Snapshot taken at the last text redraw. SetupMessageDisp compares the current mail
    /// reference, read flag and canvas size against these to decide whether to redraw.
    /// </summary>
    private bool        isMsgRead_;
    private Vector2     msgCanvasSize_;

    // データ更新.
    private bool        isMsgRefresh_;


    // 番号.
    private static int totalIndex_ = 0;
    //=========================================================================
    // ■ 公開メソッド.
    //=========================================================================
    //=============================================================
    // ▲ 初期化.
    //=============================================================
    public TimelineMailDisplay() {
      // All parts and UI controls are created here, so an instance is usable immediately and needs
      // PreDestroy to release them.
      Init();
    }



    //=============================================================
    // ▲ 解放.
    //=============================================================
    public void PreDestroy() {
      // Removes the UIMng controls, the icons, the parser and the root GameObject created in Init.
      Term();
    }



    //=============================================================
    // ▲ 更新.
    //=============================================================
    // 更新.
    public void Update() {
      // 基本.
      baseDispPos_ = GetSuitableDispPos();
      // The layout values come first because every Setup method below reads baseDispPos_,
      // baseDispSize_ and dispRangeZ_.
      baseDispSize_ = GetSuitableDispSize();
      // Negative, so parts given a larger fraction of this range end up at a more negative z.
      dispRangeZ_ = -0.2f;

      // メッセージの情報.
      SetupMessageDispInfo();

      // 背景.
      SetupBgDisp();

      // メッセージ.
      SetupMessageDisp();
      // Runs after SetupMessageDisp so it sees the freshly clamped scrollPos_ and margins. The
      // icon setups after the buttons likewise read the rewardIconHeadPos_ written during the
      // message redraw.
      SetupMessageScrollBarDisp();

      // ボタン.
      SetupButtonDisp();

      // 既読アイコン.
      SetupReadIconDisp();

      // 報酬アイコン.
      SetupRewardIconDisp();
    }



    //=============================================================
    // ▲ ゲームオブジェクト取得.
    //=============================================================
    public GameObject GetGameObject() {
      // Root of the panel's hierarchy; null after PreDestroy.
      return base_;
    }
    //=============================================================
    // ▲ UIの有効設定.
    //=============================================================
    public void SetUIEnable(bool  isUIEnable) {
      // Covers the scroll bar, background, both messages and the buttons; the read and reward
      // icons are not changed here.
      if (scrlBar_ != null) {
        scrlBar_.SetUIEnable(isUIEnable);
      }

      if (bg_ != null) {
        bg_.SetUIEnable(isUIEnable);
      }

      if (msgCtrl_ != null) {
        msgCtrl_.SetEnable(isUIEnable);
      }

      if (bodyMsgCtrl_ != null) {
        bodyMsgCtrl_.SetEnable(isUIEnable);
      }

      if (btnInfoes_ != null) {
        for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii) {
          if (btnInfoes_[ii].btnCtrl != null) {
            btnInfoes_[ii].btnCtrl.SetEnable(isUIEnable);
          }
          if (btnInfoes_[ii].msgCtrl != null) {
            btnInfoes_[ii].msgCtrl.SetEnable(isUIEnable);
          }
        }
      }
    }

    //=============================================================
    // ▲ 表示設定.
    //=============================================================
    public override void SetDisp(bool isDisp) {
      // Non-immediate variant: the flag is passed on with isImmediately false.
      SetDisp(isDisp, false);
    }
    public override void SetDisp(bool isDisp, bool isImmediately) {
      // Stored so the Setup methods reapply it on every Update, in addition to being pushed to
      // each part now.
      isDisp_ = isDisp;

      if (scrlBar_ != null) {
        scrlBar_.SetDisp(isDisp_, isImmediately);
      }

      if (bg_ != null) {
        bg_.SetDisp(isDisp_, isImmediately);
      }

      if (msgCtrl_ != null) {
        msgCtrl_.SetDisp(isDisp_, isImmediately);
      }

      if (bodyMsgCtrl_ != null) {
        bodyMsgCtrl_.SetDisp(isDisp_, isImmediately);
      }

      if (btnInfoes_ != null) {
        for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii) {
          if (btnInfoes_[ii].btnCtrl != null) {
            btnInfoes_[ii].btnCtrl.SetDisp(isDisp_, isImmediately);
          }
          if (btnInfoes_[ii].msgCtrl != null) {
            btnInfoes_[ii].msgCtrl.SetDisp(isDisp_, isImmediately);
          }
        }
      }

      if (readIcon_ != null) {
        readIcon_.SetDisp(isDisp_, isImmediately);
      }

      if (rewardIcon_ != null) {
        rewardIcon_.SetDisp(isDisp_, isImmediately);
      }
    }



    //=============================================================
    // ▲ 表示判定.
    //=============================================================
    public bool IsDisp() {
      return isDisp_;
    }



    //=============================================================
    // ▲ 処理中判定.
    //=============================================================
    public bool IsOperating(bool  isExcludeLink = false) {
      // ボタンを操作検出.
      if (btnInfoes_ != null) {
        // True while any button is mid-operation, checked before the body's text links.
        for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii) {
          UIWindowButtonCtrl btnCtrl = btnInfoes_[ii].btnCtrl;
          if (btnCtrl != null && btnCtrl.IsOperating()) {
            return true;
          }
        }
      }


      // テキストリンクを操作検出.
      if (!isExcludeLink && bodyMsgCtrl_ != null) {
        // Link buttons exist only after a body redraw has called CreateLinkButton; isExcludeLink
        // skips them.
        if (bodyMsgCtrl_.IsAnyLinkButtonOperating()) {
          return true;
        }
      }


      // 何も操作していない.
      return false;
    }



    //=============================================================
    // ▲ リセット.
    //=============================================================
    public void ResetAllButton(bool  isExcludeLink = false) {
      // ボタンをリセット.
      if (btnInfoes_ != null) {
        // Reset is called on every existing button; text links are reset too unless excluded.
        for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii) {
          UIWindowButtonCtrl btnCtrl = btnInfoes_[ii].btnCtrl;
          if (btnCtrl != null) {
            btnCtrl.Reset();
          }
        }
      }


      // テキストリンクをリセット.
      if (!isExcludeLink && bodyMsgCtrl_ != null) {
        bodyMsgCtrl_.ResetAllLinkButton();
      }
    }



    //=============================================================
    // ▲ 特殊制御.
    //=============================================================
    // ボタンの特殊制御.
    public void SetButtonDisp(BTN_ID id, bool isDisp) {
      // ボタン.
      if (btnInfoes_ != null) {
        // The id indexes the array directly, so it must be below BTN_ID.NUM, or C# throws
        // IndexOutOfRangeException. The stored flag takes effect on the next Update.
        btnInfoes_[(int)id].isDisp = isDisp;
      }
    }
    public void SetButtonOperate(BTN_ID id, bool  isOperate) {
      // ボタン.
      if (btnInfoes_ != null) {
        btnInfoes_[(int)id].isOperate = isOperate;
      }
    }
    public void SetButtonPress(BTN_ID id, bool  isPress) {
      // ボタン.
      if (btnInfoes_ != null) {
        btnInfoes_[(int)id].isPress = isPress;
      }
    }
    public bool IsButtonDecide(BTN_ID id) {
      // 決定したか.
      if (btnInfoes_ != null) {
        // Reports the button control's own decision state; returns false after Term because
        // btnInfoes_ is null.
        UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
        if (btnCtrl != null && btnCtrl.IsDecide()) {
          return true;
        }
      }

      return false;
    }

    // 背景の特殊制御.
    public bool IsBgPartsOperating() {
      // True when any background part is being operated.
      if (bg_ != null && bg_.IsPartsOperating()) {
        return true;
      }
      return false;
    }

    // スクロールの特殊制御.
    public void SetScrollPos(Vector2  scrollPos) {
      // Stored unchecked. The next Update clamps it in SetupMessageDispInfo to y in
      // [scrollLimitRect_.yMin, 0] and x = 0.
      scrollPos_ = scrollPos;
    }
    public Vector2 GetScrollPos() {
      return scrollPos_;
    }
    public Rect GetScrollLimitRect() {
      return scrollLimitRect_;
    }
    public bool IsScrollBarOperating() {
      if (scrlBar_ != null) {
        return scrlBar_.IsButtonOperating();
      }
      return false;
    }
    public bool IsScrollBarDragging() {
      if (scrlBar_ != null) {
        return scrlBar_.IsButtonDragging();
      }
      return false;
    }
    /// <summary>
    /// Returns zero when the scroll bar is gone, as it is after Term.
    /// </summary>
    public Vector2 GetScrollBarDraggingPosRatio() {
      if (scrlBar_ != null) {
        return scrlBar_.GetButtonDraggingPosRatio();
      }
      return Vector2.zero;
    }

    // メッセージの特殊制御.
    public void SetMailMessageData(MailMessage  mail) {
      // The redraw check compares references. Passing a different object redraws the text on the
      // next Update; changing the same object in place needs Refresh.
      mail_ = mail;
    }
    public MailMessage GetMailMessageData() {
      return mail_;
    }
    /// <summary>
    /// A change triggers a text redraw and decides, together with IsRewardExist, whether the read
    /// mark shows.
    /// </summary>
    public void SetRead(bool  isRead) {
      isRead_ = isRead;
    }
    public bool IsRead() {
      return isRead_;
    }
    /// <summary>
    /// Only changes the delete button's animation numbers in SetupButtonDisp; its input follows the
    /// operate flags.
    /// </summary>
    public void SetDeletable(bool  isDeletable) {
      isDeletable_ = isDeletable;
    }
    public bool IsDeletable() {
      return isDeletable_;
    }
    /// <summary>
    /// Only changes the claim button's animation numbers in SetupButtonDisp, in the same way as the
    /// delete flag.
    /// </summary>
    public void SetRewardClaimable(bool  isRewardClaimable) {
      isRewardClaimable_ = isRewardClaimable;
    }
    public bool IsRewardClaimable() {
      return isRewardClaimable_;
    }
    public void Refresh() {
      // Forces one redraw in the next SetupMessageDisp, which clears the flag afterwards.
      isMsgRefresh_ = true;
    }



    //=============================================================
    // ▲ 独立した制御.
    //=============================================================
    // 報酬アイコンのボタン処理.
    public void ResetRewardIconButton() {
      // The reward icon's button is enabled only for item rewards, in SetupRewardIconDisp.
      if (rewardIcon_ != null) {
        rewardIcon_.ResetButton();
      }
    }
    public bool IsRewardIconButtonDecide() {
      if (rewardIcon_ != null) {
        return rewardIcon_.IsButtonDecide();
      }
      return false;
    }
    //=========================================================================
    // ■ 非公開メソッド.
    //=========================================================================
    //=============================================================
    // ▲ 初期化/解放.
    //=============================================================
    private void Init() {
      // 番号.
      int index = totalIndex_++;

      // The counter value taken above makes every instance's UIMng control names unique; the
      // cached redraw state starts empty so the first Update always redraws.
      mail_ = null;
      isRead_ = false;
      isDeletable_ = false;
      isRewardClaimable_ = false;

      msgMail_ = null;
      isMsgRead_ = false;
      msgCanvasSize_ = Vector2.zero;

      isMsgRefresh_ = false;


      baseDispPos_  = Vector3.zero;
      baseDispSize_ = Vector2.zero;
      dispRangeZ_   = 0.0f;

      // Every part below is parented to this object when it exists, so destroying it in Term
      // removes the whole hierarchy.
      base_ = new GameObject("TimelineMailDisplay");
      solritor.Debug.Assert(base_ != null);


      // The scroll bar is parented to the root; Term detaches it again before destroying it.
      scrlBar_ = new ScrollBar(null);
      solritor.Debug.Assert(scrlBar_ != null);
      if (base_ != null) {
        scrlBar_.SetParentGameObject(base_);
      }


      bg_ = new TimelineMailBg();
      solritor.Debug.Assert(bg_ != null);
      // The background parts get priority -2, between the buttons and reward icon (-3) and the
      // text links (-1).
      bg_.SetPartsInputPriority(DOUBLE_WALL_UI_INPUT_PRIO);
      if (base_ != null) {
        bg_.SetParentGameObject(base_);
      }


      // メッセージ.
      for (int ii = 0; ii < (int)g_msgInfoList.Length; ++ii) {
        // The per-instance suffix separates the instances' controls in UIMng, for example the
        // first and second instance add "_0" and "_1" to the same base name.
        string name = g_msgInfoList[ii].name_ + "_" + index;
        // The new name is set on the clone, so the shared static template keeps its base name for
        // later instances.
        UIMessageBuildInfo info = g_msgInfoList[ii].Clone();
        info.name_ = name;

        // UIMng creates the control from the build info, and it is then fetched back by name to
        // get the typed control.
        UIMng.GetInstance().AddMessage(info);

        // If the lookup fails, msgCtrl is null and is stored as null; SetupMessageDisp and the
        // other accessors skip null controls.
        UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(name);
        if (msgCtrl != null) {
          msgCtrl.SetPitch(g_msgPitch);
          msgCtrl.SetColor(g_msgColor);

          if (base_ != null) {
            msgCtrl.SetParentGameObject(base_);
          }
        }

        // 保持.
        if (ii == 0) {
          // Entry 0 of g_msgInfoList is the title and entry 1 the body, so that array's order
          // decides which control is which.
          msgCtrl_ = msgCtrl;
        } else
        if (ii == 1) {
          bodyMsgCtrl_ = msgCtrl;
        }
      }
      // Zero sizes give a scroll limit of 0, so nothing scrolls until the body has been drawn.
      bodyMsgDispSize_ = Vector2.zero;
      bodyMsgLimitSize_ = Vector2.zero;
      bodyMsgUpperMarginSize_ = Vector2.zero;
      bodyMsgLowerMarginSize_ = Vector2.zero;

      // スクロール.
      scrollPos_ = Vector2.zero;
      // An all-zero rectangle, consistent with the zero body sizes above.
      scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);


      // ボタン.
      btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
      // Each button gets a window button and a label message, named from the matching entries of
      // the two static arrays plus the instance suffix.
      for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii) {
        string btnName = g_btnInfoList[ii].name_ + "_" + index;
        string btnMsgName = g_btnMsgInfoList[ii].name_ + "_" + index;

        UIWindowButtonBuildInfo btnInfo = g_btnInfoList[ii].Clone();
        btnInfo.name_ = btnName;
        UIMng.GetInstance().AddWindowButton(btnInfo);

        UIMessageBuildInfo btnMsgInfo = g_btnMsgInfoList[ii].Clone();
        btnMsgInfo.name_ = btnMsgName;
        UIMng.GetInstance().AddMessage(btnMsgInfo);

        UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(btnName);
        UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(btnMsgName);
        solritor.Debug.Assert(btnCtrl != null);
        solritor.Debug.Assert(msgCtrl != null);

        // Buttons take priority -3, the same value as the reward icon.
        btnCtrl.SetInputPriority(BUTTON_UI_INPUT_PRIO);

        // ゲームオブジェクトを保持させる.
        if (base_ != null) {
          // The label is parented separately from the button; both hang directly under the root.
          btnCtrl.SetParentGameObject(base_);
          msgCtrl.SetParentGameObject(base_);
        }


        // A new BtnInfo replaces the default array element, then the looked-up controls and the
        // label text are attached.
        btnInfoes_[ii] = new BtnInfo(true, true, false);
        btnInfoes_[ii].btnCtrl = btnCtrl;
        btnInfoes_[ii].msgCtrl = msgCtrl;

        switch ((BTN_ID)ii) {
        case BTN_ID.DELETE:
          // Label text is read once from TextMng here; SetupButtonDisp shortens it to fit the
          // current canvas.
          btnInfoes_[ii].text = TextMng.GetTextObj("MES_Mailbox_Menu_Delete").GetDispText(0);
          break;

        case BTN_ID.CLAIM_REWARD:
          btnInfoes_[ii].text = TextMng.GetTextObj("MES_Mailbox_Menu_ClaimReward").GetDispText(0);
          break;

        default:
          btnInfoes_[ii].text = string.Empty;
          break;
        }
      }


      // アイコン.
      readIcon_ = new ShopStockItemIcon(null);
      // The read mark gets no input priority, unlike the reward icon below.
      solritor.Debug.Assert(readIcon_ != null);


      // アイコン.
      rewardIcon_ = new ShopStockItemIcon(null);
      solritor.Debug.Assert(rewardIcon_ != null);
      // Same priority as the buttons.
      rewardIcon_.SetButtonInputPriority(REWARD_ICON_UI_INPUT_PRIO);

      // Stays zero until the first redraw with a mail.
      rewardIconHeadPos_ = Vector3.zero;


      // テキストタグ用.
      CreateTagParser();
    }



    //=============================================================
    // ▲ 初期化/解放.
    //=============================================================
    private void Term() {
      // テキストタグ用.
      DestroyTagParser();


      // アイコン.
      if (rewardIcon_ != null) {
        // Icons are released before the UIMng controls and background, the reverse of their
        // creation order in Init.
        rewardIcon_.PreDestroy();
        rewardIcon_ = null;
      }

      // アイコン.
      if (readIcon_ != null) {
        readIcon_.PreDestroy();
        readIcon_ = null;
      }


      // ボタン.
      if (btnInfoes_ != null) {
        for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii) {
          if (btnInfoes_[ii].msgCtrl != null) {
            // Each label and button control is removed from UIMng and its reference cleared before
            // the array itself is dropped.
            UIMng.GetInstance().DeleteControl(btnInfoes_[ii].msgCtrl);
            btnInfoes_[ii].msgCtrl = null;
          }
          if (btnInfoes_[ii].btnCtrl != null) {
            UIMng.GetInstance().DeleteControl(btnInfoes_[ii].btnCtrl);
            btnInfoes_[ii].btnCtrl = null;
          }
        }

        btnInfoes_ = null;
      }


      // メッセージ.
      if (bodyMsgCtrl_ != null) {
        // The body is deleted before the title, the reverse of their creation order.
        UIMng.GetInstance().DeleteControl(bodyMsgCtrl_);
        bodyMsgCtrl_ = null;
      }

      if (msgCtrl_ != null) {
        UIMng.GetInstance().DeleteControl(msgCtrl_);
        msgCtrl_ = null;
      }


      // 背景.
      if (bg_ != null) {
        bg_.PreDestroy();
        bg_ = null;
      }


      // スクロールバー.
      if (scrlBar_ != null) {
        // Detached from the root first, so the PreDestroy below acts on an unparented scroll bar.
        scrlBar_.SetParentGameObject(null);
      }

      if (scrlBar_ != null) {
        scrlBar_.PreDestroy();
        scrlBar_ = null;
      }


      // ゲームオブジェクトを削除.
      if (base_ != null) {
        // Unity's Object.Destroy takes effect at the end of the current frame; the field is
        // cleared now so later calls see null.
        UnityEngine.Object.Destroy(base_);
        base_ = null;
      }
    }
    //=============================================================
    // ▲ 取得.
    //=============================================================
    private Vector3 GetSuitableDispPos() {
      // ナビゲーションバーの情報.
      Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();

      // ホームタブの情報.
      Vector2 tabSize = HomeTab.GetSuitableDispSize();


      // 計算.
      Vector3 dispPos;

      // The tab sits at the bottom and the navigation bar at the top, so halving their difference
      // centres the panel between them. Example: tab height 100 and bar height 60 give y = 20.
      dispPos.x = 0.0f;
      dispPos.y = (tabSize.y - naviSize.y) * 0.5f;
      dispPos.z = WIN_POS_Z;


      return dispPos;
    }
    private Vector2 GetSuitableDispSize() {
      // ナビゲーションバーの情報.
      Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();

      // ホームタブの情報.
      Vector2 tabSize = HomeTab.GetSuitableDispSize();


      // 計算.
      Vector2 dispSize;

      Vector2 res     = GameConst.GetResolution();
      float   resRate = GameConst.GetResolutionRatio();

      // Full screen width in display units; the height leaves out both bars. Example: screen
      // height 1000 after dividing by resRate, bar 60 and tab 100 give 840.
      dispSize.x = res.x / resRate;
      dispSize.y = res.y / resRate - (naviSize.y + tabSize.y);


      return dispSize;
    }
    private Vector3 GetButtonSuitableDispPos(BTN_ID  id) {
      // ホームタブの情報.
      Vector2 tabSize = HomeTab.GetSuitableDispSize();

      // ボタンの情報.
      Vector2 btnSize = GetButtonSuitableDispSize(id);


      // 計算.
      Vector3 dispPos;

      Vector2 res     = GameConst.GetResolution();
      float   resRate = GameConst.GetResolutionRatio();


      switch (id) {
      default:
      case BTN_ID.DELETE:
        // The two buttons sit symmetrically at ±21% of the screen width, for example -210 and +210
        // when the width is 1000. Unknown ids fall through to the delete position.
        dispPos.x = res.x * DELETE_BTN_DISP_OFS_RATIO_X / resRate;
        break;

      case BTN_ID.CLAIM_REWARD:
        dispPos.x = res.x * CLAIM_BTN_DISP_OFS_RATIO_X / resRate;
        break;
      }
      // Uses a fixed -400 plus the tab and button heights, independent of baseDispPos_. Example:
      // tab 100 and button 64 give y = -236.
      dispPos.y = -400.0f + (tabSize.y + btnSize.y * 1.0f);
      // Half the depth range, -17.1 with the current values.
      dispPos.z = baseDispPos_.z + dispRangeZ_ * 0.5f;


      return dispPos;
    }
    private Vector2 GetButtonSuitableDispSize(BTN_ID  id) {
      // ボタンの情報.
      Vector2 dispSize;

      Vector2 res      = GameConst.GetResolution();
      float   resRate  = GameConst.GetResolutionRatio();
      float   dpiRatio = GameConst.GetDpiRatio();

      // 34% of screen width, for example 340 at width 1000. The height is 64 scaled by the DPI
      // ratio and divided by the resolution ratio.
      dispSize.x = res.x * BTN_DISP_RATIO_X / resRate;
      dispSize.y = BTN_DISP_SIZE_Y / resRate * dpiRatio;


      return dispSize;
    }

    //=============================================================
    // ▲ 取得.
    //=============================================================
    private Vector3 GetMessageSuitableDispPos(BTN_ID  id) {
      // ボタンの情報.
      Vector3 dispPos = GetButtonSuitableDispPos(id);


      // 計算.
      dispPos.z = baseDispPos_.z + dispRangeZ_ * 0.6f;


      // Same x and y as the button, but at 0.6 of the depth range (-17.12), against the button's
      // 0.5.
      return dispPos;
    }
    private Vector2 GetMessageSuitableDispSize(BTN_ID  id) {
      // ボタンの情報.
      Vector2 dispSize = GetButtonSuitableDispSize(id);


      // 計算.
      Vector2 msgSize;

      float resRate  = GameConst.GetResolutionRatio();
      float dpiRatio = GameConst.GetDpiRatio();

      // The label width is the button width minus one button height. Example: a 340×64 button
      // gives a 276-wide label.
      msgSize.x = dispSize.x - BTN_DISP_SIZE_Y / resRate * dpiRatio;
      msgSize.y = dispSize.y;


      return msgSize;
    }

    //=============================================================
    // ▲ 処理.
    //=============================================================
    private void SetupBgDisp() {
      if (bg_ == null) {
        return;
      }

      // The background reapplies the panel's display flag and updates every frame, independent of
      // the mail.
      bg_.SetDisp(isDisp_);
      bg_.Update();
    }
    private void SetupMessageDisp() {
      // Both messages are required, so without either one no text is redrawn and the snapshot is
      // not updated.
      UIMessageCtrl msgCtrl = msgCtrl_;
      UIMessageCtrl bodyMsgCtrl = bodyMsgCtrl_;
      if (msgCtrl == null || bodyMsgCtrl == null) {
        return;
      }


      // 表示設定用.
      // 設定処理.
      float scl = baseDispSize_.y / MSG_RES_SIZE_Y;
      // The title uses a fixed position, while the body position below includes the scroll offset.
      // The scale maps a 768-unit-tall canvas onto the panel, for example a panel height of 840
      // gives scl 1.09375.
      Vector3 dispPos = new Vector3(baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X,
                                    baseDispPos_.y,
                                    baseDispPos_.z + dispRangeZ_ * 0.6f);
      // After clamping, scrollPos_.y is at most 0, so subtracting it moves the body up. For
      // example, a scroll of -50 raises it by 50 display units. The body sits at 0.1 of the depth
      // range.
      Vector3 scrollDispPos = new Vector3(baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X + -scrollPos_.x,
                                          baseDispPos_.y + -scrollPos_.y,
                                          baseDispPos_.z + dispRangeZ_ * 0.1f);
      Vector3 dispScl = new Vector3(scl, scl, 1.0f);

      Vector2 msgCanvasSize;
      // The canvas height is always 768 because it is baseDispSize_.y divided by the same ratio.
      // The width is 76% of the panel, for example 760 / 1.09375 ≈ 694.9 for a 1000-wide panel.
      msgCanvasSize.x = (baseDispSize_.x - baseDispSize_.x * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX)) / scl;
      msgCanvasSize.y = baseDispSize_.y / scl;


      // メッセージが更新されたかどうか.
      if (mail_          != msgMail_      ||
          isRead_        != isMsgRead_    ||
          isMsgRefresh_  ||
          msgCanvasSize  != msgCanvasSize_) {

        // テキストを構成するための一時的な入れ物.
        var builder = new System.Text.StringBuilder();
        // Everything in this block runs only when the mail reference, read flag, refresh request
        // or canvas size changed since the last redraw.
        var msgFont = msgCtrl.GetMessage().GetFont();
        var bodyMsgFont = bodyMsgCtrl.GetMessage().GetFont();


        // リセット.
        msgFont.ClearDraw();
        // Both fonts are cleared before drawing. With no mail the text stays empty, while the body
        // sizes and rewardIconHeadPos_ keep their previous values.
        bodyMsgFont.ClearDraw();


        // 内容.
        if (mail_ != null) {
          Vector2 pos;
          Vector2 textSize;

          // (40 - 32) / 2 = 4 canvas units added to every text row below.
          float pitchOfsY = (g_msgPitch.y - BTN_INSIDE_MARGIN_X) * 0.5f;


          // タイトルを描画.
          builder.Length = 0;
          // The size tags wrap each text, and GetSizeReducedString receives the measured width and
          // the allowed width for the whole tagged string.
          builder.Append("<size=120>");
          builder.Append(mail_.GetTitle());
          builder.Append("</size>");

          if (builder.Length > 0) {
            string title = builder.ToString();
            textSize = msgFont.GetStringDrawSize(title);
            float srcSize = textSize.x;
            float dstSize = msgCanvasSize.x;
            title = TimelineDataHelper.GetSizeReducedString(title, srcSize, dstSize);
            // Canvas coordinates are centred, with y growing downward. The title starts at the
            // left edge, y = -384 + 12 + 4 = -368 on the 768-tall canvas.
            msgFont.DrawString(title, new Vector2(msgCanvasSize.x * -0.5f,
                                                  msgCanvasSize.y * -0.5f + g_msgPitch.y * 0.3f + pitchOfsY), true);
          }


          // 本文を描画.
          builder.Length = 0;
          builder.Append("<size=85>");
          builder.Append(mail_.GetBody());
          builder.Append("</size>");

          if (builder.Length > 0) {
            string body = builder.ToString();
            textSize = bodyMsgFont.GetStringDrawSize(body);
            float srcSize = textSize.x;
            // The body may use 92.5% of the canvas width. It starts at -0.475 of the width,
            // leaving 2.5% on the left, and its first line is at -384 + 84 + 4 = -296.
            float dstSize = msgCanvasSize.x * 0.925f;
            body = TimelineDataHelper.GetSizeReducedString(body, srcSize, dstSize);
            // The body is measured again after shortening, so the stored display size matches what
            // was actually drawn.
            textSize = bodyMsgFont.GetStringDrawSize(body);
            bodyMsgFont.DrawString(body, new Vector2(msgCanvasSize.x * -0.475f,
                                                      msgCanvasSize.y * -0.5f + g_msgPitch.y * 2.1f + pitchOfsY), true);


            // テキストリンクを作成.
            bodyMsgCtrl.CreateLinkButton(dispScl);
            bodyMsgCtrl.SetLinkButtonInputPriorityAll(TEXT_LINK_UI_INPUT_PRIO);


            // 情報を格納.
            bodyMsgDispSize_ = textSize * scl;
            bodyMsgLimitSize_ = new Vector2(msgCanvasSize.x * 0.925f, g_msgPitch.y * 10.9f) * scl;
            bodyMsgUpperMarginSize_ = new Vector2(msgCanvasSize.x, g_msgPitch.y * 2.1f) * scl;
            bodyMsgLowerMarginSize_ = new Vector2(msgCanvasSize.x, msgCanvasSize.y - g_msgPitch.y * 13.0f) * scl;
          }
          else {
            // テキストリンクを削除.
            bodyMsgCtrl.DestroyLinkButton();


            // 情報を格納.
            bodyMsgDispSize_ = Vector2.zero;
            bodyMsgLimitSize_ = Vector2.zero;
            bodyMsgUpperMarginSize_ = Vector2.zero;
            bodyMsgLowerMarginSize_ = Vector2.zero;
          }

          // The scroll limits are recomputed right away so that the clamp and the scroll bar later
          // in this Update use the new body size.
          SetupMessageDispInfo();


          // 報酬を描画.
          bool isRewardIn = false;
          // Only one reward is described, chosen in the order item, gold, key, battle coin. An
          // item's quantity is appended only when it is above 1.
          builder.Length = 0;
          builder.Append("<size=90>");
          if (mail_.IsRewardItemExist()) {
            isRewardIn = true;

            builder.Append(EquipmentData.GetDispName(mail_.ItemId, false));
            if (mail_.ItemQuantity > 1) {
              builder.Append(" ");
              // Preset slot 0 inserts the number into the TextMng template when the parser runs.
              parser_.SetPresetText(0, mail_.ItemQuantity.ToString());
              builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_RewardNum").GetDispText(0)));
            }
          }
          else
          if (mail_.IsRewardGoldExist()) {
            isRewardIn = true;

            parser_.SetPresetText(0, mail_.Gold.ToString());
            builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Price").GetDispText(0)));
          }
          else
          if (mail_.IsRewardKeyExist()) {
            isRewardIn = true;

            parser_.SetPresetText(0, mail_.ChestKey.ToString());
            builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_RewardNum").GetDispText(0)));
          }
          else
          if (mail_.IsRewardBattleCoinExist()) {
            isRewardIn = true;

            parser_.SetPresetText(0, mail_.BattleCoin.ToString());
            builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_RewardNum_Coin").GetDispText(0)));
          }
          builder.Append("</size>");

          if (builder.Length > 0) {
            string reward = builder.ToString();
            // The reward row sits at y = -384 + 540 + 4 = 160 canvas units. When a reward exists,
            // it shifts right by the icon width in canvas units plus 48 of padding.
            pos = new Vector2(msgCanvasSize.x * -0.45f,
                              msgCanvasSize.y * -0.5f + g_msgPitch.y * 13.5f + pitchOfsY);
            if (isRewardIn) {
              pos.x += REWARD_ICON_DISP_SIZE_X / scl + REWARD_MSG_DISP_PADD;
            }

            textSize = msgFont.GetStringDrawSize(reward);
            float srcSize = textSize.x;
            // The allowed width shrinks by the same shift, so the reward text's right edge stays
            // at 90% of the canvas width from its start.
            float dstSize = msgCanvasSize.x * 0.9f;
            if (isRewardIn) {
              dstSize -= REWARD_ICON_DISP_SIZE_X / scl + REWARD_MSG_DISP_PADD;
            }
            reward = TimelineDataHelper.GetSizeReducedString(reward, srcSize, dstSize);
            msgFont.DrawString(reward, pos, true);
          }


          // The head position uses the unshifted row start and converts it to display units.
          // Canvas y grows downward while display y grows upward, hence the sign flip. Example:
          // scl 1.09375 and canvas width 694.9 give x ≈ base.x - 342 and y = base.y - 175. No
          // scroll offset is applied.
          pos = new Vector2(msgCanvasSize.x * -0.45f,
                            msgCanvasSize.y * -0.5f + g_msgPitch.y * 13.5f + pitchOfsY);
          rewardIconHeadPos_.x = baseDispPos_.x + pos.x * scl;
          rewardIconHeadPos_.y = baseDispPos_.y + -pos.y * scl;
          // The icons compute their own z from the depth range, so only x and y of this field are
          // used.
          rewardIconHeadPos_.z = 0.0f;
        }


        // 控えておく.
        msgMail_ = mail_;
        // Taking the snapshot makes the next Update skip the redraw unless something changes
        // again.
        isMsgRead_ = isRead_;

        // Clearing here makes Refresh cause exactly one redraw.
        isMsgRefresh_ = false;

        msgCanvasSize_ = msgCanvasSize;
      }


      // Display state and transform are reapplied every frame; only the body also receives the
      // panel's input flag, which drives its text links.
      msgCtrl.SetEnable(true);
      msgCtrl.SetDisp(isDisp_);
      msgCtrl.SetPos(dispPos);
      msgCtrl.SetScale(dispScl);

      bodyMsgCtrl.SetEnable(true);
      bodyMsgCtrl.SetDisp(isDisp_);
      bodyMsgCtrl.SetInput(isOperate_);
      bodyMsgCtrl.SetPos(scrollDispPos);
      bodyMsgCtrl.SetScale(dispScl);
    }
    /// <summary>
    /// yMin is the visible window height minus the drawn body height, so a body taller than the
    /// window gives a negative limit.
    /// </summary>
    private void SetupMessageDispInfo() {
      // 背景スクロール用情報.
      scrollLimitRect_ = Rect.MinMaxRect(0.0f,
                                         bodyMsgLimitSize_.y - bodyMsgDispSize_.y,
                                         0.0f,
                                         0.0f);

      // A body that fits inside the window would give a positive yMin; it is capped at 0 so the
      // range collapses to zero and nothing scrolls.
      if (scrollLimitRect_.yMin > 0.0f) {
        scrollLimitRect_.yMin = 0.0f;
      }


      // スクロール範囲補正.
      scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
      // Both axes are clamped; with xMin and xMax both 0, x always ends up 0.
      scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);
    }
    private void SetupMessageScrollBarDisp() {
      // Display and input flags are forwarded every frame even when hidden, but position data is
      // only sent while shown.
      if (scrlBar_ == null) {
        return;
      }

      // 設定値.
      scrlBar_.SetDisp(isDisp_);
      // Follows the panel-wide input flag from the base class.
      scrlBar_.SetOperate(isOperate_);


      // 描画範囲設定.
      if (isDisp_) {
        // ナビゲーションバーの情報.
        Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();

        // ホームタブの情報.
        Vector2 tabSize = HomeTab.GetSuitableDispSize();

        Vector2 res     = GameConst.GetResolution();
        float   resRate = GameConst.GetResolutionRatio();


        // The scroll bar sits at -10% of the screen width. Its two y values are the screen bottom
        // plus the tab and lower margin, and the screen top minus the bar and upper margin, which
        // tracks the body's visible window. It also receives the current scroll y and its limit.
        scrlBar_.SetDispParam(res.x * -0.1f / resRate,
                              res.y * -0.5f / resRate + tabSize.y + bodyMsgLowerMarginSize_.y,
                              res.y *  0.5f / resRate - (naviSize.y + bodyMsgUpperMarginSize_.y),
                              -17.25f,
                              scrollPos_.y,
                              scrollLimitRect_.yMin);
      }


      // 更新.
      scrlBar_.Update();
    }
    private void SetupButtonDisp() {
      // Nothing to lay out after Term.
      if (btnInfoes_ == null) {
        return;
      }


      for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii) {
        UIWindowButtonCtrl btnCtrl = btnInfoes_[ii].btnCtrl;
        UIMessageCtrl      msgCtrl = btnInfoes_[ii].msgCtrl;
        // A button whose control or label lookup failed is skipped entirely.
        if (btnCtrl == null || msgCtrl == null) {
          continue;
        }


        // 操作受付用.
        bool isDisp    = isDisp_    && btnInfoes_[ii].isDisp;
        // The panel-wide flags and the per-button overrides must both be true for a button to show
        // or accept input.
        bool isOperate = isOperate_ && btnInfoes_[ii].isOperate;

        // The button looks pressed while UIMng's focus control is this button, or while
        // SetButtonPress forced it.
        bool isPress   = (UIMng.GetInstance().GetFocusControl() == btnCtrl) ||
                         btnInfoes_[ii].isPress;


        // ボタンの設定.
        btnCtrl.SetEnable(true);
        btnCtrl.SetDisp(isDisp);
        btnCtrl.SetInput(isOperate);

        switch ((BTN_ID)ii) {
        case BTN_ID.DELETE:
          // When the delete button is not allowed, off, on and disabled all use animation number
          // 2, so its look no longer changes with state.
          if (isDeletable_) {
            // While pressed, the off state reuses the on animation so the button stays
            // highlighted.
            btnCtrl.SetOffAnimNo(isPress ? g_btnInfoList[ii].animNoOn_ : g_btnInfoList[ii].animNoOff_);
            btnCtrl.SetOnAnimNo(g_btnInfoList[ii].animNoOn_);
            btnCtrl.SetDisableAnimNo(g_btnInfoList[ii].animNoDisable_);
          }
          else {
            btnCtrl.SetOffAnimNo(2);
            btnCtrl.SetOnAnimNo(2);
            btnCtrl.SetDisableAnimNo(2);
          }
          break;

        case BTN_ID.CLAIM_REWARD:
          // Same scheme as delete, driven by isRewardClaimable_.
          if (isRewardClaimable_) {
            btnCtrl.SetOffAnimNo(isPress ? g_btnInfoList[ii].animNoOn_ : g_btnInfoList[ii].animNoOff_);
            btnCtrl.SetOnAnimNo(g_btnInfoList[ii].animNoOn_);
            btnCtrl.SetDisableAnimNo(g_btnInfoList[ii].animNoDisable_);
          }
          else {
            btnCtrl.SetOffAnimNo(2);
            btnCtrl.SetOnAnimNo(2);
            btnCtrl.SetDisableAnimNo(2);
          }
          break;
        }

        // Size and position are recomputed every frame, so resolution changes apply without
        // rebuilding.
        Vector3 btnDispPos = GetButtonSuitableDispPos((BTN_ID)ii);
        Vector2 btnDispSize = GetButtonSuitableDispSize((BTN_ID)ii);
        btnCtrl.SetPos(btnDispPos);
        btnCtrl.SetSize(btnDispSize);


        // 文言の設定.
        Vector3 msgDispPos = GetMessageSuitableDispPos((BTN_ID)ii);
        Vector2 msgDispSize = GetMessageSuitableDispSize((BTN_ID)ii);
        // With the label height of 64 × dpiRatio / resRate, scl equals dpiRatio / resRate and the
        // canvas height is always 64.
        float scl = msgDispSize.y / BTN_MSG_RES_SIZE_Y;

        Vector2 msgCanvasSize;
        msgCanvasSize.x = msgDispSize.x / scl;
        msgCanvasSize.y = msgDispSize.y / scl;

        msgCtrl.SetEnable(true);
        msgCtrl.SetDisp(isDisp);
        msgCtrl.SetPos(msgDispPos);
        msgCtrl.SetScale(new Vector3(scl, scl, 1.0f));

        // The pressed state switches the label between the two home message colours.
        msgCtrl.SetColor(isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);


        // Labels are refitted only while the button is visible, so hidden buttons keep their last
        // text.
        if (isDisp) {
          if (btnInfoes_[ii].text    != btnInfoes_[ii].msgText ||
              msgCanvasSize != btnInfoes_[ii].msgCanvasSize) {
            var msgFont = msgCtrl.GetMessage().GetFont();
            string msg = btnInfoes_[ii].text;
            var textSize = msgFont.GetStringDrawSize(msg);
            // The label is shortened to the canvas width; the cached msgText stores the shortened
            // result.
            msg = TimelineDataHelper.GetSizeReducedString(msg, textSize.x, msgCanvasSize.x);
            msgCtrl.StartMessage(msg);

            btnInfoes_[ii].msgText = msg;
            btnInfoes_[ii].msgCanvasSize = msgCanvasSize;
          }
        }
      }
    }
    /// <summary>
    /// The read mark shows only when the mail is read, a mail is set and it carries a reward.
    /// </summary>
    private void SetupReadIconDisp() {
      if (readIcon_ == null) {
        return;
      }


      // 操作受付用.
      bool isDisp = isRead_ && mail_ != null && mail_.IsRewardExist();
      // The panel-wide flags are ANDed in, so a hidden panel also hides the mark.
      readIcon_.SetDisp(isDisp_ && isDisp);
      readIcon_.SetOperate(isOperate_ && isDisp);


      // アイコンの設定.
      if (isDisp_ && isDisp) {
        // Placed from the reward head position with a half-size offset, so its top-left corner
        // meets the head point, at 0.4 of the depth range.
        Vector3 iconDispPos = new Vector3(rewardIconHeadPos_.x + READ_ICON_DISP_SIZE_X * 0.5f,
                                          rewardIconHeadPos_.y + -READ_ICON_DISP_SIZE_Y * 0.5f,
                                          baseDispPos_.z + dispRangeZ_ * 0.4f);
        Vector2 iconDispSize = new Vector2(READ_ICON_DISP_SIZE_X, READ_ICON_DISP_SIZE_Y);
        // Because display requires isRead_, this always sets "check" while the mark is shown.
        readIcon_.SetItemID(isRead_ ? "check" : string.Empty);
        readIcon_.SetPos(iconDispPos);
        readIcon_.SetSize(iconDispSize);
      }


      // 更新.
      readIcon_.Update();
    }
    private void SetupRewardIconDisp() {
      if (rewardIcon_ == null) {
        return;
      }


      // 操作受付用.
      bool isDisp = mail_ != null && mail_.IsRewardExist();
      // The reward icon is tied to any reward existing and to the panel-wide flags.
      rewardIcon_.SetDisp(isDisp_ && isDisp);
      rewardIcon_.SetOperate(isOperate_ && isDisp);


      // アイコンの設定.
      if (isDisp_ && isDisp) {
        // Same anchor as the read mark, but at 0.3 of the depth range (-17.06).
        Vector3 iconDispPos = new Vector3(rewardIconHeadPos_.x + REWARD_ICON_DISP_SIZE_X * 0.5f,
                                          rewardIconHeadPos_.y + -REWARD_ICON_DISP_SIZE_Y * 0.5f,
                                          baseDispPos_.z + dispRangeZ_ * 0.3f);
        Vector2 iconDispSize = new Vector2(REWARD_ICON_DISP_SIZE_X, REWARD_ICON_DISP_SIZE_Y);
        if (mail_ != null) {
          if (mail_.IsRewardItemExist()) {
            rewardIcon_.SetItemID(mail_.ItemId);
            // Only item rewards enable the icon's button; gold, keys and battle coins turn it off.
            rewardIcon_.SetButtonUse(true);

            if (EquipmentData.IsWeapon(mail_.ItemId)) {
              // Weapon icons move by -36 in x (half the icon width) and -21.6 in y.
              iconDispPos.x += -36.0f;
              iconDispPos.y += -21.6f;
            }
          } else
          if (mail_.IsRewardGoldExist()) {
            rewardIcon_.SetItemID(GameConst.GOLD_ITEM_ID);
            rewardIcon_.SetButtonUse(false);
          } else
          if (mail_.IsRewardKeyExist()) {
            rewardIcon_.SetItemID(GameConst.KEY_ITEM_ID);
            rewardIcon_.SetButtonUse(false);
          } else
          if (mail_.IsRewardBattleCoinExist()) {
            rewardIcon_.SetItemID(GameConst.BATTLE_COIN_ITEM_ID);
            rewardIcon_.SetButtonUse(false);
          }
        }
        // Image and button share position and size, so the tap area follows the weapon offset.
        rewardIcon_.SetPos(iconDispPos);
        rewardIcon_.SetSize(iconDispSize);

        // The button rectangle is set from the same values as the image so they stay aligned.
        rewardIcon_.SetButtonPos(iconDispPos);
        rewardIcon_.SetButtonSize(iconDispSize);
      }


      // 更新.
      rewardIcon_.Update();
    }

    //=============================================================
    // ▲ テキストタグ関連.
    //=============================================================
    private void CreateTagParser() {
      // Used only for the reward number substitutions. It is created last in Init and destroyed
      // first in Term.
      parser_ = new TextTagParser();
      solritor.Debug.Assert(parser_ != null);
    }
    private void DestroyTagParser() {
      if (parser_ != null) {
        // Released and cleared so a second Term call skips it.
        parser_.PreDestroy();
        parser_ = null;
      }
    }
  }
}
