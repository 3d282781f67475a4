/*
 * Drives a showroom where cars from the player's progression sit on a ring of loader slots, and a
 * camera either turns between the slots or orbits one of them. OnCreate builds the ring and places
 * the camera. OnStart waits for progression data, and then loadCars fills a five-car window around
 * the current car. nextCar, previousCar and loadSpecificCar shift that window, load the car that
 * enters it and add to a target yaw that OnUpdate eases the camera pivot toward.
 * SwitchRotationMode saves the camera pose and hands OnUpdate to orbit mode, where drag, wheel and
 * pinch steer orbit speed, height and distance; user actions also restart an idle timer that
 * otherwise switches to an animated camera.
 */
using static Ixtarex.Engine.Keyboard;
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using static Game.Inputs.FlashDevice;
using Game.Components.Level;
using Ixtarex.Engine.Input;
using Game.Data;

namespace Game.Components.Graphics.MenuRoom
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Menu/ShowRoomComponent", false)]
    public class ShowRoomComponent : GameInputComponent
    {
        /// <summary>
        /// Scales vertical drag (MoveY) into a change of camera height in the current slot's object
        /// space; at 0.01, a drag of 50 raises the camera by 0.5.
        /// </summary>
        public float PitchMult { get; set; } = 0.01f;

        /// <summary>
        /// Bounds of the camera height in slot object space, applied by UpdatePitchPosition after
        /// each drag step.
        /// </summary>
        public float MaxY { get; set; } = 15;
        public float MinY { get; set; } = 1;

        /// <summary>
        /// Found in OnCreate as the first camera under the child named "camera". Its GameObject
        /// becomes CameraLocalGo, and that object's parent becomes CameraPivotGo. The pivot's yaw
        /// turns the view between slots, while orbit mode moves CameraLocalGo.
        /// </summary>
        public CameraComponent MainCamera = null;
        public GameObject CameraPivotGo = null;
        public GameObject CameraLocalGo = null;

        /// <summary>
        /// The animated camera's pivot is moved onto the current slot after each car change, so the
        /// idle animation plays around the car in front.
        /// </summary>
        public GameObject AnimatedCameraPivotGo = null;
        public AnimationBinderComponent AnimatedCamControler = null;
        public CameraComponent AnimatedCamera = null;

        /// <summary>
        /// Orbit speed in degrees per second, added to orbitTime each frame. A drag adds MoveX
        /// times Mult, and ApplySlowDownFactor decays it. With Mult at its default of 0, dragging
        /// does not spin the orbit.
        /// </summary>
        public float curMult { get; private set; }
        public float Mult { get; set; } = 0.00f;
        public float SlowDownFactor { get; set; } = 0f;
        public float SlowDownExp { get; set; } = 0f;
        /// <summary>
        /// A positive value caps the magnitude of curMult; zero or less leaves it uncapped.
        /// </summary>
        public float MaxRotationSpeed { get; set; }
        /// <summary>
        /// Idle seconds before CheckForTriggerInactivityCam switches to the animated camera.
        /// </summary>
        public float SecondOfInactivityToTriggerAnim { get; set; } = 8.0f;

        /// <summary>
        /// Orbit radius around the current slot. It is set to distanceCamDefault when orbit mode
        /// starts and clamped by UpdateInput to [MagnificationMin, MagnificationMax].
        /// </summary>
        private float curDistanceCam;
        /// <summary>
        /// Finger distance in the previous pinch frame; 0 means no pinch is in progress, so the
        /// next pinch frame only records a length.
        /// </summary>
        private float lastZoomLength;

        /// <summary>
        /// Ring radius: each slot sits sizeRadius from the ring center.
        /// </summary>
        public float sizeRadius { get; set; } = 10;
        /// <summary>
        /// Number of ring slots. angleByCar is 360 / nbCars, which is 60 degrees for 6, and every
        /// slot index is wrapped modulo this count.
        /// </summary>
        public int nbCars { get; set; } = 6;
        /// <summary>
        /// Distance from slot 0 to the camera at creation, and the orbit radius when orbit mode
        /// starts.
        /// </summary>
        public float distanceCamDefault { get; set; } = 5.0f;
        /// <summary>
        /// MultZoom scales wheel input. Pinch deltas scale by (MagnificationMax - MagnificationMin)
        /// / MagnificationFactor, times curDistanceCam raised to MagnificationExponent. Max and Min
        /// also bound curDistanceCam.
        /// </summary>
        public float MultZoom { get; set; } = 0.001f;
        public float MagnificationFactor { get; set; } = 3000.0f;
        public float MagnificationMax { get; set; } = 6.0f;
        public float MagnificationMin { get; set; } = 3.5f;
        public float MagnificationExponent { get; set; } = 0.001f;

        /// <summary>
        /// Container for the ring slots, created with CanSave off so the generated slots are not
        /// saved with the scene.
        /// </summary>
        private GameObject _visualLoadersGO = null;
        private List<VisualLoaderComponent> _visualLoaders;

        /// <summary>
        /// Yaw between neighbouring slots in degrees, set in OnCreate.
        /// </summary>
        private float angleByCar = 0;

        /// <summary>
        /// Set from the SafeLoader callback in OnStart; loadCars does nothing while it is null.
        /// </summary>
        private PlayerProgressionComponent _progression = null;

        /// <summary>
        /// Distinct car data from the player's progression, in progression order; filled by
        /// loadCars.
        /// </summary>
        private List<Car> _cars = new List<Car>();
        /// <summary>
        /// _currentCarIndex indexes _cars and _currentVisualLoaderIndex indexes the slots. Both
        /// advance together but wrap separately, because the car count and the slot count differ.
        /// </summary>
        private int _currentCarIndex = 0;
        private int _currentVisualLoaderIndex = 0;
        /// <summary>
        /// Size of the window of cars kept loaded around the current one. Half of it, floored (2
        /// for 5), is the carOffset on each side, so with 6 slots one slot sits outside the window.
        /// </summary>
        private int _nbCarToLoadOnInit = 5;

        /// <summary>
        /// Pivot yaw in degrees. Car changes add ±angleByCar to _targetAngle without wrapping, and
        /// OnUpdate eases _currentAngle toward it.
        /// </summary>
        private float _currentAngle = 0f;
        private float _targetAngle = 0f;
        /// <summary>
        /// Direction of the last car change: -1 for next, +1 for previous. loadSpecificCar
        /// multiplies it by carOffset + 1 for a jump.
        /// </summary>
        private float _dirRot = 1f;

        /// <summary>
        /// Token of the car to show first, taken from level transfer data in OnCreate; loadCars
        /// falls back to index 0 when it matches nothing.
        /// </summary>
        private string _TokenCarIDToLoad = string.Empty;

        /// <summary>
        /// Returns the live list, not a copy, so callers see later loads.
        /// </summary>
        public List<Car> CarList
        {
            get
            {
                return _cars;
            }
        }
        public int CurrentCarIndex
        {
            get
            {
                return _currentCarIndex;
            }
        }

        public bool RotationCarActivated
        {
            get
            {
                return _rotationActivated;
            }
        }

        //CAMERA ROTATION
        private Vector3 curCamRot;
        /// <summary>
        /// Camera pose saved when orbit mode starts. curCamPos and curCamRot are restored when it
        /// ends, curCamRotLoc.X offsets the pitch while orbiting, and curCamPos also seeds the
        /// orbit angle.
        /// </summary>
        private Vector3 curCamRotLoc;
        private Vector3 curCamPos;

        /// <summary>
        /// Orbit angle in degrees around the current slot, measured in its object space from local
        /// +X toward +Z.
        /// </summary>
        protected float orbitTime = 0;

        /// <summary>
        /// True while orbit mode is on; false while the carousel is active.
        /// </summary>
        private bool _rotationActivated = false;

        /// <summary>
        /// OnFirstCarLoaded fires once, when slot 0 reports its first load, or from loadCars when
        /// there are no cars. OnSpecificCarSelected fires at the end of loadSpecificCar unless the
        /// token was not found.
        /// </summary>
        public event EventHandler<EventArgs> OnFirstCarLoaded;
        public event EventHandler<EventArgs> OnSpecificCarSelected;

        /// <summary>
        /// World time of the last user action, compared by CheckForTriggerInactivityCam.
        /// </summary>
        private Ixtarex.Engine.Time _lastActivityTime;

        /// <summary>
        /// Declares the input actions and binds them in the ShowRoom preset: wheel up and down for
        /// zoom, touch 0 and touch 1 with their deltas and absolute positions, and the left Control
        /// key as a second way to press Touch2. The preset only takes effect once OnActivate binds
        /// it.
        /// </summary>
        public ShowRoomComponent()
            : base()
        {
            Zoom = CreateInputAction("Zoom");
            ZoomDown = CreateInputAction("ZoomDown");
            Touch = CreateInputAction("Touch");
            MoveX = CreateInputAction("MoveX");
            MoveY = CreateInputAction("MoveY");
            Touch2 = CreateInputAction("Touch2");
            MoveX2 = CreateInputAction("MoveX2");
            MoveY2 = CreateInputAction("MoveY2");
            PosX = CreateInputAction("PosX");
            PosY = CreateInputAction("PosY");
            PosX2 = CreateInputAction("PosX2");
            PosY2 = CreateInputAction("PosY2");

            showRoomPreset.AddBinding("Zoom", Ixtarex.Engine.Mouse.InputSource.WheelPositive);
            showRoomPreset.AddBinding("ZoomDown", Ixtarex.Engine.Mouse.InputSource.WheelNegative);
            showRoomPreset.AddBinding("Touch", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch0));
            showRoomPreset.AddBinding("MoveX", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch0DeltaX));
            showRoomPreset.AddBinding("MoveY", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch0DeltaY));
            showRoomPreset.AddBinding("Touch2", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch1));
            showRoomPreset.AddBinding("Touch2", Ixtarex.Engine.Keyboard.Key.LeftControl);
            showRoomPreset.AddBinding("MoveX2", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch1DeltaX));
            showRoomPreset.AddBinding("MoveY2", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch1DeltaY));
            showRoomPreset.AddBinding("PosX", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch0AbsX));
            showRoomPreset.AddBinding("PosY", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch0AbsY));
            showRoomPreset.AddBinding("PosX2", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch1AbsX));
            showRoomPreset.AddBinding("PosY2", new global::Game.Inputs.FlashDevice.Binding(InputSource.Touch1AbsY));
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this preset already exists when
        /// the constructor adds bindings to it.
        /// </summary>
        protected readonly GameInputPreset showRoomPreset = new GameInputPreset("ShowRoom");

        /// <summary>
        /// Returns null rather than throwing when the slot index is past the list.
        /// </summary>
        private GameObject getCurrentVisualLoader()
        {
            return _currentVisualLoaderIndex < _visualLoaders.Count ? _visualLoaders[_currentVisualLoaderIndex].GameObject : null;
        }

        /// <summary>
        /// Remainder that is never negative for positive m, so indices wrap both ways: mod(-2, 6)
        /// is 4 and mod(7, 6) is 1.
        /// </summary>
        private int mod(int x, int m)
        {
            return (x % m + m) % m;
        }

        /// <summary>
        /// Wraps an index into _cars, returning 0 for an empty list so no modulo by zero is taken.
        /// </summary>
        private int modCar(int index)
        {
            return _cars.Count() > 0 ? mod(index, _cars.Count()) : 0;
        }

        //input
        public readonly InputAction Zoom;
        /// <summary>
        /// Zoom and ZoomDown read wheel steps, and Touch and Touch2 are pressed states. MoveX/MoveY
        /// are per-frame deltas of touch 0 and PosX/PosY its absolute position, with the 2 variants
        /// reading touch 1.
        /// </summary>
        public readonly InputAction ZoomDown;
        public readonly InputAction Touch;
        public readonly InputAction Touch2;
        public readonly InputAction MoveX;
        public readonly InputAction MoveY;
        public readonly InputAction MoveX2;
        public readonly InputAction MoveY2;
        public readonly InputAction PosX;
        public readonly InputAction PosY;
        public readonly InputAction PosX2;
        public readonly InputAction PosY2;

        /// <summary>
        /// Eases curMult toward zero by SlowDownFactor × |curMult × dt|^SlowDownExp per frame.
        /// Example: factor 0.5, exponent 1, curMult 2 and dt 0.5 give 0.5, so curMult drops to 1.5.
        /// With the default factor of 0, nothing decays.
        /// </summary>
        protected void ApplySlowDownFactor()
        {
            float slowDownResult = SlowDownFactor * GameMath.Pow(GameMath.Abs(curMult * World.DeltaTime.Seconds), SlowDownExp);
            curMult -= slowDownResult * GameMath.Sign(curMult);

            // Snaps small residual speeds to zero so the orbit stops instead of creeping.
            if (GameMath.Abs(curMult) < 0.005f)
                curMult = 0;
        }

        /// <summary>
        /// Resolves the cameras, builds nbCars empty slots on a ring, places the camera in front of
        /// slot 0 and reads the token of the car to show first. Slots stay empty until loadCars
        /// runs from OnStart.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            MainCamera = GameObject.GetChildByName("camera", false)?.FindComponents<CameraComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();
            CameraLocalGo = MainCamera.GameObject;
            CameraPivotGo = CameraLocalGo.Parent;

            AnimatedCameraPivotGo = GameObject.GetChildByName("AnimatedCam", false);
            // The animated camera is optional; with no child under AnimatedCam, the idle animation
            // never triggers.
            if (AnimatedCameraPivotGo.Children.Count() > 0)
            {
                AnimatedCamControler = AnimatedCameraPivotGo.Children.ElementAt(0).GetComponent<AnimationBinderComponent>();
                AnimatedCamControler.EventHandlers += AnimatedCamControler_EventHandlers;

                AnimatedCamera = AnimatedCameraPivotGo.Children.ElementAt(0)?.FindComponents<CameraComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();
            }

            _visualLoaders = new List<VisualLoaderComponent>();
            _visualLoadersGO = GameObject.AddGameObject(null, "visualLoaders");
            _visualLoadersGO.CanSave = false;
            // For example, 6 slots give 60 degrees each.
            angleByCar = 360f / nbCars;

            // Transfer data addressed to this type may carry the token of the car to show first;
            // an empty token is ignored.
            DataLevelTransfertComponent dataLevelTransfertComponent = GameApplication.Instance.World.GetGlobalComponent<DataLevelTransfertComponent>();
            if (dataLevelTransfertComponent != null)
            {
                DataToTransfert dataToTransfert = null;
                if (dataLevelTransfertComponent.GetDataForMe(typeof(ShowRoomComponent), out dataToTransfert))
                {
                    ShowRoomDataToTransfert showRoomDataToTransfert = dataToTransfert as ShowRoomDataToTransfert;
                    if (showRoomDataToTransfert != null && showRoomDataToTransfert.TokenCarId != string.Empty)
                    {
                        _TokenCarIDToLoad = showRoomDataToTransfert.TokenCarId;
                    }
                }
            }

            for (int i = 0; i < nbCars; i++)
            {
                GameObject visualLoader = _visualLoadersGO.AddGameObject(null, string.Format("VisualGameObject{0}", i));
                _visualLoaders.Add(visualLoader.AddComponent<VisualLoaderComponent>());
                _visualLoaders.LastOrDefault().VisualContainer = visualLoader;
                // Slot i sits at distance sizeRadius, rotated by -i × angleByCar about Y, matching
                // the -angleByCar step that nextCar adds to the pivot.
                visualLoader.LocalPosition = Vector3.Transform(new Vector3(0, 0, -sizeRadius), Matrix4.CreateRotationY(Angle.FromDegrees(i * -angleByCar)));
                Vector3 camToVisualDir = visualLoader.LocalPosition.GetNormalized() * -1.0f;

                // The angle to -Z alone spans only half a turn. When the direction toward the
                // center has a negative cosine against -X, the yaw is mirrored to 360 minus it.
                // For slot 0 at (0, 0, -sizeRadius), the direction is +Z, the angle is 180 and the
                // cosine is 0, so the yaw stays 180.
                Angle rotY = camToVisualDir.AngleBetween(new Vector3(0, 0, -1));
                float dotRight = GameMath.Cos(camToVisualDir.AngleBetween(new Vector3(-1, 0, 0)));
                if (dotRight < 0)
                {
                    rotY = Angle.FromDegrees(360.0f - rotY.Degrees);
                }
                // Yaw toward the center plus a fixed 30-degree turn, also kept as InitialRotation.
                visualLoader.WorldRotation = GameExQuat.FromEuler(Angle.FromDegrees(0), rotY, Angle.FromDegrees(0)) * GameExQuat.FromEulerDeg(new Vector3(0, 30.0f, 0));
                _visualLoaders.Last().InitialRotation = GameExQuat.FromEuler(Angle.FromDegrees(0), rotY, Angle.FromDegrees(0)) * GameExQuat.FromEulerDeg(new Vector3(0, 30.0f, 0));

                // The camera goes between slot 0 and the center, distanceCamDefault from the slot,
                // at its own height: with radius 10 and distance 5 it lands at (0, height, -5).
                if (i == 0 && MainCamera != null)
                {
                    Vector3 newCamPos = visualLoader.LocalPosition + -visualLoader.LocalPosition.GetNormalized() * distanceCamDefault;
                    newCamPos.Y = CameraLocalGo.LocalPosition.Y;
                    CameraLocalGo.LocalPosition = newCamPos;

                    // Only slot 0 reports the first load, because loadCars puts the current car
                    // there.
                    visualLoader.GetComponent<VisualLoaderComponent>().OnGameObjectLoaded += OnCarFirstLoaded;

                    AnimatedCameraPivotGo.WorldPosition = visualLoader.WorldPosition;
                }
            }
        }

        /// <summary>
        /// When the idle clip ends, control returns to the main camera and the idle timer restarts.
        /// </summary>
        private void AnimatedCamControler_EventHandlers(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                ResetCamera();
            }
        }

        /// <summary>
        /// Same full-turn yaw as in OnCreate, but without the 30-degree turn and written as a local
        /// rotation; null slots are ignored.
        /// </summary>
        protected void ResetOrientationLoader(GameObject visualLoader)
        {
            if (visualLoader != null)
            {
                Vector3 camToVisualDir = visualLoader.LocalPosition.GetNormalized() * -1.0f;
                Angle rotY = camToVisualDir.AngleBetween(new Vector3(0, 0, -1));
                float dotRight = GameMath.Cos(camToVisualDir.AngleBetween(new Vector3(-1, 0, 0)));
                if (dotRight < 0)
                {
                    rotY = Angle.FromDegrees(360.0f - rotY.Degrees);
                }
                visualLoader.LocalRotation = GameExQuat.FromEuler(Angle.FromDegrees(0), rotY, Angle.FromDegrees(0));
            }
        }

        protected void UpdateLastActivity()
        {
            _lastActivityTime = World.TotalTime;
        }

        /// <summary>
        /// Rewinds the clip and makes the animated camera main when the main camera is active and
        /// more than SecondOfInactivityToTriggerAnim seconds have passed since the last action.
        /// </summary>
        protected void CheckForTriggerInactivityCam()
        {
            if (AnimatedCamControler != null && AnimatedCamera != null && MainCamera.Main && (World.TotalTime - _lastActivityTime).Seconds > SecondOfInactivityToTriggerAnim)
            {
                AnimatedCamControler.Time = 0;
                AnimatedCamera.Main = true;
            }
        }

        /// <summary>
        /// Called by car changes, drags and pinches, so each of them brings back the main camera
        /// and restarts the idle count.
        /// </summary>
        public void ResetCamera()
        {
            if (!MainCamera.Main) MainCamera.Main = true;
            UpdateLastActivity();
        }

        /// <summary>
        /// Forwards the first load to OnFirstCarLoaded, even for a sender of another type. It then
        /// unsubscribes, so later reloads of slot 0 do not fire it again.
        /// </summary>
        protected void OnCarFirstLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            OnFirstCarLoaded?.Invoke(sender, e);
            if (sender is VisualLoaderComponent visualLoaderComp)
            {
                visualLoaderComp.OnGameObjectLoaded -= OnCarFirstLoaded;
                ResetCamera();
            }
        }

        /// <summary>
        /// Reads input for orbit mode; OnUpdate calls it only while orbit mode is on.
        /// </summary>
        public void UpdateInput()
        {
            // Exactly one of the two touches pressed means a drag that spins the orbit; both
            // pressed means a pinch.
            bool _rotationCar = ((Touch2.IsPressed || Touch.IsPressed) && !(Touch2.IsPressed && Touch.IsPressed));
            if (_rotationCar)
            {
                ResetCamera();
                curMult += ((float)MoveX) * Mult;
                if (MaxRotationSpeed > 0)
                {
                    float absValue = GameMath.Abs(curMult);
                    absValue = GameMath.Min(absValue, MaxRotationSpeed);
                    curMult = absValue * GameMath.Sign(curMult);
                }
            }

            // Positive wheel steps shrink the radius and negative ones grow it.
            curDistanceCam -= MultZoom * ((float)Zoom.Value - (float)ZoomDown.Value);

            if (Touch2.IsPressed && Touch.IsPressed)
            {
                ResetCamera();
                Vector2 pos0 = new Vector2((float)PosX.Value, (float)PosY.Value);
                Vector2 pos1 = new Vector2((float)PosX2.Value, (float)PosY2.Value);

                Vector2 forward = pos1 - pos0;
                float len = forward.Length;
                float deltaLen = len - lastZoomLength;
                // The first pinch frame has no previous length and only records one. After that,
                // spreading the fingers shrinks the radius: with the defaults, a growth of 30 at
                // radius 5 gives 30 × 2.5 / 3000 × 5^0.001 ≈ 0.025.
                if (lastZoomLength != 0.0f)
                {
                    float maxMinMagnification = MagnificationMax - MagnificationMin;
                    float power = (float)Math.Pow((double)curDistanceCam, (double)MagnificationExponent);
                    float deltaZoom = deltaLen * maxMinMagnification / MagnificationFactor * power;
                    curDistanceCam -= deltaZoom;
                }
                lastZoomLength = len;
            }
            else
            {
                lastZoomLength = 0.0f;
            }

            // With the defaults this keeps the radius within [3.5, 6], and it also catches wheel
            // zoom.
            curDistanceCam = GameMath.Max(curDistanceCam, MagnificationMin);
            curDistanceCam = GameMath.Min(curDistanceCam, MagnificationMax);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            GameInputManagerComponent gim = World.GetGlobalComponent<GameInputManagerComponent>();
            gim?.UnbindGameInput(this);
        }

        /// <summary>
        /// Binds the ShowRoom preset while active, and OnDeactivate unbinds it; with no input
        /// manager, both do nothing.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            GameInputManagerComponent gim = World.GetGlobalComponent<GameInputManagerComponent>();
            gim?.BindGameInput(this, showRoomPreset);

        }

        /// <summary>
        /// Toggles between carousel and orbit modes. Entering saves the camera pose before
        /// GetCurrentOrbitTime reads the saved position, then resets the radius and pinch state;
        /// without a current slot, nothing is saved. Leaving stops the orbit, restores the saved
        /// pose and snaps the pivot to its target yaw, so a pending turn ends at once.
        /// </summary>
        public void SwitchRotationMode()
        {
            ResetCamera();

            _rotationActivated = !_rotationActivated;

            if (_rotationActivated)
            {
                GameObject currentVisualLoaderObj = getCurrentVisualLoader();
                if (currentVisualLoaderObj != null)
                {
                    this.curCamRot = CameraLocalGo.WorldRotation.ToEulerDegEx();
                    this.curCamRotLoc = CameraLocalGo.LocalRotation.ToEulerDegEx();
                    this.curCamPos = CameraLocalGo.WorldPosition;

                    orbitTime = GetCurrentOrbitTime();
                    curDistanceCam = distanceCamDefault;
                    lastZoomLength = 0.0f;
                }
            }
            else
            {
                orbitTime = 0.0f;
                curMult = 0.0f;

                CameraLocalGo.WorldPosition = this.curCamPos;
                CameraLocalGo.WorldRotation = GameExQuat.FromEulerDeg(new Vector3(curCamRot.X, curCamRot.Y, curCamRot.Z));

                _currentAngle = _targetAngle;
                CameraPivotGo.LocalRotation = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(_currentAngle), Angle.FromDegrees(0));

            }
           

        }


        /// <summary>
        /// Null when the index is past the list, for example while no cars are loaded.
        /// </summary>
        public Car GetCurrentCar()
        {
            return _cars.Skip(_currentCarIndex).FirstOrDefault();
        }

        /// <summary>
        /// Cars load only once player progression is available, from the callback passed to
        /// SafeLoader.OnClientLoad.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            PlayerProgressionComponent.SafeLoader.OnClientLoad((PlayerProgressionComponent progression) =>
            {
                _progression = progression;
                loadCars();
            });
        }

        /// <summary>
        /// Adds progression cars not yet listed, picks the current car by token and loads the
        /// window around it. With a window of 5 and 6 slots, carOffset is 2, so slots 4, 5, 0, 1
        /// and 2 receive cars current-2 to current+2. The current car lands in slot 0, in front of
        /// the camera, and slot 3 stays empty. With 3 cars and current 0, cars 1, 2, 0, 1 and 2 are
        /// loaded.
        /// </summary>
        public void loadCars()
        {
            if (_progression != null)
            {
                foreach (var carInfo in _progression.CarInfos)
                {
                    // Null data is skipped and duplicates are ignored, so a second call only
                    // appends new cars.
                    if (carInfo.Data != null && !_cars.Contains(carInfo.Data))
                    {
                        _cars.Add(carInfo.Data);
                    }
                }

                // FindIndex gives -1 when no car matches the token, and the first car is used then.
                _currentCarIndex = Math.Max(0, _cars.FindIndex(c => c.TokenID.Value == _TokenCarIDToLoad));

                int carOffset = (int)GameMath.Floor((float)_nbCarToLoadOnInit / 2);
                int matchingCarIndex = modCar(_currentCarIndex - carOffset);
                int matchingVisualLoaderIndex = mod(0 - carOffset, nbCars);

                for (int x = 0; x < _nbCarToLoadOnInit; x++)
                {
                    int carIndex = modCar(matchingCarIndex + x);
                    int visualLoaderIndex = mod(matchingVisualLoaderIndex + x, nbCars);
                    _visualLoaders?.Skip(visualLoaderIndex)?.Take(1)?.FirstOrDefault()?.LoadGameObjectAsync(_cars?.Skip(carIndex)?.Take(1)?.FirstOrDefault()?.ModelPath);
                }

                // When the list is empty, the event is raised here.
                if (_cars.Count == 0) OnFirstCarLoaded?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Unsubscribes from the animation events subscribed to in OnCreate.
        /// </summary>
        public override void OnStop()
        {
            if (AnimatedCamControler != null) AnimatedCamControler.EventHandlers -= AnimatedCamControler_EventHandlers;
            base.OnStop();
        }

        /// <summary>
        /// Acts on the first ShowRoomComponent found under the world root, not necessarily the
        /// caller; nothing happens when none exists.
        /// </summary>
        public static void NextCar()
        {
            ShowRoomComponent showRoomComponent = Ixtarex.Engine.GameApplication.Instance.World.Root.FindComponents<ShowRoomComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();
            showRoomComponent?.nextCar();
        }

        public static void PreviousCar()
        {
            ShowRoomComponent showRoomComponent = Ixtarex.Engine.GameApplication.Instance.World.Root.FindComponents<ShowRoomComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();
            showRoomComponent?.previousCar();
        }

        /// <summary>
        /// Moves to the car with the given token; an unknown token returns with no change and no
        /// event. Distance is the raw index difference, not wrapped. Fewer than 3 steps run one at
        /// a time through NextCar or PreviousCar, each loading one car: from 2 to 4, NextCar runs
        /// twice. Longer jumps reload the window at once.
        /// </summary>
        public void loadSpecificCar(string TokenCarID)
        {
            ResetCamera();
            int currentCarIndexRef = _currentCarIndex; //Car positions are spinning. Need to keep reference to current loaded Car
            int targetCarIndex = -1;
            if (TokenCarID != string.Empty)
            {
                targetCarIndex = _cars.FindIndex(c => c.TokenID.Value == TokenCarID);
                if (targetCarIndex == -1) return;
            }

            // A higher target index means moving forward, which uses -1, the NextCar direction.
            _dirRot = currentCarIndexRef < targetCarIndex ? -1 : 1;
            int nbTurn = Math.Abs(currentCarIndexRef - targetCarIndex);
            if (nbTurn < 3)
            {
                if (_dirRot < 0)
                {
                    for (int i = 0; i < nbTurn; i++)
                    {
                        NextCar();
                    }
                }
                else
                {
                    for (int i = 0; i < nbTurn; i++)
                    {
                        PreviousCar();
                    }
                }
            }
            else
            {
                // The jump reloads slots current+1 to current+5, every slot except the one on
                // screen, which places the target car carOffset + 1 slots ahead. With 6 slots and
                // current slot 0, cars target-2 to target+2 go to slots 1 to 5, and the target
                // lands in slot 3.
                _currentCarIndex = targetCarIndex;

                int carOffset = (int)GameMath.Floor((float)_nbCarToLoadOnInit / 2);


                int matchingCarIndex = modCar(_currentCarIndex - carOffset);
                int matchingVisualLoaderIndex = mod(_currentVisualLoaderIndex + 1, nbCars);
                for (int x = 0; x < _nbCarToLoadOnInit; x++)
                {
                    int carIndex = modCar(matchingCarIndex + x);
                    int indexVisualLoader = mod(matchingVisualLoaderIndex + x, nbCars);
                    _visualLoaders?.Skip(indexVisualLoader)?.Take(1)?.FirstOrDefault()?.LoadGameObject(_cars?.Skip(carIndex)?.Take(1)?.FirstOrDefault()?.ModelPath);

                    // The turn waits until the last slot reports its load, and the handler removes
                    // itself so it runs only once.
                    if (x == _nbCarToLoadOnInit - 1)
                    {
                        VisualLoaderComponent lastVisualLoader = _visualLoaders.Skip(indexVisualLoader).Take(1).FirstOrDefault();
                        EventHandler<VisualLoaderComponent.LoadedObjectEventArgs> onLastCarLoaded = null;
                        onLastCarLoaded = (s, e) =>
                        {
                            // Moves the current slot carOffset + 1 ahead and adds (carOffset + 1)
                            // × angleByCar in the move's direction. With 6 slots that is 3 slots
                            // and 180 degrees, so the pivot turns to the slot holding the target.
                            _currentVisualLoaderIndex = mod(_currentVisualLoaderIndex + carOffset + 1, nbCars);

                            AnimatedCameraPivotGo.WorldPosition = _visualLoaders.Skip(_currentVisualLoaderIndex).Take(1).FirstOrDefault().GameObject.WorldPosition;

                            _dirRot *= carOffset + 1;
                            _targetAngle += _dirRot * angleByCar;
                            _rotationActivated = false;
                            lastVisualLoader.OnGameObjectLoaded -= onLastCarLoaded;
                        };
                        lastVisualLoader.OnGameObjectLoaded += onLastCarLoaded;
                    }
                }
            }


            // Raised whether steps or a jump ran, including a zero-step request.
            OnSpecificCarSelected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Advances car and slot together, then loads the car carOffset ahead into the slot
        /// carOffset ahead, keeping the window centred. From slot 0 with car C, slot 1 becomes
        /// current with car C+1, and slot 3 receives car C+3. The target yaw drops by angleByCar,
        /// orbit mode is left by clearing the flag, and the animated camera pivot follows the new
        /// slot.
        /// </summary>
        public void nextCar()
        {
            ResetCamera();
            _currentCarIndex++;
            _currentCarIndex = modCar(_currentCarIndex);
            _currentVisualLoaderIndex++;
            _currentVisualLoaderIndex = mod(_currentVisualLoaderIndex, nbCars);

            int carOffset = (int)GameMath.Floor((float)_nbCarToLoadOnInit / 2);
            VisualLoaderComponent visualLoaderComp = _visualLoaders?.Skip(mod(_currentVisualLoaderIndex + carOffset, nbCars))?.Take(1)?.FirstOrDefault();
            visualLoaderComp?.LoadGameObject(_cars?.Skip(modCar(_currentCarIndex + carOffset))?.Take(1)?.FirstOrDefault()?.ModelPath);

            _dirRot = -1;
            _targetAngle += _dirRot * angleByCar;
            _rotationActivated = false;

            AnimatedCameraPivotGo.WorldPosition = _visualLoaders.Skip(mod(_currentVisualLoaderIndex, nbCars)).Take(1).FirstOrDefault().GameObject.WorldPosition;
        }

        /// <summary>
        /// Mirror of nextCar: from slot 0 with car C, slot 5 becomes current with car C-1, slot 3
        /// receives car C-3 and the target yaw grows by angleByCar.
        /// </summary>
        public void previousCar()
        {
            ResetCamera();
            _currentCarIndex--;
            _currentCarIndex = modCar(_currentCarIndex);
            _currentVisualLoaderIndex--;
            _currentVisualLoaderIndex = mod(_currentVisualLoaderIndex, nbCars);

            int carOffset = (int)GameMath.Floor((float)_nbCarToLoadOnInit / 2);
            VisualLoaderComponent visualLoaderComp = _visualLoaders?.Skip(mod(_currentVisualLoaderIndex - carOffset, nbCars))?.Take(1)?.FirstOrDefault();
            visualLoaderComp?.LoadGameObject(_cars?.Skip(modCar(_currentCarIndex - carOffset))?.Take(1)?.FirstOrDefault()?.ModelPath);

            _dirRot = 1;
            _targetAngle += _dirRot * angleByCar;
            _rotationActivated = false;

            AnimatedCameraPivotGo.WorldPosition = _visualLoaders.Skip(mod(_currentVisualLoaderIndex, nbCars)).Take(1).FirstOrDefault().GameObject.WorldPosition;
        }

        /// <summary>
        /// Starting orbit angle from the saved camera position: the angle between the slot's local
        /// +X axis and the flattened direction to the camera in slot space, negated. A camera 90
        /// degrees off that axis starts at -90. Requires a current slot and also sets orbitTime.
        /// </summary>
        public float GetCurrentOrbitTime()
        {
            Vector3 dirCamXZ = Vector3.Zero;
            dirCamXZ.X = dirCamXZ.X + 5 * GameMath.Cos(Angle.FromDegrees(0));
            dirCamXZ.Z = dirCamXZ.Z + 5 * GameMath.Sin(Angle.FromDegrees(0));

            Vector3 camToObject = getCurrentVisualLoader().WorldToObject(this.curCamPos);

            camToObject.Y = 0.0f;
            dirCamXZ.Y = 0.0f;

            camToObject.Normalize();
            dirCamXZ.Normalize();

            Angle d = dirCamXZ.AngleBetween(camToObject);

            orbitTime = -d.Degrees;

            return orbitTime;
        }

        /// <summary>
        /// While one touch drags, moves the camera height in the current slot's space by MoveY ×
        /// PitchMult, clamped to [MinY, MaxY], keeping the other coordinates. From height 14.8, a
        /// step of 0.5 stops at 15.
        /// </summary>
        protected void UpdatePitchPosition()
        {
            bool _rotationCar = ((Touch2.IsPressed || Touch.IsPressed) && !(Touch2.IsPressed && Touch.IsPressed));
            if (_rotationCar)
            {
                Vector3 camPos = getCurrentVisualLoader().WorldToObject(CameraLocalGo.WorldPosition);
                float camY = camPos.Y;
                camY += ((float)MoveY) * PitchMult;
                camY = GameMath.Max(camY, MinY);
                camY = GameMath.Min(camY, MaxY);
                camPos.Y = camY;
                CameraLocalGo.WorldPosition = getCurrentVisualLoader().ObjectToWorld(camPos);
            }
        }
        /// <summary>
        /// Checks idle time first, then either eases the pivot yaw toward its target (carousel) or
        /// runs orbit mode.
        /// </summary>
        public override void OnUpdate()
        {
            CheckForTriggerInactivityCam();
            if (!_rotationActivated)
            {
                if (_currentAngle != _targetAngle)
                {
                    // The lerp factor is the frame time capped at 1, so each frame closes that
                    // fraction of the gap: at 1/60 s, a 60-degree gap shrinks by 1 degree.
                    _currentAngle = GameMath.Lerp(_currentAngle, _targetAngle, Math.Min(1.0f * World.DeltaTime.Seconds, 1.0f));
                    CameraPivotGo.LocalRotation = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(_currentAngle), Angle.FromDegrees(0));
                }

            }
            else
            {
                // Input and decay run before orbitTime advances, so this frame's drag applies at
                // once.
                UpdateInput();
                ApplySlowDownFactor();
                GameObject loaderGameObject = getCurrentVisualLoader();
                if (loaderGameObject != null)
                {
                    orbitTime += World.DeltaTime.Seconds * curMult;

                    Vector3 dirCamXZ = Vector3.Zero;
                    // Places the camera on the circle in the slot's object space, then converts to
                    // world space while keeping the current world height, so pitch adjustments
                    // persist.
                    dirCamXZ.X = dirCamXZ.X + curDistanceCam * GameMath.Cos(Angle.FromDegrees(orbitTime));
                    dirCamXZ.Z = dirCamXZ.Z + curDistanceCam * GameMath.Sin(Angle.FromDegrees(orbitTime));

                    dirCamXZ = loaderGameObject.ObjectToWorld(dirCamXZ);
                    dirCamXZ.Y = CameraLocalGo.WorldPosition.Y;
                    CameraLocalGo.WorldPosition = dirCamXZ;

                    Vector3 camToObjectXZ = (loaderGameObject.WorldPosition - CameraLocalGo.WorldPosition).GetNormalized();
                    camToObjectXZ.Y = 0.0f;
                    // Same full-turn yaw as in OnCreate, from the camera toward the slot, here
                    // also mirroring when the cosine is exactly 0.
                    Angle rotY = camToObjectXZ.AngleBetween(new Vector3(0, 0, -1));
                    float dotRight = GameMath.Cos(camToObjectXZ.AngleBetween(new Vector3(-1, 0, 0)));
                    if (dotRight <= 0)
                    {
                        rotY = Angle.FromDegrees(360.0f - rotY.Degrees);
                    }

                    // Pitch changes only the camera height, so the yaw computed above stays valid.
                    UpdatePitchPosition();

                    Vector3 camToObject = loaderGameObject.WorldPosition;
                    camToObject.Y = loaderGameObject.WorldPosition.Y;
                    Vector3 pitchDir = (camToObject - CameraLocalGo.WorldPosition).GetNormalized();
                    // Pitch is the angle between the view direction and its flattened form. When
                    // looking level or down, it becomes 360 minus that angle minus the saved local
                    // pitch: a camera 3 above and 4 away gives about 36.87, then 323.13 minus
                    // curCamRotLoc.X.
                    Angle rotPitch = pitchDir.AngleBetween(new Vector3(pitchDir.X, 0, pitchDir.Z));
                    if (pitchDir.Y <= 0)
                    {
                        rotPitch = Angle.FromDegrees(360.0f - rotPitch.Degrees - curCamRotLoc.X);
                    }
                    CameraLocalGo.WorldRotation = GameExQuat.FromEuler(rotPitch, rotY, Angle.FromDegrees(0));
                }
            }
        }

        public void OnObjectLoaded(object sender, EventArgs e)
        {

        }
    }
}
