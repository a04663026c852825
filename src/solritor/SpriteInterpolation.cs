/*
 * Computes an animated value between two keys at a rate from 0 to 1, choosing linear, cubic
 * Hermite or Bezier blending, or holding the current key, by the interpolation type. Hermite and
 * Bezier fall back to linear when no curve is given.
 */
namespace solritor
{
	// キー間の補間.
	public static class SpriteInterpolation
	{
		// a（現在キー）と b（次キー）の間を rate（0..1）で補間する.
		// Hermite: curve.StartValue / EndValue が始点・終点の接線.
		// Bezier: 制御点は (StartKeyTime+StartTime, a+StartValue), (EndKeyTime+EndTime, b+EndValue).
		public static float Interpolate(SpriteInterpolationType type, float a, float b, float rate, SpriteCurve curve)
		{
			switch (type) {
			case SpriteInterpolationType.Linear:
				return a + (b - a) * rate;
			case SpriteInterpolationType.Hermite:
				if (curve == null) return a + (b - a) * rate;
				{
					float t2 = rate * rate;
					float t3 = t2 * rate;
					// Gives a at rate 0 and b at rate 1. For example, a=0, b=10, zero tangents and
					// rate 0.5 give 5.
					return (2*t3 - 3*t2 + 1) * a + (-2*t3 + 3*t2) * b + (t3 - 2*t2 + rate) * curve.StartValue + (t3 - t2) * curve.EndValue;
				}
			case SpriteInterpolationType.Bezier:
				if (curve == null) return a + (b - a) * rate;
				{
					float x0 = curve.StartKeyTime, x3 = curve.EndKeyTime;
					float x1 = x0 + curve.StartTime, x2 = x3 + curve.EndTime;
					float y1 = a + curve.StartValue, y2 = b + curve.EndValue;
					// 時間軸上の位置から媒介変数 t を二分法で求める.
					float x = x0 + (x3 - x0) * rate;
					float lo = 0.0f, hi = 1.0f, t = rate;
					// Bisection assumes x grows with t; 20 halvings leave t within 2^-20 of the
					// answer. If the end key time is not after the start, t stays at rate.
					if (x3 > x0) {
						for (int i = 0; i < 20; i++) {
							t = (lo + hi) * 0.5f;
							if (Cubic(x0, x1, x2, x3, t) < x) lo = t; else hi = t;
						}
					}
					return Cubic(a, y1, y2, b, t);
				}
			default:	// Step, Invalid: 次のキーまで値を保持.
				return a;
			}
		}

		static float Cubic(float p0, float p1, float p2, float p3, float t)
		{
			float u = 1.0f - t;
			return u*u*u*p0 + 3*u*u*t*p1 + 3*u*t*t*p2 + t*t*t*p3;
		}
	}
}

// End of file.
