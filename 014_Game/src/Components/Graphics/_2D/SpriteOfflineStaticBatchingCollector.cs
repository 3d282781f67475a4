/*
 * Adds the object to the sprite static batching manager's singleton when the component activates,
 * and removes it when it deactivates. The component only reads RegistrationId and never changes
 * it; a value of -1 means the object is not registered. Both calls are skipped when no manager
 * instance exists.
 */
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using System.ComponentModel;
using Component = Ixtarex.Engine.Component;

namespace Game.Components.Graphics._2D
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Sprite Static Batching Collector", false)]
    public class SpriteOfflineStaticBatchingCollector : Component
    {
        /// <summary>
        /// Hidden from templates and from the property browser.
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

        void Register()
        {
            // Registers only while the id is still -1, so a repeated activation does not add the
            // object to the manager twice.
            if (this.RegistrationId == -1 && SpriteOfflineStaticBatchingManager.GetInstance() != null)
            {
                SpriteOfflineStaticBatchingManager.GetInstance().RegisterForBatching(this);
            }
        }

        void Unregister()
        {
            // Unregisters only when an id is set, so deactivating an object that never registered
            // makes no manager call.
            if (this.RegistrationId != -1 && SpriteOfflineStaticBatchingManager.GetInstance() != null)
            {
                SpriteOfflineStaticBatchingManager.GetInstance().UnregisterForBatching(this);
            }
        }
    }
}
