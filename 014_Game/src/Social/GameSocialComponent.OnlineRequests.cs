/*
 * Handles the social component's online requests: paying into a clan member's token request,
 * sending friend connection requests, refreshing or fetching leaderboards, and reading a typed
 * clan custom field. The clan help flow takes tokens from the local inventory first, then runs the
 * clan operation, and refunds the tokens if that operation fails. The friend request is first
 * checked against the local friend lists and a refusal cooldown, and a server conflict is mapped
 * back onto those same lists. Leaderboard and clan field reads report failure through status
 * values or a null return rather than letting exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Game.Utils;
using System.Reflection;
using Game.Utils.Extensions;
using Game.Online;
using EngineOnline.OnlinePlatform;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Utils.TokenTables;
using Game.Data.Extensions;
using EngineOnline.Engine;
using Game.Data;
using static Game.Online.RequestResponse;
using Newtonsoft.Json.Linq;

#pragma warning disable CS0649

namespace Game.Social
{
    public partial class GameSocialComponent : SocialComponent, IFastAccess
    {
        public delegate void ChangedProfile(string description);

        /// <summary>
        /// Returns failure without withdrawing anything if the clan, member, request, token or
        /// inventory cannot be resolved. _HandleClanDataChange still runs on every path, receiving
        /// a failure result in that case.
        /// </summary>
        public async Task<ClanOpResult<int>> HelpWithClanToken(string clanId, string memberId, string requestId, int amount)
        {
            var clan = _clansInfo.FindClan(clanId);
            
            var member = clan?.FindMember(memberId);
            // Takes the first token request whose UniqueID matches requestId, so later duplicates
            // are ignored.
            var request = clan?.Data.tokenRequests.FirstOrDefault(descriptor => descriptor.UniqueID == requestId);
            var token = request?.tokenId.ToToken();
            var inventory = World.GetInventoryProfile(FedId);

            // Both results start as Failure, so a failed lookup or withdrawal falls through to the
            // shared ending with failure values.
            var outcome = ClanOpResult<int>.Failure;
            var dataOut = ClanFieldOpResult<ClanData>.Failure;
            
            if (clan != null && member != null && request != null && token != null && inventory != null)
            {
                // The cost is amount units of the token the request asks for.
                var costTable = new BaseTokenTable(token, amount);
                var opContext = new InventoryComponent.OperationContext
                (
                    costTable,
                    InventoryComponent.OperationContext.EReason.ClanHelp,
                    InventoryComponent.OperationContext.EInteraction.OnlyIfError,
                    0,
                    false,
                    null,
                    false,
                    null,
                    true,
                    "",
                    ClanBuilding,
                    null,
                    null,
                    true,
                    null,
                    null,
                    null,
                    null,
                    null
                );

                // The tokens are withdrawn before the clan operation runs, so the helper pays up
                // front.
                var opResult = await inventory.WithdrawAsync(opContext);

                if (opResult.IsSuccess)
                {
                    // Runs only after a successful withdrawal. Its status is paired with the
                    // clan's current DataField for the change handler.
                    outcome = await _HelpWithClanTokenTask(World.CancellationToken, clan, member, request, amount);
                    dataOut = new ClanFieldOpResult<ClanData>(outcome.Status, clan.DataField);

                    if (outcome)
                    {
                        // The requester is looked up again in the clan by the request's
                        // requesterId to pass to listeners.
                        OnTokenRequestHelpReceived?.Invoke(clan.FindMember(request.requesterId), request, member, amount);
                        TRACK_ClanTokenHelp(token, amount, BaseTokenTable.Empty);
                    }
                    else
                    {
                        // Refund receives the same context that was used for the withdrawal when
                        // the clan operation fails.
                        inventory.Refund(opContext);
                    }
                }
            }

            // Runs even when clan is null, because the lookups above use null-conditional access.
            _HandleClanDataChange(clan, dataOut);
            return outcome;
        }

        public async Task<SocialRequestResponse> ConnectOnline
        (
            CancellationToken ct,
            Credential fedId,
            string connectionType,
            Credential? requesterCredential,
            bool requiredApproval,
            bool alertKairos
        )
        {
            // Status stays Failure unless the online call completes. Each early return only sets
            // SubStatus.
            SocialRequestResponse srr = new SocialRequestResponse();
            srr.Status = RequestResponse.RequestStatus.Failure;
            // Check cooldown of friend request
            if (ServerTime.Now - World.GetPlayer().LastFriendRefusal((string)fedId) < COOLDOWN_AFTER_IGNORE)
            {
                srr.SubStatus = SocialRequestStatus.Error;
                return srr;
            }
            
            // Check whether we are trying to add ourselves
            if ((string)fedId == (string)World.GetAuthentication().FedId)
            {
                srr.SubStatus = SocialRequestStatus.CantBefriendOneself;
                return srr;
            }
            
            // Check whether the max friend has reached
            if (Friends.CanAddNewFriend(MAX_IN_GAME_FRIENDS) == false)
            {
                srr.SubStatus = SocialRequestStatus.TooManyFriends;
                return srr;
            }

            // Check whether the request can be sent
            if (_friends.IsInGameFriend((string)fedId))
            {
                srr.SubStatus = SocialRequestStatus.AlreadyFriend;
                return srr;
            }
            if (_friends.IsSentRequest((string)fedId))
            {
                srr.SubStatus = SocialRequestStatus.RequestAlreadySent;
                return srr;
            }
            if (_friends.IsReceivedRequest((string)fedId))
            {
                srr.SubStatus = SocialRequestStatus.RequestAlreadyReceived;
                return srr;
            }
            
            // The local checks above run first. The online request is only sent once all of them
            // pass.
            try
            {
                // Create a social request to the target
                await _socialRequests.GetAddConnectionRequest
                (
                    fedId,
                    connectionType,
                    requesterCredential,
                    requiredApproval,
                    alertKairos,
                    ct
                );

                srr.Status = RequestResponse.RequestStatus.Success;
            }
            catch (Exception e)
            {
                // An HTTP 409 Conflict means the relationship already exists on the server, so the
                // local lists are checked again to report a specific reason. Any other exception
                // becomes Error.
                if (e is OnlineRequestFailedException && (e as OnlineRequestFailedException).Response?.StatusCode == System.Net.HttpStatusCode.Conflict)
                {
                    if (_friends.IsInGameFriend((string)fedId))
                    {
                        srr.SubStatus = SocialRequestStatus.AlreadyFriend;
                    }
                    else if (_friends.IsSentRequest((string)fedId))
                    {
                        srr.SubStatus = SocialRequestStatus.RequestAlreadySent;
                    }
                    else if (_friends.IsReceivedRequest((string)fedId))
                    {
                        srr.SubStatus = SocialRequestStatus.RequestAlreadyReceived;
                    }
                    else
                    {
                        srr.SubStatus = SocialRequestStatus.Error;
                    }
                }
                else
                {
                    srr.SubStatus = SocialRequestStatus.Error;
                }
            }
            
            return srr;
        }
        
        /// <summary>
        /// When force is false and a previous score is given, forces a refresh if the cached board
        /// has no entry for the player or that entry's score differs. For example, previous 120
        /// with cached 100 sets force to true. With no previous score, force is used as passed.
        /// </summary>
        public async Task<LeaderboardRequestResponse> RefreshLeaderboardRequest(string leaderboardId, int size, LeaderboardFilter filter, bool force, int? previousKnowScore)
        {
            if (!force && previousKnowScore != null)
            {
                var me = Leaderboards.FindLeaderboard(leaderboardId, size, filter)?.entries?.FirstOrDefault(e => e != null && e.isMe);
                force = me == null || (me.leaderboardScore != previousKnowScore);
            }
            var srr = await Leaderboards.RefreshLeaderboard(World.CancellationToken, this, leaderboardId, size, filter, RefreshLeaderboardCallback, force);
            return new LeaderboardRequestResponse(srr, Leaderboards);
        }

        public async Task<LeaderboardResponse> GetLeaderboardTask(CancellationToken ct, string leaderboardId, int size, LeaderboardFilter filter)
        {
            LeaderboardResponse lr = new LeaderboardResponse();
            lr.Status = RequestResponse.RequestStatus.Failure;
            
            // Descending sort means a higher score ranks better.
            var lb = Session.GetService<LeaderboardService>().GetLeaderboard(leaderboardId, EngineOnline.OnlinePlatform.Leaderboard.LeaderboardSort.Descending);    // DESC = higher score is better
            EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData data = new EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData();
            try
            {
                // Each filter maps to one service call. Any filter not matched falls to the
                // AroundMe branch at the end.
                if (filter == LeaderboardFilter.Top)
                {
                    data = await lb.Top(0, size, ct);
                }
                else if (filter == LeaderboardFilter.TopLocal)
                {
                    data = await lb.TopLocal(0, size, -1, ct);
                }
                else if (filter == LeaderboardFilter.Rank)
                {
                    // Rank fills only myEntry and leaves entries as the fresh LeaderboardData had
                    // them.
                    var myEntry = await lb.SelfEntry(ct);
                    data.myEntry = myEntry;
                }
                else if (filter == LeaderboardFilter.AroundMeLocal)
                {
                    data = await lb.AroundMeLocal(0, size, -1, ct);
                }
                else if (filter == LeaderboardFilter.Friends)
                {
                    data = await lb.Friends(ct, 0, size);
                }
                else if (filter == LeaderboardFilter.Clan)
                {
                    // The clan filter needs the player's clan from the stored profile. With no
                    // clan, an empty list is returned with Success.
                    var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                    if (profile !=  null && !string.IsNullOrEmpty(profile.Clan))
                    {
                        data = await lb.Clan(ct, profile.Clan, 0, size);
                    }
                    else
                    {
                        // No clan, so return empty data
                        data.entries = new List<EngineOnline.OnlinePlatform.Leaderboard.LeaderboardEntry>();
                    }
                }
                else
                {
                    // Default back to AroundMe
                    data = await lb.AroundMe(0, size * 2 + 1, ct);  // get double now and filter it below

                    // AroundMe fetches size*2+1 rows, then keeps only ranks within size of the
                    // player's own rank. For example, size 5 and rank "42" keep ranks 37 to 47. A
                    // rank that int.Parse cannot read throws and ends as Error.
                    var minRank = int.Parse(data.myEntry.Rank) - size;
                    var maxRank = int.Parse(data.myEntry.Rank) + size;
                    data.entries.RemoveAll(x => int.Parse(x.Rank) < minRank || int.Parse(x.Rank) > maxRank);
                }
                
                lr.Leaderboard = data;
                lr.Status = RequestResponse.RequestStatus.Success;
            }
            catch (Exception e)
            {
                // An HTTP 404 NotFound is reported as LeaderboardNotFound. Status remains Failure
                // in both branches.
                if (e is OnlineRequestFailedException && (e as OnlineRequestFailedException).Response?.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    lr.SubStatus = SocialRequestStatus.LeaderboardNotFound;
                }
                else
                {
                    lr.SubStatus = SocialRequestStatus.Error;
                }
            }

            return lr;
        }
        
        public async Task<ClanField<T>> RetrieveClanField<T>(CancellationToken ct, EngineOnline.OnlinePlatform.Clan clan, string fieldName) where T : class, new()
        {
            // Field names are stored with a leading underscore, so "banner" becomes "_banner"
            // while "_banner" is left as is.
            if (fieldName[0] != '_') fieldName = "_" + fieldName;

            try
            {
                // A field missing from CustomProperties returns an empty ClanField without making
                // a request.
                if (!clan.CustomProperties.ContainsKey(fieldName))
                {
                    // No such field, no need for an unnecessary call
                    return new ClanField<T>();
                }

                var field = await clan.GetField<JObject>(ct, fieldName);

                // Cancellation after the fetch throws here. The catch below turns it into a null
                // result.
                ct.ThrowIfCancellationRequested();

                // The JSON object is converted to T, and the field's Etag is kept with the data. A
                // null field gives null data and a null Etag.
                var data = field?.Value?.ToObject<T>();
                return new ClanField<T>(data, field?.Etag);
            }
            catch (Exception)
            {
                // Any failure, cancellation included, returns null, which callers can tell apart
                // from the empty ClanField returned for a missing field.
                return null;
            }
        }
    }
}
