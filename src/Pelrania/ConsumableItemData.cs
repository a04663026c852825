/*
 * Holds a consumable item's price, rarity, recipe list and skill target as serialized GameData
 * fields. It has the same static category, ID-prefix and localized text helpers as the other item
 * data classes shown. CreateStatusInfo asks BattleUty whether the item's ID has consumable effects
 * and, if it does, wraps each EffectInfo in a StatusInfo.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania {
	public class ConsumableItemData : GameData {
	
		[SerializeField] private int _Price;
		[SerializeField] private int _Rarity;
		[SerializeField] private List<string> _Recipe;
		[SerializeField] private SkillTarget _Target;
		
		public ConsumableItemData() {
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
		
		public SkillTarget Target {
			get {
				return this._Target;
			}
			set {
				this._Target = value;
			}
		}

		public static string GetCategoryName() {
			return "Consumable";
		}

		public static Dictionary<string, List<string>> GetCategorizedData() {
			return new Dictionary<string, List<string>>() {
				{ "Consumable", DataLoader.GetIDList<ConsumableItemData>() }
			};
		}
		
		public static bool IsValidID(string id) {
			// A null or empty id returns false before StartsWith runs, so unchecked strings can be
			// passed in.
			if (string.IsNullOrEmpty(id)) {
				return false;
			}
			return id.StartsWith("consumable_", StringComparison.Ordinal);
		}

		public static string GetDispName(string id, bool plural=false) {
			return TextMng.GetTextObj("MES_" + id + (plural ? "_Plural" : String.Empty)).GetDispText(0);
		}

		public static string GetDispManual(string id) {
			return TextMng.GetTextObj("MES_Manual_" + id).GetDispText(0);
		}

		public IList<StatusInfo> CreateStatusInfo() {
			// When the ID has no consumable effect this returns null rather than an empty list, so
			// callers must check for null. Otherwise it builds one StatusInfo per EffectInfo, in
			// the order BattleUty returns them.
			if (BattleUty.IsConsumableEffectConsumableID(this.ID)) {
				IList<StatusInfo> statusInfoList = new List<StatusInfo>();
				IList<EffectInfo> effectInfoList = BattleUty.GetConsumableEffect(this.ID);
				foreach (var effectInfo in effectInfoList) {
					statusInfoList.Add(new StatusInfo(effectInfo));
				}
				return statusInfoList;
			}
			return null;
		}
	}
}
