/*
 * Hands out alert listeners bound to this service's session.
 */
namespace Ixtarex.OnlinePlatform
{
    public class AlertService : Service
    {
        public AlertListener GetAlert()
        {
            return new AlertListener(this.Session);
        }
    }
}
