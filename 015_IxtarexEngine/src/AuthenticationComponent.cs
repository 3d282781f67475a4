/*
 * Authenticates this engine instance with the online federation service and keeps the resulting
 * session. On clients, OnCreate and OnStart parse a device description read from native code into
 * a DeviceInfosImpl, and OnUpdate polls native code until a device id is available, then completes
 * that object's pending id task. OpenAnonymousSession waits for that id with a timeout, sends the
 * device details, checks the update status and stores the session; OpenGameServerSession and
 * OpenSessionForUser sign in with the super credential instead. Outcomes reach callers through
 * ResultWithException values, component events and world events. The native object behind the
 * anonymous values lives in the self handle, which Dispose releases, and a token-based setter
 * writes fields directly.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.Configuration;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Authentication")]
    [KeepInHeadlessMode(true)]
    public partial class AuthenticationComponent : Component, IDisposable
    {

        /// <summary>
        /// Device details parsed once from a JSON object. Model, carrier, firmware, id and size are
        /// fixed at construction; Country and Language can be refreshed through Update; the id
        /// arrives later through gdidTcs.
        /// </summary>
        private class DeviceInfosImpl : IDeviceInfos
        {
            public string Model { get; }
            public string Carrier { get; }
            public string Country { get; private set; }
            public string Language { get; private set; }
            public string Firmware { get; }
            public string GLDID { get; }
            /// <summary>
            /// Callers awaiting this stay blocked until gdidTcs completes; in this class only
            /// OnUpdate completes it, once native code reports a non-empty id.
            /// </summary>
            public Task<string> GDID { get { return gdidTcs.Task; } }
            public uint Width { get; }
            public uint Height { get; }
            /// <summary>
            /// Example: Width 1920 and Height 1080 give "1920x1080". If either is 0 the result is
            /// null, so the "resolution" entry sent when opening a session is null.
            /// </summary>
            public string ResolutionStr => (Width == 0 || Height == 0) ? (string)null : $"{Width}x{Height}";

            /// <summary>
            /// Each instance has its own source, so replacing infos also replaces the task that
            /// DeviceId hands out.
            /// </summary>
            public TaskCompletionSource<string> gdidTcs { get; } = new TaskCompletionSource<string>();

            public DeviceInfosImpl(JObject obj)
            {
                // Update runs first so that Country and Language follow the same precedence rule
                // here as on later refreshes.
                Update(obj);
                Model = obj.SafeGetString("model");
                Carrier = obj.SafeGetString("carrier");
                GLDID = obj.SafeGetString("gldid");
                Firmware = obj.SafeGetString("firmware");
                Width = obj.SafeGet<uint>("width");
                Height = obj.SafeGet<uint>("height");
            }
            public void Update(JObject obj)
            {
                // A non-empty command-line country wins over the JSON. With args.Country "FR",
                // Country is "FR" whatever the JSON says; a null or empty value falls back to the
                // "country" key.
                var args = GameApplication.Instance.Args;
                if (!String.IsNullOrEmpty(args.Country))
                {
                    Country = args.Country;
                }
                else
                {
                    Country = obj.SafeGetString("country");
                }
                Language = obj.SafeGetString("language");

            }
        }

        /// <summary>
        /// Read-only view handed out through DeviceInfos, so outside code cannot call Update or
        /// complete the id task.
        /// </summary>
        public interface IDeviceInfos
        {
            string Model { get; }
            string Carrier { get; }
            string Country { get; }
            string Language { get; }
            string Firmware { get; }
            string GLDID { get; }
            Task<string> GDID { get; }
            uint Width { get; }
            uint Height { get; }
            string ResolutionStr { get; }
        }

        /// <summary>
        /// Only set on clients, by OnCreate and OnStart. On a server it stays null, and
        /// DeviceLogContext, LogContext and OpenAnonymousSession all read through it.
        /// </summary>
        private DeviceInfosImpl infos = null;
        [TemplateIgnore(true)]
        public IDeviceInfos DeviceInfos { get { return infos; } }
        /// <summary>
        /// A new context is built on every read. DeviceId is a Task&lt;string&gt;, so the context
        /// holds the task object, not the id string.
        /// </summary>
        [TemplateIgnore(true)]
        public LogContext DeviceLogContext { get { return new LogContext("Device", new { DeviceInfos.Model, DeviceInfos.Firmware, DeviceId, DeviceInfos.Carrier, DeviceInfos.Country, DeviceInfos.Language });  } }

        /// <summary>
        /// Combines the credential values with the device context, so reading it also requires
        /// DeviceInfos to be set.
        /// </summary>
        public LogContext LogContext { get { return new LogContext("Authentication", new { FedId, AnonymousCredential, SuperCredential }).Add(DeviceLogContext); } }

        [Browsable(browsable:true)]
        [TemplateIgnore(true)]
        public Session Session { get; private set; } = null;

        /// <summary>
        /// FedId is the credential of the currently open session, if no session is currently open, it returns the anonymous credential
        /// </summary>
        [Browsable(browsable: true)]
        [TemplateIgnore(true)]
        public Credential FedId
        {
            // Resolution order: the open session's FedId first. With no session, the anonymous
            // credential is returned only in Offline client mode; any other mode gives
            // default(Credential).
            get
            {
                var session = Session;
                if (session != null)
                {
                    return session.FedId;
                }
                if (World.GetClient().CurrentClientMode != ClientComponent.ClientMode.Offline)
                {
                    return default(Credential);
                }
                else
                {
                    return AnonymousCredential;
                }

            }
        }

        [Browsable(browsable: true)]
        [TemplateIgnore(true)]
        public Credential AnonymousCredential
        {
            get
            {

                // Recomputed on every read. A command-line credential string is converted through
                // Credential's explicit cast; otherwise an anonymous-type credential is built from
                // the native anonymous username.
                string cred = GameApplication.Instance.Args.Credential;
                if (cred != null)
                {
                    return (Credential)cred;
                }
                else
                {
                    return new Credential(CredentialType.anonymous, AnonymousUsername);
                }

            }
        }

        [Browsable(browsable: true)]
        [TemplateIgnore(true)]
        public string Password
        {
            get
            {
                // Paired with AnonymousCredential in OpenAnonymousSession. The link request in
                // GetLinkAnonymousRequest uses AnonymousPassword directly and ignores the
                // command-line password.
                return GameApplication.Instance.Args.Password ?? AnonymousPassword;
            }
        }

        [TemplateIgnore(true)]
        public Task<string> DeviceId
        {
            get
            {
                // Precedence: a command-line id gives a completed task. Otherwise the device-info
                // task is returned, which may still be pending until OnUpdate fills it. With
                // neither, a completed "default" is returned.
                if (GameApplication.Instance.Args.DeviceId != null)
                {
                    return Task.FromResult(GameApplication.Instance.Args.DeviceId);
                }
                else if (DeviceInfos != null)
                {
                    return DeviceInfos.GDID;
                }
                return Task.FromResult("default");

            }
        }

        [Browsable(browsable: true)]
        [TemplateIgnore(true)]
        public string SuperPassword { get; protected set; }
        [Browsable(browsable: true)]
        [TemplateIgnore(true)]
        public Credential SuperCredential
        {
            get;protected set;
        }

        /// <summary>
        /// Set to true when opening an anonymous session ends in UpgradeRequiredException. Apart
        /// from the fast-access setter, nothing here resets it, so later anonymous opens fail at
        /// once through CanMakeRequests.
        /// </summary>
        [Browsable(browsable: true)]
        [TemplateIgnore(true)]
        public bool IsUpgradeRequired { get; private set; }
        /// <summary>
        /// Set from the update status checked after each anonymous session opens.
        /// </summary>
        [Browsable(browsable: true)]
        [TemplateIgnore(true)]
        public bool IsMandatoryUpdate { get; private set; }

        [Browsable(browsable: true)]
        [TemplateIgnore(true)]
        public bool CanMakeRequests => !IsUpgradeRequired && !IsMandatoryUpdate;

        public List<string> InitialScopes
        {
            get; set;
        }
        /// <summary>
        /// Set by the ban branch of OpenAnonymousSession and cleared when an attempt finishes
        /// without throwing.
        /// </summary>
        public bool IsFullyBanned { get; private set; } = false;

        /// <summary>
        /// OpenAnonymousSession runs its whole body through this runner. Inside, the IsOpen check
        /// returns early, so a call made after a successful open does nothing.
        /// </summary>
        NonConcurrentTask<ResultWithException> openSession = new NonConcurrentTask<ResultWithException>(1);

        public List<string> InitialScopesClient { get; set; } = new List<string>() { "auth", "lobby", "config" };
        /// <summary>
        /// Scopes requested by the parameterless OpenGameServerSession.
        /// </summary>
        public List<string> InitialScopesServer { get; set; } = new List<string>() { "storage_restricted", "chat", "message", "storage_ro", "leaderboard_override", "social_trophies", "storage", "social_group", "leaderboard_ro", "social_event", "clusters", "config", "message_secured", "leaderboard_restricted", "message_broadcast", "alert", "auth", "lobby", "leaderboard", "social", "social_clan" };
        /// <summary>
        /// Bound on the wait for DeviceId in OpenAnonymousSession. It is wrapped in AsyncTimeout
        /// and passed to CancelAfter.
        /// </summary>
        public int DeviceIdTimeOut { get; set; } = 10000;

        /// <summary>
        /// ConstructNative runs first, so the native handle exists before any native-backed
        /// property is read.
        /// </summary>
        public AuthenticationComponent()
        {
            ConstructNative();
            InitialScopes = new List<string>();

            var args = GameApplication.Instance.Args;
            if (args.SuperCredential != null && args.SuperPassword != null)
            {
                SuperPassword = args.SuperPassword;
                SuperCredential = (Credential)args.SuperCredential;
            }
        }

        /// <summary>
        /// Creates an alias on the current session without awaiting it; the task goes to
        /// FireAndForgetTask, and cancellation uses the component's token.
        /// </summary>
        private void NativeQuerySelfAlias()
        {
            _NativeQuerySelfAlias(CancellationToken).FireAndForgetTask();
        }

        private async Task _NativeQuerySelfAlias(CancellationToken ct)
        {
            await World.GetAuthentication().Session.CreateAlias(ct);
            ct.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Empty hook called from OnStart, with its counterpart called from OnStop.
        /// </summary>
        private void InitNativeOverrides()
        {

        }

        private void DeinitNativeOverrides()
        {

        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Only clients read device details. OnStart repeats this, so the instance created here
            // is replaced before updates begin.
            if (World.GetSynchronization().IsClient) infos = new DeviceInfosImpl(Json.LoadObject(DeviceInfo_private));
        }

        public override void OnStart()
        {
            base.OnStart();

            if (World.GetSynchronization().IsClient) infos = new DeviceInfosImpl(Json.LoadObject(DeviceInfo_private));

            InitNativeOverrides();
        }

        public override void OnStop()
        {
            base.OnStop();
            DeinitNativeOverrides();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Polls native code on every update until an id appears. TrySetResult keeps the first
            // non-empty value and ignores any later one. On clients, infos must already be set.
            if (World.GetSynchronization().IsClient && !infos.gdidTcs.Task.IsCompleted)
            {
                var gdid = GDID_private;
                if (!string.IsNullOrEmpty(gdid)) infos.gdidTcs.TrySetResult(gdid);
            }
        }

        /// <summary>
        /// Returns the current session at once if it is open. Otherwise it waits for the next
        /// OpenSessionSucceded whose session is the stored Session. Cancelling ct cancels the wait,
        /// and the handler is removed in every outcome.
        /// </summary>
        public async Task<Session> GetClientSessionAsync(CancellationToken ct)
        {
            if (World.GetSynchronization().IsServer) throw new InvalidOperationException("AwaitClientSession should never be called on a server");

            if (Session?.IsOpen ?? false)
            {
                return Session;
            }
            TaskCompletionSource<Session> tcs = new TaskCompletionSource<Session>();
            using (var reg = ct.Register(() => tcs.TrySetCanceled()))
            {
                OpenSessionHandler act = (sender, session) =>
                {
                    // OpenSessionForUser raises the same event with sessions that are never stored
                    // in Session, so those are ignored here.
                    if (Session == session)
                    {
                        tcs.TrySetResult(session);
                    }
                };

                try
                {
                    this.OpenSessionSucceded += act;
                    return await tcs.Task;
                }
                finally
                {
                    this.OpenSessionSucceded -= act;
                }
            }
        }

        [Verb("Connect")]
        public void _Connect()
        {
            // Connect is started on the World's context; the returned task is discarded, so
            // results reach callers only through events.
            World.Context.Post(x => this.Connect(CancellationToken), null);
        }

        public delegate void OpenSessionHandler(AuthenticationComponent sender, Session session);
        public event OpenSessionHandler OpenSessionSucceded;

        public event EventHandler<Exception> OpenSessionFailed;

        public event EventHandler<TaskCompletionSource<Boolean>> WillLinkAccount;

        /// <summary>
        /// Connecting means opening an anonymous session with the client scopes.
        /// </summary>
        public Task<ResultWithException> Connect(CancellationToken ct)
        {
            return OpenAnonymousSession(ct);
        }

        public void Disconnect()
        {
            Session?.Close();
        }

        public async Task<ResultWithException> OpenGameServerSession(CancellationToken ct)
        {
            return await OpenGameServerSession(InitialScopesServer, ct);
        }

        /// <summary>
        /// This path does not go through openSession. It returns true if a session is already open.
        /// Awaiting DeviceId here has no timeout, so a pending device id blocks it. Online request
        /// failures are returned as the result, and any other exception propagates.
        /// </summary>
        public async Task<ResultWithException> OpenGameServerSession(List<string> initialScope, CancellationToken ct)
        {
            if (Session != null && Session.IsOpen) return true;
            try
            {
                var fed = World.GetOnlinePlatform().Federation;
                var cred = SuperCredential;
                var pass = SuperPassword;
                Session = await fed.OpenSession(cred, pass, await DeviceId, null, initialScope, ct);
                ct.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                if (!(e is IOnlineRequestException)) throw;
                return e;

            }

            return Session?.IsOpen ?? false;
        }


        /// <summary>
        /// Opens a new anonymous session
        /// </summary>
        public async Task<ResultWithException> OpenAnonymousSession(CancellationToken ct)
        {
            return await OpenAnonymousSession(InitialScopesClient, ct);
        }

        /// <summary>
        /// Order: early return if a session is open, update gate, platform lookup, device id with
        /// timeout, device details, session open, update-status check, events. The result is true
        /// or false for whether the session is open, or the handled exception.
        /// </summary>
        public async Task<ResultWithException> OpenAnonymousSession(List<string> initialScope, CancellationToken ct)
        {
            return await openSession.RunTask(async()=> {
                if (Session != null && Session.IsOpen) return true;

                try
                {
                    if (!CanMakeRequests) 
                    {
                        throw new UpgradeRequiredException("An upgrade is required");
                    }
                    var platform = World.GetOnlinePlatform();
                    if (platform == null)
                    {
                        // Without a platform nothing is attempted: the result carries a null
                        // exception and no event fires.
                        return (Exception)null;
                    }

                    var fed = await World.GetOnlinePlatform().FederationFor(GameApplication.Instance.ClientId,ct);

                    string deviceId;
                    // The linked token is cancelled either by the caller's ct or by the timer. The
                    // when filter lets caller cancellation propagate unchanged and turns a timer
                    // cancellation into OnlineRequestTimeout.
                    using (var lcts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                    {
                        lcts.CancelAfter(new AsyncTimeout(DeviceIdTimeOut));
                        try
                        {
                            deviceId = await DeviceId.WithCancellation(cancellationToken: lcts.Token);
                        }
                        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                        {
                            throw new OnlineRequestTimeout("DeviceId timeout");
                        }
                        // This covers the case where the id arrived but the timer had already
                        // fired. That case is treated as a timeout too.
                        if (lcts.IsCancellationRequested)
                        {
                            throw new OnlineRequestTimeout("DeviceId timeout");
                        }
                    }

                    // This local shadows the infos field. The language sent comes from the
                    // localization component, not from DeviceInfos.Language.
                    var infos = new System.Collections.Generic.Dictionary<string, object>();
                    infos["firmware"] = DeviceInfos.Firmware;
                    infos["country"] = DeviceInfos.Country;
                    infos["carrier"] = DeviceInfos.Carrier;
                    infos["model"] = DeviceInfos.Model;
                    infos["resolution"] = DeviceInfos.ResolutionStr;
                    infos["firmware"] = DeviceInfos.Firmware;
                    infos["language"] = World.GetLocalization().Language.LanguageCode;

                    Session = await fed.OpenSession(AnonymousCredential, Password, deviceId, infos, initialScope, ct);
                    ct.ThrowIfCancellationRequested();
                    // A new ban handler is attached to each newly opened session, so bans raised
                    // during the session also reach OnUserBanned.
                    if (Session.IsOpen)
                    {
                        Session.UserBanned += Session_UserBanned;

                        var status = await Session.Federation.GetEveStatus(ct);
                        ct.ThrowIfCancellationRequested();
                        // Example: status Update sets IsMandatoryUpdate, closes the session and
                        // throws. In the upgrade branch below, IsUpgradeRequired becomes true and
                        // ClientLink.UpgradeRequired is raised, so every later call fails the
                        // CanMakeRequests check.
                        IsMandatoryUpdate = (status == ConfigStatus.Update);
                        if (IsMandatoryUpdate)
                        {
                            Session.Close();
                            throw new UpgradeRequiredException("An upgrade is required");
                        }

                        OnOpenSessionSucceded(Session);
                    }
                    // This is reached after any attempt that did not throw, including one whose
                    // session did not open.
                    IsFullyBanned = false;
                }
                catch (Exception e)
                {
                    // Only exceptions implementing IOnlineRequestException are handled here;
                    // anything else leaves the runner. Handled cancellations and generic failures
                    // fire OpenSessionFailed, bans set IsFullyBanned and raise the world ban
                    // event, and upgrade failures set IsUpgradeRequired.
                    if (!(e is IOnlineRequestException)) throw;
                    if (e is OperationCanceledException)
                    {
                        OnOpenSessionFailed(e);
                    }
                    else if (e is UserBannedException)
                    {
                        IsFullyBanned = true;
                        OnUserBanned(((UserBannedException)e).BanInfo);
                    }
                    else if (e is UpgradeRequiredException)
                    {
                        IsUpgradeRequired = true;

                        World.RaiseEvent(ClientLink.UpgradeRequired, new ClientLink.EventArgs(World.GetClient().CurrentClientLink));

                    }
                    else
                    {
                        OnOpenSessionFailed(e);
                    }

                    return e;

                }
                // The result is true only when the stored session ended up open.
                return Session?.IsOpen ?? false;

            }, ct);
        }

        /// <summary>
        /// Forwards bans reported by an already open session to the same world event used for bans
        /// at login.
        /// </summary>
        private void Session_UserBanned(object sender, UserBannedException ex)
        {
            OnUserBanned(ex.BanInfo);
        }

        /// <summary>
        /// Opens a session for another user by authenticating with the super credential. The
        /// session is returned but never stored in Session. Bans raise the world ban event and are
        /// rethrown. Upgrade errors are rethrown. Other online failures fire OpenSessionFailed and
        /// return whatever session was obtained, or null. A closed session is returned without any
        /// event.
        /// </summary>
        public async Task<Session> OpenSessionForUser(Credential credential, string deviceId,string clientId, List<string> initialScopes = null,CancellationToken ct = default)
        {
            Session session = null;
            try
            {
                var fed = await World.GetOnlinePlatform().FederationFor(clientId, ct);

                session =  await fed.OpenSessionForUser(SuperCredential, SuperPassword, credential, deviceId, null, initialScopes, ct);

                if (session.IsOpen)
                {
                    OnOpenSessionSucceded(session);
                }
            }
            catch (UserBannedException e)
            {
                OnUserBanned(e.BanInfo);
                throw e;
            }
            catch (UpgradeRequiredException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                if (!(e is IOnlineRequestException)) throw;
                OnOpenSessionFailed(e);
            }
            return session ;
        }

        /// <summary>
        /// Builds a POST to users/me/credentials on the current session that links the anonymous
        /// credential and password to the account behind accessToken. false.ToString() sends
        /// "False".
        /// </summary>
        private FedRequestMessage GetLinkAnonymousRequest(string accessToken)
        {
            var request = new FedRequestMessage(OnlineService.Authentication, Session, "users/me/credentials")
            {
                Method = HttpMethod.Post
            };

            request.Parameters["access_token"] = accessToken;
            request.Parameters["if_exists"] = "relink_all";
            request.Parameters["resolve_conflicts"] = false.ToString();
            request.Parameters["credential"] = AnonymousCredential;
            request.Parameters["password"] = AnonymousPassword;
            return request;
        }

        /// <summary>
        /// Order: exchange the transfer code for an access token, wait for the WillLinkAccount
        /// handler to complete saveComplete, send the link request, then reconnect the client. A
        /// missing handler throws before any request. The handler's Boolean value is not inspected;
        /// only completion matters. OnlineRequestFailedException becomes its response status, or 0
        /// when there is no response.
        /// </summary>
        private async Task<HttpStatusCode> DoLinkAnonymousSession(string transferCode, CancellationToken ct)
        {
            if (World.IsServer()) throw new InvalidOperationException("This operation is client-only");
            if (WillLinkAccount == null) throw new InvalidOperationException("There must be a handler for WillLinkAccount");


            try
            {
                var session = World.GetAuthentication().Session;
                string accessToken = await session.AuthorizeTransferCode(transferCode, ct) ;
                ct.ThrowIfCancellationRequested();
                var saveComplete = new TaskCompletionSource<bool>();
                // If the handler never completes the source, cancelling ct still ends the wait.
                using (ct.Register(() => saveComplete.TrySetCanceled()))
                {

                    WillLinkAccount(this, saveComplete);
                    await saveComplete.Task;
                    ct.ThrowIfCancellationRequested();
                }
                using (var linkRequest = GetLinkAnonymousRequest(accessToken))
                {
                    await session.Federation.SendRequest(linkRequest, ct);
                    ct.ThrowIfCancellationRequested();
                    await World.GetClient().Reconnect(ct);
                    ct.ThrowIfCancellationRequested();
                }
                return HttpStatusCode.OK;

            }
            catch (OnlineRequestFailedException ex)
            {
                return ex.Response?.StatusCode ?? default(HttpStatusCode);

            }
        }

        /// <summary>
        /// Maps the status to a Boolean and reports it as a "use" action. Cancellation and timeouts
        /// return false without raising TransferCodeAction.
        /// </summary>
        public async Task<Boolean> LinkAnonymousSession(String transferCode, CancellationToken ct)
        {
            try
            {
                var res = await DoLinkAnonymousSession(transferCode,ct);
                ct.ThrowIfCancellationRequested();
                TransferCodeAction?.Invoke(this, new TransferCodeActionData("use", transferCode, res));
                return res == HttpStatusCode.OK;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (System.TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// A failed request leaves res null and records the response status. Example: a 404 raises
        /// ("create", null, NotFound) and returns null. The event fires for success and for
        /// OnlineRequestFailedException; other exceptions propagate without it.
        /// </summary>
        public async Task<TransferCode> GetTransferCode(CancellationToken ct)
        {
            if (World.IsServer()) throw new InvalidOperationException("This operation is client-only");
            TransferCode res = null;
            var statusCode = HttpStatusCode.OK;
            try
            {
                res = await Session.GetTransferCode(ct);
                ct.ThrowIfCancellationRequested();
            }
            catch (OnlineRequestFailedException ex)
            {
                statusCode = ex.Response?.StatusCode ?? default(HttpStatusCode);
            }
            TransferCodeAction?.Invoke(this, new TransferCodeActionData("create", res?.Code, statusCode));
            return res;
        }

        /// <summary>
        /// Virtual raisers, so subclasses can add behaviour while still raising the events.
        /// </summary>
        protected virtual void OnOpenSessionSucceded(Session session)
        {
            OpenSessionSucceded?.Invoke(this, session);
        }
        protected virtual void OnOpenSessionFailed(Exception e)
        {
            OpenSessionFailed?.Invoke(this, e);
        }

        /// <summary>
        /// Bans go out as a world event, not as a component event.
        /// </summary>
        protected virtual void OnUserBanned(BannedFrom bannedFrom)
        {
            World.RaiseEvent(ClientLink.UserBanned, bannedFrom);
        }

    }

    // Native functions
    public partial class AuthenticationComponent : Component
    {
        /// <summary>
        /// Each read calls native code through Self, so it throws ObjectDisposedException once the
        /// handle is released. Marshal.PtrToStringAnsi copies the ANSI string into a managed string
        /// and returns null for a zero pointer.
        /// </summary>
        public string AnonymousUsername
        {
            get { return Marshal.PtrToStringAnsi(AuthenticationComponent_GetAnonymousUsername(((INativeReference)this).Self)); }
        }
        public string AnonymousPassword
        {
            get { return Marshal.PtrToStringAnsi(AuthenticationComponent_GetAnonymousPassword(((INativeReference)this).Self)); }
        }

        public string AnonymousCredentialType
        {
            get { return Marshal.PtrToStringAnsi(AuthenticationComponent_GetAnonymousCredentialType(((INativeReference)this).Self)); }
        }

        protected string DeviceInfo_private
        {
            get { return Marshal.PtrToStringAnsi(AuthenticationComponent_GetDeviceInfo_private(((INativeReference)this).Self)); }
        }

        protected string GDID_private
        {
            get { return Marshal.PtrToStringAnsi(AuthenticationComponent_GetGDID_private(((INativeReference)this).Self)); }
        }

        /// <summary>
        /// Native entry points, all using cdecl and taking the handle returned by
        /// AuthenticationComponent_Construct.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AuthenticationComponent_Destruct(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AuthenticationComponent_Construct();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AuthenticationComponent_GetAnonymousUsername(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AuthenticationComponent_GetAnonymousPassword(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AuthenticationComponent_GetAnonymousCredentialType(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AuthenticationComponent_GetDeviceInfo_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AuthenticationComponent_GetGDID_private(IntPtr self);

    }

    // memory management functions
    public partial class AuthenticationComponent : IDisposable, INativeReference
    {
        /// <summary>
        /// Every native call goes through this guard, so a zero handle becomes
        /// ObjectDisposedException instead of reaching native code.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        protected event Action Disposing;

        /// <summary>
        /// With autoDestroy false the native object is owned elsewhere: the finalizer is suppressed
        /// and CloseHandle will not destroy it.
        /// </summary>
        protected void InitSelf(IntPtr _self, Boolean autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy) GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The handle is zeroed after destruction, so a second call does nothing and later native
        /// reads throw.
        /// </summary>
        void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                AuthenticationComponent_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        // dispose of c# resources and objects
        void IDisposable.Dispose()
        {
            // Suppressing finalization after disposal means the not-disposed warning in the
            // finalizer is never printed for disposed objects.
            Dispose2(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose()
        {
            (this as IDisposable).Dispose();
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. Disposing fires only on an explicit
        /// dispose, while the native handle is released on every first call. The finalizer only
        /// writes a warning and does not call this method.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }
                // free unmanaged resources
                CloseHandle();
                disposed = true;
            }
        }

        // finalizer
        ~AuthenticationComponent()
        {
            Console.WriteLine("WARNING: Object of type " + "AuthenticationComponent" + " was not disposed");
        }

        protected virtual void ConstructNative()
        {
            // Owns a newly constructed native object, with autoDestroy left at true so Dispose
            // destroys it.
            InitSelf(AuthenticationComponent_Construct());
        }

        [TemplateIgnore(true)]
        IntPtr self = IntPtr.Zero;
        /// <summary>
        /// Guards Dispose2 against running its cleanup twice.
        /// </summary>
        Boolean disposed = false;
        /// <summary>
        /// Decides whether CloseHandle destroys the native object; set through InitSelf.
        /// </summary>
        Boolean autoDestroy = true;

    }

    public partial class AuthenticationComponent
    {
        /// <summary>
        /// Payload of TransferCodeAction. Action is "create" or "use", Code may be null, and Result
        /// holds the HTTP status, or 0 when a failed request had no response.
        /// </summary>
        public class TransferCodeActionData
        {
            public String Action { get;  }
            public String Code { get;  }
            public HttpStatusCode? Result { get; }

            public TransferCodeActionData(String action, string code, HttpStatusCode? result)
            {
                Action = action;
                Code = code;
                Result = result;
            }
        }

        public event EventHandler<TransferCodeActionData> TransferCodeAction;

    }


    public partial class AuthenticationComponent : IFastAccess
    {
        /// <summary>
        /// Built lazily under GetFastToken's lock. It maps (qualified type name, member name) keys
        /// to tokens 1 to 34.
        /// </summary>
        private static Dictionary<FastTokenKey,Int32> __FastAccessMap;
        /// <summary>
        /// Level counts how many base classes up the target member lives. A non-zero level is
        /// passed to the base with one less. At level 0, tokens of computed or native-backed
        /// members are ignored, stored members are assigned with a cast that throws on a wrong
        /// type, and unknown tokens throw FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(Int32 token, Int32 level, Object value)
        {
            if (level != 0)
            {
                base.SetFastValue(token, level -1, value);
                return;
            }
            switch (token)
            {
            case 11:
            case 12:
            case 13:
            case 15:
            case 16:
            case 17:
            case 18:
            case 23:
            case 29:
            case 30:
            case 31:
            case 32:
            case 33:
            case 34:
                break;
            case 1:
                infos = (global::Ixtarex.Engine.AuthenticationComponent.DeviceInfosImpl)value;
                break;
            case 2:
                OpenSessionSucceded = (global::Ixtarex.Engine.AuthenticationComponent.OpenSessionHandler)value;
                break;
            case 3:
                OpenSessionFailed = (global::System.EventHandler<System.Exception>)value;
                break;
            case 4:
                WillLinkAccount = (global::System.EventHandler<global::System.Threading.Tasks.TaskCompletionSource<bool>>)value;
                break;
            case 5:
                TransferCodeAction = (global::System.EventHandler<global::Ixtarex.Engine.AuthenticationComponent.TransferCodeActionData>)value;
                break;
            case 6:
                openSession = (global::Ixtarex.Util.NonConcurrentTask<global::Ixtarex.Engine.ResultWithException>)value;
                break;
            case 7:
                self = (global::System.IntPtr)value;
                break;
            case 8:
                Disposing = (global::System.Action)value;
                break;
            case 9:
                autoDestroy = (global::System.Boolean)value;
                break;
            case 10:
                disposed = (global::System.Boolean)value;
                break;
            case 14:
                Session = (global::Ixtarex.OnlinePlatform.Session)value;
                break;
            case 19:
                SuperPassword = (global::System.String)value;
                break;
            case 20:
                SuperCredential = (global::Ixtarex.OnlinePlatform.Credential)value;
                break;
            case 21:
                IsUpgradeRequired = (global::System.Boolean)value;
                break;
            case 22:
                IsMandatoryUpdate = (global::System.Boolean)value;
                break;
            case 24:
                InitialScopesClient = (global::System.Collections.Generic.List<global::System.String>)value;
                break;
            case 25:
                InitialScopesServer = (global::System.Collections.Generic.List<global::System.String>)value;
                break;
            case 26:
                InitialScopes = (global::System.Collections.Generic.List<global::System.String>)value;
                break;
            case 27:
                IsFullyBanned = (global::System.Boolean)value;
                break;
            case 28:
                DeviceIdTimeOut = (global::System.Int32)value;
                break;
            default:
                throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Synchronized on a static method locks on the type, so the map is built once even under
        /// concurrent first calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new Int32 GetFastToken(FastTokenKey fastTokenKey, Int32 level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, Int32>(34){
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","infos")]=1,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","OpenSessionSucceded")]=2,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","OpenSessionFailed")]=3,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","WillLinkAccount")]=4,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","TransferCodeAction")]=5,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","openSession")]=6,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","self")]=7,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","Disposing")]=8,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","autoDestroy")]=9,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","disposed")]=10,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","DeviceInfos")]=11,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","DeviceLogContext")]=12,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","LogContext")]=13,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","Session")]=14,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","FedId")]=15,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","AnonymousCredential")]=16,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","Password")]=17,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","DeviceId")]=18,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","SuperPassword")]=19,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","SuperCredential")]=20,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","IsUpgradeRequired")]=21,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","IsMandatoryUpdate")]=22,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","CanMakeRequests")]=23,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","InitialScopesClient")]=24,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","InitialScopesServer")]=25,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","InitialScopes")]=26,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","IsFullyBanned")]=27,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","DeviceIdTimeOut")]=28,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","Ixtarex.Engine.INativeReference.Self")]=29,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","AnonymousUsername")]=30,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","AnonymousPassword")]=31,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","AnonymousCredentialType")]=32,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","DeviceInfo_private")]=33,
[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AuthenticationComponent","GDID_private")]=34,
};
            }
            Int32 value;
            // Keys not declared here are looked up in Component with level + 1. Example: "Session"
            // found by a call at level 1 returns 14 | (1 << 24) = 16777230, so the high byte holds
            // the level and the low bits hold the token.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value)) value = Component.GetFastToken(fastTokenKey, level + 1);
            else value |= level << 24;
            return value;
        }
    }


}
