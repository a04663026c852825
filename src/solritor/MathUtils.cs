namespace solritor
{
	// 数学定数.
	public static class MathUtils
	{
		public const float PI = 3.14159265f;
	}
}

// End of file.
