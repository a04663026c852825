/*
 * Builds, lays out and updates one skill button in the battle UI: a button window, a category
 * icon, a translucent bar behind the name, a name label and a turn-count label, each registered
 * with UIMng under a name unique to this instance. The constructor runs Init, which registers the
 * controls; when another item is passed, Init asks UIMng to share that item's button, icon and
 * bar. PreDestroy runs Term, which deletes them. Setters only store values; Update recomputes
 * every control's position, size, colour and animation from them. Text is redrawn only when canvas
 * size, skill ID, turn count or the undecidable flag has changed since the last draw.
 */
using UnityEngine;
using solritor;

/*
  ’í“¬‚Ì…ŒıƒAƒCƒeƒ€
*/

namespace Pelrania
{
public class BattleSkillItem : BattlePartsBase
{
  /// <summary>
  /// Each layer gets a more negative z than the button, in the order icon, bar, messages, so the
  /// layers are separated in depth in that order.
  /// </summary>
  private const float ICON_OFS_Z = -0.02f;
  private const float BAR_OFS_Z = -0.04f;
  private const float MSG_OFS_Z = -0.06f;

  /// <summary>
  /// Fractions of the free space (button width minus icon and left space) given to the labels. In
  /// Normal mode 0.625 + 0.375 = 1, so name and turn labels split the space exactly. In Simple mode
  /// the name takes all of it.
  /// </summary>
  private const float NORMAL_NAME_MSG_DISP_RATIO_X = 0.625f;
  private const float NORMAL_TURN_MSG_DISP_RATIO_X = 0.375f;
  private const float SIMPLE_NAME_MSG_DISP_RATIO_X = 1.0f;
  // –¼‘OE‘Ï‹v“x•\Ž¦—Ìˆæ‚Ì‹éŒ`—‰º’[‚Ì’²®—p‚É•K—v

  private const float ICON_RES_SIZE_X = 56.0f;
  /// <summary>
  /// Source pixel sizes used to turn a display size into a scale, e.g. an 80-unit icon gets scale
  /// 80 / 56 ≈ 1.43.
  /// </summary>
  private const float ICON_RES_SIZE_Y = 56.0f;
  /// <summary>
  /// The bar's width is multiplied by the X ratio, and its height is 0.75 of the button height.
  /// </summary>
  private const float BAR_DISP_RATIO_X = 1.0f; // ‚±‚ÌƒAƒCƒe ƒ€ EBİ‚Ì•i‚ÌÛ‚ÌÅ‘åù
  private const float BAR_DISP_RATIO_Y = 0.75f;
  /// <summary>
  /// Label scale is the label height divided by these, so a name label 80 units tall gets scale 80
  /// / 64 = 1.25.
  /// </summary>
  private const float MSG_NAME_RES_SIZE_Y = 64.0f;
  private const float MSG_TURN_RES_SIZE_Y = 72.0f;

  private const float NAME_MSG_DISP_MARGIN_RATIO_LX = 0.05f; // ‚Ç‚ê‚ÉˆÚ“®‚·‚é‚©‚Í‚»‚ÌŽž‚Ì‘Ï‹v“x•\Ž¦—Ìˆæ‚Ì‰¡•‚É‚æ‚é(1>A 0<B)
  private const float NAME_MSG_DISP_MARGIN_RATIO_RX = 0.05f;
  private const float TURN_MSG_DISP_MARGIN_RATIO_LX = 0.025f;
  private const float TURN_MSG_DISP_MARGIN_RATIO_RX = 0.025f;

  /// <summary>
  /// Normal shows both labels. Simple gives the name the whole free space and collapses the turn
  /// label to zero position and size.
  /// </summary>
  public enum Mode
  {
    Normal = 0,
    Simple,

    Num,
  }

  /// <summary>
  /// Built in Init as the template name, "_" and a running index, e.g. "WinBtSI_3". Another item's
  /// Init reads these names as shareName_ to share controls with this one.
  /// </summary>
  private string                  winModifiedName_; // ŒöŠJ—pUI–¼(‹¤— ‚·‚éêŠ‚ª‚†‚é‚½‚ß)
  private string                  icoModifiedName_; // ŒöŠJ—pUI–¼(‹¤— ‚·‚éêŠ‚ª‚†‚é‚½‚ß)
  private string                  barModifiedName_; // ŒöŠJ—pUI–¼(‹¤— ‚·‚éêŠ‚ª‚†‚é‚½‚ß)
  private string                  msgNameModifiedName_; // ŒöŠJ—pUI–¼(‹¤— ‚·‚éêŠ‚ª‚†‚é‚½‚ß)
  private string                  msgTurnModifiedName_; // ŒöŠJ—pUI–¼(‹¤— ‚·‚éêŠ‚ª‚†‚é‚½‚ß)

  /// <summary>
  /// Fetched back from UIMng by name after registration. Every method checks them for null before
  /// use, and Term sets them to null.
  /// </summary>
  private UIWindowButtonCtrl      winCtrl_; // EBİ
  private UISpriteCtrl            icoCtrl_; // ƒAƒCƒRƒ“
  private UIWindowCtrl            barCtrl_; // EBİ‚Ì‚©‚©‚é•i—Ìˆæ
  private UIMessageCtrl           msgNameCtrl_; // –¼‘O•\Ž¦
  private UIMessageCtrl           msgTurnCtrl_; // ‘Ï‹v“x•\Ž¦

  /// <summary>
  /// Used only to put the remaining turn count into the not-ready turn text.
  /// </summary>
  private TextTagParser           parser_; // ƒeƒLƒXƒg•”•iƒpƒ[ƒT[ -- –{—ˆ‚ÍƒOƒ[ƒoƒ‹‚É 1 ‚‚¾‚¯‚ ‚ê‚ÎŽè‚¢‚é‚ª‚é‚½‚ß

  /// <summary>
  /// Mode, base position, size, colour, skill ID, rest turns and the undecidable flag are the
  /// inputs that Update turns into layout.
  /// </summary>
  private Mode                    mode_; // ƒ‚[ƒh
  private Vector3                 baseDispPos_; // ƒxƒ[ƒX•\Ž¦ˆÊ’u
  private Vector2                 baseDispSize_; // ƒxƒ[ƒX•\Ž¦ƒTƒCƒY
  private Color                   dispColor_; // •\Ž¦ƒJƒ‰[
  private string                  skillID_; // ƒXƒLƒ‹ID
  private int                     restTurnNum_; // ŽcÁ”\ƒ^[ƒ“”
  private bool                    isUndecidable_; // Œˆ‰è•s‰Â”\‚©‚Ç‚¤‚©

  /// <summary>
  /// These hold what the labels were last drawn with. A label is redrawn only when the current
  /// value differs, so text is not re-rendered on every Update.
  /// </summary>
  private Vector2                 msgNameCanvasSize_; // ‚±‚±Å ‚Ì…Œı•\Ž¦–¼‘O—Ìˆæ OF ‰¼
  private Vector2                 msgTurnCanvasSize_; // ‚±‚±Å‘‚Ì‘Ï‹v“x•\Ž¦—Ìˆæ OF ‰¼
  private string                  msgSkillID_; // ‚±‚±Å‘‚ÌŠî€ ˆá‚¤‚Æ‚«‚Ì‚ÝÄŒvZ‚·‚é‚æ‚¤‚É
  private int                     msgRestTurnNum_; // ‚±‚±Å‘‚ÌŠî€ ˆá‚¤‚Æ‚«‚Ì‚ÝÄŒvZE•\Ž¦XV‚·‚é‚æ‚¤‚É
  private bool                    msgIsUndecidable_; // ‚±‚±Å‘‚ÌŠî€ ˆá‚¤‚Æ‚«‚Ì‚ÝÄŒvZE•\Ž¦XV‚·‚é‚æ‚¤‚É

  /// <summary>
  /// shareItem may be null. When it is given, only the button, icon and bar are shared; the two
  /// message controls are never shared.
  /// </summary>
  public BattleSkillItem(BattleSkillItem shareItem)            { Init(shareItem); }

  // -----------------------------------------------------------------
  // static‰»‚Å‚«‚é B “®“I”z—ñ‚Å‚à‚¦‚¦‚¦‚ñ‚¾‚ª ---- ‘‚«ŠÔˆá‚¦‚½‚¾‚¯[‚‚[

  private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[] {
      new UIWindowButtonBuildInfo(
          "WinBtSI", // ŒöŠJ—pUI–¼
          Vector3.zero, Vector2.zero, // ˆÊ’uEƒTƒCƒY
          GameConst.CommonBattleButtonsUvs, // UVî•ñƒe[ƒuƒ‹
          true, // marginÝ’è•t‚«
          0, 1, 2, // ƒAƒjƒ[ƒVƒ‡ƒ“—pUVî•ñ
          "common_battle/common_battle", // atlas–¼
          string.Empty // item–¼–‚¢Ý’è BattleSkillItem.Init() —v—•ÛE‹¤—ƒI”\«‚ÌÛ‚ÉƒŠƒJ
               ),
  };
  private static UISpriteBuildInfo[] g_iconInfoList = new UISpriteBuildInfo[] {
      new UISpriteBuildInfo(
          "IcoBtSI", // ŒöŠJ—pUI–¼
          Vector3.zero, Vector2.zero, // ˆÊ’uEƒTƒCƒY
          string.Empty, // ƒAƒjƒ[ƒVƒ‡ƒ“–¼
          "common_battle/common_battle.uss", // atlasî•ñ
          string.Empty // item–¼–‚¢Ý’è BattleSkillItem.Init() —v—•ÛE‹¤—ƒI”\«‚ÌÛ‚ÉƒŠƒJ
               ),
  };
  /// <summary>
  /// White at 0.75 alpha. SetupBarDisp multiplies this alpha by dispColor_'s alpha and ignores
  /// dispColor_'s RGB.
  /// </summary>
  private static Color g_barColor = new Color(1, 1, 1, 0.75f);
  private static UIWindowBuildInfo[] g_barInfoList = new UIWindowBuildInfo[] {
      new UIWindowBuildInfo(
          "BarBtSI", // ŒöŠJ—pUI–¼
          Vector3.zero, Vector2.zero, // ˆÊ’uEƒTƒCƒY
          GameConst.CommonBattleBarUvs, // UVî•ñƒe[ƒuƒ‹
          true, // marginÝ’è•t‚«
          "common_battle/common_battle", // atlas–¼
          string.Empty // item–¼–‚¢Ý’è BattleSkillItem.Init() —v—•ÛE‹¤—ƒI”\«‚ÌÛ‚ÉƒŠƒJ
               ),
  };
  /// <summary>
  /// The turn label's disabled colour equals its normal colour, so only the name turns grey when
  /// the skill is not ready.
  /// </summary>
  private static Color g_msgNameColor = Color.white;
  private static Color g_msgNameDisableColor = Color.gray;
  private static Color g_msgNameEdgeColor = Color.black;
  private static Color g_msgTurnColor = Color.white;
  private static Color g_msgTurnDisableColor = Color.white;
  private static Color g_msgTurnEdgeColor = Color.black;
  /// <summary>
  /// Index 0 is the name label and index 1 is the turn label.
  /// </summary>
  private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
      new UIMessageBuildInfo(
          "MsgBtSIN", // ŒöŠJ–¼‘O
          Vector3.zero, Vector2.one, // •\¦ˆÊ’uEƒTƒCƒY
          (string)null // –Ì –Êî•ñ
               ),
      new UIMessageBuildInfo(
          "MsgBtSIT", // ŒöŠJ–¼‘O
          Vector3.zero, Vector2.one, // •\¦ˆÊ’uEƒTƒCƒY
          (string)null // –Ì –Êî•ñ
               ),
  };

  /// <summary>
  /// Shared by all instances and incremented once per Init, never reset here. Each instance
  /// therefore gets its own name suffix.
  /// </summary>
  private static int totalIndex_ = 0;

  // -----------------------------------------------------------------

  public  void PreDestroy() { Term(); }
  /// <summary>
  /// Setters only store values, so Update must run after changes for anything to show. Each setup
  /// method re-enables its control, applies isDisp_ and recomputes layout.
  /// </summary>
  public  void Update()     {
    SetupBaseDisp();
    SetupIconDisp();
    SetupBarDisp();
    SetupMessageDisp();
  }
  /// <summary>
  /// The setup methods called by Update set each control's enable to true, so a false passed here
  /// lasts only until the next Update.
  /// </summary>
  public  void SetUIEnable(bool isUIEnable) {
    if (winCtrl_ != null) { winCtrl_.SetEnable(isUIEnable); }
    if (icoCtrl_ != null) { icoCtrl_.SetEnable(isUIEnable); }
    if (barCtrl_ != null) { barCtrl_.SetEnable(isUIEnable); }
    if (msgNameCtrl_ != null) { msgNameCtrl_.SetEnable(isUIEnable); }
    if (msgTurnCtrl_ != null) { msgTurnCtrl_.SetEnable(isUIEnable); }
  }
  public  override void SetDisp(bool isDisp) { SetDisp(isDisp, false); }
  /// <summary>
  /// Storing isDisp_ lets Update re-apply the state later. Update uses the plain form, so
  /// isImmediately affects only this call.
  /// </summary>
  public  override void SetDisp(bool isDisp, bool isImmediately) {
    isDisp_ = isDisp;
    if (winCtrl_ != null) { winCtrl_.SetDisp(isDisp_, isImmediately); }
    if (icoCtrl_ != null) { icoCtrl_.SetDisp(isDisp_, isImmediately); }
    if (barCtrl_ != null) { barCtrl_.SetDisp(isDisp_, isImmediately); }
    if (msgNameCtrl_ != null) { msgNameCtrl_.SetDisp(isDisp_, isImmediately); }
    if (msgTurnCtrl_ != null) { msgTurnCtrl_.SetDisp(isDisp_, isImmediately); }
  }
  public  void SetParentGameObject(GameObject parentObj) {
    if (winCtrl_ != null) { winCtrl_.SetParentGameObject(parentObj); }
    if (icoCtrl_ != null) { icoCtrl_.SetParentGameObject(parentObj); }
    if (barCtrl_ != null) { barCtrl_.SetParentGameObject(parentObj); }
    if (msgNameCtrl_ != null) { msgNameCtrl_.SetParentGameObject(parentObj); }
    if (msgTurnCtrl_ != null) { msgTurnCtrl_.SetParentGameObject(parentObj); }
  }
  /// <summary>
  /// Moves only the message objects inside the two labels, not the label controls themselves.
  /// </summary>
  public  void SetMessageParentGameObject(GameObject parentObj) {
    if (msgNameCtrl_ != null && msgNameCtrl_.GetMessage() != null) { msgNameCtrl_.GetMessage().SetParentGameObject(parentObj); }
    if (msgTurnCtrl_ != null && msgTurnCtrl_.GetMessage() != null) { msgTurnCtrl_.GetMessage().SetParentGameObject(parentObj); }
  }

  // -----------------------------------------------------------------

  private void Init(BattleSkillItem shareItem) {
    // Post-increment: the first instance gets 0 and the next gets 1.
    int totalIndex = totalIndex_++;
    isDisp_ = false;
    winModifiedName_ = g_winInfoList[0].name_ + "_" + totalIndex;
    icoModifiedName_ = g_iconInfoList[0].name_ + "_" + totalIndex;
    barModifiedName_ = g_barInfoList[0].name_ + "_" + totalIndex;
    msgNameModifiedName_ = g_msgInfoList[0].name_ + "_" + totalIndex;
    msgTurnModifiedName_ = g_msgInfoList[1].name_ + "_" + totalIndex;

    // UI Control ‚Ì«‰Á
    {
      // Clone, give it this instance's name and optionally a share name, register it, then fetch
      // it back by that name and cast it. A failed lookup leaves the field null, and later code
      // skips it.
      UIWindowButtonBuildInfo info = g_winInfoList[0].Clone();
      info.name_ = winModifiedName_;
      if (shareItem != null) { info.shareName_ = shareItem.winModifiedName_; }
      UIMng.GetInstance().AddWindowButton(info);
      winCtrl_ = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
    }
    {
      UISpriteBuildInfo info = g_iconInfoList[0].Clone();
      info.name_ = icoModifiedName_;
      if (shareItem != null) { info.shareName_ = shareItem.icoModifiedName_; }
      UIMng.GetInstance().AddSprite(info);
      icoCtrl_ = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName(icoModifiedName_);
    }
    {
      UIWindowBuildInfo info = g_barInfoList[0].Clone();
      info.name_ = barModifiedName_;
      if (shareItem != null) { info.shareName_ = shareItem.barModifiedName_; }
      UIMng.GetInstance().AddWindow(info);
      barCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(barModifiedName_);
    }
    {
      UIMessageBuildInfo info = g_msgInfoList[0].Clone();
      info.name_ = msgNameModifiedName_;
      UIMng.GetInstance().AddMessage(info);
      msgNameCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgNameModifiedName_);
    }
    {
      UIMessageBuildInfo info = g_msgInfoList[1].Clone();
      info.name_ = msgTurnModifiedName_;
      UIMng.GetInstance().AddMessage(info);
      msgTurnCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgTurnModifiedName_);
    }
    // Œˆ‚Ü‚è•”•ª‚Ì‰Šú‰»E•\Ž¦XVˆ—‚Å‚à“ê‚Ý‚½‚¢‚È‚è‚»‚¤‚È‚Ì‚ÍæŒÀ‚èŽæ‚Á‚Ä‚¨‚­
    if (msgNameCtrl_ != null) {
      msgNameCtrl_.SetColor(g_msgNameColor);
      msgNameCtrl_.SetEdgeColor(g_msgNameEdgeColor);
      msgNameCtrl_.SetEdge(true);
    }
    if (msgTurnCtrl_ != null) {
      msgTurnCtrl_.SetColor(g_msgTurnColor);
      msgTurnCtrl_.SetEdgeColor(g_msgTurnEdgeColor);
      msgTurnCtrl_.SetEdge(true);
    }

    // Must exist before the first Update, because the not-ready turn text calls parser_.
    CreateTagParser();

    // •KŠv“IŒÅ—L•”•ªE‰Šú‰»ˆ—
    mode_ = Mode.Normal;
    baseDispPos_ = Vector3.zero;
    baseDispSize_ = Vector2.zero;
    dispColor_ = Color.white;
    skillID_ = string.Empty;
    restTurnNum_ = 0;
    isUndecidable_ = false;
    msgSkillID_ = string.Empty;
    msgRestTurnNum_ = 0;
    msgIsUndecidable_ = false;
    msgNameCanvasSize_ = Vector2.zero;
    msgTurnCanvasSize_ = Vector2.zero;
  }
  /// <summary>
  /// Parser first, then controls in reverse creation order. Nulling each field makes a second Term
  /// do nothing more and makes later calls skip the deleted controls.
  /// </summary>
  private void Term() {
    DestroyTagParser();

    if (msgTurnCtrl_ != null) { UIMng.GetInstance().DeleteControl(msgTurnCtrl_); msgTurnCtrl_ = null; }
    if (msgNameCtrl_ != null) { UIMng.GetInstance().DeleteControl(msgNameCtrl_); msgNameCtrl_ = null; }
    if (barCtrl_ != null) { UIMng.GetInstance().DeleteControl(barCtrl_); barCtrl_ = null; }
    if (icoCtrl_ != null) { UIMng.GetInstance().DeleteControl(icoCtrl_); icoCtrl_ = null; }
    if (winCtrl_ != null) { UIMng.GetInstance().DeleteControl(winCtrl_); winCtrl_ = null; }
  }

  // -----------------------------------------------------------------

  public void ResetButton() {
    if (winCtrl_ != null) { winCtrl_.Reset(); }
  }
  /// <summary>
  /// The button queries return false when there is no button control.
  /// </summary>
  public bool IsButtonOperating() {
    if (winCtrl_ != null) { return winCtrl_.IsOperating(); }
    return false;
  }
  public bool IsButtonDecide() {
    if (winCtrl_ != null) { return winCtrl_.IsDecide(); }
    return false;
  }
  public bool IsButtonLongTouch() {
    if (winCtrl_ != null) { return winCtrl_.isLongTouch; }
    return false;
  }
  public void SetButtonInputPriority(int inputPrio) {
    if (winCtrl_ != null) { winCtrl_.SetInputPriority(inputPrio); }
  }
  /// <summary>
  /// Plain stores. The results appear only on the next Update.
  /// </summary>
  public void SetMode(Mode mode)                               { mode_ = mode; }
  public Mode GetMode()                                        { return mode_; }
  public void SetDispPos(Vector3 dispPos)                      { baseDispPos_ = dispPos; }
  public void SetDispSize(Vector2 dispSize)                    { baseDispSize_ = dispSize; }
  public void SetDispColor(Color dispColor)                    { dispColor_ = dispColor; }
  public void SetSkillID(string skillID)                       { skillID_ = skillID; }
  public string GetSkillID()                                   { return skillID_; }
  public void SetRestTurnNum(int restTurnNum)                  { restTurnNum_ = restTurnNum; }
  public int GetRestTurnNum()                                  { return restTurnNum_; }
  public void SetUndecidable(bool isUndecidable)               { isUndecidable_ = isUndecidable; }
  public bool IsUndecidable()                                  { return isUndecidable_; }

  // -----------------------------------------------------------------

  private void SetupBaseDisp() {
    // isOperate_ comes from the base class and decides whether the button takes input.
    UIWindowButtonCtrl baseCtrl = winCtrl_;
    if (baseCtrl == null) { return; }

    baseCtrl.SetEnable(true);
    baseCtrl.SetDisp(isDisp_);
    baseCtrl.SetInput(isOperate_);
    
    int index = 0;
    // An empty ID or missing skill data leaves index 0, the first category.
    if (string.IsNullOrEmpty(skillID_) == false) {
      SkillData skillData = BattleUty.GetSkillData(skillID_);
      if (skillData != null) {
        index = (int)skillData.Category;
      }
    }
    // Each category owns three consecutive anim numbers: off, on, disabled. Category 2 gives 6.
    // When ready it uses off 6, on 7, disabled 6. Otherwise it uses 8 for all three and forbids
    // decide.
    int accIndex = 3 * index;
    // "Ready" means no turns left to wait and not undecidable. The icon, bar and both labels test
    // the same condition.
    if (restTurnNum_ <= 0 && isUndecidable_ == false) {
      baseCtrl.ForbidDecide(false);
      baseCtrl.SetOffAnimNo(accIndex);
      baseCtrl.SetOnAnimNo(accIndex + 1);
      baseCtrl.SetDisableAnimNo(accIndex);
    }
    else {
      baseCtrl.ForbidDecide(true);
      baseCtrl.SetOffAnimNo(accIndex + 2);
      baseCtrl.SetOnAnimNo(accIndex + 2);
      baseCtrl.SetDisableAnimNo(accIndex + 2);
    }
    baseCtrl.SetPos(baseDispPos_);
    baseCtrl.SetSize(baseDispSize_);
    baseCtrl.SetColor(dispColor_);
  }
  private void SetupIconDisp() {
    UISpriteCtrl iconCtrl = icoCtrl_;
    if (iconCtrl == null) { return; }

    iconCtrl.SetEnable(true);
    iconCtrl.SetDisp(isDisp_);

    // Falls back to SkillCategory.None when there is no ID or no skill data, so the anim info is
    // still looked up.
    SkillCategory category = SkillCategory.None;
    if (string.IsNullOrEmpty(skillID_) == false) {
      SkillData skillData = BattleUty.GetSkillData(skillID_);
      if (skillData != null) {
        category = skillData.Category;
      }
    }
    
    SkillDataHelper.SkillCategoryAnimInfo categoryAnimInfo = SkillDataHelper.SearchSkillCategoryAnimInfoBySkillCategory(category);
    if (restTurnNum_ <= 0 && isUndecidable_ == false) {
      // The object casts compare references, so the test checks that this exact button holds UI
      // focus, not any overloaded equality. A focused ready button shows the on animation.
      if (winCtrl_ != null && (object)UIMng.GetInstance().GetFocusControl() == (object)winCtrl_) {
        iconCtrl.SetAnimNo(categoryAnimInfo.onAnimName);
      }
      else {
        iconCtrl.SetAnimNo(categoryAnimInfo.offAnimName);
      }
    }
    else {
      iconCtrl.SetAnimNo(categoryAnimInfo.disableAnimName);
    }

    Vector3 suitableDispPos = GetIconSuitableDispPos();
    Vector3 suitableDispScale = GetIconSuitableDispScale();
    iconCtrl.SetPos(suitableDispPos);
    iconCtrl.SetScale(suitableDispScale);
    iconCtrl.SetColor(dispColor_);
  }
  private Vector3 GetIconSuitableDispPos() {
    Vector2 suitableDispSize = GetIconSuitableDispSize();
    // The icon is square, with sides equal to the button height, and sits flush with the button's
    // left edge. Button x 0 and size (400, 80) give left edge -200 and icon centre -200 + 40 =
    // -160.
    return (new Vector3(baseDispPos_.x + baseDispSize_.x * -0.5f + suitableDispSize.x * 0.5f, baseDispPos_.y, baseDispPos_.z + ICON_OFS_Z));
  }
  private Vector2 GetIconSuitableDispSize() {
    return (new Vector2(baseDispSize_.y, baseDispSize_.y));
  }
  private Vector3 GetIconSuitableDispScale() {
    Vector2 suitableDispSize = GetIconSuitableDispSize();
    return (new Vector3(suitableDispSize.x / ICON_RES_SIZE_X, suitableDispSize.y / ICON_RES_SIZE_Y, 1.0f));
  }

  /// <summary>
  /// Sits behind the name, with colour alpha 0.75 times dispColor_'s alpha.
  /// </summary>
  private void SetupBarDisp() {
    UIWindowCtrl barCtrl = barCtrl_;
    if (barCtrl == null) { return; }

    Vector3 suitableDispPos = GetBarSuitableDispPos();
    Vector2 suitableDispSize = GetBarSuitableDispSize();
    Color suitableDispColor = new Color(g_barColor.r, g_barColor.g, g_barColor.b, g_barColor.a * dispColor_.a);
    if (restTurnNum_ <= 0 && isUndecidable_ == false) {
      // Press offset: a ready, focused button shifts the bar 2 source pixels right and down,
      // scaled by the icon. An 80-unit icon gives 2 × 80 / 56 ≈ 2.86 units.
      if (winCtrl_ != null && (object)UIMng.GetInstance().GetFocusControl() == (object)winCtrl_) {
        Vector2 iconSize = GetIconSuitableDispSize();
        suitableDispPos.x += 2.0f * iconSize.x / ICON_RES_SIZE_X;
        suitableDispPos.y += -2.0f * iconSize.y / ICON_RES_SIZE_Y;
      }
    }

    barCtrl.SetEnable(true);
    barCtrl.SetDisp(isDisp_);
    barCtrl.SetPos(suitableDispPos);
    barCtrl.SetSize(suitableDispSize);
    barCtrl.SetColor(suitableDispColor);
  }
  private Vector3 GetBarSuitableDispPos() {
    Vector2 suitableDispSize = GetBarSuitableDispSize();
    Vector2 iconSuitableSize = GetIconSuitableDispSize();
    return (
        new Vector3(
            baseDispPos_.x + baseDispSize_.x * -0.5f + iconSuitableSize.x * 0.833f + suitableDispSize.x * 0.5f,
            baseDispPos_.y,
            baseDispPos_.z + BAR_OFS_Z
            )
        );
  }
  private Vector2 GetBarSuitableDispSize() {
    Vector2 iconSuitableSize = GetIconSuitableDispSize();
    // The left space is reserved at the right end of the button: a quarter of the height in
    // Normal, half in Simple. Button 400 × 80 in Normal gives 20, leaving 400 − (80 + 20) = 300.
    float leftSpace = baseDispSize_.y * (mode_ == Mode.Simple ? 0.5f : 0.25f);
    float suitableSpace = baseDispSize_.x - (iconSuitableSize.x + leftSpace);
    Vector2 dispSize;
    switch (mode_) {
    default:
    // The added 0.167 icon width makes up for the bar starting at 0.833 of the icon, so the bar
    // ends where the name area ends. Normal: 80 × 0.167 + 300 × 0.625 = 200.86.
    case Mode.Normal: dispSize.x = iconSuitableSize.x * 0.167f + suitableSpace * NORMAL_NAME_MSG_DISP_RATIO_X * BAR_DISP_RATIO_X; break;
    case Mode.Simple: dispSize.x = iconSuitableSize.x * 0.167f + suitableSpace * SIMPLE_NAME_MSG_DISP_RATIO_X * BAR_DISP_RATIO_X; break;
    }
    // 0.75 of the button height, e.g. 60 for an 80-tall button.
    dispSize.y = baseDispSize_.y * BAR_DISP_RATIO_Y;
    return dispSize;
  }

  private void SetupMessageDisp() {
    SetupNameMessageDisp();
    SetupTurnMessageDisp();
    // Both labels compare against msgIsUndecidable_, so it is updated only after both have checked
    // it. Otherwise the second label would miss the change.
    msgIsUndecidable_ = isUndecidable_;
  }
  private void SetupNameMessageDisp() {
    UIMessageCtrl nameCtrl = msgNameCtrl_;
    if (nameCtrl == null) { return; }

    Vector3 suitableDispPos = GetNameMessageSuitableDispPos();
    Vector2 suitableDispSize = GetNameMessageSuitableDispSize();
    // Scale is height / 64. The canvas computed below is size / scale, so its height is always 64,
    // and its width is in source units. For 187.5 × 80 that gives 150 × 64.
    float suitableDispMrag = suitableDispSize.y / MSG_NAME_RES_SIZE_Y;
    Vector3 suitableDispScale = new Vector3(suitableDispMrag, suitableDispMrag, 1.0f);
    Color suitableDispColor;
    Color suitableDispEdgeColor = new Color(g_msgNameEdgeColor.r, g_msgNameEdgeColor.g, g_msgNameEdgeColor.b, g_msgNameEdgeColor.a * dispColor_.a);
    // Ready labels get the same focused press offset as the bar, so name and bar move together.
    if (restTurnNum_ <= 0 && isUndecidable_ == false) {
      if (winCtrl_ != null && (object)UIMng.GetInstance().GetFocusControl() == (object)winCtrl_) {
        Vector2 iconSize = GetIconSuitableDispSize();
        suitableDispPos.x += 2.0f * iconSize.x / ICON_RES_SIZE_X;
        suitableDispPos.y += -2.0f * iconSize.y / ICON_RES_SIZE_Y;
      }
      suitableDispColor = new Color(g_msgNameColor.r, g_msgNameColor.g, g_msgNameColor.b, g_msgNameColor.a * dispColor_.a);
    }
    else {
      // Not ready: the grey disabled colour, with no press offset.
      suitableDispColor = new Color(g_msgNameDisableColor.r, g_msgNameDisableColor.g, g_msgNameDisableColor.b, g_msgNameDisableColor.a * dispColor_.a);
    }

    nameCtrl.SetEnable(true);
    nameCtrl.SetDisp(isDisp_);
    nameCtrl.SetPos(suitableDispPos);
    nameCtrl.SetScale(suitableDispScale);
    nameCtrl.SetColor(suitableDispColor);
    nameCtrl.SetEdgeColor(suitableDispEdgeColor);
    // –¼‘O•”•ª‚ÌÄ•`‰æ
    {
      Vector2 currentCanvasSize = suitableDispSize / suitableDispMrag;
      // Redraws only when the canvas size, skill ID or undecidable flag changed since the last
      // draw. The name text itself depends only on the skill ID.
      if (currentCanvasSize != msgNameCanvasSize_ || skillID_ != msgSkillID_ || isUndecidable_ != msgIsUndecidable_) {
        string str = null;
        solritor.Font font = nameCtrl.GetMessage().GetFont();
        str = SkillData.GetDispName(skillID_);
        {
          Vector2 drawSize;
          float strLen = font.GetStringDrawLength(str);
          // Text wider than 90% of the canvas is shortened to fit. The strLen > 0 test skips empty
          // text.
          float destLen = currentCanvasSize.x * 0.9f;
          if (strLen > destLen && strLen > 0.0f) {
            str = TimelineDataHelper.GetSizeReducedString(str, strLen, destLen);
          }
          font.ClearDraw();
          drawSize = font.GetStringDrawSize(str);
          // Drawn centred on the message origin by offsetting half its measured size.
          font.DrawString(str, new Vector2(drawSize.x * -0.5f, drawSize.y * -0.5f), true);
        }
        msgNameCanvasSize_ = currentCanvasSize;
        msgSkillID_ = skillID_;
      }
    }
  }
  private Vector3 GetNameMessageSuitableDispPos() {
    Vector2 iconSuitableSize = GetIconSuitableDispSize();
    float leftSpace = baseDispSize_.y * (mode_ == Mode.Simple ? 0.5f : 0.25f);
    float suitableSpace = baseDispSize_.x - (iconSuitableSize.x + leftSpace);
    Vector3 dispPos;
    switch (mode_) {
    default:
    // The name's centre is the button's left edge plus the icon width plus half the name width.
    // With 400 × 80 in Normal that is -200 + 80 + 93.75 = -26.25, spanning -120 to 67.5.
    case Mode.Normal: dispPos.x = baseDispPos_.x + baseDispSize_.x * -0.5f + iconSuitableSize.x + suitableSpace * NORMAL_NAME_MSG_DISP_RATIO_X * 0.5f; break;
    case Mode.Simple: dispPos.x = baseDispPos_.x + baseDispSize_.x * -0.5f + iconSuitableSize.x + suitableSpace * SIMPLE_NAME_MSG_DISP_RATIO_X * 0.5f; break;
    }
    dispPos.y = baseDispPos_.y;
    dispPos.z = baseDispPos_.z + MSG_OFS_Z;
    return dispPos;
  }
  private Vector2 GetNameMessageSuitableDispSize() {
    Vector2 iconSuitableSize = GetIconSuitableDispSize();
    float leftSpace = baseDispSize_.y * (mode_ == Mode.Simple ? 0.5f : 0.25f);
    float suitableSpace = baseDispSize_.x - (iconSuitableSize.x + leftSpace);
    Vector2 dispSize;
    switch (mode_) {
    default:
    case Mode.Normal: dispSize.x = suitableSpace * NORMAL_NAME_MSG_DISP_RATIO_X; break;
    case Mode.Simple: dispSize.x = suitableSpace * SIMPLE_NAME_MSG_DISP_RATIO_X; break;
    }
    // Full button height. The scale above divides this by 64.
    dispSize.y = baseDispSize_.y;
    return dispSize;
  }
  private void SetupTurnMessageDisp() {
    UIMessageCtrl turnCtrl = msgTurnCtrl_;
    if (turnCtrl == null) { return; }

    Vector3 suitableDispPos = GetTurnMessageSuitableDispPos();
    Vector2 suitableDispSize = GetTurnMessageSuitableDispSize();
    // Scale is height / 72, so the turn canvas is always 72 units tall.
    float suitableDispMrag = suitableDispSize.y / MSG_TURN_RES_SIZE_Y;
    Vector3 suitableDispScale = new Vector3(suitableDispMrag, suitableDispMrag, 1.0f);
    Color suitableDispColor;
    Color suitableDispEdgeColor =  new Color(g_msgTurnEdgeColor.r, g_msgTurnEdgeColor.g, g_msgTurnEdgeColor.b, g_msgTurnEdgeColor.a * dispColor_.a);
    if (restTurnNum_ <= 0 && isUndecidable_ == false) {
      if (winCtrl_ != null && (object)UIMng.GetInstance().GetFocusControl() == (object)winCtrl_) {
        Vector2 iconSize = GetIconSuitableDispSize();
        suitableDispPos.x += 2.0f * iconSize.x / ICON_RES_SIZE_X;
        suitableDispPos.y += -2.0f * iconSize.y / ICON_RES_SIZE_Y;
      }
      suitableDispColor = new Color(g_msgTurnColor.r, g_msgTurnColor.g, g_msgTurnColor.b, g_msgTurnColor.a * dispColor_.a);
    }
    else {
      suitableDispColor = new Color(g_msgTurnDisableColor.r, g_msgTurnDisableColor.g, g_msgTurnDisableColor.b, g_msgTurnDisableColor.a * dispColor_.a);
    }

    turnCtrl.SetEnable(true);
    turnCtrl.SetDisp(isDisp_);
    turnCtrl.SetPos(suitableDispPos);
    turnCtrl.SetScale(suitableDispScale);
    turnCtrl.SetColor(suitableDispColor);
    turnCtrl.SetEdgeColor(suitableDispEdgeColor);
    // ‘Ï‹v“x•”•ª‚ÌÄ•`‰æ
    {
      Vector2 currentCanvasSize = suitableDispSize / suitableDispMrag;
      // Redraws only when the canvas size, remaining turns or undecidable flag changed. The text
      // depends on the turn count alone.
      if (currentCanvasSize != msgTurnCanvasSize_ || restTurnNum_ != msgRestTurnNum_ || isUndecidable_ != msgIsUndecidable_) {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        TextObj textObj;
        string str = null;
        solritor.Font font = turnCtrl.GetMessage().GetFont();
        sb.Length = 0;
        // Zero or fewer turns uses the ready text. Otherwise the count goes into preset slot 0 of
        // the parser before parsing the not-ready text, e.g. 3 becomes "3" inside that message.
        if (restTurnNum_ <= 0) {
          textObj = TextMng.GetTextObj("MES_Battle_SkillWin_Turn_Ready");
          sb.Append(textObj.GetDispText(0));
        }
        else {
          textObj = TextMng.GetTextObj("MES_Battle_SkillWin_Turn_NotReady");
          parser_.SetPresetText(0, restTurnNum_.ToString());
          sb.Append(parser_.ParseText(textObj.GetDispText(0)));
        }
        str = sb.ToString();
        {
          Vector2 drawSize;
          float strLen = font.GetStringDrawLength(str);
          // Allows 95% of the canvas width, against the name's 90%.
          float destLen = currentCanvasSize.x * 0.95f;
          if (strLen > destLen && strLen > 0.0f) {
            str = TimelineDataHelper.GetSizeReducedString(str, strLen, destLen);
          }
          font.ClearDraw();
          drawSize = font.GetStringDrawSize(str);
          font.DrawString(str, new Vector2(drawSize.x * -0.5f, drawSize.y * -0.5f), true);
        }
        msgTurnCanvasSize_ = currentCanvasSize;
        msgRestTurnNum_ = restTurnNum_;
      }
    }
  }
  private Vector3 GetTurnMessageSuitableDispPos() {
    Vector2 iconSuitableSize = GetIconSuitableDispSize();
    float leftSpace = baseDispSize_.y * (mode_ == Mode.Simple ? 0.5f : 0.25f);
    float suitableSpace = baseDispSize_.x - (iconSuitableSize.x + leftSpace);
    Vector3 dispPos;
    switch (mode_) {
    default:
    // Normal: the label's right edge sits leftSpace in from the button's right edge. 400 × 80
    // gives centre 200 − 20 − 56.25 = 123.75 and left edge 67.5, meeting the name's right edge.
    case Mode.Normal: dispPos.x = baseDispPos_.x + baseDispSize_.x * 0.5f + leftSpace * -1.0f + suitableSpace * NORMAL_TURN_MSG_DISP_RATIO_X * -0.5f;
      dispPos.y = baseDispPos_.y;
      dispPos.z = baseDispPos_.z + MSG_OFS_Z;
      break;
    // Simple collapses the turn label to the origin.
    case Mode.Simple: dispPos = Vector3.zero; break;
    }
    return dispPos;
  }
  private Vector2 GetTurnMessageSuitableDispSize() {
    Vector2 iconSuitableSize = GetIconSuitableDispSize();
    float leftSpace = baseDispSize_.y * (mode_ == Mode.Simple ? 0.5f : 0.25f);
    float suitableSpace = baseDispSize_.x - (iconSuitableSize.x + leftSpace);
    Vector2 dispSize;
    switch (mode_) {
    default:
    // Normal: 0.375 of the free space, e.g. 112.5 × 80 for a 400 × 80 button.
    case Mode.Normal: dispSize.x = suitableSpace * NORMAL_TURN_MSG_DISP_RATIO_X; dispSize.y = baseDispSize_.y;break;
    // Simple: zero size, so the label takes no area.
    case Mode.Simple: dispSize = Vector2.zero; break;
    }
    return dispSize;
  }

  /// <summary>
  /// Called once from Init. The assert stops there if construction gave nothing.
  /// </summary>
  private void CreateTagParser() {
    parser_ = new TextTagParser();
    solritor.Debug.Assert(parser_ != null);
  }
  /// <summary>
  /// PreDestroy, then null, so a second call does nothing.
  /// </summary>
  private void DestroyTagParser() {
    if (parser_ != null) {
      parser_.PreDestroy();
      parser_ = null;
    }
  }
}
}
