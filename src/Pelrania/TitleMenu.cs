/*
 * Builds a two-button title menu, pairs each button with a message label, and registers both with
 * UIMng in the constructor; PreDestroy removes them. Each Update first advances the slide-in
 * animation that StartEnter begins, then re-applies visibility, input, enable state, position,
 * size, scale, color and text to every button/message pair. Layout comes from GameConst
 * resolution, resolution ratio and DPI ratio. Per-button flags set from outside take effect on the
 * next Update. The login button's width comes from the last measured text width, so it catches up
 * with new text one Update later.
 */
using UnityEngine;


namespace Pelrania {
  public class TitleMenu : CommonPartsBase {
    
		/// <summary>
		/// Order must match BTN_ID, because Init looks controls up by index into this list.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_infoList =
		{
			new UIWindowButtonBuildInfo("WinTMSta", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
			new UIWindowButtonBuildInfo("WinTMFac", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
		};

		/// <summary>
		/// Indexed by BTN_ID in the same way as g_infoList.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList =
		{
      new UIMessageBuildInfo("MsgTMSta", Vector3.zero, Vector2.zero, null),
      new UIMessageBuildInfo("MsgTMFac", Vector3.zero, Vector2.zero, null),
    };

    private const float BTN_POS_Z = -10.27f;
    /// <summary>
    /// Messages sit 0.02 further along negative z than their buttons.
    /// </summary>
    private const float MSG_POS_Z = -10.29f;

    /// <summary>
    /// START width is 75% of the resolution width before dividing by the resolution ratio.
    /// </summary>
    private const float START_BTN_DISP_RATIO_X = 0.75f;
    private const float START_BTN_DISP_SIZE_Y = 64.0f;
    private const float FBLOG_BTN_DISP_SIZE_Y = 48.0f;

    /// <summary>
    /// Gap from the bottom-left screen corner to the login button, in resolution units.
    /// </summary>
    private const float FBLOG_BTN_OUTSIDE_MARGIN_X = 4.0f;
    private const float FBLOG_BTN_OUTSIDE_MARGIN_Y = 4.0f;
    private const float FBLOG_BTN_INSIDE_MARGIN_X = 24.0f;
    private const float BTN_INSIDE_MARGIN_X = 32.0f;

    /// <summary>
    /// Reference height of message text: scale = displayed height / 56, so a 112-unit-high button
    /// gives scale 2 and a canvas half its display size.
    /// </summary>
    private const float MSG_RES_SIZE_Y = 56.0f;

    /// <summary>
    /// Measured in 60ths of a second, because ProcEnter adds 60 * deltaTime per frame; 30 is about
    /// half a second at any frame rate.
    /// </summary>
    private const int BTN_ENTER_TIME = 30;

    /// <summary>
    /// Values index btnInfoes_ and both static lists; NUM is the count.
    /// </summary>
    public enum BTN_ID
    {
      START = 0,
      FACEBOOK_LOGIN,
      NUM,
    };

    /// <summary>
    /// A value type, so changes must be written through btnInfoes_[i]; editing a local copy would
    /// be lost.
    /// </summary>
    private struct BtnInfo
    {
      public bool isDisp;
      public bool isOperate;
      public bool isPress;

      public UIWindowButtonCtrl btnCtrl;
      public UIMessageCtrl msgCtrl;

      /// <summary>
      /// text is the wanted label; msgText and msgCanvasSize cache what was last laid out, and
      /// msgDrawSize feeds the login button width.
      /// </summary>
      public string text;
      public string msgText;
      public Vector2 msgCanvasSize;
      public Vector2 msgDrawSize;

      public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
      {
        isDisp = _isDisp;
        isOperate = _isOperate;
        isPress = _isPress;
        btnCtrl = null;
        msgCtrl = null;
        text = null;
        msgText = null;
        msgCanvasSize = Vector2.zero;
        msgDrawSize = Vector2.zero;
      }
    }

    /// <summary>
    /// Buttons at or above this index are hidden and ignored by IsOperating.
    /// </summary>
    private int buttonNum_ = 0;

    private int enterStep_;
    private float enterCount_;

    /// <summary>
    /// 1 puts START one screen width to the right; 0 puts it in place.
    /// </summary>
    private float dispOfsRatio_;

    private bool isUIEnable_ = true;

    private BtnInfo[] btnInfoes_; 

    public TitleMenu()
    {
      Init();
    }

    /// <summary>
    /// Must be called to unregister the controls; afterwards btnInfoes_ is null and the public
    /// methods return early.
    /// </summary>
    public void PreDestroy()
    {
			Term();
    }

    public void Update()
    {
      // Runs before layout so this frame's slide ratio is used for positions.
      ProcEnter();
      
      SetupButtonDisp();
    }

    /// <summary>
    /// Applied at once here and also re-applied on every Update.
    /// </summary>
    public void SetUIEnable(bool isUIEnable)
    {
      isUIEnable_ = isUIEnable;
      if (btnInfoes_ == null)
      {
        return;
      }

      for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
        UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
        if (btnCtrl != null)
        {
          btnCtrl.SetEnable(isUIEnable);
        }

        UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
        if (msgCtrl != null)
        {
          msgCtrl.SetEnable(isUIEnable);
        }
      }
    }

    public override void SetDisp(bool isDisp)
    {
			SetDisp(isDisp, false);
		}


    /// <summary>
    /// Passes isImmediately through now; the next Update sets display again through the
    /// one-argument overload.
    /// </summary>
    public override void SetDisp(bool isDisp, bool isImmediately)
    {
			isDisp_ = isDisp;
      if (btnInfoes_ == null)
      {
        return;
      }
      
      for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
        UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
        if (btnCtrl != null)
        {
          btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
        }

        UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
        if (msgCtrl != null)
        {
          msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
        }
      }
    }

    /// <summary>
    /// True if any of the first buttonNum_ buttons reports that it is still operating.
    /// </summary>
    public bool IsOperating()
    {
      if (btnInfoes_ == null)
      {
        return false;
      }

      for (int i = 0; i < buttonNum_; i++)
			{
        UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
        if (btnCtrl != null && btnCtrl.IsOperating())
				{
					return true;
				}
			}

			return false;
    }

    public void ResetAllButton()
    {
      if (btnInfoes_ == null)
      {
        return;
      }

      for (int i = 0; i < (int)BTN_ID.NUM; i++)
      {
        UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
        if (btnCtrl != null)
        {
          btnCtrl.Reset();
        }
      }
    }

    /// <summary>
    /// Only stores the flag; SetDisp and the next Update combine it with the menu-wide flag.
    /// </summary>
    public void SetButtonDisp(BTN_ID id, bool isDisp)
    {
      if (btnInfoes_ == null)
      {
        return;
      }

      btnInfoes_[(int)id].isDisp = isDisp;
    }

    public void SetButtonOperate(BTN_ID id, bool isOperate)
    {
      if (btnInfoes_ == null)
      {
        return;
      }

      btnInfoes_[(int)id].isOperate = isOperate;
    }

    public bool IsButtonDecide(BTN_ID id)
		{
			if (btnInfoes_ != null)
			{
        UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
        if (btnCtrl != null)
				{
					return btnCtrl.IsDecide();
				}
			}

			return false;
		}

    /// <summary>
    /// Resets the count to 0, so a second call restarts the slide from off-screen.
    /// </summary>
    public void StartEnter()
    {
      ChangeEnterStep(1);
    }

    private void Init()
    {
      isDisp_ = false;
      isOperate_ = true;

      // Step 0 holds START off to the right until StartEnter.
      ChangeEnterStep(0);
      dispOfsRatio_ = 1.0f;
      
			// Window Button
      buttonNum_ = (int)BTN_ID.NUM;
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
      for (int i = 0; i < (int)BTN_ID.NUM; ++i)
      {
        btnInfoes_[i] = new BtnInfo(true, true, false);
      }

      // Controls are registered first and then found by name; a missing one leaves null, and
      // SetupButtonDisp skips that pair.
      UIMng.GetInstance().AddWindowButtonList(g_infoList);
      for (int i = 0; i < (int)BTN_ID.NUM; ++i)
      {
        UIWindowButtonCtrl windowButtonCtrl =
          (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);

        if (windowButtonCtrl != null)
        {
          btnInfoes_[i].btnCtrl = windowButtonCtrl;
        }
      }

			// Message
      UIMng.GetInstance().AddMessageList(g_msgInfoList);
      for (int i = 0; i < (int)BTN_ID.NUM; ++i)
      {
        UIMessageCtrl messageCtrl =
					(UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);

        if (messageCtrl != null)
        {
        	btnInfoes_[i].msgCtrl = messageCtrl;
          
          // Text is only set when the message control was found.
          switch ((BTN_ID)i)
          {
          case BTN_ID.START:
            btnInfoes_[i].text = TextMng.GetTextObj("MES_Title_Start").GetDispText();
            break;
          case BTN_ID.FACEBOOK_LOGIN:
            btnInfoes_[i].text = TextMng.GetTextObj("MES_Title_FacebookLogin").GetDispText();
            break;
          default:
            btnInfoes_[i].text = string.Empty;
            break;
          }
        }
      }
		}
    
		private void Term()
		{
      // Undoes both registrations made in Init.
      UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
      UIMng.GetInstance().DeleteWindowButtonList(g_infoList);

			if (btnInfoes_ != null)
			{
				btnInfoes_ = null;
			}
    }

    private void ProcEnter()
    {
      // Step 1 eases in: at enterCount_ 15, sin(π/4) ≈ 0.707 gives a ratio of about 0.293. The
      // count only advances while the menu is shown, so the slide pauses while hidden.
      switch (enterStep_)
      {
      case 0:
        dispOfsRatio_ = 1.0f;
        break;
      case 1:
        if (isDisp_)
        {
          enterCount_ += 60.0f * Time.deltaTime;
          if (enterCount_ > BTN_ENTER_TIME)
          {
            // Clamped so the ratio settles at exactly 0.
            enterCount_ = BTN_ENTER_TIME;
          }
        }

        if (enterCount_ >= BTN_ENTER_TIME)
        {
          dispOfsRatio_ = 0.0f;
        }
        else
        {
          dispOfsRatio_ = 1.0f - Mathf.Sin(Mathf.PI * 0.5f * enterCount_ / BTN_ENTER_TIME);
        }
        break;
      }
    }

    private void ChangeEnterStep(int step)
    {
      enterStep_ = step;
      enterCount_ = 0.0f;
    }

    private void SetupButtonDisp()
    {
      if (btnInfoes_ == null)
      {
        return;
      }

      for (int i = 0; i < (int)BTN_ID.NUM; i++)
      {
        UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
        UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
        if (btnCtrl == null || msgCtrl == null)
        {
          continue;
        }

        bool isDispThis = isDisp_ && btnInfoes_[i].isDisp && (i >= 0 && i < buttonNum_);
        bool isOperateThis = isOperate_ && btnInfoes_[i].isOperate;
				bool isFocus = (UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[i].isPress);
        
				// This runs on every Update, so it reapplies the value from the last SetUIEnable
				// call.
				btnCtrl.SetEnable(isUIEnable_);
        btnCtrl.SetDisp(isDispThis);
        btnCtrl.SetInput(isOperateThis);

        Vector3 btnPos = GetButtonSuitableDispPos((BTN_ID)i);
        Vector2 btnSize = GetButtonSuitableDispSize((BTN_ID)i);
        btnCtrl.SetPos(btnPos);
        btnCtrl.SetSize(btnSize);

        Vector3 msgPos = GetMessageSuitableDispPos((BTN_ID)i);
        Vector2 msgSize = GetMessageSuitableDispSize((BTN_ID)i);

        // Example at resRatio and dpiRatio 1 with a 1080-wide screen: START is 64 high, so ratio ≈
        // 1.143; message width is 810 - 64 = 746, giving a canvas about 652.7 wide.
        float ratio = msgSize.y / MSG_RES_SIZE_Y;
        Vector2 msgCanvasSize = msgSize / ratio;

				msgCtrl.SetEnable(isUIEnable_);
        msgCtrl.SetDisp(isDispThis);
        msgCtrl.SetPos(msgPos);
        msgCtrl.SetScale(new Vector3(ratio, ratio, 1.0f));
        msgCtrl.SetColor(isFocus ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
        if (isDispThis)
        {

          // Re-lays out text only when the text or canvas changes. The string is shortened to fit
          // the canvas width and then measured again, so the cached draw size matches what is
          // drawn.
          if (btnInfoes_[i].text != btnInfoes_[i].msgText || msgCanvasSize != btnInfoes_[i].msgCanvasSize)
          {
            solritor.Font font = msgCtrl.GetMessage().GetFont();
            string msgStr = btnInfoes_[i].text;
            Vector2 drawSize = font.GetStringDrawSize(msgStr);
            msgStr = TimelineDataHelper.GetSizeReducedString(msgStr, drawSize.x, msgCanvasSize.x);
            drawSize = font.GetStringDrawSize(msgStr);
            
            msgCtrl.StartMessage(msgStr);

            btnInfoes_[i].msgText = btnInfoes_[i].text;
            btnInfoes_[i].msgCanvasSize = msgCanvasSize;
            btnInfoes_[i].msgDrawSize = drawSize;
          }
        }
      }
    }

    /// <summary>
    /// Coordinates are centered on the screen. START's x slides from one screen width right to 0.
    /// On landscape screens its y offset is scaled by height/width: at 1920x1080 with resRatio 1, y
    /// = 1080 * -0.14 * 1080 / 1920 ≈ -85.05, and at 1080x1920 it is -268.8.
    /// </summary>
    private Vector3 GetButtonSuitableDispPos(BTN_ID id)
    {
      Vector3 dispPos = Vector3.zero;
      Vector2 dispSize = GetButtonSuitableDispSize(id);
      Vector2 res = GameConst.GetResolution();
      float resRatio = GameConst.GetResolutionRatio();

      switch (id)
      {
      case BTN_ID.START:
        dispPos.x = res.x * dispOfsRatio_ / resRatio;
        if (res.y < res.x)
        {
          dispPos.y = res.y * -0.14f * res.y / res.x / resRatio;
        }
        else
        {
          dispPos.y = res.y * -0.14f / resRatio;
        }
        break;
      case BTN_ID.FACEBOOK_LOGIN:
        // Corner plus margin plus half size puts the button's bottom-left edge at the margin: at
        // 1080 height, resRatio 1 and height 48, y = -540 + 4 + 24 = -512.
        dispPos.x = (res.x * -0.5f + FBLOG_BTN_OUTSIDE_MARGIN_X)/ resRatio + dispSize.x * 0.5f;
        dispPos.y = (res.y * -0.5f + FBLOG_BTN_OUTSIDE_MARGIN_Y)/ resRatio + dispSize.y * 0.5f;
        break;
      }

      dispPos.z = BTN_POS_Z;
      return dispPos;
    }

    /// <summary>
    /// The login width is the measured text width scaled to the button height, plus one square of
    /// button height. At resRatio and dpiRatio 1: 48 / 56 ≈ 0.857, so text 200 wide gives 171.4 +
    /// 48 = 219.4. Before any text is measured, the width is just 48.
    /// </summary>
    private Vector2 GetButtonSuitableDispSize(BTN_ID id)
    {
      Vector2 dispSize = Vector2.zero;
      Vector2 res = GameConst.GetResolution();
      float resRatio = GameConst.GetResolutionRatio();
      float dpiRatio = GameConst.GetDpiRatio();
      switch (id)
      {
      case BTN_ID.START:
        dispSize.x = res.x * START_BTN_DISP_RATIO_X / resRatio;
        dispSize.y = START_BTN_DISP_SIZE_Y / resRatio * dpiRatio;
        break;
      case BTN_ID.FACEBOOK_LOGIN:
        dispSize.y = FBLOG_BTN_DISP_SIZE_Y / resRatio * dpiRatio;

        float ratio = dispSize.y / MSG_RES_SIZE_Y;
        dispSize.x = btnInfoes_[(int)id].msgDrawSize.x * ratio + FBLOG_BTN_DISP_SIZE_Y / resRatio * dpiRatio;

        break;
      }
      return dispSize;
    }

    /// <summary>
    /// The message is centered on its button; only z differs.
    /// </summary>
    private Vector3 GetMessageSuitableDispPos(BTN_ID id)
    {
      Vector3 pos = GetButtonSuitableDispPos(id);

      return new Vector3(pos.x, pos.y, MSG_POS_Z);
    }

    /// <summary>
    /// Height always equals the button height. For START, width is the button width minus one START
    /// height. For the login button, width is the full screen width minus 56 scaled units, not the
    /// button width, so measuring text does not change its canvas.
    /// </summary>
    private Vector2 GetMessageSuitableDispSize(BTN_ID id)
    {
      Vector2 size = GetButtonSuitableDispSize(id);

      Vector2 drawSize = Vector2.zero;

      Vector2 res = GameConst.GetResolution();
      float resRatio = GameConst.GetResolutionRatio();
      float dpiRatio = GameConst.GetDpiRatio();
      switch (id)
      {
      case BTN_ID.START:
        drawSize.x = size.x - START_BTN_DISP_SIZE_Y / resRatio * dpiRatio;
        break;
      case BTN_ID.FACEBOOK_LOGIN:
        drawSize.x = res.x / resRatio - MSG_RES_SIZE_Y / resRatio * dpiRatio;
        break;
      }
      
      drawSize.y = size.y;

      return drawSize;
    }
  }	
}
