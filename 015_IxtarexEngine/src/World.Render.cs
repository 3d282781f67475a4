/*
 * Drives rendering of the world and answers the native render callbacks. DoRender takes
 * RenderMutex and calls BeforeRender, which on the update thread snapshots the component lists. It
 * then runs the frame on the render context, through the first active IWorldRenderer or the native
 * renderer. Native code calls back through static delegates that find the world by handle in
 * nativeWorlds and walk those snapshots. The file also holds the main camera, the play mode with
 * its Start and Stop notifications, and a supersampled screenshot capture.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public partial class World
	{
		public GameSynchronizationContext RenderContext
		{
			get { return GameApplication.Instance.RenderContext; }
		}

		/// <summary>
		/// Returns the first active world renderer, or null while a level is loading.
		/// </summary>
		public IWorldRenderer Renderer
		{
			get
			{
				// While a level loads, no custom renderer is picked and DoRender falls back to the
				// native draw path.
				if ( playMode != PlayMode.Loading )
				{
					var names = EnumerateActiveComponents< IWorldRenderer >();
					return names == null ? null : names.FirstOrDefault();
				}
				else
				{
					return null;
				}
			}
		}

		public void Render(RenderInfo renderInfo, RenderTarget target, RenderFilter filter = RenderFilter.All, GameObject root = null)
		{
			// Blocks until the render delegate has finished on the render context.
			DoRender(Renderer, renderInfo, target, filter, root).Wait();
		}

		public void Render(RenderInfo renderInfo, RenderFilter filter = RenderFilter.All)
		{
			DoRender(Renderer, renderInfo, RenderTarget.ScreenRenderTarget, filter, null).Wait();
		}

		public Task RenderAsync(RenderInfo renderInfo, RenderFilter filter = RenderFilter.All)
		{
			return DoRender( Renderer, renderInfo, RenderTarget.ScreenRenderTarget, filter, null );
		}

		public void Render(RenderFilter filter = RenderFilter.All)
		{
			this.Render(RenderTarget.ScreenRenderTarget, MainCamera, filter);
		}

		public Task RenderAsync(RenderFilter filter = RenderFilter.All)
		{
			return this.RenderAsync(RenderTarget.ScreenRenderTarget, MainCamera, filter);
		}

		public Task RenderAsync(RenderInfo renderInfo, RenderTarget target, RenderFilter filter = RenderFilter.Scene3D, GameObject root = null)
		{
			return DoRender( Renderer, renderInfo, target, filter, root );
		}

		public void Render(RenderTarget target, CameraComponent camera, RenderFilter filter = RenderFilter.Scene3D, GameObject root = null)
		{
			// ViewId stays zero for the screen target, the visibility flags are read from the
			// filter bits, and only screen targets show menus.
			RenderInfo renderInfo = new RenderInfo
			{
				ViewId = target.IsScreenTarget ? IntPtr.Zero : ((INativeReference) target).Self,
				Camera = camera,
				DebugVisible = (filter & RenderFilter.DrawDebug3D) != 0,
				EditorVisible = (filter & RenderFilter.DrawEditorOnly) != 0,
				MenuVisible = target.IsScreenTarget,
				IsEditorView = false,
				Width = target.Width,
				Height = target.Height,
				PostProcessVisible = (filter & RenderFilter.PostProcess) != 0
			};
			Render(renderInfo, target, filter, root);
		}

		public Task RenderAsync( RenderTarget target, CameraComponent camera, RenderFilter filter = RenderFilter.Scene3D, GameObject root = null )
		{
			RenderInfo renderInfo = new RenderInfo
			{
				ViewId = target.IsScreenTarget ? IntPtr.Zero : ( (INativeReference) target ).Self,
				Camera = camera,
				DebugVisible = ( filter & RenderFilter.DrawDebug3D ) != 0,
				EditorVisible = ( filter & RenderFilter.DrawEditorOnly ) != 0,
				MenuVisible = target.IsScreenTarget,
				IsEditorView = false,
				Width = target.Width,
				Height = target.Height,
				PostProcessVisible = (filter & RenderFilter.PostProcess) != 0
			};
			return RenderAsync( renderInfo, target, filter, root );
		}

		internal Task DoRender( IWorldRenderer renderer, RenderInfo renderInfo, RenderTarget target, RenderFilter filter, GameObject root )
		{
			// Headless worlds have no native render setup, so an already completed task is
			// returned.
			if( Headless )
			{
				return Task.CompletedTask;
			}

			// By default, the rendering is performed on the update thread.  When the user
			// has enabled a separate rendering thread, the rendering happens on that thread.
			// We flush rendering calls since much of our render API is async.  Then we
			// wait for all rendering calls to return.

			try
			{
				// Acquired here and released when the render delegate ends, or at once when
				// BeforeRender throws, so renders are serialized across threads. Only one render may
				// be in flight at a time.
				RenderMutex.Wait();
			}
			finally
			{
			}

			// Off the update thread, the mode captured by the last BeforeRender on the update
			// thread is used, matching the component snapshots taken at the same time.
			var playMode = Context.IsOnExecutingThread ? PlayMode : renderPlayMode;

			IntPtr cameraPtr = IntPtr.Zero;
			Color clearColor = Color.Black;

			if ( playMode == PlayMode.Loading )
			{
				// While loading, only the clear color is drawn, in black and with no camera.
				filter = RenderFilter.ClearColor;
				renderInfo.DebugVisible = false;
				renderInfo.EditorVisible = false;
				renderInfo.PostProcessVisible = false;
			}
			else
			{
				cameraPtr = renderInfo.Camera?.RenderCameraSceneNode ?? IntPtr.Zero;
				clearColor = renderInfo.Camera?.ClearColor.ToLinearGamma() ?? Color.Black;
			}

			try
			{
				// If BeforeRender throws, the mutex is released here, because the render delegate
				// that would normally release it never runs.
				BeforeRender( renderInfo );
			}
			catch
			{
				RenderMutex.Release();
				throw;
			}

			// Read on the calling thread before the work is handed to the render context.
			var techniqueMap = GameApplication.Instance.GetSystem< GraphicsSystem >().CurrentMaterialTechniqueMap;

			return RenderContext.Run( () =>
			{
				try
				{
					// Refreshes the native scene manager with this frame's camera and delta time
					// before anything is drawn.
					UpdateRenderSceneManager_private( cameraPtr, DeltaTime.Seconds );

					if ( renderer != null )
					{
						try
						{
							// Exceptions accepted by the CanHandleException filter are swallowed,
							// so the finally block still releases the mutex and the frame ends
							// normally.
							renderer.Render(renderInfo, target, filter, techniqueMap, root);
						}
						catch ( Exception e ) when ( e.CanHandleException() )
						{
						}
					}
					else
					{
						Render_private(((INativeReference) target).Self, cameraPtr, (int) filter, clearColor,  techniqueMap, root == null ? IntPtr.Zero : ((INativeReference) root).Self );
					}
				}
				finally
				{
					// Released inside the render delegate, so the next render can start only after
					// this one has finished on the render context.
					RenderMutex.Release();
				}
			}, SynchronizationContextRunOption.Send );
		}


		/// <summary>
		/// Initial and maximum count of 1: at most one render is in flight across all threads.
		/// </summary>
		public SemaphoreSlim RenderMutex { get; } = new SemaphoreSlim( 1, 1 );

		/// <summary>
		/// Snapshots taken in BeforeRender and read by the native callbacks, so group changes
		/// during a render pass don't alter the lists being iterated.
		/// </summary>
		private List< Component > beginRenderComponents = new List<Component>();
		private List< Component > endRenderComponents = new List<Component>();
		private List< Component > beginRenderLayerComponents = new List< Component>();
		private List< Component > endRenderLayerComponents = new List< Component>();

		/// <summary>
		/// The play mode as seen by the render side, copied on the update thread in BeforeRender.
		/// </summary>
		private PlayMode renderPlayMode;

		// When loading a level, we are allowed to queue one level at a time.  We
		// allow users to submit the level long ahead of the level start time, but
		// the level calling the scene components ahead of time would be bad.  So, while
		// we are in the loading play mode, use a separate list of components to update.
		//
		// While in the LoadingPlayMode, iterating over the groups is a bit different since we cannot
		// call the groups, as the group membership will only be done by the update tick, and not initiated
		// from here.
		private IEnumerable< Component > EnumerateCurrentGroupComponents(ComponentGroup group)
		{
			if ( renderPlayMode == PlayMode.Loading )
			{
				return componentsToRenderOnLoad;
			}
			else
			{
				return EnumerateGroupComponents( group);
			}
		}

		private void BeforeRender( RenderInfo renderInfo )
		{
			// RenderInfo is set on every call, but the snapshots and the OnBeforeRender events
			// happen only on the update thread; calls from other threads reuse the last snapshot.
			RenderInfo = renderInfo;
			if ( Context.IsOnExecutingThread )
			{
				renderPlayMode = PlayMode;

				// Locking componentsToRenderOnLoad keeps the loader's additions and removals out
				// while that list is copied during a load.
				lock ( componentsToRenderOnLoad )
				{
					beginRenderComponents.Clear();
					beginRenderComponents.AddRange( EnumerateCurrentGroupComponents( renderMethodGroup ) );

					endRenderComponents.Clear();
					endRenderComponents.AddRange( EnumerateCurrentGroupComponents( postRenderMethodGroup ) );

					beginRenderLayerComponents.Clear();
					beginRenderLayerComponents.AddRange( EnumerateCurrentGroupComponents( beginRenderLayerMethodGroup ) );

					endRenderLayerComponents.Clear();
					endRenderLayerComponents.AddRange( EnumerateCurrentGroupComponents( endRenderLayerMethodGroup ) );

					foreach ( Component component in EnumerateCurrentGroupComponents( beforeRenderMethodGroup ) )
					{
						// OnBeforeRender runs here synchronously on the update thread, unlike
						// OnRender and OnPostRender, which are triggered later from native code
						// through the callbacks.
						Component.EventsTable.BeforeRender( component );
					}
				}

				GetApplicationSystem< GraphicsSystem >().PostProcessManager.OnBeforeRender( this );

				// Order matters: transforms are synchronized (skipped while loading), then the
				// render work queue is swapped, and the swapped queue is flushed on the render
				// context before DoRender continues.
				SynchronizeTransformations();
				SwapRenderWorkQueue_private();
				RenderContext.Run( FlushRenderWorkQueue_private, SynchronizationContextRunOption.Send );
			}
		}

		/// <summary>
		/// Invoked from native code with the world's handle. A handle not in nativeWorlds, such as
		/// one removed when its world was disposed, is ignored.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback( typeof( World.OnBeginRenderFunction ) )]
		private static void _OnBeginRender( IntPtr worldHandle )
		{
			World world;
			if ( nativeWorlds.TryGetValue( worldHandle, out world ) )
			{
				world.OnBeginRender();
			}
		}

		[MonoTouch.MonoPInvokeCallback( typeof( World.OnEndRenderFunction ) )]
		private static void _OnEndRender( IntPtr worldHandle )
		{
			World world;
			if ( nativeWorlds.TryGetValue( worldHandle, out world ) )
			{
				world.OnEndRender();
			}
		}

		/// <summary>
		/// Raises OnRender for the components in the snapshot taken by the last BeforeRender.
		/// </summary>
		internal void OnBeginRender()
		{
			{
				foreach ( Component component in beginRenderComponents )
				{
					{
						Component.EventsTable.Render( component );
					}
				}
			}
		}

		internal void OnEndRender()
		{
			{
				foreach ( Component component in endRenderComponents )
				{
					{
						Component.EventsTable.PostRender( component );
					}
				}
			}
		}

		[MonoTouch.MonoPInvokeCallback( typeof( World.OnRenderLoadingFunction ) )]
		private static void _OnRenderLoading( IntPtr worldHandle )
		{
			World world;
			if ( nativeWorlds.TryGetValue( worldHandle, out world ) )
			{
				world.OnRenderLoading();
			}
		}

		/// <summary>
		/// Raised by native code while a level loads. During loading the snapshot lists were built
		/// from the components collected for rendering on load rather than from the groups.
		/// </summary>
		public void OnRenderLoading()
		{
			foreach ( Component component in beginRenderLayerComponents )
			{
				Component.EventsTable.BeginRenderLayer( component );
			}
			foreach ( Component component in endRenderComponents )
			{
				Component.EventsTable.EndRenderLayer( component );
			}
		}

		internal void OnBeginRenderLayer(int renderLayer)
		{
			// Only components that implement IRenderLayerable and report the given layer as
			// effective get the call.
			foreach (Component component in beginRenderLayerComponents.Where(x => (x as IRenderLayerable) != null && (x as IRenderLayerable).HasEffectiveRenderLayer(renderLayer)))
			{
				Component.EventsTable.BeginRenderLayer(component);
			}
		}

		internal void OnEndRenderLayer(int renderLayer)
		{
			foreach (Component component in endRenderLayerComponents.Where(x => (x as IRenderLayerable) != null && (x as IRenderLayerable).HasEffectiveRenderLayer(renderLayer)))
			{
				Component.EventsTable.EndRenderLayer(component);
			}
		}


		/// <summary>
		/// Gets RenderInfo of the main render pass
		/// </summary>
		internal RenderInfo RenderInfo { get; private set; }

		#region CameraManagement

		public class SetActiveCameraEventArgs : EventArgs
		{
		}

		public event EventHandler<SetActiveCameraEventArgs> OnActiveCameraChanged;

		public CameraComponent MainCamera
		{
			get
			{
				return mainCamera;
			}
			set
			{
				// Headless worlds ignore the assignment, so MainCamera stays null and no event
				// fires.
				if (!Headless)
				{
					mainCamera = value;

					// The event fires on every non-headless assignment, but the native active
					// camera is set here only when the render thread is disabled.
					OnActiveCameraChanged?.Invoke(this, new SetActiveCameraEventArgs() );

					if (!GameApplication.RenderThreadEnabled)
					{
						IntPtr cameraHandle = mainCamera != null ? ((INativeReference)mainCamera).Self : IntPtr.Zero;
						SetActiveCamera_private(cameraHandle);
					}
				}
			}
		}

		#endregion

		private CameraComponent mainCamera;

		public delegate void RenderLayerHandler( int renderLayer);
		/// <summary>
		/// Static hooks invoked for every world, around that world's own layer handlers.
		/// </summary>
		public static RenderLayerHandler BeginRenderLayer;
		public static RenderLayerHandler EndRenderLayer;

		public delegate void RenderLayerHandlerCallback(IntPtr world, int renderLayer);

		/// <summary>
		/// Kept in static fields so the delegates handed to native code stay reachable and aren't
		/// collected while native code holds their function pointers.
		/// </summary>
		private static RenderLayerHandlerCallback BeginRenderLayerCallback = new RenderLayerHandlerCallback(_BeginRenderLayer);
		private static RenderLayerHandlerCallback EndRenderLayerCallback = new RenderLayerHandlerCallback(_EndRenderLayer);

		/// <summary>
		/// Maps native world handles back to managed worlds for the static callbacks. The
		/// constructor adds an entry and disposal removes it.
		/// </summary>
		private static ConcurrentDictionary< IntPtr, World > nativeWorlds = new ConcurrentDictionary< IntPtr, World >( MoreRuntime.IntPtrEqualityComparer );

		[MonoTouch.MonoPInvokeCallback( typeof( World.RenderLayerHandlerCallback ) )]
		private static void _BeginRenderLayer( IntPtr worldHandle, int renderLayer )
		{
			// The global hook runs before the world's begin handlers here, and in _EndRenderLayer
			// after its end handlers, so the two nest.
			BeginRenderLayer?.Invoke( renderLayer );

			World world;
			if ( nativeWorlds.TryGetValue( worldHandle, out world ) )
			{
				world.OnBeginRenderLayer( renderLayer );
			}
		}

		[MonoTouch.MonoPInvokeCallback( typeof( World.RenderLayerHandlerCallback ) )]
		private static void _EndRenderLayer( IntPtr worldHandle, int renderLayer )
		{
			World world;
			if ( nativeWorlds.TryGetValue( worldHandle, out world ) )
			{
				world.OnEndRenderLayer( renderLayer );
			}

			EndRenderLayer?.Invoke( renderLayer );
		}

		public enum RenderLayer
		{
			RegisterOnly = -32768, // minimum value
			EditorOutline = -20000,
			Deferred = -16384,
			PostProcessSetup = -16383,
			Background = -4000,
			Culling = -2111,
			Default = 0,
			Depth = 64,
			Outline = 4000,
			FirstPerson = 8000,
			CameraLens = 8100,
			Hud3d = 8200,
			EditorOnly =  8900,
			PostProcess = 9000,
			Menu = 10000,
			EditorOverlay = 11000
		}

		public delegate void OnBeginRenderFunction(IntPtr world);
		public delegate void OnEndRenderFunction(IntPtr world);
		public delegate void OnRenderLoadingFunction(IntPtr world);
		public delegate void OnBeginPostProcessFunction(IntPtr world, IntPtr target);
		public delegate void OnEndPostProcessFunction(IntPtr world);

		private static OnBeginRenderFunction _OnBeginRenderDelegate = _OnBeginRender;
		private static OnEndRenderFunction _OnEndRenderDelegate = _OnEndRender;
		private static OnRenderLoadingFunction _OnRenderLoadingDelegate = _OnRenderLoading;

		private static OnBeginPostProcessFunction _OnBeginPostProcessDelegate = _OnBeginPostProcess;
		private static OnEndPostProcessFunction _OnEndPostProcessDelegate = _OnEndPostProcess;

		[MonoTouch.MonoPInvokeCallback(typeof(OnBeginPostProcessFunction))]
		private static void _OnBeginPostProcess(IntPtr worldHandle, IntPtr targetHandle)
		{
			// A target that doesn't resolve to a managed RenderTarget skips post-processing
			// entirely.
			RenderTarget target = RenderTarget.GetFromNative(targetHandle);
			if (target != null)
			{
				World world;
				if ( nativeWorlds.TryGetValue( worldHandle, out world ) )
				{
					world.GetApplicationSystem<GraphicsSystem>().PostProcessManager.OnBeginPostProcess(world, target);
				}
			}
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnEndPostProcessFunction))]
		private static void _OnEndPostProcess(IntPtr worldHandle)
		{
			World world;
			if ( nativeWorlds.TryGetValue( worldHandle, out world ) )
			{
				world.GetApplicationSystem<GraphicsSystem>().PostProcessManager.OnEndPostProcess(world);
			}
		}

		/// <summary>
		/// Takes a big/high-quality screenshot of the current game view. If the width and the height are
		/// specified, they are used as is, and the AspectRatio is obeyed. Otherwise, larger dimension is
		/// set to width. The captured image will have one raster per object, and follows the AspectRatio.
		/// Render should be disabled in the 'capture callbacks' functions (see SetRenderFilterMask).
		/// </summary>
		/// <param name="camera">Camera to use for rendering.</param>
		/// <param name="fileName">Output file name.</param>
		/// <param name="width">Required width for the output file. Default is 4096</param>
		/// <param name="height">Required height for the output file. Default is 0</param>
		public void TakeScreenshot( CameraComponent camera, string fileName, int width = 4096, int height = 0)
		{
			// The exposure half-lives are zeroed for the capture so exposure doesn't keep adapting
			// across the many sub-renders; the finally block restores them.
			var exposure = Root.AllComponents.OfType< ExposureComponent >().FirstOrDefault();
			Time lighten = Time.Zero;
			Time darken = Time.Zero;
			if( exposure != null)
			{
				lighten = exposure.LightenHalfLife;
				darken = exposure.DarkenHalfLife;
				exposure.LightenHalfLife = Time.Zero;
				exposure.DarkenHalfLife = Time.Zero;
			}

			World renderWorld = this;

			// 16 per axis means 16 × 16 = 256 full renders for one screenshot.
			const int supersampling = 16; // Warning, this grows quadratically.
			int w = 0, h = 0;

			// Error checking on the input arguments
			if (width <= 0 && height <= 0)
			{
				throw new GraphicsException($"Invalid capture size '{width} x {height}'.");
			}

			if (width > 0)
			{
				w = width;
			}

			if (height > 0)
			{
				h = height;
			}

			if (w==0)
			{
				// The missing dimension follows the camera's aspect ratio. For example, width
				// 4096, height 0 and a ratio of 1.6 give a height of 2560.
				w = (int)(h * camera.AspectRatio);
			}

			if (h==0)
			{
				h = (int)(w / camera.AspectRatio);
			}

			RenderTarget big = RenderTarget.GetPooledTarget(w, h);

			RenderTarget small = RenderTarget.GetPooledTarget(w, h, new PixelFormat[] { PixelFormat.R8G8B8 }, DepthFormat.None, RenderTargetOptions.CanRead);

			Material blender = Material.FromFile("PostProcess/TextureBlend.bdae", "Add");
			blender.GetParameter("Amount1").SetValue(1.0f / ( supersampling * supersampling ));

			// One pixel spans 2/w in clip space, because normalized device coordinates run from -1
			// to 1.
			Vector2 screenSpaceMin = 2.0f * new Vector2(1.0f / w, 1.0f / h);

			BeginScene();

			bool first = true;
			bool finished = false;
			try
			{
				for (int y = 0; y < supersampling; y++)
				{
					float py = (float)y / supersampling;
					float dy = (-0.5f + py) * screenSpaceMin.Y;
					for (int x = 0; x < supersampling; x++)
					{
						float px = (float)x / supersampling;
						// The offsets step through sub-pixel positions: x 0 gives -0.5 pixel, x 8
						// gives 0 and x 15 gives 0.4375 pixel.
						float dx = (-0.5f + px) * screenSpaceMin.X;

						camera.SetProjectionOffset(new Vector2(dx, dy));

						renderWorld.Render(big, camera, (RenderFilter)(RenderFilter.All - RenderFilter.Depth));

						FlushRender();

						// With Amount1 set to 1/256, the first sample overwrites the accumulator
						// and each later one adds its share with alpha blending, so the result is
						// the average of all samples.
						blender.GetParameter("Amount0").SetValue(first ? 0.0f : 1.0f);
						small.BlitTexture(small.ColorTexture, big.ColorTexture, blender, first ? BlitTextureOptions.Render : BlitTextureOptions.Render | BlitTextureOptions.Alpha);

						FlushRender();

						first = false;
					}
				}

				camera.SetProjectionOffset(Vector2.Zero);

				EndScene();
				finished = true;

				small.SaveToFile(fileName, PixelFormat.B8G8R8);
			}
			finally
			{
				// If rendering threw, EndScene is still called here so the earlier BeginScene is
				// paired.
				if ( !finished )
				{
					EndScene();
				}

				RenderTarget.ReleasePooledTarget(big);
				RenderTarget.ReleasePooledTarget(small);
				RenderTarget.ClearPooledTargets();

				blender?.Dispose();

				if (exposure != null)
				{
					exposure.LightenHalfLife = lighten;
					exposure.DarkenHalfLife = darken;
				}
			}
		}

		#region Play Mode

		private PlayMode playMode;
		private bool started;

		public PlayMode PlayMode
		{
			get
			{
				return playMode;
			}
			set
			{
				// Assigning the current value does nothing: no notification, no Start and no Stop.
				if ( value != playMode )
				{
					PlayMode previousMode = playMode;
					playMode = value;
					OnPlayModeChanged( previousMode, playMode );
				}
			}
		}

		public event EventHandler< PlayModeChangedEventArgs > PlayModeChanged;

		private void OnPlayModeChanged( PlayMode previousMode, PlayMode mode )
		{
			// Entering Playing starts the world if it isn't started yet. Entering Stopped from a
			// started world stops it and resets the context. Any other transition only notifies
			// listeners.
			if ( mode == PlayMode.Playing && !Started )
			{
				Start();
			}
			else if ( Started && mode == PlayMode.Stopped )
			{
				Stop();
				Context.Reset();
			}

			PlayModeChangedEventArgs args = new PlayModeChangedEventArgs( previousMode, mode );
			if ( PlayModeChanged != null )
			{
				// Each handler is called separately, so an exception from one that the filter
				// accepts doesn't skip the others.
				foreach ( var callback in PlayModeChanged.GetInvocationList() )
				{
					try
					{
						( (EventHandler< PlayModeChangedEventArgs >) callback )( this, args );
					}
					catch ( Exception e ) when( e.CanHandleException() )
					{
					}
				}
			}
		}

		public bool IsRunning
		{
			get
			{
				// Trace: Stopped gives false, Loading gives the pending level's Play flag, and
				// every other mode gives true. CurrentLevelArguments is dereferenced during
				// Loading, so it must be set by then.
				bool isRunning;
				if ( PlayMode != PlayMode.Stopped )
				{
					isRunning = (PlayMode == PlayMode.Loading) && !CurrentLevelArguments.Play;
				}
				else
				{
					isRunning = true;
				}

				return !isRunning;
			}
		}

		/// <summary>
		/// Starts a world creating the OnStart notifications.
		/// Called automatically when entering in playing mode.
		/// </summary>
		private void Start()
		{
			// Guarded by started, so repeated calls don't repeat OnStart. OnPostStart runs only
			// after the whole tree has received OnStart.
			if ( started == false )
			{
				started = true;

				using (Context.Scope())
				{
					{
						Root.OnStart(null);
					}
					{
						Root.OnPostStart(null);
					}
				}
			}
		}

		/// <summary>
		/// Stops a world creating the OnStop notifications.
		/// </summary>
		private void Stop()
		{
			if ( started == true )
			{
				// Started is cleared before OnStop runs, so OnStop handlers already see Started as
				// false.
				started = false;

				using (Context.Scope())
				{
					Root.OnStop();
				}
			}
		}

		/// <summary>
		/// True when OnStart was executed.</summary>
		/// <seealso cref="Stop"/>
		public bool Started { get { return started; } }

		#endregion

		internal bool Disposed
		{
			get { return disposed; }
		}
	}
}
