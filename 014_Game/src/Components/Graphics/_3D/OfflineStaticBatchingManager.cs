/*
 * Merges the mesh parts under registered collectors into per-material batches, writes them to a
 * baked binary file when authoring, and rebuilds renderable objects from that file at run time.
 * Collectors register their descendant meshes. Baking then runs CreateSourceDataMap, which groups
 * active parts by the hash of their material once batchable parameters are reset, and
 * CreateTargetDataList, which splits each group into chunks by vertex and index totals, before the
 * records in FileDataList are serialized. Loading reads a file into FileDataList,
 * CreateRenderDataList turns each record into a child object with a material and mesh parts under
 * OfflineStaticBatchingObject, and the list is then cleared. Built batches live in one of two
 * dictionaries keyed by the file path with '/' replaced by '|': always-loaded ones are hidden and
 * re-enabled across activations, while session-loaded ones are destroyed once disabled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Threading.Tasks;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

using Game.Engine;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using System.Runtime.CompilerServices;
using EngineOnline.Engine;
using Component = Ixtarex.Engine.Component;


namespace Game.Components.Graphics._3D
{
	/// <summary>
	/// offline at authoring (editor mode)
	/// </summary>
	[KeepInHeadlessMode(false), Component("Graphics/Offline Static Batching Manager", false)]
	public partial class OfflineStaticBatchingManager : Component, IBakeable, IFastAccess
	{
		const bool USE_THREADED_LOADING = true;
		
		/// <summary>
		/// Task awaited by WaitForLoading; null when no load is pending.
		/// </summary>
		Task LoadingThreadTask = null;
		
		/// <summary>
		/// Remembers a collected mesh and its Enabled state at registration, so that state can be
		/// restored on unregister and reused when groups are rebuilt or RenderOriginalMeshes is
		/// toggled.
		/// </summary>
		private class OfflineStaticBatchingData
		{
			public MeshComponent MC = null;
			public bool ENABLED = false;
		}

		/// <summary>
		/// Per collector, the meshes it claimed when registered; a list leaves out meshes that an
		/// earlier collector already claimed.
		/// </summary>
		private Dictionary<OfflineStaticBatchingCollector, List<OfflineStaticBatchingData>> CollectorMap = new Dictionary<OfflineStaticBatchingCollector, List<OfflineStaticBatchingData>>();
		/// <summary>
		/// Every mesh currently claimed by any collector, which keeps a mesh from being batched
		/// twice when collectors nest or overlap.
		/// </summary>
		private HashSet<MeshComponent> MeshComponentSet = new HashSet<MeshComponent>();

		/// <summary>
		/// One group of parts that render alike once batchable parameters are reset; MATERIAL is
		/// the first clone seen for the group and is owned by this map, and MaterialNameSet gathers
		/// the bracketed names of all source materials in the group.
		/// </summary>
		private class SourceData
		{
			public Material MATERIAL = null;
			public int LAYER = 0;
			public HashSet<string> MaterialNameSet = new HashSet<string>();
			public List<MeshPartOrder> MeshPartOrderList = new List<MeshPartOrder>();
		}

		/// <summary>
		/// Grouping key of SourceDataMap; CreateSourceDataMap sets LayerId to 0, so parts are
		/// grouped by material hash alone.
		/// </summary>
		private struct HashKey
		{
			public int LayerId;
			public ulong MaterialHashCode;
		}

		/// <summary>
		/// Identifies one part of a collected mesh; OrderId is the key a group's parts are sorted
		/// by before they are packed.
		/// </summary>
		private struct MeshPartOrder
		{
			public MeshComponent MC;
			public int PartId;
			public int OrderId;
		}

		Dictionary<HashKey, SourceData> SourceDataMap = new Dictionary<HashKey, SourceData>();
		/// <summary>
		/// Statistics shown through the info properties: draw calls before batching count every
		/// mesh part and after batching every output chunk; the material counts are distinct hashes
		/// before and after batchable parameters are reset.
		/// </summary>
		int STATS_BeforeBatchingNumDrawCalls = 0;
		int STATS_BeforeBatchingNumMaterials = 0;
		int STATS_AfterBatchingNumDrawCalls = 0;
		int STATS_AfterBatchingNumMaterials = 0;

		/// <summary>
		/// Output of CreateTargetDataList for one group: the batched material it owns, the group's
		/// sorted parts and the chunks those parts are packed into.
		/// </summary>
		private struct TargetData
		{
			public Material MAT;
			public List<MeshPartOrder> MPO;
			public List<VertexIndexPart> VIP;
		}
		/// <summary>
		/// Running totals for one output chunk; PartCount is how many consecutive parts of the
		/// group's sorted list it takes.
		/// </summary>
		private struct VertexIndexPart
		{
			public int VertexCount;
			public int IndexCount;
			public int PartCount;
		}
		List<TargetData> TargetDataList = new List<TargetData>();

		List<Game.Utils.FileData.RenderFileData> FileDataList = new List<Game.Utils.FileData.RenderFileData>();

		/// <summary>
		/// Scene objects built from one baked file: a root under OfflineStaticBatchingObject and
		/// one child per material record, each child owning its mesh and material.
		/// </summary>
		private struct BatchedData
		{
			public GameObject GameObjectRoot;
			public RenderData[] RD;
		}
		private struct RenderData
		{
			public GameObject GO;
			public MeshComponent MESH;
			public Material MATERIAL;
		}
		/// <summary>
		/// Batches whose file header asked to stay in memory; deactivation only hides them, so
		/// activating the same file again re-enables the root instead of rebuilding it.
		/// </summary>
		private Dictionary<string, BatchedData> BatchedDataDictionaryAlwaysLoaded = new Dictionary<string, BatchedData>();
		/// <summary>
		/// Batches that ClearRenderDataSessionLoaded destroys as soon as their root is disabled.
		/// </summary>
		private Dictionary<string, BatchedData> BatchedDataDictionarySessionLoaded = new Dictionary<string, BatchedData>();


		/* other stuff */

		public int CurrentVersion { get; } = 19031100;
		/// <summary>
		/// Header version of the file most recently read; ReadFromFile uses it to decide whether
		/// the attribute-name list is present.
		/// </summary>
		private int FileVersion = 0;


		/* INTERNAL DATA */

		private string BakedExt { get; set; } = ".bsm";
		private bool UseBSMFile { get; set; } = true;

		[Browsable(false)]
		public bool UseBaseFileName { get; set; } = false;
		/// <summary>
		/// Overwritten with the keep-in-memory flag of the file last read, and decides which
		/// dictionary CreateRenderDataList stores the batch in.
		/// </summary>
		private bool AlwaysLoaded = true;


		[Browsable(false)]
		public bool IsDirty { get; } = true;


		HashSet<OfflineStaticBatchingConfig> OfflineStaticBatchingConfigSet = new HashSet<OfflineStaticBatchingConfig>();
		private bool RenderOriginalMeshes_internal = false;

		public GameObject OfflineStaticBatchingObject = null;

		/// <summary>
		/// Name prefixes, matched case-insensitively against the part before the first underscore,
		/// with the value ParseMaterialLayer returns for them.
		/// </summary>
		static Dictionary<string, int> MaterialNameWithOrder = new Dictionary<string, int>(){{"alpha", 5000}, {"decal", 4000}};


		public static OfflineStaticBatchingManager GetInstance()
		{
			return GameApplication.Instance.World.GetGlobalComponent<OfflineStaticBatchingManager>();
		}

		protected override void OnCreate()
		{
			// Parent of every batch root; like every object this class generates, it is marked not
			// savable.
			OfflineStaticBatchingObject = GameObject.AddGameObject(null, "OfflineStaticBatchingObject");
			OfflineStaticBatchingObject.CanSave = false;

			// In standalone runs that use baked files the layer is added to the world's global
			// exclude list, and the Exists check keeps repeated creation from adding it twice.
			if (MainLoop.IsStandalone && UseBSMFile)
            {
				if (!World.GlobalExcludeLayers.Exists(x => x == "StaticOfflineBatching"))
				{
					World.GlobalExcludeLayers.Add("StaticOfflineBatching");
				}
            }
		}

		/// <summary>
		/// Blocks until a pending load task finishes and then drops it, so later calls return at
		/// once.
		/// </summary>
		void WaitForLoading()
		{
			if(LoadingThreadTask != null)
			{
				LoadingThreadTask.Wait();
				LoadingThreadTask = null;
			}
		}

		public override void OnStart()
		{
			base.OnStart();
			// The new-level placeholder is skipped. Tycoon clients load the baked data of a fixed
			// template level and other clients that of the current level; every batch is hidden or
			// freed first, so only this file's batch shows.
			if (World.CurrentLevelPath != "Levels/New.level")
			{
				GameClientComponent client = EngineOnline.Engine.ClientModeExtension.GetClient(GameApplication.Instance.World) as GameClientComponent;
				
				string fileToLoad = GameUtils.GetBakedDataPath(client.IsTycoon ? "Scenes/templates/actionphase_tycoon.level" : World.CurrentLevelPath, BakedExt);
				DeactivateAllBatchFile();
				ActivateBatchFile(fileToLoad);
			}
		}

		public override void OnPostStart()
		{
			base.OnPostStart();
			WaitForLoading();
		}

		public override void OnStop()
		{
			base.OnStop();
		}

		protected override void OnDestroy()
		{
			// These run before the holder object is destroyed, because ClearBatchedData destroys
			// roots that were created under it.
			ClearSourceDataMap();
			ClearTargetDataList();

			ClearFileDataList();
			ClearRenderDataAlwaysLoaded();
			OfflineStaticBatchingObject.Destroy();
			OfflineStaticBatchingObject = null;
		}


		/// <summary>
		/// Claims each descendant MeshComponent that no other collector holds, records its Enabled
		/// state and, outside the editor, hides it unless RenderOriginalMeshes is on. Example: two
		/// collectors share mesh M; the first to register lists M and the second doesn't, so M is
		/// restored only when the first unregisters.
		/// </summary>
		public void RegisterForBatching(OfflineStaticBatchingCollector osbc)
		{
			List<MeshComponent> goList = osbc.GameObject.FindAllDecendantsComponents<MeshComponent>().ToList();
			var selectedMeshComponentSet = goList.Where(x => !MeshComponentSet.Contains(x)).ToList();
			MeshComponentSet.AddRange(selectedMeshComponentSet);

			List<OfflineStaticBatchingData> mcList = new List<OfflineStaticBatchingData>();
			foreach (var MC in selectedMeshComponentSet)
			{
				OfflineStaticBatchingData mcData = new OfflineStaticBatchingData(){MC=MC, ENABLED=MC.Enabled};
				mcList.Add(mcData);

				if (!MainLoop.IsEditor)
				{
					MC.Enabled = RenderOriginalMeshes && mcData.ENABLED;
				}
			}
			
			CollectorMap[osbc] = mcList;
			
			/* invalidate the -1 registrationId, which is an invalid id */
			osbc.RegistrationId = 0;
		}
		public void UnregisterForBatching(OfflineStaticBatchingCollector osbc)
		{
			// An unregistered collector is marked -1 and ignored here, so unregistering twice is
			// harmless.
			if (osbc.RegistrationId == -1)
			{				
				return;
			}
			
			List<OfflineStaticBatchingData> mcList = CollectorMap[osbc];
			foreach (var mcData in mcList)
			{
				// Restores the state recorded at registration and releases the mesh, so another
				// collector can claim it.
				mcData.MC.Enabled = mcData.ENABLED;
				MeshComponentSet.Remove(mcData.MC);
			}
			
			CollectorMap.Remove(osbc);
			osbc.RegistrationId = -1;
		}

		/// <summary>
		/// Disposes each group's representative material, which this map owns, before emptying the
		/// map.
		/// </summary>
		public void ClearSourceDataMap()
		{
			foreach (var keyValue in SourceDataMap)
			{
				keyValue.Value.MATERIAL.Dispose();
			}
			SourceDataMap.Clear();
		}
		/// <summary>
		/// Rebuilds the groups from every registered collector. Each mesh first gets its recorded
		/// Enabled state back so that Active reflects it; inactive meshes are skipped, and active
		/// ones are hidden while their parts are grouped.
		/// </summary>
		public void CreateSourceDataMap()
		{
			ClearSourceDataMap();
			
			STATS_BeforeBatchingNumDrawCalls = 0;
			STATS_BeforeBatchingNumMaterials = 0;
			STATS_AfterBatchingNumMaterials = 0;

			HashSet<UInt64> beforeBatchingMaterialHashCodeSet = new HashSet<UInt64>();
			foreach (var keyValue in CollectorMap)
			{
				foreach (var info in keyValue.Value)
				{
					var mc = info.MC;

					mc.SetEnabled(info.ENABLED);
					if (!mc.Active)
					{
						continue;
					}
					mc.Enabled = false;

					// Each part counts as one draw call before batching.
					STATS_BeforeBatchingNumDrawCalls += mc.GetPartCount();

					for (int i = 0, iMax = mc.GetPartCount(); i < iMax; ++i)
					{
						MeshPart mp = mc.GetPart(i);
						
						// Cloned so that resetting parameters below leaves the mesh's own material
						// untouched.
						Material mat = mp.Material.Clone(true);
						var matName = $"[{mat.Name}]";
						
						// Hash of the unmodified clone, used only for the before-batching material
						// count.
						var matHashCode = Material.GetMaterialHashCode(mat.Handle);
						if (!beforeBatchingMaterialHashCodeSet.Contains(matHashCode))
						{
							beforeBatchingMaterialHashCodeSet.Add(matHashCode);
						}

						// Each parameter of the current technique whose metadata marks it
						// batcheable gets a freshly created instance of its value type (zero for
						// numeric types), so materials that differ only in those values hash the
						// same and share a group.
						IEnumerable<string> activeParameters = mat.GetCurrentTechniqueParameters();									
						foreach (var activeParam in activeParameters)
						{
							var batchKey = mat.GetParameterMetadata (activeParam, "batcheable");
							if (batchKey == "true")
							{
								IMaterialParameter matParam = mat.GetParameter (activeParam);
								var value = Activator.CreateInstance(matParam.GetValueType());
								matParam.SetValueObject (value);
							}
						}

						
						var finalHashCode = Material.GetMaterialHashCode(mat.Handle);
						
						HashKey hashKey = new HashKey
						{
							LayerId = 0,
							MaterialHashCode = finalHashCode
						};

						/* two materials are equals if the hashCode is the same */
						if (!SourceDataMap.ContainsKey(hashKey))
						{
							var matOrder = ParseMaterialOrder(mat);
							// The first clone with a given hash becomes the group's material;
							// later clones with the same hash are disposed at once.
							SourceDataMap[hashKey] = new SourceData()
							{
								MATERIAL	= mat,
								MeshPartOrderList = new List<MeshPartOrder>()
							};
						}
						else
						{
							mat.Dispose();
							mat = null;
						}

						var VertexType		= mp.VertexType;
						var VertexCount		= mp.VertexCount;
						var IndexCount		= mp.IndexCount;


						// Names are bracketed so that CreateTargetDataList can concatenate them
						// into a batch name such as [Rock][Stone].
						if (!SourceDataMap[hashKey].MaterialNameSet.Contains(matName))
						{
							SourceDataMap[hashKey].MaterialNameSet.Add(matName);
						}

						SourceDataMap[hashKey].MeshPartOrderList.Add(new MeshPartOrder()
							{
								MC=mc,
								PartId=i,
								OrderId=0
							});
					}
				}
			}
			// Distinct hashes before and after the reset; the gap is how many materials batching
			// merged.
			STATS_BeforeBatchingNumMaterials = beforeBatchingMaterialHashCodeSet.Count;
			STATS_AfterBatchingNumMaterials = SourceDataMap.Count;
		}


		/// <summary>
		/// Disposes each entry's batched material, which TargetDataList owns.
		/// </summary>
		public void ClearTargetDataList()
		{
			for (int i = 0, iMax = TargetDataList.Count; i < iMax; ++i)
			{
				TargetDataList[i].MAT.Dispose();
			}
			TargetDataList.Clear();
		}
		/// <summary>
		/// Requires CreateSourceDataMap to have run. For each group it sorts the parts by OrderId
		/// and clones the group material, switching the clone to the technique name with _batched
		/// appended when GetTechniqueId returns a positive id for it. It names the clone after all
		/// source materials and packs the parts into chunks.
		/// </summary>
		public void CreateTargetDataList()
		{
			ClearTargetDataList();
			
			STATS_AfterBatchingNumDrawCalls = 0;
			
			foreach (var keyValue in SourceDataMap)
			{
				var hashKey = keyValue.Key;
				var sourceData = keyValue.Value;
				Material mat = sourceData.MATERIAL;
				
				sourceData.MeshPartOrderList.Sort((x, y) => { return x.OrderId.CompareTo(y.OrderId);});

				var matTech = mat.CurrentTechnique;
				var batchedTech = matTech + "_batched";
				int techIndex = mat.GetTechniqueId(batchedTech);
				Material batchedMat = mat.Clone(true);

				if (techIndex > 0)
				{
					matTech = batchedTech;
				}
				batchedMat.CurrentTechnique = matTech;

				string newMatName = "";
				sourceData.MaterialNameSet.ForEach(x => newMatName += x);
				batchedMat.Name = newMatName;

				var matDescr = batchedMat.GetCurrentTechniqueAttributeDescriptor();
				var glitchVD = BatchingUtils.CreateVertexDescriptorFromTechniqueAttributeDescriptor(matDescr);
				
				List<VertexIndexPart> vertexIndexPartList = new List<VertexIndexPart>();
				
				VertexIndexPart currentBatchedMeshPart = new VertexIndexPart();

				int totalVertexCount = 0;
				int totalIndexCount = 0;
				int totalPrimitiveCount = 0;
				int totalPartCount = 0;


				var mpo = sourceData.MeshPartOrderList;

				// Parts are packed in order: a part starts a new chunk when its vertices, or its
				// PrimitiveCount * 3 indices, would push the current chunk past 65536. Example:
				// parts of 40000 and 30000 vertices give chunks {40000} and {30000}, since 40000 +
				// 30000 = 70000 exceeds the limit.
				for (int i = 0; i < mpo.Count; ++i)
				{
					MeshComponent mc = mpo[i].MC;
					int partId = mpo[i].PartId;
					MeshPart mp = mc.GetPart(partId);

					totalVertexCount += mp.VertexCount;
					totalIndexCount += mp.IndexCount;
					totalPrimitiveCount += mp.PrimitiveCount;

					if (mp.PrimitiveType != PrimitiveType.TriangleList && 
						mp.PrimitiveType != PrimitiveType.TriangleStrip )
					{
						
					}
					else
					{
						int indexCount = mp.PrimitiveCount * 3;

						if (currentBatchedMeshPart.VertexCount + mp.VertexCount > 65536 || 
							currentBatchedMeshPart.IndexCount + indexCount > 65536)
						{

							vertexIndexPartList.Add(currentBatchedMeshPart);

							currentBatchedMeshPart = new VertexIndexPart();
						}		
						
						// The struct is rebuilt with the running totals, and PartCount grows by
						// one for each part packed into this chunk.
						currentBatchedMeshPart = new VertexIndexPart()
						{
							VertexCount = currentBatchedMeshPart.VertexCount + mp.VertexCount,
							IndexCount = currentBatchedMeshPart.IndexCount + indexCount,
							PartCount = currentBatchedMeshPart.PartCount + 1
						};
					}
				}
				// The last, still open chunk is always appended, so each group yields at least one
				// chunk and one after-batching draw call.
				vertexIndexPartList.Add(currentBatchedMeshPart);

				STATS_AfterBatchingNumDrawCalls += vertexIndexPartList.Count;
				
				
				
				TargetData td = new TargetData();
				td.MAT = batchedMat;
				td.MPO = mpo;
				td.VIP = vertexIndexPartList;
				TargetDataList.Add(td);
			}

			BeforeBatchingDataInfoInternal = "NumDrawCalls: " + (STATS_BeforeBatchingNumDrawCalls) + " | NumMaterials: " + (STATS_BeforeBatchingNumMaterials);
			AfterBatchingDataInfoInternal = "NumDrawCalls: " + (STATS_AfterBatchingNumDrawCalls) + " | NumMaterials: " + (STATS_AfterBatchingNumMaterials);
		}
		
		public void ClearFileDataList()
		{
			FileDataList.Clear();
		}

		/// <summary>
		/// Tears down one batch: for each child the mesh parts, mesh component, material and child
		/// object, then the root. A null RD yields -1, so the loop is skipped. Only the caller's
		/// copy of the struct is nulled, so callers remove or clear the dictionary entry
		/// afterwards.
		/// </summary>
		void ClearBatchedData(ref BatchedData bd)
		{
			int i = 0;
			int iMax = bd.RD?.Length ?? -1;
			for (; i < iMax; ++i)
			{
				if (bd.RD[i].MESH != null)
				{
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

			if (bd.GameObjectRoot != null)
			{
				bd.GameObjectRoot.Destroy();
				bd.GameObjectRoot = null;
			}
		}
		void ClearRenderDataAlwaysLoaded(string id, bool force)
		{
			// Clears only when force is set; CreateRenderDataList passes true, so rebuilding a
			// file replaces its earlier always-loaded batch.
			if (BatchedDataDictionaryAlwaysLoaded.ContainsKey(id) & force)
			{
				BatchedData bd = BatchedDataDictionaryAlwaysLoaded[id];
				ClearBatchedData(ref bd);
				BatchedDataDictionaryAlwaysLoaded.Remove(id);
			}
		}
		void ClearRenderDataAlwaysLoaded()
		{
			List<string> idList = BatchedDataDictionaryAlwaysLoaded.Keys.ToList();
			foreach (var id in idList)
			{
				BatchedData bd = BatchedDataDictionaryAlwaysLoaded[id];
				ClearBatchedData(ref bd);
			}
			BatchedDataDictionaryAlwaysLoaded.Clear();
		}
		void ClearRenderDataSessionLoaded(string id)
		{
			if (BatchedDataDictionarySessionLoaded.ContainsKey(id))
			{
				BatchedData bd = BatchedDataDictionarySessionLoaded[id];
				ClearBatchedData(ref bd);
				BatchedDataDictionarySessionLoaded.Remove(id);
			}
		}
		/// <summary>
		/// Frees session batches whose root is disabled, or all of them when forceAll is set; the
		/// keys are copied to a list because entries are removed inside the loop.
		/// </summary>
		void ClearRenderDataSessionLoaded(bool forceAll = false)
		{
			List<string> idList = BatchedDataDictionarySessionLoaded.Keys.ToList();
			foreach (var id in idList)
			{
				BatchedData bd = BatchedDataDictionarySessionLoaded[id];
				if (forceAll || !bd.GameObjectRoot.Enabled)
				{
					ClearBatchedData(ref bd);
					BatchedDataDictionarySessionLoaded.Remove(id);
				}
			}
		}
		/// <summary>
		/// Builds scene objects from the records in FileDataList, which ReadFromFile must have
		/// filled, under a root named after the id. Any always-loaded batch with the same id is
		/// freed first and disabled session batches are purged; the result goes into the dictionary
		/// that AlwaysLoaded selects.
		/// </summary>
		public void CreateRenderDataList(string id)
		{
			id = id.Replace('/', '|');
			
			ClearRenderDataAlwaysLoaded(id, true);
			ClearRenderDataSessionLoaded(false);

			BatchedData bd;
			bd.GameObjectRoot = OfflineStaticBatchingObject.AddGameObject(null, "[" + id + "]");
			bd.GameObjectRoot.CanSave = false;
			bd.RD = new RenderData[FileDataList.Count];
			
			for (int i = 0, iMax = FileDataList.Count; i < iMax; ++i)
			{
				/* MATERIAL SECTION */
				var fd = FileDataList[i];
				bd.RD[i].MATERIAL = Material.FromFile(fd.MaterialFile, "");
				bd.RD[i].MATERIAL.CurrentTechnique = fd.MaterialTechnique;
				bd.RD[i].MATERIAL.Name = fd.MaterialName;

				/* GAMEOBJECT & MESHCOMPONENT SECTION */
				bd.RD[i].GO = bd.GameObjectRoot.AddGameObject(null, FileDataList[i].MaterialName);
				bd.RD[i].GO.CanSave = false;

				#region Set Material Parameters

				// Only parameters the loaded material has are set; the record's TYPE string picks
				// which typed field is applied, and unknown types are ignored.
				for (int j = 0, jMax = fd.PFD.Length; j < jMax; ++j)
				{
					if (bd.RD[i].MATERIAL.HasParameter(fd.PFD[j].NAME))
					{
						IMaterialParameter matParam = bd.RD[i].MATERIAL.GetParameter(fd.PFD[j].NAME);

						var paramType = fd.PFD[j].TYPE;
						
						if (paramType == "Integer")
						{
							matParam.SetValue(fd.PFD[j].PARAM_int);
						}
						else if (paramType == "Float")
						{
							matParam.SetValue(fd.PFD[j].PARAM_float);
						}
						else if (paramType == "Vector2")
						{
							matParam.SetValue(fd.PFD[j].PARAM_Vector2);
						}
						else if (paramType == "Vector3")
						{
							matParam.SetValue(fd.PFD[j].PARAM_Vector3);
						}
						else if (paramType == "Vector4")
						{
							matParam.SetValue(fd.PFD[j].PARAM_Vector4);
						}
						else if (paramType == "Color")
						{
							matParam.SetValue(fd.PFD[j].PARAM_Color);
						}
						else if (paramType == "Color32")
						{
							matParam.SetValue(fd.PFD[j].PARAM_Color32);
						}
						else if (paramType == "Matrix4")
						{
							matParam.SetValue(fd.PFD[j].PARAM_Matrix4);
						}
						else if (paramType == "Texture2D")
						{
							// A missing, empty or [NULL] texture path leaves the parameter as
							// loaded; a path that fails to load binds IntPtr.Zero.
							if (fd.PFD[j].PARAM_Texture2D != null && fd.PFD[j].PARAM_Texture2D != "" && fd.PFD[j].PARAM_Texture2D != "[NULL]")
							{
								var tex = TextureUtils.LoadTextureFromColorOrPath(fd.PFD[j].PARAM_Texture2D);
								matParam.SetValueTexture (tex != null ? tex.Handle : IntPtr.Zero);
							}
						}
					}
				}

				#endregion
				
				/* MESH COMPONENT SECTION */
				var numMeshSections = FileDataList[i].GFD?.Length ?? 0;
				
				MeshComponent mc = bd.RD[i].GO.AddComponent<MeshComponent>();
				mc.CanSave = false;
				mc.Name = "Mesh[NumPart: " + numMeshSections + "]";
				bd.RD[i].MESH = mc;

				// Opaque or non-blended materials get object layer -750 and mesh layer -3600.
				// Blended ones get mesh layer 3500, except objects whose name contains Shadow,
				// which keep their layer and stop writing depth.
				if(bd.RD[i].MATERIAL.BlendMode.Equals(BlendMode.Opaque) ||
				   !bd.RD[i].MATERIAL.BlendMode.Enabled	)
				{
					bd.RD[i].GO.RenderLayers = "-750"; /* set the gameObject layer to be rendered earlier */
					bd.RD[i].MESH.RenderingLayer = -3600;
				}
				else
				{
					if (bd.RD[i].GO.Name.Contains("Shadow"))
					{
						bd.RD[i].MATERIAL.DepthWriteEnabled = false;
					}
					else
					{
						bd.RD[i].MESH.RenderingLayer = 3500;
					}
				}

				// One descriptor defines the parts' vertex layout, and the other supplies the
				// field sizes that give each attribute's byte stride.
				var matDescr = bd.RD[i].MATERIAL.GetCurrentTechniqueAttributeDescriptor();
				var glitchVD = BatchingUtils.CreateVertexDescriptorFromTechniqueAttributeDescriptor(matDescr);
				var customVD = BatchingUtils.CreateBatchedVertexDescriptorFromTechniqueAttributeDescriptor(matDescr);
				
				for (int j = 0; j < numMeshSections; ++j)
				{
					// Every section is added as a triangle list with the record's vertex and index
					// counts and the batch material.
					MeshPart mp = mc.AddPart(PrimitiveType.TriangleList, glitchVD, FileDataList[i].GFD[j].VertexCount,
												FileDataList[i].GFD[j].IndexCount, bd.RD[i].MATERIAL);

					if(FileDataList[i].TAD != null && matDescr.Count != 0)
					{
						// Records read without a TAD list skip this block. Each flag starts true
						// and is cleared when TAD[k], the name of vertex stream k, matches a
						// technique attribute. Attributes still flagged afterwards get a
						// zero-filled buffer of VertexCount times stride bytes. Example: a
						// descriptor of position, normal and uv with TAD position and uv leaves
						// normal zeroed.
						bool[] alreadyParsedAttributes = Enumerable.Repeat<bool>(true, (int)matDescr.Count).ToArray();

						for (int k = 0; k < FileDataList[i].TAD.Length; ++k)
						{
							var idx = matDescr.Name.IndexOf(FileDataList[i].TAD[k]);
							if (idx > -1)
							{
								VertexAttributes attrType = (VertexAttributes)matDescr.Type[idx];
								mp.SetVertices(attrType, FileDataList[i].GFD[j].Vertices[k], FileDataList[i].GFD[j].VertexCount,
													customVD.FieldArraySizes[idx] * customVD.FieldTypesSizes[idx], 0, 0, MeshVertexOptions.None);
								alreadyParsedAttributes[idx] = false;
							}
						}
						/* this is a fix for bad attributes information. */
						for (int k = 0; k < alreadyParsedAttributes.Length; ++k)
						{
							if (alreadyParsedAttributes[k])
							{
								var ba = new byte[1 * customVD.FieldArraySizes[k] * customVD.FieldTypesSizes[k] * FileDataList[i].GFD[j].VertexCount];
								VertexAttributes attrType = (VertexAttributes)matDescr.Type[k];
								mp.SetVertices(attrType, ba, FileDataList[i].GFD[j].VertexCount,
									1 * customVD.FieldArraySizes[k] * customVD.FieldTypesSizes[k], 0, 0, MeshVertexOptions.None);
							}
						}
					}

					// Indices are read as a plain triangle list, three per primitive.
					mp.PrimitiveCount = FileDataList[i].GFD[j].IndexCount / 3;
					mp.SetIndices(FileDataList[i].GFD[j].Indices, MeshIndexOptions.DynamicIndices);
				}

				// Meshes without sections get neither culling nor a bounding box.
				if (numMeshSections > 0)
				{
					mc.SetAutomaticCulling(default(glitch.scene.E_CULLING_TYPE));
					var aabb = AxisBox3.FromPointSize(new Vector3(), 1);
					mc.SetBoundingBox(aabb);
				}

				mc.UnbindAllVertexBuffers();
				mc.UnbindAllIndexBuffers();
			}

			if (AlwaysLoaded)
			{
				BatchedDataDictionaryAlwaysLoaded[id] = bd;
			}
			else
			{
				BatchedDataDictionarySessionLoaded[id] = bd;
			}
		}

		/// <summary>
		/// Reads the number after a known prefix: alpha_3 gives 3 and decal_12 gives 12, while
		/// alpha_x and wood_2 give -1. The prefix match ignores case.
		/// </summary>
		private int ParseMaterialOrder(Material m)
		{
			var tokens = m.Name.Split('_');

			if (tokens.Length > 1 && MaterialNameWithOrder.ContainsKey(tokens[0].ToLower()))
			{
				var positionStr = tokens[1];
				int position = 0;
				
				bool isNumber = Int32.TryParse(positionStr, out position);
				if (isNumber)
				{
					return position;
				}
			}

			return -1;
		}

		/// <summary>
		/// Maps the name's prefix to its value in MaterialNameWithOrder: Decal_1 gives 4000, alpha
		/// gives 5000 and any other name gives 0.
		/// </summary>
		private int ParseMaterialLayer(Material m)
		{
			var tokens = m.Name.Split('_');
			if (tokens.Length == 0)
			{
				return 0;
			}

			var name = tokens[0].ToLower();
			if (MaterialNameWithOrder.ContainsKey(name))
			{
				return MaterialNameWithOrder[name];
			}

			return 0;
		}
		
		/// <summary>
		/// Path derived by GetBakedDataPath with BakedExt, shared by baking, writing and reading.
		/// </summary>
		[Browsable(true)]
		[TemplateIgnore(true)]
		public string BakedFilename => this.GetBakedDataPath(this.BakedExt);


		/// <summary>
		/// Editor verb that resets UseBaseFileName and then writes to BakedFilename.
		/// </summary>
		[Composable, Verb]
		public void Bake()
		{
			UseBaseFileName = false;
			WriteToFile(BakedFilename);
		}

		[Verb(ShowInContext = true), Browsable(true)]
		public void WriteToFile()
		{
			WriteToFile(BakedFilename);
		}

		/// <summary>
		/// Runs the build steps in this order because CreateTargetDataList reads SourceDataMap,
		/// then serializes FileDataList and frees all build data. The keep-in-memory flag comes
		/// from whichever registered config the set yields first, or is false when there is none.
		/// </summary>
		public void WriteToFile(string filename)
		{
			CreateSourceDataMap();
			CreateTargetDataList();
			CreateFileDataList();

			bool keepInMemory = false;
			if(OfflineStaticBatchingConfigSet.Count > 0)
			{
				var config = OfflineStaticBatchingConfigSet.First();
				keepInMemory = config.KeepInMemory;
			}

			// Layout: version, keep-in-memory flag and record count; per record the material name,
			// file and technique, the attribute names and the parameters, then per mesh section
			// the vertex and index counts, the number of vertex streams, each stream
			// length-prefixed, and the indices. ReadFromFile reads in the same order, so any
			// change must be made on both sides.
			using (var stream = AssetStream.OpenWrite(filename))
			using (var bw = new BinaryWriter(stream))
			{
				// HEADER
				bw.Write(CurrentVersion);
				bw.Write(keepInMemory);

				// SECTIONS
				bw.Write(FileDataList.Count);
				foreach (var fd in FileDataList)
				{
					bw.Write(fd.MaterialName);

					bw.Write(fd.MaterialFile);
					bw.Write(fd.MaterialTechnique);

					// TAD must be non-null here, since its length is written unconditionally.
					bw.Write(fd.TAD.Length);
					for (int j = 0, jMax = fd.TAD.Length; j < jMax; ++j)
					{
						bw.Write(fd.TAD[j]);
					}

					bw.Write(fd.PFD.Length);
					for (int j = 0, jMax = fd.PFD.Length; j < jMax; ++j)
					{
						bw.Write(fd.PFD[j]);
					}
					
					var numMeshSections = fd.GFD?.Length ?? 0;
					bw.Write(numMeshSections);
					
					for (int j = 0, jMax = numMeshSections; j < jMax; ++j)
					{
						bw.Write(fd.GFD[j].VertexCount);
						bw.Write(fd.GFD[j].IndexCount);
						
						bw.Write(fd.GFD[j].Vertices.Length);
						for (int k = 0, kMax = fd.GFD[j].Vertices.Length; k < kMax; ++k)
						{
							bw.Write(fd.GFD[j].Vertices[k].Length);
							bw.Write(fd.GFD[j].Vertices[k]);
						}
						bw.Write(fd.GFD[j].Indices);
					}
				}
			}

			ClearSourceDataMap();
			ClearTargetDataList();
			ClearFileDataList();
		}

		/// <summary>
		/// Unlike the private overload, this verb goes through ActivateBatchFile and so also builds
		/// the scene objects.
		/// </summary>
		[Browsable(true), Verb(ShowInContext = true)]
		public void ReadFromFile()
		{
			ActivateBatchFile(BakedFilename);
		}
		/// <summary>
		/// Fills FileDataList and returns true, or returns false with the list empty when the file
		/// doesn't exist. It also sets FileVersion and AlwaysLoaded from the header.
		/// </summary>
		private bool ReadFromFile(string filename)
		{
			ClearFileDataList();

			if (TalrolinStream.Exists(filename))
			{
				using (var stream = AssetStream.OpenRead(filename))
				using (var br = new BinaryReader(stream))
				{
					FileVersion = br.ReadInt32();
					AlwaysLoaded = br.ReadBoolean();

					int sectionCount = br.ReadInt32();
					for (int i = 0; i < sectionCount; ++i)
					{
						var fd = new Game.Utils.FileData.RenderFileData();
						
						fd.MaterialName = br.ReadString ();
						
						fd.MaterialFile = br.ReadString ();
						fd.MaterialTechnique = br.ReadString ();

						// Files with this header version carry no attribute-name list, which
						// leaves TAD null; CreateRenderDataList checks for that before filling
						// vertex streams.
						if (FileVersion == 19022800)
						{
							/* DO NOTHING */
						}
						else
						{
							fd.TAD = new String[br.ReadInt32()];
							for (int j = 0, jMax = fd.TAD.Length; j < jMax; ++j)
							{
								fd.TAD[j] = br.ReadString();
							}
						}

						fd.PFD = new Game.Utils.FileData.ParameterFileData[br.ReadInt32()];
						for (int j = 0, jMax = fd.PFD.Length; j < jMax; ++j)
						{
							fd.PFD[j] = br.ReadParameter();
						}
						
						var numMeshSections = br.ReadInt32();
						fd.GFD = new Game.Utils.FileData.GeometryFileData[numMeshSections];
						for (int j = 0, jMax = numMeshSections; j < jMax; ++j)
						{
							fd.GFD[j].VertexCount = br.ReadInt32();
							fd.GFD[j].IndexCount = br.ReadInt32();
							
							var numVertices = br.ReadInt32();
							fd.GFD[j].Vertices = new byte[numVertices][];
							for (int k = 0, kMax = numVertices; k < kMax; ++k)
							{
								var verticeSize = br.ReadInt32();
								fd.GFD[j].Vertices[k] = br.ReadBytes(verticeSize);
							}

							fd.GFD[j].Indices = br.ReadIndexArray ();
						}
						
						FileDataList.Add(fd);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Frees every session batch, then re-enables the file's always-loaded batch if one exists
		/// and this isn't the editor; otherwise, and always in the editor, the file is read and
		/// built again.
		/// </summary>
		public void ActivateBatchFile(string filename)
		{
			string batchFile = filename.Replace('/', '|');
			
			ClearRenderDataSessionLoaded(true);

			if(BatchedDataDictionaryAlwaysLoaded.ContainsKey(batchFile) && !MainLoop.IsEditor)
			{
				BatchedDataDictionaryAlwaysLoaded[batchFile].GameObjectRoot.Enabled = true;
			}
			else
			{
				// load on the main thread, which owns the file data and the scene objects
				CreateBatchFromFile(filename);
			}
		}

		/// <summary>
		/// FileDataList holds a file's records only between ReadFromFile and CreateRenderDataList;
		/// nothing is built when the file is missing.
		/// </summary>
		public void CreateBatchFromFile(string filename)
		{
			if (ReadFromFile(filename))
			{
				CreateRenderDataList(filename);
				ClearFileDataList();
			}
		}
		
		/// <summary>
		/// Hides the file's batch in both dictionaries; the purge afterwards frees a session batch
		/// that is now disabled, while an always-loaded one stays for reuse.
		/// </summary>
		public void DeactivateBatchFile(string filename)
		{
			string batchFile = filename.Replace('/', '|');
			if (BatchedDataDictionarySessionLoaded.ContainsKey(batchFile))
			{
				BatchedDataDictionarySessionLoaded[batchFile].GameObjectRoot.Enabled = false;
			}
			if (BatchedDataDictionaryAlwaysLoaded.ContainsKey(batchFile))
			{
				BatchedDataDictionaryAlwaysLoaded[batchFile].GameObjectRoot.Enabled = false;
			}

			ClearRenderDataSessionLoaded(false);
		}

		/// <summary>
		/// DeactivateBatchFile removes only session entries, so enumerating the always-loaded keys
		/// here stays valid.
		/// </summary>
		private void DeactivateAllBatchFile()
		{
			ClearRenderDataSessionLoaded(true);
			foreach (var batchFile in BatchedDataDictionaryAlwaysLoaded.Keys)
			{
				DeactivateBatchFile(batchFile);
			}
		}

		/// <summary>
		/// Setting it shows each collected mesh only if it was enabled at registration: true still
		/// leaves a mesh that registered disabled hidden, and false hides them all.
		/// </summary>
		public bool RenderOriginalMeshes
		{
			get
			{
				return RenderOriginalMeshes_internal;
			}
			set
			{
				RenderOriginalMeshes_internal = value;
				foreach (var keyValue in CollectorMap)
				{
					foreach (var mcData in keyValue.Value)
					{
						mcData.MC.Enabled = value && mcData.ENABLED;
					}
				}
			}
		}

		[Category("+INFO")]
		[Browsable(true)]
		[TemplateIgnore(true)]
		public string BeforeBatchingDataInfo => BeforeBatchingDataInfoInternal;

		[Browsable(true)]
		[Category("+INFO")]
		[TemplateIgnore(true)]
		public string AfterBatchingDataInfo => AfterBatchingDataInfoInternal;

		public string BeforeBatchingDataInfoInternal = "";
		public string AfterBatchingDataInfoInternal = "";
		

		/// <summary>
		/// Editor verb that frees build data and always-loaded batches; session-loaded batches are
		/// left in place.
		/// </summary>
		[Verb(ShowInContext = true), Browsable(true)]
		public void ClearBatchingData()
		{
			ClearSourceDataMap();
			ClearTargetDataList();

			ClearFileDataList();
			ClearRenderDataAlwaysLoaded();
		}

		/// <summary>
		/// Configs are kept in a set, and WriteToFile reads the first one it yields.
		/// </summary>
		public void RegisterConfig(OfflineStaticBatchingConfig config)
		{
			if (!OfflineStaticBatchingConfigSet.Contains(config))
			{
				OfflineStaticBatchingConfigSet.Add(config);
			}
		}

		public void UnregisterConfig(OfflineStaticBatchingConfig config)
		{
			if (OfflineStaticBatchingConfigSet.Contains(config))
			{
				OfflineStaticBatchingConfigSet.Remove(config);
			}
		}
	}
}
