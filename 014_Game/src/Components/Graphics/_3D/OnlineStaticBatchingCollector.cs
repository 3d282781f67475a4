/*
 * Connects a game object to the global OnlineStaticBatchingManager. Activating it registers it for
 * batching, and deactivating or destroying it unregisters it. The UpdateBatch verb asks the
 * manager to run local batching for it. A RegistrationId of -1 counts as not registered, and every
 * call to the manager is skipped when no manager instance exists. The two info properties only
 * expose their public backing strings for display.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;

namespace Game.Components.Graphics._3D
{
    [Ixtarex.Engine.Component("Graphics/Online Static Batching Collector", false)]
    [Ixtarex.Engine.KeepInHeadlessMode(false)]
    public class OnlineStaticBatchingCollector : Ixtarex.Engine.Component, IFastAccess
    {
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("+INFO")]
        [Ixtarex.Templates.TemplateIgnore(true)]
        public string BeforeBatchingDataInfo
        {
            get
            {
                return this.BeforeBatchingDataInfoInternal;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("+INFO")]
        [Ixtarex.Templates.TemplateIgnore(true)]
        public string AfterBatchingDataInfo
        {
            get
            {
                return this.AfterBatchingDataInfoInternal;
            }
        }

        public bool Local
        {
            get;
            set;
        } = true;

        public bool KeepInMemory
        {
            get;
            set;
        } = true;

        [System.ComponentModel.Browsable(false)]
        [Ixtarex.Templates.TemplateIgnore(true)]
        public int RegistrationId
        {
            get;
            set;
        } = -1;

        [Ixtarex.Aspects.FastAccess]
        public string BeforeBatchingDataInfoInternal = "";
        [Ixtarex.Aspects.FastAccess]
        public string AfterBatchingDataInfoInternal = "";

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            // Same check as Unregister, done before base.OnDestroy so that a collector still
            // holding an id is removed from the manager.
            if (this.RegistrationId != -1 && OnlineStaticBatchingManager.GetInstance() != null)
            {
                OnlineStaticBatchingManager.GetInstance().UnregisterForBatching(this);
            }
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
            // With no manager present nothing happens, and nothing retries until the next
            // activation.
            if (this.RegistrationId == -1 && OnlineStaticBatchingManager.GetInstance() != null)
            {
                OnlineStaticBatchingManager.GetInstance().RegisterForBatching(this);
            }
        }

        private void Unregister()
        {
            if (this.RegistrationId != -1 && OnlineStaticBatchingManager.GetInstance() != null)
            {
                OnlineStaticBatchingManager.GetInstance().UnregisterForBatching(this);
            }
        }

        [Browsable(true)]
        [Ixtarex.Util.Verb(ShowInContext = true)]
        public void UpdateBatch()
        {
            // Does nothing until the id has been set, so the verb is a no-op on a collector that
            // is not registered.
            if (this.RegistrationId != -1 && OnlineStaticBatchingManager.GetInstance() != null)
            {
                OnlineStaticBatchingManager.GetInstance().ExecuteLocalBatching(this);
            }
        }
    }
}
