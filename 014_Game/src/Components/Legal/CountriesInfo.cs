using System;
using System.Collections.Generic;

namespace Game.Components.Legal
{
    /// <summary>
    /// Sorts a device country code (ISO 3166 alpha-2, any case) into the rule-set group the legal
    /// manager applies: Italy, the United Kingdom and Denmark; the other GDPR countries (EU and
    /// EEA); COPPA (United States); and the rest of the world.
    /// </summary>
    public class CountriesInfo
    {
        public enum CountryType
        {
            RotW,
            GDPR,
            COPPA,
            IT_UK_DK,
        }

        static readonly HashSet<string> s_itUkDk = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "IT", "GB", "UK", "DK" };

        static readonly HashSet<string> s_coppa = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "US" };

        static readonly HashSet<string> s_gdpr = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AT", "BE", "BG", "HR", "CY", "CZ", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "LV", "LT", "LU",
            "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE", "IS", "LI", "NO",
        };

        public CountryType GetCountryType(string country)
        {
            country = country?.Trim() ?? string.Empty;
            if (s_itUkDk.Contains(country))
                return CountryType.IT_UK_DK;
            if (s_coppa.Contains(country))
                return CountryType.COPPA;
            if (s_gdpr.Contains(country))
                return CountryType.GDPR;
            return CountryType.RotW;
        }
    }
}
