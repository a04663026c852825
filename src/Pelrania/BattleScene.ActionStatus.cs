/*
 * Chooses which party and which members one battler's skill will act on, and stores the result on
 * that battler's action status. SetupActionStatus takes the skill ID from the actor's action list
 * or from an override. It looks up the skill's target kind and replaces that kind when the actor
 * is confused. Then, for each target kind, it fills ActionTargetPartyIndex,
 * ActionTargetCharacterIndex, the target candidate list and the matched candidate list. Party 0 is
 * the avatar side and party 1 the enemy side, so "own" and "opposing" depend on the ally flag.
 * Single-target kinds pick one index with a selection helper, may swap in a marked member, and
 * then build the target candidates from that one index.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Pelrania
{
	/// <summary> バトル実行クラス </summary>
	public partial class BattleScene
    {
        /// <summary>
        /// Sets up the action status for the skill in slot skillIndex of one actor. applySkillID,
        /// when non-empty, replaces the listed skill ID for both display and targeting, while
        /// ActionSelectIndex still records skillIndex. resistConds reaches only the first attempt
        /// of ordinary single-opposing picks. isApplyMarking allows a marked member to override a
        /// pick, but only for avatar-side actors. isSkipSetupTarget stops right after the slot and
        /// display updates.
        /// </summary>
        private void SetupActionStatus(bool ally, int index, int skillIndex, string applySkillID = null, List<BattleScene.ResistCond> resistConds = null, bool isApplyMarking = false, bool isSkipSetupTarget = false)
        {
            // ally true reads avatarInfoes_ and false reads enemyInfoes_. index must be in range
            // for whichever list is chosen, and the same index is later used as the actor's own
            // slot.
            IBattleActor battleActor = ((!ally) ? this.enemyInfoes_[index].actor : this.avatarInfoes_[index].actor);
            bool isPlayer = battleActor is PlayerData;
            // This is written before the skip check, so the chosen action slot is recorded even
            // when target setup is skipped.
            battleActor.GetActionStatus().ActionSelectIndex = skillIndex;
            // skillIndex must be a valid index into ActionInfos. The entry is read even when
            // applySkillID will replace its ID.
            string skillID = battleActor.GetActionStatus().ActionInfos[skillIndex].SkillID;
            if (!string.IsNullOrEmpty(applySkillID))
            {
                skillID = applySkillID;
            }
            // Only PlayerData actors push the resolved ID, override included, to their status
            // display.
            if (isPlayer)
            {
                battleActor.GetStatusDisplay().SetSkillInfo(0, skillID, 0);
            }
            // Returning here leaves the target party, target index and both candidate lists
            // exactly as an earlier call left them.
            if (isSkipSetupTarget)
            {
                return;
            }
            // The target kind comes from the resolved ID's skill data, so an applySkillID override
            // also changes how targets are chosen.
            SkillData skillData = BattleUty.GetSkillData(skillID);
            SkillTarget skillTarget = skillData.Target;
            // The check uses the acting side and slot. When confused, GetConfusionTarget's result
            // replaces the target kind, and isConfusion also turns off every marked-member
            // override below.
            bool isConfusion = this.CheckStatus(ally, index, StatusEffect.Confusion);
            if (isConfusion)
            {
                skillTarget = this.GetConfusionTarget(skillTarget, skillID);
            }
            // Named cases are matched before default in C#, whatever their position, so only
            // target kinds without a case of their own reach default. Own side is ally ? 0 : 1 and
            // the opposing side is ally ? 1 : 0. For example, an enemy actor (ally false) using an
            // opposing-side skill aims at party 0.
            switch (skillTarget)
            {
            // The actor targets itself: the index is its own slot, and both candidate lists are
            // built from that single (own party, index) pair.
            case SkillTarget.Self:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 0 : 1);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = index;
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(battleActor.GetActionStatus().ActionTargetPartyIndex, index);
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(battleActor.GetActionStatus().ActionTargetPartyIndex, index);
                break;
            // Picks one own-side member. Heals choose through the Weakened helpers among living
            // members, and other non-revive skills choose at random among living members. Revive
            // skills choose at random among knocked-out members.
            case SkillTarget.OneAlly:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 0 : 1);
                // The revive branch does not break. The living-member matched candidates and the
                // living marked-member override below are skipped for revive skills. Any change
                // here must keep that fall-through in view.
                if (BattleUty.IsReviveSkillID(skillID))
                {
                    // The revive pick and its matched list both use g_knockoutConds, so only
                    // knocked-out own-side members can be chosen or matched.
                    battleActor.GetActionStatus().ActionTargetCharacterIndex = ((!ally) ? this.GetEnemyTargetIndexByRandom(BattleScene.g_knockoutConds, null, null, null, null) : this.GetAllyTargetIndexByRandom(BattleScene.g_knockoutConds, null, null, null, null));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                    // A mark replaces the random pick only when all of these hold: the actor is
                    // avatar-side, marking was requested, the actor is not confused, the mark is
                    // on party 0, and the marked member still passes the knockout conditions.
                    if (ally && isApplyMarking && !isConfusion && actionInfo_.markedPartyIndex == 0 && actionInfo_.markedCharaIndex >= 0 && this.IsAllyBeableTarget(actionInfo_.markedCharaIndex, BattleScene.g_knockoutConds, null, null, null, null))
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                    }
                }
                else
                {
                    // Heals pick through the Weakened selectors, while every other non-revive
                    // own-side skill picks at random; both use living-member conditions.
                    if (skillData.Type == SkillType.Heal)
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = ((!ally) ? this.GetEnemyTargetIndexByWeakened(BattleScene.g_aliveConds, null, null, null, null) : this.GetAllyTargetIndexByWeakened(BattleScene.g_aliveConds, null, null, null, null));
                    }
                    else
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = ((!ally) ? this.GetEnemyTargetIndexByRandom(BattleScene.g_aliveConds, null, null, null, null) : this.GetAllyTargetIndexByRandom(BattleScene.g_aliveConds, null, null, null, null));
                    }
                }
                if (!BattleUty.IsReviveSkillID(skillID))
                {
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, null));
                }
                // This runs after the matched list is built, so the matched list stays the full
                // living set while the chosen index moves to the mark. The mark is tested with the
                // same g_aliveConds.
                if (ally && isApplyMarking && !isConfusion && !BattleUty.IsReviveSkillID(skillID) && actionInfo_.markedPartyIndex == 0 && actionInfo_.markedCharaIndex >= 0 && this.IsAllyBeableTarget(actionInfo_.markedCharaIndex, BattleScene.g_aliveConds, null, null, null, null))
                {
                    battleActor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                }
                // Selectors return a negative index when nothing qualifies, and the target list is
                // then cleared instead of being built from -1. Otherwise it is built from the
                // stored party and index, which is why ActionTargetPartyIndex is set first.
                if (battleActor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(battleActor.GetActionStatus().ActionTargetPartyIndex, battleActor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    battleActor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            case SkillTarget.AllAllies:
            {
                // This list is passed in the last argument slot of the candidate helpers. The
                // stealth and same-job lists elsewhere use that same slot.
                List<BattleCharaIndex> targetIndexCandidates = null;
                int candidateParty = (ally ? 0 : 1);
                // For share skills, the list holds only the caster's own (party, index) pair. For
                // any other skill the slot stays null.
                if (BattleUty.IsShareSkillID(skillID))
                {
                    targetIndexCandidates = new List<BattleCharaIndex>();
                    targetIndexCandidates.Add(new BattleCharaIndex(candidateParty, index));
                }
                battleActor.GetActionStatus().ActionTargetPartyIndex = candidateParty;
                // Target and matched lists are filled by identical queries. This case does not
                // write ActionTargetCharacterIndex.
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates));
                break;
            }
            // The Light and Dark variants pass g_lightEssences or g_darkEssences in the third slot
            // next to the living-member condition. Like AllAllies, they leave
            // ActionTargetCharacterIndex unchanged.
            case SkillTarget.LightAllies:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 0 : 1);
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_lightEssences, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_lightEssences, null, null));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_lightEssences, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_lightEssences, null, null));
                break;
            case SkillTarget.DarkAllies:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 0 : 1);
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_darkEssences, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_darkEssences, null, null));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_darkEssences, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_darkEssences, null, null));
                break;
            case SkillTarget.SameJobAllies:
            {
                List<BattleCharaIndex> targetIndexCandidates2 = new List<BattleCharaIndex>();
                int jobParty = (ally ? 0 : 1);
                int actorNum = this.GetActorNumByPartyIndex(jobParty);
                // Collects every own-side slot whose actor does not share the caster's job. A
                // non-PlayerData caster adds every slot. Example with a PlayerData caster of job J
                // in slot 0: slot 1 has job J, slot 2 has job K, and slot 3 is not PlayerData. The
                // list becomes slots 2 and 3, and the caster is skipped because it matches itself.
                for (int j = 0; j < actorNum; j++)
                {
                    IBattleActor targetActor = this.GetActorByIndex(jobParty, j);
                    bool isTargetPlayer = targetActor is PlayerData;
                    // Because of the || order, both PlayerData casts run only when caster and
                    // target are both PlayerData.
                    if (!isPlayer || !isTargetPlayer || ((PlayerData)targetActor).Job != ((PlayerData)battleActor).Job)
                    {
                        targetIndexCandidates2.Add(new BattleCharaIndex(jobParty, j));
                    }
                }
                battleActor.GetActionStatus().ActionTargetPartyIndex = jobParty;
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates2) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates2));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates2) : this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates2));
                break;
            }
            // This matches the revive path of OneAlly: a random knocked-out own-side member, with
            // the same party-0 marked override tested against g_knockoutConds.
            case SkillTarget.OneDeadAlly:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 0 : 1);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = ((!ally) ? this.GetEnemyTargetIndexByRandom(BattleScene.g_knockoutConds, null, null, null, null) : this.GetAllyTargetIndexByRandom(BattleScene.g_knockoutConds, null, null, null, null));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                if (ally && isApplyMarking && !isConfusion && actionInfo_.markedPartyIndex == 0 && actionInfo_.markedCharaIndex >= 0 && this.IsAllyBeableTarget(actionInfo_.markedCharaIndex, BattleScene.g_knockoutConds, null, null, null, null))
                {
                    battleActor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                }
                // If no knocked-out member was found, the index is negative and the target list is
                // cleared.
                if (battleActor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(battleActor.GetActionStatus().ActionTargetPartyIndex, battleActor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    battleActor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            // -1 means no single target. Both lists hold every knocked-out own-side member.
            case SkillTarget.AllDeadAllies:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 0 : 1);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = -1;
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                break;
            // Fled members are found with g_cutOffTargetConds, picked at random on either side. No
            // marked override applies here.
            case SkillTarget.FledAlly:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 0 : 1);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = ((!ally) ? this.GetEnemyTargetIndexByRandom(BattleScene.g_cutOffTargetConds, null, null, null, null) : this.GetAllyTargetIndexByRandom(BattleScene.g_cutOffTargetConds, null, null, null, null));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetAllyTargetCandidates(BattleScene.g_cutOffTargetConds, null, null, null, null) : this.GetEnemyTargetCandidates(BattleScene.g_cutOffTargetConds, null, null, null, null));
                if (battleActor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(battleActor.GetActionStatus().ActionTargetPartyIndex, battleActor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    battleActor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            default:
            {
                // Collects the opposing slots that currently have Stealth. Each single pick below
                // first passes this list in the last slot and, if the result is negative, tries
                // again with null there.
                List<BattleCharaIndex> stealthCands = new List<BattleCharaIndex>();
                int candidateParty2 = (ally ? 1 : 0);
                int actorNum2 = this.GetActorNumByPartyIndex(candidateParty2);
                for (int k = 0; k < actorNum2; k++)
                {
                    CharacterBattleStatus battleStatus = this.GetActorByIndex(candidateParty2, k).GetBattleStatus();
                    if (battleStatus.HasStatus(StatusEffect.Stealth))
                    {
                        stealthCands.Add(new BattleCharaIndex(candidateParty2, k));
                    }
                }
                // The opposing party is stored before selection, because the single-index
                // candidate call after the switch arms reads it back.
                battleActor.GetActionStatus().ActionTargetPartyIndex = candidateParty2;
                // In the arena, mug skills pass g_mugTargetOrbConds in the second slot with the
                // first slot null. Outside the arena they use g_mugTargetConds in the first slot.
                // Avatar-side actors choose by priority and enemy actors at random, and neither
                // mug path uses resistConds.
                if (this.IsArena() && BattleUty.IsMugSkillID(skillID))
                {
                    battleActor.GetActionStatus().ActionTargetCharacterIndex = (ally ? this.GetEnemyTargetIndexByPriority(null, BattleScene.g_mugTargetOrbConds, null, null, stealthCands) : this.GetAllyTargetIndexByRandom(null, BattleScene.g_mugTargetOrbConds, null, null, stealthCands));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(null, BattleScene.g_mugTargetOrbConds, null, null, stealthCands) : this.GetAllyTargetCandidates(null, BattleScene.g_mugTargetOrbConds, null, null, stealthCands));
                    // If the pick that passes the stealth list fails, both the index and the
                    // matched list are recomputed without it, so the two stay consistent.
                    if (battleActor.GetActionStatus().ActionTargetCharacterIndex < 0)
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = (ally ? this.GetEnemyTargetIndexByPriority(null, BattleScene.g_mugTargetOrbConds, null, null, null) : this.GetAllyTargetIndexByRandom(null, BattleScene.g_mugTargetOrbConds, null, null, null));
                        battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(null, BattleScene.g_mugTargetOrbConds, null, null, null) : this.GetAllyTargetCandidates(null, BattleScene.g_mugTargetOrbConds, null, null, null));
                    }
                    // Override on the opposing side: the mark must be on a non-zero party, and the
                    // member must pass the same orb condition and stealth list as the first pick.
                    if (ally && isApplyMarking && !isConfusion && actionInfo_.markedPartyIndex != 0 && actionInfo_.markedCharaIndex >= 0 && this.IsEnemyBeableTarget(actionInfo_.markedCharaIndex, null, BattleScene.g_mugTargetOrbConds, null, null, stealthCands))
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                    }
                }
                else if (BattleUty.IsMugSkillID(skillID))
                {
                    // Outside the arena, mug skills follow the same two-step stealth retry with
                    // g_mugTargetConds in the first slot.
                    battleActor.GetActionStatus().ActionTargetCharacterIndex = (ally ? this.GetEnemyTargetIndexByPriority(BattleScene.g_mugTargetConds, null, null, null, stealthCands) : this.GetAllyTargetIndexByRandom(BattleScene.g_mugTargetConds, null, null, null, stealthCands));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_mugTargetConds, null, null, null, stealthCands) : this.GetAllyTargetCandidates(BattleScene.g_mugTargetConds, null, null, null, stealthCands));
                    if (battleActor.GetActionStatus().ActionTargetCharacterIndex < 0)
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = (ally ? this.GetEnemyTargetIndexByPriority(BattleScene.g_mugTargetConds, null, null, null, null) : this.GetAllyTargetIndexByRandom(BattleScene.g_mugTargetConds, null, null, null, null));
                        battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_mugTargetConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_mugTargetConds, null, null, null, null));
                    }
                    // The marked member must satisfy g_mugTargetConds with the stealth list, the
                    // same test as the first mug pick.
                    if (ally && isApplyMarking && !isConfusion && actionInfo_.markedPartyIndex != 0 && actionInfo_.markedCharaIndex >= 0 && this.IsEnemyBeableTarget(actionInfo_.markedCharaIndex, BattleScene.g_mugTargetConds, null, null, null, stealthCands))
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                    }
                }
                else
                {
                    // Ordinary single-opposing skills. Each branch tries up to three times: with
                    // resistConds and the stealth list, then without resistConds, then without
                    // either. Example: if attempt one returns -1 and attempt two returns 2, slot 2
                    // is kept and attempt three never runs.
                    int targetIndex;
                    if (ally)
                    {
                        // Status skills pick by weakness to an element. That element is the skill
                        // data's, except for IDs flagged by IsElementForStatusSkillID, which take
                        // it from GetSkillElementForStatus.
                        if (skillData.Type == SkillType.Status)
                        {
                            SkillElement eType = skillData.Element;
                            if (BattleUty.IsElementForStatusSkillID(skillID))
                            {
                                eType = BattleUty.GetSkillElementForStatus(skillID);
                            }
                            targetIndex = this.GetEnemyTargetIndexByWeakInAttackType(eType, BattleScene.g_aliveConds, null, null, resistConds, stealthCands, true);
                            if (targetIndex < 0)
                            {
                                targetIndex = this.GetEnemyTargetIndexByWeakInAttackType(eType, BattleScene.g_aliveConds, null, null, null, stealthCands, true);
                            }
                            if (targetIndex < 0)
                            {
                                targetIndex = this.GetEnemyTargetIndexByWeakInAttackType(eType, BattleScene.g_aliveConds, null, null, null, null, true);
                            }
                        }
                        else if (BattleUty.IsAmplifyByStatusSkillID(skillID))
                        {
                            targetIndex = this.GetEnemyTargetIndexByStatusNum(BattleScene.g_aliveConds, null, null, resistConds, stealthCands, true, false, false, false, null);
                            if (targetIndex < 0)
                            {
                                targetIndex = this.GetEnemyTargetIndexByStatusNum(BattleScene.g_aliveConds, null, null, null, stealthCands, true, false, false, false, null);
                            }
                            if (targetIndex < 0)
                            {
                                targetIndex = this.GetEnemyTargetIndexByStatusNum(BattleScene.g_aliveConds, null, null, null, null, true, false, false, false, null);
                            }
                        }
                        else if (BattleUty.IsChangeStatusDurationSkillID(skillID) && skillData.GetChargeTurns() > 0)
                        {
                            targetIndex = this.GetEnemyTargetIndexByStatusNum(BattleScene.g_aliveConds, null, null, resistConds, stealthCands, true, false, false, false, BattleScene.g_unboostableEffects);
                            if (targetIndex < 0)
                            {
                                targetIndex = this.GetEnemyTargetIndexByStatusNum(BattleScene.g_aliveConds, null, null, null, stealthCands, true, false, false, false, BattleScene.g_unboostableEffects);
                            }
                            if (targetIndex < 0)
                            {
                                targetIndex = this.GetEnemyTargetIndexByStatusNum(BattleScene.g_aliveConds, null, null, null, null, true, false, false, false, BattleScene.g_unboostableEffects);
                            }
                        }
                        else
                        {
                            // This is the default choice for avatar-side actors: the priority
                            // selector over living opposing members.
                            targetIndex = this.GetEnemyTargetIndexByPriority(BattleScene.g_aliveConds, null, null, resistConds, stealthCands);
                            if (targetIndex < 0)
                            {
                                targetIndex = this.GetEnemyTargetIndexByPriority(BattleScene.g_aliveConds, null, null, null, stealthCands);
                            }
                            if (targetIndex < 0)
                            {
                                targetIndex = this.GetEnemyTargetIndexByPriority(BattleScene.g_aliveConds, null, null, null, null);
                            }
                        }
                    }
                    else
                    {
                        targetIndex = this.GetAllyTargetIndexByRandom(BattleScene.g_aliveConds, null, null, resistConds, stealthCands);
                        if (targetIndex < 0)
                        {
                            targetIndex = this.GetAllyTargetIndexByRandom(BattleScene.g_aliveConds, null, null, null, stealthCands);
                        }
                        if (targetIndex < 0)
                        {
                            targetIndex = this.GetAllyTargetIndexByRandom(BattleScene.g_aliveConds, null, null, null, null);
                        }
                    }
                    // The matched list is always built with the stealth list and without
                    // resistConds, whichever attempt produced targetIndex.
                    battleActor.GetActionStatus().ActionTargetCharacterIndex = targetIndex;
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, stealthCands) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, stealthCands));
                    // The override is tested against living conditions and the stealth list, not
                    // resistConds.
                    if (ally && isApplyMarking && !isConfusion && actionInfo_.markedPartyIndex != 0 && actionInfo_.markedCharaIndex >= 0 && this.IsEnemyBeableTarget(actionInfo_.markedCharaIndex, BattleScene.g_aliveConds, null, null, null, stealthCands))
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                    }
                }
                // This runs after the marked override, so a valid mark is what the single target
                // list is built from.
                if (battleActor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(battleActor.GetActionStatus().ActionTargetPartyIndex, battleActor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    battleActor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            }
            // Group attack on the opposing side, with -1 as the index. Mug skills filter by the
            // orb condition in the arena or by g_mugTargetConds elsewhere, and other skills filter
            // by living members. No stealth list is applied.
            case SkillTarget.AllEnemies:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 1 : 0);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = -1;
                if (this.IsArena() && BattleUty.IsMugSkillID(skillID))
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetEnemyTargetCandidates(null, BattleScene.g_mugTargetOrbConds, null, null, null) : this.GetAllyTargetCandidates(null, BattleScene.g_mugTargetOrbConds, null, null, null));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(null, BattleScene.g_mugTargetOrbConds, null, null, null) : this.GetAllyTargetCandidates(null, BattleScene.g_mugTargetOrbConds, null, null, null));
                }
                else if (BattleUty.IsMugSkillID(skillID))
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_mugTargetConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_mugTargetConds, null, null, null, null));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_mugTargetConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_mugTargetConds, null, null, null, null));
                }
                else
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, null));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, null));
                }
                break;
            // Like the own-side Light and Dark cases, but against the opposing party and with the
            // index explicitly set to -1.
            case SkillTarget.LightEnemies:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 1 : 0);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = -1;
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_lightEssences, null, null) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_lightEssences, null, null));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_lightEssences, null, null) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_lightEssences, null, null));
                break;
            case SkillTarget.DarkEnemies:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 1 : 0);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = -1;
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_darkEssences, null, null) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_darkEssences, null, null));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_darkEssences, null, null) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, BattleScene.g_darkEssences, null, null));
                break;
            // Same job test as SameJobAllies, but run over the opposing party. A PlayerData caster
            // compares its Job with the opposing PlayerData actors.
            case SkillTarget.SameJobEnemies:
            {
                List<BattleCharaIndex> targetIndexCandidates3 = new List<BattleCharaIndex>();
                int jobParty2 = (ally ? 1 : 0);
                int actorNum3 = this.GetActorNumByPartyIndex(jobParty2);
                for (int l = 0; l < actorNum3; l++)
                {
                    IBattleActor targetActor = this.GetActorByIndex(jobParty2, l);
                    bool isTargetPlayer = targetActor is PlayerData;
                    if (!isPlayer || !isTargetPlayer || ((PlayerData)targetActor).Job != ((PlayerData)battleActor).Job)
                    {
                        targetIndexCandidates3.Add(new BattleCharaIndex(jobParty2, l));
                    }
                }
                battleActor.GetActionStatus().ActionTargetPartyIndex = jobParty2;
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates3) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates3));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates3) : this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, targetIndexCandidates3));
                break;
            }
            case SkillTarget.OneDeadEnemy:
                // Only arena collect skills use g_collectTargetOrbConds with the stealth retry.
                // Collect skills outside the arena, and every other skill, pick a knocked-out
                // opposing member without a stealth list.
                if (this.IsArena() && skillData.Type == SkillType.Collect)
                {
                    List<BattleCharaIndex> stealthCands2 = new List<BattleCharaIndex>();
                    int candidateParty3 = (ally ? 1 : 0);
                    int actorNum4 = this.GetActorNumByPartyIndex(candidateParty3);
                    for (int m = 0; m < actorNum4; m++)
                    {
                        CharacterBattleStatus battleStatus2 = this.GetActorByIndex(candidateParty3, m).GetBattleStatus();
                        if (battleStatus2.HasStatus(StatusEffect.Stealth))
                        {
                            stealthCands2.Add(new BattleCharaIndex(candidateParty3, m));
                        }
                    }
                    battleActor.GetActionStatus().ActionTargetPartyIndex = candidateParty3;
                    battleActor.GetActionStatus().ActionTargetCharacterIndex = (ally ? this.GetEnemyTargetIndexByPriority(null, BattleScene.g_collectTargetOrbConds, null, null, stealthCands2) : this.GetAllyTargetIndexByRandom(null, BattleScene.g_collectTargetOrbConds, null, null, stealthCands2));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(null, BattleScene.g_collectTargetOrbConds, null, null, stealthCands2) : this.GetAllyTargetCandidates(null, BattleScene.g_collectTargetOrbConds, null, null, stealthCands2));
                    // The fallback drops only the stealth list. The orb condition stays in the
                    // second slot.
                    if (battleActor.GetActionStatus().ActionTargetCharacterIndex < 0)
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = (ally ? this.GetEnemyTargetIndexByPriority(null, BattleScene.g_collectTargetOrbConds, null, null, null) : this.GetAllyTargetIndexByRandom(null, BattleScene.g_collectTargetOrbConds, null, null, null));
                        battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(null, BattleScene.g_collectTargetOrbConds, null, null, null) : this.GetAllyTargetCandidates(null, BattleScene.g_collectTargetOrbConds, null, null, null));
                    }
                    if (ally && isApplyMarking && !isConfusion && actionInfo_.markedPartyIndex != 0 && actionInfo_.markedCharaIndex >= 0 && this.IsEnemyBeableTarget(actionInfo_.markedCharaIndex, null, BattleScene.g_collectTargetOrbConds, null, null, stealthCands2))
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                    }
                }
                else
                {
                    battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 1 : 0);
                    // Avatar-side actors choose by priority and enemy actors at random, both among
                    // knocked-out members.
                    battleActor.GetActionStatus().ActionTargetCharacterIndex = (ally ? this.GetEnemyTargetIndexByPriority(BattleScene.g_knockoutConds, null, null, null, null) : this.GetAllyTargetIndexByRandom(BattleScene.g_knockoutConds, null, null, null, null));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                    // The marked member is tested against the knockout conditions, with no stealth
                    // list.
                    if (ally && isApplyMarking && !isConfusion && actionInfo_.markedPartyIndex != 0 && actionInfo_.markedCharaIndex >= 0 && this.IsEnemyBeableTarget(actionInfo_.markedCharaIndex, BattleScene.g_knockoutConds, null, null, null, null))
                    {
                        battleActor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                    }
                }
                if (battleActor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(battleActor.GetActionStatus().ActionTargetPartyIndex, battleActor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    battleActor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            // Group target of knocked-out opposing members with index -1. In the arena, collect
            // skills use the orb condition instead.
            case SkillTarget.AllDeadEnemies:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 1 : 0);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = -1;
                if (this.IsArena() && skillData.Type == SkillType.Collect)
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetEnemyTargetCandidates(null, BattleScene.g_collectTargetOrbConds, null, null, null) : this.GetAllyTargetCandidates(null, BattleScene.g_collectTargetOrbConds, null, null, null));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(null, BattleScene.g_collectTargetOrbConds, null, null, null) : this.GetAllyTargetCandidates(null, BattleScene.g_collectTargetOrbConds, null, null, null));
                }
                else
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                }
                break;
            // Unlike most opposing single picks, avatar-side actors choose at random here instead
            // of by priority.
            case SkillTarget.FledEnemy:
                battleActor.GetActionStatus().ActionTargetPartyIndex = (ally ? 1 : 0);
                battleActor.GetActionStatus().ActionTargetCharacterIndex = ((!ally) ? this.GetAllyTargetIndexByRandom(BattleScene.g_cutOffTargetConds, null, null, null, null) : this.GetEnemyTargetIndexByRandom(BattleScene.g_cutOffTargetConds, null, null, null, null));
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally ? this.GetEnemyTargetCandidates(BattleScene.g_cutOffTargetConds, null, null, null, null) : this.GetAllyTargetCandidates(BattleScene.g_cutOffTargetConds, null, null, null, null));
                if (battleActor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(battleActor.GetActionStatus().ActionTargetPartyIndex, battleActor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    battleActor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            // Merges living members of both parties, party 0 first. ActionTargetPartyIndex is set
            // to 0 even though the candidates span both parties.
            case SkillTarget.AllAlliesEnemies:
            {
                List<BattleCharaIndex> targetIndexCandidates4 = new List<BattleCharaIndex>();
                targetIndexCandidates4.AddRange(this.GetAllyTargetCandidates(BattleScene.g_aliveConds, null, null, null, null));
                targetIndexCandidates4.AddRange(this.GetEnemyTargetCandidates(BattleScene.g_aliveConds, null, null, null, null));
                battleActor.GetActionStatus().ActionTargetPartyIndex = 0;
                battleActor.GetActionStatus().ActionTargetCharacterIndex = -1;
                // Change-duration skills keep only members that have a temporary status matched by
                // g_unboostableEffects. Both lists are cleared and then appended to together, so
                // they end up with the same members in the same order, possibly none.
                if (BattleUty.IsChangeStatusDurationSkillID(skillID))
                {
                    battleActor.GetActionStatus().ClearActionTargetCharacterCandidates();
                    battleActor.GetActionStatus().ClearActionMatchedCharacterCandidates();
                    foreach (BattleCharaIndex charaIndex in targetIndexCandidates4)
                    {
                        IBattleActor targetActor = this.GetActorByIndex(charaIndex.partyIndex, charaIndex.charaIndex);
                        if (targetActor.GetBattleStatus().HasTemporaryStatus(null, BattleScene.g_unboostableEffects))
                        {
                            battleActor.GetActionStatus().ActionTargetCharacterCandidates.Add(charaIndex);
                            battleActor.GetActionStatus().ActionMatchedCharacterCandidates.Add(charaIndex);
                        }
                    }
                }
                else
                {
                    battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(targetIndexCandidates4);
                    battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(targetIndexCandidates4);
                }
                break;
            }
            // Knocked-out members of both parties form one group, party 0 first, with index -1 and
            // party 0 stored.
            case SkillTarget.AllDeadAlliesEnemies:
            {
                List<BattleCharaIndex> targetIndexCandidates5 = new List<BattleCharaIndex>();
                targetIndexCandidates5.AddRange(this.GetAllyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                targetIndexCandidates5.AddRange(this.GetEnemyTargetCandidates(BattleScene.g_knockoutConds, null, null, null, null));
                battleActor.GetActionStatus().ActionTargetPartyIndex = 0;
                battleActor.GetActionStatus().ActionTargetCharacterIndex = -1;
                battleActor.GetActionStatus().SetupActionTargetCharacterCandidates(targetIndexCandidates5);
                battleActor.GetActionStatus().SetupActionMatchedCharacterCandidates(targetIndexCandidates5);
                break;
            }
            }
        }
	}
}
