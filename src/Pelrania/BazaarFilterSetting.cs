/*
 * Holds the bazaar search filter: plain lists of item types, essences, skills and resistances,
 * plus numeric ranges kept per job for equip levels and per sort-key name for parameters. Each
 * range is a small dictionary that holds a "min" or "max" entry only for a side that is bounded.
 * SetMinMax drops open sides and removes the key when both are open, and GetMinMax fills missing
 * sides back in with int.MinValue or int.MaxValue, so readers always get a complete pair. The
 * Is...Exist checks only look at whether a collection has entries.
 */
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// バザー検索の絞り込み条件 (範囲の未設定側は int.MinValue / int.MaxValue)
	/// </summary>
	public class BazaarFilterSetting
	{
		public List<EquipmentItemType> EquipItemTypes { get; private set; }
		public List<Essence> Essences { get; private set; }
		public List<string> Skills { get; private set; }
		public List<SkillElement> Resistances { get; private set; }
		public List<string> ResistanceStrings { get; private set; }
		public Dictionary<PlayerJob, IDictionary<string, int>> EquipLevels { get; private set; }
		public Dictionary<string, IDictionary<string, int>> Parameters { get; private set; }

		public BazaarFilterSetting()
		{
			ResetAll();
		}

		/// <summary>
		/// ResetAll assigns fresh empty collections instead of clearing the old ones, so a list a
		/// caller got earlier, or passed to a setter, keeps its contents.
		/// </summary>
		public void ResetAll()
		{
			EquipItemTypes = new List<EquipmentItemType>();
			Essences = new List<Essence>();
			Skills = new List<string>();
			Resistances = new List<SkillElement>();
			ResistanceStrings = new List<string>();
			EquipLevels = new Dictionary<PlayerJob, IDictionary<string, int>>();
			Parameters = new Dictionary<string, IDictionary<string, int>>();
		}

		public bool IsEquipItemTypesExist() { return EquipItemTypes.Count > 0; }
		public bool IsEssencesExist() { return Essences.Count > 0; }
		public bool IsSkillsExist() { return Skills.Count > 0; }
		public bool IsResistancesExist() { return Resistances.Count > 0; }
		public bool IsEquipLevelsExist() { return EquipLevels.Count > 0; }
		public bool IsParametersExist() { return Parameters.Count > 0; }

		/// <summary>
		/// The setters keep the caller's list reference, so changes the caller makes to that list
		/// later also change the filter.
		/// </summary>
		public void SetEquipItemTypes(List<EquipmentItemType> list) { EquipItemTypes = list; }
		public void SetEssences(List<Essence> list) { Essences = list; }
		public void SetSkills(List<string> list) { Skills = list; }
		public void SetResistances(List<SkillElement> list) { Resistances = list; }
		public void SetResistanceStrings(List<string> list) { ResistanceStrings = list; }

		public bool IsRangeExist(BazaarSortKeyType key)
		{
			// Parameters is keyed by the enum name string, so IsRangeExist, GetRange and SetRange
			// all go through key.ToString() to reach the same entry.
			return Parameters.ContainsKey(key.ToString());
		}

		public void GetRange(BazaarSortKeyType key, out int min, out int max)
		{
			IDictionary<string, int> range;
			// TryGetValue leaves range null when the key is missing, and GetMinMax turns that into
			// the full int range.
			Parameters.TryGetValue(key.ToString(), out range);
			GetMinMax(range, out min, out max);
		}

		public void SetRange(BazaarSortKeyType key, int min, int max)
		{
			SetMinMax(Parameters, key.ToString(), min, max);
		}

		public void GetEquipLevels(PlayerJob job, out int min, out int max)
		{
			IDictionary<string, int> range;
			EquipLevels.TryGetValue(job, out range);
			GetMinMax(range, out min, out max);
		}

		public void SetEquipLevels(PlayerJob job, int min, int max)
		{
			SetMinMax(EquipLevels, job, min, max);
		}

		// 範囲は {"min", "max"}、未設定の側は持たない
		static void GetMinMax(IDictionary<string, int> range, out int min, out int max)
		{
			// Example: a stored range {"max": 50} gives min = int.MinValue and max = 50.
			min = (range != null && range.ContainsKey("min")) ? range["min"] : int.MinValue;
			max = (range != null && range.ContainsKey("max")) ? range["max"] : int.MaxValue;
		}

		static void SetMinMax<T>(Dictionary<T, IDictionary<string, int>> dic, T key, int min, int max)
		{
			Dictionary<string, int> range = new Dictionary<string, int>();
			// A bound equal to its sentinel counts as unset, so passing int.MinValue or
			// int.MaxValue clears that side.
			if (min > int.MinValue) {
				range["min"] = min;
			}
			if (max < int.MaxValue) {
				range["max"] = max;
			}
			// With both sides open the key is removed, so SetRange(key, int.MinValue,
			// int.MaxValue) makes IsRangeExist false and lowers the count seen by
			// IsParametersExist or IsEquipLevelsExist.
			if (range.Count > 0) {
				dic[key] = range;
			} else {
				dic.Remove(key);
			}
		}
	}
}
