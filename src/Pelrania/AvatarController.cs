/*
 * Moves, animates and culls town avatars and attendants from a per-frame AI routine. Each instance
 * registers in a static list on Awake. Each unpaused Update calls the current ProcAI delegate,
 * then ProcMove, then UpdateAnim. After that it toggles child visibility against the scrolling
 * background and pushes position, facing and z to whichever model was attached. An AI routine
 * usually starts movement through Walk, which asks TownPathMng for a path; ProcMove then steps
 * along the stored path coordinates toward the goal. Static fields hold the own avatar and
 * attendant, the background, and an excluded area that all random walkers respect.
 */
using UnityEngine;
using System.Collections.Generic;	// List<>

namespace Pelrania {
public class AvatarController : MonoBehaviour {

	/// <summary>
	/// Filled in Awake and emptied in OnDestroy, so it lists every live controller in Awake order;
	/// FindWithPlayerID and Get search it.
	/// </summary>
	static	List<AvatarController>	avatarControllers_ = new List<AvatarController>();

	/// <summary>
	/// SetAvatarModel overloads set one of these two and null the other, and that one choice
	/// decides which model gets animation, sprite frames and footstep sounds.
	/// </summary>
	private AvatarModel			avatarModel_ = null;
	private AttendantModel		attendantModel_ = null;

	/// <summary>
	/// Called once per unpaused Update; replace it only through ChangeAI so the new routine runs
	/// its init block.
	/// </summary>
	private							ProcAI		procAI_;
	[SerializeField]	private		bool		isMoving_ = false;
	[SerializeField]	private		bool		isJoinParty_ = false;
	[SerializeField]	private		bool		isPause_ = false;
	[SerializeField]	private		string		playerID_ = string.Empty;
	[SerializeField]	private		bool		isArrived_ = false;
	public				string		AIName_ = string.Empty;
	/// <summary>
	/// Seconds accumulated by the AI routines, compared with waitTime_ or with a one-second re-path
	/// limit.
	/// </summary>
	private				float		timer_;
	private				float		waitTime_;
	/// <summary>
	/// While true, the next call of the current AI routine runs its init block; ChangeAI sets it
	/// whenever the delegate changes.
	/// </summary>
	private				bool		initAI_ = true;
	private				Rect		walkArea_;
	[SerializeField]	private		Transform	targetTransform_ = null;
	private				Vector2		avatarDir_ = new Vector2();
	private				AvatarController	targetAC_;
	private				int			partyNum_;
	private				int			indexInParty_;
	/// <summary>
	/// Current waypoint; moveTargetLen_ is the distance still left to it and moveCount_ the index
	/// of the next path coordinate to read.
	/// </summary>
	private				Vector2		moveTargetPos_;
	private				float		moveTargetLen_;
	private				int			moveCount_;
	private				Vector2		moveStartPos_;
	private				Vector2		moveGoalPos_;
	/// <summary>
	/// Exact position on the path; the transform is drawn slightly off it by the smoothing in
	/// ProcMove.
	/// </summary>
	private				Vector3		movePos_;
	private				Vector2		moveDir_;
	private				Vector2		direction_;
	[SerializeField]	private		float		accel_ = 700f;
	[SerializeField]	private		float		speed_ = 0f;
	/// <summary>
	/// Scales speed by direction, so vertical travel is slower on screen.
	/// </summary>
	private				float		speedDirRatio_ = 1f;
	[SerializeField]	private		float		speedMax_ = 350f;
	private		const	int			PATH_DIV_NUM_1ST = 10;
	private		const	int			PATH_DIV_NUM_X = 3;
	private		const	int			PATH_DIV_NUM_Y = 4;
	private		const	int			PATH_DIV_NUM_XY = 5;
	private	Effect		effectRunA_ = null;
	private	Effect		effectRunB_ = null;
	private	bool		isInView_ = true;
	private	enum AnimType {
		Wait,
		Run,
		BattleWait,
		Attack,
		ChantBegin,
		ChantMain,
		ChantEnd,
		Damage,
		Down,
		Wait_BH,
		Run_BH,
		BattleWait_BH,
		Attack_BH,
		Damage_BH,
		Down_BH,
		Num,

		/// <summary>
		/// Starting value that matches no real animation, so the first request always differs from
		/// anim_ and starts an animation.
		/// </summary>
		Indefinite = 16,
	}
	private const	int			ANIM_INTP_TIME = 12;
	/// <summary>
	/// anim_ is what plays, animReq_ is this frame's request and animReserve_ holds the previous
	/// frame's request; see UpdateAnim.
	/// </summary>
	private			AnimType	anim_ = AnimType.Indefinite;
	private			AnimType	animReserve_ = AnimType.Indefinite;
	private			AnimType	animReq_ = AnimType.Indefinite;
	[SerializeField] private		bool		isFootstep_ = false;
	[SerializeField] private		string		footstepSE_ = string.Empty;
	[SerializeField] private		SoundHandle	soundHandleFootstep_ = null;
	public	enum FootstepType {
		None,

		Normal,
		Wood,
		Sand,
		Snow,
	}
	private	FootstepType	footstepType_ = FootstepType.None;
	private TownPathMng pathMng_ = null;
	private Transform transform_;
	/// <summary>
	/// GetNearPos tests distances 16, 32 … 240, so 15 steps of four points each.
	/// </summary>
	private const	float	TOUCH_DIST_UNIT = 16f;
	private const	float	TOUCH_DIST_MAX	= 256f;
	static private	Rect	excludedArea_ = new Rect();
	static private	bool	isExcludedArea_ = false;
	static	private AvatarController myAvatar_ = null;
	static	private AvatarController myAttendant_ = null;
	static	private ScrollBg	scrollBg_ = null;

	//setter
	public void SetAvatarModel(AvatarModel avatarModel) {
		avatarModel_ = avatarModel;
		attendantModel_ = null;
		avatarDir_ = avatarModel_.GetDir();
	}
	public void SetAvatarModel(AttendantModel attendantModel) {
		avatarModel_ = null;
		attendantModel_ = attendantModel;
		avatarDir_ = attendantModel_.GetDir();
	}

	//getter
	public AvatarModel GetAvatarModel() {
		return avatarModel_;
	}
	public AttendantModel GetAttendantModel() {
		return attendantModel_;
	}

	/**
	 * Avatarを操作するオブジェクトに対して、タグを使って制御を行うことがあります。
	 * 自分のAvatarは必ず MyAvatar を設定してください
	 */
	public void SetTag(string myTag) {
		tag = myTag;

		// A later call with the same tag replaces the earlier static pointer.
		if (tag == "MyAvatar") {
			myAvatar_ = this;
		} else if (tag == "MyAttendant") {
			myAttendant_ = this;
		}
	}

	public string	playerID
	{
		get { return playerID_; }
		set { playerID_ = value; }
	}

	public void SetDir(Vector2 dir) {
		avatarDir_ = dir;
	}

	public Vector2 GetDir() {
		return avatarDir_;
	}

	public void SetDirToward(Vector3 pos) {
		// The Vector3 difference becomes a Vector2, dropping z; the result is not normalized.
		SetDir(pos - transform.localPosition);
	}

	public void AutoWalk() {
		Rect	walkArea;

		// The walk area is centred on the origin: a 2000×1200 background gives Rect(-1000, -600,
		// 2000, 1200).
		if (scrollBg_) {
			float bgW = scrollBg_.GetBgSize().x;
			float bgH = scrollBg_.GetBgSize().y;
			walkArea = new Rect(-bgW*0.5f, -bgH*0.5f, bgW, bgH);
		} else {
			walkArea = new Rect(-1024, -1024, 2048, 2048);
		}

		AutoWalk(walkArea);
	}

	public void AutoWalk(Rect walkArea) {
		walkArea_ = walkArea;
		AutoWalk(true);
	}

	public void AutoWalk(bool isAutoWalk) {
		if (isAutoWalk) {
			// Delegates compare equal when target and method match, so calling this again while
			// already walking randomly does not reset the routine.
			ChangeAI(new ProcAI(ProcAI_RandomWalk));
		} else {
			ChangeAI(new ProcAI(ProcAI_None));
			StopWalking();
		}
	}

	public void AutoAttendant() {
		AutoAttendant(true);
	}

	public void AutoAttendant(bool isAutoAttendant) {
		if (isAutoAttendant) {
			ChangeAI(new ProcAI(ProcAI_AttendantChaseParty));
		} else {
			ChangeAI(new ProcAI(ProcAI_AttendantStand));
		}
	}

	public bool Stand(Vector3 dst, bool nearPos = true) {
		// With nearPos, a blocked destination is moved to the nearest free point GetNearPos finds;
		// if none exists the call fails and nothing moves.
		if (nearPos && ! GetNearPos(dst, out dst)) {
			return false;
		}

		transform_.localPosition = dst;
		return true;
	}

	public bool Walk(Vector3 dst, bool nearPos = true, float timeoutSec = 0) {
		if (pathMng_ == null) {
			// 忍者アバターなど地面上に一緒に描画されるものは、インスタンスが定まらない可能性もある為
			// ここで取得
			pathMng_ = TownPathMng.CreateInstance();

			if (pathMng_ == null) {
				return false;
			}
		}

		if (nearPos && ! GetNearPos(dst, out dst)) {
			return false;
		}

		// On success, movement starts from the current position; moveTargetLen_ = 0 makes ProcMove
		// fetch path index 1 on its first frame, and accel_ = 2 × speedMax_ reaches full speed in
		// half a second. speed_ is not reset, so re-pathing mid-walk keeps the current speed.
		if (pathMng_.FindPath(transform_.localPosition.x, transform_.localPosition.y, dst.x, dst.y, timeoutSec)) {
			isMoving_ = true;
			isArrived_ = false;
			moveCount_ = 1;
			moveStartPos_.x = transform_.localPosition.x;
			moveStartPos_.y = transform_.localPosition.y;
			moveGoalPos_ = dst;
			moveTargetPos_ = moveStartPos_;
			moveTargetLen_ = 0;
			movePos_ = transform_.localPosition;
			accel_ = speedMax_ * 2;
			return true;
		}
		return false;
	}

	public static bool GetNearPos(Vector3 src, out Vector3 dst) {
		dst = src;
		// Without a collision map the point is not checked, dst equals src and the result is
		// false.
		if (TownAtariMng.GetInstance() == null) {
			return false;
		}

		if (! TownAtariMng.GetInstance().IsAtari(src.x, src.y)) {
			return true;
		}
		
		// Each distance tries y−d, y+d, x−d, x+d in that order. Example: src blocked, (x, y−16)
		// blocked, (x, y+16) free gives dst = (x, y+16).
		for (float delta = TOUCH_DIST_UNIT; delta < TOUCH_DIST_MAX; delta += TOUCH_DIST_UNIT) {
			if (! TownAtariMng.GetInstance().IsAtari(src.x, src.y - delta)) {
				dst.Set(src.x, src.y - delta, src.z);
				return true;
			}
			if (! TownAtariMng.GetInstance().IsAtari(src.x, src.y + delta)) {
				dst.Set(src.x, src.y + delta, src.z);
				return true;
			}
			if (! TownAtariMng.GetInstance().IsAtari(src.x - delta, src.y)) {
				dst.Set(src.x - delta, src.y, src.z);
				return true;
			}
			if (! TownAtariMng.GetInstance().IsAtari(src.x + delta, src.y)) {
				dst.Set(src.x + delta, src.y, src.z);
				return true;
			}
		}

		return false;
	}

	public void Pause(bool isPause) {
		isPause_ = isPause;
		// Pausing forces Wait at once; unpausing lets ChangeAI re-choose between party following
		// and random walking.
		if (isPause_) {
			SetAnim(AnimType.Wait);
		} else {
			ChangeAI();
		}
	}

	public void StopWalking() {
		RequestAnim(AnimType.Wait);
		if (isMoving_) {
			// Snaps from the smoothed display position back onto the exact path position.
			transform_.localPosition = movePos_;
		}
		speed_ = 0;
		isMoving_ = false;
	}

	public Vector3 GetPos() {
		return transform_.localPosition;
	}
	public Vector2 GetPos2() {
		return transform_.localPosition;
	}
	public bool isArrived {
		get { return isArrived_; }
	}
	public bool isMoving {
		get { return isMoving_; }
	}
	public bool isJoinParty {
		get { return isJoinParty_; }
	}

	public Vector3 GetGoalPos() {
		return moveGoalPos_;
	}
	public Vector2 GetGoalPos2() {
		return moveGoalPos_;
	}

	public static List<AvatarController> avatarControllers {
		get { return avatarControllers_; }
	}

	public static AvatarController myAvatar {
		get { return myAvatar_; }
	}
	public static AvatarController myAttendant {
		get { return myAttendant_; }
	}

	public float speedMax {
		get { return speedMax_; }
		set { speedMax_ = value; }
	}
	public float accel {
		get { return accel_; }
	}

	public bool CheckInView() {
		if (! scrollBg_) {
			// 街の中に居ない人は常に表示
			return true;
		}

		float	x = transform_.localPosition.x;
		float	y = transform_.localPosition.y;
		// The avatar counts as visible if a box 150 wide, from 30 below to 120 above its position,
		// overlaps the displayed area.
		Rect	rc = Rect.MinMaxRect(x - 75, y - 30, x + 75, y + 120);

		return scrollBg_.dispArea.Overlaps(rc);
	}

	/// <summary>
	/// Turns exclusion on, then relocates random walkers standing inside the area to free random
	/// points in their own walk area.
	/// </summary>
	public static void ExcludeFrom(Rect area) {
		ExcludeFrom(true);
		excludedArea_ = area;

		// 出現していた人が場所を空けた領域にいたら、場所移動
		Vector3		movePos = new Vector3();
		int			k;

		foreach (AvatarController	ac in avatarControllers_) {
			// Only RandomWalk avatars are moved; party followers and attendants keep their place.
			if (ac.procAI_ != new ProcAI(ac.ProcAI_RandomWalk)) {
				continue;
			}

			Transform trans = ac.transform;
			// k is shared by both loops, so each avatar gets at most 100 random tries in total;
			// after a move the outer loop re-checks that the new point left the area.
			for (k = 0; k < 100; k++) {
				if (! area.Contains(trans.localPosition)) {
					break;
				}

				for ( ; k < 100; k++) {
					movePos.x = Random.Range(ac.walkArea_.xMin, ac.walkArea_.xMax);
					movePos.y = Random.Range(ac.walkArea_.yMin, ac.walkArea_.yMax);

					if (! TownAtariMng.GetInstance().IsAtari(movePos.x, movePos.y)) {
						trans.localPosition = movePos;
						break;
					}
				}
			}
		}
	}
	public static void ExcludeFrom(bool isExcludedArea) {
		isExcludedArea_ = isExcludedArea;
	}

	public void ChangeFootstep(FootstepType footstepType) {
		// Setting the same type again returns early and does not restart the sound.
		if (footstepType_ == footstepType) {
			return;
		}
		footstepType_ = footstepType;

		// FootstepType.None matches no case and keeps the previous sound name.
		if (avatarModel_ != null) {
			// Avatarの場合は、土の上を歩くモーションを持たず、地面の種類によって歩行SEを変更する
			switch (footstepType_) {
			  case FootstepType.Normal:	footstepSE_ = "SD_FOOTSTEP01";	break;
			  case FootstepType.Wood:	footstepSE_ = "SD_FOOTSTEP02";	break;
			  case FootstepType.Sand:	footstepSE_ = "SD_FOOTSTEP03";	break;
			  case FootstepType.Snow:	footstepSE_ = "SD_FOOTSTEP05";	break;
			}
		} else if (attendantModel_ != null) {
			// 忍者の場合は常に同じモーションで土の上を歩き、SEは地面の種類に関わらず一定
			footstepSE_ = "SD_FOOTSTEP04";
		}

		// The loop is restarted only if it was already playing; otherwise UpdateAnim starts it
		// with the new name on the next Run.
		if (soundHandleFootstep_) {
			// SEを入れ替える
			soundHandleFootstep_.Stop();
			soundHandleFootstep_ = SoundManager.Play(footstepSE_, null, 0).Loop(true);
		}
	}

	static public AvatarController FindWithPlayerID(string playerID) {
		foreach (AvatarController ac in avatarControllers_) {
			if (ac.playerID == playerID) {
				return ac;
			}
		}

		return null;
	}

	static public AvatarController Get(int index) {
		if (index < 0 || avatarControllers_.Count <= index) {
			return null;
		}

		return avatarControllers_[index];
	}

	void Awake() {
		// Gives Update a routine to call before any AI is chosen.
		procAI_ = new ProcAI(ProcAI_None);
		transform_ = transform;

		avatarControllers_.Add(this);
	}

	void Start() {
		// SetTag must run before Start for footstep sounds to be enabled.
		if (tag == "MyAvatar" || tag == "MyAttendant") {
			isFootstep_ = true;
		}
		// footstepType_ starts as None, so this call always goes past the early return and picks a
		// sound name.
		ChangeFootstep(FootstepType.Normal);
	}

	void OnDestroy() {
		if (soundHandleFootstep_) {
			soundHandleFootstep_.Stop();
			soundHandleFootstep_ = null;
		}

		avatarControllers_.Remove(this);
	}

	void OnEnable() {
		if (soundHandleFootstep_) {
			soundHandleFootstep_.Stop();
			soundHandleFootstep_ = SoundManager.Play(footstepSE_, null, 0).Loop(true);
		}
	}

	/// <summary>
	/// The handle is kept so OnEnable can restart the loop.
	/// </summary>
	void OnDisable() {
		if (soundHandleFootstep_) {
			soundHandleFootstep_.Stop();
		}
	}

	void Update() {
		// The background is looked up by object name until found; it is static and therefore
		// shared by all controllers.
		if (! scrollBg_) {
			GameObject go = GameObject.Find("ScrollBg_");
			if (go) {
				scrollBg_ = go.GetComponent<ScrollBg>();
			}
		}

		// While paused, only AI, movement and animation stop; visibility, z and model updates
		// continue.
		if (! isPause_) {
			procAI_();
			ProcMove();
			UpdateAnim();
		}

		// 画面内に居る人だけ表示する
		bool isInView = CheckInView();
		// Children are toggled only when visibility changes or the model reports a hierarchy
		// change, not every frame.
		if (isInView_ != isInView || (avatarModel_ != null && avatarModel_.IsHierarchyChanged())) {
			int childCount = transform_.childCount;
			for (int i = 0; i < childCount; i++) {
				Transform child = transform_.GetChild(i);
				child.gameObject.SetActive(isInView);
			}

			if (avatarModel_ != null) {
				avatarModel_.SetDisp(isInView);
				avatarModel_.SetHierarchyChanged(false);
			}
		}
		isInView_ = isInView;

		Vector3 pos = transform_.localPosition;
		// Greater y gives greater z: y = 200 gives z = −9.0, y = −200 gives z = −11.0.
		pos.z = -10.0f + pos.y*0.005f;
		transform_.localPosition = pos;
		if (isInView) {
			if (avatarModel_ != null) {
				avatarModel_.SetPos(pos);
				avatarModel_.SetDir(avatarDir_);
				avatarModel_.Update();
			} else if (attendantModel_ != null) {
				attendantModel_.SetPos(pos);
				attendantModel_.SetDir(avatarDir_);
				attendantModel_.Update();
			}
		}
	}

	void LateUpdate() {
	}

	private delegate void ProcAI();

	private void ProcAI_None() {
		if (initAI_) {
			AIName_ = "None";
			IsJoinParty();
			initAI_ = false;
		}
	}

	private void ProcAI_RandomWalk() {
		if (initAI_) {
			AIName_ = "RandomWalk";
			if (IsJoinParty()) {
				ChangeAI(new ProcAI(ProcAI_JoinParty));
				return;
			}
			// Random.Range with ints excludes the maximum, so the first wait is −20…119 seconds; a
			// negative wait makes the first walk start on the first idle frame.
			waitTime_ = Random.Range(-20, 120);
			initAI_ = false;
		}

		// Waiting time counts only while standing.
		if (isMoving_) {
			timer_ = 0;
			return;
		}
		timer_ += Time.deltaTime;
		if (timer_ < waitTime_) {
			return;
		}
		timer_ = 0;
		if (IsJoinParty()) {
			ChangeAI(new ProcAI(ProcAI_JoinParty));
			return;
		}

		Vector3 pos = AvatarPos.GetRandom(this);
		if (isExcludedArea_ && excludedArea_.Contains(pos)) {
			// 出点づめが除外領域だったら移動しない！
			pos = transform_.localPosition;
		}

		speedMax_ = 80;
		// The path search gets a 0.01-second timeout; if it fails, the avatar simply waits another
		// 20–79 seconds.
		Walk(pos, true, 0.01f);

		waitTime_ = Random.Range(20, 80);

	}

	private void ProcAI_JoinParty() {
		if (initAI_) {
			AIName_ = "JoinParty";
			if (!IsJoinParty()) {
				ChangeAI(new ProcAI(ProcAI_RandomWalk));
				return;
			}
			// partyNum_ is kept so a change in party size can re-run this setup. Each member
			// follows the player one index ahead of it.
			partyNum_ = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			indexInParty_ = PlayerMng.GetInstance().PartyPlayers.GetIndex(playerID);
			string targetID = PlayerMng.GetInstance().PartyPlayers.GetPlayerIDByIndex(indexInParty_-1);
			if (targetID == null) {
				print("ProcAI_JoinParty:targetIDが見つかりません");
				ChangeAI(new ProcAI(ProcAI_RandomWalk));
				return;
			}
			AvatarController ac = FindWithPlayerID(targetID);
			if (! ac) {
				print("ProcAI_JoinParty:AvatarControllerが見つかりません");
				ChangeAI(new ProcAI(ProcAI_RandomWalk));
				return;
			}
			targetTransform_ = ac.transform;
			// Starts past the one-second limit so the first follow step is not delayed.
			timer_ = 100.0f;
			initAI_ = false;
		}

		if (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() != partyNum_) {
			initAI_ = true;
			return;
		}

		timer_ += Time.deltaTime;
		// While moving, the target is re-pathed at most once per second.
		if (isMoving_ && timer_ < 1f) {
			return;
		}
		Vector3 dir = targetTransform_.localPosition - transform_.localPosition;
		if (dir.sqrMagnitude < 100*100) {
			return;
		}
		timer_ = 0;

		if (!IsJoinParty()) {
			ChangeAI(new ProcAI(ProcAI_RandomWalk));
			return;
		}

		speedMax_ = 250f;
		// Aims 70 units short of the target along the line toward it: a target 300 units to the
		// right gives a goal 230 units right.
		Walk(targetTransform_.localPosition - dir.normalized*70, true);
	}

	private void ProcAI_AttendantStand() {
		if (initAI_) {
			AIName_ = "AttendantStand";
			SetAnim(AnimType.Wait);
			initAI_ = false;
		}
	}

	private void ProcAI_AttendantChaseParty() {
		if (initAI_) {
			AIName_ = "AttendantChaseParty";
			AvatarController ac = myAvatar;
			if (! ac) {
				print("ProcAI_AttendantChaseParty:AvatarControllerが見つかりません");
				ChangeAI(new ProcAI(ProcAI_AttendantStand));
				return;
			}
			targetAC_ = ac;
			targetTransform_ = ac.transform;
			timer_ = 100.0f;
			initAI_ = false;
		}

		timer_ += Time.deltaTime;
		if (isMoving_ && timer_ < 1f) {
			return;
		}
		Vector3 dir = targetTransform_.localPosition - transform_.localPosition;
		if (dir.sqrMagnitude < 80*80) {
			return;
		}
		timer_ = 0;

		speedMax_ = 300f;

		// Picks a point 50 units to the side the avatar faces and 10 units lower in y; no new walk
		// starts while within 80 units.
		if (targetAC_.GetDir().x < 0) {
			dir.x = -50;
		} else {
			dir.x = 50;
		}
		dir.y = -10;
		Walk(targetTransform_.localPosition + dir, true);
	}

	private void ChangeAI(ProcAI procAI) {
		// Resetting initAI_ only on a real change keeps a routine's state when it is reassigned to
		// itself.
		if (procAI_ != procAI) {
			initAI_ = true;
		}
		procAI_ = procAI;
	}

	public bool ChangeAI()
	{
		ProcAI old = procAI_;

		// 自動移動以外は変更しない。
		if (procAI_ != new ProcAI(ProcAI_None)
			&& procAI_ != new ProcAI(ProcAI_AttendantStand)
			&& procAI_ != new ProcAI(ProcAI_AttendantChaseParty)
			) {
			if (IsJoinParty()) {
				ChangeAI(new ProcAI(ProcAI_JoinParty));
			} else {
				ChangeAI(new ProcAI(ProcAI_RandomWalk));
			}
		}
		return (old != procAI_);
	}

	private bool IsJoinParty() {
		isJoinParty_ = PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(playerID);
		return isJoinParty_;
	}

	private void ProcMove() {
		if (isMoving_ == false) {
			return;
		}
		if (pathMng_ == null) {
			return;
		}
		// A town left in this frame has dropped its collision map before its avatars' last Update.
		if (TownAtariMng.GetInstance() == null) {
			return;
		}

		Vector2		addMoveVec;
		Vector3		lastMoveVec;
		float		distTime = Time.deltaTime;
		// Speed integrates accel_ and is clamped to [0, speedMax_]; speed here is this frame's
		// distance.
		speed_ += accel_ * distTime;
		if (speed_ > speedMax_) {
			speed_ = speedMax_;
		} else if (speed_ < 0) {
			speed_ = 0;
		}
		float	speed = speed_ * speedDirRatio_ * distTime;

		// Consumes every waypoint reachable this frame and subtracts the time each took. Example:
		// speed_ 100, ratio 1, dt 0.1 gives 10 units; 4 units remaining leave 0.06 s, so the next
		// leg gets 6 units.
		while (isArrived_ == false && moveTargetLen_ <= speed) {
			movePos_ = moveTargetPos_;

			distTime -= moveTargetLen_ / (speed_ * speedDirRatio_);
			moveTargetLen_ = 0;
			// Path indices below length−1 come from the path, index length−1 is replaced by the
			// exact goal, and past that the avatar arrives.
			if (moveCount_ < pathMng_.GetPathLength()-1) {
				pathMng_.GetPathCoord(moveCount_, out moveTargetPos_.x, out moveTargetPos_.y);
			} else if (moveCount_ == pathMng_.GetPathLength()-1) {
				moveTargetPos_ = moveGoalPos_;
			} else {
				isArrived_ = true;
				// Arrival zeroes speed_, so the check at the end of this method stops and snaps in
				// the same frame; the negative accel_ stays until the next Walk.
				accel_ = -speedMax_ * 4;
				speed_ = 0f;
			}
			moveCount_++;
			if (isArrived_) {
				speed = moveTargetLen_;
				continue;
			}

			// 進捗が、次の位置に到着したら、
			// 次方向と速度を設定し、
			// すぐに次位置方向へ移行する
			Vector2 v = moveTargetPos_ - new Vector2(movePos_.x, movePos_.y);
			moveTargetLen_ = v.magnitude;
			moveDir_ = v / moveTargetLen_;

			// Vertical movement is scaled by 0.75: direction (0, 1) gives ratio 0.75, (0.6, 0.8)
			// gives about 0.85.
			Vector2 v2 =  new Vector2(moveDir_.x, moveDir_.y*0.75f);	// 見下ろし視点に合わせて誤差を設定する！
			speedDirRatio_ = v2.magnitude;

			// 経過時間 <--> 離れた距離
			speed = speed_ * speedDirRatio_ * distTime;
		}

		addMoveVec = moveDir_ * speed;
		movePos_.x += addMoveVec.x;
		movePos_.y += addMoveVec.y;

		moveTargetLen_ -= speed;

		// Facing is smoothed 20% per frame, and the drawn position blends 20% path position with
		// 80% of the previous position advanced along that facing, which rounds corners.
		direction_ = (direction_ * 0.8f + moveDir_ * 0.2f).normalized;
		lastMoveVec = movePos_ * 0.2f + (transform_.localPosition + new Vector3(speed*direction_.x, speed*direction_.y, 0)) * 0.8f;
		// If the smoothed point is blocked, the avatar snaps onto the path to stay on walkable
		// ground.
		if (! TownAtariMng.GetInstance().IsAtari(lastMoveVec.x, lastMoveVec.y)) {
			transform_.localPosition = lastMoveVec;
		} else {
			transform_.localPosition = movePos_;
			direction_ = moveDir_;
		}

		// Facing changes only when the horizontal component exceeds 0.25 and speed exceeds 10% of
		// the maximum, so mostly vertical moves keep the last left/right facing.
		if (Mathf.Abs(moveDir_.x) > 0.25f && speed_ > speedMax_ * 0.1f) {
			avatarDir_ = moveDir_;
		}

		if (speed_ < 1f) {
			// ほぼ停止。アニメーションが速く見えないようにWaitにする
			RequestAnim(AnimType.Wait);
		} else if (speed_ < 100f) {	// 走るアニメーションに
			RequestAnim(AnimType.Run);
		} else {
			RequestAnim(AnimType.Run);
			float	frame = GetAnimFrame();
			// Run dust effects start in animation frame windows (1, 5) and (22, 26); at most one
			// of each exists until it stops moving.
			if (effectRunA_ == null && 1.0f < frame && frame < 5.0f) {
				effectRunA_ = EffectManager.Play(EffectID.effect_RunA, transform_.localPosition);
				if (effectRunA_ != null) {
					effectRunA_.SetScale(transform_.localScale);
				}
			}

			if (effectRunB_ == null && 22.0f < frame && frame < 26.0f) {
				effectRunB_ = EffectManager.Play(EffectID.effect_RunB, transform_.localPosition);
				if (effectRunB_ != null) {
					effectRunB_.SetScale(transform_.localScale);
				}
			}
		}
		if (effectRunA_ != null && ! effectRunA_.IsMoving()) {
			effectRunA_ = null;
		}
		if (effectRunB_ != null && ! effectRunB_.IsMoving()) {
			effectRunB_ = null;
		}

		if (speed_ == 0) {
			transform_.localPosition = movePos_;
			isMoving_ = false;
		}
	}

	private void UpdateAnim() {
		// A request takes effect only after it has stood for two consecutive frames. Example: Run
		// requested once, then Wait again, leaves anim_ as Wait, because the matching request
		// refreshes animReserve_.
		if (anim_ == animReq_) {
			animReserve_ = animReq_;
		}
		// 要求があった、もしくは補間が終わったら
		if (anim_ != animReserve_) {
			anim_ = animReserve_;
			string animName = anim_.ToString();
			if (avatarModel_ != null) {
				// The local enum name is parsed into the model's enum; Enum.Parse throws if that
				// enum lacks the same name.
				BattleModel.AnimType	type = (BattleModel.AnimType)System.Enum.Parse(typeof(BattleModel.AnimType), animName);
				avatarModel_.StartAnim(type, ANIM_INTP_TIME);
			} else if (attendantModel_ != null) {
				AttendantModel.AnimType	type = (AttendantModel.AnimType)System.Enum.Parse(typeof(AttendantModel.AnimType), animName);
				attendantModel_.StartAnim(type, ANIM_INTP_TIME);
			}

			// Own avatars start the looping footstep on Run and stop it on Wait; other animations
			// leave it as is.
			if (isFootstep_) {
				if (anim_ == AnimType.Run) {
					if (! soundHandleFootstep_) {
						soundHandleFootstep_ = SoundManager.Play(footstepSE_, null, 0).Loop(true);
					}
				} else if (anim_ == AnimType.Wait) {
					if (soundHandleFootstep_) {
						soundHandleFootstep_.Stop();
						soundHandleFootstep_ = null;
					}
				}
			}
		}
		animReserve_ = animReq_;
	}

	private void RequestAnim(AnimType anim) {
		animReq_ = anim;
	}
	/// <summary>
	/// Setting both request fields skips the two-frame delay and switches at once.
	/// </summary>
	private void SetAnim(AnimType anim) {
		animReq_ = anim;
		animReserve_ = anim;
		UpdateAnim();
	}
	private void SetAnimSpeedRatio(float ratio) {
		if (avatarModel_ != null) {
			avatarModel_.animSpeedRatio = ratio;
		} else if (attendantModel_ != null) {
			attendantModel_.animSpeedRatio = ratio;
		}
	}

	private float GetAnimFrame() {
		solritor.Sprite	sprite;
		if (avatarModel_ != null) {
			sprite = avatarModel_.GetSprite();
		} else if (attendantModel_ != null) {
			sprite = attendantModel_.GetSprite();
		} else {
			// Without a model the frame is 0, which lies outside both effect windows.
			return 0.0f;
		}
		return sprite.GetAnimCurrentFrame();
	}
}
}
