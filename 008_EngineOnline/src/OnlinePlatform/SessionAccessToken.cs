/*
 * Caches access tokens by scope set and asks the authentication service for new ones when no
 * cached set covers a request. GetAccessToken, under a lock on AccessTokens, reuses the first
 * record whose scopes contain all the requested ones; otherwise it starts Authorize with the
 * session's own token and stores the task, so parallel callers share one request. Authorize turns
 * a 403 carrying a ban into a UserBanned event and a UserBannedException through ParseForbidden,
 * which also adds the ban to BannedFroms. GetService builds one service per type on first use and
 * binds it to this session.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Atlas;
using Ixtarex.Util;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Ixtarex;
using System;

namespace EngineOnline.OnlinePlatform
{
    public partial class Session
    {
        /// <summary>
        /// Holds the task rather than the string, so a pending authorize can be shared; the scopes
        /// are copied into a set for the subset test.
        /// </summary>
        protected internal class AccessTokenRecord
        {
            public AccessTokenRecord(IEnumerable<string> scopes, Task<string> accessToken)
            {
                Scopes = scopes.ToHashSet();
                AccessToken = accessToken;
            }

            public HashSet<string> Scopes { get; private set; }
            public Task<string> AccessToken { get; private set; }
        }

        /// <summary>
        /// Returns when an access token has been retrieved, or cancelled
        /// </summary>
        /// <param name="scopes"></param>
        /// <param name="useCache"></param>
        /// <param name="deviceArgs"></param>
        /// <param name="ct"></param>
        public async Task<string> GetAccessToken(IEnumerable<string> scopes, bool useCache = true, IReadOnlyDictionary<string, object> deviceArgs = null, CancellationToken ct = new CancellationToken())
        {
            string accessToken = "";
            Task<string> accessTokenTask = null;
            lock (AccessTokens)
            {
                if (useCache)
                {
                    // Example: a cached {"auth","social"} serves a request for {"auth"}, but
                    // {"auth","store"} starts a new authorize. A record stays in the set until
                    // ResetToken clears it, whatever its task's outcome.
                    var accessTokens = AccessTokens.Where(a => scopes.ToHashSet().IsSubsetOf(a.Scopes));
                    if (accessTokens.Any())
                    {
                        accessTokenTask = accessTokens.First().AccessToken;
                    }
                }
                if (accessTokenTask == null)
                {
                    // Started with the session token, not ct, so one caller giving up does not
                    // cancel a task other callers share.
                    accessTokenTask = Authorize(scopes, deviceArgs, CancellationToken);
                    var accessTokenRecord = new AccessTokenRecord(scopes, accessTokenTask);
                    AccessTokens.Add(accessTokenRecord);
                }
            }
            // Only this caller's wait is tied to ct; the shared task keeps running.
            accessToken = await accessTokenTask.WithCancellation(true, ct);
            return accessToken;
        }

        /// <summary>
        /// Sends the nonce under the given scope and returns the raw body text, without JSON
        /// parsing; it calls Federation directly, so the session token is not linked in.
        /// </summary>
        public async Task<string> EncryptedAccessToken(string nonce, string scope, CancellationToken ct)
        {
            using (var request = new FedRequestMessage(OnlineService.Authentication, "encrypt_token", this, scope))
            {
                request.Parameters["nonce"] = nonce;
                using (var response = await this.Federation.SendRequest(request, ct))
                {
                    ct.ThrowIfCancellationRequested();
                    return await response.GetMessage();
                }
            }
        }

        /// <summary>
        /// Creates the service on first request through SuperActivator, sets its Session and reuses
        /// that instance afterwards.
        /// </summary>
        public T GetService<T>() where T : Service
        {
            if (!services.ContainsKey(typeof(T)))
            {
                var service = SuperActivator.CreateInstance(typeof(T)) as Service;
                service.Session = this;
                services[typeof(T)] = service;
            }
            return services[typeof(T)] as T;
        }

        /// <summary>
        /// Asks the authentication service for an access token for the scopes. A 403 that
        /// carries a ban raises UserBanned and ends as UserBannedException.
        /// </summary>
        protected async Task<string> Authorize(IEnumerable<string> scopes, IReadOnlyDictionary<string, object> deviceArgs, CancellationToken ct)
        {
            using (var request = GetAuthorizeRequest(scopes.ToList(), deviceArgs))
            {
                try
                {
                    var response = await JsonRequest(request, ct);
                    // A reply without access_token yields an empty string, and Open then leaves
                    // the session closed.
                    return (response.Token as JObject).SafeGetString("access_token", "");
                }
                catch (OnlineRequestFailedException e) when (e.Response?.StatusCode == HttpStatusCode.Forbidden)
                {
                    // ParseForbidden throws UserBannedException when it reads a ban; otherwise it
                    // returns and the original 403 failure is rethrown.
                    await ParseForbidden(e, ct);
                    throw;
                }
            }
        }

        /// <summary>
        /// The token comes back through tcs, which the callback built by CallbackManager completes.
        /// </summary>
        protected Task<string> Authorize_Atlas(string scopes, CancellationTokenSource cts)
        {
            var tcs = new TaskCompletionSource<string>();
            atlas.Gaia.GaiaAuthorize(scopes, true, CallbackManager.GetInstance().AuthorizeCallback(cts, tcs));
            return tcs.Task;
        }

        private async Task ParseForbidden(OnlineRequestFailedException e, CancellationToken ct)
        {
            // The body is read to look for ban details. When there is no Response, the method
            // returns quietly.
            if (e.Response == null)
            {
                return;
            }
            var banContent = await e.Response.GetMessage();
            ct.ThrowIfCancellationRequested();
            BannedFrom ban = null;
            try
            {
                // The body is HTML-decoded before JSON parsing. If parsing succeeds but loading
                // the ban assets fails, ban is set but not added to BannedFroms, and the exception
                // below is still thrown.
                ban = BannedFrom.FromForbiddenHttpRequest(Ixtarex.Util.Json.Load(WebUtility.HtmlDecode(banContent)) as JObject);
                await ban.LoadBanAssetsFromFederation(ct, this);
                ct.ThrowIfCancellationRequested();
                BannedFroms.Add(ban);
            }
            catch (OperationCanceledException)
            {
                // Nothing to do, just be quiet
            }
            catch (Exception)
            {
                // can't do anything here. The request has not succeeded
            }

            if (ban != null)
            {
                // Listeners to UserBanned get the same exception object that is then thrown to the
                // caller.
                var exception = new UserBannedException(ban, e);
                this.UserBanned?.Invoke(this, exception);
                throw exception;
            }
        }
    }
}
