using solritor;
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// A button drawn by a sprite. Touches are tested against the collider of the node
/// nodeNameInput_ (every node when it is empty); the animation follows the state by name.
/// </summary>
public class UISpriteButtonCtrl : UICtrl
{
	private string nodeNameInput_;
	private string animNameOff_;
	private string animNameOn_;
	private string animNameDisable_;
	private bool   isAutoTickAnim_ = true;
	private solritor.Sprite spr_;
	/// <summary>Ticks the animation by elapsed time (at 60 frames a second) instead of one frame per Update.</summary>
	public bool IsTickAnimeFPS { get; set; }

	public UISpriteButtonCtrl(UISpriteButtonBuildInfo buildInfo)
	{
		InitBase(UICtrlType.SpriteButton, buildInfo, true);
		nodeNameInput_   = buildInfo.nodeNameInput_;
		animNameOff_     = buildInfo.animNameOff_;
		animNameOn_      = buildInfo.animNameOn_;
		animNameDisable_ = buildInfo.animNameDisable_;

		UISpriteButtonCtrl share = UIMng.GetInstance().SearchControlByName(buildInfo.shareName_) as UISpriteButtonCtrl;
		spr_ = new solritor.Sprite(0);
		if (share != null && share.spr_ != null)
		{
			spr_.LoadShare(buildInfo.resPath_, share.spr_, string.Empty);
		}
		else
		{
			spr_.Load(buildInfo.resPath_, string.Empty);
		}
		spr_.SetPos(pos_);
		// Scales given as Vector2 come with z 0; the node colliders need a depth scale.
		spr_.SetScale(new Vector3(scale_.x, scale_.y, 1.0f));
		if (string.IsNullOrEmpty(nodeNameInput_)) spr_.AddCollider();
		else spr_.AddNodeCollider(nodeNameInput_);
	}

	public override void PreDestroy()
	{
		SetFocus(false);
		if (spr_ != null)
		{
			spr_.DeleteCollider();
			spr_.PreDestroy(false);
			spr_ = null;
		}
	}

	public override void Update()
	{
		if (spr_ == null) return;
		// An empty disable name falls back to the on/off choice.
		string animName;
		if      (!IsInput() && !string.IsNullOrEmpty(animNameDisable_)) animName = animNameDisable_;
		else if (IsPressed())                                          animName = animNameOn_;
		else                                                           animName = animNameOff_;
		int animNo = spr_.SearchAnimNoByName(animName);
		// Restarts only on change; a missing name keeps whatever plays and stops ticking.
		if (animNo >= 0 && animNo != spr_.GetAnimNo())
		{
			spr_.SetAnimNo(animNo);
			spr_.RestartAnim();
		}
		if (animNo >= 0 && isAutoTickAnim_)
		{
			spr_.TickAnim(IsTickAnimeFPS ? Time.deltaTime * 60.0f : 1.0f, false);
		}
		spr_.SetDisp(IsDisp());
		spr_.Update();
	}

	protected override bool IsHit(Vector2 screenPos)
	{
		if (spr_ == null) return false;
		if (!string.IsNullOrEmpty(nodeNameInput_)) return IsHitCollider(spr_.GetNodeCollider(nodeNameInput_), screenPos);
		MeshCollider[] colliders = spr_.GetColliderList();
		if (colliders == null) return false;
		foreach (MeshCollider collider in colliders)
		{
			if (IsHitCollider(collider, screenPos)) return true;
		}
		return false;
	}

	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if (spr_ != null) spr_.SetDisp(IsDisp(), isImmediately);
	}

	public override void SetParentGameObject(GameObject parentObj) { if (spr_ != null) spr_.SetParentGameObject(parentObj); }
	public override void SetPos(Vector3 pos)     { pos_ = pos; if (spr_ != null) spr_.SetPos(pos); }
	public override void SetRot(Vector3 rot)     { if (spr_ != null) spr_.SetRot(rot); }
	public override void SetScale(Vector3 scale) { scale_ = scale; if (spr_ != null) spr_.SetScale(new Vector3(scale.x, scale.y, 1.0f)); }
	public void SetColor(Color color)            { if (spr_ != null) spr_.SetVertexColor(color); }
	public void SetOffAnimNo(string animName)     { animNameOff_ = animName; }
	public void SetOnAnimNo(string animName)      { animNameOn_ = animName; }
	public void SetDisableAnimNo(string animName) { animNameDisable_ = animName; }
	public void SetAutoTickAnim(bool isAutoTickAnim) { isAutoTickAnim_ = isAutoTickAnim; }
	public solritor.Sprite GetSprite() { return spr_; }
}
}
