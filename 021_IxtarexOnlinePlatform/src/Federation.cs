/*
 * Connects a client to the online platform and sends its HTTP requests. Loading the configuration
 * first resolves a datacenter: the configured name is used, or the server's preferred one when
 * none is set. It then fetches that datacenter's service URLs from the EnvironmentSwitcher
 * service. LocateService turns a service name into a base URL, either from that configuration or
 * through the Discovery service, and caches one shared lookup per service name. SendRequest passes
 * every FedRequestMessage through a RequestHandler that consults Inspect for retries, and it
 * tracks in-flight requests. On failed responses, Inspect drops cached service URLs and resets
 * session tokens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex;
using Ixtarex.Util;
using Session = EngineOnline.OnlinePlatform.Session;

namespace EngineOnline.OnlinePlatform
{
    public class Federation : IDisposable, IResponseInspector
    {
        /// <summary>
        /// Federation-wide token handed to every service lookup in LocateService;
        /// CancellAllRequests cancels it and Dispose cancels and disposes it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();


        /// <summary>
        /// Keyed by the service's string form, each entry holds the shared lookup of that service's
        /// base URL; DropCachedService removes an entry so the next LocateService call runs a fresh
        /// lookup.
        /// </summary>
        private ConcurrentDictionary<string, SharedTask<string>>  ServicesCache { get; set; } = new ConcurrentDictionary<string, SharedTask<string>>();

        public bool                                                         UseDefaultDatacenter {get; set;} = true;
        /// <summary>
        /// Used as a concurrent set of in-flight requests: only the keys matter, every stored value
        /// is true.
        /// </summary>
        private ConcurrentDictionary<FedRequestMessage, bool>               PendingRequest {get; set;} = new ConcurrentDictionary<FedRequestMessage, bool>();
        /// <summary>
        /// Every GetConfig call routes its LoadConfig run through this one shared task.
        /// </summary>
        private SharedTask<Configuration>                                   loadConfig = new SharedTask<Configuration>(Retry:true);
        /// <summary>
        /// One lazily created instance per Service subtype, filled by GetService.
        /// </summary>
        private ConcurrentDictionary<Type, Service>                         services = new ConcurrentDictionary<Type, Service>();
        private string                                                      datacenterName;
        private int requestRetryCount;
        private RequestHandler requestHandler;
        private static FederationJsonSerializerSettings federationJsonSerializerSettings;

        
        /// <summary>
        /// Per-request retry flags created by GetInitialState; Inspect uses them so the cache drop
        /// and the token reset happen at most once for a given state object.
        /// </summary>
        public class FedRetryInspectorState : ResponseInspectorState {
            internal bool ServiceRefreshed ;
            internal bool TokenRefreshed ;
        }


        public event Action<object, Configuration> ConfigurationReceived;
        protected virtual void OnConfigurationReceived(Configuration configuration) {
            ConfigurationReceived?.Invoke(this, configuration);
        }

        public event Action<object, Datacenters> DatacentersReceived;
        protected virtual void OnDatacentersReceived(Datacenters datacenters) {
            DatacentersReceived?.Invoke(this, datacenters);
        }


        public event Action<object, string> DatacenterChanged;
        protected virtual void OnDatacenterChanged(string newDatacenterName) {
            DatacenterChanged?.Invoke(this, newDatacenterName);
        }

        public string ClientId { get; set; }
        /// <summary>
        /// Only the constructor and LoadDataCenter assign this, and DatacenterChanged fires only
        /// when the new value differs from the old one.
        /// </summary>
        public string DatacenterName
        {
            get => datacenterName;
            private set
            {
                if (datacenterName != value)
                {
                    datacenterName = value;
                    Log.Info("Setting datacenter to :"+datacenterName);
                    OnDatacenterChanged(datacenterName);
                }
            }
        }

        public int DefaultTimeoutMS { get; set; }
        /// <summary>
        /// Address returned unchanged when the EnvironmentSwitcher service itself is located.
        /// </summary>
        public string EnvironmentSwitcher { get; set; }
        public Protocol DefaultProtocol { get; set; }
        
        public int RequestRetryCount
        {
            get => requestRetryCount;
            set => requestRetryCount = value;
        }

        /// <summary>
        /// Unspecified (0) means "fall back to DefaultProtocol"; the other names, lowercased,
        /// become the URI scheme in FormatUri.
        /// </summary>
        public enum Protocol
        {
            Unspecified = 0,
            HTTP,
            HTTPS
        }

        /// <summary>
        /// Runs once before Federation is first used and changes process-wide state: every
        /// Newtonsoft default serializer gets the federation settings, and every
        /// ServicePointManager TLS check uses the callback below.
        /// </summary>
        static Federation()
        {
            JsonConvert.DefaultSettings = GetFederationJsonSerializerSettings;
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertificatesPlease;
        }

        /// <summary>
        /// Returns true only when the SSL policy check reported no errors, so any certificate
        /// failing standard validation is rejected.
        /// </summary>
        public static bool AcceptAllCertificatesPlease(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// The default timeout is 5 * 60 * 1000 = 300000 ms (five minutes); a null datacenter
        /// leaves DatacenterName empty so LoadDataCenter later asks the server for the preferred
        /// one.
        /// </summary>
        public Federation(string clientId, string environmentSwitcher, string datacenter = null,
            int defaultTimeoutMS = 5 * 60 * 1000, int defaultRequestRetryCount = 3, Protocol defaultProtocol = Protocol.Unspecified)
        {
            if (String.IsNullOrEmpty(clientId)) { throw new ArgumentNullException(nameof(clientId)); }
            if (String.IsNullOrEmpty(environmentSwitcher)) { throw new ArgumentNullException(nameof(environmentSwitcher)); }

            ClientId = clientId;
            DatacenterName = datacenter;
            RequestRetryCount = defaultRequestRetryCount;
            DefaultTimeoutMS = defaultTimeoutMS;
            EnvironmentSwitcher = environmentSwitcher;
            DefaultProtocol = defaultProtocol;

            // The retry count is passed as an int here, so RequestHandler keeps the constructor's
            // value and later RequestRetryCount changes do not reach it.
            CreateRequestHandler();
        }


        public event EventHandler<FedRequestMessage> RequestStarted;
        public event EventHandler<FedRequestMessage> RequestEnded;

        public int PendingRequestCount => PendingRequest.Count;

        /// <summary>
        /// Matches sessions by reference identity, not by equality.
        /// </summary>
        public int PendingRequestCountForSession(Session session)
        {
            return PendingRequest.Count(request => ReferenceEquals(request.Key.Session,session));
        }

        /// <summary>
        /// SendRequest does not link this token, so only requests issued inside a service lookup
        /// see this cancellation.
        /// </summary>
        public void CancellAllRequests()
        {
            Log.Debug(nameof(CancellAllRequests));
            MoreAsync.CancelAndRenew(ref cancellationTokenSource);
        }
        public void Dispose()
        {
            Log.Debug("Disposing federation");
            if (cancellationTokenSource != null)
            {
                MoreAsync.CancelAndDispose(ref cancellationTokenSource);
            }

            requestHandler.Dispose();
        }
        
        /// <summary>
        /// Creates the settings once and then returns that same instance, so all default
        /// serializers share one converter set.
        /// </summary>
        private static FederationJsonSerializerSettings GetFederationJsonSerializerSettings()
        {
            if (federationJsonSerializerSettings == null)
            {
                federationJsonSerializerSettings = new FederationJsonSerializerSettings();
            }

            return federationJsonSerializerSettings;
        }

        public Task<Session> OpenSession(Credential credential, string password, string deviceId,
            IReadOnlyDictionary<string, object> deviceArgs = null, List<string> initialScopes = null,
            CancellationToken ct = default)
        {
            return Session.GetSession(this, credential, password, deviceId,deviceArgs,initialScopes,  ct);
        }

        public Task<SessionForUser> OpenSessionForUser(Credential credential, string password, Credential forUserCredential, string deviceId= null,
            IReadOnlyDictionary<string,object> deviceArgs = null, List<string> initialScopes = null, CancellationToken ct = default)
        {
            return SessionForUser.GetSessionForUser(this, credential, password, forUserCredential, deviceId, deviceArgs, initialScopes, ct);
        }

        
        /// <summary>
        /// Forwards with ResponseContentRead, so the body is fully buffered before the response is
        /// returned; the caller-info arguments only feed the log lines.
        /// </summary>
        public async Task<HttpResponseMessage> SendRequest(FedRequestMessage requestMessage, CancellationToken ct, [CallerFilePath]string file="", [CallerMemberName]string member="", [CallerLineNumber]int line=0)
        {
            return await SendRequest(requestMessage, HttpCompletionOption.ResponseContentRead, ct, file, member, line);
        }

        /// <summary>
        /// Cancellation comes from the request's session token linked with ct. OnRequestStarted and
        /// OnRequestEnded bracket the call, so PendingRequest counts stay right even on failure. A
        /// cancellation caused by ct is rethrown as is, while any other cancellation, such as the
        /// session's, becomes OnlineRequestTimeout. Any other failure is wrapped in
        /// OnlineRequestFailedException, and Upgrade exceptions pass through unwrapped.
        /// </summary>
        public async Task<HttpResponseMessage> SendRequest(FedRequestMessage requestMessage, HttpCompletionOption option, CancellationToken ct, [CallerFilePath]string file="", [CallerMemberName]string member="", [CallerLineNumber]int line=0)
        {
            HttpResponseMessage response = null;

            try
            {
                // A request without a session links against CancellationToken.None, so only ct can
                // cancel it.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(requestMessage.Session?.CancellationToken ?? System.Threading.CancellationToken.None,ct))
                {
                    Log.Info($"[{requestMessage?.Session?.Credential}] Send http request: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters {requestMessage?.Parameters}\n", "Online", null, null, file, member, line);
                    OnRequestStarted(requestMessage);

                    try
                    {
                        response = await requestHandler.SendAsync(requestMessage, option, cts.Token);
                    }
                    catch (OnlineRequestFailedException e)
                    {
                        Log.Error($"[{requestMessage?.Session?.Credential}] SendRequest failed: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters {requestMessage?.Parameters}", "Online", null, e, file, member, line);
                        throw;
                    }
                    catch (Exception e)
                    {
                        if (e is UpgradeRequiredException || e is UpgradeRequiredException)
                            throw;
                        // Example: the caller's ct still live but the session's token cancelled,
                        // so ct.IsCancellationRequested is false and the caller gets
                        // OnlineRequestTimeout instead of OperationCanceledException.
                        if (e is OperationCanceledException)
                        {
                            Log.Error($"[{requestMessage?.Session?.Credential}] SendRequest cancelled: [{requestMessage?.Service}]/{requestMessage?.Path}", "Online", null, null, file, member, line);
                            if (ct.IsCancellationRequested)
                                throw;
                            throw new OnlineRequestTimeout($"[{requestMessage?.Session?.Credential}] SendRequest cancelled: [{requestMessage?.Service}]/{requestMessage?.Path}", (HttpResponseMessage)null, requestMessage, e);
                        }

                        Log.Error($"[{requestMessage?.Session?.Credential}] SendRequest failed: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters {requestMessage?.Parameters}", "Online", null, e, file, member, line);
                        throw new OnlineRequestFailedException($"[{requestMessage?.Session?.Credential}] SendRequest failed: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters {requestMessage?.Parameters}", (HttpResponseMessage)null, requestMessage, e);
                    }
                    
                    // A response that arrived after the linked token was cancelled is discarded by
                    // throwing here.
                    cts.Token.ThrowIfCancellationRequested(requestMessage);
                    Log.Info($"[{requestMessage.Session?.Credential}] Receive http response: {response}", "Online", null, null, file, member, line);
                    // Only a response that passes this status check is returned; the caller owns
                    // and must dispose it.
                    response.EnsureSuccessStatusCode(requestMessage,file,member,line);
                    return response;
                }
            }
            finally
            {
                OnRequestEnded(requestMessage);
            }
        }

        protected void OnRequestStarted(FedRequestMessage request)
        {
            // TryAdd ignores a request that is already registered, so sending the same message
            // twice keeps one entry.
            PendingRequest.TryAdd(request,true);
            RequestStarted?.Invoke(this,request);

        }
        protected void OnRequestEnded(FedRequestMessage request) 
        {
            PendingRequest.TryRemove(request, out var _);
            RequestEnded?.Invoke(this,request);
        }

        /// <summary>
        /// Removing the entry forces the next LocateService call to locate the service again; the
        /// default OnlineService value is skipped.
        /// </summary>
        internal void DropCachedService(OnlineService service)
        {
            if ((string)service == (string)default(OnlineService))
                return;
            ServicesCache.TryRemove(service, out var _);
        }

        public async Task<Configuration.ConfigStatus> GetEveStatus(CancellationToken ct)
        {
            return (await GetConfig(ct)).Status;
        }

        /// <summary>
        /// Each call bounds its own wait to DefaultTimeoutMS, linked with ct; the configuration
        /// itself comes from the shared loadConfig task.
        /// </summary>
        public async Task<Configuration> GetConfig(CancellationToken ct)
        {
            
            using (var cancellationToken = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                cancellationToken.CancelAfter(new AsyncTimeout(DefaultTimeoutMS));
                return await loadConfig.RunTask(() => LoadConfig(cancellationToken.Token)).WithCancellation(move:true,cancellationToken.Token);
            }
        } 
        /// <summary>
        /// Tries one normal load, and on any failure waits for the next ConfigurationReceived
        /// raised by another successful LoadConfig. It therefore completes only when some later
        /// load succeeds or ct is cancelled; an already cancelled ct cancels at once through
        /// Register. The handler is always unsubscribed in finally.
        /// </summary>
        public async Task<Configuration> WaitForConfig(CancellationToken ct)
        {
            try
            {
                return await GetConfig(ct);
            }
            catch
            {
            }
            TaskCompletionSource<Configuration> tcs = new TaskCompletionSource<Configuration>();
            Action<object, Configuration> handler = (sender, congiration) => { tcs.TrySetResult(congiration);};
            using (ct.Register(() => { tcs.TrySetCanceled();}))
            {
                try
                {
                    ConfigurationReceived += handler;
                    return await tcs.Task;
                }
                finally
                {
                    ConfigurationReceived -= handler;    
                }
            }
            
        }

        /// <summary>
        /// Resolves the datacenter first so the URI is complete. Example: ClientId "abc" with
        /// datacenter "eu" sends "config/abc/datacenters/eu/urls" to the EnvironmentSwitcher
        /// service. ConfigurationReceived is raised before returning, which is what wakes any
        /// WaitForConfig caller; on failure both catch blocks only log and rethrow.
        /// </summary>
        internal async Task<Configuration> LoadConfig(CancellationToken ct)
        {
            try
            {
                await LoadDataCenter(ct);
                ct.ThrowIfCancellationRequested();

                Log.Debug($"LoadConfig for {ClientId} on {DatacenterName}");
                string uri                                          = $"config/{ClientId}/datacenters/{DatacenterName}/urls";
                using (FedRequestMessage configRequest              = new FedRequestMessage(OnlineService.EnvironmentSwitcher, uri,DatacenterName,ClientId))
                {
                    try
                    {
                        var responseMessage               = await SendRequest(configRequest,  ct);
                        ct.ThrowIfCancellationRequested();
                        string responseContent            = await responseMessage.Content.ReadAsStringAsync();
                        ct.ThrowIfCancellationRequested();
                        Log.Debug($"Received config: {responseContent}");
                        var configuration = new Configuration(responseContent);
                        OnConfigurationReceived(configuration);
                        return configuration;
                    }
                    catch (OnlineRequestFailedException e)
                    {
                        // A 404 here means the server has no configuration for this client and
                        // datacenter pair.
                        Log.ErrorWhen(e.Response?.StatusCode == HttpStatusCode.NotFound, "Configuration not found for client id " + ClientId + " on datacenter " + DatacenterName + ". Check the datacenter name and try again.");
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorWhen(e is IOnlineRequestException, "Failed to load configuration for client id " + ClientId +
                             " on datacenter " + DatacenterName + ".. Check the datacenter name and try again.");
                throw;
            }
            
        }

        /// <summary>
        /// Reads datacenters for the given clientId through the EnvironmentSwitcher service;
        /// country and overrideIpGeolocalisation are added as query parameters even when null, and
        /// a 403 is logged as an unknown client id.
        /// </summary>
        public async Task<Datacenters> ListDatacenters(string clientId,string country = null,string overrideIpGeolocalisation = null,CancellationToken ct = default (CancellationToken))
        {
            HttpResponseMessage response = null;
            string path = $"config/{clientId}/datacenters";
            using (FedRequestMessage datacenterRequest = new FedRequestMessage(OnlineService.EnvironmentSwitcher, path, DatacenterName, ClientId))
            {
                datacenterRequest.Parameters.TryAdd("country",country);
                datacenterRequest.Parameters.TryAdd("override_ip_geolocalisation",overrideIpGeolocalisation);
                try
                {
                     response = await SendRequest(datacenterRequest,ct);
                }
                catch (OnlineRequestFailedException e)
                {
                    Log.ErrorWhen(e.Response?.StatusCode == HttpStatusCode.Forbidden, "Datacenter not found for client id " + ClientId+ ". Check your client id and try again.");
                    throw;
                }
                var responseContent               = await response.Content.ReadAsStringAsync();
                ct.ThrowIfCancellationRequested(datacenterRequest);
                Log.Debug($"Received datatenters: {responseContent}");
                return new Datacenters(responseContent);
            }
        }
        
        /// <summary>
        /// Does nothing once DatacenterName is set. When it is blank and UseDefaultDatacenter is
        /// true, it adopts the server's preferred datacenter, and an empty preferred name throws.
        /// With UseDefaultDatacenter false the name stays blank, only DatacentersReceived fires,
        /// and LoadConfig proceeds with an empty datacenter segment.
        /// </summary>
        internal async Task LoadDataCenter(CancellationToken ct)
        {
            Log.Debug($"LoadDataCenter");

            try
            {
                if (String.IsNullOrWhiteSpace(DatacenterName))
                {
                    var datacenter             = await ListDatacenters(ClientId, null, null, ct);
                    if (UseDefaultDatacenter)
                    {
                        if (string.IsNullOrEmpty(datacenter.Prefered.Name))
                        {
                            throw new OnlineRequestFailedException("Incorrect datacenter",(HttpResponseMessage)null,null);
                        }
                        DatacenterName = datacenter.Prefered.Name;
                        Log.Debug("Default datacenter is [" + DatacenterName + "]");
                    }
                    OnDatacentersReceived(datacenter);
                }
            }
            catch (Exception e)
            {
               Log.ErrorWhen(e is IOnlineRequestException,"Failed to load datacenter for client id " + ClientId+ ". Check your client id and try again.");
               throw;
            }
        }

        /// <summary>
        /// Resolves a URL in one of three ways. The EnvironmentSwitcher service gets its
        /// constructor address, unformatted. A non-federation service reads its entry from the
        /// configuration. A federation service asks Discovery with "locate/{service}". On any
        /// failure the cache entry is dropped so the failed shared task is not reused, and the
        /// exception is rethrown.
        /// </summary>
        private async Task<string> LocateServiceTask(OnlineService service, Protocol protocol = Protocol.Unspecified, CancellationToken ct = default(CancellationToken))
        {
            try
            {     
                if ((string)service == OnlineService.EnvironmentSwitcher)
                    return EnvironmentSwitcher;
                if (!service.IsFedService)
                {
                    Configuration config = await GetConfig(ct);
                    if (!config.Services.ContainsKey(service))
                    {
                        throw new OnlineRequestFailedException($"Invalid online configuration. Config does not contain service [{service}]", (HttpResponseMessage)null, null);
                    }
                    // A protocol of Unspecified (0) falls back to DefaultProtocol before
                    // formatting.
                    string uri = FormatUri(config.Services[service].ToString(), (int)protocol == 0 ? DefaultProtocol : protocol);
                    Log.Debug($"Service [{service}] located. Caching adress : {uri}");
                    return uri;
                }

                using (var request = LocateRequest(service))
                {
                    var response            = await SendRequest(request, ct);
                    string locatedUriString = await response.Content.ReadAsStringAsync();
                    locatedUriString = FormatUri(locatedUriString, (int)protocol == 0 ? DefaultProtocol : protocol);
                    Log.Debug($"Service [{service}] located. Caching adress : {locatedUriString}");
                    return locatedUriString;
                }
            }
            catch (Exception e)
            {
                DropCachedService(service);
                Log.Error($"LocateService [{service}] failed", exception:e);
                throw;
            }
        }

        /// <summary>
        /// Runs a task that yields the given url through the service's cache entry so LocateService
        /// can answer from it; the task is not awaited.
        /// </summary>
        public void CacheService(OnlineService service,String url)
        {
            Log.Debug($"CacheService [{service}] : url : {url}");
            ServicesCache.GetOrAdd(service, new SharedTask<string>(Retry:true))
                .RunTask(async () => url).FireAndForgetTask();
        }

        /// <summary>
        /// GetOrAdd keeps one shared lookup per service name, so concurrent callers share it. The
        /// lookup runs with the federation-wide token, while ct is handed only to WithCancellation.
        /// </summary>
        public async Task<string> LocateService(OnlineService service, Protocol protocol = Protocol.Unspecified,CancellationToken ct = default (CancellationToken))
        {
            Log.Debug($"LocateService [{service}]");
            return await ServicesCache
                .GetOrAdd(service, new SharedTask<string>(Retry:true))
                .RunTask(() => LocateServiceTask(service, protocol, cancellationTokenSource.Token))
                .WithCancellation(move:true,ct);
        }

        /// <summary>
        /// Discovery request for "locate/{service}" that also carries client_id as a query
        /// parameter.
        /// </summary>
        private FedRequestMessage LocateRequest(OnlineService service)
        {
            return new FedRequestMessage(OnlineService.Discovery,$"locate/{service}",DatacenterName,ClientId)
            {
                 Parameters = { { "client_id", ClientId } }
            };
        }

        public static string FormatUri(string uri,Protocol protocol = Protocol.Unspecified, bool preservePort= true)
        {
            UriBuilder uriBuilder = new UriBuilder(uri.StartsWith("http")?uri:$"https://{uri}");
            bool hasStandardPort = uriBuilder.Port == 80 || uriBuilder.Port == 443 || uriBuilder.Port==-1;
            if (protocol != Protocol.Unspecified)
            {
                if (hasStandardPort || !preservePort)
                {
                    uriBuilder.Scheme = protocol.ToString().ToLower(); 
                    uriBuilder.Port = -1; //remove port altogether
                }
            }

            return uriBuilder.Uri.AbsoluteUri.TrimEnd('/') ;
        }


        /// <summary>
        /// HttpClient's own timeout is disabled, so any time limit comes from the tokens or the
        /// handlers; this Federation is the only inspector, so Inspect alone decides retries.
        /// </summary>
        private void CreateRequestHandler()
        {
            var httpClient = new HttpClient(new FedRequestHandler(new HttpClientHandler(), this));
            httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;

            requestHandler = new RequestHandler(httpClient, new IResponseInspector[] {this}, RequestRetryCount);
        }

        
        /// <summary>
        /// The credential is URL-encoded into "users/{...}" and sent without a session. A 200
        /// yields true, a 404 is caught and yields false, and other failures propagate to the
        /// caller.
        /// </summary>
        public async Task<bool> CheckIfUserExists(CancellationToken ct, Credential cred)
        {
            bool exists = false;
            string encrypted = cred.ToUrlEncodedString();
            string path = $"users/{encrypted}";

            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                using (var request = new FedRequestMessage(OnlineService.Authentication,path,null))
                {
                    request.Parameters["client_id"] = ClientId;
                    try
                    {
                        exists = (await SendRequest(request,cts.Token))?.StatusCode == HttpStatusCode.OK;
                    }
                    catch (OnlineRequestFailedException e) when (e.Response?.StatusCode == HttpStatusCode.NotFound)
                    {
                        exists = false;
                    }
                }
            }

            return exists;
        }



        /// <summary>
        /// Gives each request a fresh state with both flags false.
        /// </summary>
        public ResponseInspectorState GetInitialState()
        {
            return new FedRetryInspectorState();
        }

        /// <summary>
        /// Requests that are not FedRequestMessage always pass. Timeout and Web exceptions are
        /// retried and other exceptions are thrown; a missing response is retried. 200, 201, 202
        /// and 302 pass, and any status the switch does not handle aborts.
        /// </summary>
        public InspectionResult Inspect(ResponseInspectorState state, HttpRequestMessage request, HttpResponseMessage response, Exception exception)
        {
            FedRequestMessage fedRequest = request as FedRequestMessage;
            if (fedRequest == null)
            {
                 return InspectionResult.Ok;
            }

            if (exception != null)
            {
                if (exception is TimeoutException || exception is WebException)
                {
                    return InspectionResult.Retry;
                }
                
                return InspectionResult.ThrowException ;
            }
            
            if (response == null)
            {
                return InspectionResult.Retry;
            }
        
            // The cast assumes the state came from GetInitialState.
            var fedState = state as FedRetryInspectorState;
    
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.Accepted:
                case HttpStatusCode.Found:
                    return InspectionResult.Ok;
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                    // Example: a 503 on a located service drops its cached URL only the first
                    // time, so the retry locates it again; later 5xx retries keep the URL.
                    // EnvironmentSwitcher and Discovery addresses are never dropped. Retry is
                    // returned every time, and the retry limit lies with RequestHandler.
                    if (!fedState.ServiceRefreshed)
                    {
                        if ((string)fedRequest.Service != OnlineService.EnvironmentSwitcher && (string)fedRequest.Service != OnlineService.Discovery)
                        {
                            DropCachedService(fedRequest.Service);
                        }
                        fedState.ServiceRefreshed = true;
                    }
                
                    return InspectionResult.Retry;
                case HttpStatusCode.Unauthorized:
                    // A 401 on "authorize" aborts at once. A request without an access_token
                    // parameter throws. Otherwise the session token is reset and the request
                    // retried once, and a second 401 falls through to Abort.
                    if (fedRequest.Path == "authorize")
                    {
                        return InspectionResult.Abort;
                    }
                
                    if (!fedRequest.Parameters.ContainsKey("access_token"))
                    {
                        throw new OnlineRequestFailedException("Unauthorize. Did you forget to supply an access token ? Make sure you set the session when creating the FedRequest", response, fedRequest);
                    }

                    if (fedRequest.Session != null && !fedState.TokenRefreshed)
                    {
                        fedRequest.Session.ResetToken();
                        fedState.TokenRefreshed = true;
                        return InspectionResult.Retry;
                    } 
                    break;
            }
            return InspectionResult.Abort;
        }
    
        /// <summary>
        /// Creates the service on first request for type T, passing this Federation to its
        /// constructor, and returns the same instance afterwards.
        /// </summary>
        public T GetService<T>() where T : Service
        {
            if (!services.ContainsKey(typeof(T)))
            {
                services[typeof(T)] = SuperActivator.CreateInstance(typeof(T), new object[] { this }) as Service;  // better than "new T();"  because no constraint on ctr !
            }
            return services[typeof(T)] as T;
        }
    }

    


}
