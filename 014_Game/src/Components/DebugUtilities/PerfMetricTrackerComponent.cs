/*
 * Records performance metrics into one saved object that is persisted as JSON: scene load times,
 * loading-scope timings and one FPS sample per map. On creation, in any client mode other than
 * Online, it starts a background load of the save file and subscribes to scene-loaded events. Each
 * loaded scene adds a load-time item and starts a background save. After start, the first
 * tycoon-template load dumps the loading tracker's scopes, and other recorded maps schedule an FPS
 * sample that also sends everything once as an analytics event. Every read and write of the saved
 * object first waits on the single pending load/save task.
 */
using EngineOnline.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using static Ixtarex.Engine.World;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Game.Components.DebugUtilities
{
    [Aspect]
    [SendMsgRecursive]
    public class PerfMetricTrackerComponent : GameComponent
    {
        /// <summary>
        /// Loaded files whose Version differs from this are ignored, so the in-memory defaults stay
        /// in use.
        /// </summary>
        private const int CURRENT_VERSION = 1;
        public string SettingsFilename { get; set; } = "perf_metrics.json";

        private class MetricData
        {
            public int Amount;
            public string Type;

            /// <summary>
            /// LoadSaveFile clears this and AddItem sets it, so it marks keys written during the
            /// current session.
            /// </summary>
            public bool RecordedThisRun;
        }
        private class SavedData
        {
            public int Version = CURRENT_VERSION;
            public Dictionary<string, MetricData> Items = new Dictionary<string, MetricData>();
            public Dictionary<string, double> Params = new Dictionary<string, double>();
        }

        /// <summary>
        /// LoadSaveFile replaces this reference wholesale on a worker thread, so callers must wait
        /// through WaitForSaveLoad before touching it.
        /// </summary>
        [FastAccess] private SavedData SavedTrackers = new SavedData();

        /// <summary>
        /// Holds whichever load or save task was started last, or null once it has been awaited.
        /// </summary>
        [FastAccess] private Task LoadSavefileThreadTask = null;

        /// <summary>
        /// CurrentMap is set only by the scene-loaded handler, so this stays false until a scene
        /// has loaded.
        /// </summary>
        private bool IsRecordingFPS
        {
            get
            {
                return !string.IsNullOrEmpty(CurrentMap) && !CurrentMap.Contains("New.level");
            }
        }
        [FastAccess] private string CurrentMap = null;

        private bool IsTycoonMap
        {
            get
            {
                return !string.IsNullOrEmpty(CurrentMap) && CurrentMap == "Scenes/templates/actionphase_tycoon.level";
            }
        }

        /// <summary>
        /// Makes the loading-scope dump happen once per component instance.
        /// </summary>
        [FastAccess] private bool IsFirstLoading { get; set; } = true;
        /// <summary>
        /// Limits the analytics event to at most one send per component instance.
        /// </summary>
        [FastAccess] private bool SentToDDNA { get; set; } = false;

        public void AddParam(string name, double value)
        {
            WaitForSaveLoad();

            SavedTrackers.Params[name] = value;
        }

        public void AddItem(string name, int amount, string type)
        {
            WaitForSaveLoad();

            // Replaces any earlier entry with the same name, so only the latest value per key is
            // kept.
            SavedTrackers.Items[name] = new MetricData
            {
                Amount = amount,
                Type = type,
                RecordedThisRun = true
            };
        }

        protected void OnLoadedSceneEvent(object sender, LoadingEventArgs e)
        {
            GameApplication.sLoadingTracker.PushScope("UpdateAfterSyncReady", false);

            CurrentMap = e.Parameters.TemplateFile;

            string keyName = e.Parameters.TemplateFile;

            // For example, the first load of "a.level" stores key "a.level". A second load in the
            // same session stores "a.level_reload", and any later reloads overwrite that "_reload"
            // entry.
            if (SavedTrackers.Items.ContainsKey(keyName) && SavedTrackers.Items[keyName].RecordedThisRun)
            {
                keyName += "_reload";
            }

            AddItem(keyName, (int)e.LoadingTime.TotalMilliseconds, "loadtime");

            SaveToFileInThread();
        }

        private void OnPlaying()
        {
            if (IsTycoonMap && IsFirstLoading)
            {
                IsFirstLoading = false;

                GameApplication.sLoadingTracker.PrintScopes();
                GameApplication.sLoadingTracker.UpdateTracked();
                // Each tracked scope becomes a "loadscope" item, and the tracker is cleared
                // afterward so the scopes are not added twice.
                foreach (var item in GameApplication.sLoadingTracker.TrackedTiming)
                {
                    AddItem(item.Key, (int)item.Value, "loadscope");
                }
                GameApplication.sLoadingTracker.ClearTracked();
            }

            if (IsRecordingFPS)
            {
                Scheduler.ScheduleUpdate(5.0, _RecordFPS, World);
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            var client = EngineOnline.Engine.ClientModeExtension.GetClient(World);
            // Online clients never load the file or subscribe, so CurrentMap stays null there and
            // OnPlaying records nothing.
            bool Verbose = client.CurrentClientMode != EngineOnline.Engine.ClientComponent.ClientMode.Online;
            if (Verbose)
            {
                LoadSaveFileInThread();
                World.LoadedScene += OnLoadedSceneEvent;
            }
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            OnPlaying();
        }

        protected override void OnDestroy()
        {
            CancelUpdate(_RecordFPS);
            World.LoadedScene -= OnLoadedSceneEvent;

            base.OnDestroy();
        }

        public override void OnStop()
        {
            CancelUpdate(_RecordFPS);

            base.OnStop();
        }

        private void _RecordFPS()
        {
            // This uses the map path as the key, which is the same key as this map's load-time
            // entry, so that entry now holds the FPS value with type "fps".
            AddItem(CurrentMap, GameApplication.Instance.FrameStats.FPS, "fps");

            if (SendDDNAEvent())
            {
            }

            SaveToFileInThread();

            // Cancelling here keeps it to one sample per scheduling.
            CancelUpdate(_RecordFPS);
        }

        /// <summary>
        /// Returns true only on the first call made while a DDNA instance exists. Every item goes
        /// into the spent product with its type and amount, the received product stays empty, and
        /// each param is added directly to the event.
        /// </summary>
        private bool SendDDNAEvent()
        {
            if (!SentToDDNA && DDNA.Instance != null)
            {
                Product spent = new Product();
                foreach (var item in SavedTrackers.Items)
                {
                    spent.AddItem(item.Key, item.Value.Type, item.Value.Amount);
                }

                Product received = new Product();

                GameEvent ddnaEvent = new GameEvent("perfMetrics")
                    .AddTransaction("PERF", "perf")
                    .AddParam("productsSpent", spent)
                    .AddParam("productsReceived", received);

                foreach (var item in SavedTrackers.Params)
                {
                    ddnaEvent.AddParam(item.Key, item.Value);
                }

                DDNA.Instance?.RecordEvent(ddnaEvent);

                SentToDDNA = true;
                return true;
            }

            return false;
        }

        private void ClearAllSavedData()
        {
            SavedTrackers.Items.Clear();
            SavedTrackers.Params.Clear();

            SaveToFileInThread();
        }

        private void WaitForSaveLoad()
        {
            if (LoadSavefileThreadTask != null)
            {
                LoadSavefileThreadTask.Wait();
                LoadSavefileThreadTask = null;
            }
        }

        private void LoadSaveFileInThread()
        {
            WaitForSaveLoad();

            LoadSavefileThreadTask = Task.Run(() => LoadSaveFile());
        }

        private void SaveToFileInThread()
        {
            WaitForSaveLoad();

            LoadSavefileThreadTask = Task.Run(() => SaveToFile());
        }

        private void LoadSaveFile()
        {
            if (SaveStream.Exists(SettingsFilename))
            {
                string text = SaveStream.ReadAllText(SettingsFilename);

                try
                {
                    var loadData = JsonConvert.DeserializeObject<SavedData>(text);
                    // A null result or a mismatched version leaves the current SavedTrackers
                    // untouched.
                    if (loadData?.Version == CURRENT_VERSION)
                    {
                        SavedTrackers = loadData;
                    }
                }
                catch (Exception)
                {
                    // if we can't parse, fall back to default!
                }
            }

            // This runs whether or not a file was read, so entries from earlier sessions never
            // count as recorded this run.
            SavedTrackers.Items.ForEach(x => x.Value.RecordedThisRun = false);
        }

        private void SaveToFile()
        {
            using (SaveStream stream = SaveStream.OpenWrite(SettingsFilename))
            {
                using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(stream)))
                {
                    // The whole object is serialized, including Version, so the next load passes
                    // the version check.
                    JObject.FromObject(SavedTrackers).WriteTo(writer);
                }
            }
        }
    }
}
