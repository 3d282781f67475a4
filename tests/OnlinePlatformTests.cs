/*
 * Runs the online platform client against a local OnlinePlatformServer. Most tests build a server
 * with the client id below, connect a fresh Federation through the server's environment switcher
 * URL and open anonymous sessions on it. They then drive storage, profile sections, clans and
 * logins that fail. What one session stores is read back through a second Federation, so only
 * state kept by the server inside the using block can pass. Failed requests must arrive as
 * OnlineRequestFailedException with the HTTP response attached, and refusals from the environment
 * switcher or a ban must arrive as their own exception types.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Stubs;
using Xunit;

namespace Tests
{
    public class OnlinePlatformTests
    {
        /// <summary>
        /// The server in every test is built with this id. An id the environment switcher was not
        /// built for is refused, as the unknown-client case shows.
        /// </summary>
        private const string ClientId = "1234:56789:1.0.0:android:googleplay";

        /// <summary>
        /// Each call makes a new client with no session of its own, so a second Connect sees only
        /// what the server kept.
        /// </summary>
        private static Federation Connect(OnlinePlatformServer server) => new Federation(ClientId, server.EnvironmentSwitcherUrl);

        /// <summary>
        /// Each login gets its own 30-second cancellation, so a hung request fails the test instead
        /// of stalling it.
        /// </summary>
        private static Task<Session> Login(Federation fed, string user, string password = "secret")
            => fed.OpenSession(new Credential(CredentialType.anonymous, user), password, "device-1", ct: new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        /// <summary>
        /// A profile section named "game" with a single integer field, used to test loading, saving
        /// and tag checks.
        /// </summary>
        private class Section : ProfileSection
        {
            public Section(Profile profile) : base(profile, "game") { }

            public int Coins
            {
                // Reads 0 when the section has no JSON yet (the null-conditional) or when the key
                // is missing (Newtonsoft turns a null token cast to int? into null).
                get => (int?)JsonProfile?["coins"] ?? 0;
                // Has no null check, so the section must be loaded before it is set; setting it is
                // what makes IsModified true.
                set => JsonProfile["coins"] = value;
            }
        }

        [Fact]
        public async Task SessionOpensAndStorageKeepsValues()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var session = await Login(Connect(server), "player-1");
                Assert.True(session.IsOpen);
                // An anonymous login yields a session whose FedId is a fed_id credential, and a
                // later login of the same user must give an equal one.
                Assert.Equal(CredentialType.fed_id, session.FedId.CredentialType);

                var storage = session.GetService<StorageService>();
                await storage.SetProfileField("level", "7", CancellationToken.None);
                // The bytes are stored as base64 text under the "storage" key for the session's
                // own user, and the read-back must decode them to the same three bytes.
                await storage.PutDataAndEncodeToBase64String("save", new byte[] { 1, 2, 3 }, "storage", Credential.Me, CancellationToken.None);

                // A new login of the same account on a fresh client finds what the first one stored.
                var again = await Login(Connect(server), "player-1");
                Assert.Equal(session.FedId, again.FedId);
                var storageAgain = again.GetService<StorageService>();
                Assert.Equal("7", await storageAgain.GetProfileField("level", CancellationToken.None));
                Assert.Equal(new byte[] { 1, 2, 3 }, await storageAgain.GetDataAndDecodeFromBase64String("save", "storage", Credential.Me, CancellationToken.None));
            }
        }

        [Fact]
        public async Task ProfileSectionIsCreatedSavedAndLoaded()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var session = await Login(Connect(server), "player-2");
                // Awaiting this overload with a token returns the section already loaded.
                var section = await session.GetService<StorageService>().GetProfile().GetProfileSection<Section>("game", CancellationToken.None);
                Assert.True(section.IsLoaded);
                section.Coins = 40;
                Assert.True(section.IsModified);
                await section.Save(CancellationToken.None);
                Assert.False(section.IsModified);

                var other = await Login(Connect(server), "player-2");
                var loaded = await other.GetService<StorageService>().GetProfile().GetProfileSection<Section>("game", CancellationToken.None);
                Assert.Equal(40, loaded.Coins);

                // The first copy saves over a value it never saw: the server refuses its stale tag.
                loaded.Coins = 41;
                await loaded.Save(CancellationToken.None);
                section.Coins = 50;
                // The first copy still holds the tag from before the other copy saved 41, so the
                // server answers 412 and the save throws instead of overwriting.
                var stale = await Assert.ThrowsAsync<OnlineRequestFailedException>(() => section.Save(CancellationToken.None));
                Assert.Equal(HttpStatusCode.PreconditionFailed, stale.Response.StatusCode);

                // A save cancelled while its request is in flight ends cancelled, not as if saved.
                var cts = new CancellationTokenSource();
                // RequestStarted fires once the save's request has begun, so the cancellation
                // trips mid-flight rather than before the request is sent.
                other.Federation.RequestStarted += (sender, request) => cts.Cancel();
                loaded.Coins = 42;
                // ThrowsAnyAsync also accepts TaskCanceledException, which derives from
                // OperationCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => loaded.Save(cts.Token));
            }
        }

        [Fact]
        public async Task FailedRequestsSurfaceAsOnlineRequestFailedException()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var fed = Connect(server);
                var session = await Login(fed, "player-3", "right");

                // Reading a field that was never set comes back as a 404. The exception also
                // implements IOnlineRequestException, so callers can catch every request failure
                // through that interface.
                var missing = await Assert.ThrowsAsync<OnlineRequestFailedException>(() => session.GetService<StorageService>().GetProfileField("nothing", CancellationToken.None));
                Assert.Equal(HttpStatusCode.NotFound, missing.Response.StatusCode);
                Assert.IsAssignableFrom<IOnlineRequestException>(missing);

                // The same Federation is used, and a wrong password for a known user gives 401
                // rather than a new account.
                var refused = await Assert.ThrowsAsync<OnlineRequestFailedException>(() => Login(fed, "player-3", "wrong"));
                Assert.Equal(HttpStatusCode.Unauthorized, refused.Response.StatusCode);

                // The environment switcher refusing a client id means that client must be upgraded.
                var unknownClient = new Federation("unknown-client", server.EnvironmentSwitcherUrl);
                await Assert.ThrowsAsync<UpgradeRequiredException>(() => Login(unknownClient, "player-3", "right"));
            }
        }

        [Fact]
        public async Task ExpiredTokenIsRenewed()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var session = await Login(Connect(server), "player-4");
                var storage = session.GetService<StorageService>();
                await storage.SetProfileField("level", "1", CancellationToken.None);

                // The cached token is refused once; the client drops it, authorizes again and retries.
                server.RevokeTokens();
                await storage.SetProfileField("level", "2", CancellationToken.None);
                // Reading back the second value shows the retried write reached the server, not
                // just that no exception escaped.
                Assert.Equal("2", await storage.GetProfileField("level", CancellationToken.None));
            }
        }

        [Fact]
        public async Task BannedUserIsRefusedWithTheBan()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var fed = Connect(server);
                await Login(fed, "player-5");
                // The ban is keyed by the credential's "anonymous:" string form. Its text id
                // points into the asset put next, which maps a text id to languages and then to
                // messages.
                server.Ban("anonymous:player-5", "cheat_ban_texts", "text_3");
                server.PutAsset("cheat_ban_texts", "{\"text_3\":{\"en\":\"You are banned.\"}}");

                var session = new Credential(CredentialType.anonymous, "player-5");
                // OpenSession is called directly with no cancellation token, and the login after
                // the ban is refused with 403. From names the authentication service because the
                // refusal comes at login.
                var banned = await Assert.ThrowsAsync<UserBannedException>(() => fed.OpenSession(session, "secret", "device-1"));
                Assert.Equal(HttpStatusCode.Forbidden, banned.Response.StatusCode);
                Assert.Equal(OnlineService.Authentication.ToString(), banned.BanInfo.From);
                Assert.Equal("text_3", banned.BanInfo.TextId);
                Assert.Equal("You are banned.", banned.BanInfo.GetLocalizedMessage("en"));
            }
        }

        [Fact]
        public async Task ClanUpdateWithoutAScoreKeepsTheScore()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var session = await Login(Connect(server), "player-6");
                var clan = await session.GetService<ClanService>().CreateClan(CancellationToken.None, "Alpha Racers");
                await clan.UpdateClan(CancellationToken.None, score: 120);

                // The score is left out here, and the check after this update requires the earlier
                // 120 to remain instead of being reset.
                await clan.UpdateClan(CancellationToken.None, description: "We race at night");
                Assert.Equal("We race at night", clan.Description);
                Assert.Equal(120, clan.Score);
            }
        }

        [Fact]
        public async Task BatchLoadThatFailsReachesTheCaller()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var session = await Login(Connect(server), "player-7");
                var section = await session.GetService<StorageService>().GetProfile().GetProfileSection<Section>("game", CancellationToken.None);
                section.Coins = 40;
                await section.Save(CancellationToken.None);

                var other = await Login(Connect(server), "player-7");
                // Called without a token, GetProfileSection hands the section back unloaded, and
                // LoadSections then loads the list through one shared request.
                var loaded = new System.Collections.Generic.List<ProfileSection> { other.GetService<StorageService>().GetProfile().GetProfileSection<Section>("game") };
                await ProfileSection.LoadSections(loaded, CancellationToken.None);
                Assert.Equal(40, ((Section)loaded[0]).Coins);

                // With the server gone the shared request fails: the sections stay unloaded and the
                // error reaches the caller, rather than each section being loaded empty.
                var third = await Login(Connect(server), "player-7");
                var failed = new System.Collections.Generic.List<ProfileSection> { third.GetService<StorageService>().GetProfile().GetProfileSection<Section>("game") };
                // Disposing the server inside the using block makes the shared load request fail.
                server.Dispose();
                await Assert.ThrowsAsync<OnlineRequestFailedException>(() => ProfileSection.LoadSections(failed, CancellationToken.None));
                Assert.False(failed[0].IsLoaded);
            }
        }

        /// <summary>
        /// Deserializing the JSON literal null with the federation's serializer settings must give
        /// null, not a ChatUser with empty fields.
        /// </summary>
        [Fact]
        public void AJsonNullReadsAsNoChatUser()
        {
            // A message's sender given as null is no sender, not a new empty user.
            Assert.Null(Newtonsoft.Json.JsonConvert.DeserializeObject<ChatUser>("null", new FederationJsonSerializerSettings()));
        }
    }
}
