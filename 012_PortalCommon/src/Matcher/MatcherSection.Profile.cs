using Newtonsoft.Json.Linq;

namespace Portal.Common.Matcher
{
    public static partial class MatcherSection
    {
        /// <summary>
        /// Player level from the "$default" profile section; 0 when absent.
        /// </summary>
        public static int GetPlayerLevel(JObject profile)
        {
            return profile.SelectToken("$default./Profile.Level")?.Value<int>() ?? 0;
        }

        /// <summary>
        /// Player XP from the "$default" profile section; 0 when absent.
        /// </summary>
        public static int GetPlayerXP(JObject profile)
        {
            return profile.SelectToken("$default./Profile.XP")?.Value<int>() ?? 0;
        }

        /// <summary>
        /// Whether the player opened the survey, as 1 or 0; 0 when absent.
        /// </summary>
        public static int GetOpenedSurvey(JObject profile)
        {
            return profile.SelectToken("$default./Profile.OpenedSurvey")?.Value<int>() ?? 0;
        }
    }
}
