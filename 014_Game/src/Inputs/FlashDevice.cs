/*
 * Turns touch events from the Flash UI into ten float channels: a pressed flag plus delta and
 * absolute X/Y for each of two touches. Actions register on a channel through Binding.Bind, and
 * UpdateBindings pushes a value to every action on that channel. The OnTouch handlers keep up to
 * two touches in the touches array, matched by TouchID, and push values right away; each of them
 * raises InputReceived first. Dispatch, called every frame, zeroes the delta channels unless a
 * move arrived since the previous Dispatch.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.Input;
using Ixtarex.Engine.UI.Flash.Display;

namespace Game.Inputs
{
    // Map Flash input to a simpler models involving buttons
    // we have Touch0, Touch1 to receive events and produce some "buttons" that can be bound to new InputActions (usually in CursorComponent)

    public class FlashDevice : IInputDevice
    {
        public enum InputSource
        {
            Touch0,
            Touch0DeltaX,
            Touch0DeltaY,
            Touch0AbsX,
            Touch0AbsY,
            Touch1,
            Touch1DeltaX,
            Touch1DeltaY,
            Touch1AbsX,
            Touch1AbsY
        }

        /// <summary>
        /// Keeps the previous position next to the current one so that each move can report a
        /// per-event delta.
        /// </summary>
        protected class Touch
        {
            public Vector2 Pos;
            public Vector2 LastPos;
            public int TouchOrder;
            public int TouchID;
        }

        public class Binding : IInputSourceBinding
        {
            /// <summary>
            /// Receives the channel value: 1 or 0 for pressed channels, stage coordinates for the
            /// axes.
            /// </summary>
            public Action<float> Action;
            protected InputSource bindingLocation;
            protected FlashDevice device;

            public Binding(InputSource s)
            {
                this.bindingLocation = s;
            }

            public void Bind(IInputDevice device, Action<float> action)
            {
                // Binding to any other device type does nothing.
                if (device is FlashDevice flashDevice)
                {
                    this.Action = action;
                    this.device = flashDevice;
                    // AddBinding does not check for duplicates, so binding the same object twice
                    // means its action runs twice per update.
                    flashDevice.AddBinding(this.bindingLocation, this);
                }
            }

            public void UnbindAll()
            {
                // Removes the binding only from the device it was last bound to, and does nothing
                // if it was never bound.
                this.device?.RemoveBinding(this.bindingLocation, this);
            }
        }

        /// <summary>
        /// Lists are created on first AddBinding, so channels with no bindings have no entry.
        /// </summary>
        protected Dictionary<InputSource, List<Binding>> registeredBindings = new Dictionary<InputSource, List<Binding>>();
        /// <summary>
        /// Slot 0 and slot 1 for the two touches; null means the slot is free.
        /// </summary>
        protected Touch[] touches = new Touch[2];
        /// <summary>
        /// Set by OnTouchMoved and cleared by the next Dispatch.
        /// </summary>
        protected bool movedLastFrame = false;

        public event EventHandler InputReceived;

        public FlashDevice()
        {
        }

        public void Dispatch(Time dt)
        {
            // Example: a move followed by a Dispatch keeps that move's deltas for this frame. The
            // next Dispatch with no move in between sends 0.
            if (movedLastFrame == true)  //if we moved last frame, deltas are non zero and should be kept until we do Dispatch when no action happened yet in current frame
            {
                movedLastFrame = false;
                return;
            }
            UpdateBindings(InputSource.Touch0DeltaX, 0);
            UpdateBindings(InputSource.Touch0DeltaY, 0);
            UpdateBindings(InputSource.Touch1DeltaX, 0);
            UpdateBindings(InputSource.Touch1DeltaY, 0);
        }

        public bool IsConnected { get => true; }

        public void OnTouchStarted(TouchEventArgs param)
        {
            this.InputReceived?.Invoke(this, EventArgs.Empty);
            // Slot 0 is filled when it is empty, and also when both slots are taken, in which case
            // the new touch overwrites slot 0. Otherwise the new touch goes to slot 1.
            if (this.touches[0] == null || this.touches[1] != null)
            {
                this.touches[0] = new Touch()
                {
                    Pos = param.StagePos,
                    LastPos = param.StagePos,
                    TouchOrder = 0,
                    TouchID = param.TouchID
                };

                this.UpdateBindings(InputSource.Touch0, 1);
                // Deltas start at 0 so that a new touch never reports the motion of an earlier
                // one.
                this.UpdateBindings(InputSource.Touch0DeltaX, 0);
                this.UpdateBindings(InputSource.Touch0DeltaY, 0);
                this.UpdateBindings(InputSource.Touch0AbsX, param.StagePos.X);
                this.UpdateBindings(InputSource.Touch0AbsY, param.StagePos.Y);
            }
            else if (this.touches[0].TouchID != param.TouchID)
            {
                this.touches[1] = new Touch()
                {
                    Pos = param.StagePos,
                    LastPos = param.StagePos,
                    TouchOrder = 0,
                    TouchID = param.TouchID
                };

                this.UpdateBindings(InputSource.Touch1, 1);
                this.UpdateBindings(InputSource.Touch1DeltaX, 0);
                this.UpdateBindings(InputSource.Touch1DeltaY, 0);
                this.UpdateBindings(InputSource.Touch1AbsX, param.StagePos.X);
                this.UpdateBindings(InputSource.Touch1AbsY, param.StagePos.Y);
            }
        }

        protected void UpdateBindings(InputSource s, float newVal)
        {
            if (registeredBindings.TryGetValue(s, out List<Binding> b))
            {
                // Invokes every binding on the channel, in the order they were added.
                b.ForEach(x => x.Action.Invoke(newVal));
            }
        }

        public void ResetBindings()
        {
            if (this.touches[0] != null)
            {
                // Sends synthetic end events so that bound actions see a release (0) and the slots
                // are freed.
                OnTouchEnded(new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, this.touches[0].TouchID, false, new Vector2(), new Vector2()));
            }
            if (this.touches[1] != null)
            {
                OnTouchEnded(new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, this.touches[1].TouchID, false, new Vector2(), new Vector2()));
            }
        }

        public void OnTouchMoved(TouchEventArgs param)
        {
            this.InputReceived?.Invoke(this, EventArgs.Empty);
            Touch t = null;
            // Moves with an unknown TouchID are ignored. The delta is the new stage position minus
            // the previous one, so X going from 100 to 104 sends 4.
            if (this.touches[0] != null && param.TouchID == this.touches[0].TouchID)
            {
                t = this.touches[0];
                t.LastPos = t.Pos;
                t.Pos = param.StagePos;

                this.UpdateBindings(InputSource.Touch0DeltaX, t.Pos.X - t.LastPos.X);
                this.UpdateBindings(InputSource.Touch0DeltaY, t.Pos.Y - t.LastPos.Y);
                this.UpdateBindings(InputSource.Touch0AbsX, t.Pos.X);
                this.UpdateBindings(InputSource.Touch0AbsY, t.Pos.Y);
                this.movedLastFrame = true;
            }
            else if (this.touches[1] != null && param.TouchID == this.touches[1].TouchID)
            {
                t = this.touches[1];
                t.LastPos = t.Pos;
                t.Pos = param.StagePos;

                this.UpdateBindings(InputSource.Touch1DeltaX, t.Pos.X - t.LastPos.X);
                this.UpdateBindings(InputSource.Touch1DeltaY, t.Pos.Y - t.LastPos.Y);
                this.UpdateBindings(InputSource.Touch1AbsX, t.Pos.X);
                this.UpdateBindings(InputSource.Touch1AbsY, t.Pos.Y);
                this.movedLastFrame = true;
            }
        }

        public void OnTouchEnded(TouchEventArgs param)
        {
            //remove touch
            this.InputReceived?.Invoke(this, EventArgs.Empty);
            // The two slots are checked separately. Ending a touch sends 0 on its pressed channel
            // but leaves the deltas for Dispatch to clear.
            if (this.touches[0] != null && param.TouchID == this.touches[0].TouchID)
            {
                this.UpdateBindings(InputSource.Touch0, 0);
                this.touches[0] = null;
            }

            if (this.touches[1] != null && param.TouchID == this.touches[1].TouchID)
            {
                this.UpdateBindings(InputSource.Touch1, 0);
                this.touches[1] = null;
            }
        }

        public void AddBinding(InputSource s, Binding b)
        {
            if (!registeredBindings.TryGetValue(s, out List<Binding> l))
            {
                l = new List<Binding>();
                registeredBindings[s] = l;
            }
            registeredBindings[s].Add(b);
        }

        /// <summary>
        /// Does nothing if the channel has no list or the binding is not in it.
        /// </summary>
        public void RemoveBinding(InputSource s, Binding b)
        {
            if (registeredBindings.TryGetValue(s, out List<Binding> l))
            {
                l.Remove(b);
            }
        }

    }
}
