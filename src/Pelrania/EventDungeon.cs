/*
 * Runs scripted guidance during dungeon battles. Each frame, while the SecondBattle event flag is
 * unset, Update polls the town sequence and starts a battle scenario coroutine on
 * EventManager.scenario, chosen by the current dungeon battle index. Each scenario first calls
 * InitScenario, which spawns a guide avatar with its own message window. It then steps through
 * battle turns, gating player input with EventManager.SetBattleOperate and filtering choices
 * through the battle scene's decidingSkill and decidingTarget delegates. The coroutines share mw_,
 * battleScene_ and the avatar fields with TermScenario, which OnDisable calls to undo that setup
 * when the parent object is hidden mid-scenario. A scenario that reaches its end sets an event
 * flag (the second-battle ones only on a win) and uploads it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Pelrania;

namespace Pelrania {

    /// <summary>
    /// MonoBehaviour whose lifetime bounds the scenario: its own localPosition is where the guide
    /// avatar is placed, and disabling its parent aborts whatever scenario is running.
    /// </summary>
    public class EventDungeon : MonoBehaviour {

        /// <summary>
        /// Controller added to the spawned avatar's root object; it is also passed to
        /// MessageWindow.Create with EventUty.mwOffsetAttendant when the window is built.
        /// </summary>
        private AvatarController  myAttendant_;
        /// <summary>
        /// Created per scenario in InitScenario and released with PreDestroy in TermScenario;
        /// Update checks it for null, so it is only driven while a scenario has set it.
        /// </summary>
        private AttendantModel    attendantModel_;

        /// <summary>
        /// Set by InitScenario and cleared only by TermScenario; while true, Update starts no
        /// scenario and OnDisable knows there is setup to undo.
        /// </summary>
        bool scenarioStart_;

        /// <summary>
        /// When true, Update lets the avatar model be operated during the battle's Select phase;
        /// only Scenario_SecondBattle2 sets it to true.
        /// </summary>
        bool bubuTouch_ = false;

        /// <summary>
        /// Refreshed by Update from the town sequence on each frame before a scenario starts; the
        /// scenario coroutines and TermScenario all use this reference.
        /// </summary>
        private BattleScene battleScene_;
        private TownSeqObj townSeqObj_;
        /// <summary>
        /// Single message window reused by every scenario step; the coroutines poll its isEnd after
        /// each Message call, so it must exist before any step runs.
        /// </summary>
        private MessageWindow mw_ = null;

        void OnTriggerEnter2D(Collider2D c) {

        }

        void OnTriggerExit2D(Collider2D c) {

        }

        /// <summary>
        /// Only aborts when the parent object has gone inactive. The scenario coroutines and the
        /// input-lock coroutines run on EventManager.scenario, not on this component, so they would
        /// keep running unless stopped here; they are stopped before TermScenario so no step can
        /// touch state it releases.
        /// </summary>
        private void OnDisable() {
            if (scenarioStart_) {
                if (!transform.parent.gameObject.activeSelf) {
                    EventManager.scenario.StopAllCoroutines();
                    TermScenario();
                    scenarioStart_ = false;
                }
            }
        }

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {

            // Runs every frame, before the scenarioStart_ check, so operation follows the battle
            // phase even while a scenario runs. Example: bubuTouch_ true and phase Select give
            // SetOperate(true); any other phase gives false.
            if ((attendantModel_ != null) && (BattleMng.GetInstance() != null)) {
                attendantModel_.SetOperate(bubuTouch_ && (BattleMng.GetInstance().GetPhase()==BattleMng.Phase.Select));
            }

            // Once a scenario has started, no further scenario is started until TermScenario
            // clears the flag.
            if (scenarioStart_) return;

            townSeqObj_ = SequenceMng.GetTownSeqObj();
            if (townSeqObj_ == null) return;
            // Continues only when the adventure mode's sub-mode equals 3; otherwise the frame ends
            // without starting anything.
            if (townSeqObj_.GetSubModeByMode(TownSeqObj.MODE.ADVENTURE) != 3) return;
            battleScene_ = townSeqObj_.GetBattleScene();
            // The SecondBattle flag ends all scenarios. Battle index 0 runs the first scenario and
            // index 1 the free-play second one; any other index starts nothing.
            if (!EventFlag.Get("SecondBattle")) {
                if (DungeonMng.GetInstance().GetCurrentBattleIndex() == 0) {
                    // StartCoroutine executes the coroutine up to its first yield at once, so
                    // InitScenario has already set scenarioStart_ when this returns and the next
                    // frame cannot start a duplicate.
                    EventManager.scenario.StartCoroutine(Scenario_FirstBattle());
                }
                else if(DungeonMng.GetInstance().GetCurrentBattleIndex() == 1) {
                    EventManager.scenario.StartCoroutine(Scenario_SecondBattle2());
                }
            }
        }

        private void InitScenario() {
            // The scenario is marked as running globally before any avatar setup.
            EventManager.ScenarioRunning(true);

            scenarioStart_ = true;

            attendantModel_ = new AttendantModel(string.Empty, null, 8);
            if (attendantModel_ == null) {
                print("EventFirstBattle:AttendantModelの作成に失敗");
                return;
            }
            attendantModel_.AddAtari(null);
            attendantModel_.SetScale(new Vector3(0.375f, 0.375f, 1.0f));

            // The avatar's root sprite object becomes the scene object; it is moved under the
            // world object when one exists, otherwise its parent is left unchanged.
            GameObject area = attendantModel_.GetSprite().FindGameObject("root");
            if (WorldController.GetGameObject()) {
                area.transform.parent = WorldController.GetGameObject().transform;
            }
            myAttendant_ = area.AddComponent<AvatarController>();
            // On failure the model is released and the method returns before the message window is
            // created.
            if (!myAttendant_) {
                attendantModel_.PreDestroy();
                return;
            }
            myAttendant_.SetTag("MyAttendant");
            myAttendant_.SetAvatarModel(attendantModel_);
            // Added to the same object so Scenario_SecondBattle2 can fetch it from myAttendant_
            // with GetComponent.
            area.AddComponent<BuBuBattleTips>();
            bubuTouch_ = false;

            // A window left from an earlier scenario is destroyed before a new one is made, so
            // only one exists at a time.
            if (mw_ != null) {
                MessageWindow.Destroy(mw_);
                mw_ = null;
            }
            // Created last because it takes myAttendant_.
            mw_ = MessageWindow.Create(myAttendant_, EventUty.mwOffsetAttendant, string.Empty, null, 13, 3, true, true, string.Empty);
        }

        /// <summary>
        /// Undoes InitScenario and the battle changes a scenario made; called from OnDisable after
        /// the coroutines are stopped.
        /// </summary>
        private void TermScenario() {

            // バックアップしたゴブリダの職業をひきつぎ
            EventUty.RestoreLevelAll();

            // バックアップしたゴブリダの装備をひきつぎ
            EventUty.RestoreEquipsAll();

            // Clearing both delegates lets the battle scene accept any skill or target again.
            if (battleScene_ != null) {
                battleScene_.decidingSkill = null;
                battleScene_.decidingTarget = null;
            }

            // Allows the battle to end again after the scenario held it open with
            // ForbidBattleEnd(true).
            battleScene_.ForbidBattleEnd(false);

            // Input may have been left locked by an interrupted step or by
            // StopOperateUntilMessageEnd, so it is reopened unconditionally.
            EventManager.SetBattleOperate(true);

            MessageWindow.Destroy(mw_);
            mw_ = null;

            myAttendant_ = null;

            if (attendantModel_ != null) {
                attendantModel_.PreDestroy();
                attendantModel_ = null;
            }

            // Cleared after everything is released so Update can start a scenario again.
            scenarioStart_ = false;
            EventManager.ScenarioRunning(false);
            Debug.Log("Scenario is finished.");
        }

        /// <summary>
        /// Called from inside decidingSkill and decidingTarget delegates, which must return a bool
        /// at once and cannot yield, so the wait runs as a separate coroutine on
        /// EventManager.scenario; OnDisable's StopAllCoroutines stops it too.
        /// </summary>
        private void StopOperateUntilMessageEnd() {
            EventManager.scenario.StartCoroutine(StopOperateUntilMessageEnd_Coroutine());
        }

        /// <summary>
        /// Locks battle input, polls mw_.isEnd once per frame, then unlocks, so the player cannot
        /// choose again while a rejection message is showing.
        /// </summary>
        private IEnumerator StopOperateUntilMessageEnd_Coroutine() {
            EventManager.SetBattleOperate(false);

            while (!mw_.isEnd) yield return null;

            EventManager.SetBattleOperate(true);
        }

        /// <summary>
        /// Scans the right-hand, left-hand and body equipment in that order and returns the ID of
        /// the first equipped skill matching factor: by ID when T is string, by skill type when T
        /// is SkillType, by status effect when T is StatusEffect. Returns string.Empty when nothing
        /// matches or T is any other type. Example: factor StatusEffect.Burn returns the first
        /// skill whose HasStatusEffect is true and whose GetStatusEffect is Burn.
        /// </summary>
        private string ContainSkill<T>(PlayerData playerData, T factor) {
            PlayerEquipSlot[] equipSlots = {
                PlayerEquipSlot.RightHand,
                PlayerEquipSlot.LeftHand,
                PlayerEquipSlot.Body
            };
            for (int i = 0; i < equipSlots.Length; i++) {
                PlayerEquipSlot equipSlot = equipSlots[i];
                // Slots whose equipment data is null are skipped.
                EquipmentItemData equipData = playerData.GetEquip(equipSlot).EquipmentItemData;
                if (equipData != null) {
                    foreach (string equipSkillId in equipData.Skills) {
                        SkillData skillData = DataLoader.GetData<SkillData>(equipSkillId);
                        // The typeof checks pick the comparison at run time; Convert.ChangeType
                        // turns the generic factor into that concrete type for the comparison.
                        if (typeof(T) == typeof(string)) {
                            if (equipSkillId == (string)Convert.ChangeType(factor, typeof(string))) {
                                return equipSkillId;
                            }
                        }
                        else if (typeof(T) == typeof(SkillType)) {
                            if (skillData.Type == (SkillType)Convert.ChangeType(factor, typeof(SkillType))) {
                                return equipSkillId;
                            }
                        }
                        else if (typeof(T) == typeof(StatusEffect)) {
                            if ((skillData.HasStatusEffect()) &&
                                (skillData.GetStatusEffect() == (StatusEffect)Convert.ChangeType(factor, typeof(StatusEffect)))) {
                                return equipSkillId;
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Overload for callers that need only the yes/no answer; the matching player is discarded.
        /// </summary>
        private bool IsDamage(float ratio = 1.0f)
        {
            PlayerData dummy;
            return this.IsDamage(out dummy, ratio);
        }

        /// <summary>
        /// Returns true for the first party member, in party order, whose HP is below MaxHp times
        /// ratio, with who set to that player; otherwise false with who null. Example: MaxHp 40 and
        /// ratio 0.5 give a threshold of 20, so HP 19 matches and HP 20 does not; the default ratio
        /// 1.0 matches any missing HP. A member at 0 HP matches whenever the threshold is positive.
        /// </summary>
        private bool IsDamage(out PlayerData who, float ratio = 1.0f)
        {
            var partyPlayers = PlayerMng.GetInstance().PartyPlayers;
            int numAlly = partyPlayers.GetPlayerNum();
            for (int index = 0; index < numAlly; ++index)
            {
                var playerData = partyPlayers.GetPlayerByIndex(index);
                if (playerData.GetBattlePower().Hp < playerData.GetBattlePower().MaxHp * ratio)
                {
                    who = playerData;
                    return true;
                }
            }
            who = null;
            return false;
        }

        /// <summary>
        /// Returns the smallest RestTurnNum among actions with skillID held by living allies, or
        /// 100 when no living ally has such an action. job filters allies only when checkJob is
        /// true and is ignored otherwise. Example: living allies holding skillID at RestTurnNum 2
        /// and 0 give 0, the value the hint checks compare against; a knocked-out ally's 0 is not
        /// counted.
        /// </summary>
        private int GetAllySkillCharge(string skillID, PlayerJob job = PlayerJob.Warrior, bool checkJob = false)
        {
            int rest = 100;

            var partyPlayers = PlayerMng.GetInstance().PartyPlayers;
            int numAlly = partyPlayers.GetPlayerNum();
            for (int allyPartyIndex = 0; allyPartyIndex < numAlly; ++allyPartyIndex)
            {
                var playerData = partyPlayers.GetPlayerByIndex(allyPartyIndex);
                // Allies at 0 HP or less are skipped.
                if (playerData.GetBattlePower().Hp <= 0) continue;
                if (checkJob && playerData.Job != job) continue;

                // Ally actors are looked up by the same index as the party list, so both must list
                // players in the same order.
                foreach (var actEle in battleScene_.GetAlly(allyPartyIndex).GetActionStatus().ActionInfos)
                {
                    var actionInfo = actEle.Value;
                    if (actionInfo.SkillID == skillID && actionInfo.RestTurnNum < rest)
                        rest = actionInfo.RestTurnNum;
                }
            }
            return rest;
        }

        /// <summary>
        /// First battle scenario, one stage per turn: Fire on turn 0, Cover on turn 1, healing on
        /// turn 2, then Collect until an enemy vanishes. Each stage checks the current turn, so a
        /// restart partway through skips stages whose turn has passed.
        /// </summary>
        private IEnumerator Scenario_FirstBattle()
        {
            InitScenario();

            int turn = 0;

            // Holds the battle open so it cannot end before the final messages; released on the
            // last line.
            battleScene_.ForbidBattleEnd(true);
            // The guide appears at this component's position and does not follow automatically.
            myAttendant_.transform.localPosition = transform.localPosition;
            myAttendant_.speedMax = 250.0f;
            myAttendant_.AutoAttendant(false);
            EventManager.SetBattleOperate(false);

            if (BattleMng.GetInstance().GetTurn() == 0) {
                // Presets an enemy skill charge with these indices before any player input.
                battleScene_.SetEnemySkillCharge(0, 0, 1);
                yield return new WaitForSeconds(1.0f);

                mw_.Message("MES_FirstBattle_01", null);
                while (!mw_.isEnd) yield return null;

                EventManager.SetBattleOperate(true);
                // decidingSkill receives the ally index and chosen skill; returning false rejects
                // the choice. Every skill but skill_Fire is rejected with a hint, and input stays
                // locked until the hint closes.
                battleScene_.decidingSkill = delegate (int index, string skillID) {
                    // ↓今は、ファイヤー以外は受付ない
                    if (skillID == "skill_Fire")
                        return true;

                    mw_.Message("MES_FirstBattle_firePlease", null);

                    StopOperateUntilMessageEnd();

                    return false;
                };

                // Polls once per frame until BattleMng's turn counter moves past the recorded
                // value, then removes the filter.
                turn = BattleMng.GetInstance().GetTurn();
                while (turn == BattleMng.GetInstance().GetTurn()) yield return null;

                // The filter is removed and any open dialog cancelled, with input locked, before
                // the next explanation.
                battleScene_.decidingSkill = null;
                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);
            }

            // Runs only if no enemy was knocked out by now; the praise message appears only if
            // enemy 0 has Burn.
            if (BattleMng.GetInstance().GetTurn() == 1 && battleScene_.GetEnemyKnockoutNum() == 0) {
                if (battleScene_.GetEnemy(0).GetBattleStatus().HasStatus(StatusEffect.Burn)) {
                    // スライムが燃えて、効果を示す
                    mw_.Message("MES_FirstBattle_good", null);
                    while (!mw_.isEnd) yield return null;
                }
                mw_.Message("MES_FirstBattle_cover", null);
                while (!mw_.isEnd) yield return null;

                EventManager.SetBattleOperate(true);
                // Same filter pattern, now allowing only skill_Cover.
                battleScene_.decidingSkill = delegate (int index, string skillID) {
                    // ↓今は、ガード以外は受付ない
                    if (skillID == "skill_Cover")
                        return true;

                    mw_.Message("MES_FirstBattle_coverPlease", null);

                    StopOperateUntilMessageEnd();

                    return false;
                };

                turn = BattleMng.GetInstance().GetTurn();
                while (turn == BattleMng.GetInstance().GetTurn()) yield return null;

                battleScene_.decidingSkill = null;
                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);
            }

            if (BattleMng.GetInstance().GetTurn() == 2) {
                // The explanatory messages appear only while no enemy is knocked out; the heal
                // step below runs either way.
                if (battleScene_.GetEnemyKnockoutNum() == 0) {
                    // ガードするとダメージを軽減できる。
                    mw_.Message("MES_FirstBattle_01b", null);
                    while (!mw_.isEnd) yield return null;
                    // スライムが燃えて、効果を示す
                    if (battleScene_.GetEnemy(0).GetBattleStatus().HasStatus(StatusEffect.Burn)) {
                        mw_.Message("MES_FirstBattle_burning", null);
                        while (!mw_.isEnd) yield return null;
                    }
                    // 敵を倒せなかったときのみスライムの攻撃メッセージを出す。
                    mw_.Message("MES_FirstBattle_heal", null);
                    while (!mw_.isEnd) yield return null;
                }

                // Damage is sampled before the heal turn, so the no-damage guidance reflects
                // whether anyone was hurt when healing was asked for.
                bool isDamage = this.IsDamage();
                EventManager.SetBattleOperate(true);
                // Only skill_HealingI passes.
                battleScene_.decidingSkill = delegate (int index, string skillID) {
                    // ↓今は、回復以外は受付ない
                    if (skillID == "skill_HealingI")
                        return true;

                    mw_.Message("MES_FirstBattle_healPlease", null);

                    StopOperateUntilMessageEnd();

                    return false;
                };

                turn = BattleMng.GetInstance().GetTurn();
                while (turn == BattleMng.GetInstance().GetTurn()) yield return null;
                // The heal filter goes as soon as the turn changes, but input stays open until an
                // enemy is knocked out, so the player may act freely meanwhile.
                battleScene_.decidingSkill = null;

                while (battleScene_.GetEnemyKnockoutNum() == 0) yield return null;
                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);
                // ダメージがない場合は別の案内をする
                if (!isDamage) {
                    mw_.Message("MES_FirstBattle_healNoDamage", null);
                    while (!mw_.isEnd) yield return null;
                }
            }

            // ★ゴブリダが戦闘不能になった時
            
            mw_.Message("MES_FirstBattle_collect", null);
            while (!mw_.isEnd) yield return null;

            // This stage runs whatever turn the battle has reached. Only skill_Collect is
            // accepted, and the filter stays until an enemy has vanished rather than until a turn
            // passes.
            EventManager.SetBattleOperate(true);
            battleScene_.decidingSkill = delegate (int index, string skillID) {
                // ↓今は、収穫以外は受付ない
                if (skillID == "skill_Collect")
                    return true;

                mw_.Message("MES_FirstBattle_collectPlease", null);
                StopOperateUntilMessageEnd();

                return false;
            };

            while (battleScene_.GetEnemyVanishNum() == 0) yield return null;

            battleScene_.decidingSkill = null;
            battleScene_.CancelDialog();
            EventManager.SetBattleOperate(false);

            // アイテム
            int dropNum = BattleAcquisitionData.Acquisition.IngredientItems.Count;
            if (dropNum >= 1)
            {
                // The last entry is used; with 3 entries that is index 2. Its display name comes
                // from the text entry MES_ plus the item ID and is passed as the message argument.
                string itemID = BattleAcquisitionData.Acquisition.IngredientItems[dropNum - 1];
                mw_.Message("MES_FirstBattle_03", new List<string>{TextMng.GetTextObj("MES_"+itemID).GetDispText(0)});
                while (!mw_.isEnd) yield return null;
            }

            mw_.Message("MES_FirstBattle_04", null);
            while (!mw_.isEnd) yield return null;

            EventManager.SetBattleOperate(true);

            // Set only after every message has been shown, and uploaded immediately.
            EventFlag.Set("FirstBattle", true);
            EventFlag.Upload();

            // Releasing the hold lets the battle scene finish the battle.
            battleScene_.ForbidBattleEnd(false);
        }

        /// <summary>
        /// Scripted targeting scenario with fixed stages for turns 0 to 5: mark a target, Fire it
        /// with the target locked, a Warrior attack, an optional Collect, then Thief and Warrior
        /// attacks on the enemy at index 1 and a final Collect. Sets SecondBattle only on a win.
        /// </summary>
        private IEnumerator Scenario_SecondBattle()
        {
            InitScenario();

            int turn = 0;

            battleScene_.ForbidBattleEnd(true);
            EventManager.SetBattleOperate(false);
            myAttendant_.transform.localPosition = transform.localPosition;
            myAttendant_.speedMax = 250.0f;
            myAttendant_.AutoAttendant(false);

            if (BattleMng.GetInstance().GetTurn() == 0) {
                // Both enemies get the same preset charge.
                battleScene_.SetEnemySkillCharge(0, 0, 2);
                battleScene_.SetEnemySkillCharge(1, 0, 2);
                mw_.Message("MES_SecondBattle_01", null);
                while (!mw_.isEnd) yield return null;

                EventManager.SetBattleOperate(true);
                // Every skill is rejected until a target has been marked, so marking must happen
                // first.
                battleScene_.decidingSkill = delegate (int index, string skillID) {
                    mw_.Message("MES_SecondBattle_targetingPlease", null);

                    StopOperateUntilMessageEnd();

                    return false;
                };

                while (!battleScene_.IsTargetMarking()) yield return null;

                battleScene_.decidingSkill = null;
                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);

                // Party index 1 gets the OK message; any other party gets the _Ally variant.
                if (battleScene_.GetMarkedPartyIndex() == 1) {
                    mw_.Message("MES_SecondBattle_targetingOK", null);
                }
                else {
                    mw_.Message("MES_SecondBattle_targetingOK_Ally", null);
                }
                while (!mw_.isEnd) yield return null;
                // Any mark other than party 1, character 0 repeats marking until exactly that
                // target is marked.
                if ((battleScene_.GetMarkedPartyIndex() != 1) ||
                    (battleScene_.GetMarkedCharacterIndex() != 0)) {
                    // ゴブリダ以外にタゲがついたので若干違う文言で制御する
                    mw_.Message("MES_SecondBattle_targetingNotGoblin", null);

                    while (!mw_.isEnd) yield return null;

                    //↓　他のキャラにタゲが付いていたので、ゴブリダに戻す。
                    EventManager.SetBattleOperate(true);

                    battleScene_.decidingSkill = delegate (int index, string skillID) {
                        mw_.Message("MES_SecondBattle_targetingPlease", null);

                        StopOperateUntilMessageEnd();

                        return false;
                    };

                    // Always returns true, so marking itself is never blocked; a hint appears only
                    // when a wrong target is switched on, and switching off (on false) stays
                    // silent.
                    battleScene_.decidingTarget = delegate (int partyIndex, int characterIndex, bool on) {
                        if ((partyIndex == 1) &&
                            (characterIndex == 0) &&
                            (on == true))
                        {
                        }
                        else
                        {
                            // ↓ターゲットモード終了時はメッセージを出さない
                            if (on == true)
                            {
                                mw_.Message("MES_SecondBattle_targetingPlease", null);

                                StopOperateUntilMessageEnd();
                            }
                        }

                        return true;
                    };

                    // Exits only when marking is active on party 1, character 0.
                    while (!battleScene_.IsTargetMarking() ||
                          (battleScene_.GetMarkedPartyIndex() != 1) ||
                          (battleScene_.GetMarkedCharacterIndex() != 0)) yield return null;

                    battleScene_.decidingSkill = null;
                    battleScene_.decidingTarget = null;
                    battleScene_.CancelDialog();
                    EventManager.SetBattleOperate(false);
                }

                mw_.Message("MES_SecondBattle_targetingBurn", null);
                while (!mw_.isEnd) yield return null;

                EventManager.SetBattleOperate(true);
                battleScene_.decidingSkill = delegate (int index, string skillID) {
                    // ↓今は、ファイヤー以外は受付ない
                    if (skillID == "skill_Fire")
                        return true;

                    mw_.Message("MES_SecondBattle_firePlease", null);

                    StopOperateUntilMessageEnd();

                    return false;
                };

                // Every attempt to change the target is rejected with a hint, keeping the marked
                // enemy for the Fire.
                battleScene_.decidingTarget = delegate (int partyIndex, int characterIndex, bool on) {
                    mw_.Message("MES_SecondBattle_targetKeepPlease", null);
                    return false;
                };

                turn = BattleMng.GetInstance().GetTurn();
                while (turn == BattleMng.GetInstance().GetTurn()) yield return null;

                battleScene_.decidingSkill = null;
                battleScene_.decidingTarget = null;
                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);

            }

            if (BattleMng.GetInstance().GetTurn() == 1) {
                // Marking is set back to party 1, character 0 before the attack stage.
                battleScene_.SetMarkedPartyIndex(1);
                battleScene_.SetMarkedCharacterIndex(0);

                mw_.Message("MES_SecondBattle_burn", null);
                while (!mw_.isEnd) yield return null;

                mw_.Message("MES_SecondBattle_burnAttack", null);
                while (!mw_.isEnd) yield return null;

                EventManager.SetBattleOperate(true);
                battleScene_.decidingSkill = delegate (int index, string skillID) {
                    // The ally is cast to PlayerData to read its Job; only skill_Attack from a
                    // Warrior passes.
                    PlayerData playerData = (PlayerData)(battleScene_.GetAlly(index));
                    // ↓今は、攻撃かつ戦士以外は受付ない
                    if ((skillID == "skill_Attack") && (playerData.Job == PlayerJob.Warrior))
                        return true;

                    mw_.Message("MES_SecondBattle_attackPlease", null);

                    StopOperateUntilMessageEnd();

                    return false;
                };

                battleScene_.decidingTarget = delegate(int partyIndex, int characterIndex, bool on) {
                    mw_.Message("MES_SecondBattle_targetKeepPlease", null);

                    return false;
                };

                turn = BattleMng.GetInstance().GetTurn();
                while (turn == BattleMng.GetInstance().GetTurn()) yield return null;

                battleScene_.decidingSkill = null;
                battleScene_.decidingTarget = null;
                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);

                // A zero charge on either enemy after the turn shows the matching miss message;
                // both can appear.
                if (battleScene_.GetEnemySkillCharge(0,0) == 0) {
                    mw_.Message("MES_SecondBattle_burnMiss", null);
                    while (!mw_.isEnd) yield return null;
                }
                if (battleScene_.GetEnemySkillCharge(1, 0) == 0) {
                    mw_.Message("MES_SecondBattle_attackMiss", null);
                    while (!mw_.isEnd) yield return null;
                }

            }

            if (BattleMng.GetInstance().GetTurn() == 2) {
                if ((battleScene_.GetEnemyKnockoutNum() > 0) && (BattleMng.GetInstance().GetTurn() == 2)) {
                    mw_.Message("MES_SecondBattle_burnAttackOK", null);
                    while (!mw_.isEnd) yield return null;
                }
                // Input opens with no filter until the first knockout.
                EventManager.SetBattleOperate(true);

                while (battleScene_.GetEnemyKnockoutNum() < 1) yield return null;

                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);

                // グレムリンのスキルがないとき
                if (battleScene_.GetEnemySkillCharge(1, 0) == 0) {

                    // Reached only when enemy 1's checked charge is 0; then a Collect turn is
                    // required.
                    mw_.Message("MES_SecondBattle_choice", null);
                    while (!mw_.isEnd) yield return null;

                    EventManager.SetBattleOperate(true);
                    battleScene_.decidingSkill = delegate (int index, string skillID) {
                        // ↓今は、収穫以外は受付ない
                        if (skillID == "skill_Collect")
                            return true;

                        mw_.Message("MES_SecondBattle_collectPlease", null);

                        StopOperateUntilMessageEnd();

                        return false;
                    };

                    turn = BattleMng.GetInstance().GetTurn();
                    while (turn == BattleMng.GetInstance().GetTurn()) yield return null;

                    battleScene_.decidingSkill = null;
                    battleScene_.CancelDialog();
                    EventManager.SetBattleOperate(false);
                }
            }

            if (BattleMng.GetInstance().GetTurn() == 3) {

                // The loop exits when GetEnemyAliveNum is 1 or less and GetEnemyKnockoutNum is 0.
                EventManager.SetBattleOperate(true);
                while (battleScene_.GetEnemyAliveNum() > 1 || battleScene_.GetEnemyKnockoutNum() != 0) yield return null;

                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);

                // Thief stage only if the enemy at index 1 is still alive.
                if (battleScene_.IsEnemyAlive(1)) {
                    mw_.Message("MES_SecondBattle_slime", null);
                    while (!mw_.isEnd) yield return null;

                    mw_.Message("MES_SecondBattle_slimeAttack", null);
                    while (!mw_.isEnd) yield return null;

                    EventManager.SetBattleOperate(true);
                    battleScene_.decidingSkill = delegate (int index, string skillID) {
                        // Only skill_Attack from a Thief passes; a rejection repeats the
                        // instruction message.
                        PlayerData playerData = (PlayerData)(battleScene_.GetAlly(index));
                        // ↓今は、攻撃かつシーフ以外は受付ない
                        if ((skillID == "skill_Attack") && (playerData.Job == PlayerJob.Thief))
                            return true;

                        mw_.Message("MES_SecondBattle_slimeAttack", null);

                        StopOperateUntilMessageEnd();

                        return false;
                    };

                    turn = BattleMng.GetInstance().GetTurn();
                    while (turn == BattleMng.GetInstance().GetTurn()) yield return null;

                    battleScene_.decidingSkill = null;
                    battleScene_.CancelDialog();
                    EventManager.SetBattleOperate(false);
                }
            }

            if (BattleMng.GetInstance().GetTurn() == 4) {
                mw_.Message("MES_SecondBattle_slime2", null);
                while (!mw_.isEnd) yield return null;

                EventManager.SetBattleOperate(true);
                battleScene_.decidingSkill = delegate (int index, string skillID) {
                    PlayerData playerData = (PlayerData)(battleScene_.GetAlly(index));
                    // ↓今は、攻撃かつ戦士以外は受付ない
                    if ((skillID == "skill_Attack") && (playerData.Job == PlayerJob.Warrior))
                        return true;

                    mw_.Message("MES_SecondBattle_slime2", null);

                    StopOperateUntilMessageEnd();

                    return false;
                };

                turn = BattleMng.GetInstance().GetTurn();
                while (turn == BattleMng.GetInstance().GetTurn()) yield return null;

                battleScene_.decidingSkill = null;
                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);
            }

            // ★スライムが戦闘不能になったとき
            if (BattleMng.GetInstance().GetTurn() == 5) {
                // Waits for a knockout, then allows only skill_Collect until isBattleEnd becomes
                // true.
                EventManager.SetBattleOperate(true);
                while (battleScene_.GetEnemyKnockoutNum() == 0) yield return null;

                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);

                mw_.Message("MES_SecondBattle_slimeCollect", null);
                while (!mw_.isEnd) yield return null;

                EventManager.SetBattleOperate(true);
                battleScene_.decidingSkill = delegate (int index, string skillID) {
                    // ↓今は、収穫以外は受付ない
                    if (skillID == "skill_Collect")
                        return true;

                    mw_.Message("MES_SecondBattle_slimeCollectPlease", null);
                    StopOperateUntilMessageEnd();

                    return false;
                };

                while (!battleScene_.isBattleEnd) yield return null;

                battleScene_.CancelDialog();
                EventManager.SetBattleOperate(false);
            }

            // Only a win sets SecondBattle; any other result leaves the flag unset.
            if (battleScene_.GetBattleResult() == BattleResult.Win) {
                mw_.Message("MES_SecondBattle_win", null);

                while (!mw_.isEnd) yield return null;
                EventFlag.Set("SecondBattle", true);
                EventFlag.Upload();
            }

            battleScene_.ForbidBattleEnd(false);
        }

        /// <summary>
        /// Free-play second battle: the player acts normally while the guide's repeatMessage is
        /// reassigned at each turn start to a hint picked from the battle state. decidingSkill here
        /// blocks only AI and the first SKIP. The loop runs until the battle has a result, then
        /// SecondBattle is set on a win.
        /// </summary>
        private IEnumerator Scenario_SecondBattle2()
        {
            InitScenario();

            int turn = 0;

            battleScene_.ForbidBattleEnd(true);
            myAttendant_.transform.localPosition = transform.localPosition;
            myAttendant_.speedMax = 250.0f;
            myAttendant_.AutoAttendant(false);

            // Lets Update enable touching the guide during the Select phase.
            bubuTouch_ = true;

            EventManager.SetBattleOperate(false);

            // Added to the avatar root in InitScenario; its repeatMessage delegate is what the
            // loop below keeps replacing.
            BuBuBattleTips bubuTips = myAttendant_.GetComponent<BuBuBattleTips>();

            // Captured by the decidingSkill delegate, so its value persists between calls.
            bool isTutoSkip = false;
            
            // Installed for the whole battle: AI is always rejected with a message, SKIP is
            // rejected with an explanation only the first time (isTutoSkip then becomes true), and
            // every other choice passes.
            battleScene_.decidingSkill = delegate (int index, string skillID) {
                if (skillID == "AI") {
                    mw_.Message("MES_SecondBattle2_noAI", null);
                    StopOperateUntilMessageEnd();
                
                    return false;
                }
                if ((skillID == "SKIP") && (!isTutoSkip)) {
                    mw_.Message("MES_SecondBattle2_SKIP", null);
                    isTutoSkip = true;

                    StopOperateUntilMessageEnd();
                
                    return false;
                }
                return true;
            };

            // Turn 0 presets both enemies' charges and shows the intro; any later turn gets the
            // continue message instead.
            if (BattleMng.GetInstance().GetTurn() == 0) {
                battleScene_.SetEnemySkillCharge(0, 0, 2);
                battleScene_.SetEnemySkillCharge(1, 0, 2);
                mw_.Message("MES_SecondBattle2_01", null);
            }
            else {
                mw_.Message("MES_SecondBattle2_continue", null);
            }
            while (!mw_.isEnd) yield return null;

            EventManager.SetBattleOperate(true);
            // State shared by the loop and hint delegates: is_1t_repeat switches the turn-0 hint
            // to its repeat text after first use, and disp_burn_mes makes the Burn notice appear
            // once.
            bool is_1t_repeat = false;
            bool disp_burn_mes = false;
            PlayerData who = null;
            // -1 never equals a real turn, so the first pass skips the wait and picks a hint for
            // the current turn at once.
            turn = -1;
            // Each pass waits for the turn to change, handles knockouts and the Burn notice, then
            // assigns one hint. The inner wait also exits when the battle gets a result so this
            // condition can end the loop.
            while (battleScene_.GetBattleResult() == BattleResult.None) {
                while (turn == BattleMng.GetInstance().GetTurn()) {
                    if (battleScene_.GetBattleResult() != BattleResult.None) break;
                    yield return null;
                }

                turn = BattleMng.GetInstance().GetTurn();
                // While an enemy lies knocked out, input is locked and the collect message names
                // it.
                if (battleScene_.GetEnemyKnockoutNum() > 0) {
                    EventManager.SetBattleOperate(false);
                    string enemyID = string.Empty;
                    // Checks enemies 0 and 1; if both are knocked out, the actor ID at index 1 is
                    // used.
                    for (int i = 0; i < 2; ++i) {
                        if (battleScene_.GetEnemy(i).GetBattleStatus().AliveState ==
                            BattleAliveState.Knockout) {

                            enemyID = battleScene_.GetEnemy(i).GetActorID();
                        }
                    }

                    // The name comes from the text entry MES_ plus the actor ID.
                    mw_.Message("MES_SecondBattle2_collect", new List<string>{TextMng.GetTextObj("MES_"+enemyID).GetDispText(0)});
                        while (!mw_.isEnd) yield return null;
                    // A Collect charge of 0 on any living ally makes the collect text this turn's
                    // hint, and continue skips the hint chain so it is not overwritten. Otherwise
                    // notCollect is shown and the chain below runs.
                    if (GetAllySkillCharge("skill_Collect", PlayerJob.Warrior, false) == 0) {
                        bubuTips.repeatMessage = delegate (MessageWindow mw) {
                            mw.Message("MES_SecondBattle2_collect", new List<string>{TextMng.GetTextObj("MES_"+enemyID).GetDispText(0)});
                        };
                        EventManager.SetBattleOperate(true);
                        continue;
                    }

                    mw_.Message("MES_SecondBattle2_notCollect", null);
                    while (!mw_.isEnd) yield return null;

                    EventManager.SetBattleOperate(true);
                }

                // グレムリンが燃えていて、ターンが始まったら、燃えている事を伝える。
                if ((!disp_burn_mes) && battleScene_.GetEnemy(0).GetBattleStatus().HasStatus(StatusEffect.Burn)) {
                    // Shown at most once, at the first turn start where enemy 0 has Burn, with
                    // input locked while it is read.
                    EventManager.SetBattleOperate(false);
                    mw_.Message("MES_SecondBattle2_burnGob", null);
                    while (!mw_.isEnd) yield return null;
                    EventManager.SetBattleOperate(true);
                    disp_burn_mes = true;
                }

                // Hint chain: the first matching condition sets repeatMessage, so order is
                // priority. Turn-based hints come first, then enemy-1 hints once enemy 0 has
                // vanished, then generic cover, fire, heal and attack hints, with skip as the
                // fallback.
                if (BattleMng.GetInstance().GetTurn() == 0) {
                    // The first display uses the 1t text and later ones the repeat text;
                    // is_1t_repeat lives outside the delegate, so this carries across calls.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        if (!is_1t_repeat) {
                            mw.Message("MES_SecondBattle2_1t",null);
                            is_1t_repeat = true;
                        }
                        else {
                            mw.Message("MES_SecondBattle2_1t_repeat", null);
                        }
                    };
                }
                else if (BattleMng.GetInstance().GetTurn() == 1 && 
                    battleScene_.GetEnemy(0).GetBattleStatus().HasStatus(StatusEffect.Burn)) {
                    // Turn 1 with enemy 0 burning.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_2t_burnGobAttack", null);
                    };
                }
                else if (BattleMng.GetInstance().GetTurn() == 2 &&
                    battleScene_.GetEnemy(0).GetBattleStatus().AliveState ==
                    BattleAliveState.Knockout ) { 
                    // Turn 2 with enemy 0 knocked out.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_3t_collect", null);
                    };
                }
                else if (
                    battleScene_.GetEnemy(0).GetBattleStatus().AliveState == 
                    BattleAliveState.Vanish && 
                    battleScene_.GetEnemy(1).GetBattleStatus().AliveState ==
                    BattleAliveState.Alive &&
                    battleScene_.GetEnemy(1).GetBattlePower().Hp ==
                    battleScene_.GetEnemy(1).GetBattlePower().MaxHp &&
                    GetAllySkillCharge("skill_Attack", PlayerJob.Warrior, false) == 0) {
                    // Enemy 0 vanished, enemy 1 alive at full HP, and Attack at 0 on any living
                    // ally.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_slime", null);
                    };
                }
                else if (
                    battleScene_.GetEnemy(0).GetBattleStatus().AliveState == 
                    BattleAliveState.Vanish && 
                    battleScene_.GetEnemy(1).GetBattleStatus().AliveState ==
                    BattleAliveState.Alive &&
                    battleScene_.GetEnemy(1).GetBattlePower().Hp <
                    battleScene_.GetEnemy(1).GetBattlePower().MaxHp / 2 &&
                    GetAllySkillCharge("skill_Attack", PlayerJob.Thief, true) == 0) {
                    // Enemy 1 below half its MaxHp and a living Thief's Attack at 0. Example:
                    // MaxHp 30 gives a threshold of 15, so HP 14 lands here while HP 15 falls
                    // through to the Warrior check below.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_slimeAttackThief", null);
                    };
                }
                else if (
                    battleScene_.GetEnemy(0).GetBattleStatus().AliveState == 
                    BattleAliveState.Vanish && 
                    battleScene_.GetEnemy(1).GetBattleStatus().AliveState ==
                    BattleAliveState.Alive &&
                    battleScene_.GetEnemy(1).GetBattlePower().Hp <
                    battleScene_.GetEnemy(1).GetBattlePower().MaxHp &&
                    GetAllySkillCharge("skill_Attack", PlayerJob.Warrior, true) == 0) {
                    // Enemy 1 damaged but not caught by the Thief case, with a living Warrior's
                    // Attack at 0.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_slimeAttackWarrior", null);
                    };
                }
                else if (
                    battleScene_.GetEnemySkillCharge(0, 0) == 0 &&
                    battleScene_.GetEnemySkillCharge(1, 0) == 0 &&
                    GetAllySkillCharge("skill_Cover", PlayerJob.Warrior, false) == 0) {
                    // Both enemies' checked charges at 0 and Cover at 0 on any living ally.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_coverW", null);
                    };
                }
                else if (
                    GetAllySkillCharge("skill_Fire", PlayerJob.Warrior, false) == 0) {
                    // Fire at 0 on any living ally.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_fire", null);
                    };
                }
                else if (
                    this.IsDamage(out who, 0.5f) && 
                    GetAllySkillCharge("skill_Heal", PlayerJob.Warrior, false) == 0) {
                    // IsDamage with ratio 0.5 stores the first ally under half HP in who; the
                    // delegate reads the captured who when it runs and names that ally's job
                    // through the text entry MES_Job_ plus the job name. A skill_Heal result of
                    // 100, meaning no living ally holds that action, never passes.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_heal", new List<string>{TextMng.GetTextObj("MES_Job_"+who.Job.ToString()).GetDispText(0)});
                    };
                }
                else if (
                    battleScene_.GetEnemySkillCharge(0,0) == 0 && 
                    GetAllySkillCharge("skill_Cover", PlayerJob.Warrior, false) == 0) {
                    // Only enemy 0's checked charge at 0, with Cover at 0.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_coverGob", null);
                    };
                }
                else if ((battleScene_.GetEnemy(0).GetBattleStatus().AliveState == 
                        BattleAliveState.Alive) && 
                        GetAllySkillCharge("skill_Fire", PlayerJob.Warrior, false) == 1 && 
                        GetAllySkillCharge("skill_Attack", PlayerJob.Warrior, true) == 0) {
                    // Enemy 0 alive, Fire's smallest RestTurnNum exactly 1, and a living Warrior's
                    // Attack at 0.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_gobline", null);
                    };
                }
                else if (GetAllySkillCharge("skill_Attack", PlayerJob.Warrior, true) == 0) {
                    // A living Warrior's Attack at 0, whatever the enemy state.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_attackWarrior", null);
                    };
                }
                else if (IsDamage() && GetAllySkillCharge("skill_Heal", PlayerJob.Warrior, false) == 0) {
                    // Default ratio 1.0, so any ally missing HP counts.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_heal2", null);
                    };
                }
                //↑HP1でも今は回復スキルを打っちゃう。
                else {
                    // Fallback when no condition matched, so every pass assigns some hint.
                    bubuTips.repeatMessage = 
                    delegate (MessageWindow mw) {
                        mw.Message("MES_SecondBattle2_skip", null);
                    };
                }
                
            }

            //最後に決着がついたところでバブが1回発言しちゃうので決着がついたらちゃんと止める
            EventManager.SetBattleOperate(false);

            // SecondBattle is set only on a win; once set, Update starts no scenario again.
            if (battleScene_.GetBattleResult() == BattleResult.Win) {
                mw_.Message("MES_SecondBattle2_win", null);

                while (!mw_.isEnd) yield return null;
                EventFlag.Set("SecondBattle", true);
                EventFlag.Upload();
            }

            // Releases the battle-end hold taken at the start.
            battleScene_.ForbidBattleEnd(false);
        }

    }

}

// end of file
