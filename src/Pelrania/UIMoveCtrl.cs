using UnityEngine;

namespace Pelrania
{
/// <summary>
/// Moves a 2D offset from a start to an end position over a number of Update calls, then may
/// bounce once by a height over further calls.
/// </summary>
public class UIMoveCtrl
{
	public enum MoveMode
	{
		Linear,			// constant speed
		Sine,			// eases out along a quarter sine
		Linear_Bound,	// constant speed, then one bounce
	}

	private Vector2  startPos_;
	private Vector2  endPos_;
	private Vector2  movePos_;
	private float    boundHeight_;
	private MoveMode mode_;
	private int      moveFrame_;
	private int      boundFrame_;
	private int      waitFrame_;
	private int      holdFrame_;
	private int      count_;
	private bool     isMoving_;

	/// <summary>
	/// Waits waitFrame calls, moves over moveFrame calls, bounces over boundFrame calls (the
	/// Bound modes), then holds holdFrame calls before IsMoving turns false.
	/// </summary>
	public void StartMove(Vector2 startPos, Vector2 endPos, float boundHeight, MoveMode mode, int moveFrame, int boundFrame, int waitFrame, int holdFrame)
	{
		startPos_    = startPos;
		endPos_      = endPos;
		movePos_     = startPos;
		boundHeight_ = boundHeight;
		mode_        = mode;
		moveFrame_   = moveFrame;
		boundFrame_  = mode == MoveMode.Linear_Bound ? boundFrame : 0;
		waitFrame_   = waitFrame;
		holdFrame_   = holdFrame;
		count_       = 0;
		isMoving_    = true;
	}

	public void Update()
	{
		if (!isMoving_) return;
		++count_;
		int t = count_ - waitFrame_;
		if (t <= 0) return;
		if (t <= moveFrame_)
		{
			float rate = (float)t / moveFrame_;
			if (mode_ == MoveMode.Sine) rate = Mathf.Sin(rate * Mathf.PI * 0.5f);
			movePos_ = Vector2.Lerp(startPos_, endPos_, rate);
			return;
		}
		t -= moveFrame_;
		if (t <= boundFrame_)
		{
			// One arc up and back down to the end position.
			movePos_ = endPos_ + new Vector2(0.0f, boundHeight_ * Mathf.Sin((float)t / boundFrame_ * Mathf.PI));
			return;
		}
		movePos_ = endPos_;
		if (t - boundFrame_ > holdFrame_) isMoving_ = false;
	}

	public bool IsMoving()       { return isMoving_; }
	public Vector2 GetMovePos()  { return movePos_; }
}
}
