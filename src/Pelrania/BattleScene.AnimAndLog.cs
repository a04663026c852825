/*
 * Builds and stores targets for an actor's action, plays battle presentation, and writes
 * battle-log records for the battle scene. A single chosen target is written into an actor's
 * action status, and a confused actor's skill target kind is swapped to the other side. Every
 * sound, effect and model-animation helper checks IsAutoBattle first, so auto battles skip
 * presentation and the query helpers report neutral answers. The log half turns each battle event
 * into a TimelineData record: a dispatcher sends PlayerData actors to an ally-or-opponent writer
 * and all other actors to an enemy writer. Each writer returns early while log_ is null; otherwise
 * it fills a record taken from log_ and passes it to RegisterLog.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Pelrania
{
	/// <summary>
	///   戦闘シーンの進行
	/// </summary>
	public partial class BattleScene {

		///////////////////////////////////////////////////////////////////////
		#region ターゲットの絞り込み処理
		/// <summary>
		///   	単体ターゲットを絞り込んでIBattleActorに格納
		/// </summary>
		/// <param name="ally">自陣営か</param>
		/// <param name="index">インデックス</param>
		/// <param name="targetChara">ターゲット</param>
		/// <param name="matchedCharaCandidates">マッチ相手</param>
		private void SetupActionStatusTargetForOneTarget(bool ally, int index, BattleCharaIndex targetChara, List<BattleCharaIndex> matchedCharaCandidates = null)
		{
			// The actor is looked up before targetChara is checked for null, so index must be
			// valid for avatarInfoes_ (ally true) or enemyInfoes_ (ally false) even when there is
			// no target to store.
			IBattleActor actor = null;
			if (ally) {
				actor = avatarInfoes_[index].actor;
			} else {
				actor = enemyInfoes_[index].actor;
			}

			// A null target leaves the actor's action status untouched: the target indices,
			// matched candidates and target candidates all keep their earlier values.
			if (targetChara == null) {
				return;
			}
			
			// The party and character indices must be written first, because the candidate setup
			// below reads them back from the action status rather than from targetChara.
			actor.GetActionStatus().ActionTargetPartyIndex = targetChara.partyIndex;
			actor.GetActionStatus().ActionTargetCharacterIndex = targetChara.charaIndex;
			// matchedCharaCandidates defaults to null and is passed through as given; how a null
			// list is handled is decided inside the action status.
			actor.GetActionStatus().SetupActionMatchedCharacterCandidates(matchedCharaCandidates);
			// A non-negative character index builds target candidates from the stored
			// party/character pair; a negative index, for example -1, clears the candidate list
			// instead, so candidates from an earlier action are not carried over.
			if (actor.GetActionStatus().ActionTargetCharacterIndex >= 0) {
				actor.GetActionStatus().SetupActionTargetCharacterCandidates(
					actor.GetActionStatus().ActionTargetPartyIndex,
					actor.GetActionStatus().ActionTargetCharacterIndex
				);
			} else {
				actor.GetActionStatus().ClearActionTargetCharacterCandidates();
			}
		}

		/// <summary>
		///   混乱用ターゲット対象の変更
		/// </summary>
		private SkillTarget GetConfusionTarget(SkillTarget skillTarget, string skillID)
		{
			// Maps a target kind to the opposite side for a confused actor. The default label sits
			// in the middle of the switch, but C# matches by case value, so default only catches
			// kinds not listed anywhere in it. For example, OneEnemy is not listed, so it becomes
			// OneAlly.
			switch (skillTarget) {
			// Self and the kinds that already cover both sides are returned unchanged.
			case SkillTarget.Self:
			case SkillTarget.AllAlliesEnemies:
			case SkillTarget.AllDeadAlliesEnemies:
				break;
			// A single-ally skill is turned on an enemy. A revive skill, as judged by
			// BattleUty.IsReviveSkillID on skillID, aims at a dead enemy instead of a living one.
			case SkillTarget.OneAlly:
				if (BattleUty.IsReviveSkillID(skillID)) {
					skillTarget = SkillTarget.OneDeadEnemy;
				} else {
					skillTarget = SkillTarget.OneEnemy;
				}
				break;
			// Group ally kinds map one-to-one to the matching enemy kind, for example LightAllies
			// becomes LightEnemies and SameJobAllies becomes SameJobEnemies.
			case SkillTarget.AllAllies:
				skillTarget = SkillTarget.AllEnemies;
				break;
			case SkillTarget.LightAllies:
				skillTarget = SkillTarget.LightEnemies;
				break;
			case SkillTarget.DarkAllies:
				skillTarget = SkillTarget.DarkEnemies;
				break;
			case SkillTarget.SameJobAllies:
				skillTarget = SkillTarget.SameJobEnemies;
				break;
			case SkillTarget.FledAlly:
				skillTarget = SkillTarget.FledEnemy;
				break;
			case SkillTarget.OneDeadAlly:
				skillTarget = SkillTarget.OneDeadEnemy;
				break;
			case SkillTarget.AllDeadAllies:
				skillTarget = SkillTarget.AllDeadEnemies;
				break;
			default:
				skillTarget = SkillTarget.OneAlly;
				break;
				
			// 敵と味方が逆になる
			case SkillTarget.AllEnemies:
				skillTarget = SkillTarget.AllAllies;
				break;
			case SkillTarget.LightEnemies:
				skillTarget = SkillTarget.LightAllies;
				break;
			case SkillTarget.DarkEnemies:
				skillTarget = SkillTarget.DarkAllies;
				break;
			case SkillTarget.SameJobEnemies:
				skillTarget = SkillTarget.SameJobAllies;
				break;
			case SkillTarget.FledEnemy:
				skillTarget = SkillTarget.FledAlly;
				break;
			// Dead-enemy kinds fall through with no change, so OneDeadEnemy and AllDeadEnemies are
			// returned as passed in.
			case SkillTarget.OneDeadEnemy:
			case SkillTarget.AllDeadEnemies:
				break;
			}
			// Worked examples: OneAlly with a non-revive skill returns OneEnemy, OneAlly with a
			// revive skill returns OneDeadEnemy, AllEnemies returns AllAllies, and OneEnemy
			// reaches default and returns OneAlly.
			return skillTarget;
		}

		#endregion
		///////////////////////////////////////////////////////////////////////
		#region 演出(音、エフェクト)
		/// <summary>
		///   	SEを再生
		/// </summary>
		private void PlaySound(string seName, bool isPlaySolo = false)
		{
			if (IsAutoBattle()) {
				// オート戦なら再生しない
				return;
			}
			
			// isPlaySolo selects SoundManager.PlaySolo instead of SoundManager.Play; callers that
			// omit the argument get the plain Play call.
			if (isPlaySolo) {
				SoundManager.PlaySolo(seName);
			} else {
				SoundManager.Play(seName);
			}
		}

		/// <summary>
		///   	エフェクトを再生
		/// </summary>
		/// <returns>エフェクト</returns>
		/// <param name="effectID">エフェクト識別子</param>
		/// <param name="pos">位置</param>
		/// <param name="rot">角度</param>
		/// <param name="scale">拡大率</param>
		private Effect PlayEffect(EffectID effectID, Vector3 pos, Vector3 rot, Vector3 scale)
		{
			// In auto battle no effect is created and null is returned, so a caller must
			// null-check the Effect before using it.
			if (IsAutoBattle()) {
				// オート戦なら再生しない
				return null;
			}

			// Position, rotation and scale are passed straight to EffectManager.Play, and its
			// Effect is returned to the caller as is.
			return EffectManager.Play(effectID, pos, rot, scale);
		}

		/// <summary>
		///   	味方のアニメーションを再生
		/// </summary>
		private void StartAllyAnim(int index, BattleModel.AnimType animType)
		{
			if (IsAutoBattle()) {
				// オート戦なら再生しない
				return;
			}

			// A slot may have no model; the call is then skipped rather than failing, but index
			// must still lie inside avatarInfoes_.
			if (avatarInfoes_[index].model != null) {
				avatarInfoes_[index].model.StartAnim(animType);
			}
		}

		/// <summary>
		///   	敵のアニメーションを再生
		/// </summary>
		private void StartEnemyAnim(int index, BattleModel.AnimType animType)
		{
			if (IsAutoBattle()) {
				// オート戦なら再生しない
				return;
			}

			// Same missing-model guard as StartAllyAnim, indexing enemyInfoes_ instead.
			if (enemyInfoes_[index].model != null) {
				enemyInfoes_[index].model.StartAnim(animType);
			}
		}

		/// <summary>
		///   	指定モデルのアニメーションを再生
		/// </summary>
		private void StartModelAnim(int partyIndex, int charaIndex, BattleModel.AnimType animType)
		{
			if (IsAutoBattle()) {
				// オート戦なら再生しない
				return;
			}

			// Only PARTY_AVATAR selects the ally array; any other party value is treated as an
			// index into the enemy array.
			if (partyIndex == BattleDefine.PARTY_AVATAR) {
				StartAllyAnim(charaIndex, animType);
			} else {
				StartEnemyAnim(charaIndex, animType);
			}
		}
		/// <summary>
		///   	行動主のモデルアニメーションを再生
		/// </summary>
		private void StartActorAnim(BattleModel.AnimType animType)
		{
			// Reads the acting character from actionInfo_, so actionInfo_ must already describe
			// the current action when this is called.
			StartModelAnim(actionInfo_.partyIndex, actionInfo_.charaIndex, animType);
		}

		/// <summary>
		///   	対象のモデルアニメーションを再生
		/// </summary>
		private void StartTargetAnim(BattleModel.AnimType animType)
		{
			// Same as StartActorAnim but for the target pair in actionInfo_; a target party other
			// than PARTY_AVATAR plays on the enemy side.
			StartModelAnim(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, animType);
		}

		/// <summary>
		///   	味方のアニメーションがループ指定か
		/// </summary>
		private bool IsAllyAnimLoop(int index)
		{
			// Returning false in auto battle and for a missing model matches StartAllyAnim, which
			// plays nothing in those cases, so no loop is reported for an animation that never
			// started.
			if (IsAutoBattle()) {
				// オート戦ならループではない
				return false;
			}

			if (avatarInfoes_[index].model != null) {
				return avatarInfoes_[index].model.IsAnimLoop();
			}
			return false;
		}

		/// <summary>
		///   	敵のアニメーションがループ指定か
		/// </summary>
		private bool IsEnemyAnimLoop(int index)
		{
			// Enemy counterpart of IsAllyAnimLoop, with the same false answers for auto battle and
			// for a slot without a model.
			if (IsAutoBattle()) {
				// オート戦ならループではない
				return false;
			}

			if (enemyInfoes_[index].model != null) {
				return enemyInfoes_[index].model.IsAnimLoop();
			}
			return false;
		}

		/// <summary>
		///   	指定モデルのアニメーションがループ指定か
		/// </summary>
		private bool IsModelAnimLoop(int partyIndex, int charaIndex)
		{
			if (IsAutoBattle()) {
				// オート戦ならループではない
				return false;
			}

			// Party routing mirrors StartModelAnim: PARTY_AVATAR reads the ally slot, and any
			// other value reads the enemy slot.
			if (partyIndex == BattleDefine.PARTY_AVATAR) {
				return IsAllyAnimLoop(charaIndex);
			} else {
				return IsEnemyAnimLoop(charaIndex);
			}
		}

		/// <summary>
		///   	味方のアニメーションが再生終了までいっているか
		/// </summary>
		private bool IsAllyAnimEnd(int index)
		{
			// An animation that was never played counts as finished: auto battle and a missing
			// model both return true, so a caller polling this is not held up by an animation that
			// was skipped.
			if (IsAutoBattle()) {
				// オート戦なら即終了扱い
				return true;
			}

			if (avatarInfoes_[index].model != null) {
				return avatarInfoes_[index].model.IsAnimEnd();
			}
			return true;
		}

		/// <summary>
		///   	敵のアニメーションが再生終了までいっているか
		/// </summary>
		private bool IsEnemyAnimEnd(int index)
		{
			// Enemy counterpart of IsAllyAnimEnd; auto battle and a missing model also count as
			// finished here.
			if (IsAutoBattle()) {
				// オート戦なら即終了扱い
				return true;
			}

			if (enemyInfoes_[index].model != null) {
				return enemyInfoes_[index].model.IsAnimEnd();
			}
			return true;
		}

		/// <summary>
		///   	指定モデルのアニメーションが再生終了までいっているか
		/// </summary>
		private bool IsModelAnimEnd(int partyIndex, int charaIndex)
		{
			if (IsAutoBattle()) {
				// オート戦なら即終了扱い
				return true;
			}

			// Routes like IsModelAnimLoop; because the auto-battle and missing-model paths return
			// true, only a real model that is still playing makes this false.
			if (partyIndex == BattleDefine.PARTY_AVATAR) {
				return IsAllyAnimEnd(charaIndex);
			} else {
				return IsEnemyAnimEnd(charaIndex);
			}
		}
		#endregion
		///////////////////////////////////////////////////////////////////////
		#region ログ処理
		/// <summary>
		///   	上乗せステータスログをセットアップ
		/// </summary>
		private void SetupBonusStatusLog(StatusEffect statusID, System.Object statusParam = null)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			// The log writers share one pattern: take a TimelineData from log_, stamp the player
			// ID, event type and UTC time, fill Params from slot 0, set ParamNum to the count of
			// filled slots, and pass the record to RegisterLog.
			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = TimelineEventType.BonusStatus;
			logItem.Date = DateTime.UtcNow;
			// ParamNum starts at 1 for the status name and becomes 2 only when statusParam is
			// given, so Params[1] is written only in that case; statusID is logged by its enum
			// name through ToString.
			logItem.ParamNum = 1;
			logItem.Params[0].ParamType = TimelineParamType.StatusName;
			logItem.Params[0].Value = statusID.ToString();
			if (statusParam != null) {
				logItem.ParamNum++;
				logItem.Params[1].ParamType = TimelineParamType.StatusParameter;
				logItem.Params[1].Value = statusParam.ToString();
			}
			// This writer and SetupMeetEnemyLog pass true to RegisterLog, while every
			// per-character event writer below passes false.
			RegisterLog(true);
		}

		/// <summary>
		///   	敵遭遇ログをセットアップ
		/// </summary>
		private void SetupMeetEnemyLog()
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			// Counts the enemies per actor ID across the first enemyNum_ slots of the enemy party.
			Dictionary<string, int> encountList = new Dictionary<string, int>();
			for (int i = 0; i < enemyNum_; i++) {
				IBattleActor actor = GetActorByIndex(BattleDefine.PARTY_ENEMY, i);
				// Only EnemyData actors are counted; any other actor in the enemy party is skipped
				// and gets no encounter entry.
				if (actor is EnemyData == false) {
					// NPCキャラならスルー
					continue;
				}
				string encountKey = actor.GetActorID();
				// A repeated ID bumps the existing count, so slots holding A, A and B give the
				// counts A = 2 and B = 1.
				if (encountList.ContainsKey(encountKey)) {
					encountList[encountKey]++;
				} else {
					encountList.Add(encountKey, 1);
				}
			}
			// One entry is logged per distinct enemy ID, not per enemy, and an enemyNum_ of 0 or a
			// party with no EnemyData logs nothing. Dictionary enumeration order is not defined,
			// so entries need not follow slot order.
			foreach (KeyValuePair<string,int> encount in encountList) {
				String encountType = encount.Key;
				int encountNum = encount.Value;
				
				TimelineData logItem = log_.GetLogTimelineData();
				logItem.PlayerID = GameSave.PlayerID;
				// A count of 2 or more selects MeetEnemyMulti, otherwise MeetEnemy; in the example
				// above A logs as MeetEnemyMulti with Num 2 and B as MeetEnemy with Num 1.
				logItem.EventType = encountNum >= 2 ? TimelineEventType.MeetEnemyMulti : TimelineEventType.MeetEnemy;
				logItem.Date = DateTime.UtcNow;
				logItem.ParamNum = 2;
				logItem.Params[0].ParamType = TimelineParamType.EnemyName;
				logItem.Params[0].Value = encountType;
				logItem.Params[1].ParamType = TimelineParamType.Num;
				logItem.Params[1].Value = encountNum.ToString();
				RegisterLog(true);
			}
		}

		/// <summary>
		///   	ターン開始ログをセットアップ
		/// </summary>
		private void SetupStartTurnLog()
		{
		}

		/// <summary>
		///   	スキル発動をセットアップ
		/// </summary>
		private void SetupUseSkillLog(int partyIndex, int charaIndex, string skillID)
		{
			// Dispatch is by actor type, not party: a PlayerData actor goes to the ally writer,
			// and any other actor, including a null one that fails the is test, goes to the enemy
			// writer. The actor lookup runs even when log_ is null.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyUseSkillLog(partyIndex, charaIndex, skillID);
			} else {
				// 敵スキル
				SetupEnemyUseSkillLog(partyIndex, charaIndex, skillID);
			}
		}

		/// <summary>
		///   	スキル発動をセットアップ
		/// </summary>
		private void SetupAllyUseSkillLog(int partyIndex, int charaIndex, string skillID)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			// The skill is resolved through BattleUty.GetSkillData, and the resolved ID, not the
			// skillID argument itself, is what the record stores.
			SkillData skillData = BattleUty.GetSkillData(skillID);

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			// PARTY_AVATAR logs the PlayerData as the ally; a PlayerData in any other party is
			// logged as the opponent, and the name and ID param types switch to the Opponent kinds
			// to match.
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllyUseSkill : TimelineEventType.OpponentUseSkill;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.SkillName;
			logItem.Params[0].Value = skillData.ID;
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			// Slots are fixed: 0 holds the skill, 1 the display name and 2 the actor ID, which is
			// why ParamNum is 3.
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[2].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			RegisterLog(false);
		}

		/// <summary>
		///   	敵のスキル発動をセットアップ
		/// </summary>
		private void SetupEnemyUseSkillLog(int partyIndex, int charaIndex, string skillID)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			SkillData skillData = BattleUty.GetSkillData(skillID);

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = TimelineEventType.EnemyUseSkill;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.SkillName;
			logItem.Params[0].Value = skillData.ID;
			logItem.Params[1].ParamType = TimelineParamType.EnemyName;
			// Enemy records store the actor ID in the EnemyName slot and the slot index as
			// EnemyIndex, so two enemies that share an ID can still be told apart by index.
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[2].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[2].Value = charaIndex.ToString();
			RegisterLog(false);
		}

		/// <summary>
		///   	行動無しをセットアップ
		/// </summary>
		private void SetupInvalidSkillLog(int partyIndex, int charaIndex)
		{
			// Same PlayerData dispatch as SetupUseSkillLog, for an actor whose turn ends with no
			// action.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyInvalidSkillLog(partyIndex, charaIndex);
			} else {
				// 敵スキル
				SetupEnemyInvalidSkillLog(partyIndex, charaIndex);
			}
		}

		/// <summary>
		///   	行動無しをセットアップ
		/// </summary>
		private void SetupAllyInvalidSkillLog(int partyIndex, int charaIndex)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllyInvalidSkill : TimelineEventType.OpponentInvalidSkill;
			logItem.Date = DateTime.UtcNow;
			// Only two params, the name and the ID, because there is no skill to record.
			logItem.ParamNum = 2;
			logItem.Params[0].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			RegisterLog(false);
		}

		/// <summary>
		///   	行動無しをセットアップ
		/// </summary>
		private void SetupEnemyInvalidSkillLog(int partyIndex, int charaIndex)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = TimelineEventType.EnemyInvalidSkill;
			logItem.Date = DateTime.UtcNow;
			// Enemy variant: the actor ID and the slot index, with no skill.
			logItem.ParamNum = 2;
			logItem.Params[0].ParamType = TimelineParamType.EnemyName;
			logItem.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[1].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[1].Value = charaIndex.ToString();
			RegisterLog(false);
		}

		/// <summary>
		///   	ダメージをセットアップ
		/// </summary>
		private void SetupDamageLog(int partyIndex, int charaIndex, int damage)
		{
			// Same PlayerData dispatch as the other events; damage is forwarded unchanged.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyDamageLog(partyIndex, charaIndex, damage);
			} else {
				// 敵スキル
				SetupEnemyDamageLog(partyIndex, charaIndex, damage);
			}
		}

		/// <summary>
		///   	ダメージをセットアップ
		/// </summary>
		private void SetupAllyDamageLog(int partyIndex, int charaIndex, int damage)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllyDamage : TimelineEventType.OpponentDamage;
			logItem.Date =  DateTime.UtcNow;
			// damage is written as a decimal string in slot 0, ahead of the name and ID; the value
			// is logged as given, so zero or negative amounts pass through unchanged.
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.Damage;
			logItem.Params[0].Value = damage.ToString();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[2].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			RegisterLog(false);
		}

		/// <summary>
		///   	ダメージをセットアップ
		/// </summary>
		private void SetupEnemyDamageLog(int partyIndex, int charaIndex, int damage)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			// The enemy damage record keeps the same amount-first order, with the actor ID and
			// slot index in slots 1 and 2.
			logItem.EventType = TimelineEventType.EnemyDamage;
			logItem.Date =  DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.Damage;
			logItem.Params[0].Value = damage.ToString();
			logItem.Params[1].ParamType = TimelineParamType.EnemyName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[2].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[2].Value = charaIndex.ToString();
			RegisterLog(false);
		}

		/// <summary>
		///   	MISSをセットアップ
		/// </summary>
		private void SetupMissLog(int partyIndex, int charaIndex)
		{
			// Miss dispatch, by the same PlayerData test as the other events.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyMissLog(partyIndex, charaIndex);
			} else {
				// 敵スキル
				SetupEnemyMissLog(partyIndex, charaIndex);
			}
		}

		/// <summary>
		///   	MISSをセットアップ
		/// </summary>
		private void SetupAllyMissLog(int partyIndex, int charaIndex)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllyMiss : TimelineEventType.OpponentMiss;
			logItem.Date =  DateTime.UtcNow;
			// A miss record carries only who missed: the name and ID for a player actor.
			logItem.ParamNum = 2;
			logItem.Params[0].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			RegisterLog(false);
		}

		/// <summary>
		///   	MISSをセットアップ
		/// </summary>
		private void SetupEnemyMissLog(int partyIndex, int charaIndex)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = TimelineEventType.EnemyMiss;
			logItem.Date =  DateTime.UtcNow;
			// An enemy miss holds the actor ID and slot index, the same two slots as an enemy
			// no-action record.
			logItem.ParamNum = 2;
			logItem.Params[0].ParamType = TimelineParamType.EnemyName;
			logItem.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[1].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[1].Value = charaIndex.ToString();
			RegisterLog(false);
		}

		/// <summary>
		///   	回復をセットアップ
		/// </summary>
		private void SetupHealLog(int partyIndex, int charaIndex, int heal)
		{
			// Heal dispatch; heal is forwarded unchanged to either writer.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyHealLog(partyIndex, charaIndex, heal);
			} else {
				// 敵スキル
				SetupEnemyHealLog(partyIndex, charaIndex, heal);
			}
		}

		/// <summary>
		///   	回復をセットアップ
		/// </summary>
		private void SetupAllyHealLog(int partyIndex, int charaIndex, int heal)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllyHeal : TimelineEventType.OpponentHeal;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			// The heal amount goes in slot 0 typed as Life, followed by the name and ID.
			logItem.Params[0].ParamType = TimelineParamType.Life;
			logItem.Params[0].Value = heal.ToString();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[2].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			RegisterLog(false);
		}

		/// <summary>
		///   	回復をセットアップ
		/// </summary>
		private void SetupEnemyHealLog(int partyIndex, int charaIndex, int heal)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = TimelineEventType.EnemyHeal;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			// Enemy heal: the amount as Life, then the actor ID and slot index.
			logItem.Params[0].ParamType = TimelineParamType.Life;
			logItem.Params[0].Value = heal.ToString();
			logItem.Params[1].ParamType = TimelineParamType.EnemyName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[2].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[2].Value = charaIndex.ToString();
			RegisterLog(false);
		}

		/// <summary>
		///   	吸収をセットアップ
		/// </summary>
		private void SetupAbsorbLog(int partyIndex, int charaIndex, int heal)
		{
			// Absorb dispatch, by the same PlayerData test.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyAbsorbLog(partyIndex, charaIndex, heal);
			} else {
				// 敵スキル
				SetupEnemyAbsorbLog(partyIndex, charaIndex, heal);
			}
		}

		/// <summary>
		///   	吸収をセットアップ
		/// </summary>
		private void SetupAllyAbsorbLog(int partyIndex, int charaIndex, int heal)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			// Absorb reuses the AllyHeal and OpponentHeal event types and the Life param type, so
			// an absorb entry is written exactly like a heal entry.
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllyHeal : TimelineEventType.OpponentHeal;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.Life;
			logItem.Params[0].Value = heal.ToString();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[2].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			RegisterLog(false);
		}

		/// <summary>
		///   	吸収をセットアップ
		/// </summary>
		private void SetupEnemyAbsorbLog(int partyIndex, int charaIndex, int heal)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			// An enemy absorb is likewise logged as EnemyHeal, with the same layout as
			// SetupEnemyHealLog.
			logItem.EventType = TimelineEventType.EnemyHeal;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.Life;
			logItem.Params[0].Value = heal.ToString();
			logItem.Params[1].ParamType = TimelineParamType.EnemyName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[2].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[2].Value = charaIndex.ToString();
			RegisterLog(false);
		}

		/// <summary>
		///   	犠牲をセットアップ
		/// </summary>
		private void SetupSacrificeLog(int partyIndex, int charaIndex, int heal)
		{
			// Sacrifice dispatch; the amount arrives in the parameter named heal.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllySacrificeLog(partyIndex, charaIndex, heal);
			} else {
				// 敵スキル
				SetupEnemySacrificeLog(partyIndex, charaIndex, heal);
			}
		}

		/// <summary>
		///   	犠牲をセットアップ
		/// </summary>
		private void SetupAllySacrificeLog(int partyIndex, int charaIndex, int heal)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			// Sacrifice has its own event types, but the amount from heal still goes into a Life
			// param in slot 0.
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllySacrifice : TimelineEventType.OpponentSacrifice;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.Life;
			logItem.Params[0].Value = heal.ToString();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[2].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			RegisterLog(false);
		}

		/// <summary>
		///   	犠牲をセットアップ
		/// </summary>
		private void SetupEnemySacrificeLog(int partyIndex, int charaIndex, int heal)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			// Enemy sacrifice uses EnemySacrifice with the usual enemy layout: amount, actor ID
			// and slot index.
			logItem.EventType = TimelineEventType.EnemySacrifice;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.Life;
			logItem.Params[0].Value = heal.ToString();
			logItem.Params[1].ParamType = TimelineParamType.EnemyName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[2].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[2].Value = charaIndex.ToString();
			RegisterLog(false);
		}

		/// <summary>
		///   	ステータスをセットアップ
		/// </summary>
		private void SetupStatusLog(int partyIndex, int charaIndex, StatusEffect statusID, System.Object statusParam = null)
		{
			// Status dispatch; statusParam is optional and forwarded unchanged, null included.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyStatusLog(partyIndex, charaIndex, statusID, statusParam);
			} else {
				// 敵スキル
				SetupEnemyStatusLog(partyIndex, charaIndex, statusID, statusParam);
			}
		}

		/// <summary>
		///   	ステータスをセットアップ
		/// </summary>
		private void SetupAllyStatusLog(int partyIndex, int charaIndex, StatusEffect statusID, System.Object statusParam = null)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllyStatus : TimelineEventType.OpponentStatus;
			logItem.Date = DateTime.UtcNow;
			// Three fixed params; an optional statusParam takes slot 3 and raises ParamNum to 4.
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.StatusName;
			logItem.Params[0].Value = statusID.ToString();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[2].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();

			// statusParam is written through ToString, so any object type is accepted, and null
			// skips the fourth slot entirely.
			if (statusParam != null) {
				logItem.ParamNum++;
				logItem.Params[3].ParamType = TimelineParamType.StatusParameter;
				logItem.Params[3].Value = statusParam.ToString();
			}
			RegisterLog(false);
		}

		/// <summary>
		///   	ステータスをセットアップ
		/// </summary>
		private void SetupEnemyStatusLog(int partyIndex, int charaIndex, StatusEffect statusID, System.Object statusParam = null)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = TimelineEventType.EnemyStatus;
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.StatusName;
			logItem.Params[0].Value = statusID.ToString();
			logItem.Params[1].ParamType = TimelineParamType.EnemyName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[2].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[2].Value = charaIndex.ToString();

			// The enemy status record follows the same optional fourth slot rule, after the status
			// name, actor ID and slot index.
			if (statusParam != null) {
				logItem.ParamNum++;
				logItem.Params[3].ParamType = TimelineParamType.StatusParameter;
				logItem.Params[3].Value = statusParam.ToString();
			}
			RegisterLog(false);
		}

		/// <summary>
		///   	ステータスMISSをセットアップ
		/// </summary>
		private void SetupStatusMissLog(int partyIndex, int charaIndex)
		{
			// Status-miss dispatch, by the same PlayerData test.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyStatusMissLog(partyIndex, charaIndex);
			} else {
				// 敵スキル
				SetupEnemyStatusMissLog(partyIndex, charaIndex);
			}
		}

		/// <summary>
		///   	ステータスMISSをセットアップ
		/// </summary>
		private void SetupAllyStatusMissLog(int partyIndex, int charaIndex)
		{
			// A status miss is logged with the very same record as an ordinary miss, through
			// SetupAllyMissLog.
			SetupAllyMissLog(partyIndex, charaIndex);
		}

		/// <summary>
		///   	ステータスMISSをセットアップ
		/// </summary>
		private void SetupEnemyStatusMissLog(int partyIndex, int charaIndex)
		{
			// The enemy status miss also writes the ordinary enemy miss record.
			SetupEnemyMissLog(partyIndex, charaIndex);
		}

		/// <summary>
		///   	蘇生をセットアップ
		/// </summary>
		private void SetupReviveLog(int partyIndex, int charaIndex)
		{
			// Revive dispatch, by the same PlayerData test.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyReviveLog(partyIndex, charaIndex);
			} else {
				// 敵スキル
				SetupEnemyReviveLog(partyIndex, charaIndex);
			}
		}

		/// <summary>
		///   	蘇生をセットアップ
		/// </summary>
		private void SetupAllyReviveLog(int partyIndex, int charaIndex)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineEventType.AllyRevive : TimelineEventType.OpponentRevive;
			logItem.Date = DateTime.UtcNow;
			// A revive record names only who was revived: the name and ID.
			logItem.ParamNum = 2;
			logItem.Params[0].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			RegisterLog(false);
		}

		/// <summary>
		///   	蘇生をセットアップ
		/// </summary>
		private void SetupEnemyReviveLog(int partyIndex, int charaIndex)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			logItem.EventType = TimelineEventType.EnemyRevive;
			logItem.Date = DateTime.UtcNow;
			// An enemy revive holds the actor ID and slot index.
			logItem.ParamNum = 2;
			logItem.Params[0].ParamType = TimelineParamType.EnemyName;
			logItem.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[1].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[1].Value = charaIndex.ToString();
			RegisterLog(false);
		}

		/// <summary>
		///   	加速をセットアップ
		/// </summary>
		private void SetupHasteLog(int partyIndex, int charaIndex, int turnNum, string skillID = null, bool isEvade = false)
		{
			// skillID and isEvade are optional and forwarded unchanged to whichever writer is
			// chosen.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyHasteLog(partyIndex, charaIndex, turnNum, skillID, isEvade);
			} else {
				// 敵スキル
				SetupEnemyHasteLog(partyIndex, charaIndex, turnNum, skillID, isEvade);
			}
		}

		/// <summary>
		///   	加速をセットアップ
		/// </summary>
		private void SetupAllyHasteLog(int partyIndex, int charaIndex, int turnNum, string skillID, bool isEvade)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

			TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			// The event type is chosen at two levels: the party picks ally or opponent, then
			// isEvade or the turnNum threshold picks the variant.
			if (partyIndex == BattleDefine.PARTY_AVATAR) {
				if (isEvade) {
					logItem.EventType = TimelineEventType.AllyHasteEvade;
				} else {
					
					// As with delay, a turnNum of 255 or below is logged as haste and above it as full
					// haste, while an evade overrides
					// both.
					logItem.EventType = turnNum <= 255 ? TimelineEventType.AllyHaste : TimelineEventType.AllyHasteFull;
				}
			} else {
				if (isEvade) {
					logItem.EventType = TimelineEventType.OpponentHasteEvade;
				} else {
					logItem.EventType = turnNum <= 255 ? TimelineEventType.OpponentHaste : TimelineEventType.OpponentHasteFull;
				}
			}
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			// turnNum is logged as the Num param whichever event type was chosen, so 300 without
			// evade logs AllyHasteFull with Num 300.
			logItem.Params[0].ParamType = TimelineParamType.Num;
			logItem.Params[0].Value = turnNum.ToString();
			logItem.Params[1].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerName : TimelineParamType.OpponentName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
			logItem.Params[2].ParamType = partyIndex == BattleDefine.PARTY_AVATAR ?
				TimelineParamType.PlayerId : TimelineParamType.OpponentId;
			logItem.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			// A given skill adds a fourth param holding the ID that GetSkillData returns; a null
			// or empty skillID leaves ParamNum at 3.
			if (!string.IsNullOrEmpty(skillID)) {
				SkillData skillData = BattleUty.GetSkillData(skillID);
				logItem.ParamNum++;
				logItem.Params[3].ParamType = TimelineParamType.SkillName;
				logItem.Params[3].Value = skillData.ID;
			}
			RegisterLog(false);
		}

		/// <summary>
		///   	加速をセットアップ
		/// </summary>
		private void SetupEnemyHasteLog(int partyIndex, int charaIndex, int turnNum, string skillID, bool isEvade)
		{
			// ログが出力されてない場合は何もしない
			if (log_ == null) {
				return;
			}

		    TimelineData logItem = log_.GetLogTimelineData();
			logItem.PlayerID = GameSave.PlayerID;
			// isEvade is tested before turnNum, so an evade logs EnemyHasteEvade whatever turnNum
			// is.
			if (isEvade) {
				logItem.EventType = TimelineEventType.EnemyHasteEvade;
			} else {
				// The enemy side uses the same split as allies: 255 or below is EnemyHaste, above
				// it is EnemyHasteFull.
				logItem.EventType = turnNum <= 255 ? TimelineEventType.EnemyHaste : TimelineEventType.EnemyHasteFull;
			}
			logItem.Date = DateTime.UtcNow;
			logItem.ParamNum = 3;
			logItem.Params[0].ParamType = TimelineParamType.Num;
			logItem.Params[0].Value = turnNum.ToString();
			logItem.Params[1].ParamType = TimelineParamType.EnemyName;
			logItem.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
			logItem.Params[2].ParamType = TimelineParamType.EnemyIndex;
			logItem.Params[2].Value = charaIndex.ToString();
			// Same optional fourth skill param as the ally writer, after the actor ID and slot
			// index.
			if (!string.IsNullOrEmpty(skillID)) {
				SkillData skillData = BattleUty.GetSkillData(skillID);
				logItem.ParamNum++;
				logItem.Params[3].ParamType = TimelineParamType.SkillName;
				logItem.Params[3].Value = skillData.ID;
			}
			RegisterLog(false);
		}

		/// <summary>
		///   	遅延をセットアップ
		/// </summary>
		private void SetupDelayLog(int partyIndex, int charaIndex, int turnNum, string skillID = null, bool isEvade = false)
		{
			// Same PlayerData dispatch and the same forwarding of the optional skillID and isEvade
			// as SetupHasteLog.
			if (GetActorByIndex(partyIndex, charaIndex) is PlayerData) {
				// プレイヤースキル
				SetupAllyDelayLog(partyIndex, charaIndex, turnNum, skillID, isEvade);
			} else {
				// 敵スキル
				SetupEnemyDelayLog(partyIndex, charaIndex, turnNum, skillID, isEvade);
			}
		}
		#endregion
		///////////////////////////////////////////////////////////////////////
	}
}
