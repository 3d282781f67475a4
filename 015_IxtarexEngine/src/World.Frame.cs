using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using ScriptableAttribute = Ixtarex.Sequences.ScriptableAttribute;

namespace Ixtarex.Engine
{
	/// <summary>
	///     A container of GameObject that defines all the elements of a 3D level.
	///     <para>World is the container that contains and organizes all GameObjects
	///     and provides services such as update, rendering and physics.
	///     </para>
	/// </summary>
	/// <seealso cref="GameObject" />
	/// <seealso cref="Component" />
	///
	public partial class World : IDisposable, INativeReference, IRoutedEventNode
	{
		/// <summary>
		/// Set by PauseNow. While it is true, update calls are deferred into resumeComponents
		/// instead of being made.
		/// </summary>
		private bool pauseNow = false;

		/// <summary>
		/// Shared by every WaitNextFrame caller in the same frame. It is completed and cleared at
		/// the start of the next update.
		/// </summary>
		private TaskCompletionSource<bool> nextFrameTask;

		private ResumeDelegate resumeDelegate;

		/// <summary>
		/// These are nesting counters rather than flags, so Begin and End calls may nest. Each End
		/// must match a Begin, or the matching In* property stays true.
		/// </summary>
		private int inCreate;
		private int inDestroy;
		private int inPostStart;
		private int inStart;
		private int inStop;

		private RoutedEventNodeHandlers handlers;

		/// <summary>
		/// The synchronization context used to execute the work items of this world.
		/// </summary>
		public GameSynchronizationContext Context { get; } = new GameSynchronizationContext();

		public Time TotalTime
		{
			get { return Time.FromSeconds( (float)totalTime ); }
		}

		/// <seealso cref="Component.OnUpdate()" />
		public Time DeltaTime
		{
			get { return Time.FromSeconds( (float)time ); }
		}

		/// <seealso cref="Component.OnConstantUpdate()" />
		public Time ConstantDeltaTime
		{
			get;
			private set;
		}

		/// <summary>
		/// The maximum number of consecutive OnConstantUpdate calls per update
		/// </summary>
		public int MaxConstantFramesInOneUpdate
		{
			get;
			private set;
		}

		/// <summary>
		/// The minimum number of consecutive OnConstantUpdate calls per update.
		/// This value applies only to the next frame, and decreases by one until it reaches 0.
		/// It can't be less than 0. If ConstantFramesInThisUpdate is already at MinConstantFramesInOneUpdate,
		/// the number of calls in a frame does not change.
		/// </summary>
		public int MinConstantFramesInOneUpdate
		{
			get;
			internal set;
		}

		/// <summary>
		/// if this property is set to false (the default) then this world's <see cref="World.TotalTime"/>
		/// value will be <strong>faked</strong> when unpausing,
		/// so that jumps in time between updates don't cause the next frame to jump ahead too many
		/// OnConstantUpdate cycles (+ <see cref="World.ConstantDeltaTime"/>), so that components
		/// are allowed to pause, unpause or change the <see cref="World.TimeSpeed"/> fluidly.
		/// setting this property to true will disable this behaviour.
		/// </summary>
		public bool EnsureTotalTimeValidity
		{
			get;
			set;
		}

		/// <summary>Total number of constant updates of this world</summary>
		public int TotalConstantFrames
		{
			get { return totalConstantFrames; }
		}

		/// <summary>Total number of times this world has been updated (not including when paused)</summary>
		public int TotalFrames
		{
			get { return totalFrames; }
		}

		/// <summary>
		/// True if world time and updates are paused.
		/// </summary>
		public bool Paused
		{
			get;
			private set;
		}

		/// <summary>
		/// Pauses the world simulation.
		/// </summary>
		/// <seealso cref="Unpause"/>
		[Scriptable]
		public void Pause()
		{
			Context.Post( s => Paused = true, null);
		}

		/// <summary>
		/// Unpauses the world simulation.
		/// </summary>
		/// <seealso cref="Pause"/>
		[Scriptable]
		public void Unpause()
		{
			Context.Post( s => Paused = false, null);
		}

		/// <summary>
		/// Indicates whether this World's simulation time is running
		/// </summary>
		private bool IsPlaying()
		{
			return PlayMode == PlayMode.Playing && Started && !Paused;
		}

		/// <summary>
		/// How fast is World simulation time moving.
		/// </summary>
		public float TimeSpeed
		{
			get;
			set;
		}

		private double totalTime;
		private double time;
		private int totalConstantFrames;
		private int totalFrames;

		private void CompleteNextFrameTask()
		{
			// Waiters are only released while the world is playing or stepping. While loading,
			// stopped or debug-paused, awaiting tasks stay blocked.
			if ( ( PlayMode == PlayMode.PlayingStep || PlayMode == PlayMode.Playing ) && nextFrameTask != null )
			{
				// The field is cleared before the result is set, so continuations that run inline
				// and call WaitNextFrame again get a fresh task for the following frame.
				var task = nextFrameTask;
				nextFrameTask = null;
				task.TrySetResult( true );
			}
		}

		private Task GetNextFrameTask()
		{
			if ( nextFrameTask == null )
			{
				var tcs = new TaskCompletionSource<bool>();
				// Unloading a level cancels every pending frame wait. This keeps scripts from the
				// old level from resuming in the new one.
				var registration = LevelCancellationToken.Register( () =>
				{
					nextFrameTask = null;
					tcs.TrySetCanceled();
				} );
				tcs.Task.ContinueWith( t => registration.Dispose(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default );
				nextFrameTask = tcs;
			}

			return nextFrameTask.Task;
		}

		/// <summary>
		/// Waits until the next frame of this world is updated.
		/// </summary>
		public async Task WaitNextFrame( CancellationToken cancellationToken = default(CancellationToken) )
		{
			// Cancellation through the caller's token is only observed after the frame arrives.
			// The wait itself does not cancel early.
			await GetNextFrameTask();
			cancellationToken.ThrowIfCancellationRequested();
		}

		/// <summary>
		/// Waits frame by frame as long as the condition is true.
		/// </summary>
		public async Task WaitWhile( Func<bool> condition, CancellationToken cancellationToken = default(CancellationToken) )
		{
			// The condition is checked before the first wait. If it is already false, the method
			// returns without waiting a frame.
			while ( condition() )
			{
				await WaitNextFrame( cancellationToken );
			}
		}

		/// <summary>
		/// Waits frame by frame until the condition is true.
		/// </summary>
		public Task WaitUntil( Func<bool> condition, CancellationToken cancellationToken = default(CancellationToken) )
		{
			return WaitWhile( () => !condition(), cancellationToken );
		}

		/// <summary>
		/// Waits until the given amount of world time has elapsed.
		/// </summary>
		public Task WaitDelay( Time delay, CancellationToken cancellationToken = default(CancellationToken) )
		{
			// Measured in world time, which does not advance while paused and is scaled by
			// TimeSpeed.
			Time start = TotalTime;
			return WaitWhile( () => TotalTime - start < delay, cancellationToken );
		}

		/// <summary>
		/// Preload a Template ahead of time. This allows to change the GameObjectPool creation and
		/// expandation policies
		/// </summary>
		/// <param name="template">A Template describing a GameObject</param>
		/// <param name="count">The number of instances to create and add to the pool</param>
		public void Preload( TObject template, int count = 1)
		{
			// An existing pool is reused. Its MinSize only ever grows here, so several Preload
			// calls for the same template keep the largest count.
			var pool = TryGetGameObjectPool( template);
			if (pool == null)
			{
				pool = GetGameObjectPool( template);
			}
			pool.Mandatory = true;
			if (pool.MinSize < count)
			{
				pool.MinSize = count;
			}
		}

		/// <summary>
		/// Creates a new object from a <code>TemplateObject</code>, or an empty one without a template.
		/// </summary>
		public GameObject CreateObject(TObject template = null, string name = null,
			Vector3? position = null, Quaternion? rotation = null,
			CreateOptions options = CreateOptions.None, IProgress<float> progress = null)
		{
			return GameObject.Create( this, template, default(IntPtr), null, name, position, rotation, options, progress);
		}

		/// <summary>
		/// Creates a new object from a <code>TemplateFile</code> or a <code>TemplateObject</code>.
		/// </summary>
		/// <param name="template">A Template describing a GameObject</param>
		/// <param name="name">The name assigned to the new game object</param>
		/// <param name="position">The initial relative position of the new object. When null, the position crated by the template or world origin will be used</param>
		/// <param name="rotation">The initial relative rotation of the new object. When null, the rotation defined by the template or identity will be used</param>
		/// <param name="options">Special customizations on the creation of the object</param>
		/// <param name="progress">An IProgress instance to get progress report on the asynchronous loading of the object</param>
		/// <returns>The newly created game object</returns>
		public async Task<GameObject> CreateObjectAsync(TObject template = null, string name = null,
			Vector3? position = null, Quaternion? rotation = null,
			CreateOptions options = CreateOptions.None, IProgress<float> progress = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await GameObject.GetPooledCreateTask( this, template, name,  position,  rotation, options, progress, cancellationToken);
		}

		/// <summary>
		/// Creates a new object from a Template file.
		/// <note><para> When calling CreateObjectFromFile from a flow sequence, it is recommended to use the asynchronous version
		/// <see cref="CreateObjectFromFileAsync">instead. </see></para>
		/// </note>
		/// </summary>
		///
		/// <param name="path">A valid file path pointing to a Template file</param>
		/// <param name="name">The name assigned to the new game object</param>
		/// <param name="position">The initial relative position of the new object. When null, the position crated by the template or world origin will be used</param>
		/// <param name="rotation">The initial relative rotation of the new object. When null, the rotation defined by the template or identity will be used</param>
		/// <param name="options">Special customizations on the creation of the object</param>
		/// <returns>The newly created game object</returns>
		public GameObject CreateObjectFromFile( string path, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
		{
			return GameObject.CreateFromFile( this, path, null, name, position, rotation, options);
		}

		/// <summary>
		/// Creates a new object from a Template file in an asynchronous way.
		/// If this function is called from a flow sequence, it is highly recommended to use the asynchronous form
		/// so that it it much less intrusive with regard to the game loop.
		/// For synchronous loading, you can use <see cref="CreateObjectFromFile"/>
		/// </summary>
		///
		/// <param name="path">A valid file path pointing to a Template file</param>
		/// <param name="name">The name assigned to the new game object</param>
		/// <param name="position">The initial relative position of the new object. When null, the position crated by the template or world origin will be used</param>
		/// <param name="rotation">The initial relative rotation of the new object. When null, the rotation defined by the template or identity will be used</param>
		/// <param name="options">Special customizations on the creation of the object</param>
		/// <param name="cancellationToken">A cancellation token that can be used to cancel the task while it is executing</param>
		/// <returns>The newly created game object</returns>
		public async Task<GameObject> CreateObjectFromFileAsync( string path, string name = null, Vector3? position = null, Quaternion? rotation = null,
			CreateOptions options = CreateOptions.None, CancellationToken cancellationToken = default(CancellationToken) )
		{
			return await GameObject.CreateFromFileAsync( this, path, null, name, position, rotation, options, cancellationToken);
		}

		/// <summary>
		/// Creates a new object from a <code>Stream</code>.
		/// <note><para> When calling this method from a flow sequence, it is recommended to use the asynchronous version <see cref="CreateObjectFromStreamAsync"/>
		///  instead (see note for CreateObjectFromFile).</para></note>
		/// </summary>
		///
		/// <param name="stream">A stream containing a valid Template file description</param>
		/// <param name="sourceName">A name that describes the source of the template. If the stream is a file</param>
		/// <param name="name">The name assigned to the new game object</param>
		/// <param name="position">The initial relative position of the new object. When null, the position crated by the template or world origin will be used</param>
		/// <param name="rotation">The initial relative rotation of the new object. When null, the rotation defined by the template or identity will be used</param>
		/// <param name="options">Special customizations on the creation of the object</param>
		/// <returns>The newly created game object</returns>
		public GameObject CreateObjectFromStream(Stream stream, string sourceName, string name = null, Vector3? position = null, Quaternion? rotation = null,
			CreateOptions options = CreateOptions.None)
		{
			return GameObject.CreateFromStream( this, stream, sourceName, null, name, position, rotation, options);
		}

		/// <summary>
		/// Creates a new object from a template file (asynchronous version).<para> This function should be called instead
		/// of CreateObjectFromFile when called from a flow sequence. Loading a template can be a time consuming operation,
		/// that is why it is recommended to use the asynchronous way to create objects when called from a flow sequence.
		/// Refer to the note in <see cref="CreateObjectFromFile"/> for more details.</para>
		/// </summary>
		///
		/// <param name="stream">A stream containing a valid Template file description</param>
		/// <param name="sourceName">A name that describes the source of the template. If the stream is a file</param>
		/// <param name="name">The name assigned to the new game object</param>
		/// <param name="position">The initial relative position of the new object. When null, the position crated by the template or world origin will be used</param>
		/// <param name="rotation">The initial relative rotation of the new object. When null, the rotation defined by the template or identity will be used</param>
		/// <param name="options">Special customizations on the creation of the object</param>
		/// <param name="cancellationToken">A cancellation token that can be used to cancel the task while it is executing</param>
		/// <returns>The newly created game object</returns>
		public async Task<GameObject> CreateObjectFromStreamAsync(Stream stream, string sourceName, string name = null, Vector3? position = null,
			Quaternion? rotation = null, CreateOptions options = CreateOptions.None, CancellationToken cancellationToken = default(CancellationToken) )
		{
			return await GameObject.CreateFromStreamAsync( this, stream, sourceName, null, name, position, rotation, options, cancellationToken);
		}

		internal GameObject CreateObjectFromSceneNode( IntPtr sceneNode, string name = null, CreateOptions options = CreateOptions.None)
		{
			return GameObject.Create(this, null, sceneNode, null, name, options:options );
		}

		public bool InConstantUpdate
		{
			internal set;
			get;
		}

		/// <summary>
		/// When true, the world is in process of creating one or more GameObject(s)
		/// </summary>
		public bool InCreate
		{
			get { return inCreate != 0; }
		}

		internal void BeginCreate()
		{
			++inCreate;
		}

		internal void EndCreate()
		{
			--inCreate;
		}

		/// <summary>
		/// When true, the world is in process of destroying one or more GameObject(s)
		/// </summary>
		public bool InDestroy
		{
			get { return inDestroy != 0; }
		}

		internal void BeginDestroy()
		{
			++inDestroy;
		}

		internal void EndDestroy()
		{
			--inDestroy;
		}

		/// <summary>
		/// When true, the world is in process of posting OnStart() to all GameObject(s)
		/// </summary>
		public bool InPostStart
		{
			get { return inPostStart != 0; }
		}

		internal void BeginPostStart()
		{
			++inPostStart;
		}

		internal void EndPostStart()
		{
			--inPostStart;
		}

		public bool InStart
		{
			get { return inStart != 0; }
		}

		internal void BeginStart()
		{
			++inStart;
		}

		internal void EndStart()
		{
			--inStart;
		}

		public bool InStop
		{
			get { return inStop != 0; }
		}

		internal void BeginStop()
		{
			++inStop;
		}

		internal void EndStop()
		{
			--inStop;
		}

		internal void OnAnyObjectAdded( GameObjectListItemArgs e)
		{
			AnyObjectAdded?.Invoke( e);
		}

		internal void OnAnyObjectRemoved( GameObjectListItemArgs e)
		{
			AnyObjectRemoved?.Invoke( e);
		}

		internal void OnAnyComponentAdded( ComponentListItemArgs e)
		{
			OnGroupComponentAdded( e.Component);
			AnyComponentAdded?.Invoke( e);
		}

		internal void OnAnyComponentRemoved( ComponentListItemArgs e)
		{
			AnyComponentRemoved?.Invoke( e);
		}

		internal void OnBeforeAnyComponentRemoved( ComponentListItemArgs e)
		{
			OnGroupComponentRemoved( e.Component);
		}

		public event ChildItemDelegate AnyObjectAdded;
		public event ChildItemDelegate AnyObjectRemoved;
		public event ComponentItemDelegate AnyComponentAdded;
		public event ComponentItemDelegate AnyComponentRemoved;

		#region Routed events

		IRoutedEventNode IRoutedEventNode.Parent
		{
			get { return null; }
		}

		IRoutedEventNodeHandlers IRoutedEventNode.GetRoutedEventNodeHandlers( bool create )
		{
			if ( handlers == null && create )
			{
				handlers = new RoutedEventNodeHandlers();
			}

			return handlers;
		}

		public void AddHandler<T>( RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler ) where T : RoutedEventArgs
		{
			RoutedEvents.AddHandler( (IRoutedEventNode) this, routedEvent, handler );
		}

		public void RemoveHandler<T>( RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler ) where T : RoutedEventArgs
		{
			RoutedEvents.RemoveHandler( (IRoutedEventNode) this, routedEvent, handler );
		}

		public void RaiseEvent<T>( RoutedEvent<T> routedEvent, T args ) where T : RoutedEventArgs
		{
			RoutedEvents.RaiseEvent( (IRoutedEventNode) this, routedEvent, args );
		}

		#endregion

		/// <summary>
		/// All setup runs inside this world's synchronization context. The order matters: the
		/// native world must exist and be registered in nativeWorlds before the root is created and
		/// the native callbacks are installed.
		/// </summary>
		public World(bool headless = false, bool createWorldComponents = true, bool? server = null, string worldComponentsFile = null, bool hidden = false)
		{
			using (Context.Scope())
			{
				Hidden = hidden;
				Headless = headless;
				IsServer = server;
				IsCompiling = false;
				TimeSpeed = 1f;
				totalTime = 0;
				totalConstantFrames = 0;
				totalFrames = 0;
				// The fixed step is 0.05 s (20 constant updates per second), with at most 4 per
				// update. For example, a 0.3 s hitch yields 4 constant updates, not 6.
				ConstantDeltaTime = Time.FromSeconds( 0.05f);
				MaxConstantFramesInOneUpdate = 4;
				MinConstantFramesInOneUpdate = 0;

				ConstructNative( headless);
				// Static native callbacks look up the managed world by its handle, so the world
				// must be registered here before any callback can fire.
				nativeWorlds[(this as INativeReference).Self ] = this;

				InitializeOrdering();

				// Create a new GameObject to be used as the 'John Doe' Root node
				string rootName = Headless ? "Headless World" : "World";
				// The root object is created before the world components, because
				// InitWorldComponents attaches its container under Root.
				Root = CreateObject( null, rootName, null, null, CreateOptions.None, null );

				Root.IsSceneRoot = true;
				// A headless world has no native scene root, so rendering hooks are never wired
				// for it.
				if (headless == false)
				{
					SetRoot_private( (Root as INativeReference).Self);
				}

				Root.KeepOnLoad = true;
				Root.CanSave = false;

				// The managed teardown runs through the Disposing event, so it only happens on an
				// explicit Dispose.
				Disposing += World_Disposing;

				// These subscriptions to a long-lived application object must be removed in
				// World_Disposing, or the world stays referenced after disposal.
				GameApplication.Instance.AppResumed += OnAppResumed;
				GameApplication.Instance.AppFocusGained += OnAppFocusGained;
				GameApplication.Instance.AppMinimized += OnAppMinimized;
				GameApplication.Instance.AppFocusLost += OnAppFocusLost;

				pauseNow = false;

				if ( !headless )
				{
					SetRenderLayerHandlerCallbacks( BeginRenderLayerCallback, EndRenderLayerCallback );
					SetOnBeginPostProcess_private( _OnBeginPostProcessDelegate);
					SetOnEndPostProcess_private( _OnEndPostProcessDelegate);
					SetOnBeginRender_private( _OnBeginRenderDelegate );
					SetOnEndRender_private( _OnEndRenderDelegate );
					SetOnRenderLoading_private( _OnRenderLoadingDelegate );
				}

				WorldComponentsFile = worldComponentsFile;
				if (createWorldComponents)
				{
					InitWorldComponents();
				}
			}
		}

		public event Action AppResumed;

		private void OnAppResumed()
		{
			// Application events are raised directly only on the world's own thread outside
			// loading. Otherwise they are posted, and the context stays disabled during loading,
			// so they are delivered afterwards.
			if ( Context.IsOnExecutingThread && PlayMode != PlayMode.Loading )
			{
				AppResumed?.Invoke();
			}
			else
			{
				Context.Post( x => AppResumed?.Invoke() , null );
			}
		}

		public event Action AppFocusGained;

		private void OnAppFocusGained()
		{
			if ( Context.IsOnExecutingThread && PlayMode != PlayMode.Loading )
			{
				AppFocusGained?.Invoke();
			}
			else
			{
				Context.Post( x => AppFocusGained?.Invoke() , null );
			}
		}

		public event Action AppMinimized;

		private void OnAppMinimized()
		{
			if ( Context.IsOnExecutingThread && PlayMode != PlayMode.Loading )
			{
				AppMinimized?.Invoke();
			}
			else
			{
				Context.Post( x => AppMinimized?.Invoke() , null );
			}
		}

		public event Action AppFocusLost;

		private void OnAppFocusLost()
		{
			if ( Context.IsOnExecutingThread && PlayMode != PlayMode.Loading )
			{
				AppFocusLost?.Invoke();
			}
			else
			{
				Context.Post( x => AppFocusLost?.Invoke() , null );
			}
		}

		public string CurrentLevelPath { get; private set; }

		/// <summary>
		/// Returns -1 if the current path is not in the level list. LoadNextLevel then loads index
		/// 0.
		/// </summary>
		public int CurrentLevelIndex { get { return GameApplication.Instance.GameDefinition.GetComponent<LevelsComponent>().Levels.IndexOf( CurrentLevelPath); } }

		/// <returns>True if the render part for this world has been loaded</returns>
		public bool IsRenderLoaded()
		{
			return renderPlayMode != PlayMode.Loading;
		}

		public bool Hidden
		{
			get;
			private set;
		}

		private CancellationTokenSource levelCancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// A <code>CancellationToken</code> that can be used to cancel all operations in progress, including
		/// asynchronous loading. It is invalidated when the <code>World</code> is unloaded.
		/// </summary>
		public CancellationToken LevelCancellationToken
		{
			get { return levelCancellationTokenSource.Token; }
		}

		private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// A <code>CancellationToken</code> that can be used to cancel all operations in progress, including
		/// asynchronous loading. It is invalidated when the <code>World</code> is disposed.
		/// </summary>
		public CancellationToken CancellationToken
		{
			get { return cancellationTokenSource.Token; }
		}

		/// <summary>
		/// Gets the TechniqueMapManagerComponent stored in worldComponents
		/// </summary>
		[Obsolete( "Use GetTechniqueMapManager()")]
		public TechniqueMapManagerComponent TechniqueMap { get { return this.GetGlobalComponent<TechniqueMapManagerComponent>(); } }

		/// <summary>
		/// Gets the ShadowMapComponent stored in worldComponents
		/// </summary>
		[Obsolete( "Use GetShadowMap()")]
		public ShadowMapComponent ShadowMapComponent { get { return this.GetGlobalComponent<ShadowMapComponent>(); } }

		[Obsolete( "Use GetStaticBatching()")]
		public StaticBatchingComponent StaticBatchingComponent { get { return this.GetGlobalComponent<StaticBatchingComponent>(); } }

		/// <summary>
		/// Gets the BasePhysics stored in worldComponentos
		/// </summary>
		[Obsolete( "Use GetPhysics()")]
		public BasePhysics Physics { get { return this.GetGlobalComponent<BasePhysics>(); } }

		/// <summary>
		/// Gets the PvsManager stored in SceneComponents
		/// </summary>
		[Obsolete( "Use GetVisibilityManager()")]
		public PvsManager VisibilityManager { get { return this.GetGlobalComponent<PvsManager>(); } }

		/// <summary>
		/// Gets the LocalStorageComponent stored in SceneComponents
		/// </summary>
		[Obsolete( "Use GetLocalStorage()")]
		public LocalStorageComponent LocalStorage { get { return this.GetGlobalComponent<LocalStorageComponent>(); } }

		/// <summary>
		/// Gets the LocalizationComponent stored in SceneComponents
		/// </summary>
		[Obsolete( "Use GetLocalization()")]
		public LocalizationComponent Localization { get { return this.GetGlobalComponent<LocalizationComponent>(); } }

		/// <summary>
		/// Gets the LocalizationFormatterComponent stored in SceneComponents
		/// </summary>
		[Obsolete( "Use GetLocalizationFormatter()")]
		public LocalizationFormatterComponent LocalizationFormatter { get { return this.GetGlobalComponent<LocalizationFormatterComponent>(); } }

		/// <summary>
		/// Gets the CreditsComponent stored in SceneComponents
		/// </summary>
		[Obsolete( "Use GetCredits()")]
		public CreditsComponent Credits { get { return this.GetGlobalComponent<CreditsComponent>(); } }

		/// <summary>
		/// Gets the OutlineManagerComponent stored in WorldComponents
		/// </summary>
		[Obsolete( "Use GetOutlineManager()")]
		public OutlineManagerComponent OutlineManager { get { return this.GetGlobalComponent<OutlineManagerComponent>(); } }

		/// <summary>
		/// Gets the IBLManagerComponent stored in WorldComponents
		/// </summary>
		[Obsolete( "Use GetIBLManager()")]
		public IBLManagerComponent IBLManager { get { return this.GetGlobalComponent<IBLManagerComponent>(); } }

		/// <summary>
		/// Gets the IrradianceManagerComponent stored in WorldComponents
		/// </summary>
		[Obsolete( "Use GetIrradianceManager()")]
		public IrradianceManagerComponent IrradianceManager { get { return this.GetGlobalComponent<IrradianceManagerComponent>(); } }

		/// <summary>
		/// Gets the UserPreferencesComponent stored in WorldComponents
		/// </summary>
		[Obsolete( "Use GetUserPreferences()")]
		public UserPreferencesComponent UserPreferences { get { return this.GetGlobalComponent<UserPreferencesComponent>(); } }

		public T GetApplicationSystem<T>() where T : ISystem
		{
			return GameApplication.Instance.GetSystem<T>();
		}

		internal void InitPvsManager( PvsManager pvsManager )
		{
			pvsManager.InitHandle( GetPvsManagerHandle() );
		}

		#region Pause/Unpause Debugging management

		public delegate void ResumeDelegate();

		/// <summary>
		/// Pauses the World's update AFTER the current frame is computed. all components
		///  will receive the OnUpdate call, regardless of order, then the game will pause if OnPause was Invoked.
		/// </summary>
		/// <seealso cref="ResumeNow"/>
		/// <seealso cref="StopDebugging"/>
		public void PauseNow(ResumeDelegate resumeDelegate)
		{
			pauseNow = true;
			this.resumeDelegate = resumeDelegate;
			PlayMode = PlayMode.PlayingPaused;
		}

		/// <summary>
		/// Unpauses the World's update  immediately. the method will do nothing if the world is not paused.
		/// </summary>
		/// <seealso cref="PauseNow"/>
		/// <seealso cref="StopDebugging"/>
		public void ResumeNow()
		{
			pauseNow = false;

			// The delegate is cleared after it is called, so it only runs once per pause.
			if (resumeDelegate != null)
			{
				resumeDelegate();
				resumeDelegate = null;
			}

			// The pending list is copied and cleared first. A component's update may call PauseNow
			// again, and those components are then queued again instead of being updated.
			List<Component> remainingResumecomponents = new List<Component>();
			remainingResumecomponents.AddRange(resumeComponents);

			resumeComponents.Clear();
			var removeList = remainingResumecomponents.ToArray(); // to prevent 'modified collection while enumerating errors'
			foreach (var resumeComponent in removeList)
			{
				if (!pauseNow)
				{
					Component.EventsTable.Update(resumeComponent);
				}
				else
				{
					resumeComponents.Add(resumeComponent);
				}
			}
		}

		/// <summary>
		/// Stop all debugging activity
		/// </summary>
		public void StopDebugging()
		{
			resumeDelegate = null;
			pauseNow = false;
			resumeComponents.Clear();
		}

		#endregion

		#region Update tick management

		private List<Component> resumeComponents = new List<Component>();

		public int ConstantFramesInThisUpdate { get; set; }

		private Queue<Exception> exceptionQueue = new Queue<Exception>();

		/// <summary>
		/// Updates the World
		/// </summary>
		public void Update( double dt)
		{
			// Exceptions are only caught when a handler is registered. Otherwise they propagate
			// with their original stack.
			if ( ShouldHandleException )
			{
				try
				{
					UpdateUnhandled( dt );
				}
				catch ( Exception e )
				{
					// HandleException returns true when no handler cancelled the exception. In
					// that case it is rethrown.
					if ( HandleException( e ) )
					{
						throw;
					}
				}
			}
			else
			{
				UpdateUnhandled( dt );
			}
		}

		internal void UpdateUnhandled( double dt )
		{
			// While loading, normal updates and the work queue are skipped. Only components that
			// asked to update during loading (such as the loading screen) are ticked, under the
			// application context.
			if ( PlayMode == PlayMode.Loading )
			{
				using (GameApplication.Instance.Context.Scope())
				{
					if ( componentsToUpdateOnLoad != null )
					{
						// Locked because the loading thread edits this list while it rebuilds the
						// world components.
						lock ( componentsToUpdateOnLoad )
						{
							// while loading, separately call the components that requested it
							foreach ( Component comp in componentsToUpdateOnLoad )
							{
								Component.EventsTable.Update( comp );
							}
						}
					}
				}

				return;
			}

			using ( Context.Scope() )
			{
				// Frame waiters are released before posted work and the update run, so
				// continuations observe the start of the new frame.
				CompleteNextFrameTask();
				Context.ExecuteItems();

				_Update( dt );
			}
		}

		public void SynchronizeTransformations()
		{
			if ( PlayMode != PlayMode.Loading )
			{
				SynchronizeTransformations_private();
			}
		}

		public void ProcessQueuedException()
		{
			while ( exceptionQueue.Count != 0 )
			{
				HandleException( exceptionQueue.Dequeue() );
			}
		}

		/// <summary>True if at least one handler is registered for <see cref="ExceptionOccured"/></summary>
		public bool ShouldHandleException => (ExceptionOccured?.GetInvocationList()?.Length ?? 0) != 0;

		/// <returns>True if exception has been handled and the default exception handling is not requested, false otherwise</returns>
		public bool HandleException( Exception exception )
		{
			var handlers = ExceptionOccured?.GetInvocationList();

			if ( handlers != null )
			{
				// During loading, exceptions are queued and replayed by ProcessQueuedException on
				// the next real update, rather than being raised to handlers on the loading
				// thread.
				if ( PlayMode == PlayMode.Loading && handlers.Length != 0 )
				{
					exceptionQueue.Enqueue( exception );
					return false;
				}

				var args = new ExceptionOccuredArgs( exception );

				foreach ( var handler in handlers )
				{
					((ExceptionOccuredEventHandler)handler)( this, args );

					// The first handler that sets Cancel stops propagation. Later handlers are not
					// called, and nothing is logged.
					if ( args.Cancel )
					{
						return false;
					}
				}
			}

			Log.Fatal( "[Managed] An exception has occured while updating : Exception not handled (Throw). ", exception: exception);
			return true;
		}

		public event ExceptionOccuredEventHandler ExceptionOccured;

		public delegate void ExceptionOccuredEventHandler( object sender, ExceptionOccuredArgs e );

		public class ExceptionOccuredArgs : CancelEventArgs
		{
			public ExceptionOccuredArgs( Exception e )
			{
				Exception = e;
			}

			public Exception Exception { get; private set; }
		}

		internal bool ForceConstantUpdateEnabled { get; set; }
		internal Time ForceConstantUpdateTime { get; set; } = Time.FromSeconds( 1/30f);

		private void _Update( double dt )
		{
			// A single step is always 1/30 s. The mode is turned into Playing for this update and
			// set back to PlayingPaused at the end.
			bool updateStep = PlayMode == PlayMode.PlayingStep;
			if ( updateStep )
			{
				dt = 1/30f;
				PlayMode = PlayMode.Playing;
			}

			if ( ForceConstantUpdateEnabled )
			{
				dt = ForceConstantUpdateTime.Seconds;
			}

			if(IsPlaying())
			{
				// Game time is scaled by TimeSpeed. When the world is not playing, DeltaTime is 0
				// but TotalTime stays where it was.
				time = dt * TimeSpeed;
				totalTime += time;
				if (pauseNow)
				{
					ResumeNow();      // immediately do it
				}
			}
			else
			{
				time = 0;
			}

			// let OnConstantUpdate be called as many times as necessary until it's sync
			ProcessQueuedException();
			ConstantFramesInThisUpdate = 0;

			{
				if ( PlayMode == PlayMode.Playing && Started )
				{
					if(!Paused)
					{
						totalFrames ++;
						// The number of constant frames owed is derived from total time. For
						// example, TotalTime 1.23 s with a step of 0.05 s gives frame 24; if 22
						// were done, 2 run now, capped at MaxConstantFramesInOneUpdate.
						int lastTotalConstantFrame = GameMath.FloorInt(TotalTime / ConstantDeltaTime);
						ConstantFramesInThisUpdate = lastTotalConstantFrame - totalConstantFrames;
						if ( ConstantFramesInThisUpdate > MaxConstantFramesInOneUpdate )
						{
							ConstantFramesInThisUpdate = MaxConstantFramesInOneUpdate;
						}

						// Any deferrals from a previous debug pause are dropped before this frame
						// fills the list again.
						resumeComponents.Clear();
						// This calls OnUpdate on every components in the World
						foreach ( var comp in EnumerateGroupComponents( updateMethodGroup ) )
						{
							if (!pauseNow )
							{
								Component.EventsTable.Update( comp);
							}
							else
							{
								resumeComponents.Add( comp);
							}
						}
					}
					else
					{
						// When the game is paused, we still need to call OnUpdate on all
						// components that flagged OnUpdateOnPause as true.
						foreach ( var comp in EnumerateGroupComponents( updateMethodGroup ).Where( x => x.UpdateOnPause ) )
						{
							Component.EventsTable.Update( comp);
						}
					}
				}

				// MinConstantFramesInOneUpdate forces extra constant frames even when time did not
				// demand them. The forced count is consumed frame by frame, and any part not used
				// carries over to the next update.
				ConstantFramesInThisUpdate = Math.Max( ConstantFramesInThisUpdate, MinConstantFramesInOneUpdate );
				// we need to remember the MinConstantFramesInOneUpdate to decrement it
				// after in the ConstantUpdate while.
				int minFramesInUpdateToRestore = MinConstantFramesInOneUpdate;
				MinConstantFramesInOneUpdate = 0;

				// This is a one-shot adjustment. Total time is advanced by the frames about to
				// run, so a time jump after unpausing is not replayed again next frame.
				if ( EnsureTotalTimeValidity )
				{
					EnsureTotalTimeValidity = false;
					totalTime += ConstantDeltaTime.Seconds * ConstantFramesInThisUpdate;
				}

				while(ConstantFramesInThisUpdate > 0)
				{
					// A constant update can stop or pause the world, so the check is repeated on
					// every iteration.
					if(!IsPlaying())
					{
						// During CU, we might have stop playing.
						break;
					}
					{
						ConstantUpdate();
					}
					--ConstantFramesInThisUpdate;
					++totalConstantFrames;

					// decrement minFrameInUpdate at each constantFrame
					if(minFramesInUpdateToRestore > 0)
					{
						minFramesInUpdateToRestore --;
					}
				}

				// add back the remaining number of frames that need to be updated
				if ( minFramesInUpdateToRestore != 0 )
				{
					MinConstantFramesInOneUpdate += minFramesInUpdateToRestore;
				}

				{
					UpdateAnimations();
				}

				{
					UpdatePhysics();
				}

				{
					PostUpdate();
				}

				if ( updateStep )
				{
					PlayMode = PlayMode.PlayingPaused;
				}
			}
		}

		/// <summary>
		/// OnConstantUpdate is called only when sync with the frame. OnConstantUpdate might be called alone if the dt
		/// of the full time step is greater than the tick value.
		/// </summary>
		private void ConstantUpdate()
		{
			InConstantUpdate = true;
			if ( IsPlaying() )
			{
				{
					foreach ( var comp in EnumerateGroupComponents( constantUpdateMethodGroup ) )
					{
						Component.EventsTable.ConstantUpdate( comp);
					}
				}
			}

			InConstantUpdate = false;
		}

		#endregion

		#region Profiling

		private static class NativeProfilingStrings
		{
			public static IntPtr OnAnyObjectAdded;
			public static IntPtr OnAnyObjectRemoved;
			public static IntPtr OnAnyComponentAdded;
			public static IntPtr OnAnyComponentRemoved;
		}

		[Conditional( "ENABLE_PROFILER" )]
		private static void CreateNativeProfilingStrings()
		{
			NativeProfilingStrings.OnAnyObjectAdded = Profiler.CreateNativeProfilerEvent( "OnAnyObjectAdded" );
			NativeProfilingStrings.OnAnyObjectRemoved = Profiler.CreateNativeProfilerEvent( "OnAnyObjectRemoved" );
			NativeProfilingStrings.OnAnyComponentAdded = Profiler.CreateNativeProfilerEvent( "OnAnyComponentAdded" );
			NativeProfilingStrings.OnAnyComponentRemoved = Profiler.CreateNativeProfilerEvent( "OnAnyComponentRemoved" );
		}

		#endregion

		#region Animations

		private void UpdateAnimations()
		{
			if(!Headless)
			{
				{
					if(IsPlaying())
					{
						// When not playing, animations are not advanced. Transforms are still
						// refreshed so that editor and paused views stay current.
						UpdateAnimations_private( DeltaTime.Seconds);
					}
					else
					{
						UpdateTransformations_private();
					}
					FlushAnimationCallbacks_private();
				}
			}
		}

		/// <summary>
		/// used in editor to update visual representation of animations
		/// </summary>
		public void DryUpdateAnimations()
		{
			UpdateAnimations_private( 0 );
			UpdateRenderSceneManager_private( MainCamera != null ? MainCamera.RenderCameraSceneNode : IntPtr.Zero, 0 );
		}
		#endregion

		#region PostUpdate

		/// <summary>
		/// Post Update happens in the end of the world update tick
		/// </summary>
		private void PostUpdate()
		{
			if(IsPlaying())
			{
				{
					foreach (var comp in EnumerateGroupComponents(postUpdateMethodGroup))
					{
						Component.EventsTable.PostUpdate( comp);
					}
				}
			}
		}

		#endregion

		#region World variables

		/// <summary>
		/// The GameObject acting as a Root of the scene.
		/// </summary>
		public GameObject Root { get; private set; }

		/// <summary>
		/// True if world is headless.
		/// </summary>
		public bool Headless { get; private set; }

		/// <summary>
		/// True if the current world is a server. Workstations are both clients and servers.
		/// Devices can only be clients. False if the world is a client;
		/// </summary>
		public bool? IsServer { get; private set; }

		/// <summary>
		/// True if world is compiling the level in GameEditor. In this case we don't compile the
		/// resources unnecessarily
		/// </summary>
		public bool IsCompiling { get; set; }

		#endregion

		#region Global Components

		/// <summary>
		/// A GameObject that acts as a container for all Scene Components.
		/// <para>Images and Fonts are accessible from this container by their keys.
		/// Creation metrics are defined by Sprite Layers which are also children
		/// of this container.
		/// </para>
		/// </summary>
		///
		[Obsolete("Use WorldComponents instead")]
		public GameObject SceneComponents
		{
			get { return WorldComponents; }
		}

		/// <summary>
		/// A GameObject that acts as a container for all World Components.
		/// </summary>
		public GameObject WorldComponents
		{
			get{ return worldComponents;}
		}

		private string WorldComponentsFile
		{
			get;
			set;
		}

		public GameObject LevelComponents { get { return levelComponents; } }

		private GameObject worldComponents;
		private GameObject levelComponents;

		private Dictionary<Type, ComponentSystemAttribute> allComponentSystems;
		private Ixtarex.Collections.HashSet<Type> processedComponentTypes = new Ixtarex.Collections.HashSet<Type>();
		private ConcurrentDictionary<Type, Component> globalComponents = new ConcurrentDictionary<Type, Component>();

		private void InitWorldComponents()
		{
			string file = WorldComponentsFile;
			string gameObjectName = "World Components";
			try
			{
				if (string.IsNullOrEmpty(file))
				{
					// The default container file is used when none is given. A SceneComponents.tx
					// file, if present, takes priority and keeps its old object name.
					file = "WorldComponents.tx";

					// Allow legacy games to still work
					if (TalrolinStream.Exists("SceneComponents.tx"))
					{
						file = "SceneComponents.tx";
						gameObjectName = "Scene Components";
					}
				}

				ClearGlobalComponentCache();
				// An existing container (kept across loads) is reused rather than recreated.
				worldComponents = Root.GetChildByName( gameObjectName, false );
				if ( worldComponents == null )
				{
					// Creation is suspended so that always-created systems are added before
					// FinishCreate initializes the whole container at once.
					worldComponents = Root.AddGameObject( TObject.FromFile( file, null ), gameObjectName, null, null, CreateOptions.SuspendCreate );
					worldComponents.KeepOnLoad = true;
					worldComponents.CanSave = false;

					foreach (var item in AllComponentSystems.Where(s => s.Value?.CreateMode == ComponentSystemCreationMode.Always))
					{
						if(GetGlobalComponent(item.Key) == null)
							AddGlobalComponent(item.Key);
					}

					worldComponents.FinishCreate(null);
				}
			}
			catch( Exception e) when (e.CanHandleException())
			{
			}

			if ( worldComponents == null )
			{
				worldComponents =Root.AddGameObject(null, gameObjectName);
			}
		}

		private void InitLevelComponents()
		{
			ClearGlobalComponentCache();
			levelComponents = Root.GetChildByName( "Level Components", false );
			if ( levelComponents == null )
			{
				levelComponents = Root.AddGameObject( TObject.FromFile( "LevelComponents.tx", null ), "Level Components", null, null, CreateOptions.SuspendCreate );
				levelComponents.FinishCreate(null);
			}
		}

		public bool IsGlobalComponentContainer( IGameNode node )
		{
			return node == worldComponents || node == levelComponents;
		}

		// Global components are always in game objects created at either WorldComponents or LevelComponents
		// locations.
		private Component CalculateGlobalComponent( Type type )
		{
			// The world components are searched before the level components, so a world-level
			// instance wins when both exist. The match is by IsInstanceOfType, so base types and
			// interfaces also resolve.
			var levelComponent = new GameObject[] { worldComponents, levelComponents }.
				Where( g => g != null ).
				SelectMany( g => g.AllComponents ).
				FirstOrDefault( x => type.IsInstanceOfType( x ) );
			if ( levelComponent == null )
			{
				ComponentSystemAttribute componentSystem;
				// Only systems marked Accessed are created on first lookup, and always on
				// worldComponents. Other types resolve to null, and that null is cached until the
				// cache is cleared.
				if ( AllComponentSystems.TryGetValue( type, out componentSystem ) &&
					 componentSystem?.CreateMode == ComponentSystemCreationMode.Accessed)
				{
					levelComponent = worldComponents.AddComponent( type );
				}
			}

			return levelComponent;
		}

		public T GetGlobalComponent< T >() where T : Component
		{
			return (T)GetGlobalComponent( typeof (T) );
		}

		private object GetGlobalComponent( Type type )
		{
			// Results, including nulls, are cached per requested type. Any change to the component
			// set must clear the cache.
			return globalComponents.GetOrAdd( type, CalculateGlobalComponent );
		}

		private void ClearGlobalComponentCache()
		{
			globalComponents.Clear();
			processedComponentTypes.Clear();
		}

		/// <summary>
		/// A new component can satisfy lookups by any of its base types or interfaces, so every one
		/// of those cache entries is dropped, not only the exact type.
		/// </summary>
		private void ClearGlobalComponentCache( Type type )
		{
			for ( Type t = type; t != null; t = t.BaseType )
			{
				Component removedComponent;
				globalComponents.TryRemove( t, out removedComponent );
			}

			foreach ( var t in type.GetInterfaces() )
			{
				Component removedComponent;
				globalComponents.TryRemove( t, out removedComponent );
			}
		}

		private void AddGlobalComponent( Type type)
		{
			ClearGlobalComponentCache( type);
			worldComponents.AddComponent(type);
		}

		/// <summary>
		/// Creates the required systems for the component
		/// </summary>
		/// <param name="component"></param>
		internal void CreateRequiredSystems(Component component)
		{
			var t = component.GetType();
			// Each component type is checked only once until the cache is next cleared. Later
			// instances of the same type skip the attribute scan.
			if ( processedComponentTypes.Add( t ) )
			{
				foreach( var type in t.GetCustomAttributes( typeof( RequiredSystemAttribute ), true ).Select( x => ( ( RequiredSystemAttribute) x).SystemType ) )
				{
					if(GetGlobalComponent(type) == null)
					{
						ComponentSystemAttribute componentSystem;
						if ( AllComponentSystems.TryGetValue( type, out componentSystem ) &&
						     componentSystem?.CreateMode == ComponentSystemCreationMode.Required )
						{
							AddGlobalComponent( type );
						}
						else
						{
							// A required system that does not exist and is not marked Required
							// cannot be created, so the component is rejected.
							throw new InvalidOperationException("The required system " + type.Name + " could not be found or created");
						}
					}
				}
			}
		}

		private IDictionary<Type, ComponentSystemAttribute> AllComponentSystems
		{
			get
			{
				// Built lazily from every known component type. Types without the attribute map to
				// null, which is why lookups check it with ?.
				if ( allComponentSystems == null )
				{
					allComponentSystems = new Dictionary<Type, ComponentSystemAttribute>();
					foreach ( Type type in ComponentAssemblies.ComponentTypes )
					{
						ComponentSystemAttribute attr = type.GetCustomAttribute<ComponentSystemAttribute>();
						allComponentSystems[ type ] = attr;
					}
				}

				return allComponentSystems;
			}
		}

		#endregion
	}
}
