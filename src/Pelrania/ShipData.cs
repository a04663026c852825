/*
 * Keeps the ship fare for each destination town, and an IsShipSell flag, on the static Ship
 * instance. SetupShipMoveCosts replaces the fare table from a server dictionary keyed by town
 * names that carry a "town_" prefix.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
	public class ShipData
	{
		public static ShipData Ship;

        public Dictionary<TownType, int> ShipMoveCosts { get; private set; }

        public bool IsShipSell { get; set; }

		static ShipData()
		{
            Ship = new ShipData();

            Ship.ShipMoveCosts = new Dictionary<TownType, int>();
            Ship.IsShipSell = false;
		}

		private ShipData()
		{
		}

		public static void SetupShipMoveCosts (System.Collections.Generic.IDictionary<string, object> costs)
		{
            if (Ship == null)
                return;

            Ship.ShipMoveCosts.Clear ();

            foreach (KeyValuePair<string, object> kvp in costs)
            {
                string townName = kvp.Key.Replace ("town_", string.Empty);

                // Replace removes every "town_" occurrence, not only the leading one. Enum.Parse
                // is case-sensitive here, and an unknown town or a non-integer cost throws,
                // leaving the table partly filled.
                Ship.ShipMoveCosts.Add ((TownType)Enum.Parse (typeof (TownType), townName), int.Parse (kvp.Value.ToString ()));
            }
		}
	}
}
