/*
 * Collects the blacklisted and whitelisted words for one language from a JSON property whose name
 * is the language and whose value is an object with optional "blacklisted" and "whitelisted"
 * arrays. ApplyUniversalLanguage merges a second property's lists into the same sets and leaves
 * Language unchanged.
 */
using Ixtarex.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class ProfanityWords
    {
        public string Language { get; private set; }
        public SortedSet<string> BlackWords { get; private set; }
        public SortedSet<string> WhiteWords { get; private set; }

        public ProfanityWords(JProperty lang)
        {
            BlackWords = new SortedSet<string>();
            WhiteWords = new SortedSet<string>();

            Language = lang.Name;
            Parse((JObject)lang.Value);
        }

        public void ApplyUniversalLanguage(JProperty lang)
        {
            Parse((JObject)lang.Value);
        }

        private void Parse(JObject lang)
        {
            JToken black;
            // A missing key leaves its set unchanged, and a value that is not an array throws
            // InvalidCastException.
            if (lang.TryGetValue("blacklisted", out black))
                ParseArray(BlackWords, (JArray)black);

            JToken white;
            if (lang.TryGetValue("whitelisted", out white))
                ParseArray(WhiteWords, (JArray)white);
        }

        /// <summary>
        /// SortedSet ignores duplicates, so a word found in both parsed properties is kept once;
        /// the default comparer is case-sensitive, so "Bad" and "bad" stay separate.
        /// </summary>
        private void ParseArray(SortedSet<string> list, JArray words)
        {
            foreach (var word in words)
                list.Add(word.ToString());
        }
    }
}
