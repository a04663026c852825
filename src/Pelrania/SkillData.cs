/*
 * Holds one skill's master data: its type, target, element and category, plus a parameter
 * dictionary that stores the effect numbers. The typed getters all read that dictionary through
 * GetParam, which converts each stored object to the type asked for. CreateStatusInfo turns the
 * skill's status effect into a battle status carrying every parameter. The static helpers check
 * IDs and look up display text by ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// スキルのマスターデータ (ID は "skill_" で始まる)
	/// 効果の数値・状態異常などは Parameters に持つ
	/// </summary>
	public class SkillData : GameData
	{
		[SerializeField] private SkillType _Type;
		[SerializeField] private SkillTarget _Target;
		[SerializeField] private SkillElement _Element;
		[SerializeField] private SkillCategory _Category;
		[SerializeField] private Dictionary<SkillParameter, object> _Parameters;

		public SkillType Type { get { return _Type; } set { _Type = value; } }
		public SkillTarget Target { get { return _Target; } set { _Target = value; } }
		public SkillElement Element { get { return _Element; } set { _Element = value; } }
		public SkillCategory Category { get { return _Category; } set { _Category = value; } }
		public Dictionary<SkillParameter, object> Parameters {
			// Created on first read, so reads never return null; setting null is allowed and the
			// next read makes a fresh empty dictionary.
			get { return _Parameters ?? (_Parameters = new Dictionary<SkillParameter, object>()); }
			set { _Parameters = value; }
		}
		/// <summary>
		/// Reads the ChargeTurns parameter, so it is 0 when the skill has none.
		/// </summary>
		public int ChargeTurns { get { return GetChargeTurns(); } }

		public bool HasParameter(SkillParameter param) { return Parameters.ContainsKey(param); }

		// パラメータを取得 (無ければ既定値、列挙は名前から)
		T GetParam<T>(SkillParameter param)
		{
			object value;
			// A missing key or a null value gives the type's default: 0 for int, false for bool,
			// and the member with value 0 for an enum.
			if (!Parameters.TryGetValue(param, out value) || value == null) { return default(T); }
			// Enum values are parsed from the stored object's ToString without regard to case, so
			// a name stored in any letter case maps to the same member; Enum.Parse throws when
			// nothing matches.
			if (typeof(T).IsEnum) { return (T)Enum.Parse(typeof(T), value.ToString(), true); }
			// Other types go through Convert.ChangeType, so a stored long 5 or string "5" both
			// come back as int 5.
			return (T)Convert.ChangeType(value, typeof(T));
		}

		public int GetSuccessRate() { return GetParam<int>(SkillParameter.SuccessRate); }
		public int GetStatusEffectSuccessRate() { return GetParam<int>(SkillParameter.EffectSuccessRate); }
		public int GetEffectTurns() { return GetParam<int>(SkillParameter.EffectTurns); }
		public int GetNumAttacks() { return GetParam<int>(SkillParameter.NumAttacks); }
		public SkillElement GetEffectElement() { return GetParam<SkillElement>(SkillParameter.Element); }
		public Essence GetEssence() { return GetParam<Essence>(SkillParameter.Essence); }
		public int GetPercent() { return GetParam<int>(SkillParameter.Percent); }
		public int GetValue() { return GetParam<int>(SkillParameter.Value); }
		public Parameter GetParameter() { return GetParam<Parameter>(SkillParameter.Stat); }
		public int GetStartTurns() { return GetParam<int>(SkillParameter.StartTurns); }
		public bool IsFixedStartTurns() { return GetParam<bool>(SkillParameter.FixedStartTurns); }
		public int GetChargeTurns() { return GetParam<int>(SkillParameter.ChargeTurns); }

		// 状態異常
		public bool HasStatusEffect() { return HasParameter(SkillParameter.Effect); }
		/// <summary>
		/// Presence is checked first, because GetStatusEffect on a skill with no effect returns the
		/// enum's default member, which could falsely match.
		/// </summary>
		public bool HasStatusEffect(StatusEffect effect) { return HasStatusEffect() && GetStatusEffect() == effect; }
		public bool HasCoverStatusEffect() { return HasStatusEffect() && GetStatusEffect().IsCover(); }
		public StatusEffect GetStatusEffect() { return GetParam<StatusEffect>(SkillParameter.Effect); }

		// このスキルの状態異常を戦闘中の状態として作成する
		public StatusInfo CreateStatusInfo()
		{
			EffectInfo effectInfo = new EffectInfo();
			effectInfo.Effect = GetStatusEffect();
			effectInfo.SourceSkillID = ID;
			effectInfo.DuringBattle = true;
			effectInfo.EffectTurns = GetEffectTurns();
			// Every parameter of the skill is copied, not only the effect-related ones, so the
			// status can read values such as the success rate later.
			foreach (KeyValuePair<SkillParameter, object> item in Parameters) {
				effectInfo.Params.Add(item.Key, item.Value);
			}
			return new StatusInfo(effectInfo);
		}

		public static bool IsValidID(string id)
		{
			// The prefix check is ordinal and case-sensitive, and null or empty IDs are rejected.
			return !string.IsNullOrEmpty(id) && id.StartsWith("skill_", StringComparison.Ordinal);
		}

		public static string GetDispName(string id)
		{
			// The name is the first display text of the "MES_" + id entry; the manual below uses
			// "MES_Manual_" + id the same way.
			return TextMng.GetTextObj("MES_" + id).GetDispText(0);
		}

		public static string GetDispManual(string id)
		{
			return TextMng.GetTextObj("MES_Manual_" + id).GetDispText(0);
		}

		public string GetDispName() { return GetDispName(ID); }
		public string GetDispManual() { return GetDispManual(ID); }

		public static List<SkillElement> GetSkillElementList()
		{
			// Returns a fresh list of every declared element, in the order Enum.GetValues gives
			// (sorted by underlying value).
			return new List<SkillElement>((SkillElement[])Enum.GetValues(typeof(SkillElement)));
		}
	}
}
