/*
 * Builds and drives an effect viewer's menu of three sprite buttons and two pairs of title and
 * value messages. Each control is registered with UIMng and looked up again by name on every use.
 * Init registers them and starts hidden, Update reapplies visibility, input, position and scale
 * from the inherited flags combined with per-button flags, and Term unregisters them. The owning
 * scene polls IsButtonDecide, clears presses with ResetAllButton and pushes text through
 * SetValueMessage. The static tables are indexed by BTN_ID or PROP_ID, so each must keep one entry
 * per enum value in enum order.
 */
using UnityEngine;
using System;

namespace Pelrania
{
	//------------------------------------------------------------------------------
	//!
	//! 演出ビューワメニュークラス.
	//!
	//------------------------------------------------------------------------------
	public class EffectViewMenu : EffectViewPartsBase
	{
		/// <summary>
		/// Values index g_infoList, g_propButtonPos and btnInfoes_, and NUM is their count, 3.
		/// PROP_TOP to PROP_BTM spans indexes 0 to 2, the range SetupButtonDisp treats as property
		/// buttons.
		/// </summary>
		public enum BTN_ID
		{
			EFFECTID_PREV	= 0,
			EFFECTID_NEXT,
			CONTROL_PLAY,

			NUM,

			PROP_TOP		= EFFECTID_PREV,
			PROP_BTM		= CONTROL_PLAY,
			PROP_NUM		= NUM,
		}

		/// <summary>
		/// Indexes the title and value message tables and their position tables; NUM is 2.
		/// </summary>
		public enum PROP_ID
		{
			EFFECTID		= 0,
			CONTROL,

			NUM,
		}

		//! メニュー関連定義.
		const float POS_Y_BASE			= -280.0f;

		const float POS_Z				= -10.0f;
		/// <summary>
		/// Messages sit one unit further along negative z than the buttons, at -11 against -10.
		/// </summary>
		const float MSG_POS_Z			= POS_Z - 1.0f;

		const float BTN_RES_SIZE_X		= 40.0f;
		const float BTN_RES_SIZE_Y		= 40.0f;

		/// <summary>
		/// Buttons are drawn at twice their 40-unit resource size, 80 by 80, so BTN_SCALE_X and
		/// BTN_SCALE_Y both come to 2.0.
		/// </summary>
		const float BTN_DISP_SIZE_X		= BTN_RES_SIZE_X * 2.0f;
		const float BTN_DISP_SIZE_Y		= BTN_RES_SIZE_Y * 2.0f;

		const float BTN_SCALE_X			= BTN_DISP_SIZE_X / BTN_RES_SIZE_X;
		const float BTN_SCALE_Y			= BTN_DISP_SIZE_Y / BTN_RES_SIZE_Y;

		/// <summary>
		/// Message scales are relative to the 40-unit button resource: titles get 20 / 40 = 0.5 and
		/// values get 15 / 40 = 0.375.
		/// </summary>
		const float TITLE_MSG_SCALE_X	= 20.0f / BTN_RES_SIZE_X;
		const float TITLE_MSG_SCALE_Y	= 20.0f / BTN_RES_SIZE_Y;

		const float VALUE_MSG_SCALE_X	= 15.0f / BTN_RES_SIZE_X;
		const float VALUE_MSG_SCALE_Y	= 15.0f / BTN_RES_SIZE_Y;

		/// <summary>
		/// Per-button flags that SetupButtonDisp ANDs with the menu-wide isDisp_ and isOperate_.
		/// </summary>
		struct BtnInfo
		{
			public bool	isDisp;
			public bool	isOperate;

			public BtnInfo(bool _isDisp, bool _isOperate)
			{
				isDisp		= _isDisp;
				isOperate	= _isOperate;
			}
		};
		/// <summary>
		/// Allocated in Init with one entry per BTN_ID and set to null in Term.
		/// </summary>
		BtnInfo[]				btnInfoes_;

		/// <summary>
		/// Button build info in BTN_ID order; the name_ of each entry is the key later passed to
		/// SearchControlByName.
		/// </summary>
		static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]{
			new UISpriteButtonBuildInfo("BtnMnIP", new Vector3(0.0f, 0.0f, 0.0f), Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_05_off", "avatar_edit_button_05_on", "avatar_edit_button_05_on", "avatar_edit/button/avatar_edit_01.uss", string.Empty),
				new UISpriteButtonBuildInfo("BtnMnIN", new Vector3(0.0f, 0.0f, 0.0f), Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_04_off", "avatar_edit_button_04_on", "avatar_edit_button_04_on", "avatar_edit/button/avatar_edit_01.uss", "BtnMnIP"),
				new UISpriteButtonBuildInfo("BtnMnCP", new Vector3(0.0f, 0.0f, 0.0f), Vector2.zero, "avatar_editer_button_01_on", "avatar_edit_button_04_off", "avatar_edit_button_04_on", "avatar_edit_button_04_on", "avatar_edit/button/avatar_edit_01.uss", "BtnMnIP"),
		};

		/// <summary>
		/// Button positions by BTN_ID. With POS_Y_BASE at -280, the y values work out to 300, 300
		/// and 360.
		/// </summary>
		static Vector2[]			g_propButtonPos		= new Vector2[]{
			new Vector2(-130.0f,	-POS_Y_BASE + 20.0f),
			new Vector2( -50.0f,	-POS_Y_BASE + 20.0f),
			new Vector2(-120.0f,	-POS_Y_BASE + 80.0f),
		};

		/// <summary>
		/// Title texts are fixed here, unlike the value messages, which start empty and are filled
		/// through SetValueMessage.
		/// </summary>
		static UIMessageBuildInfo[] g_titleMsgInfoList = new UIMessageBuildInfo[]{
			new UIMessageBuildInfo("MsgMnIT", new Vector3(0.0f, 0.0f, 0.0f), new Vector2(1.0f, 1.0f), "エフェクト"),
			new UIMessageBuildInfo("MsgMnCT", new Vector3(0.0f, 0.0f, 0.0f), new Vector2(1.0f, 1.0f), "再生"),
		};

		static UIMessageBuildInfo[] g_valueMsgInfoList = new UIMessageBuildInfo[]{
			new UIMessageBuildInfo("MsgMnIV", new Vector3(0.0f, 0.0f, 0.0f), new Vector2(1.0f,	1.0f), string.Empty),
			new UIMessageBuildInfo("MsgMnCV", new Vector3(0.0f, 0.0f, 0.0f), new Vector2(1.0f,	1.0f), string.Empty),
		};

		/// <summary>
		/// Title y values are 310 and 370, 10 above each row's buttons; the value messages at 290
		/// and 350 sit 10 below them.
		/// </summary>
		static Vector2[]			g_titleMsgPos		= new Vector2[]{
			new Vector2(-210.0f,  -POS_Y_BASE + 30.0f),
			new Vector2(-210.0f,  -POS_Y_BASE + 90.0f),
		};

		static Vector2[]			g_valueMsgPos		= new Vector2[]{
			new Vector2(-210.0f,	-POS_Y_BASE + 10.0f),
			new Vector2(-210.0f,	-POS_Y_BASE + 70.0f),
		};


		//------------------------------------------------------------------------------
		//!
		//! 個別の更新処理.
		//!
		//------------------------------------------------------------------------------
		public void Update()
		{
			// Reapplies every control's state each frame, so changes made through SetDisp,
			// SetOperate or the per-button setters show on the next Update.
			SetupButtonDisp();
			SetupTitleMessageDisp();
			SetupValueMessageDisp();
		}

		//------------------------------------------------------------------------------
		//!
		//! 個別の初期化処理.
		//!
		//------------------------------------------------------------------------------
		public void Init()
		{
			UIMng.GetInstance().AddSpriteButtonList(g_infoList);

			// Every button starts with its own flags true, so the menu-wide flags alone decide its
			// state until a caller narrows it.
			btnInfoes_	= new BtnInfo[(int)BTN_ID.NUM];
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				btnInfoes_[i] = new BtnInfo(true, true);
			}

			UIMng.GetInstance().AddMessageList(g_titleMsgInfoList);
			UIMng.GetInstance().AddMessageList(g_valueMsgInfoList);

			// Overrides the base constructor's true values, so the menu starts hidden and ignoring
			// input until its owner enables it.
			isDisp_		= false;
			isOperate_	= false;

			// Runs after AddSpriteButtonList so the name lookups find the registered buttons. Only
			// the buttons are applied here; the messages wait for the first Update.
			SetupButtonDisp();
		}

		//------------------------------------------------------------------------------
		//!
		//! 個別の破棄処理.
		//!
		//------------------------------------------------------------------------------
		public void Term()
		{
			// Unregisters in the reverse order of Init: value messages, then title messages, then
			// buttons.
			UIMng.GetInstance().DeleteMessageList(g_valueMsgInfoList);
			UIMng.GetInstance().DeleteMessageList(g_titleMsgInfoList);

			if (btnInfoes_ != null) {
				btnInfoes_ = null;
			}

			UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
		}

		//------------------------------------------------------------------------------
		//!
		//! 個別の全ボタンをリセット(決定解除).
		//!
		//------------------------------------------------------------------------------
		public void ResetAllButton()
		{
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				// A name that finds no control is skipped instead of being reset.
				UISpriteButtonCtrl buttonCtrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				if (buttonCtrl != null) {
					buttonCtrl.Reset();
				}
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! ボタンの表示/非表示を設定.
		//!
		//------------------------------------------------------------------------------
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			// Only records the flag, and the control changes on the next Update. id must be below
			// BTN_ID.NUM, and btnInfoes_ exists only between Init and Term.
			btnInfoes_[(int)id].isDisp	= isDisp;
		}

		//------------------------------------------------------------------------------
		//!
		//! ボタンの操作許可/拒否を設定.
		//!
		//------------------------------------------------------------------------------
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			btnInfoes_[(int)id].isOperate	= isOperate;
		}

		//------------------------------------------------------------------------------
		//!
		//! ボタンが決定されているかどうか.
		//!
		//------------------------------------------------------------------------------
		public bool IsButtonDecide(BTN_ID id)
		{
			// Returns false when no control is registered under the button's name, for example
			// before Init or after Term.
			UISpriteButtonCtrl buttonCtrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[(int)id].name_);
			if (buttonCtrl != null) {
				return buttonCtrl.IsDecide();
			}
			return false;
		}

		//------------------------------------------------------------------------------
		//!
		//! ボタンの表示制御.
		//!
		//------------------------------------------------------------------------------
		private void SetupButtonDisp()
		{
			for (int i = 0; i < (int)(BTN_ID.NUM); ++i) {
				UISpriteButtonCtrl buttonCtrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);

				bool isProp = false;
				if (i >= (int)BTN_ID.PROP_TOP && i <= (int)BTN_ID.PROP_BTM) {
					isProp = true;
				}

				buttonCtrl.SetEnable(true);
				// Three conditions are ANDed: with isDisp_ true but btnInfoes_[i].isDisp false,
				// that button is hidden, and the same holds for input.
				buttonCtrl.SetDisp(	isDisp_    && btnInfoes_[i].isDisp    && isProp);
				buttonCtrl.SetInput(isOperate_ && btnInfoes_[i].isOperate && isProp);

				Vector3 pos;
				// Buttons in the property range take x and y from g_propButtonPos with the shared
				// POS_Z; any outside it keep the position from their build info.
				if (i >= (int)BTN_ID.PROP_TOP && i <= (int)BTN_ID.PROP_BTM) {
					pos.x = g_propButtonPos[i].x;
					pos.y = g_propButtonPos[i].y;
					pos.z = POS_Z;
				} else {
					pos = g_infoList[i].pos_;
				}
				// The same 2.0 scale is applied to every button each frame.
				Vector3 scale = new Vector3(BTN_SCALE_X, BTN_SCALE_Y, 1.0f);
				
				buttonCtrl.SetPos(pos);
				buttonCtrl.SetScale(scale);
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! タイトルメッセージの表示制御.
		//!
		//------------------------------------------------------------------------------
		private void SetupTitleMessageDisp()
		{
			for (int i = 0; i < (int)PROP_ID.NUM; ++i) {
				UIMessageCtrl messageCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_titleMsgInfoList[i].name_);

				// Titles follow only the menu-wide isDisp_; they have no per-entry flags and no
				// input setting.
				messageCtrl.SetEnable(true);
				messageCtrl.SetDisp(	isDisp_);

				Vector3 pos		= new Vector3(g_titleMsgPos[i].x, g_titleMsgPos[i].y, MSG_POS_Z);
				Vector3 scale	= new Vector3(TITLE_MSG_SCALE_X, TITLE_MSG_SCALE_Y, 1.0f);
				
				messageCtrl.SetPos(pos);
				messageCtrl.SetScale(scale);
				messageCtrl.SetColor(Color.white);
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! パラメータメッセージの表示制御.
		//!
		//------------------------------------------------------------------------------
		private void SetupValueMessageDisp()
		{
			for (int i = 0; i < (int)PROP_ID.NUM; ++i) {
				UIMessageCtrl messageCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_valueMsgInfoList[i].name_);

				messageCtrl.SetEnable(true);
				messageCtrl.SetDisp(	isDisp_);

				Vector3 pos		= new Vector3(g_valueMsgPos[i].x, g_valueMsgPos[i].y, MSG_POS_Z);
				// Same layout as the titles, but with the smaller 0.375 scale and the lower row
				// positions.
				Vector3 scale	= new Vector3(VALUE_MSG_SCALE_X, VALUE_MSG_SCALE_Y, 1.0f);
				
				messageCtrl.SetPos(pos);
				messageCtrl.SetScale(scale);
				messageCtrl.SetColor(Color.white);
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! 個別の入力メッセージを設定
		//!
		//------------------------------------------------------------------------------
		public void SetValueMessage(PROP_ID propId, String message)
		{
			// propId selects the value message; the scene sends animFileName to PROP_ID.EFFECTID
			// and the frame counter to PROP_ID.CONTROL.
			UIMessageCtrl messageCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_valueMsgInfoList[(int)propId].name_);
			messageCtrl.StartMessage(message);
		}
	}
}
