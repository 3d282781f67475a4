/*
 * Groups the meshes under a game object into one numbered static-batching archive, and at run time
 * binds that archive's batched scene nodes back under the root. In the editor, activation hands
 * out an ArchiveID from the shared archiveCount. When the static batching component separates
 * animated meshes, activation also hooks AssignOwnRenderLayers to run before batches update. That
 * method writes the ID into each owned mesh's RenderLayers, or its negative for meshes with matrix
 * animation. init later looks up scene node layers for +ArchiveID and -ArchiveID, using the same
 * sign convention, and OnUpdate switches the animated meshes' transform nodes off while the root
 * moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Util;
using glitch.collada;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Batching/Static Batching Archive Root")]
    [Obsolete]
    public class StaticBatchingArchiveRootComponent : Component
    {
        /// <summary>
        /// Child that init creates and binds to this archive's streaming scene node; OnStop
        /// destroys it outside the editor.
        /// </summary>
        private GameObject DummyStatic;
        /// <summary>
        /// Meshes of the -ArchiveID batch, filled by init; OnUpdate toggles their transform scene
        /// nodes.
        /// </summary>
        private List<MeshComponent> AnimatedMeshComponent = new List<MeshComponent>();
        /// <summary>
        /// Root's scale, rotation and position as last seen; OnUpdate compares against it to detect
        /// movement.
        /// </summary>
        private Transform CachedTransform;
        /// <summary>
        /// Records whether the animated meshes' transform nodes are on, so
        /// SetTransformSceneNodeActive is called only when that state changes.
        /// </summary>
        private bool isAnimatedMeshTFActive = true;

        /// <summary>
        /// Hook called for each game object that reaches the provider step; the default
        /// flagAnimatedMesh returns the object unchanged, and the return value is not used.
        /// </summary>
        public static Func<HashSet<MeshComponent>, GameObject, GameObject> flagAnimatedMeshFunction = flagAnimatedMesh;

        [System.ComponentModel.Browsable(false)]
        public int ArchiveID { get; set; }

        /// <summary>
        /// Shared by every instance: raised on each activation and lowered in the editor on
        /// deactivation. Because it starts at 1, the first root activated in the editor gets
        /// ArchiveID 2.
        /// </summary>
        public static int archiveCount = 1;

        public StaticBatchingArchiveRootComponent()
        {
            // ArchiveID starts at 0, which OnActivate reads as not yet assigned.
            this.SetTemplateOverride("ArchiveID", true);
            ArchiveID = 0;
        }

        /// <summary>
        /// Collects meshes kept out of the static batch because something moves their transform.
        /// Objects carrying an archive root are skipped. A skinned MeshComponent pulls in every
        /// MeshComponent in go.AllComponents, and so does an embedded animator or animation binder
        /// with a position, rotation or scale track. Otherwise each IStaticBatchMeshProvider in the
        /// world is asked for the object's matrix-animated meshes. Duplicates collapse in the
        /// HashSet.
        /// </summary>
        static HashSet<MeshComponent> GetMeshesHavingMatrixAnimation(IEnumerable<GameObject> goList)
        {
            var world = GameApplication.Instance.World;
            var result = new HashSet<MeshComponent>();
            // Deferred query, so the world's providers are enumerated again for each game object
            // that reaches the provider step.
            var sRoots = world.Root.AllComponents.OfType<IStaticBatchMeshProvider>();
            foreach (var go in goList)
            {
                if (go.GetComponent<StaticBatchingArchiveRootComponent>() != null)
                    continue;
                if (go.GetComponent<MeshComponent>() != null && go.GetComponent<MeshComponent>().Skinned)
                {
                    go.AllComponents.OfType<MeshComponent>().ForEach(mesh =>
                    {
                        result.Add(mesh);
                    });
                }
                else
                {
                    var animator = (IAnimator)go.GetComponent<EmbeddedAnimatorComponent>()
                        ?? go.GetComponent<AnimationBinderComponent>();
                    if (animator != null && (
                        animator.HasAnimationTrackOfType(SChannel.Type.CT_POSITION) ||
                        animator.HasAnimationTrackOfType(SChannel.Type.CT_ROTATION) ||
                        animator.HasAnimationTrackOfType(SChannel.Type.CT_SCALE)))
                    {
                        go.AllComponents.OfType<MeshComponent>().ForEach(mesh =>
                        {
                            result.Add(mesh);
                        });
                        // Animator tracks already settle this object, so providers and the hook
                        // are skipped.
                        continue;
                    }
                    foreach (var mesh in sRoots.SelectMany(x => x.GetMeshesHavingMatrixAnimation(go)))
                        result.Add(mesh);
                    flagAnimatedMeshFunction(result, go);
                }
            }
            return result;
        }

        public static void AssignRenderLayersForWorld()
        {
            // The whole world is treated as archive 1.
            AssignRenderLayers(GameApplication.Instance.World.Root, 1);
        }

        /// <summary>
        /// Writes archive as a string into the RenderLayers of each mesh collected under root, and
        /// -archive for the matrix-animated meshes among the dummy statics. Does nothing if the
        /// world has no static batching component.
        /// </summary>
        public static void AssignRenderLayers(GameObject root, int archive)
        {
            var world = GameApplication.Instance.World;
            if (world.GetStaticBatching() == null)
                return;
            IEnumerable<GameObject> dummyStatics;
            var renderables = world.GetStaticBatching().CollectMeshComponents(root, out dummyStatics);
            // Keeps a mesh only if none of its parents is another archive root, ignoring root
            // itself and root's own ancestors, so meshes inside a nested archive keep that
            // archive's layer.
            var list = renderables.Where(m => m.Parents.Count(go => go != root && !root.Parents.Contains(go)
                && go.GetComponent<StaticBatchingArchiveRootComponent>() != null) == 0

            ).ToList();

            foreach (var x in list)
            {
                x.GameObject.RenderLayers = archive.ToString();
            }

            // If a mesh is in both sets, this later write wins and leaves the negative layer.
            foreach (var x in GetMeshesHavingMatrixAnimation(dummyStatics))
            {
                x.GameObject.RenderLayers = (-archive).ToString();
            }
        }

        private void AssignOwnRenderLayers()
        {
            AssignRenderLayers(GameObject, ArchiveID);
        }

        public override void OnActivate()
        {
            // Counted even outside the editor, before the early return.
            archiveCount++;
            if (!MainLoop.IsEditor)
                return;

            base.OnActivate();

            // An ID that is already set is kept; only 0 takes the current count.
            if (ArchiveID == 0)
            {
                ArchiveID = archiveCount;
            }

            // Layers are reassigned before each batch update only when animated-mesh separation is
            // on.
            if (World.GetStaticBatching() != null && World.GetStaticBatching().UseAnimatedMeshSeparation)
                World.GetStaticBatching().OnPreUpdateBatches += AssignOwnRenderLayers;
        }
        public override void OnDeactivate()
        {
            if (!MainLoop.IsEditor)
                return;

            base.OnDeactivate();

            if (World.GetStaticBatching() != null && World.GetStaticBatching().UseAnimatedMeshSeparation)
            {
                if (World.GetStaticBatching() != null)
                {
                    // Clears RenderLayers on each child that is not under another archive root
                    // below this one, undoing what AssignOwnRenderLayers wrote.
                    foreach (var go in GameObject.AllChildren.Where(go => go.Parents.Where(g => g != GameObject
                        && g.GetComponent<StaticBatchingArchiveRootComponent>() != null).Count() == 0).ToList())
                    {
                        go.RenderLayers = "";
                    }
                }
                World.GetStaticBatching().OnPreUpdateBatches -= AssignOwnRenderLayers;
            }

            var roots = World.Root.AllActiveComponents.OfType<StaticBatchingArchiveRootComponent>();

            // Keeps IDs contiguous: the active root with the highest ID takes over this one's ID
            // before the count drops. Example: with roots 2, 3 and 4 and archiveCount 4,
            // deactivating 3 renumbers 4 to 3 and leaves archiveCount at 3.
            if (roots.Count() > 0 && ArchiveID != archiveCount)
            {
                var r = roots.Aggregate((i1, i2) => i1.ArchiveID > i2.ArchiveID ? i1 : i2);
                r.ArchiveID = this.ArchiveID;
            }

            archiveCount--;
        }
        public override void OnUpdate()
        {
            // Only archives that have an animated batch do any work here.
            if (AnimatedMeshComponent.Count > 0)
            {
                var s = this.GameObject.AppliedScale;
                var wl = this.GameObject.WorldRotation;
                var wp = this.GameObject.WorldPosition;

                var currTransf = new Transform
                {
                    Scale = s,
                    Rotation = wl,
                    Translation = wp
                };

                // On a frame where the root's transform changed, the animated meshes' transform
                // nodes are switched off; on the first frame it matches the cached value again,
                // they are switched back on. Example: moving for three frames turns them off on
                // the first and back on the frame after the root stops.
                if (!currTransf.Equals(CachedTransform))
                {
                    CachedTransform = currTransf;
                    if (isAnimatedMeshTFActive)
                    {
                        AnimatedMeshComponent.ForEach(x => x.SetTransformSceneNodeActive(false));
                        isAnimatedMeshTFActive = false;
                    }
                }
                else
                {
                    //In this case we did not move the archive
                    if (!isAnimatedMeshTFActive)
                    {
                        AnimatedMeshComponent.ForEach(x => x.SetTransformSceneNodeActive(true));
                        isAnimatedMeshTFActive = true;
                    }
                }
            }
        }
        public override void OnStart()
        {
            var sb = World.GetStaticBatching();

            if (sb == null)
                return;

            // Outside the editor, init always waits for OnPostReloadBatch; in the editor it waits
            // only while a reload is pending and otherwise runs at once.
            if (!MainLoop.IsEditor)
            {
                sb.OnPostReloadBatch += init;
            }
            else
            {
                if (sb.Reload)
                    sb.OnPostReloadBatch += init;
                else
                    init();
            }
        }

        public override void OnStop()
        {
            var sb = World.GetStaticBatching();

            if (sb == null)
                return;

            // Unsubscribing also covers a reload that never fired.
            sb.OnPostReloadBatch -= init;

            if (!MainLoop.IsEditor)
            {
                DummyStatic?.Destroy();
                AnimatedMeshComponent.Clear();
            }
        }

        public void init()
        {
            // A positive ID selects the streaming layer for static meshes and a negative one the
            // animated layer, matching the signs AssignRenderLayers writes; -1 means there is no
            // such layer.
            var streamingID = StaticBatchingComponent.GetBatchSceneNodeLayerID(ArchiveID);
            if (streamingID != -1)
            {
                DummyStatic = this.GameObject.AddGameObject(null, "ArchiveRootStatic");
                DummyStatic.BindToExistingSceneNode(World.GetStaticBatching().GetStreamingSceneNode(streamingID), false);
                var s = this.GameObject.AppliedScale;
                // Local scale, rotation and position invert the root's applied scale, world
                // rotation and world position, so composed with the root the node's transform
                // cancels out as of this call. Example: scale (2, 4, 0.5) gives local scale (0.5,
                // 0.25, 2).
                DummyStatic.LocalScale = new Vector3(1 / s.X, 1 / s.Y, 1 / s.Z);
                DummyStatic.LocalRotation = this.GameObject.WorldRotation.Inverse();
                DummyStatic.LocalPosition = DummyStatic.LocalRotation * -this.GameObject.WorldPosition * DummyStatic.LocalScale;
            }

            var batchID = StaticBatchingComponent.GetBatchSceneNodeLayerID(-ArchiveID);
            if (batchID != -1)
            {
                AnimatedMeshComponent = World.GetStaticBatching().GetAnimatedMeshComponent(batchID);

                var s = this.GameObject.AppliedScale;
                // Seeds the movement check, so OnUpdate does not treat the first frame as a move
                // and switch the animated nodes off.
                this.CachedTransform.Scale = this.GameObject.AppliedScale;
                this.CachedTransform.Rotation = this.GameObject.WorldRotation;
                this.CachedTransform.Translation = this.GameObject.WorldPosition;
            }
        }

        /// <summary>
        /// Default hook: returns m and leaves hash untouched.
        /// </summary>
        public static GameObject flagAnimatedMesh(HashSet<MeshComponent> hash, GameObject m) { return m; }
    }

    public static class StaticBatchingExtensions
    {
        #region Utilities

        /// <returns>GetGlobalComponent<StaticBatchingComponent>(world)</returns>
        public static StaticBatchingComponent GetStaticBatching(this World world)
        {
            return world.GetGlobalComponent<StaticBatchingComponent>();
        }
        #endregion
    }
}
