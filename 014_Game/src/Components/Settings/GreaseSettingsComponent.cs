/*
 * Holds the player's saved preferences in a SavedData object. It is loaded from a JSON file in
 * save storage when the component is created and written back whole by SaveToFile. A missing or
 * unreadable file leaves the property defaults in place. On each activation, a saved 30 FPS
 * preference is pushed to the game definition's GameOptionComponent as the FPSLimit option. A
 * separate entry point maps a GPU tier name to render, shadow and font settings on AmazonAndroid
 * only.
 */
using Ixtarex.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Game.Components.Settings
{
    [KeepInHeadlessMode]
    [Component("Settings/")]
    public class GreaseSettingsComponent : AbstractSettingsComponent
    {
        // default 60
        private const float _fpsLimitDefault = 60f;
        // default limit 30
        private const float _fpsLimitUserSetting = 30f;

        public static float FpsLimitDefault
        {
            get => _fpsLimitDefault;
        }

        /// <summary>
        /// This value is passed as the FPSLimit option when SavedData.FPSLimit is true.
        /// </summary>
        public static float FpsLimitUserSetting
        {
            get => _fpsLimitUserSetting;
        }

        public SavedData SavedSettings
        {
            get;
            private set;
        } = new SavedData();

        /// <summary>
        /// LoadSaveFile and SaveToFile read this at call time, so changing it after creation only
        /// affects later loads and saves.
        /// </summary>
        public string SettingsFilename
        {
            get;
            set;
        } = "game_settings.json";

        protected override void OnCreate()
        {
            base.OnCreate();

            LoadSaveFile();
        }

        /// <summary>
        /// Serialized by its public property names. Properties absent from the JSON keep these
        /// initial values, because Json.NET sets only the properties it finds.
        /// </summary>
        public class SavedData
        {
            public bool IsTOSAccepted { get; set; } = false;
            public bool IsSFXEnabled { get; set; } = true;
            public bool IsMusicEnabled { get; set; } = true;
            public bool IsTriggerAutoLogin { get; set; } = false;
            public bool EnableNotification { get; set; } = true;

            public bool IsImperialSystem { get; set; } = true;

            public bool IsPedalRight { get; set; } = true;
            public bool EnableFXAA { get; set; } = false;
            public bool FullScreen { get; set; } = true;
            public string GPUSetting { get; set; } = "";
            public float RenderTargetSizeScale { get; set; } = 1f;

            public bool FPSLimit { get; set; } = false; //Set to true for 30fps, otherwise 60 FPS. 
            public bool DailyQuestShow { get; set; } = true;
            public int UserAge { get; set; } = 0;
            public string Gender { get; set; } = "";

            public string FirstLaunchCountryCode { get; set; } = "";

            public bool UseMouseKeyboardControl { get; set; } = false;
        }

        /// <summary>
        /// Does nothing until World is set. A false FPSLimit applies nothing, so the limit already
        /// in place stays. The option name has no override suffix, so GameOptionComponent always
        /// writes it.
        /// </summary>
        public void ApplyUserSettings()
        {
            if (World != null)
            {
                if(SavedSettings != null) 
                {
                    if (SavedSettings.FPSLimit)
                    {
                        GameOptionComponent gameOption = GameApplication.Instance.GameDefinition.GetComponent<GameOptionComponent>();
                        gameOption?.ApplyPerformanceOption("FPSLimit", FpsLimitUserSetting);
                    }
                }
            }
        }

        /// <summary>
        /// Other platforms, and tier names other than these three, do nothing. GPU_MEDIUM only sets
        /// the render target scale, so shadows, target count and font scale keep whatever a
        /// previous call or their defaults set.
        /// </summary>
        public void LoadGPUOverrideSettingUser(string GPUSettingUser)
        {
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.AmazonAndroid)
            {
                switch (GPUSettingUser)
                {
                    case "GPU_LOW":
                        PostProcessManager.RenderTargetSizeScale = 0.5f;
                        ShadowMapComponent.UseSampler2DShadow = true;
                        BlobShadowManagerComponent.EnableBlobShadows = false;// Disable Blob shadow
                        ShadowMapComponent.EnableShadowMap = false;// Disable Shadow
                        PostProcessManager.RenderTargetCount = 1;
                        MenuManager menu1 = GameApplication.Instance.GetSystem<MenuManager>();
                        menu1.FontScale = 0.7f;// Change font scale
                        break;

                    case "GPU_MEDIUM":
                        PostProcessManager.RenderTargetSizeScale = 1f;
                        break;

                    case "GPU_HIGH":
                        PostProcessManager.RenderTargetSizeScale = 1.5f;// Higher resolution
                        ShadowMapComponent.UseSampler2DShadow = false;
                        BlobShadowManagerComponent.EnableBlobShadows = true;
                        ShadowMapComponent.EnableShadowMap = true;
                        PostProcessManager.RenderTargetCount = 2;
                        MenuManager menu2 = GameApplication.Instance.GetSystem<MenuManager>();
                        menu2.FontScale = 1.0f;
                        break;
                }
            }
        }

        /// <summary>
        /// A missing file keeps the current SavedSettings.
        /// </summary>
        public void LoadSaveFile()
        {
            if (SaveStream.Exists(SettingsFilename))
            {
                string readString = SaveStream.ReadAllText(SettingsFilename);
                try
                {
                    // Corrupt JSON, or JSON that deserializes to null, leaves the defaults in place.
                    SavedSettings = JsonConvert.DeserializeObject<SavedData>(readString) ?? SavedSettings;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Overwrites the file with every SavedData property as one JSON object. The inner using
        /// ends first, so the JSON writer is flushed before the save stream closes.
        /// </summary>
        public void SaveToFile()
        {
            using (SaveStream saveStream = SaveStream.OpenWrite(SettingsFilename))
            {
                using (JsonTextWriter jsonWriter = new JsonTextWriter(new StreamWriter(saveStream)))
                {
                    JObject data = (JObject)JToken.FromObject(SavedSettings);
                    data.WriteTo(jsonWriter);
                }
            }
        }

        /// <summary>
        /// Reapplies the FPS preference on every activation. LoadSaveFile runs only in OnCreate, so
        /// later edits to the file are seen only after another LoadSaveFile call.
        /// </summary>
        public override void OnActivate()
        {
            ApplyUserSettings();
        }
    }
}
