/*
 * Shared math constant: a right angle in radians, as a float.
 */
namespace Pelrania
{
	public static class MathUtil
	{
		public const float RAD_90 = (float)(System.Math.PI * 0.5);
	}
}
