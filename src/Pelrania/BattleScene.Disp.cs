/*
 * Creates, refreshes each pass and tears down the battle screen's visual pieces: the background,
 * ally and enemy models with their status and damage displays, the arena orb icons, two orb
 * stockers and the target markers. Each Create method first calls its Destroy counterpart, so
 * creating again replaces objects instead of stacking them, and each Destroy nulls its field so
 * the matching Setup pass skips it. SetupDisp pushes the shared flags isDisp_, isOperate_ and
 * isForbidOperate_, plus the background's pinch ratio, into every piece and then updates it.
 * CreateBg sets battleScale_ and initialLimitSize_, which CreateParty and CreateEnemy use to place
 * actors, and CreateTargetMarker sizes itself from the counts those two store.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania
{
    public partial class BattleScene
    {
        /// <summary>
        /// Delegates to the dungeon manager singleton; this class keeps no state for the answer.
        /// </summary>
        public bool IsWithinAutoPilot()
        {
            return DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot();
        }

        public bool IsTrainingPeriod()
        {
            // Reads the named event flag directly each call, so a flag change shows up on the next
            // query without any refresh here.
            return EventFlag.Get("TrainingPeriod");
        }

        public bool IsDisableAutoBattle()
        {
            // Same pattern as the training check: a direct read of a named event flag, not cached.
            return EventFlag.Get("DisableAutoBattle");
        }

        //-----

        private void SetupDisp()
        {
            // The world object is only active while display is on and the battle is being viewed,
            // the same condition the per-piece display passes use.
            if ( objectWorld_ )
            {
                objectWorld_.SetActive( isDisp_ && IsBattleViewing() );
            }

            // The helpers shown in this file each test their object for null first, so this pass
            // does nothing for pieces that are not yet created or already destroyed.
            SetupBgDisp();
            SetupPartyDisp();
            SetupEnemyDisp();
            SetupOrbStockerDisp();
            SetupTargetMarkerDisp();
            SetupSkillWindowDisp();
            SetupMenuDisp();
            SetupLogDisp();
            SetupEyecatchDisp();
            SetupBonusActorDisp();
            SetupResultDisplayDisp();
            SetupItemDisplayDisp();
            SetupDialogWindowDisp();
        }

        private void SetupManualPopup()
        {
            // Defaults of a null ID and a zero position mean the popup is cleared whenever display
            // is off, the item display is absent, or it is not in use.
            string manual_item_id = null;
            Vector3 manual_pos = Vector3.zero;
            if ( isDisp_ && (itemDisp_ != null)
            &&   IsItemDisplayUse() )
            {
                manual_item_id = itemDisp_.GetManualItemID();
                manual_pos = itemDisp_.GetManualPos();
            }

            // The cast expects the current sequence to be a TownSeqObj; any other sequence type
            // makes it throw InvalidCastException.
            var town = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
            town.GetHomeScene().GetManualPopup().SetItemID( manual_item_id );
            town.GetHomeScene().GetManualPopup().SetPos( manual_pos );
        }

        //-----

        private void CreateBg()
        {
            // Destroying first runs the old background's PreDestroy before the field is
            // overwritten.
            DestroyBg();

            // A debug config value other than Dungeon overrides the background chosen for the dungeon.
            var bgType = DebugConfigService.GetConfig().BattleBgType;
            if ( bgType == BattleBgType.Dungeon ) {
                // The lookup is keyed by dungeonID_, so that field must be set before the
                // background is created.
                var bgInfo = BattleDataHelper.SearchBattleBgInfoByDungeonID( dungeonID_ );
                bgType = bgInfo.bgType;
            }
            bg_ = new BattleBg( bgType );
            Debug.Assert( bg_ != null );

            // When the pinch limit on X is below the one on Y, the scale follows their ratio r;
            // for example maxX 0.5 and maxY 1 give r 0.5 and 0.5/1.05 + 0.5*0.4 ≈ 0.676. As r
            // nears 1 the formula approaches 1/1.05 ≈ 0.952, which equals the fixed 0.8/0.84 of
            // the else branch, so the two branches meet.
            if ( bg_.pinchRatioMaxX < bg_.pinchRatioMaxY ) {
                float r = bg_.pinchRatioMaxX / bg_.pinchRatioMaxY;
                battleScale_ = ( r / 1.05f ) + ( 1.0f - r ) * 0.4f;
            } else
                battleScale_ = 0.8f / 0.84f;

            // The world controller is given the scroll background that this BattleBg exposes.
            WorldController.SetScrollBg( bg_.GetScrollBg() );

            // Captured once, right after the background exists; ally and enemy positions and the
            // HP bar width are all multiples of this size.
            initialLimitSize_ = GetLimitSize();
        }

        private void DestroyBg()
        {
            // A second call finds bg_ null and does nothing.
            if (bg_ != null)
            {
                bg_.PreDestroy();
                bg_ = null;
            }
        }

        private void SetupBgDisp()
        {
            if (bg_ != null)
            {
                bg_.SetDisp(isDisp_ && IsBattleViewing());
                // Background input is off while the skill window, menu, log or a dialog choice is
                // taking input, as well as when operation is disabled or forbidden.
                bg_.SetOperate(isOperate_ && !isForbidOperate_ && !IsSkillWindowOperating() && !IsMenuOperating() && !IsLogOperating() && !IsDialogSelecting());
                bg_.Update();
            }
        }

        //-----

        private void CreateParty()
        {
            // Clears displays and statuses of any previous party before reading the new one.
            DestroyParty();

            avatarNum_ = BattleMng.GetInstance().GetAllyPartyCharacterNum();
            // The count is used to index g_partyPosRatio and g_partyStatusPosRatio, so those
            // tables need an entry for each ally slot up to four.
            Debug.Assert((avatarNum_ >= 0) && (avatarNum_ <= 4));

            avatarInfoes_ = new ActorInfo[avatarNum_];
            Debug.Assert(avatarInfoes_ != null);
            for (int i=0; i!=avatarNum_; ++i)
            {
                avatarInfoes_[i] = new ActorInfo();
                Debug.Assert(avatarInfoes_[i] != null);

                IBattleActor actor = BattleMng.GetInstance().GetAllyPartyActor(i);
                // Ally actors are treated as PlayerData; an actor of another type makes this cast
                // throw.
                PlayerData pData = (PlayerData)actor;

                avatarInfoes_[i].actor = actor;

                // In auto battle no status display, damage display or model is built, so model
                // stays null and the later model checks skip that ally.
                if (!IsAutoBattle())
                {
                    avatarInfoes_[i].actor.GetStatusDisplay().CreateDisp(8);
                    avatarInfoes_[i].actor.GetStatusDisplay().SetEssenceInfo(avatarInfoes_[i].actor.GetBattleStatus().Essence);
                    if (IsArena())
                    {
                        avatarInfoes_[i].actor.GetStatusDisplay().SetupOrbInfo();
                    }
                    avatarInfoes_[i].actor.GetStatusDisplay().SetSkillDispMode(CharacterStatusDisplay.SkillDispMode.Leftward);
                    avatarInfoes_[i].actor.GetBattleDamage().CreateDisp(8);
                    avatarInfoes_[i].actor.GetBattleDamage().ClearDamage();

                    AvatarModel model = new AvatarModel(pData, null, 8);
                    Debug.Assert(model != null);
                    model.SetFaceData(pData.FaceData);
                    avatarInfoes_[i].model = model;
                }
                avatarInfoes_[i].effect = null;
                // Position is a fraction of the initial limit size; for a limit of (1000, 600) and
                // a ratio of (0.3, -0.1) the ally sits at (300, -60, 0).
                avatarInfoes_[i].pos = new Vector3(initialLimitSize_.x * g_partyPosRatio[i].x, initialLimitSize_.y * g_partyPosRatio[i].y, 0f);
                // Allies face negative X; enemies get the opposite direction.
                avatarInfoes_[i].dir = new Vector3(-1f, 0f, 0f);
                avatarInfoes_[i].statusPos = new Vector3(initialLimitSize_.x * g_partyStatusPosRatio[i].x, initialLimitSize_.y * g_partyStatusPosRatio[i].y, 0f);
                avatarInfoes_[i].itemPos = Vector3.zero;
                avatarInfoes_[i].forwardRatio = 0f;
                avatarInfoes_[i].vanishRatio = 0f;
                avatarInfoes_[i].fleeRatio = 0f;
                avatarInfoes_[i].itemRatio = 0f;
                avatarInfoes_[i].ClearStep();
                if (avatarInfoes_[i].model != null)
                {
                    // The -10 Z shift matches the one SetupPartyDisp applies each pass, so the
                    // first frame does not jump.
                    Vector3 pos = GetPseudo3DOffsetByBattleOffset(avatarInfoes_[i].pos);
                    pos.z += -10f;
                    avatarInfoes_[i].model.SetPos(pos);
                }
                // An ally that enters with zero or less HP is marked knocked out here, which makes
                // SetupModelAnim start its Down animation.
                if (avatarInfoes_[i].actor.GetBattlePower().Hp <= 0)
                {
                    avatarInfoes_[i].actor.GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
                }
            }
            // Walking from the last index down means the last model gets AddAtari(null) first,
            // before every other model is handed that last model.
            for (int i = avatarNum_ - 1; i >= 0; --i)
            {
                if (avatarInfoes_[i].model != null)
                {
                    avatarInfoes_[i].model.AddAtari((i == (avatarNum_ - 1)) ? null : avatarInfoes_[avatarNum_ - 1].model);
                    avatarInfoes_[i].model.AddItemIcon();
                    // The item icon is added to every model here because the orb methods below set
                    // its item ID and position without creating it.
                    avatarInfoes_[i].model.GetItemIcon().SetAutoTickAnim(true);
                }
            }
        }

        private void DestroyParty()
        {
            if (avatarInfoes_ != null)
            {
                // Runs from last to first, the reverse of creation, and clears the displays and
                // battle statuses held by each actor object before dropping the entry.
                for (int i=(avatarNum_-1); i>=0; --i)
                {
                    if (avatarInfoes_[i].actor.GetBattleDamage() != null)
                    {
                        avatarInfoes_[i].actor.GetBattleDamage().ClearDamage();
                        avatarInfoes_[i].actor.GetBattleDamage().DestroyDisp();
                    }
                    if (avatarInfoes_[i].actor.GetStatusDisplay() != null)
                    {
                        avatarInfoes_[i].actor.GetStatusDisplay().ResetSkillDispMode();
                        avatarInfoes_[i].actor.GetStatusDisplay().ResetSkillInfoAll();
                        avatarInfoes_[i].actor.GetStatusDisplay().ResetOrbInfo();
                        avatarInfoes_[i].actor.GetStatusDisplay().ResetEssenceInfo();
                        avatarInfoes_[i].actor.GetStatusDisplay().DestroyDisp();
                    }
                    if (avatarInfoes_[i].actor.GetBattleStatus() != null)
                    {
                        avatarInfoes_[i].actor.GetBattleStatus().ClearStatuses();
                        avatarInfoes_[i].actor.GetBattleStatus().ClearQuantityRecord();
                    }
                    if (avatarInfoes_[i].model != null)
                    {
                        avatarInfoes_[i].model.PreDestroy();
                        avatarInfoes_[i].model = null;
                    }
                    // Nulling both the entries and the array makes SetupPartyDisp and
                    // InitPartyAnim skip the party afterwards.
                    avatarInfoes_[i] = null;
                }
                avatarInfoes_ = null;
            }
        }

        private void InitPartyAnim()
        {
            // Needs CreateParty to have run; each ally gets its body animation from its alive
            // state and then, in the arena, its orb icon state.
            if (avatarInfoes_ != null) {
                for (int i=0; i<avatarNum_; ++i) {
                    SetupModelAnim(avatarInfoes_[i].model, avatarInfoes_[i].actor);
                    SetupOrbAnim(avatarInfoes_[i].model, avatarInfoes_[i].actor);
                }
            }
        }

        private void SetupPartyDisp()
        {
            if (avatarInfoes_ != null) {
                ScrollBg scroll = GetScrollBg();
                // Without a scroll background the pinch ratio stays 1, so sizes fall back to their
                // unpinched values.
                float pinchRatio = 1f;
                if (scroll != null) {
                    pinchRatio = scroll.GetPinchRatio();
                }

                float scaleRatio = battleScale_;
                // With battleScale_ ≈ 0.952 the avatar scale is AVATAR_SCALE_STD times 0.952;
                // head, body and status offsets below grow with it.
                float scale = AVATAR_SCALE_STD * scaleRatio;
                // HP bar width is 40% of the initial limit width and does not pinch; its 128
                // height and the 128 by 38 damage box scale with the pinch ratio.
                Vector2 hp_size = new Vector2(initialLimitSize_.x * 0.4f, 128 * pinchRatio);
                Vector2 damage_size = new Vector2(128, 38) * pinchRatio;
                for (int i=0; i<avatarNum_; ++i) {
                    AvatarModel avatar = avatarInfoes_[i].model as AvatarModel;
                    // Forward and flee offsets are fixed vectors scaled by per-actor ratios set
                    // elsewhere; at the initial ratio of 0 they add nothing.
                    Vector3 forward_ofs = AVATAR_FORWARD_OFS * avatarInfoes_[i].forwardRatio;
                    Vector3 flee_ofs = AVATAR_FLEE_OFS * avatarInfoes_[i].fleeRatio;
                    Vector3 base_pos = GetPseudo3DOffsetByBattleOffset(avatarInfoes_[i].pos);
                    base_pos.z += -10f;

                    Vector3 forward_pos = GetPseudo3DOffsetByBattleOffset(forward_ofs);
                    Vector3 flee_pos = GetPseudo3DOffsetByBattleOffset(flee_ofs);
                    Vector3 dir = avatarInfoes_[i].dir;
                    Vector3 head_ofs = new Vector3(0f, 200 * scale, 0f);
                    Vector3 body_ofs = new Vector3(0f, 100 * scale, 0f);

                    // The zero term adds nothing, so X is statusPos.x times battleScale_ minus 64
                    // times pinch; statusPos.x 300, scale 0.952 and pinch 1 give about 221.6.
                    float status_pos_x_pixels = avatarInfoes_[i].statusPos.x * scaleRatio + (0 * scaleRatio * pinchRatio) + -64 * pinchRatio;
                    float status_pos_y_pixels = avatarInfoes_[i].statusPos.y * scaleRatio;
                    float avatar_body_height = 200f;
                    // Without a model the body Y scale counts as 1, so the status height still
                    // assumes a 200 unit body.
                    float avatar_body_scale_y = (avatar != null) ? avatar.GetBodyScale().y : 1f;

                    // Y sits above the body top: (200 times body Y scale plus 100) times avatar
                    // scale, then minus 64 times pinch; Z -16 keeps it on a different depth from
                    // the models at -10.
                    Vector3 statusPos = new Vector3(status_pos_x_pixels, status_pos_y_pixels + (avatar_body_height * avatar_body_scale_y + 100) * scale + -64 * pinchRatio, -16f);
                    Vector3 damagePos = new Vector3(base_pos.x + (0 * scaleRatio * pinchRatio), base_pos.y + (100 * scaleRatio * pinchRatio), -16f);
                    bool disp = true;
                    BattleAliveState alive_state = avatarInfoes_[i].actor.GetBattleStatus().AliveState;
                    // Only fleeing allies are hidden; knocked out allies stay visible with their
                    // Down pose.
                    if (alive_state == BattleAliveState.Flee) {
                        disp = false;
                    }
                    bool itemDisp = (avatarInfoes_[i].itemRatio > 0f);
                    // Alpha fades with the flee ratio, so 0.25 gives 0.75.
                    float alpha = 1f - avatarInfoes_[i].fleeRatio;
                    if (avatar != null) {
                        avatar.SetDisp(isDisp_ && IsBattleViewing() && disp);
                        // Model input only waits on dialog selection, a narrower condition than
                        // the background's.
                        avatar.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogSelecting());
                        // Flee offset moves only the body position; head and body anchors follow
                        // the base and forward offsets alone.
                        avatar.SetPos(base_pos + forward_pos + flee_pos);
                        avatar.SetDir(dir);
                        avatar.SetScale(new Vector3(scale, scale, 1f));
                        avatar.SetHeadPos(base_pos + forward_pos + head_ofs);
                        avatar.SetBodyPos(base_pos + forward_pos + body_ofs);
                        avatar.GetSprite().SetVertexAlpha(alpha);
                        avatar.GetFace().SetAlpha(alpha);
                        if (avatar.GetEquipment() != null) {
                            avatar.GetEquipment().SetAlpha(alpha);
                        }
                        avatar.GetShadow().SetAlpha(alpha);
                        // The item icon shows only while itemRatio is above zero, and the same
                        // ratio is its alpha.
                        avatar.SetItemIconDisp(itemDisp);
                        if ((avatar.GetItemIcon() != null) && itemDisp) {
                            avatar.GetItemIcon().SetPos(avatarInfoes_[i].itemPos);
                            avatar.GetItemIcon().SetAlpha(avatarInfoes_[i].itemRatio);
                        }
                        avatar.Update();
                    }

                    // Status and damage displays are updated whether or not a model exists.
                    avatarInfoes_[i].actor.GetStatusDisplay().SetDisp(isDisp_ && IsBattleViewing() && disp);
                    avatarInfoes_[i].actor.GetStatusDisplay().SetDispPos(statusPos);
                    avatarInfoes_[i].actor.GetStatusDisplay().SetDispSize(hp_size);
                    avatarInfoes_[i].actor.GetStatusDisplay().SetIconScale(pinchRatio);
                    avatarInfoes_[i].actor.GetStatusDisplay().Update(avatarInfoes_[i].actor);
                    avatarInfoes_[i].actor.GetBattleDamage().SetDisp(isDisp_ && IsBattleViewing() && disp);
                    avatarInfoes_[i].actor.GetBattleDamage().SetDispPos(damagePos);
                    avatarInfoes_[i].actor.GetBattleDamage().SetDispSize(damage_size);
                    avatarInfoes_[i].actor.GetBattleDamage().Update();
                }
            }
        }

        //-----

        private void CreateEnemy()
        {
            // Same replace pattern as the party: old enemy displays and statuses are cleared
            // first.
            DestroyEnemy();

            enemyNum_ = BattleMng.GetInstance().GetEnemyPartyCharacterNum();
            Debug.Assert((enemyNum_ >= 0) && (enemyNum_ <= 4));

            Vector2[] posRatio, statusPosRatio;
            // The layout tables are picked by count: four enemies use the _4 tables, three the _3,
            // two the _2, and one or zero the base tables; with zero the array is empty and the
            // loop does not run.
            if (enemyNum_ >= 4)
            {
                posRatio = g_enemyPosRatio_4;
                statusPosRatio = g_enemyStatusPosRatio_4;
            }
            else if (enemyNum_ >= 3)
            {
                posRatio = g_enemyPosRatio_3;
                statusPosRatio = g_enemyStatusPosRatio_3;
            }
            else if (enemyNum_ >= 2)
            {
                posRatio = g_enemyPosRatio_2;
                statusPosRatio = g_enemyStatusPosRatio_2;
            }
            else
            {
                posRatio = g_enemyPosRatio;
                statusPosRatio = g_enemyStatusPosRatio;
            }

            enemyInfoes_ = new ActorInfo[enemyNum_];
            Debug.Assert(enemyInfoes_ != null);
            for (int i=0; i!=enemyNum_; ++i)
            {
                enemyInfoes_[i] = new ActorInfo();
                Debug.Assert(enemyInfoes_[i] != null);

                IBattleActor actor = BattleMng.GetInstance().GetEnemyPartyActor(i);

                enemyInfoes_[i].actor = actor;

                if (!IsAutoBattle())
                {
                    enemyInfoes_[i].actor.GetStatusDisplay().CreateDisp(8);
                    enemyInfoes_[i].actor.GetStatusDisplay().SetEssenceInfo(enemyInfoes_[i].actor.GetBattleStatus().Essence);
                    // Only arena opponents that are PlayerData get orb info and the rightward
                    // skill layout, mirroring the allies' leftward one.
                    if (IsArena() && (actor as PlayerData) != null)
                    {
                        enemyInfoes_[i].actor.GetStatusDisplay().SetupOrbInfo();
                        enemyInfoes_[i].actor.GetStatusDisplay().SetSkillDispMode(CharacterStatusDisplay.SkillDispMode.Rightward);
                    }
                    enemyInfoes_[i].actor.GetBattleDamage().CreateDisp(8);
                    enemyInfoes_[i].actor.GetBattleDamage().ClearDamage();

                    // The model kind follows the actor's runtime type; an actor that is neither
                    // EnemyData nor PlayerData gets no model.
                    if (actor as EnemyData != null)
                    {
                        EnemyModel model = new EnemyModel(actor as EnemyData, null, 8);
                        Debug.Assert(model != null);
                        enemyInfoes_[i].model = model;
                    }
                    else if (actor as PlayerData != null)
                    {
                        AvatarModel model = new AvatarModel(actor as PlayerData, null, 8);
                        Debug.Assert(model != null);
                        model.SetFaceData((actor as PlayerData).FaceData);
                        enemyInfoes_[i].model = model;
                    }
                }
                enemyInfoes_[i].effect = null;
                enemyInfoes_[i].pos = new Vector3(initialLimitSize_.x * posRatio[i].x, initialLimitSize_.y * posRatio[i].y, 0f);
                // Enemies face positive X, toward the allies.
                enemyInfoes_[i].dir = new Vector3(1f, 0f, 0f);
                enemyInfoes_[i].statusPos = new Vector3(initialLimitSize_.x * statusPosRatio[i].x, initialLimitSize_.y * statusPosRatio[i].y, 0f);
                enemyInfoes_[i].itemPos = Vector3.zero;
                enemyInfoes_[i].forwardRatio = 0f;
                enemyInfoes_[i].vanishRatio = 0f;
                enemyInfoes_[i].fleeRatio = 0f;
                enemyInfoes_[i].itemRatio = 0f;
                enemyInfoes_[i].ClearStep();
                if (enemyInfoes_[i].model != null)
                {
                    Vector3 pos = GetPseudo3DOffsetByBattleOffset(enemyInfoes_[i].pos);
                    pos.z += -10f;
                    enemyInfoes_[i].model.SetPos(pos);
                }
                // As with allies, an enemy that starts at zero or less HP is marked knocked out
                // before its animation is chosen.
                if (enemyInfoes_[i].actor.GetBattlePower().Hp <= 0)
                {
                    enemyInfoes_[i].actor.GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
                }
            }
            // Same back-to-front order as the party, so the last enemy model gets its own AddAtari
            // before the others are given it.
            for (int i = enemyNum_ - 1; i >= 0; --i)
            {
                if (enemyInfoes_[i].model != null)
                {
                    enemyInfoes_[i].model.AddAtari((i == (enemyNum_ - 1)) ? null : enemyInfoes_[enemyNum_ - 1].model);
                    enemyInfoes_[i].model.AddItemIcon();
                    enemyInfoes_[i].model.GetItemIcon().SetAutoTickAnim(true);
                }
            }
        }

        private void DestroyEnemy()
        {
            if (enemyInfoes_ != null)
            {
                // Mirrors DestroyParty in reverse order, then nulls the array so SetupEnemyDisp
                // and InitEnemyAnim skip it.
                for (int i=(enemyNum_-1); i>=0; --i)
                {
                    if (enemyInfoes_[i].actor.GetBattleDamage() != null)
                    {
                        enemyInfoes_[i].actor.GetBattleDamage().ClearDamage();
                        enemyInfoes_[i].actor.GetBattleDamage().DestroyDisp();
                    }
                    if (enemyInfoes_[i].actor.GetStatusDisplay() != null)
                    {
                        enemyInfoes_[i].actor.GetStatusDisplay().ResetSkillInfoAll();
                        enemyInfoes_[i].actor.GetStatusDisplay().ResetOrbInfo();
                        enemyInfoes_[i].actor.GetStatusDisplay().ResetEssenceInfo();
                        enemyInfoes_[i].actor.GetStatusDisplay().DestroyDisp();
                    }
                    if (enemyInfoes_[i].actor.GetBattleStatus() != null)
                    {
                        enemyInfoes_[i].actor.GetBattleStatus().ClearStatuses();
                        enemyInfoes_[i].actor.GetBattleStatus().ClearQuantityRecord();
                    }
                    if (enemyInfoes_[i].model != null)
                    {
                        enemyInfoes_[i].model.PreDestroy();
                        enemyInfoes_[i].model = null;
                    }
                    enemyInfoes_[i] = null;
                }
                enemyInfoes_ = null;
            }
        }

        private void InitEnemyAnim()
        {
            // Needs CreateEnemy to have run; animations and orb states are set from each enemy's
            // current statuses.
            if (enemyInfoes_ != null) {
                for (int i=0; i<enemyNum_; ++i) {
                    SetupModelAnim(enemyInfoes_[i].model, enemyInfoes_[i].actor);
                    SetupOrbAnim(enemyInfoes_[i].model, enemyInfoes_[i].actor);
                }
            }
        }

        /// <summary>
        /// Like the ally pass, this skips the model calls when an enemy has no model, as in auto
        /// battle.
        /// </summary>
        private void SetupEnemyDisp()
        {
            if (enemyInfoes_ != null) {
                ScrollBg scroll = GetScrollBg();
                float pinchRatio = 1f;
                if (scroll != null) {
                    pinchRatio = scroll.GetPinchRatio();
                }

                float scaleRatio = battleScale_;
                Vector2 hp_size = new Vector2(initialLimitSize_.x * 0.4f, 128 * pinchRatio);
                Vector2 damage_size = new Vector2(128, 38) * pinchRatio;
                for (int i=0; i<enemyNum_; ++i) {
                    // Monster models are drawn 1.5 times the avatar scale; with scale 0.952 that
                    // is AVATAR_SCALE_STD times about 1.43.
                    float scale = ((enemyInfoes_[i].model as EnemyModel) != null) ? (AVATAR_SCALE_STD*1.5f) : AVATAR_SCALE_STD;
                    scale *= scaleRatio;
                    Vector3 forward_ofs = ENEMY_FORWARD_OFS * enemyInfoes_[i].forwardRatio;
                    Vector3 flee_ofs = ENEMY_FLEE_OFS * enemyInfoes_[i].fleeRatio;
                    Vector3 base_pos = GetPseudo3DOffsetByBattleOffset(enemyInfoes_[i].pos);
                    base_pos.z += -10f;

                    Vector3 forward_pos = GetPseudo3DOffsetByBattleOffset(forward_ofs);
                    Vector3 flee_pos = GetPseudo3DOffsetByBattleOffset(flee_ofs);
                    Vector3 dir = enemyInfoes_[i].dir;
                    // Once an enemy starts fleeing, its facing flips so it turns away while the
                    // flee offset carries it off.
                    if (enemyInfoes_[i].fleeRatio > 0f) { dir.x = -dir.x; }
                    Vector3 head_ofs = new Vector3(0f, 200 * scale, 0f);
                    Vector3 body_ofs = new Vector3(0f, 100 * scale, 0f);
                    // Status Y has three cases: monsters sit 20 scaled units above their base,
                    // avatar opponents above their body as for allies, and enemies without a model
                    // use a fixed 300 scaled units; every case subtracts 64 times pinch.
                    Vector3 statusPos = new Vector3(enemyInfoes_[i].statusPos.x * scaleRatio + (0 * scaleRatio * pinchRatio) + -64 * pinchRatio,
                                                    ((enemyInfoes_[i].model as EnemyModel) != null) ? (enemyInfoes_[i].statusPos.y * scaleRatio + 20 * scaleRatio + -64 * pinchRatio) :
                                                    ((enemyInfoes_[i].model as AvatarModel) != null) ? (enemyInfoes_[i].statusPos.y * scaleRatio + (200 * (enemyInfoes_[i].model as AvatarModel).GetBodyScale().y + 100) * scale + -64 * pinchRatio) :
                                                    (enemyInfoes_[i].statusPos.y * scaleRatio + 300 * scale + -64 * pinchRatio),
                                                    -16f);
                    Vector3 damagePos = new Vector3(base_pos.x + (0 * scaleRatio * pinchRatio), base_pos.y + (100 * scaleRatio * pinchRatio), -16f);
                    bool disp = true;
                    // Vanished and fleeing enemies are hidden; knocked out ones stay shown.
                    switch (enemyInfoes_[i].actor.GetBattleStatus().AliveState)
                    {
                        case BattleAliveState.Vanish:
                        case BattleAliveState.Flee:
                            disp = false;
                            break;
                    }
                    bool itemDisp = (enemyInfoes_[i].itemRatio > 0f);
                    // The stronger of the vanish and flee fades wins, so vanish 0.6 and flee 0.2
                    // give alpha 0.4.
                    float alpha = 1f - Mathf.Max(enemyInfoes_[i].vanishRatio, enemyInfoes_[i].fleeRatio);
                    if (enemyInfoes_[i].model != null)
                    {
                        enemyInfoes_[i].model.SetDisp(isDisp_ && IsBattleViewing() && disp);
                        enemyInfoes_[i].model.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogSelecting());
                        enemyInfoes_[i].model.SetPos(base_pos + forward_pos + flee_pos);
                        enemyInfoes_[i].model.SetDir(dir);
                        enemyInfoes_[i].model.SetScale(new Vector3(scale, scale, 1f));
                        enemyInfoes_[i].model.SetHeadPos(base_pos + forward_pos + head_ofs);
                        enemyInfoes_[i].model.SetBodyPos(base_pos + forward_pos + body_ofs);
                        enemyInfoes_[i].model.GetSprite().SetVertexAlpha(alpha);
                        // The shadow is null-checked here because an enemy model may lack one.
                        if (enemyInfoes_[i].model.GetShadow() != null) {
                            enemyInfoes_[i].model.GetShadow().SetAlpha(alpha);
                        }
                        enemyInfoes_[i].model.SetItemIconDisp(itemDisp);
                        if ((enemyInfoes_[i].model.GetItemIcon() != null) && itemDisp)
                        {
                            enemyInfoes_[i].model.GetItemIcon().SetPos(enemyInfoes_[i].itemPos);
                            enemyInfoes_[i].model.GetItemIcon().SetAlpha(enemyInfoes_[i].itemRatio);
                        }
                        enemyInfoes_[i].model.Update();
                    }

                    enemyInfoes_[i].actor.GetStatusDisplay().SetDisp(isDisp_ && IsBattleViewing() && disp);
                    enemyInfoes_[i].actor.GetStatusDisplay().SetDispPos(statusPos);
                    enemyInfoes_[i].actor.GetStatusDisplay().SetDispSize(hp_size);
                    enemyInfoes_[i].actor.GetStatusDisplay().SetIconScale(pinchRatio);
                    enemyInfoes_[i].actor.GetStatusDisplay().Update(enemyInfoes_[i].actor);
                    enemyInfoes_[i].actor.GetBattleDamage().SetDisp(isDisp_ && IsBattleViewing() && disp);
                    enemyInfoes_[i].actor.GetBattleDamage().SetDispPos(damagePos);
                    enemyInfoes_[i].actor.GetBattleDamage().SetDispSize(damage_size);
                    enemyInfoes_[i].actor.GetBattleDamage().Update();
                }
            }
        }

        //-----

        private void SetupModelAnim(BattleModel model, IBattleActor actor)
        {
            // Either argument missing leaves the model untouched, which covers allies and enemies
            // built without models.
            if (model == null) { return; }
            if (actor == null) { return; }
            switch (actor.GetBattleStatus().AliveState)
            {
                // Any state other than Knockout or Vanish falls here, including Flee.
                case BattleAliveState.Alive:
                case BattleAliveState.Flee:
                default:
                {
                    if ( model as AvatarModel != null ) {
                        model.StartAnim(BattleModel.AnimType.BattleWait);
                        // Random.Range with ints excludes the maximum, so each idle loop starts 0
                        // to 59 ticks in and the models do not move in step.
                        model.GetSprite().TickAnim(UnityEngine.Random.Range(0, 60), false);
                    } else if ( model as EnemyModel != null ) {
                        model.StartAnim(BattleModel.AnimType.Wait);
                        model.GetSprite().TickAnim(UnityEngine.Random.Range(0, 60), false);
                    }
                }
                break;
                case BattleAliveState.Knockout:
                case BattleAliveState.Vanish:
                {
                    if ( model as AvatarModel != null ) {
                        model.StartAnim(BattleModel.AnimType.Down);
                        // Downed models are advanced a fixed 60 ticks instead of a random amount,
                        // so all of them show the same point of the Down animation.
                        model.GetSprite().TickAnim(60, false);
                    } else if ( model as EnemyModel != null ) {
                        model.StartAnim(BattleModel.AnimType.Down);
                        model.GetSprite().TickAnim(60, false);
                    }
                }
                break;
            }
        }

        private void SetupOrbAnim(BattleModel model, IBattleActor actor)
        {
            // Orb icons exist only in the arena; outside it this and the two helpers return at
            // once.
            if (!IsArena()) { return; }
            if (model == null) { return; }
            if (actor == null) { return; }
            // Position and visibility are set first, then the icon image, both from the same orb
            // state.
            SetupOrbAnimPos(actor, actor.GetBattleStatus().OrbState);
            SetupOrbAnimNo(model, actor.GetBattleStatus().OrbState);
        }

        private void SetupOrbAnimPos(IBattleActor actor, BattleOrbState orbState)
        {
            if (!IsArena()) { return; }
            if (actor == null) { return; }
            int actor_index;
            int orb_index;
            // The lookup returns the actor's slot and orb index through out parameters; a null
            // result leaves the info unchanged.
            ActorInfo info = GetActorInfoByActor(actor, out actor_index, out orb_index);
            switch (orbState)
            {
                case BattleOrbState.Alive:
                case BattleOrbState.Vanish:
                default:
                {
                    // Alive, Vanish and any other state place the icon but set itemRatio 0, so the
                    // display pass hides it.
                    if (info != null)
                    {
                        info.itemPos = GetEffectPosByIndex(actor_index, orb_index);
                        info.itemRatio = 0f;
                    }
                }
                break;
                case BattleOrbState.Knockout:
                case BattleOrbState.Weakness:
                case BattleOrbState.SeriousWeakness:
                {
                    // Knockout and both weakness states set itemRatio 1, so the icon shows fully
                    // opaque at its effect position.
                    if (info != null)
                    {
                        info.itemPos = GetEffectPosByIndex(actor_index, orb_index);
                        info.itemRatio = 1f;
                    }
                }
                break;
            }
        }

        private void SetupOrbAnimNo(BattleModel model, BattleOrbState orbState)
        {
            if (!IsArena()) { return; }
            if (model == null) { return; }
            switch (orbState)
            {
                case BattleOrbState.Alive:
                case BattleOrbState.Vanish:
                default:
                {
                    // The ID is "orb_" followed by the enum member name from ToString, giving
                    // orb_Orb_Alive; the Knockout branch builds its ID the same way.
                    model.GetItemIcon().SetItemID("orb_" + BattleModel.AnimType.Orb_Alive.ToString());
                }
                break;
                case BattleOrbState.Knockout:
                case BattleOrbState.Weakness:
                case BattleOrbState.SeriousWeakness:
                {
                    model.GetItemIcon().SetItemID("orb_" + BattleModel.AnimType.Orb_Knockout.ToString());
                }
                break;
            }
        }

        /// <summary>
        /// Changes only the icon image to the collected one; visibility still comes from itemRatio.
        /// </summary>
        private void SetupOrbAnimNoToCollected(BattleModel model)
        {
            if (!IsArena()) { return; }
            if (model == null) { return; }
            model.GetItemIcon().SetItemID("orb_" + BattleModel.AnimType.Orb_Collected.ToString());
        }

        //-----

        private void CreateOrbStocker()
        {
            // Builds two stockers: index 0 from the player's acquired orbs and index 1 from the
            // enemy's, with the second given the first at construction.
            DestroyOrbStocker();

            orbStockers_ = new List<BattleOrbStocker>();
            Debug.Assert(orbStockers_ != null);
            for (int j=0; j<2; ++j)
            {
                var stocker = new BattleOrbStocker((j == 0) ? null : orbStockers_[0]);
                Debug.Assert(stocker != null);
                // The count comes from BattleAcquisitionData, not from this scene.
                int num = (j == 0) ? BattleAcquisitionData.Acquisition.Orb : BattleAcquisitionData.EnemyAcquisition.Orb;
                stocker.SetAcquiredOrbNum(num);
                for (int i=0; i<num; ++i)
                {
                    // Orbs past the stocker's own count are skipped; 5 acquired with 3 orbs
                    // animates only indexes 0 to 2.
                    if (i >= stocker.GetOrbNum()) { break; }
                    stocker.GetOrb(i).StartAnim(BattleModel.AnimType.OrbFrame_Acquired);
                }
                if (j == 0)
                {
                    // Only the player's stocker uses reversed order.
                    stocker.SetReverseOrder(true);
                }
                orbStockers_.Add(stocker);
            }
        }

        private void DestroyOrbStocker()
        {
            if (orbStockers_ != null)
            {
                // Removes from the front until empty, calling PreDestroy on each non-null stocker
                // first.
                while (orbStockers_.Count > 0)
                {
                    if (orbStockers_[0] != null)
                    {
                        orbStockers_[0].PreDestroy();
                        orbStockers_[0] = null;
                    }
                    orbStockers_.RemoveAt(0);
                }
                Debug.Assert(orbStockers_.Count <= 0);
                orbStockers_ = null;
            }
        }

        private void SetupOrbStockerDisp()
        {
            if (orbStockers_ != null)
            {
                int stockerNum = orbStockers_.Count;
                bool disp = isDisp_ && IsBattleViewing();
                for (int i=0; i<stockerNum; ++i)
                {
                    orbStockers_[i].SetDisp(disp);
                    // Position and size are recomputed only while shown; Update runs on every
                    // stocker either way.
                    if (disp)
                    {
                        orbStockers_[i].SetPos(GetOrbStockerSuitableDispPos(i));
                        orbStockers_[i].SetSize(GetOrbStockerSuitableDispSize(i));
                    }
                    orbStockers_[i].Update();
                }
            }
        }

        private Vector3 GetOrbStockerSuitableDispPos(int index)
        {
            // Every margin here is 8 units divided by the resolution ratio and multiplied by the
            // DPI ratio.
            Vector2 size = GetOrbStockerSuitableDispSize(index);
            Vector3 result;
            Vector2 resolution = GameConst.GetResolution();
            float resolution_ratio = GameConst.GetResolutionRatio();
            float dpi_ratio = GameConst.GetDpiRatio();
            // Index 0 sits against the right edge just above the menu's AI button; any other index
            // sits against the left edge under the navigation bar.
            if (index == 0)
            {
                Vector3 menu_pos = Vector3.zero;
                Vector2 menu_size = Vector2.zero;
                // Without a menu the button position and size stay zero, so the stocker stacks
                // above the origin.
                if (menu_ != null)
                {
                    menu_pos = menu_.GetButtonSuitableDispPos(BattleMenu.BTN_ID.AI);
                    menu_size = menu_.GetButtonSuitableDispSize(BattleMenu.BTN_ID.AI);
                }
                
                // For resolution X 1920, ratio 1.5, DPI ratio 1 and stocker width 100: 640 - 5.33
                // - 50 ≈ 584.7.
                result.x = (resolution.x * 0.5f) / resolution_ratio + (-(8 / resolution_ratio) * dpi_ratio) + (size.x * -0.5f);
                result.y = menu_pos.y + (menu_size.y * 0.5f) + ((8 / resolution_ratio) * dpi_ratio) + (size.y * 0.5f);
            }
            else
            {
                Vector2 bar_size = HomeNaviBar.GetSuitableDispSize();
                result.x = (resolution.x * -0.5f) / resolution_ratio + ((8 / resolution_ratio) * dpi_ratio) + (size.x * 0.5f);
                // Y starts at the top edge and moves down by the bar height, the margin and half
                // the stocker height.
                result.y = (resolution.y * 0.5f) / resolution_ratio - (bar_size.y + ((8 / resolution_ratio) * dpi_ratio) + (size.y * 0.5f));
            }
            // All three fields of result are assigned on each path, which C# requires before the
            // struct can be returned.
            result.z = -15.25f;
            return result;
        }

        private Vector2 GetOrbStockerSuitableDispSize(int index)
        {
            Vector2 result = Vector2.zero;
            // Out-of-range indexes, or a call before the stockers exist, yield a zero size.
            if ((orbStockers_ != null) && (index >= 0) && (index < orbStockers_.Count))
            {
                result = orbStockers_[index].GetSuitableDispSize();
            }
            return result;
        }

        //-----

        private void CreateTargetMarker()
        {
            // Depends on avatarNum_ and enemyNum_, so CreateParty and CreateEnemy must have run
            // first.
            DestroyTargetMarker();
            targetMarkers_ = new List<BattleTargetMarker>();
            Debug.Assert(targetMarkers_ != null);
            // One marker per slot of the larger side; 3 allies and 4 enemies give 4 markers.
            int num = Mathf.Max(avatarNum_, enemyNum_);
            for (int i=0; i<num; ++i)
            {
                var marker = new BattleTargetMarker();
                Debug.Assert(marker != null);
                targetMarkers_.Add(marker);
            }
        }

        private void DestroyTargetMarker()
        {
            if (targetMarkers_ != null)
            {
                // Same front-removal teardown as the orb stockers, ending with the list nulled.
                while (targetMarkers_.Count > 0)
                {
                    if (targetMarkers_[0] != null)
                    {
                        targetMarkers_[0].PreDestroy();
                        targetMarkers_[0] = null;
                    }
                    targetMarkers_.RemoveAt(0);
                }
                Debug.Assert(targetMarkers_.Count <= 0);
                targetMarkers_ = null;
            }
        }
    }
}
