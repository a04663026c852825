namespace Pelrania
{
	/// <summary>
	/// イベントフラグ名. Only the names are used, as flag keys.
	/// </summary>
	public class EventFlagDefine
	{
		public enum GOD03 { ClearSeabirdsRoost }
		public enum GOD04 { ClearAbandonedMine, ClearAbandonedMine_Informer, ClearUndergroundTemple, HalfClearUndergroundTemple, OpenPyramid }
		public enum GOD05 { FirstWorldMap, ToCanah, GoingToCanah, GoingToCanah2, WelcomeCanah, ToDarban, ToAppeldam, ToHojhogg }
	}
}
