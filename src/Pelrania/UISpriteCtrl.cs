/*
 * Wraps a solritor.Sprite as a UI control that takes no input. It loads the sprite from the build
 * record's path, sharing with another Sprite control named by shareName_ when one is found, and
 * resolves the record's animation name to a number. Each Update switches the sprite to that
 * animation if it differs, advances it one tick unless auto-ticking is off, and applies the
 * display flag.
 */
using solritor;
using UnityEngine;

namespace Pelrania
{
public class UISpriteCtrl : UICtrl
{
	/// <summary>
	/// -1 means no animation, and Update then neither switches nor ticks.
	/// </summary>
	private int      animNo_       = -1;
	private bool     isAutoTickAnim_ = true;
	private solritor.Sprite spr_       = null;

	public UISpriteCtrl(UISpriteBuildInfo buildInfo)
	{
		Init(buildInfo);
	}

	public override void PreDestroy()
	{
		Term();
	}

	private void Init(UISpriteBuildInfo buildInfo)
	{
		ctrlType_ = UICtrlType.Sprite;
		isEnable_ = true;
		isDisp_   = true;
		isInput_  = false;

		name_     = buildInfo.name_;
		nameHash_ = Util.GetStrHash(buildInfo.name_);
		pos_      = buildInfo.pos_;
		scale_    = buildInfo.scale_;

		UICtrl shareCtrl = null;
		solritor.Sprite shareSprite = null;
		if (buildInfo.shareName_ != null)
		{
			shareCtrl = UIMng.GetInstance().SearchControlByName(buildInfo.shareName_);
			if ((shareCtrl != null) && (shareCtrl.GetControlType() == UICtrlType.Sprite))
			{
				shareSprite = ((UISpriteCtrl)shareCtrl).GetSprite();
			}
		}

		spr_ = null;
		if (buildInfo.resPath_ != null)
		{
			spr_ = new solritor.Sprite(0);
			if (shareSprite != null)
			{
				spr_.LoadShare(buildInfo.resPath_, shareSprite, string.Empty);
			}
			else
			{
				spr_.Load(buildInfo.resPath_, string.Empty);
			}

			spr_.SetPos(pos_);
			spr_.SetScale(scale_);
		}

		// Without a loaded sprite the number stays -1, so no animation runs.
		animNo_ = (spr_ != null) ? spr_.SearchAnimNoByName(buildInfo.animName_) : -1;
		isAutoTickAnim_ = true;
	}

	private void Term()
	{
		if (spr_ != null)
		{
			spr_.PreDestroy(false);
			spr_ = null;
		}
	}

	public override void Update()
	{
		if (spr_ != null)
		{
			int currentAnimNo = spr_.GetAnimNo();
			int nextAnimNo    = animNo_;
			if ((nextAnimNo >= 0) && (nextAnimNo != currentAnimNo))
			{
				spr_.SetAnimNo(nextAnimNo);
				spr_.RestartAnim();
			}
			// With auto-tick off, the animation is still switched and restarted but is not
			// advanced here.
			if ((nextAnimNo >= 0) && isAutoTickAnim_)
			{
				spr_.TickAnim(1.0f, false);
			}

			spr_.SetDisp(IsDisp());

			spr_.Update();
		}
	}

	public override void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}

	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if (spr_ != null)
		{
			spr_.SetDisp(IsDisp(), isImmediately);
		}
	}

	public override void SetParentGameObject(GameObject parentObj)
	{
		if (spr_ != null)
		{
			spr_.SetParentGameObject(parentObj);
		}
	}

	public override void SetPos(Vector3 pos)
	{
		if (spr_ != null)
		{
			spr_.SetPos(pos);
		}
	}

	public override void SetRot(Vector3 rot)
	{
		if (spr_ != null)
		{
			spr_.SetRot(rot);
		}
	}

	public override void SetScale(Vector3 scale)
	{
		if (spr_ != null)
		{
			spr_.SetScale(scale);
		}
	}

	public void SetColor(Color color)
	{
		if (spr_ != null)
		{
			spr_.SetVertexColor(color);
		}
	}

	/// <summary>
	/// Takes effect on the next Update, which switches and restarts the animation only if the
	/// number changed.
	/// </summary>
	public void SetAnimNo(string animName)
	{
		animNo_ = spr_.SearchAnimNoByName(animName);
	}

	public void SetAutoTickAnim(bool isAutoTickAnim)
	{
		isAutoTickAnim_ = isAutoTickAnim;
	}

	public solritor.Sprite GetSprite()
	{
		return spr_;
	}
}
}
