/*
 * Alert component whose OnStop does nothing, so the base stop logic is skipped; destruction uses
 * base behaviour.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Components.Messaging
{
    public class GameAlertsComponent : AlertsComponent
    {
        public override void OnStop()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
