/*
 * Shows a MessageMng message as a UI control: the constructor creates the message and starts any
 * given text, the setters pass through to it, and PreDestroy hands it back to MessageMng.
 * CreateLinkButton adds one empty button per font link through UIMng. Each Update then places
 * those buttons over the link rects and copies the control's enable, display and input state onto
 * them. It also tells the font which link is operated and opens the url of a decided link.
 */
using System.Collections.Generic;
using solritor;
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// A text control. It wraps a Message taken from MessageMng (which updates it) and can put
/// invisible buttons over the font's links; a decided link opens its url.
/// </summary>
public class UIMessageCtrl : UICtrl
{
	private Message    msg_;
	private GameObject parentObj_;
	/// <summary>
	/// Index i matches the font's link i, because CreateLinkButton fills this list in link order
	/// and Update relies on that.
	/// </summary>
	private List<UIEmptyButtonCtrl> linkBtns_ = new List<UIEmptyButtonCtrl>();
	/// <summary>
	/// This is the scale given to CreateLinkButton; Update multiplies the link rects by it to turn
	/// layout units into offsets from pos_.
	/// </summary>
	private Vector3    linkScale_;

	public UIMessageCtrl(UIMessageBuildInfo buildInfo)
	{
		InitBase(UICtrlType.Message, buildInfo, false);

		msg_ = MessageMng.GetInstance().CreateMessage();
		msg_.GetFont().GetGameObject().name = name_;
		msg_.SetPos(pos_);
		msg_.SetScale(scale_);
		if (!string.IsNullOrEmpty(buildInfo.dispString_))
		{
			StartMessage(buildInfo.dispString_);
		}
	}

	public override void PreDestroy()
	{
		DestroyLinkButton();
		// The null check lets PreDestroy run twice; the second call only clears a button list that
		// is already empty.
		if (msg_ != null)
		{
			MessageMng.GetInstance().DestroyMessage(msg_);
			msg_ = null;
		}
	}

	public override void Update()
	{
		if (msg_ == null) return;
		msg_.GetFont().SetDisp(IsDisp());

		solritor.Font font = msg_.GetFont();
		// Stays -1 when no button is operating; if several buttons are operating, the last index
		// wins.
		int opeIndex = -1;
		for (int i = 0; i < linkBtns_.Count; ++i)
		{
			UIEmptyButtonCtrl btn = linkBtns_[i];
			Rect rect = font.GetLinkInfo(i).rect;
			// Link rects are in the font's layout space, whose y grows downward.
			btn.SetEnable(isEnable_);
			btn.SetDisp(isDisp_);
			btn.SetInput(IsInput());
			// Example: link centre (40, 10), linkScale_ (2, 2, 1) and pos_ (100, 50, 0) give (180,
			// 30, 0).
			btn.SetPos(pos_ + new Vector3(rect.center.x * linkScale_.x, -rect.center.y * linkScale_.y, 0.0f));
			btn.SetSize(new Vector2(rect.width * linkScale_.x, rect.height * linkScale_.y));
			if (btn.IsOperating()) opeIndex = i;
			if (btn.IsDecide())
			{
				Application.OpenURL(font.GetLinkInfo(i).url);
				btn.Reset();
			}
		}
		// Runs every frame, so the font's operated link follows the buttons and is reset as soon
		// as none is operated.
		if (opeIndex >= 0) font.SetLinkOperatingIndex(opeIndex);
		else               font.ResetLinkOperatingIndex();
	}

	public void StartMessage(string str)
	{
		msg_.StartMessage(str, pos_, scale_, IsDisp());
	}

	public void StartMessage(string messageID, TextMng.TextSetID textSetID)
	{
		StartMessage(TextMng.GetTextObj(messageID, textSetID).GetDispText(0));
	}

	/// <summary>Lines the text takes at the current pitch (fractional with size tags).</summary>
	public float GetMessageLineNum(string text)
	{
		solritor.Font font = msg_.GetFont();
		// A zero pitch falls back to the default pitch. For example, a drawn height of 96 with a
		// pitch of 32 gives 3.0 lines.
		float pitchY = font.GetPitch().y != 0.0f ? font.GetPitch().y : font.GetDefaultPitch().y;
		return font.GetStringDrawSize(text).y / pitchY;
	}

	/// <summary>Puts a button over each link of the drawn text; scale is the message's display scale.</summary>
	public void CreateLinkButton(Vector3 scale)
	{
		// Old buttons are removed first, so the list length always equals the current link count.
		DestroyLinkButton();
		linkScale_ = scale;
		for (int i = 0, n = msg_.GetFont().GetLinkNum(); i < n; ++i)
		{
			UIEmptyButtonBuildInfo info = new UIEmptyButtonBuildInfo(name_ + "_link_" + i, pos_, Vector2.zero);
			UIMng.GetInstance().AddEmptyButton(info);
			// The new button is fetched back by the name just given to it.
			UIEmptyButtonCtrl btn = (UIEmptyButtonCtrl)UIMng.GetInstance().SearchControlByName(info.name_);
			btn.SetParentGameObject(parentObj_);
			linkBtns_.Add(btn);
		}
		// Calling Update here gives the buttons their positions and sizes at once, not only on the
		// next frame.
		Update();
	}

	public void DestroyLinkButton()
	{
		foreach (UIEmptyButtonCtrl btn in linkBtns_)
		{
			UIMng.GetInstance().DeleteControl(btn);
		}
		linkBtns_.Clear();
	}

	public bool IsAnyLinkButtonOperating()
	{
		return linkBtns_.Exists(b => b.IsOperating());
	}

	public void ResetAllLinkButton()
	{
		foreach (UIEmptyButtonCtrl btn in linkBtns_) btn.Reset();
	}

	public void SetLinkButtonInputPriorityAll(int inputPriority)
	{
		foreach (UIEmptyButtonCtrl btn in linkBtns_) btn.SetInputPriority(inputPriority);
	}

	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		// Link buttons pick up the new display state on the next Update, not here.
		isDisp_ = isDisp;
		if (msg_ != null) msg_.GetFont().SetDisp(IsDisp(), isImmediately);
	}

	public override void SetParentGameObject(GameObject parentObj)
	{
		// Kept so that buttons made later by CreateLinkButton get the same parent.
		parentObj_ = parentObj;
		msg_.SetParentGameObject(parentObj);
		foreach (UIEmptyButtonCtrl btn in linkBtns_) btn.SetParentGameObject(parentObj);
	}

	/// <summary>
	/// Link buttons are placed from pos_, so they follow the new position on the next Update.
	/// </summary>
	public override void SetPos(Vector3 pos)     { pos_ = pos; msg_.SetPos(pos); }
	public override void SetScale(Vector3 scale) { scale_ = scale; msg_.SetScale(scale); }
	public void SetColor(Color color)            { msg_.SetColor(color); }
	public void SetEdgeColor(Color color)        { msg_.SetEdgeColor(color); }
	public void SetVertexColor(Color color)      { msg_.SetVertexColor(color); }
	public void SetEdge(bool isEdge)             { msg_.SetEdge(isEdge); }
	public void SetPitch(Vector2 pitch)          { msg_.SetPitch(pitch); }
	public void SetAlign(Message.AlignH alignH, Message.AlignV alignV) { msg_.SetAlign(alignH, alignV); }
	public void SetLayer(int layer)              { msg_.GetFont().SetLayer(layer); }
	public Message GetMessage()                  { return msg_; }

	public void SetAlpha(float alpha)
	{
		// Only the alpha changes; the vertex colour's rgb is kept.
		Color color = msg_.GetFont().GetVertexColor();
		color.a = alpha;
		msg_.SetVertexColor(color);
	}
}
}
