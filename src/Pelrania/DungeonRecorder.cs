/*
 * Records battle events into a tree of floors, battles, turns and per-event dictionaries that
 * MiniJSON can serialize and that ParseRecords can rebuild from parsed JSON. Callers open a level
 * with BeginFloor, then BeginBattle, then BeginTurn, and each event method appends one dictionary
 * to the turn opened last. Every event goes through NewRecord, which stamps a type name and a UTC
 * date that is kept strictly increasing across the whole recorder. Most event methods drop the
 * entry while skip mode is on, but a few always append. EstimateCurrentBattleAndTurnIndex reads
 * the stored events back to work out where play should resume.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
	// タイムラインの全イベントを記録する用クラス
	public class DungeonRecorder
	{
		/// <summary>
		/// Nesting is floors, then battles, then turns, then event dictionaries. Each dictionary
		/// holds "type", "date" and usually "parameters". BeginFloor, BeginBattle and BeginTurn add
		/// the lists, and ParseRecords refills the tree from parsed JSON.
		/// </summary>
		public List<List<List<List<Dictionary<string, object>>>>> Records { get; private set; } 		// JSON解析結果 <=> ジェネリックleft<-left<-left<-dictionary
		public int FloorIndex { get; private set; }			// フロア番号
		/// <summary>
		/// Counts battles across all floors since the last Clear. BeginFloor does not reset it.
		/// </summary>
		public int BattleIndex { get; private set; }		// 戦闘番号
		/// <summary>
		/// Reset to 0 by BeginFloor, so the first battle of each floor is 1.
		/// </summary>
		public int BattleIndexInFloor { get; private set; }	// フロア中の戦闘番号
		/// <summary>
		/// Reset to 0 by both BeginFloor and BeginBattle, and raised by BeginTurn. StartTurn writes
		/// its value into the event.
		/// </summary>
		public int TurnIndex { get; private set; }			// ターン番号

		/// <summary>
		/// These point at the lists most recently appended to Records. They are null after Clear,
		/// so BeginBattle needs a BeginFloor first, BeginTurn needs a BeginBattle, and every event
		/// method needs a BeginTurn. Otherwise a NullReferenceException is thrown.
		/// </summary>
		private List<List<List<Dictionary<string, object>>>> currentFloor_;
		private List<List<Dictionary<string, object>>> currentBattle_;
		private List<Dictionary<string, object>> currentTurn_;
		/// <summary>
		/// This is the last timestamp issued by NewRecord or read back by ParseRecords. New records
		/// are always dated at least one millisecond after it.
		/// </summary>
		private DateTime lastDate_;

		/// <summary>
		/// Already converted to UTC by SetCamouflageDateTime. NewRecord uses it only while
		/// isCamouflage_ is true.
		/// </summary>
		private DateTime camouflageDate_;	// 偽装用更新日
		private bool isCamouflage_;			// 偽装するか
		/// <summary>
		/// When true, most event methods build their record but do not append it.
		/// BattleStartStatus, Defeat, EndBattle, FleeBattle, Steal, StealOrb, GetOrb, ItemActivate
		/// and Continue append regardless.
		/// </summary>
		private bool isSkipRecord_;			// スキップしたか
		private bool isFullStatus_;			// フルステータスを保存するか

		// コンストラクタ
		public DungeonRecorder()
		{
			// ６）実行結果保存用データ構造初期化
			Records = new List<List<List<List<Dictionary<string, object>>>>>(); 

			// ７）記録情報初期化
			Clear();

			// ８）全行動記録フラグ初期化
			isSkipRecord_ = false;
			// These two flags are set only here and through their setters. Clear leaves them as
			// they are, so they survive ParseRecords.
			isFullStatus_ = false;
		}

		// 実行管理情報を初期化
		public void Clear()
		{
			// クリア
			Records.Clear();

			// 各情報を初期化
			currentFloor_ = null;
			// The current pointers are nulled along with Records. Events cannot be recorded again
			// until BeginFloor, BeginBattle and BeginTurn have been called.
			currentBattle_ = null;
			currentTurn_ = null;
			FloorIndex = 0;
			BattleIndex = 0;
			BattleIndexInFloor = 0;
			TurnIndex = 0;
			// lastDate_ becomes the default DateTime. The first NewRecord after a Clear therefore
			// keeps the real or camouflage time unchanged.
			lastDate_ = new DateTime();
			camouflageDate_ = new DateTime();
			// Every Clear, including the one inside ParseRecords, switches date camouflage off and
			// resets its date. Callers must set both again afterwards.
			isCamouflage_ = false;
		}

		// 記録内容の表示
		public void Print()
		{
			// Serializes the whole Records tree with MiniJSON and passes the text to the debug
			// output.
			solritor.Debug.Print(Json.Serialize(Records, false));
		}

		// 記録内容の読み込み
		public void ParseRecords(IList data)
		{
			// クリア
			Clear();
			
			// 全記録配列から記録を復元する
			if (data != null)
			{
				// Rebuilds the tree by calling BeginFloor, BeginBattle and BeginTurn for each
				// nested list. FloorIndex, BattleIndex, BattleIndexInFloor and TurnIndex therefore
				// end up counting what was loaded, and new events append to the last loaded turn.
				// A null data leaves the recorder empty, and every Begin* call has to wait for a
				// new BeginFloor.
				foreach (object record in data)
				{
					// フロア開始
					BeginFloor();

					// An element that is not an IList becomes null through "as", and foreach over
					// null throws a NullReferenceException.
					foreach (object battle in record as IList)
					{
						// 戦闘開始
						BeginBattle();
						
						foreach (object turn in battle as IList)
						{
							// ターン開始
							BeginTurn();
							
							foreach (object timepoint in turn as IList)
							{
								// 時点記録抽出
								var dic = timepoint as Dictionary<string, object>;
								// A time point that is not a string-keyed dictionary is still
								// appended, as a null entry.
								currentTurn_.Add(dic);

								// 最終更新日を更新
								if (dic != null && dic.ContainsKey("date"))
								{
									// The last "date" read wins. Later records made by NewRecord
									// are then dated after the newest loaded event, as long as the
									// loaded records are in time order.
									string date = dic["date"].ToString();
									lastDate_ = TimelineDataHelper.GetDateTimeByNetString(date);
								}
							}
						}
					}
				}
			}
		}

		// 現在の戦闘フロアと戦闘番号を推定する
		public void EstimateCurrentBattleAndTurnIndex(out int estimatedBattleIndex, out int estimatedTurnIndex)
		{
			// 戦闘フロアと戦闘番号
			int battleIndex = 1;
			// Counting starts at battle 1 and turn 1, so an empty Records gives (1, 1).
			int turnIndex = 1;

			// 全記録配列から
			var floorList = Records as IList;
			if (floorList != null)
			{
				// turnIndex restarts at 1 for each floor, while battleIndex keeps counting across
				// floors.
				foreach (object record in floorList)
				{
					// ターン番号をリセット
					turnIndex = 1;

					foreach (object battle in record as IList)
					{						
						foreach (object turn in battle as IList)
						{							
							foreach (object timepoint in turn as IList)
							{
								// 時点記録抽出
								var dic = timepoint as Dictionary<string, object>;

								if (dic != null && dic.ContainsKey("type"))
								{
									string type = dic["type"].ToString();

									// Only a won or fled battle moves on to the next battle
									// number. LoseBattle and all other types leave both counters
									// as they are.
									if (type == TimelineEventType.WinBattle.ToString() ||
										type == TimelineEventType.FleeBattle.ToString())
									{
										// 戦闘フロアとターン数を更新
										battleIndex++;
										turnIndex = 1;
									}
									else if (type == TimelineEventType.StartTurn.ToString())
									{
										// ターン数を更新
										if (dic.ContainsKey("parameters"))
										{
											var param = dic["parameters"] as Dictionary<string, object>;
											string key = TimelineParamType.Num.ToString();
											if (param != null && param.ContainsKey(key))
											{												
												// The next turn is one past the stored turn count.
												// For example, one floor with a WinBattle followed
												// by a StartTurn with Num 3 yields battle 2, turn 4.
												// A Num that is not an integer string makes
												// int.Parse throw.
												turnIndex = 1 + int.Parse(param[key].ToString());
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// 戦闘番号
			estimatedBattleIndex = battleIndex;
			// Both outputs are 1-based, and neither one is stored back into the index properties.
			estimatedTurnIndex = turnIndex;
		}

		// フロア開始
		public void BeginFloor()
		{
			// フロア記録を追加
			currentFloor_= new List<List<List<Dictionary<string, object>>>>();
			// The new floor becomes the target of the next BeginBattle. The previous floor stays
			// in Records unchanged.
			Records.Add(currentFloor_);

			// 戦闘フロアを更新
			FloorIndex++;

			// 戦闘番号を更新
			BattleIndexInFloor = 0;
			// BattleIndexInFloor and TurnIndex restart for the new floor, while BattleIndex
			// continues.
			TurnIndex = 0;
		}

		// 戦闘開始
		public void BeginBattle()
		{
			// 戦闘記録を作成
			currentBattle_= new List<List<Dictionary<string, object>>>();

			// 戦闘記録を追加
			currentFloor_.Add(currentBattle_);

			// 戦闘番号を更新
			BattleIndex++;
			// BattleIndex and BattleIndexInFloor rise together. For example, the second battle of
			// the third floor after four earlier battles gives BattleIndex 6 and
			// BattleIndexInFloor 2.
			BattleIndexInFloor++;
			TurnIndex = 0;
		}
		
		// ターン開始
		public void BeginTurn()
		{
			// ターン記録を作成
			currentTurn_ = new List<Dictionary<string, object>>();

			// ターン記録を追加
			currentBattle_.Add(currentTurn_);

			// ターン番号を加算
			TurnIndex++;
		}		
		
		// ターンとして記録する
		public void StartTurn()
		{
			// NewRecord runs before the skip check. Skipped events still advance lastDate_, so
			// later records keep leaving room for them in time.
			var record = NewRecord(TimelineEventType.StartTurn);
			
			// 経過ターン数を記録する
			var param = new Dictionary<string, object>();
			// TurnIndex is the count set by the latest BeginTurn, which is 1 or more after at
			// least one BeginTurn in the battle. EstimateCurrentBattleAndTurnIndex reads it back
			// as Num.
			param.Add(TimelineParamType.Num.ToString(), TurnIndex);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// バトル開始時ステータスとして記録する
		public void BattleStartStatus(IBattleActor actor)
		{
			// No skip check here: the starting status is appended even in skip mode.
			var record = NewRecord(TimelineEventType.BattleStartStatus);
			var param = new Dictionary<string, object>();

			// 対象アクターIDと
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());

			// バトルステータスを記録する
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			currentTurn_.Add(record);
		}

		// 戦闘開始として記録する
		public void BeginCombat()
		{
			var record = NewRecord(TimelineEventType.BeginCombat);
			
			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// スキル使用として記録する
		public void UseSkill(bool ally, bool player, string skillID, IBattleActor actor, IEnumerable<IBattleActor> targets = null)
		{
			// The player flag is checked first. When it is false the Enemy type is used whatever
			// ally is; when it is true, ally picks Ally or Opponent. The other actor event methods
			// follow the same scheme.
			var record = NewRecord(
				player ?
					(ally ? TimelineEventType.AllyUseSkill : TimelineEventType.OpponentUseSkill) :
					TimelineEventType.EnemyUseSkill);

			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.SkillName.ToString(), skillID);
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			if (targets != null) {
				// Targets are stored only as a list of actor IDs. When targets are omitted, the
				// key is absent rather than empty.
				param.Add(TimelineParamType.TargetIds.ToString(), targets.Select(x => x.GetActorID()).ToList());
			}
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);
			
			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// ダメージとして記録する
		public void Damage(bool ally, bool player, IBattleActor actor, int damage)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyDamage : TimelineEventType.OpponentDamage) :
				TimelineEventType.EnemyDamage);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			// The given damage is stored next to the actor's HP, which GetHp returns at the time
			// of the call.
			param.Add(TimelineParamType.Damage.ToString(), damage);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 回復として記録する
		public void Heal(bool ally, bool player, IBattleActor actor, int life)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyHeal : TimelineEventType.OpponentHeal) :
				TimelineEventType.EnemyHeal);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			// Life is stored as given, beside the actor's HP read at the time of the call.
			param.Add(TimelineParamType.Life.ToString(), life);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 自傷として記録する
		public void Sacrifice(bool ally, bool player, IBattleActor actor, int life)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllySacrifice : TimelineEventType.OpponentSacrifice) :
				TimelineEventType.EnemySacrifice);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.Life.ToString(), life);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 状態変化として記録する
		public void Status(bool ally, bool player, IBattleActor actor, StatusEffect status, string param = null)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyStatus : TimelineEventType.OpponentStatus) :
				TimelineEventType.EnemyStatus);
			
			var prm = new Dictionary<string, object>();
			prm.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			// The StatusEffect value itself is stored as the parameter, not a string.
			prm.Add(TimelineParamType.StatusName.ToString(), status);
			// A null or empty param adds no StatusParameter key.
			if (!string.IsNullOrEmpty(param)) {
				prm.Add(TimelineParamType.StatusParameter.ToString(), param);
			}
			prm.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			prm.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(prm, actor);
			record.Add("parameters", prm);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 状態解除として記録する
		public void Recover(bool ally, bool player, IBattleActor actor, StatusEffect status)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyRecover : TimelineEventType.OpponentRecover) :
				TimelineEventType.EnemyRecover);

			var prm = new Dictionary<string, object>();
			prm.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			prm.Add(TimelineParamType.StatusName.ToString(), status);
			prm.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			prm.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(prm, actor);
			record.Add("parameters", prm);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 外れスキルとして記録する
		public void Miss(bool ally, bool player, IBattleActor actor)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyMiss : TimelineEventType.OpponentMiss) :
				TimelineEventType.EnemyMiss);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 撃破として記録する
		public void Defeat(bool ally, bool player, IBattleActor actor, int enemyIndex = -1, bool collected = false, bool overkill = false, bool finished = false)
		{
			// Defeat is appended even in skip mode, and unlike most events it adds no status list.
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyDefeat : TimelineEventType.OpponentDefeat) :
				TimelineEventType.EnemyDefeat);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			// enemyIndex keeps its default of -1 when the caller gives none.
			param.Add(TimelineParamType.EnemyIndex.ToString(), enemyIndex);
			param.Add(TimelineParamType.Collected.ToString(), collected);
			param.Add(TimelineParamType.Overkill.ToString(), overkill);
			param.Add(TimelineParamType.Finished.ToString(), finished);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			record.Add("parameters", param);

			// ターン記録
			currentTurn_.Add(record);
		}

		// 戦闘不能から復帰したことを記録する
		public void Revive(bool ally, bool player, IBattleActor actor, int enemyIndex = -1)
		{
			// Revive also omits the status list, but it does honour skip mode.
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyRevive : TimelineEventType.OpponentRevive) :
				TimelineEventType.EnemyRevive);

			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 戦闘終了として記録する
		public void EndBattle(bool win)
		{
			// There is no skip check for battle-end events. WinBattle is one of the two types that
			// EstimateCurrentBattleAndTurnIndex counts as finishing a battle, and LoseBattle is
			// not.
			var record = NewRecord(win ? TimelineEventType.WinBattle : TimelineEventType.LoseBattle);
		
			// ターン記録
			currentTurn_.Add(record);
		}

		// 逃走として記録する
		public void FleeBattle()
		{
			// FleeBattle is always appended and also advances the estimated battle number.
			var record = NewRecord(TimelineEventType.FleeBattle);
		
			// ターン記録
			currentTurn_.Add(record);
		}
		
		// NPC、プレイヤーが逃走に成功したことを記録する
		public void Flee(bool ally, bool player, IBattleActor actor)
		{
			// Flee, FleeMiss and CutOff build the same parameters and differ only in event type.
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyFlee : TimelineEventType.OpponentFlee) :
				TimelineEventType.EnemyFlee);			
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// NPC、プレイヤーが逃走ミスしたことを記録する
		public void FleeMiss(bool ally, bool player, IBattleActor actor)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyFleeMiss : TimelineEventType.OpponentFleeMiss) :
				TimelineEventType.EnemyFleeMiss);			
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// NPCがプレイヤーへの追撃失敗したことを記録する
		public void CutOff(bool ally, bool player, IBattleActor actor)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyCutOff : TimelineEventType.OpponentCutOff) :
				TimelineEventType.EnemyCutOff);			

			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// NPC盗む撃破スキルを使用したことを記録する
		public void Steal(string skillID, IBattleActor actor, IBattleActor target, int enemyIndex, bool collected = false, bool overkill = false)
		{
			// Steal has one event type for every side and is always appended, skip mode or not.
			var record = NewRecord(TimelineEventType.Steal);

			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.SkillName.ToString(), skillID);
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			// Target and actor IDs are both stored. The HP and status list come from the actor,
			// not the target.
			param.Add(TimelineParamType.TargetId.ToString(), target.GetActorID());
			param.Add(TimelineParamType.EnemyIndex.ToString(), enemyIndex);
			param.Add(TimelineParamType.Collected.ToString(), collected);
			param.Add(TimelineParamType.Overkill.ToString(), overkill);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			currentTurn_.Add(record);
		}

		// NPC盗むオーブ操作スキルを使用したことを記録する
		public void StealOrb(bool ally, string skillID, IBattleActor actor, IBattleActor target, int enemyIndex, bool collected = false)
		{
			// Only ally picks the event type, with no Enemy variant. The event is appended
			// regardless of skip mode.
			var record = NewRecord(
				ally ?
				TimelineEventType.AllyStealOrb : 
				TimelineEventType.OpponentStealOrb);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.SkillName.ToString(), skillID);
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.TargetId.ToString(), target.GetActorID());
			param.Add(TimelineParamType.EnemyIndex.ToString(), enemyIndex);
			param.Add(TimelineParamType.Collected.ToString(), collected);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			currentTurn_.Add(record);
		}

		// NPC獲得オーブ操作スキルを使用したことを記録する
		public void GetOrb(bool ally, string skillID, IBattleActor actor, IBattleActor target, int enemyIndex)
		{
			// GetOrb mirrors StealOrb without the collected flag and is likewise always appended.
			var record = NewRecord(
				ally ?
				TimelineEventType.AllyGetOrb :
				TimelineEventType.OpponentGetOrb);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.SkillName.ToString(), skillID);
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.TargetId.ToString(), target.GetActorID());
			param.Add(TimelineParamType.EnemyIndex.ToString(), enemyIndex);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			currentTurn_.Add(record);
		}

		// アイテム発動を記録する
		public void ItemActivate(string itemID)
		{
			// The type is always AllyItemActivate and no actor data is recorded. The event is
			// appended regardless of skip mode.
			var record = NewRecord(TimelineEventType.AllyItemActivate);
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ItemName.ToString(), itemID);
			record.Add("parameters", param);
			currentTurn_.Add(record);
		}
		
		// 発動失敗スキルとして記録する
		public void InvalidSkill(bool ally, bool player, IBattleActor actor)
		{
			var record = NewRecord(
				player ? 
				(ally ? TimelineEventType.AllyInvalidSkill : TimelineEventType.OpponentInvalidSkill) :
				TimelineEventType.EnemyInvalidSkill);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 加速スキルとして記録する
		public void Haste(bool ally, bool player, IBattleActor actor, int turns, string skillID = null, bool evade = false)
		{
			// The event type changes when turns exceed 255. For example, 255 gives the plain type
			// and 256 gives the Full type. Evade takes precedence over both.
			bool more255 = turns > 255;
			TimelineEventType type = 
				player ? 
					ally ?
						evade ? TimelineEventType.AllyHasteEvade : more255 ? TimelineEventType.AllyHasteFull : TimelineEventType.AllyHaste :
						evade ? TimelineEventType.OpponentHasteEvade : more255 ? TimelineEventType.OpponentHasteFull : TimelineEventType.OpponentHaste
				: evade ? TimelineEventType.EnemyHasteEvade : more255 ? TimelineEventType.EnemyHasteFull : TimelineEventType.EnemyHaste;

			var record = NewRecord(type);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.Num.ToString(), turns);
			if (!string.IsNullOrEmpty(skillID)) {
				param.Add(TimelineParamType.SkillName.ToString(), skillID);
			}
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 減速スキルとして記録する
		public void Delay(bool ally, bool player, IBattleActor actor, int turns, string skillID = null, bool evade = false)
		{
			// Uses the same rule as Haste: turns above 255 pick the Full type, and evade takes
			// precedence.
			bool more255 = turns > 255;
			TimelineEventType type = 
				player ?
					ally ?
						evade ? TimelineEventType.AllyDelayEvade : more255 ? TimelineEventType.AllyDelayFull : TimelineEventType.AllyDelay :
						evade ? TimelineEventType.OpponentDelayEvade : more255 ? TimelineEventType.OpponentDelayFull : TimelineEventType.OpponentDelay
					: evade ? TimelineEventType.EnemyDelayEvade : more255 ? TimelineEventType.EnemyDelayFull : TimelineEventType.EnemyDelay;

			var record = NewRecord(type);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.Num.ToString(), turns);
			if (!string.IsNullOrEmpty(skillID)) {
				param.Add(TimelineParamType.SkillName.ToString(), skillID);
			}
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 状態異常のターン数変化
		public void ChangeStatusDuration(bool ally, bool player, IBattleActor actor, int turns, string statusID = null, string statusParam = null)
		{
			// A turns value of zero records nothing. A negative value is recorded as a decrease by
			// its absolute value; for example -2 calls DecStatusDuration with 2.
			if (turns > 0) {
				IncStatusDuration(ally, player, actor, turns, statusID, statusParam);
			} else if (turns < 0) {
				DecStatusDuration(ally, player, actor, -turns, statusID, statusParam);
			}
		}

		// 状態異常のターン数減少として記録する
		public void DecStatusDuration(bool ally, bool player, IBattleActor actor, int turns, string statusID = null, string statusParam = null)
		{
			TimelineEventType type = 
				player ?
					(ally ? TimelineEventType.AllyDecStatusDuration : TimelineEventType.OpponentDecStatusDuration)
					: TimelineEventType.EnemyDecStatusDuration;

			var record = NewRecord(type);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.Num.ToString(), turns);
			// statusID and statusParam are added only when non-empty, so readers must allow either
			// key to be missing.
			if (!string.IsNullOrEmpty(statusID)) {
				param.Add(TimelineParamType.StatusName.ToString(), statusID);
			}
			if (!string.IsNullOrEmpty(statusParam)) {
				param.Add(TimelineParamType.StatusParameter.ToString(), statusParam);
			}
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 状態異常のターン数増加として記録する
		public void IncStatusDuration(bool ally, bool player, IBattleActor actor, int turns, string statusID = null, string statusParam = null)
		{
			TimelineEventType type = 
				player ?
					(ally ? TimelineEventType.AllyIncStatusDuration : TimelineEventType.OpponentIncStatusDuration)
					: TimelineEventType.EnemyIncStatusDuration;

			var record = NewRecord(type);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.Num.ToString(), turns);
			if (!string.IsNullOrEmpty(statusID)) {
				param.Add(TimelineParamType.StatusName.ToString(), statusID);
			}
			if (!string.IsNullOrEmpty(statusParam)) {
				param.Add(TimelineParamType.StatusParameter.ToString(), statusParam);
			}
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// 経験値カウンターとして記録する
		public void CollectExp(bool ally, bool player, IBattleActor actor, int experience, bool additional)
		{
			// additional picks the AddExp variant within each side. For example, player true, ally
			// false and additional true gives OpponentCollectAddExp.
			TimelineEventType type = 
				player ?
					(ally ? 
						additional ? TimelineEventType.AllyCollectAddExp : TimelineEventType.AllyCollectExp
						: additional ? TimelineEventType.OpponentCollectAddExp : TimelineEventType.OpponentCollectExp)
					: additional ? TimelineEventType.EnemyCollectAddExp : TimelineEventType.EnemyCollectExp;

			var record = NewRecord(type);
			
			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.Num.ToString(), experience);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// アイテムコレクトとして記録する
		public void Collect(bool ally, bool player, IBattleActor actor, string itemID)
		{
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyCollect : TimelineEventType.OpponentCollect) :
				TimelineEventType.EnemyCollect);

			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.ItemName.ToString(), itemID);
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// アイテムミスコレクトとして記録する
		public void CollectMiss(bool ally, bool player, IBattleActor actor, bool dropNone)
		{
			// dropNone picks the CollectNone variant over CollectMiss within each side, and no
			// item ID is stored.
			var record = NewRecord(
				player ?
				(ally ? 
					dropNone ? 
						TimelineEventType.AllyCollectNone : 
						TimelineEventType.AllyCollectMiss
					: dropNone ?
						TimelineEventType.OpponentCollectNone :
						TimelineEventType.OpponentCollectMiss) :
				dropNone ?
					TimelineEventType.EnemyCollectNone :
					TimelineEventType.EnemyCollectMiss);

			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}
		
		// オーブコレクトとして記録する
		public void CollectOrb(bool ally, bool player, IBattleActor actor)
		{
			// Only the actor's ID, HP and status list are stored. No orb details are written.
			var record = NewRecord(
				player ?
				(ally ? TimelineEventType.AllyCollectOrb : TimelineEventType.OpponentCollectOrb) :
				TimelineEventType.EnemyCollectOrb);

			var param = new Dictionary<string, object>();
			param.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
			param.Add(TimelineParamType.CurrentHp.ToString(), actor.GetHp());
			param.Add(TimelineParamType.MaxHp.ToString(), actor.GetTotalMaxHp());
			AddStatusListToParameters(param, actor);
			record.Add("parameters", param);

			// ターン記録
			if (!isSkipRecord_) {
				currentTurn_.Add(record);
			}
		}

		// ダンジョン攻略継続として記録する
		public void Continue()
		{
			// 継続記録
			var record = NewRecord(TimelineEventType.Continue);
			// An empty parameters dictionary is still added, so the record has the same keys as
			// most other events.
			var param = new Dictionary<string, object>();
			record.Add("parameters", param);

			// ターン記録
			currentTurn_.Add(record);
		}

		// 操作記録を作る
		private Dictionary<string, object> NewRecord(TimelineEventType type)
		{
			// 偽装するか
			DateTime now = isCamouflage_ ?
				camouflageDate_ : DateTimeManager.GetNowDateTime().ToUniversalTime();

			// 最終更新時刻より大きいか
			DateTime lastDatePlus = lastDate_.AddMilliseconds(1);
			// Dates are forced to rise by at least one millisecond. For example, if lastDate_ is
			// 10:00:00.000 and now is 09:59:59.500 or 10:00:00.000, the record gets 10:00:00.001.
			// A fixed camouflage date thus yields consecutive milliseconds.
			if (now < lastDatePlus) {
				now = lastDatePlus;
			}

			// 最終更新日を更新
			lastDate_ = now;

			// 記録を作成
			return new Dictionary<string, object>() {
				{ "type", type.ToString() },
				{ "date", TimelineDataHelper.GetDateTimeNetString(now) },
			};
		}

		
		// バトルステータスをパラメータリストに加える
		private void AddStatusListToParameters(Dictionary<string, object> parameters, IBattleActor actor)
		{
			// In full mode each status is stored as its progress data cast to IDictionary.
			// Otherwise only each status's Effect value is kept. The flag is read at record time,
			// so entries in one turn can differ in shape.
			if (isFullStatus_) {
				parameters.Add(TimelineParamType.StatusList.ToString(),
					actor.GetBattleStatus().GetStatusList().Select(x => x.GetProgressData() as IDictionary).ToList());
			} else {
				parameters.Add(TimelineParamType.StatusList.ToString(),
					actor.GetBattleStatus().GetStatusList().Select(x => x.Effect).ToList());
			}
		}

		// 偽装用更新日を設定する
		public void SetCamouflageDateTime(DateTime camouflageDate)
		{
			// The value is converted to UTC here, to match the UTC clock time NewRecord uses
			// otherwise.
			camouflageDate_ = camouflageDate.ToUniversalTime();
		}

		// データ偽装するかを設定する
		public void SetCamouflage(bool isCamouflage)
		{
			// This takes effect from the next NewRecord. Clear turns it off again.
			isCamouflage_ = isCamouflage;
		}

		// 全行動記録をしないかを設定
		public void SetSkipRecord(bool isSkipRecord)
		{
			// This is not reset by Clear, so it stays in force across ParseRecords.
			isSkipRecord_ = isSkipRecord;
		}

		// フルステータスを保存するかを設定
		public void SetFullStatus(bool isFullStatus)
		{
			// This is kept across Clear and affects only records made after the call.
			isFullStatus_ = isFullStatus;
		}
	}
}
