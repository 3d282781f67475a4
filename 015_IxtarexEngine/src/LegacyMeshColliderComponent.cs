using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Native-backed collider: the native object is created in every constructor and must be
	/// disposed explicitly.
	/// </summary>
	[Component("Physics/Legacy/Legacy Mesh Collider", false)]
	public class LegacyMeshColliderComponent : LegacyColliderComponent, IDisposable, INativeReference
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public LegacyMeshColliderComponent():
			this(true)
		{
		}
		
		/// <summary>
		/// Constructor that initializes the collider mesh with the game object own MeshComponent
		/// </summary>
		/// <param name="initWithGameObjectMesh">Whether engine should initialize collider mesh with game object own mesh</param>
		public LegacyMeshColliderComponent(bool initWithGameObjectMesh)
		{
			// handle the pointer
			ConstructNative();
			// With false, Mesh stays null and no Disposing handler is attached, so the caller must
			// set up the mesh itself.
			if(initWithGameObjectMesh){
				InitWithGameObjectMesh();
			}
		}

		/// <summary>
		/// A game object with no MeshComponent leaves Mesh null, and line tests then always return
		/// no collision.
		/// </summary>
		protected void InitWithGameObjectMesh()
		{
			this.Mesh = this.GameObject.GetComponent<MeshComponent>();
			if (this.Mesh != null)
			{
				// update the position of the node
				BindToSceneNode(this.Mesh);
				// attach events to set the proper bind point for node.
				this.Mesh.SceneNodeBound += new System.EventHandler(mesh_SceneNodeBound);
			}
			
			// Subscribed even when Mesh is null; the handler checks for null before detaching.
			this.Disposing += new System.Action(this_Disposing);
		}

		/// <summary>
		/// Mesh component constructor.
		/// </summary>
		/// <param name="mesh">The mesh component used for the collider.</param>
		public LegacyMeshColliderComponent(MeshComponent mesh)
		{
			// handle the pointer
			ConstructNative();
			
			// The mesh must not be null here, since it is dereferenced for binding and for the
			// event.
			this.Mesh = mesh;

			// update the position of the node
			BindToSceneNode(mesh);

			// attach events to set the proper bind point for node.
			mesh.SceneNodeBound += new System.EventHandler(mesh_SceneNodeBound);
			
			this.Disposing += new System.Action(this_Disposing);
		}

		/// <summary>
		/// The disposing event handler.
		/// </summary>
		private void this_Disposing()
		{
			// detach the events
			if(this.Mesh != null)
				this.Mesh.SceneNodeBound -= new System.EventHandler(mesh_SceneNodeBound);
		}

		/// <summary>
		/// Set wether or not the collider mesh is renderable
		/// </summary>
		/// <param name="b"></param>
		public void SetRenderable(bool b)
		{
			// Throws when Mesh is null.
			this.Mesh.SetRenderable(b);
		}

		/// <summary>
		/// Binds to mesh scene node.
		/// </summary>
		/// <param name="mesh">The mesh</param>
		private void BindToSceneNode(MeshComponent mesh)
		{
			// Binds to this.Mesh's scene node but takes the game object from the argument, so
			// callers pass this.Mesh to keep them matched.
			BindToSceneNode_private(this.Mesh.SceneNode, ((INativeReference)mesh.GameObject).Self);
		}

		/// <summary>
		/// mesh scene node bound event. Updates scene node binding
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The event args</param>
		void mesh_SceneNodeBound(object sender, EventArgs e)
		{
			// Rebinds whenever the mesh gets a new scene node, so the native collider follows the
			// current node.
			BindToSceneNode(this.Mesh);
		}

		/// <summary>
		/// Determine if this mesh component can be used for collider.
		/// </summary>
		/// <param name="mesh">Mesh to be used for collider.</param>
		/// <returns>True if this mesh component can be used for collider.</returns>
		public static bool CanCreateFrom(MeshComponent mesh)
		{
			return CanCreateFrom_private(mesh.SceneNode);
		}

		/// <summary>
		/// Collides the mesh collider with a line, and returns the collision result.
		/// </summary>
		/// <param name="line">The line to collide with.</param>
		/// <returns>CollisionResult</returns>
		public override CollisionResult CollideWithLine(Line3 line)
		{
			// Inactive meshes are skipped unless AllowDisabledMeshCollision is set.
			if (this.Mesh != null && (this.AllowDisabledMeshCollision || this.Mesh.Active))
			{
				Vector3 collisionPoint = Vector3.Zero;
				Vector3 collisionNormal = Vector3.Zero;
				Vector3 nearestVertex = Vector3.Zero;

				// The out vectors are stack locals, so taking their address needs no pinning;
				// native code writes them only during the call.
				unsafe
				{
					Vector3* collisionPointPtr = &collisionPoint;
					Vector3* collisionNormalPtr = &collisionNormal;
					Vector3* nearestVertexPtr = &nearestVertex;
					// The outputs are read only when native code reports a hit; otherwise the zero
					// defaults are ignored.
					if (CollideWithLine_private(line, (System.IntPtr)collisionPointPtr, (System.IntPtr)collisionNormalPtr, (System.IntPtr)nearestVertexPtr))
						return new CollisionResult()
						{
							Collided = true,
							CollisionPoint = collisionPoint,
							CollisionNormal = collisionNormal,
							NearestVertex = nearestVertex,
							Collider = this
						};
				}
			}

			return CollisionResult.False;
		}

		/// <summary>
		/// Collides the mesh collider with a line, and returns the mesh vertex nearest to the collision.
		/// </summary>
		/// <param name="line">The line to collide with.</param>
		/// <returns>The nearest vertex, or Vector3.Zero if there is no collision.</returns>
		public Vector3 GetNearestVertex(Line3 line)
		{
			Vector3 collisionPoint = Vector3.Zero;
			Vector3 collisionNormal = Vector3.Zero;
			Vector3 nearestVertex = Vector3.Zero;
			unsafe
			{
				Vector3* collisionPointPtr = &collisionPoint;
				Vector3* collisionNormalPtr = &collisionNormal;
				Vector3* nearestVertexPtr = &nearestVertex;

				// Unlike CollideWithLine, this does no null or active check on the mesh.
				if (CollideWithLine_private(line, (System.IntPtr)collisionPointPtr, (System.IntPtr)collisionNormalPtr, (System.IntPtr)nearestVertexPtr))
					return nearestVertex;
			}

			// A real vertex at the origin cannot be told apart from a miss.
			return Vector3.Zero;
		}

		public MeshComponent Mesh
		{
			get;
			protected set;
		}
		
		public bool AllowDisabledMeshCollision
		{
			get;
			set;
		}

		#region Native

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LegacyMeshColliderComponent_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		extern static void LegacyMeshColliderComponent_Destruct(System.IntPtr self);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LegacyMeshColliderComponent_Construct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		extern static System.IntPtr LegacyMeshColliderComponent_Construct();

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LegacyMeshColliderComponent_BindToSceneNode_private", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		extern static void LegacyMeshColliderComponent_BindToSceneNode_private(System.IntPtr self, System.IntPtr meshNode, System.IntPtr gameObject);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LegacyMeshColliderComponent_CanCreateFrom_private", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		extern static bool LegacyMeshColliderComponent_CanCreateFrom_private(System.IntPtr sceneNode);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LegacyMeshColliderComponent_CollideWithLine_private", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		extern static bool LegacyMeshColliderComponent_CollideWithLine_private(System.IntPtr self, System.IntPtr line, System.IntPtr o_collisionPoint, System.IntPtr o_collisionNormal, System.IntPtr o_nearestVertex);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LegacyMeshColliderComponent_GetPickable", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		extern static bool LegacyMeshColliderComponent_GetPickable(System.IntPtr self);

		[System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "LegacyMeshColliderComponent_SetPickable", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		extern static void LegacyMeshColliderComponent_SetPickable(System.IntPtr self, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pickable);

		// By default, engine frees native memory when CLR object is garbage collected.
		// Set autoDestroy = false if this native object is a member of another native object which CLR object will free the native memory.
		[Ixtarex.Templates.TemplateIgnore(true)]
		System.IntPtr INativeReference.Self
		{
			get
			{
				// A zero handle means the object has been disposed or was never constructed, and
				// any native call would use an invalid pointer.
				if (this.self == System.IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return this.self;
			}
		}
		[Ixtarex.Templates.TemplateIgnore(true)]
		global::System.IntPtr self;

		protected event System.Action Disposing = null;

		protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
		{
			this.self = _self;
			this.autoDestroy = autoDestroy;
			// A native object owned by another native object must not be finalized or destroyed
			// here; its owner frees it.
			if (!autoDestroy)
				System.GC.SuppressFinalize(this);
		}

		void CloseHandle()
		{
			// Guarded so repeated calls and non-owned handles never destroy the native object
			// twice.
			if(this.self != System.IntPtr.Zero && autoDestroy)
			{
				LegacyMeshColliderComponent_Destruct(self);
				// Clearing the handle makes later Self access throw instead of passing a freed
				// pointer.
				self = System.IntPtr.Zero;
			}
		}
		
		void IDisposable.Dispose()
		{
			this.Dispose2(true);
			System.GC.SuppressFinalize(this);
		}
		
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}
		
		/// <summary>
		/// Disposing handlers run only on explicit disposal, but the native handle is closed in
		/// both cases.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					var d = this.Disposing;
					if (d != null)
						d();
				}
				CloseHandle();
				this.disposed = true;
			}
		}
		
		~LegacyMeshColliderComponent()
		{
			// The finalizer only warns and does not free native memory, so an undisposed collider
			// leaks its native object.
			System.Console.WriteLine("WARNING: Object of type LegacyMeshColliderComponent was not disposed");
		}

		private bool disposed = false;
		private bool autoDestroy = true;

		protected virtual void ConstructNative()
		{
			InitSelf(LegacyMeshColliderComponent_Construct());
		}

		protected void BindToSceneNode_private(global::System.IntPtr meshNode, System.IntPtr gameObject)
		{
			LegacyMeshColliderComponent_BindToSceneNode_private(((INativeReference)this).Self, meshNode, gameObject);
		}

		protected static bool CanCreateFrom_private(global::System.IntPtr sceneNode)
		{
			return LegacyMeshColliderComponent_CanCreateFrom_private(sceneNode);
		}

		protected bool CollideWithLine_private(Line3 line, global::System.IntPtr o_collisionPoint, global::System.IntPtr o_collisionNormal, global::System.IntPtr o_nearestVertex)
		{
			global::System.IntPtr linePtr;
			// line is a by-value copy on this frame, so its address stays valid for the
			// synchronous native call.
			unsafe { linePtr = new global::System.IntPtr(&line); }
			return LegacyMeshColliderComponent_CollideWithLine_private(((INativeReference)this).Self, linePtr, o_collisionPoint, o_collisionNormal, o_nearestVertex);
		}
		
		#endregion

		public bool Pickable
		{
			get
			{
				return LegacyMeshColliderComponent_GetPickable(((INativeReference)this).Self);
			}
			set
			{
				LegacyMeshColliderComponent_SetPickable(((INativeReference)this).Self, value);
			}
		}
	}
}
