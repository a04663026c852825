/*
 * Caches each shop's stock from a server response in a static table keyed by shop ID, along with
 * static production times. AddShopData parses one response and replaces any earlier entry for the
 * same ID. GetCategorizedData then groups a shop's item IDs into named lists for display,
 * splitting equipment into weapons and protectors.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// 店の品揃え (world/getshop の "shop") と、ログイン時に届く製作時間 (分)
	/// </summary>
	public class ShopData
	{
		public static Dictionary<string, ShopData> ShopList = new Dictionary<string, ShopData>();
		public static int AlchemyTime;
		public static int DowngradeTime;
		public static int PolishTime;

		/// <summary>
		/// Price multiplier; stays 1 when the response has no markup.
		/// </summary>
		public float Markup = 1f;
		public List<string> EquipmentItems = new List<string>();
		public List<string> ConsumableItems = new List<string>();
		public List<string> IngredientItems = new List<string>();

		public static bool ValidDataExists(string shopID)
		{
			return !string.IsNullOrEmpty(shopID) && ShopList.ContainsKey(shopID) && ShopList[shopID] != null;
		}

		// getshop のコールバック: {"shop": {"id", "markup", "equipment": [], "consumables": [], "ingredients": []}}
		public static void AddShopData(IDictionary<string, object> response)
		{
			IDictionary<string, object> shop = response.ContainsKey("shop") ? response["shop"] as IDictionary<string, object> : null;
			// A response without a shop object or an ID is ignored and leaves the table unchanged.
			if (shop == null || !shop.ContainsKey("id") || shop["id"] == null) {
				return;
			}
			ShopData data = new ShopData();
			if (shop.ContainsKey("markup") && shop["markup"] != null) {
				// Convert.ToSingle accepts any convertible number, whether it was parsed as an
				// integer or as a floating-point value.
				data.Markup = Convert.ToSingle(shop["markup"]);
			}
			data.EquipmentItems = ToIDList(shop, "equipment");
			data.ConsumableItems = ToIDList(shop, "consumables");
			data.IngredientItems = ToIDList(shop, "ingredients");
			ShopList[shop["id"].ToString()] = data;
		}

		static List<string> ToIDList(IDictionary<string, object> shop, string key)
		{
			List<string> list = new List<string>();
			// A missing key, or a value that isn't a list, yields an empty list rather than null.
			if (shop.ContainsKey(key) && shop[key] is IList<object>) {
				foreach (object id in (IList<object>)shop[key]) {
					list.Add(id.ToString());
				}
			}
			return list;
		}

		// カテゴリ名ごとのアイテムIDリスト (装備は武器 / 防具)
		public static Dictionary<string, List<string>> GetCategorizedData(string shopID, bool isSort, bool useEquipment, bool useConsumable, bool useIngredient)
		{
			Dictionary<string, List<string>> results = new Dictionary<string, List<string>>();
			if (!ValidDataExists(shopID)) {
				return results;
			}
			ShopData data = ShopList[shopID];
			if (useEquipment) {
				// Each equipment ID goes into exactly one of the two lists.
				results.Add("Weapon", data.EquipmentItems.FindAll(x => EquipmentData.IsWeapon(x)));
				results.Add("Protector", data.EquipmentItems.FindAll(x => !EquipmentData.IsWeapon(x)));
			}
			if (useConsumable) {
				// Copies are used, so the sorting below never reorders the cached data; FindAll
				// above already returns new lists.
				results.Add("Consumable", new List<string>(data.ConsumableItems));
			}
			if (useIngredient) {
				results.Add("Ingredient", new List<string>(data.IngredientItems));
			}
			if (isSort) {
				foreach (List<string> list in results.Values) {
					// Ordinal and case-insensitive, so "b" sorts before "C".
					list.Sort(StringComparer.OrdinalIgnoreCase);
				}
			}
			return results;
		}
	}
}
