/*
 * Drives a camera between two other cameras. StartTransition snaps this object to the source
 * camera's rotation, position and magnification, then starts curve transitions for X, Z and
 * magnification that each update applies while the owning camera is main. When the X transition
 * stops, the destination camera is made main and both references are dropped. InverseTransition
 * swaps them and reverses all three mid-flight, and named presets in Transitions supply duration
 * and control points.
 */
using Component = Ixtarex.Engine.Component;
using Game.Camera;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Ixtarex.Aspects;

namespace Game.Components.Gameplay
{
    /// <summary>
    /// A preset looked up by ID, whose P1 and P2 are passed as control points to every
    /// CameraTransition.
    /// </summary>
    public class TransitionArgs
    {
        public string ID { get; set; }
        public float Duration { get; set; } = 1.0f;
        public Vector2 P1 { get; set; } = new Vector2(0.5f,0.5f);
        public Vector2 P2 { get; set; } = new Vector2(0.5f, 0.5f);
    } 

    [KeepInHeadlessMode(false)]
    [Component("Camera/")]
    public class TransitionCameraBehavior : GameComponent
    {
        public CameraComponent ParentCamera;

        [FastAccess]
        protected CameraComponent fromRef;
        [FastAccess]
        protected CameraComponent toRef;
        public CameraComponent ToRef
        {
            get
            {
                return toRef;
            }
        }

        [FastAccess]
        public CameraTransition cameraPanXTransition = new CameraTransition();
        [FastAccess]
        public CameraTransition cameraPanZTransition = new CameraTransition();
        [FastAccess]
        public CameraTransition cameraZoomTransition = new CameraTransition();

        [FastAccess]
        [Browsable(true)]
        public List<TransitionArgs> Transitions { get; set; } = new List<TransitionArgs>();

        public override void OnStart()
        {
            base.OnStart();
            ParentCamera = GameObject.GetComponent<CameraComponent>();
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
        }

        public override void OnUpdate()
        {
            // Work happens only while a handoff is pending, because toRef is cleared once it ends.
            if (ParentCamera == null || !ParentCamera.Main || toRef == null)
                return;

            float dt = World.DeltaTime.Seconds;

            cameraPanXTransition.Run(dt);
            cameraPanZTransition.Run(dt);
            cameraZoomTransition.Run(dt);
            // The camera's current X, Z and magnification are passed as the defaults for each
            // channel.
            SetMoveZoom(cameraPanXTransition.CurrentValueOrDefault(GameObject.WorldPosition.X),
                        cameraPanZTransition.CurrentValueOrDefault(GameObject.WorldPosition.Z),
                        cameraZoomTransition.CurrentValueOrDefault(ParentCamera.Magnification));

            // Only the X transition decides when the handoff ends; the Z and zoom transitions are
            // started with the same duration and points.
            if(!cameraPanXTransition.IsRunning)
            {
                toRef.Main = true;

                // Release refs
                fromRef = null;
                toRef = null;
            }
            
        }

        public void SetMoveZoom(float x, float z, float zoom)
        {
            // Height is kept from the camera's current Y, so only X, Z and magnification move.
            Vector3 pos = new Vector3(x, ((Component)ParentCamera).GameObject.WorldPosition.Y, z);
            ((Component)ParentCamera).GameObject.WorldPosition = pos;
            ParentCamera.Magnification = zoom;
        }

        public void StartTransition(CameraComponent from, CameraComponent to, float duration, Vector2 p1, Vector2 p2)
        {
            if (ParentCamera == null)
                return;

            fromRef = from;
            toRef = to;
            
            var from_pos = ((Component)from).GameObject.WorldPosition;
            // The start point takes the destination's height, since Y is never animated
            // afterwards.
            from_pos.Y = ((Component)to).GameObject.WorldPosition.Y;
            var to_pos = ((Component)to).GameObject.WorldPosition;

            GameObject.WorldRotation = ((Component)from).GameObject.WorldRotation;
            GameObject.WorldPosition = from_pos;
            ParentCamera.Magnification = from.Magnification;
            // The projection switches to the destination's mode at the start of the transition,
            // not at the end.
            ParentCamera.IsOrthogonal = to.IsOrthogonal;

            // pass position x to cameraPanXTransition
            cameraPanXTransition.StartTransition(from_pos.X, to_pos.X, duration, p1, p2, true);
            cameraPanZTransition.StartTransition(from_pos.Z, to_pos.Z, duration, p1, p2, true);
            cameraZoomTransition.StartTransition(from.Magnification, to.Magnification, duration, p1, p2, true);

            ParentCamera.Main = true;
        }

        public void StartTransition(CameraComponent from, CameraComponent to, string id)
        {
            // An unknown ID falls back to default TransitionArgs with duration 1 and both points
            // at (0.5, 0.5).
            TransitionArgs args = Transitions.Where(t => t.ID == id).FirstOrDefault();
            if(args == null)
            {
                args = new TransitionArgs();
            }

            StartTransition(from, to, args.Duration, args.P1, args.P2);
        }

        public void InverseTransition()
        {
            // Only a running transition can be inverted, and swapping the references makes the
            // end-of-transition handoff pick the original source.
            if (ParentCamera == null || !cameraPanXTransition.IsRunning)
                return;

            var tmp = fromRef;
            fromRef = toRef;
            toRef = tmp;

            cameraPanXTransition.Reverse();
            cameraPanZTransition.Reverse();
            cameraZoomTransition.Reverse();
        }

    }
}
