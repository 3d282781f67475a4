/*
 * Fetches a server-side config when the component starts in a server world, and turns it off in
 * any other world. The full response is stored as GameCampaign, and a merge of its default and
 * client-id nodes is stored as GameParameters. ServerConfigReceived is then raised, which also
 * wakes any GetGameParametersAsync callers waiting for the result. GetClientConfig builds a
 * per-client config from the stored campaign on demand. If the config request gets a 404 saying
 * the user "needs a profile", a default profile is created and the request is retried once.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
    [Component("Online Platform/Business/Crm Server Settings")]
    [KeepInHeadlessMode]
    public class CRMServerSettingsComponent : Component
    {
        /// <summary>
        /// Key of the campaign node that holds the "default" and "clients" nodes and the nodes
        /// keyed by client id.
        /// </summary>
        static readonly string SERVER_CONFIG = "_ServerConfig";
        static readonly string DEFAULT_CONFIG_KEY = "default";
        static readonly string DEFAULT_CLIENTS_CONFIG_KEY = "clients";
        
        [System.ComponentModel.Browsable(false)]
        public JObject GameParameters { get; set; }
        
        [System.ComponentModel.Browsable(false)]
        public JObject GameCampaign { get; set; }

        /// <summary>
        /// Returns the cached parameters when they are already set; otherwise waits for the next
        /// ServerConfigReceived and returns its payload.
        /// </summary>
        public async Task<JObject> GetGameParametersAsync(CancellationToken ct)
        {
            if (GameParameters != null)
                return GameParameters;
            var tcs = new TaskCompletionSource<JObject>();
            EventHandler<JObject> serverConfigReceived = null;
            try
            {
                // The linked source cancels the wait when either the component's own token or the
                // caller's ct is cancelled; TrySetCanceled makes the awaited task throw
                // OperationCanceledException.
                using (var token = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, ct))
                using (token.Token.Register(() => tcs.TrySetCanceled()))
                {
                    serverConfigReceived = (sender, e) => tcs.TrySetResult(e);
                    ServerConfigReceived += serverConfigReceived;
                    return await tcs.Task; 
                }
            }
            finally
            {
                // Unsubscribes whether the wait succeeded, was cancelled or threw, so the handler
                // doesn't outlive the call.
                ServerConfigReceived -= serverConfigReceived;
            }
        }
        
        public event EventHandler<JObject> ServerConfigReceived;
        
        public override void OnStart()
        {
            base.OnStart();
            if (World.IsServer_Atlas())
            {
                // The result is discarded; success shows only through GameParameters and the
                // event.
                RetrieveServerConfig(CancellationToken).FireAndForgetTask();
            }
            else
            {
                Enabled = false;
            }
        }

        /// <summary>
        /// Layers three levels, later ones overriding earlier: the "default" node, then "clients"
        /// keyed by session client id, then the node keyed by the given client id. Arrays are
        /// replaced, not concatenated. A missing level counts as empty, so with no campaign the
        /// result is an empty object.
        /// </summary>
        public JObject GetClientConfig(string clientId)
        {
            var serverConfigNode = GameCampaign?.Value<JObject>(SERVER_CONFIG);
            var defaultConfig = serverConfigNode?.Value<JObject>(DEFAULT_CONFIG_KEY) ?? new JObject();
            var defaultClientsConfigs = serverConfigNode?.Value<JObject>(DEFAULT_CLIENTS_CONFIG_KEY) ?? new JObject();
            // This level is looked up by the client id of the current authentication session, not
            // by the clientId argument.
            var defaultClientConfig = defaultClientsConfigs?.Value<JObject>(World.GetAuthentication_Atlas().Session.ClientId) ?? new JObject();
            // The raw id is tried first, then its escaped form in which '.', ':' and ',' are
            // replaced by '_'.
            var clientIdConfig = serverConfigNode?.Value<JObject>(clientId) ??
                                 serverConfigNode?.Value<JObject>(clientId.Replace(new[] {'.', ':', ','}, '_')) ?? new JObject();
            // Cloning keeps the merges below from altering the default node stored inside
            // GameCampaign.
            var mergedClientConfig = (JObject)defaultConfig.DeepClone();
            mergedClientConfig.Merge(defaultClientConfig,
                new JsonMergeSettings {MergeArrayHandling = MergeArrayHandling.Replace});
            mergedClientConfig.Merge(clientIdConfig,
                new JsonMergeSettings {MergeArrayHandling = MergeArrayHandling.Replace});
            
            return mergedClientConfig;
        }

        /// <summary>
        /// Uses the same escaping as GetClientConfig, applied to the application's own client id.
        /// </summary>
        protected string GetEscapedClientId()
        {
            return GameApplication.Instance.ClientId.Replace(new[] {'.', ':', ','}, '_');
        }
        
        /// <summary>
        /// Returns true once the config is stored and the event is raised, false on an early exit,
        /// and the caught exception on other failures.
        /// </summary>
        protected async Task<ResultWithException> RetrieveServerConfig(CancellationToken ct, bool giveUpOnFailure = false)
        {
            var connectResult = await World.GetAuthentication_Atlas().OpenGameServerSession(ct);
            ct.ThrowIfCancellationRequested();
            var session = World.GetAuthentication_Atlas().Session;
            // A failed connect or a missing session ends the call with false before any request is
            // sent.
            if (!connectResult.Result || session == null || ct.IsCancellationRequested)
                return false;
            using (var requestMessage = CrmApi.GetConfigRequest(World.GetAuthentication_Atlas().Session))
            {
                try
                {
                    var serverConfigResponse = await session.Federation
                        .SendRequest(requestMessage, ct);
                    ct.ThrowIfCancellationRequested();
                    if (serverConfigResponse.StatusCode == HttpStatusCode.OK && !ct.IsCancellationRequested)
                    {
                        var responseJsonString = await serverConfigResponse.Content.ReadAsStringAsync();
                        ct.ThrowIfCancellationRequested();
                        if (responseJsonString != null)
                        {
                            GameCampaign = Json.LoadObject(responseJsonString);
                            var serverConfigNode = GameCampaign?.Value<JObject>(SERVER_CONFIG);
                            var defaultConfig = serverConfigNode?.Value<JObject>(DEFAULT_CONFIG_KEY) ??
                                                new JObject();
                            var clientConfig = serverConfigNode?.Value<JObject>(
                                                   GameApplication.Instance.ClientId) ??
                                               serverConfigNode?.Value<JObject>(GetEscapedClientId()) ??
                                               new JObject();
                            // Here defaultConfig is the default node inside GameCampaign itself,
                            // not a copy, so the merge below also changes that node.
                            // GetClientConfig later starts from this merged result.
                            GameParameters = defaultConfig;
                            GameParameters.Merge(clientConfig,
                                new JsonMergeSettings {MergeArrayHandling = MergeArrayHandling.Replace});
                            // The event is raised before returning, so any GetGameParametersAsync
                            // waiters complete with this same object.
                            ServerConfigReceived?.Invoke(this, GameParameters);
                            return true;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Ignore 
                }
                catch (Exception exception)
                {
                    // Only a 404 on a session that is still open is checked for the
                    // missing-profile case. Any other error returns the exception unchanged.
                    if (exception is IOnlineRequestException onlineRequestException && session.IsOpen &&
                        onlineRequestException.Response?.StatusCode == HttpStatusCode.NotFound)
                    {
                        var responseString = await (onlineRequestException.Response?.GetMessage() ?? Task.FromResult<string>(null));
                        if (!giveUpOnFailure && !ct.IsCancellationRequested && responseString != null && responseString.Contains("needs a profile"))
                        {
                            var createProfileResult = await CreateDefaultProfile(ct);
                            if (createProfileResult && !ct.IsCancellationRequested)
                            {
                                // Passing giveUpOnFailure as true makes a second "needs a profile"
                                // 404 return its exception instead of creating the profile again,
                                // so there is at most one retry.
                                return await RetrieveServerConfig(ct, true);
                            }
                        }
                    }
                    // Also reached when the profile could not be created or the call was
                    // cancelled; the original exception is returned.
                    return exception;
                }
            }

            // Reached on a non-OK status, a null body, or a cancellation swallowed above.
            return false;
        }

        /// <summary>
        /// Sends a set-profile request with the session's super credential, the scopes "storage_ro
        /// storage_restricted" and an empty JSON body. It returns true only on 200 OK; any
        /// exception, cancellation included, is returned as the result.
        /// </summary>
        protected async Task<ResultWithException> CreateDefaultProfile(CancellationToken ct)
        {
            using (var createProfileRequest = StorageApi.SetProfileRequest(World.GetAuthentication_Atlas().Session, World.GetAuthentication_Atlas().SuperCredential, "storage_ro storage_restricted", "{}", World.GetApplicationSystem<GameDefinitionSystem>().GameProfileSelector))
            {
                try
                {
                    var profileResponse = await World.GetAuthentication_Atlas().Session.Federation.SendRequest(createProfileRequest, ct);
                    ct.ThrowIfCancellationRequested();

                    if (profileResponse.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
                catch (OperationCanceledException e)
                {
                    return e;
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
