/*
 * Registers the owning object with the offline static batching manager on activation and
 * unregisters it on deactivation. RegistrationId acts as the guard, with -1 meaning not
 * registered. This class only reads the id and never assigns it.
 */
using Ixtarex.Engine;

using Ixtarex.Templates;
using System.ComponentModel;
using Component = Ixtarex.Engine.Component;

namespace Game.Components.Graphics._3D
{
    [KeepInHeadlessMode(false), Component("Graphics/Offline Static Batching Collector")]
    public class OfflineStaticBatchingCollector : Component
    {
        /// <summary>
        /// Browsable(false) from System.ComponentModel hides the id from property grids. That
        /// namespace also defines Component, which is why Component is aliased to the engine type.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(false)]
        public int RegistrationId { get; set; } = -1;

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnActivate()
        {
            Register();
        }

        public override void OnDeactivate()
        {
            Unregister();
        }

        private void Register()
        {
            // Registration needs both an id of -1 and a present manager; otherwise activation does
            // nothing and is not retried.
            if (RegistrationId == -1 && OfflineStaticBatchingManager.GetInstance() != null)
            {
                OfflineStaticBatchingManager.GetInstance().RegisterForBatching(this);
            }
        }

        private void Unregister()
        {
            if (RegistrationId != -1 && OfflineStaticBatchingManager.GetInstance() != null)
            {
                OfflineStaticBatchingManager.GetInstance().UnregisterForBatching(this);
            }
        }
    }
}
