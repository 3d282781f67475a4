/*
 * Binds the managed World to its native engine object. The handle from World_Construct is stored
 * in self, and every wrapper passes it through INativeReference.Self, which throws
 * ObjectDisposedException once the handle is closed. Dispose raises the Disposing event, which the
 * constructor hooks to World_Disposing, then destroys the native object and marks the world
 * disposed. The remaining methods are thin P/Invoke forwards to the nativeengine library, with
 * bools marshaled as one byte.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.InteropServices;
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
	///     A container of GameObjects that defines all the elements of a 3D scene.
	///     <para>World is the container that contains and organizes all GameObjects
	///     and provides services such as update, rendering and physics.
	///     </para>
	/// </summary>
	/// <seealso cref="GameObject" />
	/// <seealso cref="Component" />
	///
	[Scriptable]
	public partial class World : IDisposable, INativeReference, IRoutedEventNode
	{
		/// <summary>
		/// Zero means there is no native object: either ConstructNative hasn't run yet or
		/// CloseHandle has cleared it.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self = IntPtr.Zero;

		private bool disposed;

		/// <summary>
		/// False means the native object isn't owned by this wrapper: CloseHandle leaves it alone
		/// and the finalizer is suppressed.
		/// </summary>
		private bool autoDestroy = true;

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Every wrapper goes through this property, so any call after the handle is closed
				// throws here instead of passing a zero handle to native code.
				if (self == IntPtr.Zero )
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// Must be called with the handle from native construction before any wrapper call.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if ( !autoDestroy )
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// A handle that isn't owned is left in place, so Self keeps returning it even after
			// Dispose.
			if (self != IntPtr.Zero && autoDestroy)
			{
				World_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The explicit implementation does the work; the public Dispose only forwards to it.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			(this as IDisposable).Dispose();
		}

		/// <summary>
		/// Runs once: a second call sees disposed and returns. Disposing subscribers run only on
		/// explicit disposal and before the native handle is closed, so World_Disposing can still
		/// use native state.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed )
			{
				if ( disposing )
				{
					// Copied to a local so the null check and the call use the same delegate
					// instance.
					Action disposing1 = Disposing;
					if ( disposing1 != null )
					{
						disposing1();
					}
				}

				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// The finalizer only writes a console warning; it doesn't call Dispose2.
		/// </summary>
		~World()
		{
			Console.WriteLine("WARNING: Object of type World was not disposed");
		}

		/// <summary>
		/// Cdecl imports from nativeengine; each signature has to match the native export exactly.
		/// </summary>
		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_Destruct (IntPtr self);

		/// <summary>
		/// headLess is marshaled as a single byte (U1), as are the other bool parameters and
		/// returns in these imports.
		/// </summary>
		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  IntPtr World_Construct ([MarshalAs(UnmanagedType.U1)] bool headLess);

		/// <summary>
		/// Static, so a resource wait group is not tied to a world handle. ExecuteLoadLevel ends
		/// the group only when the returned handle is nonzero.
		/// </summary>
		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  IntPtr World_BeginResourceWaitGroup_private ();

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_EndResourceWaitGroup_private (IntPtr taskGroup);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetActiveCamera_private (IntPtr self, IntPtr camera);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetupCamera (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetRoot_private (IntPtr self, IntPtr gameObject);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetZeroOpacityCheckHack (IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_GetRenderListsSceneNodesCount (IntPtr self, IntPtr count);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_GetRenderListsSceneNodes (IntPtr self, IntPtr sceneNodes);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetRenderLayerHandlerCallbacks (IntPtr self, RenderLayerHandlerCallback onBeginRenderLayerCallback, RenderLayerHandlerCallback onEndRenderLayerCallback);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetOnBeginPostProcess_private (IntPtr self, OnBeginPostProcessFunction onBeginPostProcess);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetOnEndPostProcess_private (IntPtr self, OnEndPostProcessFunction onEndPostProcess);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetOnBeginRender_private (IntPtr self, OnBeginRenderFunction onBeginRender);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetOnEndRender_private (IntPtr self, OnEndRenderFunction onEndPostRender);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetOnRenderLoading_private (IntPtr self, OnRenderLoadingFunction onRenderLoading);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  IntPtr World_GetPvsManagerHandle (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_UpdateAnimations_private (IntPtr self, double dt);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_UpdateTransformations_private (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SynchronizeTransformations_private (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_FlushAnimationCallbacks_private (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_UpdateRenderSceneManager_private (IntPtr self, IntPtr camera, double dt);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  IntPtr World_GetAnimSystemHandle (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetSharedFrustumCuller (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetSharedFrustumCullerActive (IntPtr self, [MarshalAs(UnmanagedType.U1)] bool active);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetSharedFrustumCullerFrustum (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetUseInstancing (IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value, [MarshalAs(UnmanagedType.U1)] bool logs);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetUseStaticInstancing (IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value, [MarshalAs(UnmanagedType.U1)] bool logs);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_ReconstructStaticInstancingNodes (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_ClearStaticInstancingNodes (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_RefreshNodeState (IntPtr self, IntPtr node);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetRenderFilterMask (IntPtr self, int mask);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  int World_GetRenderFilterMask (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  OpaqueSortingMethod World_GetOpaqueSortingMethod (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SetOpaqueSortingMethod (IntPtr self, OpaqueSortingMethod method);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern  bool World_BeginScene (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern  bool World_BeginScene0 (IntPtr self, IntPtr target);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_EndScene (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_FlushRender (IntPtr self);

		/// <summary>
		/// clearColor arrives as a pointer to a Color value and the technique map as a plain int.
		/// </summary>
		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_Render_private (IntPtr self, IntPtr target, IntPtr camera, int filter, /*const Color **/IntPtr clearColor, int matTechMap, IntPtr rootObject);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  Profiler.SceneStats World_GetSceneStats (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_SwapRenderWorkQueue_private (IntPtr self);

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern  void World_FlushRenderWorkQueue_private (IntPtr self);

		/// <summary>
		/// Called from the World constructor before the root object exists. It creates the native
		/// object and takes ownership of its handle.
		/// </summary>
		protected virtual void ConstructNative([MarshalAs(UnmanagedType.U1)] bool headLess)
		{
			InitSelf(World_Construct( headLess), true);
		}

		protected static IntPtr BeginResourceWaitGroup_private()
		{
			return World_BeginResourceWaitGroup_private();
		}

		protected static void EndResourceWaitGroup_private(IntPtr taskGroup)
		{
			World_EndResourceWaitGroup_private(taskGroup);
		}

		protected void SetActiveCamera_private(IntPtr camera)
		{
			World_SetActiveCamera_private((this as INativeReference).Self, camera);
		}

		public void SetupCamera()
		{
			World_SetupCamera((this as INativeReference).Self);
		}

		/// <summary>
		/// The constructor passes the root game object's handle here, only for worlds that aren't
		/// headless.
		/// </summary>
		protected void SetRoot_private(IntPtr gameObject)
		{
			World_SetRoot_private((this as INativeReference).Self, gameObject);
		}

		public void SetZeroOpacityCheckHack([MarshalAs(UnmanagedType.U1)] bool value)
		{
			World_SetZeroOpacityCheckHack((this as INativeReference).Self, value);
		}

		public void GetRenderListsSceneNodesCount(IntPtr count)
		{
			World_GetRenderListsSceneNodesCount((this as INativeReference).Self, count);
		}

		public void GetRenderListsSceneNodes(IntPtr sceneNodes)
		{
			World_GetRenderListsSceneNodes((this as INativeReference).Self, sceneNodes);
		}

		/// <summary>
		/// Native code keeps these function pointers, so the delegates passed in have to stay
		/// referenced, as the static callback fields in the render code are.
		/// </summary>
		public void SetRenderLayerHandlerCallbacks(RenderLayerHandlerCallback onBeginRenderLayerCallback, RenderLayerHandlerCallback onEndRenderLayerCallback)
		{
			World_SetRenderLayerHandlerCallbacks((this as INativeReference).Self, onBeginRenderLayerCallback, onEndRenderLayerCallback);
		}

		protected void SetOnBeginPostProcess_private(OnBeginPostProcessFunction onBeginPostProcess)
		{
			World_SetOnBeginPostProcess_private((this as INativeReference).Self, onBeginPostProcess);
		}

		protected void SetOnEndPostProcess_private(OnEndPostProcessFunction onEndPostProcess)
		{
			World_SetOnEndPostProcess_private((this as INativeReference).Self, onEndPostProcess);
		}

		protected void SetOnBeginRender_private(OnBeginRenderFunction onBeginRender)
		{
			World_SetOnBeginRender_private((this as INativeReference).Self, onBeginRender);
		}

		protected void SetOnEndRender_private(OnEndRenderFunction onEndPostRender)
		{
			World_SetOnEndRender_private((this as INativeReference).Self, onEndPostRender);
		}

		protected void SetOnRenderLoading_private(OnRenderLoadingFunction onRenderLoading)
		{
			World_SetOnRenderLoading_private((this as INativeReference).Self, onRenderLoading);
		}

		public IntPtr GetPvsManagerHandle()
		{
			return World_GetPvsManagerHandle((this as INativeReference).Self);
		}

		protected void UpdateAnimations_private(double dt)
		{
			World_UpdateAnimations_private((this as INativeReference).Self, dt);
		}

		protected void UpdateTransformations_private()
		{
			World_UpdateTransformations_private((this as INativeReference).Self);
		}

		protected void SynchronizeTransformations_private()
		{
			World_SynchronizeTransformations_private((this as INativeReference).Self);
		}

		protected void FlushAnimationCallbacks_private()
		{
			World_FlushAnimationCallbacks_private((this as INativeReference).Self);
		}

		protected void UpdateRenderSceneManager_private(IntPtr camera, double dt)
		{
			World_UpdateRenderSceneManager_private((this as INativeReference).Self, camera, dt);
		}

		public IntPtr GetAnimSystemHandle()
		{
			return World_GetAnimSystemHandle((this as INativeReference).Self);
		}

		public void SetSharedFrustumCuller()
		{
			World_SetSharedFrustumCuller((this as INativeReference).Self);
		}

		public void SetSharedFrustumCullerActive([MarshalAs(UnmanagedType.U1)] bool active)
		{
			World_SetSharedFrustumCullerActive((this as INativeReference).Self, active);
		}

		public void SetSharedFrustumCullerFrustum()
		{
			World_SetSharedFrustumCullerFrustum((this as INativeReference).Self);
		}

		public void SetUseInstancing([MarshalAs(UnmanagedType.U1)] bool value, [MarshalAs(UnmanagedType.U1)] bool logs)
		{
			World_SetUseInstancing((this as INativeReference).Self, value, logs);
		}

		public void SetUseStaticInstancing([MarshalAs(UnmanagedType.U1)] bool value, [MarshalAs(UnmanagedType.U1)] bool logs)
		{
			World_SetUseStaticInstancing((this as INativeReference).Self, value, logs);
		}

		public void ReconstructStaticInstancingNodes()
		{
			World_ReconstructStaticInstancingNodes((this as INativeReference).Self);
		}

		public void ClearStaticInstancingNodes()
		{
			World_ClearStaticInstancingNodes((this as INativeReference).Self);
		}

		public void RefreshNodeState(IntPtr node)
		{
			World_RefreshNodeState((this as INativeReference).Self, node);
		}

		/// <summary>
		/// Returns the native result; TakeScreenshot ignores it and pairs every call with EndScene.
		/// </summary>
		public bool BeginScene()
		{
			return World_BeginScene((this as INativeReference).Self);
		}

		public bool BeginScene(IntPtr target)
		{
			return World_BeginScene0((this as INativeReference).Self, target);
		}

		public void EndScene()
		{
			World_EndScene((this as INativeReference).Self);
		}

		public void FlushRender()
		{
			World_FlushRender((this as INativeReference).Self);
		}

		/// <summary>
		/// clearColor is a local copy on this method's stack, so the address passed is valid only
		/// for the duration of the native call.
		/// </summary>
		protected unsafe void Render_private(IntPtr target, IntPtr camera, int filter, Color clearColor, int matTechMap, IntPtr rootObject)
		{
			World_Render_private((this as INativeReference).Self, target, camera, filter, new IntPtr (&clearColor), matTechMap, rootObject);
		}

		protected void SwapRenderWorkQueue_private()
		{
			World_SwapRenderWorkQueue_private((this as INativeReference).Self);
		}

		protected void FlushRenderWorkQueue_private()
		{
			World_FlushRenderWorkQueue_private((this as INativeReference).Self);
		}

		/// <summary>
		/// Every read and write goes straight to native state. Loading a level ORs the Scene3D
		/// filter bit into this mask.
		/// </summary>
		public int RenderFilterMask
		{
			get
			{
				return World_GetRenderFilterMask((this as INativeReference).Self);
			}
			set
			{
				World_SetRenderFilterMask((this as INativeReference).Self, value);
			}
		}

		public OpaqueSortingMethod OpaqueSortingMethod
		{
			get
			{
				return World_GetOpaqueSortingMethod((this as INativeReference).Self);
			}
			set
			{
				World_SetOpaqueSortingMethod((this as INativeReference).Self, value);
			}
		}

		/// <summary>
		/// Fetched from native code on every read and returned by value.
		/// </summary>
		public Profiler.SceneStats SceneStats
		{
			get
			{
				return World_GetSceneStats((this as INativeReference).Self);
			}
		}
	}
}
