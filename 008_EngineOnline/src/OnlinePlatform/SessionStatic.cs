/*
 * Checks the arguments, builds a Session and opens it with the "auth" scope plus any initial
 * scopes before handing it back.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    using System;
    using System.Collections.Generic;

    public partial class Session
    {
        /// <summary>
        /// Creates and opens a new Session for the given credential.
        /// </summary>
        /// <param name="fed"></param>
        /// <param name="credential"></param>
        /// <param name="password"></param>
        /// <param name="deviceId"></param>
        public async static Task<Session> GetSession(Federation fed, Credential credential, string password, string deviceId, IReadOnlyDictionary<string, object> deviceArgs = null, List<string> initialScopes = null, CancellationToken ct = default(CancellationToken))
        {
            var timer = new Stopwatch();
            timer.Start();
            // An empty password or device id passes; only null is rejected.
            if (password == null) throw new ArgumentNullException("Password");
            if (deviceId == null) throw new ArgumentNullException("DeviceId");
            if (credential.IsMe) throw new ArgumentException($"{nameof(credential)} cannot be \"Me\"");
            if (!credential.IsValid) throw new ArgumentException($"{nameof(credential)} invalid");
            var session = new Session(fed, credential, password, deviceId);
            // "auth" is always requested, which GetFedId needs during Open.
            await session.Open(new List<string>() { "auth" }, initialScopes, deviceArgs, ct);
            ct.ThrowIfCancellationRequested();
            timer.Stop();
            return session;
        }
    }
}
