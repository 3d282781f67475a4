/*
 * Points Manager at the world's global MessagingManager before base creation runs.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Messaging Base", withUpdate: true)]
    public class MessagingBaseComponent : UserComponentBase
    {
        protected override void OnCreate()
        {
            Manager = this.World.GetMessaging();
            base.OnCreate();
        }
    }
}
