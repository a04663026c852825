/*
 * Holds master data for previewing equipment that only fusion can produce; each record gives an
 * essence, a rarity and a type. One helper groups every record ID by its type's category. Another
 * looks up one ID and returns Essence.None, 0 and the default type when the record is missing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// 融合装備のプレビュー用マスターデータ (融合でしか作れない装備の エッセンス・レア度・種類)
	/// </summary>
	public class EquipmentPreviewData : GameData
	{
		[SerializeField] private Essence _Essence;
		[SerializeField] private int _Rarity;
		[SerializeField] private EquipmentItemType _Type;

		// 武器 / 盾 / 鎧 のサブカテゴリ毎の融合装備 ID リスト
		public static Dictionary<string, List<string>> GetFusedEquipmentCategorizedData()
		{
			var dic = new Dictionary<string, List<string>>() { { "Weapon", new List<string>() }, { "Shield", new List<string>() }, { "Armor", new List<string>() } };
			foreach (EquipmentPreviewData data in DataLoader.GetDataAll<EquipmentPreviewData>()) {
				// Any type that is neither a weapon nor a shield goes into Armor, and grouping
				// uses the type rather than an ID prefix, so every record lands in some list.
				dic[data._Type.IsWeapon() ? "Weapon" : data._Type.IsShield() ? "Shield" : "Armor"].Add(data.ID);
			}
			return dic;
		}

		public static void GetPropertyByFusedEquipmentID(string id, out Essence essence, out int rarity, out EquipmentItemType type)
		{
			EquipmentPreviewData data = DataLoader.GetData<EquipmentPreviewData>(id);
			essence = (data != null) ? data._Essence : Essence.None;
			rarity = (data != null) ? data._Rarity : 0;
			type = (data != null) ? data._Type : default(EquipmentItemType);
		}
	}
}
