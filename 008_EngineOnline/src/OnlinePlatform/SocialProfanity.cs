using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    /// <summary>
    /// This class reprensent a message filtering
    /// </summary>
    public class FilteredMessage
    {
        public string Language { get; private set; }
        public bool HasBadWords { get; private set; }
        public string UnfilteredMessage { get; private set; }
        public string CensoredMessage { get; private set; }

        public FilteredMessage(JObject json, string langage, string message)
        {
            Language = langage;
            HasBadWords = false;
            UnfilteredMessage = message;
            // Until the JSON gives a result, the censored text is the original message and it is
            // treated as clean.
            CensoredMessage = message;

            Parse(json);
        }

        private void Parse(JObject json)
        {
            if (json.TryGetValue("matches", out var matches))
                HasBadWords = (bool)matches;
            if (json.TryGetValue("result", out var result))
                CensoredMessage = (string)result;
        }
    }

    /// <summary>
    /// This class reprensent a complete dictionnary
    /// </summary>
    public class Profanity
    {
        //key is the iso langage. value is the words dictionnary
        SortedDictionary<string, ProfanityWords> languages = new SortedDictionary<string, ProfanityWords>();
        
        public Profanity(JObject json)
        {
            Parse(json);
        }

        /// <summary>
        /// retrive data from json format
        /// </summary>
        private void Parse(JObject json)
        {
            JProperty universalLanguage = null;
            foreach (JProperty item in json.Properties())
            {
                //check if the language is for all languages
                if (item.Name == "all")     
                    universalLanguage = item;
                else // translate json to DTO
                {
                    ProfanityWords words = new ProfanityWords(item);
                    // Add throws if two entries resolve to the same language key.
                    languages.Add(words.Language, words);
                }
            }
            //Apply the universal words to every language
            if (universalLanguage != null)
                foreach (var item in languages)
                    item.Value.ApplyUniversalLanguage(universalLanguage);
        }
    }
}
