/*
 * Turns drag and pinch gestures, and in the editor also mouse-wheel input, over a rectangular area
 * into moves and zooms of an OrbitCameraBehavior. Handlers are attached when the control is added
 * to the stage and detached when it is removed, so input reaches the camera only while the control
 * is on stage. Each handler does nothing while Enabled is false or OrbitCamera is unset.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Controls;
using System;
using UserInterface.Utilities;
using Game.Components.Gameplay;
using Ixtarex.Aspects;

namespace UserInterface.Widgets
{
    public class OrbitCameraController : Control, IFastAccess
    {
        private GestureDetector _gesture;
        public OrbitCameraBehavior OrbitCamera { get; set; }
        public bool Enabled { get; set; } = true;
        
        private float _mouseWheelFudgeFactor;
        
        public OrbitCameraController(float width, float height, float friction, float smoothing, float mouseWheelFudgeFactor)
        {
            _mouseWheelFudgeFactor = mouseWheelFudgeFactor;
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);

            var hitBox = Draw.DrawRectangle(width, height);
            // The rectangle stays practically invisible while still covering the full bounds, and
            // it takes no mouse input itself.
            hitBox.Alpha = 0.00001f;
            hitBox.MouseEnabled = hitBox.MouseChildren = false;
            
            AddChild(hitBox);

            _gesture = new GestureDetector(this);
            _gesture.Friction = friction;
            _gesture.Smoothing = smoothing;

            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
        }

        private void OnAdded(object sender, EventArgs e)
        {
            if(MainLoop.IsEditor)
            {
                Stage.World.GetApplicationSystem<InputManager>().OnInputReceived += OnInput;
            }
            _gesture.Update += OnGestureUpdate;
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            if (MainLoop.IsEditor)
            {
                // This uses the same editor check as OnAdded so that the unsubscribe matches the
                // subscribe.
                Stage.World.GetApplicationSystem<InputManager>().OnInputReceived -= OnInput;
            }
            _gesture.Update -= OnGestureUpdate;
        }

        private void OnGestureUpdate(object sender, TransformInputEventArgs e)
        {
            if (Enabled && OrbitCamera != null)
            {
                // The amounts are read from the detector, not from the event arguments.
                OrbitCamera.Move(_gesture.Dx, _gesture.Dy);
                OrbitCamera.Zoom(_gesture.DeltaScale);
            }
        }
        
        private void OnInput(IInputDevice obj)
        {
            if (Enabled && OrbitCamera != null)
            {
                // This runs for any input event and reads the mouse wheel each time: a wheel value
                // of 1 with a factor of 0.1 zooms by 0.1.
                OrbitCamera.Zoom(Stage.World.GetApplicationSystem<InputManager>().Mouse.Wheel * _mouseWheelFudgeFactor);
            }
        }
    }
}
