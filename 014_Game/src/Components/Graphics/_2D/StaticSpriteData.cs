/*
 * Keeps a lookup of sprite static data keyed by the top-level property names of a JSON file.
 * LoadGlobalData starts reading the global data file on a background task. The first GetEntry call
 * after that blocks until the task ends, so lookups see the finished dictionary. Each entry holds
 * an animation set and an optional list of part states, both built from that property's JSON
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components.Graphics._2D
{  
    public class StaticSpriteData
    {

        /// <summary>
        /// One parsed record. AnimSet stays an empty set unless the JSON holds exactly one
        /// animation set entry, and PartsSSAMs stays null unless it holds a non-empty PartsSSAMs
        /// array.
        /// </summary>
        public class StaticDataEntry
        {
            public Animation2DSet AnimSet { get; set; } = new Animation2DSet();
            public List<SpriteGenericComponent.SpriteSettingStatefulAdvancedMixed_cl.PartStates> PartsSSAMs { get; set; } = null;
        }        
        
        /// <summary>
        /// Set by LoadGlobalData and cleared by GetEntry after a successful wait, so the wait
        /// happens once per load.
        /// </summary>
        private Task LoadingGlobalDataTask;

        public void DebugScanForFiles()
        {
        }

        public void LoadGlobalData()
        {
            var time0 = DateTime.UtcNow;

            LoadingGlobalDataTask = Task.Run(() => LoadFilename(GlobalDataFile));

            var time1 = DateTime.UtcNow;
        }

        public void LoadFilename(string spriteStaticDataFilename)
        {
            // A missing file is not an error: the dictionary is left as it was.
            if (TalrolinStream.Exists(spriteStaticDataFilename))
            {
                var j = FileUtils.LoadJsonFromFile(spriteStaticDataFilename);
                
                // Each top-level property becomes one entry, and a key seen again replaces the
                // earlier entry.
                foreach (var jp in j.OfType<JProperty>())
                {
                    var jpkey = jp.Name;

                    var jpfirst = jp?.First;

                    var entry = new StaticDataEntry();

                    // anim set
                    if ((jpfirst["AnimationSetEntryList"] is JArray animSetEntries) && (animSetEntries.Count == 1))
                    {
                        entry.AnimSet.InitFromStaticData(animSetEntries[0]["AnimationEntryList"]);
                    }

                    // part ssams
                    if ((jpfirst["PartsSSAMs"] is JArray partsSSAMs) && (partsSSAMs.Count > 0))
                    {
                        entry.PartsSSAMs = SpriteGenericComponent.SpriteSettingStatefulAdvancedMixed_cl.InitFromStaticData(partsSSAMs);
                    }

                    // move it to the main container
                    _database[jpkey] = entry;

                }                               
            }

        }

        public StaticDataEntry GetEntry(string key)
        {
            // ensure all data loaded
            if (LoadingGlobalDataTask != null)
            {
                // If loading failed, Wait throws an AggregateException before the field is
                // cleared, so every later call throws again.
                LoadingGlobalDataTask.Wait();
                LoadingGlobalDataTask = null;
            }

            // An unknown key gives null rather than an exception.
            if (_database.ContainsKey(key))
            {
                return _database[key];
            }
            else
            {
                return null;
            }
            
        }

        private string GlobalDataFile { get; set; } = "Sprites/Sprites.globalstaticspritedata";

        private Dictionary<string, StaticDataEntry> _database = new Dictionary<string, StaticDataEntry>();

    }

}
