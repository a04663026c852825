/*
 * Stores an ingredient item's price, rarity and recipe as serialized GameData fields. Static
 * helpers provide its category map, ID prefix check, and localized name and manual lookups through
 * TextMng. IsPseudoID separately recognizes the GameConst IDs for gold, keys and battle coins.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania {
	public class IngredientItemData : GameData {
	
		[SerializeField] private int _Price;
		[SerializeField] private int _Rarity;
		[SerializeField] private List<string> _Recipe;

		public IngredientItemData() {
		}
		
		public int Price {
			get {
				return this._Price;
			}
			set {
				this._Price = value;
			}
		}
		
		public int Rarity {
			get {
				return this._Rarity;
			}
			set {
				this._Rarity = value;
			}
		}
		
		public List<string> Recipe {
			get {
				return this._Recipe;
			}
			set {
				this._Recipe = value;
			}
		}

		public static string GetCategoryName() {
			return "Ingredient";
		}

		public static Dictionary<string, List<string>> GetCategorizedData() {
			return new Dictionary<string, List<string>>() {
				{ "Ingredient", DataLoader.GetIDList<IngredientItemData>() }
			};
		}

		public static bool IsValidID(string id) {
			// A null or empty id gives false instead of throwing inside StartsWith.
			if (string.IsNullOrEmpty(id)) {
				return false;
			}
			return id.StartsWith("ingredient_", StringComparison.Ordinal);
		}
		
		public static bool IsPseudoID(string id) {
			// Only these three GameConst IDs return true, compared by string equality; every other
			// id returns false.
			if (id == GameConst.GOLD_ITEM_ID) {
				return true;
			} else if (id == GameConst.KEY_ITEM_ID) {
				return true;
			} else if (id == GameConst.BATTLE_COIN_ITEM_ID) {
				return true;
			}
			return false;
		}
		
		public static string GetDispName(string id, bool plural=false) {
			// The key is MES_ plus the id, with _Plural appended when plural is true.
			return TextMng.GetTextObj("MES_" + id + (plural ? "_Plural" : String.Empty)).GetDispText(0);
		}

		public static string GetDispManual(string id) {
			return TextMng.GetTextObj("MES_Manual_" + id).GetDispText(0);
		}
	}
}
