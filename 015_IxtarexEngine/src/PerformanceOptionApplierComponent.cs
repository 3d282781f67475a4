/*
 * Translates named performance options, each a string key with a loosely typed value, into
 * settings on engine subsystems, mostly static flags and sizes on rendering, animation, menu,
 * threading and physics types. ApplyPerformanceOption hands the key to group handlers in a fixed
 * order and stops at the first one that recognizes it. Each handler is a case-sensitive switch
 * that converts the value with Convert or Enum.Parse and returns true when it knows the key.
 * Numeric conversions mostly use the invariant culture, and list values are split on spaces.
 * Static helpers classify the device as phone or tablet and turn DPI or density values into screen
 * scales capped at 1.
 */
using System;
using System.Globalization;

namespace Ixtarex.Engine
{
    public partial class PerformanceOptionApplierComponent : Component, IPerformanceOptionApplier
    {
		bool IPerformanceOptionApplier.ApplyPerformanceOption(string setting, object value)
		{
			return ApplyPerformanceOption(setting, value);
		}


		/// <summary>
		/// Returns false when no group knows the key, which includes a null key because a null
		/// string matches no case. No key appears in two groups, so the order of the calls does not
		/// change which handler applies.
		/// </summary>
		public virtual bool ApplyPerformanceOption(string setting, object value) 
		{
			if (TryApplyGraphicsSettings(setting, value))
				return true;

			if (TryApplyAnimationSettings(setting, value))
				return true;

			if (TryApplyMenuSettings(setting, value))
				return true;

			if (TryApplyGeneralSettings(setting, value))
				return true;

			if (TryApplyCPUSettings(setting, value))
				return true;

			if (TryApplyAudioSettings(setting, value))
				return true;

			return false;
		}


		private bool TryApplyGraphicsSettings(string setting, object value)
		{
			switch (setting)
			{
				case "disableColorTablePostProcess":
					// The value is inverted here: true turns the global color table post process
					// off.
					ColorTablePostProcessComponent.GlobalEnabled = !Convert.ToBoolean(value);
					return true;

				case "renderTargetSizeScale":
					PostProcessManager.RenderTargetSizeScale = Convert.ToSingle(value, CultureInfo.InvariantCulture);
					return true;

				case "renderTargetCount":
					PostProcessManager.RenderTargetCount = Convert.ToInt32(value, CultureInfo.InvariantCulture);
					return true;

				case "dpiPhone":
					// The key counts as handled even on a tablet, where the phone DPI is ignored.
					// On a phone, a value of 320 against a NativeDensityDpi of 480 gives a scale
					// of about 0.667.
					if (IsPhone())
					{
						var scale = ConvertDpiToScale(Convert.ToInt32(value, CultureInfo.InvariantCulture));
						GameApplication.Instance.SetScreenScale(scale);
					}
					return true;

				case "dpiTablet":
					if (IsTablet())
					{
						var scale = ConvertDpiToScale(Convert.ToInt32(value, CultureInfo.InvariantCulture));
						GameApplication.Instance.SetScreenScale(scale);
					}
					return true;

				case "dynamicRenderTargetSizeScale":
					// False leaves the current scale untouched, so a scale set earlier by
					// renderTargetSizeScale survives. True overwrites it with the computed value.
					if (Convert.ToBoolean(value))
						PostProcessManager.RenderTargetSizeScale = CalculateDynamicRenderTargetScale();
					return true;

				case "renderTargetPixelFormat":
					try
					{ 
						// The parse ignores case. A null or unknown name throws, and the catch
						// breaks out of the switch to the final return false, so the option is
						// reported as unrecognized.
						PostProcessManager.RenderTargetPixelFormat = (PixelFormat)Enum.Parse(typeof(PixelFormat), value as string, true);
					}
					catch { break; }
					return true;

				case "renderTargetMSAA":
					var aa = AntialiasingSetting.None;
					// Only counts of 2, 4, 8 and 16 select multisampling. Any other count, for
					// example 0 or 3, leaves the setting at None.
					switch (Convert.ToInt32(value, CultureInfo.InvariantCulture))
					{
						case 2 : aa = AntialiasingSetting.Multisample2x; break;
						case 4 : aa = AntialiasingSetting.Multisample4x; break;
						case 8 : aa = AntialiasingSetting.Multisample8x; break;
						case 16: aa = AntialiasingSetting.Multisample16x; break;
					}
					PostProcessManager.RenderTargetAntialiasingSetting = aa;
					return true;

				case "enableShadowMap":
					ShadowMapComponent.EnableShadowMap = Convert.ToBoolean(value);
					return true;

				case "enableBlobShadows":
					BlobShadowManagerComponent.EnableBlobShadows = Convert.ToBoolean(value);
					return true;

				case "disableUseSampler2DShadow":
					// The value is inverted here: true stops the use of sampler2DShadow.
					ShadowMapComponent.UseSampler2DShadow = !Convert.ToBoolean(value);
					return true;

				case "skipMipmapLevelCount":
					TexturePolicySelector.SkipMipmapLevelCount = Convert.ToInt32(value, CultureInfo.InvariantCulture);
					return true;

				case "lowEndMaterial":
					// The false branch also removes LOW_END_1TEXTURE, which this branch never
					// adds, and switches outline rendering back to the stencil technique.
					if (Convert.ToBoolean(value))
					{
						ColladaFactory.AddShaderDefine("LOW_END");
						IBLManagerComponent.LowEndMode = true;
						LightmapComponent.LowEndMode = true;
						OutlineManagerComponent.RenderTech = OutlineManagerComponent.OutlineRenderTech.ViewDependent;
					}
					else
					{
						ColladaFactory.RemoveShaderDefine("LOW_END");
						ColladaFactory.RemoveShaderDefine("LOW_END_1TEXTURE");
						IBLManagerComponent.LowEndMode = false;
						LightmapComponent.LowEndMode = false;
						OutlineManagerComponent.RenderTech = OutlineManagerComponent.OutlineRenderTech.Stencil;
					}
					return true;

				case "lowEndSpecular":
					if (Convert.ToBoolean(value))
					{
						ColladaFactory.AddShaderDefine("LOW_END_SPECULAR");
					}
					else
					{
						ColladaFactory.RemoveShaderDefine("LOW_END_SPECULAR");
					}
					return true;

				case "addShaderDefine":
					// The value is a space-separated list of defines. A null value yields no
					// defines but the key still counts as handled.
					var shaderDefinesToAdd = ParseShaderDefines(value as string);
					for (int i = 0; i < shaderDefinesToAdd.Length; i++)
					{
						ColladaFactory.AddShaderDefine(shaderDefinesToAdd[i]);
					}
					return true;

				case "removeShaderDefine":
					var shaderDefinesToRemove = ParseShaderDefines(value as string);
					for (int i = 0; i < shaderDefinesToRemove.Length; i++)
					{
						ColladaFactory.RemoveShaderDefine(shaderDefinesToRemove[i]);
					}
					return true;

				case "enableBasicExposure":
					ToneMap.DefaultBasicExposure = Convert.ToBoolean(value);
					return true;

				case "basicExposureValue":
					ToneMap.DefaultBasicExposureValue = Convert.ToSingle(value, CultureInfo.InvariantCulture);
					return true;

				case "enableBloom":
					BloomComponent.Enable = Convert.ToBoolean(value);
					return true;

				case "enableStencil":
					RenderTarget.StencilEnabled = Convert.ToBoolean(value);
					return true;

				case "skipLodByPresetName":
					// The value is read as name/level pairs. For example, "chars 2 props x trees"
					// sets chars to 2, skips props because x is not an integer, and ignores the
					// unpaired trees.
					var lodPresetRules = SplitByWhiteSpace(value as string);
					for (int i = 0; i + 2 <= lodPresetRules.Length; i += 2)
					{
						string lodPresetName = lodPresetRules[i];
						int skipMipLevel = 0;
						if (Int32.TryParse(lodPresetRules[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out skipMipLevel))
							LODPresetComponent.SkipLodByPreset[lodPresetName] = skipMipLevel;
					}
					return true;

				case "enablePostProcessDepthUsage":
					PostProcessManager.EnableDepthTextureUsage = Convert.ToBoolean(value);
					return true;

				case "anisotropicFiltering":
					Texture.DefaultAnisotropy = (float)Convert.ToDouble(value, CultureInfo.InvariantCulture);
					return true;

				case "exposureSkipFrame":
					Exposure.SkipFrame = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
					return true;

				case "disableUseTextureArray":
					// A true value disables TEXTURE_2D_ARRAY. A false value leaves the feature as
					// it was and never re-enables it.
					if (Convert.ToBoolean(value, CultureInfo.InvariantCulture))
					{
						GraphicsSystem.DisableFeature(GraphicsSystem.VideoDriverFeature.TEXTURE_2D_ARRAY);
					}
					return true;
				case "ForceScreenRatio" :
					return true;
				case "disableDriverFeatures":
					var driverFeaturesToDisable = SplitByWhiteSpace(value as string);
					for (int i = 0; i < driverFeaturesToDisable.Length; i++)
					{
						string feature = driverFeaturesToDisable[i];
						try
						{
							// This Enum.Parse is case-sensitive. A name that fails to parse is
							// skipped on its own, so the remaining names still apply.
							GraphicsSystem.DisableFeature((GraphicsSystem.VideoDriverFeature)Enum.Parse(typeof(GraphicsSystem.VideoDriverFeature), feature));
						}
						catch {}

					}
					return true;

				case "enableIOSOpenGLMultithreadedDriver":
					GraphicsSystem.EnableIOSOpenGLMultithreadedDriver = Convert.ToBoolean(value);
					return true;

				case "opaqueRenderListSortingMethod":
					// This parse is case-sensitive and has no guard. An unknown or null name
					// throws out of ApplyPerformanceOption instead of returning false.
					GraphicsSystem.DefaultOpaqueSortingMethod = (OpaqueSortingMethod)Enum.Parse(typeof(OpaqueSortingMethod), value as string);
					return true;
			}

			return false;
		}


		private bool TryApplyAudioSettings(string setting, object value)
		{
			switch (setting)
			{
				case "audioDeviceLevel":
					return true;
			}

			return false;
		}


		private bool TryApplyAnimationSettings(string setting, object value)
		{
			switch (setting)
			{
				case "enableHardwareSkinning":
					MeshComponent.EnableHardwareSkinning = Convert.ToBoolean(value);
					return true;

				case "animationStreamingCacheSizeKb":
					this.World.GetApplicationSystem<GraphicsSystem>().AnimationStreamingCacheSizeKb = Convert.ToInt32(value, CultureInfo.InvariantCulture);
					return true;
				
				case "pruneSkeleton":
					return true;

			}

			return false;
		}


		private bool TryApplyMenuSettings(string setting, object value)
		{
			switch(setting)
			{
				case "lowResMenu":
					// MenuManager is resolved from the world on every access, so this needs the
					// application system to exist at the moment the option is applied.
					MenuManager.UseLowResMenu = Convert.ToBoolean(value);
					return true;

				case "GlyphTextureCacheSize":
					// One value sizes both the SWF glyph texture and the menu manager's glyph
					// texture, which keeps the two equal.
					int cacheSize = Convert.ToInt32(value, CultureInfo.InvariantCulture);
					SWFComponent.GlyphTextureSize = cacheSize;
					MenuManager.GlyphTextureSize = cacheSize;
					return true;

				case "BitmapTextureCacheSize":
					int bitmapSize = Convert.ToInt32(value, CultureInfo.InvariantCulture);
					SWFComponent.BitmapTextureSize = bitmapSize;
					return true;

				case "FontScale":
					float fontScale = (float)Convert.ToDouble(value, CultureInfo.InvariantCulture);
					SWFComponent.GlobalFontScale = fontScale;
					MenuManager.FontScale = fontScale;
					return true;

				case "InvertAlignmentRTL":
					MenuManager.InvertAlignmentRTL = Convert.ToBoolean(value);
					return true;
				
				case "GameswfPostProcessTextureLifespan":
					// ToUInt32 throws an OverflowException for negative values.
					FlashEngine.SetPostProcessTextureLifespan(Convert.ToUInt32(value, CultureInfo.InvariantCulture));
					return true;
			}

			return false;
		}


		private bool TryApplyGeneralSettings(string setting, object value)
		{
			switch(setting)
			{									//Layer names separated by spaces to be excluded
				case "excludedLoadingLayers":
					var layerNames = SplitByWhiteSpace(value as string);
					// Tokens are already non-empty, but a token made only of tabs or newlines is
					// dropped by this check. Trim strips such characters from around the kept
					// names.
					for (int i = 0; i < layerNames.Length; i++)
					{
						string layerName = layerNames[i];
						if (!string.IsNullOrWhiteSpace(layerName))
							World.GlobalExcludeLayers.Add(layerName.Trim());
					}	

					return true;

				case "multithreadedAnimations":
					if (Convert.ToBoolean(value))
					{
						// iOS starts from 3 threads and other platforms from one fewer than the
						// processor count. The result is capped at 3 and floored at 1: 8 cores
						// gives 7 and then 3, while 1 core gives 0 and then 1. A false value
						// changes nothing.
						int numThreadsToUse = (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS) ? 3 : Environment.ProcessorCount-1;
						numThreadsToUse = GameMath.Min(numThreadsToUse, 3);

						GameApplication.Instance.SetMinNumGlitchCPUThreads(GameMath.Max(1, numThreadsToUse));
					}					
					return true;

				case "multithreadedPhysics":
					BasePhysics.PhysicsMultithreaded = Convert.ToBoolean(value);
					return true;

				case "renderThreadMode" :
				
					try
					{ 
						// The parse ignores case. On failure the mode stays unchanged, and the key
						// is still reported as handled.
						GameApplication.Instance.RenderThreadMode = (RenderThreadMode)Enum.Parse(typeof(RenderThreadMode), value as string, true);
					}
					catch { }
					return true;

				case "AnimationCullerEnabled":
					AnimationCullerComponent.AnimationCullerEnabled = Convert.ToBoolean(value);
					return true;

				case "AnimationCullerLowEndDevice":
					AnimationCullerComponent.AnimationCullerLowEndDevice = Convert.ToBoolean(value);
					return true;
				case "CC_Tags" : 
					return true;
			}

			return false;
		}

  
		private bool TryApplyCPUSettings(string setting, object value)
		{
			switch(setting)
			{
			case "ThreadPoolSize":
				// Unlike the other handlers, this conversion passes no culture, so string values
				// are parsed with the current culture.
				GameApplication.ThreadPoolSize = Convert.ToInt32(value);
				return true;
			}

			return false;
		}

		private string[] SplitByWhiteSpace(string value)
		{
			// A null input gives an empty array, so callers' loops run zero times.
			if (value == null)
				return new string[0];

			// Only the space character separates entries; tabs stay inside tokens.
			// RemoveEmptyEntries drops the gaps left by repeated spaces.
			return value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private string[] ParseShaderDefines(string value)
		{
			return SplitByWhiteSpace(value);
		}


		protected virtual float CalculateDynamicRenderTargetScale()
		{
			float renderTargetScale = 1.0f;
			int width = PlatformInfo.ScreenPixelWidth;
			int height = PlatformInfo.ScreenPixelHeight;
			float physicalWidthInInches = PlatformInfo.ScreenInchWidth;
			float physicalHeightInInches = PlatformInfo.ScreenInchHeight;
			// This is DensityDpi minus 0.5, divided by the mean of the horizontal and vertical
			// pixels-per-inch. For a 2560x1440 screen measuring 5.6x3.15 inches with DensityDpi
			// 480, that is 959 / 914.3, about 1.049.
			renderTargetScale = (PlatformInfo.DensityDpi - 0.5f) * 2.0f / (width / physicalWidthInInches + height / physicalHeightInInches); 
			// Continuing that example, 2560 times 1.049 exceeds 1920, so the scale drops to
			// 1920/2560 = 0.75, which the next cap leaves as is.
			if (width * renderTargetScale > 1920.0f)
				renderTargetScale = 1920.0f / width; 
			if (renderTargetScale > 1.0f) 
				renderTargetScale = 1.0f; 
			return renderTargetScale;
		}

		public static bool IsTablet()
		{ 
			switch (PlatformInfo.CurrentPlatform)
			{
				// Android uses the screen diagonal: 5.6x3.15 inches gives about 6.42, which is a
				// phone, and 8x5 gives about 9.43, which is a tablet. Every other platform reports
				// false, so IsPhone is true there.
				case PlatformInfo.PlatformType.iOS:         return PlatformInfo.DeviceModel.StartsWith("iPad");
				case PlatformInfo.PlatformType.Android:     float width = PlatformInfo.ScreenInchWidth, height = PlatformInfo.ScreenInchHeight; return GameMath.Sqrt(width * width + height * height) > 6.5f;
				default:									return false;
			}
		}


		public static bool IsPhone()
		{
			return !IsTablet();
		}


		public static float ConvertDpiToScale(int dpi)
		{
			// Dividing by NativeDensityDpi and capping at 1 means a DPI at or above the native
			// value keeps full scale, while lower DPIs shrink the scale proportionally.
			return GameMath.Min((float)dpi / (float)PlatformInfo.NativeDensityDpi, 1f);
		}


		public static float ConvertDensityToScale(float density)
		{
			// Capping at 1 means a density at or above NativeScale keeps full scale.
			return GameMath.Min((float)density / PlatformInfo.NativeScale, 1f);
		}
	}
}
