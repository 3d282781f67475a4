/*
 * Disables the mesh components found beneath a game object while a collector on that object is
 * active, and re-enables them once no active collector still claims them. Each collector forwards
 * its activation and deactivation to one global manager. At registration the manager stores a
 * snapshot of the collector's non-null descendant meshes, disables them, and counts how many
 * collectors claim each one. Unregistering releases that stored snapshot rather than searching
 * again, so meshes added under the object later are never touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Components.Graphics._3D
{
    [KeepInHeadlessMode(false),Component("Graphics/MeshComponentCollector")]
    public class MeshComponentCollector : Component
    {
        /// <summary>
        /// Activation and deactivation are the only registration triggers. If no manager exists at
        /// that moment, the call does nothing and is not retried.
        /// </summary>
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
            MeshComponentManager mcm = MeshComponentManager.GetInstance();

            if (mcm != null)
            {
                mcm.Register(this);
            }
        }

        private void Unregister()
        {
            MeshComponentManager mcm = MeshComponentManager.GetInstance();
            if (mcm != null)
            {
                mcm.Unregister(this);
            }
        }
    }

    [KeepInHeadlessMode(false), Component("Graphics/MeshComponentManager")]
    public class MeshComponentManager : Component
    {
        /// <summary>
        /// Looks up the manager on the current world, and callers check the result for null before
        /// using it.
        /// </summary>
        public static MeshComponentManager GetInstance() => GameApplication.Instance.World.GetGlobalComponent<MeshComponentManager>();

        public void Register(MeshComponentCollector mcc)
        {
            if (!RegisteredUnitBatchingComponentSet.ContainsKey(mcc))
            {
                // Only the meshes present right now are stored, and null entries are dropped so
                // the loops below can use each entry directly.
                MeshComponent[] meshComponentArray = mcc.GameObject.FindAllDecendantsComponents<MeshComponent>().ToArray().Where(x => x != null).ToArray();
                RegisteredUnitBatchingComponentSet[mcc] = meshComponentArray;
                foreach (MeshComponent mc in meshComponentArray)
                {
                    // A mesh enters the count map only if it is enabled when first claimed, so one
                    // that is already disabled is skipped and never re-enabled here. A mesh
                    // already in the map just gains another claim; for example, a mesh under two
                    // collectors reaches a count of 2.
                    if (!MeshComponentToCountMap.ContainsKey(mc))
                    {
                        if (mc.Enabled)
                        {
                            MeshComponentToCountMap[mc] = 1;
                            mc.Enabled = false;
                        }
                    }
                    else
                    {
                        MeshComponentToCountMap[mc]++;
                    }
                }
            }
        }

        public void Unregister(MeshComponentCollector mcc)
        {
            if (RegisteredUnitBatchingComponentSet.ContainsKey(mcc))
            {
                MeshComponent[] meshComponentsToDelete = RegisteredUnitBatchingComponentSet[mcc];
                foreach (MeshComponent mc in meshComponentsToDelete)
                {
                    if (MeshComponentToCountMap.ContainsKey(mc))
                    {
                        // Continuing the example, the first collector to leave drops the count to
                        // 1 and the mesh stays disabled. The second drops it to 0, which removes
                        // the entry and re-enables the mesh unless it was destroyed in the
                        // meantime.
                        MeshComponentToCountMap[mc]--;
                        if (MeshComponentToCountMap[mc] == 0)
                        {
                            MeshComponentToCountMap.Remove(mc);
                            if (!mc.Destroyed)
                            {
                                mc.Enabled = true;
                            }
                        }
                    }
                }
                RegisteredUnitBatchingComponentSet.Remove(mcc);
            }
        }

        /// <summary>
        /// Returns the stored snapshot array itself rather than a copy, or an empty array for a
        /// collector that is not registered.
        /// </summary>
        public MeshComponent[] GetMeshComponentArray(MeshComponentCollector mcc)
        {
            if (RegisteredUnitBatchingComponentSet.ContainsKey(mcc))
            {
                return RegisteredUnitBatchingComponentSet[mcc];
            }

            return Array.Empty<MeshComponent>();
        }

        /// <summary>
        /// Maps each registered collector to its snapshot, and presence here is what turns a
        /// repeated Register call into a no-op.
        /// </summary>
        private Dictionary<MeshComponentCollector, MeshComponent[]> RegisteredUnitBatchingComponentSet = new Dictionary<MeshComponentCollector, MeshComponent[]>();
        /// <summary>
        /// Holds how many registered collectors claim each disabled mesh, and an entry exists only
        /// while its count is at least 1.
        /// </summary>
        private Dictionary<MeshComponent, int> MeshComponentToCountMap = new Dictionary<MeshComponent, int>();
    }
}
