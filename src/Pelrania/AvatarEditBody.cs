/*
 * Lays out and runs the avatar body editor's two vertical sliders, one for height and one for
 * build, each holding a level from 0 to 127, along with their track bases and four end icons. Init
 * registers the sprite lists with UIMng, looks up each control by name and resets both levels.
 * Update then re-places every control from the resolution, DPI and bar sizes, and steps an
 * Idle/Dragging state per slider from the focused control and the touch point.
 * GetHeightLevelButtonDispPos and GetBuildLevelButtonDispPos map a level to a knob position, and
 * the dragging branch maps a knob position back to a level. Update, SetUIEnable and SetDisp index
 * the arrays Init creates, so they need Init first and are not meant to run after Term clears the
 * arrays.
 */
namespace Pelrania
{
	/// <summary>
	/// isDisp_ and isOperate_ come from the base class; isOperate_ decides whether the touch point
	/// is read and whether the buttons take input.
	/// </summary>
	public class AvatarEditBody : AvatarEditPartsBase
	{
		/// <summary>
		/// Values index btnInfoes_ and g_infoList together, so entries in g_infoList must stay in
		/// this order.
		/// </summary>
		public enum BTN_ID
		{
			HEIGHT = 0,		// 身長スライダ.
			BUILD,			// 肥満度スライダ.

			HEIGHT_BASE,	// 身長ベース.
			BUILD_BASE,		// 肥満度ベース.

			/// <summary>
			/// NUM is 4 and sizes the button array; the aliases below reuse earlier values, so
			/// LEVEL_NUM and BASE_NUM both come out as 2.
			/// </summary>
			NUM,
			LEVEL_TOP = HEIGHT,
			LEVEL_BTM = BUILD,
			LEVEL_NUM = (LEVEL_BTM - LEVEL_TOP) + 1,
			BASE_TOP = HEIGHT_BASE,
			BASE_BTM = BUILD_BASE,
			BASE_NUM = (BASE_BTM - BASE_TOP) + 1,
		};

		/// <summary>
		/// Per-button drag state. It is a struct, so SetupButtonDisp edits a copy and must store it
		/// back into btnInfoes_ at the end of each pass.
		/// </summary>
		private struct BtnInfo
		{
			public UISpriteButtonCtrl btnCtrl;
			
			public SliderState sliderState;
			/// <summary>
			/// Finger position minus knob position at the moment of the press, so the knob keeps
			/// its grip point instead of jumping its origin under the finger.
			/// </summary>
			public UnityEngine.Vector2 sliderTouchOfs;
			/// <summary>
			/// Knob position for the level current at the press; it moves along with each level
			/// change during a drag.
			/// </summary>
			public UnityEngine.Vector2 sliderOrgPos;
			public UnityEngine.Vector2 sliderPrevPos;
			public int sliderMoveDir;
			public int sliderCount;
		};

		/// <summary>
		/// Values index g_iconInfoList and g_iconMarginRatio in the same order.
		/// </summary>
		public enum ICO_ID
		{
			HEIGHT_MIN,		// 身長最小.
			HEIGHT_MAX,		// 身長最大.

			BUILD_MIN,		// 肥満度最小.
			BUILD_MAX,		// 肥満度最大.

			NUM,
		};

		private struct IconInfo
		{
			public UISpriteCtrl icoCtrl;
		};

		/// <summary>
		/// Names here are what Init and IsFocusOnButton pass to SearchControlByName to find each
		/// control.
		/// </summary>
		private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]
		{
			new UISpriteButtonBuildInfo("BtnBHe", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero,
				"avatar_edit_parts_01", "avatar_edit_bar_02", "avatar_edit_bar_02", "avatar_edit_bar_02",
				"avatar_edit/button/avatar_edit_01.uss", ""),
			new UISpriteButtonBuildInfo("BtnBBu", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero,
				"avatar_edit_parts_01", "avatar_edit_bar_02", "avatar_edit_bar_02", "avatar_edit_bar_02",
				"avatar_edit/button/avatar_edit_01.uss", "BtnFSHe"),
			new UISpriteButtonBuildInfo("BtnBHB", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero,
				"avatar_edit_parts_01", "avatar_edit_bar_01", "avatar_edit_bar_01", "avatar_edit_bar_01",
				"avatar_edit/button/avatar_edit_01.uss", "BtnFSHe"),
			new UISpriteButtonBuildInfo("BtnBBB", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero,
				"avatar_edit_parts_01", "avatar_edit_bar_01", "avatar_edit_bar_01", "avatar_edit_bar_01",
				"avatar_edit/button/avatar_edit_01.uss", "BtnFSHe"),
		};

		private static UISpriteBuildInfo[] g_iconInfoList = new UISpriteBuildInfo[]
		{
			new UISpriteBuildInfo("IcoBHMin", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero,
				"avatar_edit_bar_04", "avatar_edit/button/avatar_edit_01.uss", ""),
			new UISpriteBuildInfo("IcoBHMax", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero,
				"avatar_edit_bar_06", "avatar_edit/button/avatar_edit_01.uss", "IcoBHMin"),
			new UISpriteBuildInfo("IcoBBMin", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero,
				"avatar_edit_bar_03", "avatar_edit/button/avatar_edit_01.uss", "IcoBHMin"),
			new UISpriteBuildInfo("IcoBBMax", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero,
				"avatar_edit_bar_05", "avatar_edit/button/avatar_edit_01.uss", "IcoBHMin"),
		};

		/// <summary>
		/// Levels run from 0 to 127, so each track is divided into 127 equal steps between its min
		/// and max positions.
		/// </summary>
		public const int HEIGHT_LEVEL_NUM = 128;
		public const int BUILD_LEVEL_NUM = 128;

		/// <summary>
		/// The level knobs get a depth that differs from the bases and icons, which share -16.02.
		/// </summary>
		private const float LEVEL_BTN_POS_Z = -16.04f;
		private const float BASE_BTN_POS_Z = -16.02f;
		private const float ICON_POS_Z = -16.02f;

		private const float LEVEL_BTN_RES_SIZE_X = 64.0f;
		private const float LEVEL_BTN_RES_SIZE_Y = 32.0f;
		private const float LEVEL_BTN_DISP_SIZE_X = 64.0f;
		private const float LEVEL_BTN_DISP_SIZE_Y = 32.0f;

		private const float BASE_BTN_RES_SIZE_X = 64.0f;
		private const float BASE_BTN_RES_SIZE_Y = 256.0f;
		private const float BASE_BTN_DISP_SIZE_X = 64.0f;
		private const float BASE_BTN_DISP_SIZE_Y = 256.0f;
		/// <summary>
		/// A base may be at most 40% of the height left between the navigation bar and the
		/// selection bar.
		/// </summary>
		private const float BASE_BTN_DISP_RATIO_MAX_Y = 0.4f;

		private const float ICON_RES_SIZE_X = 64.0f;
		private const float ICON_RES_SIZE_Y = 64.0f;
		private const float ICON_DISP_SIZE_X = 64.0f;
		private const float ICON_DISP_SIZE_Y = 64.0f;

		/// <summary>
		/// Ratios are multiples of the knob's own display size, measured from the screen's
		/// horizontal centre and from y = 0. Min sits 4 knob heights below and max 4 above, so with
		/// a 32-high knob the track runs from y -128 to y +128. The x ratio is the same for min and
		/// max, so each track is vertical.
		/// </summary>
		private static UnityEngine.Vector2 g_heightButtonMinMarginRatio = new UnityEngine.Vector2(-2.0f, -4.0f);
		private static UnityEngine.Vector2 g_heightButtonMaxMarginRatio = new UnityEngine.Vector2(-2.0f, 4.0f);
		private static UnityEngine.Vector2 g_buildButtonMinMarginRatio = new UnityEngine.Vector2(-0.875f, -4.0f);
		private static UnityEngine.Vector2 g_buildButtonMaxMarginRatio = new UnityEngine.Vector2(-0.875f, 4.0f);
		/// <summary>
		/// Picked by button index minus HEIGHT_BASE. The x ratios match the slider columns, and y 0
		/// centres each base on its track.
		/// </summary>
		private static UnityEngine.Vector2[] g_baseButtonMarginRatio = new UnityEngine.Vector2[]
		{
			new UnityEngine.Vector2(-2.0f, 0.0f),
			new UnityEngine.Vector2(-0.875f, 0.0f),
		};
		/// <summary>
		/// Min and max icons sit 2.75 icon heights below and above centre, in the same two columns
		/// as the sliders.
		/// </summary>
		private static UnityEngine.Vector2[] g_iconMarginRatio = new UnityEngine.Vector2[]
		{
			new UnityEngine.Vector2(-2.0f, -2.75f),
			new UnityEngine.Vector2(-2.0f, 2.75f),
			new UnityEngine.Vector2(-0.875f, -2.75f),
			new UnityEngine.Vector2(-0.875f, 2.75f),
		};

		/// <summary>
		/// Kept within 0 to 127 by SetHeightLevel and SetBuildLevel.
		/// </summary>
		private int heightLevel_;
		private int buildLevel_;

		private BtnInfo[] btnInfoes_;
		private IconInfo[] iconInfoes_;

		/// <summary>
		/// Call once per frame after Init. The buttons go first, and the icon layout does not
		/// depend on drag state.
		/// </summary>
		public void Update()
		{
			SetupButtonDisp();
			SetupIconDisp();
		}

		/// <summary>
		/// Null controls are skipped. SetupButtonDisp and SetupIconDisp set every control enabled
		/// each frame, so a false passed here lasts only until the next Update.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			for(int i=0; i<(int)BTN_ID.NUM; i++)
			{
				UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				if(btnCtrl != null)
				{
					btnCtrl.SetEnable(isUIEnable);
				}
			}
			
			for(int i=0; i<(int)ICO_ID.NUM; i++)
			{
				UISpriteCtrl icoCtrl = iconInfoes_[i].icoCtrl;
				if(icoCtrl != null)
				{
					icoCtrl.SetEnable(isUIEnable);
				}
			}
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// isDisp_ is kept so each Update keeps the same visibility. isImmediately is passed on
		/// only here, because Update calls the one-argument SetDisp.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			for(int i=0; i<(int)BTN_ID.NUM; i++)
			{
				UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				if(btnCtrl != null)
				{
					btnCtrl.SetDisp(isDisp_, isImmediately);
				}
			}
			
			for(int i=0; i<(int)ICO_ID.NUM; i++)
			{
				UISpriteCtrl icoCtrl = iconInfoes_[i].icoCtrl;
				if(icoCtrl != null)
				{
					icoCtrl.SetDisp(isDisp_, isImmediately);
				}
			}
		}

		/// <summary>
		/// SetupButtonDisp and SetupIconDisp use the controls found here without a null check, so
		/// every name in both lists must resolve to a control.
		/// </summary>
		public void Init()
		{
			UIMng.GetInstance().AddSpriteButtonList(g_infoList);
			UIMng.GetInstance().AddSpriteList(g_iconInfoList);

			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for(int i=0; i<(int)BTN_ID.NUM; i++)
			{
				btnInfoes_[i] = new BtnInfo();

				UISpriteButtonCtrl btnCtrl =
					(UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				if(btnCtrl != null)
				{
					btnInfoes_[i].btnCtrl = btnCtrl;
					btnCtrl.GetSprite().SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);
				}
			}
			
			iconInfoes_ = new IconInfo[(int)ICO_ID.NUM];
			for(int i=0; i<(int)ICO_ID.NUM; i++)
			{
				iconInfoes_[i] = new IconInfo();
				
				UISpriteCtrl icoCtrl =
					(UISpriteCtrl)UIMng.GetInstance().SearchControlByName(g_iconInfoList[i].name_);
				if(icoCtrl != null)
				{
					iconInfoes_[i].icoCtrl = icoCtrl;
					icoCtrl.GetSprite().SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);
				}
			}

			isDisp_ = false;
			isOperate_ = false;

			heightLevel_ = 0;
			buildLevel_ = 0;
			
			// Lays the controls out at once so they are placed correctly before the first Update.
			SetupButtonDisp();
			SetupIconDisp();
		}

		/// <summary>
		/// Removes the two lists in the reverse of the order Init added them.
		/// </summary>
		public void Term()
		{
			if(iconInfoes_ != null)
			{
				iconInfoes_ = null;
			}
			if(btnInfoes_ != null)
			{
				btnInfoes_ = null;
			}

			UIMng.GetInstance().DeleteSpriteList(g_iconInfoList);
			UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
		}

		/// <summary>
		/// Clamps to the valid range: 200 becomes 127 and -5 becomes 0.
		/// </summary>
		public void SetHeightLevel(int level)
		{
			if(level < 0)
			{
				level = 0;
			}
			else if(level >= HEIGHT_LEVEL_NUM)
			{
				level = HEIGHT_LEVEL_NUM - 1;
			}
			heightLevel_ = level;
		}

		public int GetHeightLevel()
		{
			return heightLevel_;
		}

		/// <summary>
		/// Clamps the same way as SetHeightLevel, using BUILD_LEVEL_NUM.
		/// </summary>
		public void SetBuildLevel(int level)
		{
			if(level < 0)
			{
				level = 0;
			}
			else if(level >= BUILD_LEVEL_NUM)
			{
				level = BUILD_LEVEL_NUM - 1;
			}
			buildLevel_ = level;
		}

		public int GetBuildLevel()
		{
			return buildLevel_;
		}

		private void SetupButtonDisp()
		{
			UnityEngine.Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			
			UnityEngine.Vector2 touchPoint = UnityEngine.Vector2.zero;
			// When input is off the touch point stays at zero. A slider can then still be
			// Dragging, but its offset comes from the world position of screen point zero.
			if(isOperate_)
			{
				touchPoint = solritor.Pad.GetTouchPoint();
			}
			UnityEngine.Vector2 touchPointWorld = GameConst.GetWorldPosByScreenPos(touchPoint);
			
			for(int i=0; i<(int)BTN_ID.NUM; i++)
			{
				BtnInfo btnInfo = btnInfoes_[i];
				UISpriteButtonCtrl btnCtrl = btnInfo.btnCtrl;
				
				UnityEngine.Vector2 sliderMoveOfs = UnityEngine.Vector2.zero;
				// Only the two level knobs have drag state; the bases are simply placed below.
				if(i == (int)BTN_ID.HEIGHT || i == (int)BTN_ID.BUILD)	// スライダ?
				{
					switch(btnInfo.sliderState)
					{
					case SliderState.Idle:
						// A press is seen as this button becoming the UI focus. It records the
						// knob's level position and the finger's offset from it.
						if(IsFocusOnButton((BTN_ID)i))						// ボタン押下.
						{
							if(i == (int)BTN_ID.HEIGHT)
							{
								btnInfo.sliderOrgPos = GetHeightLevelButtonDispPos(heightLevel_);
							}
							else
							{
								btnInfo.sliderOrgPos = GetBuildLevelButtonDispPos(buildLevel_);
							}
							btnInfo.sliderTouchOfs = touchPointWorld - btnInfo.sliderOrgPos;
							btnInfo.sliderPrevPos = btnInfo.sliderOrgPos;
							btnInfo.sliderMoveDir = 0;
							btnInfo.sliderCount = 0;
							btnInfo.sliderState = SliderState.Dragging;
						}
						break;
					case SliderState.Dragging:
						// スライダ移動量.
						sliderMoveOfs = touchPointWorld - btnInfo.sliderTouchOfs - btnInfo.sliderOrgPos;
						
						// ボタンの移動量を考慮した、ボタンの仮定の座標.
						UnityEngine.Vector2 sliderCurPos = btnInfo.sliderOrgPos + sliderMoveOfs;
						
						// スライダの座標制限.
						UnityEngine.Vector2 sliderRepPos;
						UnityEngine.Vector2 sliderMinPos;
						UnityEngine.Vector2 sliderMaxPos;
						if(i == (int)BTN_ID.HEIGHT)
						{
							sliderMinPos = GetHeightMinButtonDispPos();
							sliderMaxPos = GetHeightMaxButtonDispPos();
						}
						else
						{
							sliderMinPos = GetBuildMinButtonDispPos();
							sliderMaxPos = GetBuildMaxButtonDispPos();
						}
						// sliderRepPos is the overshoot past the min or max position. Taking it
						// off pins the knob to the track, and because min.x equals max.x, any
						// sideways drag is cancelled fully.
						sliderRepPos = UnityEngine.Vector2.zero;
						if(sliderCurPos.x < sliderMinPos.x)
						{
							sliderRepPos.x = sliderCurPos.x - sliderMinPos.x;
						}
						else if(sliderCurPos.x > sliderMaxPos.x)
						{
							sliderRepPos.x = sliderCurPos.x - sliderMaxPos.x;
						}
						if(sliderCurPos.y < sliderMinPos.y)
						{
							sliderRepPos.y = sliderCurPos.y - sliderMinPos.y;
						}
						else if(sliderCurPos.y > sliderMaxPos.y)
						{
							sliderRepPos.y = sliderCurPos.y - sliderMaxPos.y;
						}
						if(sliderRepPos.x != 0.0f)
						{
							sliderMoveOfs.x -= sliderRepPos.x;
						}
						if(sliderRepPos.y != 0.0f)
						{
							sliderMoveOfs.y -= sliderRepPos.y;
						}
						
						// スライダレベル操作.
						int sliderOldLevel;
						int sliderNewLevel;
						UnityEngine.Vector2 sliderTopPos;
						UnityEngine.Vector2 sliderBtmPos;
						UnityEngine.Vector2 sliderOldPos;
						UnityEngine.Vector2 sliderNewPos;
						UnityEngine.Vector2 sliderOfsPos;
						if(i == (int)BTN_ID.HEIGHT)
						{
							sliderOldLevel = 0;
							sliderTopPos = GetHeightMinButtonDispPos();
							sliderBtmPos = GetHeightMaxButtonDispPos();
							// y is one level step, and adding half a step rounds to the nearest
							// level. On a track from -128 to 128 the step is 256/127, about 2.016.
							// A knob at y -127.0 gives (1+1.008)*127/256, about 0.996, so level 0.
							// At y -126.9 it gives about 1.046, so level 1. The sum is never
							// negative after clamping, so the int cast acts as a floor, and at the
							// max it gives 127.5, so level 127.
							float y = (sliderBtmPos.y - sliderTopPos.y) / (float)(HEIGHT_LEVEL_NUM - 1);
							sliderOldLevel =
								(int)((btnInfo.sliderOrgPos.y + sliderMoveOfs.y - sliderTopPos.y + y/2.0f)
								* (float)(HEIGHT_LEVEL_NUM - 1) / (sliderBtmPos.y - sliderTopPos.y));
							
							sliderNewLevel = GetHeightLevel();
							// When the level changes, the origin moves by the position difference
							// between the two levels and the offset shrinks by the same amount.
							// The knob, drawn at the level position plus the offset, then stays
							// under the finger, and next frame's offset is measured from the new
							// level.
							if(sliderOldLevel != sliderNewLevel)
							{
								SetHeightLevel(sliderOldLevel);
								sliderOldPos = GetHeightLevelButtonDispPos(sliderNewLevel);
								sliderNewPos = GetHeightLevelButtonDispPos(sliderOldLevel);
								sliderOfsPos = sliderNewPos - sliderOldPos;
								btnInfo.sliderOrgPos += sliderOfsPos;
								sliderMoveOfs -= sliderOfsPos;
							}
						}
						else
						{
							sliderOldLevel = 0;
							sliderTopPos = GetBuildMinButtonDispPos();
							sliderBtmPos = GetBuildMaxButtonDispPos();
							float y = (sliderBtmPos.y - sliderTopPos.y) / (float)(BUILD_LEVEL_NUM - 1);
							sliderOldLevel =
								(int)((btnInfo.sliderOrgPos.y + sliderMoveOfs.y - sliderTopPos.y + y/2.0f)
								* (float)(BUILD_LEVEL_NUM - 1) / (sliderBtmPos.y - sliderTopPos.y));
							
							sliderNewLevel = GetBuildLevel();
							if(sliderOldLevel != sliderNewLevel)
							{
								SetBuildLevel(sliderOldLevel);
								sliderOldPos = GetBuildLevelButtonDispPos(sliderNewLevel);
								sliderNewPos = GetBuildLevelButtonDispPos(sliderOldLevel);
								sliderOfsPos = sliderNewPos - sliderOldPos;
								btnInfo.sliderOrgPos += sliderOfsPos;
								sliderMoveOfs -= sliderOfsPos;
							}
						}
						
						// Losing focus ends the drag. The offset is zeroed so the knob snaps to
						// its level position this frame.
						if(!IsFocusOnButton((BTN_ID)i))						// ボタン離す.
						{
							SoundManager.Play("KET01", null, 0.0f);
							
							sliderMoveOfs = UnityEngine.Vector2.zero;
							
							btnInfo.sliderState = SliderState.Idle;
						}
						break;
					}
				}
				
				// Every control is set enabled each frame; visibility and input follow isDisp_ and
				// isOperate_.
				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(isDisp_);
				btnCtrl.SetInput(isOperate_);
				
				UnityEngine.Vector3 pos = UnityEngine.Vector3.zero;
				UnityEngine.Vector2 dispSize = GetButtonSuitableDispSize((BTN_ID)i);
				UnityEngine.Vector3 dispScale = GetButtonSuitableDispScale((BTN_ID)i);
				if(i == (int)BTN_ID.HEIGHT || i == (int)BTN_ID.BUILD)
				{
					UnityEngine.Vector2 dispPos;
					if(i == (int)BTN_ID.HEIGHT)
					{
						dispPos = GetHeightLevelButtonDispPos(heightLevel_);
					}
					else
					{
						dispPos = GetBuildLevelButtonDispPos(buildLevel_);
					}
					// The knob is drawn at its level position plus the live drag offset, which is
					// zero when Idle.
					pos.x = dispPos.x + sliderMoveOfs.x;
					pos.y = dispPos.y + sliderMoveOfs.y;
					pos.z = LEVEL_BTN_POS_Z;
					
					btnInfo.sliderPrevPos = dispPos + sliderMoveOfs;
				}
				else if(i == (int)BTN_ID.HEIGHT_BASE || i == (int)BTN_ID.BUILD_BASE)
				{
					// Bases are centred on their slider columns at y 0.
					UnityEngine.Vector2 marginRatio = g_baseButtonMarginRatio[i - (int)BTN_ID.HEIGHT_BASE];
					pos.x = resolution.x / resolutionRatio * 0.5f
							+ dispSize.x * marginRatio.x;
					pos.y = 0.0f
							+ dispSize.y * marginRatio.y;
					pos.z = BASE_BTN_POS_Z;
				}
				
				btnCtrl.SetPos(pos);
				btnCtrl.SetScale(dispScale);
				
				// 選択確定?
				if(btnCtrl.IsDecide())
				{
					btnCtrl.Reset();
				}
				
				// Stores the edited copy back so the drag state carries over to the next frame.
				btnInfoes_[i] = btnInfo;
			}
		}

		/// <summary>
		/// No null check on icoCtrl, so every icon name must have resolved in Init.
		/// </summary>
		private void SetupIconDisp()
		{
			for(int i=0; i<(int)ICO_ID.NUM; i++)
			{
				IconInfo icoInfo = iconInfoes_[i];
				UISpriteCtrl icoCtrl = icoInfo.icoCtrl;
				
				UnityEngine.Vector3 dispPos = GetIconSuitableDispPos((ICO_ID)i);
				UnityEngine.Vector3 dispScale = GetIconSuitableDispScale();
				
				icoCtrl.SetEnable(true);
				icoCtrl.SetDisp(isDisp_);

				icoCtrl.SetPos(dispPos);
				icoCtrl.SetScale(dispScale);
			}
		}
		
		/// <summary>
		/// Returns false when nothing has focus, else compares the focused control with the one
		/// found by this button's name.
		/// </summary>
		private bool IsFocusOnButton(BTN_ID id)
		{
			solritor.Debug.Assert((int)id >= 0 && (int)id < (int)BTN_ID.NUM);
			
			UICtrl focusCtrl = UIMng.GetInstance().GetFocusControl();
			if(focusCtrl == null)
			{
				return false;
			}
			
			UICtrl ctrl = UIMng.GetInstance().SearchControlByName(g_infoList[(int)id].name_);
			
			if(focusCtrl == ctrl)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The design size is divided by resolutionRatio and multiplied by dpiRatio, then capped.
		/// Say the usable height is 800: a base is capped at 320 and a knob at 800*0.4*32/256 = 40.
		/// If dpiRatio/resolutionRatio is 1.5, a base would be 96x384 and shrinks to 80x320, and a
		/// knob would be 96x48 and shrinks to 80x40. Both get the same factor because the caps keep
		/// the 32:256 proportion.
		/// </summary>
		private UnityEngine.Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			UnityEngine.Vector2 orgDispSize;
			UnityEngine.Vector2 dispSize;
			
			UnityEngine.Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			
			if((int)id >= (int)BTN_ID.LEVEL_TOP && (int)id <= (int)BTN_ID.LEVEL_BTM)
			{
				orgDispSize.x = LEVEL_BTN_DISP_SIZE_X;
				orgDispSize.y = LEVEL_BTN_DISP_SIZE_Y;
			}
			else if((int)id >= (int)BTN_ID.BASE_TOP && (int)id <= (int)BTN_ID.BASE_BTM)
			{
				orgDispSize.x = BASE_BTN_DISP_SIZE_X;
				orgDispSize.y = BASE_BTN_DISP_SIZE_Y;
			}
			else
			{
				orgDispSize = UnityEngine.Vector2.zero;
			}
			dispSize.x = orgDispSize.x / resolutionRatio * dpiRatio;
			dispSize.y = orgDispSize.y / resolutionRatio * dpiRatio;
			
			UnityEngine.Vector2 navigateBarSize = HomeNaviBar.GetSuitableDispSize();
			UnityEngine.Vector2 selectBarSize = AvatarEditMenu.GetBarSuitableDispSize();
			float dispH = resolution.y / resolutionRatio - (navigateBarSize.y + selectBarSize.y);
			float dispMaxH;	// 身長, 肥満度スライダ共通.
			if((int)id >= (int)BTN_ID.LEVEL_TOP && (int)id <= (int)BTN_ID.LEVEL_BTM)
			{
				dispMaxH = dispH * BASE_BTN_DISP_RATIO_MAX_Y * LEVEL_BTN_DISP_SIZE_Y / BASE_BTN_DISP_SIZE_Y;
			}
			else if((int)id >= (int)BTN_ID.BASE_TOP && (int)id <= (int)BTN_ID.BASE_BTM)
			{
				dispMaxH = dispH * BASE_BTN_DISP_RATIO_MAX_Y;
			}
			else
			{
				dispMaxH = 0.0f;
			}
			// Shrinking keeps the aspect ratio by scaling the width by the same factor as the
			// height.
			if(dispSize.y > dispMaxH)
			{
				dispSize.x *= dispMaxH / dispSize.y;
				dispSize.y = dispMaxH;
			}
			return dispSize;
		}

		/// <summary>
		/// The scale is the capped display size over the design size. Both axes share one factor,
		/// since width and height were scaled together.
		/// </summary>
		private UnityEngine.Vector3 GetButtonSuitableDispScale(BTN_ID id)
		{
			UnityEngine.Vector3 dispScale;
			
			UnityEngine.Vector2 dispSize = GetButtonSuitableDispSize(id);
			
			if((int)id >= (int)BTN_ID.LEVEL_TOP && (int)id <= (int)BTN_ID.LEVEL_BTM)
			{
				dispScale.x = dispSize.x / LEVEL_BTN_DISP_SIZE_X;
				dispScale.y = dispSize.y / LEVEL_BTN_DISP_SIZE_Y;
			}
			else if((int)id >= (int)BTN_ID.BASE_TOP && (int)id <= (int)BTN_ID.BASE_BTM)
			{
				dispScale.x = dispSize.x / BASE_BTN_DISP_SIZE_X;
				dispScale.y = dispSize.y / BASE_BTN_DISP_SIZE_Y;
			}
			else
			{
				dispScale.x = 0.0f;
				dispScale.y = 0.0f;
			}
			dispScale.z = 1.0f;
			return dispScale;
		}

		private UnityEngine.Vector3 GetIconSuitableDispPos(ICO_ID id)
		{
			UnityEngine.Vector3 dispPos;
			
			// Icon positions use the icon's own size, so they follow the base cap.
			UnityEngine.Vector2 dispSize = GetIconSuitableDispSize();
			
			UnityEngine.Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			UnityEngine.Vector2 marginRatio = g_iconMarginRatio[(int)id];
			dispPos.x = resolution.x / resolutionRatio * 0.5f
						+ dispSize.x * marginRatio.x;
			dispPos.y = 0.0f
						+ dispSize.y * marginRatio.y;
			dispPos.z = ICON_POS_Z;
			return dispPos;
		}

		/// <summary>
		/// Icons scale with the height-slider base: a base 320 high gives 64*320/256 = 80 per side.
		/// </summary>
		private UnityEngine.Vector2 GetIconSuitableDispSize()
		{
			UnityEngine.Vector2 dispSize;
			
			UnityEngine.Vector2 btnDispSize = GetButtonSuitableDispSize(BTN_ID.HEIGHT_BASE);
			
			dispSize.x = ICON_DISP_SIZE_X * btnDispSize.y / BASE_BTN_DISP_SIZE_Y;
			dispSize.y = ICON_DISP_SIZE_Y * btnDispSize.y / BASE_BTN_DISP_SIZE_Y;
			
			return dispSize;
		}

		/// <summary>
		/// The scale is the icon size over its 64-unit design size, for example 80/64 = 1.25.
		/// </summary>
		private UnityEngine.Vector3 GetIconSuitableDispScale()
		{
			UnityEngine.Vector3 dispScale;
			
			UnityEngine.Vector2 dispSize = GetIconSuitableDispSize();
			
			dispScale.x = dispSize.x / ICON_DISP_SIZE_X;
			dispScale.y = dispSize.y / ICON_DISP_SIZE_Y;
			dispScale.z = 1.0f;
			
			return dispScale;
		}
		
		private UnityEngine.Vector2 GetHeightMinButtonDispPos()
		{
			return GetLevelMinMaxButtonDispPos(false, false);
		}

		private UnityEngine.Vector2 GetHeightMaxButtonDispPos()
		{
			return GetLevelMinMaxButtonDispPos(false, true);
		}

		private UnityEngine.Vector2 GetBuildMinButtonDispPos()
		{
			return GetLevelMinMaxButtonDispPos(true, false);
		}

		private UnityEngine.Vector2 GetBuildMaxButtonDispPos()
		{
			return GetLevelMinMaxButtonDispPos(true, true);
		}
		
		/// <summary>
		/// Both ends of a track are built from the knob's display size, so track length changes
		/// with DPI and with the height cap.
		/// </summary>
		private UnityEngine.Vector2 GetLevelMinMaxButtonDispPos(bool isBuild, bool isMax)
		{
			UnityEngine.Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			
			UnityEngine.Vector2 marginRatio;
			UnityEngine.Vector2 btnDispSize;
			if(isBuild)
			{
				if(isMax)
				{
					marginRatio = g_buildButtonMaxMarginRatio;
				}
				else
				{
					marginRatio = g_buildButtonMinMarginRatio;
				}
				btnDispSize = GetButtonSuitableDispSize(BTN_ID.BUILD);
			}
			else
			{
				if(isMax)
				{
					marginRatio = g_heightButtonMaxMarginRatio;
				}
				else
				{
					marginRatio = g_heightButtonMinMarginRatio;
				}
				btnDispSize = GetButtonSuitableDispSize(BTN_ID.HEIGHT);
			}

			UnityEngine.Vector2 pos;
			pos.x = resolution.x / resolutionRatio * 0.5f
					+ btnDispSize.x * marginRatio.x;
			pos.y = 0.0f
					+ btnDispSize.y * marginRatio.y;
			
			return pos;
		}

		/// <summary>
		/// Linear between the end positions: level 0 gives min, 127 gives max, and 64 gives min
		/// plus 64/127 of the span. Out-of-range levels are clamped first.
		/// </summary>
		private UnityEngine.Vector2 GetHeightLevelButtonDispPos(int level)
		{
			if(level < 0)
			{
				level = 0;
			}
			else if(level >= HEIGHT_LEVEL_NUM)
			{
				level = HEIGHT_LEVEL_NUM - 1;
			}
			UnityEngine.Vector2 pos;
			
			UnityEngine.Vector2 minPos = GetHeightMinButtonDispPos();
			UnityEngine.Vector2 maxPos = GetHeightMaxButtonDispPos();
			
			pos = minPos;
			pos = minPos + (maxPos - minPos) * (float)level / (float)(HEIGHT_LEVEL_NUM - 1);
			
			return pos;
		}

		/// <summary>
		/// Same mapping as GetHeightLevelButtonDispPos, using the build track ends and
		/// BUILD_LEVEL_NUM.
		/// </summary>
		private UnityEngine.Vector2 GetBuildLevelButtonDispPos(int level)
		{
			if(level < 0)
			{
				level = 0;
			}
			else if(level >= BUILD_LEVEL_NUM)
			{
				level = BUILD_LEVEL_NUM - 1;
			}
			UnityEngine.Vector2 pos;
			
			UnityEngine.Vector2 minPos = GetBuildMinButtonDispPos();
			UnityEngine.Vector2 maxPos = GetBuildMaxButtonDispPos();
			
			pos = minPos;
			pos = minPos + (maxPos - minPos) * (float)level / (float)(BUILD_LEVEL_NUM - 1);
			
			return pos;
		}

		/// <summary>
		/// Each level knob is either Idle or Dragging; Num is not used in this class.
		/// </summary>
		private enum SliderState
		{
			Idle,
			Dragging,

			Num,
		};
	}
}
