using EngineOnline.Social.Shared;

namespace Game.Social
{
    /// <summary>
    /// Defines the result of a social request
    /// </summary>
    public enum SocialRequestStatus
    {
        #region Server have the same values for the first 10 values
        /// <summary>
        /// The success
        /// </summary>
        Success = Result.SUCCESS,
        /// <summary>
        /// The not found
        /// </summary>
        NotFound = Result.ObjectNotFound,
        /// <summary>
        /// The rejected string
        /// </summary>
        RejectedString = Result.RejectedString,
        /// <summary>
        /// The already friend
        /// </summary>
        AlreadyFriend = Result.AlreadyFriend,
        /// <summary>
        /// The request already sent
        /// </summary>
        RequestAlreadySent = Result.RequestAlreadySent,
        /// <summary>
        /// The request already received
        /// </summary>
        RequestAlreadyReceived = Result.RequestAlreadyReceived,
        /// <summary>
        /// Reached the maximum amount of friends a profile can have
        /// </summary>
        TooManyFriends = Result.TooManyFriends,
        /// <summary>
        /// Client tried to send a request to itself
        /// </summary>
        CantBefriendOneself = Result.CantBefriendOneself,
        #endregion

        #region Clan
        /// <summary>
        /// These take their values from the server's Result codes, so they always match whatever
        /// the server sends back.
        /// </summary>
        ClanNameRejected = Result.ClanNameRejected,
        ClanWithSameNameExists = Result.ClanWithSameNameExists,
        ClanIsFull = Result.ClanIsFull,
        AlreadyInAClan = Result.AlreadyInAClan, //This is for player that tried to creat/join clan, but is already in another clan
        NotInAClan = Result.NotInAClan,
        NotInChat = Result.NotInChat,
        DontOwnAClan = Result.DontOwnAClan,
        /// <summary>
        /// Given as a literal 15 rather than a Result member, so it will not follow any change on
        /// the server side.
        /// </summary>
        UnauthorizedClanAction = 15, //This is for player not leader trying to take action for the clan,

        #endregion


        #region Lederboards
        /// <summary>
        /// These also mirror the server's Result codes, which keeps casts from a server reply
        /// valid.
        /// </summary>
        LeaderboardNotFound = Result.LeaderboardNotFound,
        Error = Result.Error,
	    NoConnections = Result.NoConnections        

        #endregion
    }
}
