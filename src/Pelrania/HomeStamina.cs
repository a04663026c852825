/*
 * Draws a stamina gauge on the home screen: one sprite button whose animation frame shows the fill
 * percentage, and four text messages (title, current value, "/max", time left) placed relative to
 * it. The constructor registers the controls with UIMng and PreDestroy removes them again.
 * SetStamina, SetMaxStamina and SetTimeLeft only store values. Each Update then advances a
 * countdown that eases the displayed stamina from the previous value to the new one, and pushes
 * visibility, input, layout, frame and text into the controls. Message text is rebuilt only when
 * the shown value or its drawing area changes, tracked through the msg* cache fields.
 */
using UnityEngine;
using System.Text;

namespace Pelrania{
	public class HomeStamina : HomePartsBase
	{
		public HomeStamina()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// Called once per frame. The countdown is measured in Update calls. When it reaches zero,
		/// prevStamina_ catches up to stamina_, so the next change eases from the settled value.
		/// </summary>
		public void Update()
		{
			if(staminaCount_ > 0){
				staminaCount_--;
				if(staminaCount_ <= 0){
					prevStamina_ = stamina_;
				}
			}
			if(staminaIncTime_ < 0 || staminaCount_ > 0){
				// Count above staminaIncTime_ is the hold phase, where the old value stays on
				// screen. A negative staminaIncTime_ keeps prevStamina_ displayed for as long as
				// it stays negative.
				if(staminaIncTime_ < 0 || staminaCount_ > staminaIncTime_){
					dispStamina_ = prevStamina_;
				}else{
					float val = (float)staminaCount_ / (float)staminaIncTime_;
					// Ease-out from prevStamina_ to stamina_. With prev 10, stamina 40 and incTime
					// 45: count 45 gives val 1, sin(0)=0, so 10 is shown. Count 22 gives factor
					// 1-sin(0.803)≈0.281, so 40+(int)(-8.43)=32. Count near 0 gives close to 40.
					dispStamina_ = stamina_ + (int)((prevStamina_ - stamina_) * (1 - Mathf.Sin((Mathf.PI / 2.0f) * (1 - val))));
				}
			}else{
				dispStamina_ = stamina_;
			}
			dispMaxStamina_ = maxStamina_;

			SetupButtonDisp();
			SetupMessageDisp();
		}

		private const float BTN_POS_Z = -17.75f;
		private const float MSG_POS_Z = -17.77f;
		private const float BTN_RES_SIZE_X = 152.0f;
		private const float BTN_RES_SIZE_Y = 144.0f;
		private const float BTN_DISP_SIZE_X = 143.55556f;
		/// <summary>
		/// 136; the button is drawn at this size and stretched from the BTN_RES_SIZE resource.
		/// </summary>
		private const float BTN_DISP_SIZE_Y = 34.0f * 4.0f;
		private const float BTN_INTV_PER_IDX = -0.0001f;
		private const float BTN_INTV_PER_PRIO = -0.002f;
		private const float MSG_RES_SIZE_Y = 32.0f;
		private const int STAMINA_SIGN_TIME_STD = 0;
		/// <summary>
		/// Easing length in Update calls; the sign time of 0 means no hold phase by default.
		/// </summary>
		private const int STAMINA_INC_TIME_STD = 45;

		public enum BTN_ID
		{
			BASE,
			NUM,
		};
		enum MSG_ID
		{
			TITLE,
			STAMINA_CUR,
			STAMINA_MAX,
			TIME_LEFT,
			NUM,
		};
		struct BtnInfo
		{
			public bool isDisp;
			public bool isOperate;
			public bool isPress;

			public UISpriteButtonCtrl btnCtrl;

			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;

				btnCtrl = null;
			}
		}
		struct MsgInfo
		{
			public bool isDisp;
			public bool isOperate;

			public UIMessageCtrl msgCtrl;
			public Vector2 msgCanvasSize;

			public MsgInfo(bool _isDisp, bool _isOperate)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;

				msgCtrl = null;
				msgCanvasSize = Vector2.zero;
			}
		}

		/// <summary>
		/// Entry order must match BTN_ID, because Init stores the control found for entry i into
		/// btnInfoes_[i].
		/// </summary>
		private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]{
			new UISpriteButtonBuildInfo("BtnHSBas",	Vector3.zero,	Vector2.zero,	"stamina_03",	"anime_1","anime_1","anime_1","stamina/stamina.uss",string.Empty),
		};
		private static Color g_msgColor = Color.black;
		private static Color g_msgTitleColor = Color.white;
		private static Color g_msgTitleEdgeColor = Color.black;

		/// <summary>
		/// Entry order must match MSG_ID and the two ratio tables below, since all are indexed by
		/// the same i.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]{
			new UIMessageBuildInfo("MsgHSTit",	Vector3.zero,	Vector2.one,	null),
			new UIMessageBuildInfo("MsgHSStC",	Vector3.zero,	Vector2.one,	null),
			new UIMessageBuildInfo("MsgHSStM",	Vector3.zero,	Vector2.one,	null),
			new UIMessageBuildInfo("MsgHSTim",	Vector3.zero,	Vector2.one,	null),
		};
		/// <summary>
		/// Message anchor offsets from the button centre, as fractions of the button size; TITLE
		/// sits 15% of the width left and 43% of the height up.
		/// </summary>
		private static Vector2[] g_msgOffsetRatio = new Vector2[(int)MSG_ID.NUM]{
			new Vector2(-0.15f, +0.43f),
			new Vector2(-0.15f, +0.21f),
			new Vector2(-0.17f, +0.04f),
			new Vector2(-0.20f, -0.1f),
		};
		private static Vector2[] g_msgSizeRatio = new Vector2[(int)MSG_ID.NUM]{
			new Vector2(0.66f, 0.14f),
			new Vector2(0.66f, 0.24f),
			new Vector2(0.36f, 0.15f),
			new Vector2(0.56f, 0.125f),
		};

		private int						stamina_;
		private int						maxStamina_;
		private System.TimeSpan			timeLeft_;

		private int						prevStamina_;
		private int						staminaSignTime_;
		private int						staminaIncTime_;
		/// <summary>
		/// Counts down from staminaSignTime_ + staminaIncTime_ after each SetStamina call.
		/// </summary>
		private int						staminaCount_;
		private int						dispStamina_;
		private int						dispMaxStamina_;
		/// <summary>
		/// Cached last-rendered values. They start at false and -1 (and -1 second) so the first
		/// visible SetupMessageDisp builds every text.
		/// </summary>
		private bool					msgTitle_;
		private System.TimeSpan			msgTimeLeft_;
		private int						msgStamina_;
		private int						msgMaxStamina_;

		private TextTagParser			parser_;

		private BtnInfo[]				btnInfoes_;
		private MsgInfo[]				msgInfoes_;

		private void
		Init()
		{
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for(int i=0; i<(int)BTN_ID.NUM; i++){
				btnInfoes_[i] = new BtnInfo(true, true, false);
			}

			// Controls are looked up by name after registration; a name that is not found leaves
			// btnCtrl null, and every later use skips nulls.
			UIMng.GetInstance().AddSpriteButtonList(g_infoList);
			for(int i=0; i<g_infoList.Length; i++){
				UISpriteButtonCtrl addCtrl = UIMng.GetInstance().SearchControlByName(g_infoList[i].name_) as UISpriteButtonCtrl;
				if(addCtrl != null){
					btnInfoes_[i].btnCtrl = addCtrl;
					// The frame is set by hand in SetupButtonDisp from the stamina percentage, so
					// automatic animation ticking is turned off.
					addCtrl.SetAutoTickAnim(false);
					addCtrl.GetSprite().SetPosZIntervalPerIndex(BTN_INTV_PER_IDX);
					addCtrl.GetSprite().SetPosZIntervalPerPriority(BTN_INTV_PER_PRIO);
				}
			}

			msgInfoes_ = new MsgInfo[(int)MSG_ID.NUM];
			for(int i=0; i<(int)MSG_ID.NUM; i++){
				msgInfoes_[i] = new MsgInfo(true, true);
			}

			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			for(int i=0; i<g_msgInfoList.Length; i++){
				UIMessageCtrl addCtrl = UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_) as UIMessageCtrl;
				if(addCtrl != null){
					msgInfoes_[i].msgCtrl = addCtrl;
					if(((MSG_ID)i) == MSG_ID.TITLE){
						addCtrl.SetColor(g_msgTitleColor);
						addCtrl.SetEdgeColor(g_msgTitleEdgeColor);
						addCtrl.SetEdge(true);
					}else{
						addCtrl.SetColor(g_msgColor);
					}
					if(((MSG_ID)i) == MSG_ID.STAMINA_MAX){
						// Only the "/max" message is left-aligned; the others keep the control's
						// default alignment.
						addCtrl.SetAlign(Message.AlignH.Left, Message.AlignV.Center);
					}
				}
			}

			CreateTagParser();

			// Starts hidden and non-interactive until the base-class flags are set. The following
			// Setup calls push that hidden state into the new controls.
			isDisp_ = false;
			isOperate_ = false;
			stamina_ = 0;
			maxStamina_ = 0;
			timeLeft_ = System.TimeSpan.Zero;

			prevStamina_ = 0;
			staminaSignTime_ = STAMINA_SIGN_TIME_STD;
			staminaIncTime_ = STAMINA_INC_TIME_STD;
			staminaCount_ = 0;
			dispStamina_ = 0;
			dispMaxStamina_ = 0;
			msgTitle_ = false;
			msgTimeLeft_ = new System.TimeSpan(0, 0, -1);
			msgStamina_ = -1;
			msgMaxStamina_ = -1;

			SetupButtonDisp();
			SetupMessageDisp();
		}

		private void
		Term()
		{
			DestroyTagParser();

			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
			// Clearing this makes SetupButtonDisp return early and makes SetupMessageDisp treat
			// the button as hidden.
			btnInfoes_ = null;
		}

		public void
		ResetAllButton()
		{
			for(int i=0; i<(int)BTN_ID.NUM; i++){
				UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				if(btnCtrl != null){
					btnCtrl.Reset();
				}
			}
		}
		public void
		SetButtonDisp(BTN_ID id, bool isDisp)
		{
			btnInfoes_[(int)id].isDisp = isDisp;
		}
		public void
		SetButtonOperate(BTN_ID id, bool isOperate)
		{
			btnInfoes_[(int)id].isOperate = isOperate;
		}
		public void
		SetButtonPress(BTN_ID id, bool isPress)
		{
			btnInfoes_[(int)id].isPress = isPress;
		}

		public bool
		IsButtonDecide(BTN_ID id)
		{
			UISpriteButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			if(btnCtrl != null){
				return btnCtrl.IsDecide();
			}
			return false;
		}
		/// <summary>
		/// True while the UI focus control is one of this part's buttons.
		/// </summary>
		public bool
		IsOperating()
		{
			for(int i=0; i<(int)BTN_ID.NUM; i++){
				if(IsFocusOnButton((BTN_ID)i)){
					return true;
				}
			}
			return false;
		}
		private bool
		IsFocusOnButton(BTN_ID id)
		{
			solritor.Debug.Assert((int)id >= 0 && (int)id < (int)BTN_ID.NUM);
			UICtrl focusCtrl = UIMng.GetInstance().GetFocusControl();
			if(focusCtrl == null){
				return false;
			}
			UICtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			if(focusCtrl == btnCtrl){
				return true;
			}
			return false;
		}

		private void
		SetupButtonDisp()
		{
			if(btnInfoes_ == null){
				return;
			}
			for(int i=0; i<(int)BTN_ID.NUM; i++){
				UISpriteButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
				if(ctrl == null){
					continue;
				}
				ctrl.SetEnable(true);
				// Visible only when both the whole part and this button are enabled; input follows
				// the same rule with the operate flags.
				ctrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp);
				ctrl.SetInput(isOperate_ && btnInfoes_[i].isOperate);
				Vector3 size = GetButtonSuitableDispPos((BTN_ID)i);
				Vector3 scale = GetButtonSuitableDispScale((BTN_ID)i);
				ctrl.SetPos(size);
				ctrl.SetScale(scale);

				if(i == (int)BTN_ID.BASE){
					float val;
					// Fill percentage for the animation frame, clamped to 0..100. With 30 of 120
					// the frame is 25. A zero or negative max gives 0.
					if(dispMaxStamina_ > 0){
						if(dispStamina_ <= 0){
							val = 0;
						}else if(dispStamina_ >= dispMaxStamina_){
							val = 100;
						}else{
							val = (100.0f * dispStamina_) / dispMaxStamina_;
						}
					}else{
						val = 0;
					}
					ctrl.GetSprite().SetAnimCurrentFrame(val);
				}
			}
		}
		private void
		SetupMessageDisp()
		{
			if(msgInfoes_ == null){
				return;
			}

			for(int i=0; i<(int)MSG_ID.NUM; i++){
				UIMessageCtrl msg = msgInfoes_[i].msgCtrl;
				if(msg == null){
					continue;
				}
				Vector3 pos = GetMessageSuitableDispPos((MSG_ID)i);
				Vector2 size = GetMessageSuitableDispSize((MSG_ID)i);
				// drawSize.y always comes out as MSG_RES_SIZE_Y, and x keeps the area's aspect
				// ratio. Text is therefore laid out at a fixed 32-unit height and then scaled to
				// fit.
				float scale = size.y / MSG_RES_SIZE_Y;
				Vector2 drawSize = size / scale;
				// Message visibility follows the BASE button's isDisp, not the MsgInfo isDisp
				// field.
				bool buttonDisp = btnInfoes_ != null ? btnInfoes_[(int)BTN_ID.BASE].isDisp : false;
				bool disp = isDisp_ && buttonDisp;
				if(i == (int)MSG_ID.TIME_LEFT){
					// The countdown text is hidden once actual stamina (not the eased display
					// value) is at or above the maximum.
					if(stamina_ >= maxStamina_){
						disp = false;
					}
				}

				msg.SetEnable(true);
				msg.SetDisp(disp);
				msg.SetPos(pos);
				msg.SetScale(new Vector3(scale, scale, 1));

				if(disp == true){
					bool flag = false;
					switch((MSG_ID)i){
						case MSG_ID.TITLE:
						{
							flag = !msgTitle_;
						}break;
						case MSG_ID.STAMINA_CUR:
						{
							flag = (dispStamina_ != msgStamina_);
						}break;
						case MSG_ID.STAMINA_MAX:
						{
							flag = (dispMaxStamina_ != msgMaxStamina_);
						}break;
						case MSG_ID.TIME_LEFT:
						{
							flag = (timeLeft_ != msgTimeLeft_);
						}break;
					}
					// Text is also rebuilt when the layout changes the drawing area. msgCanvasSize
					// starts at zero, which forces the first build.
					if(flag == true || drawSize != msgInfoes_[i].msgCanvasSize){
						StringBuilder text_workBuffer = new StringBuilder();
						text_workBuffer.Length = 0;

						switch((MSG_ID)i){
							case MSG_ID.TITLE:{
								text_workBuffer.Append(TextMng.GetTextObj("MES_HomeStamina_Title").GetDispText(0));
								msgTitle_ = true;
							}break;
							case MSG_ID.STAMINA_CUR:{
								text_workBuffer.Append(dispStamina_);
								msgStamina_ = dispStamina_;
							}break;
							case MSG_ID.STAMINA_MAX:{
								text_workBuffer.Append("/");
								text_workBuffer.Append(dispMaxStamina_);
								msgMaxStamina_ = dispMaxStamina_;
							}break;
							case MSG_ID.TIME_LEFT:{
								parser_.SetPresetText(0, TimelineDataHelper.GetTimeSpanTimeLeftString(timeLeft_));
								text_workBuffer.Append(parser_.ParseText(TextMng.GetTextObj("MES_HomeStamina_TimeLeft").GetDispText(0)));
								msgTimeLeft_ = timeLeft_;
							}break;
						}
						string text = text_workBuffer.ToString();
						solritor.Font font = msg.GetMessage().GetFont();
						// The width is measured with the message's own font and passed together
						// with the available width drawSize.x.
						Vector2 strSize = font.GetStringDrawSize(text);
						text = TimelineDataHelper.GetSizeReducedString(text, strSize.x, drawSize.x);
						msg.StartMessage(text);
						msgInfoes_[i].msgCanvasSize = drawSize;
					}
				}
			}
		}

		public static Vector3
		GetSuitableDispPos()
		{
			return GetButtonSuitableDispPos(BTN_ID.BASE);
		}
		public static Vector2
		GetSuitableDispSize()
		{
			return GetButtonSuitableDispSize(BTN_ID.BASE);
		}
		/// <summary>
		/// With centred coordinates, this puts the button's left edge at the screen's left edge and
		/// its top edge one navigation-bar height below the top. Both resolution terms are divided
		/// by the resolution ratio, like the size.
		/// </summary>
		private static Vector3
		GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2	naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 size = GetButtonSuitableDispSize(id);
			Vector3 ret;
			Vector2 resolution;
			float resRatio = GameConst.GetResolutionRatio();
			resolution = GameConst.GetResolution();
			ret.x = resolution.x * -0.5f / resRatio + size.x * 0.5f;
			ret.y = resolution.y * 0.5f / resRatio + -naviBarSize.y + size.y * -0.5f;
			ret.z = BTN_POS_Z;
			return ret;
		}
		private static Vector2
		GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 size;
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// The base display size is divided by the resolution ratio, then multiplied by the DPI
			// ratio and by scaleByScreenInch.
			size.x = BTN_DISP_SIZE_X / resRatio * dpiRatio;
			size.y = BTN_DISP_SIZE_Y / resRatio * dpiRatio;
			size *= GameConst.scaleByScreenInch;
			return size;
		}
		private static Vector3
		GetButtonSuitableDispScale(BTN_ID id)
		{
			Vector3 ret;
			Vector2 size = GetButtonSuitableDispSize(id);
			// The scale that stretches the 152x144 resource to the computed display size.
			ret.x = size.x / BTN_RES_SIZE_X;
			ret.y = size.y / BTN_RES_SIZE_Y;
			ret.z = 1;
			return ret;
		}
		private Vector3
		GetMessageSuitableDispPos(MSG_ID id)
		{
			Vector3 btnSuitableDispPos = GetButtonSuitableDispPos(BTN_ID.BASE);
			Vector2 btnSuitableDispSize = GetButtonSuitableDispSize(BTN_ID.BASE);
			Vector3 pos;
			// The message is offset from the button centre by the per-message ratio times the
			// button size.
			pos.x = btnSuitableDispPos.x + btnSuitableDispSize.x * g_msgOffsetRatio[(int)id].x;
			pos.y = btnSuitableDispPos.y + btnSuitableDispSize.y * g_msgOffsetRatio[(int)id].y;
			pos.z = MSG_POS_Z;
			return pos;
		}
		private Vector2
		GetMessageSuitableDispSize(MSG_ID id)
		{
			Vector2 btnSuitableDispSize = GetButtonSuitableDispSize(BTN_ID.BASE);
			Vector2 size;
			size.x = btnSuitableDispSize.x * g_msgSizeRatio[(int)id].x;
			size.y = btnSuitableDispSize.y * g_msgSizeRatio[(int)id].y;
			return size;
		}

		public void
		SetStamina(int stamina)
		{
			// An unchanged value does not restart the animation.
			if(stamina == stamina_){
				return;
			}
			if(staminaIncTime_ >= 0){
				// The start value moves to the old target only outside the hold phase. During a
				// hold, the value held on screen stays as the start.
				if(staminaCount_ >= 0 && staminaCount_ <= staminaIncTime_){
					prevStamina_ = stamina_;
				}
			}
			stamina_ = stamina;
			staminaCount_ = staminaSignTime_ + staminaIncTime_;
			// With no hold and no easing, both values match immediately, so Update shows the new
			// value at once.
			if(staminaSignTime_ == 0 && staminaIncTime_ == 0){
				prevStamina_ = stamina_;
			}
		}

		public void
		SetMaxStamina(int maxStamina)
		{
			maxStamina_ = maxStamina;
		}

		private void
		SetStaminaIncTime(int signTime, int incTime)
		{
			// Any negative input removes the hold phase. A negative incTime is normalised to -1,
			// which Update treats as an endless hold on prevStamina_.
			if(signTime < 0 || incTime < 0){
				signTime = 0;
			}
			if(incTime < 0){
				incTime = -1;
			}
			staminaSignTime_ = signTime;
			staminaIncTime_ = incTime;
		}

		private void
		SetStaminaIncTimeDefault()
		{
			SetStaminaIncTime(STAMINA_SIGN_TIME_STD, STAMINA_INC_TIME_STD);
		}

		private void
		SetStaminaIncTimeZero()
		{
			SetStaminaIncTime(0, 0);
		}

		private void
		SetStaminaIncTimeInfinity()
		{
			// Zero hold and an endless hold: the displayed value stays at prevStamina_.
			SetStaminaIncTime(0, -1);
		}

		public void
		SetTimeLeft(System.TimeSpan timeLeft)
		{
			// Sub-second parts are dropped, so the cached comparison in SetupMessageDisp rebuilds
			// the text at most once per displayed second.
			timeLeft_ = new System.TimeSpan(timeLeft.Days, timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
		}

		private void
		CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		private void
		DestroyTagParser()
		{
			// Calling this again after the parser is released does nothing.
			if(parser_ != null){
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
