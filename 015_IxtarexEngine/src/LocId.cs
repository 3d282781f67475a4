using System;
using System.Globalization;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The id of a localized string, "TableId.StringId": the table is the part before the first '.',
    /// the string id everything after it. Any text converts to a LocId; only ids with both parts and
    /// no blanks or braces are Valid, so numbers, money amounts and literal text are formatted as they
    /// are instead of being looked up.
    /// </summary>
    public struct LocId : IEquatable<LocId>
    {
        public const char Separator = '.';

        /// <summary>
        /// Parameter keys that end with this text (any case), such as "{name}" or "{0:playerName}", are
        /// formatted as names.
        /// </summary>
        const string NameSuffix = "name";

        public string FullId { get; private set; }
        public string TableId { get; private set; }
        public string StringId { get; private set; }

        public LocId(string fullId)
        {
            FullId = fullId;
            int separator = fullId?.IndexOf(Separator) ?? -1;
            TableId = separator >= 0 ? fullId.Substring(0, separator) : null;
            StringId = separator >= 0 ? fullId.Substring(separator + 1) : null;
        }

        public LocId(string tableId, string stringId) : this(tableId + Separator + stringId)
        {
        }

        public bool Valid
        {
            get
            {
                if (string.IsNullOrEmpty(TableId) || string.IsNullOrEmpty(StringId) || IsNumber)
                    return false;
                foreach (char c in FullId)
                {
                    if (char.IsWhiteSpace(c) || c == '{' || c == '}' || c == '<' || c == '>')
                        return false;
                }
                return true;
            }
        }

        public bool IsNumber
        {
            get { return !string.IsNullOrEmpty(FullId) && double.TryParse(FullId, NumberStyles.Float, CultureInfo.InvariantCulture, out _); }
        }

        public bool IsInteger
        {
            get { return !string.IsNullOrEmpty(FullId) && long.TryParse(FullId, NumberStyles.Integer, CultureInfo.InvariantCulture, out _); }
        }

        /// <summary>
        /// The id read as a number; 0 when it is not one.
        /// </summary>
        public double Number
        {
            get
            {
                double number;
                return double.TryParse(FullId, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
            }
        }

        public bool IsMoney
        {
            get { return !string.IsNullOrEmpty(FullId) && CultureUtils.IsMoney(FullId); }
        }

        public bool IsName
        {
            get { return FullId != null && FullId.EndsWith(NameSuffix, StringComparison.OrdinalIgnoreCase); }
        }

        public static implicit operator LocId(string fullId)
        {
            return new LocId(fullId);
        }

        public static implicit operator string(LocId locId)
        {
            return locId.FullId;
        }

        public bool Equals(LocId other)
        {
            return string.Equals(FullId, other.FullId, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is LocId && Equals((LocId)obj);
        }

        public override int GetHashCode()
        {
            return FullId?.GetHashCode() ?? 0;
        }

        public static bool operator ==(LocId a, LocId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(LocId a, LocId b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return FullId;
        }
    }
}
