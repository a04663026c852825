/*
 * Holds the battle scene's frame entry points, its setup and teardown, the flags that decide which
 * battle widgets are shown and take input, and the constant tables and fields the rest of the
 * partial class works from. Update advances the state machine and then refreshes display and the
 * manual popup, while UpdateForAutoBattle only advances state. Init clears widget references,
 * resets logic, puts the state to None and then applies hidden, non-operable defaults through the
 * same setters used later. Term destroys Unity-dependent display modules, then the BattleMng
 * singleton, then the non-Unity parts. SetDisp combines the stored isDisp_ with state queries at
 * the moment it is called, so widget visibility reflects the state as of that call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class BattleScene
	{
		#region public

		/// <summary>
		/// State is processed first so that SetupDisp and SetupManualPopup work from the state
		/// reached in this frame.
		/// </summary>
		public void Update()
		{
			ProcState();
			SetupDisp();
			SetupManualPopup();
		}

		/// <summary>
		/// Auto battle runs only the state processing, with no display or manual popup refresh.
		/// </summary>
		public void UpdateForAutoBattle()
		{
			ProcStateForAutoBattle();
		}

		/// <summary>
		/// Widget references are cleared before InitLogic and before the setters below run, so
		/// SetUIEnable, SetDisp and SetOperate skip those widgets and mostly just record their
		/// flags.
		/// </summary>
		public void Init()
		{
			// 変数
			bg_ = null;
			initialLimitSize_ = Vector2.zero;
			avatarInfoes_ = null;
			enemyInfoes_ = null;
			targetMarkers_ = null;
			skillWin_ = null;
			menu_ = null;
			log_ = null;
			eyecatch_ = null;
			resultDisp_ = null;
			dlgWin_ = null;
			parser_ = null;

			// ロジック
			InitLogic();

			// 状態遷移
			ChangeState(State.None);

			// 初期化
			SetUIEnable(false);
			// With isDisp_ false, every display target computed in SetDisp is false, whatever
			// state ChangeState just set.
			SetDisp(false);
			SetOperate(false);
			SetForbidOperate(false);
			SetDialogSelecting(false);
			ClearDungeon();
			ClearTown();
			ClearResult();
			// The bonus lists and loadEnemyIDs_ are created empty here and set to null in Term, so
			// code using them must run between Init and Term.
			bonusEffects_ = new List<EffectInfo>();
			bonusEffectCandidates_ = new List<EffectInfo>();
			isBonusRoulette_ = false;
			bonusRouletteIndex_ = 0;
			bonusPosOfsRatio_ = 0f;
			bonusScaleOfsRatio_ = 0f;
			loadDungeonID_ = null;
			loadEnemyIDs_ = new List<string>();
			productID_ = null;
			// Called last so the display setup sees all the flags reset above.
			SetupDisp();
		}

		/// <summary>
		/// Teardown order: Unity-dependent display modules first, then the BattleMng singleton,
		/// then the dialog window and plain references, with TermLogic last.
		/// </summary>
		public void Term()
		{
			// 表示・Unity依存のモジュール
			DestroyItemDisplay();
			DestroyResultDisplay();
			DestroyBonusActor();
			DestroyEyecatch();
			DestroyEffect();
			DestroyLog();
			DestroyMenu();
			DestroyTargetMarker();
			DestroyOrbStocker();
			DestroyEnemy();
			DestroyParty();
			DestroySkillWindow();
			DestroyBg();
			
			// シングルトンモジュール
			BattleMng.Destroy();

			// Unity依存でないモジュール
			DestroyDialogWindow();
			parser_ = null;
			loadEnemyIDs_ = null;
			bonusEffects_ = null;
			bonusEffectCandidates_ = null;
			TermLogic();
		}

		/// <summary>
		/// Forwards the flag to each existing UI widget and skips null ones, so it can be called
		/// before widgets exist; the background, orb stockers, models and bonus actor are not part
		/// of this set.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			if (targetMarkers_ != null) {
				for (int i = 0, iMax = targetMarkers_.Count; i < iMax; i++) {
					targetMarkers_[i].SetUIEnable(isUIEnable);
				}
			}

			if (skillWin_ != null) {
				skillWin_.SetUIEnable(isUIEnable);
			}

			if (menu_ != null) {
				menu_.SetUIEnable(isUIEnable);
			}

			if (log_ != null) {
				log_.SetUIEnable(isUIEnable);
			}

			if (eyecatch_ != null) {
				eyecatch_.SetUIEnable(isUIEnable);
			}

			if (resultDisp_ != null) {
				resultDisp_.SetUIEnable(isUIEnable);
			}

			if (itemDisp_ != null) {
				itemDisp_.SetUIEnable(isUIEnable);
			}

			if (dlgWin_ != null) {
				dlgWin_.SetUIEnable(isUIEnable);
			}
		}

		/// <summary>
		/// Overload that animates rather than switching at once, by passing false for
		/// isImmediately.
		/// </summary>
		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Each widget's visibility is isDisp_ ANDed with a state query evaluated now. For example,
		/// with isDisp_ true and IsBattleViewing false, models, background, orb stockers and
		/// markers are hidden while the log and dialog window, which depend on isDisp_ alone, stay
		/// shown.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			// 表示対象の登録
			isDisp_ = isDisp;

			// ワールドオブジェクトのオブジェクトをアクティブ化
			if (objectWorld_) {
				// Uses Unity's object truth test, which is false for null and for destroyed
				// objects, unlike the plain null checks used for the other widgets.
				objectWorld_.SetActive(isDisp_ && IsBattleViewing());
			}

			// 背景の表示
			if (bg_ != null) {
				bg_.SetDisp(isDisp_ && IsBattleViewing(), isImmediately);
			}

			// 味方の表示
			if (avatarInfoes_ != null) {
				// Loops up to avatarNum_, not the array length, so avatarNum_ must not exceed
				// avatarInfoes_.Length and each entry below it needs its model and actor set; the
				// enemy loop relies on enemyNum_ the same way.
				for (int i = 0; i < avatarNum_; i++) {
					// モデル
					avatarInfoes_[i].model.SetDisp(isDisp_ && IsBattleViewing(), isImmediately);

					// ステータス
					avatarInfoes_[i].actor.GetStatusDisplay().SetDisp(isDisp_ && IsBattleViewing(), isImmediately);

					// ダメージ表示
					avatarInfoes_[i].actor.GetBattleDamage().SetDisp(isDisp_ && IsBattleViewing(), isImmediately);
				}
			}

			// 敵キャラの表示
			if (enemyInfoes_ != null) {
				for (int i = 0; i < enemyNum_; i++) {
					// モデル
					enemyInfoes_[i].model.SetDisp(isDisp_ && IsBattleViewing(), isImmediately);

					// ステータス
					enemyInfoes_[i].actor.GetStatusDisplay().SetDisp(isDisp_ && IsBattleViewing(), isImmediately);

					// ダメージ表示
					enemyInfoes_[i].actor.GetBattleDamage().SetDisp(isDisp_ && IsBattleViewing(), isImmediately);
				}
			}

			// オーブストッカーの表示
			if (orbStockers_ != null) {
				for (int i = 0, iMax = orbStockers_.Count; i < iMax; i++) {
					orbStockers_[i].SetDisp(isDisp_ && IsBattleViewing(), isImmediately);
				}
			}

			// ターゲット選択マーカーの表示
			if (targetMarkers_ != null) {
				for (int i = 0, iMax = targetMarkers_.Count; i < iMax; i++) {
					// A marker also needs IsTargetMarkerValid for its own index, so markers can be
					// hidden one by one while the battle view is shown.
					targetMarkers_[i].SetDisp(isDisp_ && IsBattleViewing() && IsTargetMarkerValid(i), isImmediately);
				}
			}

			// スキル選択ウインドウの表示
			if (skillWin_ != null) {
				// The skill window appears only while skill selection is active, on top of the
				// battle-view condition.
				skillWin_.SetDisp(isDisp_ && IsBattleViewing() && IsSkillSelecting(), isImmediately);
			}

			// メニューの表示
			if (menu_ != null) {
				menu_.SetDisp(isDisp_ && IsMenuViewing(), isImmediately);
			}

			// ログの表示
			if (log_ != null) {
				log_.SetDisp(isDisp_, isImmediately);
			}

			// アイキャッチの表示
			if (eyecatch_ != null) {
				eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing(), isImmediately);
			}

			if (bonusActor_ != null) {
				// The bonus actor's status follows eyecatch visibility, not the battle view.
				bonusActor_.GetStatusDisplay().SetDisp(isDisp_ && IsEyecatchViewing(), isImmediately);
			}

			// リザルトの表示
			if (resultDisp_ != null) {
				resultDisp_.SetDisp(isDisp_ && IsResultViewing(), isImmediately);
			}

			// アイテムの表示
			if (itemDisp_ != null) {
				itemDisp_.SetDisp(isDisp_ && IsItemDisplayUse(), isImmediately);
			}

			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// Background input is on only when operate is set, the forbid flag is clear and no skill
		/// window, menu, log or dialog is taking input. SetForbidOperate does not reapply this, so
		/// a forbid change reaches the background on the next SetOperate call.
		/// </summary>
		public void SetOperate(bool isOperate)
		{
			// 操作可能状態の登録
			isOperate_ = isOperate;

			// 背景の操作
			if (bg_ != null) {
				bg_.SetOperate(isOperate_ && !isForbidOperate_ && !IsSkillWindowOperating() && !IsMenuOperating() && !IsLogOperating() && !IsDialogSelecting());
			}
		}

		/// <summary>
		/// Only records the flag, which SetOperate and IsCommandViewing read.
		/// </summary>
		public void SetForbidOperate(bool isForbidOperate)
		{
			// 操作禁止状態の登録
			isForbidOperate_ = isForbidOperate;
		}

		/// <summary>
		/// Maps navigation bar buttons to scene actions; IDs not listed match no case and do
		/// nothing.
		/// </summary>
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			switch (id) {
			// The return button (closing the item view) only clears the item-view flag, and only in State.Result. In any
			// other state it does nothing.
			case HomeNaviBar.BTN_ID.RETURN:
				if ((state_ == State.Result)) {
					isItemDisplayUse_ = false;
				}
				break;

			// All three leave-battle buttons abort the battle whatever the current state.
			case HomeNaviBar.BTN_ID.TO_TOWN:
			case HomeNaviBar.BTN_ID.TO_WORLDMAP:
			case HomeNaviBar.BTN_ID.TO_AUTOPILOT:
				ChangeState(State.Abort);
				break;

			case HomeNaviBar.BTN_ID.GIVEUP:
				// Give up is accepted only in State.Main. Skill selection is closed and the dialog
				// flag set before the confirm dialog starts, so IsDialogSelecting is already true
				// while the dialog opens.
				if ((state_ != State.Main)) {
					break;
				}
				SetSkillSelecting(false);
				SetDialogSelecting(true);
				StartGiveUpConfirmDialog();
				break;
			}
		}

		void SetDialogSelecting(bool isDlgSelecting)
		{
			isDlgSelecting_ = isDlgSelecting;
		}

		/// <summary>
		/// True while the flag is set or while the dialog window reports it is operating, so an
		/// operating dialog counts even if the flag was never set.
		/// </summary>
		bool IsDialogSelecting()
		{
			return isDlgSelecting_ || IsDialogWindowOperating();
		}

		/// <summary>
		/// Commands show only in State.Main, the Select phase, the skill-select step, and with
		/// operation not forbidden. With a dialog active they show only for a skill manual dialog
		/// that has not ended; any other dialog hides them.
		/// </summary>
		public bool IsCommandViewing()
		{
			if ((state_ == State.Main)
			&&  (GetPhase() == BattleMng.Phase.Select)
			&&  (GetPhaseStep() == STEP_SELECT_SKILLSELECT)
			&&  (!isForbidOperate_)) {
				if (IsDialogSelecting()) {
					if (dlgWin_.IsDialogEnd()) {
						return false;
					}
					// マニュアルとスキルの選択切替の時は入力可能（他のダイアログは不可）
					return (dlgWin_.GetDialogType() == DialogWindow.DlgType.SkillManual);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Covers the normal result and both arena result states; every other state gives false.
		/// </summary>
		public bool IsResult()
		{
			switch (state_) {
				case State.Result:			return true;
				case State.ArenaBattleResult:		return true;
				case State.ArenaFinalResult:		return true;
			}
			return false;
		}

		public bool IsItemDetailViewing()
		{
			return IsItemDisplayUse();
		}

		/// <summary>
		/// Needs the item view in use and a selected equipment with a valid ID; a null selection
		/// gives false.
		/// </summary>
		public bool IsItemDetailEquipmentViewing()
		{
			if (!IsItemDetailViewing()) {
				return false;
			}
			return ((selectEquip_ != null)
			&&	(selectEquip_.IsValidID()));
		}

		/// <summary>
		/// Travel is decided only by whether TownDataHelper has travel info for the current
		/// dungeonID_.
		/// </summary>
		public bool IsTravel()
		{
			return TownDataHelper.IsTravelInfoExistByDungeonID(dungeonID_);
		}
		#endregion

		#region private static
		/// <summary>
		/// Enemy and effect scales are fixed multiples of this value, so changing it rescales them
		/// too: 0.375 × 1.5 gives 0.5625 for each of the three.
		/// </summary>
		private const float AVATAR_SCALE_STD = 0.375f;
		private const float ENEMY_SCALE_STD = (AVATAR_SCALE_STD * 1.5f);
		private const float EFFECT_SCALE_STD = (AVATAR_SCALE_STD * 1.5f);
		private const float ALL_EFFECT_SCALE_STD = (AVATAR_SCALE_STD * 1.5f);
		/// <summary>
		/// Set on its own, not derived from the avatar scale.
		/// </summary>
		private const float WHOLE_EFFECT_SCALE_STD = 0.75f;
		private const float ORB_STOCKER_OUTSIDE_MARGIN_X = 8f;
		private const float ORB_STOCKER_OUTSIDE_MARGIN_Y = 8f;
		private const float BONUS_POS_Z = -16.66f;
		private const int EYECATCH_MAIN_TIME = 180;
		private const int EYECATCH_BONUS_PRE_TIME = 60;
		private const int EYECATCH_BONUS_POST_TIME = 60;
		private const int EYECATCH_BONUS_ROULETTE_TIME = 60;
		private const int EYECATCH_BONUS_ROULETTE_PRIM_TIME = 6;
		private const int EYECATCH_BONUS_ENTER_TIME = 30;
		private const int EYECATCH_BONUS_DECIDE_TIME = 10;
		private const int LOG_TIMELINE_PARAM_MAX = 8;
		/// <summary>
		/// Sub-steps of the Select phase, compared against GetPhaseStep as IsCommandViewing does
		/// with STEP_SELECT_SKILLSELECT.
		/// </summary>
		private const int STEP_SELECT_START = 0;
		private const int STEP_SELECT_SKILLSELECT = 1;
		private const int STEP_SELECT_TARGETCHECK = 2;
		private const int STEP_SELECT_TARGETSELECT = 3;
		private const int STEP_SELECT_ENEMY = 4;
		private const int STEP_SELECT_END = 5;
		/// <summary>
		/// Action steps run in tens from 0 to 150, then 170 to 190; there is no step at 160.
		/// </summary>
		private const int STEP_START = 0;
		private const int STEP_ACTSTART = 10;
		private const int STEP_FORWARD = 20;
		private const int STEP_PREPARE = 30;
		private const int STEP_PRE = 40;
		private const int STEP_PHYSICAL = 50;
		private const int STEP_MAGIC = 60;
		private const int STEP_ENHANCE = 70;
		private const int STEP_ENFEEBLE = 80;
		private const int STEP_COLLECT = 90;
		private const int STEP_ESCAPE = 100;
		private const int STEP_FLEE = 110;
		private const int STEP_CUTOFF = 120;
		private const int STEP_TURN = 130;
		private const int STEP_MISC = 140;
		private const int STEP_POST = 150;
		private const int STEP_BACKWARD = 170;
		private const int STEP_ACTEND = 180;
		private const int STEP_END = 190;
		#endregion
		#region private
		private int							phaseStep_;
		private float						phaseCount_;
		private BattleResult				battleResult_;
		private BattleWinType				battleWinType_;
		// 戦い終了フラグ
		private bool						isBattleEnd_;
		private bool						isForbidBattleEnd_;
		// 自動戦闘
		private bool						isAutoBattle_;
		// ログの飛ばしフラグ
		private bool						isLogSkip_;
		/// <summary>
		/// Three levels of step counter, each paired with its own float count.
		/// </summary>
		private int							priStep_;
		private float						priStepCount_;
		private int							secStep_;
		private float						secStepCount_;
		private int							terStep_;
		private float						terStepCount_;
		// 選択中のスキル位置
		private bool						isSkillSelecting_;
		private int							skillPartyIndex_;
		private int							skillCharaIndex_;
		private BattleActionData			actionInfo_;
		private	List<EffectInfo>			bonusEffects_;
		private	List<EffectInfo>			bonusEffectCandidates_;			// ボーナス入手キャラクター候補
		/// <summary>
		/// Roulette state is reset in Init along with the position and scale offset ratios.
		/// </summary>
		private bool						isBonusRoulette_;
		private int							bonusRouletteIndex_;
		private float						bonusPosOfsRatio_;
		private float						bonusScaleOfsRatio_;

		private string						loadDungeonID_;
		private List<string>				loadEnemyIDs_;
		private string						productID_;
		private GameObject					objectWorld_;
		private float						battleScale_;
		/// <summary>
		/// Public callbacks; neither Init nor Term touches them, so they keep their values across
		/// both.
		/// </summary>
		public OnResult						onResult;
		public DecidingSkill				decidingSkill;
		public DecidingTarget				decidingTarget;

		/// <summary>
		/// These condition lists are static readonly and shared by every scene instance; only the
		/// reference is read-only, so the list contents must not be changed.
		/// </summary>
		private static readonly List<AliveStateCond> g_aliveConds = new List<AliveStateCond>()
		{
			new AliveStateCond(BattleAliveState.Alive, -1, -1),
		};

		private static readonly List<AliveStateCond> g_knockoutConds = new List<AliveStateCond>()
		{
			new AliveStateCond(BattleAliveState.Knockout, -1, -1),
		};

		private static readonly List<AliveStateCond> g_vanishConds = new List<AliveStateCond>()
		{
			new AliveStateCond(BattleAliveState.Vanish, -1, -1),
		};

		private static readonly List<AliveStateCond> g_fleeConds = new List<AliveStateCond>()
		{
			new AliveStateCond(BattleAliveState.Flee, -1, -1),
		};

		/// <summary>
		/// Mug targets accept both alive and knocked-out actors.
		/// </summary>
		private static readonly List<AliveStateCond> g_mugTargetConds = new List<AliveStateCond>()
		{
			new AliveStateCond(BattleAliveState.Alive, -1, -1),
			new AliveStateCond(BattleAliveState.Knockout, -1, -1),
		};

		/// <summary>
		/// Unlike the other alive conditions, this one passes 1 as its last argument.
		/// </summary>
		private static readonly List<AliveStateCond> g_cutOffTargetConds = new List<AliveStateCond>()
		{
			new AliveStateCond(BattleAliveState.Flee, -1, 1),
		};

		/// <summary>
		/// Collect targets take knocked-out or weakened orb states; mug targets take the same plus
		/// alive.
		/// </summary>
		private static readonly List<OrbStateCond> g_collectTargetOrbConds = new List<OrbStateCond>()
		{
			new OrbStateCond(BattleOrbState.Knockout, -1, -1),
			new OrbStateCond(BattleOrbState.Weakness, -1, -1),
			new OrbStateCond(BattleOrbState.SeriousWeakness, -1, -1),
		};

		private static readonly List<OrbStateCond> g_mugTargetOrbConds = new List<OrbStateCond>()
		{
			new OrbStateCond(BattleOrbState.Alive, -1, -1),
			new OrbStateCond(BattleOrbState.Knockout, -1, -1),
			new OrbStateCond(BattleOrbState.Weakness, -1, -1),
			new OrbStateCond(BattleOrbState.SeriousWeakness, -1, -1),
		};

		private static readonly List<Essence> g_lightEssences = new List<Essence>()
		{
			Essence.Light,
		};

		private static readonly List<Essence> g_darkEssences = new List<Essence>()
		{
			Essence.Dark,
		};

		/// <summary>
		/// Each of these seven lists pairs one element with int.MinValue and 2; only the element
		/// differs.
		/// </summary>
		private static readonly List<ResistCond> g_noneTargetConds = new List<ResistCond>()
		{
			new ResistCond(SkillElement.None, int.MinValue, 2),
		};

		private static readonly List<ResistCond> g_fireTargetConds = new List<ResistCond>()
		{
			new ResistCond(SkillElement.Fire, int.MinValue, 2),
		};

		private static readonly List<ResistCond> g_iceTargetConds = new List<ResistCond>()
		{
			new ResistCond(SkillElement.Ice, int.MinValue, 2),
		};

		private static readonly List<ResistCond> g_lightningTargetConds = new List<ResistCond>()
		{
			new ResistCond(SkillElement.Lightning, int.MinValue, 2),
		};

		private static readonly List<ResistCond> g_poisonTargetConds = new List<ResistCond>()
		{
			new ResistCond(SkillElement.Poison, int.MinValue, 2),
		};

		private static readonly List<ResistCond> g_mentalTargetConds = new List<ResistCond>()
		{
			new ResistCond(SkillElement.Mental, int.MinValue, 2),
		};

		private static readonly List<ResistCond> g_curseTargetConds = new List<ResistCond>()
		{
			new ResistCond(SkillElement.Curse, int.MinValue, 2),
		};

		private static readonly List<StatusEffect> g_unboostableEffects = new List<StatusEffect>()
		{
			StatusEffect.Punishment,
		};

		/// <summary>
		/// Attack_Faint_OneTurn appears in the strong attack list and also alone in its own list.
		/// </summary>
		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForAttack = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Attack_SlightlyStrong,
			BattleUty.SkillGroup.Attack,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForAttackStrong = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Attack_VeryStrong,
			BattleUty.SkillGroup.Attack_Strong,
			BattleUty.SkillGroup.Attack_Faint,
			BattleUty.SkillGroup.Attack_Faint_OneTurn,
			BattleUty.SkillGroup.MugAll,
			BattleUty.SkillGroup.Mug,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForAttackFaintOneTurn = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Attack_Faint_OneTurn,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForMagicAttack = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.MagicAttack_SlightlyStrong,
			BattleUty.SkillGroup.MagicAttack,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForMagicAttackStrong = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.MagicAttack_AoE_Strong,
			BattleUty.SkillGroup.MagicAttack_AoE,
			BattleUty.SkillGroup.MagicAttack_Strong,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForMagicAttackCounterDark = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.MagicAttack_CounterDark,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForEnfeeble = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Enfeeble_Strong,
			BattleUty.SkillGroup.Enfeeble,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForEnfeebleEssence = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Enfeeble_Essence,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForCover = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.CoverAll,
			BattleUty.SkillGroup.Cover_Strong,
			BattleUty.SkillGroup.Cover,
			BattleUty.SkillGroup.FireCover,
			BattleUty.SkillGroup.Cover_OneTurn,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForCoverUncertain = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Cover_Uncertain,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForHeal = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Heal_Strong,
			BattleUty.SkillGroup.Heal,
			BattleUty.SkillGroup.Regen,
		};

        /// <summary>
        /// Only Warrior is listed as suited to cover.
        /// </summary>
        private static readonly List<PlayerJob> g_jobsSuitableForCover = new List<PlayerJob>()
        {
            PlayerJob.Warrior
        };

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForHealSacrifice = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Heal_Sacrifice,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForHealAoE = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Heal_AoE_Strong,
			BattleUty.SkillGroup.Heal_AoE,
			BattleUty.SkillGroup.Regen_AoE,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForCollect = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Collect,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForCollectAll = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.CollectAll,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForEnhanceOffensive = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Enhance_Offensive_Strong,
			BattleUty.SkillGroup.Enhance_Offensive,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForEnhanceDefensive = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Enhance_Defensive_Strong,
			BattleUty.SkillGroup.Enhance_Defensive,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForEnhanceEssence = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Enhance_Essence,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForEnhanceRob = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Enhance_Rob,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForSeal = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Seal,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForBoost = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Boost,
		};

		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForRefresh = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Refresh,
		};

		/// <summary>
		/// Gathers, in a different order, all fourteen groups from the attack, strong attack, magic
		/// attack, strong magic attack and counter-dark lists into one list.
		/// </summary>
		private static readonly List<BattleUty.SkillGroup> g_skillGroupsForDamage = new List<BattleUty.SkillGroup>()
		{
			BattleUty.SkillGroup.Attack,
			BattleUty.SkillGroup.Attack_SlightlyStrong,
			BattleUty.SkillGroup.Attack_Strong,
			BattleUty.SkillGroup.Attack_VeryStrong,
			BattleUty.SkillGroup.Attack_Faint,
			BattleUty.SkillGroup.Attack_Faint_OneTurn,
			BattleUty.SkillGroup.Mug,
			BattleUty.SkillGroup.MugAll,
			BattleUty.SkillGroup.MagicAttack,
			BattleUty.SkillGroup.MagicAttack_SlightlyStrong,
			BattleUty.SkillGroup.MagicAttack_Strong,
			BattleUty.SkillGroup.MagicAttack_AoE,
			BattleUty.SkillGroup.MagicAttack_AoE_Strong,
			BattleUty.SkillGroup.MagicAttack_CounterDark,
		};

		private bool						isResultViewing_;
		private bool						isDeferNet_;
		private bool						isContinue_;
		private bool						isGiveUp_;
		private bool						isExceedTurnLimit_;
		/// <summary>
		/// Cleared by the return button, but only in State.Result.
		/// </summary>
		private bool						isItemDisplayUse_;
		private EquipmentData				selectEquip_;
		private bool						isDisp_;
		private bool						isOperate_;
		private bool						isForbidOperate_;
		private State						state_;
		private int							step_;
		private float						stepCount_;
		/// <summary>
		/// Four entries, one per party slot; the status x ratio is 0.28 for every slot while the
		/// model x varies.
		/// </summary>
		private static readonly Vector2[]	g_partyPosRatio = new Vector2[]
		{
			new Vector2(0.27f, 0.2f),
			new Vector2(0.35f, 0.03f),
			new Vector2(0.40f, -0.2f),
			new Vector2(0.26f, -0.38f),
		};
		private static readonly Vector2[]	g_partyStatusPosRatio = new Vector2[]
		{
			new Vector2(0.28f, 0.2f),
			new Vector2(0.28f, 0.03f),
			new Vector2(0.28f, -0.2f),
			new Vector2(0.28f, -0.38f),
		};
		/// <summary>
		/// Enemy layouts come as separate tables for one to four enemies; each table has as many
		/// entries as its enemy count.
		/// </summary>
		private static readonly Vector2[]	g_enemyPosRatio = new Vector2[]
		{
			new Vector2(-0.275f, -0.03f),
		};
		private static readonly Vector2[]	g_enemyStatusPosRatio = new Vector2[]
		{
			new Vector2(-0.275f, -0.03f),
		};
		private static readonly Vector2[]	g_enemyPosRatio_2 = new Vector2[]
		{
			new Vector2(-0.25f, 0.135f),
			new Vector2(-0.325f, -0.215f),
		};
		private static readonly Vector2[]	g_enemyStatusPosRatio_2 = new Vector2[]
		{
			new Vector2(-0.325f, 0.135f),
			new Vector2(-0.325f, -0.215f),
		};
		private static readonly Vector2[]	g_enemyPosRatio_3 = new Vector2[]
		{
			new Vector2(-0.375f, 0.19f),
			new Vector2(-0.11f, -0.055f),
			new Vector2(-0.3f, -0.34f),
		};
		private static readonly Vector2[]	g_enemyStatusPosRatio_3 = new Vector2[]
		{
			new Vector2(-0.35f, 0.19f),
			new Vector2(-0.25f, -0.055f),
			new Vector2(-0.35f, -0.34f),
		};
		private static readonly Vector2[]	g_enemyPosRatio_4 = new Vector2[]
		{
			new Vector2(-0.29f, 0.17f),
			new Vector2(-0.38f, -0.005f),
			new Vector2(-0.44f, -0.195f),
			new Vector2(-0.27f, -0.37f),
		};
		private static readonly Vector2[]	g_enemyStatusPosRatio_4 = new Vector2[]
		{
			new Vector2(-0.29f, 0.17f),
			new Vector2(-0.38f, -0.005f),
			new Vector2(-0.44f, -0.195f),
			new Vector2(-0.27f, -0.37f),
		};
		/// <summary>
		/// Timing constants are ints, while the step counters they are compared with are floats.
		/// </summary>
		private const int FORWARD_TIME = 10;
		private const int FORWARD_POST_TIME = 6;
		private const int ESCAPE_TIME = 30;
		private const int FLEE_TIME = 30;
		private const int CUTOFF_TIME = 30;
		private const int ADVANCE_TURN_TIME = 180;
		private const int ENEMY_VANISH_TIME = 60;
		private const int ENEMY_COLLECT_METAMOR_TIME = 25;
		private const int ENEMY_COLLECT_WAIT_TIME = 75;
		private const int ENEMY_COLLECT_PULL_TIME = 20;
		private const int ORB_VANISH_TIME = 60;
		private const int ORB_COLLECT_PULL_TIME = 30;
		/// <summary>
		/// Forward offsets mirror each other in x, −30 for avatars and +30 for enemies, matching
		/// party positions at positive x ratios and enemies at negative ones.
		/// </summary>
		private static readonly Vector3		AVATAR_FORWARD_OFS = new Vector3(-30f, 0f, 0f);
		private static readonly Vector3		AVATAR_FLEE_OFS = new Vector3(0f, 0f, 0f);
		private static readonly Vector3		ENEMY_FORWARD_OFS = new Vector3(30f, 0f, 0f);
		/// <summary>
		/// Enemies move −120 in x when fleeing, while the avatar flee offset is zero.
		/// </summary>
		private static readonly Vector3		ENEMY_FLEE_OFS = new Vector3(-120f, 0f, 0f);
		private	BattleBg					bg_;
		private Vector2						initialLimitSize_;
		private BattleScene.ActorInfo[]		avatarInfoes_;
		/// <summary>
		/// Loop bound for avatarInfoes_ in SetDisp; enemyNum_ plays the same role for enemyInfoes_.
		/// </summary>
		private int							avatarNum_;
		private BattleScene.ActorInfo[]		enemyInfoes_;
		private int							enemyNum_;
		private List<BattleOrbStocker>		orbStockers_;
		private List<BattleTargetMarker>	targetMarkers_;
		private	BattleSkillWindow			skillWin_;
		private	BattleMenu					menu_;
		private	ActionLog					log_;
		private BattleEyecatch				eyecatch_;
		private BonusActor					bonusActor_;
		private BattleResultDisplay			resultDisp_;
		private TimelineItemDisplay			itemDisp_;
		private DialogWindow				dlgWin_;
		/// <summary>
		/// Set by SetDialogSelecting and combined with the dialog window's own state in
		/// IsDialogSelecting.
		/// </summary>
		private bool						isDlgSelecting_;
		private bool						isDlgManual_;
		private int							dlgManualSkillIndex_;
		private string						dlgManualSkillID_;
		private TextTagParser				parser_;
		private string						dungeonID_;
		private string						srcTownID_;
		private string						dstTownID_;
		private bool						isAiAlly_;
		#endregion
	}
}
