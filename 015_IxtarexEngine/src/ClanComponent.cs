/*
 * Keeps one user's clan membership in step with the online clan services and shares it between
 * server and client. Each public operation either forwards itself through RemoteRequest or, on the
 * side that runs it, calls a matching *Server method that works through ClanService,
 * StorageService and the clan object. The current clan lives in the synced Clan property, and the
 * player's saved profile holds the clan id or a pending join request. SetClanInProfile and
 * ResetClanServer keep these two in step, and a change to Clan leads to a sync request and to
 * alert targets being recomputed. On the server, alert callbacks for wall posts and join requests
 * update cached members, drop the pending-request cache and raise the component's events.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Sequences;
using Ixtarex.Collections;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
	[Component("Online Platform/Social/Clan", true)]
	public class ClanComponent : ClanBaseComponent
	{
		public delegate void ClanEventHandler<TEventArgs>(ClanComponent sender, TEventArgs data);

		/// <summary>
		/// Seconds for which GetPendingRequests reuses the owner's pending join requests before it
		/// asks the clan again; with 300, repeated calls within five minutes return the cached
		/// list.
		/// </summary>
		public int PendingJoinRequestCacheExpiration { get; set; } = 300;
		/// <summary>
		/// Passed to SearchClanCache only in Init, so a value set after Init does not reach the
		/// existing cache.
		/// </summary>
		public int SearchCacheExpiration { get; set; } = 300;
		/// <summary>
		/// Used twice: as the expiry given to ClanCache in Init, and as the minimum gap in seconds
		/// between unforced reloads measured from LastReloadClan.
		/// </summary>
		public int ClanCacheExpiration { get; set; } = 60;
		/// <summary>
		/// A pending join request older than this many days is dropped from the profile by
		/// ReloadClanServer and reported as declined.
		/// </summary>
		public int DaysBeforeAutomaticallyCancelingJoinRequests { get; set; } = 7;

		/// <summary>
		/// When false, the server never subscribes Alerts_NewAlertServer, so wall posts and
		/// join-request alerts are not handled here.
		/// </summary>
		protected bool ListenToAlerts { get; set; } = true;

		public event ClanEventHandler<Clan> ClanReloaded;
		public event ClanEventHandler<Clan> KickedFromClan;
		public event ClanEventHandler<ClanWallPost> ClanWallPostReceived;
		public event ClanEventHandler<Clan> ClanJoinRequestAccepted;
		public event ClanEventHandler<Clan> ClanJoinRequestDeclined;
		public event EventHandler ClanJoinRequestReceived;

		/// <summary>
		/// Create and update calls run through these shared task holders instead of calling the
		/// task methods directly.
		/// </summary>
		private SharedTask<ClanOperationResult> createClanSharedTask = new SharedTask<ClanOperationResult>(false);
		private SharedTask<ClanOperationResult> updateClanSharedTask = new SharedTask<ClanOperationResult>(false);

		private Clan _clan;
		private DateTime _lastReloadClan;
		private FastRandom random = new FastRandom();
		/// <summary>
		/// Item1 is the UTC time at which the cached list expires and Item2 is the list; null means
		/// nothing is cached, or a GroupRequest alert has cleared it.
		/// </summary>
		private Tuple<DateTime, List<SocialRequestObject>> cachedPendingRequests = null;
		/// <summary>
		/// Read and reset in ReloadClanServer, where it forces a pending request to be treated as
		/// declined.
		/// </summary>
		private bool pendingRequestWasDeclined;
		/// <summary>
		/// UTC creation time of the newest wall post already handled; OnWallPostReceived skips
		/// posts at or before it, so each alert batch only handles new posts.
		/// </summary>
		private DateTime lastHandledAlert;

		/// <summary>
		/// Backing field for NotifyKickedFrom, which carries the clan the user was removed from.
		/// </summary>
		private Clan _notifyKickedFrom;

		#region Properites
		/// <summary>
		/// UTC time of the last successful clan load, create or join; ReloadClan and
		/// ReloadClanServer refuse unforced reloads until ClanCacheExpiration seconds have passed
		/// since it.
		/// </summary>
		public DateTime LastReloadClan
		{
			get { return _lastReloadClan; }
			protected set
			{
				NotifySet(ref _lastReloadClan, value);
			}
		}

		public bool HasClan => Clan != null;
		protected ClanCache Cache { get; set; }
		protected SearchClanCache SearchCache { get; set; }


		/// <summary>
		/// Synced reliably with stream comparison, so the client sees the server's clan object;
		/// setting it goes through NotifySet and so reaches OnPropertyChanged.
		/// </summary>
		[SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.StreamCompare)]
		public Clan Clan
		{
			get { return _clan; }

			protected set
			{
				NotifySet(ref _clan, value);
			}
		}

		/// <summary>
		/// Synced on NotifySet changes and left out of templates. KickedFromClan fires only when
		/// the value actually changes to a non-null clan, so setting the same clan again does not
		/// raise the event twice.
		/// </summary>
		[SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
		[TemplateIgnore(true)]
		protected Clan NotifyKickedFrom
		{
			get { return _notifyKickedFrom; }
			set
			{
				if (NotifySet(ref _notifyKickedFrom, value))
				{
					if (value != null)
					{
						KickedFromClan?.Invoke(this, _notifyKickedFrom);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Builds both caches from the current expiration properties; GetClan, SearchClans and
		/// ResetClanServer use Cache and SearchCache, so they need Init to have run first.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			Cache = new ClanCache(World, ClanCacheExpiration);
			SearchCache = new SearchClanCache(World, SearchCacheExpiration);
		}

		/// <summary>
		/// On the server, loads the clan with a forced reload and then starts alert setup without
		/// waiting for it. Every exception, cancellation included, is swallowed here, so
		/// base.InitAsync always runs even when the clan could not be loaded.
		/// </summary>
		protected override async Task InitAsync(CancellationToken ct)
		{
			if (World.IsServer == true)
			{
				try
				{
					await ReloadClanServer(ct, true);
					ct.ThrowIfCancellationRequested();
					MoreAsync.FireAndForgetTask(InitAlertsAsync(CancellationToken));
				}
				catch (OperationCanceledException)
				{ }
				catch (Exception) { }
			}

			await base.InitAsync(ct);
		}

		#region Events
		/// <summary>
		/// Removing the handler before adding it keeps a restart from subscribing
		/// Alerts_NewAlertServer twice. InitAlertsAsync may already have added it during
		/// initialization, which is why this step runs only once IsInitialized is true.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();
			if (World.IsServer == true)
			{
				if (IsInitialized)
				{
					var alertsComponent = World.GetMessaging()?.GetUserComponent<AlertsComponent>(Session.FedId);
					if (alertsComponent != null)
					{
						if (ListenToAlerts)
						{
							alertsComponent.NewAlert -= Alerts_NewAlertServer;
							alertsComponent.NewAlert += Alerts_NewAlertServer;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribes the alert handler on the server. Clearing NotifyKickedFrom means a later
		/// kick from the same clan counts as a change and raises KickedFromClan again.
		/// </summary>
		public override void OnStop()
		{
			base.OnStop();
			if (World.IsServer == true)
			{
				if (IsInitialized)
				{
					var alertsComponent = World.GetMessaging()?.GetUserComponent<AlertsComponent>(Session.FedId);
					if (alertsComponent != null)
					{
						alertsComponent.NewAlert -= Alerts_NewAlertServer;
					}
				}
			}

			NotifyKickedFrom = null;
		}
		#endregion

		#region OnChange Events
		/// <summary>
		/// Attached to the current clan's Changed event by ResetClanServer, so edits inside the
		/// clan object trigger a sync even though the Clan reference stays the same.
		/// </summary>
		private void Clan_ChangedServer(Clan sender)
		{
			World.GetSynchronization().RequestSynchronization();
		}

		/// <summary>
		/// Runs only while Active. A change of Clan makes the server recompute alert targets and
		/// makes the client put the new clan into its local cache, and in both cases ClanReloaded
		/// fires with the new value, which may be null. Any property change then requests a sync.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			if (Active == true)
			{
				if (propertyName == nameof(Clan))
				{
					if (World.IsServer == true)
					{
						MoreAsync.FireAndForgetTask(ReloadAlerts());
					}
					else if (Cache != null && Clan != null)
					{
						Cache.AddOrReplace(Clan);
					}

					ClanReloaded?.Invoke(this, Clan);
				}

				World.GetSynchronization().RequestSynchronization();
			}
		}
		#endregion

		/// <summary>
		/// Trims the inputs and returns them with a result code, and the caller uses the trimmed
		/// values on the local path. With nameRequired false, an empty name passes (nothing to
		/// rename) but a single character still fails. Cases: "" gives BlankName when the name is
		/// required, "A" gives NameTooShort, and a blank category gives InvalidCategory. Profanity
		/// and duplicate-name checks run only when this side is not a server slave.
		/// </summary>
		protected async Task<PreConditionsResult> CheckPreConditions(CancellationToken ct, string name, string category, string description = null, bool nameRequired = true)
		{
			name = name?.Trim() ?? "";
			category = category?.Trim();
			description = description?.Trim();

			var success = new PreConditionsResult() { Result = ClanOperationResult.Success, Name = name, Category = category, Description = description };
			if (nameRequired == true && string.IsNullOrEmpty(name))
			{
				return new PreConditionsResult() { Result = ClanOperationResult.BlankName, Name = name, Category = category, Description = description };
			}
			else if ((nameRequired == true && name.Length < 2) || (nameRequired == false && name.Length == 1))
			{
				return new PreConditionsResult() { Result = ClanOperationResult.NameTooShort, Name = name, Category = category, Description = description };
			}
			else if (string.IsNullOrEmpty(category))
			{
				return new PreConditionsResult() { Result = ClanOperationResult.InvalidCategory, Name = name, Category = category, Description = description };
			}
			else if (Session == null)
			{
				return new PreConditionsResult() { Result = ClanOperationResult.SessionIsNull, Name = name, Category = category, Description = description };
			}
			if (World.GetSynchronization().IsServerSlave == false)
			{
				// Check profanity only if name or desc has changed or if there is no values set 
				bool checkName = Clan?.Name != name && string.IsNullOrEmpty(name) == false;
				string checkNameValue = checkName ? name : "";
				checkNameValue = (checkNameValue + " " + description).Trim();

				if (checkNameValue != "")
				{
					var storage = Session.GetService<StorageService>();
					var profanity = Session.GetService<ProfanityService>();
					if (storage == null || profanity == null)
					{
						return new PreConditionsResult() { Result = ClanOperationResult.ServiceOrComponentIsNull, Name = name, Category = category, Description = description };
					}
					var profile = await storage.GetProfile().GetStandardProfile(ct);
					ct.ThrowIfCancellationRequested();
					var filterResult = await profanity.FilterMessage(profile?.Language ?? "", checkNameValue, ct);
					ct.ThrowIfCancellationRequested();
					if (filterResult.HasBadWords)
					{
						return new PreConditionsResult() { Result = ClanOperationResult.ProfanityCheckFailed, Name = name, Category = category, Description = description };
					}
				}

				// Searches with the name as keywords and a limit of 1, then compares names
				// case-insensitively. A hit on the caller's own clan id is ignored, so an update
				// that keeps the same name is not rejected.
				var nameLower = name.ToLower();
				var searchResult = await SearchClansServer(ct, category, name, int.MinValue, null, int.MinValue, 1);
				ct.ThrowIfCancellationRequested();
				if (searchResult.Any(x => x.Name.ToLower() == nameLower && x.Id != Clan?.Id))
				{
					return new PreConditionsResult() { Result = ClanOperationResult.ClanWithSameNameExists, Name = name, Category = category, Description = description };
				}
			}
			return success;
		}

		#region Public Methods
		/// <summary>
		/// Throttled before forwarding. Example: with ClanCacheExpiration 60, a call 30 seconds
		/// after LastReloadClan returns TooManyReload, and a call 61 seconds after proceeds.
		/// Failures on the local path are logged and come back as Failed.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ClanOperationResult> ReloadClan(CancellationToken ct)
		{
			var now = DateTime.UtcNow;
			if (now < LastReloadClan.AddSeconds(ClanCacheExpiration))
			{
				// Nope, go away
				return ClanOperationResult.TooManyReload;
			}

			// When ShouldInvoke is set, the call goes to the other side with the same arguments
			// and its boxed result is cast back; otherwise the code below does the work here.
			// Every public operation in this class uses this pattern.
			var reloadClan = this.RemoteRequest(nameof(ReloadClan));
			if (reloadClan.ShouldInvoke)
			{
				return (ClanOperationResult)await reloadClan.InvokeAsync(ct);
			}

			var result = ClanOperationResult.Failed;
			try
			{
				result = await ReloadClanServer(ct);
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// Callers use this entry point, and the clan is created through createClanSharedTask.
		/// Unspecified scores stay int.MinValue and are passed on as null by CreateClanServer.
		/// </summary>
		public async Task<ClanOperationResult> CreateClan(CancellationToken ct, string name, string category = "Clan", string description = null, int clanMaxSize = 15, ClanMembership membership = null, string avatarUrl = null, int matchmakingScore = int.MinValue, int recommendationScore = int.MinValue, string recommendationFilter = "", CustomProperties customParams = null)
		{
			return await createClanSharedTask.RunTask(() =>
			{
				return CreateClanTask(ct, name, category, description, clanMaxSize, membership, avatarUrl, matchmakingScore, recommendationScore, recommendationFilter, customParams);
			});
		}

		/// <summary>
		/// Preconditions run before forwarding, so invalid input is rejected without a remote call.
		/// The forwarded call carries the raw arguments, and only the local path uses the trimmed
		/// values from preconditionResult.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		private async Task<ClanOperationResult> CreateClanTask(CancellationToken ct, string name, string category, string description, int clanMaxSize, ClanMembership membership, string avatarUrl, int matchmakingScore, int recommendationScore, string recommendationFilter, CustomProperties customParams = null)
		{
			var result = ClanOperationResult.Failed;

			var preconditionResult = await CheckPreConditions(ct, name, category, description, true);
			ct.ThrowIfCancellationRequested();

			if (preconditionResult.Result != ClanOperationResult.Success)
			{
				return preconditionResult.Result;
			}

			var createClan = this.RemoteRequest(nameof(CreateClanTask));
			if (createClan.ShouldInvoke)
			{
				return (ClanOperationResult)await createClan.InvokeAsync(ct, name, category, description, clanMaxSize, membership, avatarUrl, matchmakingScore, recommendationScore, recommendationFilter, customParams);
			}

			try
			{
				result = await CreateClanServer(ct, preconditionResult.Name, preconditionResult.Category, preconditionResult.Description, clanMaxSize, membership, avatarUrl, null, matchmakingScore, recommendationScore, recommendationFilter, customParams);
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// An argument left at its default (null name, clanMaxSize -1, int.MinValue scores) means
		/// that field is not changed. UpdateClanServer turns these defaults into nulls.
		/// </summary>
		public async Task<ClanOperationResult> UpdateClan(CancellationToken ct, string name = null, string description = null, int clanMaxSize = -1, ClanMembership membership = null, string avatarUrl = null, int matchmakingScore = int.MinValue, int recommendationScore = int.MinValue, string recommendationFilter = "", CustomProperties customParams = null)
		{
			return await updateClanSharedTask.RunTask(() =>
			{
				return UpdateClanTask(ct, name, description, clanMaxSize, membership, avatarUrl, matchmakingScore, recommendationScore, recommendationFilter, customParams);
			});
		}

		/// <summary>
		/// Fails at once when there is no clan, and validates against the clan's existing category
		/// because the category cannot be changed here. This method checks the component's
		/// CancellationToken rather than ct after each await.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		private async Task<ClanOperationResult> UpdateClanTask(CancellationToken ct, string name, string description, int clanMaxSize, ClanMembership membership, string avatarUrl, int matchmakingScore, int recommendationScore, string recommendationFilter, CustomProperties customParams = null)
		{
			var result = ClanOperationResult.Failed;

			if (Clan == null)
			{
				return result;
			}

			var preconditionResult = await CheckPreConditions(ct, name, Clan.Category, description, false);
			if (CancellationToken.IsCancellationRequested == true)
			{
				return result;
			}

			if (preconditionResult.Result != ClanOperationResult.Success)
			{
				return preconditionResult.Result;
			}

			var updateClan = this.RemoteRequest(nameof(UpdateClanTask));
			if (updateClan.ShouldInvoke)
			{

				return (ClanOperationResult)await updateClan.InvokeAsync(ct, preconditionResult.Name, preconditionResult.Description, clanMaxSize, membership, avatarUrl, matchmakingScore, recommendationScore, recommendationFilter, customParams);
			}

			try
			{
				result = await UpdateClanServer(ct, preconditionResult.Name, null, preconditionResult.Description, clanMaxSize, membership, avatarUrl, null, matchmakingScore, recommendationScore, recommendationFilter, customParams);
				if (CancellationToken.IsCancellationRequested == true)
				{
					//
					// Paranoid Android : double check if the task has been invalidated in the mean time
					// because the server side can sometimes take futher action when updated
					// for exemple matchmaking recalibration
					//
					return result;
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// Returns Failed without forwarding when no clan is loaded on the calling side. Passing
		/// leaveAllGroups also removes the user from every social group through LeaveClanServer.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ClanOperationResult> LeaveClan(CancellationToken ct, bool leaveAllGroups)
		{
			var result = ClanOperationResult.Failed;
			if (Clan == null)
			{
				return result;
			}

			var leaveClan = this.RemoteRequest(nameof(LeaveClan));
			if (leaveClan.ShouldInvoke)
			{
				return (ClanOperationResult)await leaveClan.InvokeAsync(ct, leaveAllGroups);
			}

			try
			{
				result = await LeaveClanServer(ct, leaveAllGroups);
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// Forwards or calls JoinClanServer. The result can be Success, WaitingRequestApproval,
		/// MaximumNumberOfClansAttained or MaximumNumberOfMembersAttained, and any unexpected error
		/// is logged and returned as Failed.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ClanOperationResult> JoinClan(CancellationToken ct, string clanId)
		{
			var joinClan = this.RemoteRequest(nameof(JoinClan));
			if (joinClan.ShouldInvoke)
			{
				return (ClanOperationResult)await joinClan.InvokeAsync(ct, clanId);
			}

			var result = ClanOperationResult.Failed;
			try
			{
				result = await JoinClanServer(ct, clanId);
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// Returns an empty list unless the caller owns a clan whose membership is not Open. On a
		/// refresh the cache stores the list with duplicate ids removed but returns the raw list,
		/// so the first call can contain duplicates that later cached calls do not.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<List<SocialRequestObject>> GetPendingRequests(CancellationToken ct)
		{
			var getPendingRequests = this.RemoteRequest(nameof(GetPendingRequests));
			if (getPendingRequests.ShouldInvoke)
			{
				return (List<SocialRequestObject>)await getPendingRequests.InvokeAsync(ct);
			}

			try
			{
				if (Clan?.IsOwner(Clan.Caller) == true && Clan.Membership != ClanMembership.Open)
				{
					if (cachedPendingRequests == null || cachedPendingRequests.Item1 < DateTime.UtcNow)
					{
						var requests = await Clan.GetPendingRequests(Session, ct);
						ct.ThrowIfCancellationRequested();
						cachedPendingRequests = Tuple.Create(DateTime.UtcNow.AddSeconds(PendingJoinRequestCacheExpiration), requests.DistinctBy(x => x.Id).ToList());
						return requests;
					}
					return cachedPendingRequests.Item2;
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return new List<SocialRequestObject>();
		}

		/// <summary>
		/// After a decline, the request id is also removed from the cached list so the next cached
		/// GetPendingRequests no longer shows it.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ClanOperationResult> DeclinePendingRequest(CancellationToken ct, string requestId)
		{
			var declinePendingRequest = this.RemoteRequest(nameof(DeclinePendingRequest));
			if (declinePendingRequest.ShouldInvoke)
			{
				return (ClanOperationResult)await declinePendingRequest.InvokeAsync(ct, requestId);
			}

			try
			{
				var result = await DeclinePendingRequestServer(ct, requestId);
				cachedPendingRequests?.Item2.RemoveAll(x => x.Id == requestId);
				return result.Result;
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return ClanOperationResult.Failed;
		}

		/// <summary>
		/// Same cache pruning as DeclinePendingRequest, applied after an accepted request.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ClanOperationResult> AcceptPendingRequest(CancellationToken ct, string requestId)
		{
			var acceptPendingRequest = this.RemoteRequest(nameof(AcceptPendingRequest));
			if (acceptPendingRequest.ShouldInvoke)
			{
				return (ClanOperationResult)await acceptPendingRequest.InvokeAsync(ct, requestId);
			}

			try
			{
				var result = await AcceptPendingRequestServer(ct, requestId);
				cachedPendingRequests?.Item2.RemoveAll(x => x.Id == requestId);
				return result.Result;
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return ClanOperationResult.Failed;
		}

		/// <summary>
		/// The owner check is done only on the local path, so a non-owner gets Failed without any
		/// service call.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ClanOperationResult> InviteMember(CancellationToken ct, Credential memberCredential)
		{
			var result = ClanOperationResult.Failed;
			if (Clan == null)
			{
				return result;
			}

			var inviteMember = this.RemoteRequest(nameof(InviteMember));
			if (inviteMember.ShouldInvoke)
			{
				return (ClanOperationResult)await inviteMember.InvokeAsync(ct, memberCredential);
			}

			try
			{
				if (Clan?.IsOwner(Clan.Caller) == true)
				{
					result = await InviteMemberServer(ct, memberCredential);
				}
			}
			catch (Exception ex)
			{
				LogGeneric(ex);
			}

			return result;
		}

		/// <summary>
		/// Kicking is allowed only for the owner, and a credential that is not a member also
		/// returns Failed (see KickMemberServer).
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ClanOperationResult> KickMember(CancellationToken ct, Credential memberCredential)
		{
			var result = ClanOperationResult.Failed;
			if (Clan == null)
			{
				return result;
			}

			var kickMember = this.RemoteRequest(nameof(KickMember));
			if (kickMember.ShouldInvoke)
			{
				return (ClanOperationResult)await kickMember.InvokeAsync(ct, memberCredential);
			}

			try
			{
				if (Clan?.IsOwner(Clan.Caller) == true)
				{
					result = await KickMemberServer(ct, memberCredential);
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// Looks in the local cache first on either side, and a forwarded result that has a clan is
		/// added to the cache. A null or empty id returns GetClanResult.Default without any lookup.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<GetClanResult> GetClan(CancellationToken ct, string clanId)
		{
			if (string.IsNullOrEmpty(clanId))
			{
				return GetClanResult.Default;
			}
			var cachedClan = Cache.GetClan(clanId);
			if (cachedClan != null)
			{
				return new GetClanResult
				{
					Clan = cachedClan,
					Result = ClanOperationResult.Success
				};
			}

			var getClan = this.RemoteRequest(nameof(GetClan));
			if (getClan.ShouldInvoke)
			{
				var result = (GetClanResult)await getClan.InvokeAsync(ct, clanId) ?? GetClanResult.Default;
				if (result.Clan != null)
				{
					Cache.AddOrReplace(result.Clan);
				}
				return result;
			}

			var clanResult = GetClanResult.Default;
			try
			{
				clanResult = await GetClanServer(ct, Session, clanId, false);
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return clanResult;
		}

		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<List<Clan>> SearchClans(CancellationToken ct, string category, string keywords = null, int recommendationScore = int.MinValue, string recommendationFilter = null, int matchmakingScore = int.MinValue)
		{
			if (string.IsNullOrEmpty(category))
			{
				return new List<Clan>();
			}

			// A plain browse with no keywords, no full recommendation pair and no matchmaking
			// score is served from up to 100 cached clans when TakeRandom returns a list.
			// Otherwise the search goes on to the remote or local service.
			if (string.IsNullOrWhiteSpace(keywords) && !(recommendationScore != int.MinValue && recommendationFilter != null) && matchmakingScore == int.MinValue)
			{
				var results = SearchCache.TakeRandom(100, !SceneExtentions.IsServer(World));
				if (results != null)
				{
					return results;
				}
			}

			var searchClans = this.RemoteRequest(nameof(SearchClans));
			if (searchClans.ShouldInvoke)
			{
				var result = (List<Clan>)await searchClans.InvokeAsync(ct, category, keywords, recommendationScore, recommendationFilter, matchmakingScore);
				if (result != null)
				{
					SearchCache.AddOrReplace(result);
				}
				return result;
			}

			try
			{
				return await SearchClansServer(ct, category, keywords, recommendationScore, recommendationFilter, matchmakingScore);
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return new List<Clan>();
		}

		#endregion
		#region Private Methods

		/// <summary>
		/// A pending join request in the profile takes precedence over the stored clan id, so the
		/// reload checks the status of the request rather than a membership. LastReloadClan is
		/// updated only when a clan was loaded; with no id the clan is cleared and the throttle is
		/// not restarted.
		/// </summary>
		protected virtual async Task<ClanOperationResult> ReloadClanServer(CancellationToken ct, bool force = false)
		{
			if (IsConnected == false)
			{
				return ClanOperationResult.NotConnected;
			}

			if (force == false)
			{
				var now = DateTime.UtcNow;
				if (now < LastReloadClan.AddSeconds(ClanCacheExpiration))
				{
					// Nope, go away
					return ClanOperationResult.TooManyReload;
				}
			}

			var result = ClanOperationResult.Failed;
			try
			{
				var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
				ct.ThrowIfCancellationRequested();

				var clanId = profile?.Clan;
				var requestClan = profile?.PendingClan;
				if (requestClan != null)
				{
					clanId = requestClan.Id;
				}

				if (string.IsNullOrEmpty(clanId) == false)
				{
					// isMyClan is true only for a real membership. For a pending request,
					// GetClanServer sets Clan only when the user already appears among the
					// members, and that is how HasClan below tells an accepted request apart.
					var clanResult = await GetClanServer(ct, Session, clanId, requestClan == null);
					ct.ThrowIfCancellationRequested();

					if (clanResult.Clan == null)
					{
						return ClanOperationResult.Failed;
					}

					if (clanResult.Result != ClanOperationResult.Success)
					{
						return clanResult.Result;
					}

					result = ClanOperationResult.Success;

					if (clanResult.Result == ClanOperationResult.Success && requestClan != null)
					{
						result = ClanOperationResult.Success;

						if (HasClan == true)
						{
							await SetClanInProfile(ct, profile, clanResult.Clan);
							ClanJoinRequestAccepted?.Invoke(this, clanResult.Clan);
						}
						else if (pendingRequestWasDeclined || requestClan.Created.AddDays(DaysBeforeAutomaticallyCancelingJoinRequests) < DateTime.UtcNow)
						{
							// Pending request was ignored or declined...
							pendingRequestWasDeclined = false;
							await SetClanInProfile(ct, profile, null);
							ClanJoinRequestDeclined?.Invoke(this, clanResult.Clan);
						}
						else
						{
							// The request is still open only while the clan's sent pending
							// requests contain its RequestId. Alerts are then reloaded so the
							// pending clan becomes an alert target.
							var sentRequests = await clanResult.Clan.GetSentPendingRequests(CancellationToken);
							if (sentRequests.Any(x => x.Id == requestClan.RequestId))
							{
								result = ClanOperationResult.WaitingRequestApproval;
								MoreAsync.FireAndForgetTask(ReloadAlerts());
							}
							else
							{
								// request was not found, remove it...
								await SetClanInProfile(ct, profile, null);
								ClanJoinRequestDeclined?.Invoke(this, clanResult.Clan);
							}
						}
					}

					LastReloadClan = DateTime.UtcNow;
				}
				else
				{
					ResetClanServer(null);
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// CancelSentPendingJoinRequestServer must return true first; it returns false when a
		/// vanished request turns out to have been accepted, which gives
		/// MaximumNumberOfClansAttained. An existing clan id in the profile also blocks creation.
		/// On success the profile is saved with the new clan and the reload throttle restarts.
		/// </summary>
		protected virtual async Task<ClanOperationResult> CreateClanServer(CancellationToken ct, string name, string category, string description, int clanMaxSize, ClanMembership membership, string avatarUrl = null, int? score = null, int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null)
		{
			var result = ClanOperationResult.Failed;
			try
			{
				var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
				ct.ThrowIfCancellationRequested();

				if (await CancelSentPendingJoinRequestServer(ct, profile) == true)
				{
					if (string.IsNullOrEmpty(profile.Clan) == false)
					{
						return ClanOperationResult.MaximumNumberOfClansAttained;
					}

					var clanService = Session.GetService<ClanService>();
					var newClan = await clanService.CreateClan(ct, name, category, description, clanMaxSize, membership, null, null, avatarUrl, score != int.MinValue ? score : null, matchmakingScore != int.MinValue ? matchmakingScore : null, recommendationScore != int.MinValue ? recommendationScore : null, recommendationFilter, customParams);
					ct.ThrowIfCancellationRequested();
					if (newClan != null)
					{
						await SetClanInProfile(ct, profile, newClan);
						LastReloadClan = DateTime.UtcNow;
						result = ClanOperationResult.Success;
					}
				}
				else if (HasClan == true)
				{
					result = ClanOperationResult.MaximumNumberOfClansAttained;
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// CancelSentPendingJoinRequestServer first drops any earlier pending request, so a user
		/// has at most one at a time. HTTP 200 means the join took effect at once, and 202 means
		/// the clan approves requests and a request id was returned. A 409 Conflict leaves all
		/// groups and reports MaximumNumberOfMembersAttained, and any other error keeps Failed.
		/// </summary>
		protected virtual async Task<ClanOperationResult> JoinClanServer(CancellationToken ct, string clanId)
		{
			var result = ClanOperationResult.Failed;
			try
			{
				var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
				ct.ThrowIfCancellationRequested();

				if (await CancelSentPendingJoinRequestServer(ct, profile) == true)
				{
					var response = await Session.GetService<ClanService>().JoinClan(ct, clanId);
					if (response != null)
					{
						if (response.StatusCode == HttpStatusCode.OK)
						{
							try
							{
								var clan = await Session.GetService<ClanService>().GetClan(ct, clanId);
								if (clan != null)
								{
									await SetClanInProfile(ct, profile, clan);
									LastReloadClan = DateTime.UtcNow;
									MoreAsync.FireAndForgetTask(SendWallNotificationServer(ct, clan, ClanNotifictionType.JoinedClan));
									result = ClanOperationResult.Success;
								}
							}
							catch (Exception exc)
							{
								// backend doesn't answer properly, reset clan to avoid unwanted behaviours
								ResetClanServer(null);
								LogGeneric(exc);
							}
						}
						else if (response.StatusCode == HttpStatusCode.Accepted)
						{
							// Reads the "id" field of the 202 response body as the request id;
							// with no id the profile is left unchanged and the result stays
							// Failed.
							var requestId = Ixtarex.Util.Json.Load(await response.GetMessage()).Value<string>("id");
							if (string.IsNullOrEmpty(requestId) == false)
							{
								await SetClanInProfile(ct, profile, null, new StandardProfile.RequestedClan(clanId, requestId));
								MoreAsync.FireAndForgetTask(ReloadAlerts());
								result = ClanOperationResult.WaitingRequestApproval;
							}
						}
					}
				}
				else if (HasClan == true)
				{
					// Reached when the old pending request had already been accepted: joining that
					// same clan counts as success, and any other clan is refused.
					if (Clan.Id != clanId)
					{
						result = ClanOperationResult.MaximumNumberOfClansAttained;
						return result;
					}
					else
					{
						result = ClanOperationResult.Success;
					}
				}
			}
			catch (OnlineRequestFailedException ex)
			{
				if (ex.Response?.StatusCode == HttpStatusCode.Conflict)
				{
					await LeaveClanServer(ct, true);
					result = ClanOperationResult.MaximumNumberOfMembersAttained;
				}
			}
			catch (System.Exception) { }

			return result;
		}

		/// <summary>
		/// A clanMaxSize of 0 or less becomes null, and int.MinValue scores become null, so only
		/// the fields that were supplied are sent. Example: clanMaxSize -1 with matchmakingScore
		/// 1200 changes the score and leaves the size alone.
		/// </summary>
		protected virtual async Task<ClanOperationResult> UpdateClanServer(CancellationToken ct, string name = null, string category = "Clan", string description = null, int clanMaxSize = -1, ClanMembership membership = null, string avatarUrl = null, long? score = null, int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null)
		{
			if (HasClan == true)
			{
				try
				{
					int? maxSize = clanMaxSize > 0 ? (int?)clanMaxSize : null;
					await Clan.UpdateClan(ct, name, category, description, maxSize, membership, avatarUrl, score, matchmakingScore != int.MinValue ? matchmakingScore : null, recommendationScore != int.MinValue ? recommendationScore : null, recommendationFilter, customParams);
					ct.ThrowIfCancellationRequested();
					return ClanOperationResult.Success;
				}
				catch (Exception exc)
				{
					LogGeneric(exc);
				}
			}
			return ClanOperationResult.Failed;
		}

		/// <summary>
		/// Clan.Me is captured before LeaveClan so the wall notification can name the leaver. That
		/// notification goes out only if members remain afterwards. The method returns Success even
		/// when there was no clan, as long as the optional group leave succeeds.
		/// </summary>
		protected virtual async Task<ClanOperationResult> LeaveClanServer(CancellationToken ct, bool leaveAllGroups)
		{
			try
			{
				var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
				ct.ThrowIfCancellationRequested();

				if (HasClan == true)
				{
					var leaver = Clan.Me;
					await Clan.LeaveClan(ct);
					if (Clan.MemberCount > 0)
					{
						MoreAsync.FireAndForgetTask(SendWallNotificationServer(ct, Clan, ClanNotifictionType.LeftClan, null, leaver));
					}
					await SetClanInProfile(ct, profile, null);
				}

				if (leaveAllGroups == true)
				{
					await Session.GetService<SocialProfileService>().LeaveAllGroups(ct, Session.FedId);
					ct.ThrowIfCancellationRequested();
				}

				return ClanOperationResult.Success;
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return ClanOperationResult.Failed;
		}

		/// <summary>
		/// isCurrentClan covers the loaded clan and a reload of the profile's own clan. Three
		/// outcomes follow: no longer a member of the current clan clears the profile and sets
		/// NotifyKickedFrom; a member makes the fetched clan current; any other clan is only
		/// cached. A 404 clears the profile for the current clan and returns NotFound, and other
		/// errors return the default result.
		/// </summary>
		protected virtual async Task<GetClanResult> GetClanServer(CancellationToken ct, Session session, string clanId, bool isMyClan)
		{
			var clanResult = GetClanResult.Default;
			bool isCurrentClan = clanId == Clan?.Id || isMyClan;

			try
			{
				var rec = await session.GetService<ClanService>().GetClan(ct, clanId);
				if (rec != null)
				{
					bool userIsInClan = rec.IsInClan(Session.FedId);

					if (userIsInClan == false && isCurrentClan == true)
					{
						Cache.AddOrReplace(rec);
						var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
						await SetClanInProfile(ct, profile, null);
						NotifyKickedFrom = rec;
					}
					else if (userIsInClan == true)
					{
						ResetClanServer(rec);
					}
					else
					{
						Cache.AddOrReplace(rec);
					}

					clanResult.Result = ClanOperationResult.Success;
					clanResult.Clan = rec;
				}
			}
			catch (OperationCanceledException)
			{
				LogGeneric($"GetClanServer was canceled when loading {clanId}");
			}
			catch (OnlineRequestFailedException ex)
			{
				if (ex.Response?.StatusCode == HttpStatusCode.NotFound)
				{
					if (isCurrentClan == true)
					{
						var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
						await SetClanInProfile(ct, profile, null);
					}

					clanResult.Result = ClanOperationResult.NotFound;
				}
			}
			catch (Exception) { }
			return clanResult;
		}

		/// <summary>
		/// Throws inside the try when Clan is null, which is logged and returned as Failed.
		/// </summary>
		protected virtual async Task<ClanOperationResult> InviteMemberServer(CancellationToken ct, Credential memberCredential)
		{
			var result = ClanOperationResult.Failed;

			try
			{
				await Clan.InviteMember(ct, memberCredential);
				ct.ThrowIfCancellationRequested();
				result = ClanOperationResult.Success;
			}
			catch (Exception ex)
			{
				LogGeneric(ex);
			}
			return result;
		}

		/// <summary>
		/// The accept succeeds only if the owner check passes, membership is not Open and the
		/// returned request names a requester. The joined member then gets a JoinedClan wall
		/// notification.
		/// </summary>
		protected virtual async Task<ClanRequestResult> AcceptPendingRequestServer(CancellationToken ct, string requestId)
		{

			try
			{
				if (Clan?.IsOwner(Clan.Caller) == true && Clan.Membership != ClanMembership.Open)
				{
					var result = await Clan.AcceptPendingRequest(ct, Session, requestId);
					if (result != null)
					{
						if (string.IsNullOrEmpty(result.Requester?.FedId) == false)
						{
							MoreAsync.FireAndForgetTask(SendWallNotificationServer(ct, Clan, ClanNotifictionType.JoinedClan, Clan.GetMember(result.Requester.FedId)));
							return new ClanRequestResult { Result = ClanOperationResult.Success, Request = result };
						}
					}
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return new ClanRequestResult { Result = ClanOperationResult.Failed };
		}

		/// <summary>
		/// Unlike the accept path, the Membership state is not checked here, and the DeclinedMember
		/// notification is sent without a receiver.
		/// </summary>
		protected virtual async Task<ClanRequestResult> DeclinePendingRequestServer(CancellationToken ct, string requestId)
		{
			try
			{
				if (Clan?.IsOwner(Clan.Caller) == true)
				{
					var result = await Clan.DeclinePendingRequest(ct, Session, requestId);
					if (result != null)
					{
						if (string.IsNullOrEmpty(result.Requester?.FedId) == false)
						{
							MoreAsync.FireAndForgetTask(SendWallNotificationServer(ct, Clan, ClanNotifictionType.DeclinedMember));
							return new ClanRequestResult { Result = ClanOperationResult.Success, Request = result };
						}
					}
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return new ClanRequestResult { Result = ClanOperationResult.Failed };
		}

		/// <summary>
		/// The member is looked up before deletion so the KickedMember notification can still name
		/// them after they are removed.
		/// </summary>
		protected virtual async Task<ClanOperationResult> KickMemberServer(CancellationToken ct, Credential memberCredential)
		{
			var result = ClanOperationResult.Failed;
			try
			{
				var kickedMember = Clan.GetMember(memberCredential);
				if (kickedMember != null)
				{
					await Clan.DeleteMember(memberCredential, ct);
					ct.ThrowIfCancellationRequested();
					MoreAsync.FireAndForgetTask(SendWallNotificationServer(ct, Clan, ClanNotifictionType.KickedMember, kickedMember));
					result = ClanOperationResult.Success;
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return result;
		}

		/// <summary>
		/// A 404 means the member no longer exists on the server. For the current user this forces
		/// a clan reload, which may clear the clan; for anyone else only the cached member is
		/// dropped. Both cases return NotFound without logging. Passing a null notification
		/// suppresses the wall post.
		/// </summary>
		protected virtual async Task<ClanOperationResult> UpdateMemberCustomFieldsServer(CancellationToken ct, ClanMember member, CustomProperties NewProperties, ClanNotifictionType? notification = ClanNotifictionType.ClanMemberChanged)
		{
			if (HasClan == true)
			{
				if (member != null)
				{
					try
					{
						await Clan.UpdateMemberCustomFields(member, NewProperties, ct);
						ct.ThrowIfCancellationRequested();
						if (notification != null)
						{
							MoreAsync.FireAndForgetTask(SendWallNotificationServer(ct, Clan, notification.Value, member));
						}
						return ClanOperationResult.Success;
					}
					catch (Exception exc)
					{
						if (exc is OnlineRequestFailedException ex)
						{
							if (ex.Response?.StatusCode == HttpStatusCode.NotFound)
							{
								// something happened to him see if he still exist on the server
								if (member.FedId == FedId)
								{
									await ReloadClanServer(ct, true);
									return ClanOperationResult.NotFound;
								}
								else
								{
									Clan?.RemoveCachedMember(member);
									return ClanOperationResult.NotFound;
								}
							}
						}
						LogGeneric(exc);
					}
				}
			}
			return ClanOperationResult.Failed;
		}

		/// <summary>
		/// keysIsNullOrEmpty is true when any search criterion is given, and the branch order sets
		/// priority: keywords, then a recommendation score with its filter, then a matchmaking
		/// score. With no criteria the general category search is used. Every result list is added
		/// to SearchCache, and errors return whatever was collected.
		/// </summary>
		public virtual async Task<List<Clan>> SearchClansServer(CancellationToken ct, string category, string keywords = null, int recommendationScore = int.MinValue, string recommendationFilter = null, int matchmakingScore = int.MinValue, int limit = 100)
		{
			var clans = new List<Clan>();
			// Splitting with a null separator splits on whitespace and drops empty entries, so "
			// red   wolves " becomes "red wolves" before it reaches the keyword search.
			string[] keys = keywords?.Split((string[])null, StringSplitOptions.RemoveEmptyEntries);

			bool keysIsNullOrEmpty = !string.IsNullOrWhiteSpace(keywords) || (recommendationScore != int.MinValue && recommendationFilter != null) || matchmakingScore != int.MinValue;

			try
			{
				if (keysIsNullOrEmpty == true)
				{
					if (keys?.Length > 0)
					{
						keywords = string.Join(" ", keys);
						var earlyResult = await Session.GetService<ClanService>().SearchClanByKeywords(category, keywords, limit, 0, ct);
						ct.ThrowIfCancellationRequested();
						clans.AddRange(earlyResult);
						clans.Sort((x, y) => x.Name.CompareTo(y.Name));
					}
					else if (recommendationScore != int.MinValue && recommendationFilter != null)
					{
						var recommendationResult = await Session.GetService<ClanService>().SearchClansByRecommendationScore(ct, category, recommendationFilter, limit, recommendationScore);
						ct.ThrowIfCancellationRequested();
						clans.AddRange(recommendationResult);
					}
					else if (matchmakingScore != int.MinValue)
					{
						var matchmakingResult = await Session.GetService<ClanService>().SearchClansByMatchmakingScore(category, limit, matchmakingScore, ct);
						ct.ThrowIfCancellationRequested();
						clans.AddRange(matchmakingResult);
					}
				}
				else
				{
					clans = await Session.GetService<ClanService>().SearchClan(category, limit, 0, true, ct);
					ct.ThrowIfCancellationRequested();
				}

				SearchCache.AddOrReplace(clans);
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
			return clans;
		}

		/// <summary>
		/// Launched without waiting, so all failures, cancellation included, are swallowed here to
		/// keep the calling operation's result unaffected.
		/// </summary>
		protected async Task SendWallNotificationServer(CancellationToken ct, Clan clan, ClanNotifictionType type, ClanMember receiver = null, ClanMember sender = null)
		{
			try
			{
				await clan.SendNotification(ct, type, receiver, sender);
			}
			catch (OperationCanceledException) { }
			catch (Exception) { }
		}

		/// <summary>
		/// Returns true when there was no pending request or it was cancelled. A 404 means the
		/// request is already gone, so a forced reload works out whether it was accepted, and the
		/// method returns false if a clan is now loaded. Any other service error is rethrown, and a
		/// null profile throws.
		/// </summary>
		protected async Task<bool> CancelSentPendingJoinRequestServer(CancellationToken ct, StandardProfile profile)
		{
			if (profile != null)
			{
				var pendingClan = profile.PendingClan;
				if (pendingClan != null)
				{
					var service = Session.GetService<SocialService>();
					try
					{
						await service.CancelSentPendingRequest(pendingClan.RequestId, ct);
					}
					catch (OnlineRequestFailedException ex)
					{
						if (ex.Response?.StatusCode == HttpStatusCode.NotFound)
						{
							// It's ok, may have cancel it already
							try
							{
								await ReloadClanServer(ct, true);
								// Clears the pending request only on this profile object; it is
								// saved later if the caller calls SetClanInProfile.
								profile.PendingClan = null;
							}
							catch (Exception exc)
							{
								LogGeneric(exc);
							}

							if (HasClan == true)
							{
								return false;
							}
						}
						else
						{
							throw;
						}
					}
				}
				return true;
			}
			throw new NullReferenceException("profile was null");
		}
		#endregion

		/// <summary>
		/// Writes clan id and pending request together, so passing only a request clears the
		/// membership and the reverse. The profile is saved before the in-memory clan changes, and
		/// a cancellation after the save leaves Clan as it was.
		/// </summary>
		private async Task SetClanInProfile(CancellationToken ct, StandardProfile profile, Clan newClan, StandardProfile.RequestedClan requested = null)
		{
			profile.Clan = newClan?.Id;
			profile.PendingClan = requested;
			await profile.Save(ct);
			ct.ThrowIfCancellationRequested();

			ResetClanServer(newClan);
		}

		/// <summary>
		/// Moves the Changed subscription from the old clan to the new one so only the current clan
		/// triggers syncs, and caches the new clan. Setting Clan last fires OnPropertyChanged with
		/// the subscription already in place.
		/// </summary>
		private void ResetClanServer(Clan newClan)
		{
			if (Clan != null)
			{
				Clan.Changed -= Clan_ChangedServer;
			}

			if (newClan != null)
			{
				newClan.Changed += Clan_ChangedServer;
				Cache.AddOrReplace(newClan);
			}

			Clan = newClan;
		}

		#region Alert management
		/// <summary>
		/// Wall posts are processed on a background task. A join request invalidates the cached
		/// pending list so the owner's next GetPendingRequests fetches fresh data.
		/// </summary>
		private void Alerts_NewAlertServer(object sender, Alert e)
		{
			if (e.Type == AlertType.WallPost)
			{
				MoreAsync.FireAndForgetTask(OnWallPostReceived(CancellationToken, e.Type));
			}
			else if (e.Type == AlertType.GroupRequest)
			{
				cachedPendingRequests = null;
				ClanJoinRequestReceived?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Handles only posts newer than lastHandledAlert, and advances it before the self-check,
		/// so the user's own posts are also marked handled. Member data carried in the alert is
		/// merged into cached members before the type-specific update. With no clan loaded, a
		/// forced reload is done instead.
		/// </summary>
		private async Task OnWallPostReceived(CancellationToken ct, AlertType type)
		{
			try
			{
				var clan = Clan;
				if (clan != null)
				{
					var notifications = await clan.GetLastAlerts(ct);
					ct.ThrowIfCancellationRequested();
					var validNotifications = notifications.Where(x => x?.ExtraFields != null && x.OriginalPost.CreationDate.UtcDateTime > lastHandledAlert).Reverse();
					foreach (var notification in validNotifications)
					{
						lastHandledAlert = notification.OriginalPost.CreationDate.UtcDateTime;

						var triggeredBy = notification.ExtraFields.TriggeredBy;
						var receiver = notification.ExtraFields.Receiver;
						ClanMember member = null;

						//alert received from myself
						if (triggeredBy?.FedId == Session.FedId)
							continue;

						member = clan.GetMember(receiver?.FedId);
						member?.MergeClanMember(receiver);
						member = clan.GetMember(triggeredBy?.FedId);
						member?.MergeClanMember(triggeredBy);

						//Alert types
						switch (notification.ExtraFields.Type)
						{
							case ClanNotifictionType.LeftClan:
								clan.RemoveCachedMember(triggeredBy);
								break;
							case ClanNotifictionType.KickedMember:

								if (receiver?.FedId == Session.FedId)
								{
									// A kick aimed at the current user forces a reload, which sees
									// the user missing from the clan and raises KickedFromClan
									// through NotifyKickedFrom.
									await ReloadClanServer(ct, true);
								}
								else
								{
									clan.RemoveCachedMember(receiver);
								}
								break;
							case ClanNotifictionType.JoinedClan:

								if (receiver != null)
								{
									// Adds the receiver when it carries a valid id, otherwise the
									// member who triggered the post, which covers a join that has
									// no separate receiver.
									if (receiver.FedId.IsValid)
									{
										clan.AddCachedMember(receiver);
									}
									else
									{
										clan.AddCachedMember(triggeredBy);
									}
								}
								else
								{
									clan.AddCachedMember(triggeredBy);
								}
								break;
						}
						ClanWallPostReceived?.Invoke(this, notification);
					}
					return;
				}
				else
				{
					await ReloadClanServer(ct, true);
				}
			}
			catch (Exception exc)
			{
				LogGeneric(exc);
			}
		}

		/// <summary>
		/// Uses the asynchronous lookup because the alerts component may not exist yet during
		/// initialization, then points its targets at the clan or the pending clan.
		/// </summary>
		private async Task InitAlertsAsync(CancellationToken ct)
		{
			if (World.GetMessaging() != null)
			{
				var alerts = await World.GetMessaging().GetUserComponentAsync<AlertsComponent>(Session.FedId, ct);
				ct.ThrowIfCancellationRequested();
				if (alerts != null)
				{
					if (ListenToAlerts)
					{
						alerts.NewAlert += Alerts_NewAlertServer;
					}
					await ResetAlertTargets(alerts);
				}
			}
		}

		/// <summary>
		/// Reloads alerts only when the target list actually changed and the alerts component is
		/// already initialized, so repeated Clan updates do not cause repeated reloads.
		/// </summary>
		private async Task ReloadAlerts()
		{
			var alerts = World.GetMessaging()?.GetUserComponent<AlertsComponent>(Session.FedId);
			if (alerts != null && await ResetAlertTargets(alerts))
			{
				if (alerts.IsInitialized)
				{
					alerts.Reload();
				}
			}
		}

		/// <summary>
		/// Replaces the targets with the clan's group credential, or with the pending clan's group
		/// credential when there is no clan, or leaves them empty. It returns whether they differ
		/// from before: [group A] to [group B] has the same count but fails the containment test,
		/// so it returns true.
		/// </summary>
		private async Task<bool> ResetAlertTargets(AlertsComponent alerts)
		{
			var previousTargets = alerts.Targets;
			alerts.Targets = new List<Credential>();
			if (Clan != null)
			{
				var clanCred = new Credential(CredentialType.group, Clan.Id);
				alerts.Targets.Add(clanCred);
			}
			else
			{
				var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(CancellationToken);
				if (profile.PendingClan != null)
				{
					var clanCred = new Credential(CredentialType.group, profile.PendingClan.Id);
					alerts.Targets.Add(clanCred);
				}
			}

			return previousTargets.Count != alerts.Targets.Count || !alerts.Targets.All(previousTargets.Contains);
		}
		#endregion
	}
}
