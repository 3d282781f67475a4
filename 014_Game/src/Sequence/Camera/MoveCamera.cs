/*
 * Moves and zooms an isometric camera from a sequence, either by offsets or to absolute targets.
 * Run finds an IsoCameraBehavior on the script owner or on the world's main camera. It computes a
 * destination X, Z and magnification from whichever parameters are connected. With a positive time
 * it starts eased transitions on the behavior; otherwise it sets the camera at once. The Bezier
 * control points x1/z1 and x2/z2 shape every transition it starts.
 */
using System;
using Ixtarex.Util;
using Ixtarex.Engine;
using Ixtarex.Sequences;

using Game.Components.Gameplay;

namespace Game.Sequence.Camera
{
    [SequenceBlock("Move Camera", "Action/Camera")]
    public class MoveCamera : ActionBlock
    {
        #region Members
        [BlockProperty]
        public float x1 { get; set; } = 0f;
        [BlockProperty]
        public float z1 { get; set; } = 0f;

        [BlockProperty]
        public float x2 { get; set; } = 1f;
        [BlockProperty]
        public float z2 { get; set; } = 1f;
        [BlockProperty]
        public float time { get; set; } = 0f;
        [BlockProperty]
        public bool interruptible { get; set; } = true;

        /// <summary>
        /// Read only in OnCameraUpdate, which samples it at the elapsed fraction of time.
        /// </summary>
        protected CubicBezier interpol;

        protected float curTime = 0.0f;

        protected Connection inConnection;
        protected Connection outConnection;
        protected Connection positionConnectionX;
        protected Connection positionConnectionZ;
        protected Connection zoomConnection;

        /// <summary>
        /// False means the parameters are offsets from the current camera; true means they are
        /// world targets.
        /// </summary>
        protected SequenceProperty<bool> isAbsolute;
        #endregion
        public MoveCamera()
        {
            Text = "Move Camera";

            inConnection = AddInput("in");
            outConnection = AddOutput("out");
            positionConnectionX = AddParameter("PositionX", typeof(float));
            positionConnectionZ = AddParameter("PositionZ", typeof(float));
            zoomConnection = AddParameter("Zoom", typeof(float));

            isAbsolute = AddProperty<bool>("IsAbsolute", true);
            isAbsolute.DefaultValue = false;
        }

        #region Methods
        public override void Init()
        {
            base.Init();
        }

        public override void Init(IScriptContext context)
        {
        }

        public override void OnStop(IScriptContext context)
        {
            base.OnStop(context);
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // The owner's object is tried first; the main camera is the fallback.
            GameObject go = context.GetScriptOwner().GetGameObject() as GameObject;
            IsoCameraBehavior cb = go.GetComponent<IsoCameraBehavior>();

            if(cb == null)
            {
                go = go.World.MainCamera.GameObject;
                cb = go.GetComponent<IsoCameraBehavior>();

                if(cb == null)
                {
                    // With no camera behavior found, Run returns without setting the out
                    // connection.
                    return;
                }
            }

            Vector2 offset = Vector2.Zero;

            float zoom = 0.0f;
            float dstX = 0f;
            float dstZ = 0f;

            // Current magnification; it is the start value for a zoom transition and the base for
            // a relative zoom.
            float currZoom = go.GetComponent<CameraComponent>().Magnification;

            bool isAbs = isAbsolute.ImmediateValue;

            // A connected parameter supplies the destination and resets that channel's transition.
            // An unconnected one keeps the current value in absolute mode, or stays 0 in relative
            // mode, which means no offset.
            if(positionConnectionX.Connected)
            {
                dstX = (float)positionConnectionX.GetValue(context);
                cb.cameraPanXTransition.Reset(false);
            }
            else if(isAbs)
            {
                dstX = go.WorldPosition.X;
            }

            if(positionConnectionZ.Connected)
            {
                dstZ = (float)positionConnectionZ.GetValue(context);
                cb.cameraPanZTransition.Reset(false);
            }
            else if(isAbs)
            {
                dstZ = go.WorldPosition.Z;
            }

            if(zoomConnection.Connected)
            {
                zoom = (float)zoomConnection.GetValue(context);
                cb.cameraZoomTransition.Reset(false);
            }
            else if(isAbs)
            {
                zoom = currZoom;
            }

            // Relative mode adds the offsets to the current state. Example: camera X 10 with
            // PositionX 5 gives dstX 15; an unconnected Z gives dstZ equal to the current Z.
            if(!isAbs)
            {
                dstX += go.WorldPosition.X;
                dstZ += go.WorldPosition.Z;
                zoom += currZoom;
            }
            else
            {
                // In absolute mode the target is a ground point the camera should look at. A ray
                // 1000 units along the camera's forward is intersected with the Y=0 plane to find
                // the current look-at point. The camera is then shifted by the gap between the two
                // points, keeping its height and angle. Example: camera at (0,10,-10) looking at
                // (0,0,0) with target (5,0,3) moves to (5,10,-7).
                Vector3 target = new Vector3(dstX, 0f, dstZ);
                Vector3 forward = Vector3.Front;
                forward = go.WorldRotation * forward;
                Plane ground = Plane.FromPointNormal(new Vector3(0f, 0f, 0f), Vector3.Up);
                Line3 ray = new Line3(go.WorldPosition, go.WorldPosition + forward * 1000f);
                Vector3 lookAt = ground.IntersectWithLine(ray);
                // Zeroing Y keeps target minus lookAt horizontal, so the camera height never
                // changes.
                lookAt.Y = 0f;
                Vector3 newPosition = go.WorldPosition + (target - lookAt);
                dstX = newPosition.X;
                dstZ = newPosition.Z;
            }

            // Only connected channels get a transition. Each starts from the current position or
            // zoom and runs for time seconds.
            if(time > 0.0f)
            {
                Vector2 _v1 = new Vector2(x1, z1);
                Vector2 _v2 = new Vector2(x2, z2);

                if (positionConnectionX.Connected)
                    cb.cameraPanXTransition.StartTransition(go.WorldPosition.X, dstX, time,
                        _v1, _v2, interruptible);

                if (positionConnectionZ.Connected)
                    cb.cameraPanZTransition.StartTransition(go.WorldPosition.Z, dstZ, time,
                        _v1, _v2, interruptible);

                if (zoomConnection.Connected)
                    cb.cameraZoomTransition.StartTransition(currZoom, zoom, time, _v1, _v2, interruptible);
            }
            else
            {
                // The instant move is blocked only by a running, non-interruptible X pan; Z and
                // zoom transitions are not checked.
                if(!cb.cameraPanXTransition.IsRunning || cb.cameraPanXTransition.Interruptible)
                {
                    cb.SetMoveZoom(dstX, dstZ, zoom);
                }
            }

            // Clamping runs after both branches, so instant moves are clamped here.
            cb.Clamp();
            // Success is reported at once, before any started transition finishes.
            result.Set(outConnection, BehaviorTreeFlowResult.Success);
        }

        private void OnCameraUpdate(object sender, System.EventArgs e)
        {
            IsoCameraBehavior cameraBehavior = sender as IsoCameraBehavior;

            float _dt = cameraBehavior.World.DeltaTime.Seconds;

            // curTime collects world delta seconds, so _time reaches 1 after time seconds.
            curTime += _dt;

            float _time = curTime / time;

            Vector2 _ret = interpol.GetValue(_time);
        }
        #endregion
    }
}
