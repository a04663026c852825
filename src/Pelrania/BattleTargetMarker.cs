/*
 * Keeps visibility, position, rotation and scale for one target-icon sprite and applies them to it
 * only in Update, so the setters take effect on the next Update. PreDestroy releases the sprite,
 * after which the null checks turn every sprite call into a no-op.
 */
using UnityEngine;

namespace Pelrania
{
public class BattleTargetMarker : BattlePartsBase
{
	/// <summary>
	/// SetupDisp uses this in place of the caller's z, so depth stays fixed whatever SetPos is
	/// given.
	/// </summary>
	private const float SPR_POS_Z = -15.75f;

	public enum AnimType
	{
		Left = 0,
		Right,

		Num
	}

	private solritor.Sprite spr_ = null;

	private Vector3 pos_;
	private Vector3 rot_;
	private Vector3 scale_;

	public BattleTargetMarker()
	{
		Init();
	}

	public void PreDestroy()
	{
		Term();
	}

	public void Update()
	{
		SetupDisp();
	}		

	public void SetUIEnable(bool isUIEnable)
	{
	}

	public override void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}
	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if (spr_ != null) {
			spr_.SetDisp(isDisp_, isImmediately);
		}
	}

	public void SetPos(Vector3 pos)
	{
		pos_ = pos;
	}

	public void SetRot(Vector3 rot)
	{
		rot_ = rot;
	}

	public void SetScale(Vector3 scale)
	{
		scale_ = scale;
	}	

	public void StartAnim(AnimType type)
	{
		if (spr_ != null) {
			// Any value other than Left, including Num, plays the right-hand animation.
			spr_.SetAnimNo((type == AnimType.Left) ? "target_icon_left" : "target_icon_right");
			spr_.RestartAnim();
		}
	}


	
	private void Init()
	{
		isDisp_ = false;

		spr_ = new solritor.Sprite(0);
		solritor.Debug.Assert(spr_ != null);
		spr_.Load("battle/target_icon/target_icon.uss", string.Empty);

		pos_ = Vector3.zero;
		rot_ = Vector3.zero;
		scale_ = Vector3.one;
	}

	private void Term()
	{
		if (spr_ != null) {
			spr_.PreDestroy(false);
			spr_ = null;
		}
	}

	private void SetupDisp()
	{		
		if (spr_ != null) {
			spr_.SetDisp(isDisp_);
			spr_.SetPos(new Vector3(pos_.x, pos_.y, SPR_POS_Z));
			spr_.SetRot(rot_);
			spr_.SetScale(scale_);
			// Advances the animation by a fixed step of 1.0 on each Update call.
			spr_.TickAnim(1.0f, false);
			spr_.Update();
		}
	}

}
}
