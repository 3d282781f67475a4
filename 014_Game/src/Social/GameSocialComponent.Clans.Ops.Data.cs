/*
 * Carries out clan data edits that need a rank permission: setting the clan's desired languages
 * and minimum level, and handing leadership to another member. Each edit first checks the local
 * player's rank, then runs a mutation lambda through SaveDataOrRetry that returns Save, Skip or
 * Abandon. The result then goes to _HandleClanDataChange, which reloads the clan and raises
 * refresh events. Abdication is validated twice: once before the save, and again inside the lambda
 * against the clan as freshly found in _clansInfo. A successful abdication in the player's own
 * clan is announced as a chat event. Each operation has a fire-and-forget and an awaitable form.
 */
using System.Threading.Tasks;
using Ixtarex.Util;
using static Game.Utils.Extensions.GameExt;
using static Ixtarex.Util.MoreAsync;
using System.Collections.Generic;
using static Ixtarex.Util.MoreLinq;
using System.Linq;
using System;
using System.Threading;
using Game.Utils;

namespace Game.Social
{
    partial class GameSocialComponent
    {
        public event TokenRequestDonationHandler OnTokenRequestHelpReceived;
        public event TokenRequestClaimHandler OnTokenRequestClaimed;

        /// <summary>
        /// Loads whatever field the result carries into the clan. Refresh events are raised only
        /// when a field is present, while the result is passed to _WarnIfError in every case.
        /// </summary>
        void _HandleClanDataChange(ClanInfo clanInfo, ClanFieldOpResult<ClanData> result)
        {
            clanInfo?.LoadData(result.Field);
            if(result.Field != null)
            {
                OnClanRefreshed?.Invoke(clanInfo);
                OnClansRefreshed?.Invoke();
            }

            _WarnIfError(result);
        }

        async Task<ClanOpResult> _SetClanDesiredLanguages(List<string> languageCodes)
        {
            var playerClan = PlayerClan;
            var playerInfo = PlayerMemberInfo;
            // Only a clan member whose rank allows EditInfo may change languages; anyone else gets
            // UnauthorizedClanAction and nothing is saved.
            if(playerClan == null || playerInfo == null || !playerInfo.Data.Rank.EditInfo)
                return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);

            // A null list clears the languages, since every old code then lands in removedCodes.
            // Example: old [en, fr] and new [fr, de] give added [de] and removed [en].
            languageCodes = languageCodes ?? new List<string>();
            var oldCodes = playerClan.Data.languages;
            var addedCodes = languageCodes.Except(oldCodes);
            var removedCodes = oldCodes.Except(languageCodes);
            var result = await playerClan.SaveDataOrRetry(this, ()=> {
                addedCodes.ForEach(c => playerClan.Data.languages.Add(c));
                // Removals are materialized with ToList before the list is changed, because
                // removedCodes is an unevaluated query over the stored languages.
                removedCodes.ToList().ForEach(c => playerClan.Data.languages.Remove(c));
                playerClan.Data.CleanLanguages();
                return ESaveOrRetryResult.Save;
            });

            // _UpdateClanTask is awaited only after a successful save, and it finishes before the
            // change is handled and events are raised.
            if(result)
                await _UpdateClanTask(World.CancellationToken);

            _HandleClanDataChange(playerClan, result);
            return new ClanOpResult(result.Status);
        }

        async Task<ClanOpResult> _SetClanMinimumLevel(int? level)
        {
            var playerClan = PlayerClan;
            var playerInfo = PlayerMemberInfo;
            if(playerClan == null || playerInfo == null || !playerInfo.Data.Rank.EditInfo)
                return new ClanOpResult(SocialRequestStatus.UnauthorizedClanAction);

            var oldLevel = playerClan.Data.minLevel;
            // A null level is stored as 0.
            level = level != null ? level.Value : 0;
            var result = await playerClan.SaveDataOrRetry(this, ()=>
            {
                // Abandons if minLevel changed since it was read, and skips the save if it already
                // holds the wanted value. Example: read 5 and request 5 gives Skip; read 5 but now
                // stored 7 gives Abandon.
                if(playerClan.Data.minLevel != oldLevel)
                    return ESaveOrRetryResult.Abandon;
                else if(playerClan.Data.minLevel == level.Value)
                    return ESaveOrRetryResult.Skip;

                playerClan.Data.minLevel = level.Value;
                return ESaveOrRetryResult.Save;
            });

            _HandleClanDataChange(playerClan, result);
            return new ClanOpResult(result.Status);
        }

        public void SetClanDesiredLanguages(List<string> languageCodes)
            => _SetClanDesiredLanguages(languageCodes).FireAndForgetTask();

        public Task<ClanOpResult> SetClanDesiredLanguagesAsync(List<string> languageCodes)
            => _SetClanDesiredLanguages(languageCodes);

        public void SetClanMinimumLevel(int? level)
            => _SetClanMinimumLevel(level).FireAndForgetTask();

        public Task<ClanOpResult> SetClanMinimumLevelAsync(int? level)
            => _SetClanMinimumLevel(level);

        /// <summary>
        /// The leader must be found in clanInfo's own member records and hold a leader rank, and a
        /// named new leader must also be a member there. A null new leader passes, which leaves the
        /// choice to the save step.
        /// </summary>
        bool _CanAbdicateFromClan(ClanInfo clanInfo, ClanMemberInfo leaderInfo, ClanMemberInfo newLeaderInfo = null)
        {
            // Find player infos within the clan for additional validation.
            leaderInfo = clanInfo?.FindMember(leaderInfo?.FedId);
            if(leaderInfo == null)
                return false;

            // Player must be a leader in order to do abdications.
            if(!leaderInfo.Data.Rank.IsLeader)
                return false;

            // New leader must be a pre-existing member.
            if(newLeaderInfo != null)
            {
                newLeaderInfo = clanInfo?.FindMember(newLeaderInfo.FedId);
                if(newLeaderInfo == null)
                    return false;
            }

            return true;
        }

        async Task<ClanFieldOpResult<ClanData>> _AbdicateFromClanTask(CancellationToken ct, ClanInfo clanInfo, ClanMemberInfo leaderInfo, ClanMemberInfo newLeaderInfo = null)
        {
            if(!_CanAbdicateFromClan(clanInfo, leaderInfo, newLeaderInfo))
                return ClanFieldOpResult<ClanData>.Failure;

            // The lambda reads the clan again from _clansInfo so its checks apply to the latest
            // data. It abandons if the clan or the leader's entry is gone, and skips if the leader
            // no longer holds the leader rank.
            var result = await clanInfo.SaveDataOrRetry(ct, this, ()=>
            {
                var ci = _clansInfo.FindClan(clanInfo.Id);
                if(ci == null || !ci.Data.members.TryGetValue(leaderInfo.FedId, out var li))
                    return ESaveOrRetryResult.Abandon;
                else if(!li.Rank.IsLeader)
                    return ESaveOrRetryResult.Skip;

                ClanMemberData ni;

                // If we don't have a new leader, try to select one.
                if(newLeaderInfo == null)
                {
                    // With no new leader given, the first id in RankOrder other than the current
                    // leader is chosen. A clan with no other member skips the save.
                    var newMemberId = ci.Data.RankOrder.FirstOrDefault(i => i != leaderInfo.FedId);
                    if(newMemberId == null)
                        return ESaveOrRetryResult.Skip;
                    else if(!ci.Data.members.TryGetValue(newMemberId, out ni))
                        return ESaveOrRetryResult.Abandon;

                    newLeaderInfo = ci.FindMember(newMemberId);
                }
                else
                {
                    if(!ci.Data.members.TryGetValue(newLeaderInfo.FedId, out ni))
                        return ESaveOrRetryResult.Abandon;
                }

                // Within one save, the new leader takes the old leader's rank and the old leader
                // drops to its demoted rank.
                ni.Rank = li.Rank;
                li.Rank = li.Rank.GetDemotedRank();

	            return ESaveOrRetryResult.Save;
            });

            //
            // Chat event.
            //////////////
            if(result && clanInfo.Id == PlayerClan?.Id && newLeaderInfo != null)
            {
                // Sent only after a successful save in the player's own clan, and only when a new
                // leader is known; the lambda sets newLeaderInfo when it picks one.
                PlayerClanChat?.SendEvent(
                    CHAT_EVENT_ABDICATE_ID,
                    leaderInfo.Player.info.DisplayName,
                    newLeaderInfo.Player.info.DisplayName);
            }

            return result;
        }

        async Task<ClanOpResult> _AbdicateFromClan(string clanId, string leaderId, string newLeaderId = null)
        {
            // Try to do a pre-check before remoting.
            var clanInfo = _clansInfo.FindClan(clanId);
            var leaderInfo = clanInfo?.FindMember(leaderId);
            var newLeaderInfo = clanInfo?.FindMember(newLeaderId);
            ClanFieldOpResult<ClanData> result;
            // A failed pre-check builds a failing result around the clan's current data field.
            // _HandleClanDataChange below still reloads that field and raises refresh events when
            // it is non-null.
            if(!_CanAbdicateFromClan(clanInfo, leaderInfo, newLeaderInfo))
                result = new ClanFieldOpResult<ClanData>(false, clanInfo?.DataField);
            else
            {
                result = await _AbdicateFromClanTask(World.CancellationToken, clanInfo, leaderInfo, newLeaderInfo);
            }

            _HandleClanDataChange(clanInfo, result);
            return new ClanOpResult(result.Status);
        }

        public bool CanAbdicateFromClan()
            => _CanAbdicateFromClan(PlayerClan, PlayerMemberInfo, null);

        public bool CanAbdicateFromClan(string newLeaderId)
            => _CanAbdicateFromClan(PlayerClan, PlayerMemberInfo, PlayerClan?.FindMember(newLeaderId));

        public void AbdicateFromClan()
            => _AbdicateFromClan(PlayerClan?.Id, PlayerMemberInfo?.FedId).FireAndForgetTask();

        public void AbdicateFromClan(string newLeaderId)
            => _AbdicateFromClan(PlayerClan?.Id, PlayerMemberInfo?.FedId, newLeaderId).FireAndForgetTask();

        public Task<ClanOpResult> AbdicateFromClanAsync()
            => _AbdicateFromClan(PlayerClan?.Id, PlayerMemberInfo?.FedId);

        public Task<ClanOpResult> AbdicateFromClanAsync(string newLeaderId)
            => _AbdicateFromClan(PlayerClan?.Id, PlayerMemberInfo?.FedId, newLeaderId);

        /// <summary>
        /// Returns false unless both members are found in the clan and the promoter's rank has
        /// PromoteMember. The promoter's rank Level must also be strictly below the Level of the
        /// promotee's promoted rank, and that promoted rank must not be a leader rank.
        /// </summary>
        bool _CanPromoteClanMember(ClanInfo clanInfo, ClanMemberInfo promoterInfo, ClanMemberInfo promoteeInfo)
        {
            // Find player infos within the clan for additional validation.
            promoterInfo = clanInfo?.FindMember(promoterInfo?.FedId);
            promoteeInfo = clanInfo?.FindMember(promoteeInfo?.FedId);
            if(promoterInfo == null || promoteeInfo == null)
                return false;

            // Promoter must be allowed to promote members.
            if(!promoterInfo.Data.Rank.PromoteMember)
                return false;

            // Promoter must have bigger or equal clan level than the promoted member.
            // Note: we are checking the promoter's level against the promotee's level as if the latter was already promoted,
            //       AKA the change in level doesn't yet exist.
            if(!(promoterInfo.Data.Rank.Level < promoteeInfo.Data.Rank.GetPromotedRank().Level))
                return false;

            // Promotee's new rank can't be the level leader.
            if(promoteeInfo.Data.Rank.GetPromotedRank().IsLeader)
                return false;

            return true;
        }
    }
}
