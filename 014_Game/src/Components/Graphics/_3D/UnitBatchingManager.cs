/*
 * Keeps per-unit render data for unit batching in a single global manager that GetInstance finds.
 * Register gives each UnitBatchingComponent a slot in UnitDataList, reusing freed slots, and calls
 * CreateBatchData. Unregister calls DestroyBatchData to dispose meshes, materials and game
 * objects, then frees the slot for reuse. On every render pass, OnRender copies the current world
 * matrices of the original mesh components into the batched materials' instance parameters, so the
 * batched geometry follows moving units. Totals of draw calls and triangles before and after
 * batching are kept here and reduced as units leave, and the info strings are rebuilt from them.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Graphics._3D
{
    [Ixtarex.Engine.Component("Graphics/Unit Batching Manager", false)]
    [Ixtarex.Engine.KeepInHeadlessMode(false)]
    public partial class UnitBatchingManager : Component
    {
        /// <summary>
        /// referinta globala a unitBatchingManager
        /// </summary>
        public static UnitBatchingManager GetInstance()
        {
            // Looks the manager up on the application's world on each call rather than caching it.
            return GameApplication.Instance.World.GetGlobalComponent<UnitBatchingManager>();
        }

        private static readonly int MAX_INSTANCES_PER_BATCH = 32;
        private static readonly int MAX_VERTEX_ID_VALUE = ushort.MaxValue; //65535
        private static readonly int MAX_INDEX_ID_VALUE = int.MaxValue; //2147483647
        /// <summary>
        /// Integer division gives 65535 / 3 = 21845 vertices, and 21845 * 3 = 65535 indices, so the
        /// index cap equals the 16-bit vertex id maximum.
        /// </summary>
        private static readonly int MAX_VERTEX_PER_BATCH = (MAX_VERTEX_ID_VALUE / 3); //21845
        private static readonly int MAX_INDEX_PER_BATCH = (MAX_VERTEX_PER_BATCH * 3);

        /// <summary>
        /// Child object created in OnCreate with CanSave turned off, and destroyed in OnDestroy.
        /// </summary>
        [Ixtarex.Aspects.FastAccess]
        GameObject UnitBatchingGameObject = null;

        [Ixtarex.Aspects.FastAccess]
        public HashSet<UnitBatchingComponent> RegisteredUnitBatchingComponentSet = new HashSet<UnitBatchingComponent>();

        /// <summary>
        /// Stack of freed registration ids, reused last-in first-out. After registering 0, 1 and 2
        /// and then unregistering 1 and 2, the next Register gets 2 and the one after it gets 1.
        /// </summary>
        [Ixtarex.Aspects.FastAccess]
        private Stack<int> UnitIdDispenser = new Stack<int>();

        /// <summary>
        /// Indexed by RegistrationId. A null entry is a freed slot whose id waits in
        /// UnitIdDispenser, and OnRender skips it.
        /// </summary>
        [Ixtarex.Aspects.FastAccess]
        public List<UnitData_cl> UnitDataList = new List<UnitData_cl>();

        /// <summary>
        /// Manager-wide totals; DestroyBatchData subtracts a leaving unit's own counts from them.
        /// </summary>
        [Ixtarex.Aspects.FastAccess]
        public int BeforeBatchingNumDrawCalls = 0;
        [Ixtarex.Aspects.FastAccess]
        public int AfterBatchingNumDrawCalls = 0;
        [Ixtarex.Aspects.FastAccess]
        public int BeforeBatchingNumTriangles = 0;
        [Ixtarex.Aspects.FastAccess]
        public int AfterBatchingNumTriangles = 0;

        [Ixtarex.Aspects.FastAccess]
        private string BeforeBatchingDataInfoInternal = "";
        [Ixtarex.Aspects.FastAccess]
        private string AfterBatchingDataInfoInternal = "";

        [System.ComponentModel.Browsable(true)]
        [Ixtarex.Templates.TemplateIgnore(true)]
        [System.ComponentModel.Category("+INFO")]
        public string BeforeBatchingDataInfo
        {
            get
            {
                return this.BeforeBatchingDataInfoInternal;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [Ixtarex.Templates.TemplateIgnore(true)]
        [System.ComponentModel.Category("+INFO")]
        public string AfterBatchingDataInfo
        {
            get
            {
                return this.AfterBatchingDataInfoInternal;
            }
        }

        protected override void OnCreate()
        {
            this.UnitBatchingGameObject = this.GameObject.AddGameObject(null, "UnitBatching");
            this.UnitBatchingGameObject.CanSave = false;
            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.UnitBatchingGameObject.Destroy();
            this.UnitBatchingGameObject = null;
        }

        public void Register(UnitBatchingComponent ubc)
        {
            // Registering a component already in the set is a no-op, so it keeps its id and its
            // data.
            if (!this.RegisteredUnitBatchingComponentSet.Contains(ubc))
            {
                int registrationId = -1;
                UnitData_cl unitData = new UnitData_cl();
                // A popped id always names a slot that Unregister set to null, so overwriting it
                // loses nothing.
                if (this.UnitIdDispenser.Count > 0) //reuse old id
                {
                    registrationId = this.UnitIdDispenser.Pop();
                    this.UnitDataList[registrationId] = unitData;
                }
                else //create new id
                {
                    registrationId = this.UnitDataList.Count;
                    this.UnitDataList.Add(unitData);
                }

                // The id and the set membership are in place before CreateBatchData runs on the
                // fresh UnitData_cl.
                ubc.RegistrationId = registrationId;
                this.RegisteredUnitBatchingComponentSet.Add(ubc);
                CreateBatchData(ubc);
            }
        }

        public void Unregister(UnitBatchingComponent ubc)
        {
            if (this.RegisteredUnitBatchingComponentSet.Contains(ubc))
            {
                // DestroyBatchData reads UnitDataList[ubc.RegistrationId], so it must run before
                // the slot is nulled and the id is reset to -1.
                DestroyBatchData(ubc);
                this.RegisteredUnitBatchingComponentSet.Remove(ubc);
                this.UnitDataList[ubc.RegistrationId] = null;
                // The id is pushed before the reset, because afterwards only -1 would remain.
                this.UnitIdDispenser.Push(ubc.RegistrationId);
                ubc.RegistrationId = -1;
            }
        }

        public void SetVisible(UnitBatchingComponent ubc)
        {
            // Unregistered components are ignored. Disabling UnitGameObject also makes OnRender
            // skip this unit's matrix updates.
            if (this.RegisteredUnitBatchingComponentSet.Contains(ubc))
            {
                UnitData_cl unitData = this.UnitDataList[ubc.RegistrationId];
                unitData.UnitGameObject.Enabled = ubc.Visible;
            }
        }

        private void DestroyBatchData(UnitBatchingComponent ubc)
        {
            UnitData_cl unitData = this.UnitDataList[ubc.RegistrationId];
            // The dictionary values are copied into a list, so the loop walks a fixed snapshot.
            List<UnitData_cl.BatcheableData_cl> batcheableDataList = unitData.BatcheableDataDictionary.Values.ToList<UnitData_cl.BatcheableData_cl>();

            // Example: totals of 10 draw calls and 500 triangles, minus a unit's 4 and 200, leave
            // the string NumDrawCalls: 6 | NumTriangles: 300.
            this.BeforeBatchingNumDrawCalls -= ubc.BeforeBatchingNumDrawCalls;
            this.AfterBatchingNumDrawCalls -= ubc.AfterBatchingNumDrawCalls;
            this.BeforeBatchingNumTriangles -= ubc.BeforeBatchingNumTriangles;
            this.AfterBatchingNumTriangles -= ubc.AfterBatchingNumTriangles;
            this.BeforeBatchingDataInfoInternal = "NumDrawCalls: " + this.BeforeBatchingNumDrawCalls + " | NumTriangles: " + this.BeforeBatchingNumTriangles;
            this.AfterBatchingDataInfoInternal = "NumDrawCalls: " + this.AfterBatchingNumDrawCalls + " | NumTriangles: " + this.AfterBatchingNumTriangles;
            // The component's own counters go to zero, so a later subtraction cannot remove them
            // twice, and its info strings then show zeros.
            ubc.BeforeBatchingNumDrawCalls = 0;
            ubc.AfterBatchingNumDrawCalls = 0;
            ubc.BeforeBatchingNumTriangles = 0;
            ubc.AfterBatchingNumTriangles = 0;
            ubc.BeforeBatchingDataInfoInternal = "NumDrawCalls: " + ubc.BeforeBatchingNumDrawCalls + " | NumTriangles: " + ubc.BeforeBatchingNumTriangles;
            ubc.AfterBatchingDataInfoInternal = "NumDrawCalls: " + ubc.AfterBatchingNumDrawCalls + " | NumTriangles: " + ubc.AfterBatchingNumTriangles;

            unitData.VisibleMeshComponentList.Clear();

            for (int bictr = 0, bictrMax = batcheableDataList.Count; bictr < bictrMax; ++bictr)
            {
                UnitData_cl.BatcheableData_cl batcheableData = batcheableDataList[bictr];
                batcheableData.MC.ClearParts();
                GameObject go = batcheableData.MC.GameObject;
                // The mesh component is detached from its game object before it is disposed. Its
                // material and every batch part material are disposed as well, and the references
                // are cleared.
                go.RemoveComponent(batcheableData.MC);
                batcheableData.MC.Dispose();
                batcheableData.MC = null;
                batcheableData.MATERIAL.Dispose();
                batcheableData.MATERIAL = null;

                for (int i = 0; i < batcheableData.BatchPartArray.Length; ++i)
                {
                    UnitData_cl.BatcheableData_cl.BatchPart_cl bp = batcheableData.BatchPartArray[i];
                    bp.MATERIAL.Dispose();
                    bp.MATERIAL = null;
                }
                batcheableData.BatchPartArray = null;
            }
            List<UnitData_cl.UnbatcheableData_cl> unbatcheableDataList = unitData.UnbatcheableDataList;

            for (int ubictr = 0, ubictrMax = unbatcheableDataList.Count; ubictr < ubictrMax; ++ubictr)
            {
                UnitData_cl.UnbatcheableData_cl unbatcheableData = unbatcheableDataList[ubictr];
                unbatcheableData.MATERIAL.Dispose();
                unbatcheableData.MATERIAL = null;
                unbatcheableData.MC.ClearParts();
                // Each unbatchable entry has its own NODE game object, which is destroyed after
                // its mesh component has been removed and disposed.
                unbatcheableData.NODE.RemoveComponent(unbatcheableData.MC);
                unbatcheableData.MC.Dispose();
                unbatcheableData.MC = null;
                unbatcheableData.NODE.Destroy();
                unbatcheableData.NODE = null;
            }

            // The unit's three game objects are destroyed last, after every mesh component and
            // material listed in unitData has been released.
            unitData.BatcheableGameObject.Destroy();
            unitData.UnbatcheableGameObject.Destroy();
            unitData.UnitGameObject.Destroy();
            unitData.BatcheableGameObject = null;
            unitData.UnbatcheableGameObject = null;
            unitData.UnitGameObject = null;
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            // Without a live camera, nothing is updated for this pass.
            if (renderInfo.Camera == null || renderInfo.Camera.Destroyed)
            {
                return;
            }

            for (int index = 0, indexMax = this.UnitDataList.Count; index < indexMax; ++index)
            {
                UnitData_cl unitData = this.UnitDataList[index];

                // Freed slots and units hidden through SetVisible are skipped.
                if (unitData == null || !unitData.UnitGameObject.Enabled)
                {
                    continue;
                }

                var batcheableDataList = unitData.BatcheableDataDictionary.Values.ToList<UnitData_cl.BatcheableData_cl>();
                //batcheable
                for (int bictr = 0, bictrMax = batcheableDataList.Count; bictr < bictrMax; ++bictr)
                {
                    UnitData_cl.BatcheableData_cl batcheableData = batcheableDataList[bictr];

                    for (int bpictr = 0, bpictrMax = batcheableData.BatchPartArray.Length; bpictr < bpictrMax; ++bpictr)
                    {
                        UnitData_cl.BatcheableData_cl.BatchPart_cl bp = batcheableData.BatchPartArray[bpictr];

                        // OriginalMC is indexed by the same counter, so it must be at least as
                        // long as MatrixArray. A destroyed source keeps its last matrix in the
                        // array.
                        for (int omictr = 0, omictrMax = bp.MatrixArray.Length; omictr < omictrMax; ++omictr)
                        {
                            if (!bp.OriginalMC[omictr].Destroyed && !bp.OriginalMC[omictr].GameObject.Destroyed)
                            {
                                bp.MatrixArray[omictr] = bp.OriginalMC[omictr].GameObject.GetWorldTransformMatrix();
                            }
                        }

                        //update mc world transform
                        IMaterialParameter _ObjectInstanceWorldParam = bp.MATERIAL.GetParameter("ObjectInstanceWorld");
                        // The whole array is pushed to the material's ObjectInstanceWorld
                        // parameter, one matrix per instance.
                        _ObjectInstanceWorldParam.SetValue(bp.MatrixArray);
                    }
                }

                //unbatcheable
                List<UnitData_cl.UnbatcheableData_cl> unbatcheableDataList = unitData.UnbatcheableDataList;

                for (int ubictr = 0, ubictrMax = unbatcheableDataList.Count; ubictr < ubictrMax; ++ubictr)
                {
                    UnitData_cl.UnbatcheableData_cl unbatcheableData = unbatcheableDataList[ubictr];
                    MeshComponent component = unbatcheableData.MeshComponentAndPartId.MC;

                    //update local transform
                    if (!component.Destroyed && !component.GameObject.Destroyed)
                    {
                        // NODE takes the source object's world transform, and the same matrix goes
                        // to GhostInstanceWorld. A destroyed source leaves both at their last
                        // values.
                        unbatcheableData.NODE.WorldTransform = component.GameObject.WorldTransform;
                        Matrix4 matrix = component.GameObject.GetWorldTransformMatrix();
                        IMaterialParameter _GhostInstanceWorldParam = unbatcheableData.MATERIAL.GetParameter("GhostInstanceWorld");
                        _GhostInstanceWorldParam.SetValue(matrix);
                    }
                }
            }
        }

        /// <summary>
        /// All render data for one registered unit: batched meshes grouped in
        /// BatcheableDataDictionary, meshes kept separate in UnbatcheableDataList, and the game
        /// objects that hold them.
        /// </summary>
        public class UnitData_cl
        {
            public GameObject UnitGameObject;
            public List<MeshComponent> VisibleMeshComponentList = new List<MeshComponent>();
            public Dictionary<UInt64, BatcheableData_cl> BatcheableDataDictionary = new Dictionary<ulong, BatcheableData_cl>();

            public GameObject BatcheableGameObject;
            public GameObject UnbatcheableGameObject;
            public List<UnbatcheableData_cl> UnbatcheableDataList = new List<UnbatcheableData_cl>();

            public class VertexIndexPartCount
            {
                public VertexIndexPartCount(int v, int i, int p) { VERTEX = v; INDEX = i; PART = p; }
                public int VERTEX { get; }
                public int INDEX { get; }
                public int PART { get; }
            }

            public class MeshComponentAndPartId
            {
                public MeshComponent MC { get; }
                public int ID { get; }
                public MeshComponentAndPartId(MeshComponent mc, int id) { MC = mc; ID = id; }
            }

            /// <summary>
            /// One batched mesh with its material and layer. BatchPartArray splits its instances
            /// into parts, each with its own material.
            /// </summary>
            public class BatcheableData_cl
            {
                public Ixtarex.Engine.Material MATERIAL;
                public int LAYER;
                public MeshComponent MC;

                public HashSet<string> MaterialNameSet = new HashSet<string>();
                public List<MeshComponentAndPartId> MeshComponentAndPartIdList = new List<MeshComponentAndPartId>();

                public BatchPart_cl[] BatchPartArray;

                /// <summary>
                /// MatrixArray[i] holds the world matrix of OriginalMC[i] and is refreshed by
                /// OnRender.
                /// </summary>
                public class BatchPart_cl
                {
                    public Material MATERIAL;

                    public Matrix4[] MatrixArray;
                    public MeshComponent[] OriginalMC;
                }
            }

            /// <summary>
            /// A mesh part drawn on its own. MeshComponentAndPartId names the source, while NODE
            /// and MC are the copy that OnRender keeps following it.
            /// </summary>
            public class UnbatcheableData_cl
            {
                public Ixtarex.Engine.Material MATERIAL;
                public int LAYER;
                public MeshComponentAndPartId MeshComponentAndPartId;

                public GameObject NODE;
                public MeshComponent MC;
            }

        }
    }
}
