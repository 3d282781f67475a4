/*
 * Lists the active, statically batchable mesh components that GameObject.AllComponents returns for
 * this tag's GameObject, minus those claimed by other active lightmap tags found in the same list.
 * Each other tag's own MeshComponents is read recursively and subtracted, so a mesh belongs to the
 * tag it is listed under whose own list still holds it.
 */
namespace Ixtarex.Engine
{
    using global::System.Collections.Generic;
    using global::System.Linq;

    public abstract class BaseTagLightmapComponent : TagComponent
    {
        public IEnumerable<MeshComponent> MeshComponents
        {
            get
            {
                // The query is lazy, so each Except below only stacks onto it and nothing is
                // enumerated until Any or the caller reads it.
                var result = GameObject.AllComponents.OfType<MeshComponent>().Where(m => m.Active && m.GetStaticallyBatchable(false));
                BaseTagLightmapComponent topIgnored = null;
                foreach (var tip in GameObject.AllComponents.OfType<BaseTagLightmapComponent>())
                {
                    if (tip.Active)
                    {
                        // Only the first active tag met on this same GameObject counts; any later
                        // one there is skipped, so the first of two tags on one object wins.
                        if (tip.GameObject == GameObject)
                        {
                            // 2 BaseTagLightmapComponent (current and other) on same the GameObject, do not look at the other
                            if (topIgnored != null)
                            {
                                continue;
                            }
                            topIgnored = tip;
                        }
                        if (tip != this)
                        {
                            var superResult = tip.MeshComponents;
                            result = result.Except(superResult);
                            // Once nothing is left, further subtraction cannot add meshes back, so
                            // the loop stops early.
                            if (result.Any() == false)
                            {
                                return result;
                            }
                        }
                    }
                }
                return result;
            }
        }
    }
}
