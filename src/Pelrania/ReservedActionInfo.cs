/*
 * Holds one reserved battle action (actor, action index, chosen target and candidate targets) and
 * converts it to and from a dictionary of plain values for saved progress. GetProgressData writes
 * the keys that ParseProgressData reads back, and parsing resets through Clear first, so any
 * missing key leaves its default.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Pelrania
{

	public class ReservedActionInfo
	{
		public string ActorId;
		public int ActionIndex;			// 予約したアクションのインデックス

		public int ActionTargetPartyIndex;	// ターゲットのパーティーインデックス
		public int ActionTargetCharacterIndex;	// ターゲットのキャラクターインデックス

		public List<BattleCharaIndex> ActionTargetCharacterCandidates;	// ターゲットの候補

		/// <summary>
		/// The list must exist before Clear runs, because Clear empties it and would throw
		/// NullReferenceException on a null list.
		/// </summary>
		public ReservedActionInfo()
		{
			ActionTargetCharacterCandidates = new List<BattleCharaIndex>();

			Clear();
		}

		public void Clear()
		{
			ActorId = string.Empty;
			// -1 marks "no action reserved"; GetProgressData then writes only "id" and "action".
			ActionIndex = -1;

			ActionTargetPartyIndex = 0;
			ActionTargetCharacterIndex = 0;
			ActionTargetCharacterCandidates.Clear();
		}

		public IDictionary GetProgressData()
		{
			// 配列に変換
			IDictionary dict = new Dictionary<string, object>();

			dict.Add("id", ActorId);
			dict.Add("action", ActionIndex);

			// Target keys are written only for a reserved action: with ActionIndex -1 the result
			// holds just two entries.
			if(ActionIndex >= 0)
			{
				dict.Add("targetParty", ActionTargetPartyIndex);
				dict.Add("targetChara", ActionTargetCharacterIndex);

				IList list = new List<object>();
				if(ActionTargetCharacterCandidates != null)
				{
					foreach (var item in ActionTargetCharacterCandidates)
					{
						IDictionary data = new Dictionary<string, object>();
						data.Add("party", item.partyIndex);
						data.Add("chara", item.charaIndex);
						list.Add(data);
					}
				}

				// 対象のインデックス情報は数が変わるので配列に
				dict.Add("targetCandidates", list);
			}

			return dict;
		}

		/// <summary>
		/// Null data returns early and keeps the current state. Reading through ToString and
		/// int.Parse accepts numbers stored as int, long or numeric text, but non-numeric text
		/// throws FormatException.
		/// </summary>
		public void ParseProgressData(IDictionary data)
		{
			if(data == null)
			{
				return;
			}
			
			Clear();

			if(data.Contains("id") && data["id"] != null)
			{
				ActorId = data["id"].ToString();
			}

			if(data.Contains("action") && data["action"] != null)
			{
				ActionIndex = int.Parse(data["action"].ToString());
			}
			
			if(data.Contains("targetParty") && data["targetParty"] != null)
			{
				ActionTargetPartyIndex = int.Parse(data["targetParty"].ToString());
			}

			if(data.Contains("targetChara") && data["targetChara"] != null)
			{
				ActionTargetCharacterIndex = int.Parse(data["targetChara"].ToString());
			}
			
			if(data.Contains("targetCandidates") && data["targetCandidates"] != null)
			{
				ActionTargetCharacterCandidates.Clear();

				// A value that is not an IList leaves the candidate list empty.
				IList list = data["targetCandidates"] as IList;
				if(list != null)
				{
					foreach (var item in list)
					{
						// Non-dictionary entries are skipped; a dictionary lacking "party" or
						// "chara" is still added, with that field as new BattleCharaIndex() left
						// it.
						if(item is IDictionary)
						{
							IDictionary dict = item as IDictionary;
							BattleCharaIndex chara = new BattleCharaIndex();
							if(dict.Contains("party") && dict["party"] != null)
							{
								chara.partyIndex = int.Parse(dict["party"].ToString());
							}
							if(dict.Contains("chara") && dict["chara"] != null)
							{
								chara.charaIndex = int.Parse(dict["chara"].ToString());
							}
							ActionTargetCharacterCandidates.Add(chara);
						}
					}
				}
			}
		}
	}
}
