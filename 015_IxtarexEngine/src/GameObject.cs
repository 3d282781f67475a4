/*
 * Wraps a native scene-graph object in a managed node that owns child objects and components,
 * forwarding transforms, enabled state, names and parenting to the native library through
 * P/Invoke. Objects are built by the static Create family: it either spawns from a world pool or
 * instantiates a template with SuspendCreate set. InitGameObject then names, places and parents
 * the result, and FinishCreate runs the create, start and post-start passes down the tree. Shared
 * status bits (Created, Started, PostStarted, Active, Rooted) gate those passes, and the Parent
 * setter stops and deactivates an object before moving it and activates and starts it afterwards.
 * The observable child and component lists call back into their owner, which renumbers cachedIndex
 * and raises the world and subtree-wide events that traversal and scene-order comparison depend
 * on; a token table gives read and write access to members by number.
 */
using Ixtarex.Aspects;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    [Scriptable]
    [FastAccess]
    public partial class GameObject : IDisposable, INativeReference, IGameNode, ITemplatable, IVolatileObject, IEngineFriendObject, IGameObjectCollectionObserver, IComponentCollectionObserver, ITraversable<GameObject>, ILockable, IRoutedEventNode, IFastAccess
    {
        /// <summary>
        /// Wraps one object's flags field behind an indexer. Writes go straight to the field, so
        /// unlike SetFlag they raise neither OnFlagsChanged nor Changed.
        /// </summary>
        public class GameObjectFlags
        {
            private GameObject gameObject;

            private GameObjectFlags(GameObject gameObject)
            {
                this.gameObject = gameObject;
            }

            /// <summary>
            /// Reading a mask of several bits returns true when any one of them is set; writing
            /// changes all bits of the mask, and only when the read value differs from the
            /// requested one. Example: with flags = CanSave, this[CanSave | Pickable] reads true,
            /// so assigning true leaves Pickable unset.
            /// </summary>
            public bool this[FlagsType flag]
            {
                get
                {
                    return (gameObject.flags & flag) != 0;
                }
                set
                {
                    if (this[flag] != value)
                    {
                        if (value)
                        {
                            gameObject.flags |= flag;
                        }
                        else
                        {
                            gameObject.flags &= ~flag;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the wrapped object's raw flags field.
            /// </summary>
            public FlagsType Value
            {
                get
                {
                    return gameObject.flags;
                }
            }
        }

        /// <summary>
        /// Fraction that Create reports through its progress argument once the template has been
        /// turned into an object, before naming and parenting run.
        /// </summary>
        private const float progressAfterTemplate = 0.7f;
        private const float progressAfterCreate = 0.8f;
        private const float progressAfterStart = 0.9f;

        /// <summary>
        /// Set in the constructor and otherwise only through fast access; the Parent setter refuses
        /// any parent from another world.
        /// </summary>
        private World world;
        /// <summary>
        /// Runtime lifecycle bits (see StatusFlags), changed only by SetStatus or fast access and
        /// never raising events themselves.
        /// </summary>
        private StatusFlags statusFlags;
        /// <summary>
        /// Persisted flags; the constructor starts them at CanSave alone. The Flags setter and
        /// SetFlag are the routes that raise change events.
        /// </summary>
        private FlagsType flags;
        private string name;
        /// <summary>
        /// Both lists are created with this object as observer, so every insertion or removal calls
        /// back into the IComponentCollectionObserver and IGameObjectCollectionObserver members
        /// below, which renumber cachedIndex and raise world events.
        /// </summary>
        private ObservableComponentList components;
        private ObservableGameObjectList children;
        /// <summary>
        /// Backing field of Parent; the setter keeps it in step with the parent's children list,
        /// the native parent link and the Rooted status.
        /// </summary>
        private GameObject parent;
        /// <summary>
        /// Wrapper for the native scene node's user data, fetched again each time the object is
        /// bound to a scene node.
        /// </summary>
        private SceneNodeUserData sceneNodeUserData;
        /// <summary>
        /// Explicitly assigned render layers. Null means none were set, in which case
        /// OnRenderLayersChanged writes "EditorOnly" for editor-only objects and null otherwise.
        /// </summary>
        private string renderLayers;

        /// <summary>
        /// Shared by every instance: built from the first GameObject ever constructed and kept for
        /// the process lifetime.
        /// </summary>
        private static TObject defaultTemplate;
        private TObject template;
        private string templateLayer;
        /// <summary>
        /// Names of template properties marked as overridden; kept null while empty, so untouched
        /// objects carry no set.
        /// </summary>
        private HashSet<TName> overrides;

        /// <summary>
        /// Member-name-to-token table, filled on the first call to GetFastToken.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// When false, CloseHandle leaves the native object alive and InitSelf removes this wrapper
        /// from finalization.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Native object pointer: IntPtr.Zero before ConstructNative and after CloseHandle has
        /// destroyed the native object, which is what IsDisposed tests.
        /// </summary>
        [TemplateIgnore]
        private IntPtr self;

        /// <summary>
        /// Every native wrapper below fetches the handle through this getter rather than the field,
        /// so a call on a disposed object throws ObjectDisposedException instead of handing a zero
        /// pointer to native code.
        /// </summary>
        [TemplateIgnore]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Set by Dispose2, so a second Dispose does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Raised once, on the first explicit Dispose; the constructor subscribes
        /// GameObject_Disposing to it, which runs the managed teardown.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Stores the freshly constructed native pointer. With autoDestroy false the native object
        /// is owned elsewhere: CloseHandle will not destroy it, and the finalizer is suppressed at
        /// once.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;

            this.autoDestroy = autoDestroy;

            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys the native object only when this wrapper owns it, then zeroes the pointer so
        /// Self throws and IsDisposed returns true. With autoDestroy false the pointer keeps its
        /// value.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                GameObject_Destruct(self);

                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Explicit interface implementation, so other code reaches it through IDisposable or
        /// through Destroy.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);

            // this object will be cleaned up by the Dispose method.
            // therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Order matters. The Disposing handlers run while the native handle is still valid,
        /// because the teardown they do (detaching from the parent, destroying children, removing
        /// components) calls native wrappers through Self; only afterwards is the handle closed. A
        /// call with disposing false skips the handlers and only closes the handle.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                    {
                        Disposing();
                    }
                }

                // Cleanup unmanaged resources
                CloseHandle();

                disposed = true;
            }
        }

        /// <summary>
        /// Reached only for objects whose finalization was not suppressed, that is, ones never
        /// disposed and created with autoDestroy; it writes a warning and does nothing else.
        /// </summary>
        ~GameObject()
        {
            Console.WriteLine("WARNING: Object of type GameObject was not disposed");
        }

        /// <summary>
        /// Called from the constructor through InitNative, before the scene node is bound; the new
        /// native object is owned by this wrapper (autoDestroy true).
        /// </summary>
        protected virtual void ConstructNative()
        {
            IntPtr self = GameObject_Construct();

            InitSelf(self);
        }

        /// <summary>
        /// Delegate shapes for native callbacks; U1 marshals the bool result as a single byte,
        /// matching the bool parameters of the imports below.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool ChildIsAlreadyCreatedFunction(IntPtr sceneNode);
        public delegate void CreateChildFunction(IntPtr bindToSceneNode);
        public delegate void CreateComponentFunction(string typeName, IntPtr bindToSceneNode);

        /// <summary>
        /// All imports use the cdecl convention and take the native object pointer first; the
        /// managed wrappers below supply it from Self.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_Destruct(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GameObject_Construct();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_BindToExistingSceneNode_private(IntPtr self, IntPtr sceneNode, [MarshalAs(UnmanagedType.U1)] bool keepChildren);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_BindToNewSceneNode_private(IntPtr self, IntPtr world);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_OnParentChanged_private(IntPtr self, IntPtr newParent);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_OnNameChanged_private(IntPtr self, string name);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GameObject_GetSceneNodeUserData_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetSceneNodeUserData(IntPtr self, IntPtr userData);

        /// <summary>
        /// Static: passes a caller-owned block of object handles and a matching block of world
        /// transforms, with count entries each, straight to native code.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetTransforms(IntPtr goList, IntPtr worldTransform, int count);

        /// <summary>
        /// Each wrapper casts to INativeReference so the handle comes from the throwing Self
        /// getter.
        /// </summary>
        protected void BindToExistingSceneNode_private(IntPtr sceneNode, [MarshalAs(UnmanagedType.U1)] bool keepChildren)
        {
            GameObject_BindToExistingSceneNode_private(((INativeReference)this).Self, sceneNode, keepChildren);
        }

        protected void BindToNewSceneNode_private(IntPtr world)
        {
            GameObject_BindToNewSceneNode_private(((INativeReference)this).Self, world);
        }

        protected void OnParentChanged_private(IntPtr newParent)
        {
            GameObject_OnParentChanged_private(((INativeReference)this).Self, newParent);
        }

        /// <summary>
        /// The name is copied into a native UTF-8 buffer by UTF8StringMarshaler and read back from
        /// that buffer as an ANSI string; that result is what the import then marshals. The buffer
        /// is freed only after the native call returns, and when the marshaler yields a zero
        /// pointer the managed string passes unchanged. GetColladaMaterial_private,
        /// SetColladaMaterial_private and the NodeId_private setter follow the same steps.
        /// </summary>
        protected void OnNameChanged_private(string name)
        {
            IntPtr self_ptr = ((INativeReference)this).Self;
            IntPtr ptr_name = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = (ptr_name == IntPtr.Zero) ? name : Marshal.PtrToStringAnsi(ptr_name);

            GameObject_OnNameChanged_private(self_ptr, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr_name);
        }

        /// <summary>
        /// Raw pointer to the node's user data; BindToSceneNode and BindToExistingSceneNode wrap it
        /// in SceneNodeUserData right after binding.
        /// </summary>
        protected IntPtr SceneNodeUserData_private
        {
            get
            {
                return GameObject_GetSceneNodeUserData_private(((INativeReference)this).Self);
            }
        }

        public void SetSceneNodeUserData(IntPtr userData)
        {
            GameObject_SetSceneNodeUserData(((INativeReference)this).Self, userData);
        }

        public static void SetTransforms(IntPtr goList, IntPtr worldTransform, int count)
        {
            GameObject_SetTransforms(goList, worldTransform, count);
        }

        #region Misc

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetLocalPosition_private(IntPtr self, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_GetLocalPosition_private(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetLocalRotation_private(IntPtr self, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_GetLocalRotation_private(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetLocalScale_private(IntPtr self, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_GetLocalScale_private(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetEnabled_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GameObject_IsEnabled_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_GetWorldTransformMatrix_private(IntPtr self, IntPtr ret);

        /// <summary>
        /// Getters allocate the result struct on the stack and give native code its address to
        /// fill; setters pass the address of the parameter copy. Both rely on Vector3 and
        /// Quaternion having the same memory layout as their native counterparts, and the other
        /// transform properties below use the same pattern.
        /// </summary>
        protected unsafe Vector3 LocalPosition_private
        {
            get
            {
                Vector3 ret = new Vector3();
                IntPtr ret_ptr = new IntPtr(&ret);
                GameObject_GetLocalPosition_private(((INativeReference)this).Self, ret_ptr);
                return ret;
            }
            set
            {
                IntPtr value_ptr = new IntPtr(&value);
                GameObject_SetLocalPosition_private(((INativeReference)this).Self, value_ptr);
            }
        }

        protected unsafe Quaternion LocalRotation_private
        {
            get
            {
                Quaternion ret = new Quaternion();
                IntPtr ret_ptr = new IntPtr(&ret);
                GameObject_GetLocalRotation_private(((INativeReference)this).Self, ret_ptr);
                return ret;
            }
            set
            {
                IntPtr value_ptr = new IntPtr(&value);
                GameObject_SetLocalRotation_private(((INativeReference)this).Self, value_ptr);
            }
        }

        protected unsafe Vector3 LocalScale_private
        {
            get
            {
                Vector3 ret = new Vector3();
                IntPtr ret_ptr = new IntPtr(&ret);
                GameObject_GetLocalScale_private(((INativeReference)this).Self, ret_ptr);
                return ret;
            }
            set
            {
                IntPtr value_ptr = new IntPtr(&value);
                GameObject_SetLocalScale_private(((INativeReference)this).Self, value_ptr);
            }
        }

        /// <summary>
        /// Read-only: there is no native setter for the world matrix.
        /// </summary>
        protected unsafe Matrix4 WorldTransformMatrix_private
        {
            get
            {
                Matrix4 ret = new Matrix4();
                IntPtr ret_ptr = new IntPtr(&ret);
                GameObject_GetWorldTransformMatrix_private(((INativeReference)this).Self, ret_ptr);
                return ret;
            }
        }

        protected void SetEnabled_private([MarshalAs(UnmanagedType.U1)] bool value)
        {
            GameObject_SetEnabled_private(((INativeReference)this).Self, value);
        }

        protected bool IsEnabled_private()
        {
            return GameObject_IsEnabled_private(((INativeReference)this).Self);
        }

        #endregion

        #region Commands

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetWorldPosition_private(IntPtr self, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_GetWorldPosition_private(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetWorldScale_private(IntPtr self, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_GetWorldScale_private(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetWorldRotation_private(IntPtr self, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_GetWorldRotation_private(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_ObjectToWorld(IntPtr self, IntPtr vector3, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_ObjectToWorld_private(IntPtr self, IntPtr vectors, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_RotateObjectToWorld_private(IntPtr self, IntPtr vectors, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_WorldToObject(IntPtr self, IntPtr vector3, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_RotateObjectToWorld(IntPtr self, IntPtr vector3, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_RotateWorldToObject(IntPtr self, IntPtr vector3, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_WorldToObject_private(IntPtr self, IntPtr vectors, int count);

        protected unsafe Vector3 WorldPosition_private
        {
            get
            {
                Vector3 ret = new Vector3();
                IntPtr ret_ptr = new IntPtr(&ret);
                GameObject_GetWorldPosition_private(((INativeReference)this).Self, ret_ptr);
                return ret;
            }
            set
            {
                IntPtr value_ptr = new IntPtr(&value);
                GameObject_SetWorldPosition_private(((INativeReference)this).Self, value_ptr);
            }
        }

        protected unsafe Vector3 WorldScale_private
        {
            get
            {
                Vector3 ret = new Vector3();
                IntPtr ret_ptr = new IntPtr(&ret);
                GameObject_GetWorldScale_private(((INativeReference)this).Self, ret_ptr);
                return ret;
            }
            set
            {
                IntPtr value_ptr = new IntPtr(&value);
                GameObject_SetWorldScale_private(((INativeReference)this).Self, value_ptr);
            }
        }

        protected unsafe Quaternion WorldRotation_private
        {
            get
            {
                Quaternion ret = new Quaternion();
                IntPtr ret_ptr = new IntPtr(&ret);
                GameObject_GetWorldRotation_private(((INativeReference)this).Self, ret_ptr);
                return ret;
            }
            set
            {
                IntPtr value_ptr = new IntPtr(&value);
                GameObject_SetWorldRotation_private(((INativeReference)this).Self, value_ptr);
            }
        }

        /// <summary>
        /// Transforms one point from this object's space to world space in native code; the
        /// ObjectToWorld(Vector3[]) overload further down does the same in place over an array.
        /// </summary>
        public unsafe Vector3 ObjectToWorld(Vector3 vector3)
        {
            Vector3 ret = new Vector3();
            IntPtr vector3_ptr = new IntPtr(&vector3);
            IntPtr ret_ptr = new IntPtr(&ret);
            GameObject_ObjectToWorld(((INativeReference)this).Self, vector3_ptr, ret_ptr);
            return ret;
        }

        /// <summary>
        /// Overwrites count contiguous Vector3 values at vectors in place. The caller must keep
        /// that memory pinned for the duration of the call, as the array overloads do with fixed.
        /// </summary>
        protected void ObjectToWorld_private(IntPtr vectors, int count)
        {
            GameObject_ObjectToWorld_private(((INativeReference)this).Self, vectors, count);
        }

        protected void RotateObjectToWorld_private(IntPtr vectors, int count)
        {
            GameObject_RotateObjectToWorld_private(((INativeReference)this).Self, vectors, count);
        }

        public unsafe Vector3 WorldToObject(Vector3 vector3)
        {
            Vector3 ret = new Vector3();
            IntPtr vector3_ptr = new IntPtr(&vector3);
            IntPtr ret_ptr = new IntPtr(&ret);
            GameObject_WorldToObject(((INativeReference)this).Self, vector3_ptr, ret_ptr);
            return ret;
        }

        /// <summary>
        /// Same calling pattern as ObjectToWorld, through a separate native entry point.
        /// </summary>
        public unsafe Vector3 RotateObjectToWorld(Vector3 vector3)
        {
            Vector3 ret = new Vector3();
            IntPtr vector3_ptr = new IntPtr(&vector3);
            IntPtr ret_ptr = new IntPtr(&ret);
            GameObject_RotateObjectToWorld(((INativeReference)this).Self, vector3_ptr, ret_ptr);
            return ret;
        }

        public unsafe Vector3 RotateWorldToObject(Vector3 vector3)
        {
            Vector3 ret = new Vector3();
            IntPtr vector3_ptr = new IntPtr(&vector3);
            IntPtr ret_ptr = new IntPtr(&ret);
            GameObject_RotateWorldToObject(((INativeReference)this).Self, vector3_ptr, ret_ptr);
            return ret;
        }

        protected void WorldToObject_private(IntPtr vectors, int count)
        {
            GameObject_WorldToObject_private(((INativeReference)this).Self, vectors, count);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GameObject_GetColladaMaterial_private(IntPtr self, string name);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GameObject_SetColladaMaterial_private(IntPtr self, string name, IntPtr material);

        /// <summary>
        /// Returns the raw material handle, IntPtr.Zero when native code reports none;
        /// GetColladaMaterial turns that into null.
        /// </summary>
        protected IntPtr GetColladaMaterial_private(string name)
        {
            IntPtr self_ptr = ((INativeReference)this).Self;
            IntPtr ptr_name = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = (ptr_name == IntPtr.Zero) ? name : Marshal.PtrToStringAnsi(ptr_name);

            IntPtr ret = GameObject_GetColladaMaterial_private(self_ptr, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr_name);
            return ret;
        }

        protected bool SetColladaMaterial_private(string name, IntPtr material)
        {
            IntPtr self_ptr = ((INativeReference)this).Self;
            IntPtr ptr_name = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = (ptr_name == IntPtr.Zero) ? name : Marshal.PtrToStringAnsi(ptr_name);

            bool ret = GameObject_SetColladaMaterial_private(self_ptr, name, material);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr_name);
            return ret;
        }

        #endregion

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GameObject_GetNodeNameId(IntPtr self);

        /// <summary>
        /// The returned text comes from MarshalNativeToManaged on the pointer from native code. The
        /// steps before it run on a null local and only produce a buffer that is freed before
        /// returning; NodeId_private reads the same way.
        /// </summary>
        public string NodeNameId
        {
            get
            {
                IntPtr ptr_ret = GameObject_GetNodeNameId(((INativeReference)this).Self);
                string ret = null;
                IntPtr ret_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(ret);
                ret = (ret_ptr == IntPtr.Zero) ? ret : Marshal.PtrToStringAnsi(ret_ptr);
                ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ptr_ret);
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ret_ptr);
                return ret;
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GameObject_GetNodeId_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_SetNodeId_private(IntPtr self, string uid);

        /// <summary>
        /// Backing for NodeId, which GetChildByUid compares ordinally.
        /// </summary>
        protected string NodeId_private
        {
            get
            {
                IntPtr ptr_ret = GameObject_GetNodeId_private(((INativeReference)this).Self);
                string ret = null;
                IntPtr ret_ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(ret);
                ret = (ret_ptr == IntPtr.Zero) ? ret : Marshal.PtrToStringAnsi(ret_ptr);
                ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ptr_ret);
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ret_ptr);
                return ret;
            }
            set
            {
                IntPtr self_ptr = ((INativeReference)this).Self;
                IntPtr ptr_value = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
                value = (ptr_value == IntPtr.Zero) ? value : Marshal.PtrToStringAnsi(ptr_value);
                GameObject_SetNodeId_private(self_ptr, value);
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr_value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_GetRelativeTransformation_private(IntPtr self, IntPtr outMatrix4, IntPtr rootObject);


        protected void GetRelativeTransformation_private(IntPtr outMatrix4, IntPtr rootObject)
        {
            GameObject_GetRelativeTransformation_private(((INativeReference)this).Self, outMatrix4, rootObject);
        }
      
      /// <summary>
      /// Central synchronous factory. Without a template it wraps a new or given scene node and
      /// runs the lifecycle directly. With one, it first tries the world's pool and otherwise
      /// instantiates the template suspended, then names, places and parents the object and calls
      /// FinishCreate. The sceneNode argument is used only on the template-less path, and with
      /// SuspendCreate in options the caller must start the lifecycle later through FinishCreate.
      /// </summary>
      internal static GameObject Create(World world, TObject template = null, IntPtr sceneNode = default(IntPtr), GameObject parent = null, string name = null, Vector3? position = null, Quaternion? rotation = null,
            CreateOptions options = CreateOptions.None, IProgress<float> progress = null)
        {
            if (world == null)
            {
                throw new ArgumentNullException("world");
            }

            GameObject go = null;

            // Headless when either the world or the options say so. Compared with world.Headless
            // below, a per-object Headless request on a non-headless world gives true against
            // false and skips pooling.
            bool headless = world.Headless || options.HasFlag(CreateOptions.Headless);
            bool forcePooled = options.HasFlag(CreateOptions.ForcePooled);
            bool forceUnpooled = options.HasFlag(CreateOptions.ForceUnpooled);
            bool suspend = options.HasFlag(CreateOptions.SuspendCreate);
            bool supportsExternalReference = options.HasFlag(CreateOptions.SupportExternalReference);

            if (template == null)
            {
                go = new GameObject(world, sceneNode);
                InitGameObject(go, parent, name, position, rotation, options);

                if (!suspend)
                {
                    go.OnCreate();
                    go.OnStart();
                    go.OnPostStart();
                }
            }
            else
            {
                // Tests the option bit rather than the combined value, so ForcePooled in a
                // headless world without the Headless option passes this check.
                if (options.HasFlag(CreateOptions.Headless) && forcePooled)
                {
                    throw new InvalidOperationException("Can't force pooling on a headless object.");
                }

                if (forceUnpooled && forcePooled)
                {
                    throw new InvalidOperationException("ForcePool and ForceCreate options are mutually exclusive.");
                }

                // Example: world not headless and options = Headless gives headless true against
                // world.Headless false, so the pool block is skipped and the template is
                // instanced.
                if (headless == world.Headless && !forceUnpooled)
                {
                    GameObjectPool pool = world.TryGetGameObjectPool(template);

                    // TryGetGameObjectPool returns null when the world has no pool for this
                    // template; only ForcePooled falls back to GetGameObjectPool.
                    if (pool == null && forcePooled)
                    {
                        pool = world.GetGameObjectPool(template);
                    }

                    // try to get object from the pool
                    if (pool != null && (pool.Mandatory || forcePooled))
                    {
                        GameObjectPool.PoolInstancingOptions pio = new GameObjectPool.PoolInstancingOptions();
                        pio.SuspendCreate = ((options & CreateOptions.SuspendCreate) != 0);
                        // An absent position becomes the default (zero) vector for Spawn, while
                        // rotation is passed on as nullable; SuspendCreate is forwarded through
                        // the instancing options.
                        go = pool.Spawn(position.GetValueOrDefault(), rotation, pio);

                        // enable true makes InitGameObject reset a recycled instance: it is
                        // re-enabled unless Disabled is given, EditorOnly is cleared, and position
                        // and rotation become zero and identity when none are given. Without an
                        // explicit name the pooled object keeps its current name.
                        InitGameObject(go, parent, name ?? go.Name, position, rotation, options, true);

                        if (!suspend)
                        {
                            go.OnCreate();
                            go.OnStart();
                            go.OnPostStart();
                        }
                    }
                }

                // not pooled or pool object size reached
                if (go == null)
                {
                    // go is still null when the template path skipped pooling: a headless
                    // mismatch, ForceUnpooled, no pool, or a pool that is neither mandatory nor
                    // forced. The context carries SuspendCreate on top of the caller's options, so
                    // nothing instanced from the template runs OnCreate before it is named and
                    // parented; FinishCreate starts it afterwards.
                    TemplateContext tc = world.CreateTemplateContext();
                    tc["CreateOptions"] = options | CreateOptions.SuspendCreate;

                    if (supportsExternalReference)
                    {
                        // With SupportExternalReference, references in the template resolve
                        // against the world root.
                        tc.ExternalReferenceRoot = world.Root;
                    }

                    go = template.ToObject<GameObject>(tc);

                    // A template that yields no GameObject still produces a plain empty object
                    // bound to a new scene node.
                    if (go == null)
                    {
                        go = new GameObject(world);
                    }

                    if (progress != null)
                    {
                        progress.Report(progressAfterTemplate);
                    }

                    // enable stays false here, so position and rotation are applied only when
                    // given, and Enabled and EditorOnly stay as the template set them.
                    InitGameObject(go, parent, name, position, rotation, options | CreateOptions.SuspendCreate);

                    // FinishCreate clears SuspendCreate and runs create, start and post-start.
                    // progress is not passed to it, so callers see only the 0.7 report from this
                    // method.
                    if (!suspend)
                    {
                        go.FinishCreate();
                    }
                }
            }

            return go;
        }

        /// <summary>
        /// The world's context scope is active only while _CreateAsync runs up to its first await,
        /// since the using block ends as soon as the task is returned. RegisterObjectCreationTask
        /// lets the world track the pending creation.
        /// </summary>
        internal static Task<GameObject> CreateAsync(World world, TObject template = null, IntPtr sceneNode = default(IntPtr), GameObject parent = null, string name = null, Vector3? position = null, Quaternion? rotation = null,
            CreateOptions options = CreateOptions.None, IProgress<float> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (world.Context.Scope())
            {
                return world.RegisterObjectCreationTask(_CreateAsync(world, template, sceneNode, parent, name, position, rotation, options, progress, cancellationToken));
            }
        }

        /// <summary>
        /// The object is built inside world.RunTask without parent, position, rotation, scene node
        /// or progress, and always suspended. Only after the await is it initialized again with the
        /// real parent and placement. The linked token fires on the caller's cancellation or on the
        /// world's level cancellation.
        /// </summary>
        private static async Task<GameObject> _CreateAsync(World world, TObject template = null, IntPtr sceneNode = default(IntPtr), GameObject parent = null, string name = null, Vector3? position = null, Quaternion? rotation = null,
            CreateOptions options = CreateOptions.None, IProgress<float> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (CancellationTokenSource ct = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, world.LevelCancellationToken))
            {
                GameObject go = await world.RunTask<GameObject>(delegate
                {
                    return Create(world, template, default(IntPtr), null, name, null, null, options | CreateOptions.SuspendCreate);
                });

                // The finished object is discarded when cancellation arrived or the intended
                // parent was destroyed in the meantime. ThrowIfCancellationRequested throws when
                // the token fired; otherwise the parent message is thrown. A null parent never
                // counts as destroyed.
                if (ct.IsCancellationRequested || (parent?.Destroyed ?? false))
                {
                    go.Destroy();
                    ct.Token.ThrowIfCancellationRequested();
                    throw new OperationCanceledException("Parent has been destroyed");
                }

                // enable true resets enabled state, EditorOnly, position and rotation as for a
                // pooled object, and the real parent now takes part in name uniqueness.
                InitGameObject(go, parent, name, position, rotation, options | CreateOptions.SuspendCreate, true);

                if (!options.HasFlag(CreateOptions.SuspendCreate))
                {
                    go.FinishCreate();
                }

                return go;
            }
        }

        /// <summary>
        /// Applies name, suspension, flags, placement and parent in that order; position and
        /// rotation are world-space values converted into the parent's space. enable is true for
        /// objects that may carry state from earlier use (pooled spawns and the async path) and
        /// makes absent values reset to defaults.
        /// </summary>
        private static void InitGameObject(GameObject gameObject, GameObject parent, string name, Vector3? position, Quaternion? rotation, CreateOptions options, bool enable = false)
        {

            // RenameDuplicate makes even an explicit name unique; names derived below are always
            // made unique. Uniqueness needs a parent and is skipped without one.
            var forceRename = (options & CreateOptions.RenameDuplicate) != 0;

            // Example: a template whose SourceName is "Crate.Preset.xml" yields "Crate.Preset",
            // which ends in ".Preset" and is stripped again to "Crate". With a sibling named
            // "Crate" already present, the object becomes "Crate#2".
            if (name == null && gameObject.Template != null)
            {
                if (!string.IsNullOrEmpty(gameObject.Template.SourceName))
                {
                    name = System.IO.Path.GetFileNameWithoutExtension(gameObject.Template.SourceName);
                    if (name.EndsWith(".Preset"))
                    {
                        name = System.IO.Path.GetFileNameWithoutExtension(name);
                    }
                }
                else if (gameObject.Template.Name != (TName)"$default")
                {
                    // A template with no source name falls back to its own name, unless it is the
                    // one named $default, which leaves name null and leads to "Object" below.
                    name = gameObject.Template.Name.Name;
                }

                forceRename = true;
            }

            if (name == null)
            {
                name = "Object";
                forceRename = true;
            }

            if (forceRename && parent != null)
            {
                name = parent.GetUniqueName(name);
            }

            gameObject.Name = name;

            bool suspendCreate = options.HasFlag(CreateOptions.SuspendCreate);
            // Written on every call, so an InitGameObject without SuspendCreate clears a
            // suspension left from earlier.
            gameObject.SetStatus(StatusFlags.SuspendCreate, suspendCreate);

            // Disabled wins. Otherwise only enable forces the object on, and a template-built
            // object keeps whatever Enabled its template gave it.
            if (options.HasFlag(CreateOptions.Disabled))
            {
                gameObject.Enabled = false;
            }
            else if (enable)
            {
                gameObject.Enabled = true;
            }

            // An object made not to be serialized is left out of the saves.
            if (options.HasFlag(CreateOptions.NotSerialized))
                gameObject.CanSave = false;

            // The EditorOnly setter also writes KeepOnLoad and the inverse of CanSave, so this
            // step changes three flags at once.
            if (options.HasFlag(CreateOptions.EditorOnly))
            {
                gameObject.EditorOnly = true;
            }
            else if (enable)
            {
                gameObject.EditorOnly = false;
            }

            // Unordered is inherited from the intended parent at creation and is only ever set
            // here, never cleared.
            if (options.HasFlag(CreateOptions.Unordered) || parent?.GetFlag(FlagsType.Unordered) == true)
            {
                gameObject.SetFlag(FlagsType.Unordered, true);
            }

            if (position.HasValue)
            {
                // Example: a parent at world (10, 0, 0) with no rotation or scale and position
                // (12, 0, 0) give LocalPosition (2, 0, 0). Without a parent the world value is
                // stored as local directly.
                gameObject.LocalPosition = parent != null ? parent.WorldToObject(position.Value) : position.Value;
            }
            else if (enable)
            {
                gameObject.LocalPosition = Vector3.Zero;
            }

            if (rotation.HasValue)
            {
                // The local rotation is the inverse of the parent's world rotation times the
                // requested world rotation. Example: a parent yawed 90 degrees and a requested
                // world yaw of 90 degrees give the identity.
                gameObject.LocalRotation = parent != null ? parent.WorldRotation.Inverse() * rotation.Value : rotation.Value;
            }
            else if (enable)
            {
                gameObject.LocalRotation = Quaternion.Identity;
            }

            // Parenting comes last. For a freshly built object, which is not yet Created, the
            // Parent setter skips its stop, start and activation steps and only moves the object
            // and raises list events.
            if (parent != null)
            {
                gameObject.Parent = parent;
            }
        }

        /// <summary>
        /// The tasks of CreateObjectAsync: Create run as a task of the world, so that the world
        /// tracks it and a level unload cancels it.
        /// </summary>
        internal static Task<GameObject> GetPooledCreateTask(World world, TObject template, string name, Vector3? position, Quaternion? rotation,
            CreateOptions options, IProgress<float> progress, CancellationToken cancellationToken)
        {
            // No parent or scene node is given, so placement is in world coordinates and no
            // uniqueness renaming takes place.
            return CreateAsync(world, template, default(IntPtr), null, name, position, rotation, options, progress, cancellationToken);
        }

        /// <summary>
        /// The synchronous CreateFromFileAsync: the template comes from the template manager's cache.
        /// </summary>
        public static GameObject CreateFromFile(World world, string path, GameObject parent = null, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
        {
            // The template is fetched by path from TemplateManager.Default. Instancing, naming and
            // parenting then follow the same suspend-then-FinishCreate sequence as the template
            // path of Create, without pooling or progress.
            TObject template = TemplateManager.Default.GetTemplate(path);

            TemplateContext tc = world.CreateTemplateContext();
            tc["CreateOptions"] = options | CreateOptions.SuspendCreate;
            GameObject go = template.ToObject<GameObject>(tc);

            if (go == null)
            {
                go = new GameObject(world);
            }

            InitGameObject(go, parent, name, position, rotation, options | CreateOptions.SuspendCreate);
            if (!options.HasFlag(CreateOptions.SuspendCreate))
            {
                go.FinishCreate();
            }

            return go;
        }

        /// <summary>
        /// Same sequence as CreateFromFile, with the template loaded by TemplateManager.Default
        /// from the stream and sourceName.
        /// </summary>
        public static GameObject CreateFromStream(World world, Stream stream, string sourceName, GameObject parent = null, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
        {
            TObject template = TemplateManager.Default.LoadTemplate(stream, sourceName);

            TemplateContext tc = world.CreateTemplateContext();
            tc["CreateOptions"] = options | CreateOptions.SuspendCreate;
            GameObject go = template.ToObject<GameObject>(tc);

            if (go == null)
            {
                go = new GameObject(world);
            }

            InitGameObject(go, parent, name, position, rotation, options | CreateOptions.SuspendCreate);
            if (!options.HasFlag(CreateOptions.SuspendCreate))
            {
                go.FinishCreate();
            }

            return go;
        }

        /// <summary>
        /// Unlike Create, this does not pool. As in Create, the template is built suspended and its
        /// lifecycle runs once it is whole, unless the options ask to suspend it.
        /// </summary>
        public static async Task<GameObject> CreateFromFileAsync(World world, string path, GameObject parent = null, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Cancellation is checked once, after the template load; instancing and FinishCreate
            // below then run to completion. Unlike CreateAsync, this is not registered with the
            // world as a creation task.
            TObject template = await world.CreateTemplateFromFile(path);

            cancellationToken.ThrowIfCancellationRequested();

            TemplateContext tc = world.CreateTemplateContext();
            tc["CreateOptions"] = options | CreateOptions.SuspendCreate;
            GameObject go = template.ToObject<GameObject>(tc);

            if (go == null)
            {
                go = new GameObject(world);
            }

            InitGameObject(go, parent, name, position, rotation, options | CreateOptions.SuspendCreate);
            if (!options.HasFlag(CreateOptions.SuspendCreate))
            {
                go.FinishCreate();
            }

            return go;
        }

        public static async Task<GameObject> CreateFromStreamAsync(World world, Stream stream, string sourceName, GameObject parent = null, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same as CreateFromFileAsync, with the world building the template from the stream.
            TObject template = await world.CreateTemplateFromIntermediateStream(stream, sourceName);

            cancellationToken.ThrowIfCancellationRequested();

            TemplateContext tc = world.CreateTemplateContext();
            tc["CreateOptions"] = options | CreateOptions.SuspendCreate;
            GameObject go = template.ToObject<GameObject>(tc);

            if (go == null)
            {
                go = new GameObject(world);
            }

            InitGameObject(go, parent, name, position, rotation, options | CreateOptions.SuspendCreate);
            if (!options.HasFlag(CreateOptions.SuspendCreate))
            {
                go.FinishCreate();
            }

            return go;
        }

        /// <summary>
        /// this becomes the parent, so position and rotation are world-space values converted into
        /// this object's space.
        /// </summary>
        public GameObject AddGameObject(TObject template = null, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None, IProgress<float> progress = null)
        {
            return Create(World, template, default(IntPtr), this, name, position, rotation, options, progress);
        }

        public async Task<GameObject> AddGameObjectAsync(TObject template = null, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None, IProgress<float> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await CreateAsync(World, template, default(IntPtr), this, name, position, rotation, options, progress, cancellationToken);
        }

        [Scriptable]
        public GameObject AddGameObjectFromFile(string path, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
        {
            return CreateFromFile(World, path, this, name, position, rotation, options);
        }

        public async Task<GameObject> AddGameObjectFromFileAsync(string path, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await CreateFromFileAsync(World, path, this, name, position, rotation, options, cancellationToken);
        }

        public GameObject AddGameObjectFromStream(Stream stream, string sourceName, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
        {
            return CreateFromStream(World, stream, sourceName, this, name, position, rotation, options);
        }

        public async Task<GameObject> AddGameObjectFromStreamAsync(Stream stream, string sourceName, string name = null,
            Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await CreateFromStreamAsync(World, stream, sourceName, this, name, position, rotation, options, cancellationToken);
        }

        /// <summary>
        /// Template-less path of Create that wraps an existing native scene node instead of
        /// creating one.
        /// </summary>
        internal GameObject AddGameObjectFromSceneNode(IntPtr sceneNode, string name = null, CreateOptions options = CreateOptions.None)
        {
            return Create(World, null, sceneNode, this, name, null, null, options);
        }

        /// <summary>
        /// Pooled objects are handed back to their pool instead of being disposed; everything else
        /// goes through Dispose, whose Disposing event runs GameObject_Disposing. On an already
        /// disposed object this returns at once.
        /// </summary>
        public void Destroy()
        {
            if (IsDisposed())
            {
                return;
            }

            if (GetFlag(FlagsType.Pooled))
            {
                GameObjectPool.Unspawn(this);
            }
            else
            {
                ((IDisposable)this).Dispose();
            }
        }

        /// <summary>
        /// Runs inside Dispose2 while the native handle is still valid; clearing the template at
        /// the end unsubscribes this object from its template's change events.
        /// </summary>
        private void GameObject_Disposing()
        {
            // Detaching first lets the Parent setter stop and deactivate the subtree and raise the
            // parent's removal events while the hierarchy is intact; disabling then pushes the
            // disabled state to native code.
            Parent = null;
            Enabled = false;

            // Must be called before destroying children because
            // destroying children will actually raise AnyObjectRemoved for all
            // children in the world; children will still be in Rooted state at this point.
            OnDestroy();

            // destroy children
            children.Reverse().ToArray().ForEach(x =>
            {
                // Children go last-first from an array snapshot, because each child's own teardown
                // detaches it from this list.
                x.Destroy();
            });

            // detach components
            foreach (var c in components.Reverse().ToArray())
            {
                // Components are removed last-first from a snapshot, because RemoveComponent takes
                // each one out of the list.
                RemoveComponent(c);
            }

            ((ITemplatable)this).Template = null;
        }

        /// <summary>
        /// True once CloseHandle has destroyed the native object and zeroed the pointer; Destroy
        /// uses it to ignore repeated calls.
        /// </summary>
        public bool IsDisposed()
        {
            return self == IntPtr.Zero;
        }

        private GameObject(World world) : this(world, IntPtr.Zero)
        {
        }

        /// <summary>
        /// Order: world and the Enabled status first, CanSave as the only flag, then the observable
        /// lists with this as observer, then the native object and its scene node, and last the
        /// shared default template. The object starts neither Created nor Active.
        /// </summary>
        private GameObject(World world, IntPtr sceneNode)
        {
            if (world == null)
            {
                throw new ArgumentNullException("world");
            }
            this.world = world;
            SetStatus(StatusFlags.Enabled, true);

            flags = FlagsType.CanSave;

            children = new ObservableGameObjectList(this);
            components = new ObservableComponentList(this);

            InitNative(sceneNode);

            // InitTemplate uses `this` to build the default template from the first instance created.
            InitTemplate();
        }

        /// <summary>
        /// Subscribing GameObject_Disposing here ties managed teardown to Dispose for every
        /// constructed object.
        /// </summary>
        private void InitNative(IntPtr sceneNode)
        {
            ConstructNative();
            BindToSceneNode(sceneNode);

            Disposing += GameObject_Disposing;
        }

        /// <summary>
        /// Position in the parent's children array, kept by ObservableGameObjectList and used for
        /// its constant-time IndexOf; -1 while the object is in no list.
        /// </summary>
        private int childIndex = -1;

        /// <summary>
        /// Position in the parent's children list as kept by this class's observer callbacks. The
        /// traversal helpers and scene-order comparers read it, so it must match the list whenever
        /// they run.
        /// </summary>
        private int cachedIndex = -1;

        /// <summary>
        /// Capacity of each comparer's ancestor buffers; comparing objects more than 128 levels
        /// deep overruns them and throws IndexOutOfRangeException.
        /// </summary>
        private const int MaxDepth = 128;

        /// <summary>
        /// Orders components by the scene order of their objects and, within one object, by their
        /// position in its component list.
        /// </summary>
        public class ComponentSceneOrderComparer : IComparer<Component>
        {
            private GameObjectSceneOrderComparer gameObjectComparer;

            public ComponentSceneOrderComparer()
            {
                gameObjectComparer = new GameObjectSceneOrderComparer();
            }

            public int Compare(Component x, Component y)
            {
                if (x == y) // if references are identical, return 0
                {
                    return 0;
                }

                int c = gameObjectComparer.Compare(x.GameObject, y.GameObject);
                if (c == 0)
                {
                    // Component.cachedIndex is kept by this class's IComponentCollectionObserver
                    // callbacks.
                    c = x.cachedIndex - y.cachedIndex;
                }

                return c;
            }
        }

        /// <summary>
        /// Orders objects in pre-order: parents before children, siblings by position. The index
        /// buffers are fields, so one instance must not run two comparisons at the same time.
        /// </summary>
        public class GameObjectSceneOrderComparer : IComparer<GameObject>
        {
            public GameObjectSceneOrderComparer()
            {
                indices1 = new int[MaxDepth];
                indices2 = new int[MaxDepth];
            }

            private int indicesCount1;
            private int[] indices1;
            private int indicesCount2;
            private int[] indices2;

            public int Compare(GameObject x, GameObject y)
            {
                if (x == y) // if references are identical, return 0
                {
                    return 0;
                }

                // Each loop records cachedIndex from the object up to its root, so the root's
                // entry ends up last.
                indicesCount1 = 0;
                for (GameObject o = x; o != null; o = o.parent)
                {
                    indices1[indicesCount1] = o.cachedIndex;
                    indicesCount1++;
                }

                indicesCount2 = 0;
                for (GameObject o = y; o != null; o = o.parent)
                {
                    indices2[indicesCount2] = o.cachedIndex;
                    indicesCount2++;
                }

                // Walks both chains from the root end. Example: x is child 0 of child 2 of root r,
                // and y is child 2 of r. The buffers are [0, 2, r] and [2, r]; the r and 2 entries
                // match, y's chain runs out (i2 = -1), and the result is 1, putting the descendant
                // after its ancestor.
                int i1 = indicesCount1 - 1;
                int i2 = indicesCount2 - 1;
                for (; i1 >= 0 && i2 >= 0; i1--, i2--)
                {
                    int c = indices1[i1] - indices2[i2];
                    if (c != 0)
                    {
                        return c;
                    }
                }

                // The chain that runs out first belongs to an ancestor of the other, which sorts
                // first.
                if (i1 == -1)
                {
                    return -1;
                }

                if (i2 == -1)
                {
                    return 1;
                }

                throw new AssertException("This case should be covered by trivial.");
            }
        }

        #region Path

        /// <summary>
        /// Built by recursion up the parent chain. A scene root contributes an empty string, so a
        /// child "Level" of the root with a child "Crate" yields "/Level/Crate". A parentless
        /// object that is not a scene root gets "unrooted:/" plus its name, and its descendants
        /// inherit that prefix.
        /// </summary>
        public string Path
        {
            get
            {
                if (parent != null)
                {
                    return parent.Path + "/" + Name;
                }

                if (!IsSceneRoot)
                {
                    return "unrooted:/" + Name;
                }

                return "";
            }
        }

        /// <summary>
        /// The debug text is the path, so parentless objects show as "unrooted:/name".
        /// </summary>
        public override string ToString()
        {
            return Path;
        }

        /// <summary>
        /// First match of FindObjects; a null path gives null.
        /// </summary>
        public GameObject FindObject(string path)
        {
            if (path == null)
            {
                return null;
            }
            else
            {
                return FindObjects(path).FirstOrDefault();
            }
        }

        /// <summary>
        /// A path that PathQuery cannot resolve from an object to objects gives an empty sequence
        /// rather than an error.
        /// </summary>
        public IEnumerable<GameObject> FindObjects(string path)
        {
            if (path == null)
            {
                return Enumerable.Empty<GameObject>();
            }

            PathQuery query = new PathQuery(path);

            if (!query.IsSupported(PathObjectType.Object, PathObjectType.Object))
            {
                return Enumerable.Empty<GameObject>();
            }

            return query.FindObjects(this);
        }

        /// <summary>
        /// Unlike FindObject, the component lookups also turn an empty path into no result before
        /// parsing.
        /// </summary>
        public T FindComponent<T>(string path) where T : Component
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            return FindComponents(path).OfType<T>().FirstOrDefault();
        }

        public Component FindComponent(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            return FindComponents(path).FirstOrDefault();
        }

        /// <summary>
        /// Filters with OfType, so components of other types along the path are skipped rather than
        /// failing a cast.
        /// </summary>
        public IEnumerable<T> FindComponents<T>(string path) where T : Component
        {
            if (string.IsNullOrEmpty(path))
            {
                return Enumerable.Empty<T>();
            }

            PathQuery query = new PathQuery(path);

            if (!query.IsSupported(PathObjectType.Object, PathObjectType.Component))
            {
                return Enumerable.Empty<T>();
            }

            return query.FindComponents(this).OfType<T>();
        }

        public IEnumerable<Component> FindComponents(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return Enumerable.Empty<Component>();
            }

            PathQuery query = new PathQuery(path);

            if (!query.IsSupported(PathObjectType.Object, PathObjectType.Component))
            {
                return Enumerable.Empty<Component>();
            }

            return query.FindComponents(this);
        }

        #endregion

        /// <summary>
        /// Searches the given object, not this one, for a component whose class or any base class
        /// has exactly that full type name; interfaces are not considered. Passing a base class's
        /// full name therefore matches every component derived from it.
        /// </summary>
        public Component FindComponentByType(GameObject gameObject, string type)
        {
            return gameObject.Components.FirstOrDefault(c =>
            {
                for (var t = c.GetType(); t != null; t = t.BaseType)
                {
                    if (t.FullName == type)
                    {
                        return true;
                    }
                }

                return false;
            });
        }

        #region Components

        /// <summary>
        /// Returns the live list itself, not a copy.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<Component> Components
        {
            get
            {
                return components;
            }
        }

        [Browsable(false)]
        public int ComponentsCount
        {
            get
            {
                return components.Count;
            }
        }

        /// <summary>
        /// Resolves the type by name through TypeUtil; an unknown name returns null instead of
        /// throwing.
        /// </summary>
        public Component AddComponent(string typeName, params object[] args)
        {
            Type type = TypeUtil.GetType(typeName);

            if (type != null)
            {
                return AddComponent(type, args);
            }

            return null;
        }

        /// <summary>
        /// Headless when the world is headless or the application was started headless.
        /// </summary>
        public Component AddComponent(Type type, params object[] args)
        {
            bool headless = (World != null && World.Headless) || GameApplication.Instance.Args.Headless;

            return AddComponent(type, headless, args);
        }

        /// <summary>
        /// Creates the instance, copies Unordered, attaches and enables it, then replays only the
        /// lifecycle stages this object has reached: Created gives InvokeCreate, Started gives
        /// InvokeStart, PostStarted gives InvokePostStart. If any step throws, the finally block
        /// removes the half-added component and the exception propagates. A null instance from
        /// ComponentAssemblies is returned as null.
        /// </summary>
        internal Component AddComponent(Type type, bool headless, object[] args)
        {
            Component component = ComponentAssemblies.CreateInstance(this, type, headless, args ?? new object[0]);

            if (component != null)
            {
                bool componentAdded = false;

                try
                {
                    component.SetFlag(Component.FlagsType.Unordered, GetFlag(FlagsType.Unordered));
                    ((IEngineFriendComponent)component).Attach();
                    component.Enabled = true;

                    if (GetStatus(StatusFlags.Created))
                    {
                        component.InvokeCreate();
                    }

                    if (GetStatus(StatusFlags.Started))
                    {
                        component.InvokeStart();
                    }

                    if (GetStatus(StatusFlags.PostStarted))
                    {
                        component.InvokePostStart();
                    }

                    componentAdded = true;
                }
                finally
                {
                    if (!componentAdded)
                    {
                        RemoveComponent(component);
                    }
                }
            }

            return component;
        }

        /// <summary>
        /// The template is instanced with this object pushed as the current instance, so what it
        /// produces is built against this object; a result that is not a Component makes the cast
        /// throw.
        /// </summary>
        public Component AddComponent(TObject template, TemplateContext context = null)
        {
            if (context == null)
            {
                context = world.CreateTemplateContext();
            }

            bool headless = (World != null && World.Headless) || GameApplication.Instance.Args.Headless;

            context.PushInstance(this);
            return (Component)template.ToObject(null, context);
        }

        /// <summary>
        /// Returns null when the created component is not a T.
        /// </summary>
        public T AddComponent<T>(params object[] args) where T : Component
        {
            return AddComponent(typeof(T), args) as T;
        }

        /// <summary>
        /// Stop, disable and destroy run in that order; disposal and detaching happen in the
        /// finally block, so a component that throws during teardown is still disposed and
        /// detached.
        /// </summary>
        public void RemoveComponent(Component component)
        {
            try
            {
                component.InvokeStop();
                component.Enabled = false;
                component.InvokeDestroy();
            }
            finally
            {
                if (component is IDisposable)
                {
                    (component as IDisposable).Dispose();
                }

                ((IEngineFriendComponent)component).Detach();
            }
        }

        /// <summary>
        /// Removes the first component assignable to T.
        /// </summary>
        public void RemoveComponent<T>() where T : Component
        {
            RemoveComponent(this.GetComponent<T>());
        }

        public void RemoveComponents<T>() where T : Component
        {
            // The array snapshot is needed because each removal changes the component list.
            foreach (var c in this.GetComponents<T>().ToArray())
            {
                RemoveComponent(c);
            }
        }

        /// <summary>
        /// Removal from the list fires the observer callbacks (cachedIndex renumbering, world and
        /// subtree events) before the component is stopped.
        /// </summary>
        void IEngineFriendObject.DetachComponent(Component component)
        {
            components.Remove(component);
            component.InvokeStop();
        }

        /// <summary>
        /// Adding fires the observer callbacks; start and post-start are replayed only if this
        /// object already reached those stages, and create is not replayed here.
        /// </summary>
        void IEngineFriendObject.AttachComponent(Component component)
        {
            components.Add(component);

            if (GetStatus(StatusFlags.Started))
            {
                component.InvokeStart();
            }

            if (GetStatus(StatusFlags.PostStarted))
            {
                component.InvokePostStart();
            }
        }

        public void RemoveAllComponents()
        {
            this.RemoveComponents<Component>();
        }

        /// <summary>
        /// Counts earlier components of exactly the same runtime type. Example: with [Mesh, Light,
        /// Mesh, Mesh] and the last Mesh as component, the result is 2, and GetComponentInstanceAt
        /// with the Mesh type and 2 returns it again. A component that is not in the list yields
        /// the total count of its type.
        /// </summary>
        public int GetComponentInstanceIndex(Component component)
        {
            int index = 0;
            Type type = component.GetType();
            int count = components.Count;
            for (int i = 0; i < count; i++)
            {
                Component c = components[i];
                if (c == component)
                {
                    break;
                }

                if (c.GetType() == type)
                {
                    index++;
                }
            }

            return index;
        }

        public Component GetComponentInstanceAt(Type componentType, int index)
        {
            int i = 0;
            int count = components.Count;
            for (int ci = 0; ci < count; ci++)
            {
                Component c = components[ci];
                if (c.GetType() == componentType)
                {
                    if (i == index)
                    {
                        return c;
                    }

                    i++;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first component whose type is assignable to type, so base classes and
        /// interfaces match, unlike the exact-type instance lookups above.
        /// </summary>
        public object GetComponent(Type type)
        {
            var count = components.Count;

            for (int i = 0; i < count; i++)
            {
                if (type.IsAssignableFrom(components[i].GetType()))
                {
                    return components[i];
                }
            }

            return null;
        }

        /// <summary>
        /// First match in list order; null when there is none.
        /// </summary>
        public T GetComponent<T>() where T : Component
        {
            var count = components.Count;

            for (int i = 0; i < count; i++)
            {
                if (components[i] is T c)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Lazy: the count is read when enumeration begins, so components appended during
        /// enumeration are not visited.
        /// </summary>
        public IEnumerable<T> GetComponents<T>() where T : Component
        {
            var count = components.Count;

            for (int i = 0; i < count; i++)
            {
                if (components[i] is T c)
                {
                    yield return c;
                }
            }
        }

        /// <summary>
        /// Pre-order over this object and all descendants (AllChildren yields this object first),
        /// giving each object's components in list order.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<Component> AllComponents
        {
            get
            {
                foreach (var go in AllChildren)
                {
                    for (int i = 0; i < go.components.Count; i++)
                    {
                        yield return go.components[i];
                    }
                }
            }
        }

        /// <summary>
        /// Prunes at disabled objects: EnumerateRecursively skips a disabled object together with
        /// its whole subtree, and among the objects kept only enabled components are returned. It
        /// tests the Enabled property, not the Active status.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<Component> AllActiveComponents
        {
            get
            {
                foreach (var go in EnumerateRecursively(o => o.Enabled))
                {
                    for (int i = 0; i < go.components.Count; i++)
                    {
                        Component c = go.components[i];
                        if (c.Enabled)
                        {
                            yield return c;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Eager, recursive form of AllActiveComponents that fills a caller-owned collection and
        /// can filter; the order is the same pre-order.
        /// </summary>
        public void CollectAllActiveComponents(ICollection<Component> collection, Func<Component, bool> predicate = null)
        {
            if (Enabled)
            {
                var componentCount = components.Count;

                for (int ci = 0; ci < componentCount; ci++)
                {
                    Component c = components[ci];

                    if (c.Enabled)
                    {
                        if (predicate == null || predicate(c))
                        {
                            collection.Add(c);
                        }
                    }
                }

                var childrenCount = children.Count;

                for (int ci = 0; ci < childrenCount; ci++)
                {
                    children[ci].CollectAllActiveComponents(collection, predicate);
                }
            }
        }

        public int GetComponentIndex(Component component)
        {
            return components.IndexOf(component);
        }

        /// <summary>
        /// Out-of-range indices and the current index are ignored. The move is a removal followed
        /// by an insert, so observers see the component leave and return, and the index applies to
        /// the shortened list: [A, B, C] with A moved to 2 becomes [B, C, A].
        /// </summary>
        public void SetComponentIndex(Component component, int index)
        {
            int oldIndex = components.IndexOf(component);
            if (index != oldIndex && index >= 0 && index < components.Count)
            {
                components.Remove(component);
                components.Insert(index, component);
            }
        }

        #endregion

        #region Children

        /// <summary>
        /// Returns the live children list itself.
        /// </summary>
        [Scriptable]
        [Browsable(false)]
        public IEnumerable<GameObject> Children
        {
            get
            {
                return children;
            }
        }

        [Browsable(false)]
        public int ChildrenCount
        {
            get
            {
                return children.Count;
            }
        }

        /// <summary>
        /// The recursive search walks this object and its descendants in pre-order and may return
        /// this object itself; the direct search checks immediate children only. Both compare
        /// ordinally.
        /// </summary>
        public GameObject GetChildByUid(string uid, bool recursive = false)
        {
            if (recursive)
            {
                for (GameObject child = this; child != null; child = GetNext(child, this))
                {
                    if (string.Compare(child.NodeId, uid, StringComparison.Ordinal) == 0)
                    {
                        return child;
                    }
                }

                return null;
            }

            var count = children.Count;
            for (int ci = 0; ci < count; ci++)
            {
                GameObject c = children[ci];
                if (c.NodeId == uid)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Pre-order sequence that starts with this object itself, followed by all descendants.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<GameObject> AllChildren
        {
            get
            {
                return GetAllChildren();
            }
        }

        /// <summary>
        /// Same shape as GetChildByUid but on names; the recursive search can match this object.
        /// </summary>
        public GameObject GetChildByName(string name, bool recursive = false)
        {
            if (recursive)
            {
                for (GameObject child = this; child != null; child = GetNext(child, this))
                {
                    if (string.Compare(child.Name, name, StringComparison.Ordinal) == 0)
                    {
                        return child;
                    }
                }

                return null;
            }

            var count = children.Count;
            for (int ci = 0; ci < count; ci++)
            {
                GameObject c = children[ci];
                if (c.Name == name)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// With recursive true the sequence also includes this object when its name matches.
        /// </summary>
        public IEnumerable<GameObject> GetChildrenByName(string name, bool recursive = false)
        {
            return (recursive ? AllChildren : Children).Where(x => x.Name == name);
        }

        /// <summary>
        /// reversed gives the exact reverse of the pre-order: the last, deepest descendant first
        /// and this object last, so children come before their parents. The walk is lazy, so
        /// changing the tree during enumeration changes what is visited.
        /// </summary>
        public IEnumerable<GameObject> GetAllChildren(bool reversed = false)
        {
            if (!reversed)
            {
                for (GameObject child = this; child != null; child = GetNext(child, this))
                {
                    yield return child;
                }
            }
            else
            {
                for (GameObject child = GetLast(this); child != null; child = GetPrevious(child, this))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// The predicate gates this object and prunes: a descendant that fails it is skipped
        /// together with its subtree. If this object fails, nothing is yielded.
        /// </summary>
        public IEnumerable<GameObject> EnumerateRecursively(Func<GameObject, bool> predicate)
        {
            if (predicate(this))
            {
                for (GameObject child = this; child != null; child = GetNext(child, this, predicate))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Pre-order successor limited to root's subtree; it relies on each cachedIndex matching
        /// the node's position. Example: root R with children [A, B] and A with child A1 gives R,
        /// A, A1, B. From A1, which has no children and is A's last child, it climbs to A, whose
        /// sibling B follows; from B it climbs to R and returns null.
        /// </summary>
        private static GameObject GetNext(GameObject current, GameObject root)
        {
            if (current.children.Count > 0)
            {
                return current.children[0];
            }

            while (current != root && current.cachedIndex >= current.parent.children.Count - 1)
            {
                current = current.parent;
            }

            if (current != root)
            {
                return current.parent.children[current.cachedIndex + 1];
            }

            return null;
        }

        /// <summary>
        /// Descends to the first child only if that child passes the predicate. A failing child is
        /// treated as visited without entering its subtree, and the loop moves to following
        /// siblings, climbing as needed, until one passes or root is reached.
        /// </summary>
        private static GameObject GetNext(GameObject current, GameObject root, Func<GameObject, bool> predicate)
        {
            if (current.children.Count > 0)
            {
                current = current.children[0];
                if (predicate(current))
                {
                    return current;
                }
            }

            if (current == root)
            {
                return null;
            }

            do
            {
                while (current.cachedIndex >= current.parent.children.Count - 1)
                {
                    current = current.parent;

                    if (current == root)
                    {
                        return null;
                    }
                }

                current = current.parent.children[current.cachedIndex + 1];
            }
            while (!predicate(current));

            return current;
        }

        /// <summary>
        /// Deepest last descendant, where the reversed walk starts.
        /// </summary>
        private static GameObject GetLast(GameObject current)
        {
            while (current.children.Count > 0)
            {
                current = current.children[current.children.Count - 1];
            }

            return current;
        }

        /// <summary>
        /// Pre-order predecessor within root's subtree. A first child's predecessor is its parent;
        /// otherwise it is the deepest last descendant of the previous sibling. Root itself has
        /// none.
        /// </summary>
        private static GameObject GetPrevious(GameObject current, GameObject root)
        {
            if (current == root)
            {
                return null;
            }

            if (current.cachedIndex == 0)
            {
                return current.parent;
            }

            current = current.parent.children[current.cachedIndex - 1];

            while (current.children.Count > 0)
            {
                current = current.children[current.children.Count - 1];
            }

            return current;
        }

        public void DebugLog(int indent = 0)
        {
            foreach (var go in Children)
            {
                go.DebugLog(indent + 1);
            }
        }

        #endregion

        #region Names

        /// <summary>
        /// Assigning here only stores the name and raises Changed when it differs; uniqueness among
        /// siblings is applied by SetName.
        /// </summary>
        [TemplateIgnore]
        [AllowNull(false)]
        [AllowEmpty(false)]
        [NodeName]
        [Category("000.Game Object")]
        [Description("Object's name.\nThe engine and some components might use the name to reference objects.")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Resolved against the parent's children and components, excluding this object, so keeping
        /// the current name never counts as a clash. Without a parent the name is taken as given.
        /// </summary>
        public void SetName(string newName, RenameMode mode = RenameMode.Default)
        {
            if (parent != null)
            {
                newName = parent.GetUniqueName(newName, this, mode);
            }

            Name = newName;
        }

        public void MakeNameUnique(RenameMode mode = RenameMode.Default)
        {
            SetName(name, mode);
        }

        /// <summary>
        /// Default means IncrementSmallest. A free name, or NoRename, is returned unchanged.
        /// Otherwise any suffix from the last '#' is dropped and base#2, base#3 and so on are tried
        /// until one is free; Guid mode instead appends a new lower-case braced GUID. Example:
        /// siblings "Crate" and "Crate#2" make "Crate" become "Crate#3", and a taken "Crate#7" also
        /// restarts at the smallest free number, not 8.
        /// </summary>
        public string GetUniqueName(string name, IGameNode forNode = null, RenameMode mode = RenameMode.Default)
        {
            if (mode == RenameMode.Default)
            {
                mode = RenameMode.IncrementSmallest;
            }

            if (mode == RenameMode.NoRename || !IsNameTaken(name, forNode))
            {
                return name;
            }

            string baseName = name;

            int idx = name.LastIndexOf('#');
            if (idx != -1)
            {
                baseName = baseName.Substring(0, idx);
            }

            if (mode == RenameMode.Guid)
            {
                return baseName + "#" + Guid.NewGuid().ToString("B").ToLower();
            }

            StringBuilder s = new StringBuilder(baseName.Length + 10);
            string result = "";

            s.Append(baseName);
            s.Append('#');

            int pos = baseName.Length + 1;
            bool taken = true;
            int number = 2;

            // The number is inserted after "base#" and removed again after each test, so one
            // builder serves every candidate.
            while (taken)
            {
                s.Insert(pos, number);
                result = s.ToString();
                taken = IsNameTaken(result, forNode);
                s.Remove(pos, result.Length - pos);
                number++;
            }

            return result;
        }

        /// <summary>
        /// Children count only if CanSave, so unsaved or untemplated children never block a name,
        /// while components always count. Objects and components share one namespace under a
        /// parent.
        /// </summary>
        public bool IsNameTaken(string name, IGameNode except = null)
        {
            var childCount = children.Count;

            for (int i = 0; i < childCount; i++)
            {
                GameObject child = children[i];
                if (child.CanSave && child.Name == name && child != except)
                {
                    return true;
                }
            }

            var componentsCount = components.Count;

            for (int i = 0; i < componentsCount; i++)
            {
                Component c = components[i];
                if (c.Name == name && c != except)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Children first, then components.
        /// </summary>
        public IEnumerable<IGameNode> Nodes
        {
            get
            {
                return children.Concat<IGameNode>(components);
            }
        }

        /// <summary>
        /// The getter reports false while Untemplated, even if the Enabled status bit is set. The
        /// setter compares against the raw bit, pushes the value to native code and recomputes
        /// Active for the subtree.
        /// </summary>
        [Category("000.Game Object")]
        [Description("Set if the object, its children and components are enabled.\nDisabled objects will not be visible and won't get updated.")]
        public bool Enabled
        {
            get
            {
                return GetStatus(StatusFlags.Enabled) && !GetStatus(StatusFlags.Untemplated);
            }
            set
            {
                if (GetStatus(StatusFlags.Enabled) != value)
                {
                    SetStatus(StatusFlags.Enabled, value);
                    SetEnabled_private(value);
                    UpdateActive();
                }
            }
        }

        /// <summary>
        /// Toggling this changes effective Enabled and CanSave and recomputes Active, but does not
        /// touch the native enabled state.
        /// </summary>
        [Category("000.Game Object")]
        [Description("Used with fast loading where we want to keep all loaded objects but disable those that should not be in the scene. Use the option Dis")]
        public bool Untemplated
        {
            get
            {
                return GetStatus(StatusFlags.Untemplated);
            }
            set
            {
                if (GetStatus(StatusFlags.Untemplated) != value)
                {
                    SetStatus(StatusFlags.Untemplated, value);
                    UpdateActive();
                }
            }
        }

        /// <summary>
        /// Changes only the native enabled state; the managed Enabled status and Active are
        /// untouched, and passing true restores native visibility only if the object is Enabled.
        /// </summary>
        public void SetVisibleDebug(bool visible)
        {
            SetEnabled_private(visible && Enabled);
        }

        GameObject IGameNode.ParentNode
        {
            get
            {
                return Parent;
            }
        }

        #region ILockable

        /// <summary>
        /// The object's own lock; IsLocked and the ILockable view also take ancestors into account.
        /// </summary>
        [AllowLockedEdit]
        [Category("000.Game Object")]
        [Description("Locks the object and prevent it from being edited.")]
        public bool Locked
        {
            get
            {
                return GetStatus(StatusFlags.Locked);
            }
            set
            {
                if (GetStatus(StatusFlags.Locked) != value)
                {
                    SetStatus(StatusFlags.Locked, value);
                    OnLockedChanged();
                }
            }
        }

        /// <summary>
        /// Recurses up the parent chain, so one locked ancestor locks its whole subtree.
        /// </summary>
        public bool IsLocked()
        {
            return Locked || (Parent != null && Parent.IsLocked());
        }

        bool ILockable.Locked
        {
            get
            {
                return IsLocked();
            }
        }

        private EventHandler lockedChanged;

        event EventHandler ILockable.LockedChanged
        {
            add
            {
                lockedChanged += value;
            }
            remove
            {
                lockedChanged -= value;
            }
        }

        /// <summary>
        /// Cascades to every component and descendant object, because their inherited lock changes
        /// with this one even though their own flag does not; each object then raises its own
        /// LockedChanged and Changed.
        /// </summary>
        protected virtual void OnLockedChanged()
        {
            foreach (Component c in components)
            {
                c.OnLockedChanged();
            }

            foreach (GameObject go in children)
            {
                go.OnLockedChanged();
            }

            if (lockedChanged != null)
            {
                lockedChanged(this, EventArgs.Empty);
            }

            OnChanged();
        }

        #endregion

        public bool IsEditorOnly()
        {
            return EditorOnly || (Parent != null && Parent.IsEditorOnly());
        }

        /// <summary>
        /// Returns null across worlds or when the two objects share no ancestor, and "." for the
        /// same object. Example: this at /A/B/C and relativeTo at /A/D share A, so the result is
        /// one "../" for D, then "B/C/" for the names below A, giving "../B/C" after the trailing
        /// slash is removed. For a grandchild relativeTo of this object the result is "../..".
        /// </summary>
        public string GetRelativePath(GameObject relativeTo)
        {
            if (relativeTo == null || relativeTo.World != World)
            {
                return null;
            }

            if (relativeTo == this)
            {
                return '.'.ToString();
            }

            string path = "";

            // Intersect keeps the order of this object's chain, so First() below is the nearest
            // common ancestor. The query is lazy and is evaluated again on each use.
            var commonAncestors = ParentsAndSelf.Intersect(relativeTo.ParentsAndSelf);
            if (!commonAncestors.Any())
            {
                return null;
            }

            for (int i = 0, c = relativeTo.ParentsAndSelf.Count() - commonAncestors.Count(); i < c; i++)
            {
                path += "../";
            }

            GameObject g = this;
            string t = "";
            while (g != commonAncestors.First())
            {
                t = g.Name + "/" + t;
                g = g.Parent;
            }

            path += t;
            path = path.Remove(path.Length - 1);

            return path;
        }

        #region Parent

        /// <summary>
        /// Setter order: validate; then, if Created, stop and deactivate against the new
        /// destination; detach from the old parent's list; store the parent and relink natively;
        /// inherit Rooted and join the new parent's list; then, if Created, activate and start.
        /// Stopping and deactivating before detaching lets components see the old hierarchy, and
        /// starting after attaching lets them see the new one.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore]
        public GameObject Parent
        {
            get
            {
                return parent;
            }
            set
            {
                if (value == parent)
                {
                    return;
                }

                if (value != null && value.World != world)
                {
                    throw new InvalidOperationException("Can't reparent to a different world.");
                }

                if (value == this)
                {
                    throw new InvalidOperationException("Can't reparent to self.");
                }

                // Refuses a move under one of this object's own descendants, which would form a
                // cycle.
                if (value != null && value.Parents.Contains(this))
                {
                    throw new InvalidOperationException("Can't reparent to a descendent object.");
                }

                // Scene roots stay active without a parent. Example: moving a started object from
                // a started parent to one not yet started runs OnStop below and leaves it stopped;
                // the new parent's OnStart later reaches it through its children.
                bool newEnabled = GetStatus(StatusFlags.Enabled) && (IsSceneRoot || (value != null && value.GetStatus(StatusFlags.Active)));
                bool newStarted = value != null && value.GetStatus(StatusFlags.Started);

                if (GetStatus(StatusFlags.Created))
                {
                    if (GetStatus(StatusFlags.Started) && !newStarted)
                    {
                        OnStop();
                    }

                    if (GetStatus(StatusFlags.Active) && !newEnabled)
                    {
                        SetActive(false);
                    }
                }

                // Rooted is cleared before the list removal, so the removal callbacks on the old
                // parent run with this object already unrooted.
                if (value == null)
                {
                    SetStatus(StatusFlags.Rooted, false);
                }

                if (parent != null)
                {
                    parent.children.Remove(this);
                }

                parent = value;

                OnChanged();
                OnParentChanged_private(parent != null ? parent.self : IntPtr.Zero);

                if (parent != null)
                {
                    // Rooted is inherited before joining the list; the parent's add callback then
                    // marks the whole subtree rooted if the parent is rooted.
                    SetStatus(StatusFlags.Rooted, parent.GetStatus(StatusFlags.Rooted));

                    parent.children.Add(this);
                }

                if (GetStatus(StatusFlags.Created))
                {
                    if (!GetStatus(StatusFlags.Active) && newEnabled)
                    {
                        SetActive(true);
                    }

                    if (!GetStatus(StatusFlags.Started) && newStarted)
                    {
                        OnStart();
                        OnPostStart();
                    }
                }
            }
        }

        /// <summary>
        /// Reads childIndex, which the list maintains. The setter does nothing without a parent,
        /// clamps values past the end to the last index and ignores negatives; with five siblings,
        /// 9 becomes 4. The move is a removal plus an insert, each raising list events.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore]
        public int ChildIndex
        {
            get
            {
                return childIndex;
            }
            set
            {
                if (parent == null)
                {
                    return;
                }

                value = value < parent.children.Count ? value : parent.children.Count - 1;
                if (value != ChildIndex && value >= 0)
                {
                    parent.children.Remove(this);
                    parent.children.Insert(value, this);
                }
            }
        }

        /// <summary>
        /// Ancestors from the parent upward, excluding this object; evaluated lazily.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<GameObject> Parents
        {
            get
            {
                GameObject parent = Parent;
                while (parent != null)
                {
                    yield return parent;
                    parent = parent.Parent;
                }
            }
        }

        public IEnumerable<GameObject> ParentsAndSelf
        {
            get
            {
                GameObject goParent = this;
                while (goParent != null)
                {
                    yield return goParent;
                    goParent = goParent.Parent;
                }
            }
        }

        #endregion

        #region World

        [Browsable(false)]
        [TemplateIgnore]
        public World World
        {
            get
            {
                return world;
            }
        }

        /// <summary>
        /// Maps a component to its object and returns null for anything else.
        /// </summary>
        public static GameObject Of(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            if (obj is GameObject)
            {
                return (GameObject)obj;
            }

            if (obj is Component)
            {
                return ((Component)obj).GameObject;
            }

            return null;
        }

        #endregion

        #region Transform

        /// <summary>
        /// Object space rotates the offset by the world rotation first; the result is always added
        /// in world space. Example: with the object yawed 90 degrees, Translate(Vector3.Front,
        /// Space.Object) moves it along its own facing.
        /// </summary>
        public void Translate(Vector3 translation, Space space = Space.World)
        {
            if (space == Space.Object)
            {
                translation = WorldRotation * translation;
            }

            WorldPosition += translation;
        }

        /// <summary>
        /// Object space conjugates the rotation as W * q * W^-1; multiplying that onto W gives W *
        /// q, so the rotation applies about the object's own axes. World space pre-multiplies
        /// directly.
        /// </summary>
        public void Rotate(Quaternion rotation, Space space = Space.World)
        {
            if (space == Space.Object)
            {
                rotation = WorldRotation * rotation * WorldRotation.Inverse();
            }

            WorldRotation = rotation * WorldRotation;
        }

        public void LookAt(GameObject gameObject)
        {
            LookAt(gameObject.WorldPosition, Vector3.Up);
        }

        public void LookAt(Vector3 position)
        {
            LookAt(position, Vector3.Up);
        }

        /// <summary>
        /// Points the object from its world position towards the target with the given up vector;
        /// the other overloads pass Vector3.Up.
        /// </summary>
        public void LookAt(Vector3 position, Vector3 up)
        {
            WorldRotation = Quaternion.LookRotation((position - WorldPosition).GetNormalized(), up);
        }

        public void BeginTransformUpdate()
        {

        }

        public void EndTransformUpdate()
        {

        }

        [Category("010.Transforms")]
        [Description("Object local translation, relative to it's parent.")]
        public Vector3 LocalPosition
        {
            get
            {
                return LocalPosition_private;
            }
            set
            {
                LocalPosition_private = value;
            }
        }

        [Category("010.Transforms")]
        [Description("Object local rotation quaternion, relative to it's parent.")]
        public Quaternion LocalRotation
        {
            get
            {
                return LocalRotation_private;
            }
            set
            {
                LocalRotation_private = value;
            }
        }

        [Browsable(false)]
        [TemplateIgnore]
        public string NodeId
        {
            get
            {
                return NodeId_private;
            }
            set
            {
                NodeId_private = value;
            }
        }

        /// <summary>
        /// The getter reads scale, rotation and position in three native calls; the setter writes
        /// position, scale, then rotation, each as a separate native update.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore]
        public Transform LocalTransform
        {
            get
            {
                return new Transform()
                {
                    Scale = LocalScale_private,
                    Rotation = LocalRotation_private,
                    Translation = LocalPosition_private,
                };
            }
            set
            {
                LocalPosition_private = value.Translation;
                LocalScale_private = value.Scale;
                LocalRotation_private = value.Rotation;
            }
        }

        /// <summary>
        /// Same as LocalTransform, for world-space values.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore]
        public Transform WorldTransform
        {
            get
            {
                return new Transform()
                {
                    Scale = WorldScale_private,
                    Rotation = WorldRotation_private,
                    Translation = WorldPosition_private,
                };
            }
            set
            {
                WorldPosition_private = value.Translation;
                WorldScale_private = value.Scale;
                WorldRotation_private = value.Rotation;
            }
        }

        public Matrix4 GetWorldTransformMatrix()
        {
            return WorldTransformMatrix_private;
        }

        [ScaleVector()]
        [Category("010.Transforms")]
        [Description("Object local scale, relative to it's parent.")]
        public Vector3 LocalScale
        {
            get
            {
                return LocalScale_private;
            }
            set
            {
                LocalScale_private = value;
            }
        }

        /// <summary>
        /// Read-only world scale.
        /// </summary>
        public Vector3 AppliedScale
        {
            get
            {
                return WorldScale_private;
            }
        }

        [TemplateIgnore]
        [TemplatePropertyDependency("LocalPosition")]
        [Category("010.Transforms")]
        [Description("Object translation, relative to the world.")]
        public Vector3 WorldPosition
        {
            get
            {
                return WorldPosition_private;
            }
            set
            {
                WorldPosition_private = value;
            }
        }

        [TemplateIgnore]
        [TemplatePropertyDependency("LocalRotation")]
        [Category("010.Transforms")]
        [Description("Object rotation quaternion, relative to the world.")]
        public Quaternion WorldRotation
        {
            get
            {
                return WorldRotation_private;
            }
            set
            {
                WorldRotation_private = value;
            }
        }

        /// <summary>
        /// Goes through world space: from this object's space to world, then from world into
        /// targetSpace.
        /// </summary>
        public Vector3 ObjectToObject(GameObject targetSpace, Vector3 vector)
        {
            return targetSpace.WorldToObject(ObjectToWorld(vector));
        }

        /// <summary>
        /// fixed pins the array so native code can transform it in place, and both passes run
        /// inside one pinned block. An empty array pins to a null pointer with count zero.
        /// </summary>
        public unsafe void ObjectToObject(GameObject targetSpace, Vector3[] vectors)
        {
            fixed (Vector3* p = vectors)
            {
                ObjectToWorld_private(new IntPtr(p), vectors.Length);
                targetSpace.WorldToObject_private(new IntPtr(p), vectors.Length);
            }
        }

        public unsafe void ObjectToWorld(Vector3[] vectors)
        {
            fixed (Vector3* p = vectors)
            {
                ObjectToWorld_private(new IntPtr(p), vectors.Length);
            }
        }

        public unsafe void RotateObjectToWorld(Vector3[] vectors)
        {
            fixed (Vector3* p = vectors)
            {
                RotateObjectToWorld_private(new IntPtr(p), vectors.Length);
            }
        }

        public unsafe void WorldToObject(Vector3[] vectors)
        {
            fixed (Vector3* p = vectors)
            {
                WorldToObject_private(new IntPtr(p), vectors.Length);
            }
        }

        /// <summary>
        /// Each endpoint is transformed as a point.
        /// </summary>
        public Line3 WorldToObject(Line3 line)
        {
            return new Line3(WorldToObject(line.Start), WorldToObject(line.End));
        }

        public Line3 ObjectToWorld(Line3 line)
        {
            return new Line3(ObjectToWorld(line.Start), ObjectToWorld(line.End));
        }

        /// <summary>
        /// World-space axis of this object: the world rotation applied to the unit axis.
        /// </summary>
        [Scriptable]
        [Browsable(false)]
        public Vector3 Front
        {
            get
            {
                return WorldRotation * Vector3.Front;
            }
        }

        [Scriptable]
        [Browsable(false)]
        public Vector3 Up
        {
            get
            {
                return WorldRotation * Vector3.Up;
            }
        }

        [Scriptable]
        [Browsable(false)]
        public Vector3 Right
        {
            get
            {
                return WorldRotation * Vector3.Right;
            }
        }

        #endregion

        #region Flags

        /// <summary>
        /// Direct assignment raises Changed but not OnFlagsChanged, so render-layer updates tied to
        /// EditorOnly happen only through SetFlag.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore(false)]
        public FlagsType Flags
        {
            get
            {
                return flags;
            }
            set
            {
                if (flags != value)
                {
                    flags = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Skips when GetFlag already matches. For a mask of several bits GetFlag is true when any
        /// bit is set, so asking for true does nothing if one of them is already on. A change
        /// raises Changed through the Flags setter and again through OnFlagsChanged.
        /// </summary>
        public void SetFlag(FlagsType flag, bool value)
        {
            if (GetFlag(flag) != value)
            {
                var old = Flags;

                if (value)
                {
                    Flags |= flag;
                }
                else
                {
                    Flags &= ~flag;
                }

                if (old != Flags)
                {
                    OnFlagsChanged(old, Flags);
                }
            }
        }

        public bool GetFlag(FlagsType flag)
        {
            return (Flags & flag) != 0;
        }

        /// <summary>
        /// True when any bit of the mask is set.
        /// </summary>
        public bool GetStatus(StatusFlags flag)
        {
            return (statusFlags & flag) != 0;
        }

        /// <summary>
        /// Sets a status flag. No change event is raised
        /// </summary>
        public void SetStatus(StatusFlags flag, bool value)
        {
            if (GetStatus(flag) != value)
            {
                if (value)
                {
                    statusFlags |= flag;
                }
                else
                {
                    statusFlags &= ~flag;
                }
            }
        }

        [Browsable(false)]
        [TemplateIgnore]
        public bool KeepOnLoad
        {
            get
            {
                return GetFlag(FlagsType.KeepOnLoad);
            }
            set
            {
                SetFlag(FlagsType.KeepOnLoad, value);
            }
        }

        /// <summary>
        /// Setting true also sets KeepOnLoad and clears CanSave; setting false clears KeepOnLoad
        /// and sets CanSave.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore]
        public bool EditorOnly
        {
            get
            {
                return GetFlag(FlagsType.EditorOnly);
            }
            set
            {
                SetFlag(FlagsType.EditorOnly, value);
                SetFlag(FlagsType.KeepOnLoad, value);
                SetFlag(FlagsType.CanSave, !value);
            }
        }

        [Browsable(false)]
        [TemplateIgnore]
        public bool Pickable
        {
            get
            {
                return GetFlag(FlagsType.Pickable);
            }
            set
            {
                SetFlag(FlagsType.Pickable, value);
            }
        }

        /// <summary>
        /// Reports false while Untemplated, whatever the stored flag.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore]
        public bool CanSave
        {
            get
            {
                return GetFlag(FlagsType.CanSave) && !GetStatus(StatusFlags.Untemplated);
            }
            set
            {
                SetFlag(FlagsType.CanSave, value);
            }
        }

        /// <summary>
        /// The derived "EditorOnly" render layer is recomputed only when EditorOnly toggles and no
        /// explicit layers were set.
        /// </summary>
        protected virtual void OnFlagsChanged(FlagsType oldFlags, FlagsType newFlags)
        {
            if (oldFlags.HasFlag(FlagsType.EditorOnly) != newFlags.HasFlag(FlagsType.EditorOnly) && renderLayers == null)
            {
                OnRenderLayersChanged();
            }

            OnChanged();
        }

        /// <summary>
        /// Active requires Created, effective Enabled, and either being a scene root or having an
        /// active parent. forceRootUpdate makes SetActive walk even when the value is unchanged.
        /// </summary>
        private void UpdateActive(bool forceRootUpdate = false)
        {
            bool newActive = GetStatus(StatusFlags.Created) && Enabled && (IsSceneRoot || (Parent != null && parent.GetStatus(StatusFlags.Active)));
            SetActive(newActive, forceRootUpdate);
        }

        /// <summary>
        /// Walks the subtree. It always visits this object and visits a descendant only if that
        /// descendant is enabled, created and not already at the new value; one that fails is
        /// skipped with its subtree. Each visited object takes the new Active status, raises
        /// Changed and lets each of its components recompute its own activity.
        /// </summary>
        private void SetActive(bool newActive, bool forceRootUpdate = false)
        {
            if (GetStatus(StatusFlags.Active) != newActive || forceRootUpdate)
            {
                for (GameObject child = this; child != null; child = GetNext(child, this, o => o == this || (o.Enabled && o.GetStatus(StatusFlags.Created) && o.GetStatus(StatusFlags.Active) != newActive)))
                {
                    child.SetStatus(StatusFlags.Active, newActive);
                    child.OnChanged();

                    for (int i = 0; i < child.components.Count; i++)
                    {
                        var c = child.components[i];
                        c.UpdateActive();
                    }
                }
            }
        }

        #endregion

        #region Editor

        /// <summary>
        /// The internal setter also sets Rooted to the same value and recomputes Active, since
        /// scene roots are active without a parent.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore]
        public bool IsSceneRoot
        {
            get
            {
                return GetFlag(FlagsType.IsSceneRoot);
            }
            internal set
            {
                SetFlag(FlagsType.IsSceneRoot, value);
                SetStatus(StatusFlags.Rooted, value);
                UpdateActive();
            }
        }

        #endregion

        #region Collada

        /// <summary>
        /// Climbs parents while this is a Collada node but not a Collada root; returns null for an
        /// object that is not a Collada node.
        /// </summary>
        public GameObject GetColladaRoot()
        {
            if (IsColladaNode())
            {
                if (!IsColladaRoot())
                {
                    return Parent.GetColladaRoot();
                }

                return this;
            }

            return null;
        }

        public bool IsColladaNode()
        {
            return this.IsTemplated() && this.GetDeclaringTemplate().IsColladaNode();
        }

        public bool IsColladaRoot()
        {
            return IsColladaNode() && this.GetDeclaringTemplate().IsRoot;
        }

        public string GetColladaFileName()
        {
            if (!this.IsTemplated())
            {
                return null;
            }

            return this.GetDeclaringTemplate().SourceName;
        }

        /// <summary>
        /// A zero handle becomes null; otherwise the handle is wrapped with FromHandle(ret, false).
        /// </summary>
        public Material GetColladaMaterial(string name)
        {
            var ret = GetColladaMaterial_private(name);
            if (ret == IntPtr.Zero)
            {
                return null;
            }

            return Material.FromHandle(ret, false);
        }

        /// <summary>
        /// material must not be null, since its Handle is read directly; the result is whatever
        /// native code reports.
        /// </summary>
        public bool SetColladaMaterial(string name, Material material)
        {
            return SetColladaMaterial_private(name, material.Handle);
        }

        #endregion

        #region Templates

        /// <summary>
        /// Only the first call stores anything; every later instance shares that template.
        /// </summary>
        private void InitTemplate()
        {
            if (defaultTemplate == null)
            {
                defaultTemplate = TObject.FromObject(this);
            }
        }

        [Browsable(false)]
        [TemplateIgnore]
        public TObject DefaultTemplate
        {
            get
            {
                return defaultTemplate;
            }
        }

        /// <summary>
        /// Read-only here; assignment goes through the ITemplatable setter, so event subscriptions
        /// follow the template.
        /// </summary>
        [Browsable(false)]
        public TObject Template
        {
            get
            {
                return template;
            }
        }

        [Browsable(false)]
        [TemplateIgnore]
        TObject ITemplatable.Template
        {
            get
            {
                return template;
            }
            set
            {
                if (template != value) // no change
                {
                    TObject oldTemplate = template;
                    template = value;
                    OnTemplateChanged(oldTemplate, template);
                }
            }
        }

        /// <summary>
        /// Template event subscriptions exist only when the application supports data-change
        /// notifications. A new template unsubscribes this object from the old one's declaring base
        /// and reference events, then subscribes it to the new base's BaseChanged, and to
        /// ReferenceChanged only for a root template. Removing a handler that was never added
        /// leaves the event unchanged.
        /// </summary>
        private void OnTemplateChanged(TNode oldTemplate, TNode newTemplate)
        {
            if (GameApplication.Instance.SupportsDataChanged)
            {
                if (oldTemplate != null)
                {
                    TNode oldBase = oldTemplate?.DeclaringBase();
                    if (oldBase != null)
                    {
                        oldBase.BaseChanged -= template_BaseChanged;
                    }
                    oldTemplate.ReferenceChanged -= template_ReferenceChanged;
                }

                if (newTemplate != null)
                {
                    TNode newBase = newTemplate?.DeclaringBase();
                    if (newBase != null)
                    {
                        newBase.BaseChanged += template_BaseChanged;
                    }

                    if (newTemplate.IsRoot)
                    {
                        newTemplate.ReferenceChanged += template_ReferenceChanged;
                    }
                }
            }

            OnChanged();
        }

        /// <summary>
        /// While the world is loading, the rebuild is deferred to the next LoadedScene, through a
        /// handler that removes itself before running the rebuild again. Otherwise the subtree is
        /// uncreated, and a template of this object's local overrides is built, moved from the old
        /// base reference to the new one and applied back to this instance; then every object is
        /// finished again.
        /// </summary>
        private void TemplateChanged(TNode oldReference, TNode newReference)
        {
            if (World.PlayMode == PlayMode.Loading)
            {
                EventHandler<World.LoadingEventArgs> ev = null;
                ev = (s, e) =>
                {
                    World.LoadedScene -= ev;
                    TemplateChanged(oldReference, newReference);
                };
                World.LoadedScene += ev;
            }
            else
            {
                // Uncreate marks this object and every descendant as suspended and not created, so
                // template application does not run lifecycle code midway.
                foreach (var child in AllChildren)
                {
                    child.Uncreate();
                }

                TemplateContext tc = new TemplateContext(true);
                tc.ExternalReferenceRoot = World.Root;

                TObject t = this.CreateOverrideTemplate(tc);
                // The override template takes the name of its base.
                t.Name = t.Base.Name;

                if (t.DeclaredBase == oldReference)
                {
                    t.DeclaredBase = newReference;
                }

                TemplateContext contextWithInstance = CreateOverrideTemplateContext();
                contextWithInstance.ExternalReferenceRoot = World.Root;

                // Collada data is reloaded when the old reference was itself a Collada node, or
                // when the Collada-annotated sources along the old and new base chains differ.
                var reloadCollada = ((TObject)oldReference).IsColladaNode();
                if (!reloadCollada)
                {
                    var oldColladaUids = oldReference.BasesAndSelf().Where(n => n.HasAnnotation("ColladaUID")).Select(n => n.SourceName);
                    var newColladaUids = newReference.BasesAndSelf().Where(n => n.HasAnnotation("ColladaUID")).Select(n => n.SourceName);

                    if (!oldColladaUids.SequenceEqual(newColladaUids))
                    {
                        reloadCollada = true;
                    }
                }

                if (reloadCollada)
                {
                    contextWithInstance["ReloadCollada"] = true;
                }

                t.ApplyTo(this, ApplyOptions.FilterTemplates | ApplyOptions.Invert | ApplyOptions.Inherit, contextWithInstance);
                this.BreakTopLevelTemplate();

                // Reverse pre-order clears SuspendCreate on children first. Their OnCreate does
                // nothing while their parent is uncreated, and the parent's FinishCreate then
                // reaches them through its recursive create, start and post-start passes.
                foreach (var child in GetAllChildren(true))
                {
                    child.FinishCreate();
                }
            }
        }

        /// <summary>
        /// Any change of the declaring base reruns the rebuild; only reference changes are filtered
        /// below.
        /// </summary>
        private void template_BaseChanged(TNode oldReference, TNode newReference)
        {
            TemplateChanged(oldReference, newReference);
        }

        /// <summary>
        /// Ignored when no template is set or it already is the new reference.
        /// </summary>
        private void template_ReferenceChanged(TNode oldReference, TNode newReference)
        {
            if (template == null || template == newReference)
            {
                return;
            }

            TemplateChanged(oldReference, newReference);
        }

        /// <summary>
        /// Collects this object and its ancestors up to the first one whose template chain contains
        /// this template's root, then pushes them outermost first, leaving this object itself out.
        /// </summary>
        private TemplateContext CreateOverrideTemplateContext()
        {
            TemplateContext tc = World.CreateTemplateContext();
            TNode topmostRoot = Template.Root;
            List<ITemplatable> contextList = new List<ITemplatable>();
            GameObject o;

            for (o = this; o != null; o = o.Parent)
            {
                contextList.Add(o);

                if (o.IsTemplated() && o.Template.BasesAndSelf().Any(x => x == topmostRoot))
                {
                    break;
                }
            }

            for (int i = contextList.Count - 1; i >= 1; i--)
            {
                tc.PushInstance(contextList[i]);
            }

            return tc;
        }

        /// <summary>
        /// Pushes this object first and then each ancestor up to the same stopping point, so unlike
        /// the private variant it includes this object and pushes the innermost first.
        /// </summary>
        public TemplateContext CreateOverrideTemplateContextWithInstance()
        {
            TemplateContext tc = World.CreateTemplateContext();
            TNode topmostRoot = Template?.Root;

            for (GameObject o = this; o != null; o = o.Parent)
            {
                tc.PushInstance(o);

                if (o.IsTemplated() && o.Template.BasesAndSelf().Any(x => x == topmostRoot))
                {
                    break;
                }
            }

            return tc;
        }

        [Browsable(false)]
        [TemplateIgnore]
        string ITemplatable.TemplateLayer
        {
            get
            {
                return templateLayer;
            }
            set
            {
                if (templateLayer != value)
                {
                    templateLayer = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// The set is created on first use and dropped when it becomes empty; Changed fires only
        /// when membership actually changes.
        /// </summary>
        public void SetTemplateOverride(TName name, bool value)
        {
            if (value)
            {
                if (overrides == null)
                {
                    overrides = new HashSet<TName>();
                }

                if (overrides.Add(name))
                {
                    OnChanged();
                }
            }
            else if (overrides != null)
            {
                if (overrides.Remove(name))
                {
                    OnChanged();
                }

                if (overrides.Count == 0)
                {
                    overrides = null;
                }
            }
        }

        public bool GetTemplateOverride(TName name)
        {
            if (overrides == null || overrides.Count == 0)
            {
                return false;
            }

            return overrides.Contains(name);
        }

        public IEnumerable<TName> GetTemplateOverrides()
        {
            return overrides ?? Enumerable.Empty<TName>();
        }

        /// <summary>
        /// Lists only saveable children and components, children first.
        /// </summary>
        IEnumerable<string> ITemplatable.GetTemplateChildren()
        {
            return Children.Where(o => o.CanSave).Select(o => o.Name).Concat(Components.Where(c => c.CanSave).Select(c => c.Name));
        }

        /// <summary>
        /// Children are searched before components, so an object and a component with the same name
        /// resolve to the object.
        /// </summary>
        ITemplatable ITemplatable.GetTemplateChild(string name)
        {
            ITemplatable child = GetChildByName(name);

            if (child != null)
            {
                return child;
            }

            var count = components.Count;
            for (int i = 0; i < count; i++)
            {
                Component c = components[i];
                if (c.Name == name)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// A null child removes the existing entry of that name, and a parentless GameObject is
        /// adopted and finished. Any other combination, such as a component or an already parented
        /// object, changes nothing.
        /// </summary>
        void ITemplatable.SetTemplateChild(string name, ITemplatable child)
        {
            ITemplatable old = ((ITemplatable)this).GetTemplateChild(name);

            if (old != null && child == null)
            {
                if (old is GameObject)
                {
                    ((GameObject)old).Destroy();
                }
                else if (old is Component)
                {
                    RemoveComponent((Component)old);
                }
            }
            else if (child is GameObject go && go.Parent == null)
            {
                go.Parent = this;
                go.FinishCreate();
            }
        }

        void ITemplatable.SetUntemplated(bool untemplated)
        {
            Untemplated = untemplated;
        }

        ITemplatable ITemplatable.GetTemplateParent()
        {
            return Parent;
        }

        [Browsable(false)]
        [TemplateIgnore(true)]
        ITemplateConverter ITemplatable.TemplateConverter { get; set; }

        #endregion

        #region Properties

        public SceneNodeUserData SceneNodeUserData
        {
            get { return sceneNodeUserData; }
        }

        /// <summary>
        /// The getter reads the effective value from the scene-node user data, which can be
        /// "EditorOnly" while no explicit layers are set; the setter stores the explicit value and
        /// publishes it again.
        /// </summary>
        public string RenderLayers
        {
            get
            {
                return this.sceneNodeUserData.RenderLayers;
            }
            set
            {
                if (this.renderLayers != value)
                {
                    this.renderLayers = value;
                    this.OnRenderLayersChanged();
                }
            }
        }
        

        /// <summary>
        /// Returns the user data of the nearest of this object and its ancestors that has at least
        /// one layer, or null when none has.
        /// </summary>
        public SceneNodeUserData GetEffectiveSceneNodeUserData()
        {
            GameObject gameObject = this;
            while (gameObject.SceneNodeUserData.GetLayerCount() == 0)
            {
                gameObject = gameObject.Parent;
                if (gameObject == null)
                {
                    return null;
                }
            }

            return gameObject.SceneNodeUserData;
        }

        #endregion

        #region Render layers
        

        /// <summary>
        /// With no layers anywhere up the chain, only layer 0 counts as present.
        /// </summary>
        internal bool HasEffectiveRenderLayer(int renderLayer)
        {
            SceneNodeUserData suData = this.GetEffectiveSceneNodeUserData();
            if (suData == null)
            {
                return renderLayer == 0;
            }

            return (suData.GetLayerCount() == 0 && renderLayer == 0) || suData.HasLayer(renderLayer);
        }

        /// <summary>
        /// An explicit value wins; editor-only objects without one get "EditorOnly", other objects
        /// null. RenderLayerChanged is raised but Changed is not.
        /// </summary>
        private void OnRenderLayersChanged()
        {
            this.sceneNodeUserData.RenderLayers = this.EditorOnly && this.renderLayers == null ? "EditorOnly" : this.renderLayers;

            var ev = this.RenderLayerChanged;
            ev?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IVolatileObject

        /// <summary>
        /// Backing delegate for IVolatileObject.ReferenceChanged.
        /// </summary>
        ValueChangedEventHandler<object> referenceChanged;

        event ValueChangedEventHandler<object> IVolatileObject.ReferenceChanged
        {
            add
            {
                referenceChanged += value;
            }
            remove
            {
                referenceChanged -= value;
            }
        }

        void IVolatileObject.OnReferenceChanged(object newReference)
        {
            if (referenceChanged != null)
            {
                referenceChanged(this, new ValueChangedEventArgs<object>(this, newReference));
            }
        }

        #endregion

        #region Dynamic events

        public event EventHandler RenderLayerChanged;
        /// <summary>
        /// Called by the children list after an insert. It renumbers cachedIndex from the insertion
        /// point on, raises world add events for the whole new subtree when this object is rooted,
        /// and copies this object's subtree-wide handlers onto the child. Last, it replays
        /// AnyChildComponentAdded for every component in that subtree.
        /// </summary>
        void IGameObjectCollectionObserver.OnItemAdded(ObservableGameObjectCollection sender, GameObject item, int index)
        {
            var count = children.Count;
            for (int i = index; i < count; i++)
            {
                children[i].cachedIndex = i;
            }

            if (GetStatus(StatusFlags.Rooted))
            {
                // local_OnAnyObjectAdded marks each object rooted and raises this object's
                // AnyChildGameObjectAdded and the world's event; the components go to the world in
                // the same pre-order pass.
                item.RaiseAllChildrenEvents(local_OnAnyObjectAdded, world.OnAnyComponentAdded, false);
            }

            // Subscribing pushes a handler to every descendant, so this object's fields also hold
            // its ancestors' handlers; copying them to the child keeps every subscriber notified
            // of changes inside the new branch.
            if (anyChildComponentAdded != null || anyChildComponentRemoved != null)
            {
                if (anyChildComponentAdded != null)
                {
                    anyChildComponentAdded.GetInvocationList().ForEach(x => item.AnyChildComponentAdded += (EventHandler<ComponentListItemArgs>)x);
                }
                if (anyChildComponentRemoved != null)
                {
                    anyChildComponentRemoved.GetInvocationList().ForEach(x => item.AnyChildComponentRemoved += (EventHandler<ComponentListItemArgs>)x);
                }
            }

            if (anyChildGameObjectAdded != null || anyChildGameObjectRemoved != null)
            {
                if (anyChildGameObjectAdded != null)
                {
                    anyChildGameObjectAdded.GetInvocationList().ForEach(x => item.AnyChildGameObjectAdded += (EventHandler<GameObjectListItemArgs>)x);
                }

                if (anyChildGameObjectRemoved != null)
                {
                    anyChildGameObjectRemoved.GetInvocationList().ForEach(x => item.AnyChildGameObjectRemoved += (EventHandler<GameObjectListItemArgs>)x);
                }
            }

            if (anyChildComponentAdded != null)
            {
                item.AllComponents.ForEach(x => OnAnyChildComponentAdded(new ComponentListItemArgs()
                {
                    Component = x,
                    GameObject = x.GameObject,
                    Index = x.cachedIndex
                }));
            }
        }

        /// <summary>
        /// Mirror of the add callback: renumbers the remaining children, raises world removal
        /// events for the detached subtree in reverse order when rooted, and takes the inherited
        /// subtree handlers off the child.
        /// </summary>
        void IGameObjectCollectionObserver.OnItemRemoved(ObservableGameObjectCollection sender, GameObject item, int index)
        {
            var count = children.Count;
            for (int i = index; i < count; i++)
            {
                children[i].cachedIndex = i;
            }

            if (GetStatus(StatusFlags.Rooted))
            {
                item.RaiseAllChildrenEvents(local_OnAnyObjectRemoved, world.OnAnyComponentRemoved, true);
            }

            if (anyChildComponentAdded != null || anyChildComponentRemoved != null)
            {
                if (anyChildComponentAdded != null)
                {
                    anyChildComponentAdded.GetInvocationList().ForEach(x => item.AnyChildComponentAdded -= (EventHandler<ComponentListItemArgs>)x);
                }
                if (anyChildComponentRemoved != null)
                {
                    anyChildComponentRemoved.GetInvocationList().ForEach(x => item.AnyChildComponentRemoved -= (EventHandler<ComponentListItemArgs>)x);
                }
            }

            if (anyChildGameObjectAdded != null || anyChildGameObjectRemoved != null)
            {
                if (anyChildGameObjectAdded != null)
                {
                    anyChildGameObjectAdded.GetInvocationList().ForEach(x => item.AnyChildGameObjectAdded -= (EventHandler<GameObjectListItemArgs>)x);
                }

                if (anyChildGameObjectRemoved != null)
                {
                    anyChildGameObjectRemoved.GetInvocationList().ForEach(x => item.AnyChildGameObjectRemoved -= (EventHandler<GameObjectListItemArgs>)x);
                }
            }
        }

        void IGameObjectCollectionObserver.OnBeforeItemAdded(ObservableGameObjectCollection sender, GameObject item, int index)
        {
        }

        /// <summary>
        /// The object is marked rooted before listeners run. On removal the world is notified
        /// before rooted is cleared, so listeners always see the object rooted.
        /// </summary>
        internal void local_OnAnyObjectAdded(GameObjectListItemArgs e)
        {
            e.GameObject.SetStatus(StatusFlags.Rooted, true);

            if (anyChildGameObjectAdded != null)
            {
                OnAnyChildGameObjectAdded(e);
            }

            e.GameObject.World.OnAnyObjectAdded(e);
        }

        internal void local_OnAnyObjectRemoved(GameObjectListItemArgs e)
        {
            e.GameObject.World.OnAnyObjectRemoved(e);
            e.GameObject.SetStatus(StatusFlags.Rooted, false);

            if (anyChildGameObjectRemoved != null)
            {
                OnAnyChildGameObjectRemoved(e);
            }
        }

        /// <summary>
        /// Before the list changes, the world is told about each component of the departing
        /// subtree, in reverse order; objects get no before-removal call.
        /// </summary>
        void IGameObjectCollectionObserver.OnBeforeItemRemoved(ObservableGameObjectCollection sender, GameObject item, int index)
        {
            if (GetStatus(StatusFlags.Rooted))
            {
                item.RaiseAllChildrenEvents(null, world.OnBeforeAnyComponentRemoved, true);
            }
        }

        /// <summary>
        /// Forward order is pre-order from this object, each object before its components in list
        /// order. Reversed order is reverse pre-order, with each object's components last-first
        /// before the object itself. The subtree includes this object.
        /// </summary>
        public void RaiseAllChildrenEvents(ChildItemDelegate gameObjectHandler, ComponentItemDelegate componentHandler, bool reversed)
        {
            if (gameObjectHandler == null && componentHandler == null)
            {
                return;
            }

            if (!reversed)
            {
                foreach (GameObject go in AllChildren)
                {
                    if (gameObjectHandler != null)
                    {
                        gameObjectHandler(new GameObjectListItemArgs()
                        {
                            GameObject = go,
                            Parent = go.parent,
                            Index = go.cachedIndex
                        });
                    }

                    var c = go.components.Count;
                    for (int i = 0; i < c; i++)
                    {
                        if (componentHandler != null)
                        {
                            componentHandler(new ComponentListItemArgs()
                            {
                                Component = go.components[i],
                                GameObject = go,
                                Index = i
                            });
                        }
                    }
                }
            }
            else
            {
                foreach (GameObject go in GetAllChildren(true))
                {
                    for (int i = go.components.Count - 1; i >= 0; i--)
                    {
                        if (componentHandler != null)
                        {
                            componentHandler(new ComponentListItemArgs()
                            {
                                Component = go.components[i],
                                GameObject = go,
                                Index = i
                            });
                        }
                    }

                    if (gameObjectHandler != null)
                    {
                        gameObjectHandler(new GameObjectListItemArgs()
                        {
                            GameObject = go,
                            Parent = go.parent,
                            Index = go.cachedIndex
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers components from the insertion point and tells the world when rooted. It then
        /// raises the subtree-wide AnyChildComponentAdded, which holds ancestors' handlers too, and
        /// finally this object's own ComponentAdded.
        /// </summary>
        void IComponentCollectionObserver.OnItemAdded(ObservableComponentCollection sender, Component item, int index)
        {
            var count = components.Count;
            for (int i = index; i < count; i++)
            {
                components[i].cachedIndex = i;
            }

            if (GetStatus(StatusFlags.Rooted))
            {
                ComponentListItemArgs args = new ComponentListItemArgs()
                {
                    Component = item,
                    GameObject = this,
                    Index = index
                };

                world.OnAnyComponentAdded(args);
            }

            if (anyChildComponentAdded != null)
            {
                OnAnyChildComponentAdded(new ComponentListItemArgs()
                {
                    Component = item,
                    GameObject = this,
                    Index = index
                });
            }

            OnComponentAdded(item, index);
        }

        /// <summary>
        /// Same sequence as the add callback, for removal.
        /// </summary>
        void IComponentCollectionObserver.OnItemRemoved(ObservableComponentCollection sender, Component item, int index)
        {
            var count = components.Count;
            for (int i = index; i < count; i++)
            {
                components[i].cachedIndex = i;
            }

            if (GetStatus(StatusFlags.Rooted))
            {
                ComponentListItemArgs args = new ComponentListItemArgs()
                {
                    Component = item,
                    GameObject = this,
                    Index = index
                };

                world.OnAnyComponentRemoved(args);
            }

            if (anyChildComponentRemoved != null)
            {
                OnAnyChildComponentRemoved(new ComponentListItemArgs()
                {
                    Component = item,
                    GameObject = this,
                    Index = index
                });
            }

            OnComponentRemoved(item, index);
        }

        void IComponentCollectionObserver.OnBeforeItemAdded(ObservableComponentCollection sender, Component item, int index)
        {
        }

        /// <summary>
        /// World-only notification before a component leaves the list.
        /// </summary>
        void IComponentCollectionObserver.OnBeforeItemRemoved(ObservableComponentCollection sender, Component item, int index)
        {
            if (GetStatus(StatusFlags.Rooted))
            {
                ComponentListItemArgs args = new ComponentListItemArgs()
                {
                    Component = item,
                    GameObject = this,
                    Index = index
                };

                world.OnBeforeAnyComponentRemoved(args);
            }
        }

        public event EventHandler Changed;

        /// <summary>
        /// Raised by name, flag, parent, lock, template and activity changes; the local copy keeps
        /// the null check and the call on the same delegate.
        /// </summary>
        protected virtual void OnChanged()
        {
            EventHandler ev = Changed;
            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        #endregion

        #region RoutedEvents

        /// <summary>
        /// The routing parent is the parent object, or the world for an object without one.
        /// </summary>
        IRoutedEventNode IRoutedEventNode.Parent
        {
            get
            {
                GameObject parent = this.Parent;
                return (IRoutedEventNode)parent ?? this.World;
            }
        }

        RoutedEventNodeHandlers handlers;

        /// <summary>
        /// Handler storage is created only when create is true, so a lookup without it can return
        /// null.
        /// </summary>
        IRoutedEventNodeHandlers IRoutedEventNode.GetRoutedEventNodeHandlers(bool create)
        {
            if (handlers == null && create)
            {
                handlers = new RoutedEventNodeHandlers();
            }

            return handlers;
        }

        /// <summary>
        /// Delegates to the shared RoutedEvents helper with this object as the node.
        /// </summary>
        public void AddHandler<T>(RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T : RoutedEventArgs
        {
            RoutedEvents.AddHandler(this, routedEvent, handler);
        }

        public void RemoveHandler<T>(RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T : RoutedEventArgs
        {
            RoutedEvents.RemoveHandler(this, routedEvent, handler);
        }

        public void RaiseEvent<T>(RoutedEvent<T> routedEvent, T args) where T : RoutedEventArgs
        {
            RoutedEvents.RaiseEvent(this, routedEvent, args);
        }

        #endregion

        #region Events

        private EventHandler<ComponentListItemArgs> anyChildComponentAdded;

        /// <summary>
        /// Adding registers the handler here and, through each child's own accessor, on every
        /// current descendant. Each object then raises it directly with itself as sender, so the
        /// sender is where the change happened, not where the subscription was made. Null handlers
        /// are ignored, and removal undoes the children first. The three events below work the same
        /// way.
        /// </summary>
        public event EventHandler<ComponentListItemArgs> AnyChildComponentAdded
        {
            add
            {
                if (value != null)
                {
                    anyChildComponentAdded += value;
                    Children.ForEach(x => x.AnyChildComponentAdded += value);
                }
            }
            remove
            {
                if (value != null)
                {
                    Children.ForEach(x => x.AnyChildComponentAdded -= value);
                    anyChildComponentAdded -= value;
                }
            }
        }

        private EventHandler<ComponentListItemArgs> anyChildComponentRemoved;

        public event EventHandler<ComponentListItemArgs> AnyChildComponentRemoved
        {
            add
            {
                if (value != null)
                {
                    anyChildComponentRemoved += value;
                    Children.ForEach(x => x.AnyChildComponentRemoved += value);
                }
            }
            remove
            {
                if (value != null)
                {
                    Children.ForEach(x => x.AnyChildComponentRemoved -= value);
                    anyChildComponentRemoved -= value;
                }
            }
        }

        private EventHandler<GameObjectListItemArgs> anyChildGameObjectAdded;

        public event EventHandler<GameObjectListItemArgs> AnyChildGameObjectAdded
        {
            add
            {
                if (value != null)
                {
                    anyChildGameObjectAdded += value;
                    Children.ForEach(x => x.AnyChildGameObjectAdded += value);
                }
            }
            remove
            {
                if (value != null)
                {
                    Children.ForEach(x => x.AnyChildGameObjectAdded -= value);
                    anyChildGameObjectAdded -= value;
                }
            }
        }

        private EventHandler<GameObjectListItemArgs> anyChildGameObjectRemoved;

        public event EventHandler<GameObjectListItemArgs> AnyChildGameObjectRemoved
        {
            add
            {
                if (value != null)
                {
                    anyChildGameObjectRemoved += value;
                    Children.ForEach(x => x.AnyChildGameObjectRemoved += value);
                }
            }
            remove
            {
                if (value != null)
                {
                    Children.ForEach(x => x.AnyChildGameObjectRemoved -= value);
                    anyChildGameObjectRemoved -= value;
                }
            }
        }

        protected void OnAnyChildComponentAdded(ComponentListItemArgs args)
        {
            if (anyChildComponentAdded != null)
            {
                anyChildComponentAdded(this, args);
            }
        }

        protected void OnAnyChildComponentRemoved(ComponentListItemArgs args)
        {
            if (anyChildComponentRemoved != null)
            {
                anyChildComponentRemoved(this, args);
            }
        }

        protected void OnAnyChildGameObjectAdded(GameObjectListItemArgs args)
        {
            if (anyChildGameObjectAdded != null)
            {
                anyChildGameObjectAdded(this, args);
            }
        }

        protected void OnAnyChildGameObjectRemoved(GameObjectListItemArgs args)
        {
            if (anyChildGameObjectRemoved != null)
            {
                anyChildGameObjectRemoved(this, args);
            }
        }

        /// <summary>
        /// Raised only for this object's own components, after the subtree-wide event.
        /// </summary>
        public event EventHandler<ComponentListItemArgs> ComponentAdded;
        public event EventHandler<ComponentListItemArgs> ComponentRemoved;

        protected void OnComponentAdded(Component component, int index)
        {
            if (ComponentAdded != null)
            {
                ComponentAdded(this, new ComponentListItemArgs()
                {
                    GameObject = this,
                    Component = component,
                    Index = index
                });
            }
        }

        protected void OnComponentRemoved(Component component, int index)
        {
            if (ComponentRemoved != null)
            {
                ComponentRemoved(this, new ComponentListItemArgs()
                {
                    GameObject = this,
                    Component = component,
                    Index = index
                });
            }
        }
        #endregion

        /// <summary>
        /// Maps native scene-node kinds to component classes; LightComponent maps to
        /// EmbeddedLightComponent, and any kind not listed throws InvalidOperationException.
        /// </summary>
        internal static Type ComponentTypeFromNodeType(SceneNodeType nodeType)
        {
            switch (nodeType)
            {
                case SceneNodeType.MaterialComponent:
                    return typeof(MaterialComponent);

                case SceneNodeType.EmbeddedAnimatorComponent:
                    return typeof(EmbeddedAnimatorComponent);

                case SceneNodeType.MeshComponent:
                    return typeof(MeshComponent);

                case SceneNodeType.LightComponent:
                    return typeof(EmbeddedLightComponent);

                case SceneNodeType.CameraComponent:
                    return typeof(CameraComponent);

                case SceneNodeType.BillboardComponent:
                    return typeof(BillboardComponent);

                case SceneNodeType.ParticleSystemComponent:
                    return typeof(ParticleSystemComponent);

                case SceneNodeType.ParticleSystem3Component:
                    return typeof(ParticleSystem3Component);

                case SceneNodeType.GravityForceComponent:
                    return typeof(GravityForceComponent);

                case SceneNodeType.DeflectorForceComponent:
                    return typeof(DeflectorForceComponent);

                case SceneNodeType.VortexForceComponent:
                    return typeof(VortexForceComponent);

                case SceneNodeType.WindForceComponent:
                    return typeof(WindForceComponent);

                case SceneNodeType.SnapComponent:
                    return typeof(SnapComponent);

                case SceneNodeType.NodeBinderComponent:
                    return typeof(NodeBinderComponent);

                default:
                    throw new InvalidOperationException("Invalid SceneNode type.");
            }
        }
        
        #region Native calls

        /// <summary>
        /// A zero pointer creates a new scene node in this object's world; any other pointer binds
        /// to that node without keeping its children. The user-data wrapper is refreshed afterwards
        /// either way.
        /// </summary>
        internal virtual void BindToSceneNode(IntPtr sceneNode)
        {
            if (sceneNode != IntPtr.Zero)
            {
                BindToExistingSceneNode_private(sceneNode, false);
            }
            else
            {
                BindToNewSceneNode_private(((INativeReference)World).Self);
            }

            this.sceneNodeUserData = Engine.SceneNodeUserData.FromHandle(SceneNodeUserData_private);
        }

        /// <summary>
        /// Rebinding also refreshes the user-data wrapper before the native parent link is
        /// restored.
        /// </summary>
        internal void BindToExistingSceneNode(IntPtr sceneNode, bool keepChildren)
        {
            BindToExistingSceneNode_private(sceneNode, keepChildren);
            this.sceneNodeUserData = Engine.SceneNodeUserData.FromHandle(SceneNodeUserData_private);

            GameObject parent = this.Parent;

            var dummy_self = IntPtr.Zero; // BindToExistingSceneNode_private modifies parent handle so do a fake modify first as parent handle should NOT change. 
            OnParentChanged_private(dummy_self);
            OnParentChanged_private(parent != null ? parent.self : IntPtr.Zero);
        }

        /// <summary>
        /// Sets the native parent link again to match the current managed parent.
        /// </summary>
        internal virtual void RelinkNativeParent()
        {
            OnParentChanged_private(parent != null ? parent.self : IntPtr.Zero);
        }

        #endregion

        #region Activation

        /// <summary>
        /// Runs only when the parent is absent or already created and this object is neither
        /// created, destroyed nor suspended. Created is set before the components' InvokeCreate,
        /// and the children follow in order. Example: with four children, progress receives 0.25,
        /// 0.5, 0.75 and 1.0, and the children get no progress of their own. The closing
        /// UpdateActive is forced, so components recompute activity even if Active did not change.
        /// </summary>
        private void OnCreate(IProgress<float> progress = null)
        {
            if (parent == null || parent.GetStatus(StatusFlags.Created))
            {
                if (!GetStatus(StatusFlags.Created) && !GetStatus(StatusFlags.Destroyed) && !GetStatus(StatusFlags.SuspendCreate))
                {
                    SetStatus(StatusFlags.Created, true);

                    for (int i = 0; i < components.Count; i++)
                    {
                        components[i].InvokeCreate();
                    }

                    float step = children.Count > 0 ? 1f / children.Count : 0f;
                    float done = 0f;

                    // Count is read again on each pass, so children added during creation are also
                    // created.
                    for (int i = 0; i < children.Count; i++)
                    {
                        children[i].OnCreate();

                        if (progress != null)
                        {
                            done += step;
                            progress.Report(done);
                        }
                    }

                    UpdateActive(true);
                }
            }
        }

        /// <summary>
        /// Disabling first deactivates the subtree, and OnStop then stops it. The created, not
        /// destroyed part of the subtree is collected in full and walked in reverse pre-order, so
        /// children are marked destroyed before parents, and each object's components are destroyed
        /// last-first.
        /// </summary>
        private void OnDestroy()
        {
            if (!GetStatus(StatusFlags.Created) || GetStatus(StatusFlags.Destroyed))
            {
                return;
            }

            Enabled = false;
            OnStop();

            foreach (GameObject go in EnumerateRecursively(o => o.GetStatus(StatusFlags.Created) && !o.GetStatus(StatusFlags.Destroyed)).Reverse())
            {
                go.SetStatus(StatusFlags.Created, false);
                go.SetStatus(StatusFlags.Destroyed, true);

                // The second bound stops the loop from reading past the end when a component's
                // InvokeDestroy removes others.
                for (int i = go.components.Count - 1; i >= 0 && i < go.components.Count; i--)
                {
                    go.components[i].InvokeDestroy();
                }
            }
        }

        /// <summary>
        /// Starts only created, unstarted, templated objects, and only as a scene root of a started
        /// world or under a started parent. Components start before Started is set: AddComponent
        /// does not start a component added during InvokeStart, but this loop reaches it because it
        /// reads Count again. Progress works as in OnCreate.
        /// </summary>
        internal void OnStart(IProgress<float> progress = null)
        {
            bool startAsRoot = IsSceneRoot && world.Started;

            if (GetStatus(StatusFlags.Created) && !GetStatus(StatusFlags.Started) && !GetStatus(StatusFlags.Untemplated))
            {
                if (startAsRoot || (parent != null && parent.GetStatus(StatusFlags.Started)))
                {
                    for (int i = 0; i < components.Count; i++)
                    {
                        components[i].InvokeStart();
                    }

                    SetStatus(StatusFlags.Started, true);

                    float step = children.Count > 0 ? 1f / children.Count : 0f;
                    float done = 0f;

                    for (int i = 0; i < children.Count; i++)
                    {
                        children[i].OnStart();

                        if (progress != null)
                        {
                            done += step;
                            progress.Report(done);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires Started, plus a post-started parent or, for a scene root, a started world;
        /// otherwise the same shape as OnStart.
        /// </summary>
        internal void OnPostStart(IProgress<float> progress = null)
        {
            bool startAsRoot = IsSceneRoot && world.Started;

            if (GetStatus(StatusFlags.Created) && GetStatus(StatusFlags.Started) && !GetStatus(StatusFlags.PostStarted))
            {
                if (startAsRoot || (parent != null && parent.GetStatus(StatusFlags.PostStarted)))
                {
                    for (int i = 0; i < components.Count; i++)
                    {
                        components[i].InvokePostStart();
                    }

                    SetStatus(StatusFlags.PostStarted, true);

                    float step = children.Count > 0 ? 1f / children.Count : 0f;
                    float done = 0f;

                    for (int i = 0; i < children.Count; i++)
                    {
                        children[i].OnPostStart();

                        if (progress != null)
                        {
                            done += step;
                            progress.Report(done);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exact reverse of the start order: children last-first, then both Started and PostStarted
        /// cleared, then the components last-first.
        /// </summary>
        internal void OnStop()
        {
            if (GetStatus(StatusFlags.Started))
            {
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    children[i].OnStop();
                }

                SetStatus(StatusFlags.Started, false);
                SetStatus(StatusFlags.PostStarted, false);

                for (int i = components.Count - 1; i >= 0; i--)
                {
                    components[i].InvokeStop();
                }
            }
        }

        /// <summary>
        /// Does nothing unless the object is suspended. The outer progress is split into thirds:
        /// create maps to 0 to 0.33, start to 0.33 to 0.66 and post-start to 0.66 to 0.99.
        /// </summary>
        public void FinishCreate(IProgress<float> progress = null)
        {
            if (GetStatus(StatusFlags.SuspendCreate))
            {
                SetStatus(StatusFlags.SuspendCreate, false);
                OnCreate(ChildProgress.FromParent(progress, 0f, 0.33f));
                OnStart(ChildProgress.FromParent(progress, 0.33f, 0.33f));
                OnPostStart(ChildProgress.FromParent(progress, 0.66f, 0.33f));
            }
        }

        /// <summary>
        /// Affects this object only; TemplateChanged calls it for every object of the subtree.
        /// Active and Destroyed are left as they were.
        /// </summary>
        internal void Uncreate()
        {
            SetStatus(StatusFlags.Created, false);
            SetStatus(StatusFlags.Started, false);
            SetStatus(StatusFlags.PostStarted, false);
            SetStatus(StatusFlags.SuspendCreate, true);
        }

        [TemplateIgnore]
        public bool Active
        {
            get
            {
                return GetStatus(StatusFlags.Active);
            }
        }

        [TemplateIgnore]
        public bool Destroyed
        {
            get
            {
                return GetStatus(StatusFlags.Destroyed);
            }
        }

        /// <summary>
        /// Writes a member by the token from GetFastToken, which is the member's position in that
        /// table plus one. Only level 0 is handled, and other levels are ignored. Read-only members
        /// accept and discard the value, and unknown tokens throw FastAccessException. Field tokens
        /// write directly without events, while property tokens run the setters: token 10 writes
        /// the name field silently, and token 49 goes through Name and raises Changed. A value of
        /// the wrong type makes the cast throw.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            switch (level)
            {
                case 0:

                    switch (token)
                    {
                        // read-only members
                        case 30:
                        case 31:
                        case 35:
                        case 39:
                        case 41:
                        case 42:
                        case 43:
                        case 44:
                        case 45:
                        case 46:
                        case 47:
                        case 48:
                        case 50:
                        case 53:
                        case 55:
                        case 58:
                        case 59:
                        case 60:
                        case 67:
                        case 70:
                        case 71:
                        case 72:
                        case 78:
                        case 80:
                        case 81:
                        case 82:
                        case 84:
                        case 85:
                            break;

                        case 1:
                            self = (IntPtr)value;
                            break;
                        case 2:
                            Disposing = (Action)value;
                            break;
                        case 3:
                            autoDestroy = (Boolean)value;
                            break;
                        case 4:
                            disposed = (Boolean)value;
                            break;
                        case 5:
                            lockedChanged = (EventHandler)value;
                            break;
                        case 6:
                            childIndex = (Int32)value;
                            break;
                        case 7:
                            world = (World)value;
                            break;
                        case 8:
                            statusFlags = (GameObject.StatusFlags)value;
                            break;
                        case 9:
                            flags = (GameObject.FlagsType)value;
                            break;
                        case 10:
                            name = (String)value;
                            break;
                        case 11:
                            components = (ObservableComponentList)value;
                            break;
                        case 12:
                            children = (ObservableGameObjectList)value;
                            break;
                        case 13:
                            parent = (GameObject)value;
                            break;
                        case 14:
                            sceneNodeUserData = (SceneNodeUserData)value;
                            break;
                        case 15:
                            renderLayers = (String)value;
                            break;
                        case 16:
                            referenceChanged = (ValueChangedEventHandler<System.Object>)value;
                            break;

                        case 17:
                            RenderLayerChanged = (EventHandler)value;
                            break;
                        case 18:
                            Changed = (EventHandler)value;
                            break;
                        case 19:
                            handlers = (RoutedEventNodeHandlers)value;
                            break;
                        case 20:
                            anyChildComponentAdded = (EventHandler<ComponentListItemArgs>)value;
                            break;
                        case 21:
                            anyChildComponentRemoved = (EventHandler<ComponentListItemArgs>)value;
                            break;
                        case 22:
                            anyChildGameObjectAdded = (EventHandler<GameObjectListItemArgs>)value;
                            break;
                        case 23:
                            anyChildGameObjectRemoved = (EventHandler<GameObjectListItemArgs>)value;
                            break;

                        case 24:
                            ComponentAdded = (EventHandler<ComponentListItemArgs>)value;
                            break;

                        case 25:
                            ComponentRemoved = (EventHandler<ComponentListItemArgs>)value;
                            break;

                        case 26:
                            cachedIndex = (int)value;
                            break;

                        case 27:
                            template = (TObject)value;
                            break;
                        case 28:
                            templateLayer = (String)value;
                            break;
                        case 29:
                            overrides = (HashSet<TName>)value;
                            break;

                        case 32:
                            LocalPosition_private = (Vector3)value;
                            break;
                        case 33:
                            LocalRotation_private = (Quaternion)value;
                            break;
                        case 34:
                            LocalScale_private = (Vector3)value;
                            break;

                        case 36:
                            WorldPosition_private = (Vector3)value;
                            break;
                        case 37:
                            WorldScale_private = (Vector3)value;
                            break;
                        case 38:
                            WorldRotation_private = (Quaternion)value;
                            break;

                        case 40:
                            NodeId_private = (String)value;
                            break;

                        case 49:
                            Name = (String)value;
                            break;

                        case 51:
                            Enabled = (Boolean)value;
                            break;
                        case 52:
                            Untemplated = (Boolean)value;
                            break;

                        case 54:
                            Locked = (Boolean)value;
                            break;

                        case 56:
                            Parent = (GameObject)value;
                            break;
                        case 57:
                            ChildIndex = (Int32)value;
                            break;

                        case 61:
                            LocalPosition = (Vector3)value;
                            break;
                        case 62:
                            LocalRotation = (Quaternion)value;
                            break;
                        case 63:
                            NodeId = (String)value;
                            break;

                        case 64:
                            LocalTransform = (Transform)value;
                            break;
                        case 65:
                            WorldTransform = (Transform)value;
                            break;

                        case 66:
                            LocalScale = (Vector3)value;
                            break;

                        case 68:
                            WorldPosition = (Vector3)value;
                            break;
                        case 69:
                            WorldRotation = (Quaternion)value;
                            break;

                        case 73:
                            KeepOnLoad = (Boolean)value;
                            break;
                        case 74:
                            EditorOnly = (Boolean)value;
                            break;
                        case 75:
                            Pickable = (Boolean)value;
                            break;
                        case 76:
                            CanSave = (Boolean)value;
                            break;
                        case 77:
                            Flags = (GameObject.FlagsType)value;
                            break;

                        case 79:
                            RenderLayers = (String)value;
                            break;

                        case 83:
                            IsSceneRoot = (Boolean)value;
                            break;

                        case 86:
                            ((ITemplatable)this).Template = (TObject)value;
                            break;

                        case 87:
                            ((ITemplatable)this).TemplateLayer = (String)value;
                            break;

                        case 88:
                            ((ITemplatable)this).TemplateConverter = (ITemplateConverter)value;
                            break;

                        default:
                            throw new FastAccessException(token);

                    }
                    break;

            }
        }

        /// <summary>
        /// Reads a member by the same tokens. Any level other than 0 returns null, and value types
        /// come back boxed. Token 30 goes through Self and so throws on a disposed object.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 1: return self;
                    case 2: return Disposing;
                    case 3: return autoDestroy;
                    case 4: return disposed;
                    case 5: return lockedChanged;
                    case 6: return childIndex;
                    case 7: return world;
                    case 8: return statusFlags;
                    case 9: return flags;
                    case 10: return name;
                    case 11: return components;
                    case 12: return children;
                    case 13: return parent;
                    case 14: return sceneNodeUserData;
                    case 15: return renderLayers;
                    case 16: return referenceChanged;
                    case 17: return RenderLayerChanged;
                    case 18: return Changed;
                    case 19: return handlers;
                    case 20: return anyChildComponentAdded;
                    case 21: return anyChildComponentRemoved;
                    case 22: return anyChildGameObjectAdded;
                    case 23: return anyChildGameObjectRemoved;
                    case 24: return ComponentAdded;
                    case 25: return ComponentRemoved;
                    case 26: return cachedIndex;
                    case 27: return template;
                    case 28: return templateLayer;
                    case 29: return overrides;
                    case 30: return ((INativeReference)this).Self;
                    case 31: return SceneNodeUserData_private;
                    case 32: return LocalPosition_private;
                    case 33: return LocalRotation_private;
                    case 34: return LocalScale_private;
                    case 35: return WorldTransformMatrix_private;
                    case 36: return WorldPosition_private;
                    case 37: return WorldScale_private;
                    case 38: return WorldRotation_private;
                    case 39: return NodeNameId;
                    case 40: return NodeId_private;
                    case 41: return Path;
                    case 42: return Components;
                    case 43: return ComponentsCount;
                    case 44: return AllComponents;
                    case 45: return AllActiveComponents;
                    case 46: return Children;
                    case 47: return ChildrenCount;
                    case 48: return AllChildren;
                    case 49: return Name;
                    case 50: return Nodes;
                    case 51: return Enabled;
                    case 52: return Untemplated;
                    case 53: return ((IGameNode)this).ParentNode;
                    case 54: return Locked;
                    case 55: return ((ILockable)this).Locked;
                    case 56: return Parent;
                    case 57: return ChildIndex;
                    case 58: return Parents;
                    case 59: return ParentsAndSelf;
                    case 60: return World;
                    case 61: return LocalPosition;
                    case 62: return LocalRotation;
                    case 63: return NodeId;
                    case 64: return LocalTransform;
                    case 65: return WorldTransform;
                    case 66: return LocalScale;
                    case 67: return AppliedScale;
                    case 68: return WorldPosition;
                    case 69: return WorldRotation;
                    case 70: return Front;
                    case 71: return Up;
                    case 72: return Right;
                    case 73: return KeepOnLoad;
                    case 74: return EditorOnly;
                    case 75: return Pickable;
                    case 76: return CanSave;
                    case 77: return Flags;
                    case 78: return SceneNodeUserData;
                    case 79: return RenderLayers;
                    case 80: return ((IRoutedEventNode)this).Parent;
                    case 81: return Active;
                    case 82: return Destroyed;
                    case 83: return IsSceneRoot;
                    case 84: return DefaultTemplate;
                    case 85: return Template;
                    case 86: return ((ITemplatable)this).Template;
                    case 87: return ((ITemplatable)this).TemplateLayer;
                    case 88: return ((ITemplatable)this).TemplateConverter;
                    default:
                        throw new FastAccessException(token);
                }
            }
            return null;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so the table is built once even under
        /// concurrent first calls. Tokens are table positions plus one, leaving 0 for names not
        /// found, and the level occupies bit 24 upward. Example: "Name" is the 49th entry, so level
        /// 0 gives 49 and level 2 gives 49 | (2 &lt;&lt; 24) = 33554481.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                const string typeKey = "[Ixtarex.Engine.dll]Ixtarex.Engine.GameObject";

                string[] members =
                {
                    "self", "Disposing", "autoDestroy", "disposed", "lockedChanged", "childIndex", "world", "statusFlags", "flags", "name",
                    "components", "children", "parent", "sceneNodeUserData", "renderLayers", "referenceChanged", "RenderLayerChanged", "Changed", "handlers", "anyChildComponentAdded",
                    "anyChildComponentRemoved", "anyChildGameObjectAdded", "anyChildGameObjectRemoved", "ComponentAdded", "ComponentRemoved", "cachedIndex", "template", "templateLayer", "overrides", "Ixtarex.Engine.INativeReference.Self",
                    "SceneNodeUserData_private", "LocalPosition_private", "LocalRotation_private", "LocalScale_private", "WorldTransformMatrix_private", "WorldPosition_private", "WorldScale_private", "WorldRotation_private", "NodeNameId", "NodeId_private",
                    "Path", "Components", "ComponentsCount", "AllComponents", "AllActiveComponents", "Children", "ChildrenCount", "AllChildren", "Name", "Nodes",
                    "Enabled", "Untemplated", "Ixtarex.Engine.IGameNode.ParentNode", "Locked", "Ixtarex.Util.ILockable.Locked", "Parent", "ChildIndex", "Parents", "ParentsAndSelf", "World",
                    "LocalPosition", "LocalRotation", "NodeId", "LocalTransform", "WorldTransform", "LocalScale", "AppliedScale", "WorldPosition", "WorldRotation", "Front",
                    "Up", "Right", "KeepOnLoad", "EditorOnly", "Pickable", "CanSave", "Flags", "SceneNodeUserData", "RenderLayers", "Ixtarex.Util.IRoutedEventNode.Parent",
                    "Active", "Destroyed", "IsSceneRoot", "DefaultTemplate", "Template", "Ixtarex.Templates.ITemplatable.Template", "Ixtarex.Templates.ITemplatable.TemplateLayer", "Ixtarex.Templates.ITemplatable.TemplateConverter",
                };

                var map = new Dictionary<FastTokenKey, int>(members.Length);
                for (int i = 0; i < members.Length; i++)
                {
                    map[new FastTokenKey(typeKey, members[i])] = i + 1;
                }

                __FastAccessMap = map;
            }

            int token;
            __FastAccessMap.TryGetValue(fastTokenKey, out token);
            return token | (level << 24);
        }

        #endregion

        /// <summary>
        /// Array-backed list in the manner of List&lt;T&gt; that reports every insertion and
        /// removal to its observer, the owning GameObject, and to its own events. IndexOf reads the
        /// item's childIndex instead of scanning, so it takes constant time but relies on an object
        /// being stored in one list at a time with childIndex kept current.
        /// </summary>
        private class ObservableGameObjectList : ObservableGameObjectCollection, IList<GameObject>, ICollection<GameObject>, IEnumerable<GameObject>, IEnumerable, IList, ICollection
        {
            private const int _defaultCapacity = 4;

            private static readonly GameObject[] _emptyArray = new GameObject[0];
            private static IndexedGameObjectListItemArgs _forceInstance = default(IndexedGameObjectListItemArgs);

            /// <summary>
            /// True while Changing or Changed has any subscriber; OnChanging and OnChanged stay
            /// silent otherwise.
            /// </summary>
            private bool raiseChange;
            private Action changingEvent;
            private Action changedEvent;
            private int _size;
            private GameObject[] list;

            public ObservableGameObjectList()
            {
                raiseChange = false;
                list = _emptyArray;
            }

            public ObservableGameObjectList(IGameObjectCollectionObserver observer) : base(observer)
            {
                raiseChange = false;
                list = _emptyArray;
            }

            public ObservableGameObjectList(int capacity)
            {
                raiseChange = false;

                if (capacity == 0)
                {
                    list = _emptyArray;
                }
                else
                {
                    list = new GameObject[capacity];
                }
            }

            public ObservableGameObjectList(IEnumerable<GameObject> collection)
            {
                raiseChange = false;

                if (collection == null)
                {
                    list = _emptyArray;
                    return;
                }

                ICollection<GameObject> c = collection as ICollection<GameObject>;
                if (c != null)
                {
                    int count = c.Count;
                    if (count == 0)
                    {
                        list = _emptyArray;
                    }
                    else
                    {
                        list = new GameObject[count];
                        c.CopyTo(list, 0);
                        _size = count;
                    }
                    return;
                }

                list = _emptyArray;
                foreach (GameObject item in collection)
                {
                    Add(item);
                }
            }

            /// <summary>
            /// Accepts the stored childIndex only if it is in range, the slot really holds the
            /// item, and it lies in [startIndex, startIndex + count). Example: an item at 3
            /// searched with IndexOf(item, 4) gives -1.
            /// </summary>
            private int CheckIndex(GameObject item, int startIndex, int count)
            {
                int index = -1;

                if (item.ChildIndex != -1 && item.ChildIndex < _size && list[item.ChildIndex] == item && item.ChildIndex >= startIndex && item.ChildIndex < startIndex + count)
                {
                    index = item.ChildIndex;
                }

                return index;
            }

            public int IndexOf(GameObject item)
            {
                return CheckIndex(item, 0, _size);
            }

            public int IndexOf(GameObject item, int startIndex)
            {
                return CheckIndex(item, startIndex, _size - startIndex);
            }

            public int IndexOf(GameObject item, int startIndex, int count)
            {
                return CheckIndex(item, startIndex, count);
            }

            /// <summary>
            /// An item occupies one slot, so the last index equals the first; these overloads only
            /// reshape the search window.
            /// </summary>
            public int LastIndexOf(GameObject item)
            {
                return CheckIndex(item, 0, _size);
            }

            public int LastIndexOf(GameObject item, int startIndex)
            {
                return CheckIndex(item, 0, startIndex + 1);
            }

            public int LastIndexOf(GameObject item, int startIndex, int count)
            {
                // Backward window ending at startIndex: startIndex 5 with count 3 covers 3 to 5.
                return CheckIndex(item, startIndex - count + 1, count);
            }

            /// <summary>
            /// Predicate searches do scan, limited to the live items.
            /// </summary>
            public int FindIndex(Predicate<GameObject> predicate)
            {
                return Array.FindIndex(list, 0, _size, predicate);
            }

            public int FindIndex(int startIndex, Predicate<GameObject> predicate)
            {
                return Array.FindIndex(list, startIndex, _size - startIndex, predicate);
            }

            public int FindIndex(int startIndex, int count, Predicate<GameObject> predicate)
            {
                return Array.FindIndex(list, startIndex, count, predicate);
            }

            /// <summary>
            /// An empty list returns -1 before the array call, which would otherwise get a start
            /// index of -1.
            /// </summary>
            public int FindLastIndex(Predicate<GameObject> predicate)
            {
                if (_size == 0)
                {
                    return -1;
                }

                return Array.FindLastIndex(list, _size - 1, _size, predicate);
            }

            public int FindLastIndex(int startIndex, Predicate<GameObject> predicate)
            {
                return Array.FindLastIndex(list, startIndex, startIndex + 1, predicate);
            }

            public int FindLastIndex(int startIndex, int count, Predicate<GameObject> predicate)
            {
                return Array.FindLastIndex(list, startIndex, count, predicate);
            }

            /// <summary>
            /// OnChanging fires only when existing items shift; an insert at _size appends. The
            /// before-add callback runs before storage grows, and OnItemAdded renumbers childIndex
            /// from index on before the observers run.
            /// </summary>
            public void Insert(int index, GameObject item)
            {
                if (index < _size)
                {
                    OnChanging();
                }

                OnBeforeItemAdded(item, index);

                if (_size == list.Length)
                {
                    EnsureCapacity(_size + 1);
                }

                if (index < _size)
                {
                    Array.Copy(list, index, list, index + 1, _size - index);
                }

                list[index] = item;
                _size++;

                OnItemAdded(item, index);
                OnChanged();
            }

            /// <summary>
            /// An empty list makes this a no-op. Later items shift left, and the freed last slot is
            /// cleared so the array holds no stale reference; OnItemRemoved renumbers from index.
            /// </summary>
            public void RemoveAt(int index)
            {
                if (_size == 0)
                {
                    return;
                }

                GameObject item = list[index];

                OnChanging();
                OnBeforeItemRemoved(item, index);

                _size--;
                if (index < _size)
                {
                    Array.Copy(list, index + 1, list, index, _size - index);
                }
                list[_size] = null;

                OnItemRemoved(item, index);
                OnChanged();
            }

            /// <summary>
            /// Replaces a slot without any observer callbacks, resetting the old item's childIndex
            /// to -1 and setting the new one's. The indexer uses it and ignores indices at or past
            /// Count.
            /// </summary>
            private void SetValueAtIndex(GameObject item, int index)
            {
                if (list[index] != null)
                {
                    list[index].childIndex = -1;
                }

                list[index] = item;

                if (list[index] != null)
                {
                    list[index].childIndex = index;
                }
            }

            public GameObject this[int index]
            {
                get
                {
                    return list[index];
                }
                set
                {
                    if (index < _size)
                    {
                        SetValueAtIndex(value, index);
                    }
                }
            }

            public void Add(GameObject item)
            {
                OnChanging();
                AddItem(item);
                OnChanged();
            }

            /// <summary>
            /// Removes items one at a time from a snapshot, so each raises its own removal
            /// callbacks.
            /// </summary>
            public void Clear()
            {
                if (_size > 0)
                {
                    OnChanging();

                    foreach (GameObject item in list.Take(_size).ToArray())
                    {
                        RemoveItem(item);
                    }

                    OnChanged();
                }
            }

            public bool Contains(GameObject item)
            {
                return IndexOf(item) >= 0;
            }

            public void CopyTo(GameObject[] array, int arrayIndex)
            {
                Array.Copy(list, 0, array, arrayIndex, _size);
            }

            public int Count
            {
                get
                {
                    return _size;
                }
            }

            public bool Remove(GameObject item)
            {
                if (!raiseChange || Contains(item))
                {
                    OnChanging();
                    RemoveItem(item);
                    OnChanged();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The enumerator reads by index against the live Count with no modification check, so
            /// changing the list during enumeration does not throw.
            /// </summary>
            IEnumerator<GameObject> IEnumerable<GameObject>.GetEnumerator()
            {
                return new ObservableGameObjectEnumerator(this);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return new ObservableGameObjectEnumerator(this);
            }

            private bool RemoveItem(GameObject item)
            {
                int index = CheckIndex(item, 0, _size);
                if (index != -1)
                {
                    RemoveAt(index);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Appends without raising Changing or Changed, which the callers add around it; only
            /// the new last item is renumbered.
            /// </summary>
            private bool AddItem(GameObject item)
            {
                OnBeforeItemAdded(item, _size);

                if (_size == list.Length)
                {
                    EnsureCapacity(_size + 1);
                }

                list[_size++] = item;

                OnItemAdded(item, _size - 1);
                return true;
            }

            /// <summary>
            /// childIndex is renumbered before base.OnItemAdded reaches the owning GameObject, so
            /// both indices are current when its callbacks raise events.
            /// </summary>
            protected override void OnItemAdded(GameObject item, int index)
            {
                for (int i = index; i < _size; i++)
                {
                    if (list[i] != null)
                    {
                        list[i].childIndex = i;
                    }
                }

                base.OnItemAdded(item, index);

                if (ItemAdded != null)
                {
                    ItemAdded(new IndexedGameObjectListItemArgs() { Item = item, Index = index });
                }
            }

            protected override void OnItemRemoved(GameObject item, int index)
            {
                for (int i = index; i < _size; i++)
                {
                    if (list[i] != null)
                    {
                        list[i].childIndex = i;
                    }
                }

                base.OnItemRemoved(item, index);

                if (ItemRemoved != null)
                {
                    ItemRemoved(new IndexedGameObjectListItemArgs() { Item = item, Index = index });
                }
            }

            protected override void OnBeforeItemAdded(GameObject item, int index)
            {
                base.OnBeforeItemAdded(item, index);

                if (BeforeItemAdded != null)
                {
                    BeforeItemAdded(new IndexedGameObjectListItemArgs() { Item = item, Index = index });
                }
            }

            protected override void OnBeforeItemRemoved(GameObject item, int index)
            {
                base.OnBeforeItemRemoved(item, index);

                if (BeforeItemRemoved != null)
                {
                    BeforeItemRemoved(new IndexedGameObjectListItemArgs() { Item = item, Index = index });
                }
            }

            protected virtual void OnChanging()
            {
                if (raiseChange && changingEvent != null)
                {
                    changingEvent();
                }
            }

            protected virtual void OnChanged()
            {
                if (raiseChange && changedEvent != null)
                {
                    changedEvent();
                }
            }

            public event IndexedGameObjectListItemDelegate ItemAdded;
            public event IndexedGameObjectListItemDelegate ItemRemoved;
            public event IndexedGameObjectListItemDelegate BeforeItemAdded;
            public event IndexedGameObjectListItemDelegate BeforeItemRemoved;

            /// <summary>
            /// Adding any handler turns raiseChange on; removing one recomputes it from both
            /// delegates.
            /// </summary>
            public event Action Changing
            {
                add
                {
                    changingEvent += value;
                    raiseChange = true;
                }
                remove
                {
                    changingEvent -= value;
                    raiseChange = changingEvent != null || changedEvent != null;
                }
            }

            public event Action Changed
            {
                add
                {
                    changedEvent += value;
                    raiseChange = true;
                }
                remove
                {
                    changedEvent -= value;
                    raiseChange = changingEvent != null || changedEvent != null;
                }
            }

            bool ICollection<GameObject>.IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Arrays report false here.
            /// </summary>
            bool IList.IsReadOnly
            {
                get
                {
                    return ((IList)list).IsReadOnly;
                }
            }

            bool IList.IsFixedSize
            {
                get
                {
                    return false;
                }
            }

            object ICollection.SyncRoot
            {
                get
                {
                    return ((ICollection)list).SyncRoot;
                }
            }

            bool ICollection.IsSynchronized
            {
                get
                {
                    return ((ICollection)list).IsSynchronized;
                }
            }

            object IList.this[int index]
            {
                get
                {
                    return list[index];
                }
                set
                {
                    if (index < _size)
                    {
                        SetValueAtIndex(value as GameObject, index);
                    }
                }
            }

            /// <summary>
            /// A value that is not a GameObject is appended as null; the return value is the new
            /// last index.
            /// </summary>
            int IList.Add(object value)
            {
                OnChanging();
                AddItem(value as GameObject);
                OnChanged();
                return _size - 1;
            }

            bool IList.Contains(object value)
            {
                return Contains(value as GameObject);
            }

            int IList.IndexOf(object value)
            {
                return IndexOf(value as GameObject);
            }

            void IList.Insert(int index, object value)
            {
                Insert(index, value as GameObject);
            }

            void IList.Remove(object value)
            {
                Remove(value as GameObject);
            }

            void ICollection.CopyTo(Array array, int index)
            {
                CopyTo(array as GameObject[], index);
            }

            /// <summary>
            /// Grows to 4 from empty and doubles after that, or straight to min if that is larger:
            /// 4, 8, 16.
            /// </summary>
            private void EnsureCapacity(int min)
            {
                if (list.Length < min)
                {
                    int newCapacity = list.Length == 0 ? _defaultCapacity : list.Length * 2;
                    if (newCapacity < min)
                    {
                        newCapacity = min;
                    }

                    Capacity = newCapacity;
                }
            }

            /// <summary>
            /// Copies the live items into a new array; a capacity of zero returns to the shared
            /// empty array.
            /// </summary>
            private int Capacity
            {
                get
                {
                    return list.Length;
                }
                set
                {
                    if (value != list.Length)
                    {
                        if (value > 0)
                        {
                            GameObject[] newList = new GameObject[value];
                            if (_size > 0)
                            {
                                Array.Copy(list, 0, newList, 0, _size);
                            }
                            list = newList;
                        }
                        else
                        {
                            list = _emptyArray;
                        }
                    }
                }
            }

            /// <summary>
            /// Struct enumerator; index -1 means before the first item, and MoveNext compares
            /// against the live Count.
            /// </summary>
            private struct ObservableGameObjectEnumerator : IEnumerator<GameObject>, IEnumerator, IDisposable
            {
                public int index;
                private ObservableGameObjectList list;

                public ObservableGameObjectEnumerator(ObservableGameObjectList list)
                {
                    index = -1;
                    this.list = list;
                }

                public GameObject Current
                {
                    get
                    {
                        return list[index];
                    }
                }

                public void Dispose()
                {
                }

                object IEnumerator.Current
                {
                    get
                    {
                        return list[index];
                    }
                }

                public bool MoveNext()
                {
                    index++;
                    return index < list.Count;
                }

                public void Reset()
                {
                    index = -1;
                }
            }
        }

        /// <summary>
        /// Persisted object flags, stored in two bytes.
        /// </summary>
        [Flags]
        public enum FlagsType : ushort
        {
            /// <summary>
            /// Bits read in this file: EditorOnly, CanSave, KeepOnLoad, Pooled, IsSceneRoot,
            /// Pickable and Unordered; a new object starts with CanSave alone.
            /// </summary>
            EditorOnly = 1,
            CanSave = 2,
            KeepOnLoad = 4,
            Pooled = 8,
            IsSceneRoot = 16,
            Pickable = 32,
            Unordered = 64,
            DontSave = 128,
            HideInExplorer = 256,
            KeepAlive = 512,
            Serial = 1024,
        }

        /// <summary>
        /// Frame for Translate and Rotate: World applies values as given, and Object takes them
        /// along the object's own axes.
        /// </summary>
        public enum Space
        {
            World = 0,
            Object = 1,
        }

        /// <summary>
        /// Runtime lifecycle state, changed only through SetStatus, which raises no events, or fast
        /// access. Created, Started and PostStarted are reached in that order, and Active is
        /// derived by UpdateActive. Destroyed blocks further create and destroy passes,
        /// SuspendCreate holds OnCreate back until FinishCreate, and Rooted marks objects attached
        /// below a rooted parent or a scene root.
        /// </summary>
        [Flags]
        public enum StatusFlags : short
        {
            Enabled = 1,
            Locked = 2,
            Active = 4,
            Started = 8,
            PostStarted = 16,
            Created = 32,
            Destroyed = 64,
            SuspendCreate = 128,
            Rooted = 256,
            Untemplated = 512,
            NotEditable = 1024,
            PersistentCreation = 2048,
            Hidden = 4096,
            RenderingDisabled = 8192,
        }
    }
}
