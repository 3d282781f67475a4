using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.Physics;
using Ixtarex.Util;
using Ixtarex.Atlas;
using Ixtarex.Templates;
using Ixtarex.Sequences;
using Game.Utils.Extensions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Ixtarex.Aspects;

namespace Game.Components.Graphics._2D
{
    /// <summary>
    /// The nested config, setting and state classes reach back into this component through their
    /// Owner and GetOwner, where GetOwner yields null when the owner is some other
    /// SpriteBaseComponent.
    /// </summary>
    [Scriptable]
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Sprite Generic Component")]
    public class SpriteGenericComponent : SpriteBaseComponent
    {
        /// <summary>
        /// Selects which classes ResetType builds: Simple_Still pairs a still config with a still
        /// setting, Simple_Sequence a sequence pair, and both mixed values share
        /// SpriteConfigAdvancedMixed_cl, with either a plain or a stateful mixed setting.
        /// </summary>
        public enum EnumSpriteType
        {
            Simple_Still,
            Simple_Sequence,
            Advanced_Mixed,
            Stateful_Advanced_Mixed
        };

        /// <summary>
        /// When non-empty, the mixed settings take their animation set and, for the stateful one,
        /// the part list from the StaticSpriteDatabase entry with this key instead of from
        /// SpriteConfig.
        /// </summary>
        public string StaticDataKey { get; set; } = string.Empty;

        /// <summary>
        /// Changing the type after the component is Created rebuilds config and setting at once
        /// through ResetType; before that only the field changes, and OnCreateInternal builds the
        /// data later if none exists. Assigning the same value again does nothing.
        /// </summary>
        [Category("EntryData")]
        public EnumSpriteType SpriteType
        {
            get
            {
                return eSpriteType;
            }

            set
            {
                if (eSpriteType != value)
                {
                    eSpriteType = value;

                    if (Created)
                    {
                        ResetType();
                    }
                }
            }
        }

        /// <summary>
        /// Editor preview switch read only by OnEditorUpdateInternal; marked TemplateIgnore.
        /// </summary>
        [TemplateIgnore]
        public bool TestAnimation { get; set; } = false;

        ////////////////////////////////////////////////////////////////////////////private

        private void ResetType()
        {
            // ResetType does nothing until IsOnCreateCalled reports true, so the SpriteType setter
            // alone cannot build data before that point.
            if (IsOnCreateCalled())
            {
                /// generating new data if needed !
                SpriteConfig_cl dataConfig = null;
                SpriteSetting_cl dataSetting = null;


                /// we keep the current animation set if any
                SpriteConfigAdvancedMixed_cl currentAnimSetFolder = SpriteConfig as SpriteConfigAdvancedMixed_cl;
                // Only an existing advanced-mixed config is carried over, keeping its folder and
                // entry list when switching between the two mixed types; either simple type always
                // gets a fresh config.
                bool canKeepAnimSetData = currentAnimSetFolder != null;

                // All four enum values are handled, so dataConfig and dataSetting are both set
                // after the switch.
                switch (SpriteType)
                {
                    case EnumSpriteType.Simple_Still:
                        dataConfig = new SpriteConfigSimpleStill_cl();
                        dataSetting = new SpriteSettingSimpleStill_cl();
                        break;

                    case EnumSpriteType.Simple_Sequence:
                        dataConfig = new SpriteConfigSimpleSequence_cl();
                        dataSetting = new SpriteSettingSimpleSequence_cl();
                        break;

                    case EnumSpriteType.Advanced_Mixed:
                        // For example, going from Advanced_Mixed to Stateful_Advanced_Mixed reuses
                        // the same config object, so the new stateful setting's parts load their
                        // animations from the same entry list.
                        dataConfig = canKeepAnimSetData ? currentAnimSetFolder : new SpriteConfigAdvancedMixed_cl();
                        dataSetting = new SpriteSettingAdvancedMixed_cl();
                        break;

                    case EnumSpriteType.Stateful_Advanced_Mixed:
                        dataConfig = canKeepAnimSetData ? currentAnimSetFolder : new SpriteConfigAdvancedMixed_cl();
                        dataSetting = new SpriteSettingStatefulAdvancedMixed_cl();
                        break;
                }

                /// must disable initialization ! to avoid living loop 
                /// next access will init
                SpriteState = new SpriteState_cl();
                // The fresh SpriteState above runs OnCreate only if a config exists and the
                // component is Created. Clearing the new config's flag stops the SpriteConfig
                // setter from re-running OnCreate on the setting that is about to be replaced and
                // on that new state.
                dataConfig.DisableInitialization();

                // With the flag set, the SpriteSetting setter below runs the new setting's
                // OnCreate, since a config is attached by then.
                if (canKeepAnimSetData)
                {
                    dataSetting.EnableInitialization();
                }

                // The config must be assigned before the setting: the setting's OnCreate reads
                // GetOwner().SpriteConfig, for example a still setting reads Image2D and a mixed
                // setting reads AnimationSetEntryList, so the reverse order would initialise
                // against the old config.
                SpriteConfig = dataConfig;
                SpriteSetting = dataSetting;

                // Keeps the flag off so that reassigning this same instance later never reruns its
                // OnCreate.
                dataSetting.DisableInitialization();

                // Marks all three rebuilt properties through SetTemplateOverride, the same step
                // the convex-hull verbs take before editing data.
                SetTemplateOverrideAll();
            }
        }

        /// <summary>
        /// Public so the config's convex-hull verbs can flag all three properties before changing
        /// data; it does not touch the objects themselves.
        /// </summary>
        public void SetTemplateOverrideAll()
        {
            SetTemplateOverride(TName.PropertyName("SpriteConfig"), true);
            SetTemplateOverride(TName.PropertyName("SpriteSetting"), true);
            SetTemplateOverride(TName.PropertyName("SpriteState"), true);
        }

        /// <summary>
        /// The setter needs a non-null value, since it writes Owner on it. While the incoming
        /// config's initialization flag is set, the current setting and state are re-run through
        /// OnCreate so they rebuild against the new config; ResetType clears that flag first to
        /// stop this cascade.
        /// </summary>
        [Category("EntryData")]
        public SpriteConfig_cl SpriteConfig
        {
            get
            {
                return m_cSpriteConfig;
            }

            set
            {
                m_cSpriteConfig = value;
                m_cSpriteConfig.Owner = this;

                if (m_cSpriteConfig.IsInitialization())
                {
                    if (SpriteSetting != null)
                    {
                        SpriteSetting.OnCreate();
                    }

                    if (SpriteState != null)
                    {
                        SpriteState.OnCreate();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the default pair from SpriteType only when neither config nor setting exists yet,
        /// so data already assigned is kept.
        /// </summary>
        protected override void OnCreateInternal()
        {
            if (SpriteConfig == null && SpriteSetting == null)
            {
                ResetType();
            }

            // The state can still be null when config and setting were assigned without one; when
            // present, its OnCreate reapplies the attachment name.
            if (m_cSpriteState != null)
            {
                m_cSpriteState.OnCreate();
            }
        }
        
        /// <summary>
        /// Holds the transform seen on the previous position check; it starts with NaN translation
        /// and scale rather than a real placement, and is the value the first
        /// OnUpdatePositionInternal compares against.
        /// </summary>
        private Ixtarex.Engine.Transform m_cLastWorldTransform = GetUnitializedTransform();

        /// <summary>
        /// Only a stateful setting needs the visual-state link. The first VisualStateOwnerComponent
        /// found searching toward the root is used, and its current filters are applied at once
        /// through OnVisualFilterChanged, so the part starts in the matching state instead of
        /// waiting for the next change.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            
            if (SpriteSetting is SpriteSettingStatefulAdvancedMixed_cl sptMix)                                       
            {
                _visualStateOwner = GameObject.FindComponents<VisualStateOwnerComponent>(GameExt.FindDirection.Root).FirstOrDefault();
                if (_visualStateOwner != null)
                {
                    _visualStateOwner.OnActiveVisualFilterHandler += OnVisualFilterChanged;

                    OnVisualFilterChanged(VisualStateOwnerComponent.VisualFilter.None, _visualStateOwner.CurrentActiveVisualFilters);
                }
            }
        }

        /// <summary>
        /// Unsubscribes before the base stop so no filter event reaches this component afterwards,
        /// and drops the reference, which also makes PartTransitionIsOver return early.
        /// </summary>
        public override void OnStop()
        {
            if (_visualStateOwner != null)
            {
                _visualStateOwner.OnActiveVisualFilterHandler -= OnVisualFilterChanged;
                _visualStateOwner = null;
            }

            base.OnStop();
        }

        /// <summary>
        /// Only the work-state bits of the new filter are inspected, and the previous filter is
        /// ignored. For example, if current holds WS_Working plus unrelated bits, the mask leaves
        /// WS_Working and the state becomes Working; a masked value equal to none of the six cases
        /// leaves the state as it was.
        /// </summary>
        private void OnVisualFilterChanged(VisualStateOwnerComponent.VisualFilter prev, VisualStateOwnerComponent.VisualFilter current)
        {
            if (SpriteSetting is SpriteSettingStatefulAdvancedMixed_cl sptMix)
            {
                // Assigning CurrentState runs its setter, which for a transition state without a
                // playable or visible clip completes the transition at once, so one filter change
                // can move the part straight on to the next settled state.
                switch (current & VisualStateOwnerComponent.VisualFilter.AllWorkStates)
                {
                    case VisualStateOwnerComponent.VisualFilter.WS_Idle:
                        sptMix.CurrentState = SpriteSettingStatefulAdvancedMixed_cl.States.Idle;
                        break;
                    case VisualStateOwnerComponent.VisualFilter.WS_Working:
                        sptMix.CurrentState = SpriteSettingStatefulAdvancedMixed_cl.States.Working;
                        break;
                    case VisualStateOwnerComponent.VisualFilter.WS_DoneIdle:
                        sptMix.CurrentState = SpriteSettingStatefulAdvancedMixed_cl.States.DoneIdle;
                        break;

                    case VisualStateOwnerComponent.VisualFilter.WS_StartWorking:
                        sptMix.CurrentState = SpriteSettingStatefulAdvancedMixed_cl.States.StartWorking;
                        break;
                    case VisualStateOwnerComponent.VisualFilter.WS_EndWorking:
                        sptMix.CurrentState = SpriteSettingStatefulAdvancedMixed_cl.States.EndWorking;
                        break;
                    case VisualStateOwnerComponent.VisualFilter.WS_DoneToIdle:
                        sptMix.CurrentState = SpriteSettingStatefulAdvancedMixed_cl.States.DoneToIdle;
                        break;
                }
            }
        }

        /// <summary>
        /// Set only in OnStart for stateful settings and cleared in OnStop; null means there is no
        /// owner to report to.
        /// </summary>
        private VisualStateOwnerComponent _visualStateOwner;

        /// <summary>
        /// Called by the stateful setting after a transition ends. It scans every
        /// SpriteGenericComponent below the composed root and reports partState only when each
        /// stateful part sharing that same root is already in partState; this component is checked
        /// like the others, and without a composed root the check passes.
        /// </summary>
        private void PartTransitionIsOver(SpriteSettingStatefulAdvancedMixed_cl.States partState)
        {
            if (_visualStateOwner == null) return;
            // all the parts done their transition
            bool allDone = true;

            if (GeneratedComposedRootObjectCache != null)
            {
                foreach (var part in GeneratedComposedRootObjectCache?.FindComponents<SpriteGenericComponent>(GameExt.FindDirection.Leaf))
                {
                    if (part.SpriteSetting is SpriteSettingStatefulAdvancedMixed_cl sptMix
                        && part.GeneratedComposedRootObjectCache == GeneratedComposedRootObjectCache
                        && sptMix.CurrentState != partState)
                    {
                        // is the part of the same compoiste ? and its state is diff is fine
                        allDone = false;
                        break;
                    }
                }
            }

            if (allDone)
            {
                // Only the three settled states are reported. For example, when two parts of a
                // composite finish StartWorking, the first to arrive sees the other still in
                // StartWorking and stops, and the second sees both in Working and sets WS_Working
                // within AllWorkStates.
                switch (partState)
                {
                    case SpriteSettingStatefulAdvancedMixed_cl.States.Idle:
                        _visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_Idle
                        , VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                        break;
                    case SpriteSettingStatefulAdvancedMixed_cl.States.Working:
                        _visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_Working
                        , VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                        break;
                    case SpriteSettingStatefulAdvancedMixed_cl.States.DoneIdle:
                        _visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_DoneIdle
                        , VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                        break;
                }
            }

        }

        /// <summary>
        /// Reduced case by case, the result is true whenever the sprite has an AttachmentObject, is
        /// on the AlwaysOnTop layer or is a child of a node control, and otherwise whenever the
        /// setting reports flip-book animation. For example, a still sprite on a normal layer with
        /// no attachment returns false, while a sequence sprite returns true because its setting
        /// always reports flip-book animation.
        /// </summary>
        protected override bool IsAnimated()
        {
            /// cannot combine into opti meshes if any animation
            // parented sprite --is parent still 
            // abovelayer    : must be separated to fit the zOrdinal
            // child of node : cannot separate from node
            // animation (sequence sprite, spritesettingadvancemix ... )
            return (AttachmentObject == null 
                    && RenderLayer != SpriteRenderLayer.AlwaysOnTop 
                    && !HierarchyChildOfNodeCTRL 
                    && (SpriteSetting?.HasFlipBookAnimation() ?? false))
            || (AttachmentObject != null || RenderLayer == SpriteRenderLayer.AlwaysOnTop || HierarchyChildOfNodeCTRL)
            || (BuildingComponentCache != null // is part of a composite, cannot use raw data for mesh rendering
                     && SpriteSetting.HasFlipBookAnimation());
        }

        /// <summary>
        /// With TestAnimation on, each editor update advances mixed animations by a fixed 30 ms, so
        /// a 10 fps clip moves 0.3 of a frame per tick, while a simple sequence steps its call
        /// counter and switches image every LifeFrameBase ticks.
        /// </summary>
        public override void OnEditorUpdateInternal()
        {
            base.OnEditorUpdateInternal();

            if (TestAnimation)
            {
                if (SpriteSetting is SpriteSettingAdvancedMixed_cl)
                {
                    (SpriteSetting as SpriteSettingAdvancedMixed_cl).UpdateSprite(30f);
                }
                else if (SpriteSetting is SpriteSettingStatefulAdvancedMixed_cl)
                {
                    (SpriteSetting as SpriteSettingStatefulAdvancedMixed_cl).UpdateSprite(30f);
                }
                else if (SpriteSetting is SpriteSettingSimpleSequence_cl)
                {
                    (SpriteSetting as SpriteSettingSimpleSequence_cl).UpdateFrameId();
                }
            }
        }

        /// <summary>
        /// Static so it can initialise the field above; rotation is identity and only translation
        /// and scale carry NaN.
        /// </summary>
        private static Transform GetUnitializedTransform()
        {
            return new Transform
            {
                Translation = Vector3.NaN,
                Scale = Vector3.NaN,
                Rotation = Quaternion.Identity
            };
        }

        /// <summary>
        /// Follows the attachment's transform when attached, otherwise the object's own. The cached
        /// copy is refreshed on every call, so a mesh change is registered once per move rather
        /// than every frame; switching between the two sources also counts as a change when their
        /// transforms differ.
        /// </summary>
        protected override void OnUpdatePositionInternal()
        {
            bool posChanged = false;
            if (AttachmentObject != null)
            {
                posChanged = !AttachmentObject.WorldTransform.Equals(m_cLastWorldTransform);
                
                m_cLastWorldTransform = AttachmentObject.WorldTransform;
            }
            else
            {
                posChanged = !GameObject.WorldTransform.Equals(m_cLastWorldTransform);
                
                m_cLastWorldTransform = GameObject.WorldTransform;
            }

            if (posChanged)
            {
                RegisterMeshChange(false, false, true);
            }
        }

        /// <summary>
        /// Position is checked before the animation advances. Only the two mixed settings advance
        /// here, by World.DeltaTime.Milliseconds; a simple sequence is stepped only by the editor
        /// preview, and a still sprite has nothing to step.
        /// </summary>
        protected override void OnUpdateInternal()
        {
            OnUpdatePositionInternal();

            if (SpriteSetting is SpriteSettingAdvancedMixed_cl)
            {
                (SpriteSetting as SpriteSettingAdvancedMixed_cl).UpdateSprite((float)(World.DeltaTime.Milliseconds));
            }
            else if (SpriteSetting is SpriteSettingStatefulAdvancedMixed_cl)
            {
                (SpriteSetting as SpriteSettingStatefulAdvancedMixed_cl).UpdateSprite((float)(World.DeltaTime.Milliseconds));
            }
        }

        /// <summary>
        /// Adds one triangle-list part to the given mesh from the current frame's outline; without
        /// a material nothing is added. Each vertex is shifted by half the negated CenterOffset,
        /// multiplied by Scale, turned by the camera-facing rotation combined with the object's
        /// world rotation, and coloured blue.
        /// </summary>
        protected override void CreateCollisionMeshInternal(MeshComponent mesh, Material mat)
        {
            bool done = false;
            if (mat == null)
                return;

            if (!done)
            {
                // -1 is the shared no-frame value of GetCurrentFrameId, for example for an empty
                // still path, a sequence with no frames or a mixed animation with nothing sampled;
                // it sends control to the quad below.
                int frmId = SpriteSetting.GetCurrentFrameId();
                if (frmId != -1)
                {
                    SpriteAdvancedManager _manager = SpriteAdvancedManager.GetInstance();
                    Frame2D _frame = _manager.GetFrameData(frmId);


                    Ixtarex.Engine.Color32 meshColor = Ixtarex.Engine.Color32.Blue.ToColor().ToColor32();
                    Ixtarex.Engine.Color32 meshCornerColor = Ixtarex.Engine.Color32.Black.ToColor().ToColor32();

                    Ixtarex.Engine.Vector3 centOfs = -CenterOffset * 0.5f;
                    int step = 0;
                    Quaternion faceRot = _manager.GetSpriteFaceCameraRotation() * GameObject.WorldRotation;
                    // Frames that use the default mesh also fall through to the quad.
                    if (!_frame.UseDefaultMesh)
                    {
                        // The outline is fanned from its first vertex: N outline points give N-2
                        // triangles and (N-2)*3 vertices. For N=5 the loop writes nine vertices as
                        // triangles (0,1,2), (0,2,3) and (0,3,4).
                        VertexPC[] vrtArr = new VertexPC[(_frame.VertexComputed.GetLength(0) - 2) * 3];

                        MeshPart<VertexPC>
                            meshPart = mesh.AddPart<VertexPC>(PrimitiveType.TriangleList, _frame.VertexCount, 0, mat, 0);

                        // id moves three slots per triangle while step moves one, so the second
                        // and third corners walk along the outline while the first stays on vertex
                        // 0.
                        for (int id = 0; id < vrtArr.GetLength(0); id += 3)
                        {
                            vrtArr[id + 0].Position = _frame.VertexComputed[0 + 0].Position;
                            vrtArr[id + 0].Position += centOfs;
                            vrtArr[id + 0].Position *= Scale;
                            vrtArr[id + 0].Position = faceRot * vrtArr[id + 0].Position;
                            vrtArr[id + 0].Color = meshColor;

                            vrtArr[id + 1].Position = _frame.VertexComputed[step + 1].Position;
                            vrtArr[id + 1].Position += centOfs;
                            vrtArr[id + 1].Position *= Scale;
                            vrtArr[id + 1].Position = faceRot * vrtArr[id + 1].Position;
                            vrtArr[id + 1].Color = meshColor;

                            vrtArr[id + 2].Position = _frame.VertexComputed[step + 2].Position;
                            vrtArr[id + 2].Position += centOfs;
                            vrtArr[id + 2].Position *= Scale;
                            vrtArr[id + 2].Position = faceRot * vrtArr[id + 2].Position;
                            vrtArr[id + 2].Color = meshColor;
                            step++;
                        }

                        meshPart.SetVertices(vrtArr, 0);

                        ((MeshComponent.MeshPartInternal)meshPart).PrimitiveCount = _frame.PrimitiveCount;
                        done = true;
                    }
                }
            }

            // do this when no frmId
            if (!done)
            {
                // Reached when there is no frame id or the frame uses the default mesh.
                SpriteAdvancedManager _manager = SpriteAdvancedManager.GetInstance();
                Ixtarex.Engine.Color32 meshColor = Ixtarex.Engine.Color32.Blue.ToColor().ToColor32();
                Ixtarex.Engine.Color32 meshCornerColor = Ixtarex.Engine.Color32.Black.ToColor().ToColor32();

                // The extra 0.5 on Y lifts the unit quad so that, before CenterOffset and Scale,
                // it spans y from 0 to 1 with its bottom edge on the origin, and x from -0.5 to
                // 0.5.
                Ixtarex.Engine.Vector3 centOfs = new Vector3(0, 0.5f, 0) - CenterOffset * 0.5f;

                Quaternion faceRot = _manager.GetSpriteFaceCameraRotation() * GameObject.WorldRotation;

                // Six vertices make two triangles, top-right, top-left, bottom-left and then
                // bottom-left, bottom-right, top-right, matching the primitive count of 2 set
                // below.
                MeshPart<VertexPC>
                    meshPart = mesh.AddPart<VertexPC>(PrimitiveType.TriangleList, 6, 0, mat, 0);

                Vector2 hv = new Vector2(1.0f, 1.0f) * 0.5f;
                meshPart.SetVertices(new[]
                {
                    new VertexPC
                    {
                        Position = faceRot * ((new Vector3(hv.X, hv.Y, 0)+centOfs) * Scale),
                        Color = meshColor,
                    },

                    new VertexPC
                    {
                        Position = faceRot * ((new Vector3(-hv.X, hv.Y, 0)+centOfs) * Scale),
                        Color = meshColor,
                    },

                    new VertexPC
                    {
                        Position = faceRot * ((new Vector3(-hv.X, -hv.Y, 0)+centOfs) * Scale),
                        Color = meshColor,
                    },

                    new VertexPC
                    {
                        Position = faceRot * ((new Vector3(-hv.X, -hv.Y, 0)+centOfs) * Scale),
                        Color = meshColor,
                    },

                    new VertexPC
                    {
                        Position = faceRot * ((new Vector3(hv.X, -hv.Y, 0) + centOfs) * Scale),
                        Color = meshColor,
                    },

                    new VertexPC
                    {
                        Position = faceRot * ((new Vector3(hv.X, hv.Y, 0) + centOfs) * Scale),
                        Color = meshColor,
                    },


                }, 0);

                ((MeshComponent.MeshPartInternal)meshPart).PrimitiveCount = 2;
            }
        }

        #region config
        /// <summary>
        /// Base of the data side. Its initialization flag starts true and is read only by the
        /// SpriteConfig setter; once cleared, assigning the config no longer re-runs OnCreate on
        /// the component's setting and state.
        /// </summary>
        [FastAccess]
        public class SpriteConfig_cl
        {
            bool m_bInitialization = true;

            public void DisableInitialization()
            {
                m_bInitialization = false;
            }

            public bool IsInitialization()
            {
                return m_bInitialization;
            }


            /// <summary>
            /// Topmost value of convexhulls. Needed for composites root sprites.
            /// </summary>
            public virtual void CreateConvexHullInternal()
            {

            }

            /// <summary>
            /// Create simplified convexhull upto 8 points. Needed for sprites that are part of compositess.
            /// </summary>
            public virtual void CreateSimplifiedConvexHullInternal()
            {
            }

            /// <summary>
            /// A fixed label shown in the Convex Hull category next to the two verbs; it holds no
            /// data.
            /// </summary>
            [Browsable(true)]
            [TemplateIgnore]
            [Category("Convex Hull")]
            public string ConvexHullDescription
            {
                get { return "Click to Update Convex Hull"; }
            }

            /// <summary>
            /// Both verbs flag the owner's properties through SetTemplateOverrideAll before calling
            /// the overridable hull builder, so they need the owner to be a SpriteGenericComponent.
            /// </summary>
            [Browsable(true)]
            [Category("Convex Hull")]
            [Verb(ShowInContext = true)]
            public void CreateConvexHull2D()
            {
                GetOwner().SetTemplateOverrideAll();
                CreateConvexHullInternal();
            }

            [Browsable(true)]
            [Category("Convex Hull")]
            [Verb(ShowInContext = true)]
            public void CreateSimplifiedConvexHull2D()
            {
                GetOwner().SetTemplateOverrideAll();
                CreateSimplifiedConvexHullInternal();
            }

            /// <summary>
            /// Set by the SpriteConfig setter on every assignment.
            /// </summary>
            [Browsable(false)]
            [TemplateIgnore]
            public SpriteBaseComponent Owner
            {
                get;
                set;
            }

            public SpriteGenericComponent GetOwner()
            {
                return Owner as SpriteGenericComponent;
            }

        }// End of SpriteConfig_cl

        /// <summary>
        /// Shared image path for the still and sequence configs.
        /// </summary>
        public class SpriteConfigSimple_cl : SpriteConfig_cl
        {
            protected string m_image2DPath;

            [FileName("Image 2D Set", "*.tga;*.png")]
            public virtual string Image2D
            {
                get
                {
                    return m_image2DPath;
                }

                // On a real change the owner's visual is reset before the new path is stored;
                // assigning the same path does nothing here, though the overriding setters still
                // run their follow-up work.
                set
                {
                    if(m_image2DPath != value)
                    {
                        Owner?.ResetVisual();
                        m_image2DPath = value;
                        if (string.IsNullOrEmpty(m_image2DPath))
                        {
                            return;
                        }
                    }
                }
            }
        }// End of SpriteConfigSimple_cl

        public class SpriteConfigSimpleStill_cl : SpriteConfigSimple_cl
        {
            [FileName("Image 2D Set", "*.tga;*.png")]
            public override string Image2D
            {
                get
                {
                    return base.Image2D;
                }

                // After storing the path, a Created owner rebuilds its frame id from it; the cast
                // relies on the owner's setting being the still kind that ResetType pairs with
                // this config.
                set
                {
                    base.Image2D = value;
                    if (Owner?.Created ?? false)
                    {
                        (GetOwner().SpriteSetting as SpriteSettingSimpleStill_cl).ResetFrameId();
                    }
                }
            }
        }// End of SpriteConfigSimpleStill_cl

        public class SpriteConfigSimpleSequence_cl : SpriteConfigSimple_cl
        {
            [FileName("Image 2D Set", "*.tga;*.png")]
            public override string Image2D
            {
                get
                {
                    return base.Image2D;
                }

                // When Created, the list is emptied and rebuilt from the chosen file by probing
                // numbered siblings; before that, the stored SequenceList is left unchanged.
                set
                {
                    base.Image2D = value;
                    if (Owner?.Created ?? false)
                    {
                        // Reset the list
                        SequenceList = new List<string>();
                    }

                    string _s = m_image2DPath;

                    if (string.IsNullOrEmpty(_s))
                    {
                        return;
                    }
                    else if (Owner?.Created ?? false)
                    {
                        string _absDataPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(GameApplication.Instance.DataPath, m_image2DPath));
                        string _ext = System.IO.Path.GetExtension(m_image2DPath);
                        // The name is taken to end in a three-digit frame number: the extension
                        // and then the last three characters are cut off. For example,
                        // 'fx/spark_004.png' gives '.png' and 'fx/spark_', and probing starts at
                        // 'fx/spark_000.png' whichever frame was picked.
                        string _fnameWoExt = m_image2DPath.Substring(0, m_image2DPath.Length - _ext.Length);
                        string _shorterFname = _fnameWoExt.Substring(0, _fnameWoExt.Length - 3);
                        // At most ten frames, 000 to 009, are probed, and probing stops at the
                        // first missing file, so files 000, 001 and 003 yield only two entries.
                        for (int i = 0; i < 10; ++i)
                        {
                            string _nextFrm = "";
                            if (i < 10) { _nextFrm = "00" + i; }
                            else if (i < 100) { _nextFrm = "0" + i; }

                            string _testTargetFile = _shorterFname + _nextFrm + _ext;

                            if (TalrolinStream.Exists(_testTargetFile))
                            {
                                SequenceList.Add(_testTargetFile);
                            }
                            else
                            {
                                break;
                            }
                        }

                        // The file list becomes frame ids only when the setting is the sequence
                        // kind; otherwise the list is just stored.
                        if (GetOwner().SpriteSetting != null && GetOwner().SpriteSetting is SpriteSettingSimpleSequence_cl)
                        {
                            (GetOwner().SpriteSetting as SpriteSettingSimpleSequence_cl).ResetFrameIdList();
                        }
                    }
                }
            }

            /// <summary>
            /// Relative file paths in play order, filled by the Image2D setter; null until first
            /// built, and read by the sequence setting both for its frame ids and for the length
            /// its index wraps on.
            /// </summary>
            [Browsable(false)]
            [Category("BakedData")]
            public List<string> SequenceList
            {
                get;
                set;
            } = null;
        }// End of SpriteConfigSimpleSequence_cl

        /// <summary>
        /// Only the first entry of AnimationSetEntryList is turned into an animation set, by
        /// SpriteSettingAdvancedMixed_cl.ResetGeneratedData.
        /// </summary>
        public class SpriteConfigAdvancedMixed_cl : SpriteConfig_cl
        {
            public string Animation2DSetFolder { get; set; }


            [Browsable(false)]
            public List<AnimationSetEntry> AnimationSetEntryList { get; set; } = null;

        }// End of SpriteConfigAdvancedMixed_cl
        #endregion

        #region setting

        /// <summary>
        /// Base of the runtime side that turns config data into a frame id. The SpriteSetting
        /// setter runs OnCreate once while the flag is set and a config is attached, then clears
        /// the flag; -1 from GetCurrentFrameId means no frame.
        /// </summary>
        [FastAccess]
        public class SpriteSetting_cl
        {
            bool m_bInitialization = true;

            [TemplateIgnore]
            [Browsable(false)]
            public SpriteBaseComponent Owner
            {
                get;
                set;
            }

            public SpriteGenericComponent GetOwner()
            {
                return Owner as SpriteGenericComponent;
            }

            protected virtual void OnCreateInternal()
            {
            }

            /// <summary>
            /// Public entry to the overridable hook, called by the component's setters and by the
            /// stateful setting for its part settings.
            /// </summary>
            public void OnCreate()
            {
                OnCreateInternal();
            }

            public virtual int GetCurrentFrameId()
            {
                return -1;
            }

            /// <summary>
            /// False by default, so a still sprite counts as animated in IsAnimated only through
            /// attachment, layer or hierarchy.
            /// </summary>
            public virtual bool HasFlipBookAnimation()
            {
                return false;
            }

            public void DisableInitialization()
            {
                m_bInitialization = false;
            }

            /// <summary>
            /// Used by ResetType before a setting is assigned, so the SpriteSetting setter runs its
            /// OnCreate.
            /// </summary>
            public void EnableInitialization()
            {
                m_bInitialization = true;
            }

            public bool IsInitialization()
            {
                return m_bInitialization;
            }
        }// End of SpriteSetting_cl

        #region common generic methodology 
        public class SpriteSettingSimple_cl : SpriteSetting_cl
        {
        }// End of SpriteSettingSimple_cl


        public class SpriteSettingSimpleStill_cl : SpriteSettingSimple_cl
        {
            /// <summary>
            /// Id from SpriteAdvancedManager.CreateFrame2D for Image2D; -1 before creation or when
            /// the path is empty.
            /// </summary>
            int m_iFrameId = -1;

            public void ResetFrameId()
            {
                // Without a SpriteGenericComponent owner and a simple config nothing happens and
                // the previous id stays; otherwise the owner's visual is reset and the id is
                // recreated or cleared.
                if (GetOwner() != null)
                {
                    // ok init
                    if (GetOwner().SpriteConfig != null && GetOwner().SpriteConfig is SpriteConfigSimple_cl)
                    {
                        GetOwner().ResetVisual();
                        string s = (GetOwner().SpriteConfig as SpriteConfigSimple_cl).Image2D;
                        if (s != null && s.Count() > 0)
                        {
                            SpriteAdvancedManager _manager = SpriteAdvancedManager.GetInstance();
                            m_iFrameId = _manager.CreateFrame2D(s);
                        }
                        else
                        {
                            m_iFrameId = -1;
                        }
                    }
                }
            }

            protected override void OnCreateInternal()
            {
                ResetFrameId();
            }

            public override int GetCurrentFrameId()
            {
                return m_iFrameId;
            }
        }// End of SpriteSettingSimpleStill_cl

        public class SpriteSettingSimpleSequence_cl : SpriteSettingSimple_cl
        {
            /// <summary>
            /// Frame ids in the same order as the config's SequenceList, rebuilt by
            /// ResetFrameIdList.
            /// </summary>
            List<int> m_cFrameIdList = null;
            /// <summary>
            /// Counts UpdateFrameId calls; every LifeFrameBase-th call moves the index.
            /// </summary>
            uint m_iFrameCounter = 0;
            /// <summary>
            /// Index into the frame id list, wrapped by the sequence length.
            /// </summary>
            uint m_iFrameID = 0;

            /// <summary>
            /// Returns -1 when the id list is not built, the config has no sequence, or the index
            /// lies beyond the built list.
            /// </summary>
            public override int GetCurrentFrameId()
            {
                // ok init
                if (GetOwner().SpriteConfig != null && GetOwner().SpriteConfig is SpriteConfigSimpleSequence_cl)
                {
                    SpriteConfigSimpleSequence_cl _cfgsss
                    = (GetOwner().SpriteConfig as SpriteConfigSimpleSequence_cl);

                    if (m_cFrameIdList == null
                    || _cfgsss.SequenceList == null
                    || _cfgsss.SequenceList.Count() == 0)
                    {
                        return -1;
                    }


                    if (m_iFrameID < m_cFrameIdList.Count())
                    {
                        return m_cFrameIdList[(int)(m_iFrameID)];
                    }
                }

                return -1;
            }

            public uint LifeTimeBase { get; set; } = 0;


            /// <summary>
            /// Number of UpdateFrameId calls each image stays for; 0 freezes the sequence.
            /// </summary>
            public uint LifeFrameBase { get; set; } = 5;

            /// <summary>
            /// The counter is tested before it is incremented, so the first call advances at once:
            /// with LifeFrameBase 5 and three images the index goes 0 to 1 on call 1, 1 to 2 on
            /// call 6 and 2 to 0 on call 11. The owner's visual is reset on every call with a
            /// sequence config, even when the image does not change.
            /// </summary>
            public void UpdateFrameId()
            {
                // ok init
                if (GetOwner().SpriteConfig != null && GetOwner().SpriteConfig is SpriteConfigSimpleSequence_cl)
                {
                    GetOwner().ResetVisual();

                    SpriteConfigSimpleSequence_cl _cfgsss
                    = (GetOwner().SpriteConfig as SpriteConfigSimpleSequence_cl);

                    if (m_cFrameIdList == null
                    || _cfgsss.SequenceList == null
                    || _cfgsss.SequenceList.Count() == 0)
                    {
                        return;
                    }

                    uint prevId = m_iFrameID;

                    if (LifeFrameBase > 0 && _cfgsss.SequenceList != null)
                    {
                        if (((m_iFrameCounter++) % LifeFrameBase) == 0)
                        {
                            m_iFrameID = (m_iFrameID + 1) % (uint)(_cfgsss.SequenceList.Count());
                        }
                    }
                }// End of if (GetOwner().SpriteConfig != null && GetOwner().SpriteConfig is SpriteConfigSimpleSequence_cl)            
            }

            /// <summary>
            /// Frame ids are built when the setting is created, so SequenceList must already be
            /// filled, which the config-before-setting order in ResetType provides.
            /// </summary>
            protected override void OnCreateInternal()
            {
                ResetFrameIdList();
            }

            /// <summary>
            /// Everything inside the spriteConfigSimpleSequence_cl must has been set !!!
            /// </summary>
            public void ResetFrameIdList()
            {
                // The list is replaced even when no sequence config exists, leaving it empty so
                // GetCurrentFrameId returns -1; the frame index itself is not reset.
                m_cFrameIdList = new List<int>();

                // ok init
                if (GetOwner().SpriteConfig != null && GetOwner().SpriteConfig is SpriteConfigSimpleSequence_cl)
                {
                    GetOwner().ResetVisual();
                    SpriteConfigSimpleSequence_cl _cfgsss
                    = (GetOwner().SpriteConfig as SpriteConfigSimpleSequence_cl);

                    if (_cfgsss.SequenceList != null)
                    {
                        SpriteAdvancedManager _manager = SpriteAdvancedManager.GetInstance();
                        for (int i = 0; i < (_cfgsss.SequenceList.Count()); ++i)
                        {
                            // One CreateFrame2D call per file, keeping the file order.
                            m_cFrameIdList.Add(_manager.CreateFrame2D(_cfgsss.SequenceList[i]));
                        }
                    }
                }
            }

            /// <summary>
            /// Always true, so a sequence sprite is treated as animated however many images were
            /// found.
            /// </summary>
            public override bool HasFlipBookAnimation()
            {
                return true;
            }
        }



        /// <summary>
        /// Plays one named clip from an animation set. It keeps a normalized time from 0 to 1
        /// across the whole clip, samples the current Animation2DFrame from it, and raises
        /// OnAnimEndedHandler when the clip completes; the stateful setting relies on these events
        /// to leave transition states.
        /// </summary>
        public class SpriteSettingAdvancedMixed_cl : SpriteSetting_cl
        {
            public delegate void OnAnimEnded(SpriteSettingAdvancedMixed_cl animPlayed);
            /// <summary>
            /// Multicast delegate field; the stateful setting adds and removes OnAnimEndedCallback
            /// on it.
            /// </summary>
            public OnAnimEnded OnAnimEndedHandler;
            /// <summary>
            /// The set that names are looked up in, also the source for Animation_Values.
            /// </summary>
            Animation2DSet m_cAnimation2DSet = null;
            /// <summary>
            /// Last sampled frame, compared by reference so only a real frame change registers a
            /// material or texture change.
            /// </summary>
            Animation2DFrame m_cCurrentAnimation2DFrame = null;
            string m_sAnimation = null;
            /// <summary>
            /// Position within the bound clip, 0 at the start and 1 at the end.
            /// </summary>
            float normalizedTime = 0;

            /// <summary>
            /// -1 means no forced frame.
            /// </summary>
            int _forceCurrentFrame = -1;

            /// <summary>
            /// Copies only Loop, Animation and TimeScale. The clone has no owner or set, so its
            /// Animation setter leaves no clip bound until OnCreate runs with an owner, as the
            /// stateful setting does for its part clones.
            /// </summary>
            public SpriteSettingAdvancedMixed_cl DeepClone()
            {
                SpriteSettingAdvancedMixed_cl clone = new SpriteSettingAdvancedMixed_cl();
                clone.Loop = Loop;
                clone.Animation = Animation;
                clone.TimeScale = TimeScale;
                return clone;
            }

            /// <summary>
            /// Each of the three keys must be present, since SelectToken returns null for a missing
            /// one and the conversion is then called on null.
            /// </summary>
            public void InitFromStaticData(JToken jsonData)
            {
                Loop = jsonData.SelectToken("Loop").ToObject<bool>();
                Animation = jsonData.SelectToken("Animation").ToString();
                TimeScale = jsonData.SelectToken("TimeScale").ToObject<float>();
            }

            /// <summary>
            /// Order matters: the set is loaded, the stored name is checked against it and dropped
            /// if absent, and only then bound. ResetAnimation gets false, so an existing name is
            /// not replaced by the set's first animation.
            /// </summary>
            protected override void OnCreateInternal()
            {
                ResetGeneratedData(false);
                ResetAnimation(false);
                ValidateAnimation();
                ResetAnimation2D();
            }

            /// <summary>
            /// Clears a name that the set lacks, or any name when there is no set; a null name is
            /// left alone. Writing the field directly bypasses the Animation setter.
            /// </summary>
            void ValidateAnimation()
            {
                if (m_sAnimation != null)
                {
                    AtlasLoadingManager.DebugLog("Animation set to " + m_sAnimation);
                    // look the new animId in the current animation2DSet
                    if (m_cAnimation2DSet == null
                        || m_cAnimation2DSet != null && !m_cAnimation2DSet.Animations.ContainsKey(m_sAnimation))
                    {
                        m_sAnimation = null;
                    }

                }/// End of if (m_sAnimation != null)
            }

            /// <summary>
            /// Defaults to true, so a clip wraps and raises its end event once per pass.
            /// </summary>
            public bool Loop { get; set; } = true;
            IAnimation2D m_cAnimation2D = null;
            /// <summary>
            /// Multiplies the delta time; 0 freezes the clip and also suppresses end events.
            /// </summary>
            public float TimeScale { get; set; } = 1.0f;

            /// <summary>
            /// The choice list comes from Animation_Values. A new name updates the idle switch, is
            /// validated against the set only once the owner is Created, and is then bound by
            /// ResetAnimation2D, which clears the binding when the name is not found.
            /// </summary>
            [Choice("Animation_Values")]
            public string Animation
            {
                get
                {
                    return m_sAnimation;
                }
                set
                {
                    if (m_sAnimation != value)
                    {
                        m_sAnimation = value;
                        IsAnimationEnabled = EnableAnimation(value);
                        if (Owner?.Created ?? false)
                        {
                            ValidateAnimation();
                        }

                        ResetAnimation2D();

                    }/// End of if (m_sAnimation != value) { m_sAnimation = value;
                }
            }

            /// Use this to ensure getting the correct frameId ---- only use on init
            public int ForceCurrentFrame
            {
                get
                {
                    return _forceCurrentFrame;
                }
                // With a clip bound, any value other than -1 moves the time to that frame at once;
                // otherwise the value is kept for ResetAnimation2D to apply when a
                // SequenceAnimation2D is next bound.
                set
                {
                    _forceCurrentFrame = value;
                    if (_forceCurrentFrame != -1 && m_cAnimation2D != null)
                    {
                        normalizedTime = m_cAnimation2D.GetNormalizedForSpecificFrame(value);
                    }
                }
            }

            /// <summary>
            /// Frame index for the current time, ignoring the idle switch, or -1 with no clip
            /// bound.
            /// </summary>
            public int GetCurrentFrameFromNormalizedTime()
                => m_cAnimation2D != null ? m_cAnimation2D.GetFrameIndex(normalizedTime) : -1;

            /// <summary>
            /// False only while the animation name is exactly 'idle'; UpdateSprite then samples
            /// time 0.
            /// </summary>
            private bool IsAnimationEnabled { get; set; }

            /// <summary>
            /// The frame is sampled before time advances, so a time change shows on the next call.
            /// With 'idle' the sampled time is 0, yet normalizedTime still advances and end events
            /// still fire.
            /// </summary>
            public void UpdateSprite(float deltaTimeMs = 0f)
            {
                float time = IsAnimationEnabled ? normalizedTime : 0;
                Animation2DFrame animFrame = m_cAnimation2D?.GetFrame(time);
                if (animFrame != m_cCurrentAnimation2DFrame) // reference test only
                {
                    m_cCurrentAnimation2DFrame = animFrame;
                    Owner?.RegisterMaterialAndOrTextureChange();
                }

                if (m_cAnimation2D != null && (m_cAnimation2D.GetLength() > 0))
                {
                    if (TimeScale != 0)
                    { 
                        float prevNormalTime = normalizedTime;
                        // The advance is a fraction of the clip: seconds times TimeScale times
                        // FrameRate divided by frame count. For 100 ms, TimeScale 1, 10 fps and 20
                        // frames that is 0.1*10/20 = 0.05 per call, so the clip ends after 20
                        // calls, two seconds.
                        normalizedTime += ((deltaTimeMs * TimeScale / 1000.0f) * m_cAnimation2D.FrameRate / m_cAnimation2D.GetLength());
                        // True only when the previous call had already left the time at or past 1,
                        // which for a non-looping clip means it was clamped there.
                        bool animOver = prevNormalTime >= 1d;
                        if (normalizedTime > 1f && !animOver)
                        {
                            OnAnimEndedHandler?.Invoke(this);
                        }

                        // A looping clip drops back below 1 after each pass, so each pass raises
                        // the event once; a time landing exactly on 1.0 wraps to 0 with no event,
                        // because the end test is strictly greater.
                        if (Loop)
                        {
                            while (normalizedTime >= 1f)
                            {
                                normalizedTime -= 1f;
                            }
                        }
                        else if (normalizedTime > 1f) // callbaback only once if not loop
                        {
                            // The clamp holds the time at 1, so every later call sees animOver and
                            // raises nothing more.
                            if (!animOver)
                            {
                                OnAnimEndedHandler?.Invoke(this);
                            }
                            normalizedTime = 1;
                        }
                    }
                }
                else
                {
                    // With no clip bound or a zero-length one, the end event fires on every call,
                    // so a stateful transition state without a clip completes on its first update.
                    OnAnimEndedHandler?.Invoke(this);
                }
            }
            /// <summary>
            /// Feeds the editor choice for Animation: each key maps to itself, and the result is
            /// empty when no set is loaded.
            /// </summary>
            [Browsable(false)]
            [TemplateIgnore]
            public Dictionary<string, string> Animation_Values
            {
                get
                {
                    Dictionary<string, string> result = new Dictionary<string, string>();
                    if (m_cAnimation2DSet != null)
                    {
                        foreach (KeyValuePair<string, IAnimation2D> animation in m_cAnimation2DSet.Animations)
                        {
                            result.Add(animation.Key, animation.Key);
                        }
                    }
                    return result;
                }
            }
            /// <summary>
            /// Raw access with no range check or frame refresh; UpdateSprite samples a new value on
            /// its next call.
            /// </summary>
            [TemplateIgnore]
            [Browsable(true)]
            public float NormalizedTime { get => normalizedTime; set => normalizedTime = value; }

            /// <summary>
            /// Setting up the anim2dset if needed
            /// </summary>
            /// <param name="init"></param>
            public void ResetGeneratedData(bool init)
            {
                // reset only in oninit !
                if (init)
                {
                    // used to keep anim data if any
                    m_cAnimation2DSet = null;
                }

                // init true drops the current set first; with false the old set is kept whenever
                // neither source below applies. A StaticDataKey wins over the config, and
                // otherwise only the first entry of a non-empty AnimationSetEntryList is used.
                // Because a part setting's Owner is the component, every part of a stateful sprite
                // reads the same key or config and gets the same set, differing only by animation
                // name.
                if (Owner is SpriteGenericComponent)
                {
                    SpriteAdvancedManager _manager = SpriteAdvancedManager.GetInstance();
                    var own = (Owner as SpriteGenericComponent);

                    if (!String.IsNullOrEmpty(own.StaticDataKey))
                    {
                        /// if stadata, reset at start from static
                        m_cAnimation2DSet = _manager.StaticSpriteDatabase.GetEntry(own.StaticDataKey).AnimSet;
                    }
                    else if (own.SpriteConfig != null && own.SpriteConfig is SpriteConfigAdvancedMixed_cl)
                    {
                        /// keep anim of current setting if any
                        SpriteConfigAdvancedMixed_cl _cfgabm
                        = (own.SpriteConfig as SpriteConfigAdvancedMixed_cl);

                        var listentry = _cfgabm.AnimationSetEntryList;

                        // must be at least one anim
                        if (_cfgabm.AnimationSetEntryList?.Count() > 0)
                        {
                            AnimationSetEntry _entry = listentry.First();

                            m_cAnimation2DSet = _manager.CreateAnimationSetFromEntry(_entry);
                        }

                    }// End of else if (own.SpriteConfig != null && own.SpriteConfig is SpriteConfigAdvancedMixed_cl)                    
                }// End of if (Owner is SpriteGenericComponent)
            }

            /// <summary>
            /// Does nothing unless init is true; then it unbinds the clip and picks the set's first
            /// animation by enumeration order, or clears the name, through the Animation setter so
            /// the choice is validated and bound.
            /// </summary>
            public void ResetAnimation(bool init)
            {
                if (init)
                {
                    m_cAnimation2D = null;
                    if (m_cAnimation2DSet != null
                        && m_cAnimation2DSet.Animations != null
                        && m_cAnimation2DSet.Animations.Any())
                    {
                        Animation = m_cAnimation2DSet.Animations.First().Key;
                    }
                    else
                    {
                        Animation = null;
                    }
                }
            }

            /// <summary>
            /// Binds m_sAnimation to a clip from the set. Rebinding happens only when the looked-up
            /// clip differs from the bound one, so a repeat call for the same clip keeps its time;
            /// a new clip starts at 0 or, for a SequenceAnimation2D, at the forced frame. A null
            /// name, missing set or unknown name clears the binding, and SetOnUpdate is requested
            /// in both outcomes once the owner's OnCreate has run.
            /// </summary>
            public void ResetAnimation2D()
            {
                bool isAnimationOk = false;

                if (m_sAnimation != null)
                {
                    AtlasLoadingManager.DebugLog("Animation set to " + m_sAnimation);
                    IsAnimationEnabled = EnableAnimation(m_sAnimation);

                    IAnimation2D currAnim = null;
                    if (m_cAnimation2DSet != null
                        && m_cAnimation2DSet.Animations.TryGetValue(m_sAnimation, out currAnim))
                    {
                        AtlasLoadingManager.DebugLog("Animation set to is OK newAnim is " + currAnim.Id);
                        if (currAnim != m_cAnimation2D)
                        {
                            m_cAnimation2D = currAnim;
                            if (m_cAnimation2D is SequenceAnimation2D)
                            {
                                normalizedTime = _forceCurrentFrame == -1 ? 0f : m_cAnimation2D.GetNormalizedForSpecificFrame(_forceCurrentFrame);
                            }
                            else
                            {
                                normalizedTime = 0f;
                            }
                            m_cCurrentAnimation2DFrame = null;
                            // A zero delta samples the new clip's first frame without moving time.
                            UpdateSprite();
                            Owner?.RegisterMaterialAndOrTextureChange();
                        }
                        isAnimationOk = true;
                        if (Owner != null && Owner.IsOnCreateCalled())
                        {
                            // this code is usefull for the editor, when changing the parameters of this component
                            Owner.SetOnUpdate();
                        }
                    }/// End of if (m_cAnimation2DSet != null && m_cAnimation2DSet.Animations.TryGetValue(m_sAnimation, out curAnim))
                }/// End of if (m_sAnimation != null)

                if (!isAnimationOk)
                {
                    m_cCurrentAnimation2DFrame = null;
                    m_cAnimation2D = null;
                    if (Owner != null && Owner.IsOnCreateCalled())
                    {
                        // this code is usefull for the editor, when changing the parameters of this component
                        Owner.SetOnUpdate();
                    }
                }

            }/// End of void resetAnimation2D ()


            /// <summary>
            /// Case-sensitive: only exactly 'idle' disables playback; null and every other name,
            /// 'Idle' included, enable it.
            /// </summary>
            [Scriptable]
            private bool EnableAnimation(string whichAnimName)
            {
                return !(whichAnimName != null && whichAnimName == "idle");
            }

            /// <summary>
            /// The first texture index of the sampled frame is the frame id; no sampled frame, or
            /// one with no indices, gives -1.
            /// </summary>
            public override int GetCurrentFrameId()
            {
                return m_cCurrentAnimation2DFrame != null && m_cCurrentAnimation2DFrame.FrameTextureIndices.Count > 0 ? m_cCurrentAnimation2DFrame.FrameTextureIndices.First() : -1;
            }

            /// <summary>
            /// True only while a clip with at least one frame is bound.
            /// </summary>
            public override bool HasFlipBookAnimation()
            {
                return (m_cAnimation2D?.GetLength() ?? 0) > 0;
            }
        }//End of SpriteSettingAdvancedMixed_cl


        /// <summary>
        /// Runs a per-part state machine. Each named part in PartsSSAMs holds one PartData per
        /// value of States at the index equal to the enum value, so Idle is entry 0 and DoneToIdle
        /// entry 5. The selected part is deep-cloned into CurrentPartSSAMs, only the clone for
        /// CurrentState plays, and end events from the three transition clips move the state on.
        /// </summary>
        public class SpriteSettingStatefulAdvancedMixed_cl : SpriteSetting_cl
        {
            public enum States
            {
                Idle,
                StartWorking,
                Working,
                EndWorking,
                DoneIdle,
                DoneToIdle
            }

            /// <summary>
            /// Creates the editor helper that adds parts, holding a reference back to this setting.
            /// </summary>
            public SpriteSettingStatefulAdvancedMixed_cl()
            {
                AddNewPartStates = new PartCreator(this);
            }

            [Browsable(true)]
            [TemplateIgnore]
            public PartCreator AddNewPartStates { get; set; }
            /// <summary>
            /// Editor helper: a name typed into AddNewPartName plus the verb adds a part with six
            /// fresh settings, or fetches the existing part with that name, and selects it.
            /// </summary>
            public class PartCreator
            {
                private SpriteSettingStatefulAdvancedMixed_cl parent;

                public PartCreator(SpriteSettingStatefulAdvancedMixed_cl owner)
                {
                    parent = owner;
                }

                [TemplateIgnore]
                [Browsable(true)]
                public string AddNewPartName { get; set; }

                [Verb]
                public void DoAddPartName()
                {
                    var ps = parent.AddPartNameStates(AddNewPartName);
                    // Selecting the name also rebuilds CurrentPartSSAMs through RefreshContext.
                    parent.CurrentPartName = AddNewPartName;
                }
            }

            string _currentPartName;
            [Choice("PartsSSAMsWithEmpty")]
            public string CurrentPartName
            {
                get
                {
                    return _currentPartName;
                }
                // Every assignment, even of the same name, rebuilds the clones; an unknown name
                // leaves the previous clones in place.
                set
                {
                    _currentPartName = value;
                    RefreshContext();
                }
            }

            /// <summary>
            /// The three states that end by themselves through an animation event; Idle, Working
            /// and DoneIdle hold until a filter change.
            /// </summary>
            public bool IsTransitionState
            {
                get => _currentState == States.StartWorking || _currentState == States.EndWorking || _currentState == States.DoneToIdle;
            }

            /// <summary>
            /// A transition counts as playable only if the current state's clip has frames.
            /// </summary>
            public bool IsValidTransitionAnim
            {
                get => HasFlipBookAnimation();
            }

            /// <summary>
            /// Starts as Idle, the enum's zero value.
            /// </summary>
            States _currentState;
            /// <summary>
            /// CurrentPartState and CurrentPartSSAMs have the same order of index, so we could use 
            /// </summary>
            public States CurrentState
            {
                get
                {
                    return _currentState;
                }
                // The field is written first so that CurrentSSAM and CurrentPartData already refer
                // to the new state when its clip is reset and the shortcut is checked.
                set
                {
                    var stateChanged = _currentState != value;
                    _currentState = value;
                    if (stateChanged)
                    {
                        // reset the animation
                        CurrentSSAM?.ResetAnimation2D();

                        if (IsTransitionState)
                        {
                            // anim are not necesseraly visual, so when we don't see it show it directly
                            if(!IsValidTransitionAnim || CurrentPartData != null && !CurrentPartData.IsVisible)
                            {
                                 OnAnimEndedCallback(GetSSAMOfState(_currentState));
                            }
                        }

                        Owner?.RegisterMaterialAndOrTextureChange();
                    }

                    // Applied even when the state is unchanged: the owner is shown and enabled
                    // only if the current state's PartData exists and is visible.
                    if (Owner != null)
                    {
                        Owner.IsVisible =Owner.Enabled = CurrentPartData?.IsVisible ?? false;
                    }
                }
            }

            /// <summary>
            /// Builds one PartStates per element of a JSON array, in array order.
            /// </summary>
            public static List<PartStates> InitFromStaticData(JToken data)
            {
                List<PartStates> result = new List<PartStates>();

                foreach (var d in data)
                {
                    PartStates partStates = new PartStates();
                    partStates.InitFromStaticData(d);
                    result.Add(partStates);
                }

                return result;
            }

            /// <summary>
            /// Source list of parts; unlike CurrentPartSSAMs it is never cloned here.
            /// </summary>
            public List<PartStates> _partsSSAMs = new List<PartStates>();

            /// <summary>
            /// Per-component working copies of the selected part, indexed by States; null until a
            /// part is selected, and changes to them are not written back to PartsSSAMs.
            /// </summary>
            [TemplateIgnore]
            [Browsable(true)]
            public List<PartData> CurrentPartSSAMs { get; set; } = null;

            /// <summary>
            /// Replacing the list re-selects CurrentPartName from the new list at once.
            /// </summary>
            [Browsable(false)]
            public List<PartStates> PartsSSAMs { get { return _partsSSAMs; } set { _partsSSAMs = value; RefreshContext(); } }

            /// <summary>
            /// Choice source for CurrentPartName. With no parts it offers a single empty entry;
            /// otherwise each name maps to itself, so part names must be distinct, as ToDictionary
            /// rejects duplicate keys.
            /// </summary>
            [TemplateIgnore]
            [Browsable(false)]
            Dictionary<string, string> PartsSSAMsWithEmpty
            {
                get
                {
                    if (PartsSSAMs.Count <= 0)
                    {
                        Dictionary<string, string> pwempty = new Dictionary<string, string>();
                        pwempty.Add(string.Empty, string.Empty);
                        return pwempty;
                    }
                    return PartsSSAMs.ToDictionary(p => p.partname, v => v.partname);
                }
            }

            /// <summary>
            /// Clones the named part's data, and each PartData clone needs a non-null ssam. The
            /// settings keep only Loop, Animation and TimeScale, so they play only after OnCreate
            /// gives them an owner and a set; a missing name keeps the old list.
            /// </summary>
            void RefreshContext()
            {
                PartStates partStates = GetPartStates(CurrentPartName);
                if (partStates != null)
                {

                    List<PartData> ces = partStates.partdatas;
                    CurrentPartSSAMs = new List<PartData>();
                    foreach (var e in ces)
                    {
                        CurrentPartSSAMs.Add(e.DeepClone());
                    }
                }
            }

            /// <summary>
            /// Lazily yields the non-null settings of the current clones, or nothing when no part
            /// is selected.
            /// </summary>
            public IEnumerable<SpriteSettingAdvancedMixed_cl> SSAMIterator()
            {
                if (CurrentPartSSAMs == null) { yield break; }

                foreach (var pdata in CurrentPartSSAMs)
                {
                    if (pdata != null && pdata.ssam != null)
                    {
                        yield return pdata.ssam;
                    }
                }
            }

            public override bool HasFlipBookAnimation()
            {
                return CurrentSSAM?.HasFlipBookAnimation() ?? false;
            }

            /// <summary>
            /// Null when no part is selected or the part has fewer entries than the state's index.
            /// </summary>
            [TemplateIgnore]
            [Browsable(true)]
            public PartData CurrentPartData => GetPartDataOfState(CurrentState);

            public SpriteSettingAdvancedMixed_cl CurrentSSAM => CurrentPartData?.ssam;

            /// <summary>
            /// For example, a part with only three entries returns data for Idle, StartWorking and
            /// Working, and null for EndWorking, DoneIdle and DoneToIdle.
            /// </summary>
            public PartData GetPartDataOfState(States state)
            {
                if (CurrentPartSSAMs == null) return null;
                if (CurrentPartSSAMs.Count > (int)state)
                {
                    return CurrentPartSSAMs[(int)state];
                }
                return null;
            }

            public SpriteSettingAdvancedMixed_cl GetSSAMOfState(States state)
            {
                var data = GetPartDataOfState(state);
                return data?.ssam;
            }

            /// <summary>
            /// First part with exactly that name, or null.
            /// </summary>
            public PartStates GetPartStates(string partname)
            {
                return PartsSSAMs.FirstOrDefault((p) => p.partname == partname);
            }

            /// <summary>
            /// Detaches OnAnimEndedCallback from the current clones when the garbage collector
            /// finalizes this setting.
            /// </summary>
            ~SpriteSettingStatefulAdvancedMixed_cl()
            {
                RemoveAllCallbacks();
            }

            void RemoveAllCallbacks()
            {
                foreach (var ssam in SSAMIterator())
                {
                    ssam.OnAnimEndedHandler -= OnAnimEndedCallback;
                }
            }

            /// <summary>
            /// Returns an existing part of that name unchanged. A new part gets one PartData per
            /// States value in ascending enum order, which keeps index and state aligned; each
            /// setting is owned by this setting's Owner and initialised at once, so it loads the
            /// component's animation set with no animation chosen. The part is added to PartsSSAMs
            /// but not selected.
            /// </summary>
            public PartStates AddPartNameStates(string partname)
            {
                PartStates res = GetPartStates(partname);
                if (res != null) return res;

                PartStates newstates = new PartStates();
                newstates.partname = partname;
                newstates.partdatas = new List<PartData>();
                foreach (States state in Enum.GetValues(typeof(States)))
                {
                    PartData pdata = new PartData();
                    pdata.ssam = new SpriteSettingAdvancedMixed_cl();
                    pdata.ssam.Owner = Owner;// if force setting is desirable
                    pdata.ssam.OnCreate();
                    newstates.partdatas.Add(pdata);
                }
                PartsSSAMs.Add(newstates);
                return newstates;
            }

            public class PartData
            {
                /// <summary>
                /// ssam must be set, as it is cloned too.
                /// </summary>
                public PartData DeepClone()
                {
                    PartData clone = new PartData();
                    clone.StateName = StateName;
                    clone.IsVisible = IsVisible;
                    clone.ssam = ssam.DeepClone();
                    return clone;
                }

                /// <summary>
                /// Expects StateName, IsVisible and ssam keys; the IsVisible default of true
                /// applies only to PartData built in code.
                /// </summary>
                public void InitFromStaticData(JToken jsonData)
                {
                    StateName = jsonData.SelectToken("StateName").ToString();

                    IsVisible = jsonData.SelectToken("IsVisible").ToObject<bool>();

                    ssam = new SpriteSettingAdvancedMixed_cl();
                    ssam.InitFromStaticData(jsonData.SelectToken("ssam"));
                }

                public string StateName { get; set; }
                public bool IsVisible { get; set; } = true;
                public SpriteSettingAdvancedMixed_cl ssam { get; set; }
            }

            public class PartStates
            {
                public string partname;
                public List<PartData> partdatas = new List<PartData>();

                /// <summary>
                /// Appends to partdatas rather than replacing it; the JSON order becomes the state
                /// index, so entries must follow the order of States.
                /// </summary>
                public void InitFromStaticData(JToken jsonData)
                {
                    partname = jsonData.SelectToken("partname").ToString();

                    foreach (var partData in jsonData.SelectToken("partdatas"))
                    {
                        PartData data = new PartData();
                        data.InitFromStaticData(partData);
                        partdatas.Add(data);
                    }
                }

            }

            /// <summary>
            /// Maps a finished transition clip to the next settled state: StartWorking to Working,
            /// EndWorking to DoneIdle, DoneToIdle to Idle. Any other setting changes nothing, yet
            /// the current state is still reported. Entering a settled state triggers no further
            /// shortcut, so the chain stops after one step.
            /// </summary>
            public void OnAnimEndedCallback(SpriteSettingAdvancedMixed_cl endedAnim)
            {
                if (endedAnim == GetSSAMOfState(States.StartWorking))
                {
                    CurrentState = States.Working;
                }
                else if (endedAnim == GetSSAMOfState(States.EndWorking))
                {
                    CurrentState = States.DoneIdle;
                }
                else if (endedAnim == GetSSAMOfState(States.DoneToIdle))
                {
                    CurrentState = States.Idle;
                }

                // use to trigger level change event between composites for example
                GetOwner().PartTransitionIsOver(CurrentState);
            }

            /// <summary>
            /// A StaticDataKey replaces PartsSSAMs from the database, which also refreshes the
            /// clones. With no part selected, the first part is chosen, or the empty name when
            /// there are none. Each clone then gets the component as owner and runs OnCreate,
            /// loading the shared set and binding its animation; only the three transition clones
            /// are subscribed, and visibility is finally set from the current state's data, hiding
            /// and disabling the owner when there is none.
            /// </summary>
            protected override void OnCreateInternal()
            {

                SpriteAdvancedManager _manager = SpriteAdvancedManager.GetInstance();
                var own = Owner as SpriteGenericComponent;
                if (own != null && !String.IsNullOrEmpty(own.StaticDataKey))
                {
                    PartsSSAMs = _manager.StaticSpriteDatabase.GetEntry(own.StaticDataKey).PartsSSAMs;
                }

                if (string.IsNullOrEmpty(CurrentPartName))
                {
                    CurrentPartName = PartsSSAMs.Count > 0 ? PartsSSAMs.Select((n) => n.partname).First() : string.Empty;
                }

                foreach (var ssam in SSAMIterator())
                {
                    ssam.Owner = Owner; // force owner as editor may not have set it. otherwise onoption loop
                    ssam.OnCreate();
                }

                // register the only animations that interests us
                var ssamswt = GetSSAMOfState(States.StartWorking);
                if (ssamswt != null)
                {
                    ssamswt.OnAnimEndedHandler += OnAnimEndedCallback;
                }

                var ssamew = GetSSAMOfState(States.EndWorking);
                if (ssamew != null)
                {
                    ssamew.OnAnimEndedHandler += OnAnimEndedCallback;
                }

                var ssamdi = GetSSAMOfState(States.DoneToIdle);
                if (ssamdi != null)
                {
                    ssamdi.OnAnimEndedHandler += OnAnimEndedCallback;
                }

                if (Owner != null)
                {
                    Owner.IsVisible = Owner.Enabled = CurrentPartData?.IsVisible ?? false;
                }
            }

            /// <summary>
            /// Only the current state's clip advances; clips of other states keep their time until
            /// selected again.
            /// </summary>
            public void UpdateSprite(float deltaTimeMs)
            {
                if (CurrentSSAM != null)
                {
                    CurrentSSAM.UpdateSprite(deltaTimeMs);
                }
            }

            /// <summary>
            /// -1 when no part or state data is present.
            /// </summary>
            public override int GetCurrentFrameId()
            {
                return CurrentSSAM?.GetCurrentFrameId() ?? -1;
            }
        }
        #endregion
        #endregion

        ////////////////////////////////////////////////////////////////////////////m_cSpriteConfig
        EnumSpriteType eSpriteType = EnumSpriteType.Simple_Still;
        /// <summary>
        /// Backing field; null until ResetType or an assignment fills it.
        /// </summary>
        SpriteConfig_cl m_cSpriteConfig = null;
        ////////////////////////////////////////////////////////////////////////////m_cSpriteSetting

        [Category("EntryData")]
        public SpriteSetting_cl SpriteSetting
        {
            get
            {
                return m_cSpriteSetting;
            }

            // Needs a non-null value. The setting's OnCreate runs only if its flag is set and a
            // config is already attached, after which the flag is cleared; a setting assigned
            // before any config is initialised later by the SpriteConfig setter's cascade.
            set
            {
                m_cSpriteSetting = value;
                m_cSpriteSetting.Owner = this;

                if (m_cSpriteSetting.IsInitialization())
                {
                    if (SpriteConfig != null)
                    {
                        m_cSpriteSetting.OnCreate();
                        m_cSpriteSetting.DisableInitialization();
                    }
                }
            }
        }

        SpriteSetting_cl m_cSpriteSetting = null;

        [Category("EntryData")]
        public SpriteState_cl SpriteState
        {
            get
            {
                return m_cSpriteState;
            }

            // Unlike the setting, the state's OnCreate also requires the component to be Created,
            // and its flag is not cleared here.
            set
            {
                m_cSpriteState = value;
                m_cSpriteState.Owner = this;
                if (m_cSpriteState.IsInitialization())
                {
                    if (SpriteConfig != null && Created)
                    {
                        m_cSpriteState.OnCreate();
                    }
                }
            }
        }
        ////////////////////////////////////////////////////////////////////////////m_cSpriteState
        SpriteState_cl m_cSpriteState = null;

        ////////////////////////////////////////////////////////////////////////////

        [FastAccess]
        public class SpriteState_cl
        {
            /// <summary>
            /// Empty by default; handed to the owner through SetAttachmentName.
            /// </summary>
            string m_sAttachmentName = "";

            public string AttachmentName
            {
                get
                {
                    return m_sAttachmentName;
                }

                // A new name is applied at once when the owner is Created; otherwise it waits for
                // OnCreate.
                set
                {
                    if (m_sAttachmentName != value)
                    {
                        m_sAttachmentName = value;
                        if (Owner?.Created ?? false)
                        {
                            GetOwner().SetAttachmentName(m_sAttachmentName);
                        }
                    }
                }
            }

            bool m_bInitialization = true;

            [TemplateIgnore]
            [Browsable(false)]
            public SpriteBaseComponent Owner
            {
                get;
                set;
            }

            public SpriteGenericComponent GetOwner()
            {
                return Owner as SpriteGenericComponent;
            }

            /// <summary>
            /// Always reapplies the stored name, including the empty default.
            /// </summary>
            protected virtual void OnCreateInternal()
            {
                GetOwner().SetAttachmentName(m_sAttachmentName);
            }

            public void OnCreate()
            {
                OnCreateInternal();
            }

            public void DisableInitialization()
            {
                m_bInitialization = false;
            }

            public bool IsInitialization()
            {
                return m_bInitialization;
            }

            public string PartName { get; set; } = "";
            public string StateName { get; set; } = "";
        }
    }
}
