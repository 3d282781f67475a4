/*
 * Chooses the active culture when the component is created, stores that choice through a data
 * provider, and passes string, number, date, duration and font formatting to the world's
 * localization formatter using that culture. OnCreate requires a formatter, takes DataProvider
 * from the world if none was assigned, and then runs InitLanguage. Later switches go through
 * SetLanguageAsync, which updates Culture and the menu manager, awaits async listeners, raises
 * LanguageChanged, calls CleanTables, saves the code and finally raises PostLanguageChanged. The
 * component also owns a native object, created in the constructor and released by Dispose, which
 * GetDeviceLanguageName needs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Logs;
using Ixtarex.Util;


namespace Ixtarex.Engine
{
    [Component("Game Definition/Localization", true)]
    public class LocalizationComponent : Component, IDisposable, INativeReference
    {
        /// <summary>
        /// Subscribers are all started and then awaited together inside SetLanguageAsync, before
        /// LanguageChanged fires.
        /// </summary>
        internal delegate Task LanguageChangedAsyncHandler(Culture newCulture);
        /// <summary>
        /// from is the culture held before the switch, which can be null on the first assignment.
        /// </summary>
        public delegate void LanguageChangedHandler(Culture? from, Culture to);

        /// <summary>
        /// Pointer to the native object; IntPtr.Zero once CloseHandle has released it, after which
        /// INativeReference.Self throws.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr self;
        bool disposed;
        /// <summary>
        /// When false, CloseHandle never destroys the native object and the finalizer is
        /// suppressed.
        /// </summary>
        bool autoDestroy = true;

        [DllImport("nativeengine", EntryPoint = "LocalizationComponent_Destruct", CallingConvention = CallingConvention.Cdecl)]
        static extern void LocalizationComponent_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LocalizationComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr LocalizationComponent_Construct();

        [DllImport("nativeengine", EntryPoint = "LocalizationComponent_GetDeviceLanguageName", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr LocalizationComponent_GetDeviceLanguageName(IntPtr self);

        public event LanguageChangedHandler LanguageChanged;
        internal event LanguageChangedHandler PostLanguageChanged;
        internal event LanguageChangedAsyncHandler LanguageChangedAsync;

        public LanguageInfo Language
        {
            get { return Culture.Language; }
            // A null value falls back to the formatter's DefaultLanguage and then to English. The
            // choice is not stored as a forced language.
            set { SetLanguage(value ?? World.GetLocalizationFormatter()?.DefaultLanguage ?? LanguageInfo.English, false); }
        }

        public Culture Culture { get; private set; }
        /// <summary>
        /// Set by InitLanguage when the stored or device language is unsupported and the default
        /// was used instead; SetLanguageAsync clears it.
        /// </summary>
        public bool LanguagePromptNeeded { get; private set; }
        public IDataProvider DataProvider { get; set; }

        /// <summary>
        /// Picks whether the overloads without arguments pass an empty dictionary or an empty
        /// array.
        /// </summary>
        public bool DefaultArgumentsPassingIsDictionary { get; set; } = true;
        public bool MustFormatArguments { get; set; } = true;

        public LocalizationComponent()
        {
            // Runs on every construction, so each instance holds a native handle until it is
            // disposed.
            ConstructNative();
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            if (World.GetLocalizationFormatter() == null)
                throw new Exception("World.GetLocalizationFormatter() cannot be null if you enabled World.GetLocalization()");

            // A provider assigned before creation is kept.
            if (DataProvider == null)
                DataProvider = World.GetDataProvider();
            InitLanguage();
        }

        /// <summary>
        /// Examples: "zh-Hant-TW" becomes "zt", while "pt-BR" becomes "pt" when only "pt" resolves.
        /// A stored "x" is too short and becomes "!!", which then goes through the support check. A
        /// forced code that FindLanguage resolves skips all of this.
        /// </summary>
        public void InitLanguage()
        {
            string deviceLang = PlatformInfo.DeviceRegion;
            // The stored language defaults to the device region, and a null result falls back to
            // it again.
            string lang = DataProvider?.Get<string>("language", deviceLang) ?? PlatformInfo.DeviceRegion;
            string forceLang = DataProvider?.Get<string>("forcedLanguage", "");

            if (LanguageInfo.FindLanguage(forceLang) == null)
            {
                if (string.IsNullOrEmpty(lang) || lang.Length < 2)
                {
                    lang = "!!";
                }
                else if (lang.StartsWith("zh-Hans"))
                {
                    lang = "zh";
                }
                else if (lang.StartsWith("zh-"))
                {
                    lang = "zt";
                }
                else if (lang.Length > 2 && LanguageInfo.FindLanguage(lang) == null)
                {
                    lang = lang.Substring(0, 2);
                    if (LanguageInfo.FindLanguage(lang) == null)
                        lang = "!!";
                }

                // With exactly one supported language, that language wins whatever was stored, and
                // no prompt is needed.
                if (World.GetLocalizationFormatter().SupportedLanguages.Count == 1)
                {
                    lang = World.GetLocalizationFormatter().SupportedLanguages.First();
                }
                else if (!World.GetLocalizationFormatter().IsLanguageSupported(LanguageInfo.FindLanguage(lang)))
                {
                    // The default language is only a placeholder until the user picks one.
                    LanguagePromptNeeded = true;
                    lang = World.GetLocalizationFormatter().DefaultLanguage.LanguageCode;
                }

                Culture = new Culture(lang);

                // Saving is skipped while a prompt is pending, so the next launch asks again until
                // a language is actually chosen.
                if (!LanguagePromptNeeded)
                {
                    DataProvider?.Set("language", lang);
                    DataProvider?.Save();
                }
            }
            else
            {
                // The forced code becomes the culture without any normalization and is not written
                // to "language".
                Culture = new Culture(forceLang);
            }
            SetMenuManagerLanguageThreadSafe(Language.LanguageCode);
        }

        /// <summary>
        /// Only clears the stored value; Culture stays as it is until InitLanguage runs again.
        /// </summary>
        public void ClearForcedLanguage()
        {
            DataProvider?.Set("forcedLanguage", "");
            DataProvider?.Save();
        }

        /// <summary>
        /// lang must not be null, because its code is read before the switch.
        /// </summary>
        public void SetForcedLanguage(LanguageInfo lang)
        {
            DataProvider?.Set("forcedLanguage", lang.LanguageCode);
            DataProvider?.Save();

            SetLanguage(lang);
        }

        public void SetLanguage(string languageCode, bool forceUpdate = false)
        {
            SetLanguage(LanguageInfo.FindLanguage(languageCode), forceUpdate);
        }

        public void SetLanguage(LanguageInfo lang, bool forceUpdate = false)
        {
            // The caller doesn't wait. Culture, the prompt flag and the menu manager change before
            // the first await, so they already show the new language when this returns, but the
            // events and saving may finish later.
            SetLanguageAsync(lang, forceUpdate, CancellationToken).FireAndForgetTask();
        }

        /// <summary>
        /// Changes Culture only: no events, no saving, no menu manager update, and
        /// LanguagePromptNeeded is left as it is.
        /// </summary>
        public void SilentlySetLanguage(string languageCode)
        {
            Culture = new Culture(LanguageInfo.FindLanguage(languageCode));
        }

        public void SilentlySetLanguage(LanguageInfo lang)
        {
            Culture = new Culture(lang);
        }

        public async Task<SetLanguageResult> SetLanguageAsync(LanguageInfo lang, bool forceUpdate, CancellationToken ct)
        {
            // Compares references, so only the same LanguageInfo instance counts as unchanged. A
            // pending prompt still goes ahead, so choosing the default language clears the flag
            // and saves it.
            if (forceUpdate == false && (object)lang == (object)Language && LanguagePromptNeeded == false)
                return SetLanguageResult.SameLanguage;

            // Cancellation is checked once; after this point the switch runs to the end.
            if (ct.IsCancellationRequested == false)
            {
                var from = Culture;
                Culture = new Culture(lang);
                LanguagePromptNeeded = false;
                SetMenuManagerLanguageThreadSafe(Language.LanguageCode);
                // Async listeners finish before the synchronous LanguageChanged subscribers see
                // the new culture.
                await LanguageChangedAsyncTasks(Culture);

                LanguageChanged?.Invoke(from, Culture);
                World.GetLocalizationFormatter().CleanTables(Language);

                DataProvider?.Set("language", lang.LanguageCode);
                DataProvider?.Save();

                // Raised after the code is saved, so these handlers see the stored value already
                // updated.
                PostLanguageChanged?.Invoke(from, Culture);

                return SetLanguageResult.Success;
            }
            else
            {
                return SetLanguageResult.Failed;
            }
        }

        void SetMenuManagerLanguageThreadSafe(string language)
        {
            // Send dispatches synchronously to the application's context, so the caller blocks
            // until MenuManager has switched.
            GameApplication.Instance.Context.Send((x) =>
            {
                World.GetApplicationSystem<MenuManager>().SetLanguage(language);
            }, null);
        }

        async Task LanguageChangedAsyncTasks(Culture newCulture)
        {
            if (LanguageChangedAsync != null)
            {
                // Every handler is invoked in turn, each running up to its first await, and then
                // all of them are awaited together.
                var tasks = new Task[LanguageChangedAsync.GetInvocationList().Length];
                int i = 0;
                foreach (var item in LanguageChangedAsync.GetInvocationList())
                {
                    tasks[i++] = ((LanguageChangedAsyncHandler)item)(newCulture);
                }
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// GetTable and IsTableLoaded always use the current language; the LoadTable overloads
        /// accept another language.
        /// </summary>
        public StringTable GetTable(string tableId)
        {
            return World.GetLocalizationFormatter().GetTable(Language, tableId);
        }

        public StringTable LoadTable(string tableId, LanguageInfo lang = null)
        {
            lang = lang ?? Language;
            return World.GetLocalizationFormatter().LoadTable(lang, tableId);
        }

        public StringTable LoadTable(string tableId, JToken token, LanguageInfo lang = null)
        {
            lang = lang ?? Language;
            return World.GetLocalizationFormatter().LoadTable(lang, tableId, token);
        }

        public bool IsTableLoaded(string tableId)
        {
            return World.GetLocalizationFormatter().IsTableLoaded(Language, tableId);
        }

        /// <summary>
        /// Shared empty arguments avoid allocating on every call with no arguments; they must never
        /// be modified.
        /// </summary>
        static readonly Dictionary<string, object> emptyDict = new Dictionary<string, object>();
        static readonly string[] emptyArray = new string[0];

        /// <summary>
        /// With the default true, FormatString(id) reaches the dictionary overload with LocParams
        /// set to null.
        /// </summary>
        public string FormatString(LocId locId)
        {
            return DefaultArgumentsPassingIsDictionary
                ? FormatString(locId, null, emptyDict)
                : FormatString(locId, null, emptyArray);
        }

        public string FormatString(LocId locId, LocParams locParams)
        {
            return DefaultArgumentsPassingIsDictionary
                ? FormatString(locId, locParams, emptyDict)
                : FormatString(locId, locParams, emptyArray);
        }

        /// <summary>
        /// Unlike the overloads that take locParams, these two always pass LocParams.Default.
        /// </summary>
        public string FormatString(LocId locId, Dictionary<string, object> formatParamsDictionary)
        {
            return World.GetLocalizationFormatter().FormatString(Culture, locId, LocParams.Default, MustFormatArguments, formatParamsDictionary);
        }

        public string FormatString(LocId locId, params object[] formatParams)
        {
            return World.GetLocalizationFormatter().FormatString(Culture, locId, LocParams.Default, MustFormatArguments, formatParams);
        }
        public string FormatString(LocId locId, LocParams locParams, Dictionary<string, object> formatParamsDictionary)
        {
            return World.GetLocalizationFormatter().FormatString(Culture, locId, locParams, MustFormatArguments, formatParamsDictionary);
        }

        public string FormatString(LocId locId, LocParams locParams, params object[] formatParams)
        {
            return World.GetLocalizationFormatter().FormatString(Culture, locId, locParams, MustFormatArguments, formatParams);
        }

        public string FormatStringWithParamsPredicate(LocId locId, LocParams locParams, Func<LocalizationComponent, bool> predicate)
        {
            return FormatStringWithParamsPredicate(locId, locParams, predicate, emptyArray);
        }


        /// <summary>
        /// When predicate returns false, locParams is dropped and LocParams.Default is used
        /// instead.
        /// </summary>
        public string FormatStringWithParamsPredicate(LocId locId, LocParams locParams, Func<LocalizationComponent, bool> predicate, params object[] formatParams)
        {
            var p = predicate(this) ? locParams : LocParams.Default;
            return World.GetLocalizationFormatter().FormatString(Culture, locId, p, MustFormatArguments, formatParams);
        }

        /// <summary>
        /// Uses the current Language, whereas ApplyFontFromLanguage takes the language from the
        /// caller.
        /// </summary>
        public string ApplyFontFromMyLanguage(string str)
        {
            return World.GetLocalizationFormatter().ApplyFontFromLanguage(str, Language);
        }

        public string ApplyFontFromLanguage(string str, LanguageInfo info)
        {
            return World.GetLocalizationFormatter().ApplyFontFromLanguage(str, info);
        }

        public string ApplyFontAsLengthEncode(string str)
        {
            return World.GetLocalizationFormatter().ApplyFontAsLengthEncode(str, Language);
        }

        public string ApplyIdealFont(string str)
        {
            return World.GetLocalizationFormatter().ApplyIdealFont(str);
        }

        public string ApplyVirtualFont(string str, string virutalFont)
        {
            return World.GetLocalizationFormatter().ApplyVirtualFont(str, virutalFont);
        }

        public string ApplyFontSize(string str, int size)
        {
            return World.GetLocalizationFormatter().ApplyFontSize(str, size);
        }

        public string ApplyFontDirection(string str, LocDirection direction)
        {
            return World.GetLocalizationFormatter().ApplyFontDirection(str, direction);
        }

        public string ApplyFontAlignment(string str, LocAlignment alignment)
        {
            return World.GetLocalizationFormatter().ApplyFontAlignment(str, alignment);
        }

        /// <summary>
        /// Every number, money, date and duration helper formats with the current Culture.
        /// </summary>
        public string FormatNumber(object obj)
        {
            return World.GetLocalizationFormatter().FormatNumber(Culture, obj);
        }

        public string FormatNumber(string str)
        {
            return World.GetLocalizationFormatter().FormatNumber(Culture, str);
        }

        public string FormatNumber(long i)
        {
            return World.GetLocalizationFormatter().FormatNumber(Culture, i);
        }

        public string FormatNumber(double f)
        {
            return World.GetLocalizationFormatter().FormatNumber(Culture, f);
        }

        public string FormatMoney(long obj)
        {
            return World.GetLocalizationFormatter().FormatMoney(Culture, obj);
        }

        public string FormatDate(DateTime date, string format = null)
        {
            return World.GetLocalizationFormatter().FormatDate(Culture, date, format);
        }

        public string FormatDate(DateTimeOffset date, string format = null)
        {
            return World.GetLocalizationFormatter().FormatDate(Culture, date, format);
        }

        /// <summary>
        /// maxNumberOfUnits reaches the formatter unchanged.
        /// </summary>
        public string FormatDuration(Time dur, int maxNumberOfUnits = 2)
        {
            return World.GetLocalizationFormatter().FormatDuration(Culture, dur, maxNumberOfUnits);
        }

        public string FormatDuration(TimeSpan dur, int maxNumberOfUnits = 2)
        {
            return World.GetLocalizationFormatter().FormatDuration(Culture, dur, maxNumberOfUnits);
        }

        /// <summary>
        /// A null preferredLang means the current Language is used.
        /// </summary>
        public string FormatName(string name, LanguageInfo preferredLang = null)
        {
            return World.GetLocalizationFormatter().FormatName(preferredLang ?? Language, name);
        }

        public int CountIdsThatContainsFilter(string tableId, string filter)
        {
            return World.GetLocalizationFormatter().CountIdsThatContainsFilter(Culture.Language, tableId, filter);
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            // Throws once the handle has been released or was never set.
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        /// <summary>
        /// Raised only by an explicit Dispose, never from the finalizer.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// autoDestroy false leaves ownership of the native object elsewhere: CloseHandle will not
        /// destroy it, and no finalizer warning is printed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        void CloseHandle()
        {
            // Zeroing self after Destruct stops a second release and makes Self throw afterwards.
            if (self != IntPtr.Zero && autoDestroy)
            {
                LocalizationComponent_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            // After an explicit dispose, the finalizer warning is suppressed.
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing.
            if (!disposed)
            {
                if (disposing)
                    Disposing?.Invoke();
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only for instances never disposed with autoDestroy true; it only writes a warning.
        /// </summary>
        ~LocalizationComponent()
        {
            Console.WriteLine("WARNING: Object of type LocalizationComponent was not disposed");
        }

        /// <summary>
        /// Virtual and called from the base constructor, so an override runs before the derived
        /// constructor body.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(LocalizationComponent_Construct(), true);
        }

        public string GetDeviceLanguageName()
        {
            // Going through Self throws ObjectDisposedException once the component is disposed.
            IntPtr nativeSelf = ((INativeReference)this).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(LocalizationComponent_GetDeviceLanguageName(nativeSelf));
        }
    }
}
