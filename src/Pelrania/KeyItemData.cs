using UnityEngine;
using System;
using System.Collections.Generic;
using solritor;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Pelrania {
	public class KeyItemData : GameData {
	
		[SerializeField] private int _Price;
		[SerializeField] private int _Rarity;
		[SerializeField] private bool _Stealable;
		
		public KeyItemData() {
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
		
		public bool Stealable {
			get {
				return this._Stealable;
			}
			set {
				this._Stealable = value;
			}
		}
		
		public static string GetCategoryName() {
			return "KeyItem";
		}
		
		public static Dictionary<string, List<string>> GetCategorizedData() {
			return new Dictionary<string, List<string>>() {
				{ "KeyItem", DataLoader.GetIDList<KeyItemData>() }
			};
		}

		public static bool IsValidID(string id) {
			return id.StartsWith("key_", StringComparison.Ordinal);
		}
	}
}
