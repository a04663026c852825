/*
 * Picks the next action for the AI-controlled side of a battle by trying candidate behaviours in a
 * fixed priority order and returning at the first Setup call that reports success. The main
 * routine first checks whether an opponent has already selected a damaging skill and, if so, tries
 * a cover reaction. It then branches on whether the opposing side has collect targets and
 * executable damaging actions, and walks a different ladder of heal, cover, collect, cut-off,
 * attack, magic, enhance and enfeeble attempts in each branch. A lighter UI variant uses only
 * offensive attempts, and the arena entry only dispatches on a tactics number. isAiAlly_ is
 * assigned before any Setup call, and none of those calls is given the side as an argument.
 */
namespace Pelrania
{
	public partial class BattleScene
	{
		/// <summary>
		/// Returns as soon as one Setup call returns true. If every attempt in the chosen branch
		/// returns false, the method ends without any Setup call having succeeded.
		/// </summary>
		private void SetupActionByAI(bool ally, IBattleActor opponent = null)
		{
			// Assigned first because every Setup call below runs after it and none is passed the
			// side directly.
			isAiAlly_ = ally;

			// 敵の攻撃スキルを使われた時、対象がかばえるならかばう
			if (opponent != null) {
				// The cover reaction is considered only when an opponent is given and has already
				// selected an action. ActionSelectIndex is used as an index into ActionInfos
				// without a range check, so it must be valid.
				if (opponent.GetActionStatus().IsActionSelect()) {
					int select = opponent.GetActionStatus().ActionSelectIndex;
					string skillId = opponent.GetActionStatus().ActionInfos[select].SkillID;
					SkillData skillData = BattleUty.GetSkillData(skillId);
					BattleUty.SkillGroup skillGroup = BattleUty.GetSkillGroup(skillId);
					// An area-target damaging skill leads to a CoverAll attempt, but only while
					// the AI's own side has two or more alive actors. The IsForAll test here and
					// the negated one below are exclusive, so at most one of the two blocks runs.
					if (g_skillGroupsForDamage.Contains(skillGroup) && SkillTargetExtensions.IsForAll(skillData.Target) &&
					    GetAliveNum(ally) >= 2) {
						// Passes one more than the opponent's total agility; for example, an
						// opponent at 40 gives 41.
						int agi = GetActorTotalAgility(opponent) + 1;
						// 25.5f * 2f evaluates to 51f, the value reused in many calls below.
						if (SetupCoverSingle(BattleUty.SkillGroup.CoverAll, g_jobsSuitableForCover,
							25.5f * 2f, 100f, agi)) {
							return;
						}
					}
					// A single-target damaging skill tries FireCover first and falls back to
					// Cover_OneTurn with the same job list and range.
					if (g_skillGroupsForDamage.Contains(skillGroup) && !SkillTargetExtensions.IsForAll(skillData.Target) &&
					    GetAliveNum(ally) >= 2) {
						int agi = GetActorTotalAgility(opponent) + 1;
						if (SetupCoverSingle(BattleUty.SkillGroup.FireCover, g_jobsSuitableForCover,
							25.5f * 2f, 100f, agi)) {
							return;
						}
						// agi is computed again in the same way before the second cover attempt.
						agi = GetActorTotalAgility(opponent) + 1;
						if (SetupCoverSingle(BattleUty.SkillGroup.Cover_OneTurn, g_jobsSuitableForCover,
							25.5f * 2f, 100f, agi)) {
							return;
						}
					}
				}
			}

			// These tests choose one of four ladders for the opposing side (!ally): both collect
			// targets and damaging actions, only collect targets, only damaging actions, or
			// neither.
			if (GetCollectTargetNum(!ally) > 0 &&
			    GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0) {
				// Both of these cover attempts require two or more damaging actions on the
				// opposing side. The 51–84 range is tried before the 75–100 range.
				if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) >= 2) {
					if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 25.5f * 2f, 84f)) {
						return;
					}
				}
				if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) >= 2) {
					if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 75f, 100f)) {
						return;
					}
				}
				// The same heal groups come back later in this ladder with a larger second float:
				// 51, then 67, then 80. The sacrifice heal group is always passed 80f as its first
				// float.
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 25.5f * 2f, 2)) {
					return;
				}
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45f, 58f)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 25.5f * 2f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 25.5f * 2f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 25.5f * 2f, 1)) {
					return;
				}
				// SetupCollectGroup is tried only after the early cover and heal attempts in this
				// branch have failed.
				if (SetupCollectGroup()) {
					return;
				}
				// Cut-off is tried only when at least one opposing actor is alive in one of the
				// g_cutOffTargetConds states.
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0) {
					if (SetupCutOff()) {
						return;
					}
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 67f, 2)) {
					return;
				}
				// Passes one more than the lowest agility among the opposing side's executable
				// damaging actions; if the slowest is at 30, 31 is passed.
				if (SetupAttack(g_skillGroupsForAttackFaintOneTurn, GetExecutableActionAgilityMin(!ally, g_skillGroupsForDamage) + 1)) {
					return;
				}
				// This attack uses the (0, false, true) arguments. The same groups are retried
				// further down with default arguments as later fallbacks.
				if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) {
					return;
				}
				// The dark counter magic is tried only when some opposing actor matches
				// g_aliveConds and has one of the g_darkEssences.
				var essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark)) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 67f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 67f, 1)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong)) {
					return;
				}
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45f, 67f)) {
					return;
				}
				// The uncertain cover group passes null instead of g_jobsSuitableForCover, and its
				// first float (85) is larger than its second (51).
				if (SetupCover(g_skillGroupsForCoverUncertain, null, 85f, 25.5f * 2f)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack)) {
					return;
				}
				if (SetupRevive()) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 80f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) {
					return;
				}
				if (SetupEnhanceRob(g_skillGroupsForEnhanceRob)) {
					return;
				}
				if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) {
					return;
				}
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) {
					return;
				}
				if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) {
					return;
				}
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) {
					return;
				}
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) {
					return;
				}
				if (SetupBoostGroup()) {
					return;
				}
				// The magic attack groups are retried with (0, false) near the end, after the
				// enhance and enfeeble options.
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, false)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, false)) {
					return;
				}
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, false)) {
					return;
				}
			}
			else if (GetCollectTargetNum(!ally) > 0) {
				// In a boss battle, collecting is tried before any healing. Otherwise it is first
				// tried after the three 33f heals.
				if (DungeonMng.GetInstance().IsCurrentBattleBossBattle()) {
					if (SetupCollectGroup()) {
						return;
					}
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 33f, 2)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 33f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 33f, 1)) {
					return;
				}
				if (SetupCollectGroup()) {
					return;
				}
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0) {
					if (SetupCutOff()) {
						return;
					}
				}
				if (SetupRevive()) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 33f, 1)) {
					return;
				}
				// Physical attacks in this branch are gated on the opposing side having at least
				// one alive actor, since collect targets alone do not guarantee that.
				if (GetAliveNum(!ally) > 0) {
					if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) {
						return;
					}
					if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) {
						return;
					}
				}
				var essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark)) {
						return;
					}
				}
				// The strong and normal magic attacks use the same alive gate. The dark counter
				// above is gated only by its own essence check.
				if (GetAliveNum(!ally) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) {
						return;
					}
					if (SetupMagicAttack(g_skillGroupsForMagicAttack)) {
						return;
					}
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 60f, 2)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 60f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 60f, 1)) {
					return;
				}
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) {
					return;
				}
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) {
					return;
				}
				if (SetupBoostGroup()) {
					return;
				}
				// Enfeeble and the default-argument attacks run only while opponents are alive,
				// and only after the 60f heals and the enhance and boost options.
				if (GetAliveNum(!ally) > 0) {
					if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) {
						return;
					}
					if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) {
						return;
					}
					if (SetupAttack(g_skillGroupsForAttackStrong)) {
						return;
					}
					if (SetupAttack(g_skillGroupsForAttack)) {
						return;
					}
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 80f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) {
					return;
				}
				if (SetupEnhanceRob(g_skillGroupsForEnhanceRob)) {
					return;
				}
				if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) {
					return;
				}
			}
			else if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0) {
				// This ladder follows the first branch except that SetupCollectGroup is never
				// tried. It also uses cover ranges 70–100 and 40–100 where the first branch uses
				// 45–67.
				if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) >= 2) {
					if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 25.5f * 2f, 84f)) {
						return;
					}
				}
				if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) >= 2) {
					if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 75f, 100f)) {
						return;
					}
				}
				// The int literal 2 still makes this product 51f, matching the other calls.
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 25.5f * 2, 2)) {
					return;
				}
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 45f, 58f)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 25.5f * 2f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 25.5f * 2f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 25.5f * 2f, 1)) {
					return;
				}
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0) {
					if (SetupCutOff()) {
						return;
					}
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 67f, 2)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackFaintOneTurn, GetExecutableActionAgilityMin(!ally, g_skillGroupsForDamage) + 1)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) {
					return;
				}
				var essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark)) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 67f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 67f, 1)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong)) {
					return;
				}
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 70f, 100f)) {
					return;
				}
				if (SetupCover(g_skillGroupsForCoverUncertain, null, 85f, 25.5f * 2f)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack)) {
					return;
				}
				// This wider 40–100 cover range is a last cover attempt, tried before revive.
				if (SetupCover(g_skillGroupsForCover, g_jobsSuitableForCover, 40f, 100f)) {
					return;
				}
				if (SetupRevive()) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 80f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) {
					return;
				}
				if (SetupEnhanceRob(g_skillGroupsForEnhanceRob)) {
					return;
				}
				if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) {
					return;
				}
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) {
					return;
				}
				if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) {
					return;
				}
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) {
					return;
				}
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) {
					return;
				}
				if (SetupBoostGroup()) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, false)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, false)) {
					return;
				}
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, false)) {
					return;
				}
			}
			else {
				// With neither collect targets nor opposing damaging actions, revive and the
				// 33f–40f heals come before any cut-off or attack.
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 33f, 2)) {
					return;
				}
				if (SetupRevive()) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 40f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 40f, 1)) {
					return;
				}

				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0) {
					if (SetupCutOff()) {
						return;
					}
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 40f, 1)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) {
					return;
				}
				// Enfeeble is tried before the magic attacks here, unlike in the other ladders.
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, true)) {
					return;
				}
				if (SetupEnfeebleEssence(g_skillGroupsForEnfeebleEssence)) {
					return;
				}
				var essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark)) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealAoE, 0f, 65f, 2)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 65f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 65f, 1)) {
					return;
				}
				if (SetupEnhance(g_skillGroupsForEnhanceOffensive)) {
					return;
				}
				if (SetupEnhanceEssence(g_skillGroupsForEnhanceEssence)) {
					return;
				}
				if (SetupBoostGroup()) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHeal, 0f, 80f, 1)) {
					return;
				}
				if (SetupHeal(g_skillGroupsForHealSacrifice, 80f, 80f, 1)) {
					return;
				}
				// Only the defensive enhance remains after the 80f heals, followed by the (0,
				// false) magic retries and the non-mandatory enfeeble.
				if (SetupEnhance(g_skillGroupsForEnhanceDefensive)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, false)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, false)) {
					return;
				}
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, false)) {
					return;
				}
			}
		}

		/// <summary>
		/// These wrappers fix the side and forward the opponent unchanged.
		/// </summary>
		private void SetupAllyActionByAI_ForUI(IBattleActor opponent = null) { SetupActionByAI_ForUI(true, opponent); }
		private void SetupEnemyActionByAI_ForUI(IBattleActor opponent = null) { SetupActionByAI_ForUI(false, opponent); }
		/// <summary>
		/// The UI variant accepts opponent but never reads it, so no cover reaction is attempted.
		/// Its ladders contain no heal, cover, revive or enhance attempts, only collect, attack,
		/// magic, cut-off and enfeeble.
		/// </summary>
		private void SetupActionByAI_ForUI(bool ally, IBattleActor opponent = null)
		{
			isAiAlly_ = ally;

			if (GetCollectTargetNum(!ally) > 0 &&
				GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0) {
				// Collecting is tried first and again after every attack option has failed.
				if (SetupCollectGroup()) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) {
					return;
				}
				var essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark)) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack)) {
					return;
				}
				if (SetupCollectGroup()) {
					return;
				}
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0) {
					if (SetupCutOff()) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, false)) {
					return;
				}
				// The faint attack again passes the slowest opposing damaging agility plus one;
				// here it comes after the first (0, false) magic retry.
				if (SetupAttack(g_skillGroupsForAttackFaintOneTurn, GetExecutableActionAgilityMin(!ally, g_skillGroupsForDamage) + 1)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, false)) {
					return;
				}
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, false)) {
					return;
				}
			}
			else if (GetCollectTargetNum(!ally) > 0) {
				if (SetupCollectGroup()) {
					return;
				}
				// As in the main routine, attacks in this branch are gated on the opposing side
				// having alive actors.
				if (GetAliveNum(!ally) > 0) {
					if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) {
						return;
					}
					if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) {
						return;
					}
				}
				var essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark)) {
						return;
					}
				}
				if (GetAliveNum(!ally) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) {
						return;
					}
					if (SetupMagicAttack(g_skillGroupsForMagicAttack)) {
						return;
					}
					if (SetupAttack(g_skillGroupsForAttackStrong)) {
						return;
					}
					if (SetupAttack(g_skillGroupsForAttack)) {
						return;
					}
				}
				// Cut-off is the final option in this branch, and only when an opposing actor is
				// in a g_cutOffTargetConds state.
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0) {
					if (SetupCutOff()) {
						return;
					}
				}
			}
			else if (GetExecutableActionNum(!ally, g_skillGroupsForDamage) > 0) {
				if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) {
					return;
				}
				var essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark)) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack)) {
					return;
				}
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0) {
					if (SetupCutOff()) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, false)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackFaintOneTurn, GetExecutableActionAgilityMin(!ally, g_skillGroupsForDamage) + 1)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, false)) {
					return;
				}
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, false)) {
					return;
				}
			}
			else {
				// Even with no collect targets and no opposing damaging actions, this ladder is
				// purely offensive and falls back to enfeeble last.
				if (SetupAttack(g_skillGroupsForAttackStrong, 0, false, true)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack, 0, false, true)) {
					return;
				}
				var essences = g_darkEssences;
				if (GetBeableTargetNum(!ally, g_aliveConds, null, essences) > 0) {
					if (SetupMagicAttack(g_skillGroupsForMagicAttackCounterDark)) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttackStrong)) {
					return;
				}
				if (SetupAttack(g_skillGroupsForAttack)) {
					return;
				}
				if (GetAliveStateNum(!ally, g_cutOffTargetConds) > 0) {
					if (SetupCutOff()) {
						return;
					}
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttackStrong, 0, false)) {
					return;
				}
				if (SetupMagicAttack(g_skillGroupsForMagicAttack, 0, false)) {
					return;
				}
				if (SetupEnfeeble(g_skillGroupsForEnfeeble, false)) {
					return;
				}
			}
		}

		/// <summary>
		/// These wrappers fix the side and forward tactics and opponent. A tactics value of 0 is
		/// used when none is given.
		/// </summary>
		private void SetupAllyActionByAI_ForArena(int tactics = 0, IBattleActor opponent = null) { SetupActionByAI_ForArena(true, tactics, opponent); }
		private void SetupEnemyActionByAI_ForArena(int tactics = 0, IBattleActor opponent = null) { SetupActionByAI_ForArena(false, tactics, opponent); }
		/// <summary>
		/// This dispatcher does not assign isAiAlly_; it only forwards ally and opponent to the
		/// chosen tactics routine.
		/// </summary>
		private void SetupActionByAI_ForArena(bool ally, int tactics = 0, IBattleActor opponent = null)
		{
			switch (tactics) {
				// Sharing a label with case 0 makes every unlisted tactics value, such as -1 or 5,
				// run Tactics0.
				default:
				case 0:
					SetupActionByAI_ForArena_Tactics0(ally, opponent);
					break;
				case 1:
					SetupActionByAI_ForArena_Tactics1(ally, opponent);
					break;
				case 2:
					SetupActionByAI_ForArena_Tactics2(ally, opponent);
					break;
			}
		}
	}
}
