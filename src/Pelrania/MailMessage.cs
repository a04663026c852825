/*
 * Holds one parsed mail message: a name, per-locale titles and bodies, reward amounts for gold,
 * chest keys, battle coins and an item, an event flag name and value, and send and expiration
 * times. The reward checks count a positive amount or a non-empty item ID as a reward. The text
 * getters pick the entry for LocaleManager's current locale. IsExpired compares the expiration
 * time with DateTimeManager's current time in UTC.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania {
	public class MailMessage {
		private string _ID;
		private string _Name;
		private Dictionary<string, string> _Titles = new Dictionary<string, string>();
		private Dictionary<string, string> _Bodies = new Dictionary<string, string>();
		private int _Gold;
		private int _ChestKey;
		private int _BattleCoin;
		private string _ItemId;
		private int _ItemQuantity;
		private string _EventFlagName;
		private string _EventFlagValue;
		/// <summary>
		/// A tick value of zero marks an unset date; IsExpired treats that value as never expiring.
		/// </summary>
		private DateTime _SendDate = new DateTime(0);
		private DateTime _ExpirationDate = new DateTime(0);

		public MailMessage() {
		}

		public string ID {
			get {
				return this._ID;
			}
			set {
				this._ID = value;
			}
		}

		public string Name {
			get {
				return this._Name;
			}
			set {
				this._Name = value;
			}
		}

		public int Gold {
			get {
				return this._Gold;
			}
			set {
				this._Gold = value;
			}
		}

		public int ChestKey {
			get {
				return this._ChestKey;
			}
			set {
				this._ChestKey = value;
			}
		}

		public int BattleCoin {
			get {
				return this._BattleCoin;
			}
			set {
				this._BattleCoin = value;
			}
		}

		public string ItemId {
			get {
				return this._ItemId;
			}
			set {
				this._ItemId = value;
			}
		}

		public int ItemQuantity {
			get {
				return this._ItemQuantity;
			}
			set {
				this._ItemQuantity = value;
			}
		}

		public string EventFlagName {
			get {
				return this._EventFlagName;
			}
			set {
				this._EventFlagName = value;
			}
		}

		public string EventFlagValue {
			get {
				return this._EventFlagValue;
			}
			set {
				this._EventFlagValue = value;
			}
		}

		public Dictionary<string, string> Titles {
			get {
				return this._Titles;
			}
			private set {
				this._Titles = value;
			}
		}

		public Dictionary<string, string> Bodies {
			get {
				return this._Bodies;
			}
			private set {
				this._Bodies = value;
			}
		}

		public DateTime SendDate {
			get {
				return this._SendDate;
			}
			set {
				this._SendDate = value;
			}
		}

		public DateTime ExpirationDate {
			get {
				return this._ExpirationDate;
			}
			set {
				this._ExpirationDate = value;
			}
		}

		public bool IsRewardExist() {
			// True if any one reward kind is present; for example, Gold 0, ChestKey 2 and no item
			// gives true through the key check.
			return this.IsRewardGoldExist() || this.IsRewardItemExist() || this.IsRewardKeyExist() || IsRewardBattleCoinExist();
		}

		public bool IsRewardGoldExist() {
			return this._Gold > 0;
		}

		public bool IsRewardKeyExist() {
			return this._ChestKey > 0;
		}

		public bool IsRewardBattleCoinExist() {
			return this._BattleCoin > 0;
		}

		public bool IsRewardItemExist() {
			// ItemQuantity is not checked, so an item ID with a quantity of zero still counts as a
			// reward.
			return !string.IsNullOrEmpty(this._ItemId);
		}

		public string GetTitle() {
			string locale = LocaleManager.GetLocale();
			// A missing locale, a missing entry or a null stored value all give an empty string,
			// never null.
			if (!string.IsNullOrEmpty(locale) && this._Titles != null && this._Titles.ContainsKey(locale)) {
				return this._Titles[locale] ?? string.Empty;
			} else {
				return string.Empty;
			}
		} 

		public string GetBody() {
			string locale = LocaleManager.GetLocale();
			if (!string.IsNullOrEmpty(locale) && this._Bodies != null && this._Bodies.ContainsKey(locale)) {
				return this._Bodies[locale] ?? string.Empty;
			} else {
				return string.Empty;
			}
		}

		public bool IsExpired() {
			// The comparison is inclusive: a message whose expiration equals the current UTC time
			// is already expired.
			if (this._ExpirationDate != new DateTime(0)) {
				return this._ExpirationDate <= DateTimeManager.GetNowDateTime().ToUniversalTime();
			}
			return false;
		}

	}
}
