/*
 * Registers this config with the offline static batching manager while active and removes it on
 * deactivation, doing nothing whenever no manager instance exists. Unlike the collector it keeps
 * no registration state, so each activation with a manager present calls RegisterConfig again.
 */
using Ixtarex.Engine;

namespace Game.Components.Graphics._3D
{
    [KeepInHeadlessMode(false), Component("Graphics/Offline Static Batching Config")]
    public class OfflineStaticBatchingConfig : Component
    {
        /// <summary>
        /// Only stored here; this class never reads it.
        /// </summary>
        public bool KeepInMemory { get; set; } = false;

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
            if (OfflineStaticBatchingManager.GetInstance() != null)
            {
                OfflineStaticBatchingManager.GetInstance().RegisterConfig(this);
            }
        }

        private void Unregister()
        {
            if (OfflineStaticBatchingManager.GetInstance() != null)
            {
                OfflineStaticBatchingManager.GetInstance().UnregisterConfig(this);
            }
        }
    }
}
