/*
 * Wraps a native graphics engine object from the "nativeengine" library and plugs it into the
 * engine's system lifecycle. Construction creates the native object and stores its pointer, every
 * instance call reaches it through INativeReference.Self, and Dispose releases it. OnCreate
 * initializes the native side and sets up the screen render target and post-process manager;
 * OnUpdate runs the native frame on the render context and uploads technique maps when they have
 * changed; OnDestroy tears these down again. Technique map files are reference-counted by file
 * name and merged into one module whose text is handed to the driver. RenderPassState and the
 * static helpers read and write native render-pass state, with struct results filled through a
 * pointer to a local.
 */
namespace Ixtarex.Engine
{
	using glitch.video;
	using Ixtarex.Templates;
	using Ixtarex.Logs;
	using Ixtarex.Util;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Declares PerformanceOptionSystem and GameDefinitionSystem as dependencies; OnCreate reads
	/// GameDefinitionSystem through GetSystem, so that system has to exist when this one is
	/// created.
	/// </summary>
	[DependsOn(typeof(PerformanceOptionSystem))]
	[DependsOn(typeof(GameDefinitionSystem))]
	public class GraphicsSystem : IDisposable, INativeReference, ISystem
	{
		/// <summary>
		/// Passed by value to the native SetRenderTarget calls, so the explicit numbers must stay
		/// in step with the native enumeration.
		/// </summary>
		public enum ThreadMode
		{
			Immediate = 0,
			Parallel = 1
		}

		/// <summary>
		/// Passed as an integer to GraphicsSystem_Init_private0; the order from Debug (0) to None
		/// (5) must match the native side.
		/// </summary>
		public enum ReportLevel
		{
			Debug = 0,
			Info = 1,
			Warning = 2,
			Error = 3,
			Fatal = 4,
			None = 5
		}

		/// <summary>
		/// Bit flags that can be combined, for example BreakOnError | ParallelRendering gives 1 | 2
		/// = 3.
		/// </summary>
		[Flags]
		public enum CreationFlags
		{
			// none
			None = 0,
			// if there is one error / warning break on it
			BreakOnError = (1 << 0),
			// enable parallel rendering mode
			ParallelRendering = (1 << 1),
		}

		/// <summary>
		/// Value returned by GetDriverFamily; the numbers come straight from the native call, so
		/// they must match its enumeration.
		/// </summary>
		public enum DriverFamily
		{
			OpenGL = 0,
			DirectX = 1,
			Vulkan = 2,
			Metal = 3,
			Unknown = 4
		}


		/// <summary>
		/// Pointer to the native object. A value of zero means it was never set or has been
		/// released, and Self then throws.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr self;

		/// <summary>
		/// Set by Dispose2 so that its body runs once, however many times Dispose is called.
		/// </summary>
		bool disposed;

		/// <summary>
		/// Filled in by the native call through a raw pointer to a local copy, so each field's
		/// one-byte layout must match the native struct exactly.
		/// </summary>
		public struct PixelFormatInfo
		{
			[MarshalAs(UnmanagedType.U1)]
			public bool SupportsTexture;

			[MarshalAs(UnmanagedType.U1)]
			public bool SupportsRenderBuffer;

			[MarshalAs(UnmanagedType.U1)]
			public bool SupportsRenderTarget;
		}

		/// <summary>
		/// Every DllImport in this class binds to this one native library.
		/// </summary>
		const string DllName = "nativeengine";

		/// <summary>
		/// Features are sent to QueryFeature and DisableFeature by their ordinal, counting from
		/// zero. Inserting or reordering a member shifts every later value, so the order has to
		/// match the native list.
		/// </summary>
		public enum VideoDriverFeature
		{
			STENCIL_BUFFER,

			RENDER_TO_TARGET,

			MULTITEXTURE,

			TEXTURE_2D,
			TEXTURE_2D_ARRAY,
			TEXTURE_3D,
			TEXTURE_CUBE_MAP,
			TEXTURE_CUBE_MAP_ARRAY,
			TEXTURE_SHADOW_SAMPLERS,
			TEXTURE_NSQUARE,
			TEXTURE_NPOT,
			TEXTURE_NPOT_MIPMAP,
			TEXTURE_LINEAR_UNIFORM_PITCH,
			TEXTURE_TILED_32,
			TEXTURE_SWIZZLED,
			MIN_MAX_TEXTURE_LOD,
			ANISOTROPIC_TEXTURE_FILTER,
			TEXTURE_REPEATED_NPOT,
			TEXTURE_MIRROR,
			TEXTURE_SRGB_DECODE,
			DEPTH_TEXTURE,
			DEPTH_TEXTURE_CUBE_MAP,
			DEPTH_STENCIL_TEXTURE,
			DEPTH_TEXTURE_SAMPLING,
			FLOAT_TEXTURE,
			SRGB, //read and write
			TEXTURE_DATA_READ_BACK,// get the built in copy of the texture data (used to reload the texture after disabling the graphic device while keeping the video driver)
			GENERATE_MIPMAPS,// the driver can generate mipmaps by itself
			GENERATE_MIPMAPS_COMPRESSED,// the driver can generate mipmaps for compressed texture by itself
			GENERATE_MIPMAPS_SRGB,// the driver can generate mipmaps for sRGB mode by itself
			MAP_TEXTURE_WHOLE,

			SPARSE_VERTEX_BUFFER,
			// OES_pixel_buffer_object
			PIXEL_BUFFER_OBJECT,
			// GL_(DYNAMIC|STATIC|STREAM)_READ
			BUFFER_USAGE_READ,
			// GL_(DYNAMIC|STATIC|STREAM)_COPY
			BUFFER_USAGE_COPY,

			BEST_WITH_FRONT_TO_BACK_SORTING,

			BLEND_EQUATION,
			BLENDING_SEPARATE,
			BLEND_COLOR,
			STENCIL_SEPARATE,
			POINT_SPRITE,
			ALPHA_TEST_RENDER_STATE,
			FORCE_COMMIT_TEXTURE,
			FORCE_COMMIT_SHADER,



			// Buffer Object

			HW_MAP_BUFFER,
			HW_MAP_BUFFER_READ,
			HW_MAP_BUFFER_RANGE,
			HW_MAP_UNSYNCHRONIZED,
			HW_MAP_EXPLICIT_FLUSH,
			HW_MAP_BUFFER_PERSISTENT,

			NV_COVERAGE_SAMPLE_AA,
			FRAMEBUFFER_MULTISAMPLE,
			FRAMEBUFFER_DEPTH_MULTISAMPLE,
			FRAMEBUFFER_STENCIL_MULTISAMPLE,
			FRAMEBUFFER_MULTISAMPLE_STORE,
			FRAMEBUFFER_MULTISAMPLE_RENDERBUFFER_RESOLVE,
			FRAMEBUFFER_WITH_TEXTURE_MIPMAP_LEVEL,
			FRAMEBUFFER_DISCARD,

			// Query
			QUERY,
			QUERY_SAMPLE_COUNT,
			QUERY_PREDICATE,
			QUERY_PREDICATE_CONSERVATIVE,
			QUERY_PRIMITIVES_GENERATED,
			QUERY_TRANSFORM_FEEDBACK_PRIMITIVES_WRITTEN,
			QUERY_TIME_ELAPSED,
			SYNC,
			SYNC_MULTITHREADED_QUERY,

			// Transform Feedback
			TRANSFORM_FEEDBACK,


			DRAW_INSTANCED,
			DRAW_INSTANCED_ARRAYS,  // glDrawArrayInstanced + glDrawElementsInstanced

			COMPILED_SHADER_CACHE,
			COMPUTE_SHADER,
			SHADER_FRAMEBUFFER_FETCH,
			SHADER_FRAMEBUFFER_FETCH_DEPTH_STENCIL,
			FRAGMENT_SHADER_HIGHP,
			SHADER_VERTEX_ID,

			ATTRIBUTE_LESS_DRAW,

			PARAMETER_BLOCK,
			DEPTH_STENCIL_BUFFER_READBACK,

			PARALLEL_RENDER_MODE,
			CONTEXT_GRAPHIC_THREAD,


			/// <summary>
			/// Because members are numbered from zero, COUNT equals the number of features listed
			/// before it; it is not a feature itself.
			/// </summary>
			COUNT
		};

		/// <summary>
		/// Called only from CloseHandle, and only when this instance owns the native object.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_Destruct(IntPtr self);

		/// <summary>
		/// Returns a new native object; ConstructNative stores the pointer through InitSelf.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GraphicsSystem_Construct();

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_Init_private(IntPtr self);

		/// <summary>
		/// Same as the plain init, but also passes a report level and creation flags.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_Init_private0(IntPtr self, ReportLevel reportLevel, CreationFlags creationFlags);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern int GraphicsSystem_GetAnimationStreamingCacheSizeKb(IntPtr self);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetAnimationStreamingCacheSizeKb(IntPtr self, int cacheSize);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern GraphicsSystem.DriverFamily GraphicsSystem_GetDriverFamily(IntPtr self);

		/// <summary>
		/// Going through Self means this throws ObjectDisposedException once the native pointer has
		/// been cleared.
		/// </summary>
		public GraphicsSystem.DriverFamily GetDriverFamily()
		{
			return GraphicsSystem_GetDriverFamily(((INativeReference)this).Self);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_ShowSplashScreen(IntPtr self, String splashscreenFileName);

		/// <summary>
		/// The name is encoded into a native UTF-8 buffer and read back with PtrToStringAnsi, so
		/// each encoded byte becomes one char before the import marshals the string again. If the
		/// marshaler returns zero, the original string is passed unchanged. The buffer is freed
		/// only after the native call has returned.
		/// </summary>
		public void ShowSplashScreen(String splashscreenFileName)
		{
			IntPtr self = ((INativeReference)this).Self;
			var splashscreenFileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(splashscreenFileName);
			splashscreenFileName = splashscreenFileNamePtr == IntPtr.Zero ? splashscreenFileName : Marshal.PtrToStringAnsi(splashscreenFileNamePtr);
			GraphicsSystem_ShowSplashScreen(self, splashscreenFileName);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(splashscreenFileNamePtr);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetPostProcessManager_private(IntPtr self, IntPtr instance);

		/// <summary>
		/// OnCreate passes the post-process manager's native pointer here, and OnDestroy passes
		/// zero to detach it.
		/// </summary>
		protected void SetPostProcessManager_private(IntPtr instance)
		{
			GraphicsSystem_SetPostProcessManager_private(((INativeReference)this).Self, instance);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_CommitRenderWarmup(IntPtr self);

		public void CommitRenderWarmup()
		{
			GraphicsSystem_CommitRenderWarmup(((INativeReference)this).Self);
		}
		/// <summary>
		/// This import and QueryFeature take no instance pointer, so they never go through Self and
		/// do not throw after disposal.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_DisableFeature(VideoDriverFeature feature);


		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool GraphicsSystem_QueryFeature(VideoDriverFeature feature);

		/// <summary>
		/// A thin static wrapper that passes the feature ordinal to the native side.
		/// </summary>
		internal static void DisableFeature(VideoDriverFeature feature)

		{

			GraphicsSystem_DisableFeature(feature);

		}


		/// <summary>
		/// The native boolean is read as a single byte, as the return MarshalAs on the import
		/// states.
		/// </summary>
		public static bool QueryFeature(VideoDriverFeature feature)

		{

			return GraphicsSystem_QueryFeature(feature);

		}

		// Mono marshaller fails to unmarshal a dynamic array of strings
		// and it would be a waste of time writing our own marshaller
		public struct TempStringArray_private
		{
			/// <summary>
			/// Native pointer to an array of Count pointers, each one to an ANSI string.
			/// </summary>
			public IntPtr Data;
			/// <summary>
			/// GLExtensions treats a negative count as a failure and zero as an empty list.
			/// </summary>
			public int Count;
		};
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_AcquireGLExtensions_private(IntPtr self, IntPtr ret);

		/// <summary>
		/// The native side fills the struct and still owns the strings it points to, so every
		/// result must be passed back to ReleaseGLExtensions_private.
		/// </summary>
		unsafe protected GraphicsSystem.TempStringArray_private AcquireGLExtensions_private()
		{
			IntPtr self = ((INativeReference)this).Self;
			TempStringArray_private result = new TempStringArray_private();
			// result is a stack local, so taking its address needs no pinning. The native call
			// must not keep the pointer after it returns.
			IntPtr marshaled_result = new IntPtr(&result);
			GraphicsSystem_AcquireGLExtensions_private(self, marshaled_result);
			return result;
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_ReleaseGLExtensions_private(IntPtr self, IntPtr exts);

		/// <summary>
		/// exts is a by-value parameter and so a local copy; the native side reads Data and Count
		/// from that copy's address to free what it handed out.
		/// </summary>
		unsafe protected void ReleaseGLExtensions_private(GraphicsSystem.TempStringArray_private exts)
		{
			IntPtr self = ((INativeReference)this).Self;
			IntPtr marshaled_exts = new IntPtr(&exts);
			GraphicsSystem_ReleaseGLExtensions_private(self, marshaled_exts);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_GetPixelFormatInfo(IntPtr self, E_PIXEL_FORMAT fmt, IntPtr ret);

		/// <summary>
		/// Same pattern as the other getters: a zeroed local is filled through its address by the
		/// native call and then returned by value.
		/// </summary>
		unsafe public GraphicsSystem.PixelFormatInfo GetPixelFormatInfo(E_PIXEL_FORMAT fmt)
		{
			IntPtr self = ((INativeReference)this).Self;
			PixelFormatInfo result = new PixelFormatInfo();
			IntPtr marshaled_result = new IntPtr(&result);
			GraphicsSystem_GetPixelFormatInfo(self, fmt, marshaled_result);
			return result;
		}

		/// <summary>
		/// Static setting that does not belong to any instance, so it can be read or changed before
		/// construction or after disposal.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool GraphicsSystem_GetEnableIOSOpenGLMultithreadedDriver();

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetEnableIOSOpenGLMultithreadedDriver([MarshalAs(UnmanagedType.U1)] bool value);

		/// <summary>
		/// Static, like the iOS driver flag; the default sorting method is held on the native side.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern OpaqueSortingMethod GraphicsSystem_GetDefaultOpaqueSortingMethod();

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetDefaultOpaqueSortingMethod(OpaqueSortingMethod method);

		/// <summary>
		/// Assigned in OnCreate and set back to null in OnDestroy, so it is null outside that span.
		/// </summary>
		public PostProcessManager PostProcessManager { get; private set; }

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_Run_private(IntPtr self);

		/// <summary>
		/// Called by OnUpdate through the render context, which waits for it to finish.
		/// </summary>
		protected void Run_private()
		{
			GraphicsSystem_Run_private(((INativeReference)this).Self);
		}

		/// <summary>
		/// Each get and set goes straight to the native object; nothing is cached on the managed
		/// side.
		/// </summary>
		public int AnimationStreamingCacheSizeKb
		{
			get
			{
				return GraphicsSystem_GetAnimationStreamingCacheSizeKb(((INativeReference)this).Self);
			}
			set
			{
				GraphicsSystem_SetAnimationStreamingCacheSizeKb(((INativeReference)this).Self, value);
			}
		}

		/// <summary>
		/// Static pass-through to the native flag.
		/// </summary>
		public static bool EnableIOSOpenGLMultithreadedDriver
		{
			get
			{
				return GraphicsSystem_GetEnableIOSOpenGLMultithreadedDriver();
			}
			set
			{
				GraphicsSystem_SetEnableIOSOpenGLMultithreadedDriver(value);
			}
		}

		public static OpaqueSortingMethod DefaultOpaqueSortingMethod
		{
			get
			{
				return GraphicsSystem_GetDefaultOpaqueSortingMethod();
			}
			set
			{
				GraphicsSystem_SetDefaultOpaqueSortingMethod(value);
			}
		}

		/// <summary>
		/// Every instance wrapper reads the pointer through here. After CloseHandle sets self to
		/// zero, a call such as GetDriverFamily throws ObjectDisposedException naming the runtime
		/// type.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		/// <summary>
		/// Raised only by Dispose2 when disposing is true, before the native handle is closed.
		/// </summary>
		protected event Action Disposing;

		/// <summary>
		/// When false, CloseHandle leaves the native object alone and InitSelf suppresses the
		/// finalizer.
		/// </summary>
		bool autoDestroy = true;
		/// <summary>
		/// Stores the pointer and the ownership choice. Passing autoDestroy false also drops this
		/// object from finalization, because it will not destroy the native object.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destroys only an owned, non-zero pointer, then zeroes it so the object cannot be
		/// destroyed twice and later Self calls throw.
		/// </summary>
		void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				GraphicsSystem_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Runs the disposing path first, then removes this object from finalization so the
		/// finalizer's warning is not printed.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Public entry point that forwards to the explicit interface implementation, so both paths
		/// share one body.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// With disposing true, Disposing subscribers run while the native handle is still valid.
		/// CloseHandle runs in both cases, and the disposed flag turns any later call into a no-op.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (Disposing != null)
						Disposing();
				}

				CloseHandle();
				this.disposed = true;
			}
		}

		/// <summary>
		/// Only writes a warning. It runs only for instances that neither Dispose nor
		/// InitSelf(autoDestroy false) removed from finalization.
		/// </summary>
		~GraphicsSystem()
		{
			Console.WriteLine("WARNING: Object of type GraphicsSystem was not disposed");
		}

		/// <summary>
		/// Calls the virtual ConstructNative, so an override runs before the body of any derived
		/// constructor.
		/// </summary>
		[PreserveAttribute]
		public GraphicsSystem()
		{
			ConstructNative();
		}

		/// <summary>
		/// The default creates an owned native object. Overrides can supply another pointer or
		/// ownership through InitSelf.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf(GraphicsSystem_Construct(),true);
		}

		/// <summary>
		/// Used by OnCreate; it needs the pointer stored by ConstructNative.
		/// </summary>
		protected void Init_private()
		{
			GraphicsSystem_Init_private(((INativeReference)this).Self);
		}

		protected void Init_private(ReportLevel reportLevel, CreationFlags creationFlags)
		{
			GraphicsSystem_Init_private0(((INativeReference)this).Self, reportLevel, creationFlags);
		}

		#region ISystem implementation

		/// <summary>
		/// Native init comes first because everything after it uses the native object. The
		/// post-process manager's pointer is handed over only once the manager exists.
		/// RenderThreadEnabled is true only when the game definition enables it and the application
		/// is not running headless.
		/// </summary>
		void ISystem.OnCreate()
		{
			Init_private();
			RenderTarget.ScreenRenderTarget = new RenderTarget(0);

			this.PostProcessManager = new PostProcessManager();
			SetPostProcessManager_private(((INativeReference)this.PostProcessManager).Self);

			GameApplication.RenderThreadEnabled = GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameDefinitionComponent.RenderThreadEnabled && !GameApplication.Instance.Args.Headless;
		}

		/// <summary>
		/// While the application is interrupted the native frame is skipped, but pending technique
		/// map changes are still uploaded. The text is built on the calling thread before dispatch,
		/// and Send waits for the upload, so the dirty flag is cleared only after the upload has
		/// finished.
		/// </summary>
		void ISystem.OnUpdate(double dt)
		{
			if (!GameApplication.Instance.Interrupted)
			{
				GameApplication.Instance.RenderContext.Run(()=> Run_private(), SynchronizationContextRunOption.Send);
			}
			if (techniqueMapsDirty)
			{
				string text = TechniqueMapsModule.ToString();
				GameApplication.Instance.RenderContext.Run(() => LoadTechniquesMaps(text), SynchronizationContextRunOption.Send);
				techniqueMapsDirty = false;
			}
		}

		/// <summary>
		/// Raised at the very start of OnDestroy, while the screen target and post-process manager
		/// still exist.
		/// </summary>
		public event Action OnBeforeDestroy;

		/// <summary>
		/// Order of teardown: the screen target is disposed, then the post-process manager is
		/// disposed and the native side is given a zero pointer in its place, and finally the
		/// pooled render targets are cleared.
		/// </summary>
		void ISystem.OnDestroy()
		{
			if(OnBeforeDestroy != null)
				OnBeforeDestroy();
			RenderTarget.ScreenRenderTarget.Dispose();
			RenderTarget.ScreenRenderTarget = null;
			this.PostProcessManager.Dispose();
			this.PostProcessManager = null;
			SetPostProcessManager_private(IntPtr.Zero);
			RenderTarget.ClearPooledTargets();
		}

		#endregion


		#region Helpers

		/// <summary>
		/// Built lazily on the first read and cached afterwards. A negative native count throws,
		/// and zero yields an empty set. Every string is copied into managed memory before the
		/// native array is released in finally, so the set never points into native memory.
		/// Duplicate names collapse in the HashSet.
		/// </summary>
		public IReadOnlyCollection<string> GLExtensions
		{
			get
			{
				if (glExtensions != null)
				{
					return glExtensions;
				}

				var exts = AcquireGLExtensions_private();
				if (exts.Count < 0)
				{
					throw new ApplicationException("Failed to allocate OpenGL extensions");
				}

				try
				{
					var set = new HashSet<string>();
					if (exts.Count > 0)
					{
						var namePtrs = new IntPtr[exts.Count];
						// Copies exts.Count raw string pointers out of the native array, for
						// example three pointers for three extensions.
						Marshal.Copy(exts.Data, namePtrs, 0, exts.Count);
						for (var i = 0; i < exts.Count; ++i)
						{
							set.Add(Marshal.PtrToStringAnsi(namePtrs[i]));
						}
					}
					// If two threads build the set at the same time, only the first one is stored;
					// both then return that stored instance.
					Interlocked.CompareExchange(ref glExtensions, set, null);
				}
				finally
				{
					ReleaseGLExtensions_private(exts);
				}

				return glExtensions;
			}
		}
		/// <summary>
		/// Cache behind GLExtensions; it is never reset, so the set is built at most once per
		/// stored instance.
		/// </summary>
		HashSet<string> glExtensions;

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_UnloadTechniqueMaps_private(IntPtr self);

		/// <summary>
		/// Takes a pointer and a byte length; LoadTechniquesMaps supplies both from a pinned UTF-8
		/// array.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_LoadTechniqueMapsFromText_private(IntPtr self, IntPtr text, int len);

		protected void UnloadTechniqueMaps_private()
		{
			GraphicsSystem_UnloadTechniqueMaps_private(((INativeReference)this).Self);
		}

		protected void LoadTechniqueMapsFromText_private(IntPtr text, int len)
		{
			GraphicsSystem_LoadTechniqueMapsFromText_private(((INativeReference)this).Self, text, len);
		}

		/// <summary>
		/// -1 stands for no map. The CurrentTechniqueMap setter writes -1 for a null or empty name,
		/// or else the native index.
		/// </summary>
		public int CurrentMaterialTechniqueMap { get; set; } = -1;

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GraphicsSystem_GetTechniqueMapName_private(IntPtr self, int index);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern int GraphicsSystem_GetTechniqueMapIndex_private(IntPtr self, String name);

		/// <summary>
		/// The native call returns a pointer to a UTF-8 string, which the marshaler turns into a
		/// managed string.
		/// </summary>
		protected string GetTechniqueMapName_private(int index)
		{
			IntPtr self = ((INativeReference)this).Self;
			var resultPtr = GraphicsSystem_GetTechniqueMapName_private(self, index);
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(resultPtr);
		}

		/// <summary>
		/// Follows the same encode, re-read, call and free steps as ShowSplashScreen; the native
		/// buffer is freed after the lookup returns.
		/// </summary>
		protected int GetTechniqueMapIndex_private(String name)
		{
			IntPtr self = ((INativeReference)this).Self;
			var namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			name = namePtr == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(namePtr);
			var result = GraphicsSystem_GetTechniqueMapIndex_private(self, name);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
			return result;
		}

		/// <summary>
		/// Pairs a loaded module with the number of Add calls not yet matched by Remove.
		/// </summary>
		private class RefCountedTechMapModule
		{
			public TechniqueMapModule Module { get; set; }
			public int RefCounter { get; set; }
		}

		// A key of techniqueMapsModules is full path of techmap file

		Dictionary<string, RefCountedTechMapModule> techniqueMapsModules = new Dictionary<string, RefCountedTechMapModule>();

		/// <summary>
		/// Replaced by UpdateTechniqueMapsModule with the merge of all currently loaded modules;
		/// OnUpdate turns it into text for the driver.
		/// </summary>
		public TechniqueMapModule TechniqueMapsModule { get; set; } = new TechniqueMapModule();

		/// <summary>
		/// Set when the merged module changes and cleared by OnUpdate after the driver has reloaded
		/// it.
		/// </summary>
		private bool techniqueMapsDirty = false;

		/// <summary>
		/// Returns null for a null or empty name and throws FileNotFoundException when
		/// TalrolinStream reports the file missing. The content itself is read through AssetStream.
		/// </summary>
		static TechniqueMapModule LoadTechniqueMapModule(string fileName)
		{
			TechniqueMapModule module = null;
			// load module with materials and techniquesmaps
			if (!String.IsNullOrEmpty(fileName))
			{
				if (!TalrolinStream.Exists(fileName))
					throw new FileNotFoundException(fileName);

				module = TechniqueMapModule.FromString(AssetStream.ReadAllText(fileName, false));
			}
			return module;
		}

		/// <summary>
		/// Example: the first Add("a") loads the file, stores it with count 1 and rebuilds the
		/// merged module, while a second Add("a") only raises the count to 2. A null name returns
		/// null. The key is the name exactly as given, so two spellings of one path make two
		/// entries.
		/// </summary>
		public TechniqueMapModule AddTechniqueMapModule(string fileName)
		{
			RefCountedTechMapModule techmapModule = null;

			if (fileName != null)
			{
				if (!techniqueMapsModules.TryGetValue(fileName, out techmapModule))
				{
					TechniqueMapModule module = LoadTechniqueMapModule(fileName);
					if (module != null)
					{
						// merge loaded module with techmaps
						techmapModule = new RefCountedTechMapModule { Module = module, RefCounter = 1 };
						techniqueMapsModules.Add(fileName, techmapModule);

						UpdateTechniqueMapsModule();
					}
				}
				else
				{
					// module is already loaded; increment ref counter
					techmapModule.RefCounter++;
				}
			}
			return techmapModule == null ? null : techmapModule.Module;
		}

		/// <summary>
		/// Example: with count 2, one Remove leaves 1 and changes nothing else, and a second Remove
		/// reaches 0, deletes the entry and rebuilds the merge. Unknown or null names are ignored.
		/// </summary>
		public void RemoveTechniqueMapModule(string fileName)
		{
			RefCountedTechMapModule module;
			if (fileName != null && techniqueMapsModules.TryGetValue(fileName, out module))
			{
				module.RefCounter--;
				if (module.RefCounter == 0)
				{
					techniqueMapsModules.Remove(fileName);
					UpdateTechniqueMapsModule();
				}
			}
		}

		/// <summary>
		/// Builds a fresh module rather than editing the old one, so removed modules drop out.
		/// Modules are merged in dictionary enumeration order. The dirty flag defers the driver
		/// upload to the next OnUpdate.
		/// </summary>
		void UpdateTechniqueMapsModule()
		{
			TechniqueMapsModule = new TechniqueMapModule();		// Create new module

			techniqueMapsModules.ForEach((e) => TechniqueMapsModule.MergeWith(e.Value.Module));
			techniqueMapsDirty = true;
		}

		// Reload TechniqueMaps in the driver
		void LoadTechniquesMaps(string text)
		{
			// delete all techniquemaps of the driver
			UnloadTechniqueMaps_private();

			// The byte count, not the string length, goes to native code; for example "é" is one
			// char but two UTF-8 bytes.
			var bytes = Encoding.UTF8.GetBytes(text);
			unsafe
			{
				// Pinning keeps the array from moving during the native call, which reads straight
				// from ptr.
				fixed (byte* ptr = bytes)
				{
					LoadTechniqueMapsFromText_private((IntPtr)ptr, bytes.Length);
				}
			}
		}

		/// <summary>
		/// The getter passes the stored index straight to native code, including -1. The setter
		/// maps a null or empty name to -1 without making a native call.
		/// </summary>
		public string CurrentTechniqueMap
		{
			get
			{
				return GetTechniqueMapName_private(this.CurrentMaterialTechniqueMap);
			}
			set
			{
				CurrentMaterialTechniqueMap = String.IsNullOrEmpty(value) ? -1 : GetTechniqueMapIndex_private(value);
			}
		}
		#endregion

		#region Render Targets
		/// <summary>
		/// Written and read through a raw pointer, so its two floats must match the native layout
		/// in order and size.
		/// </summary>
		public struct DepthRange
		{
			public float nearValue;
			public float farValue;
		}

		/// <summary>
		/// Holds only a native handle, so copies of the struct share one native state. Call Dispose
		/// on one copy only, because the other copies keep the old pointer. A default value has a
		/// zero handle until Create is called.
		/// </summary>
		public struct RenderPassState
		{
			internal IntPtr Handle { get; set; }

			/// <summary>
			/// Stores a new native state. Any handle held before is overwritten without being
			/// destroyed.
			/// </summary>
			internal void Create()
			{
				Handle = CreateRenderPassState_private();
			}

			/// <summary>
			/// Creates a separate native state and copies this one into it; the clone has its own
			/// handle and must be disposed on its own.
			/// </summary>
			internal RenderPassState Clone()
			{
				var s = new RenderPassState();
				s.Create();
				CopyRenderPassState(s, this);
				return s;
			}

			/// <summary>
			/// Checking for zero makes a second Dispose on the same copy do nothing.
			/// </summary>
			internal void Dispose()
			{
				if (Handle != IntPtr.Zero)
				{
					DestroyRenderPassState_private(Handle);
					Handle = IntPtr.Zero;
				}
			}

			/// <summary>
			/// Like every property below, each get and set goes to the native state through Handle,
			/// so Create must have been called first.
			/// </summary>
			public string MaterialTechniqueMap
			{
				get
				{
					return GetRenderPassStateMaterialTechniqueMap_private(Handle);
				}
				set
				{
					SetRenderPassStateMaterialTechniqueMap_private(Handle, value);
				}
			}
			public AxisBox2 Viewport
			{
				get
				{
					return GetRenderPassStateViewport_private(Handle);
				}
				set
				{
					SetRenderPassStateViewport_private(Handle, value);
				}
			}
			public Color ClearColor
			{
				get
				{
					return GetRenderPassStateClearColor_private(Handle);
				}
				set
				{
					SetRenderPassStateClearColor_private(Handle, value);
				}
			}
			public float ClearDepth
			{
				get
				{
					return GetRenderPassStateClearDepth_private(Handle);
				}
				set
				{
					SetRenderPassStateClearDepth_private(Handle, value);
				}
			}
			public int ClearStencil
			{
				get
				{
					return GetRenderPassStateClearStencil_private(Handle);
				}
				set
				{
					SetRenderPassStateClearStencil_private(Handle, value);
				}
			}
			public DepthRange DepthRange
			{
				get
				{
					return GetRenderPassStateDepthRange_private(Handle);
				}
				set
				{
					SetRenderPassStateDepthRange_private(Handle, value);
				}
			}
			public bool ScissorTestEnable
			{
				get
				{
					return GetRenderPassStateScissorTestEnable_private(Handle);
				}
				set
				{
					SetRenderPassStateScissorTestEnable_private(Handle, value);
				}
			}
			public AxisBox2 Scissor
			{
				get
				{
					return GetRenderPassStateScissor_private(Handle);
				}
				set
				{
					SetRenderPassStateScissor_private(Handle, value);
				}
			}
			/// <summary>
			/// Reads and writes the Projection slot through GetTransform and SetTransform.
			/// </summary>
			public Matrix4 ProjectionMatrix
			{
				get
				{
					return GetTransform(TransformState.Projection);
				}
				set
				{
					SetTransform(TransformState.Projection, value);
				}
			}
			/// <summary>
			/// Reads and writes the View slot through GetTransform and SetTransform.
			/// </summary>
			public Matrix4 ViewMatrix
			{
				get
				{
					return GetTransform(TransformState.View);
				}
				set
				{
					SetTransform(TransformState.View, value);
				}
			}
			public Matrix4 GetTransform(TransformState state)
			{
				return GetRenderPassStateTransform_private(Handle, state);
			}
			public void SetTransform(TransformState state, Matrix4 m)
			{
				SetRenderPassStateTransform_private(Handle, state, m);
			}
			/// <summary>
			/// Each bool crosses to native code as one byte, as the import declares.
			/// </summary>
			public void SetColorMask(bool r, bool g, bool b, bool a)
			{
				SetRenderPassStateColorMask_private(Handle, r, g, b, a);
			}
		}

		/// <summary>
		/// Static: render-pass states are created without a GraphicsSystem instance pointer.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GraphicsSystem_CreateRenderPassState_private();

		protected static IntPtr CreateRenderPassState_private()
		{
			return GraphicsSystem_CreateRenderPassState_private();
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_DestroyRenderPassState_private(IntPtr state);

		protected static void DestroyRenderPassState_private(IntPtr state)
		{
			GraphicsSystem_DestroyRenderPassState_private(state);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GraphicsSystem_GetRenderPassStateMaterialTechniqueMap_private(IntPtr state);

		/// <summary>
		/// Converts the native UTF-8 result into a managed string.
		/// </summary>
		protected static string GetRenderPassStateMaterialTechniqueMap_private(IntPtr state)
		{
			var resultPtr = GraphicsSystem_GetRenderPassStateMaterialTechniqueMap_private(state);
			return(string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(resultPtr);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateMaterialTechniqueMap_private(IntPtr state, String value);

		/// <summary>
		/// Follows the same encode, re-read, call and free steps as GetTechniqueMapIndex_private.
		/// </summary>
		protected static void SetRenderPassStateMaterialTechniqueMap_private(IntPtr state, String value)
		{
			var valuePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
			value = valuePtr == IntPtr.Zero ? value : Marshal.PtrToStringAnsi(valuePtr);
			GraphicsSystem_SetRenderPassStateMaterialTechniqueMap_private(state, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(valuePtr);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_GetRenderPassStateViewport_private(IntPtr state, IntPtr ret);

		/// <summary>
		/// The native call writes the viewport into the stack local through its address, and the
		/// filled value is returned by copy.
		/// </summary>
		unsafe protected static AxisBox2 GetRenderPassStateViewport_private(IntPtr state)
		{
			AxisBox2 result = new AxisBox2();
			IntPtr marshaled_result = new IntPtr(&result);
			GraphicsSystem_GetRenderPassStateViewport_private(state, marshaled_result);
			return result;
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateViewport_private(IntPtr state, IntPtr value);

		/// <summary>
		/// value is a by-value parameter and so a local, and its address stays valid for the length
		/// of the native call.
		/// </summary>
		unsafe protected static void SetRenderPassStateViewport_private(IntPtr state, AxisBox2 value)
		{
			var marshaled_value = new IntPtr(&value);
			GraphicsSystem_SetRenderPassStateViewport_private(state, marshaled_value);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_GetRenderPassStateClearColor_private(IntPtr state, IntPtr ret);

		unsafe protected static Color GetRenderPassStateClearColor_private(IntPtr state)
		{
			Color result = new Color();
			IntPtr marshaled_result = new IntPtr(&result);
			GraphicsSystem_GetRenderPassStateClearColor_private(state, marshaled_result);
			return result;
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateClearColor_private(IntPtr state, IntPtr value);

		unsafe protected static void SetRenderPassStateClearColor_private(IntPtr state, Color value)
		{
			var marshaled_value = new IntPtr(&value);
			GraphicsSystem_SetRenderPassStateClearColor_private(state, marshaled_value);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern float GraphicsSystem_GetRenderPassStateClearDepth_private(IntPtr state);

		protected static float GetRenderPassStateClearDepth_private(IntPtr state)
		{
			return GraphicsSystem_GetRenderPassStateClearDepth_private(state);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateClearDepth_private(IntPtr state, float value);

		protected static void SetRenderPassStateClearDepth_private(IntPtr state, float value)
		{
			GraphicsSystem_SetRenderPassStateClearDepth_private(state, value);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern int GraphicsSystem_GetRenderPassStateClearStencil_private(IntPtr state);

		protected static int GetRenderPassStateClearStencil_private(IntPtr state)
		{
			return GraphicsSystem_GetRenderPassStateClearStencil_private(state);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateClearStencil_private(IntPtr state, int value);

		protected static void SetRenderPassStateClearStencil_private(IntPtr state, int value)
		{
			GraphicsSystem_SetRenderPassStateClearStencil_private(state, value);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_GetRenderPassStateDepthRange_private(IntPtr state, IntPtr ret);

		unsafe protected static DepthRange GetRenderPassStateDepthRange_private(IntPtr state)
		{
			DepthRange result = new DepthRange();
			IntPtr marshaled_result = new IntPtr(&result);
			GraphicsSystem_GetRenderPassStateDepthRange_private(state, marshaled_result);
			return result;
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateDepthRange_private(IntPtr state, IntPtr value);

		unsafe protected static void SetRenderPassStateDepthRange_private(IntPtr state, DepthRange value)
		{
			var marshaled_value = new IntPtr(&value);
			GraphicsSystem_SetRenderPassStateDepthRange_private(state, marshaled_value);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool GraphicsSystem_GetRenderPassStateScissorTestEnable_private(IntPtr state);

		protected static bool GetRenderPassStateScissorTestEnable_private(IntPtr state)
		{
			return GraphicsSystem_GetRenderPassStateScissorTestEnable_private(state);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateScissorTestEnable_private(
			IntPtr state,
			[MarshalAs(UnmanagedType.U1)] bool value
			);

		protected static void SetRenderPassStateScissorTestEnable_private(IntPtr state,
			[MarshalAs(UnmanagedType.U1)] bool value
			)
		{
			GraphicsSystem_SetRenderPassStateScissorTestEnable_private(state, value);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_GetRenderPassStateScissor_private(IntPtr state, IntPtr ret);

		unsafe protected static AxisBox2 GetRenderPassStateScissor_private(IntPtr state)
		{
			AxisBox2 result = new AxisBox2();
			IntPtr marshaled_result = new IntPtr(&result);
			GraphicsSystem_GetRenderPassStateScissor_private(state, marshaled_result);
			return result;
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateScissor_private(IntPtr state, IntPtr value);

		unsafe protected static void SetRenderPassStateScissor_private(IntPtr state, AxisBox2 value)
		{
			var marshaled_value = new IntPtr(&value);
			GraphicsSystem_SetRenderPassStateScissor_private(state, marshaled_value);
		}

		/// <summary>
		/// Sent as an ordinal. World has no property on RenderPassState and is reached only through
		/// GetTransform and SetTransform.
		/// </summary>
		public enum TransformState
		{
			Projection,
			View,
			World
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_GetRenderPassStateTransform_private(IntPtr state, TransformState s, IntPtr ret);

		unsafe protected static Matrix4 GetRenderPassStateTransform_private(IntPtr state, TransformState s)
		{
			Matrix4 result = new Matrix4();
			IntPtr marshaled_result = new IntPtr(&result);
			GraphicsSystem_GetRenderPassStateTransform_private(state, s, marshaled_result);
			return result;
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateTransform_private(IntPtr state, TransformState s, IntPtr m);

		unsafe protected static void SetRenderPassStateTransform_private(IntPtr state, TransformState s, Matrix4 m)
		{
			var marshaled_m = new IntPtr(&m);
			GraphicsSystem_SetRenderPassStateTransform_private(state, s, marshaled_m);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderPassStateColorMask_private(IntPtr state,
			[MarshalAs(UnmanagedType.U1)] bool r,
			[MarshalAs(UnmanagedType.U1)] bool g,
			[MarshalAs(UnmanagedType.U1)] bool b,
			[MarshalAs(UnmanagedType.U1)] bool a
			);

		protected static void SetRenderPassStateColorMask_private(IntPtr state,
			[MarshalAs(UnmanagedType.U1)] bool r,
			[MarshalAs(UnmanagedType.U1)] bool g,
			[MarshalAs(UnmanagedType.U1)] bool b,
			[MarshalAs(UnmanagedType.U1)] bool a
			)
		{
			GraphicsSystem_SetRenderPassStateColorMask_private(state, r, g, b, a);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_CopyCurrentRenderPassState_private(IntPtr self, IntPtr state, IntPtr currentTarget);

		protected void CopyCurrentRenderPassState_private(IntPtr state, IntPtr currentTarget)
		{
			GraphicsSystem_CopyCurrentRenderPassState_private(((INativeReference)this).Self, state, currentTarget);
		}

		/// <summary>
		/// A null target becomes a zero pointer. The same struct, and so the same handle, is
		/// returned to allow chaining.
		/// </summary>
		internal RenderPassState CopyCurrentRenderPassState(RenderPassState state, RenderTarget current = null)
		{
			CopyCurrentRenderPassState_private(state.Handle, current != null ? ((INativeReference)current).Self : IntPtr.Zero);
			return state;
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_CopyRenderPassState_private(IntPtr dst, IntPtr src);

		protected static void CopyRenderPassState_private(IntPtr dst, IntPtr src)
		{
			GraphicsSystem_CopyRenderPassState_private(dst, src);
		}

		/// <summary>
		/// The destination comes first, matching the native argument order; swapping the two would
		/// overwrite the source.
		/// </summary>
		internal static void CopyRenderPassState(RenderPassState dst, RenderPassState src)
		{
			CopyRenderPassState_private(dst.Handle, src.Handle);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderTarget_private(IntPtr self, IntPtr target, ThreadMode mode, IntPtr clearColor, ClearBufferBit clearBuffers);

		/// <summary>
		/// The clear color is passed by address to a local copy, which stays valid for the length
		/// of the call.
		/// </summary>
		unsafe protected void SetRenderTarget_private(IntPtr target, ThreadMode mode, Color clearColor, ClearBufferBit clearBuffers)
		{
			IntPtr self = ((INativeReference)this).Self;
			var marshaled_clearColor = new IntPtr(&clearColor);
			GraphicsSystem_SetRenderTarget_private(self, target, mode, marshaled_clearColor, clearBuffers);
		}

		/// <summary>
		/// This overload clears with an explicit color. ClearBufferBit.All is used unless other
		/// bits are given.
		/// </summary>
		internal void SetRenderTarget(RenderTarget target, ThreadMode mode, Color clearColor, ClearBufferBit clearBuffers = ClearBufferBit.All)
		{
			SetRenderTarget_private(((INativeReference)target).Self, mode, clearColor, clearBuffers);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_SetRenderTarget_private0(IntPtr self, IntPtr target, ThreadMode mode, IntPtr state, ClearBufferBit clearBuffers);

		/// <summary>
		/// IntPtr.Zero cannot convert to Color, so this call binds to the overload that takes a
		/// state pointer and passes no render-pass state.
		/// </summary>
		internal void SetRenderTarget(RenderTarget target, ThreadMode mode, ClearBufferBit clearBuffers = ClearBufferBit.All)
		{
			SetRenderTarget_private(((INativeReference)target).Self, mode, IntPtr.Zero, clearBuffers);
		}

		protected void SetRenderTarget_private(IntPtr target, ThreadMode mode, IntPtr state, ClearBufferBit clearBuffers)
		{
			GraphicsSystem_SetRenderTarget_private0(((INativeReference)this).Self, target, mode, state, clearBuffers);
		}

		/// <summary>
		/// Passes the pass state's handle, so state must have been created with Create.
		/// </summary>
		internal void SetRenderTarget(RenderTarget target, ThreadMode mode, RenderPassState state, ClearBufferBit clearBuffers = ClearBufferBit.All)
		{
			SetRenderTarget_private(((INativeReference)target).Self, mode, state.Handle, clearBuffers);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_UnsetRenderTarget_private(IntPtr self);

		protected void UnsetRenderTarget_private()
		{
			GraphicsSystem_UnsetRenderTarget_private(((INativeReference)this).Self);
		}

		/// <summary>
		/// Forwards to the native unset; it needs a live instance because it goes through Self.
		/// </summary>
		internal void UnsetRenderTarget()
		{
			UnsetRenderTarget_private();
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool GraphicsSystem_HasRenderTarget_private(IntPtr self);

		protected bool HasRenderTarget_private()
		{
			return GraphicsSystem_HasRenderTarget_private(((INativeReference)this).Self);
		}

		/// <summary>
		/// Reports the native side's answer; nothing about the current target is stored on the
		/// managed side.
		/// </summary>
		internal bool HasRenderTarget()
		{
			return HasRenderTarget_private();
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_BeginSubpass(IntPtr self, IntPtr state, ClearBufferBit clearBuffers);

		internal void BeginSubpass(IntPtr state, ClearBufferBit clearBuffers)
		{
			GraphicsSystem_BeginSubpass(((INativeReference)this).Self, state, clearBuffers);
		}

		/// <summary>
		/// Passes the state's handle to the IntPtr overload; a default RenderPassState sends a zero
		/// handle.
		/// </summary>
		internal void BeginSubpass(RenderPassState state, ClearBufferBit clearBuffers)
		{
			BeginSubpass(state.Handle, clearBuffers);
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_EndSubpass(IntPtr self);

		/// <summary>
		/// Ends the subpass on the native side.
		/// </summary>
		internal void EndSubpass()
		{
			GraphicsSystem_EndSubpass(((INativeReference)this).Self);
		}
		#endregion

		// Enable/disable parallel rendering
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void GraphicsSystem_EnableParallelRendering(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		/// <summary>
		/// Forwards the flag to the native object through Self, so it throws once the instance has
		/// been disposed.
		/// </summary>
		public void EnableParallelRendering([MarshalAs(UnmanagedType.U1)] bool value)
		{
			GraphicsSystem_EnableParallelRendering(((INativeReference)this).Self, value);
		}
	}
}
