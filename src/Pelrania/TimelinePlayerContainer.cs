namespace Pelrania
{
	/// <summary>
	/// タイムラインに登場するプレイヤーの入れ物.
	/// </summary>
	public class TimelinePlayerContainer : PlayerContainer
	{
	}
}
