/*
 * Runs the game's downloadable-content layer on top of DlcComponent. On start, if ENABLED is set,
 * it picks a revision, downloads that revision's table of contents and refreshes the active tags,
 * then loads dlc_config.json. It keeps the first config whose conditions match and restores or
 * creates the saved selections. It then downloads and mounts that config's packs, and finally the
 * packs of a weighted AB test. Public download calls are deferred through SafeLoader until _Init
 * raises load, then queued. OnPostUpdate drives the queue, and _state lets only one request run at
 * a time. Base-class download events update _state and the progress reported through
 * OnDownloading.
 */
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.DeltaDNA;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Dlc;
using Ixtarex.Rpc.Transport.Http;
using Ixtarex.Util;
using Newtonsoft.Json;
using Ixtarex.Engine;
using Game.Components.PlayerProfile;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;

namespace Game.Components.Scene
{
    [Component("Scene/")]
    public class GameDlcComponent : DlcComponent, IDlcProvider
    {
        /// <summary>
        /// _InitConfig checks ActiveTags for this tag to decide whether the config file still has
        /// to be downloaded.
        /// </summary>
        private const string DLC_CONFIG_TAG = "dlc_config";
        private const string DLC_CONFIG_FILE = "dlc_config.json";
        /// <summary>
        /// Save file read and written through SaveStream; it holds a serialized SavedData.
        /// </summary>
        private const string DLC_SAVE_FILE = "dlc_save.json";

        /// <summary>
        /// Gates _Init, _Download, EraseTag and _SaveSave. When false, _Init goes straight to Ready
        /// and every download request gets Failure_NoDlc.
        /// </summary>
        public static readonly bool ENABLED = false;
        /// <summary>
        /// SetABTest forwards to this instance and does nothing while it is null.
        /// </summary>
        private static GameDlcComponent s_serverInst = null;
        /// <summary>
        /// Static, so pack mounting is serialized across every instance of the component, not just
        /// within one.
        /// </summary>
        private static object s_mountLock = new object();

        /// <summary>
        /// _Download and EraseTag hand their work to OnLoad. Every exit path of _Init ends with
        /// RaiseLoad, and _SetABTest raises it again after switching tests.
        /// </summary>
        public static readonly SafeLoader<GameDlcComponent> SafeLoader = new SafeLoader<GameDlcComponent>();

        //-----------------------------------------------------------------------------------------
        public delegate void DownloadingHandler(double pct, string annotation);
        /// <summary>
        /// Receives the tag as the caller requested it, which is the key _CompleteRequest uses to
        /// match queued entries.
        /// </summary>
        public delegate void RequestResultCB(string tag, EResult res);
        public enum EPathType { Absolute, Relative, WinDebug }
        public enum EConnection { OnlyIfUnlimited, Any }
        public enum EResult { Success, Success_NoFiles, Failure_InvalidTag, Failure_NoDlc, Failure_NoTycoon, Failure_OutOfDiskSpace, Failure_Download }

        /// <summary>
        /// Revision id c is what gets passed to DownloadToc. b only affects ToString: c="r1" prints
        /// 'r1', and c="r1", b="x" prints 'r1':'x'.
        /// </summary>
        public class Revision
        {
            public static readonly string FILE_PATH = "Config/dlc_version.json";
            public static readonly Revision DEFAULT = new Revision() { c = "dlc_rev_0" };

            public string c;
            public string b;

            /// <summary>
            /// A revision with a null, empty or blank c is rejected by _LoadRevisionFromFile, which
            /// then falls back to DEFAULT.
            /// </summary>
            public bool IsValid() { return !String.IsNullOrWhiteSpace(c); }
            public override string ToString() { return String.IsNullOrWhiteSpace(b) ? ("'" + c + "'") : ("'" + c + "':'" + b + "'"); }
        }

        /// <summary>
        /// Stores the whole selected PackList, not only its name. On reload, _InitABTest looks the
        /// test up again by that name in the current config.
        /// </summary>
        public class SavedData
        {
            public PackList selectedABTest = null;
            public string lastConfigName = null;
        }

        /// <summary>
        /// Root of dlc_config.json. Configs are tried in list order and the first valid one wins.
        /// Pack entries get their name field overwritten with their dictionary key in _LoadConfig.
        /// </summary>
        public class Configs
        {
            public List<ConfigMeta> configs = new List<ConfigMeta>();
            public Dictionary<string, PackList> packs = new Dictionary<string, PackList>();
        }

        public class ConfigMeta
        {
            /// <summary>
            /// Matches the keys _IsValid recognises, compared case-insensitively. Any other
            /// condition key always passes.
            /// </summary>
            public static readonly string[] CONDITIONS = new string[] { "clientId", "country", "credential", "dataCenter" };
            public static readonly string[] RESERVED_PACK_NAMES = new string[] { "Core" };

            public string name;
            public string desc;
            public Dictionary<string, string> conditions = new Dictionary<string, string>();
            public ConfigData config = new ConfigData();

            /// <summary>
            /// Priority: a non-empty command-line value decides alone, else the named save file's
            /// text decides, else the condition holds only for a null or empty value. Example:
            /// value "fr" with Args.Country "FR" gives true; with no arg and no save file, only an
            /// empty value gives true.
            /// </summary>
            private static bool _TestArgsAndSave(string value, string argsValue, string saveName = null)
            {
                if (!string.IsNullOrEmpty(argsValue)) return (value == argsValue.ToLower());
                if (!string.IsNullOrWhiteSpace(saveName) && SaveStream.Exists(saveName)) return (value == SaveStream.ReadAllText(saveName).ToLower());
                return string.IsNullOrEmpty(value);
            }

            private static bool _IsValid(World w, string scope, string value)
            {
                // A null scope counts as satisfied, as does any scope outside the four cases
                // below.
                if (scope != null)
                {
                    // Lowers the condition value so it compares against the lowered argument or
                    // save text; null stays null.
                    value = value?.ToLower() ?? value;
                    switch (scope.ToLower())
                    {
                        case "clientid": return _TestArgsAndSave(value, GameApplication.Instance.Args.ClientId);
                        case "country": return _TestArgsAndSave(value, GameApplication.Instance.Args.Country, "country");
                        case "credential": return _TestArgsAndSave(value, GameApplication.Instance.Args.Credential);
                        case "datacenter": return _TestArgsAndSave(value, GameApplication.Instance.Args.DataCenter, "datacenter");
                    }
                }
                return true;
            }

            public bool IsValid(World w)
            {
                // Every condition must hold. A null or empty conditions dictionary makes the
                // config valid.
                return conditions?.All(c => _IsValid(w, c.Key, c.Value)) ?? true;
            }

            public override string ToString() { return name + " : " + desc; }
        }

        public class ConfigData
        {
            public List<string> packs = new List<string>();
            public Dictionary<string, int> tests = new Dictionary<string, int>();

            /// <summary>
            /// Weighted draw: with tests {A:1, B:3} the sum is 4, so pick 0 returns A and picks 1
            /// to 3 return B. If all weights are zero, a test is chosen uniformly. With no tests,
            /// it returns an empty string.
            /// </summary>
            public string PickABTest(Random rng)
            {
                if (tests.Count > 0)
                {
                    var sum = tests.Sum(t => t.Value);
                    if (sum == 0) return tests.ElementAt(rng.Next(tests.Count)).Key;

                    var pick = rng.Next(sum);
                    foreach (var e in tests)
                    {
                        if (pick < e.Value) return e.Key;
                        pick -= e.Value;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The path is resolved against DlcSystem.DlcPath when mounted, tags are what _InitPacks
        /// downloads, and zips are the archives _MountPacks adds.
        /// </summary>
        public class PackList
        {
            public string name;
            public string path;
            public List<string> tags = new List<string>();
            public List<string> zips = new List<string>();
        }

        //-----------------------------------------------------------------------------------------
        // ABTest Entry Point
        internal static string DesiredABTest { get; set; } = null;

        //-----------------------------------------------------------------------------------------
        private enum EState
        {
            Uninitialized,
            Initializing,
            Ready,
            /// <summary>
            /// Set by _HandleQueue before a request is dispatched, so the same head entry is not
            /// started again on the next frame; _CompleteRequest returns to Ready.
            /// </summary>
            Starting,
            /// <summary>
            /// Entered through the DownloadStarted event, including downloads made during _Init. It
            /// is left only when _Init or _CompleteRequest assigns another state.
            /// </summary>
            Downloading,
            /// <summary>
            /// Set when the revision or ToC cannot be obtained or _Init throws. While in it,
            /// _HandleQueue fails queued requests with Failure_NoDlc.
            /// </summary>
            TOC_ERROR,
        }

        /// <summary>
        /// _Queue sets both tags to the same value. effectiveTag drives the download, and
        /// requestedTag is what completion matches and reports.
        /// </summary>
        private struct QueuedRequest
        {
            public string requestedTag;
            public string effectiveTag;
            public EConnection conn;
            public CancellationToken ct;
            public RequestResultCB cb;
        }

        //-----------------------------------------------------------------------------------------
        private Revision _revision;
        private Configs _configs;
        /// <summary>
        /// The matched config, or an empty ConfigMeta. The Config property dereferences it, so
        /// _LoadConfig must run before Config, _InitSave or _InitPacks.
        /// </summary>
        private ConfigMeta _config;
        private SavedData _save;
        /// <summary>
        /// Used by both IDlcProvider methods. _Init sets it before registering this component as
        /// DlcProvider.
        /// </summary>
        private Session _session;
        private EState _state = EState.Uninitialized;
        /// <summary>
        /// FIFO list. The head stays queued while it runs and is removed by _CompleteRequest
        /// together with every other entry for the same requested tag.
        /// </summary>
        private LinkedList<QueuedRequest> _queue = new LinkedList<QueuedRequest>();

        //-----------------------------------------------------------------------------------------
        public static event DownloadingHandler OnDownloading;

        public CancellationToken DefaultCt => CancellationToken;
        public Revision Rev => _revision;
        public ConfigData Config => _config.config;
        public SavedData Save => _save;
        /// <summary>
        /// False while a request is only Starting, before the base class raises DownloadStarted.
        /// </summary>
        public bool InProgress => _state == EState.Downloading;
        public double ProgressPct { get; private set; } = 0;

        /// <summary>
        /// Subscribed once when an enabled _Init begins. Only a cancelled _Init unsubscribes, which
        /// lets a later _Init from Uninitialized subscribe again without doubling handlers.
        /// </summary>
        private void _AddListeners()
        {
            TocDownloadError += _TocError;
            DownloadStarted += _DlcStarted;
            DownloadComplete += _DlcComplete;
            DownloadError += _DlcError;
            Progress += _DlcProgress;
        }

        private void _RemoveListeners()
        {
            TocDownloadError -= _TocError;
            DownloadStarted -= _DlcStarted;
            DownloadComplete -= _DlcComplete;
            DownloadError -= _DlcError;
            Progress -= _DlcProgress;
        }

        //-----------------------------------------------------------------------------------------
        private async Task<bool> _UnlimitedRetry(Func<Task<bool>> func, CancellationToken ct)
        {
            while (true)
            {
                try { return await func(); }
                catch
                {
                    ct.ThrowIfCancellationRequested();
                    continue;
                }
            }
        }

        //-----------------------------------------------------------------------------------------
        private void _Log(string msg)
        {
            Console.WriteLine("[DLC] " + msg);
        }

        //-----------------------------------------------------------------------------------------
        private async Task<bool> _DownloadFiles(IEnumerable<string> tags, bool mandatory = false, CancellationToken? ct = null)
        {
            if (tags.Any())
            {
                var infos = GetRequestInfos(tags);
                var debug = $"Downloading files… Tags={{{string.Join(", ", tags.Select(t => "'" + t + "'"))}}}, DownloadSize={infos.TotalDownloadSize}, SizeNeeded={infos.TotalDiskSizeNeeded}, NumFiles={infos.TotalFiles}";
                _Log(debug);
                return await DownloadFiles(tags, mandatory, ct ?? DefaultCt);
            }

            _Log("No tags provided… nothing to download.");
            return false;
        }

        /// <summary>
        /// Wraps one tag as a single-element sequence. _StartRequest passes EConnection.Any as the
        /// mandatory flag.
        /// </summary>
        private Task<bool> _DownloadFiles(string tag, bool mandatory = false, CancellationToken? ct = null) { return _DownloadFiles(tag.Yield(), mandatory, ct); }

        //-----------------------------------------------------------------------------------------
        private Task _RefreshCurrentFiles()
        {
            _Log("Refreshing current files.");
            return _DownloadFiles(ActiveTags);
        }
        /// <summary>
        /// Turns any exception from DownloadToc into false instead of retrying as _UnlimitedRetry
        /// does.
        /// </summary>
        private async Task<bool> _GameDownloadToc(CancellationToken ct)
        {
            try { return await DownloadToc(_revision.c, ct); }
            catch { return false; }
        }

        //-----------------------------------------------------------------------------------------
        private async Task _Init()
        {
            // Already initializing or initialized: only raises load again so new waiters are
            // released.
            if (_state != EState.Uninitialized)
            {
                SafeLoader.RaiseLoad(this);
                return;
            }

            // Disabled: marks Ready and releases waiters without touching listeners, the network
            // or config.
            if (!ENABLED)
            {
                _state = EState.Ready;
                SafeLoader.RaiseLoad(this);
                return;
            }

            _AddListeners();
            _state = EState.Initializing;
            try
            {
                if (_InitRevision())
                {
                    // The session is fetched before this component is registered as DlcProvider,
                    // because the provider methods use _session.
                    _session = await World.GetAuthentication().GetClientSessionAsync(DefaultCt);
                    DlcProvider = this;

                    // Retries while DownloadToc throws. A plain false ends in TOC_ERROR.
                    var tocDownloaded = await _UnlimitedRetry(() => DownloadToc(_revision.c, DefaultCt), DefaultCt);

                    _Log($"ToC downloaded successfully : {tocDownloaded}");
                    if (tocDownloaded)
                    {
                        // Order matters: config before save, because _InitSave records
                        // _config.name; packs after config, because Config reads _config; the AB
                        // test last, because it needs both _configs.packs and Save.
                        _InitPaths();

                        await _RefreshCurrentFiles();
                        await _InitConfig();
                        _InitSave();

                        // Config.packs holds ids, so this goes through _GetPacks, which silently
                        // drops ids not in _configs.packs.
                        await _InitPacks(Config.packs);
                        await _InitABTest();

                        _state = EState.Ready;
                    }
                    else { _state = EState.TOC_ERROR; }
                }
                else { _state = EState.TOC_ERROR; }
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns to Uninitialized with listeners removed, so a later _Init
                // can run the whole sequence again.
                _RemoveListeners();
                _state = EState.Uninitialized;
            }
            catch (Exception e)
            {
                _Log("Error while initializing : " + e.GetType().Name + " - " + e.Message);
                _state = EState.TOC_ERROR;
            }

            // Runs on every path except the two early returns, including cancellation and errors,
            // so waiters are never left hanging.
            _SetProfileInfo();
            SafeLoader.RaiseLoad(this);
        }

        //-----------------------------------------------------------------------------------------
        private bool _LoadRevisionFromFile()
        {
            // Returns false when the file is absent, deserializes to null, or has a blank c.
            if (TalrolinStream.Exists(Revision.FILE_PATH))
            {
                var revStr = AssetStream.ReadAllText(Revision.FILE_PATH);
                _revision = JsonConvert.DeserializeObject<Revision>(revStr);
                return _revision?.IsValid() ?? false;
            }

            return false;
        }

        /// <summary>
        /// Priority: the debug preference DLCRevision, then Config/dlc_version.json, then
        /// Revision.DEFAULT.
        /// </summary>
        private bool _InitRevision()
        {
            var debugPref = GameApplication.Instance.Settings.GetComponent<Components.Util.GameDebugAppPreferenceComponent>();
            var currentRev = debugPref?.DLCRevision;

            if (!String.IsNullOrWhiteSpace(currentRev))
            {
                _revision = new Revision() { c = currentRev };
            }
            else if (!_LoadRevisionFromFile())
            {
                _revision = Revision.DEFAULT;
            }

            _Log($"Revision set to \"{_revision}\".");

            return _revision != null;
        }

        //-----------------------------------------------------------------------------------------
        private string _MakePathAbsolute(string path, ref bool isAbs)
        {
            var dlcSys = GameApplication.Instance.GetSystem<DlcSystem>();
            if (dlcSys != null)
            {
                isAbs = true;
                return System.IO.Path.Combine(dlcSys.DlcPath, path);
            }

            _Log("Error making the path \"" + path + "\" absolute : DLC System doesn't exist (yet) !");
            isAbs = false;
            return path;
        }

        /// <summary>
        /// Blank paths are ignored. Relative paths are converted first, and the duplicate check
        /// compares exact strings after conversion, so the same folder is added only once. WinDebug
        /// paths are added as given and flagged non-absolute.
        /// </summary>
        private void _AddPath(string path, EPathType type)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                var fsm = World.GetApplicationSystem<FileSystemManager>();

                // So bool crap is needed for the API to know what IV and Key to use when manipulating absolute paths
                var isAbsolute = type == EPathType.Absolute;

                if (fsm == null)
                {
                    _Log($"Error setting path \"{path}\" : FileSystem Loaded={fsm != null}.");
                    return;
                }

                if (type == EPathType.Relative)
                {
                    path = _MakePathAbsolute(path, ref isAbsolute);
                }

                if (fsm.DataPaths.Any(p => p == path))
                {
                    _Log($"Path \"{path}\" is already set. Skipping.");
                }
                else
                {
                    _Log($"Adding path \"{path}\".");
                    fsm.AddDataPath(path, true, false, isAbsolute);
                    _Log($"Current paths are : {string.Join(", ", fsm.DataPaths.Select(p => $"\"{p}\""))}");
                }
            }
        }

        private void _InitPaths()
        {
        }

        //-----------------------------------------------------------------------------------------
        private async Task _InitConfig()
        {
            // The config tag is downloaded as mandatory only when it is not already active.
            // _LoadConfig runs either way and falls back to defaults if reading fails.
            if (!ActiveTags.Any(t => t == DLC_CONFIG_TAG))
            {
                _Log("No configs found… downloading it.");
                await _DownloadFiles(DLC_CONFIG_TAG, true);
            }
            _LoadConfig();
        }

        private void _LoadConfig()
        {
            try
            {
                var configJson = AssetStream.ReadAllText(DLC_CONFIG_FILE);
                _configs = JsonConvert.DeserializeObject<Configs>(configJson);
                // Picks the first entry in file order whose conditions all pass.
                _config = _configs?.configs.FirstOrDefault(c => c.IsValid(World));
            }
            catch (Exception e) { _Log("Error while loading the config file : " + e.GetType().Name + " - " + e.Message); }

            // Three outcomes: no parsed file gives empty Configs plus a default ConfigMeta; a file
            // with no matching entry keeps its packs but uses a default ConfigMeta; otherwise the
            // match is kept.
            if (_configs == null)
            {
                _Log("No configs found. Using default values.");
                _configs = new Configs();
                _config = new ConfigMeta();
            }
            else if (_config == null)
            {
                _Log("Configs found. No valid options. Using default values.");
                _config = new ConfigMeta();
            }
            else
            {
                _Log("Config found.");
                _Log(" Configs  : " + string.Join(", ", _configs.configs.Select(c => "'" + c.name + "'")) + ".");
                _Log(" Packages : " + string.Join(", ", _configs.packs.Keys.Select(k => "'" + k + "'")) + ".");
            }

            // Makes each PackList.name equal its lookup key, which is what _InitABTest later uses
            // to find a saved test again.
            _configs.packs.ForEach(p => p.Value.name = p.Key);
        }

        /// <summary>
        /// Loads the saved data or starts fresh, then overwrites lastConfigName with the config
        /// chosen this run and writes the file immediately.
        /// </summary>
        private void _InitSave()
        {
            if (SaveStream.Exists(DLC_SAVE_FILE))
            {
                _Log("Loading \"dlc_save.json\".");
                var saveJson = SaveStream.ReadAllText(DLC_SAVE_FILE);
                _save = JsonConvert.DeserializeObject<SavedData>(saveJson);

                if (_save != null)
                {
                    _Log("  Config  : " + (_save.lastConfigName) + ".");
                    _Log("  AB Test : " + (_save.selectedABTest?.name) + ".");
                }
            }

            if (_save == null)
            {
                _Log("No saved parameters. Creating from scratch.");
                _save = new SavedData();
            }

            Save.lastConfigName = _config.name;
            _SaveSave();
        }

        private void _SaveSave()
        {
            // A no-op when disabled or before _InitSave has created data. Also called from OnStop.
            if (ENABLED && _save != null)
            {
                var json = JsonConvert.SerializeObject(_save);
                using (var s = SaveStream.OpenWrite(DLC_SAVE_FILE)) { s.Write(json); }
            }
        }

        //-----------------------------------------------------------------------------------------
        private IEnumerable<PackList> _GetPacks(IEnumerable<string> packIDs)
        {
            foreach (var packId in packIDs.Where(s => !string.IsNullOrWhiteSpace(s)))
            {
                if (_configs.packs.TryGetValue(packId, out var packList))
                {
                    yield return packList;
                }
            }
        }

        private async Task _InitPacks(IEnumerable<PackList> packs)
        {
            var tasks = new List<Task>();
            // All downloads are started before any is awaited, so they run concurrently. The bool
            // results are ignored and mounting runs even after a failed download.
            packs.ForEach(p => tasks.Add(_DownloadFiles(p.tags, true)));
            foreach (var t in tasks)
            {
                await t;
            }
            packs.ForEach(p => _MountPacks(p));
        }
        private async Task _InitPacks(IEnumerable<string> packIDs)
        {
            await _InitPacks(_GetPacks(packIDs));
        }
        private async Task _InitPacks(PackList packList)
        {
            await _InitPacks(packList.Yield());
        }

        /// <summary>
        /// Holds s_mountLock for the whole batch. For each pack, it adds its data path and then its
        /// zips.
        /// </summary>
        private void _MountPacks(IEnumerable<PackList> packs)
        {
            lock (s_mountLock)
            {
                foreach (var pl in packs)
                {
                    _AddPath(pl.path, EPathType.Relative);

                    for (int i = 0, n = pl.zips.Count; i < n; ++i)
                    {
                        var zip = pl.zips[i];
                        // An exact zip name is mounted directly. Otherwise a numbered series is
                        // probed: for packs/a.zip it tries packs/a0.zip, packs/a1.zip and so on,
                        // stopping at the first missing index, so if a0 is absent nothing in the
                        // series is mounted.
                        if (TalrolinStream.Exists(zip))
                        {
                            TalrolinStream.AddZipPath(zip);
                            _Log("Mounting pack \"" + zip + "\".");
                        }
                        else
                        {
                            var dirPath = System.IO.Path.GetDirectoryName(zip);
                            var fileName = System.IO.Path.GetFileNameWithoutExtension(zip);
                            var ext = System.IO.Path.GetExtension(zip);

                            for (int tries = 0; ; ++tries)
                            {
                                var p = System.IO.Path.Combine(dirPath, $"{fileName}{tries}{ext}");
                                if (TalrolinStream.Exists(p))
                                {
                                    TalrolinStream.AddZipPath(p);
                                    _Log("Mounting pack \"" + p + "\".");
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        private void _MountPacks(IEnumerable<string> packIDs) { _MountPacks(_GetPacks(packIDs)); }
        private void _MountPacks(PackList packList) { _MountPacks(packList.Yield()); }

        //-----------------------------------------------------------------------------------------
        private async Task _InitABTest()
        {
            // A saved selection wins, so a player keeps the same test across runs. Otherwise a
            // weighted random pick is drawn from the matched config.
            if (Save.selectedABTest == null)
            {
                DesiredABTest = Config.PickABTest(new Random());
                _Log($"No AB test selected. Picking one randomly : \"{DesiredABTest}\".");
            }
            else
            {
                DesiredABTest = Save.selectedABTest.name;
                _Log($"Reloading AB test \"{DesiredABTest}\".");
            }

            _configs.packs.SafeTryGet(DesiredABTest, out var packList);
            if (packList == null)
            {
                // An unknown test name is replaced by an empty PackList. That empty PackList is
                // saved, so a later run takes the reload branch with its name instead of drawing
                // again.
                packList = new PackList();
                _Log($"Impossible to set AB test to \"{DesiredABTest}\". Using default values.");
            }
            else
            {
                _Log($"AB test successfully set to \"{DesiredABTest}\".");
            }

            Save.selectedABTest = packList;
            _SaveSave();

            // Downloads and mounts the selected test's pack. An empty PackList has no tags, null
            // path and no zips, so nothing is downloaded or mounted.
            await _InitPacks(Save.selectedABTest);
        }

        /// <summary>
        /// Switches tests by mounting only, without downloading tags, then refreshes profile info
        /// and raises load again. The new choice reaches disk on the next _SaveSave, for example in
        /// OnStop.
        /// </summary>
        private void _SetABTest(string abTestName)
        {
            DesiredABTest = abTestName;
            var suc = _configs.packs.SafeTryGet(DesiredABTest, out var packList);
            Save.selectedABTest = packList ?? new PackList();
            _Log($"Trying to set AB Test to \"{DesiredABTest}\". Result : " + (suc ? "succeeded" : "failed"));
            _MountPacks(Save.selectedABTest);

            _SetProfileInfo();
            SafeLoader.RaiseLoad(this);
        }

        internal static void SetABTest(string abTestName)
        {
            s_serverInst?._SetABTest(abTestName);
        }

        //-----------------------------------------------------------------------------------------
        private void _SetProfileInfo()
        {
            // Deferred until the player profile has loaded. It copies the revision, config name
            // and AB test name onto the player.
            PlayerProfileComponent.SafeLoader.OnLoad(this, player =>
            {
                player.__DlcRevision = _revision.c;
                player.__DlcConfig = Save?.lastConfigName;
                player.__DlcABTest = Save?.selectedABTest?.name;
            });
        }

        //-----------------------------------------------------------------------------------------
        private void _TocError(object sender, TocException e)
        {
            _Log("Error downloading the Table of Content (ToC) : " + e.Message);
            _Log("  Inner Exception : " + e.InnerException?.GetType().Name + " -> " + e.InnerException?.Message);
        }
        /// <summary>
        /// Resets progress to 0 and reports it through the static event.
        /// </summary>
        private void _DlcStarted(object sender, EventArgs e)
        {
            _state = EState.Downloading;
            ProgressPct = 0;
            OnDownloading?.Invoke(ProgressPct, String.Empty);
        }
        private void _DlcComplete(object sender, EventArgs e)
        {
            _Log("Download complete.");
            // Forces 100% regardless of the last progress value.
            ProgressPct = 1;
            OnDownloading?.Invoke(ProgressPct, String.Empty);
        }
        private void _DlcError(object sender, DownloadException e)
        {
            _Log("Error downloading files : " + e.Message);
            _Log("  Inner Exception : " + e.InnerException?.GetType().Name + " -> " + e.InnerException?.Message);
        }
        private void _DlcProgress(object sender, ProgressEventData e)
        {
            // Ratio of bytes downloaded: 25 of 100 gives 0.25. A total of zero or less is reported
            // as complete.
            ProgressPct = e.DownloadTotalSize <= 0 ? 1 : (double)e.DownloadedSize / (double)e.DownloadTotalSize;
            OnDownloading?.Invoke(ProgressPct, String.Empty);
        }

        //-----------------------------------------------------------------------------------------
        private void _HandleQueue()
        {
            if (_queue.Count > 0)
            {
                var req = _queue.First.Value;

                if (_state == EState.TOC_ERROR)
                {
                    req.cb?.Invoke(req.requestedTag, EResult.Failure_NoDlc);
                    _queue.RemoveFirst();
                }
                else if (_state == EState.Ready)
                {
                    _state = EState.Starting;
                    // Not awaited. Starting stops the next frames from dispatching until
                    // _CompleteRequest sets Ready.
                    _StartRequest(req).FireAndForgetTask();
                }
            }
        }

        private async Task _StartRequest(QueuedRequest req)
        {
            var infos = GetRequestInfos(req.effectiveTag);
            var diskSpaceInfo = PlatformInfo.GetDiskSpaceInfo();

            // A tag with no files completes as Success_NoFiles without downloading.
            if (infos.TotalFiles <= 0)
            {
                _CompleteRequest(req.requestedTag, EResult.Success_NoFiles);
                return;
            }

            // The bytes needed are compared with the platform's available disk space before any
            // download starts.
            if ((ulong)infos.TotalDiskSizeNeeded > diskSpaceInfo.Available)
            {
                _CompleteRequest(req.requestedTag, EResult.Failure_OutOfDiskSpace);
                return;
            }

            bool success;
            // Any exception, cancellation included, is logged and reported as Failure_Download.
            try { success = await _DownloadFiles(req.effectiveTag, req.conn == EConnection.Any, req.ct); }
            catch (Exception e)
            {
                _Log("Error while downloading : " + e.GetType().Name + " - " + e.Message);
                success = false;
            }

            if (success)
            {
                _CompleteRequest(req.requestedTag, EResult.Success);
            }
            else
            {
                _CompleteRequest(req.requestedTag, EResult.Failure_Download);
            }
        }
        private void _CompleteRequest(string requestedTag, EResult res)
        {
            // The next node is captured before the current one is removed. Every queued entry with
            // the same requested tag gets this one result, in queue order.
            var it = _queue.First;
            while (it != null)
            {
                var curr = it;
                it = it.Next;
                if (curr.Value.requestedTag == requestedTag)
                {
                    var req = curr.Value;
                    _queue.Remove(curr);
                    req.cb?.Invoke(requestedTag, res);
                }
            }
            // Ready is restored only after all callbacks have run, so a request they add is
            // dispatched on a later frame.
            _state = EState.Ready;
        }

        //-----------------------------------------------------------------------------------------
        private void _Queue(string tag, CancellationToken? ct, EConnection conn, RequestResultCB cb)
        {
            var req = new QueuedRequest
            {
                requestedTag = tag,
                effectiveTag = tag,
                ct = ct ?? DefaultCt,
                conn = conn,
                cb = cb,
            };
            _queue.AddLast(req);
        }

        private void _Download(string tag, CancellationToken? ct = null, EConnection conn = EConnection.OnlyIfUnlimited, RequestResultCB cb = null)
        {
            // Disabled and non-local-tycoon cases answer the callback at once and queue nothing.
            if (!ENABLED) { cb?.Invoke(tag, EResult.Failure_NoDlc); return; }

            if (!World.IsLocalTycoon()) { cb?.Invoke(tag, EResult.Failure_NoTycoon); return; }

            // Queueing waits until this instance has raised load, so requests made during init are
            // held until _Init finishes.
            SafeLoader.OnLoad(this, dlcCmp =>
            {
                dlcCmp._Queue(tag, ct, conn, cb);
            });
        }
        /// <summary>
        /// Queues an empty tag, which bypasses the blank-tag check in DownloadTag.
        /// </summary>
        public void DownloadAll(CancellationToken? ct = null, EConnection conn = EConnection.OnlyIfUnlimited, RequestResultCB cb = null) { _Download(string.Empty, ct, conn, cb); }
        public void DownloadTag(string tag, CancellationToken? ct = null, EConnection conn = EConnection.OnlyIfUnlimited, RequestResultCB cb = null)
        {
            // Null or blank tags are rejected immediately with Failure_InvalidTag.
            if (string.IsNullOrWhiteSpace(tag)) { cb?.Invoke(tag, EResult.Failure_InvalidTag); return; }

            _Download(tag, ct, conn, cb);
        }

        public void EraseTag(string tag, CancellationToken? ct = null)
        {
            // Does nothing, and gives no notice, when disabled or not the local tycoon. Otherwise
            // ReleaseFiles runs after load, outside the request queue.
            if (ENABLED && World.IsLocalTycoon())
            {
                SafeLoader.OnLoad(this, dlcCmp =>
                {
                    dlcCmp.ReleaseFiles(tag);
                });
            }
        }

        //-----------------------------------------------------------------------------------------
        public override void OnPostStart()
        {
            base.OnPostStart();
            // Init runs in the background. Callers learn about its completion only through
            // SafeLoader.
            _Init().FireAndForgetTask();
        }

        public override void OnStop()
        {
            // Clears the loader before saving, so new OnLoad waiters are not served by a stopping
            // instance.
            SafeLoader.ClearInstance(this);
            _SaveSave();
            base.OnStop();
        }

        public override void OnPostUpdate()
        {
            base.OnPostUpdate();
            _HandleQueue();
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // In the editor the loader is raised at creation, before _Init runs, and OnDestroy
            // clears it again.
            if (MainLoop.IsEditor) SafeLoader.RaiseLoad(this);
        }
        protected override void OnDestroy()
        {
            if (MainLoop.IsEditor) SafeLoader.ClearInstance(this);
            base.OnDestroy();
        }

        Task<string> IDlcProvider.GetAssetUrl(string assetName, CancellationToken ct)
        {
            // Needs _session, which _Init sets before registering this component as DlcProvider.
            return _session.GetService<EngineOnline.OnlinePlatform.AssetsService>().GetAssetUrl(assetName, ct);
        }
        Task<(byte[], string)> IDlcProvider.GetAssetEtag(string assetName, System.Net.Http.Headers.EntityTagHeaderValue etag, CancellationToken ct)
        {
            _Log("ETag Requested : Asset=" + assetName + ", Tag=" + etag?.Tag);
            var t = _session.GetService<EngineOnline.OnlinePlatform.AssetsService>().GetAssetEtag(assetName, etag, null, ct);
            // Blocks until the service call finishes so the result can be logged, then returns the
            // already-completed task. A length of -1 means no bytes came back.
            t.Wait();
            _Log($"ETag Result : Length={t.Result.Item1?.Length ?? -1}, Tag={t.Result.Item2}");
            return t;
        }

        //--------
        private static void _GenerateDlcXtra(string path, string[] tags)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using (var str = File.CreateText(path))
            {
                str.Write("{\n"
                        + "\t\"dlc.tags\" : [");

                for (int i = 0, n = tags.Length; i < n; ++i)
                {
                    if (i != 0) str.Write(", ");
                    str.Write("\"" + tags[i] + "\"");
                }

                str.WriteLine("]\n"
                            + "}");
            }
        }

        /// <summary>
        /// For each building with a CarMake, it writes &lt;makeId&gt;.xtra under
        /// ../DataDLC/Videos/CarMakes with tags level&lt;UnlockLevel&gt; and videos, and creates an
        /// empty folder of the same name. A make "abc" at level 5 gives abc.xtra plus folder abc.
        /// </summary>
        private static void _GenerateDlcTags()
        {
            var dataPath = System.IO.Path.Combine(GameApplication.GetAbsolutePath(string.Empty), "..", "DataDLC");

            var vehicleMakes = Buildings.Table.Where(b => b.CarMake != null);
            foreach (var make in vehicleMakes)
            {
                var makeID = make.MakeID.Value.ToLower();
                var makePath = System.IO.Path.Combine(dataPath, "Videos", "CarMakes");
                var tags = new string[] { $"level{make.UnlockLevel}", "videos" };

                _GenerateDlcXtra(System.IO.Path.Combine(makePath, makeID + ".xtra"), tags);
                Directory.CreateDirectory(System.IO.Path.Combine(makePath, makeID));
            }
        }
    }
}
