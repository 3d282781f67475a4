/*
 * Defines a fixed catalogue of languages. Each entry bundles number separators, a time separator,
 * character ranges used to detect or strip that language's script, a text direction, and optional
 * grammatical rule sets. Static instances are built with a private constructor and object
 * initializers, then gathered into the Languages list, whose order matches each LanguageIndex.
 * UpdateLanguages can append more entries from culture data at run time. Callers look up an entry
 * by code with FindLanguage, then use its instance methods to test or strip characters and to run
 * its rule sets over text.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Engine;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Every instance comes from a private constructor inside this class, and all properties have
    /// private setters, so an entry's data is fixed once its initializer runs. Static fields
    /// initialize in textual order, so every language field must stay above Languages; moving
    /// Languages higher would fill it with nulls.
    /// </summary>
    [DebuggerDisplay("Language={Exonym}")]
    public class LanguageInfo
    {

        /*************************************************************************
         *                         const, enum and class member
         **************************************************************************/

        static public string NBSP = "\u00A0";


        /// <summary>
        /// Any
        /// </summary>
        public static LanguageInfo Any = new LanguageInfo(",", ".", ":")
        {
            Exonym = "Any",
            Endonym = "Any",
            LanguageCode = "**",
            LanguageIndex = -1,
        };

        /// <summary>
        /// Currencies
        /// </summary>
        public static LanguageInfo Currencies = new LanguageInfo(",", ".", ":")
        {
            Exonym = "Currency",
            Endonym = "Currency",
            LanguageCode = "**",
            LanguageIndex = -2,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x0024, 0x0024, "Dollar Sign"),
                new UnicodeRange(0x00A2, 0x00A5, "Cent Sign"), // Cent, Pound, Yen Currency Signs
                new UnicodeRange(0x058F, 0x058F, "Mouch Sign"),
                new UnicodeRange(0x060B, 0x060B, "Afghani Sign"),
                new UnicodeRange(0x09F2, 0x09F3, "Bengali Letter Ra With Lower Diagonal"), // Bengali Rupee Mark, Bengali Rupee Sign
                new UnicodeRange(0x09FB, 0x09FB, "Bengali Ganda Mark"),
                new UnicodeRange(0x0AF1, 0x0AF1, "Gujarati Rupee Sign"),
                new UnicodeRange(0x0BF9, 0x0BF9, "Tamil Rupee Sign"),
                new UnicodeRange(0x0E3F, 0x0E3F, "Thai Currency Symbol Baht"),
                new UnicodeRange(0x17DB, 0x17DB, "Khmer Currency Symbol Riel"),
                new UnicodeRange(0x20A0, 0x20BF, ""),
                new UnicodeRange(0xA838, 0xA838, "North Indic Rupee Mark"),
                new UnicodeRange(0xFDFC, 0xFDFC, ""),
                new UnicodeRange(0xFE69, 0xFE69, "Small Dollar Sign"),
                new UnicodeRange(0xFF04, 0xFF04, "Fullwidth Dollar Sign"),
                new UnicodeRange(0xFFE0, 0xFFE1, "Fullwidth Cent Sign"), // Fullwidth Cent, Pound Signs
                new UnicodeRange(0xFFE5, 0xFFE6, "Fullwidth Yen Sign"), // Fullwidth Yen, Won Signs
            }
        };

        /// <summary>
        /// English
        /// </summary>
        public static LanguageInfo English = new LanguageInfo(",", ".", ":")
        {
            Exonym = "English",
            Endonym = "English",
            LanguageCode = "en",
            LanguageIndex = 0,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x20AC, 0x20AC, "Euro Sign"),
                new UnicodeRange(0x20B5, 0x20B5, "Cedi Sign"),
            }
        };

        /// <summary>
        /// French
        /// </summary>
        public static LanguageInfo French = new LanguageInfo(NBSP, ".", ":")
        {
            Exonym = "French",
            Endonym = "Français",
            LanguageCode = "fr",
            LanguageIndex = 1,
            GroupNumbersAbove = 9999,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x00C0, 0x00FF, "Partial Basic Latin"),
                new UnicodeRange(0x0100, 0x017F, "Latin Extended-A"),
                new UnicodeRange(0x0180, 0x024F, "Latin Extended-B"),
            },
            Rules = new GrammaticalRules()
            {
                new FrenchNonBreakingSpaceGrammaticalRule()
            }
        };

        /// <summary>
        /// German
        /// </summary>
        public static LanguageInfo German = new LanguageInfo(".", ",", ":")
        {
            Exonym = "German",
            Endonym = "Deutsch",
            LanguageCode = "de",
            LanguageIndex = 2
        };

        /// <summary>
        /// Italian
        /// </summary>
        public static LanguageInfo Italian = new LanguageInfo(".", ",", ":")
        {
            Exonym = "Italian",
            Endonym = "Italiano",
            LanguageCode = "it",
            LanguageIndex = 3
        };

        /// <summary>
        /// Spanish
        /// </summary>
        public static LanguageInfo Spanish = new LanguageInfo(NBSP, ".", ":")
        {
            Exonym = "Spanish",
            Endonym = "Español",
            LanguageCode = "es",
            LanguageIndex = 4,
            GroupNumbersAbove = 9999
        };

        /// <summary>
        /// Japanese
        /// </summary>
        public static LanguageInfo Japanese = new LanguageInfo(",", ".", ":")
        {
            Exonym = "Japanese",
            Endonym = "日本語",
            LanguageCode = "ja",
            LanguageIndex = 5,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x00A5, 0x00A5, "Yen Currency Sign"),
                new UnicodeRange(0x00A1, 0x017E, "Latin Special Characters"),

                new UnicodeRange(0x3000, 0x30FF, ""),    // J_JAPANESE_PHONOGRAM
                new UnicodeRange(0xFFE5, 0xFFE5, ""),           // Seems to be missing from J_JAPANESE_PHONOGRAM
                new UnicodeRange(0x4E00, 0x9FFF, "Kanji"),

                // plus there are more special characters used in J version:
                new UnicodeRange(0xFE30, 0xFE44, "Vertical Characters"),
                new UnicodeRange(0xFF01, 0xFF5A, "Fullwidth Latin"),
                new UnicodeRange(0xFF61, 0xFF9F, "Halfwidth Katakana"),
                new UnicodeRange(0xFFE0, 0x1017A, "Special Characters"),
                new UnicodeRange(0x1017B, 0x10324, "Alternate Glyphes")
            }
        };

        /// <summary>
        /// Korean
        /// </summary>
        public static LanguageInfo Korean = new LanguageInfo(",", ".", ":")
        {
            Exonym = "Korean",
            Endonym = "한국어",
            LanguageCode = "ko",
            LanguageIndex = 6,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0xAC00, 0xD7AF, ""),    // Korean Hangul Syllables
                new UnicodeRange(0x1100, 0x11FF, ""),    // Hangul Jamo
                new UnicodeRange(0x3130, 0x318F, ""),    // Hangul Compatibility Jamo
                new UnicodeRange(0x3200, 0x32FF, ""),    // Korean Circled Hangul
            }
        };

        /// <summary>
        /// Chinese
        /// </summary>
        public static LanguageInfo ChineseSimplifiedMandarin = new LanguageInfo(",", ".", ":")
        {
            Exonym = "ChineseSimplifiedMandarin",
            Endonym = "简体中文",
            LanguageCode = "zh",
            LanguageIndex = 7,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x3100, 0x312F, ""),
                new UnicodeRange(0x4E00, 0x9FFF, ""),
                new UnicodeRange(0x3400, 0x4DFF, ""),
                new UnicodeRange(0xFF1A, 0xFF1A, ""),
            },
            Rules = new GrammaticalRules()
            {
                new ChineseCommaAndExclamationMarkGrammaticalRule()
            }
        };

        /// <summary>
        /// Portuguese
        /// </summary>
        public static LanguageInfo Portuguese = new LanguageInfo(",", ".", ":")
        {
            Exonym = "Portuguese",
            Endonym = "Português",
            LanguageCode = "pt",
            LanguageIndex = 8,
            GroupNumbersAbove = 9999,
        };

        /// <summary>
        /// Russian
        /// </summary>
        public static LanguageInfo Russian = new LanguageInfo(NBSP, ".", ":")
        {
            Exonym = "Russian",
            Endonym = "Русский язык",
            LanguageCode = "ru",
            LanguageIndex = 9,
            GroupNumbersAbove = 9999,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x0400, 0x052F, ""),
                new UnicodeRange(0x20BD, 0x20BD, ""),
                new UnicodeRange(0x2DE0, 0x2DFF, ""),
                new UnicodeRange(0xA640, 0xA69F, ""),
                new UnicodeRange(0x1C80, 0x1C8F, ""),
                new UnicodeRange(0x1D2B, 0x1D2B, ""),
                new UnicodeRange(0x1D78, 0x1D78, ""),
                new UnicodeRange(0xFE2E, 0xFE2F, ""),
            }
        };

        /// <summary>
        /// Turkish
        /// </summary>
        public static LanguageInfo Turkish = new LanguageInfo(".", ",", ":")
        {
            Exonym = "Turkish",
            Endonym = "Türkçe",
            LanguageCode = "tr",
            LanguageIndex = 10,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x00C7, 0x00C7, ""),
                new UnicodeRange(0x00D6, 0x00D6, ""),
                new UnicodeRange(0x00DC, 0x00DC, ""),
                new UnicodeRange(0x00E7, 0x00E7, ""),
                new UnicodeRange(0x00F6, 0x00F6, ""),
                new UnicodeRange(0x00FC, 0x00FC, ""),
                new UnicodeRange(0x011E, 0x011F, ""),
                new UnicodeRange(0x0130, 0x0131, ""),
                new UnicodeRange(0x015E, 0x015F, ""),
            }
        };

        /// <summary>
        /// Arabic
        /// </summary>
        public static LanguageInfo ArabicModernStandard = new LanguageInfo(",", ".", ":")
        {
            Exonym = "ArabicModernStandard",
            Endonym = "اللغة العربية الفصحى",
            LanguageCode = "ar",
            LanguageIndex = 11,
            Direction = LocDirection.RightToLeft,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x0600, 0x08FF, ""),    // Arabic
            },
        };

        /// <summary>
        /// Thai
        /// </summary>
        public static LanguageInfo Thai = new LanguageInfo(",", ".", ":")
        {
            Exonym = "Thai",
            Endonym = "ภาษาไทย",
            LanguageCode = "th",
            LanguageIndex = 12,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x0E00, 0x0E7F, ""),
            },
            Rules = new GrammaticalRules()
            {
                new ThaiNonBreakingSpaceBeforeMaiyamokRule(),
            },
            NameRules = new GrammaticalRules()
             {
                new ThaiForeignWordsGrammaticalRule(),
            },
        };

        /// <summary>
        /// Indonesian
        /// </summary>
        public static LanguageInfo Indonesian = new LanguageInfo(".", ",", ":")
        {
            Exonym = "Indonesian",
            Endonym = "Bahasa Indonesia",
            LanguageCode = "id",
            LanguageIndex = 13
        };

        /// <summary>
        /// Vietnamese is the only entry here with Supported set to false; every other entry keeps
        /// the default of true.
        /// </summary>
        public static LanguageInfo Vietnamese = new LanguageInfo(",", ".", ":")
        {
            Exonym = "Vietnamese",
            Endonym = "tiếng việt",
            LanguageCode = "vi",
            LanguageIndex = 14,
            Supported = false
        };

        /// <summary>
        /// Uses the code "zt", which ExpandedLanguageCode turns into "zh-hant". It shares the
        /// Chinese comma and exclamation mark rule with ChineseSimplifiedMandarin but has no
        /// UnicodeRanges, so its character tests never match.
        /// </summary>
        public static LanguageInfo ChineseTraditionalCantonese = new LanguageInfo(",", ".", ":")
        {
            Exonym = "ChineseTraditionalCantonese",
            Endonym = "繁體中文",
            LanguageCode = "zt",
            LanguageIndex = 15,
            Rules = new GrammaticalRules()
            {
                new ChineseCommaAndExclamationMarkGrammaticalRule()
            }
        };

        /// <summary>
        /// Dutch uses "." for grouping and "," for decimals like German, but carries the same two
        /// currency ranges as English.
        /// </summary>
        public static LanguageInfo Dutch = new LanguageInfo(".", ",", ":")
        {
            Exonym = "Dutch",
            Endonym = "Nederlands",
            LanguageCode = "nl",
            LanguageIndex = 16,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x20AC, 0x20AC, "Euro Sign"),
                new UnicodeRange(0x20B5, 0x20B5, "Cedi Sign"),
            }
        };



        #region derivative english
        /// <summary>
        /// The regional English entries repeat English's separators and ranges under their own
        /// codes and indexes. FindLanguage compares whole codes, so "en-us" finds this entry and
        /// never falls back to "en".
        /// </summary>
        public static LanguageInfo AmericanEnglish = new LanguageInfo(",", ".", ":")
        {
            Exonym = "AmericanEnglish",
            Endonym = "English (United States)",
            LanguageCode = "en-us",
            LanguageIndex = 17,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x20AC, 0x20AC, "Euro Sign"),
                new UnicodeRange(0x20B5, 0x20B5, "Cedi Sign"),
            }
        };

        public static LanguageInfo AustralianEnglish = new LanguageInfo(",", ".", ":")
        {
            Exonym = "AustralianEnglish",
            Endonym = "English (Australia)",
            LanguageCode = "en-au",
            LanguageIndex = 18,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x20AC, 0x20AC, "Euro Sign"),
                new UnicodeRange(0x20B5, 0x20B5, "Cedi Sign"),
            }
        };

        public static LanguageInfo BritishEnglish = new LanguageInfo(",", ".", ":")
        {
            Exonym = "BritishEnglish",
            Endonym = "English (United Kingdom)",
            LanguageCode = "en-gb",
            LanguageIndex = 19,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x20AC, 0x20AC, "Euro Sign"),
                new UnicodeRange(0x20B5, 0x20B5, "Cedi Sign"),
            }
        };

        #endregion


        #region derivative french
        /// <summary>
        /// CanadianFrench runs its own non-breaking space rule class instead of the one used by
        /// French and FranceFrench. Its separators, grouping threshold and ranges are otherwise the
        /// same as French.
        /// </summary>
        public static LanguageInfo CanadianFrench = new LanguageInfo(NBSP, ".", ":")
        {
            Exonym = "CanadianFrench",
            Endonym = "Français (Canadien)",
            LanguageCode = "fr-ca",
            LanguageIndex = 20,
            GroupNumbersAbove = 9999,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x00C0, 0x00FF, "Partial Basic Latin"),
                new UnicodeRange(0x0100, 0x017F, "Latin Extended-A"),
                new UnicodeRange(0x0180, 0x024F, "Latin Extended-B"),
            },
            Rules = new GrammaticalRules()
            {
                new CanadianFrenchNonBreakingSpaceGrammaticalRule()
            }
        };

        public static LanguageInfo FranceFrench = new LanguageInfo(NBSP, ".", ":")
        {
            Exonym = "FranceFrench",
            Endonym = "Français (France)",
            LanguageCode = "fr-fr",
            LanguageIndex = 21,
            GroupNumbersAbove = 9999,
            UnicodeRanges = new List<UnicodeRange>() {
                new UnicodeRange(0x00C0, 0x00FF, "Partial Basic Latin"),
                new UnicodeRange(0x0100, 0x017F, "Latin Extended-A"),
                new UnicodeRange(0x0180, 0x024F, "Latin Extended-B"),
            },
            Rules = new GrammaticalRules()
            {
                new FrenchNonBreakingSpaceGrammaticalRule()
            }
        };

        #endregion


        #region derivative portuguese
        /// <summary>
        /// Both Portuguese variants keep Portuguese's "," grouping, unlike French and Spanish, but
        /// share its 9999 grouping threshold.
        /// </summary>
        public static LanguageInfo BrazilianPortuguese = new LanguageInfo(",", ".", ":")
        {
            Exonym = "BrazilianPortuguese",
            Endonym = "Português (Brasil)",
            LanguageCode = "pt-br",
            LanguageIndex = 22,
            GroupNumbersAbove = 9999,
        };

        public static LanguageInfo PortugalPortuguese = new LanguageInfo(",", ".", ":")
        {
            Exonym = "PortugalPortuguese",
            Endonym = "Português (Portugal)",
            LanguageCode = "pt-pt",
            LanguageIndex = 23,
            GroupNumbersAbove = 9999,
        };

        #endregion


        /// <summary>
        /// Marked obsolete, so the compiler warns on use. Nothing in this class reads or assigns
        /// it; FindLanguage takes its fallback as a parameter instead.
        /// </summary>
        [Obsolete]
        public static LanguageInfo DefaultLanguage = null;

        /// <summary>
        /// Registry searched by FindLanguage and extended by UpdateLanguages. Any and Currencies
        /// are not in it, so the code "**" finds neither of them. The position of each entry equals
        /// its LanguageIndex, from 0 for English to 23 for PortugalPortuguese.
        /// </summary>
        public static List<LanguageInfo> Languages = new List<LanguageInfo>() {
            English,
            French,
            German,
            Italian,
            Spanish,
            Japanese,
            Korean,
            ChineseSimplifiedMandarin,
            Portuguese,
            Russian,
            Turkish,
            ArabicModernStandard,
            Thai,
            Indonesian,
            Vietnamese,
            ChineseTraditionalCantonese,
            Dutch,

            AmericanEnglish,
            AustralianEnglish,
            BritishEnglish,
            CanadianFrench,
            FranceFrench,
            BrazilianPortuguese,
            PortugalPortuguese
        };

        /// <summary>
        /// Starts as an empty list. Entries that never set it (German, Italian, Spanish,
        /// Portuguese, Indonesian, Vietnamese, ChineseTraditionalCantonese, Any) therefore never
        /// match in the character test methods, and RemoveCharactersFromThisLanguage returns their
        /// input unchanged.
        /// </summary>
        public List<UnicodeRange> UnicodeRanges { get; private set; } = new List<UnicodeRange>();
        public string Exonym { get; private set; }
        public string Endonym { get; private set; }
        public string LanguageCode { get; private set; }
        /// <summary>
        /// Listed entries use their position in Languages. Any uses -1 and Currencies uses -2,
        /// which keeps both apart from every list position.
        /// </summary>
        public int LanguageIndex { get; private set; }
        /// <summary>
        /// French, Spanish, Portuguese, Russian and their regional variants set this to 9999. Every
        /// other entry keeps the default of 0.
        /// </summary>
        public int GroupNumbersAbove { get; private set; } // A value of 0 will avoid grouping for all numbers.
        public double GroupFloatNumbersAbove { get; private set; }
        /// <summary>
        /// The constructor sets only the currency group and decimal separators. Entries added by
        /// UpdateLanguages use the parameterless constructor, so they keep the values of a fresh
        /// NumberFormatInfo.
        /// </summary>
        public NumberFormatInfo DoubleNumberFormat { get; private set; } = new NumberFormatInfo();
        /// <summary>
        /// Shares the grouping separator with DoubleNumberFormat. CurrencyDecimalDigits is forced
        /// to 0 and the decimal separator is never set, so integers format without a fractional
        /// part.
        /// </summary>
        public NumberFormatInfo IntegerNumberFormat { get; private set; } = new NumberFormatInfo();
        /// <summary>
        /// Every entry built here passes ":". Entries from UpdateLanguages leave this null.
        /// </summary>
        public string NumberFormatTimeSeparator { get; private set; } // per language default time separator: ':' or '.'
        public bool Supported { get; private set; } = true;
        /// <summary>
        /// Only ArabicModernStandard sets RightToLeft. All others keep the enum's default value, as
        /// does Alignment for every entry.
        /// </summary>
        public LocDirection Direction { get; private set; }
        public LocAlignment Alignment { get; private set; }
        /// <summary>
        /// Set only for French, FranceFrench, CanadianFrench, both Chinese entries and Thai. It is
        /// null elsewhere, which ApplyGrammaticalRules treats as no rules.
        /// </summary>
        public GrammaticalRules Rules { get; private set; }
        /// <summary>
        /// Only Thai sets name rules. For every other entry, ApplyNameGrammaticalRules returns its
        /// input unchanged.
        /// </summary>
        public GrammaticalRules NameRules { get; private set; }

        public LocParams DefaultLocParams
        {
            get
            {
                // Builds a new LocParams on every read, combining this entry's alignment and
                // direction with Smart formatting. Changing the returned object does not affect
                // later reads.
                return new LocParams(Alignment, Direction, LocFormattingType.Smart);
            }
        }
        public string ExpandedLanguageCode
        {
            get
            {
                // The check is case-sensitive and matches only "zh" and "zt". For example, "zt"
                // yields "zh-hant", while "ZH" and "en-us" come back unchanged.
                if (this.LanguageCode == "zh")
                    return "zh-hans";
                else if (this.LanguageCode == "zt")
                    return "zh-hant";
                else
                    return this.LanguageCode;
            }
        }

        [Obsolete]
        public CultureInfo CultureInfo
        {
            get
            {
                // Asks CultureManager for a culture on every read, using the short LanguageCode
                // rather than ExpandedLanguageCode.
                return CultureManager.Instance.GetCulture(LanguageCode);
            }
        }


        /*************************************************************************
         *                                Constructors
         **************************************************************************/

        private LanguageInfo() { }

        /// <summary>
        /// Arguments are the grouping separator, the decimal separator and the time separator, in
        /// that order. For example, German passes (".", ",", ":"), so 1234.5 uses "." for groups
        /// and "," for decimals. The object initializer at each call site runs after this body, so
        /// it can override any value set here.
        /// </summary>
        private LanguageInfo(string numberFormatGroupingSeparator, string numberFormatDecimalSeparator, string numberFormatTimeSeparator)
        {
            DoubleNumberFormat.CurrencyGroupSeparator = numberFormatGroupingSeparator;
            DoubleNumberFormat.CurrencyDecimalSeparator = numberFormatDecimalSeparator;
            IntegerNumberFormat.CurrencyGroupSeparator = numberFormatGroupingSeparator;
            IntegerNumberFormat.CurrencyDecimalDigits = 0;
            NumberFormatTimeSeparator = numberFormatTimeSeparator;
        }


        /*************************************************************************
         *                         Public methods
         **************************************************************************/

        public static LanguageInfo FindLanguage(string languageCode, LanguageInfo defaultLanguage = null)
        {
            // A null code skips the search and returns the fallback, which is itself null when no
            // fallback is given.
            if (languageCode == null)
                return defaultLanguage;

            // Both sides are lowercased, so "FR-CA" finds the "fr-ca" entry. The first match in
            // list order wins, which means an entry appended later with a duplicate code is never
            // returned.
            LanguageInfo result = Languages.FirstOrDefault(x => x.LanguageCode.ToLower() == languageCode.ToLower());
            // With no match, the caller's fallback is returned, or null if none was given.
            return result ?? defaultLanguage;

        }

        /// <summary>
        /// Each requested code that FindLanguage cannot resolve is turned into a new entry from
        /// CultureManager's culture data. Codes it already resolves are skipped, and so are codes
        /// with no culture. New entries go to the end of the shared static list, so they are
        /// visible to every later FindLanguage call.
        /// </summary>
        public static void UpdateLanguages(List<string> supportedLanguages)
        {
            foreach (string lang in supportedLanguages)
            {
                if (LanguageInfo.FindLanguage(lang, null) == null)
                {
                    // A null result means CultureManager has no culture for this code, and nothing
                    // is added for it.
                    CultureInfo cultureInfo = CultureManager.Instance.GetCulture(lang);
                    if (cultureInfo != null)
                    {
                        // LanguageIndex is read before Add, so the new entry's index equals its
                        // list position, preserving the list invariant. The Exonym removes
                        // non-word characters with \W, so a display name such as "Polish (Poland)"
                        // becomes "PolishPoland". The stored code is the culture's two-letter ISO
                        // name, not the requested string. The new entry gets only the euro and
                        // cedi ranges, with no rules and no separators.
                        LanguageInfo.Languages.Add(new LanguageInfo
                        {
                            Exonym = Regex.Replace(cultureInfo.DisplayName, @"\W", string.Empty),
                            Endonym = cultureInfo.DisplayName,
                            LanguageCode = cultureInfo.TwoLetterISOLanguageName,
                            LanguageIndex = LanguageInfo.Languages.Count,
                            UnicodeRanges = new List<UnicodeRange>() {
                                new UnicodeRange(0x20AC, 0x20AC, "Euro Sign"),
                                new UnicodeRange(0x20B5, 0x20B5, "Cedi Sign"),
                            }
                        });
                    }
                }
            }
        }


        public bool ContainsCharactersFromThisLanguage(string str)
        {
            // Null is treated as an empty string, which has no characters and so returns false.
            str = str ?? "";

            foreach (char c in str)
            {
                foreach (UnicodeRange unicodeRange in this.UnicodeRanges)
                {
                    // Stops at the first character that falls in any range. For English, "Price
                    // €5" returns true on reaching the euro sign.
                    if (unicodeRange.IsInRange(c))
                        return true;
                }
            }

            return false;
        }


        // Return a string with all characters of this language removed from it.
        public string RemoveCharactersFromThisLanguage(string str)
        {
            // Null input yields an empty string rather than an exception.
            str = str ?? "";

            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                bool supportedChar = false;
                foreach (UnicodeRange unicodeRange in this.UnicodeRanges)
                {
                    // Once a range has matched, the || skips IsInRange for the remaining ranges,
                    // though the loop itself still runs over all of them.
                    supportedChar = supportedChar || unicodeRange.IsInRange(c);
                }
                // Only characters outside every range are kept. For English, "€5 or ₵5" becomes "5
                // or 5", since both currency signs fall in its ranges.
                if (!supportedChar)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public string ApplyGrammaticalRules(string str)
        {
            // Returns the input unchanged when this entry has no Rules. The input is also returned
            // if ApplyRules yields null.
            return Rules?.ApplyRules(str) ?? str;
        }

        public string ApplyNameGrammaticalRules(string str)
        {
            // Same fallback as ApplyGrammaticalRules, but it runs NameRules, which only Thai sets
            // here.
            return NameRules?.ApplyRules(str) ?? str;
        }
        /// <summary>
        /// Single-character form of ContainsCharactersFromThisLanguage. It returns false for
        /// entries whose UnicodeRanges is empty.
        /// </summary>
        public bool IsCharInUnicodeRanges(char code)
        {
            foreach (UnicodeRange unicodeRange in this.UnicodeRanges)
            {
                if (unicodeRange.IsInRange(code))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
