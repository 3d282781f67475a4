using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Templates;
using Ixtarex.Util;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
    [Component("Network/Synchronization")]
    [KeepInHeadlessMode]
    public partial class SynchronizationComponent : Component
    {
        /// <summary>
        /// Reflection results per component type, shared by every instance and built lazily through
        /// GetSyncInfo; a concurrent dictionary because the cache is static.
        /// </summary>
        private static ConcurrentDictionary<Type, SyncInfo> componentsSyncInfo = new ConcurrentDictionary<Type, SyncInfo>();
        private static ConcurrentDictionary<Type, SyncMemberInfo> enabledPropertyCache = new ConcurrentDictionary<Type, SyncMemberInfo>();

        /// <summary>
        /// Server-only group, created in OnStart, of components whose type needs a network id or
        /// that are UnsynchronizableComponent, inactive ones included; it stays null on the client.
        /// </summary>
        protected ComponentGroup synchronizedComponentsGroup = null;
        /// <summary>
        /// Set at the end of each Synchronize pass and cleared in OnUpdate; with
        /// PreventMultipleSynchronizationPerFrame it lets a second pass in the same frame, outside
        /// constant update, return early.
        /// </summary>
        protected bool wasSynchronizeInFrame = false;
        private bool enableNetworkProfiling = false;

        [TemplateIgnore]
        internal Dictionary<int, object> CachedServerData = null;

        /// <summary>
        /// Incremented before use by AddRequest, so the first request id handed out is 1.
        /// </summary>
        private uint nextRequestId;
        /// <summary>
        /// Pending request contexts keyed by request id; SendResponse completes and removes an
        /// entry, and OnStop drops them all without a response.
        /// </summary>
        Dictionary<uint, RemoteRequestContext> Requests = new Dictionary<uint, RemoteRequestContext>();
        /// <summary>
        /// RPCs the server asked to run after loading; OnConstantUpdate drains them once message
        /// buffering ends.
        /// </summary>
        protected Queue<RPC> RPCToExecuteOnLoad = new Queue<RPC>();

        /// <summary>
        /// byId and byGameObject form a two-way map between network ids and objects; RegisterObject
        /// fills both, while _RemoveId and _RemoveObject each clear one side.
        /// </summary>
        private Dictionary<int, GameObject> byId = new Dictionary<int, GameObject>();
        /// <summary>
        /// Server-side subset of registered objects whose GameObjectSyncInfo reports them as
        /// synchronizable.
        /// </summary>
        private Dictionary<int, GameObject> byIdToSync = new Dictionary<int, GameObject>();
        /// <summary>
        /// Objects the next Synchronize pass will write; being sorted, they are written in
        /// ascending id order, and changes to it are made under a lock on this same dictionary.
        /// </summary>
        private SortedDictionary<int, GameObject> byIdToSyncDirty = new SortedDictionary<int, GameObject>();
        private Dictionary<GameObject, int> byGameObject = new Dictionary<GameObject, int>();
        /// <summary>
        /// Server-only per-object sync info, created in AddGameObject and removed in _RemoveId.
        /// </summary>
        private Dictionary<int, GameObjectSyncInfo> gameObjectSyncInfos = new Dictionary<int, GameObjectSyncInfo>();
        private SynchronizationFriendlyHashSet<GameObject> _inactiveObjects = null;

        /// <summary>
        /// Ids of objects whose last tracked component was removed; RemoveObjectsToDelete destroys
        /// them later, and adding a component back first cancels the entry.
        /// </summary>
        private List<int> toDelete = new List<int>();
        private SynchronizationFriendlyDictionary<int, GameObjectCreationSettings> objectsCreationSettings = null;
        /// <summary>
        /// Scratch stream reused for each member in SyncFromGameObject; because CacheValue writes
        /// only into an empty stream, a member is serialized once and the bytes are shared by every
        /// connection's stream.
        /// </summary>
        private BitStream cachedSerializedValue = null;
        private List<GameObject> onMapPersistents = new List<GameObject>();
        /// <summary>
        /// True only while the client applies creation-settings changes, so
        /// CanCreateSynchronizableObject lets the objects being built receive ids.
        /// </summary>
        private bool ProcessingCreationSettings = false;

        public event ErrorFunction OnError;

        protected LevelInfo levelPath;

        private bool paused = false;
        private bool isSynchronizationPaused = false;

        /// <summary>
        /// Turned on by a level load or OnStop and turned off at the next constant update; while
        /// on, received packets are copied into bufferedMessages instead of being handled.
        /// </summary>
        protected bool ShouldBufferMessage = false;
        private Queue<Connection.DataReceivedEventArgs> bufferedMessages = new Queue<Connection.DataReceivedEventArgs>();

        protected List<QueuedRPC> queuedRPC = new List<QueuedRPC>();
        private HashSet<GameObject> deactivatedObjects = new HashSet<GameObject>();

        /// <summary>
        /// Created for each reliable stream being applied and disposed when it finishes;
        /// OnLevelPathChanged cancels it so a stream still being read stops partway.
        /// </summary>
        protected CancellationTokenSource synchronizeCancellationToken;

        /// <summary>
        /// On the client, the timestamp of the last RPC packet written; on the server, that of the
        /// last RPC packet received. It is also handed to each SynchronizationStreams.
        /// </summary>
        public long LastRPCTimestamp;
        private Connection previousConnection;
        /// <summary>
        /// Snapshot of registered objects taken when a reliable stream is aborted; after the next
        /// successful stream, objects in it that are no longer registered are destroyed.
        /// </summary>
        private GameObject[] previousGameObjects;

        public event Action<Exception> SynchronizationException;

        /// <summary>
        /// This event is triggered when the synchronization is enabled on the Client / Server
        /// </summary>
        public event Action SynchronizationReady;

        /// <summary>
        /// This event is triggered when the synchronization is enabled on the Client / Server
        /// </summary>
        public event Action SynchronizationStarted;

        /// <summary>
        /// When true, the server's LevelInfo carries the serialized level, and OnLevelPathChanged
        /// builds the level from that text instead of loading the file.
        /// </summary>
        public bool ReflectLevelTemplate { get; set; } = false;

        public bool PreventMultipleSynchronizationPerFrame { get; set; } = false;
        /// <summary>
        /// When true, RPCs accumulate in shared packets that SendRPCNetworkPacket sends from
        /// OnUpdate and OnPostUpdate, instead of one packet being sent per RPC.
        /// </summary>
        public bool SendRPCOncePerUpdate { get; set; } = false;
        /// <summary>
        /// When true, a client holds back synchronization packets stamped earlier than its last
        /// sent RPC until a newer one arrives.
        /// </summary>
        public bool CheckRPCTimestamp { get; set; } = false;

        /// <summary>
        /// Context shared by every BitStream this component creates; it is set in OnCreate.
        /// </summary>
        public BitStream.BitStreamContext BitstreamContext { get; private set; }

        /// <summary>
        /// Client and Server are looked up in OnCreate and either may be null; IsClient and
        /// IsServer also require the found component to be enabled.
        /// </summary>
        protected ClientComponent Client;
        protected ServerComponent Server;

        public bool EnableNetworkProfiling { get => enableNetworkProfiling; set => this.NotifySet(ref enableNetworkProfiling, value); }

        /// <summary>
        /// On the client, replacing the set clears the old one while it is still subscribed, then
        /// unsubscribes it, and replays every member of the new set as an Add so those objects are
        /// disabled before later changes arrive. On the server, the only effect is marking
        /// cInactiveObjects dirty, and from then on every mutation does the same.
        /// </summary>
        private SynchronizationFriendlyHashSet<GameObject> inactiveObjects {
            get => _inactiveObjects;
            set {
                var old = _inactiveObjects;
                // Nothing runs unless NotifySet reports that the reference actually changed.
                if (this.NotifySet(ref _inactiveObjects, value))
                {
                    if (IsClient)
                    {

                        if (old != null)
                        {
                            old.Clear();
                            old.CollectionChanged -= InactiveObjects_CollectionChanged;
                        }
                        if (_inactiveObjects != null)
                        {
                            // The replay reuses the client Add handler, so members received with
                            // the set are switched off right away.
                            _inactiveObjects.ForEach(inactiveObject => InactiveObjects_CollectionChanged(_inactiveObjects, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, inactiveObject)));
                            _inactiveObjects.CollectionChanged += InactiveObjects_CollectionChanged;
                        }
                    }
                    else
                    {
                        if (old != null)
                        {
                            old.CollectionChanged -= InactiveObjects_CollectionChangedServer;
                        }
                        if(_inactiveObjects != null)
                        {
                            _inactiveObjects.CollectionChanged += InactiveObjects_CollectionChangedServer;
                        }

                        // Marks the synced wrapper dirty so the new set reaches clients on the
                        // next pass.
                        SetComponentPropertyDirty(this, "cInactiveObjects");
                    }
                }
            }
        }

        /// <summary>
        /// Drains the list from the front; an id that was queued twice resolves to no object the
        /// second time, so nothing more happens.
        /// </summary>
        private void RemoveObjectsToDelete() {
            while (toDelete.Count != 0)
            {
                RemoveGameObject(toDelete[0]);
                toDelete.RemoveAt(0);
            }
        }

        public bool AllowCreatingSynconizableObjectOnClient { get; set; } = false;

        /// <summary>
        /// Reliable synced view of LevelPath; a value received on the client passes through
        /// LevelPath, and OnPropertyChanged then reloads the level.
        /// </summary>
        [SyncReliable]
        virtual protected LevelInfo aLevelPath { get => LevelPath; set => LevelPath = value; }

        /// <summary>
        /// Reliable synced view of ObjectsCreationSettings; assigning a received dictionary on the
        /// client goes through the diffing setter.
        /// </summary>
        [SyncReliable]
        private SynchronizationFriendlyDictionary<int, GameObjectCreationSettings> bObjectsCreationSettings { get => ObjectsCreationSettings; set => ObjectsCreationSettings = value; }

        /// <summary>
        /// Reliable synced view of the inactive-object set; assigning it goes through the
        /// inactiveObjects setter.
        /// </summary>
        [SyncReliable]
        private SynchronizationFriendlyHashSet<GameObject> cInactiveObjects { get => inactiveObjects; set => inactiveObjects = value; }

        protected LevelInfo LevelPath {
            get => levelPath;
            set {
                this.NotifySet(ref levelPath, value);
            }
        }

        /// <summary>
        /// On the client, a non-null replacement is compared with the previous dictionary and the
        /// differences are replayed through the client change handler. For example, old keys {1, 2}
        /// and new keys {2, 3}, where entry 2 differs, produce Remove for 1, Add for 3 and Replace
        /// for 2. On the server, the new dictionary only gets the handler that marks it dirty.
        /// </summary>
        private SynchronizationFriendlyDictionary<int, GameObjectCreationSettings> ObjectsCreationSettings {
            get => objectsCreationSettings;
            set {
                if (objectsCreationSettings != value)
                {
                    if (IsClient)
                    {
                        // A null value on the client detaches both handlers and clears the field,
                        // but only when a dictionary was attached before.
                        if (value == null)
                        {
                            if (objectsCreationSettings != null)
                            {
                                objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChanged;
                                // Both handlers are detached because the instance may have been
                                // wired for either side.
                                objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChangedServer;
                                objectsCreationSettings = value;
                            }
                        }
                        else
                        {
                            var oldObjectCreationSettings = objectsCreationSettings;
                            if (objectsCreationSettings != null)
                            {
                                objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChanged;
                                objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChangedServer;
                            }
                            objectsCreationSettings = value;
                            if (value != null)
                            {
                                objectsCreationSettings.CollectionChanged += ObjectsCreationSettings_CollectionChanged;

                                // Find objects to remove
                                var keyToRemove = oldObjectCreationSettings.Keys.Except(value.Keys);
                                var toRemove = oldObjectCreationSettings.Where(x => keyToRemove.Contains(x.Key)).ToList();
                                ObjectsCreationSettings_CollectionChanged(objectsCreationSettings, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, toRemove));

                                // Find objects to add
                                var addedKeys = value.Keys.Except(oldObjectCreationSettings.Keys);
                                var toAdd = value.Where(x => addedKeys.Contains(x.Key)).ToList();
                                ObjectsCreationSettings_CollectionChanged(objectsCreationSettings, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, toAdd));

                                // find objects to move
                                var changedKey = value.Keys.Intersect(oldObjectCreationSettings.Keys).Where(key => value[key] != oldObjectCreationSettings[key]);
                                var toMove = value.Where(x => changedKey.Contains(x.Key)).ToList();
                                var oldMove = oldObjectCreationSettings.Where(x => changedKey.Contains(x.Key)).ToList();
                                ObjectsCreationSettings_CollectionChanged(objectsCreationSettings, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, toMove, oldMove));
                            }
                        }
                    }
                    else
                    {
                        // On the server, any later mutation of the dictionary only marks it dirty
                        // so it is sent again.
                        if (objectsCreationSettings != null) {
                            objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChangedServer;
                            objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChanged;
                        }
                        objectsCreationSettings = value;
                        if (objectsCreationSettings != null)
                        {
                            objectsCreationSettings.CollectionChanged += ObjectsCreationSettings_CollectionChangedServer;
                        }
                    }
                    // Runs on both sides, but SetComponentPropertyDirtyValue only acts when the
                    // world is a server.
                    SetComponentPropertyDirty(this, "bObjectsCreationSettings");
                }
            }
        }

        private void ObjectsCreationSettings_CollectionChangedServer(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetComponentPropertyDirty(this, "bObjectsCreationSettings");
        }

        /// <summary>
        /// Client handler that turns dictionary changes into object creation, reparenting or
        /// removal; ProcessingCreationSettings stays on during the dispatch so the objects built
        /// are allowed ids, and Move and Reset are ignored.
        /// </summary>
        private void ObjectsCreationSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ProcessingCreationSettings = true;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddNewObjects(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    MoveObjects(e.NewItems as IList);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveObjects(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
            ProcessingCreationSettings = false;
        }

        /// <summary>
        /// A change of LevelPath reloads the level and marks aLevelPath dirty so clients load it
        /// too; any other property changes nothing here.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(LevelPath):
                    OnLevelPathChanged();
                    SetComponentPropertyDirty(this, "aLevelPath");
                    break;
                case nameof(EnableNetworkProfiling):
                default:
                    break;
            }
        }


        protected virtual void OnLevelPathChanged()
        {
            // Stops a reliable stream still being applied to the old level and starts buffering,
            // so packets for the new level wait until the next constant update.
            synchronizeCancellationToken?.Cancel();
            ShouldBufferMessage = true;

            // Copies the loading flags carried by LevelInfo into the world before the load starts.
            World.CustomLevelArguments = new CustomLevelArguments() {
                FastLoad = levelPath.FastLoad,
                IgnoreExtendedNodes = levelPath.IgnoreExtendedNodes,
                DisableUntemplatedNodes = levelPath.DisableUntemplatedNodes,
            };

            // The template text is read as UTF-8, with the level path passed to the reader
            // alongside it.
            if (ReflectLevelTemplate && levelPath.LevelTemplate != null)
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(levelPath.LevelTemplate)))
                {
                    var reader = TemplateReader.FromStream(stream, levelPath.LevelPath);
                    var template = reader.ReadDefaultTemplate();
                    World.LoadLevelFromTemplate(template);
                }
            }
            else
            {
                World.LoadLevelFromFile(levelPath.LevelPath);
            }
            World.ConstantFramesInThisUpdate = 0;
        }

        /// <summary>
        /// Each item is an id and settings pair; ids that no longer resolve give a null object,
        /// which RemoveGameObject ignores.
        /// </summary>
        private void RemoveObjects(IList toRemove)
        {
            foreach (KeyValuePair<int, GameObjectCreationSettings> item in toRemove)
            {
                RemoveGameObject(GetGameObjectByNetworkId(item.Key));
            }
        }

        /// <summary>
        /// Builds the objects the server announced, under the ids it gave them: each is created
        /// suspended, registered, then finished, so that adding its components finds the id taken.
        /// </summary>
        private void AddNewObjects(IList toAdd)
        {
            // Ids already in byId are skipped, so a repeated Add does not create a second object.
            foreach (KeyValuePair<int, GameObjectCreationSettings> item in toAdd)
            {
                if (byId.ContainsKey(item.Key))
                {
                    continue;
                }

                var settings = item.Value;
                // An empty template name creates the object with no template.
                var template = string.IsNullOrEmpty(settings.Template) ? null : TemplateManager.Default.GetTemplate(settings.Template);
                // The parent falls back to the world root when none was sent or it does not
                // resolve to a game object.
                var parent = (settings.Parent?.Resolve() as GameObject) ?? World.Root;
                var options = CreateOptions.SuspendCreate | (settings.Disabled ? CreateOptions.Disabled : CreateOptions.None);
                var go = GameObject.Create(World, template, default(IntPtr), parent, settings.Name, settings.Position, settings.Rotation, options);

                byGameObject[go] = item.Key;
                byId[item.Key] = go;
                // Keeps locally assigned ids above those received; for example, receiving ids 0
                // and 7 leaves NextId at 8.
                NextId = Math.Max(NextId, item.Key + 1);
                go.FinishCreate();
            }
        }

        /// <summary>
        /// Only the parent is updated for replaced entries, and only when the reference can be
        /// resolved; other changed settings are not applied here.
        /// </summary>
        private void MoveObjects(IList toMove)
        {
            foreach (KeyValuePair<int, GameObjectCreationSettings> item in toMove)
            {
                if (item.Value.Parent.CanResolve)
                {
                    byId[item.Key].Parent = item.Value.Parent.Resolve() as GameObject;
                }
            }
        }

        /// <summary>
        /// Describes which level to load and how; each constructor call creates a new Guid Id, so
        /// two values for the same path still differ field by field.
        /// </summary>
        [DebuggerDisplay("{LevelPath}#{Id}")]
        public struct LevelInfo
        {
            public string LevelPath;
            public string LevelTemplate;
            public string Id;
            public bool FastLoad;
            public bool IgnoreExtendedNodes;
            public bool DisableUntemplatedNodes;
            public LevelInfo(string levelPath, World world = null, CustomLevelArguments levelArgs = null)
            {
                LevelPath = levelPath;
                Id = Guid.NewGuid().ToString();
                FastLoad = (levelArgs != null) ? levelArgs.FastLoad : false;
                IgnoreExtendedNodes = (levelArgs != null) ? levelArgs.IgnoreExtendedNodes : false;
                DisableUntemplatedNodes = (levelArgs != null) ? levelArgs.DisableUntemplatedNodes : false;

                // Only a server world snapshots itself into a template; it is stored as the text
                // from ToString("j").
                if (world?.IsServer == true)
                {
                    var template = world.SaveToTemplate();
                    LevelTemplate = template.ToString("j");
                }
                else
                {
                    LevelTemplate = null;
                }
            }
        }

        /// <summary>
        /// Per-connection settings; having an entry means that connection takes part in
        /// synchronization. The server adds entries in StartSynchronization and the client in
        /// SynchronizeFromStream.
        /// </summary>
        protected Dictionary<Connection, SynchronizationSettings> SyncSettings { get; set; } = new Dictionary<Connection, SynchronizationSettings>();

        /// <summary>
        /// Next id to hand out; it restarts at 0 in ResetNetworkIds and is raised by AddNewObjects
        /// past every id received.
        /// </summary>
        [TemplateIgnore]
        public int NextId { get; private set; } = 0;

        [TemplateIgnore]
        public SynchronizationState State { get; private set; } = SynchronizationState.OK;

        [LocalizationString]
        public string SynchronizationErrorTitle { get; set; } = Localization.GetKey("LBL_SYNCHRO_ERROR");

        [LocalizationString]
        public string SynchronizationErrorMsg { get; set; } = Localization.GetKey("MSG_SYNCHRO_ERROR");

        /// <summary>
        /// Counts as deterministic execution in InDeterministicWorld.
        /// </summary>
        [TemplateIgnore]
        public bool IsExecutingRPC { get; set; }

        /// <summary>
        /// When this flag is on the Synchronization component will send the last synchronization
        /// timestamp in order to not override already synchronized info on client.
        /// this will prevent RPC with outdated timestamp to perform unwanted actions on the client
        /// </summary>
        [TemplateIgnore]
        public bool AllowTimeStampSynchronization { get; set; } = true;

        [TemplateIgnore]
        public bool IsSynchronizationOwner { get => IsServer; }

        /// <summary>
        /// The flow is fixed to Free, so ControlsCommandFlow is true and OnUpdate zeroes constant
        /// frames only while Paused.
        /// </summary>
        public CommandFlowType CommandFlow { get => CommandFlowType.Free; }

        /// <summary>
        /// True on a client whose current client mode is not Offline; such a client does not assign
        /// ids to objects it creates itself unless CanCreateSynchronizableObject allows it.
        /// </summary>
        public bool IsServerSlave { get => IsClient && ClientModeExtension.GetClient(World)?.CurrentClientMode != ClientComponent.ClientMode.Offline; }

        public bool Verbose { get; set; } = false;

        public int SecondsDeviationAllowedForFrameValidation { get; set; } = 0;

        [TemplateIgnore]
        public bool Paused { get => paused; set => this.NotifySet(ref paused, value); }

        public bool ControlsCommandFlow => CommandFlow == CommandFlowType.Free;
        public bool IsServer => Server?.Enabled ?? false;
        public bool IsClient => Client?.Enabled ?? false;
        public bool IsConnected => (IsServer && (Server?.IsConnected ?? false)) || (IsClient && (Client?.IsConnected ?? false));

        public bool IsSynchronizationPaused { get => isSynchronizationPaused; set => this.NotifySet(ref isSynchronizationPaused, value); }
        /// <summary>
        /// In Transactional mode, Synchronize does nothing until this is set; dirty properties and
        /// queued RPCs set it, and a pass clears it.
        /// </summary>
        protected bool SynchronizationRequested { get; set; }
        public void RequestSynchronization()
        {
            SynchronizationRequested = true;
        }

        public SynchronizationMode Mode { get; set; } = SynchronizationMode.Transactional;

        public bool IgnoreSynchronizationTest { get; set; }
        public bool DirtyFlagCacheValidation { get; set; } = false;

        /// <summary>
        /// True while the world runs constant update, create, start, post-start, stop or destroy,
        /// while it is loading, or while an RPC executes.
        /// </summary>
        public bool InDeterministicWorld => (World.InConstantUpdate ||
        World.InCreate ||
        World.InStart ||
        World.InPostStart ||
        World.InStop ||
        World.InDestroy ||
        World.PlayMode == PlayMode.Loading ||
        IsExecutingRPC);

        virtual protected void OnSynchronizationStarted()
        {
            SynchronizationStarted?.Invoke();
        }

        virtual protected void OnSynchronizationReady()
        {
            SynchronizationReady?.Invoke();
        }

        virtual protected void OnSynchronizationException(Exception e)
        {
            this.SynchronizationException?.Invoke(e);
        }
        /// <summary>
        /// The first constant update after buffering started replays the held packets, raises
        /// SynchronizationReady, then runs the RPCs deferred until load, before the usual pass.
        /// </summary>
        public override void OnConstantUpdate()
        {
            base.OnConstantUpdate();
            if (ShouldBufferMessage)
            {
                // The flag must be cleared first: ProcessQueuedPackets stops whenever it is set,
                // and a replayed packet that starts another load sets it again and leaves the rest
                // queued.
                ShouldBufferMessage = false;
                ProcessQueuedPackets();
                OnSynchronizationReady();

                while (RPCToExecuteOnLoad.Count != 0)
                {
                    RPCToExecuteOnLoad.Dequeue().Execute();
                }
            }

            Synchronize();
        }

        /// <summary>
        /// Queued RPCs are flushed only when not buffering and either this is the server or the
        /// client's link is ready.
        /// </summary>
        public override void OnPostUpdate()
        {
            base.OnPostUpdate();

            if (!ShouldBufferMessage)
            {
                if (IsServer || (Client != null && Client.CurrentClientLink.IsReady))
                {
                    ProcessQueuedRPC();
                }
            }

            if (SendRPCOncePerUpdate)
            {
                SendRPCNetworkPacket();
            }
        }

        /// <summary>
        /// On the server, a reliable-only pass runs first so object state precedes the RPCs; when
        /// that pass returns false, the queue is kept for a later update. A client is not the owner
        /// and skips that pass.
        /// </summary>
        public void ProcessQueuedRPC()
        {
            if (queuedRPC.Count > 0)
            {
                RequestSynchronization();
                if (!IsSynchronizationOwner || Synchronize(true, false))
                {
                    // With no connected client, the whole queue is dropped instead of being
                    // written.
                    if (SceneExtentions.IsServer(World) && !Server.Connections.Any(x => x.IsConnected))
                    {
                        queuedRPC.Clear();
                        return;
                    }

                    while (queuedRPC.Count > 0)
                    {
                        var queue = queuedRPC.First();
                        var rpc = queue.RPC;
                        // RPCs whose component is gone are discarded.
                        if (rpc.Component == null)
                        {
                            queuedRPC.RemoveAt(0);
                            continue;
                        }
                        NetworkPacket packet = GetRPCNetworkPacket(rpc, queue.Source?.Channel);

                        // On a write failure, the stream is rewound to this position so the
                        // partial RPC leaves the packet; that RPC is removed and the exception
                        // stops the loop, leaving the rest queued.
                        var position = packet.BitStream.Tell();
                        try
                        {
                            packet.BitStream.Write(rpc);
                        }
                        catch (Exception e)
                        {
                            packet.BitStream.Seek(position);
                            queuedRPC.RemoveAt(0);
                            throw new SynchronizationException("Failed to send queuedRPC " + rpc.Name, e);
                        }
                        if (IsClient)
                        {
                            // The client remembers the packet's server-time timestamp for the
                            // CheckRPCTimestamp test on incoming synchronization packets.
                            LastRPCTimestamp = packet.Timestamp;
                        }

                        // RPCs answering a particular source go back on that source's channel, and
                        // all others are broadcast on the protocol chosen by rpc.Reliable; in
                        // batched mode, SendRPCNetworkPacket does the sending instead.
                        if (queue.Source != null && queue.Source.Channel != null)
                        {
                            if (!SendRPCOncePerUpdate)
                            {
                                SendPacket(packet, queue.Source.Channel);
                            }
                        }
                        else
                        {
                            if (!SendRPCOncePerUpdate)
                            {
                                SendPacket(packet, rpc.Reliable ? TransportProtocol.Reliable : TransportProtocol.Unreliable);
                            }
                        }
                        queuedRPC.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Deferred deletions wait while buffering, so objects are not destroyed while a level is
        /// loading.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            if (!ShouldBufferMessage)
            {
                RemoveObjectsToDelete();
            }

            if (!ControlsCommandFlow || Paused)
            {
                World.ConstantFramesInThisUpdate = 0;
            }

            if (SendRPCOncePerUpdate)
            {
                SendRPCNetworkPacket();
            }

            wasSynchronizeInFrame = false;
        }

        /// <summary>
        /// At this point Client and Server are not yet looked up, so IsClient is false and both
        /// synced collections start with their server-side handlers attached.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            ObjectsCreationSettings = new SynchronizationFriendlyDictionary<int, GameObjectCreationSettings>();
            inactiveObjects = new SynchronizationFriendlyHashSet<GameObject>();
            // The field is set directly, bypassing LevelPath, so no level load is triggered here.
            levelPath = new LevelInfo(World.CurrentLevelPath, ReflectLevelTemplate ? World : null);
            BitstreamContext = new BitStream.BitStreamContext(World, null, true);
            cachedSerializedValue = new BitStream(BitstreamContext, BitStream.AccessMode.Write);
            World.LoadingScene += World_LoadingScene;
            AllowTimeStampSynchronization = true;

            Client = ClientModeExtension.GetClient(World);
            Server = ServerExtensions.GetServer(World);
            if (Server != null)
            {
                Server.DataReceived += DataReceived;
                Server.ClosingConnection += Server_ClosingConnection;
                Server.PausingServer += Server_PausingConnection;
                Server.ResumingServer += Server_ResumingConnection;
                Server.ConnectionClosed += Server_ConnectionClosed;
            }
            if (Client != null)
            {
                Client.DataReceived += DataReceived;
                Client.Disconnected += Client_Disconnected;
                Client.LinkReady += Client_LinkReady;
                SynchronizationStarted += SynchronizationComponent_SynchronizationStarted;
            }
            // TypeID is enabled for the core library, the assembly holding Federation, and every
            // component assembly.
            TypeID.EnableAssembly(MoreReflection.Assembly(typeof(int)));
            TypeID.EnableAssembly(MoreReflection.Assembly(typeof(Federation)));
            foreach (var item in ComponentAssemblies.Assemblies)
            {
                TypeID.EnableAssembly(item);
            }
        }

        private void InactiveObjects_CollectionChangedServer(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetComponentPropertyDirty(this, "cInactiveObjects");
        }

        /// <summary>
        /// Client side: added objects that have a parent and are active are disabled; removed ones,
        /// and on Reset the ones the sender still holds, are enabled again. Objects without a
        /// parent are left alone.
        /// </summary>
        private void InactiveObjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (GameObject item in e.NewItems)
                    {
                        if (item != null && item.Parent != null && item.Active)
                        {
                            item.Enabled = false;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (GameObject item in e.OldItems)
                    {
                        if (item?.Parent != null)
                        {
                            item.Enabled = true;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (GameObject item in ((SynchronizationFriendlyHashSet<GameObject>)sender))
                    {
                        if (item?.Parent != null)
                        {
                            item.Enabled = true;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }

        }

        /// <summary>
        /// When the client link allows an unreliable channel, the server is asked to add this
        /// connection to unreliable synchronization.
        /// </summary>
        private void SynchronizationComponent_SynchronizationStarted()
        {
            if (IsClient && Client.CurrentClientLink.Settings.EnableUnreliableChannel)
            {
                StartUnreliableSynchronization();
            }
        }

        /// <summary>
        /// Drops the connection's delta caches and marks its dirty entries dirty again.
        /// </summary>
        private void Server_ClosingConnection(object sender, Connection e)
        {
            ClearSynchronizationCache(e);
        }

        /// <summary>
        /// Clearing the caches again means the next pass, requested here, writes full values for
        /// every member to this connection.
        /// </summary>
        private void Server_ResumingConnection(object sender, Connection e)
        {
            IsSynchronizationPaused = false;
            ClearSynchronizationCache(e);
            RequestSynchronization();
        }

        /// <summary>
        /// Pausing stops Synchronize entirely until the server resumes.
        /// </summary>
        private void Server_PausingConnection(object sender, Connection e)
        {
            IsSynchronizationPaused = true;
            ClearSynchronizationCache(e);
        }

        /// <summary>
        /// From the start of a scene load until the next constant update, incoming packets are held
        /// back.
        /// </summary>
        private void World_LoadingScene(object sender, EventArgs e)
        {
            ShouldBufferMessage = true;
        }

        /// <summary>
        /// Whether the client starts synchronization, and whether RPCs are included, follows the
        /// link's settings.
        /// </summary>
        private void Client_LinkReady(object sender, ClientLink e)
        {
            if (e.Settings.StartSynchronizationUponConnection)
            {
                StartSynchronization(e.Settings.StartRPCSynchronizationUponConnection);
            }
        }

        /// <summary>
        /// A disconnected client forgets every connection's settings and the packets it was
        /// holding.
        /// </summary>
        private void Client_Disconnected(object sender, EventArgs e)
        {
            SyncSettings.Clear();
            bufferedMessages.Clear();
        }

        /// <summary>
        /// Applies the per-connection clear to connections that are still open.
        /// </summary>
        public void ClearSynchronizationCache(bool clearCacheOnly = true)
        {
            var connections = SyncSettings.Keys.Where(x => x.State == Connection.ConnectionState.Opened).ToList();
            foreach (var item in connections)
            {
                ClearSynchronizationCache(item, clearCacheOnly);
            }
        }

        /// <summary>
        /// With clearCacheOnly, the connection keeps its settings but loses its delta contexts and
        /// gets fresh dirty entries, so everything is resent. Otherwise the settings are removed
        /// and the connection is no longer synchronized until StartSynchronization is called again.
        /// </summary>
        public void ClearSynchronizationCache(Connection connection, bool clearCacheOnly = true)
        {
            if (clearCacheOnly)
            {
                SynchronizationSettings settings;
                SyncSettings.TryGetValue(connection, out settings);
                settings?.Clear();
                ResetDirtyAttributeCacheForConnection(connection);
            }
            else
            {
                SyncSettings.Remove(connection);
            }
        }

        public override void OnStart()
        {
            // Ids restart at 0; on the client, World.SceneComponents is registered next, so it
            // takes id 0 unless it is the scene root.
            ResetNetworkIds();
            if (IsClient)
            {
                AddGameObject(World.SceneComponents);

                // Replaces the client's record of the level without going through LevelPath, so no
                // reload happens.
                if (levelPath.LevelPath != World.CurrentLevelPath)
                {
                    levelPath = new LevelInfo(World.CurrentLevelPath);
                }
            }
            else
            {
                // The predicate is evaluated per component type, so GetSyncInfo builds and caches
                // that type's reflection data.
                synchronizedComponentsGroup = World.GetGroup((type) => { return GetSyncInfo(type).NeedNetworkId || type == typeof(UnsynchronizableComponent); }, ComponentGroupOptions.IncludeInactives);
                // Components already present are passed through the added handler before
                // subscribing, so every one of them gets an id.
                synchronizedComponentsGroup.Components.ForEach(c =>
                {
                    SynchronizedComponentAdded(c, synchronizedComponentsGroup);
                });

                synchronizedComponentsGroup.ComponentAdded += SynchronizedComponentAdded;
                synchronizedComponentsGroup.ComponentRemoved += SynchronizedComponentRemoved;
                // Assigned to the field, so no reload or dirty notification follows from it.
                levelPath = new LevelInfo(World.CurrentLevelPath, ReflectLevelTemplate ? World : null, World.CustomLevelArguments);

                // Starts dirty tracking for components of objects already judged synchronizable.
                AddAllComponentPropertiesToDirtyAttributeCache();
            }

            Paused = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes from every event OnCreate subscribed to, on whichever of client and
            // server is present.
            World.LoadingScene -= World_LoadingScene;

            if (Server != null)
            {
                Server.DataReceived -= DataReceived;
                Server.ConnectionClosed -= Server_ConnectionClosed;
                Server.PausingServer -= Server_PausingConnection;
                Server.ResumingServer -= Server_ResumingConnection;
                Server.ClosingConnection -= Server_ClosingConnection;
            }

            if (Client != null)
            {
                Client.DataReceived -= DataReceived;
                Client.Disconnected -= Client_Disconnected;
                Client.LinkReady -= Client_LinkReady;
                SynchronizationStarted -= SynchronizationComponent_SynchronizationStarted;
            }
        }

        /// <summary>
        /// Returns -1 for null or unregistered objects, the value every caller treats as "no id".
        /// </summary>
        public int GetGameObjectNetworkId(GameObject go)
        {
            int id;
            if (go == null || !byGameObject.TryGetValue(go, out id))
            {
                id = -1;
            }
            return id;
        }

        public GameObject GetGameObjectByNetworkId(int id)
        {
            GameObject go = null;
            byId.TryGetValue(id, out go);
            return go;
        }

        /// <summary>
        /// Checks through the world's synchronization component, which is not necessarily this
        /// instance.
        /// </summary>
        public bool EnsureDeterministic()
        {
            // return true if inside deterministic code,
            // breakpoint here will signify that we are doing something
            // non deterministic inside a section that needs to be exactly replicated across instances
            return this.World.GetSynchronization().InDeterministicWorld;
        }

        /// <summary>
        /// Set the error
        /// </summary>
        /// <param name="module">is this a system error or a game error</param>
        /// <param name="errorCode"></param>
        /// <remarks>This is a RPC, IsServer need to be true</remarks>
        [Remote(net: true)]
        public void SetError(int module, int errorCode, string title = "", string message = "", string debugInfo = "", bool disconnect = true)
        {
            // When CheckAndInvoke returns true, the call was handled by the remote mechanism and
            // the local body is skipped.
            if (this.RemoteCall(true).CheckAndInvoke(module, errorCode, title, message, debugInfo, disconnect))
            {
                return;
            }

            // A client stops here, so only the server changes State and raises OnError.
            if (IsClient)
            {
                return;
            }

            if (IsServer && disconnect)
            {
                // Only errors that ask for a disconnect put the component into the Error state.
                State = SynchronizationState.Error;
            }

            OnError?.Invoke(this, module, errorCode, title, message, debugInfo, disconnect);

        }

        /// <summary>
        /// This function is called from the client to start the synchronization
        /// The Connection is added to the SyncSettings in Server
        /// </summary>
        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        public void StartSynchronization(bool enableRPC = true, RemoteSource source = null)
        {
            // Runs on the server for the calling connection; a call without a source channel does
            // nothing.
            if (this.RemoteCall().CheckAndInvoke(enableRPC))
            {
                return;
            }

            var connection = source?.Channel?.Connection;
            if (connection != null)
            {
                SynchronizationSettings settings;
                SyncSettings.TryGetValue(connection, out settings);
                // make sure we not overwrite initial settings
                if(settings == null)
                {
                    // Settings are created once per connection, and that connection is added to
                    // the dirty caches with every entry dirty so its first pass is complete.
                    SyncSettings[connection] = settings = new SynchronizationSettings(World);
                    AddConnectionToDirtyAttributeCache(connection);
                }

                // SynchronizationStarted is raised only the first time reliable synchronization is
                // turned on for the connection.
                if(!settings.SynchronizeReliable)
                {
                    OnSynchronizationStarted();
                    settings.SynchronizeReliable = true;
                }

                // The RPC flag is overwritten on every call, so a later call can switch RPCs off.
                settings.SynchronizeRPC = enableRPC;
            }
        }

        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        void StartUnreliableSynchronization(RemoteSource source = null)
        {
            // Sets the unreliable flag on the calling connection's existing settings, after
            // CheckAndInvoke has had its turn.
            if (this.RemoteCall().CheckAndInvoke())
            {
                return;
            }
            var connection = source?.Channel?.Connection;
            if (connection != null)
            {
                SynchronizationSettings settings;
                SyncSettings.TryGetValue(connection, out settings);
                settings.SynchronizeUnReliable = true;
            }
        }

        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        public void StartRPCSynchronization(RemoteSource source = null)
        {
            // Enables RPC delivery for the calling connection in its existing settings.
            if (this.RemoteCall().CheckAndInvoke())
            {
                return;
            }

            var connection = source?.Channel?.Connection;
            if (connection != null)
            {
                SynchronizationSettings settings;
                SyncSettings.TryGetValue(connection, out settings);
                settings.SynchronizeRPC = true;
            }
        }

        /// <summary>
        /// Pending deletions run first, while ids still resolve to objects; then every id map is
        /// emptied, the creation settings are cleared, and numbering restarts at 0.
        /// </summary>
        protected void ResetNetworkIds()
        {
            RemoveObjectsToDelete();

            byId.Clear();
            gameObjectSyncInfos.Clear();
            byIdToSync.Clear();
            byIdToSyncDirty.Clear();
            byGameObject.Clear();
            ObjectsCreationSettings.Clear();
            NextId = 0;
        }

        /// <summary>
        /// Allows an id when the object already has one, when this side is not a client following a
        /// server, while creation settings are being applied, when explicitly allowed, or while the
        /// world is loading.
        /// </summary>
        private bool CanCreateSynchronizableObject(GameObject go)
        {
            return GetGameObjectNetworkId(go) != -1 || !IsServerSlave || ProcessingCreationSettings || AllowCreatingSynconizableObjectOnClient || World.PlayMode == PlayMode.Loading;
        }

        /// <summary>
        /// Stops dirty tracking, then takes the component out of its object's sync info, which can
        /// schedule the object for deletion.
        /// </summary>
        protected void SynchronizedComponentRemoved(Component component, ComponentGroup group)
        {
            RemoveComponentPropertiesFromDirtyAttributeCache(component);
            RemoveComponent(component);
        }

        /// <summary>
        /// Registers the owning object when allowed; only synchronizable types and
        /// UnsynchronizableComponent are then added to the sync info and dirty caches.
        /// </summary>
        protected void SynchronizedComponentAdded(Component component, ComponentGroup group)
        {
            if (CanCreateSynchronizableObject(component.GameObject))
            {
                AddGameObject(component.GameObject);
            }

            var syncInfo = GetSyncInfo(component);
            if (syncInfo.Synchronizable || component is UnsynchronizableComponent)
            {
                AddComponent(component);
                AddComponentPropertiesToDirtyAttributeCache(syncInfo, component);
            }
        }

        /// <summary>
        /// Has an effect only for registered objects that have sync info, which exists on the
        /// server only.
        /// </summary>
        public void AllowSynchronization(GameObject go, bool allowSynchronization)
        {
            int id = GetGameObjectNetworkId(go);
            GameObjectSyncInfo goSyncInfo;
            if (id != -1 && gameObjectSyncInfos.TryGetValue(id, out goSyncInfo))
            {
                goSyncInfo.AllowSynchronization = allowSynchronization;
            }
        }

        private void AddComponent(Component component)
        {
            ChangeSyncInfo(component, true);
        }

        private void RemoveComponent(Component component)
        {
            ChangeSyncInfo(component, false);
        }

        /// <summary>
        /// For a registered object, adding a component cancels a scheduled deletion and removing
        /// the last one schedules it. For an unregistered object, removing its last
        /// UnsynchronizableComponent replays its id-needing components so it gets an id now.
        /// </summary>
        private void ChangeSyncInfo(Component component, bool addComponent)
        {
            var id = GetGameObjectNetworkId(component.GameObject);
            if (id != -1)
            {
                GameObjectSyncInfo goSyncInfo;
                if (gameObjectSyncInfos.TryGetValue(id, out goSyncInfo))
                {
                    if (addComponent)
                    {
                        goSyncInfo.AddComponent(component);
                        toDelete.Remove(id);
                    }
                    else
                    {
                        goSyncInfo.RemoveComponent(component);

                        if (!goSyncInfo.HasComponents)
                        {
                            toDelete.Add(id);
                        }
                    }
                }
            }
            else
            {
                if (!addComponent && component is UnsynchronizableComponent && component.GameObject.GetComponent<UnsynchronizableComponent>() == null)
                {
                    component.GameObject.Components.Where(c => GetSyncInfo(c.GetType()).NeedNetworkId)
                        .ForEach(c => SynchronizedComponentAdded(c, synchronizedComponentsGroup));
                }
            }
        }

        /// <summary>
        /// Buffering starts at once; the server unsubscribes from the group and drops all dirty
        /// tracking, then queued RPCs, ids, per-connection caches and pending requests are cleared,
        /// while connection settings are kept.
        /// </summary>
        public override void OnStop()
        {
            ShouldBufferMessage = true;
            if (IsServer)
            {
                if (synchronizedComponentsGroup != null)
                {
                    synchronizedComponentsGroup.ComponentAdded -= SynchronizedComponentAdded;
                    synchronizedComponentsGroup.ComponentRemoved -= SynchronizedComponentRemoved;
                }
                RemoveAllComponentPropertiesToDirtyAttributeCache();
            }

            queuedRPC.Clear();
            ResetNetworkIds();

            foreach (var settings in SyncSettings.Values)
            {
                settings.Clear();
            }

            Requests.Clear();
            base.OnStop();
        }

        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        public async Task RequestServerCommand(RPC command)
        {
            // The existing comment covers the permission check; for example, a Caller of Server
            // alone masks to None and so has its source validated.
            if (this.RemoteCall(true).CheckAndInvoke(command))
            {
                return;
            }
            // A command that only the server may call is refused when a peer sent it.
            if ((GetRPCAttribute(command.MethodId, command.Component.GetType()).Caller & ~RemoteAttribute.Permission.Server) == RemoteAttribute.Permission.None)
            {
                this.ValidateRestrictedCommandSource(command.Source, command.Name);
            }
            await command.ExecuteAsync();
        }

        /// <summary>
        /// Post-increment: the current value is returned, then NextId moves on by one.
        /// </summary>
        private int GetNextId()
        {
            int ret = NextId;
            NextId++;
            return ret;
        }

        protected void AddGameObject(GameObject go)
        {
            // Null objects and the scene root are never given an id.
            if (go?.IsSceneRoot ?? true)
            {
                return;
            }

            int id = GetGameObjectNetworkId(go);
            if (id == -1)
            {
                // Apart from a client following a server, objects carrying
                // UnsynchronizableComponent get no id.
                if (!IsServerSlave && go.GetComponent<UnsynchronizableComponent>() != null)
                {
                    return;
                }
                id = GetNextId();

                // The server creates the object's sync info, subscribes to it, and calls the
                // synchronizable handler once so the object starts in the right sets.
                if (IsServer)
                {
                    var goSyncInfo = new GameObjectSyncInfo(go, id);
                    gameObjectSyncInfos[id] = goSyncInfo;
                    goSyncInfo.StatusChanged += SyncInfo_StatusChanged;
                    goSyncInfo.SynchronizableChanged += SyncInfo_SynchronizableChanged;
                    SyncInfo_SynchronizableChanged(goSyncInfo, null);
                }

                // Registration also records the creation settings that clients use to build the
                // object.
                RegisterObject(go, id);
            }
        }

        /// <summary>
        /// Queues the component's object for the next pass; objects without an id are ignored.
        /// </summary>
        private void SyncDirtyComponent(Component component)
        {
            int id;
            if (component.GameObject != null && byGameObject.TryGetValue(component.GameObject, out id))
            {
                lock (AllSynchronizedDirtyObject)
                {
                    byIdToSyncDirty[id] = component.GameObject;
                }
            }
        }

        /// <summary>
        /// Keeps byIdToSync, the dirty set and the inactive set in line with the sync info: a
        /// synchronizable object joins the first two, and the inactive set too when it is not
        /// active, while a non-synchronizable one leaves all three.
        /// </summary>
        private void SyncInfo_SynchronizableChanged(GameObjectSyncInfo goSyncInfo, Component component)
        {
            var go = goSyncInfo.GameObject;
            var id = GetGameObjectNetworkId(go);

            if (goSyncInfo.IsSynchronizable)
            {
                byIdToSync[id] = go;
                lock (AllSynchronizedDirtyObject)
                {
                    byIdToSyncDirty[id] = go;
                }

                if (!go.Active)
                {
                    inactiveObjects.Add(go);
                }
            }
            else
            {
                byIdToSync.Remove(id);
                lock (AllSynchronizedDirtyObject)
                {
                    byIdToSyncDirty.Remove(id);
                }

                inactiveObjects.Remove(go);
            }
        }

        /// <summary>
        /// Moves the object in or out of the inactive set to match its Active state; when the set
        /// changed, entries whose object has lost its parent are purged.
        /// </summary>
        private void SyncInfo_StatusChanged(GameObjectSyncInfo syncInfo)
        {
            var go = syncInfo.GameObject;
            var changed = false;
            if (go.Active)
            {
                changed = inactiveObjects.Remove(go);
            }
            else
            {
                changed = inactiveObjects.Add(go);
            }
            if (changed)
            {
                cInactiveObjects.RemoveWhere(x => x.Parent == null);
            }
        }

        private void RegisterObject(GameObject go, int id)
        {
            byGameObject[go] = id;
            byId[id] = go;
            RegisterCreationSettings(go);
        }

        /// <summary>
        /// Records what a client needs to rebuild the object: template source name (empty when the
        /// template is not a TNode), name, parent reference, world position and rotation, and
        /// whether it is disabled.
        /// </summary>
        private void RegisterCreationSettings(GameObject go)
        {
            var value = new GameObjectCreationSettings();
            var id = GetGameObjectNetworkId(go);
            value.Template = (go.Template as TNode)?.SourceName ?? "";
            value.Name = go.Name;
            value.Parent = new UnresolvedGameObject(go.Parent);
            value.Position = go.WorldPosition;
            value.Rotation = go.WorldRotation;
            value.Disabled = !go.Enabled;

            // Stored under the object's id; on the server this raises the dirty handler, so the
            // entry is sent on the next pass.
            ObjectsCreationSettings[id] = value;
        }

        private void RemoveGameObject(int id)
        {
            RemoveGameObject(GetGameObjectByNetworkId(id));
        }

        /// <summary>
        /// Id maps are cleared before destruction; an unregistered object is still destroyed.
        /// </summary>
        virtual protected void RemoveGameObject(GameObject go)
        {
            _RemoveId(GetGameObjectNetworkId(go));
            _RemoveObject(go);
        }

        /// <summary>
        /// Removes the id from every id-keyed map and from the creation settings, which on the
        /// server tells clients to remove the object, then detaches the sync info handlers.
        /// </summary>
        protected void _RemoveId(int id)
        {
            if (id != -1)
            {
                byId.Remove(id);
                byIdToSync.Remove(id);
                byIdToSyncDirty.Remove(id);
                ObjectsCreationSettings.Remove(id);
                GameObjectSyncInfo goSyncInfo;
                if (gameObjectSyncInfos.TryGetValue(id, out goSyncInfo))
                {
                    inactiveObjects.Remove(goSyncInfo.GameObject);
                    goSyncInfo.StatusChanged -= SyncInfo_StatusChanged;
                    goSyncInfo.SynchronizableChanged -= SyncInfo_SynchronizableChanged;
                    gameObjectSyncInfos.Remove(id);
                    inactiveObjects.RemoveWhere(x => x.Parent == null);
                }
            }
        }

        /// <summary>
        /// Removes the object's id mapping and inactive entry, then destroys it.
        /// </summary>
        protected void _RemoveObject(GameObject go)
        {
            if (go != null)
            {
                inactiveObjects.Remove(go);
                byGameObject.Remove(go);
                go.Destroy();
            }
        }

        protected void ProcessQueuedPackets()
        {

            // The timestamp test is turned off while replaying, so held synchronization packets
            // are not buffered again by DataReceived, then the previous setting is restored.
            var i = CheckRPCTimestamp;
            CheckRPCTimestamp = false;
            // Replay stops as soon as a packet starts another load and turns buffering back on.
            while (bufferedMessages.Count != 0 && !ShouldBufferMessage)
            {
                DataReceived(this, bufferedMessages.Dequeue());
            }

            CheckRPCTimestamp = i;
        }

        /// <summary>
        /// Registers a pending request and returns its id for the matching response.
        /// </summary>
        public uint AddRequest(RemoteRequestContext request)
        {
            nextRequestId++;
            Requests[nextRequestId] = request;
            return nextRequestId;
        }

        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        internal async Task SendRequest(RPC rpc, uint id, RemoteSource source = null)
        {
            // Runs the requested RPC where it is executed and queues the answer to the caller.
            if (this.RemoteCall(true).CheckAndInvoke(rpc, id))
            {
                return;
            }

            await SendResponseAsync(rpc, id, source);
        }

        /// <summary>
        /// The result starts as Failed. A missing component or a cancellation gives Cancelled,
        /// success returns the RPC's value, and any other exception sends a message string as the
        /// value. The finally block queues a response in every case, addressed to the source, and
        /// the method returns true.
        /// </summary>
        internal async Task<bool> SendResponseAsync(RPC rpc, uint id, RemoteSource source)
        {
            object responseValue = null;
            var result = RemoteRequestContext.Response.ResponseCode.Failed;

            try
            {
                if (rpc.Component != null)
                {
                    // A request that only the server may make is refused when a peer sent it.
                    if ((GetRPCAttribute(rpc.MethodId, rpc.Component.GetType()).Caller & ~RemoteAttribute.Permission.Server) == RemoteAttribute.Permission.None)
                    {
                        this.ValidateRestrictedCommandSource(source, rpc.Name);
                    }
                    responseValue = await rpc.ExecuteAsync();
                    result = RemoteRequestContext.Response.ResponseCode.Success;
                }
                else
                {
                    result = RemoteRequestContext.Response.ResponseCode.Cancelled;
                }
            }
            catch (OperationCanceledException )
            {
                result = RemoteRequestContext.Response.ResponseCode.Cancelled;
            }
            catch (Exception )
            {
                var message = "Fail to execute async rpc " + rpc.Name;
                responseValue = message;
            }
            finally
            {
                QueueRPC(new RPC("SendResponse", this, new object[] { new RemoteRequestContext.Response(result, responseValue, id) }), source);
            }
            return true;
        }

        /// <summary>
        /// On a server with no connection, the RPC is dropped rather than queued.
        /// </summary>
        internal void QueueRPC(RPC rpc, RemoteSource source = null)
        {
            if (IsServer && !IsConnected)
            {
                // don't send queued up rpc's to a client without connection.
                return;
            }
            queuedRPC.Add(new QueuedRPC(rpc, source));
        }

        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        internal void SendResponse(RemoteRequestContext.Response response, RemoteSource context = null)
        {
            // The response completes and removes its request; unknown ids, such as a second
            // response for the same id, are ignored.
            this.ValidateRestrictedCommandSource(context);
            if (Requests.ContainsKey(response.Id))
            {
                Requests[response.Id].SetResponse(response);
                Requests.Remove(response.Id);
            }
        }

        private Dictionary<int, GameObject> AllSynchronizedObject { get => byIdToSync; }
        private SortedDictionary<int, GameObject> AllSynchronizedDirtyObject { get => byIdToSyncDirty; }

        private Dictionary<int, GameObject> AllObject { get => byId; }

        protected bool TestSynchronizeReliable()
        {
            return true;
        }

        /// <summary>
        /// start synchronization
        /// </summary>
        /// <returns>true if synchronized successfully, false otherwise</returns>
        bool Synchronize(bool reliable = true, bool unreliable = true)
        {
            // Because && binds tighter than ||, the last test is Transactional mode without a
            // pending request; any one of the four conditions returns false with nothing sent.
            if (!IsSynchronizationOwner || !IsConnected || IsSynchronizationPaused || Mode == SynchronizationMode.Transactional && !SynchronizationRequested)
            {
                if (Mode == SynchronizationMode.Transactional &&
                    !SynchronizationRequested && MainLoop.IsEditor && !IgnoreSynchronizationTest)
                {
                    TestSynchronizeReliable();
                }
                return false;
            }

            /**
             * Because constant update is called differently for standalone client, we need to prevent .
             * The server will skip a synchronization tick by sending the allready created syncstream. 
             **/
            if (PreventMultipleSynchronizationPerFrame && wasSynchronizeInFrame && !World.InConstantUpdate)
            {
                // Reports success without writing anything new in this frame.
                return true;
            }

            // The request is consumed before writing, so changes made during the pass request
            // another one.
            SynchronizationRequested = false;

            RemoveObjectsToDelete();
            List<SynchronizationStreams> allStreams = new List<SynchronizationStreams>();

            // One set of streams is built for each opened connection that has settings.
            var connections = SyncSettings.Where(x => x.Key.State == Connection.ConnectionState.Opened).ToArray();
            foreach (KeyValuePair<Connection, SynchronizationSettings> setting in connections)
            {
                allStreams.Add(new SynchronizationStreams(World, setting.Key, setting.Value, reliable, unreliable, LastRPCTimestamp));
            }

            // Each dirty object is written, in id order, into every connection's streams under the
            // dirty-set lock.
            lock (AllSynchronizedDirtyObject)
            {
                foreach (KeyValuePair<int, GameObject> syncGameObject in AllSynchronizedDirtyObject)
                {
                    allStreams.ForEach(x => x.BeginWritingGameObject(syncGameObject.Key));
                    SyncFromGameObject(syncGameObject.Key, syncGameObject.Value, allStreams, World.LevelCancellationToken);
                    allStreams.ForEach(x => x.FinishWritingGameObject(this));
                }

                bool ret = false;
                foreach (var item in allStreams)
                {
                    if (item.ReliableSyncPacket != null)
                    {
                        ret = SendPacket(item.ReliableSyncPacket, item.Connection, TransportProtocol.Reliable);
                    }
                    if (item.UnreliableSyncPacket != null)
                    {
                        ret = SendPacket(item.UnreliableSyncPacket, item.Connection, TransportProtocol.Unreliable) || ret;
                    }
                }

                // After a send reports success, objects whose sync info sets SyncOnlyIfDirty leave
                // the dirty set; the others stay and are written on every pass.
                if (ret)
                {
                    foreach (var key in AllSynchronizedDirtyObject.Where(x => gameObjectSyncInfos[byGameObject[x.Value]].SyncOnlyIfDirty).Select(x => x.Key).ToList())
                    {
                        byIdToSyncDirty.Remove(key);
                    }
                }
            }

            wasSynchronizeInFrame = true;

            // Returns true once a pass ran, whether or not a packet was sent.
            return true;
        }

        private bool SynchronizeFromStream(BitStream stream, IChannel channel, bool reliable = false)
        {
            // The first packet from a connection creates its settings, and on a client it also
            // raises SynchronizationStarted.
            if (!SyncSettings.ContainsKey(channel.Connection))
            {
                SyncSettings[channel.Connection] = new SynchronizationSettings(World);
                if (IsClient)
                {
                    OnSynchronizationStarted();
                }
            }

            if (reliable)
            {
                // Each reliable stream gets its own token source, which OnLevelPathChanged can
                // cancel.
                synchronizeCancellationToken = new CancellationTokenSource();
            }

            var ct = synchronizeCancellationToken?.Token ?? CancellationToken.None;
            try
            {
                BitStream bufferStream;
                try
                {
                    bufferStream = new BitStream(BitstreamContext, BitStream.AccessMode.Write);
                    // Each entry is an object id, a size read with ReadInt(3), then a byte array
                    // that is reopened as its own read stream.
                    while (stream.CanRead<int>())
                    {
                        var key = stream.ReadInt();
                        var size = stream.ReadInt(3);

                        bufferStream.OpenStream(stream.Read<byte[]>(), size, BitStream.AccessMode.Read);
                        var go = GetGameObjectByNetworkId(key);
                        if (go != null)
                        {
                            try
                            {
                                SyncToGameObject(key,
                                                 go,
                                                 bufferStream,
                                                 SyncSettings[channel.Connection],
                                                 reliable,
                                                 ct);
                            }
                            catch (Exception e)
                            {
                                // Errors in reliable streams are rethrown as
                                // SynchronizationException; errors in unreliable ones are
                                // swallowed and reading continues.
                                if (reliable)
                                {
                                    throw new SynchronizationException($"Exception while synchronizing from reliable stream for fedId '{channel?.Connection?.FedId}' GameObject: '{go.Path}' ExceptionType: '{e.GetType()}'", e);
                                }
                            }
                        }
                        else
                        {
                            // An id that does not resolve is fatal for a reliable stream and
                            // skipped in an unreliable one.
                            if (reliable)
                            {
                                throw new SynchronizationException($"Error while reading synchronization stream. Object {key} cannot be resolved for fedId '{channel?.Connection?.FedId}'");
                            }
                        }
                        // Cancellation returns false, which ProcessSynchronizationMessage treats
                        // as an aborted stream to be replayed later.
                        if (ct.IsCancellationRequested)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (reliable)
                    {
                        throw new SynchronizationException($"exception while synchronizing from reliable stream for fedId '{channel?.Connection?.FedId}'", e);
                    }
                }
                return true;
            }
            finally
            {
                if (reliable)
                {
                    synchronizeCancellationToken?.Dispose();
                    synchronizeCancellationToken = null;
                }
            }
        }

        /// <summary>
        /// Yields each enabled component of the object with the connections it should be written
        /// to; components left with no connection are skipped.
        /// </summary>
        protected IEnumerable<KeyValuePair<Component, List<SynchronizationStreams>>> AllComponentToSyncFrom(GameObject go, List<SynchronizationStreams> streams)
        {
            if (go == null)
            {
                yield break;
            }

            var components = go.Components;
            // On this component's own object, this component is written first, and OrderBy keeps
            // the order of the others.
            if (go == GameObject)
            {
                components = go.Components.OrderBy(c => c == this ? 0 : 1);
            }

            foreach (var component in components)
            {
                if (!component.Enabled)
                {
                    continue;
                }

                ISynchronizable synchronizable = component as ISynchronizable;
                List<SynchronizationStreams> componentStreams = null;
                if (synchronizable != null)
                {
                    // ISynchronizable components choose per connection; other components go to
                    // every stream.
                    componentStreams = streams.Where(x => synchronizable.SynchronizeForConnection(x.Connection)).ToList();
                }
                else
                {
                    componentStreams = streams;
                }

                if (IsComponentUsingDirtyAttributeCache(component))
                {
                    // Components using the dirty cache are written only to connections where they
                    // are marked dirty.
                    componentStreams = componentStreams.Where(x => IsComponentDirtyForConnection(component, x.Connection)).ToList();
                }

                if (componentStreams?.Count != 0)
                {
                    yield return new KeyValuePair<Component, List<SynchronizationStreams>>(component, componentStreams);
                }
            }
        }


        /// <summary>
        /// Reads pairs of component type and index; the index picks the nth component of that type
        /// on the object, counting from 0. When there are not enough, one component is added; for
        /// example, index 1 with a single match leaves currIndex at 0, so a new component is added
        /// and used.
        /// </summary>
        private IEnumerable<Component> AllComponentToSyncTo(GameObject go, BitStream stream)
        {
            if (go == null)
            {
                yield break;
            }

            while (stream.CanRead<Type>())
            {
                var componentType = stream.Read<Type>();
                var index = stream.ReadInt();
                var currIndex = -1;
                foreach (var c in go.Components)
                {
                    if (c.GetType() == componentType)
                    {
                        if (index == ++currIndex)
                        {
                            yield return c;
                            break;
                        }
                    }
                }

                if (index != currIndex)
                {
                    var component = go.AddComponent(componentType);
                    yield return component;
                }
            }
        }

        /// <summary>
        /// Members are read in SyncMembers order, which must match the writer's order. A reliable
        /// stream carries only reliable members, each led by a dirty bool and, when a
        /// per-connection cache exists, by a full-or-delta bool; an unreliable stream carries only
        /// unreliable members, with no flags.
        /// </summary>
        private void SyncToGameObject(int key, GameObject go, BitStream stream, SynchronizationSettings settings, bool reliable, CancellationToken ct)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            foreach (var component in AllComponentToSyncTo(go, stream))
            {
                Dictionary<FieldOrPropertyInfo, ISerializationContext> bitstreamCache = null;
                var info = GetSyncInfo(component);
                foreach (SyncMemberInfo syncInfo in info.SyncMembers)
                {
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }

                    FieldOrPropertyInfo fieldOrProp = syncInfo.FieldOrProperty;
                    SyncAttribute syncAttribute = syncInfo.SyncAttribute;

                    if (syncAttribute.Reliable)
                    {
                        if (reliable)
                        {
                            if (bitstreamCache == null)
                            {
                                bitstreamCache = settings?.GetCacheForComponent(component);
                            }
                            if (stream != null && stream.ReadBool())
                            {
                                object value;

                                if (bitstreamCache != null)
                                {
                                    var fullBitstream = stream.ReadBool();
                                    bool supportsDeltaSynchronization = stream.SupportsDeltaSynchronization(fieldOrProp.FieldOrPropertyType);

                                    if (fullBitstream || !supportsDeltaSynchronization)
                                    {
                                        // A full value resets the delta context for types that
                                        // support delta, so later packets can send deltas against
                                        // it.
                                        value = stream.Read(fieldOrProp.FieldOrPropertyType, syncAttribute.Bits);
                                        value = UnresolvedReference.ResolveAndSetValue(component, value, fieldOrProp);

                                        if (supportsDeltaSynchronization)
                                        {
                                            ISerializationContext serializationContext;
                                            if (bitstreamCache.ContainsKey(fieldOrProp))
                                            {
                                                serializationContext = bitstreamCache[fieldOrProp];
                                            }
                                            else
                                            {
                                                serializationContext = bitstreamCache[fieldOrProp] = stream.MakeSerializationContext(fieldOrProp.FieldOrPropertyType);
                                            }
                                            serializationContext.Initialize(value, fieldOrProp.FieldOrPropertyType);
                                        }
                                    }
                                    else
                                    {
                                        // A delta read relies on the context created by an earlier
                                        // full value for this member.
                                        value = stream.ReadDelta(fieldOrProp.FieldOrPropertyType, bitstreamCache[fieldOrProp], syncAttribute.Bits);
                                        value = UnresolvedReference.ResolveAndSetValue(component, value, fieldOrProp);
                                    }
                                }
                                else
                                {
                                    value = stream.Read(fieldOrProp.FieldOrPropertyType, syncAttribute.Bits);
                                }
                            }
                        }
                    }
                    else if (!reliable)
                    {
                        object value = stream.Read(fieldOrProp.FieldOrPropertyType, syncAttribute.Bits);
                        UnresolvedReference.ResolveAndSetValue(component, value, fieldOrProp);
                    }
                }
            }
        }

        /// <summary>
        /// With the Conditional attribute, calls to these methods are removed unless
        /// ENABLE_PROFILER is defined.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public void PushEvent(string name)
        {
        }

        [Conditional("ENABLE_PROFILER")]
        public void PopEvent()
        {
        }

        [Conditional("ENABLE_PROFILER")]
        public void EnableProfiling(BitStream stream, bool enable)
        {
            if (stream != null)
            {
                stream.EnableProfiling = EnableNetworkProfiling && enable;
            }
        }

        /// <summary>
        /// For each component, each member's value is read once. For every target connection, it is
        /// written into that connection's buffer led by a dirty bool and, when dirty and cached, a
        /// full-or-delta bool. Streams that received a dirty member then get the component type, id
        /// and buffer.
        /// </summary>
        private void SyncFromGameObject(int key, GameObject go, List<SynchronizationStreams> allStreams, CancellationToken ct)
        {

            HashSet<SynchronizationStreams> hasCreated = new HashSet<SynchronizationStreams>();
            foreach (var componentPerStream in AllComponentToSyncFrom(go, allStreams))
            {
                var enabled = componentPerStream.Key.Active;
                var component = componentPerStream.Key;
                var curStreams = componentPerStream.Value;

                hasCreated.Clear();
                // Each stream's buffer is emptied so it holds only this component's members.
                curStreams.ForEach(x => x.BufferStream.Clear());
                SyncInfo syncInfo = GetSyncInfo(component);

                // This starts true, so the first unreliable member of an active component is
                // preceded by the type and id header.
                bool first = !enabled || true;
                foreach (SyncMemberInfo item in syncInfo.SyncMembers)
                {
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }

                    FieldOrPropertyInfo fieldOrProp = item.FieldOrProperty;
                    SyncAttribute syncAttribute = item.SyncAttribute;

                    int? bits = syncAttribute.Bits;
                    // Cleared for each member, so CacheValue serializes the current value at most
                    // once and every stream reuses the bytes.
                    cachedSerializedValue.Clear();

                    object value = fieldOrProp.GetValue(component);
                    var type = fieldOrProp.FieldOrPropertyType;

                    if (syncAttribute.Reliable)
                    {
                        foreach (var streams in curStreams)
                        {
                            if (streams.ReliableStream != null)
                            {
                                bool propertyIsDirty = true;
                                bool supportsDeltaSynchronization  = streams.ReliableStream.SupportsDeltaSynchronization(type);
                                BitStream originalValue = streams.BufferStream;
                                Dictionary<FieldOrPropertyInfo, ISerializationContext> bitstreamCache = streams.Settings?.GetCacheForComponent(component);

                                // Without stream comparison, dirtiness comes from the
                                // per-connection flag set by property notifications.
                                if (!syncAttribute.UseStreamCompare)
                                {
                                    propertyIsDirty = IsPropertyMemberDirtyForConnection(component, fieldOrProp.Name, streams.Connection);
                                }

                                if (!supportsDeltaSynchronization)
                                {
                                    if (syncAttribute.UseStreamCompare || DirtyFlagCacheValidation)
                                    {
                                        CacheValue(bits, value, type);
                                    }
                                }

                                if (!supportsDeltaSynchronization && DirtyFlagCacheValidation && !syncAttribute.UseStreamCompare)
                                {
                                    bool hasChanged = !bitstreamCache.ContainsKey(fieldOrProp) || ((bitstreamCache[fieldOrProp] as BitStream.SerializationContextBitstreamDeltaCache)?.Bitstream != cachedSerializedValue);

                                    if (propertyIsDirty != hasChanged)
                                    {
                                        // use this if to break when the propertyDirty cache input is inconsistent, revert back to streamCompare if this happens in a critical case
                                    }
                                }

                                // With stream comparison and an existing context, dirtiness comes
                                // from comparing the serialized bytes, or the raw value for
                                // contexts that are not bitstream caches. Without a context the
                                // member stays dirty, so its first write is full.
                                if (syncAttribute.UseStreamCompare && bitstreamCache?.ContainsKey(fieldOrProp) == true)
                                {
                                    if (bitstreamCache[fieldOrProp] is BitStream.SerializationContextBitstreamDeltaCache)
                                    {
                                        CacheValue(bits, value, type);
                                        propertyIsDirty = bitstreamCache[fieldOrProp].DidValueChange(cachedSerializedValue);
                                    }
                                    else
                                    {
                                        propertyIsDirty = bitstreamCache[fieldOrProp].DidValueChange(value);
                                    }
                                }

                                // The dirty bool is written for every member and connection,
                                // matching the ReadBool in SyncToGameObject.
                                originalValue.WriteBool(propertyIsDirty);

                                if (propertyIsDirty)
                                {
                                    if (bitstreamCache != null)
                                    {
                                        ISerializationContext serializationContext = null;

                                        // When the context says a full write is required, it is
                                        // dropped so the code below writes a full value.
                                        if (supportsDeltaSynchronization && bitstreamCache.TryGetValue(fieldOrProp, out serializationContext) && serializationContext.IsFullWriteRequired(value))
                                        {
                                            bitstreamCache.Remove(fieldOrProp);
                                        }
                                        // True when no context exists; for example, the first pass
                                        // writes true and a full value, while later passes for
                                        // delta types write false and a delta.
                                        var containsCache = !bitstreamCache.ContainsKey(fieldOrProp);
                                        // write if full value
                                        originalValue.WriteBool(containsCache);

                                        // Marks this stream as needing the component header at the
                                        // end.
                                        hasCreated.Add(streams);
                                        if (!supportsDeltaSynchronization)
                                        {
                                            if (syncAttribute.UseStreamCompare)
                                            {
                                                if (!bitstreamCache.ContainsKey(fieldOrProp))
                                                {
                                                    bitstreamCache[fieldOrProp] = streams.ReliableStream.MakeSerializationContext(type);
                                                }
                                                CacheValue(bits, value, type);
                                                bitstreamCache[fieldOrProp].Initialize(cachedSerializedValue, fieldOrProp.FieldOrPropertyType);
                                                originalValue.Write(cachedSerializedValue);
                                            }
                                            else
                                            {
                                                WriteAndCacheValue(bits, value, type, originalValue);
                                                // In the editor, contexts are also kept for types
                                                // without delta support.
                                                if (MainLoop.IsEditor)
                                                {
                                                    if (!bitstreamCache.ContainsKey(fieldOrProp))
                                                    {
                                                        bitstreamCache[fieldOrProp] = streams.ReliableStream.MakeSerializationContext(type);
                                                    }
                                                    object initValue = value;
                                                    if (bitstreamCache[fieldOrProp] is BitStream.SerializationContextBitstreamDeltaCache)
                                                    {
                                                        initValue = cachedSerializedValue;
                                                    }
                                                    bitstreamCache[fieldOrProp].Initialize(initValue, fieldOrProp.FieldOrPropertyType);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Delta types get a full write and a new context the
                                            // first time, then deltas against that context.
                                            if (!bitstreamCache.ContainsKey(fieldOrProp))
                                            {
                                                WriteAndCacheValue(bits, value, type, originalValue);
                                                bitstreamCache[fieldOrProp] = streams.ReliableStream.MakeSerializationContext(type);
                                                object initValue = value;
                                                if (bitstreamCache[fieldOrProp] is BitStream.SerializationContextBitstreamDeltaCache)
                                                {
                                                    initValue = cachedSerializedValue;
                                                }
                                                bitstreamCache[fieldOrProp].Initialize(initValue, fieldOrProp.FieldOrPropertyType);
                                            }
                                            else
                                            {
                                                originalValue.WriteDelta(value, type, bitstreamCache[fieldOrProp]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        WriteAndCacheValue(bits, value, type, originalValue);
                                    }
                                }
                            }
                        }
                        // The property's dirty flag is cleared for every connection once all
                        // streams have been written.
                        if (!syncAttribute.UseStreamCompare)
                        {
                            SetComponentPropertyDirtyValue(component, fieldOrProp.Name, false);
                        }
                    }
                    else
                    {
                        // Unreliable members are written only for active components.
                        if (enabled)
                        {
                            // The unreliable stream is allways empty except for the first snapshot
                            foreach (SynchronizationStreams streams in curStreams.Where(x => x.UnreliableStream != null))
                            {
                                if (first)
                                {
                                    streams.UnreliableStream.Write(component.GetType()); // write type first
                                    streams.UnreliableStream.WriteInt(component.GetNetworkId()); // write index
                                }
                                streams.UnreliableStream.Write(value, type, bits);
                            }
                            first = false;
                        }
                    }
                }
                // The header is written only after the buffer is known to hold something, and the
                // reader expects type, index and members in that order.
                foreach (var streams in hasCreated)
                {
                    streams.ReliableStream.Write(component.GetType()); // write type first
                    streams.ReliableStream.WriteInt(component.GetNetworkId()); // write index
                    streams.ReliableStream.Write(streams.BufferStream);
                }
                // Clears the component-level dirty flag for every connection after it has been
                // written.
                SetComponentDirtyValue(component, false);
            }
        }

        private void WriteAndCacheValue(int? bits, object value, Type type, BitStream bufferStream)
        {
            CacheValue(bits, value, type);
            bufferStream.Write(cachedSerializedValue);
        }

        /// <summary>
        /// Serializes only into an empty scratch stream; within one member, later calls reuse the
        /// bytes already there.
        /// </summary>
        private void CacheValue(int? bits, object value, Type type)
        {
            if (cachedSerializedValue.IsEmpty)
            {
                cachedSerializedValue.Write(value, type, bits);
            }
        }

        /// <summary>
        /// Defers the RPC until the next constant update that ends buffering; the context source is
        /// validated first.
        /// </summary>
        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        private void ExecuteRPCOnLoad(RPC rpc, RemoteSource context = null)
        {
            this.ValidateRestrictedCommandSource(context);
            if (this.RemoteCommand().CheckAndInvoke(rpc))
            {
                return;
            }

            RPCToExecuteOnLoad.Enqueue(rpc);
        }

        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        private void ExecuteRPCsOnLoad(List<RPC> rpcList, RemoteSource context = null)
        {
            this.ValidateRestrictedCommandSource(context);
            if (this.RemoteCommand().CheckAndInvoke(rpcList))
            {
                return;
            }

            foreach (var rpc in rpcList)
            {
                RPCToExecuteOnLoad.Enqueue(rpc);
            }
        }

        [Remote(protocol: RemoteAttribute.Permission.Any, true)]
        private void DummyRPC()
        {
            this.RemoteCommand().CheckAndInvoke();
        }

        /// <summary>
        /// Raised with the packed bytes before every send, whichever SendPacket overload is used.
        /// </summary>
        public event Action<ArraySegment<byte>> DataSent;
        private void DataReceived(object sender, Connection.DataReceivedEventArgs args)
        {
            try
            {
                // Every received packet keeps the watchdog's network timer alive.
                World.GetApplicationSystem<Watchdog>().NetworkTimer.KeepAlive();

                NetworkPacket message = NetworkPacket.CreatePacket(new BitStream(args.Data, BitstreamContext));

                if (ShouldBufferMessage)
                {
                    // when the component is not yet ready to handle messages, buffer everything unless it is a constant update packet
                    if (message.PacketType == NetworkPacketType.Synchronization && !message.BitStream.PeekBool())
                    {
                        return;
                    }
                    else
                    {
                        BufferMessage(args);
                    }
                    return;
                }
                else if (CheckRPCTimestamp)
                {
                    if (IsClient)
                    {
                        if (message.PacketType == NetworkPacketType.Synchronization)
                        {
                            // A synchronization packet stamped earlier than the client's last RPC
                            // is held; a newer one first replays the held packets.
                            if (message.Timestamp < LastRPCTimestamp)
                            {
                                BufferMessage(args);
                                return;
                            }
                            else
                            {
                                ProcessQueuedPackets();
                            }
                        }
                    }
                }


                switch (message.PacketType)
                {
                    case NetworkPacketType.Synchronization:
                        ProcessSynchronizationMessage(args, message);
                        break;
                    case NetworkPacketType.RPC:
                        if (IsServer)
                        {
                            // The server records the timestamp of the last RPC packet it received.
                            LastRPCTimestamp = message.Timestamp;
                        }
                        // An RPC packet holds at least one RPC and possibly more, each executed
                        // with the receiving channel.
                        do
                        {
                            RPC rpc = message.BitStream.Read<RPC>();
                            rpc.Execute(args.Channel);
                        }
                        while (message.BitStream.CanRead<RPC>());
                        break;
                    case NetworkPacketType.Ping:
                        break;
                    case NetworkPacketType.Frame:
                        break;
                    case NetworkPacketType.Custom:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Any failure discards held packets and closes the connection on error in the
                // background.
                bufferedMessages.Clear();
                OnSynchronizationException(args.Channel.Connection, e, args.Channel.Connection.CancellationToken).FireAndForgetTask();
            }

        }


        /// <summary>
        /// The finally block raises SynchronizationException even when closing fails or is
        /// cancelled.
        /// </summary>
        private async Task OnSynchronizationException(Connection connection, Exception e, CancellationToken ct)
        {
            try
            {
                await connection.CloseOnError(e, ct);
                ct.ThrowIfCancellationRequested();
            }
            finally
            {
                OnSynchronizationException(e);
            }
        }

        /// <summary>
        /// An aborted reliable stream resets the settings to this connection alone, snapshots the
        /// registered objects, and puts this packet back ahead of the ones already held so it is
        /// replayed after the load.
        /// </summary>
        private void ProcessSynchronizationMessage(Connection.DataReceivedEventArgs e, NetworkPacket message)
        {
            bool reliable = message.BitStream.ReadBool();
            if (!SynchronizeFromStream(message.BitStream, e.Channel, reliable))
            {
                var queue = bufferedMessages.ToArray();
                bufferedMessages.Clear();
                SyncSettings.Clear();
                SyncSettings[e.Channel.Connection] = new SynchronizationSettings(World);
                // destroy all game objects that were removed
                previousGameObjects = byGameObject.Keys.ToArray();


                BufferMessage(e);
                queue.ForEach(item => bufferedMessages.Enqueue(item));
            }
            else
            {
                // After the next successful stream, objects from the snapshot that are no longer
                // registered but still have a parent are destroyed.
                if (previousGameObjects != null)
                {
                    foreach (var gameObject in previousGameObjects.Except(byGameObject.Keys).Where(x => x.Parent != null).ToArray())
                    {
                        RemoveGameObject(gameObject);
                    }

                    previousGameObjects = null;
                    previousConnection = e.Channel.Connection;
                }
            }
        }

        /// <summary>
        /// Copies the bytes into a new array, so a buffered packet does not share the receive
        /// buffer.
        /// </summary>
        private void BufferMessage(Connection.DataReceivedEventArgs args)
        {
            var array = args.Data;
            var tmp = new byte[array.Count];
            Array.Copy(array.Array, array.Offset, tmp, 0, array.Count);
            args = new Connection.DataReceivedEventArgs(args.Channel, new ArraySegment<byte>(tmp, 0, array.Count));
            bufferedMessages.Enqueue(args);
        }

        /// <summary>
        /// Succeeds only when the whole packed length was sent; with neither client nor server
        /// enabled, it returns false.
        /// </summary>
        public bool SendPacket(NetworkPacket packet, Connection connection, TransportProtocol transportProtocol = TransportProtocol.Reliable)
        {
            ArraySegment<byte> data = packet.BitStream.Pack();
            DataSent?.Invoke(data);

            if (IsClient)
            {
                return Client.Send(data, transportProtocol, connection) == data.Count;
            }
            if (IsServer)
            {
                return Server.Send(data, transportProtocol, connection) == data.Count;
            }

            return false;
        }

        public bool SendPacket(NetworkPacket packet, IChannel channel)
        {
            ArraySegment<byte> data = packet.BitStream.Pack();
            DataSent?.Invoke(data);

            if (IsClient)
            {
                return Client.Send(data, channel) == data.Count;
            }
            if (IsServer)
            {
                return Server.Send(data, channel) == data.Count;
            }

            return false;
        }

        /// <summary>
        /// On the server, it sends to each connected connection that has settings with the matching
        /// protocol enabled, and RPC packets also need SynchronizeRPC. A short send to any of them
        /// makes the result false, and connections without settings are skipped.
        /// </summary>
        public bool SendPacket(NetworkPacket packet, TransportProtocol transportProtocol = TransportProtocol.Reliable)
        {
            ArraySegment<byte> data = packet.BitStream.Pack();
            DataSent?.Invoke(data);

            if (IsClient)
            {
                return Client.Send(data, transportProtocol) == data.Count;
            }
            if (IsServer)
            {
                bool ret = true;

                foreach (var connection in Server.Connections.ToArray().Where(x => x.IsConnected))
                {
                    SynchronizationSettings settings;
                    if (SyncSettings.TryGetValue(connection, out settings))
                    {
                        if (transportProtocol == TransportProtocol.Reliable ? settings.SynchronizeReliable : settings.SynchronizeUnReliable)
                        {
                            if (packet.PacketType != NetworkPacketType.RPC || settings.SynchronizeRPC)
                            {
                                if (Server.Send(data, transportProtocol, connection) != data.Count)
                                {
                                    ret = false;
                                }
                            }
                        }
                    }
                }
                return ret;
            }
            return false;
        }

        /// <summary>
        /// A closed connection loses its settings and all its dirty-cache entries.
        /// </summary>
        private void Server_ConnectionClosed(object sender, Connection connection)
        {
            SyncSettings.Remove(connection);
            RemoveConnectionFromDirtyAttributeCache(connection);
        }

        /// <summary>
        /// Open batched RPC packets, indexed by the TransportProtocol value cast to int, or keyed
        /// by channel for replies; SendRPCNetworkPacket sends them and clears them.
        /// </summary>
        NetworkPacket[] rpcNetworkPacketByTransportType = new NetworkPacket[2];
        Dictionary<IChannel, NetworkPacket> rpcNetworkPacketByChannel = new Dictionary<IChannel, NetworkPacket>();
        public NetworkPacket GetRPCNetworkPacket(RPC rpc, IChannel channel = null)
        {
            long timestamp = 0;
            if (IsClient)
            {
                // Client packets are stamped with the link's server time in ticks; server packets
                // carry 0.
                timestamp = Client.CurrentClientLink?.Connection?.ServerTime.Ticks ?? 0;
            }

            if (SendRPCOncePerUpdate)
            {
                if (channel != null)
                {
                    // In batched mode, one packet per channel or per protocol is reused until
                    // SendRPCNetworkPacket sends and clears it.
                    if (!rpcNetworkPacketByChannel.ContainsKey(channel) || rpcNetworkPacketByChannel[channel] == null)
                    {
                        rpcNetworkPacketByChannel[channel] = NetworkPacket.CreatePacket(World, NetworkPacketType.RPC, timestamp);
                    }
                    return rpcNetworkPacketByChannel[channel];
                }
                else
                {
                    TransportProtocol type = rpc.Reliable ? TransportProtocol.Reliable : TransportProtocol.Unreliable;
                    if (rpcNetworkPacketByTransportType[(int)type] == null)
                    {
                        rpcNetworkPacketByTransportType[(int)type] = NetworkPacket.CreatePacket(World, NetworkPacketType.RPC, timestamp);
                    }

                    return rpcNetworkPacketByTransportType[(int)type];
                }
            }
            else
            {
                return NetworkPacket.CreatePacket(World, NetworkPacketType.RPC, timestamp);
            }
        }

        /// <summary>
        /// Sends each open batched packet, reliable first, then unreliable, then per-channel, and
        /// clears it so the next RPC starts a new packet.
        /// </summary>
        protected void SendRPCNetworkPacket()
        {
            if (rpcNetworkPacketByTransportType[(int)TransportProtocol.Reliable] != null)
            {
                SendPacket(rpcNetworkPacketByTransportType[(int)TransportProtocol.Reliable], TransportProtocol.Reliable);
                rpcNetworkPacketByTransportType[(int)TransportProtocol.Reliable] = null;
            }
            if (rpcNetworkPacketByTransportType[(int)TransportProtocol.Unreliable] != null)
            {
                SendPacket(rpcNetworkPacketByTransportType[(int)TransportProtocol.Unreliable], TransportProtocol.Unreliable);
                rpcNetworkPacketByTransportType[(int)TransportProtocol.Unreliable] = null;
            }
            foreach (IChannel channel in rpcNetworkPacketByChannel.Keys.ToList())
            {
                if (rpcNetworkPacketByChannel[channel] != null)
                {
                    SendPacket(rpcNetworkPacketByChannel[channel], channel);
                    rpcNetworkPacketByChannel[channel] = null;
                }
            }
        }

        public RemoteAttribute GetRPCAttribute(int methodID, Type componentType)
        {
            return GetRPC(methodID, componentType).RemoteAttribute;
        }

        public ParameterInfo[] GetRPCMethodParameters(int methodIndex, Type componentType)
        {
            return GetRPC(methodIndex, componentType).Parameters;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a method id that the type does not register.
        /// </summary>
        public static RPCInfo GetRPC(int methodIndex, Type componentType)
        {
            RPCInfo method;
            if (!GetRPCs(componentType).RPCs.TryGetValue(methodIndex, out method))
            {
                throw new KeyNotFoundException($"RPC with ID {methodIndex} does not exists for type {componentType}");
            }
            return method;
        }

        /// <summary>
        /// Objects that have an UnsynchronizableComponent anywhere in AllComponents are never
        /// synchronizable; otherwise, one synchronizable component is enough.
        /// </summary>
        protected bool IsSynchronizable(GameObject go)
        {
            if (go.AllComponents.OfType<UnsynchronizableComponent>().Any())
            {
                return false;
            }

            return go.Components.Any((component) => { return GetSyncInfo(component).Synchronizable; });
        }

        protected bool IsSynchronizable(Component component)
        {
            if (component.GameObject.GetComponent<UnsynchronizableComponent>() != null)
            {
                return false;
            }
            return GetSyncInfo(component).Synchronizable;
        }

        protected static SyncInfo GetSyncInfo(Component component)
        {
            return GetSyncInfo(component.GetType());
        }

        /// <summary>
        /// GetOrAdd may build a SyncInfo more than once under contention, but only one is stored
        /// and returned.
        /// </summary>
        protected static SyncInfo GetSyncInfo(Type componentType)
        {
            return componentsSyncInfo.GetOrAdd(componentType, (type) => new SyncInfo(type));
        }

        /// <summary>
        /// RPC metadata lives in the same cached SyncInfo as the synchronized members.
        /// </summary>
        private static SyncInfo GetRPCs(Type componentType)
        {
            return GetSyncInfo(componentType);
        }

        private static SyncInfo GetRPCs(Component component)
        {
            return GetRPCs(component.GetType());
        }
        #region Dirty attribute Cache
        protected void AddAllComponentPropertiesToDirtyAttributeCache()
        {
            // Only objects already in byIdToSync are covered.
            AllSynchronizedObject.ForEach(o => o.Value.Components.ForEach(c => AddComponentPropertiesToDirtyAttributeCache(GetSyncInfo(c), c)));
        }

        protected void RemoveAllComponentPropertiesToDirtyAttributeCache()
        {
            AllSynchronizedObject.ForEach(o => o.Value.Components.ForEach(c => RemoveComponentPropertiesFromDirtyAttributeCache(c)));
        }

        /// <summary>
        /// Each component is tracked once. Its manually synced, notification-synced and
        /// property-change members map by name to one entry per opened connection, all starting
        /// dirty; components with none of these are not tracked. The lazy connection query is
        /// re-enumerated for every member, so each list gets its own entry objects.
        /// </summary>
        protected void AddComponentPropertiesToDirtyAttributeCache(SyncInfo syncInfo, Component component)
        {
            if (!IsComponentInDirtyAttributeCache(component))
            {
                var propertyList = syncInfo.SyncManually.ToList();
                var propertyListNotify = syncInfo.SyncByNotification.ToList();
                var propertyListByProp = syncInfo.SyncByPropertyChanged.ToList();

                if (propertyList.Count != 0 || propertyListNotify.Count != 0 || propertyListByProp.Count != 0)
                {
                    if (propertyListNotify.Count != 0)
                    {
                        component.PropertyChanged += Component_PropertyChanged;
                    }
                    if (propertyListByProp.Count != 0)
                    {
                        component.PropertyChanged += SyncByProperty_PropertyChanged;
                    }

                    foreach (var item in propertyListByProp)
                    {
                        RegisterSyncByProperty(component, item);
                    }

                    var dirtyAttributeList = SyncSettings.Keys.Where(x => x.State == Connection.ConnectionState.Opened);
                    dirtyAttributeCache[component] = propertyList.Union(propertyListNotify).Union(propertyListByProp).ToDictionary(x => x.FieldOrProperty.Name, x => dirtyAttributeList.Select(c => new DirtyAttributeInfo(c)).ToList());

                    // UseDirtyCache also gives the component a per-connection flag that decides
                    // which connections receive it at all.
                    if (syncInfo.UseDirtyCache)
                    {
                        dirtyAttributeCacheComponent[component] = dirtyAttributeList.Select(c => new DirtyAttributeInfo(c)).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Drops both dirty maps and all event hooks for the component.
        /// </summary>
        protected void RemoveComponentPropertiesFromDirtyAttributeCache(Component component)
        {
            dirtyAttributeCache.Remove(component);
            dirtyAttributeCacheComponent.Remove(component);
            component.PropertyChanged -= Component_PropertyChanged;
            component.PropertyChanged -= SyncByProperty_PropertyChanged;

            foreach (var item in GetSyncInfo(component).SyncByPropertyChanged)
            {
                UnRegisterSyncByProperty(component, item);
            }
        }

        /// <summary>
        /// When a member's current value raises PropertyChanged itself, changes inside it mark that
        /// member dirty; the map is keyed by the value object.
        /// </summary>
        private void RegisterSyncByProperty(Component component, SyncMemberInfo syncMemberInfo)
        {
            object value = syncMemberInfo.FieldOrProperty.GetValue(component);
            if (value != null && value is INotifyPropertyChanged)
            {
                (value as INotifyPropertyChanged).PropertyChanged += SynchronizationComponent_PropertyChanged;
                componentForProperty[(INotifyPropertyChanged)value] = new KeyValuePair<Component, SyncMemberInfo>(component, syncMemberInfo);
            }
        }

        /// <summary>
        /// Finds the hook by component and member name, then detaches it and forgets it.
        /// </summary>
        private void UnRegisterSyncByProperty(Component component, SyncMemberInfo info)
        {
            var value = info.FieldOrProperty.Name;
            var p = componentForProperty.FirstOrDefault(x => x.Value.Key == component && x.Value.Value.FieldOrProperty.Name == value);
            if (p.Key != null)
            {
                p.Key.PropertyChanged -= SynchronizationComponent_PropertyChanged;
                componentForProperty.Remove(p.Key);
            }
        }

        private void SynchronizationComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            KeyValuePair<Component, SyncMemberInfo> value;
            if (componentForProperty.TryGetValue(sender as INotifyPropertyChanged, out value))
            {
                SetComponentPropertyDirty(value.Key, value.Value.FieldOrProperty.Name);
            }
        }

        private bool IsComponentInDirtyAttributeCache(Component component)
        {
            return dirtyAttributeCache.ContainsKey(component);
        }

        /// <summary>
        /// Untracked members count as clean; a tracked member with no entry for the connection
        /// counts as dirty.
        /// </summary>
        protected bool IsPropertyMemberDirtyForConnection(Component component, string propertyName, Connection connection)
        {
            if (dirtyAttributeCache.ContainsKey(component) && dirtyAttributeCache[component].ContainsKey(propertyName))
            {
                var value = dirtyAttributeCache[component][propertyName].Where(x => x.connection == connection).FirstOrDefault();
                return value?.IsDirty ?? true;
            }
            return false;
        }

        public bool IsComponentUsingDirtyAttributeCache(Component component)
        {
            SyncInfo info = GetSyncInfo(component);
            return info.UseDirtyCache;
        }

        /// <summary>
        /// Same rule at component level: untracked is clean, and a missing connection entry is
        /// dirty.
        /// </summary>
        private bool IsComponentDirtyForConnection(Component component, Connection connection)
        {
            if (dirtyAttributeCacheComponent.ContainsKey(component))
            {
                var value = dirtyAttributeCacheComponent[component].Where(x => x.connection == connection).FirstOrDefault();
                return value?.IsDirty ?? true;
            }
            return false;
        }

        /// <summary>
        /// Server only; sets or clears the component-level flag for every connection.
        /// </summary>
        public void SetComponentDirtyValue(Component component, bool value = true)
        {
            if (SceneExtentions.IsServer(World) && dirtyAttributeCacheComponent.ContainsKey(component))
            {
                dirtyAttributeCacheComponent[component].ForEach(s => { s.IsDirty = value; });
            }
        }

        /// <summary>
        /// When the member itself is reassigned, the hook moves from the old value to the new one,
        /// and the member is marked dirty in between.
        /// </summary>
        private void SyncByProperty_PropertyChanged(Component sender, string propertyName)
        {
            var info = GetSyncInfo(sender).SyncByPropertyChanged.FirstOrDefault(x => x.FieldOrProperty.Name == propertyName);
            if (info != null)
            {
                UnRegisterSyncByProperty(sender, info);
                SetComponentPropertyDirty(sender, info.FieldOrProperty.Name);
                RegisterSyncByProperty(sender, info);
            }
        }

        private void Component_PropertyChanged(Component sender, string propertyName)
        {
            SetComponentPropertyDirty(sender, propertyName);
        }

        public void SetComponentPropertyDirty(Component component, string propertyName)
        {
            SetComponentPropertyDirtyValue(component, propertyName, true);
        }

        /// <summary>
        /// Server only; the flag changes for every connection. Setting it also marks the component,
        /// queues its object for the next pass and requests synchronization, while clearing it
        /// touches only the property.
        /// </summary>
        public void SetComponentPropertyDirtyValue(Component component, string propertyName, bool value = true)
        {
            if (SceneExtentions.IsServer(World) && dirtyAttributeCache.ContainsKey(component) && dirtyAttributeCache[component].ContainsKey(propertyName))
            {
                dirtyAttributeCache[component][propertyName].ForEach(s => { s.IsDirty = value; });
                if (value)
                {
                    if (dirtyAttributeCacheComponent.ContainsKey(component))
                    {
                        dirtyAttributeCacheComponent[component].ForEach(s => { s.IsDirty = value; });
                        SyncDirtyComponent(component);
                    }
                    RequestSynchronization();
                }
            }
        }

        /// <summary>
        /// Same as above, but for a single connection, and only when that connection already has an
        /// entry.
        /// </summary>
        public void SetComponentPropertyDirty(Connection connection, Component component, string propertyName, bool value = true)
        {
            if (SceneExtentions.IsServer(World) && dirtyAttributeCache.ContainsKey(component) && dirtyAttributeCache[component].ContainsKey(propertyName))
            {
                var attributeInfo = dirtyAttributeCache[component][propertyName].Find(x => x.connection == connection);
                if (attributeInfo != null)
                {
                    attributeInfo.IsDirty = value;

                    if (value)
                    {
                        if (dirtyAttributeCacheComponent.ContainsKey(component))
                        {
                            var attributeInfo2 = dirtyAttributeCacheComponent[component].Find(x => x.connection == connection);
                            if (attributeInfo2 != null)
                            {
                                SyncDirtyComponent(component);
                                attributeInfo2.IsDirty = value;
                            }
                        }
                        RequestSynchronization();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the connection from every property and component list, leaving the components
        /// tracked for other connections.
        /// </summary>
        private void RemoveConnectionFromDirtyAttributeCache(Connection connection)
        {
            var componentKeyList = dirtyAttributeCache.Keys.ToList();
            for (int i = 0; i < componentKeyList.Count; i++)
            {
                foreach (var dictionaryKey in dirtyAttributeCache[componentKeyList[i]])
                {
                    dictionaryKey.Value.RemoveAll(x => x.connection == connection);
                }
            }

            componentKeyList = dirtyAttributeCacheComponent.Keys.ToList();
            for (int i = 0; i < componentKeyList.Count; i++)
            {
                dirtyAttributeCacheComponent[componentKeyList[i]].RemoveAll(x => x.connection == connection);
            }
        }

        /// <summary>
        /// Replaces the connection's entries with fresh dirty ones, which also gives it entries it
        /// did not have, so everything is sent again.
        /// </summary>
        protected void ResetDirtyAttributeCacheForConnection(Connection connection)
        {
            var componentKeyList = dirtyAttributeCache.Keys.ToList();
            for (int i = 0; i < componentKeyList.Count; i++)
            {
                foreach (var dictionaryKey in dirtyAttributeCache[componentKeyList[i]])
                {
                    dictionaryKey.Value.RemoveAll(x => x.connection == connection);
                    dictionaryKey.Value.Add(new DirtyAttributeInfo(connection));
                }
            }

            componentKeyList = dirtyAttributeCacheComponent.Keys.ToList();
            for (int i = 0; i < componentKeyList.Count; i++)
            {
                var list = dirtyAttributeCacheComponent[componentKeyList[i]];
                list.RemoveAll(x => x.connection == connection);
                list.Add(new DirtyAttributeInfo(connection));
            }

        }

        /// <summary>
        /// Appends a dirty entry without checking for an existing one; StartSynchronization calls
        /// this only when it creates the connection's settings.
        /// </summary>
        private void AddConnectionToDirtyAttributeCache(Connection connection)
        {
            var componentKeyList = dirtyAttributeCache.Keys.ToList();
            for (int i = 0; i < componentKeyList.Count; i++)
            {
                foreach (var dictionaryKey in dirtyAttributeCache[componentKeyList[i]])
                {
                    dictionaryKey.Value.Add(new DirtyAttributeInfo(connection));
                }
            }

            componentKeyList = dirtyAttributeCacheComponent.Keys.ToList();
            for (int i = 0; i < componentKeyList.Count; i++)
            {
                dirtyAttributeCacheComponent[componentKeyList[i]].Add(new DirtyAttributeInfo(connection));
            }
        }

        /// <summary>
        /// Maps an observed member value to the component and member it belongs to.
        /// </summary>
        private Dictionary<INotifyPropertyChanged, KeyValuePair<Component, SyncMemberInfo>> componentForProperty = new Dictionary<INotifyPropertyChanged, KeyValuePair<Component, SyncMemberInfo>>();
        /// <summary>
        /// Component, then member name, then one dirty entry per connection.
        /// </summary>
        private Dictionary<Component, Dictionary<string, List<DirtyAttributeInfo>>> dirtyAttributeCache = new Dictionary<Component, Dictionary<string, List<DirtyAttributeInfo>>>();
        /// <summary>
        /// Component-level per-connection flags, only for types whose sync info sets UseDirtyCache.
        /// </summary>
        private Dictionary<Component, List<DirtyAttributeInfo>> dirtyAttributeCacheComponent = new Dictionary<Component, List<DirtyAttributeInfo>>();

        internal class SynchronizationFieldBitstreamDeltaCache
        {
            private SynchronizationFieldBitstreamDeltaCache(BitStream bitstream)
            {
                Bitstream = bitstream;
            }
            private BitStream Bitstream { get; set; }
        }

        /// <summary>
        /// Pairs a queued RPC with the source it answers, so ProcessQueuedRPC can send it back on
        /// the same channel.
        /// </summary>
        public struct QueuedRPC
        {
            public QueuedRPC(RPC rpc, RemoteSource source = null)
            {
                RPC = rpc;
                Source = source;
            }
            public RPC RPC { get; private set; }
            public RemoteSource Source { get; private set; }
        }
        #endregion

        /// <summary>
        /// A new entry starts dirty, so a connection that has just been added receives the member
        /// or component on the next pass.
        /// </summary>
        public class DirtyAttributeInfo
        {
            public Connection connection { get; private set; }
            public bool IsDirty { get; set; } = true;
            public DirtyAttributeInfo(Connection c)
            {
                connection = c;
            }
        }

        public enum CommandFlowType
        {
            ServerControlled = 0,
            ClientControlled = 1,
            Free = 2,
        }

        public delegate void ErrorFunction(object sender, int module, int errorCode, string title, string message, string debugInfo, bool disconnect);

        public enum ErrorModules
        {
            NoError = -1,
            Synchronization = 0,
            GamePortal = 1,
            Network = 2,
            GameSpecific = 1000,
        }

        public enum Errors
        {
            FrameFailed = 0,
            InvalidFrameId = 1,
            UserIsBanned = 2,
            PacketRejectedByServer = 3,
            ChecksumError = 4,
        }

        public enum PacketType
        {
            Reliable = 0,
            Unreliable = 1,
        }

        public enum Protocol
        {
            UDP = 0,
            TCP = 1,
            AUTO = 2,
        }

        /// <summary>
        /// Continuous lets every pass run; Transactional needs RequestSynchronization first.
        /// </summary>
        public enum SynchronizationMode
        {
            Continuous = 0,
            Transactional = 1,
        }

        /// <summary>
        /// SetError on the server switches to Error when the error asks for a disconnect.
        /// </summary>
        public enum SynchronizationState
        {
            OK = 0,
            Error = -1,
        }
    }
}
