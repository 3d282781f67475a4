/*
 * Wraps a native planar shadow object, forwarding values through P/Invoke calls into nativeengine
 * with the component's handle from INativeReference.Self. Light direction is cached on the managed
 * side and sent only when it changes. The occluder mesh list stays managed and is pushed to the
 * native side in full whenever it is marked dirty. On each post-update, DoUpdate copies the
 * direction from DirectionalLight if one is linked, resyncs occluders if needed, then asks the
 * native object to update. Shadow color, plane, snapping and spritifier settings live only on the
 * native object, and a fast-access map exposes eleven field and property names by token.
 */
using Ixtarex.Aspects;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [Component("Graphics/Geometry/Planar Shadow", false)]
    public class PlanarShadowComponent
        : SceneNodeComponent, IFastAccess
    {

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PlanarShadowComponent_Construct();

        /// <summary>
        /// Passes a zero handle to the base, the same as calling the other constructor with no
        /// scene node.
        /// </summary>
        public PlanarShadowComponent()
            : this(IntPtr.Zero)
        {
        }

        public PlanarShadowComponent(IntPtr sceneNode)
            : base(sceneNode)
        {
            // The backing field starts at its default value, so this value differs and the setter
            // sends it to the native object.
            LightDirection = new Vector3(0.5f, -1, -0.5f);
            UseSpritifier = true;
            RenderingLayer = 7;
            // Forces the first DoUpdate to push the occluder list even if Occluders was never
            // assigned; in that case the push just clears the native list.
            OccluderListDirty = true;
        }

        /// <summary>
        /// Shortcut for the directional light in the scene, if present
        /// </summary>
        public EmbeddedLightComponent DirectionalLight
        {
            get;
            set;
        }

        /// <summary>
        /// Set when Occluders is reassigned, and cleared by DoUpdate after the native list has been
        /// rebuilt.
        /// </summary>
        private bool OccluderListDirty
        {
            get;
            set;
        }

        /// <summary>
        /// Managed copy of the last direction sent to native code; the getter reads this copy and
        /// never asks the native object.
        /// </summary>
        Vector3 lightDirection;

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_SetLightDirection_private(IntPtr self, IntPtr lightDirection);

        /// <summary>
        /// Direction of light source casting in shadow
        /// </summary>
        public Vector3 LightDirection
        {
            get { return lightDirection; }
            set
            {
                // Skipping equal values avoids a native call every frame when DoUpdate copies an
                // unchanged light direction.
                if (value != lightDirection)
                {
                    lightDirection = value;
                    SetLightDirection_private(lightDirection);
                }
            }
        }

        /// <summary>
        /// Make sure we forward our list of occluders to the native object
        /// </summary>
        private void UpdateOccluderList()
        {
            // Clearing first makes the native list mirror the managed one exactly: a null list
            // leaves it empty, and null entries are skipped.
            ClearOccluders_private();

            if (Occluders != null)
            {
                foreach (var m in Occluders)
                {
                    if (m != null)
                    {
                        // Each mesh is handed over by the native handle read through
                        // INativeReference, not as a managed object.
                        AddOccluder_private(((INativeReference)m).Self);
                    }
                }
            }
        }

        /// <summary>
        /// Only reassigning Occluders marks the list dirty. Adding to or removing from the same
        /// List instance is not seen until the property is set again.
        /// </summary>
        List<MeshComponent> occluders;

        /// <summary>
        /// List of meshes that can cast shadows
        /// </summary>
        public List<MeshComponent> Occluders
        {
            get { return occluders; }
            set
            {
                occluders = value;

                    OccluderListDirty = true;
            }
        }

        /// <summary>
        /// Make sure the shadow object is correctly configured
        /// </summary>
        private void DoUpdate()
        {
            // When a directional light is linked, its direction overrides any hand-set value on
            // every update; with none linked, LightDirection keeps its last value.
            if (DirectionalLight != null)
            {
                LightDirection = DirectionalLight.Direction;
            }

            // Direction and occluders are synced before Update_private, so the native update works
            // from current values.
            if (OccluderListDirty)
            {
                UpdateOccluderList();
                OccluderListDirty = false;
            }

            Update_private();
        }

        public override void OnPostUpdate()
        {
            // The base post-update runs first, then this component syncs and updates its native
            // object.
            base.OnPostUpdate();
            DoUpdate();
        }

        protected override void ConstructNative()
        {
            // The handle from the native constructor is given to InitSelf and becomes the Self
            // used by every native call in this class.
            InitSelf(PlanarShadowComponent_Construct(), true);
        }

        protected unsafe void SetLightDirection_private(Vector3 lightDirection)
        {
            // The address of the by-value parameter copy is passed, so the pointer is valid only
            // for the duration of this call.
            PlanarShadowComponent_SetLightDirection_private(((INativeReference)this).Self, (IntPtr)(&lightDirection));
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_AddOccluder_private(IntPtr self, IntPtr mesh);

        protected void AddOccluder_private(IntPtr mesh)
        {
            PlanarShadowComponent_AddOccluder_private(((INativeReference)this).Self, mesh);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_ClearOccluders_private(IntPtr self);

        protected void ClearOccluders_private()
        {
            PlanarShadowComponent_ClearOccluders_private(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_Update_private(IntPtr self);

        protected void Update_private()
        {
            PlanarShadowComponent_Update_private(((INativeReference)this).Self);
        }

        #region Attributes

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_GetShadowColor(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_SetShadowColor(IntPtr self, IntPtr color);

        public unsafe Color ShadowColor
        {
            get
            {
                Color color;
                // The native side writes the color through the pointer into this uninitialised
                // local before it is returned.
                PlanarShadowComponent_GetShadowColor(((INativeReference)this).Self, (IntPtr)(&color));
                return color;
            }
            set
            {
                // Passes the address of the setter's value copy; nothing is cached on the managed
                // side.
                PlanarShadowComponent_SetShadowColor(((INativeReference)this).Self, (IntPtr)(&value));
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_GetPlaneNormal(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_SetPlaneNormal(IntPtr self, IntPtr planeNormal);

        public unsafe Vector3 PlaneNormal
        {
            get
            {
                Vector3 planeNormal;
                PlanarShadowComponent_GetPlaneNormal(((INativeReference)this).Self, (IntPtr)(&planeNormal));
                return planeNormal;
            }
            set
            {
                PlanarShadowComponent_SetPlaneNormal(((INativeReference)this).Self, (IntPtr)(&value));
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_GetPlaneOffset(IntPtr self, IntPtr ret);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_SetPlaneOffset(IntPtr self, IntPtr planeOffset);

        public unsafe Vector3 PlaneOffset
        {
            get
            {
                Vector3 planeOffset;
                PlanarShadowComponent_GetPlaneOffset(((INativeReference)this).Self, (IntPtr)(&planeOffset));
                return planeOffset;
            }
            set
            {
                PlanarShadowComponent_SetPlaneOffset(((INativeReference)this).Self, (IntPtr)(&value));
            }
        }

        /// <summary>
        /// U1 marshals the bool as a single byte on both sides of the call.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool PlanarShadowComponent_GetSnapToGameObject(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_SetSnapToGameObject(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool snapToGameObject);

        public bool SnapToGameObject
        {
            get
            {
                return PlanarShadowComponent_GetSnapToGameObject(((INativeReference)this).Self);
            }
            set
            {
                PlanarShadowComponent_SetSnapToGameObject(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool PlanarShadowComponent_GetUseSpritifier(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlanarShadowComponent_SetUseSpritifier(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool useSpritifier);

        public bool UseSpritifier
        {
            get
            {
                return PlanarShadowComponent_GetUseSpritifier(((INativeReference)this).Self);
            }
            set
            {
                PlanarShadowComponent_SetUseSpritifier(((INativeReference)this).Self, value);
            }
        }
        #endregion

        #region IFastAccess implementation
        static Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// Synchronized locks on the type, so the lazy build of the map happens once across
        /// threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetPlanarShadowFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>()
                {
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "lightDirection"), 1 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "occluders"), 2 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "DirectionalLight"), 3 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "OccluderListDirty"), 4 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "LightDirection"), 5 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "Occluders"), 6 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "ShadowColor"), 7 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "PlaneNormal"), 8 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "PlaneOffset"), 9 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "SnapToGameObject"), 10 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PlanarShadowComponent", "UseSpritifier"), 11 },
                };
            }
            int i;
            // Names missing from the map go to SceneNodeComponent with level + 1. Found ones get
            // the level in the top byte, so UseSpritifier at level 0 stays 11.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out i))
                i = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
            else
                i |= (level << 24);
            return i;
        }
        
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch (token)
            {
                case 1:
                    // Writes the field only, so the native object is not told; token 5 goes
                    // through the setter, which forwards the change.
                    this.lightDirection = (Vector3)value;
                    break;
                case 2:
                    // Writing the field leaves OccluderListDirty unchanged, whereas token 6 uses
                    // the setter and marks the list dirty.
                    this.occluders = (System.Collections.Generic.List<Ixtarex.Engine.MeshComponent>)value;
                    break;
                case 3:
                    this.DirectionalLight = (Ixtarex.Engine.EmbeddedLightComponent)value;
                    break;
                case 4:
                    // Setting this to true makes the next DoUpdate rebuild the native occluder
                    // list.
                    this.OccluderListDirty = (bool)value;
                    break;
                case 5:
                    this.LightDirection = (Vector3)value;
                    break;
                case 6:
                    this.Occluders = (System.Collections.Generic.List<Ixtarex.Engine.MeshComponent>)value;
                    break;
                case 7:
                    // Tokens 7 to 11 go through properties that call straight into native code, so
                    // each write reaches the native object at once.
                    this.ShadowColor = (Ixtarex.Engine.Color)value;
                    break;
                case 8:
                    this.PlaneNormal = (Ixtarex.Engine.Vector3)value;
                    break;
                case 9:
                    this.PlaneOffset = (Ixtarex.Engine.Vector3)value;
                    break;
                case 10:
                    this.SnapToGameObject = (bool)value;
                    break;
                case 11:
                    this.UseSpritifier = (bool)value;
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }
        
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            switch (token)
            {
                case 1:
                    // Returns the managed copy, which can differ from the native state after a
                    // token 1 write.
                    return this.lightDirection;
                case 2:
                    return this.occluders;
                case 3:
                    return this.DirectionalLight;
                case 4:
                    return this.OccluderListDirty;
                case 5:
                    return this.LightDirection;
                case 6:
                    return this.Occluders;
                case 7:
                    // Reads for tokens 7 to 11 query the native object on each call.
                    return this.ShadowColor;
                case 8:
                    return this.PlaneNormal;
                case 9:
                    return this.PlaneOffset;
                case 10:
                    return this.SnapToGameObject;
                case 11:
                    return this.UseSpritifier;
                default:
                    throw new FastAccessException(token);
            }
        }
        #endregion
    }
}
