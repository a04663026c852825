/*
 * Holds one dungeon battle's floor, turn limit and opponent list. PreDestroy releases every
 * non-null opponent and then nulls the list, so GetOpponentNum reports 0 afterwards and a second
 * PreDestroy does nothing.
 */
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// ダンジョン内バトル一戦分のデータ.
	/// </summary>
	public class DungeonBattleData
	{
		public int Floor { get; set; }
		public int TurnLimit { get; set; }
		public List<DungeonOpponentData> Opponents { get; set; }

		public int GetOpponentNum()
		{
			return (Opponents != null) ? Opponents.Count : 0;
		}

		public void PreDestroy()
		{
			if (Opponents != null) {
				foreach (DungeonOpponentData opponent in Opponents) {
					if (opponent != null) {
						opponent.PreDestroy();
					}
				}
				Opponents = null;
			}
		}
	}
}
