/*
 * Links a game object's mesh to the GenericBatchingManager singleton: activation registers the
 * collector and deactivation unregisters it, and both do nothing when no manager instance exists.
 * Each call to OnUpdatePositionInternal compares the object's world transform with the one stored
 * on the previous call. When they differ, it passes this collector's mapped data to the manager's
 * TransferData.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.Input;
using Game.Utils;
using System.Runtime.CompilerServices;

namespace Game.Components.Graphics._3D
{
    [Component("Graphics/Generic Batching Collector")]
    [KeepInHeadlessMode(false)]
    public class GenericBatchingCollector : MeshComponentCollector, SafeAccessMapping<GenericBatchingCollector, GenericBatchingManager.GenericBatchingCollectorData>.IKey
    {
        #region SafeAccessMapping

        /// <summary>
        /// Explicit interface implementation, so the registry is reached only through an IKey cast,
        /// as OnUpdatePositionInternal does.
        /// </summary>
        SafeAccessMapping<GenericBatchingCollector, GenericBatchingManager.GenericBatchingCollectorData>.AccessRegistry SafeAccessMapping<GenericBatchingCollector, GenericBatchingManager.GenericBatchingCollectorData>.IKey.REG { get; set; }

        private void Register() { GenericBatchingManager.GetInstance()?.Register(this); }

        private void Unregister() { GenericBatchingManager.GetInstance()?.Unregister(this); }

        /// <summary>
        /// Returns false rather than throwing when no manager instance exists.
        /// </summary>
        private bool IsRegistered() { return GenericBatchingManager.GetInstance()?.IsRegistered(this) ?? false; }

        #endregion SafeAccessMapping

        #region ComponentCollector impl

        public override void OnActivate()
        {
            base.OnActivate();
            Register();
        }

        public override void OnDeactivate()
        {
            Unregister();
        }

        #endregion ComponentCollector impl

        #region Transform update

        /// <summary>
        /// Starts with NaN translation and scale, so the first active update sees a change and
        /// pushes data once.
        /// </summary>
        private Transform m_cLastWorldTransform = GetUnitializedTransform();

        public void OnUpdatePositionInternal()
        {
            // No need to update if Component is inactive
            if (Active)
            {
                bool bTransformChanged = false;

                // Compares the whole transform, so a change in translation, scale or rotation
                // triggers a transfer.
                bTransformChanged = !GameObject.WorldTransform.Equals(m_cLastWorldTransform);

                // Stored after comparing, so the next call compares against this call's transform.
                m_cLastWorldTransform = GameObject.WorldTransform;

                // Update batch position
                if (bTransformChanged)
                {
                    // Only runs for active components whose transform changed, which limits how
                    // often data is transferred.
                    GenericBatchingManager.GetInstance().TransferData(((SafeAccessMapping<GenericBatchingCollector, GenericBatchingManager.GenericBatchingCollectorData>.IKey)this).REG.V);
                }
            }
        }

        // we keep them in an unitialized state first so that all GenericBatchingCollectors will have a chance to have the transform changed
        private static Transform GetUnitializedTransform()
        {
            return new Transform()
            {
                Translation = Ixtarex.Engine.Vector3.NaN,
                Scale = Ixtarex.Engine.Vector3.NaN,
                Rotation = Ixtarex.Engine.Quaternion.Identity
            };
        }
        #endregion Transform update
    }
}
