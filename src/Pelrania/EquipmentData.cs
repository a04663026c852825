/*
 * Represents one owned or listed item. Built from an equipment ID, it copies the price, rarity,
 * essence, type, skills and resistances out of master data into its own fields; CompleteProperty
 * does the same for consumables, ingredients and accessories, but copies only price, rarity and,
 * for accessories, the resource name. ParseEquipment builds an instance from a server dictionary:
 * it constructs it, completes it from master data, and then overwrites the result with server
 * level, essence, skills, resistances and optional bazaar fields. Stats are computed on each read
 * from master data plus per-level increments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
	/// <summary>
	/// 所持品 1 個分のデータ (装備品: ID + キー + マスターデータ、装備以外のアイテムは CompleteProperty で補完)
	/// バザーの出品情報もここに持つ
	/// </summary>
	public class EquipmentData
	{
		EquipmentItemData itemData_;
		string resourceName_;
		List<string> skills_ = new List<string>();
		List<SkillElement> resistances_ = new List<SkillElement>();

		public string EquipmentID { get; private set; }
		public string EquipmentKey { get; private set; }
		public int Level { get; set; }
		public int Price { get; set; }
		public int Rarity { get; set; }
		public Essence Essence { get; set; }
		public EquipmentItemType Type { get; set; }
		public bool TwoHanded { get; set; }
		// バザー
		public string ArticleKey { get; set; }
		public string SellerID { get; set; }
		public string Comment { get; set; }
		public int Quantity { get; set; }
		public float Fee { get; set; }
		public bool ForSale { get; set; }
		public bool Expired { get; set; }
		public DateTime OfferedDate { get; set; }

		public EquipmentData(string id, string key = "")
		{
			// A null id or key becomes an empty string, so the later prefix checks never see null.
			EquipmentID = id ?? string.Empty;
			EquipmentKey = key ?? string.Empty;
			// Only bazaar parsing overrides this default.
			Quantity = 1;
			// 装備品はマスターデータの属性を持つ (初期装備などはこの形でしか作られない)
			if (IsValidID(EquipmentID)) {
				EquipmentItemData = DataLoader.GetData<EquipmentItemData>(EquipmentID);
			}
		}

		// マスターデータ (設定時に価格・レア度などをコピー)
		public EquipmentItemData EquipmentItemData {
			get { return itemData_; }
			set {
				itemData_ = value;
				// Setting null clears only itemData_: the copied price and rarity stay, while the
				// master-derived stats drop to 0.
				if (value == null) { return; }
				Price = value.Price;
				Rarity = value.Rarity;
				Essence = value.Essence;
				Type = value.Type;
				TwoHanded = value.TwoHanded;
				// Copies the lists so that changing this item's skills or resistances leaves the
				// master data unchanged.
				skills_ = new List<string>(value.Skills);
				resistances_ = new List<SkillElement>(value.Resistances);
			}
		}

		public string ResourceName {
			// Falls back to the ID unless a name was set, for example by CompleteProperty for
			// accessories.
			get { return string.IsNullOrEmpty(resourceName_) ? EquipmentID : resourceName_; }
			set { resourceName_ = value; }
		}

		public List<string> Skills { get { return skills_; } }
		public List<SkillElement> Resistances { get { return resistances_; } }
		/// <summary>
		/// Returns the master's own list when master data exists, and a new empty list otherwise.
		/// </summary>
		public List<string> Recipe { get { return itemData_ != null ? itemData_.Recipe : new List<string>(); } }
		public List<string> LevelUpRecipe { get { return itemData_ != null ? itemData_.LevelUpRecipe : new List<string>(); } }
		public int MaxLevel { get { return itemData_ != null ? itemData_.MaxLevel : 0; } }

		// 能力値はレベル分の上昇値を加える
		public int HPIncrement { get { return itemData_ != null ? itemData_.HPIncrement : 0; } }
		public int AttackIncrement { get { return itemData_ != null ? itemData_.AttackIncrement : 0; } }
		public int DefenseIncrement { get { return itemData_ != null ? itemData_.DefenseIncrement : 0; } }
		public int MagicIncrement { get { return itemData_ != null ? itemData_.MagicIncrement : 0; } }
		public int SpeedIncrement { get { return itemData_ != null ? itemData_.SpeedIncrement : 0; } }
		/// <summary>
		/// With a base HP of 10, an increment of 3 and Level 2, the result is 10 + 3 × 2 = 16.
		/// </summary>
		public int HP { get { return itemData_ != null ? itemData_.HP + HPIncrement * Level : 0; } }
		public int Attack { get { return itemData_ != null ? itemData_.Attack + AttackIncrement * Level : 0; } }
		public int Defense { get { return itemData_ != null ? itemData_.Defense + DefenseIncrement * Level : 0; } }
		public int Magic { get { return itemData_ != null ? itemData_.Magic + MagicIncrement * Level : 0; } }
		public int Speed { get { return itemData_ != null ? itemData_.Speed + SpeedIncrement * Level : 0; } }

		public BattlePower BasePower {
			get {
				BattlePower power = new BattlePower();
				power.Hp = power.MaxHp = HP;
				power.Attack = Attack;
				power.Defense = Defense;
				power.Magic = Magic;
				power.Agility = Speed;
				return power;
			}
		}

		public int GetLevelReq(PlayerJob job) { return itemData_ != null ? itemData_.GetLevelReq(job) : 0; }

		/// <summary>
		/// Without master data MaxLevel is 0, so such an item is never strengthenable.
		/// </summary>
		public bool IsStrengthenable() { return Level < MaxLevel; }
		public bool IsDowngradable() { return Rarity > 1; }
		/// <summary>
		/// True only when the item has exactly four skills.
		/// </summary>
		public bool IsPolishable() { return skills_.Count == 4; }

		public bool IsValidID() { return IsValidID(EquipmentID); }
		public bool IsWeapon() { return IsWeapon(EquipmentID); }
		public bool IsShield() { return IsShield(EquipmentID); }
		public bool IsArmor() { return IsArmor(EquipmentID); }

		// 強化レベルがあれば "+N" を付ける
		public string GetDispName()
		{
			// At Level 3 the display name ends in "+3"; at level 0 there is no suffix.
			return GetDispName(EquipmentID) + (Level > 0 ? "+" + Level : string.Empty);
		}

		public EquipmentData Clone()
		{
			// MemberwiseClone shares itemData_ and the string fields; the two lists are copied so
			// the clone's skills and resistances are independent.
			EquipmentData e = (EquipmentData)MemberwiseClone();
			e.skills_ = new List<string>(skills_);
			e.resistances_ = new List<SkillElement>(resistances_);
			return e;
		}

		// ID の種類に応じてマスターデータから属性を補完する (装備以外のアイテムは価格・レア度)
		public void CompleteProperty()
		{
			// The equipment branch replaces every copied field, skills included; the other
			// branches touch only price, rarity and resource name.
			if (IsValidID(EquipmentID)) {
				EquipmentItemData = DataLoader.GetData<EquipmentItemData>(EquipmentID);
			} else if (ConsumableItemData.IsValidID(EquipmentID)) {
				ConsumableItemData d = DataLoader.GetData<ConsumableItemData>(EquipmentID);
				if (d != null) { Price = d.Price; Rarity = d.Rarity; }
			} else if (IngredientItemData.IsValidID(EquipmentID)) {
				IngredientItemData d = DataLoader.GetData<IngredientItemData>(EquipmentID);
				if (d != null) { Price = d.Price; Rarity = d.Rarity; }
			} else if (AccessoryItemData.IsValidID(EquipmentID)) {
				AccessoryItemData d = DataLoader.GetData<AccessoryItemData>(EquipmentID);
				if (d != null) { Price = d.Price; Rarity = d.Rarity; resourceName_ = d.ResourceName; }
			}
		}

		/// <summary>
		/// サーバーの装備 1 個分 {id, key[, level, essence, skills, resistances]} を読む
		/// isBazaar: 出品情報 {sellerID, price, quantity, message, fee, offeredDate, sold, expired} も読む
		/// </summary>
		public static EquipmentData ParseEquipment(IDictionary<string, object> dic, bool isBazaar)
		{
			// A key missing from the server data leaves the value taken from master data.
			EquipmentData e = new EquipmentData(Str(dic, "id"), Str(dic, "key"));
			e.CompleteProperty();
			object o;
			if (dic.TryGetValue("level", out o) && o != null) { e.Level = Convert.ToInt32(o); }
			// The name is matched without regard to case; an unknown name makes Enum.Parse throw.
			if (dic.TryGetValue("essence", out o) && o != null) { e.Essence = (Essence)Enum.Parse(typeof(Essence), o.ToString(), true); }
			// Server skills replace the master-copied list as a whole.
			if (dic.TryGetValue("skills", out o) && o is IList<object>) { e.skills_ = ((IList<object>)o).Select(x => x.ToString()).ToList(); }
			if (dic.TryGetValue("resistances", out o) && o is IList<object>) {
				e.resistances_ = ((IList<object>)o).Select(x => (SkillElement)Enum.Parse(typeof(SkillElement), x.ToString(), true)).ToList();
			}
			if (isBazaar) {
				e.SellerID = Str(dic, "sellerID");
				e.Comment = Str(dic, "message");
				if (dic.TryGetValue("price", out o) && o != null) { e.Price = Convert.ToInt32(o); }
				if (dic.TryGetValue("quantity", out o) && o != null) { e.Quantity = Convert.ToInt32(o); }
				if (dic.TryGetValue("fee", out o) && o != null) { e.Fee = Convert.ToSingle(o); }
				// RoundtripKind keeps the DateTime kind that the string's offset or Z suffix
				// gives.
				if (dic.TryGetValue("offeredDate", out o) && o != null) { e.OfferedDate = DateTime.Parse(o.ToString(), null, System.Globalization.DateTimeStyles.RoundtripKind); }
				// An item counts as for sale unless "sold" is present and true, so a missing key
				// means it is for sale.
				e.ForSale = !(dic.TryGetValue("sold", out o) && o != null && Convert.ToBoolean(o));
				e.Expired = dic.TryGetValue("expired", out o) && o != null && Convert.ToBoolean(o);
			}
			return e;
		}

		static string Str(IDictionary<string, object> dic, string name)
		{
			object o;
			// Returns an empty string when the key is missing or its value is null.
			return (dic.TryGetValue(name, out o) && o != null) ? o.ToString() : string.Empty;
		}

		/// <summary>
		/// An ordinal prefix test, so "Weapon_x" is not a weapon.
		/// </summary>
		public static bool IsWeapon(string id) { return id != null && id.StartsWith("weapon_", StringComparison.Ordinal); }
		public static bool IsShield(string id) { return id != null && id.StartsWith("shield_", StringComparison.Ordinal); }
		public static bool IsArmor(string id) { return id != null && id.StartsWith("armor_", StringComparison.Ordinal); }
		public static bool IsValidID(string id) { return IsWeapon(id) || IsShield(id) || IsArmor(id); }

		// 装備品または (キーアイテム以外の) アイテムの ID か
		public static bool IsValidIDAsItem(string id)
		{
			return IsValidID(id) || ConsumableItemData.IsValidID(id) || IngredientItemData.IsValidID(id) || AccessoryItemData.IsValidID(id);
		}

		public static string GetDispName(string id, bool plural = false)
		{
			if (IsValidID(id)) {
				// Equipment text keys are "MES_Equip_" + id; other items use "MES_" + id, with
				// "_Plural" appended when plural is set.
				return TextMng.GetTextObj("MES_Equip_" + id).GetDispText(0);
			}
			return TextMng.GetTextObj("MES_" + id + (plural ? "_Plural" : string.Empty)).GetDispText(0);
		}

		public static int GetStandardPrice(string id)
		{
			// Builds a temporary instance to reuse the completion logic; an unknown ID gives a
			// price of 0.
			EquipmentData e = new EquipmentData(id);
			e.CompleteProperty();
			return e.Price;
		}

		public static string GetStandardResourceName(string id)
		{
			EquipmentData e = new EquipmentData(id);
			e.CompleteProperty();
			return e.ResourceName;
		}
	}
}
