/*
 * Box-shaped collider for a game object. It tests line segments against a box and, in the editor,
 * sizes its box to fit the object's meshes when it is first created. With a MeshComponent set, the
 * mesh's world bounding box is used directly. Without one, the segment is moved into object space
 * and tested against AxisBox.
 */
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine.Physics
{
    [Component("Physics/Collider/Box Collider", true)]
    [KeepInHeadlessMode(true)]
    public class BoxColliderComponent : LegacyColliderComponent, IFastAccess
    {
        protected override void OnCreate()
        {
            base.OnCreate();

            InitializeBoxToMeshes();
        }

        /// <summary>
        /// Returns the entrance point, in world space, of the segment's first crossing into the
        /// box. CollisionResult.False is returned on a miss.
        /// </summary>
        public override CollisionResult CollideWithLine(Line3 line)
        {
            Vector3 entrance, exit;

            AxisBox3 box;
            Line3 l;

            if (MeshComponent != null)
            {
                box = MeshComponent.WorldBoundingBox;
                l = line;
            }
            else
            {
                l.Start = GameObject.WorldToObject(line.Start);
                l.End = GameObject.WorldToObject(line.End);
                box = AxisBox;
            }
            
            if (box.IntersectsWithSegment(l, out entrance, out exit))
            {
                // The reported point is returned in world space; without a mesh it is moved back from
                // object coordinates.
                if (MeshComponent == null)
                    entrance = GameObject.ObjectToWorld(entrance);
                return new CollisionResult { Collided = true, CollisionPoint = entrance, Collider = this };
            }

            return CollisionResult.False;
        }

        /// <summary>
        /// Runs only in the editor, for components with no template and no template overrides. A
        /// successful fit stores the box and marks AxisBox as a template override.
        /// </summary>
        void InitializeBoxToMeshes()
        {
            if (MainLoop.IsEditor && Template == null && !this.GetTemplateOverrides().Any())
            {
                var fitResult = GameObject.FitBoxToMeshes();
                
                if (fitResult.Item1)
                {
                    AxisBox = fitResult.Item2; SetTemplateOverride((TName)"AxisBox", true);
                }
            }
        }

        [Verb("Set as Empty")]
        public void Empty()
        {
            // Replaces the box with AxisBox3.Empty; a mesh-bounds test in CollideWithLine does not
            // use it.
            AxisBox = AxisBox3.Empty;
        }

        public AxisBox3 AxisBox { get; set; }

        public MeshComponent MeshComponent { get; set; }
    }
}
