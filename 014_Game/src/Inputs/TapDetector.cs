/*
 * Runs a per-frame state machine that turns one pressed InputAction into single-tap and double-tap
 * events. OnUpdate must be called every frame with the elapsed seconds and that frame's pointer
 * move in pixels; TouchTimeSec measures the time spent in the current state. A single tap fires
 * only after MaxDoubleTouchDelay has passed with no second press, so it arrives late by that
 * delay. A press that moves too far or is held too long sends the machine to Invalid until the
 * finger lifts. A layout's interactable selection resets it.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.Input;
using Game.Extensions;

namespace Game.Inputs
{
    public class TapDetector
    {
        public event EventHandler OnTap;
        public event EventHandler OnDoubleTap;
        /// <summary>
        /// Ground-plane point of the first press. It is set only when both PosX and PosY were
        /// given.
        /// </summary>
        public Vector3 StartPos { get; private set; }

        protected readonly InputAction Touch;
        protected readonly InputAction PosX, PosY;
        /// <summary>
        /// Both limits are in seconds and are compared against TouchTimeSec.
        /// </summary>
        public float MaxTouchHold = 0.2f;
        public float MaxDoubleTouchDelay = 0.2f;

        protected enum TouchState
        {
            NoTouch,
            FirstTouch,
            BetweenFirstSecond,
            SecondTouch,
            Invalid
        }

        protected TouchState CurrentState = TouchState.NoTouch;
        protected float TouchTimeSec;

        public TapDetector(InputAction touch, InputAction posX = null, InputAction posY = null, Game.Components.Gameplay.LayoutManagement layout = null)
        {
            this.Touch = touch;
            this.PosX = posX;
            this.PosY = posY;
            if (layout != null)
                layout.OnInteractableSelected += Interactive;
        }

        public virtual void OnUpdate(float dtSec, Vector2 move)
        {
            // Grows on every call and is set back to 0 at each timed transition, so each state
            // measures its own time.
            TouchTimeSec += dtSec;
            switch (this.CurrentState)
            {
                case TouchState.NoTouch: //stable: wait for touch
                    if (this.Touch.IsPressed)
                    {
                        TouchTimeSec = 0;
                        if (this.PosX != null && this.PosY != null)
                        {
                            var v = new Vector2((float)this.PosX.Value, (float)this.PosY.Value);
                            this.StartPos = v.ToIsometricPos();
                        }
                        this.CurrentState = TouchState.FirstTouch;
                    }
                    break;

                case TouchState.FirstTouch: //check that tap is valid (no drag for more than 4 pixels and no holding for more than MaxTouchHold)
                    // LengthSq > 16 means a move longer than 4 pixels in this call. A move of
                    // (3,3) has LengthSq 18 and is invalid; a move of (2,3) has 13 and passes.
                    bool invalidTouch = move.LengthSq > 16 || TouchTimeSec > this.MaxTouchHold; //move length is absolute in pixels, don't use dt
                    if (invalidTouch)
                    {
                        this.CurrentState = TouchState.Invalid;
                    }
                    else if (!this.Touch.IsPressed) //first was valid tap, waiting for double tap or death
                    {
                        this.CurrentState = TouchState.BetweenFirstSecond;
                        TouchTimeSec = 0;
                    }
                    break;

                case TouchState.BetweenFirstSecond:
                    // With the default 0.2 s, a release followed by more than 0.2 s without a
                    // press fires OnTap.
                    if (!this.Touch.IsPressed && TouchTimeSec > this.MaxDoubleTouchDelay)
                    {
                        OnTap?.Invoke(this, EventArgs.Empty);
                        this.CurrentState = TouchState.NoTouch;
                    }
                    else if (this.Touch.IsPressed)
                    {
                        // A second press does not update StartPos, so it still holds the first
                        // press point.
                        this.CurrentState = TouchState.SecondTouch;
                        TouchTimeSec = 0;
                    }
                    break;

                case TouchState.SecondTouch:
                    bool invalidDoubleTouch = move.LengthSq > 16 || TouchTimeSec > this.MaxTouchHold; //move length is absolute in pixels, don't use dt
                    if (invalidDoubleTouch)
                    {
                        this.CurrentState = TouchState.Invalid;
                    }
                    else if (!this.Touch.IsPressed)
                    {
                        // A valid second release fires only OnDoubleTap; no OnTap is raised for
                        // that pair.
                        OnDoubleTap?.Invoke(this, EventArgs.Empty);
                        this.CurrentState = TouchState.NoTouch;
                    }
                    break;

                case TouchState.Invalid: //wait for finger to let go, then reset state
                    if (!this.Touch.IsPressed)
                    {
                        this.CurrentState = TouchState.NoTouch;
                    }
                    break;
            }
        }

        protected void Interactive(Game.Components.Gameplay.Utils.InteractableComponent b)
        {
            // Any non-null selection drops the current gesture. If the finger is still down, the
            // next OnUpdate sees the press and starts a new first touch.
            if (b != null) Reset();
        }

        public void Reset()
        {
            // TouchTimeSec is not cleared here; the next press sets it to 0.
            this.CurrentState = TouchState.NoTouch;
        }

    }
}
