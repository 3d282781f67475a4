using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using atlas;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
    /// <summary>
    /// The player's social networks (Facebook, Game Center, Google Play Games, Microsoft, Apple):
    /// logs in to one through the native social layer, ties its credential to the player's account
    /// and asks the game how to settle a credential that already belongs to another account.
    /// </summary>
    [Component("Online Platform/Social/Social", false)]
    public class SocialComponent : SocialBaseComponent
    {
        #region types

        public enum ConflictType
        {
            /// <summary>
            /// The account already holds another credential of the network being logged in.
            /// </summary>
            SocialNetworksConflict,
            /// <summary>
            /// The network's credential belongs to another account.
            /// </summary>
            FederationIdConflict,
            DynamicMergeAccount,
        }

        public enum ConflictResolution
        {
            /// <summary>
            /// Keep this account and move the network's credential to it.
            /// </summary>
            UsePlayerData,
            /// <summary>
            /// Move this device to the network's account.
            /// </summary>
            UseRemoteData,
            MergeToSns,
            SwitchToSns,
            MergeToGuest,
            /// <summary>
            /// Leave both accounts as they are and log out of the network.
            /// </summary>
            CancelLogin,
            Cancel,
        }

        public class Friend
        {
            public string Name { get; }
            public Credential Credential { get; }

            public Friend(string name, Credential credential)
            {
                Name = name;
                Credential = credential;
            }
        }

        /// <summary>
        /// What is known of the player on one network once logged in to it.
        /// </summary>
        public class UserInfo
        {
            public SnsBridge Sns { get; }
            public Credential Credential { get; }
            public string Name { get; }
            public List<Friend> Friends { get; }

            public UserInfo(SnsBridge sns, Credential credential, string name, List<Friend> friends)
            {
                Sns = sns;
                Credential = credential;
                Name = name;
                Friends = friends;
            }
        }

        public class LoginEventData : EventArgs
        {
            public SnsBridge Sns { get; }
            public SnsResult Result { get; }
            /// <summary>
            /// The player's credential on the network; not valid while connecting or after a failure.
            /// </summary>
            public Credential Credential { get; }
            public bool AutoLogin { get; }

            public LoginEventData(SnsBridge sns, SnsResult result, Credential credential, bool autoLogin)
            {
                Sns = sns;
                Result = result;
                Credential = credential;
                AutoLogin = autoLogin;
            }
        }

        /// <summary>
        /// One side of a conflict: the account, the credential kind at stake and its saved game.
        /// </summary>
        public class AccountConflictInfo
        {
            public Credential FedId { get; }
            public CredentialType CredType { get; }
            public SnsBridge Sns { get; }
            public Snapshot Snapshot { get; }

            public AccountConflictInfo(Credential fedId, CredentialType credType, SnsBridge sns, Snapshot snapshot)
            {
                FedId = fedId;
                CredType = credType;
                Sns = sns;
                Snapshot = snapshot;
            }
        }

        public class ConflictInfos
        {
            public ConflictType Type { get; }
            public AccountConflictInfo CurrentAccount { get; }
            public AccountConflictInfo ConflictingAccount { get; }

            public ConflictInfos(ConflictType type, AccountConflictInfo currentAccount, AccountConflictInfo conflictingAccount)
            {
                Type = type;
                CurrentAccount = currentAccount;
                ConflictingAccount = conflictingAccount;
            }
        }

        /// <summary>
        /// Raised with ConflictEvent; the login waits until a listener sets the resolution.
        /// </summary>
        public class ConflictEventData : EventArgs
        {
            public ConflictInfos Infos { get; }
            public TaskCompletionSource<ConflictResolution> CompletionSource { get; } = new TaskCompletionSource<ConflictResolution>(TaskCreationOptions.RunContinuationsAsynchronously);

            public ConflictEventData(ConflictInfos infos)
            {
                Infos = infos;
            }
        }

        #endregion

        #region events

        public event EventHandler<LoginEventData> LoginEvent;
        public event EventHandler<LoginEventData> LogoutEvent;
        public event EventHandler<ConflictEventData> ConflictEvent;
        public event EventHandler<ConflictResolution> ConflicResolved;

        /// <summary>
        /// This device now opens another account: the game must restart to load it.
        /// </summary>
        public event EventHandler ProfileChanged;

        /// <summary>
        /// Carries the fed id of the account this device leaves.
        /// </summary>
        public event EventHandler<string> ReLoadOldProfile;

        #endregion

        private readonly Dictionary<SnsBridge, UserInfo> userInfos = new Dictionary<SnsBridge, UserInfo>();

        /// <summary>
        /// Whether Google Play Games (GameAPI) is logged in again by itself at start.
        /// </summary>
        public bool IsAutoLoginGoogle { get; set; }

        #region component

        protected override async Task InitAsync(CancellationToken ct)
        {
            await base.InitAsync(ct);
            await InitSocialAutoLogin(ct);
        }

        protected override void OnDestroy()
        {
            EngineOnlineDll.OnSNSAutoLogin -= EngineOnlineDll_OnSNSAutoLogin;
            base.OnDestroy();
        }

        /// <summary>
        /// Takes in the networks the native layer logged in by itself, now and later (Google Play
        /// Games only when IsAutoLoginGoogle, which also asks the native layer to log it in).
        /// </summary>
        protected virtual async Task InitSocialAutoLogin(CancellationToken ct)
        {
            EngineOnlineDll.OnSNSAutoLogin -= EngineOnlineDll_OnSNSAutoLogin;
            EngineOnlineDll.OnSNSAutoLogin += EngineOnlineDll_OnSNSAutoLogin;
            if (IsAutoLoginGoogle && !IsLoggedIn(SnsBridge.GameAPI) && SocialLib_private.GetInstance().NeedsAutoLogin(SnsBridge.GameAPI))
            {
                // The outcome comes back through the native auto login callback.
                MoreAsync.FireAndForgetTask(SocialLib_private.GetInstance().TriggerAutoLogin(SnsBridge.GameAPI, ct));
            }
            foreach (SnsBridge sns in Enum.GetValues(typeof(SnsBridge)))
            {
                if (sns != SnsBridge.Undefined && IsAutoLogin(sns) && IsLoggedIn(sns) && GetUserInfos(sns) == null)
                {
                    await DoLogin(sns, true, ct);
                    ct.ThrowIfCancellationRequested();
                }
            }
        }

        private bool IsAutoLogin(SnsBridge sns)
        {
            return sns != SnsBridge.GameAPI || IsAutoLoginGoogle;
        }

        private void EngineOnlineDll_OnSNSAutoLogin(object sender, SNS sns)
        {
            if (IsAutoLogin(sns.ToBridge()))
            {
                MoreAsync.FireAndForgetTask(DoLogin(sns.ToBridge(), true, CancellationToken));
            }
        }

        #endregion

        #region sns

        public bool IsLoggedIn(SnsBridge sns)
        {
            return GLSocialManager.GLSocialIsLoggedIn(sns.ToAtlas());
        }

        /// <summary>
        /// Null until the player has logged in to the network through this component.
        /// </summary>
        public UserInfo GetUserInfos(SnsBridge sns)
        {
            userInfos.TryGetValue(sns, out UserInfo info);
            return info;
        }

        /// <summary>
        /// Ties the credential of a network the player is already logged in to to the account, as
        /// an auto login does.
        /// </summary>
        public void EnsureLinkCredential(SnsBridge sns)
        {
            MoreAsync.FireAndForgetTask(DoLogin(sns, true, CancellationToken));
        }

        public Task<SnsResult> Login(SnsBridge sns, CancellationToken ct)
        {
            return DoLogin(sns, false, ct);
        }

        /// <summary>
        /// Logs out of the network; with unlinkCredential the network's credential is also taken
        /// off the account. A logout already in flight gives Ignored.
        /// </summary>
        public async Task<SnsResult> Logout(SnsBridge sns, CancellationToken ct, bool unlinkCredential)
        {
            var tcs = new TaskCompletionSource<SnsResult>();
            var callback = CallbackManager.GetInstance().SocialLogoutCallback(ct, tcs);
            if (callback == null)
                return SnsResult.Ignored;
            GLSocialManager.GLSocialLogout(sns.ToAtlas(), callback);
            SnsResult result;
            using (ct.Register(() => tcs.TrySetResult(SnsResult.Cancelled)))
            {
                result = await tcs.Task;
            }

            var info = GetUserInfos(sns);
            if (result == SnsResult.Ok)
            {
                userInfos.Remove(sns);
                if (unlinkCredential && info != null && Session != null)
                {
                    await Session.UnLinkCredential(info.Credential, ct);
                }
            }
            LogoutEvent?.Invoke(this, new LoginEventData(sns, result, info?.Credential ?? default(Credential), false));
            return result;
        }

        public async Task<SnsResult> PostAchievement(SnsBridge sns, CancellationToken ct, string achievementId)
        {
            var tcs = new TaskCompletionSource<SnsResult>();
            var callback = CallbackManager.GetInstance().SocialPostAchievementCallback(ct, tcs);
            if (callback == null)
                return SnsResult.Ignored;
            GLSocialManager.GLSocialPostAchievement(sns.ToAtlas(), achievementId, callback);
            using (ct.Register(() => tcs.TrySetResult(SnsResult.Cancelled)))
            {
                return await tcs.Task;
            }
        }

        /// <summary>
        /// Shows the network's achievements screen.
        /// </summary>
        public async Task<SnsResult> GetAchievements(SnsBridge sns, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<SnsResult>();
            var callback = CallbackManager.GetInstance().SocialShowAchievementCallback(ct, tcs);
            if (callback == null)
                return SnsResult.Ignored;
            GLSocialManager.GLSocialShowAllAchievements(sns.ToAtlas(), callback);
            using (ct.Register(() => tcs.TrySetResult(SnsResult.Cancelled)))
            {
                return await tcs.Task;
            }
        }

        /// <summary>
        /// Raises LoginEvent with Connecting, logs in through the native dialog (an auto login is
        /// already logged in), ties the network's credential to the account and raises LoginEvent
        /// with the outcome. A login already in flight gives Ignored.
        /// </summary>
        private async Task<SnsResult> DoLogin(SnsBridge sns, bool autoLogin, CancellationToken ct)
        {
            LoginEvent?.Invoke(this, new LoginEventData(sns, SnsResult.Connecting, default(Credential), autoLogin));

            SnsResult result;
            Credential credential = default(Credential);
            try
            {
                result = autoLogin ? SnsResult.Ok : await NativeLogin(sns, ct);
                if (result == SnsResult.Ok)
                {
                    credential = new Credential(sns.ToCredentialType(), await GetUserId(sns, ct));
                    var accessToken = await SocialLib_private.GetInstance().GetAccessToken(sns, ct);
                    result = await LinkCredential(sns, credential, accessToken, ct);
                    if (result == SnsResult.Ok)
                    {
                        var name = await SocialLib_private.GetInstance().GetName(sns, ct);
                        var friends = await SocialLib_private.GetInstance().GetFriends(sns, FriendType.All, ct);
                        userInfos[sns] = new UserInfo(sns, credential, name, friends.Data?.ToList() ?? new List<Friend>());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                result = SnsResult.Cancelled;
            }
            catch (Exception)
            {
                result = SnsResult.Failed;
            }

            LoginEvent?.Invoke(this, new LoginEventData(sns, result, result == SnsResult.Ok ? credential : default(Credential), autoLogin));
            return result;
        }

        private async Task<SnsResult> NativeLogin(SnsBridge sns, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<SnsResult>();
            var callback = CallbackManager.GetInstance().SocialLoginCallback(ct, tcs);
            if (callback == null)
                return SnsResult.Ignored;
            GLSocialManager.GLSocialLogin(sns.ToAtlas(), callback);
            using (ct.Register(() => tcs.TrySetResult(SnsResult.Cancelled)))
            {
                return await tcs.Task;
            }
        }

        private async Task<string> GetUserId(SnsBridge sns, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<string>();
            var callback = CallbackManager.GetInstance().GetUserIdCallback(ct, tcs);
            if (callback == null)
                throw new InvalidOperationException("Cannot get the user id while a previous request is pending");
            GLSocialManager.GLSocialGetUserId(sns.ToAtlas(), callback);
            using (ct.Register(() => tcs.TrySetCanceled(ct)))
            {
                return await tcs.Task;
            }
        }

        #endregion

        #region accounts

        /// <summary>
        /// The account that holds the credential, read from the servers; null when no account
        /// holds it.
        /// </summary>
        protected virtual async Task<AccountInfo> GetUserAccountInfo(Credential credential, CancellationToken ct, CancellationTokenSource cts)
        {
            try
            {
                return await Session.GetAccountInfo(credential, ct, true);
            }
            catch (OnlineRequestFailedException e) when (e.Response?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// A credential held by no account is linked to this one. A credential of another account,
        /// or a second credential of the same network on this account, is a conflict that the game
        /// settles through ConflictEvent.
        /// </summary>
        private async Task<SnsResult> LinkCredential(SnsBridge sns, Credential credential, string accessToken, CancellationToken ct)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                var owner = await GetUserAccountInfo(credential, cts.Token, cts);
                var current = await GetUserAccountInfo(FedId, cts.Token, cts);
                cts.Token.ThrowIfCancellationRequested();

                bool otherAccount = owner != null && owner.FedId.IsValid && (string)owner.FedId != (string)FedId;
                bool otherCredential = current?.Credentials?.Any(x => x.CredentialType == credential.CredentialType && (string)x != (string)credential) ?? false;
                if (!otherAccount && !otherCredential)
                {
                    if (owner == null || !owner.FedId.IsValid)
                    {
                        await Session.LinkCredential(credential, accessToken, LinkAction.error, cts.Token);
                    }
                    return SnsResult.Ok;
                }

                var infos = new ConflictInfos(otherCredential ? ConflictType.SocialNetworksConflict : ConflictType.FederationIdConflict,
                    new AccountConflictInfo(FedId, credential.CredentialType, sns, await GetSnapshot(FedId, cts.Token)),
                    new AccountConflictInfo(otherAccount ? owner.FedId : FedId, credential.CredentialType, sns, otherAccount ? await GetSnapshot(owner.FedId, cts.Token) : null));
                var conflict = new ConflictEventData(infos);
                ConflictEvent?.Invoke(this, conflict);
                ConflictResolution resolution = await conflict.CompletionSource.Task.WithCancellation(cts.Token);

                SnsResult result = await ResolveConflict(resolution, credential, accessToken, otherAccount, cts.Token);
                if (result != SnsResult.Ok)
                {
                    await Logout(sns, cts.Token, false);
                }
                ConflicResolved?.Invoke(this, resolution);
                return result;
            }
        }

        /// <summary>
        /// Keeping this account moves the network's credential to it. Going to the network's
        /// account moves this device's credential there, tells the account left behind and asks
        /// for a restart. Cancelling changes nothing.
        /// </summary>
        private async Task<SnsResult> ResolveConflict(ConflictResolution resolution, Credential credential, string accessToken, bool otherAccount, CancellationToken ct)
        {
            switch (resolution)
            {
                case ConflictResolution.UsePlayerData:
                case ConflictResolution.MergeToGuest:
                    await Session.LinkCredential(credential, accessToken, LinkAction.relink, ct);
                    return SnsResult.Ok;
                case ConflictResolution.UseRemoteData:
                case ConflictResolution.SwitchToSns:
                case ConflictResolution.MergeToSns:
                    if (!otherAccount)
                    {
                        await Session.LinkCredential(credential, accessToken, LinkAction.relink, ct);
                        return SnsResult.Ok;
                    }
                    var authentication = World.GetAuthentication();
                    var snsSession = await World.GetOnlinePlatform().Federation.OpenSession(credential, accessToken, await authentication.DeviceId, null, null, ct);
                    await snsSession.LinkCredential(authentication.AnonymousCredential, authentication.Password, LinkAction.relink, ct);
                    ReLoadOldProfile?.Invoke(this, FedId);
                    ProfileChanged?.Invoke(this, EventArgs.Empty);
                    return SnsResult.Ok;
                default:
                    return SnsResult.Cancelled;
            }
        }

        /// <summary>
        /// The saved game summary of an account (its "snapshot" profile field); null when it has
        /// none.
        /// </summary>
        private async Task<Snapshot> GetSnapshot(Credential fedId, CancellationToken ct)
        {
            var selector = GameApplication.Instance.GetSystem<GameDefinitionSystem>()?.GameProfileSelector ?? "game";
            var profiles = await Session.GetService<StorageService>().GetBatchProfiles(fedId, selector + ".snapshot", ct);
            var snapshot = Json.LoadArray(profiles)?.FirstOrDefault()?[selector]?["snapshot"] as JObject;
            return snapshot != null ? new Snapshot(snapshot) : null;
        }

        #endregion
    }
}
