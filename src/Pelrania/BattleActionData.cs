/*
 * Tracks the state of one battle action: the acting party and chara index, the skill, the current
 * target, the status target and the marked character. It also keeps several lists of
 * BattleCharaIndex pairs that record candidates and which of them have been damaged, collected,
 * collect-executed or matched. Init must run before Clear or any list method, because Init creates
 * the lists that Clear empties. The Add methods copy a candidate by position into another list,
 * and the lookup methods search a list by the values of the pair.
 */
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// 攻撃対象キャラ情報.
	/// </summary>
	public class BattleCharaIndex
	{
		public int partyIndex;
		public int charaIndex;
		public BattleCharaIndex()
		{
		}
		public BattleCharaIndex(int _partyIndex, int _charaIndex)
		{
			partyIndex = _partyIndex;
			charaIndex = _charaIndex;
		}
		/// <summary>
		/// Builds a fresh instance and copies both fields into it, so later edits to the clone
		/// leave this pair unchanged.
		/// </summary>
		public BattleCharaIndex Clone()
		{
			BattleCharaIndex info = new BattleCharaIndex ();
			solritor.Debug.Assert (info != null);
			info.CopyFrom (this);
			return info;
		}
		public void CopyFrom(BattleCharaIndex info)
		{
			partyIndex = info.partyIndex;
			charaIndex = info.charaIndex;
		}
		/// <summary>
		/// Pairs are compared by value: they are equal only when both partyIndex and charaIndex
		/// match, even if they are different instances.
		/// </summary>
		public bool IsEqual(BattleCharaIndex info)
		{
			solritor.Debug.Assert (info != null);
			return IsEqual (info.partyIndex, info.charaIndex);
		}
		public bool IsEqual(int _partyIndex, int _charaIndex)
		{
			if (partyIndex != _partyIndex) {
				return false;
			}
			if (charaIndex != _charaIndex) {
				return false;
			}
			return true;
		}
	}
	/// <summary>
	/// バトルアクション情報.
	/// </summary>
	public class BattleActionData
	{
		/// <summary>
		/// 攻撃キャラリスト内インデックス.
		/// </summary>
		public int partyIndex;
		/// <summary>
		/// 攻撃キャラアタッチキャラインデックス.
		/// 離脱前マスターインデックス.
		/// </summary>
		public int charaIndex;
		/// <summary>
		/// スキルインデックス：General時は0固定.
		/// </summary>
		public int skillIndex;
		/// <summary>
		/// スキルID.
		/// </summary>
		public string skillID;
		/// <summary>
		/// 元のスキルID.
		/// </summary>
		public string orgSkillID;
		/// <summary>
		/// 被攻撃キャラリスト内インデックス：General及びCollectTarget時のみ.
		/// </summary>
		public int targetPartyIndex;
		/// <summary>
		/// 被攻撃キャラアタッチキャラインデックス：General及びCollectTarget時のみ.
		/// </summary>
		public int targetCharaIndex;
		/// <summary>
		/// ステータス対象キャラ情報.
		/// </summary>
		public int statusTargetPartyIndex;
		public int statusTargetCharaIndex;
		/// <summary>
		/// マーク情報.
		/// </summary>
		public int markedPartyIndex;
		public int markedCharaIndex;
		/// <summary>
		/// The last-marked pair resets to party 0 and chara -1 in Clear, just like the current
		/// mark.
		/// </summary>
		public int lastMarkedPartyIndex;
		public int lastMarkedCharaIndex;
		/// <summary>
		/// ターゲット対象キャラ情報候補.
		/// </summary>
		public List<BattleCharaIndex> targetCharaCandidates;
		/// <summary>
		/// ターゲットキャラ対象済みリスト.
		/// </summary>
		public List<BattleCharaIndex> targetCharaDamaged;
		public List<BattleCharaIndex> targetCharaCollected;
		public List<BattleCharaIndex> targetCharaCollectExecuted;
		/// <summary>
		/// CollectTargetIf時の一致キャラ候補情報
		/// </summary>
		public List<BattleCharaIndex> matchedCharaCandidates;
		public List<BattleCharaIndex> lastMatchedCharaCandidates;
		/// <summary>
		/// ダメージバーステップ数
		/// </summary>
		public int actionCount;
		public int actionNum;
		/// <summary>
		/// constructor.
		/// </summary>
		public BattleActionData()
		{
		}
		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init()
		{
			targetCharaCandidates = new List<BattleCharaIndex>();
			targetCharaDamaged = new List<BattleCharaIndex> ();
			targetCharaCollected = new List<BattleCharaIndex> ();
			targetCharaCollectExecuted = new List<BattleCharaIndex> ();
			matchedCharaCandidates = new List<BattleCharaIndex>();
			lastMatchedCharaCandidates = new List<BattleCharaIndex>();
			// Clear has to run after the lists exist, because it calls Clear on each of them.
			Clear();
		}
		/// <summary>
		/// 終了.
		/// </summary>
		public void Term()
		{
			// After Term the list fields are null, so Clear, the Add methods and the lookups throw
			// NullReferenceException until Init runs again.
			lastMatchedCharaCandidates = null;
			matchedCharaCandidates = null;
			targetCharaCollectExecuted = null;
			targetCharaCollected = null;
			targetCharaDamaged = null;
			targetCharaCandidates = null;
		}
		/// <summary>
		/// クリア.
		/// </summary>
		public void Clear()
		{
			// Chara indexes reset to -1 and party indexes to 0, so a cleared target reads as party
			// 0, chara -1.
			partyIndex = 0;
			charaIndex = -1;
			skillIndex = 0;
			skillID = string.Empty;
			orgSkillID = string.Empty;
			targetPartyIndex = 0;
			targetCharaIndex = -1;
			statusTargetPartyIndex = 0;
			statusTargetCharaIndex = -1;
			markedPartyIndex = 0;
			markedCharaIndex = -1;
			lastMarkedPartyIndex = 0;
			lastMarkedCharaIndex = -1;
			// The existing lists are emptied rather than replaced, so any code holding a reference
			// to one of them sees it become empty.
			targetCharaCandidates.Clear ();
			targetCharaDamaged.Clear ();
			targetCharaCollected.Clear ();
			targetCharaCollectExecuted.Clear ();
			matchedCharaCandidates.Clear();
			lastMatchedCharaCandidates.Clear();
			actionCount = 0;
			actionNum = 0;
		}
		/// <summary>
		/// ターゲットキャラ候補情報をもとにターゲットキャラ情報をセット.
		/// </summary>
		public void CopyTargetCharaFromCandidates(int index)
		{
			// An out-of-range index changes nothing and keeps the previous target. For example,
			// with three candidates, index 3 is ignored. On success the status target is set to
			// the same pair.
			if (index >= 0 && index < targetCharaCandidates.Count) {
				targetPartyIndex = targetCharaCandidates [index].partyIndex;
				targetCharaIndex = targetCharaCandidates [index].charaIndex;
				statusTargetPartyIndex = targetPartyIndex;
				statusTargetCharaIndex = targetCharaIndex;
			}
		}
		/// <summary>
		/// ターゲットキャラ候補情報をもとに攻撃済みキャラリスト追加.
		/// </summary>
		public void AddTargetCharaFromCandidatesToDamaged(int index)
		{
			if (index >= 0 && index < targetCharaCandidates.Count) {
				// The same BattleCharaIndex object is added, not a clone, so an edit to it shows
				// in both the candidate list and the damaged list.
				targetCharaDamaged.Add (targetCharaCandidates [index]);
			}
		}
		public void AddTargetCharaFromCandidatesToCollected(int index)
		{
			if (index >= 0 && index < targetCharaCandidates.Count)
			{
				targetCharaCollected.Add(targetCharaCandidates[index]);
			}
		}
		/// <summary>
		/// Uses the same range guard and the same shared-reference add as the damaged and collected
		/// lists.
		/// </summary>
		public void AddTargetCharaFromCandidatesToCollectExecuted(int index)
		{
			if (index >= 0 && index < targetCharaCandidates.Count) {
				targetCharaCollectExecuted.Add (targetCharaCandidates [index]);
			}
		}
		public bool IsContainedInTargetCharaCandidates(int partyIndex, int charaIndex)
		{
			// Matches by field values, so a different instance holding the same pair counts as
			// contained. An empty list gives false.
			return targetCharaCandidates.Exists( x => x.partyIndex == partyIndex && x.charaIndex == charaIndex );
		}
		public bool IsContainedInTargetCharaDamaged(int partyIndex, int charaIndex)
		{
			return targetCharaDamaged.Exists (x => x.partyIndex == partyIndex && x.charaIndex == charaIndex);
		}
		public bool IsContainedInTargetCharaCollected(int partyIndex, int charaIndex)
		{
			return targetCharaCollected.Exists (x => x.partyIndex == partyIndex && x.charaIndex == charaIndex);
		}
		public bool IsContainedInTargetCharaCollectExecuted(int partyIndex, int charaIndex)
		{
			return targetCharaCollectExecuted.Exists (x => x.partyIndex == partyIndex && x.charaIndex == charaIndex);
		}
		public bool IsContainedInMatchedCharaCandidates(int partyIndex, int charaIndex)
		{
			return matchedCharaCandidates.Exists (x => x.partyIndex == partyIndex && x.charaIndex == charaIndex);
		}
		public bool IsContainedInLastMatchedCharaCandidates(int partyIndex, int charaIndex)
		{
			return lastMatchedCharaCandidates.Exists (x => x.partyIndex == partyIndex && x.charaIndex == charaIndex);
		}
		/// <summary>
		/// Returns the position of the first matching pair, or -1 when nothing matches, which
		/// includes an empty list.
		/// </summary>
		public int GetTargetCharaDamagedIndex(int partyIndex, int charaIndex)
		{
			return targetCharaDamaged.FindIndex (x => x.partyIndex == partyIndex && x.charaIndex == charaIndex );
		}
		public int GetTargetCharaCollectedIndex(int partyIndex, int charaIndex)
		{
			return targetCharaCollected.FindIndex (x => x.partyIndex == partyIndex && x.charaIndex == charaIndex);
		}
	}
}
