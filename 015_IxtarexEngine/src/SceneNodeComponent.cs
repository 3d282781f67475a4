/*
 * Wraps a native scene-node component object that is created and driven through P/Invoke calls
 * into "nativeengine", and exposes its binding, activation, bounds, rendering layer and render
 * registration to managed code. The constructor creates the native object, sets its owner to the
 * GameObject's native handle, binds it to a given or a new scene node, and then deactivates it.
 * Every wrapper call made after construction gets the handle from INativeReference.Self, which
 * throws once the handle is zero. After each binding, the native user data is wrapped into
 * userData, which backs UserData, CullMode and the layer check. Dispose raises Disposing and then
 * destroys the native object when autoDestroy is set.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    public abstract class SceneNodeComponent : Component, IColladaNodeComponent, IRenderLayerable, System.IDisposable, INativeReference
    {
        /// <summary>
        /// The enum is passed by value to the native RegisterForRendering, so the integers matter:
        /// Solid is 0, TransformFeedback 11, Count 12 and Unknown 13, and inserting or reordering
        /// members changes what the native side receives.
        /// </summary>
        public enum RenderPass : int
        {
            Solid,                // Solide simple
            AlphaTest,
            Transparent,
            Camera,               // Rendu dans la texture d'une camera
            Light,                // Objet eclaire
            SkyBox,
            Automatic,
            ShadowVolume,
            Shadow,
            ShadowCaster,
            PreRender,
            TransformFeedback,
            Count,
            Unknown
        };

        /// <summary>
        /// All imports use the Cdecl convention, and self is the handle that
        /// SceneNodeComponent_Construct returns.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_Destruct(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr SceneNodeComponent_Construct();
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_BindToExistingSceneNode_private(System.IntPtr self, System.IntPtr sceneNode);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_BindToNewSceneNode_private(System.IntPtr self, System.IntPtr gameObject);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_SetupRenderProxy_private(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_Activate_private(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_Deactivate_private(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr SceneNodeComponent_GetSceneNode_private(System.IntPtr self);
        /// <summary>
        /// The bounding-box functions return nothing and write into a caller-owned AxisBox3 through
        /// the ret pointer.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_GetLocalBoundingBox(System.IntPtr self, System.IntPtr ret);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_GetWorldBoundingBox_private(System.IntPtr self, System.IntPtr ret);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_SetRenderingLayer(System.IntPtr self, [MarshalAs(UnmanagedType.I4)] int value);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int SceneNodeComponent_GetRenderingLayer(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr SceneNodeComponent_GetUserData_private(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_SetOwner_private(System.IntPtr self, System.IntPtr gameObjectOwner);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void SceneNodeComponent_RegisterForRendering(System.IntPtr self, Int32 partIdx, System.IntPtr material, SceneNodeComponent.RenderPass renderPass, System.IntPtr absPos, Int32 layer);

        /// <summary>
        /// Stays null until BindToNode finishes, so members that read it without a check throw
        /// before the first binding.
        /// </summary>
        protected SceneNodeUserData userData;

        /// <summary>
        /// When false, CloseHandle leaves the native object alone and InitSelf suppresses the
        /// finalizer.
        /// </summary>
        bool autoDestroy = true;

        /// <summary>
        /// Create a SceneNodeComponent and bind it to the specified existing scene node. This is an internal function you are not supposed to use.
        /// </summary>
        /// <param name="sceneNode">Pointer to the scene node to bind to.</param>
        public SceneNodeComponent(System.IntPtr sceneNode)
        {
            // Must come first, because the owner setter and BindToNode read Self, which throws
            // while the handle is still zero.
            ConstructNative();
            Owner_private = ((INativeReference)GameObject).Self;
            BindToNode(sceneNode);
            // Leaves the native side inactive after binding, so it does nothing until OnActivate
            // is called.
            OnDeactivate();
        }

        public virtual bool IsRenderable { get { return true; } }

        protected override void OnCreate()
        {
            base.OnCreate();
            // A render proxy is set up only when the component is renderable and the render thread
            // is enabled; if either is false, no proxy is created.
            if (IsRenderable && GameApplication.RenderThreadEnabled)
            {
                SetupRenderProxy_private();
            }
        }

        public override void OnActivate()
        {
            Activate_private();
        }

        public override void OnDeactivate()
        {
            Deactivate_private();
        }

        internal bool HasSceneNode(System.IntPtr sceneNode)
        {
            // Compares raw native pointers, so the result is true only for the very node this
            // component is bound to.
            return GetSceneNode_private() == sceneNode;
        }

        /// <summary>
        /// Binds this component to the given neutral node. You're not supposed to use this, it's an internal function.
        /// </summary>
        /// <param name="node">A pointer to a framework neutral scene node, or zero to create a new one.</param>
        public virtual void BindToNode(System.IntPtr node)
        {
            // Create and bind scene node
            if (node != System.IntPtr.Zero)
            {
                BindToExistingSceneNode_private(node);
            }
            else
            {
                // A zero node makes the native side create a new scene node for the GameObject's
                // native handle.
                BindToNewSceneNode_private(((INativeReference)GameObject).Self);
            }

            // Raised before userData is refreshed, with null event args, so handlers still see the
            // previous userData, which is null on the first binding.
            if (SceneNodeBound != null)
                SceneNodeBound(this, null);
            userData = SceneNodeUserData.FromHandle(UserData_private);
        }

        bool IRenderLayerable.HasEffectiveRenderLayer(int renderLayer)
        {
            // Layers on the node replace the GameObject's: if the node holds only layer 2, a query
            // for layer 3 returns false even when the GameObject has layer 3. Without node layers,
            // the GameObject decides.
            if (userData != null && userData.GetLayerCount() > 0)
                return userData.HasLayer(renderLayer);
            else
                return GameObject.HasEffectiveRenderLayer(renderLayer);
        }

        public SceneNodeUserData UserData
        {
            get { return userData; }
        }

        /// <summary>
        /// Gets or sets the culling method for this component.
        /// </summary>
        [Browsable(false), TemplateIgnore(true)]
        public SceneNodeCullMode CullMode
        {
            // Has no null check, so it throws NullReferenceException before BindToNode has run.
            get { return userData.CullMode; }
            set { userData.CullMode = value; }
        }

        public virtual AxisBox3 WorldBoundingBox
        {
            get
            {
                return WorldBoundingBox_private;
            }
        }

        public System.IntPtr SceneNode
        {
            get
            {
                // Queried from native on each read; the value is not cached.
                return GetSceneNode_private();
            }
        }

        // Event is thrown when the user scene is bound to the component.
        public event EventHandler SceneNodeBound;

        [TemplateIgnore(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // Zero means ConstructNative has not run yet or CloseHandle has cleared the
                // handle, so each wrapped native call fails with ObjectDisposedException.
                if ( self == System.IntPtr.Zero )
                    throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        // ==== Destructor, IDispose pattern ===========
        protected event System.Action Disposing;

        [TemplateIgnore(true)]
        System.IntPtr self;
        bool disposed;

        /// <summary>
        /// Records the native handle and whether this object owns it; a non-owned handle is never
        /// destroyed here, and finalization is suppressed for it.
        /// </summary>
        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle()
        {
            // With autoDestroy false, the handle is kept, so Self still returns it after Dispose.
            if (self != System.IntPtr.Zero && this.autoDestroy)
            {
                SceneNodeComponent_Destruct(self);
                self = System.IntPtr.Zero;
            }
        }

        void System.IDisposable.Dispose()
        {
            // Suppressing finalization after a real dispose stops the finalizer's warning.
            Dispose2(true);
            System.GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((System.IDisposable)this).Dispose();
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. Disposing is raised only when disposing
        /// is true, while CloseHandle runs in both cases.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                        Disposing();
                }

                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only for objects that own their handle and were never disposed, and it only prints
        /// a warning.
        /// </summary>
        ~SceneNodeComponent()
        {
            System.Console.WriteLine("WARNING: Object of type SceneNodeComponent was not disposed");
        }

        /// <summary>
        /// Virtual so that subclasses can create their own native object; the constructor calls it
        /// before any other native call.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(SceneNodeComponent_Construct(), true);
        }

        protected void BindToExistingSceneNode_private(System.IntPtr sceneNode)
        {
            SceneNodeComponent_BindToExistingSceneNode_private(((INativeReference)this).Self, sceneNode);
        }

        protected void BindToNewSceneNode_private(System.IntPtr gameObject)
        {
            SceneNodeComponent_BindToNewSceneNode_private(((INativeReference)this).Self, gameObject);
        }

        protected void SetupRenderProxy_private()
        {
            SceneNodeComponent_SetupRenderProxy_private(((INativeReference)this).Self);
        }

        protected void Activate_private()
        {
            SceneNodeComponent_Activate_private(((INativeReference)this).Self);
        }

        protected void Deactivate_private()
        {
            SceneNodeComponent_Deactivate_private(((INativeReference)this).Self);
        }

        protected System.IntPtr GetSceneNode_private()
        {
            return SceneNodeComponent_GetSceneNode_private(((INativeReference)this).Self);
        }

        public void RegisterForRendering(int partIdx, System.IntPtr material, SceneNodeComponent.RenderPass renderPass, Vector3 absPos, int layer)
        {
            unsafe
            {
                // absPos is a by-value parameter, so its address stays valid only for the duration
                // of this call.
                SceneNodeComponent_RegisterForRendering(((INativeReference)this).Self, partIdx, material, renderPass, new System.IntPtr(&absPos), layer);
            }
        }

        public AxisBox3 LocalBoundingBox
        {
            get
            {
                unsafe
                {
                    // Starts zeroed and is filled in by the native side through its address.
                    AxisBox3 ret = new AxisBox3();
                    SceneNodeComponent_GetLocalBoundingBox(((INativeReference)this).Self, new System.IntPtr(&ret));
                    return ret;
                }
            }
        }

        protected AxisBox3 WorldBoundingBox_private
        {
            get
            {
                unsafe
                {
                    AxisBox3 ret = new AxisBox3();
                    SceneNodeComponent_GetWorldBoundingBox_private(((INativeReference)this).Self, new System.IntPtr(&ret));
                    return ret;
                }
            }
        }

        /// <summary>
        /// Rendering layer.
        /// Layers are useful to disable/enable groups of rendered objects.
        /// </summary>
        public int RenderingLayer
        {
            get
            {
                // Read from and written to native on each access; no managed copy is kept.
                return SceneNodeComponent_GetRenderingLayer(((INativeReference)this).Self);
            }
            set
            {
                SceneNodeComponent_SetRenderingLayer(((INativeReference)this).Self, value);
            }
        }

        protected System.IntPtr UserData_private
        {
            get
            {
                return SceneNodeComponent_GetUserData_private(((INativeReference)this).Self);
            }
        }

        protected System.IntPtr Owner_private
        {
            // Set-only; the constructor uses it to attach the GameObject's native handle before
            // binding.
            set
            {
                SceneNodeComponent_SetOwner_private(((INativeReference)this).Self, value);
            }
        }

        /// <summary>
        /// The native scene node, as INativeReference.Self gives it.
        /// </summary>
        protected internal IntPtr Self => ((INativeReference)this).Self;

        #region FastAccess
        /// <summary>
        /// Where the scene node components look up the tokens of their base classes. This class
        /// adds no fast access members, so its lookup is Component's, at the same level.
        /// </summary>
        protected static int GetSceneNodeFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // Hands the lookup to Component at the unchanged level.
            return GetFastTokenAtLevel(fastTokenKey, level);
        }
        #endregion
    }
}
