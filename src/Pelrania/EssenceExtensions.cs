/*
 * Decides matchups between Essence values as extension methods, using the cycle None beats Light,
 * Light beats Dark, Dark beats None. IsWeakAgainst is the same cycle reversed, so for these three
 * values a.IsStrongAgainst(b) equals b.IsWeakAgainst(a).
 */
namespace Pelrania
{
	//--------------------------------
	// 属性の相性判定
	//--------------------------------
	internal static class EssenceExtensions
	{
		//-----------------------------
		//相手に対して有利か
		//-----------------------------
		public static bool IsStrongAgainst(this Essence essence, Essence against)
		{
			switch (essence)
			{
				case Essence.None:
					return against == Essence.Light;
				case Essence.Light:
					return against == Essence.Dark;
				case Essence.Dark:
					return against == Essence.None;
				// Any other Essence value is neither strong nor weak against anything.
				default:
					return false;
			}
		}

		//-----------------------------
		//相手に対して不利か
		//-----------------------------
		public static bool IsWeakAgainst(this Essence essence, Essence against)
		{
			switch (essence)
			{
				case Essence.None:
					return against == Essence.Dark;
				case Essence.Light:
					return against == Essence.None;
				case Essence.Dark:
					return against == Essence.Light;
				default:
					return false;
			}
		}
	}
}
