/*
 * Loads visual objects from files into a container object, keeping one list entry per load request
 * and, on each new request, unloading or cancelling all earlier ones so only the newest stays
 * live. LoadGameObject records the request, calls UnloadOldGameObjects under a semaphore, then
 * starts an async or synchronous load whose completion finds the spawned child by the name
 * "Name-ID", applies ResetObjectOnLoad and raises the loaded or cancelled event. Each entry's
 * status moves through Loading, LoadingProtected, Active, Cancelled, ToBeDeleted and Deleted. That
 * status decides what the unloader may cancel or destroy and which event OnGameObjectLoadedChanged
 * raises. A static debug switch can subscribe each loader's status text to the on-screen display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Components.DebugUtilities;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;

namespace Game.Components.Graphics.MenuRoom
{
    [Component("Graphics/Menu/VisualLoaderComponent"), KeepInHeadlessMode(false)]
    public class VisualLoaderComponent : Component, IFastAccess
    {
        /// <summary>
        /// Set on every LoadGameObject call, including calls that are cancelled at once because the
        /// path or container is null.
        /// </summary>
        public string LastObjectPathRequested = string.Empty;
        // The object last loaded lives outside the saved level: it is not saved with the loader.
        [Ixtarex.Templates.TemplateIgnore]
        public GameObject LastObjectLoaded = null;

        public GameObject VisualContainer { get; set; } = null;

        //data
        public Quaternion InitialRotation { get; set; }

        /// <summary>
        /// Applied as the local position after a load, but only when it is not the zero vector, so
        /// zero means keep the position from the file.
        /// </summary>
        public Vector3 InitialOffset { get; set; }
        
        /// <summary>
        /// When true, every load runs synchronously, as if runWithoutTask had been passed to
        /// LoadGameObject.
        /// </summary>
        public bool RunWithoutTask { get; set; } = false;

        public Vector3 InitialScale { get; set; }

        /// <summary>
        /// When not empty, names an object looked up from the world root and used as the container
        /// instead of VisualContainer; if the lookup returns null, VisualContainer is used.
        /// </summary>
        public string OverrideContainerPath { get; set; } = string.Empty;

        /// <summary>
        /// Adds CreateOptions.Disabled to each load and stops ResetObjectOnLoad from re-enabling
        /// the object.
        /// </summary>
        public bool DisabledOnSpawn { get; set; } = false;

        /// <summary>
        /// Global switch read by every loader, forcing synchronous loads in all of them.
        /// </summary>
        [Debug("Debug")] 
        public static bool DisableTasksInVisualLoaders { get; set; } = false;

        //event
        public event EventHandler<LoadedObjectEventArgs> OnGameObjectLoaded;

        public event EventHandler<LoadedObjectEventArgs> OnGameObjectCanceled;

        public event EventHandler<LoadedObjectEventArgs> OnGameObjectDestroyed;

        //events
        public Action<LoadedObject> ExternalAsyncTask = null;
        /// <summary>
        /// Called on the completion path after the spawned child is found, and before the status
        /// check that picks the loaded or cancelled event.
        /// </summary>
        public Action<LoadedObject> ExternalSynchronousTask = null;

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public bool IsAwaitingLoaderForRoom { get; set; } = true;
        
        //runtime
        private int _lastID = 1;
        /// <summary>
        /// Count of one makes it a mutex around adding an entry and running UnloadOldGameObjects,
        /// since LoadGameObjectAsync calls LoadGameObject from the thread pool.
        /// </summary>
        private SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Entries in request order, so the last entry is always the newest request;
        /// UnloadOldGameObjects relies on that order.
        /// </summary>
        private List<LoadedObject> _loadedObjects = new List<LoadedObject>();
        static bool _diplayVisualLoader = false;

        [Debug("OSD")]
        public static bool DisplayVisualLoader
        {
            get
            {
                return _diplayVisualLoader;
            }
            // Adds or removes LoadedObjectOSD on the debug display for every loader found under
            // the world root, and does nothing to them when no DebugComponent exists.
            set
            {
                _diplayVisualLoader = value;

                var debug = DebugComponent.GetInstance();

                if (debug != null)
                foreach(var loader in GameApplication.Instance.World.Root.FindComponents<VisualLoaderComponent>(GameExt.FindDirection.RootThenLeaf))
                {
                    if (loader != null)
                    {
                        if(_diplayVisualLoader == false) 
                            debug.OnScreenDisplayHandler -= loader.LoadedObjectOSD;
                        else
                            debug.OnScreenDisplayHandler += loader.LoadedObjectOSD;
                    }
                }           
            }
        }

        public int LastID { get => _lastID; set => _lastID = value; }

        /// <summary>
        /// Joins each entry's ToString into one block prefixed with the component name, or returns
        /// an empty string when the list is empty.
        /// </summary>
        public string LoadedObjectOSD()
        {
            string message = "";
            foreach (LoadedObject item in LoadedObjects)
            {
                message += item.ToString();
            }

            return (message.Length > 0) ? Name + " : \n " + message : "";
        }

        //convenience public getter
        public List<LoadedObject> LoadedObjects
        {
            get { return _loadedObjects; }
        }

        /// <summary>
        /// Only Active, Cancelled and Deleted raise an event; Loading, LoadingProtected and
        /// ToBeDeleted raise nothing.
        /// </summary>
        protected virtual void OnGameObjectLoadedChanged(LoadedObjectEventArgs e)
        {
            switch (e.LoadedObject.Status)
            {
                case LoadedObject.LoadedObjectStatus.Active:
                    OnGameObjectLoaded?.Invoke(this, e);
                    break;
                case LoadedObject.LoadedObjectStatus.Cancelled:
                    OnGameObjectCanceled?.Invoke(this, e);
                    break;
                case LoadedObject.LoadedObjectStatus.Deleted:
                    OnGameObjectDestroyed?.Invoke(this, e);
                    break;
            }
        }

        /// <summary>
        /// These three helpers set the status first, because OnGameObjectLoadedChanged picks the
        /// event from the status it finds.
        /// </summary>
        protected virtual void OnObjectLoaded(LoadedObject loadedObject)
        {
            loadedObject.Status = LoadedObject.LoadedObjectStatus.Active;
            OnGameObjectLoadedChanged(new LoadedObjectEventArgs((loadedObject)));
        }

        protected virtual void OnObjectCanceled(LoadedObject loadedObject)
        {
            loadedObject.Status = LoadedObject.LoadedObjectStatus.Cancelled;
            OnGameObjectLoadedChanged(new LoadedObjectEventArgs((loadedObject)));
        }

        protected virtual void OnObjectDestroyed(LoadedObject loadedObject)
        {
            loadedObject.Status = LoadedObject.LoadedObjectStatus.Deleted;
            OnGameObjectLoadedChanged(new LoadedObjectEventArgs((loadedObject)));
        }

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        /// <summary>
        /// By default, leaves the newest entry alone and winds down every other entry that is not
        /// already Deleted, then drops Deleted entries from the list. For example, with entries 3,
        /// 4 and 5, where 5 was just added, only 3 and 4 are processed.
        /// </summary>
        protected void UnloadOldGameObjects(bool ignoreLastObject = true)
        {
            foreach (var loadedObject in _loadedObjects)
            {
                //force unloading of not last object
                if (ignoreLastObject == false || (ignoreLastObject && loadedObject != _loadedObjects.LastOrDefault()))
                {
                    if (loadedObject.Status == LoadedObject.LoadedObjectStatus.Deleted)
                        continue;

                    // For a load still in flight, a completion callback destroys the spawned
                    // object once the task finishes, unless it is already destroyed or the entry
                    // is already Deleted.
                    if (loadedObject.Task != null)
                    {
                        loadedObject.Task.GetAwaiter()
                          .OnCompleted(delegate
                          {
                              if (loadedObject.GameObject != null && !loadedObject.GameObject.Destroyed && loadedObject.Status != LoadedObject.LoadedObjectStatus.Deleted)
                              {
                                  loadedObject.Status = LoadedObject.LoadedObjectStatus.Deleted;
                                  loadedObject.GameObject.Destroy();
                                  OnObjectDestroyed(loadedObject);
                              }
                          });
                    }

                    // The status checks leave only Loading and ToBeDeleted entries here; their
                    // token is cancelled and the entry is reported as Cancelled.
                    if (loadedObject.CancellationTokenSource.IsCancellationRequested == false && loadedObject.CancellationTokenSource.Token.CanBeCanceled  &&
                        loadedObject.Status != LoadedObject.LoadedObjectStatus.Active && loadedObject.Status != LoadedObject.LoadedObjectStatus.Deleted
                        && loadedObject.Status != LoadedObject.LoadedObjectStatus.Cancelled && loadedObject.Status != LoadedObject.LoadedObjectStatus.LoadingProtected)
                    {
                        loadedObject.CancellationTokenSource.Cancel();
                        // The token's wait handle is set by Cancel, so this wait returns without
                        // blocking.
                        loadedObject.CancellationTokenSource.Token.WaitHandle.WaitOne();
                        loadedObject.CancellationTokenSource.Dispose();

                        if (loadedObject.GameObject != null)
                        {
                            loadedObject.GameObject.Destroy();
                        }

                        OnObjectCanceled(loadedObject);
                    }

                    // Any other entry that holds an object and is neither Deleted nor
                    // LoadingProtected is destroyed now and reported as Deleted.
                    if (loadedObject.GameObject != null && loadedObject.Status != LoadedObject.LoadedObjectStatus.Deleted && loadedObject.Status != LoadedObject.LoadedObjectStatus.LoadingProtected)
                    {
                        loadedObject.Status = LoadedObject.LoadedObjectStatus.Deleted;
                        loadedObject.GameObject.Destroy();
                        OnObjectDestroyed(loadedObject);
                    }

                    // A LoadingProtected entry whose task is not running is marked ToBeDeleted;
                    // optionalTask checks that mark after ExternalAsyncTask returns and destroys
                    // the object itself.
                    if (loadedObject.Status == LoadedObject.LoadedObjectStatus.LoadingProtected && (loadedObject.Task != null && loadedObject.Task.Status != TaskStatus.Running))
                    {
                        loadedObject.Status = LoadedObject.LoadedObjectStatus.ToBeDeleted;
                    }

                    // A cancelled entry becomes Deleted only once its task has ended as Canceled
                    // or RanToCompletion, so it stays in the list while the task can still finish.
                    if(loadedObject.Status == LoadedObject.LoadedObjectStatus.Cancelled && loadedObject.Task != null)
                    {
                        if (loadedObject.Task.Status == TaskStatus.Canceled || loadedObject.Task.Status == TaskStatus.RanToCompletion)
                            loadedObject.Status = LoadedObject.LoadedObjectStatus.Deleted;
                    }
                }
            }
   
            // Removal waits until after the loop because changing the list inside the foreach
            // would throw.
            _loadedObjects.RemoveAll( ob => ob.Status == LoadedObject.LoadedObjectStatus.Deleted);
        }

        public override void OnStart()
        {
            base.OnStart();

            DebugComponent debug = DebugComponent.GetInstance();

            if (debug != null && DisplayVisualLoader)
            if(DisplayVisualLoader)
                debug.OnScreenDisplayHandler += LoadedObjectOSD;
        }

        /// <summary>
        /// Detaches the display handler whatever the debug switch is, unloads every entry,
        /// including the newest, and empties the list.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            //just for safety sake..
            DebugComponent debug = DebugComponent.GetInstance();

            if (debug != null)
                debug.OnScreenDisplayHandler -= LoadedObjectOSD;

            UnloadGameObject();

            _loadedObjects.Clear();
        }

        public void LoadGameObjectAsync(string path, Quaternion? rotation = null, CreateOptions options = default(CreateOptions))
        {
            // Runs LoadGameObject on the thread pool and returns at once, so the request ID and
            // any exception from the call are not seen by the caller.
            Task.Run(() => { return LoadGameObject(path, rotation, options); }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true when the path already has an Active entry and LastObjectLoaded is set,
        /// after resetting LastObjectLoaded (not the matched entry's object), or when the path has
        /// a Loading or LoadingProtected entry. Returns false otherwise, including for an Active
        /// match while LastObjectLoaded is null.
        /// </summary>
        public bool FastReloadIfAlreadyRequested(string path, bool triggerEventIfAlreadyLoaded, System.Action<LoadedObject> resetFunction = null) 
        {
            var fastLoadedObject = _loadedObjects.Where(o => o.ObjectPath == path && o.Status == LoadedObject.LoadedObjectStatus.Active).FirstOrDefault();

            if(fastLoadedObject != null)
            {
                if(LastObjectLoaded != null)
                {
                    //just need to reset the object coordinate to origin, 
                    ResetObjectOnLoad(LastObjectLoaded);

                    //only callback if delegate isn't null
                    if (resetFunction != null)
                    {
                        resetFunction(fastLoadedObject);
                    }

                    if(triggerEventIfAlreadyLoaded) 
                    OnObjectLoaded(fastLoadedObject);

                    return true;
                }
              
            }
            else if (_loadedObjects.Where(o => o.ObjectPath == path 
                    && (o.Status == LoadedObject.LoadedObjectStatus.Loading 
                    || o.Status == LoadedObject.LoadedObjectStatus.LoadingProtected)).FirstOrDefault() != null)
                {
                    return true;
                }
                           
            return false;
        }

        #region Task
        /// <summary>
        /// Chains optionalTask after the file load, passing the token so the continuation is
        /// skipped if cancellation comes first; the position argument is not forwarded to the load.
        /// </summary>
        private Task<GameObject> LoadingTask(LoadedObject loadedObject, string path, string name, CancellationToken cancellationToken, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = default(CreateOptions))
        {
            return loadedObject.Container.AddGameObjectFromFileAsync(path, Name + "-" + loadedObject.ID, null, rotation, options, cancellationToken).ContinueWith((t) => { return optionalTask(t, ref loadedObject); }, cancellationToken);
        }

        /// <summary>
        /// Returns null if cancellation was requested. Otherwise marks the entry LoadingProtected,
        /// so UnloadOldGameObjects will not cancel or destroy it while ExternalAsyncTask runs, and
        /// reads task.Result, which rethrows if the load failed.
        /// </summary>
        private GameObject optionalTask(Task<GameObject> task, ref LoadedObject loadedObject)
        {
            if (loadedObject.CancellationTokenSource.IsCancellationRequested)
                return null;

            loadedObject.Status = LoadedObject.LoadedObjectStatus.LoadingProtected;
            loadedObject.GameObject = task.Result;

            ExternalAsyncTask?.Invoke(loadedObject);

            if (loadedObject.Status == LoadedObject.LoadedObjectStatus.ToBeDeleted)
            {
                loadedObject.Status = LoadedObject.LoadedObjectStatus.Deleted;
                loadedObject.GameObject.Destroy();
                OnObjectDestroyed(loadedObject);
            }
            else
                loadedObject.Status = LoadedObject.LoadedObjectStatus.Loading;

            return loadedObject.GameObject;
        }

        #endregion

        /// <summary>
        /// Returns the ID given to this request, whether the load starts or is cancelled at once.
        /// For example, with _lastID at 1, the entry gets ID 1, _lastID becomes 2, and 2 - 1 = 1 is
        /// returned.
        /// </summary>
        public int LoadGameObject(string path, Quaternion? rotation = null, CreateOptions options = default(CreateOptions), Vector3? position = null, bool runWithoutTask = false)
        {
            runWithoutTask = DisableTasksInVisualLoaders || runWithoutTask || RunWithoutTask;

            LastObjectPathRequested = path;
            LastObjectLoaded = null;

            GameObject targetRoot = null;
            if (OverrideContainerPath != "")
            {
                targetRoot = World.Root.FindObject(OverrideContainerPath);
            }

            if (DisabledOnSpawn)
                options |= CreateOptions.Disabled;
    
            // A null container or path skips loading; a cancelled entry is reported but never
            // added to the list.
            if (VisualContainer != null && path != null)
            {
                LoadedObject loadedObject = new LoadedObject(_lastID, LoadedObject.LoadedObjectStatus.Loading, null, null, new CancellationTokenSource(), null, path, this);
                _lastID++;

                //concurrency safeguard needed here.
                _semaphoreSlim.Wait();
                try
                {
                    _loadedObjects.Add(loadedObject);
                    UnloadOldGameObjects();                   
                }
                finally
                {
                    _semaphoreSlim.Release();
                }

                // UnloadOldGameObjects skips the newest entry, so this request's fresh token is
                // normally still uncancelled here.
                if (loadedObject.CancellationTokenSource.IsCancellationRequested == false)
                {
                    if (targetRoot == null)
                    {
                        loadedObject.Container = VisualContainer;
                    }
                    else
                    {
                        loadedObject.Container = targetRoot;
                    }

                    // Finds the spawned object by the unique "Name-ID" child name. The object is
                    // activated only if its status is still Loading; a status changed by the
                    // unloader, for example to Cancelled, or a missing child raises the cancelled
                    // event instead.
                    Action completedTask = () =>
                    {
                        loadedObject.GameObject = loadedObject.Container?.GetChildByName(Name + "-" + loadedObject.ID, false);
                        LastObjectLoaded = loadedObject.GameObject;
                        if (LastObjectLoaded != null)
                            LastObjectLoaded.CanSave = false;

                        if (ExternalSynchronousTask != null)
                        {
                            ExternalSynchronousTask(loadedObject);
                        }

                        if (loadedObject.GameObject != null && loadedObject.Status == LoadedObject.LoadedObjectStatus.Loading)
                        {
                            ResetObjectOnLoad(loadedObject.GameObject);

                            OnObjectLoaded(loadedObject);
                        }
                        else
                        {
                            OnObjectCanceled(loadedObject);
                        }
                    };

                    if (runWithoutTask == false)
                    {
                  
                        // With ExternalAsyncTask set, the load goes through LoadingTask so the
                        // callback runs inside the task; otherwise the file is loaded directly,
                        // and position is used only on this direct path.
                        loadedObject.Task = (ExternalAsyncTask != null) ? LoadingTask(loadedObject, path, Name + "-" + loadedObject.ID, loadedObject.CancellationTokenSource.Token, rotation: rotation, options: options) : loadedObject.Container.AddGameObjectFromFileAsync(path, Name + "-" + loadedObject.ID, position, rotation, options, loadedObject.CancellationTokenSource.Token);                      
                        // Runs the completion action when the task ends, whether it succeeded, was
                        // cancelled or failed.
                        loadedObject.Task.GetAwaiter().OnCompleted(completedTask);
                    }
                    else
                    {
                        //if the task is disable force the run without task
                        loadedObject.GameObject = loadedObject.Container.AddGameObjectFromFile(path, Name + "-" + loadedObject.ID, position, rotation, options);

                        if (ExternalAsyncTask != null)
                        {
                            ExternalAsyncTask?.Invoke(loadedObject);
                        }
                        completedTask();
                    }
                }
            }
            else
            {
                OnObjectCanceled(new LoadedObject(_lastID, LoadedObject.LoadedObjectStatus.Cancelled, null, null, null, null, path, this));
                _lastID++;
            }

            int lastRequestedID = _lastID - 1;

            return lastRequestedID;
        }

        /// <summary>
        /// A zero rotation, offset or scale keeps the value from the loaded file. For example, an
        /// InitialOffset of (0,0,0) leaves the spawned position unchanged.
        /// </summary>
        private void ResetObjectOnLoad(GameObject Object)
        {
            if (InitialRotation.ToEulerDegEx() != Vector3.Zero)
            {
                Object.LocalRotation = InitialRotation;
            }

            if (InitialOffset != Vector3.Zero)
            {
                Object.LocalPosition = InitialOffset;
            }
            
            if (!InitialScale.IsZero)
            {
                Object.LocalScale = InitialScale;
            }

            //never save what's coming from a visual loader...
            Object.CanSave = false;

            // The object is enabled only when DisabledOnSpawn is off, because with it on the
            // loader added CreateOptions.Disabled on purpose.
            if (Object.Enabled == false && !DisabledOnSpawn)
            {
                Object.Enabled = true;
            }
        }

        /// <summary>
        /// Clearing LastObjectLoaded first makes FastReloadIfAlreadyRequested return false for
        /// Active entries until the next load completes.
        /// </summary>
        public void UnloadGameObject()
        {
            LastObjectLoaded = null;
            UnloadOldGameObjects(ignoreLastObject: false);
        }

        /// <summary>
        /// One load request: its status, the spawned object, its container, the token source and
        /// task driving the load, and the ID used to build the child name.
        /// </summary>
        public class LoadedObject
        {
            public enum LoadedObjectStatus
            {
                Cancelled,
                Active,
                Loading,
                /// <summary>
                /// Set while ExternalAsyncTask runs, which shields the entry from cancellation and
                /// destruction by UnloadOldGameObjects.
                /// </summary>
                LoadingProtected,
                Deleted,
                /// <summary>
                /// Asks optionalTask to destroy the object as soon as the external callback
                /// returns.
                /// </summary>
                ToBeDeleted,
            }

            public LoadedObjectStatus Status;
            public GameObject GameObject;
            public GameObject Container;
            public CancellationTokenSource CancellationTokenSource;
            public Task<GameObject> Task;
            public int ID;

            public string OverrideSpawningPath;
            public string ObjectPath;

            public VisualLoaderComponent Loader;

            public LoadedObject(int id, LoadedObjectStatus status, GameObject gameObject, GameObject container, CancellationTokenSource cancellationTokenSource, Task<GameObject> task, string objectPath, VisualLoaderComponent loader, string overrideSpawningPath = "")
            {
                Status = status;
                GameObject = gameObject;
                CancellationTokenSource = cancellationTokenSource;
                Task = task;
                ID = id;
                OverrideSpawningPath = overrideSpawningPath;
                Container = container;
                ObjectPath = objectPath;
                Loader = loader;
            }

            public override string ToString()
            {
                // Line for the on-screen display; the task status is left out when the entry has
                // no task.
                return "VisualLoaderComponent GameObject: "+ GameObject?.Name + " " + Status + " " + (Task != null ? Task.Status.Name() : "") + " file "+ GameObject?.Template?.SourceName +" \n";
            }
        }

        public class LoadedObjectEventArgs : EventArgs
        {
            public LoadedObject LoadedObject;

            public LoadedObjectEventArgs(LoadedObject loadedObject)
            {
                LoadedObject = loadedObject;
            }
        }
    }

}
