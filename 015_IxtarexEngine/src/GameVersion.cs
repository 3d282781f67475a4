/*
 * Parses a dotted version string into major, minor and hotfix numbers plus any letters trailing
 * the hotfix, and orders versions by those fields in that sequence. The raw string is kept for
 * display and conversion. Comparison, equality and hashing use only the parsed fields, so two
 * strings that parse alike are equal. Implicit conversions let strings and versions stand in for
 * each other.
 */
using System;
using System.Linq;
using System.Globalization;

namespace Ixtarex.Engine
{
	public class GameVersion : IComparable<GameVersion>, IComparable
	{
		public string FullVersion { get; private set;}

		public int MajorVersion { get; private set; }

		public int MinorVersion { get; private set;}

		public int Hotfix { get; private set; }

		public string TrailingLetters { get; private set; } = "";

		public GameVersion(string verison)
		{
			FullVersion = verison ?? "";
			Parse(FullVersion);
		}

		private void Parse(string version)
		{
			string[] parts = version.Split('.');
			// With fewer than three parts nothing is set, so "1.2" stays 0.0.0 and compares equal
			// to "0.0.0".
			if (parts.Length < 3)
				return;

			int[] intVersion = new int[parts.Length];
			int temp;
			for (int i = 0; i < parts.Length; ++i)
			{
				// A part that is not a plain integer is marked -1 and leaves its field at 0; parts
				// past the third are parsed but never read.
				if (int.TryParse(parts.ElementAt(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out temp))
				{
					intVersion[i]= temp;
				}
				else
					intVersion[i] = -1;
			}

			if (intVersion[0] != -1)
				MajorVersion = intVersion[0];
			if (intVersion[1] != -1)
				MinorVersion = intVersion[1];

			if (intVersion[2]!= -1)
				Hotfix = intVersion[2];
			else
			{
				// Example: "2.5.3b" gives Hotfix 3 and TrailingLetters "b". A third part with no
				// leading digits fails TryParse, which sets hotfix to 0, and the whole part
				// becomes TrailingLetters.
				var hfDigits = new string(parts[2].TakeWhile(char.IsDigit).ToArray());

				int hotfix = Hotfix;
				int.TryParse(hfDigits, NumberStyles.Integer, CultureInfo.InvariantCulture, out hotfix);
				Hotfix = hotfix;

				TrailingLetters = parts[2].Substring(hfDigits.Length);
			}
		}

		public override string ToString()
		{
			return FullVersion.ToString();
		}

		/// <summary>
		/// Compares only major and minor, so 1.4.0 and 1.4.7b count as the same feature level.
		/// </summary>
		public int FeaturesCompareTo(GameVersion other)
		{
			int majorDiff = MajorVersion.CompareTo(other.MajorVersion);
			int minorDiff = MinorVersion.CompareTo(other.MinorVersion);

			if (majorDiff != 0)
				return majorDiff;
			else if (minorDiff != 0)
				return minorDiff;
			return 0;
		}

		public int CompareTo(GameVersion other)
		{
			int majorDiff = MajorVersion.CompareTo(other.MajorVersion);
			int minorDiff = MinorVersion.CompareTo(other.MinorVersion);
			int hotfixDiff = Hotfix.CompareTo(other.Hotfix);
			// Trailing letters compare as strings, so an empty suffix sorts first: 1.2.3 comes
			// before 1.2.3a.
			int trailingLetterDiff = TrailingLetters.CompareTo(other.TrailingLetters);

			if (majorDiff != 0)
				return majorDiff;
			else if (minorDiff != 0)
				return minorDiff;
			else if (hotfixDiff != 0)
				return hotfixDiff;
			return trailingLetterDiff;
		}

		public int CompareTo(object obj)
		{
			return CompareTo((GameVersion)obj);
		}


		/// <summary>
		/// Both ordering operators call CompareTo on the left operand, so it must not be null.
		/// </summary>
		public static bool operator <(GameVersion a, GameVersion b)
		{
			return a.CompareTo(b) == -1;
		}

		public static bool operator >(GameVersion a, GameVersion b)
		{
			return a.CompareTo(b) == 1;
		}

		public static bool operator <=(GameVersion a, GameVersion b)
		{
			return a.CompareTo(b) <= 0;
		}

		public static bool operator >=(GameVersion a, GameVersion b)
		{
			return a.CompareTo(b) >= 0;
		}


		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			GameVersion gameVersionObj = obj as GameVersion;
			if ((object)gameVersionObj == null)
				return false;

			// Equal means equal parsed fields, so "1.02.3" equals "1.2.3" even though the strings
			// differ.
			return CompareTo(gameVersionObj) == 0;
		}

		public bool Equals(GameVersion p)
		{
			if ((object)p == null)
				return false;
			
			return CompareTo(p) == 0;
		}

		/// <summary>
		/// Hashes the parsed major, minor and hotfix fields, so versions that compare equal
		/// hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			// unchecked lets the multiply-add wrap instead of throwing when the build uses checked
			// arithmetic.
			unchecked
			{
				int hash = 17;
				hash = hash * 31 + MajorVersion;
				hash = hash * 31 + MinorVersion;
				hash = hash * 31 + Hotfix;
				return hash;
			}
		}


		public static bool operator ==(GameVersion a, GameVersion b)
		{
			// Two nulls are equal and one null is not; only when both are present are the fields
			// compared.
			if (object.ReferenceEquals(a, b))
				return true;

			if ((object)a == null || (object)b == null)
				return false;

			return a.CompareTo(b) == 0;
		}

		public static bool operator !=(GameVersion a, GameVersion b)
		{
			return !(a == b);
		}

		public static implicit operator GameVersion(string version)
		{
			return new GameVersion(version);
		}

		public static implicit operator string(GameVersion version)
		{
			// Returns the raw string as given, not one rebuilt from the parsed fields.
			return version.FullVersion;
		}
	}
}
