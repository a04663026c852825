/*
 * Builds and drives one dialog: a window control, a tail control, a body text item, and one button
 * control with a caption per choice, all under a root GameObject. StartDialog stores the type,
 * text source and parameter, rebuilds the buttons for that type and sets up the text. Each Update
 * then advances the fade once per frame, recomputes layout only when it is marked dirty, checks
 * the buttons and the window for a decision, and pushes position, size, colour and input state to
 * every control. A decision goes through End, which stores the result and raises Callback only for
 * Async dialogs; otherwise callers poll IsDialogEnd and GetDialogResult.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// ダイアログウィンドウ (窓 + 尻尾 + メッセージ + ボタン)。DialogWindowMng が生成し毎フレーム更新する。
	/// 位置は尻尾の先 (TailAlign.Bottom) か窓の中心 (Center)。ボタンの決定で終了し、結果を保持する。
	/// </summary>
	public class DialogWindow
	{
		public enum DlgType { OK, YesNo, Block, Message, Selector, IconPopup, ManyChoices, SkillManual, Town_EnterSpot, Town_Player, Town_ReturnDungeon, Net_WaitResponse }
		/// <summary>
		/// Choice_0 onward are consecutive and last in the enum: buttons use Choice_0 + index, and
		/// GetDialogResultChoiceIndex treats anything from Choice_0 up as a choice.
		/// </summary>
		public enum DlgResult { None, Decide, Cancel, Decide_ViewStatus, Decide_AddToParty, Choice_0, Choice_1, Choice_2, Choice_3, Choice_4, Choice_5, Choice_6, Choice_7, Choice_8, Choice_9 }
		public enum TailAlign { Center, Bottom }
		public enum EnterType { None, Upward }
		/// <summary>定型文テキストの差し込み位置</summary>
		public enum TextObj { Left = 1, Right = 2 }
		public static class Style
		{
			/// <summary>
			/// Update divides this by 255 and uses it as the lower bound of the fade alpha; at 0
			/// the window fades in from fully clear.
			/// </summary>
			public const int WINOUT_MIN_ALPHA = 0;		// 窓の表示アルファの下限 (0..255)
		}

		public delegate void DlgCallback(DlgResult result, DialogWindow window);
		/// <summary>Async のとき、終了時に呼ばれる</summary>
		public event DlgCallback Callback;
		/// <summary>
		/// End invokes Callback only when this is true.
		/// </summary>
		public bool Async;

		// 配置 (UI単位, スケール前)
		private const float LINE_Y = 32f;			// 本文1行の高さ
		private const float CAPTION_Y = 28f;		// ボタン文字の高さ
		private const float MARGIN = 24f;
		private const float BTN_H = 56f;
		private const float BTN_GAP = 12f;
		private const float BTN_MIN_W = 160f;
		private const float WIN_MIN_W = 240f;
		private const float TAIL_SIZE = 32f;
		private const float ENTER_OFS_Y = 64f;		// Upward で入る距離
		private const int FADE_TIME = 8;			// フェードイン(フレーム)
		/// <summary>
		/// Multiplies the final alpha while SetTransparent(true) is in effect.
		/// </summary>
		private const float TRANSPARENT_ALPHA = 0.8f;
		/// <summary>
		/// Resource path used by every control built in AddButton.
		/// </summary>
		private const string RES_PATH = "common/button_01";

		private class Btn
		{
			public UIWindowButtonCtrl ctrl;
			public DialogTitleItem caption;
			public string text;
			public DlgResult result;
			/// <summary>
			/// isValid decides whether the button takes input and can end the dialog; isFit makes
			/// the button share the widest fit width in Layout.
			/// </summary>
			public bool isValid, isFit;
			public Message.AlignH alignH;
			public Vector2 size, ofs;				// 窓中心からの位置
		}

		/// <summary>
		/// Shared counter that gives each window a distinct name_, so its control names stay
		/// distinct when UIMng looks them up by name.
		/// </summary>
		private static int totalIndex_ = 0;
		private string name_;
		private GameObject root_;
		private int layer_;
		private UIWindowButtonCtrl win_, tail_;
		private DialogTitleItem title_;
		private TextTagParser parser_;
		private List<Btn> btns_ = new List<Btn>();

		private DlgType type_;
		private DlgResult result_ = DlgResult.None;
		/// <summary>
		/// isEnd_ starts true, so a window that has never been started counts as finished and stays
		/// hidden.
		/// </summary>
		private bool isStart_, isEnd_ = true;
		private object param_;
		private string msgID_ = string.Empty, rawText_ = string.Empty, text_ = string.Empty;
		/// <summary>
		/// When w_ &gt; 0, w_ and h_ fix the body size in LINE_Y units; page_ and lineOfs_ pick the
		/// page and the first line shown.
		/// </summary>
		private int w_, h_, page_, lineOfs_;
		private bool isCursor_;

		private Vector3 pos_, scale_ = Vector3.one;
		/// <summary>
		/// fixOfs_ is the shift computed by FixPos; SetPos and StartDialog reset it to zero.
		/// </summary>
		private Vector2 fixOfs_, winSize_, textSize_, textOfs_;
		private bool isLayoutDirty_ = true;
		private TailAlign tailAlign_ = TailAlign.Center;
		private EnterType enterType_ = EnterType.None;
		private bool isTailDisp_, isForefront_, isTransparent_, isFullWidth_, isConceal_;
		private bool isDisp_ = true, isOperate_ = true, isUIEnable_ = true;
		/// <summary>
		/// frame_ starts at -1, so the first Update always counts as a new frame.
		/// </summary>
		private int inputPrio_, fadeCount_, frame_ = -1;

		public DialogWindow(int layer, string group)
		{
			name_ = "Dlg" + (totalIndex_++);
			root_ = new GameObject(string.IsNullOrEmpty(group) ? "DialogWindow" : "DialogWindow_" + group);
			layer_ = layer;
			root_.layer = layer;
			parser_ = new TextTagParser();
			win_ = AddButton("Win" + name_, GameConst.CommonDialogWinUvs, false, string.Empty);
			tail_ = AddButton("Tail" + name_, GameConst.CommonDialogTailLRUvs, false, "Win" + name_);
			title_ = new DialogTitleItem(null);
			title_.SetAlign(Message.AlignH.Center, Message.AlignV.Center);
			title_.SetParentGameObject(root_);
		}

		public void PreDestroy()
		{
			// title_ is set to null at the end, so a second PreDestroy returns here, and Update
			// also stops doing anything.
			if (title_ == null) return;
			DeleteButtons();
			UIMng.GetInstance().DeleteControl(win_);
			UIMng.GetInstance().DeleteControl(tail_);
			title_.PreDestroy();
			title_ = null;
			parser_.PreDestroy();
			// Destroying the root also removes the child objects parented to it.
			Object.Destroy(root_);
		}

		// ==============================================================================
		// 開始・終了
		// ------------------------------------------------------------------------------

		/// <summary>
		/// ダイアログ開始。textID が空なら rawText を表示する。choices は Selector の選択肢
		/// (isUseMsgID ならテキストID: 複数ページならページ毎、他は空白区切り)。w, h は本文の桁数・行数 (0 で自動)。
		/// </summary>
		public void StartDialog(DlgType type, string textID, object param = null, object user = null, IList<string> presets = null,
			string choices = "", string rawText = "", int w = 0, int h = 0, bool isCursor = true, bool isUseMsgID = true)
		{
			type_ = type;
			param_ = param;
			msgID_ = textID ?? string.Empty;
			rawText_ = rawText ?? string.Empty;
			w_ = w;
			h_ = h;
			isCursor_ = isCursor;
			if (presets != null) {
				for (int i = 0; i < presets.Count; i++) parser_.SetPresetText(i, presets[i]);
			}
			result_ = DlgResult.None;
			isStart_ = true;
			isEnd_ = false;
			// Resetting fadeCount_ restarts the fade-in; input stays blocked until it reaches
			// FADE_TIME.
			fadeCount_ = 0;
			// Any shift from FixPos for a previous dialog is dropped.
			fixOfs_ = Vector2.zero;
			win_.Reset();
			BuildButtons(choices ?? string.Empty, isUseMsgID);
			SetLayer(layer_);	// 文字・ボタンも同じレイヤーへ
			// Builds text_ for page 0 and marks the layout dirty, so the first Update sizes the
			// window.
			UpdateText(0, 0);
		}

		/// <summary>キャンセルで終了する</summary>
		public void CancelDialog()
		{
			// Ignored unless a dialog is running, so a finished dialog keeps its result.
			if (isStart_ && !isEnd_) End(DlgResult.Cancel);
		}

		/// <summary>結果はそのままで閉じる (コールバックなし)</summary>
		public void EndDialog()
		{
			// result_ and the buttons stay as they are; IsShowing turns false, so the next Update
			// hides everything.
			isEnd_ = true;
		}

		/// <summary>待機状態に戻す (何も選ばれなかった扱い、コールバックなし)</summary>
		public void ResetDialog()
		{
			isStart_ = false;
			isEnd_ = true;
			// The result reads Cancel even though no callback is raised.
			result_ = DlgResult.Cancel;
			DeleteButtons();
		}

		private void End(DlgResult result)
		{
			result_ = result;
			isEnd_ = true;
			if (Async && Callback != null) Callback(result, this);
		}

		public bool IsDialogEnd()						{ return isEnd_; }
		public DlgResult GetDialogResult()				{ return result_; }
		public DlgType GetDialogType()					{ return type_; }
		public object GetDialogParam()					{ return param_; }
		public string GetDialogMessageID()				{ return msgID_; }
		public bool IsDialogFadeEnd()					{ return fadeCount_ >= FADE_TIME; }
		public int GetDialogResultChoiceIndex()
		{
			// Choice results map to 0 and up, for example Choice_2 gives 2; Decide, Cancel and the
			// other results give -1.
			return (result_ >= DlgResult.Choice_0) ? (result_ - DlgResult.Choice_0) : -1;
		}

		/// <summary>操作を受けている表示中のダイアログか (吹き出しは除く)</summary>
		public bool IsBusy()
		{
			// Message and IconPopup count as not busy even while shown.
			return IsShowing() && type_ != DlgType.Message && type_ != DlgType.IconPopup;
		}

		// ==============================================================================
		// 設定
		// ------------------------------------------------------------------------------

		public void SetPresetText(int index, string text)	{ parser_.SetPresetText(index, text); }
		/// <summary>
		/// Moving the window drops the FixPos shift, so FixPos has to be called again after a move.
		/// </summary>
		public void SetPos(Vector3 pos)						{ pos_ = pos; fixOfs_ = Vector2.zero; }
		public void SetScale(Vector3 scale)					{ scale_ = scale; }
		public void SetTailAlign(TailAlign tailAlign)		{ tailAlign_ = tailAlign; }
		public void SetTailDisp(bool isTailDisp)			{ isTailDisp_ = isTailDisp; }
		public void SetForefront(bool isForefront)			{ isForefront_ = isForefront; }
		public void SetTransparent(bool isTransparent)		{ isTransparent_ = isTransparent; }
		public void SetEnterType(EnterType enterType)		{ enterType_ = enterType; }
		/// <summary>
		/// Only the full-width setting marks the layout dirty; the other values are read on every
		/// Update.
		/// </summary>
		public void SetFullWidth(bool isFullWidth)			{ isFullWidth_ = isFullWidth; isLayoutDirty_ = true; }
		public bool IsFullWidth()							{ return isFullWidth_; }
		public void SetConceal(bool isConceal)				{ isConceal_ = isConceal; }
		public void SetDisp(bool isDisp)					{ isDisp_ = isDisp; }
		public void SetDisp(bool isDisp, bool isImmediately) { isDisp_ = isDisp; }
		public bool IsDisp()								{ return isDisp_; }
		public void SetOperate(bool isOperate)				{ isOperate_ = isOperate; }
		public bool IsOperate()								{ return isOperate_; }
		public void SetUIEnable(bool isUIEnable)			{ isUIEnable_ = isUIEnable; }
		public void SetInputPriority(int inputPrio)			{ inputPrio_ = inputPrio; }
		public int GetLayer()								{ return layer_; }

		/// <summary>描画・当たり判定のレイヤー (8: ワールドカメラ)</summary>
		public void SetLayer(int layer)
		{
			layer_ = layer;
			solritor.Util.SetLayer(root_, layer);
		}

		/// <summary>親を付けると位置はその親のローカル座標になる</summary>
		public void SetParentGameObject(GameObject parentObj)
		{
			// Passing null detaches the root; in both cases the local position is zeroed, so a
			// pos_ set afterwards is relative to the new parent.
			root_.transform.parent = (parentObj != null) ? parentObj.transform : null;
			root_.transform.localPosition = Vector3.zero;
		}

		public bool IsOperating()
		{
			// True while the window or any button reports that it is being operated.
			if (win_.IsOperating()) return true;
			foreach (Btn b in btns_) {
				if (b.ctrl.IsOperating()) return true;
			}
			return false;
		}

		/// <summary>本文を定型文を差し込み直して更新する (lineOfs 行目から表示)</summary>
		public void UpdateText(int pageNo = 0, int lineOfs = 0)
		{
			page_ = pageNo;
			lineOfs_ = lineOfs;
			SetupText();
		}

		/// <summary>窓が area に収まるようにずらす。ずらし量が変わったら true</summary>
		public bool FixPos(Rect area)
		{
			// Runs Layout first so that winSize_ matches the current text and buttons.
			Layout();
			Vector2 size = new Vector2(winSize_.x * scale_.x, winSize_.y * scale_.y);
			// Uses the unshifted center, so the result is a whole new shift rather than one added
			// to the old shift.
			Vector2 center = (Vector2)GetWinCenter(false);
			Vector2 ofs = new Vector2(FixRange(center.x, size.x, area.xMin, area.xMax), FixRange(center.y, size.y, area.yMin, area.yMax));
			bool isChanged = (ofs != fixOfs_);
			fixOfs_ = ofs;
			return isChanged;
		}

		private static float FixRange(float center, float size, float min, float max)
		{
			// A window larger than the area is centred in it; otherwise it is pushed in from the
			// edge it crosses. Example: center 100, size 80 and area 70..300 put the left edge at
			// 60, so the shift is 70 - 60 = 10.
			if (size > max - min) return (min + max) * 0.5f - center;
			if (center - size * 0.5f < min) return min - (center - size * 0.5f);
			if (center + size * 0.5f > max) return max - (center + size * 0.5f);
			return 0f;
		}

		// ==============================================================================
		// 更新
		// ------------------------------------------------------------------------------

		public void Update()
		{
			if (title_ == null) return;
			bool isShow = IsShowing();
			// The frame check makes the fade and the waiting dots advance only once per frame,
			// even when Update runs more than once in a frame.
			if (frame_ != Time.frameCount) {
				frame_ = Time.frameCount;
				// While hidden, the fade goes back to 0, so showing the window again fades it in
				// anew.
				fadeCount_ = isShow ? Mathf.Min(fadeCount_ + 1, FADE_TIME) : 0;
				// Net_WaitResponse rebuilds its dots on every frame to animate them.
				if (isShow && type_ == DlgType.Net_WaitResponse) SetupText();
			}
			Layout();

			// 決定 (窓をタップする型は窓がボタン)
			bool isInput = isShow && isOperate_ && isUIEnable_ && IsDialogFadeEnd();
			if (isInput) {
				foreach (Btn b in btns_) {
					// A decided button that is not valid is reset and ignored, and the loop goes
					// on to the next button.
					if (b.ctrl.IsDecide()) {
						b.ctrl.Reset();
						if (b.isValid) {
							End(b.result);
							// Returning right after End skips the drawing below for this frame.
							return;
						}
					}
				}
				if (win_.IsDecide()) {
					win_.Reset();
					// A tap on Message or IconPopup moves to the next page until the last page,
					// then ends with Decide. With 3 pages, a tap on page 1 shows page 2, and a tap
					// on page 2 ends the dialog.
					if ((type_ == DlgType.Message || type_ == DlgType.IconPopup) && page_ + 1 < GetPageNum()) {
						UpdateText(page_ + 1, 0);
					}
					else {
						End(DlgResult.Decide);
						return;
					}
				}
			}

			// 表示
			float alpha = Mathf.Max((float)fadeCount_ / FADE_TIME, Style.WINOUT_MIN_ALPHA / 255f) * (isTransparent_ ? TRANSPARENT_ALPHA : 1f);
			Color color = new Color(1f, 1f, 1f, alpha);
			Vector3 center = GetWinCenter(true);
			// On the world layer, z follows pos_.z minus 1, or minus 2 for forefront; on other
			// layers it is a fixed -15, or -17 for forefront.
			center.z = (layer_ == GameConst.WORLD_LAYER) ? pos_.z - (isForefront_ ? 2f : 1f) : (isForefront_ ? -17f : -15f);
			// Forefront windows use an input priority one below inputPrio_.
			int prio = inputPrio_ - (isForefront_ ? 1 : 0);

			// The window control itself takes input only for tap-type dialogs.
			SetupCtrl(win_, isShow, isInput && IsTapType(), center, winSize_, color, prio);
			// The tail is placed from pos_ rather than the shifted center, so it spans from pos_
			// up to the unshifted window bottom; its z is 0.01 less than the window's.
			Vector3 tailPos = new Vector3(pos_.x, pos_.y + TAIL_SIZE * 0.5f * scale_.y, center.z - 0.01f);
			// The tail is shown only while tail display is on and the align is Bottom.
			SetupCtrl(tail_, isShow && isTailDisp_ && tailAlign_ == TailAlign.Bottom, false, tailPos, new Vector2(TAIL_SIZE, TAIL_SIZE), color, prio);
			// The body is hidden when its laid-out height is zero.
			SetupItem(title_, isShow && textSize_.y > 0f, center, textOfs_, textSize_, color);
			foreach (Btn b in btns_) {
				// Buttons use a z offset of -0.03 and captions -0.04 (set in SetupItem), relative
				// to the window center.
				SetupCtrl(b.ctrl, isShow, isInput && b.isValid, center + Scaled(b.ofs, -0.03f), b.size, color, prio);
				// 文字は寄せに合わせて左右端から置く
				float ofsX = (b.alignH == Message.AlignH.Center) ? 0f : (b.size.x * 0.5f - MARGIN) * (b.alignH == Message.AlignH.Left ? -1f : 1f);
				// Example: for a 200-wide left-aligned button, ofsX = -(100 - 24) = -76; the
				// caption box is MARGIN narrower than the button on each side.
				SetupItem(b.caption, isShow, center, b.ofs + new Vector2(ofsX, 0f), new Vector2(b.size.x - MARGIN * 2f, CAPTION_Y), color);
			}
		}

		private bool IsShowing()
		{
			return isStart_ && !isEnd_ && isDisp_ && !isConceal_;
		}

		private bool IsTapType()
		{
			// Block always takes taps on the window; Message and IconPopup take them only when the
			// cursor is enabled.
			return type_ == DlgType.Block || ((type_ == DlgType.Message || type_ == DlgType.IconPopup) && isCursor_);
		}

		private Vector3 Scaled(Vector2 ofs, float z)
		{
			return new Vector3(ofs.x * scale_.x, ofs.y * scale_.y, z);
		}

		private Vector3 GetWinCenter(bool isFixed)
		{
			Vector3 center = pos_;
			// With Bottom, pos_ is the tail tip and the window center sits the tail height plus
			// half the window height above it: a window 200 tall at scale 1 gives pos_.y + 132.
			if (tailAlign_ == TailAlign.Bottom) center.y += (TAIL_SIZE + winSize_.y * 0.5f) * scale_.y;
			// isFixed adds the FixPos shift and the Upward slide, which starts ENTER_OFS_Y below
			// and shrinks to zero as the fade completes; FixPos passes false, so neither is
			// included there.
			if (isFixed) {
				center += (Vector3)fixOfs_;
				if (enterType_ == EnterType.Upward) center.y -= ENTER_OFS_Y * (1f - (float)fadeCount_ / FADE_TIME) * scale_.y;
			}
			return center;
		}

		private void SetupCtrl(UIWindowButtonCtrl ctrl, bool isDisp, bool isInput, Vector3 pos, Vector2 size, Color color, int prio)
		{
			ctrl.SetEnable(isUIEnable_);
			ctrl.SetDisp(isDisp);
			ctrl.SetInput(isInput);
			ctrl.SetInputPriority(prio);
			ctrl.SetPos(pos);
			ctrl.SetSize(new Vector2(size.x * scale_.x, size.y * scale_.y));
			ctrl.SetColor(color);
		}

		private void SetupItem(DialogTitleItem item, bool isDisp, Vector3 center, Vector2 ofs, Vector2 size, Color color)
		{
			item.SetDispPos(center + Scaled(ofs, -0.04f));
			item.SetDispSize(new Vector2(size.x * scale_.x, size.y * scale_.y));
			item.SetDispColor(color);
			item.SetDisp(isDisp && isUIEnable_);
			item.Update();
		}

		// ==============================================================================
		// 内容
		// ------------------------------------------------------------------------------

		private int GetPageNum()
		{
			// Raw text without a message ID always counts as one page.
			return string.IsNullOrEmpty(msgID_) ? 1 : TextMng.GetTextObj(msgID_).GetPageNum();
		}

		private string GetText(string textID)
		{
			return parser_.ParseText(TextMng.GetTextObj(textID).GetDispText(0));
		}

		/// <summary>本文の組み立て</summary>
		private void SetupText()
		{
			// By default the current page of the message, or rawText_, is parsed; the cases below
			// replace that text for their types.
			string text = parser_.ParseText(string.IsNullOrEmpty(msgID_) ? rawText_ : TextMng.GetTextObj(msgID_).GetDispText(page_));
			switch (type_) {
			case DlgType.Net_WaitResponse:
				// The dots cycle through 1, 2 and 3 every 20 frames: frameCount 45 gives 45 / 20 =
				// 2, 2 % 3 = 2, so three dots.
				text = new string('.', 1 + (Time.frameCount / 20) % 3);
				break;
			case DlgType.SkillManual: {
				DialogSkillManualParam p = (DialogSkillManualParam)param_;
				// Preset 0 is set before parsing, so the message page can show the remaining turns
				// under the skill name line.
				parser_.SetPresetText(0, p.restTurnNum.ToString());
				text = SkillData.GetDispName(p.skillID) + "\n" + parser_.ParseText(TextMng.GetTextObj(msgID_).GetDispText(page_));
				break;
			}
			case DlgType.Town_EnterSpot:
				text = TextMng.GetTextObj("MES_" + ((DialogTownEnterSpotParam)param_).spotName).GetDispText(0);
				break;
			case DlgType.Town_Player: {
				DialogTownPlayerParam p = (DialogTownPlayerParam)param_;
				parser_.SetPresetText(0, p.playerName);
				parser_.SetPresetText(1, TextMng.GetTextObj("MES_Job_" + p.job.ToString()).GetDispText(0));
				parser_.SetPresetText(2, p.level.ToString());
				text = GetText("MES_Dialog_Town_PlayerTitle");
				break;
			}
			case DlgType.Town_ReturnDungeon: {
				DialogTownReturnDungeonParam p = (DialogTownReturnDungeonParam)param_;
				// An empty townID gives an empty body.
				text = string.IsNullOrEmpty(p.townID) ? string.Empty : TextMng.GetTextObj("MES_" + p.townID + "_S").GetDispText(0);
				break;
			}
			}
			if (lineOfs_ > 0) {
				string[] lines = text.Split('\n');
				// Drops the first lineOfs_ lines: 5 lines with lineOfs_ 2 keep the last 3, and an
				// offset of 7 leaves an empty string.
				text = string.Join("\n", lines, Mathf.Min(lineOfs_, lines.Length), Mathf.Max(lines.Length - lineOfs_, 0));
			}
			text_ = text;
			title_.SetTitleName(text);
			isLayoutDirty_ = true;
		}

		/// <summary>型ごとのボタンの生成</summary>
		private void BuildButtons(string choices, bool isUseMsgID)
		{
			DeleteButtons();
			switch (type_) {
			case DlgType.OK:
				AddChoice(GetText("MES_Dialog_OK"), GameConst.CommonButtonType.Affirmative, DlgResult.Decide, true);
				break;
			case DlgType.YesNo: {
				// A missing or wrong-typed param falls back to a default DialogYesNoParam, and
				// null button texts fall back to the standard Yes and No messages.
				DialogYesNoParam p = param_ as DialogYesNoParam ?? new DialogYesNoParam(null, null);
				AddChoice(p.yesText ?? GetText("MES_Dialog_Yes"), p.yesButtonType, DlgResult.Decide, !p.isYesOperateInvalid);
				AddChoice(p.noText ?? GetText("MES_Dialog_No"), p.noButtonType, DlgResult.Cancel, !p.isNoOperateInvalid);
				break;
			}
			case DlgType.Selector: {
				List<string> list = new List<string>();
				var textObj = TextMng.GetTextObj(choices);
				// A choice text with several pages gives one choice per page; otherwise the first
				// page, or the raw choices string when isUseMsgID is false, is split on spaces.
				if (isUseMsgID && textObj.GetPageNum() > 1) {
					for (int i = 0; i < textObj.GetPageNum(); i++) list.Add(textObj.GetDispText(i));
				}
				else {
					list.AddRange((isUseMsgID ? textObj.GetDispText(0) : choices).Split(' '));
				}
				DialogTownEnterSpotParam spot = param_ as DialogTownEnterSpotParam;
				foreach (string s in list) {
					// Empty pieces from repeated spaces are skipped, and results stay contiguous
					// because they use the number of buttons already added: "A  B" gives Choice_0
					// and Choice_1. A limited enter-spot param makes every choice invalid.
					if (s != string.Empty) AddChoice(parser_.ParseText(s), GameConst.CommonButtonType.Affirmative, DlgResult.Choice_0 + btns_.Count, spot == null || !spot.isLimited);
				}
				break;
			}
			case DlgType.ManyChoices:
				foreach (DialogManyChoicesParam.ChoiceInfo info in ((DialogManyChoicesParam)param_).choiceInfoes) {
					Btn b = AddChoice(info.text, info.buttonType, DlgResult.Choice_0 + btns_.Count, !info.isOperateInvalid);
					b.isFit = info.isFitToMax;
					// Only fit buttons take the caption alignment from the choice info; other
					// buttons stay centred.
					if (b.isFit) b.alignH = info.fitTextAlignH;
				}
				break;
			case DlgType.SkillManual:
				AddChoice(GetText("MES_Dialog_OK"), GameConst.CommonButtonType.Affirmative, DlgResult.Decide, !((DialogSkillManualParam)param_).isUndecidable);
				break;
			case DlgType.Town_EnterSpot: {
				DialogTownEnterSpotParam p = (DialogTownEnterSpotParam)param_;
				AddChoice(GetText(p.isTravel ? "MES_Dialog_Town_Travel" : "MES_Dialog_Town_Enter"), GameConst.CommonButtonType.Affirmative, DlgResult.Decide, !p.isLimited);
				break;
			}
			case DlgType.Town_Player: {
				DialogTownPlayerParam p = (DialogTownPlayerParam)param_;
				AddChoice(GetText("MES_Dialog_Town_ViewStatus"), GameConst.CommonButtonType.Affirmative, DlgResult.Decide_ViewStatus, true);
				if (!p.isMyself) {
					// The party button appears only for other players; it is enabled when the
					// dialog is not limited and the player is either already in the party or there
					// is room and cost to spare.
					AddChoice(GetText(p.isInParty ? "MES_Dialog_Town_RemoveFromParty" : "MES_Dialog_Town_AddToParty"), GameConst.CommonButtonType.Important,
						DlgResult.Decide_AddToParty, !p.isLimited && (p.isInParty || (!p.isFullMember && !p.isCostOver)));
				}
				break;
			}
			case DlgType.Town_ReturnDungeon:
				AddChoice(GetText("MES_Dialog_Town_ReturnDungeon"), GameConst.CommonButtonType.Affirmative, DlgResult.Decide, true);
				break;
			}
		}

		private Btn AddChoice(string text, GameConst.CommonButtonType btnType, DlgResult result, bool isValid)
		{
			Btn b = new Btn();
			b.text = text ?? string.Empty;
			b.result = result;
			b.isValid = isValid;
			b.alignH = Message.AlignH.Center;
			// Important and Negative have their own UVs; any other type uses the affirmative look.
			float[] uvs = (btnType == GameConst.CommonButtonType.Important) ? GameConst.CommonImportantButtonUvs
				: (btnType == GameConst.CommonButtonType.Negative) ? GameConst.CommonNegativeButtonUvs : GameConst.CommonAffirmativeButtonUvs;
			// Button names add the current button count to name_, so each name is unique within
			// the window.
			b.ctrl = AddButton("Btn" + name_ + "_" + btns_.Count, uvs, true, "Win" + name_);
			b.caption = new DialogTitleItem(title_);
			b.caption.SetParentGameObject(root_);
			b.caption.SetTitleName(b.text);
			btns_.Add(b);
			return b;
		}

		private UIWindowButtonCtrl AddButton(string name, float[] uvs, bool isFixedAspectRatio, string shareName)
		{
			UIMng.GetInstance().AddWindowButton(new UIWindowButtonBuildInfo(name, Vector3.zero, Vector2.zero, uvs, isFixedAspectRatio, 0, 1, 2, RES_PATH, shareName));
			// The control is fetched back by name right after it is registered, which depends on
			// that name being unique.
			UIWindowButtonCtrl ctrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(name);
			ctrl.SetParentGameObject(root_);
			// New controls start hidden at once; Update shows them once the dialog is running.
			ctrl.SetDisp(false, true);
			return ctrl;
		}

		private void DeleteButtons()
		{
			foreach (Btn b in btns_) {
				UIMng.GetInstance().DeleteControl(b.ctrl);
				b.caption.PreDestroy();
			}
			btns_.Clear();
			// Marks the layout dirty so that the next Layout sizes the window for the new buttons.
			isLayoutDirty_ = true;
		}

		/// <summary>窓・本文・ボタンの大きさと位置 (窓中心から) を決める</summary>
		private void Layout()
		{
			// Runs only after the text, the buttons or the full-width setting has changed.
			if (!isLayoutDirty_) return;
			isLayoutDirty_ = false;

			int lineNum = title_.CalcTitleNameLineNum(text_);
			// With w_ set, the body is w_ by max(h_, 1) LINE_Y units, so w_ 10 and h_ 0 give 320
			// by 32; otherwise it is measured from text_.
			textSize_ = (w_ > 0) ? new Vector2(w_ * LINE_Y, Mathf.Max(h_, 1) * LINE_Y)
				: new Vector2(title_.CalcTitleNameDispSize(text_, new Vector2(0f, LINE_Y)).x, lineNum * LINE_Y);
			title_.SetLineNum(Mathf.Max(lineNum, 1));

			// ボタンの幅 (最大に合わせるものは揃える)
			float fitW = 0f, btnW = 0f;
			foreach (Btn b in btns_) {
				// Each button is the wider of BTN_MIN_W and its caption width plus both margins,
				// and BTN_H tall.
				b.size = new Vector2(Mathf.Max(BTN_MIN_W, b.caption.CalcTitleNameDispSize(b.text, new Vector2(0f, CAPTION_Y)).x + MARGIN * 2f), BTN_H);
				if (b.isFit) fitW = Mathf.Max(fitW, b.size.x);
			}
			foreach (Btn b in btns_) {
				// Fit buttons all take the widest fit width, and btnW ends up as the widest button
				// of all.
				if (b.isFit) b.size.x = fitW;
				btnW = Mathf.Max(btnW, b.size.x);
			}
			// Only YesNo places its buttons side by side.
			bool isRow = (type_ == DlgType.YesNo);
			float needW = isRow ? btnW * btns_.Count + BTN_GAP * (btns_.Count - 1) : btnW;

			float screenW = GameConst.GetResolution().x / GameConst.GetResolutionRatio();
			// The width is the largest of the minimum, the body and the buttons, plus margins,
			// capped at the screen width in UI units: a body of 300 with two 160 buttons needs
			// 332, giving 380.
			float winW = isFullWidth_ ? screenW : Mathf.Min(Mathf.Max(Mathf.Max(WIN_MIN_W, textSize_.x), needW) + MARGIN * 2f, screenW);
			float innerW = winW - MARGIN * 2f;
			// A row that does not fit the inner width becomes a column.
			if (isRow && needW > innerW) isRow = false;
			int rowNum = isRow ? Mathf.Min(btns_.Count, 1) : btns_.Count;
			// A row takes one button height and a column stacks them: 3 buttons give 3 * 56 + 2 *
			// 12 + 24 = 216.
			float btnsH = (rowNum > 0) ? rowNum * BTN_H + (rowNum - 1) * BTN_GAP + MARGIN : 0f;
			winSize_ = new Vector2(winW, MARGIN * 2f + textSize_.y + btnsH);

			// Offsets are measured from the window center with y going up; the body starts MARGIN
			// below the top, and the buttons start a further MARGIN below the body.
			float top = winSize_.y * 0.5f - MARGIN;
			textOfs_ = new Vector2(0f, top - textSize_.y * 0.5f);
			float y = top - textSize_.y - MARGIN - BTN_H * 0.5f;
			for (int i = 0; i < btns_.Count; i++) {
				Btn b = btns_[i];
				// In a row every button gets the same width, shrunk to fit, and the row is centred
				// on x = 0; in a column each button keeps its width up to the inner width and
				// steps down by BTN_H + BTN_GAP.
				b.size.x = isRow ? Mathf.Min(btnW, (innerW - BTN_GAP * (btns_.Count - 1)) / btns_.Count) : Mathf.Min(b.size.x, innerW);
				b.ofs = isRow ? new Vector2((i - (btns_.Count - 1) * 0.5f) * (b.size.x + BTN_GAP), y) : new Vector2(0f, y - i * (BTN_H + BTN_GAP));
			}
		}
	}
}
