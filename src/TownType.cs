/// <summary>
/// 街の種別. The value indexes the town position tables; the name names the event objects and texts.
/// </summary>
public enum TownType
{
	None = 0,
	town_none = None,	// 指定なし (debug config)
	Nappar,
	Canah,
	Darban,
	Appeldam,
	Hojhogg,
}
