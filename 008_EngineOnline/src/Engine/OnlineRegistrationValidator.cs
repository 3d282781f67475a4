/*
 * Tightens the default registration check: a notification system registers only when the base
 * validator accepts it and the parent component's World is not a server.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    [System.Obsolete("Used only for an OnlineNotificationComponent, which has been deprecated.")]
    public class OnlineRegistrationValidator : DefaultRegistrationValidator
    {
        OnlineNotificationComponent Parent;

        public OnlineRegistrationValidator(OnlineNotificationComponent parent)
        {
            Parent = parent;
        }
        
        public override bool ShouldRegister(INotificationSystem system)
        {
            return base.ShouldRegister(system) && !Parent.World.IsServer();
        }
    }
}
