/*
 * Builds a parameterized request to the marketing server's redirect directory and sends it through
 * the world's online platform federation. The constructor fixes the target URL and the session.
 * Callers then choose which Add methods to call; each writes one named parameter taken from the
 * world, the application singleton, or a literal. After that, SendRequest or GetRedirectLink sends
 * the request. GetRedirectLink turns the server's answer into a URL string, and uses an empty
 * string for any handled outcome without a usable link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;

namespace Ixtarex.Engine
{
    public class HitsFedRequestMessage : FedRequestMessage
    {
        public World World { get; private set; }

        /// <summary>
        /// The directory is resolved relative to the marketing URL, so a trailing slash matters: a
        /// base path ending in /promo/ yields /promo/redir/, while /promo without the slash has its
        /// last segment replaced, yielding /redir/. The session is read from the world's
        /// authentication once, at construction.
        /// </summary>
        public HitsFedRequestMessage(World world, string marketingUrl, string urlDirectory = HitBaseUrlDirectory)
            : base((new Uri(new Uri(marketingUrl), urlDirectory)).AbsoluteUri, world.GetAuthentication().Session)
        {
            World = world;
        }

        /// <summary>
        /// Writes the same idfa_optout key and value as AddIdfaOptout, so only one of the two
        /// belongs on a request.
        /// </summary>
        public void AddAdvertisementTrackingEnabled()
        {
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

        /// <summary>
        /// Shares the udid key with AddUniqueDeviceIdentifier, which supplies the MAC address
        /// instead; pick one per request.
        /// </summary>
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
            // Missing authentication or device info sends an empty country instead of failing.
            Parameters.Add("country", World.GetAuthentication()?.DeviceInfos?.Country ?? "");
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
            // Uses the device's local clock and 24-hour time, with no time zone in the string.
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
            // Sends the current game as the source, while AddGame and AddPromotedGame fill the
            // separate game key.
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
            // A fixed value under ver, the same key AddVersion fills with the app version, so only
            // one of them should be added.
            Parameters.Add("ver", "1.7.0");
        }

        public void AddInstallDate()
        {
            Parameters.Add("date_r", GameApplication.Instance.InstallDate);
        }

        public void AddJailBroken()
        {
            Parameters.Add("dt", GameApplication.Instance.JailBroken ? "1" : "0");
        }

        public void AddLanguage()
        {
            Parameters.Add("lg", GameApplication.Instance.LanguageCode);
        }

        public void AddOfflineLaunches()
        {
            // Uses TryAdd rather than Add, so a data entry that is already present is kept.
            Parameters.TryAdd("data", GameApplication.Instance.OfflineLaunches);
        }

        public void AddOperator()
        {
            // The WIN32 operator is reported as IPHO, and every other operator value passes
            // through unchanged.
            Parameters.Add("op", GameApplication.Instance.Operator == "WIN32" ? "IPHO" : GameApplication.Instance.Operator);
        }

        public void AddPP()
        {
            Parameters.Add("pp", 1);
        }

        public void AddPromotedGame(string promotedGame)
        {
            // Writes the game key that AddGame also uses, so add one of them, not both.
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
        /// Sends the hit and discards the link, so failures that GetRedirectLink absorbs go
        /// unnoticed here as well.
        /// </summary>
        public async Task SendRequest(CancellationToken ct)
        {
            await GetRedirectLink(ct);
        }

        public async Task<string> GetRedirectLink(CancellationToken ct)
        {
            var url = "";
            try
            {
                // Get final redirected hit url
                var response = await World.GetOnlinePlatform().Federation.SendRequest(this, ct);

                // Turns a cancellation that arrives after the response into the
                // OperationCanceledException handled below, so the caller gets an empty string
                // instead of a link.
                ct.ThrowIfCancellationRequested();

                if (response.IsSuccessStatusCode)
                {
                    url = await response.GetMessage();
                    // A success body is kept only if it is a well-formed absolute URI. For
                    // example, a body holding a plain word or a relative path becomes empty.
                    url = Uri.IsWellFormedUriString(url, UriKind.Absolute) ? url : "";
                }
                else if (response.StatusCode == HttpStatusCode.Found)
                {
                    // A 302 carries the link in its Location header instead of the body. Any other
                    // non-success status leaves url empty.
                    url = response.Headers.Location.AbsoluteUri;
                }
            }
            catch (TimeoutException)
            {
                // Nothing to do, just return empty string
            }
            catch (OperationCanceledException)
            {
                // Nothing to do, just return empty string
            }

            // Empty when the request timed out, was cancelled, or gave no usable link. Other
            // exceptions propagate to the caller.
            return url;
        }

        /// <summary>
        /// Resolved against the marketing URL in the constructor; its trailing slash makes the
        /// result a directory path.
        /// </summary>
        public const string HitBaseUrlDirectory = "redir/";
    }
}
