/*
 * Base for the platform identifiers. A subclass fills the two protected fields in SetupIdentifier,
 * and the getters return them either bare or prefixed with Header.
 */
using UnityEngine;
using System.Net.NetworkInformation;
using solritor;

namespace Pelrania{
	public abstract class IdentificationBase {
		public abstract void SetupIdentifier();

		protected virtual string Header{ get{ return string.Empty; } }

		protected string identifier_ = string.Empty;
		protected string identifier2_ = string.Empty;

		public string GetIdentifier() {
			return identifier_;
		}

		public string GetSecondaryIdentifier() {
			return identifier2_;
		}

		/// <summary>
		/// The result is only the Header when SetupIdentifier has not set identifier_.
		/// </summary>
		public string GetIdentifierWithHeader() {
			return Header + identifier_;
		}

		public string GetSecondaryIdentifierWithHeader() {
			return Header + identifier2_;
		}
	}
}
