/*
 * Holds game settings as public fields and turns them into a JSON string with Newtonsoft.Json, one
 * key per field, named exactly as the field is.
 */
using atlas;
using Newtonsoft.Json;

namespace atlas
{
    public class GameConfig
    {
        public string ggi;
        public string publisher;
        public string pid;
        public string client_id;
        public string gamespace;
        public string dowloadSource;
        public bool autoDatacenterSelect = false;
        public bool disableHestia = false;
        public bool disableSeshat = false;
        public string version;
        public string igp_code;
        public string igp_code_ipad;
        public string janus_scopes;
        public string adsUnityAppId;
        public string adsVungleAppId;
        public string adsAdMobAppId;
        public string adsIronSourceAppId;
        public int crmRefreshPeriod;
        public int linkCredentialFlow;
        public string iapSignature1;
        public long iapSignature2;
        public long iapSignature3;
        public string androidKey;

        public string SerializeAsJson()
        {
            // Default serializer settings apply, so unset fields still appear: strings as null,
            // numbers as 0, and the three bools as false.
            return JsonConvert.SerializeObject(this);
        }
    }
}
