/*
 * Drives a touchable button drawn by a 3D object. On creation it copies a UIObjButtonBuildInfo and
 * loads the object, reusing the object of another ObjButton control named by shareName_ when one
 * is found. It then attaches a collider for hit tests. UpdateInput runs a three-state machine:
 * Idle moves to Touch when a press ray hits the collider and this control gains focus. Touch then
 * moves to Decide when the release also hits, or back to Idle when it misses. Update picks the
 * off, on or disable animation from that state and the input flag, and advances it one tick per
 * call.
 */
using solritor;
using UnityEngine;

namespace Pelrania
{
public class UIObjButtonCtrl : UICtrl
{
	private int animNoOff_ = 0;
	private int animNoOn_ = 0;
	private int animNoDisable_ = 0;
	private State state_ = State.Idle;
	private Obj  obj_   = null;

	public UIObjButtonCtrl(UIObjButtonBuildInfo buildInfo)
	{
		Init(buildInfo);
	}

	public override void PreDestroy()
	{
		Term();
	}

	private void Init(UIObjButtonBuildInfo buildInfo)
	{
		ctrlType_ = UICtrlType.ObjButton;
		isEnable_ = true;
		isDisp_   = true;
		isInput_  = true;

		name_     = buildInfo.name_;
		nameHash_ = Util.GetStrHash(buildInfo.name_);
		pos_      = buildInfo.pos_;
		scale_    = buildInfo.scale_;

		animNoOff_     = buildInfo.animNoOff_;
		animNoOn_      = buildInfo.animNoOn_;
		animNoDisable_ = buildInfo.animNoDisable_;

		UICtrl shareCtrl = null;
		Obj    shareObj  = null;
		// Sharing happens only when the named control exists and is itself an ObjButton; otherwise
		// the object loads on its own.
		if (buildInfo.shareName_ != null)
		{
			shareCtrl = UIMng.GetInstance().SearchControlByName(buildInfo.shareName_);
			if ((shareCtrl != null) && (shareCtrl.GetControlType() == UICtrlType.ObjButton))
			{
				shareObj = ((UIObjButtonCtrl)shareCtrl).GetObj();
			}
		}

		obj_ = null;
		if (buildInfo.resPath_ != null)
		{
			obj_ = new Obj();
			if (shareObj != null)
			{
				obj_.LoadShare(buildInfo.resPath_, shareObj);
			}
			else
			{
				obj_.Load(buildInfo.resPath_);
			}
			obj_.SetPos(pos_);
			obj_.SetScale(scale_);
			obj_.AddCollider();
		}

		SetState(State.Idle);
	}

	private void Term()
	{
		SetFocus(false);

		if (obj_ != null)
		{
			obj_.DeleteCollider();
			obj_.PreDestroy();
			obj_ = null;
		}
	}

	public override void Update()
	{
		if (obj_ != null)
		{
			State state = GetState();

			int currentAnimNo = obj_.GetAnimNo();
			int nextAnimNo = -1;

			// Disabled input takes priority only when animNoDisable_ is non-negative. Example:
			// input enabled, state Touch, animNoOn_ 2 and current animation 0 selects 2, restarts
			// it and ticks once.
			if      (IsInput() == false && animNoDisable_ >= 0) nextAnimNo = animNoDisable_;
			else if (state == State.Touch || state == State.Decide) nextAnimNo = animNoOn_;
			else                                                    nextAnimNo = animNoOff_;

			// Restarting only on a change keeps a running animation from resetting every frame. A
			// negative selection changes nothing and also stops ticking.
			if ((nextAnimNo >= 0) && (nextAnimNo != currentAnimNo))
			{
				obj_.SetAnimNo(nextAnimNo);
				obj_.RestartCellAnim();
			}

			if (nextAnimNo >= 0)
			{
				obj_.TickCellAnim(1);
			}

			obj_.SetDisp(IsDisp());

			obj_.Update();
		}
	}

	public override void UpdateInput()
	{
		// While another control holds focus, this button ignores input.
		if (IsFocusOnOther()) return;

		if (obj_ == null) return;
		MeshCollider collider = obj_.GetCollider();
		if (collider == null) return;

		switch (GetState())
		{
		case State.Idle:
			if (Pad.IsTouchOn())
			{
				Vector2 touchOnPoint = Pad.GetTouchOnPoint();
				Vector3 touchOnPoint3 = new Vector3(touchOnPoint.x, touchOnPoint.y, 0.0f);
				Ray ray = GameConst.GetCamera(obj_.GetGameObject().layer).ScreenPointToRay(touchOnPoint3);
				RaycastHit hit;
				// The ray is cast from the camera for the object's layer and must hit within 100
				// units.
				if (collider.Raycast(ray, out hit, 100.0f))
				{
					OnTouch();
				}
			}
			break;
		case State.Touch:
			if (Pad.IsTouchOff())
			{
				Vector2 touchOffPoint = Pad.GetTouchOffPoint();
				Vector3 touchOffPoint3 = new Vector3(touchOffPoint.x, touchOffPoint.y, 0.0f);
				Ray ray = GameConst.GetCamera(obj_.GetGameObject().layer).ScreenPointToRay(touchOffPoint3);
				RaycastHit hit;
				if (collider.Raycast(ray, out hit, 100.0f))
				{
					OnDecide();
				}
				else
				{
					// Releasing outside the collider cancels the press and gives up focus.
					Reset();
				}
			}
			break;
		case State.Decide:
			// Decide has no exit here, so the control stays decided, with IsDecide true, until
			// Reset is called.
			break;
		}
	}

	public override void Reset()
	{
		SetFocus(false);
		SetState(State.Idle);
	}

	public override void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}

	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;

		if (obj_ != null)
		{
			obj_.SetDisp(IsDisp(), isImmediately);
		}
	}

	public override void SetParentGameObject(GameObject parentObj)
	{
		if (obj_ != null)
		{
			obj_.SetParentGameObject(parentObj);
		}
	}

	/// <summary>
	/// Only the object moves; pos_ keeps the value from the build record.
	/// </summary>
	public override void SetPos(Vector3 pos)
	{
		if (obj_ != null)
		{
			obj_.SetPos(pos);
		}
	}

	public override void SetScale(Vector3 scale)
	{
		if (obj_ != null)
		{
			obj_.SetScale(scale);
		}
	}

	public void SetOffAnimNo(int animNo)
	{
		animNoOff_ = animNo;
	}

	public void SetOnAnimNo(int animNo)
	{
		animNoOn_ = animNo;
	}

	public void SetDisableAnimNo(int animNo)
	{
		animNoDisable_ = animNo;
	}

	public bool IsDecide()
	{
		return (GetState() == State.Decide);
	}

	public Obj GetObj()
	{
		return obj_;
	}



	private void SetState(State state)
	{
		state_ = state;
	}

	private State GetState()
	{
		return state_;
	}

	private void OnTouch()
	{
		SetFocus(true);
		// Focus can be refused; the state then stays Idle and the next press tries again.
		if (IsFocus())
		{
			SetState(State.Touch);
		}
	}

	private void OnDecide()
	{
		SetFocus(false);
		SetState(State.Decide);
	}

	private enum State
	{
		Idle,
		Touch,
		Decide
	};
}//class UIObjButtonCtrl
}//namespace Pelrania
