/*
 * Builds and drives the face-editing panel of the avatar editor. The panel has eight
 * part-selection buttons, eight color buttons, eight transform buttons, two page buttons and a
 * page-counter message. Init registers the button and message lists with UIMng, looks the controls
 * up by name into btnInfoes_, and creates the preview parts. ChangeMode then picks a row of
 * g_modeInfoList, computes the page count and rebuilds the parts, and SetPage points the select
 * buttons' parts at the choices for that page. Update reapplies visibility, input, layout,
 * animation and tint on every call from the shared state (mode_, page_, pageNum_, dispElemNum_,
 * cursorSelectNo_ and the base class flags).
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
	//==============================================
	// クラス定義
	//==============================================
	public class AvatarEditFace : AvatarEditPartsBase
	{
		//-----
		// 定数
		//-----
		private const float BTN_POS_Z = -16.02f;
		/// <summary>
		/// Z depths step by 0.02 from the button (BTN_POS_Z) through the back, middle and front
		/// part layers to the message, so each layer keeps its own depth; PARTS_B, PARTS_M and
		/// PARTS_F are used for part slots 0, 1 and 2 in SetupButtonDisp.
		/// </summary>
		private const float PARTS_B_POS_Z = -16.04f;
		private const float PARTS_M_POS_Z = -16.06f;
		private const float PARTS_F_POS_Z = -16.08f;
		private const float MSG_POS_Z = -16.1f;

		/// <summary>
		/// Resource and display sizes are equal for every button group, so
		/// GetButtonSuitableDispScale yields the displayed size divided by 64 (or 44). The COLOR,
		/// TRS and PAGE height caps in GetButtonSuitableDispSize become 44/64 of the select cap.
		/// </summary>
		private const float SELECT_BTN_RES_SIZE_X = 64.0f;
		private const float SELECT_BTN_RES_SIZE_Y = 64.0f;
		private const float SELECT_BTN_DISP_SIZE_X = 64.0f;
		private const float SELECT_BTN_DISP_SIZE_Y = 64.0f;
		private const float SELECT_BTN_DISP_RATIO_MAX_Y = 0.1f;  // 表示エリア総高に対するボタンの最大比率.

		private const float COLOR_BTN_RES_SIZE_X = 64.0f;
		private const float COLOR_BTN_RES_SIZE_Y = 44.0f;
		private const float COLOR_BTN_DISP_SIZE_X = 64.0f;
		private const float COLOR_BTN_DISP_SIZE_Y = 44.0f;
		private const float TRS_BTN_RES_SIZE_X = 64.0f;
		private const float TRS_BTN_RES_SIZE_Y = 44.0f;
		private const float TRS_BTN_DISP_SIZE_X = 64.0f;
		private const float TRS_BTN_DISP_SIZE_Y = 44.0f;
		private const float PAGE_BTN_RES_SIZE_X = 44.0f;
		private const float PAGE_BTN_RES_SIZE_Y = 44.0f;
		private const float PAGE_BTN_DISP_SIZE_X = 44.0f;
		private const float PAGE_BTN_DISP_SIZE_Y = 44.0f;
		private const float MSG_DISP_SIZE_Y = 32.0f;
		private const float MSG_RES_SIZE_Y = 36.0f;

		/// <summary>
		/// Passed to SetPosZIntervalPerPriority on each found button sprite in Init; at -0.002 it
		/// is a tenth of the 0.02 gap between the layer depths above.
		/// </summary>
		private const float BTN_INTV_PER_PRIO = -0.002f;

		/// <summary>
		/// Slots per select button in partses: slot 0 is the base part for the mode, and slots 1
		/// and 2 are filled only in HAIR mode (faceline, then front hair).
		/// </summary>
		private const int PARTS_MAX = 3;
		/// <summary>
		/// Image index that SetPage gives the HAIR faceline layer (slot 1), so that layer stays the
		/// same on every page while the hair layers follow the choice number.
		/// </summary>
		private const int PARTS_HAIR_FACELINE_ANIM_INDEX = 0;

		//-----
		// 列挙
		//-----
		public enum MODE // 要素6
		{
			/// <summary>
			/// Values index g_modeInfoList, so the order here must match that table's rows.
			/// </summary>
			FACE = 0,
			HAIR,
			EYEBROW,
			EYE,
			NOSE,
			MOUTH,

			NUM
		} // モード.

		private enum LAY_TYPE
		{
			ARR_2x4 = 0, // 2x4配列.
			NUM
		} // レイアウト種別.

		private enum TRS_FLAG
		{
			/// <summary>
			/// Bits combined into MODE_INFO.trsFlags. SetupButtonDisp tests only Y, SCALE, ROTATE
			/// and WIDTH, each gating one NEXT/PREV button pair, while X and FLIP select no button
			/// in this class.
			/// </summary>
			Y = 1 << 0,
			SCALE = 1 << 1,
			ROTATE = 1 << 2,
			WIDTH = 1 << 3,
			X = 1 << 4,
			FLIP = 1 << 5,
		} // トランス入力フラグ.

		public enum BTN_ID // 要素26
		{
			/// <summary>
			/// Each value is also the index into g_infoList and btnInfoes_, so entries there must
			/// stay in this order; Init looks up control names by the same index.
			/// </summary>
			SELECT_00 = 0,
			SELECT_01,
			SELECT_02,
			SELECT_03,
			SELECT_04,
			SELECT_05,
			SELECT_06,
			SELECT_07,
			COLOR_00,
			COLOR_01,
			COLOR_02,
			COLOR_03,
			COLOR_04,
			COLOR_05,
			COLOR_06,
			COLOR_07,
			TRS_Y_NEXT,
			TRS_Y_PREV,
			TRS_SCALE_NEXT,
			TRS_SCALE_PREV,
			TRS_ROTATE_PREV,
			TRS_ROTATE_NEXT,
			TRS_WIDTH_PREV,
			TRS_WIDTH_NEXT,
			PAGE_PREV,
			PAGE_NEXT,

			NUM,

			/// <summary>
			/// Range aliases come after NUM so they do not change NUM. Each group's TOP..BTM range
			/// is what the range checks in this class test, e.g. COLOR spans 8..15 and PAGE spans
			/// 24..25.
			/// </summary>
			SELECT_TOP = SELECT_00,
			SELECT_BTM = BTN_ID.SELECT_07,
			SELECT_NUM = BTN_ID.SELECT_07 + 1 - SELECT_00, // ボタン8

			COLOR_TOP = COLOR_00,
			COLOR_BTM = BTN_ID.COLOR_07,
			COLOR_NUM = BTN_ID.COLOR_07 + 1 - COLOR_00, // ボタン8

			TRS_TOP = TRS_Y_NEXT,
			TRS_BTM = BTN_ID.TRS_WIDTH_NEXT,
			TRS_NUM = BTN_ID.TRS_WIDTH_NEXT + 1 - TRS_Y_NEXT, // ボタン8

			PAGE_TOP = PAGE_PREV,
			PAGE_BTM = PAGE_NEXT,
			PAGE_NUM = PAGE_NEXT + 1 - PAGE_PREV, // ボタン2
			PART_1 = SELECT_00, PART_8 = SELECT_07, COLOR_1 = COLOR_00, COLOR_8 = COLOR_07,	// AvatarEditScene での呼び名
		}// ボタンのID.

		//-----
		// 構造体
		//-----
		private struct MODE_INFO
		{
			/// <summary>
			/// Pages are (elemNum + 7) / 8, and SetPage shows elemNum - 8 * page select buttons,
			/// capped at 8.
			/// </summary>
			public int elemNum; // 要素数.

			public int animSetTop; // アニメー連番先頭番号.
			/// <summary>
			/// Color buttons 0..colorNum-1 are shown; 0 hides the whole color group for the mode.
			/// </summary>
			public int colorNum; // 色数.

			public LAY_TYPE layoutType; // レイアウト種別.

			public uint trsFlags; // トランス入力フラグ.

			public string resBaseName; // リソースベース名称.

			/// @brief	コンストラクタ.
			/// @param[in]	_elemNum	選択肢総数.
			/// @param[in]	_animSetTop	AnimationSetの基点番号.
			/// @param[in]	_colorNum	カラー総数.(0ならカラーを実行しない)
			/// @param[in]	_layoutType	レイアウト種別.
			/// @param[in]	_trsFlags	Y:Y操作入力,SCALE:スケール操作入力,ROTATE:回転操作入力,WIDTH:幅操作入力,X:X操作入力値,FLIP:反転
			/// @param[in]	_resBaseName	リソースベース名称.
			public MODE_INFO(int _elemNum, int _animSetTop, int _colorNum, LAY_TYPE _layoutType, uint _trsFlags, string _resBaseName)
			{
				elemNum = _elemNum;
				animSetTop = _animSetTop;
				colorNum = _colorNum;
				layoutType = _layoutType;
				trsFlags = _trsFlags;
				resBaseName = _resBaseName;
			}
		} // モード情報構造体.

		private struct BtnInfo
		{
			/// <summary>
			/// Caller-controlled gates: SetupButtonDisp ANDs isDisp and isOperate with the base
			/// class flags and the mode-derived visibility, and isPress forces the 'on' animation.
			/// </summary>
			public bool isDisp;
			public bool isOperate;
			public bool isPress;

			public UISpriteButtonCtrl btnCtrl;
			/// <summary>
			/// Preview parts drawn on a select button, PARTS_MAX slots with null in unused slots;
			/// the array itself is null for non-select buttons and before CreateFaceParts.
			/// </summary>
			public AvatarFaceParts[] partses;

			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				partses = null;
			}
		}
		
		//-----
		// メンバ変数
		//-----
		private MODE mode_;
		/// <summary>
		/// Zero-based page; SetPage clamps it against pageNum_.
		/// </summary>
		private int page_;
		private int pageNum_;
		/// <summary>
		/// Number of select buttons shown on the current page, 0..8.
		/// </summary>
		private int dispElemNum_;
		/// <summary>
		/// Absolute choice number (8 * page + slot) whose button gets no input; -1 marks no
		/// selection, so no button matches.
		/// </summary>
		private int cursorSelectNo_;
		/// <summary>
		/// One entry per BTN_ID, created in Init and set to null in Term.
		/// </summary>
		private BtnInfo[] btnInfoes_;
		private UIMessageCtrl msgCtrl_;
		/// <summary>
		/// Fills the preset slots of the page-counter text; created in Init, released in Term.
		/// </summary>
		TextTagParser parser_;

		//--------------------------------
		// ボタン作成情報.
		//--------------------------------
		private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[] {
			new UISpriteButtonBuildInfo("BtnFS00", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_03_off", "avatar_edit_button_03_on", "avatar_edit_button_03_on", "avatar_edit/button/avatar_edit_01.uss", string.Empty),
			new UISpriteButtonBuildInfo("BtnFS01", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_03_off", "avatar_edit_button_03_on", "avatar_edit_button_03_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFS00"),
			new UISpriteButtonBuildInfo("BtnFS02", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_03_off", "avatar_edit_button_03_on", "avatar_edit_button_03_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFS00"),
			new UISpriteButtonBuildInfo("BtnFS03", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_03_off", "avatar_edit_button_03_on", "avatar_edit_button_03_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFS00"),
			new UISpriteButtonBuildInfo("BtnFS04", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_03_off", "avatar_edit_button_03_on", "avatar_edit_button_03_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFS00"),
			new UISpriteButtonBuildInfo("BtnFS05", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_03_off", "avatar_edit_button_03_on", "avatar_edit_button_03_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFS00"),
			new UISpriteButtonBuildInfo("BtnFS06", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_03_off", "avatar_edit_button_03_on", "avatar_edit_button_03_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFS00"),
			new UISpriteButtonBuildInfo("BtnFS07", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_03_off", "avatar_edit_button_03_on", "avatar_edit_button_03_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFS00"),
			new UISpriteButtonBuildInfo("BtnFC00", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_01_off", "avatar_edit_button_01_on", "avatar_edit_button_01_on", "avatar_edit/button/avatar_edit_01.uss", string.Empty),
			new UISpriteButtonBuildInfo("BtnFC01", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_01_off", "avatar_edit_button_01_on", "avatar_edit_button_01_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFC00"),
			new UISpriteButtonBuildInfo("BtnFC02", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_01_off", "avatar_edit_button_01_on", "avatar_edit_button_01_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFC00"),
			new UISpriteButtonBuildInfo("BtnFC03", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_01_off", "avatar_edit_button_01_on", "avatar_edit_button_01_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFC00"),
			new UISpriteButtonBuildInfo("BtnFC04", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_01_off", "avatar_edit_button_01_on", "avatar_edit_button_01_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFC00"),
			new UISpriteButtonBuildInfo("BtnFC05", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_01_off", "avatar_edit_button_01_on", "avatar_edit_button_01_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFC00"),
			new UISpriteButtonBuildInfo("BtnFC06", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_01_off", "avatar_edit_button_01_on", "avatar_edit_button_01_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFC00"),
			new UISpriteButtonBuildInfo("BtnFC07", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_01_off", "avatar_edit_button_01_on", "avatar_edit_button_01_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFC00"),
			new UISpriteButtonBuildInfo("BtnFTYP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_02_1_off", "avatar_edit_button_02_1_on", "avatar_edit_button_02_1_on", "avatar_edit/button/avatar_edit_01.uss", string.Empty),
			new UISpriteButtonBuildInfo("BtnFTYN", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_02_2_off", "avatar_edit_button_02_2_on", "avatar_edit_button_02_2_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFTYP"),
			new UISpriteButtonBuildInfo("BtnFTSP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_02_3_off", "avatar_edit_button_02_3_on", "avatar_edit_button_02_3_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFTYP"),
			new UISpriteButtonBuildInfo("BtnFTSN", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_02_4_off", "avatar_edit_button_02_4_on", "avatar_edit_button_02_4_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFTYP"),
			new UISpriteButtonBuildInfo("BtnFTRP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_02_5_off", "avatar_edit_button_02_5_on", "avatar_edit_button_02_5_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFTYP"),
			new UISpriteButtonBuildInfo("BtnFTRN", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_02_6_off", "avatar_edit_button_02_6_on", "avatar_edit_button_02_6_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFTYP"),
			new UISpriteButtonBuildInfo("BtnFTWP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_02_7_off", "avatar_edit_button_02_7_on", "avatar_edit_button_02_7_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFTYP"),
			new UISpriteButtonBuildInfo("BtnFTWN", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_02_8_off", "avatar_edit_button_02_8_on", "avatar_edit_button_02_8_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFTYP"),
			new UISpriteButtonBuildInfo("BtnFPP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_05_off", "avatar_edit_button_05_on", "avatar_edit_button_05_on", "avatar_edit/button/avatar_edit_01.uss", string.Empty),
			new UISpriteButtonBuildInfo("BtnFPN", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_04_off", "avatar_edit_button_04_on", "avatar_edit_button_04_on", "avatar_edit/button/avatar_edit_01.uss", "BtnFPP"),
		}; // ボタン作成情報.

		//--------------------------------
		// メッセージ作成情報.
		//--------------------------------
		private static Color g_msgColor = Color.black;
		/// <summary>
		/// Single message control; entry 0 is looked up by name in Init into msgCtrl_.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
			new UIMessageBuildInfo("MsgFP", Vector3.zero, Vector2.zero, string.Empty),
		}; // メッセージ作成情報.

		//--------------------------------
		// モード情報.
		//--------------------------------
		private static MODE_INFO[] g_modeInfoList = new MODE_INFO[] {
			new MODE_INFO(6 , 0, 8, LAY_TYPE.ARR_2x4, 0u, "Face"),
			new MODE_INFO(32, 0, 8, LAY_TYPE.ARR_2x4, (uint)(TRS_FLAG.FLIP), "Hair"),
			new MODE_INFO(12, 0, 0, LAY_TYPE.ARR_2x4, (uint)(TRS_FLAG.Y | TRS_FLAG.SCALE | TRS_FLAG.ROTATE | TRS_FLAG.WIDTH), "Eyebrow"),
			new MODE_INFO(20, 0, 0, LAY_TYPE.ARR_2x4, (uint)(TRS_FLAG.Y | TRS_FLAG.SCALE | TRS_FLAG.ROTATE | TRS_FLAG.WIDTH), "Eye"),
			new MODE_INFO(14, 0, 0, LAY_TYPE.ARR_2x4, (uint)(TRS_FLAG.Y | TRS_FLAG.SCALE), "Nose"),
			new MODE_INFO(20, 0, 0, LAY_TYPE.ARR_2x4, (uint)(TRS_FLAG.Y | TRS_FLAG.SCALE), "Mouth"),
		}; // モード情報.

		//--------------------------------
		// 正規化配置座標
		//--------------------------------
		private static Vector2[] g_selectButtonMarginRatio = new Vector2[]
		{
			new Vector2(-2.000f, -1.625f),
			new Vector2(-0.875f, -1.625f),
			
			new Vector2(-2.000f, -2.750f),
			new Vector2(-0.875f, -2.750f),
			
			new Vector2(-2.000f, -3.875f),
			new Vector2(-0.875f, -3.875f),
			
			new Vector2(-2.000f, -5.000f),
			new Vector2(-0.875f, -5.000f)
		};
		/// <summary>
		/// Offsets in multiples of the button's display size, added to half the scaled width for x
		/// and to the top of the bottom bar for y; the rows rise in steps of 1.125 heights.
		/// </summary>
		private static Vector2[] g_colorButtonMarginRatio = new Vector2[]
		{
			new Vector2(-2.000f,  4.500f),
			new Vector2(-0.875f,  4.500f),
			
			new Vector2(-2.000f,  3.375f),
			new Vector2(-0.875f,  3.375f),
			
			new Vector2(-2.000f,  2.250f),
			new Vector2(-0.875f,  2.250f),
			
			new Vector2(-2.000f,  1.125f),
			new Vector2(-0.875f,  1.125f)
		};
		/// <summary>
		/// Transform buttons share the color slots but the two groups never show together: modes
		/// with colors (FACE, HAIR) set none of Y, SCALE, ROTATE or WIDTH, and modes with those
		/// flags have colorNum 0.
		/// </summary>
		private static Vector2[] g_trsButtonMarginRatio = new Vector2[]
		{
			new Vector2(-2.000f,  4.500f),
			new Vector2(-0.875f,  4.500f),
			
			new Vector2(-2.000f,  3.375f),
			new Vector2(-0.875f,  3.375f),
			
			new Vector2(-2.000f,  2.250f),
			new Vector2(-0.875f,  2.250f),
			
			new Vector2(-2.000f,  1.125f),
			new Vector2(-0.875f,  1.125f)
		};
		/// <summary>
		/// Page buttons sit 3.181 and 1.0 widths left of half the scaled width, one height below
		/// the top bar; the message is centered at their midpoint.
		/// </summary>
		private static Vector2[] g_pageButtonMarginRatio = new Vector2[]
		{
			new Vector2(-3.181f, -1.000f),
			new Vector2(-1.000f, -1.000f)
		};

		//-----
		// メソッド
		//-----
		public void Update()
		{
			// 選択肢表示の設定を行う.
			SetupButtonDisp();

			// メッセージ表示の設定を行う.
			SetupMessageDisp();
		}

		/// <summary>
		/// Enables or disables each found button control, skipping missing ones. SetupButtonDisp
		/// calls SetEnable(true) on every button, so the next Update overrides this.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			for(int i=0;i<(int)BTN_ID.NUM;i++)
			{
				UISpriteButtonCtrl btn = btnInfoes_[i].btnCtrl;
				if( btn != null )
				{
					btn.SetEnable(isUIEnable);
				}
			}
		}

		/// <summary>
		/// Shorthand for the non-immediate form.
		/// </summary>
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Stores the base class flag and pushes it to the buttons, their parts and the message.
		/// Each button and its parts show only when both the panel flag and that button's isDisp
		/// are set, and the message only with two or more pages. Layout and input are left to
		/// SetupButtonDisp.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				UISpriteButtonCtrl btn = btnInfoes_[i].btnCtrl;
				if (btn != null)
				{
					btn.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
				}

				if (btnInfoes_[i].partses != null)
				{
					for (int j = 0; j < AvatarEditFace.PARTS_MAX; j++)
					{
						AvatarFaceParts parts = btnInfoes_[i].partses[j];
						if (parts != null)
						{
							parts.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
						}
					}
				}
			}

			if (msgCtrl_ != null)
			{
				msgCtrl_.SetDisp(isDisp_ && (pageNum_ >= 2), isImmediately);
			}
		}

		/// <summary>
		/// Other methods index btnInfoes_ or use parser_ without creating them, so this runs first.
		/// </summary>
		public void Init()
		{
			// 表情ボタンを生成する.
			UIMng.GetInstance().AddSpriteButtonList(g_infoList);

			// 基本情報の生成を行う.
			{
				btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
				for (int i = 0;i < (int)BTN_ID.NUM;i++)
				{
					// Every button starts displayable, operable and unpressed; callers narrow this
					// through SetButtonDisp, SetButtonOperate and SetButtonPress.
					btnInfoes_[i] = new BtnInfo(true, true, false);

					// Names come from g_infoList at the same index. A control that is not found
					// leaves btnCtrl null, which SetUIEnable, SetDisp, ResetAllButton and
					// IsButtonDecide skip.
					UISpriteButtonCtrl btn = UIMng.GetInstance().SearchControlByName(g_infoList[i].name_) as UISpriteButtonCtrl;
					if (btn != null)
					{
						btnInfoes_[i].btnCtrl = btn;
						// The priority z-step and attribute evaluation are applied once,
						// when the control is found; buttons not found keep a null btnCtrl.
						btn.GetSprite().SetPosZIntervalPerPriority(BTN_INTV_PER_PRIO);
						btn.GetSprite().SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);
					}
				}
			}

			// 表情メッセージを生成する.
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			// A missing control leaves msgCtrl_ null, and every message step checks for that.
			msgCtrl_ = UIMng.GetInstance().SearchControlByName(g_msgInfoList[0].name_) as UIMessageCtrl;
			if (msgCtrl_ != null)
			{
				msgCtrl_.SetColor(g_msgColor);
			}

			// パーツを生成する.
			CreateFaceParts();
			// mode_ is not assigned yet at this point, so the parts follow whatever mode_ holds,
			// which is FACE (0) on a fresh instance.
			CreateTagParser();

			isDisp_ = false;
			isOperate_ = false;
			
			mode_ = MODE.FACE;
			page_ = 0;
			// With pageNum_ and dispElemNum_ at 0, no select buttons, page buttons or message show
			// until ChangeMode runs.
			pageNum_ = 0;
			dispElemNum_ = 0;
			cursorSelectNo_ = 0;

			// 選択肢表示の設定を行う.
			SetupButtonDisp();

			// メッセージ表示の設定を行う.
			SetupMessageDisp();
		}

		/// <summary>
		/// Releases in reverse of Init. The parser and parts go first, while btnInfoes_ still
		/// exists for DestroyFaceParts to walk; then the message list, then the button list.
		/// </summary>
		public void Term()
		{
			//----------------------------
			// 表情プレートとテキスト破棄
			//----------------------------
			DestroyTagParser();
			DestroyFaceParts();
			msgCtrl_ = null;
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);

			// 基本情報の終端を行う.
			if (btnInfoes_ != null) {
				btnInfoes_ = null; }

			//----------------------------
			// ボタンを破棄.
			//----------------------------
			UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
		}

		/// <summary>
		/// Resets to page 0 of the new mode and rebuilds its parts with image index 0; the
		/// per-choice indices are assigned by SetPage, not here.
		/// </summary>
		public void ChangeMode(MODE mode)
		{
			mode_ = mode;
			dispElemNum_ = g_modeInfoList[(int)(mode_)].elemNum;
			if(dispElemNum_ > 8)
			{
				dispElemNum_ = 8;
			}

			page_ = 0;
			// Ceiling division: HAIR's 32 choices give 4 pages, EYE's 20 give (20 + 7) / 8 = 3,
			// and FACE's 6 give 1.
			pageNum_ = (g_modeInfoList[(int)(mode_)].elemNum + 8 - 1) / 8;
			// No choice is marked until SetSelectToCursor or SetPartsToCursor is called.
			cursorSelectNo_ = -1;

			// パーツを生成する.
			CreateFaceParts();
		}

		public MODE GetMode() { return mode_; }

		/// <summary>
		/// Clamps the page, recomputes how many select buttons it shows, points each select
		/// button's parts at their choice number and restarts the page-counter message.
		/// </summary>
		public void SetPage(int page)
		{
			page_ = page;
			if (page_ < 0)
			{
				page_ = 0;
			}
			else if (page_ >= pageNum_)
			{
				page_ = (pageNum_ - 1);
			}

			// E.g. EYE (20 choices) on page 2 gives 20 - 16 = 4 buttons; full pages give 8.
			dispElemNum_ = g_modeInfoList[(int)(mode_)].elemNum - (8 * page_);
			if (dispElemNum_ < 0)
			{
				dispElemNum_ = 0;
			}
			else if (dispElemNum_ > 8)
			{
				dispElemNum_ = 8;
			}

			// パーツのアニメーションインデックスを設定する.
			if (btnInfoes_ != null)
			{
				// 種類項目を更新する.
				for (int id = 0; id < (int)BTN_ID.NUM; id++)
				{
					if (id >= (int)BTN_ID.SELECT_TOP && id <= (int)BTN_ID.SELECT_BTM)
					{
						// id equals the slot here because SELECT_TOP is 0, so on page 1 slot 3
						// maps to choice 11.
						int selectNo = (8 * page_) + id;
						if (selectNo >= g_modeInfoList[(int)(mode_)].elemNum)
						{
							// Slots past the last choice fall back to choice 0. SetupButtonDisp
							// hides those buttons anyway, because their slot is not below
							// dispElemNum_.
							selectNo = 0;
						}

						if (btnInfoes_[id].partses != null)
						{
							for (int i = 0; i < AvatarEditFace.PARTS_MAX; i++)
							{
								AvatarFaceParts parts = btnInfoes_[id].partses[i];
								if (parts != null)
								{
									// The HAIR faceline layer keeps a fixed image while the back
									// and front hair layers follow the choice.
									if (mode_ == MODE.HAIR && i == 1)
									{
										parts.SetAnimIndex(PARTS_HAIR_FACELINE_ANIM_INDEX);
									}
									else
									{
										parts.SetAnimIndex(selectNo);
									}
									parts.ReevalAnim();
								}
							}
						}
					}
				}
			}

			// 情報を設定する.
			if (msgCtrl_ != null)
			{
				// Single-page modes leave the message unchanged; SetupMessageDisp hides it anyway
				// through its pageNum_ >= 2 check.
				if (pageNum_ > 1)
				{
					TextObj txtObj = TextMng.GetTextObj("MES_AvatarEdit_FacePartsPage");
					// Preset slot 0 gets the 1-based page and slot 1 the total, e.g. "2" and "3"
					// for page index 1 of EYE.
					parser_.SetPresetText(0, (1 + page_).ToString());
					parser_.SetPresetText(1, pageNum_.ToString());
					msgCtrl_.StartMessage(parser_.ParseText(txtObj.GetDispText(0)));
				}
			}
		}

		public int GetPage() { return page_; }
		public int GetPageNum() { return pageNum_; }

		/// <summary>
		/// Calls Reset on each found control; the BtnInfo flags are left as they are.
		/// </summary>
		public void ResetAllButton()
		{
			// すべてのボタンを反復する.
			for (int id = 0;id < (int)BTN_ID.NUM;id++)
			{
				UISpriteButtonCtrl btnin = btnInfoes_[id].btnCtrl;
				if (btnin != null)
				{
					btnin.Reset();
				}
			}
		}

		/// <summary>
		/// These only store flags; they take effect at the next SetupButtonDisp, which Update
		/// calls.
		/// </summary>
		public void SetButtonDisp(BTN_ID id, bool isDisp) { btnInfoes_[(int)(id)].isDisp = isDisp; }
		public void SetButtonOperate(BTN_ID id, bool isOperate) { btnInfoes_[(int)(id)].isOperate = isOperate; }
		public void SetButtonPress(BTN_ID id, bool isPress) { btnInfoes_[(int)(id)].isPress = isPress; }

		/// <summary>
		/// Returns false when the control was not found in Init.
		/// </summary>
		public bool IsButtonDecide(BTN_ID id)
		{
			UISpriteButtonCtrl btn = btnInfoes_[(int)(id)].btnCtrl;
			if (btn != null)
			{
				return btn.IsDecide();
			}

			return false;
		}

		/// <summary>
		/// Recomputes every button's visibility, input, animation, position, scale and tint, and
		/// lays the select buttons' parts over them. It runs from Init and every Update, so changes
		/// made through the setters, ChangeMode or SetPage appear here.
		/// </summary>
		private void SetupButtonDisp()
		{
			// Tint for the preview parts. In FACE and HAIR it is the palette color of the first
			// color button whose isOperate flag is false, so callers mark the current color by
			// disabling its button. Other modes, or no such button, keep white.
			Color color = Color.white;
			switch (mode_)
			{
				case MODE.FACE:
					// 非操作状態の前景色を取得する.
					for (int i = (int)BTN_ID.COLOR_TOP; i <= (int)BTN_ID.COLOR_BTM; i++)
					{
						if (btnInfoes_[i].isOperate == false) {
							color = AvatarFacePrefab.GetFacelineColorByIndex(i - (int)BTN_ID.COLOR_TOP);
							break;
						}
					}
					break;
				case MODE.HAIR:
					// 非操作状態の背景色を取得する.
					for (int i = (int)BTN_ID.COLOR_TOP; i <= (int)BTN_ID.COLOR_BTM; i++)
					{
						if( btnInfoes_[i].isOperate == false )
						{
							color = AvatarFacePrefab.GetHairColorByIndex(i - (int)BTN_ID.COLOR_TOP);
							break;
						}
					}
					break;
				default:
					break;
			}

			for (int id = 0; id < (int)BTN_ID.NUM; id++)
			{
				// ボタンの描画設定を行う.
				UISpriteButtonCtrl btnCtrl = btnInfoes_[id].btnCtrl;
				bool isBtnDisp = false;
				bool isInput = true;

				if (id >= (int)BTN_ID.SELECT_TOP && id <= (int)BTN_ID.SELECT_BTM)
				{
					// Slots at or beyond dispElemNum_ are hidden, e.g. only slots 0..3 on EYE's
					// last page.
					isBtnDisp = ((id - (int)BTN_ID.SELECT_TOP) < dispElemNum_);
					// The button of the current choice gets no input; a cursorSelectNo_ of -1
					// never matches.
					if((8 * page_ + (id - (int)BTN_ID.SELECT_TOP)) == cursorSelectNo_)
					{
						isInput = false;
					}
				}
				else if (id >= (int)BTN_ID.COLOR_TOP && id <= (int)BTN_ID.COLOR_BTM)
				{
					// FACE and HAIR show all 8; the other modes have colorNum 0 and show none.
					isBtnDisp = ((id - (int)BTN_ID.COLOR_TOP) < g_modeInfoList[(int)(mode_)].colorNum);
				}
				else if (id >= (int)BTN_ID.TRS_TOP && id <= (int)BTN_ID.TRS_BTM)
				{
					switch (id)
					{
						case (int)BTN_ID.TRS_Y_NEXT:
						case (int)BTN_ID.TRS_Y_PREV:
							// Each transform pair shows only when the mode's trsFlags has its bit:
							// EYEBROW and EYE show all four pairs, NOSE and MOUTH only Y and
							// SCALE.
							isBtnDisp = ((g_modeInfoList[(int)(mode_)].trsFlags & ((uint)TRS_FLAG.Y)) != 0);
							break;
						case (int)BTN_ID.TRS_SCALE_NEXT:
						case (int)BTN_ID.TRS_SCALE_PREV:
							isBtnDisp = ((g_modeInfoList[(int)(mode_)].trsFlags & ((uint)TRS_FLAG.SCALE)) != 0);
							break;
						case (int)BTN_ID.TRS_ROTATE_PREV:
						case (int)BTN_ID.TRS_ROTATE_NEXT:
							isBtnDisp = ((g_modeInfoList[(int)(mode_)].trsFlags & ((uint)TRS_FLAG.ROTATE)) != 0);
							break;
						case (int)BTN_ID.TRS_WIDTH_PREV:
						case (int)BTN_ID.TRS_WIDTH_NEXT:
							isBtnDisp = ((g_modeInfoList[(int)(mode_)].trsFlags & ((uint)TRS_FLAG.WIDTH)) != 0);
							break;
					}
				}
				else if (id >= (int)BTN_ID.PAGE_TOP && id <= (int)BTN_ID.PAGE_BTM)
				{
					// Page buttons appear only with two or more pages. PREV takes input after page
					// 0 and NEXT before the last page, so on page 3 of HAIR's 4, NEXT has no
					// input.
					isBtnDisp = (pageNum_ >= 2);
					if (id == (int)BTN_ID.PAGE_PREV)
					{
						isInput = (page_ > 0);
					}
					else if (id == (int)BTN_ID.PAGE_NEXT)
					{
						isInput = ((page_ + 1) < pageNum_);
					}
				}

				// Display needs the panel flag, the caller flag and mode visibility; operating
				// also needs isInput, so a hidden button never takes input.
				bool isDisp = isDisp_ && btnInfoes_[id].isDisp && isBtnDisp;
				bool isOperate = isOperate_ && btnInfoes_[id].isOperate && isBtnDisp && isInput;
				// The 'on' animation is used for the focused control, a button flagged as pressed,
				// or any button that cannot be operated, so the current choice and disabled
				// buttons look held down.
				bool isOnAnimation = (UIMng.GetInstance().GetFocusControl() == btnCtrl) || btnInfoes_[id].isPress || !isOperate;
				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(isDisp);
				btnCtrl.SetInput(isOperate);
				// ボタンの位置を調整する.
				Vector3 pos = this.GetButtonSuitableDispPos((BTN_ID)(id));
				Vector2 size = this.GetButtonSuitableDispSize((BTN_ID)(id));
				Vector3 scale = this.GetButtonSuitableDispScale((BTN_ID)(id));
				btnCtrl.SetPos(pos);
				btnCtrl.SetScale(scale);

				// Only the off-state animation name is swapped, taken from the g_infoList entry at
				// the same index as the control.
				btnCtrl.SetOffAnimNo(isOnAnimation ? g_infoList[id].animNameOn_ : g_infoList[id].animNameOff_);

				// Color buttons are tinted with their own palette entry, by slot 0..7, from
				// AvatarFacePrefab for FACE or HAIR; in other modes they are tinted white.
				if (id >= (int)BTN_ID.COLOR_TOP && id <= (int)BTN_ID.COLOR_BTM)
				{
					int iColIdx = id - (int)BTN_ID.COLOR_TOP;
					Color colBtn;
					if (mode_ == MODE.FACE)
					{
						colBtn = AvatarFacePrefab.GetFacelineColorByIndex(iColIdx);
					}
					else if (mode_ == MODE.HAIR)
					{
						colBtn = AvatarFacePrefab.GetHairColorByIndex(iColIdx);
					}
					else
					{
						colBtn = Color.white;
					}
					btnCtrl.GetSprite().SetVertexColor(colBtn);
				}

				if (btnInfoes_[id].partses != null)
				{
					for (int i = 0; i < AvatarEditFace.PARTS_MAX; i++)
					{
						AvatarFaceParts parts = btnInfoes_[id].partses[i];
						if (parts != null)
						{
							Vector3 suitablePos = new Vector3();
							Vector3 suitableScale = new Vector3();
							// FACE and HAIR previews are shrunk to 40% and moved left and down by
							// 6% of the width and 30% of the height. Other modes are enlarged to
							// 112.5% and moved left by 2.5% of the width.
							switch (mode_)
							{
							case MODE.FACE:
							case MODE.HAIR:
								suitablePos.x = pos.x + (size.x * (-0.060f));
								suitablePos.y = pos.y + (size.y * (-0.300f));
								suitableScale.x = scale.x * (0.40f);
								suitableScale.y = scale.y * (0.40f);
								break;
							default:
								suitablePos.x = pos.x + (size.x * (-0.025f));
								suitablePos.y = pos.y;
								suitableScale.x = scale.x * (1.125f);
								suitableScale.y = scale.y * (1.125f);
								break;
							}

							// ボタンを押下している時は影を編集する.
							if (isOnAnimation)
							{
								// While the button shows its 'on' animation, the parts move right
								// and down by 5% of the button size, following the pressed look.
								suitablePos.x += size.x * (+0.05f);
								suitablePos.y += size.y * (-0.05f);
							}

							// The slot index picks the depth: back, middle, front.
							switch (i)
							{
								case 0:
									suitablePos.z = PARTS_B_POS_Z;
									break;
								case 1:
									suitablePos.z = PARTS_M_POS_Z;
									break;
								case 2:
									suitablePos.z = PARTS_F_POS_Z;
									break;
							}
							suitableScale.z = 1.0f;

							parts.SetDisp(isDisp);
							parts.SetDispOffset(suitablePos);
							parts.SetScale(suitableScale);
							// The condition skips only the HAIR faceline slot, which is not tinted
							// here; every other part takes the tint chosen above.
							if (((mode_ == MODE.HAIR) && (i != 1)) || mode_ != MODE.HAIR)
							{
								parts.GetSprite().SetVertexColor(color);
							}
							// Each part is updated only after its display, offset, scale and color
							// are set.
							parts.Update();
						}
					}
				}
			}
		}

		/// <summary>
		/// Positions come from GameConst's resolution divided by its ratio (the scaled screen size)
		/// and the nav bar sizes; margins are multiples of this button's own display size. Unknown
		/// ids get the origin.
		/// </summary>
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2 topNaviDispSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 botNaviDispSize = AvatarEditMenu.GetBarSuitableDispSize();

			Vector2 dispsize = GetButtonSuitableDispSize(id);
			Vector3 pos;
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			if (id >= BTN_ID.SELECT_TOP && id <= BTN_ID.SELECT_BTM)
			{
				Vector2 margin = AvatarEditFace.g_selectButtonMarginRatio[id - BTN_ID.SELECT_TOP];
				// x is half the scaled width plus margin.x widths; the columns at -2.0 and -0.875
				// lie 1.125 widths apart, and rows step 1.125 heights.
				pos.x = (res.x / resRatio) * 0.5f + (dispsize.x * margin.x);
				// Select rows hang below the top bar. y starts at half the scaled height minus the
				// bar height, then goes down 1.625 heights for the first row and 5.0 for the
				// fourth.
				pos.y = (res.y / resRatio) * 0.5f - (topNaviDispSize.y) + (dispsize.y * margin.y);
				pos.z = BTN_POS_Z;
			}
			else if (id >= BTN_ID.COLOR_TOP && id <= BTN_ID.COLOR_BTM)
			{
				Vector2 margin = AvatarEditFace.g_colorButtonMarginRatio[id - BTN_ID.COLOR_TOP];
				pos.x = (res.x / resRatio) * 0.5f + (dispsize.x * margin.x);
				// Color rows rise from the top of the bottom bar, from 1.125 heights up to 4.5.
				pos.y = -(res.y / resRatio) * 0.5f + (botNaviDispSize.y) + (dispsize.y * margin.y);
				pos.z = BTN_POS_Z;
			}
			else if (id >= BTN_ID.TRS_TOP && id <= BTN_ID.TRS_BTM)
			{
				Vector2 margin = AvatarEditFace.g_trsButtonMarginRatio[id - BTN_ID.TRS_TOP];
				pos.x = (res.x / resRatio) * 0.5f + (dispsize.x * margin.x);
				pos.y = -(res.y / resRatio) * 0.5f + (botNaviDispSize.y) + (dispsize.y * margin.y);
				pos.z = BTN_POS_Z;
			}
			else if (id >= BTN_ID.PAGE_TOP && id <= BTN_ID.PAGE_BTM)
			{
				Vector2 margin = AvatarEditFace.g_pageButtonMarginRatio[id - BTN_ID.PAGE_TOP];
				pos.x = (res.x / resRatio) * 0.5f + (dispsize.x * margin.x);
				pos.y = (res.y / resRatio) * 0.5f - (topNaviDispSize.y) + (dispsize.y * margin.y);
				pos.z = BTN_POS_Z;
			}
			else
			{
				pos = Vector3.zero;
			}

			return pos;
		}

		/// <summary>
		/// Scales the resource size to the screen, then caps its height against the space between
		/// the two bars, keeping the aspect ratio.
		/// </summary>
		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 resSize;
			Vector2 dispSize;
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			//----------------------
			// リソースサイズを取得する.
			//----------------------
			if (id >= BTN_ID.SELECT_TOP && id <= BTN_ID.SELECT_BTM)
			{
				dispSize.x = SELECT_BTN_RES_SIZE_X;
				dispSize.y = SELECT_BTN_RES_SIZE_Y;
			}
			else if (id >= BTN_ID.COLOR_TOP && id <= BTN_ID.COLOR_BTM)
			{
				dispSize.x = COLOR_BTN_RES_SIZE_X;
				dispSize.y = COLOR_BTN_RES_SIZE_Y;
			}
			else if (id >= BTN_ID.TRS_TOP && id <= BTN_ID.TRS_BTM)
			{
				dispSize.x = TRS_BTN_RES_SIZE_X;
				dispSize.y = TRS_BTN_RES_SIZE_Y;
			}
			else if (id >= BTN_ID.PAGE_TOP && id <= BTN_ID.PAGE_BTM )
			{
				dispSize.x = PAGE_BTN_RES_SIZE_X;
				dispSize.y = PAGE_BTN_RES_SIZE_Y;
			}
			else
			{
				dispSize = Vector2.zero;
			}
			// E.g. a 64x64 select resource with resRatio 0.5 and dpiRatio 1 becomes 128x128.
			resSize.x = dispSize.x / resRatio * dpiRatio;
			resSize.y = dispSize.y / resRatio * dpiRatio;

			// 要素の表示比率から大きさを調整する.
			Vector2 topNaviDispSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 botNaviDispSize = AvatarEditMenu.GetBarSuitableDispSize();
			// Height between the top nav bar and the edit menu bar, in scaled units.
			float dispTotalMaxSizeY = ((res.y / resRatio) - (topNaviDispSize.y + botNaviDispSize.y));
			float dispMaxSizeY;
			if (id >= BTN_ID.SELECT_TOP && id <= BTN_ID.SELECT_BTM)
			{
				// Select buttons may take at most 10% of that height, e.g. 80 when it is 800.
				dispMaxSizeY = dispTotalMaxSizeY * AvatarEditFace.SELECT_BTN_DISP_RATIO_MAX_Y;
			}
			else if (id >= BTN_ID.COLOR_TOP && id <= BTN_ID.COLOR_BTM)
			{
				// Other groups get the select cap scaled by their height ratio, e.g. 80 * 44 / 64
				// = 55 for color buttons.
				dispMaxSizeY = dispTotalMaxSizeY * AvatarEditFace.SELECT_BTN_DISP_RATIO_MAX_Y * (AvatarEditFace.COLOR_BTN_DISP_SIZE_Y / AvatarEditFace.SELECT_BTN_DISP_SIZE_Y) ;
			}
			else if (id >= BTN_ID.TRS_TOP && id <= BTN_ID.TRS_BTM)
			{
				dispMaxSizeY = dispTotalMaxSizeY * AvatarEditFace.SELECT_BTN_DISP_RATIO_MAX_Y * (AvatarEditFace.TRS_BTN_DISP_SIZE_Y / AvatarEditFace.SELECT_BTN_DISP_SIZE_Y);
			}
			else if (id >= BTN_ID.PAGE_TOP && id <= BTN_ID.PAGE_BTM )
			{
				dispMaxSizeY = dispTotalMaxSizeY * AvatarEditFace.SELECT_BTN_DISP_RATIO_MAX_Y * (AvatarEditFace.PAGE_BTN_DISP_SIZE_Y / AvatarEditFace.SELECT_BTN_DISP_SIZE_Y);
			}
			else
			{
				dispMaxSizeY = 0f;
			}
			// The width shrinks by the same factor, so 128x128 capped at 80 becomes 80x80. Unknown
			// ids have size and cap 0 and stay zero.
			if (resSize.y > dispMaxSizeY)
			{
				resSize.x *= (dispMaxSizeY / resSize.y);
				resSize.y = dispMaxSizeY;
			}
			return resSize;
		}

		/// <summary>
		/// Converts the capped size into a scale on the group's display size, e.g. 80 / 64 = 1.25
		/// for a select button; z stays 1.
		/// </summary>
		private Vector3 GetButtonSuitableDispScale(BTN_ID id)
		{
			Vector3 scale;
			Vector2 dispSize = GetButtonSuitableDispSize(id);
			if (id >= BTN_ID.SELECT_TOP && id <= BTN_ID.SELECT_BTM)
			{
				scale.x = dispSize.x / AvatarEditFace.SELECT_BTN_DISP_SIZE_X;
				scale.y = dispSize.y / AvatarEditFace.SELECT_BTN_DISP_SIZE_Y;
			}
			else if (id >= BTN_ID.COLOR_TOP && id <= BTN_ID.COLOR_BTM)
			{
				scale.x = dispSize.x / AvatarEditFace.COLOR_BTN_DISP_SIZE_X;
				scale.y = dispSize.y / AvatarEditFace.COLOR_BTN_DISP_SIZE_Y;
			}
			else if (id >= BTN_ID.TRS_TOP && id <= BTN_ID.TRS_BTM)
			{
				scale.x = dispSize.x / AvatarEditFace.TRS_BTN_DISP_SIZE_X;
				scale.y = dispSize.y / AvatarEditFace.TRS_BTN_DISP_SIZE_Y;
			}
			else if (id >= BTN_ID.PAGE_TOP && id <= BTN_ID.PAGE_BTM)
			{
				scale.x = dispSize.x / AvatarEditFace.PAGE_BTN_DISP_SIZE_X;
				scale.y = dispSize.y / AvatarEditFace.PAGE_BTN_DISP_SIZE_Y;
			}
			else
			{
				scale.x = 0f;
				scale.y = 0f;
			}
			scale.z = 1.0f;
			return scale;
		}

		/// <summary>
		/// Rebuilds the preview parts of the eight select buttons for mode_. Existing parts are
		/// destroyed first, so this can run on every mode change. It does nothing before Init
		/// creates btnInfoes_.
		/// </summary>
		private void CreateFaceParts()
		{
			DestroyFaceParts();

			// ボタンごとに作成する.
			if (btnInfoes_ != null)
			{
				// Only ids 0..7, the SELECT group, get parts; all other ids keep partses null.
				for (int id = 0; id < (int)BTN_ID.NUM; id++)
				{
					// リソースの作成を行う.
					if (id >= 0 && id <= 7)
					{
						// 【＊】パーツを作成する.
						btnInfoes_[id].partses = new AvatarFaceParts[AvatarEditFace.PARTS_MAX];
						solritor.Debug.Assert(btnInfoes_[id].partses != null);

						for (int i = 0; i < AvatarEditFace.PARTS_MAX; i++)
						{
							AvatarFaceParts.PARTS_TYPE partsBtmType = AvatarFaceParts.PARTS_TYPE.FACELINE;
							int imgIndex = 0;
							if (i == 0)
							{
								// 底面のパーツはモードで条件で決める.
								switch (mode_)
								{
									case MODE.FACE: partsBtmType = AvatarFaceParts.PARTS_TYPE.FACELINE; break;
									// HAIR's base slot holds the back hair.
									case MODE.HAIR: partsBtmType = AvatarFaceParts.PARTS_TYPE.HAIR_B; imgIndex = PARTS_HAIR_FACELINE_ANIM_INDEX; break;
									case MODE.EYEBROW: partsBtmType = AvatarFaceParts.PARTS_TYPE.EYEBROW_L; break;
									case MODE.EYE: partsBtmType = AvatarFaceParts.PARTS_TYPE.EYE_L; break;
									case MODE.NOSE: partsBtmType = AvatarFaceParts.PARTS_TYPE.NOSE; break;
									case MODE.MOUTH: partsBtmType = AvatarFaceParts.PARTS_TYPE.MOUTH; break;
								}

								btnInfoes_[id].partses[i] = new AvatarFaceParts(partsBtmType, imgIndex, 0);
							}
							else if (mode_ == MODE.HAIR && i == 1){
								
                                // 中面のパーツはモードで条件で決める.
								partsBtmType = AvatarFaceParts.PARTS_TYPE.FACELINE;
								// Faceline layer between the back and front hair, created with
								// image index 0.
								btnInfoes_[id].partses[i] = new AvatarFaceParts(partsBtmType, imgIndex, 0);
							}
							else if (mode_ == MODE.HAIR && i == 2)
							{
								// 前面のパーツはモードで条件で決める.
								partsBtmType = AvatarFaceParts.PARTS_TYPE.HAIR_F;
								btnInfoes_[id].partses[i] = new AvatarFaceParts(partsBtmType, imgIndex, 0);
							}
							else
							{
								// Non-HAIR modes use only slot 0. Slots 1 and 2 stay null, and
								// every loop over partses skips null slots.
								btnInfoes_[id].partses[i] = null;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks buttons and slots backward, calling PreDestroy on each part before dropping it,
		/// then clears each partses array.
		/// </summary>
		private void DestroyFaceParts()
		{
			if (btnInfoes_ != null)
			{
				for (int id = (int)BTN_ID.NUM - 1; id >= 0; id--)
				{
					// リソースの破棄を行う.
					if (btnInfoes_[id].partses != null)
					{
						for (int i = AvatarEditFace.PARTS_MAX - 1; i >= 0; i--)
						{
							if (btnInfoes_[id].partses[i] != null)
							{
								btnInfoes_[id].partses[i].PreDestroy();
								btnInfoes_[id].partses[i] = null;
							}
						}

						btnInfoes_[id].partses = null;
					}
				}
			}
		}

		/// <summary>
		/// Shows the page-counter message only when the panel is shown and there are two or more
		/// pages, and places and scales it from the page and select button layout.
		/// </summary>
		private void SetupMessageDisp()
		{
			if (msgCtrl_ != null)
			{
				UIMessageCtrl msg = msgCtrl_;

				bool isDisp = (isDisp_ && (pageNum_ >= 2));
				msg.SetEnable(true);
				msg.SetDisp(isDisp);
				// ボタンの位置を調整する.
				Vector3 pos = this.GetMessageSuitableDispPos();
				Vector3 scale = this.GetMessageSuitableDispScale();
				msg.SetPos(pos);
				msg.SetScale(scale);
			}
		}

		private Vector3 GetMessageSuitableDispPos()
		{
			Vector3 ppos = this.GetButtonSuitableDispPos(BTN_ID.PAGE_PREV);
			Vector3 npos = this.GetButtonSuitableDispPos(BTN_ID.PAGE_NEXT);
			// Midpoint of the two page buttons, at the message's own depth.
			Vector3 pos;

			// ページ前後のボタンのちょうど間にする.
			pos.x = (ppos.x + npos.x) * 0.5f;
			pos.y = (ppos.y + npos.y) * 0.5f;
			pos.z = AvatarEditFace.MSG_POS_Z;

			return pos;
		}

		private Vector3 GetMessageSuitableDispScale()
		{
			Vector3 scale;
			Vector2 btnDispSize = GetButtonSuitableDispSize(BTN_ID.SELECT_00);
			// Scale follows the select button height, so the text grows with the buttons: (32 /
			// 36) * height / 64, e.g. a height of 80 gives about 1.11.
			scale.x = ((AvatarEditFace.MSG_DISP_SIZE_Y / AvatarEditFace.MSG_RES_SIZE_Y) * btnDispSize.y) / AvatarEditFace.SELECT_BTN_DISP_SIZE_Y;
			scale.y = scale.x;
			scale.z = 1.0f;

			return scale;
		}

		/// <summary>
		/// Marks a choice by its absolute number; asserts that it lies in 0..elemNum-1 of the
		/// current mode.
		/// </summary>
		public void SetSelectToCursor(int selectNo)
		{
			solritor.Debug.Assert(selectNo >= 0 && selectNo < g_modeInfoList[(int)(mode_)].elemNum);

			cursorSelectNo_ = selectNo;
		}

		/// <summary>
		/// Same as SetSelectToCursor after mapping a parts number through GetPartsSelectNo.
		/// </summary>
		public void SetPartsToCursor(int partsNo)
		{
			solritor.Debug.Assert(partsNo >= 0 && partsNo < g_modeInfoList[(int)(mode_)].elemNum);

			cursorSelectNo_ = GetPartsSelectNo(partsNo);
		}

		/// <summary>
		/// -1 matches no select button, so all of them regain input.
		/// </summary>
		public void ResetCursor()
		{
			cursorSelectNo_ = -1;
		}

		/// <summary>
		/// Choice and part numbers are the same value in both directions.
		/// </summary>
		public int GetSelectPartsNo(int selectNo)
		{
			// 選択肢が対応するパーツの.
			return selectNo;
		}

		public int GetPartsSelectNo(int partsNo)
		{
			// 選択肢が対応するパーツの.
			return partsNo;
		}

		/// <summary>
		/// Called from Init; SetPage uses the parser for the page-counter text.
		/// </summary>
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// Calls PreDestroy once and drops the reference, so a second call does nothing.
		/// </summary>
		private void DestroyTagParser()
		{
			if (parser_ != null)
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
