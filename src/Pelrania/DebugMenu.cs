/*
 * A single instance is created when the type is first used, and its two ID lists are public fields
 * that callers fill and read directly.
 */
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// デバッグ用の設定 (決闘の対戦相手指定、ID一覧)
	/// </summary>
	public class DebugMenu
	{
		private static DebugMenu instance_ = new DebugMenu();
		public static DebugMenu GetInstance() { return instance_; }

		public List<string> BattleLeagueEnemyID = new List<string>();
		public List<string> PlayerIDs = new List<string>();
	}
}
