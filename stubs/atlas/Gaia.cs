// Stand-in for the online libraries' Gaia (namespace atlas), the device sign-in module: the anonymous
// account of this install, the device's details and id, the datacenter Gaia runs on and its own token
// authorization. There is no native library here. The anonymous name and password and the device id
// are made on first use and kept for as long as the program runs. Gaia starts, and reports it, once it
// has a start listener and a datacenter from the program. An authorization signs the anonymous account
// in at the program's own online platform. Gaia has no datacenter list and no server event of its own,
// so the listeners for those are never called.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;

namespace atlas
{
    public class Gaia
    {
        public enum OpCodes
        {
            Init,
            RestartRequired_Event,
            OnlineConfigChanged_Event
        }

        public enum ResponseCode
        {
            Response_Ok,
            ResponseCode_UpgradeRequired,
            ResponseCode_Error
        }

        public delegate void Gaia_InitCallback(OpCodes opCode, ResponseCode gaiaResponse, string response, string configStatus);
        public delegate void Gaia_ListDatacentersCallback(string response);
        public delegate void Gaia_RestartRequiredCallback();
        public delegate void Gaia_AuthorizeCallback(int responseCode, string accessToken);
        public delegate void Gaia_PostLeaderboardEntryCallback(int gaiaResponse, string response);
        public delegate void Gaia_GetLeaderboardCallback(int gaiaResponse, string response);

        static readonly string anonymous = Guid.NewGuid().ToString("N");
        static readonly string anonymousPassword = Guid.NewGuid().ToString("N");
        static readonly string gdid = Guid.NewGuid().ToString();
        static string datacenter = "";
        static bool started;
        static Gaia_InitCallback initCallback;
        static Session session;
        // Gaia is part of the libraries the bridge tears down: created again, it starts again once given a datacenter.
        static Gaia() => Bridge.Atlas_DestroyedCallback += () => { started = false; datacenter = ""; };

        public static string GetAnonymous()
        {
            return anonymous;
        }

        public static string GetAnonymousPassword()
        {
            return anonymousPassword;
        }

        public static string GetGDID()
        {
            return gdid;
        }

        /// <summary>
        /// The details of this machine as JSON text in unmanaged memory, which the caller frees.
        /// No carrier and no screen are known to Gaia here.
        /// </summary>
        public static int GetDeviceInfo(ref IntPtr deviceInfo, ref int length)
        {
            string json = new JObject
            {
                ["model"] = RuntimeInformation.RuntimeIdentifier,
                ["firmware"] = Environment.OSVersion.VersionString,
                ["CountryCode"] = RegionInfo.CurrentRegion.TwoLetterISORegionName,
                ["Language"] = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
            }.ToString();
            deviceInfo = Marshal.StringToHGlobalAnsi(json);
            length = json.Length;
            return 0;
        }

        public static string GetDataCenter()
        {
            return datacenter;
        }

        /// <summary>
        /// A datacenter has no id here apart from its name.
        /// </summary>
        public static string GetDataCenterId()
        {
            return datacenter;
        }

        public static void SetDataCenter(string name)
        {
            datacenter = name ?? "";
            Start();
        }

        /// <summary>
        /// Gaia starts again on the datacenter it was last given.
        /// </summary>
        public static void ResetDataCenter()
        {
            started = false;
            Start();
        }

        public static void RegisterGaiaInitCallback(Gaia_InitCallback callback)
        {
            initCallback = callback;
            Start();
        }

        public static void RegisterGaiaListDatacentersCallback(Gaia_ListDatacentersCallback callback)
        {
        }

        public static void RegisterGaiaRestartRequiredCallback(Gaia_RestartRequiredCallback callback)
        {
        }

        /// <summary>
        /// Signs the anonymous account in at the program's online platform, once, and answers with a
        /// token for the space-separated scopes, or with an error and no token.
        /// </summary>
        public static async void GaiaAuthorize(string scopes, bool useCache, Gaia_AuthorizeCallback callback)
        {
            string accessToken;
            try
            {
                var federation = GameApplication.Instance.World.GetOnlinePlatform().Federation;
                session = session ?? await federation.OpenSession(new Credential(CredentialType.anonymous, anonymous), anonymousPassword, gdid);
                accessToken = await session.GetAccessToken(scopes.Split(' ', StringSplitOptions.RemoveEmptyEntries), useCache);
            }
            catch (Exception)
            {
                callback((int)ResponseCode.ResponseCode_Error, null);
                return;
            }
            callback((int)ResponseCode.Response_Ok, accessToken);
        }

        static void Start()
        {
            if (started || initCallback == null || datacenter == "")
                return;
            started = true;
            initCallback(OpCodes.Init, ResponseCode.Response_Ok, "", "");
        }
    }
}
