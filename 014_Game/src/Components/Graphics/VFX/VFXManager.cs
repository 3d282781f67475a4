/*
 * Keeps a pool of visual-effect instances for each source file, so repeated effects reuse idle
 * instances instead of reading the file again. Instances enter the pool in several ways: through
 * LoadVfx, LoadVfxAsync or the per-level preload list that OnLoadingLevel fills, through the spawn
 * methods, and through the Update methods when they are asked to register an unknown object. Each
 * file path holds a list of entries that move between Loading, Ready and Assigned, and a per-file
 * cap limits how many it may hold. When an animator raises "clipEnd", or when UnSpawn is called,
 * the instance is destroyed, stopped or returned to the pool according to its entry's destroy
 * option. _checkParentVfx maps animator objects that are not the effect root back to their file,
 * so a lookup by such an object reaches the root's entry. Most methods treat an object without
 * children as not being an effect and do nothing with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Util;
using Game.Data;
using Game.Extensions;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using Ixtarex.Templates;

namespace Game.Components.Graphics.VFX
{
    [Component("Graphics/VFXManager", false)]
    [KeepInHeadlessMode(false)]
    public class VFXManager : Component, IFastAccess
    {
        /// <summary>
        /// The pool, keyed by effect file path. A key holds one entry per instance, whatever its
        /// state. The number of entries under a key is what the per-file cap is compared against.
        /// </summary>
        MultiMap<string, Vfx> _loadedVfx = new MultiMap<string, Vfx>();
        
        /// <summary>
        /// The cap for any file path that has no entry in _vFXLimit. LoadAllVfxToPreload asks for 4
        /// instances per file by default, so with this default of 8 all 4 are created.
        /// </summary>
        public int DefaultLimitForVfxFile { get; set; } = 8;
        /// <summary>
        /// Per-file caps, usually set from templates. They are read only when _vFXLimit is rebuilt
        /// in OnCreate, OnStart or on level load, so edits made later take effect only at that
        /// point.
        /// </summary>
        public List<VFXLimit> VFXLimitList { get; set; } = new List<VFXLimit>();
        /// <summary>
        /// Built from VFXLimitList and keyed by the path's GetHashCode rather than by the path
        /// string. ToDictionary throws if two list items produce the same key.
        /// </summary>
        Dictionary<int, int> _vFXLimit = new Dictionary<int, int>();

        /// <summary>
        /// File paths to preload when a level loads. For racing levels this list is replaced by the
        /// chapter's VFX table whenever the track resolves to a race list.
        /// </summary>
        public List<string> VFxToPreloadOnLevelLoaded
        {
            get;
            set;
        } = new List<string>();

        /// <summary>
        /// Maps an animator's object that is not the effect root to the file path it came from. It
        /// stays null until OnStart, and every Add goes through ?., so registrations made before
        /// OnStart are skipped. Hashtable.Add throws if the key is already present.
        /// </summary>
        Hashtable _checkParentVfx = null;

        /// <summary>
        /// Has a single slot, so only one LoadVfxAsync caller at a time runs the cap check and the
        /// placeholder insert.
        /// </summary>
        private SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1); 

        #region VFXLimit class
        /// <summary>
        /// A path-and-cap pair. Templates can fill it through the parameterless constructor and the
        /// property setters.
        /// </summary>
        [FastAccess()]
        public class VFXLimit
        {
            public string VfxPath { get; set; } = string.Empty;
            public int Limit { get; set; } = 0;
            
            public VFXLimit()
            {

            }

            public VFXLimit(string vfxPath, int limit)
            {
                this.VfxPath = vfxPath;
                this.Limit = limit;
            }
        }
        #endregion

        #region Vfx class
        /// <summary>
        /// One pool entry: the instance, its lifecycle state, and what happens when its non-looping
        /// clip ends or when it is unspawned.
        /// </summary>
        public class Vfx
        {
            public GameObject vfxGo;
            public vfxState state;
            public vfxDestroyOption destroyOption;

            public Vfx(GameObject VfxGo, vfxState State, vfxDestroyOption DestroyOption = vfxDestroyOption.DestroyAtTheEnd)
            {
                vfxGo = VfxGo;
                state = State;
                destroyOption = DestroyOption;
            }

            /// <summary>
            /// In the clipEnd handler, DestroyAtTheEnd destroys and unregisters the instance,
            /// SetToReadyForReUse stops it and returns it to the pool, and StopAtTheEnd only stops
            /// it where it is. Nothing means the spawn methods attach no handler. UnSpawn destroys
            /// the instance for StopAtTheEnd and for Nothing alike.
            /// </summary>
            public enum vfxDestroyOption
            {
                DestroyAtTheEnd = 0,
                SetToReadyForReUse = 1,
                StopAtTheEnd = 2,
                Nothing = 3,
            }

            /// <summary>
            /// Loading marks a placeholder that LoadVfxAsync inserts before its object exists.
            /// Ready marks an idle, disabled instance that a spawn may take. Assigned marks an
            /// instance handed out by a spawn or registered by an Update method.
            /// </summary>
            public enum vfxState
            {
                Loading = 0,
                Ready = 1,
                Assigned = 2,
            }
        }
        #endregion
        
        /// <summary>
        /// Selector used when OnCreate and OnLoadingLevel build _vFXLimit. OnStart reads v.Limit
        /// directly, which gives the same values.
        /// </summary>
        System.Func<VFXLimit, int> LimitFunc = v => v.Limit;

        protected override void OnCreate()
        {
            // Builds the cap table from the serialized list, then subscribes to scene loading.
            // OnDestroy removes the same handler.
            _vFXLimit = VFXLimitList.ToDictionary(v => v.VfxPath.GetHashCode(), v => LimitFunc(v));
            World.LoadingScene += OnLoadingLevel;
        }

        protected override void OnDestroy()
        {
            World.LoadingScene -= OnLoadingLevel;
        }

        private void OnLoadingLevel(object sender, Ixtarex.Engine.World.LoadingEventArgs e)
        {
            // Decides the level type from the template file's directory name. Any directory
            // containing "Speed_Control" counts as racing and selects the racing preset template.
            bool isRacing = System.IO.Path.GetDirectoryName(e.Parameters.TemplateFile).Contains("Speed_Control");

            string path = isRacing ? "/Templates/VfxManager/racing.tx" : "/Templates/VfxManager/tycoon.tx";

            if (TemplateReader.FileExists(path))
            {
                // load preset values from template           
                TObject levelTemplate = TemplateManager.Default.LoadFileTemplate(path);
                // ApplyTo writes the preset's values onto this component's properties. This is why
                // the cap dictionary is rebuilt right after it, from whatever VFXLimitList now
                // holds.
                levelTemplate.ApplyTo(this);
            }           
            
            _vFXLimit = VFXLimitList.ToDictionary(v => v.VfxPath.GetHashCode(), v => LimitFunc(v));

            // Racing preload resolves through three tables. The level file gives a track ID, the
            // track ID gives the first race list (in dictionary order) that contains a race on
            // that track, and the race list gives its chapter, whose VFX table becomes the preload
            // list. With RC_Cheat_NoVfx set, the list left by the template is preloaded unchanged.
            if (isRacing && !RaceManager.RC_Cheat_NoVfx)
            {
                string trackID = Tracks.Table?.FirstOrDefault(t => t.LevelPath == e.Parameters.TemplateFile)?.TrackID;

                if (!string.IsNullOrEmpty(trackID))
                {
                    string raceListID = null;

                    // The found flag breaks out of the inner loop and then out of the outer one,
                    // so the first matching race list is kept.
                    bool found = false;
                    foreach(var item in RaceListsDict.Table)
                    {
                        foreach (Race race in item.Value)
                        {
                            if (race.TrackID.Value == trackID)
                            {
                                found = true;
                                break;
                            }
                        }
                        
                        if (found)
                        {
                            raceListID = item.Key;
                            break;
                        }
                    }
                    
                    if (raceListID != null)
                    {
                        // The list is cleared only once a race list is found. If no chapter
                        // references that race list, the list stays empty and nothing is
                        // preloaded.
                        VFxToPreloadOnLevelLoaded.Clear();

                        RaceChapter chapter = RaceChapters.Table.FirstOrDefault((rc) => rc.RaceListID == raceListID);

                        if (chapter != null)
                        {
                            foreach (Data.VFXElement vfxElement in chapter.VFXTableRef)
                            {
                                // Empty paths in the chapter table are skipped.
                                if (!string.IsNullOrEmpty(vfxElement.VFXPath))
                                {
                                    VFxToPreloadOnLevelLoaded.Add(vfxElement.VFXPath);
                                }
                            }
                        }
                    }
                }
            }

            // Preloading runs after all changes to the list, for racing and non-racing levels
            // alike.
            LoadAllVfxToPreload();
        }

        /// <summary>
        /// Calls LoadVfx preloadQuantity times for each listed path, and each call stops at the
        /// file's cap. With a cap of 2 and the default of 4, only 2 Ready instances exist for that
        /// file. Entries already present also count toward the cap.
        /// </summary>
        public void LoadAllVfxToPreload(int preloadQuantity = 4)
        {
            foreach (string vfxToPreloadOnLevelLoaded in VFxToPreloadOnLevelLoaded)
            {
                for (int i = 0; i < preloadQuantity; ++i)
                {
                    LoadVfx(vfxToPreloadOnLevelLoaded);
                }
            }
        }

        /// <summary>
        /// Creates a fresh child-to-file map, so effects registered before this point have no child
        /// mapping. The caps are rebuilt only when the dictionary size differs from the list size.
        /// If the list was edited without changing its size, the old dictionary is kept.
        /// </summary>
        public override void OnStart()
        {
            _checkParentVfx = new Hashtable();
            
            if (_vFXLimit.Count != VFXLimitList.Count)
            {
                _vFXLimit = VFXLimitList.ToDictionary(v => v.VfxPath.GetHashCode(), v => v.Limit);
            }
        }

        /// <summary>
        /// Destroys the pooled instances before the base stop runs.
        /// </summary>
        public override void OnStop()
        {
            ClearAllVFXs();
            
            base.OnStop();
        }
        
        //get the first idle particle system in the _loadedVfx list
        private Vfx getVfx(string VfxFile, Vfx.vfxState vfxState = Vfx.vfxState.Ready)
        {
            // Returns the first entry under the file that is in the requested state (Ready by
            // default). Returns null for a null path, or when the key gives no list.
            if (VfxFile != null)
            {
                var vfxList = _loadedVfx[VfxFile];
            
                return vfxList?.FirstOrDefault((v) => v.state == vfxState);
            }

            return null;
        }        
        
        /// <summary>
        /// Looks up the pool entry for a spawned object. An embedded-animator child registered in
        /// _checkParentVfx resolves through its file key to the entry whose object is its parent.
        /// Any other object is matched by reference under its own file path.
        /// </summary>
        private Vfx getVfx(GameObject vfxGo)
        {
            // getVfxFilePath must resolve a name first. An object without children, or without
            // either a source name or a node name, yields null even if it is in the pool. A child
            // found in _checkParentVfx matches the entry whose object is vfxGo.Parent.
            string filePath = string.Empty;
            
            if (getVfxFilePath(ref vfxGo, out filePath))
            {
                if (_checkParentVfx != null && _checkParentVfx.ContainsKey(vfxGo))
                {
                    List<Vfx> vfxList = _loadedVfx[_checkParentVfx[vfxGo].ToString()];
            
                    if (vfxList != null)
                    {
                        Vfx vfxObj = vfxList.FirstOrDefault((v) => v.vfxGo == vfxGo.Parent);

                        if (vfxObj != null)
                        {
                            return vfxObj;
                        }
                    }
                }
                else
                {
                    //get as parent
                    var vfxList = _loadedVfx[filePath];
            
                    if (vfxList != null)
                    {
                        Vfx vfxObj = vfxList.FirstOrDefault((v) => v.vfxGo == vfxGo);

                        if (vfxObj != null)
                        {
                            return vfxObj;
                        } 
                    } 
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Prefers the template's source name and falls back to NodeNameId for an object that is
        /// not destroyed; both branches require children. The empty string stands for "no name" and
        /// makes the method return false. vfxGo is passed by ref but is not reassigned.
        /// </summary>
        private bool getVfxFilePath(ref GameObject vfxGo, out string fileName)
        {
            fileName = vfxGo != null && vfxGo.Children.Any() && vfxGo.Template?.SourceName != null
                ? vfxGo.Template.SourceName
                : vfxGo != null && vfxGo.Children.Any() && vfxGo.Destroyed == false && !String.IsNullOrEmpty(vfxGo.NodeNameId)
                    ? vfxGo.NodeNameId
                    : String.Empty;
            
            return fileName != String.Empty;
        }

        /// <summary>
        /// Chooses the list through _checkParentVfx when vfxGo is a mapped child, and by VfxFile
        /// otherwise. It then removes the first entry whose object is vfxGo itself. Nothing is
        /// destroyed here, and a missing entry is ignored.
        /// </summary>
        private void removeVfx(string VfxFile, GameObject vfxGo)
        {
            List<Vfx> vfxList;

            if (_checkParentVfx != null && _checkParentVfx.ContainsKey(vfxGo))
            {
                vfxList = _loadedVfx[_checkParentVfx[vfxGo].ToString()];
            }
            else
            {
                vfxList = _loadedVfx[VfxFile];
            }

            if (vfxList != null)
            {
                Vfx vfxObj = vfxList.FirstOrDefault((v) => v.vfxGo == vfxGo);

                if (vfxObj != null)
                {
                    vfxList.Remove(vfxObj);
                } 
            }
        }
        
        /// <summary>
        /// Destroys every instance that has children, empties each list, then drops all keys. The
        /// key set is not changed inside the loop; keys are dropped only after it ends.
        /// </summary>
        public void ClearAllVFXs()
        {
            foreach (var item in _loadedVfx.Keys)
            {
                int i = 0;
                while ( i < _loadedVfx[item].Count)
                {
                    if (_loadedVfx[item][i].vfxGo != null && _loadedVfx[item][i].vfxGo.Children.Any())
                    {
                        _loadedVfx[item][i].vfxGo.Destroy();
                    }

                    i++;
                }
               
                _loadedVfx[item].Clear();
            }
            
            _loadedVfx.Clear();
        }

        #region Debug
        /// <summary>
        /// Debug entry points. They return early when there is no application or world, and
        /// otherwise forward to the world's manager if it has one.
        /// </summary>
        [Debug("Gameplay")]
        public static void DBG_CheckVfxsUnrooted()
        {
            GameApplication ga = GameApplication.Instance;
            if (ga == null) return;
            World world = ga.World;
            if (world == null) return;
            world.GetVfxMgr()?.CheckVfxsUnrooted();
        }
        
        [Debug("Gameplay")]
        public static void DBG_RemoveAllVfxs()
        {
            GameApplication ga = GameApplication.Instance;
            if (ga == null) return;
            World world = ga.World;
            if (world == null) return;
            world.GetVfxMgr()?.ClearAllVFXs();
        }
        #endregion
        
        //this method allows us to Check few VFXs and null(remove from array) the idle ones.
        public void CheckVfxsUnrooted()
        {
            // Sweeps each file key in turn. The per-file pass removes only list entries, never
            // keys, so the key set stays the same during this loop.
            foreach (var key in _loadedVfx.Keys)
            {
                CheckVfxsUnrooted(key);
            }
        }
        
        /// <summary>
        /// Drops entries whose object is null or has no parent. For each one, the clipEnd handler
        /// is detached, an object with children is destroyed, and the entry is removed. A Loading
        /// placeholder, whose object is still null, also counts as unrooted and is dropped. Pooled
        /// instances sit under World.Root (see LoadVfx and PutVfxToBeReused), so they are kept.
        /// </summary>
        public void CheckVfxsUnrooted(string specificFile)
        {
            if (_loadedVfx.ContainsKey(specificFile))
            {
                int i = 0;
                while (i < _loadedVfx[specificFile].Count)
                {
                    if (IsUnrooted(ref _loadedVfx[specificFile][i].vfxGo))
                    {
                        if (_loadedVfx[specificFile][i].vfxGo != null && _loadedVfx[specificFile][i].vfxGo.Children.Any())
                        {
                            var embeddedAnimator = _loadedVfx[specificFile][i].vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();

                            if (embeddedAnimator != null)
                            {
                                embeddedAnimator.EventHandlers -= EmbeddedAnimator_EventHandlers;
                            }
                            
                            _loadedVfx[specificFile][i].vfxGo.Destroy();
                        }

                        // After RemoveAt, the next entry shifts into slot i, and the decrement
                        // cancels the increment below so that entry gets checked. Example: with
                        // [A, B, C] and B unrooted, i=1 removes B, C moves to slot 1, and i goes
                        // to 0 and then back to 1.
                        _loadedVfx[specificFile].RemoveAt(i);
                        i--;
                    }

                    i++;
                }
            }
        }

        public int GetLimitForVfxFile(string path)
        {
            // Looks up the cap by the path's hash code. Example: with VFXLimitList holding
            // ("3d/VFX/util/fx_gizmo_ref_00.bdae", 2), that path gets 2, and any other path gets
            // DefaultLimitForVfxFile, which is 8 unless a template changed it.
            return _vFXLimit != null && _vFXLimit.ContainsKey(path.GetHashCode()) ? _vFXLimit[path.GetHashCode()] : DefaultLimitForVfxFile;
        }

        /// <summary>
        /// Acts only on "clipEnd" from a sender that has children and whose own animator is not
        /// looping, so looping effects keep running until they are unspawned. The entry is found
        /// through getVfx, which maps a child animator object back to its root's entry.
        /// DestroyAtTheEnd removes the entry's root object, while the stop and reuse branches
        /// receive the sender; PutVfxToBeReused climbs from a mapped child to its parent. Nothing
        /// falls through without any action.
        /// </summary>
        private void EmbeddedAnimator_EventHandlers(object sender,
            AnimatorEventArgs e)
        {
            GameObject go = sender as GameObject;

            if (go != null && go.Children.Any() &&  e.Name == "clipEnd")
            {
                Vfx vfxObj = getVfx(go);

                if (vfxObj != null && !go.GetComponent<EmbeddedAnimatorComponent>().Loop)
                {
                    if (vfxObj.destroyOption == Vfx.vfxDestroyOption.DestroyAtTheEnd)
                    {
                        RemoveVfx(ref vfxObj.vfxGo);
                    }
                    else if (vfxObj.destroyOption == Vfx.vfxDestroyOption.StopAtTheEnd)
                    {
                        StopVfx(ref go);
                    }
                    else if (vfxObj.destroyOption == Vfx.vfxDestroyOption.SetToReadyForReUse)
                    {
                        PutVfxToBeReused(ref go);
                    }
                }
            }
        }

        /// <summary>
        /// A pure test with no side effects. The sweep that calls it does its own cleanup.
        /// </summary>
        private bool IsUnrooted(ref GameObject vfxGo)
        {
            return vfxGo == null || vfxGo.Parent == null;
        }

        /// <summary>
        /// Besides testing, this unregisters a parentless object. It detaches the clipEnd handler,
        /// removes the pool entry when a file name resolves, and sets the caller's reference to
        /// null, which tells the caller the object was dropped. The object itself is not destroyed.
        /// For null input it returns true and changes nothing.
        /// </summary>
        private bool checkIfVfxIsUnrooted(ref GameObject vfxGo)
        {
            if (vfxGo == null)
            {
                return true;
            }

            if (vfxGo.Parent == null)
            {
                //vfx type detach done by calling Stop or pause or set to resuable
                var embeddedAnimator = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();

                if (embeddedAnimator != null)
                {
                    embeddedAnimator.EventHandlers -= EmbeddedAnimator_EventHandlers;
                }
                
                string filePath = string.Empty;
                if (getVfxFilePath(ref vfxGo, out filePath))
                {
                    removeVfx(filePath, vfxGo);
                }
                
                vfxGo = null;
                return true;
            }

            return false;
        }
        #region TestGizmoVFX
        /// <summary>
        /// Debug verbs. Each searches recursively from the root for an object named
        /// Right_Front_Wheel_CTRL, then spawns or preloads a test effect file, spawning with
        /// DestroyAtTheEnd and a fixed scale.
        /// </summary>
        [Verb]
        public void TestGizmo()
        {
            GameObject goHit = World.Root.GetChildByName("Right_Front_Wheel_CTRL", true);
            SpawnVFXOnObject(goHit, "3d/VFX/util/fx_gizmo_ref_00.bdae","", 0.01f, true,true, new Vector3(),null, Vfx.vfxDestroyOption.DestroyAtTheEnd);
        }
        
        [Verb]
        public void TestLoadGizmo()
        {
            GameObject goHit = World.Root.GetChildByName("Right_Front_Wheel_CTRL", true);
            LoadVfx("3d/VFX/util/fx_gizmo_ref_00.bdae","");
        }

        [Verb]
        public void TestVfx()
        {
            GameObject goHit = World.Root.GetChildByName("Right_Front_Wheel_CTRL", true);
            SpawnVFXOnObject(goHit, "3d/VFX/environment/fx_snow_falling_medium_00.bdae","", 2.01f, true,true, new Vector3(),null, Vfx.vfxDestroyOption.DestroyAtTheEnd);
        }
        #endregion
        
        /* Debug Capabilities  */
        public string RenderVFXOSDValue()
        {
            // Builds an on-screen debug string. Each key is followed by one line per entry that
            // has children, showing: state (s), whether the object is null (n), Active (a),
            // Enabled (e), whether the parent is null (pn), the parent's name (p), the root's
            // animator TimeMS, and the object's flags. The cap dictionary is placed before all of
            // this.
            string vfxSpawn = "";
            foreach (string key in _loadedVfx.Keys)
            {
                vfxSpawn += key;
                foreach (Vfx vfx in _loadedVfx[key])
                {
                    if (vfx.vfxGo != null && vfx.vfxGo.Children.Any())
                    {
                        vfxSpawn += string.Format("s {0} n {1} a {2} e {3} pn {4} p {5} | {6} | {7} |  \n" ,
                            vfx.state,
                            vfx.vfxGo == null, 
                            vfx.vfxGo?.Active,
                            vfx.vfxGo?.Enabled, 
                            vfx.vfxGo?.Parent == null,
                            vfx.vfxGo?.Parent?.Name,
                            vfx.vfxGo?.GetComponent<EmbeddedAnimatorComponent>()?.TimeMS,
                            vfx.vfxGo?.Flags.ToString());
                    }
                }
            }

            string debugMessage = "Limit array : " + _vFXLimit.ToStyledString() + " \n vfx Spawn " + vfxSpawn;
            
            return debugMessage;
        }

        
        
        
        //Load the File to spawn the VFX
        #region Load VFXs
        [Scriptable]
        public async Task LoadVfxAsync(string VfxFile, string VfxClipName = "", CreateOptions options = CreateOptions.CreateDefaultTransform)
        {
            // The semaphore serialises the limit check and the placeholder insert, so two callers
            // cannot both pass the check before either adds.
            await _semaphoreSlim.WaitAsync();
            // Both exits release the semaphore before the file load starts. Only the check and the
            // insert are held under it, so the loads themselves can run concurrently across
            // callers.
            if (_loadedVfx.CountKey(VfxFile) >= GetLimitForVfxFile(VfxFile))
            {
                _semaphoreSlim.Release();
                return;
            }
            
            // The Loading placeholder, whose object is null, counts toward the cap at once. A
            // second caller therefore sees the slot as taken while this load is still in flight.
            _loadedVfx.Add(VfxFile, new Vfx(null, Vfx.vfxState.Loading, Vfx.vfxDestroyOption.DestroyAtTheEnd)); 
            _semaphoreSlim.Release();

            // Loads under the root with DontDestroy and the world's cancellation token. If
            // cancellation throws below, the placeholder stays in Loading, and a later
            // CheckVfxsUnrooted sweep drops such null-object entries.
            GameObject vfxGo = await World.Root.AddGameObjectFromFileAsync(VfxFile,null,null,null,CreateOptions.DontDestroy,World.CancellationToken);
            World.CancellationToken.ThrowIfCancellationRequested();
            
            GameObject embeddedGo = vfxGo?.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault()?.GameObject;
            
            // Child animator objects are mapped to the file before the entry is filled. This lets
            // getVfx and removeVfx route them once the entry holds the root.
            if (embeddedGo != null && !embeddedGo.Equals(vfxGo))
            {
                _checkParentVfx?.Add(embeddedGo, VfxFile);
            }
            if (vfxGo != null && vfxGo.Children.Any())
            {      
                // Fills the first Loading entry for the file. With concurrent loads this may be
                // another caller's placeholder, but each successful completion fills exactly one.
                // If the loaded object is null or has no children, no placeholder is filled.
                Vfx vfx = getVfx(VfxFile, Vfx.vfxState.Loading);
                if (vfx != null)
                {
                    vfx.vfxGo = vfxGo;
                    vfx.state = Vfx.vfxState.Ready;

                    var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                    if (embeddedAnimators != null)
                    {
                        foreach (var embeddedAnimator in embeddedAnimators)
                        {
                            if (VfxClipName != String.Empty)
                            {
                                embeddedAnimator.CurrentClipName = VfxClipName;
                            }
                            
                            // Freezes every animator at time 0, on the given clip if one was
                            // passed, and FakeUpdate(0) applies that pose. The object is then
                            // disabled until a spawn enables it. The entry keeps DestroyAtTheEnd
                            // until a spawn sets its own option.
                            embeddedAnimator.TimeScale = 0;
                            embeddedAnimator.Time = 0;
                            embeddedAnimator.FakeUpdate(0);
                        }
                    }
                    
                    vfxGo.Enabled = false;
                }
            }
         }
        
        /// <summary>
        /// Synchronous preload. It skips null paths and files already at their cap, and does
        /// nothing if the root is null. It creates the instance under World.Root, freezes only its
        /// first animator at time 0, disables it and excludes it from saving. It then registers it
        /// as Ready with SetToReadyForReUse. No clipEnd handler is attached here.
        /// </summary>
        [Scriptable]
        public void LoadVfx(string VfxFile, string VfxClipName = "", CreateOptions options = CreateOptions.CreateDefaultTransform)
        {
            if (VfxFile == null)
                return;
            
            if (_loadedVfx.CountKey(VfxFile) >= GetLimitForVfxFile(VfxFile))
                return;
            
            GameObject vfxGo = null;

            vfxGo = World.Root?.AddGameObjectFromFile(VfxFile,null,null,null, options);
            
            if (vfxGo != null && vfxGo.Children.Any())
            {                
                EmbeddedAnimatorComponent animator = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();

                if (animator != null)
                {
                    if (VfxClipName != String.Empty)
                    {
                        animator.CurrentClipName = VfxClipName;
                    }
                            
                    animator.TimeScale = 0;
                    animator.Time = 0;
                    animator.FakeUpdate(0);
                }
                
                vfxGo.Enabled = false;
                vfxGo.CanSave = false;
                
                //If some VFX are EmbeddedAnimator are relative (they don't have the same root), so we have the add them too in the checkParentVfx dictionnary.
                GameObject embeddedGo = animator?.GameObject;
                if (embeddedGo != null && !embeddedGo.Equals(vfxGo))
                {
                    _checkParentVfx?.Add(embeddedGo, VfxFile);
                }
                
                _loadedVfx.Add(VfxFile, new Vfx(vfxGo, Vfx.vfxState.Ready, Vfx.vfxDestroyOption.SetToReadyForReUse)); 
            }
        }
        #endregion

        #region SpawnVFX
        //Spawn VFX on a specificGameObject in specific position     
        [Scriptable()]
        public GameObject SpawnVFXOnObject(GameObject attachedGameObject, string VfxFile, string ClipName = "", float scale = 1, bool autoStart = true, bool loop = true, Vector3 offset = default, Quaternion? rotation = null, Vfx.vfxDestroyOption destroyOption = Vfx.vfxDestroyOption.DestroyAtTheEnd, CreateOptions options = CreateOptions.CreateDefaultTransform)
        {
            // Returns null for a null path, or for a target that fails IsValidGameplayObject. A
            // Ready pooled instance is taken first. Only when none is available is the cap checked
            // and a new instance created, so reusing an instance never fails on the cap.
            if (VfxFile == null || GameObjectExt.IsValidGameplayObject(attachedGameObject) == false)
                return null;

            GameObject vfxGo = null;
            bool vfxFromCache = false;

            Vfx vfx = getVfx(VfxFile);

            // Reuse path: the entry becomes Assigned with the caller's destroy option. The
            // instance moves under the target, with the given rotation or default(Quaternion).
            if (vfx != null && vfx.vfxGo != null && vfx.vfxGo.Children.Any() )
            {
                vfxFromCache = true;
                
                vfxGo = vfx.vfxGo;
                vfx.state = Vfx.vfxState.Assigned;
                vfx.destroyOption = destroyOption;
                vfxGo.Parent = attachedGameObject;
                vfxGo.LocalRotation = rotation ?? default;
                vfxGo.CanSave = false;
            }
            else
            {
                // The cap counts every entry for the file, including Assigned and Loading ones.
                // With a cap of 8 and 8 instances in use, the call returns null.
                if (_loadedVfx.CountKey(VfxFile) >= GetLimitForVfxFile(VfxFile))
                    return null;

                // The new instance is created directly as a child of the target. If the result has
                // no children, nothing is registered and the object, if any, is returned
                // untouched.
                vfxGo = attachedGameObject?.AddGameObjectFromFile(VfxFile,null,null,rotation ?? default, options);

                if (vfxGo != null && vfxGo.Children.Any())
                {
                    vfx = new Vfx(vfxGo, Vfx.vfxState.Assigned, destroyOption);

                    //If some VFX are EmbeddedAnimator are relative (they don't have the same root), so we have the add them too in the checkParentVfx dictionnary.
                    GameObject embeddedGo = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault()?.GameObject;
                    if (embeddedGo != null && !embeddedGo.Equals(vfxGo))
                    {
                        _checkParentVfx?.Add(embeddedGo, VfxFile);
                    }

                    _loadedVfx.Add(VfxFile, vfx);
                }
            }
            
            if (vfxGo != null && vfxGo.Children.Any())
            {
                // Setup shared by both paths. Scale is uniform, so 0.01 gives (0.01, 0.01, 0.01),
                // and the offset becomes the local position. Every animator restarts at time 0 on
                // the requested clip, with the given loop flag, and runs only when autoStart is
                // set.
                vfxGo.LocalScale = new Vector3(scale, scale, scale);
                vfxGo.LocalPosition = offset;
                
                var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                if (embeddedAnimators?.Any() == true)
                {
                    foreach (var embeddedAnimator in embeddedAnimators)
                    {
                        if (ClipName != String.Empty && embeddedAnimator.CurrentClipName != ClipName)
                        {
                            embeddedAnimator.CurrentClipName = ClipName;
                        }
                            
                        embeddedAnimator.TimeScale = autoStart ? 1 : 0;
                        embeddedAnimator.Time = 0;
                        embeddedAnimator.FakeUpdate(0);
                        embeddedAnimator.Loop = loop;
                    }
                    
                    // Only a newly created instance gets the clipEnd handler, on its first
                    // animator. A cached instance keeps whatever subscription it already had, and
                    // Nothing skips subscribing.
                    if (!vfxFromCache)
                    {
                        if (destroyOption != Vfx.vfxDestroyOption.Nothing)
                        {
                            // Hook to something stupid but that only triggers when the EmbeddedAnimatorComponent is done playing (always happens on this type of anim anyway)
                            embeddedAnimators.FirstOrDefault()!.EventHandlers += EmbeddedAnimator_EventHandlers;
                        }
                    }
                }

                // Enabled follows autoStart. With autoStart false, the instance is left frozen and
                // hidden, and PlayVfx can start it later.
                vfxGo.Enabled = autoStart;
                vfxGo.Untemplated = false;
                vfxGo.CanSave = false;
            }
            
            return vfxGo;
        }

        //Spawn VFX on a specific position and rotation
        [Scriptable]
        public GameObject SpawnVFXAtPosition(Vector3 position, string VfxFile, string ClipName = "",float scale = 1, bool autoStart = true, bool loop = true, Quaternion? rotation = null, Vfx.vfxDestroyOption destroyOption = Vfx.vfxDestroyOption.DestroyAtTheEnd, CreateOptions options = CreateOptions.CreateDefaultTransform)
        {
            // Same flow as SpawnVFXOnObject, but placed by world position. A reused instance keeps
            // its current parent, and keeps its previous rotation when none is given. A new
            // instance is created under World.Root. The only input check is for a null path.
            if (VfxFile == null)
                return null;
            
            GameObject vfxGo = null;

            Vfx vfx = getVfx(VfxFile);

            bool vfxFromCache = false;
            
            if (vfx != null && vfx.vfxGo != null && vfx.vfxGo.Children.Any())
            {
                vfxFromCache = true;

                vfxGo = vfx.vfxGo;
                vfx.state = Vfx.vfxState.Assigned;
                vfx.destroyOption = destroyOption;
                vfxGo.LocalRotation = rotation.HasValue ? rotation.Value : vfxGo.LocalRotation;
                // This Enabled value is overridden by Enabled = autoStart further down.
                vfxGo.Enabled = true;
                vfxGo.CanSave = false;
            }
            else
            {
                if (_loadedVfx.CountKey(VfxFile) >= GetLimitForVfxFile(VfxFile))
                    return null;

                vfxGo = World.Root?.AddGameObjectFromFile(VfxFile,null,null,rotation, options);

                if (vfxGo != null && vfxGo.Children.Any())
                {
                    vfx = new Vfx(vfxGo, Vfx.vfxState.Assigned, destroyOption);
                    
                    GameObject embeddedGo = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault()?.GameObject;
                    if (embeddedGo != null && !embeddedGo.Equals(vfxGo))
                    {
                        _checkParentVfx?.Add(embeddedGo, VfxFile);
                    }

                    _loadedVfx.Add(VfxFile, vfx);
                }
            }

            if (vfxGo != null && vfxGo.Children.Any())
            {                             
                // The world position is set rather than the local one, so the result does not
                // depend on the reused instance's parent.
                vfxGo.WorldPosition = position;
                vfxGo.LocalScale = new Vector3(scale, scale, scale);

                var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                if (embeddedAnimators?.Any() == true)
                {
                    foreach (var embeddedAnimator in embeddedAnimators)
                    {
                        if (ClipName != String.Empty && embeddedAnimator.CurrentClipName != ClipName)
                        {
                            embeddedAnimator.CurrentClipName = ClipName;
                        }
                        embeddedAnimator.TimeScale = autoStart ? 1 : 0;
                        embeddedAnimator.Time = 0;
                        embeddedAnimator.FakeUpdate(0);
                        embeddedAnimator.Loop = loop;
                    }
                    
                    // As in SpawnVFXOnObject, only new instances get the clipEnd handler, and
                    // Nothing skips it.
                    if (!vfxFromCache)
                    {
                        if (destroyOption != Vfx.vfxDestroyOption.Nothing)
                        {
                            // Hook to something stupid but that only triggers when the EmbeddedAnimatorComponent is done playing (always happens on this type of anim anyway)
                            embeddedAnimators.FirstOrDefault()!.EventHandlers += EmbeddedAnimator_EventHandlers;
                        }
                    }
                }

                vfxGo.Enabled = autoStart;
                vfxGo.Untemplated = false;
                vfxGo.CanSave = false;
            }
 
            return vfxGo;
        }
        
        //Update a particle system (birthRate and lifeTime)
        [Scriptable]
        public void UpdateParticleSystem(GameObject vfxGo, string nameParticleSystem, float? birthRate = null, float? lifeTime = null, bool? enable = null, bool addItToVFXManager = false)
        {
            // Acts only on objects with children. An unknown object is registered only when
            // addItToVFXManager is set: it gets an Assigned entry with SetToReadyForReUse, the
            // clipEnd handler and a child mapping. The entry is stored only when a file name
            // resolves; otherwise it lives only for this call, and the updates still apply.
            if (vfxGo != null && vfxGo.Children.Any())//is a vfx or is vfx manager know this vfx
            {
                Vfx vfx = getVfx(vfxGo);
                if (vfx == null && addItToVFXManager)
                {
                    vfx = new Vfx(vfxGo, Vfx.vfxState.Assigned, Vfx.vfxDestroyOption.SetToReadyForReUse);
                    
                    string fileName = string.Empty;
                    if (getVfxFilePath(ref vfxGo, out fileName))
                    {
                        EmbeddedAnimatorComponent animator =
                            vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();
                        
                        if (animator != null)
                        {
                            animator.EventHandlers += EmbeddedAnimator_EventHandlers;
                            
                            GameObject embeddedGo = animator.GameObject;
                            if (embeddedGo != null && !embeddedGo.Equals(vfxGo))
                            {
                                _checkParentVfx?.Add(embeddedGo, fileName);
                            }
                        }
                        
                        _loadedVfx.Add(fileName, vfx); 
                    }
                    
                    
                }
                if (vfx != null)
                {
                    // Looks up the particle child by name on vfxGo. Each null argument leaves its
                    // setting unchanged, and a missing child or component skips that change
                    // without error.
                    GameObject goPS = vfxGo.GetChildByName(nameParticleSystem);

                    ParticleSystemComponent ps = goPS?.GetComponent<ParticleSystemComponent>();
                    if (birthRate != null)
                    {
                        if (ps != null)
                        {
                            ps.BirthRate = birthRate.Value;
                        }
                    }

                    if (lifeTime != null)
                    {
                        if (ps != null)
                        {
                            ps.Lifetime = lifeTime.Value;   
                        }
                    }

                    if (enable != null)
                    {
                        if (goPS != null)
                        {
                            goPS.Enabled = enable.Value;
                        }
                    }
                }
            }
        }
        
        //Update a vfx
        [Scriptable]
        public void UpdateVfx(GameObject vfxGo, float? scale = null, bool? loop = null, Quaternion? rotation = null, Vfx.vfxDestroyOption? destroyOption = null, Vector3? offset = null, string vfxClipName = "", float speedVfx = -1, bool addItToVFXManager = false)
        {
            // Follows the same registration rules as UpdateParticleSystem. Each null argument,
            // empty clip name or speed of -1 leaves its setting unchanged.
            if (vfxGo != null && vfxGo.Children.Any())//is a vfx or is vfx manager know this vfx
            {
                Vfx vfx = getVfx(vfxGo);
                if (vfx == null && addItToVFXManager)
                {
                    vfx = new Vfx(vfxGo, Vfx.vfxState.Assigned, Vfx.vfxDestroyOption.SetToReadyForReUse);
                    
                    string fileName = string.Empty;
                    if (getVfxFilePath(ref vfxGo, out fileName))
                    {
                        EmbeddedAnimatorComponent animator =
                            vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();
                        
                        if (animator != null)
                        {
                            animator.EventHandlers += EmbeddedAnimator_EventHandlers;
                            
                            GameObject embeddedGo = animator.GameObject;
                            if (embeddedGo != null && !embeddedGo.Equals(vfxGo))
                            {
                                _checkParentVfx?.Add(embeddedGo, fileName);
                            }
                        }
                        
                        _loadedVfx.Add(fileName, vfx); 
                    }
                    
                    
                }
                if (vfx != null)
                {
                    // A new clip restarts every animator at time 0 without changing TimeScale, so
                    // a paused effect stays paused on the new clip.
                    if (vfxClipName != String.Empty)
                    {
                        var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                        
                        if (embeddedAnimators != null)
                        {
                            foreach (var embeddedAnimator in embeddedAnimators)
                            {
                                embeddedAnimator.CurrentClipName = vfxClipName;
                                embeddedAnimator.Time = 0;
                            }
                        }
                    }

                    if (scale != null)
                    {
                        vfxGo.LocalScale = new Vector3(scale.Value, scale.Value, scale.Value);
                    }

                    if (rotation != null)
                    {
                        vfxGo.LocalRotation = rotation.Value;
                    }

                    if (offset != null)
                    {
                        vfxGo.LocalPosition = offset.Value;
                    }

                    // The clipEnd subscription follows the option change. Going from Nothing to
                    // another option subscribes the first animator, and setting Nothing
                    // unsubscribes it. A change between two other options leaves the subscription
                    // as it is.
                    if (destroyOption != null)
                    {
                        //check if we need to subscribe to the EmbeddedAnimatorComponent events
                        if (vfx.destroyOption == Vfx.vfxDestroyOption.Nothing && destroyOption != Vfx.vfxDestroyOption.Nothing)
                        {
                            var embeddedAnimator = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>()?.FirstOrDefault();
                            if (embeddedAnimator != null)
                            {
                                embeddedAnimator.EventHandlers += EmbeddedAnimator_EventHandlers;
                            }
                        }
                        //or unsubscribe
                        else if (destroyOption == Vfx.vfxDestroyOption.Nothing)
                        {
                            var embeddedAnimator = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();
                            if (embeddedAnimator != null)
                            {
                                embeddedAnimator.EventHandlers -= EmbeddedAnimator_EventHandlers;
                            }
                        }
                        
                        vfx.destroyOption = destroyOption.Value;
                    }
                    
                    if (loop != null)
                    {
                        var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                        
                        if (embeddedAnimators != null)
                        {
                            foreach (var embeddedAnimator in embeddedAnimators)
                            {
                                embeddedAnimator.Loop = loop.Value;
                            }
                        }
                    }
                    
                    // -1 is the "no change" value. Any other value, including 0, becomes every
                    // animator's TimeScale, so 0 pauses and 2 doubles the speed.
                    if (speedVfx != -1f)
                    {
                        var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                        
                        if (embeddedAnimators != null)
                        {
                            foreach (var embeddedAnimator in embeddedAnimators)
                            {
                                embeddedAnimator.TimeScale = speedVfx;
                            }
                        }
                    }
                }
            }
            
        }
        #endregion

        #region VFXScripts
        /// <summary>
        /// Ends an effect according to its entry. SetToReadyForReUse returns it to the pool and
        /// clears the caller's reference. DestroyAtTheEnd, StopAtTheEnd and Nothing all destroy it,
        /// passing the entry's field, so it is that field that gets set to null. An object with no
        /// entry is destroyed directly.
        /// </summary>
        public void UnSpawn(ref GameObject vfxGo)
        {
            Vfx vfx = getVfx(vfxGo);
            if (vfx != null)
            {
                if (vfx.destroyOption == Vfx.vfxDestroyOption.DestroyAtTheEnd)
                {
                    RemoveVfx(ref vfx.vfxGo);
                }
                else if (vfx.destroyOption == Vfx.vfxDestroyOption.SetToReadyForReUse)
                {
                    PutVfxToBeReused(ref vfxGo);
                }
                else//default is DestroyAtTheEnd
                {
                    RemoveVfx(ref vfx.vfxGo);
                }
            }
            else
            {
                RemoveVfx(ref vfxGo);
            }
        }         
        
        //Remove specificVfx
        [Scriptable]
        public void RemoveVfx(ref GameObject vfxGo)
        {
            // Handles only objects with children. The object is first detached, and the handler is
            // removed from its first animator. Each animator's object is then resolved to a file
            // and its pool entry removed. Finally the object is destroyed and the reference set to
            // null. An object without animators is destroyed without its entry being removed here.
            if (vfxGo != null && vfxGo.Children.Any())//is a vfx
            {
                if (vfxGo.Parent != null)
                {
                    vfxGo.Parent = null;
                }
                
                var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                
                if (embeddedAnimators?.Any() == true)
                {
                    embeddedAnimators.FirstOrDefault()!.EventHandlers -= EmbeddedAnimator_EventHandlers;

                    foreach (var embeddedAnimator in embeddedAnimators)
                    {
                        string filePath = string.Empty;
                        GameObject embeddedGo = embeddedAnimator.GameObject;
                        if (getVfxFilePath(ref embeddedGo, out filePath))
                        {
                            removeVfx(filePath, embeddedAnimator.GameObject);
                        }
                    }
                }

                vfxGo.Destroy();
                vfxGo = null;
            }
        }
        
        //"Remove" specificVfx
        [Scriptable]
        public void PutVfxToBeReused(ref GameObject vfxGo)
        {
            // A mapped child is replaced by its parent, so the whole effect is pooled. StopVfx
            // freezes and disables it. If the object has no parent at that point, StopVfx
            // unregisters it and sets the reference to null, which skips the pooling step.
            if (vfxGo != null && vfxGo.Children.Any())//is a vfx
            {
                if (_checkParentVfx != null && _checkParentVfx.ContainsKey(vfxGo))
                {
                    vfxGo = vfxGo.Parent;
                }
                
                StopVfx(ref vfxGo);

                if (vfxGo != null && vfxGo.Children.Any())
                {
                    // Reparenting under World.Root keeps the idle instance rooted, so
                    // CheckVfxsUnrooted sweeps keep it. The entry becomes Ready only when the
                    // object has an animator and getVfx finds the entry.
                    vfxGo.Parent = World.Root;
                    var embeddedAnimator = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();

                    if (embeddedAnimator != null)
                    {
                        Vfx vfx = getVfx(vfxGo);
                        if (vfx != null)
                        {
                            vfx.state = Vfx.vfxState.Ready;
                        }
                    }
                }

                // The caller's reference is cleared whichever branch ran, since the instance now
                // belongs to the pool.
                vfxGo = null;
            }
        }
                
        //Pause a VFX
        [Scriptable]
        public void PauseVfx(ref GameObject vfxGo)        
        {
            // Sets TimeScale to 0 but keeps the current time, unlike StopVfx. A parentless object
            // is then unregistered and the caller's reference set to null.
            if (vfxGo != null && vfxGo.Children.Any())
            {
                var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                
                if (embeddedAnimators != null)
                {
                    foreach (var embeddedAnimator in embeddedAnimators)
                    {
                        embeddedAnimator.TimeScale = 0;
                    }
                }
                
                checkIfVfxIsUnrooted(ref vfxGo);
            }
        }
        
        //Play a VFX
        [Scriptable]
        public void PlayVfx(ref GameObject vfxGo, string clipName = "")         
        {
            // Enables the object and sets TimeScale to 1. With a clip name, every animator
            // switches to that clip and restarts at 0; otherwise playback resumes from the current
            // time. The object is enabled only when the component query returns a sequence. The
            // same unrooted check as in PauseVfx follows.
            if (vfxGo != null && vfxGo.Children.Any())
            {
                var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                
                if (embeddedAnimators != null)
                {
                    vfxGo.Enabled = true;
                    foreach (var embeddedAnimator in embeddedAnimators)
                    {
                        if (clipName != String.Empty)
                        {
                            embeddedAnimator.CurrentClipName = clipName;
                            embeddedAnimator.Time = 0;
                        }
                        
                        embeddedAnimator.TimeScale = 1;
                    }
                }

                checkIfVfxIsUnrooted(ref vfxGo);
            }
        }

        /// <summary>
        /// Reads only the component that GetComponent finds on vfxGo. It returns the empty string
        /// for an object without children or without that component.
        /// </summary>
        public string GetCurrentClip(ref GameObject vfxGo)
        {
            if (vfxGo != null && vfxGo.Children.Any())
            {
                EmbeddedAnimatorComponent ec = vfxGo.GetComponent<EmbeddedAnimatorComponent>();

                if (ec != null)
                {
                    return ec.CurrentClipName;
                }
            }
            
            return String.Empty;
        }
        
        //Stop a vfx , put animation time to 0 and "pause"
        [Scriptable]
        public void StopVfx(ref GameObject vfxGo)        {
            // Rewinds every animator to time 0, applies that pose with FakeUpdate(0), and disables
            // the object. If the object has no parent, it is then unregistered and the reference
            // set to null. Because SpawnVFXOnObject leaves the parent set, a stopped attached
            // effect stays registered and can be replayed.
            if (vfxGo != null && vfxGo.Children.Any())
            {
                var embeddedAnimators = vfxGo.AllComponents?.OfType<EmbeddedAnimatorComponent>();
                
                if (embeddedAnimators != null)
                {
                    foreach (var embeddedAnimator in embeddedAnimators)
                    {
                        embeddedAnimator.TimeScale = 0;
                        embeddedAnimator.Time = 0;
                        embeddedAnimator.FakeUpdate(0);
                    }
                }
                
                vfxGo.Enabled = false;

                checkIfVfxIsUnrooted(ref vfxGo);
            }
        }
        #endregion
    }
}
