/*
 * Builds cascaded shadow maps for lights. A cascade wraps one native object: the constructor
 * creates it through P/Invoke, every method forwards the stored handle, and after disposal the
 * handle is cleared so later calls throw instead of reaching native code. The shadow map base
 * listens to the system's and the light's setting-changed events, marks itself dirty, and its
 * Update reruns Setup before clearing the flag. The cascaded map's Setup allocates one depth
 * target with a square slice per cascade and one native cascade per slice, each covering a fixed
 * fraction of the shadow range. Update must run before Render, since it creates the cascades and
 * refreshes their matrices against the current camera each frame.
 */
using Ixtarex.Engine.Irradiance;
using Ixtarex.Util;
using System;
using System.Runtime.InteropServices;
using TI = Ixtarex.Templates.TemplateIgnoreAttribute;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The native handle lives in self; every forwarding method reads it through
	/// INativeReference.Self so a disposed object fails the same way everywhere.
	/// </summary>
	public class LightShadowMapCascade : IDisposable, INativeReference
	{
		///////////////////////////////////
		// interop - Destruct
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void LightShadowMapCascade_Destruct(IntPtr self);

		///////////////////////////////////
		// interop - Construct
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr LightShadowMapCascade_Construct(
			int index,
			int cascadeCount,
			float frustumNear,
			float frustumFar,
			int shadowMapWidth,
			int shadowMapHeight
			);

		///////////////////////////////////
		// interop - ComputeMatrices
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void LightShadowMapCascade_ComputeMatrices(
			IntPtr self, 
			/* (LightComponent) */ IntPtr light,
			/* (CameraComponent) */ IntPtr viewCamera,
			ProjectionMethod projection,
			[MarshalAs(UnmanagedType.U1)] bool useLISPSM,
			float constantBias
			);

		///////////////////////////////////
		// interop - ApplyRenderPassState
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void LightShadowMapCascade_ApplyRenderPassState(
			IntPtr self, 
			/* (RenderPassState) */ IntPtr passState
			);

		///////////////////////////////////
		// interop - GetCasterLightViewMatrix
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void LightShadowMapCascade_GetCasterLightViewMatrix(
			IntPtr self, 
			/* (Matrix4) */ IntPtr ret
			);

		///////////////////////////////////
		// interop - GetCasterLightProjMatrix
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void LightShadowMapCascade_GetCasterLightProjMatrix(
			IntPtr self, 
			/* (Matrix4) */ IntPtr ret
			);

		///////////////////////////////////
		// interop - GetReceiverMatrix
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void LightShadowMapCascade_GetReceiverMatrix(
			IntPtr self, 
			/* (Matrix4) */ IntPtr ret
			);

		///////////////////////////////////
		// interop - IsVisible
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool LightShadowMapCascade_IsVisible(IntPtr self);

		/// <summary>
		/// Throws once CloseHandle has zeroed the handle, turning use after Dispose into a managed
		/// ObjectDisposedException.
		/// </summary>
		[TI(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException($"Object {GetType().Name} is disposed.");

				return self;
			}
		}

		/// <summary>
		/// Native destructor trigger.
		/// </summary>
		private bool autoDestroy = true;

		/// <summary>
		/// Event triggered when the object is being disposed. Only called by a regular Dispose(), not from the finalizer.
		/// </summary>
		protected event System.Action Disposing;

		/// <summary>
		/// Initialize object with a native counterpart
		/// </summary>
		/// <param name="_self"></param>
		/// <param name="autoDestroy"></param>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			this.self = _self;
			this.autoDestroy = autoDestroy;

			if (autoDestroy == false)
			{
				// suppress finalization from the GC, scripts will now need to explicitly
				// call Dispose() otherwise it will result in a leak.
				System.GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// The native destructor runs only for owned handles; with autoDestroy false the native
			// object is left alone and self is not cleared.
			if (this.self !=  IntPtr.Zero && this.autoDestroy)
			{
				LightShadowMapCascade_Destruct(this.self);
				this.self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			// Passing true raises the Disposing event before the handle is closed;
			// SuppressFinalize then stops the warning-only finalizer from running.
			Dispose2(true);
			System.GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			(this as IDisposable).Dispose();
		}

		private bool disposed = false;

		protected virtual void Dispose2(bool disposing)
		{
			// The disposed flag makes a second Dispose call do nothing.
			if (!this.disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}

				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Reached only when Dispose was never called; it only prints a warning and does not call
		/// Dispose2 or the native destructor.
		/// </summary>
		~LightShadowMapCascade()
		{
			System.Console.WriteLine("WARNING: Object of type LightShadowMapCascade was not disposed");
		}

		[TI(true)] [MarshalAs(UnmanagedType.SysInt)] private IntPtr self;

		public LightShadowMapCascade(
			int index,
			int cascadeCount,
			float frustumNear,
			float frustumFar,
			int shadowMapWidth,
			int shadowMapHeight
			)
		{
			ConstructNative (index, cascadeCount, frustumNear, frustumFar, shadowMapWidth, shadowMapHeight);
		}

		protected virtual void ConstructNative (
			int index,
			int cascadeCount,
			float frustumNear,
			float frustumFar,
			int shadowMapWidth,
			int shadowMapHeight
			)
		{
			// ConstructNative is virtual and called from the constructor, so an override replaces
			// native creation before any derived constructor body has run.
			InitSelf (
				LightShadowMapCascade_Construct(
					index,
					cascadeCount,
					frustumNear,
					frustumFar,
					shadowMapWidth,
					shadowMapHeight
				),
				autoDestroy: true
			);
		}

		public void ComputeMatrices(
			/* (LightComponent) */ IntPtr light,
			/* (CameraComponent) */ IntPtr viewCamera,
			ProjectionMethod projection,
			[MarshalAs(UnmanagedType.U1)] bool useLISPSM,
			float constantBias
			)
		{
			// The light and camera go across as raw native pointers; the constant bias is whatever
			// the caller chose, zero or the light's bias.
			LightShadowMapCascade_ComputeMatrices(
				(this as INativeReference).Self,
				light,
				viewCamera,
				projection,
				useLISPSM,
				constantBias
			);
		}

		public void ApplyRenderPassState(
			/* (RenderPassState) */ IntPtr passState
			)
		{
			LightShadowMapCascade_ApplyRenderPassState(
				(this as INativeReference).Self,
				passState
			);
		}

		public /* (Matrix4) */ Matrix4 GetCasterLightViewMatrix()
		{
			// The native call writes straight into this stack value through its address, which
			// relies on Matrix4 having a blittable layout matching the native matrix.
			Matrix4 result = new Matrix4();
			unsafe
			{
				LightShadowMapCascade_GetCasterLightViewMatrix(
					(this as INativeReference).Self,
					(IntPtr)(&result)
				);
			}
			return result;
		}

		public /* (Matrix4) */ Matrix4 GetCasterLightProjMatrix()
		{
			Matrix4 result = new Matrix4();
			unsafe
			{
				LightShadowMapCascade_GetCasterLightProjMatrix(
					(this as INativeReference).Self,
					(IntPtr)(&result)
				);
			}
			return result;
		}

		public /* (Matrix4) */ Matrix4 GetReceiverMatrix()
		{
			Matrix4 result = new Matrix4();
			unsafe
			{
				LightShadowMapCascade_GetReceiverMatrix(
					(this as INativeReference).Self,
					(IntPtr)(&result)
				);
			}
			return result;
		}

		public bool IsVisible()
		{
			bool result = LightShadowMapCascade_IsVisible(
				(this as INativeReference).Self
			);
			return result;
		}
	}

	// Abstract base of light shadow implementations
	public abstract class LightShadowMap : IDisposable
	{
		/// <summary>
		/// Starts true so the first Update always runs Setup and creates the resources.
		/// </summary>
		public bool Dirty { get; set; } = true;

		public LightShadowMap(ShadowMapSystem system, LightComponent light)
		{
			System = system;
			Light = light;
			// Both subscriptions keep this object referenced by the system and the light until
			// Dispose removes them.
			System.OnShadowSettingChanged += ShadowMapSystem_OnShadowSettingChanged;
			Light.OnShadowSettingChanged += LightComponent_OnShadowSettingChanged;
		}

		public void Dispose()
		{
			ReleaseResources();
			Light.OnShadowSettingChanged -= LightComponent_OnShadowSettingChanged;
			System.OnShadowSettingChanged -= ShadowMapSystem_OnShadowSettingChanged;
		}

		public int Resolution
		{
			get
			{
				// A light resolution of 0 means use the system default; 1024 means exactly 1024.
				if (Light.ShadowResolution == 0)
					return System.ShadowDefaultResolution;
				else
					return Light.ShadowResolution;
			}
		}

		void LightComponent_OnShadowSettingChanged(LightComponent light)
		{
			Dirty = true;
		}

		void ShadowMapSystem_OnShadowSettingChanged()
		{
			Dirty = true;
		}

		protected abstract void Setup();
		protected abstract void ReleaseResources();

		public virtual void Update(RenderInfo renderInfo)
		{
			if (Dirty)
			{
				// Setup runs before Dirty is cleared, so a Setup that throws leaves the map dirty
				// and retries on the next Update.
				Setup();
				Dirty = false;
			}
		}

		public bool NeedRefresh { get; set; } = false;

		public abstract void Render(
			IRenderPassCreator passCreator
			);

		public ShadowMapSystem System { get; private set; }
	
		public LightComponent Light { get; private set; }
	}

	public class CascadedLightShadowMap : LightShadowMap
	{
		public CascadedLightShadowMap(ShadowMapSystem system, LightComponent light) : base(system, light)
		{
		}

		protected override void ReleaseResources()
		{
			Target?.Dispose();
			Target = null;

			if (Cascades != null)
			{
				// Null entries are skipped, so a partly built cascade array can still be released.
				Cascades.ForEach(c => c?.Dispose());
				Cascades = null;
			}
		}

		protected override void Setup()
		{
			// Existing target and cascades are released first, so each settings change rebuilds
			// everything from scratch.
			ReleaseResources();
			// Cascades sit side by side in one depth texture: three cascades at resolution 1024
			// give a 3072 × 1024 target.
			Target = new RenderTarget(
				width: Resolution * Light.ShadowCascadeCount,
				height: Resolution,
				pixelFormats: Array.Empty<PixelFormat>(),
				depthFormat: System.ShadowFormat,
				RenderTargetOptions.DepthTexture
				);
			Target.DepthTexture.WrapMode = TextureWrap.Clamp;
			Target.DepthTexture.Filter = TextureFilter.LinearMipNone;
			// Enables hardware depth comparison with Greater on the depth texture, with clamped
			// edges and linear filtering without mips.
			Target.DepthTexture.Compare = (true, CompareFunction.Greater);

			Cascades = new LightShadowMapCascade[Light.ShadowCascadeCount];

			// The table has four entries, so ShadowCascadeCount must be between 1 and 4 to index
			// it.
			float[] cascadeRangesFractions = new float[]
			{
				0.067f, 0.2f, 0.467f, 1.0f
			};

			float nextRange = 0f;
			float currentRange = cascadeRangesFractions[0];

			// Dividing by the last used fraction makes the final cascade's far plane equal the
			// full distance. A directional light with distance 100 and 4 cascades gives range 100
			// and slices ending at 6.7, 20, 46.7 and 100; with 2 cascades the range is 500, so the
			// slices end at 33.5 and 100.
			float shadowFrustumRange = (
				Light.GetLightType() == LightComponent.LightType.Directional
				? Light.ShadowDistance
				: Light.GetLightRadius()
				) / cascadeRangesFractions[Light.ShadowCascadeCount - 1];

			for (int i = 0; i < Light.ShadowCascadeCount; ++i)
			{
				Cascades[i] = new LightShadowMapCascade(
					index: i,
					cascadeCount: Light.ShadowCascadeCount,
					frustumNear: (nextRange * shadowFrustumRange) + ((i == 0) ? Light.ShadowNearPlane : 0.0f),
					frustumFar: currentRange * shadowFrustumRange,
					shadowMapWidth: Resolution, shadowMapHeight: Resolution
				);

				// Shifts the window so the next cascade's near fraction is this one's far
				// fraction.
				if (i + 1 < Light.ShadowCascadeCount)
				{
					nextRange = currentRange;
					currentRange = cascadeRangesFractions[i + 1];
				}
			}
		}

		public override void Update(RenderInfo renderInfo)
		{
			// The base call runs first so a dirty Setup has rebuilt Cascades before their matrices
			// are recomputed for this frame's camera.
			base.Update(renderInfo);
			Cascades.ForEach(c =>
			{
				c.ComputeMatrices(
						(Light as INativeReference).Self,
						renderInfo.Camera.RenderCameraSceneNode,
						Light.ShadowProjection,
						Light.UseLISPSM,
						System.BakeConstantBiasInReceiverMatrix ? Light.ShadowConstantBias : 0.0f
					);
			});
		}

		public override void Render(
			IRenderPassCreator passCreator
			)
		{
			if (System.Active && Target != null)
			{
				var culling = CullingType.Automatic;
				bool anyVisibles = true;
				// Spot lights render only if at least one cascade is visible; directional lights
				// always render, culled without the near plane; other types keep automatic culling
				// and render.
				switch (Light.GetLightType())
				{
					case LightComponent.LightType.Spot:
						culling = CullingType.Automatic;
						anyVisibles = false;
						foreach (var cascade in Cascades)
						{
							if (cascade.IsVisible())
							{
								anyVisibles = true;
								break;
							}
						}
						break;
					case LightComponent.LightType.Directional:
						culling = CullingType.ViewFrustumNoNearPlane;
						anyVisibles = true;
						break;
				}

				if (anyVisibles)
				{
					passCreator.RenderPass(
						Target,
						(IRenderPassContext ctxt) =>
						{
							// Depth-only pass: the trivial technique with every color channel
							// masked off.
							ctxt.PassState.MaterialTechniqueMap = "Trivial";
							ctxt.PassState.SetColorMask(false, false, false, false);
							foreach (var cascade in Cascades)
							{
								// Each visible cascade sets its own pass state, then draws only
								// shadow casters with its view and projection, clearing depth
								// first.
								if (cascade.IsVisible())
								{
									cascade.ApplyRenderPassState(ctxt.PassState.Handle);
									ctxt.DrawLayer(
										cascade.GetCasterLightViewMatrix(),
										cascade.GetCasterLightProjMatrix(),
										clearZ: true,
										depth: 0,
										DrawLayerFilter.ShadowCasters,
										culling
									);
								}
							}
						},
						ClearBufferBit.All,
						GraphicsSystem.ThreadMode.Immediate
					);
				}
			}
		}

		/// <summary>
		/// Derived from the owning object's up axis, so it points along the object's local down
		/// direction.
		/// </summary>
		public Vector3 LightDirection { get => -Light.GameObject.Up; }

		public RenderTarget Target { get; private set; }

		public LightShadowMapCascade[] Cascades { get; private set; }
	}
}
