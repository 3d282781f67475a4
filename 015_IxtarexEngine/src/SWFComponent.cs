/*
 * Hosts a Flash-style display tree (a Stage) as a UI root component and connects it to the
 * engine's input, update and render loops. Raw input reaches ProcessInput through an InputManager
 * hook. Each event is offered first to TouchManager and then to MouseManager, which raycast into
 * the Stage and turn it into begin/move/end, over/out, tap/click, hold and focus events. Each
 * frame, Advance moves the Stage forward and polls both managers for holds. OnBeforeRender then
 * walks the Stage into display callbacks and plays them on the render context, either straight
 * away or through a recorded command list. IFastAccess gives token-based access to members, with a
 * lazily built token map.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Templates;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Display;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A UI root component that owns one Stage, a display context and a command list, plus one
    /// TouchManager and one MouseManager that share the component's Stage, Raycaster and camera
    /// distance.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("UI/SWF Component", false)]
    public class SWFComponent : UIRootComponent, ILoadingScreenProvider, IFastAccess
    {
        #region Transient
        /// <summary>
        /// Turns touchpad events into display-object touch events. It keeps one Controller per
        /// touch id from Touchpad_Began until Touchpad_Ended, and tracks one primary touch and a
        /// focused object.
        /// </summary>
        public class TouchManager
        {
            /// <summary>
            /// Per-touch state. It stores where the touch began in screen, stage and local space,
            /// how far it has since strayed, and the timestamps the tap and hold tests read.
            /// </summary>
            private class Controller
            {
                public bool consumeInput = false;
                public bool primary = false; //is this a primary controller
                public UInt64 touchId; //the id of this controller...
                public DateTime lastEventTime; // time of last event - or the first event if this is the begin event
                public DateTime lastMoveEventTime; // time of last event - or the first event if this is the begin event
                public Vector2 beginScreenPos; // the touch begin position in screen space
                public Vector2 beginStagePos; //the touch begin position in stage space
                public Vector2 beginLocalPos; // the touch begin position in display object space
                /// <summary>
                /// Stored squared, so it is compared directly with the *_SQ thresholds without a
                /// square root; it only ever grows while the touch lives, except when a hold raises
                /// it.
                /// </summary>
                public float maxDistanceSq; // keep track of the maximum distance the pointer has been from it's original position - to help providing tap / hold behaviour
                public InteractiveObject topMost; //the top most object the pointer is over
            }
            #region FocusHandling

            public event EventHandler FocusChanged;
            /// <summary>
            /// The focus is held weakly, so a focused object that is otherwise unreferenced can
            /// still be collected; Focus then reads as null.
            /// </summary>
            WeakReference<InteractiveObject> focus = new WeakReference<InteractiveObject>(null);
            public InteractiveObject Focus
            {
                get
                {
                    InteractiveObject result = null;
                    focus.TryGetTarget(out result);
                    return result;
                }
                private set
                {
                    focus.SetTarget(value);
                }
            }
            /// <summary>
            /// Only meaningful while hasPrimaryTouch is true; with MultiTouch off, touches with any
            /// other id are rejected.
            /// </summary>
            private UInt64 primaryTouchId;
            /// <summary>
            /// Set when a begin creates the first active controller, and cleared when that touch
            /// ends or on Reset.
            /// </summary>
            private bool hasPrimaryTouch;
            #endregion

            /// <summary>
            /// True while at least one touch has begun and not yet ended.
            /// </summary>
            public bool HasActiveController
            {
                get
                {
                    return activeControllers.Count > 0;
                }
            }

            /// <summary>
            /// These thresholds are static and shared by every TouchManager; MouseManager keeps its
            /// own copy of the same values.
            /// </summary>
            public static int TAP_DELAY = 500; //milliseconds for which a touch is considered a tap if pointer stays within TAP_DISTANCE
            public static int HOLD_DELAY = 750; // milliseconds for the pointer to stay within HOLD_DISTANCE from the initial pointer position (down position)
            public static int TAP_MAX_DISTANCE = 20; // if the touch up / end event is more than this distance away from the initial tap position - this will become a move
            public static int HOLD_MAX_DISTANCE = 20; // if the pointer is more than this distance away from the initial down position the hold gesture will not be triggered

            /// <summary>
            /// Computed once at type initialisation from the values above, so assigning
            /// TAP_MAX_DISTANCE or HOLD_MAX_DISTANCE later does not update these squares. With 20
            /// each square is 400.
            /// </summary>
            public static int TAP_MAX_DISTANCE_SQ = TAP_MAX_DISTANCE * TAP_MAX_DISTANCE;
            public static int HOLD_MAX_DISTANCE_SQ = HOLD_MAX_DISTANCE * HOLD_MAX_DISTANCE;

            /// <summary>
            /// Keyed by touch id; an entry exists only between a begin and its end, or until Reset.
            /// </summary>
            Dictionary<UInt64, Controller> activeControllers = new Dictionary<UInt64, Controller>();
            SWFComponent component;
            public TouchManager(SWFComponent parent)
            {
                component = parent;
            }

            /// <summary>
            /// Accepts only the three touchpad event types and returns false for everything else.
            /// That lets SWFComponent.ProcessInput fall through to the mouse manager.
            /// </summary>
            public bool ProcessInput(InputEvent inputEvent)
            {
                if(inputEvent.type == InputManager.InputEventType.Touchpad_Began || inputEvent.type == InputManager.InputEventType.Touchpad_Moved || inputEvent.type == InputManager.InputEventType.Touchpad_Ended)
                {
                    TouchPadEvent touchEvent = (TouchPadEvent)inputEvent;
                    return ProcessInput(touchEvent);
                }
                return false;
            }

            /// <summary>
            /// Runs ProcessTouch first, which updates controller.topMost, then sends out/over when
            /// a move crosses objects, and drops the controller on end. oldTopMost must be captured
            /// by the caller before this runs.
            /// </summary>
            private void DispatchInput(TouchPadEvent touchEvent, Controller activeController, InteractiveObject topMost, InteractiveObject oldTopMost)
            {
                ProcessTouch(topMost, activeController, touchEvent);

                if(touchEvent.type == InputManager.InputEventType.Touchpad_Moved)
                {
                    if(topMost != oldTopMost)
                    {
                        if(oldTopMost != null)
                        {
                            // For the object being left, a position is built from its own X/Y
                            // through its absolute matrix, rather than from the touch point, and
                            // then mapped back to local and stage space.
                            Matrix absMtx = oldTopMost.GetAbsoluteMatrix();
                            Vector2 screenPos = absMtx * new Vector2(oldTopMost.X, oldTopMost.Y);
                            Vector2 localPos = absMtx.Inverse() * screenPos;

                            Vector2 pos = component.Stage.GlobalToLocal(screenPos);
                            TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.OUT, true, true, (int)touchEvent.touchId, activeController.primary, localPos, pos);
                            oldTopMost.DispatchTouchOut(args);
                        }

                        // topMost is never null here because the caller falls back to Stage, so an
                        // over always follows an out on a change.
                        if(topMost != null)
                        {
                             //touch position in screen space
                            Vector2 screenPos = new Vector2(touchEvent.pointX, touchEvent.pointY);
                            // get the local space position
                            Matrix absMtx = topMost.GetAbsoluteMatrix();
                            Vector2 localPos = absMtx.Inverse() * screenPos;

                            Vector2 pos = component.Stage.GlobalToLocal(screenPos);
                            TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.OVER, true, true, (int)touchEvent.touchId, activeController.primary, localPos, pos);
                            topMost.DispatchTouchOver(args);
                        }
                    }
                }

                //remove the event controller...
                if(touchEvent.type == InputManager.InputEventType.Touchpad_Ended)
                {
                    // Removing on end means a later move or end with the same id finds no
                    // controller and is ignored.
                    activeControllers.Remove(touchEvent.touchId);
                    // Releasing the primary id lets the next touch become primary when MultiTouch
                    // is off.
                    if (hasPrimaryTouch && touchEvent.touchId == primaryTouchId)
                    {
                        hasPrimaryTouch = false;
                    }
                }
            }

            /// <summary>
            /// Maps one touch event to a target object and dispatches it. It returns true only when
            /// the touch began on an object that can handle touch events, so the caller can stop
            /// the event from reaching lower-priority handlers.
            /// </summary>
            public bool ProcessInput(TouchPadEvent touchEvent)
            {
                InteractiveObject topMost = null;

                if(component.Stage == null)
                {
                    return false;
                }
                // With MultiTouch off, a second finger is ignored while the primary touch is down;
                // its own begin is rejected too, so it never gets a controller.
                if(!component.MultiTouch)
                {
                    if(hasPrimaryTouch && touchEvent.touchId != primaryTouchId)
                    {
                        return false;
                    }
                }
                // A false CanProcessInputs drops every touch, including the end of a touch already
                // in progress, so its controller stays until Reset.
                if(!component.CanProcessInputs)
                {
                    return false;
                }

                // The optional external transform maps the raw point into stage viewport space.
                // Points that land outside the viewport are rejected, and the event's coordinates
                // are overwritten with the truncated transformed values.
                if(component.TouchEventsExternalTransform != null)
                {
                    Matrix externalTransform = component.TouchEventsExternalTransform.Value;

                    Vector2 pos = new Vector2(touchEvent.pointX, touchEvent.pointY);
                    pos = externalTransform * pos;
                    // The bounds include both edges: for an 800-wide viewport, X = 800 passes and
                    // X = 800.5 is rejected.
                    if(pos.X < 0 || pos.Y < 0 || pos.X > component.Stage.GlobalViewport.Width || pos.Y > component.Stage.GlobalViewport.Height)
                    {
                        return false;
                    }
                    // The event object itself is modified here, so any later consumer of the same
                    // event sees the transformed coordinates.
                    touchEvent.pointX = (short)pos.X;
                    touchEvent.pointY = (short)pos.Y;
                }

                // The pick ray runs from the viewport centre at depth -CameraDistance to the touch
                // point on the z = 0 plane. For a 1280x720 viewport it starts at (640, 360,
                // -CameraDistance).
                Line3 line = new Line3();
                line.Start = new Vector3(component.Stage.GlobalViewport.Width / 2, component.Stage.GlobalViewport.Height / 2, -component.CameraDistance);
                line.End = new Vector3(touchEvent.pointX, touchEvent.pointY, 0);
                // The raycaster was given this Stage in CreateRoot, and the Stage is passed again
                // as the root to search.
                Ixtarex.Engine.UI.Flash.Display.DisplayObject hitObject = component.Raycaster.Raycast(component.Stage, line, Ixtarex.Engine.UI.Flash.Display.SelectionFlags.None);

                // A hit on a non-interactive object is promoted to its parent only if that parent
                // is interactive; otherwise topMost stays null.
                topMost = hitObject as InteractiveObject;
                if (topMost == null && hitObject != null && hitObject.Parent != null)
                {
                    topMost = hitObject.Parent as InteractiveObject;
                }

                // oldTopmost is read before ProcessTouch replaces controller.topMost, so the
                // over/out comparison sees the previous target.
                Controller activeController = null;
                activeControllers.TryGetValue(touchEvent.touchId, out activeController);
                InteractiveObject oldTopmost = null;

                if(activeController != null)
                {
                    oldTopmost = activeController.topMost;
                }

                // A controller is created only by a begin for an id that is not already active;
                // moves or ends for unknown ids fall through to the false return below.
                if(activeController == null && touchEvent.type == InputManager.InputEventType.Touchpad_Began)
                {
                    activeController = new Controller();
                    // consumeInput is fixed at begin and is evaluated before the Stage fallback. A
                    // touch that starts on empty space is therefore never consumed, even though
                    // its events still go to the Stage.
                    activeController.consumeInput = topMost != null && topMost.CanHandleTouchEvents();
                    // Primary means no other touch was active when this one began. A second
                    // simultaneous finger is non-primary and never moves focus.
                    activeController.primary = activeControllers.Count == 0;
                    activeController.touchId = touchEvent.touchId;
                    activeControllers.Add(touchEvent.touchId, activeController);
                    // The !hasPrimaryTouch guard keeps the first primary id until that touch ends
                    // or Reset runs.
                    if (activeController.primary && !hasPrimaryTouch)
                    {
                        hasPrimaryTouch = true;
                        primaryTouchId = touchEvent.touchId;
                    }
                }

                // Touches that hit nothing interactive are delivered to the Stage, so ProcessTouch
                // and DispatchInput always get a non-null target.
                if (topMost == null)
                {
                    topMost = component.Stage;
                }

                // This is reached for moves and ends whose id has no controller, for example after
                // Reset on app focus gain.
                if(activeController == null)
                {
                    return false;
                }
                DispatchInput(touchEvent, activeController, topMost, oldTopmost);

                // Every later event of this touch returns the same consume decision that was made
                // at begin.
                return activeController.consumeInput;
            }

            /// <summary>
            /// Polled once per frame from Advance. It fires a hold for every active touch that has
            /// stayed within HOLD_MAX_DISTANCE for at least HOLD_DELAY since its last qualifying
            /// move.
            /// </summary>
            public void ProcessUpdates()
            {
                foreach(Controller controller in activeControllers.Values)
                {
                    // lastMoveEventTime is only refreshed in ProcessTouch, so this measures time
                    // since the begin or since the last event processed after the touch strayed
                    // beyond the hold radius.
                    TimeSpan ts = DateTime.Now.Subtract(controller.lastMoveEventTime);
                    if (ts.TotalMilliseconds >= HOLD_DELAY && controller.topMost != null)
                    {
                        TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.HOLD, true, true, (int)controller.touchId, controller.primary, controller.beginLocalPos, controller.beginStagePos);
                        controller.topMost.DispatchTouchHold(args);
                        // This raises maxDistanceSq to 100 x 400 = 40000, above the tap limit of
                        // 400, so the release after a hold cannot also count as a tap. It also
                        // means the next processed event refreshes lastMoveEventTime.
                        controller.maxDistanceSq = 100 * HOLD_MAX_DISTANCE_SQ;
                    }
                }
            }

            /// <summary>
            /// Forgets every in-progress touch and the primary id, and clears focus (sending a
            /// focus-out if something was focused). Called when the application regains focus.
            /// </summary>
            public void Reset()
            {
                activeControllers.Clear();
                primaryTouchId = 0;
                hasPrimaryTouch = false;
                SetFocus(null);
            }

            /// <summary>
            /// Converts the touch point to stage and target-local space and dispatches begin, move
            /// or end with tap detection. It then updates focus and the controller's timing and
            /// target. Callers guarantee topMost is not null.
            /// </summary>
            private void ProcessTouch(InteractiveObject topMost, Controller controller, TouchPadEvent touchEvent)
            {
                // touch position in screen space
                Vector2 screenPos = new Vector2(touchEvent.pointX, touchEvent.pointY);
                // touch position in global space (stage)
                Vector2 pos = component.Stage.GlobalToLocal(screenPos);
                // get the local space position
                Matrix absMtx = topMost.GetAbsoluteMatrix();
                
                // Local position comes from inverting the target's absolute matrix and applying it
                // to the raw screen point, not to the stage position.
                Vector2 localPos = absMtx.Inverse() * screenPos;

                // The begin positions are stored after dispatch; ProcessUpdates later reuses the
                // local and stage values for hold events.
                if(touchEvent.type == InputManager.InputEventType.Touchpad_Began)
                {
                    TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true, (int)touchEvent.touchId, controller.primary, localPos,pos);
                    topMost.DispatchBeginTouch(args);

                    // beginScreenPos is the origin for every later distance check of this touch.
                    controller.beginScreenPos = screenPos;
                    controller.beginStagePos = pos;
                    controller.beginLocalPos = localPos;
                }
                else if(touchEvent.type == InputManager.InputEventType.Touchpad_Moved)
                {
                    TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.MOVE, true, true, (int)touchEvent.touchId, controller.primary, localPos, pos);
                    topMost.DispatchTouchMove(args);

                    // Distance is measured in screen space from the begin point, so it is not
                    // affected by the target's transform.
                    var distanceSq = screenPos.DistanceSq(controller.beginScreenPos);

                    // Keeping the maximum means a finger that wanders 30 px away and comes back
                    // still fails the tap test, since 900 > 400.
                    controller.maxDistanceSq = Math.Max(distanceSq, controller.maxDistanceSq);
                }
                else if(touchEvent.type == InputManager.InputEventType.Touchpad_Ended)
                {
                    // Elapsed time is taken from lastEventTime, which is the previous event of
                    // this touch, not necessarily its begin. A touch with no moves measures from
                    // its begin.
                    TimeSpan ts = DateTime.Now.Subtract(controller.lastEventTime);

                    TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, (int)touchEvent.touchId, controller.primary, localPos,pos);
                    topMost.DispatchTouchEnd(args);

                    // Example: released 300 ms after the last event and never more than 15 px away
                    // (225 < 400) gives a tap; 600 ms or 25 px (625) does not.
                    if (ts.TotalMilliseconds < TAP_DELAY && controller.maxDistanceSq < TAP_MAX_DISTANCE_SQ)
                    {
                        // A target that is no longer attached to a Stage, for example one removed
                        // by its own end handler, gets no tap.
                        if (topMost.Stage != null)
                        {
                            TouchEventArgs tapArgs = new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true, (int)touchEvent.touchId, controller.primary, localPos,pos);

                            topMost.DispatchTouchTap(tapArgs);
                        }
                    }
                }

                // Only the primary touch moves focus; every primary event, including moves over a
                // new object, focuses the current target.
                if (controller.primary)
                {
                    SetFocus(topMost);
                }

                // The hold timer starts on the first event, when the time is still MinValue. It is
                // then only refreshed once the touch has strayed past the hold radius; because
                // maxDistanceSq never shrinks, every later event refreshes it.
                if(controller.maxDistanceSq > HOLD_MAX_DISTANCE_SQ || controller.lastMoveEventTime == DateTime.MinValue)
                {
                    controller.lastMoveEventTime = DateTime.Now;
                }
                // Stamped after the tap test above, so that test sees the previous event's time.
                controller.lastEventTime = DateTime.Now;
                // Stored after dispatch; the next event's DispatchInput compares against this
                // value for over/out.
                controller.topMost = topMost;
            }

            /// <summary>
            /// Clears focus from outside, sending a focus-out to the current holder if there is
            /// one.
            /// </summary>
            public void ResetFocus()
            {
                SetFocus(null);
            }

            /// <summary>
            /// Swaps focus only when the target changes. It sends focus-out to the old holder
            /// before focus-in to the new one, then stores it and raises FocusChanged.
            /// </summary>
            private void SetFocus(InteractiveObject next)
            {
                // Reference comparison against the weakly held focus: a collected holder reads as
                // null, so refocusing a live object is still treated as a change.
                if(next != this.Focus)
                {
                    if(Focus != null)
                    {
                        Focus.DispatchFocusOut(new FocusEventArgs(true,false));
                    }
                    if(next != null)
                    {
                        next.DispatchFocusIn(new FocusEventArgs(true, false));
                    }
                    // The new holder is stored only after both dispatches, so handlers for those
                    // events still see the old Focus.
                    this.Focus = next;
                    if(FocusChanged != null)
                    {
                        FocusChanged(this, new EventArgs());
                    }
                }
            }
        }
        /// <summary>
        /// The mouse counterpart of TouchManager: press/move/release/wheel become display-object
        /// mouse events, with click and hold detection. Controllers are keyed by mouse button
        /// rather than touch id, and it has no multitouch or external-transform handling.
        /// </summary>
        public class MouseManager
        {
            /// <summary>
            /// Chosen once in the constructor from the render-thread setting.
            /// </summary>
            private InputMode inputMode {get;set;}

            /// <summary>
            /// One controller per pressed button, from press until that button's release or Reset.
            /// </summary>
            Dictionary<InputManager.MouseButton, Controller> activeControllers = new Dictionary<InputManager.MouseButton, Controller>();

            #region FocusHandling

            public event EventHandler FocusChanged;
            WeakReference<InteractiveObject> focus = new WeakReference<InteractiveObject>(null);
            public InteractiveObject Focus
            {
                get
                {
                    InteractiveObject result = null;
                    focus.TryGetTarget(out result);
                    return result;
                }
                private set
                {
                    focus.SetTarget(value);
                }
            }
            #endregion           

            public static int TAP_DELAY = 500; //milliseconds for which a touch is considered a tap if pointer stays within TAP_DISTANCE
            public static int HOLD_DELAY = 750; // milliseconds for the pointer to stay within HOLD_DISTANCE from the initial pointer position (down position)
            public static int TAP_MAX_DISTANCE = 20; // if the touch up / end event is more than this distance away from the initial tap position - this will become a move
            public static int HOLD_MAX_DISTANCE = 20; // if the pointer is more than this distance away from the initial down position the hold gesture will not be triggered

            public static int TAP_MAX_DISTANCE_SQ = TAP_MAX_DISTANCE * TAP_MAX_DISTANCE;
            public static int HOLD_MAX_DISTANCE_SQ = HOLD_MAX_DISTANCE * HOLD_MAX_DISTANCE;

            /// <summary>
            /// Same as the touch controller, but without an id. It keeps the event that created it
            /// so that hold events can be built from it later.
            /// </summary>
            class Controller
            {
                public bool consumeInput = false;
                public bool primary = false; //is this a primary controller
                public DateTime lastEventTime; // time of last event - or the first event if this is the begin event
                public DateTime lastMoveEventTime; // time of last event - or the first event if this is the begin event
                public Vector2 beginScreenPos; // the touch begin position in screen space
                public Vector2 beginStagePos; //the touch begin position in stage space
                public Vector2 beginLocalPos; // the touch begin position in display object space
                public float maxDistanceSq; // keep track of the maximum distance the pointer has been from it's original position - to help providing tap / hold behaviour
                public InteractiveObject topMost; //the top most object the pointer is over
                /// <summary>
                /// The press (or wheel) event; ProcessUpdates passes it into every hold dispatched
                /// for this button.
                /// </summary>
                public MouseEvent mouseEvent; //mouse event that triggered this controller
            }

            SWFComponent component;
            /// <summary>
            /// Reads GameApplication.RenderThreadEnabled: Deferred when a render thread is in use,
            /// otherwise Immediate.
            /// </summary>
            public MouseManager(SWFComponent parent)
            {
                component = parent;
                inputMode = GameApplication.RenderThreadEnabled ? InputMode.Deferred : InputMode.Immediate;
            }

            /// <summary>
            /// Handles the four mouse event types and returns false for any other input, including
            /// touch.
            /// </summary>
            public bool ProcessInput(InputEvent inputEvent)
            {
                if(inputEvent.type == InputManager.InputEventType.Mouse_Button_Up || inputEvent.type == InputManager.InputEventType.Mouse_Button_Down || inputEvent.type == InputManager.InputEventType.Mouse_Moved || inputEvent.type == InputManager.InputEventType.Mouse_Wheel)
                {
                    MouseEvent mouseEvent = (MouseEvent)inputEvent;
                    return ProcessInput(mouseEvent);
                }
                return false;
            }

            /// <summary>
            /// Same flow as TouchManager.ProcessTouch with mouse event types. Press records the
            /// begin positions, move tracks the furthest distance, release may add a click, and
            /// wheel dispatches a scroll. Focus and timing are then updated the same way.
            /// </summary>
            private void ProcessMouse(InteractiveObject topMost, Controller controller, MouseEvent mouseEvent)
            {
                // touch position in screen space
                Vector2 screenPos = new Vector2(mouseEvent.pointX, mouseEvent.pointY);
                // touch position in global space (stage)
                Vector2 pos = component.Stage.GlobalToLocal(screenPos);
                // get the local space position
                Matrix absMtx = topMost.GetAbsoluteMatrix();

                Vector2 localPos = absMtx.Inverse() * screenPos;

                // Each branch passes the original MouseEvent through to the arguments along with
                // the local and stage positions.
                if (mouseEvent.type == InputManager.InputEventType.Mouse_Button_Down)
                {
                    MouseEventArguments args = new MouseEventArguments(mouseEvent, MouseEventArguments.MouseType.PRESS, true, true, localPos, pos);
                    topMost.DispatchMousePress(args);

                    controller.beginScreenPos = screenPos;
                    controller.beginStagePos = pos;
                    controller.beginLocalPos = localPos;
                }
                else if (mouseEvent.type == InputManager.InputEventType.Mouse_Moved)
                {
                    MouseEventArguments args = new MouseEventArguments(mouseEvent,MouseEventArguments.MouseType.MOVE, true, true, localPos, pos);
                    topMost.DispatchMouseMove(args);

                    
                    var distanceSq = screenPos.DistanceSq(controller.beginScreenPos);

                    controller.maxDistanceSq = Math.Max(distanceSq, controller.maxDistanceSq);
                }
                else if (mouseEvent.type == InputManager.InputEventType.Mouse_Button_Up)
                {
                    // Measured from the previous event handled by this controller; with a press
                    // and no moves that is the press itself.
                    TimeSpan ts = DateTime.Now.Subtract(controller.lastEventTime);

                    MouseEventArguments args = new MouseEventArguments(mouseEvent,MouseEventArguments.MouseType.RELEASE, true, true, localPos, pos);
                    topMost.DispatchMouseRelease(args);

                    // Same tap rule as touch: under 500 ms and never beyond 20 px (400 squared).
                    // Unlike touch, the click is sent without checking that the target is still on
                    // a Stage.
                    if (ts.TotalMilliseconds < TAP_DELAY && controller.maxDistanceSq < TAP_MAX_DISTANCE_SQ)
                    {
                        MouseEventArguments tapArgs = new MouseEventArguments(mouseEvent,MouseEventArguments.MouseType.CLICK, true, true, localPos, pos);

                        topMost.DispatchMouseClick(tapArgs);
                    }
                }
                else if (mouseEvent.type == InputManager.InputEventType.Mouse_Wheel)
                {
                    MouseEventArguments args = new MouseEventArguments(mouseEvent, MouseEventArguments.MouseType.SCROLL, true, true, localPos, pos);
                    topMost.DispatchMouseWheel(args);
                }

                if (controller.primary)
                {
                    SetFocus(topMost);
                }

                // Shared hold-timer rule: start on the first event, refresh only after the pointer
                // strays past HOLD_MAX_DISTANCE.
                if (controller.maxDistanceSq > HOLD_MAX_DISTANCE_SQ || controller.lastMoveEventTime == DateTime.MinValue)
                {
                    controller.lastMoveEventTime = DateTime.Now;
                }
                controller.lastEventTime = DateTime.Now;
                controller.topMost = topMost;
            }

            /// <summary>
            /// Same ordering as the touch version: ProcessMouse first, then out/over on a move that
            /// changes target, then drop the button's controller on release.
            /// </summary>
            private void DispatchInput(MouseEvent mouseEvent,Controller activeController, InteractiveObject topMost, InteractiveObject oldTopMost)
            {
                ProcessMouse(topMost, activeController, mouseEvent);

                if (mouseEvent.type == InputManager.InputEventType.Mouse_Moved)
                {
                    if (topMost != oldTopMost)
                    {
                        if (oldTopMost != null)
                        {
                            Matrix absMtx = oldTopMost.GetAbsoluteMatrix();
                            Vector2 screenPos = absMtx * new Vector2(oldTopMost.X, oldTopMost.Y);
                            Vector2 localPos = absMtx.Inverse() * screenPos;

                            Vector2 pos = component.Stage.GlobalToLocal(screenPos);
                            MouseEventArguments args = new MouseEventArguments(mouseEvent, MouseEventArguments.MouseType.OUT, true, true, localPos, pos);
                            oldTopMost.DispatchMouseOut(args);
                        }

                        if (topMost != null)
                        {
                            //touch position in screen space
                            Vector2 screenPos = new Vector2(mouseEvent.pointX, mouseEvent.pointY);
                            // get the local space position
                            Matrix absMtx = topMost.GetAbsoluteMatrix();
                            Vector2 localPos = absMtx.Inverse() * screenPos;

                            Vector2 pos = component.Stage.GlobalToLocal(screenPos);
                            MouseEventArguments args = new MouseEventArguments(mouseEvent, MouseEventArguments.MouseType.OVER, true, true, localPos, pos);
                            topMost.DispatchMouseOver(args);
                        }
                    }
                }
                
                //remove the event controller...
                if (mouseEvent.type == InputManager.InputEventType.Mouse_Button_Up)
                {
                    // Released controllers are keyed by the event's button, so a release only
                    // clears the controller created by a press with the same button value.
                    activeControllers.Remove(mouseEvent.button);
                }
            }

            /// <summary>
            /// Raycasts the pointer into the Stage, finds or creates the controller for the event's
            /// button, and dispatches. It returns the controller's consume flag, or false when the
            /// Stage is missing or no controller applies.
            /// </summary>
            public bool ProcessInput(MouseEvent mouseEvent)
            {
                InteractiveObject topMost = null;

                if (component.Stage == null)
                {
                    return false;
                }

                // Same ray as touch: from the viewport centre at -CameraDistance to the pointer on
                // z = 0.
                Line3 line;
                line = new Line3();
                line.Start = new Vector3(component.Stage.GlobalViewport.Width / 2, component.Stage.GlobalViewport.Height / 2, -component.CameraDistance);
                line.End = new Vector3(mouseEvent.pointX, mouseEvent.pointY, 0);

                Ixtarex.Engine.UI.Flash.Display.DisplayObject hitObject = component.Raycaster.Raycast(component.Stage, line, Ixtarex.Engine.UI.Flash.Display.SelectionFlags.None);

                // Non-interactive hits are promoted to an interactive parent, as for touch.
                topMost = hitObject as InteractiveObject;
                if (topMost == null && hitObject != null && hitObject.Parent != null)
                {
                    topMost = hitObject.Parent as InteractiveObject;
                }

                Controller activeController = null;
                // Moves and releases are looked up by the event's button value; a move finds a
                // controller only if an entry exists for that value.
                activeControllers.TryGetValue(mouseEvent.button, out activeController);
                InteractiveObject oldTopmost = null;

                if (activeController != null)
                {
                    oldTopmost = activeController.topMost;
                }

                // Only a press or wheel can create a controller. A move or release with no entry
                // is ignored and not consumed.
                if (activeController == null)
                {
                    if(mouseEvent.type == InputManager.InputEventType.Mouse_Button_Down ||
                        mouseEvent.type == InputManager.InputEventType.Mouse_Wheel)
                    {
                        activeController = new Controller();
                        // Evaluated before the Stage fallback, so a press over empty space is not
                        // consumed.
                        activeController.consumeInput = topMost != null && topMost.CanHandleTouchEvents();
                        // Primary when no other button is held; a wheel turned while a button is
                        // down gives a non-primary controller that does not move focus.
                        activeController.primary = activeControllers.Count == 0;
                        activeController.mouseEvent = mouseEvent;

                        // Wheel controllers are not stored, so every wheel event builds a fresh
                        // one and its state is thrown away after dispatch.
                        if(mouseEvent.type == InputManager.InputEventType.Mouse_Button_Down)
                        {
                            activeControllers.Add(mouseEvent.button, activeController);
                        }
                    }
                }

                // Returning before the Stage fallback keeps unmatched moves from producing
                // over/out on the Stage.
                if(activeController == null)
                {
                    return false;
                }

                // Pointer over nothing interactive delivers to the Stage.
                if (topMost == null)
                {
                    topMost = component.Stage;
                }                        

                DispatchInput(mouseEvent, activeController, topMost, oldTopmost);

                // A wheel returns the consume flag computed just now; a press returns the one
                // stored for the rest of the gesture.
                return activeController.consumeInput;
            }

            /// <summary>
            /// Per-frame hold polling for pressed buttons, identical in timing to touch. The hold
            /// carries the stored press event and begin positions.
            /// </summary>
            public void ProcessUpdates()
            {
                foreach (Controller controller in activeControllers.Values)
                {
                    TimeSpan ts = DateTime.Now.Subtract(controller.lastMoveEventTime);
                    if (ts.TotalMilliseconds >= HOLD_DELAY && controller.topMost != null)
                    {
                        MouseEventArguments args = new MouseEventArguments(controller.mouseEvent,MouseEventArguments.MouseType.HOLD, true, true,controller.beginLocalPos, controller.beginStagePos);
                        controller.topMost.DispatchMouseHold(args);
                        // Same as touch: 40000 exceeds the 400 click limit, so the release that
                        // follows a hold does not click.
                        controller.maxDistanceSq = 100 * HOLD_MAX_DISTANCE_SQ;
                    }
                }
            }

            /// <summary>
            /// Drops all pressed-button state and clears focus; called on app focus gain along with
            /// the touch reset.
            /// </summary>
            public void Reset()
            {
                activeControllers.Clear();
                SetFocus(null);
            }

            public void ResetFocus()
            {
                SetFocus(null);
            }

            private void SetFocus(InteractiveObject next)
            {
                if (next != this.Focus)
                {
                    if (Focus != null)
                    {
                        Focus.DispatchFocusOut(new FocusEventArgs(true, false));
                    }
                    if (next != null)
                    {
                        next.DispatchFocusIn(new FocusEventArgs(true, false));
                    }
                    this.Focus = next;
                    if (FocusChanged != null)
                    {
                        FocusChanged(this, new EventArgs());
                    }
                }
            }

            private enum InputMode
            {
                Immediate,
                Deferred
            }
        }
        #endregion 
        #region Private Fields
        /// <summary>
        /// Looked up from the world on every access, never cached.
        /// </summary>
        private MenuManager MenuManager => World.GetApplicationSystem<MenuManager>();
        #endregion
        #region Protected Fields
        /// <summary>
        /// Created in CreateRoot and disposed and nulled in DestroyRoot; null outside that window,
        /// and most paths check for that.
        /// </summary>
        protected Ixtarex.Engine.UI.Flash.Display.Stage stage;
        #endregion
        #region Public Fields
        /// <summary>
        /// Static defaults shared by every instance of this component.
        /// </summary>
        public static int GlyphTextureSize { get; set; } = 2048;
        public static int BitmapTextureSize { get; set; } = 2048;
        public static float GlobalFontScale { get; set; } = 1.0F;
        #endregion
        #region Private Fields
        /// <summary>
        /// Design resolution that UpdateScale fits to the viewport; both axes must be positive for
        /// scaling to apply.
        /// </summary>
        private Vector2 referenceResolution = new Vector2(800, 600);
        #endregion
        #region Private Fields
        private ScaleModes scaleMode;
        #endregion
        #region Public Properties
        /// <summary>
        /// Replaceable picker used by both managers; CreateRoot binds it to the Stage and
        /// DestroyRoot unbinds it.
        /// </summary>
        public Ixtarex.Engine.UI.Display.IRaycaster Raycaster { get; set; } = new Ixtarex.Engine.UI.Display.DefaultRaycaster();
        #endregion
        #region Public Properties
        /// <summary>
        /// Exposes the touch manager under the name Input; the same object backs token 6 and token
        /// 15.
        /// </summary>
        public TouchManager Input => touchManager;
        #endregion
        #region Public Properties
        public MouseManager MouseMgr { get; private set; }
        #endregion
        #region Private Fields
        /// <summary>
        /// Refilled by Stage.Display on every OnBeforeRender and then played back inside the render
        /// action.
        /// </summary>
        private List<DisplayCallback> displayCallbackList = new List<DisplayCallback>();
        #endregion
        #region Private Fields
        private InputManager.InputHook inputHook = null;
        #endregion
        #region Private Fields
        private TouchManager touchManager;
        #endregion
        #region Private Fields
        /// <summary>
        /// Native display context created in the constructor. It is made current on the render
        /// context only while rendering, and released in OnDestroy.
        /// </summary>
        private IntPtr displayContext = IntPtr.Zero;
        #endregion
        #region Public Properties
        /// <summary>
        /// Passed to the InputHook when it is created; changing it afterwards does not affect an
        /// existing hook.
        /// </summary>
        public UInt32 InputPriority { get; set; } = 50;
        #endregion
        #region Public Properties
        /// <summary>
        /// Get reads straight from the engine, but set is posted to the world context, so a read
        /// right after a write can still return the old size.
        /// </summary>
        public Vector2 GlyphTextureCacheSize { get => FlashEngine.Instance.GetGlyphTextureCacheSize(); set => World.Context.Post(x => FlashEngine.Instance.SetGlyphTextureCacheSize(value), null); }
        #endregion
        #region Public Properties
        /// <summary>
        /// Unlike the glyph cache, this setter applies immediately on the calling thread.
        /// </summary>
        public Vector2 BitmapTextureCacheSize { get => FlashEngine.Instance.GetBitmapTextureCacheSize(); set => FlashEngine.Instance.SetBitmapTextureCacheSize(value); }
        #endregion
        #region Public Properties
        /// <summary>
        /// Setting this rescales the Stage at once through UpdateScale, when a Stage exists.
        /// </summary>
        public Vector2 ReferenceResolution
        {
            get { return referenceResolution; }
            set
            {
                referenceResolution = value;
                UpdateScale();
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Setting the mode reapplies scaling straight away; the enum values are documented at
        /// ScaleModes below.
        /// </summary>
        public ScaleModes ScaleMode
        {
            get { return scaleMode; }
            set
            {
                scaleMode = value;
                UpdateScale();
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets a <see cref="Matrix"/> that will offset any touch input
        /// 
        /// For example, if the renderer provides an offset in screen space, this Matrix should
        /// contain that transformation.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        [Browsable(false)]
        public Matrix? TouchEventsExternalTransform { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// While false, touch input is dropped before any raycast; OnStart sets it back to true.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore(true)]
        public bool CanProcessInputs { get; set; } = true;
        #endregion
        #region Public Properties
        /// <summary>
        /// When false, only the primary touch id is processed until it ends; mouse input is
        /// unaffected.
        /// </summary>
        public bool MultiTouch { get; set; } = true;
        #endregion
        #region Private Fields
        /// <summary>
        /// Profiler event category fetched at construction.
        /// </summary>
        private Profiler.EventType SWFEventType = Profiler.GetEventType("C#/SWF");
        #endregion
        #region Public Properties
        /// <summary>
        /// Queried from SWFFile each time; the ray origin in both managers sits this far in front
        /// of the z = 0 plane.
        /// </summary>
        public float CameraDistance
        {
            get
            {
                return SWFFile.GetCameraDistance();
            }
        }
        #endregion
        #region Public Properties
        public Ixtarex.Engine.UI.Flash.Display.Stage Stage
        {
            get { return stage; }
        }
        #endregion
        #region Public Properties
        [TemplateIgnore(true)]
        [Browsable(false)]
        public bool VisibleInAllViews { get; set; }
        #endregion
        #region Public Properties
        public bool ManualInput { get; set; }
        #endregion
        #region Public Properties
        public bool SetInputHookOnCreate { get; set; }
        #endregion
        #region Public Properties
        public bool AllowUpdateOnLoad { get; set; }
        #endregion
        #region Public Properties
        public bool AllowInputOnLoad { get; set; }
        #endregion
        #region Public Properties
        /// <summary>
        /// Get reads the static GlobalFontScale, while set forwards the value to FlashEngine.
        /// </summary>
        public float FontScale
        {
            get { return GlobalFontScale; }
            set { FlashEngine.Instance.SetFontScale(value); }
        }
        #endregion
        #region Public Properties
        public float FontMaxScale
        {
            get { return FlashEngine.Instance.GetFontMaxScale(); }
            set { FlashEngine.Instance.SetFontMaxScale(value); }
        }
        #endregion
        #region Private Fields
        /// <summary>
        /// Native command list created in OnCreate from Path and destroyed on the render context in
        /// OnDestroy; used only when a render thread is enabled.
        /// </summary>
        IntPtr swfCommandList = IntPtr.Zero;
        #endregion
        #region Public Properties

        /// <summary>
        /// Stored and exposed through fast access; rendering chooses its path from
        /// GameApplication.RenderThreadEnabled instead.
        /// </summary>
        [Obsolete]
        public bool MultiThreadedRender { get; set; } = true;
        #endregion
        #region private fields
        /// <summary>
        /// Added to the translation UpdateScale computes, so it shifts the Stage in every scale
        /// mode.
        /// </summary>
        private Vector3 viewOffset = new Vector3(0, 0, 0);
        #endregion
        #region Public Properties
        /// <summary>
        /// Setting the offset reapplies scaling so the new translation takes effect immediately.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        public Vector3 ViewOffset { get => viewOffset; set { viewOffset = value; UpdateScale(); } }
        #endregion
        #region Public Methods
        /// <summary>
        /// Builds both input managers and the display context straight away, so they exist before
        /// OnCreate and OnStart run.
        /// </summary>
        public SWFComponent()
        {
            touchManager = new TouchManager(this);
            MouseMgr = new MouseManager(this);
            // Keeps the component updating while the world is paused.
            UpdateOnPause = true;

            // Unsubscribed in OnDestroy; on focus gain both managers drop pointer state that may
            // have gone stale while the app was in the background.
            this.World.AppFocusGained += AppFocusGainedHandler;
            // Allocated on the constructing thread, but released through the render context in
            // OnDestroy.
            displayContext = FlashEngine.Instance.CreateDisplayContext();
        }        
        /// <summary>
        /// Installs the input hook here unless input is manual or the hook belongs to the
        /// OnCreate/OnDestroy pair. It also listens for language changes and resets the input gate
        /// and external transform.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            // Exactly one of OnStart or OnCreate creates the hook, decided by
            // SetInputHookOnCreate, and the matching OnStop or OnDestroy disposes it.
            if(!ManualInput && !SetInputHookOnCreate)
            {
                this.inputHook = new InputManager.InputHook(ProcessInput,InputPriority, this.World, AllowInputOnLoad);
            }
            if (this.World.GetLocalization() != null)
            {
                this.World.GetLocalization().LanguageChanged += Localization_LanguageChanged;
                this.World.GetLocalization().PostLanguageChanged += Localization_PostLanguageChanged;
            }
            // Each start clears any gate or transform left from the previous run.
            CanProcessInputs = true;
            TouchEventsExternalTransform = null;
        }

        /// <summary>
        /// Mirrors OnStart: disposes a start-owned hook and removes the localization handlers. Both
        /// are guarded so they work when no hook or localization exists.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            // A hook created in OnCreate survives stop/start and is only disposed in OnDestroy.
            if (!SetInputHookOnCreate)
            {
                this.inputHook?.Dispose();
                this.inputHook = null;
            }
            if (this.World.GetLocalization() != null)
            {
                this.World.GetLocalization().LanguageChanged -= Localization_LanguageChanged;
                this.World.GetLocalization().PostLanguageChanged -= Localization_PostLanguageChanged;
            }
        }
        /// <summary>
        /// Builds the native command list for this component's Path (an empty string when Path is
        /// null). It may also install the input hook early and enable updating while loading.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            swfCommandList = FlashEngine.CreateCommandList(Path ?? "");

            // With SetInputHookOnCreate the hook exists from creation, before OnStart, so input
            // can arrive before the component starts.
            if(SetInputHookOnCreate && !ManualInput)
            {
                this.inputHook = new InputManager.InputHook(ProcessInput, InputPriority, World,AllowInputOnLoad);
            }
            // AllowUpdateOnLoad can only turn UpdateOnLoad on here; it never turns it off.
            if(AllowUpdateOnLoad)
            {
                UpdateOnLoad = true;
            }
        }

        /// <summary>
        /// Native resources are released through the render context with Send, which waits for
        /// completion before continuing.
        /// </summary>
        protected override void OnDestroy()
        {
            // The display context is released before base teardown, and synchronously on the
            // render context where it is made current during rendering.
            SynchronizationContextExtension.Run(GameApplication.Instance.RenderContext, () => { FlashEngine.Instance.ReleaseDisplayContext(displayContext);}, SynchronizationContextRunOption.Send);   
            base.OnDestroy();
            this.World.AppFocusGained -= AppFocusGainedHandler;
            // The command list is destroyed on the render context, where it is executed, and its
            // handle is zeroed.
            SynchronizationContextExtension.Run(GameApplication.Instance.RenderContext, () => 
            {
                FlashEngine.DestroyCommandList(swfCommandList);
                swfCommandList = IntPtr.Zero;
            }, SynchronizationContextRunOption.Send);
            // Only an OnCreate-owned hook is disposed here; a start-owned one was already disposed
            // by OnStop.
            if(SetInputHookOnCreate)
            {
                this.inputHook?.Dispose();
                this.inputHook = null;
            }
        }
        /// <summary>
        /// Builds the Stage at the screen render target size and wires resize-driven rescaling and
        /// the raycaster. This happens before the base root creation runs.
        /// </summary>
        protected internal override void CreateRoot()
        {
            stage = new Ixtarex.Engine.UI.Flash.Display.Stage(this);
            // Subscribed before the first Resize, so any resize notification it raises already
            // reaches UpdateScale.
            stage.StageResized += Stage_StageResized;
            stage.Resize(RenderTarget.ScreenRenderTarget.Width,RenderTarget.ScreenRenderTarget.Height);
            // Both managers raycast through this raycaster, so it must be bound before input can
            // arrive.
            Raycaster.SetStage(stage);
            base.CreateRoot();
        }

        /// <summary>
        /// Every Stage resize reapplies the reference-resolution fit for the new viewport.
        /// </summary>
        private void Stage_StageResized(object sender, EventArgs e)
        {
            UpdateScale();
        }

        /// <summary>
        /// Tears down the Stage after the base teardown, synchronously on the application context,
        /// and nulls the field that the input and render paths check.
        /// </summary>
        internal override void DestroyRoot()
        {
            base.DestroyRoot();

            // Send blocks until the Stage is unbound, unsubscribed, disposed and nulled.
            GameApplication.Instance.Context.Send(x =>
            {
                if(stage != null)
                {
                    Raycaster.SetStage(null);
                    stage.StageResized -= Stage_StageResized;
                    stage.Dispose();
                    stage = null;
                }
            },null);
       }

        /// <summary>
        /// Advances the Stage by the world delta when the world is running (or updating while
        /// loading) and not paused, then lets both input managers fire holds.
        /// </summary>
        protected override void Advance()
        {
            base.Advance();

            // PlayingPaused stops Stage animation even though UpdateOnPause keeps Advance itself
            // running.
            bool shouldUpdate = (World.IsRunning || UpdateOnLoad) && World.PlayMode != PlayMode.PlayingPaused;
            Time deltaTime = World.DeltaTime;
            // Only the Milliseconds member of the delta is carried over into the TimeSpan handed
            // to the Stage.
            TimeSpan timespan = TimeSpan.FromMilliseconds(deltaTime.Milliseconds);

            if (stage != null)
            {
                if (shouldUpdate)
                {
                    stage.DoAdvance(ref timespan);
                }
            }

            // Hold polling runs even when the Stage is not advanced, so holds still fire while
            // paused.
            touchManager.ProcessUpdates();
            MouseMgr.ProcessUpdates();
        }

        /// <summary>
        /// Runs only for views that show menus, unless VisibleInAllViews is set. It sizes the Stage
        /// to the view, collects display callbacks, and renders them either by recording into the
        /// command list or directly on the render context.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            // Both the stage check and the view check must pass; otherwise nothing is recorded or
            // rendered for this view.
            if (VisibleInAllViews || renderInfo.MenuVisible)
            {
                if (stage != null)
                {
                    // Resizing to each view's size can raise StageResized and rescale, so the
                    // Stage matches whichever view renders it.
                    stage.Resize(renderInfo.Width, renderInfo.Height);

                    // Cleared before each Display so callbacks from the previous frame or view are
                    // not played again.
                    displayCallbackList.Clear();

                    if (stage != null)
                    {
                        // Display starts from identity transform and colour with normal blending,
                        // and appends its callbacks to displayCallbackList.
                        DisplayParams dp = new DisplayParams(Matrix.Identity, ColorTransform.Identity, UI.Flash.Display.BlendMode.Normal, false, displayCallbackList, DisplayMode.Normal);
                        stage.Display(dp);
                    }
                    // Processes dirty bitmaps, opens a frame covering the whole view, pre-renders
                    // the Stage, plays every collected callback in order, then closes the frame.
                    Action renderAction = () =>
                    {
                        FlashEngine.Instance.ProcessDirtyBitmapData();
                        SWFFile.BeginRender(AxisBox2.FromPoints(Vector2.Zero, new Vector2((float)renderInfo.Width, (float)renderInfo.Height)));
                        SWFFile.PreRender(stage);
                        
                        for (int i = 0; i < displayCallbackList.Count; ++i)
                        {
                            var dc = displayCallbackList[i];
                            // The list reference is cleared on each callback's params before that
                            // callback is rendered.
                            dc.displayParams.displayCallbackList = null;
                            dc.displayObject.DisplayRender(FlashEngine.GetMainRenderHandler(), dc.displayParams);
                        }
                        SWFFile.EndRender();
                    };
                    // With a render thread, the action is recorded into the command list on this
                    // thread and then executed on the render context. Without one, the whole
                    // action runs directly on the render context.
                    if(GameApplication.RenderThreadEnabled)
                    {
                        // Recycle must come before SetCommandList, and the list is unset
                        // afterwards, so only this frame's commands are executed and later calls
                        // are not recorded.
                        FlashEngine.RecycleCommandList(swfCommandList);
                        FlashEngine.SetCommandList(swfCommandList);
                        renderAction();
                        FlashEngine.SetCommandList(IntPtr.Zero);
                        // Execution happens with this component's display context current and is
                        // reset afterwards; Send waits, so the list is not recycled while still
                        // executing.
                        SynchronizationContextExtension.Run(GameApplication.Instance.RenderContext, () =>
                        {
                            FlashEngine.Instance.SetDisplayContext(displayContext);
                            FlashEngine.ExecuteCommandList(swfCommandList);
                            FlashEngine.Instance.SetDisplayContext(IntPtr.Zero);
                        }, SynchronizationContextRunOption.Send);
                    }
                    else
                    {
                        // Without a render thread, the same action runs on the render context
                        // between setting and clearing the display context.
                        SynchronizationContextExtension.Run(GameApplication.Instance.RenderContext, () =>
                        {
                            FlashEngine.Instance.SetDisplayContext(displayContext);
                            renderAction();
                            FlashEngine.Instance.SetDisplayContext(IntPtr.Zero);
                        }, SynchronizationContextRunOption.Send);
                    }
                }
            }
        }
        /// <summary>
        /// Plays the display lists built for this context's render targets.
        /// </summary>
        public override void OnRender(RenderInfo renderInfo)
        {
            FlashEngine.Instance.ExecuteTargetDisplayLists(displayContext);
        }
        /// <summary>
        /// At the end of a render layer, plays this context's remaining display lists.
        /// </summary>
        internal override void OnEndRenderLayer(RenderInfo renderInfo)
        {
            FlashEngine.Instance.ExecuteDisplayLists(displayContext);
        }

        /// <summary>
        /// On regaining app focus, clears pointer state and focus in both managers; gestures in
        /// progress are forgotten and their later events ignored.
        /// </summary>
        private void AppFocusGainedHandler()
        {
            touchManager.Reset();
            MouseMgr.Reset();
        }

        /// <summary>
        /// Fits the reference resolution into the Stage viewport according to scaleMode, centres
        /// it, and adds viewOffset. Nothing happens without a Stage or with a non-positive
        /// reference axis.
        /// </summary>
        private void UpdateScale()
        {
            // Example used below: reference 800x600 and viewport 1600x900 give xScale 2 and yScale
            // 1.5.
            if(referenceResolution.X > 0 && referenceResolution.Y > 0 && stage != null)
            {
                float xScale = stage.GlobalViewport.Width / referenceResolution.X;
                float yScale = stage.GlobalViewport.Height / referenceResolution.Y;
                float newScale = 1;
                Vector3 transl = new Vector3();
                // NoScale and any unlisted mode end with scale 1 and zero translation, so only
                // viewOffset moves the Stage.
                switch(scaleMode)
                {
                    case ScaleModes.NoScale:
                        stage.Scale = new Vector3(1,1,1);
                        break;
                    case ScaleModes.ShowAll:
                        // ShowAll picks the smaller factor, 1.5, so the 1200x900 content fits
                        // whole. Translation is (800 - 600, 450 - 450) = (200, 0), which leaves
                        // side borders.
                        newScale = Math.Min(xScale, yScale);
                        transl = new Vector3(stage.GlobalViewport.Width / 2 - referenceResolution.X * newScale / 2,
                                               stage.GlobalViewport.Height / 2 - referenceResolution.Y * newScale / 2,0);
                        break;
                    case ScaleModes.NoBorder:
                        // NoBorder picks the larger factor, 2, so the 1600x1200 content covers the
                        // view. Translation is (800 - 800, 450 - 600) = (0, -150), which crops top
                        // and bottom.
                        newScale = Math.Max(xScale, yScale);
                        transl = new Vector3(stage.GlobalViewport.Width / 2 - referenceResolution.X * newScale / 2,
                                               stage.GlobalViewport.Height / 2 - referenceResolution.Y * newScale / 2,
                                               0);
                        break;  
                    default:
                        break;
                }
                // Z scale stays 1 in every mode, so only the 2D extent of the content changes.
                stage.Scale = new Vector3(newScale, newScale, 1);
                // viewOffset is added after centring, so it moves the Stage relative to the fitted
                // position.
                stage.Translation = transl + viewOffset;
            }
        }

        /// <summary>
        /// Hook callback: touch is tried first, and the mouse manager only sees the event when
        /// touch returns false. Non-touch events always reach the mouse manager; touch events go
        /// there only when the touch manager did not consume them.
        /// </summary>
        public bool ProcessInput(InputEvent inputEvent)
        {
            return touchManager.ProcessInput(inputEvent) || MouseMgr.ProcessInput(inputEvent);
        }

        /// <summary>
        /// Selects how UpdateScale fits ReferenceResolution to the viewport.
        /// </summary>
        public enum ScaleModes
        {
            /// <summary>
            /// Scale of 1 is maintained on all platforms
            /// </summary>
            NoScale,

            /// <summary>
            /// The SWF will be scaled to fit a specific resolution
            /// Black bars will appear if aspect ratios also differ
            /// </summary>
            ShowAll,

            /// <summary>
            /// The SWF will be scaled to cover a specific resolution
            /// Parts of the SWF may go off screen
            /// </summary>
            NoBorder
        }

        /// <summary>
        /// Font clearing is posted to the world context rather than run inside the language-change
        /// callback.
        /// </summary>
        private void Localization_LanguageChanged(Culture? from, Culture to)
        {
            World.Context.Post(x => MenuManager.ClearFonts(), null);
        }

        /// <summary>
        /// Posted after the language switch completes; it reformats every Textfield under the Stage
        /// so the text picks up the new language.
        /// </summary>
        private void Localization_PostLanguageChanged(Culture? from, Culture to)
        {
            World.Context.Post(x => { foreach(var textfield in Stage.EnumerateAllChildren<Textfield>()) {
                    textfield.FormatText(); } }, null);
        }

        /// <summary>
        /// Being the SWF root, this component answers lookups for its SWF component with itself.
        /// </summary>
        protected override SWFComponent FindSWFComponent()
        {
            return this;
        }
        #endregion

        /// <summary>
        /// Token-based setter: level 0 targets this class's members, and higher levels go to the
        /// base class with the level reduced by one. Tokens match the map in GetSWFFastToken.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Example: level 2 becomes a base call at level 1, which the base resolves further up
            // its own chain.
            if(level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            // Tokens 14, 15, 18 and 19 are the read-only MenuManager, Input, CameraDistance and
            // Stage, so writes to them are ignored.
            switch(token)
            {
                case 14:
                case 15:
                case 18:
                case 19:
                    break;
                // Tokens 1 to 10 write backing fields directly, so side effects such as
                // UpdateScale do not run for referenceResolution, scaleMode or viewOffset.
                case 1: stage = (Ixtarex.Engine.UI.Flash.Display.Stage)value; break;
                case 2: referenceResolution = (Vector2)value; break;
                case 3: scaleMode = (ScaleModes)value; break;
                case 4: displayCallbackList = (List<DisplayCallback>)value; break;
                case 5: inputHook = (InputManager.InputHook)value; break;
                case 6: touchManager = (TouchManager)value; break;
                case 7: displayContext = (IntPtr)value; break;
                case 8: SWFEventType = (Profiler.EventType)value; break;
                case 9: swfCommandList = (IntPtr)value; break;
                case 10: viewOffset = (Vector3)value; break;
                case 11: InputPriority = (UInt32)value; break;
                case 12: TouchEventsExternalTransform = (Matrix?)value; break;
                case 13: CanProcessInputs = (bool)value; break;
                case 16: MouseMgr = (MouseManager)value; break;
                case 17: Raycaster = (Ixtarex.Engine.UI.Display.IRaycaster)value; break;
                case 20: MultiTouch = (bool)value; break;
                case 21: MultiThreadedRender = (bool)value; break;
                case 22: VisibleInAllViews = (bool)value; break;
                case 23: ManualInput = (bool)value; break;
                case 24: SetInputHookOnCreate = (bool)value; break;
                case 25: AllowUpdateOnLoad = (bool)value; break;
                case 26: AllowInputOnLoad = (bool)value; break;
                // Tokens 27 to 33 go through the public setters, so they keep each setter's
                // effects: 29 is posted, and 31 to 33 rescale.
                case 27: FontScale = (float)value; break;
                case 28: FontMaxScale = (float)value; break;
                case 29: GlyphTextureCacheSize = (Vector2)value; break;
                case 30: BitmapTextureCacheSize = (Vector2)value; break;
                case 31: ReferenceResolution = (Vector2)value; break;
                case 32: ScaleMode = (ScaleModes)value; break;
                case 33: ViewOffset = (Vector3)value; break;
                // Any token outside 1 to 33 throws instead of being silently ignored.
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Token-based getter using the same numbering and level delegation as SetFastValue.
        /// Computed tokens such as 14 and 18 evaluate their property on each read.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if(level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }

            object result;

            switch(token)
            {
                case 1: result = stage; break;
                case 2: result = referenceResolution; break;
                case 3: result = scaleMode; break;
                case 4: result = displayCallbackList; break;
                case 5: result = inputHook; break;
                case 6: result = touchManager; break;
                case 7: result = displayContext; break;
                case 8: result = SWFEventType; break;
                case 9: result = swfCommandList; break;
                case 10: result = viewOffset; break;
                case 11: result = InputPriority; break;
                case 12: result = TouchEventsExternalTransform; break;
                case 13: result = CanProcessInputs; break;
                case 14: result = MenuManager; break;
                case 15: result = Input; break;
                case 16: result = MouseMgr; break;
                case 17: result = Raycaster; break;
                case 18: result = CameraDistance; break;
                case 19: result = Stage; break;
                case 20: result = MultiTouch; break;
                case 21: result = MultiThreadedRender; break;
                case 22: result = VisibleInAllViews; break;
                case 23: result = ManualInput; break;
                case 24: result = SetInputHookOnCreate; break;
                case 25: result = AllowUpdateOnLoad; break;
                case 26: result = AllowInputOnLoad; break;
                case 27: result = FontScale; break;
                case 28: result = FontMaxScale; break;
                case 29: result = GlyphTextureCacheSize; break;
                case 30: result = BitmapTextureCacheSize; break;
                case 31: result = ReferenceResolution; break;
                case 32: result = ScaleMode; break;
                case 33: result = ViewOffset; break;
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }

            return result;
        }
        
        /// <summary>
        /// Lazily built map from member key to token, shared by every instance.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized on a static method locks the type, so two threads cannot both build the map
        /// or read it while it is half-built.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetSWFFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // Built on the first call with 33 entries, one per token from 1 to 33.
            if(__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(33) {
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "stage"), 1},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "referenceResolution"), 2},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "scaleMode"), 3},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "displayCallbackList"), 4},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "inputHook"), 5},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "touchManager"), 6},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "displayContext"), 7},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "SWFEventType"), 8},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "swfCommandList"), 9},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "viewOffset"), 10},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "InputPriority"), 11},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "TouchEventsExternalTransform"), 12},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "CanProcessInputs"), 13},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "MenuManager"), 14},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "Input"), 15},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "MouseMgr"), 16},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "Raycaster"), 17},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "CameraDistance"), 18},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "Stage"), 19},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "MultiTouch"), 20},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "MultiThreadedRender"), 21},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "VisibleInAllViews"), 22},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "ManualInput"), 23},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "SetInputHookOnCreate"), 24},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "AllowUpdateOnLoad"), 25},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "AllowInputOnLoad"), 26},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "FontScale"), 27},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "FontMaxScale"), 28},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "GlyphTextureCacheSize"), 29},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "BitmapTextureCacheSize"), 30},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "ReferenceResolution"), 31},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "ScaleMode"), 32},
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SWFComponent", "ViewOffset"), 33},
                };
            }

            int result;
            // Unknown keys are not members of this class and are resolved by UIRootComponent one
            // level further down.
            if(!__FastAccessMap.TryGetValue(fastTokenKey, out result))
            {
                // The base encodes its own level, so level + 1 tells it how many classes lie
                // between it and the caller.
                result = UIRootComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            else
            {
                // The level is packed above bit 24 next to the token. For example, token 5 at
                // level 2 gives 5 | (2 << 24) = 33554437, which leaves the low 24 bits for the
                // token number.
                result |= level << 24;
            }
            return result;
        }
    }
}
