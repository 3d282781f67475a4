using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests that create the application. Creating it changes state the whole process shares (the
    /// log's loggers and stack traces, the template types), so these run alone, after the others.
    /// </summary>
    [CollectionDefinition("GameApplication", DisableParallelization = true)]
    public class GameApplicationCollection
    {
    }

    /// <summary>
    /// The online layer of the engine (008 EngineOnline.Engine): login through the authentication
    /// component, purchases through the store component, and the rules they rest on. The servers
    /// are the OnlinePlatformServer stand-in, found through the launch argument the code reads
    /// (EnvironmentSwitcherUrl); the store stand-in answers every purchase unpaid.
    /// </summary>
    [Collection("GameApplication")]
    public class EngineOnlineTests
    {
        private static CancellationToken Timeout => new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;

        /// <summary>
        /// Runs the test on this thread as the main loop runs the game: the application the test creates
        /// takes the thread, and its context, where the engine sends its work, is pumped while the test waits.
        /// </summary>
        private static void OnGameThread(Func<Task> test)
        {
            Task run = test();
            GameSynchronizationContext.Join(run);
            run.GetAwaiter().GetResult();
        }

        /// <summary>
        /// An application whose launch arguments point the online layer at the server stand-in, and
        /// a world holding the components the login needs.
        /// </summary>
        private static World StartWorld(OnlinePlatformServer server, string user)
        {
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments
            {
                EnvironmentSwitcherUrl = server.EnvironmentSwitcherUrl,
                Credential = new Credential(CredentialType.anonymous, user).ToString(),
                Password = "secret",
                DeviceId = "device-1",
            });
            var world = new World(headless: true);
            world.WorldComponents.AddComponent<OnlinePlatformComponent>();
            world.WorldComponents.AddComponent<AuthenticationComponent>();
            return world;
        }

        [Fact]
        public void ClientConnectsAndLogsInAnonymously() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer(GameApplication.Instance?.ClientId ?? "1234:56789:1.0.0:android:googleplay"))
            {
                var world = StartWorld(server, "player-login");
                // The connection: the platform reads its configuration from the servers and takes
                // their datacenter.
                var platform = world.GetOnlinePlatform();
                Assert.Same(platform.Federation, await platform.InitializeAsync(Timeout));
                Assert.Equal(server.Datacenter, platform.Datacenter);

                var auth = world.GetAuthentication();
                Session opened = null;
                auth.OpenSessionSucceded += (sender, session) => opened = session;

                ResultWithException result = await auth.OpenAnonymousSession(Timeout);

                Assert.True(result);
                Assert.True(auth.Session.IsOpen);
                Assert.Same(auth.Session, opened);
                Assert.Equal(CredentialType.fed_id, auth.FedId.CredentialType);
                // A second call while the session is open answers at once with the same session.
                Assert.True(await auth.OpenAnonymousSession(Timeout));
                Assert.Same(opened, auth.Session);
            }
        });

        [Fact]
        public void BannedUserIsRefusedAndTheBanIsRaised() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer(GameApplication.Instance?.ClientId ?? "1234:56789:1.0.0:android:googleplay"))
            {
                var world = StartWorld(server, "player-banned");
                var auth = world.GetAuthentication();
                Assert.True(await auth.OpenAnonymousSession(Timeout));
                auth.Disconnect();
                server.Ban(auth.AnonymousCredential.ToString(), "bans", "cheating");

                BannedFrom banned = null;
                Exception failed = null;
                world.AddHandler<BannedFrom>(ClientLink.UserBanned, (sender, e) => banned = e);
                auth.OpenSessionFailed += (sender, e) => failed = e;

                ResultWithException result = await auth.OpenAnonymousSession(Timeout);

                Assert.False(result);
                Assert.IsType<UserBannedException>(result.Exception);
                Assert.True(auth.IsFullyBanned);
                Assert.NotNull(banned);
                Assert.Null(failed);
            }
        });

        [Fact]
        public void LoginWhoseDeviceIdDoesNotComeInTimeFailsAsATimeout() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer(GameApplication.Instance?.ClientId ?? "1234:56789:1.0.0:android:googleplay"))
            {
                // No device id among the launch arguments, and Gaia, which gives one, not running.
                GameApplication.Destroy();
                GameApplication.Create(new GameApplication.Arguments
                {
                    EnvironmentSwitcherUrl = server.EnvironmentSwitcherUrl,
                    Credential = new Credential(CredentialType.anonymous, "player-no-device").ToString(),
                    Password = "secret",
                });
                EngineOnlineDll.GaiaIsInitialized = false;
                var auth = GameApplication.Instance.World.GetAuthentication();
                auth.DeviceIdTimeOut = 100;
                Exception failed = null;
                auth.OpenSessionFailed += (sender, e) => failed = e;

                ResultWithException result = await auth.OpenAnonymousSession(Timeout);

                Assert.False(result);
                Assert.IsType<OnlineRequestTimeout>(result.Exception);
                Assert.Same(result.Exception, failed);
            }
        });

        /// <summary>
        /// Ticks the client as the world's frames do (its links' sockets are read and written
        /// there) until the task ends.
        /// </summary>
        private static async Task<T> Frames<T>(ClientComponent client, Task<T> task)
        {
            await Frames(client, (Task)task);
            return await task;
        }

        private static async Task Frames(ClientComponent client, Task task)
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!task.IsCompleted && DateTime.UtcNow < end)
            {
                client.OnUpdate();
                await Task.Delay(5);
            }
            await task;
        }

        /// <summary>
        /// A client with an open session and the components the handshake reads.
        /// </summary>
        private static async Task<ClientComponent> StartClient(OnlinePlatformServer server, string user)
        {
            var world = StartWorld(server, user);
            Assert.True(await world.GetAuthentication().OpenAnonymousSession(Timeout));
            // The localization formatter, with its supported languages, comes from the game data's WorldComponents.tx.
            world.WorldComponents.AddComponent<LocalizationComponent>();
            return world.WorldComponents.AddComponent<ClientComponent>();
        }

        [Fact]
        public void ClientLinkConnectsExchangesDataAndSeesTheServerLeave() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer(GameApplication.Instance?.ClientId ?? "1234:56789:1.0.0:android:googleplay"))
            using (var game = new GameServer("game-server-1"))
            {
                var client = await StartClient(server, "player-link");
                var link = new ClientLink(client, "remote");
                link.Settings.ClientMode = ClientComponent.ClientMode.Remote;
                link.Settings.ServerIp = game.Host;
                link.Settings.ServerPort = game.Port;
                var received = new TaskCompletionSource<byte[]>();
                var disconnected = new TaskCompletionSource<bool>();
                client.DataReceived += (sender, e) => received.TrySetResult(e.Data.ToArray());
                client.Disconnected += (sender, e) => disconnected.TrySetResult(true);
                // Asked for before the link exists, the current link is given once it is ready.
                var current = client.GetCurrentClientLinkAsync(Timeout);
                Assert.False(current.IsCompleted);

                await Frames(client, client.Connect(link, Timeout));

                Assert.Same(link, await current);
                Assert.True(client.IsConnected);
                Assert.Equal("game-server-1", link.Connection.ServerClientId);
                Assert.Equal(client.Authentication.Session.Credential.ToString(), game.Logins.Single());
                var message = Encoding.UTF8.GetBytes("lap 3: 01:02.345");
                Assert.Equal(message.Length, client.Send(new ArraySegment<byte>(message), TransportProtocol.Reliable));
                Assert.Equal(message, await Frames(client, received.Task));

                game.DisconnectClients();
                await Frames(client, disconnected.Task);
                Assert.False(client.IsConnected);
                Assert.Null(link.Connection);
                // Nothing is sent without a connection.
                Assert.Equal(-1, client.Send(new ArraySegment<byte>(message), TransportProtocol.Reliable));
            }
        });

        [Fact]
        public void ClientLinkThatCannotConnectFailsThroughTheClient() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer(GameApplication.Instance?.ClientId ?? "1234:56789:1.0.0:android:googleplay"))
            {
                var client = await StartClient(server, "player-nolink");
                Exception failed = null;
                bool ready = false;
                client.ConnectionFailed += (sender, e) => failed = e;
                client.LinkReady += (sender, e) => ready = true;

                // No server listens on the configured port.
                int port;
                using (var game = new GameServer())
                    port = game.Port;
                var link = new ClientLink(client, "nowhere");
                link.Settings.ClientMode = ClientComponent.ClientMode.Remote;
                link.Settings.ServerIp = "127.0.0.1";
                link.Settings.ServerPort = port;
                var error = await Assert.ThrowsAnyAsync<Exception>(() => Frames(client, client.Connect(link, Timeout)));
                Assert.Same(error, failed);
                Assert.False(ready);
                Assert.False(client.IsConnected);
                Assert.Null(link.Connection);

                // A mode with no server to reach fails before any socket is opened.
                var offline = new ClientLink(client, "offline");
                offline.Settings.ClientMode = ClientComponent.ClientMode.Offline;
                await Assert.ThrowsAsync<InvalidOperationException>(() => client.Connect(offline, Timeout));
            }
        });

        [Fact]
        public void StoreCodesMapToPurchaseResults()
        {
            Assert.Equal(IapStoreComponent.PurchaseResult.Ok, IapStoreComponent.IntToPurchaseResult(0));
            foreach (int code in new[] { -6003, 2, -1005 })
                Assert.Equal(IapStoreComponent.PurchaseResult.Canceled, IapStoreComponent.IntToPurchaseResult(code));
            foreach (int code in new[] { -43, -44, -45 })
                Assert.Equal(IapStoreComponent.PurchaseResult.LimitReached, IapStoreComponent.IntToPurchaseResult(code));
            Assert.Equal(IapStoreComponent.PurchaseResult.CrmMismatch, IapStoreComponent.IntToPurchaseResult(-65));
            foreach (int code in new[] { -1200, -301 })
                Assert.Equal(IapStoreComponent.PurchaseResult.StoreError, IapStoreComponent.IntToPurchaseResult(code));
            // Other codes from 0 to 7 land on the member with that value.
            Assert.Equal(IapStoreComponent.PurchaseResult.Unavailable, IapStoreComponent.IntToPurchaseResult(1));
        }

        [Fact]
        public void AStoreItemKeepsEachOfItsCategories()
        {
            // The store's formatter joins an item's categories with ';'.
            var store = new IapStoreComponent.StoreData(null, JObject.Parse(
                "{ \"store\": [ { \"id\": \"gem_chest\", \"bundle\": [], \"category\": \"#Bundle;OrderId_3\" } ] }"));
            var item = store.Items.Single();
            Assert.Equal(new[] { "#Bundle", "OrderId_3" }, item.Categories);
            Assert.Equal(3, item.OrderId);
        }

        [Fact]
        public void ClientLinkStopRestoresTheSavedSettings()
        {
            var link = new ClientLink();
            link.Settings.RoomInfo["track"] = "harbour";
            link.Settings.TeamLobbyPort = 4000;
            link.SaveSettings();
            link.Settings.RoomInfo["track"] = "desert";
            link.Settings.TeamLobbyPort = 5000;
            link.Stop();
            Assert.Equal("harbour", link.Settings.RoomInfo["track"]);
            Assert.Equal(4000, link.Settings.TeamLobbyPort);
        }

        [Fact]
        public void LeaderboardRequestsHoldOneSlotEach()
        {
            var callbacks = CallbackManager.GetInstance();
            var post = new TaskCompletionSource<bool>();
            var postCallback = callbacks.PostLeaderboardCallback(CancellationToken.None, post);
            Assert.NotNull(postCallback);
            // A second post while the first is pending is refused.
            Assert.Null(callbacks.PostLeaderboardCallback(CancellationToken.None, new TaskCompletionSource<bool>()));

            // A pending post does not block a read, but a pending read blocks a second read.
            var read = new TaskCompletionSource<EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData>();
            var readCallback = callbacks.LeaderboardDataCallback(CancellationToken.None, read);
            Assert.NotNull(readCallback);
            Assert.Null(callbacks.LeaderboardDataCallback(CancellationToken.None, new TaskCompletionSource<EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData>()));

            // The native answers complete the waiting requests and free both slots.
            postCallback(0, "");
            readCallback(0, new JArray(new JObject { ["data"] = new JArray() }).ToString());
            Assert.True(post.Task.Result);
            Assert.NotNull(read.Task.Result);
            var nextPost = callbacks.PostLeaderboardCallback(CancellationToken.None, new TaskCompletionSource<bool>());
            var nextRead = callbacks.LeaderboardDataCallback(CancellationToken.None, new TaskCompletionSource<EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData>());
            Assert.NotNull(nextPost);
            Assert.NotNull(nextRead);
            nextPost(0, "");
            nextRead(0, new JArray(new JObject { ["data"] = new JArray() }).ToString());

            // A post cancelled before its native answer ends cancelled, and the answer throws nothing back.
            var cancelled = new TaskCompletionSource<bool>();
            callbacks.PostLeaderboardCallback(new CancellationToken(true), cancelled)(0, "");
            Assert.True(cancelled.Task.IsCanceled);

            // A failed fetch faults the read and a failed post gives false; an empty array reads as an empty leaderboard.
            var failedRead = new TaskCompletionSource<EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData>();
            callbacks.LeaderboardDataCallback(CancellationToken.None, failedRead)((int)atlas.Gaia.ResponseCode.ResponseCode_Error, "");
            Assert.True(failedRead.Task.IsFaulted);
            var emptyRead = new TaskCompletionSource<EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData>();
            callbacks.LeaderboardDataCallback(CancellationToken.None, emptyRead)(0, "[]");
            Assert.Empty(emptyRead.Task.Result.entries);
            var failedPost = new TaskCompletionSource<bool>();
            callbacks.PostLeaderboardCallback(CancellationToken.None, failedPost)((int)atlas.Gaia.ResponseCode.ResponseCode_Error, "");
            Assert.False(failedPost.Task.Result);
        }

        [Fact]
        public void PointcutsWithoutAnAdLocationShowNothing()
        {
            Assert.Equal(-1, EngineOnlineDll.OnPointcutTriggered(atlas.CRM.CrmActionType.CRM_ACTION_GLADS_INTERSTITIAL, true, "{}"));
            Assert.Equal(-1, EngineOnlineDll.OnPointcutTriggered(atlas.CRM.CrmActionType.CRM_ACTION_GLADS_INCENTIVIZED_VIDEO, true, "{\"ads_location\":\"\"}"));
            Assert.Equal(-1, EngineOnlineDll.OnPointcutTriggered(atlas.CRM.CrmActionType.CRM_ACTION_GIFT, true, "{\"ads_location\":\"menu\"}"));
        }

        /// <summary>
        /// A server's tracking component whose queue the test fills and reads.
        /// </summary>
        private class QueuedTracking : TrackingComponent
        {
            protected override void InitIAPGameParameter() { }
            protected override void TrackConnectToFedServices(BaseInteractionResult result) { }
            protected override void TrackBanEvent(BaseBanAction action) { }
            protected override void TrackInventoryStatus(BaseInventoryTrigger trigger) { }
            protected override void TrackFriendListChange(string credential, BaseCredentialType credential_type, int friend_amount) { }

            public void Queue(uint id) => AddEventToQueue(new EtsRequestMessage.TrackingEvent { Id = id });

            public void Fail(int events)
            {
                var package = new EtsRequestMessage(World, ServerEntityType);
                for (int i = 0; i < events; i++)
                    package.AddTrackingEvent(new EtsRequestMessage.TrackingEvent { Id = 1 });
                QueueFailedPackage(package);
            }

            public int[] Packages() => pendingPackages.Select(p => p.EventsCount).ToArray();
        }

        [Fact]
        public void QueuedTrackingEventsFillEachPackageUpToItsLimit() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer(GameApplication.Instance?.ClientId ?? "1234:56789:1.0.0:android:googleplay"))
            {
                var world = StartWorld(server, "player-tracking");
                await world.GetOnlinePlatform().InitializeAsync(Timeout);
                var tracking = world.Root.AddComponent<QueuedTracking>();
                tracking.MaxEventsPerPackage = 2;

                for (uint id = 1; id <= 5; id++)
                    tracking.Queue(id);
                Assert.Equal(new[] { 2, 2, 1 }, tracking.Packages());

                // A full package whose send failed waits at the tail; the next event starts a package after it.
                tracking.Fail(2);
                tracking.Queue(6);
                Assert.Equal(new[] { 2, 2, 1, 2, 1 }, tracking.Packages());
            }
        });

        // A joining client's socket that only records whether it was closed.
#pragma warning disable 0067
        private class JoiningSocket : Ixtarex.Engine.ITcpSocket
        {
            public bool Closed;
            public event Ixtarex.Util.ItemEventHandler<ArraySegment<byte>> ControlMessageReceived;
            public event Ixtarex.Util.ItemEventHandler<ArraySegment<byte>> AnubisMessageReceived;
            public event EventHandler SendBufferEmpty;
            public event EventHandler Connected;
            public event EventHandler Disconnected;
            public event EventHandler DisconnectionDetected;
            public event Ixtarex.Util.ItemEventHandler<ArraySegment<byte>> DataReceived;
            public int Receive(byte[] buffer, int offset, int size) => 0;
            public int SendAnubisMessage(JObject message) => 0;
            public int SendControlMessage(byte[] buffer) => 0;
            public int Available => 0;
            public int BytesToSend => 0;
            public System.Net.EndPoint LocalEndPoint => null;
            public System.Net.EndPoint RemoteEndPoint => null;
            public bool PollWrite(int microseconds) => true;
            public int Send(ArraySegment<byte> segment) => 0;
            public int Send(System.Collections.Generic.List<ArraySegment<byte>> segments) => 0;
            public void Close() => Closed = true;
            public Task CloseAsync(CancellationToken ct) { Closed = true; return Task.CompletedTask; }
            public void Update() { }
            public bool IsConnected => !Closed;
            public TransportProtocol TransportProtocol => TransportProtocol.Reliable;
        }
#pragma warning restore 0067

        [Fact]
        public void AJoinThatFailsClosesTheClientSocket() => OnGameThread(async () =>
        {
            using (var server = new OnlinePlatformServer(GameApplication.Instance?.ClientId ?? "1234:56789:1.0.0:android:googleplay"))
            {
                StartWorld(server, "player-join");
                var manager = new EngineOnline.Engine.ServerManager();
                try
                {
                    // The first world has no server component, so the join fails before the client
                    // is added: the client's socket is closed, not left open.
                    var socket = new JoiningSocket();
                    var data = new ClientConnectionData(new JObject { ["slot"] = "", ["credential"] = "anonymous:player-join", ["fed_id"] = "player-join" });
                    await manager._AddClientAsync(data, socket, Timeout);
                    Assert.True(socket.Closed);
                }
                finally
                {
                    manager.Dispose();
                }
            }
        });

        [Fact]
        public void AFailedAuthorizationFaultsAndCanBeRetriedAtOnce()
        {
            var callbacks = CallbackManager.GetInstance();
            var failed = new TaskCompletionSource<string>();
            var retried = new TaskCompletionSource<string>();
            atlas.Gaia.Gaia_AuthorizeCallback retry = null;
            failed.Task.ContinueWith(_ => retry = callbacks.AuthorizeCallback(null, retried), TaskContinuationOptions.ExecuteSynchronously);

            // An error answer faults the request, and its continuation finds the slot free to authorize again.
            callbacks.AuthorizeCallback(null, failed)((int)atlas.Gaia.ResponseCode.ResponseCode_Error, null);
            Assert.True(failed.Task.IsFaulted);
            Assert.NotNull(retry);
            retry((int)atlas.Gaia.ResponseCode.Response_Ok, "token");
            Assert.Equal("token", retried.Task.Result);
        }
    }
}
