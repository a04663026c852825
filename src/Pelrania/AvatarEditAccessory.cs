using UnityEngine;

#if UNITY_IPHONE && !NATIVE_RENDERING || UNITY_ANDROID || UNITY_STANDALONE_WIN || (UNITY_WINRT && !NATIVE_RENDERING)
using solritor;
#elif UNITY_WP8 || UNITY_WIP
#endif

namespace Pelrania
{
	/******************
	 * 
	 * アバターエディタのアクセサリ項目クラス
	 * 
	 * ************/
	public class AvatarEditAccessory : AvatarEditPartsBase
	{
		/* 定数 */
		private const float BTN_POS_Z  = -16.02f;	// 共通
		private const float PARTS_B_POS_Z = -16.04f;	// 共通(セレクトからのオフセット)
		private const float PARTS_F_POS_Z = -16.06f;	// 共通(セレクトからのオフセット)
		private const float MSG_POS_Z  = -16.10f;	// 共通

		private const float	SELECT_BTN_RES_SIZE_X	 = 64.0f;	// セレクトスケール取得時の基準解像度X
		private const float	SELECT_BTN_RES_SIZE_Y	 = 64.0f;	// セレクトスケール取得時の基準解像度Y
		private const float	SELECT_BTN_DISP_SIZE_X	 = 64.0f;	// セレクト表示枠上限表示サイズX
		private const float	SELECT_BTN_DISP_SIZE_Y	 = 64.0f;	// セレクト表示枠上限表示サイズY
		private const float SELECT_BTN_DISP_RATIO_MAX_Y =  0.1f;// セレクト表示枠上限表示最大縦幅比率
		private const float	CHKBOX_BTN_RES_SIZE_X	 = 64.0f;	// パーツチェックボックス基準表示サイズX
		private const float	CHKBOX_BTN_RES_SIZE_Y	 = 64.0f;	// パーツチェックボックス基準表示サイズY
		private const float	CHKBOX_BTN_DISP_SIZE_X	 = 48.0f;	// パーツチェックボックス表示サイズX
		private const float	CHKBOX_BTN_DISP_SIZE_Y	 = 48.0f;	// パーツチェックボックス表示サイズY
		private const float	PAGE_BTN_RES_SIZE_X		 = 44.0f;	// ページ送りボタン基準表示サイズX
		private const float	PAGE_BTN_RES_SIZE_Y		 = 44.0f;	// ページ送りボタン基準表示サイズY
		private const float PAGE_BTN_DISP_SIZE_X	 = 44.0f;	// ページ送りボタン表示サイズX
		private const float PAGE_BTN_DISP_SIZE_Y	 = 44.0f;	// ページ送りボタン表示サイズY
		private const float MSG_DISP_SIZE_Y			 = 32.0f;	// メッセージの基準表示サイズY
		private const float MSG_RES_SIZE_Y			 = 36.0f;	// メッセージの基準解像度サイズY
		private const float BTN_INTV_PER_PRIO = -0.002f;       // ボタンの１優先度毎のZ位置のズレ

		private const int PARTS_MAX = 2;						// １ボタン辺りのアクセサリとして重ねる最大パーツ数
		private const int PARTS_HAIR_FACELINE_ANIM_INDEX = 0;	// アクセサリとしての重ね用に髪または輪郭を表示しなければならないアニメ番号

		public enum BTN_ID
		{
			SELECT_00,
			SELECT_01,
			SELECT_02,
			SELECT_03,
			SELECT_04,
			SELECT_05,
			SELECT_06,
			SELECT_07,
			CHKBOX_00,
			CHKBOX_01,
			CHKBOX_02,
			CHKBOX_03,
			CHKBOX_04,
			CHKBOX_05,
			CHKBOX_06,
			CHKBOX_07,
			PAGE_PREV,
			PAGE_NEXT,
			NUM,

			SELECT_TOP	= SELECT_00,	SELECT_BTM	= SELECT_07,	SELECT_NUM	= 8,
			CHKBOX_TOP	= CHKBOX_00,	CHKBOX_BTM	= CHKBOX_07,	CHKBOX_NUM	= 8,
			PAGE_TOP	= PAGE_PREV,	PAGE_BTM	= PAGE_NEXT,	PAGE_NUM	= 2,
			ACCE_1 = SELECT_00,	ACCE_8 = SELECT_07,	// AvatarEditScene での呼び名
		};
		private struct BtnInfo
		{
			public bool       	 	   isDisp;		// ボタンの表示可能状態
			public bool          	   isOperate;	// ボタンの操作可能状態
			public bool          	   isPress;		// ボタンのプレス状態
			public UISpriteButtonCtrl  btnCtrl;     // 共通データ->ボタンコントロール
			public AvatarFaceParts[]   partses;		// アクセサリを重ねるためのパーツ
			public BtnInfo(bool _isDisp, bool _isOperate,
						   bool _isPress)
			{
				isDisp      = _isDisp;
				isOperate   = _isOperate;
				isPress     = _isPress;
				btnCtrl     = null;
				partses     = null;
			}
		}
		static UISpriteButtonBuildInfo[] g_infoList	= new UISpriteButtonBuildInfo[] {
			// セレクトボタン
			new UISpriteButtonBuildInfo("BtnAS00", Vector3.zero, Vector2.zero,
										"avatar_editer_button_01_on", 
										"avatar_edit_button_03_off",
										"avatar_edit_button_03_on",
										"avatar_edit_button_03_on",
										"avatar_edit/button/avatar_edit_01.uss", string.Empty),
			new UISpriteButtonBuildInfo("BtnAS01", Vector3.zero, Vector2.zero,
										"avatar_editer_button_01_on", 
										"avatar_edit_button_03_off",
										"avatar_edit_button_03_on",
										"avatar_edit_button_03_on",
										"avatar_edit/button/avatar_edit_01.uss", "BtnAS00"),
			new UISpriteButtonBuildInfo("BtnAS02", Vector3.zero, Vector2.zero, 
										"avatar_editer_button_01_on", 
										"avatar_edit_button_03_off",
										"avatar_edit_button_03_on",
										"avatar_edit_button_03_on",
										"avatar_edit/button/avatar_edit_01.uss", "BtnAS00"),
			new UISpriteButtonBuildInfo("BtnAS03", Vector3.zero, Vector2.zero, 
										"avatar_editer_button_01_on", 
										"avatar_edit_button_03_off",
										"avatar_edit_button_03_on",
										"avatar_edit_button_03_on",
										"avatar_edit/button/avatar_edit_01.uss", "BtnAS00"),
			new UISpriteButtonBuildInfo("BtnAS04", Vector3.zero, Vector2.zero, 
										"avatar_editer_button_01_on", 
										"avatar_edit_button_03_off",
										"avatar_edit_button_03_on",
										"avatar_edit_button_03_on",
										"avatar_edit/button/avatar_edit_01.uss", "BtnAS00"),
			new UISpriteButtonBuildInfo("BtnAS05", Vector3.zero, Vector2.zero,  
										"avatar_editer_button_01_on", 
										"avatar_edit_button_03_off",
										"avatar_edit_button_03_on",
										"avatar_edit_button_03_on",
										"avatar_edit/button/avatar_edit_01.uss", "BtnAS00"),
			new UISpriteButtonBuildInfo("BtnAS06", Vector3.zero, Vector2.zero,  
										"avatar_editer_button_01_on", 
										"avatar_edit_button_03_off",
										"avatar_edit_button_03_on",
										"avatar_edit_button_03_on",
										"avatar_edit/button/avatar_edit_01.uss", "BtnAS00"),
			new UISpriteButtonBuildInfo("BtnAS07", Vector3.zero, Vector2.zero, 
										"avatar_editer_button_01_on", 
										"avatar_edit_button_03_off",
										"avatar_edit_button_03_on",
										"avatar_edit_button_03_on",
										"avatar_edit/button/avatar_edit_01.uss", "BtnAS00"),

			// チェックボックスボタン
			new UISpriteButtonBuildInfo("BtnAC00", Vector3.zero, Vector2.zero,  
										"button_04", "check_01_off", "check_01_on", "check_01_on",
										"common/button_01.uss", string.Empty),
			new UISpriteButtonBuildInfo("BtnAC01", Vector3.zero, Vector2.zero, 
										"button_04", "check_01_off", "check_01_on", "check_01_on",
										"common/button_01.uss", "BtnAC00"),
			new UISpriteButtonBuildInfo("BtnAC02", Vector3.zero, Vector2.zero,  
										"button_04", "check_01_off", "check_01_on", "check_01_on",
										"common/button_01.uss", "BtnAC00"),
			new UISpriteButtonBuildInfo("BtnAC03", Vector3.zero, Vector2.zero,  
										"button_04", "check_01_off", "check_01_on", "check_01_on",
										"common/button_01.uss", "BtnAC00"),
			new UISpriteButtonBuildInfo("BtnAC04", Vector3.zero, Vector2.zero,  
										"button_04", "check_01_off", "check_01_on", "check_01_on",
										"common/button_01.uss", "BtnAC00"),
			new UISpriteButtonBuildInfo("BtnAC05", Vector3.zero, Vector2.zero, 
										"button_04", "check_01_off", "check_01_on", "check_01_on",
										"common/button_01.uss", "BtnAC00"),
			new UISpriteButtonBuildInfo("BtnAC06", Vector3.zero, Vector2.zero,  
										"button_04", "check_01_off", "check_01_on", "check_01_on",
										"common/button_01.uss", "BtnAC00"),
			new UISpriteButtonBuildInfo("BtnAC07", Vector3.zero, Vector2.zero,  
										"button_04", "check_01_off", "check_01_on", "check_01_on",
										"common/button_01.uss", "BtnAC00"),

			// ページ送りボタン
			new UISpriteButtonBuildInfo("BtnAPP", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", 
										"avatar_edit_button_05_off",
										"avatar_edit_button_05_on",
										"avatar_edit_button_05_on",
										"avatar_edit/button/avatar_edit_01.uss", string.Empty),
			new UISpriteButtonBuildInfo("BtnAPN", Vector3.zero, Vector2.zero, "avatar_editer_button_01_on", 
										"avatar_edit_button_04_off",
										"avatar_edit_button_04_on",
										"avatar_edit_button_04_on",
										"avatar_edit/button/avatar_edit_01.uss", "BtnAPP"),
		};
		static Color g_msgColor	= Color.black;
		static UIMessageBuildInfo[] g_msgInfoList	= new UIMessageBuildInfo[] {
			// アバターエディタのページ数
			new UIMessageBuildInfo("MsgAP", Vector3.zero, Vector2.zero, string.Empty),

		};
		static Vector2[] g_selectButtonMarginRatio = new Vector2[] {
			// x : メニューからの横位置、y : メニューからの縦位置
			new Vector2(-0.875f, -1.625f), new Vector2(-0.875f, -2.6875f), 
			new Vector2(-0.875f, -3.75f), new Vector2(-0.875f, -4.8125f), 
			new Vector2(-0.875f, -5.875f), new Vector2(-0.875f, -6.9375f), 
			new Vector2(-0.875f, -8.0f), new Vector2(-0.875f, -9.0625f), 
		};
		static Vector2[] g_checkBoxButtonMarginRatio = new Vector2[] {
			// x : メニューからの横位置、y : メニューからの縦位置
			new Vector2(-2.0f, -1.625f), new Vector2(-2.0f, -2.6875f), 
			new Vector2(-2.0f, -3.75f), new Vector2(-2.0f, -4.8125f), 
			new Vector2(-2.0f, -5.875f), new Vector2(-2.0f, -6.9375f), 
			new Vector2(-2.0f, -8.0f), new Vector2(-2.0f, -9.0625f), 
		};
		static Vector2[] g_pageButtonMarginRatio = new Vector2[] {
			// x : チェックボックスの横位置広さからの横位置、y : メニューからの縦位置
			new Vector2(-3.181f, -1.0f), new Vector2(-1.0f, -1.0f), 
		};
		
		//メンバ変数
		private int page_;						// 現在のページ番号
		private int pageNum_;					// 全ページ数
		private int dispElemNum_;				// 表示要素数
		private BtnInfo[] btnInfoes_;			// 各ボタンの属性
		private UIMessageCtrl msgCtrl_;			// メッセージコントロール
		private TextTagParser parser_;			// テキストタグパーサー

		/*
		 * 
		 * 関数群
		 * 
		 * */
		/************************
		 * 
		 * 更新
		 * 
		 */
		public void Update()
		{
			// UIのセットと更新
			SetupButtonDisp();
			SetupMessageDisp();
		}
		/************************
		 * 
		 * UIの有効/無効の設定
		 * 
		 */
		public void SetUIEnable(bool isUIEnable)
		{
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UISpriteButtonCtrl btn = btnInfoes_[i].btnCtrl;
				if (btn != null) {
					btn.SetEnable(isUIEnable);
				}
			}
		}
		/************************
		 * 
		 * 表示の設定
		 * ※演出を付けない設定
		 * 
		 */
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		/************************
		 * 
		 * 表示の設定
		 * ※演出を付ける設定
		 * 
		 */
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_     = isDisp;
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UISpriteButtonCtrl btn = btnInfoes_[i].btnCtrl;
				if (btn != null) {
					btn.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
				}
				if (btnInfoes_[i].partses != null) {
					for (int j = 0; j < PARTS_MAX; j++) {
						AvatarFaceParts parts = btnInfoes_[i].partses[j];
						if (parts != null) {
							parts.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
						}
					}
				}
			}
			if (msgCtrl_ != null) {
				msgCtrl_.SetDisp(isDisp_ && (1 < pageNum_), isImmediately);
			}
		}
		/************************
		 * 
		 * 初期化
		 * 
		 */
		public void Init()
		{
			// ボタンの作成
			UIMng.GetInstance().AddSpriteButtonList(g_infoList);
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				btnInfoes_[i] = new BtnInfo(true, true, false);
				UISpriteButtonCtrl btn = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				if (btn != null) {
					btnInfoes_[i].btnCtrl = btn;
					btn.GetSprite().SetPosZIntervalPerPriority(BTN_INTV_PER_PRIO);
					btn.GetSprite().SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);
				}
			}

			// Messageパーツの作成
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[0].name_);
			if (msgCtrl_ != null) {
				msgCtrl_.SetColor(g_msgColor);
			}

			// FacePartsの作成
			CreateFaceParts();

			// テキストタグパーサー作成
			CreateTagParser();
			
			isDisp_     = false;
			isOperate_  = false;
			page_		= 0;
			pageNum_	= 0;
			dispElemNum_= 0;

			// UIのセットと更新
			SetupButtonDisp();
			SetupMessageDisp();
		}
		/************************
		 * 
		 * 終了
		 * 
		 */
		public void Term()
		{	
			// テキストタグパーサー破棄
			DestroyTagParser();

			// FacePartsの破棄
			DestroyFaceParts();

			// Messageパーツの破棄
			msgCtrl_ = null;
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);

			// ボタンの破棄
			if (btnInfoes_ != null) {
				btnInfoes_ = null;
			}
			UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
		}
		/************************
		 * 
		 * セットアップ
		 * 
		 */
		public void Setup()
		{
			int facePartsNum = 13;
			dispElemNum_ = facePartsNum;
			if (8 < dispElemNum_) {
				dispElemNum_ = 8;
			}
			page_		= 0;
			pageNum_	= (facePartsNum + 8 - 1) / 8;

			//パーツの作成
			CreateFaceParts();
		}
		/************************
		 * 
		 * ページの設定
		 * 
		 */
		public void SetPage(int page)
		{
			page_     = page;
			if (page_ < 0) {
				page_ = 0;
			}
			else if (pageNum_ <= page_) {
				page_ = pageNum_ - 1;
			}
			
			int facePartsNum = 13;
			dispElemNum_ = facePartsNum - 8 * page;
			if (dispElemNum_ < 0) {
				dispElemNum_ = 0;
			}
			else if (8 < dispElemNum_) {
				dispElemNum_ = 8;
			}

			// 選択ボタンに対するページ変更
			if (btnInfoes_ != null) {
				for (int i = 0; i < (int)BTN_ID.NUM; i++) {
					if ((int)BTN_ID.SELECT_TOP <= i && i <= (int)BTN_ID.SELECT_BTM) {
						int FacePartsNo = 8 * page_ + i;
						if (facePartsNum <= FacePartsNo) {
							FacePartsNo = 0;
						}
						if (btnInfoes_[i].partses != null) {
							for (int j = 0; j < PARTS_MAX; j++) {
								AvatarFaceParts parts = btnInfoes_[i].partses[j];
								if (parts != null) {
									if (j == 0) {
										parts.SetAnimIndex(PARTS_HAIR_FACELINE_ANIM_INDEX);
									}
									else {
										parts.SetAnimIndex(FacePartsNo);
									}
									parts.ReevalAnim();
								}
							}
						}
					}
				}
			}
			if (msgCtrl_ != null && 1 < pageNum_) {
				TextObj textObj = TextMng.GetTextObj("MES_AvatarEdit_FacePartsPage");
                parser_.SetPresetText(0, (1 + page_).ToString());
                parser_.SetPresetText(1, pageNum_.ToString());
				msgCtrl_.StartMessage(parser_.ParseText(textObj.GetDispText(0)));
			}
		}
		/************************
		 * 
		 * ページ番号の取得
		 * 
		 */
		public int GetPage()
		{
			return page_;
		}
		/************************
		 * 
		 * ページ数の取得
		 * 
		 */
		public int GetPageNum()
		{
			return pageNum_;
		}
		/************************
		 * 
		 * 全ボタンのリセット
		 * 
		 */
		public void ResetAllButton()
		{
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UISpriteButtonCtrl btn = btnInfoes_[i].btnCtrl;
				if (btn != null) {
					btn.Reset();
				}
			}
		}
		/************************
		 * 
		 * ボタンの表示可能状態の設定
		 * 
		 */
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			btnInfoes_[(int)id].isDisp = isDisp;
		}
		/************************
		 * 
		 * ボタンの操作可能状態の設定
		 * 
		 */
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			btnInfoes_[(int)id].isOperate = isOperate;
		}
		/************************
		 * 
		 * ボタンのプレス状態の設定
		 * 
		 */
		public void SetButtonPress(BTN_ID id, bool isPress)
		{
			btnInfoes_[(int)id].isPress = isPress;
		}
		/************************
		 * 
		 * ボタンの決定を取得
		 * 
		 */
		public bool IsButtonDecide(BTN_ID id)
		{
			UISpriteButtonCtrl btn = btnInfoes_[(int)id].btnCtrl;
			if (btn != null) {
				return btn.IsDecide();
			}
			return false;
		}
		/************************
		 * 
		 * ボタン表示のセットアップ
		 * 
		 */
		private void SetupButtonDisp()
		{
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UISpriteButtonCtrl btn = btnInfoes_[i].btnCtrl;
				bool      isDispElem = false;		// 要素として表示可能な状態か
				bool      isVisibleBtn = true;		// 押しボタンとして表示可能な状態か
				if ((int)BTN_ID.SELECT_TOP <= i && i <= (int)BTN_ID.SELECT_BTM) {
					isDispElem = (i < dispElemNum_);
				}
				else if ((int)BTN_ID.CHKBOX_TOP <= i && i <= (int)BTN_ID.CHKBOX_BTM) {
					isDispElem = (i - (int)BTN_ID.CHKBOX_TOP < dispElemNum_);
				}
				else if ((int)BTN_ID.PAGE_TOP <= i && i <= (int)BTN_ID.PAGE_BTM) {
					isDispElem = (2 <= pageNum_);
					if (i == (int)BTN_ID.PAGE_PREV) {
						isVisibleBtn = (0 < page_);
					}
					else if (i == (int)BTN_ID.PAGE_NEXT) {
						isVisibleBtn = (page_ < pageNum_ - 1);
					}
				}
				bool    isDispBtn    = (isDisp_    && btnInfoes_[i].isDisp    &&  isDispElem);
				bool    isInputBtn   = (isOperate_ && btnInfoes_[i].isOperate && isDispElem && isVisibleBtn);
				bool    isOffAnimOn  = ((UIMng.GetInstance().GetFocusControl() == btn)
									    || btnInfoes_[i].isPress || !isInputBtn);
				btn.SetEnable(true);
				btn.SetDisp(isDispBtn);
				btn.SetInput(isInputBtn);
				Vector3 dispPos = GetButtonSuitableDispPos( (BTN_ID)i );
				Vector2 dispSize = GetButtonSuitableDispSize( (BTN_ID)i );
				Vector3 dispScale = GetButtonSuitableDispScale( (BTN_ID)i );
				btn.SetPos(dispPos);
				btn.SetScale(dispScale);
				btn.SetOffAnimNo( (isOffAnimOn)? g_infoList[i].animNameOn_ : g_infoList[i].animNameOff_ );
				
				if (btnInfoes_[i].partses != null) {
					for (int j = 0; j < PARTS_MAX; j++) {
						AvatarFaceParts parts = btnInfoes_[i].partses[j];
						if (parts != null) {
							Vector3 facePartsDispPos = Vector3.zero;
							Vector3 facePartsDispScale = Vector3.zero;
							facePartsDispPos.x = dispPos.x + dispSize.x * (-0.06f);	// 距離が近すぎるので枠の幅に応じて横にずらす
							facePartsDispPos.y = dispPos.y + dispSize.y * (-0.30f);	// 距離が近すぎるので枠の高さに応じて下にずらす
							facePartsDispScale.x = dispScale.x * 0.4f;				// 元がでかいので小さくする
							facePartsDispScale.y = dispScale.y * 0.4f;				// 元がでかいので小さくする

							if (parts.GetPartsType() == AvatarFaceParts.PARTS_TYPE.ACCESSORY) {
								if (j != 0) {
									// アクセサリのセレクトにおける、アクセサリ自身位置の補正
									int FacePartsNo = 8 * page_ + i;
									int facePartsSelectNo = GetSelectPartsNo(FacePartsNo);
									AvatarFaceParts.ACCESSORY_TYPE accessoryType =
										AvatarFacePrefab.GetAccessoryTypeByIndex(facePartsSelectNo);
									if (accessoryType == AvatarFaceParts.ACCESSORY_TYPE.MUSTACHE) {
										facePartsDispPos.y += 128.0f * facePartsDispScale.y * 0.27f;
									}
								}
							}
							
							if (isOffAnimOn) {
								facePartsDispPos.x += dispSize.x * 0.05f;			// ボタンが押された状態の場合、ボタンの押し込み分ずらさなければならない
								facePartsDispPos.y += dispSize.y * (-0.05f);		// ボタンが押された状態の場合、ボタンの押し込み分ずらさなければならない
							}
							facePartsDispPos.z = (j == 0)? PARTS_B_POS_Z : PARTS_F_POS_Z;
							facePartsDispScale.z = 1.0f;
							parts.SetDisp(isDispBtn);
							parts.SetDispOffset(facePartsDispPos);
							parts.SetScale(facePartsDispScale);
							parts.Update();
						}
					}
				}
			}
		}

		/************************
		 * ボタンの大きさを合わせる
		 * ************/
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2 HomeBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 BtnDispSize = GetButtonSuitableDispSize(id);
			Vector3 BtnDispPos = new Vector3();
			Vector2 Resolution  = GameConst.GetResolution();
			float   Ratio   = GameConst.GetResolutionRatio();
			if (BTN_ID.SELECT_TOP <= id && id <= BTN_ID.SELECT_BTM) {
				Vector2 MarginRatio = g_selectButtonMarginRatio[(int)id];

				BtnDispPos.x = (Resolution.x / Ratio) * 0.5f
							   + BtnDispSize.x * MarginRatio.x;
				BtnDispPos.y = (Resolution.y / Ratio) * 0.5f - HomeBarSize.y
							   + BtnDispSize.y * MarginRatio.y;
				BtnDispPos.z = AvatarEditAccessory.BTN_POS_Z;
			}
			else if (BTN_ID.CHKBOX_TOP <= id && id <= BTN_ID.CHKBOX_BTM) {
				Vector2 MarginRatio = g_checkBoxButtonMarginRatio[(int)id - (int)BTN_ID.CHKBOX_TOP];

				BtnDispSize = GetButtonSuitableDispSize(BTN_ID.SELECT_00);
				BtnDispPos.x = (Resolution.x / Ratio) * 0.5f
							   + BtnDispSize.x * MarginRatio.x;
				BtnDispPos.y = (Resolution.y / Ratio) * 0.5f - HomeBarSize.y
							   + BtnDispSize.y * MarginRatio.y;
				BtnDispPos.z = AvatarEditAccessory.BTN_POS_Z;
			}
			else if (BTN_ID.PAGE_TOP <= id && id <= BTN_ID.PAGE_BTM) {
				Vector2 MarginRatio = g_pageButtonMarginRatio[(int)id - (int)BTN_ID.PAGE_TOP];

				BtnDispPos.x = (Resolution.x / Ratio) * 0.5f
							   + BtnDispSize.x * MarginRatio.x;
				BtnDispPos.y = (Resolution.y / Ratio) * 0.5f - HomeBarSize.y
							   + BtnDispSize.y * MarginRatio.y;
				BtnDispPos.z = AvatarEditAccessory.BTN_POS_Z;
			}
			else {
				BtnDispPos = Vector3.zero;
			}
			return BtnDispPos;
		}
		/************************
		 * ボタンの大きさを合わせる
		 * ************/
		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 BtnDispSize;
			Vector2 BtnBaseSize;
			Vector2 Resolution  = GameConst.GetResolution();
			float   Ratio   = GameConst.GetResolutionRatio();
			float   DpiRatio = GameConst.GetDpiRatio();
			if (BTN_ID.SELECT_TOP <= id && id <= BTN_ID.SELECT_BTM) {
				BtnBaseSize.x = SELECT_BTN_RES_SIZE_X;
				BtnBaseSize.y = SELECT_BTN_RES_SIZE_Y;
			}
			else if (BTN_ID.CHKBOX_TOP <= id && id <= BTN_ID.CHKBOX_BTM) {
				BtnBaseSize.x = CHKBOX_BTN_DISP_SIZE_X;
				BtnBaseSize.y = CHKBOX_BTN_DISP_SIZE_Y;
			}
			else if (BTN_ID.PAGE_TOP <= id && id <= BTN_ID.PAGE_BTM) {
				BtnBaseSize.x = PAGE_BTN_RES_SIZE_X;
				BtnBaseSize.y = PAGE_BTN_RES_SIZE_Y;
			}
			else {
				BtnBaseSize = Vector2.zero;
			}
			BtnDispSize.x = (BtnBaseSize.x / Ratio) * DpiRatio;
			BtnDispSize.y = (BtnBaseSize.y / Ratio) * DpiRatio;

			// 大きさ調整
			Vector2 HomeBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 MenuBarSize = AvatarEditMenu.GetBarSuitableDispSize();
			float DispSizeHeightLimit =
				Resolution.y / Ratio - (HomeBarSize.y + MenuBarSize.y);
			float DispSizeHeightLimitId;
			if (BTN_ID.SELECT_TOP <= id && id <= BTN_ID.SELECT_BTM) {
				DispSizeHeightLimitId = DispSizeHeightLimit * SELECT_BTN_DISP_RATIO_MAX_Y;
			}
			else if (BTN_ID.CHKBOX_TOP <= id && id <= BTN_ID.CHKBOX_BTM) {
				DispSizeHeightLimitId = DispSizeHeightLimit * SELECT_BTN_DISP_RATIO_MAX_Y
										* CHKBOX_BTN_DISP_SIZE_X / SELECT_BTN_RES_SIZE_X;
			}
			else if (BTN_ID.PAGE_TOP <= id && id <= BTN_ID.PAGE_BTM) {
				DispSizeHeightLimitId = DispSizeHeightLimit * SELECT_BTN_DISP_RATIO_MAX_Y
										* PAGE_BTN_RES_SIZE_X / SELECT_BTN_RES_SIZE_X;
			}
			else {
				DispSizeHeightLimitId = 0.0f;
			}
			if (DispSizeHeightLimitId < BtnDispSize.y) {
				BtnDispSize.x *= DispSizeHeightLimitId / BtnDispSize.y;
				BtnDispSize.y = DispSizeHeightLimitId;
			}

			return BtnDispSize;
		}
		/************************
		 * ボタンの大きさを合わせる
		 * ************/
		private Vector3 GetButtonSuitableDispScale(BTN_ID id)
		{
			Vector3 BtnDispScale;
			Vector2 BtnDispSize = GetButtonSuitableDispSize(id);
			if (BTN_ID.SELECT_TOP <= id && id <= BTN_ID.SELECT_BTM) {
				BtnDispScale.x = BtnDispSize.x / SELECT_BTN_RES_SIZE_X;
				BtnDispScale.y = BtnDispSize.y / SELECT_BTN_RES_SIZE_Y;
			}
			else if (BTN_ID.CHKBOX_TOP <= id && id <= BTN_ID.CHKBOX_BTM) {
				BtnDispScale.x = BtnDispSize.x / CHKBOX_BTN_RES_SIZE_X;
				BtnDispScale.y = BtnDispSize.y / CHKBOX_BTN_RES_SIZE_Y;
			}
			else if (BTN_ID.PAGE_TOP <= id && id <= BTN_ID.PAGE_BTM) {
				BtnDispScale.x = BtnDispSize.x / PAGE_BTN_RES_SIZE_X;
				BtnDispScale.y = BtnDispSize.y / PAGE_BTN_RES_SIZE_Y;
			}
			else {
				BtnDispScale.x = 0.0f;
				BtnDispScale.y = 0.0f;
			}
			BtnDispScale.z = 1.0f;
			return BtnDispScale;
		}

		/************************
		 * アクセサリパーツを作る
		 * 基本的に髪首下のアクセサリ以外のレイヤーに表示させているので、
		 * 
		 * 択ボタンのモード用		０：髪或いは輪郭のパーツレイヤー上部
		 * 択ボタンに重ねて表示し、
		 * チェックボックスによるアクセサリパーツ表示
		 * のモード用				１：選択指定されたアクセサリパーツ
		 * 
		 * ************/
		private void CreateFaceParts()
		{
			DestroyFaceParts();

			if (btnInfoes_ != null) {
				for (int i = 0; i < (int)BTN_ID.NUM; i++) {
					if ((int)BTN_ID.SELECT_TOP <= i && i <= (int)BTN_ID.SELECT_BTM) {
						btnInfoes_[i].partses      = new AvatarFaceParts[PARTS_MAX];
						solritor.Debug.Assert(btnInfoes_[i].partses != null);
						for (int j = 0; j < PARTS_MAX; j++) {
							AvatarFaceParts.PARTS_TYPE PartsType;
							int PartsAnimNo = 0;
							if (j == 0) {
								PartsType = AvatarFaceParts.PARTS_TYPE.FACELINE;
								btnInfoes_[i].partses[j] = new AvatarFaceParts(PartsType,
																			   PartsAnimNo, 0);
							}
							else {
								PartsType = AvatarFaceParts.PARTS_TYPE.ACCESSORY;
								btnInfoes_[i].partses[j] = new AvatarFaceParts(PartsType,
																			   PartsAnimNo, 0);
							}
						}
					}
				}
			}
		}
		/************************
		 * アクセサリパーツを破棄する
		 * ************/
		private void DestroyFaceParts()
		{
			if (btnInfoes_ != null) {
				// とりあえず逆の順番で破棄
				for (int i = (int)BTN_ID.NUM - 1; 0 <= i; i--) {
					if (btnInfoes_[i].partses != null) {
						for (int j = PARTS_MAX - 1; 0 <= j; j--) {
							if (btnInfoes_[i].partses[j] != null) {
								btnInfoes_[i].partses[j].PreDestroy();
								btnInfoes_[i].partses[j] = null;
							}
						}
						btnInfoes_[i].partses = null;
					}
				}
			}
		}

		private void SetupMessageDisp()
		{
			if (msgCtrl_ != null) {
				UIMessageCtrl msgCtrl = msgCtrl_;
				bool isDest = (isDisp_ && (1 < pageNum_));
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDest);
				Vector3 msgPos = GetMessageSuitableDispPos();
				Vector3 msgScale = GetMessageSuitableDispScale();
				msgCtrl.SetPos(msgPos);
				msgCtrl.SetScale(msgScale);
			}
		}

		private Vector3 GetMessageSuitableDispPos()
		{
			// ページ送りボタンの高さを基準にして、高さを合わせる。
			Vector3 prevBtnDispPos = GetButtonSuitableDispPos(BTN_ID.PAGE_PREV);
			Vector3 nextBtnDispPos = GetButtonSuitableDispPos(BTN_ID.PAGE_NEXT);
			Vector3 msgDispPos;

			msgDispPos.x = (prevBtnDispPos.x + nextBtnDispPos.x) * 0.5f;
			msgDispPos.y = (prevBtnDispPos.y + nextBtnDispPos.y) * 0.5f;
			msgDispPos.z = AvatarEditAccessory.MSG_POS_Z;
			return msgDispPos;
		}

		private Vector3 GetMessageSuitableDispScale()
		{
			Vector3 msgScale;

			// 画面に合わせてサイズの調整。
			Vector3 selectBtnScale = GetButtonSuitableDispSize(BTN_ID.SELECT_00); 
			msgScale.x = 0.8888889f * selectBtnScale.y / SELECT_BTN_RES_SIZE_Y;
			msgScale.y = msgScale.x; 
			msgScale.z = 1.0f;
			return msgScale;
		}

		public int GetSelectPartsNo(int selectNo)
		{
			return selectNo;
		}
		public int GetPartsSelectNo(int partsNo)
		{
			return partsNo;
		}

        /**
         * テキストタグパーサー作成
         */
        private void CreateTagParser()
        {
            // 作成
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }

        /**
         * テキストタグパーサー破棄
         */
        private void DestroyTagParser()
        {
            // 破棄
            if (parser_ != null) {
                parser_.PreDestroy();
                parser_ = null;
            }
        }
	}

}

// EOF
