/*
 * Keeps a pool of preinstantiated copies of one template, created disabled and marked Pooled,
 * hands them out through Spawn and takes them back through Unspawn. Each pool entry wraps a
 * Task<GameObject>: synchronous creation runs that task inline, while asynchronous creation goes
 * through World.CreateObjectAsync, throttled by a semaphore shared by all pools. The inner
 * ObjectPool's factory receives only instancing options, so the choice between sync and async
 * creation is passed through a thread-local stack that is pushed around each change to the inner
 * pool's MinSize. In Recycle mode the oldest spawned object is taken back when none is free;
 * otherwise a bounded pool throws once it is exhausted.
 */
namespace Ixtarex.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Ixtarex.Templates;
    using Ixtarex.Util;

    public class GameObjectPool : IDisposable
    {
        /// <summary>
        /// Stack of per-thread flags: Preload pushes false and PreloadAsync pushes true while the
        /// inner pool fills up, and CreateGameObject peeks at the top. An empty stack, as during
        /// Spawn's TakeObject, means synchronous creation.
        /// </summary>
        private static System.Threading.ThreadLocal<Stack<bool>> asynchronous = new System.Threading.ThreadLocal<Stack<bool>>(() => new Stack<bool>());

        public struct PoolInstancingOptions
        {
            public bool SuspendCreate { get; set; }
        }

        /// <summary>
        /// One pool slot: the pending or finished creation of a single game object, plus the
        /// options it was created with.
        /// </summary>
        private class PooledGameObject : IDisposable
        {
            // Increase this value if is needed to spawn more objects simultaneously.
            private const int MaxConcurrentCreateAsync = 8;

            private World world;
            private TObject template;
            private System.Threading.CancellationTokenSource cancellation;

            public PooledGameObject(World world, TObject template, bool asynchronous, PoolInstancingOptions options)
            {
                this.world = world;
                this.template = template;
                this.spawnOptions = options;
                // The object is built as soon as the slot exists, either inline or started in the
                // background.
                this.Create(asynchronous, spawnOptions);
            }

            private void Create(bool asynchronous, PoolInstancingOptions? options)
            {
                // Create may only follow construction or Destroy, which clears Task; calling it
                // twice throws.
                if (this.Task != null)
                    throw new System.InvalidOperationException();

                // Pooled objects are created disabled, with ForceUnpooled and Unordered;
                // SuspendCreate is added only when the options ask for it.
                CreateOptions createOpts = CreateOptions.Disabled | CreateOptions.ForceUnpooled | CreateOptions.Unordered;
                if (options.HasValue) {
                    if (options.Value.SuspendCreate)
                        createOpts |= CreateOptions.SuspendCreate;
                }

                if (asynchronous)
                {
                    cancellation = new System.Threading.CancellationTokenSource();
                    Func<System.Threading.CancellationToken, Task<GameObject>> op = async (ct) => {
                        // The semaphore is static, so at most MaxConcurrentCreateAsync (8) async
                        // creations run at once across every pool.
                        await concurrentCreateAsyncs.WaitAsync();
                        try {
                            ct.ThrowIfCancellationRequested();
                            var gameObject = await world.CreateObjectAsync(template, null, null, null, createOpts, null, ct);
                            // A cancellation that arrives while creation is under way destroys the
                            // new object before throwing, so no half-pooled object is left behind.
                            if (ct.IsCancellationRequested) {
                                gameObject.Destroy();
                                ct.ThrowIfCancellationRequested();
                            }
                            gameObject.SetFlag(GameObject.FlagsType.Pooled, true);
                            return gameObject;
                        }
                        finally {
                            // Released in finally, so a cancelled or failed creation still frees
                            // its slot.
                            concurrentCreateAsyncs.Release();
                        }
                    };
                    this.Task = op(cancellation.Token);
                }
                else
                {
                    // The synchronous path still produces a Task<GameObject>, run inline, so
                    // callers handle both paths the same way; Result is ready when
                    // RunSynchronously returns.
                    this.Task = new Task<GameObject>(() => {
                        var gameObject = world.CreateObject(template, null, null, null, createOpts, null);
                        gameObject.SetFlag(GameObject.FlagsType.Pooled, true);
                        return gameObject;
                    });
                    this.Task.RunSynchronously();
                }
            }

            private void Destroy()
            {
                // Cancels any async creation that is still pending.
                if (cancellation != null)
                    MoreAsync.CancelAndDispose(ref cancellation);
                // Only a finished creation has an object to destroy; the Pooled flag is cleared
                // first.
                if (this.Task.Status == TaskStatus.RanToCompletion)
                {
                    var gameObject = this.Task.Result;
                    gameObject.SetFlag(GameObject.FlagsType.Pooled, false);
                    gameObject.Destroy();
                }
                this.Task = null;
                this.spawnOptions = null;
            }

            public void Dispose()
            {
                this.Destroy();
            }

            public bool IsAsynchronous {
                get { return cancellation != null; }
            }

            public Task<GameObject> Task { get; private set; }
            private PoolInstancingOptions? spawnOptions { get; set; }

            public GameObject GameObject
            {
                get {
                    // Async-pooled objects cannot be spawned while the world is loading; this
                    // throws InvalidOperationException instead.
                    if (IsAsynchronous && world.PlayMode == PlayMode.Loading)
                        throw new InvalidOperationException("Spawning an async-pooled object while loading world is not supported. World synchronization context will not be run.");
                    // When an async creation has not finished, it is abandoned and the object is
                    // rebuilt synchronously with the same options, so Task.Result below never
                    // waits on a background creation.
                    if (!Task.IsCompleted)
                    {
                        // Saved first because Destroy sets spawnOptions to null.
                        var options = spawnOptions;
                        Destroy();
                        Create(false, options);
                    }
                    return Task.Result;
                }
            }

            /// <summary>
            /// Stamped by Spawn with the world time; Recycle picks the entry with the smallest
            /// value.
            /// </summary>
            public Time SpawnDate { get; set; }

            private static System.Threading.SemaphoreSlim concurrentCreateAsyncs = new System.Threading.SemaphoreSlim(MaxConcurrentCreateAsync, MaxConcurrentCreateAsync);
        }

        private bool mandatory;
        private int maxSize;
        private readonly TObject template;
        private int minSize;
        private ObjectPool<PooledGameObject, PoolInstancingOptions> pool;

        public GameObjectPool(World world, TObject template)
        {
            this.World = world;
            this.Parent = null;
            if (template == null) {
                throw new ArgumentNullException("template");
            }
            this.template = template;
            // -1 means no upper bound, matching the check in Spawn.
            this.maxSize = -1;
            this.minSize = 0;
            this.mandatory = false;
            this.pool = new ObjectPool<PooledGameObject, PoolInstancingOptions>(CreateGameObject, DestroyGameObject);
            this.pool.AutoDispose = false;
            this.pool.MinSize = 0;
            this.pool.MaxSize = -1;
        }

        public bool Recycle { get; set; }
        /// <summary>
        /// Turning Mandatory off resets the limits to unbounded and zero minimum; resetting MinSize
        /// this way runs Preload again. Turning it on changes nothing else.
        /// </summary>
        public bool Mandatory {
            get { return mandatory; }
            set { 
                if (mandatory != value) {
                    mandatory = value;
                    if (!mandatory) {
                        MaxSize = -1;
                        MinSize = 0;
                    }
                }
            }
        }
        public TObject Template { get { return this.template; } }
        public int MinSize {
            get { return this.minSize; }
            // Any change fills the inner pool synchronously through Preload.
            set {
                if (this.minSize != value) {
                    this.minSize = value;
                    Preload();
                }
            }
        }
        /// <summary>
        /// Async version of the MinSize setter; it completes once every entry in the pool has
        /// finished creating.
        /// </summary>
        public async Task SetMinSizeAsync(int value)
        {
            if (this.minSize != value) {
                this.minSize = value;
                await PreloadAsync();
            }
        }
        
        public int MaxSize {
            get { return this.maxSize; }
            // Unlike MinSize, this is passed through on every set, with no change check.
            set {
                this.maxSize = value;
                this.pool.MaxSize = this.maxSize;
            }
        }
        public int UsedCount { get { return this.pool.UsedCount; } }

        public void ResetUsage()
        {
            this.pool.ResetUsage();
        }

        public void Dispose()
        {
            this.pool.Dispose();
        }

        private void Preload()
        {
            // The flag is pushed only for the duration of the MinSize assignment, because that
            // assignment is where the inner pool calls CreateGameObject.
            asynchronous.Value.Push(false);
            this.pool.MinSize = minSize;
            asynchronous.Value.Pop();
        }

        private async Task PreloadAsync()
        {
            asynchronous.Value.Push(true);
            this.pool.MinSize = minSize;
            asynchronous.Value.Pop();
            // Waits for the tasks of all entries, including those that existed before this call.
            await Task.WhenAll(this.pool.AllObjects.Select(x => x.Task).ToList());
        }

        private void Reset()
        {
            this.pool.Reset();
        }

        public void Clean()
        {
            this.pool.Clean();
        }

        private PooledGameObject CreateGameObject(PoolInstancingOptions opts)
        {
            Stack<bool> stack = asynchronous.Value;
            // Synchronous unless a preload running on this thread pushed true.
            bool useAsync = stack.Count > 0 && stack.Peek();
            return new PooledGameObject(World, Template, useAsync, opts);
        }

        private void DestroyGameObject(PooledGameObject pooledObject)
        {
            pooledObject.Dispose();
        }

        public GameObject Spawn(Vector3 position = default, PoolInstancingOptions options = default(PoolInstancingOptions))
        {
            return this.Spawn(position, null, options);
        }

        public GameObject Spawn(Vector3 position, Quaternion? rotation, PoolInstancingOptions options = default(PoolInstancingOptions)) { 
            PooledGameObject pooledObject = null;
            if (Recycle)
            {
                // A recycling pool with MaxSize 0 can never produce an object, so it throws.
                if (pool.MaxSize == 0)
                    throw new InvalidOperationException("Trying to recycle " + Template.SourceName + " from an empty pool");
                pooledObject = pool.TryTakeObject(options);
                while (pooledObject == null) {
                    // The oldest spawned entry is taken back and the take is retried until it
                    // succeeds. With entries spawned at times 1, 4 and 7, the one spawned at 1 is
                    // freed and reused.
                    pooledObject = pool.AllObjects.MinBy(x => x.SpawnDate);
                    Unspawn(pooledObject.GameObject);
                    pooledObject = pool.TryTakeObject(options);
                }
            }
            else
            {
                // Without Recycle, only a bounded pool with nothing free throws; with MaxSize -1,
                // TakeObject is left to supply an entry.
                if (pool.FreeCount == 0 && pool.MaxSize != -1)
                    throw new InvalidOperationException(string.Format("Pool upper limit '{0}' reached for object of type '{1}'", pool.MaxSize, Template.SourceName));
                pooledObject = pool.TakeObject(options);
            }

            // This getter may rebuild the object synchronously when its async creation is still
            // pending.
            GameObject gameObject = pooledObject.GameObject;
            pooledObject.SpawnDate = World.TotalTime;
            // Position is always set; rotation only when given, so otherwise the pooled object
            // keeps its previous rotation.
            gameObject.WorldPosition = position;
            if (rotation.HasValue)
                gameObject.LocalRotation = rotation.Value;
            return gameObject;
        }

        private bool UnspawnObject(PooledGameObject pooledObject)
        {
            // Only entries whose creation has finished can be returned; a null or pending entry
            // yields false.
            if (pooledObject != null && pooledObject.Task.Status == TaskStatus.RanToCompletion) {
                var gameObject = pooledObject.Task.Result;
                // The object is detached from its parent and disabled before going back to the
                // pool.
                gameObject.Parent = null;
                gameObject.Enabled = false;
                return pool.FreeObject(pooledObject);
            }
            return false;
        }

        /// <summary>
        /// Iterates over a copy, because freeing entries may change the pool's collection.
        /// </summary>
        public void UnspawnAll()
        {
            foreach (var pooledObject in this.pool.AllObjects.ToList())
                UnspawnObject(pooledObject);
        }

        /// <summary>
        /// Finds the pool from the object's template through its World, then does a linear search
        /// for the entry holding this object; returns false for objects without a template or pool.
        /// </summary>
        internal static bool Unspawn(GameObject gameObject)
        {
            if (gameObject.Template != null)
            {
                var pool = gameObject.World.GetGameObjectPool(gameObject.Template);
                if (pool != null)
                {
                    var pooledObject = pool.pool.AllObjects.FirstOrDefault(x => x.Task.Status == TaskStatus.RanToCompletion && x.Task.Result == gameObject);
                    return pool.UnspawnObject(pooledObject);
                }
            }
            return false;
        }

        public ObjectPoolUsageInfo UsageInfo => this.pool.UsageInfo;

        public GameObject Parent { get; set; }
        public World World { get; private set; }
    }
}
