namespace Pelrania
{
	/// <summary>
	/// レベルアップ必要経験値（サーバーから受け取った係数 a, b, c の二次式）
	/// </summary>
	public static class ExperienceData
	{
		private static float a_, b_, c_;

		public static void SetupCoefficient(float a, float b, float c)
		{
			a_ = a;
			b_ = b;
			c_ = c;
		}

		// level に上がるのに必要な経験値
		public static int GetRequiredExperience(int level)
		{
			return (int)(a_ * level * level + b_ * level + c_);
		}
	}
}
