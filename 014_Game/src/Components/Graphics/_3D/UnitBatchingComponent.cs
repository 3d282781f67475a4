/*
 * Base for components whose meshes are handed to UnitBatchingManager. The component registers when
 * activated and unregisters when deactivated, and each step is skipped when no manager instance
 * exists. Subclasses change how meshes are turned into batched geometry through the virtual hooks
 * GetTypeName, GenerateMaterial, IsMaterialExcluded, GetMaterialLayer and ProcessHiddenMesh. By
 * default these clone each material, exclude nothing, use layer 0 and return false for hidden
 * meshes. Draw-call and triangle counts from before and after batching are kept in public fields,
 * and the two info strings are shown read-only.
 */
using System.ComponentModel;
using Ixtarex.Templates;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Components.Graphics._3D
{
    [ComponentAttribute("Graphics/Unit Batching Component, hidden: true", false)]
    [KeepInHeadlessMode(false)]
    public class UnitBatchingComponent : MeshComponentCollector, IFastAccess
    {
        /// <summary>
        /// Only read back through the read-only info properties below.
        /// </summary>
        public string BeforeBatchingDataInfoInternal = "";
        public string AfterBatchingDataInfoInternal = "";

        protected bool Visible_Internal = true;

        public int BeforeBatchingNumDrawCalls;
        public int AfterBatchingNumDrawCalls;
        public int BeforeBatchingNumTriangles;
        public int AfterBatchingNumTriangles;

        /// <summary>
        /// -1 means not registered; GhostComponent.GhostAlpha checks this before indexing the
        /// manager's UnitDataList.
        /// </summary>
        public int RegistrationId = -1;

        public override void OnActivate()
        {
            // Registers only after the base activation has run. Deactivation reverses this order
            // and unregisters before the base deactivation.
            base.OnActivate();

            Register();
        }

        public override void OnDeactivate()
        {
            Unregister();

            base.OnDeactivate();
        }

        private void Register()
        {
            // If the manager has no instance, the component stays unregistered and no error is
            // raised.
            UnitBatchingManager manager = UnitBatchingManager.GetInstance();
            
            if (manager != null)
            {
                manager.Register(this);
            }
        }

        private void Unregister()
        {
            UnitBatchingManager manager = UnitBatchingManager.GetInstance();

            if (manager != null)
            {
                manager.Unregister(this);
            }
        }

        /// <summary>
        /// Subclasses override this to return their own name, which GhostMaskComponent also uses as
        /// its filter group key.
        /// </summary>
        public virtual string GetTypeName()
        {
            return "UnitBatchingComponent";
        }

        /// <summary>
        /// Default: each source material is cloned unchanged.
        /// </summary>
        public virtual Material GenerateMaterial(Material m)
        {
            return m.Clone(true);
        }

        public virtual bool IsMaterialExcluded(Material m)
        {
            return false;
        }

        virtual public int GetMaterialLayer(Material m)
        {
            return 0;
        }

        public virtual bool ProcessHiddenMesh()
        {
            return false;
        }

        [TemplateIgnore]
		public virtual bool Visible
		{
			get
            {
                return Visible_Internal;
            }

			set
            {
                // Stores the flag, then lets the manager apply it. Without a manager, only the
                // flag changes.
                Visible_Internal = value;

                UnitBatchingManager manager = UnitBatchingManager.GetInstance();

                if (manager != null)
                {
                    manager.SetVisible(this);
                }
            }
        }

        [Category("+INFO"), TemplateIgnore, Browsable(true)]
        public string BeforeBatchingDataInfo
        {
            get { return BeforeBatchingDataInfoInternal; }
        }

        [Category("+INFO")]
        [TemplateIgnore]
        [Browsable(true)]
        public string AfterBatchingDataInfo
        {
            get { return AfterBatchingDataInfoInternal; }
        }
    }
}
