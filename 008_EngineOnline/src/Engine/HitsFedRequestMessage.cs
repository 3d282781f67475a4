/*
 * Builds a federation request aimed at a redirect endpoint under a marketing base URL, then
 * resolves the link the server answers with. Callers construct it with a World, choose the query
 * parameters by calling the Add methods, then call GetRedirectLink or SendRequest. Most Add
 * methods read from the GameApplication singleton or the World, and each writes one entry into the
 * inherited Parameters collection. Several of them write the same key (udid, game, idfa_optout,
 * ver), so the combination a caller picks decides what each key holds.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Util;
using EngineOnline.OnlinePlatform;

namespace EngineOnline.Engine
{
    public class HitsFedRequestMessage : FedRequestMessage
    {
        /// <summary>
        /// Default relative directory resolved against the marketing URL; as a relative reference
        /// it replaces the last segment of the base path unless that path ends with a slash.
        /// </summary>
        public const string HitBaseUrlDirectory = "redir/";

        public World World
        {
            get;
            private set;
        }

        public HitsFedRequestMessage(World world, string marketingUrl, string urlDirectory = HitBaseUrlDirectory) : base(new Uri(new Uri(marketingUrl), urlDirectory).AbsoluteUri, world.GetAuthentication().Session)
        {
            World = world;
        }

        public void AddAdvertisementTrackingEnabled()
        {
            // Writes the same idfa_optout key and value as AddIdfaOptout.
            Parameters.Add("idfa_optout", GameApplication.Instance.IdfaOptout ? "1" : "0");
        }

        public void AddAge()
        {
            Parameters.Add("user_age", World.GetAge());
        }

        public void AddAndroidHDIDFV()
        {
            Parameters.Add("hdidfv", GameApplication.Instance.AndroidHDIDFV);
        }

        public void AddAndroidOS()
        {
            Parameters.Add("os", "android");
        }

        public void AddAndroidUDID()
        {
            Parameters.Add("androidid", GameApplication.Instance.AndroidUDID);
        }

        public void AddAndroidUID()
        {
            Parameters.Add("udid", GameApplication.Instance.AndroidUID);
        }

        public void AddAnonymous()
        {
            Parameters.Add("anonymous", World.GetAuthentication().AnonymousCredential);
        }

        public void AddClientId()
        {
            Parameters.Add("clientid", GameApplication.Instance.ClientId);
        }

        public void AddCountry()
        {
            // Sends an empty string when the authentication, its device infos or the country is
            // null.
            Parameters.Add("country", (World.GetAuthentication()?.DeviceInfos?.Country) ?? "");
        }

        public void AddCtg(string ctg)
        {
            Parameters.Add("ctg", ctg);
        }

        public void AddDevice()
        {
            Parameters.Add("d", GameApplication.Instance.Device);
        }

        public void AddDeviceDate()
        {
            // Uses device local time, not UTC, in a 24-hour year-first format.
            Parameters.Add("ddate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public void AddFacebook()
        {
            Parameters.Add("fbid", GameApplication.Instance.Facebook);
        }

        public void AddFirmware()
        {
            Parameters.Add("f", GameApplication.Instance.Firmware);
        }

        public void AddFrom()
        {
            Parameters.Add("from", GameApplication.Instance.Game);
        }

        public void AddGame()
        {
            Parameters.Add("game", GameApplication.Instance.Game);
        }

        public void AddGameCenter()
        {
            Parameters.Add("gcid", GameApplication.Instance.GameCenter);
        }

        public void AddGameCircle()
        {
            Parameters.Add("gamecircle", GameApplication.Instance.GameCircle);
        }

        public void AddGameVersion()
        {
            Parameters.Add("game_ver", GameApplication.Instance.Version);
        }

        public void AddGGI()
        {
            Parameters.Add("ggi", GameApplication.Instance.GGI);
        }

        public void AddGLLive()
        {
            Parameters.Add("gliveusername", GameApplication.Instance.GLLive);
        }

        public void AddGoogle()
        {
            Parameters.Add("gameapi", GameApplication.Instance.GameApi);
        }

        public void AddGVersion()
        {
            Parameters.Add("g_ver", GameApplication.Instance.Version);
        }

        public void AddGender()
        {
            Parameters.Add("gender", World.GetGender());
        }

        public void AddIdfa()
        {
            Parameters.Add("idfa", GameApplication.Instance.Idfa);
        }

        public void AddIdfaOptout()
        {
            Parameters.Add("idfa_optout", GameApplication.Instance.IdfaOptout ? "1" : "0");
        }

        public void AddIdfv()
        {
            Parameters.Add("idfv", GameApplication.Instance.Idfv);
        }

        public void AddIgpVersion()
        {
            // Fixed string, whereas AddVersion writes the game version under the same ver key.
            Parameters.Add("ver", "1.7.0");
        }

        public void AddInstallDate()
        {
            Parameters.Add("date_r", GameApplication.Instance.InstallDate);
        }

        public void AddJailBroken()
        {
            // Always reports 0, whatever the device state.
            Parameters.Add("dt", "0");
        }

        public void AddLanguage()
        {
            Parameters.Add("lg", GameApplication.Instance.LanguageCode);
        }

        public void AddOfflineLaunches()
        {
            // The only method here that uses TryAdd instead of Add.
            Parameters.TryAdd("data", GameApplication.Instance.OfflineLaunches);
        }

        public void AddOperator()
        {
            // A WIN32 operator is reported as IPHO; any other value is sent unchanged.
            Parameters.Add("op", GameApplication.Instance.Operator == "WIN32" ? "IPHO" : GameApplication.Instance.Operator);
        }

        public void AddPP()
        {
            Parameters.Add("pp", 1);
        }

        public void AddPromotedGame(string promotedGame)
        {
            // Uses the same game key as AddGame, but with a value chosen by the caller.
            Parameters.Add("game", promotedGame);
        }

        public void AddResume()
        {
            Parameters.Add("resume", 1);
        }

        public void AddType(string type)
        {
            Parameters.Add("t", type);
        }

        public void AddUniqueDeviceIdentifier()
        {
            // Sends the MAC address under the udid key that AddAndroidUID also uses.
            Parameters.Add("udid", GameApplication.Instance.MacAddress);
        }

        public void AddVersion()
        {
            Parameters.Add("ver", GameApplication.Instance.Version);
        }

        public void AddDecrypted()
        {
            Parameters.Add("decrypted", 1);
        }

        /// <summary>
        /// Sends the request only for its effect; the resolved link is discarded.
        /// </summary>
        public async Task SendRequest(CancellationToken ct)
        {
            await GetRedirectLink(ct);
        }

        /// <summary>
        /// Returns an empty string whenever no usable link is found, including after a timeout or
        /// cancellation.
        /// </summary>
        public async Task<string> GetRedirectLink(CancellationToken ct)
        {
            var url = "";

            try
            {
                var response = await World.GetOnlinePlatform().Federation.SendRequest(this, ct);

                // A cancellation that arrives after the response is back still throws here, is
                // caught below, and yields an empty link.
                ct.ThrowIfCancellationRequested();

                if (response.IsSuccessStatusCode)
                {
                    // A 2xx body counts as the link only if it is a well-formed absolute URI;
                    // plain text or a relative path becomes empty.
                    url = await response.GetMessage();
                    url = Uri.IsWellFormedUriString(url, UriKind.Absolute) ? url : "";
                }
                else if (response.StatusCode == HttpStatusCode.Found)
                {
                    // A 302 is outside the 2xx range, so it needs its own branch, and the link
                    // comes from the Location header. Any other status leaves url empty.
                    url = response.Headers.Location.AbsoluteUri;
                }
            }
            catch (TimeoutException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            return url;
        }
    }
}
