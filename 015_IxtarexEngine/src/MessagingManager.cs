/*
 * Creates and removes per-user messaging objects as server connections open and close. On create
 * it subscribes to the world server's ConnectionOpened and ConnectionClosed events. An opened
 * connection gets a user object built from its session, and that object's
 * MessagingSessionComponent is announced through SessionCreated. A closed connection destroys the
 * user object found by its FedId.
 */
using Ixtarex.Aspects;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using System;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Social/Messaging Manager", true)]
    public class MessagingManager : ManagerBase
    {
        /// <summary>
        /// Resolves to a child named Messaging, adding it if missing, and caches it in root after
        /// the first lookup.
        /// </summary>
        protected override GameObject ManagerRoot => root ?? (root = GameObject.GetChildByName("Messaging") ?? GameObject.AddGameObject(null, "Messaging"));

        public event EventHandler<MessagingSessionComponent> SessionCreated;

        private GameObject root;

        protected override void OnCreate()
        {
            base.OnCreate();
            this.World.GetServer().ConnectionOpened += Server_ConnectionOpened;
            this.World.GetServer().ConnectionClosed += Server_ConnectionClosed;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The null check lets destruction proceed when the server is already gone.
            if (this.World.GetServer() != null)
            {
                this.World.GetServer().ConnectionOpened -= Server_ConnectionOpened;
                this.World.GetServer().ConnectionClosed -= Server_ConnectionClosed;
            }
        }

        private void Server_ConnectionOpened(object sender, Connection arg)
        {
            var msgScene = CreateUserObject(arg.Session);

            var msgSession = msgScene.GetComponent<MessagingSessionComponent>();
            SessionCreated?.Invoke(this, msgSession);
        }

        private void Server_ConnectionClosed(object sender, Connection arg)
        {
            var user = GetUserGameObject(arg.FedId);
            // A closed connection with no matching user object is ignored.
            user?.Destroy();
        }
    }

    public static class MessagingManagerExtensions
    {
        public static MessagingManager GetMessaging(this World world)
        {
            return world.GetGlobalComponent<MessagingManager>();
        }
    }
}
