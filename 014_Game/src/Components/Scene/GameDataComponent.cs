/*
 * Loads the game's design databases once DLC loading has finished, and decides which data belongs
 * to the active version scope. On post-start the component waits on the DLC loader. It then loads
 * an optional JSON config and constructs one GameDatabase per design file under a lock, and
 * finally raises its own SafeLoader so dependents can proceed. The config's stored value is
 * matched against hashes of the exportable EVersionScope names to pick the active scope. That
 * scope is cached and then used by IsInVersion and the GetMaxVersionScope helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Cars = Game.Data.Cars.Cars;
using Newtonsoft.Json;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Attributes;


namespace Game.Components.Scene
{
    //====================================================================================================================

    [Component("Scene/")]
    public partial class GameDataComponent : GameComponent
    {
        //--------------------------------------------------------------------------------------------------------

        static readonly string CONFIG_FILE = "Config/data_version.json";

        /// <summary>
        /// LoadAll passes each entry to a GameDatabase constructor, in this order.
        /// </summary>
        static readonly string[] DATABASE_FILES = new string[]
        {
			"Design/Buildings.xlsx",
			"Design/Economy.xlsm",
			"Design/Events.xlsx",
			"Design/GooglePlayAchievement.xlsx",
			"Design/Misc.xlsx",
			"Design/Notifications.xlsx",
			"Design/Racing.xlsm",
			"Design/TokenRecipes.xlsx",
			"Design/Tutorials.xlsx" };

        //--------------------------------------------------------------------------------------------------------

        public static EVersionScope VersionScope { get { return s_config.VersionScope; } }

        //--------------------------------------------------------------------------------------------------------

        static readonly object s_mtxLock = new object();

        /// <summary>
        /// Starts as a default Config so VersionScope resolves even when no config file exists;
        /// _LoadConfig replaces the whole object, which also discards any cached scope.
        /// </summary>
        static Config s_config = new Config();

        //--------------------------------------------------------------------------------------------------------

        public static readonly SafeLoader<GameDataComponent> SafeLoader = new SafeLoader<GameDataComponent>();

        //--------------------------------------------------------------------------------------------------------

        public GameDataComponent()
        {

        }

        //--------------------------------------------------------------------------------------------------------

        static void _LoadConfig()
        {
            // A missing file leaves the current config untouched.
            if (TalrolinStream.Exists(CONFIG_FILE))
            {
                var json = AssetStream.ReadAllText(CONFIG_FILE, false);
                s_config = JsonConvert.DeserializeObject<Config>(json);
            }
        }

        internal static void LoadAll()
        {
            // Serialises concurrent callers; the body only runs while GameDatabase.NumDBs is zero,
            // and the config is read before any database is built.
            lock (s_mtxLock)
            {
                if (GameDatabase.NumDBs == 0)
                {
                    _LoadConfig();

                    for (int i = 0, n = DATABASE_FILES.Length; i < n; ++i)
                    {
                        var db = new GameDatabase(DATABASE_FILES[i]);
                    }

                    _DEBUG_Tests();
                }
            }
        }

        internal static bool IsInVersion(IGameDataType data)
        {
            // Null data counts as out of version. Otherwise the check relies on the enum's numeric
            // order: with a configured scope of value 2, data scoped 1 or 2 passes and data scoped
            // 3 does not.
            return data != null ? (data.GetVersionScope() <= s_config.VersionScope) : false;
        }

        internal static EVersionScope GetMaxVersionScope(params EVersionScope[] scopes)
        {
            if (scopes.Length == 0)
                return EVersionScope.None;
            // An empty argument list returns None; for scopes with numeric values 1 and 3 the loop
            // yields 3.
            int max = 0;
            for (int i = 0; i < scopes.Length; ++i)
                max = Math.Max(max, (int)scopes[i]);
            return (EVersionScope)max;
        }

        internal static EVersionScope GetMaxVersionScope(params IGameDataType[] datas)
        {
            // Null entries contribute None instead of throwing.
            var scopes = datas.Select(d => d != null ? d.GetVersionScope() : EVersionScope.None);
            return GetMaxVersionScope(scopes.ToArray());
        }

        internal static EVersionScope GetMaxVersionScope(EVersionScope scope, params IGameDataType[] datas)
        {
            var scopes = datas.Select(d => d != null ? d.GetVersionScope() : EVersionScope.None);
            // The explicit scope joins the data scopes, so the result is at least that scope.
            scopes = scopes.Concat(scope.Yield());
            return GetMaxVersionScope(scopes.ToArray());
        }

        //--------------------------------------------------------------------------------------------------------

        public override void OnPostStart()
        {
            base.OnPostStart();

            // Databases are only loaded after the DLC component has loaded; then this component's
            // own load event fires, so anything waiting on GameDataComponent.SafeLoader sees
            // loaded data.
            GameDlcComponent.SafeLoader.OnLoad(this, dlc =>
            {
                LoadAll();
                SafeLoader.RaiseLoad(this);
            });
        }

        protected override void OnDestroy()
        {
            // Drops this instance from the shared static loader before base teardown.
            SafeLoader.ClearInstance(this);

            base.OnDestroy();
        }

        //---------------------------------------------------------------------------------------------

        static void _DEBUG_Tests()
        {
        }

        static void _DEBUG_TestCars(System.IO.StreamWriter writer)
        {
            var table = Cars.Table;
            writer.WriteLine();
            writer.WriteLine("=== Cars =========================================================");
            writer.WriteLine($" # of cars : {table.Count}");
            foreach (var item in table)
            {
            }
        }

        //---------------------------------------------------------------------------------------------

        class Config
        {
            public struct ScopeOptions
            {
                public string name;
                public string value;

                public override string ToString()
                {
                    return name + " : " + value;
                }
            }

            /// <summary>
            /// Holds the stored scope value that _Value2Scope looks up among scopeOptions; its
            /// default is the plain Master name.
            /// </summary>
            public string versionScope = EVersionScope.Master.ToString();

            public List<ScopeOptions> scopeOptions = new List<ScopeOptions>();

            /// <summary>
            /// Caches the resolved scope on the first read of VersionScope; later edits to
            /// versionScope are not picked up.
            /// </summary>
            EVersionScope? _versionScope;

            [JsonIgnore]
            public EVersionScope VersionScope
            {
                get
                {
                    return _GetVersionScope();
                }
            }

            string _Scope2Value(EVersionScope scope)
            {
                return _Scope2Value(scope.ToString());
            }

            string _Scope2Value(string scope)
            {
                // The value is the uppercase hex SHA-1 of the scope name with "Config" appended:
                // 40 characters, two hex digits per hash byte.
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(scope + "Config");
                var hashstring = new System.Security.Cryptography.SHA1Managed();
                var hash = hashstring.ComputeHash(bytes);
                string res = String.Empty;
                hash.ForEach(b => res += $"{b:X2}");

                return res;
            }

            EVersionScope _Value2Scope(string value)
            {
                // Ensures scopeOptions holds an entry for every exportable scope before searching
                // it.
                PrepForSave();

                string name = scopeOptions.Where(o => o.value == value).Select(o => o.name).FirstOrDefault();

                // When no option's value matches, name is null and Master is passed to ParseEnum
                // as the fallback.
                return name.ParseEnum(EVersionScope.Master);
            }

            EVersionScope _GetVersionScope()
            {
                if (!_versionScope.HasValue)
                {
                    _versionScope = _Value2Scope(versionScope);
                }
                return _versionScope.Value;
            }

            internal bool PrepForSave()
            {
                var type = typeof(EVersionScope);
                var names = type.GetEnumNames();
                // GetMembers also returns inherited methods, some of which share a name, so
                // duplicates are removed before ToDictionary, which would throw on a repeated key;
                // each enum name then maps to its field.
                var members = Enumerable.DistinctBy(type.GetMembers(), m => m.Name).ToDictionary(m => m.Name, m => m);
                names = names.Where(v => members[v].GetCustomAttribute<NoExportAttribute>(true) == null).ToArray();

                // The list is rebuilt only when its size differs from the number of exportable
                // names, and true is returned only in that case.
                if (scopeOptions.Count != names.Length)
                {
                    scopeOptions.Clear();
                    for (int i = 0, n = names.Length; i < n; ++i)
                    {
                        scopeOptions.Add(new ScopeOptions { name = names[i], value = _Scope2Value(names[i]) });
                    }
                    return true;
                }
                return false;
            }
        }
    }
}
