/*
 * Turns string IDs into display text through one static LocalizationComponent, and returns the ID
 * unchanged while no component is set. The dictionary form of ParseStringID lets the component
 * fill the string first. It then replaces any leftover {%key} or {+key} placeholders with
 * percentage or absolute-number text. The ParseValue form feeds into that path, and the
 * object-array form only passes its values to the component by position.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Ixtarex.Engine;

namespace UserInterface.Managers
{
    public class ParseValue
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public ParseValue(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationComponent LocalizationComponent { get; set; }

        public static string FromStringID(string stringID)
        {
            if (LocalizationComponent == null) return stringID;

            return LocalizationComponent.FormatString(stringID);
        }

        public static string ParseStringID(string stringID, Dictionary<string, object> values)
        {
            if (LocalizationComponent == null) return stringID;

            // The component gets a copy of the values, and its output may still contain {%key} or
            // {+key} markers, which the loop below resolves.
            string localizedString = LocalizationComponent.FormatString(stringID, values.ToDictionary(x => x.Key, x => x.Value));
            int firstOpenBracket = localizedString.IndexOf("{");
            while (firstOpenBracket >= 0 )
            {
                // A placeholder needs at least two characters after the brace and a later '}',
                // otherwise this brace is skipped; for example "{+gold}" gives marker '+' and key
                // "gold".
                if(firstOpenBracket < localizedString.Length - 2 && localizedString.IndexOf('}', firstOpenBracket + 2) >= 0)
                {
                    string dicKey = localizedString.Substring(firstOpenBracket + 2, localizedString.IndexOf('}', firstOpenBracket + 2) - firstOpenBracket - 2);
                    // Keys missing from values, and markers other than '%' or '+', leave the
                    // placeholder untouched.
                    if(values.ContainsKey(dicKey))
                    {
                        switch (localizedString[firstOpenBracket + 1])
                        {
                            case '%':
                                var percent = MoreLocalization.FormatPercentage(LocalizationComponent, values[dicKey]);
                                // Replace substitutes every occurrence of this placeholder, not
                                // only the one just found.
                                localizedString = localizedString.Replace("{%" + dicKey + "}", percent);
                                break;
                            case '+':
                                string numberString;
                                // Integers and floats are made non-negative before formatting, so
                                // gold = -5 turns "Gain {+gold}" into "Gain " followed by the
                                // formatted 5; other types reach FormatNumber as they are.
                                if(values[dicKey] is int || values[dicKey] is long)
                                {
                                    numberString = LocalizationComponent.FormatNumber(GameMath.Abs(System.Convert.ToInt32(values[dicKey])));
                                }
                                else if(values[dicKey] is float || values[dicKey] is double)
                                {
                                    numberString = LocalizationComponent.FormatNumber(GameMath.Abs(System.Convert.ToSingle(values[dicKey])));
                                }
                                else
                                {
                                    numberString = LocalizationComponent.FormatNumber(values[dicKey]);
                                }
                                localizedString = localizedString.Replace("{+" + dicKey + "}", numberString);
                                break;
                        }
                    }
                }
                // Scanning resumes just past this brace, in a string that a replacement may have
                // shortened.
                firstOpenBracket = localizedString.IndexOf("{", firstOpenBracket + 1);
            }
            return localizedString;
        }

        public static string ParseStringID(string stringID, params ParseValue[] values)
        {
            // Values are stored as strings, so {+key} takes the untyped FormatNumber branch, and
            // duplicate keys make ToDictionary throw.
            return ParseStringID(stringID, values.ToDictionary(x => x.Key, x => (object)x.Value));
        }

        public static string ParseStringID(string stringID, params object[] values)
        {
            if (LocalizationComponent == null) return stringID;

            return LocalizationComponent.FormatString(stringID, values);
        }
    }
}
