/*
 * Drives the engine's global image-based-lighting shader parameters: five IBL textures (a diffuse
 * map plus four reflection levels), ambient colour, lightmap and IBL multipliers, two screen
 * reflection colours, a reflection UV offset and a running shader time. Named presets are held in
 * Database as BlurImageSet entries. Assigning CurrentSet pushes an entry's values through the
 * property setters, and Set writes the current values back under PresetName. The constructor adds
 * shader defines, loads four shader materials and marks properties as template overrides. OnCreate
 * records the starting preset and defers texture loading to the DLC loader callback; OnRender
 * advances parallax and time each frame, and OnDestroy releases the owned textures and materials.
 */
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Component = Ixtarex.Engine.Component;

namespace Game.Components.Graphics.IBL
{
	[Component("Graphics/Lighting/Grease IBL Manager")]
	[KeepInHeadlessMode(false)]
	public class ImageBasedLightingManager : Component
	{
		/// <summary>
		/// The sampler name strings below read this flag once, when the type initializes, and are
		/// fixed after that. The constructor and SetTextureInternal read the flag again on every
		/// call.
		/// </summary>
		public static bool GRAPHICS_IBL_UseCubeMap { get; set; } = true;

		// Shader Param Cache
		private static readonly string DiffuseSamplerString 				= GRAPHICS_IBL_UseCubeMap ? "CubeMapDiffuseSampler" 				: "SphericalMapDiffuseSampler";
		private static readonly string ReflectionBlurLowSamplerString 		= GRAPHICS_IBL_UseCubeMap ? "CubeMapReflectionBlurLowSampler" 		: "SphericalMapReflectionBlurLowSampler";
		private static readonly string ReflectionBlurMediumSamplerString 	= GRAPHICS_IBL_UseCubeMap ? "CubeMapReflectionBlurMediumSampler" 	: "SphericalMapReflectionBlurMediumSampler";
		private static readonly string ReflectionBlurHighSamplerString 		= GRAPHICS_IBL_UseCubeMap ? "CubeMapReflectionBlurHighSampler" 		: "SphericalMapReflectionBlurHighSampler";
		private static readonly string ReflectionSharpSamplerString 		= GRAPHICS_IBL_UseCubeMap ? "CubeMapReflectionSharpSampler" 		: "SphericalMapReflectionSharpSampler";

		// Preset Database
		[Browsable(false)]
		public Dictionary<string, BlurImageSet > Database { get; set; } = new Dictionary<string, BlurImageSet>();
		
		// String version of the textures
		private string nameInternal = ""; // current RUNTIME set name
		/// <summary>
		/// Holds the path-or-colour strings last given for each slot. When cube maps are on,
		/// SetTextureInternal writes its rewritten form back into these fields.
		/// </summary>
		private string textureStringDiffuse							= "";
		private string textureStringBlurLow							= "";
		private string textureStringBlurMedium						= "";
		private string textureStringBlurHigh						= "";
		private string textureStringSharp							= "";

		// the internal texture control
		private Texture textureInternalDiffuse						= null;
		private Texture textureInternalBlurLow						= null;
		private Texture textureInternalBlurMedium					= null;
		private Texture textureInternalBlurHigh						= null;
		private Texture textureInternalSharp						= null;

		// Current Preset Setting
		private Color32 	ambientLightColorInternal				= Color32.White;
		/// <summary>
		/// Lightmap and preset IBL multipliers both start at all ones. The preset IBL multiplier is
		/// always sent to the shader multiplied by the dynamic multiplier.
		/// </summary>
		private Vector4 	globalLightmapMultiplierInternal		= new Vector4(1f,1f,1f,1f);
		private Vector4 	presetImageBasedLightingMultiplierInternal = new Vector4(1f,1f,1f,1f);

		// Dynamic Setting
		private Vector4 dynamicImageBasedLightingMultiplierInternal	= new Vector4(1f,1f,1f,1f);
		/// <summary>
		/// Only the X component is used, and only as a scale in the OnRender parallax offset.
		/// </summary>
		private Vector2 parallaxMultiplierInternal					= new Vector2(1f, 1f);
		private Color32 globalReflectionColorInternal				= Color32.White;
		private Color32 globalReflectionColorInternalB				= Color32.White;

		// Global Setting
		private string helpAlertInternal							= "Preset Name Exists In Database";
		private string helpDescriptionInternal						= "Click to Update Preset";
		
		/// --------
		private Ixtarex.Engine.Material[] material = new Ixtarex.Engine.Material[4]; // 0 Vehicle, 1 Standard, 2 Simple, 3 Water

		// Global shader params we modify - going to cache them rather than regallocate every render cycle.
		private static float MyShaderTime = 0f;
		/// <summary>
		/// These are cached once in LoadDataFiles, and OnRender reads them every frame.
		/// MyShaderTime above is static, so every instance advances the same counter.
		/// </summary>
		private IMaterialParameter ParameterShinySamplerCached			= null;
		private IMaterialParameter ParameterReflectionUVCached 			= null;
		private IMaterialParameter ParameterMyShaderTimeCached 			= null; 
		/// <summary>
		/// Owned by this component: it is loaded in LoadDataFiles and disposed in OnDestroy after
		/// it has been detached from ShinySampler.
		/// </summary>
		private Texture ScreenGlowTexture = null;  // temp texture to make materialparams point to.

		public ImageBasedLightingManager()
		{
			// This is a static engine setting, so turning gamma conversion off affects all
			// material components, not just this one.
			Ixtarex.Engine.MaterialComponent.ConvertGammaSpace = false;

			if (GRAPHICS_IBL_UseCubeMap)
			{
				// The cube-map define is added only when the flag is set, matching the CubeMap
				// sampler names chosen above.
				ColladaFactory.AddShaderDefine("REQUEST_CUBE_MAP_IBL");
			}
			
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32)
			{
				// The edge-specular define is requested only on the Win32 platform.
				ColladaFactory.AddShaderDefine("REQUEST_MASK_EDGE_SPECULAR");
			}

			// We need to precache the shaders and the params on them, this way of doing things was the Engine's original way.
			material[0] = Ixtarex.Engine.Material.FromFile("Shaders/Vehicle.bdae", "");
			// The four materials are kept in a fixed array in the order Vehicle, Standard, Simple,
			// Water, and are disposed together in OnDestroy.
			material[1] = Ixtarex.Engine.Material.FromFile("Shaders/Standard.bdae", "");
			material[2] = Ixtarex.Engine.Material.FromFile("Shaders/Simple.bdae", "");
			material[3] = Ixtarex.Engine.Material.FromFile("Shaders/Water.bdae", "");


			// cache the globals
			var p1 = Ixtarex.Engine.Material.GetGlobalParameter(DiffuseSamplerString);
			// Each global parameter is looked up once here, during construction, before any value
			// is pushed to it.
			var p2 = Ixtarex.Engine.Material.GetGlobalParameter(ReflectionBlurLowSamplerString);
			var p3 = Ixtarex.Engine.Material.GetGlobalParameter(ReflectionBlurMediumSamplerString);
			var p4 = Ixtarex.Engine.Material.GetGlobalParameter(ReflectionBlurHighSamplerString);
			var p5 = Ixtarex.Engine.Material.GetGlobalParameter(ReflectionSharpSamplerString);
			var p6 = Ixtarex.Engine.Material.GetGlobalParameter("AmbientLightColor");
			var p7 = Ixtarex.Engine.Material.GetGlobalParameter("LightmapMultiplier");
			var p8 = Ixtarex.Engine.Material.GetGlobalParameter("ImageBasedLightingMultiplier");
			var p9 = Ixtarex.Engine.Material.GetGlobalParameter("ShinyColor");
			var p10 = Ixtarex.Engine.Material.GetGlobalParameter("ShinyColorB");
			var p11 = Ixtarex.Engine.Material.GetGlobalParameter("ReflectionUV");
			var p12 = Ixtarex.Engine.Material.GetGlobalParameter("MyShaderTime");

			// now need to mark certain template elements to not revert to default.
			SetTemplateOverride(TName.PropertyName("PresetName"), true);
			SetTemplateOverride(TName.PropertyName("TextureDiffuse"), true);
			SetTemplateOverride(TName.PropertyName("TextureBlurLow"), true);
			SetTemplateOverride(TName.PropertyName("TextureBlurMedium"), true);
			SetTemplateOverride(TName.PropertyName("TextureBlurHigh"), true);
			SetTemplateOverride(TName.PropertyName("TextureSharp"), true);
			SetTemplateOverride(TName.PropertyName("Database"), true);
			SetTemplateOverride(TName.PropertyName("CurrentSet"), true);
			SetTemplateOverride(TName.PropertyName("AmbientLightColor"), true);
			SetTemplateOverride(TName.PropertyName("GlobalLightmapMultiplier"), true);
			SetTemplateOverride(TName.PropertyName("DynamicImageBasedLightingMultiplier"), true);
			SetTemplateOverride(TName.PropertyName("ImageBasedLightingMultiplier"), true);
			SetTemplateOverride(TName.PropertyName("GlobalScreenReflectionColor"), true);
			SetTemplateOverride(TName.PropertyName("GlobalScreenReflectionColorB"), true);
			SetTemplateOverride(TName.PropertyName("ReflectionParallaxMultiplier"), true);
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// Records whichever preset is selected when the component is created, so that
			// RestoreDefaultSet can return to it later.
			_defaultSet = CurrentSet;
			
			// Texture loading waits until the DLC loader invokes this callback, rather than
			// running directly inside OnCreate.
			Game.Components.Scene.GameDlcComponent.SafeLoader.OnLoad(this, delegate(Game.Components.Scene.GameDlcComponent dlc)
			{
				LoadDataFiles();		
			});
		}

		/// <summary>
		/// Replays the stored strings through SetTextureInternal, passing each field as both target
		/// and value. This loads textures that were assigned before Created became true, when the
		/// property setters only stored the string.
		/// </summary>
		void LoadDataFiles()
		{
			//Init Textures
			SetTextureInternal(ref textureStringDiffuse, ref textureInternalDiffuse, textureStringDiffuse, DiffuseSamplerString);
			SetTextureInternal(ref textureStringBlurLow, ref textureInternalBlurLow, textureStringBlurLow, ReflectionBlurLowSamplerString);
			SetTextureInternal(ref textureStringBlurMedium, ref textureInternalBlurMedium, textureStringBlurMedium, ReflectionBlurMediumSamplerString);
			SetTextureInternal(ref textureStringBlurHigh, ref textureInternalBlurHigh, textureStringBlurHigh, ReflectionBlurHighSamplerString);
			SetTextureInternal(ref textureStringSharp, ref textureInternalSharp, textureStringSharp, ReflectionSharpSamplerString);
			
			//Init other global shaders
			var ambientParam = Ixtarex.Engine.Material.GetGlobalParameter("AmbientLightColor");
			// Ambient colour is pushed again here, along with the reflection colours and shader
			// time below, so the shader receives the values held at load time.
			ambientParam.SetValue(ambientLightColorInternal);

			// load the default glow texture and cache the param.
			ParameterShinySamplerCached = Ixtarex.Engine.Material.GetGlobalParameter("ShinySampler");
			// The glow texture is only loaded when the shaders expose a ShinySampler parameter.
			if (ParameterShinySamplerCached != null)
			{
				ScreenGlowTexture = Texture.FromFile( "Textures/FX/Screen/center_glow_uc.tga" );
				ParameterShinySamplerCached?.SetValue(ScreenGlowTexture);
			}

			// When ReflectionUV is missing, the cached value stays null and OnRender skips all of
			// its per-frame updates.
			ParameterReflectionUVCached = Ixtarex.Engine.Material.GetGlobalParameter("ReflectionUV");
			var shinycolor = Ixtarex.Engine.Material.GetGlobalParameter("ShinyColor");
			shinycolor?.SetValue(globalReflectionColorInternal);

			var shinycolorB = Ixtarex.Engine.Material.GetGlobalParameter("ShinyColorB");
			shinycolorB?.SetValue(globalReflectionColorInternalB);
			
			ParameterMyShaderTimeCached = Ixtarex.Engine.Material.GetGlobalParameter("MyShaderTime"); 
			ParameterMyShaderTimeCached?.SetValue(MyShaderTime);
		}
		
		private String _defaultSet;
		/// <summary>
		/// The assignment goes through the CurrentSet setter. If _defaultSet is null, or is not a
		/// key in Database, CurrentSet becomes null and the values already applied stay unchanged.
		/// </summary>
		public void RestoreDefaultSet()
		{
			CurrentSet = _defaultSet;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (ParameterShinySamplerCached != null)
			{
				// The sampler is cleared before the glow texture is disposed, so the global
				// parameter no longer refers to it at that point.
				ParameterShinySamplerCached.SetValueTexture(IntPtr.Zero);
			}
			
			if (ScreenGlowTexture != null)
			{
				ScreenGlowTexture.Dispose();
				ScreenGlowTexture = null;
			}
			
			if (textureInternalDiffuse != null)
			{
				textureInternalDiffuse.Dispose();
				textureInternalDiffuse = null;
			}
			
			if (textureInternalBlurLow != null)
			{
				textureInternalBlurLow.Dispose();
				textureInternalBlurLow = null;
			}

			if (textureInternalBlurMedium != null)
			{
				textureInternalBlurMedium.Dispose();
				textureInternalBlurMedium = null;
			}

			if (textureInternalBlurHigh != null)
			{
				textureInternalBlurHigh.Dispose();
				textureInternalBlurHigh = null;
			}

			if (textureInternalSharp != null)
			{
				textureInternalSharp.Dispose();
				textureInternalSharp = null;
			}

			// Each material slot is disposed if present and then nulled, so a second OnDestroy
			// call finds nothing left to release.
			for (int i = 0, count = material.Length; i < count; i++)
			{
				material[i]?.Dispose();
				material[i] = null;
			}
		}

		public override void OnRender( RenderInfo renderInfo )
		{
			// A missing camera, camera object or ReflectionUV parameter skips both the parallax
			// update and the shader-time update for that frame.
			if(renderInfo.Camera != null && renderInfo.Camera.GameObject != null && ParameterReflectionUVCached != null)
			{
				// Update the parallax for the reflection.
				var p = renderInfo.Camera.GameObject.WorldPosition;
				// The offset is half the difference of world X and Z. For example, X=30 and Z=10
				// give r=10, then 10/20 times a multiplier X of 1 gives the UV (0.5, 0).
				var r = p.X * 0.5f - p.Z * 0.5f;
				var l = p.X * 0.5f * -1f - p.Z * 0.5f;
				// Only the horizontal UV component follows the camera; the vertical component is
				// always 0. This per-frame value replaces whatever ReflectionParallaxMultiplier
				// wrote to ReflectionUV.
				var test = new Vector2( r / 20f * parallaxMultiplierInternal.X ,0f);
				ParameterReflectionUVCached?.SetValue(test);

				// Update the glow.
				MyShaderTime +=( GameApplication.Instance.ApplicationDeltaTime.Milliseconds / 1000f );
				// The frame's Milliseconds value is converted to seconds before being added, so 16
				// ms adds 0.016.
				ParameterMyShaderTimeCached?.SetValue( MyShaderTime );
				
				// The counter resets after 100000 seconds. At that magnitude a float can only step
				// by about 0.008, which is half of a 16 ms increment.
				if( MyShaderTime > 100000.0f)
					MyShaderTime = 0f;
			}
		}
		
		// Not just OnEditorUpdate, as level save does a OnDestroy and OnCreate
		public override void OnEditorUpdate()
		{
			OnUpdate();
		}


		// Preset Name
		public string PresetName
		{
			get
			{
				return nameInternal;
			}
			set
			{
				// The setter only renames and refreshes the help text; it never loads or stores a
				// preset. A null name reaches ContainsKey, which throws ArgumentNullException for
				// a Dictionary.
				if (nameInternal != value)
				{
					nameInternal = value;

					if (Database.ContainsKey(value))
					{
						helpAlertInternal = "Preset Name Exists In Database";
						helpDescriptionInternal = "Click to Update Preset";
					}
					else
					{
						helpAlertInternal = "Preset Name Doesn't Exist In Database";
						helpDescriptionInternal = "Click to Create Preset";
					}
				}
			}
		}

		// Common function for all the setter of textures
		private void SetTextureInternal(ref string textureString, ref Texture textureInternal, string value, string param)
		{
			// Duplicate with TextureXXXX's setter
			textureString = value ?? "";

			// Clear current texture
			if (textureInternal != null)
			{
				// The previous texture is disposed before the replacement is loaded, so each slot
				// owns at most one texture.
				textureInternal.Dispose();
				textureInternal = null;
			}

			// Override to CubeMap if it's needed
			if (GRAPHICS_IBL_UseCubeMap)
			{
				// Because textureString is passed by ref, the rewritten path is stored back in the
				// field. For example, "Sky_SphericalMap.tga" becomes "Sky_CubeMap.dds".
				textureString = textureString.Replace("SphericalMap", "CubeMap");
				textureString = textureString.Replace(".tga", ".dds");
			}

			textureInternal = TextureUtils.LoadTextureFromColorOrPath(textureString);

			// Use Clamp in CubeMap
			if (GRAPHICS_IBL_UseCubeMap && textureInternal != null)
			{
				// The null check means a failed load skips the clamp setting. The sampler on the
				// next line still receives the null texture.
				textureInternal.WrapMode = TextureWrap.Clamp;
			}

			var p = Ixtarex.Engine.Material.GetGlobalParameter(param);
			p.SetValue(textureInternal);
		}

		// Diffuse
		[Category("Current Preset Setting")]
		[Ixtarex.Util.TextureAttribute]
		public string TextureDiffuse
		{
			get { return textureStringDiffuse; }
			set
			{
				// The comparison is made against the stored, possibly rewritten string. With cube
				// maps on, assigning "a.tga" stores "a.dds", so assigning "a.tga" again still
				// differs and reloads the texture.
				if (textureStringDiffuse != value)
				{
					textureStringDiffuse = value ?? "";

					// Before Created, only the string is kept, and LoadDataFiles loads it later.
					// After Created, the texture is loaded immediately.
					if (Created)
					{
						// Common function for all the setter of textures
						SetTextureInternal(ref textureStringDiffuse, ref textureInternalDiffuse, value, DiffuseSamplerString);
					}
				}
			}
		}

		// BlurLow
		[Category("Current Preset Setting")]
		[Ixtarex.Util.TextureAttribute]
		public string TextureBlurLow
		{
			// Follows the same store-then-load pattern as TextureDiffuse, targeting the low-blur
			// reflection sampler.
			get { return textureStringBlurLow; }
			set
			{
				if (textureStringBlurLow != value)
				{
					textureStringBlurLow = value ?? "";

					if (Created)
					{
						// Common function for all the setter of textures
						SetTextureInternal(ref textureStringBlurLow, ref textureInternalBlurLow, value, ReflectionBlurLowSamplerString);
					}
				}
			}
		}

		// BlurMedium
		[Category("Current Preset Setting")]
		[Ixtarex.Util.TextureAttribute]
		public string TextureBlurMedium
		{
			// Follows the same pattern, targeting the medium-blur reflection sampler.
			get { return textureStringBlurMedium; }
			set
			{
				if (textureStringBlurMedium != value)
				{
					textureStringBlurMedium = value ?? "";

					if (Created)
					{
						// Common function for all the setter of textures
						SetTextureInternal(ref textureStringBlurMedium, ref textureInternalBlurMedium, value, ReflectionBlurMediumSamplerString);
					}
				}
			}
		}

		// BlurHigh
		[Category("Current Preset Setting")]
		[Ixtarex.Util.TextureAttribute]
		public string TextureBlurHigh
		{
			// Follows the same pattern, targeting the high-blur reflection sampler.
			get { return textureStringBlurHigh; }
			set
			{
				if (textureStringBlurHigh != value)
				{
					textureStringBlurHigh = value ?? "";

					if (Created)
					{
						// Common function for all the setter of textures
						SetTextureInternal(ref textureStringBlurHigh, ref textureInternalBlurHigh, value, ReflectionBlurHighSamplerString);
					}
				}
			}
		}

		// Sharp
		[Category("Current Preset Setting")]
		[Ixtarex.Util.TextureAttribute]
		public string TextureSharp
		{
			// Follows the same pattern, targeting the sharp reflection sampler.
			get { return textureStringSharp; }
			set
			{
				if (textureStringSharp != value)
				{
					textureStringSharp = value ?? "";

					if (Created)
					{
						// Common function for all the setter of textures
						SetTextureInternal(ref textureStringSharp, ref textureInternalSharp, value, ReflectionSharpSamplerString);
					}
				}
			}
		}

		// Ambient light
		[Category("Current Preset Setting")]
		public Color32 AmbientLightColor
		{
			get { return ambientLightColorInternal; }
			set
			{
				// Unlike the texture setters, this pushes to the shader at once, whether or not
				// Created is true, and only when the colour actually changes.
				if (!ambientLightColorInternal.Equals(value))
				{
					ambientLightColorInternal = value;

					var p = Ixtarex.Engine.Material.GetGlobalParameter("AmbientLightColor");
					p.SetValue(ambientLightColorInternal);
				}
			}
		}

		// Lightmap Multiplier
		[Category("Global Setting")]
		public Vector4 GlobalLightmapMultiplier
		{
			get { return globalLightmapMultiplierInternal; }
			set
			{
				// The lightmap multiplier is a global setting; Set does not copy it into a preset,
				// and CurrentSet does not restore it.
				if (!globalLightmapMultiplierInternal.Equals(value))
				{
					globalLightmapMultiplierInternal = value;

					var p = Ixtarex.Engine.Material.GetGlobalParameter("LightmapMultiplier");
					p.SetValue(globalLightmapMultiplierInternal);
				}
			}
		}

		// Global Screen Reflection Color
		[Category("Global Setting")]
		public Color32 GlobalScreenReflectionColor
		{
			get { return globalReflectionColorInternal; }
			set
			{
				// The reflection colour is likewise not stored in presets. LoadDataFiles also
				// pushes it to ShinyColor.
				if (!globalReflectionColorInternal.Equals(value))
				{
					globalReflectionColorInternal = value;

					var p = Ixtarex.Engine.Material.GetGlobalParameter("ShinyColor");
					p.SetValue(globalReflectionColorInternal);
				}
			}
		}

		// Global Screen Reflection Color
		[Category("Global Setting")]
		public Color32 GlobalScreenReflectionColorB
		{
			get { return globalReflectionColorInternalB; }
			set
			{
				// Feeds ShinyColorB the same way, and is also not part of a preset.
				if (!globalReflectionColorInternalB.Equals(value))
				{
					globalReflectionColorInternalB = value;

					var p = Ixtarex.Engine.Material.GetGlobalParameter("ShinyColorB");
					p.SetValue(globalReflectionColorInternalB);
				}
			}
		}

		// Image Base Lighting Multiplier
		[Category("Current Preset Setting")]
		public Vector4 ImageBasedLightingMultiplier
		{
			get { return presetImageBasedLightingMultiplierInternal; }
			set
			{
				if (!presetImageBasedLightingMultiplierInternal.Equals(value))
				{
					presetImageBasedLightingMultiplierInternal = value;

					var p = Ixtarex.Engine.Material.GetGlobalParameter("ImageBasedLightingMultiplier");
					// The shader receives the product of the preset and dynamic multipliers, so
					// changing either one resends the combined value.
					p.SetValue(presetImageBasedLightingMultiplierInternal * dynamicImageBasedLightingMultiplierInternal);
				}
			}
		}

		// Dynamic Image Base Lighting Multiplier
		[Category("Dynamic Setting")]
		public Vector4 DynamicImageBasedLightingMultiplier
		{
			get { return dynamicImageBasedLightingMultiplierInternal; }
			set
			{
				if (!dynamicImageBasedLightingMultiplierInternal.Equals(value))
				{
					dynamicImageBasedLightingMultiplierInternal = value;

					var p = Ixtarex.Engine.Material.GetGlobalParameter("ImageBasedLightingMultiplier");
					// Uses the same combined product as the preset setter. Only the preset half is
					// stored by Set.
					p.SetValue(presetImageBasedLightingMultiplierInternal * dynamicImageBasedLightingMultiplierInternal);
				}
			}
		}

		// Parallax Multiplier
		[Category("Parallax Setting")]
		public Vector2 ReflectionParallaxMultiplier
		{
			get { return parallaxMultiplierInternal; }
			set
			{
				if (!parallaxMultiplierInternal.Equals(value))
				{
					parallaxMultiplierInternal = value;

					var p = Ixtarex.Engine.Material.GetGlobalParameter("ReflectionUV");
					// Writes the raw multiplier into ReflectionUV. OnRender overwrites that
					// parameter every frame in which its guard passes.
					p.SetValue(parallaxMultiplierInternal);
				}
			}
		}

		// Help Alert - Display Only
		[Browsable(true)]
		[TemplateIgnore(true)]
		[Category("Image-Based Lighting Preset Add / Set")]
		public string HelpAlert
		{
			// The value is computed by PresetName and Set. TemplateIgnore keeps it out of template
			// data.
			get { return helpAlertInternal; }
		}

		// Help Description - Display Only
		[Browsable(true)]
		[TemplateIgnore(true)]
		[Category("Image-Based Lighting Preset Add / Set")]
		public string HelpDescription
		{
			get { return helpDescriptionInternal; }
		}

		[Browsable(true)]
		[Category("Image-Based Lighting Preset Add / Set")]
		[Ixtarex.Util.VerbAttribute(ShowInContext = true)]
		public void Set()
		{
			// Existing entries are BlurImageSet class instances, so the assignments below update
			// the stored entry in place.
			bool hasInDatabase = Database.ContainsKey(PresetName);

			// Get Data
			BlurImageSet imageSet = hasInDatabase ? Database[PresetName] : new BlurImageSet();
			// Copies the stored strings, which may already be in rewritten .dds form. Global,
			// dynamic and parallax settings are not captured.
			imageSet.TextureStringDiffuse = textureStringDiffuse;
			imageSet.TextureStringBlurLow = textureStringBlurLow;
			imageSet.TextureStringBlurMedium = textureStringBlurMedium;
			imageSet.TextureStringBlurHigh = textureStringBlurHigh;
			imageSet.TextureStringSharp = textureStringSharp;
			imageSet.AmbientLightColor = AmbientLightColor;
			imageSet.ImageBasedLightingMultiplier = ImageBasedLightingMultiplier;

			if (!hasInDatabase)
			{
				Database[PresetName] = imageSet;

				// Update SetHelper
				helpAlertInternal = "Preset Name Exists In Database";
				helpDescriptionInternal = "Click to Update Preset";
			}
			// The field is set directly, bypassing the CurrentSet setter, so the just-saved values
			// are not reapplied.
			m_sCurrentSet = PresetName;
		}

		// Preset NameMap
		[Browsable(false)]
		[TemplateIgnore(true)]
		public Dictionary<string, string> PresetNameMap
		{
			get
			{
				// A new key-to-key dictionary is built on every read, and it feeds the Choice list
				// for CurrentSet. A null Database yields an empty map.
				var Ret = new Dictionary<string, string>();
				if ( Database != null )
				{
					foreach (KeyValuePair<string, BlurImageSet> v in Database)
					{
						Ret.Add(v.Key, v.Key);
					}
				}
				return Ret;
			}
		}

		// Current Preset
		[Ixtarex.Util.Choice("PresetNameMap")]
		public string CurrentSet
		{
			get { return m_sCurrentSet; }
			set
			{
				if (m_sCurrentSet != value)
				{
					// The field is cleared first. An unknown or null name therefore leaves
					// CurrentSet null while the previously applied values stay in effect.
					m_sCurrentSet = null;
					if (value != null)
					{
						bool hasInDatabase = Database.ContainsKey(value);
						if (hasInDatabase)
						{
							m_sCurrentSet = value;

							// Each assignment below goes through its property setter. PresetName
							// refreshes the help text, textures load only if Created, and colours
							// and multipliers are pushed immediately.
							PresetName				= m_sCurrentSet;
							BlurImageSet imageSet 	= Database[PresetName];
							TextureDiffuse 			= imageSet.TextureStringDiffuse;
							TextureBlurLow 			= imageSet.TextureStringBlurLow;
							TextureBlurMedium 		= imageSet.TextureStringBlurMedium;
							TextureBlurHigh		 	= imageSet.TextureStringBlurHigh;
							TextureSharp 			= imageSet.TextureStringSharp;
							AmbientLightColor 		= imageSet.AmbientLightColor;
							ImageBasedLightingMultiplier = imageSet.ImageBasedLightingMultiplier;
						}
					}
				}
			}
		}
		private string m_sCurrentSet = null;

		// Item structure
		public class BlurImageSet
		{
			/// <summary>
			/// Public fields hold one preset's values. Set writes them, CurrentSet reads them, and
			/// they are stored in Database under the preset name.
			/// </summary>
			public string TextureStringDiffuse;
			public string TextureStringBlurLow;
			public string TextureStringBlurMedium;
			public string TextureStringBlurHigh;
			public string TextureStringSharp;
			public Color32 AmbientLightColor;
			public Vector4 ImageBasedLightingMultiplier;
		}

	}

}
