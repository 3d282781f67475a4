/*
 * Signs an engine world in to the online platform and keeps the resulting session. On creation it
 * reads native device information, and on each update it publishes the device GDID once one is
 * available. It opens anonymous client sessions, which run through the openSession runner, and
 * game-server or per-user sessions opened with the super credential, all through the platform
 * Federation. The open paths set the shared Session, IsUpgradeRequired, IsMandatoryUpdate and
 * IsFullyBanned state, and they raise success, failure, ban or upgrade notifications. Transfer
 * codes can be created from the current session or redeemed to link accounts, with each outcome
 * reported through TransferCodeAction, and an integer-token fast-access interface reads and writes
 * most members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using atlas;
using EngineOnline.OnlinePlatform;
using Ixtarex;
using Ixtarex.Atlas;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
	[KeepInHeadlessMode(true)]
	[ComponentAttribute("Online Platform/Authentication", true)]
	public partial class AuthenticationComponent : Ixtarex.Engine.Component, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Null when OnCreate could not read native device info, which is why DeviceId and
		/// RunOpenAnonymousSession check it before use.
		/// </summary>
		[TemplateIgnore(true)]
		public IDeviceInfos DeviceInfos
		{
			get
			{
				return this.infos;
			}
		}

		[TemplateIgnore(true)]
		public LogContext DeviceLogContext
		{
			get
			{
				// Builds a new context on every read. DeviceInfos is dereferenced directly, so
				// OnCreate must have filled it. The gdid entry holds the DeviceId task itself, not
				// an awaited string.
				return new LogContext("Device", new
				{
					model = DeviceInfos.Model,
					firmware = DeviceInfos.Firmware,
					gdid = this.DeviceId,
					cr = DeviceInfos.Carrier,
					cc = DeviceInfos.Country,
					lang = DeviceInfos.Language
				});
			}
		}

		public LogContext LogContext
		{
			get
			{
				// Reading AnonymousCredential here can trigger AtlasSystem creation through
				// GetAnonymous when no credential argument was given.
				return new LogContext("Authentication", new
				{
					fed = this.FedId,
					anon = this.AnonymousCredential,
					super = this.SuperCredential
				}).Add(this.DeviceLogContext);
			}
		}

		/// <summary>
		/// Raised by the anonymous path only after the config status check passes, and by
		/// OpenSessionForUser; GetClientSessionAsync waits on it.
		/// </summary>
		public event AuthenticationComponent.OpenSessionHandler OpenSessionSucceded;
		/// <summary>
		/// Raised for online request errors other than bans and upgrade requirements.
		/// </summary>
		public event EventHandler<Exception> OpenSessionFailed;
		/// <summary>
		/// Each handler receives a completion source that must be completed before the link request
		/// is sent; DoLinkAnonymousSession refuses to run with no handler attached.
		/// </summary>
		public event EventHandler<TaskCompletionSource<bool>> WillLinkAccount;
		/// <summary>
		/// Raised with action "create" by GetTransferCode and "use" by LinkAnonymousSession,
		/// carrying the HTTP status of the attempt.
		/// </summary>
		public event EventHandler<AuthenticationComponent.TransferCodeActionData> TransferCodeAction;


		/// <summary>
		/// Set by the anonymous and game-server open paths; sessions opened by OpenSessionForUser
		/// are not stored here.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(true)]
		public Session Session { get; private set; }

		[Browsable(true)]
		[TemplateIgnore(true)]
		public Credential FedId
		{
			get
			{
				// Copying to a local keeps the null check and the read on the same reference.
				Session session = this.Session;
				if (session == null)
				{
					return default(Credential);
				}
				return session.FedId;
			}
		}

		[TemplateIgnore(true)]
		[Browsable(true)]
		public Credential AnonymousCredential
		{
			get
			{
				// A credential passed as an application argument takes precedence; otherwise an
				// anonymous credential is built from the Gaia anonymous id.
				return (Credential)(GameApplication.Instance.Args.Credential ?? (string)new Credential(CredentialType.anonymous, this.GetAnonymous()));
			}
		}

		/// <summary>
		/// Creates AtlasSystem on demand, because the Gaia anonymous id is read only after the
		/// system exists.
		/// </summary>
		private string GetAnonymous()
		{
			AtlasSystem system = GameApplication.Instance.GetSystem<AtlasSystem>();
			if (!system.IsCreated())
			{
				system.TriggerCreation();
			}
			return Gaia.GetAnonymous();
		}

		[TemplateIgnore(true)]
		[Browsable(true)]
		public string Password
		{
			get
			{
				// Pairs with AnonymousCredential: the password argument if given, else the Gaia
				// anonymous password.
				return GameApplication.Instance.Args.Password ?? this.GetAnonymousPassword();
			}
		}

		/// <summary>
		/// Same on-demand AtlasSystem creation as GetAnonymous, before the anonymous password is
		/// read.
		/// </summary>
		private string GetAnonymousPassword()
		{
			AtlasSystem system = GameApplication.Instance.GetSystem<AtlasSystem>();
			if (!system.IsCreated())
			{
				system.TriggerCreation();
			}
			return Gaia.GetAnonymousPassword();
		}

		/// <summary>
		/// Chosen in order: the DeviceId argument, then the GDID task from device info, which stays
		/// pending until OnUpdate completes it, and otherwise an already completed "default".
		/// </summary>
		[TemplateIgnore(true)]
		public Task<string> DeviceId
		{
			get
			{
				if (GameApplication.Instance.Args.DeviceId != null)
				{
					return Task.FromResult<string>(GameApplication.Instance.Args.DeviceId);
				}
				if (DeviceInfos != null)
				{
					return DeviceInfos.GDID;
				}
				return Task.FromResult<string>("default");
			}
		}

		/// <summary>
		/// Set only by the constructor when both super arguments are present; otherwise null is
		/// passed on to the server open calls.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(true)]
		public string SuperPassword { get; protected set; }

		[TemplateIgnore(true)]
		[Browsable(true)]
		public Credential SuperCredential { get; protected set; }

		[TemplateIgnore(true)]
		[Browsable(true)]
		public bool IsUpgradeRequired { get; private set; }

		[TemplateIgnore(true)]
		[Browsable(true)]
		public bool IsMandatoryUpdate { get; private set; }

		/// <summary>
		/// Both flags only ever become true inside this class, so once either is set every later
		/// anonymous open fails immediately.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(true)]
		public bool CanMakeRequests
		{
			get
			{
				return !this.IsUpgradeRequired && !this.IsMandatoryUpdate;
			}
		}

		/// <summary>
		/// Scopes used by the parameterless OpenAnonymousSession overload.
		/// </summary>
		public List<string> InitialScopesClient { get; set; } = new List<string>
		{
			"auth",
			"config",
			"storage_ro",
			"storage",
			"social"
		};

		public List<string> InitialScopes { get; set; }

		/// <summary>
		/// Set true when an anonymous open hits UserBannedException, and reset to false after an
		/// open that does not throw.
		/// </summary>
		public bool IsFullyBanned { get; set; }

		/// <summary>
		/// Milliseconds to wait for the device id during an anonymous open; 10000 is ten seconds.
		/// </summary>
		public int DeviceIdTimeOut { get; set; } = 10000;

		/// <summary>
		/// Every anonymous open is routed through this runner by OpenAnonymousSession, together
		/// with the caller's token.
		/// </summary>
		private NonConcurrentTask<ResultWithException> openSession = new NonConcurrentTask<ResultWithException>(1);

		/// <summary>
		/// Super credential and password are copied only as a pair; if either argument is missing,
		/// both stay null.
		/// </summary>
		public AuthenticationComponent()
		{
			this.InitialScopes = new List<string>();
			GameApplication.Arguments args = GameApplication.Instance.Args;
			if (args.SuperCredential != null && args.SuperPassword != null)
			{
				this.SuperPassword = args.SuperPassword;
				this.SuperCredential = (Credential)args.SuperCredential;
			}
		}

		/// <summary>
		/// The native call fills a pointer and length, and a nonzero return leaves infos null so
		/// later code runs without device details.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();
			IntPtr deviceInfoPtr = IntPtr.Zero;
			int length = 0;
			if (Gaia.GetDeviceInfo(ref deviceInfoPtr, ref length) != 0)
			{
				return;
			}

			// The ANSI string is copied before the native buffer is freed; freeing first would
			// leave nothing valid to read.
			string deviceInfoJson = Marshal.PtrToStringAnsi(deviceInfoPtr);
			Bridge.FreeUnmanagedMemory(ref deviceInfoPtr);
			infos = new DeviceInfosImpl(Json.LoadObject(deviceInfoJson));
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// Once the GDID task has completed, polling stops. TrySetResult also means only the
			// first value ever sticks. Without device infos there is no GDID to wait for.
			if (infos == null || infos.gdidTcs.Task.IsCompleted)
				return;
			// While Gaia is initialized, only a non-empty GDID completes the task, so polling
			// repeats every frame until one appears.
			if(EngineOnlineDll.GaiaIsInitialized)
			{
				string gdid = Gaia.GetGDID();
				if (!string.IsNullOrEmpty(gdid))
				{
					infos.gdidTcs.TrySetResult(gdid);
				}
			}
			else if (EngineOnlineDll.GaiaUpgradeRequired) {
				string gdid = Gaia.GetGDID();
				infos.gdidTcs.TrySetResult(gdid);
			}
		}

		/// <summary>
		/// Does not open a session itself: it returns the current open session, or waits for the
		/// next OpenSessionSucceded that carries the session now held in Session.
		/// </summary>
		public async Task<Session> GetClientSessionAsync(CancellationToken ct)
		{
			Session currentSession = this.Session;
			if (currentSession != null && currentSession.IsOpen)
			{
				return this.Session;
			}
			TaskCompletionSource<Session> taskSource = new TaskCompletionSource<Session>();
			// Cancelling ct marks the task canceled, so the await below throws
			// OperationCanceledException.
			using (CancellationTokenRegistration cancelTokenRegistration = ct.Register(delegate()
			{
				taskSource.TrySetCanceled();
			}))
			{
				AuthenticationComponent.OpenSessionHandler onSessionOpenedDelegate = delegate(AuthenticationComponent sender, Session session)
				{
					// Filters out sessions that are not the component's own, such as those raised
					// by OpenSessionForUser.
					if (this.Session == session)
					{
						taskSource.TrySetResult(session);
					}
				};
				try
				{
					this.OpenSessionSucceded += onSessionOpenedDelegate;
					return await taskSource.Task;
				}
				finally
				{
					// Unsubscribing in finally removes the handler whether the wait completes, is
					// cancelled or throws.
					this.OpenSessionSucceded -= onSessionOpenedDelegate;
				}
			}
		}

		/// <summary>
		/// Closes the session but leaves the Session reference in place.
		/// </summary>
		public void Disconnect()
		{
			Session session = this.Session;
			if (session != null)
			{
				session.Close();
			}
		}

		public async Task<ResultWithException> OpenAnonymousSession(CancellationToken ct)
		{
			return await this.OpenAnonymousSession(this.InitialScopesClient, ct);
		}

		/// <summary>
		/// The scope list and token are captured by the lambda, so the runner executes
		/// RunOpenAnonymousSession with them.
		/// </summary>
		public async Task<ResultWithException> OpenAnonymousSession(List<string> initialScope, CancellationToken ct)
		{
			return await this.openSession.RunTask(() => this.RunOpenAnonymousSession(initialScope, ct), ct);
		}

		/// <summary>
		/// Scopes of the session a game server opens with its super credential.
		/// </summary>
		public List<string> InitialScopesServer { get; set; } = new List<string>() { "storage_restricted", "chat", "message", "storage_ro", "leaderboard_override", "social_trophies", "storage", "social_group", "leaderboard_ro", "social_event", "clusters", "config", "message_secured", "leaderboard_restricted", "message_broadcast", "alert", "auth", "lobby", "leaderboard", "social", "social_clan" };

		/// <summary>
		/// Uses the broad server scope list together with the super credential.
		/// </summary>
		public async Task<ResultWithException> OpenGameServerSession(CancellationToken ct)
		{
			return await this.OpenGameServerSession(this.InitialScopesServer, ct);
		}

		/// <summary>
		/// Unlike the anonymous path, this neither goes through the openSession runner nor checks
		/// CanMakeRequests or raises session events.
		/// </summary>
		public async Task<ResultWithException> OpenGameServerSession(List<string> initialScope, CancellationToken ct)
		{
			if (this.Session != null && this.Session.IsOpen)
			{
				return true;
			}
			try
			{
				Federation fed = base.World.GetOnlinePlatform().Federation;
				// DeviceId is awaited here with no timeout, unlike the anonymous path.
				this.Session = await fed.OpenSession(this.SuperCredential, this.SuperPassword, await this.DeviceId, null, initialScope, ct);
				ct.ThrowIfCancellationRequested();
			}
			catch (Exception e)
			{
				// Online errors come back as a failed result; any other error is rethrown.
				if (!(e is IOnlineRequestException))
				{
					throw;
				}
				return e;
			}
			// A null or closed session gives false rather than an exception.
			return this.Session?.IsOpen ?? false;
		}

		/// <summary>
		/// Runs inside the openSession runner. Flags are checked first, then the device id is
		/// awaited, then the session is opened and the config status checked before success is
		/// announced.
		/// </summary>
		private async Task<ResultWithException> RunOpenAnonymousSession(List<string> initialScope, CancellationToken ct)
		{
			// A caller that arrives after a session is already open gets true straight away.
			if (this.Session != null && this.Session.IsOpen)
			{
				return true;
			}
			try
			{
				// Once an upgrade or mandatory update has been flagged, every later attempt fails
				// here without a request being sent.
				if (!this.CanMakeRequests)
				{
					throw new UpgradeRequiredException("An upgrade is required");
				}
				OnlinePlatformComponent platform = base.World.GetOnlinePlatform();
				if (platform == null)
				{
					// Without an online platform the result carries a null exception instead of
					// throwing.
					return (Exception)null;
				}
				Federation fed = platform.Federation;

				string deviceId;
				// The device id waits for the GDID that OnUpdate publishes, for at most
				// DeviceIdTimeOut milliseconds.
				using (CancellationTokenSource lcts = CancellationTokenSource.CreateLinkedTokenSource(ct))
				{
					// The linked source ends the wait either on caller cancellation or when
					// DeviceIdTimeOut elapses.
					lcts.CancelAfter(new AsyncTimeout(this.DeviceIdTimeOut));
					try
					{
						deviceId = await this.DeviceId.WithCancellation(lcts.Token);
					}
					catch (OperationCanceledException) when (!ct.IsCancellationRequested)
					{
						throw new OnlineRequestTimeout("DeviceId timeout");
					}
					// Also treats a timeout that fired just as the device id arrived as a timeout.
					if (lcts.IsCancellationRequested)
					{
						throw new OnlineRequestTimeout("DeviceId timeout");
					}
				}

				// Stays null when device info is unavailable, and the open then sends no device
				// details.
				Dictionary<string, object> deviceInfos = null;
				if (this.DeviceInfos != null)
				{
					deviceInfos = new Dictionary<string, object>();
					deviceInfos["firmware"] = this.DeviceInfos.Firmware;
					deviceInfos["country"] = this.DeviceInfos.Country;
					deviceInfos["carrier"] = this.DeviceInfos.Carrier;
					deviceInfos["model"] = this.DeviceInfos.Model;
					// Null when either screen dimension is zero; see ResolutionStr.
					deviceInfos["resolution"] = this.DeviceInfos.ResolutionStr;
					deviceInfos["language"] = this.DeviceInfos.Language;
				}

				this.Session = await fed.OpenSession(this.AnonymousCredential, this.Password, deviceId, deviceInfos, initialScope, ct);
				ct.ThrowIfCancellationRequested();
				if (this.Session.IsOpen)
				{
					// Subscribing here routes bans reported later by the session to the same
					// UserBanned world event.
					this.Session.UserBanned += this.Session_UserBanned;

					// The session is already open at this point, so a required update closes it
					// again before throwing.
					Configuration.ConfigStatus status = await this.Session.Federation.GetEveStatus(ct);
					ct.ThrowIfCancellationRequested();
					// A required update throws before OpenSessionSucceded is raised.
					this.IsMandatoryUpdate = (status == Configuration.ConfigStatus.Required);
					if (this.IsMandatoryUpdate)
					{
						this.Session.Close();
						throw new UpgradeRequiredException("An upgrade is required");
					}

					this.OnOpenSessionSucceded(this.Session);
				}
				this.IsFullyBanned = false;
			}
			catch (Exception e)
			{
				// Only online request errors are turned into a returned result.
				if (!(e is IOnlineRequestException))
				{
					throw;
				}
				// Online-request cancellations are reported as ordinary failures.
				if (e is OperationCanceledException)
				{
					this.OnOpenSessionFailed(e);
				}
				else if (e is UserBannedException)
				{
					this.IsFullyBanned = true;
					this.OnUserBanned(((UserBannedException)e).BanInfo);
				}
				else if (e is UpgradeRequiredException)
				{
					// Sets IsUpgradeRequired, which nothing in this class resets, and notifies the
					// world with the current client link.
					this.IsUpgradeRequired = true;
					base.World.RaiseEvent(ClientLink.UpgradeRequired, new ClientLink.EventArgs(base.World.GetClient().CurrentClientLink));
				}
				else
				{
					this.OnOpenSessionFailed(e);
				}
				// The exception is handed back as the failed result, so callers inspect it rather
				// than catch it.
				return e;
			}
			return this.Session?.IsOpen ?? false;
		}

		private void Session_UserBanned(object sender, UserBannedException ex)
		{
			this.OnUserBanned(ex.BanInfo);
		}

		/// <summary>
		/// Returns null when an online request error occurs, after OpenSessionFailed has been
		/// raised, and leaves Session unchanged.
		/// </summary>
		public async Task<Session> OpenSessionForUser(Credential credential, string deviceId, string clientId, List<string> initialScopes = null, CancellationToken ct = default(CancellationToken))
		{
			Session session = null;
			try
			{
				Federation fed = base.World.GetOnlinePlatform().Federation;
				// The server's super credential opens the session on behalf of the given user.
				session = await fed.OpenSessionForUser(this.SuperCredential, this.SuperPassword, credential, deviceId, null, initialScopes, ct);
				if (session.IsOpen)
				{
					this.OnOpenSessionSucceded(session);
				}
			}
			catch (UserBannedException e)
			{
				this.OnUserBanned(e.BanInfo);
				throw;
			}
			catch (UpgradeRequiredException)
			{
				throw;
			}
			catch (Exception e)
			{
				// Only online request errors are swallowed: null is returned after OpenSessionFailed.
				if (!(e is IOnlineRequestException))
				{
					throw;
				}
				this.OnOpenSessionFailed(e);
			}
			return session;
		}

		/// <summary>
		/// Overridable hook through which every ban report in this class reaches the world.
		/// </summary>
		protected virtual void OnUserBanned(BannedFrom bannedFrom)
		{
			base.World.RaiseEvent(ClientLink.UserBanned, bannedFrom);
		}

		/// <summary>
		/// Builds a POST to users/me/credentials on the Authentication service using the current
		/// session. The anonymous credential and password are sent alongside the transfer access
		/// token.
		/// </summary>
		private EngineOnline.OnlinePlatform.FedRequestMessage GetLinkAnonymousRequest(string accessToken)
		{
			EngineOnline.OnlinePlatform.FedRequestMessage requestMessage = new EngineOnline.OnlinePlatform.FedRequestMessage((string)OnlineService.Authentication, this.Session, "users/me/credentials");
			requestMessage.Method = HttpMethod.Post;
			requestMessage.Parameters["access_token"] = (RequestValue)accessToken;
			requestMessage.Parameters["if_exists"] = (RequestValue)"relink_all";
			// bool.ToString gives "False", so this parameter is sent as that string.
			requestMessage.Parameters["resolve_conflicts"] = (RequestValue)false.ToString();
			requestMessage.Parameters["credential"] = (RequestValue)this.AnonymousCredential;
			// Reads the Gaia anonymous password directly, so a password argument does not apply
			// here.
			requestMessage.Parameters["password"] = (RequestValue)Gaia.GetAnonymousPassword();
			return requestMessage;
		}

		/// <summary>
		/// Order matters: the handler is checked first, then the transfer code is exchanged for an
		/// access token, then handlers complete the wait, and only after that is the link request
		/// sent.
		/// </summary>
		private async Task<HttpStatusCode> DoLinkAnonymousSession(string transferCode, CancellationToken ct)
		{
			if (this.WillLinkAccount == null)
			{
				throw new InvalidOperationException("There must be a handler for WillLinkAccount");
			}
			try
			{
				Session session = AuthenticationExtensions.GetAuthentication(base.World).Session;
				string accessToken = await session.AuthorizeTransferCode(transferCode, ct);
				ct.ThrowIfCancellationRequested();
				
				TaskCompletionSource<bool> saveComplete = new TaskCompletionSource<bool>();
				// Cancelling ct also ends the wait for WillLinkAccount handlers.
				using (CancellationTokenRegistration cancelOnTimeout = ct.Register(delegate()
				{
					saveComplete.TrySetCanceled();
				}))
				{
					this.WillLinkAccount(this, saveComplete);
					await saveComplete.Task;
					ct.ThrowIfCancellationRequested();
				}
				using (EngineOnline.OnlinePlatform.FedRequestMessage linkRequest = this.GetLinkAnonymousRequest(accessToken))
				{
					await session.Federation.SendRequest(linkRequest, ct, "D:\\projects\\grease\\local_game\\EngineOnline\\Component\\Online\\AuthenticationComponent.cs", "DoLinkAnonymousSession", 528);
					ct.ThrowIfCancellationRequested();
					throw new NotImplementedException("Should recreate portal client with new authentication");
				}
			}
			catch (OnlineRequestFailedException e)
			{
				// A failed request maps to its HTTP status, or to 0 when there was no response.
				return ((e.Response != null) ? e.Response.StatusCode : default(HttpStatusCode));
			}
		}

		/// <summary>
		/// Returns true only for a 200 status; cancellations and timeouts give false without
		/// raising TransferCodeAction.
		/// </summary>
		public async Task<bool> LinkAnonymousSession(string transferCode, CancellationToken ct)
		{
			try
			{
				HttpStatusCode responseCode = await this.DoLinkAnonymousSession(transferCode, ct);
				ct.ThrowIfCancellationRequested();
				EventHandler<AuthenticationComponent.TransferCodeActionData> transferCodeAction = this.TransferCodeAction;
				if (transferCodeAction != null)
				{
					transferCodeAction(this, new AuthenticationComponent.TransferCodeActionData("use", transferCode, new HttpStatusCode?(responseCode)));
				}
				return (responseCode == HttpStatusCode.OK);
			}
			catch (OperationCanceledException)
			{
				return false;
			}
			catch (TimeoutException)
			{
				return false;
			}
		}

		/// <summary>
		/// Requires Session to be set. A request failure is reported through TransferCodeAction
		/// with its status and a null code, and null is returned.
		/// </summary>
		public async Task<TransferCode> GetTransferCode(CancellationToken ct)
		{
			TransferCode transferCode = null;
			HttpStatusCode statusCode = HttpStatusCode.OK;
			try
			{
				transferCode = await this.Session.GetTransferCode(ct);
				ct.ThrowIfCancellationRequested();
			}
			catch (OnlineRequestFailedException e)
			{
				statusCode = ((e.Response != null) ? e.Response.StatusCode : default(HttpStatusCode));
			}
			EventHandler<AuthenticationComponent.TransferCodeActionData> transferCodeAction = this.TransferCodeAction;
			if (transferCodeAction != null)
			{
				transferCodeAction(this, new AuthenticationComponent.TransferCodeActionData("create", (transferCode != null) ? transferCode.Code : null, new HttpStatusCode?(statusCode)));
			}
			return transferCode;
		}

		protected virtual void OnOpenSessionSucceded(Session session)
		{
			// Copying the handler to a local avoids losing it to an unsubscribe between the null
			// check and the call.
			AuthenticationComponent.OpenSessionHandler openSessionSucceded = this.OpenSessionSucceded;
			if (openSessionSucceded == null)
			{
				return;
			}
			openSessionSucceded(this, session);
		}

		protected virtual void OnOpenSessionFailed(Exception e)
		{
			// Same local-copy pattern as OnOpenSessionSucceded.
			EventHandler<Exception> openSessionFailed = this.OpenSessionFailed;
			if (openSessionFailed == null)
			{
				return;
			}
			openSessionFailed(this, e);
		}
		
		/// <summary>
		/// A nonzero level passes the write to the base class one level down. Tokens 7, 8, 9, 11 to
		/// 14 and 19 are computed members, so writes to them are ignored, and unknown tokens throw
		/// FastAccessException.
		/// </summary>
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
				base.SetFastValueAtLevel(token, level - 1, value);
			else
			switch (token)
			{
				case 7:  {
	
					break;
				}
				case 8:  {
	
					break;
				}
				case 9:  {
	
					break;
				}
				case 11:  {
	
					break;
				}
				case 12:  {
	
					break;
				}
				case 13:  {
	
					break;
				}
				case 14:  {
	
					break;
				}
				case 19:  {
	
					break;
				}
				case 1:  {
					this.infos = (AuthenticationComponent.DeviceInfosImpl)value;
	
					break;
				}
				case 2:  {
					this.OpenSessionSucceded = (AuthenticationComponent.OpenSessionHandler)value;
	
					break;
				}
				case 3:  {
					this.OpenSessionFailed = (global::System.EventHandler<global::System.Exception>)value;
	
					break;
				}
				case 4:  {
					this.WillLinkAccount = (global::System.EventHandler<global::System.Threading.Tasks.TaskCompletionSource<bool>>)value;
	
					break;
				}
				case 5:  {
					this.TransferCodeAction = (global::System.EventHandler<AuthenticationComponent.TransferCodeActionData>)value;
	
					break;
				}
				case 6:  {
					this.openSession = (global::Ixtarex.Util.NonConcurrentTask<global::Ixtarex.Engine.ResultWithException>)value;
	
					break;
				}
				case 10:  {
					this.Session = (global::EngineOnline.OnlinePlatform.Session)value;
	
					break;
				}
				case 15:  {
					this.SuperPassword = (global::System.String)value;
	
					break;
				}
				case 16:  {
					this.SuperCredential = (global::EngineOnline.OnlinePlatform.Credential)value;
	
					break;
				}
				case 17:  {
					this.IsUpgradeRequired = (bool)value;
	
					break;
				}
				case 18:  {
					this.IsMandatoryUpdate = (bool)value;
	
					break;
				}
				case 20:  {
					this.InitialScopesClient = (global::System.Collections.Generic.List<global::System.String>)value;
	
					break;
				}
				case 21:  {
					this.InitialScopes = (global::System.Collections.Generic.List<global::System.String>)value;
	
					break;
				}
				case 22:  {
					this.IsFullyBanned = (bool)value;
	
					break;
				}
				case 23:  {
					this.DeviceIdTimeOut = (int)value;
	
					break;
				}
				default: {
					throw new global::Ixtarex.Aspects.FastAccessException(token);
				}
			}
		}
		
		/// <summary>
		/// Mirrors SetFastValue. Token 14 returns the DeviceId task rather than a string, and token
		/// 19 is computed on each read.
		/// </summary>
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
				return base.GetFastValueAtLevel(token, level - 1);
			else
			switch (token)
			{
				case 1: {
					
					return this.infos;
				}
				case 2: {
					
					return this.OpenSessionSucceded;
				}
				case 3: {
					
					return this.OpenSessionFailed;
				}
				case 4: {
					
					return this.WillLinkAccount;
				}
				case 5: {
					
					return this.TransferCodeAction;
				}
				case 6: {
					
					return this.openSession;
				}
				case 7: {
					
					return this.DeviceInfos;
				}
				case 8: {
					
					return this.DeviceLogContext;
				}
				case 9: {
					
					return this.LogContext;
				}
				case 10: {
					
					return this.Session;
				}
				case 11: {
					
					return this.FedId;
				}
				case 12: {
					
					return this.AnonymousCredential;
				}
				case 13: {
					
					return this.Password;
				}
				case 14: {
					
					return this.DeviceId;
				}
				case 15: {
					
					return this.SuperPassword;
				}
				case 16: {
					
					return this.SuperCredential;
				}
				case 17: {
					
					return this.IsUpgradeRequired;
				}
				case 18: {
					
					return this.IsMandatoryUpdate;
				}
				case 19: {
					
					return this.CanMakeRequests;
				}
				case 20: {
					
					return this.InitialScopesClient;
				}
				case 21: {
					
					return this.InitialScopes;
				}
				case 22: {
					
					return this.IsFullyBanned;
				}
				case 23: {
					
					return this.DeviceIdTimeOut;
				}
				default: {
					throw new global::Ixtarex.Aspects.FastAccessException(token);
				}
			}
		}
		
		/// <summary>
		/// Builds the 23-entry name-to-token map lazily under a lock on the type. Keys not found
		/// are resolved by the base class at level + 1, and found tokens carry the level in bits 24
		/// and up; for example, Session at level 2 gives 10 | (2 &lt;&lt; 24) = 33554442.
		/// </summary>
		protected static int ags(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			lock(typeof(global::EngineOnline.Engine.AuthenticationComponent))
			{
				if (global::EngineOnline.Engine.AuthenticationComponent.__FastAccessMap == null)
					global::EngineOnline.Engine.AuthenticationComponent.__FastAccessMap = new global::System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int>(23)
					{
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"infos"), 1
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"OpenSessionSucceded"), 2
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"OpenSessionFailed"), 3
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"WillLinkAccount"), 4
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"TransferCodeAction"), 5
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"openSession"), 6
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"DeviceInfos"), 7
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"DeviceLogContext"), 8
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"LogContext"), 9
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"Session"), 10
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"FedId"), 11
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"AnonymousCredential"), 12
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"Password"), 13
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"DeviceId"), 14
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"SuperPassword"), 15
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"SuperCredential"), 16
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"IsUpgradeRequired"), 17
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"IsMandatoryUpdate"), 18
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"CanMakeRequests"), 19
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"InitialScopesClient"), 20
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"InitialScopes"), 21
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"IsFullyBanned"), 22
						},
						{
							new global::Ixtarex.Aspects.FastTokenKey(@"[EngineOnline.dll]EngineOnline.Engine.AuthenticationComponent", @"DeviceIdTimeOut"), 23
						},
					};
				int ___ret__;
				if (!global::EngineOnline.Engine.AuthenticationComponent.__FastAccessMap.TryGetValue(fastTokenKey, out ___ret__))
					___ret__ = global::Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
				else
					___ret__ |= level << 24;
				return ___ret__;
			}
		}
		
		
		/// <summary>
		/// Filled by OnCreate and completed with the GDID by OnUpdate; the fast-access setter can
		/// replace it.
		/// </summary>
		private DeviceInfosImpl infos;

		/// <summary>
		/// Shared by all instances and built on first use by ags.
		/// </summary>
		private static Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
		
		
		/// <summary>
		/// Device details parsed from the native JSON, plus the completion source that carries the
		/// GDID.
		/// </summary>
		private class DeviceInfosImpl : AuthenticationComponent.IDeviceInfos
		{
			public string Model { get; }
			public string Carrier { get; }
			public string Country { get; private set; }
			public string Language { get; private set; }
			public string Firmware { get; }
			public string GLDID { get; }

			/// <summary>
			/// Update runs first to fill Country and Language, and the remaining fields are read
			/// once here. Missing screen sizes default to 0.
			/// </summary>
			public DeviceInfosImpl(JObject obj)
			{
				this.Update(obj);
				this.Model = obj.SafeGetString("model");
				this.Carrier = obj.SafeGetString("Carrier");
				this.Firmware = obj.SafeGetString("firmware");
				this.Width = obj.SafeGet("ScreenWidth", 0u);
				this.Height = obj.SafeGet("ScreenHeight", 0u);
			}

			/// <summary>
			/// A Country argument overrides the device's CountryCode; Language always comes from
			/// the JSON.
			/// </summary>
			public void Update(JObject obj)
			{
				Ixtarex.Engine.GameApplication.Arguments args = GameApplication.Instance.Args;
				if(!string.IsNullOrEmpty(args.Country)) {
                    this.Country = args.Country;
                } else {
					this.Country = obj.SafeGetString("CountryCode");
                }
				
				this.Language = obj.SafeGetString("Language");
			}

			public Task<string> GDID
			{
				get
				{
					return this.gdidTcs.Task;
				}
			}
			
			public uint Width { get; }
			public uint Height { get; }
			
			/// <summary>
			/// For example, 1920 by 1080 gives "1920x1080", while a zero in either dimension gives
			/// null.
			/// </summary>
			public string ResolutionStr
			{
				get
				{
					if (Width == 0 || Height == 0)
					{
						return null;
					}
					return string.Format("{0}x{1}", Width, Height);
				}
			}

			/// <summary>
			/// Completed by OnUpdate; TrySetResult there makes the first GDID stick.
			/// </summary>
			public TaskCompletionSource<string> gdidTcs { get;  } = new TaskCompletionSource<string>();
		}

		/// <summary>
		/// Payload for TransferCodeAction: the action name, the code if known, and the HTTP status.
		/// </summary>
		public class TransferCodeActionData
		{
			public string Action { get; }
			public string Code { get; }
			public HttpStatusCode? Result { get; }

			public TransferCodeActionData(string action, string code, HttpStatusCode? result)
			{
				this.Action = action;
				this.Code = code;
				this.Result = result;
			}
		}

		/// <summary>
		/// Signature for OpenSessionSucceded, passing the component and the newly opened session.
		/// </summary>
		public delegate void OpenSessionHandler(AuthenticationComponent sender, Session session);

		/// <summary>
		/// Read-only view of device details, exposed through DeviceInfos.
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
	}
}
