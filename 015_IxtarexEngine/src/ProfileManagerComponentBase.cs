/*
 * Base for a world's global profile manager. On a server it attaches a resume handler while
 * running and detaches it on stop, and it offers an overridable async anti-cheat hook that
 * completes at once by default. GetProfileManager finds it as the world's global component.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    public abstract class ProfileManagerComponentBase : ManagerBase
    {
        public override void OnStart()
        {
            base.OnStart();
            if (this.World.IsServer())
            {
                this.World.GetServer().ResumingServer += Server_ResumingServer;
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            if (this.World.IsServer())
            {
                // Detaching mirrors the OnStart subscription, so a stopped manager no longer
                // receives server resume events.
                this.World.GetServer().ResumingServer -= Server_ResumingServer;
            }
        }

        private void Server_ResumingServer(object sender, Connection e)
        {
        }

        protected virtual async Task LoadAntiCheat(CancellationToken ct, Credential fedId,
            Session session, GameObject go)
        {
            await Task.CompletedTask;
        }
    }

    public static class ProfileManagerExtensions
    {
        public static ProfileManagerComponentBase GetProfileManager(this World world)
        {
            return world.GetGlobalComponent<ProfileManagerComponentBase>();
        }
    }

}
