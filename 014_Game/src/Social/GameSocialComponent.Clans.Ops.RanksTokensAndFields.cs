/*
 * Implements clan rank changes, clan token requests and help, and etag-guarded reads and writes of
 * custom clan fields for the local player. Each private underscore method resolves clan and member
 * info by id and checks preconditions. It then calls a Task method that changes the fresh clan
 * data inside SaveDataOrRetry and reports the outcome through _HandleClanDataChange. Public
 * wrappers bind the acting player from PlayerClan and PlayerMemberInfo; each action comes as a
 * fire-and-forget void version and an awaitable Async version. Field writes go through
 * _SafeSetClanFieldTask, which re-reads the field and retries when the stored etag no longer
 * matches.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Ixtarex.Rpc.Core;
using Ixtarex.Util;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.Social;
using Game.Online;
using Game.Components.PlayerProfile;
using Newtonsoft.Json;
using Portal.Common;
using PortalClientComponent = Game.Online.PortalClientComponent;


namespace Game.Social
{
	public partial class GameSocialComponent
	{
		// === Clan EData ops

		private bool _CanDemoteClanMember(ClanInfo clanInfo, ClanMemberInfo demoterInfo, ClanMemberInfo demoteeInfo)
		{
			// The passed infos are replaced by the entries held in clanInfo, so stale member
			// objects are re-resolved; a member missing from the clan makes the check fail.
			demoterInfo = clanInfo?.FindMember(demoterInfo?.FedId);
			demoteeInfo = clanInfo?.FindMember(demoteeInfo?.FedId);
			if (demoterInfo == null || demoteeInfo == null)
				return false;
			if (!demoterInfo.Data.Rank.DemoteMember)
				return false; // Cannot demote
			// A lower Level is the higher rank: a demoter at level 1 may demote a member at level
			// 3, but not one at level 1 or 0.
			if (!(demoterInfo.Data.Rank.Level < demoteeInfo.Data.Rank.Level))
				return false; // Cannot demote superior
			// GetDemotedRank returns a rank with the same Level when no lower rank exists, and
			// that equality marks the bottom rank.
			if (demoteeInfo.Data.Rank.Level == demoteeInfo.Data.Rank.GetDemotedRank().Level)
				return false; // Already lowest rank
			return true;
		}

		/// <summary>
		/// Switches the member's ownership flag on the Clan object. Any exception is caught and
		/// ignored, so the caller goes on to the rank save whatever happened here.
		/// </summary>
		private async Task _PromoteInOsiris(System.Threading.CancellationToken ct, Clan clan, Credential memberCred, bool promote)
		{
			try
			{
				if (promote)
					await clan.PromoteMemberToOwner(ct, memberCred, Session);
				else
					await clan.DemoteOwnerToMember(ct, memberCred, Session);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sets a member's rank. Ownership on the Clan is changed first when the new rank needs it,
		/// then the rank is saved into clan data. If the save fails, the ownership change is
		/// reversed.
		/// </summary>
		private async Task<ClanFieldOpResult<ClanData>> _SetClanRankForTask(System.Threading.CancellationToken ct,
			ClanInfo clanInfo, ClanMemberInfo memberInfo, ClanRank rank)
		{
			if (!(clanInfo != null && memberInfo != null) || rank == null)
				return ClanFieldOpResult<ClanData>.Failure;

			if (!clanInfo.Data.members.ContainsKey(memberInfo.FedId))
				return ClanFieldOpResult<ClanData>.Failure;

			// Ownership is touched only when the target rank's NeedOwnership differs from the
			// member's current owner status, for example when a member is promoted to a rank that
			// needs ownership.
			var isOwner = clanInfo.Clan.IsOwner(memberInfo.FedId);
			var needOwnership = rank.NeedOwnership;
			if (needOwnership != isOwner)
				await _PromoteInOsiris(ct, clanInfo.Clan, memberInfo.FedId, needOwnership);

			var result = await clanInfo.SaveDataOrRetry(this, () =>
			{
				// The clan is looked up again inside the retry callback so each attempt edits the
				// latest data; Abandon ends the save if the clan or member is gone.
				var clan = _clansInfo.FindClan(clanInfo.Id);
				if (clan == null || !clan.Data.members.TryGetValue(memberInfo.FedId, out var member))
					return ESaveOrRetryResult.Abandon;

				member.Rank = rank;
				return ESaveOrRetryResult.Save;
			});
			// Undoes the earlier ownership switch by calling the same helper with the opposite
			// flag.
			if (!result && needOwnership != isOwner)
				await _PromoteInOsiris(ct, clanInfo.Clan, memberInfo.FedId, !needOwnership);
			if (result)
			{
				// The rank-change chat event is sent only when the clan is the player's own clan,
				// since PlayerClanChat belongs to that clan.
				if (clanInfo.Id == PlayerClan?.Id)
					PlayerClanChat?.SendEvent(CHAT_EVENT_RANK_CHANGE_ID, memberInfo.Player.info.DisplayName, rank.RankName);
				// The cached member info is updated only after a successful save, so a failed save
				// leaves the local view unchanged.
				memberInfo.Data.Rank = rank;
			}
			return result;
		}
		
		private async Task<ClanOpResult> _PromoteClanMember(string clanId, string promoterId, string promoteeId)
		{
			var clanInfo = _clansInfo.FindClan(clanId);
			var promoterInfo = clanInfo?.FindMember(promoterId);
			var promoteeInfo = clanInfo?.FindMember(promoteeId);
			ClanFieldOpResult<ClanData>  result;
			if (!_CanPromoteClanMember(clanInfo, promoterInfo, promoteeInfo))
			{
				// On a refused promotion, a failed result that still carries the current data
				// field is built so _HandleClanDataChange receives the same kind of result as
				// after a real save.
				result = new ClanFieldOpResult<ClanData>(false, clanInfo?.DataField);
			}
			else
			{
				var ct = World.CancellationToken;
				// The new rank is derived from the promotee's current rank, one step up.
				result = await _SetClanRankForTask(ct, clanInfo, promoteeInfo, promoteeInfo.Data.Rank.GetPromotedRank());
			}

			_HandleClanDataChange(clanInfo, result);
			return new ClanOpResult(result.Status);
		}

		private async Task<ClanOpResult> _DemoteClanMember(string clanId, string demoterId, string demoteeId)
		{
			var clanInfo = _clansInfo.FindClan(clanId);
			var demoterInfo = clanInfo?.FindMember(demoterId);
			var demoteeInfo = clanInfo?.FindMember(demoteeId);
			ClanFieldOpResult<ClanData>  result;
			if (!_CanDemoteClanMember(clanInfo, demoterInfo, demoteeInfo))
			{
				result = new ClanFieldOpResult<ClanData>(false, clanInfo?.DataField);
			}
			else
			{
				var ct = World.CancellationToken;
				// Mirrors promotion, using the rank one step below the demotee's current rank.
				result = await _SetClanRankForTask(ct, clanInfo, demoteeInfo, demoteeInfo.Data.Rank.GetDemotedRank());
			}

			_HandleClanDataChange(clanInfo, result);
			return new ClanOpResult(result.Status);
		}


		/// <summary>
		/// The acting player is always the local player's member entry in PlayerClan; only the
		/// target is chosen by id.
		/// </summary>
		public bool CanPromoteClanMember(string memberId)
			=> _CanPromoteClanMember(PlayerClan, PlayerMemberInfo, PlayerClan?.FindMember(memberId));

		/// <summary>
		/// Starts the promotion without awaiting it; PromoteClanMemberAsync returns the same task
		/// for callers that need the ClanOpResult.
		/// </summary>
		public void PromoteClanMember(string memberId)
			=> _PromoteClanMember(PlayerClan?.Id, PlayerMemberInfo?.FedId, memberId).FireAndForgetTask();
		
		public Task<ClanOpResult> PromoteClanMemberAsync(string memberId)
			=> _PromoteClanMember(PlayerClan?.Id, PlayerMemberInfo?.FedId, memberId);
		
		
		public bool CanDemoteClanMember(string memberId)
			=> _CanDemoteClanMember(PlayerClan, PlayerMemberInfo, PlayerClan?.FindMember(memberId));
		
		public void DemoteClanMember(string memberId)
			=> _DemoteClanMember(PlayerClan?.Id, PlayerMemberInfo?.FedId, memberId).FireAndForgetTask();
		
		public Task<ClanOpResult> DemoteClanMemberAsync(string memberId)
			=> _DemoteClanMember(PlayerClan?.Id, PlayerMemberInfo?.FedId, memberId);
		

		/// <summary>
		/// Adds a token request to clan data and returns the clamped amount. The cooldown check
		/// runs inside the save callback, so a request that another writer added during a retry
		/// still blocks this one.
		/// </summary>
		private async Task<ClanOpResult<int>> _RequestClanTokenTask(System.Threading.CancellationToken ct,
			ClanInfo clanInfo, ClanMemberInfo memberInfo, Token token, int? amount = null)
		{
			if (!(clanInfo != null && memberInfo != null) || token == null)
				return ClanOpResult<int>.Failure;

			ClanTokenRequestData newRequest = null;
			amount = amount ?? token.ClanRequestLimit;
			// The amount is clamped to the range 1 to ClanRequestLimit. With a limit of 5: null
			// gives 5, 9 gives 5, 0 gives 1 and -3 gives 1.
			amount = Math.Max(1, Math.Min(amount.Value, token.ClanRequestLimit));
			var result = await clanInfo.SaveDataOrRetry(ct, this, () =>
			{
				var clan = _clansInfo.FindClan(clanInfo.Id);
				if (clan == null || !clan.Data.members.TryGetValue(memberInfo.FedId, out var member))
					return ESaveOrRetryResult.Abandon;

				var lastRequest = clan.Data.tokenRequests
					.Where(r => r.requesterId == memberInfo.FedId)
					.OrderByDescending(r => r.requestTime)
					.FirstOrDefault();
				// Only the member's most recent request counts; a new one is refused until its
				// requestTime plus TokenRequestDelay has passed.
				if (lastRequest != null && (lastRequest.requestTime + ClanParams.TokenRequestDelay).IsFutur())
					return ESaveOrRetryResult.Abandon;
				
				newRequest = new ClanTokenRequestData()
				{
					requestTime = ServerTime.Now,
					requesterId = memberInfo.FedId,
					tokenId = token.Id,
					amountRequested = amount.Value,
				};
				clan.Data.tokenRequests.Add(newRequest);
				
				return ESaveOrRetryResult.Save;
			});
			// newRequest is set by the last callback run, and it is sent to clan chat only after a
			// successful save and only for the player's own clan.
			if (result && clanInfo.Id == PlayerClan?.Id)
				PlayerClanChat?.SendData(newRequest);

			return new ClanOpResult<int>(amount.Value, result.Status);
		}
		
		private async Task<ClanOpResult<int>> _HelpWithClanTokenTask(System.Threading.CancellationToken ct,
			ClanInfo clanInfo, ClanMemberInfo memberInfo, ClanTokenRequestData request, int? amount = null)
		{
			if (!(clanInfo != null && memberInfo != null) || request == null)
				return ClanOpResult<int>.Failure;

			// The help amount defaults to 1 and is not clamped here; CanProvide on the stored
			// request decides whether any help is accepted.
			amount = amount ?? 1;
			var result = await clanInfo.SaveDataOrRetry(ct, this, () =>
			{
				var clan = _clansInfo.FindClan(clanInfo.Id);
				if (clan == null || !clan.Data.members.TryGetValue(memberInfo.FedId, out var member))
					return ESaveOrRetryResult.Abandon;

				// The request is matched by UniqueID against the freshly found clan data rather
				// than the passed object, which may be stale.
				var clanRequest = clan.Data.tokenRequests.FirstOrDefault(r => r.UniqueID == request.UniqueID);
				if (clanRequest == null)
					return ESaveOrRetryResult.Abandon;
				if (!clanRequest.CanProvide)
					return ESaveOrRetryResult.Abandon;

				clanRequest.amountProvided += amount.Value;
				return ESaveOrRetryResult.Save;
			});
			return new ClanOpResult<int>(amount.Value, result.Status);
		}
		
		private async Task<ClanOpResult<BaseTokenTable>> _ClaimClanTokensTask(System.Threading.CancellationToken ct,
			ClanInfo clanInfo, ClanMemberInfo memberInfo)
		{
			// Returns null rather than a failure result when either info is missing.
			if (clanInfo == null || memberInfo == null)
				return null;
			
			var collectedTokens = BaseTokenTable.Empty;
			var result = await clanInfo.SaveDataOrRetry(ct, this, () =>
			{
				var clan = _clansInfo.FindClan(clanInfo.Id);
				if (clan == null || clan.FindMember(memberInfo.FedId) == null)
					return ESaveOrRetryResult.Abandon;
				
				var requests = clan.Data.tokenRequests.Where(r => (r.CanClaim) && (r.requesterId == memberInfo.FedId));
				// The table is rebuilt on each callback run so a retry does not add the same
				// tokens twice.
				collectedTokens = new BaseTokenTable();
				foreach (var request in requests)
				{
					// Only the part not yet claimed is collected: provided 4 with claimed 1 adds
					// 3, and claimed becomes 4.
					collectedTokens.Add(request.tokenId.ToToken(), request.amountProvided - request.amountClaimed, false);
					request.amountClaimed = request.amountProvided;
				}

				return ESaveOrRetryResult.Save;
			});
			// The collected tokens are returned only when the save succeeded; otherwise the result
			// is null with the save status.
			return new ClanOpResult<BaseTokenTable>(result ? collectedTokens : null, result.Status);
		}


		private async Task<ClanOpResult<int>> _RequestClanToken(string clanId, string memberId, string tokenId, int? amount)
		{
			var clanInfo = _clansInfo.FindClan(clanId);
			var memberInfo = clanInfo?.FindMember(memberId);
			var token = tokenId.ToToken();

			ClanOpResult<int> taskResult = ClanOpResult<int>.Failure;
			var result = ClanFieldOpResult<ClanData>.Failure;
			// A ClanRequestLimit of 0 is refused here because the clamp in _RequestClanTokenTask
			// would otherwise raise any amount to 1.
			if (clanInfo != null && memberInfo != null && token != null && token.RequestableInClan && token.ClanRequestLimit > 0)
			{
				var ct = World.CancellationToken;
				taskResult = await _RequestClanTokenTask(ct, clanInfo, memberInfo, token, amount);
				result = new ClanFieldOpResult<ClanData>(taskResult.Status, clanInfo.DataField);
			}

			_HandleClanDataChange(clanInfo, result);
			// Tracking uses the clamped amount that was actually requested, not the caller's
			// amount.
			if (taskResult)
				TRACK_ClanTokenRequest(token, taskResult.Result);
			return taskResult;
		}
		
		private async Task<ClanOpResult<int>> _HelpWithClanToken(string clanId, string memberId, string requestId, int amount)
		{
			var clanInfo = _clansInfo.FindClan(clanId);
			var memberInfo = clanInfo?.FindMember(memberId);
			var requestInfo = clanInfo?.FindTokenRequest(requestId);

			ClanOpResult<int> taskResult = ClanOpResult<int>.Failure;
			var result = ClanFieldOpResult<ClanData>.Failure;
			if (clanInfo?.Clan != null && memberInfo != null && requestInfo != null)
			{
				var ct = World.CancellationToken;
				taskResult = await _HelpWithClanTokenTask(ct, clanInfo, memberInfo, requestInfo, amount);
				result = new ClanFieldOpResult<ClanData>(taskResult.Status, clanInfo.DataField);
			}

			_HandleClanDataChange(clanInfo, result);
			// Tracking is given the requested help amount and an empty reward table.
			if (taskResult)
				TRACK_ClanTokenHelp(requestInfo.tokenId.ToToken(), amount, BaseTokenTable.Empty);
			return taskResult;
		}

		private async Task<ClanOpResult> _ClaimClanTokens(string clanId, string memberId)
		{
			var clanInfo = _clansInfo.FindClan(clanId);
			var memberInfo = clanInfo?.FindMember(memberId);
			// The inventory belongs to this component's own FedId, so tokens claimed here go to
			// the local player.
			var inventory = World.GetInventoryProfile(FedId);
			var result = ClanFieldOpResult<ClanData>.Failure;
			if (clanInfo != null && memberInfo != null && inventory != null)
			{
				var requests = clanInfo.Data.tokenRequests.Where(r => r.requesterId == memberId && r.CanClaim);
				// Checks the cached requests first, so no save and no inventory call is made when
				// nothing can be claimed, and that case counts as success.
				if (!requests.Any()) // avoid unnecessary calls
				{
					result = ClanFieldOpResult<ClanData>.Success;
				}
				else
				{
					var ct = World.CancellationToken;
					ClanOpResult<BaseTokenTable> opResult = await _ClaimClanTokensTask(ct, clanInfo, memberInfo);
					// Tokens are deposited, the claim event raised and tracking sent only when the
					// remote save returned a token table.
					if (opResult.Result != null)
					{
						var opContext = new InventoryComponent.OperationContext(opResult.Result, InventoryComponent.OperationContext.EReason.ClanHelp);
						await inventory.DepositAsync(opContext);
						OnTokenRequestClaimed?.Invoke(opResult.Result);
						TRACK_ClanTokenClaim(opContext.Tokens);
					}

					result = new ClanFieldOpResult<ClanData>(opResult.Status, clanInfo.DataField);
				}
			}

			_HandleClanDataChange(clanInfo, result);
			return new ClanOpResult(result.Status);
		}
		
		
		/// <summary>
		/// Returns when the local player may next request tokens: ServerTime.Epoch when not a
		/// member, ServerTime.Now when no request exists, otherwise the latest requestTime plus
		/// TokenRequestDelay.
		/// </summary>
		public DateTime GetCooldownForClanTokenRequest()
		{
			var clanInfo = _clansInfo.FindClan(PlayerClan?.Id);
			var memberInfo = clanInfo?.FindMember(PlayerMemberInfo?.FedId);
			if (memberInfo == null)
				return ServerTime.Epoch;
			
			var requests = clanInfo.Data.tokenRequests.Where(r => r.requesterId == memberInfo.FedId);
			if (!requests.Any())
				return ServerTime.Now; // No cooldown if no request has been made
			
			var lastRequest = requests.OrderByDescending(r => r.requestTime).First();
			return lastRequest.requestTime + ClanParams.TokenRequestDelay;
		}
				
		
		public void RequestClanToken(Token token, int? amount = null)
			=> _RequestClanToken(PlayerClan?.Id, PlayerMemberInfo?.FedId, token?.Id, amount).FireAndForgetTask();
		
		public Task<ClanOpResult<int>> RequestClanTokenAsync(Token token, int? amount = null)
			=> _RequestClanToken(PlayerClan?.Id, PlayerMemberInfo?.FedId, token?.Id, amount);
		

		/// <summary>
		/// Passes the request's UniqueID, and the request is looked up again by that id before help
		/// is given.
		/// </summary>
		public void HelpWithClanToken(ClanTokenRequestData request, int amount = 1)
			=> HelpWithClanToken(PlayerClan?.Id, PlayerMemberInfo?.FedId, request?.UniqueID, amount).FireAndForgetTask();
				
		public Task<ClanOpResult<int>> HelpWithClanTokenAsync(ClanTokenRequestData request, int amount = 1)
			=> HelpWithClanToken(PlayerClan?.Id, PlayerMemberInfo?.FedId, request?.UniqueID, amount);
		

		/// <summary>
		/// Claims every claimable request made by the local player in one save.
		/// </summary>
		public void ClaimClanTokens()
			=> _ClaimClanTokens(PlayerClan?.Id, PlayerMemberInfo?.FedId).FireAndForgetTask();
				
		public Task<ClanOpResult> ClaimClanTokensAsync()
			=> _ClaimClanTokens(PlayerClan?.Id, PlayerMemberInfo?.FedId);
		
		
		
		// === Clan Fields

		private async Task<ClanField<T>> _GetClanFieldTask<T>(System.Threading.CancellationToken ct, Clan clan, string fieldName) 
			where T : class, new()
		{
			if (fieldName[0] != '_')
				fieldName = "_" + fieldName;
			try
			{
				// CLAN_IN_PORTAL selects the portal service path, where values are stored as JSON
				// strings. Otherwise the Clan object reads the typed field itself.
				if (CLAN_IN_PORTAL)
				{
					var response = await PortalSvc.Clans.GetClanCustomFieldAsync(
						new GetClanCustomFieldRequest() { Id = clan.Id, Key = fieldName}, ct);
					ct.ThrowIfCancellationRequested();
					var value = response.ValueIsNull
						? null
						: JsonConvert.DeserializeObject<T>(response.Value);
					// A blank portal etag is stored as null instead of an empty entity tag.
					return new ClanField<T>(value, string.IsNullOrWhiteSpace(response.Etag) ? null : new EntityTagHeaderValue(response.Etag));

				}
				else
				{
					var fieldResponse = await clan.GetField<T>(ct, fieldName);
					ct.ThrowIfCancellationRequested();
					var value = fieldResponse?.Value;
					// On this path an etag is kept only with a non-null value, so a missing field
					// is read back with no etag.
					var etag = value == null  ? null : fieldResponse.Etag;
					return new ClanField<T>(value, etag);
				}
			}
			catch (OnlineRequestFailedException e)
				when (e.Response != null && e.Response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
			{
				// A precondition failure and any other exception both return null, which callers
				// treat as a failed read.
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns null only when the write lost an etag race, so the caller can re-read and retry.
		/// Every other failure maps to a concrete status. Field names are forced to start with an
		/// underscore on write, e.g. "clan" becomes "_clan", as on read.
		/// </summary>
		private async Task<SocialRequestStatus?> _SetClanFieldTask<T>(System.Threading.CancellationToken ct, 
			Clan clan, string fieldName, ClanField<T> field) 
			where T : class, new()
		{
			if (fieldName[0] != '_')
				fieldName = "_" + fieldName;
			try
			{
				if (CLAN_IN_PORTAL)
				{
					var request = new UpdateClanCustomFieldRequest()
					{
						Id = clan.Id,
						Key = fieldName,
						Value = JsonConvert.SerializeObject(field.value),
						Etag = field.etag?.ToString() ?? string.Empty,
					};
					var response = await PortalSvc.Clans.UpdateClanCustomFieldAsync(request, ct);
					ct.ThrowIfCancellationRequested();
					if (response.ValueIsNull)
						return SocialRequestStatus.Error;
					// The write counts as applied only when the portal echoes back the value that
					// was sent; the new etag is then kept for the next write.
					if (response.Value == request.Value)
					{
						field.etag = new EntityTagHeaderValue(response.Etag); // update etag
						return SocialRequestStatus.Success;
					}

					// A different stored value means another writer got there first, so null asks
					// the caller to re-read and retry.
					return null;
				}
				else
				{
					await clan.SetField(fieldName, field.value, ct, field.etag);
					ct.ThrowIfCancellationRequested();
					return SocialRequestStatus.Success;
				}
			}
			catch (OnlineRequestFailedException e)
				when (e.Response != null && e.Response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
			{
				return null;
			}
			catch (OnlineRequestFailedException)
			{
				// Other online request failures and RPC deadline timeouts are both reported as
				// NoConnections rather than a generic error.
				return SocialRequestStatus.NoConnections;
			}
			catch (RpcException e) when (e.StatusCode == StatusCode.DeadlineExceeded)
			{
				return SocialRequestStatus.NoConnections;
			}
			catch (Exception)
			{
				return SocialRequestStatus.Error;
			}
		}
		
		// concurrency-safe writting with etags
		private async Task<ClanFieldOpResult<T>> _SafeSetClanFieldTask<T>(System.Threading.CancellationToken ct,
			Clan clan, string fieldName, ClanField<T> field, Func<ESaveOrRetryResult> f, int numTries = 3) 
			where T : class, new()
		{
			return await _SafeSetClanFieldTask(ct, clan, fieldName, field, () => Task.FromResult(f?.Invoke() ?? ESaveOrRetryResult.Abandon), numTries);
		}
		
		/// <summary>
		/// Applies the change callback f to field.value and writes it, at most numTries times. When
		/// a write reports a lost race, the server copy and etag are read, adopted as the new
		/// baseline, and f runs again on them. Whenever the loop ends without a saved value,
		/// field.value is put back to the last baseline.
		/// </summary>
		private async Task<ClanFieldOpResult<T>> _SafeSetClanFieldTask<T>(System.Threading.CancellationToken ct, 
			Clan clan, string fieldName, ClanField<T> field, Func<Task<ESaveOrRetryResult>> f, int numTries = 3) 
			where T : class, new()
		{
			if (f == null)
				return ClanFieldOpResult<T>.Failure;

			T oldValue = field.CloneValue();
			for (int i = 0; i < numTries; ++i)
			{
				// f edits field.value in place. A result other than Save stops the loop, and Skip
				// then counts as success while Abandon counts as failure.
				var r = await f();
				if (r != ESaveOrRetryResult.Save) // forbidden
				{
					field.value = oldValue;
					return new ClanFieldOpResult<T>(r == ESaveOrRetryResult.Skip, field);
				}
				// A cancel seen before the write leaves the loop, so the value is restored and
				// Failure returned.
				if (ct.IsCancellationRequested)
					break;
				
				var saveResult = await _SetClanFieldTask(ct, clan, fieldName, field);
				if (saveResult != null)
				{
					// A concrete status ends the loop; on any status other than success the edit
					// is undone before returning.
					var result = new ClanFieldOpResult<T>(saveResult.Value, field);
					if (!result)
						field.value = oldValue;
					return result;
				}
				if (ct.IsCancellationRequested)
					return ClanFieldOpResult<T>.Failure;
				
				// A lost race refetches the field; a failed read or a cancel ends the retries.
				var newField = await _GetClanFieldTask<T>(ct, clan, fieldName);
				if (ct.IsCancellationRequested)
					break;
				if (newField == null)
					break;
				
				field.etag = newField.etag;
				field.value = newField.value;
				// The refetched value becomes the new baseline, so a later rollback restores the
				// server copy and not the caller's original.
				oldValue = field.CloneValue(); // update old value
			}
			field.value = oldValue;
			return ClanFieldOpResult<T>.Failure;
		}
		
		/// <summary>
		/// Reads a custom field only for a clan the local player owns or is a member of; any other
		/// membership gives NotInAClan, and a blank field name gives Failure.
		/// </summary>
		private async Task<ClanFieldOpResult<T>> _GetClanField<T>(string clanId, string fieldName)
			where T : class, new()
		{
			var clanInfo = _clansInfo.FindClan(clanId);
			if (clanInfo?.Clan == null)
				return new ClanFieldOpResult<T>(SocialRequestStatus.NotInAClan, null);
			if (clanInfo.PlayerMembership != EMembershipState.Owner && clanInfo.PlayerMembership != EMembershipState.Member)
				return new ClanFieldOpResult<T>(SocialRequestStatus.NotInAClan, null);
			if (string.IsNullOrWhiteSpace(fieldName))
				return ClanFieldOpResult<T>.Failure;

			var ct = World.CancellationToken;
			var field = await _GetClanFieldTask<T>(ct, clanInfo.Clan, fieldName);
			return new ClanFieldOpResult<T>(field);
		}
		
	}
}
