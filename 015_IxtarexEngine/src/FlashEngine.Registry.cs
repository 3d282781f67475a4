/*
 * Keeps the engine's registries: a lazily created singleton, loaded SWF files keyed by normalized
 * path with a class-name lookup per file, native handles tied to weakly held owners, bitmap data
 * waiting to render, and weakly held timers. A native object is registered with an owner and later
 * disposed in one of three ways: directly, through a deferred queue, or by GarbageNativeObjects
 * once its owner has been collected. Disposing the engine disposes every registered native object
 * and then every loaded file. GetFile and UnregisterFile run their dictionary work through the
 * application's synchronization context with Send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.Diagnostic;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public partial class FlashEngine : INativeReference
    {
        private bool autoDestroy = true;
        private static FlashEngine instance;
        /// <summary>
        /// Lazy creation with no lock: two threads reaching it first at the same moment could each
        /// build an engine. The menu system disposes the engine when its application ends; the next
        /// application gets a new one.
        /// </summary>
        public static FlashEngine Instance
        {
            // Checks disposed as well as null, so a caller after disposal gets a fresh engine,
            // never the disposed one.
            get  { if (instance == null || instance.disposed)
                {
                    instance = new FlashEngine();                                       
                } return instance;
            }            
        }

        /// <summary>
        /// Raised by OnObjectCreated with the created object as sender.
        /// </summary>
        public event EventHandler ObjectCreated;

        private SWFFile defaultSWFFile;

        public SWFFile DefaultSWFFile
        {
            get { return defaultSWFFile; }
            private set { defaultSWFFile = value; }
        }

        /// <summary>
        /// Pairs a loaded file with the class-name lookup that AddFile builds for it.
        /// </summary>
        private class SWFEntry
        {
            public SWFFile swfFile;
            public Dictionary<string, CharacterDefinition> classMap = new Dictionary<string, CharacterDefinition>();
        }
        /// <summary>
        /// Keys are paths with backslashes turned into forward slashes, so "a\b.swf" and "a/b.swf"
        /// share one entry.
        /// </summary>
        Dictionary<string, SWFEntry> swfFiles =  new Dictionary<string, SWFEntry>();

        /// <summary>
        /// Growable array whose removal moves the last item into the gap, so removal does not shift
        /// items but item order is not kept.
        /// </summary>
        private class DynamicArray<T>
        {
            /// <summary>
            /// Receives the current capacity and must return a larger one, because Add writes
            /// straight after a single Resize call.
            /// </summary>
            public delegate int ResizeFunc(int currentCapacity);
            private T[] data;
            private int itemCount;
            private ResizeFunc resizeFunc;

            private DynamicArray() { }
            public DynamicArray(int capacity, ResizeFunc f)
            {
                data = new T[capacity];
                itemCount = 0;
                resizeFunc = f;
            }

            public int Count 
            {
                get { return itemCount; } 
            }

            /// <summary>
            /// Reads raw storage without checking the index against Count.
            /// </summary>
            public T this[int index]
            {
                get { return data[index]; } 
            }

            /// <summary>
            /// Copies only the first itemCount slots into the new storage.
            /// </summary>
            private void Resize() 
            {
                T[] temp = new T[resizeFunc(data.Length)];
                if (itemCount > 0) 
                {
                    Array.Copy(data, temp, itemCount);
                }
                data = temp;
            }

            public void Add(T item) 
            {
                // With the engine's settings, a full array of 65536 items grows to 131072 before
                // the new item is stored.
                if (itemCount >= data.Length) 
                {
                    Resize();
                }
                data[itemCount++] = item;
            }

            /// <summary>
            /// Returns false when index is not below Count. For example, with [A, B, C],
            /// RemoveAt(0) gives [C, B].
            /// </summary>
            public bool RemoveAt(int index) 
            {
                if (index < itemCount) 
                {
                    --itemCount;
                    if (index < itemCount)
                    {
                        data[index] = data[itemCount];   
                    }
                    // Clears the vacated last slot so the array drops its reference to the moved
                    // or removed item.
                    data[itemCount] = default(T);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Removes only the first match.
            /// </summary>
            public bool Remove(Predicate<T> match) 
            {
                for (int i = 0; i < itemCount; ++i) 
                {
                    if (match(data[i]))
                        return RemoveAt(i);
                }
                return false;
            }

            /// <summary>
            /// The callback's return value is ignored; only the count is reset.
            /// </summary>
            public void Clear(Predicate<T> clearItemFunc = null) 
            {
                if (clearItemFunc != null)
                {
                    for (int i = 0; i < itemCount; ++i)
                    {
                        clearItemFunc(data[i]);
                    }
                }
                itemCount = 0;
            }
            
        }

        /// <summary>
        /// Equality compares only the native object reference; the owner is ignored.
        /// </summary>
        private struct NativeObjectEntry : IEquatable<NativeObjectEntry>
        {
            public IDisposable nativeObject;
            public WeakReference owner;
            
            public bool Equals(NativeObjectEntry obj) {
                return obj.nativeObject == nativeObject;
            }
        }

        /// <summary>
        /// Scan cursor that persists between GarbageNativeObjects calls, so each call resumes where
        /// the previous one stopped.
        /// </summary>
        private int nativeObjectsIndex;
        /// <summary>
        /// Starts with room for 65536 entries and doubles when full.
        /// </summary>
        private DynamicArray<NativeObjectEntry> nativeObjects
            = new DynamicArray<NativeObjectEntry>(1024 * 64, x => x * 2);
        /// <summary>
        /// Objects already removed from the registry whose Dispose waits for the next
        /// GarbageNativeObjects call.
        /// </summary>
        private List<IDisposable> disposedNativeObject = new List<IDisposable>();

        /// <summary>
        /// A set, so each bitmap is rendered at most once per flush however often it is queued.
        /// </summary>
        private HashSet<BitmapData> dirtyBitmapDatas = new HashSet<BitmapData> ();

        /// <summary>
        /// Weak references keep registration from holding timers alive; collected timers are pruned
        /// in UpdateActiveTimers.
        /// </summary>
        private List<WeakReference<Timer>> activeTimers = new List<WeakReference<Timer>>();

        private FlashEngine()
        {
            // The native side is constructed first, because the default file's native reference is
            // passed to it just below.
            ConstructNative();

            Disposing += FlashEngine_Disposing;
            AddFile("", out this.defaultSWFFile);
            this.SetDefaultFile_private(((INativeReference)this.defaultSWFFile).Self);
        }

        private void FlashEngine_Disposing()
        {
            // Disposes every registered native object before the loaded files.
            nativeObjects.Clear(x => 
            {
                x.nativeObject.Dispose();
                x.nativeObject = null;
                x.owner = null;
                return true;
            });

            // Iterates a snapshot, so removals from swfFiles during a file's Dispose cannot break
            // the enumeration.
            foreach (SWFEntry entry in swfFiles.Values.ToArray())
            {
                entry.swfFile.Dispose();
            }
        }

        public void EnsureInitialized()
        {
        }

        public void OnObjectCreated(object source)
        {
            ObjectCreated?.Invoke(source, EventArgs.Empty);
        }

        public void RegisterNativeObject(IDisposable nativeObject, object owner)
        {
            // Takes the same lock as the removal and sweep paths. The owner is held weakly, so the
            // registry alone never keeps it alive.
            lock (nativeObjects)
            {
                NativeObjectEntry entry;
                entry.nativeObject = nativeObject;
                entry.owner = new WeakReference(owner);
                nativeObjects.Add(entry);
            }
        }

        public void DisposeNativeObject(IDisposable nativeObject)
        {
            // When the render thread is enabled, Dispose is deferred to GarbageNativeObjects;
            // otherwise the entry is removed and disposed at once, outside the lock.
            if (GameApplication.RenderThreadEnabled == true)
            {
                DisposeNativeObjectDeferred(nativeObject);
            }
            else
            {
                lock (nativeObjects)
                {
                    nativeObjects.Remove(x => x.nativeObject == nativeObject);
                }

                nativeObject.Dispose();
            }
        }

        public void DisposeNativeObjectDeferred(IDisposable nativeObject)
        {
            // The two locks are taken one after the other, never nested.
            lock (nativeObjects)
            {
                nativeObjects.Remove(x => x.nativeObject == nativeObject);
            }

            lock (disposedNativeObject)
            {
                disposedNativeObject.Add(nativeObject);
            }
        }

        /// <summary>
        /// Incremental sweep that checks at most 500 entries per call. It collects objects whose
        /// owners have died, adds the deferred queue, and disposes them all after releasing both
        /// locks.
        /// </summary>
        public void GarbageNativeObjects()
        {
            List<IDisposable> toDispose = null;
            lock (nativeObjects)
            {
                // Wraps the cursor because the array may have shrunk since the last call. For
                // example, index 5 with Count 3 becomes 2.
                nativeObjectsIndex = nativeObjects.Count > 0 ? nativeObjectsIndex % nativeObjects.Count : 0;

                // The step count is fixed when the loop starts, so after removals the cursor can
                // wrap and check an entry twice.
                for (int i = Math.Min(nativeObjects.Count, 500); i > 0; i--)
                {
                    if (!nativeObjects[nativeObjectsIndex].owner.IsAlive)
                    {
                        if (toDispose == null)
                        {
                            toDispose = new List<IDisposable>();
                        }
                        toDispose.Add(nativeObjects[nativeObjectsIndex].nativeObject);
                        nativeObjects.RemoveAt(nativeObjectsIndex);

                        // The last item was moved into the removed slot, so the cursor stays to
                        // check it next. If the removed slot was the last one, the cursor wraps:
                        // index 2 with the new Count 2 becomes 0.
                        this.nativeObjectsIndex = this.nativeObjects.Count > 0 ? this.nativeObjectsIndex % this.nativeObjects.Count : 0;
                    }
                    else
                    {
                        // The cursor moves forward and wraps. For example, index 2 with Count 3
                        // becomes 0.
                        nativeObjectsIndex = nativeObjects.Count > 0 ? (nativeObjectsIndex + 1) % nativeObjects.Count : 0;
                    }
                }
            }
            lock (disposedNativeObject)
            {
                if (disposedNativeObject.Count > 0)
                {
                    if (toDispose == null)
                    {
                        toDispose = disposedNativeObject.ToList();
                    }
                    else
                    {
                        disposedNativeObject.ForEach(x => toDispose.Add(x));
                    }
                    disposedNativeObject.Clear();
                }
            }
            if (toDispose != null)
            {
                // Dispose runs outside both locks, so it cannot block registration or deferral.
                toDispose.ForEach(x => x.Dispose());
                toDispose.Clear();
            }
        }

        public SWFFile GetFile(string filename)
        {
            // Throws FileNotFoundException before touching the registry. A file that is already
            // loaded is returned from the cache instead of being loaded again.
            if (!TalrolinStream.Exists(filename))
                throw new System.IO.FileNotFoundException(filename);

            SWFFile file = null;

            GameApplication.Instance.Context.Send((x) => { AddFile(filename, out file); }, null);

            return file;
        }

        private static string ConvertToKeyFormat(string path)
        {
            return path.Replace('\\', '/');
        }

        internal void UnregisterFile(SWFFile swfFile)
        {
            GameApplication.Instance.Context.Send((x) =>
            {
                // Uses the same key normalization as AddFile, so a file registered with
                // backslashes is still found.
                swfFiles.Remove(ConvertToKeyFormat(swfFile.filename));
            }, null);
        }

        private void AddFile(string fileName, out SWFFile swfFile)
        {
            string keyFilename = ConvertToKeyFormat(fileName);
            // When the key is missing, the default pair has a null Value, which marks a cache
            // miss.
            SWFEntry entry = swfFiles.SingleOrDefault(x => x.Key == keyFilename).Value;
            if (entry != null)
            {
                swfFile = entry.swfFile;
            }
            else
            {
                entry = new SWFEntry();

                entry.swfFile = new SWFFile(fileName);

                swfFiles.Add(keyFilename, entry);

                swfFile = entry.swfFile;

                // Maps each class name that has a definition to that definition. If two symbols
                // share a name, the one met first in symbolMapping's enumeration wins.
                foreach (int symbol in swfFile.symbolMapping.Keys)
                {
                    string className = swfFile.symbolMapping[symbol];
                    if (swfFile.definitions.ContainsKey(symbol))
                    {
                        CharacterDefinition definition = swfFile.definitions[symbol];
                        if (!entry.classMap.ContainsKey(className))
                        {
                            entry.classMap.Add(className, definition);
                        }

                    }

                }

            }
        }

        public CharacterDefinition GetDefinition(string className)
        {
            // Searches the files in dictionary order and returns the first match, or null if no
            // file defines the class.
            foreach (KeyValuePair<string, SWFEntry> entry in this.swfFiles)
            {
                CharacterDefinition definition = null;
                if (entry.Value.classMap.TryGetValue(className, out definition))
                {
                    return definition;
                }
            }
            return null;
        }

        public DisplayObject CreateDisplayObject(string className)
        {
            CharacterDefinition definition = GetDefinition(className);
            if (definition == null)
            {
                // A class name that is not found gives null rather than an exception.
                return null;
            }
            return definition.CreateInstance();
        }

        internal void QueueDirtyBitmapData(BitmapData bitmapData)
        {
            Diagnostic.Diagnostic.LogOnSecondarythread();

            if (!dirtyBitmapDatas.Contains(bitmapData))
                dirtyBitmapDatas.Add(bitmapData);
        }

        internal void RemoveDirtyBitmapData(BitmapData bitmapData)
        {
            Diagnostic.Diagnostic.LogOnSecondarythread();

            if (dirtyBitmapDatas.Contains(bitmapData))
                dirtyBitmapDatas.Remove(bitmapData);
        }

        internal void ProcessDirtyBitmapData()
        {
            // The set must not change during this loop, because modifying a HashSet while
            // enumerating it throws. The set is cleared only after every bitmap has rendered.
            foreach (var bitmapData in dirtyBitmapDatas)
            {
                bitmapData.RenderList(FlashEngine.GetMainRenderHandler());
            }
            dirtyBitmapDatas.Clear();
        }

        internal void RegisterTimer(Timer t)
        {
            activeTimers.Add(new WeakReference<Timer>(t));
        }

        internal void UpdateActiveTimers(Time deltaTime)
        {
            // Runs backwards so that RemoveAt(i) never shifts entries that have not been visited
            // yet.
            for (int i = activeTimers.Count -1; i >= 0; --i)
            {
                Timer t = null;
                if (activeTimers[i].TryGetTarget(out t) == false)
                {
                    activeTimers.RemoveAt(i);
                    continue;
                }

                try
                {
                    // A timer that throws an exception CanHandleException accepts is dropped from
                    // the list; other exceptions propagate to the caller.
                    t.Update(deltaTime);
                }
                catch (Exception e) when (ExceptionUtil.CanHandleException(e)) 
                {
                    //Avoid a bad exception in that timer causing others to not update.
                    activeTimers.RemoveAt(i);
                }
            }
        }
    }
}
