/*
 * Opens a session that acts as another user while authenticating with a separate credential and
 * password held in Super and SuperPassword. GetSessionForUser checks its inputs and opens a new
 * session with the "auth" scope first. GetReadOnlySessionForUser instead builds one from an open
 * session, sharing its access tokens and services and following its cancellation, and marks it
 * read-only. GetAuthorizeRequest always adds the super credential and adds the target user only
 * when the session is not read-only.
 */
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.OnlinePlatform
{
    public class SessionForUser : Session
    {
        public Credential Super { get; private set; }
        public string SuperPassword { get; private set; }

        /// <summary>
        /// The base receives forUser as the session's credential and an empty password; the real
        /// login data is kept in Super and SuperPassword.
        /// </summary>
        protected SessionForUser(Federation fed, Credential credential, string password, Credential forUser, string deviceId)
            : base(fed, forUser, "", deviceId)
        {
            Super = credential;
            SuperPassword = password;
        }

        protected SessionForUser(Session gameServerSession, Credential forUser)
            : base(gameServerSession.Federation, forUser, "", gameServerSession.DeviceId)
        {
            Super = gameServerSession.Credential;
            SuperPassword = gameServerSession.Password;
            AccessTokens = gameServerSession.AccessTokens;
            IsOpen = gameServerSession.IsOpen;
            IsReadOnly = true;

            // The base token source is cancelled and disposed before being replaced by one linked
            // to the game server session, so cancelling that session also cancels this one.
            MoreAsync.CancelAndDispose(ref cancellationTokenSource);
            cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(gameServerSession.CancellationToken);
            // Shares the same services object and access tokens rather than opening its own.
            services = gameServerSession.services;
        }

        public static async Task<SessionForUser> GetSessionForUser(Federation fed, Credential credential, string password, Credential forUser,
            string deviceId, IReadOnlyDictionary<string, object> deviceArgs = null, List<string> initialScopes = null, CancellationToken ct = default)
        {
            Log.Debug($"[{credential}] GetSession for user {forUser.ToString()}, deviceId: {deviceId}, initial scopes[{FormatScopes(initialScopes)}]");
            if (password == null)
                throw new ArgumentNullException("Password");

            // A null device id is replaced with "Unknown" instead of failing.
            if (deviceId == null)
                deviceId = "Unknown";

            if (credential.IsMe)
                throw new ArgumentException("credential cannot be \"Me\"");

            if (!credential.IsValid)
                throw new ArgumentException("credential invalid");

            if (!forUser.IsValid)
                throw new ArgumentException("forUser credential invalid");
                
            if (forUser.IsMe)
                throw new ArgumentException("forUser credential cannot be \"Me\"");
                
            var session = new SessionForUser(fed, credential, password, forUser, deviceId);

            // "auth" is passed on its own below, so it is taken out of the caller's list to avoid
            // sending it twice; the caller's list is changed.
            initialScopes?.Remove("auth");

            await session.Open(new List<string>() { "auth" }, initialScopes, deviceArgs, ct);
            // A cancellation that arrives after Open returns still throws here, so no session is
            // returned.
            ct.ThrowIfCancellationRequested();
            return session;
        }

        public static SessionForUser GetReadOnlySessionForUser(Session gameServerSession, Credential fedId)
        {
            Log.Debug("GetReadOnlySession for user " + fedId.ToString());
            // A null or closed session is rejected, as its tokens would be shared.
            if (gameServerSession == null || !gameServerSession.IsOpen)
                throw new ArgumentException("Game server session invalid");

            if (!fedId.IsValid || fedId.CredentialType != CredentialType.fed_id)
                throw new ArgumentException("forUser credential must be a fed_id");

            return new SessionForUser(gameServerSession, fedId);
        }

        protected override FedRequestMessage GetAuthorizeRequest(List<string> scopes, IReadOnlyDictionary<string, object> deviceArgs)
        {
            var message = base.GetAuthorizeRequest(scopes, deviceArgs);
            message.Parameters["username"] = Super.Username;
            message.Parameters["credential_type"] = Super.CredentialType.ToString();
            message.Parameters["password"] = SuperPassword;

            // A read-only session leaves out the target user fields, so only the super credential
            // is sent.
            if (!IsReadOnly)
            {
                message.Parameters["for_username"] = Credential.Username;
                message.Parameters["for_credential_type"] = Credential.CredentialType.ToString();
            }

            return message;
        }
    }
}
