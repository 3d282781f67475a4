/*
 * Wraps a native shadow-map object: the constructor creates it through ConstructNative, and nearly
 * every property and method then forwards to a cdecl export in "nativeengine", passing the stored
 * pointer as the first argument. Before each render, OnBeforeRender sends the light direction to
 * the native side and, when a live camera is present, asks it to recompute cascades for that
 * camera. Creation, activation and deactivation switch a "ShadowMap" technique modifier on the
 * world's meshes and static batching, and pass the same event to the native object. Disposal runs
 * the Disposing handlers once and then destructs the native object, after which reading Self
 * throws.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	[Component("Graphics/Shadow Map", true)]
	[KeepInHeadlessMode(false)]
	public unsafe class ShadowMapComponent : Ixtarex.Engine.Component,
		IDisposable, INativeReference
	{
		#region Native functions imports
		/// <summary>
		/// Every import here takes the pointer returned by ShadowMapComponent_Construct as self,
		/// except the UseSampler2DShadow pair further down.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_Destruct([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ShadowMapComponent_Construct();
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetShadowMapSize", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ShadowMapComponent_GetShadowMapSize([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetShadowMapSize", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetShadowMapSize([In] IntPtr self,
			[In] int shadowMapSize);
		/// <summary>
		/// Struct values cross by pointer. The getter passes the address of a caller-owned local
		/// for native code to fill, and the setter passes the address of its argument.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetColor", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_GetColor([In] IntPtr self,
			[Out] IntPtr ret);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetColor", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetColor([In] IntPtr self,
			[In] IntPtr value);
		/// <summary>
		/// Booleans are marshaled as one byte (U1) in both directions, not as the default four-byte
		/// Win32 BOOL.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetEnableStabilizer", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ShadowMapComponent_GetEnableStabilizer([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetEnableStabilizer", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetEnableStabilizer([In] IntPtr self,
			[In][MarshalAs(UnmanagedType.U1)] bool value);
		/// <summary>
		/// The pixel format crosses as a plain int. The PixelFormat property casts it to and from
		/// DepthPixelFormat.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetDepthPixelFormat_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ShadowMapComponent_GetDepthPixelFormat_private([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetDepthPixelFormat_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetDepthPixelFormat_private([In] IntPtr self,
			[In] int pixelFormat);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetDirection", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_GetDirection([In] IntPtr self,
			[Out] IntPtr ret);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetDirection", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetDirection([In] IntPtr self,
			[In] IntPtr value);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetConstantOffset", CallingConvention = CallingConvention.Cdecl)]
		private static extern float ShadowMapComponent_GetConstantOffset([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetConstantOffset", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetConstantOffset([In] IntPtr self,
			[In] float value);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetNormalOffset", CallingConvention = CallingConvention.Cdecl)]
		private static extern float ShadowMapComponent_GetNormalOffset([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetNormalOffset", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetNormalOffset([In] IntPtr self,
			[In] float value);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetCascadeCount", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ShadowMapComponent_GetCascadeCount([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetCascadeCount", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetCascadeCount([In] IntPtr self,
			[In] int cascadeCount);
		/// <summary>
		/// cascadeIdx picks which split to read; the managed properties only ever use indices 0 and
		/// 1.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetCascadeSplit", CallingConvention = CallingConvention.Cdecl)]
		private static extern float ShadowMapComponent_GetCascadeSplit([In] IntPtr self,
			[In] int cascadeIdx);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetCascadeSplit", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetCascadeSplit([In] IntPtr self,
			[In] int cascadeIdx,
			[In] float value);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetCascadeIntersticeSize", CallingConvention = CallingConvention.Cdecl)]
		private static extern float ShadowMapComponent_GetCascadeIntersticeSize([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetCascadeIntersticeSize", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetCascadeIntersticeSize([In] IntPtr self,
			[In] float intersticeSize);
		/// <summary>
		/// cameraComponent is the camera's own native pointer, taken from its INativeReference.Self
		/// in OnBeforeRender.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_UpdateCascades_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_UpdateCascades_private([In] IntPtr self,
			[In] IntPtr cameraComponent);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_RenderDebug_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_RenderDebug_private([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetOwner_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetOwner_private([In] IntPtr self,
			[In] IntPtr gameObjectOwner);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_OnActivate_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_OnActivate_private([In] IntPtr self);
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_OnDeactivate_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_OnDeactivate_private([In] IntPtr self);
		/// <summary>
		/// Neither of these takes an instance pointer, so the value is not tied to any one
		/// ShadowMapComponent and is exposed through a static property.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_GetUseSampler2DShadow", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ShadowMapComponent_GetUseSampler2DShadow();
		[DllImport("nativeengine", EntryPoint = "ShadowMapComponent_SetUseSampler2DShadow", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ShadowMapComponent_SetUseSampler2DShadow([In][MarshalAs(UnmanagedType.U1)] bool use);
		#endregion
		/// <summary>
		/// ConstructNative has to run first, because each setter below reads Self, and Self throws
		/// while the pointer is still zero. The defaults are one cascade, splits at 8 and 16, and
		/// an interstice size of 8.
		/// </summary>
		public ShadowMapComponent()
		{
			ConstructNative();
			this.CascadeCount = 1;
			this.CascadeSplit0 = 8;
			this.CascadeSplit1 = 16;
			this.CascadeIntersticeSize = 8;
		}

		/// <summary>
		/// PixelFormat casts these members to int for the native setter. An int from the native
		/// getter that matches no member still casts back without error.
		/// </summary>
		public enum DepthPixelFormat : int
		{
			Depth16 = 120,
			Depth16_NonLinear = 121,
			Depth24 = 122,
			Depth32 = 123,
			Depth32f = 124,
		}

		public int ShadowMapSize
		{
			get
			{
				return ShadowMapComponent_GetShadowMapSize(((INativeReference)this).Self);
			}
			set
			{
				ShadowMapComponent_SetShadowMapSize(((INativeReference)this).Self, value);
			}
		}
		/// <summary>
		/// ret and value are locals on the stack, so their addresses stay fixed during the call
		/// without pinning.
		/// </summary>
		public Color Color
		{
			get
			{
				var ret = new Color();
				ShadowMapComponent_GetColor(((INativeReference)this).Self, new IntPtr(&ret));
				return ret;
			}
			set
			{
				ShadowMapComponent_SetColor(((INativeReference)this).Self, new IntPtr(&value));
			}
		}
		public bool EnableStabilizer
		{
			get
			{
				return ShadowMapComponent_GetEnableStabilizer(((INativeReference)this).Self);
			}
			set
			{
				ShadowMapComponent_SetEnableStabilizer(((INativeReference)this).Self, value);
			}
		}
		/// <summary>
		/// ConstantOffset and NormalOffset go through the public Get/Set wrapper methods rather
		/// than calling the imports directly; the result is the same native call.
		/// </summary>
		[Category("Offset")]
		public float ConstantOffset
		{
			get
			{
				return GetConstantOffset();
			}
			set
			{
				SetConstantOffset(value);
			}
		}
		[Category("Offset")]
		public float NormalOffset
		{
			get
			{
				return GetNormalOffset();
			}
			set
			{
				SetNormalOffset(value);
			}
		}
		[Category("Cascade")]
		public int CascadeCount
		{
			get
			{
				return GetCascadeCount();
			}
			set
			{
				SetCascadeCount(value);
			}
		}
		/// <summary>
		/// CascadeSplit0 and CascadeSplit1 map to split indices 0 and 1 in native code, whatever
		/// CascadeCount is.
		/// </summary>
		[Category("Cascade")]
		public float CascadeSplit0
		{
			get
			{
				return GetCascadeSplit(0);
			}
			set
			{
				SetCascadeSplit(0, value);
			}
		}
		[Category("Cascade")]
		public float CascadeSplit1
		{
			get
			{
				return GetCascadeSplit(1);
			}
			set
			{
				SetCascadeSplit(1, value);
			}
		}
		[Category("Cascade")]
		public float CascadeIntersticeSize
		{
			get
			{
				return GetCascadeIntersticeSize();
			}
			set
			{
				SetCascadeIntersticeSize(value);
			}
		}
		/// <summary>
		/// The light direction is sent every frame before the cascades are updated, so the cascade
		/// update sees the current direction.
		/// </summary>
		public override void OnBeforeRender(RenderInfo renderInfo)
		{
			// The direction is the negated Up of the light's game object. For example, an Up of
			// (0,1,0) gives (0,-1,0). With no Light assigned, it falls back to straight down.
			this.SetDirection((Light != null) ? -Light.GameObject.Up : -Vector3.Up);
			// A missing or destroyed camera is skipped, so native code only receives a live
			// camera's pointer; in that case the cascades are not updated this frame.
			if (renderInfo.Camera != null && !renderInfo.Camera.Destroyed)
			{
				UpdateCascades_private(((INativeReference)renderInfo.Camera).Self);
			}
		}
		protected void ShowRenderDebug(bool debugVisible)
		{
		}
		/// <summary>
		/// Enabling switches the modifier on only for meshes whose ReceiveShadow is true, while
		/// disabling switches it off for every active mesh. Static batching, if the world has it,
		/// gets the flag without any such filter.
		/// </summary>
		public void SetShadowMapTechniqueModifierEnable(bool enable)
		{
			foreach (MeshComponent mesh in this.World.EnumerateActiveComponents<MeshComponent>())
			{
				mesh.SetTechniqueModifierEnable("ShadowMap", mesh.ReceiveShadow ? enable : false);
			}
			StaticBatchingComponent staticBatching = this.World.GetStaticBatching();
			if (staticBatching != null)
			{
				staticBatching.SetTechniqueModifierEnable("ShadowMap", enable);
			}
		}
		/// <summary>
		/// OnCreate first links the native object to its game object's native pointer. If the
		/// static EnableShadowMap is false, the component is disabled, so the technique modifier is
		/// only switched on for enabled components.
		/// </summary>
		protected override void OnCreate()
		{
			this.Owner_private = ((INativeReference)this.GameObject).Self;
			if (!EnableShadowMap)
			{
				this.Enabled = false;
			}
			if (this.Enabled)
			{
				this.SetShadowMapTechniqueModifierEnable(true);
			}
		}
		/// <summary>
		/// The base activation runs first, then the scene modifiers, then native activation.
		/// OnDeactivate below repeats this order.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			this.SetShadowMapTechniqueModifierEnable(true);
			OnActivate_private();
		}
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			this.SetShadowMapTechniqueModifierEnable(false);
			OnDeactivate_private();
		}
		public DepthPixelFormat PixelFormat
		{
			get
			{
				return (DepthPixelFormat)GetDepthPixelFormat_private();
			}
			set
			{
				SetDepthPixelFormat_private((int)value);
			}
		}
		/// <summary>
		/// This static field is shared by all instances. In this class it is read only in OnCreate,
		/// so changing it later has no effect on components already created.
		/// </summary>
		public static bool EnableShadowMap = true;
		/// <summary>
		/// May be null; OnBeforeRender then uses a downward direction.
		/// </summary>
		public DirectionalLightComponent Light { get; set; }
		public static bool UseSampler2DShadow
		{
			get
			{
				return ShadowMapComponent_GetUseSampler2DShadow();
			}
			set
			{
				ShadowMapComponent_SetUseSampler2DShadow(value);
			}
		}
		/// <summary>
		/// Write-only: setting it passes the owner game object's native pointer to native code. It
		/// is set once in OnCreate.
		/// </summary>
		protected IntPtr Owner_private
		{
			set
			{
				ShadowMapComponent_SetOwner_private(((INativeReference)this).Self, value);
			}
		}

		#region ShadowMapComponent Managed/Native wrappers
		/// <summary>
		/// self holds the native object pointer. Zero means it was never set or has already been
		/// destructed.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		/// <summary>
		/// When autoDestroy is false, this wrapper never destructs the native object, and
		/// finalization is suppressed in InitSelf.
		/// </summary>
		private bool autoDestroy = true;
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self { get { if (this.self == IntPtr.Zero) throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed."); return this.self; } }
		protected event Action Disposing;
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			this.self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}
		/// <summary>
		/// When autoDestroy is false, the pointer is kept as it is, so Self keeps returning it even
		/// after Dispose.
		/// </summary>
		private void CloseHandle()
		{
			if (this.self != IntPtr.Zero)
			{
				if (this.autoDestroy)
				{
					ShadowMapComponent_Destruct(this.self);
					this.self = IntPtr.Zero;
				}
			}
		}
		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}
		/// <summary>
		/// The disposed flag makes repeat calls do nothing. Disposing handlers are raised only on
		/// the explicit path (disposing true), before the native object is destructed.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.Disposing?.Invoke();
				}
				CloseHandle();
				disposed = true;
			}
		}
		/// <summary>
		/// Runs only when neither Dispose nor a false autoDestroy suppressed finalization, and it
		/// only writes a warning to the console.
		/// </summary>
		~ShadowMapComponent()
		{
			Console.WriteLine("WARNING: Object of type ShadowMapComponent was not disposed");
		}
		/// <summary>
		/// Called from the base constructor, so an override runs before the body of any derived
		/// constructor; it must call InitSelf or every later property access throws.
		/// </summary>
		protected virtual void ConstructNative()
		{
			this.InitSelf(ShadowMapComponent_Construct());
		}
		protected int GetDepthPixelFormat_private()
		{
			return ShadowMapComponent_GetDepthPixelFormat_private(((INativeReference)this).Self);
		}
		protected void SetDepthPixelFormat_private(int pixelFormat)
		{
			ShadowMapComponent_SetDepthPixelFormat_private(((INativeReference)this).Self, pixelFormat);
		}
		public Vector3 GetDirection()
		{
			var ret = new Vector3();
			ShadowMapComponent_GetDirection(((INativeReference)this).Self, new IntPtr(&ret));
			return ret;
		}
		public void SetDirection(Vector3 value)
		{
			ShadowMapComponent_SetDirection(((INativeReference)this).Self, new IntPtr(&value));
		}
		public float GetConstantOffset()
		{
			return ShadowMapComponent_GetConstantOffset(((INativeReference)this).Self);
		}
		public void SetConstantOffset(float value)
		{
			ShadowMapComponent_SetConstantOffset(((INativeReference)this).Self, value);
		}
		public float GetNormalOffset()
		{
			return ShadowMapComponent_GetNormalOffset(((INativeReference)this).Self);
		}
		public void SetNormalOffset(float value)
		{
			ShadowMapComponent_SetNormalOffset(((INativeReference)this).Self, value);
		}
		public int GetCascadeCount()
		{
			return ShadowMapComponent_GetCascadeCount(((INativeReference)this).Self);
		}
		public void SetCascadeCount(int cascadeCount)
		{
			ShadowMapComponent_SetCascadeCount(((INativeReference)this).Self, cascadeCount);
		}
		/// <summary>
		/// cascadeIdx is passed to native code without any managed range check.
		/// </summary>
		public float GetCascadeSplit(int cascadeIdx)
		{
			return ShadowMapComponent_GetCascadeSplit(((INativeReference)this).Self, cascadeIdx);
		}
		public void SetCascadeSplit(int cascadeIdx, float value)
		{
			ShadowMapComponent_SetCascadeSplit(((INativeReference)this).Self, cascadeIdx, value);
		}
		public float GetCascadeIntersticeSize()
		{
			return ShadowMapComponent_GetCascadeIntersticeSize(((INativeReference)this).Self);
		}
		public void SetCascadeIntersticeSize(float intersticeSize)
		{
			ShadowMapComponent_SetCascadeIntersticeSize(((INativeReference)this).Self, intersticeSize);
		}
		/// <summary>
		/// Takes a raw native camera pointer rather than a component, so the caller must already
		/// have checked that the camera is alive.
		/// </summary>
		protected void UpdateCascades_private(IntPtr cameraComponent)
		{
			ShadowMapComponent_UpdateCascades_private(((INativeReference)this).Self, cameraComponent);
		}
		protected void RenderDebug_private()
		{
			ShadowMapComponent_RenderDebug_private(((INativeReference)this).Self);
		}
		/// <summary>
		/// Called last in OnActivate, after the mesh and static-batching modifiers have been
		/// switched on.
		/// </summary>
		protected void OnActivate_private()
		{
			ShadowMapComponent_OnActivate_private(((INativeReference)this).Self);
		}
		protected void OnDeactivate_private()
		{
			ShadowMapComponent_OnDeactivate_private(((INativeReference)this).Self);
		}
		#endregion
	}
}
