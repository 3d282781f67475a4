/*
 * Bakes the sprites found under registered collectors into a binary file of merged per-texture
 * meshes, and loads such files back into two render slots that are handed to
 * SpriteAdvancedManager. To bake, WriteToFile clears all state and then fills SourceDataMap
 * (sprites grouped by layer, texture and atlas flag), then TargetDataList (geometry for each
 * group), then FileDataList (flattened vertex and index arrays), in that order, before writing. To
 * load, a file is read into the same FileDataList, and each entry becomes a RenderData with
 * prefix-sum offsets, stored in the BatchedDataArray slot chosen by BatchedDataType. At start the
 * level's file loads on a worker task that OnPostStart waits for, and the slot is made visible on
 * the application's context afterward.
 */
using Game.Components.Graphics._2D;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Component = Ixtarex.Engine.Component;

namespace Game.Components.Graphics._2D
{
    [Component("Graphics/Sprite Static Batching Manager", false)]
    [KeepInHeadlessMode(false)]
    public class SpriteOfflineStaticBatchingManager : Component, IBakeable
    {
        /// <summary>
        /// Load task started by OnStart or LoadLevelSSMAtIndexInThread. WaitForLoading blocks on it
        /// and then sets it to null, so only the most recently started load is tracked.
        /// </summary>
        private Task LoadingThreadTask;
        /// <summary>
        /// Maps each registered collector to the SpriteGenericComponents gathered under its
        /// GameObject at registration time. The enable toggles and CreateSpriteMap walk these
        /// lists.
        /// </summary>
        private Dictionary<SpriteOfflineStaticBatchingCollector, List<SpriteGenericComponent>> CollectorMap = new Dictionary<SpriteOfflineStaticBatchingCollector, List<SpriteGenericComponent>>();
        //
        // Mapping [HashKey -> SourceData]
        //
        private Dictionary<HashKey, SourceData> SourceDataMap = new Dictionary<HashKey, SourceData>();
        //
        // List of [GeometryData]
        //
        private List<GeometryData> TargetDataList = new List<GeometryData>();
        /// <summary>
        /// Scratch list shared by baking and loading. CreateFileDataList fills it for WriteToFile,
        /// and ReadFromFile fills it for CreateRenderDataListFromFile, which empties it again once
        /// the render data is built.
        /// </summary>
        private List<FileData> FileDataList = new List<FileData>();

        /// <summary>
        /// Holds one slot per BatchedDataType value below Count, indexed by that value: slot 0 is
        /// Tycoon (also EditorSlot) and slot 1 is OtherMap.
        /// </summary>
        private BatchedData[] BatchedDataArray = new BatchedData[] { new BatchedData(), new BatchedData() };

        [Browsable(false)]
        public bool UseBaseFileName { get; set; } = false;

        /// <summary>
        /// Getter-only and initialised to true, so every read returns true.
        /// </summary>
        [Browsable(false)]
        public bool IsDirty { get; } = true;

        /// <summary>
        /// Extension passed to this component's GetBakedDataPath for BakedFilename, and to
        /// GameUtils.GetBakedDataPath when loading by level file name.
        /// </summary>
        private string BakedExt { get; set; } = ".ssm";
        [Ixtarex.Templates.TemplateIgnore(true)]
        [Browsable(true)]
        public string BakedFilename
        {
            get => this.GetBakedDataPath(BakedExt);
        }

        private bool RenderBatchedSprites_internal = true;
        public bool RenderBatchedSprites
        {
            get
            {
                return this.RenderBatchedSprites_internal;
            }
            // Setting either value stores it and then reapplies visibility with Tycoon as the
            // chosen slot. That registers the Tycoon slot if it holds data and unregisters the
            // OtherMap slot.
            set
            {
                this.RenderBatchedSprites_internal = value;
                SetRenderDataListVisible(BatchedDataType.Tycoon);
            }
        }

        private bool RenderOriginalSprites_internal = false;
        public bool RenderOriginalSprites
        {
            get
            {
                return this.RenderOriginalSprites_internal;
            }
            // Enables or disables every sprite of every registered collector at once.
            // RegisterForBatching applies the same value to sprites of collectors registered
            // later, outside the editor.
            set
            {
                this.RenderOriginalSprites_internal = value;
                foreach (var kvp in CollectorMap)
                {
                    foreach (var sgComponent in kvp.Value)
                    {
                        sgComponent.Enabled = value;
                    }
                }
            }
        }

        [Ixtarex.Util.Composable]
        [Ixtarex.Util.Verb]
        public void Bake()
        {
            this.UseBaseFileName = false;
            this.WriteToFile(this.BakedFilename);
        }

        [Browsable(true), Ixtarex.Util.Verb(ShowInContext = true)]
        public void WriteTofile()
        {
            this.WriteToFile(this.BakedFilename);
        }

        /// <summary>
        /// Translates layer names stored in files older than version 20050700 into current
        /// BatchRenderLayer_e names. Several legacy names collapse onto
        /// Geometry_Cutout_X_AlphaTest, and ReadFromFile falls back to Null_X_Null for any name not
        /// listed here.
        /// </summary>
        private Dictionary<string, string> LayerNameMapping = new Dictionary<string, string>()
        {
            { "Base"                , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_X_AlphaTest.ToString() },
            { "Ground"              , SpriteAdvancedManager.BatchRenderLayer_e.Planar_Ground_X_AlphaBlend.ToString() },
            { "Ground_Reflect"      , SpriteAdvancedManager.BatchRenderLayer_e.Planar_Ground_X_AlphaBlend_Shiny.ToString() },
            { "Ground_Expansion"    , SpriteAdvancedManager.BatchRenderLayer_e.Planar_Ground_Decal_X_AlphaBlend.ToString() },
            { "Opaque"              , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_X_AlphaTest.ToString() },
            { "AlphaTest"           , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_X_AlphaTest.ToString() },
            { "AlphaTest_No_Bend"   , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_X_AlphaTest.ToString() },
            { "AlphaTest_Shiny"     , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_X_AlphaTest_Shiny.ToString() },
            { "Shadow"              , SpriteAdvancedManager.BatchRenderLayer_e.Planar_Ground_Shadow_X_AlphaBlend.ToString() },
            { "Decal_Blend"         , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_Decal_X_AlphaBlend.ToString() },
            { "Decal_Add"           , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_Decal_X_AlphaBlend_Additive.ToString() },
            { "AlphaBlend"          , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_X_AlphaBlend.ToString() },
            { "AlwaysOnTop"         , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_AlwaysOnTop_X_AlphaBlend.ToString() },
            { "Invalid"             , SpriteAdvancedManager.BatchRenderLayer_e.Null_X_Null.ToString() },
            { "Default"             , SpriteAdvancedManager.BatchRenderLayer_e.Geometry_Cutout_X_AlphaTest.ToString() },
        };

        /// <summary>
        /// Add this to <see cref="World.GlobalExcludeLayers"/> to remove the static sprite debug cube.
        /// </summary>
        public const string LayerName = "StaticSprites";

        /// <summary>
        /// Returns the global component of this type from the current application's world.
        /// </summary>
        public static SpriteOfflineStaticBatchingManager GetInstance()
        {
            return GameApplication.Instance.World.GetGlobalComponent<SpriteOfflineStaticBatchingManager>();
        }

        protected override void OnCreate()
        {
            // Only standalone runs add the layer, and the Exists check keeps it from being added a
            // second time when another instance is created.
            if (MainLoop.IsStandalone)
            {
                if (!World.GlobalExcludeLayers.Exists(x => x == LayerName))
                {
                    World.GlobalExcludeLayers.Add(LayerName);
                }
            }
        }
        public override void OnStart()
        {
            base.OnStart();
            // For the level path Levels/New.level no load starts, so LoadingThreadTask stays null
            // and OnPostStart has nothing to wait for.
            if (World.CurrentLevelPath != "Levels/New.level")
            {
                // In tycoon mode the baked file of the fixed tycoon template level is loaded into
                // the Tycoon slot. Otherwise the current level's file is loaded into OtherMap.
                var client = EngineOnline.Engine.ClientModeExtension.GetClient(GameApplication.Instance.World) as Online.GameClientComponent;
                string levelFilename = client.IsTycoon ? "Scenes/templates/actionphase_tycoon.level" : World.CurrentLevelPath;
                // Reading and building the render data runs on a thread-pool task. The
                // continuation posts SetRenderDataListVisible back to the application's context,
                // so the final visibility switch happens there rather than on the worker.
                LoadingThreadTask = Task.Run(() => LoadLevelSSMAtIndex(levelFilename, client.IsTycoon ? BatchedDataType.Tycoon : BatchedDataType.OtherMap));
                LoadingThreadTask.GetAwaiter().OnCompleted(() =>
                {
                    GameApplication.Instance.Context.Post(x =>
                    {
                        SetRenderDataListVisible(client.IsTycoon ? BatchedDataType.Tycoon : BatchedDataType.OtherMap);
                    }, null);
                });
            }
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
            // Blocks until the start-time load has finished, so the batched data is in place
            // before post-start work goes on. If the load task faulted, Task.Wait rethrows its
            // exception here.
            WaitForLoading();
        }

        private void WaitForLoading()
        {
            if (LoadingThreadTask != null)
            {
                LoadingThreadTask.Wait();
                // Cleared so that later calls return at once instead of waiting on a finished
                // task.
                LoadingThreadTask = null;
            }
        }

        private void LoadLevelSSMAtIndexInThread(string levelFilename, BatchedDataType indexType)
        {
            // Waits for any pending load before starting the next one, so loads started through
            // this method never overlap.
            WaitForLoading();
            LoadingThreadTask = Task.Run(() => LoadLevelSSMAtIndex(levelFilename, indexType));
        }

        private void LoadLevelSSMAtIndex(string levelFilename, BatchedDataType indexType)
        {
            // Turns the level path into its baked .ssm path, then loads that file into the given
            // slot.
            var ssmFilename = GameUtils.GetBakedDataPath(levelFilename, BakedExt);
            CreateRenderDataListFromFile(indexType, ssmFilename);
        }

        protected override void OnDestroy()
        {
            // Unregistering first re-enables every original sprite. Both slots are then
            // unregistered from SpriteAdvancedManager and all intermediate data is dropped.
            UnregisterForBatchingAll();
            ClearAllBatchingData();
        }

        public void RegisterForBatching(SpriteOfflineStaticBatchingCollector sosbc)
        {
            // RegistrationId -1 marks an unregistered collector. A collector already at 0 is
            // ignored, so its sprites are gathered only once.
            if (sosbc.RegistrationId == -1)
            {
                var sgComponentList = sosbc.GameObject.FindComponents<SpriteGenericComponent>(GameExt.FindDirection.Leaf).ToList();
                // In the editor the sprites keep their current Enabled state. Elsewhere they
                // follow RenderOriginalSprites, which defaults to false, so original sprites are
                // hidden as soon as their collector registers.
                if (!MainLoop.IsEditor)
                {
                    foreach (var sgComponent in sgComponentList)
                    {
                        sgComponent.Enabled = RenderOriginalSprites;
                    }
                }

                CollectorMap[sosbc] = sgComponentList;
                // The value 0 only marks the collector as registered; no other id is handed out
                // here.
                sosbc.RegistrationId = 0;
            }
        }
        public void UnregisterForBatching(SpriteOfflineStaticBatchingCollector sosbc)
        {
            // Re-enables every gathered sprite regardless of RenderOriginalSprites and marks the
            // collector unregistered. A collector that is not registered is left alone.
            if (sosbc.RegistrationId != -1)
            {
                var sgComponentList = CollectorMap[sosbc];
                foreach (var sgComponent in sgComponentList)
                {
                    sgComponent.Enabled = true;
                }

                CollectorMap.Remove(sosbc);
                sosbc.RegistrationId = -1;
            }
        }
        public void UnregisterForBatchingAll()
        {
            foreach (var kvp in CollectorMap)
            {
                foreach (var sgComponent in kvp.Value)
                {
                    sgComponent.Enabled = true;
                }
                kvp.Key.RegistrationId = -1;
            }

            // The map is cleared after the loop because removing entries from a Dictionary while
            // enumerating it would throw.
            CollectorMap.Clear();
        }

        /// <summary>
        /// Groups every sprite of every collector into SourceDataMap by layer index, texture id and
        /// atlas flag. Each sprite is disabled as it is visited, in the editor too. A sprite whose
        /// current frame is -1 stays disabled but joins no group.
        /// </summary>
        public void CreateSpriteMap()
        {
            foreach (var kvp in CollectorMap)
            {
                foreach (var sgComponent in kvp.Value)
                {
                    sgComponent.Enabled = false;
                    int frameId = sgComponent.SpriteSetting.GetCurrentFrameId();
                    if (frameId == -1)
                    {
                        continue;
                    }

                    Frame2D frameData = SpriteAdvancedManager.GetInstance().GetFrameData(frameId);
                    // HashKey uses the struct's default field-by-field equality, so sprites with
                    // the same layer, texture id and atlas flag share one group. Frames that use
                    // the default mesh are keyed on their original image; all other frames are
                    // keyed on their atlas image.
                    HashKey hashKey = new HashKey()
                    {
                        LayerId = sgComponent.CurrentBatchingRenderLayerIndex,
                        TextureId = frameData.UseDefaultMesh ? frameData.Original_Image_Id : frameData.Atlas_Image_Id,
                        IsAtlased = frameData.IsAtlased
                    };
                    // The first sprite seen for a key decides that group's texture path.
                    if (!SourceDataMap.ContainsKey(hashKey))
                    {
                        SourceDataMap[hashKey] = new SourceData()
                        {
                            TexturePath = frameData.UseDefaultMesh ? frameData.Original_Image : frameData.Atlas_Image,
                            SpriteGenericComponentList = new List<SpriteGenericComponent>()
                        };
                    }
                    SourceDataMap[hashKey].SpriteGenericComponentList.Add(sgComponent);
                }
            }
        }
        /// <summary>
        /// Builds one sprite's geometry with a fixed 45-degree rotation about the second Euler
        /// axis. Atlased frames take their vertices from VertexComputed; all other frames are built
        /// as a quad. A sprite with no current frame gets a cache that neither update method has
        /// filled.
        /// </summary>
        private GeometryCache_cl CreateGeometryCache(SpriteGenericComponent sgc)
        {
            var rotation = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(45), Angle.FromDegrees(0));
            GameObject parent = sgc.GameObject;
            GameObject child = null;
            var geometryCache = new GeometryCache_cl();

            int frameId = sgc.SpriteSetting.GetCurrentFrameId();
            if (frameId == -1)
            {
                return geometryCache;
            }

            Frame2D frameData = SpriteAdvancedManager.GetInstance().GetFrameData(frameId);
            if (frameData.IsAtlased)
            {
                geometryCache.UpdateTargetFromDictionary(frameData.VertexComputed, rotation, parent, child, sgc);
            }
            else
            {
                geometryCache.UpdateTargetFromQuad(rotation, parent, child, sgc);
            }

            return geometryCache;
        }
        /// <summary>
        /// Turns each SourceDataMap group into one GeometryData, holding one geometry cache per
        /// sprite in the group's list order. Groups whose layer index is negative are skipped and
        /// never reach the file.
        /// </summary>
        public void CreateTargetDataList()
        {
            TargetDataList.Clear();
            foreach (var kvp in SourceDataMap)
            {
                int layerId = kvp.Key.LayerId;
                if (layerId <= -1)
                {
                    continue;
                }

                var sgComponentList = kvp.Value.SpriteGenericComponentList;
                GeometryData gcd = new GeometryData()
                {
                    TexturePath = kvp.Value.TexturePath,
                    GeometryCacheList = new List<GeometryCache_cl>()
                };
                gcd.TexturePath = kvp.Value.TexturePath;
                gcd.LayerId = layerId;
                sgComponentList.ForEach(x => gcd.GeometryCacheList.Add(CreateGeometryCache(x)));
                TargetDataList.Add(gcd);
            }
        }

        /// <summary>
        /// Flattens each GeometryData into one FileData whose vertex array is its sprites' vertices
        /// placed one after another. Two index arrays are kept. Per-mesh indices are shifted by the
        /// running vertex offset so they address the merged array, while per-sprite indices stay
        /// local. For example, with two sprites of 4 vertices and 6 indices each, the second
        /// sprite's local index 2 is stored as 6 in PerMeshIndexArray and as 2 in
        /// PerSpriteIndexArray.
        /// </summary>
        public void CreateFileDataList()
        {
            FileDataList.Clear();
            foreach (var geometryData in TargetDataList)
            {
                int layerId = geometryData.LayerId;
                // The layer index is stored as its name. On load, CreateRenderDataListFromFile
                // maps that name back through BatchRenderLayerNameToEnum.
                string layerName = SpriteAdvancedManager.BatchingRenderLayerIndexToName[layerId];
                int perMeshVertexCount = geometryData.GeometryCacheList.Sum(x => x.VertexCount);
                int perMeshIndexCount = geometryData.GeometryCacheList.Sum(x => x.IndexCount);
                int perMeshTriangleCount = geometryData.GeometryCacheList.Sum(x => x.TriangleCount);
                int[] perSpriteVertexCountArray = new int[geometryData.GeometryCacheList.Count];
                int[] perSpriteIndexCountArray = new int[geometryData.GeometryCacheList.Count];
                Vertex[] vertexArray = new Vertex[perMeshVertexCount];
                ushort[] perMeshIndexArray = new ushort[perMeshIndexCount];
                ushort[] perSpriteIndexArray = new ushort[perMeshIndexCount];
                int geometryId = 0;
                int perMeshVertexOffset = 0;
                int perMeshIndexOffset = 0;
                foreach (var geometryCache in geometryData.GeometryCacheList)
                {
                    perSpriteVertexCountArray[geometryId] = geometryCache.VertexCount;
                    perSpriteIndexCountArray[geometryId] = geometryCache.IndexCount;
                    geometryCache.TargetVertexArray.CopyTo(vertexArray, perMeshVertexOffset);
                    for (int i = 0; i < geometryCache.IndexCount; i++)
                    {
                        perMeshIndexArray[i + perMeshIndexOffset] = (ushort)(geometryCache.TargetIndexArray[i] + perMeshVertexOffset);
                        perSpriteIndexArray[i + perMeshIndexOffset] = (ushort)geometryCache.TargetIndexArray[i];
                    }
                    // geometryId indexes the per-sprite count arrays. Both offsets advance by the
                    // sprite's counts only after its data has been copied.
                    geometryId++;
                    perMeshVertexOffset += geometryCache.VertexCount;
                    perMeshIndexOffset += geometryCache.IndexCount;
                }

                FileData fd = new FileData()
                {
                    LayerName = layerName,
                    TexturePath = geometryData.TexturePath,
                    PerMeshVertexCount = perMeshVertexCount,
                    PerMeshIndexCount = perMeshIndexCount,
                    PerMeshTriangleCount = perMeshTriangleCount,
                    PerSpriteVertexCountArray = perSpriteVertexCountArray,
                    PerSpriteIndexCountArray = perSpriteIndexCountArray,
                    VertexArray = vertexArray,
                    PerMeshIndexArray = perMeshIndexArray,
                    PerSpriteIndexArray = perSpriteIndexArray,
                };
                FileDataList.Add(fd);
            }
        }

        /// <summary>
        /// File name of the slot most recently made visible, or null when that slot held no data.
        /// CreateRenderDataListFromFile compares against it to skip a reload.
        /// </summary>
        public string CurrentlyLoadedFile = null;

        /// <summary>
        /// Registers the chosen slot with SpriteAdvancedManager if it holds render data, and
        /// unregisters every other slot, including the chosen one when it is empty. For Tycoon (0),
        /// slot 0 is registered if loaded and slot 1 is unregistered. Count or None match no index,
        /// so both slots are unregistered and CurrentlyLoadedFile stays null.
        /// </summary>
        public void SetRenderDataListVisible(BatchedDataType indexType)
        {
            var idx = (int)indexType;

            CurrentlyLoadedFile = null;
            for (int indexId = 0; indexId < (int)BatchedDataType.Count; indexId++)
            {
                bool render = (idx == indexId);
                ref var bd = ref BatchedDataArray[indexId];
                var SAM = SpriteAdvancedManager.GetInstance();
                if (render && bd.RenderDataArray != null)
                {
                    CurrentlyLoadedFile = bd.FileNameSsm;
                    SAM.RegisterBatchedData(bd);
                }
                else
                {
                    SAM.UnregisterBatchedData(bd);
                }
            }
        }
        /// <summary>
        /// Loads a baked file into the given slot and registers the slot with
        /// SpriteAdvancedManager. Returns false when ReadFromFile finds no file.
        /// </summary>
        public bool CreateRenderDataListFromFile(BatchedDataType indexType, string filename)
        {
            var SAM = SpriteAdvancedManager.GetInstance();

            int idx = (int)indexType;
            ref var bd = ref BatchedDataArray[idx];
            // Nothing is read if this file is the one last made visible, or if the Tycoon slot
            // already holds data. In the Tycoon case a different file name does not replace the
            // data until the slot is cleared.
            if (CurrentlyLoadedFile != null && CurrentlyLoadedFile.Equals(filename))
            {
                return true;
            }
            else if (indexType == BatchedDataType.Tycoon && bd.RenderDataArray != null)
            {
                return true;
            }
            else if (!ReadFromFile(filename))
            {
                return false;
            }

            // The old slot content is unregistered and dropped only after the new read succeeded,
            // so a missing file leaves the slot as it was.
            ClearRenderDataList(indexType);
            bd.FileNameSsm = filename;
            bd.RenderDataArray = new RenderData[FileDataList.Count];

            for (int fileDataCounter = 0, fileDataCountCounter = FileDataList.Count; fileDataCounter < fileDataCountCounter; fileDataCounter++)
            {
                var fileData = FileDataList[fileDataCounter];
                RenderData rs = new RenderData()
                {
                };
                // A layer name that is not a key of BatchRenderLayerNameToEnum keeps the
                // Null_X_Null default.
                if (SpriteAdvancedManager.BatchRenderLayerNameToEnum.ContainsKey(fileData.LayerName))
                {
                    rs.BatchRenderLayer = SpriteAdvancedManager.BatchRenderLayerNameToEnum[fileData.LayerName];
                }

                rs.TextureId = QuickAccessTextureIdManager_cl.GetId(fileData.TexturePath);
                rs.PerSpriteVertexCountArray = fileData.PerSpriteVertexCountArray;
                rs.PerSpriteIndexCountArray = fileData.PerSpriteIndexCountArray;
                rs.PerSpriteIndexArray = fileData.PerSpriteIndexArray;
                // Entries read from files older than 19050700 have no per-sprite arrays, so their
                // offsets are not built either.
                if (rs.PerSpriteVertexCountArray != null)
                {
                    // Offsets are prefix sums of the counts: counts [4, 4, 6] give offsets [0, 4,
                    // 8], the first vertex of each sprite in VertexArray.
                    rs.PerSpriteVertexOffsetArray = new int[rs.PerSpriteVertexCountArray.Length];
                    int vertexOffset = 0;
                    for (int vertexCounter = 0, vertexCountCounter = rs.PerSpriteVertexOffsetArray.Length; vertexCounter < vertexCountCounter; vertexCounter++)
                    {
                        rs.PerSpriteVertexOffsetArray[vertexCounter] = vertexOffset;
                        vertexOffset += rs.PerSpriteVertexCountArray[vertexCounter];
                    }
                }
                if (rs.PerSpriteIndexCountArray != null)
                {
                    // Same prefix sum over index counts, giving each sprite's first position in
                    // PerSpriteIndexArray.
                    rs.PerSpriteIndexOffsetArray = new int[rs.PerSpriteIndexCountArray.Length];
                    var indexOffset = 0;
                    for (int indexCounter = 0, indexCountCounter = fileData.PerSpriteIndexCountArray.Length; indexCounter < indexCountCounter; indexCounter++)
                    {
                        rs.PerSpriteIndexOffsetArray[indexCounter] = indexOffset;
                        indexOffset += rs.PerSpriteIndexCountArray[indexCounter];
                    }
                }
                rs.VertexArray = fileData.VertexArray;

                bd.RenderDataArray[fileDataCounter] = rs;
            }
            // The read entries are dropped once the slot has been filled from them.
            FileDataList.Clear();

            // Registering here makes the loaded slot visible at once, before any later
            // SetRenderDataListVisible call.
            SAM.RegisterBatchedData(bd);

            return true;
        }

        private void ClearRenderDataList(BatchedDataType indexType)
        {
            int idx = (int)indexType;
            // Unregisters the slot's object, then resets its file name and render data so the slot
            // counts as empty for the checks in CreateRenderDataListFromFile.
            ref var bd = ref BatchedDataArray[idx];
            var SAM = SpriteAdvancedManager.GetInstance();

            SAM.UnregisterBatchedData(bd);

            bd.FileNameSsm = null;
            bd.RenderDataArray = null;
        }
        [Ixtarex.Templates.TemplateIgnore(true)]
        [Browsable(true)]
        public string BatchingDataInfo { get => BatchingDataInfoInternal; }
        private string BatchingDataInfoInternal = "";

        [Browsable(true), Ixtarex.Util.Verb(ShowInContext = true)]
        public void ClearAllBatchingData()
        {
            ClearRenderDataList(BatchedDataType.Tycoon);
            ClearRenderDataList(BatchedDataType.OtherMap);

            SourceDataMap.Clear();
            TargetDataList.Clear();
            FileDataList.Clear();
        }
        
        /// <summary>
        /// Written as the file's first int. ReadFromFile treats a first int of 10000000 or more as
        /// a version, and anything smaller as the entry count of a file with no header.
        /// </summary>
        public int CurrentVersion { get; } = 20050700;
        /// <summary>
        /// Version of the file read last, or 0 for a file with no header. It decides which fields
        /// and formats the reader expects.
        /// </summary>
        private int FileVersion = 0;


        /// <summary>
        /// Rebuilds all baking data from the registered collectors and writes it. The order is:
        /// version, entry count, then for each entry the layer name, texture path, three counts,
        /// vertex array, per-mesh indices, per-sprite vertex counts, per-sprite index counts and
        /// per-sprite indices. ReadFromFile reads in exactly this order, so a change to one must be
        /// matched in the other.
        /// </summary>
        public void WriteToFile(string filename)
        {
            // Clearing first also unregisters both render slots, so any batched data loaded before
            // the bake is no longer registered afterwards.
            ClearAllBatchingData();
            CreateSpriteMap();
            CreateTargetDataList();
            CreateFileDataList();
            using (var fileStream = AssetStream.OpenWrite(filename, false))
            {
                using (BinaryWriter writer = new BinaryWriter(fileStream))
                {
                    writer.Write(CurrentVersion);
                    writer.Write(FileDataList.Count);
                    foreach (var fileData in FileDataList)
                    {
                        writer.Write(fileData.LayerName);
                        writer.Write(fileData.TexturePath);
                        writer.Write(fileData.PerMeshVertexCount);
                        writer.Write(fileData.PerMeshIndexCount);
                        writer.Write(fileData.PerMeshTriangleCount);
                        writer.Write(fileData.VertexArray);
                        writer.Write(fileData.PerMeshIndexArray);
                        writer.Write(fileData.PerSpriteVertexCountArray);
                        writer.Write(fileData.PerSpriteIndexCountArray);
                        writer.Write(fileData.PerSpriteIndexArray);
                    }
                }
            }
        }
        /// <summary>
        /// Fills FileDataList from a baked file and returns true. If the file does not exist it
        /// returns false and leaves the list empty.
        /// </summary>
        private bool ReadFromFile(string filename)
        {
            FileDataList.Clear();
            if (TalrolinStream.Exists(filename))
            {
                using (var fileStream = AssetStream.OpenRead(filename, false))
                {
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        int totalFileDataCount = reader.ReadInt32();
                        // A first int below 10000000 is the entry count of a file without a
                        // version header. A larger value is the version, and the count follows it.
                        if (totalFileDataCount < 10000000)
                        {
                            FileVersion = 0;
                        }
                        else
                        {
                            FileVersion = totalFileDataCount;
                            totalFileDataCount = reader.ReadInt32();
                        }
                        for (int i = 0; i < totalFileDataCount; i++)
                        {
                            FileData fd = new FileData();
                            if (FileVersion >= 20050700)
                            {
                                fd.LayerName = reader.ReadString();
                            }
                            else
                            {
                                // Files older than 20050700 store legacy layer names, translated
                                // here through LayerNameMapping.
                                string layerName = reader.ReadString();
                                fd.LayerName = LayerNameMapping.ContainsKey(layerName) ? LayerNameMapping[layerName] : SpriteAdvancedManager.BatchRenderLayer_e.Null_X_Null.ToString();
                            }
                            fd.TexturePath = reader.ReadString();
                            fd.PerMeshVertexCount = reader.ReadInt32();
                            fd.PerMeshIndexCount = reader.ReadInt32();
                            fd.PerMeshTriangleCount = reader.ReadInt32();
                            // Files older than 19092600 hold vertices in the VertexDeprecated
                            // layout, so they are read through the two-type overload.
                            if (FileVersion >= 19092600)
                            {
                                fd.VertexArray = reader.ReadVertexArray();
                            }
                            else
                            {
                                fd.VertexArray = reader.ReadVertexArray<Vertex, VertexDeprecated>();
                            }
                            fd.PerMeshIndexArray = reader.ReadIndexArray();
                            // Only files from 19050700 on carry per-sprite arrays. Older entries
                            // leave these fields null.
                            if (FileVersion >= 19050700)
                            {
                                fd.PerSpriteVertexCountArray = reader.ReadIntArray();
                                fd.PerSpriteIndexCountArray = reader.ReadIntArray();
                                fd.PerSpriteIndexArray = reader.ReadIndexArray();
                            }
                            FileDataList.Add(fd);
                        }
                    }
                }

                return true;
            }

            return false;
        }
        [Browsable(true), Ixtarex.Util.Verb(ShowInContext = true)]
        public void ReadFromFile()
        {
            if (CreateRenderDataListFromFile(BatchedDataType.Tycoon, this.BakedFilename))
            {
                RenderOriginalSprites = false;
                RenderBatchedSprites = true;
            }
        }
        /// <summary>
        /// Render-ready form of one baked entry. The per-sprite count and offset arrays run in
        /// parallel, one element per sprite, and point into VertexArray and PerSpriteIndexArray.
        /// </summary>
        public class RenderData
        {
            public int[] PerSpriteVertexCountArray = null;
            public int[] PerSpriteIndexCountArray = null;

            public int[] PerSpriteVertexOffsetArray = null;
            public int[] PerSpriteIndexOffsetArray = null;

            public Vertex[] VertexArray = null;
            public ushort[] PerSpriteIndexArray = null;

            public SpriteAdvancedManager.BatchRenderLayer_e BatchRenderLayer = SpriteAdvancedManager.BatchRenderLayer_e.Null_X_Null;
            public int TextureId = -1;
            public int AtlasTextureId = -1;


            public int[] RegistratonIdList = null;
            public int[] VertexIdList = null;
            public int[] IndexIdList = null;
        };
        /// <summary>
        /// Content of one render slot. This whole object is what SpriteAdvancedManager registers
        /// and unregisters.
        /// </summary>
        public class BatchedData
        {
            public RenderData[] RenderDataArray;

            public string FileNameSsm = null;
            public int BatchedDataAccessId = -1;
            public bool NeedAdd = true;
            public bool NeedRemove = false;
            public bool Loaded = false;
        };
        /// <summary>
        /// Tycoon and OtherMap double as indices into BatchedDataArray. Count is the number of
        /// slots, and neither Count nor None is a valid slot index.
        /// </summary>
        public enum BatchedDataType
        {
            OtherMap = 1,
            Tycoon = 0,
            Count = 2,
            None = 3,

            EditorSlot = Tycoon,
        }
        private struct GeometryData
        {
            public int LayerId;
            public string TexturePath;
            public List<GeometryCache_cl> GeometryCacheList;
        };
        private struct SourceData
        {
            public string TexturePath;
            public List<SpriteGenericComponent> SpriteGenericComponentList;
        };
        /// <summary>
        /// Grouping key used by CreateSpriteMap, compared by value field by field.
        /// </summary>
        private struct HashKey
        {
            public int LayerId;
            public int TextureId;
            public bool IsAtlased;
        };
        /// <summary>
        /// One baked entry as stored in the file: a merged mesh for one layer and texture, plus
        /// each sprite's counts and local indices.
        /// </summary>
        public struct FileData
        {
            public string LayerName;
            public string TexturePath;
            public int PerMeshVertexCount;
            public int PerMeshIndexCount;
            public int PerMeshTriangleCount;
            public int[] PerSpriteVertexCountArray;
            public int[] PerSpriteIndexCountArray;
            public Vertex[] VertexArray;
            public ushort[] PerMeshIndexArray;
            public ushort[] PerSpriteIndexArray;
        }
    }
}
