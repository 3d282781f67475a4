using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using Ixtarex.Collections;
using Ixtarex.Util;
using ScriptableAttribute = Ixtarex.Sequences.ScriptableAttribute;

namespace Ixtarex.Engine
{
	public partial class World
	{
		public class LoadingEventArgs : EventArgs
		{
			public LoadingEventArgs(LevelArguments parameters)
			{
				Parameters = parameters;
			}

			public LoadingEventArgs(LevelArguments parameters, TimeSpan loadingTime)
			{
				this.Parameters = parameters;
				this.LoadingTime = loadingTime;
			}

			public LevelArguments Parameters { get; }
			public TimeSpan LoadingTime { get; }
		}

		public event EventHandler<LoadingEventArgs> LoadingScene;
		public event EventHandler<LoadingEventArgs> LoadedScene;
		public event Action<LevelArguments, Exception> LoadingError;

		public LevelArguments CurrentLevelArguments { get; private set; }

		public CustomLevelArguments CustomLevelArguments;

		public static List<string> GlobalExcludeLayers = new List<string>();

		private List<Component> componentsToUpdateOnLoad;
		private List<Component> componentsToRenderOnLoad = new List<Component>();
		private List<GameObject> gameObjectsToDispose;
		private TObject loadedTemplate;

		public Task LoadLevelFromTemplate( TObject template, CancellationToken ct = default(CancellationToken) )
		{
			return LoadLevel( LevelArguments.FromTemplate( template ), ct );
		}

		public Task LoadLevelFromStream( Stream stream, CancellationToken ct )
		{
			return LoadLevel( LevelArguments.FromStream( stream ), ct );
		}

		[Scriptable]
		public Task LoadLevelFromFile( string path, CancellationToken ct = default(CancellationToken) )
		{
			return LoadLevel( LevelArguments.FromFile( path ), ct );
		}

		[Scriptable]
		public Task LoadLevelFromIndex( int levelIndex, CancellationToken ct = default(CancellationToken) )
		{
			return LoadLevel( LevelArguments.FromIndex( levelIndex ), ct );
		}

		[Scriptable]
		public Task LoadNextLevel( CancellationToken ct = default(CancellationToken) )
		{
			return LoadLevelFromIndex( CurrentLevelIndex + 1, ct );
		}

		private IEnumerable< GameObject > EnumerateKeepOnLoadRoots()
		{
			return Root.Children.SelectMany( X => EnumerateKeepOnLoadRoots( X ) );
		}

		/// <summary>
		/// Recursion stops at the first KeepOnLoad object, so its subtree is kept as a whole and
		/// its children are not listed separately.
		/// </summary>
		private static IEnumerable<GameObject> EnumerateKeepOnLoadRoots( GameObject go )
		{
			if ( go.KeepOnLoad )
			{
				yield return go;
			}
			else
			{
				foreach ( var goChild in go.Children )
				{
					foreach ( var keepOnLoades in EnumerateKeepOnLoadRoots( goChild ) )
					{
						yield return keepOnLoades;
					}
				}
			}
		}

		private void BeginUnload( bool reloadWorldComponents )
		{
			LogGameObjectPools();
			// Pools are emptied and reset before the tree is torn down, so pooled objects are not
			// destroyed as if they were part of the level.
			ResetPools();
			// remove and destroy all unused pool resources
			CleanPools();

			// first, remove from the tree all the children that we want to keep on load
			foreach ( var keepOnLoad in EnumerateKeepOnLoadRoots().ToList() )
			{
				keepOnLoad.Parent = Root;
			}

			// If we are reloading scene components in the gameeditor, we don't want to destroy the scene components that
			// were not originally inside the opened file ( we will reload it after ). But the scene components that are part
			// of the opened template needs to be destroyed. Any node that belongs to the template will have CanSave == true.
			if (MainLoop.IsEditor & reloadWorldComponents)
			{
				// The list is reversed so that children are stopped and detached before their
				// parents.
				gameObjectsToDispose = Root.Children.SelectMany(X => X.EnumerateRecursively(Y => !Y.KeepOnLoad || Y.CanSave)).Reverse().ToList();
			}
			else
			{
				gameObjectsToDispose = Root.Children.SelectMany( X => X.EnumerateRecursively( Y => !Y.KeepOnLoad) ).Reverse().ToList();
			}
			//Cleaning and destroying
			gameObjectsToDispose.ForEach( go => go.OnStop() );
			gameObjectsToDispose.ForEach( go =>
			   {
					go.Enabled = false;
					go.Parent = null; // children object of these go were getting destroyed when setting their go.Enabled to false. Its a problem only when go.childCount > 1
			   } );
			// Global lookups must not resolve to level components that are about to be destroyed.
			levelComponents = null;
			ClearGlobalComponentCache();
			ClearGroups();
		}

		private void EndUnload()
		{
			if(gameObjectsToDispose != null)
			{
				// Actual destruction is deferred until after the new level has been applied,
				// unless shared resources are being released early.
				gameObjectsToDispose.ForEach( go => go.Destroy() );
			}
			gameObjectsToDispose = null;

			LogUnrootedObjects();
		}

		/// <summary>
		/// Returns the Loading screen menu registered with 'Loading Menu' name ( a GameObject's name ).
		/// Returns null if not found.
		/// </summary>
		public ILoadingScreenProvider LoadingMenu
		{
			get
			{
				GameObject loadingMenu = Root.GetChildByName( "Loading Menu", false );
				if ( loadingMenu == null )
				{
					return null;
				}

				return loadingMenu.AllComponents.OfType< ILoadingScreenProvider >().FirstOrDefault();
			}
		}

		/// <summary>
		/// Adds a gameObject in Root named 'Loading menu', using the template passed as parameter.
		/// Any object added must inherit ILoadingScreenProvider. If such object already exists, new
		/// object will not be created.
		/// </summary>
		/// <returns>The gameObject contained the ILoadingScreenProvider component.</returns>
		public ILoadingScreenProvider ShowLoadingMenu(string file)
		{
			// special case for Headless world.
			if (Headless)
			{
				return null;
			}

			ILoadingScreenProvider loadingScreen = LoadingMenu;
			if ( loadingScreen == null )
			{
				// Assumes the template yields a game object. If it has no loading provider, null
				// is returned, and the created object stays under Root without KeepOnLoad.
				loadingScreen =  Root.AddGameObjectFromFile( file, "Loading Menu" ).AllComponents.OfType< ILoadingScreenProvider >().FirstOrDefault();
				if ( loadingScreen != null)
				{
					loadingScreen.GameObject.KeepOnLoad = true;
					loadingScreen.GameObject.CanSave = false;
					loadingScreen.UpdateOnLoad = true;
				}
			}

			return loadingScreen;
		}

		public void HideLoadingMenu()
		{
			// Simply destroy the loadingMenu. The manager will create also detach it from its container upon destruction,
			// so any subsequent calls to LoadingMenu will return null.
			LoadingMenu?.GameObject.Destroy();
		}

		/// <summary>
		/// The template of a file, loaded once and shared through the template manager.
		/// </summary>
		public Task<TObject> CreateTemplateFromFile( string path )
		{
			return TemplateManager.Default.GetTemplateAsync( path );
		}

		/// <summary>
		/// A template read from a stream, in the format its source name's extension names.
		/// </summary>
		public Task<TObject> CreateTemplateFromIntermediateStream( Stream stream, string sourceName )
		{
			return TemplateManager.Default.LoadTemplateAsync( stream, sourceName );
		}

		public TemplateContext CreateTemplateContext()
		{
			TemplateContext c = new TemplateContext( true );
			c[ "World" ] = this;

			if ( Headless && GameApplication.Instance.GameDefinition?.GetComponent< GameDefinitionComponent >().HeadlessInhibitCollada == true)
			{
				c[ "InhibitCollada" ] = true;
			}

			return c;
		}

		public Task LoadLevel( LevelArguments parameters = null, CancellationToken cancellationToken = default(CancellationToken) )
		{
			using (GameApplication.Instance.Context.Scope())
			{
				var task = LoadLevelAsync(parameters, cancellationToken);
				task.FireAndForgetTask();

				return task;
			}
		}

		private SemaphoreSlim levelLoading = new SemaphoreSlim( 1 );

		private async Task LoadLevelAsync( LevelArguments parameters = null, CancellationToken cancellationToken = default(CancellationToken), bool incremental = false )
		{
			// force to continuing in another thread right away
			await Task.Yield();

			// Should only ever have one LoadLevel at a time.
			await levelLoading.WaitAsync( cancellationToken );
			try
			{
				parameters = parameters ?? new LevelArguments();

				// we need to check if there is at least one ILoadingScreenProvider enabled in
				// the scene, otherwise we will use "Templates/LoadingGeneric.tx".
				var menuFile = parameters.Menu;
				if ( string.IsNullOrEmpty( menuFile ) )
				{
					// A generic menu is only added when no active provider is already marked to
					// update during loading.
					if ( !Root.AllActiveComponents.OfType< ILoadingScreenProvider>().Any( m => m.UpdateOnLoad) )
					{
						menuFile = "Templates/LoadingGeneric.tx";
					}
				}

				if ( !string.IsNullOrEmpty( menuFile ) )
				{
					var l = ShowLoadingMenu( menuFile );
					if ( l != null )
					{
						l.VisibleInAllViews = parameters.MenuVisibleInAllViews;
					}
				}

				CurrentLevelArguments = parameters;

				OnLoadingScene( parameters);
				// Loading mode is entered only after OnLoadingScene, which snapshots the
				// components to update during loading and disables the context.
				this.PlayMode = PlayMode.Loading;

				TimeSpan loadingTime = TimeSpan.Zero;
				// The heavy work runs on the loading thread pool while the update loop keeps
				// ticking the loading components.
				await RunTask( () => ExecuteLoadLevel( parameters, out loadingTime ) );
				OnLoadedScene( parameters, loadingTime);

				if ( !string.IsNullOrEmpty( menuFile ) )
				{
					HideLoadingMenu(); // default is NOT to fade out yet
				}

				this.PlayMode = parameters.Play ? PlayMode.Playing : PlayMode.Stopped;
				CurrentLevelArguments = null;
			}
			catch ( Exception e ) when( ShouldStopWorldWhenLoadError( parameters, e) )
			{
				this.PlayMode = PlayMode.Stopped;
				CurrentLevelArguments = null;
				Context.Enabled = true;
			}
			finally
			{
				levelLoading.Release();
			}
		}

		private bool ShouldStopWorldWhenLoadError( LevelArguments parameters, Exception e)
		{
			OnLoadingError( parameters, e);

			return MainLoop.IsEditor;
		}

		private List<string> LayersToLoad(List< string > layers)
		{
			if ( !Headless )
			{
				return layers;
			}

			return layers.Except( GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>().HeadlessLayersToExclude ).ToList();
		}

		private IEnumerable< string > LayersToExclude()
		{
			IEnumerable<string> ret = Enumerable.Empty<string>();

			if ( Headless )
			{
				ret = ret.Union( GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>().HeadlessLayersToExclude );
			}

			return ret.Union( GlobalExcludeLayers );
		}

		private void TemplateExceptionHandler( LevelArguments parameters, Exception e )
		{
			LoadingError?.Invoke( parameters, e );
		}

		private void ExecuteLoadLevel( LevelArguments parameters, out TimeSpan loadingTime, IProgress<float> progress = null)
		{
			GameApplication.sLoadingTracker.PushScope("ExecuteLoadLevel", true);

			DateTime loadLevelStart = DateTime.UtcNow;

			// Grab a Task group. There might not be any tasks for this level, but it's a good
			// idea to check anyway in case async work has been performed by components as part of
			// unloading or reloading the level.
			var taskGroup = BeginResourceWaitGroup_private();
			try
			{
				// reset cancellation token
				MoreAsync.CancelAndRenew( ref levelCancellationTokenSource );

				// Load Template
				if ( parameters.Template == null )
				{
					var layers = LayersToExclude().ToList();
					if ( parameters.TemplateStream != null )
					{
						parameters.Template = TObject.FromStream( parameters.TemplateStream, parameters.TemplateFile, layers );
					}
					else if ( !string.IsNullOrEmpty( parameters.TemplateFile ) )
					{
						parameters.Template = TObject.FromFile( parameters.TemplateFile, layers );
						// For a level file a/b.tx, an optional a/b.User.layer is merged into the
						// template.
						var userLayerFile = Path.Combine(Path.GetDirectoryName(parameters.TemplateFile), Path.GetFileNameWithoutExtension(parameters.TemplateFile) + ".User.layer");
						if (TalrolinStream.Exists(userLayerFile))
						{
							TObject userLayer = TObject.FromFile(userLayerFile, null);
							parameters.Template.MergeWith(userLayer);
							parameters.Template.SourceName = parameters.TemplateFile;
							TemplateManager.Default.ReleaseTemplate(userLayer); // the merge has created copies of the templates, we do not need the original user layer object.
						}

						TemplateManager.Default.SetTemplate( parameters.TemplateFile, parameters.Template );
					}

					var error = parameters.Template.GetExtendedError();
					// A template that loaded with errors aborts the load before any of the current
					// level is touched.
					if ( error != TObject.Error.None )
					{
						throw new TemplateException( "Error when loading level " + parameters.TemplateFile + " : " + error );
					}
				}

				if ( !string.IsNullOrEmpty( parameters.Template.SourceName ) )
				{
					CurrentLevelPath = parameters.Template.SourceName;
					parameters.TemplateFile = CurrentLevelPath;
				}

				Ixtarex.Sequences.SequenceReflection.Instance.ClearAllCaches();
				// Stop runs before unload, so OnStop fires while the old level is still intact.
				Stop();

				BeginUnload( parameters.ReloadWorldComponents );

				// If specified, release memory. This should be used with caution since
				// it makes a couple critical assumptions, namely that no textures are in use and that no more
				// loads will take place
				if ( parameters.UnloadSharedResources )
				{
					EndUnload();
				}

				if ( parameters.ReloadWorldComponents )
				{
					// While world components are rebuilt, their entries in the lists used during
					// loading are swapped, so the loading updates never call destroyed components.
					lock ( componentsToUpdateOnLoad )
					{
						var removedComponents = worldComponents.AllComponents.Where( c => c.UpdateOnLoad).ToList();
						componentsToUpdateOnLoad.RemoveAll( c => removedComponents.Contains( c ) );
					}

					lock( componentsToRenderOnLoad )
					{
						var removedComponents = GetComponentsToRenderOnLoad( worldComponents.AllComponents ).ToList();
						componentsToRenderOnLoad.RemoveAll( c => removedComponents.Contains( c ) );
					}

					// Renewing the world-lifetime token cancels work owned by the old world
					// components.
					MoreAsync.CancelAndRenew( ref cancellationTokenSource );
					worldComponents.Destroy();
					worldComponents = null;
					InitWorldComponents();

					lock ( componentsToUpdateOnLoad )
					{
						componentsToUpdateOnLoad.AddRange( worldComponents.AllComponents.Where( c => c.UpdateOnLoad) );
					}

					lock ( componentsToRenderOnLoad )
					{
						componentsToRenderOnLoad.AddRange( GetComponentsToRenderOnLoad( worldComponents.AllComponents ) );
					}
				}

				Root.Uncreate();

				// prepare template context, considering world headlessness
				TemplateContext context = CreateTemplateContext();

				if ( CustomLevelArguments?.FastLoad == true )
				{
					context[ "ignoreExtendedNodes" ] = CustomLevelArguments.IgnoreExtendedNodes;
					context[ "disableUntemplatedNodes" ] = CustomLevelArguments.DisableUntemplatedNodes;
					if ( CustomLevelArguments.DisableUntemplatedNodes )
					{
						// DisableClear keeps the objects that survive loading. Template nodes are
						// applied onto the existing Root rather than replacing it.
						parameters.Template.ApplyTo( Root, ApplyOptions.DefaultIgnoreExtended | ApplyOptions.DisableClear | ApplyOptions.DisableUntemplated, context );
					}
					else
					{
						parameters.Template.ApplyTo( Root, ApplyOptions.DefaultIgnoreExtended | ApplyOptions.DisableClear, context );
					}
				}
				else
				{
					context[ "handleExceptions" ] = true;
					context[ "exceptionHandler" ] = (Action<Exception>) (e => TemplateExceptionHandler( parameters, e ));
					parameters.Template.ApplyTo( Root, ApplyOptions.DefaultHandleExceptions | ApplyOptions.DisableClear, context );
					context[ "handleExceptions" ] = null;
					context[ "exceptionHandler" ] = null;
				}

				loadedTemplate = parameters.Template;
				Root.BreakTopLevelTemplate();
				// Every template in the base chain is released, because the level now owns copies
				// of what it needs.
				for ( TObject t = parameters.Template; t != null; t = t.Base as TObject )
				{
					TemplateManager.Default.ReleaseTemplate( t );
				}

				parameters.Template = null;

				EndUnload(); // destroy the remaining old game objects.

				InitLevelComponents();

				// Reset counters
				Paused = false;
				totalTime = 0;
				totalConstantFrames = 0;
				totalFrames = 0;
				TimeSpeed = 1.0f;

				Root.FinishCreate( null );

				// The template may create a main camera. It is disabled when the caller did not
				// ask for one.
				if ( MainCamera != null && !parameters.CreateMainCamera )
				{
					mainCamera.GameObject.Enabled = false;
				}

				if ( parameters.Play )
				{
					Start();
				}
			}
			finally
			{
				// Custom arguments only apply to one load, and they are reset even when the load
				// fails.
				CustomLevelArguments = null;	// allow back to the default, set custom arguments before calling LoadLevel every time.
				if (taskGroup != IntPtr.Zero)
				{
					// Waits for resource work queued during the load before the loading time is
					// measured.
					EndResourceWaitGroup_private( taskGroup );
				}

				loadingTime = DateTime.UtcNow - loadLevelStart;
				GameApplication.sLoadingTracker.PopScope("ExecuteLoadLevel");
			}
		}

		private IEnumerable< Component > GetComponentsToRenderOnLoad( IEnumerable< Component > components)
		{
			return components.Where(c => c.UpdateOnLoad && (c.GroupTable.Contains( beginRenderLayerMethodGroup ) || c.GroupTable.Contains( endRenderLayerMethodGroup )));
		}

		private void OnLoadingScene( LevelArguments parameters)
		{
			LoadingScene?.Invoke( this, new LoadingEventArgs( parameters ) );

			// This snapshot covers only the objects that survive loading. Objects of the old level
			// stop updating once loading begins.
			componentsToUpdateOnLoad = EnumerateKeepOnLoadRoots().SelectMany(r => r.AllComponents.Where(c => c.UpdateOnLoad)).ToList();
			componentsToRenderOnLoad = GetComponentsToRenderOnLoad( componentsToUpdateOnLoad).ToList();

			GetApplicationSystem<InputManager>().ShowKeyboard( false );
			RenderFilterMask |= RenderFilter.Scene3D.ToInt();
			// Posted work stays queued until loading ends and is then executed on the first normal
			// update.
			Context.Enabled = false;
		}

		private void OnLoadedScene(LevelArguments parameters, TimeSpan loadingTime)
		{
			LoadedScene?.Invoke( this, new LoadingEventArgs( parameters, loadingTime ) );

			componentsToUpdateOnLoad = null;

			lock ( componentsToRenderOnLoad )
			{
				componentsToRenderOnLoad.Clear();
			}

			// only skip render frame after first level has been loaded
			GameApplication.Instance.SkipRenderFrames = GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>().SkipRenderFrames;

			GameApplication.Instance.RemoveUnusedGlitchResources( GlitchRemoveUnusedFilter.Rest );
			GameApplication.Instance.CommitRenderWarmup(); // some part of the code don't call BeginRender

			Context.Enabled = true;
		}

		private void OnLoadingError( LevelArguments parameters, Exception exception)
		{
			componentsToUpdateOnLoad = null;
			lock ( componentsToRenderOnLoad )
			{
				componentsToRenderOnLoad.Clear();
			}

			GameApplication.Instance.RemoveUnusedGlitchResources( GlitchRemoveUnusedFilter.Rest );

			LoadingError?.Invoke( parameters, exception );
		}

		#region Async Methods

		public static Action ThreadInit;

		public Task< TResult > RunTask< TResult >( Func< TResult > function )
		{
			return GameApplication.LoadingThreadPool.Run( () =>
			{
				ThreadInit?.Invoke();

				// Awaits inside loading code continue on this world's context, not on the pool
				// thread.
				SynchronizationContext.SetSynchronizationContext( Context );
				return function();
			});
		}

		public Task RunTask( Action action )
		{
			return RunTask( () => { action(); return true; } );
		}

		private Ixtarex.Collections.HashSet<Task> objectCreationTasks = new Ixtarex.Collections.HashSet<Task>();

		/// <summary>
		/// Tracked so that disposal can wait for creations still in progress.
		/// </summary>
		internal async Task<GameObject> RegisterObjectCreationTask( Task< GameObject > task )
		{
			objectCreationTasks.Add(task);
			try
			{
				return await task;
			}
			finally
			{
				objectCreationTasks.Remove( task );
			}
		}

		#endregion

		#region Save

		public TObject SaveToTemplate()
		{
			var context = new TemplateContext( true );
			context.ExternalReferenceMode = TemplateContext.ExternalReferenceModeType.NotAllowed;
			return Root.CreateTemplateFromRoot( context);
		}

		public void SaveToStream(Stream stream, string fileName)
		{
			var template = SaveToTemplate();
			template.Save(stream, fileName);
		}

		public void SaveToFile(string fileName)
		{
			var template = SaveToTemplate();

			if ( loadedTemplate != null )
			{
				template.SortWith( loadedTemplate);
			}

			// Split layers
			List< string > layers = template.DescendantsAndSelf().Select( n => n.Node( TNode.LayerName).GetValue< string >() ).Where( l => l != null).Distinct().ToList();
			layers.Sort();

			var path = Path.GetDirectoryName(fileName);
			var baseName = Path.GetFileNameWithoutExtension(fileName);
			var layerExtendedE = ".layer";

			foreach (var l in layers)
			{
				TObject layer = (TObject) template.ExtractLayer( l);
				string layerFile = Path.Combine(path, baseName + "." + l + layerExtendedE);
				layer.Save( layerFile);
			}

			// And save the final result file
			template = (TObject) template.ExtractLayer( null);
			// The main file lists every layer except User, so the User layer loads only from its
			// side file.
			template.WriteTemplateToFile( fileName, layers.Where( l => l != "User" ) );

			CurrentLevelPath = GameApplication.GetRelativeToDataPath( fileName );
		}

		#endregion

		public void World_Disposing()
		{
			try
			{
				// Order matters: stop the level, cancel its work, let in-flight creations finish,
				// then cancel world-lifetime work before tearing down the tree.
				Stop();
				MoreAsync.CancelAndRenew(ref levelCancellationTokenSource, TimeSpan.Zero);
				while(objectCreationTasks.Any())
				{
					// Each wait removes its task from the set in RegisterObjectCreationTask's
					// finally block, so the loop ends once all creations have completed.
					objectCreationTasks.First().WaitAndWork();
				}
				MoreAsync.CancelAndRenew( ref cancellationTokenSource, TimeSpan.Zero );

				World removedWorld;

				using (Context.Scope())
				{
					BeginUnload( true );
					EndUnload();
					DestroyPools();

					worldComponents?.Destroy();
					worldComponents = null;
					Root?.Destroy();
					Root = null;
				}

				Context.Dispose();

				GameApplication.Instance.RemoveUnusedGlitchResources( GlitchRemoveUnusedFilter.Rest );
				GameApplication.Instance.AppResumed -= OnAppResumed;
				GameApplication.Instance.AppFocusGained -= OnAppFocusGained;
				GameApplication.Instance.AppMinimized -= OnAppMinimized;
				GameApplication.Instance.AppFocusLost -= OnAppFocusLost;

				// Unregistering comes last, because native callbacks may still reach this world
				// during teardown.
				nativeWorlds.TryRemove( (this as INativeReference).Self, out removedWorld );
			}
			catch ( Exception e )
			{
				Log.ErrorWhen( true, "Failed to dispose world", exception: e );
				throw; // should not happen, but better know about it.
			}
		}

		#region Debug

		private Ixtarex.Collections.HashSet<ObjectRootInfo> unrootedObjects = new Ixtarex.Collections.HashSet<ObjectRootInfo>();

		[Conditional( "LOG_UNROOTED_OBJECTS")]
		internal void AddUnrootedObject( GameObject gameObject, string previousPath )
		{
			unrootedObjects.Add( new ObjectRootInfo( gameObject, previousPath ) );
		}

		[Conditional( "LOG_UNROOTED_OBJECTS")]
		internal void RemoveUnrootedObject( GameObject gameObject )
		{
			unrootedObjects.Remove( new ObjectRootInfo( gameObject, null ) );
		}
		private void LogUnrootedObjects()
		{
			foreach ( var info in unrootedObjects )
			{
				var message = $"Unrooted object '{info.GameObject.Name}'";
				if ( info.PreviousPath != null )
				{
					message += $" with last know path '{info.PreviousPath}'";
				}
			}
		}

		public struct ObjectRootInfo : IEqualityComparer<ObjectRootInfo>
		{
			public readonly string StackTrace;
			public readonly string PreviousPath;
			public readonly GameObject GameObject;

			public ObjectRootInfo( GameObject gameObject, string previousPath )
			{
				StackTrace = MoreEnvironment.StackTrace;
				PreviousPath = previousPath;
				this.GameObject = gameObject;
			}

			public override bool Equals( object obj )
			{
				return obj != null && obj is ObjectRootInfo && Equals( this, (ObjectRootInfo) obj );
			}

			public override int GetHashCode()
			{
				return this.GameObject.GetHashCode();
			}

			public bool Equals( ObjectRootInfo x, ObjectRootInfo y )
			{
				return x.GameObject == y.GameObject;
			}

			public int GetHashCode( ObjectRootInfo obj )
			{
				return obj.GetHashCode();
			}
		}

		#endregion
	}
}
