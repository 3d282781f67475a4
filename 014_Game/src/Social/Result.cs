namespace EngineOnline.Social.Shared
{
    /// <summary>
    /// The result codes the social server answers with. SocialRequestStatus takes its values from
    /// them; 15 is the client's own UnauthorizedClanAction and is not a server code.
    /// </summary>
    public enum Result
    {
        SUCCESS = 0,
        ObjectNotFound = 1,
        RejectedString = 2,
        AlreadyFriend = 3,
        RequestAlreadySent = 4,
        RequestAlreadyReceived = 5,
        TooManyFriends = 6,
        CantBefriendOneself = 7,
        ClanNameRejected = 8,
        ClanWithSameNameExists = 9,
        ClanIsFull = 10,
        AlreadyInAClan = 11,
        NotInAClan = 12,
        NotInChat = 13,
        DontOwnAClan = 14,
        LeaderboardNotFound = 16,
        Error = 17,
        NoConnections = 18,
    }
}
