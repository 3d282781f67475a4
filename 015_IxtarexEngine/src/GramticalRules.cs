/*
 * Post-processes text with language-specific punctuation and spacing rules. GrammaticalRules holds
 * an ordered list of IGramticalRule objects and feeds each rule's output into the next, so the
 * order of Add calls matters. Most rule classes use a regular expression that finds one whitespace
 * character before certain punctuation and replace that whitespace with LanguageInfo.NBSP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixtarex.Engine
{
    public class GrammaticalRules : IEnumerable<IGramticalRule>
    {
        public List<IGramticalRule> Rules { get; private set; } = new List<IGramticalRule>();

        public void Add(IGramticalRule rule)
        {
            Rules.Add(rule);
        }

        public string ApplyRules(string str)
        {
            // Null or empty input returns before any rule runs, which also shields rules such as
            // ThaiForeignWordsGrammaticalRule that read the first and last character.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            var result = str;
            foreach (var rule in Rules)
            {
                result = rule.ApplyRule(result);
            }
            return result;
        }

        public IEnumerator<IGramticalRule> GetEnumerator()
        {
            foreach (var rule in Rules)
            {
                yield return rule;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class FrenchNonBreakingSpaceGrammaticalRule : IGramticalRule
    {
        /// <summary>
        /// Inside the class, $-+ is a range from '$' to '+', so it also covers &amp;, ', (, ) and
        /// *, while '-' itself is not matched. Only the one whitespace right before the mark is
        /// swapped: "Oui !" becomes "Oui" + NBSP + "!".
        /// </summary>
        public const string Pattern = @"\s[!?:;%$-+]";
        private static Regex Regex = new Regex(Pattern);

        public static string Evaluator(Match match)
        {
            return LanguageInfo.NBSP + match.Value.Substring(1);
        }

        public string ApplyRule(string str)
        {
            return Regex.Replace(str, Evaluator);
        }
    }

    public class CanadianFrenchNonBreakingSpaceGrammaticalRule : IGramticalRule
    {
        /// <summary>
        /// A narrower set than the French rule: ':' and the '$' to '+' range, without '!', '?' or
        /// ';'.
        /// </summary>
        public const string Pattern = @"\s[:%$-+]";
        private static Regex Regex = new Regex(Pattern);

        public static string Evaluator(Match match)
        {
            return LanguageInfo.NBSP + match.Value.Substring(1);
        }

        public string ApplyRule(string str)
        {
            return Regex.Replace(str, Evaluator);
        }
    }

    public class ChineseCommaAndExclamationMarkGrammaticalRule : IGramticalRule
    {
        public const char Comma = '，';
        public const char ExclamationMark = '！';

        public const string Pattern = @"\s[!?:;%$-+]";
        private static Regex Regex = new Regex(Pattern);

        /// <summary>
        /// Only the first character of the match is examined; unless it is one of the two
        /// full-width marks, the match is returned as found.
        /// </summary>
        public static string Evaluator(Match match)
        {
            var c = match.Value[0];
            switch (c)
            {
                case ExclamationMark:
                    return ExclamationMark.ToString();
                case Comma:
                    return Comma.ToString();
                default:
                    return match.Value;
            }
        }

        public string ApplyRule(string str)
        {
            return Regex.Replace(str, Evaluator);
        }
    }

    public class ThaiNonBreakingSpaceBeforeMaiyamokRule : IGramticalRule
    {
        public const string Pattern = @"\s[ๆ]";
        private static Regex Regex = new Regex(Pattern);

        public static string Evaluator(Match match)
        {
            return LanguageInfo.NBSP + match.Value.Substring(1);
        }

        public string ApplyRule(string str)
        {
            return Regex.Replace(str, Evaluator);
        }
    }

    public class ThaiForeignWordsGrammaticalRule : IGramticalRule
    {
        /// <summary>
        /// Adds a space at each end whose character lies outside every Thai Unicode range and
        /// leaves an end inside a range alone. Needs a non-empty string, since First and Last throw
        /// otherwise; if neither end is in a Thai range, "abc" becomes " abc ".
        /// </summary>
        public string ApplyRule(string str)
        {
            var HasForeignWordBeginning = false;
            var HasForeignWordEnding = false;

            var firstChar = str.First();
            var lastChar = str.Last();

            foreach (var range in LanguageInfo.Thai.UnicodeRanges)
            {
                if (range.UnicodeBegin <= firstChar && firstChar <= range.UnicodeEnd)
                {
                    HasForeignWordBeginning = true;
                }
                if (range.UnicodeBegin <= lastChar && lastChar <= range.UnicodeEnd)
                {
                    HasForeignWordEnding = true;
                }
            }

            var prefix = HasForeignWordBeginning ? "" : " ";
            var suffix = HasForeignWordEnding ? "" : " ";

            str = prefix + str + suffix;
            return str;
        }
    }
}
