/*
 * Holds the serialized master record for one equipment ID: price, rarity, type, essence,
 * handedness, maximum level, skills, resistances, recipes, per-job level requirements, base stats
 * and per-level increments. EquipmentData copies from or reads these values. The static helpers
 * group all loaded IDs into Weapon, Shield and Armor by ID prefix, list the enum types in each
 * category, and pass ID checks and names on to EquipmentData. The extension methods classify
 * EquipmentItemType by where each value sits in the enum's order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania {
	/// <summary>
	/// 装備品のマスターデータ (ID は "weapon_" / "shield_" / "armor_" で始まる)
	/// </summary>
	public class EquipmentItemData : GameData {

		[SerializeField] private int _Price;
		[SerializeField] private int _Rarity;
		[SerializeField] private EquipmentItemType _Type;
		[SerializeField] private Essence _Essence;
		[SerializeField] private bool _TwoHanded;
		[SerializeField] private int _MaxLevel;
		[SerializeField] private List<string> _Skills;
		[SerializeField] private List<SkillElement> _Resistances;
		[SerializeField] private List<string> _Recipe;
		[SerializeField] private List<string> _LevelUpRecipe;
		[SerializeField] private Dictionary<PlayerJob, int> _LevelReqs;	// 職業毎の装備可能レベル (0 以下は装備不可)
		[SerializeField] private int _HP, _Attack, _Defense, _Magic, _Speed;
		[SerializeField] private int _HPIncrement, _AttackIncrement, _DefenseIncrement, _MagicIncrement, _SpeedIncrement;	// 1 レベル毎の上昇値

		public int Price { get { return _Price; } set { _Price = value; } }
		public int Rarity { get { return _Rarity; } set { _Rarity = value; } }
		public EquipmentItemType Type { get { return _Type; } set { _Type = value; } }
		public Essence Essence { get { return _Essence; } set { _Essence = value; } }
		public bool TwoHanded { get { return _TwoHanded; } set { _TwoHanded = value; } }
		public int MaxLevel { get { return _MaxLevel; } set { _MaxLevel = value; } }
		public List<string> Skills { get { return _Skills; } set { _Skills = value; } }
		public List<SkillElement> Resistances { get { return _Resistances; } set { _Resistances = value; } }
		public List<string> Recipe { get { return _Recipe; } set { _Recipe = value; } }
		public List<string> LevelUpRecipe { get { return _LevelUpRecipe; } set { _LevelUpRecipe = value; } }
		public int HP { get { return _HP; } }
		public int Attack { get { return _Attack; } }
		public int Defense { get { return _Defense; } }
		public int Magic { get { return _Magic; } }
		public int Speed { get { return _Speed; } }
		public int HPIncrement { get { return _HPIncrement; } }
		public int AttackIncrement { get { return _AttackIncrement; } }
		public int DefenseIncrement { get { return _DefenseIncrement; } }
		public int MagicIncrement { get { return _MagicIncrement; } }
		public int SpeedIncrement { get { return _SpeedIncrement; } }

		public int GetLevelReq(PlayerJob job) {
			int level;
			// A missing table or a job without an entry gives 0.
			return (_LevelReqs != null && _LevelReqs.TryGetValue(job, out level)) ? level : 0;
		}

		public bool IsWeapon() { return _Type.IsWeapon(); }

		public static string GetCategoryName() {
			return "Equipment";
		}

		// 武器 / 盾 / 鎧 のサブカテゴリ毎の ID リスト
		public static Dictionary<string, List<string>> GetCategorizedData() {
			// Grouping goes by ID prefix, not by _Type, and an ID with none of the three prefixes
			// is left out.
			var dic = new Dictionary<string, List<string>>() { { "Weapon", new List<string>() }, { "Shield", new List<string>() }, { "Armor", new List<string>() } };
			foreach (string id in DataLoader.GetIDList<EquipmentItemData>()) {
				if (EquipmentData.IsWeapon(id)) { dic["Weapon"].Add(id); }
				else if (EquipmentData.IsShield(id)) { dic["Shield"].Add(id); }
				else if (EquipmentData.IsArmor(id)) { dic["Armor"].Add(id); }
			}
			return dic;
		}

		public static List<EquipmentItemType> GetWeaponTypeList() { return GetTypeList(t => t.IsWeapon()); }
		public static List<EquipmentItemType> GetShieldTypeList() { return GetTypeList(t => t.IsShield()); }
		public static List<EquipmentItemType> GetArmorTypeList() { return GetTypeList(t => t.IsArmor()); }

		static List<EquipmentItemType> GetTypeList(Predicate<EquipmentItemType> match) {
			// Enum.GetValues returns the values in ascending order, and FindAll keeps that order.
			return new List<EquipmentItemType>((EquipmentItemType[])Enum.GetValues(typeof(EquipmentItemType))).FindAll(match);
		}

		public static bool IsValidID(string id) {
			return EquipmentData.IsValidID(id);
		}

		public static string GetDispName(string id) {
			return EquipmentData.GetDispName(id);
		}
	}

	public static class EquipmentItemTypeExtensions {
		/// <summary>
		/// These range tests depend on declaration order: every value up to Cloak counts as armor
		/// and every value from Gauntlets on counts as a weapon, so where a new type is declared
		/// decides its category.
		/// </summary>
		public static bool IsArmor(this EquipmentItemType type) { return type <= EquipmentItemType.Cloak; }
		public static bool IsShield(this EquipmentItemType type) { return type == EquipmentItemType.Shield || type == EquipmentItemType.TowerShield; }
		public static bool IsWeapon(this EquipmentItemType type) { return type >= EquipmentItemType.Gauntlets; }
		// 斬撃系 (刃物) の武器か; それ以外は打撃
		public static bool IsSlashWeapon(this EquipmentItemType type) {
			// Sword, Greatsword, Knife and Spear count as slash weapons; every other weapon
			// strikes.
			return type == EquipmentItemType.Sword || type == EquipmentItemType.Greatsword || type == EquipmentItemType.Knife || type == EquipmentItemType.Spear;
		}
		public static bool IsTwoHanded(this EquipmentItemType type) {
			// Greatsword, Staff and Spear are the two-handed types.
			return type == EquipmentItemType.Greatsword || type == EquipmentItemType.Staff || type == EquipmentItemType.Spear;
		}
	}
}
