/*
 * Pins the meshes of chosen game objects to a single probe's environment map by writing IBL
 * parameters straight into their materials. Property setters and change handlers only mark the
 * state dirty; OnUpdate calls Apply when dirty, which runs ApplyOverride synchronously on the
 * render context and then clears the flag. While the component is active, Apply is also attached
 * to static batching's post-reload event so rebuilt batches receive the parameters again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[Component("Graphics/Lighting/IBL Manual Override", false)]
	[KeepInHeadlessMode]
	public partial class IBLManualOverrideComponent : Component, IDisposable
	{
		#region Properties

		bool enableBoxProjection;
		[Category("Box Projection")]
		public bool EnableBoxProjection
		{
			get { return enableBoxProjection; }
			set
			{
				enableBoxProjection = value;
				dirty = true;
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// NOP
		}

		#endregion

		#region Event Handlers

		void ProxyBoxChanged(object sender, EventArgs e)
		{
			dirty = true;
		}

		#endregion

		#region Properties

		VolumeComponent proxyBox = null;
		[Category("Box Projection")]
		public VolumeComponent ProxyBox
		{
			get { return proxyBox; }
			set
			{
				proxyBox = value;
				dirty = true;
			}
		}

		IBLProbeComponent probe = null;
		public IBLProbeComponent Probe
		{
			get
			{
				// Falls back lazily to the IBLProbeComponent on the same game object whenever no
				// probe is set.
				if(probe == null) { probe = this.GameObject.GetComponent<IBLProbeComponent>(); }
				return probe;
			}
			set
			{
				probe = value;
				dirty = true;
			}
		}

		List<GameObject> gameObjects = null;
		public List<GameObject> GameObjects
		{
			get { return gameObjects; }
			set
			{
				gameObjects = value;
				dirty = true;
			}
		}

		public void Apply()
		{
			// As 'ApplyOverride' modifies 'Material's, we have to ensure this is done on the rendering context.
			this.World.RenderContext.Run(() => ApplyOverride(gameObjects), SynchronizationContextRunOption.Send);
			dirty = false;
		}

		#endregion

		#region Update

		bool dirty = true;

		public override void OnActivate()
		{
			dirty = true;
			var staticBatching = StaticBatchingExtensions.GetStaticBatching(World);
			// Subscribed here and removed in OnDeactivate, so batch reloads re-apply the override
			// only while the component is active.
			if(staticBatching != null) { staticBatching.OnPostReloadBatch += Apply; }
		}

		public override void OnDeactivate()
		{
			var staticBatching = StaticBatchingExtensions.GetStaticBatching(World);
			if(staticBatching != null) { staticBatching.OnPostReloadBatch -= Apply; }
		}

		void Update()
		{
			if(dirty)
				Apply();
		}

		public override void OnUpdate()
		{
			Update();
		}

		#endregion

		#region Event Handlers

		void Material_DataChanged()
		{
			dirty = true;
		}

		#endregion

		#region Utils

		void ApplyOverride(MeshComponent meshComponent, float mipmapCount, Vector3 normFactor, Matrix4 worldToProxyBox)
		{
			foreach(var mat in meshComponent.Materials)
			{
				mat.SetTechniqueModifierEnabled("IBLManualOverride", true);
				// Without a probe map the override still applies with neutral values: no texture,
				// maximum mip level 0 and a normalization factor of one.
				if(Probe != null && Probe.EnvMap != null)
				{
					mat.GetParameter("IBLEnvMap").SetValue(Probe.EnvMap);
					mat.GetParameter("IBLEnvMapMaxMipLevel").SetValue(mipmapCount);
					mat.GetParameter("IBLEnvMapNormFactor").SetValue(normFactor);
				}
				else
				{
					mat.GetParameter("IBLEnvMap").SetValue((Texture)null);
					mat.GetParameter("IBLEnvMapMaxMipLevel").SetValue(0f);
					mat.GetParameter("IBLEnvMapNormFactor").SetValue(Vector3.One);
				}
				// Box projection passes the inverse volume transform and the probe position;
				// otherwise a flag of 0 turns it off in the material.
				if(EnableBoxProjection)
				{
					mat.GetParameter("IBLWorldToProxyBox").SetValue(worldToProxyBox);
					mat.GetParameter("IBLEnvMapPos").SetValue(Probe != null ? Probe.Position : Vector3.Zero);
					mat.GetParameter("IBLBoxProjection").SetValue(1f);
				}
				else
				{
					mat.GetParameter("IBLBoxProjection").SetValue(0f);
				}
			}
		}

		void ApplyOverride(List<GameObject> gos)
		{
			if(gos != null && !IBLManagerComponent.LowEndMode)
			{
				// Null entries are skipped, and Distinct drops mesh components reached through
				// more than one listed object.
				var meshComponents = gos.
					SelectMany((GameObject x) => (x != null) ? x.AllActiveComponents.OfType<MeshComponent>() : Enumerable.Empty<MeshComponent>()).
					Distinct();
				if(meshComponents.Any())
				{
					// Maximum mip level, one less than the mip count; with no probe map a width of
					// 256 is assumed.
					var mipmapCount = IBLManagerComponent.EnvMapConfig.GetMipmapCount(Probe != null && Probe.EnvMap != null ? Probe.EnvMap.Width : 256) - 1f;
					Vector3 normFactor = Probe != null ? IBLManagerComponent.EnvMapConfig.GetNormalizationFactor(Probe.EnvMapAverageColor) : Vector3.One;
					Matrix4 worldToProxyBox = Matrix4.Identity;
					if(EnableBoxProjection)
					{
						// The projection volume is the ProxyBox when set, else the probe's own
						// volume, else identity; its inverse maps world space into that volume.
						Matrix4.Invert(ProxyBox != null ? ProxyBox.GetVolumeToWorld() : (Probe != null ? Probe.GetVolumeToWorld() : Matrix4.Identity), out worldToProxyBox);
					}
					meshComponents.ForEach((MeshComponent m) => ApplyOverride(m, mipmapCount, normFactor, worldToProxyBox));
					// Static batches get the new material state pushed when this world has static
					// batching.
					StaticBatchingExtensions.GetStaticBatching(World)?.UpdateSegmentsMaterial(meshComponents);
				}
			}
		}

		#endregion
	}
}
