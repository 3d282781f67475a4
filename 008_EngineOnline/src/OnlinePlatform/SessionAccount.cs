/*
 * Reads and changes the account behind the session: account info, credential list, fed id, linked
 * credentials, transfer codes and aliases. GetAccountInfo caches one task per credential and
 * returns null at once for a fully banned session; GetCredentialList and GetFedId turn that null
 * into an empty list or an empty credential. The transfer-code and alias calls each link the
 * caller's token with a 30-second timer and report a timer expiry as OnlineRequestTimeout, while a
 * cancellation by the caller stays an OperationCanceledException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Ixtarex;

namespace EngineOnline.OnlinePlatform
{
    using System;

    public partial class Session
    {
        /// <summary>
        /// Request the account info from the backend, and retrieve the credential list
        /// Use case, the session only uses an alias, retrieve the credential list to update
        /// its list
        /// </summary>
        /// <param name="ct"></param>
        public async Task<AccountInfo> GetAccountInfo(CancellationToken ct)
        {
            // Credential.Me is also the cache key, so "me" and the session's explicit credential
            // are cached separately.
            return await GetAccountInfo(Credential.Me, ct);
        }

        public async Task<AccountInfo> GetAccountInfo(Credential credential, CancellationToken ct, bool forceRequest = false)
        {
            // A fully banned session sends no request and gets null.
            if (IsFullyBanned) return null;
            Task<AccountInfo> accountInfoTask;
            // forceRequest replaces the cached task; callers already awaiting the old one keep it.
            if (forceRequest || !accountInfoCache.TryGetValue(credential, out accountInfoTask))
            {
                // Started with the session token, not ct, so the cached task outlives one caller's
                // cancellation.
                accountInfoTask = GetAccountInfoTask(credential, CancellationToken);
                accountInfoCache[credential] = accountInfoTask;
            }
            return await accountInfoTask.WithCancellation(true, ct);
        }

        private async Task<AccountInfo> GetAccountInfoTask(Credential credential, CancellationToken ct)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, ct))
            {
                using (var request = GetAccountInfoRequest(credential))
                {
                    try
                    {
                        var response = await this.Federation.SendRequest(request, cts.Token);
                        cts.Token.ThrowIfCancellationRequested();
                        // Unlike JsonRequest, a non-success status is checked here and raises
                        // HttpRequestException, which the catch below logs and rethrows.
                        response.EnsureSuccessStatusCode();
                        var content = await response.Content.ReadAsStringAsync();
                        cts.Token.ThrowIfCancellationRequested();
                        JObject accountInfo = Ixtarex.Util.Json.LoadObject(content);
                        if (accountInfo != null)
                        {
                            // A reply without "account" gives "fed_id:" with nothing after it.
                            var cred = "fed_id:" + accountInfo.SafeGetString("account", "");
                            if (!string.IsNullOrEmpty(cred))
                            {
                                // A missing credentials array gives an empty credential list, not
                                // null.
                                var sCreds = accountInfo.SafeGetArray<string>("credentials", null) ?? new string[0];
                                var creds = sCreds.Select(x => new Credential(x)).ToArray();
                                return new AccountInfo(creds, cred);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The log line is written only for IOnlineRequestException failures; every
                        // exception is rethrown.
                        Ixtarex.Log.InfoWhen(e is IOnlineRequestException, $"[{this.Credential}] get account info {(e as IOnlineRequestException)?.Reason}", "Online");
                        throw;
                    }
                    // Reached when the body does not load as a JSON object.
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the user's credential list, including the fed_id and the account UUID
        /// </summary>
        public async Task<IReadOnlyList<Credential>> GetCredentialList(CancellationToken ct)
        {
            return await GetCredentialList(Credential.Me, ct);
        }

        public async Task<IReadOnlyList<Credential>> GetCredentialList(Credential credential, CancellationToken ct)
        {
            // A null account info, as for a fully banned session, gives an empty list.
            return (await GetAccountInfo(credential, ct))?.Credentials ?? new List<Credential>();
        }

        public async Task<Credential> GetFedId(CancellationToken ct)
        {
            // An empty string is returned as the fed id when no account info is available.
            return (await GetAccountInfo(ct))?.FedId ?? "";
        }

        /// <summary>
        /// Link the given credential to the current credential.
        /// </summary>
        /// <param name="credential"></param>
        /// <param name="secret"></param>
        /// <param name="ifExists"></param>
        /// <param name="ct"></param>
        /// <remarks>
        /// <para>
        /// secret: the password of the user.
        /// ifExists :
        ///     - never : return an error if the credential already exists
        ///     - ignore: ignore if the linked credential already exists.
        ///     - reset : unlink the linked credential if it already exists, and relink it to the account.
        /// </para>
        /// </remarks>
        public async Task LinkCredential(Credential credential, string secret, LinkAction ifExists, CancellationToken ct)
        {
            // Only errors raised by SendRequest reach the caller; the reply body is not read, and
            // no timeout is added.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, ct))
            {
                using (var request = GetLinkCredentialRequest(credential, secret, ifExists))
                {
                    await this.Federation.SendRequest(request, cts.Token);
                }
            }
        }

        public async Task UnLinkCredential(Credential credential, CancellationToken ct)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, ct))
            {
                using (var request = GetUnLinkCredentialRequest(credential))
                {
                    await this.Federation.SendRequest(request, cts.Token);
                }
            }
        }

        /// <summary>
        /// The created code is read from the JSON object in the reply.
        /// </summary>
        public async Task<TransferCode> GetTransferCode(CancellationToken ct)
        {
            using (var request = GetCreateTransferCodeRequest())
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    cts.CancelAfter(new AsyncTimeout(DefaultRequestTimeout));
                    try
                    {
                        var response = await JsonRequest(request, cts.Token);
                        cts.Token.ThrowIfCancellationRequested();
                        return new TransferCode(response.Token as JObject);
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        throw new OnlineRequestTimeout($"GetTransferCode timeout", (HttpResponseMessage)null, request);
                    }
                }
            }
        }

        /// <summary>
        /// The returned token is not added to AccessTokens and does not open this session.
        /// </summary>
        public async Task<string> AuthorizeTransferCode(string transferCode, CancellationToken ct)
        {
            using (var request = GetAuthorizeTransferCodeRequest(transferCode))
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    cts.CancelAfter(new AsyncTimeout(DefaultRequestTimeout));
                    try
                    {
                        var response = await JsonRequest(request, cts.Token);
                        cts.Token.ThrowIfCancellationRequested();
                        JObject res = response.Token as JObject;
                        return res.SafeGetString("access_token", "");
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        throw new OnlineRequestTimeout($"AuthorizeTransferCode timeout", (HttpResponseMessage)null, request);
                    }
                }
            }
        }

        /// <summary>
        /// An empty string comes back when the reply has no "alias" field.
        /// </summary>
        public async Task<string> CreateAlias(CancellationToken ct)
        {
            using (var request = GetCreateAliasRequest())
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    cts.CancelAfter(new AsyncTimeout(DefaultRequestTimeout));
                    try
                    {
                        var response = await JsonRequest(request, cts.Token);
                        cts.Token.ThrowIfCancellationRequested();
                        JObject res = response.Token as JObject;
                        return res.SafeGetString("alias", "");
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        throw new OnlineRequestTimeout($"CreateAlias timeout", (HttpResponseMessage)null, request);
                    }
                }
            }
        }


        /// <summary>
        /// The "credential" field of the reply becomes the returned Credential; a missing field
        /// gives an empty string.
        /// </summary>
        public async Task<Credential> LookupAlias(string alias, CancellationToken ct)
        {
            using (var request = GetLookupAliasRequest(alias))
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    cts.CancelAfter(new AsyncTimeout(DefaultRequestTimeout));
                    try
                    {
                        var response = await JsonRequest(request, cts.Token);
                        cts.Token.ThrowIfCancellationRequested();
                        JObject res = response.Token as JObject;
                        return res.SafeGetString("credential", "");
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        throw new OnlineRequestTimeout($"LookupAlias timeout", (HttpResponseMessage)null, request);
                    }
                }
            }
        }
    }
}
