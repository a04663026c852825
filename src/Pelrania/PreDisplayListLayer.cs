namespace Pelrania
{
	/// <summary>
	/// 表示リストのレイヤー (int, so it goes where a layer or a frame count is taken).
	/// </summary>
	public static class PreDisplayListLayer
	{
		public const int NoneLayer = 0;
		public const int CurrentLayer = 8;
		public const int ForefrontLayer = 16;
	}
}
