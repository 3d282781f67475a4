/*
 * Receives named performance options as setting/value pairs and routes each one to a handler group
 * that updates static game-wide values such as menu size, camera feel, frame limit, shader
 * defines, display density and sprite mip bias. Settings that no group claims go on to the base
 * applier. Before routing, a setting name that ends in '=', '-' or '+' and contains '@' is cut to
 * its base name. Its value is then checked against the last accepted value in SettingToValueMap,
 * so repeated entries can replace, keep the lowest or keep the highest. Some debug options persist
 * as marker files in the save directory, and the density getters check those markers on every
 * read. All state is static, so every instance shares it.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Game.Components.Settings
{
    [KeepInHeadlessMode]
    [Component("Settings/GameOption")]
    public class GameOptionComponent : PerformanceOptionApplierComponent
    {
        /// <summary>
        /// Order matters: GetValueOverride treats any value greater than Initialize as a suffixed
        /// override, so Initialize must stay first.
        /// </summary>
        public enum ValueOverride_e
        {
            Initialize,
            Replace,
            Min,
            Max
        }

        /// <summary>
        /// tx file name for Tycoon Vfx.
        /// file name is set in "Settings/GameOption"(engine.gop.template)
        /// </summary>
        public static string VfxManager_Tycoon_TX = "tycoon.tx";
        /// <summary>
        /// tx file name for Racing Vfx.
        /// file name is set in "Settings/GameOption"(engine.gop.template)
        /// </summary>
        public static string VfxManager_Racing_TX = "racing.tx";


        /// <summary>
        /// Holds the last accepted value for each base name of a suffixed setting; unsuffixed
        /// settings never enter it. It is shared by every instance, so later suffixed entries for a
        /// name are compared against whatever any instance accepted first.
        /// </summary>
        public static Dictionary<string, object> SettingToValueMap
        {
            get;
            private set;
        } = new Dictionary<string, object>();

        public static int MaxMenuWidth { get; private set; } = 1920;

        public static int MaxMenuHeight { get; private set; } = 920;

        public static float OrbitCameraFriction { get; private set; } = 0.75f;

        public static float OrbitCameraSmoothing { get; private set; } = 0.9f;

        public static float MouseWheelFudgeFactor { get; private set; } = 0.1f;

        public static float FPSLimit { get; private set; } = 60f;

        public static int MaxTrafficCars { get; private set; } = 0;

        /// <summary>
        /// Read once at type initialization; densityPhone and densityTablet compare its Y with the
        /// current PlatformInfo pixel height to detect a reduced height.
        /// </summary>
        public static Vector2 ScreenInch { get; } = new Vector2(PlatformInfo.ScreenInchWidth, PlatformInfo.ScreenInchHeight);

        public static Vector2 ScreenPixelOriginal { get; } = new Vector2(PlatformInfo.ScreenPixelWidth, PlatformInfo.ScreenPixelHeight);

        public static int DensityDpiOriginal { get; private set; } = PlatformInfo.DensityDpi;

        /// <summary>
        /// The full resolution marker wins over the half one; with neither, the target set by the
        /// dpi or density options is used. Example: an original of 480 with the half marker gives
        /// 240, and 441 gives 220 after truncation.
        /// </summary>
        public static int DensityDpiOverride
        {
            get
            {
                if (GameOption_Full_Resolution)
                {
                    return DensityDpiOriginal;
                }
                else if (GameOption_Half_Resolution)
                {
                    return (int)(DensityDpiOriginal * 0.5f);
                }

                return DensityDpiTarget;
            }
        }

        /// <summary>
        /// Starts at the platform value and never exceeds it, because the option handlers clamp it
        /// with Math.Min against DensityDpiOriginal.
        /// </summary>
        public static int DensityDpiTarget { get; private set; } = PlatformInfo.DensityDpi;

        public static float DensityOriginal { get; private set; } = PlatformInfo.Density;

        /// <summary>
        /// Same precedence as DensityDpiOverride but not truncated: an original of 3.0 with the
        /// half marker gives 1.5.
        /// </summary>
        public static float DensityOverride
        {
            get
            {
                if (GameOption_Full_Resolution)
                {
                    return DensityOriginal;
                }
                else if (GameOption_Half_Resolution)
                {
                    return DensityOriginal * 0.5f;
                }

                return DensityTarget;
            }
        }

        public static float DensityTarget { get; private set; } = PlatformInfo.Density;

        public static float ScreenScaleOriginal { get; private set; } = PlatformInfo.ScreenScale;

        /// <summary>
        /// Gates the SpriteMipMapBias setter and the MipMapBias material updates in
        /// EnableSpriteMipMapBias; the option handlers write the backing field directly and are not
        /// gated.
        /// </summary>
        public static bool EnableParammeterTweak = false;

        /// <summary>
        /// This flag, EnableSpriteMipMapBias or the Win32 platform makes the density handlers add
        /// the USE_MIP_MAP_BIAS shader define.
        /// </summary>
        public static bool ForceEnableSpriteMipMapBias = false;

        /// <summary>
        /// Becomes true when a setting named PerformanceOptionRead arrives, whatever its value.
        /// </summary>
        public static bool PerformanceOptionRead { get; private set; } = false;

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Splits a raw setting name into its base name and decides whether its value should be
        /// applied. A last character of '=', '-' or '+' selects Replace, Min or Max, but only when
        /// the name also contains '@'; the base name is the text before the first '@'. Example:
        /// 'FPSLimit@a-' yields s = 'FPSLimit' in Min mode.
        /// </summary>
        protected void GetValueOverride(string setting, object value, out ValueOverride_e vo, out string s, out bool write)
        {
            char c = setting[setting.Length - 1];
            int index = -1;
            switch (c)
            {
                case '=':
                    vo = ValueOverride_e.Replace;
                    break;
                case '-':
                    vo = ValueOverride_e.Min;
                    break;
                case '+':
                    vo = ValueOverride_e.Max;
                    break;
                default:
                    vo = ValueOverride_e.Initialize;
                    break;
            }
            // An unsuffixed name skips the '@' search and leaves index at -1.
            if (vo > ValueOverride_e.Initialize)
            {
                index = setting.IndexOf('@');
            }
            if (index > -1)
            {
                s = setting.Split(new char[]{'@'})[0];
                // The first suffixed entry for a base name skips this block, so it is stored and
                // written whatever its mode; only later entries are filtered.
                if (SettingToValueMap.ContainsKey(s))
                {
                    Type t = value.GetType();
                    // A value whose runtime type differs from the stored one is dropped, for
                    // example a float arriving after a stored int.
                    if (t != SettingToValueMap[s].GetType())
                    {
                        write = false;
                        return;
                    }
                    if (MoreReflection.IsNumeric(t) || t == typeof(bool))
                    {
                        // For Min, a later 20 beats a stored 30 and is written; an equal value is
                        // not written again. Replace-mode ('=') always passes this test and the
                        // later value is stored and written.
                        int cmpResult = Comparer.DefaultInvariant.Compare(value, SettingToValueMap[s]);
                        // For bool, false sorts below true, so Min keeps false once it has been
                        // seen and Max keeps true.
                        if (cmpResult < 0 && vo == ValueOverride_e.Min
                         || cmpResult> 0 && vo == ValueOverride_e.Max
                         || vo == ValueOverride_e.Replace)
                        {
                            write = true;
                            SettingToValueMap[s] = value;
                            return;
                        }
                        write = false;
                        return;
                    }
                    // A stored value that is neither numeric nor bool, such as a string, is never
                    // replaced after the first entry, even in Replace mode.
                    write = false;
                    return;
                }
                SettingToValueMap[s] = value;
                write = true;
                return;
            }
            // Either there is no mode suffix, or there is a suffix without '@'. The full name,
            // suffix included, is used as it is and is always written.
            s = setting;
            write = true;
        }

        /// <summary>
        /// Returns true without applying anything when the override filter rejects the value.
        /// Handlers run in the order UI, input, FPS, GPU workaround, visual, and the first one that
        /// returns true ends the chain. When a handler claims the setting, the method falls through
        /// to return false, so only settings that reach the base applier return its result. A
        /// conversion exception in any handler is swallowed and also yields false; static values
        /// already changed stay changed.
        /// </summary>
        public override bool ApplyPerformanceOption(string setting, object value)
        {
            // The setting variable is overwritten with the base name, so handlers match 'FPSLimit'
            // rather than the suffixed form.
            GetValueOverride(setting, value, out ValueOverride_e vo, out setting, out bool write);
            if(!write)
                return true;

            try
            {
                if (!TryApplyUiSettings(setting, value)
                && !TryApplyInputSettings(setting, value)
                && !TryApplyFPSSettings(setting, value)
                && !TryApplyGpuBugsSettings(setting, value)
                && !TryApplyVisualSettings(setting, value)
                )
                {
                    return base.ApplyPerformanceOption(setting, value);
                }
            }
            catch { }
            return false;
        }

        private bool TryApplyVisualSettings(string setting, object value)
        {
            switch (setting)
            {
                // With the full mipmap marker, the level count is forced to 0 and the setting is
                // claimed, so the base applier never sees it. Otherwise the handler returns false
                // and the value also reaches the base applier. A positive count writes -1 to the
                // bias field directly, bypassing the SpriteMipMapBias setter, so the MipMapBias
                // material parameter is not updated here.
                case "skipMipmapLevelCount":
                    int mipCount = GameOption_Full_Mipmap ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    if (mipCount > 0)
                    {
                        spriteMipMapBias = -1.0f;
                    }

                    if (GameOption_Full_Mipmap)
                    {
                        return true;
                    }

                    return false;

                // There is no range check; the converted count is stored as given.
                case "MaxTrafficCars":
                    int trafficCars = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    MaxTrafficCars = trafficCars;
                    break;

                // Both render target keys are converted and claimed but change no state. Claiming
                // them keeps them from the base applier, and an unconvertible value still throws,
                // which makes the caller return false.
                case "renderTargetSizeAllowSuperSampling":
                    bool allowSuperSampling = Convert.ToBoolean(value);
                    break;

                case "renderTargetSizeOverrideHeight":
                    int userMaxPixelSize = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;

                case "densityPhone":

                    // Can only lower density: the value is clamped to the original, and dpi scales
                    // in proportion. Example: an original density of 3.0 and 480 dpi with a value
                    // of 2.0 give a target of 2.0 and a dpi of (int)(480 * 2.0 / 3.0) = 320. The
                    // screen scale then comes from DensityOverride, so a full or half resolution
                    // marker takes precedence over the value.
                    if (PerformanceOptionApplierComponent.IsPhone() && DensityOriginal > 1.0f)
                    {
                        DensityTarget = Math.Min(Convert.ToSingle(value, CultureInfo.InvariantCulture), DensityOriginal);
                        DensityDpiTarget = (int)(DensityDpiOriginal * DensityTarget / DensityOriginal);
                        float screenScale = ConvertDensityToScale(DensityOverride);
                        GameApplication.Instance.SetScreenScale(screenScale);
                    }

                    // Runs on every phone, even when the density guard above failed. A current
                    // pixel height below the height read at startup, or skipped mip levels, gives
                    // a bias of -1; otherwise the bias is -0.5.
                    if (PerformanceOptionApplierComponent.IsPhone())
                    {
                        ForceEnableSpriteMipMapBias = true;
                        if (ScreenPixelOriginal.Y / PlatformInfo.ScreenPixelHeight > 1.0f || TexturePolicySelector.SkipMipmapLevelCount > 0)
                        {
                            spriteMipMapBias = -1.0f;
                        }
                        else
                        {
                            spriteMipMapBias = -0.5f;
                        }
                    }

                    // Win32 adds the define regardless of the bias flags.
                    if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32
                     || EnableSpriteMipMapBias || ForceEnableSpriteMipMapBias)
                    {
                        ColladaFactory.AddShaderDefine("USE_MIP_MAP_BIAS");
                    }
                    break;

                case "densityTablet":
                    // Unlike densityPhone, all mip bias handling sits inside the tablet guard and
                    // only reacts to a reduced pixel height; there is no -0.5 case.
                    if (PerformanceOptionApplierComponent.IsTablet() && DensityOriginal > 1.0f)
                    {
                        DensityTarget = Math.Min(Convert.ToSingle(value, CultureInfo.InvariantCulture), DensityOriginal);
                        DensityDpiTarget = (int)((float)DensityDpiOriginal * DensityTarget / DensityOriginal);
                        float screenScale = ConvertDensityToScale(DensityOverride);
                        GameApplication.Instance.SetScreenScale(screenScale);

                        if (ScreenPixelOriginal.Y / PlatformInfo.ScreenPixelHeight > 1.0f)
                        {
                            ForceEnableSpriteMipMapBias = true;
                            spriteMipMapBias = -1.0f;
                        }

                        if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32
                         || EnableSpriteMipMapBias || ForceEnableSpriteMipMapBias)
                        {
                            ColladaFactory.AddShaderDefine("USE_MIP_MAP_BIAS");
                        }
                    }
                    break;

                case "dpiPhone":
                    // Works in reverse from densityPhone: dpi is clamped and density is derived
                    // from it. Example: a density of 3.0, 480 dpi and a value of 320 give a target
                    // of 320 and a density of 3.0 * 320 / 480 = 2.0. The DensityDpiOriginal > 0
                    // guard keeps that division from dividing by zero. Only EnableSpriteMipMapBias
                    // adds the shader define here, not Win32 or the force flag.
                    if (PerformanceOptionApplierComponent.IsPhone() && DensityOriginal > 1.0 && DensityDpiOriginal > 0)
                    {
                        DensityDpiTarget = Math.Min(Convert.ToInt32(value, CultureInfo.InvariantCulture), DensityDpiOriginal);
                        DensityTarget = (float)(DensityOriginal * DensityDpiTarget) / DensityDpiOriginal;
                        float screenScale = ConvertDpiToScale(DensityDpiOverride);
                        GameApplication.Instance.SetScreenScale(screenScale);

                        if (EnableSpriteMipMapBias)
                        {
                            ColladaFactory.AddShaderDefine("USE_MIP_MAP_BIAS");
                        }
                    }
                    break;

                case "dpiTablet":
                    // Same calculation as dpiPhone, limited to tablets.
                    if (PerformanceOptionApplierComponent.IsTablet() && DensityOriginal > 1.0 && DensityDpiOriginal > 0)
                    {
                        DensityDpiTarget = Math.Min(Convert.ToInt32(value, CultureInfo.InvariantCulture), DensityDpiOriginal);
                        DensityTarget = (float)(DensityOriginal * DensityDpiTarget) / DensityDpiOriginal;
                        float screenScale = ConvertDpiToScale(DensityDpiOverride);
                        GameApplication.Instance.SetScreenScale(screenScale);

                        if (EnableSpriteMipMapBias)
                        {
                            ColladaFactory.AddShaderDefine("USE_MIP_MAP_BIAS");
                        }
                    }
                    break;

                case "AnimationHierachicalCullerEnabled":
                    // Can only switch the culler on; a false value or editor mode leaves the
                    // current state.
                    if (Convert.ToBoolean(value) && !MainLoop.IsEditor)
                    {
                        AnimationHierarchicalCullerComponent.AnimationHierarchicalCullerEnabled = true;
                    }
                    break;


                // An empty value keeps the current file name; Convert.ToString of a null object
                // returns an empty string, so null also keeps it.
                case "VfxManager_Tycoon_TX":
                    string vxm_TycoonTX = Convert.ToString(value, CultureInfo.InvariantCulture);
                    if(vxm_TycoonTX != null && vxm_TycoonTX.Length > 0)
                    {
                        VfxManager_Tycoon_TX = Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "VfxManager_Racing_TX":
                    string vxm_RacingTX = Convert.ToString(value, CultureInfo.InvariantCulture);
                    if (vxm_RacingTX != null && vxm_RacingTX.Length > 0)
                    {
                        VfxManager_Racing_TX = Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// There is no bounds check; the values replace the menu limits as given.
        /// </summary>
        private bool TryApplyUiSettings(string setting, object value)
        {
            switch (setting)
            {
                case "maxMenuWidth":
                    MaxMenuWidth = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;

                case "maxMenuHeight":
                    MaxMenuHeight = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;

                default:
                    return false;
            }

            return true;
        }

        private bool TryApplyInputSettings(string setting, object value)
        {
            switch (setting)
            {
                case "PerformanceOptionRead":
                    PerformanceOptionRead = true;
                    break;

                case "orbitCameraFriction":
                    OrbitCameraFriction = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    break;

                case "orbitCameraSmoothing":
                    OrbitCameraSmoothing = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    break;

                case "mouseWheelFudgeFactor":
                    MouseWheelFudgeFactor = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    break;

                default:
                    return false;
            }

            return true;
        }

        private bool TryApplyFPSSettings(string setting, object value)
        {
            switch (setting)
            {
                // The limit is kept in FPSLimit and also copied to FramerateLimit on the current
                // game definition's GameDefinitionComponent.
                case "FPSLimit":
                    FPSLimit = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>().FramerateLimit = FPSLimit;
                    break;
                
                default:
                    return false;
            }

            return true;
        }

        private bool TryApplyGpuBugsSettings(string setting, object value)
        {
            switch (setting)
            {
                // These two keys are claimed with no action, which keeps them away from the base
                // applier.
                case "textureGradFlicker":
                    break;

                case "varyingAccessedInFunction":
                    break;


                case "addShaderDefinePerDevice":
                { 
                    // A value that is not a string becomes null and adds no defines. Example: 'A
                    // B' adds A, then B.
                    string[] shaderDefines = ParseShaderDefines(value as string);
                    foreach (string shaderDefine in shaderDefines)
                    {
                        ColladaFactory.AddShaderDefine(shaderDefine);
                    }
                }
                break;

                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Splits on the space character only, so tabs or newlines stay inside entries; runs of
        /// spaces yield no empty entries.
        /// </summary>
        private string[] SplitByWhiteSpace(string value)
        {
            return value != null ? value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
        }
        private string[] ParseShaderDefines(string value)
        {
            return SplitByWhiteSpace(value);
        }


        /// <summary>
        /// Keeps a marker file in the save directory whose presence is the option. A non-null scale
        /// creates the file if it is missing and writes the scale as text; an existing file is left
        /// as it is. A null scale deletes an existing file. The getters never read the content.
        /// Returns whether a scale was given, not whether the file changed.
        /// </summary>
        private static bool GameOptionOverrideSettings(string filename, float? scale)
        {
            string path = System.IO.Path.Combine(TalrolinStream.SavePath, filename);
            // Existence is checked through SaveStream with the bare name, while deletion uses the
            // name combined with TalrolinStream.SavePath, so both must refer to the same file.
            bool exists = SaveStream.Exists(filename);
            if (!exists)
            {
                if (scale != null)
                {
                    using (SaveStream saveStream = SaveStream.OpenWrite(filename))
                    {
                        saveStream.Write(scale.Value.ToString());
                    }
                }
            }
            else if (scale == null)
            {
                File.Delete(path);
            }
            return scale != null;
        }

        /// <summary>
        /// The getter checks the marker file on every read, so DensityOverride and
        /// DensityDpiOverride touch the file system each time. Setting true also removes the full
        /// resolution marker, which keeps the two exclusive; setting false removes only this
        /// marker.
        /// </summary>
        [Debug("GameOption")]
        public static bool GameOption_Half_Resolution
        {
            get
            {
                string path = System.IO.Path.Combine(TalrolinStream.SavePath, GAMEOPTION_SAVE_FILE_HALF_RESOLUTION);
                return File.Exists(path);
            }

            set
            {
                GameOptionOverrideSettings(GAMEOPTION_SAVE_FILE_HALF_RESOLUTION, value ? new float?(0.5f) : null);
                if (value)
                {
                    if (GameOption_Full_Resolution)
                    {
                        GameOptionOverrideSettings(GAMEOPTION_SAVE_FILE_FULL_RESOLUTION, null);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of GameOption_Half_Resolution: setting true removes the half marker. If both
        /// markers exist anyway, this one wins in the density getters.
        /// </summary>
        [Debug("GameOption")]
        public static bool GameOption_Full_Resolution
        {
            get
            {
                string path = System.IO.Path.Combine(TalrolinStream.SavePath, GAMEOPTION_SAVE_FILE_FULL_RESOLUTION);
                return File.Exists(path);
            }

            set
            {
                GameOptionOverrideSettings(GAMEOPTION_SAVE_FILE_FULL_RESOLUTION, value ? new float?(1f) : null);
                if (value)
                {
                    if (GameOption_Half_Resolution)
                    {
                        GameOptionOverrideSettings(GAMEOPTION_SAVE_FILE_HALF_RESOLUTION, null);
                    }
                }
            }
        }

        /// <summary>
        /// While the marker exists, skipMipmapLevelCount is forced to zero and claimed.
        /// </summary>
        [Debug("GameOption")]
        public static bool GameOption_Full_Mipmap
        {
            get
            {
                string path = System.IO.Path.Combine(TalrolinStream.SavePath, GAMEOPTION_SAVE_FILE_FULL_MIPMAP);
                return File.Exists(path);
            }
            set
            {
                GameOptionOverrideSettings(GAMEOPTION_SAVE_FILE_FULL_MIPMAP, value ? new float?(1f) : null);
            }
        }

        /// <summary>
        /// The previous state is read from the marker before it changes. With EnableParammeterTweak
        /// off, only the marker changes. With it on, a true value pushes the current bias to the
        /// MipMapBias material parameter, and an option that was already on gets the parameter set
        /// to 0.
        /// </summary>
        [Debug("GameOption")]
        public static bool EnableSpriteMipMapBias
        {
            get
            {
                string path = System.IO.Path.Combine(TalrolinStream.SavePath, GAMEOPTION_SAVE_FILE_TEST_MIPMAP_BIAS);
                return File.Exists(path);
            }
            set
            {
                bool enabled = EnableSpriteMipMapBias;
                GameOptionOverrideSettings(GAMEOPTION_SAVE_FILE_TEST_MIPMAP_BIAS, value ? new float?(1f) : null);
                if (EnableParammeterTweak)
                {
                    IMaterialParameter globalParameter = Material.GetGlobalParameter("MipMapBias");
                    if (value)
                    {
                        globalParameter.SetValue(SpriteMipMapBias);
                    }

                    if (enabled)
                    {
                        globalParameter.SetValue(0f);
                    }
                }
            }
        }

        /// <summary>
        /// Writes are ignored unless EnableParammeterTweak is true, and the material parameter
        /// follows them only while EnableSpriteMipMapBias is on. The density and mip handlers
        /// assign the backing field directly and skip both checks.
        /// </summary>
        [Debug("GameOption")]
        [DebugRange(-2f, 2f, 0f, 0.25f)]
        public static float SpriteMipMapBias
        {
            get => spriteMipMapBias;
            set
            {
                if (EnableParammeterTweak)
                {
                    spriteMipMapBias = value;
                    if (EnableSpriteMipMapBias)
                    {
                        IMaterialParameter globalParameter = Material.GetGlobalParameter("MipMapBias");
                        globalParameter.SetValue(value);
                    }
                }
            }
        }


        /// <summary>
        /// Marker file names in the save directory; only their existence is checked.
        /// </summary>
        private const string GAMEOPTION_SAVE_FILE_HALF_RESOLUTION = "gameoption_save_half_resolution.txt";

        private const string GAMEOPTION_SAVE_FILE_FULL_RESOLUTION = "gameoption_save_full_resolution.txt";

        private const string GAMEOPTION_SAVE_FILE_FULL_MIPMAP = "gameoption_save_full_mipmap.txt";

        private const string GAMEOPTION_SAVE_FILE_TEST_MIPMAP_BIAS = "gameoption_save_test_mipmap_bias.txt";

        /// <summary>
        /// Backing value for SpriteMipMapBias; it stays 0 until a handler, or a setter write that
        /// EnableParammeterTweak allows, changes it.
        /// </summary>
        private static float spriteMipMapBias = 0.0f;
    }
}
