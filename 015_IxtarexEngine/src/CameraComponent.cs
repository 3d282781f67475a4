/*
 * Wraps a native camera object for managed scripts. Almost every property and method forwards to
 * an entry point of the nativeengine library, passing the handle read from INativeReference.Self
 * plus pointers to stack copies of any struct arguments and results. Moving, orbiting, aiming, the
 * angular frustum test and building picking rays from screen positions are computed on the managed
 * side instead. They combine the owning GameObject's transform with the native field of view,
 * aspect ratio, magnification, near and far values. Activation and deactivation keep
 * World.MainCamera pointing at an active camera. Integer tokens give scripted access to the
 * properties: GetFastAccessId maps member names to tokens, SetFastValue and GetFastValue dispatch
 * on them, and a nonzero level hands the request to the base component.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Camera component attached to a scene node. The class is unsafe because its native wrappers
    /// take the addresses of stack-held structs and pass them as IntPtr.
    /// </summary>
    [ScriptableAttribute]
    [Component("Graphics/Camera", false)]
    [KeepInHeadlessMode(false)]
    unsafe public class CameraComponent : SceneNodeComponent, IFastAccess
    {
        /// <summary>
        /// Selects which matrices ApplyTransform pushes. The values act as bits, so All (3) is
        /// Projection (1) combined with View (2).
        /// </summary>
        public enum CameraTransformBit
        {
            Projection = 1,
            View = 2,
            All = 3
        }

        /// <summary>
        /// Tells which axis the stored FOV measures; VerticalFov and HorizontalFov derive the other
        /// axis from it using the aspect ratio.
        /// </summary>
        public enum FOVModeType
        {
            Horizontal = 0,
            Vertical
        }

        /// <summary>
        /// Every import takes the native camera handle first. Scalars, enums, handles and bools are
        /// returned directly, while struct inputs and outputs travel as IntPtr to caller-owned
        /// memory that native code reads or fills.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "CameraComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr CameraComponent_Construct();
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetRenderCameraSceneNode_private", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr CameraComponent_GetRenderCameraSceneNode_private(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_OnBeforeRender_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_OnBeforeRender_private(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_RecalculateMatrices", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_RecalculateMatrices(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetNear_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetNear_private(IntPtr self, float value);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetNear_private", CallingConvention = CallingConvention.Cdecl)]
        static extern float CameraComponent_GetNear_private(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetFar_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetFar_private(IntPtr self, float value);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetFar_private", CallingConvention = CallingConvention.Cdecl)]
        static extern float CameraComponent_GetFar_private(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetAspectRatio", CallingConvention = CallingConvention.Cdecl)]
        static extern float CameraComponent_GetAspectRatio(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetAspectRatio", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetAspectRatio(IntPtr self, float value);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetFOVMode", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetFOVMode(IntPtr self, CameraComponent.FOVModeType value);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetFOVMode", CallingConvention = CallingConvention.Cdecl)]
        static extern FOVModeType CameraComponent_GetFOVMode(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetFOV_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetFOV_private(IntPtr self, float value);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetFOV_private", CallingConvention = CallingConvention.Cdecl)]
        static extern float CameraComponent_GetFOV_private(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetClearColor", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetClearColor(IntPtr self, IntPtr value);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetClearColor", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetClearColor(IntPtr self, IntPtr ret);
        /// <summary>
        /// Bools cross the boundary as a single byte (UnmanagedType.U1), both for this setter and
        /// for every bool-returning import below.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetIsOrthogonal", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetIsOrthogonal(IntPtr self, [MarshalAs (UnmanagedType.U1)]bool value);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetIsOrthogonal", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs (UnmanagedType.U1)]static extern bool CameraComponent_GetIsOrthogonal(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetMagnification_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetMagnification_private(IntPtr self, float value);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetMagnification_private", CallingConvention = CallingConvention.Cdecl)]
        static extern float CameraComponent_GetMagnification_private(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetProjection", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetProjection(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetView", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetView(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetViewProjection", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetViewProjection(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetViewProjectionInverse", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetViewProjectionInverse(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetProjectionInverse", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetProjectionInverse(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_WorldToScreen", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_WorldToScreen(IntPtr self, IntPtr worldPosition, IntPtr screenSize, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_WorldToScreenRatio", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_WorldToScreenRatio(IntPtr self, IntPtr worldPosition, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_WorldToView", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_WorldToView(IntPtr self, IntPtr worldPosition, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_ViewToWorld", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_ViewToWorld(IntPtr self, IntPtr viewPosition, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_WorldToScreen0", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs (UnmanagedType.U1)]static extern bool CameraComponent_WorldToScreen0(IntPtr self, IntPtr worldPosition, IntPtr screenSize, IntPtr screenPos);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_WorldToScreenRatio0", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs (UnmanagedType.U1)]static extern bool CameraComponent_WorldToScreenRatio0(IntPtr self, IntPtr worldPosition, IntPtr screenPos);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetRightVector", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetRightVector(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetUpVector", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetUpVector(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetFrontVector", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetFrontVector(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_WorldToScreenRatio1", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_WorldToScreenRatio1(IntPtr self, IntPtr worldPosition, IntPtr screenDisplacement, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetFrustumWidth", CallingConvention = CallingConvention.Cdecl)]
        static extern float CameraComponent_GetFrustumWidth(IntPtr self, IntPtr pos);
        /// <summary>
        /// Native cone test, separate from the managed IsInFrustum, which compares yaw and pitch
        /// deviations against half field-of-view angles.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "CameraComponent_IsInFrustumCone", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs (UnmanagedType.U1)]static extern bool CameraComponent_IsInFrustumCone(IntPtr self, IntPtr point);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetProjectionOffset_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_GetProjectionOffset_private(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_SetProjectionOffset_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_SetProjectionOffset_private(IntPtr self, IntPtr value);
        /// <summary>
        /// Returns a pointer to native storage that FrustumCoord reads as eight consecutive Vector3
        /// values.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "CameraComponent_GetFrustumCoord_private", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr CameraComponent_GetFrustumCoord_private(IntPtr self);
        /// <summary>
        /// The public variant applies transforms without an explicit state, and the private one
        /// also takes a render pass state handle; the two ApplyTransform overloads use them
        /// respectively.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "CameraComponent_ApplyTransform", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_ApplyTransform(IntPtr self, CameraComponent.CameraTransformBit transformBits);
        [DllImport("nativeengine", EntryPoint = "CameraComponent_ApplyTransform_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void CameraComponent_ApplyTransform_private(IntPtr self, CameraComponent.CameraTransformBit transformBits, IntPtr state);

        /// <summary>
        /// Raw native handle of the render scene node, returned unwrapped; fast-access token 1
        /// exposes it read-only.
        /// </summary>
        public IntPtr RenderCameraSceneNode {
            get { return GetRenderCameraSceneNode_private(); }
        }

        /// <summary>
        /// The parameterless form chains to the node constructor with IntPtr.Zero.
        /// </summary>
        public CameraComponent()
            : this(IntPtr.Zero)
        {
        }

        /// <Summary>
        /// Never call this directly.
        /// </Summary>
        public CameraComponent(IntPtr sceneNode)
            : base(sceneNode)
        {
        }

        /// <Summary>
        /// The function is called after the component is created but before is activated.
        /// </Summary>
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Claims the main slot only when it is empty and the camera is not editor-only, so
            // activation never replaces an existing main camera; a later camera stays secondary
            // until Main is set to true on it.
            if (!IsEditorOnly() && World.MainCamera == null) {
                World.MainCamera = this;
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // The casts to object compare references and bypass any overloaded equality. Only the
            // camera currently held as main clears the slot, and no other camera is promoted in
            // its place.
            if ((object)World.MainCamera == (object)this) {
                World.MainCamera = null;
            }
        }

        /// <summary>
        /// The RenderInfo argument is not used and the base OnBeforeRender is not called; the work
        /// is done natively.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            OnBeforeRender_private();
        }

        /// <Summary>
        /// Moves the camera in its own plane.
        /// </Summary>
        public void Move(float right, float up, float forward, bool lockPlane = false)
        {
            // Starts from the world rotation so the right, up and forward amounts are measured
            // along the camera's own axes.
            Quaternion rot = GameObject.WorldRotation;
            if (lockPlane) {
                // With lockPlane, prepends the rotation that carries the camera's tilted up axis
                // onto world up, removing pitch and roll. Forward and right then stay horizontal,
                // so a camera looking down still moves level, and up moves along world Y.
                rot = Quaternion.FromToRotation((rot * Vector3.Up), Vector3.Up) * rot;
            }

            // Builds the offset in camera space and rotates it to world. For example, right=1,
            // up=0, forward=2 gives one unit along the camera's right axis plus two along its
            // front axis.
            Vector3 worldMove = rot * (Vector3.Right*right + Vector3.Up*up + Vector3.Front*forward);

            GameObject.LocalPosition += worldMove;
        }

        /// <Summary>
        /// Moves the camera by a world space direction.
        /// </Summary>
        public void MoveWorldPosition(Vector3 direction)
        {
            // Reads and writes the world position, so the direction is applied in world space
            // whatever the parent transform is. The rotation is untouched.
            GameObject.WorldPosition = GameObject.WorldPosition + direction;
        }

        /// <Summary>
        /// Sets the camera orientation, angles, given in radians.
        /// </Summary>
        public void SetYawPitch(Angle yaw, Angle pitch)
        {
            // Replaces the local rotation outright, so any roll is discarded. The angles are
            // absolute and are not added to the current orientation.
            GameObject.LocalRotation = Quaternion.FromYawPitch(yaw, pitch);
        }

        /// <Summary>
        /// Orbits the camera around a given point..
        /// </Summary>
        public void Orbit(Vector3 aroundPoint, Angle yaw, Angle pitch, Angle maxPitch)
        {
            // Get current angles
            Vector3 center2cam = GameObject.WorldPosition - aroundPoint;
            // The orbit radius is kept, because the new offset is rebuilt with this same length.
            float distance = center2cam.Length;

            // Yaw is measured in the XZ plane from +X toward +Z, and pitch as elevation above that
            // plane. For an offset of (0, 10, 10), yaw is 90 degrees, the horizontal length is 10
            // and pitch is 45 degrees.
            Angle currentYaw = GameMath.Atan2(center2cam.Z, center2cam.X);
            float inter = GameMath.Sqrt(center2cam.X * center2cam.X + center2cam.Z * center2cam.Z);
            Angle currentPitch = GameMath.Atan2(center2cam.Y, inter);

            // Mod the angles by the given amount
            Angle orbitYaw = currentYaw + yaw;

            // The pitch delta is added, the result is wrapped by Normalize(Repeat), and then it is
            // clamped to plus or minus maxPitch. The yaw delta is applied without wrapping or
            // clamping.
            currentPitch = currentPitch + pitch;
            currentPitch = currentPitch.Normalize(AngleNormalizeMode.Repeat);
            currentPitch = currentPitch.Clamp(-maxPitch, maxPitch);

            // Recalculate center2cam
            float y = GameMath.Cos(orbitYaw) * GameMath.Cos(currentPitch);
            // Spherical to Cartesian with the same yaw and pitch convention as above. For an
            // offset of (10, 0, 0) and a 90-degree yaw step, orbitYaw is 90 degrees and the new
            // offset is (0, 0, 10).
            float z = GameMath.Sin(orbitYaw) * GameMath.Cos(currentPitch);
            float x = GameMath.Sin(currentPitch);

            // Components are placed as (horizontal X, vertical, horizontal Z) and scaled by the
            // original distance. Only the position changes; the camera keeps its rotation, so a
            // LookAt at the same point is needed to keep it aimed there.
            center2cam = new Vector3(y, x, z) * distance;

            // Set camera
            GameObject.WorldPosition = aroundPoint + center2cam;
        }

        /// <summary>
        /// Exposes the native radian value as an Angle; which axis it measures depends on FOVMode.
        /// </summary>
        public Angle FOV {
            get {
                return Angle.FromRadians(FOV_private);
            }
            set {
                FOV_private = value.Radians;
            }
        }

        /// <Summary>
        /// Looks at a given position with the given up.
        /// </Summary>
        public void LookAt(Vector3 point, Vector3 up)
        {
            // Rotation based on the eye space
            GameObject.WorldRotation = Quaternion.LookRotation((point - GameObject.WorldPosition).GetNormalized(), up);
        }

        /// <Summary>
        /// Checks if the given point is within the camera frustum.
        /// </Summary>
        public bool IsInFrustum(Vector3 point)
        {
            Vector3 heading = point - GameObject.WorldPosition;

            Vector3 front = GameObject.Front;

            // Measures the heading's angle from the camera front around the up axis (horizontal
            // deviation) and around the right axis (vertical deviation).
            Angle roty = Vector3.AngleAroundAxis(heading, front, GameObject.Up);
            Angle rotx = Vector3.AngleAroundAxis(heading, front, GameObject.Right);

            // Half angles are used because the deviations are measured from the centre line of the
            // view.
            Angle fovy = VerticalFov/2;
            Angle fovx = HorizontalFov/2;

            // Only angular bounds are tested, and the strict inequalities count a point exactly on
            // an edge as outside. Near, Far and the orthographic mode are not considered.
            return roty < fovx && roty > -fovx && rotx < fovy && rotx > -fovy;
        }

        /// <summary>
        /// The setter clamps to [0, Far]. With Far at 1000, assigning -1 stores 0 and assigning
        /// 2000 stores 1000.
        /// </summary>
        public float Near {
            get {
                return Near_private;
            }
            set {
                Near_private = GameMath.Clamp(value, 0, Far_private);
            }
        }

        /// <summary>
        /// The setter clamps to [Near, 200000]. With Near at 0.1, assigning 300000 stores 200000
        /// and assigning 0.05 stores 0.1. Because each setter clamps against the other's current
        /// value, raising both bounds requires setting Far before Near.
        /// </summary>
        public float Far {
            get {
                return Far_private;
            }
            set {
                Far_private = GameMath.Clamp(value, Near_private, 200000);
            }
        }

        /// <Summary>
        /// Gets the vertical field of view in radians.
        /// </Summary>
        public Angle VerticalFov {
            get {
                // Converts from the horizontal FOV when that is the stored mode; otherwise the
                // stored value is returned as is.
                return (FOVMode == FOVModeType.Vertical) ? FOV : FovHtoFovV(FOV, AspectRatio);
            }
        }

        /// <Summary>
        /// Gets the horzontal field of view in radians.
        /// </Summary>
        public Angle HorizontalFov {
            get {
                return (FOVMode == FOVModeType.Horizontal) ? FOV : FovVtoFovH(FOV, AspectRatio);
            }
        }

        /// <summary>
        /// Uses tan(v/2) = tan(h/2) / aspect. With a 90-degree horizontal FOV at aspect 16/9, tan
        /// 45 = 1 and 1 / 1.778 = 0.5625; atan gives 29.4 degrees, so the vertical FOV is about
        /// 58.7 degrees.
        /// </summary>
        static Angle FovHtoFovV(Angle fovx, float aspectRatio)
        {
            return 2 * GameMath.Atan(GameMath.Tan(fovx / 2) / aspectRatio);
        }

        /// <summary>
        /// Inverse of FovHtoFovV, using tan(h/2) = aspect * tan(v/2). A 60-degree vertical FOV at
        /// aspect 1.5 gives 1.5 * 0.577 = 0.866 and atan 40.9 degrees, so about 81.8 degrees
        /// horizontally.
        /// </summary>
        static Angle FovVtoFovH(Angle fovy, float aspectRatio)
        {
            return 2 * GameMath.Atan(aspectRatio * GameMath.Tan(fovy / 2));
        }

        /// <summary>
        /// Used by ScreenRatioToWorld in orthographic mode as the half-height of the view. No
        /// clamping is applied on either get or set.
        /// </summary>
        public float Magnification {
            get {
                return Magnification_private;
            }
            set {
                Magnification_private = value;
            }
        }

        /// <Summary>
        /// Translates the world space position to ratio of the camera viewport.
        /// Returns if the ratio is on screen.
        /// </Summary>
        public bool WorldToScreenRatio(Vector3 worldPosition, out Vector3 screenPos)
        {
            // Native code writes the projected position into this local through its address. If
            // nothing is written, the out value is zero.
            Vector3 ret_screenPos = Vector3.Zero;
            // Calls the pointer overload, whose bool is returned unchanged; the out parameter is
            // assigned after the call in every case.
            bool result = WorldToScreenRatio(worldPosition,(IntPtr)(&ret_screenPos));
            screenPos = ret_screenPos;
            return result;
        }

        public Vector3[] FrustumCoord {
            get {
                // The stride between corners is the marshaled size of Vector3.
                int structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Vector3));
                IntPtr pointer = GetFrustumCoord_private();
                // Always eight corners, copied out of native memory. Only the managed copy is
                // returned; the native pointer is not kept.
                Vector3[] corners = new Vector3[8];

                for (int i = 0; i < 8; ++i) {
                    IntPtr offsetPointer = pointer + structSize*i;
                    corners[i] = (Vector3) System.Runtime.InteropServices.Marshal.PtrToStructure(offsetPointer, typeof(Vector3));
                }

                // The array is passed to GameObject.WorldToObject before being returned.
                GameObject.WorldToObject(corners);

                return corners;
            }
        }

        /// <Summary>
        /// Applies an offset to the projection matrix (2D object space). The values are relative
        /// to the camera width and height. For example, an offset of (1.0, 0.0)
        /// would shift the projection to the right by one screen width.
        /// </Summary>
        public void SetProjectionOffset(Vector2 offset)
        {
            // The offset is in screen widths and heights and is stored natively without clamping.
            ProjectionOffset_private = offset;
        }

        public bool Main {
            get {
                // False when the component has no World. References are compared through object,
                // as in OnDeactivate.
                return World != null && (object)World.MainCamera == (object)this;
            }
            set {
                // Only a true value acts, replacing any previous main camera; assigning false
                // leaves World.MainCamera unchanged.
                if (value && World != null) {
                    World.MainCamera = this;
                }
            }
        }

        /// <Summary>
        /// Returns the ray from the ScreenPoint on the screen.
        /// </Summary>
        public Line3 ScreenToWorld(Vector2 screenPosition, Vector2 screenSize)
        {
            // Converts pixels to a 0..1 ratio by component-wise division. On a 1920x1080 screen,
            // pixel (960, 540) becomes (0.5, 0.5), the centre.
            return ScreenRatioToWorld(screenPosition/screenSize);
        }

        /// <Summary>
        /// Returns the ray from the screen ratio.
        /// screenRatio is the input coordinates ranging [0-1,0-1] (left,top-right,bottom)
        /// </Summary>
        public Line3 ScreenRatioToWorld(Vector2 screenRatio)
        {
            // Both branches return a world-space segment that starts at the Near distance and ends
            // at the Far distance along the view.
            Vector2 tanHalfFov;

            if (!IsOrthogonal) {
                // Half-FOV tangents give the half-extents of the view plane at unit depth in front
                // of the camera.
                tanHalfFov = new Vector2(GameMath.Tan(HorizontalFov * 0.5f), GameMath.Tan(VerticalFov * 0.5f));
                // X maps 0..1 to left..right, and Y is reversed so that ratio 0 is the top. Ratio
                // (1, 0) yields right = tan(h/2) and up = tan(v/2), the top-right corner.
                Vector3 right = Vector3.Right * GameMath.Lerp(-tanHalfFov.X, tanHalfFov.X, screenRatio.X);
                Vector3 up = Vector3.Up * GameMath.Lerp(tanHalfFov.Y, -tanHalfFov.Y, screenRatio.Y);

                // Direction in camera space
                Vector3 worldDir = right + up + Vector3.Front;

                // The direction is not normalized: before rotation its front component is exactly
                // 1, so multiplying by Near and Far places the endpoints at those depths along the
                // view axis. Off-centre endpoints are therefore farther than Near or Far in
                // straight-line distance.
                worldDir = GameObject.RotateObjectToWorld(worldDir);

                Vector3 cameraPos = GameObject.WorldPosition;

                Vector3 endPoint = cameraPos + worldDir * Far;

                return new Line3(cameraPos + worldDir * Near, endPoint);
            }
            // 2D Mode
            else {
                // Orthographic mode maps the ratio to a camera-space point with half-height
                // Magnification and half-width AspectRatio * Magnification. Ratio (0, 0) gives
                // (-AspectRatio*Magnification, Magnification, 0), the top-left corner.
                Vector3 point2d = new Vector3((screenRatio.X - 0.5f) * 2.0f * AspectRatio * Magnification, (-screenRatio.Y + 0.5f) * 2.0f * Magnification, 0);

                // Both endpoints share the same lateral offset, so orthographic rays are parallel
                // to the view direction.
                Vector3 start = point2d + Vector3.Front * Near;
                Vector3 end = point2d + Vector3.Front * Far;

                // The endpoints are rotated into world orientation while still relative to the
                // camera; the camera position is added afterward.
                start = GameObject.RotateObjectToWorld(start);
                end = GameObject.RotateObjectToWorld(end);

                Vector3 cameraPos = GameObject.WorldPosition;

                Vector3 relEnd = cameraPos + end;

                return new Line3(cameraPos + start, relEnd);
            }
        }

        /// <Summary>
        /// Apply the current camera's projection and/or view transforms to the graphics pipeline.
        /// </Summary>
        public void ApplyTransform(CameraComponent.CameraTransformBit transformBits, GraphicsSystem.RenderPassState state)
        {
            // The render pass state is passed to native code by its handle.
            ApplyTransform_private(transformBits, state.Handle);
        }
        protected override void ConstructNative()
        {
            // Creates the native camera and binds it to this wrapper through InitSelf.
            InitSelf(CameraComponent_Construct(), true);
        }
        /// <summary>
        /// Every native wrapper below reads Self on each call, so they depend on the handle bound
        /// by ConstructNative or the base constructor.
        /// </summary>
        protected IntPtr GetRenderCameraSceneNode_private()
        {
            return CameraComponent_GetRenderCameraSceneNode_private(((INativeReference)this).Self);
        }
        protected void OnBeforeRender_private()
        {
            CameraComponent_OnBeforeRender_private(((INativeReference)this).Self);
        }
        public void RecalculateMatrices()
        {
            CameraComponent_RecalculateMatrices(((INativeReference)this).Self);
        }
        public Vector2 WorldToScreen(Vector3 worldPosition, Vector2 screenSize)
        {
            IntPtr self = ((INativeReference)this).Self;
            Vector2 screenPos = default(Vector2);
            // Parameters and locals of struct type live on the stack, which the garbage collector
            // never moves, so these addresses stay valid for the native call without pinning.
            IntPtr worldPositionPtr = (IntPtr)(&worldPosition);
            IntPtr screenSizePtr = (IntPtr)(&screenSize);
            IntPtr screenPosPtr = (IntPtr) (&screenPos);
            // Native code fills screenPos, and the result is returned by value, so no pointer
            // outlives the call.
            CameraComponent_WorldToScreen(self, worldPositionPtr, screenSizePtr, screenPosPtr);
            return screenPos;
        }
        public Vector2 WorldToScreenRatio(Vector3 worldPosition)
        {
            IntPtr self = ((INativeReference)this).Self;
            Vector2 screen = default(Vector2);
            IntPtr worldPositionPtr = (IntPtr)(&worldPosition);
            IntPtr screenPtr = (IntPtr) (&screen);
            CameraComponent_WorldToScreenRatio(self, worldPositionPtr, screenPtr);
            return screen;
        }
        /// <summary>
        /// Native conversion from world space into camera view space; ViewToWorld below is the
        /// reverse call.
        /// </summary>
        public Vector3 WorldToView(Vector3 worldPosition)
        {
            IntPtr self = ((INativeReference)this).Self;
            Vector3 viewPosition = default(Vector3);
            IntPtr worldPositionPtr = (IntPtr)(&worldPosition);
            IntPtr viewPositionPtr = (IntPtr) (&viewPosition);
            CameraComponent_WorldToView(self, worldPositionPtr, viewPositionPtr);
            return viewPosition;
        }
        public Vector3 ViewToWorld(Vector3 viewPosition)
        {
            IntPtr self = ((INativeReference)this).Self;
            Vector3 worldPosition = default(Vector3);
            IntPtr viewPositionPtr = (IntPtr)(&viewPosition);
            IntPtr worldPositionPtr = (IntPtr) (&worldPosition);
            CameraComponent_ViewToWorld(self, viewPositionPtr, worldPositionPtr);
            return worldPosition;
        }
        /// <summary>
        /// In this overload the caller supplies the destination pointer, which must reference
        /// writable memory of the size native code writes. The bool comes back from native code
        /// unchanged.
        /// </summary>
        public bool WorldToScreen(Vector3 worldPosition, Vector2 screenSize, IntPtr screenPos)
        {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr worldPositionPtr = (IntPtr)(&worldPosition);
            IntPtr screenSizePtr = (IntPtr)(&screenSize);
            return CameraComponent_WorldToScreen0(self, worldPositionPtr, screenSizePtr, screenPos);
        }
        /// <summary>
        /// Pointer form that the out-parameter overload wraps; the same destination rule applies.
        /// </summary>
        public bool WorldToScreenRatio(Vector3 worldPosition, IntPtr screenPos)
        {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr worldPositionPtr = (IntPtr)(&worldPosition);
            return CameraComponent_WorldToScreenRatio0(self, worldPositionPtr, screenPos);
        }
        /// <summary>
        /// Same projection with an extra screen displacement handed to native code, which decides
        /// how it is applied.
        /// </summary>
        public Vector2 WorldToScreenRatio(Vector3 worldPosition, Vector2 screenDisplacement)
        {
            IntPtr self = ((INativeReference)this).Self;
            Vector2 screenPos = default(Vector2);
            IntPtr worldPositionPtr = (IntPtr)(&worldPosition);
            IntPtr screenDisplacementPtr = (IntPtr)(&screenDisplacement);
            IntPtr screenPosPtr = (IntPtr) (&screenPos);
            CameraComponent_WorldToScreenRatio1(self, worldPositionPtr, screenDisplacementPtr, screenPosPtr);
            return screenPos;
        }
        public float GetFrustumWidth(Vector3 pos)
        {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr posPtr = (IntPtr)(&pos);
            return CameraComponent_GetFrustumWidth(self, posPtr);
        }
        public bool IsInFrustumCone(Vector3 point)
        {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr pointPtr = (IntPtr)(&point);
            return CameraComponent_IsInFrustumCone(self, pointPtr);
        }
        protected IntPtr GetFrustumCoord_private()
        {
            return CameraComponent_GetFrustumCoord_private(((INativeReference)this).Self);
        }
        /// <summary>
        /// Overload without a render pass state, the counterpart of the state-taking ApplyTransform
        /// above.
        /// </summary>
        public void ApplyTransform(CameraComponent.CameraTransformBit transformBits)
        {
            CameraComponent_ApplyTransform(((INativeReference)this).Self, transformBits);
        }
        protected void ApplyTransform_private(CameraComponent.CameraTransformBit transformBits, IntPtr state)
        {
            CameraComponent_ApplyTransform_private(((INativeReference)this).Self, transformBits, state);
        }
        /// <summary>
        /// Unclamped native storage behind Near; fast-access token 9 writes here directly,
        /// bypassing the clamp in the Near setter.
        /// </summary>
        protected float Near_private {
            get {
                return CameraComponent_GetNear_private(((INativeReference)this).Self);
            }
            set {
                CameraComponent_SetNear_private(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Unclamped native storage behind Far; token 10 bypasses the clamp to [Near, 200000].
        /// </summary>
        protected float Far_private {
            get {
                return CameraComponent_GetFar_private(((INativeReference)this).Self);
            }
            set {
                CameraComponent_SetFar_private(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Read by both FOV conversions and by the orthographic branch of ScreenRatioToWorld, so
        /// changing it affects rays in both projection modes.
        /// </summary>
        public float AspectRatio {
            get {
                return CameraComponent_GetAspectRatio(((INativeReference)this).Self);
            }
            set {
                CameraComponent_SetAspectRatio(((INativeReference)this).Self, value);
            }
        }
        public CameraComponent.FOVModeType FOVMode {
            get {
                return CameraComponent_GetFOVMode(((INativeReference)this).Self);
            }
            set {
                CameraComponent_SetFOVMode(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Raw radians behind FOV; token 13 reads and writes this float without Angle conversion.
        /// </summary>
        protected float FOV_private {
            get {
                return CameraComponent_GetFOV_private(((INativeReference)this).Self);
            }
            set {
                CameraComponent_SetFOV_private(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Color crosses the boundary as a pointer to a stack copy in both directions.
        /// </summary>
        public Color ClearColor {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Color ret = default(Color);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetClearColor(self, retPtr);
                return ret;
            }
            set {
                IntPtr self = ((INativeReference)this).Self;
                IntPtr valuePtr = (IntPtr)(&value);
                CameraComponent_SetClearColor(self, valuePtr);
            }
        }
        /// <summary>
        /// Chooses between the perspective and orthographic branches of ScreenRatioToWorld.
        /// </summary>
        public bool IsOrthogonal {
            get {
                return CameraComponent_GetIsOrthogonal(((INativeReference)this).Self);
            }
            set {
                CameraComponent_SetIsOrthogonal(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Raw native storage behind Magnification; both properties read and write the same native
        /// value.
        /// </summary>
        protected float Magnification_private {
            get {
                return CameraComponent_GetMagnification_private(((INativeReference)this).Self);
            }
            set {
                CameraComponent_SetMagnification_private(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// The matrix getters copy the native matrix into a local on every read. Nothing is cached,
        /// so each read is a native call.
        /// </summary>
        public Matrix4 Projection {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Matrix4 ret = default(Matrix4);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetProjection(self, retPtr);
                return ret;
            }
        }
        public Matrix4 View {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Matrix4 ret = default(Matrix4);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetView(self, retPtr);
                return ret;
            }
        }
        public Matrix4 ViewProjection {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Matrix4 ret = default(Matrix4);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetViewProjection(self, retPtr);
                return ret;
            }
        }
        /// <summary>
        /// The inverse matrices are read-only here, like every matrix property; none has a setter.
        /// </summary>
        public Matrix4 ViewProjectionInverse {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Matrix4 ret = default(Matrix4);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetViewProjectionInverse(self, retPtr);
                return ret;
            }
        }
        public Matrix4 ProjectionInverse {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Matrix4 ret = default(Matrix4);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetProjectionInverse(self, retPtr);
                return ret;
            }
        }
        /// <summary>
        /// These basis vectors come from native code, whereas Move, IsInFrustum and the other
        /// managed methods read the GameObject's axes.
        /// </summary>
        public Vector3 RightVector {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Vector3 ret = default(Vector3);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetRightVector(self, retPtr);
                return ret;
            }
        }
        public Vector3 UpVector {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Vector3 ret = default(Vector3);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetUpVector(self, retPtr);
                return ret;
            }
        }
        public Vector3 FrontVector {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Vector3 ret = default(Vector3);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetFrontVector(self, retPtr);
                return ret;
            }
        }
        /// <summary>
        /// Backing storage for SetProjectionOffset; it is readable only through this protected
        /// property or token 25.
        /// </summary>
        protected Vector2 ProjectionOffset_private {
            get {
                IntPtr self = ((INativeReference)this).Self;
                Vector2 ret = default(Vector2);
                IntPtr retPtr = (IntPtr)(&ret);
                CameraComponent_GetProjectionOffset_private(self, retPtr);
                return ret;
            }
            set {
                IntPtr self = ((INativeReference)this).Self;
                IntPtr valuePtr = (IntPtr)(&value);
                CameraComponent_SetProjectionOffset_private(self, valuePtr);
            }
        }

        /// <summary>
        /// Level 0 targets this class's tokens. A higher level is decremented and forwarded to the
        /// base, so each class in the chain strips one level.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) {
                base.SetFastValueAtLevel(token, (level - 1), value);
                return;
            }

            switch (token) {
                // Unknown tokens throw FastAccessException.
                default:
                    throw new FastAccessException(token);

                // Read-only tokens are ignored silently rather than throwing. These cover the
                // render node, the derived FOVs, the matrices and the basis vectors.
                case 1:
                case 5:
                case 6:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                    return;

                // Token 2 goes through the FOV property, so the boxed value must be an Angle; a
                // boxed float fails the cast with InvalidCastException.
                case 2:
                    FOV = (Angle)value;
                    return;

                // Tokens 3 and 4 go through the clamping setters, unlike tokens 9 and 10.
                case 3:
                    Near = (System.Single)value;
                    return;

                case 4:
                    Far = (System.Single)value;
                    return;

                case 7:
                    Magnification = (System.Single)value;
                    return;

                // As with the Main setter, a false value does nothing.
                case 8:
                    Main = (System.Boolean)value;
                    return;

                case 9:
                    Near_private = (System.Single)value;
                    return;

                case 10:
                    Far_private = (System.Single)value;
                    return;

                case 11:
                    AspectRatio = (System.Single)value;
                    return;

                // Unboxing succeeds for a boxed FOVModeType or a boxed value of its underlying int
                // type.
                case 12:
                    FOVMode = (CameraComponent.FOVModeType)value;
                    return;

                case 13:
                    FOV_private = (System.Single)value;
                    return;

                case 14:
                    ClearColor = (Color)value;
                    return;

                case 15:
                    IsOrthogonal = (System.Boolean)value;
                    return;

                case 16:
                    Magnification_private = (System.Single)value;
                    return;

                case 25:
                    ProjectionOffset_private = (Vector2)value;
                    return;
            }
        }

        /// <summary>
        /// Mirrors SetFastValue, with the same level forwarding and token numbers; here all tokens
        /// 1 through 25 are readable.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) {
                return base.GetFastValueAtLevel(token, (level - 1));
            }

            switch (token) {
                default:
                    throw new FastAccessException(token);

                case 1:
                    return RenderCameraSceneNode;
                // FOV is returned as a boxed Angle, while token 13 returns the raw float radians.
                case 2:
                    return FOV;
                case 3:
                    return Near;
                case 4:
                    return Far;
                case 5:
                    return VerticalFov;
                case 6:
                    return HorizontalFov;
                case 7:
                    return Magnification;
                case 8:
                    return Main;
                case 9:
                    return Near_private;
                case 10:
                    return Far_private;
                case 11:
                    return AspectRatio;
                case 12:
                    return FOVMode;
                case 13:
                    return FOV_private;
                case 14:
                    return ClearColor;
                case 15:
                    return IsOrthogonal;
                case 16:
                    return Magnification_private;
                case 17:
                    return Projection;
                case 18:
                    return View;
                case 19:
                    return ViewProjection;
                case 20:
                    return ViewProjectionInverse;
                case 21:
                    return ProjectionInverse;
                case 22:
                    return RightVector;
                case 23:
                    return UpVector;
                case 24:
                    return FrontVector;
                case 25:
                    return ProjectionOffset_private;
            }
        }

        /// <summary>
        /// Lazily built map from type-and-member keys to tokens, shared by all CameraComponent
        /// instances.
        /// </summary>
        static Dictionary<FastTokenKey, int> __FastAccessMap = null;

        /// <summary>
        /// Synchronized on a static method locks on the type, so the lazy initialization below runs
        /// once even with concurrent callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int GetFastAccessId(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) {
                // The capacity of 25 matches the number of entries, and the token numbers match
                // the cases in SetFastValue and GetFastValue.
                __FastAccessMap = new Dictionary<FastTokenKey, int>(25) {
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "RenderCameraSceneNode")] = 1,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "FOV")] = 2,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Near")] = 3,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Far")] = 4,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "VerticalFov")] = 5,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "HorizontalFov")] = 6,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Magnification")] = 7,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Main")] = 8,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Near_private")] = 9,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Far_private")] = 10,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "AspectRatio")] = 11,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "FOVMode")] = 12,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "FOV_private")] = 13,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ClearColor")] = 14,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "IsOrthogonal")] = 15,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Magnification_private")] = 16,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Projection")] = 17,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "View")] = 18,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ViewProjection")] = 19,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ViewProjectionInverse")] = 20,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ProjectionInverse")] = 21,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "RightVector")] = 22,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "UpVector")] = 23,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "FrontVector")] = 24,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ProjectionOffset_private")] = 25,
                };
            }

            // Keys not found here go to the base lookup with level + 1, so the id records how many
            // class levels up the member lives.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out var id))
                id = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
            else
                id |= (level << 24);

            // Found ids carry the level in bits 24 and up; FOV requested at level 1 gives 2 | (1
            // << 24) = 16777218. Tokens must stay below 1 << 24 so that they do not overlap the
            // level bits.
            return id;
        }
    }
}
