/*
 * Builds a typed options object from newline-separated arguments using reflection. Each "-name"
 * token is matched case-insensitively to an instance field of T, and that field's type decides how
 * many following tokens are consumed and how they are converted. Tokens without a leading dash,
 * and names with no matching field, are skipped. A public field named Args, if present, receives
 * every token.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;

using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A static string parser to convert input arguments into a typed options object.
    /// </summary>
    public static class ApplicationArguments
    {
        /// <summary>
        /// Parse an argument option string and create a typed options object
        /// </summary>
        /// <typeparam name="T">option type</typeparam>
        /// <param name="arguments">arguments to parse</param>
        public static T Parse<T>(string arguments) where T : class, new()
        {
            var options = new T();
            
            // Only newlines at the two ends are trimmed, so each remaining line becomes one token.
            // For example, "-verbose\n-count\n5" gives three tokens.
            var args = arguments.Trim('\n').Split('\n').ToArray();
            var argsField = typeof(T).GetField("Args", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (argsField != null)
                argsField.SetValue(options, args);
            for (int i = 0; i < args.Length; ++i)
            {
                string argName = args[i];
                if (argName.StartsWith("-"))
                {
                    argName = argName.Substring(1);
                    // The lookup includes non-public fields, so private option fields are set as
                    // well.
                    var field = typeof(T).GetField(argName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field != null)
                    {
                        // A bool field is a flag: its presence sets it to true and consumes no
                        // value.
                        if (field.FieldType == typeof(bool))
                        {
                            field.SetValue(options, true);
                        }
                        else
                        {
                            // Every other type takes the next token as its value, even if that
                            // token starts with "-", so "-offset -3" works. Running out of tokens
                            // throws.
                            ++i;
                            if (i == args.Length)
                            {
                                throw new ArgumentException("Need to set a value for " + argName);
                            }
                            var val = args[i];
                            if (field.FieldType.IsEnum)
                            {
                                object enumValue;                                

                                try
                                {
                                    // Enum.Parse accepts a member name or a numeric string and
                                    // matches case-sensitively. Its exception is replaced by one
                                    // that names the argument.
                                    enumValue = Enum.Parse(field.FieldType, val);
                                }
                                catch
                                {
                                    throw new ArgumentException("Cannot parse enum value " + val + " for argument " + argName);
                                }

                                field.SetValue(options, enumValue);
                            }
                            else if (field.FieldType == typeof(int) || field.FieldType == typeof(int?))
                            {
                                // Invariant culture keeps parsing independent of the machine
                                // locale, and a non-numeric value throws FormatException. An int?
                                // field stores the boxed int, so "-count 5" yields 5.
                                object intValue = Int32.Parse(val, CultureInfo.InvariantCulture);
                                field.SetValue(options, intValue);
                            }
                            else if (field.FieldType == typeof(Dictionary<string, string>))
                            {
                                // A dictionary field takes two tokens, so "-define Name Value"
                                // stores Value under Name in the dictionary the field already
                                // holds. Repeating the option adds or overwrites entries.
                                string key = val;
                                ++i;
                                if (i == args.Length)
                                {
                                    throw new ArgumentException("Need to set two values for " + argName);
                                }
                                var value = args[i];
                                var dic = field.GetValue(options) as Dictionary<string, string>;
                                dic[key] = value;
                            }
                            else
                            {
                                // Other types use their public static Parse(string) when they
                                // declare one; otherwise the raw string is assigned.
                                var fMi = field.FieldType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
                                if (fMi != null)
                                {
                                    field.SetValue(options, fMi.Invoke(null, new object[] { val }));
                                }
                                else
                                {
                                    field.SetValue(options, val);
                                }
                            }
                        }
                    }
                }
            }
            return options;
        }
    }
}
