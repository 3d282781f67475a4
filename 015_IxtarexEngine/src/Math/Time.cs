/*
 * Holds a signed span of game time as one double count of seconds. Values are built from seconds
 * or milliseconds and read back as float in any unit. All arithmetic, comparison and equality act
 * on that one field, so values narrow to float only when read.
 */
using System;
using System.Globalization;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A span of game time. Seconds, Milliseconds, Minutes, Hours and Days each give the whole
	/// span in that unit (90 s is 1.5 minutes).
	/// </summary>
	public struct Time : IEquatable<Time>, IComparable<Time>
	{
		/// <summary>
		/// This is the only state; default(Time) is a zero span, which is what Zero holds.
		/// </summary>
		private double seconds;

		public static readonly Time Zero = new Time();

		public static Time FromSeconds(float seconds)
		{
			return new Time { seconds = seconds };
		}

		public static Time FromMilliseconds(float milliseconds)
		{
			// Divides in double, so 1500 ms becomes 1.5 s.
			return new Time { seconds = milliseconds / 1000.0 };
		}

		public float Seconds => (float)seconds;

		public float Milliseconds => (float)(seconds * 1000);

		public float Minutes => (float)(seconds / 60);

		public float Hours => (float)(seconds / 3600);

		public float Days => (float)(seconds / 86400);

		public static Time operator +(Time a, Time b) => new Time { seconds = a.seconds + b.seconds };
		public static Time operator -(Time a, Time b) => new Time { seconds = a.seconds - b.seconds };
		public static Time operator -(Time a) => new Time { seconds = -a.seconds };
		public static Time operator *(Time a, float s) => new Time { seconds = a.seconds * s };
		public static Time operator *(float s, Time a) => new Time { seconds = a.seconds * s };
		public static Time operator /(Time a, float s) => new Time { seconds = a.seconds / s };
		/// <summary>
		/// Gives a plain ratio, e.g. 3 s / 1.5 s is 2; a zero divisor yields infinity or NaN rather
		/// than throwing.
		/// </summary>
		public static float operator /(Time a, Time b) => (float)(a.seconds / b.seconds);
		/// <summary>
		/// The remainder of a divided by b, in seconds.
		/// </summary>
		public static float operator %(Time a, Time b) => (float)(a.seconds % b.seconds);
		public static bool operator <(Time a, Time b) => a.seconds < b.seconds;
		public static bool operator >(Time a, Time b) => a.seconds > b.seconds;
		public static bool operator <=(Time a, Time b) => a.seconds <= b.seconds;
		public static bool operator >=(Time a, Time b) => a.seconds >= b.seconds;
		/// <summary>
		/// Uses double ==, so a NaN span is unequal to itself here, while Equals counts it equal.
		/// </summary>
		public static bool operator ==(Time a, Time b) => a.seconds == b.seconds;
		public static bool operator !=(Time a, Time b) => a.seconds != b.seconds;

		/// <summary>
		/// double.CompareTo sorts NaN below every other value, so sorting still gets a total order.
		/// </summary>
		public int CompareTo(Time other) => seconds.CompareTo(other.seconds);

		public bool Equals(Time other) => seconds.Equals(other.seconds);

		public override bool Equals(object obj) => obj is Time t && Equals(t);

		public override int GetHashCode() => seconds.GetHashCode();

		public override string ToString()
		{
			// Invariant culture keeps the decimal point, so 1.5 seconds prints as 1.5s on every
			// locale.
			return Seconds.ToString(CultureInfo.InvariantCulture) + "s";
		}
	}
}
