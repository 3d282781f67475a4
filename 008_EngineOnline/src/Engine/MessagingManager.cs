/*
 * Creates and removes the messaging user object of the client session. On start it waits in the
 * background for the client session, creates that session's user object under a "Messaging" child
 * that it finds or creates lazily, and raises SessionCreated with the object's
 * MessagingSessionComponent. On destroy it removes the user object for the current session's
 * FedId. The GetMessaging extension returns the world's global instance.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Util;
using EngineOnline.Engine;
using System.Threading.Tasks;
using Ixtarex.Aspects;

namespace EngineOnline.Engine 
{
    [Component("Online Platform/Social/Messaging Manager")]
    public class MessagingManager : ManagerBase
    {
        public event EventHandler<MessagingSessionComponent> SessionCreated;

        private GameObject root;

        protected override Ixtarex.Engine.GameObject ManagerRoot
        {
            get {
                if (root == null)
                {
                    // Reuses an existing child named Messaging before adding one, so the root is
                    // not duplicated.
                    root = GameObject.GetChildByName("Messaging") ?? GameObject.AddGameObject(null, "Messaging");
                }
                return root;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            CreateMessagingAsync().FireAndForgetTask();
        }

        private async Task CreateMessagingAsync()
        {
            var session = await World.GetAuthentication().GetClientSessionAsync(CancellationToken);

            GameObject go = CreateUserObject(session);

            // Handlers may receive null when no object was created or the object lacks the
            // component.
            MessagingSessionComponent messagingSession = go?.GetComponent<MessagingSessionComponent>();
            SessionCreated?.Invoke(this, messagingSession);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            var session = this.Session();
            if (session != null)
            {
                GetUserGameObject(session.FedId, false)?.Destroy();
            }
        }
    }

    public static class MessagingManagerExtensions
    {
        public static MessagingManager GetMessaging(this Ixtarex.Engine.World world)
        {
            return world.GetGlobalComponent<MessagingManager>();
        }
    }
}
