/*
 * Gathers mesh parts of registered vehicle LOD components into shared batch meshes keyed by
 * material hash, vertex descriptor and batch category, and hides the original mesh components
 * while they are batched. Three registration maps chain the data: MeshComponent to MeshDescriptor
 * (raw per-part data), MeshDescriptor plus category to ReferenceDescriptor (per-part block
 * partitions), and each part's HashKey_cl to BatchData (the batch meshes). Activate and Deactivate
 * post address acquisition and vertex transfer, or invalidation and release, to
 * SafeAccessRegistrationMap, whose tasks run from OnPostUpdate or OnEditorUpdate. OnRender writes
 * each block's world matrix every frame, and finalizers queue Deinit calls that those updates
 * drain.
 */
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Game.Utils;
using Ixtarex.Templates;

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;

namespace Game.Components.Graphics._3D
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Vehicle Lod Batching Manager", false)]
    public partial class VehicleLodBatchingManager : Component,
        IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc,
        IndirectAccessMapping<VehicleLodBatchingManager.ReferenceDescriptor.RefObj, VehicleLodBatchingManager.ReferenceDescriptor.RefKey, VehicleLodBatchingManager.ReferenceDescriptor>.IRegisterFunc,
        DirectAccessMapping<VehicleLodBatchingManager.HashKey_cl, VehicleLodBatchingManager.SafeHashKey_cl, BatchData>.IRegisterFunc
    {
        #region RegisterInterfaceLayer
        /// <summary>
        /// Explicit implementation that exposes MC_TO_MD_MAP through IRegisterFunc; SourceData and
        /// ReferenceDescriptor cast the manager to this interface and register their MeshComponent
        /// through it instead of reaching the private field.
        /// </summary>
        IndirectAccessMapping<MeshComponent, string, MeshDescriptor> IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc.MAP
        {
            get
            {
                return MC_TO_MD_MAP;
            }
        }
        bool IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc.IsRegistered(MeshComponent o)
        {
            return MC_TO_MD_MAP.IsRegistered(o);
        }
        /// <summary>
        /// Registers only while the caller's handle is still null, so a second call with a handle
        /// that already holds a registration leaves the map untouched; the map's result is written
        /// straight back into the caller's handle.
        /// </summary>
        void IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc.Register(MeshComponent o, ref IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue reg)
        {
            if (reg == null)
            {
                reg = MC_TO_MD_MAP.Register(o);
            }
        }
        /// <summary>
        /// Acts only on a non-null handle, so a handle that was never registered is ignored;
        /// whatever the map's Unregister returns replaces the caller's handle.
        /// </summary>
        void IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc.Unregister(MeshComponent o, ref IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue reg)
        {
            if (reg != null)
            {
                reg = MC_TO_MD_MAP.Unregister(o);
            }
        }

        /// <summary>
        /// Same guard pattern over ReferenceDescriptorMap; RegisterReferenceDescriptor and
        /// UnregisterReferenceDescriptor reach the map through this interface.
        /// </summary>
        IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor> IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.IRegisterFunc.MAP
        {
            get
            {
                return ReferenceDescriptorMap;
            }
        }
        bool IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.IRegisterFunc.IsRegistered(ReferenceDescriptor.RefObj o)
        {
            return ReferenceDescriptorMap.IsRegistered(o);
        }
        void IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.IRegisterFunc.Register(ReferenceDescriptor.RefObj o, ref IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.ObjKeyValue reg)
        {
            if (reg == null)
            {
                reg = ReferenceDescriptorMap.Register(o);
            }
        }
        void IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.IRegisterFunc.Unregister(ReferenceDescriptor.RefObj o, ref IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.ObjKeyValue reg)
        {
            if (reg != null)
            {
                reg = ReferenceDescriptorMap.Unregister(o);
            }
        }

        /// <summary>
        /// Same guard pattern over BatchDataMap; RegisterBatchId and UnregisterBatchId call through
        /// this interface with one registry slot per part, so each slot registers at most once.
        /// </summary>
        DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData> DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.IRegisterFunc.MAP
        {
            get
            {
                return BatchDataMap;
            }
        }
        bool DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.IRegisterFunc.IsRegistered(HashKey_cl o)
        {
            return BatchDataMap.IsRegistered(o);
        }
        void DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.IRegisterFunc.Register(HashKey_cl o, ref DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.AccessRegistry reg)
        {
            if (reg == null)
            {
                reg = BatchDataMap.Register(o);
            }
        }
        void DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.IRegisterFunc.Unregister(HashKey_cl o, ref DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.AccessRegistry reg)
        {
            if (reg != null)
            {
                reg = BatchDataMap.Unregister(o);
            }
        }
        #endregion

        #region SafeAccess
        /// <summary>
        /// Per-component state keyed by VehicleLodBatchingComponent: Register creates an entry, and
        /// every deferred acquire, transfer, invalidate and release step is posted to this map and
        /// run later from the update callbacks.
        /// </summary>
        private SafeAccessMapping<VehicleLodBatchingComponent, VehicleLodBatchingComponentData> SafeAccessRegistrationMap = new SafeAccessMapping<VehicleLodBatchingComponent, VehicleLodBatchingComponentData>(false, false);
        #endregion

        #region Public-Variables
        /// <summary>
        /// Checked only in OnRender, so turning it off stops the per-frame world-matrix writes
        /// while batch geometry and block addresses stay in place.
        /// </summary>
        public bool EnableRender { get; set; } = true;
        #endregion

        #region Private-Variables
        /// <summary>
        /// Root of the batch hierarchy, created in OnCreate and destroyed last in OnDestroy.
        /// </summary>
        private GameObject BatchedVehicleGameObject = null;
        /// <summary>
        /// One child of the root per batch category, at the same position as in BatchCategoryArray;
        /// CreateBatchDescriptor indexes it with the integer value of the category, which matches
        /// that position for the enum's values 0 to 4.
        /// </summary>
        private GameObject[] CategoryGameObject = new GameObject[BatchCategoryArray.Length];
        /// <summary>
        /// Every batch object made by CreateBatchDescriptor is added here so OnDestroy can destroy
        /// each of them before their category parents.
        /// </summary>
        private HashSet<GameObject> BatchedObjectSet = new HashSet<GameObject>();
        /// <summary>
        /// Static and concurrent because the finalizers of SourceData, TargetData and
        /// ReferenceDescriptor run on the runtime's finalizer thread; they only enqueue their
        /// Deinit, and ExecuteFinalizerDeinits runs the queued calls from the update callbacks.
        /// </summary>
        private static readonly ConcurrentQueue<Action> FinalizerDeinitQueue = new ConcurrentQueue<Action>();
        #endregion

        #region Private-Variables-Registration
        /// <summary>
        /// Keys a MeshComponent by its DataID, or by null once the component is destroyed; the
        /// creation callback builds a MeshDescriptor with the "_Batched" suffix and the release
        /// callback clears its raw data arrays.
        /// </summary>
        private IndirectAccessMapping<MeshComponent, string, MeshDescriptor> MC_TO_MD_MAP =
            new IndirectAccessMapping<MeshComponent, string, MeshDescriptor>(x => (x.Destroyed) ? null : x.DataID,
            (MeshComponent x, ref MeshDescriptor y) =>
            {
                y = new MeshDescriptor(x, "_Batched");
            },
            (MeshComponent x, ref MeshDescriptor y) =>
            {
                y.ClearRawDataArray();
            }, true);

        /// <summary>
        /// Keys a ReferenceDescriptor by the mesh component's data ID together with the batch
        /// category, so the same mesh data under two categories yields two different keys; the
        /// release callback calls Deinit, which gives back the descriptor's batch slots and mesh
        /// registration.
        /// </summary>
        private IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor> ReferenceDescriptorMap =
            new IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>(x => new ReferenceDescriptor.RefKey { MC_DATA_ID = x.MD.MeshComponentDataID, BC = x.BC },
            (ReferenceDescriptor.RefObj x, ref ReferenceDescriptor y) =>
            {
                y = new ReferenceDescriptor(x.MD, x.BC);
            },
            (ReferenceDescriptor.RefObj x, ref ReferenceDescriptor y) =>
            {
                y.Deinit();
            }, false);

        /// <summary>
        /// Keys BatchData by the material's hash code, vertex descriptor and category rather than
        /// by the Material object; both callbacks go through GetInstance, and with no global
        /// manager the null-conditional call skips creation or destruction.
        /// </summary>
        private DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData> BatchDataMap =
            new DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>(x => new SafeHashKey_cl(Material.GetMaterialHashCode(x.M.Handle), x.GVD, x.BC),
            (HashKey_cl x, ref BatchData y) =>
            {
                VehicleLodBatchingManager.GetInstance()?.CreateBatchData(x, ref y);
            },
            (HashKey_cl x, ref BatchData y) =>
            {
                VehicleLodBatchingManager.GetInstance()?.DestroyBatchData(x, ref y);
            }, false);
        #endregion

        #region Const-Data
        /// <summary>
        /// Distinct enum values, which Enum.GetValues returns in ascending order; for NoBatch to
        /// Shadow (0 to 4) each element's position equals its integer value, the index used for
        /// CategoryGameObject and BatchRuleArray.
        /// </summary>
        private static readonly BatchCategory_e[] BatchCategoryArray = Enum.GetValues(typeof(BatchCategory_e)).Cast<BatchCategory_e>().Distinct().ToArray();
        /// <summary>
        /// Passed as the start-vertex offset to BatchingUtils.PartititionVertexIndexData when
        /// BuildReferenceDataArray splits parts into blocks.
        /// </summary>
        private static readonly int START_VERTEX_OFFSET = 1;

        /// <summary>
        /// Indexed by the integer value of BatchCategory_e, so the entries must stay in enum order;
        /// each rule caps the blocks per batch mesh and seeds the block size, and the per-block
        /// vertex, index and triangle counts later read from BlockConfig come from these objects.
        /// </summary>
        private static BatchRule_cl[] BatchRuleArray = new BatchRule_cl[]
        {
            //BatchRuleArray[0] -> NoBatch
            new BatchRule_cl {
                // Object initializers without new assign into the existing BatchConfig and
                // BlockConfig objects rather than replacing them; only the Wheel rule sets
                // MemoryConfig flags, the others keep MemoryConfig_cl's defaults.
                BatchConfig = {
                    MAX_BLOCK_PER_BATCH = 32,
                    BlockConfig = {
                        AUTO_SET_FROM_NUM_VERTEX_PER_BLOCK = 8
                    }
                }
            },
            //BatchRuleArray[1] -> Misc
            new BatchRule_cl {
                BatchConfig = {
                    MAX_BLOCK_PER_BATCH = 32,
                    BlockConfig = {
                        AUTO_SET_FROM_NUM_VERTEX_PER_BLOCK = 64
                    }
                }
            },
            //BatchRuleArray[2] -> Body
            new BatchRule_cl {
                BatchConfig = {
                    MAX_BLOCK_PER_BATCH = 24,
                    BlockConfig = {
                        AUTO_SET_FROM_NUM_VERTEX_PER_BLOCK = 600
                    }
                }
            },
            //BatchRuleArray[3] -> Wheel
            new BatchRule_cl {
                BatchConfig = {
                    MAX_BLOCK_PER_BATCH = 32,
                    BlockConfig = {
                        AUTO_SET_FROM_NUM_VERTEX_PER_BLOCK = 128
                    }
                },
                MemoryConfig = {
                    USE_SINGLE_BUFFER = false,
                    USE_UNBIND_BUFFER = false
                }
            },
            //BatchRuleArray[4] -> Shadow
            new BatchRule_cl {
                BatchConfig = {
                    MAX_BLOCK_PER_BATCH = 32,
                    BlockConfig = {
                        AUTO_SET_FROM_NUM_VERTEX_PER_BLOCK = 8
                    }
                }
            }
        };
        #endregion

        #region GetInstance
        /// <summary>
        /// Looks up the global component on every call; the map callbacks and descriptor holders
        /// all reach the manager through this, so they act on whichever instance the world
        /// currently holds.
        /// </summary>
        public static VehicleLodBatchingManager GetInstance()
        {
            return GameApplication.Instance.World.GetGlobalComponent<VehicleLodBatchingManager>();
        }
        #endregion

        #region Overriden-Methods
        /// <summary>
        /// Builds BatchedVehicle with one child per category, named after the enum value and stored
        /// at the same index as in BatchCategoryArray; every object is marked CanSave false so the
        /// generated hierarchy is not saved.
        /// </summary>
        protected override void OnCreate()
        {
            BatchedVehicleGameObject = GameObject.AddGameObject(null, "BatchedVehicle");

            for (int i = 0; i < BatchCategoryArray.Length; i++)
            {
                string name = BatchCategoryArray[i].ToString();
                CategoryGameObject[i] = BatchedVehicleGameObject.AddGameObject(null, name);
                CategoryGameObject[i].CanSave = false;
            }

            BatchedVehicleGameObject.CanSave = false;
        }

        /// <summary>
        /// Tears down from leaves to root: registered components are removed first, then the batch
        /// data map is cleared, then the batch objects, the category objects and finally the root
        /// are destroyed, each category slot set to null.
        /// </summary>
        protected override void OnDestroy()
        {
            SafeAccessRegistrationMap.RemoveAll();
            SafeAccessRegistrationMap.Clear();
            BatchDataMap.Clear();

            foreach (var itr in BatchedObjectSet)
            {
                itr.Destroy();
            }

            BatchedObjectSet.Clear();

            for (int i = 0; i < CategoryGameObject.Length; i++)
            {
                CategoryGameObject[i].Destroy();
                CategoryGameObject[i] = null;
            }

            BatchedVehicleGameObject.Destroy();
            BatchedVehicleGameObject = null;

            base.OnDestroy();
        }
        #endregion

        #region TransferData
        /// <summary>
        /// Copies one block of one source part into its reserved slot of a batch mesh. meshId picks
        /// the unit, partId the part (the same index into RawDataArray, ReferenceDataArray and
        /// BatchDataArray), and blockId both the block in BlockDataList and its entry in
        /// AddressList; the address's MeshId selects the batch mesh and its BlockId the slot.
        /// Vertices and indices are staged block-locally in BatchData's VERTICES and INDICES, then
        /// uploaded with SetVertices and SetIndices at the slot's destination offsets. Any -1 index
        /// or missing descriptor returns without writing.
        /// </summary>
        private void TransferValidData(VehicleLodBatchingComponentData vlbcd, int meshId, int partId, int blockId)
        {
            if (meshId == -1 || partId == -1 || blockId == -1)
            {
                return;
            }

            var sd = vlbcd.SD;
            if (sd == null)
            {
                return;
            }

            var td = vlbcd.TD;
            if (td == null)
            {
                return;
            }

            MeshDescriptor md = sd.MD;
            if (md == null)
            {
                return;
            }

            ReferenceDescriptor rd = td.RD;
            if (rd == null)
            {
                return;
            }


            var ud = td.UnitDataArray[meshId];

            BatchAddress_cl bk = ud.ReferenceAddressArray[partId].AddressList[blockId];
            // V is the BatchData shared by every part whose hash key resolves to the same entry.
            BatchData BatchData = rd.BatchDataArray[partId].V;
            Int32 PartID = rd.BatchDataArray[partId].I;

            Int32 MeshID = bk.MeshId;
            Int32 BlockID = bk.BlockId;

            // An address holding -1 has no slot yet, so there is nowhere to copy to.
            if (MeshID == -1 || BlockID == -1)
            {
                return;
            }

            var rawData = md.RawDataArray[partId];
            var refData = rd.ReferenceDataArray[partId];
            var block = refData.BlockDataList[blockId];
            var data = BatchData.BD;

            var batchMesh = BatchData.BatchMeshList[MeshID];
            // Field offsets, types and sizes come from the batch mesh's vertex descriptor;
            // BatchData is keyed by the part's own vertex descriptor, and the attribute loop below
            // relies on field n of the source raw arrays and of this layout describing the same
            // attribute.
            BatchingUtils.SafeGlitchVertexDescriptor SafeMaster = new BatchingUtils.SafeGlitchVertexDescriptor(batchMesh.BD.GVD);
            MeshPart SafeMasterPart = batchMesh.MESH.GetPart(0);



            // Defaults used when the component has no CategorySetting: no alpha-based hiding, an
            // alpha multiplier of 1 and no colour mask.
            bool HasReflection = false;
            float AlphaDegradation = 1f;
            bool EnableColorMask = false;

            Color ColorMask = Color.Clear;
            int colorChannelHexArrayID = -1;
            VertexAttributeTypes colorChannelHexArrayType = (VertexAttributeTypes)byte.MaxValue;
            int colorChannelHexArraySize = 0;
            int colorChannelHexArrayTypeCount = 0;
            byte[] colorChannelHexArray = null;

            var csetting = vlbcd.CategorySetting;
            if (csetting != null)
            {
                HasReflection = csetting.HideWithAlphaEnabled();
                AlphaDegradation = csetting.MultiplyAlphaValue();
                ColorMask = csetting.ColorMaskValue();
                // A mask equal to Color.Clear means masking is off; any other value turns it on.
                EnableColorMask = (ColorMask.Equals(Color.Clear)) ? false : true;
            }

            //Cache.
            if (HasReflection)
            {
                // Looks up the field holding Color0; byte.MaxValue marks that the layout has none,
                // and then the colour array stays null and no vertex is hidden by alpha.
                uint ColorFieldIndex = SafeMaster.FieldAttributesReverseMap[(int)VertexAttributes.Color0];
                if (ColorFieldIndex != byte.MaxValue)
                {
                    colorChannelHexArrayID = (int)ColorFieldIndex;
                    colorChannelHexArrayType = (VertexAttributeTypes)SafeMaster.FieldTypes[colorChannelHexArrayID];
                    colorChannelHexArraySize = (int)SafeMaster.FieldTypesSizes[colorChannelHexArrayID];
                    colorChannelHexArrayTypeCount = (int)SafeMaster.FieldArraySizes[colorChannelHexArrayID];
                    colorChannelHexArray = rawData.VERTICES[colorChannelHexArrayID];
                }
            }

            // Bytes per vertex in the source colour array, e.g. four UByte components of one byte
            // each give 4, so vertex 10's alpha byte sits at 10 * 4 + 3 = 43.
            int colorChannelHexArrayStride = colorChannelHexArrayTypeCount * colorChannelHexArraySize;

            var INDEX_MAP_0 = block.VertexMap;
            // First batch vertex of this slot, e.g. BlockID 3 with 128 vertices per block gives
            // 384; SetVertices uses it as the destination offset.
            int VertexDestinationOffset = BlockID * batchMesh.VertexPerBlock;
            int VertexBinderOffset = 0;
            var BufferArray = BatchData.VERTICES;

            int ByteCountPerBoundPositionArray = batchMesh.VertexPerBlock;
            // Byte size of one block's vertices, e.g. 128 vertices of 32 bytes give 4096.
            int ByteCountPerVertex = ByteCountPerBoundPositionArray * (int)SafeMaster.VertexSize;
            int ByteOffsetPerVertexID = BlockID * ByteCountPerVertex;

            //Set position to max length to make it disappear anyway.
            uint PassIndexIndice = SafeMaster.FieldAttributesReverseMap[(int)VertexAttributes.Position];
            // The far-away position is written into vertex 0 of the staging buffer only, at the
            // field's byte offset; a reverse index not below FieldCount means the layout has no
            // position field and nothing is written.
            if (PassIndexIndice < SafeMaster.FieldCount)
            {
                VertexAttributes PassAttribute = (VertexAttributes)SafeMaster.FieldAttributes[(int)PassIndexIndice];

                if (PassAttribute == VertexAttributes.Position)
                {
                    int FieldByteOffset = (int)SafeMaster.FieldOffsets[(int)PassIndexIndice];
                    Vector4 MaxPoint = new Vector4(float.MaxValue, float.MaxValue, float.MaxValue, 1f);
                    // Converts the point to FieldArraySizes float components of FieldTypesSizes
                    // bytes each, and exactly that many bytes are copied, e.g. 3 components of 4
                    // bytes give 12.
                    var TransferBuffer = ByteArrayUtils.Vector4ToByteArray(MaxPoint, VertexAttributeTypes.Float, (int)SafeMaster.FieldTypesSizes[(int)PassIndexIndice], (int)SafeMaster.FieldArraySizes[(int)PassIndexIndice]);
                    Buffer.BlockCopy(TransferBuffer, 0, BufferArray, FieldByteOffset, (int)(SafeMaster.FieldTypesSizes[(int)PassIndexIndice] * SafeMaster.FieldArraySizes[(int)PassIndexIndice]));
                }
            }




            // Walks the source's per-attribute arrays; each array is tightly packed, one element
            // of PassAttributeByteSize bytes per source vertex.
            for (int n = 0, m = rawData.VERTICES.Length; n < m; n++)//Each vertex attribute.
            {
                VertexAttributes PassAttribute = (VertexAttributes)SafeMaster.FieldAttributes[n];
                VertexAttributeTypes PassAttributeType = (VertexAttributeTypes)SafeMaster.FieldTypes[n];
                int PassAttributeTypeSize = (int)SafeMaster.FieldTypesSizes[n];
                int PassAttributeArrayLength = (int)SafeMaster.FieldArraySizes[n];
                int PassAttributeByteSize = PassAttributeTypeSize * PassAttributeArrayLength;
                byte[] PassVertexAttributeBuffer = rawData.VERTICES[n];

                // InstanceId and Color0 are written even without source data, InstanceId from the
                // block ID and Color0 from a default colour; other absent attributes keep whatever
                // the staging buffer already holds.
                if (PassVertexAttributeBuffer == null && PassAttribute != VertexAttributes.InstanceId && PassAttribute != VertexAttributes.Color0)
                {
                    continue;
                }

                //VertexCount------------------------------------------

                for (int j = 0, k = INDEX_MAP_0.Length; j < k; j++)
                {
                    // Reset at the start of every iteration and incremented only at the end, so it
                    // is 0 wherever the colour reads below use it.
                    int Target_k = 0;

                    // Entry j maps source vertex j to a block-local destination vertex; -1 or a
                    // value not below VertexPerBlock leaves the vertex out. The destination byte
                    // has no block offset because the staging buffer holds one block, e.g.
                    // destination vertex 5 with a 32-byte vertex and field offset 12 gives 5 * 32
                    // + 12 = 172.
                    short source_j = INDEX_MAP_0[j];
                    if (source_j != -1 && source_j < batchMesh.VertexPerBlock)
                    {
                        int i0 = (j);
                        int i1 = (source_j);
                        int i00 = (i1 * (int)SafeMaster.VertexSize) + (int)SafeMaster.FieldOffsets[n];

                        if (PassAttribute == VertexAttributes.InstanceId)
                        {
                            // Each vertex carries its block ID as a float, the same index
                            // AcquireBatchingKeyId and OnRender use when writing this block's
                            // world matrix into ObjectInstanceWorldParameter.
                            byte[] TransferBuffer = BitConverter.GetBytes((float)BlockID);
                            Buffer.BlockCopy(TransferBuffer, 0, BufferArray, i00, PassAttributeByteSize);
                        }
                        else if (PassAttribute == VertexAttributes.Position && HasReflection)
                        {
                            // With alpha hiding on and a byte-typed Color0, a vertex whose source
                            // alpha is below 127.5, that is 127 or less, gets a float.MaxValue
                            // position instead of its own; other vertices, and every vertex when
                            // the colour data is absent or float-typed, copy their real position.
                            bool HasBeenSkipped = false;
                            if (colorChannelHexArray != null)
                            {
                                int rawid1Stride = i0 * colorChannelHexArrayStride;

                                if (colorChannelHexArrayType == VertexAttributeTypes.Byte || colorChannelHexArrayType == VertexAttributeTypes.UByte)
                                {
                                    if (HasReflection && colorChannelHexArray[rawid1Stride + 3] < .5f * byte.MaxValue)
                                    {
                                        //Set position to max length to make it disappear anyway.
                                        Vector4 MaxPoint = new Vector4(float.MaxValue, float.MaxValue, float.MaxValue, 1f);
                                        var TransferBuffer = ByteArrayUtils.Vector4ToByteArray(MaxPoint, VertexAttributeTypes.Float, 4, 4);
                                        Buffer.BlockCopy(TransferBuffer, 0, BufferArray, i00, PassAttributeByteSize);
                                        HasBeenSkipped = true;
                                    }
                                }
                            }
                            if (!HasBeenSkipped)
                            {
                                Buffer.BlockCopy(PassVertexAttributeBuffer, i0 * PassAttributeByteSize, BufferArray, i00, PassAttributeByteSize);
                            }
                        }
                        else if (PassAttribute == VertexAttributes.Color0)
                        {
                            // EnableReflection counts as true without a CategorySetting; when
                            // false every written vertex alpha becomes 0.
                            bool HasDefaultReflection = vlbcd.CategorySetting?.EnableReflection ?? true;

                            if (PassVertexAttributeBuffer != null)
                            {
                                // Byte colours read up to four components directly, with absent
                                // components counted as 255; float colours cast each component to
                                // byte, dropping the fraction, e.g. 200.7f becomes 200.
                                int rawid1Stride = i0 * PassAttributeByteSize;
                                Color32 Color32 = Color32.White;
                                if (PassAttributeType == VertexAttributeTypes.Byte || PassAttributeType == VertexAttributeTypes.UByte)
                                {
                                    byte r = (PassAttributeArrayLength > 0) ? PassVertexAttributeBuffer[rawid1Stride + 0 + Target_k] : byte.MaxValue;
                                    byte g = (PassAttributeArrayLength > 1) ? PassVertexAttributeBuffer[rawid1Stride + 1 + Target_k] : byte.MaxValue;
                                    byte b = (PassAttributeArrayLength > 2) ? PassVertexAttributeBuffer[rawid1Stride + 2 + Target_k] : byte.MaxValue;
                                    byte a = (PassAttributeArrayLength > 3) ? PassVertexAttributeBuffer[rawid1Stride + 3 + Target_k] : byte.MaxValue;

                                    Color32 = new Color32(r, g, b, a);
                                }
                                else if (PassAttributeType == VertexAttributeTypes.Float)
                                {
                                    byte r = (PassAttributeArrayLength > 0) ? (byte)BitConverter.ToSingle(PassVertexAttributeBuffer, rawid1Stride + 0 + Target_k * 4) : byte.MaxValue;
                                    byte g = (PassAttributeArrayLength > 1) ? (byte)BitConverter.ToSingle(PassVertexAttributeBuffer, rawid1Stride + 4 + Target_k * 4) : byte.MaxValue;
                                    byte b = (PassAttributeArrayLength > 2) ? (byte)BitConverter.ToSingle(PassVertexAttributeBuffer, rawid1Stride + 8 + Target_k * 4) : byte.MaxValue;
                                    byte a = (PassAttributeArrayLength > 3) ? (byte)BitConverter.ToSingle(PassVertexAttributeBuffer, rawid1Stride + 12 + Target_k * 4) : byte.MaxValue;

                                    Color32 = new Color32(r, g, b, a);
                                }

                                // With a mask active, a vertex whose colour is exactly white
                                // becomes its green channel times the mask, and any other colour
                                // becomes white; the result is then scaled by AlphaDegradation and
                                // converted back to Color32.
                                Color FinalColor = Color32;
                                if (EnableColorMask)
                                {
                                    Color32 DefaultColor = Color32.White;

                                    if (Color32.Equals(Color32.White))
                                    {
                                        FinalColor = (FinalColor.G * ColorMask);
                                    }
                                    else
                                    {
                                        FinalColor = DefaultColor;
                                    }
                                }

                                FinalColor *= AlphaDegradation;

                                Color32 = (Color32)FinalColor;

                                // Written as four single bytes, so the batch layout's Color0 is
                                // treated as four byte components starting at i00.
                                BufferArray[i00 + 0] = Color32.R;
                                BufferArray[i00 + 1] = Color32.G;
                                BufferArray[i00 + 2] = Color32.B;
                                BufferArray[i00 + 3] = (HasDefaultReflection) ? Color32.A : (byte)0;
                            }
                            else
                            {
                                // Without source colour each vertex gets the category's
                                // DefaultMissingColor, or white when there is no setting, with
                                // alpha 255 unless reflection is disabled.
                                Color32 DefaultColor = (vlbcd.CategorySetting != null) ? vlbcd.CategorySetting.DefaultMissingColor() : Color32.White;
                                BufferArray[i00 + 0] = DefaultColor.R;
                                BufferArray[i00 + 1] = DefaultColor.G;
                                BufferArray[i00 + 2] = DefaultColor.B;
                                BufferArray[i00 + 3] = (HasDefaultReflection) ? byte.MaxValue : (byte)0;
                            }
                        }
                        else
                        {
                            // Remaining attributes are copied verbatim from packed source element
                            // i0 to the block-local destination.
                            Buffer.BlockCopy(PassVertexAttributeBuffer, i0 * PassAttributeByteSize, BufferArray, i00, PassAttributeByteSize);
                        }
                    }
                    Target_k++;
                }
            }

            ((MeshComponent.MeshPartInternal)SafeMasterPart).SetVertices(BufferArray, data.BatchConfig.BlockConfig.NUM_VERTEX_PER_BLOCK, (int)SafeMaster.VertexSize, VertexBinderOffset, VertexDestinationOffset, MeshVertexOptions.None);



            //INDEX-----------------------------------------------
            var INDEX_MAP_1 = block.IndexMap;

            // Indices for this slot start at BlockID * IndexPerBlock in the batch index buffer,
            // e.g. BlockID 3 with 192 indices per block gives 576.
            int IndexDestinationOffset = BlockID * batchMesh.IndexPerBlock;
            int IndexBinderOffset = 0;
            var IndexArray = BatchData.INDICES;

            // The staging index array is filled from 0 for exactly one block. Each index is
            // rebased by VertexDestinationOffset because the batch mesh indexes its whole vertex
            // range, e.g. local 7 in a slot starting at 384 becomes 391, and the ushort cast needs
            // that sum below 65536. Positions past the block's own indices all point at the slot's
            // first vertex, so the leftover triangles have three equal corners and zero area.
            for (int i = 0, j = batchMesh.IndexPerBlock; i < j; i++)
            {
                ushort destination_i = (ushort)i;

                if (i < INDEX_MAP_1.Length)
                {
                    IndexArray[destination_i] = (ushort)(INDEX_MAP_1[i] + VertexDestinationOffset);
                }
                else
                {
                    IndexArray[destination_i] = (ushort)VertexDestinationOffset;
                }
            }

            ((MeshComponent.MeshPartInternal)SafeMasterPart).SetIndices(IndexArray, data.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, IndexBinderOffset, IndexDestinationOffset, MeshIndexOptions.RecalculateBounds);
        }

        /// <summary>
        /// Transfers every block of every part of unit 0, the only unit Init creates, in part then
        /// block order; each call to the four-argument overload returns early for blocks whose
        /// address or data is not ready.
        /// </summary>
        public void TransferValidData(VehicleLodBatchingComponentData vlbcd)
        {
            var td = vlbcd.TD;
            if (td.UnitDataArray != null)
            {
                var ud = td.UnitDataArray[0];
                if (ud.ReferenceAddressArray != null)
                {
                    for (int i = 0; i < ud.ReferenceAddressArray.Length; i++)
                    {
                        AddressData ad = ud.ReferenceAddressArray[i];
                        if (ad != null && ad.AddressList != null)
                        {
                            for (int j = 0; j < ad.AddressList.Count; j++)
                            {
                                TransferValidData(vlbcd, 0, i, j);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Walks every unit, part and block and hands each address to the four-argument
        /// TransferInvalidData; a null TD or UnitDataArray makes it do nothing.
        /// </summary>
        private void TransferInvalidData(VehicleLodBatchingComponentData vlbcd)
        {
            var td = vlbcd.TD;
            if (td != null && td.UnitDataArray != null)
            {
                for (int i = 0; i < td.UnitDataArray.Length; i++)
                {
                    var ud = td.UnitDataArray[i];

                    if (ud.ReferenceAddressArray != null)
                    {
                        for (int j = 0; j < ud.ReferenceAddressArray.Length; j++)
                        {
                            AddressData ad = ud.ReferenceAddressArray[j];
                            if (ad != null && ad.AddressList != null)
                            {
                                for (int k = 0; k < ad.AddressList.Count; k++)
                                {
                                    TransferInvalidData(vlbcd, i, j, k);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region RegisterReferenceDescriptor
        /// <summary>
        /// Wraps the descriptor and category into the map's object type; a handle that is already
        /// set is left alone by the interface's Register.
        /// </summary>
        public void RegisterReferenceDescriptor(MeshDescriptor md, BatchCategory_e bc, ref IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.ObjKeyValue reg)
        {
            ReferenceDescriptor.RefObj Obj = new ReferenceDescriptor.RefObj { MD = md, BC = bc };

            ((IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.IRegisterFunc)this).Register(Obj, ref reg);
        }
        /// <summary>
        /// Checks the map first, so a descriptor and category with no entry leave the handle
        /// unchanged.
        /// </summary>
        public void UnregisterReferenceDescriptor(MeshDescriptor md, BatchCategory_e bc, ref IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.ObjKeyValue reg)
        {
            ReferenceDescriptor.RefObj Obj = new ReferenceDescriptor.RefObj { MD = md, BC = bc };

            if (ReferenceDescriptorMap.IsRegistered(Obj))
            {
                ((IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.IRegisterFunc)this).Unregister(Obj, ref reg);
            }
        }
        /// <summary>
        /// Returns null when the object has no entry.
        /// </summary>
        public ReferenceDescriptor GetReferenceDescriptor(ReferenceDescriptor.RefObj o)
        {
            return ReferenceDescriptorMap.Get(o)?.V;
        }
        #endregion

        #region BATCH-MESH-Creation-Destruction
        /// <summary>
        /// Reached through BatchDataMap's creation callback. Creates a child object named after the
        /// material in brackets under the category's object, records it for OnDestroy, and copies
        /// the batch, block and memory settings from the rule at the category's index.
        /// </summary>
        public void CreateBatchDescriptor(ref BatchDescriptor_cl BD, HashKey_cl hashKey)
        {
            Material PassMaterial = hashKey.M;
            GlitchVertexDescriptor PassGVD = hashKey.GVD;
            int PassBC = (int)hashKey.BC;

            string TempName = "[" + PassMaterial.Name + "]";
            GameObject BatchObject = CategoryGameObject[PassBC].AddGameObject(null, TempName);
            BatchObject.CanSave = false;
            BatchedObjectSet.Add(BatchObject);

            var Rule = BatchRuleArray[PassBC];

            BD = new BatchDescriptor_cl
            {
                OBJECT = BatchObject,
                MATERIAL = PassMaterial.Clone(true), //Important, cloning material means that for same source it can share different shininess/color parameters.
                GVD = PassGVD,
                BatchConfig =
                {
                    MAX_BLOCK_PER_BATCH = Rule.BatchConfig.MAX_BLOCK_PER_BATCH,
                    BlockConfig =
                    {
                        NUM_TRIANGLE_PER_BLOCK = Rule.BatchConfig.BlockConfig.NUM_TRIANGLE_PER_BLOCK,
                        NUM_VERTEX_PER_BLOCK = Rule.BatchConfig.BlockConfig.NUM_VERTEX_PER_BLOCK,
                        NUM_INDEX_PER_BLOCK = Rule.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK
                    }
                },
                MemoryConfig =
                {
                    USE_SINGLE_BUFFER = Rule.MemoryConfig.USE_SINGLE_BUFFER,
                    USE_UNBIND_BUFFER = Rule.MemoryConfig.USE_UNBIND_BUFFER
                }
            };
        }
        /// <summary>
        /// Disposes the cloned material and destroys the batch object, then clears the caller's
        /// reference so the descriptor is not used again.
        /// </summary>
        public void DestroyBatchDescriptor(ref BatchDescriptor_cl BD)
        {
            BD.MATERIAL.Dispose();
            BD.OBJECT.Destroy();

            BD.MATERIAL = null;
            BD.OBJECT = null;
            BD = null;
        }
        /// <summary>
        /// The descriptor is built first because BatchData is constructed around it.
        /// </summary>
        public void CreateBatchData(HashKey_cl hashKey, ref BatchData batchData)
        {
            BatchDescriptor_cl ref_BD = null;
            CreateBatchDescriptor(ref ref_BD, hashKey);

            batchData = new BatchData(ref_BD);
        }
        /// <summary>
        /// The descriptor is read before Clear, Clear runs while its material and object still
        /// exist, and the descriptor is destroyed afterwards.
        /// </summary>
        public void DestroyBatchData(HashKey_cl hashKey, ref BatchData batchData)
        {
            BatchDescriptor_cl ref_BD = batchData.BD;
            batchData.Clear();
            DestroyBatchDescriptor(ref ref_BD);

            //Get rid of references sensitive to disposal!
            batchData = null;
        }

        /// <summary>
        /// Allocates one BatchDataMap registry slot per part and registers each part's hash key
        /// into it; parts without a key keep a null slot. Parts with equal material hash, vertex
        /// descriptor and category produce equal keys.
        /// </summary>
        public void RegisterBatchId(ReferenceDescriptor RD)
        {
            if (RD.HashDataArray == null)
            {
                return;
            }

            RD.BatchDataArray = new DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.AccessRegistry[RD.HashDataArray.Length];

            for (int i = 0; i < RD.HashDataArray.Length; i++)
            {
                var PassHashKey = RD.HashDataArray[i];
                if (PassHashKey == null)
                {
                    continue;
                }
                ((DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.IRegisterFunc)this).Register(PassHashKey, ref RD.BatchDataArray[i]);
            }
        }
        /// <summary>
        /// Releases the slot of every part; the interface's Unregister does nothing for a null
        /// slot, so parts that were never registered pass through.
        /// </summary>
        public void UnregisterBatchId(ReferenceDescriptor RD)
        {
            if (RD.HashDataArray == null)
            {
                return;
            }

            for (int i = 0; i < RD.HashDataArray.Length; i++)
            {
                HashKey_cl hashKey = RD.HashDataArray[i];
                ((DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.IRegisterFunc)this).Unregister(hashKey, ref RD.BatchDataArray[i]);
            }
        }
        #endregion

        #region BATCHING-KEY-ID
        /// <summary>
        /// Gives each block of each batchable part of unit 0 a slot in its part's BatchData and
        /// writes the block's world matrix. The address array is sized to the part count and each
        /// AddressList to the block count, so list entry j always belongs to block j. A new block
        /// takes a fresh address; a block already in batch mesh 1 or higher is moved when BatchData
        /// offers an address in a lower mesh.
        /// </summary>
        private void AcquireBatchingKeyId(VehicleLodBatchingComponentData vlbcd)
        {
            var sd = vlbcd.SD;
            var td = vlbcd.TD;

            MeshDescriptor md = sd.MD;
            ReferenceDescriptor rd = td.RD;

            if (md == null || rd == null)
                return;

            if (md.RawDataArray == null)
                return;

            if (rd.ReferenceDataArray == null)
                return;

            // Only unit 0 is handled; Init creates exactly one unit.
            var ud = td.UnitDataArray[0];
            if (ud.ReferenceAddressArray == null)
            {
                ud.ReferenceAddressArray = new AddressData[md.RawDataArray.Length];
            }

            for (int i = 0; i < rd.ReferenceDataArray.Length; i++)
            {
                ReferenceData_cl ReferenceData = rd.ReferenceDataArray[i];
                if (ReferenceData == null)
                    continue;

                if (ud.ReferenceAddressArray[i] == null)
                    ud.ReferenceAddressArray[i] = new AddressData();
                if (ReferenceData.BlockDataList == null)
                    continue;

                AddressData ad = ud.ReferenceAddressArray[i];
                if (ad.AddressList == null)
                {
                    // Filled with nulls so the loop below can tell blocks that still need an
                    // address from those already placed.
                    ad.AddressList = Enumerable.Repeat<BatchAddress_cl>(null, ReferenceData.BlockDataList.Count).ToList();
                }

                BatchData BatchData = rd.BatchDataArray[i].V;
                Int32 PartID = rd.BatchDataArray[i].I;

                for (int j = 0, k = ReferenceData.BlockDataList.Count; j < k; j++)
                {
                    if (ReferenceData.BlockDataList == null)
                        continue;

                    VertexIndexMap_cl MeshBlock = ReferenceData.BlockDataList[j];

                    if (ad.AddressList[j] == null)
                    {
                        // First placement: BatchData hands out a slot for this block.
                        ad.AddressList[j] = BatchData.AcquireBatchAddress();
                    }
                    else
                    {
                        if (ad.AddressList[j].MeshId == -1 || ad.AddressList[j].BlockId == -1)
                        {
                            //Skip clean-check because it will produce exception.
                        }
                        else
                        {
                            // Blocks already in batch mesh 0 stay where they are.
                            if (ad.AddressList[j].MeshId > 0)
                            {
                                //Re-route batching from existing.
                                BatchAddress_cl ExistingAddress = BatchData.AcquireBatchAddress(true);
                                // When the offered address lies in a lower batch mesh, the block
                                // moves: its old slot is invalidated, a new address is taken, the
                                // old one is given back, the data is copied into the new slot, and
                                // BatchData collects emptied units. Invalidation has to run before
                                // the list entry is replaced because it reads the old address.
                                if (ad.AddressList[j].MeshId > ExistingAddress.MeshId)
                                {
                                    TransferInvalidData(vlbcd, 0, i, j);
                                    ExistingAddress = BatchData.AcquireBatchAddress();
                                    BatchAddress_cl PastAddress = ad.AddressList[j];
                                    ad.AddressList[j] = ExistingAddress;
                                    BatchData.RelinquishBatchingKeyID(PastAddress);
                                    TransferValidData(vlbcd, 0, i, j);
                                    BatchData.GarbageCollectBatchUnitData();
                                }
                            }
                        }
                    }



                    //Set World Data-------------------
                    if (!ud.GO.Destroyed)
                    {
                        // Writes the world matrix right away at the block's slot index, so the
                        // block is placed before OnRender next runs; a destroyed game object is
                        // skipped.
                        Matrix4 ud_World_Transform_Matrix = ud.GO.GetWorldTransformMatrix();
                        BatchData.BatchMesh BatchMesh = BatchData.BatchMeshList[ad.AddressList[j].MeshId];
                        BatchMesh.ObjectInstanceWorldParameter.SetValueMatrix4AtIndex(ud_World_Transform_Matrix, ad.AddressList[j].BlockId);
                    }
                }
            }
        }
        /// <summary>
        /// Gives back every placed address of unit 0, passing a copy of each, then drops
        /// ReferenceAddressArray so the next acquire rebuilds it from scratch.
        /// </summary>
        private void RelinquishBatchingKeyId(VehicleLodBatchingComponentData vlbcd)
        {
            var sd = vlbcd.SD;
            var td = vlbcd.TD;

            if (td.UnitDataArray != null)
            {
                ReferenceDescriptor rd = td.RD;

                var ud = td.UnitDataArray[0];
                if (ud.ReferenceAddressArray == null)
                {
                    return;
                }

                for (int i = 0; i < ud.ReferenceAddressArray.Length; i++)
                {
                    BatchData BatchData = rd.BatchDataArray[i]?.V;

                    AddressData ad = ud.ReferenceAddressArray[i];
                    if (ad == null)
                    {
                        continue;
                    }
                    if (ad.AddressList == null)
                    {
                        continue;
                    }

                    for (int j = 0, k = ad.AddressList.Count; j < k; j++)
                    {
                        BatchAddress_cl bac = ad.AddressList[j];
                        // Addresses holding -1 were never placed and are skipped.
                        if (bac.MeshId > -1 && bac.BlockId > -1)
                        {
                            BatchAddress_cl TempAddress = new BatchAddress_cl(bac.MeshId, bac.BlockId);
                            BatchData.RelinquishBatchingKeyID(TempAddress);
                        }
                    }
                }

                ud.ReferenceAddressArray = null;
            }
        }

        /// <summary>
        /// A component already registered is ignored; otherwise its data entry is created and
        /// Activate posts acquisition and transfer.
        /// </summary>
        public void Register(VehicleLodBatchingComponent vlbc)
        {
            if (!SafeAccessRegistrationMap.IsRegistered(vlbc))
            {
                var reg = SafeAccessRegistrationMap.Register(vlbc);
                var vlbcd = reg.V;
                Activate(vlbc);
            }
        }
        /// <summary>
        /// Deactivate runs while the component is still registered, since Activate and Deactivate
        /// do nothing for unregistered components; the tasks it posts hold the data object itself
        /// rather than looking it up.
        /// </summary>
        public void Unregister(VehicleLodBatchingComponent vlbc)
        {
            if (SafeAccessRegistrationMap.IsRegistered(vlbc))
            {
                Deactivate(vlbc);
                var reg = SafeAccessRegistrationMap.Get(vlbc);
                var vlbcd = reg.V;

                SafeAccessRegistrationMap.Unregister(vlbc);
            }
        }
        public bool IsRegistered(VehicleLodBatchingComponent vlbc)
        {
            return SafeAccessRegistrationMap.IsRegistered(vlbc);
        }

        /// <summary>
        /// Posts rather than runs: the work happens when SafeAccessRegistrationMap's tasks execute
        /// during OnPostUpdate or OnEditorUpdate.
        /// </summary>
        private void Request_AcquireBatchingKeyId(VehicleLodBatchingComponentData vlbcd)
        {
            SafeAccessRegistrationMap.Post(() => AcquireBatchingKeyId(vlbcd));
        }
        public void Request_RelinquishBatchingKeyId(VehicleLodBatchingComponentData vlbcd)
        {
            SafeAccessRegistrationMap.Post(() => RelinquishBatchingKeyId(vlbcd));
        }

        public void Request_TransferValidData(VehicleLodBatchingComponentData vlbcd)
        {
            SafeAccessRegistrationMap.Post(() => TransferValidData(vlbcd));
        }
        private void Request_TransferInvalidData(VehicleLodBatchingComponentData vlbcd)
        {
            SafeAccessRegistrationMap.Post(() => TransferInvalidData(vlbcd));
        }

        /// <summary>
        /// Posts acquisition before transfer, since TransferValidData needs the addresses
        /// AcquireBatchingKeyId assigns.
        /// </summary>
        public void Activate(VehicleLodBatchingComponent vlbc)
        {
            if (SafeAccessRegistrationMap.IsRegistered(vlbc))
            {
                var reg = SafeAccessRegistrationMap.Get(vlbc);
                var vlbcd = reg.V;
                Request_AcquireBatchingKeyId(vlbcd);
                Request_TransferValidData(vlbcd);
            }
        }
        /// <summary>
        /// Posts invalidation before release, since invalidation reads the addresses that
        /// RelinquishBatchingKeyId then discards.
        /// </summary>
        public void Deactivate(VehicleLodBatchingComponent vlbc)
        {
            if (SafeAccessRegistrationMap.IsRegistered(vlbc))
            {
                var reg = SafeAccessRegistrationMap.Get(vlbc);
                var vlbcd = reg.V;
                Request_TransferInvalidData(vlbcd);
                Request_RelinquishBatchingKeyId(vlbcd);
            }
        }
        #endregion


        #region ENGINE-LOOP
        /// <summary>
        /// Each frame with a live camera, copies every unit's current world matrix into the slot of
        /// each placed block, so batched parts follow their moving game objects; blocks with a -1
        /// address and units whose game object is null or disposed are skipped.
        /// </summary>
        public override void OnRender(RenderInfo renderInfo)
        {
            base.OnRender(renderInfo);

            if (EnableRender)
            {
                if (renderInfo.Camera != null && !renderInfo.Camera.Destroyed)
                {
                    int UpdateCount = 0;
                    var list = SafeAccessRegistrationMap.GetAll();
                    foreach (var itr in list)
                    {
                        var vlbcd = itr.V;

                        var td = vlbcd.TD;

                        if (td.UnitDataArray == null)
                        {
                            continue;
                        }

                        for (int j = 0; j < td.UnitDataArray.Length; j++)
                        {
                            var rd = td.RD;
                            var ud = td.UnitDataArray[j];

                            if (rd == null || ud == null) continue;
                            if (ud.ReferenceAddressArray == null) continue;

                            for (int i00 = 0; i00 < ud.ReferenceAddressArray.Length; i00++)
                            {
                                BatchData BatchData = rd.BatchDataArray[i00]?.V;

                                AddressData ad = ud.ReferenceAddressArray[i00];
                                if (ad == null || ad.AddressList == null)
                                    continue;

                                for (int i01 = 0; i01 < ad.AddressList.Count; i01++)
                                {
                                    BatchAddress_cl bac = ad.AddressList[i01];
                                    if (bac.MeshId == -1 || bac.MeshId == -1 || bac.BlockId == -1)
                                        continue;

                                    //Set World Data-------------------
                                    if (ud.GO != null && !ud.GO.IsDisposed())
                                    {
                                        Matrix4 ud_World_Transform_Matrix = ud.GO.GetWorldTransformMatrix();
                                        BatchData.BatchMesh BatchMesh = BatchData.BatchMeshList[bac.MeshId];
                                        BatchMesh.ObjectInstanceWorldParameter.SetValueMatrix4AtIndex(ud_World_Transform_Matrix, bac.BlockId);
                                        UpdateCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs queued finalizer Deinit calls first, then the posted tasks, then the map's
        /// RemoveAll, in that order on every update.
        /// </summary>
        public override void OnPostUpdate()
        {
            base.OnPostUpdate();
            ExecuteFinalizerDeinits();
            SafeAccessRegistrationMap.ExecuteSmallTasks();
            SafeAccessRegistrationMap.RemoveAll();
        }

        /// <summary>
        /// Drains the shared queue on the calling thread until it is empty; entries enqueued during
        /// the loop run in the same call.
        /// </summary>
        private static void ExecuteFinalizerDeinits()
        {
            Action deinit;
            while (FinalizerDeinitQueue.TryDequeue(out deinit))
            {
                deinit();
            }
        }

        /// <summary>
        /// Same sequence as OnPostUpdate, for editor updates.
        /// </summary>
        public override void OnEditorUpdate()
        {
            base.OnEditorUpdate();
            ExecuteFinalizerDeinits();
            SafeAccessRegistrationMap.ExecuteSmallTasks();
            SafeAccessRegistrationMap.RemoveAll();
        }
        #endregion

        #region Nested-Classes
        /// <summary>
        /// Per-component state kept in SafeAccessRegistrationMap: the source mesh and its
        /// descriptor, the target reference descriptor with its unit addresses, and the category
        /// settings TransferValidData reads.
        /// </summary>
        public class VehicleLodBatchingComponentData : SafeAccessMapping<VehicleLodBatchingComponent, VehicleLodBatchingComponentData>.IValue
        {
            public SourceData SD;
            public TargetData TD;
            public BatchCategory_e BatchCategory;
            public VehicleLodBatchingComponent.CategorySetting_cl CategorySetting;

            /// <summary>
            /// Registers the component's mesh into the descriptor chain. When both a MeshDescriptor
            /// and a ReferenceDescriptor result, it creates one unit for the mesh's game object,
            /// records per-part diagnostics in the editor, and disables and hides the original
            /// MeshComponent so only its batched copy draws.
            /// </summary>
            public void Init(VehicleLodBatchingComponent vlbc)
            {
                #region RegisterInterfaceLayer
                VehicleLodBatchingManager GetRef = VehicleLodBatchingManager.GetInstance();
                var GetRefIf = (IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)GetRef;
                #endregion



                SD = new SourceData(vlbc.MC);
                BatchCategory = vlbc.BatchCategory;
                CategorySetting = vlbc.CategorySetting;



                #region RegisterInterfaceLayer
                MeshComponent mc = SD.MC;
                MeshDescriptor md = SD.MD;

                // md is null when the component has no mesh; TargetData then registers nothing and
                // RD stays null.
                TD = new TargetData(md, vlbc.BatchCategory);

                ReferenceDescriptor rd = TD.RD;
                #endregion



                #region SubStream-Creation
                if (md != null && rd != null)
                {
                    TD.UnitDataArray = new TargetData.UnitData[1];
                    TD.UnitDataArray[0] = new TargetData.UnitData { GO = mc.GameObject };
                    if (MainLoop.IsEditor)
                    {
                        // Capacity 64 with a maximum of 1024 characters; the builder is cleared
                        // before each line.
                        StringBuilder PassByteArrayContainer = new StringBuilder(64, 1024);

                        // Null parts count as zero in the totals.
                        int TotalVertices = md.RawDataArray.Sum(x => x?.VertexCount ?? 0);
                        int TotalIndices = md.RawDataArray.Sum(x => x?.IndexCount ?? 0);

                        PassByteArrayContainer.Clear();
                        PassByteArrayContainer.AppendFormat("Num Parts: {0} | Total Vertices: {1} | Total Indices: {2}", md.RawDataArray.Length, TotalVertices, TotalIndices);
                        vlbc.BatchingDataInfo.Add(PassByteArrayContainer.ToString());

                        for (int i = 0; i < md.RawDataArray.Length; i++)
                        {
                            PassByteArrayContainer.Clear();
                            if (md.RawDataArray[i] != null)
                            {
                                PassByteArrayContainer.AppendFormat("Part: {0} | Vertices: {1} | Indices: {2} | Status: {3}", i, md.RawDataArray[i].VertexCount, md.RawDataArray[i].IndexCount, (rd.ReferenceDataArray[i] != null) ? ("Success") : ("Failed to create ReferenceDataArray!"));
                                vlbc.BatchingDataInfo.Add(PassByteArrayContainer.ToString());
                            }
                            else
                            {
                                PassByteArrayContainer.AppendFormat("Part: {0} | Vertices: {1} | Indices: {2} | Status: {3}", i, 0, 0, ("Failed to create RawDataArray!"));
                                vlbc.BatchingDataInfo.Add(PassByteArrayContainer.ToString());
                            }
                        }
                    }

                    // Reached only when both descriptors exist, so on failure the original mesh
                    // keeps drawing.
                    if (!mc.Destroyed)
                    {
                        mc.Enabled = false;
                        mc.SetRenderable(false);
                    }
                }
                #endregion
            }

            /// <summary>
            /// Restores the original MeshComponent if it still exists, drops the unit array, then
            /// releases the reference-descriptor registration before the mesh-descriptor one.
            /// </summary>
            public void Deinit(VehicleLodBatchingComponent vlbcc)
            {
                #region SubStream-Destruction
                VehicleLodBatchingManager GetRef = VehicleLodBatchingManager.GetInstance();

                if (!SD.MC.Destroyed)
                {
                    SD.MC.Enabled = true;
                    SD.MC.SetRenderable(true);
                }

                if (TD.UnitDataArray != null)
                    TD.UnitDataArray[0] = null;
                TD.UnitDataArray = null;
                #endregion

                #region RegisterInterfaceLayer
                TD.Deinit();
                TD = null;

                SD.Deinit();
                SD = null;
                #endregion
            }
        }

        #region BatchRule_cl
        /// <summary>
        /// Batching limits for one category; max_batches_per_part (default 4) caps how many blocks
        /// one part may span.
        /// </summary>
        public class BatchRule_cl
        {
            public int max_batches_per_part
            {
                get
                {
                    return max_batches_per_part_internal;
                }
                set
                {
                    max_batches_per_part_internal = value;
                }
            }

            public BatchingUtils.BatchConfig_cl BatchConfig = new BatchingUtils.BatchConfig_cl();
            public BatchingUtils.MemoryConfig_cl MemoryConfig = new BatchingUtils.MemoryConfig_cl();

            private int max_batches_per_part_internal = 4;
        }
        #endregion

        #region HashKey_cl
        /// <summary>
        /// Identity of a part's batch: equal material hash codes, equal vertex descriptors and
        /// equal categories make two keys equal, even for distinct Material objects. GetHashCode
        /// combines the same three inputs by XOR, so equal keys hash alike; a null material counts
        /// as hash 0 there and in Equals(object).
        /// </summary>
        public class HashKey_cl
        {
            public Material M { get; }
            public GlitchVertexDescriptor GVD { get; }
            public BatchCategory_e BC { get; }

            public HashKey_cl(Material m, GlitchVertexDescriptor gvd, BatchCategory_e bc)
            {
                M = m;
                GVD = gvd;
                BC = bc;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false; //'null' obj is different than HashKey_cl.

                HashKey_cl other = obj as HashKey_cl;
                if (other == null)
                    return false; //'null' other is different than obj.

                ulong mhc0 = (ulong)((M != null) ? Material.GetMaterialHashCode(M.Handle) : 0);
                ulong mhc1 = (ulong)((other.M != null) ? Material.GetMaterialHashCode(other.M.Handle) : 0);

                return (mhc0 == mhc1 && GVD.Equals(other.GVD) && BC == other.BC);
            }
            /// <summary>
            /// Typed overload comparing the same three inputs as Equals(object).
            /// </summary>
            public bool Equals(HashKey_cl hk)
            {
                if (hk == null)
                    return false; //'null' hk is different than this.

                ulong mhc0 = (ulong)((M != null) ? Material.GetMaterialHashCode(M.Handle) : 0);
                ulong mhc1 = (ulong)Material.GetMaterialHashCode(hk.M.Handle);

                return (mhc0 == mhc1 && GVD.Equals(hk.GVD) && BC == hk.BC);
            }
            public override int GetHashCode()
            {
                return ((ulong)((M != null) ? Material.GetMaterialHashCode(M.Handle) : 0)).GetHashCode() ^ GVD.GetHashCode() ^ BC.GetHashCode();
            }
        }

        /// <summary>
        /// Value-type key stored in BatchDataMap; it keeps the material's hash code rather than the
        /// Material, and as a struct without overrides it compares by its field values.
        /// </summary>
        public struct SafeHashKey_cl
        {
            public ulong MaterialHashCode { get; }
            public GlitchVertexDescriptor GVD { get; }
            public BatchCategory_e BC { get; }

            public SafeHashKey_cl(ulong mhc, GlitchVertexDescriptor gvd, BatchCategory_e bc)
            {
                MaterialHashCode = mhc;
                GVD = gvd;
                BC = bc;
            }
        }
        #endregion

        /// <summary>
        /// Values double as indices into BatchRuleArray and CategoryGameObject, so they must stay 0
        /// to N-1 without gaps; NoBatch parts get no block partitions.
        /// </summary>
        public enum BatchCategory_e
        {
            NoBatch = 0,
            Misc = 1,
            Body = 2,
            Wheel = 3,
            Shadow = 4
        }

        #region AddressData
        public class AddressData
        {
            /// <summary>
            /// Entry j is the batch address of block j of the same part; -1 in MeshId or BlockId
            /// means the block has no slot.
            /// </summary>
            public List<BatchAddress_cl> AddressList = null;
        }
        #endregion

        #region SourceData
        /// <summary>
        /// Holds one MeshComponent's registration in MC_TO_MD_MAP and the MeshDescriptor it yields;
        /// a null component leaves both unset.
        /// </summary>
        public class SourceData
        {
            public MeshComponent MC { get; }
            public MeshDescriptor MD { get; private set; }

            private IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue REG;

            public SourceData(MeshComponent mc)
            {
                if (mc != null)
                {
                    MC = mc;
                    Init();
                }
            }

            /// <summary>
            /// The finalizer queues Deinit for the game thread so a dropped SourceData still
            /// releases its mesh-descriptor registration.
            /// </summary>
            ~SourceData()
            {
                FinalizerDeinitQueue.Enqueue(Deinit);
            }

            /// <summary>
            /// Registers once while REG is null and takes MD from the registration's value.
            /// </summary>
            public void Init()
            {
                if (MC != null && REG == null)
                {
                    ((IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)GetInstance()).Register(MC, ref REG);
                    MD = REG?.V;
                }
            }

            /// <summary>
            /// Releases through the manager only when REG is set; the map's return value replaces
            /// REG.
            /// </summary>
            public void Deinit()
            {
                if (REG != null)
                {
                    ((IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)GetInstance()).Unregister(MC, ref REG);
                }
            }
        }
        #endregion

        #region TargetData
        /// <summary>
        /// Holds the ReferenceDescriptor registration for a mesh descriptor and category, plus the
        /// per-unit batch addresses.
        /// </summary>
        public class TargetData
        {
            public ReferenceDescriptor RD;

            public IndirectAccessMapping<ReferenceDescriptor.RefObj, ReferenceDescriptor.RefKey, ReferenceDescriptor>.ObjKeyValue REG;
            /// <summary>
            /// Created by VehicleLodBatchingComponentData.Init with a single unit; null before that
            /// and after Deinit.
            /// </summary>
            public UnitData[] UnitDataArray = null;

            private MeshDescriptor MD;
            private BatchCategory_e BC;

            public TargetData(MeshDescriptor md, BatchCategory_e bc)
            {
                if (md != null)
                {
                    MD = md;
                    BC = bc;
                    Init();
                }
            }

            /// <summary>
            /// The finalizer queues Deinit for the game thread so a dropped TargetData still
            /// releases its reference-descriptor registration.
            /// </summary>
            ~TargetData()
            {
                FinalizerDeinitQueue.Enqueue(Deinit);
            }

            /// <summary>
            /// Registers once while REG is null; RD is taken from the registration's value.
            /// </summary>
            public void Init()
            {
                if (MD != null && REG == null)
                {
                    GetInstance().RegisterReferenceDescriptor(MD, BC, ref REG);
                    RD = REG?.V;
                }
            }

            public void Deinit()
            {
                if (REG != null)
                {
                    RD = null;
                    // Unregisters with the descriptor and category stored in the registration
                    // object, after clearing RD.
                    GetInstance().UnregisterReferenceDescriptor(REG.O.MD, REG.O.BC, ref REG);
                }
            }

            #region UnitData
            public class UnitData
            {
                /// <summary>
                /// Game object whose world transform is written into each of the unit's slots.
                /// </summary>
                public GameObject GO = null;

                /// <summary>
                /// Indexed by part like MeshDescriptor.RawDataArray; null until
                /// AcquireBatchingKeyId runs and again after RelinquishBatchingKeyId.
                /// </summary>
                public AddressData[] ReferenceAddressArray = null;
            }
            #endregion
        }
        #endregion

        #region ReferenceDescriptor
        /// <summary>
        /// For one mesh descriptor and category, holds three arrays indexed by part: the batch hash
        /// key, the block partition and the BatchDataMap registry slot. Init builds them in that
        /// order and registers the batch IDs; Deinit undoes this in reverse.
        /// </summary>
        public class ReferenceDescriptor
        {
#pragma warning disable 0649
            /// <summary>
            /// Built by ReferenceDescriptorMap's key function from the mesh-component data ID and
            /// the category.
            /// </summary>
            public struct RefKey
            {
                public string MC_DATA_ID;
                public BatchCategory_e BC;
            }

            public struct RefObj
            {
                public MeshDescriptor MD;
                public BatchCategory_e BC;
            }
#pragma warning restore 0649

            public HashKey_cl[] HashDataArray = null;
            public ReferenceData_cl[] ReferenceDataArray = null;
            public DirectAccessMapping<HashKey_cl, SafeHashKey_cl, BatchData>.AccessRegistry[] BatchDataArray = null;

            private MeshDescriptor MD;
            private BatchCategory_e BC;
            private IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue REG;

            private bool Initialized = false;

            public ReferenceDescriptor(MeshDescriptor md, BatchCategory_e bc)
            {
                MD = md;
                BC = bc;

                Init();
            }

            /// <summary>
            /// Hands Deinit to the shared queue so it runs on the update thread; the Initialized
            /// flag turns a Deinit that already ran into a no-op.
            /// </summary>
            ~ReferenceDescriptor()
            {
                FinalizerDeinitQueue.Enqueue(Deinit);
            }

            /// <summary>
            /// Guarded by Initialized so repeated calls do nothing. The mesh registration is taken
            /// before building, and RegisterBatchId must follow BuildHashDataArray because it
            /// registers one slot per hash key.
            /// </summary>
            public void Init()
            {
                if (!Initialized)
                {
                    Initialized = true;

                    ((IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)GetInstance()).Register(MD.MC, ref REG);

                    BuildHashDataArray();
                    BuildReferenceDataArray();

                    //Register global information.
                    GetInstance().RegisterBatchId(this);
                }
            }

            /// <summary>
            /// Unregisters the batch slots while the hash keys still exist, then drops the arrays,
            /// then releases the mesh registration.
            /// </summary>
            public void Deinit()
            {
                if (Initialized)
                {
                    Initialized = false;

                    //Unregister global information.
                    GetInstance().UnregisterBatchId(this);

                    DestroyReferenceDataArray();
                    DestroyHashDataArray();

                    ((IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)GetInstance()).Unregister(MD.MC, ref REG);
                }
            }

            #region Buffer-Construction-Destruction
            /// <summary>
            /// One key per part; a null part leaves a null key, which RegisterBatchId skips.
            /// </summary>
            private void BuildHashDataArray()
            {
                if (MD.RawDataArray == null)
                {
                    return;
                }

                var AUXA = MD.RawDataArray;

                HashDataArray = new HashKey_cl[AUXA.Length];

                for (int i = 0, j = AUXA.Length; i < j; i++)
                {
                    var AUXB = AUXA[i];
                    if (AUXB == null)
                        continue;

                    var HK = new HashKey_cl(AUXB.MATERIAL, AUXB.GVD, BC);
                    HashDataArray[i] = HK;
                }
            }

            /// <summary>
            /// Splits each batchable part into blocks. A part is skipped, leaving a null entry that
            /// AcquireBatchingKeyId passes over, under NoBatch, when it is null, or when its vertex
            /// or index count exceeds the per-block count times max_batches_per_part; e.g. with 128
            /// vertices per block and the default 4, a 600-vertex part exceeds 512 and stays
            /// unbatched.
            /// </summary>
            private void BuildReferenceDataArray()
            {
                if (MD.RawDataArray == null)
                {
                    return;
                }

                var AUXA = MD.RawDataArray;

                ReferenceDataArray = new ReferenceData_cl[AUXA.Length];

                var Rule = BatchRuleArray[(int)BC];

                int MAX_BATCHES_PER_PART = Rule.max_batches_per_part;

                int VERTEX_PER_BLOCK = Rule.BatchConfig.BlockConfig.NUM_VERTEX_PER_BLOCK;
                int INDEX_PER_BLOCK = Rule.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK;

                #region VIA_MeshDescriptor
                for (int i = 0, j = AUXA.Length; i < j; i++)
                {
                    // Under NoBatch every iteration skips, so all entries stay null.
                    if (BC == BatchCategory_e.NoBatch)
                        continue;

                    var AUXB = AUXA[i];
                    if (AUXB == null)
                        continue;

                    if (AUXB.VertexCount > VERTEX_PER_BLOCK * MAX_BATCHES_PER_PART)
                        continue;
                    if (AUXB.IndexCount > INDEX_PER_BLOCK * MAX_BATCHES_PER_PART)
                        continue;

                    int VertexCount = AUXB.VertexCount;
                    int IndexCount = AUXB.IndexCount;
                    ushort[] Indices = AUXB.INDICES;

                    int MINIMUM_REQUIREMENT;

                    // Returns the block list; each VertexIndexMap_cl carries the VertexMap and
                    // IndexMap that TransferValidData reads.
                    var STORAGE_UCRM_0 = BatchingUtils.PartititionVertexIndexData(VertexCount, IndexCount, Indices,
                        VERTEX_PER_BLOCK, INDEX_PER_BLOCK, MAX_BATCHES_PER_PART, START_VERTEX_OFFSET, out MINIMUM_REQUIREMENT);

                    ReferenceDataArray[i] = new ReferenceData_cl();
                    ReferenceDataArray[i].BlockDataList = STORAGE_UCRM_0;
                }
                #endregion
            }

            private void DestroyHashDataArray()
            {
                HashDataArray = null;
            }
            private void DestroyReferenceDataArray()
            {
                ReferenceDataArray = null;
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
