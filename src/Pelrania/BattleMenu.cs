/*
 * Creates the skip, AI and auto-AI window buttons with their labels, plus a turn-count message,
 * and lays all of them out on every Update. The buttons form a row at the bottom right above the
 * home tab, sized from targetSize_, and each label follows its button and scales with its height.
 * Callers set per-button visibility, the target size and the turn display position, then poll
 * IsButtonDecide and call ResetAllButton. msgCtrls_ has one more slot than there are buttons:
 * index BTN_ID.NUM holds the turn message.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// バトルのメニュー（スキップ・AIボタンとターン数表示）
	/// ボタンは画面右下、ホームタブの上に右から AI・SKIP・AUTO_AI の順に並ぶ
	/// </summary>
	public class BattleMenu : BattlePartsBase
	{
		public enum BTN_ID
		{
			SKIP,
			AI,
			AUTO_AI,

			NUM
		}

		private const float BTN_POS_Z = -16.5f;
		private const float MSG_POS_Z = -16.52f;
		private const float MSG_RES_SIZE_Y = 64.0f;	// メッセージの原寸Ｙ
		private const float MARGIN = 8.0f;			// 画面端・ボタン間の余白

		/// <summary>
		/// Entries are indexed by BTN_ID, so their order must match the enum.
		/// </summary>
		static UIWindowButtonBuildInfo[] g_btnInfoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo("WinBMSkp", Vector3.zero, Vector2.zero, GameConst.CommonBattleButtonsUvs, true, 0, 1, 2, "common_battle/common_battle", string.Empty),
			new UIWindowButtonBuildInfo("WinBMAI", Vector3.zero, Vector2.zero, GameConst.CommonBattleButtonsUvs, true, 0, 1, 2, "common_battle/common_battle", "WinBMSkp"),
			new UIWindowButtonBuildInfo("WinBMAAI", Vector3.zero, Vector2.zero, GameConst.CommonBattleButtonsUvs, true, 0, 1, 2, "common_battle/common_battle", "WinBMSkp"),
		};
		/// <summary>
		/// The first three entries line up with g_btnInfoList by index. The last has no text key
		/// and is filled in by SetTurnNum.
		/// </summary>
		static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo("MsgBMSkp", Vector3.zero, Vector2.one, "MES_Battle_Menu_Skip", TextMng.TextSetID.Game),
			new UIMessageBuildInfo("MsgBMAI", Vector3.zero, Vector2.one, "MES_Battle_Menu_AI", TextMng.TextSetID.Game),
			new UIMessageBuildInfo("MsgBMAAI", Vector3.zero, Vector2.one, "MES_Battle_Menu_AutoAI", TextMng.TextSetID.Game),
			new UIMessageBuildInfo("MsgBMTur", Vector3.zero, Vector2.one, string.Empty),
		};

		private UIWindowButtonCtrl[] btnCtrls_;
		private UIMessageCtrl[] msgCtrls_;
		private bool[] isBtnDisp_;
		private Vector2 targetSize_;
		private Vector3 turnPos_;
		private Vector2 turnSize_;
		/// <summary>
		/// Starting at -1 lets the first SetTurnNum call through; later calls with the same number
		/// skip re-parsing.
		/// </summary>
		private int turnNum_ = -1;
		private TextTagParser parser_;

		public BattleMenu()
		{
			UIMng.GetInstance().AddWindowButtonList(g_btnInfoList);
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			btnCtrls_ = new UIWindowButtonCtrl[(int)BTN_ID.NUM];
			msgCtrls_ = new UIMessageCtrl[g_msgInfoList.Length];
			isBtnDisp_ = new bool[(int)BTN_ID.NUM];
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				btnCtrls_[i] = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_btnInfoList[i].name_);
			}
			for (int i = 0; i < msgCtrls_.Length; i++) {
				msgCtrls_[i] = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
			}
			parser_ = new TextTagParser();
			// The default target of 256x64 gives 128x64 buttons until SetButtonTargetSize is
			// called.
			targetSize_ = new Vector2(256.0f, 64.0f);
		}

		public void PreDestroy()
		{
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			UIMng.GetInstance().DeleteWindowButtonList(g_btnInfoList);
			parser_.PreDestroy();
			btnCtrls_ = null;
			msgCtrls_ = null;
		}

		public void SetUIEnable(bool isUIEnable)
		{
			foreach (UIWindowButtonCtrl c in btnCtrls_) { if (c != null) { c.SetEnable(isUIEnable); } }
			foreach (UIMessageCtrl c in msgCtrls_) { if (c != null) { c.SetEnable(isUIEnable); } }
		}

		public bool IsButtonDecide(BTN_ID id)
		{
			UIWindowButtonCtrl c = btnCtrls_[(int)id];
			return c != null && c.IsDecide();
		}

		public void ResetAllButton()
		{
			foreach (UIWindowButtonCtrl c in btnCtrls_) { if (c != null) { c.Reset(); } }
		}

		public bool IsOperating()
		{
			UICtrl focus = UIMng.GetInstance().GetFocusControl();
			// True only while UIMng's focus is one of these buttons; the label and turn messages
			// do not count.
			return focus != null && System.Array.IndexOf(btnCtrls_, focus) >= 0;
		}

		public void SetButtonDisp(BTN_ID id, bool isDisp) { isBtnDisp_[(int)id] = isDisp; }
		public void SetButtonTargetSize(Vector2 size) { targetSize_ = size; }
		public void SetTurnDispPos(Vector3 pos) { turnPos_ = pos; }
		public void SetTurnDispSize(Vector2 size) { turnSize_ = size; }

		public void SetTurnNum(int turnNum)
		{
			// Returns early when the number is unchanged or the turn message control was not
			// found.
			if (turnNum_ == turnNum || msgCtrls_[(int)BTN_ID.NUM] == null) { return; }
			turnNum_ = turnNum;
			// Preset slot 0 holds the turn number that the parser inserts into the
			// MES_Battle_Menu_Turn text.
			parser_.SetPresetText(0, turnNum.ToString());
			msgCtrls_[(int)BTN_ID.NUM].StartMessage(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Menu_Turn").GetDispText()));
		}

		// ボタンの大きさ：スキル項目ボタンの高さで幅はその半分
		public Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			// Every id gets the same size: half the target width at the full target height.
			return new Vector2(targetSize_.x * 0.5f, targetSize_.y);
		}

		// ボタンの位置：右下から左へ並べる
		public Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2 reso = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			float margin = MARGIN / resRatio * GameConst.GetDpiRatio();
			Vector2 size = GetButtonSuitableDispSize(id);
			// Position counted from the right edge: AI first, then SKIP, then AUTO_AI.
			int order = (id == BTN_ID.AI) ? 0 : (id == BTN_ID.SKIP) ? 1 : 2;
			// Example: with resolution width 1136, both ratios at 1, size 128x64 and margin 8, AI
			// is at x = 568 - 8 - 64 = 496, SKIP at 360 and AUTO_AI at 224.
			float x = reso.x * 0.5f / resRatio - margin - size.x * 0.5f - (size.x + margin) * order;
			// Bottom edge plus the home tab height, the margin and half a button, so the row rests
			// just above the tab.
			float y = reso.y * -0.5f / resRatio + HomeTab.GetSuitableDispSize().y + margin + size.y * 0.5f;
			return new Vector3(x, y, BTN_POS_Z);
		}

		public void Update()
		{
			UICtrl focus = UIMng.GetInstance().GetFocusControl();
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UIWindowButtonCtrl btn = btnCtrls_[i];
				UIMessageCtrl msg = msgCtrls_[i];
				// A button shows only while both the whole menu and its own flag are on; input
				// additionally needs isOperate_.
				bool disp = isDisp_ && isBtnDisp_[i];
				Vector3 pos = GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 size = GetButtonSuitableDispSize((BTN_ID)i);
				if (btn != null) {
					btn.SetDisp(disp);
					btn.SetInput(disp && isOperate_);
					btn.SetPos(pos);
					btn.SetSize(size);
					// Uses off-animation 1 while the button is focused or decided, and 0
					// otherwise.
					btn.SetOffAnimNo((focus == btn || btn.IsDecide()) ? 1 : 0);
					if (btn.IsDecide() && disp) {
						// Runs on every Update in which the button reports decided and is shown.
						SoundManager.Play("KET01", null, 0.0f);
					}
				}
				if (msg != null) {
					// Example: a 64-high button gives the label a scale of 1, and a 32-high button
					// gives 0.5.
					float scale = size.y / MSG_RES_SIZE_Y;
					msg.SetDisp(disp);
					msg.SetPos(new Vector3(pos.x, pos.y, MSG_POS_Z));
					msg.SetScale(new Vector3(scale, scale, 1.0f));
				}
			}
			UIMessageCtrl turnMsg = msgCtrls_[(int)BTN_ID.NUM];
			if (turnMsg != null) {
				float scale = turnSize_.y / MSG_RES_SIZE_Y;
				turnMsg.SetDisp(isDisp_);
				turnMsg.SetPos(turnPos_);
				turnMsg.SetScale(new Vector3(scale, scale, 1.0f));
			}
		}

		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				// Uses the same combined flag as Update and forwards isImmediately to each
				// control.
				if (btnCtrls_[i] != null) { btnCtrls_[i].SetDisp(isDisp_ && isBtnDisp_[i], isImmediately); }
				if (msgCtrls_[i] != null) { msgCtrls_[i].SetDisp(isDisp_ && isBtnDisp_[i], isImmediately); }
			}
			if (msgCtrls_[(int)BTN_ID.NUM] != null) { msgCtrls_[(int)BTN_ID.NUM].SetDisp(isDisp_, isImmediately); }
		}
	}
}
