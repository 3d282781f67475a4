/*
 * Editor-only helper that snaps an object onto nearby geometry whenever its local position
 * changes. It casts a line through the object, oriented by the sprite camera-facing rotation
 * combined with the object's world rotation. It moves the object just off the surface it hits, or
 * sets Y to zero when nothing is hit.
 */
using Game.Components.Graphics._2D;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Linq;

namespace Game.Components.DebugUtilities
{
    [Component("Debug/", false)]
    [KeepInHeadlessMode(false)]
    [EditorOnly]
    [Aspect]
    [SendMsgRecursive]
    public class SnapToSpriteComponent : Component
    {
        [FastAccess]
        protected Vector3 lastPos;

        public override void OnEditorUpdate()
        {
            base.OnEditorUpdate();
            if (Enabled)
            {
                // lastPos is updated after snapping, so the component's own move does not trigger
                // another pass.
                if (GameObject.LocalPosition == lastPos)
                    return;

                var sam = SpriteAdvancedManager.GetInstance();
                // The segment runs from -10 to +10 along Front, rotated and centred on the
                // object's local position.
                var start = Vector3.Front * -10;
                var end = Vector3.Front * 10;
                var rot = sam.GetSpriteFaceCameraRotation() * GameObject.WorldRotation;

                Line3 line = new Line3(rot * start + GameObject.LocalPosition, rot * end + GameObject.LocalPosition);
                // Sorting by descending distance from the line's End puts the hit nearest the -10
                // start first. DefaultIfEmpty supplies CollisionResult.False so First() never
                // throws.
                var results = GameApplication.Instance.World.CollideAllWithLine(line, CollisionMask.DefaultQuery).OrderByDescending(x => (line.End - x.CollisionPoint).Length).DefaultIfEmpty(CollisionResult.False);
                if (results.First().Collided)
                {
                    // The 0.1 offset along the normal keeps the object just off the surface.
                    GameObject.LocalPosition = results.First().CollisionPoint + results.First().CollisionNormal.GetNormalized() * 0.1f;
                }
                else
                {
                    var lk = GameObject.LocalPosition;
                    lk.Y = 0;
                    GameObject.LocalPosition = lk;
                }

                lastPos = GameObject.LocalPosition;
            }
        }
    }
}
