using System.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Base for line-only colliders: collision against other colliders always reports nothing, so
    /// only line queries can hit.
    /// </summary>
    abstract public class LegacyColliderComponent : Component, ICollisionHandler, ICollider
    {
        protected LegacyColliderComponent()
        {
            // Creating any legacy collider sets this flag on World; nothing here clears it again.
            World.SupportsLegacyColliders = true;
        }

        /// <summary>
        /// Layer assigned to this collider.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [Ixtarex.Templates.TemplateIgnore(true)]
        public CollisionLayer CollisionLayer { get; set; }

        /// <summary>
        /// Layer assigned to this collider, but as a string.
        /// </summary>
        [Ixtarex.Util.Choice("CollisionLayerName_Values")]
        public string CollisionLayerName
        {
            get
            {
                var physics = PhysicsExtensions.GetPhysics(World);
                // Without a physics system the name reads as empty, and the layer value itself is
                // kept.
                return physics == null ? "" : physics.CollisionLayerToName(CollisionLayer);
            }
            // An unknown physics system maps every name to layer 0, so setting a name with no
            // physics resets the layer.
            set { CollisionLayer = (CollisionLayer)(PhysicsExtensions.GetPhysics(World)?.NameToCollisionLayer(value) ?? 0); }
        }

        /// <summary>
        /// Legal CollisionLayerName values.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        [System.ComponentModel.Browsable(false)]
        public System.Collections.Generic.Dictionary<string, string> CollisionLayerName_Values
        {
            // Keys and values are both the layer name; a duplicate name in Layers would throw from
            // ToDictionary.
            get { return PhysicsExtensions.GetPhysics(World)?.Layers.ToDictionary(x => x) ?? new System.Collections.Generic.Dictionary<string, string>(); }
        }

        /// <summary>
        /// Collides this collider with a line, and returns the collision result.
        /// </summary>
        /// <param name="line">The line to collide with.</param>
        /// <returns>CollisionResult</returns>
        abstract public CollisionResult CollideWithLine(Line3 line);

        /// <summary>
        /// Collides closest collider with line using specified collision mask.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="layerMask">The layer mask.</param>
        /// <returns>CollisionResult.</returns>
        public CollisionResult CollideClosestWithLine(Line3 line, CollisionMask layerMask)
        {
            // The layer is a bit index into the mask, e.g. layer 3 gives 1 << 3 = 8, which matches
            // a mask of 0b1000.
            int mask = 1 << (int)CollisionLayer;
            // A layer outside 0..31 shifts modulo 32 in C#, so layer 33 tests the same bit as
            // layer 1.
            if ((mask & (int)layerMask) != 0)
                return CollideWithLine(line);
            else
                return CollisionResult.False;
        }

        /// <summary>
        /// Checks if there is any collision with line using specified collision mask.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="layerMask">The layer mask.</param>
        /// <returns>CollisionResult.</returns>
        public bool CollideAnyWithLine(Line3 line, CollisionMask layerMask)
        {
            // Only one result can exist per collider, so "any" and "closest" are the same test
            // here.
            return CollideClosestWithLine(line, layerMask).Collided;
        }

        /// <summary>
        /// Collides all colliders with line using specified collision mask.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="layerMask">The layer mask.</param>
        /// <returns>CollisionResult.</returns>
        public System.Collections.Generic.IEnumerable<CollisionResult> CollideAllWithLine(Line3 line, CollisionMask layerMask)
        {
            // Yields at most one result, and none when the layer is masked out or nothing is hit.
            var result = CollideClosestWithLine(line, layerMask);
            if (result.Collided)
                yield return result;
        }

        /// <summary>
        /// Empty collides with collider.
        /// </summary>
        /// <param name="collider">The collider.</param>
        /// <returns>System.Collections.Generic.IEnumerable&lt;ICollider&gt;.</returns>
        System.Collections.Generic.IEnumerable<ICollider> ICollisionHandler.CollideWithCollider(ICollider collider)
        {
            return System.Linq.Enumerable.Empty<ICollider>();
        }

        /// <summary>
        /// Empty collide closest with collider.
        /// </summary>
        /// <param name="collider">The collider.</param>
        /// <param name="displacement">The displacement.</param>
        /// <returns>CollisionResult.</returns>
        CollisionResult ICollisionHandler.CollideClosestWithCollider(ICollider collider, Vector3 displacement)
        {
            return CollisionResult.False;
        }
    }
}
