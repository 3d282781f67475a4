using Ixtarex.Aspects;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#if !UNITY
namespace Ixtarex.Engine
{
    /// <summary>
    /// CRMServerSettingsComponent loads game specific settings from the CRM configuration
    /// on the server.
    /// The game can check the states of various features it implements that must be selectable
    /// server side and/or not crunched into an application binary.
    /// </summary>
    [Component("Online Platform/Business/Crm Server Settings", false)]
    [KeepInHeadlessMode]
    public class CRMServerSettingsComponent : Component
    {
        private static readonly string SERVER_CONFIG = "_ServerConfig";
        private static readonly string DEFAULT_CONFIG_KEY = "default";
        private static readonly string DEFAULT_CLIENTS_CONFIG_KEY = "clients";

        public JObject GameParameters { get; set; }

        public JObject GameCampaign { get; set; }

        /// <summary>
        /// Gets the game parameters. This call can be awaited and will complete when the
        /// configuration is available or when it is cancelled.
        /// </summary>
        public async Task<JObject> GetGameParametersAsync(CancellationToken ct)
        {
            if (GameParameters != null)
            {
                return GameParameters;
            }

            var tcs = new TaskCompletionSource<JObject>();
            EventHandler<JObject> serverConfigReceived = null;
            try
            {
                using (var cancellation = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, ct))
                using (cancellation.Token.Register(() => tcs.TrySetCanceled()))
                {
                    serverConfigReceived = (sender, e) => tcs.TrySetResult(e);
                    ServerConfigReceived += serverConfigReceived;
                    return await tcs.Task;
                }
            }
            finally
            {
                ServerConfigReceived -= serverConfigReceived;
            }
        }

        /// <summary>
        /// Gets called when the server config is received
        /// </summary>
        public event EventHandler<JObject> ServerConfigReceived;

        /// <summary>
        /// On servers the settings are retrieved from the server.
        /// On clients the component is disabled.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            if (World.IsServer())
            {
                MoreAsync.FireAndForgetTask(RetrieveServerConfig(CancellationToken, false));
            }
            else
            {
                Enabled = false;
            }
        }

        public JObject GetClientConfig(string clientId)
        {
            var serverConfig = GameCampaign?.Value<JObject>(SERVER_CONFIG);
            var defaultConfig = serverConfig?.Value<JObject>(DEFAULT_CONFIG_KEY) ?? new JObject();
            var clientsDefaultConfigs = serverConfig?.Value<JObject>(DEFAULT_CLIENTS_CONFIG_KEY) ?? new JObject();
            var generalClientDefaultConfig = clientsDefaultConfigs?.Value<JObject>(World.GetAuthentication().Session.ClientId) ??  new JObject();
            var clientConfig = serverConfig?.Value<JObject>(clientId) ?? serverConfig?.Value<JObject>(clientId.Replace(new[] { '.', ':', ',' }, '_')) ?? new JObject();
            
            JObject result = (JObject)defaultConfig.DeepClone();
            result.Merge(generalClientDefaultConfig, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            result.Merge(clientConfig, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return result;
        }

        protected string GetEscapedClientId()
        {
            return GameApplication.Instance.ClientId.Replace(new[] { '.', ':', ',' }, '_'); 
        }

        protected async Task<ResultWithException> RetrieveServerConfig(CancellationToken ct, bool giveUpOnFailure = false)
        {
            ResultWithException sessionResult = await World.GetAuthentication().OpenGameServerSession(ct);
            ct.ThrowIfCancellationRequested();

            Session serverSession = World.GetAuthentication().Session;
            if (sessionResult.Result && serverSession != null && !ct.IsCancellationRequested)
            {
                using (var crmConfigRequest = CrmApi.GetConfigRequest(World.GetAuthentication().Session, "game", null))
                {
                    try
                    {
                        var response = await serverSession.Federation.SendRequest(crmConfigRequest, ct);
                        ct.ThrowIfCancellationRequested();
                        if (response.StatusCode == System.Net.HttpStatusCode.OK && !ct.IsCancellationRequested)
                        {
                            var responseContent = await response.Content.ReadAsStringAsync();
                            ct.ThrowIfCancellationRequested();
                            if (responseContent != null)
                            {
                                GameCampaign = Json.LoadObject(responseContent);
                                var serverConfig = GameCampaign?.Value<JObject>(SERVER_CONFIG);
                                JObject defaultConfig = serverConfig?.Value<JObject>(DEFAULT_CONFIG_KEY) ?? new JObject();
                                var cfg = serverConfig?.Value<JObject>(GameApplication.Instance.ClientId) ?? serverConfig?.Value<JObject>(GetEscapedClientId()) ?? new JObject();
                                GameParameters = defaultConfig;
                                GameParameters.Merge(cfg, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                                ServerConfigReceived?.Invoke(this, GameParameters);

                                return true;
                            }
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception e)
                    {
                        if (serverSession.IsOpen && e is IOnlineRequestException requestException)
                        {
                            if (requestException.Response?.StatusCode == System.Net.HttpStatusCode.NotFound)
                            {
                                var exceptionResponseContent = await requestException.Response?.GetMessage();
                                if (!giveUpOnFailure && !ct.IsCancellationRequested && exceptionResponseContent?.Contains("needs a profile") == true)
                                {
                                    if (await CreateDefaultProfile(ct) && !ct.IsCancellationRequested)
                                    {
                                        return await RetrieveServerConfig(ct, true);
                                    }
                                }
                            }
                        }

                        return e;
                    }
                }
            }

            return false;
        }

        protected async Task<ResultWithException> CreateDefaultProfile(CancellationToken ct)
        {
            using (var createProfileRequest = StorageApi.SetProfileRequest(World.GetAuthentication().Session, World.GetAuthentication().SuperCredential, "storage_ro storage_restricted",
                                                                           "{}", World.GetApplicationSystem<GameDefinitionSystem>().GameProfileSelector))
            {
                try
                {
                    var response = await World.GetAuthentication().Session.Federation.SendRequest(createProfileRequest, ct);
                    ct.ThrowIfCancellationRequested();
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
                catch (OperationCanceledException oce)
                {
                    return oce;
                }
              catch (Exception e)
                {
                    return e;
                }

                return false;
            }
        }
    }
}
#endif
