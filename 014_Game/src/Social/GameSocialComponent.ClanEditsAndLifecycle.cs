/*
 * Implements clan creation, editing, leaving and kicking for the local player, together with the
 * component's social startup and shutdown and the handling of incoming notification messages. Each
 * clan operation follows the same path. A private async method checks membership or rank. A task
 * method then calls the clan service, or the portal service when CLAN_IN_PORTAL is set, maps
 * exceptions to a SocialRequestStatus and refreshes the cached clan info on every path. Finally
 * the status is wrapped in a ClanOpResult and passed to a callback, and public wrappers expose the
 * operation as fire-and-forget or awaitable. Notifications travel as "Name;arg" strings: the leave
 * and kick callbacks send them, and HandleMessages parses them.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.Messaging;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Rpc.Core;
using Google.Protobuf;
using EngineClan = EngineOnline.OnlinePlatform.Clan;
using Game.Components.Messaging;
using Game.Components.PlayerProfile;
using Game.Components.Util;
using Game.Data;
using Game.Data.Social;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game.Online;
using Ixtarex.Logs;
using Portal.Common;
using System;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Game.Components;
using TokenTable = Game.Utils.TokenTables.BaseTokenTable;

namespace Game.Social
{
	// This class inherits SocialComponent which is part of EngineOnline plugin, and is a class with a 
	// quite high logic complexity. We need to separate the code in multiple files, so for this, we need partial
	// classes. Unfortunately the social component has a lot of code inside, more than 2000 lines, so if
	// we add even more code in this one, it will start to be really complex
	// Therefore, developers are encouraged to add custom social code to subclasses (inside partial files), 
	// instead of SocialComponent itself
	public partial class GameSocialComponent : SocialComponent, IFastAccess
	{
		/// <summary>
		/// Charges the creation cost before creating the clan, so the player pays up front. If
		/// creation fails the cost is refunded, and on success the spend is tracked. With a zero
		/// amount or a null token nothing is withdrawn, refunded or tracked.
		/// </summary>
		private async Task<ClanOpResult> _CreateClan(String name, String icon)
		{
			// Get clan creation cost
			var p = ClanParams;
			// Stays null when creation is free; the check after creation relies on this to skip
			// the refund and the tracking.
			InventoryComponent.OperationContext opContext = null;
			if (p.CreationCostAmount > 0 && p.CreationCostToken != null)
			{
				var costTable = new BaseTokenTable(p.CreationCostToken, p.CreationCostAmount);
				opContext = new InventoryComponent.OperationContext(costTable, InventoryComponent.OperationContext.EReason.Clan,
					InventoryComponent.OperationContext.EInteraction.OnlyIfError, origin: ClanBuilding);

				// A failed withdrawal stops the operation before any clan request is sent.
				var opResult = await InventoryComponent.SafeLoader.GetInst(this).WithdrawAsync(opContext);
				if(!opResult.IsSuccess)
					return ClanOpResult.Failure;
			}

			var status = await _CreateClanTask(this.World.CancellationToken, name, icon);
			var result = new ClanOpResult(status);
			_CommonClanCallback(result);

			if (opContext != null)
			{
				// ClanOpResult is tested directly as a condition here, so its conversion decides
				// between tracking and refunding.
				if (result)
					TRACK_ClanCreation(opContext.Tokens);
				else 
					InventoryComponent.SafeLoader.GetInst(this).Refund(opContext);
			}

			return result;
		}

		public void CreateClan(String name, String icon) => _CreateClan(name, icon).FireAndForgetTask();

		public Task<ClanOpResult> CreateClanAsync(String name, String icon) => _CreateClan(name, icon);

		public async Task<SocialRequestStatus> CreateClanAsyncEx(String name, String icon)
		{
			var result = await _CreateClan(name, icon);
			return result.Status;
		}

		/// <summary>
		/// Maps a tri-state flag to the portal enum: true gives True, false gives False, and null
		/// gives DontOperate so visibility is left unchanged.
		/// </summary>
		private static UpdateClanRequest.Types.EPublic _ToPublic(bool? isPublic)
		{
			if (isPublic.HasValue)
				return isPublic.Value ? UpdateClanRequest.Types.EPublic.True : UpdateClanRequest.Types.EPublic.False;
			return UpdateClanRequest.Types.EPublic.DontOperate;
		}

		/// <summary>
		/// Legacy-service counterpart of _ToPublic: true gives Open, false gives OwnerApproved, and
		/// null passes null for membership.
		/// </summary>
		private static ClanMembership _ToMembership(bool? isPublic)
		{
			if (isPublic.HasValue)
				return isPublic.Value ? ClanMembership.Open : ClanMembership.OwnerApproved;
			return null;
		}

		/// <summary>
		/// Picks the display name from the explicit name, then the stored property, then the clan
		/// info. It writes that name into both objects and returns the keywords the clan info
		/// derives from it. Both cached objects are changed before any request is sent.
		/// </summary>
		private static String _CalcKeywords(ClanInfo clanInfo, CustomProperties props, String name)
		{
			var nameToUse = name ?? props.GetDisplayName() ?? clanInfo.GetDisplayName();
			props.SetDisplayName(nameToUse);
			clanInfo.SetDisplayName(nameToUse);
			return clanInfo.GetKeywords();
		}

		/// <summary>
		/// Returns NoConnections on a connection failure or an RPC deadline, and Error on any other
		/// exception. In every case the clans info is refreshed before returning.
		/// </summary>
		private async Task<SocialRequestStatus> _UpdateClanTask(CancellationToken ct,
			bool? isPublic = null, String name = null, String description = null)
		{
			var status = SocialRequestStatus.Error;

			var props = _clansInfo.playerClan.Clan.CustomProperties;
			var keywords = _CalcKeywords(_clansInfo.playerClan, props, name);
			try
			{
				EngineClan clan = null;
				if (CLAN_IN_PORTAL)
				{
					// Protobuf string fields cannot hold null, so empty strings are sent and the
					// *IsNull flags tell the server which values were absent.
					var request = new UpdateClanRequest
					{
						Id = _clansInfo.playerClan.Id,
						Public = _ToPublic(isPublic),
						Name = keywords ?? String.Empty,
						NameIsNull = keywords == null,
						Description = description ?? String.Empty,
						DescriptionIsNull = description == null
					};
					// Only string-valued custom properties are copied; values of any other type
					// are left out of the portal request.
					foreach (var prop in props.Where(kv => kv.Value is String))
					{
						request.Properties.Add(prop.Key, prop.Value as String);
					}

					var response = await PortalSvc.Clans.UpdateClanAsync(request, ct);
					ct.ThrowIfCancellationRequested();
					
					if (response.Success)
					{
						// On portal success the player clan is refreshed directly. clan stays null
						// on this path, so the cached-id step below is skipped.
						await _clansInfo.playerClan.Refresh(ct, this, true);
						status = SocialRequestStatus.Success;
					}
				}
				else
				{
					// Legacy service path: the call returns the updated clan, and a non-null
					// result is what marks success below.
					clan = await ClanSvc.UpdateClan(ct, _clansInfo.playerClan.Id, keywords, CLAN_CATEGORY,
						description, null, _ToMembership(isPublic), null, null, null, null, null, null,
						null, props);
				}

				ct.ThrowIfCancellationRequested();
				if (clan != null)
				{
					// Target clan was updated, set completion status
					_CachePlayerClanId(clan.Id);
					status = SocialRequestStatus.Success;
				}
			}
			catch (OnlineRequestFailedException)
			{
				return SocialRequestStatus.NoConnections;
			}
			catch (RpcException e) when(e.StatusCode == StatusCode.DeadlineExceeded)
			{
				return SocialRequestStatus.NoConnections;
			}
			catch (Exception)
			{
				status = SocialRequestStatus.Error;
			}

			// Refresh clan info
			if (status == SocialRequestStatus.Success)
				return await _RefreshClansInfoTask(ct, true);
					
			// On failure the refresh still runs so cached state matches the server, but its status
			// is ignored and the original failure is returned.
			await _RefreshClansInfoTask(ct, true);

			return status;
		}

		/// <summary>
		/// Checks privileges by opLevel. Owner requires the EditInfo flag on the player's rank.
		/// Member accepts a membership of Owner or Member. Any other level is rejected. Every
		/// public setter in this file passes Owner.
		/// </summary>
		private async Task<ClanOpResult> _UpdateClan(EMembershipState opLevel, bool? isPublic = null, 
			String name = null, String description = null)
		{
			var playerClan = PlayerClan;
			var playerInfo = PlayerMemberInfo;
			if (playerClan == null || playerInfo == null)
				return new ClanOpResult(SocialRequestStatus.NotInAClan);

			// Check player privilege
			switch (opLevel)
			{
				case EMembershipState.Owner:
					if(!playerInfo.Data.Rank.EditInfo)
						return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);
					break;
				case EMembershipState.Member:
					if(playerClan.PlayerMembership != EMembershipState.Owner && 
					   playerClan.PlayerMembership != EMembershipState.Member)
						return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);
					break;
				default:
					return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);
			}

			// Check for bad words if changing stuff
			if (!String.IsNullOrEmpty(name) || !String.IsNullOrEmpty(description))
			{
				// A null result, meaning the check could not decide, is treated like a hit, so the
				// string is rejected.
				var hasBadWords = await _HasBadWords(false, this.World.CancellationToken, name, description);
				if(!hasBadWords.HasValue || hasBadWords.Value) 
					return new ClanOpResult(SocialRequestStatus.RejectedString);
			}
			
			// Perform change operation
			var status = await _UpdateClanTask(this.World.CancellationToken, isPublic, name, description);
			var result = new ClanOpResult(status);
			_CommonClanCallback(result);

			return result;
		}

		/// <summary>
		/// isPublic maps to Open or OwnerApproved membership on the legacy service, or to the
		/// portal's public flag.
		/// </summary>
		public void SetClanMembership(bool isPublic) => _UpdateClan(EMembershipState.Owner, isPublic).FireAndForgetTask();

		/// <summary>
		/// Awaitable form of SetClanMembership.
		/// </summary>
		public Task<ClanOpResult> SetClanMembershipnAsync(bool isPublic) => _UpdateClan(EMembershipState.Owner, isPublic);

		public void SetClanName(String name) => _UpdateClan(EMembershipState.Owner, name: name).FireAndForgetTask();

		public Task<ClanOpResult> SetClanNameAsync(String name) => _UpdateClan(EMembershipState.Owner, name: name);

		public void SetClanDesc(String description) => _UpdateClan(EMembershipState.Owner, description: description).FireAndForgetTask();

		public Task<ClanOpResult> SetClanDescAsync(String description) => _UpdateClan(EMembershipState.Owner, description: description);

        /// <summary>
        /// Handler for another member's leave notification; it reloads the player's clan so the
        /// member list drops the leaver.
        /// </summary>
        private void _LeaveClanMessage(Notification notification, String[] tokens)
        {
            RefreshClan(PlayerClan, true);
        }

		/// <summary>
		/// info is the clan snapshot taken before leaving. It still holds the member list after the
		/// player has left, and the message goes to every member except the player.
		/// </summary>
		private void _LeaveClanCallback(ClanOpResult result, ClanInfo info)
		{
			_CommonClanCallback(result);

			if (result)
			{
				// Send messages to all members of previous clan
				var recipients = info.Members.Where(m => m.FedId != FedId);

				// Produces "ClanMemberLeft;<fedId>", the same name;argument format that
				// HandleMessages splits on ';'.
				SendMessages(recipients.Select(m => m.FedId),
					$"{Notification.ClanMemberLeft};{World.GetGameClient().LocalPlayerFedId}");
			}
		}

		private async Task<SocialRequestStatus> _LeaveClanTask(CancellationToken ct)
		{
			var result = SocialRequestStatus.Error;
			try
			{
				await PlayerClan.Clan.LeaveClan(ct);
				// Clears the cached clan id so later lookups no longer resolve the old clan.
				_CachePlayerClanId(null);

				result = SocialRequestStatus.Success;
			}
			catch (OnlineRequestFailedException)
			{
				return SocialRequestStatus.NoConnections;
			}
			catch (Exception) {}

			// Refresh clan info
			if (result == SocialRequestStatus.Success)
				return await _RefreshClansInfoTask(ct, true);
					
			await _RefreshClansInfoTask(ct, true);
			// Reached only when leaving failed; the refresh result is ignored.
			return SocialRequestStatus.Error;
		}

		/// <summary>
		/// A leader first runs the abdication task. If that fails, the leave is abandoned and a
		/// generic failure is returned.
		/// </summary>
		private async Task<ClanOpResult> _LeaveClan()
		{
			var playerClan = PlayerClan;
			var playerInfo = PlayerMemberInfo;
			if (playerClan == null || playerInfo == null)
				return new ClanOpResult(SocialRequestStatus.NotInAClan);

			// Leaders must first abdicate before they can leave the clan
			if (playerInfo.IsLeader)
			{
				var abdicateResult = await 
					_AbdicateFromClanTask(this.World.CancellationToken, playerClan, playerInfo, null);
				if(!abdicateResult)
					return ClanOpResult.Failure;
			}

			// Leave clan
			var status = await _LeaveClanTask(this.World.CancellationToken);
			var result = new ClanOpResult(status);
			_LeaveClanCallback(result, playerClan);

			return result;
		}

		public void LeaveClan() => _LeaveClan().FireAndForgetTask();

		public Task<ClanOpResult> LeaveClanAsync() => _LeaveClan();

		/// <summary>
		/// Re-resolves both members by FedId in the given clan, so stale member objects are
		/// replaced by the clan's current entries. The kicker needs the KickPlayer rank flag and a
		/// level below the kickee's promoted rank level. For example, kicker level 1 against a
		/// promoted level of 2 passes (1 &gt;= 2 is false), while kicker level 3 against 2 is
		/// refused.
		/// </summary>
		private Boolean _CanKickClanMember(ClanInfo clanInfo, ClanMemberInfo kickerInfo, ClanMemberInfo kickeeInfo)
		{
			kickerInfo = clanInfo?.FindMember(kickerInfo?.FedId);
			kickeeInfo = clanInfo?.FindMember(kickeeInfo?.FedId);
			if (kickerInfo == null || kickeeInfo == null)
				return false;

			if(!kickerInfo.Data.Rank.KickPlayer)
				return false;

			if (kickerInfo.Data.Rank.Level >= kickeeInfo.Data.Rank.GetPromotedRank().Level)
				return false;
			
			return true;
		}

		/// <summary>
		/// Handler run when this player is kicked: it clears the cached clan id and reloads all
		/// clans.
		/// </summary>
		private void _KickClanMemberMessage(Notification notification, String[] tokens)
		{
			_CachePlayerClanId(null);
			RefreshClans(true);			
		}

		private void _KickClanMemberCallback(ClanOpResult result, string memberId)
		{
			_CommonClanCallback(result);

			if (result)
			{
				SendMessage(memberId,
					$"{Notification.KickedFromClan};{(String)World.GetGameClient().LocalPlayerFedId}");
			}
		}
		
		/// <summary>
		/// Fetches the clan id and the clan from the service again instead of using the cached
		/// clan, then deletes the member by FedId. A missing clan leaves the status at Error.
		/// </summary>
		private async Task<SocialRequestStatus> _KickClanMemberTask(CancellationToken ct, 
			ClanMemberInfo memberInfo)
		{
			var status = SocialRequestStatus.Error;

			try
			{
				var clanId = await _GetPlayerClanId(ct);
				
				var clan = await ClanSvc.GetClan(ct, clanId);
				if (clan != null)
				{
					await clan.DeleteMember(memberInfo.FedId, ct);

					// A cancellation after the deletion lands in the general catch, so Error is
					// returned even though the member may already be removed.
					ct.ThrowIfCancellationRequested();
					status = SocialRequestStatus.Success;
				}
			}
			catch (OnlineRequestFailedException)
			{
				return SocialRequestStatus.NoConnections;
			}
			catch (Exception) {}

			// Refresh clan info
			if (status == SocialRequestStatus.Success)
				return await _RefreshClansInfoTask(ct, true);
					
			await _RefreshClansInfoTask(ct, true);

			return status;
		}

		/// <summary>
		/// Looks up the clan among the cached clans by id. A null id or an unknown member fails the
		/// permission check, so the kick request is never sent.
		/// </summary>
		private async Task<ClanOpResult> _KickClanMember(String clanId, String kickerId, string kickeeId)
		{
			var clanInfo = _clansInfo.FindClan(clanId);
			var kickerInfo = clanInfo?.FindMember(kickerId);
			var kickeeInfo = clanInfo?.FindMember(kickeeId);
			if (!_CanKickClanMember(clanInfo, kickerInfo, kickeeInfo))
				return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);
			
			var status = await _KickClanMemberTask(this.World.CancellationToken, kickeeInfo);
			var result = new ClanOpResult(status);
			_KickClanMemberCallback(result, kickeeInfo.FedId);
			return result;
		}

		/// <summary>
		/// Uses the local player as the kicker and resolves the target in the player's own clan.
		/// </summary>
		public Boolean CanKickClanMember(String memberId) => _CanKickClanMember(this.PlayerClan, this.PlayerMemberInfo, this.PlayerClan?.FindMember(memberId));

		public void KickClanMember(String memberId) => _KickClanMember(this.PlayerClan?.Id, this.PlayerMemberInfo?.FedId, memberId).FireAndForgetTask();

		public Task<ClanOpResult> KickClanMemberAsync(string memberId) => _KickClanMember(this.PlayerClan?.Id, this.PlayerMemberInfo?.FedId, memberId);

		/// <summary>
		/// Records the clan creation as a purchase transaction, with the withdrawn cost table as
		/// the spent products.
		/// </summary>
		internal void TRACK_ClanCreation(ITokenTable cost)
		{
			(new GameEvent("transaction")).AddPlayerProgress(World.GetPlayerProfile(this.FedId)).AddTransaction("purchase", "create_clan", CLAN_CACHE_FILE)
				.AddProduct("productsSpent", cost, false).Record();
		}

		/// <summary>
		/// Records a help request as a purchase transaction, with the requested token and amount as
		/// received products.
		/// </summary>
		internal void TRACK_ClanTokenRequest(Token token, int amount)
		{
			(new GameEvent("transaction")).AddPlayerProgress(World.GetPlayerProfile(this.FedId)).AddTransaction("purchase", "help_requested", CLAN_CACHE_FILE)
				.AddProduct("productsReceived", token, amount, false).Record();
		}

		/// <summary>
		/// Records helping a clanmate as a purchase transaction, with the spent token and amount
		/// and the reward table.
		/// </summary>
		internal void TRACK_ClanTokenHelp(Token costToken, int costAmount, ITokenTable reward)
		{
			(new GameEvent("transaction")).AddPlayerProgress(World.GetPlayerProfile(this.FedId)).AddTransaction("purchase", "help_given", CLAN_CACHE_FILE)
				.AddProduct("productsSpent", costToken, costAmount, false).AddProduct("productsReceived", reward, false).Record();
		}

		/// <summary>
		/// Records claiming received help as a purchase transaction, with the claimed table as
		/// received products.
		/// </summary>
		internal void TRACK_ClanTokenClaim(ITokenTable received)
		{
			(new GameEvent("transaction")).AddPlayerProgress(World.GetPlayerProfile(this.FedId)).AddTransaction("purchase", "help_received", CLAN_CACHE_FILE)
				.AddProduct("productsReceived", received, false).Record();
		}

		/// <summary>
		/// Re-evaluated on every access and null when the social component or the per-user
		/// component is absent.
		/// </summary>
		private SocialRequestComponent _socialRequests => World.GetSocial()?.GetUserComponent<SocialRequestComponent>(FedId);

		private GameMessagingManager _messagingManager => World.GetGlobalComponent<GameMessagingManager>();

		/// <summary>
		/// Looks up the alerts component under the Messaging child, then under the child named by
		/// this player's FedId; it yields null if any step is missing.
		/// </summary>
		private GameAlertsComponent Alerts => World?.WorldComponents?.GetChildByName("Messaging", false)
			?.GetChildByName((String)FedId, false)?.GetComponent<GameAlertsComponent>();

		public EngineOnline.OnlinePlatform.SocialService SocialSvc => Session.GetService<EngineOnline.OnlinePlatform.SocialService>();

		public PortalClientComponent PortalSvc => World.WorldComponents.GetComponent<PortalClientComponent>();

		public String CachedAlias
		{
			get
			{
				return _alias;
			}
			// A null or empty alias is stored but not propagated. A non-empty one is written to
			// the debug preferences, which are saved, to Crashlytics, and to the player profile
			// once it loads.
			private set
			{
				_alias = value;
				if (!string.IsNullOrEmpty(_alias))
				{
					var debugPrefsComponent = GameApplication.Instance.Settings.GetComponent<GameDebugAppPreferenceComponent>();
					if (debugPrefsComponent != null)
					{
						debugPrefsComponent.FriendCode = _alias;
						AppPreferences.SavePreferences();
					}

					if (Crashlytics.Instance != null)
					{
						Crashlytics.Instance.SetString(_alias, "friend_code");
					}

					PlayerProfileComponent.SafeLoader.OnClientLoad((ppc) => ppc.Alias = _alias);
				}
			}
		}
		/// <summary>
		/// Refreshes the alias from the service first, so the value returned is current rather than
		/// the last cached one.
		/// </summary>
		public async Task<String> GetAliasAsync(CancellationToken ct)
		{
			await  RefreshCachedAlias(ct);

			return CachedAlias;
		}


		public FriendsData Friends
		{
			get
			{
				return _friends;
			}
			// Null is replaced by an empty FriendsData, so readers never see null after a set.
			set
			{
				_friends = value ?? new FriendsData();
			}
		}

		public Notification LastNotification
		{
			get
			{
				return _lastNotification;
			}
			// The event fires on every assignment, even when the same value is set again.
			set
			{
				_lastNotification = value;

				if (OnNotification != null)
					OnNotification.Invoke(_lastNotification);
			}
		}

		public event NotificationDelegate OnNotification;
		public event FriendsRefreshedDelegate OnFriendsRefreshed;
		public event FriendFoundDelegate OnFriendFound;

		public event FbConnectionResponseDelegate OnFbConnectionResponse;
		public event TimeErrorDelegate OnTimeError;
		public event ErrorDelegate OnError;
		public event GameAPIConnectionResponseDelegate OnGameAPIConnectionResponse;
		public event MSGraphConnectionResponseDelegate OnMSGraphConnectionResponse;
		public event ConflictAccountDelegate OnConflictAccount;
		public event ChangedProfile OnChangedProfile;

        /// <summary>
        /// Guarded by _initCts: a second call while initialization is pending or done is skipped.
        /// The linked token lets either _StopSocial or the world's own cancellation abort
        /// InitSocial.
        /// </summary>
        private void _StartSocial()
        {
	        Log.Debug("Trying to _StartSocial", "Social");;
	        
	        if (_initCts == null)
	        {
		        _initCts = CancellationTokenSource.CreateLinkedTokenSource(World.CancellationToken);
		        
		        Log.Debug("...Applying", "Social");
		        InitSocial(_initCts.Token).FireAndForgetTask();	        
	        }
	        else
	        {
		        Log.Debug($"...Skipped", "Social");
	        }

        }

        /// <summary>
        /// Cancels and disposes the init source and sets it to null so a later _StartSocial can run
        /// again. Resetting _isFirstInit makes the next start reload the clans.
        /// </summary>
        private void _StopSocial()
        {
	        if (_initCts != null)
	        {
		        _initCts.Cancel();
		        _initCts.Dispose();
		        _initCts = null;
	        }

	        _OnStopClans();

	        _CloseAllChats();

	        _isFirstInit = true;
        }

        public override void OnStart()
		{
			base.OnStart();
			// Records the current profile version, or -1 when the profile manager is not a
			// ProfileManagerComponent.
			this._friends.UserProfileVersion = World?.GetProfileManager() is ProfileManagerComponent pm ? pm.ProfileVersion : -1;

			// Only the component belonging to the local player subscribes to messages and starts
			// social features; components for other players skip this.
			if (FedId != null && FedId.IsValid && FedId == World?.GetGameClient()?.LocalPlayerFedId)
			{
				SetTriggerAutoLoginGoogle();
				if (_messagingManager != null)
					_messagingManager.OnMessage += HandleMessages;
				_StartSocial();
			}

			// The iOS plugin is created once, on iOS only, and kept across later starts.
			if (iosPlugin == null && PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
			{
				iosPlugin = new GameSocialIOSPluging();
			}
		}

		public override void OnStop()
		{
			this._StopSocial();

			base.OnStop();

			// The handler is removed after base.OnStop, with the same null check as OnStart.
			if (_messagingManager != null)
				_messagingManager.OnMessage -= HandleMessages;
		}
		
		/// <summary>
		/// Loads the alias, then waits for the player level. Friends and clans are refreshed only
		/// if the level is loaded, and clans only on the first init. The achievement setup runs
		/// even when the level is not loaded. On cancellation, clans and chats are torn down.
		/// </summary>
		private async Task InitSocial(CancellationToken ct)
		{
			try
			{
				await RefreshCachedAlias(ct);

				// Refresh friends
				var client = this.World.GetClient() as GameClientComponent;
				await client.WaitForPlayerLevelLoadedAsync(ct);
				if (client.IsPlayerLevelLoaded) // Do not refresh friends when changing levels
				{
					RefreshFriends(_isFirstInit).FireAndForgetTask();

					// Clans
					if (_isFirstInit)
					{
						_isFirstInit = false; // We don't need this anymore. We can use it for other social first inits

						// Clans are fully refreshed before _OnStartClans runs, so that step sees
						// loaded clan data.
						await RefreshClansAsync(true);
						_OnStartClans();
					}
				}

				_CreateGoogleAchievement();
				_InitGoogleAchievements();
			}
			catch(OperationCanceledException)
			{
				_OnStopClans();
				_CloseAllChats();
			}
		}

		private void HandleAlerts(Object sender, Alert e) => _OnClanAlert(e);

		/// <summary>
		/// Each message is split on ';', and the first token must parse as a Notification name. For
		/// example, "FriendDeleted;abc" removes "abc" from the new and hidden friend lists.
		/// Messages that fail to parse are neither handled nor deleted. Friend cases read tokens[1]
		/// as the other player's id.
		/// </summary>
		private void HandleMessages(IEnumerable<MessageData> newMessages)
		{
			var invalidateFriends = false;
			foreach (var msg in newMessages)
			{
				if(String.IsNullOrEmpty(msg.Message))
					continue;

				var tokens = msg.Message.Split(';');
				if (Enum.TryParse<Notification>(tokens[0], out var notification))
				{
					// Values below NewClanInvite (100) in Notification count as friend-related, so any such
					// message schedules one friend list refresh after the whole batch, not one per
					// message.
					invalidateFriends |= (int) notification < (int) Notification.NewClanInvite;
					switch (notification)
					{
						// Friend-related

						case Notification.FriendRequestAccepted:
							this.World.GetPlayer().NewFriends.Add(tokens[1]);
							this.World.GetPlayer().HiddenFriends.Remove(tokens[1]);
							break;
						case Notification.FriendDeleted:
							this.World.GetPlayer().NewFriends.Remove(tokens[1]);
							this.World.GetPlayer().HiddenFriends.Remove(tokens[1]);
							break;
						case Notification.NewFriendRequest:
							this.World.GetPlayer().NewFriendRequests.Add(tokens[1]);
							break;
						case Notification.FriendRequestCancelled:
							this.World.GetPlayer().NewFriendRequests.Remove(tokens[1]);
							break;
						case Notification.FriendRequestIgnored:
							this.World.GetPlayer().AddFriendRefusal(tokens[1], ServerTime.Now);
							break;

						// Client-related

						case Notification.MessageToOldProfile:
							var message = PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android 
								? "menu.SNS_REQUIRE_OLD_DEVICE_RESTART".LocString()
								: "menu.SNS_REQUIRE_OLD_DEVICE_MANUAL_RESTART".LocString();
							OnChangedProfile?.Invoke(message);
							break;

						// Clan-related

						default:
							// Every Notification without its own case, including the clan ones, is
							// passed to the clan handler.
							_OnClanMessage(notification, tokens);
							break;
					}

					// Assigning through the property raises OnNotification for each handled
					// message.
					this.LastNotification = notification;
					
					// Delete message
					_messagingManager.DeleteMessage(msg, this.World.CancellationToken).FireAndForgetTask();
				}
			}

			if (invalidateFriends)
			{
				// A single refresh covers every friend-related message in the batch.
				RefreshFriends(true).FireAndForgetTask();
			}
		}
        
        /// <summary>
        /// Raises the refreshed event whatever the outcome, then reports the sub-status as an error
        /// when the request did not succeed.
        /// </summary>
        private void RefreshFriendsCallback(SocialRequestResponse response)
        {
            if (OnFriendsRefreshed != null)
                OnFriendsRefreshed();

            if (response.Status != RequestResponse.RequestStatus.Success)
            {
                InvokeSocialRequestError(response.SubStatus);
            }
        }
	}
}
