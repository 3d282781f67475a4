/*
 * Declares the GameSocialComponent part that holds the component's delegate types, nested
 * interfaces and enums, together with ClanExt, a set of extension methods over Clan, ClanInfo and
 * CustomProperties. The extensions propagate null, so a null receiver yields null or does nothing.
 * A display name is stored under the "displayName" custom property and falls back to the clan's
 * Name. A clan code is the first four characters of the clan Id. Keywords are built from the
 * upper-cased name, '#' plus the code and '@' plus each language code, joined with spaces.
 */
namespace Game.Social
{
using System;
using Game.Online;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.Leaderboard;
using Game.Utils;
using Game.Data;
using Game.Progression;
using Ixtarex.Util;

public partial class GameSocialComponent : EngineOnline.Engine.SocialComponent, Ixtarex.Aspects.IFastAccess
{
    public delegate void ClanHandler(ClanInfo clanInfo);

    public delegate void ConflictAccountDelegate(EngineOnline.Engine.SocialComponent.ConflictEventData conflictEvent);

    public delegate void DefaultHandler();

    //  Holds the resulting state of save or retry prompt shown in error handling for save quick save positive result.
    public enum ESaveOrRetryResult
    {
        Save,       //  Clicked Save or Retry
        Skip,       //  Clicked secondary button, either Save or Skip, whichever is positive
        Abandon     //  Clicked negative, Abandon - mostly used in session active case
    }

    public delegate void ErrorDelegate(string errorLocKey);

    public delegate void FbConnectionResponseDelegate(bool connected);

    public delegate void FriendFoundDelegate(PlayerInfo friend);
    public delegate void FriendsRefreshedDelegate();

    public delegate void GameAPIConnectionResponseDelegate(bool connected);

    public delegate void GoogleAchievementHandler(GoogleAchievementInfo data);

    public interface IChatMessage
    {
        string Text { get; }
    }

    public interface IGoogleAchievement
    {
        GoogleAchievement Data { get; }
        ITask ActiveTask { get; }
    }

    public delegate void LeaderboardsRefreshedDelegate();

    public delegate void LearboardEntryHandler(string leaderboardId, LeaderboardEntry entry);

    public delegate void MSGraphConnectionResponseDelegate(bool connected);

    /// Describes type of notifications coming from the Social atlas backend
    public enum Notification
    {
        //	FRIENDS
        NewFriendRequest,
        FriendRequestCancelled,
        FriendRequestAccepted,
        FriendRequestRejected,
        FriendRequestIgnored,
        FriendRequestSent,
        FriendDeleted,
        //	CLAN
        NewClanInvite = 100,
        ClanInviteCancelled,
        ClanInviteAccepted,
        ClanInviteDeclined,
        NewClanRequest,
        ClanRequestCancelled,
        ClanRequestAccepted,
        ClanRequestDeclined,
        ClanMemberLeft,
        KickedFromClan,
        //  Profile Migration
        MessageToOldProfile,
        // Clan results and friend-search steps the social menus report; errorList stays last.
        GENERIC_SUCCESS, CLAN_JOIN_SUCCESS, CLAN_PROMOTE_SUCCESS, CLAN_DEMOTE_SUCCESS, CLAN_ABDICATE_SUCCESS,
        searchingFriendToInvite,
        errorList
    }

    public delegate void NotificationDelegate(Notification notification);

    /// <summary>
    /// Private, so only the component's own code can declare handlers of this type.
    /// </summary>
    private delegate void ResponseHandler(SocialRequestResponse r);

    public delegate void TaskChangedDelegate(GoogleAchievementInfo taskinfo);

    public delegate void TimeErrorDelegate(string errorLocKey, TimeSpan time);

    public delegate void TokenRequestClaimHandler(Utils.TokenTables.BaseTokenTable collectedTokens);

    public delegate void TokenRequestDonationHandler(ClanMemberInfo requester, ClanTokenRequestData request, ClanMemberInfo donator, int donation);
}

public static class ClanExt
{
    #region Clan Code
    public static string GetClanCode(this Clan self)
    {
        // A non-null clan's Id must be non-null and at least four characters long, otherwise
        // Substring throws.
        return self?.Id.Substring(0, 4);
    }

    public static string GetClanCode(this GameSocialComponent.ClanInfo self)
    {
        // A null Clan reaches the Clan overload as a null receiver and comes back as null.
        return self?.Clan.GetClanCode();
    }
    #endregion // Clan Code

    #region Display Name
    public static string GetDisplayName(this CustomProperties self)
    {
        return self?.Get<string>("displayName", null);
    }

    public static string GetDisplayName(this Clan self)
    {
        // Falls back to Name when the property is missing or CustomProperties is null, because the
        // CustomProperties overload returns null for a null receiver.
        return self?.CustomProperties.GetDisplayName() ?? self?.Name;
    }

    public static string GetDisplayName(this GameSocialComponent.ClanInfo self)
    {
        return self?.Clan.GetDisplayName();
    }

    public static void SetDisplayName(this CustomProperties self, string name)
    {
        self?.AddOrReplace("displayName", name);
    }

    public static void SetDisplayName(this Clan self, string name)
    {
        self?.CustomProperties.SetDisplayName(name);
    }

    public static void SetDisplayName(this GameSocialComponent.ClanInfo self, string name)
    {
        self?.Clan.SetDisplayName(name);
    }
    #endregion // Display Name

    #region Keywords
    static System.Collections.Generic.IEnumerable<string> _GetKeywords(string name, string id, System.Collections.Generic.IEnumerable<string> langCodes)
    {

        if (name != null)
            yield return name.ToUpperInvariant();

        if (id != null)
            yield return '#' + id;

        if (langCodes != null)
        {
            foreach (var langCode in langCodes)
                yield return '@' + langCode;
        }
    }

    /// <summary>
    /// A null clanInfo makes every part null, so its keyword string is empty.
    /// </summary>
    static System.Collections.Generic.IEnumerable<string> _GetKeywords(
        GameSocialComponent.ClanInfo clanInfo) =>
        _GetKeywords(
            clanInfo.GetDisplayName(),
            clanInfo.GetClanCode(),
            clanInfo?.Data.languages);

    public static string GetKeywords(this GameSocialComponent.ClanInfo self)
    {
        return string.Join(" ", _GetKeywords(self));
    }

    /// <summary>
    /// Builds the same format from raw parts without needing a ClanInfo.
    /// </summary>
    public static string GetKeywords(string name = null, string id = null,
        System.Collections.Generic.IEnumerable<string> langCodes = null)
    {
        return string.Join(" ", _GetKeywords(name, id, langCodes));
    }
    #endregion // Keywords
}
}
