/*
 * Builds shop IDs and production slot IDs from town and spot types, and reports a slot's
 * production state from the player's inventory records. A slot with no record is None. A record
 * whose end time is still ahead is Processing; otherwise it is Processed. A record without an end
 * time counts as already finished, because its end time defaults to now. The bazaar helpers return
 * a fresh list on every call, so callers may change it.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
	// 製作の種類 (サーバーの synthesisCount のキー名)
	public enum SynthesisType
	{
		Alchemy = 0,
		Synthesis,
		Strengthen,
		Downgrade,
		Fusion,
		Polish,
	}

	// 製作スロットの状態
	public enum SynthesisState
	{
		None = 0,
		Processing,
		Processed,
	}

	public class ShopDataHelper
	{
		// 店ID: "shop_<街>_<店>" (店名のない施設は null)
		public static string GetShopID(TownType townType, SpotType spotType)
		{
			string spotName = SpotDataHelper.SearchSpotInfoBySpotType(spotType).shopNetName;
			if (townType == TownType.None || string.IsNullOrEmpty(spotName)) {
				return null;
			}
			// Example: town name "north" and spot name "smith" give "shop_north_smith".
			return "shop_" + TownDataHelper.SearchTownInfoByTownType(townType).shopNetName + "_" + spotName;
		}

		// 製作スロットID (InventoryData.SynthesisResults のキー)
		public static string GetSlotID(string shopID, SynthesisType type, int slotIndex)
		{
			// Example: "shop_x_y", Polish and 2 give "shop_x_y_Polish_2"; the type's enum name is
			// used, not its number.
			return shopID + "_" + type.ToString() + "_" + slotIndex.ToString();
		}

		public static SynthesisState GetShopSlotSynthesisState(TownType townType, SpotType spotType, SynthesisType type, int slotIndex)
		{
			Dictionary<string, object> process = InventoryData.Inventory.GetSynthesisProcess(GetShopID(townType, spotType), type, slotIndex);
			if (process == null) {
				return SynthesisState.None;
			}
			// An end time exactly equal to now counts as Processed, since only strictly positive
			// time left means Processing.
			return (TimelineDataHelper.GetTimeLeft(GetEndDateTime(process)) > TimeSpan.Zero) ? SynthesisState.Processing : SynthesisState.Processed;
		}

		public static DateTime GetShopSlotSynthesisEndDateTime(TownType townType, SpotType spotType, SynthesisType type, int slotIndex)
		{
			// With no record this returns the current time, so the caller sees no time left.
			return GetEndDateTime(InventoryData.Inventory.GetSynthesisProcess(GetShopID(townType, spotType), type, slotIndex));
		}

		// endTime のない記録は完了扱い
		static DateTime GetEndDateTime(Dictionary<string, object> process)
		{
			if (process == null || !process.ContainsKey("endTime") || process["endTime"] == null) {
				return DateTimeManager.GetNowDateTimeUtc();
			}
			return TimelineDataHelper.GetDateTimeByNetString(process["endTime"].ToString());
		}

		// バザーの並び替えキー
		public static List<BazaarSortKeyType> GetBazaarSortKeyList()
		{
			return new List<BazaarSortKeyType> {
				BazaarSortKeyType.Category, BazaarSortKeyType.Essence, BazaarSortKeyType.Rarity, BazaarSortKeyType.HP,
				BazaarSortKeyType.Attack, BazaarSortKeyType.Defense, BazaarSortKeyType.Magic, BazaarSortKeyType.Agility,
				BazaarSortKeyType.EnhanceLevel, BazaarSortKeyType.EquipLevel, BazaarSortKeyType.Quantity,
				BazaarSortKeyType.Price, BazaarSortKeyType.DaysLeft,
			};
		}

		// バザーの絞り込みキー (カテゴリ: Weapon / Shield / Armor / Consumable / Ingredient)
		public static List<BazaarSortKeyType> GetBazaarFilterKeyList(string category)
		{
			// Every other category, including Weapon, Shield, Armor and unknown names, gets the
			// equipment filter keys.
			if (category == "Consumable" || category == "Ingredient") {
				return new List<BazaarSortKeyType> {
					BazaarSortKeyType.Rarity, BazaarSortKeyType.Quantity, BazaarSortKeyType.Price, BazaarSortKeyType.DaysLeft,
				};
			}
			return new List<BazaarSortKeyType> {
				BazaarSortKeyType.EquipItemType, BazaarSortKeyType.Essence, BazaarSortKeyType.Rarity, BazaarSortKeyType.HP,
				BazaarSortKeyType.Attack, BazaarSortKeyType.Defense, BazaarSortKeyType.Magic, BazaarSortKeyType.Agility,
				BazaarSortKeyType.EnhanceLevel, BazaarSortKeyType.EquipLevel, BazaarSortKeyType.Skill, BazaarSortKeyType.Resist,
				BazaarSortKeyType.Price, BazaarSortKeyType.DaysLeft,
			};
		}
	}
}
