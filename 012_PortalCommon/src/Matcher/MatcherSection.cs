/*
 * Builds the "_matchers" JSON object that the competition matchmaker reads, pulling values out of
 * a player profile JObject. The constants name the top-level keys. GenerateMatchers fills those
 * keys, some through the Get helpers and some with fixed values. It also copies nested Profile,
 * Inventory, Progression and RacingProgression values into sub-objects with SelectToken paths
 * under "$default". Missing profile values either fall back to a default after ?? or are stored as
 * JSON null.
 */
using Newtonsoft.Json.Linq;

namespace Portal.Common.Matcher
{
    /// <summary>
    /// The matchers required by new matchmaker for competitions.
    /// These matchers will be inserted into the snapshot (using replace key with new name "_matchers")
    /// </summary>
    public static partial class MatcherSection
    {
        /// <summary>
        /// Selector names the section that holds the whole object; it is not one of the keys that
        /// GenerateMatchers writes.
        /// </summary>
        public const string Selector = "_matchers";
        
        /// <summary>
        /// Selector for EmpireName.
        /// </summary>
        public const string EmpireName = "EmpireName";

        public const string PlayerLevel = "PlayerLevel";
        
        /// <summary>
        /// Receives the trophy score passed to GenerateMatchers, not a value read from the profile.
        /// </summary>
        public const string PlayerThrophies = "PlayerThrophies";

        /// <summary>
        /// Selector for EmpireLogo.
        /// </summary>
        public const string EmpireLogo = "EmpireLogo";
        
        public const string PlayerXP = "PlayerXP";
        
        public const string PlayerAvatar = "PlayerAvatar";
        
        public const string CrewName = "CrewName";
        
        public const string CompetitionLevel = "CompetitionLevel";
        
        public const string CompetitionNumParticipants = "CompetitionNumParticipants";

        public const string OpenedSurvey = "OpenedSurvey";

        /// <summary>
        /// GenerateMatchers writes a fixed number here rather than reading one from the profile.
        /// </summary>
        public const string CurrentProfileVersion = "CurrentProfileVersion";

        /// <summary>
        /// Get the Empire Name from profile data.
        /// </summary>
        public static string GetEmpireName(JObject profile)
        {
            // If the path finds no token, ?. yields null and ?? turns it into an empty string, so
            // callers never receive null.
            return profile.SelectToken("$default./Profile.EmpireName")?.Value<string>() ?? string.Empty;
        }

        public static string GetAvatar(JObject profile)
        {
            return "";
        }

        public static string GetEmpireLogo(JObject profile)
        {
            // Uses ToString() rather than Value<string>(), so a logo token that is not a plain
            // string comes back as its JSON text instead of failing a cast.
            return profile.SelectToken("$default./Profile.EmpireLogo")?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The result comes back through the out parameter as a new JObject; the profile is only
        /// read.
        /// </summary>
        public static void GenerateMatchers(JObject profile, int throphyScore, out JObject matchers)
        {
            // Fallbacks apply only to missing tokens: for example, a profile without GameRating
            // gets -1, LastRacePosition gets 1 and the counters get 0. Paths with no ?? (such as
            // __Tokens and __CarInfos) produce a key whose value is JSON null.
            matchers = new JObject()
            {
                [EmpireName] = GetEmpireName(profile),
                [PlayerLevel] = GetPlayerLevel(profile),
                [PlayerThrophies] = throphyScore,
                [EmpireLogo] = GetEmpireLogo(profile),
                [PlayerXP] = GetPlayerXP(profile),
                [OpenedSurvey] = GetOpenedSurvey(profile),
                [PlayerAvatar] = string.Empty,
                [CrewName] = string.Empty,
                [CompetitionLevel] = 1,
                [CompetitionNumParticipants] = 1,
                [CurrentProfileVersion] = 170,
                ["Profile"] = new JObject()
                {
                    ["__IAPPackBought"] =  profile.SelectToken("$default./Profile.__IAPPackBought"),
                    ["IsOpenBetaPlayer"] =  profile.SelectToken("$default./Profile.IsOpenBetaPlayer") ?? false,
                    ["IsTutorialCompleted"] =  profile.SelectToken("$default./Profile.IsTutorialCompleted") ?? false,
                    ["GameRating"] = profile.SelectToken("$default./Profile.GameRating") ?? -1
                },
                ["Inventory"] = new JObject()
                {
                    ["LootTableID"] = profile.SelectToken("$default./Inventory.LootTableID") ?? string.Empty,
                    ["__StorageFillState"] = profile.SelectToken("$default./Inventory.__StorageFillState") ?? 0,
                    ["__Tokens"] = profile.SelectToken("$default./Inventory.__Tokens")
                },

                ["Progression"] = new JObject()
                {
                    ["__CarInfos"] = profile.SelectToken("$default./Progression.__CarInfos"),
                    ["Obstructions"] = profile.SelectToken("$default./Progression.Obstructions"),
                },

                ["RacingProgression"] = new JObject()
                {
                    ["CurrentRacingEventDataId"] = profile.SelectToken("$default./RacingProgression.CurrentRacingEventDataId") ?? string.Empty,
                    ["LastRaceWasLost"] = profile.SelectToken("$default./RacingProgression.LastRaceWasLost") ?? 0,
                    ["CurrentRacingEventEndDate"] = profile.SelectToken("$default./RacingProgression.CurrentRacingEventEndDate"),
                    ["LastRacePosition"] = profile.SelectToken("$default./RacingProgression.LastRacePosition") ?? 1,

                    ["CareerProgress"] = profile.SelectToken("$default./RacingProgression.CareerProgress") ?? 0,
                    ["CareerRaceCompleted"] = profile.SelectToken("$default./RacingProgression.CareerRaceCompleted") ?? 0,
                    ["TrialRaceCompleted"] = profile.SelectToken("$default./RacingProgression.TrialRaceCompleted") ?? 0,

                    ["CareerTrophies"] = profile.SelectToken("$default./RacingProgression.CareerTrophies") ?? 0,
                }
            };
        }
    }
}
