/*
 * Leaves both identifiers empty, and the header is empty too, so all four getters return empty
 * strings.
 */
using UnityEngine;
using System.Net.NetworkInformation;

namespace Pelrania{
	public class IdentificationDummy : IdentificationBase {
		protected override string Header{ get{ return string.Empty; } }

		public override void SetupIdentifier() {
			identifier_ = string.Empty;
			identifier2_ = identifier_;
		}
	}
}
