/*
 * Evaluates an arithmetic string by recursive descent. Sum handles + and -, Product handles * and
 * /, Unary handles leading signs, and Primary reads numbers, names and parentheses; each level
 * calls the next tighter one. One Parser instance shares its read position across all these calls,
 * so each step consumes text from where the last one stopped. A parse succeeds only when a whole
 * Sum is read and nothing but whitespace remains.
 */
using System;
using System.Globalization;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Evaluates arithmetic text such as "Transparent + 2": numbers, named constants, + - * /,
    /// unary signs and parentheses, with the usual precedence.
    /// </summary>
    public static class MathExpression
    {
        /// <summary>
        /// Gives the value of a named constant; false when the name is unknown.
        /// </summary>
        public delegate bool GetNamedConstantValueDelegate(string name, out float value);

        /// <summary>
        /// False, with value 0, when the text is no complete expression or names an unknown
        /// constant.
        /// </summary>
        public static bool ParseAndEvaluate(string expression, GetNamedConstantValueDelegate getNamedConstantValue, out float value)
        {
            // A null expression is treated as empty text, which fails in Primary, so the call
            // returns false.
            var parser = new Parser(expression ?? "", getNamedConstantValue);
            // AtEnd rejects leftover text such as "2 3", where Sum stops after the 2.
            if (parser.Sum(out value) && parser.AtEnd())
                return true;
            // Any partial result from a failed parse is discarded here.
            value = 0;
            return false;
        }

        private class Parser
        {
            readonly string text;
            readonly GetNamedConstantValueDelegate getNamedConstantValue;
            /// <summary>
            /// Index of the next unread character; it only ever moves forward.
            /// </summary>
            int position;

            public Parser(string text, GetNamedConstantValueDelegate getNamedConstantValue)
            {
                this.text = text;
                this.getNamedConstantValue = getNamedConstantValue;
            }

            public bool AtEnd()
            {
                SkipSpaces();
                return position == text.Length;
            }

            public bool Sum(out float value)
            {
                if (!Product(out value))
                    return false;
                // Looping makes the operators chain left to right: "8 - 2 - 1" is (8 - 2) - 1 = 5.
                while (Accept('+') || Accept('-'))
                {
                    // Accept has already stepped past the operator, so the previous character is
                    // the one that matched.
                    char op = text[position - 1];
                    if (!Product(out float right))
                        return false;
                    value = op == '+' ? value + right : value - right;
                }
                return true;
            }

            bool Product(out float value)
            {
                if (!Unary(out value))
                    return false;
                while (Accept('*') || Accept('/'))
                {
                    char op = text[position - 1];
                    if (!Unary(out float right))
                        return false;
                    // Float division: a zero divisor gives infinity or NaN instead of failing the
                    // parse.
                    value = op == '*' ? value * right : value / right;
                }
                return true;
            }

            bool Unary(out float value)
            {
                // Signs bind tighter than * and / and may repeat: "--2" is 2, and "-2 * 3" is (-2)
                // * 3.
                if (Accept('-'))
                {
                    bool ok = Unary(out value);
                    value = -value;
                    return ok;
                }
                if (Accept('+'))
                    return Unary(out value);
                return Primary(out value);
            }

            bool Primary(out float value)
            {
                value = 0;
                // A parenthesised group restarts at Sum, so "(1 + 2) * 3" is 9; a missing ")"
                // fails.
                if (Accept('('))
                    return Sum(out value) && Accept(')');
                SkipSpaces();
                int start = position;
                // A number is one run of digits and dots. "1.2.3" fails in TryParse, and an
                // exponent letter is left unread.
                if (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.'))
                {
                    while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.'))
                        position++;
                    return float.TryParse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                }
                // Otherwise a name is read from letters, digits and underscores; if nothing is
                // read, for example at an operator or the end, the parse fails.
                while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_'))
                    position++;
                // The delegate decides which names are known; without a delegate, every name
                // fails.
                return position > start && getNamedConstantValue != null && getNamedConstantValue(text.Substring(start, position - start), out value);
            }

            bool Accept(char c)
            {
                // Skipping whitespace first lets tokens be spaced freely, e.g. " 2 +3 ".
                SkipSpaces();
                if (position < text.Length && text[position] == c)
                {
                    position++;
                    return true;
                }
                return false;
            }

            void SkipSpaces()
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                    position++;
            }
        }
    }
}
