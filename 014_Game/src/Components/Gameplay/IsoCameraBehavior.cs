/*
 * Drives an isometric camera from keyboard arrows and numpad keys, a middle-mouse drift mode, the
 * mouse wheel, one- and two-finger touch, double taps, and selection of map objects. Most of this
 * input leaves as camera events carrying an X/Z ground offset and a magnification, and other code
 * acts on them. Clamping, pinch preview and PanCameraTo change the position or magnification
 * directly. OnPostStart subscribes to the layout, the input hook, the tap detector and the zoom
 * inputs, and OnStop removes those links. Each OnUpdate runs transitions, keyboard, mouse drift
 * and clamping, then touch panning and pinch. Static focus flags, shared by every instance, switch
 * keyboard, mouse and wheel input on or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using static Ixtarex.Engine.InputManager;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Atlas;
using Ixtarex.Aspects;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Data;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using Game.Inputs;
using Game.Extensions;
using Game.Utils;
using Game.Components.Gameplay.Animations;

namespace Game.Components.Gameplay {
    [Component("Camera/", false)]
    [Scriptable]
    [KeepInHeadlessMode(false)]
    public partial class IsoCameraBehavior : BaseCameraBehavior, IFastAccess {
        [Scriptable]
        public event EventHandler<CameraEventArgs> CameraBorderTouched;
        protected void InvokeCameraBorderTouched(CameraEventArgs arg) => CameraBorderTouched?.Invoke(this, arg);
        [Scriptable]
        public event EventHandler<CameraEventArgs> CameraBuildingSelected;
        [Scriptable]
        public event EventHandler<CameraEventArgs> CameraDoubleTap;
        [Scriptable]
        public event EventHandler<CameraEventArgs> CameraCenterZoom;
        [Scriptable]
        public event EventHandler<CameraEventArgs> CameraMove;

        /// <summary>
        /// Clamp keeps the ground rectangle the screen shows inside these X/Z bounds. Clamp never
        /// reads the Y components.
        /// </summary>
        public Vector3 PanningBoxMin { get; set; } = new Vector3(-5, -1000, -5);
        public Vector3 PanningBoxMax { get; set; } = new Vector3(5, 1000, 5);
        /// <summary>
        /// Share of screen width or height treated as border by TestAutoPanning. With 0.1, screen
        /// ratios below 0.1 or above 0.9 trigger a pan.
        /// </summary>
        public float AutoPanBorderWidthRatio { get; set; } = 0.1f;
        public float PreferedZoomOnBuildingSelection { get; set; } = 1;
        public float DoubleTapSpacing { get; set; } = 0.2f;
        public float DoubleTapHold { get; set; } = 0.2f;
        public float DoubleTapMove { get; set; } = 0.2f;

        public event EventHandler<CameraTransitionEventArgs> CameraTransitionUpdate;
        [Scriptable]
        public event EventHandler CameraPostUpdate;

        /// <summary>
        /// Created in OnPostStart and disposed and cleared in OnStop.
        /// </summary>
        InputHook InputHook;
        /// <summary>
        /// While true, OnUpdate keeps drifting the camera by MouseMoveSpeed each frame. A second
        /// middle press, a left or right click, a key release or loss of focus ends it.
        /// </summary>
        bool MouseMiddleActivated { get; set; } = false;
        Vector2 OriginalMiddlePos = Vector2.Zero;
        Vector2 MouseMoveSpeed = Vector2.Zero;
        /// <summary>
        /// Screen distance, per axis, that the pointer may move between middle press and release
        /// and still leave drift mode on after release.
        /// </summary>
        float MouseNavigateSafeRange = 5;

        protected float tapTime;
        protected TapDetector DoubleTapEvt;
        /// <summary>
        /// World point under each finger at the moment it touched down. Panning and pinch measure
        /// movement against these points.
        /// </summary>
        protected Vector3 originPos = Vector3.Zero;
        protected Vector3 originPos2 = Vector3.Zero;
        /// <summary>
        /// Touch states from the previous frame. OnUpdate sets them last, so UpdateTouch can detect
        /// a new press by comparing them.
        /// </summary>
        protected bool wasTouchPressed = false;
        protected bool wasTouch2Pressed = false;

        /// <summary>
        /// Hooked here, before OnPostStart, so focus changes are received from the start.
        /// </summary>
        public IsoCameraBehavior() {
            OnFocusChanged += CaptureFocusChanged;
        }
        /// <summary>
        /// With no layout found, selection events are not subscribed and the tap detector gets a
        /// null layout.
        /// </summary>
        public override void OnPostStart() {
            base.OnPostStart();

            LayoutManagement layout = GameExt.GetLayoutManagement(World);
            if (layout != null) {
                layout.OnInteractableSelected += OnInteractableSelected;
            }

            InputHook = new InputHook(ProcessInput, 0u, World, false);

            // The tap detector reads the primary touch and its position. Its double-tap event
            // leads to OnDoubleTap.
            DoubleTapEvt = new TapDetector(Touch, PosX, PosY, layout);
            DoubleTapEvt.OnDoubleTap += OnDoubleTap;

            // Both zoom inputs share one handler, which adds their changed values together.
            Zoom.Changed += OnZoom;
            ZoomDown.Changed += OnZoom;
        }

        /// <summary>
        /// Losing focus cancels any active middle-mouse drift. Because the three flags are static,
        /// a focus change on one instance affects all of them.
        /// </summary>
        public void CaptureFocusChanged(bool focus) {
            if (!focus) {
                ResetMouseMove();
            }
            CanNavigateByKeyBoard = focus;
            CanMoveByMouse = focus;
            CanZoomByMouse = focus;
        }

        /// <summary>
        /// Arrow keys move 50 world units per second on each axis. For example, dt = 0.02 gives 1
        /// unit per frame. The vector is rotated by -45° to match the isometric ground axes. Numpad
        /// plus and minus change magnification by 0.5 every frame the key is held, not scaled by
        /// dt. Holding both cancels out and raises no event.
        /// </summary>
        protected void UpdateKey() {
            if (!CanNavigateByKeyBoard) return;

            float dt = World.DeltaTime.Seconds;

            Vector2 mov = new Vector2();
            if (Key_Left .IsPressed) mov.X -= 50 * dt;
            if (Key_Right.IsPressed) mov.X += 50 * dt;
            if (Key_Up   .IsPressed) mov.Y -= 50 * dt;
            if (Key_Down .IsPressed) mov.Y += 50 * dt;
            if (mov != Vector2.Zero) {
                mov = Vector2.Rotate(mov, Angle.FromDegrees(-45));
                CameraMove?.Invoke(this, new CameraEventArgs(mov.X, mov.Y, 0));
            }

            float targetMagnification = ParentCamera.Magnification;
            if (Key_NumPlus .IsPressed) targetMagnification -= 0.5f;
            if (Key_NumMinus.IsPressed) targetMagnification += 0.5f;
            // The comparison runs before clamping. At a limit the key still raises
            // CameraCenterZoom, carrying the unchanged clamped value.
            if (targetMagnification != ParentCamera.Magnification) {
                targetMagnification = GameMath.Clamp(targetMagnification, MagnificationMin, MagnificationMax);
                CameraCenterZoom?.Invoke(this, new CameraEventArgs(0, 0, targetMagnification));
            }
        }

        /// <summary>
        /// Returns true to consume the event. A middle press starts drift and records the anchor
        /// point, and a second middle press stops it. A middle release far from the anchor counts
        /// as a drag and stops drift. A release within MouseNavigateSafeRange leaves drift running.
        /// A left or right click, or any key release, while drifting stops it and consumes the
        /// event.
        /// </summary>
        bool ProcessInput(InputEvent inputEvent) {
            if (!CanMoveByMouse) return false;

            if (inputEvent.type == InputEventType.Mouse_Button_Down ||
                inputEvent.type == InputEventType.Mouse_Button_Up) {

                MouseEvent mouseEvent = inputEvent as MouseEvent;
                switch (mouseEvent.button) {
                    case MouseButton.Middle:
                        if (inputEvent.type == InputEventType.Mouse_Button_Down) {
                            if (MouseMiddleActivated) {
                                ResetMouseMove();
                                return true;
                            } else {
                                MouseMiddleActivated = true;
                                OriginalMiddlePos = new Vector2(mouseEvent.pointX, mouseEvent.pointY);
                                return true;
                            }
                        } else {
                            if (MouseMiddleActivated) {
                                Vector2 newPos = new Vector2(mouseEvent.pointX, mouseEvent.pointY);
                                // Both axes are compared separately. A release at (+3, +4) from
                                // the anchor stays under a range of 5 and keeps drift on.
                                Vector2 screenMove = Vector2.Abs(newPos - OriginalMiddlePos);
                                if (screenMove.X > MouseNavigateSafeRange ||
                                    screenMove.Y > MouseNavigateSafeRange) {
                                    ResetMouseMove();
                                    return true;
                                }
                            }
                        }
                        break;
                    case MouseButton.Left:
                    case MouseButton.Right:
                        if (MouseMiddleActivated) {
                            ResetMouseMove();
                            return true;
                        }
                        break;
                }
            }
            if (inputEvent.type == InputEventType.Mouse_Moved) {
                if (MouseMiddleActivated) {
                    MouseEvent mouseEvent = inputEvent as MouseEvent;
                    Vector2 newPos = new Vector2(mouseEvent.pointX, mouseEvent.pointY);
                    // Speed is the pointer offset from the anchor divided by 50. An offset of
                    // (100, 0) gives (2, 0), which OnUpdate applies per second.
                    MouseMoveSpeed = (newPos - OriginalMiddlePos) / 50;
                    return true;
                }
            }

            if (inputEvent.type == InputEventType.Key_Released) {
                KeyboardEvent kbd = inputEvent as KeyboardEvent;
                if (MouseMiddleActivated) {
                    switch (kbd.key) {
                        case Key.Left:
                        case Key.Right:
                        case Key.Up:
                        case Key.Down:
                            ResetMouseMove();
                            break;
                    };
                    // Every key other than NoKey ends drift here, arrow keys included.
                    if (kbd.key != Key.NoKey) {
                        ResetMouseMove();
                        return true;
                    }
                }
            }

            return false;
        }

        private void ResetMouseMove() {
            MouseMiddleActivated = false;
            OriginalMiddlePos = MouseMoveSpeed = Vector2.Zero;
        }

        /// <summary>
        /// All start false and stay false until CaptureFocusChanged receives true.
        /// </summary>
        static bool CanNavigateByKeyBoard { get; set; } = false;
        static bool CanMoveByMouse { get; set; } = false;
        static bool CanZoomByMouse { get; set; } = false;
        /// <summary>
        /// Unsubscribes what OnPostStart attached. InputHook must exist at this point, so
        /// OnPostStart has to run first.
        /// </summary>
        public override void OnStop() {
            LayoutManagement layout = GameExt.GetLayoutManagement(World);
            if (layout != null) {
                layout.OnInteractableSelected -= OnInteractableSelected;
            }
            if (DoubleTapEvt != null) {
                DoubleTapEvt.OnDoubleTap -= OnDoubleTap;
            }

            InputHook.Dispose();
            InputHook = null;

            base.OnStop();
        }

        /// <summary>
        /// Wheel input is scaled by a negative factor, so a positive value lowers magnification.
        /// The factor is -0.05 on Win32, -0.01 elsewhere, and -0.25 when CAM_FastZoom is set. For
        /// example, a Win32 value of 120 gives -6, and the result is clamped to the magnification
        /// limits. If neither input changed, or their changes cancel to 0, nothing is raised.
        /// </summary>
        protected void OnZoom() {
            if (!CanZoomByMouse) return;
            if (!(ParentCamera != null) || !ParentCamera.Main)
                return;

            float targetZoom = 0;
            if (Zoom.HasChanged)
                targetZoom += Zoom.Value.Value;
            if (ZoomDown.HasChanged)
                targetZoom -= ZoomDown.Value.Value;
            if (targetZoom == 0) {
                return;
            }
            float scaling = PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32 ? -0.05f : -0.01f;
            if (CAM_FastZoom) {
                scaling = -0.25f;
            }
            targetZoom *= scaling;
            targetZoom = GameMath.Clamp(ParentCamera.Magnification + targetZoom, MagnificationMin, MagnificationMax);
            CameraCenterZoom?.Invoke(this, new CameraEventArgs(0, 0, targetZoom));
            // Clears touch history so a later touch release does not turn stale samples into a
            // fling.
            ResetSmoothing();
        }

        /// <summary>
        /// Ignored when the camera is not the main one or the layout reports mouse use. The tap
        /// point is the detector's start position, or the current pointer if the sender is not a
        /// TapDetector. The event carries the ground offset from the point under screen centre to
        /// the tap point, with Y dropped, plus the preferred selection zoom.
        /// </summary>
        protected void OnDoubleTap(object sender, EventArgs args) {
            if (!((ParentCamera != null) && ParentCamera.Main) ||
                (GameExt.GetLayoutManagement(World)?.IsUsingMouse ?? false))
                return;
            TapDetector td = sender as TapDetector;

            Vector2 screenPos = new Vector2((float)PosX.Value, (float)PosY.Value);
            Vector3 tapPos = td?.StartPos ?? screenPos.ToIsometricPos(ParentCamera);

            Vector2 desiredCenterOfScreenRatio = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);

            Vector3 screenCenterPos = (desiredCenterOfScreenRatio / 2).ToIsometricPos(ParentCamera);
            Vector3 delta = tapPos - screenCenterPos;
            delta.Y = 0;
            CameraDoubleTap?.Invoke(this, new CameraEventArgs(delta.X, delta.Z, PreferedZoomOnBuildingSelection));
            ResetSmoothing();
        }

        /// <summary>
        /// Map expansions above the player's level or not next to an unlocked area are ignored, and
        /// so are locked buildings. An expansion with no Data gets -1 as its unlock level and so
        /// never fails the level test.
        /// </summary>
        protected void OnInteractableSelected(InteractableComponent b) {
            if (b is MapExpansionComponent && (((b as MapExpansionComponent).Data?.UnlockLevel ?? -1) > (b as MapExpansionComponent).Player.Level ||
                                                !(b as MapExpansionComponent)._IsAdjacentToUnlockedArea())) return;
            if (b is BuildingComponent && !(b as BuildingComponent).IsUnlocked) return;

            SelectInteractable(b, false);
        }

        /// <summary>
        /// Reference point is (W/2, H/2), or (W/4, H/2) for an operational building that is neither
        /// decoration nor path. A production with items waiting for pickup goes back to (W/2, H/2).
        /// The offset raised moves the target to that screen point. The target is the first
        /// SelectionCameraAnchor found below the object, or else the centre of its map area.
        /// </summary>
        public void SelectInteractable(InteractableComponent b, bool force) {
            if ((b != null) && (ParentCamera != null) && ParentCamera.Main && (b.CenterCamOnInteraction || force)) {
                bool isInMiddle = b is BuildingComponent &&
                                  (b as BuildingComponent).Data.Type != Building.EType.Decoration &&
                                  (b as BuildingComponent).Data.Type != Building.EType.Path &&
                                  (b as BuildingComponent).IsOperational;

                if (b is ProductionComponent && (b as ProductionComponent).PickupQueue.Count() > 0) {
                    isInMiddle = false;
                }

                Vector2 desiredCenterOfScreenRatio = new Vector2(isInMiddle ? RenderTarget.ScreenRenderTarget.Width / 2f : RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);


                Vector3 screenCenterPos = (desiredCenterOfScreenRatio / 2).ToIsometricPos(ParentCamera);
                SelectionCameraAnchor sca = b.GameObject.FindComponents<SelectionCameraAnchor>(GameExt.FindDirection.Leaf).FirstOrDefault();
                Vector3 targetPos = sca == null ? b.MapArea.GetCenteredPositionVec() : sca.GameObject.WorldPosition;
                Vector3 delta = targetPos - screenCenterPos;
                delta.Y = 0;
                CameraBuildingSelected?.Invoke(this, new CameraEventArgs(delta.X, delta.Z, PreferedZoomOnBuildingSelection));
            }
        }

        /// <summary>
        /// Same target rules as SelectInteractable, but the reference screen point is always (W/2,
        /// 0.75H). On a 1920×1080 screen that is (960, 810), so the target ends up three quarters
        /// of the way down.
        /// </summary>
        public void CenterOnBuilding(InteractableComponent b, bool force) {
            if ((b != null) && (ParentCamera != null) && ParentCamera.Main && (b.CenterCamOnInteraction || force)) {
                bool isInMiddle = b is BuildingComponent &&
                                  (b as BuildingComponent).Data.Type != Building.EType.Decoration &&
                                  (b as BuildingComponent).Data.Type != Building.EType.Path &&
                                  (b as BuildingComponent).IsOperational;

                Vector2 desiredCenterOfScreenRatio = new Vector2(isInMiddle ? RenderTarget.ScreenRenderTarget.Width : RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height * 1.5f);
                Vector3 screenCenterPos = (desiredCenterOfScreenRatio / 2).ToIsometricPos(ParentCamera);
                SelectionCameraAnchor sca = b.GameObject.FindComponents<SelectionCameraAnchor>(GameExt.FindDirection.Leaf).FirstOrDefault();
                Vector3 targetPos = sca == null ? b.MapArea.GetCenteredPositionVec() : sca.GameObject.WorldPosition;
                Vector3 delta = targetPos - screenCenterPos;
                delta.Y = 0;
                CameraBuildingSelected?.Invoke(this, new CameraEventArgs(delta.X, delta.Z, PreferedZoomOnBuildingSelection));
            }
        }

        /// <summary>
        /// Moves the camera so the object sits under the given screen point. The target is chosen
        /// in order: a SelectionCameraAnchor below it, then an InteractableComponent's map-area
        /// centre, then the object's own world position.
        /// </summary>
        public void CenterObjectAt(GameObject go, Vector2 screenPos) {
            if (!(go != null && (ParentCamera != null)) || !ParentCamera.Main)
                return;
            Vector3 tapPos = screenPos.ToIsometricPos(ParentCamera);

            Vector3 targetPos = go.WorldPosition;

            SelectionCameraAnchor sca;
            InteractableComponent ic;
            if ((sca = go.FindComponent<SelectionCameraAnchor>(GameExt.FindDirection.Leaf)) != null) {
                targetPos = sca.GameObject.WorldPosition;
            } else if ((ic = go.FindComponent<InteractableComponent>(GameExt.FindDirection.Leaf)) != null) {
                targetPos = ic.MapArea.GetCenteredPositionVec();
            }

            Vector3 delta = targetPos - tapPos;
            delta.Y = 0;
            CameraBuildingSelected?.Invoke(this, new CameraEventArgs(delta.X, delta.Z, PreferedZoomOnBuildingSelection));
        }


        /// <summary>
        /// Centres the screen on a world position through CameraDoubleTap. The magnification sent
        /// is 2.8 by default, or the current value when isZoomDefault is false. Like OnDoubleTap,
        /// it does nothing while the mouse is in use.
        /// </summary>
        public void CenterAtPosition(Vector3 targetPosition, bool isZoomDefault = true) {
            if (!((ParentCamera != null) && ParentCamera.Main) || (GameExt.GetLayoutManagement(World)?.IsUsingMouse ?? false))
                return;

            Vector2 screenPos = new Vector2((float)PosX.Value, (float)PosY.Value);
            Vector3 tapPos = targetPosition;

            Vector2 desiredCenterOfScreenRatio = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);

            Vector3 screenCenterPos = (desiredCenterOfScreenRatio / 2).ToIsometricPos(ParentCamera);
            Vector3 delta = tapPos - screenCenterPos;
            delta.Y = 0;
            if (isZoomDefault) {
                CameraDoubleTap?.Invoke(this, new CameraEventArgs(delta.X, delta.Z, 2.8f));
            }
            else {
                CameraDoubleTap?.Invoke(this, new CameraEventArgs(delta.X, delta.Z, ParentCamera.Magnification));
            }
            ResetSmoothing();
        }

        /// <summary>
        /// Clears the fling history in lastX and lastZ and the per-finger smoothing buffers, so the
        /// next touch starts with no earlier samples.
        /// </summary>
        protected void ResetSmoothing() {
            lastX.Reset();
            lastZ.Reset();
            lastTouchX.Reset();
            lastTouchY.Reset();
            lastTouchX2.Reset();
            lastTouchY2.Reset();
        }

        public override void OnPostUpdate() {
            CameraPostUpdate?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Order matters here. Transitions are stepped, and their current values, or the present
        /// pose when none is running, are applied before keyboard and mouse drift add to them.
        /// Clamp then fixes the result. Touch handling runs only for the main camera and outside
        /// cutscenes.
        /// </summary>
        public override void OnUpdate() {
            base.OnUpdate();

            DoubleTapEvt.OnUpdate(World.DeltaTime.Seconds, new Vector2((float)MoveX.Value, (float)MoveY.Value));

            // Listeners receive the longest remaining duration of the three pan and zoom
            // transitions.
            float maxDuration = GameMath.Max(cameraPanXTransition.Duration, cameraPanZTransition.Duration, cameraZoomTransition.Duration);
            CameraTransitionUpdate?.Invoke(this, new CameraTransitionEventArgs(maxDuration));

            float fdt = World.DeltaTime.Seconds;

            cameraPanXTransition.Run(fdt);
            cameraPanZTransition.Run(fdt);
            cameraZoomTransition.Run(fdt);

            SetMoveZoom(cameraPanXTransition.CurrentValueOrDefault(GameObject.WorldPosition.X),
                         cameraPanZTransition.CurrentValueOrDefault(GameObject.WorldPosition.Z),
                         cameraZoomTransition.CurrentValueOrDefault(ParentCamera.Magnification));

            UpdateKey();

            if (MouseMiddleActivated) {
                // Milliseconds × 0.001 converts the frame time to seconds, so MouseMoveSpeed is in
                // world units per second before the -45° isometric rotation.
                Vector2 isoMove = MouseMoveSpeed * (World.DeltaTime.Milliseconds * 0.001f);
                isoMove = Vector2.Rotate(isoMove, Angle.FromDegrees(-45));

                AddMoveZoom(isoMove.X, isoMove.Y, 0);
            }

            Clamp();

            if (!(ParentCamera != null) || !ParentCamera.Main) {
                ResetSmoothing();
                return;
            }
            if (GameObject.World.EnumerateActiveComponents<CinematicManager>().FirstOrDefault()?.IsPlayingCutscene ?? false) {
                ResetSmoothing();
                return;
            }

            // In mouse mode, touch smoothing is cleared unless both touches are held.
            if ((GameExt.GetLayoutManagement(World)?.IsUsingMouse ?? false) && (!Touch.IsPressed || !Touch2.IsPressed))
                ResetSmoothing();

            // With no finger down, any stored movement is sent as a fling. The weighted average
            // offset divided by the average sample time gives a velocity.
            if (!Touch.IsPressed && !Touch2.IsPressed) {
                if (!lastX.Empty() || !lastZ.Empty()) {
                    InvokeCameraTouchEnd(new CameraEventArgs(lastX.GetPonderedAvg() / lastX.GetAvgDeltaSec(), lastZ.GetPonderedAvg() / lastZ.GetAvgDeltaSec(), 0));
                }
                ResetSmoothing();
            }

            Vector3 curWorldPos = Vector3.Zero, curWorldPos2 = Vector3.Zero;
            UpdateTouch(lastTouchX, lastTouchY, PosX, PosY, Touch.IsPressed, wasTouchPressed, out curWorldPos, ref originPos);
            UpdateTouch(lastTouchX2, lastTouchY2, PosX2, PosY2, Touch2.IsPressed, wasTouch2Pressed, out curWorldPos2, ref originPos2);

            // When a two-finger gesture drops a finger, both origins are moved to the current
            // points so the remaining finger does not jump.
            if ((wasTouchPressed && wasTouch2Pressed) && (!Touch.IsPressed || !Touch2.IsPressed)) {
                originPos = curWorldPos;
                originPos2 = curWorldPos2;
            }
            float ideal = CalculateIdealZoom(curWorldPos, curWorldPos2, originPos, originPos2);

            // The pinch zoom is applied only for a moment, so that the second UpdateTouch pass
            // maps the fingers under the new magnification and the pan matches the zoomed view.
            // Magnification is then restored, and the real change leaves through
            // InvokeCameraTouchHandle.
            float tmp = ParentCamera.Magnification;

            ParentCamera.Magnification = ParentCamera.Magnification += ideal;
            ParentCamera.Magnification = GameMath.Clamp(ParentCamera.Magnification, MagnificationMin, MagnificationMax);

            UpdateTouch(lastTouchX, lastTouchY, PosX, PosY, Touch.IsPressed, wasTouchPressed, out curWorldPos, ref originPos);
            UpdateTouch(lastTouchX2, lastTouchY2, PosX2, PosY2, Touch2.IsPressed, wasTouch2Pressed, out curWorldPos2, ref originPos2);

            Vector3 ideal2 = CalculateIdealPan(curWorldPos, curWorldPos2, originPos, originPos2);

            ParentCamera.Magnification = tmp;
            if (ideal2.X != 0 || ideal2.Z != 0 || ideal != 0) {
                lastX.Add(fdt, ideal2.X);
                lastZ.Add(fdt, ideal2.Z);

                // Movement is still recorded for a later fling even when interaction is locked or
                // mouse mode blocks the handle event.
                if (!InteractableComponent.InteractionLocked &&
                    !((GameExt.GetLayoutManagement(World)?.IsUsingMouse ?? false) && (!Touch.IsPressed || !Touch2.IsPressed))) {
                    InvokeCameraTouchHandle(new CameraEventArgs(ideal2.X, ideal2.Z, ideal));
                }
            }

            wasTouchPressed = Touch.IsPressed;
            wasTouch2Pressed = Touch2.IsPressed;
        }
        protected CircularBuffered lastTouchX = new CircularBuffered(1);
        protected CircularBuffered lastTouchY = new CircularBuffered(1);
        protected CircularBuffered lastTouchX2 = new CircularBuffered(1);
        protected CircularBuffered lastTouchY2 = new CircularBuffered(1);
        /// <summary>
        /// While pressed, this adds the raw screen position to the buffers and maps their weighted
        /// average to the isometric ground. When released, it clears the buffers and returns a zero
        /// world position. On the first pressed frame it also sets origin to that world point.
        /// </summary>
        void UpdateTouch(CircularBuffered bufX, CircularBuffered bufY, InputAction x, InputAction y, bool isPresed, bool wasPressed, out Vector3 worldPos, ref Vector3 origin) {
            float fdt = World.DeltaTime.Seconds;
            Vector2 screenPos = Vector2.Zero;
            worldPos = Vector3.Zero;
            if (isPresed) {
                bufX.Add(fdt, (float)x.Value);
                bufY.Add(fdt, (float)y.Value);

                screenPos = new Vector2(bufX.GetPonderedAvg(), bufY.GetPonderedAvg());
                worldPos = screenPos.ToIsometricPos(ParentCamera);

            } else {
                bufX.Reset();
                bufY.Reset();
            }

            if (isPresed && !wasPressed) {
                origin = worldPos;
            }
        }

        [Debug("Debug")]
        public static bool CAM_FastZoom { get; set; } = false;
        /// <summary>
        /// Ratio of the start distance to the current distance between the fingers. For example,
        /// fingers that began 4 units apart and are now 2 apart give a ratio of 2. At magnification
        /// 2 that gives a target of 4, so the result is +2. Without two fingers down the result is
        /// 0.
        /// </summary>
        private float CalculateIdealZoom(Vector3 curWorldPos, Vector3 curWorldPos2, Vector3 originPos, Vector3 originPos2) {
            float idealZoom = 0;
            if (Touch.IsPressed && Touch2.IsPressed) {
                var desired = originPos2 - originPos;
                var desiredLen = (desired).Length;
                var cur = curWorldPos2 - curWorldPos;
                var curLen = (cur).Length;
                var ratio = desiredLen / curLen;

                float currentMagnification = ParentCamera.Magnification;
                float targetMag = currentMagnification * ratio;

                idealZoom = targetMag - currentMagnification;
            }
            return idealZoom;
        }

        /// <summary>
        /// One finger gives origin minus current. For example, origin (3,0,1) and current (1,0,1)
        /// give (2,0,0). With two fingers, the two offsets are averaged.
        /// </summary>
        private Vector3 CalculateIdealPan(Vector3 curWorldPos, Vector3 curWorldPos2, Vector3 originPos, Vector3 originPos2) {
            Vector3 ideal = Vector3.Zero;
            if (Touch.IsPressed) {
                ideal = originPos - curWorldPos;
            }
            if (Touch2.IsPressed) {
                ideal += originPos2 - curWorldPos2;
                if (Touch.IsPressed) {
                    ideal /= 2;
                }
            }
            return ideal;
        }

        /// <summary>
        /// Maps the four screen corners onto the ground, takes their bounding box, and shifts the
        /// camera so that box stays inside the panning box. For example, minEdge.X = -7 against
        /// PanningBoxMin.X = -5 gives a correction of +2. If the view is wider than the box, the
        /// max-edge check runs last and its correction wins.
        /// </summary>
        public void Clamp() {
            ParentCamera.Magnification = GameMath.Clamp(ParentCamera.Magnification, MagnificationMin, MagnificationMax);

            Vector2 corner1 = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
            Vector2 corner2 = new Vector2(0, 0);

            List<Vector3> points = new List<Vector3>();
            points.Add(corner1.ToIsometricPos(ParentCamera));
            points.Add(corner2.ToIsometricPos(ParentCamera));
            points.Add(new Vector2(0, corner1.Y).ToIsometricPos(ParentCamera));
            points.Add(new Vector2(corner1.X, 0).ToIsometricPos(ParentCamera));

            AxisBox3 isoAABB = AxisBox3.FromPoints(points);
            Vector3 minEdge = isoAABB.MinEdge;
            Vector3 maxEdge = isoAABB.MaxEdge;
            Vector3 correction = Vector3.Zero;

            if (minEdge.X < PanningBoxMin.X) {
                correction.X = PanningBoxMin.X - minEdge.X;
            }

            if (minEdge.Z < PanningBoxMin.Z) {
                correction.Z = PanningBoxMin.Z - minEdge.Z;
            }

            if (maxEdge.X > PanningBoxMax.X) {
                correction.X = PanningBoxMax.X - maxEdge.X;
            }

            if (maxEdge.Z > PanningBoxMax.Z) {
                correction.Z = PanningBoxMax.Z - maxEdge.Z;
            }
            Vector3 wp = GameObject.WorldPosition;
            wp += correction;
            GameObject.WorldPosition = wp;
        }

        /// <summary>
        /// Finds the ground direction from the point under screen pixel (0,0) to the point under a
        /// pixel offset of ±10 on each border axis the position is in. CameraBorderTouched then
        /// receives that direction as a unit X/Z vector. For example, a screen ratio X of 0.05 with
        /// a 0.1 border gives an offset of (-10, 0).
        /// </summary>
        public void TestAutoPanning(Vector3 pos) {
            Vector2 ratioCoords = ParentCamera.WorldToScreenRatio(pos);
            Vector2 positionToFakeRatio = Vector2.Zero;
            Vector3 center = positionToFakeRatio.ToIsometricPos(ParentCamera);

            if (ratioCoords.X < AutoPanBorderWidthRatio) {
                positionToFakeRatio.X -= 10;
            } else if (ratioCoords.X > (1 - AutoPanBorderWidthRatio)) {
                positionToFakeRatio.X += 10;
            }

            if (ratioCoords.Y < AutoPanBorderWidthRatio) {
                positionToFakeRatio.Y -= 10;
            } else if (ratioCoords.Y > (1 - AutoPanBorderWidthRatio)) {
                positionToFakeRatio.Y += 10;
            }
            Vector3 validCenter = positionToFakeRatio.ToIsometricPos(ParentCamera);
            validCenter -= center;
            if (validCenter.LengthSq > 0) {
                validCenter.Normalize();
                CameraBorderTouched?.Invoke(this, new CameraEventArgs(validCenter.X, validCenter.Z, 0));
            }
        }

        /// <summary>
        /// Casts the camera's forward ray, 1000 units long, onto the y = 0 ground plane. The camera
        /// is then shifted by the board position minus that hit point, so it ends up looking at
        /// boardPos. A positive time animates X and Z with p1, p2 and interruptible. Zero or a
        /// negative time moves the camera at once and keeps the current magnification.
        /// </summary>
        public void PanCameraTo(Vector3 boardPos, float time, Vector2 p1, Vector2 p2, bool interruptible = true) {
            Vector3 offset = new Vector3(boardPos.X, 0, boardPos.Z);

            Vector3 direction = Vector3.Front;
            direction = GameObject.WorldRotation * direction;

            Plane groundPlane = Plane.FromPointNormal(new Vector3(0, 0, 0), Vector3.Up);
            Line3 lineToDestination = new Line3(GameObject.WorldPosition, GameObject.WorldPosition + (direction * 1000));
            Vector3 groundCameraPosition = groundPlane.IntersectWithLine(lineToDestination);
            groundCameraPosition.Y = 0;

            Vector3 targetPos = GameObject.WorldPosition + (offset - groundCameraPosition);

            if (time > 0) {
                cameraPanXTransition.StartTransition(GameObject.WorldPosition.X, targetPos.X, time, p1, p2, interruptible);
                cameraPanZTransition.StartTransition(GameObject.WorldPosition.Z, targetPos.Z, time, p1, p2, interruptible);
            } else {
                SetMoveZoom(targetPos.X, targetPos.Z, ParentCamera.Magnification);
            }
        }
    }
}
