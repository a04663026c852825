using solritor;
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// Base of every control owned by UIMng. The button kinds share the touch states kept here:
/// Idle -(touch on inside, takes focus)-> Touch -(touch off inside)-> Decide, held until Reset.
/// </summary>
public class UICtrl
{
	// Frames a touch must be held inside before isLongTouch is set.
	private const int LONG_TOUCH_FRAME = 30;

	protected UICtrlType ctrlType_ = UICtrlType.None;
	protected bool       isEnable_;
	protected bool       isDisp_;
	protected bool       isInput_;
	protected internal string name_ = string.Empty;
	protected internal int    nameHash_;
	protected Vector3    pos_;
	protected Vector3    scale_ = Vector3.one;
	// Lower values take input first (see UIMng.Update).
	internal  int        inputPriority_;

	private BtnState btnState_ = BtnState.Idle;
	private bool     isForbidDecide_;
	private int      touchFrame_;
	/// <summary>Set once a touch has been held inside for LONG_TOUCH_FRAME frames; cleared by Reset.</summary>
	public  bool     isLongTouch;

	// The fields every control sets from its build info.
	protected void InitBase(UICtrlType ctrlType, UIBuildInfo buildInfo, bool isInput)
	{
		ctrlType_ = ctrlType;
		isEnable_ = true;
		isDisp_   = true;
		isInput_  = isInput;
		name_     = buildInfo.name_;
		nameHash_ = Util.GetStrHash(buildInfo.name_);
		pos_      = buildInfo.pos_;
		scale_    = buildInfo.scale_;
	}

	public virtual void PreDestroy() { }
	public virtual void Update() { }

	public virtual void UpdateInput()
	{
		if (IsFocusOnOther()) return;

		switch (btnState_)
		{
		case BtnState.Idle:
			if (Pad.IsTouchOn() && IsHit(Pad.GetTouchOnPoint()))
			{
				// Focus can be refused; the button then stays Idle.
				SetFocus(true);
				if (IsFocus())
				{
					btnState_   = BtnState.Touch;
					touchFrame_ = 0;
				}
			}
			break;
		case BtnState.Touch:
			if (Pad.IsTouchOff())
			{
				if (!isForbidDecide_ && IsHit(Pad.GetTouchOffPoint()))
				{
					SetFocus(false);
					btnState_ = BtnState.Decide;
				}
				else
				{
					Reset();
				}
			}
			else if (++touchFrame_ >= LONG_TOUCH_FRAME && IsHit(Pad.GetTouchPoint()))
			{
				isLongTouch = true;
			}
			break;
		}
	}

	public virtual void Reset()
	{
		SetFocus(false);
		btnState_   = BtnState.Idle;
		isLongTouch = false;
	}

	/// <summary>Button kinds: whether the screen point hits the control.</summary>
	protected virtual bool IsHit(Vector2 screenPos) { return false; }

	/// <summary>Casts the ray of the camera of the collider's layer through the screen point.</summary>
	protected static bool IsHitCollider(Collider collider, Vector2 screenPos)
	{
		if (collider == null) return false;
		Ray ray = GameConst.GetCamera(collider.gameObject.layer).ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0.0f));
		RaycastHit hit;
		return collider.Raycast(ray, out hit, Mathf.Infinity);
	}

	public bool IsDecide()    { return btnState_ == BtnState.Decide; }
	public bool IsOperating() { return btnState_ == BtnState.Touch; }
	protected bool IsPressed() { return btnState_ != BtnState.Idle; }
	/// <summary>While forbidden, a release inside returns to Idle instead of deciding.</summary>
	public void ForbidDecide(bool isForbid) { isForbidDecide_ = isForbid; }
	public void SetInputPriority(int inputPriority) { inputPriority_ = inputPriority; }

	public virtual void SetDisp(bool isDisp) { isDisp_ = isDisp; }
	public virtual void SetDisp(bool isDisp, bool isImmediately) { SetDisp(isDisp); }
	public virtual void SetParentGameObject(GameObject parentObj) { }
	public virtual void SetPos(Vector3 pos) { pos_ = pos; }
	public virtual void SetRot(Vector3 rot) { }
	public virtual void SetScale(Vector3 scale) { scale_ = scale; }
	public Vector3 GetPos()   { return pos_; }
	public Vector3 GetScale() { return scale_; }

	public UICtrlType GetControlType() { return ctrlType_; }
	public void SetEnable(bool isEnable) { isEnable_ = isEnable; }
	public void SetInput(bool isInput) { isInput_ = isInput; }
	public bool IsInput()  { return isInput_; }
	/// <summary>Shown only while both enabled and set visible.</summary>
	public bool IsDisp()   { return isEnable_ && isDisp_; }

	public void SetFocus(bool isFocus) { UIMng.GetInstance().SetFocus(this, isFocus); }
	public bool IsFocus() { return UIMng.GetInstance().GetFocusControl() == this; }
	public bool IsFocusOnOther()
	{
		UICtrl focus = UIMng.GetInstance().GetFocusControl();
		return focus != null && focus != this;
	}

	private enum BtnState
	{
		Idle,
		Touch,
		Decide
	}
}
}
