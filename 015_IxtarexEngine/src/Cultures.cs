/*
 * Resolves culture codes to .NET CultureInfo objects and wraps them in a comparable Culture value.
 * CultureManager is a singleton that indexes every system culture by lowercased name and adds
 * fallback cultures for codes the system lacks. Culture's constructors find a LanguageInfo, derive
 * an upper-case country and fetch the CultureInfo from that manager, throwing when either lookup
 * fails. The CultureInfo subclasses, with the shared calendars in Calendars, supply those
 * fallbacks, and CultureUtils checks whether a string is made only of currency characters, digits
 * and separators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Shared calendar instances handed to the Arabic and Thai fallback cultures built by
    /// CultureManager.
    /// </summary>
    public static class Calendars
    {
        public static ThaiBuddhistCalendar ThaiBuddhistCalendar = new ThaiBuddhistCalendar();
        public static UmAlQuraCalendar UmAlQuraCalendar = new UmAlQuraCalendar();
    }

    /// <summary>
    /// Equality, ordering, hashing and string conversion all use CultureCode alone, so two values
    /// with the same language but different countries are equal; a default-initialised value has a
    /// null Language and an empty CultureCode.
    /// </summary>
    public struct Culture : IComparable<Culture>, IComparable
    {
        public LanguageInfo Language { get; private set; }
        public string Country { get; private set; }
        public string CultureCode { get { return Language?.LanguageCode ?? ""; } }
        public CultureInfo CultureInfo { get; private set; }

        public const string InvariantCountry = "IV";

        /// <summary>
        /// Country comes from the argument if given, else from the second hyphen-separated part of
        /// the language code, else InvariantCountry: a language code "pt-br" with no country gives
        /// "BR", and "fr" gives "IV". A supplied CultureInfo skips the manager lookup.
        /// </summary>
        public Culture(LanguageInfo language, string country = null, CultureInfo info = null)
        {
            if (language == null)
            {
                throw new ArgumentNullException("language must not be null");
            }
            Language = language;
            Country = country?.ToUpper();
            if(Country == null)
            {
                string[] cultureParts = language.LanguageCode.Split('-');
                if(cultureParts.Length > 1 && cultureParts[1] != "")
                {
                    Country = cultureParts[1].ToUpper();
                }
                else
                {
                    Country = InvariantCountry;
                }
            }
            CultureInfo = info ?? CultureManager.Instance.GetCulture(language.LanguageCode);
            // The manager returns null for unknown codes, so this check keeps a constructed
            // Culture backed by a CultureInfo.
            if (CultureInfo == null)
            {
                throw new InvalidOperationException("Failed to find CultureInfo");
            }
        }

        /// <summary>
        /// For a code like "fr-CA" the whole code is tried as a language first, then only the part
        /// before the first hyphen. CultureCode then reflects the matched language rather than the
        /// input, while Country is still taken from the input.
        /// </summary>
        public Culture(string cultureCode)
        {
            if (String.IsNullOrEmpty(cultureCode))
            {
                throw new ArgumentNullException("cultureCode must not be null or empty");
            }
            Language = LanguageInfo.FindLanguage(cultureCode, null);
            Country = InvariantCountry;
            string[] cultureParts = cultureCode.Split('-');

            if (Language == null && cultureParts.Length != 0)
            {
                Language = LanguageInfo.FindLanguage(cultureParts[0], null);
                if(Language == null)
                {
                    throw new InvalidOperationException("Failed to find Language");
                }
            }
            CultureInfo = CultureManager.Instance.GetCulture(Language.LanguageCode);
            if (CultureInfo == null)
            {
                throw new InvalidOperationException("Failed to find CultureInfo");
            }

            // Country stays InvariantCountry unless a non-empty second part exists, so "fr-" keeps
            // "IV".
            if (cultureParts.Length > 1 && cultureParts[1] != "")
            {
                Country = cultureParts[1].ToUpper();
            }
        }

        /// <summary>
        /// Lets strings stand in for a Culture; an empty or unknown code throws from the
        /// constructor.
        /// </summary>
        public static implicit operator Culture(string cultureCode)
        {
            return new Culture(cultureCode);
        }

        public static implicit operator string(Culture culture)
        {
            return culture.CultureCode;
        }

        public override string ToString()
        {
            return CultureCode;
        }

        public int CompareTo(Culture other)
        {
            return CultureCode.CompareTo(other.CultureCode);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((Culture)obj);
        }

        public override bool Equals(object obj)
        {
            return CultureCode == ((Culture)obj).CultureCode;
        }

        public bool Equals(Culture p)
        {
            return CultureCode == p.CultureCode;
        }

        public override int GetHashCode()
        {
            return CultureCode.GetHashCode();
        }

        public static bool operator ==(Culture a, Culture b)
        {
            return a.CultureCode == b.CultureCode;
        }

        public static bool operator !=(Culture a, Culture b)
        {

            return !(a == b);
        }
    }

    /// <summary>
    /// CultureManager builds this with the Um Al-Qura calendar only when the system has no "ar"
    /// culture.
    /// </summary>
    public class ArabicCulture : CultureInfo
    {
        public ArabicCulture(Calendar calendar) : base(LanguageInfo.ArabicModernStandard.LanguageCode)
        {
            DateTimeFormat.Calendar = calendar;
        }
    }

    // http://w3c.github.io/l10n/charmod-types/?lang=pt-br&type=lang
    // http://w3c.github.io/l10n/charmod-lang/?lang=pt-br
    public class BrazilianCulture : CultureInfo
    {
        /// <summary>
        /// A fresh NumberFormatInfo keeps invariant defaults such as two decimals and groups of
        /// three; currency negative pattern 9 is "-$ n" and positive 2 is "$ n", so -1234.5 as
        /// currency gives "-R$ 1.234,50", and percent pattern 1 gives "n%" and "-n%".
        /// </summary>
        public BrazilianCulture() : base(LanguageInfo.BrazilianPortuguese.LanguageCode)
        {
            NumberFormat = new NumberFormatInfo();
            NumberFormat.CurrencyDecimalSeparator = ",";
            NumberFormat.CurrencyGroupSeparator = ".";
            NumberFormat.CurrencyNegativePattern = 9;
            NumberFormat.CurrencyPositivePattern = 2;
            NumberFormat.CurrencySymbol = "R$";
            NumberFormat.NumberDecimalSeparator = ",";
            NumberFormat.NumberGroupSeparator = ".";
            NumberFormat.PercentDecimalSeparator = ",";
            NumberFormat.PercentGroupSeparator = ".";
            NumberFormat.PercentNegativePattern = 1;
            NumberFormat.PercentPositivePattern = 1;
        }
    }

    public class ThaiCulture : CultureInfo
    {
        /// <summary>
        /// Seven entries, Sunday first, as DateTimeFormatInfo.ShortestDayNames requires; its setter
        /// rejects any other length.
        /// </summary>
        static String[] ShortestDayNames = { "อ", "จ", "อ", "พ", "พ", "ศ", "ส" };

        public ThaiCulture(Calendar calendar) : base(LanguageInfo.Thai.LanguageCode)
        {
            DateTimeFormat.Calendar = calendar;
            DateTimeFormat.ShortestDayNames = ShortestDayNames;
        }
    }

    public static class CultureUtils
    {
        /// <summary>
        /// True only when the string holds a character from the Currencies language and nothing but
        /// whitespace remains after stripping those characters, digits, '.', ',' and ':'. "12,50"
        /// fails the first test; "12a" plus a currency character fails the second because "a"
        /// remains.
        /// </summary>
        public static bool IsMoney(string str)
        {
            if (LanguageInfo.Currencies.ContainsCharactersFromThisLanguage(str))
            {
                char[] allowedCharacters = { '.', ',', ':' };
                char[] allowedNumbers = "0123456789".ToCharArray();
                str = LanguageInfo.Currencies.RemoveCharactersFromThisLanguage(str);
                str = new string(str.ToCharArray().Except(allowedCharacters).ToArray());
                str = new string(str.ToCharArray().Except(allowedNumbers).ToArray());
                return String.IsNullOrWhiteSpace(str);
            }
            return false;
        }
    }

    /// <summary>
    /// Filled once when Instance is initialised; lookups lowercase their argument, so "PT-BR" and
    /// "pt-br" find the same entry.
    /// </summary>
    public class CultureManager
    {
        public static CultureManager Instance { get; } = new CultureManager();

        static private CultureManager Manager { get; set; }

        private Dictionary<string, CultureInfo> Cultures = new Dictionary<string, CultureInfo>();

        private CultureManager()
        {
            LoadAllCultures();
        }

        private Ixtarex.Collections.HashSet<string> NotFoundCultures = new Ixtarex.Collections.HashSet<string>();

        private void LoadAllCultures()
        {
            // Cultures with an empty Name, such as the invariant culture, are skipped.
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures).Where(x => !String.IsNullOrEmpty(x.Name)).ToArray();
            foreach (var culture in cultures)
            {
                Cultures.Add(culture.Name.ToLower(), culture);
            }

            // Each fallback is added only when its code is absent, so a system culture takes
            // precedence; "zt" is an alias reusing the system "zh-Hant" culture.
            if (!CultureExists("pt-br"))
            {
                Cultures.Add("pt-br", new BrazilianCulture());
            }

            if (!CultureExists("zt") && CultureExists("zh-Hant"))
            {
                Cultures.Add("zt", CultureInfo.GetCultureInfo("zh-Hant"));
            }

            if (!CultureExists("ar"))
            {
                Cultures.Add("ar", new ArabicCulture(Calendars.UmAlQuraCalendar));
            }

            if (!CultureExists("th"))
            {
                Cultures.Add("th", new ThaiCulture(Calendars.ThaiBuddhistCalendar));
            }
        }

        public bool CultureExists(string cultureCode)
        {
            return Cultures.ContainsKey(cultureCode.ToLower());
        }

        /// <summary>
        /// Returns null rather than throwing; the Culture constructors turn that null into an
        /// exception.
        /// </summary>
        public CultureInfo GetCulture(string cultureCode)
        {
            if (CultureExists(cultureCode))
            {
                return Cultures[cultureCode.ToLower()];
            }
            return null;
        }

        /// <summary>
        /// Records each unknown code once, lowercased; later calls for it in any letter case return
        /// early.
        /// </summary>
        public void PrintError(string cultureCode)
        {
            if (NotFoundCultures.Contains(cultureCode.ToLower()))
            {
                return;
            }
            NotFoundCultures.Add(cultureCode.ToLower());
        }
    }
}
