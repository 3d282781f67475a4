/*
 * Typed accessors over the profile JSON stored under the "_matchers" section key. Each getter
 * reads one named entry and converts it. When the entry is null it falls back to a default: -1 for
 * the two version numbers, 0 for other integers, an empty string for text and a new empty
 * dictionary for Tokens. Setters write the value straight back into the same entry.
 */
using Ixtarex.Engine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Game.Data;
using EngineOnline.OnlinePlatform;

namespace Game.Components.PlayerProfile {
    public class MatchersProfileSection : ProfileSection {
        /// <summary>
        /// Public and writable; if it is set to null, the constructor uses an empty string as the
        /// key.
        /// </summary>
        public static string MatchersProfileKey = "_matchers";
        public int PreviousProfileVersion {
            get => JsonProfile["PreviousProfileVersion"]?.ToObject<int>() ?? -1;

            set => JsonProfile["PreviousProfileVersion"] = value;
        }
        public int CurrentProfileVersion {
            get =>  JsonProfile["CurrentProfileVersion"]?.ToObject<int>() ?? -1;

            set => JsonProfile["CurrentProfileVersion"] = value;
        }
        public string EmpireName {
            get =>  JsonProfile["EmpireName"]?.ToObject<string>() ?? "";

            set => JsonProfile["EmpireName"] = value;
        }
        public string EmpireLogo {
            get =>  JsonProfile["EmpireLogo"]?.ToObject<string>() ?? "";

            set => JsonProfile["EmpireLogo"] = value;
        }
        public int PlayerLevel {
            get => JsonProfile["PlayerLevel"]?.ToObject<int>() ?? 0;

            set => JsonProfile["PlayerLevel"] = value;
        }
        public int PlayerThrophies {
            get => JsonProfile["PlayerThrophies"]?.ToObject<int>() ?? 0;

            set => JsonProfile["PlayerThrophies"] = value;
        }
        public int PlayerXP {
            get => JsonProfile["PlayerXP"]?.ToObject<int>() ?? 0;

            set => JsonProfile["PlayerXP"] = value;
        }
        public string PlayerAvatar {
            get =>  JsonProfile["PlayerAvatar"]?.ToObject<string>() ?? "";

            set => JsonProfile["PlayerAvatar"] = value;
        }
        public string CrewName {
            get =>  JsonProfile["CrewName"]?.ToObject<string>() ?? "";

            set => JsonProfile["CrewName"] = value;
        }
        public int OpenedSurvey {
            get => JsonProfile["OpenedSurvey"]?.ToObject<int>() ?? 0;

            set => JsonProfile["OpenedSurvey"] = value;
        }
        public Dictionary<string, int> Tokens {
            // Each read builds a fresh dictionary, so edits to the returned object reach the
            // profile only when it is assigned back.
            get => JsonProfile["Tokens"]?.ToObject<Dictionary<string, int>>() ?? new Dictionary<string, int>();

            // Replaces the whole entry with a new JObject built from value, dropping keys that are
            // absent from it; value must not be null.
            set  {
                JObject tokens = new JObject();
                foreach(var item in value) {
                    tokens.Add(item.Key, item.Value);
                }

                JsonProfile["Tokens"] = tokens;
            }
        }

        public MatchersProfileSection(Profile profile) : base(profile, MatchersProfileKey ?? "") {}


        /// <summary>
        /// Read, update, write back: with Tokens {"a": 3}, calling SetTokens with a token whose Id
        /// is "a" and quantity 5 stores {"a": 5}, while a new Id is added beside the existing keys.
        /// </summary>
        public void SetTokens(Token token, int quantity) {
            var tokensItems = Tokens;
            if(tokensItems.ContainsKey(token.Id))
                tokensItems[token.Id] = quantity;
            else
                tokensItems.Add(token.Id, quantity);
            
            Tokens = tokensItems;
        }
    }
}
