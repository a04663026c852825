/// <summary>
/// Five stats, Hp = 1 to Speed = 5, with None as the default of 0.
/// </summary>
public enum Parameter
{
	None,
	Hp,
	Attack,
	Defense,
	Magic,
	Speed
}
