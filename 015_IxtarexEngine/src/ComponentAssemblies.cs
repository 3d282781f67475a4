/*
 * Builds the list of extra game assemblies from a JSON config, loads those assemblies on demand
 * and exposes their component types, and instantiates components under engine rules. Construction
 * resets the shared static GameAssembliesInfo list from the baked config. The lazy GameAssemblies
 * property then turns that list into loaded assemblies through GetAssembly, which caches by
 * assembly name. Assemblies and ComponentTypes build on GameAssemblies, and GetGameAssemblyInfo
 * and IsGameSpecific map loaded assemblies back to their config entries. CreateInstance caches
 * per-type creation settings and pushes the owning GameObject onto Component.ConstructorOwnerStack
 * around the constructor call.
 */
using Ixtarex.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    [DependsOn(typeof(FileSystemManager))]
	public class ComponentAssemblies : ISystem
	{
        [Preserve]
        public ComponentAssemblies()
        {
            // Clearing first means each construction replaces the static list shared by all
            // instances rather than appending to it. GameAssemblies is cached on its first read,
            // so entries added after that read are not loaded.
            GameAssembliesInfo.Clear();
            var gameAssembliesInBakedAssemblyConfig = FindGameAssembliesInBakedAssemblyConfig();
            GameAssembliesInfo.AddRange(gameAssembliesInBakedAssemblyConfig);
        }

        /// <summary>
        /// Build platform recorded for config entries that omit "buildPlatform".
        /// </summary>
        static readonly string AnyCpu = "AnyCPU";

        private static List<GameAssemblyInfo> FindGameAssembliesInBakedAssemblyConfig()
        {
            var foundGameAssemblies = new List<GameAssemblyInfo>();

            // Args.GameAssembliesFile overrides the location; when it is null or empty, the
            // relative asset path below is used.
            string gameAssembliesFile = GameApplication.Instance.Args.GameAssembliesFile;
            if (string.IsNullOrEmpty(gameAssembliesFile))
            {
                gameAssembliesFile = "Config/Assemblies.mjson";
            }

            // If the file is not found through TalrolinStream, an empty list is returned rather
            // than an error.
            if (TalrolinStream.Exists(gameAssembliesFile))
            {
                foundGameAssemblies = FindGameAssembliesInStream(AssetStream.ReadAllText(gameAssembliesFile, true));
            }
            return foundGameAssemblies;
        }

        /// <summary>
        /// Reads the same config format straight from disk under the searched game root's
        /// Data/Config folder. StartGeneratingGameAssemblies uses it instead of the baked config.
        /// </summary>
        private static List<GameAssemblyInfo> FindGameAssembliesInAssemblyConfig()
        {

            var foundGameAssemblies = new List<GameAssemblyInfo>();

            var path = Path.Combine(MorePath.SearchedGameRootPathString, "Data", "Config", "Assemblies.mjson");
            if (File.Exists(path))
            {
                foundGameAssemblies = FindGameAssembliesInStream(File.ReadAllText(path));
            }

            return foundGameAssemblies;
        }

        /// <summary>
        /// One config entry. Only Dependencies and DependencyLevel can be set after construction,
        /// and nothing in this class fills them.
        /// </summary>
        public class GameAssemblyInfo
        {
            public GameAssemblyInfo(string dllName, string csprojPath, string csFolder, string defaultNamespace, string buildPlatform, bool doNotRecompile)
            {
                this.DllName = dllName;
                this.CsProjPath = csprojPath;
                this.CsFolder = csFolder;
                this.DefaultNamespace = defaultNamespace;
                this.BuildPlatform = buildPlatform;
                this.DoNotRecompile = doNotRecompile;
            }

            public string DllName { get; private set; }
            public string CsProjPath { get; private set; }
            public string CsFolder { get; private set; }
            public bool DoNotRecompile { get; private set; }
            public string BuildPlatform {get; private set;}
            public string DefaultNamespace {get; private set;}
            public List<GameAssemblyInfo> Dependencies { get; set; } = new List<GameAssemblyInfo>();
            public int DependencyLevel {get;set;}

            public string AssemblyName
            {
                get
                {
                    var assemblyName = this.DllName;
                    // Strips everything from the last ".dll" onward, so "Foo.dll" gives "Foo" and
                    // "Foo" stays "Foo". The match is case-sensitive, so "Foo.DLL" is returned
                    // unchanged.
                    var extensionIndex = assemblyName.LastIndexOf(".dll");
                    if (extensionIndex != -1)
                    {
                        assemblyName = assemblyName.Remove(extensionIndex);
                    }
                    return assemblyName;
                }
            }
        }

        private static List<GameAssemblyInfo> FindGameAssembliesInStream(string stream)
        {
            var foundGameAssemblies = new List<GameAssemblyInfo>();
            // Parses the config text. The "gameDlls" entries come first, followed by the
            // "managedDlls" entries when that key is present.
            var json = Newtonsoft.Json.Linq.JObject.Load(new Newtonsoft.Json.JsonTextReader(new StringReader(stream)));
            var gameDllsJson = json["gameDlls"];
            IEnumerable<Newtonsoft.Json.Linq.JToken> assemblyPaths = gameDllsJson;
            var managedDllsJson = json["managedDlls"];
            if (managedDllsJson != null)
            {
                assemblyPaths = assemblyPaths.Concat(managedDllsJson);
            }

            if (GameApplication.Instance != null)
            {
                string currentPlatform = GameApplication.Instance.CurrentPlatform;
            }

            foreach (var gameDll in assemblyPaths)
            {
                // Entries whose dllName is absent or empty are skipped; the other fields fall back
                // to the SafeGet defaults given here.
                var dllName = gameDll.Value<string>("dllName");
                var csprojPath = gameDll.SafeGet<string>("csprojPath", null);
                var csFolder = gameDll.SafeGet<string>("csFolder", null);
                var doNotRecompile = gameDll.SafeGet<bool>("doNotRecompile", false);
                var platformBuild = gameDll.SafeGet<string>("buildPlatform", AnyCpu);
                var defaultNamespace = "Ixtarex.Engine";
                // Entries taken from gameDlls get the default namespace "Game"; managedDlls
                // entries keep "Ixtarex.Engine".
                if (gameDllsJson.Contains(gameDll))
                {
                    defaultNamespace = "Game";
                }
                if (!string.IsNullOrEmpty(dllName))
                {
                    var platformToken = gameDll["platform"];
                    // An entry with no "platform" key is kept on every platform.
                    bool isPlatform = platformToken == null;

                    if (platformToken != null)
                    {
                        if (platformToken.Type == Newtonsoft.Json.Linq.JTokenType.Array)
                        {
                            foreach (var platform in (Newtonsoft.Json.Linq.JArray)platformToken)
                            {
                                // The array form matches by substring. With platform ["Win"] and
                                // CurrentPlatform "Win64", the entry is kept because "Win64"
                                // contains "Win".
                                if (GameApplication.Instance.CurrentPlatform.Contains(platform.ToString()))
                                {
                                    isPlatform = true;
                                    break;
                                }
                            }
                        }
                        else if (platformToken.Type == Newtonsoft.Json.Linq.JTokenType.String)
                        {
                            // The string form needs an exact match, so "Win" does not keep the
                            // entry on "Win64". A platform token of any other JSON type leaves the
                            // entry excluded.
                            if (platformToken.ToString() == GameApplication.Instance.CurrentPlatform)
                            {
                                isPlatform = true;
                            }
                        }
                    }

                    if ((!string.IsNullOrEmpty(dllName) && isPlatform == true))
                    {
                        foundGameAssemblies.Add(new GameAssemblyInfo(dllName, csprojPath, csFolder, defaultNamespace, platformBuild, doNotRecompile));

                    }
                }
            }
            return foundGameAssemblies;
        }

        /// <summary>
        /// Filled by the constructor, and read by GameAssemblies, GetGameAssemblyInfo and
        /// IsGameSpecific.
        /// </summary>
        public static List<GameAssemblyInfo> GameAssembliesInfo { get; } = new List<GameAssemblyInfo>();

        private static Task gameAssembliesTask = null;

        private static void CompileGameAssemblies(IEnumerable<GameAssemblyInfo> gameAssembliesToCompile)
        {
        }

        public static void StartGeneratingGameAssemblies()
        {
            // Reads the on-disk config under the game root, not the baked one, and hands the list
            // to a background task stored in gameAssembliesTask.
            var gameAssembliesToCompile = FindGameAssembliesInAssemblyConfig();
            gameAssembliesTask = Task.Run(() =>
            {
                CompileGameAssemblies(gameAssembliesToCompile);
            });
        }

        private static List<Assembly> gameAssemblies = null;
        public static List<Assembly> GameAssemblies
        {
            get
            {
                if (gameAssemblies == null)
                {
                    // Resolved once. Each entry's DLL is looked for next to the executing
                    // assembly, entries that fail to resolve are dropped, and the result is kept
                    // for all later reads.
                    gameAssemblies = GameAssembliesInfo.Select(x => GetAssembly(GetAssemblyFullPath(x.AssemblyName), x.AssemblyName)).Where(x => x != null).ToList();
                }
                return gameAssemblies;
            }
        }

        private static string GetAssemblyFullPath(string name)
        {
            // Joins the directory of the executing assembly with name + ".dll". When that location
            // has no directory, the empty fallback yields a bare "name.dll".
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", name + ".dll");
        }

        public static string GetGameAssemblyFullPath(GameAssemblyInfo info)
        {
            return GetAssemblyFullPath(info.AssemblyName);
        }

        /// <summary>
        /// Both events pass a null sender and the full DLL path. Loading fires before every
        /// uncached load attempt, but Loaded fires only after a load from file bytes.
        /// </summary>
        public static event EventHandler<string> Loading;
        public static event EventHandler<string> Loaded;

        /// <summary>
        /// Keyed by assembly name without extension. A null value records that the DLL file was not
        /// found, so later calls return null without checking the disk again.
        /// </summary>
        static Dictionary<string, Assembly> cachedAssemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// Resolution order is: cache, then loading by name into the current AppDomain, then
        /// loading the file bytes at fullPath.
        /// </summary>
        private static Assembly GetAssembly(string fullPath, string name)
        {
            Assembly entryAssembly;
            if (cachedAssemblies.TryGetValue(name, out entryAssembly))
            {
                return entryAssembly;
            }

            if (Loading != null)
            {
                Loading(null, fullPath);
            }

            // Any exception from loading by name is swallowed, so a failure just falls through to
            // the file-based path.
            try
            {
                entryAssembly = MoreAssembly.AppDomainLoad(AppDomain.CurrentDomain, name);
            }
            catch
            {
            }
            if (entryAssembly != null)
            {
                cachedAssemblies[name] = entryAssembly;
                return entryAssembly;
            }

            if (!File.Exists(fullPath))
            {
                cachedAssemblies.Add(name, null);
                return null;
            }

            // The DLL, and the PDB when one with the same base name sits beside it, are read into
            // memory and loaded from bytes. The file streams are therefore already closed when
            // Assembly.Load runs.
            byte[] rawdll = null;
            using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
            {
                rawdll = new byte[fs.Length];
                fs.Read(rawdll, 0, rawdll.Length);
            }

            byte[] rawpdb = null;
            string pdbFullPath = Path.ChangeExtension(fullPath, ".pdb");
            if (File.Exists(fullPath) && File.Exists(pdbFullPath))
            {
                using (FileStream fs = new FileStream(pdbFullPath, FileMode.Open, FileAccess.Read))
                {
                    rawpdb = new byte[fs.Length];
                    fs.Read(rawpdb, 0, rawpdb.Length);
                }
            }

            entryAssembly = Assembly.Load(rawdll, rawpdb);
            if (Loaded != null)
            {
                Loaded(null, fullPath);
            }

            cachedAssemblies.Add(name, entryAssembly);
            return entryAssembly;
        }

        public static IEnumerable<Assembly> Assemblies
        {
            get
            {
                // Yields the executing assembly, then the assembly that defines Vector3, then each
                // loaded game assembly.
                yield return Assembly.GetExecutingAssembly();
                yield return typeof(Vector3).Assembly;
                foreach (var gameAssembly in GameAssemblies)
                {
                    if(gameAssembly != null) yield return gameAssembly;
                }
            }
        }

        public static IEnumerable<Type> ComponentTypes
        {
            get
            {
                // Evaluated lazily on each read, so every access scans all types of every assembly
                // in Assemblies again.
                return Assemblies.SelectMany(X => X.GetTypes()).Where(X => !MoreReflection.IsAbstract(X) && MoreReflection.InheritsFrom(X, typeof(Component)));
            }
        }

        public static GameAssemblyInfo GetGameAssemblyInfo(Assembly assembly)
        {
            // Reverse lookup over the load cache. If no cached entry holds this assembly,
            // FirstOrDefault yields a default pair with a null key and null is returned.
            var assemblyName = cachedAssemblies.FirstOrDefault(x => x.Value == assembly).Key;
            if(assemblyName == null){
                return null;
            }

            return GameAssembliesInfo.FirstOrDefault(x => x.AssemblyName == assemblyName);
        }

        public static bool IsGameSpecific(Type type)
        {
            // True only when three things hold: the type's assembly is among the loaded game
            // assemblies, its manifest module file name equals some entry's DllName ignoring case,
            // and that entry's CsFolder is empty or does not contain "Frameworks" (a
            // case-sensitive check).
            return GameAssemblies.Contains(MoreReflection.Assembly(type)) && GameAssembliesInfo.Any(x => type.Assembly.ManifestModule.Name.ToLower() == x.DllName.ToLower() && (string.IsNullOrEmpty(x.CsFolder) || !x.CsFolder.Contains("Frameworks")));
        }

        public static event EventHandler GameAssemblyReloaded;

        private class CreateTypeSettings
        {
            public bool KeepInHeadless { get; set; }
            public bool RemoveBecauseOfEditorOnly { get; set; }
        }

        static ConcurrentDictionary<Type, CreateTypeSettings> createSettingsDict = new ConcurrentDictionary<Type, CreateTypeSettings>();

        /// <summary>
        /// With no KeepInHeadlessMode attribute the type is kept; otherwise the attribute's Keep
        /// flag decides. Inherited attributes count because GetCustomAttributes is called with
        /// true.
        /// </summary>
        static CreateTypeSettings ShouldCreateType(Type type)
        {
            var attributes = type.GetCustomAttributes(true);
            var keepInHeadlessModeAttribute = attributes.OfType<KeepInHeadlessModeAttribute>().FirstOrDefault();
            var editorOnlyAttribute = attributes.OfType<EditorOnlyAttribute>().FirstOrDefault();

            bool keepInHeadless = keepInHeadlessModeAttribute == null || keepInHeadlessModeAttribute.Keep;
            // Editor-only types are dropped only outside the editor. The result is cached per
            // type, so MainLoop.IsEditor is read only at the first creation of each type.
            bool removebecauseOfEditorOnly = !MainLoop.IsEditor && editorOnlyAttribute != null;

            return new CreateTypeSettings()
            {
                KeepInHeadless = keepInHeadless,
                RemoveBecauseOfEditorOnly = removebecauseOfEditorOnly
            };
        }

        internal static Component CreateInstance(GameObject gameObject, Type type, bool headless, object[] args)
        {
            CreateTypeSettings settings;
            // Concurrent first lookups for the same type may each compute settings; the last write
            // to the dictionary wins.
            if(!createSettingsDict.TryGetValue(type, out settings))
            {
                createSettingsDict[type] = settings = ShouldCreateType(type);
            }
            // Returns null without running any constructor when the type is editor-only outside
            // the editor, or when running headless and the type is not kept in headless mode.
            if(settings.RemoveBecauseOfEditorOnly || (headless && !settings.KeepInHeadless))
            {
                return null;
            }

            Component instance = null;
            // The owner is pushed before construction so the component's constructor can read it
            // from ConstructorOwnerStack. The finally block pops it even if the constructor
            // throws, which keeps the stack balanced.
            Component.ConstructorOwnerStack.Value.Push(gameObject);
            try
            {
                instance = SuperActivator.CreateInstance(type, args) as Component;
                if (instance != null)
                {
                    // InitTemplate runs while the owner is still on the stack. If the created
                    // object is not a Component, null is returned.
                    instance.InitTemplate();
                }
            }
            finally
            {
                Component.ConstructorOwnerStack.Value.Pop();
            }
            return instance;
        }

        /// <summary>
        /// These lifecycle hooks are empty; all setup happens in the constructor.
        /// </summary>
        void ISystem.OnCreate()
        {
        }

        void ISystem.OnUpdate(double dt)
        {
        }

        void ISystem.OnDestroy()
        {
        }
    }
}
