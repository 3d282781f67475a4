/*
 * Owns a native post-process handle and one PostProcessChain per view id, and routes frame calls
 * to the chain for the current view. OnBeforeRender creates chains on demand when post-processing
 * is visible. OnBeginPostProcess and OnEndPostProcess bracket exactly one active chain at a time
 * and throw on unbalanced calls. The static properties are shared settings that every chain reads
 * when it sizes and formats its targets. Explicit disposal releases the render pass state and all
 * chains through the Disposing event, then destroys the native handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public class PostProcessManager : IDisposable, INativeReference
	{
		public PostProcessManager()
		{
			ConstructNative();

			postProcessChains = new Dictionary<IntPtr, PostProcessChain>(MoreRuntime.IntPtrEqualityComparer);
			var defaultChain = new PostProcessChain(this);
			// Id zero is the id RenderInfo.IsMainView treats as the main view, so the main view
			// always has a chain.
			postProcessChains[IntPtr.Zero] = defaultChain;

			GraphicsSystem.RenderPassState renderPassState = new GraphicsSystem.RenderPassState();
			renderPassState.Create();
			RenderPassState = renderPassState;


			Disposing += PostProcessManager_Disposing;
		}

		private void PostProcessManager_Disposing()
		{
			GraphicsSystem.RenderPassState renderPassState = RenderPassState;
			// The property is reset before the old state is disposed, so it never exposes a
			// disposed value.
			RenderPassState = default(GraphicsSystem.RenderPassState);
			renderPassState.Dispose();

			foreach(var chain in postProcessChains.Values)
			{
				chain.Dispose();
			}
			postProcessChains.Clear();
		}


		internal void OnBeforeRender(World world)
		{
			if(world.RenderInfo.PostProcessVisible)
			{
				var viewId = world.RenderInfo.ViewId;
				PostProcessChain ppChain;
				// New views get their chain the first time they render with post-processing
				// visible.
				if(!postProcessChains.TryGetValue(viewId, out ppChain))
				{
					ppChain = new PostProcessChain(this);
					postProcessChains[viewId] = ppChain;
				}

				ppChain.OnBeforeRender(world);
			}
		}

		internal void OnBeginPostProcess(World world, RenderTarget target)
		{
			if(currentPostProcessChain != null)
			{
				throw new GraphicsException("Invalid Post process state. OnBeginStartPostProcess() while in an already active post process chain.");
			}

			var viewId = world.RenderInfo.ViewId;
			// The indexer throws if OnBeforeRender never created a chain for this view.
			currentPostProcessChain = postProcessChains[viewId];
			currentPostProcessChain.BeginPostProcess(world, target);
		}

		internal void OnEndPostProcess(World world)
		{
			if(currentPostProcessChain == null)
			{
				throw new GraphicsException("Invalid Post process state. OnEndPostProcess() invoked without being in an active post process chain.");
			}

			currentPostProcessChain.EndPostProcess(world);
			currentPostProcessChain = null;
		}

		internal GraphicsSystem.RenderPassState RenderPassState
		{
			get;
			private set;
		}


		public static float RenderTargetSizeScale
		{
			get;
			set;
		} = 1.0f;

		public static int RenderTargetCount
		{
			get;
			set;
		} = 2;

		public static PixelFormat RenderTargetPixelFormat
		{
			get;
			set;
		} = PixelFormat.Rgba16f;

		/// <summary>
		/// Chains read this only in their constructor, so changing it does not affect chains that
		/// already exist.
		/// </summary>
		public static bool EnableDepthTextureUsage
		{
			get;
			set;
		} = true;

		public static AntialiasingSetting RenderTargetAntialiasingSetting
		{
			get;
			set;
		} = AntialiasingSetting.None;

		/// <summary>
		/// The getter throws once the handle has been cleared by CloseHandle.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if(self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}


		#region Dispose

		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;

			// Without auto-destroy, the finalizer is suppressed and CloseHandle never destroys the
			// native object.
			if(!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			if(self != IntPtr.Zero && autoDestroy)
			{
				PostProcessManager_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		public void Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose2(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					// Managed cleanup through Disposing runs only on an explicit Dispose, not from
					// the finalizer.
					Disposing?.Invoke();
				}

				CloseHandle();

				disposed = true;
			}
		}

		~PostProcessManager()
		{
			// The finalizer only writes a warning and does not release anything.
			Console.WriteLine(string.Format("WARNING: Object of type PostProcessManager was not disposed"));
		}

		#endregion
		#region Construction

		protected virtual void ConstructNative()
		{
			InitSelf(PostProcessManager_Construct());
		}

		#endregion

		public bool QueryFeature(glitch.video.E_VIDEO_DRIVER_FEATURE feature)
		{
			return PostProcessManager_QueryFeature(((INativeReference)this).Self, feature);
		}

		#region Native Methods

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool PostProcessManager_QueryFeature(IntPtr self, glitch.video.E_VIDEO_DRIVER_FEATURE feature);


		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PostProcessManager_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PostProcessManager_Construct();
		#endregion

		private PostProcessChain currentPostProcessChain;
		private Dictionary<IntPtr, PostProcessChain> postProcessChains;

		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;
	}
}
