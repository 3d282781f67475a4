/*
 * Drives a camera that orbits a target point on an elliptical path. Move turns drag input into yaw
 * and pitch, and Zoom turns a normalized distance into a position on that ellipse, then aims the
 * camera at the target plus stacked offsets. Init and the TransitionTo overloads compute a
 * destination pose by really posing the camera, store it, restore the old pose, and let tweens
 * advanced in OnUpdate blend between the two; SteerTo and the look-at tweens move offsets the same
 * way. On iOS and Android the field of view is rescaled to the screen aspect ratio against a 16:9
 * reference. Move and Zoom return early while _transition is set, so the public entry points clear
 * their tweens before calling Zoom.
 */
namespace Game.Components.Gameplay
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Ixtarex.Engine;
    using Ixtarex.Aspects;
    using Game.Motion;
    using Game.Utils.Extensions;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Animation.Easing;

    /// <summary>
    /// Orbit controller that moves a separately assigned camera. Camera must be set before OnStart,
    /// which reads Camera.FOV and Camera.AspectRatio on first load.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("Camera/", false)]
    public class OrbitCameraBehavior : Component, IFastAccess
    {
        #region Fields

        #region Serializables

        // Stand-alone FOV configuration to resize FOV aspect ratio
        private float _originalFOVInDegrees = 0.0f;
        /// <summary>
        /// FOV chosen by the changeFOV overload of TransitionTo or by the last mobile refit; a
        /// transition that keeps the FOV reuses it.
        /// </summary>
        private float _previousFOVInDegrees = 0.0f;
        /// <summary>
        /// Difference between the applied FOV and the aspect-fitted default, so the mobile refit in
        /// OnUpdate keeps a fitted FOV when the screen shape changes.
        /// </summary>
        private float _offsetFOVInDegrees = 0.0f;
        /// <summary>
        /// Aspect-fitted FOV from the last refit; OnUpdate refits only when the newly computed
        /// value differs from this one.
        /// </summary>
        private float _previousResizedFOVInDegrees = 0.0f;
        /// <summary>
        /// Cleared after the first OnStart, so a later OnStart keeps the stored FOV values instead
        /// of rereading Camera.FOV.
        /// </summary>
        private bool _firstTimeLoaded = true;

        #endregion

        #region UnSerializables

        // Internal variables
        private Vector3 _currentPosition;
        /// <summary>
        /// Start and end position of a transition; UpdateTransition blends between them, and
        /// OnUpdate snaps to the end when the tween finishes.
        /// </summary>
        private Vector3 _nextPosition;

        /// <summary>
        /// Start and end rotation of a transition, blended with Slerp.
        /// </summary>
        private Quaternion _currentRotation;
        private Quaternion _nextRotation;

        /// <summary>
        /// FOV that keeps the original 16:9 view on the current aspect ratio; FitTarget never
        /// returns anything narrower.
        /// </summary>
        private Angle _defaultFov;

        /// <summary>
        /// Steer endpoints; UpdateTargetOffset lerps _targetOffset from the previous value to the
        /// next one.
        /// </summary>
        private Vector3 _previousTargetOffset;
        private Vector3 _nextTargetOffset;
        /// <summary>
        /// Offset added to CurrentTarget when aiming in Init, TransitionTo and Zoom.
        /// </summary>
        private Vector3 _targetOffset;

        /// <summary>
        /// Look-at tween endpoints, blended by UpdateLookAt during transitions that pass a
        /// lookAtOffset.
        /// </summary>
        private Vector3 _previousLookAtOffset;
        private Vector3 _nextLookAtOffset;
        /// <summary>
        /// Extra aim offset that Zoom adds on top of _targetOffset and the standard offset.
        /// </summary>
        private Vector3 _lookAtOffset;

        /// <summary>
        /// Orbit yaw in degrees, passed through ClampAngle after each change.
        /// </summary>
        private Angle _yaw;
        /// <summary>
        /// Orbit pitch, clamped to MinPitch..MaxPitch after each change; with the defaults that is
        /// -60 to -10 degrees.
        /// </summary>
        private Angle _pitch;

        /// <summary>
        /// Drives either a target-offset steer or a look-at blend, depending on which handler is
        /// attached.
        /// </summary>
        private Tween<float> _steer;
        /// <summary>
        /// Non-null while a pose transition runs; Move and Zoom do nothing while it is set.
        /// </summary>
        private Tween<float> _transition;
        /// <summary>
        /// FOV tween, started only by the changeFOV overload of TransitionTo; the mobile aspect
        /// refit waits while it runs.
        /// </summary>
        private Tween<Angle> _fitFov;

        /// <summary>
        /// When true, Zoom leaves out StandardOffset and aims only at the target plus offsets.
        /// </summary>
        private bool _ignoreStandardOffset = false;
        /// <summary>
        /// Zoom level from 0 (inner ellipse) to 1 (outer ellipse); Zoom maps it through log2 before
        /// using it.
        /// </summary>
        private float _normalizedDistance = 1.0f;

        /// <summary>
        /// Reference aspect ratio, about 1.778, against which the original FOV is rescaled.
        /// </summary>
        private const float STANDARD_ASPECT_RATIO = (16f / 9f);

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Camera being moved; every method reads or moves it.
        /// </summary>
        public CameraComponent Camera { get; set; }
        /// <summary>
        /// Fallback orbit center for Init when no CameraTarget is passed.
        /// </summary>
        public GameObject Target { get; set; }

        /// <summary>
        /// Drag speeds in degrees per input unit; Move lerps between the close and far values by
        /// _normalizedDistance.
        /// </summary>
        public float HorizontalCloseSpeed { get; set; } = 0.2f;
        public float HorizontalFarSpeed { get; set; } = 0.4f;
        public float VerticalCloseSpeed { get; set; } = 0.2f;
        public float VerticalFarSpeed { get; set; } = 0.4f;

        /// <summary>
        /// Half-axes of the ellipse at zoom 0. X applies when the camera's right vector matches
        /// world right, Z when it is perpendicular to it.
        /// </summary>
        public float InnerXRadius { get; set; } = 7.0f;
        public float InnerZRadius { get; set; } = 5.0f;

        /// <summary>
        /// Half-axes of the ellipse at zoom 1.
        /// </summary>
        public float OuterXRadius { get; set; } = 9.0f;
        public float OuterZRadius { get; set; } = 9.0f;

        /// <summary>
        /// Cap on the camera's Y coordinate in Zoom; the aim point is not lowered with it.
        /// </summary>
        public float CeilingHeight { get; set; } = float.MaxValue;

        /// <summary>
        /// Aim shift along Vector3.Front when cos(yaw) is negative, scaled by cos squared in
        /// StandardOffset.
        /// </summary>
        public float FrontLookatOffset { get; set; } = 0.8f;

        /// <summary>
        /// Aim shift against Vector3.Front when cos(yaw) is zero or positive.
        /// </summary>
        public float BackLookAtOffset { get; set; } = 0.8f;

        /// <summary>
        /// Pitch limits in degrees, applied wherever pitch is set.
        /// </summary>
        public float MinPitch { get; set; } = -60.0f;
        public float MaxPitch { get; set; } = -10.0f;

        /// <summary>
        /// Multiplier from a Zoom delta to a change in normalized distance; a positive delta moves
        /// the camera closer.
        /// </summary>
        public float ZoomSpeed { get; set; } = 1.0f;
        /// <summary>
        /// Zoom level, clamped to 0..1, used by Init and by every TransitionTo overload except the
        /// one taking a position and a target.
        /// </summary>
        public float InitialZoom { get; set; } = 0.5f;

        /// <summary>
        /// Bounds applied only by the mobile aspect refit in OnUpdate.
        /// </summary>
        public float MinFOV { get; set; } = 10.0f;
        public float MaxFOV { get; set; } = 54.0f;

        /// <summary>
        /// Point the camera orbits and aims at, before any offsets.
        /// </summary>
        public Vector3 CurrentTarget { get; private set; }
        /// <summary>
        /// CurrentTarget as captured by Init; the changeFOV overload of TransitionTo returns to it.
        /// </summary>
        public Vector3 InitialTarget { get; private set; }

        #endregion

        #region Methods

        #region Component

        public override void OnStart()
        {
            base.OnStart();

            if (_firstTimeLoaded)
            {
                _originalFOVInDegrees = Camera.FOV.Degrees;
                _previousFOVInDegrees = Camera.FOV.Degrees;
                _defaultFov = Camera.FOV;
                // Rescales to the screen. Example: an original FOV of 45 degrees on a 4:3 screen
                // gives 16/9 × 45 / (4/3) = 60 degrees.
                _defaultFov.Degrees = STANDARD_ASPECT_RATIO * _originalFOVInDegrees / Camera.AspectRatio;
                _firstTimeLoaded = false;
                // On mobile the offset starts at zero and the current fit is marked as applied, so
                // OnUpdate refits only after the aspect ratio changes.
                if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS || PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
                {
                    _offsetFOVInDegrees = 0.0f;
                    _previousResizedFOVInDegrees = _defaultFov.Degrees;
                }
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Each tween is advanced by the frame time; when Play returns false the tween is
            // dropped and its handler stops firing.
            if (_fitFov != null && !_fitFov.Play(TimeSpan.FromSeconds(World.DeltaTime.Seconds), false))
                _fitFov = null;

            if (_steer != null && !_steer.Play(TimeSpan.FromSeconds(World.DeltaTime.Seconds), false))
                _steer = null;

            // A finished transition snaps the camera to the stored destination pose.
            if (_transition != null && !_transition.Play(TimeSpan.FromSeconds(World.DeltaTime.Seconds), false))
            {
                _transition = null;
                Camera.GameObject.WorldPosition = _nextPosition;
                Camera.GameObject.WorldRotation = _nextRotation;
            }

            // On mobile, while no FOV tween runs, recomputes the aspect-fitted FOV every frame and
            // reapplies it with the stored offset when it changed.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS || PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
            {
                if (_fitFov == null)
                {
                    float newFOVInDegrees = STANDARD_ASPECT_RATIO * _originalFOVInDegrees / Camera.AspectRatio;
                    // Maintain FOV for other animations
                    if (_previousResizedFOVInDegrees != newFOVInDegrees)
                    {
                        // Refit cam to aspect ratio
                        _defaultFov.Degrees = newFOVInDegrees;
                        // Apply a offset
                        Angle fov = _defaultFov;
                        fov.Degrees = _defaultFov.Degrees + _offsetFOVInDegrees;
                        // Example: a default of 60 with an offset of 10 gives 70, which the 10..54
                        // range clamps to 54, while 70 is still stored as the previous FOV.
                        Camera.FOV = Angle.FromDegrees(GameMath.Clamp(fov.Degrees, MinFOV, MaxFOV));
                        _previousFOVInDegrees = fov.Degrees;
                        _previousResizedFOVInDegrees = newFOVInDegrees;
                    }
                }
            }
        }

        #endregion

        #region Init

        /// <summary>
        /// Resets tweens and offsets and picks the orbit center. It then either blends from the
        /// current pose over 0.5 seconds or places the camera directly. position only decides the
        /// angles the orbit is read from; Zoom then puts the camera on the ellipse at InitialZoom.
        /// </summary>
        public void Init(Vector3 position, Vector3 targetOffset, MeshComponent meshTarget, CameraTarget target = null, bool transition = false)
        {
            _steer = null;
            _transition = null;

            _ignoreStandardOffset = false;
            _lookAtOffset = _previousLookAtOffset = _nextLookAtOffset = Vector3.Zero;
            _targetOffset = _previousTargetOffset = _nextTargetOffset = targetOffset;

            // The center comes from the CameraTarget's LookAt, else from Target, else the origin.
            CurrentTarget = (target != null) ? target.LookAt.WorldPosition : ((Target != null) ? Target.WorldPosition : Vector3.Zero);
            InitialTarget = CurrentTarget;

            // The current pose is saved before the camera is moved, so the new orientation can be
            // read and the old pose restored.
            _currentPosition = Camera.GameObject.WorldPosition;
            _currentRotation = Camera.GameObject.WorldRotation;

            Camera.GameObject.WorldPosition = position;
            Camera.LookAt(CurrentTarget + _targetOffset, Vector3.Up);

            if (transition)
            {
                // Restoring the old pose makes TransitionTo use it as the start of the blend; that
                // overload recomputes yaw, pitch and FOV itself.
                Camera.GameObject.WorldPosition = _currentPosition;
                Camera.GameObject.WorldRotation = _currentRotation;

                TransitionTo(true, position, _targetOffset, meshTarget, TimeSpan.FromSeconds(0.5f));
            }
            else
            {
                // Yaw and pitch are read from the LookAt orientation and clamped, so the orbit
                // keeps the direction of the given position but not necessarily its distance.
                Camera.GameObject.WorldRotation.ToYawPitch(out _yaw, out _pitch);
                _yaw = ClampAngle(_yaw);
                _pitch = _pitch.Clamp(Angle.FromDegrees(MinPitch), Angle.FromDegrees(MaxPitch));
                _normalizedDistance = GameMath.Clamp01(InitialZoom);
                Zoom(0.0f);

                // The FOV is fitted after Zoom has placed the camera, because GetFovForTargetWidth
                // measures the box in the camera's view space.
                Angle fov = _defaultFov;
                if (meshTarget != null)
                {
                    fov = FitTarget(meshTarget.WorldBoundingBox);
                }
                Camera.FOV = fov;
            }
        }

        #endregion

        #region Steering

        /// <summary>
        /// Moves the aim offset to targetOffset, at once for a zero duration or otherwise with a
        /// sine ease-in-out tween. Any running transition or steer is cancelled first without
        /// snapping to its end.
        /// </summary>
        public void SteerTo(Vector3 targetOffset, TimeSpan duration)
        {
            _transition = null;
            _steer = null;

            _previousTargetOffset = _targetOffset;
            _nextTargetOffset = targetOffset;

            if (duration == TimeSpan.Zero)
            {
                _targetOffset = _nextTargetOffset;
                Zoom(0.0f);
            }
            else
            {
                // The tween runs a value from 0 to 1; the handler turns it into an offset between
                // the stored endpoints.
                _steer = new Tween<float>(duration, 0.0f, 1.0f, Interpolation.Lerp, Sine.EaseInOut);
                _steer.OnUpdate += UpdateTargetOffset;
            }
        }

        /// <summary>
        /// value is the eased 0..1 fraction, so at 0.5 the offset is halfway; Zoom re-aims the
        /// camera with it.
        /// </summary>
        void UpdateTargetOffset(float value, float progress)
        {
            _targetOffset = GameMath.Lerp(_previousTargetOffset, _nextTargetOffset, value);
            Zoom(0.0f);
        }

        /// <summary>
        /// Look-at handler started by TransitionTo; works like UpdateTargetOffset but on
        /// _lookAtOffset.
        /// </summary>
        void UpdateLookAt(float value, float progress)
        {
            _lookAtOffset = GameMath.Lerp(_previousLookAtOffset, _nextLookAtOffset, value);
            Zoom(0.0f);
        }

        #endregion

        #region Transition

        /// <summary>
        /// Moves to explicit orbit angles around target. The destination is found by applying the
        /// angles and calling Zoom, saved in _nextPosition and _nextRotation, and then the old pose
        /// is restored for the blend.
        /// </summary>
        public void TransitionTo(Angle yaw, Angle pitch, Vector3 target, bool ignoreStandardOffset, TimeSpan duration, Vector3? lookAtOffset = null)
        {
            // _transition must be cleared before the Zoom call below, since Zoom returns early
            // while it is set.
            _transition = null;
            _steer = null;

            CurrentTarget = target;

            _currentPosition = Camera.GameObject.WorldPosition;
            _currentRotation = Camera.GameObject.WorldRotation;

            _yaw = ClampAngle(yaw);
            _pitch = pitch.Clamp(Angle.FromDegrees(MinPitch), Angle.FromDegrees(MaxPitch));

            // Zoom must see the final look-at offset to compute the destination, so it is set now
            // and rolled back to the start value once the tween exists.
            if (lookAtOffset != null)
            {
                _previousLookAtOffset = _targetOffset;
                _lookAtOffset = _nextLookAtOffset = (Vector3)lookAtOffset;
            }

            // The rotation is set before Zoom because Zoom reads the camera's right vector to pick
            // the ellipse radius.
            Camera.GameObject.WorldRotation = Quaternion.FromYawPitchRoll(_yaw, _pitch, Angle.Zero);

            _ignoreStandardOffset = ignoreStandardOffset;
            _normalizedDistance = GameMath.Clamp01(InitialZoom);
            Zoom(0.0f);

            _nextPosition = Camera.GameObject.WorldPosition;
            _nextRotation = Camera.GameObject.WorldRotation;

            Camera.GameObject.WorldPosition = _currentPosition;
            Camera.GameObject.WorldRotation = _currentRotation;

            // A zero duration snaps to the destination and creates no tween.
            if (duration == TimeSpan.Zero)
            {
                Camera.GameObject.WorldPosition = _nextPosition;
                Camera.GameObject.WorldRotation = _nextRotation;
            }
            else
            {
                _transition = new Tween<float>(duration, 0.0f, 1.0f, Interpolation.Lerp, Sine.EaseInOut);
                _transition.OnUpdate += UpdateTransition;

                if (lookAtOffset != null)
                {
                    // Start value for the look-at tween, which runs beside the pose transition
                    // with the same duration and easing.
                    _lookAtOffset = _previousLookAtOffset;

                    _steer = new Tween<float>(duration, 0.0f, 1.0f, Interpolation.Lerp, Sine.EaseInOut);
                    _steer.OnUpdate += UpdateLookAt;
                }
            }
        }

        /// <summary>
        /// Moves the camera toward an explicit position around a new target. Returns without change
        /// when the camera is already within 0.1 units of position (squared length below 0.01), the
        /// target and the standard-offset flag are unchanged, and no different look-at offset is
        /// given.
        /// </summary>
        public void TransitionTo(Vector3 position, Vector3 target, bool ignoreStandardOffset, TimeSpan duration, Vector3? lookAtOffset = null)
        {
            Vector3 delta = Camera.GameObject.WorldPosition - position;
            if (delta.LengthSq < 0.01f && CurrentTarget == target && ignoreStandardOffset == _ignoreStandardOffset && !(lookAtOffset != null && (Vector3)lookAtOffset != _nextLookAtOffset))
                return;

            _transition = null;
            _steer = null;

            CurrentTarget = target;

            _currentPosition = Camera.GameObject.WorldPosition;
            _currentRotation = Camera.GameObject.WorldRotation;

            // The camera is placed at position and aimed at the target so that its orientation
            // gives the orbit angles.
            Camera.GameObject.WorldPosition = position;

            if (lookAtOffset != null)
            {
                _previousLookAtOffset = _targetOffset;
                _lookAtOffset = _nextLookAtOffset = (Vector3)lookAtOffset;
            }
            Camera.LookAt(CurrentTarget + _targetOffset, Vector3.Up);

            Camera.GameObject.WorldRotation.ToYawPitch(out _yaw, out _pitch);
            _yaw = ClampAngle(_yaw);
            _pitch = _pitch.Clamp(Angle.FromDegrees(MinPitch), Angle.FromDegrees(MaxPitch));
            // Rebuilds the rotation from the clamped angles with no roll.
            Camera.GameObject.WorldRotation = Quaternion.FromYawPitchRoll(_yaw, _pitch, Angle.Zero);

            _ignoreStandardOffset = ignoreStandardOffset;
            // The zoom level comes from the camera's world position, which at this point is
            // position, instead of from InitialZoom.
            _normalizedDistance = NormalizedDistance(_nextPosition, CurrentTarget, _targetOffset, _yaw);
            Zoom(0.0f);

            _nextPosition = Camera.GameObject.WorldPosition;
            _nextRotation = Camera.GameObject.WorldRotation;

            Camera.GameObject.WorldPosition = _currentPosition;
            Camera.GameObject.WorldRotation = _currentRotation;

            if (duration == TimeSpan.Zero)
            {
                Camera.GameObject.WorldPosition = _nextPosition;
                Camera.GameObject.WorldRotation = _nextRotation;
            }
            else
            {
                _transition = new Tween<float>(duration, 0.0f, 1.0f, Interpolation.Lerp, Sine.EaseInOut);
                _transition.OnUpdate += UpdateTransition;
                if (lookAtOffset != null)
                {
                    _lookAtOffset = _previousLookAtOffset;

                    _steer = new Tween<float>(duration, 0.0f, 1.0f, Interpolation.Lerp, Sine.EaseInOut);
                    _steer.OnUpdate += UpdateLookAt;
                }
            }
        }

        /// <summary>
        /// Returns to InitialTarget with a new aim offset. With changeFOV true it fits the mesh
        /// bounds (or uses the default) and remembers the result; with false it reuses the last
        /// remembered FOV.
        /// </summary>
        public void TransitionTo(bool changeFOV, Vector3 position, Vector3 targetOffset, MeshComponent meshTarget, TimeSpan duration, Vector3? lookAtOffset = null)
        {
            _transition = null;
            _steer = null;

            // This overload always clears the standard-offset flag and orbits the center captured
            // by Init.
            CurrentTarget = InitialTarget;
            _ignoreStandardOffset = false;

            _currentPosition = Camera.GameObject.WorldPosition;
            _currentRotation = Camera.GameObject.WorldRotation;

            Camera.GameObject.WorldPosition = position;
            if (lookAtOffset != null)
            {
                _previousLookAtOffset = _targetOffset;
                _lookAtOffset = _nextLookAtOffset = (Vector3)lookAtOffset;
            }
            // _targetOffset is replaced outright, with no steer tween, before aiming, so LookAt
            // and Zoom use the new value.
            _targetOffset = targetOffset;
            Camera.LookAt(CurrentTarget + _targetOffset, Vector3.Up);

            Camera.GameObject.WorldRotation.ToYawPitch(out _yaw, out _pitch);
            _yaw = ClampAngle(_yaw);
            _pitch = _pitch.Clamp(Angle.FromDegrees(MinPitch), Angle.FromDegrees(MaxPitch));
            _normalizedDistance = GameMath.Clamp01(InitialZoom);
            Zoom(0.0f);

            // Fitting happens after Zoom has placed the camera at its destination, so view-space
            // widths are measured from there.
            Angle fov = _defaultFov;
            if (changeFOV)
            {
                if (meshTarget != null)
                {
                    fov = FitTarget(meshTarget.WorldBoundingBox);
                }
                _previousFOVInDegrees = fov.Degrees;
            }
            else
            {
                fov.Degrees = _previousFOVInDegrees;
            }

            // Mobile stores the difference from the aspect-fitted default so the per-frame refit
            // adds it back. Example: a fit of 70 with a default of 60 stores 10.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS || PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
            {
                _offsetFOVInDegrees = fov.Degrees - _defaultFov.Degrees;
            }

            _nextPosition = Camera.GameObject.WorldPosition;
            _nextRotation = Camera.GameObject.WorldRotation;

            Camera.GameObject.WorldPosition = _currentPosition;
            Camera.GameObject.WorldRotation = _currentRotation;

            if (duration == TimeSpan.Zero)
            {
                Camera.GameObject.WorldPosition = _nextPosition;
                Camera.GameObject.WorldRotation = _nextRotation;

                // A zero duration applies the FOV at once; otherwise _fitFov blends from the
                // current Camera.FOV.
                Camera.FOV = fov;
            }
            else
            {
                _transition = new Tween<float>(duration, 0.0f, 1.0f, Interpolation.Lerp, Sine.EaseInOut);
                _transition.OnUpdate += UpdateTransition;

                // The FOV tween shares the duration and easing of the pose blend and holds off the
                // mobile refit until it ends.
                _fitFov = new Tween<Angle>(duration, Camera.FOV, fov, Interpolation.Lerp, Sine.EaseInOut);
                _fitFov.OnUpdate += UpdateFov;

                if (lookAtOffset != null)
                {
                    _lookAtOffset = _previousLookAtOffset;

                    _steer = new Tween<float>(duration, 0.0f, 1.0f, Interpolation.Lerp, Sine.EaseInOut);
                    _steer.OnUpdate += UpdateLookAt;
                }
            }
        }

        /// <summary>
        /// Blends position linearly and rotation spherically by the eased value; both endpoints
        /// were fixed when the transition began.
        /// </summary>
        void UpdateTransition(float value, float progress)
        {
            Camera.GameObject.WorldPosition = GameMath.Lerp(_currentPosition, _nextPosition, value);
            Camera.GameObject.WorldRotation = Quaternion.Slerp(_currentRotation, _nextRotation, value);
        }

        /// <summary>
        /// Applies the tweened angle as it is; the MinFOV/MaxFOV clamp is applied only in the
        /// mobile refit.
        /// </summary>
        void UpdateFov(Angle fov, float progress)
        {
            Camera.FOV = fov;
        }

        #endregion

        #region Fit

        /// <summary>
        /// FOV needed to fit the box, but never narrower than _defaultFov.
        /// </summary>
        Angle FitTarget(AxisBox3 boundingBox)
        {
            Angle fov = Angle.FromDegrees(GetFovForTargetWidth(boundingBox));
            return (fov > _defaultFov) ? fov : _defaultFov;
        }

        /// <summary>
        /// Largest full view angle in degrees over the box points. Each point's horizontal
        /// view-space offset, minus a 0.25 margin, is divided by the aspect ratio to get the
        /// vertical FOV that would show it. Example: X 3.25, Z -2 on a 1.5 aspect gives width 3; 3
        /// / 1.5 / 2 = 1; atan gives 45, so the angle is 90.
        /// </summary>
        float GetFovForTargetWidth(AxisBox3 boundingBox)
        {
            float result = 0.0f;
            // Iterate through bounding box points
            foreach (Vector3 point in boundingBox.Points)
            {
                // Convert World Space to viewer's view space.
                Vector3 vViewSpacePos = Camera.WorldToView(point);

                // Calculate width
                float width = Math.Abs(vViewSpacePos.X) - 0.25f;
                // Points within 0.25 of the view axis count as zero width.
                if (width < 0.0f) width = 0.0f;

                // Calculate angle
                float distance = -vViewSpacePos.Z;
                // The distance is the negated view Z, so points with negative view Z give a
                // positive distance.
                float angle = 2.0f * (float)(Math.Atan(width / Camera.AspectRatio / distance) * (180.0f / Math.PI));

                result = Math.Max(result, angle);
            }
            return result;
        }

        #endregion

        #region Camera Control

        /// <summary>
        /// Applies a drag; speeds are lerped by zoom level. With the defaults at zoom 0.5 both
        /// speeds are 0.3, so a drag of 10 units turns yaw by 3 degrees.
        /// </summary>
        public void Move(float deltaX, float deltaY)
        {
            if (_transition != null) return;

            float horizontalDragSpeed = GameMath.Lerp(HorizontalCloseSpeed, HorizontalFarSpeed, _normalizedDistance);
            float verticalDragSpeed = GameMath.Lerp(VerticalCloseSpeed, VerticalFarSpeed, _normalizedDistance);

            _yaw += Angle.FromDegrees(deltaX * horizontalDragSpeed);
            _yaw = ClampAngle(_yaw);

            // Pitch is subtracted, so a positive deltaY moves the angle toward MinPitch.
            _pitch -= Angle.FromDegrees(deltaY * verticalDragSpeed);
            _pitch = _pitch.Clamp(Angle.FromDegrees(MinPitch), Angle.FromDegrees(MaxPitch));

            // The rotation is set before Zoom, which reads the camera's right vector to choose the
            // ellipse radius.
            Quaternion newRotation = GameExQuat.FromEuler(_pitch, _yaw, Angle.Zero);
            Camera.GameObject.WorldRotation = newRotation;

            Zoom(0.0f); // This updates distance and lookAt
        }

        /// <summary>
        /// Changes the zoom level by deltaScale times ZoomSpeed, then places the camera on the
        /// orbit ellipse and aims it. Most callers pass 0 only to reapply the current state.
        /// </summary>
        public void Zoom(float deltaScale)
        {
            if (_transition != null) return;

            _normalizedDistance -= deltaScale * ZoomSpeed;
            _normalizedDistance = GameMath.Clamp01(_normalizedDistance);

            // t = log2(d + 1) maps 0..1 onto 0..1: d = 0.5 gives t ≈ 0.585, so with the defaults
            // xRadius ≈ 8.17 and zRadius ≈ 7.34.
            float t = (float)Math.Log(_normalizedDistance + 1.0f, 2.0d);
            float xRadius = GameMath.Lerp(InnerXRadius, OuterXRadius, t);
            float zRadius = GameMath.Lerp(InnerZRadius, OuterZRadius, t);

            // Find out local cos and sin
            Angle angle = -Vector3.AngleBetween(Vector3.Right, Camera.GameObject.Right);
            // An angle of 0 between world right and camera right gives xRadius and 90 degrees
            // gives zRadius, so the orbit radius follows an ellipse.
            float radiusX = xRadius * GameMath.Cos(angle);
            float radiusZ = zRadius * GameMath.Sin(angle);
            float radiusXZ = new Vector3(radiusX, 0.0f, radiusZ).Length;
            // The camera sits radiusXZ behind the target along the orbit rotation, then its height
            // is capped by CeilingHeight.
            Vector3 cameraPosition = CurrentTarget + (Quaternion.FromYawPitchRoll(_yaw, _pitch, Angle.Zero) * Vector3.Back * radiusXZ);
            Camera.GameObject.WorldPosition = new Vector3(cameraPosition.X, GameMath.Min(cameraPosition.Y, CeilingHeight), cameraPosition.Z);

            Vector3 standardOffset = (_ignoreStandardOffset) ? Vector3.Zero : StandardOffset(_yaw);
            // The aim point adds the target, the steer offset, the look-at offset and the
            // yaw-dependent standard offset.
            Vector3 target = CurrentTarget + _targetOffset + _lookAtOffset + standardOffset;
            Camera.LookAt(target, Vector3.Up);
        }

        /// <summary>
        /// Shifts the aim along Vector3.Front by cos squared of the _yaw field. With the defaults,
        /// yaw 180 gives +0.8 Front, yaw 0 gives -0.8 Front and yaw 90 gives nothing.
        /// </summary>
        Vector3 StandardOffset(Angle yaw)
        {
            float cos = (float)Math.Cos(_yaw.Radians);
            float cosign = (cos < 0.0f) ? FrontLookatOffset : -BackLookAtOffset;
            return Vector3.Front * cos * cos * cosign;
        }

        /// <summary>
        /// Inverse of Zoom's log2 mapping. The camera's distance from the target plus offset is
        /// placed linearly between the inner and outer radii for yaw, then mapped by 2^t − 1;
        /// halfway gives about 0.414. Zoom clamps the result to 0..1.
        /// </summary>
        float NormalizedDistance(Vector3 position, Vector3 target, Vector3 targetOffset, Angle yaw)
        {
            float minDistance = MinDistance(yaw);
            float distance = (Camera.GameObject.WorldPosition - target - targetOffset).Length;
            float t = (distance - minDistance) / (MaxDistance(yaw) - minDistance);
            return (float)Math.Pow(2.0d, t) - 1.0f;
        }

        /// <summary>
        /// Inner ellipse radius at this yaw: yaw 0 gives InnerXRadius and yaw 90 gives
        /// InnerZRadius.
        /// </summary>
        float MinDistance(Angle yaw)
        {
            float minXRadius = InnerXRadius * (float)Math.Cos(yaw.Radians);
            float minZRadius = InnerZRadius * (float)Math.Sin(yaw.Radians);
            return new Vector3(minXRadius, 0.0f, minZRadius).Length;
        }

        /// <summary>
        /// Outer ellipse radius at this yaw, built the same way from the outer radii.
        /// </summary>
        float MaxDistance(Angle yaw)
        {
            float minXRadius = OuterXRadius * (float)Math.Cos(yaw.Radians);
            float minZRadius = OuterZRadius * (float)Math.Sin(yaw.Radians);
            return new Vector3(minXRadius, 0.0f, minZRadius).Length;
        }

        /// <summary>
        /// Wraps by a single turn: -30 becomes 330 and 370 becomes 10, while 730 becomes 370.
        /// </summary>
        Angle ClampAngle(Angle angle)
        {
            if (angle.Degrees < 0.0f)
            {
                angle = Angle.FromDegrees(360.0f) + angle;
            }
            else if (angle.Degrees > 360.0f)
            {
                angle -= Angle.FromDegrees(360.0f);
            }
            return angle;
        }

        #endregion

        #endregion

        #region IFastAccess

        /// <summary>
        /// Name-to-token table built on first use by GetFastAccessToken and shared by all
        /// instances.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Level counts inheritance steps: any level above zero is forwarded to the base class with
        /// one level fewer. Tokens 1 to 44 must match the map in GetFastAccessToken.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Are we the end of the access ?
            if (level > 0)
            {
                // No, fast access our children
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                // Each value is cast or unboxed to the member's exact type, so a value of another
                // type throws InvalidCastException; an unknown token throws FastAccessException.
                switch (token)
                {
                    case 1: _originalFOVInDegrees = (float)value; break;
                    case 2: _previousFOVInDegrees = (float)value; break;
                    case 3: _offsetFOVInDegrees = (float)value; break;
                    case 4: _previousResizedFOVInDegrees = (float)value; break;
                    case 5: _firstTimeLoaded = (bool)value; break;
                    case 6: _currentPosition = (Vector3)value; break;
                    case 7: _nextPosition = (Vector3)value; break;
                    case 8: _currentRotation = (Quaternion)value; break;
                    case 9: _nextRotation = (Quaternion)value; break;
                    case 10: _defaultFov = (Angle)value; break;
                    case 11: _previousTargetOffset = (Vector3)value; break;
                    case 12: _nextTargetOffset = (Vector3)value; break;
                    case 13: _targetOffset = (Vector3)value; break;
                    case 14: _previousLookAtOffset = (Vector3)value; break;
                    case 15: _nextLookAtOffset = (Vector3)value; break;
                    case 16: _lookAtOffset = (Vector3)value; break;
                    case 17: _yaw = (Angle)value; break;
                    case 18: _pitch = (Angle)value; break;
                    case 19: _ignoreStandardOffset = (bool)value; break;
                    case 20: _normalizedDistance = (float)value; break;
                    case 21: _steer = (Tween<float>)value; break;
                    case 22: _transition = (Tween<float>)value; break;
                    case 23: _fitFov = (Tween<Angle>)value; break;
                    case 24: Camera = (CameraComponent)value; break;
                    case 25: Target = (GameObject)value; break;
                    case 26: HorizontalCloseSpeed = (float)value; break;
                    case 27: HorizontalFarSpeed = (float)value; break;
                    case 28: VerticalCloseSpeed = (float)value; break;
                    case 29: VerticalFarSpeed = (float)value; break;
                    case 30: InnerXRadius = (float)value; break;
                    case 31: InnerZRadius = (float)value; break;
                    case 32: OuterXRadius = (float)value; break;
                    case 33: OuterZRadius = (float)value; break;
                    case 34: CeilingHeight = (float)value; break;
                    case 35: FrontLookatOffset = (float)value; break;
                    case 36: BackLookAtOffset = (float)value; break;
                    case 37: MinPitch = (float)value; break;
                    case 38: MaxPitch = (float)value; break;
                    case 39: ZoomSpeed = (float)value; break;
                    case 40: InitialZoom = (float)value; break;
                    case 41: MinFOV = (float)value; break;
                    case 42: MaxFOV = (float)value; break;
                    case 43: CurrentTarget = (Vector3)value; break;
                    case 44: InitialTarget = (Vector3)value; break;

                    default: throw new FastAccessException(token);
                };
            }
        }

        /// <summary>
        /// Mirror of SetFastValue: a level above zero goes to the base class; otherwise the member
        /// for the token is returned boxed as object.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object ret;

            // Are we the end of the access ?
            if (level > 0)
            {
                // No, fast access our children
                ret = base.GetFastValueAtLevel(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 1: ret = _originalFOVInDegrees; break;
                    case 2: ret = _previousFOVInDegrees; break;
                    case 3: ret = _offsetFOVInDegrees; break;
                    case 4: ret = _previousResizedFOVInDegrees; break;
                    case 5: ret = _firstTimeLoaded; break;
                    case 6: ret = _currentPosition; break;
                    case 7: ret = _nextPosition; break;
                    case 8: ret = _currentRotation; break;
                    case 9: ret = _nextRotation; break;
                    case 10: ret = _defaultFov; break;
                    case 11: ret = _previousTargetOffset; break;
                    case 12: ret = _nextTargetOffset; break;
                    case 13: ret = _targetOffset; break;
                    case 14: ret = _previousLookAtOffset; break;
                    case 15: ret = _nextLookAtOffset; break;
                    case 16: ret = _lookAtOffset; break;
                    case 17: ret = _yaw; break;
                    case 18: ret = _pitch; break;
                    case 19: ret = _ignoreStandardOffset; break;
                    case 20: ret = _normalizedDistance; break;
                    case 21: ret = _steer; break;
                    case 22: ret = _transition; break;
                    case 23: ret = _fitFov; break;
                    case 24: ret = Camera; break;
                    case 25: ret = Target; break;
                    case 26: ret = HorizontalCloseSpeed; break;
                    case 27: ret = HorizontalFarSpeed; break;
                    case 28: ret = VerticalCloseSpeed; break;
                    case 29: ret = VerticalFarSpeed; break;
                    case 30: ret = InnerXRadius; break;
                    case 31: ret = InnerZRadius; break;
                    case 32: ret = OuterXRadius; break;
                    case 33: ret = OuterZRadius; break;
                    case 34: ret = CeilingHeight; break;
                    case 35: ret = FrontLookatOffset; break;
                    case 36: ret = BackLookAtOffset; break;
                    case 37: ret = MinPitch; break;
                    case 38: ret = MaxPitch; break;
                    case 39: ret = ZoomSpeed; break;
                    case 40: ret = InitialZoom; break;
                    case 41: ret = MinFOV; break;
                    case 42: ret = MaxFOV; break;
                    case 43: ret = CurrentTarget; break;
                    case 44: ret = InitialTarget; break;

                    default: throw new FastAccessException(token);
                }
            }

            return ret;
        }

        /// <summary>
        /// Synchronized lets only one caller at a time run this method, so the map is built once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            // Each key pairs an assembly-tagged type name with a member name; the capacity of 44
            // equals the number of entries.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(44)
                {
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_originalFOVInDegrees")] = 1,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_previousFOVInDegrees")] = 2,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_offsetFOVInDegrees")] = 3,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_previousResizedFOVInDegrees")] = 4,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_firstTimeLoaded")] = 5,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_currentPosition")] = 6,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_nextPosition")] = 7,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_currentRotation")] = 8,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_nextRotation")] = 9,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_defaultFov")] = 10,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_previousTargetOffset")] = 11,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_nextTargetOffset")] = 12,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_targetOffset")] = 13,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_previousLookAtOffset")] = 14,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_nextLookAtOffset")] = 15,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_lookAtOffset")] = 16,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_yaw")] = 17,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_pitch")] = 18,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_ignoreStandardOffset")] = 19,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_normalizedDistance")] = 20,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_steer")] = 21,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_transition")] = 22,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "_fitFov")] = 23,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "Camera")] = 24,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "Target")] = 25,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "HorizontalCloseSpeed")] = 26,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "HorizontalFarSpeed")] = 27,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "VerticalCloseSpeed")] = 28,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "VerticalFarSpeed")] = 29,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "InnerXRadius")] = 30,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "InnerZRadius")] = 31,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "OuterXRadius")] = 32,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "OuterZRadius")] = 33,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "CeilingHeight")] = 34,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "FrontLookatOffset")] = 35,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "BackLookAtOffset")] = 36,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "MinPitch")] = 37,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "MaxPitch")] = 38,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "ZoomSpeed")] = 39,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "InitialZoom")] = 40,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "MinFOV")] = 41,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "MaxFOV")] = 42,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "CurrentTarget")] = 43,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.OrbitCameraBehavior", "InitialTarget")] = 44
                };

            // Known keys get the level packed from bit 24 up: token 17 at level 2 returns 17 | (2
            // << 24) = 33554449. Unknown keys go to Component with level + 1, counting this class
            // as one step.
            int ret;

            // Do we have the token
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out ret))
            {
                // It's not our token, fast access our parent
                ret = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            else
            {
                // Let's add our offset levels
                ret |= (level << 24);
            }

            return ret;
        }

        #endregion

    }
}
