/*
 * Holds at most one token in a slot object and manages what shows it. SetToken loads the token's
 * pickup template under the slot and scales it. It then builds a hidden flat collision quad whose
 * CustomSelector makes the slot pickable. An optional highlight effect is spawned on a
 * "HighlightHook" node, and an optional transition slides the pickup object from another slot into
 * place through scheduled steps. SetToken and each transition step share one lock. OnStop removes
 * the highlight, the collision mesh and the token.
 */
using Game.Components.Graphics._2D;
using static Game.Components.Graphics._3D.VertexUtils;
using Game.Components.Graphics.VFX;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Gameplay.Buildings.Utils
{
	[Component("Buildings/Utils/", false), KeepInHeadlessMode(false)]
    public class PickableTokenSlots : GameComponent
    {
		/// <summary>
		/// Delay passed to ScheduleUpdate between two transition steps.
		/// </summary>
		const double TRANSITION_INTERVAL = 0.05;
		const double TRANSITION_DURATION = 0.25;

		const string HOOK_NODE_NAME = "HighlightHook";
        const string COLLISION_OBJECT_NAME = "CollisionObjectForPickup";

        [FastAccess] public int Index { get; internal set; } = -1;
        /// <summary>
        /// Slot whose world position the pickup object starts from when SetToken is called with
        /// doTransition.
        /// </summary>
        [FastAccess] public PickableTokenSlots TransitionFrom { get; internal set; }
        /// <summary>
        /// Read only when a token's object is created, so a later change leaves the current pickup
        /// object as it is.
        /// </summary>
        [FastAccess] public float ScaleMult { get; set; } = 1;
        [FastAccess] public bool IsTaken => _token != null;
        [FastAccess] public bool IsHighlighted => _pickableHighlight != null;
        /// <summary>
        /// Built on first access and cached, so PickupArea components added afterwards are not
        /// listed.
        /// </summary>
        [FastAccess] public IEnumerable<PickupArea> Areas => _GetAreas();

        /// <summary>
        /// Taken by SetToken and by each transition step, so a step never runs while the pickup
        /// object is being replaced.
        /// </summary>
        object _mtx = new object();

        Token _token;
        GameObject _pickableObject;

        VFXManager _vfxManager;
        /// <summary>
        /// Highlight template of the current token, set in _SetToken and used for both the spawn
        /// and the "end" effect.
        /// </summary>
        string _vfxFile = string.Empty;
        GameObject _pickableHighlight;
        Material _collisionMaterial;
        List<PickupArea> _areas;
        /// <summary>
        /// Steps left in the running transition; _StartTransition sets it to 5.
        /// </summary>
        int _transitionSteps;

        /// <summary>
        /// Runs on the highlight's animator events. On "clipEnd" it unsubscribes itself so it acts
        /// once, then passes "loop" to UpdateVfx if the highlight still exists.
        /// </summary>
        void _HighlightEventHandler(object sender, AnimatorEventArgs ev)
        {
            if (sender is GameObject obj && ev.Name == "clipEnd")
            {
                var animator = obj.GetComponent<EmbeddedAnimatorComponent>();
                animator.EventHandlers -= _HighlightEventHandler;
                
                if (_pickableHighlight != null)
                {
                    _vfxManager.UpdateVfx(_pickableHighlight, null, true, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "loop", -1f, false);
                }
            }
        }

        void _SpawnHighlight()
        {
            if (_pickableObject != null)
            {
                // Only enabled, non-editor-only nodes are searched, and the first one named
                // HighlightHook is used. Without such a node no highlight is spawned and
                // IsHighlighted stays false.
                var hook = _pickableObject.EnumerateRecursively(o => !o.EditorOnly && o.Enabled).Where(o => o.Name == HOOK_NODE_NAME).FirstOrDefault();
                if (hook != null)
                {
                    // Fetched once and kept, since _DespawnHighlight calls it without a lookup.
                    _vfxManager = _vfxManager ?? World.GetVfxMgr();
                    _pickableHighlight = _vfxManager.SpawnVFXOnObject(hook, _vfxFile, "start", 1, true, false, new Vector3(), null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.DontUpdateBoundingBox);
                    if (_pickableHighlight != null)
                    {
                        var animator = _pickableHighlight.GetComponent<EmbeddedAnimatorComponent>();
                        // Lets _HighlightEventHandler switch to the loop sequence when the "start"
                        // clip ends.
                        animator.EventHandlers += _HighlightEventHandler;
                    }
                }
            }
        }

        void _DespawnHighlight()
        {
            if (_pickableHighlight != null)
            {
                // The handler is removed first, so a clip end arriving later cannot touch an
                // effect handed back for reuse.
                var animator = _pickableHighlight.GetComponent<EmbeddedAnimatorComponent>();
                if (animator != null)
                {
                    animator.EventHandlers -= _HighlightEventHandler;
                }

                // The "end" sequence is a separate effect spawned at the highlight's last world
                // position, because the highlight itself is released right after.
                _vfxManager.SpawnVFXAtPosition(_pickableHighlight.WorldPosition, _vfxFile, "end", 1, true, false, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, CreateOptions.DontUpdateBoundingBox);
                _vfxManager.UpdateVfx(_pickableHighlight, null, false, null, VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, null, "", -1f, false);
                _vfxManager.UnSpawn(ref _pickableHighlight);
                // IsHighlighted reads this field, so it must end null whatever UnSpawn does with
                // the reference.
                _pickableHighlight = null;
            }
        }

        void _ActivateHighlight()
        {
            // Needs a token and no existing highlight, so repeated calls never stack effects.
            if (_token != null && _pickableHighlight == null)
            {
                _SpawnHighlight();
            }
        }

        void _DeactivateHighlight()
        {
            _DespawnHighlight();
        }

        public override string ToString()
        {
            return $"Token Slot : {_token}, Highlight={IsHighlighted}";
        }

        void _StartTransition()
        {
            if (TransitionFrom != null && _pickableObject != null)
            {
                // The pickup object first jumps to the source slot's world position.
                _pickableObject.WorldPosition = TransitionFrom.GameObject.WorldPosition;
                _transitionSteps = 5;
                _PlanTransition();
            }
        }

        void _PlanTransition()
        {
			// Cancelling first keeps at most one pending _Transition callback.
			CancelUpdate(_Transition);
			ScheduleUpdate(TRANSITION_INTERVAL, _Transition);
        }

        void _Transition()
        {
            lock (_mtx)
            {
                if (_pickableObject != null)
                {
                    // With 5 steps, the calls that leave 4, 3, 2 and 1 each move the object, and
                    // the call that reaches 0 snaps it. Each move adds a fifth of the vector from
                    // the source slot to this slot. After four moves the object is 4/5 of the way
                    // there, and the last step puts it on the slot.
                    if (--_transitionSteps > 0)
                    {
                        var scale = 5f;
                        var offset = GameObject.WorldPosition - TransitionFrom.GameObject.WorldPosition;
                        offset *= 1f / scale;

                        _pickableObject.WorldPosition = _pickableObject.WorldPosition + offset;
                        _PlanTransition();
                    }
                    else
                    {
                        // The pickup object is a child of this slot, so a zero local position is
                        // the slot's own origin.
                        _pickableObject.LocalPosition = Vector3.Zero;
                    }
                }
            }
        }

        List<PickupArea> _GetAreas()
        {
            if (_areas == null)
            {
                _areas = new List<PickupArea>();
                foreach (var area in GameObject.FindComponents<PickupArea>())
                {
                    _areas.Add(area);
                }
            }

            return _areas;
        }


        /// <summary>
        /// Any earlier collision object is removed first, then a new child holding an unsaved mesh
        /// is built from the first PickupArea's bounds.
        /// </summary>
        void _CreateCollisionMesh()
        {
            _DestroyCollisionMesh();
            _GetAreas();

            var collisionObject = GameObject.AddGameObject(null, COLLISION_OBJECT_NAME);
            if ( collisionObject == null )
            {
                return;
            }

            collisionObject.CanSave = false;

            var mesh = collisionObject.AddComponent<MeshComponent>();
            if ( mesh == null )
            {
                return;
            }

            mesh.Name = "CollisionMesh";
            mesh.CanSave = false;

            // Four triangles of three vertices each, so the part and the vertex array are sized
            // for 12 vertices.
            int faces = 2 * 2;
            int vertExpected = faces * 3;

            _collisionMaterial = new BasicMaterial(MaterialStates.Opaque);

            var section = mesh.AddPart<VertexPC_cl>(PrimitiveType.TriangleList, vertExpected, 0, _collisionMaterial);
            var vert = new VertexPC_cl[vertExpected];
            var color = Color32.Red;

            var startIndex = 0;

            Vector3 size, min;

            // Only the first area counts. X and Z run from its min to its max size, at the area's
            // elevation. Without areas, the default is a square from -0.25 to 0.25 on X and Z at
            // height 0.25.
            if (_areas.Count() > 0)
            {
                var area = _areas[0];    
            
                size = new Vector3(area.maxSizeX, area.elevation, area.maxSizeZ);
                min = new Vector3(area.minSizeX, 0, area.minSizeZ);
            }
            else
            {
                size = new Vector3(0.25f, 0.25f, 0.25f);
                min = new Vector3(-0.25f, -0, -0.25f);
            }

            // face 1

            vert[startIndex + 0].Position = collisionObject.LocalPosition + new Vector3(size.X, size.Y, size.Z);
            // Vertices 0 to 2 and 3 to 5 form two triangles that share the (max X, min Z) to (min
            // X, max Z) diagonal. Together they cover the rectangle at height size.Y, offset by
            // the collision object's local position.
            vert[startIndex + 0].Color = color;
            vert[startIndex + 1].Position = collisionObject.LocalPosition + new Vector3(size.X, size.Y, min.Z);
            vert[startIndex + 1].Color = color;
            vert[startIndex + 2].Position = collisionObject.LocalPosition + new Vector3(min.X, size.Y, size.Z);
            vert[startIndex + 2].Color = color;
            vert[startIndex + 3].Position = collisionObject.LocalPosition + new Vector3(min.X, size.Y, size.Z);
            vert[startIndex + 3].Color = color;
            vert[startIndex + 4].Position = collisionObject.LocalPosition + new Vector3(size.X, size.Y, min.Z);
            vert[startIndex + 4].Color = color;
            vert[startIndex + 5].Position = collisionObject.LocalPosition + new Vector3(min.X, size.Y, min.Z);
            vert[startIndex + 5].Color = color;

            section.SetVertices(vert);
            section.PrimitiveCount = faces;

            // The bounding box is computed from the vertices before the mesh is disabled and
            // hidden. The selector collides with disabled meshes, so picking still works.
            mesh.AllowImplicitBoundingBoxUpdate = true;
            mesh.UpdateBoundingBox();
            mesh.Enabled = false;
            mesh.SetRenderable(false);
            // CustomSelector reads the mesh on its object in its OnCreate.
            var collider = collisionObject.AddComponent<CustomSelector>();
            collider.SetRenderable(false);
            collider.CanSave = false;
        }

        void _DestroyCollisionMesh()
        {
            // Each step does nothing when its material or object does not exist.
            _collisionMaterial?.Dispose();
            _collisionMaterial = null;
            GameObject.FindObject(COLLISION_OBJECT_NAME)?.Destroy();
        }

        void _SetToken(Token t)
        {
            // Setting the token that is already held changes nothing.
            if (t != _token)
            {
                if (_pickableObject != null)
                {
                    _pickableObject.Enabled = false;
                    _pickableObject.Destroy();
                    _pickableObject = null;
                }

                // A token that is not valid leaves the slot empty, and no template below is
                // loaded for it because that branch checks _token.
                if (t == null || t.IsValid == true)
                {
                    _token = t;
                }
                else
                {
                    _token = null;
                }

                // A list snapshot lets children be destroyed while iterating. This includes the
                // old collision object and anything else not editor-only.
                var children = GameObject.Children.Where(c => c != null && !c.IsDisposed() && !c.IsEditorOnly()).ToList();
                for (int i = 0, l = children.Count; i < l; i++)
                {
                    children[i].Destroy();
                }

                if (_token != null)
                {
                    // Here t is the same token as _token.
                    var tobj = Ixtarex.Templates.TObject.FromFile(t.PickupTemplate, null);
                    _pickableObject = GameObject.AddGameObject(tobj);
                    var sbc = _pickableObject.FindComponent<SpriteBaseComponent>();
                    _pickableObject.CanSave = false;

                    _vfxFile = t.HighligthTemplate;

                    if (sbc != null)
                    {
                        sbc.Scale *= ScaleMult;
                        sbc.ResetVisual();
                    }
                    else
                    {
                        // When there is no sprite, the scale is applied to the token's own object,
                        // which is created anew each time a token is set.
                        _pickableObject.LocalScale *= ScaleMult;
                    }

                    // The collision mesh is built only when a token is held. An empty slot keeps
                    // none, since its children were just destroyed.
                    _CreateCollisionMesh();
                }
            }
        }

        internal void SetToken(Token t, bool doTransition = false, bool setHighlight = false)
        {
            lock (_mtx)
            {
                // The highlight hangs on a hook inside the old pickup object, so it is removed
                // before that object is destroyed. It is only respawned on the new object when
                // setHighlight is set.
                _DeactivateHighlight();
                _SetToken(t);
                
                if (setHighlight)
                {
                    _ActivateHighlight();
                }

                if (doTransition)
                {
                    // Runs after the new pickup object exists, because the transition moves that
                    // object.
                    _StartTransition();
                }
            }
        }

        public override void OnStop()
        {
            // The highlight goes first, then the collision mesh, then the token and its objects.
            _DespawnHighlight();
            _DestroyCollisionMesh();
            _SetToken(null);
            base.OnStop();
        }
    }
}
