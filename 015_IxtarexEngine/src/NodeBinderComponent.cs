/*
 * Moves child nodes of a game object so they follow weighted anchor objects found under its
 * parent, with the binding setup read from a native component. At creation, one entry per native
 * node binding is resolved to a child by name; UpdateBindings, run on start and on Changed events
 * after start, looks up anchors under the parent by uid or name each time the parent reference
 * changes. Each render pass sets every bound node's world position and rotation to the weighted
 * blend of its active anchors and disables it when none are active. The native handle is created
 * in the constructor, read through INativeReference.Self, and freed through Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.ComponentModel;

using Ixtarex.Aspects;
using Ixtarex.Logs;
using Ixtarex.Util;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    [Component("Graphics/Node Binder", true)]
    [KeepInHeadlessMode(false)]
    public class NodeBinderComponent : Component, IDisposable, INativeReference, IFastAccess
    {
        // Temporary structure used to keep additional information related to node data
        private struct BindingData
        {
            public GameObject Anchor;
            /// <summary>
            /// Native weight of the binding; only entries with a weight above zero are stored.
            /// </summary>
            public float Weight;
        }

        // Temporary structure used to keep additional information related to data
        private struct NodeBinding
        {
            public GameObject Node;
            public List<BindingData> Bindings;
        }

        /// <summary>
        /// One entry per native node binding, in native index order, so index i here matches
        /// bindingIndex i in the native calls.
        /// </summary>
        private List<NodeBinding> bindings = new List<NodeBinding>();

        /// <summary>
        /// Parent that anchors were last resolved against; UpdateBindings compares it to the
        /// current parent to avoid resolving again.
        /// </summary>
        private GameObject savedParent = null;

        private static Dictionary<FastTokenKey, Int32> __FastAccessMap;

        /// <summary>
        /// The native object is built at once from the game object's native handle, so GameObject
        /// must already be usable during construction.
        /// </summary>
        public NodeBinderComponent()
            : base()
        {
            ConstructNative(((INativeReference)GameObject).Self);
        }

        /// <summary>
        /// Only creates the node list; anchors are filled in later by UpdateBindings.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            GameObject.Changed += OnGameObjectChanged;

            // Reserves room for the whole native binding count before adding the entries.
            bindings.Capacity = GetNumberOfNodeBindings_private();

            for (int n = 0; n < GetNumberOfNodeBindings_private(); ++n)
            {
                string name = GetNodeBindingName_private(n);

                GameObject nodeObject = GameObject.GetChildByName(name, true);

                // A missing child gets a null Bindings list; every later use checks Node first (or
                // uses ?.), so the null list is never touched.
                NodeBinding nodeBinding = new NodeBinding()
                {
                    Node = nodeObject,
                    Bindings = (nodeObject != null) ? new List<BindingData>(GetNumberOfBindingData_private(n)) : null
                };

                bindings.Add(nodeBinding);
            }                       
        }

        public override void OnStart()
        {
            base.OnStart();

            UpdateBindings();
        }       

        /// <summary>
        /// Position is the weight-averaged world position of the active anchors; rotation is built
        /// by a running slerp.
        /// </summary>
        public override void OnRender(RenderInfo renderInfo)
        {
            base.OnRender(renderInfo);

            for (int i = 0; i < bindings.Count; ++i)
            {
                // Node != null implies Bindings != null, as set up in OnCreate.
                if (bindings[i].Node != null && bindings[i].Bindings.Count > 0)
                {                    
                    // blending in world space
                    Vector3 position = Vector3.Zero;
                    Quaternion rotation = Quaternion.Identity;
                    float weightsum = 0;

                    for(int j = 0; j < bindings[i].Bindings.Count; ++j)
                    {
                        if (bindings[i].Bindings[j].Anchor.Active)
                        {
                            position += bindings[i].Bindings[j].Anchor.WorldPosition * bindings[i].Bindings[j].Weight;
                            weightsum += bindings[i].Bindings[j].Weight;

                            // A slerp with t = weight / running sum keeps a weighted blend: with
                            // weights 1 then 3, the first active anchor gets t = 1 and is taken
                            // whole, the second gets t = 0.75.
                            rotation = Quaternion.Slerp(rotation, bindings[i].Bindings[j].Anchor.WorldRotation, bindings[i].Bindings[j].Weight / weightsum);
                        }
                    }

                    // With no active anchor the node keeps its last pose, and the line below
                    // disables it.
                    if (weightsum > 0)
                    {
                        bindings[i].Node.WorldPosition = position / weightsum;
                        bindings[i].Node.WorldRotation = rotation;
                    }

                    bindings[i].Node.Enabled = weightsum > 0;
                }
            }
        }

        /// <summary>
        /// Empties the anchor lists and forgets the saved parent, so the next OnStart resolves the
        /// anchors from scratch.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            for (int i = 0; i < bindings.Count; ++i)
            {
                bindings[i].Bindings?.Clear();
            }

            savedParent = null;
        }

        /// <summary>
        /// Unsubscribes from Changed to undo the subscription in OnCreate.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            GameObject.Changed -= OnGameObjectChanged;
            bindings.Clear();
        }

        /// <summary>
        /// Resolves anchors only when the parent reference differs from savedParent; with no parent
        /// nothing is added, but the null is still saved.
        /// </summary>
        private void UpdateBindings()
        {
            // The object casts force a reference comparison, bypassing any == overload on
            // GameObject.
            if ((object)GameObject.Parent != (object)savedParent)
            {
                savedParent = GameObject.Parent;

                if (savedParent != null)
                {
                    for (int i = 0; i < bindings.Count; ++i)
                    {
                        if (bindings[i].Node != null)
                        {
                            for (int j = 0; j < GetNumberOfBindingData_private(i); ++j)
                            {
                                // Inactive or non-positive-weight entries are skipped, so each
                                // stored weight is above zero and OnRender's weight sum can only
                                // grow.
                                if( GetBindingDataActive_private(i, j) && GetBindingDataWeight_private(i, j) > 0)
                                {
                                    String url = GetBindingDataURL(i, j);

                                    GameObject par = savedParent.GetChildByUid(url, true);

                                    // Falls back to a name lookup with "-node" removed from the
                                    // URL, e.g. "arm-node" becomes "arm".
                                    if (par == null)
                                    {
                                        par = savedParent.GetChildByName( url.Replace("-node", ""), true);
                                    }

                                    if (par != null)
                                    {
                                        // Anchors are appended to the node's list; nothing is
                                        // removed here.
                                        bindings[i].Bindings.Add(new BindingData()
                                        {
                                            Anchor = par,
                                            Weight = GetBindingDataWeight_private(i, j)
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }                      
        }

        /// <summary>
        /// Changed events are ignored until the component has started, so the first resolve happens
        /// in OnStart.
        /// </summary>
        private void OnGameObjectChanged(object sender, EventArgs e)
        {
            if (Started)
                UpdateBindings();
        }

        /// <summary>
        /// Wraps the native URL read.
        /// </summary>
        private string GetBindingDataURL(int bindingIndex, int dataIndex)
        {
            return GetBindingDataURL_private(bindingIndex, dataIndex);
        }  


		/// <summary>
		/// Native entry points for the component; each takes the native handle from
		/// INativeReference.Self first.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		private static extern bool NodeBinderComponent_GetBindingDataActive_private(IntPtr self, Int32 bindingIndex, Int32 dataIndex);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float NodeBinderComponent_GetBindingDataWeight_private(IntPtr self, Int32 bindingIndex, Int32 dataIndex);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NodeBinderComponent_GetBindingDataTag_private(IntPtr self, Int32 bindingIndex, Int32 dataIndex);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NodeBinderComponent_GetBindingDataURL_private(IntPtr self, Int32 bindingIndex, Int32 dataIndex);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 NodeBinderComponent_GetNumberOfBindingData_private(IntPtr self, Int32 index);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NodeBinderComponent_GetNodeBindingName_private(IntPtr self, Int32 index);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 NodeBinderComponent_GetNumberOfNodeBindings_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NodeBinderComponent_Construct(IntPtr gameObject);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NodeBinderComponent_Destruct(IntPtr self);

		/// <summary>
		/// Throws ObjectDisposedException once the handle has been zeroed, so every native wrapper
		/// below fails that way after disposal.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get {
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
				return self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// With autoDestroy false the native object is not destroyed here and the finalizer is
		/// suppressed.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destroys the native object only when this instance owns it, and zeroes the handle so it
		/// cannot be destroyed twice.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				NodeBinderComponent_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Runs once: the disposed flag makes repeat calls no-ops; Disposing fires only on an
		/// explicit Dispose, not from a finalizer path.
		/// </summary>
		protected virtual void Dispose2(Boolean disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					var e = Disposing;
					if (e != null)
						e();
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// The finalizer only writes a warning; the native object is freed only through Dispose.
		/// </summary>
		~NodeBinderComponent()
		{
			Console.WriteLine("WARNING: Object of type " + "NodeBinderComponent" + " was not disposed");
		}

		[TemplateIgnore(true)]
		private IntPtr self;

		private Boolean autoDestroy = true;
		private Boolean disposed = false;

		/// <summary>
		/// Called from the constructor; this instance owns and will destroy the native object.
		/// </summary>
		protected virtual void ConstructNative(IntPtr gameObject) => InitSelf(NodeBinderComponent_Construct(gameObject), true);

		protected Int32 GetNumberOfNodeBindings_private() => NodeBinderComponent_GetNumberOfNodeBindings_private(((INativeReference)this).Self);
		/// <summary>
		/// The native call returns a UTF-8 string pointer that the marshaler turns into a managed
		/// string.
		/// </summary>
		protected String GetNodeBindingName_private(Int32 index) { IntPtr self = ((INativeReference)this).Self; return (String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(NodeBinderComponent_GetNodeBindingName_private(self, index)); }
		protected Int32 GetNumberOfBindingData_private(Int32 index) => NodeBinderComponent_GetNumberOfBindingData_private(((INativeReference)this).Self, index);
		protected String GetBindingDataURL_private(Int32 bindingIndex, Int32 dataIndex) { IntPtr self = ((INativeReference)this).Self; return (String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(NodeBinderComponent_GetBindingDataURL_private(self, bindingIndex, dataIndex)); }
		protected String GetBindingDataTag_private(Int32 bindingIndex, Int32 dataIndex) { IntPtr self = ((INativeReference)this).Self; return (String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(NodeBinderComponent_GetBindingDataTag_private(self, bindingIndex, dataIndex)); }
		protected float GetBindingDataWeight_private(Int32 bindingIndex, Int32 dataIndex) => NodeBinderComponent_GetBindingDataWeight_private(((INativeReference)this).Self, bindingIndex, dataIndex);
		protected Boolean GetBindingDataActive_private(Int32 bindingIndex, Int32 dataIndex) => NodeBinderComponent_GetBindingDataActive_private(((INativeReference)this).Self, bindingIndex, dataIndex);

		/// <summary>
		/// Same level and token scheme as in NineSliceComponent, applied to this class's fields.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level > 0)
				base.SetFastValueAtLevel(token, level - 1, value);
			else
				switch (token)
				{
				// Token 7 is the Self property, which has no setter, so writes to it are ignored.
				case 7: break;
				case 1: this.bindings = (global::System.Collections.Generic.List<NodeBinding>)value; break;
				case 2: this.savedParent = (global::Ixtarex.Engine.GameObject)value; break;
				case 3: this.self = (global::System.IntPtr)value; break;
				case 4: this.Disposing = (global::System.Action)value; break;
				case 5: this.autoDestroy = (Boolean)value; break;
				case 6: this.disposed = (Boolean)value; break;
				default: throw new Ixtarex.Aspects.FastAccessException(token);
				}
		}
		/// <summary>
		/// Map of this class's field names to tokens 1 to 7; unknown keys fall back to Component
		/// with level + 1, and known ones get the level packed from bit 24 up.
		/// </summary>
		protected static Int32 GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, Int32 level)
		{
			if (__FastAccessMap == null)
				lock (typeof(global::Ixtarex.Engine.NodeBinderComponent))
                    if (__FastAccessMap == null)
                        __FastAccessMap = new Dictionary<FastTokenKey, Int32>(7) { { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NodeBinderComponent", "bindings"), 1 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NodeBinderComponent", "savedParent"), 2 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NodeBinderComponent", "self"), 3 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NodeBinderComponent", "Disposing"), 4 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NodeBinderComponent", "autoDestroy"), 5 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NodeBinderComponent", "disposed"), 6 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NodeBinderComponent", "Ixtarex.Engine.INativeReference.Self"), 7 } };
			int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = global::Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level +1);
			else
				token |= (level << 24);
			return token;
		}
	}
}
