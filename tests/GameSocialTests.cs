using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Google.Protobuf;
using Ixtarex.Rpc.Core;
using Ixtarex.Rpc.Core.Client;
using Ixtarex.Rpc.Transport.Http.Client;
using Portal.Common;
using Portal.Common.Clans;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The clan jobs of the game's social component, over the online client it calls
    /// (ClanService) and the portal clients its host builds, against the server stand-ins on
    /// 127.0.0.1.
    /// </summary>
    public class GameSocialTests
    {
        private const string ClientId = "1234:56789:1.0.0:android:googleplay";

        private static CancellationToken Timeout => new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;

        private static Task<Session> Login(OnlinePlatformServer server, string user)
            => new Federation(ClientId, server.EnvironmentSwitcherUrl)
                .OpenSession(new Credential(CredentialType.anonymous, user), "secret", "device-1", ct: Timeout);

        [Fact]
        public async Task ClanIsJoinedThroughTheServer()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var leader = await Login(server, "leader");
                var clan = await leader.GetService<ClanService>().CreateClan(Timeout, "Racers", clanMaxSize: 2, clanMembership: ClanMembership.Open);
                Assert.NotNull(clan.Id);

                // An open clan takes the player at once (200), and the player then reads as a member.
                var player = await Login(server, "player");
                var join = await player.GetService<ClanService>().JoinClan(Timeout, clan.Id);
                Assert.Equal(HttpStatusCode.OK, join.StatusCode);
                var joined = await player.GetService<ClanService>().GetClan(Timeout, clan.Id);
                Assert.NotNull(joined.Me);
                Assert.Equal(2, joined.MemberCount);
            }
        }

        [Fact]
        public async Task JoinWaitsForApprovalOrIsRefused()
        {
            using (var server = new OnlinePlatformServer(ClientId))
            {
                var leader = await Login(server, "leader");
                var clan = await leader.GetService<ClanService>().CreateClan(Timeout, "Closed", clanMaxSize: 2);

                // A clan that needs the owner's approval queues a request (202): no membership yet.
                var asker = await Login(server, "asker");
                var request = await asker.GetService<ClanService>().JoinClan(Timeout, clan.Id);
                Assert.Equal(HttpStatusCode.Accepted, request.StatusCode);
                Assert.Null((await asker.GetService<ClanService>().GetClan(Timeout, clan.Id)).Me);

                // A member of a clan cannot join another, and a full clan takes nobody.
                var open = await asker.GetService<ClanService>().CreateClan(Timeout, "Open", clanMaxSize: 1, clanMembership: ClanMembership.Open);
                var inClan = await Assert.ThrowsAsync<OnlineRequestFailedException>(() => leader.GetService<ClanService>().JoinClan(Timeout, open.Id));
                Assert.Equal(HttpStatusCode.Conflict, inClan.Response.StatusCode);
                var outsider = await Login(server, "outsider");
                var full = await Assert.ThrowsAsync<OnlineRequestFailedException>(() => outsider.GetService<ClanService>().JoinClan(Timeout, open.Id));
                Assert.Equal(HttpStatusCode.Conflict, full.Response.StatusCode);
                Assert.Equal(1, (await outsider.GetService<ClanService>().GetClan(Timeout, open.Id)).MemberCount);
            }
        }

        private sealed class Token : IClientAuthentication
        {
            public Task<string> GenerateToken(CancellationToken ct) => Task.FromResult("token-1");
        }

        private sealed class Counting : Interceptor
        {
            public int Calls;

            public Counting(ICallInvoker next) : base(next) { }

            public override Task<CallResult<TResponse>> InvokeAsync<TRequest, TResponse>(TRequest request, CallContext context)
            {
                Calls++;
                return base.InvokeAsync<TRequest, TResponse>(request, context);
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task ClanIsCreatedThroughThePortalHost()
        {
            var uri = new Uri($"http://127.0.0.1:{FreePort()}/portal/");
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(uri.ToString());
                listener.Start();
                // The host the portal component builds: clients, a context interceptor, a typed
                // interceptor and the transport that ends each call.
                Counting counting = null;
                var host = new HostBuilder()
                    .AddService<ClansClient>()
                    .AddInterceptor(context => context.CallOptions.Metadata.SetClientId("client-9"))
                    .AddInterceptor((h, next) => counting = new Counting(next))
                    .RegisterType<Transport>(_ => new HttpTransport(uri, new Token()))
                    .Build();

                var served = Task.Run(async () =>
                {
                    var context = await listener.GetContextAsync();
                    var wrapped = WrappedRequest.Parser.ParseDelimitedFrom(context.Request.InputStream);
                    var create = CreateClanRequest.Parser.ParseFrom(wrapped.Payload);
                    var body = new WrappedResponse { Payload = new CreateClanResponse { Success = create.MemberLimit > 0 }.ToByteString() }.ToByteArray();
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return wrapped;
                });

                var response = await host.GetService<ClansClient>().CreateClanAsync(
                    new CreateClanRequest { Name = "Racers", Icon = "icon_3", Category = "Clan", MemberLimit = 30 }, Timeout);

                var request = await served;
                Assert.True(response.Success);
                Assert.Equal("Portal.Common.Clans.CreateClan", request.Method);
                Assert.Equal("client-9", request.Metadata["client_id"]);
                Assert.Equal("Racers", CreateClanRequest.Parser.ParseFrom(request.Payload).Name);
                Assert.Equal(1, counting.Calls);

                // A host without a transport cannot be built; an unknown service is refused.
                Assert.Throws<InvalidOperationException>(() => new HostBuilder().AddService<ClansClient>().Build());
                Assert.Throws<InvalidOperationException>(() => host.GetService<Portal.Common.Profile.ProfileClient>());
                host.Dispose();
            }
        }
    }
}
