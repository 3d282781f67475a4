namespace EngineOnline.OnlinePlatform
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using Ixtarex;
    using Ixtarex.Logs;
    using System.Runtime.CompilerServices;
    using System.Security.Authentication;
    using System.Threading;
    using System.Threading.Tasks;
    using Ixtarex.Util;
    using Newtonsoft.Json;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Security;
    using Ixtarex.Engine;

    /// <summary>
    /// Represents a connection to an online universe
    /// </summary>
    public class Federation : IDisposable, IResponseInspector
    {
        /// <summary>
        /// Runs once, before first use of Federation. From then on the settings become the
        /// process-wide Json.NET defaults, so every JsonConvert call in the application uses these
        /// converters.
        /// </summary>
        static Federation()
        {
            // Allow to override default serialization settings not just for us but for any library/game.
            JsonConvert.DefaultSettings = GetFederationJsonSerializerSettings;
            // Outside the editor, ServicePointManager is pinned to TLS 1.2 for the whole process.
            if (!MainLoop.IsEditor)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
        }
        public static bool AcceptAllCertificatesPlease(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }
        public event Action<object, Configuration> ConfigurationReceived;

        protected virtual void OnConfigurationReceived(Configuration configuration)
        {
            ConfigurationReceived?.Invoke(this, configuration);
        }

        public event Action<object, Datacenters> DatacentersReceived;

        protected virtual void OnDatacentersReceived(Datacenters datacenters)
        {
            DatacentersReceived?.Invoke(this, datacenters);
        }

        public event Action<object, string> DatacenterChanged;

        protected virtual void OnDatacenterChanged(string newDatacenterName)
        {
            DatacenterChanged?.Invoke(this, newDatacenterName);
        }

        public string ClientId { get; set; }

        private string datacenterName;
        public string DatacenterName
        {
            get
            {
                return datacenterName;
            }
            private set
            {
                // The event fires only on a real change, so setting the same name twice raises
                // nothing.
                if (datacenterName != value)
                {
                    datacenterName = value;
                    OnDatacenterChanged(datacenterName);
                }
            }
        }

        public int DefaultTimeoutMS { get; set; }

        public string EnvironmentSwitcher { get; set; }

        /// <summary>
        /// The preferred protocol to use when communicating with the backend service
        /// </summary>
        public Protocol DefaultProtocol { get; set; }

        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private int requestRetryCount;

        /// <summary>
        /// Number of time we'll retry any failed operation.
        /// </summary>
        public int RequestRetryCount
        {
            get
            {
                return requestRetryCount;
            }
            set
            {
                requestRetryCount = value;
            }
        }

        /// <summary>
        /// True if this federation should use the default datacenter is will receive (default)
        /// False if this federation should never use a datacenter it didn't receive a direct command to use.
        /// </summary>
        public bool UseDefaultDatacenter { get; set; } = true;

        public enum Protocol
        {
            Unspecified,    // Use whatever the services want
            HTTP,           // Force use of HTTP
            HTTPS           // Force use of HTTPS 
        }
        
        private RequestHandler requestHandler;
        /// <summary>
        /// One handler per named service, created lazily and reused for every later request to that
        /// service.
        /// </summary>
        private ConcurrentDictionary<string, RequestHandler> RequestHandlerCache { get; set; } = new ConcurrentDictionary<string, RequestHandler>();

        private RequestHandler GetRequestHandler(string onlineService)
        {
            // A service equal to the default OnlineService is taken to carry a full URL and shares
            // the constructor-built handler.
            if (onlineService == default(OnlineService))
            {
                // This implies the online service is a full URL.
                return requestHandler;
            }
            return RequestHandlerCache.GetOrAdd(onlineService, (x) => CreateRequestHandler());
        }

        private ConcurrentDictionary<FedRequestMessage, bool> PendingRequest { get; set; } = new ConcurrentDictionary<FedRequestMessage, bool>();

        /// <summary>
        /// Triggered when a new request is started
        /// </summary>
        public event EventHandler<FedRequestMessage> RequestStarted;

        /// <summary>
        /// Triggered when a request is done sending and receiving (valid or not)
        /// </summary>
        public event EventHandler<FedRequestMessage> RequestEnded;

        /// <summary>
        /// Number of currently pending request, no matter if it's completed or not
        /// </summary>
        public int PendingRequestCount { get => PendingRequest.Count; }

        /// <summary>
        /// Number of pending request for a given session
        /// </summary>
        /// <param name="session">Session</param>
        /// <returns></returns>
        public int PendingRequestCountForSession(Session session) => PendingRequest.Count(request => request.Key.Session == session);

        /// <summary>
        /// The timeout default is 300000 ms, which is five minutes. A null datacenter is filled in
        /// from the preferred datacenter when the configuration is first loaded.
        /// </summary>
        public Federation(string clientId, string environmentSwitcher, string datacenter = null, int defaultTimeoutMS = 300000, int defaultRequestRetryCount = 3, Protocol defaultProtocol = Protocol.Unspecified)
        {
            // Rejects both null and empty strings. ArgumentNullException is thrown even when the
            // value is empty.
            if (string.IsNullOrEmpty(clientId)) throw new ArgumentNullException(nameof(clientId));
            if (string.IsNullOrEmpty(environmentSwitcher)) throw new ArgumentNullException(nameof(environmentSwitcher));
            this.ClientId = clientId;
            this.DatacenterName = datacenter;
            RequestRetryCount = defaultRequestRetryCount;
            DefaultTimeoutMS = defaultTimeoutMS;
            this.EnvironmentSwitcher = environmentSwitcher;
            this.DefaultProtocol = defaultProtocol;

            requestHandler = CreateRequestHandler();
        }

        /// <summary>
        /// Cancels all pending request and recreate a new cancel token.
        /// </summary>
        public void CancellAllRequests()
        {
            // Cancels the shared token and swaps in a fresh one, so service lookups started after
            // this call are not cancelled at birth.
            MoreAsync.CancelAndRenew(ref cancellationTokenSource);
        }

        /// <summary>
        /// Cancels pending requests and releases the request handlers
        /// </summary>
        public void Dispose()
        {
            if (cancellationTokenSource != null)
                MoreAsync.CancelAndDispose(ref cancellationTokenSource);
            // Handlers are disposed after cancellation so pending sends end first. Calling Dispose
            // twice disposes the handlers twice.
            requestHandler.Dispose();
            foreach (var entry in RequestHandlerCache)
            {
                entry.Value.Dispose();
            }
        }

        private static FederationJsonSerializerSettings federationJsonSerializerSettings;
        private SharedTask<Configuration> loadConfig = new SharedTask<Configuration>(true);

        /// <summary>
        /// Get (and set) general serializer settings.
        /// This is set as the default serializer settings for all the application.
        /// </summary>
        private static FederationJsonSerializerSettings GetFederationJsonSerializerSettings()
        {
            // Lazy init without a lock. Two threads racing here can build two settings objects,
            // and each works on its own.
            if (federationJsonSerializerSettings == null)
                federationJsonSerializerSettings = new FederationJsonSerializerSettings();
            return federationJsonSerializerSettings;
        }

        /// <summary>
        /// Open a new session from a user credential and a password
        /// </summary>
        /// <param name="credential">The user credential</param>
        /// <param name="password">The password of the credential. Some type of authentication require no password</param>
        /// <param name="deviceId">Current device ID. See <seealso cref="DeviceId"/></param>
        /// <param name="initialScopes">Requested scope</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>An async task that will output a new session on success</returns>
        public Task<Session> OpenSession(Credential credential,
            string password,
            string deviceId,
            IReadOnlyDictionary<string, object> deviceArgs = null,
            List<string> initialScopes = null,
            CancellationToken ct = default(CancellationToken))
        {
            return Session.GetSession(this, credential, password, deviceId, deviceArgs, initialScopes, ct);
        }

        /// <summary>
        /// Helper method to send a FedRequestMessage
        /// </summary>
        /// <param name="requestMessage">FedRequestMessage to send</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>An async task the will return the response sent by the server on success</returns>
        public async Task<HttpResponseMessage> SendRequest(FedRequestMessage requestMessage, CancellationToken ct,
            [CallerFilePath]string file = "", [CallerMemberName] string member = "", [CallerLineNumber]int line = 0)
        {
            return await SendRequest(requestMessage, HttpCompletionOption.ResponseContentRead, ct, file, member, line);
        }

        public async Task<HttpResponseMessage> SendRequest(FedRequestMessage requestMessage, HttpCompletionOption option, CancellationToken ct,
            [CallerFilePath]string file = "", [CallerMemberName] string member = "", [CallerLineNumber]int line = 0)
        {
            try
            {
                // Either the session ending or the caller's token cancels the send.
                using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(requestMessage.Session?.CancellationToken ?? CancellationToken.None, ct))
                {

                    // Registers the request before sending, and the finally block always
                    // unregisters it, so PendingRequestCount stays balanced even on failure.
                    OnRequestStarted(requestMessage);
                    HttpResponseMessage response;
                    try
                    {
                        response = await GetRequestHandler(requestMessage.Service).SendAsync(requestMessage, option, cts.Token);
                    }
                    catch (OnlineRequestFailedException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        if (e is UpgradeRequiredException || e is UpgradeRequiredException)
                            throw;

                        // Cancellation by the caller passes through unchanged. Any other
                        // cancellation, meaning the session ending or a timeout, is reported as
                        // OnlineRequestTimeout.
                        if (e is OperationCanceledException)
                        {
                            if (ct.IsCancellationRequested)
                                throw;

                            throw new OnlineRequestTimeout($"[{requestMessage?.Session?.Credential}] SendRequest cancelled: [{requestMessage?.Service}]/{requestMessage?.Path}", null, requestMessage, e);
                        }

                        // Every other failure is wrapped so callers deal with one exception type.
                        // The original is kept as the inner exception.
                        throw new OnlineRequestFailedException($"[{requestMessage?.Session?.Credential}] SendRequest failed: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters {requestMessage?.Parameters?.ToString()}",
                            null, requestMessage, e);
                    }

                    // A cancel that arrived while the response was already in hand still wins over
                    // returning it.
                    cts.Token.ThrowIfCancellationRequested(requestMessage);
                    response.EnsureSuccessStatusCode(requestMessage, file, member, line);
                    return response;
                }
            }
            finally
            {
                OnRequestEnded(requestMessage);
            }
        }

        /// <summary>
        /// Internal helper to notify the start of a request
        /// </summary>
        /// <param name="request">The request that has started</param>
        protected void OnRequestStarted(FedRequestMessage request)
        {
            PendingRequest.TryAdd(request, true);
            RequestStarted?.Invoke(this, request);
        }

        protected void OnRequestEnded(FedRequestMessage request)
        {
            PendingRequest.TryRemove(request, out var _);
            RequestEnded?.Invoke(this, request);
        }

        /// <summary>
        /// Grabs the configuration and returns its status
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>An async task that will return the status of the configuration on success.</returns>
        public async Task<Configuration.ConfigStatus> GetEveStatus(CancellationToken ct)
        {
            Configuration config = await GetConfig(ct);
            return config.Status;
        }

        /// <summary>
        /// Grabs configuration from the server.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>An async task that returns a valid Configuration on success.</returns>
        public async Task<Configuration> GetConfig(CancellationToken ct)
        {
            // The timeout applies to this caller's wait and to the load that this call starts. A
            // caller that joins a load already running only stops waiting on its own timeout.
            using (CancellationTokenSource configTimeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                configTimeout.CancelAfter(new AsyncTimeout(DefaultTimeoutMS));

                // SharedTask makes concurrent callers share a single configuration load.
                return await loadConfig.RunTask(() => LoadConfig(configTimeout.Token)).WithCancellation(true, configTimeout.Token);
            }
        }


        /// <summary>
        /// Will await a configuration.
        /// If config is already available, will return instantly.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<Configuration> WaitForConfig(CancellationToken ct)
        {
            // If loading fails, execution falls through and the task waits for a later successful
            // load by another caller, which raises ConfigurationReceived. It returns only on that
            // event or on cancellation of ct.
            try
            {
                return await GetConfig(ct);
            }
            catch { /*This catch is on purpose, any request will fail if this fails. It's normal if it fails.*/ }

            TaskCompletionSource<Configuration> tcs = new TaskCompletionSource<Configuration>();
            Action<object, Configuration> handler = (sender, congiration) => tcs.TrySetResult(congiration);
            using (ct.Register(() => tcs.TrySetCanceled()))
            {
                try
                {
                    // The handler is removed in finally so a cancelled wait leaves no handler
                    // attached to the event.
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
        /// Grabs configuration from the server
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>An async task that returns a valid Configuration on success.</returns>
        internal async Task<Configuration> LoadConfig(CancellationToken ct)
        {
            try
            {
                // The datacenter must be resolved first, because the config URL embeds
                // DatacenterName.
                await LoadDataCenter(ct);
                ct.ThrowIfCancellationRequested();
                string uri = ("config/" + ClientId + "/datacenters/" + DatacenterName + "/urls");
                using (FedRequestMessage configRequest = new FedRequestMessage(OnlineService.EnvironmentSwitcher, uri, DatacenterName, ClientId))
                {
                    try
                    {
                        var response = await SendRequest(configRequest, ct);
                        ct.ThrowIfCancellationRequested();
                        var configJson = await response.Content.ReadAsStringAsync();
                        ct.ThrowIfCancellationRequested();

                        // Subscribers are told about the configuration only after it has parsed.
                        Configuration config = new Configuration(configJson);
                        OnConfigurationReceived(config);

                        return config;
                    }
                    catch (OnlineRequestFailedException e)
                    {
                        Log.ErrorWhen(e.Response?.StatusCode == HttpStatusCode.NotFound, $"Configuration not found for client id {ClientId} on datacenter {DatacenterName}. Check the datacenter name and try again.", "Online");
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorWhen(e is IOnlineRequestException, $"Failed to load configuration for client id {ClientId} on datacenter {DatacenterName}.. Check the datacenter name and try again.", "Online");
                throw;
            }
        }

        /// <summary>
        /// Calls ListDataCenter and returns a list of current available datacenters
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>An async task that will return an object containing the list of datacenters on success. Note that the object may contain an error.</returns>
        public async Task<Datacenters> ListDatacenters(string clientId, string country = null, string overrideIpGeolocalisation = null, CancellationToken ct = default(CancellationToken))
        {
            string uri = "config/" + clientId + "/datacenters";
            using (FedRequestMessage datacenterRequest = new FedRequestMessage(OnlineService.EnvironmentSwitcher, uri, DatacenterName, ClientId))
            {
                // Parameters.TryAdd is called even when the value is null.
                datacenterRequest.Parameters.TryAdd("country", country);
                datacenterRequest.Parameters.TryAdd("override_ip_geolocalisation", overrideIpGeolocalisation);

                HttpResponseMessage response;
                try
                {
                    response = await SendRequest(datacenterRequest, ct);
                }
                catch (OnlineRequestFailedException e)
                {
                    Log.ErrorWhen(e.Response?.StatusCode == HttpStatusCode.Forbidden, $"Datacenter not found for client id {ClientId}. Check your client id and try again.", "Online");
                    throw;
                }
                var datacentersJson = await response.Content.ReadAsStringAsync();

                ct.ThrowIfCancellationRequested(datacenterRequest);

                return new Datacenters(datacentersJson);
            }
        }

        /// <summary>
        /// Grabs First favorite data center for a client
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>An async task wich termines on success.</returns>
        internal async Task LoadDataCenter(CancellationToken ct)
        {
            try
            {
                // A datacenter that is already set is used as it is, and nothing is listed.
                if (string.IsNullOrWhiteSpace(DatacenterName))
                {
                    var datacenters = await ListDatacenters(ClientId, ct: ct);
                    // If UseDefaultDatacenter is false, the list is still published but no
                    // datacenter is chosen. DatacenterName then stays empty and the caller must
                    // set it.
                    if (UseDefaultDatacenter)
                    {
                        var datacenterName = datacenters.Prefered.Name;
                        // An empty preferred name fails the load, so a blank datacenter never
                        // reaches the config URL.
                        if (string.IsNullOrEmpty(datacenterName))
                            throw new OnlineRequestFailedException("Incorrect datacenter");

                        DatacenterName = datacenters.Prefered.Name;
                    }
                    OnDatacentersReceived(datacenters);
                }
            }
            catch (Exception e)
            {
                Log.ErrorWhen(e is IOnlineRequestException, $"Failed to load datacenter for client id {ClientId}. Check your client id and try again.", "Online");
                throw;
            }
        }

        /// <summary>
        /// Locates a Service URL.
        /// </summary>
        /// <param name="service">Online service entity.</param>
        /// <param name="protocol">The preferred protocol for the online service</param>
        /// <param name="ct">The cancellation token</param>
        /// <returns>An async task wich termines on success with the url of the service</returns>
        private async Task<string> LocateServiceTask(OnlineService service, Protocol protocol = Protocol.Unspecified, CancellationToken ct = default(CancellationToken))
        {
            try
            {
                // The environment switcher address is the constructor argument and is never looked
                // up.
                if (service == OnlineService.EnvironmentSwitcher)
                {
                    return EnvironmentSwitcher;
                }

                // Non-federation services are read from the loaded configuration. Federation
                // services are asked for through the discovery service.
                if (!service.IsFedService)
                {
                    var config = await GetConfig(ct);

                    if (!config.Services.ContainsKey(service))
                    {
                        throw new OnlineRequestFailedException($"Invalid online configuration. Config does not contain service [{service}]");
                    }
                   
                    // A protocol given per call overrides DefaultProtocol. Unspecified falls back
                    // to DefaultProtocol.
                    return FormatUri(config.Services[service].ToString(), protocol == Protocol.Unspecified ? DefaultProtocol : protocol);
                }

                using (FedRequestMessage request = LocateRequest(service))
                {
                    HttpResponseMessage response = await SendRequest(request, ct);
                    string adress = await response.Content.ReadAsStringAsync();
                    adress = FormatUri(adress, protocol == Protocol.Unspecified ? DefaultProtocol : protocol);
                    return adress;
                }
            }
            catch (Exception)
            {

                // A failed lookup is removed from the cache, so the next call looks it up again
                // instead of getting the cached failure.
                DropCachedService(service);
                throw;
            }
        }

        internal void DropCachedService(OnlineService service)
        {
            if (service == default(OnlineService))
                return;
            ServicesCache.TryRemove(service, out var _);
        }

        /// <summary>
        /// Contains matching between service names and their locations.
        /// </summary>
        private ConcurrentDictionary<string, SharedTask<string>> ServicesCache { get; set; } = new ConcurrentDictionary<string, SharedTask<string>>();

        public async Task<string> LocateService(OnlineService service, Protocol protocol = Protocol.Unspecified, CancellationToken ct = default(CancellationToken))
        {
            // Each service has one cached SharedTask, so a successful address is reused until
            // DropCachedService removes it.
            SharedTask<string> task = ServicesCache.GetOrAdd(service, new SharedTask<string>(true));
            // The lookup runs on the federation-wide token and not on ct. One caller cancelling
            // only stops its own wait, and the shared lookup keeps going for the others.
            return await task.RunTask(() => LocateServiceTask(service, protocol, cancellationTokenSource.Token)).WithCancellation(true, ct);
        }

        private FedRequestMessage LocateRequest(OnlineService service)
        {
            var req = new FedRequestMessage(OnlineService.Discovery, $"locate/{service}", DatacenterName, ClientId);
            req.Parameters.Add("client_id", ClientId);
            return req;
        }

        public static string FormatUri(string uri, Protocol protocol = Protocol.Unspecified, bool preservePort = true)
        {
            UriBuilder sbuilder = new UriBuilder(uri.StartsWith("http") ? uri : ("https://" + uri));

            // Port -1 means no explicit port. 80 and 443 count as default, so they are replaced
            // when the scheme is forced.
            bool isUsingDefaultPort = sbuilder.Port == 80 || sbuilder.Port == 443 || sbuilder.Port == -1;

            if (protocol != Protocol.Unspecified && (isUsingDefaultPort || !preservePort))
            {
                // A specific protocol was requested, apply it with its default port unless a custom port must be preserved
                sbuilder.Scheme = protocol.ToString().ToLower(); // The .ToLower is important!
                sbuilder.Port = -1;
            }

            // The trailing slash is removed, so paths can be appended as "/path".
            return sbuilder.Uri.AbsoluteUri.TrimEnd('/');
        }

        private RequestHandler CreateRequestHandler()
        {
            HttpClientHandler clientHandler = CreateDefaultHandler();
            FedRequestHandler handler = new FedRequestHandler(clientHandler, this);
            var hc = new HttpClient(handler);
            // The HttpClient timeout is switched off. Timeouts are applied through cancellation
            // tokens instead, as in GetConfig.
            hc.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            // This federation is the response inspector, so Inspect decides retry or abort. The 5
            // is passed to RequestHandler as is.
            return new RequestHandler(hc, new IResponseInspector[] { this }, 5);
        }

        private static HttpClientHandler CreateDefaultHandler()
        {
            HttpClientHandler defaultHandler;
            try
            {
                // The editor uses the platform's default handler. Builds pin TLS 1.2 and fall back
                // to the default on runtimes where SslProtocols is not implemented.
                if (MainLoop.IsEditor)
                {
                    defaultHandler = new HttpClientHandler();
                }
                else
                {
                    defaultHandler = new HttpClientHandler
                    {
                        SslProtocols = SslProtocols.Tls12
                    };
                }
            }
            catch (System.NotImplementedException)
            {
                defaultHandler = new HttpClientHandler();
            }
            return defaultHandler;
        }

        public async Task<bool> CheckIfUserExists(CancellationToken ct, Credential cred)
        {
            bool found = false;
            string credential = cred.ToUrlEncodedString();
            string path = $"users/{credential}";
            using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // Sent with no session because it runs before login, so client_id is added by
                // hand.
                using (FedRequestMessage request = new FedRequestMessage(OnlineService.Authentication, path, null)) //null because this must be done before opening a session
                {
                    request.Parameters["client_id"] = ClientId;
                    var response = await SendRequest(request, cts.Token);   // Allow the task to be canceled without having to write try/catch blocks in the caller code
                    // Any status that passes SendRequest other than 200 counts as not found.
                    found = (response?.StatusCode == HttpStatusCode.OK);
                }
            }
            return found;
        }

        /// <summary>
        /// Per-request retry state. Each kind of recovery is tried at most once for a single
        /// request.
        /// </summary>
        public class FedRetryInspectorState : ResponseInspectorState
        {
            internal bool ServiceRefreshed = false;
            internal bool TokenRefreshed = false;
        }

        public ResponseInspectorState GetInitialState()
        {
            return new FedRetryInspectorState();
        }

        public InspectionResult Inspect(ResponseInspectorState state, HttpRequestMessage request, HttpResponseMessage response, Exception exception)
        {
            if (request is FedRequestMessage fedRequest)
            {
                // With no response, the code starts as ServiceUnavailable. If the exception is a
                // WebException carrying an HTTP response, its status code is used instead.
                var code = response?.StatusCode ?? HttpStatusCode.ServiceUnavailable;
                if ((exception?.InnerException ?? exception) is WebException webException && webException.Response is HttpWebResponse httpResponse) // Translate exceptions into potential response codes
                {
                    code = httpResponse.StatusCode;
                }
                else if (exception != null)
                {
                    switch (exception)
                    {
                        case TimeoutException _:
                        case WebException _:
                            return InspectionResult.Retry;
                        // Transport I/O failures, such as a dropped connection, are retried. Other
                        // HttpRequestExceptions fail at once.
                        case System.Net.Http.HttpRequestException _ when exception.InnerException != null && exception.InnerException is System.IO.IOException:
                            return InspectionResult.Retry;
                        default:
                            return InspectionResult.ThrowException;
                    }
                }

                if (response == null)
                    return InspectionResult.Retry;

                FedRetryInspectorState fedState = state as FedRetryInspectorState;

                switch (code)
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
                        // Server errors retry every time. Only the first one also drops the cached
                        // address so it is looked up again.
                        if (!fedState.ServiceRefreshed)
                        {
                            // The switcher and discovery addresses are not dropped, because the
                            // locate cache is not used for them.
                            if (fedRequest.Service != OnlineService.EnvironmentSwitcher && fedRequest.Service != OnlineService.Discovery)
                            {
                                DropCachedService(fedRequest.Service);
                            }
                            fedState.ServiceRefreshed = true;
                        }
                        return InspectionResult.Retry;

                    case HttpStatusCode.Unauthorized:
                        // A 401 from authorize itself means bad credentials. Refreshing the token
                        // cannot fix that.
                        if (fedRequest.Path == "authorize")
                        {
                            return InspectionResult.Abort;
                        }
                        if (!fedRequest.Parameters.ContainsKey("access_token"))
                        {
                            throw new OnlineRequestFailedException("Unauthorize. Did you forget to supply an access token ? Make sure you set the session when creating the FedRequest", response, fedRequest, exception);
                        }
                        if (fedRequest.Session != null && !fedState.TokenRefreshed) // Try to refresh the token once. If it fails again, we have to leave.
                        {
                            // The session's token is reset once, so the retry can send a new
                            // token. A second 401 aborts.
                            fedRequest.Session.ResetToken();
                            fedState.TokenRefreshed = true;
                            return InspectionResult.Retry;
                        }
                        else
                        {
                            return InspectionResult.Abort;
                        }

                    default:
                        return InspectionResult.Abort;
                }
            }
            else
            {
                return InspectionResult.Ok;
            }
        }

        private ConcurrentDictionary<Type, Service> services = new ConcurrentDictionary<Type, Service>();
        public T GetService<T>() where T : Service
        {
            // Check-then-set is not atomic. Concurrent first calls can create two instances, and
            // callers may get different ones.
            if (!services.ContainsKey(typeof(T)))
            {
                services[typeof(T)] = SuperActivator.CreateInstance(typeof(T), new object[] { this }) as Service;
            }
            return services[typeof(T)] as T;
        }
    }
}
