using System;
using System.Linq;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.Engine
{
    /// <summary>
	/// A structure representing the result of a line collision with a physics object.
	/// </summary>
	public struct CollisionResult
    {
        /// <summary>
        /// Whether a collision occured or not.
        /// </summary>
        public bool Collided;
        /// <summary>
        /// If there was a collision, the distance along the line from the start point to the collision point.
        /// </summary>
        public float Distance;
        /// <summary>
        /// If there was a collision, the collision point.
        /// </summary>
        public Vector3 CollisionPoint;
        /// <summary>
        /// If there was a collision, the collision surface normal.
        /// </summary>
        public Vector3 CollisionNormal;

        /// <summary>
        /// CollideWithLine on the axis box collider below never sets this, so it stays at its
        /// default there.
        /// </summary>
        public Vector3 NearestVertex;

        /// <summary>
        /// If there was a collision, the physics material on the colliding object.
        /// </summary>
        public Component PhysicsMaterial;

        /// <summary>
        /// If there was a collision, the colliding object.
        /// </summary>
        public ICollider Collider;

        /// <summary>
        /// Returns a CollisionResult structure with no collision.
        /// </summary>
        public static readonly CollisionResult False = new CollisionResult
        {
            Collided = false,
        };
    }

    /// <summary>
    /// <para>Component that acts as a legacy axis aligned box collider.</para>
    /// </summary>
    [Component("Physics/Legacy/Legacy Axis Box Collider", enabled: false)]
    [KeepInHeadlessMode(true)]
    public class LegacyAxisBoxColliderComponent : LegacyColliderComponent
    {
        /// <summary>
        /// Creates the legacy axis box collider.
        /// </summary>
        public LegacyAxisBoxColliderComponent()
        {
        }
        /// <summary>
        /// Fitting runs after the base creation step and is subject to the conditions in
        /// InitializeBoxToMeshes.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            InitializeBoxToMeshes();
        }

        /// <summary>
        /// Collides the axis box collider with a given line.
        /// </summary>
        /// <param name="line">The line to collide with.</param>
        /// <returns>The result of the collision.</returns>
        public override CollisionResult CollideWithLine(Line3 line)
        {
            // Without a MeshComponent, the local AxisBox is only moved by the world position. The
            // GameObject's rotation and scale are not applied.
            var worldAxisBox = this.MeshComponent != null
               ? this.MeshComponent.WorldBoundingBox
               : AxisBox.Translate(this.GameObject.WorldPosition);
            // Only p1 is reported and p2 is discarded. Distance, CollisionNormal and
            // PhysicsMaterial keep their default values.
            if (worldAxisBox.IntersectsWithSegment(line, out var p1, out var p2))
            {
                return new CollisionResult
                {
                    Collided = true,
                    CollisionPoint = p1,
                    Collider = this,
                };
            }
            return CollisionResult.False;
        }

        /// <summary>
        /// The box is fitted only in the editor, and only when there is no template and no template
        /// override. This keeps a box that came from a template or was already overridden from
        /// being replaced.
        /// </summary>
        private void InitializeBoxToMeshes()
        {
            // do this in the editor only, when you are setting or changing a template,
            // but use the GetTemplateOverrides as a safety measure.
            if (MainLoop.IsEditor 
                && Template == null
                && !GetTemplateOverrides().Any())
            {
                var (hasMesh, box) = GameObject.FitBoxToMeshes();
                // When no mesh is found, AxisBox keeps its current value.
                if (hasMesh)
                {
                    AxisBox = box;
                    SetTemplateOverride(nameof(AxisBox), true);
                }

            }
        }
        /// <summary>
        /// Sets this axis box to empty, which shrinks it to the MeshComponent's position (or the GameObject's position if there is not mesh component).
        /// </summary>
        [Verb("Set as Empty")]
        public void Empty()
        {
            AxisBox = Ixtarex.Engine.AxisBox3.Empty;
        }

        /// <summary>
        /// Local space axis box.
        /// </summary>
        public AxisBox3 AxisBox { get; set; }

        /// <summary>
        /// If set, the axis box will automatically track the size of the given mesh component.
        /// </summary>
        public MeshComponent MeshComponent { get; set; }
    }
}
