/*
 * Starts and tracks the native atlas bridge through static flags and callbacks that native code
 * calls back into. Init registers the callbacks, sets the save and fake billing paths, then starts
 * the bridge. OnAtlasInitialize marks the bridge ready and sets popup layouts, and OnDestroyed
 * clears the flags so Init can run again. When the user profile comes up, a stored birthdate or a
 * host-supplied age feeds a compliancy restrictions request, whose answer decides whether push
 * notifications are registered. Gaia callbacks compare atlas's datacenter with the game's
 * OnlinePlatformComponent and raise OnDataCenterDesyncDetected when they differ or change.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Linq;
using System.Globalization;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Atlas;
using EngineOnline.Engine;


namespace EngineOnline {
/// <summary>
/// Every field, event and method here is static, so the flags below are one process-wide state
/// shared by native callbacks and game code.
/// </summary>
public  class EngineOnlineDll{
        /// <summary>
        /// Set by OnAtlasInitialize and cleared by OnDestroyed; together with AtlasInitializing it
        /// stops Init from starting the bridge a second time.
        /// </summary>
        public static bool AtlasInitialized = false;
        /// <summary>
        /// Set by OnGaiaInit only when the datacenters agree and Gaia answers Response_Ok;
        /// OnDestroyed resets it.
        /// </summary>
        public static bool GaiaIsInitialized = false;
        /// <summary>
        /// Set by OnGaiaInit when the datacenters agree and Gaia answers
        /// ResponseCode_UpgradeRequired; OnDestroyed resets it.
        /// </summary>
        public static bool GaiaUpgradeRequired = false;
        /// <summary>
        /// True from the moment Init starts the bridge until OnAtlasInitialize or OnDestroyed
        /// clears it.
        /// </summary>
        public static bool AtlasInitializing = false;

        /// <summary>
        /// Set when the profile init callback fires, whatever its response code; OnDestroyed leaves
        /// it unchanged.
        /// </summary>
        public static bool UserProFileInitialized = false;

        /// <summary>
        /// Raised by OnGaiaInit with a readable restart message when the two datacenters disagree
        /// or Gaia reports a change.
        /// </summary>
        public static event EventHandler<string> OnDataCenterDesyncDetected;

        public static event EventHandler UserProFileInitializedEvent;

        public delegate string GetFirstLaunchCountryCodeDelegate();
        /// <summary>
        /// Host-supplied hook; when it is null, callers pass a null country code on to
        /// RequestRestrictions.
        /// </summary>
        public static GetFirstLaunchCountryCodeDelegate GetFirstLaunchCountryCode;

        public delegate int GetUserAgeDelegate();
        /// <summary>
        /// Fallback age used only when the profile has no birthdate; a null delegate counts as age
        /// 0, which skips the request there.
        /// </summary>
        public static GetUserAgeDelegate GetUserAge;

        /// <summary>
        /// Set once the profile callback has sent a restrictions request; from then on
        /// InitializeOnlineLibs does nothing.
        /// </summary>
        public static bool PrivacyPolicyRequested = false;

        /// <summary>
        /// AtlasLog only touches the incoming message while this is true.
        /// </summary>
        [Debug("Debug" )]
        public static bool ShowAtlasLog { get; set; } = true;

        /// <summary>
        /// Raised by OnSNSLoginChanged only on a successful connection, carrying the network that
        /// logged in; the sender is null.
        /// </summary>
        public static event EventHandler<atlas.SNS> OnSNSAutoLogin;

        /// <summary>
        /// Does nothing while the bridge is up or still starting. Callbacks are registered before
        /// Initialize so they are in place when atlas starts firing them.
        /// </summary>
        public static void Init()
        {
            if (!AtlasInitialized && !AtlasInitializing)
            {
                ISystem atlasSys = GameApplication.Instance.GetSystem<AtlasSystem>();
                atlasSys.OnUpdate(0);
                RegisterAtlasCallbacks();
                atlas.IAPManager.SetIAPFakeDataPath(GameApplication.Instance.DataPath + "/Config/crm/iap/FakeIOSBillingData_CRM.json");
                atlas.Bridge.SetApplicationSavePath(TalrolinStream.SavePath + "/Atlas");
                // The Atlas folder is created after its path is handed to the bridge and before
                // Initialize runs.
                System.IO.Directory.CreateDirectory(TalrolinStream.SavePath + "/Atlas");
                atlas.Bridge.Initialize( OnAtlasInitialize);
                AtlasInitializing = true;
            }
        }
        public static void OnCreate()
        {
            Init();
        }
        public static void OnStop()
        {
        }

        /// <summary>
        /// The custom logger is installed only on development builds or on Android; every other
        /// callback is registered on each call.
        /// </summary>
        public static void RegisterAtlasCallbacks()
        {
            atlas.Bridge.EnableFileLogger();
            // OnDestroyed removes this subscription itself, so each Init cycle adds a single one.
            atlas.Bridge.Atlas_DestroyedCallback += new Action(OnDestroyed);
            bool shouldUseCustomLogger = PlatformInfo.IsDevelopment() || GameApplication.Instance.PlatformId == PlatformId.Android;
            if (shouldUseCustomLogger)
            {
                atlas.Bridge.EnableCustomLogger(AtlasLog);
            }
            atlas.Bridge.RegisterReadStreamingAssetCallback(OnReadStreamingAsset);
            atlas.CRM.RegisterConfigRefreshedCallback(OnCrmConfigRefreshed);
            atlas.CRM.RegisterTriggerPointcutCallback(OnPointcutTriggered);
            atlas.Gaia.RegisterGaiaInitCallback(OnGaiaInit);
            atlas.Gaia.RegisterGaiaListDatacentersCallback(OnListDataCenters);
            atlas.UserProfile.RegisterUserProfileInitCallback(OnUserProfileInitialized);
            atlas.GLSocialManager.RegisterAutoLoginCompletedCallback(OnSNSLoginChanged);
            atlas.IGP.RegisterIGPFreeGamesStatusChanged(IGPFreeGamesStatusChanged);
            atlas.Gaia.RegisterGaiaRestartRequiredCallback(OnRestartRequired);
        }

        /// <summary>
        /// Two-step read: atlas first reports the field's size, then fills a StringBuilder of that
        /// capacity, with the same size passed as the buffer length.
        /// </summary>
        public static string GetProfileField(string field)
        {
            int size = atlas.UserProfile.ComputeAndGetSeshatFieldSize(field);
            StringBuilder sb = new StringBuilder(size);
            atlas.UserProfile.GetSeshatField(field, sb, (uint)size);
            return sb.ToString();
        }

        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(atlas.Gaia.Gaia_RestartRequiredCallback))]
        public static void OnRestartRequired()
        {
        }

        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(atlas.GLSocialManager.GLSocial_SNSLoginChangedCallback))]
        public static void OnSNSLoginChanged(atlas.SNS sns, bool connected, string error)
        {
            // Disconnects and errors raise nothing.
            if (connected)
            {
                OnSNSAutoLogin?.Invoke(null, sns);
            }
        }

        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(atlas.IGP.IGP_FreeGamesStatusChangedCallback))]
        public static void IGPFreeGamesStatusChanged(atlas.IGP.MoreFreeGamesStatus status)
        {
        }

        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(atlas.GLSocialManager.GLSocial_SNSLoginChangedCallback))]
        internal static void LoginChanged(atlas.SNS sns, bool connected, string errorMsg)
        {
        }

        /// <summary>
        /// The event fires before any restrictions request, so its subscribers run first. The
        /// birthdate is trimmed of newlines and double quotes and must match yyyy-MM-dd HH:mm:ss'Z'
        /// exactly. Age is whole days since that date divided by 365; for example, 3660 days gives
        /// 10. An empty or literal "null" birthdate falls back to the host age. With neither, no
        /// request is sent and PrivacyPolicyRequested stays false.
        /// </summary>
        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(atlas.UserProfile.UserProfile_InitCallback))]
        public static void OnUserProfileInitialized(int responseCode)
        {

            UserProFileInitialized = true;

            UserProFileInitializedEvent?.Invoke(null, null);


            string countryCode = GetFirstLaunchCountryCode?.Invoke();
            string birthdate = GetProfileField("birthdate").Trim(new char[] { '\n', '"' });
            string gender = GetProfileField("gender");
            int age = GetUserAge?.Invoke() ?? 0;
            int tempAge = 16;

            // Both branches mark the privacy request as sent, which later blocks
            // InitializeOnlineLibs.
            if (!birthdate.Equals("") && !birthdate.Equals("null"))
            {
                DateTime tempbirthdate = DateTime.ParseExact(birthdate, "yyyy-MM-dd HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                tempAge = ((DateTime.Now - tempbirthdate).Days / 365);
                RequestRestrictions(tempAge, GetGenderType(gender),countryCode);
                PrivacyPolicyRequested = true;
            }
            else if (age != 0)
            {
                RequestRestrictions(age, GetGenderType(gender), countryCode);
                PrivacyPolicyRequested = true;
            }
        }

        /// <summary>
        /// Only a successful result is examined. Any restriction named forbid_remote_notifications,
        /// require_parental_approval or require_real_id_registration marks privacy as required.
        /// Entries without a name, or with another name, are passed over. Empty JSON or a missing
        /// restrictions key leaves the flag false.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(atlas.Compliancy.Compliancy_RestrictionsCallback))]
        private static void CompliancyRestrictionsCallback(atlas.Compliancy.CompliancyErrors resultCode, string restrictionsJson, string rawResponse)
        {
            if (resultCode == atlas.Compliancy.CompliancyErrors.OPERATION_SUCCESS)
            {
                bool isPrivacyPolicyRequired = false;

                if (!string.IsNullOrEmpty(restrictionsJson))
                {
                    Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(restrictionsJson);
                    if (json.ContainsKey("restrictions"))
                    {
                        Newtonsoft.Json.Linq.JToken restrictions = json["restrictions"];
                        foreach (Newtonsoft.Json.Linq.JToken restriction in restrictions)
                        {
                            if (restriction["name"] != null)
                            {
                                switch ((string)restriction["name"])
                                {
                                    case "forbid_remote_notifications":
                                    case "require_parental_approval":
                                    case "require_real_id_registration":
                                        isPrivacyPolicyRequired = true;
                                        break;
                                    default:
                                        continue;
                                }
                            }
                            
                        }
                    }
                }
                
                // Push notifications are registered only when none of the three restrictions
                // appeared.
                if (!isPrivacyPolicyRequired)
                    atlas.OnlineLibsUtils.RegisterForPushNotifications();
                
            }
        }

        /// <summary>
        /// The response text is not read; atlas is pinned to the game's configured datacenter
        /// whenever one is set.
        /// </summary>
        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(atlas.Gaia.Gaia_ListDatacentersCallback))]
        public static void OnListDataCenters(string response)
        {
            OnlinePlatformComponent onlineConfig = GameApplication.Instance.World.GetGlobalComponent<OnlinePlatformComponent>();
            if (!String.IsNullOrEmpty(onlineConfig.Datacenter))
            {
                atlas.Gaia.SetDataCenter(onlineConfig.Datacenter);
            }
        }

        /// <summary>
        /// Init and RestartRequired_Event share one path. An empty game datacenter, or one equal to
        /// atlas's, counts as in sync, and the response code then sets one of the two Gaia flags.
        /// Other codes change nothing.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(atlas.Gaia.Gaia_InitCallback))]
        public static void OnGaiaInit(atlas.Gaia.OpCodes opCode,
                                                atlas.Gaia.ResponseCode gaiaResponse,
                                                 string response,
                                                 string configStatus)
        {
            OnlinePlatformComponent onlineConfig = GameApplication.Instance.World.GetGlobalComponent<OnlinePlatformComponent>();

            string errorMessage = null;
            switch(opCode)
            {
                case atlas.Gaia.OpCodes.RestartRequired_Event:
                case atlas.Gaia.OpCodes.Init :
                    string atlasDatacenter = atlas.Gaia.GetDataCenter();
                    string atlasDatacenterID = atlas.Gaia.GetDataCenterId();

                    if (onlineConfig.Datacenter == "" || onlineConfig.Datacenter == atlasDatacenter)
                    {
                        if (gaiaResponse == atlas.Gaia.ResponseCode.Response_Ok)
                        {
                            GaiaIsInitialized = true;                            
                        }
                        else if (gaiaResponse == atlas.Gaia.ResponseCode.ResponseCode_UpgradeRequired)
                        {
                            GaiaUpgradeRequired = true;
                        }
                        else
                        {
                        }
                    }
                    else if (onlineConfig.Datacenter != atlasDatacenter)
                    {
                        errorMessage = "Detected a datacenter Desync gaia is " + atlasDatacenter
                            + ", game is " + onlineConfig.Datacenter
                            + ",  You need to restart the game.";
                        atlas.Gaia.SetDataCenter(onlineConfig.Datacenter);
                        atlas.Gaia.ResetDataCenter();
                    }
                    else
                    {
                    }
                    break;
                // Opposite direction from the desync case: here the game adopts atlas's current
                // datacenter, then asks for a restart.
                case atlas.Gaia.OpCodes.OnlineConfigChanged_Event:
                    string datacenter = atlas.Gaia.GetDataCenter();
                    onlineConfig.SetDatacenter(datacenter);
                    errorMessage = "Receive Data center change message from hermes,"
                        + "  Changing data center game side to " + datacenter
                        + ",  You need to restart the game.";
                    break;
                default:
                    break;

            }

            // Only the mismatch and change paths set a message, so the event fires just for those.
            if (!String.IsNullOrEmpty(errorMessage))
            {
                OnDataCenterDesyncDetected?.Invoke(null, errorMessage);
            }
        }

        /// <summary>
        /// The JSON is parsed before the switch for every action type. Banner, interstitial and
        /// incentivized actions read ads_location and return the ads call's result cast to int. A
        /// popup, a missing or empty location, an offerwall or any other type returns -1.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(atlas.CRM.CRM_TriggerPointcutCallback))]
        public static int OnPointcutTriggered(atlas.CRM.CrmActionType actionType, bool result, string jsondata)
        {
            var PointcutTriggered = Newtonsoft.Json.Linq.JObject.Parse(jsondata);
            switch (actionType)
            {
                case atlas.CRM.CrmActionType.CRM_ACTION_POPUP :                
                    // The popup gets the raw JSON text, not the parsed object.
                    atlas.CRM.LaunchPopUp(jsondata);
                    break;
                case atlas.CRM.CrmActionType.CRM_ACTION_GLADS_BANNER :
                    string bannerLocation = (string)PointcutTriggered["ads_location"];
                    if (!String.IsNullOrEmpty(bannerLocation))
                    {
                        return (int)atlas.AdsManager.ShowBanner(bannerLocation, 0, 0, atlas.AdsManager.AdsAlign.Bottom);
                    }
                   
                    break;
                case atlas.CRM.CrmActionType.CRM_ACTION_GLADS_INTERSTITIAL :

                    string interstitialLocation = (string)PointcutTriggered["ads_location"];
                    if (!String.IsNullOrEmpty(interstitialLocation))
                    {
                        return (int)atlas.AdsManager.ShowInterstitial(interstitialLocation);                    
                    }
                    break;
                case atlas.CRM.CrmActionType.CRM_ACTION_GLADS_INCENTIVIZED_VIDEO:

                    string incentivizedLocation = (string)PointcutTriggered["ads_location"];
                    if (!String.IsNullOrEmpty(incentivizedLocation))
                    {
                        return (int)atlas.AdsManager.ShowIncentivized(incentivizedLocation, true);                      
                    }
                    break;
                case atlas.CRM.CrmActionType.CRM_ACTION_OFFERWALL_AD:
                    string offerwallLocation = (string)PointcutTriggered["ads_location"];
                    
                    if (!String.IsNullOrEmpty(offerwallLocation))
                    {

                    }
                    break;
            }

            return -1;
        }

        [MonoTouch.MonoPInvokeCallback(typeof(atlas.CRM.CRM_ConfigRefreshedCallback))]
        public static void OnCrmConfigRefreshed()
        {

        }

        [MonoTouch.MonoPInvokeCallback(typeof(atlas.CRM.CRM_GetCrmConfigCallback))]
        public static void OnGetCRMConfig(Boolean success, string responseString)
        {
        }

        /// <summary>
        /// Receives native log lines. While ShowAtlasLog is set, the text is round-tripped through
        /// ASCII, which turns non-ASCII characters into '?'. Any exception is swallowed so nothing
        /// propagates back into native code.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(atlas.Bridge.Atlas_LogCallback))]
        public static void AtlasLog(string msg)
        {
            try
            {
                if (ShowAtlasLog)
                {
                    byte[] ascii = Encoding.ASCII.GetBytes(msg);
                    msg = Encoding.ASCII.GetString(ascii);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks under Config/ first and uses the bare name when that path does not exist. The
        /// bytes are copied into unmanaged memory from AllocHGlobal, the pointer is returned, and
        /// the byte count goes back through data.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(atlas.Bridge.Atlas_ReadStreamingAssetCallback))]
        public static IntPtr OnReadStreamingAsset(string fileName, ref int data)
        {
            // Stays empty for a zero-length stream, giving a zero-size allocation and data set to
            // 0.
            byte[] buffer = new byte[0];
            string FullPath = "Config/" + fileName;
            if (!TalrolinStream.Exists(FullPath))
            {
                FullPath = fileName;
            }

            using (AssetStream stream = AssetStream.OpenRead(FullPath, false)) {

                if ((stream).Length > 0)
                {
                    buffer = new byte[(stream).Length];
                    (stream).Read(buffer, 0, (int)(stream).Length);
                }
            }


            // The size of a byte is 1, so size equals buffer.Length.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(byte)) * buffer.Length;
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, buffer.Length);
            data = buffer.Length;
            return ptr;
        }

        /// <summary>
        /// The bridge is marked ready whatever message arrives, then popup layouts are set.
        /// </summary>
        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(atlas.Bridge.Atlas_InitCallback))]
        public static void OnAtlasInitialize(string message)
        {
            if (!String.IsNullOrEmpty(message))
            {
            }
            AtlasInitialized = true;
            AtlasInitializing = false;
            
            InitPopUpLibs();
        }

        /// <summary>
        /// Edges are fractions of the screen. The default popup spans 0.15 to 0.85 on both axes,
        /// with height tied to a 1.5079 aspect ratio. The animated layout spans 0 to 0.25 on both
        /// axes.
        /// </summary>
        static void InitPopUpLibs()
        {
            atlas.PopUpsLib.PopUpPosition layout = new atlas.PopUpsLib.PopUpPosition();
            layout.left = 0.15f;
            layout.right = 0.85f;
            layout.top = 0.15f;
            layout.bottom = 0.85f;
            layout.keepAspectRatioHeight = true;
            layout.aspectRatio = 1.5079f;

            atlas.PopUpsLib.PopUpPosition animatedLayout = new atlas.PopUpsLib.PopUpPosition();
            animatedLayout.left = 0.0f;
            animatedLayout.right = 0.25f;
            animatedLayout.top = 0.0f;
            animatedLayout.bottom = 0.25f;

            atlas.PopUpsLib.SetDefaultLayout(layout);
            atlas.PopUpsLib.SetDefaulAnimatedtLayout(animatedLayout);
        }
        /// <summary>
        /// Clears every bridge and Gaia flag but leaves UserProFileInitialized and
        /// PrivacyPolicyRequested as they are, so a later Init can start the bridge again.
        /// </summary>
        static void OnDestroyed()
        {
            AtlasInitialized = false;
            GaiaIsInitialized = false;
            GaiaUpgradeRequired = false;
            AtlasInitializing = false;
            atlas.Bridge.Atlas_DestroyedCallback -= new Action(OnDestroyed);
        }

        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(atlas.Bridge.Atlas_InitCallback))]
        public static void OnSocialInitialized(string message)
        {

            if (!String.IsNullOrEmpty(message))
            {
            }
        }

        /// <summary>
        /// Exact, case-sensitive match; any other value, null included, maps to UNSPECIFIED.
        /// </summary>
        public static atlas.Compliancy.GENDER GetGenderType(string gender)
        {
            switch (gender)
            {
                case "male":
                    return atlas.Compliancy.GENDER.MALE;
                case "female":
                    return atlas.Compliancy.GENDER.FEMALE;
                case "declined":
                    return atlas.Compliancy.GENDER.DECLINED;
                default:
                    return atlas.Compliancy.GENDER.UNSPECIFIED;
            }
        }

        /// <summary>
        /// Skipped once the profile callback has already sent a request. Otherwise the host's age
        /// and gender go out first, and the social bridge is initialized after that.
        /// </summary>
        public static void InitializeOnlineLibs(int age, string gender)
        {
            if (!PrivacyPolicyRequested)
            {
                SetUserAgeAndGender(age, gender);
                atlas.Bridge.InitializeBridge(OnSocialInitialized);
            }
        }

        public static void SetUserAgeAndGender(int age, string gender)
        {
            string countryCode = GetFirstLaunchCountryCode?.Invoke();
            RequestRestrictions(age, GetGenderType(gender), countryCode);
        }

        /// <summary>
        /// Ages of zero or below are sent as -1; for example, 0 becomes -1 and 12 stays 12. The
        /// answer arrives in CompliancyRestrictionsCallback.
        /// </summary>
        static void RequestRestrictions(int age, atlas.Compliancy.GENDER gender,string country)
        {
            if (age <= 0)
                age = -1;

            atlas.Compliancy.CompliancyErrors isRestrictionsSuccessfully = atlas.Compliancy.RequestRestrictions(age, gender, country, CompliancyRestrictionsCallback);
            if (isRestrictionsSuccessfully != atlas.Compliancy.CompliancyErrors.OPERATION_SUCCESS)
            {
            }
        }

    }
}
