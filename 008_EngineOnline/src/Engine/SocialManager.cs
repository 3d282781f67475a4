/*
 * On creation, starts an unawaited initialization that waits for the client session and then
 * creates the user object with it. A cached "Social" child object serves as the manager root, and
 * a World extension returns the manager as a global component.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;
using JToken = Newtonsoft.Json.Linq.JToken;

namespace EngineOnline.Engine
{
    [Component("Online Platform/Social/Social Manager", false)]
    public class SocialManager : ManagerBase
    {
        public class SocialEventArgs : RoutedEventArgs
        {
            public readonly SocialComponent Social;

            public SocialEventArgs(SocialComponent socialComponent)
            {
                Social = socialComponent;
            }
        }

        private GameObject managerRoot;

        /// <summary>
        /// An existing child named "Social" is reused before a new one is added, and the result is
        /// cached so later reads skip the lookup.
        /// </summary>
        protected override GameObject ManagerRoot =>
            managerRoot ??= GameObject.GetChildByName("Social") ?? GameObject.AddGameObject(null, "Social");

        protected override void OnCreate()
        {
            base.OnCreate();

            // Not awaited: OnCreate returns before the session exists, and the component's
            // CancellationToken governs the work.
            MoreAsync.FireAndForgetTask(InitAsync(CancellationToken));
        }

        private async Task InitAsync(CancellationToken ct)
        {
            var session = await World.GetAuthentication().GetClientSessionAsync(ct);
            await CreateUserObjectAsync(session, ct);
        }
    }

    public static class SocialManagerExtensions
    {
        public static SocialManager GetSocial(this World world)
        {
            return world.GetGlobalComponent<SocialManager>();
        }
    }
}
