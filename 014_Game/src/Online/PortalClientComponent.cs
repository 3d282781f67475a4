/*
 * Connects the game to the portal's profile, market and clans services over HTTP RPC. Creation
 * runs in the background: it waits for the client session, picks the staging or gold environment,
 * and looks up that environment's entry in a JSON config. It then builds a Host whose calls carry
 * the client id and a cached access token. Profile, Market and Clans dereference Host, so they
 * need that background creation to have finished.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.Util;
using Ixtarex.Engine;
using Ixtarex.Rpc.Core;
using Ixtarex.Rpc.Core.Client;
using Ixtarex.Rpc.Transport.Http.Client;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Game;
using Newtonsoft.Json.Linq;
using Portal.Common;
using Portal.Common.Clans;
using Portal.Common.Market;
using Portal.Common.Profile;

namespace Game.Online
{
    public sealed class PortalClientComponent : Component , IClientAuthentication
    {
        const string CONFIG_FILE = "Config/Portals.json";

        /// <summary>
        /// Null until CreateAsync completes. Disposed when the component is destroyed.
        /// </summary>
        Host? Host { get; set; }

        public string EnvironmentId { get; private set; } = null!;

        public ProfileClient Profile => Host!.GetService<ProfileClient>();

        public MarketClient Market => Host!.GetService<MarketClient>();

        public ClansClient Clans => Host!.GetService<ClansClient>();

        /// <summary>
        /// When set before creation finishes, this replaces both the config endpoint and the
        /// environment id.
        /// </summary>
        public string? Endpoint { get; set; } = default;

        protected override void OnCreate()
        {
            base.OnCreate();
            // Creation is not awaited, so OnCreate returns before Host exists. The component's
            // token cancels the pending work.
            MoreAsync.FireAndForgetTask(CreateAsync(CancellationToken));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Host?.Dispose();
        }

        bool IsUsingStaging(Session session)
        {
            var isMdb = session.Federation.DatacenterName == "mdb";
            var usePortalStaging = GameApplication.Instance.Settings.GetComponent<GameDebugAppPreferenceComponent>()?.UsePortalStaging ?? false;
            var commandlineArgument = GameApplication.Instance.Args.Args.Contains("-staging");
            // Any one condition is enough. For example, the datacenter "mdb" always uses staging
            // whatever the settings or arguments say.
            return isMdb || usePortalStaging || commandlineArgument;
        }

        async Task CreateAsync(CancellationToken ct)
        {
            var session = await World.GetAuthentication().GetClientSessionAsync(ct);
            var useStaging = IsUsingStaging(session);
            var environmentType = useStaging ? "staging" : "gold";
            var environment = GetEnvironment(session.Federation.DatacenterName, environmentType);
            var endpoint = Endpoint ?? environment["endpoint"]!.Value<string>();
            // With Endpoint set, EnvironmentId takes the endpoint string instead of the config's
            // id.
            EnvironmentId = Endpoint ?? environment["id"]!.Value<string>();
            Host = Create(endpoint, session);
        }

        JToken GetEnvironment(string datacenter, string type)
        {
            var file = AssetStream.ReadAllText(CONFIG_FILE);
            var config = JObject.Parse(file);

            // First throws if no environment matches both the datacenter and the type, which stops
            // creation.
            var environment = config["environments"]!.Children().First(x =>
            {
                return x["datacenter"]!.Value<string>() == datacenter && x["type"]!.Value<string>() == type;
            });
            return environment;
        }

        Host Create(string endpoint, Session session)
        {
            var builder = new HostBuilder();
            builder.AddService<ProfileClient>();
            builder.AddService<MarketClient>();
            builder.AddService<ClansClient>();
            // Every call gets the session's client id written into its metadata.
            builder.AddInterceptor(context => context.CallOptions.Metadata.SetClientId(session.ClientId));

            // The interceptor receives this component, which supplies tokens through
            // IClientAuthentication.
            builder.AddInterceptor<AuthInterceptor>((state, invoker) => new AuthInterceptor(invoker, this));

            builder.RegisterType<Transport>(_ => new HttpTransport(new Uri(endpoint), this));
            return builder.Build();
        }

        /// <summary>
        /// Shared by all calls until cleared. After InvalidateToken, the next GenerateToken fetches
        /// a fresh one.
        /// </summary>
        string? lastToken = null;

        internal void InvalidateToken()
        {
            lastToken = null;
        }

        async Task<string> IClientAuthentication.GenerateToken(CancellationToken ct)
        {
            // A cached token is returned as is. Otherwise a token scoped to "auth_ro" is requested
            // and stored.
            if (lastToken == null)
            {
                var auth = World.GetAuthentication();
                var session = auth.Session;
                lastToken = await session.GetAccessToken(new[] {"auth_ro"}, false, null, ct);
            }
            return lastToken;
        }
    }
}
