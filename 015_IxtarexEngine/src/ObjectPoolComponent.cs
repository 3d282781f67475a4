/*
 * Attaches a world-owned game object pool, looked up by a template loaded from file, to this
 * component's game object and pushes the size limits into it. Setting TemplateName reloads the
 * template, a different template swaps the pool and detaches the old one, and any pool or size
 * change re-applies parent, mandatory flag and limits. IsForPreloading picks the release point:
 * OnStop for preloading pools, Dispose for the rest.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Component("Object Pool", enabled: false)]
    public class ObjectPoolComponent : Component, IDisposable
    {
        private GameObjectPool pool;
        private int minSize;
        private int maxSize;
        private string templateName;
        private TObject template;

        /// <summary>
        /// Creates the pool cache.
        /// </summary>
        public ObjectPoolComponent()
        {
            // -1 means no upper limit; DisposePool writes the same value back when it releases the
            // pool.
            maxSize = -1; // unlimited
            minSize = 0;
            IsForPreloading = false;
        }

        /// <summary>
        /// Gets or sets the name of the template this pool caches.
        /// </summary>
        [FileName("All", "*.*")]
        public string TemplateName
        {
            get { return templateName; }
            set { if (templateName != value) { templateName = value; OnTemplateNameChanged(); } }
        }

        public bool IsForPreloading { get; set; }

        /// <summary>
        /// Gets or sets the minimum size this cache should use.
        /// </summary>
        public int InitialSize
        {
            get { return minSize; }
            set { if (minSize != value) { minSize = value; OnPoolChanged(); } }
        }

        /// <summary>
        /// Gets or sets the maximum size this cache can reach.
        /// </summary>
        public int MaxSize
        {
            get { return maxSize; }
            set { if (maxSize != value) { maxSize = value; OnPoolChanged(); } }
        }

        protected virtual void OnTemplateNameChanged()
        {
			// The previous template is kept so OnTemplateChanged runs only when the loaded
			// reference differs; an empty name or a missing file leaves template null.
			var originalTemplate = template;
			template = null;
			if (!String.IsNullOrEmpty(templateName) && TalrolinStream.Exists(templateName))
			{
				template = TObject.FromFile(templateName);
			}
			if (template != originalTemplate)
			{
				OnTemplateChanged();
			}
        }

        protected virtual void OnTemplateChanged()
        {
            var oldPool = this.pool;
            this.pool = null;
            // Without a template or a world no pool is looked up, so pool stays null and any old
            // pool is released below.
            if (this.template != null && this.GameObject.World != null)
            {
				var existingPoolComponent = this.GameObject.World.Root.AllComponents.OfType<ObjectPoolComponent>().FirstOrDefault(c => c != this && c.Template != null && c.Template == this.template);
                this.pool = this.GameObject.World.GetGameObjectPool(this.template);
            }
            if (this.pool != oldPool)
            {
                // The old pool loses its parent and mandatory flag before the new one is
                // configured.
                if (oldPool != null)
                {
                    oldPool.Parent = null;
                    oldPool.Mandatory = false;
                }
                OnPoolChanged();
            }
        }

        /// <summary>
        /// Settings apply only while a pool exists; size changes made earlier take effect when
        /// OnTemplateChanged calls this.
        /// </summary>
        protected virtual void OnPoolChanged()
        {
            if (this.pool != null)
            {
                this.pool.Parent = this.GameObject;
                this.pool.Mandatory = true;
                this.pool.MaxSize = this.maxSize;
                this.pool.MinSize = this.minSize;
            }
        }

        [InfoText]
        [Browsable(true)]
        public string Usage
        {
            get
            {
                if (pool == null)
                {
                    return "Pool not created.";
                }
                // Efficiencies are scaled to percent, e.g. 0.875 shows as 87.5%.
                return string.Format("Recycling efficiency = {0:0.0}%\r\nMemory efficiency = {1:0.0}%\r\nTotal takes = {2}\r\nTotal creates = {3}",
                    this.pool.UsageInfo.RecyclingEfficiency * 100.0f,
                    this.pool.UsageInfo.MemoryEfficiency * 100.0f,
                    this.pool.UsageInfo.TotalTakeCount,
                    this.pool.UsageInfo.TotalCreateCount);
            }
        }

        /// <summary>
        /// The Template component when you are in the editor and have define a template name.
        /// </summary>
        [Browsable(false)]
        public TObject Template
        {
            get
            {
                return this.template;
            }
        }

        /// <summary>
        /// Preloading pools are released on stop; the others are released in Dispose.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            if (this.IsForPreloading)
            {
                DisposePool();
            }
        }

        /// <summary>
        /// Resets the pool to no parent, not mandatory, minimum 0 and unlimited maximum, then drops
        /// the reference so later OnPoolChanged calls no longer touch it.
        /// </summary>
        public void DisposePool()
        {
            if (this.pool != null)
            {
                this.pool.Parent = null;
                this.pool.Mandatory = false;
                this.pool.MinSize = 0;
                this.pool.MaxSize = -1;
				this.pool = null;
			}
        }

        public void Dispose()
        {
            if (!this.IsForPreloading)
            {
                DisposePool();
            }
        }
    }
}
