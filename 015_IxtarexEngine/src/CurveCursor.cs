/*
 * Holds the two keys bracketing an evaluated argument, their indices and the 0–1 factor between
 * them, and interpolates Y using the first key's interpolation mode.
 */
namespace Ixtarex.Engine
{
	class CurveCursor
	{
		public Curve Curve;
		public CurveKey Key1;
		public CurveKey Key2;
		public int KeyIndex1;
		public int KeyIndex2;
		public float Factor;

		public float EvaluatedValue
		{
			get
			{
				var key0 = Key1;
				var key1 = Key2;

				// Covers the clamped ends and keys with duplicate X, where key1's Y is returned
				// directly.
				if (key0.Value.X == key1.Value.X)
				{
					return key1.Value.Y;
				}
				else
				{
					if (key0.Interpolation == CurveInterpolation.Step)
					{
						return Factor < 1 ? key0.Value.Y : key1.Value.Y;
					}
					else if (key0.Interpolation == CurveInterpolation.Linear)
					{
						return GameMath.Lerp(key0.Value.Y, key1.Value.Y, Factor);
					}
					else if (key0.Interpolation == CurveInterpolation.SmoothStep)
					{
						return GameMath.Lerp(key0.Value.Y, key1.Value.Y, GameMath.SmoothStep(Factor));
					}
					else if (key0.Interpolation == CurveInterpolation.SmootherStep)
					{
						return GameMath.Lerp(key0.Value.Y, key1.Value.Y, GameMath.SmootherStep(Factor));
					}
					else if (key0.Interpolation == CurveInterpolation.Cubic)
					{
						// GetKey clamps its index, so at the curve's ends the neighbour is the end
						// key itself.
						var prevKey = Curve.GetKey(KeyIndex1 - 1);
						var postKey = Curve.GetKey(KeyIndex2 + 1);

						// Hermite base functions
						float p0 = key0.Value.Y;
						float p1 = key1.Value.Y;
						// Tangents are slopes across the neighbouring keys, scaled by the segment
						// width so they fit the 0–1 parameter.
						float m0 = (key1.Value.Y - prevKey.Value.Y) / (key1.Value.X - prevKey.Value.X);
						float m1 = (postKey.Value.Y - key0.Value.Y) / (postKey.Value.X - key0.Value.X);

						m0 *= key1.Value.X - key0.Value.X;
						m1 *= key1.Value.X - key0.Value.X;

						float t = Factor;
						float t2 = t * t;
						float t3 = t2 * t;
						// At Factor 0 only p0's weight is 1 and at Factor 1 only p1's is, so the
						// result passes through both keys.
						float h00 = (2 * t3) - (3 * t2) + 1;
						float h01 = t3 - (2 * t2) + t;
						float h10 = (-2 * t3) + (3 * t2);
						float h11 = t3 - t2;

						return (h00 * p0) + (h01 * m0) + (h10 * p1) + (h11 * m1);
					}
				}

				return Factor < 1 ? key0.Value.Y : key1.Value.Y;
			}
		}
	}
}
