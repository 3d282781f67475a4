/*
 * On the server, a user object is created for each session whose profile finishes loading.
 * OnCreate subscribes to the world's ProfileLoaded event and OnDestroy removes the same handler.
 * Between those calls, ProfileLoaded starts CreateSocial without awaiting it, under the level's
 * cancellation token. GetSocial finds the manager on a world as a global component.
 */
using System.Threading.Tasks;
using System.Threading;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Social/Social Manager", false)]
    public class SocialManager : ManagerBase
    {
        GameObject managerRoot;
        /// <summary>
        /// The root is resolved on first access and then cached. It reuses a child named Social or
        /// adds one, so later calls return the same object.
        /// </summary>
        [Aspects.FastAccess] protected override GameObject ManagerRoot => managerRoot ?? (managerRoot = GameObject.GetChildByName("Social") ?? GameObject.AddGameObject(null, "Social"));

        public class SocialEventArgs : RoutedEventArgs
        {
            public readonly SocialComponent Social;

            public SocialEventArgs(SocialComponent socialComponent)
            {
                Social = socialComponent;
            }
        }

        async Task CreateSocial(Session session, CancellationToken ct)
        {
            await CreateUserObjectAsync(session, ct);
        }

        /// <summary>
        /// Checks to see if the session needs a CRM in the Social Manager, override
        /// to change the logic
        /// </summary>
        /// <param name="session">A user's Session</param>
        /// <returns>True if the session needs a CRM, false otherwise</returns>
        protected virtual bool NeedsCrmForSession(Session session)
        {
            // By default, server has single session only
            return true;
        } 

        protected override void OnCreate()
        {
            base.OnCreate();
            World.AddHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileLoaded);
        }

         protected override void OnDestroy()
        {
            base.OnDestroy();
            // The same method reference must be removed here as was added in OnCreate, so the
            // world keeps no handler pointing at a destroyed manager.
            World.RemoveHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileLoaded);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        void ProfileLoaded(object sender, ProfileComponent.ProfileEventArgs e)
        {
            if(this.World.IsServer())
            {
                // The task is not awaited, so the handler returns at once. On clients nothing is
                // created.
                CreateSocial(e.Profile.Session, this.World.LevelCancellationToken).FireAndForgetTask();
            }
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
