/*
 * Evaluates small arithmetic formulas given as text, after replacing {name.member} placeholders
 * with numbers read from registered context objects. Contexts live in one name-keyed dictionary
 * and are either named explicitly or found through properties marked with
 * ContextualValueAttribute. Evaluate substitutes the placeholders, then _Evaluate resolves
 * parenthesised groups and function calls and repeatedly folds products, then sums, by regex
 * replacement. Computed numbers are formatted with the invariant culture. An unknown variable,
 * unbalanced parentheses or a division by zero yields "0", and the typed getters parse the final
 * text and then floor or clamp it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Game.UI;
using Ixtarex.Util;
using Game.Utils.Extensions;

namespace Game.Utils
{
    public class ContextualValue
    {
        /// <summary>
        /// Captures the dotted path inside the braces, e.g. "{hero.Stats.Power}" yields
        /// "hero.Stats.Power", whose first segment is the context name.
        /// </summary>
        private static readonly Regex VARIABLE_REGEX = new Regex(@"\{([a-zA-Z0-9_\.]*)\}");
        /// <summary>
        /// Matches an optional letters-only function name followed by everything up to the last ')'
        /// in the piece. With an empty name, the group is evaluated as a plain parenthesis.
        /// </summary>
        private static readonly Regex SCOPE_REGEX = new Regex(@"([a-zA-Z]*)\((.*)\)");

        /// <summary>
        /// Numbers may carry a leading minus, so "2*-3" is read as 2 times -3.
        /// </summary>
        private const string VALUE_PATTERN = @"\-?[0-9]+[\.0-9]*";
        private const string MULDIV_PATTERN = @"[\*\/]";
        private const string ADDSUB_PATTERN = @"[\+\-]";

        private static readonly Regex MUL_REGEX = new Regex($"({VALUE_PATTERN})({MULDIV_PATTERN})({VALUE_PATTERN})");
        private static readonly Regex ADD_REGEX = new Regex($"({VALUE_PATTERN})({ADDSUB_PATTERN})({VALUE_PATTERN})");

        /// <summary>
        /// Maps a context name to the object whose members placeholders read. A later push under
        /// the same name replaces the earlier entry.
        /// </summary>
        Dictionary<string, object> _namedContexts = new Dictionary<string, object>();
        
        public ContextualValue(params object[] contexts)
        {
            AddContexts(contexts);
        }

        /// <summary>
        /// Nested object arrays are expanded depth-first and in order, so an array passed inside
        /// another array still lines up as name/value pairs.
        /// </summary>
        private void _FlattenContexts(object[] contexts, List<object> list)
        {
            int len = contexts.Length;

            for (int i = 0; i < len; ++i)
            {
                var currentContext = contexts[i];

                if (currentContext is object[])
                {
                    _FlattenContexts(currentContext as object[], list);
                }
                else
                {
                    list.Add(currentContext);
                }
            }
        }

        /// <summary>
        /// Arguments are read in sequence. A string names the item that follows it, and that item
        /// is stored as is, even if it is null or another string. Any other non-null object is
        /// scanned with Push. For example, ("hero", h, settings) stores h as "hero", then each
        /// attributed property of settings. A trailing name without a value is dropped, and an
        /// unnamed null is skipped.
        /// </summary>
        public void AddContexts(params object[] contexts)
        {
            List<object> sortedContext = new List<object>();
            _FlattenContexts(contexts, sortedContext);

            int len = sortedContext.Count;

            string nextEntryName = null;

            for (int i = 0; i < len; ++i)
            {
                var currentContext = sortedContext[i];

                // Check if it matches a pending context name
                if (nextEntryName != null)
                {
                    PushContext(nextEntryName, currentContext);
                    nextEntryName = null;
                }
                // else if it is a contex name
                else if (currentContext is string)
                {
                    nextEntryName = currentContext as string;
                }
                // else simply push it, context will be discovered by type
                else if (currentContext != null)
                {
                    Push(currentContext);
                }
            }
        }

        public void PushContext(string name, object context)
        {
            _namedContexts[name] = context;
        }

        public void PopContext(string name)
        {
            _namedContexts.Remove(name);
        }

        /// <summary>
        /// Registers each property of ctx that carries ContextualValueAttribute, using the
        /// attribute's name or else the property's name, and stores the property's value as read at
        /// this moment.
        /// </summary>
        public void Push(object ctx)
        {
            _ForEachContextValue(ctx, (string name, object value) => PushContext(name, value));
        }

        /// <summary>
        /// Removes the names Push would register for ctx, whatever values those entries currently
        /// hold.
        /// </summary>
        public void Pop(object ctx)
        {
            _ForEachContextValue(ctx, (string name, object value) => PopContext(name));
        }

        /// <summary>
        /// Walks one field or property per token, starting from context. When the tokens run out,
        /// the value reached is used only if its ToString parses as a number. A non-numeric end
        /// value, a null along the way or a missing member all give "0".
        /// </summary>
        private string _GetContextValue(string[] tokens, int tokenIndex, object context)
        {
            if (context != null)
            {
                // If all tokens consumed, try to return a "usable" value out of the context
                if (tokenIndex >= tokens.Length)
                {
                    string value = context.ToString();
                    double evaluated;

                    // The text comes from the current culture, so it is parsed with that culture
                    // and returned reformatted as an invariant number.
                    if (double.TryParse(value, out evaluated))
                    {
                        return _Format(evaluated);
                    }
                }
                // else resolve by traversing fields or properties
                else
                {
                    string token = tokens[tokenIndex];
                    Type contextType = context.GetType();

                    FieldOrPropertyInfo fOrP = MoreReflection.GetFieldOrProperty(contextType, token, BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);

                    if (fOrP != null)
                    {
                        return _GetContextValue(tokens, tokenIndex + 1, fOrP.GetValue(context));
                    }
                }
            }

            return _GetDefaultValue();
        }

        /// <summary>
        /// The first token selects the named context and the walk starts at token 1, so "{hero}"
        /// alone yields hero's own numeric text.
        /// </summary>
        private string _GetContextValue(string path)
        {
            string[] tokens = path.Split('.');

            if (tokens.Length > 0 && _namedContexts.ContainsKey(tokens[0]))
            {
                return _GetContextValue(tokens, 1, _namedContexts[tokens[0]]);
            }

            return _GetDefaultValue();
        }

        private delegate void ContextValueIterator(string name, object value);

        /// <summary>
        /// Reads the type's public properties, with attribute lookup including inherited
        /// attributes, and passes each marked property's current value to iter.
        /// </summary>
        private void _ForEachContextValue(object ctx, ContextValueIterator iter)
        {
            Type ctxType = ctx?.GetType();

            if (iter != null && ctxType != null)
            {
                PropertyInfo[] properties = ctxType.GetProperties();

                foreach (PropertyInfo property in properties)
                {
                    ContextualValueAttribute attr = property.GetCustomAttributes(typeof(ContextualValueAttribute), true).FirstOrDefault() as ContextualValueAttribute;

                    if (attr != null)
                    {
                        string name = property.Name;

                        if (!string.IsNullOrWhiteSpace(attr.Name))
                        {
                            name = attr.Name;
                        }

                        iter(name, property.GetValue(ctx));
                    }
                }
            }
        }

        /// <summary>
        /// Uses the invariant culture with thousands separators allowed; text that does not parse
        /// gives 0.
        /// </summary>
        private static double _Parse(string value)
        {
            double v;
            return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v) ? v : 0d;
        }

        private static string _Format(double value)
        {
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string _GetDefaultValue()
        {
            return _Format(0d);
        }

        /// <summary>
        /// Unknown names, including the empty name of a plain parenthesis, return the value
        /// unchanged. round uses Math.Round's default to-even midpoint rule, so 2.5 gives 2.
        /// </summary>
        private static double _CallFunc(string funcName, double value)
        {
            switch (funcName)
            {
                case "floor":
                    return Math.Floor(value);
                case "ceil":
                    return Math.Ceiling(value);
                case "ceiling":
                    return Math.Ceiling(value);
                case "round":
                    return Math.Round(value);
            }

            return value;
        }

        /// <summary>
        /// The argument text is evaluated as a full formula first, so "floor(1.5*3)" becomes
        /// floor(4.5) = "4".
        /// </summary>
        private static string _EvaluateFunc(string funcName, string argsFormula)
        {
            double argsValue = _Parse(_Evaluate(argsFormula));
            return _Format(_CallFunc(funcName, argsValue));
        }

        /// <summary>
        /// A zero divisor or an unrecognised operator yields "0" rather than infinity or an error.
        /// </summary>
        private static string _EvaluateOp(string op, string operand1, string operand2)
        {
            double op1Value = _Parse(_Evaluate(operand1));
            double op2Value = _Parse(_Evaluate(operand2));

            switch (op)
            {
                case "+":
                    return _Format(op1Value + op2Value);
                case "-":
                    return _Format(op1Value - op2Value);
                case "*":
                    return _Format(op1Value * op2Value);
                case "/":
                    return op2Value == 0d ? _GetDefaultValue() : _Format(op1Value / op2Value);
            }

            return _GetDefaultValue();
        }

        /// <summary>
        /// Replaces each name(...) group in the piece with its computed value. Nested calls inside
        /// the greedy argument are resolved by the recursive _Evaluate of that argument.
        /// </summary>
        private static string _EvaluateParenthesisReplace(string formula)
        {
            return SCOPE_REGEX.Replace(formula, m =>
            {
                if (m.Groups.Count > 2)
                {
                    return _EvaluateFunc(m.Groups[1].Value, m.Groups[2].Value);
                }
                return _GetDefaultValue();
            });
        }

        /// <summary>
        /// Tracks parenthesis depth to find top-level pairs. Each time depth returns to 0, the
        /// piece ending at that ')' is evaluated and appended to result, and prevCutIndex moves
        /// past it.
        /// </summary>
        private static string _EvaluateParenthesis(string formula)
        {
            string result = string.Empty;

            int depth = 0;
            int prevCutIndex = 0;
            int len = formula.Length;

            for (int i = 0; i < len; ++i)
            {
                char c = formula[i];

                if (c == '(')
                {
                    ++depth;
                }
                else if (c == ')')
                {
                    --depth;

                    // at depth 0, this is a complete "paren-pair", treat it
                    if (depth == 0)
                    {
                        var cut = formula.Substr(prevCutIndex, i + 1);
                        var evaluated = _EvaluateParenthesisReplace(cut);

                        result += evaluated;
                        prevCutIndex = i + 1;
                    }
                    // too many ')', return empty, "error"
                    else if (depth < 0)
                    {
                        return _GetDefaultValue();
                    }
                }
            }

            // not properly closed
            if (depth != 0)
            {
                return _GetDefaultValue();
            }
            // no paren pairs, return entire formula
            else if (prevCutIndex == 0)
            {
                return formula;
            }

            // Text after the last closing parenthesis contains no group and is appended unchanged.
            return result + formula.Substring(prevCutIndex);
        }

        /// <summary>
        /// Example: "(1+2)*4-6/3". The group becomes "3", giving "3*4-6/3". The product pass gives
        /// "12-2", and the sum pass gives "10".
        /// </summary>
        private static string _Evaluate(string formula)
        {
            string prevFormula = null;

            formula = _EvaluateParenthesis(formula);
            
            do
            {
                prevFormula = formula;
                // Regex.Replace takes non-overlapping matches in one pass, so "2*3*4" becomes
                // "6*4", and the loop repeats until nothing changes, giving "24".
                formula = MUL_REGEX.Replace(formula, m =>
                {
                    if (m.Groups.Count > 3)
                    {
                        return _EvaluateOp(m.Groups[2].Value, m.Groups[1].Value, m.Groups[3].Value);
                    }
                    return _GetDefaultValue();
                });
            }
            while (prevFormula != formula);

            do
            {
                prevFormula = formula;
                formula = ADD_REGEX.Replace(formula, m =>
                {
                    if (m.Groups.Count > 3)
                    {
                        return _EvaluateOp(m.Groups[2].Value, m.Groups[1].Value, m.Groups[3].Value);
                    }
                    return _GetDefaultValue();
                });
            }
            while (prevFormula != formula);

            return formula;
        }

        /// <summary>
        /// Spaces are stripped first, so neither paths nor numbers may contain them. Variables are
        /// substituted before any arithmetic so their values take part in it.
        /// </summary>
        public string Evaluate(string formula)
        {
            formula = formula.Replace(" ", "");

            // Replace all {} variables
            formula = VARIABLE_REGEX.Replace(formula, m =>
            {
                if (m.Groups.Count > 1)
                {
                    return _GetContextValue(m.Groups[1].Value);
                }
                return _GetDefaultValue();
            });
            
            // Execute remaining basic math expression
            formula = _Evaluate(formula);

            return formula;
        }

        /// <summary>
        /// A result that is still not a number, such as leftover letters, parses to 0.
        /// </summary>
        public double GetDouble(string formula)
        {
            return _Parse(Evaluate(formula));
        }

        /// <summary>
        /// Values beyond the float range are clamped to float.MinValue or float.MaxValue instead of
        /// becoming infinity.
        /// </summary>
        public float GetFloat(string formula)
        {
            double controlled = GetDouble(formula);

            return (float) Math.Max(float.MinValue, Math.Min(float.MaxValue, controlled));
        }

        /// <summary>
        /// Rounds toward negative infinity: "7.9" gives 7 and "-1.5" gives -2.
        /// </summary>
        public long GetLong(string formula)
        {
            double controlled = GetDouble(formula);

            return Convert.ToInt64(Math.Floor(controlled));
        }

        /// <summary>
        /// Floors through GetLong, then clamps to the int range, so 3000000000 gives int.MaxValue.
        /// </summary>
        public int GetInt(string formula)
        {
            long controlled = GetLong(formula);

            return (int) Math.Max(int.MinValue, Math.Min(int.MaxValue, controlled));
        }
    }
}
