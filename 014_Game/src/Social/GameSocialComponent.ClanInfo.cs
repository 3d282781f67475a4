/*
 * Keeps a cached view of one clan in step with the social service. It holds members, join requests
 * and invites matched to player info, plus a stored clan data field with its entity tag. Refresh
 * is the main path: it waits out a minimum delay unless forced, and gathers credentials from
 * members and from pending requests and invites. It then fetches player info in one batch and
 * rebuilds the lists. Last, it reloads the data field and saves it back only when a sync step
 * changed something. _isRefreshing and _lastRefresh are shared by Refresh and RefreshData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Data.Social;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Util;

namespace Game.Social {
    public partial class GameSocialComponent {
        public partial class ClanInfo {
            /// <summary>
            /// A non-forced Refresh does work only when at least this long has passed since
            /// _lastRefresh. For example, a call four minutes after the last completed refresh
            /// returns Success and changes nothing.
            /// </summary>
            private static readonly TimeSpan MIN_REFRESH_DELAY = TimeSpan.FromMinutes(5);

            /// <summary>
            /// These two properties split _dataField into its tag and value for serialization. Each
            /// setter creates the field when it is missing, so deserializing either property first
            /// works.
            /// </summary>
            [Serialize] private EntityTagHeaderValue _DataETag {
                get => _dataField?.etag;
                set => (_dataField ??= new ClanField<ClanData>()).etag = value;
            }

            [Serialize] private ClanData             _DataData {
                get => _dataField?.value;
                set => (_dataField ??= new ClanField<ClanData>()).value = value;
            }

            /// <summary>
            /// Refresh rebuilds these lists, and an entry appears only when its player info was
            /// returned by the batch lookup.
            /// </summary>
            [Serialize]
            private List<ClanMemberInfo> _members = new List<ClanMemberInfo>();
            [Serialize]
            private List<PlayerRequest>  _clanRequests = new List<PlayerRequest>();
            [Serialize]
            private List<PlayerRequest>  _clanInvites = new List<PlayerRequest>();

            public string DisplayName              => this.GetDisplayName();

            /// <summary>
            /// MinValue lets the first non-forced Refresh pass the delay check.
            /// </summary>
            public ClanInfo() { _lastRefresh = DateTime.MinValue; }

            /// <summary>
            /// Searches the resolved list, so a member whose player info was not fetched is not
            /// found and null is returned.
            /// </summary>
            public ClanMemberInfo FindMember(string memberId) {
                return _members
                    .FirstOrDefault(m => m.FedId == memberId);
            }

            /// <summary>
            /// Returns null when Data is null or no request has that ID.
            /// </summary>
            public ClanTokenRequestData FindTokenRequest(string requestId) =>
                Data?.tokenRequests.FirstOrDefault(r => r.UniqueID == requestId);

            /// <summary>
            /// Checks the stored data's member map, not _members, so Data must be loaded first and
            /// the answer can differ from FindMember until _SyncMembersData has run.
            /// </summary>
            public bool IsMember(ClanMemberInfo memberInfo) =>
                Data.members.ContainsKey(memberInfo?.FedId);

            public bool IsMember(string memberId) => Data.members.ContainsKey(memberId);

            /// <summary>
            /// Loads only when no field is held; once LoadData has stored an empty field, later
            /// calls do not load again.
            /// </summary>
            internal async Task EnsureDataIsLoaded(CancellationToken ct, GameSocialComponent cmp) {
                if (_dataField == null)
                    await LoadData(ct, cmp);
            }

            /// <summary>
            /// Replaces the cached field with the stored one; a null result becomes an empty field,
            /// so _dataField is non-null afterwards.
            /// </summary>
            internal async Task LoadData(CancellationToken ct, GameSocialComponent cmp) {
                _dataField = await cmp
                                 ._GetClanFieldTask<ClanData>(cmp.World.CancellationToken, Clan, CLAN_DATA_KEY);
                _dataField = _dataField ?? new ClanField<ClanData>();
            }

            internal Task LoadData(GameSocialComponent cmp) =>
                LoadData(cmp.World.CancellationToken, cmp);

            /// <summary>
            /// A null argument keeps the current field.
            /// </summary>
            internal void LoadData(ClanField<ClanData> dataField) =>
                _dataField = dataField ?? _dataField;

            /// <summary>
            /// A null status from the set call is reported as Error.
            /// </summary>
            internal async Task<SocialRequestStatus> SaveData(CancellationToken ct, GameSocialComponent cmp) {
                var s = await cmp._SetClanFieldTask(ct, Clan, CLAN_DATA_KEY, _dataField);
                return s ?? SocialRequestStatus.Error;
            }

            internal Task<SocialRequestStatus> SaveData(GameSocialComponent cmp) =>
                SaveData(cmp.World.CancellationToken, cmp);

            /// <summary>
            /// Passes the callback f through; it returns Save or Skip, as the callback in
            /// _RefreshDataTask does based on whether the data changed.
            /// </summary>
            internal Task<ClanFieldOpResult<ClanData>> SaveDataOrRetry(
                CancellationToken ct,
                GameSocialComponent cmp,
                Func<ESaveOrRetryResult> f)
            => cmp._SafeSetClanFieldTask(ct,Clan, CLAN_DATA_KEY, _dataField, f);

            internal Task<ClanFieldOpResult<ClanData>> SaveDataOrRetry(
                GameSocialComponent cmp,
                Func<ESaveOrRetryResult> f)
            => SaveDataOrRetry(cmp.World.CancellationToken, cmp, f);

            /// <summary>
            /// Clears and rebuilds the list; members with no matching player info are dropped, and
            /// isMe marks the entry whose FedId equals playerFedId.
            /// </summary>
            private void _SetMembersInfo(List<PlayerInfo> friendInfo, List<ClanMember> members, string playerFedId) {
                _members.Clear();
                if (members == null) return;
                foreach (var member in members) {
                    var info = friendInfo.Find(o => o.FedId == (string)member.FedId);
                    if (info != null) {
                        _members.Add(new ClanMemberInfo(null,
                                                        new Player {
                                                            connection = null, info = info, isMe = info.FedId == playerFedId
                                                        }));
                    }
                }
            }

            /// <summary>
            /// Assigns a new list instead of clearing, so a reference taken earlier keeps the old
            /// entries; requests whose requester has no player info are skipped.
            /// </summary>
            private void _SetClanRequestsInfo(List<PlayerInfo> friendInfo, List<SocialRequestObject> requests) {
                _clanRequests = new List<PlayerRequest>();
                if (requests == null) return;
                foreach (var request in requests) {
                    var info = friendInfo.Find(o => o.FedId == request.Requester.FedId);
                    if (info != null) {
                        _clanRequests.Add(new PlayerRequest {
                            request = request,
                            info = info
                        });
                    }
                }
            }

            /// <summary>
            /// Same matching as for requests, but every invite entry is marked isMe.
            /// </summary>
            private void _SetClanInvitesInfo(List<PlayerInfo> friendInfo, List<SocialRequestObject> invites) {
                _clanInvites = new List<PlayerRequest>();
                if (invites == null) return;
                foreach (var invite in invites) {
                    var info = friendInfo.Find(o => o.FedId == invite.Requester.FedId);
                    if (info != null) {
                        _clanInvites.Add(new PlayerRequest {
                            request = invite,
                            info = info,
                            isMe = true
                        });
                    }
                }
            }

            internal Task<SocialRequestStatus> UpdateClanAndRefresh(
                CancellationToken ct,
                GameSocialComponent socialCmp,
                Clan clan,
                bool forceUpdate) {
                // A changed clan always forces the refresh, whatever forceUpdate says.
                if (Clan != clan) {
                    Clan = clan;
                    return Refresh(ct, socialCmp, true);
                }
                else {
                    return Refresh(ct, socialCmp, forceUpdate);
                }
            }

            internal async Task<SocialRequestStatus> Refresh(
                CancellationToken ct,
                GameSocialComponent socialCmp,
                bool forceUpdate = false) {
                SocialRequestStatus status = SocialRequestStatus.Success;
                // Forcing skips both the in-progress check and the delay check.
                if (forceUpdate ||
                    (!_isRefreshing && ServerTime.Now - _lastRefresh >= MIN_REFRESH_DELAY)) {
                    _isRefreshing  = true;
                    // Reset while working, so if the refresh fails part way, the next unforced
                    // call is not held back by the delay.
                    _lastRefresh   = DateTime.MinValue;
                    _owner         = Clan.Owner.Credential;

                    // Starts with member credentials, and a null member list gives an empty start.
                    List<string> credentials = Clan.Members?.Select(o => o.Credential.FormattedCredential).ToList() ??
                                               new List<string>();
                    List<PlayerInfo> friendInfo             = new List<PlayerInfo>();
                    List<SocialRequestObject> requests;
                    List<SocialRequestObject> invites;
                    // A member sees join requests addressed to them and invitations they sent; a
                    // non-member sees their own sent join request and invitations received. Both
                    // sets are filtered to this clan's Id.
                    if (Clan.IsInClan(socialCmp.FedId)) {
                        // First get all requests for that clan
                        // Then fetch all the users in the clan that has requested and all that have been invited
                        requests = (await socialCmp.SocialSvc.GetPendingRequests(
                            RequestObjectType.MembershipApproval,
                            ct: ct)).Where(r => r.Clan?.Id == Clan.Id).ToList();
                        invites = (await socialCmp.SocialSvc.GetSentPendingRequests(
                            RequestObjectType.GroupInvitation,
                            ct: ct)).Where(i => i.Clan?.Id == Clan.Id).ToList();
                        credentials.AddRange(requests.Select(r => r.Requester.Credential.FormattedCredential));
                        credentials.AddRange(invites.Select(i => i.Requester.Credential.FormattedCredential));
                        PlayerMembership = Clan.IsOwner(socialCmp.FedId) ?
                            EMembershipState.Owner :
                            EMembershipState.Member;
                    }
                    else {
                        // Just get your requests and invites which should be at max 1 each
                        requests = (await socialCmp.SocialSvc.GetSentPendingRequests(
                            RequestObjectType.MembershipApproval,
                            ct: ct)).Where(r => r.Clan?.Id == Clan.Id).ToList();
                        invites = (await socialCmp.SocialSvc.GetPendingRequests(
                            RequestObjectType.GroupInvitation,
                            ct: ct)).Where(i => i.Clan?.Id == Clan.Id).ToList();
                        credentials.AddRange(requests.Select(r => r.Requester.Credential.FormattedCredential));
                        credentials.AddRange(invites.Select(i => i.Requester.Credential.FormattedCredential));
                        // When the player has both an own join request and a received invite,
                        // PendingMember wins.
                        PlayerMembership = requests.Count > 0 ?
                            EMembershipState.PendingMember :
                            EMembershipState.NonMember;
                    }
                    // All credentials go in one comma-joined lookup. On failure the method returns
                    // Error before touching the lists or data, and _lastRefresh stays at MinValue.
                    if (credentials.Count > 0) {
                        var friendInfoResponse =
                            await socialCmp.GetPlayersInfoTask(ct, string.Join(",", credentials));
                        if (!friendInfoResponse.IsSuccessful) {
                            status = SocialRequestStatus.Error;
                            _isRefreshing = false;
                            return status;
                        }
                        friendInfo = friendInfoResponse.PlayerInfo;
                    }

                    // Members must be set before the data refresh, because _SyncMembersData reads
                    // _members.
                    _SetMembersInfo(friendInfo, Clan.Members, (string)socialCmp.FedId);

                    // Called directly rather than through RefreshData, which would skip it while
                    // _isRefreshing is true.
                    await _RefreshDataTask(ct, socialCmp);

                    _SetClanRequestsInfo(friendInfo, requests);
                    _SetClanInvitesInfo(friendInfo, invites);
                    // Stamped only after a complete refresh.
                    _lastRefresh = ServerTime.Now;
                }

                // Cleared on the skipped path and the finished path alike.
                _isRefreshing = false;
                return status;
            }

            /// <summary>
            /// Drops data entries whose FedId is not in _members and adds entries for new members.
            /// A new entry records the current join time and LEADER rank for the owner, else
            /// DEFAULT. Each member info then gets its data. For example, data {A,B} with members
            /// {B,C} removes A, adds C and returns true.
            /// </summary>
            private bool _SyncMembersData() {
                int count = Data.members.Count;
                Data.members.RemoveIf(kv => _members.All(m => m.FedId != kv.Key));
                bool ret = count != Data.members.Count;
                foreach (var memberInfo in _members) {
                    if (!Data.members.TryGetValue(memberInfo.FedId, out var mData)) {
                        mData = new ClanMemberData {
                            joinDate = ServerTime.Now,
                            Rank = memberInfo.FedId == (string)Clan.Owner.FedId ?
                                ClanRank.LEADER :
                                ClanRank.DEFAULT,
                        };
                        Data.members.Add(memberInfo.FedId, mData);
                        ret = true;
                    }

                    memberInfo.Data = mData;
                }

                // The result reports a change when any entry was added or removed. Updates to
                // existing entries are not counted here.
                return ret;
            }

            /// <summary>
            /// Removes token requests that are complete, older than now minus
            /// TokenRequestCleanUpDelay, or from a non-member. Running after _SyncMembersData means
            /// requests from removed members go too. For example, with a two-day delay, a
            /// three-day-old request is removed.
            /// </summary>
            private bool _CleanUpRequests(GameSocialComponent cmp) {
                int count = Data.tokenRequests.Count;
                ClanParameters cp = cmp.ClanParams;
                DateTime      timeLimit = ServerTime.Now - cp.TokenRequestCleanUpDelay;
                //remove completed requests, requests older than "timeLimit" or from a non-member.
                Data.tokenRequests.RemoveAll(
                    r => r.IsComplete || r.requestTime < timeLimit ||
                         !Data.members.ContainsKey(r.requesterId));

                bool ret = count != Data.tokenRequests.Count;
                return ret;
            }

            /// <summary>
            /// The result of Level.Set on the member's data is used as the change flag; a missing
            /// profile or member returns false without calling it.
            /// </summary>
            private bool _UpdatePlayerInfo(GameSocialComponent cmp) {
                var pCmp = cmp.World.GetProfileComponent<PlayerProfileComponent>(cmp.FedId);
                var mInfo = FindMember(cmp.FedId);
                bool ret = pCmp != null && mInfo != null && pCmp.Level.Set(ref mInfo.Data.level);
                return ret;
            }

            /// <summary>
            /// Reloads the stored field first so the sync steps work on current data before saving.
            /// </summary>
            private async Task _RefreshDataTask(CancellationToken ct, GameSocialComponent socialCmp) {
                await LoadData(ct, socialCmp);
                await SaveDataOrRetry(ct, socialCmp, () => {
                    // The non-short-circuit |= runs all three steps even after one reports a
                    // change.
                    bool res = false;
                    res  |= _SyncMembersData();
                    res  |= _CleanUpRequests(socialCmp);
                    res  |= _UpdatePlayerInfo(socialCmp);
                    return res ? ESaveOrRetryResult.Save : ESaveOrRetryResult.Skip;
                });
            }

            /// <summary>
            /// Skipped while a full Refresh is running, since that refresh runs the same step.
            /// </summary>
            internal async Task RefreshData(CancellationToken ct, GameSocialComponent socialCmp) {
                if(!_isRefreshing)
                    await _RefreshDataTask(ct, socialCmp);
            }

            public override string ToString() => "ID=" + Id;
        }
    }
}
