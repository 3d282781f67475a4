using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    /// <summary>
    /// A subclass of session where we store the information about the logged in credential
    /// and allow the possibility of storing which credential we are logging in for.
    /// </summary>
    public class SessionForUser : Session
    {
        public Credential Super { get; private set; }
        public string SuperPassword { get; private set; }

        /// <summary>
        /// This constructor is useful for client connections, where we can already have our headers diregarding the server (Bifrost)
        /// and only have one single session which will have a super credential and the final file credential
        /// </summary>
        protected SessionForUser(Federation fed, Credential credential, string password, Credential forUser, string deviceId)
            : base(fed, forUser, "", deviceId)
        {
            Super = credential;
            SuperPassword = password;
        }

        /// <summary>
        /// This constructor is useful for game server connections, where we have an open session (that is not read only)
        /// and we will create a new session for the requested user. This session is read only meaning that any update/save/delete
        /// will fail on scopes where the game server does not have access.
        /// </summary>
        protected SessionForUser(Session gameServerSession, Credential forUser)
            : base(gameServerSession.Federation, forUser, "", gameServerSession.DeviceId)
        {
            Super = gameServerSession.Credential;
            SuperPassword = gameServerSession.Password;
            AccessTokens = gameServerSession.AccessTokens;
            IsOpen = gameServerSession.IsOpen;
            IsReadOnly = true;
            // The base constructor's own source is cancelled and disposed first, so it is not left
            // undisposed when it is replaced.
            MoreAsync.CancelAndDispose(ref cancellationTokenSource);
            cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(gameServerSession.CancellationToken);
            services = gameServerSession.services;
        }

        /// <summary>
        /// Used for all platforms Until now
        /// </summary>
        public async static Task<SessionForUser> GetSessionForUser(Federation fed, Credential credential, string password, Credential forUser, string deviceId, IReadOnlyDictionary<string, object> deviceArgs = null, List<string> initialScopes = null, CancellationToken ct = default(CancellationToken))
        {
            if (password == null)
                throw new ArgumentNullException("Password");
            // A null device id becomes "Unknown".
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

            if (initialScopes != null)
            {
                // This changes the caller's list. "auth" is removed here because it is always
                // passed as the first scope list below.
                initialScopes.Remove("auth");
            }
            await session.Open(new List<string> { "auth" }, initialScopes, deviceArgs, ct);
            ct.ThrowIfCancellationRequested();
            return session;
        }

        /// <summary>
        /// Useful for game servers
        /// </summary>
        public static SessionForUser GetReadOnlySessionForUser(Session gameServerSession, Credential fedId)
        {
            if (gameServerSession == null || !gameServerSession.IsOpen)
                throw new ArgumentException("Game server session invalid");

            if (!fedId.IsValid || fedId.CredentialType != CredentialType.fed_id)
                throw new ArgumentException("forUser credential must be a fed_id");

            return new SessionForUser(gameServerSession, fedId);
        }

        /// <summary>
        /// The request always authenticates as the super credential. The target user is named only
        /// for sessions that are not read only; read-only ones go without the for_ parameters.
        /// </summary>
        protected override FedRequestMessage GetAuthorizeRequest(List<string> scopes, IReadOnlyDictionary<string, object> deviceArgs)
        {
            var authRequest = base.GetAuthorizeRequest(scopes, deviceArgs);
            authRequest.Parameters["username"] = Super.Username;
            authRequest.Parameters["credential_type"] = Super.CredentialType.ToString();
            authRequest.Parameters["password"] = SuperPassword;
            if(!IsReadOnly)
            {
                authRequest.Parameters["for_username"] = Credential.Username;
                authRequest.Parameters["for_credential_type"] = Credential.CredentialType.ToString();
            }
            return authRequest;
        }
    }
}
