/*
 * Keeps the state of one signed-in user against a federation of online services: credential,
 * password, device id, cached access tokens, known bans, per-type services and cached account
 * info. Open gets an access token for the auth and initial scopes through GetAccessToken, then
 * fills FedId from the account info when the credential is not already a fed_id. Each JSON call
 * goes through JsonRequest, which ties the caller's token to the session-wide cancellation source,
 * sends through Federation and parses the body. Close drops the tokens and the account cache and
 * hands the cancellation source to MoreAsync.CancelAndRenew. The Get…Request builders shape the
 * authentication-service requests that the other parts of the class send.
 */
using Ixtarex;
using Ixtarex.Atlas;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace EngineOnline.OnlinePlatform
{
    public partial class Session
    {
        public bool IsReadOnly { get; protected set; }
        public Credential Credential { get; private set; }
        public Credential FedId { get; private set; }
        public string Password { get; private set; }
        public TimeSpan DefaultRequestTimeout { get; } = TimeSpan.FromSeconds(30);
        public string UserAgent { get; set; }
        public string DeviceId { get; private set; }
        public bool IsOpen { get; protected set; }
        public List<BannedFrom> BannedFroms { get; private set; } = new List<BannedFrom>();
        /// <summary>
        /// A ban counts as full only when its From is the authentication service's name or "game";
        /// bans on other services leave IsFullyBanned false.
        /// </summary>
        private BannedFrom FullyBannedFrom => BannedFroms.FirstOrDefault(x => x.From == OnlineService.Authentication.ToString() || x.From == "game");
        public bool IsFullyBanned => FullyBannedFrom != null;
        public bool IsGameServer => Credential.IsGameServer;
        public event EventHandler<UserBannedException> UserBanned;
        /// <summary>
        /// A new context is built on each read, and reading Silo here can parse the cached tokens.
        /// </summary>
        public LogContext LogContext => new LogContext("Session", new { FedId, Credential, UserAgent, DeviceId, Silo, ClientId, IsReadOnly, IsOpen, IsFullyBanned, IsGameServer });
        /// <summary>
        /// Stays empty until a finished token yields a silo; after that the getter returns the
        /// stored value without parsing.
        /// </summary>
        private string silo = "";
        public string Silo
        {
            get
            {
                if (!string.IsNullOrEmpty(silo)) return silo;
                if (!AccessTokens.Any()) return silo;
                // Example: for a token "a,b,eu1~x|y" the tilde is at 7, the last comma before it
                // at 3 and the first pipe after it at 9, so Substring(4, 5) gives "eu1~x".
                foreach (var token in AccessTokens)
                {
                    // Only tokens whose authorize task has already finished successfully are read, so this
                    // getter never blocks on a pending request.
                    if (token.AccessToken.Status != TaskStatus.RanToCompletion) continue;
                    if (string.IsNullOrEmpty(token.AccessToken.Result)) continue;
                    var tildeIndex = token.AccessToken.Result.IndexOf("~");
                    if (tildeIndex == -1) continue;
                    var commaIndex = token.AccessToken.Result.LastIndexOf(',', tildeIndex);
                    var pipeIndex = token.AccessToken.Result.IndexOf('|', tildeIndex);
                    if (commaIndex == -1 || pipeIndex == -1) continue;
                    silo = token.AccessToken.Result.Substring(commaIndex + 1, pipeIndex - commaIndex - 1);
                    break;
                }
                return silo;
            }
        }
        /// <summary>
        /// Each record pairs a scope set with its authorize task; GetAccessToken locks this set,
        /// and ResetToken empties it.
        /// </summary>
        protected internal HashSet<AccessTokenRecord> AccessTokens { get; set; } = new HashSet<AccessTokenRecord>();

        /// <summary>
        /// The session-wide source; every JsonRequest and the shared authorize and account-info
        /// tasks are tied to its token, so Close can stop them together.
        /// </summary>
        protected CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        internal CancellationToken CancellationToken => cancellationTokenSource.Token;

        public Federation Federation { get; private set; }
        public string ClientId => Federation.ClientId;
        /// <summary>
        /// One Service instance per type, filled lazily by GetService.
        /// </summary>
        protected internal Dictionary<Type, Service> services = new Dictionary<Type, Service>();

        /// <summary>
        /// Stores the task rather than the result, so callers that ask for the same credential at
        /// the same time share one request; Close clears it.
        /// </summary>
        private Dictionary<Credential, Task<AccountInfo>> accountInfoCache = new Dictionary<Credential, Task<AccountInfo>>();

        /// <summary>
        /// FedId is only set here for fed_id credentials; for other types Open fills it later from
        /// the account info.
        /// </summary>
        protected Session(Federation fed, Credential credential, string password, string deviceId)
        {
            if (credential.IsMe)
            {
                throw new ArgumentException("Credential cannot be 'Me'");
            }
            if (!credential.IsValid)
            {
                throw new ArgumentException("Credential invalid'");
            }
            this.Federation = fed;
            Credential = credential;
            this.Password = password;
            DeviceId = deviceId;
            if (credential.CredentialType == CredentialType.fed_id)
            {
                this.FedId = Credential;
            }
        }

        /// <summary>
        /// Null gives an empty string; otherwise the scopes are joined with ", ", unlike the
        /// space-separated scope parameter of the authorize request.
        /// </summary>
        protected static string FormatScopes(IEnumerable<string> scopes)
        {
            if (scopes != null)
            {
                return string.Join(", ", scopes.ToArray());
            }
            return "";
        }



        /// <summary>
        /// Open the session's scopes with the initial scope. Without the initial scope, GetFedId() will not work.
        /// </summary>
        /// <param name="authScopes">The scopes to use (NOT NULL)</param>
        /// <param name="initialScopes">The initial scopes to use (null = authScopes only)</param>
        /// <param name="deviceArgs">The device arguments to use (null = no DeviceInfo)</param>
        /// <param name="ct">Used to cancel the request before completion</param>
        public async Task Open(List<string> authScopes, List<string> initialScopes, IReadOnlyDictionary<string, object> deviceArgs, CancellationToken ct)
        {
            if (authScopes == null) throw new ArgumentNullException(nameof(authScopes));

            // Union keeps authScopes first and drops duplicates; with no initial scopes the
            // caller's own list is used as is.
            var scopes = initialScopes == null ? authScopes : authScopes.Union<string>(initialScopes).ToList();

            // Calling Open on a session that is already open does nothing, even if the scopes
            // differ.
            if (!IsOpen)
            {
                // Goes through the token cache, so a record that already covers these scopes is
                // reused.
                var authorizeToken = await GetAccessToken(scopes, deviceArgs: deviceArgs, ct: ct);
                ct.ThrowIfCancellationRequested();
                IsOpen = !string.IsNullOrEmpty(authorizeToken);
                if (Credential.CredentialType != CredentialType.fed_id)
                {
                    FedId = await GetFedId(ct);
                }
            }

        }

        /// <summary>
        /// Posts each entry of deviceArgs as a parameter of devices/mydevice under the "auth"
        /// scope, with a default 30-second limit on top of the caller's token.
        /// </summary>
        public async Task SetDeviceInfo(IReadOnlyDictionary<string, object> deviceArgs, CancellationToken ct)
        {
            if (deviceArgs == null)
            {
                throw new ArgumentNullException("deviceArgs is mandatory for SetDeviceInfo");
            }

            if (!deviceArgs.Any())
            {
                throw new InvalidOperationException("Why would you want to call SetDeviceInfo with no argument ?");
            }

            using (var request = GetSetDeviceInfoRequest(deviceArgs))
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    cts.CancelAfter(new AsyncTimeout(DefaultRequestTimeout));
                    try
                    {
                        await JsonRequest(request, cts.Token);
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        // The filter lets a caller's own cancellation pass through unchanged; any
                        // other cancellation, such as the timer's, becomes OnlineRequestTimeout.
                        throw new OnlineRequestTimeout($"SetDeviceInfo timeout" , (HttpResponseMessage)null, request);
                    }
                }
            }
        }

        /// <summary>
        /// The caller info captured here is passed on, so Federation sees the original call site
        /// rather than this wrapper.
        /// </summary>
        public async Task<ObjectResponse<T>> ObjectRequest<T>(FedRequestMessage request, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            var jsonResponse = await JsonRequest(request, ct, file, member, line);
            return new ObjectResponse<T>(jsonResponse);
        }

        public async Task<JsonResponse> JsonRequest(FedRequestMessage request, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            // A default token can never be cancelled, so it is not linked and the session token is
            // used alone.
            if (ct != default(CancellationToken))
            {
                if (ct.IsCancellationRequested)
                {
                    // A caller token that is already cancelled raises
                    // OnlineRequestCanceledException instead of starting the request; this check
                    // is skipped for a default token.
                    throw new OnlineRequestCanceledException("Already canceled, can't proceed with the request");
                }
                // Linking means either the caller or the session's cancellation stops the request.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, ct))
                {
                    return await _JsonRequest(request, cts.Token, file, member, line);
                }
            }
            return await _JsonRequest(request, CancellationToken, file, member, line);
        }

        /// <summary>
        /// An empty body gives a JsonResponse with a null token, and a missing Date header becomes
        /// DateTime.MinValue.
        /// </summary>
        private async Task<JsonResponse> _JsonRequest(FedRequestMessage request, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            try
            {
                var response = await this.Federation.SendRequest(request, ct, file, member, line);
                ct.ThrowIfCancellationRequested();
                var responseString = await response.GetMessage();
                ct.ThrowIfCancellationRequested();
                try
                {
                    var jsonResponse = string.IsNullOrEmpty(responseString) ? null : Ixtarex.Util.Json.Load(responseString);
                    return new JsonResponse(jsonResponse, response.Headers.Date ?? DateTime.MinValue, response.Headers.ETag);
                }
                catch (Newtonsoft.Json.JsonReaderException e)
                {
                    throw new OnlineRequestFailedException("Fail to parse response string. Invalid json.", response, request, e);
                }
            }
            catch (OnlineRequestFailedException)
            {
                // Failures already wrapped, such as the parse error above, go out unchanged rather
                // than being wrapped twice.
                throw;
            }
            catch (TimeoutException e)
            {
                // Timeouts and HTTP transport errors are wrapped without response or request;
                // cancellation exceptions are not caught and propagate as they are.
                throw new OnlineRequestFailedException("JsonRequest request failed", (HttpResponseMessage)null, null, e);
            }
            catch (HttpRequestException e)
            {
                throw new OnlineRequestFailedException("JsonRequest request failed: " + e.Message, (HttpResponseMessage)null, null, e);
            }
        }

        /// <summary>
        /// Mostly for matchmaking servers, wait until no request with this session is being performed
        /// returns true if there is no more pending request, throws if ct is cancelled while waiting
        /// </summary>
        public async Task<bool> CloseAsync(CancellationToken ct)
        {
            // no need for lock, as we cannot add new request with a closing session
            if (Federation.PendingRequestCountForSession(this) != 0)
            {
                // Completed by the RequestEnded handler once Federation reports no pending request
                // for this session, or cancelled by ct, in which case the await below throws.
                var tcs = new TaskCompletionSource<bool>();
                using (var callback = ct.Register(() => tcs.TrySetCanceled()))
                {
                    var requestEnded = new EventHandler<FedRequestMessage>((sender, x) =>
                   {
                       if (Federation.PendingRequestCountForSession(this) == 0)
                       {
                           tcs.TrySetResult(true);
                       }
                   });
                    Federation.RequestEnded += requestEnded;
                    try
                    {
                        await tcs.Task;
                    }
                    finally
                    {
                        // The handler is removed even when the wait is cancelled, so Federation
                        // holds no reference to it afterwards.
                        Federation.RequestEnded -= requestEnded;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Does not wait for pending requests; CloseAsync does that.
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                // Tokens and the account cache are cleared before the cancellation source is
                // handed on, so a later Open or GetAccountInfo starts new requests instead of
                // reusing old tasks.
                ResetToken();

                accountInfoCache.Clear();

                // The field is passed by reference, so CancellationToken reads whatever source
                // this call leaves in it.
                MoreAsync.CancelAndRenew(ref cancellationTokenSource);

                IsOpen = false;
            }
        }

        internal void ResetToken()
        {
            AccessTokens.Clear();
        }
        /// <summary>
        /// Password grant: scopes are joined with single spaces and each device argument becomes a
        /// "device_"-prefixed parameter, e.g. key "model" is sent as "device_model".
        /// </summary>
        protected virtual FedRequestMessage GetAuthorizeRequest(List<string> scopes, IReadOnlyDictionary<string, object> deviceArgs)
        {
            var returnValue = new FedRequestMessage(OnlineService.Authentication, "authorize", this);
            returnValue.Parameters["username"] = Credential.Username;
            returnValue.Parameters["credential_type"] = Credential.CredentialType.ToString();
            returnValue.Parameters["password"] = Password;
            returnValue.Parameters["device_id"] = DeviceId;
            returnValue.Parameters["client_id"] = this.Federation.ClientId;
            returnValue.Parameters["scope"] = string.Join(" ", scopes);
            if (deviceArgs != null)
            {
                foreach (var deviceArg in deviceArgs)
                {
                    returnValue.Parameters.Add("device_" + deviceArg.Key, new RequestValue(deviceArg.Value));
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Authorizes with a transfer code in place of username and password, always for the "auth"
        /// scope only.
        /// </summary>
        private FedRequestMessage GetAuthorizeTransferCodeRequest(string transferCode)
        {
            var returnValue = new FedRequestMessage(OnlineService.Authentication, "authorize", this);
            returnValue.Parameters["grant_type"] = "transfer_code";
            returnValue.Parameters["scope"] = "auth";
            returnValue.Parameters["client_id"] = this.Federation.ClientId;
            returnValue.Parameters["transfer_code"] = transferCode;
            return returnValue;
        }

        /// <summary>
        /// Each argument key is sent as given, with no prefix, unlike the device parameters of the
        /// authorize request.
        /// </summary>
        private FedRequestMessage GetSetDeviceInfoRequest(IReadOnlyDictionary<string, object> args)
        {
            var path = "devices/mydevice";
            var returnValue = new FedRequestMessage(OnlineService.Authentication, path, this, "auth");
            returnValue.Method = HttpMethod.Post;
            foreach (var arg in args)
            {
                returnValue.Parameters[arg.Key] = new RequestValue(arg.Value);
            }
            return returnValue;
        }

        /// <summary>
        /// POST to games/mygame/alias under the "auth" scope; CreateAlias reads the "alias" field
        /// of the reply.
        /// </summary>
        private FedRequestMessage GetCreateAliasRequest()
        {
            var path = "games/mygame/alias";
            var returnValue = new FedRequestMessage(OnlineService.Authentication, path, this, "auth");
            returnValue.Method = HttpMethod.Post;
            return returnValue;
        }

        /// <summary>
        /// The alias is appended to the path as given.
        /// </summary>
        private FedRequestMessage GetLookupAliasRequest(string alias)
        {
            var path = "games/mygame/alias/" + alias;
            return new FedRequestMessage(OnlineService.Authentication, path, this, "auth");
        }
        private FedRequestMessage GetCreateTransferCodeRequest()
        {
            var path = "users/me/transfer_code";
            var returnValue = new FedRequestMessage(OnlineService.Authentication, path, this, "auth");
            returnValue.Method = HttpMethod.Post;
            return returnValue;
        }
        /// <summary>
        /// The credential is URL-encoded before it goes into the path, e.g. users/&lt;encoded
        /// credential&gt;.
        /// </summary>
        protected virtual FedRequestMessage GetAccountInfoRequest(Credential credential)
        {
            var path = "users/" + credential.ToUrlEncodedString();
            return new FedRequestMessage(OnlineService.Authentication, path, this, "auth");
        }

        /// <summary>
        /// if_exists carries the name of the LinkAction value; the credential and its secret are
        /// sent as parameters.
        /// </summary>
        protected FedRequestMessage GetLinkCredentialRequest(Credential credential, string secret, LinkAction action)
        {
            var path = "users/me/credentials";
            var returnValue = new FedRequestMessage(OnlineService.Authentication, path, this, "auth");
            returnValue.Method = HttpMethod.Post;
            returnValue.Parameters["if_exists"] = action.ToString();
            returnValue.Parameters["credential"] = credential;
            returnValue.Parameters["password"] = secret;
            return returnValue;
        }
        /// <summary>
        /// The credential is put into the path through its string form, without the URL encoding
        /// used for account info.
        /// </summary>
        protected FedRequestMessage GetUnLinkCredentialRequest(Credential credential)
        {
            var path = string.Format("users/me/credentials/{0}/unlink", credential);
            var returnValue = new FedRequestMessage(OnlineService.Authentication, path, this, "auth");
            returnValue.Method = HttpMethod.Post;
            return returnValue;
        }
    }
}
