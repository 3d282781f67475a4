/*
 * Gives named, string-backed values for the permission scopes that request builders hand to
 * FedRequestMessage. Each field wraps its literal string, and the implicit conversions let a Scope
 * stand wherever a string is expected, and the reverse. Callers therefore either pass one value or
 * interpolate several into a space-separated list such as "leaderboard social". Any string can
 * become a Scope through the conversion or FromName, and nothing checks it against the named
 * fields.
 */
namespace EngineOnline.OnlinePlatform
{
    /// <summary>
    /// Unlike AlertType, this struct carries no JsonConverter attribute; its string form comes only
    /// from the conversions and ToString below.
    /// </summary>
    public struct Scope
    {
        /// <summary>
        /// Each field is created through the implicit string conversion, so the literal here is
        /// exactly what ToString and the string conversion return.
        /// </summary>
        public static readonly Scope Lobby = "lobby";
        public static readonly Scope LobbyAdmin = "lobby_admin";
        public static readonly Scope LobbyGameAdmin = "lobby_game_admin";
        public static readonly Scope ChatAdmin = "chat_admin";
        public static readonly Scope AccountMerge = "acount_merge";
        public static readonly Scope Chronos = "chronos";
        public static readonly Scope Schedule = "schedule";
        public static readonly Scope Stats = "stats";
        public static readonly Scope StatsAdmin = "stats_admin";
        public static readonly Scope Lottery = "lottery";
        public static readonly Scope LotteryAdmin = "lottery_admin";
        public static readonly Scope LotteryTicket = "lottery_ticket";
        public static readonly Scope Message = "message";
        public static readonly Scope MessageSecured = "message_secured";
        public static readonly Scope MessageBroadcast = "message_broadcast";
        public static readonly Scope MessageRelay = "message_relay";
        public static readonly Scope Clusters = "clusters";
        public static readonly Scope Config = "config";
        public static readonly Scope ConfigEdit = "config_edit";
        public static readonly Scope ConfigStore = "config_store";
        public static readonly Scope ConfigStoreEdit = "config_store_edit";
        public static readonly Scope ConfigStructure = "config_structure";
        public static readonly Scope AssetDelete = "asset_delete";
        public static readonly Scope AssetUpload = "asset_upload";
        public static readonly Scope Authorize = "auth";
        public static readonly Scope AuthorizeAdminReadOnly = "auth_admin_ro";
        public static readonly Scope AuthrizeChangePassword = "auth_change_password";
        public static readonly Scope AuthrizeCredential = "auth_credential";
        public static readonly Scope AuthrizeGameAdmin = "auth_game_admin";
        public static readonly Scope Alert = "alert";
        public static readonly Scope Auction = "auction";
        public static readonly Scope AuctionAdmin = "auction_admin";
        public static readonly Scope Transaction = "transaction";
        public static readonly Scope Feeds = "feeds";
        public static readonly Scope Promos = "promos";
        public static readonly Scope Leaderboard = "leaderboard";
        public static readonly Scope LeaderboardAdmin = "leaderboard_admin";
        public static readonly Scope LeaderboardClear = "leaderboard_clear";
        public static readonly Scope LeaderboardOverride = "leaderboard_override";
        public static readonly Scope LeaderboardRestricted = "leaderboard_restricted";
        public static readonly Scope LeaderboardReadOnly = "leaderboard_ro";
        public static readonly Scope Social = "social";
        public static readonly Scope SocialAdmin = "social_admin";
        public static readonly Scope SocialClan = "social_clan";
        public static readonly Scope SocialConnectionOverride = "social_connection_override";
        public static readonly Scope SocialEvent = "social_event";
        public static readonly Scope SocialGroup = "social_group";
        public static readonly Scope SocialTrophies = "social_trophies";
        public static readonly Scope Chat = "chat";
        public static readonly Scope Gift = "gift";
        public static readonly Scope GiftAll = "gift_all";
        public static readonly Scope Storage = "storage";
        public static readonly Scope StorageAdmin = "storage_admin";
        public static readonly Scope StorageBackup = "storage_backup";
        public static readonly Scope StorageRestricted = "storage_restricted";
        public static readonly Scope StorageReadOnly = "storage_ro";
        public static readonly Scope Voice = "voice";
        public static readonly Scope HOC = "hoc";
        public static readonly Scope RequiredApproval = "required_approval";

        /// <summary>
        /// Holds null for default(Scope), since a default struct skips the private constructor;
        /// ToString and the string conversion then return null.
        /// </summary>
        private readonly string scope;

        private Scope(string scope)
        {
            this.scope = scope;
        }

        /// <summary>
        /// Lets a Scope be passed to parameters typed as string with no explicit cast.
        /// </summary>
        public static implicit operator string(Scope scope)
        {
            return scope.scope;
        }

        /// <summary>
        /// Accepts any string, including null or empty, without validation.
        /// </summary>
        public static implicit operator Scope(string scope)
        {
            return new Scope(scope);
        }

        /// <summary>
        /// Returns the same value the implicit conversion would.
        /// </summary>
        public static Scope FromName(string scope)
        {
            return new Scope(scope);
        }

        /// <summary>
        /// Interpolation such as $"{Scope.Leaderboard} {Scope.Social}" goes through this method,
        /// giving the raw scope text with no quoting.
        /// </summary>
        public override string ToString()
        {
            return this.scope;
        }
    }
}
