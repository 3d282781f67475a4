using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Scalar maths in single precision for the engine and the game: clamping, interpolation,
	/// rounding to int and the trigonometric functions.
	/// </summary>
	public static class GameMath
	{
		public const float PI = (float)Math.PI;

		public static int Abs(int value) => Math.Abs(value);
		public static long Abs(long value) => Math.Abs(value);
		public static float Abs(float value) => Math.Abs(value);
		public static double Abs(double value) => Math.Abs(value);

		public static int Sign(int value) => Math.Sign(value);
		public static float Sign(float value) => Math.Sign(value);
		public static double Sign(double value) => Math.Sign(value);

		public static int Min(int a, int b) => a < b ? a : b;
		public static long Min(long a, long b) => a < b ? a : b;
		public static float Min(float a, float b) => a < b ? a : b;
		public static double Min(double a, double b) => a < b ? a : b;
		public static int Min(int a, int b, int c) => Min(Min(a, b), c);
		public static float Min(float a, float b, float c) => Min(Min(a, b), c);

		public static int Max(int a, int b) => a > b ? a : b;
		public static long Max(long a, long b) => a > b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static double Max(double a, double b) => a > b ? a : b;
		public static int Max(int a, int b, int c) => Max(Max(a, b), c);
		public static float Max(float a, float b, float c) => Max(Max(a, b), c);

		public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
		public static long Clamp(long value, long min, long max) => value < min ? min : (value > max ? max : value);
		public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
		public static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);

		public static float Clamp01(float value) => Clamp(value, 0.0f, 1.0f);
		public static double Clamp01(double value) => Clamp(value, 0.0, 1.0);

		public static float Lerp(float from, float to, float t) => from + (to - from) * t;
		public static double Lerp(double from, double to, double t) => from + (to - from) * t;
		public static Vector3 Lerp(Vector3 from, Vector3 to, float t) => Vector3.Lerp(from, to, t);

		/// <summary>
		/// Hermite curve 3t^2 - 2t^3 over t clamped to [0, 1].
		/// </summary>
		public static float SmoothStep(float t)
		{
			t = Clamp01(t);
			return t * t * (3.0f - 2.0f * t);
		}

		/// <summary>
		/// 6t^5 - 15t^4 + 10t^3 over t clamped to [0, 1]: flat first and second derivatives at both ends.
		/// </summary>
		public static float SmootherStep(float t)
		{
			t = Clamp01(t);
			return t * t * t * (t * (t * 6.0f - 15.0f) + 10.0f);
		}

		public static float Sqrt(float value) => (float)Math.Sqrt(value);
		public static double Sqrt(double value) => Math.Sqrt(value);
		public static float Pow(float value, float power) => (float)Math.Pow(value, power);
		public static double Pow(double value, double power) => Math.Pow(value, power);
		public static float Log(float value, float newBase) => (float)Math.Log(value, newBase);
		public static double Log(double value, double newBase) => Math.Log(value, newBase);

		public static float Sin(Angle angle) => (float)Math.Sin(angle.Radians);
		public static float Cos(Angle angle) => (float)Math.Cos(angle.Radians);
		public static float Tan(Angle angle) => (float)Math.Tan(angle.Radians);
		public static Angle Atan(float value) => Angle.FromRadians((float)Math.Atan(value));
		public static Angle Atan2(float y, float x) => Angle.FromRadians((float)Math.Atan2(y, x));
		public static double Sin(double angle) => Math.Sin(angle);
		public static double Cos(double angle) => Math.Cos(angle);
		public static double Tan(double angle) => Math.Tan(angle);
		public static double Atan(double value) => Math.Atan(value);
		public static double Atan2(double y, double x) => Math.Atan2(y, x);

		public static float Floor(float value) => (float)Math.Floor(value);
		public static double Floor(double value) => Math.Floor(value);
		public static float Ceil(float value) => (float)Math.Ceiling(value);
		public static double Ceil(double value) => Math.Ceiling(value);
		/// <summary>
		/// Halves go away from zero (2.5 gives 3, -2.5 gives -3), not to the even neighbour.
		/// </summary>
		public static float Round(float value) => (float)Math.Round(value, MidpointRounding.AwayFromZero);
		public static double Round(double value) => Math.Round(value, MidpointRounding.AwayFromZero);

		public static int FloorInt(float value) => (int)Math.Floor(value);
		public static int CeilInt(float value) => (int)Math.Ceiling(value);
		public static int RoundInt(float value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);

		/// <summary>
		/// True when a and b differ by no more than epsilon.
		/// </summary>
		public static bool FPEqual(float a, float b, float epsilon) => Math.Abs(a - b) <= epsilon;

		/// <summary>
		/// Rounds to the given count of significant digits in the given base, e.g. 12345 with 3
		/// digits in base 10 gives 12300, and 0.012345 gives 0.0123.
		/// </summary>
		public static double RoundToSignificant(double value, int digits, int numberBase)
		{
			if (value == 0.0 || digits <= 0)
				return 0.0;
			double scale = Math.Pow(numberBase, Math.Floor(Math.Log(Math.Abs(value), numberBase)) + 1 - digits);
			return Math.Round(value / scale, MidpointRounding.AwayFromZero) * scale;
		}

		/// <summary>
		/// Moves current toward target as a critically damped spring that reaches it in about
		/// smoothTime, never faster than maxSpeed; velocity carries the spring's state between calls.
		/// </summary>
		public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 velocity, Time smoothTime, Time deltaTime, float maxSpeed)
		{
			float time = Max(0.0001f, smoothTime.Seconds);
			float dt = deltaTime.Seconds;
			float omega = 2.0f / time;
			float x = omega * dt;
			float exp = 1.0f / (1.0f + x + 0.48f * x * x + 0.235f * x * x * x);

			Vector2 change = current - target;
			float maxChange = maxSpeed * time;
			if (change.LengthSq > maxChange * maxChange)
				change = change * (maxChange / change.Length);
			Vector2 clampedTarget = current - change;

			Vector2 temp = (velocity + change * omega) * dt;
			velocity = (velocity - temp * omega) * exp;
			Vector2 output = clampedTarget + (change + temp) * exp;

			// Do not overshoot: when the target is passed, stop on it.
			Vector2 toTarget = target - current;
			Vector2 toOutput = output - target;
			if (toTarget.X * toOutput.X + toTarget.Y * toOutput.Y > 0)
			{
				output = target;
				velocity = (output - target) / Max(dt, 0.0001f);
			}
			return output;
		}
	}
}
