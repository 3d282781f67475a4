using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Utils;

namespace Game.Components.Graphics._3D
{
    /// <summary>
    /// Hands the meshes under its object to a block batching manager while it is active, batched
    /// by the manager's rule RuleID. The manager writes what it found in BatchingDataInfo.
    /// </summary>
    [Component("Graphics/BlockBatchingCollector")]
    [KeepInHeadlessMode(false)]
    public class BlockBatchingCollector : MeshComponentCollector, SafeAccessMapping<BlockBatchingCollector, BlockBatchingManager.BlockBatchingCollectorData>.IKey
    {
        /// <summary>
        /// Subclasses hand their meshes to another manager; a null manager batches nothing.
        /// </summary>
        public virtual BlockBatchingManager GetManager() => BlockBatchingManager.GetInstance();

        [Browsable(false)]
        [TemplateIgnore(true)]
        public SafeAccessMapping<BlockBatchingCollector, BlockBatchingManager.BlockBatchingCollectorData>.AccessRegistry REG { get; set; }

        public override void OnActivate()
        {
            base.OnActivate();
            GetManager()?.Register(this);
        }

        public override void OnDeactivate()
        {
            var manager = GetManager();
            if (manager != null && manager.IsRegistered(this))
            {
                manager.Unregister(this);
            }
            base.OnDeactivate();
        }

        private string RuleID_Internal = "";

        /// <summary>
        /// Changing the rule of an active collector registers it again under the new rule.
        /// </summary>
        public string RuleID
        {
            get { return RuleID_Internal; }
            set
            {
                if (RuleID_Internal == value)
                { return; }

                RuleID_Internal = value;

                var manager = GetManager();
                if (manager != null && Active)
                {
                    if (manager.IsRegistered(this))
                    {
                        manager.Unregister(this);
                    }
                    manager.Register(this);
                }
            }
        }

        [TemplateIgnore(true)]
        [Category("RenderingInfo")]
        [Browsable(true)]
        public List<string> BatchingDataInfo { get; set; } = new List<string>();

        /// <summary>
        /// The batched copy shows while the collector is active.
        /// </summary>
        public bool IsVisible()
        {
            return Active;
        }
    }
}
