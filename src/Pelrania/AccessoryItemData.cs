/*
 * Holds one accessory item's serialized price, rarity, resource name, type and unisex flag on top
 * of GameData. Static helpers build a category-to-ID map from DataLoader, check an ID's prefix,
 * and fetch localized name and manual text from TextMng by key. The instance properties only read
 * and write their backing fields, except ResourceName.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania {
	public class AccessoryItemData : GameData {
	
		[SerializeField] private int _Price;
		[SerializeField] private int _Rarity;
		[SerializeField] private string _ResourceName;
		[SerializeField] private AccessoryItemType _Type;
		[SerializeField] private bool _IsUnisex;
		
		public AccessoryItemData() {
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
		
		public string ResourceName {
			get {
				// An unset or empty resource name falls back to ID; for example, ID accessory_ring
				// with an empty _ResourceName returns accessory_ring.
				return String.IsNullOrEmpty(this._ResourceName) ? this.ID : this._ResourceName;
			}
			set {
				this._ResourceName = value;
			}
		}
		
		public AccessoryItemType Type {
			get {
				return this._Type;
			}
			set {
				this._Type = value;
			}
		}
		
		public bool IsUnisex {
			get {
				return this._IsUnisex;
			}
			set {
				this._IsUnisex = value;
			}
		}

		public static string GetCategoryName() {
			return "Accessory";
		}

		public static Dictionary<string, List<string>> GetCategorizedData() {
			return new Dictionary<string, List<string>>() {
				{ "Accessory", DataLoader.GetIDList<AccessoryItemData>() }
			};
		}

		public static bool IsValidID(string id) {
			// The ordinal comparison ignores culture and is case-sensitive, so the prefix must be
			// lowercase exactly as written.
			return id.StartsWith("accessory_", StringComparison.Ordinal);
		}

		public static string GetDispManual(string id) {
			return TextMng.GetTextObj("MES_Manual_" + id).GetDispText(0);
		}

		public static string GetDispName(string id, bool plural=false) {
			// The key is MES_ plus the id, with _Plural appended when plural is true; for example,
			// accessory_ring with plural gives MES_accessory_ring_Plural.
			return TextMng.GetTextObj("MES_" + id + (plural ? "_Plural" : String.Empty)).GetDispText(0);
		}
	}
}
