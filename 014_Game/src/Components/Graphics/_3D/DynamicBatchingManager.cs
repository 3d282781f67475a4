/*
 * Packs the mesh parts of registered DynamicBatchingComponent objects into shared batch meshes,
 * grouped by material hash and vertex layout, and keeps a reference-counted cache of vertex and
 * index data read from bdae files. Register splits each component's parts into fixed-size blocks,
 * reserves a slot (unit index, key id) for every block from the matching BatchGroupData, and then
 * writes the block data into place; Unregister invalidates that data and gives the slots back.
 * Each update revisits one registered component and moves its blocks into lower-numbered batch
 * units when a slot there is free, so trailing units empty out and can be destroyed. Registration
 * ids index OriginalDataList, and freed ids are reused before the list grows.
 */
using glitch.core;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Components.Scene;
using Game.Utils.Extensions;
using Game.Utils;
using System;
using System.Collections.Generic;
using Tuple_ulong_GlitchVertexDescriptor_t = System.Tuple<ulong, Ixtarex.Engine.GlitchVertexDescriptor>;
using Tuple_int_int_t = System.Tuple<int, int>;
using System.Linq;

namespace Game.Components.Graphics._3D
{
    [KeepInHeadlessMode(false)]
    [ComponentAttribute("Graphics/Dynamic Batching Manager", false)]
    public partial class DynamicBatchingManager : Component
    {
        // | ---------------------------------------------------------------------------------------------------------------|
        // | Global Values                                                                                                  |
        // | ---------------------------------------------------------------------------------------------------------------|
        public static readonly int NUM_INDEX_PER_BATCH = 65535;

        // | ---------------------------------------------------------------------------------------------------------------|
        // | Prefabricated Materials                                                                                        |
        // | ---------------------------------------------------------------------------------------------------------------|
        private Material material = Material.FromFile("Shaders/simple.bdae", "");
        /// <summary>
        /// Holds either a texture path or a "Texture2D:#" colour string for the
        /// SpriteSphericalMapReflectionSharp property; the empty string means no texture.
        /// </summary>
        private string SpriteSphericalMapReflectionSharp_internal = "";
        /// <summary>
        /// Texture bound to the global reflection sampler; each reload and OnDestroy dispose it and
        /// set it back to null.
        /// </summary>
        private Texture2D SpriteSphericalMapReflectionSharpTexture = null;
        /// <summary>
        /// Only its length is used, to cut this prefix off colour strings so that the parsed text
        /// starts at the '#'.
        /// </summary>
        private const string TexturePrefix = "Texture2D:";

        // | ---------------------------------------------------------------------------------------------------------------|
        // | Batch Handling                                                                                                 |
        // | ---------------------------------------------------------------------------------------------------------------|
        private GameObject DynamicBatchingGameObject = null;
        /// <summary>
        /// Says where a batch group renders: the shared batching object that owns the meshes, the
        /// group's own material clone, and the vertex layout.
        /// </summary>
        public class BatchingDescriptor
        {
            public GameObject OBJECT;
            public Material MATERIAL;
            public GlitchVertexDescriptor GVD;
        }

        public partial class BatchGroupData
        {
            /// <summary>
            /// Passed to every unit the group creates, so all of its units use one material and are
            /// attached to one object.
            /// </summary>
            public BatchingDescriptor BD { get;}

            public partial class BatchUnitData
            {
                /// <summary>
                /// One byte array per vertex field of BD.GVD, so the outer array is sized from its
                /// FieldCount.
                /// </summary>
                public byte[][] VERTICES;
                public ushort[] INDICES;

                public BatchingDescriptor BD { get;}
                /// <summary>
                /// Mesh added to the shared batching object when the unit is built; it becomes null
                /// once Clear has run.
                /// </summary>
                public MeshComponent MESH;

                /// <summary>
                /// Number of blocks in this unit; multiplied by IndexPerBlock it gives the index
                /// count that CanAllocExtend checks.
                /// </summary>
                private Int32 BlockCount_internal = 0;
                public int BlockCount { get { return BlockCount_internal; } }
                public int PrimitivePerBlock { get; }
                public int VertexPerBlock { get; }
                public int IndexPerBlock { get; }
                /// <summary>
                /// Free key ids within this unit: AcquireBatchingKeyID pops from it and
                /// RelinquishBatchingKeyID pushes back, so when its Count equals BlockCount no
                /// block is in use.
                /// </summary>
                public Stack<int> KeyIdDispenser = new Stack<Int32>();

                /// <summary>
                /// Gives the unit its own MeshComponent on the shared batching object; the mesh is
                /// not saved with the scene and automatic culling is switched off for it.
                /// </summary>
                public BatchUnitData(BatchingDescriptor bd, Int32 primitivePerBlock, Int32 vertexPerBlock, Int32 indexPerBlock)
                {
                    BD = bd;
                    VERTICES = new byte[bd.GVD.FieldCount][];
                    PrimitivePerBlock = primitivePerBlock;
                    VertexPerBlock = vertexPerBlock;
                    IndexPerBlock = indexPerBlock;
                    MESH = bd.OBJECT.AddComponent<MeshComponent>();
                    MESH.CanSave = false;
                    MESH.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.AUTOMATIC_CULLING_NONE);
                }

                /// <summary>
                /// Detaches and disposes the mesh; the unit must not be used afterwards, because
                /// MESH is null from then on.
                /// </summary>
                public void Clear()
                {
                    MESH.ClearParts();
                    BD.OBJECT.RemoveComponent(MESH);
                    MESH.Dispose();
                    MESH = null;
                }

                /// <summary>
                /// Checks that adding numBlock blocks keeps the index count strictly below
                /// NUM_INDEX_PER_BATCH. With 108 indices per block, 606 blocks give 65448 and pass,
                /// while 607 blocks give 65556 and fail.
                /// </summary>
                public bool CanAllocExtend(int numBlock)
                {
                    Int32 tempBlockCount = BlockCount_internal + numBlock;
                    Int32 tempIndexCount = tempBlockCount * IndexPerBlock;

                    if (tempIndexCount < DynamicBatchingManager.NUM_INDEX_PER_BATCH)
                    {
                        return true;
                    }

                    return false;
                }

                /// <summary>
                /// Applies the same limit to a new unit: 2 blocks of 108 indices give 216, which is
                /// below 65535, so the unit may be created.
                /// </summary>
                public static bool CanAllocInit(int numBlock, int indexPerBlock, int numIndexPerBatch)
                {
                    int tempIndexCount = numBlock * indexPerBlock;

                    if (numBlock * indexPerBlock < numIndexPerBatch)
                    {
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Units in creation order. The Item1 of a key is an index into this list, so only the
            /// last entry is ever removed; that keeps the indices held by other blocks valid.
            /// </summary>
            public List<BatchUnitData> BatchUnitDataList = new List<BatchUnitData>();
            /// <summary>
            /// Number of blocks allocated at each growth step. The last remaining value is only
            /// peeked, never popped, so the stack never empties.
            /// </summary>
            public Stack<int> AllocSizeSequence = new Stack<int>();

            /// <summary>
            /// Starts the sequence with one value, so every growth step allocates 2 blocks unless
            /// more values are pushed.
            /// </summary>
            public BatchGroupData(BatchingDescriptor bd)
            {
                BD = bd;
                Int32[] A = { 2 };
                AllocSizeSequence = new Stack<Int32>(A);
            }

            public int BatchUnitCount { get { return BatchUnitDataList.Count; } }
            /// <summary>
            /// Grows the group by k blocks. A new unit is added when there is none or the last one
            /// cannot take k more blocks, provided a new unit of k blocks fits the limit. Alloc is
            /// then called on whichever unit is last.
            /// </summary>
            public void CreateBatchUnitData()
            {
                // Pops while more than one value remains; the final value stays in place so later
                // calls keep using it.
                Int32 k_numBlock = AllocSizeSequence.Count > 1 ? AllocSizeSequence.Pop() : AllocSizeSequence.Peek();

                Boolean flag_AllocExtend = false;
                if (BatchUnitDataList.Count == 0 || !BatchUnitDataList.Last().CanAllocExtend(k_numBlock))
                {
                    flag_AllocExtend = true;
                }

                if (flag_AllocExtend)
                {
                    if (BatchUnitData.CanAllocInit(k_numBlock, DynamicBatchingManager.NUM_INDEX_PER_BLOCK, NUM_INDEX_PER_BATCH))
                    {
                        // New units take the block sizes held in the static properties at this
                        // moment.
                        BatchUnitDataList.Add(new BatchUnitData(BD, NUM_TRIANGLE_PER_BLOCK, NUM_VERTEX_PER_BLOCK, NUM_INDEX_PER_BLOCK));
                    }
                }

                if (BatchUnitDataList.Count > 0)
                {
                    BatchUnitDataList.Last().Alloc(k_numBlock);
                }
            }

            /// <summary>
            /// Destroys the last unit only when none of its blocks is in use, that is, when
            /// BlockCount equals its count of free ids. Strict mode removes it at once. Otherwise
            /// it is removed only if the other units together have more free ids than the current
            /// allocation size; for example, 3 free ids elsewhere against a size of 2 removes it.
            /// </summary>
            public void GarbageCollectBatchUnitData(Boolean strict)
            {
                if (BatchUnitDataList.Count > 0)
                {
                    if (BatchUnitDataList.Last().BlockCount == BatchUnitDataList.Last().KeyIdDispenser.Count)
                    {
                        BatchUnitData temp = BatchUnitDataList.Last();
                        if (strict)
                        {
                            // Inside this branch the two counts are already equal, so quant is 0
                            // here.
                            int quant = temp.BlockCount - temp.KeyIdDispenser.Count;

                            if (quant == 0) //we can only destroy the last entry if all blocks marked for destroy
                            {
                                var key_id_to_destroy = BatchUnitDataList.Count - 1;
                                temp.Clear();
                                BatchUnitDataList.RemoveAt(key_id_to_destroy); //bye bye embrionic batch unit
                            }
                        }
                        else
                        {
                            // Counts the free ids in every unit except the last.
                            Int32 summation = BatchUnitDataList.Sum(x => x.KeyIdDispenser.Count) - temp.KeyIdDispenser.Count;
                            if (summation > AllocSizeSequence.Peek()) //we can destroy the last entry if the other entries have more "free slots" than the biggest allocation value
                            {
                                var key_id_to_destroy = BatchUnitDataList.Count - 1;
                                temp.Clear();
                                BatchUnitDataList.RemoveAt(key_id_to_destroy); //bye bye embrionic batch unit
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns (unit index, key id) from the lowest-index unit that has a free id, so
            /// blocks fill the earlier units first. With peekOnly the id stays on its stack, but a
            /// new unit is still created when no unit has a free id.
            /// </summary>
            public Tuple_int_int_t AcquireBatchingKeyID(Boolean peekOnly = false)
            {
                Int32 k_index = -1;
                Int32 k_id = -1;

                for (int iter = 0, len = BatchUnitDataList.Count; iter < len; ++iter)
                {
                    BatchUnitData value = BatchUnitDataList[iter];
                    Stack<Int32> value_key_id_dispenser = value.KeyIdDispenser;
                    if (value_key_id_dispenser.Count > 0)
                    {
                        k_index = iter;
                        if (value_key_id_dispenser.Count > 0)
                        {
                            k_index = iter;
                        }
                        break;
                    }
                }

                // No unit has a free id, so the group grows and the id is taken from its last
                // unit.
                if (k_index == -1)
                {
                    CreateBatchUnitData();
                    k_index = BatchUnitDataList.Count - 1;
                }

                // If CreateBatchUnitData added no unit to an empty list, Count - 1 left k_index at
                // -1 and this step is skipped.
                if (k_index > -1)
                {
                    BatchUnitData k_batch_unit_data = BatchUnitDataList[k_index];
                    Stack<Int32> k_key_id_dispenser = k_batch_unit_data.KeyIdDispenser;
                    // If the chosen unit still has no free id, k_id stays -1 and the caller
                    // receives a key with -1 in it.
                    if (k_key_id_dispenser.Count > 0)
                    {
                        k_id = peekOnly ? k_key_id_dispenser.Peek() : k_key_id_dispenser.Pop();
                    }
                }

                return new Tuple<int, int>(k_index, k_id);
            }

            /// <summary>
            /// Pushes the id back onto the unit named by Item1. The key must come from this group,
            /// and each key should be given back only once, or the same id would be handed out
            /// twice.
            /// </summary>
            public void RelinquishBatchingKeyID(Tuple_int_int_t key)
            {
                Int32 k_index = key.Item1;
                Int32 k_id = key.Item2;
                BatchUnitDataList[k_index].KeyIdDispenser.Push(k_id);
            }
        }

        // | ---------------------------------------------------------------------------------------------------------------|
        // | Original Data Handling                                                                                         |
        // | ---------------------------------------------------------------------------------------------------------------|
        public class OriginalData
        {
            /// <summary>
            /// The component this record belongs to; the update step reaches it through this field.
            /// </summary>
            public DynamicBatchingComponent DBC = null;
            /// <summary>
            /// One entry per part of the component, filled in by AnalyzeDynamicBatchingComponent;
            /// it stays null until then, or when the component has no part array.
            /// </summary>
            public PartData[] PartDataArray = null;

            public class PartData
            {
                public class BlockData
                {
                    /// <summary>
                    /// Maps for one block, as returned by BatchingUtils.PartititionVertexIndexData.
                    /// </summary>
                    public short[] VertexMap;
                    public ushort[] IndexMap;

                    /// <summary>
                    /// Slot reserved in the group as (unit index, key id). It is null until a slot
                    /// is acquired and holds -1 values when none could be obtained.
                    /// </summary>
                    public Tuple_int_int_t BatchingKeyId = null;
                }
                /// <summary>
                /// The (material hash, vertex descriptor) pair that selects the group in
                /// HashCodeMap. It stays null when partitioning returned nothing, and such parts
                /// are skipped later.
                /// </summary>
                public Tuple_ulong_GlitchVertexDescriptor_t BatchingHashKey = null;

                /// <summary>
                /// Set to the number of blocks once partitioning is done.
                /// </summary>
                public int NumBatch = 0;
                public List<BlockData> BlockDataList = new List<BlockData>();
            }
        }

        /// <summary>
        /// Block sizes used both for partitioning and for new units; 108 indices are 36 triangles
        /// of 3 indices each. These can be changed, but units already built keep the values they
        /// were created with.
        /// </summary>
        public static int NUM_TRIANGLE_PER_BLOCK { get; set; } = 36;
        public static int NUM_VERTEX_PER_BLOCK { get; set; } = 72;
        public static int NUM_INDEX_PER_BLOCK { get; set; } = 108;
        /// <summary>
        /// Passed to the partitioner as its limit of batches per part.
        /// </summary>
        public static int MAX_BATCH_PER_PART { get; set; } = 8;

        /// <summary>
        /// Passed to the partitioner as the starting vertex offset.
        /// </summary>
        private static readonly int START_VERTEX_OFFSET = 1;

        //                --GENERAL--
        private Dictionary<Tuple_ulong_GlitchVertexDescriptor_t, BatchGroupData> HashCodeMap = new Dictionary<Tuple_ulong_GlitchVertexDescriptor_t, BatchGroupData>();

        /// <summary>
        /// Round-robin cursor over OriginalDataList. It starts at -1 so that the first step visits
        /// entry 0.
        /// </summary>
        private Int32 CurrentDefragmentItemId = -1;

        /// <summary>
        /// Solid-colour texture created in OnCreate and disposed in OnDestroy.
        /// </summary>
        private Texture2D TextureNotFound_internal = null;
        public Texture2D TextureNotFound { get { return TextureNotFound_internal; } }


        /// <summary>
        /// Registered components; Register and Unregister check this set so that repeated calls do
        /// nothing.
        /// </summary>
        private HashSet<DynamicBatchingComponent> DynamicBatchingComponentSet = new HashSet<DynamicBatchingComponent>();

        /// <summary>
        /// Indexed by RegistrationId. Unregistering sets an entry to null instead of removing it,
        /// so other ids and the update cursor stay valid.
        /// </summary>
        private List <OriginalData> OriginalDataList = new List<OriginalData>();
        /// <summary>
        /// Freed registration ids, which are reused before the list grows.
        /// </summary>
        private Stack<int> RegistrationIdDispenserStack = new Stack<int>();

        /// <summary>
        /// Queries the global reflection sampler parameter and marks the reflection property as a
        /// template override.
        /// </summary>
        public DynamicBatchingManager()
        {
            Material.GetGlobalParameter("SpriteSphericalMapReflectionSharpSampler");
            this.SetTemplateOverride(Ixtarex.Templates.TName.PropertyName(nameof(SpriteSphericalMapReflectionSharp)), true);
        }
        
        /// <summary>
        /// Fetches the manager that is registered as a global component of the application's world.
        /// </summary>
        public static DynamicBatchingManager GetInstance()
        {
            var DynamicBatchingManager =  GameApplication.Instance.World.GetGlobalComponent<DynamicBatchingManager>();
            return DynamicBatchingManager;
        }

        /// <summary>
        /// Creates the unsaved child object that holds every batch mesh and creates the not-found
        /// texture. The reflection texture is loaded only when the DLC loader runs its callback.
        /// </summary>
        protected override void OnCreate()
        {
            DynamicBatchingGameObject = base.GameObject.AddGameObject(null, "DynamicBatchingGameObject");
            DynamicBatchingGameObject.CanSave = false;

            TextureNotFound_internal = LoadTextureFromColorOrPath("Texture2D:#FF00FF00");

            GameDlcComponent.SafeLoader.OnLoad(this, (GameDlcComponent dlc) =>
            {
                LoadSpriteSphericalMapReflectionSharp();
            });
        }

        /// <summary>
        /// Replaces the old texture with the one named by the property and binds it to the global
        /// sampler; when the property is empty, IntPtr.Zero is bound instead.
        /// </summary>
        public void LoadSpriteSphericalMapReflectionSharp()
        {
            // Destroys any previous texture
            if (SpriteSphericalMapReflectionSharpTexture != null)
            {
                SpriteSphericalMapReflectionSharpTexture.Dispose();
                SpriteSphericalMapReflectionSharpTexture = null;
            }

            // Load new texture
            SpriteSphericalMapReflectionSharpTexture = LoadTextureFromColorOrPath(SpriteSphericalMapReflectionSharp_internal);

            // Sets sampler
            IMaterialParameter materialParameter = Material.GetGlobalParameter("SpriteSphericalMapReflectionSharpSampler");
            materialParameter.SetValueTexture(SpriteSphericalMapReflectionSharpTexture != null ? SpriteSphericalMapReflectionSharpTexture.Handle : IntPtr.Zero);
        }

        /// <summary>
        /// Tears down in this order: registered components, batch meshes with their material
        /// clones, the shared object, the textures, the sampler binding, the shared material, and
        /// finally the bdae cache.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Loops over a copy, so the set may change while ClearData runs without breaking the
            // loop.
            DynamicBatchingComponent[] array = DynamicBatchingComponentSet.ToArray();
            for (int iter = 0; iter < array.Length; ++iter)
            {
                var dbc = array[iter];
                dbc.ClearData();
            }

            TextureNotFound_internal.Dispose();
            TextureNotFound_internal = null;

            List<BatchGroupData> valueList = HashCodeMap.Values.ToList();
            for (int iter = 0, len = valueList.Count; iter < len; ++iter)
            {
                BatchGroupData value = valueList[iter];
                List<BatchGroupData.BatchUnitData> batchUnitList = value.BatchUnitDataList;

                if (value != null)
                {
                    for (int j = 0, len2 = batchUnitList.Count; j < len2; ++j)
                    {
                        var cur = batchUnitList[j];
                        cur.Clear();
                    }
                }
                // Each group owns the clone made in AddGroupDataToDictionary, so that clone is
                // disposed here.
                value.BD.MATERIAL.Dispose();
                value.BD.MATERIAL = null;
            }

            HashCodeMap.Clear();

            DynamicBatchingGameObject.Destroy();
            DynamicBatchingGameObject = null;

            if (SpriteSphericalMapReflectionSharpTexture != null)
            {
                SpriteSphericalMapReflectionSharpTexture.Dispose();
                SpriteSphericalMapReflectionSharpTexture = null;
            }

            IMaterialParameter materialParameter = Material.GetGlobalParameter("SpriteSphericalMapReflectionSharpSampler");
            // The null-conditional call lets teardown go on when the parameter is missing.
            materialParameter?.SetValueTexture(IntPtr.Zero);

            material.Dispose();
            material = null;

            BdaeFileDataMap.Clear();
        }

        // property samples
        [Ixtarex.Util.Texture]
        public string SpriteSphericalMapReflectionSharp
        {
            get { return SpriteSphericalMapReflectionSharp_internal; }
            set
            {
                // Only an actual change reloads the texture; null is stored as the empty string,
                // which loads no texture.
                if (SpriteSphericalMapReflectionSharp_internal != value)
                {
                    SpriteSphericalMapReflectionSharp_internal = value != null ? value : "";
                    // Before OnCreate the value is only stored, and the DLC callback set up in
                    // OnCreate does the loading.
                    if (Created)
                    {
                        LoadSpriteSphericalMapReflectionSharp();
                    }
                }
            }
        }

        /// <summary>
        /// Turns the property string into a texture: null or empty gives null, "Texture2D:#"
        /// followed by hex gives a solid colour, and anything else is loaded from file.
        /// </summary>
        private Texture2D LoadTextureFromColorOrPath(String str)
        {
            if (str == null || str == "")
            {
                return null;
            }
            else if (str.StartsWith("Texture2D:#"))
            {
                Color32 colorVal = Color32.Green;
                // Substring keeps the '#', because only "Texture2D:" is removed.
                Color32.TryParseHex(str.Substring(TexturePrefix.Length), out colorVal);
                return Texture2D.FromSolidColor(colorVal);
            }
            else
            {
                return (Texture2D)Texture.FromFile(str);
            }
        }

        /// <summary>
        /// Components that are already registered are ignored. The steps must run in this order:
        /// the record has to exist before analysis, analysis creates the groups and blocks that key
        /// reservation needs, and the keys must exist before data is written.
        /// </summary>
        public void Register(DynamicBatchingComponent dbc)
        {
            if (!DynamicBatchingComponentSet.Contains(dbc))
            {
                Int32 k_registration_id = -1;
                OriginalData k_original_data = new OriginalData();
                k_original_data.DBC = dbc;
                // Reuses a freed slot so that the list does not grow.
                if (RegistrationIdDispenserStack.Count > 0)
                {
                    k_registration_id = RegistrationIdDispenserStack.Pop();
                    OriginalDataList[k_registration_id] = k_original_data;
                }
                else
                {
                    k_registration_id = OriginalDataList.Count;
                    OriginalDataList.Add(k_original_data);
                }

                dbc.RegistrationId = k_registration_id;

                DynamicBatchingComponentSet.Add(dbc);

                AnalyzeDynamicBatchingComponent(dbc);
                AcquireBatchingKeyId(dbc);
                TransferValidData(dbc);
            }

        }

        /// <summary>
        /// Invalidates the component's data while its blocks still hold their keys, then returns
        /// every key and runs a strict collection on each group. The group itself stays in
        /// HashCodeMap.
        /// </summary>
        public void Unregister(DynamicBatchingComponent dbc)
        {
            if (DynamicBatchingComponentSet.Contains(dbc)) 
            {
                TransferInvalidData(dbc);

                OriginalData original_data = OriginalDataList[dbc.RegistrationId];
                if (original_data.PartDataArray != null)
                {
                    for (int i = 0; i < original_data.PartDataArray.Length; ++i)
                    {
                        OriginalData.PartData value = original_data.PartDataArray[i];

                        if (value.BatchingHashKey != null)
                        {
                            BatchGroupData batch_group_data = HashCodeMap[value.BatchingHashKey];
                            for (int j = 0; j < value.BlockDataList.Count; ++j)
                            {
                                OriginalData.PartData.BlockData blockdata = value.BlockDataList[j];
                                batch_group_data.RelinquishBatchingKeyID(blockdata.BatchingKeyId);
                            }

                            batch_group_data.GarbageCollectBatchUnitData(true);
                        }
                    }
                }

                OriginalDataList[dbc.RegistrationId] = null;
                RegistrationIdDispenserStack.Push(dbc.RegistrationId);

                // -1 marks the component as unregistered, and the analyze and transfer methods
                // skip such components.
                dbc.RegistrationId = -1;

                DynamicBatchingComponentSet.Remove(dbc);

            }
        }

        /// <summary>
        /// Each group gets its own material clone. Its units always go on the shared batching
        /// object, whatever object is passed in.
        /// </summary>
        private void AddGroupDataToDictionary(Tuple_ulong_GlitchVertexDescriptor_t key, GameObject o, Material m, GlitchVertexDescriptor gvd)
        {
            BatchingDescriptor bd = new BatchingDescriptor()
            {
                OBJECT = DynamicBatchingGameObject,
                MATERIAL = m.Clone(),
                GVD = gvd
            };

            HashCodeMap[key] = new BatchGroupData(bd);
        }

        /// <summary>
        /// Disposes the group's material clone and removes the group from the map.
        /// </summary>
        private void RemoveGroupDataFromDictionary(Tuple_ulong_GlitchVertexDescriptor_t key)
        {
            BatchGroupData bd = HashCodeMap[key];
            bd.BD.MATERIAL.Dispose();
            bd.BD.MATERIAL = null;
            HashCodeMap.Remove(key);
        }
        
        /// <summary>
        /// Splits each part's vertices and indices into blocks and stores their maps. Parts whose
        /// partition returns null get no hash key and no blocks. Parts with the same material hash
        /// and vertex descriptor share one BatchGroupData.
        /// </summary>
        private void AnalyzeDynamicBatchingComponent(DynamicBatchingComponent dbc)
        {
            if (dbc.RegistrationId == -1)
            {
            }
            else
            {
                if(dbc.PartDataArray == null)
                {
                    return;
                }


                OriginalData original_data = OriginalDataList[dbc.RegistrationId];
                original_data.PartDataArray = new OriginalData.PartData[dbc.PartDataArray.Length];

                for (int iter = 0, len = dbc.PartDataArray.Length; iter < len; ++iter)
                {
                    DynamicBatchingComponent.PartData dbc_part_data = dbc.PartDataArray[iter];

                    int vertexCount = dbc_part_data.VertexCount;
                    int indexCount = dbc_part_data.IndexCount;
                    ushort[] indices = dbc_part_data.INDICES;

                    Int32 numBlocks = 0;
                    var p = BatchingUtils.PartititionVertexIndexData(vertexCount, indexCount, indices, NUM_VERTEX_PER_BLOCK, NUM_INDEX_PER_BLOCK, MAX_BATCH_PER_PART, START_VERTEX_OFFSET, out numBlocks);

                    original_data.PartDataArray[iter] = new OriginalData.PartData();
                    var temp = original_data.PartDataArray[iter];

                    if (p != null)
                    {
                        // Components whose materials give the same hash end up with the same key
                        // and so share a group.
                        ulong partMatHashCode = Material.GetMaterialHashCode(dbc_part_data.MATERIAL.Handle);
                        temp.BatchingHashKey = new Tuple<ulong, GlitchVertexDescriptor>(partMatHashCode, dbc_part_data.GVD);

                        // The first part with this key creates the group.
                        if (!HashCodeMap.ContainsKey(temp.BatchingHashKey))
                        {
                            AddGroupDataToDictionary(temp.BatchingHashKey, DynamicBatchingGameObject, dbc_part_data.MATERIAL, dbc_part_data.GVD);
                        }

                        BatchGroupData batchGroup = HashCodeMap[temp.BatchingHashKey];
                        for (int iter_p = 0, len_p = p.Count; iter_p < len_p; ++iter_p) //setup original data blocks
                        {
                            VertexIndexMap_cl map = p[iter_p];
                            OriginalData.PartData.BlockData block_data = new OriginalData.PartData.BlockData();
                            block_data.VertexMap = map.VertexMap;
                            block_data.IndexMap = map.IndexMap;
                            temp.BlockDataList.Add(block_data);
                        }

                        // NumBatch equals the number of blocks just added.
                        temp.NumBatch = temp.BlockDataList.Count;                    
                    }
                }
            }
        }

        /// <summary>
        /// Writes the blocks when the component is active and invalidates them otherwise; an
        /// unregistered component (id -1) is ignored.
        /// </summary>
        public void TransferData(DynamicBatchingComponent dbc)
        {
            if (dbc.RegistrationId == -1)
            {

            }
            else if (dbc.Active)
            {
                TransferValidData(dbc);
            }
            else
            {
                TransferInvalidData(dbc);
            }
        }

        /// <summary>
        /// Calls the per-block overload for every block of every part.
        /// </summary>
        public void TransferValidData(DynamicBatchingComponent dbc)
        {
            if (dbc.RegistrationId == -1)
            {

            }
            else
            {
                OriginalData original_data = OriginalDataList[dbc.RegistrationId];

                if(original_data.PartDataArray == null)
                {
                    return;
                }

                for (int iter = 0; iter < original_data.PartDataArray.Length; ++iter)
                {
                    var value = original_data.PartDataArray[iter];
                    for (int iter_j = 0; iter_j < value.BlockDataList.Count; ++iter_j)
                    {
                        TransferValidData(dbc, iter, iter_j);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of TransferValidData over every block. It reads OriginalDataList directly,
        /// so the component must still be registered when it is called.
        /// </summary>
        private void TransferInvalidData(DynamicBatchingComponent dbc)
        {
            OriginalData original_data = OriginalDataList[dbc.RegistrationId];

            if (original_data.PartDataArray == null)
            {
                return;
            }

            for (int iter = 0; iter < original_data.PartDataArray.Length; ++iter)
            {
                var value = original_data.PartDataArray[iter];
                for (int iter_j = 0; iter_j < value.BlockDataList.Count; ++iter_j)
                {
                    TransferInvalidData(dbc, iter, iter_j);
                }
            }
        }

        /// <summary>
        /// Reserves a slot for every block that has none. A block held in any unit other than unit
        /// 0 is moved when a lower unit has a free id. Register and the per-frame step both call
        /// this, so repeated calls slowly pack blocks into the front units.
        /// </summary>
        private void AcquireBatchingKeyId(DynamicBatchingComponent dbc)
        {
            OriginalData original_data = OriginalDataList[dbc.RegistrationId];
            if(dbc.PartDataArray == null)
            {
                return;
            }

            for (int iter_j = 0, len_j = dbc.PartDataArray.Length; iter_j < len_j; ++iter_j)
            {
                OriginalData.PartData original_part = original_data.PartDataArray[iter_j];
                if (original_part == null)
                {
                    continue;
                }

                if (original_part.BatchingHashKey == null)
                {
                    continue;
                }

                BatchGroupData batch_group_data = HashCodeMap[original_part.BatchingHashKey];
                for (int iter_k = 0, len_k = original_part.BlockDataList.Count; iter_k < len_k; ++iter_k)
                {
                    OriginalData.PartData.BlockData block_data = original_part.BlockDataList[iter_k];

                    if (block_data.BatchingKeyId == null)
                    {
                        // First visit for this block, so it takes a real slot.
                        block_data.BatchingKeyId = batch_group_data.AcquireBatchingKeyID(false);
                    }
                    else if (block_data.BatchingKeyId.Item1 == -1 || block_data.BatchingKeyId.Item2 == -1)
                    {
                    }
                    else
                    {
                        // Blocks in unit 0 are already in the best place.
                        if (block_data.BatchingKeyId.Item1 > 0) //if it's "not the best"/if you're not the first 
                        {
                            Tuple_int_int_t current_best = block_data.BatchingKeyId;
                            // Only peeks, so no id is consumed unless the block actually moves.
                            Tuple_int_int_t bestest_possible = batch_group_data.AcquireBatchingKeyID(true);
                            // Example: a block in unit 2 with a free id in unit 0 gives 2 > 0, so
                            // the block moves.
                            if (current_best.Item1 > bestest_possible.Item1)
                            {
                                // The old location is invalidated first. The new slot is taken
                                // before the old one is released, and collection runs last so that
                                // a last unit emptied by this move can be removed.
                                TransferInvalidData(dbc, iter_j, iter_k);

                                block_data.BatchingKeyId = batch_group_data.AcquireBatchingKeyID(false);

                                batch_group_data.RelinquishBatchingKeyID(current_best);

                                TransferValidData(dbc, iter_j, iter_k);

                                batch_group_data.GarbageCollectBatchUnitData(true);
                            }
                        }
                    }
                }
            }
        }

        // inherited member overrides
        public override void OnEditorUpdate()
        {
            // In editor play mode, refreshes the position of every registered component before the
            // defragment step.
            if (World.PlayMode == PlayMode.EditorPlayMode)
            {
                for (int iter_i = 0; iter_i < OriginalDataList.Count; ++iter_i)
                {
                    OriginalData original_data = OriginalDataList[iter_i];

                    if (original_data != null)
                    {
                        DynamicBatchingComponent dbc = original_data.DBC;
                        dbc.OnUpdatePositionInternal();
                    }
                }

                OnUpdateOnUpdateInternal();
            }
        }

        public override void OnUpdate()
        {
            OnUpdateOnUpdateInternal();
        }

        /// <summary>
        /// Visits one registered record per call. With 3 entries the cursor goes 0, 1, 2, 0, and a
        /// null slot simply skips that call.
        /// </summary>
        public void OnUpdateOnUpdateInternal()
        {
            // only defragment 1 dbc per frame
            if (OriginalDataList.Count > 0)
            {
                CurrentDefragmentItemId++;
                // OriginalDataList never shrinks, so the modulo keeps the cursor inside the list.
                CurrentDefragmentItemId %= OriginalDataList.Count;

                OriginalData original_data = OriginalDataList[CurrentDefragmentItemId];
                if(original_data != null)
                {
                    AcquireBatchingKeyId(original_data.DBC);
                }
            }
        }

        // | ---------------------------------------------------------------------------------------------------------------|
        // | Bdae Registration/Deregistration                                                                               |
        // | ---------------------------------------------------------------------------------------------------------------|

        public static  bool IsRegisterBdaeSuccess(RegisterBdaeStatus_e e)
        {
            // Any status above SUCESS (6) counts as success, so only the values 7 to 10 qualify;
            // SUCESS itself gives false.
            return e > RegisterBdaeStatus_e.SUCESS;
        }

        /// <summary>
        /// Reads a bdae file once per path and keeps the data of its first mesh; later calls only
        /// raise the reference count. Once the temporary object exists, every exit path destroys
        /// it.
        /// </summary>
        public RegisterBdaeStatus_e RegisterBdae(String path)
        {
            if(!BdaeFileDataMap.ContainsKey(path))
            {
                if(!TalrolinStream.Exists(path))
                {
                    return RegisterBdaeStatus_e.FAILED_MISSING_FILE;
                }

                GameObject k_go = this.GameObject.AddGameObjectFromFile(path); //create bdae from file
                k_go.CanSave = false;

                // Only the first leaf MeshComponent is used.
                MeshComponent k_mc = k_go.FindComponents<MeshComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();
                if (k_mc == null)
                {
                    k_go.Destroy();
                    k_go = null;
                    return RegisterBdaeStatus_e.FAILED_MISSING_MESH;
                }

                int k_num_part = k_mc.PartCount;
                // Only part 0 is read, and its primitive type decides whether the file is
                // accepted.
                MeshComponent.MeshPartInternal k_mp = (MeshComponent.MeshPartInternal)k_mc.GetPart(0);

                if (k_mp.PrimitiveType != PrimitiveType.PRIMITIVE_TRIANGLE_STRIP && k_mp.PrimitiveType != PrimitiveType.PRIMITIVE_TRIANGLE_LIST)
                {
                    k_go.Destroy();
                    k_go = null;
                    return RegisterBdaeStatus_e.FAILED_MESH_PRIMITIVE_TYPE_UNSUPPORTED;
                }

                BdaeFileData bdaeFileData = new BdaeFileData();
                // The count starts at 1 for this first registration.
                bdaeFileData.ReferenceCount = 1;
                bdaeFileData.VertexCount = k_mp.VertexCount;
                // A list uses three indices per primitive (12 triangles give 36); a strip uses
                // the primitive count plus two.
                bdaeFileData.IndexCount = k_mp.PrimitiveType == PrimitiveType.PRIMITIVE_TRIANGLE_STRIP ? k_mp.PrimitiveCount + 2 : k_mp.PrimitiveCount * 3;

                var materials = k_go.FindComponents<MaterialComponent>(GameExt.FindDirection.Leaf);
                
                // The texture path comes from the first leaf material's DiffuseSampler when that
                // value is a string; otherwise it stays null.
                if (materials != null && materials.Count() > 0) //has textures
                {
                    var mc = k_go.FindComponents<MaterialComponent>(GameExt.FindDirection.Leaf).First();
                    bdaeFileData.TEXTURE_PATH = mc.GetPropertyValue("DiffuseSampler") as String;
                }
                
                GlitchVertexDescriptor k_gvd = k_mp.GlitchVertexDescriptor;
                BatchingUtils.SafeGlitchVertexDescriptor k_sgvd = new BatchingUtils.SafeGlitchVertexDescriptor(k_gvd);
                bdaeFileData.SGVD = k_sgvd;
                bdaeFileData.PT = k_mp.PrimitiveType;
                bdaeFileData.PrimitiveCount = k_mp.PrimitiveCount;


                // Copies each descriptor field's vertex stream into its own array.
                bdaeFileData.VERTICES = new byte[k_sgvd.FieldCount][]; //get vertex data
                for (Int32 iter = 0; iter < k_gvd.FieldCount; iter++)
                {
                    Int32 fc = 0;
                    Int32 bs = 0;
                    VertexAttributes va = (VertexAttributes)k_sgvd.FieldAttributes[iter];
                    VertexAttributeTypes vat = (VertexAttributeTypes)k_sgvd.FieldTypes[iter];
                    Int32 ts = (Int32)k_sgvd.FieldTypesSizes[iter];
                    Int32 sz = (Int32)k_sgvd.FieldArraySizes[iter];
                    k_mp.GetVertices(va, ref bdaeFileData.VERTICES[iter], ref fc, ref bs);
                }

                // Indices are read as 16-bit values.
                bdaeFileData.INDICES =  k_mp.GetIndices<UInt16>(); //get indices

                k_go.Destroy();
                k_go = null;

                BdaeFileDataMap[path] = bdaeFileData;
                return RegisterBdaeStatus_e.SUCCESS_ENTRY_CREATED;
            }
            else
            {
                // A path that is already cached is not read again.
                BdaeFileDataMap[path].ReferenceCount++;
                return RegisterBdaeStatus_e.SUCCESS_ENTRY_REFCOUNT_PLUS_ONE;
            }
        }
        /// <summary>
        /// Only lowers the count; the entry stays in the map at zero and below until OnDestroy
        /// clears the map.
        /// </summary>
        public RegisterBdaeStatus_e UnregisterBdae(String path)
        {
            if(BdaeFileDataMap.ContainsKey(path))
            {
                BdaeFileDataMap[path].ReferenceCount--;
                return RegisterBdaeStatus_e.SUCCESS_ENTRY_REFCOUNT_MINUS_ONE;
            }
            else
            {
                return RegisterBdaeStatus_e.FAILED_BDAE_WAS_NOT_REGISTERED;
            }
        }

        /// <summary>
        /// Cached copy of a bdae mesh. ReferenceCount is RegisterBdae calls minus UnregisterBdae
        /// calls for the path.
        /// </summary>
        public class BdaeFileData
        {
            public BatchingUtils.SafeGlitchVertexDescriptor SGVD;
            public byte[][] VERTICES;
            public UInt16[] INDICES;
            public Int32 VertexCount;
            public Int32 IndexCount;
            public PrimitiveType PT;
            public Int32 PrimitiveCount;

            public String TEXTURE_PATH = null;
            public Int32 ReferenceCount = 0;
        }

        private Dictionary<String,BdaeFileData> BdaeFileDataMap = new Dictionary<String, BdaeFileData>();

        /// <summary>
        /// IsRegisterBdaeSuccess depends on successes being numbered above SUCESS, so this order
        /// must be kept.
        /// </summary>
        public enum RegisterBdaeStatus_e
        {
            NOT_REGISTERED=0,
            FAILED=1,
            FAILED_MISSING_FILE=2,
            FAILED_MISSING_MESH= 3,
            FAILED_MESH_PRIMITIVE_TYPE_UNSUPPORTED = 4,
            FAILED_BDAE_WAS_NOT_REGISTERED=5,
            SUCESS =6,
            SUCCESS_ENTRY_CREATED=7,
            SUCCESS_ENTRY_DESTROYED=8,
            SUCCESS_ENTRY_REFCOUNT_PLUS_ONE =9,
            SUCCESS_ENTRY_REFCOUNT_MINUS_ONE =10,
        }

        /// <summary>
        /// Returns null for a path that was never registered.
        /// </summary>
        public BdaeFileData GetBdaeFileData(String path)
        {
            if (BdaeFileDataMap.ContainsKey(path))
            {
                return BdaeFileDataMap[path];
            }
            return null;
        }
    }
}
