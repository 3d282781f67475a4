/*
 * Loads JSON string tables for each language from a folder, caches them in a map guarded by a
 * lock, and turns LocIds into display text. FormatString first remaps the id, then resolves it
 * against the cache, loading the table from disk on a miss. It then substitutes `{…}` placeholders
 * from a named dictionary or from positional arguments, and finally wraps the text in font or span
 * markup. Font choice comes from the game settings' language-to-font mappings, with glyph checks
 * against loaded font files or language Unicode ranges. OnCreate must run before formatting,
 * because it builds the default culture, the remap dictionary and the font set that the other
 * methods read.
 */
using Ixtarex.Engine.Text;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Time = Ixtarex.Engine.Time;

namespace Ixtarex.Engine
{
    /// <summary>
    /// This component loads string table and generates localized texts.
    /// </summary>
    public class LocalizationFormatterComponent : Component
    {
        /// <summary>
        /// Table of loaded tables [Language -> Tables].
        /// </summary>
        Dictionary<LanguageInfo, List<StringTable>> mTables = new Dictionary<LanguageInfo, List<StringTable>>();

        /// <summary>
        /// Dictionary of the fonts.
        /// </summary>
        public Dictionary<string, Font> Fonts
        {
            // Keyed by the names from the path settings' font file list; LoadFonts fills it, and
            // GetFontInfo reads it using the font name that the settings mapping gives for a
            // language.
            get;
            protected set;
        }

        /// <summary>
        /// Prevent localized strings from being formated with language markups.
        /// </summary>
        public bool DisableFormating { get; set; }

        /// <summary>
        /// Path to the tables' folder.
        /// </summary>
        [Folder]
        public string TablesLocation { get; set; }

        /// <summary>
        /// List of all strings that weren't loaded because they are invalid
        /// </summary>
        HashSet<LocId> mInvalidLocIds = new HashSet<LocId>();

        /// <summary>
        /// Lis of all supported languages.
        /// </summary>
        public List<string> SupportedLanguages { get; set; }

        /// <summary>
        /// Return default language when we can not find the target language string
        /// </summary>
        public bool ReturnsDefaultLanguageOnNotLocalized { get; set; }

        /// <summary>
        /// The default language.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(false)]
        public LanguageInfo DefaultLanguage
        {
            // Reads through DefaultCulture, which stays null until OnCreate or a caller sets it,
            // so reading this earlier throws.
            get { return DefaultCulture.Language; }
        }

        /// <summary>
        /// The default culture's language is the LocalizationFormatter's default language.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(false)]
        public Culture DefaultCulture { get; set; }

        /// <summary>
        /// Searches for the first language that contains this unicode code.
        /// </summary>
        public LanguageInfo FindBestLanguageForUnicode(int unicode)
        {
            // The cast keeps only the low 16 bits of the int, so a code point above 0xFFFF is not
            // tested as its own character.
            string text = new string((char)unicode, 1);

            // The order of LanguageInfo.Languages breaks ties: the first language that claims the
            // character wins, and DefaultLanguage is returned when none does.
            foreach (LanguageInfo lang in LanguageInfo.Languages)
            {
                if (lang.ContainsCharactersFromThisLanguage(text))
                {
                    return lang;
                }
            }

            return DefaultLanguage;
        }

        /// <summary>
        /// The string table ID of the default language.
        /// </summary>
        [TemplateIgnore(false)]
        string DefaultLanguageCode;

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#StringTableChanged" />
        public event StringTableChangedHandler StringTableChanged;
        /// <summary>
        /// Handles string table change.
        /// </summary>
        public delegate void StringTableChangedHandler(LanguageInfo lang, StringTable table);

        /// <summary>
        /// ReloadRemap appends this directly to TablesLocation with no separator, so TablesLocation
        /// must end with one, e.g. "Loc/" + "remap.json".
        /// </summary>
        public string RemapFileName { get; set; }

        /// <summary>
        /// How to differentiate a string's ID from a number's value in a GLL
        /// </summary>
        public string NumberedStringSeparator { get; set; }

        /// <summary>
        /// Built by ReloadRemap and null before it runs; RemapLocId dereferences it, so
        /// FormatString needs OnCreate to have run first.
        /// </summary>
        Dictionary<LocId, LocId> remapDictionary;

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#LocalizationLogCategory" />
        public const string LocalizationLogCategory = "Localization";

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#LocFileExtension" />
        public const string LocFileExtension = ".json";

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#AutoLineFeed" />
        public const char AutoLineFeed = '\u0011';

        /// <summary>
        /// "Pairs of: unformatted code and formated code".
        /// </summary>
        private string[,] gameswfHtmlCodes;

        /// <summary>
        /// The order matters here: the language list is updated before the default language lookup,
        /// the default culture exists before anything formats, and the remap map exists before
        /// RemapLocId is called.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            LanguageInfo.UpdateLanguages(SupportedLanguages);

            // Retrieve the default language or English if none found.
            LanguageInfo defaultLanguage = LanguageInfo.FindLanguage(DefaultLanguageCode, null) ?? LanguageInfo.English;
            // The default culture pairs the default language with the invariant culture, so
            // numbers and dates formatted for it use invariant separators and patterns.
            DefaultCulture = new Culture(defaultLanguage, "IV", CultureInfo.InvariantCulture);

            // Load table remap.
            ReloadRemap();

            // Load fonts
            LoadFonts();
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#IsLanguageSupported" />
        public virtual bool IsLanguageSupported(LanguageInfo lang)
        {
            // Both checks must pass: the language's own Supported flag and the presence of its
            // code in SupportedLanguages. A null language yields false.
            return (lang?.Supported ?? false) && SupportedLanguages.Any(x => x == lang?.LanguageCode);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#TryGetGlobalParam" />
        protected virtual bool TryGetGlobalParam(string namedParam, out object namedParamValue)
        {
            // The base always reports no value. Both FormatString overloads ask this before their
            // own arguments, so an override that returns true for a key shadows a caller-supplied
            // value with the same name.
            namedParamValue = null;
            return false;
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#ApplyFontFromLanguage" />
        public string ApplyFontFromLanguage(string str, LanguageInfo lang)
        {
            // FindFont throws for a null language. When the language has no mapping it returns
            // null, and the concatenation then produces an empty face attribute.
            string font = FindFont(lang);

            return ApplyFontToString(str, font);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#ApplyFontAsLengthEncode" />
        public string ApplyFontAsLengthEncode(string str, LanguageInfo defaultLanguage = null, Func<string, LanguageInfo, LanguageInfo> findBestLanguage = null)
        {
            // Null, empty and whitespace-only input is returned unchanged, with no markup added.
            if (string.IsNullOrWhiteSpace(str))
            {
                return str;
            }

            // One slot per character. Slots for characters inside markup tags stay null, so those
            // characters receive no font.
            var langs = new LanguageInfo[str.Length];

            // it's not safe to edit every letters in a for loop
            // when you edit something, you actually go to another length!
            for (int i = 0; i < str.Length; i++)
            {
                // On '<' the index jumps to the matching '>', and the loop increment then steps
                // past it, so the tag's characters keep a null language. When there is no closing
                // '>', the index is reset and only the '<' itself is skipped.
                if (str[i] == '<')
                {
                    int start = i;
                    i = str.IndexOf('>', i);
                    if (i == -1)
                    {
                        i = start;
                    }
                }
                else if (findBestLanguage != null)
                {
                    // Each character is judged alone, as a one-character string. A null result
                    // from the callback falls back to DefaultLanguage.
                    langs[i] = findBestLanguage($"{str[i]}", defaultLanguage) ?? DefaultLanguage;
                }
                else
                {
                    langs[i] = FindStringIdealLanguage($"{str[i]}", defaultLanguage) ?? DefaultLanguage;
                }
            }

            // Each run's Item1 is used as the language and Item2 as its length. For example, if
            // "abc<b>" yields runs (English,3) and (null,3), then "abc" is wrapped in the English
            // font and "<b>" is copied as is.
            var rle = langs.RunLengthEncode(LanguageInfo.Any);

            var builder = new StringBuilder(512);
            int startPos = 0;

            foreach (var item in rle)
            {
                // startPos advances by each run length, so the run lengths must add up to
                // str.Length or Substring throws.
                var sub = str.Substring(startPos, item.Item2);
                if (item.Item1 != null)
                {
                    sub = ApplyFontFromLanguage(sub, item.Item1);
                }
                startPos += item.Item2;

                builder.Append(sub);
            }

            return builder.ToString();
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#ApplyIdealFont" />
        public string ApplyIdealFont(string str)
        {
            // The language is taken from the first character any language covers. The string is
            // returned untouched when that language has no font mapping.
            string font = FindFont(str, null);
            if (string.IsNullOrEmpty(font))
            {
                return str;
            }

            return ApplyFontToString(str, font);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#ApplyVirtualFont" />
        public string ApplyVirtualFont(string str, string virutalFont)
        {
            // An empty virtual font name falls back to the language's first mapped font through
            // ApplyIdealFont.
            if (string.IsNullOrEmpty(virutalFont))
            {
                return ApplyIdealFont(str);
            }

            // The virtual font name is a key inside the chosen language's mapping. A missing key
            // gives null, and the string is then returned unwrapped.
            string font = FindFont(str, virutalFont);
            if (string.IsNullOrEmpty(font))
            {
                return str;
            }

            return ApplyFontToString(str, font);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#ApplyFontToCurrency" />
        public string ApplyFontToCurrency(string str, LanguageInfo defaultLanguage = null)
        {
            // Currency text goes through per-character run splitting, so a symbol from another
            // script gets its own font run.
            return ApplyFontAsLengthEncode(str, defaultLanguage);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#ApplyFontSize" />
        public string ApplyFontSize(string str, int size)
        {
            return ApplyFontSizeToString(str, size);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#ApplyFontDirection" />
        public string ApplyFontDirection(string str, LocDirection direction)
        {
            return ApplyDirectionToString(str, direction);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#ApplyFontAligment" />
        public string ApplyFontAlignment(string str, LocAlignment alignment)
        {
            return ApplyAlignmentToString(str, alignment);
        }

        /// <summary>
        /// The font to use for a string find a language fitting this string 
        /// AND a font mapping to use using the game settings AND a virtual font into this mapping
        /// </summary>
        private string FindFont(string str, string virtualFont = null)
        {
            // The default parameter is null, so the glyph search starts from DefaultLanguage, and
            // DefaultLanguage is also the fallback when no character matches.
            LanguageInfo bestLang = FindStringIdealLanguage(str) ?? DefaultLanguage;

            string font = null;
            var settings = GameApplication.Instance.Settings.GetComponent<GameSettingsComponent>();
            // FontLanguageMappings is keyed by language code; each value maps virtual font names
            // to game font names.
            if (settings != null && settings.FontLanguageMappings.TryGetValue(bestLang.LanguageCode, out var dic))
            {
                if (!string.IsNullOrEmpty(virtualFont))
                {
                    dic.TryGetValue(virtualFont, out font);
                }
                else
                {
                    // Without a virtual font, the first entry in the dictionary's enumeration
                    // order is used. An empty mapping yields the default pair, whose Value is
                    // null.
                    font = dic.FirstOrDefault().Value;
                }
            }
            return font;
        }

        /// <summary>
        /// The default font to use for a string find a font mapping to use using the game settings 
        /// this font is the game font to use for a particular language
        /// </summary>
        private string FindFont(LanguageInfo lang)
        {
            if (lang == null)
            {
                // ApplyFontFromLanguage and GetFontInfo inherit this exception for a null
                // language.
                throw new ArgumentNullException(nameof(lang));
            }

            string font = null;
            var settings = GameApplication.Instance.Settings.GetComponent<GameSettingsComponent>();
            if (settings != null && settings.FontLanguageMappings.TryGetValue(lang.LanguageCode, out var dic))
            {
                font = dic.FirstOrDefault().Value;
            }

            return font;
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#GetLoadTableNames" />
        public List<string> GetLoadTableNames(LanguageInfo lang)
        {
            // The language is found by a linear scan using ==, not a keyed lookup. Tables with an
            // empty id are left out, and an unknown language gives a new empty list.
            lock (mTables)
            {
                return mTables.FirstOrDefault(x => x.Key == lang).Value?.Where(x => !string.IsNullOrEmpty(x.TableId)).Select(x => x.TableId).ToList() ?? new List<string>();
            }
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#GetLoadedTableCount" />
        public int GetLoadedTableCount(LanguageInfo lang)
        {
            // The count excludes tables whose TableId is null or empty, since it reuses
            // GetLoadTableNames.
            return GetLoadTableNames(lang).Count;
        }

        private void LoadFonts()
        {
            // Without settings or a path component, no fonts are loaded and Fonts keeps whatever
            // it held.
            PathsSettingsComponent Cpath = GameApplication.Instance.Settings?.GetComponent<PathsSettingsComponent>();

            if (Cpath == null)
                return;

            Dictionary<string, string> filenames = Cpath.FontFilenames;

            try
            {
                foreach (KeyValuePair<string, string> item in filenames)
                {
                    string fontStrippedFilename = item.Value;

                    string fullPath = System.IO.Path.Combine(Cpath.FontDataFolder, fontStrippedFilename);
                    // Only names ending exactly in ".ttf" or ".otf" are loaded, and the check is
                    // case-sensitive, so ".TTF" is skipped. The file must also exist.
                    if ((fontStrippedFilename.EndsWith(".ttf") || fontStrippedFilename.EndsWith(".otf")) && TalrolinStream.Exists(fullPath))
                    {
                        Font row = new Font(fullPath);
                        // A repeated key overwrites the earlier font. Any exception in this loop
                        // ends loading for the remaining entries without a log entry.
                        Fonts[item.Key] = row;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Remaps the LocId from the remapfile, if any.
        /// </summary>
        /// <param name="locId">LocId to remap.</param>
        /// <returns>Remaped LocId.</returns>
        protected LocId RemapLocId(LocId locId)
        {
            // Only one level is applied. With remaps A→B and B→C, A becomes B, not C.
            if(remapDictionary.TryGetValue(locId, out LocId remapped))
            {
                return remapped;
            }

            return locId;
        }

        /// <summary>
        /// Reloads the remap file, if any.
        /// </summary>
        private void ReloadRemap()
        {
            try
            {
                // A new dictionary is created before the file is read, so entries from an earlier
                // load never survive a reload.
                remapDictionary = new Dictionary<LocId, LocId>();

                var remaps = FileUtils.LoadJsonFromFile($"{TablesLocation}{RemapFileName}");
                if (remaps == null)
                {
                    return;
                }

                // The file is expected to hold a list of objects with "From" and "To" fields.
                // Entries lacking either field are skipped.
                foreach (var remap in remaps)
                {
                    JToken remapFrom = remap["From"];
                    JToken remapTo = remap["To"];

                    if(remapFrom != null && remapTo != null)
                    {
                        // Add throws on a repeated "From" id. The catch below logs it and stops
                        // reading, keeping the entries already added.
                        remapDictionary.Add((string)remapFrom, (string)remapTo);
                    }
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
        }

        /// <summary>
        /// Removes all tables from cache.
        /// </summary>
        public void ClearCache()
        {
            // After clearing, the next GetTable or ResolveStringId call reloads tables from disk.
            lock (mTables)
            {
                mTables.Clear();
            }
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#GetTable" />
        public StringTable GetTable(LanguageInfo lang, string tableId)
        {
            if (lang == null)
            {
                throw new ArgumentNullException("lang");
            }

            StringTable table = null;
            lock (mTables)
            {
                // The cache is read under the lock, but the disk load below runs outside it.
                table = mTables.FirstOrDefault(x => x.Key == lang).Value?.FirstOrDefault(x => x.TableId == tableId);
            }

            // If table is not found try to load from disk.
            if (table == null)
            {
                // This stays null when neither candidate file exists or the file is not a JSON
                // array.
                table = LoadTable(lang, tableId);
            }

            return table;
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#LoadTable/1" />
        public StringTable LoadTable(LanguageInfo lang, string tableId)
        {
            if (lang == null)
            {
                throw new ArgumentNullException("lang");
            }

            JToken json = null;
            // Two file names are tried: the prefixed one first, then the postfixed one. With
            // TablesLocation "Loc/", table "Menu" and code "fr", these are "Loc/fr_Menu.json" and
            // "Loc/Menu_fr.json".
            string noLngFile = GetFilename(lang, TablesLocation, tableId, true);
            string noLngFile2 = GetFilename(lang, TablesLocation, tableId, false);

            if (json == null)
            {
                json = FileUtils.LoadJsonFromFile(noLngFile);
            }
            if (json == null)
            {
                json = FileUtils.LoadJsonFromFile(noLngFile2);
            }

            // When neither file loads, nothing is cached and no event fires.
            if (json == null)
            {
                return null;
            }

            return LoadTable(lang, tableId, json);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#LoadTable/2" />
        public StringTable LoadTable(LanguageInfo lang, string tableId, JToken token)
        {
            if (lang == null)
            {
                throw new ArgumentNullException("lang");
            }

            // A token that is not an array gives null, with no cache entry and no event.
            if (!(token is JArray))
            {
                return null;
            }

            JArray array = token as JArray;

            bool existingTable = true;
            // Get table.
            StringTable table = null;
            lock (mTables)
            {
                // An existing cached instance is reused and refilled, so callers holding that
                // instance see the new strings.
                table = mTables.FirstOrDefault(x => x.Key == lang).Value?.FirstOrDefault(x => x.TableId == tableId);
            }
            if (table == null)
            {
                existingTable = false;
                // Table doesn't exist yet, create.
                table = new StringTable();
            }

            // Configure.
            table.TableId = tableId;
            // The map is cleared first, so a reload replaces the entries rather than merging with
            // them.
            table.StringMap.Clear();

            foreach (var item in array)
            {
                // Each array element must be an object with both "Id" and "Text" properties;
                // otherwise the cast or property access throws.
                string id = ((JObject)item).Property("Id").Value.ToString();
                string text = ((JObject)item).Property("Text").Value.ToString();

                // '|' markers and the language's grammatical rules are applied at load time, so
                // cached strings are already converted.
                text = ReplaceAutoLineFeed(lang, text);

                // When ids repeat, the first occurrence wins and later ones are ignored.
                if (!table.StringMap.ContainsKey(id))
                {
                    table.StringMap.Add(id, text);
                }
            }

            // Only a newly created table is added; a reused one is already in the cache. The
            // change event below fires for both cases, outside the lock.
            if (!existingTable)
            {
                lock (mTables)
                {
                    if (!mTables.ContainsKey(lang))
                    {
                        mTables.Add(lang, new List<StringTable>());
                    }

                    mTables[lang].Add(table);
                }
            }

            // Alert.
            StringTableChanged?.Invoke(lang, table);

            return table;
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#IsTableLoaded" />
        public bool IsTableLoaded(LanguageInfo lang, string tableId)
        {
            lock (mTables)
            {
                // Comparing with true turns the null from an unknown language into false.
                return mTables.FirstOrDefault(x => x.Key == lang).Value?.Any(x => x.TableId == tableId) == true;
            }
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#FormatString(Ixtarex.Engine.Culture,Ixtarex.Engine.LocId,Ixtarex.Engine.LocParams,System.Boolean,System.Collections.Generic.Dictionary{System.String,System.Object})"/>
        public string FormatString(Culture culture, LocId locId, LocParams locParams, bool mustFormatParams, Dictionary<string, object> formatParamsDictionary)
        {
            // The id's text is the fallback result when resolution is skipped.
            string formatted = locId;
            formatParamsDictionary = formatParamsDictionary ?? new Dictionary<string, object>();

            // An invalid id with no parameters skips resolution and substitution. This overload
            // does not consult DisableFormating.
            if (CheckStringValidity(locId, formatParamsDictionary.Any()))
            {
                locId = RemapLocId(locId);

                // Resolve LocId.
                if (locId.Valid)
                {
                    formatted = ResolveStringId(culture.Language, locId);
                    // ResolveStringId returns the full id on a miss, so a result equal to the id,
                    // or a blank result, means the string is untranslated in a non-default
                    // language.
                    if (culture.Language != DefaultLanguage && (string.IsNullOrWhiteSpace(formatted) || (LocId)formatted == locId))
                    {
                        if (ReturnsDefaultLanguageOnNotLocalized)
                        {
                            // The retry uses the default culture and the default language's loc
                            // params with mustFormatParams false, so the caller's locParams and
                            // mustFormatParams are not carried over. The alternative branch
                            // returns the raw id without ApplyLocParams.
                            return FormatString(DefaultCulture, locId, DefaultLanguage.DefaultLocParams, false, formatParamsDictionary);
                        }
                        else
                        {
                            return locId;
                        }
                    }
                }
                else
                {
                    // An invalid id that has parameters is itself used as the template, so raw
                    // text like "Hi {name}" can still be filled in.
                    formatted = locId;
                }

                // Replace parameters.
                int startIndex = formatted.IndexOf('{');
                // Each pass handles one "{…}" placeholder. A replaced value is not rescanned,
                // because the search resumes after the inserted text.
                while (startIndex >= 0)
                {
                    // Both searches start two characters after '{', so at least one character must
                    // precede the separator. With a separator of ":", "{0:Player.Name}" gives key
                    // "Player.Name" and "{amount}" gives "amount". The key starts one character
                    // past the separator's first character.
                    int separatorIndex = formatted.IndexOf(NumberedStringSeparator, startIndex + 2);
                    int endIndex = formatted.IndexOf('}', startIndex + 2);
                    string paramKey = null;
                    if (separatorIndex >= 0 && endIndex > separatorIndex)
                    {
                        paramKey = formatted.Substring(separatorIndex + 1, endIndex - separatorIndex - 1);
                    }
                    else
                    {
                        paramKey = formatted.Substring(startIndex + 1, endIndex - startIndex - 1);
                    }

                    // An empty key, such as "{}", stops all further substitution for this string.
                    if (string.IsNullOrEmpty(paramKey))
                    {
                        break;
                    }

                    // When the key itself is a valid LocId, it is resolved first, and the resolved
                    // text is used as the dictionary key.
                    LocId subId = paramKey;
                    if (subId.Valid)
                    {
                        // Format named param's name as a well.
                        paramKey = FormatString(culture, subId, null, false, formatParamsDictionary);
                    }

                    object subParam;
                    string subFormat = null;

                    // Global params take precedence over the dictionary for the same key.
                    if(TryGetGlobalParam(paramKey, out subParam))
                    {
                        subFormat = subParam?.ToString() ?? string.Empty;
                    }
                    else if (formatParamsDictionary.TryGetValue(paramKey, out subParam))
                    {
                        subFormat = subParam?.ToString() ?? string.Empty;

                        // Format sub-param, if desired.
                        if (mustFormatParams)
                        {
                            // The value is formatted once more as a LocId with the same
                            // dictionary, but mustFormatParams is false, so only one nested level
                            // is expanded.
                            subFormat = FormatString(culture, subFormat, null, false, formatParamsDictionary);
                        }
                    }
                    else
                    {
                        // An unknown key is left in place, and the scan continues from its closing
                        // brace.
                        startIndex = formatted.IndexOf('{', endIndex);
                        continue;
                    }

                    // Format sub-param as a name.
                    if (subId.IsName)
                    {
                        // Name parameters get the language's name rules and then per-character
                        // fonts.
                        subFormat = FormatName(culture.Language, culture.Language.ApplyNameGrammaticalRules(subFormat));
                    }

                    // The whole placeholder, braces included, is swapped out. For "Hi {name}!"
                    // with name "Bo", the result is "Hi Bo!" and the next search starts at index
                    // 5.
                    formatted = formatted.Remove(startIndex, endIndex - startIndex + 1).Insert(startIndex, subFormat);
                    startIndex = formatted.IndexOf('{', startIndex + subFormat.Length);
                }
            }

            // Apply extra parameters.
            return ApplyLocParams(culture, locId, formatted, locParams ?? LocParams.Default);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#FormatString/0"/>
        public string FormatString(Culture culture, LocId locId, LocParams locParams, bool mustFormatParams, params object[] formatParams)
        {
            // A null argument array becomes empty, so Any() reports no parameters.
            string formatted = locId;
            formatParams = formatParams ?? new string[] { };

            // With DisableFormating set, no resolution or substitution happens, but ApplyLocParams
            // still runs on the raw id text.
            if (!DisableFormating && CheckStringValidity(locId, formatParams.Any()))
            {
                locId = RemapLocId(locId);

                // Resolve LocId.
                if (locId.Valid)
                {
                    formatted = ResolveStringId(culture.Language, locId);
                    if (culture.Language != DefaultLanguage && (string.IsNullOrWhiteSpace(formatted) || (LocId)formatted == locId))
                    {
                        if (ReturnsDefaultLanguageOnNotLocalized)
                        {
                            return FormatString(DefaultCulture, locId, DefaultLanguage.DefaultLocParams, false, formatParams);
                        }
                        else
                        {
                            // Unlike the dictionary overload, an untranslated string without
                            // fallback still goes through substitution and ApplyLocParams, using
                            // the id's text.
                            formatted = locId;
                        }
                    }
                }
                else
                {
                    formatted = locId;
                }

                // Replace parameters.
                int startIndex = formatted.IndexOf('{');
                int endIndex = -1;
                while (startIndex >= 0)
                {
                    // The closing brace is searched from just after '{'. paramsLength covers both
                    // braces, so the separator search below is limited to the characters between
                    // them.
                    endIndex = formatted.IndexOf('}', startIndex + 1);
                    int paramsLength = endIndex - startIndex + 1;
                    int delimIndex = formatted.IndexOf(NumberedStringSeparator, startIndex + 1, paramsLength - 2);

                    if (delimIndex >= 0)
                    {
                        // Has a named param + separator.
                        int subDelimIndex = int.Parse(formatted.Substring(startIndex + 1, delimIndex - startIndex - 1), CultureInfo.InvariantCulture);
                        // The text before the separator was parsed as an invariant integer index,
                        // and a non-number there throws. ElementAtOrDefault gives null past the
                        // end, so an out-of-range index becomes an empty string. For "{1:Name}"
                        // with arguments ("a","b"), the value is "b".
                        string subFormat = formatParams.ElementAtOrDefault(subDelimIndex)?.ToString() ?? string.Empty;

                        // Format sub-param, if desired.
                        if (mustFormatParams)
                        {
                            // The argument is resolved as a LocId with no arguments of its own.
                            // The name rules apply only in this branch and only when the text
                            // after the separator is a name id.
                            subFormat = FormatString(culture, subFormat, null, false);
                            LocId subParamId = formatted.Substring(delimIndex + 1, endIndex - delimIndex - 1);
                            if (subParamId.IsName)
                            {
                                subFormat = FormatName(culture.Language, culture.Language.ApplyNameGrammaticalRules(subFormat));
                            }
                        }

                        formatted = formatted.Remove(startIndex, paramsLength).Insert(startIndex, subFormat);
                        // The search resumes after the inserted value, so braces inside an
                        // argument are not expanded.
                        startIndex = formatted.IndexOf('{', startIndex + subFormat.Length);
                    }
                    else
                    {
                        // Has no named params.
                        int subDelimIndex = 0;
						object subParam = null;
                        // This is the whole text between the braces, e.g. "0" for "{0}" or "score"
                        // for "{score}".
                        string subParamId = formatted.Substring(startIndex + 1, paramsLength - 2);
						string subFormat = null;

						// Try to resolve from GameVars/any custom proxy.
						if(TryGetGlobalParam(subParamId, out subParam))
						{
							// A global param is checked before numeric parsing, so an override can
							// even answer for "0".
							subFormat = subParam?.ToString() ?? "";
							formatted = formatted.Remove(startIndex, paramsLength).Insert(startIndex, subFormat);
							startIndex += subFormat.Length;
                        }
						// Try to resolve from the format params.
						else if (int.TryParse(subParamId, NumberStyles.Integer, CultureInfo.InvariantCulture, out subDelimIndex))
                        {
                            // A plain index selects a positional argument, so "{0}" takes the
                            // first. A missing argument becomes an empty string.
                            subFormat = formatParams.ElementAtOrDefault(subDelimIndex)?.ToString() ?? string.Empty;

                            // Format sub-param, if desired.
                            if (mustFormatParams)
                            {
                                subFormat = FormatString(culture, subFormat, null, false);
                            }

                            formatted = formatted.Remove(startIndex, paramsLength).Insert(startIndex, subFormat);
                            startIndex += subFormat.Length;
                        }
                        else
                        {
                            // When neither a global param nor an index matches, the placeholder is
                            // left unchanged and the scan moves to its closing brace.
                            startIndex = endIndex;
                        }

                        // The search always restarts from startIndex, which each branch above has
                        // moved past the handled text.
                        startIndex = formatted.IndexOf('{', startIndex);
                    }
                }
            }

            // Apply extra parameters.
            return ApplyLocParams(culture, locId, formatted, locParams ?? LocParams.Default);
        }

        /// <summary>
        /// Frees loaded tables memory.
        /// </summary>
        public void CleanTables(LanguageInfo currentlyUsedLanguage)
        {
            // Only languages listed in LanguageInfo.Languages are removed. Cached entries for any
            // other language key stay in place.
            lock (mTables)
            {
                //Remove All that aren't the default language or currentlyUsedLanguage
                foreach (var lang in LanguageInfo.Languages)
                {
                    if (lang != DefaultLanguage && lang != currentlyUsedLanguage)
                    {
                        mTables.Remove(lang);
                    }
                }
            }
        }

        /// <summary>
        /// Every invalid id seen is recorded in mInvalidLocIds. The result is true for a valid id,
        /// or for an invalid one when parameters are present.
        /// </summary>
        protected bool CheckStringValidity(LocId locId, bool hasParams)
        {
            if (!locId.Valid)
            {
                if (!mInvalidLocIds.Contains(locId))
                {
                    mInvalidLocIds.Add(locId);
                }
            }

            return locId.Valid || hasParams;
        }

        /// <summary>
        /// Resolves a string's LocId against the string tables.
        /// </summary>
        /// <param name="lang">Language to use.</param>
        /// <param name="locId">LocId to resolve.</param>
        /// <returns>The resolved string.</returns>
        protected string ResolveStringId(LanguageInfo lang, LocId locId)
        {
            // Get matching string table.
            StringTable table = null;
            // The lookup tries the cache first and then disk. Both a missing table and a missing
            // key return FullId, which FormatString compares against to detect untranslated
            // strings.
            lock (mTables)
            {
                table = mTables.FirstOrDefault(x => x.Key == lang).Value?.FirstOrDefault(x => x.TableId == locId.TableId);
            }

            // If table is not found try to load from disk.
            if (table == null)
            {
                table = LoadTable(lang, locId.TableId);
            }

            if (table == null)
            {
                return locId.FullId;
            }
            if (table.StringMap.ContainsKey(locId.StringId))
            {
                return table.StringMap[locId.StringId];
            }
            else
            {
                return locId.FullId;
            }
        }

        /// <summary>
        /// Checks GLL's text for auto line feed marker and replace it if found.
        /// </summary>
        /// <param name="lang">Lang.</param>
        /// <param name="text">Text to parse.</param>
        /// <returns>Fixed text.</returns>
        private string ReplaceAutoLineFeed(LanguageInfo lang, string text)
        {
            // '|' in table text becomes AutoLineFeed (U+0011) before the language's grammatical
            // rules run.
            if (text.IndexOf('|') != -1)
            {
                text = text.Replace('|', AutoLineFeed);
            }
            text = lang.ApplyGrammaticalRules(text);

            return text;
        }

        /// <summary>
        /// Applies LocParams to given string.
        /// </summary>
        /// <param name="locId">Id, for apply automatic params.</param>
        /// <param name="formatted">String to edit.</param>
        /// <param name="locParams">LocParams.</param>
        /// <returns>String with applied LocParams.</returns>
        private string ApplyLocParams(Culture culture, LocId locId, string formatted, LocParams locParams)
        {
            // Apply auto params.
            if (locId.IsNumber)
            {
                // For number ids, the resolved text is replaced entirely by the formatted number.
                // Integer ids are cast to long and others are formatted as double.
                if (locId.IsInteger)
                {
                    formatted = FormatNumber(culture, (long)locId.Number);
                }
                else
                {
                    formatted = FormatNumber(culture, locId.Number);
                }
            }
            else if (locId.IsMoney)
            {
                // Money ids keep their text but get per-character fonts, preferring the culture's
                // language.
                formatted = ApplyFontToCurrency(formatted, culture.Language);
            }

            // Apply manual params.
            formatted = ApplyDirectionToString(formatted, locParams.Direction);
            // Direction is applied first and alignment wraps it, giving "<span align='…'><span
            // dir='…'>text</span></span>" when both are non-default.
            formatted = ApplyAlignmentToString(formatted, locParams.Alignment);

            return formatted;
        }

        private string ApplyFontToString(string str, string font)
        {
            // The font name and text are concatenated as is, with no escaping.
            return @"<font face='" + font + "'>" + str + "</font>";
        }

        private string ApplyFontSizeToString(string str, int size)
        {
            return String.Format("<font size='{0}'>{1}</font>", size, str);
        }

        private string ApplyDirectionToString(string str, LocDirection direction)
        {
            direction = direction ?? LocDirection.Default;
            var formatted = str;
            // A null direction counts as Default, and Default adds no markup. Alignment below does
            // the same check by comparing string forms.
            if (direction != LocDirection.Default)
            {
                formatted = @"<span dir='" + (string)direction + "'>" + formatted + "</span>";
            }
            return formatted;
        }

        private string ApplyAlignmentToString(string str, LocAlignment alignment)
        {
            alignment = alignment ?? LocAlignment.Default;
            var formatted = str;
            if ((string)alignment != (string)LocAlignment.Default)
            {
                formatted = @"<span align='" + (string)alignment + "'>" + formatted + "</span>";
            }
            return formatted;
        }

        private LanguageInfo FindStringIdealLanguage(string str, LanguageInfo defaultLanguage = null)
        {
            // The preferred language is tested first for each character, then every other
            // language. The first character any language covers decides the result, so later
            // characters are never examined. Empty input or no match gives null.
            LanguageInfo lang = defaultLanguage ?? DefaultLanguage;

            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (HasGlyph(c, lang))
                {
                    return lang;
                }

                foreach (LanguageInfo testLang in LanguageInfo.Languages)
                {
                    if (testLang != lang)
                    {
                        if (HasGlyph(c, testLang))
                        {
                            return testLang;
                        }
                    }
                }
            }

            return null;
        }

        public bool HasGlyph(char code, LanguageInfo lang)
        {
            // A loaded font that has a lookup table is checked glyph by glyph; otherwise the
            // language's Unicode ranges decide.
            Font font = GetFontInfo(lang);
            bool hasGlyph = false;

            if (font != null && font.HasLookupTable)
            {
                hasGlyph = font.HasGlyph(code);
            }
            else
            {
                hasGlyph = lang.IsCharInUnicodeRanges(code);
            }

            return hasGlyph;
        }

        public Font GetFontInfo(LanguageInfo lang)
        {
            // The font name comes from the settings mapping. The result is null when the language
            // is unmapped or the mapped font was not loaded into Fonts.
            string font = FindFont(lang);
            if (font == null)
            {
                return null;
            }
            if (Fonts.ContainsKey(font) == false)
            {
                return null;
            }
            return Fonts[font];
        }

        public string GetFilename(LanguageInfo lang, string tablesLocation, string tableId, bool isLanguagePrefixed)
        {
            // A null language means DefaultLanguage. TablesLocation is concatenated directly, so
            // it must end with a separator. Backslashes are then normalized to '/'.
            lang = lang ?? DefaultLanguage;
            string languagePrefix = isLanguagePrefixed ? lang.LanguageCode + "_" : "";
            string languagePostfix = !isLanguagePrefixed ? "_" + lang.LanguageCode : "";

            String fileName = tablesLocation + languagePrefix + tableId + languagePostfix + LocFileExtension;

            return FormatStringPath(fileName);
        }

        public bool CheckPathEquality(string path1, string path2)
        {
            // Both paths are normalized, then compared ordinally and case-sensitively.
            string firstPath = FormatStringPath(path1);
            string secondPath = FormatStringPath(path2);
            return firstPath.Equals(secondPath);
        }

        public string StripLanguageFromTableId(LanguageInfo lang, string tableId)
        {
            lang = lang ?? DefaultLanguage;
            string table = tableId;
            // Everything from the last '.' is dropped, then either the language prefix or the
            // postfix is removed, never both. For code "fr", both "fr_Menu.json" and
            // "Menu_fr.json" give "Menu".
            int lastPeriod = tableId.LastIndexOf('.');
            if (lastPeriod != -1)
            {
                table = table.Substring(0, lastPeriod);
            }

            string languagePrefix = lang.LanguageCode + "_";
            string languagePostfix = "_" + lang.LanguageCode;

            if (table.StartsWith(languagePrefix))
            {
                table = table.Remove(0, languagePrefix.Length);
            }
            else if (table.EndsWith(languagePostfix))
            {
                table = table.Remove(table.Length - languagePostfix.Length, languagePostfix.Length);
            }
            return table;
        }

        public string FormatNumber(Culture culture, object obj)
        {
            try
            {
                if (obj is int)
                {
                    return FormatNumber(culture, (long)((int)obj));
                }
                if (obj is long)
                {
                    return FormatNumber(culture, (long)(obj));
                }
                if (obj is Single)
                {
                    return FormatNumber(culture, (Single)(obj));
                }
                if (obj is Double)
                {
                    return FormatNumber(culture, (Double)(obj));
                }
                if (obj is short)
                {
                    return FormatNumber(culture, (long)((short)obj));
                }
                if (obj is uint)
                {
                    return FormatNumber(culture, (long)((uint)obj));
                }

                if (MoreReflection.IsValueType(obj.GetType()))
                {
                    return FormatNumber(culture, Convert.ToDouble(obj, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception)
            {
                return "INVALID";
            }

            return (obj != null ? obj.ToString() : null);
        }

        public string FormatNumber(Culture culture, string str)
        {
            int number;
            // Integer parsing is tried before float, so "12" takes the long path, "1.5" the float
            // path, and text like "3000000000" (past int range) parses as float. Anything else is
            // returned unchanged.
            if (int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return FormatNumber(culture, (long)number);
            }

            float fl;
            if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out fl))
            {
                return FormatNumber(culture, fl);
            }

            return str;
        }

        public string FormatNumber(Culture culture, long i)
        {
            // Group separators appear only above the language's threshold. Below it, the plain
            // ToString call uses no culture number format.
            if (i > culture.Language.GroupNumbersAbove)
            {
                return i.ToString("N0", culture.CultureInfo.NumberFormat);
            }
            return i.ToString();
        }

        public string FormatNumber(Culture culture, float f)
        {
            // "N" adds group separators and "F" does not. Both use the culture's default count of
            // decimal digits.
            if (f > culture.Language.GroupFloatNumbersAbove)
            {
                return f.ToString("N", culture.CultureInfo.NumberFormat);
            }
            return f.ToString("F", culture.CultureInfo.NumberFormat);
        }

        public string FormatNumber(Culture culture, double f)
        {
            if (f > culture.Language.GroupFloatNumbersAbove)
            {
                return f.ToString("N", culture.CultureInfo.NumberFormat);
            }
            return f.ToString("F", culture.CultureInfo.NumberFormat);
        }

        public string FormatMoney(Culture culture, long i)
        {
            // Amounts strictly above one million are shown in millions through the "amount"
            // parameter; 2,500,000 passes 2.5 to FormatNumber. Exactly 1,000,000 is formatted as a
            // plain number.
            if (i > 1000000)
            {
                return FormatString(culture, "LocalizationFormatter.MillionAmount", DefaultLanguage.DefaultLocParams, true, new Dictionary<string, object> { { "amount", FormatNumber(culture, (float)i / 1000000.0f) } });
            }
            return FormatNumber(culture, i);
        }

        public string FormatDate(Culture culture, DateTime date, string format = null)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                // With no format string, DateTime uses the culture's general date and time
                // pattern.
                return date.ToString(culture.CultureInfo.DateTimeFormat);
            }
            else
            {
                return date.ToString(format, culture.CultureInfo.DateTimeFormat);
            }
        }

        public string FormatDate(Culture culture, DateTimeOffset date, string format = null)
        {
            // Only DateTime is passed on, so the offset is dropped.
            return FormatDate(culture, date.DateTime, format);
        }

        public string FormatDuration(Culture culture, Time dur, int maxNumberOfUnits = 2)
        {
            // The engine Time is converted through its millisecond count.
            return FormatDuration(culture, TimeSpan.FromMilliseconds(dur.Milliseconds), maxNumberOfUnits);
        }

        public string FormatDuration(Culture culture, TimeSpan dur, int maxNumberOfUnits = 2)
        {
            // Zero or negative unit counts give an empty string before any lookup.
            if(maxNumberOfUnits <= 0)
            {
                return "";
            }

            List<UnitDuration> durations = new List<UnitDuration>();
            // Units are listed from largest to smallest, and zero units are omitted. Milliseconds
            // are ignored, so 1 day 0 h 5 min 30 s with the default two units shows days and
            // minutes.
            if(dur.Days > 0)
            {
                durations.Add(new UnitDuration { Amount = dur.Days, LocId = "LocalizationFormatter.DaysDuration" });
            }
            if(dur.Hours > 0)
            {
                durations.Add(new UnitDuration { Amount = dur.Hours, LocId = "LocalizationFormatter.HoursDuration" });
            }
            if (dur.Minutes > 0)
            {
                durations.Add(new UnitDuration { Amount = dur.Minutes, LocId = "LocalizationFormatter.MinutesDuration" });
            }
            if (dur.Seconds > 0)
            {
                durations.Add(new UnitDuration { Amount = dur.Seconds, LocId = "LocalizationFormatter.SecondsDuration" });
            }


            LocId separator = "LocalizationFormatter.DurationSeparation";
            // Each unit's LocId is formatted with "amount" set to its count, and mustFormatParams
            // is true.
            var elements = durations.Take(maxNumberOfUnits).Select(x => FormatString(culture, x.LocId, null, true, new Dictionary<string, object> { { "amount", x.Amount } })).ToList();
            if(elements.Count == 0)
            {
                // A duration under one second has no units and maps to the empty-duration string.
                return FormatString(culture, "LocalizationFormatter.EmptyDuration", null, false);
            }
            if (elements.Count == 1)
            {
                return elements.First();
            }
            else
            {
                // This is a left fold through the separator string. For units A, B and C, the
                // result is sep(sep(A,B),C), with "first" and "second" as parameters.
                return elements.Skip(1).Aggregate(elements.First(), (builder, next) => FormatString(culture, separator, null, false, new Dictionary<string, object>{ { "first", builder }, { "second", next } }));
            }
        }

        /// <summary>
        /// Formats the path from string
        /// each '\' is changed into '/'
        /// a trailing '/' is removed.
        /// </summary>
        /// <param name="path">String to format.</param>
        /// <returns></returns>
        public string FormatStringPath(string path)
        {
            // Null or empty input is returned as is. Only one trailing '/' is removed, so
            // "Loc\\fr\\" becomes "Loc/fr".
            if (!string.IsNullOrEmpty(path))
            {
                string tmp_path = path.Replace("\\", "/");
                if (tmp_path.LastIndexOf('/') == tmp_path.Length - 1)
                {
                    tmp_path = tmp_path.Remove(tmp_path.Length - 1);
                }

                return tmp_path;
            }
            return path;
        }

        public string FormatName(LanguageInfo lang, string name)
        {
            // Names are split into per-language font runs, preferring the given language.
            return ApplyFontAsLengthEncode(name, lang);
        }

        /// <img path="EngineDoc~/Manual/LocalizationFormatterComponent.html#HtmlEncodeForGameswf" />
        public string HtmlEncodeForGameswf(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            //Gameswf bug| Xml parser is unable to deal with some of the encoded HTML chars. Need to replace them with the original ones
            //Unable to deal with '&'. Need to hardcode them and escape the ';'
            StringBuilder sb = new StringBuilder(str);
            // For each pair, the text in column 1 is replaced by the text in column 0, in table
            // order. An earlier replacement can therefore create text that a later pair matches.
            for (int i = 0; i < gameswfHtmlCodes.GetLength(0); i++)
            {
                sb.Replace(gameswfHtmlCodes[i, 1], gameswfHtmlCodes[i, 0]);
            }
            return sb.ToString();
        }

        public int CountIdsThatContainsFilter(LanguageInfo lang, string tableId, string filter)
        {
            // This counts string ids containing the filter using an ordinal, case-sensitive match.
            // The table is loaded from disk if it is not cached.
            return GetTable(lang, tableId).StringMap.Keys.Count(x => x.Contains(filter));
        }
    }
}
