/*
 * Chooses the environment map that global material parameters use each frame, and blends up to K
 * probe cube maps into a mipmapped cube render target when several probes apply. OnCreate loads
 * the BRDF lookup texture, then the blend material and parameter names, then the per-mip blend
 * targets, which read that material to pick a blend mode. Probes register into a single
 * global-probe slot or a local list. OnBeforeRender fixes the blend position from the POI or
 * camera, and OnRender weighs the nearest probes around it, calls BlendEnvMaps and publishes the
 * result through ApplyEnvMap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	[Component("Graphics/Lighting/IBL Manager", true)]
	[KeepInHeadlessMode]
	public partial class IBLManagerComponent : Component, IDisposable
	{
		#region Constants

		/// <summary>
		/// Maximum number of probe maps blended at once; it sizes the name arrays, caps the
		/// nearest-neighbour count in OnRender and BlendEnvMaps, and 2 * K is the color attachment
		/// count needed for one-pass blending.
		/// </summary>
		const int K = 3;

		#endregion

		#region Material Update / Release

		/// <summary>
		/// Indexed by entry slot: techniqueNames[n - 1] blends n maps, while envMapParamNames[i]
		/// and weightParamNames[i] feed slot i; with K = 3 they hold Blend1..Blend3,
		/// envMap0..envMap2 and weight0..weight2.
		/// </summary>
		string[] techniqueNames;
		string[] envMapParamNames;
		string[] weightParamNames;

		Material envMapBlendMaterial;
		Material.TechniqueModifier posFacesTechMod;
		Material.TechniqueModifier negFacesTechMod;

		void UpdateMaterials()
		{
			// In LowEndMode nothing is loaded, so the material, modifiers and name arrays stay
			// null; UpdateTargets and RegisterProbe skip their blending paths under the same flag.
			if(!LowEndMode)
			{
				envMapBlendMaterial = Material.FromFile("EnvMapBlend.bdae", "");
				// The two modifiers limit a blit to the positive or negative cube faces;
				// UpdateTargets and BlendEnvMaps toggle them to choose between one and two passes
				// per mip level.
				posFacesTechMod = envMapBlendMaterial.TechniqueModifiers["PositiveFaces"];
				negFacesTechMod = envMapBlendMaterial.TechniqueModifiers["NegativeFaces"];
				techniqueNames = new string[K];
				envMapParamNames = new string[K];
				weightParamNames = new string[K];
				for(int i = 0; i < K; i++)
				{
					techniqueNames[i] = string.Format("Blend{0}", i+1);
					envMapParamNames[i] = string.Format("envMap{0}", i);
					weightParamNames[i] = string.Format("weight{0}", i);
				}
			}
		}

		void ReleaseMaterials()
		{
			posFacesTechMod = null;
			negFacesTechMod = null;

			if(envMapBlendMaterial != null) { envMapBlendMaterial.Dispose(); }
			envMapBlendMaterial = null;
			foreach(var t in envMapBlendTargets)
			{
				if(t != null) { t.Dispose(); }
			}
		}

		#endregion

		#region Targets Update / Release

		enum EnvMapBlendMode
		{
			OnePassPerMipmapLevel,
			TwoPassPerMipmapLevel
		}
		/// <summary>
		/// Decides whether each mip level gets one six-face target or two three-face targets; set
		/// by UpdateTargets and read by BlendEnvMaps, which indexes envMapBlendTargets by the same
		/// mode.
		/// </summary>
		EnvMapBlendMode envMapBlendMode = EnvMapBlendMode.TwoPassPerMipmapLevel;

		int blendedEnvMapSize = 256;
		public int BlendedEnvMapSize
		{
			get { return blendedEnvMapSize; }
			set
			{
				int val = value;
				// Clamped to 64..2048, so setting 4096 stores 2048; targets are rebuilt only when
				// the clamped value differs and the component is already created, since OnCreate
				// builds them for the initial size.
				val = GameMath.Clamp(val, 64, 2048);
				if(val != blendedEnvMapSize)
				{
					blendedEnvMapSize = val;
					if(Created)
					{
						// As 'UpdateTargets' modifies 'RenderTarget's and 'Material's, we have to ensure this is done on the rendering context.
						GameApplication.Instance.RenderContext.Run(() => UpdateTargets(), SynchronizationContextRunOption.Send);
					}
				}
			}
		}

		void UpdateTargets()
		{
			if(!LowEndMode)
			{
				ReleaseTargets();
				var res = BlendedEnvMapSize;
				// Mipmapped R11G11B10F cube target at the blended size; its faces at each mip
				// level are wrapped by the targets added below.
				var envMapBaseFacesRT = new RenderTarget(res, res, PixelFormat.R11G11B10F, DepthFormat.None, RenderTargetOptions.CubeMap | RenderTargetOptions.Mipmaps);

				// filtering has to be set here because render target filtering can be changed by render targets created after this one
				if (envMapBaseFacesRT.ColorTexture != null)
					envMapBaseFacesRT.ColorTexture.Filter = TextureFilter.Linear;

				var mipmapCount = EnvMapConfig.GetMipmapCount(BlendedEnvMapSize);
				
				// Both face modifiers are enabled before asking whether the current technique
				// compiled, so the check tests the all-faces shader; if it did not compile they
				// are switched off again and two passes are used.
				if(RenderTarget.MaxColorAttachments >= 2 * K)	// Multiple Render Targets may decrease the number of background renders per frame (Android hangs)
				{
					posFacesTechMod.Enabled = true;
					negFacesTechMod.Enabled = true;
					envMapBlendMode = envMapBlendMaterial.HasCurrentTechniqueShaderCompiled ? EnvMapBlendMode.OnePassPerMipmapLevel : EnvMapBlendMode.TwoPassPerMipmapLevel;		// Fall back to 2 pass algorithm when Material Editor render target doesn't support MRT (might happen on Android)
					if(envMapBlendMode != EnvMapBlendMode.OnePassPerMipmapLevel)
					{
						posFacesTechMod.Enabled = false;
						negFacesTechMod.Enabled = false;
					}
				}
				else
				{
					envMapBlendMode = EnvMapBlendMode.TwoPassPerMipmapLevel;
				}
				// Example: with 9 mip levels, one-pass mode needs 9 targets and two-pass mode 18,
				// stored as positive faces then negative faces per level, the order BlendEnvMaps
				// relies on with indices i * 2 and i * 2 + 1.
				envMapBlendTargets.Capacity = envMapBlendMode == EnvMapBlendMode.OnePassPerMipmapLevel ? mipmapCount : mipmapCount * 2;

				for(int i = 0; i < mipmapCount; i++)
				{
					switch(envMapBlendMode)
					{
						case EnvMapBlendMode.OnePassPerMipmapLevel:
						{
							var faces = new[] { TextureCubeFace.PositiveX, TextureCubeFace.PositiveY, TextureCubeFace.PositiveZ, TextureCubeFace.NegativeX, TextureCubeFace.NegativeY, TextureCubeFace.NegativeZ };
							envMapBlendTargets.Add(new RenderTarget(envMapBaseFacesRT, faces, i));
						}
						break;
						case EnvMapBlendMode.TwoPassPerMipmapLevel:
						{
							var firstPassFaces = new[] { TextureCubeFace.PositiveX, TextureCubeFace.PositiveY, TextureCubeFace.PositiveZ };
							var secondPassFaces = new[] { TextureCubeFace.NegativeX, TextureCubeFace.NegativeY, TextureCubeFace.NegativeZ };
							envMapBlendTargets.Add(new RenderTarget(envMapBaseFacesRT, firstPassFaces, i));
							envMapBlendTargets.Add(new RenderTarget(envMapBaseFacesRT, secondPassFaces, i));
						}
						break;
					}
				}
				envMapBaseFacesRT.Dispose();
			}
		}

		/// <summary>
		/// Disposes the blend targets and empties the list, so UpdateTargets can rebuild from
		/// scratch when the size changes.
		/// </summary>
		void ReleaseTargets()
		{
			foreach(var t in envMapBlendTargets)
			{
				t.Dispose();
			}
			envMapBlendTargets.Clear();
		}

		#endregion
		
		#region Properties

		public static bool LowEndMode { get; set; } = false;

		public static IEnvMapConfig EnvMapConfig { get; } = new EnvMapConfig();

		[Category("Generation")]
		public float EmissivityScale { get; set; } = 1;

		#endregion

		#region Init

		void InitializeLUT()
		{
			// Publishes the BRDF lookup texture as global parameter brdfTable, registering that
			// parameter first when it does not exist yet.
			var tex = Texture.FromFile("brdf_lut.ktx", Texture.CreateOptions.CreateMipmaps);
			{
				tex.WrapMode = TextureWrap.Clamp;
				tex.Filter = TextureFilter.LinearMipNone;
				var param = Material.GetGlobalParameter("brdfTable");
				if(!param.IsValid) { param = Material.AddGlobalParameter("brdfTable", typeof(Texture2D), 1); }
				param.SetValue(tex);
			}
		}

		/// <summary>
		/// UpdateMaterials must run before UpdateTargets, which reads envMapBlendMaterial and the
		/// face modifiers to choose the blend mode.
		/// </summary>
		protected override void OnCreate()
		{
			InitializeLUT();
			UpdateMaterials();
			UpdateTargets();
		}

		#endregion
		
		#region Update/Render

		[TemplateIgnore]
		IBLGlobalProbeComponent GlobalProbe { get; set; }

		/// <summary>
		/// Local probes only; the global probe is kept in GlobalProbe and joins a blend only as the
		/// fallback entry added in OnRender.
		/// </summary>
		List<IBLProbeComponent> Probes = new List<IBLProbeComponent>();

		// Point of Interest object, used instead of the camera as blend position
		public GameObject POI { get; set; }

		/// <summary>
		/// Position at which probe influence is sampled; written by OnBeforeRender and read by
		/// OnRender, so they must run in that order each frame.
		/// </summary>
		Vector3 blendPos = Vector3.Zero;

		List<RenderTarget> envMapBlendTargets = new List<RenderTarget>();
		/// <summary>
		/// Average color of the last blend, weighted by blend weights; ApplyEnvMap turns it into
		/// envMapNormFactor.
		/// </summary>
		Color envMapBlendAverageColor;

		public void Dispose()
		{
			// As 'Release*' functions modify 'RenderTarget's and 'Material's, we have to ensure this is done on the rendering context.
			GameApplication.Instance.RenderContext.Run(() => { ReleaseMaterials(); ReleaseTargets(); }, SynchronizationContextRunOption.Send);
		}

		/// <summary>
		/// A global probe replaces any previous one; in LowEndMode local probes are not kept, so
		/// OnRender never reaches the blending path.
		/// </summary>
		public void RegisterProbe(IBLProbeComponent probe)
		{
			// Resolve 'GlobalProbe' link for MultiWorld
			if(probe is IBLGlobalProbeComponent)
			{
				GlobalProbe = probe as IBLGlobalProbeComponent;
			}
			else if(!LowEndMode)
			{
				Probes.Add(probe);
			}
		}

		public void UnregisterProbe(IBLProbeComponent probe)
		{
			// Resolve 'GlobalProbe' link for MultiWorld
			if(probe is IBLGlobalProbeComponent && GlobalProbe == probe)
			{
				// When the current global probe leaves, the last active global probe under the
				// world root takes over; with none left OnRender publishes a null map and a white
				// average color.
				var globalProbes = World.Root.AllActiveComponents.OfType<IBLGlobalProbeComponent>();
				GlobalProbe = globalProbes.Any() ? globalProbes.Last() : null;
			}
			else if(!LowEndMode)
			{
				Probes.Remove(probe);
			}
		}

		public override void OnBeforeRender(RenderInfo renderInfo)
		{
			// With no camera, or a disposed camera object, the blend position falls back to the
			// origin.
			if(renderInfo.Camera == null || renderInfo.Camera.GameObject.IsDisposed())
			{
				blendPos = Vector3.Zero;
				return;
			}
			var camera = renderInfo.Camera;
			if(POI != null)
				blendPos = POI.WorldPosition;
			else
				blendPos = camera.GameObject.WorldPosition;
		}

		public override void OnRender(RenderInfo renderInfo)
		{
			// Three outcomes: no global probe publishes a null map, no local probes publishes the
			// global map directly, otherwise local probes around blendPos are weighed.
			if(GlobalProbe == null)
			{
				ApplyEnvMap(null, Color.White);
			}
			else
			{
				if(!Probes.Any())
				{
					ApplyEnvMap(GlobalProbe.EnvMap, GlobalProbe.EnvMapAverageColor);
				}
				else
				{
					List<EnvMapBlendEntry> blendEntries = new List<EnvMapBlendEntry>();
					foreach(var pr in Probes)
					{
						float dist, influenceWeight;
						if(pr.GetInnerInfluence(blendPos, out dist, out influenceWeight))		// First search in 'inner influence' space
						{
							blendEntries.Add(new EnvMapBlendEntry(pr, dist, influenceWeight));
						}
					}
					// Outer influences are used only when no inner influence applies, and then the
					// global probe is added as an extra entry so the result fades toward it.
					if(!blendEntries.Any())
					{
						foreach(var pr in Probes)
						{
							float dist, influenceWeight;
							if(pr.GetOuterInfluence(blendPos, out dist, out influenceWeight))	// Then search in 'outer influence' space
							{
								blendEntries.Add(new EnvMapBlendEntry(pr, dist, influenceWeight));
							}
						}
						// Calculate maximum influence weight less than 1 (see IBLProbeGizmo class)
						var maxInfWeight = 0f;
						if(blendEntries.Any())
						{
							blendEntries.Sort((x, y) => x.Distance.CompareTo(y.Distance));
							// Scans the K - 1 nearest outer entries, those that can share a blend
							// with the global probe, for the largest 1 - InfluenceWeight; e.g.
							// weights 0.3 at distance 2 and 0.7 at distance 5 give 0.7 and 0.3, so
							// the global entry gets 0.7.
							float maxValNotOne = float.MinValue;
							var count = 0;
							foreach(var be in blendEntries)
							{
								var infWeightInv = 1 - be.InfluenceWeight;
								if(infWeightInv > maxValNotOne)
								{
									maxValNotOne = infWeightInv;
								}
								if(++count == K - 1)
									break;
							}
							maxInfWeight = maxValNotOne;
						}
						// Distance float.MinValue sorts the global entry first; with no outer
						// entries it is the only entry, with weight 0, and is applied directly
						// below.
						blendEntries.Add(new EnvMapBlendEntry(GlobalProbe, float.MinValue, maxInfWeight));
					}
					if(blendEntries.Count == 1)
					{
						ApplyEnvMap(blendEntries.First().Probe.EnvMap, blendEntries.First().Probe.EnvMapAverageColor);
					}
					else
					{
						blendEntries.Sort((x, y) => x.Distance.CompareTo(y.Distance));
						// At least two entries reach this point, so count - 1 below is never zero.
						var count = blendEntries.Count < K ? blendEntries.Count : K;		// 'K' nearest neighbours

						var sumW = 0f;
						var sumOmegaInv = 0f;
						for(int i = 0; i < count; i++)
						{
							var wi = blendEntries[i].InfluenceWeight;
							sumW += wi;
							sumOmegaInv += 1 - wi;
						}
						var sumOmegaNorm = 0f;
						for(int i = 0; i < count; i++)
						{
							var wi = blendEntries[i].InfluenceWeight;
							// Each raw weight is (1 - wi / sumW) / (count - 1) times (1 - wi) /
							// sumOmegaInv, then all are normalized to sum to 1. Example with
							// weights 0.2 and 0.6: sumW 0.8, sumOmegaInv 1.2, raw 0.75 * 0.667 =
							// 0.5 and 0.25 * 0.333 = 0.083, normalized to about 0.857 and 0.143,
							// so a lower influence weight gets the larger share.
							var omegaInvNorm = (1 - wi / sumW) / (count - 1);
							omegaInvNorm *= sumOmegaInv > 0 ? (1 - wi) / sumOmegaInv : 0;
							blendEntries[i].BlendWeight = omegaInvNorm;
							sumOmegaNorm += omegaInvNorm;
						}
						// If every raw weight is zero, dividing by 1 leaves them zero rather than
						// dividing by zero.
						if(sumOmegaNorm == 0) { sumOmegaNorm = 1; }
						for(int i = 0; i < count; i++)
						{
							blendEntries[i].BlendWeight /= sumOmegaNorm;
						}

						BlendEnvMaps(blendEntries);
						// The first blend target covers mip level 0; its ColorTexture is what gets
						// published as the environment map.
						ApplyEnvMap(envMapBlendTargets.First().ColorTexture, envMapBlendAverageColor);
					}
				}
			}
		}

		void ApplyEnvMap(Texture envMap, Color avgColor)
		{
			Material.GetGlobalParameter("envMap").SetValue(envMap);
			Material.GetGlobalParameter("envMapNormFactor").SetValue(EnvMapConfig.GetNormalizationFactor(avgColor));
		}

		/// <summary>
		/// One candidate probe for blending; BlendWeight stays 0 until OnRender computes it for the
		/// K nearest.
		/// </summary>
		class EnvMapBlendEntry
		{
			public IBLProbeComponent Probe;
			public float Distance;
			public float InfluenceWeight;
			public float BlendWeight;

			public EnvMapBlendEntry(IBLProbeComponent probe, float distance, float influenceWeight)
			{
				Probe = probe;
				Distance = distance;
				InfluenceWeight = influenceWeight;
				BlendWeight = 0;
			}
		}

		void BlendEnvMaps(List<EnvMapBlendEntry> entries)
		{
			envMapBlendAverageColor = Color.Black;
			// Expects entries sorted nearest first with blend weights set; only the first K are
			// used and the technique follows that count, e.g. two entries select Blend2.
			var blendEntryCount = GameMath.Min(entries.Count, K);
			var blendTechnique = techniqueNames[blendEntryCount - 1];
			for(int i = 0; i < blendEntryCount; i++)
			{
				envMapBlendMaterial.GetParameter(envMapParamNames[i]).SetValue(entries[i].Probe.EnvMap);
				envMapBlendMaterial.GetParameter(weightParamNames[i]).SetValue(entries[i].BlendWeight);
				envMapBlendAverageColor += entries[i].Probe.EnvMapAverageColor * entries[i].BlendWeight;
			}
			envMapBlendMaterial.CurrentTechnique = blendTechnique;

			// Each mip level is blitted with lod set to its index; in two-pass mode one face
			// modifier is enabled per blit and both are disabled afterwards.
			var mipmapCount = EnvMapConfig.GetMipmapCount(BlendedEnvMapSize);
			for(int i = 0; i < mipmapCount; i++)
			{
				envMapBlendMaterial.GetParameter("lod").SetValue((float)i);
				switch(envMapBlendMode)
				{
					case EnvMapBlendMode.OnePassPerMipmapLevel:
						envMapBlendTargets[i].BlitTexture(envMapBlendMaterial);
						break;
					case EnvMapBlendMode.TwoPassPerMipmapLevel:
						posFacesTechMod.Enabled = true;
						envMapBlendTargets[i * 2].BlitTexture(envMapBlendMaterial);
						posFacesTechMod.Enabled = false;
						negFacesTechMod.Enabled = true;
						envMapBlendTargets[i * 2 + 1].BlitTexture(envMapBlendMaterial);
						negFacesTechMod.Enabled = false;
						break;
				}
			}
		}

		#endregion
	}

	public static class IBLManagerExtensions
	{
		public static IBLManagerComponent GetIBLManager(this World world)
		{
			return world.GetGlobalComponent<IBLManagerComponent>();
		}
	}
}
