/*
 * Replaces the separate meshes under each registered collector with a few merged meshes, one per
 * group of materials that match once their batchable parameters are reset to defaults.
 * Registration stores a collector's meshes, then either reuses a cached batch for the collector's
 * Path or runs local batching. Local batching groups mesh parts by material in a source map, then
 * sizes vertex and index buckets per group in a target map. It then builds a "[Online Static
 * Batching]" object tree from an assembly map and caches it by path. The registration map and the
 * path cache are shared by all collectors, and each batch's materials, meshes and objects are
 * freed when it is cleared.
 */
using Game.Utils.Extensions;
using System.Collections.Generic;
using System;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;
using System.Linq;
using Game.Utils.FileData;

namespace Game.Components.Graphics._3D
{
    [KeepInHeadlessMode(false)] 
    [Component("Graphics/Online Static Batching Manager", false)]
    public partial class OnlineStaticBatchingManager : Component
    {
        //------------------------------------------------------------------------------------------------------
        public static OnlineStaticBatchingManager GetInstance()
        {
            // The manager is a global component of the current world, so every collector reaches
            // the same registration map and batch cache through this call.
            return GameApplication.Instance.World.GetGlobalComponent<OnlineStaticBatchingManager>();
        }
        
        //------------------------------------------------------------------------------------------------------
        protected override void OnCreate()
        {
            
        }
        
        public override void OnStart()
        {
            base.OnStart();
        }
        
        public override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // Frees every cached batch when the component goes away. Detached batches kept for
            // collectors with KeepInMemory set are freed here too.
            ClearBatchDataCache();
        }

        //-------------------------------------------------------------
        public void RegisterForBatching(OnlineStaticBatchingCollector osbc)
        {
            // Collects every MeshComponent below the collector's object. This list is what gets
            // batched and what gets re-enabled later, so meshes added afterwards are not tracked.
            List<MeshComponent> MC = osbc.GameObject.FindAllDecendantsComponents<MeshComponent>().ToList();

            // Disable original meshes
            if (!MainLoop.IsEditor)
            {
                foreach (MeshComponent mc in MC)
                {
                    // Outside the editor the originals follow RenderOriginalMeshes. In the editor
                    // they are left as they are here, although local batching disables them
                    // further on.
                    mc.Enabled = RenderOriginalMeshes;
                }
            }
            
            // Overwrites any earlier entry for the same collector, so registering twice replaces
            // the tracked mesh list instead of adding to it.
            CollectorRegistrationMap.MAP[osbc] = MC;
            
            // Check if cache exists
            string path = osbc.Path;
            // The cache is keyed by Path, not by collector. A second collector with the same Path
            // reuses the first batch, and that batch is moved under the new collector's object.
            if (BatchedDataCache.MAP.ContainsKey(path)) // Already IN Memory
            {
                BatchedDataCache.MAP[path].GameObjectRoot.Enabled = true;
                foreach (MeshComponent mc in MC)
                {
                    mc.Enabled = RenderOriginalMeshes;
                }
                // Moves the cached root under this collector, which undoes the detach done when it
                // was unregistered with KeepInMemory.
                BatchedDataCache.MAP[path].GameObjectRoot.Parent = osbc.GameObject;
            }
            else // Local
            {
                // With no cached batch for this path, batching runs now and leaves the new result
                // in the cache under osbc.Path.
                ExecuteLocalBatching(osbc);
            }
            
            // A RegistrationId of 0 marks the collector as registered, and UnregisterForBatching
            // checks for -1 to skip collectors that are already unregistered.
            osbc.RegistrationId = 0;
        }

        public void UnregisterForBatching(OnlineStaticBatchingCollector osbc)
        {
            // Makes a repeated unregister a no-op, because the call below sets the id back to -1.
            if (osbc.RegistrationId == -1)
            {
                return;
            }
            
            // The collector must still be in the registration map here, since the dictionary
            // indexer throws KeyNotFoundException for a missing key.
            List<MeshComponent> MC = CollectorRegistrationMap.MAP[osbc];

            foreach (MeshComponent mc in MC) 
            {
                mc.Enabled = true; // Revert Original mesh enabled.
            }

            string path = osbc.Path;
            
            // The entry is removed before ClearBatchedData runs, so that method finds no
            // registration and does not touch the meshes that were just re-enabled.
            CollectorRegistrationMap.MAP.Remove(osbc); // Remove from registration map.

            if (BatchedDataCache.MAP.ContainsKey(path))
            {
                // Save on game memory if option is KeepInMemory is set.
                if (osbc.KeepInMemory)
                {
                    // Detaching and disabling the root keeps the batch in the path cache. A later
                    // RegisterForBatching with the same Path re-enables it instead of batching
                    // again.
                    BatchedDataCache.MAP[path].GameObjectRoot.Parent = null;
                    BatchedDataCache.MAP[path].GameObjectRoot.Enabled = false;
                }
                else // Clear from memory
                {
                    // Destroys the batch's objects, meshes and materials and removes the path from
                    // the cache.
                    ClearBatchedData(osbc);
                }
            }
            
            osbc.RegistrationId = -1;
        }
        
        //-------------------------------------------------------------
        public void ExecuteLocalBatching(OnlineStaticBatchingCollector osbc)
        {
            // Remove previous batch data if any.
            ClearLocalBatching(osbc);
            
            // Create input map
            CollectorDataMap CDM = new CollectorDataMap();
            // Only this collector's meshes go into the input map. If it is not registered the map
            // stays empty, and the cached batch gets a root with no render entries.
            if (CollectorRegistrationMap.MAP.ContainsKey(osbc))
            {
                CDM.MAP[osbc] = CollectorRegistrationMap.MAP[osbc];
            }
            
            // Create data map
            SourceDataMap SDM = CreateSourceDataMap(CDM);
            // Each material group in the source map becomes one target entry, whose vertex and
            // index buckets are capped at 65536 vertices and indices.
            TargetDataMap TDM = CreateTargetDataList(SDM);
            AssemblyDataMap ADM = CreateRenderAssemblyDataMap(TDM);
            
            // Register Batch To cache
            string path = osbc.Path;
            // Any earlier batch for this path was freed by ClearLocalBatching above, so replacing
            // the entry here leaves no orphaned objects behind.
            BatchedDataCache.MAP[path] = CreateBatchedData(ADM, osbc.GameObject);
            
            // Stats
            osbc.BeforeBatchingDataInfoInternal = "NumDrawCalls: " + SDM.STATS_BeforeBatchingNumDrawCalls + " | NumMaterials: " + SDM.STATS_BeforeBatchingNumMaterials;
            // The before figures count one draw call per mesh part and one material per distinct
            // clone hash. The after figures count the material groups and their buckets.
            osbc.AfterBatchingDataInfoInternal = "NumDrawCalls: " + TDM.STATS_AfterBatchingNumDrawCalls + " | NumMaterials: " + TDM.STATS_AfterBatchingNumMaterials;
            
            // Cleanup
            SDM.Dispose();
            // Materials handed to the batched render data are owned by it and released on clear.
            TDM.MAP.RemoveAll(td => ADM.MAP.Any(ad => object.ReferenceEquals(ad.MAT, td.MAT)));
            // Only the target materials that no assembly entry uses are disposed here, because the
            // RemoveAll above took out the shared ones.
            TDM.Dispose();
            // Emptying the list first keeps ADM.Dispose from disposing materials that the cached
            // RenderData now owns.
            ADM.MAP.Clear();
            ADM.Dispose();
        }

        public void ClearLocalBatching(OnlineStaticBatchingCollector osbc)
        {
            // Frees whatever batch is cached under the collector's Path and re-enables its
            // registered meshes. Nothing happens when no batch is cached.
            ClearBatchedData(osbc);
        }

        [Verb(ShowInContext = true), System.ComponentModel.Browsable(true)]
        public void ExecuteLocalBatchingAll()
        {
            // Rebuilds only the registered collectors whose Local flag is set, each through the
            // same path as a single ExecuteLocalBatching call.
            CollectorRegistrationMap.MAP.Keys.Where(x => x.Local).ForEach(x => ExecuteLocalBatching(x));
        }
        
        //------------------------------------------------------------------------------------------------------
        private OnlineStaticBatchingManager.SourceDataMap CreateSourceDataMap(OnlineStaticBatchingManager.CollectorDataMap CDM)
        {
            OnlineStaticBatchingManager.SourceDataMap SDM = new OnlineStaticBatchingManager.SourceDataMap();
            // Collects the hashes of the material clones before their batchable parameters are
            // reset. Its size becomes the before-batching material count.
            HashSet<ulong> materialHashList = new HashSet<ulong>();

            //------------------------------------
            foreach (KeyValuePair<OnlineStaticBatchingCollector, List<MeshComponent>> kvp in CDM.MAP)
            {
                List<MeshComponent> MC = kvp.Value;

                foreach (MeshComponent mesh in MC)
                {
                    // Source meshes are disabled while their data is gathered, whatever
                    // RenderOriginalMeshes says, so after local batching only the merged meshes
                    // draw.
                    mesh.Enabled = false;
                    
                    SDM.STATS_BeforeBatchingNumDrawCalls += mesh.GetPartCount();

                    int numParts = mesh.GetPartCount();
                    for(int i=0; i<numParts; i++)
                    {
                        MeshPart part = mesh.GetPart(i);
                        // Each part works on its own clone, so resetting parameters below never
                        // changes the material the original part renders with.
                        Material material = part.Material.Clone(true);
                        string materialNameKey = "[" + material.Name + "]";

                        ulong materialHashCode = Material.GetMaterialHashCode(material.Handle);
                        
                        if (!materialHashList.Contains(materialHashCode))
                        {
                            materialHashList.Add(materialHashCode);
                        }
                        
                        var parameters = material.GetCurrentTechniqueParameters();
                        
                        foreach (var parameter in parameters)
                        {
                            string parameterBatchableMetaData = material.GetParameterMetadata(parameter, "batcheable");
                            // Only parameters whose "batcheable" metadata is exactly "true" are
                            // reset. Each gets a default instance of its value type, so a float
                            // parameter set to 0.7 becomes 0.
                            if (parameterBatchableMetaData == "true") // Disable parameters for batched material
                            {
                                IMaterialParameter materialParameter = material.GetParameter(parameter);
                            
                                // Create a default instance of parameter type.
                                object value = Activator.CreateInstance(materialParameter.GetValueType());
                                materialParameter.SetValueObject(value);
                            }
                        }


                        // The hash is taken again after the reset. Two materials that differ only
                        // in batchable parameters now hash alike and fall into the same group.
                        ulong layerMaterialHashCode = Material.GetMaterialHashCode(material.Handle);
                        HashKey layerId = new HashKey()
                        {
                            LayerId = 0,
                            MaterialHashCode = layerMaterialHashCode,
                        };
                        
                        // HashKey uses default struct equality on LayerId and MaterialHashCode.
                        // Because LayerId is always 0 here, grouping depends only on the hash
                        // taken after the reset.
                        if (!SDM.MAP.ContainsKey(layerId)) 
                        {
                            int order = ParseMaterialOrder(material);
                            
                            // The first clone seen for a hash becomes the group's material, and
                            // SourceDataMap.Clear disposes it later.
                            SDM.MAP[layerId] = new OnlineStaticBatchingManager.SourceData()
                            {
                                MATERIAL = material,
                                MeshPartOrderList = new List<OnlineStaticBatchingManager.MeshPartOrder>(),
                            };
                        }
                        else
                        {
                            // Later clones with the same hash are disposed at once, since the
                            // group already holds an equal material.
                            material.Dispose(); // Not a new material.
                            material = null;
                        }

                        var vertextype = part.VertexType;
                        int vertexCount = part.VertexCount;
                        int indexCount = part.IndexCount;

                        if (!SDM.MAP[layerId].MaterialNameSet.Contains(materialNameKey))
                        {
                            SDM.MAP[layerId].MaterialNameSet.Add(materialNameKey);
                        }
                        
                        // Records which part of which mesh belongs to this group, so the later
                        // steps can read its geometry again through GetPart.
                        SDM.MAP[layerId].MeshPartOrderList.Add(new OnlineStaticBatchingManager.MeshPartOrder
                        {
                            MC = mesh,
                            PartId = i,
                            OrderId = 0,
                        });
                    }
                }
            }

            // For example, three parts whose clones hash to A, A and B before the reset give 2
            // here, even if A and B merge into one group.
            SDM.STATS_BeforeBatchingNumMaterials = materialHashList.Count;
            
            return SDM;
        }

        private OnlineStaticBatchingManager.TargetDataMap CreateTargetDataList(OnlineStaticBatchingManager.SourceDataMap SDM)
        {
            OnlineStaticBatchingManager.TargetDataMap TDM = new OnlineStaticBatchingManager.TargetDataMap();

            // One batched material is made per source group, so the after-batching material count
            // is simply the group count.
            TDM.STATS_AfterBatchingNumMaterials = SDM.MAP.Count;
            
            foreach (var SM in SDM.MAP)
            {
                var smk = SM.Key;
                var smv = SM.Value;

                // Puts the parts of the group in OrderId order before they are split into buckets.
                smv.MeshPartOrderList.Sort((x,y)=> { return x.OrderId.CompareTo(y.OrderId);});

                // Reusable material name
                string originalTechniqueName = smv.MATERIAL.CurrentTechnique;
                string batchedTechniqueName = originalTechniqueName + "_batched";
                // If the group's technique is "Default" and the material has a technique named
                // "Default_batched" with an id above 0, the clone is switched to that technique.
                int batchedTechniqueId = smv.MATERIAL.GetTechniqueId(batchedTechniqueName);
                // This clone belongs to the TargetData. TargetDataMap.Clear disposes it unless
                // ExecuteLocalBatching first hands it to the render data.
                Material material = smv.MATERIAL.Clone(true);
                
                if (batchedTechniqueId > 0) // Has batched technique, use it.  
                {
                    originalTechniqueName = batchedTechniqueName;
                }
                
                material.CurrentTechnique = originalTechniqueName; // Assing original tech or batched version.

                string materialName = "";
                // Joins the bracketed source material names in set order, so names "a" and "b"
                // give "[a][b]". CreateBatchedData uses this as the child object name.
                smv.MaterialNameSet.ForEach(x => materialName += x);
                material.Name = materialName;
                
                TechniqueAttributeDescriptor materialVertextAttribDesc = material.GetCurrentTechniqueAttributeDescriptor();
                GlitchVertexDescriptor descriptor = BatchingUtils.CreateVertexDescriptorFromTechniqueAttributeDescriptor(materialVertextAttribDesc);

                //---------------------------
                // VI Count
                int totalVertexCount = 0;
                int totalIndexCount = 0;
                int totalPrimitiveCount = 0;
                List<OnlineStaticBatchingManager.VertexIndexPart> VIPList = new List<OnlineStaticBatchingManager.VertexIndexPart>();
                OnlineStaticBatchingManager.VertexIndexPart VIP = new OnlineStaticBatchingManager.VertexIndexPart();
                for(int i=0; i< smv.MeshPartOrderList.Count; i++)
                {
                    var currMC = smv.MeshPartOrderList[i].MC;
                    var currPI = smv.MeshPartOrderList[i].PartId;
                    MeshPart currMP = currMC.GetPart(currPI);
                    
                    totalVertexCount += currMP.VertexCount;
                    totalIndexCount += currMP.IndexCount;
                    totalPrimitiveCount += currMP.PrimitiveCount;

                    // Group by
                    if (currMP.PrimitiveType != PrimitiveType.TriangleList && currMP.PrimitiveType != PrimitiveType.TriangleStrip)
                        continue;
                    
                    // Indices are counted as three per primitive for both triangle lists and
                    // strips, so a part with 1000 primitives adds 3000 indices.
                    int currIndexCount = currMP.PrimitiveCount * 3;
                    
                    // Opens a new bucket when adding this part would pass 65536 vertices or
                    // indices. For example, a bucket holding 60000 vertices plus a part with 8000
                    // gives 68000, so the bucket is closed and the part starts the next one.
                    if (VIP.VertexCount + currMP.VertexCount > 65536 || VIP.IndexCount + currIndexCount > 65536)
                    {
                        VIPList.Add(VIP);
                        
                        VIP = new OnlineStaticBatchingManager.VertexIndexPart(); // Reset
                    }
                    
                    VIP = new OnlineStaticBatchingManager.VertexIndexPart()
                    {
                        VertexCount = VIP.VertexCount + currMP.VertexCount,
                        IndexCount = VIP.IndexCount + currIndexCount,
                        PartCount = VIP.PartCount + 1,
                    };
                }
                // The open bucket is always appended after the loop, so every group yields at
                // least one bucket, even one with zero counts.
                VIPList.Add(VIP); // Add last part.
                
                // Each bucket is counted as one draw call after batching.
                TDM.STATS_AfterBatchingNumDrawCalls += VIPList.Count;
                
                //---------------------------
                OnlineStaticBatchingManager.TargetData TD = new OnlineStaticBatchingManager.TargetData();
                TD.MAT = material;
                // The target shares the group's sorted part list rather than copying it.
                TD.MPO = smv.MeshPartOrderList;
                TD.VIP = VIPList;
                
                TDM.MAP.Add(TD);
            }

            return TDM;
        }

        private void ClearBatchedData(OnlineStaticBatchingManager.BatchedData bd)
        {
            // When RD is null the count becomes -1, so the loop is skipped and only the root is
            // destroyed.
            for (int i = 0, icnt = bd.RD?.Length ?? -1; i < icnt; i++)
            {
                if (bd.RD[i].MESH != null)
                {
                    // Parts are cleared and the component is removed from its object before it is
                    // disposed, and only then is its GameObject destroyed.
                    bd.RD[i].MESH.ClearParts();
                    bd.RD[i].MESH.GameObject.RemoveComponent(bd.RD[i].MESH);
                    bd.RD[i].MESH.Dispose(); 
                    bd.RD[i].MESH = null;
                }

                if (bd.RD[i].MATERIAL != null)
                {
                    bd.RD[i].MATERIAL.Dispose();
                    bd.RD[i].MATERIAL = null;
                }

                if (bd.RD[i].GO != null)
                {
                    bd.RD[i].GO.Destroy();
                    bd.RD[i].GO = null;
                }
            }

            // Destroying the root last removes the container that CreateBatchedData made under the
            // collector.
            if (bd.GameObjectRoot != null)
            {
                bd.GameObjectRoot.Destroy();
                bd.GameObjectRoot = null;
            }
        }
        
        private void ClearBatchedData(OnlineStaticBatchingCollector osbc)
        {
            string path = osbc.Path;
            // When nothing is cached for this path the original meshes keep their current Enabled
            // state.
            if (BatchedDataCache.MAP.ContainsKey(path))
            {
                OnlineStaticBatchingManager.BatchedData BD = BatchedDataCache.MAP[path];
                
                ClearBatchedData(BD);

                // Remove from Path map.
                BatchedDataCache.MAP.Remove(path);
                
                // Revert enable value of original meshes.
                if (CollectorRegistrationMap.MAP.ContainsKey(osbc))
                {
                    List<MeshComponent> MC = CollectorRegistrationMap.MAP[osbc];
                    foreach (MeshComponent mc in MC)
                    {
                        mc.Enabled = true;
                    }
                }
            }
        }

        private void ClearBatchDataCache()
        {
            // Takes a snapshot of the cached batches before freeing them, and the map is emptied
            // only afterwards. The registered meshes are not re-enabled here.
            List<OnlineStaticBatchingManager.BatchedData> clearList = BatchedDataCache.MAP.Values.ToList();

            foreach (var BD in clearList)
            {
                ClearBatchedData(BD);
            }
            BatchedDataCache.MAP.Clear();
        }
        
        //------------------------------------------------------------------------------------------------------
        private OnlineStaticBatchingManager.BatchedData CreateBatchedData(OnlineStaticBatchingManager.AssemblyDataMap RADM, GameObject go) 
        {
            BatchedData BD = new BatchedData();
            // The root is created under the collector's object. KeepOnLoad is set and CanSave is
            // false on the root, its children and the mesh components, so the batch is never saved
            // with the scene.
            BD.GameObjectRoot = go.AddGameObject(null, "[Online Static Batching]");
            BD.GameObjectRoot.KeepOnLoad = true;
            BD.GameObjectRoot.CanSave = false;
            // One RenderData is made per assembly entry, and each one takes ownership of that
            // entry's material.
            BD.RD = new RenderData[RADM.MAP.Count];
            
            for(int i=0; i<RADM.MAP.Count; i++)
            {
                AssemblyData AD = RADM.MAP[i];

                BD.RD[i] = new RenderData();
                BD.RD[i].MATERIAL = AD.MAT;
                BD.RD[i].GO = BD.GameObjectRoot.AddGameObject(null, RADM.MAP[i].MAT.Name);
                BD.RD[i].GO.CanSave = false;

                // A missing geometry array is treated as zero parts, which gives an empty mesh
                // component with no culling settings applied.
                int partCount = RADM.MAP[i].GFD?.Length ?? 0;

                var meshComponent = BD.RD[i].GO.AddComponent<MeshComponent>();
                meshComponent.CanSave = false;
                meshComponent.Name = "Mesh[NumPart: " + partCount + "]";
                BD.RD[i].MESH = meshComponent;

                // Opaque batches get render layer string "750" and rendering layer -3600. Other
                // batches get 3300 if their object name contains "Shadow" and 3500 otherwise.
                if (BD.RD[i].MATERIAL.BlendMode.Equals(BlendMode.Opaque))
                {
                    BD.RD[i].GO.RenderLayers = "750";
                    BD.RD[i].MESH.RenderingLayer = -3600;
                }
                else
                {
                    if (BD.RD[i].GO.Name.Contains("Shadow"))
                    {
                        BD.RD[i].MESH.RenderingLayer = 825 * 4;
                    }
                    else
                    {
                        BD.RD[i].MESH.RenderingLayer = 875 * 4;
                    }
                }
                
                TechniqueAttributeDescriptor materialVertexDesc = BD.RD[i].MATERIAL.GetCurrentTechniqueAttributeDescriptor();
                GlitchVertexDescriptor descriptor = BatchingUtils.CreateVertexDescriptorFromTechniqueAttributeDescriptor(materialVertexDesc);
                BatchingUtils.BatchedVertexDescriptor batchedVertexDesc = BatchingUtils.CreateBatchedVertexDescriptorFromTechniqueAttributeDescriptor(materialVertexDesc);
                
                for (int j = 0; j < partCount; j++)
                {
                    // Each geometry entry becomes one TriangleList part sized from its own vertex
                    // and index counts and drawn with the shared batched material.
                    MeshPart meshPart = meshComponent.AddPart(PrimitiveType.TriangleList, descriptor, RADM.MAP[i].GFD[j].VertexCount, RADM.MAP[i].GFD[j].IndexCount, BD.RD[i].MATERIAL);
                    
                    for (int a = 0; a < materialVertexDesc.Count; a++)
                    {
                        VertexAttributes currVertexAttribute = (VertexAttributes)materialVertexDesc.Type[a];

                        // Every attribute of the technique is uploaded from its own array. The
                        // last argument is the attribute's array size times its field type size,
                        // so 3 floats of 4 bytes give 12.
                        meshPart.SetVertices(currVertexAttribute, RADM.MAP[i].GFD[j].Vertices[a], RADM.MAP[i].GFD[j].VertexCount, 
                            batchedVertexDesc.FieldArraySizes[a] * batchedVertexDesc.FieldTypesSizes[a]);
                    }
                    
                    // The primitive count comes from the index count, so 300 indices make 100
                    // triangles.
                    meshPart.PrimitiveCount = RADM.MAP[i].GFD[j].IndexCount / 3;
                    meshPart.SetIndices(RADM.MAP[i].GFD[j].Indices, MeshIndexOptions.Static);
                }
                
                if (partCount > 0)
                {
                    // Automatic culling is set to 0, and a fixed box at the origin from
                    // FromPointSize with size 1 replaces a computed bounding box.
                    meshComponent.SetAutomaticCulling(0);
                    AxisBox3 BoundingBox = AxisBox3.FromPointSize(Vector3.Zero, 1);
                    meshComponent.SetBoundingBox(BoundingBox);
                }
            }

            return BD;
        }
        
        //------------------------------------------------------------------------------------------------------
        private int ParseMaterialOrder(Material m)
        {
            // A name such as "alpha_12" splits into "alpha" and "12" and returns 12. "wall_3",
            // "alpha" or "alpha_x" all return -1.
            string[] split = m.Name.Split('_');

            if (split.Length > 1)
            {
                // The prefix is lowercased before the lookup, so "Decal_2" matches the "decal"
                // key.
                if (MaterialNameWithOrder.ContainsKey(split[0].ToLower()))
                {
                    string ximfile = split[1];
                    int order = 0;
                    var result = int.TryParse(ximfile, out order);
                    if (result)
                    {
                        return order;
                    }
                }
            }
            
            return -1;
        }
        
        private int ParseMaterialLayer(Material m)
        {
            // Returns the table value for a known lowercase prefix, so "Alpha_1" gives 5000 and
            // "decal" gives 4000. Any other name gives 0.
            string[] split = m.Name.Split('_');

            if (split.Length > 0)
            {
                string layerToken = split[0].ToLower();
                if (MaterialNameWithOrder.ContainsKey(layerToken))
                {
                    return MaterialNameWithOrder[layerToken];
                }
            }

            return 0;
        }
        
        //------------------------------------------------------------------------------------------------------
        private static Dictionary<string, int> MaterialNameWithOrder = new Dictionary<string, int>()
        {
            {"alpha", 5000},
            {"decal", 4000},
        };
        
        [Verb(ShowInContext = true), System.ComponentModel.Browsable(true)]
        public void ClearAllBatchingData()
        {
            // Unlike unregistering, this frees every cached batch without re-enabling the
            // registered original meshes.
            ClearBatchDataCache();
        }
                
        public bool KeepInMemory { get; set; } = true;
        
        /// <summary>
        /// Maps each registered collector to the meshes found when it registered.
        /// RegisterForBatching writes it, and UnregisterForBatching removes from it.
        /// </summary>
        private CollectorDataMap CollectorRegistrationMap = new CollectorDataMap();
        /// <summary>
        /// Maps a collector Path to its built batch. A batch stays here while detached and is
        /// removed only when it is cleared.
        /// </summary>
        private BatchedDataMap BatchedDataCache = new BatchedDataMap();
        
        private bool RenderOriginalMeshes_internal = false;
        public bool RenderOriginalMeshes
        {
            get { return RenderOriginalMeshes_internal; }
            set
            {
                RenderOriginalMeshes_internal = value;
                
                // The new value is pushed at once to every registered mesh, including meshes whose
                // batch is currently showing, so setting true draws both.
                foreach (KeyValuePair<OnlineStaticBatchingCollector, List<MeshComponent>> kvp in CollectorRegistrationMap.MAP)
                {
                    List<MeshComponent> MC = kvp.Value;

                    foreach (MeshComponent mc in MC)
                    {
                        mc.Enabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// These strings back the read-only info properties below. ExecuteLocalBatching fills the
        /// collector's own fields of the same names, not these.
        /// </summary>
        public string BeforeBatchingDataInfoInternal = "";
        public string AfterBatchingDataInfoInternal = "";

        [System.ComponentModel.Category("+INFO"), System.ComponentModel.Browsable(true), TemplateIgnoreAttribute(true)]
        public string BeforeBatchingDataInfo => BeforeBatchingDataInfoInternal;
        
        [System.ComponentModel.Category("+INFO"), System.ComponentModel.Browsable(true), TemplateIgnoreAttribute(true)]
        public string AfterBatchingDataInfo => AfterBatchingDataInfoInternal;

        //------------------------------------------------------------------------------------------------------
        private class CollectorDataMap
        {
            public Dictionary<OnlineStaticBatchingCollector, List<MeshComponent>> MAP = new Dictionary<OnlineStaticBatchingCollector, List<MeshComponent>>();
        }

        private class SourceData
        {
            public Material MATERIAL = null;
            public int LAYER = 0;
            public HashSet<string> MaterialNameSet = new HashSet<string>();
            public List<OnlineStaticBatchingManager.MeshPartOrder> MeshPartOrderList = new List<OnlineStaticBatchingManager.MeshPartOrder>();
        }

        private class SourceDataMap : IDisposable
        {
            /// <summary>
            /// Groups are keyed by layer and the material hash taken after the reset. Each group
            /// owns one material clone, which Clear disposes.
            /// </summary>
            public Dictionary<OnlineStaticBatchingManager.HashKey, OnlineStaticBatchingManager.SourceData> MAP = new Dictionary<OnlineStaticBatchingManager.HashKey, OnlineStaticBatchingManager.SourceData>();
            public int STATS_BeforeBatchingNumDrawCalls = 0;
            public int STATS_BeforeBatchingNumMaterials = 0;
            private bool disposed = false;

            public void Clear()
            {
                foreach (KeyValuePair<OnlineStaticBatchingManager.HashKey, OnlineStaticBatchingManager.SourceData> kvp in MAP)
                {
                    kvp.Value.MATERIAL.Dispose();
                }
                MAP.Clear();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // The flag makes a second Dispose a no-op, so materials are never disposed twice
                // through this map.
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    Clear();
                }
                disposed = true;
            }
        }

        private class TargetData
        {
            public Material MAT;
            public List<OnlineStaticBatchingManager.MeshPartOrder> MPO;
            public List<OnlineStaticBatchingManager.VertexIndexPart> VIP;
        }

        private class TargetDataMap : IDisposable
        {
            /// <summary>
            /// Each entry holds a batched material clone, the group's part list and its size-capped
            /// buckets. Clear disposes every material still listed.
            /// </summary>
            public List<OnlineStaticBatchingManager.TargetData> MAP = new List<OnlineStaticBatchingManager.TargetData>();
            private bool disposed = false;
            public int STATS_AfterBatchingNumDrawCalls = 0;
            public int STATS_AfterBatchingNumMaterials = 0;

            public void Clear()
            {
                foreach (OnlineStaticBatchingManager.TargetData TD in MAP)
                {
                    TD.MAT.Dispose();
                }
                MAP.Clear();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    Clear();
                }
                disposed = true;
            }
        }

        private class AssemblyData
        {
            public Material MAT;
            /// <summary>
            /// Each geometry entry becomes one mesh part in CreateBatchedData, with vertex arrays
            /// indexed by technique attribute.
            /// </summary>
            public GeometryFileData[] GFD;
        }

        private class AssemblyDataMap : IDisposable
        {
            /// <summary>
            /// Clear disposes every listed material, which is why ExecuteLocalBatching empties this
            /// list once the materials belong to render data.
            /// </summary>
            public List<OnlineStaticBatchingManager.AssemblyData> MAP = new List<OnlineStaticBatchingManager.AssemblyData>();
            private bool disposed = false;

            public void Clear()
            {
                foreach (OnlineStaticBatchingManager.AssemblyData AD in MAP)
                {
                    AD.MAT.Dispose();
                }
                MAP.Clear();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    Clear();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Holds one child object, its merged mesh component and the material that ClearBatchedData
        /// disposes with them.
        /// </summary>
        private class RenderData
        {
            public GameObject GO;
            public MeshComponent MESH;
            public Material MATERIAL;
        }

        private class BatchedData
        {
            public GameObject GameObjectRoot;
            public OnlineStaticBatchingManager.RenderData[] RD;
        }

        private class BatchedDataMap
        {
            public Dictionary<string, OnlineStaticBatchingManager.BatchedData> MAP = new Dictionary<string, OnlineStaticBatchingManager.BatchedData>();
        }

        /// <summary>
        /// Default struct equality compares both fields, so two keys match only when layer and hash
        /// are both equal.
        /// </summary>
        private struct HashKey
        {
            public int LayerId;
            public ulong MaterialHashCode;
        }

        private struct MeshPartOrder
        {
            public MeshComponent MC;
            public int PartId;
            public int OrderId;
        }

        /// <summary>
        /// Holds running totals for one bucket. Both counts stay at or below 65536 unless a single
        /// part is already bigger than that.
        /// </summary>
        private struct VertexIndexPart
        {
            public int VertexCount;
            public int IndexCount;
            public int PartCount;
        }
    }
}
