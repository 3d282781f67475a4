/*
 * Writes a typed value into a named field of the player's own clan. Each public setter wraps a
 * bare value in a ClanField if needed and passes the player clan's id to _SetClanField.
 * _SetClanField looks the clan up in _clansInfo, checks the player's membership and the field
 * name, and only then sends the write.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Data.Social;
using Game.Utils;
using Ixtarex.Util;
using Newtonsoft.Json;
using Portal.Common;
using RpcStatusCode = Ixtarex.Rpc.Core.StatusCode;
using System.Net.Http.Headers;

namespace Game.Social
{
    public partial class GameSocialComponent
    {
        private async Task<ClanFieldOpResult<T>> _SetClanField<T>(string clanId, string fieldName, ClanField<T> field) where T : class, new()
        {
            // A null clan id, an unknown id, or an entry without a loaded Clan all fail here,
            // before any request is sent.
            var clanInfo = _clansInfo.FindClan(clanId);
            if (clanInfo?.Clan == null)
                return ClanFieldOpResult<T>.Failure;

            // Only owners and members may write, and every other membership state returns
            // NotInAClan rather than the generic failure, so callers can tell the two cases apart.
            if (clanInfo.PlayerMembership != EMembershipState.Owner && clanInfo.PlayerMembership != EMembershipState.Member)
                return new ClanFieldOpResult<T>(SocialRequestStatus.NotInAClan);

            if (string.IsNullOrWhiteSpace(fieldName))
                return ClanFieldOpResult<T>.Failure;

            var status = await _SetClanFieldTask(World.CancellationToken, clanInfo.Clan, fieldName, field);
            // On success the result carries the same field object the caller passed in, not a
            // value read back from the server.
            return status == SocialRequestStatus.Success ? new ClanFieldOpResult<T>(true, field) : ClanFieldOpResult<T>.Failure;
        }

        /// <summary>
        /// The field comes out through a null-conditional, so a null result from _GetClanField
        /// yields a null field rather than an exception.
        /// </summary>
        public async Task<ClanField<T>> GetClanFieldAsync<T>(string fieldName) where T : class, new() => (await _GetClanField<T>(PlayerClan?.Id, fieldName))?.Field;
        /// <summary>
        /// The task is started and its result discarded, so this overload gives the caller no
        /// success or failure.
        /// </summary>
        public void SetClanField<T>(string fieldName, ClanField<T> field) where T : class, new() => _SetClanField(PlayerClan?.Id, fieldName, field).FireAndForgetTask();
        public Task<ClanFieldOpResult<T>> SetClanFieldAsync<T>(string fieldName, ClanField<T> field) where T : class, new() => _SetClanField(PlayerClan?.Id, fieldName, field);
        public void SetClanField<T>(string fieldName, T fieldValue) where T : class, new() => SetClanField(fieldName, new ClanField<T>(fieldValue));
        public Task<ClanFieldOpResult<T>> SetClanFieldAsync<T>(string fieldName, T fieldValue) where T : class, new() => SetClanFieldAsync(fieldName, new ClanField<T>(fieldValue));
    }
}
